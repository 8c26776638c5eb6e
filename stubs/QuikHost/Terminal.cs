// Stand-in for the QUIK terminal, which these machines lack: it loads the module as the terminal's
// require does, runs main in a thread of its own and calls the handlers the user's actions call.
using InQuikModule;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using static InQuikModule.Lua;

namespace QuikHost
{
    public class Terminal
    {
        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr luaL_newstate();

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void luaL_openlibs(IntPtr L);

        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int luaL_loadfile(IntPtr L, string fileName);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr lua_newthread(IntPtr L);

        /// <summary>
        /// Stands in for the look-up of the DLL's native export, which Mono builds lack.
        /// </summary>
        private static readonly LuaNativeFunction _open = StartupDLL.InQuikModuleStartUp;

        public readonly IntPtr L = luaL_newstate();
        public Thread MainThread;
        public bool MainReturned;

        public Terminal()
        {
            luaL_openlibs(L);
            lua_getfield(L, -10002, "package");
            lua_getfield(L, -1, "preload");
            lua_pushcclosure(L, _open, 0);
            lua_setfield(L, -2, "InQuikModule");
            lua_pop(L, 2);
        }

        /// <summary>
        /// Runs the script file; false, with Lua's message printed, when it cannot run.
        /// </summary>
        public bool Run(string fileName)
        {
            return Check(L, luaL_loadfile(L, fileName)) && Check(L, lua_pcall(L, 0, 0, 0));
        }

        /// <summary>
        /// Calls main on a Lua thread of its own (left on L's stack, so Lua keeps it) in an OS thread.
        /// </summary>
        public void StartMain()
        {
            IntPtr thread = lua_newthread(L);
            Console.WriteLine("main started");
            MainThread = new Thread(() =>
            {
                MainReturned = CallGlobal(thread, "main");
                Console.WriteLine(MainReturned ? "main returned" : "main failed");
            });
            MainThread.Start();
        }

        /// <summary>
        /// Calls the script's global function of that name, as the terminal calls OnStop or OnClose.
        /// </summary>
        public bool Call(string name)
        {
            Console.WriteLine("call " + name);
            return CallGlobal(L, name);
        }

        private static bool CallGlobal(IntPtr L, string name)
        {
            lua_getfield(L, -10002, name);
            return Check(L, lua_pcall(L, 0, 0, 0));
        }

        private static bool Check(IntPtr L, int status)
        {
            if (status == 0)
                return true;
            Console.WriteLine("Lua error: " + Marshal.PtrToStringAnsi(lua_tolstring(L, -1, out _)));
            lua_pop(L, 1);
            return false;
        }

        /// <summary>
        /// QuikHost.exe SCRIPT: each line of input names a handler to call (OnStop, OnClose); at the
        /// end of input the terminal closes.
        /// </summary>
        public static int Main(string[] args)
        {
            var terminal = new Terminal();
            if (!terminal.Run(args[0]))
                return 1;
            terminal.StartMain();
            // The wait lets main, which polls every 100 ms, end before the next line is read.
            for (string line; !terminal.MainThread.Join(200) && (line = Console.ReadLine()) != null;)
                terminal.Call(line.Trim());
            if (terminal.MainThread.IsAlive)
                terminal.Call("OnClose");
            terminal.MainThread.Join();
            return terminal.MainReturned ? 0 : 1;
        }
    }
}
