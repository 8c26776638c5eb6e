/*
 * Declares P/Invoke bindings to the Lua C API exported by qlua.dll, plus OutputDebugString from
 * kernel32, so managed code can work with a raw Lua state pointer. Every qlua import uses the
 * Cdecl calling convention. LUA_TYPE gives names to the integers that lua_type returns. lua_pop is
 * the only managed helper, and it is built on lua_gettop and lua_settop. LuaNativeFunction is the
 * delegate shape handed to lua_pushcclosure, which is how StartupDLL registers its handlers.
 */
using System;
using System.Runtime.InteropServices;

namespace InQuikModule
{
    /// <summary>
    /// Values match Lua's own type codes, so the int from lua_type can be cast straight to this
    /// enum.
    /// </summary>
    public enum LUA_TYPE
    {
        /// <summary>
        /// Reported for a stack index that holds no value at all, which is different from a slot
        /// holding nil.
        /// </summary>
        LUA_TNONE = -1,
        LUA_TNIL = 0,
        LUA_TBOOLEAN = 1,
        LUA_TLIGHTUSERDATA = 2,
        LUA_TNUMBER = 3,
        LUA_TSTRING = 4,
        LUA_TTABLE = 5,
        LUA_TFUNCTION = 6,
        LUA_TUSERDATA = 7,
        LUA_TTHREAD = 8
    }

    public static class Lua
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        /// <summary>
        /// Returns a pointer to bytes owned by Lua, not a managed string; strLen gives the byte
        /// count, and the data must be copied before the value is popped.
        /// </summary>
        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr lua_tolstring(IntPtr luaState, int index, out uint strLen);

        /// <summary>
        /// n upvalues are popped from the stack into the closure. The managed delegate must stay
        /// reachable while Lua can still call it, which is why StartupDLL keeps its handlers in
        /// static fields.
        /// </summary>
        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_pushcclosure(IntPtr L, LuaNativeFunction fn, int n);

        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_setfield(IntPtr L, int idx, [MarshalAs(UnmanagedType.LPStr)] string k);

        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_getfield(IntPtr L, int idx, [MarshalAs(UnmanagedType.LPStr)] string k);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_rawget(IntPtr luaState, int index);
        
        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern double lua_tonumber(IntPtr luaState, int index);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_objlen(IntPtr luaState, int index);
        
        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_next(IntPtr luaState, int index);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushvalue(IntPtr luaState, int index);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnil(IntPtr luaState);

        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_pushstring(IntPtr L, [MarshalAs(UnmanagedType.LPStr)] string k);
        
        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushnumber(IntPtr luaState, double number);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_pushinteger(IntPtr luaState, int number);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_settop(IntPtr luaState, int newTop);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_gettop(IntPtr luaState);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_remove(IntPtr luaState, int index);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void lua_insert(IntPtr luaState, int index);

        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_call(IntPtr L, int nargs, int nresults);

        [DllImport("qlua.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_type(IntPtr luaState, int index);

        /// <summary>
        /// errfunc 0 means no error handler. A nonzero return means the call failed and left its
        /// error message on top of the stack.
        /// </summary>
        [DllImport("qlua.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int lua_pcall(IntPtr L, int nargs, int nresults, int errfunc);

        /// <summary>
        /// n is a count of values to remove from the top, not a stack index. With 5 values and n 2
        /// the new top is 3.
        /// </summary>
        public static void lua_pop(IntPtr L, int n)
        {
            lua_settop(L, lua_gettop(L) - n);
        }

        /// <summary>
        /// Marshals to a Lua C function; the int returned is how many results the function left on
        /// the stack.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public delegate int LuaNativeFunction(IntPtr L);
    }
}
