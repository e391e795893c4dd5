/*
 * Implements three eARC conformance test cases on the shared TC class, plus their helpers. The
 * sink-side test rx_HF_5_2_29 feeds the DUT 2-channel audio over two layouts and changes
 * channel-status and mute bits, relying on an operator answering prompts. The source-side tests
 * tx_HF_5_1_39 and tx_HF_5_1_28 first select the tester port from the CDF and establish an eARC
 * link. tx_HF_5_1_39 then changes the tester's advertised capabilities and inspects the DUT's EDID
 * through GetAudioSuppInEdid, while tx_HF_5_1_28 captures the DUT's audio and checks preambles, V
 * and P bits, ECC use and channel-status fields. Each test reads its preconditions from the ICdf
 * and returns a TestResult, with INCONCLUSIVE when an operator-driven step returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eARCBasic.Interfaces;
using System.Windows;
using System.Threading;

namespace eARCBasic.Test_Cases
{
    internal partial class TC
    {
        #region HF 5-2-29, external audio data, need user intervention

        /// <summary>
        /// rx_HF_5_2_29
        /// DUT sends 2-Channel audio to eARC Sink(TE), with different CS bits chanes.
        /// need to check audio on channel 1 and 2.
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="cdf"></param>
        /// <returns></returns>
        public static TestResult rx_HF_5_2_29(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-29 ...");

            // if CDF 32/44_1/48 is No, Failed
            if (!cdf.CDF_EARC_2CH_32 || !cdf.CDF_EARC_2CH_44_1 || !cdf.CDF_EARC_2CH_48)
            {
                tester.Log("CDF_EARC_2CH_32 / 44_1 / 48 should be all \"Yes\".");
                return TestResult.FAILED;
            }

            // The tester is reset once, before all iterations; each iteration re-establishes the
            // connection itself further down.
            tester.Reset();
            TestResult result = TestResult.PASSED;

            // Both layouts are run; the Lo8 pass gets a channel suffix in its log line and,
            // without external audio, routes the FPGA audio over I2S instead of S/PDIF.
            List<AudioLayout> layoutList = new List<AudioLayout>();
            layoutList.Add(AudioLayout.Lo2);
            layoutList.Add(AudioLayout.Lo8);
            AudioSF freq = AudioSF.SF_32_0K;
            // In external audio mode the operator is asked only once, before any loop, to make the
            // DUT send 16-bit LPCM 2.0 at 32 kHz; a false return ends the test as INCONCLUSIVE,
            // and that one source then serves all six layout and CS-bit combinations.
            if (cdf.External_Audio_Mode)
            {
                if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo2,
                AudioCodingType.LPCM, freq, AudioBW.BW_16B, AudioCA.CA_2_0_CH,
                        "", "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }

            foreach (AudioLayout layout in layoutList)
            {
                // Blue Note 9.2.5, Figure 42, Table 45 wrong table, actually for header bits 32-34
                List<TestCsBits> csBitsList = new List<TestCsBits>();
                // All three entries keep position 32 and mask 15 and vary only the value (2, 1,
                // 0), so each layout runs three times, six iterations in total.
                csBitsList.Add(new TestCsBits(32, 15, 2, "word length = 16"));
                csBitsList.Add(new TestCsBits(32, 15, 1, "word length = n.a.(24)"));
                csBitsList.Add(new TestCsBits(32, 15, 0, "word length = n.a.(20)"));

                foreach (TestCsBits testCsBits in csBitsList)
                {
                    // The layout text comes from layoutStrings indexed by the enum value, and only
                    // Lo8 gets the suffix from caSuffixString.
                    tester.Log("\r\n == Testing Layout [{0}{1}] with \"{2}\" ...", layoutStrings[(int)layout],
                        layout == AudioLayout.Lo8 ? caSuffixString(AudioCA.CA_2_0_CH) : "",
                        testCsBits.bitString + " i.e. " + testCsBits.meaningString);

                    // A fresh config is built for every iteration; audio_check_only and S/PDIF
                    // mode are set on each pass, while the audio path depends on the mode.
                    ConnectionTimingConfigsTx ctcConfigs = new ConnectionTimingConfigsTx();
                    ctcConfigs.audio_check_only = true;
                    ctcConfigs.snoop_common_msgs = cdf.Snoop_Common_Message;
                    ctcConfigs.audio_mode_spdif = true;

                    if (cdf.External_Audio_Mode)
                    {
                        ctcConfigs.audioPath = StreamAudPath.HDMI;

                    }
                    else
                    {
                        // Without external audio the FPGA plays the 2-channel 32 kHz, 1 kHz file
                        // itself, over S/PDIF for Lo2 and over I2S for Lo8.
                        ctcConfigs.audioPath = (layout == AudioLayout.Lo2) ? StreamAudPath.FPGA_SPDIF : StreamAudPath.FPGA_I2S;
                        ctcConfigs.audioFile = AudioDataType.file_2_Channel_32k_1k;
                    }

                    // A failed connection aborts the whole test with FAILED at once, discarding
                    // the outcome of earlier iterations.
                    if (!tester.Establish_Connection_to_eARC_RX_Procedure(ctcConfigs, false))
                    {
                        tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                        return TestResult.FAILED;
                    }
                    // Gives the link two seconds to carry audio before the CS bits are changed and
                    // the operator is asked.
                    Thread.Sleep(2000);

                    tester.DebugLossOfAudio(0xfe);

                    // try different CS in frame 7
                    tester.Log("Applying CS bits value ... {0}, for {1}", testCsBits.bitString, testCsBits.meaningString);
                    // The CS update targets frame 7 with this entry's value and mask, and the last
                    // argument is true only for the Lo8 layout.
                    tester.UpdateTxCsBit(7, testCsBits.value, testCsBits.mask, (layout == AudioLayout.Lo8) );
                    // An operator "no" marks FAILED but the loop continues with the remaining
                    // combinations; the mute check runs only after a "yes".
                    if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly with new CS bits."))
                    {
                        tester.Log("Error : DUT does not receive the Audio on both channels correctly for selected CS bits.");
                        result = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("DUT receives the Audio on both channels correctly for selected CS bits.");
                        // Only a non-PASSED mute result overwrites result, so an earlier FAILED is
                        // never reset to PASSED; CheckMuteProcedure returns only PASSED or FAILED.
                        TestResult thisReuslt = CheckMuteProcedure(ref tester);
                        if (thisReuslt != TestResult.PASSED)
                        {
                            result = thisReuslt;
                        }
                    }
                }
            }
            // FAILED if any combination failed, otherwise PASSED.
            return result;
        } // END  OF rx_HF_5_2_29

        /// <summary>
        /// Toggles the mute CS bit on and then off, with an operator prompt after each change. Both
        /// prompts are always asked, and the bit is cleared before returning even when the first
        /// answer is "no", so the next iteration of rx_HF_5_2_29 starts unmuted.
        /// </summary>
        private static TestResult CheckMuteProcedure(ref ISinkTester tester)
        {
            TestResult result = TestResult.PASSED;
            tester.Log(" == checking Mute function ...");
            // Table 152 say, set Status[34] to 1
            tester.SetMuteInCsBit(true);
            if (!tester.AskUserDecision("Does DUT Mute the audio on all channels correctly?"))
            {
                tester.Log("Error : DUT does not Mute the audio on all channels after receiving MUTE bit = 1.");
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT mutes the audio on all channels after receiving MUTE bit = 1.");
            }

            tester.SetMuteInCsBit(false);
            if (!tester.AskUserDecision("Does DUT Un-Mute the Audio on all channels correctly?"))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly after receiving MUTE bit = 0.");
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT receives the Audio on all channels correctly after receiving MUTE bit = 0.");
            }

            return result;
        } // END OF CheckMuteProcedure()

        #endregion

        /// <summary>
        ///  This is a TX test case, seems there is no common function to share with other 2xx TCs (if shared)
        ///  So add this function here
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="cdf"></param>
        /// <returns></returns>
        public static TestResult tx_HF_5_1_39(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-39 ...");

            // Port 0 is rejected before any hardware is touched.
            if ( cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            // The port change is bracketed by stopSalzburg(true) and stopSalzburg(false) with a
            // 200 ms pause, and only the low byte of the CDF port number is used, e.g. 0x102
            // becomes port 2.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte activePort = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff); 
            tester.setPort(activePort);
            tester.stopSalzburg(false);

            // Reset runs after the port is set and before the CDF skip checks.
            tester.Reset();

            // Skips rather than fails when the DUT declares that a capability change does not
            // update its EDID.
            if ( ! cdf.CDF_EARC_CDF_CAUSES_EDID_UPDATE)
            {
                tester.Log("CDF value CDF_EARC_CDS_CAUSES_EDID_UPDATE is \"N\", skip the test.");
                return TestResult.SKIPPED;
            }
            // Skipped only when every listed extra capability is absent: no 20/24-bit support, no
            // LPCM rate above 48 for either layout, no AC3 or DTS in either layout and both
            // highest-bit-rate lists empty; a single present item, e.g. a fastest 2-channel LPCM
            // rate of 96, lets the test run.
            if (!cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES
                && !cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES
                && cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL <= 48
                && cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL <= 48
                && !cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A
                && !cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B
                && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A
                && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B
                && cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count == 0
                && cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("CDF value shows DUT supporting only Basic Audio Formats, skip the test.");
                return TestResult.SKIPPED;
            }

            // The capability register is written with second argument 8 before the link comes up
            // and rewritten with 0x10 after it; that rewrite is the change the DUT must react to.
            tester.ConfigureCapabilities(7, 8);
            tester.Log("Configure TE's capability register including basic audio only ...");
            TestResult result = TestResult.PASSED;
            
            // eARC establishment first
            ConnectionTimingConfigsRx testCaseSpecificConfigs = new ConnectionTimingConfigsRx();
            // Unlike the other tests, a connection failure is only recorded here; the remaining
            // steps still run and the FAILED is applied at the end.
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(testCaseSpecificConfigs, false, activePort))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                result = TestResult.FAILED;
            }

            // The operator prompt is needed only when the CDF lists other HDMI ports; a cancel
            // ends the test with INCONCLUSIVE.
            if (cdf.CDF_EARC_TX_OTHER_HDMI_PORTS.Count != 0)
            {
                // to reliably cause another port to be used as an audio source, the Operator needs to cause the DUT to take input from the eARC port

                string popup = "Operator causes DUT to take audio input from the eARC Port using the procedure CDF_EARC_OP_CONTROL_TX_OTHER_HDMI_PORTS_PROC. ";
                bool userDecision = tester.AskUserOperation(popup);
                if (!userDecision)
                {
                    tester.Log("User canceled the operation.");
                    return TestResult.INCONCLUSIVE;
                }
            }

            tester.ConfigureCapabilities(7, 0x10);
            tester.Log("Configure TE's capability register including basic audio, plus AC3 format ...");

            tester.RestartCapture(false);
            tester.SetRxStatusReg(false, true, false);
            // The response delay is CDF_EARC_TEST_PERIOD in milliseconds and the wait is twice
            // that plus the minimum HPD-low time; for a period of 5 the response value is 5000 and
            // the sleep is 10000 ms plus SpecValues.THDMI_HPD_LOW.Minimum.
            tester.EnableRxCapChngResponse(((int)cdf.CDF_EARC_TEST_PERIOD) * 1000);
            Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000 * 2 + SpecValues.THDMI_HPD_LOW.Minimum);
 
            // tx_HF_CapChng_Check judges the captured exchange; its result is then overridden to
            // FAILED if the EDID read afterwards lacks an AC3 entry.
            TestResult txCapChngResult = tx_HF_CapChng_Check(tester, true, true);

            // The EDID is read only after the wait, and among its Short Audio Descriptors only the
            // presence of AC3 is checked.
            List<byte> edidData = tester.ReadBaseboardHDMIEdid(false);
            List<AudioCodingType> suppInEdid = GetAudioSuppInEdid(ref edidData, ref tester);

            if (!suppInEdid.Contains(AudioCodingType.AC3))
            {
                tester.Log("Error : EDID data from DUT does not indicate support for the additional Audio Formats from the CDS.");
                txCapChngResult = TestResult.FAILED;
            }
            else
            {
                tester.Log("EDID data from DUT indicates support for the additional Audio Formats from the CDS.");
            }

            // A connection failure outranks everything; otherwise the capability-change result,
            // possibly downgraded by the EDID check, is returned.
            if (result == TestResult.FAILED)
                return TestResult.FAILED;
            else
                return txCapChngResult;
        } // END OF tx_HF_5_1_39()

        /// <summary>
        /// sub-function of tx_HF_5_1_39, just to handle the EDID retrieving and audio CA checking
        /// </summary>
        /// <returns></returns>
        private static List<AudioCodingType> GetAudioSuppInEdid(ref List<byte> edidData, ref ISourceTester tester)
        {
            // Byte 126 of the base block is the EDID extension-block count, so a complete buffer
            // is 128 bytes per extension plus the 128-byte base block.
            byte numOfBlocks = edidData[126]; // 0x7D + 1
            bool xk_ext_exists = false;
            List<AudioCodingType> suppTypes = new List<AudioCodingType>();

            // For example a count of 1 needs exactly 256 bytes; any other length logs the mismatch
            // and returns an empty list.
            if (edidData.Count != 128 * numOfBlocks + 128)
            {
                tester.Log("!! Error when parsing EDID data !!");
                tester.Log(string.Format("EDID data length error = {0}, should be {1}.", edidData.Count, (128 * numOfBlocks + 128)));
                return suppTypes;
            }

            // Extension blocks are copied into a 256-byte work buffer that is then parsed as two
            // 128-byte halves; when only one block is copied the second half keeps its zeros.
            byte[] fixEdidData = new byte[256];
            // 0xF0 as the first extension's tag is the EDID block-map tag; with it present, bytes
            // 256..511 are taken so the map itself is skipped.
            if (numOfBlocks > 1 && edidData[128] == 0xF0)
            {
                xk_ext_exists = true;
            }

            if (numOfBlocks > 1 && xk_ext_exists != false)
            {
                // 4th block
                for (int i = 256; i < Math.Min(4 * 128, edidData.Count); ++i)
                {
                    fixEdidData[i - 256] = edidData[i];
                }
            }
            else if (numOfBlocks > 1 && !xk_ext_exists)
            {
                // 3rd block
                for (int i = 128; i < 3 * 128; ++i)
                {
                    // Without a block map and with more than one extension, the first two
                    // extension blocks, bytes 128..383, are copied.
                    fixEdidData[i - 128] = edidData[i];
                }
            }
            else
            {
                // 2nd block
                for (int i = 128; i < 2 * 128; ++i)
                {
                    // With a single extension only bytes 128..255 are copied.
                    fixEdidData[i - 128] = edidData[i];
                }

            }

            // for two blocks, dataoffset at 0x82
            for (int c = 0; c < 2; ++c)
            {
                // Byte 2 of a CTA extension is the offset of the first detailed timing descriptor;
                // minus the 4-byte header it gives the length of the data block collection
                // starting at byte 4, e.g. an offset of 0x20 leaves 28 bytes to walk.
                byte dataoffset = (byte)(fixEdidData[2 + c * 128] - 4);
                int pos = 4 + c * 128;
                List<byte> videoDescriptors = new List<byte>();

                // The walk stops when the collection budget is used up or the end of the current
                // half is reached.
                while (dataoffset > 0 && pos < 128 + c * 128)
                {
                    // Each data block header packs the tag code in bits 7..5 and the payload
                    // length in bits 4..0; e.g. 0x23 is tag 1, audio, with 3 payload bytes.
                    byte shortDBH = (byte)((fixEdidData[pos] >> 5) & 0x7);
                    byte shortDBL = (byte)(fixEdidData[pos] & 0x1f);
                    pos++;
                    // The budget drops by the payload plus the one header byte, so a 0x23 block
                    // consumes 4 bytes.
                    dataoffset -= (byte)(shortDBL + 1);

                    if (dataoffset < 0)
                    {
                        tester.Log("! Error when parsing EDID data !");
                        return suppTypes;
                    }

                    switch (shortDBH)
                    {
                        case 1: // audio data block
                            // Audio payloads consist of 3-byte Short Audio Descriptors, so a
                            // length not divisible by 3 stops parsing and returns the types found
                            // so far.
                            if (shortDBL % 3 != 0)
                            {
                                tester.Log("!! Error when parsing EDID data !!");
                                return suppTypes;
                            }

                            for (int xx = 0; xx < shortDBL; xx += 3)
                            {
                                byte byte1 = fixEdidData[pos + xx];
                                byte byte2 = fixEdidData[pos + xx + 1];
                                byte byte3 = fixEdidData[pos + xx + 2];
                                string strAudInfo = "";
                                int supFs;
                                int supBw;
                                // ParseSAD turns one descriptor into its coding type and a log
                                // line; the rate and bit-depth outputs are not used, and a type
                                // listed in several descriptors is added once per descriptor.
                                AudioCodingType ct = CdfParseHelper.ParseSAD(byte1, byte2, byte3, out strAudInfo, out supFs, out supBw);
                                suppTypes.Add(ct);
                                tester.Log(strAudInfo);

                            }

                            break;
                        case 2: // video
                            for (int x = 0; x < shortDBL; ++x)
                            {
                                videoDescriptors.Add((byte)(fixEdidData[pos + x] & 0x7F));
                            }
                            break;
                        case 3: // vendor specific
                            break;
                        case 4: // speaker
                            // A speaker allocation payload must also be a multiple of 3; other
                            // tags, vendor-specific included, are passed over by their length.
                            if (shortDBL % 3 != 0)
                            {
                                tester.Log("!!! Error when parsing EDID data !!!");
                                return suppTypes;
                            }
                            break;
                        default:
                            break;
                    }
                    // pos was already advanced past the header, so adding the payload length lands
                    // on the next header.
                    pos += shortDBL;
                }

            }
            // Types from both halves are returned in the order they were found.
            return suppTypes;
        }// END OF function GetAudioSuppInEdid()

        #region HF 5-1-28 RY

        /// <summary>
        /// HF 5-1-28
        /// </summary>
        /// <param name="tester"></param>
        /// <param name="cdf"></param>
        /// <returns></returns>
        public static TestResult tx_HF_5_1_28(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-28 ...");

            // Same port selection as in tx_HF_5_1_39.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte activePort = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff); 
            tester.setPort(activePort);
            tester.stopSalzburg(false);
            //
            // Check Audio SF
            // 
            if (!cdf.CDF_EARC_2CH_32 && !cdf.CDF_EARC_2CH_44_1 && !cdf.CDF_EARC_2CH_48
                && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_32 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_48)
            {
                tester.Log("Error : DUT does not support at least one of the Basic Audio formats.");
                return TestResult.FAILED;
            }
            
            // Order matters: a DUT with no basic format at all fails first, one without operator
            // audio control fails next, and only then is a DUT whose basic formats are all
            // multi-channel SKIPPED.
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("Error : CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\".");
                return TestResult.FAILED;
            }

            if (!cdf.CDF_EARC_2CH_32 && ! cdf.CDF_EARC_2CH_44_1 && ! cdf.CDF_EARC_2CH_48)
            {
                tester.Log("DUT does not support at least one of the Basic Audio formats in 2-channel layout, SKIP this test.");
                return TestResult.SKIPPED;
            }
            
            tester.Reset();
            // The capability register is configured with a single argument here, and the link is
            // brought up with audio_check_only; a failed connection ends the test.
            tester.ConfigureCapabilities(7);
            
            ConnectionTimingConfigsRx testCaseSpecificConfigs = new ConnectionTimingConfigsRx();
            testCaseSpecificConfigs.audio_check_only = true;
            if ( ! tester.Establish_Connection_to_eARC_TX_Procedure(testCaseSpecificConfigs, false, activePort))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }

            // should have eAUDIO data now, Channel 1 & 2 should have sinewave with 20k frequency
            // checking ...
            bool csMismatWarn = false;
            TestResult result = TestResult.PASSED;

            // CDF may have informal formats like RESERVED, here need a conversion
            List<AudioSF> sfList = new List<AudioSF>();
            // Up to two rates are tested, the fastest basic 2-channel rate and the fastest
            // 2-channel LPCM rate; SF_NONE is dropped and the second is dropped when equal to the
            // first, so e.g. both giving 48 kHz yields a single iteration.
            AudioSF sf1 = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Basic);
            if (sf1 != AudioSF.SF_NONE)
                sfList.Add(sf1);
            AudioSF sf2 = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm);
            if (sf2 != sf1 && sf2 != AudioSF.SF_NONE)
                sfList.Add(sf2);

            // 5. enable External Audio Mode, use test audio file in mini audio board
            
            foreach (AudioSF sf in sfList)
            {
                tester.Log(" == Running iteration ...");
                // For each rate the operator makes the DUT send 16-bit LPCM 2.0 via
                // CDF_EARC_OP_CONTROL_AUDIO_PROC; a false return ends the test as INCONCLUSIVE
                // even if earlier rates already failed.
                if (!OperateDUTSendAudio(tester, true, AudioLayout.Lo2,
                        AudioCodingType.LPCM, sf, AudioBW.BW_16B, AudioCA.CA_2_0_CH,
                        "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                        cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }

                // Results are read after the operator step; a CS mismatch warning from any capture
                // is remembered for the final WARNING decision.
                AudioResults audioResults = tester.GetAudioResults();
                if (audioResults.csMismatchWarn)
                {
                    csMismatWarn = true;
                }

                if (!audioResults.PreambleOk)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has valid sequence of Preambles.");
                }

                if (!audioResults.VbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"0\".");
                }

                // A failing BitsMatch sets FAILED but the remaining checks still run, so every
                // mismatch for this rate is reported.
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 0, 59, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }

                // don't use the actual CS SF here ... wont work for RESERVED format
                CsAudioSF csFreq = tester.Convert2CsSF(sf, 1);
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 24, 207, (byte)csFreq, (byte)csFreq, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }
                // The word length at position 32 is checked in two stages: the MatchSkip check
                // runs first, and only when it reports no match does the NoMatchFail check with
                // value 0x2 decide.
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, 15, 0, 0x1, BitsPrintType.MatchSkip))
                {
                    if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, 15, 0x2, 0x2, BitsPrintType.NoMatchFail))
                    {
                        result = TestResult.FAILED;
                    }
                }
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 44, 15, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 136, 255, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }

                if (!audioResults.PbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }

                // ECC counts as enabled only above 50%, so exactly 0.5 still passes.
                if (audioResults.ECCPercent > 0.5)
                {
                    tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data is sent with ECC disabled.");
                }

                // Mute steps need operator control of mute; only a FAILED from
                // CheckTxMuteProcedure changes the result.
                if (!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                {
                    tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                }
                else if (CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                        cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC) == TestResult.FAILED)
                {
                    result = TestResult.FAILED;
                }
            } // END OF loop foreach SF

            // A second pass at a higher word length runs only at the first rate sf1, with 24-bit
            // chosen when both 20 and 24 are declared; it repeats the checks above except the mute
            // steps.
            if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES
                || cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES)
            {
                AudioBW bw = cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES ? AudioBW.BW_24B : AudioBW.BW_20B;
                if (!OperateDUTSendAudio(tester, true, AudioLayout.Lo2,
                        AudioCodingType.LPCM, sf1, bw, AudioCA.CA_2_0_CH,
                        "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                        cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }

                AudioResults audioResults = tester.GetAudioResults();
                if (audioResults.csMismatchWarn)
                {
                    csMismatWarn = true;
                }

                if (!audioResults.PreambleOk)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has valid sequence of Preambles.");
                }

                if (!audioResults.VbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"0\".");
                }

                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 0, 59, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }

                // don't use the actual CS SF here ... wont work for RESERVED format
                CsAudioSF csFreq = tester.Convert2CsSF(sf1, 1);
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 24, 207, (byte)csFreq, (byte)csFreq, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }

                // The second-stage value arguments depend on word length: 11 and 11 for 24-bit, 10
                // and 3 for 20-bit.
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, 15, 0, 0x1, BitsPrintType.MatchSkip))
                {
                    if (bw == AudioBW.BW_24B)
                    {
                        if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, 15, 11, 11, BitsPrintType.NoMatchFail))
                        {
                            result = TestResult.FAILED;
                        }
                    }
                    if (bw == AudioBW.BW_20B)
                    {
                        if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 32, 15, 10, 3, BitsPrintType.NoMatchFail))
                        {
                            result = TestResult.FAILED;
                        }
                    }
                }
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 44, 15, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }
                if (!BitsMatch(ref tester, ref audioResults.CsBits.bits, 136, 255, 0x0, 0x0, BitsPrintType.NoMatchFail))
                {
                    result = TestResult.FAILED;
                }

                if (!audioResults.PbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }

                if (audioResults.ECCPercent > 0.5)
                {
                    tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data is sent with ECC disabled.");
                }

            }
            else
            {
                return result;
            }

            // WARNING is returned only when every check passed but at least one capture flagged a
            // CS mismatch; any failure takes precedence.
            if (csMismatWarn && result == TestResult.PASSED )
            {
                return TestResult.WARNING;
            }
            else
                return result;
            
        } // END OF HF_5_1_28
        #endregion

        /// <summary>
        /// convert an audio layout information into a well-describe string, used for logging
        /// </summary>
        /// <param name="compressType"></param>
        /// <param name="layout"></param>
        /// <param name="TxDUT"></param>
        /// <returns></returns>
        public static string GetCompressAudBitRateToRun(AudioCodingType compressType, AudioLayout layout, bool TxDUT)
        {
            // AC3 reports 192 and DTS 754.5 kbit/s; for a TX DUT the link text is the 6.144 MHz
            // one for LoA_Compress and the 25.576 MHz one for any other layout, while a non-TX DUT
            // gets the 1.536 MBps payload text. Other coding types give an empty string.
            switch (compressType)
            {
                case AudioCodingType.AC3:
                    if ( TxDUT)
                        return string.Format("[ 192 ] K bits/sec, {0} rate", (layout == AudioLayout.LoA_Compress) ? "6.144 MHz link" : "25.576 MHz link");
                    else
                        return string.Format("[ 192 ] K bits/sec, {0} rate", "1.536 MBps (payload)");
                case AudioCodingType.DTS:
                    if (TxDUT)
                        return string.Format("[ 754.5 ] K bits/sec, [ {0} ] MHz link rate", (layout == AudioLayout.LoA_Compress) ? "6.144 MHz link" : "25.576 MHz link");
                        else
                        return string.Format("[ 754.5 ] K bits/sec, [ {0} ] MHz link rate", "1.536 MBps (payload)");
                default:
                    return "";
            }
        }// END OF GetBitRateString

        /// <summary>
        /// return "2ch"/"8ch"
        /// </summary>
        /// <param name="ca"></param>
        /// <returns></returns>
        private static string caSuffixString(AudioCA ca)
        {
            // Any value other than CA_2_0_CH maps to " 8ch"; the leading space lets callers append
            // the suffix directly after a layout name, as rx_HF_5_2_29 does.
            switch (ca)
            {
                case AudioCA.CA_2_0_CH:
                    return " 2ch";
                default:
                    return " 8ch";
            }
        }// END OF function caSuffixString
    }
}
