using RGiesecke.DllExport;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using static InQuikModule.Lua;

namespace InQuikModule
{
    public static class StartupDLL
    {
        /// <summary>
        /// Используется только для уведомления о том, что нужно остановить основной цикл
        /// </summary>
        private static int _stopRequested = 0;

        /// <summary>
        /// Held in static fields so the delegates, and the native thunks Lua keeps pointers to,
        /// live as long as the module.
        /// </summary>
        private static readonly LuaNativeFunction _onStop = forLua_OnStop;
        private static readonly LuaNativeFunction _onClose = forLua_OnClose;
        private static readonly LuaNativeFunction _main = forLua_Main;

        /// <summary>
        /// Регистрация обработчиков событий
        /// </summary>
        [DllExport("luaopen_InQuikModule", CallingConvention = CallingConvention.Cdecl)]
        public static int InQuikModuleStartUp(IntPtr L)
        {

            // -10002 is passed as the table index for all three handlers, so the script calls them
            // by these global names.
            lua_pushcclosure(L, _onStop, 0);
            lua_setfield(L, -10002, "OnStop");

            lua_pushcclosure(L, _onClose, 0);
            lua_setfield(L, -10002, "OnClose");

            lua_pushcclosure(L, _main, 0);
            lua_setfield(L, -10002, "main");

            // Zero results returned to the require call.
            return 0;
        }

        /// <summary>
        /// Обработчик событий, ловит закрытие окна квика
        /// Обработчик запускается в main
        /// </summary>
        private static int forLua_OnClose(IntPtr L)
        {
            Interlocked.Exchange(ref _stopRequested, 1);
            return 0;
        }

        /// <summary>
        /// Обработчик событий, ловит нажатие кнопки Стоп 
        /// (только если скрипт запущен в отдельном диалоговом окне)
        /// Обработчик запускается в main
        /// </summary>
        private static int forLua_OnStop(IntPtr L)
        {
            Interlocked.Exchange(ref _stopRequested, 1);
            return 0;
        }        

        /// <summary>
        /// Основной лупер
        /// </summary>
        private static int forLua_Main(IntPtr L)
        {
            // Polls every 100 ms so the stop flag set by the event handlers is seen within about
            // that delay.
            while (_stopRequested == 0)
            {
                Thread.Sleep(100);
            }
            // Reset so a later run of main waits again instead of returning at once.
            Interlocked.Exchange(ref _stopRequested, 0);
            return 0;
        }
    }
}
