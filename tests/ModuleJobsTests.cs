/*
 * Loads InQuikModule.lua from the test binaries' directory into a Terminal and checks that main,
 * OnStop and OnClose are global functions, and that main keeps running until a handler is called.
 */
using System;
using System.IO;
using QuikHost;
using Xunit;
using static InQuikModule.Lua;

/// <summary>
/// The module keeps its stop flag in a static field: every test that runs main stays in this class.
/// </summary>
public class ModuleJobsTests
{
    private static Terminal Loaded()
    {
        var terminal = new Terminal();
        Assert.True(terminal.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InQuikModule.lua")));
        return terminal;
    }

    private static Terminal Started()
    {
        var terminal = Loaded();
        terminal.StartMain();
        // A false Join proves main still waits after 300 ms instead of returning at once.
        Assert.False(terminal.MainThread.Join(300));
        return terminal;
    }

    [Fact]
    public void LoadSetsTheThreeHandlersAsGlobalFunctions()
    {
        var terminal = Loaded();
        foreach (var name in new[] { "main", "OnStop", "OnClose" })
        {
            lua_getfield(terminal.L, -10002, name);
            Assert.Equal((int)InQuikModule.LUA_TYPE.LUA_TFUNCTION, lua_type(terminal.L, -1));
            lua_pop(terminal.L, 1);
        }
    }

    [Theory]
    [InlineData("OnStop")]
    [InlineData("OnClose")]
    public void MainRunsUntilStopOrClose(string handler)
    {
        var terminal = Started();
        Assert.True(terminal.Call(handler));
        // The timeout makes a main that ignores the handler fail the test rather than hang it.
        Assert.True(terminal.MainThread.Join(5000));
        Assert.True(terminal.MainReturned);
    }

    [Fact]
    public void MainRunAgainAfterAStopWaitsAgain()
    {
        var first = Started();
        first.Call("OnStop");
        Assert.True(first.MainThread.Join(5000));

        // The first OnStop set the static stop flag, so this start checks that main in a new
        // Terminal still waits.
        var second = Started();
        second.Call("OnStop");
        Assert.True(second.MainThread.Join(5000));
    }
}
