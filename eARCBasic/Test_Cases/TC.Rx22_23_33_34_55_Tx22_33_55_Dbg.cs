/*
 * Runs interactive eARC compliance checks, each taking a sink or source tester and a cdf object
 * and returning a TestResult. The source-side checks first validate the declared test port and
 * switch the tester to it. They then reset and call Establish_Connection_to_eARC_TX_Procedure, and
 * judge the DUT from captured common-mode messages or from the operator's answers. The sink-side
 * checks reset, optionally have the DUT send audio over HDMI, then call
 * Establish_Connection_to_eARC_RX_Procedure. Capture-based checks walk messages, their DDC
 * transactions and each transaction's packets in order, and CheckHeartBeatContinued serves two of
 * them to look for a heartbeat after a given message. Several checks keep a connection-stage
 * result and a check result apart, and report FAILED if either failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eARCBasic.Interfaces;
using System.Threading;

namespace eARCBasic.Test_Cases {
	partial class TC {



        /// <summary>
        /// Sink-side 8-channel LPCM check. It needs a declared fastest 8-channel rate, takes the
        /// sample frequency and the maximum channel allocation from the cdf, brings the link up
        /// with the tester as TX and leaves the verdict to the operator.
        /// </summary>
        public static TestResult rx_HF_5_2_34(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-34 ...");
            // A zero value means no fastest 8-channel rate was declared, so no sample frequency
            // can be chosen, and the test fails before the tester is touched.
            if (cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 0)
            {
                tester.Log("Error : CDF_EARC_FASTEST_LPCM_8_CHANNEL is \"0\".");
                return TestResult.FAILED;
            }

            tester.Reset();

            // Both values come from the cdf, and they are used only when the DUT itself is asked
            // to send audio in external audio mode.
            AudioSF audioSFToSnd = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm);
            AudioCA audioCAToSnd = CdfParseHelper.GetCdfMaxCA(ref cdf);

            ConnectionTimingConfigsTx configs = new ConnectionTimingConfigsTx();
            // These flags go straight to the connection procedure; audio_mode_spdif is false here,
            // whereas the 2-channel sink test sets it to true.
            configs.audio_check_only = true;
            configs.snoop_common_msgs = cdf.Snoop_Common_Message;
            configs.audio_mode_spdif = false;
            // In external audio mode the audio enters over HDMI, so the DUT is told to start
            // sending before the link is established; otherwise the FPGA I2S path is selected and
            // no DUT operation is requested.
            if (cdf.External_Audio_Mode)
            {
                configs.audioPath = StreamAudPath.HDMI;

                // A failure to start the DUT audio yields INCONCLUSIVE rather than FAILED, because
                // no eARC connection has been attempted yet at this point.
                if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo8, AudioCodingType.LPCM, audioSFToSnd, AudioBW.BW_16B
                    , audioCAToSnd, "", "", "", "", ""))
                    return TestResult.INCONCLUSIVE;
            }
            else
                configs.audioPath = StreamAudPath.FPGA_I2S;

            // Establish eARC connection as TX
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(configs, false))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                return TestResult.FAILED;
            }
         
            // The pass or fail verdict rests only on the operator's answer; a No fails the test
            // with no further checks.
            if (!tester.AskUserDecision("Please confirm DUT receives the Audio on all channels correctly."))
            {
                tester.Log("Error : DUT does not receive the Audio on all channels correctly.");
                return TestResult.FAILED;
            }
            tester.Log("DUT receives the Audio on all channels correctly.");

            return TestResult.PASSED;
        }


        /// <summary>
        /// Source-side 2-channel LPCM packetization check. It runs one connect, send and listen
        /// iteration for each distinct 2-channel sample frequency found in the cdf, and the
        /// operator judges the audio each time.
        /// </summary>
        public static TestResult tx_HF_5_1_33(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-33 ...");

            // NOTE : Ask DUT to send Audio on the cdf port, or calculated port value.
            //        The last way DUT tx eARC Audio coding can be checked is through User side validation, though.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            // Port switching is bracketed by stopSalzburg(true) and stopSalzburg(false) with a 200
            // ms pause in between; tx_HF_5_1_22 and tx_HF_5_1_55 repeat the same sequence.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            // Only the low byte of the declared port number is kept, e.g. 0x102 becomes 0x02.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);

            // The skip checks run after the port switch, so the tester is already on the test port
            // even when the test ends as SKIPPED.
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test");
                return TestResult.SKIPPED;
            }

            // The test is skipped only when all three 2-channel multichannel flags are false and
            // the fastest 8-channel rate is 0; any one of these four being set is enough to
            // proceed.
            if (!cdf.CDF_EARC_MULTI_CHANNEL_2CH_32 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_48 && 0 == cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL)
            {
                tester.Log("CDF_EARC_MULTI_CHANNEL_2CH_32, CDF_EARC_MULTI_CHANNEL_2CH_44_1, and CDF_EARC_MULTI_CHANNEL_2CH_48 are all \"N\", and CDF_EARC_FASTEST_LPCM_8_CHANNEL is empty, SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            TestResult rslt = TestResult.PASSED;

            // as this test is marked No Forward, only test 2ch configs here.
            List<AudioSF> sfs2Chs = new List<AudioSF>();
            // The two cdf queries may return the same rate, so the LPCM one is added only when it
            // differs, and SF_NONE is never added. For example, both queries giving SF_48_0K leave
            // one entry and one iteration. If both give SF_NONE, the list is empty and the method
            // returns PASSED without any connection.
            AudioSF fastest2chBasic = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Basic);
            if(AudioSF.SF_NONE != fastest2chBasic)
                sfs2Chs.Add(fastest2chBasic);
            AudioSF fastest2chLpcm = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm);
            if (fastest2chLpcm!= fastest2chBasic && AudioSF.SF_NONE != fastest2chLpcm)
                sfs2Chs.Add(fastest2chLpcm);

            foreach (AudioSF sf in sfs2Chs)
            {
                tester.Log(" == Running iteration ...");

                // A fresh RX config is built and the link is established again for every sample
                // frequency, so each rate is tried on a new connection.
                ConnectionTimingConfigsRx configs = new ConnectionTimingConfigsRx();
                configs.audio_check_only = true;
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(configs, false, port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    rslt = TestResult.FAILED;
                    return rslt;
                }

                // Here the second argument is true, and the cdf procedure names and their texts
                // are passed along with the requested 2-channel LPCM format at this rate. A
                // failure returns INCONCLUSIVE at once and abandons the remaining rates.
                if (!OperateDUTSendAudio(tester, true, AudioLayout.Lo8, AudioCodingType.LPCM, sf, AudioBW.BW_16B, AudioCA.CA_2_0_CH
                    , "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC
                    , "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC", cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC
                    , ""))
                {
                    rslt = TestResult.INCONCLUSIVE;
                    return rslt;
                }

                // A No answer marks FAILED, but the loop goes on, so every remaining rate is still
                // played and judged; only connection or audio-start failures end the loop early.
                if (!tester.AskUserDecision("Check audio for Packetization errors :\n" +
                        "Audio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n" +
                        "( Press Yes for good audio and No for bad one. )"))
                {
                    tester.Log("Error : Audio Data Packetization errors are detected.");

                    rslt = TestResult.FAILED;
                }
                else
                {
                    tester.Log("No Audio Data Packetization error is detected.");
                }
            }

            return rslt;
        }


        /// <summary>
        /// Source-side NACK handling check. After connecting, it forces one NACK per test
        /// parameter. It then checks from the capture that the DUT resent the same packet,
        /// completed the transaction and kept sending heartbeats afterwards.
        /// </summary>
        public static TestResult tx_HF_5_1_22(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-22 ...");

            // NOTE : Ask DUT to send Audio on the cdf port, or calculated port value.
            //        The last way DUT tx eARC Audio coding can be checked is through User side validation, though.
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

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            TestResult rslt = TestResult.PASSED;

            // start Arc by DUT
            ConnectionTimingConfigsRx configs = new ConnectionTimingConfigsRx();
            // A failed connection only records FAILED in rslt; the NACK iterations still run, and
            // the final return reports FAILED either way.
            if(!tester.Establish_Connection_to_eARC_TX_Procedure(configs, false, port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                rslt = TestResult.FAILED;
            }

            // Each entry's first value is cast to PacketType and passed, with the second value, to
            // SetRuntimeNACKOnce; the text is only logged.
            TestParam[] testParams = new TestParam[] {
                new TestParam (0, DDC_CMD.CONT, "Busy device. DUT should retry <CONT>"),
                new TestParam (0x01, 0, "Busy device. DUT should resend the Data"),
            };
            TestResult chkRslt = TestResult.PASSED;
            foreach(TestParam tp in testParams)
            {
                tester.Log("---> running iteration : \"{0}\"", tp.description);

                // The capture is restarted before the NACK is set up, so the scan below sees only
                // traffic from this iteration; found is reset per iteration for the same reason.
                tester.RestartCapture();
                tester.SetRuntimeNACKOnce((PacketType)tp.param0, tp.param1);
                Thread.Sleep(SpecValues.THeartBeat.Maximum * 3); // complete 2 heart beat period to realize DUT disrespect
                // 1. check packet sent by DUT 
                bool found = false; // whether found a nack packet subjected that DUT has responsed to
                // The scan walks messages, then their DDC transactions, then each transaction's
                // packets, looking for a command packet from the RX side whose payload is NACK.
                List<CommonMessage> messages = tester.GetCaptureMessages();
                for(int iMsg = 0; iMsg < messages.Count; ++iMsg)
                {
                    CommonMessage msg = messages[iMsg];
                    for(int iPac = 0; iPac < msg.Packets.Count; ++iPac)
                    {
                        DDCTransaction ddc = msg.Packets[iPac];
                        for(int iDat = 0; iDat < ddc.Data.Count; ++iDat)
                        {
                            DDCPacket dpac = ddc.Data[iDat];

                            if(PacketType.PT_CMD == dpac.Type && DDC_CMD.NACK == dpac.Payload && PacketFrom.PF_RX == dpac.From) // <NACK>
                            {
                                found = true; // yep, nack is found

                                // The NACK needs the refused packet before it and the resend after
                                // it, both in the same transaction. For example, data [0x01, NACK,
                                // 0x01] passes, [0x01, NACK] fails for lack of a resend, and a
                                // NACK at index 0 leaves nothing to compare, so the result is
                                // INCONCLUSIVE.
                                if (iDat == 0)
                                {
                                    tester.Log("TE Error : no previous data found in decode packets");
                                    return TestResult.INCONCLUSIVE;
                                }
                                if (iDat + 1 >= ddc.Data.Count)
                                {
                                    tester.Log("Error : DUT does not resend the Test Packet which resulted in the <NACK>");
                                    chkRslt = TestResult.FAILED;
                                }
                                else
                                {
                                    DDCPacket prevDPac = ddc.Data[iDat - 1];
                                    DDCPacket nextDPac = ddc.Data[iDat + 1];
                                    // The resend must match the refused packet in both type and
                                    // payload; on a mismatch the packet loop for this transaction
                                    // stops after recording FAILED.
                                    if (prevDPac.Type != nextDPac.Type || prevDPac.Payload != nextDPac.Payload)
                                    {
                                        tester.Log("Error : DUT resends different Packet which resulted in the <NACK>");
                                        chkRslt = TestResult.FAILED;
                                        break;
                                    }
                                    else
                                    {
                                        tester.Log("DUT resends same Packet = 0x{0:X2} which resulted in the <NACK>", nextDPac.Payload);
                                    }
                                }
                                // Completion is checked on the transaction that holds the NACK,
                                // whether or not the resend matched.
                                if (!ddc.Completed)
                                {
                                    tester.Log("Error : DUT does not complete the command after resending after the <NACK>");
                                    chkRslt = TestResult.FAILED;
                                }
                                else
                                {
                                    tester.Log("DUT completes the command after resending after the <NACK>");
                                }

                            }
                        }
                    }
                    // Once a message has held the NACK, the heartbeat check runs from that
                    // message's index and the message loop ends, so no later messages are searched
                    // for further NACKs.
                    if (found) // need eARC heart beat continued
                    {
                        // 2. check heart beat is continued by DUT
                        TestResult result = TC.CheckHeartBeatContinued(tester, iMsg, ref messages);
                        if (TestResult.PASSED == result)
                            break;
                        else
                        {
                            // CheckHeartBeatContinued returns only PASSED or FAILED, so chkRslt
                            // holds one of those two values.
                            chkRslt = result;
                            break;
                        }
                    }
                }
                // If an iteration captured no NACK, the whole test ends as INCONCLUSIVE, and any
                // remaining parameters are not run.
                if (!found)
                {
                    tester.Log("Error : failed to trigger Nack packet.");
                    return TestResult.INCONCLUSIVE;
                }
            }

            // A failed capture check wins; otherwise rslt is returned, which is FAILED only when
            // the connection failed.
            if (chkRslt == TestResult.FAILED)
                return TestResult.FAILED;
            else
                return rslt;
        }
        /// <summary>
        /// Looks for a heartbeat message strictly after index iMsg. It fails when iMsg is the last
        /// index or beyond, which includes an empty list, or when no later message has type
        /// MT_HEART_BEAT. For example, with 5 messages and iMsg 2, only indices 3 and 4 are
        /// searched. The list is only read.
        /// </summary>
        static TestResult CheckHeartBeatContinued(ITester tester, int iMsg, ref List<CommonMessage> messages)
        {
            TestResult rslt = TestResult.PASSED;

            if (iMsg + 1 >= messages.Count)
            {
                tester.Log("Error : DUT does not continue normal Heartbeat activity");
                rslt = TestResult.FAILED;
            }
            else
            {
                bool found = false;
                for(int jMsg = iMsg + 1; jMsg < messages.Count; ++jMsg)
                {
                    CommonMessage msg = messages[jMsg];
                    if (MessageType.MT_HEART_BEAT == msg.Type)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    tester.Log("Error : DUT does not continue normal Heartbeat activity in messages afterward.");
                    rslt = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT continues normal Heartbeat activity in messages afterward.");
                }
            }

            return rslt;
        }


		/// <summary>
		/// Sink-side check that the DUT rejects an unexpected device ID. With the tester as TX, it
		/// issues a DDC read to the parameter's ID and expects a NACK right after that ID in a
		/// captured READ transaction.
		/// </summary>
		public static TestResult rx_HF_5_2_23(ISinkTester tester, ICdf cdf)
		{
			tester.Log("running test HF 5-2-23 ...");

			tester.Reset();
			TestResult rslt = TestResult.PASSED;

            // constrains
            ConnectionTimingConfigsTx configs = new ConnectionTimingConfigsTx();
            // For example, a declared test period of 5 becomes 5000 before it is handed to the
            // connection procedure.
            configs.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;  // s to ms
			// Establish eARC connection as TX
			if (!tester.Establish_Connection_to_eARC_RX_Procedure(configs, false))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
				rslt = TestResult.FAILED;
			}
	
			TestParam[] testParams = new TestParam[] {
				new TestParam (0x20, 0, "Unexpected Common Mode Device ID - 0x20"),
			};
			bool found = false;
            TestResult chkRslt = TestResult.PASSED;
			foreach (TestParam tp in testParams)
			{
				tester.Log("---> running iteration : \"{0}\"", tp.description);

				tester.RestartCapture();
				byte report;
				// The parameter values are narrowed to bytes for the read request; the verdict
				// comes from the capture scanned below.
				tester.ReadDDCPackets((byte)tp.param0, (byte)tp.param1, out report);
				Thread.Sleep(SpecValues.THeartBeat.Maximum * 2); // complete min HeartBeat Period to realize DUT disrespect
				// 1. check packet sent by DUT 
				List<CommonMessage> messages = tester.GetCaptureMessages();
				for (int iMsg = 0; iMsg < messages.Count; ++iMsg)
				{
					CommonMessage msg = messages[iMsg];
					for (int iPac = 0; iPac < msg.Packets.Count; ++iPac)
					{
						DDCTransaction ddc = msg.Packets[iPac];
						// Only READ transactions are examined, and the test packet is recognised
						// as a TX-side data packet whose payload equals the device ID.
						if (DDC_CMD.READ == ddc.Command)
						{
							for (int iDat = 0; iDat < ddc.Data.Count; ++iDat)
							{
								DDCPacket dpac = ddc.Data[iDat];
								if (PacketFrom.PF_TX == dpac.From && PacketType.PT_DATA == dpac.Type && tp.param0 == dpac.Payload)
								{
									found = true; // yep, the test packet is found
									// The packet after the ID must be a NACK command. Any other
									// packet fails and its payload is logged; no following packet
									// at all counts as a timeout and also fails.
									if (iDat + 1 < ddc.Data.Count)
									{
										DDCPacket nackDPac = ddc.Data[iDat + 1];
										if (PacketType.PT_CMD != nackDPac.Type || DDC_CMD.NACK != nackDPac.Payload)  // <NACK> 
										{
											tester.Log("Error : the DUT does not respond with <NACK> (but 0x{0:x2}) to the bad Device ID.", nackDPac.Payload);
                                            chkRslt = TestResult.FAILED;
										}
										else
										{
											tester.Log("DUT responds with <NACK> to the bad Device ID.");
										}
									}
									else
									{
                                        tester.Log("Error : the DUT does not respond with <NACK> (but timeout) to the bad Device ID.");
								        chkRslt = TestResult.FAILED;
									}
								}
							}
						}
						if (found)
							break;
					}
				}
			}

			// When the test packet was never seen, the result is INCONCLUSIVE, taking precedence
			// over both the connection result and the check result.
			if (!found)
			{
				tester.Log("Error : test packet not found in capture.");
				return TestResult.INCONCLUSIVE;
			}


			if (chkRslt == TestResult.FAILED)
				return TestResult.FAILED;
			else
				return rslt;
		}


		/// <summary>
		/// Source-side heartbeat-failure check. It connects with timeout_1st_hb_write set, waits
		/// through a capture window, then requires a heartbeat among the captured messages after
		/// the first one.
		/// </summary>
		public static TestResult tx_HF_5_1_55(ISourceTester tester, ICdf cdf)
		{
			tester.Log("running test HF 5-1-55 ...");

            /// Ask DUT to send Audio on cdf port, or calc port value: DUT tx eARC audio coding will be checked by User validation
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

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            TestResult rslt = TestResult.PASSED;

            TestParam[] testParams = new TestParam[] {
                new TestParam (0x02, 0, "HeartBeat Failure - <Write>"),
            };
            foreach (TestParam tp in testParams)
            {
                tester.Log("---> running iteration : \"{0}\"", tp.description);

                ConnectionTimingConfigsRx configs = new ConnectionTimingConfigsRx();
                // This flag is the only setting that differs from a default RX connection config
                // here.
                configs.timeout_1st_hb_write = true;
                if (!tester.Establish_Connection_to_eARC_TX_Procedure(configs, false, port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    rslt = TestResult.FAILED;
                }

                tester.RestartCapture();
                Thread.Sleep(SpecValues.THeartBeat.Maximum * 3); // complete 2 heart beat period to realize DUT disables eARC audio transmission

                List<CommonMessage> messages = tester.GetCaptureMessages();
                // Index 0 makes CheckHeartBeatContinued search from the second captured message
                // on, so fewer than two messages counts as a failure. A non-passing check replaces
                // rslt, while a passing one leaves any earlier connection failure in place.
                TestResult chkRslt = CheckHeartBeatContinued(tester, 0, ref messages);
                if(TestResult.PASSED != chkRslt)
                    rslt = chkRslt;
            }
            

            return rslt;
		}


		/// <summary>
		/// Sink-side connection-timing check with COMMA patterns left unanswered. It reads the last
		/// common-mode timings and compares the connection start time, the COMMA burst count and
		/// the timeout with the spec limits.
		/// </summary>
		public static TestResult rx_HF_5_2_22(ISinkTester tester, ICdf cdf)
		{
			tester.Log("running test HF 5-2-22 ...");

			tester.Reset();
			TestResult rslt = TestResult.PASSED;

			// constrains
			ConnectionTimingConfigsTx configs = new ConnectionTimingConfigsTx();
            configs.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;  // s to ms
            configs.not_resp_comma = true;	// DUT will not respond to COMMA patterns, i.e. will not establish eARC connection
			// Establish eARC connection as TX
			if (!tester.Establish_Connection_to_eARC_RX_Procedure(configs, false))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
				rslt = TestResult.FAILED;
			}

            // check constrains
            TestResult chkRslt = TestResult.PASSED;
            //   timing settings.
            CommonModeTimings timing = tester.GetLastCommonTimings();
            // The raw Trx_conn_start is divided by one million so it can be compared with the
            // millisecond limits, e.g. 150000000 gives 150.0. Both bounds are inclusive, so a
            // value equal to the minimum or the maximum passes.
            float Trx_conn_start_ms = timing.Trx_conn_start / 1000000.0f;
            if (Trx_conn_start_ms < SpecValues.Trx_conn_start.Minimum || Trx_conn_start_ms > SpecValues.Trx_conn_start.Maximum)
            {
                tester.Log("Error : Trx_conn_start = {0}, not in range [{1}, {2}] ms", Trx_conn_start_ms, SpecValues.Trx_conn_start.Minimum, SpecValues.Trx_conn_start.Maximum);
                chkRslt = TestResult.FAILED;
            }
            else
            {
                tester.Log("Trx_conn_start = {0}, in range [{1}, {2}] ms", Trx_conn_start_ms, SpecValues.Trx_conn_start.Minimum, SpecValues.Trx_conn_start.Maximum);
            }

            // When the timings flag the first COMMA as ignored, one is subtracted before the range
            // check; e.g. a raw count of 12 with the flag set is judged as 11, and the minimum and
            // maximum are then checked separately.
            int Ttx_conn_comma_count = timing.first_comma_ignore ? timing.Ttx_conn_comma_count - 1 : timing.Ttx_conn_comma_count;
                //   timing settings. min
            if (Ttx_conn_comma_count < SpecValues.Ttx_conn_comma_count.Minimum)
            {
                tester.Log("Error :  DUT sends out fewer than NeARC_RX_CONN_COMMA_COUNT{{min}}({0}) valid COMMA bursts, measured count = {1}.", SpecValues.Ttx_conn_comma_count.Minimum, Ttx_conn_comma_count);
                chkRslt = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT sends out more than NeARC_RX_CONN_COMMA_COUNT{{min}}({0}) valid COMMA bursts, measured count = {1}.", SpecValues.Ttx_conn_comma_count.Minimum, Ttx_conn_comma_count);
            }
            //   timing settings. max
            if (Ttx_conn_comma_count > SpecValues.Ttx_conn_comma_count.Maximum)
            {
                tester.Log("Error :  DUT sends out more than NeARC_RX_CONN_COMMA_COUNT{{max}}({0}) valid COMMA bursts, measured count = {1}.", SpecValues.Ttx_conn_comma_count.Maximum, Ttx_conn_comma_count);
                chkRslt = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT sends out less than NeARC_RX_CONN_COMMA_COUNT{{max}}({0}) valid COMMA bursts, measured count = {1}.", SpecValues.Ttx_conn_comma_count.Maximum, Ttx_conn_comma_count);
            }

            //   timing settings.
            float Trx_timeout_ms = timing.Trx_timeout / 1000000.0f;
            // Trx_timeout is scaled the same way as Trx_conn_start, and only an upper bound
            // applies, so a value equal to the maximum passes.
            if (Trx_timeout_ms > SpecValues.Trx_timeout.Maximum)
            {
                tester.Log("Error : Trx_timeout = {0} ms, is more than TeARC_RX_TIMEOUT{{max}} ({1})", Trx_timeout_ms, SpecValues.Trx_timeout.Maximum);
                chkRslt = TestResult.FAILED;
            }
            else
            {
                tester.Log("Trx_timeout = {0} ms, is less than TeARC_RX_TIMEOUT{{max}} ({1})", Trx_timeout_ms, SpecValues.Trx_timeout.Maximum);
            }

            // A failed connection or any failed timing check yields FAILED; otherwise the test
            // passes.
            if (rslt == TestResult.FAILED)
                return TestResult.FAILED;
            else
                return chkRslt;
		}
     
        
        /// <summary>
        /// Operator-driven debug routine. It offers an optional hot-plug common-mode capture with
        /// an optional 5-1-36 check, then an optional audio capture. It returns WARNING when
        /// channel-status bits mismatched and nothing else lowered the result.
        /// </summary>
        public static TestResult tx_HF_5_dbg(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-dbg tx ...");

            bool csMismatchWarn = false;
            TestResult rslt = TestResult.PASSED;
            // HP-capture && ChangeTiming
            if (tester.AskUserDecision("Want to capture common mode data ? ")) 
            {
                const bool TiUnit_Ms = false;
                tester.Log("running Hot-Plug capture ...");
                tester.Reset();
                // The capture is restarted between the unplug and plug-in prompts, so the
                // common-mode activity from plugging in falls inside it.
                tester.AskUserOperation("Please Unplug DUT's eARC cable here.");
                tester.RestartNormalCapture();
                tester.AskUserOperation("Please Plug in DUT's eARC cable to capture Common mode activities.");
                tester.GetLastCommonTimings(TiUnit_Ms);
                tester.Log("Hot-Plug capture Done.");

                if (tester.AskUserDecision("Want to check for 5-1-36 result ? "))
                {
                    tester.Log("checking for HFR5-1-36 result ...");
                    // Exceptions from the check are logged and swallowed; rslt then keeps its
                    // earlier PASSED value.
                    try
                    {
                        rslt = TC.tx_HF_CapChng_Check(tester, false, false);
                    }
                    catch (Exception ex)
                    {
                        tester.Log(ex.Message);
                    }
                }
            }

            // - capture Audio
            if (tester.AskUserDecision("Want to do an Audio capture ? "))
            {
                bool bSmall = tester.AskUserDecision("Want a small check?");
                bool reverseClock = tester.AskUserDecision("Want to reverse Audio capture clock ? ");
                // The clock direction is applied before either kind of capture is taken; a Yes to
                // the small check selects GetSmallAudioResults instead of GetAudioResults.
                tester.RevertClockWiseForCapture(reverseClock);
                try
                {
                    AudioResults results;
                    if (bSmall)
                    {
                        results = tester.GetSmallAudioResults();
                    }
                    else
                    {
                        results = tester.GetAudioResults();
                    }
                    // Only the csMismatchWarn flag of the results feeds the return value; the
                    // printed CS bits are for the operator.
                    if (results.csMismatchWarn)
                    {
                        csMismatchWarn = true;
                    }
                    tester.PrintAudioCsBits(results);
                    tester.Log("Audio capture is saved!");
                }
                catch (Exception ex)
                {
                    tester.Log(ex.Message);
                }
            }

            // WARNING only replaces PASSED; e.g. a failed 5-1-36 check together with a CS mismatch
            // still returns FAILED.
            if (csMismatchWarn && rslt == TestResult.PASSED)
            {
                return TestResult.WARNING;
            }
            else
            {
                return rslt;
            }
        }


		/// <summary>
		/// Sink-side 32-channel layout check; it is skipped when the cdf's speaker location data
		/// block is empty.
		/// </summary>
		public static TestResult rx_HF_5_2_55(ISinkTester tester, ICdf cdf)
		{
			tester.Log("running test HF 5-2-55 ...");
			if (cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count == 0)
			{
				tester.Log("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK is EMPTY, SKIP this test.");
				return TestResult.SKIPPED;
			}

			tester.Reset();
			// prepare for test
			ConnectionTimingConfigsTx configs = new ConnectionTimingConfigsTx();
			configs.audio_check_only = true;
			configs.snoop_common_msgs = cdf.Snoop_Common_Message;
			configs.audio_mode_spdif = false;
			AudioCA audioCAToSnd = AudioCA.CA_2_0_CH;
			// The 32-channel CA list string from the cdf travels as the last argument to
			// OperateDUTSendAudio, alongside the fixed SF_48_0K rate and CA_2_0_CH allocation.
			string caList = CdfParseHelper.GetCdfCA32ListString(ref cdf);
			AudioSF audioSFToSnd = AudioSF.SF_48_0K;
			if (cdf.External_Audio_Mode)
			{
				configs.audioPath = StreamAudPath.HDMI;

				if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo32, AudioCodingType.LPCM, audioSFToSnd, AudioBW.BW_16B
					, audioCAToSnd, "", "", "", "", caList))
					return TestResult.INCONCLUSIVE;

				throw new Exception("need FW support 32 channel first!");
			}
			else
			{
				configs.audioPath = StreamAudPath.FPGA_I2S;
				throw new Exception("not supported!");
			}
		}


		/// <summary>
		/// Sink-side 2-channel LPCM check in two stages judged by the operator. The first stage
		/// uses the initial channel-status bits, and the second follows UpdateTxCsBitForMulti2ch; a
		/// No at either stage fails the test.
		/// </summary>
		public static TestResult rx_HF_5_2_33(ISinkTester tester, ICdf cdf)
		{
			tester.Log("running test HF 5-2-33 ...");
			// A zero fastest 2-channel rate leaves no sample frequency to send, so the test fails
			// before the tester is reset.
			if (cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 0)
			{
				tester.Log("Error : CDF_EARC_FASTEST_LPCM_2_CHANNEL is \"0\".");
				return TestResult.FAILED;
			}

			tester.Reset();

			AudioSF audioSFToSnd = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm);
			
			ConnectionTimingConfigsTx configs = new ConnectionTimingConfigsTx();
			configs.audio_check_only = true;
			configs.snoop_common_msgs = cdf.Snoop_Common_Message;
			// The S/PDIF audio mode is selected here, unlike the 8-channel sink test, which turns
			// it off.
			configs.audio_mode_spdif = true;
			if (cdf.External_Audio_Mode)
			{
				configs.audioPath = StreamAudPath.HDMI;

				if (!OperateDUTSendAudio(tester, false, AudioLayout.Lo8, AudioCodingType.LPCM, audioSFToSnd, AudioBW.BW_16B
					, AudioCA.CA_2_0_CH, "", "", "", "", ""))
					return TestResult.INCONCLUSIVE;
			}
			else
				configs.audioPath = StreamAudPath.FPGA_I2S;
			// Establish eARC connection as TX
			if (!tester.Establish_Connection_to_eARC_RX_Procedure(configs, false))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
				return TestResult.FAILED;
			}

			// User validate for normal LPCM
			if (!tester.AskUserDecision("Please confirm DUT receives the Audio on both channels correctly."))
			{
				tester.Log("Error : DUT does not receive the Audio on both channels correctly.");
				return TestResult.FAILED;
			}
			tester.Log("DUT receives the Audio on both channels correctly.");


			// User validate for LPMC Multi 2ch
			tester.Log("Applying CS bits value ... for {0}", "Multichannel-2ch");
			// The link is not established again between the stages; only the transmitted CS bits
			// change before the second question.
			tester.UpdateTxCsBitForMulti2ch();
			if (!tester.AskUserDecision("Please confirm DUT receives the Audio on both channels correctly with new CS bits."))
			{
				tester.Log("Error : DUT does not receive the Audio on both channels correctly for selected CS bits.");
				return TestResult.FAILED;
			}
			tester.Log("DUT receives the Audio on both channels correctly for selected CS bits.");
			return TestResult.PASSED;
		}

	}
}
