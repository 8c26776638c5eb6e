/*
 * Checks the Lua stack bindings on a new Terminal's state, whose constructor leaves the stack
 * empty, so five pushes give a top of five.
 */
using System;
using System.Runtime.InteropServices;
using QuikHost;
using Xunit;
using static InQuikModule.Lua;

public class LuaTests
{
    [Fact]
    public void PushedValuesArePoppedByCountAndStringsComeBackWithLength()
    {
        IntPtr L = new Terminal().L;
        lua_pushnumber(L, 1.5);
        lua_pushinteger(L, 7);
        lua_pushnil(L);
        lua_pushstring(L, "abc");
        lua_pushstring(L, "quik");
        Assert.Equal(5, lua_gettop(L));

        IntPtr p = lua_tolstring(L, -1, out uint len);
        Assert.Equal(4u, len);
        Assert.Equal("quik", Marshal.PtrToStringAnsi(p, (int)len));

        // Popping the two strings leaves nil on top and the integer 7 below it, read back as a
        // number.
        lua_pop(L, 2);
        Assert.Equal(3, lua_gettop(L));
        Assert.Equal((int)InQuikModule.LUA_TYPE.LUA_TNIL, lua_type(L, -1));
        Assert.Equal(7, lua_tonumber(L, -2));
    }
}
