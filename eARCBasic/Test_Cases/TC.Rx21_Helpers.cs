/*
 * Holds eARC RX test procedures and the helper types they use. rx_HF_5_2_21 runs four bit-timing
 * iterations. Each one establishes a link, captures traffic for the CDF test period and checks
 * every RX packet's response time, error bits and status value. It then does one SCDC read and
 * write and looks for them in a fresh capture. rx_HF_9_21_early has the user replug the DUT, finds
 * the first complete ten-packet Write 0xD1 and Read 0xD0 sequences in the capture, and checks each
 * against a fixed pattern table through sub_check_9_21_early. The static lists and flag below
 * belong to the class, so their contents persist across test calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using BitLogViewer;
using eARCBasic.Interfaces;

namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        #region public
        // just ignore mute and mclk info.
        public static string[] layoutStrings = new string[]
        {
            "2-channel",
            "Multi-channel",
            "Compressed LayoutA",
            "Compressed LayoutB",
            "Multi-channel 16ch",
            "Multi-channel 32ch",
            "6-channel",
            "12-channel"
        };

        /// <summary>
        /// Starts at PASSED and may drop to FAILED in any iteration. An empty capture sets
        /// INCONCLUSIVE and leaves the loop, which replaces any FAILED recorded by an earlier
        /// iteration and skips the later ones.
        /// </summary>
        public static TestResult rx_HF_5_2_21(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-21 ...");
            // reset eARC
            tester.Reset();

            //
            // test iteration - architecture update bit period to make sure
            //                  the turnover time is stable.
            //
            TestParam[] iterations = new TestParam[] 
            {
                new TestParam(SpecValues.TeARC_Bit_CM.Minimum, SpecValues.TeARC_TGL_CM.Minimum, "Shortest Bit Time, Earliest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Minimum, SpecValues.TeARC_TGL_CM.Maximum, "Shortest Bit Time, Latest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Maximum, SpecValues.TeARC_TGL_CM.Minimum, "Longest Bit Time, Earliest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Maximum, SpecValues.TeARC_TGL_CM.Maximum, "Longest Bit Time, Latest Middle Edge")};
            TestResult res = TestResult.PASSED;

            // iterate
            foreach (TestParam iteration in iterations)
            {
                tester.Log("\n---> running iteration : \"{0}\"", iteration.description);

                // prepare test
                ConnectionTimingConfigsTx conCfg = new ConnectionTimingConfigsTx();
                // The CDF period is scaled by 1000 here and at the Sleep below. Thread.Sleep takes
                // milliseconds, so a period of 3 gives 3000 ms of capture.
                conCfg.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;
                // param0 sets the bit time and param1 the middle toggle edge, giving the four
                // min/max corners listed above. The heartbeat period is fixed at its maximum for
                // all four.
                conCfg.bit_timing.TeARC_Bit_CM = iteration.param0;
                conCfg.bit_timing.TeARC_TGL_CM = iteration.param1;
                conCfg.bit_timing.THeartBeat = SpecValues.THeartBeat.Maximum;

                // try to establish connection
                if (!tester.Establish_Connection_to_eARC_RX_Procedure(conCfg, false))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                    // A failed connection marks the test FAILED, but the iteration still captures
                    // and checks, so the log shows what the DUT did.
                    res = TestResult.FAILED;
                }

                // start collecting data
                tester.RestartCapture(false);
                // The cast applies to the period before the multiplication by 1000.
                Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);

                // try to get messages
                List<CommonMessage> msgs = tester.GetCaptureMessages();
                // Any value other than -1 is treated below as a disconnection.
                long fallTime = tester.GetFirstHpdFallTime();

                // check
                if (msgs.Count == 0)
                {
                    // Without messages nothing can be judged, so the whole test stops here rather
                    // than moving on to the next iteration.
                    tester.Log("Got no decoded packet for checking ...");
                    res = TestResult.INCONCLUSIVE;
                    break;
                }

                // COMMA messages before the first heartbeat are tolerated while the link comes up.
                // After it, they count as a disconnection.
                bool checkStart = false;
                // Once res_large fails it stays failed, so every later message decrements this
                // counter. The scan therefore stops after five messages, counting the first
                // failing one. Example: a failure at message 10 ends the loop after message 14.
                int debug_cnt = 5;
                // Collects this iteration's failures from both the message scan and the SCDC
                // check. It is folded into res at the end of the iteration.
                TestResult res_large = TestResult.PASSED;
#region large_checking
                for (int msgIndex = 0; msgIndex < msgs.Count; msgIndex ++)
                {
                    if (msgIndex < 5)
                        tester.Log("checking message {0} ... ... ", msgIndex);

                    CommonMessage msg = msgs[msgIndex];

                    // count only after 1st heartbeat
                    if (!checkStart && msg.Type == MessageType.MT_HEART_BEAT)
                        checkStart = true;

                    // commas after heartbeat or any hpd fall event means disconnection
                    if (( checkStart && msg.Type == MessageType.MT_COMMAS) || fallTime != -1)
                    {
                        // fallTime is read once per capture, not per message. Any recorded HPD
                        // fall therefore trips this branch on the very first message.
                        tester.Log("Error : the DUT disconnects the eARC connection");
                        res_large = TestResult.FAILED;
                        break;
                    }

                    foreach (DDCTransaction transaction in msg.Packets)
                    {
                        foreach (DDCPacket packet in transaction.Data)
                        {
                            // Only packets sent by the DUT (RX side) are judged. TX packets from
                            // the tester are skipped.
                            if (packet.From == PacketFrom.PF_RX)
                            {
                                // check response time in range
                                long resptime = packet.RespTime;
                                // The allowed window runs from the turnover minimum up to the
                                // response maximum.
                                if (resptime < (long)SpecValues.TeARC_CM_TURNOVER.Minimum || resptime > (long)SpecValues.TeARC_CM_RESPONSE.Maximum)
                                {
                                    tester.Log("Error : DUT packet's respond time = {0}, not in TeARC_CM_TURNOVER{{min}} to TeARC_CM_Turnover{{max}}", resptime);
                                    res_large = TestResult.FAILED;
                                }

                                // check reserved & parity bit
                                if (packet.BitRsvdWrong || packet.BitParityWrong || packet.BitEccWrong)
                                {
                                    tester.Log("Error : DUT packet's structure wrong - Reserved {0} Parity {1} ECC {2}",
                                        packet.BitRsvdWrong, packet.BitParityWrong, packet.BitEccWrong);
                                    res_large = TestResult.FAILED;
                                }

                                // access 'ACK' check ...
                                if (packet.Type != PacketType.PT_CMD || packet.Payload != DDC_CMD.ACK)
                                {
                                    // C0 ACK to check
                                    DDCPacket prePkt = (transaction.Data.IndexOf(packet) > 0) ? transaction.Data[transaction.Data.IndexOf(packet) - 1] : null;
                                    // The predecessor is found with IndexOf, and a packet at index
                                    // 0 has none. An RX non-ACK packet that directly follows a TX
                                    // CONT command is taken as the DUT's status reply and must be
                                    // a data packet.
                                    if (prePkt != null && prePkt.From == PacketFrom.PF_TX && prePkt.Type == PacketType.PT_CMD && prePkt.Payload == DDC_CMD.CONT)
                                    {
                                        // normal packet..
                                        if (packet.Type != PacketType.PT_DATA)
                                        {
                                            tester.Log("Error : DUT's respond to CONT is not data packet.");
                                            res_large = TestResult.FAILED;
                                        }
                                        else if ((packet.Payload & ~cdf.CDF_EARC_HBEAT_RX_IGNORE) != ((0x11 & ~cdf.CDF_EARC_HBEAT_RX_IGNORE)))
                                        {
                                            // Bits set in CDF_EARC_HBEAT_RX_IGNORE are cleared on
                                            // both sides before the comparison. Example: with
                                            // ignore 0x10, a payload of 0x01 masks to 0x01 and
                                            // matches 0x11 masked to 0x01.
                                            tester.Log("Error : The EARC_RX_STAT value is wrong, status register = 0x{0:X}", packet.Payload);
                                            res_large = TestResult.FAILED;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // if failed debug 5 times , break
                    if (res_large != TestResult.PASSED)
                        if (--debug_cnt <= 0)
                            break;
                }

                // normal display
                if (res_large == TestResult.PASSED)
                    tester.Log("{0} messages checked pass.", msgs.Count);
#endregion

#region HPD_logic
                    // @ Section # 5 - eARC Dynamics.docx - Page 9/10
                tester.RestartCapture(false);
                // A new capture with a short settle time keeps the check below limited to the SCDC
                // read and write issued next.
                System.Threading.Thread.Sleep(50);

                // 1. RX requests SCDC eARC_RX_STATUS
                bool scdcReadFailed = true;
                // Both failure flags start true and are cleared only when the capture shows
                // evidence. The value read into scdcRxStatus is not examined.
                byte scdcRxStatus;
                tester.ReadPhyPacket(SpecValues.STATUS_ID, SpecValues.ERX_OFFSET, out scdcRxStatus);
                System.Threading.Thread.Sleep(50);

                // 2. RX sets statusDone bit in SCDC.eARC_RX_CONTROL
                bool scdcWriteFailed = true;
                // Writes 0x00 to the request offset, the statusDone step named above.
                tester.WritePhyPacket(SpecValues.STATUS_ID, SpecValues.ERX_REQ_OFFSET, 0x0);
                System.Threading.Thread.Sleep(50);

                // 3. check result
                List<CommonMessage> cmdPackets = tester.GetCaptureMessages();
                // Only the first transaction of each message is looked at. For reads, a timed-out
                // transaction that is not Completed leaves the flag set.
                for (int ix = 0; ix < cmdPackets.Count; ix++)
                {
                    CommonMessage cmd = cmdPackets[ix];

                    // 1. read
                    if (cmd.Type == MessageType.MT_ERX_READ && cmd.Packets.Count > 0)
                    {
                        // it can be timeout but not completed .
                        if (cmd.Packets[0].Completed)
                            scdcReadFailed = false;
                    }

                    // 2. write
                    if (cmd.Type == MessageType.MT_ERX_WRITE && cmd.Packets.Count > 0)
                    {
                        // look for ACK in write respond ...
                        bool noack = true;
                        // pix starts at 0 but is guarded by pix > 0, so each step pairs a TX
                        // packet whose payload equals the request offset with the RX packet
                        // straight after it. The loop stops at the first RX ACK found.
                        for (int pix = 0; pix < cmd.Packets[0].Data.Count; pix++)
                            if (pix > 0 && cmd.Packets[0].Data[pix - 1].From == PacketFrom.PF_TX && cmd.Packets[0].Data[pix - 1].Payload == SpecValues.ERX_REQ_OFFSET && cmd.Packets[0].Data[pix].From == PacketFrom.PF_RX && cmd.Packets[0].Data[pix].Payload == DDC_CMD.ACK)
                            {
                                noack = false;
                                break;
                            }

                        // The write counts as good if the offset was ACKed or if the decoder
                        // marked the transaction Completed.
                        if (!noack || cmd.Packets[0].Completed)
                            scdcWriteFailed = false;
                    }
                }

                if (scdcReadFailed)
                {
                    // SCDC failures go into res_large, so they reach the overall result only
                    // through the merge at the end of the iteration.
                    tester.Log("Error : <READ> to Device ID 0x74 Offset 0xD2 failed.");
                    res_large = TestResult.FAILED;
                }
                else
                {
                    tester.Log("<READ> to Device ID 0x74 Offset 0xD2 succeeds.");
                }

                if (scdcWriteFailed)
                {
                    tester.Log("Error : <WRITE> of 0x00 to Device ID 0x74 Offset 0xD3 failed.");
                    res_large = TestResult.FAILED;
                }
                else
                {
                    tester.Log("<WRITE> of 0x00 to Device ID 0x74 Offset 0xD3 succeeds.");
                }
#endregion

                // check result
                if (res_large != TestResult.PASSED)
                    res = res_large;
            }

            // A single failed iteration leaves the result FAILED even if later ones pass, unless a
            // later empty capture replaces it with INCONCLUSIVE.
            return res;
        }

        /// <summary>
        /// volatile makes a write from one thread visible to another thread that polls this flag.
        /// </summary>
        public static volatile bool pollingEnd = false;
        
        // @why : new method ( eARC Test Case description V1.0.2 ) will not access specific illegal bit count
        //        so the error checking is some different.
        private static TestResult sub_check_9_21_early(ref ISinkTester tester, ref List<DDCPacket> packets, int iPacket, bool forRead, ref List<int> malBits)
        {
            // @ eARC TestProcedureDescription V1.0.1.pdf - Page 29 / 33
            int[] RdDataPkts = new int[]{
                0x101, 0x404, 0x274, 0x404, 0x2D0, 0x404, 0x110, 0x800, 0x220, 0x404 // <Read> sequence from offset 0xD0
            };
            // Each entry's 0xF00 nibble gives the expected sender and kind, with the same values
            // as ReadPtnType: 0x100/0x200 for TX command/data and 0x400/0x800 for RX command/data.
            // Only that nibble is tested, and the low byte is never compared with the packet.
            int[] WrDataPkts = new int[] {
                0x102, 0x404, 0x274, 0x404, 0x2D1, 0x404, 0x200, 0x404, 0x220, 0x404 // <Write> sequence to offset 0xD1
            };
            // Walks the ten packets starting at iPacket alongside the chosen table and checks only
            // the RX positions. The caller must ensure iPacket + 9 is a valid index. The first
            // table entry is TX, so packets[pix - 1] always stays within the sequence. Any failed
            // check sets FAILED, and checking continues so every problem is logged.
            TestResult ret = TestResult.PASSED;
            int[] protocol = (forRead) ? RdDataPkts : WrDataPkts;

            // 1. RX cmd/data
            for(int pix= iPacket; pix < iPacket +10; pix ++)
            {
                // rx <ACK> expected
                if ((protocol[pix - iPacket] & 0xF00) == 0x400)
                {
                    // RX command positions must hold an ACK command packet. Anything else is
                    // logged as C- or D- with its payload.
                    if (packets[pix].Type != PacketType.PT_CMD || packets[pix].Payload != DDC_CMD.ACK)
                    {
                        tester.Log("  --> Error : DUT responds in {0} sequence is {1}-0x{2:x2}, should be <ACK>.",
                            (forRead) ? "Read" : "Write", (packets[pix].Type == PacketType.PT_CMD) ? "C" : "D", packets[pix].Payload);
                        ret = TestResult.FAILED;
                    }
                    else
                        tester.Log("  --> DUT response a <ACK> packet.");
                }

                // rx data expected
                if ((protocol[pix - iPacket] & 0xF00) == 0x800)
                {
                    // Masking with 0xE6 keeps bits 1, 2, 5, 6 and 7. Example: 0x19 masks to 0 and
                    // passes, while 0x02 masks to 0x02 and fails.
                    if (packets[pix].Type != PacketType.PT_DATA || ((packets[pix].Payload & 0xE6) != 0))
                    {
                        tester.Log("  Error : DUT responds in {0} sequence is {1}-0x{2:x2}, should be Data with bit 1,2,5,6,7 = 0.",
                            (forRead) ? "Read" : "Write", (packets[pix].Type == PacketType.PT_CMD) ? "C" : "D", packets[pix].Payload);
                        ret = TestResult.FAILED;
                    }
                    else
                        tester.Log("  DUT response a <Data> packet = 0x{0:x2}.", packets[pix].Payload);
                }

                // Turnover time checking ...
                if ((protocol[pix - iPacket] & 0xF00) == 0x800 || (protocol[pix - iPacket] & 0xF00) == 0x400)
                {
                    // Turnover is this packet's start minus the end of the previous packet, that
                    // is, its TimeStamp plus Duration. Example: a previous packet at 1000 lasting
                    // 200, then this one at 1250, gives 50.
                    long thisTpts = packets[pix].TimeStamp - packets[pix - 1].TimeStamp - packets[pix - 1].Duration;
                    if (thisTpts > (long)SpecValues.TeARC_CM_TURNOVER.Maximum || thisTpts < (long)SpecValues.TeARC_CM_TURNOVER.Minimum)
                    {
                        tester.Log("  Error : Turnover Time of the {0} packet in sequence = {1}us not in range[{2},{3}]us.",
                            pix - iPacket + 1, thisTpts, SpecValues.TeARC_CM_TURNOVER.Minimum, SpecValues.TeARC_CM_TURNOVER.Maximum);
                        ret = TestResult.FAILED;
                    }
                    else
                        tester.Log("  TurnoverTime of the {0} packet in sequence = {1}us in range.", pix - iPacket + 1, thisTpts);

                    // check the following packet for malformed bits
                    if (packets.Count > pix + 1)
                    {
                        // The packet after the response is looked up by its startBit minus 2. If
                        // that bit index is in malBits, the response counts as carrying a
                        // malformed bit. The check is skipped when no following packet was
                        // captured.
                        if (malBits.Contains(packets[pix + 1].startBit - 2))
                        {
                            tester.Log("  Error : DUT responds packet with malformed bit.");
                            ret = TestResult.FAILED;
                        }
                        else
                            tester.Log("  DUT responds packet contains no illegal bit.");
                    }
                }
            }

            // FAILED if any RX position failed a check, otherwise PASSED.
            return ret;
        }

        /// <summary>
        /// Only the first qualifying Write and Read sequences are checked. INCONCLUSIVE is returned
        /// if the user cancels a step or if either sequence is missing.
        /// </summary>
        public static TestResult rx_HF_9_21_early(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 9-21 (early CTS version)...");
            #region user operation
            // The capture is taken after the DUT is reconnected, so it starts disconnected.
            if (!tester.AskUserOperation("Please unplug DUT from Salzburg Tx starter kit."))
            {
                tester.Log("User indicates failed to operate DUT!");
                return TestResult.INCONCLUSIVE;
            }
            #endregion

            // modified to support any possible WRR setting,
            //   received any possible Tx related cmd/Data, and check responses in Rx only.
            TestResult ret = TestResult.PASSED;

            // #1 ... issue a reset in case of ERROR_STATE
            tester.Reset();

            #region user operation
            // A wrong LED answer marks FAILED, but the test goes on to check the protocol.
            if (!tester.AskUserDecision("Is LED 2 blinking at correct rate on eARC Tx board?"))
            {
                tester.Log("Error : eARC TX LED 2 is not blinking at the correct rate.");
                ret = TestResult.FAILED;
            }
            #endregion

            #region user operation
            if (!tester.AskUserOperation("Please connect DUT to Salzburg Tx starter kit."))
            {
                tester.Log("User indicates failed to operate DUT!");
                return TestResult.INCONCLUSIVE;
            }
            #endregion

            // The capture is read straight after the reconnect prompt, with no explicit restart or
            // wait in this method.
            List<DDCPacket> packets = tester.GetCapturePackets();
            List<int> malBits = tester.GetMalformedBits();

            // -1 means not yet found. Each index is set once and never updated, so later matches
            // are ignored.
            int wrDs = -1;
            int rdDs = -1;
            int hbDs = -1;
            for (int ix = 0; ix < packets.Count; ix++)
            {
                // The bounds test guarantees that ten packets exist from ix onward before any of
                // them is indexed.
                if (packets[ix].Type == PacketType.PT_CMD && packets[ix].Payload == DDC_CMD.WRITE && ix + 9 < packets.Count)
                {
                    int i = 0;
                    // take care of come may-be-also-islegal packet ...
                    for (i = 0; i < 10; i++)
                    {
                        // i reaches 10 only when none of the ten packets is a COMMA, so a sequence
                        // broken by a COMMA is rejected.
                        if (packets[ix + i].Type == PacketType.PT_COMMA)
                            break;
                    }

                    if (wrDs == -1 && i == 10)
                    {
                        // Position 4 must be a data packet carrying the source status offset. That
                        // position is a TX data entry in the write table.
                        if (packets[ix + 4].Type == PacketType.PT_DATA && packets[ix + 4].Payload == SpecValues.SOURCE_STATUS_OFFSET)
                        {
                            wrDs = ix;
                            tester.Log("--- --- Found DDC <Write> 0xD1 sequence at packet index = {0} --- ---", ix);
                            TestResult tr = sub_check_9_21_early(ref tester, ref packets, wrDs, false, ref malBits);
                            if (tr != TestResult.PASSED)
                                ret = tr;
                        }
                    }
                }

                if (packets[ix].Type == PacketType.PT_CMD && packets[ix].Payload == DDC_CMD.READ && ix + 9 < packets.Count)
                {
                    int i = 0;
                    for (i = 0; i < 10; i++)
                    {
                        if (packets[ix + i].Type == PacketType.PT_COMMA)
                            break;
                    }

                    if (rdDs == -1 && i == 10)
                    {
                        // Same as the write search, but position 4 must carry the sink status
                        // offset and the read table is used.
                        if (packets[ix + 4].Type == PacketType.PT_DATA && packets[ix + 4].Payload == SpecValues.SINK_STATUS_OFFSET)
                        {
                            rdDs = ix;
                            tester.Log("--- --- Found DDC <Read> 0xD0 sequence at packet index = {0} --- ---", ix);
                            TestResult tr = sub_check_9_21_early(ref tester, ref packets, rdDs, true, ref malBits);
                            if (tr != TestResult.PASSED)
                                ret = tr;
                        }
                    }
                }

                if (hbDs == -1 && rdDs != -1 && wrDs != -1)
                {
                    // Set once both sequences are found, as the lower of the two start indices.
                    hbDs = (rdDs > wrDs) ? wrDs : rdDs;
                    tester.Log("--- --- Found HeartBeat sequence at packet index = {0} --- ---", hbDs);
                }
            }

            // not such values can be checked ..
            if (hbDs == -1)
            {
                // Reached whenever either sequence is missing. It returns INCONCLUSIVE even if a
                // FAILED was already recorded from the one that was found.
                tester.Log("Error : found no heartbeat sequence.");
                return TestResult.INCONCLUSIVE;
            }

            return ret;
        }
        #endregion
        #region private

        /// <summary>
        /// Pairs a source tester with a timeout value. The Tx variant below holds a sink tester
        /// instead.
        /// </summary>
        public class CollectBitsRunConfigRx
        {
            public CollectBitsRunConfigRx(ISourceTester tr, int t)
            {
                tester = tr;
                Timeout = t;
            }

            public Int32 Timeout;
            public ISourceTester tester;
        }

        public class CollectBitsRunConfigTx
        {
            public CollectBitsRunConfigTx(ISinkTester tr, int t)
            {
                tester = tr;
                Timeout = t;
            }

            public Int32 Timeout;
            public ISinkTester tester;
        }

        public class CapLatResults
        {
            /// <summary>
            /// Every field starts at -1, a value no list index can take, so an unset entry can be
            /// told apart from a found one.
            /// </summary>
            public CapLatResults()
            {
                Cap0to1_Hb_Index = -1;
                Cap1to0_Hb_Index = -1;
                CapConf0to1_Hb_Index = -1;
                CapConf1to0_Hb_Index = -1;
                Lat0to1_Hb_Index = -1;
                Lat1to0_Hb_Index = -1;
                LatConf0to1_Hb_Index = -1;
                LatConf1to0_Hb_Index = -1;
                Cap0to1_Msg_Index = -1;
                Cap1to0_Msg_Index = -1;
                Lat0to1_Msg_Index = -1;
                Lat1to0_Msg_Index = -1;
                CapConf0to1_Msg_Index = -1;
                CapConf1to0_Msg_Index = -1;
                LatConf0to1_Msg_Index = -1;
                LatConf1to0_Msg_Index = -1;
                Edid_Msg_Index = -1;
                Erx_Msg_Index = -1;
                HdmiHpd1to0_Msg_Index = -1;
                HdmiHpd0to1_Msg_Index = -1;
            }

            public int Cap0to1_Hb_Index;
            public int Cap1to0_Hb_Index;
            public int CapConf0to1_Hb_Index;
            public int CapConf1to0_Hb_Index;
            public int Lat0to1_Hb_Index;
            public int Lat1to0_Hb_Index;
            public int LatConf0to1_Hb_Index;
            public int LatConf1to0_Hb_Index;
            public int Cap0to1_Msg_Index;
            public int Cap1to0_Msg_Index;
            public int Lat0to1_Msg_Index;
            public int Lat1to0_Msg_Index;
            public int CapConf0to1_Msg_Index;
            public int CapConf1to0_Msg_Index;
            public int Edid_Msg_Index;
            public int LatConf0to1_Msg_Index;
            public int LatConf1to0_Msg_Index;
            public int Erx_Msg_Index;
            public int HdmiHpd1to0_Msg_Index;
            public int HdmiHpd0to1_Msg_Index;
        }

        public enum BitsPrintType
        {
            MatchSkip = 0,
            NoMatchFail = 1,
        }

        /// <summary>
        /// These values match the 0xF00 nibbles in the pattern tables of sub_check_9_21_early,
        /// which compares against the literal numbers instead of this enum.
        /// </summary>
        private enum ReadPtnType
        {
            TxCmd = 0x100,
            TxDat = 0x200,
            RxCmd = 0x400,
            RxDat = 0x800,
        }

        /// <summary>
        /// Pairs a clock rate with the channel-status sample-frequency code it maps to.
        /// </summary>
        private struct SampFreq
        {
            public float ClockRate;
            public CsAudioSF SampFreqField;
        }

        /// <summary>
        /// Static, so its contents are shared by every test in the class and kept between calls.
        /// </summary>
        private static List<CaptureBits> _hpdBits = new List<CaptureBits>();

        /// <summary>
        /// Entries rise in ClockRate order. Each rate is 128 times the frequency its field names,
        /// for example 48K × 128 = 6144000.
        /// </summary>
        private static SampFreq[] SampFreqArray = new SampFreq[]
        {
            new SampFreq() { ClockRate = 2822400f, SampFreqField = CsAudioSF.CsSF_22_05K },
            new SampFreq() { ClockRate = 3072000f, SampFreqField = CsAudioSF.CsSF_24K },
            new SampFreq() { ClockRate = 4096000f, SampFreqField = CsAudioSF.CsSF_32K },
            new SampFreq() { ClockRate = 5644800f, SampFreqField = CsAudioSF.CsSF_44_1K },
            new SampFreq() { ClockRate = 6144000f, SampFreqField = CsAudioSF.CsSF_48K },
            new SampFreq() { ClockRate = 8192000f, SampFreqField = CsAudioSF.CsSF_64K },
            new SampFreq() { ClockRate = 11289600f, SampFreqField = CsAudioSF.CsSF_88_2K },
            new SampFreq() { ClockRate = 12288000f, SampFreqField = CsAudioSF.CsSF_96K },
            new SampFreq() { ClockRate = 16384000f, SampFreqField = CsAudioSF.CsSF_128K },
            new SampFreq() { ClockRate = 22579200f, SampFreqField = CsAudioSF.CsSF_176_4K },
            new SampFreq() { ClockRate = 24576000f, SampFreqField = CsAudioSF.CsSF_192K },
            new SampFreq() { ClockRate = 32768000f, SampFreqField = CsAudioSF.CsSF_256K },
            new SampFreq() { ClockRate = 45158400f, SampFreqField = CsAudioSF.CsSF_352_8K },
            new SampFreq() { ClockRate = 49152000f, SampFreqField = CsAudioSF.CsSF_384K },
            new SampFreq() { ClockRate = 65536000f, SampFreqField = CsAudioSF.CsSF_512K },
            new SampFreq() { ClockRate = 90316800f, SampFreqField = CsAudioSF.CsSF_705_6K },
            new SampFreq() { ClockRate = 98304000f, SampFreqField = CsAudioSF.CsSF_768K },
            new SampFreq() { ClockRate = 131072000f, SampFreqField = CsAudioSF.CsSF_1024K },
            new SampFreq() { ClockRate = 180633600f, SampFreqField = CsAudioSF.CsSF_1411_2K },
            new SampFreq() { ClockRate = 196608000f, SampFreqField = CsAudioSF.CsSF_1536K }
        };

        /// <summary>
        /// Static like _hpdBits, so anything added here stays between test runs.
        /// </summary>
        private static List<CaptureBits> _P5vdBits = new List<CaptureBits>();
        #endregion

        /// <summary>
        /// Groups one candidate audio format from its capability type, layout, sample frequency,
        /// bandwidth and CA fields.
        /// </summary>
        public class PossibleAudioFormat
        {
            public AudioCapType type;
            public AudioLayout lo;
            public AudioSF sf;
            public AudioBW bw;
            public AudioCA ca;
            public PossibleAudioFormat(AudioCapType t, AudioLayout l, AudioSF s, AudioBW w, AudioCA c)
            {
                type = t;
                lo = l;
                sf = s;
                bw = w;
                ca = c;
            }
        }
    }
}
