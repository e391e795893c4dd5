/*
 * Runs eARC compliance checks for both the receive and transmit sides of the link. The test
 * methods check CDF capability flags, prepare the tester hardware, prompt the operator to act on
 * the device under test where needed, and turn the measured results into a TestResult.
 * OperateDUTSendAudio builds the prompt that describes which audio to play. BitsMatch compares a
 * masked byte of captured channel-status bits with expected values, and CheckTxMuteProcedure runs
 * a mute and un-mute round trip. tx_HF_5_1_38 runs CollectHpdEdges on a background thread, and the
 * two share the static _hpdBits list and pollingEnd flag: the flag must be reset before the thread
 * starts, and the thread must be joined before the list is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitLogViewer;
using eARCBasic.Interfaces;
using System.Threading;

namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        #region static methods
               
        /// <summary>
        /// Logs the requested audio format, then shows the same details to the operator as a prompt
        /// and waits for an answer. It returns false only when the operator cancels, and both
        /// callers here turn that into INCONCLUSIVE. TxDUT decides who is asked to play (the DUT or
        /// an external source) and whether a layout line is included. The cdfRef name and procedure
        /// pairs are optional: an empty name suppresses both its log line and its mention in the
        /// prompt.
        /// </summary>
        public static bool OperateDUTSendAudio(ITester tester, bool TxDUT, AudioLayout layout, AudioCodingType type, AudioSF sampleF, AudioBW bitW,
            AudioCA channelA, string cdfRefName = "", string cdfRefProc = "", string cdfRef2Name = "", string cdfRef2Proc = "", string caListStr = "")
        {
            if (!cdfRefName.Equals(""))
            {
                tester.Log("{0} : {1}", cdfRefName, cdfRefProc);
            }
            if (!cdfRef2Name.Equals(""))
            {
                tester.Log("{0} : {1}", cdfRef2Name, cdfRef2Proc);
            }

            tester.Log("running with Audio Format :");
            if (TxDUT)
            {
                // layoutStrings is indexed by the numeric value of the layout, so its order must
                // follow AudioLayout; the channel-allocation suffix is appended only for Lo8.
                tester.Log(" > [ {0}{1} ] layout", layoutStrings[(int)layout], layout == AudioLayout.Lo8 ? caSuffixString(channelA) : "");
            }
            tester.Log(" > [ {0} ] format", type);
            // SF_MAXIMUM_UNKNOWN gets a fixed text in the log, but the prompt built below always
            // prints the trimmed enum name.
            if (sampleF == AudioSF.SF_MAXIMUM_UNKNOWN)
            {
                tester.Log(" > Maximum Link Rate Supported", sampleF.ToString().Substring(3));
            }
            else
            {
                // Substring(3) drops the first three characters of the enum name, so SF_48_0K
                // prints as 48_0K; every name passed here needs at least three characters or
                // Substring throws.
                tester.Log(" > [ {0} ] Hz sample frequency", sampleF.ToString().Substring(3));
            }
            // LPCM is described by sample size and channel allocation; any other coding type is
            // described by the bit-rate text from GetCompressAudBitRateToRun.
            if (type == AudioCodingType.LPCM)
            {
                string catmp = (layout == AudioLayout.Lo16 || layout == AudioLayout.Lo32) ? caListStr : UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[(int)channelA];
                // Same three-character trim as the sample frequency: BW_16B prints as 16B.
                tester.Log(" > [ {0} ] bit sample size", bitW.ToString().Substring(3));
                // Lo16 and Lo32 get no channel-allocation line.
                if (layout != AudioLayout.Lo16 && layout != AudioLayout.Lo32)
                {
                    tester.Log(" > [ {0} ] channel allocation", catmp);
                }
            }
            else
            {
                tester.Log(" > {0}", GetCompressAudBitRateToRun(type, layout, TxDUT));
            }
            
            
            // The prompt repeats the logged details in the same order, with CRLF line ends; only
            // the addressee and the layout line depend on TxDUT.
            string ssAsk = string.Format("Please operate {0} to send :\r\n", TxDUT ? "DUT" : "External Audio Source");
            if (TxDUT)
            {
                // A 2.0 allocation in Lo8 is worded as a multi-channel two-channel layout instead
                // of using the generic layout string and suffix.
                if (layout == AudioLayout.Lo8 && channelA == AudioCA.CA_2_0_CH)
                {
                    ssAsk += string.Format(" > [ Multi-Channel 2-Channel ] layout\r\n");
                }
                else
                {
                    ssAsk += string.Format(" > [ {0}{1} ] layout\r\n", layoutStrings[(int)layout], layout == AudioLayout.Lo8 ? caSuffixString(channelA) : "");
                }
            }
            ssAsk += string.Format(" > [ {0} ] format\r\n", type);
            // Unlike the log, there is no special text for SF_MAXIMUM_UNKNOWN here; the trimmed
            // enum name is shown as is.
            ssAsk += string.Format(" > [ {0} ] Hz sample frequency\r\n", sampleF.ToString().Substring(3));
            if (type == AudioCodingType.LPCM)
            {
                string catmp = (layout == AudioLayout.Lo16 || layout == AudioLayout.Lo32) ? caListStr : UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[(int)channelA];
                ssAsk += string.Format(" > [ {0} ] bit sample size\r\n", bitW.ToString().Substring(3));
                if (layout != AudioLayout.Lo16 && layout != AudioLayout.Lo32)
                {
                    ssAsk += string.Format(" > [ {0} ] channel allocation\r\n", catmp);
                }
            }
            else
            {
                ssAsk += string.Format(" > {0}\r\n", GetCompressAudBitRateToRun(type, layout, TxDUT));
            }

            // The second reference is only ever named together with the first. When only the first
            // name is set, it is named alone; with both names empty, no "using" line is added.
            if (!cdfRef2Name.Equals(""))
            {
                ssAsk += string.Format("using [ {0} ] and [ {1} ]\r\n", cdfRefName, cdfRef2Name);
            }
            else if (!cdfRefName.Equals(""))
            {
                ssAsk += string.Format("using [ {0} ]\r\n", cdfRefName);
            }

            // Blocks until the operator answers; false is treated as a cancel and logged as such.
            bool ans = tester.AskUserOperation(ssAsk);
            if (!ans)
            {
                tester.Log("Error : User canceled the operation.");
                return false;
            }

            return true;
        }        

        /// <summary>
        /// Packs up to eight channel-status bits into one byte: for each bit t set in mask, it
        /// takes bitsIn[startIdx + t]. It then compares that byte with ref1 and ref2, and either
        /// match counts. Positions outside the mask stay 0 in the packed byte, so a reference must
        /// also have 0 there to match. Mask bits above 7 are ignored, and every startIdx + t that
        /// is read must lie inside bitsIn. printT decides which outcomes are logged: both match and
        /// mismatch for NoMatchFail, only a match for MatchSkip.
        /// </summary>
        public static bool BitsMatch(ref ISourceTester tester, ref List<bool> bitsIn, int startIdx, int mask, byte ref1, byte ref2, BitsPrintType printT = BitsPrintType.NoMatchFail)
        {
            string bitStr = "";
            string refVS = "[";
            string refC1 = "[";
            string refC2 = "[";

            // Built LSB first. Example: mask 0x3B at startIdx 0 reads bits 0, 1, 3, 4 and 5; if
            // only bit 1 is set, Bits becomes 0x02, bitStr reads 0,1,3,4,5 and refVS reads
            // [01000].
            byte Bits = 0;
            for (int t = 0; t < 8; t++)
            {
                if ((mask & (1 << t)) != 0)
                {
                    bitStr += string.Format("{0},", startIdx + t);
                    if (bitsIn[startIdx + t])
                    {
                        Bits |= (byte)(1 << t);
                    }
                    // The three bracketed strings hold the captured value and both reference
                    // values at the masked positions only, in ascending bit order, so they line up
                    // character by character in the log.
                    refVS += string.Format("{0}", bitsIn[startIdx + t] ? 1 : 0);
                    refC1 += string.Format("{0}", ((ref1 & (1 << t)) != 0) ? 1 : 0);
                    refC2 += string.Format("{0}", ((ref2 & (1 << t)) != 0) ? 1 : 0);
                }
            }
            // Drops the trailing comma. With a mask that selects none of bits 0–7, the string is
            // empty and Substring throws ArgumentOutOfRangeException, so callers must select at
            // least one bit.
            bitStr = bitStr.Substring(0, bitStr.Length - 1);
            refVS += "]";
            refC1 += "]";
            refC2 += "]";
            bool ans = (Bits == ref1) || (Bits == ref2);
            if (printT == BitsPrintType.NoMatchFail)
            {
                if (ans)
                {
                    tester.Log("\t CS Bits {0}={1} match expected value.", bitStr, refVS);
                }
                else
                {
                    // When both references are equal, only one expected value is printed.
                    if (ref1 == ref2)
                    {
                        tester.Log("\t Error : CS Bits {0}={1} does not match expected value {2}.", bitStr, refVS, refC1);
                    }
                    else
                    {
                        tester.Log("\t Error : CS Bits {0}={1} does not match expected value {2} or {3}.", bitStr, refVS, refC1, refC2);
                    }
                }
            }
            else if (printT == BitsPrintType.MatchSkip)
            {
                // MatchSkip logs nothing on a mismatch; the caller learns of it only from the
                // return value.
                if (ans)
                {
                    tester.Log("\t CS Bits {0}={1} match expected value, skip next step.", bitStr, refVS);
                }
            }

            return ans;
        }

        //--------------------------------------------

        public static TestResult rx_HF_5_2_39(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-39 ...");

            // Reset eTester
            tester.Reset();

            // A failed connection is recorded without stopping; the EDID check still runs, and
            // this FAILED overrides its result at the end.
            TestResult overall = TestResult.PASSED;

            // establish ARC
            ConnectionTimingConfigsTx timingConfs = new ConnectionTimingConfigsTx();
            // The CDF period is scaled by 1000, the same scaling tx_HF_5_1_38 uses when comparing
            // it with Environment.TickCount milliseconds.
            timingConfs.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;
            timingConfs.bit_timing.THeartBeat = SpecValues.THeartBeat.Maximum - 3;

            if (!(tester.Establish_Connection_to_eARC_RX_Procedure(timingConfs, false)))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                overall = TestResult.FAILED;
            }

            // Cleared after the connection is made and before the HPD pulse, so the read-out
            // status checked below covers only what happens after this point.
            tester.ClearBaseBoardEDIDReadStatus();

            // Restart initial capture.
            tester.RestartCapture(false);
            // Wait for a while before checking initial capture.
            Thread.Sleep(100);


            // HPD is held low for the spec minimum low time and then returned high; this pulse is
            // the event the DUT must answer by rereading the EDID.
            tester.SetTxStatusBitHDMIHpd(false);

            Thread.Sleep(SpecValues.THDMI_HPD_LOW.Minimum);

            // Set HPD low -> high
            tester.SetTxStatusBitHDMIHpd(true);

            // Gives the DUT one second to react before capture messages are collected and the
            // read-out status is checked.
            Thread.Sleep(1000);

            tester.GetCaptureMessages();

            // Reset Result
            TestResult testResult = TestResult.PASSED;

            bool bEdidReadout = tester.CheckBaseBoardEdidReadOut();
            if (!bEdidReadout)
            {
                tester.Log("Error : DUT does not reread the HDMI EDID in the eARC TX after HDMI_HPD returns to \"1\"");
                testResult = TestResult.FAILED;
            }
            else
            {             
                tester.Log("DUT rereads the HDMI EDID in the eARC TX after HDMI_HPD returns to \"1\"");
                testResult = TestResult.PASSED;
            }


            // Keep test result as overall value.
            if (overall == TestResult.FAILED)
                return TestResult.FAILED;
            else
                return testResult;
        }

        //----------------------------------------

        public static TestResult rx_HF_5_2_28(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-28 ...");

            // All CDF checks come before tester.Reset, so a skipped or misdeclared DUT leaves the
            // tester untouched. Layout A support is the precondition (SKIPPED); the remaining
            // checks require Layout B to declare the same compressed-format support as Layout A
            // (FAILED).
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\".");
                return TestResult.FAILED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count == 0)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are all \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }
            if (cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A != cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_AC3_LAYOUT_A is not identical to CDF_EARC_SUPPORTS_AC3_LAYOUT_B.");
                return TestResult.FAILED;
            }
            if (cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A != cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A is not identical to CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B.");
                return TestResult.FAILED;
            }
            // The check passes when both lists are the same object, or both are non-null with
            // equal elements in the same order; if exactly one is null, it fails.
            if (cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A != cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
                && (cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A == null || cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B == null
                    || !cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.SequenceEqual(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B)))
            {
                tester.Log("Error : CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not identical to CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.");
                return TestResult.FAILED;
            }

            // Reset eTester
            tester.Reset();           

            ConnectionTimingConfigsTx timingConfs = new ConnectionTimingConfigsTx();           
            timingConfs.audio_check_only = true;
            timingConfs.snoop_common_msgs = cdf.Snoop_Common_Message;
            timingConfs.audio_mode_spdif = true;
            timingConfs.forCompressTest = true;
            // The slowest Layout A compressed format from the CDF decides both the prompt text
            // and, for internal sources, which SPDIF file is streamed.
            AudioCodingType catest_Compress = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutA);

            AudioSF samFreq = AudioSF.SF_48_0K;
            // In external mode the operator is asked to start the source before any connection is
            // made. TxDUT is false, so the prompt names the external source and omits the layout
            // line; a cancel ends the test as INCONCLUSIVE.
            if (cdf.External_Audio_Mode)
            {
                timingConfs.audioPath = StreamAudPath.HDMI;
                if (!OperateDUTSendAudio(tester, false, AudioLayout.LoA_Compress, catest_Compress, samFreq, AudioBW.BW_16B, AudioCA.CA_2_0_CH))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }
            else // Internal sources
            {
                timingConfs.audioPath = StreamAudPath.FPGA_SPDIF;
                if (catest_Compress == AudioCodingType.AC3)
                {
                    timingConfs.audioFile = AudioDataType.file_tone_ac3_61937_spdif;
                }
                else if (catest_Compress == AudioCodingType.DTS)
                {
                    timingConfs.audioFile = AudioDataType.file_tone_dts_61937_spdif;
                }
                else
                {
                    // Only AC3 and DTS have internal SPDIF files here; any other slowest format
                    // aborts with an exception instead of a TestResult.
                    throw new Exception("Internal (SPDIF) mode is not ready yet for selected format, please use External mode for this test.");
                }
            }

            // The connection is made only after the audio source has been chosen, using the
            // audio-only and compressed-test settings set above.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(timingConfs, false))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }

            // Audio correctness is judged by the operator; only a confirmed answer continues to
            // the mute check.
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly.");
                return TestResult.FAILED;
            }
            tester.Log("DUT receives the Audio on all channels correctly.");

            //==============================

            return CheckMuteProcedure(ref tester);
        }

        //----------------------------------------

        public static TestResult tx_HF_5_1_38(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-38 ...");           

            // Port 0 is rejected before any hardware is touched.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // Stop salzburg
            tester.stopSalzburg(true);

            Thread.Sleep(200);

            // Choose port.
            byte testport = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            // Only the low byte of CDF_EARC_TEST_PORT_NO is used, so 257 (0x101) selects port 1.
            // The port is changed between stopping and restarting, with a 200 ms pause after the
            // stop.
            tester.setPort(testport);

            // Start salzburg.
            tester.stopSalzburg(false);

            //-------------
            // pre-condition
            //-------------

            if (!cdf.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY)
            {
                // Checked only after the port switch, so even a skipped run leaves the tester on
                // the selected port.
                tester.Log("CDF_EARC_OP_CAN_CONTROL_TX_STANDBY is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            // Reset eTester
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);

            // HDMI ARC power off/on
            tester.Set5vState(false);
            // +5V is removed for 500 ms and then restored; the HPD wait below is timed from the
            // restore.
            Thread.Sleep(500);
            tester.Set5vState(true);

            // If HPD is already high, the loop still runs but breaks on its first poll. If the
            // test period is 0, the loop never runs and this first read alone decides the result.
            bool hpdState = tester.GetHpdState();

            int tStart = Environment.TickCount;
            // Polls every 500 ms until CDF_EARC_TEST_PERIOD times 1000 TickCount milliseconds have
            // passed; for example, a period of 5 allows about ten polls.
            while ((Environment.TickCount - tStart) < (cdf.CDF_EARC_TEST_PERIOD * 1000))
            {
                if (tester.GetHpdState())
                {
                    hpdState = true;
                    break;
                }
                tester.Log("waiting for HPD to be high ...");
                Thread.Sleep(500);
            }
            if (!hpdState)
            {
                tester.Log("Error : HPD signal does not go to \"1\" within CDF_EARC_TEST_PERIOD from the application of HDMI +5 Power!");
                return TestResult.FAILED;
            }
            tester.Log("HPD signal goes to \"1\" within CDF_EARC_TEST_PERIOD from the application of HDMI +5 Power!");

            //-----------------------
            // Start another thread for Cap
            //-----------------------

            Thread pollingThread = null;            

            // Hands the tester to the polling thread; the thread reports only through the static
            // _hpdBits list.
            CollectBitsRunConfigRx tConf = new CollectBitsRunConfigRx(tester, 20000);
            ParameterizedThreadStart pTStart = new ParameterizedThreadStart(CollectHpdEdges);
            pollingThread = new Thread(pTStart);
            // Background, so a leftover thread would not keep the process alive; it is still
            // stopped and joined below.
            pollingThread.IsBackground = true;
            // Reset before Start, because a true value left over from an earlier run would make
            // the new thread exit after its first sample.
            pollingEnd = false;
            pollingThread.Start(tConf);

            // The thread polls HPD while this prompt blocks, so the Standby enter and exit must
            // happen inside that window.
            bool ans = tester.AskUserOperation("Operator causes DUT to enter, then exit Standby using the procedure CDF_EARC_OP_CONTROL_TX_STANDBY_PROC.");
            // Set and joined before the answer is checked, so the thread is stopped on a cancel
            // too, and _hpdBits is complete and no longer being written when it is read below.
            pollingEnd = true;

            // wait for threading to join back in.
            pollingThread.Join();

            if (!ans)
            {
                tester.Log("User indicates failed to operate DUT to enter then exit Standby!");
                return TestResult.INCONCLUSIVE;
            }
            // Measure maximum interval between falling edge and rising edge of HPD
            long maxInterval = -1;
            // CollectHpdEdges stores an entry only on a level change, so levels alternate, and
            // each low entry followed by a high one marks one low period. Example: (1000, high),
            // (1500, low), (1750, high) gives 250 ms at h = 2, which passes; a 60 ms gap would
            // fail the 100 ms check. Without any low-to-high pair, maxInterval stays -1.
            for (int h = 0; h < _hpdBits.Count; h++)
            {
                if ((h > 0) && _hpdBits[h].level && !_hpdBits[h - 1].level)
                {
                    /* Current is rising, and previous is falling */
                    long diff = (_hpdBits[h].timeStamp - _hpdBits[h - 1].timeStamp);
                    maxInterval = Math.Max(maxInterval, diff);
                }
            }
            // -1 means no low-to-high HPD transition was seen while the prompt was open.
            if (maxInterval < 0)
            {
                tester.Log("Error : DUT does not set the HPD signal to \"0\" then back to \"1\" within CDF_EARC_TEST_PERIOD.");
                return TestResult.FAILED;
            }
            else if (maxInterval < 100)
            {
                tester.Log("Error : DUT does not keep the HPD signal at \"0\" for at least 100 mSec, measured low period = {0} ms.", maxInterval);
                return TestResult.FAILED;
            }
            tester.Log("DUT sets and keeps the HPD signal at \"0\" for >= 100 mSec, measured low period = {0} ms.", maxInterval);

            //-----------------------
            // after Cap has been recorded in RT, establish ARC again
            //-----------------------

            ConnectionTimingConfigsRx rxTimingConfs = new ConnectionTimingConfigsRx();

            // Reconnects as eARC TX on the same port after the HPD pulse; a failure here fails the
            // test even if the pulse was correct.
            if (!(tester.Establish_Connection_to_eARC_TX_Procedure(rxTimingConfs, false, testport)))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }            

            // Return result.
            return TestResult.PASSED;
        }

        //--------------------------------

        public static void CollectHpdEdges(object conf)
        {
            // Runs on the thread started by tx_HF_5_1_38; conf must be a CollectBitsRunConfigRx,
            // or the cast throws InvalidCastException.
            CollectBitsRunConfigRx tConf = (CollectBitsRunConfigRx)conf;
            ISourceTester tester = tConf.tester;

            // Cleared at thread start, so each run begins with only its own samples; the list is
            // the thread's only output.
            _hpdBits.Clear();

            // initial start
            bool oldStat = tester.GetHpdState();
            bool newStat = oldStat;
            // The first entry is the level at start, stamped with TickCount milliseconds, so the
            // list always holds at least one entry.
            _hpdBits.Add(new CaptureBits((long)Environment.TickCount, newStat));

            tester.Log("  enter polling HPD ...");
            while (true)
            {
                newStat = tester.GetHpdState();
                // Only level changes are stored, polled roughly every millisecond; a pulse shorter
                // than one poll cycle can go unseen.
                if (newStat != oldStat)
                {
                    _hpdBits.Add(new CaptureBits(Environment.TickCount, newStat));
                    tester.Log("  got new status = {0} ...", newStat);
                }
                oldStat = newStat;

                // pollingEnd is checked after a sample is taken, so the last state before stopping
                // is still recorded.
                if (pollingEnd)
                {
                    break;
                }
                Thread.Sleep(1);
            }
            tester.Log("  exit polling HPD ...");            
        }

        //-------------------------------

        public static TestResult tx_HF_5_1_27(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-27 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // Stop salzburg
            tester.stopSalzburg(true);

            Thread.Sleep(200);

            // Choose port.
            byte testport = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(testport);

            // Start salzburg.
            tester.stopSalzburg(false);

            //-------------
            // pre-condition
            //-------------

            if (!cdf.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO is \"N\", SKIP this test");
                return TestResult.SKIPPED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count == 0)
            {
                tester.Log("CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }            

            // Reset eTester
            tester.Reset();

            // ElementAt(1) is read below for the sample frequency, so the list needs at least two
            // entries; fewer fails the test.
            if (cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count() < 2)
            {
                tester.Log("Error : CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }

            // HasWARN collects warnings across all iterations and only turns a PASSED overall into
            // WARNING at the end.
            bool HasWARN = false;
            TestResult overall = TestResult.PASSED;
            var cat_compress = new List<AudioCodingType>();
            var cat_sample = new List<AudioSF>();
            // The slowest declared Layout A format is tested unless GetCdfCompressType reports
            // ReferStreamHeader; its sample frequency comes from the second entry of the
            // lowest-bitrate list.
            var catlow = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutA);
            var sflow = CdfParseHelper.GetAudioSFSupported(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.ElementAt(1));
            if (catlow != AudioCodingType.ReferStreamHeader)
            {
                cat_compress.Add(catlow);
                cat_sample.Add(sflow);
            }
            // The fastest format is added only if it differs from the slowest, so a DUT with one
            // format runs a single iteration; cat_sample is kept parallel to cat_compress.
            var cathgh = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutA);
            if ((cathgh != catlow) && (cathgh != AudioCodingType.ReferStreamHeader))
            {
                cat_compress.Add(cathgh);
                // Only a tested highest-bitrate format has its descriptor read.
                cat_sample.Add(CdfParseHelper.GetAudioSFSupported(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.ElementAt(1)));
            }
            // Indexes cat_sample in step with the foreach over cat_compress, and is incremented
            // once per iteration inside the OperateDUTSendAudio call.
            int sample = 0;
            // If neither format was added, no iteration runs and the test returns PASSED.
            foreach (var cai in cat_compress)
            {
                tester.Log(" == Running iteration ...");
                // BaseBoard Capability Control
                tester.ConfigureCapabilities(7, 0);
                // establish ARC
                ConnectionTimingConfigsRx timingConfs = new ConnectionTimingConfigsRx();                               
                timingConfs.audio_check_only = true; // only audio is tested here.                                
                // Each iteration reconnects from scratch; a failed connection returns FAILED at
                // once and skips any remaining format.
                if (!(tester.Establish_Connection_to_eARC_TX_Procedure(timingConfs, false, testport)))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    return TestResult.FAILED;
                }
                //==============================
                // operator requested to send audio
                if (!OperateDUTSendAudio(tester, true, AudioLayout.LoA_Compress, cai, cat_sample[sample++], AudioBW.BW_NONE, AudioCA.CA_2_0_CH, 
                    "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC))
                {
                    return TestResult.INCONCLUSIVE;
                }
                //==============================
                // DUT is sending audio now, do the test procedure
                // gather audio data
                AudioResults tmpRefRes = tester.GetAudioResults();
                // A channel-status mismatch warning from the tester only raises HasWARN and does
                // not fail the test.
                if (tmpRefRes.csMismatchWarn)               
                    HasWARN = true;                
                if (!tmpRefRes.PreambleOk)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    overall = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has a valid sequence of Preambles.");
                }
                if (tmpRefRes.VbitsCorrect)
                {
                    tester.Log("WARN : Audio Data does not have V bit equal to \"1\".");
                    HasWARN = true;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"0\".");
                }
                // Mask 0x3B reads channel-status bits 0, 1, 3, 4 and 5; the expected 0x02 means
                // bit 1 is set and the others are clear. Both references are equal, so only one
                // value is accepted.
                if (!TC.BitsMatch(ref tester, ref tmpRefRes.CsBits.bits, 0, (1 << 1) | (1 << 0) | (1 << 3) | (1 << 4) | (1 << 5),
                    (byte)((1 << 1)), (byte)((1 << 1)), TC.BitsPrintType.NoMatchFail))
                {
                    overall = TestResult.FAILED;
                }
                CsAudioSF realSampF;
                // The same ClockRate is multiplied by 1000 here and divided by 1000 below: a
                // ClockRate of 6144 gives 6144000 for this lookup and 6.144 for the link-rate
                // check.
                var sampTmp = tmpRefRes.ClockRate * 1000f;
                var tmpRet = SampFreqFromMeasuredBitrate(sampTmp, out realSampF);
                tester.Log("Sample Rate Field is {0}", realSampF);                    
                // The sample-frequency field is compared only when the measured rate maps to a
                // known CsAudioSF; otherwise the unrecognized rate fails the iteration.
                if (tmpRet == TestResult.PASSED)
                {
                    // Mask 0xCF reads bits 24–27, 30 and 31. The realSampF byte must match at
                    // those positions and must be 0 at its bits 4 and 5, since unmasked positions
                    // pack as 0.
                    if (!TC.BitsMatch(ref tester, ref tmpRefRes.CsBits.bits, 24, (1 << 6) | (1 << 7) | (1 << 3) | (1 << 0) | (1 << 1) | (1 << 2),
                        (byte)realSampF, (byte)realSampF, TC.BitsPrintType.NoMatchFail))
                    {
                        overall = TestResult.FAILED;
                    }
                }
                else
                {
                    tester.Log("Error : eARC Audio Data Rate not recognized.");
                    overall = TestResult.FAILED;
                }
                // Channel-status bits 44–47 must all be 0.
                if (!TC.BitsMatch(ref tester, ref tmpRefRes.CsBits.bits, 44 ,(1 << 3) | (1 << 2) | (1 << 1) | (1 << 0), (byte)(0), (byte)(0), TC.BitsPrintType.NoMatchFail))
                {
                    overall = TestResult.FAILED;
                }
                // The full byte at channel-status bits 136–143 must be 0.
                if (!TC.BitsMatch(ref tester, ref tmpRefRes.CsBits.bits, 136, (1 << 0) | (1 << 1) | (1 << 2) | (1 << 3) | (1 << 4) | (1 << 5) | (1 << 6) | (1 << 7),
                    (byte)(0), (byte)(0), TC.BitsPrintType.NoMatchFail))
                {
                    overall = TestResult.FAILED;
                }
                if (!tmpRefRes.PbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    overall = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }
                if (tmpRefRes.ECCDisabled)
                {
                    tester.Log("Error : Audio Data has ECC disabled.");
                    overall = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has ECC enabled.");
                }
                sampTmp = tmpRefRes.ClockRate / 1000f;
                // Compared in the units of the log message: a ClockRate of 3072 gives 3.072 and
                // fails, while 6144 gives 6.144 and passes.
                if (sampTmp < 4.096f)
                {
                    tester.Log(string.Format("Error : the Link Bit Rate is less than 4.096 MHz, measured rate = {0} MHz", sampTmp));
                    overall = TestResult.FAILED;
                }
                else
                {
                    tester.Log(string.Format("The Link Bit Rate is >= 4.096 MHz, measured rate = {0} MHz", sampTmp));
                }
                TestResult tmp;                
                // Mute steps run only when the CDF says the operator can control mute; skipping
                // them leaves the result unchanged.
                if (!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                {
                    tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                }
                else
                {
                    tmp = TC.CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC);
                    // Only FAILED from the mute check lowers overall; any other result is ignored.
                    if (tmp == TestResult.FAILED)
                    {
                        overall = TestResult.FAILED;
                    }
                }                
            }
            // A FAILED from any iteration outranks warnings; WARNING is returned only when every
            // check passed and at least one warning was raised.
            if (HasWARN && (overall == TestResult.PASSED))
            {
                return TestResult.WARNING;
            }
            return overall;
        }

        //-----------------------------

        private static TestResult CheckTxMuteProcedure(ref ISourceTester tester, string cdfRefName, string cdfRefProc)
        {
            // Runs mute and then un-mute, with one operator prompt each and a small audio reading
            // after each prompt. A cancel at either prompt returns FAILED at once. A wrong Mute
            // flag marks FAILED but still lets the remaining step run.
            TestResult ret = TestResult.PASSED;

            tester.Log(" == checking Mute function ...");
            tester.Log("{0} : {1}", cdfRefName, cdfRefProc);
            // Both prompts carry the same CDF procedure name and text; only the requested action
            // differs.
            string ask = string.Format("Please operate DUT to Mute the audio, \r\n ");
            ask += string.Format("using [ {0} ] :\r\n", cdfRefName);
            ask += string.Format("\t [ {0} ] ", cdfRefProc);
            bool ans = tester.AskUserOperation(ask);

            if (!ans)
            {
                tester.Log("Error : User canceled the operation.");
                return TestResult.FAILED;
            }

            AudioResults tmpRefRes = tester.GetSmallAudioResults();

            // The Mute flag must read true after muting and false after un-muting; the log reports
            // it as channel status bit 146.
            if (!tmpRefRes.Mute)
            {
                tester.Log("Error : Channel Status Bit 146 is \"0\".");
                ret = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bit 146 is \"1\".");
            }

            ask = string.Format("Please operate DUT to Un-Mute the audio, \r\n ");
            ask += string.Format("using [ {0} ] :\r\n", cdfRefName);
            ask += string.Format("\t [ {0} ] ", cdfRefProc);
            ans = tester.AskUserOperation(ask);

            if (!ans)
            {
                tester.Log("Error : User canceled the operation.");
                return TestResult.FAILED;
            }

            tmpRefRes = tester.GetSmallAudioResults();

            if (tmpRefRes.Mute)
            {
                tester.Log("Error : Channel Status Bit 146 is \"1\".");
                ret = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bit 146 is \"0\".");
            }

            return ret;
        }

        #endregion


        #region subtests method
        #endregion

    }
}
