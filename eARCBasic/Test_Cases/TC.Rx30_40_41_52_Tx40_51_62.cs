using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using eARCBasic.Interfaces;

namespace eARCBasic.Test_Cases
{
    // This file contains TC.rx_HF_5_2_30(), TC.rx_HF_5_2_52(), TC.rx_HF_5_2_41(), TC.tx_HF_5_1_62(), TC.tx_HF_5_1_51(), TC.tx_HF_5_1_40(), TC.rx_HF_5_2_40()

    partial class TC
    {
        /// <summary>
        /// Sink-side check that the receiver keeps playing 2-channel LPCM after the
        /// sample-frequency channel-status field is rewritten mid-stream, then runs the shared mute
        /// check. Returns FAILED, INCONCLUSIVE or the mute procedure's result.
        /// </summary>
        public static TestResult rx_HF_5_2_30(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-30 ...");

            // At least one 2-channel LPCM rate (32, 44.1 or 48 kHz) must be declared; a sink with
            // none of them fails before any hardware is touched, so no reset or connection is
            // attempted.
            if (!cdf.CDF_EARC_MULTI_CHANNEL_2CH_32 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_48)
            {
                tester.Log("CDF_EARC_MULTI_CHANNEL_2CH_32 / 44_1 / 48 are all \"N\".");
                return TestResult.FAILED;
            }

            // Reset comes after the CDF checks so a test that fails on its configuration leaves
            // the equipment untouched.
            tester.Reset();

            ConnectionTimingConfigsTx connectConfig = new ConnectionTimingConfigsTx();
            connectConfig.audio_check_only = true;
            connectConfig.snoop_common_msgs = cdf.Snoop_Common_Message;   // CDF_EARC_SNOOP_COMMON_MSGS
            connectConfig.audio_mode_spdif = false;     // 'TSRC specific audio MUST be I2S)

            // Determine which channel count & bandwidth to use
            // read CDF_EARC_MAX_CH_EARC, CDF_EARC_MAX_CH_HDMI, CDF_EARC_MAX_CH_EARC_GE48K, CDF_EARC_MAX_CH_HDMI_GE48K, CDF_EARC_BW_EARC, CDF_EARC_BW_HDMI
            AudioCA CA = CdfParseHelper.GetCdfMaxCA(ref cdf);

            // sample frequency
            AudioSF SF = AudioSF.SF_48_0K;

            if (cdf.External_Audio_Mode)
            {
                // code in this conditional block is for test cases that require external audio input
                // For these test cases the code must generate an Audio Stream to connect to the Main Link
                // It must use EDID data from DUT to know format dependent features
                connectConfig.audioPath = StreamAudPath.HDMI;
                // In external mode the operator must start the stream before the link is built; a
                // cancelled prompt ends the test as INCONCLUSIVE rather than FAILED, since the
                // device was never exercised.
                if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo8, AudioCodingType.LPCM, SF, AudioBW.BW_16B, CA, "", "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }
            else
            {
                // code in this conditional block is for test cases that use internal audio input
                // For these test cases the test equipment generates an Audio Stream to connect to the Main Link
                // CDF tells what Receiver features to advertize 
                connectConfig.audioPath = StreamAudPath.FPGA_I2S;
            }

            // Do the common start of test
            // following the common procedure steps to Connect to eARC RX from CDF_EARC_RX_CONNECTION_SEQUENCE
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(connectConfig))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }
            // Gives the stream two seconds to settle after the link comes up, before the
            // channel-status bits are changed underneath it.
            System.Threading.Thread.Sleep(2000);

            // The argument 254 is passed as it stands; its meaning is not shown here.
            tester.DebugLossOfAudio(254);   // workaround for rx_HF_5_2_30, rx_HF_5_2_28

            // Update Legacy I2S control register
            // Select eARC Test Equipment TX formats from Table 187 based on SAMPLE FREQ.
            // The Number of audio channels is 2 and Number of audio channels is 2
            // The TSRC must be in I2S format
            // Everything else is same as the input stream. 
            CsAudioSF CsSampFreq = tester.Convert2CsSF(SF, 4);
            // The field starts at channel-status bit 24 and the 207 is passed through unchanged.
            // The label drops the first three characters of the enum name, so SF_48_0K is logged
            // as 48_0K.
            TestCsBits sfbit = new TestCsBits(24, 207, (byte)CsSampFreq, SF.ToString().Substring(3));
            tester.Log("Applying CS bits value ... {0}, for {1}", sfbit.bitString, sfbit.meaningString);
            // Pushes the new field into the transmitter's channel-status stream while audio keeps
            // flowing; the listening check that follows judges whether the sink tolerated the
            // change.
            tester.UpdateTxCsBit(6, sfbit.value, sfbit.mask, false);

            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly with new CS bits."))
            {
                tester.Log("Error : DUT does not receive the Audio on both channels correctly for selected CS bits.");
                return TestResult.FAILED;
            }
            tester.Log("DUT receives the Audio on all channels correctly for selected CS bits.");


            // Only reached after the operator confirms audio, so a mute failure can only come from
            // the mute steps themselves.
            return CheckMuteProcedure(ref tester);
        }

        /// <summary>
        /// Layout B compressed-audio sink test. Missing layout B support is a SKIP, but layout B
        /// without layout A, or with no usable layout B format, is a FAIL. The test body is shared
        /// through rx_HF_5_2_31_sub.
        /// </summary>
        public static TestResult rx_HF_5_2_52(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-52 ...");

            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A is \"N\".");
                return TestResult.FAILED;
            }
            // Passes if AC3 or DTS is flagged for layout B, or if a lowest-bitrate layout B format
            // is listed; only the case where all three are absent fails.
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B
                && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B
                && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_AC3_LAYOUT_B and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B are all \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B is not defined.");
                return TestResult.FAILED;
            }

            tester.Reset();

            // The false argument selects this test's variant of the shared body; its effect is
            // defined in the helper.
            return rx_HF_5_2_31_sub(ref tester, ref cdf, false);
        }

        /// <summary>
        /// Plays the highest-bitrate layout B format the CDF lists and leaves the pass/fail verdict
        /// to the operator. No channel-status or mute checks are made here.
        /// </summary>
        public static TestResult rx_HF_5_2_41(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-41 ...");

            // initial check
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            // An empty highest-bitrate list is a FAIL, not a SKIP, because layout B support was
            // already declared at this point.
            if (cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("Error : CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B is undefined.");
                return TestResult.FAILED;
            }

            tester.Reset();


            // Select Audio Format type accordingly, per CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
            // read CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B, CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B EDID p1-48, p1-49, p1-50, p1-51,

            // Use the following methods in the test steps below to choose a compressed format, rather than choose one of the known formats directly. 
            AudioCodingType CompressType = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutB);

            // following the common procedure to connect to eARC RX based on CDF value
            ConnectionTimingConfigsTx connectConfig = new ConnectionTimingConfigsTx();
            connectConfig.audio_check_only = true;
            connectConfig.snoop_common_msgs = cdf.Snoop_Common_Message;   // CDF_EARC_SNOOP_COMMON_MSGS
            connectConfig.audio_mode_spdif = false;     // 'TSRC specific audio MUST be I2S)

            // Marks the connection as carrying compressed audio, so the shared connection
            // procedure can treat the stream differently from LPCM.
            connectConfig.forCompressTest = true;
            if (cdf.External_Audio_Mode)
            {
                // code in this conditional block is for test cases that require external audio input
                // For these test cases the code must generate an Audio Stream to connect to the Main Link
                // It must use EDID data from DUT to know format dependent features
                connectConfig.audioPath = StreamAudPath.HDMI;
                // Compressed layout B is sent as 2-channel, 48 kHz; the channel layout is fixed
                // here and not taken from the CDF.
                if (!OperateDUTSendAudio(tester, false, AudioLayout.LoB_Compress, CompressType, AudioSF.SF_48_0K, AudioBW.BW_16B, AudioCA.CA_2_0_CH, "", "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }
            else
            {
                // code in this conditional block is for test cases that use internal audio input
                // For these test cases the test equipment generates an Audio Stream to connect to the Main Link
                // CDF tells what Receiver features to advertize 
                connectConfig.audioPath = StreamAudPath.FPGA_I2S;
            }

            // Do the common start of test
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(connectConfig))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()"); 
                return TestResult.FAILED;
            }

            // user decides pass/fail
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly."); 
                return TestResult.FAILED;
            }
            tester.Log("DUT receives the Audio on all channels correctly."); 
               

            return TestResult.PASSED;
        }

        /// <summary>
        /// Source-side test that walks through every other HDMI port and every named audio source
        /// listed in the CDF. The operator switches the input for each one and judges the audio by
        /// ear. One bad input marks the test FAILED but the loop still finishes; a cancelled prompt
        /// or a failed connection ends it at once.
        /// </summary>
        public static TestResult tx_HF_5_1_62(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-62 ...");

            // check DUT status
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // The capture is stopped around the port change, with a 200 ms pause before setPort,
            // so the switch happens while capture is idle.
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);                  // 200

            byte eARC_port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(eARC_port);     // assume each dut has only one eARC port ...
            tester.stopSalzburg(false);

            // reset DUT ...
            tester.Reset();


            // generate test list
            // test all eARC port 1st, as sr/cr cannot be cleared by re-plug eARC.
            List<string> portsName = new List<string>();
            // HDMI port entries come first and named sources are appended after them, so the loop
            // tests ports before sources.
            for (int i = 0; i < cdf.CDF_EARC_TX_OTHER_HDMI_PORTS.Count; i++)
            {
                portsName.Add(string.Format("HDMI port {0}", cdf.CDF_EARC_TX_OTHER_HDMI_PORTS[i]));
                tester.Log("portsName {0} {1}", i, portsName[i]);
            }

            // The setting is a comma-separated list. Blank entries, such as "a,,b" or a trailing
            // comma, are skipped after trimming. Substring(0) returns the text unchanged.
            string[] items = cdf.CDF_EARC_TX_OTHER_AUDIO_SOURCES.Split(',');    // all audio possible audio source
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = items[i].Trim();
                if (items[i].Length == 0)
                {
                    continue;
                }
                items[i] = items[i].Substring(0);

                portsName.Add(items[i]);
            }

            // Both lists empty means there is nothing to switch to, so the test is skipped rather
            // than failed.
            if (portsName.Count() == 0)
            {
                tester.Log("CDF value CDF_EARC_TX_OTHER_AUDIO_SOURCES and CDF_EARC_TX_OTHER_HDMI_PORTS are empty, skip the test.");
                return TestResult.SKIPPED;
            }

            // Loop through all audio stream inputs
            TestResult eReturn = TestResult.PASSED;
            foreach (string item in portsName)
            {
                tester.Log(string.Format(" >> testing audio input port [ {0} ] ... ", item));

                // set capabilty register
                tester.ConfigureCapabilities(0x07, 0x08);

                // connect to eARC
                ConnectionTimingConfigsRx connectConfig = new ConnectionTimingConfigsRx();
                connectConfig.audio_check_only = true;
                // The link is rebuilt for each input. A connection failure aborts the whole run
                // instead of only marking that input failed.
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(connectConfig, false, eARC_port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    return TestResult.FAILED;
                }

                // switch audio input port
                // Note: TE will connect to another HDMI port or audio source depends on "item", DUT need to enable the port accordingly!
                if (!tester.AskUserOperation(string.Format("Configure DUT to use [ {0} ] as input of eARC audio source.", item)))
                {
                    tester.Log("User cancel the operation!");
                    return TestResult.INCONCLUSIVE;
                }
                

                //  confirm audio
                if (!tester.AskUserDecision("Check audio for Packetization errors :\nAudio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n( Press Yes for good audio and No for bad one. )"))
                {
                    // audio is bad
                    tester.Log("Error : Audio Data Packetization errors are detected.");
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("No Audio Data Packetization error is detected for selected port.");
                }
            }

            return eReturn;
        }


        /// <summary>
        /// Checks that adding AC3 to the test equipment's capability data makes the source pulse
        /// HPD on its other HDMI input, low for at least 100 ms within the test period, and then
        /// advertise AC3 in that port's EDID. This is repeated for each listed HDMI port, and
        /// failures accumulate.
        /// </summary>
        public static TestResult tx_HF_5_1_51(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-51 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);                  // 200

            byte eARC_port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(eARC_port);     // assume each dut has only one eARC port ...
            tester.stopSalzburg(false);

            tester.Reset();

            // This check comes after Reset, unlike the other skip checks, so the device is reset
            // even when the test is skipped.
            if (!cdf.CDF_EARC_CDF_CAUSES_EDID_UPDATE)
            {
                tester.Log("CDF value CDF_EARC_CDS_CAUSES_EDID_UPDATE is \"N\", skip the test.");
                return TestResult.SKIPPED;
            }

            if (cdf.CDF_EARC_TX_OTHER_HDMI_PORTS.Count == 0)
            {
                tester.Log("CDF value CDF_EARC_TX_OTHER_HDMI_PORTS is empty, skip the test.");
                return TestResult.SKIPPED;
            }

            // Skips only when every extended format is absent: no 20-bit or 24-bit support, no
            // LPCM rate above 48 kHz, no AC3 or DTS in either layout, and both highest-bitrate
            // lists empty.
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


            // loop for each input HDMI port
            TestResult eReturn = TestResult.PASSED;
            
            // One config object is shared by every port in the loop; other_hdmi_out is set to true
            // each time and never cleared.
            ConnectionTimingConfigsRx connectConfig = new ConnectionTimingConfigsRx();
    

            for (int i = 0; i < cdf.CDF_EARC_TX_OTHER_HDMI_PORTS.Count; i++)
            {
                // change port id ...
                byte portId = cdf.CDF_EARC_TX_OTHER_HDMI_PORTS[i];

                tester.Log(string.Format(" >> testing HDMI port with ID = {0} ... ", portId));

                // set capabilty register
                tester.ConfigureCapabilities(0x07, 0x08);

                tester.Log("Configure TE's capability register including basic audio only ...");

                // connect cable with another port ...
                if (!tester.AskOperateAsPicture(string.Format("Connect the port of TE to the HDMI input ({0}) of DUT being tested.", portId), 2))
                {
                    tester.Log("User cancel the operation!");
                    return TestResult.INCONCLUSIVE;
                }

                connectConfig.other_hdmi_out = true;
                // A connection failure here only marks the result, so the remaining ports are
                // still tested.
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(connectConfig, false, eARC_port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure() for this port.");
                    eReturn = TestResult.FAILED;
                    // not return, because this test require testing all ports
                }

                // Modifications When eARC is in Successful State
                //    a. Send new capabilities to eARC TX ...
                string question = "Operator causes DUT to take audio input from the HDMI Port using the procedure CDF_EARC_OP_CONTROL_TX_OTHER_HDMI_PORTS_PROC. ";
                bool proceed = tester.AskUserOperation(question);
                if (!proceed)
                {
                    tester.Log("User canceled the operation.");
                    return TestResult.INCONCLUSIVE;
                }

                // b. configure Main Link capability, which triggers capability exchange
                tester.ConfigureCapabilities(0x07, 0x10);
                tester.Log("Configure TE's capability register including basic audio, plus AC3 format ...");

                //   must not wait more than TEST_PERIOD
                //   must wait for HPD to go to zero for at least 100 mSec
                tester.RestartCapture(false);   // restart/flush message buffer, should be called before EnableRxCapChngResponse()
                tester.SetRxStatusReg(false, true, false);                        // enable eARC, disable HDMI & EMDP
                // The test period is given in seconds and converted to milliseconds; a period of 2
                // gives 2000.
                tester.EnableRxCapChngResponse((int)cdf.CDF_EARC_TEST_PERIOD * 1000, true);                  // set a fake value, so a RXPHY_INIT will be triggered!

          
                // measure time for HPD set 0 and back to 1
                int HPDLowPeriod = 0;
                // The wait is twice the period plus 100 ms, enough to see the line go low and come
                // back within the period. A period of 2 gives 4100 ms. A negative result means the
                // pulse was not seen.
                HPDLowPeriod = tester.QueryAnotherHDMISignalHPD((int)cdf.CDF_EARC_TEST_PERIOD * 1000 * 2 + 100);
                if (HPDLowPeriod < 0)
                {
                    tester.Log("Error : DUT does not set the HPD signal to \"0\" then back to \"1\" within CDF_EARC_TEST_PERIOD.");
                    eReturn = TestResult.FAILED;
                }
                else if (HPDLowPeriod < 100)
                {
                    tester.Log("Error : DUT does not keep the HPD signal at \"0\" for at least 100 mSec, measured low period = {0} ms.", HPDLowPeriod);
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT sets and keeps the HPD signal at \"0\" for >= 100 mSec, measured low period = {0} ms.", HPDLowPeriod);
                }

                // read EDID from DUTs HDMI port for compare with audio suppport in CDS
                //  read and display messages from capture board's buffer
                tester.GetCaptureMessages();

                List<byte> dutEDID = tester.ReadBaseboardHDMIEdid(true);        // true: keep receiving all new IRQ

                // check the correct audio formats are continued to be advertized
                List<AudioCodingType> dutAudioSupported = GetAudioSuppInEdid(ref dutEDID, ref tester);
                // Only AC3 is looked for; other added formats are not checked.
                if (dutAudioSupported.Contains(AudioCodingType.AC3) == false)
                {
                    tester.Log("Error : EDID data from DUT does not indicate support for the additional Audio Formats from the CDS.");
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("EDID data from DUT indicates support for the additional Audio Formats from the CDS.");
                }

                // note: seems no need to connect back TE's HDMI, should be connected back at test environment reset.

            }

            return eReturn;
        }

        /// <summary>
        /// Source-side check of compressed layout B output. The slowest and fastest formats are
        /// each run once, or once in total if they are the same. Each run checks the preambles,
        /// channel-status fields, P bits, ECC, link rate and, if the CDF allows it, mute. A
        /// channel-status mismatch or V-bit warning turns an otherwise passing result into WARNING.
        /// </summary>
        public static TestResult tx_HF_5_1_40(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-40 ...");

            // check environment
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);                  // 200

            byte eARC_port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(eARC_port);     // assume each dut has only one eARC port ...
            tester.stopSalzburg(false);


            //check CDF supports
            // CoreUnitTestCdf_eARCBasic_TX.xml : 
            // read CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO, CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B then CDF_EARC_SUPPORTS_AC3_LAYOUT_B / CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B / CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B non exist
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO is \"N\", SKIP this test");
                return TestResult.SKIPPED;
            }


            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            // The log text names the layout A settings, but the condition tests the layout B ones.
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B
                && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B
                && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }



            tester.Reset();

            // check pass/fail
            bool isCsMismatchedMessageExist = false;            // warning if exist
            TestResult eReturn = TestResult.PASSED;


            
            //run test steps, test "slowest" and/or "fastest" compressed format as indicated by cdf.
            // CoreUnitTestCdf_eARCBasic_TX.xml : read CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B, CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
   
            List<AudioCodingType> testList = new List<AudioCodingType>();
            AudioCodingType compType;
     
            compType = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutB);
            // NO_AUDIO means the CDF gives no format for that slot, so it is left out. If both
            // slots are NO_AUDIO the loop never runs and the result is PASSED.
            if (compType != AudioCodingType.ReferStreamHeader)
                testList.Add(compType);

            
            AudioCodingType fastType = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutB);
            // When the fastest format equals the slowest, it is added only once, so that format is
            // never tested at the maximum rate.
            if ((fastType != compType) && (fastType != AudioCodingType.ReferStreamHeader))
                testList.Add(fastType);

            foreach (AudioCodingType item in testList)
            {
                tester.Log(" == Running iteration ...");

                tester.ConfigureCapabilities(0x07, 0x00);
                // Procedure to begin Audio Data Transmission

                ConnectionTimingConfigsRx connectConfig = new ConnectionTimingConfigsRx();
                connectConfig.audio_check_only = true;

                //  CoreUnitTestCdf_eARCBasic_TX.xml : read CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B, CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(connectConfig, false, eARC_port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    return TestResult.FAILED;
                }

                // select sample frequency based on compressed format is or is not SIX CHANNEL
                AudioSF SF = AudioSF.SF_48_0K;
                // The first entry, normally the slowest format, runs at 48 kHz. Any later entry
                // asks for the maximum rate.
                if (item != testList[0])
                {
                    SF = AudioSF.SF_MAXIMUM_UNKNOWN;
                }

                //  Operator Step 
                //   build audio stream to trigger eARC audio transmission 
                //   CoreUnitTestCdf_eARCBasic_TX.xml : read CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC
                if (!OperateDUTSendAudio(tester, true, AudioLayout.LoB_Compress, item, SF, AudioBW.BW_NONE, AudioCA.CA_2_0_CH, "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC, "", "", "")) //CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC
                {
                    return TestResult.INCONCLUSIVE;
                }

                // evaluate the audio received data
                AudioResults audioResults = tester.GetAudioResults();

                if (audioResults.csMismatchWarn == true)
                {
                    isCsMismatchedMessageExist = true;
                }

                if (audioResults.PreambleOk == false)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has a valid sequence of Preambles.");
                }

                // The log treats a true VbitsCorrect as the warning case. The branch only sets the
                // warning flag and never fails the test.
                if (audioResults.VbitsCorrect == true)
                {
                    tester.Log("WARN : Audio Data does not have V bit equal to \"1\".");
                    isCsMismatchedMessageExist = true;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"1\".");
                }

                // check channel status bit 0 - 59
                // all we need to check is that the first byte is 0x02
                if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 0, 59, 0x02, 0x02) == false)
                {
                    eReturn = TestResult.FAILED;
                }


                // check bit 60-62 and 248-250 if pcm sample rate 48K
                // check bit 24-27 and 192-195 for all other cases
                // Compare the measured Link bit rate with the expected bit rate in the CSBITS for 48 kHz;
                // measured rate must be within 20 ppm to what's expectetd rate.

                float measuredBitRate = audioResults.ClockRate * 1000.0f;

                CsAudioSF CsBitsSampleFreq;
                TestResult audioMatch = SampFreqFromMeasuredBitrate(measuredBitRate, out CsBitsSampleFreq);
                if (audioMatch == TestResult.PASSED)
                {
                    if (SF == AudioSF.SF_48_0K)
                    {
                        // A 48 kHz compressed stream has to carry the 192 kHz code in the
                        // sample-frequency field, which reflects four times the base rate.
                        if (CsBitsSampleFreq != CsAudioSF.CsSF_192K)
                        {
                            tester.Log("Error : eARC Audio Data Rate not 48 KHz as required.  Sample Rate Field is {0}", CsBitsSampleFreq);
                            eReturn = TestResult.FAILED;
                        }
                    }

                    // The field is compared against the rate derived from the measured clock, so
                    // it passes whenever the header matches the actual link rate.
                    if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 24, 207, ((byte)CsBitsSampleFreq), ((byte)CsBitsSampleFreq)) == false)
                    {
                        eReturn = TestResult.FAILED;
                    }
                }
                else
                {
                    tester.Log("Error : eARC Audio Data Rate not recognized.");
                    eReturn = TestResult.FAILED;
                }

                if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 44, 15, 0x07, 0x07) == false)
                {
                    eReturn = TestResult.FAILED;
                }

                if (BitsMatch(ref tester, ref audioResults.CsBits.bits, 136, 255, 0x00, 0x00) == false)
                {
                    eReturn = TestResult.FAILED;
                }

                // check p bits
                if (audioResults.PbitsCorrect == false)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }

                //check ECC bits
                if (audioResults.ECCDisabled)
                {
                    tester.Log("Error : Audio Data has ECC disabled.");
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has ECC enabled.");
                }

                // check rate
                if (measuredBitRate < 4.096f)
                {
                    tester.Log(string.Format("Error : the Link Bit Rate is less than 4.096 MHz, measured rate = {0} MHz", measuredBitRate));
                    eReturn = TestResult.FAILED;
                }
                else
                {
                    tester.Log(string.Format("The Link Bit Rate is >= 4.096 MHz, measured rate = {0} MHz", measuredBitRate));
                }

                
                // mute
                //CDF_EARC_OP_CAN_CONTROL_MUTE = "N"
                if (!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                {
                    tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                    // not return, need to run next iteration ...
                }
                else if (CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC) == TestResult.FAILED)
                {
                    eReturn = TestResult.FAILED;
                }
            }

            // Warnings only surface when nothing failed; a FAILED result always wins.
            if (isCsMismatchedMessageExist && (eReturn == TestResult.PASSED))
            {
                return TestResult.WARNING;
            }

            return eReturn;
        }

        /// <summary>
        /// Sink-side layout B test using the slowest compressed format at 48 kHz. The operator
        /// confirms audio, the sample-frequency channel-status field is rewritten, the operator
        /// confirms again, and then the mute check runs.
        /// </summary>
        public static TestResult rx_HF_5_2_40(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-40 ...");
            // need external Audio Mode, DUT send Audio

            // initial environment
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A is \"N\".");
                return TestResult.FAILED;
            }
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B
                && !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B
                && cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("Error : CDF_EARC_SUPPORTS_AC3_LAYOUT_B and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B are all \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B is not defined.");
                return TestResult.FAILED;
            }

            tester.Reset();


            // Select audio with parameters
            // Get audio related format from CDS
            AudioCodingType CompressType = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutB);


            // following the common procedure to connect to eARC RX based on CDF value
            ConnectionTimingConfigsTx connectConfig = new ConnectionTimingConfigsTx();
            connectConfig.audio_check_only = true;
            connectConfig.snoop_common_msgs = cdf.Snoop_Common_Message;   // CDF_EARC_SNOOP_COMMON_MSGS
            connectConfig.audio_mode_spdif = false;     // 'TSRC specific audio MUST be I2S)

            connectConfig.forCompressTest = true;
            AudioSF SF = AudioSF.SF_48_0K;

            if (cdf.External_Audio_Mode)
            {
                connectConfig.audioPath = StreamAudPath.HDMI;

                if (!OperateDUTSendAudio(tester, false, AudioLayout.LoB_Compress, CompressType, SF, AudioBW.BW_16B, AudioCA.CA_2_0_CH, "", "", "", "", ""))
                {
                    return TestResult.INCONCLUSIVE;
                }
            }
            else
            {
                connectConfig.audioPath = StreamAudPath.FPGA_I2S;
            }

            // following the common procedure to connect to eARC RX based on CDF value.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(connectConfig))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }

            // confirm audio
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly.");
                return TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT receives the Audio on all channels correctly.");
            }


            // update CsBits, comparess won't change bit 27-24
            CsAudioSF CsSampFreq = tester.Convert2CsSF(SF, 4);
            TestCsBits sfbit = new TestCsBits(24, 207, (byte)CsSampFreq, SF.ToString().Substring(3));
            tester.Log("Applying CS bits value ... {0}, for {1}", sfbit.bitString, sfbit.meaningString);
            tester.UpdateTxCsBit(6, sfbit.value, sfbit.mask, false);

            // confirm audio
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly with new CS bits."))
            {
                tester.Log("Error : DUT does not receive the Audio on both channels correctly for selected CS bits.");
                return TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT receives the Audio on both channels correctly for selected CS bits.");
            }

            return CheckMuteProcedure(ref tester);
        }


    }
}
