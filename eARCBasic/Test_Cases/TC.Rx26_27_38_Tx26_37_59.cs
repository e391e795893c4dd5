/*
 * Runs eARC conformance test cases for both roles: source-side tests drive an ISourceTester and
 * sink-side tests an ISinkTester, and both take their settings from an ICdf. Most tests follow the
 * same path. They reset the tester, establish a connection, restart capture, change a line such as
 * HPD or +5V or ask the operator to act, wait, then read captured messages or audio results and
 * compare timings or channel-status fields with spec limits. In most tests the connection-setup
 * result and the result of the later checks are kept apart and merged at the end, so a setup
 * failure gives FAILED. The standby test shares the static _P5vdBits list with a polling thread
 * and reads it only after that thread is joined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eARCBasic.Interfaces;
using System.Threading;

namespace eARCBasic.Test_Cases
{
    using BitLogViewer;

    partial class TC
    {
        /// <summary>
        /// Checks captured channel-status fields against what was sent: audio type, sample
        /// frequency (PCM only), word-length field, layout and the first AIF byte. Every check runs
        /// even after an earlier one fails, so one call logs all mismatches, and the result is
        /// FAILED if any check failed. The 0/1 bit values pulled out before each check only feed
        /// the log text; pass or fail is decided from parsed fields or whole bytes.
        /// </summary>
        static TestResult CheckCsBitsInCapture(ISourceTester tester, AudioResults audioResults, AudioType typeIn, AudioLayout loIn, byte aifByte1, AudioSF expectSF, AudioBW bitWidth)
        {
            TestResult testResult = TestResult.PASSED;

            // The low bits of aud_format are split into 0/1 values only so the log can show them;
            // the comparison itself uses audioResults.Type.
            int bit0 = ((audioResults.CsBits.aud_format & 0x01) == 0) ? 0 : 1;
            int bit1 = ((audioResults.CsBits.aud_format & 0x02) == 0) ? 0 : 1;
            int bit3 = ((audioResults.CsBits.aud_format & 0x04) == 0) ? 0 : 1;
            int bit4 = ((audioResults.CsBits.aud_format & 0x08) == 0) ? 0 : 1;
            int bit5 = ((audioResults.CsBits.aud_format & 0x10) == 0) ? 0 : 1;

            if (audioResults.Type != typeIn)
            {
                tester.Log("Error : Channel Status Bits 0, 1, 3, 4, and 5 = [{0},{1},{2},{3},{4}] do not match the format being sent.", bit0, bit1, bit3, bit4, bit5);
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bits 0, 1, 3, 4, and 5 = [{0},{1},{2},{3},{4}] matches the format being sent.", bit0, bit1, bit3, bit4, bit5);
            }

            // Sample-frequency bits are only checked for the two PCM types, so compressed types
            // skip this block.
            if ((typeIn == AudioType.PCM_2ch) || (typeIn == AudioType.PCM_Nch))
            {
                bit0 = ((audioResults.CsBits.sample_freq & 0x01) == 0) ? 0 : 1;
                bit1 = ((audioResults.CsBits.sample_freq & 0x02) == 0) ? 0 : 1;
                int bit2 = ((audioResults.CsBits.sample_freq & 0x04) == 0) ? 0 : 1;
                bit3 = ((audioResults.CsBits.sample_freq & 0x08) == 0) ? 0 : 1;

                if (tester.CompareSFtoCs(expectSF, audioResults.CsBits.sample_freq) == false)
                {
                    tester.Log("Error : Channel Status Bits for Sample Frequency 24, 25, 26, 27 = [{0},{1},{2},{3}] is wrong.", bit0, bit1, bit2, bit3);
                    testResult = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Channel Status Bits for Sample Frequency 24, 25, 26, 27 = [{0},{1},{2},{3}] is correct.", bit0, bit1, bit2, bit3);
                }
            }

            // Both expected codes default to 0, so for any non-PCM type the captured field must be
            // exactly 0 to pass.
            byte LSB_exp = 0;
            byte MSB_exp = 0;
            if ((typeIn == AudioType.PCM_2ch) || (typeIn == AudioType.PCM_Nch))
            {
                // Each width gives two accepted codes: 20-bit accepts 3 or 10, 16-bit only 2 (both
                // entries equal), and any other width falls through to 11.
                if (bitWidth == AudioBW.BW_20B)
                {
                    LSB_exp = 3;
                    MSB_exp = 10;
                }
                else if (bitWidth == AudioBW.BW_16B)
                {
                    LSB_exp = 2;
                    MSB_exp = 2;
                }
                else // 24-bit
                {
                    LSB_exp = 11;
                    MSB_exp = 11;
                }
            }

            bit0 = ((audioResults.CsBits.aud_format_ex & 0x01) == 0) ? 0 : 1;
            bit1 = ((audioResults.CsBits.aud_format_ex & 0x02) == 0) ? 0 : 1;
            bit3 = ((audioResults.CsBits.aud_format_ex & 0x04) == 0) ? 0 : 1;
            bit4 = ((audioResults.CsBits.aud_format_ex & 0x08) == 0) ? 0 : 1;
            // The field passes when it equals either expected code, so with BW_20B a captured
            // value of 10 passes and 2 fails.
            if ((audioResults.CsBits.aud_format_ex != LSB_exp) && (audioResults.CsBits.aud_format_ex != MSB_exp))
            {
                tester.Log("Error : Channel Status Bits 32, 33, 34, 35 = [{0},{1},{2},{3}] is wrong.", bit0, bit1, bit3, bit4);
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bits 32, 33, 34, 35 = [{0},{1},{2},{3}] is correct.", bit0, bit1, bit3, bit4);
            }

            bit0 = ((audioResults.CsBits.layout & 0x01) == 0) ? 0 : 1;
            bit1 = ((audioResults.CsBits.layout & 0x02) == 0) ? 0 : 1;
            bit3 = ((audioResults.CsBits.layout & 0x04) == 0) ? 0 : 1;
            bit4 = ((audioResults.CsBits.layout & 0x08) == 0) ? 0 : 1;

            if (audioResults.Layout != loIn)
            {
                tester.Log("Error : Channel Status Bits 44, 45, 46, 47 = [{0},{1},{2},{3}] do not match the format being sent.", bit0, bit1, bit3, bit4);
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bits 44 thru 47 = [{0},{1},{2},{3}] matches the format being sent.", bit0, bit1, bit3, bit4);
            }

            // Only the first AIF byte is compared here; the remaining bytes of aif are not
            // checked.
            if (audioResults.CsBits.aif[0] != aifByte1)
            {
                tester.Log("Error : Channel Status Bits 143...136 = 0x{0:x} != expected value 0x{1:x}.", audioResults.CsBits.aif[0], aifByte1);
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Channel Status Bits 136 thru 143 match expected value 0x{0:x}.", aifByte1);
            }

            return testResult;
        }

        /// <summary>
        /// Maps a measured clock rate to a channel-status sample-frequency code by scanning
        /// SampFreqArray for the first entry within ±1% of the measurement; an entry with ClockRate
        /// 1000 matches any value strictly between 990 and 1010. Array order decides the winner if
        /// windows overlap. With no match the out value is set to CsSF_44_1K and FAILED is
        /// returned, so callers must check the result before using the field.
        /// </summary>
        static TestResult SampFreqFromMeasuredBitrate(float clockRateDetected, out CsAudioSF SampleRateField)
        {
            foreach (SampFreq item in SampFreqArray)
            {
                if (clockRateDetected > (0.99f * item.ClockRate) &&
                    clockRateDetected < (1.01f * item.ClockRate))
                {
                    SampleRateField = item.SampFreqField;
                    return TestResult.PASSED;
                }
            }
            // default
            SampleRateField = CsAudioSF.CsSF_44_1K;
            return TestResult.FAILED;
        }

        /// <summary>
        /// Sink-side standby test: a background thread records +5V level changes while the operator
        /// puts the DUT into standby and back out, then the longest low period is checked and a
        /// normal connection is made again. A missing or too short low period returns WARNING
        /// rather than FAILED.
        /// </summary>
        public static TestResult rx_HF_5_2_38(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-38 ...");

            // PreReq ...
            if (cdf.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY == false)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_RX_STANDBY is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            tester.Reset();

            // step 1 ...
            Thread collect5vThread = null;
            // The collector stops after 20000 ms of Environment.TickCount time, so the operator's
            // standby cycle must fall within about 20 s to be recorded.
            CollectBitsRunConfigTx bitRunConf = new CollectBitsRunConfigTx(tester, 20000);

            ParameterizedThreadStart ThStart = new ParameterizedThreadStart(Collect5vEdges);
            collect5vThread = new Thread(ThStart);
            collect5vThread.IsBackground = true;
            // The thread starts before the operator prompt so that edges caused during the
            // prompted operation are already being polled; as a background thread it does not keep
            // the process alive.
            collect5vThread.Start(bitRunConf);

            if (tester.AskUserOperation("Operator causes DUT to enter, then exit Standby using the procedure CDF_EARC_OP_CONTROL_RX_STANDBY_PROC.") == false)
            {
                tester.Log("User indicates failed to operate DUT to enter then exit Standby!");
                return TestResult.INCONCLUSIVE;
            }

            // wait sequence to complete
            collect5vThread.Join();

            // analysis ...
            long maxValue = -1;
            // The list holds the starting level followed by one entry per change, so the gap
            // between a low entry and the next high entry is how long +5V stayed low, in TickCount
            // milliseconds. Example: low stamped at 5000 and high at 5350 gives 350 ms, which
            // passes the 100 ms limit below.
            for (int i = 0; i < _P5vdBits.Count; i++)
            {
                // only care about low to high transition
                if ((i > 0) && (_P5vdBits[i].level == true) && (_P5vdBits[i - 1].level == false))
                {
                    long timeGap = _P5vdBits[i].timeStamp - _P5vdBits[i - 1].timeStamp;
                    maxValue = Math.Max(maxValue, timeGap);
                }
            }
            // maxValue stays -1 only when no low-to-high edge was recorded during the polling
            // window.
            if (maxValue < 0)
            {
                tester.Log("Error : DUT does not set the HDMI +5V Power signal to \"0\" within CDF_EARC_TEST_PERIOD.");
                return TestResult.WARNING;
            }
            else if (maxValue < 100)
            {
                // Low periods under 100 ms, for example 40 ms, are treated as a possible glitch
                // rather than a real standby cycle.
                tester.Log("Error : DUT does not keep the HDMI +5V Power signal at \"0\" for long enough, measured low period = {0} ms, that could be just glitch.", maxValue);
                return TestResult.WARNING;
            }
            else
            {
                tester.Log("DUT sets and returns the HDMI +5V signal to \"0\" then back to \"1\".");
            }

            // step 2 ...
            ConnectionTimingConfigsTx connConfigTx = new ConnectionTimingConfigsTx();

            // A CDF value of 3 gives 3000 here.
            connConfigTx.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000; // value is second in cdf file.

            // Reconnecting after standby is the pass condition of step 2; failing it returns
            // FAILED even though step 1 passed.
            bool ret = tester.Establish_Connection_to_eARC_RX_Procedure(connConfigTx, false);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }

            return TestResult.PASSED;
        }

        /// <summary>
        /// Polls the +5V level about once per millisecond until the configured timeout. It appends
        /// a CaptureBits entry with a TickCount stamp for the initial level and for each change.
        /// The list is cleared at the start, so each run replaces the previous record; readers must
        /// wait for this method to return, as the standby test does by joining the thread.
        /// </summary>
        public static void Collect5vEdges(object conf)
        {
            CollectBitsRunConfigTx collectBitsConfigTx = (CollectBitsRunConfigTx)conf;
            ISinkTester tester = collectBitsConfigTx.tester;
            int timeout = collectBitsConfigTx.Timeout;

            // Clear bit record
            _P5vdBits.Clear();

            bool previousBit = tester.Get5vState();
            bool currentBit = previousBit;
            _P5vdBits.Add(new CaptureBits(Environment.TickCount, currentBit));

            tester.Log("  enter polling 5v ...");

            // Elapsed time is the difference of two TickCount values, which keeps working across
            // int wraparound under C#'s default unchecked arithmetic.
            int startTick = Environment.TickCount;
            while ((Environment.TickCount - startTick) < timeout)
            {
                currentBit = tester.Get5vState();
                if (currentBit != previousBit)
                {
                    _P5vdBits.Add(new CaptureBits(Environment.TickCount, currentBit));
                    tester.Log("  got new status = {0} ...", currentBit);
                }

                // Updating previousBit on every pass means only level changes are recorded, not
                // every poll.
                previousBit = currentBit;
                // The 1 ms sleep sets the time resolution of recorded edges; a pulse shorter than
                // one poll interval may not appear in the list.
                Thread.Sleep(1);
            }

            tester.Log("  exit polling 5v ...");
        }

        /// <summary>
        /// Sink-side disconnect test: after a connection, the tester stops answering commas and
        /// drops HPD for the test period. Any heartbeat seen later than Trx_disconn.Maximum after
        /// the HPD fall fails the test, and the connection is then established again.
        /// </summary>
        public static TestResult rx_HF_5_2_27(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-27 ...");

            // step 1 ...
            tester.Reset();

            TestResult testResult = TestResult.PASSED;

            // step 2 ...
            ConnectionTimingConfigsTx connConfigTx = new ConnectionTimingConfigsTx();

            connConfigTx.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000; // value is second in cdf file.

            bool ret = tester.Establish_Connection_to_eARC_RX_Procedure(connConfigTx, false);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                testResult = TestResult.FAILED;
            }

            // result collects the outcome of steps 3 to 5 separately from testResult, so a
            // first-connection failure and later failures can be merged at the return.
            TestResult result = TestResult.PASSED;

            // step 3 ...
            tester.RestartCapture(false);
            // The 100 ms pause separates the capture restart from the line changes that follow.
            Thread.Sleep(100);

            tester.SetTxNoRespComma(true);
            tester.SetHpdState(false);

            // The test period is in whole seconds and is multiplied by 1000 for the sleep in ms.
            // For example, 2 becomes 2000 ms.
            Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);

            // Messages are read while HPD is still low, before the lines are restored below.
            List<CommonMessage> messages = tester.GetCaptureMessages();

            // steop 4 ...
            tester.SetTxNoRespComma(false);
            tester.SetHpdState(true);

            // Each heartbeat is timed from the first HPD fall; for example, a heartbeat
            // 250,000,000 units after the fall gives 250 ms, which fails if Trx_disconn.Maximum is
            // below 250.
            long hpdFallTime = tester.GetFirstHpdFallTime();
            foreach (CommonMessage msg in messages)
            {
                if (msg.Type == MessageType.MT_HEART_BEAT)
                {
                    // Timestamps and the HPD fall time are divided by 1E6 to get milliseconds, and then
                    // compared with Trx_disconn.Maximum.
                    float measuredMs = (float)(msg.TimeStamp - hpdFallTime) / (float)1E6;
                    if (measuredMs > SpecValues.Trx_disconn.Maximum)
                    {
                        tester.Log("Error : DUT attempts to send eARC Heartbeat sequences longer than TeARC_RX_DISCONN.");
                        tester.Log("Error : DUT attempts to send eARC Heartbeat sequences within CDF_EARC_TEST_PERIOD.");
                        result = TestResult.FAILED;
                    }
                }
            }
            tester.Log("DUT does not attempt to send eARC Heartbeat sequences longer than TeARC_RX_DISCONN.");
            tester.Log("DUT does not attempt to send eARC Heartbeat sequences within CDF_EARC_TEST_PERIOD.");

            // step 5 ...
            ret = tester.Establish_Connection_to_eARC_RX_Procedure(connConfigTx, false);
            if (ret == false)
            {
                tester.Log("Error : Failed to do 2nd Establish_Connection_to_eARC_RX_Procedure()");
                result = TestResult.FAILED;
            }

            // A FAILED first connection overrides everything; otherwise the outcome of the later
            // steps is returned.
            return testResult == TestResult.FAILED ? TestResult.FAILED : result;
        }

        /// <summary>
        /// Source-side lip-sync latency test: after selecting the port and checking CDF support,
        /// the tester connects as receiver and arms its status register and latency-change
        /// response, and tx_HF_LatChng_Check does the actual checking.
        /// </summary>
        public static TestResult tx_HF_5_1_37(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-37 ...");

            // Port 0 is rejected before any hardware change; only the low byte of the CDF port
            // number is passed to setPort.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            // The port is switched between the two stop calls, with a 200 ms pause after the first
            // one.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            // The support check comes after the port switch, so a skipped test still leaves the
            // new port selected.
            if (cdf.CDF_EARC_LIPSYNC_SUPPORT == false)
            {
                tester.Log("CDF_EARC_LIPSYNC_SUPPORT is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);

            TestResult testResult = TestResult.PASSED;

            ConnectionTimingConfigsRx connConfigRx = new ConnectionTimingConfigsRx();
            bool ret = tester.Establish_Connection_to_eARC_TX_Procedure(connConfigRx, false, port);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                testResult = TestResult.FAILED;
            }

            // ======================
            tester.RestartCapture(false);
            // The receiver status register and the latency-change response are armed before the
            // check. The response window is the CDF test period in milliseconds.
            tester.SetRxStatusReg(true, false, false);
            tester.EnableRxLatChngResponse((int)cdf.CDF_EARC_TEST_PERIOD * 1000);

            // Call single intance, because the test code is too mushy to test each property individually
            TestResult testResultHfLatChg = TC.tx_HF_LatChng_Check(tester);
            // ======================

            return testResult == TestResult.FAILED ? TestResult.FAILED : testResultHfLatChg;
        }

        /// <summary>
        /// Source-side 32-channel LPCM test: it skips unless audio can be controlled, 32-channel
        /// LPCM is supported and the CDF has speaker location data. Otherwise it has the operator
        /// send 48 kHz 16-bit layout-32 audio. It then checks preambles, V and P bits, several
        /// channel-status fields, ECC use and, when allowed, the mute procedure. A failing check
        /// marks FAILED, but the remaining checks still run and log.
        /// </summary>
        public static TestResult tx_HF_5_1_59(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-59 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);


            if (cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO == false)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (cdf.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM == false)
            {
                tester.Log("CDF_EARC_SUPPORTS_32_CHANNEL_LPCM is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count == 0)
            {
                tester.Log("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK is EMPTY, SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);

            ConnectionTimingConfigsRx connConfigRx = new ConnectionTimingConfigsRx();
            connConfigRx.audio_check_only = true;
            bool ret = tester.Establish_Connection_to_eARC_TX_Procedure(connConfigRx, false, port);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                // Here a connection failure returns at once, unlike the tests that carry on and
                // merge results at the end.
                return TestResult.FAILED;
            }

            bool csMismatch = false;
            TestResult testResult = TestResult.PASSED;

            // These requested values also set the expected sample-frequency code computed further
            // down.
            AudioSF audioSampFreq = AudioSF.SF_48_0K;
            AudioCA audioCA = AudioCA.CA_2_0_CH;

            string CA32String = CdfParseHelper.GetCdfCA32ListString(ref cdf);
            // A false return means the operator step did not complete, which gives INCONCLUSIVE
            // rather than FAILED.
            if (OperateDUTSendAudio(tester, true, AudioLayout.Lo32, AudioCodingType.LPCM, audioSampFreq, AudioBW.BW_16B, audioCA,
                "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC", cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC, CA32String) == false)
            {
                return TestResult.INCONCLUSIVE;
            }

            AudioResults audioResults = tester.GetAudioResults();

            // A channel-status mismatch warning does not fail the test; it is kept so that a final
            // PASSED becomes WARNING.
            if (audioResults.csMismatchWarn == true)
            {
                csMismatch = true;
            }

            if (audioResults.PreambleOk == false)
            {
                tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has valid sequence of Preambles.");
            }

            if (audioResults.VbitsCorrect == false)
            {
                tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has V bit equal to \"0\".");
            }

            // CS Bit 0...7
            // 19 should mask 11, 12
            // 59 has no mask, for bytes 0 and 1
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 0, 0x3B, 32, 32, BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }

            // The expected frequency code comes from the same audioSampFreq that was requested
            // from the operator, so changing the requested rate keeps this check consistent.
            CsAudioSF audioSampFreqCs = tester.Convert2CsSF(audioSampFreq, 16);
            // CS bit 24...31
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 24, (0xCF), (byte)audioSampFreqCs, (byte)audioSampFreqCs, BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }

            // CS bit 32...39
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, (0x0F), 0x00, 0x01, BitsPrintType.MatchSkip) == false)
            {
                if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, (0x0F), 0x02, 0x02, BitsPrintType.NoMatchFail) == false)
                {
                    testResult = TestResult.FAILED;
                }
            }

            //CS Bit 44...51
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 44, (0xF), 0x03, 0x03, BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }

            //CS Bit 136...143.
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 136, (0xFF), 0xFF, 0xFF, BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }

            // Indexes 0 to 3 of this list are used below, one byte for each of the four
            // comparisons.
            List<byte> CA32IndexBytes = CdfParseHelper.GetCdfCA32IndexBytes(ref cdf);
            // CS Bit 152, 160, 168, and 176 contains the Speaker Pattern
            // if CA32 is ["FrontLeft", "FrontRight", "FrontCenter", "LowFrequencyEffects"], this field should be 0x0F
            // FrontLeft & FrontRight ==> Left Front
            // FrontCenter ==> Center Front
            // LowFrequencyEffects ==> subwoofer
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 152, (0xFF), CA32IndexBytes[0], CA32IndexBytes[0], BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 160, (0xFF), CA32IndexBytes[1], CA32IndexBytes[1], BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 168, (0xFF), CA32IndexBytes[2], CA32IndexBytes[2], BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }
            if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 176, (0xFF), CA32IndexBytes[3], CA32IndexBytes[3], BitsPrintType.NoMatchFail) == false)
            {
                testResult = TestResult.FAILED;
            }

            // PBit verify
            if (audioResults.PbitsCorrect == false)
            {
                tester.Log("Error : Audio Data does not have correct P bits.");
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has correct P bits.");
            }

            // ECC
            if (audioResults.ECCPercent > 0.5)
            {
                // A value above 0.5, for example 0.6 (60% of non-zero frames carrying a valid ECC
                // field), fails; exactly 0.5 passes.
                tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                testResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data is sent with ECC disabled.");
            }


            // When mute cannot be controlled, the mute procedure below is skipped and the result
            // is left as it is.
            if (cdf.CDF_EARC_OP_CAN_CONTROL_MUTE == false)
            {
                tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
            }
            else if (CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC) == TestResult.FAILED)
            {
                // Only a FAILED mute result changes testResult; any other outcome of the mute
                // procedure leaves it as it was.
                testResult = TestResult.FAILED;
            }

            // WARNING replaces only PASSED; a FAILED result is returned as is even when csMismatch
            // is set.
            if ((csMismatch == true) && (testResult == TestResult.PASSED))
            {
                return TestResult.WARNING;
            }
            else
            {
                return testResult;
            }
        }

        /// <summary>
        /// Source-side +5V removal test: after connecting, +5V is turned off and the tester waits
        /// for HPD and heartbeat activity to settle. It then checks that HPD falls within the test
        /// period and that the last heartbeat comes no more than Ttx_disconn.Maximum after the
        /// fall.
        /// </summary>
        public static TestResult tx_HF_5_1_26(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-26 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            // step 1 ...
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);

            TestResult testResult = TestResult.PASSED;

            // step 2 ...
            ConnectionTimingConfigsRx connConfigRx = new ConnectionTimingConfigsRx();
            bool ret = tester.Establish_Connection_to_eARC_TX_Procedure(connConfigRx, false, port);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                testResult = TestResult.FAILED;
            }

            // step 3 ...
            tester.RestartCapture(false);
            Thread.Sleep(100);
            // +5V goes low only after the capture restart and 100 ms pause, so the capture
            // includes the DUT's HPD and heartbeat response.
            tester.Set5vState(false);

            // step 4 ...
            Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000 + SpecValues.Ttx_disconn.Maximum + SpecValues.THeartBeat.Maximum);

            // step 5 ...
            List<CommonMessage> messages = tester.GetCaptureMessages();
            // The wait before these reads covers the test period plus the Ttx_disconn and
            // THeartBeat maxima; with a period of 2 that is 2000 ms plus both limits.
            long firstHpdLowTimeStamp = tester.GetFirstHpdFallTime();

            // step 6 ...
            tester.Set5vState(true);

            TestResult result = TestResult.PASSED;

            // step 7 ...
            if (firstHpdLowTimeStamp == -1)
            {
                // A value of -1 from GetFirstHpdFallTime means no fall was captured; FAILED is
                // returned at once and the heartbeat check is not run.
                tester.Log("Error : DUT does not drop the HPD signal to LOW within CDF_EARC_TEST_PERIOD.");
                return TestResult.FAILED;
            }
            // The fall timestamp divided by 1E6 is compared directly with the test period in ms;
            // for example 1,500,000,000 gives 1500 ms, which passes a period of 2.
            double hpdTimeMs = firstHpdLowTimeStamp / 1E6;
            if (hpdTimeMs > (cdf.CDF_EARC_TEST_PERIOD * 1000))
            {
                tester.Log("Error : DUT drops the HPD signal to LOW not within CDF_EARC_TEST_PERIOD, measured time = {0} ms.", hpdTimeMs);
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT drops the HPD signal to LOW within CDF_EARC_TEST_PERIOD, measured time = {0} ms.", hpdTimeMs);
            }

            // step 8 ...
            long lastHeartBeatTimeStamp = -1;
            // Only the last heartbeat in the capture is kept, because each match overwrites the
            // stamp.
            foreach (CommonMessage msg in messages)
            {
                if (msg.Type == MessageType.MT_HEART_BEAT)
                {
                    lastHeartBeatTimeStamp = msg.TimeStamp;
                }
            }
            // Without any captured heartbeat the stop time cannot be measured, so the test returns
            // INCONCLUSIVE.
            if (lastHeartBeatTimeStamp == -1)
            {
                tester.Log("failed to capture Heart Beat packets!");
                return TestResult.INCONCLUSIVE;
            }
            // For example, a last heartbeat 80,000,000 units after the fall gives 80 ms, checked
            // against Ttx_disconn.Maximum; a negative value means every heartbeat came before HPD
            // fell, which passes.
            double heartBeatTimeMs = (lastHeartBeatTimeStamp - firstHpdLowTimeStamp) / 1E6;
            if (heartBeatTimeMs < 0)
            {
                tester.Log("DUT stops Heartbeat activity after the HPD signal goes LOW.");
            }
            else if (heartBeatTimeMs > SpecValues.Ttx_disconn.Maximum)
            {
                tester.Log("Error : DUT continues to do Heartbeat activity for longer than TeARC_TX_DISCONN{{max}}, measured time = {0} ms.", heartBeatTimeMs);
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT stops Heartbeat activity within TeARC_TX_DISCONN{{max}}, measured time = {0} ms.", heartBeatTimeMs);
            }

            return testResult == TestResult.FAILED ? TestResult.FAILED : result;
        }

        /// <summary>
        /// Sink-side comma test: the connection procedure is told to drop HPD after the first
        /// comma, and the captured comma count and timing then decide pass or fail. After the test
        /// period a normal connection must succeed. Missing commas or a missing HPD fall throw an
        /// exception instead of returning a result.
        /// </summary>
        public static TestResult rx_HF_5_2_26(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-26 ...");

            // step 1 ...
            tester.Reset();

            TestResult testResult = TestResult.PASSED;

            // step 2 ...
            ConnectionTimingConfigsTx connConfigTx = new ConnectionTimingConfigsTx();

            // The flag is set on a config object that the second connection reuses, so it must be
            // cleared before that call.
            connConfigTx.hpdLowAfterFirstComma = true;

            connConfigTx.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000; // value is second in cdf file.

            bool ret = tester.Establish_Connection_to_eARC_RX_Procedure(connConfigTx, false);
            if (ret == false)
            {
                testResult = TestResult.FAILED;
            }

            TestResult result = TestResult.PASSED;

            // step 3,4 ...
            CommonModeTimings timings = tester.GetLastCommonTimings(false);
            // Exactly one comma means the DUT stopped right after HPD went low; more than one
            // starts the timing check.
            if (timings.Ttx_conn_comma_count == 0)
            {
                throw new Exception("Error : failed to capture comma messages, abort the test!");
            }
            else if (timings.Ttx_conn_comma_count != 1)
            {
                long hpdFallTime = tester.GetFirstHpdFallTime();
                if (hpdFallTime == -1)
                {
                    throw new Exception("Error : failed to capture HPD falling edge, abort the test!");
                }
                List<CommonMessage> messages = tester.GetCaptureMessages();
                // This stays 0 if no comma message is in the captured list.
                long lastCommaTimeStamp = 0;
                int len = messages.Count;
                for (int i = 0; i < len; i++)
                {
                    CommonMessage msg = messages[i];
                    if (msg.Type == MessageType.MT_COMMAS)
                    {
                        // The measured point is the end of the comma message, its start timestamp
                        // plus the duration of its first data entry; later comma messages
                        // overwrite earlier ones, so the last one is used.
                        lastCommaTimeStamp = msg.TimeStamp + msg.Packets[0].Data[0].Duration;
                    }
                }
                // The ns difference is divided by 1E6, so the value is in ms as the log line says.
                float measuredMs = (float)(lastCommaTimeStamp - hpdFallTime) / (float)1E6;
                // For example, a comma end 120,000,000 units after the HPD fall gives 120 ms,
                // compared with Trx_disconn.Maximum.
                if (measuredMs > SpecValues.Trx_disconn.Maximum)
                {
                    tester.Log("Error : DUT continues to send eARC COMMA sequences longer than TeARC_RX_DISCONN{{max}}({0}), measured time = {1} ms.", SpecValues.Trx_disconn.Maximum, measuredMs);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT continues to send eARC COMMA sequences shorter than TeARC_RX_DISCONN{{max}}({0}), measured time = {1} ms.", SpecValues.Trx_disconn.Maximum, measuredMs);
                }
            }
            else
            {
                tester.Log("DUT stops to send eARC COMMA sequences after seeing HPD low.");
            }

            // The test period is allowed to pass before the normal reconnection attempt.
            Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);

            // Clearing the flag makes the second connection run without the HPD drop.
            connConfigTx.hpdLowAfterFirstComma = false;

            ret = tester.Establish_Connection_to_eARC_RX_Procedure(connConfigTx, false);
            if (ret == false)
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log("Success to do Establish_Connection_to_eARC_RX_Procedure()");
            }

            // A FAILED first connection overrides everything; otherwise the comma check and
            // reconnection outcome is returned.
            return testResult == TestResult.FAILED ? TestResult.FAILED : result;
        }
    }

}
