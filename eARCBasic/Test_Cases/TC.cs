/*
 * Runs three eARC conformance test procedures and turns each one into a TestResult. Each procedure
 * follows the same order: check the cdf capability flags (which can end in SKIPPED or FAILED),
 * reset the tester, establish the eARC connection, drive or capture audio and messages, then judge
 * the outcome from measurements or from operator answers. The two sink-side tests use an
 * ISinkTester: one injects error bits into compressed audio, and the other triggers a <RETRY> and
 * checks the DUT's resend. The source-side test uses an ISourceTester to time the audio pause
 * while the DUT switches between two LPCM formats. In every procedure a FAILED from an earlier
 * step wins over later results, and a DUT that cannot be put into the required audio state gives
 * INCONCLUSIVE.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using System.Threading;
using eARCBasic.Interfaces;


/// <summary>
/// TestCases - with everything needed to run the test inside
/// </summary>
namespace eARCBasic.Test_Cases
{
    /// <summary>
    /// The list of all test cases - please insert new test cases at the top!
    /// </summary>
    partial class TC
    {
        /// <summary>
        /// Checks prerequisites in a fixed order. Layout A unsupported gives SKIPPED, but layout A
        /// supported without layout B gives FAILED. The test then runs the shared sub-procedure for
        /// layout A only, so the layout-B branches inside it are not reached from this entry point.
        /// </summary>
        public static TestResult rx_HF_5_2_31(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-31 ...");
            // prerequisite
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

            // Fails only when all three sources of a compressed format are missing. For example,
            // AC3 "N" and DTS "N" with one entry in the lowest-bitrate list still lets the test
            // proceed.
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count==0)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are all \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }

            // Clears tester state before the sub-procedure builds and establishes its own
            // connection.
            tester.Reset();

            return rx_HF_5_2_31_sub(ref tester, ref cdf, true);
        }


        /// <summary>
        /// Picks the slowest compressed format for the layout and starts the audio. In external
        /// mode the operator makes the DUT send it; otherwise the tester streams a file. It then
        /// connects, asks for operator confirmation, applies CS bits (layout B only), and switches
        /// the PHY to audio mode. Finally it runs the error-injection loop, in which a failure does
        /// not stop later iterations.
        /// </summary>
        public static TestResult rx_HF_5_2_31_sub(ref ISinkTester tester, ref ICdf cdf, bool layoutA)
        {
            ConnectionTimingConfigsTx conn = new ConnectionTimingConfigsTx();
            conn.audio_check_only = true;
            conn.snoop_common_msgs = cdf.Snoop_Common_Message;
            conn.audio_mode_spdif = layoutA;
            conn.forCompressTest = true;


            // The format chosen here decides which tone files are used, both in internal mode and
            // for the PHY switch below.
            AudioCodingType f = CdfParseHelper.GetCdfCompressType(ref cdf, layoutA ? CdfParseOptionCompress.Slowest_LayoutA : CdfParseOptionCompress.Slowest_LayoutB);
            // The sample rate is fixed at 48 kHz. It also feeds the CS-bit value built for layout
            // B.
            AudioSF sf = AudioSF.SF_48_0K;

            // for External mode set the DUT to transmmit audio
            if (cdf.External_Audio_Mode)
            {
                conn.audioPath = StreamAudPath.HDMI;

                // The operator has to make the DUT transmit. If that step fails, the result is
                // INCONCLUSIVE rather than FAILED.
                if (!OperateDUTSendAudio(tester, false, layoutA ? AudioLayout.LoA_Compress : AudioLayout.LoB_Compress, f, sf, AudioBW.BW_16B, AudioCA.CA_2_0_CH, "", "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }

            else
            {
                // Internal mode streams from the tester's FPGA: the SPDIF path for layout A, the
                // I2S path for layout B.
                conn.audioPath = layoutA ? StreamAudPath.FPGA_SPDIF : StreamAudPath.FPGA_I2S;

                if (f == AudioCodingType.AC3)
                {
                    conn.audioFile = AudioDataType.file_tone_ac3_61937_spdif;
                    conn.audioFile2 = AudioDataType.file_tone_ac3_61937_layout_a;
                }
                else if (f == AudioCodingType.DTS)
                {
                    conn.audioFile = AudioDataType.file_tone_dts_61937_spdif;
                    conn.audioFile2 = AudioDataType.file_tone_dts_61937_layout_a;
                }
                else
                {
                    // Internal mode supports only AC3 and DTS. Any other format throws instead of
                    // returning a TestResult, so the caller receives an exception. External mode
                    // accepts any format.
                    throw new Exception("Internal (SPDIF) mode is not ready yet for selected format, please use External mode for this test.");
                }
            }

            if (!tester.Establish_Connection_to_eARC_RX_Procedure(conn))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }

            // From here on, each step depends on an operator answer, and a "no" returns FAILED at
            // once.
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly.");
                return TestResult.FAILED;
            }
            tester.Log("DUT receives the Audio on all channels correctly.");

            if (!layoutA)
            {
                // Converts the fixed 48 kHz rate into the tester's CS sample-rate code, which
                // becomes the value byte below.
                CsAudioSF newSf = tester.Convert2CsSF(sf, 4);

                // The description string drops the first three characters of the enum name. For
                // example, "SF_48_0K" becomes "48_0K".
                TestCsBits newCs = new TestCsBits(24, 0xCF, (byte)newSf, sf.ToString().Substring(3));
                tester.Log("Applying CS bits value ... {0}, for {1}", newCs.bitString, newCs.meaningString);
                // Writes the masked value into the transmitted channel-status bits, so only the
                // bits selected by newCs.mask change.
                tester.UpdateTxCsBit(6, newCs.value, newCs.mask);//following CS2

                if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly with new CS bits."))
                {
                    tester.Log("Error : DUT does not receive the Audio on both channels correctly for selected CS bits.");
                    return TestResult.FAILED;
                }
                tester.Log("DUT receives the Audio on both channels correctly for selected CS bits.");
            }

            // switch the phy to normal mode after adding packets like ACK to test continues receiving data.
            AudioDataType dt = AudioDataType.Type_Null;
            // dt stays Type_Null when the format is neither AC3 nor DTS. That case can only arise
            // in external mode, because internal mode throws earlier.
            if (f == AudioCodingType.AC3)
            {
                dt = layoutA ? AudioDataType.file_tone_ac3_61937_layout_a : AudioDataType.file_tone_ac3_61937_layout_b;
            }
            else if (f == AudioCodingType.DTS)
            {
                dt = layoutA ? AudioDataType.file_tone_dts_61937_layout_a : AudioDataType.file_tone_dts_61937_layout_b;
            }
            tester.SwitchToPhyModeAudio(dt);

            // Unlike the earlier prompts, this one uses AskUserOperation, and a failure here
            // returns without logging.
            if (!tester.AskUserOperation("Please confirm that the DUT continues to receive audio on all channels correctly."))
            {
                return TestResult.FAILED;
            }


            TestResult result = TestResult.PASSED;
            // i runs from 4 to 18, which is 15 values, so the second argument i * 2 + 1 runs from
            // 9 to 37. With two directions each, the operator is prompted 30 times, each after a
            // one-second wait.
            for (int i = 4; i < 19; i++) // values from table are n+1 and this should be last as maximum amount of badblocks is n
            {
                for (int block_direction = 0; block_direction <= 1; block_direction++)// falso is Pa,Pb and true is Pb,Pa. Don't changes this numbers.
                {
                    // The last argument is true only in internal mode, when the tester is the
                    // audio source.
                    tester.InsertAudioErrorBits(block_direction, i * 2 + 1, 2, !cdf.External_Audio_Mode);
                    tester.Log(string.Format("  - Inserting error for sample {0} number {1} ... ", block_direction == 0 ? "Pa,Pb" : "Pb,Pa", i));
                    Thread.Sleep(1000);//字节 is built with 4 Pa and 4 Pb. so don't divid it if you want to use a cycle. 
                    bool ok = tester.AskUserDecision("Check audio is rendered good on all channel :\n \nFailures can be caused by no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n \n(IGNORE the first Beep if you hear it!)");
                    tester.Log(string.Format("result - {0}", ok ? "Pass" : "Fail"));

                    // A failure is only recorded, so every iteration still runs and the reset call
                    // after the loop is always reached.
                    if (!ok)
                        result = TestResult.FAILED;
                }
            }

            // Uses the first loop position (9) with 0 where the loop passes 2. The log line that
            // follows treats this call as ending error injection.
            tester.InsertAudioErrorBits(0, 9, 0, !cdf.External_Audio_Mode);
            tester.Log("  - Went back to no error injection ...");

            // result is still PASSED here only if the operator accepted all 30 iterations.
            if (result == TestResult.FAILED)
                tester.Log("Error : DUT does not pass all error correction iterations.");
            else
                tester.Log("DUT passes all error correction iterations.");

            return result;
        }


        /// <summary>
        /// Holds the two integers passed to SetRuntimeRetryDataOnce and a label used only in the
        /// iteration log.
        /// </summary>
        struct TestParam
        {
            public int param0;
            public int param1;
            public string description;

            public TestParam(int param0, int param1, string description)
            {
                this.param0 = param0;
                this.param1 = param1;
                this.description = description;
            }
        };


        /// <summary>
        /// A failed connection is recorded but does not stop the iterations. At the end, FAILED
        /// from the connection overrides whatever the iterations found.
        /// </summary>
        public static TestResult rx_HF_5_2_53(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-53 ...");
            
            TestResult result = TestResult.PASSED;

            ConnectionTimingConfigsTx conn = new ConnectionTimingConfigsTx();
            // The CDF test period is multiplied by 1000 before the connection procedure uses it.
            conn.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;

            if (!tester.Establish_Connection_to_eARC_RX_Procedure(conn))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                result = TestResult.FAILED;
            }


            // One iteration is configured. Adding entries repeats the restart, inject and parse
            // cycle for each one.
            TestParam[] test_params = { 
                new TestParam(1, 3, "Retry Packet - <Data>")
            };

            TestResult result2 = TestResult.PASSED;

            foreach (TestParam param in test_params)
            {
                tester.Log("---> running iteration : \"{0}\"", param.description);

                //--- close eARC channel to prepare for clean environment ---//
                tester.RestartCapture();

                //--- send the pair of packets to DUT ---//
                tester.SetRuntimeRetryDataOnce(param.param0, param.param1);

                // Waits three maximum heartbeat periods before reading the capture, so the
                // heartbeat check below has traffic after the retry to examine.
                Thread.Sleep(SpecValues.THeartBeat.Maximum * 3);


                //--- parse message, check <retry> is sent back or not ---//
                // If not, check <heart beat> is sent back or not

                bool check_retry = false;
                // Walks the captured messages, then each transaction, then the data packets of
                // READ transactions, looking for a RETRY command sent by the RX.
                List<CommonMessage> msgs = tester.GetCaptureMessages();

                for (int i = 0; i < msgs.Count; i++)
                {
                    CommonMessage msg = msgs[i];

                    // decode the packets
                    for (int j = 0; j < msg.Packets.Count; j++)
                    {
                        DDCTransaction ddcMsg = msg.Packets[j];

                        if (ddcMsg.Command == DDC_CMD.READ)
                        {
                            for (int k = 0; k < ddcMsg.Data.Count; k++)
                            {
                                DDCPacket p = ddcMsg.Data[k];

                                if (p.From == PacketFrom.PF_RX && p.Type == PacketType.PT_CMD && p.Payload == DDC_CMD.RETRY)
                                {
                                    DDCPacket packet2resend, reResentPacket;
                                    long dt;

                                    check_retry = true;
                                    // A RETRY at index 0 has no earlier packet to compare, so the
                                    // whole test returns INCONCLUSIVE from inside all the loops.
                                    if (k == 0)
                                    {
                                        tester.Log("TE Error : no previous data found in decode packets");
                                        return TestResult.INCONCLUSIVE;
                                    }
                                    else
                                    {
                                        // The resent packet must follow the RETRY in the same
                                        // transaction; if nothing follows, the iteration fails.
                                        if (k + 1 >= ddcMsg.Data.Count)
                                        {
                                            tester.Log("Error : DUT does not resend the Test Packet which resulted in the <RETRY>");
                                            result2= TestResult.FAILED;
                                        }
                                        else
                                        {
                                            // The comparison is only on Type and Payload. For
                                            // example, the sequence [data 0x12, RETRY, data 0x12]
                                            // passes.
                                            packet2resend = ddcMsg.Data[k - 1];
                                            reResentPacket = ddcMsg.Data[k+1];//该序列至少三个数据，重传插在原始数据和retry之间。本次比较原始数据和重传数据是否一致. 

                                            if (packet2resend.Type != reResentPacket.Type || packet2resend.Payload != reResentPacket.Payload)
                                            {
                                                tester.Log("Error : DUT resends different Packet which resulted in the <RETRY>");
                                                result2 = TestResult.FAILED;
                                                // This break leaves only the packet loop. The
                                                // transaction loop goes on with the next transaction
                                                // of the same message.
                                                break;  //break from k
                                            }
                                            else
                                            {
                                                tester.Log("DUT resends same Packet = 0x{0:X2} which resulted in the <RETRY>", reResentPacket.Payload);
                                                // Measures from the end of the RETRY (timestamp plus
                                                // duration) to the start of the resent packet. For
                                                // example, a RETRY at 1000 lasting 200 with the
                                                // resend at 1500 gives 300, which is logged as ns.
                                                dt = reResentPacket.TimeStamp - p.TimeStamp - p.Duration;
                                                if (dt > SpecValues.TeARC_CM_RESPONSE.Maximum)
                                                {
                                                    tester.Log("Error : DUT resends the command back too slow, measured time = {0} ns.", dt);
                                                    result2 = TestResult.FAILED;
                                                }
                                                else
                                                {
                                                    tester.Log("DUT resends the command back soon enough, measured time = {0} ns.", dt);
                                                }
                                            }
                                        }
                                    }

                                    // The completion check runs for each RETRY found, whether or
                                    // not the resend comparison passed.
                                    if (!ddcMsg.Completed)
                                    {
                                        tester.Log("Error : DUT does not complete the command after servicing the <RETRY>");
                                        result2 = TestResult.FAILED;
                                    }
                                    else
                                    {
                                        tester.Log("DUT completes the command after servicing the <RETRY>");
                                    }
                                } // if
                            } // k

                        } // Command == 1
                    }

                    // After the first message containing a RETRY has been scanned, the heartbeat
                    // check starts from that message index. Both branches then stop the message
                    // loop, so later RETRYs are not examined.
                    if (check_retry)
                    {
                        TestResult r2 = CheckHeartBeatContinued(tester, i, ref msgs);

                        if (r2 != TestResult.PASSED)
                        {
                            result2 = r2;
                            break;
                        }
                        else
                        {
                            break;
                        }

                    }
                } // i

                // No RETRY anywhere in the capture fails the iteration. The heartbeat check is
                // then skipped.
                if (!check_retry)
                {
                    tester.Log("Error : DUT does not send <RETRY> for the Test Packet");
                    result2 = TestResult.FAILED;
                }
            }

            // result2 can be PASSED, FAILED, or a non-PASSED value returned by
            // CheckHeartBeatContinued.
            if (result != TestResult.FAILED)
                return result2;
            else return TestResult.FAILED;

        }


        /// <summary>
        /// tx hf 5-1-24, 30
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="cdf"></param>
        /// <returns></returns>
        public static TestResult tx_HF_5_1_30(ISourceTester tester, ICdf cdf)
        {
            // Builds the LPCM formats the cdf allows and needs at least two of them. It has the
            // operator switch the DUT from the first format to the second while the clock monitor
            // runs, then requires the measured pause to reach TEARC_TX_FORMAT_CHG's minimum.
            tester.Log("running test HF 5-1-30 ...");
            
            // This check comes before the skip check, so a port of 0 gives FAILED even when the
            // test would otherwise be skipped.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0) {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // The port is changed between the stop(true) and stop(false) calls, with a 200 ms wait
            // after stopping.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            // Keeps only the low 8 bits. For example, 257 becomes port 1.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            // prerequisite (skip >> return CDF_EARC_OP_CAN_CONTROL_AUDIO)
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            // from CDF_EARC_AVAILABLE_2CH and CDF_EARC_LPCM_CH_CONFIG
            // get the max CA of CDF
            AudioCA ca = CdfParseHelper.GetCdfMaxCA(ref cdf);

            // get the possible options : 
            List<PossibleAudioFormat> possible = new List<PossibleAudioFormat>();
            // The order of the additions decides which two entries are used below: 48 kHz before
            // 44.1 before 32, 2-channel before 8-channel, and 16-bit before 20 and 24. For
            // example, 48 kHz 2-channel with 24-bit support gives [48k/16, 48k/24], so the switch
            // is a bit-depth change at the same rate.
            if (cdf.CDF_EARC_2CH_48)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_48_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_48_0K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_48_0K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            if (cdf.CDF_EARC_2CH_44_1)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_44_1K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_44_1K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_44_1K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            if (cdf.CDF_EARC_2CH_32)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_32_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_32_0K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_2ch_PCM, AudioLayout.Lo2, AudioSF.SF_32_0K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            if (cdf.CDF_EARC_MULTI_CHANNEL_2CH_48)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_48_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_48_0K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_48_0K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            if (cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_44_1K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_44_1K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_44_1K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            if (cdf.CDF_EARC_MULTI_CHANNEL_2CH_32)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_32_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH));
                if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_32_0K, AudioBW.BW_20B, AudioCA.CA_2_0_CH));
                }
                if (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
                {
                    possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_32_0K, AudioBW.BW_24B, AudioCA.CA_2_0_CH));
                }
            }
            // Adds a 48 kHz 16-bit 8-channel entry that uses the maximum channel allocation from
            // the cdf.
            if (cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 48 || cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 96 || cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 192)
            {
                possible.Add(new PossibleAudioFormat(AudioCapType.Unencrypted_Nch_PCM, AudioLayout.Lo8, AudioSF.SF_48_0K, AudioBW.BW_16B, ca));
            }

            // Only possible[0] and possible[1] are ever used. With fewer than two entries,
            // including an empty list, there is no switch to measure, so the test is skipped.
            if (possible.Count <= 1)
            {
                tester.Log("DUT can only support Audio at one of 32, 44.1, or 48 kHz Sample Rates, and at only one of 2-channel layout or 8-channel layout, SKIP this test.");
                return TestResult.SKIPPED;
            }


            // reset the tool
            tester.Reset();

            tester.ConfigureCapabilities(7, 0);

            //// establish eARC connection
            ConnectionTimingConfigsRx conn = new ConnectionTimingConfigsRx();
            conn.audio_check_only = true;

            // The same masked port value used for setPort is passed to the connection procedure.
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(conn, false,port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }

            // Sets the starting format before the clock monitor is started, so the monitor covers
            // only the change to the second format.
            if (!OperateDUTSendAudio(tester, true, possible[0].lo, AudioCodingType.LPCM, possible[0].sf, possible[0].bw, possible[0].ca, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, "", "", ""))
            {
                return TestResult.INCONCLUSIVE;
            }

            // use salzburg
            tester.StartAudClkMonitor();


            // The operator switches the DUT to the second format while the monitor runs. A failed
            // operator step gives INCONCLUSIVE.
            if (!OperateDUTSendAudio(tester, true, possible[1].lo, AudioCodingType.LPCM, possible[1].sf, possible[1].bw, possible[1].ca, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, "", "", ""))
            {
                return TestResult.INCONCLUSIVE;
            }

            ulong time_stop_clk_mon = tester.GetAudClkMonResult();

            // Divides the raw monitor value by 1,000,000 and compares the result in ms. For
            // example, 50,000,000 becomes 50 ms.
            float clk_mon_time = (float)time_stop_clk_mon / 1000000.0f;

            // ms
            if (clk_mon_time < SpecValues.TEARC_TX_FORMAT_CHG.Minimum)
            {
                // The doubled braces print a literal {min} in the log text.
                tester.Log("Error : DUT does not stop sending eARC audio stream for at least TeARC_TX_FORMAT_CHG{{min}} = {0} ms, measured time = {1} ms", SpecValues.TEARC_TX_FORMAT_CHG.Minimum, clk_mon_time);
                return TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT stops sending eARC audio stream for at least TeARC_TX_FORMAT_CHG{{min}} = {0} ms, measured time = {1} ms", SpecValues.TEARC_TX_FORMAT_CHG.Minimum, clk_mon_time);
                return TestResult.PASSED;
            }

        }

    }

}
