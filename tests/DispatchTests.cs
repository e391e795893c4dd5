/*
 * Tests of how eARCTE_core runs test items and drives its helpers. Run wraps a Tx or Rx dispatch
 * call and returns the item's log text. ConnectedWithCapture and NoRespond let a Tx test case run
 * as if a device were connected, with a capture made in code. The other tests check the status
 * registers, the channel-status rate conversion and the receiver-side connection timeout. Each
 * test starts its own core in a new temporary folder and releases it at the end.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using eARCBasic;
using eARCBasic.Interfaces;
using eARCBasic.Test_Cases;
using Xunit;

namespace eARC.Tests
{
  public class DispatchTests
  {
    /// <summary>
    /// Opens item.txt as the core's log, checks the dispatch call's return code, releases the core,
    /// then reads the log back from the Log_Test folder under dir.
    /// </summary>
    static string Run(eARCTE_core core, string dir, System.Func<uint> call, TestResult expected)
    {
      core.createlogfile("item.txt");
      Assert.Equal((uint)expected, call());
      core.release();
      return File.ReadAllText(Path.Combine(dir, "Log_Test", "item.txt"));
    }

    [Fact]
    public void RxAndTxItemsReturnWhatTheirTestCaseComputes()
    {
      string dir = CoreTests.TempDir();
      var core = CoreTests.StartCore("source", dir);
      // With a test period of 1, the log reports a 1000 ms connection limit, so this item fails
      // quickly.
      core.CDF_EARC_TEST_PERIOD = 1;
      string log = Run(core, dir, () => core.TE_CallRxFunc((uint)RxFunc_Indx.rx_HF_5_2_53, "rx", 0), TestResult.FAILED);
      Assert.Contains("running test HF 5-2-53 ...", log);
      Assert.Contains("Error : no eARC connection to the DUT within 1000 ms", log);
      Assert.Contains("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()", log);

      // Port 2 leads to a Tx item that the core skips, because the compressed-audio capability is
      // "N".
      core.CDF_EARC_TEST_PORT_NO = 2;
      log = Run(core, dir, () => core.TE_CallTxFunc((uint)TxFunc_Indx.tx_HF_5_1_27, "", 0, 1), TestResult.SKIPPED);
      Assert.Contains("running test HF 5-1-27 ...", log);
      Assert.Contains("CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO is \"N\", SKIP this test", log);
    }

    // The core as the test cases' ISourceTester (internal), but connected at once and with a made capture.
    class ConnectedWithCapture : RealProxy
    {
      readonly eARCTE_core core;
      readonly List<CommonMessage> capture;
      public ConnectedWithCapture(eARCTE_core core, List<CommonMessage> capture)
        : base(typeof(eARCTE_core).Assembly.GetType("eARCBasic.Interfaces.ISourceTester")) { this.core = core; this.capture = capture; }

      /// <summary>
      /// Only two methods are answered here: GetCaptureMessages returns the given capture and
      /// Establish_Connection_to_eARC_TX_Procedure returns true. Every other call is passed to the
      /// real core by reflection with the same arguments, and its result comes back through a
      /// ReturnMessage.
      /// </summary>
      public override IMessage Invoke(IMessage msg)
      {
        var call = (IMethodCallMessage)msg;
        object ret = call.MethodName == "GetCaptureMessages" ? capture
          : call.MethodName == "Establish_Connection_to_eARC_TX_Procedure" ? (object)true
          : ((MethodInfo)call.MethodBase).Invoke(core, call.Args);
        return new ReturnMessage(ret, null, 0, call.LogicalCallContext, call);
      }
    }

    /// <summary>
    /// Builds one unknown message holding a single timed-out command packet, stamped in
    /// nanoseconds. For example, 10 ms becomes 10,000,000.
    /// </summary>
    static CommonMessage NoRespond(long ms)
    {
      var packet = new DDCPacket { Type = PacketType.PT_CMD, IsTimeoutPkt = true };
      var transaction = new DDCTransaction { Data = new List<DDCPacket> { packet } };
      return new CommonMessage { Type = MessageType.MT_UNKNOWN, TimeStamp = ms * 1000000, Packets = new List<DDCTransaction> { transaction } };
    }

    [Fact]
    public void HeartbeatPastTheLossLimitFailsEvenWithoutNewCommas()
    {
      var core = CoreTests.StartCore("source", CoreTests.TempDir());
      core.CDF_EARC_TEST_PORT_NO = 1;
      // A heartbeat, then unanswered commands at 10 ms and 200 ms, with no comma message after the
      // heartbeat.
      var capture = new List<CommonMessage> { new CommonMessage { Type = MessageType.MT_HEART_BEAT }, NoRespond(10), NoRespond(200) };
      object tester = new ConnectedWithCapture(core, capture).GetTransparentProxy();
      // TC.tx_HF_5_1_25 is static, so it is invoked with a null target and given the proxied
      // tester and the core.
      MethodInfo item = typeof(eARCTE_core).Assembly.GetType("eARCBasic.Test_Cases.TC").GetMethod("tx_HF_5_1_25");
      Assert.Equal(TestResult.FAILED, item.Invoke(null, new[] { tester, core }));
      core.release();
    }

    [Fact]
    public void AnEntryWithoutTestCaseOrAThrowingTestCaseFails()
    {
      string dir = CoreTests.TempDir();
      var core = CoreTests.StartCore("source", dir);
      string log = Run(core, dir, () => core.TE_CallRxFunc((uint)RxFunc_Indx.rx_HF_5_2_51, "rx", 0), TestResult.FAILED);
      Assert.Contains("Error: there is no test case rx_HF_5_2_51", log);

      core.CDF_EARC_FASTEST_LPCM_8_CHANNEL = 48;   // and no channel allocation: the test case throws
      log = Run(core, dir, () => core.TE_CallRxFunc((uint)RxFunc_Indx.rx_HF_5_2_35, "rx", 0), TestResult.FAILED);
      Assert.Contains("Error: rx_HF_5_2_35 stopped: Error : found no valid CA value", log);
    }

    [Fact]
    public void StatusRegistersKeepTheirOtherBits()
    {
      var core = CoreTests.StartCore("sink", CoreTests.TempDir());
      byte value;
      core.SetTxStatusReg(0x5A);
      core.FXintf.SalzburgI2cRead(SpecValues.STATUS_ID, SpecValues.SOURCE_STATUS_OFFSET, out value);
      Assert.Equal(0x5A, value);

      // The sink status starts at 0x40. Setting flags true, false, true gives 0x40|0x10|0x01 =
      // 0x51. Then false, true, false clears those flags and sets 0x08, giving 0x48, while bit 6
      // survives both writes.
      core.FXintf.SalzburgI2cWrite(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, 0x40);
      core.SetRxStatusReg(true, false, true);
      core.FXintf.SalzburgI2cRead(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, out value);
      Assert.Equal(0x51, value);
      core.SetRxStatusReg(false, true, false);
      core.FXintf.SalzburgI2cRead(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, out value);
      Assert.Equal(0x48, value);
      core.release();
    }

    [Fact]
    public void ChannelStatusRateFollowsTheMultiple()
    {
      var core = new eARCTE_core();
      // The multiple scales the base rate: 48 kHz×4 is 192 kHz and 88.2 kHz×16 is 1411.2 kHz. 192
      // kHz×16 has no code and gives CsSF_INVALID. The float overload maps 96100 Hz to 96 kHz.
      Assert.Equal(CsAudioSF.CsSF_48K, core.Convert2CsSF(AudioSF.SF_48_0K));
      Assert.Equal(CsAudioSF.CsSF_192K, core.Convert2CsSF(AudioSF.SF_48_0K, 4));
      Assert.Equal(CsAudioSF.CsSF_768K, core.Convert2CsSF(AudioSF.SF_48_0K, 16));
      Assert.Equal(CsAudioSF.CsSF_176_4K, core.Convert2CsSF(AudioSF.SF_44_1K, 4));
      Assert.Equal(CsAudioSF.CsSF_1411_2K, core.Convert2CsSF(AudioSF.SF_88_2K, 16));
      Assert.Equal(CsAudioSF.CsSF_INVALID, core.Convert2CsSF(AudioSF.SF_192_0K, 16));
      Assert.Equal(CsAudioSF.CsSF_96K, core.Convert2CsSF(96100f));
    }

    [Fact]
    public void ConnectionAsReceiverTimesOut()
    {
      var core = CoreTests.StartCore("sink", CoreTests.TempDir());
      // With a test period of 300, the call must fail after at least 300 ms and within 2000 ms.
      var config = new ConnectionTimingConfigsRx { cdf_test_period = 300 };
      var watch = Stopwatch.StartNew();
      Assert.False(core.Establish_Connection_to_eARC_TX_Procedure(config));
      Assert.InRange(watch.ElapsedMilliseconds, 300, 2000);
      core.release();
    }
  }
}
