/*
 * Runs the eARC HF 5 test procedures in both directions. In the receive-side cases the tester
 * sends audio for the DUT to play; in the transmit-side cases the DUT sends audio that the tester
 * captures. Each case reads the CDF object to decide whether to skip, resets the equipment and
 * establishes the eARC connection. It then judges the outcome from captured channel-status bits,
 * captured common-mode messages and operator answers to dialog prompts. Transmit-side cases first
 * switch the tester port with a stop, pause, setPort and restart sequence. In most cases a failed
 * check inside a loop marks the result and the loop goes on, while a failed connection or audio
 * start ends the case early.
 */
using eARCBasic.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;

namespace eARCBasic.Test_Cases
{
    internal partial class TC
    {
#region Test_Cases

        #region Test_Cases_RX
        /// <summary>
        /// Interactive debug case for the receive direction. It can capture common-mode timings
        /// across a hot-plug, sends audio chosen through operator prompts, asks the operator to
        /// confirm playback, and can overwrite one channel-status register from CDF data. Only
        /// operator refusals and a failed connection return FAILED. If the operator declines every
        /// internal format the case throws instead of returning a result.
        /// </summary>
        public static TestResult rx_HF_5_dbg(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-dbg rx...");
            tester.Reset();
            TestResult results = TestResult.PASSED;

            if (tester.AskUserDecision("Want to capture common mode data ? "))
            {
                tester.Log("running Hot-Plug capture ...");

                // initialize test equipment
                tester.Reset();

                // unplug DUT
                tester.AskUserOperation("Please Unplug DUT's eARC cable here.");

                // clear Common msg log
                tester.RestartNormalCapture();

                // plug DUT
                tester.AskUserOperation("Please Plug in DUT's eARC cable to capture Common mode activities.");

                // Called after the operator has re-plugged, so the timings come from the freshly
                // restarted capture; its return value is not used here.
                tester.GetLastCommonTimings(false);

                tester.Log("Hot-Plug capture Done.");
            }//end of HotPlug captures

            ConnectionTimingConfigsTx optionTx = new ConnectionTimingConfigsTx();
 
            // audio_check_only is set for every path below; the mode branch fills in the remaining
            // fields.
            optionTx.audio_check_only = true;

            // In external mode the operator picks the output path through a chain of yes/no
            // prompts for the two external paths; refusing both falls back to HDMI. The external
            // audio source itself is set up by hand.
            if (cdf.External_Audio_Mode)
            {
                if (tester.AskUserDecision("Want to run for External Coaxial Mode ?"))
                { 
                    optionTx.audioPath = Interfaces.StreamAudPath.COAXIAL;
                }
                else if (tester.AskUserDecision("Want to run for External Toslink Mode ?"))
                {
                    optionTx.audioPath = Interfaces.StreamAudPath.TOSLINK;
                }
                else
                {
                    optionTx.audioPath = Interfaces.StreamAudPath.HDMI;            
                }

                tester.Log("running in External Audio Mode ...");
                // A Yes answer sets the SPDIF layout flag and a No clears it, which selects the
                // multichannel layout.
                optionTx.audio_mode_spdif = tester.AskUserDecision("Choose for Layout mode : \r\n\t Yes - for Layout 2 / A \r\n\t No - for Layout 8 / B");

                // Declining this operator step ends the case with FAILED before any connection is
                // attempted.
                if (!tester.AskUserOperation("Please config External Audio Source to send out audio formats."))
                {
                    return TestResult.FAILED;
                }
            }
            else
            {
                // Internal mode always uses the SPDIF layout and offers three test-tone files one
                // after another. Declining all three throws, so the caller gets an exception
                // rather than a TestResult.
                tester.Log("running in Internal (SPDIF) Audio Mode ...");
                optionTx.audio_mode_spdif = true;

                if (tester.AskUserDecision("Want to run for LPCM ? (2ch 48k only)"))
                {
                    optionTx.audioFile = Interfaces.AudioDataType.file_tone_lpcm_2_chan;
                }
                else if (tester.AskUserDecision("Want to run for AC3 ? "))
                {
                    optionTx.audioFile = Interfaces.AudioDataType.file_tone_ac3_61937_spdif;
                }
                else if (tester.AskUserDecision("Want to run for DTS ? "))
                {
                    optionTx.audioFile = Interfaces.AudioDataType.file_tone_dts_61937_spdif;
                }
                else
                {
                    //ending this test case
                    throw new Exception("No other formats available, Abort test!");
                }
            }            

            // The connection starts only once optionTx is fully filled in, because the procedure
            // takes the path, layout and file choice from it.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(optionTx, false))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }
  
            if (!tester.AskUserOperation("Please confirm DUT receives the Audio on all channels correctly."))
            {
                return TestResult.FAILED;
            }

           
            // The CDF list must hold exactly three entries, but only the first two are read. Any
            // other count throws rather than returning a result.
            if (tester.AskUserDecision("Want to change CS bits based on CDF value CDF_EARC_RX_COMPRESSED_FORMATS ? \r\n byte 0 - for offset (e.g 03 means offset = 6A03)\r\n  byte 1 - for data (e.g 05 means data = 05)"))
            {
                if (cdf.CDF_EARC_RX_COMPRESSED_FORMATS.Count != 3)
                {
                    throw new Exception("CDF_EARC_RX_COMPRESSED_FORMATS value is not filled in, Abort test!");
                }
                else
                {                    
                    byte reg_lsb = cdf.CDF_EARC_RX_COMPRESSED_FORMATS[0];
                    byte data = cdf.CDF_EARC_RX_COMPRESSED_FORMATS[1];

                    // Trace: reg_lsb 0x03 and data 0x05 produce a prompt naming register 0x6A03
                    // and value 0x05. The write happens only if the operator confirms.
                    if (tester.AskUserDecision(string.Format("Going to update Salzburg Reg 0x6A{0:X2} to be 0x{1:X2}", reg_lsb, data)))
                    {
                        tester.UpdateTxCsBit(reg_lsb, data, 0xFF);
                    }
                }
            }       

            // results is assigned only at its declaration, so any path that reaches this line
            // returns PASSED, whether or not the register step ran.
            return results;
        }//end of of rx_HF_5_dbg()


        /// <summary>
        /// Receive-direction channel allocation check at the CDF's fastest 8-channel LPCM rate. For
        /// each allocation in the CDF list the tester reconnects and sends audio, and the operator
        /// confirms playback. The allocation is then written into the channel-status bits, and the
        /// operator checks which speakers sound. An allocation that fails either question marks
        /// FAILED and the loop moves on. A failed connection returns FAILED at once, and a failed
        /// external start returns INCONCLUSIVE at once.
        /// </summary>
        public static TestResult rx_HF_5_2_35(ISinkTester tester , ICdf cdf)
        {
            tester.Log("running test HF 5-2-35 ...");

            // Unlike the transmit cases, a zero rate here is reported as FAILED, not SKIPPED.
            if (cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 0)
            {
                tester.Log("Error : CDF_EARC_FASTEST_LPCM_8_CHANNEL is \"0\".");
                return TestResult.FAILED;
            }

            // initialize test equipment
            tester.Reset();

            // get all audio formats to test
            AudioSF tstSF = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm);
            // There is one iteration per CA entry. An empty list runs no iterations, and the case
            // returns PASSED after the final CA write.
            List<AudioCA> cas = CdfParseHelper.GetCdfCAList(ref cdf);
            TestResult results = TestResult.PASSED;
 
            //loop 2 CH, 4.0 CH and 8 CH

            foreach (AudioCA tstCA in cas)
            {
                tester.Log(" == Running iteration ...");
                // The CA byte indexes CA2SpeakerStrings directly, so a CA value beyond that
                // collection's length throws here.
                tester.Log("Valid channel allocation byte : 0x{0:x2} - {1}, test it ...", (byte)tstCA, UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[(int)tstCA]);

                // A fresh options object is created in each iteration, so settings from one
                // allocation never carry into the next.
                ConnectionTimingConfigsTx optionTx = new ConnectionTimingConfigsTx();

                optionTx.audio_check_only = true;
                optionTx.snoop_common_msgs = cdf.Snoop_Common_Message;
                // Only the 2.0 allocation is sent in the SPDIF layout. Every other allocation uses
                // the multichannel layout, and SetCAInCsBit below gets the same flag when setting the CA.
                optionTx.audio_mode_spdif = (tstCA == AudioCA.CA_2_0_CH);

                // In external mode OperateDUTSendAudio is called with the 8-channel layout, LPCM,
                // tstSF, 16-bit width and this CA, and with every procedure string empty. If it
                // fails, the whole case returns INCONCLUSIVE, and any FAILED from earlier
                // iterations is dropped.
                if (cdf.External_Audio_Mode)
                {
                    optionTx.audioPath = Interfaces.StreamAudPath.HDMI;
                    if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo8, AudioCodingType.LPCM, tstSF, AudioBW.BW_16B, tstCA, "", "", "", "", ""))
                    {
                        return TestResult.INCONCLUSIVE;
                    }
                }
                else
                {
                    // Internal mode selects the FPGA I2S path and goes straight to the connection,
                    // with no operator step.
                    optionTx.audioPath = Interfaces.StreamAudPath.FPGA_I2S;
                }

                if (!tester.Establish_Connection_to_eARC_RX_Procedure(optionTx, false))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                    return TestResult.FAILED;
                }

                // Playback is confirmed before the CA is written. A No here marks FAILED and skips
                // the allocation check for this CA only.
                if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
                {
                    
                    tester.Log("Error : DUT does not receive the Audio on all correctly before applying CS bits.");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT receives the Audio on all channels correctly before applying CS bits.");
 
                    tester.Log("Applying CS bits value ... for {0}", UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[(int)tstCA]);

                    tester.SetCAInCsBit((byte)tstCA, (tstCA == AudioCA.CA_2_0_CH));

                    // The CA value goes to the dialog as an int. A No answer marks FAILED, but the
                    // remaining allocations still run.
                    if (!tester.AskCheckAudioAllocation(
                        "Check that audio is rendered correctly on the enabled Channels and that no audio is heard on the disabled Channels." ,
                        (int)tstCA))
                    {
                        tester.Log("Error : DUT does not render the Audio on all channels correctly");
                        results = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("DUT render the Audio on all channels correctly");
                    }
                }
            }//end of loop for all CDF_EARC_CHANNEL_ALLOCATION_LIST


            // Runs only after the loop completes; every early return above skips it. It writes the
            // fixed value 15 with the non-SPDIF flag through the same call that is used in each
            // iteration.
            tester.SetCAInCsBit(15, false);

            return results;
        }//end of of rx_HF_5_2_35()

        /// <summary>
        /// Receive-direction 16-channel LPCM case. It skips unless the CDF lists 16-channel
        /// speakers and gives a fastest 16-channel rate of at least 96. It then resets and prepares
        /// a non-SPDIF options object, the 2.0 allocation, a 48 kHz rate and the speaker string
        /// built from the CDF.
        /// </summary>
        public static TestResult rx_HF_5_2_56(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-56 ...");

            // check cdf setting first
            if (cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count == 0 )
            {
                tester.Log("CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM is EMPTY, SKIP this test.");
                return TestResult.SKIPPED;
            }

            // The rate is compared as a plain number: 96 or above continues, and anything lower,
            // including zero, skips.
            if (cdf.CDF_EARC_FASTEST_LPCM_16_CHANNEL < 96)
            {
                tester.Log("CDF_EARC_FASTEST_LPCM_16_CHANNEL is less than 96 kHz, SKIP this test.");
                return TestResult.SKIPPED;
            }

            // initialize test equipment
            tester.Reset();

            ConnectionTimingConfigsTx optionTx = new ConnectionTimingConfigsTx();

            optionTx.audio_check_only = true;
            optionTx.snoop_common_msgs = cdf.Snoop_Common_Message;
            optionTx.audio_mode_spdif = false;

            AudioCA tstCA = Interfaces.AudioCA.CA_2_0_CH;
            // dataStrings turns the CDF 16-channel speaker list into one string. It is used only
            // as the last argument of OperateDUTSendAudio in external mode.
            string dataStrings = CdfParseHelper.GetCdfCA16ListString(ref cdf);

            AudioSF tstSF = AudioSF.SF_48_0K;

            if (cdf.External_Audio_Mode)
            {
                optionTx.audioPath = Interfaces.StreamAudPath.HDMI;
                if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo16, AudioCodingType.LPCM, tstSF, AudioBW.BW_16B, tstCA, "" , "","","" , dataStrings))
                {
                    return TestResult.INCONCLUSIVE;
                }
                throw new Exception("need FW support 16 channel first!");
            }
            else
            {
                optionTx.audioPath = Interfaces.StreamAudPath.FPGA_I2S;
                throw new Exception("not supported!");
            }
        }


        #endregion


        #region Test_Cases_TX

        /// <summary>
        /// Transmit-direction channel allocation check. After selecting the test port and
        /// confirming that the operator can control audio, channel allocation and an 8-channel
        /// rate, the tester advertises its capabilities and connects. For each CDF allocation the
        /// operator then starts 8-channel LPCM on the DUT. The captured CA byte must be neither
        /// 0xFE nor 0xFF and must equal the byte requested, and the operator confirms rendering on
        /// each channel; failing either marks FAILED and the loop continues.
        /// </summary>
        public static TestResult tx_HF_5_1_34(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-34 ...");

            // A port number of zero is rejected before the hardware is touched. The checks that
            // can skip come after the port change, so a skipped run still leaves the tester on the
            // new port.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            // The port change sits between a stop call and a restart call, with a 200 ms pause
            // after the stop. port_no keeps only the low byte of the CDF value, so 0x102 becomes
            // 0x02.
            tester.stopSalzburg(true);
            Thread.Sleep(200);   //add delay b/w disable and enable salzburg
            byte port_no = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port_no);
            tester.stopSalzburg(false);
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            if (!cdf.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            if (cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 0)
            {
                tester.Log("CDF_EARC_FASTEST_LPCM_8_CHANNEL is empty, SKIP this test.");
                return TestResult.SKIPPED;
            }

            // initialize test equipment
            tester.Reset();

            // configure the sink TX capabilities
            tester.ConfigureCapabilities(0x77, 0x04);

            ConnectionTimingConfigsRx optionRx = new ConnectionTimingConfigsRx();
            optionRx.audio_check_only = true;

            // The same port_no is passed to the connection procedure. A failure ends the case
            // before the CDF formats are read.
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(optionRx, false,port_no))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }

            // get all audio formats to test, here now is getting an option that no allow to ignore
            AudioSF tstSF = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm);
            TestResult results = TestResult.PASSED;
            
            //loop 2 CH, 4.0 CH and 8 CH
            List<AudioCA> cas = CdfParseHelper.GetCdfCAList(ref cdf);

            foreach (AudioCA tstCA in cas)
            {
                tester.Log(" == Running iteration ...");
                // Each allocation passes the CDF procedure names and texts to OperateDUTSendAudio
                // so the operator can start the requested stream. If that fails, results becomes
                // INCONCLUSIVE, replacing any earlier FAILED, and the loop stops.
                if (!OperateDUTSendAudio(
                    tester, true,
                    AudioLayout.Lo8,
                    AudioCodingType.LPCM,
                    tstSF,
                    AudioBW.BW_16B,
                    tstCA,
                    "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                    cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                    "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                    cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC,""
                    ))
                {
                    results = TestResult.INCONCLUSIVE;
                    break;
                }

                // get test results
                AudioResults tstResults = tester.GetSmallAudioResults();

                // CA will not be 0xFE and 0xFF
                if (0xFE == tstResults.CsBits.aif[0] || 0xFF == tstResults.CsBits.aif[0])
                {
                    // aif[0] holds the captured CA byte. 0xFE and 0xFF are tested first, so such a
                    // capture is logged only as invalid and not also as a mismatch.
                    tester.Log("Error : Detected CA value = 0x{0:x2}, is invalid.", tstResults.CsBits.aif[0]);
                    results = TestResult.FAILED;
                }
                else if ((byte)tstCA != tstResults.CsBits.aif[0])
                {
                    // Example: requesting CA 0x13 and capturing 0x0B logs both bytes and marks
                    // FAILED.
                    tester.Log("Error : Detected CA value = 0x{0:x2} does not match the one being sent = 0x{1:x2}.", tstResults.CsBits.aif[0], (byte)tstCA);
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Detected CA value = 0x{0:x2} matches the one being sent", tstResults.CsBits.aif[0]);
                }

                // The operator check runs even when the CA byte has already failed, so both
                // problems are logged for the same allocation.
                if (!tester.AskCheckAudioAllocation(
                    "Check that audio is rendered correctly on the enabled Channels\r\nAnd no audio is heard on the disabled Channels." ,
                    (int)tstCA))
                {
                    tester.Log("Error : Audio Data Packetization errors are detected.");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("No Audio Data Packetization error is detected.");
                }
            }
            // Returns PASSED only if every allocation passed both checks, or if the CA list was
            // empty. It returns INCONCLUSIVE when a stream could not be started, even after
            // earlier failures, and FAILED otherwise.
            return results;
        }

        /// <summary>
        /// Transmit-direction slow-response check. After connecting on the CDF port, the tester
        /// restarts its capture and sets its own common-mode response time 400 above the specified
        /// maximum. It waits three maximum heartbeat periods, fetches the capture and restores the
        /// typical timing. It then looks for the first transaction holding a receiver-side packet
        /// slower than the maximum, requires that transaction to be completed, and checks that the
        /// heartbeat continued after that message.
        /// </summary>
        public static TestResult tx_HF_5_1_23(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-23 ...");

            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);   //add delay b/w disable and enable salzburg
            byte port_no = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port_no);
            tester.stopSalzburg(false);

            // initialize test equipment
            tester.Reset();

            // configure the sink TX capabilities
            tester.ConfigureCapabilities(0x07, 0);

            // A connection failure is stored rather than returned, so the capture and its analysis
            // still run; it only takes effect at the very end.
            TestResult connectResult = TestResult.PASSED;
            ConnectionTimingConfigsRx optionRx = new ConnectionTimingConfigsRx();
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(optionRx, false, port_no))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                connectResult = TestResult.FAILED;
            }

            // The capture restarts before the slow timing is applied, so the fetched messages
            // include every transaction made with the slowed responses.
            tester.RestartCapture();

            // Configure TeARC_CM_RESPONSE to a high value to "slow respond" the packet
            // In theory the sink should not response ("fast respond") a CmdBit packet within 6ms
            // get response result from the "device"
            RxBitTiming control = new RxBitTiming();
            // Going 400 past the maximum makes the responses clearly exceed the limit that the scan
            // below tests against.
            control.TeARC_CM_RESPONSE = SpecValues.TeARC_CM_RESPONSE.Maximum + 400;
            tester.SetRuntimeBitTiming(control);
            // Thread.Sleep takes milliseconds, so THeartBeat.Maximum is used here as a millisecond
            // count. The wait spans three of those periods.
            Thread.Sleep(SpecValues.THeartBeat.Maximum * 3); 

            TestResult results = TestResult.PASSED;
            bool triggerSlowPacket = false;

            // fetch the captured common bus 
            List<CommonMessage> msgs = tester.GetCaptureMessages();
            
            //recover time
            control.TeARC_CM_RESPONSE = SpecValues.TeARC_CM_RESPONSE.Typical;
            // The typical response time is restored right after the fetch, before the analysis, so
            // it is back in place whichever result the case returns.
            tester.SetRuntimeBitTiming(control);

            // check if Slow Respond Command register was received in a command packet
            for (int i = 0; i < msgs.Count; i++)
            {
                // The outer index i matters after the scan: CheckHeartBeatContinued receives it as
                // the position of the message that holds the slow packet.
                CommonMessage tmp = msgs[i];

                for (int j = 0; j < tmp.Packets.Count; j++)
                {
                    DDCTransaction trans = tmp.Packets[j];

                    //packet 0 is the command, from line sink , so starts from 1
                    for (int k = 1; k < trans.Data.Count; k++)
                    {
                        DDCPacket packet = trans.Data[k];
                        // Only receiver-side packets are timed. A RespTime exactly equal to the
                        // maximum does not count as slow.
                        if (packet.From == PacketFrom.PF_RX  && packet.RespTime > SpecValues.TeARC_CM_RESPONSE.Maximum)
                        {
                            triggerSlowPacket = true;
                            break;
                        }
                    }

                    // Only the first transaction holding a slow packet is judged. If it completed,
                    // success is logged; if not, FAILED is set. Either way the scan of this
                    // message stops.
                    if (triggerSlowPacket)
                    {
                        // once slow packet being triggered, cycle ends
                        // and check if DUT finished the full command
                        if (!trans.Completed)
                        {
                            tester.Log("Error : DUT does not complete the command after seeing the slow respond packet");
                            results = TestResult.FAILED;
                            break;
                        }
                        else
                        {
                            tester.Log("DUT completes the command after seeing the slow respond packet");
                        }

                        break;
                    }

                }

                // The heartbeat check gets the same message index and the captured list. When this
                // message holds no slow packet, the outer loop moves on to the next message.
                if (triggerSlowPacket)
                {
                    // if so, check if heart beat keep running
                    TestResult heartBeatResult = CheckHeartBeatContinued(tester, i, ref msgs);
                    // Any result other than PASSED replaces the running result; the WARNING check at the
                    // end also tests for PASSED.
                    if (heartBeatResult != TestResult.PASSED)
                    {
                        results = heartBeatResult;
                    }
                    break;
                }
            }

            // Finding no slow packet anywhere returns INCONCLUSIVE, and this takes precedence over
            // a connection failure and over any other result.
            if (!triggerSlowPacket)
            {
                tester.Log("Error : failed to trigger slow respond packet.");
                return TestResult.INCONCLUSIVE;
            }

            // Order of outcomes: INCONCLUSIVE above comes first, then FAILED if the connection
            // failed, otherwise the completion and heartbeat result.
            if (connectResult != TestResult.FAILED)
            {
                return results;
            }

            return TestResult.FAILED;
        }

        /// <summary>
        /// Transmit-direction LPCM format check using the CDF's largest allocation. After port
        /// selection and the skip checks, it connects and runs one iteration at 48 kHz, plus one at
        /// the CDF's fastest multichannel rate when that differs. Each iteration checks preambles,
        /// V bits, channel-status fields, the CA, P bits, the ECC share and, if the CDF allows, the
        /// mute procedure. If the CDF supports 20- or 24-bit audio at basic rates, one more 48 kHz
        /// run at the wider width repeats the checks, and in that case a mismatch warning from any
        /// run turns an otherwise PASSED result into WARNING.
        /// </summary>
        public static TestResult tx_HF_5_1_56(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-56 ...");
            //check test port given by test operator
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);   //add delay b/w disable and enable salzburg
            byte port_no = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port_no);
            tester.stopSalzburg(false);
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("Error : CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\".");
                return TestResult.SKIPPED;
            }

            // Skips when the allocation list is empty or holds just the single value 0. A list
            // such as {0, 0x13} still runs.
            if (cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST.Count == 0 || (cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST.Count == 1 &&cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST[0] == 0))
            {
                tester.Log("CDF_EARC_CHANNEL_ALLOCATION_LIST does not list any formats beyond 2.0, SKIP this test.");
                return TestResult.SKIPPED;
            }

            // initialize test equipment
            tester.Reset();

            // configure the sink TX capabilities
            tester.ConfigureCapabilities(0x07, 0);

            ConnectionTimingConfigsRx optionRx = new ConnectionTimingConfigsRx();
            optionRx.audio_check_only = true;

            if (!tester.Establish_Connection_to_eARC_TX_Procedure(optionRx, false, port_no))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }

            // A single allocation, the largest from the CDF, is used for every rate and for the
            // wider-width run.
            AudioCA tstCA = CdfParseHelper.GetCdfMaxCA(ref cdf);
            bool csMismatchWarn = false;
            TestResult results = TestResult.PASSED;

            // prepare test iteration in a list
            // 1. Formats with sampling frequency of 48kHz
            // 2. MAX Fs from CDF lists 
            List<AudioSF> tstSFs = new List<AudioSF>();
            AudioSF tmpSample = AudioSF.SF_48_0K;
            tstSFs.Add(tmpSample);

            AudioSF tmpAlter = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm);

            // Trace: a fastest rate of 192 kHz gives the list [48 kHz, 192 kHz]. A fastest rate of
            // 48 kHz, or an unset rate of 0, leaves only [48 kHz].
            if (tmpAlter != tmpSample && tmpAlter != 0)
            {
                tstSFs.Add(tmpAlter);
            }
            foreach (AudioSF tstSF in tstSFs)
            {
                tester.Log(" == Running iteration ...");
                // A failed start sets INCONCLUSIVE and stops the loop. The bit-width section below
                // still runs, however, and a later failed check there can replace INCONCLUSIVE
                // with FAILED.
                if (!OperateDUTSendAudio(
                    tester, true,
                    AudioLayout.Lo8,
                    AudioCodingType.LPCM,
                    tstSF,
                    AudioBW.BW_16B,
                    tstCA,
                    "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                    cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                    "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                    cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC,""
                    ))
                {
                    results = TestResult.INCONCLUSIVE;
                    break;
                }

                // get test results
                AudioResults tstResults = tester.GetAudioResults();
                // The warning flag only accumulates: once any run reports a mismatch, it stays set
                // for the final WARNING decision.
                if (tstResults.csMismatchWarn)
                {
                    csMismatchWarn = true;
                }

                // Preamble
                if (!tstResults.PreambleOk)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has valid sequence of Preambles.");
                }

                //V
                if (!tstResults.VbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"0\".");
                }

                // Bytes 0,1,2 L-PCM sampling frequency 
                if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 0, 59, 32, 32))
                {
                    results = TestResult.FAILED;
                }

                //Bytes 3 and 4 sampling frequency
                CsAudioSF tstSFByte4 = tester.Convert2CsSF(tstSF);
                // Convert2CsSF maps the tested rate to its channel-status code, and that code is
                // passed as both expected arguments of this field compare.
                if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 24, 207, (byte)tstSFByte4, (byte)tstSFByte4))
                {
                    results = TestResult.FAILED;
                }

                //Byte 5 bit 0 and 1
                if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 32, 15, 0, 1, BitsPrintType.MatchSkip))
                {
                    // The word-length field accepts either of two compares. The first runs with
                    // MatchSkip printing; only when it misses does the second run, and a miss
                    // there marks FAILED.
                    if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 32, 15, 2, 2))
                    {
                        results = TestResult.FAILED;
                    }
                }

                //Byte 5 bit 7 and 1
                if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 44, 15, 7, 7))
                {
                    results = TestResult.FAILED;
                }

                // Channel Allocation value
                if (!BitsMatch(ref tester, ref tstResults.CsBits.bits, 136, 255, (byte)tstCA, (byte)tstCA))
                {
                    results = TestResult.FAILED;
                }

                // odd parity bit
                if (!tstResults.PbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }

                //ECC field
                if (tstResults.ECCPercent > 0.50)
                {
                    tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                    results = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data is sent with ECC disabled.");
                }

                // Mute is checked inside each rate iteration. Only a FAILED from
                // CheckTxMuteProcedure counts; any other outcome leaves results unchanged.
                if (!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                {
                    tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                }
                else
                {
                    if (CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC) == TestResult.FAILED)
                    {
                        results = TestResult.FAILED;
                    }
                }
            }

            // CDFs related to audio bandwidth, if the 8 ch at 48kHz support 24bit , do more test
            if (cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES == false && 
                cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES == false)
            {
                // Without 20- or 24-bit support the case ends here with results as it stands. The
                // WARNING step at the end is not reached from this return.
                return results;
            }

            //try other bit width
            AudioBW tstBW = (cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES) ? AudioBW.BW_24B : AudioBW.BW_20B;
 
            // 24-bit is chosen when supported, and 20-bit only otherwise. This extra run always
            // uses 48 kHz and the same CA, and a failed start returns INCONCLUSIVE whatever the
            // earlier results were.
            if (!OperateDUTSendAudio(
                tester, true,
                AudioLayout.Lo8,
                AudioCodingType.LPCM,
                tmpSample,
                tstBW,
                tstCA,
                "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC,""
                ))
            {
                return TestResult.INCONCLUSIVE;
            }

            // get test results
            AudioResults tstResultsExt = tester.GetAudioResults();
            if (tstResultsExt.csMismatchWarn)
            {
                csMismatchWarn = true;
            }

            // Preamble
            if (!tstResultsExt.PreambleOk)
            {
                tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                results = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has valid sequence of Preambles.");
            }

            //V
            if (!tstResultsExt.VbitsCorrect)
            {
                tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                results = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has V bit equal to \"0\".");
            }

            // Bytes 0,1,2 L-PCM sampling frequency 
            if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 0, 59, 32, 32))
            {
                results = TestResult.FAILED;
            }

            //Bytes 3 and 4 sampling frequency
            CsAudioSF tstSFByte4Ext = tester.Convert2CsSF(tmpSample);
            if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 24, 207, (byte)tstSFByte4Ext, (byte)tstSFByte4Ext))
            {
                results = TestResult.FAILED;
            }

            //Byte 5 bit 0 and 1
            if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 32, 15, 0, 1, BitsPrintType.MatchSkip))
            {
                // Here the fallback compare depends on the width: one expected pattern for 24-bit
                // and another for 20-bit. Only the branch for the chosen width runs.
                if (tstBW == AudioBW.BW_24B)
                {
                    if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 32, 15, 11, 11))
                    {
                        results = TestResult.FAILED;
                    }
                }

                if (tstBW == AudioBW.BW_20B)
                {
                    if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 32, 15, 10, 3))
                    {
                        results = TestResult.FAILED;
                    }
                }
            }

            //Byte 5 bit 7 and 1
            if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 44, 15, 7, 7))
            {
                results = TestResult.FAILED;
            }

            // Channel Allocation value
            if (!BitsMatch(ref tester, ref tstResultsExt.CsBits.bits, 136, 255, (byte)tstCA, (byte)tstCA))
            {
                results = TestResult.FAILED;
            }

            // odd parity bit
            if (!tstResultsExt.PbitsCorrect)
            {
                tester.Log("Error : Audio Data does not have correct P bits.");
                results = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data has correct P bits.");
            }

            //ECC field
            if (tstResultsExt.ECCPercent > 0.50)
            {
                tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                results = TestResult.FAILED;
            }
            else
            {
                tester.Log("Audio Data is sent with ECC disabled.");
            }

            // WARNING replaces only PASSED. A FAILED or INCONCLUSIVE result is returned unchanged
            // even when a mismatch was flagged.
            if (csMismatchWarn && results == TestResult.PASSED)
            {
                return TestResult.WARNING;
            }

            return results;
        }
#endregion
#endregion


    }
}
