/*
 * Runs eARC certification test cases against a device under test, either as a source tester (the
 * DUT transmits, tx_ methods) or as a sink tester (the DUT receives, rx_ methods). Each method
 * reads its CDF settings first and returns SKIPPED or FAILED early when required entries are
 * missing. Source tests then switch the tester port with stopSalzburg(true), a 200 ms pause,
 * setPort and stopSalzburg(false). Then comes Reset, capability setup, and one or more iterations
 * that each establish a fresh connection. Each iteration checks captured traffic, timings or the
 * operator's yes/no answer. Results are folded so that a FAILED is never overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BitLogViewer;
using eARCBasic;
using eARCBasic.Interfaces;

namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        /// <summary>
        /// Plays 2-channel 16-bit LPCM from the DUT at up to two sample rates and asks the operator
        /// to judge each by ear. It returns SKIPPED when the operator cannot start audio or no
        /// 2-channel rate is declared. It returns FAILED on a bad port or a failed link,
        /// INCONCLUSIVE when the DUT cannot be made to play, and otherwise FAILED if any rate is
        /// judged bad.
        /// </summary>
        public static TestResult tx_HF_5_1_32(ISourceTester tester, ICdf cdf) // 32, 44.1, 48 kHz Streams and HBR with Error Injections
        {
            tester.Log("running test HF 5-1-32 ...");

            // Port number zero counts as unset; the check runs before any tester call, so this
            // FAILED leaves the tester untouched.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0) { tester.Log("Error : Invalid test port"); return TestResult.FAILED; }
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);
            // Only the low byte of the configured number selects the port, so a value of 0x102
            // selects port 2.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            // The skip checks come after the port switch, so a skipped run still leaves the tester
            // on the configured port.
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test");
                return TestResult.SKIPPED;
            }
            // Skips only when all three per-rate flags are false and the fastest-LPCM field is
            // zero; any one of them keeps the test running.
            if (!cdf.CDF_EARC_2CH_32 && !cdf.CDF_EARC_2CH_44_1 && !cdf.CDF_EARC_2CH_48 && cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 0)
            {
                tester.Log("CDF_EARC_2CH_32/44.1/48 and CDF_EARC_FASTEST_LPCM_2_CHANNEL are all empty, SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            tester.ConfigureCapabilities(0x7F, (int)CapabilityConfigs.CC_8ch_16bit_Compress);

            TestResult ret = TestResult.PASSED;

            // Builds the rate list without duplicates. The basic-option rate is added unless it is
            // SF_NONE, and the LPCM-option rate only if it differs from it and is not SF_NONE. If
            // both give the same rate the loop runs once; if both are SF_NONE the list is empty
            // and the test returns PASSED without playing anything.
            List<AudioSF> testlist = new List<AudioSF>();
            AudioSF sf_basic = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Basic);
            if (sf_basic != AudioSF.SF_NONE) testlist.Add(sf_basic);
            AudioSF sf_lpcm = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm);
            if (sf_lpcm != sf_basic && sf_lpcm != AudioSF.SF_NONE) testlist.Add(sf_lpcm);

            // Each rate gets a fresh connection; a failed connection ends the whole test at once
            // with FAILED, whatever earlier rates returned.
            foreach (var sf in testlist)
            {
                tester.Log(" == Running iteration ...");
                var EARC_to_connection = new ConnectionTimingConfigsRx();
                EARC_to_connection.audio_check_only = true;
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(EARC_to_connection, false, port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    ret = TestResult.FAILED;
                    return ret;
                }
                // If the DUT cannot be made to play through the CDF operator procedure, the result
                // is INCONCLUSIVE rather than FAILED and the test stops, as no listening judgement
                // is possible.
                if (!OperateDUTSendAudio(tester, true, AudioLayout.Lo2, AudioCodingType.LPCM, sf, AudioBW.BW_16B, AudioCA.CA_2_0_CH,
                    "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC)) { ret = TestResult.INCONCLUSIVE; return ret; }

                // A No answer marks FAILED but the loop keeps going, so later rates are still
                // played and the FAILED stands to the end.
                if (!tester.AskUserDecision("Check audio for Packetization errors :\n" +
                    "Audio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n" +
                    "( Press Yes for good audio and No for bad one. )"))
                {
                    tester.Log("Error : Audio Data Packetization errors are detected.");
                    ret = TestResult.FAILED;
                }
                else
                    tester.Log("No Audio Data Packetization error is detected.");
            }

            return ret;
        }

        /// <summary>
        /// Connects with each of the four corner combinations of control-message bit time and
        /// middle-edge toggle time. For each corner it checks the DUT's traffic: heartbeat
        /// survival, packet turnaround and structure, heartbeat transaction order, spacing,
        /// EARC_VALID, and HPD staying high.
        /// </summary>
        public static TestResult tx_HF_5_1_21(ISourceTester tester, ICdf cdf) //Check EARC Control Messages ( Only operate when audio is enable )
        {
            tester.Log("running test HF 5-1-21 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0) { tester.Log("Error : Invalid test port"); return TestResult.FAILED; }
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            tester.Reset();
            tester.ConfigureCapabilities(0x7F, (int)CapabilityConfigs.CC_8ch_16bit_Compress);

            TestParam[] _list =
            {
                new TestParam(SpecValues.TeARC_Bit_CM.Minimum, SpecValues.TeARC_TGL_CM.Minimum, "Shortest Bit Time, Earliest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Minimum, SpecValues.TeARC_TGL_CM.Maximum, "Shortest Bit Time, Latest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Maximum, SpecValues.TeARC_TGL_CM.Minimum, "Longest Bit Time, Earliest Middle Edge"),
                new TestParam(SpecValues.TeARC_Bit_CM.Maximum, SpecValues.TeARC_TGL_CM.Maximum, "Longest Bit Time, Latest Middle Edge"),
            };
            TestResult ret = TestResult.PASSED;

            // A failed connection marks FAILED without leaving the loop; capture and all checks
            // still run for that corner.
            foreach (var item in _list)
            {
                tester.Log("---> running iteration : \"{0}\"", item.description);

                var EARC_to_connection = new ConnectionTimingConfigsRx();
                EARC_to_connection.bit_timing.TeARC_Bit_CM = item.param0;
                EARC_to_connection.bit_timing.TeARC_TGL_CM = item.param1;
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(EARC_to_connection, false, port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    ret = TestResult.FAILED;
                }

                // The cast binds to the period before the multiply, so any fractional part of
                // CDF_EARC_TEST_PERIOD is dropped before scaling to milliseconds.
                System.Threading.Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);
                var messages = tester.GetCaptureMessages();
                // An empty capture aborts the whole test as INCONCLUSIVE, replacing any FAILED
                // from earlier corners.
                if (messages.Count == 0)
                {
                    tester.Log("Got no decoded packet for checking ...");
                    return TestResult.INCONCLUSIVE;
                }
                
                //check ..
                int warn_counter = 5;
                // warn_counter limits the scan after a fault: tmp_result never returns to PASSED,
                // so every message from the first faulty one on decrements the counter, and the
                // fifth stops the scan. If the heartbeat-loss check below already failed, only the
                // first five messages are scanned.
                TestResult tmp_result = TestResult.PASSED;

                // A second, separate capture follows the main one. Its wait is the heartbeat loss
                // limit plus the longest heartbeat period (both used as milliseconds), so at least
                // one heartbeat is expected within it. None seen is taken as the DUT dropping the
                // link. The first capture in messages is still used for the detailed checks.
                tester.RestartCapture(false);
                System.Threading.Thread.Sleep(SpecValues.TLost_HeartBeat.Minimum + SpecValues.THeartBeat.Maximum);
                var messages2 = tester.GetCaptureMessages();
                bool dut_disconnect = true;
                foreach (var message2 in messages2)
                {
                    if (message2.Type == MessageType.MT_HEART_BEAT)
                    {
                        dut_disconnect = false;
                        break;
                    }
                }
                if (dut_disconnect)
                {
                    tester.Log("Error : DUT disconnects the eARC connection (no HeartBeat anymore)");
                    tmp_result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT maintains the eARC connection");
                }

                //--check2 for interval of HeartBeat
                long latest_hb_time = -1;
                var heart_beat_times = new List<long>();

                for (int i = 0; i < messages.Count; i++)
                {
                    if (i < 5) { tester.Log("checking message {0} ... ... ", i); }
                    var message = messages[i];
                    for (int k = 0; k < message.Packets.Count; k++)
                    {
                        var trans = message.Packets[k];
                        for (int n = 0; n < trans.Data.Count; n++)
                        {
                            var packet = trans.Data[n];
                            // Only DUT-sent packets are checked. The first packet of a transaction
                            // (n == 0) has its RespTime skipped, and every later one must not
                            // answer sooner than the TeARC_CM_TURNOVER minimum.
                            if (packet.From == PacketFrom.PF_TX)
                            {
                                //timing check
                                if (n != 0) { long respTime = packet.RespTime; if (respTime < SpecValues.TeARC_CM_TURNOVER.Minimum) { tester.Log("Error : DUT packet's respond time = {0}, < TeARC_CM_TURNOVER{{min}}", respTime); tmp_result = TestResult.FAILED; } }
                                //check reserve bits
                                if (packet.BitRsvdWrong || packet.BitParityWrong || packet.BitEccWrong)
                                { tester.Log("Error : DUT packet's structure wrong - Reserved {0} Parity {1} ECC {2}", packet.BitRsvdWrong, packet.BitParityWrong, packet.BitEccWrong); tmp_result = TestResult.FAILED; }
                            }
                        }
                    }

                    // Heartbeat messages get four checks: transaction order against the next
                    // heartbeat, the gap to the previous one, EARC_VALID in WRITE payloads, and
                    // recording of the timestamp.
                    if (message.Type == MessageType.MT_HEART_BEAT)
                    {
                        // For two adjacent heartbeats, len0 is the gap between the first two
                        // transactions and len1 the gap from the second transaction to the next
                        // heartbeat. With stamps 0, 100 and 50000, len0=100 and len1=49900 passes.
                        // With stamps 0, 40000 and 40100, len1=100 is less than len0=40000 and
                        // fails as a WRITE-then-READ sequence.
                        if (i + 1 < messages.Count)
                        {
                            var message_next = messages[i + 1];
                            if (message_next.Type == MessageType.MT_HEART_BEAT)
                            {
                                // A heartbeat with fewer than two transactions throws instead of
                                // giving a result, so the whole test ends with an exception.
                                if (message.Packets.Count < 2 || message_next.Packets.Count < 2)
                                { throw new Exception("Got captured HeartBeat message with wrong format!"); }
                                var tr0 = message.Packets[0];
                                var tr1 = message.Packets[1];
                                var tr_0 = message_next.Packets[0];
                                long len0 = tr1.TimeStamp - tr0.TimeStamp;
                                long len1 = tr_0.TimeStamp - tr1.TimeStamp;
                                if (len1 < len0) //this is not a stardand eARC Heart-Beat, <WRITE> then <READ>
                                { tester.Log("Error : DUT Heart-Beat sequences consisting of a <WRITE> followed by a <READ>."); tmp_result = TestResult.FAILED; }
                            }
                        }
                        // The first heartbeat has latest_hb_time -1 and is skipped. Later gaps go
                        // from ns to ms, e.g. 52,000,000 ns gives 52 ms, and fail when above the
                        // TLost_HeartBeat minimum.
                        if (latest_hb_time != -1)
                        {
                            float heart_beat_time_in_ms = ((message.TimeStamp - latest_hb_time) / 1000000.0F); //ns to ms
                            if (heart_beat_time_in_ms > SpecValues.TLost_HeartBeat.Minimum)
                            {
                                tester.Log("Error : DUT Heart-Beat time is measured = {0}ms, > TLost_HeartBeat{{min}} = [{1}]ms", heart_beat_time_in_ms, SpecValues.TLost_HeartBeat.Minimum);
                                tmp_result = TestResult.FAILED;
                            }
                        }
                        // Every value packet in a heartbeat WRITE transaction must have all bits
                        // of BIT_EARC_VALID set in its payload; each one that lacks them logs the
                        // payload and fails.
                        foreach (var trans in message.Packets)
                        {
                            if (trans.Type == TransType.TT_HB_WRITE)
                            {
                                foreach (var packet in trans.Data)
                                {
                                    if (packet.IsValue && ((packet.Payload & SpecValues.BIT_EARC_VALID) != SpecValues.BIT_EARC_VALID))
                                    {
                                        tester.Log("Error : DUT does not set EARC_VALID to \"1\" in Heartbeats, status register value = 0x{0:X2}", packet.Payload);
                                        tmp_result = TestResult.FAILED;
                                    }
                                }
                            }
                        }

                        // Only heartbeat messages update these, feeding the gap check above and
                        // the interval averages below.
                        latest_hb_time = message.TimeStamp;
                        heart_beat_times.Add(message.TimeStamp);
                    }

                    if (tmp_result != TestResult.PASSED)
                    {
                        if (--warn_counter <= 0)
                        { break; }
                    }
                }

                // Sliding averages over up to five consecutive heartbeat gaps. With 2 timestamps
                // there is one window of one gap. With 8 there are windows at walk 0 and 1,
                // covering gaps up to index 5 and 6, then the loop stops. An average outside the
                // THeartBeat range only gives WARNING, and only while the iteration is still
                // PASSED.
                if (heart_beat_times.Count >= 2)
                {
                    int walk = 0;
                    do
                    {
                        int cnt = 0;
                        long tmp = 0;
                        for (int i = 1; walk + i < heart_beat_times.Count && i < 6; i++)
                        {
                            tmp += heart_beat_times[walk + i] - heart_beat_times[walk + i - 1];
                            cnt++;
                        }
                        // tmp / cnt is long division, so the sub-nanosecond remainder is dropped
                        // before the ms conversion; cnt is at least 1 because the list has two or
                        // more entries.
                        float heart_beat_time_in_ms = (tmp / cnt) / 1000000.0F; //ns to ms
                        if (heart_beat_time_in_ms > SpecValues.THeartBeat.Maximum)
                        {
                            tester.Log("WARN : Heart-Beat interval average time is measured = {0:0.00}ms, > THeartBeat{{max}} = [{1}]ms", heart_beat_time_in_ms, SpecValues.THeartBeat.Maximum);
                            if (tmp_result == TestResult.PASSED) { tmp_result = TestResult.WARNING; }
                        }
                        else if (heart_beat_time_in_ms < SpecValues.THeartBeat.Minimum)
                        {
                            tester.Log("WARN : Heart-Beat interval average time is measured = {0:0.00}ms, < THeartBeat{{min}} = [{1}]ms", heart_beat_time_in_ms, SpecValues.THeartBeat.Minimum);
                            if (tmp_result == TestResult.PASSED) { tmp_result = TestResult.WARNING; }
                        }
                        walk++;
                    } while (walk + 6 < heart_beat_times.Count);

                }

                //--check HPD deasserted in eARC mode
                var firstHPDFalling = tester.GetFirstHpdFallTime();
                // -1 is taken as no falling HPD edge; any other value means HPD fell while in eARC
                // mode.
                if (firstHPDFalling != -1)
                { tester.Log("Error : DUT drops HPD while in eARC Mode."); tmp_result = TestResult.FAILED; }

                // An iteration result other than PASSED replaces the overall result, unless an
                // earlier iteration already FAILED.
                if (tmp_result != TestResult.PASSED) { if (ret != TestResult.FAILED) { ret = tmp_result; } } 
                else { tester.Log("{0} messages checked pass.", messages.Count); }
            }

            return ret;
        }

        /// <summary>
        /// Sink-side check for 16-channel LPCM at 48 kHz; it is skipped when the CDF lists no
        /// speakers for 16-channel LPCM.
        /// </summary>
        public static TestResult rx_HF_5_2_54(ISinkTester tester, ICdf cdf) // Multi-Channel LPCM over eARC
        {
            tester.Log("running test HF 5-2-54 ...");

            if (cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count == 0)
            {
                tester.Log("CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM is EMPTY, SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();

            var config = new ConnectionTimingConfigsTx();
            config.audio_check_only = true;
            config.snoop_common_msgs = cdf.Snoop_Common_Message;
            config.audio_mode_spdif = false;

            AudioCA ca = AudioCA.CA_2_0_CH;
            // The CDF's 16-channel allocation list is turned into a string and passed as the last
            // argument of OperateDUTSendAudio, together with the Lo16 layout.
            string layout16ca = CdfParseHelper.GetCdfCA16ListString(ref cdf);

            //use case : just play some data from audio source at first, 
            // do we really have a workable ASP with 16 channel LPCM input data ?
            AudioSF sf = AudioSF.SF_48_0K;

            if (cdf.External_Audio_Mode)
            {
                config.audioPath = StreamAudPath.HDMI;
                //must set PCR to 16CH mode before play ...
                if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo16, AudioCodingType.LPCM, sf, AudioBW.BW_16B, ca, "", "", "", "", layout16ca))
                {
                    return TestResult.INCONCLUSIVE;
                }
                throw new Exception("need FW support 16 channel first!");
            }
            else
            {
                config.audioPath = StreamAudPath.FPGA_I2S;
                throw new Exception("not supported!");
            }
        }
        /// <summary>
        /// Has the DUT receive Layout A compressed audio at 48 kHz and asks the operator whether
        /// all channels play correctly. No Layout A support gives SKIPPED; Layout A support without
        /// a highest-bitrate format entry gives FAILED.
        /// </summary>
        public static TestResult rx_HF_5_2_32(ISinkTester tester, ICdf cdf) // Compressed Audio meant for Hearing Impaired ( only support layout A? )
        {
            tester.Log("running test HF 5-2-32 ...");

            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            if (cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count == 0)
            {
                tester.Log("Error : CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is undefined.");
                return TestResult.FAILED;
            }

            tester.Reset();

            // The fastest Layout A coding type picks the source. In external mode it goes to
            // OperateDUTSendAudio over the HDMI path. In internal mode only AC3 and DTS have a
            // built-in SPDIF file, and any other type throws.
            AudioCodingType ct = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutA);

            var config = new ConnectionTimingConfigsTx();
            config.audio_check_only = true;
            config.snoop_common_msgs = cdf.Snoop_Common_Message;
            config.audio_mode_spdif = true; //always need this for compress audio, especially for inside mode ...
            config.forCompressTest = true; // operator

            if (cdf.External_Audio_Mode)
            {
                config.audioPath = StreamAudPath.HDMI;
                if (!OperateDUTSendAudio(tester, false, AudioLayout.LoA_Compress, ct, AudioSF.SF_48_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH, "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }
            else
            {
                config.audioPath = StreamAudPath.FPGA_SPDIF;
                if (ct == AudioCodingType.AC3) { config.audioFile = AudioDataType.file_tone_ac3_61937_spdif; }
                else if(ct == AudioCodingType.DTS) { config.audioFile = AudioDataType.file_tone_dts_61937_spdif; }
                else
                { throw new Exception("Internal (SPDIF) mode is not ready yet for selected format, please use External mode for this test."); }
            }

            // The connection is made only after the audio source and config are set; a failure
            // here is FAILED with no operator question.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(config, false))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }

            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly.");
                return TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT receives the Audio on all channels correctly.");
            }

            return TestResult.PASSED;
        }

        /// <summary>
        /// Plays Layout A compressed audio from the DUT for the slowest coding type and, if
        /// different, the fastest, and asks the operator about packetization errors for each.
        /// Missing operator control or Layout A support gives SKIPPED; missing format entries give
        /// FAILED.
        /// </summary>
        public static TestResult tx_HF_5_1_31(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-31 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0) { tester.Log("Error : Invalid test port"); return TestResult.FAILED; }
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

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

            // FAILED when neither AC3 nor DTS Layout A support is flagged and no lowest-bitrate
            // format is listed.
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A &&
                cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count == 0)
            {
                tester.Log("CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are \"N\", "+
                    "and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }

            if (cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count < 2)
            {
                tester.Log("Error : CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is undefined.");
                return TestResult.FAILED;
            }

            tester.Reset();
            // Both LOWEST_BITRATE entries [0] and [1] below are indexed directly; the check above
            // makes sure the list holds at least two entries. HIGHEST_BITRATE [1] is read only when
            // its format is tested, which needs a whole descriptor.
            tester.ConfigureCapabilities(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[0], 1);

            TestResult ret = TestResult.PASSED;

            // testlist and listsf are parallel: each coding type is added with its rate at the
            // same index, and the loop reads listsf[i++] in step. The slowest type takes its rate
            // from LOWEST entry [1], the fastest from HIGHEST entry [1]. A ReferStreamHeader
            // result is left out, and the fastest is dropped when equal to the slowest.
            var testlist = new List<AudioCodingType>();
            var listsf = new List<AudioSF>();
            AudioCodingType ct1 = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutA);
            AudioSF sf0 = CdfParseHelper.GetAudioSFSupported(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[1]);
            if (ct1 != AudioCodingType.ReferStreamHeader) { testlist.Add(ct1); listsf.Add(sf0); };

            AudioCodingType ct2 = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutA);
            if (ct2 != ct1 && ct2 != AudioCodingType.ReferStreamHeader) { testlist.Add(ct2); listsf.Add(CdfParseHelper.GetAudioSFSupported(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[1])); }

            int i = 0;
            foreach (var ct in testlist)
            {
                tester.Log(" == Running iteration ...");
                // Capabilities are configured again with the 8-channel compress profile before
                // each connection, after the lowest-bitrate descriptor was applied once before the
                // loop.
                tester.ConfigureCapabilities(0x7F, (int)CapabilityConfigs.CC_8ch_16bit_Compress);
                var EARC_to_connection = new ConnectionTimingConfigsRx();
                EARC_to_connection.audio_check_only = true;
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(EARC_to_connection, false, port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    ret = TestResult.FAILED;
                    return ret;
                }
                // i advances only here, keeping the rate paired with the current coding type.
                if (!OperateDUTSendAudio(tester, true, AudioLayout.LoA_Compress, ct, listsf[i++], AudioBW.BW_NONE, AudioCA.CA_2_0_CH, 
                    "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC)) { ret = TestResult.INCONCLUSIVE; return ret; }

                if (!tester.AskUserDecision("Check audio for Packetization errors :\n" +
                    "Audio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n" +
                    "( Press Yes for good audio and No for bad one. )"))
                {
                    tester.Log("Error : Audio Data Packetization errors are detected.");
                    ret = TestResult.FAILED;
                }
                else
                    tester.Log("No Audio Data Packetization error is detected.");
            }

            return ret;
        }

        /// <summary>
        /// Connects twice, with the shortest and then the longest legal COMMA on/off times set in
        /// the connection config. Each time it checks the DUT's common timings: the comma count
        /// against its minimum, and the time to EARC_VALID within its range. Any failure in either
        /// pass leaves the result FAILED.
        /// </summary>
        public static TestResult tx_HF_5_1_20(ISourceTester tester, ICdf cdf) 
        {
            tester.Log("running test HF 5-1-20 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0) { tester.Log("Error : Invalid test port"); return TestResult.FAILED; }
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            tester.Reset();
            tester.ConfigureCapabilities(0x7F, (int)CapabilityConfigs.CC_8ch_16bit_Compress);

            TestParam[] _list =
            {
                new TestParam(  SpecValues.Ttx_conn_comma_on.Minimum,
                                SpecValues.Ttx_conn_comma_off.Minimum,"Shortest legal COMMA sequence"),
                new TestParam(  SpecValues.Ttx_conn_comma_on.Maximum,
                                SpecValues.Ttx_conn_comma_off.Maximum,"Longest legal COMMA sequence"),
            };

            TestResult ret = TestResult.PASSED;

            foreach (var item in _list)
            {
                tester.Log("---> running iteration : \"{0}\"", item.description);

                var EARC_to_connection = new ConnectionTimingConfigsRx();
                EARC_to_connection.Trx_conn_comma_on = item.param0;
                EARC_to_connection.Trx_conn_comma_off = item.param1;
                // A failed connection sets FAILED without a log line, and the timings are still
                // read and checked.
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(EARC_to_connection, false, port))
                {
                    ret = TestResult.FAILED;
                }

                // Reads the latest common timings recorded by the tester; both checks below
                // compare them with SpecValues limits.
                var last = tester.GetLastCommonTimings(false);

                //checking ...
                if (last.Ttx_conn_comma_count < SpecValues.Ttx_conn_comma_count.Minimum)
                { tester.Log("Error : timing checks fail - Ttx_conn_comma_count = {0}, < NeARC_TX_CONN_COMMA_COUNT{{min}}({1})", last.Ttx_conn_comma_count, SpecValues.Ttx_conn_comma_count.Minimum); ret = TestResult.FAILED; }
                else { tester.Log("timing checks pass - Ttx_conn_comma_count = {0}, >= NeARC_TX_CONN_COMMA_COUNT{{min}}({1})", last.Ttx_conn_comma_count, SpecValues.Ttx_conn_comma_count.Minimum); }

                // Ttx_conn_earc_valid is treated as nanoseconds and scaled to ms, e.g. 150,000,000
                // gives 150 ms, then checked inclusively against the minimum and maximum.
                float delta = last.Ttx_conn_earc_valid / 1000000.0F;
                if (delta < SpecValues.Ttx_conn_earc_valid.Minimum || delta > SpecValues.Ttx_conn_earc_valid.Maximum)
                { tester.Log("Error : timing checks fail - Ttx_conn_earc_valid = {0} ms, not in range [{1}, {2}]", delta, SpecValues.Ttx_conn_earc_valid.Minimum, SpecValues.Ttx_conn_earc_valid.Maximum); ret = TestResult.FAILED; }
                else { tester.Log("timing checks pass - Ttx_conn_earc_valid = {0} ms, is in range [{1}, {2}]", delta, SpecValues.Ttx_conn_earc_valid.Minimum, SpecValues.Ttx_conn_earc_valid.Maximum); }
            }

            return ret;
        }
    }
}
