/*
 * Runs the CommandLineControl program's non-public static Main in the test process by reflection
 * and checks its exit codes and console messages for register write and read, trigger, connect and
 * argument errors. Run swaps Console.Out for a StringWriter and restores it in finally, so output
 * is collected even when Main throws, and each run starts in its own new current directory.
 */
using System;
using System.IO;
using System.Reflection;
using eARCBasic;
using Xunit;

namespace eARC.Tests
{
  public class CommandLineTests
  {
    static int Run(out string output, params string[] args)
    {
      // GetMethod returns null if Main is no longer static and non-public, and the Invoke below
      // then throws.
      MethodInfo main = Assembly.Load("CommandLineControl").GetType("CommandLineControl.Program")
        .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      TextWriter saved = Console.Out;
      var text = new StringWriter();
      Console.SetOut(text);
      // Each run keeps its log open until the process ends, so each gets its own log folder.
      Directory.SetCurrentDirectory(CoreTests.TempDir());
      try { return (int)main.Invoke(null, new object[] { args }); }
      finally { Console.SetOut(saved); output = text.ToString(); }
    }

    [Fact]
    public void RegisterWriteReadsBackAndRegisterReadGivesTheSameValue()
    {
      string output;
      // Arguments are side, command, then hex device, offset and value; the write reads the
      // register back and reports it in lower-case hex.
      Assert.Equal(0, Run(out output, "rx", "regw", "74", "D0", "5A"));
      Assert.Contains("Salzburg i2c write succeed!", output);
      Assert.Contains(" - Read back value = 0x5a", output);
      // Read through the other side with a 0x prefix and a lower-case offset, the register still
      // shows the 0x5a written above.
      Run(out output, "tx", "regr", "0x74", "d0");
      Assert.Contains("Salzburg i2c read back value = 0x5a", output);
    }

    [Fact]
    public void TriggerSetsTheTriggerOutRegister()
    {
      string output;
      // A separate core opened afterwards reads 1 from that register, so the value outlives the
      // program's run.
      Assert.Equal(0, Run(out output, "tx", "trig", "1"));
      var core = new eARCTE_core();
      core.eARCTE_init("source", null, CoreTests.TempDir(), "Log_Test", "init.txt", null);
      Assert.Equal(1u, core.FXintf.wregRead(0x856D));   // EARC_TRIG_O
      core.release();
    }

    [Fact]
    public void ConnectFailsOnTheStandIn()
    {
      string output;
      Assert.Equal(-1, Run(out output, "tx", "conn", "1", "2"));
      Assert.Contains("Failed to connect to Rx DUT.", output);
    }

    [Fact]
    public void ErrorPaths()
    {
      string output;
      Assert.Equal(-1, Run(out output));
      Assert.Contains("Error : Wrong indicated side \"\"", output);
      Assert.Equal(-1, Run(out output, "tx", "read"));
      Assert.Contains("Error : Wrong indicated command read", output);
      Assert.Equal(-1, Run(out output, "rx", "regr", "74"));
      Assert.Contains("Error : Failed to collect all parameters!", output);
      // PERTX_BOARDS set to 0 makes the board search find nothing; setting it to null in finally
      // removes the variable so later tests find a board again.
      Environment.SetEnvironmentVariable("PERTX_BOARDS", "0");
      try { Assert.Equal(-1, Run(out output, "rx", "trig", "0")); }
      finally { Environment.SetEnvironmentVariable("PERTX_BOARDS", null); }
      Assert.Contains("No SL-870 Device found!", output);
    }
  }
}
