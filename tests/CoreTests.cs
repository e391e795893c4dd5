/*
 * Tests start-up and logging of eARCTE_core. StartCore runs the needed order eARCTE_init,
 * TE_configure(1), init, asserting zero return codes, and TempDir gives each caller a fresh
 * uniquely named folder. Test parallelization is off for the assembly because tests change
 * process-wide state: an environment variable, the current directory and console output.
 */
using System;
using System.IO;
using eARCBasic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eARC.Tests
{
  public class CoreTests
  {
    internal static eARCTE_core StartCore(string mode, string dir)
    {
      var core = new eARCTE_core();
      Assert.Equal(0u, core.eARCTE_init(mode, null, dir, "Log_Test", "init.txt", null));
      core.TE_configure(1);
      Assert.Equal(0u, core.init(""));
      return core;
    }

    internal static string TempDir()
    {
      string dir = Path.Combine(Path.GetTempPath(), "earc-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return dir;
    }

    [Fact]
    public void CoreStartsOnTheBoardAndLogs()
    {
      string dir = TempDir();
      var core = StartCore("source", dir);
      core.FXintf.wregWrite(0x8406, 0x5A);   // EARC_FPGA_VER
      // init runs again so that fpgaVerValue picks up the value just written.
      Assert.Equal(0u, core.init(""));
      Assert.Equal(0x5Au, core.fpgaVerValue);
      core.FXintf.wregWrite(0x805, 0x20);   // DDC status, an address without bit 15
      Assert.Equal(0x20u, core.FXintf.wregRead(0x805));

      core.createlogfile("item_1.txt");
      core.print_log("log line\r\n");
      core.print_result("result line\r\n");
      // release comes before the file is read; both print_log and print_result lines end up in
      // item_1.txt, in call order.
      core.release();
      string text = File.ReadAllText(Path.Combine(dir, "Log_Test", "item_1.txt"));
      Assert.Equal("log line\r\nresult line\r\n", text);
      Assert.Contains("init", File.ReadAllText(Path.Combine(dir, "Log_Test", "init.txt")));
    }

    [Fact]
    public void InitReportsNoBoard()
    {
      // PERTX_BOARDS=0 makes eARCTE_init report no board by returning 1; the finally clears the
      // variable for the other tests.
      Environment.SetEnvironmentVariable("PERTX_BOARDS", "0");
      try
      {
        var core = new eARCTE_core();
        Assert.Equal(1u, core.eARCTE_init("sink", null, TempDir(), "Log_Test", "init.txt", null));
      }
      finally { Environment.SetEnvironmentVariable("PERTX_BOARDS", null); }
    }
  }
}
