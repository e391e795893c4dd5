/*
 * Checks eARC DUT behaviour by driving a test tester, reading back its list of captured messages
 * and comparing message order and timestamps against timing limits. The two change checkers locate
 * key message indexes once via GetCapLatResults, then measure nanosecond timestamp gaps converted
 * to milliseconds. The four HF procedures configure the tester, establish a connection, provoke a
 * condition (a timeout response, a partial command, slowed heartbeats or multichannel audio) and
 * then scan the capture. Results start as PASSED and are lowered to FAILED, INCONCLUSIVE when the
 * stimulus cannot be found, or SKIPPED when the CDF rules the feature out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;

using eARCBasic;
using eARCBasic.Test_Cases;
using eARCBasic.Interfaces;

namespace eARCBasic.Test_Cases
{
	partial class TC
	{
		/// <summary>
		/// Validates a CAP_CHNG round trip from a single capture. TE-side edges that cannot be
		/// found throw, because there is no reference time to measure from. DUT-side misses only
		/// set res to FAILED, so every later check still runs and is logged. The checkHpd flag adds
		/// HPD checks at the end, and preWriteValueFlag is passed unchanged to GetCapLatResults.
		/// </summary>
		public static TestResult tx_HF_CapChng_Check(ISourceTester tester, bool checkHpd, bool preWriteValueFlag)
		{
			TestResult res = TestResult.PASSED;
			// Every index in rs refers to positions in this list, so the timestamps below must
			// come from the same list.
			List<CommonMessage> cms = tester.GetCaptureMessages();
			tester.Log("messag count = {0}", cms.Count);

			//
			// search for key message indexes
			//
			string keyMessages = "";
			// Each index in rs is -1 when its message was not found. The list is passed by ref, so
			// the timestamps below are read from whatever list the call leaves in cms.
			CapLatResults rs = GetCapLatResults(ref cms, ref keyMessages, preWriteValueFlag);

			// check for invalid results
			if (rs.Cap0to1_Hb_Index == -1)
			{
				// This aborts with an exception instead of returning a DUT failure, so the caller
				// sees a setup problem rather than a test verdict.
				throw new System.Exception("Error : failed to find TE messages to set CAP_CHNG = 1.");
			}
			if (rs.Cap1to0_Hb_Index == -1)
			{
				throw new System.Exception("Error : failed to find TE messages to set CAP_CHNG = 0.");
			}

			//
			// Check CAP_CHNG rising
			//
			if (rs.CapConf0to1_Msg_Index == -1)
			{
				tester.Log("Error : the DUT does not set its CAP_CHNG_CONF to \"1\".");
				res = TestResult.FAILED;
			}
			else
			{
				// The timestamps are in nanoseconds, so dividing by 1e6 gives milliseconds. For
				// example, 1,150,000,000 − 1,000,000,000 = 150,000,000 ns gives 150 ms. The
				// reference is the rising CAP_CHNG message index.
				float timeCapConf0to1 = (cms[rs.CapConf0to1_Msg_Index].TimeStamp - cms[rs.Cap0to1_Msg_Index].TimeStamp) / 1000000f; // nanosec to msec
				// The limit is inclusive, so a measured time of exactly 200.0 ms passes.
				if (timeCapConf0to1 <= 200)
				{
				    tester.Log("DUT sets its CAP_CHNG_CONF to \"1\" within 200 mSec of CAP_CHNG going to \"1\", measured time = {0} ms.", timeCapConf0to1);
				}
				else
				{
				    tester.Log("Error : the DUT sets its CAP_CHNG_CONF to \"1\" too slow, measured time = {0}.", timeCapConf0to1);
				    res = TestResult.FAILED;
				}
			}

			//
			// check if DUT reads Capability Data Structure while it has detected CAP_CHNG = 1
			// note : <RD_DB> with offset 0 is considered to read Capability Data Structure
			//
			if (rs.Edid_Msg_Index == -1)
			{
				// normal case for Capability Discovery and Control phase
				tester.Log("DUT does not read Capability Data Structure during this period.");
			}
			else if (rs.Edid_Msg_Index < rs.CapConf1to0_Msg_Index)
			{
				// A read index below the falling CAP_CHNG_CONF index means the read happened while
				// CONF was still "1".
				tester.Log("Error : DUT starts to read the Capability Data Structure while CAP_CHNG is \"1\".");
				res = TestResult.FAILED;
			}
			else
			{
				// If CapConf1to0_Msg_Index is -1, no found index is below it, so a found read
				// lands here and is logged as acceptable.
				tester.Log("DUT reads the Capability Data Structure after CAP_CHNG is \"1\".");
			}

			//
			// Check CAP_CHNG falling
			//
			if (rs.CapConf1to0_Msg_Index == -1)
			{
				// With no falling CONF there is nothing to time, so the delay measurement is
				// skipped.
				tester.Log("Error : the DUT does not set its CAP_CHNG_CONF to \"0\".");
				res = TestResult.FAILED;
			}

			else
			{
				// The same millisecond conversion as the rising edge, but measured from the
				// falling CAP_CHNG message to the falling CONF message.
				float timeCapConf1to0 = (cms[rs.CapConf1to0_Msg_Index].TimeStamp - cms[rs.Cap1to0_Msg_Index].TimeStamp) / 1000000f; // nanosec to msec
				if (timeCapConf1to0 <= 200)
				{
				    tester.Log("DUT sets its CAP_CHNG_CONF to \"0\" within 200 mSec of CAP_CHNG going to \"0\", measured time = {0} ms.", timeCapConf1to0);
				}
				else
				{
				    tester.Log("Error : the DUT sets its CAP_CHNG_CONF to \"0\" too slow, measured time = {0}.", timeCapConf1to0);
				    res = TestResult.FAILED;
				}
			}

			//
			// check if DUT starts to read Capability Data Structure within TeARC_CDS_RD_MAX sec after it has changed CAP_CHNG_CONF to 0
			// note : <RD_DB> with offset 0 is considered to read Capability Data Structure
			//
			if (rs.Edid_Msg_Index == -1)
			{
				// This uses the same Edid_Msg_Index as the first-period check. A missing read was
				// only logged there, but here it fails the test.
				tester.Log("Error : DUT does not read Capability Data Structure during this 2nd period.");
				res = TestResult.FAILED;
			}
			else if (rs.CapConf1to0_Msg_Index == -1 || rs.Edid_Msg_Index < rs.CapConf1to0_Msg_Index)
			{
				// A read cannot be placed after a CONF edge that never happened, so a missing
				// falling CONF counts as a read that came too early.
				tester.Log("Error : DUT starts to read the Capability Data Structure before it sets its CAP_CHNG_CONF to \"0\".");
				res = TestResult.FAILED;
			}
			else
			{
				tester.Log("DUT reads the Capability Data Structure after it sets its CAP_CHNG_CONF to \"0\".");
				// This is the delay from CONF going to "0" until the read, in ms. For example,
				// 300,000,000 ns gives 300 ms. The comparison below is strictly greater than, so a
				// delay equal to the maximum passes.
				float timeEdidRead = (cms[rs.Edid_Msg_Index].TimeStamp - cms[rs.CapConf1to0_Msg_Index].TimeStamp) / 1000000f; // nanosec to msec
				if (timeEdidRead > SpecValues.TeARC_CDS_RD_MAX.Maximum)
				{
					// The doubled braces are format escapes, so the log shows a literal {max}.
					tester.Log("Error : DUT starts to read the Capability Data Structure too slow after it sets its CAP_CHNG_CONF to \"0\", > TeARC_CDS_RD_MAX{{max}} ({0}), measured time = {1} ms.", 
						SpecValues.TeARC_CDS_RD_MAX.Maximum, timeEdidRead);

					res = TestResult.FAILED;
				}
				else
				{
					tester.Log("DUT starts to read the Capability Data Structure within it sets its CAP_CHNG_CONF to \"0\" to TeARC_CDS_RD_MAX{{max}} ({0}), measured time = {1} ms.", 
						SpecValues.TeARC_CDS_RD_MAX.Maximum, timeEdidRead);
				}
			}

            // Need to check if DUT signals CAP_CHNG by setting HPD to 0 instead.
            if (checkHpd)
            {
                // A value of -1 means no HPD fall was seen in the capture.
                long firstHpdFallTime = tester.GetFirstHpdFallTime();
                if (firstHpdFallTime != -1)
                {
                    tester.Log("DUT signals that its EDID has changed by setting HPD to \"0\", skip HDMI_HPD checking.");
                    // Returning here keeps the verdict from the checks above and skips every
                    // HDMI_HPD register check.
                    return res;
                }
                else
                {
                    tester.Log("DUT does not set HPD to \"0\", perform HDMI_HPD checking ...");
                }

                // Each HDMI_HPD edge is checked on its own, and each missing edge fails the test
                // separately.
                if (rs.HdmiHpd1to0_Msg_Index == -1)
                {
                    tester.Log("Error : DUT does not signal that it's EDID has been updated by setting HDMI_HPD to \"0\" in the eARC_TX_STAT register.");
                    res = TestResult.FAILED;
                }
                else {
                    tester.Log("DUT signals that it's EDID has been updated by setting HDMI_HPD to \"0\" in the eARC_TX_STAT register.");
                }

                if (rs.HdmiHpd0to1_Msg_Index == -1)
                {
                    tester.Log("Error : DUT does not set HDMI_HPD to \"1\" within CDF_EARC_TEST_PERIOD.");
                    res = TestResult.FAILED;
                }
                else {
                    tester.Log("DUT sets HDMI_HPD to \"1\" within CDF_EARC_TEST_PERIOD.");
                }

                if (rs.HdmiHpd0to1_Msg_Index != -1 && rs.HdmiHpd1to0_Msg_Index != -1)
                {
                    // The HDMI_HPD low time is measured only when both edges exist. For example,
                    // 150,000,000 ns gives 150 ms, which is compared against
                    // THDMI_HPD_LOW.Minimum. A rising index that comes before the falling one
                    // gives a negative delta, which fails.
                    long hpdTimeDelta = cms[rs.HdmiHpd0to1_Msg_Index].TimeStamp - cms[rs.HdmiHpd1to0_Msg_Index].TimeStamp;
                    float hpdTimeDeltaMs = (float)hpdTimeDelta / 1e6f; // nanosec to msec
                    if (hpdTimeDeltaMs < SpecValues.THDMI_HPD_LOW.Minimum)
                    {
                        tester.Log("Error : DUT does not leave HDMI_HPD at \"0\" for at least THDMI_HPD_LOW_MIN = {0} ms, measured time = {1} ms.", SpecValues.THDMI_HPD_LOW.Minimum, hpdTimeDeltaMs);
                        res = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("DUT leaves HDMI_HPD at \"0\" for at least THDMI_HPD_LOW_MIN = {0} ms, measured time = {1} ms.", SpecValues.THDMI_HPD_LOW.Minimum, hpdTimeDeltaMs);
                    }
                }
            }

			return res;
		}
		
		/// <summary>
		/// Runs the same kind of checks as the CAP_CHNG checker, applied to STAT_CHNG,
		/// STAT_CHNG_CONF and ERX_LATENCY reads, with no HPD part. The falling TE edge is validated
		/// only after the rising-edge results are logged. A missing ERX_LATENCY read in the second
		/// period returns FAILED at once.
		/// </summary>
		public static TestResult tx_HF_LatChng_Check(ISourceTester tester)
		{
			TestResult res = TestResult.PASSED;
			List<CommonMessage> cms = tester.GetCaptureMessages();

			//
			// search for key message indexes
			//
			string keyMessages = "";
			// Passing false here makes GetCapLatResults run with its pre-write flag cleared. The
			// keyMessages text is not read again afterwards.
			CapLatResults rs = GetCapLatResults(ref cms, ref keyMessages, false);

			// check for invalid results
			if (rs.Lat0to1_Hb_Index == -1)
			{
				throw new System.Exception("Error : failed to find TE messages to set STAT_CHNG = 1.");
			}

			//
			// Check STAT_CHNG rising
			//
			if (rs.LatConf0to1_Msg_Index == -1)
			{
				tester.Log("Error : the DUT does not set its STAT_CHNG_CONF to \"1\".");
				res = TestResult.FAILED;
			}
			else
			{
				// For example, a CONF timestamp 120,000,000 ns after the STAT_CHNG message gives
				// 120 ms, which is within the inclusive 200 ms limit.
				float timeLatConf0to1 = (cms[rs.LatConf0to1_Msg_Index].TimeStamp - cms[rs.Lat0to1_Msg_Index].TimeStamp) / 1000000f; // nanosec to msec

				if (timeLatConf0to1 <= 200)
				{
				    tester.Log("DUT sets its STAT_CHNG_CONF to \"1\" within 200 mSec of STAT_CHNG going to \"1\", measured time = {0} ms.", timeLatConf0to1);
				}
				else
				{
				    tester.Log("Error : the DUT sets its STAT_CHNG_CONF to \"1\" too slow, measured time = {0}.", timeLatConf0to1);
				    res = TestResult.FAILED;
				}
			}

			//
			// check if DUT reads ERX_LATENCY while it has detected STAT_CHNG = 1
			//
			if (rs.Erx_Msg_Index == -1)
			{
				// normal case for Capability Discovery and Control phase
				tester.Log("DUT does not read ERX_LATENCY during this period.");
			}
			else if (rs.Erx_Msg_Index < rs.LatConf0to1_Msg_Index)
			{
				// The read is compared against the rising CONF index here, whereas the CAP_CHNG
				// checker compares against the falling one.
				tester.Log("Error : DUT starts to read the ERX_LATENCY Data before it sets its STAT_CHNG_CONF to \"1\".");
				res = TestResult.FAILED;
			}
			else
			{
				// If LatConf0to1_Msg_Index is -1, no found index is below it, so a found read is
				// reported here as following CONF.
				tester.Log("DUT reads the ERX_LATENCY Data after it sets its STAT_CHNG_CONF to \"1\".");
			}

			//
			// Check STAT_CHNG falling
			//
			if (rs.Lat1to0_Hb_Index == -1)
			{
				// Because this check comes late, an exception here follows the rising-edge logs
				// that were already written.
				throw new System.Exception("Error : failed to find TE messages to set STAT_CHNG = 0.");
			}

			if (rs.LatConf1to0_Msg_Index == -1)
			{
				tester.Log("Error : the DUT does not set its STAT_CHNG_CONF to \"0\".");
				res = TestResult.FAILED;
			}
			else  
			{
				// The delay is measured from the falling STAT_CHNG message to the falling CONF
				// message, using the same inclusive 200 ms limit.
				float timeLatConf1to0 = (cms[rs.LatConf1to0_Msg_Index].TimeStamp - cms[rs.Lat1to0_Msg_Index].TimeStamp) / 1000000f; // nanosec to msec
				if (timeLatConf1to0 <= 200)
				{
				    tester.Log("DUT sets its STAT_CHNG_CONF to \"0\" within 200 mSec of STAT_CHNG going to \"0\", measured time = {0} ms.", timeLatConf1to0);
				}
				else
				{
				    tester.Log("Error : the DUT sets its STAT_CHNG_CONF to \"0\" too slow, measured time = {0}.", timeLatConf1to0);
				    res = TestResult.FAILED;
				}
			}

			//
			// check if DUT starts to read ERX_LATENCY after it has changed STAT_CHNG_CONF to 0
			//
			if (rs.Erx_Msg_Index == -1)
			{
				tester.Log("Error DUT does not read ERX_LATENCY during this 2nd period.");
				// This is the last check, so returning FAILED here gives the same verdict as
				// setting res would.
				return TestResult.FAILED;
			}
			else if (rs.Erx_Msg_Index < rs.LatConf1to0_Msg_Index)
			{
				tester.Log("Error : DUT starts to read the ERX_LATENCY Data before it sets its STAT_CHNG_CONF to \"0\".");
				res = TestResult.FAILED;
			}
			else
			{
				// When LatConf1to0_Msg_Index is -1, any found read reaches this branch, because no
				// index is below -1.
				tester.Log("DUT reads the ERX_LATENCY Data after it sets its STAT_CHNG_CONF to \"0\".");
			}

			return res;
		}
		
		// HF 5-1-24
		// tester sends orphan data packet to see that the RX sends <ACK>
		public static TestResult tx_HF_5_1_24(ISourceTester tester, ICdf cdf)
		{
			// For each of six orphan-packet cases, this arms a one-shot timeout response, waits,
			// finds the first RX timeout transaction, and checks both that the DUT sends nothing
			// after the timeout packet and that heartbeats continue.
			tester.Log("running test HF 5-1-24 ...");

			// A port number of 0 is rejected before any tester state is changed.
			if (cdf.CDF_EARC_TEST_PORT_NO == 0)
			{
				tester.Log("Error : Invalid test port");
				return TestResult.FAILED;
			}
			// The port is switched between the stop and restart calls, with a 200 ms pause after
			// stopping.
			tester.stopSalzburg(true);
			System.Threading.Thread.Sleep(200);
			// Only the low 8 bits are kept; for example, 0x102 becomes port 2.
			byte testPortNo = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
			tester.setPort(testPortNo);
			tester.stopSalzburg(false);
			tester.Reset();
			tester.ConfigureCapabilities(0x07, 0);

			//
			// Establish eARC RX/TX connection and do capability discovery and control
			//
			TestResult res = TestResult.PASSED;
			ConnectionTimingConfigsRx connTimingCfgRx = new ConnectionTimingConfigsRx();
			// A connection failure does not stop the loop. It is kept in res and overrides the
			// iteration results at the end.
			if (!tester.Establish_Connection_to_eARC_TX_Procedure(connTimingCfgRx, false, testPortNo))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
				res = TestResult.FAILED;
			}

			//
			// Run test multiple times for each type of orphan packets
			//
			TestParam[] tps = new TestParam[] {
				new TestParam ( param0:1, param1:0, description:"Timeout - <Read> opcode" ), // <Read> opcode
				new TestParam ( param0:1, param1:1, description:"Timeout - <Read> device ID" ), // <Read> device ID
				new TestParam ( param0:1, param1:2, description:"Timeout - <Read> offset" ), // <Read> offset
				new TestParam ( param0:2, param1:0, description:"Timeout - <Write> opcode" ), // <Write> opcode
				new TestParam ( param0:2, param1:1, description:"Timeout - <Write> device ID" ), // <Write> device ID
				new TestParam ( param0:2, param1:2, description:"Timeout - <Write> offset" ), // <Write> offset
			};

			// This holds the most recent non-PASSED result from any iteration and is never reset
			// to PASSED.
			TestResult individualRes = TestResult.PASSED;
			foreach (TestParam tp in tps)
			{
				tester.Log("---> running iteration : \"{0}\"", tp.description);

				// clear Rx and Tx capture buffers
				tester.RestartCapture(false);

				//
				// set TE to mis-behave to trigger timeout respond
				//
				tester.SetRespondTimeoutOnce(tp.param0, tp.param1);
				// The capture is read only after three maximal heartbeat periods have passed since
				// the one-shot timeout was armed.
				System.Threading.Thread.Sleep(SpecValues.THeartBeat.Maximum * 3);
				bool bDetected = false;

				//
				// find timeout respond packet, check for following packets
				//
				List<CommonMessage> cms = tester.GetCaptureMessages();
				// Only the first message containing an RX timeout transaction is used, and within
				// it only the first such transaction.
				for (int i = 0; i < cms.Count; i++)
				{
					CommonMessage cm = cms[i];
					for (int j = 0; j < cm.Packets.Count; j++)
					{
						DDCTransaction tr = cm.Packets[j];
						if (tr.RxTimeout)
						{
							bDetected = true;
							for (int k = 0; k < tr.Data.Count; k++)
							{
								DDCPacket pk = tr.Data[k];
								if (pk.IsTimeoutPkt)
								{
									// The timeout packet must be the last packet. For example,
									// with 3 packets and the timeout at k=2, k+1 equals 3 and the
									// check passes. With the timeout at k=1, it fails.
									if (k + 1 != tr.Data.Count) 
									{
										tester.Log("Error : DUT sends more Packets to continue the command");
										individualRes = TestResult.FAILED;
									}
									else
									{
										tester.Log("DUT sends no more Packets to continue the command");
									}
									break;
								}
							}
							// This leaves the transaction loop after the first RX timeout
							// transaction, whether or not a timeout packet was found in it.
							break;
						}
					}
					if (bDetected)
					{
						// Heartbeat continuation is checked starting from the message index where
						// the timeout was found, and any non-PASSED result replaces individualRes.
						TestResult mres = CheckHeartBeatContinued(tester, i, ref cms);
						if (mres != TestResult.PASSED)
						{
							individualRes = mres;
						}
						break;
					}
				}

				if (!bDetected)
				{
					tester.Log("Error : failed to trigger timeout respond packet.");
					// One iteration that never triggers a timeout ends the whole test as
					// INCONCLUSIVE, skipping the remaining cases and discarding earlier failures.
					return TestResult.INCONCLUSIVE;
				}
			}

			// A failed connection setup outweighs any iteration result.
			if (res != TestResult.FAILED)
			{
				return individualRes;
			}
			else
			{
				return TestResult.FAILED;
			}
		}

		// HF 5-2-25
		// TX resumes transmitting HEARTBEAT after DUT stopped reading
		public static TestResult rx_HF_5_2_25(ISinkTester tester, ICdf cdf)
		{
			// Connects as a TE transmitter, slows the heartbeat to just past TLost_HeartBeat, then
			// restores it. It then looks for the first long heartbeat gap and the first COMMA
			// message after it, and checks how soon the DUT sent that COMMA.
			tester.Log("running test HF 5-2-25 ...");
			tester.Reset();

			//
			// Establish eARC RX/TX connection and do capability discovery and control
			//
			TestResult res = TestResult.PASSED;
			ConnectionTimingConfigsTx connTimingCfgTx = new ConnectionTimingConfigsTx();
			// CDF_EARC_TEST_PERIOD is in seconds while cdf_test_period is in ms, e.g. 5 s becomes
			// 5000 ms.
			connTimingCfgTx.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000; // convert s to ms
			if (!tester.Establish_Connection_to_eARC_RX_Procedure(connTimingCfgTx, false))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
				res = TestResult.FAILED;
			}

			//
			// Disconnect RX and wait till DUT notices that it's reading is stopped
			//
			System.Threading.Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);
			tester.RestartCapture(false);
			Thread.Sleep(100);

			TxBitTiming testBitTiming = new TxBitTiming();
			// For example, a TLost_HeartBeat maximum of 50 gives 52.5, which truncates to 52.
			testBitTiming.THeartBeat = (int)(SpecValues.TLost_HeartBeat.Maximum * 1.05);
			tester.SetRuntimeBitTiming(testBitTiming);
			// The slow heartbeat is held for twice the sum of the lost-heartbeat and
			// connection-start maxima, and then the typical period is restored.
			Thread.Sleep(2 * (SpecValues.TLost_HeartBeat.Maximum + SpecValues.Trx_conn_start.Maximum));
			testBitTiming.THeartBeat = SpecValues.THeartBeat.Typical;
			tester.SetRuntimeBitTiming(testBitTiming);

			//
			// find long-term heart-beat packets for determining the duration
			//
			long cntPrev = -1;
			long cntLater = -1;
			List<CommonMessage> cms = tester.GetCaptureMessages();
			// Starting at index 1, consecutive messages are compared. The first gap over twice the
			// typical heartbeat sets cntPrev to the heartbeat's timestamp, taking the later
			// message if it is a heartbeat and otherwise the earlier one.
			for (int i = 1; i < cms.Count; i++)
			{
				CommonMessage cmPrev = cms[i - 1];
				CommonMessage cm = cms[i];
				float iDiff = (cm.TimeStamp - cmPrev.TimeStamp) / 1000000f; // nanosec to msec
				if (cntPrev == -1 && iDiff > (SpecValues.THeartBeat.Typical * 2))
				{
					if (cm.Type == MessageType.MT_HEART_BEAT)
					{
						cntPrev = cm.TimeStamp;
					}
					else if (cmPrev.Type == MessageType.MT_HEART_BEAT)
					{
						cntPrev = cmPrev.TimeStamp;
					}
				}
				// This can match in the same iteration that set cntPrev, when the later message is
				// the COMMA and the earlier one is the heartbeat.
				if (cntPrev != -1 && cntLater == -1 && cm.Type == MessageType.MT_COMMAS)
				{
					cntLater = cm.TimeStamp;
					break;
				}
			}
			if (cntPrev == -1)
			{
				tester.Log("Error : failed to find TE's long-term heartbeat packets.");
				// Without a long gap there is no evidence that the stimulus happened, so the
				// verdict is INCONCLUSIVE rather than FAILED.
				return TestResult.INCONCLUSIVE;
			}

			//
			// check how long the DUT does to detect them
			//
			tester.Log("Found TE's long-term heartbeat packets.");
			if (cntLater == -1)
			{
				tester.Log("Error : DUT does not start sending eARC COMMAs again.");
				return TestResult.FAILED;
			}
			else
			{
				tester.Log("DUT starts sending eARC COMMAs.");
			}
			// For example, a COMMA 40,000,000 ns after the heartbeat gives 40 ms, which is then
			// compared against TLost_HeartBeat's maximum.
			float iDiff1 = (cntLater - cntPrev) / 1000000f; // nanosec to msec
			if (iDiff1 > SpecValues.TLost_HeartBeat.Maximum)
			{
				tester.Log("Error : DUT does not start sending eARC COMMAs again within TLOST_HEARTBEAT{{max}} ({0}), detected waiting time = {1} ms.",
					SpecValues.TLost_HeartBeat.Maximum, iDiff1);
				return TestResult.FAILED;
			}
			else
			{
				tester.Log("DUT starts sending eARC COMMAs within TLOST_HEARTBEAT{{max}} ({0}), detected waiting time = {1} ms.",
					SpecValues.TLost_HeartBeat.Maximum, iDiff1);
			}

			//
			// return overall result
			//
			if (res != TestResult.FAILED)
			{
				// A failed connection setup only matters here, because every timing failure has
				// already returned.
				return TestResult.PASSED;
			}
			else
			{
				return TestResult.FAILED;
			}
		}
		
		// HF 5-1-57
		// DUT shall receive and remix unmrated channel including LPCM pair, AC3, DTS.  TE checks all channels with MCLK=128*Fs.
		public static TestResult tx_HF_5_1_57(ISourceTester tester, ICdf cdf)
		{
			// Requires a valid port, DUT audio control, at least one 2-channel or 8-channel LPCM
			// capability and a channel allocation beyond 2.0. For each chosen sampling rate it
			// reconnects, has the operator drive the DUT's audio, and asks for a verdict on what
			// is heard.
			tester.Log("running test HF 5-1-57 ...");
			if (cdf.CDF_EARC_TEST_PORT_NO == 0) {
				tester.Log("Error : Invalid test port");
				return TestResult.FAILED;
			}
			// Port switching happens before the capability checks, so it is done even when the
			// test is then skipped.
			tester.stopSalzburg(true);
			System.Threading.Thread.Sleep(200);
			byte testPortNo = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
			tester.setPort(testPortNo);
			tester.stopSalzburg(false);
			//
			// Check for DUT's important capability flags
			//
			if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO) {
				tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test");
				return TestResult.SKIPPED;
			}
			// The test is skipped only when all three 2-channel flags are false and the fastest
			// LPCM 8-channel value is 0.
			if (!cdf.CDF_EARC_MULTI_CHANNEL_2CH_32 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_48 && cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 0) {
				tester.Log("CDF_EARC_MULTI_CHANNEL_2CH_32, CDF_EARC_MULTI_CHANNEL_2CH_44_1, and CDF_EARC_MULTI_CHANNEL_2CH_48 are all \"N\", and CDF_EARC_FASTEST_LPCM_8_CHANNEL is empty, SKIP this test.");
				return TestResult.SKIPPED;
			}
			AudioCA testCA = CdfParseHelper.GetCdfMaxCA(ref cdf);
			if (testCA == AudioCA.CA_2_0_CH)
			{
				tester.Log("CDF_EARC_CHANNEL_ALLOCATION_LIST does not list any formats beyond 2.0, SKIP this test.");
				return TestResult.SKIPPED;
			}

			//
			// get supported audio sampling frequences at test CA
			//
			List<AudioSF> sfs = new List<AudioSF>();
			// This collects at most two rates; the LPCM rate is added only if it differs from the
			// basic rate and is not SF_NONE. If both are SF_NONE, the loop never runs and the
			// result is PASSED.
			AudioSF sfnch = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Basic);
			if (sfnch != AudioSF.SF_NONE)
			{
				sfs.Add(sfnch);
			}
			AudioSF sfnchLpcm = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm);
			if (sfnchLpcm != sfnch && sfnchLpcm != AudioSF.SF_NONE)
			{
				sfs.Add(sfnchLpcm);
			}

			//
			// Establish eARC RX/TX connection and do capability discovery and control
			//
			TestResult res = TestResult.PASSED;
			tester.Reset();
			// The LPCM rate's enum value is ORed into the capability word once, so every iteration
			// uses this same configuration.
			tester.ConfigureCapabilities(0x07 | (int)sfnchLpcm, 0);

			foreach (AudioSF sf in sfs)
			{
				tester.Log(" == Running iteration ...");
                ConnectionTimingConfigsRx connTimingCfgRx = new ConnectionTimingConfigsRx();
                connTimingCfgRx.audio_check_only = true;
				// Each iteration reconnects in audio-only mode, and a connection failure returns
				// FAILED immediately.
				if (!tester.Establish_Connection_to_eARC_TX_Procedure(connTimingCfgRx, false, testPortNo))
				{
					tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
					return TestResult.FAILED;
				}

				//
				// TE sends TA via eARC, expect DUT does audio according to CDF_EARC_OP_CONTROL_AUDIO_PROC and CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC
				//

				if (!OperateDUTSendAudio(tester, 
					true, AudioLayout.Lo8, AudioCodingType.LPCM, sf, AudioBW.BW_16B, 
					testCA, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, 
					"CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC", cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC, ""))
				{
					// A false return ends the test as INCONCLUSIVE and discards results from
					// earlier iterations.
					return TestResult.INCONCLUSIVE;
				}

				// ask user to check
				if (!tester.AskUserDecision(
					"Check audio for Packetization errors :\nAudio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n( Press Yes for good audio and No for bad one. )"))
				{
					// A No from the operator marks the test as failed, but the remaining sampling
					// rates are still tried.
					tester.Log("Error : Audio Data Packetization errors are detected.");
					res = TestResult.FAILED;
				}
				else
				{
					tester.Log("No Audio Data Packetization error is detected.");
				}
			}
			return res;
		}

		// HF 5-2-24
		// tester sends orphan data packet to see that the RX sends <ACK>
		public static TestResult rx_HF_5_2_24(ISinkTester tester, ICdf cdf)
		{
			// For each of six partial-command cases, this makes the TE abort a command part way
			// and issue a new one. It then checks that each packet in the TX timeout transaction
			// got <ACK>, and that the next message is a heartbeat without RX timeouts.
			tester.Log("running test HF 5-2-24 ...");
			tester.Reset();

			//
			// Establish eARC RX/TX connection and do capability discovery and control
			//
			TestResult res = TestResult.PASSED;
			ConnectionTimingConfigsTx connTimingCfgTx = new ConnectionTimingConfigsTx();
			connTimingCfgTx.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000; // convert s to ms
			if (!tester.Establish_Connection_to_eARC_RX_Procedure(connTimingCfgTx, false))
			{
				tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
				res = TestResult.FAILED;
			}

			//
			// Run test multiple times for each type of orphan packets
			//
			TestParam[] tps = new TestParam[] {
				new TestParam ( param0:1, param1:0, description:"New opcode - <Read> opcode" ), // <Read> opcode
				new TestParam ( param0:1, param1:1, description:"New opcode - <Read> device ID" ), // <Read> device ID
				new TestParam ( param0:1, param1:2, description:"New opcode - <Read> offset" ), // <Read> offset
				new TestParam ( param0:2, param1:0, description:"New opcode - <Write> opcode" ), // <Write> opcode
				new TestParam ( param0:2, param1:1, description:"New opcode - <Write> device ID" ), // <Write> device ID
				new TestParam ( param0:2, param1:2, description:"New opcode - <Write> offset" ), // <Write> offset
			};

			TestResult individualRes = TestResult.PASSED;
			foreach (TestParam tp in tps)
			{
				tester.Log("\n---> running iteration : \"{0}\"", tp.description);

				//
				// clear Rx and Tx capture buffers
				//
				tester.RestartCapture(false);

				//
				// Set Salzburg to mis-behave so that eARC TX legal commands get aborted and new commands are used
				//
				tester.SetPartialSequence(tp.param0, tp.param1);
				// Only 100 ms of capture is allowed before the messages are read.
				Thread.Sleep(100);

				//
				// find messages after timeout respond packet, check for packets sent for promoting the commands
				//
				List<CommonMessage> cms = tester.GetCaptureMessages();
				// An empty capture ends the whole test as INCONCLUSIVE.
				if (cms.Count == 0)
				{
					tester.Log("Got no decoded packet for checking ...");
					return TestResult.INCONCLUSIVE;
				}
					
				bool bDetected = false;
				TestResult mres = TestResult.PASSED;
				for (int i = 0; i < cms.Count; i++)
				{
					CommonMessage cm = cms[i];
					for (int j = 0; j < cm.Packets.Count; j++)
					{
						DDCTransaction tr = cm.Packets[j];
						// Unlike the 5-1-24 scan, this does not stop at the first TX timeout
						// transaction: every one in the message is checked.
						if (tr.TxTimeout)
						{
							bDetected = true;
							// This break leaves only the transaction loop, and the next-message
							// check below still runs and can overwrite mres.
							if ((tr.Data.Count % 2) != 0) {
								tester.Log("Error : sequence of timeout packet is not even packets count.");
								mres = TestResult.INCONCLUSIVE;
								break;
							}
							for (int k = 0; k < tr.Data.Count; k++)
							{
								DDCPacket pk = tr.Data[k];
								// Packets form pairs of (sent, reply), so odd positions must be
								// <ACK>. For example, for [opcode, ACK, devid, ACK], positions k=1
								// and k=3 are checked. The break below leaves only this packet
								// loop.
								if ((k % 2) != 0) {
									if (pk.Payload != DDC_CMD.ACK) {
										tester.Log("Error : Packet in the Partial Command does not result in <ACK>, but 0x{0:x2}.", pk.Payload);
										mres = TestResult.FAILED;
										break;
									} 
									else {
										if ((k - 1) >= 0 && (k - 1) < tr.Data.Count) {
											tester.Log(" Packet 0x{0:x2} in the Partial Command results in <ACK> packet.", tr.Data[k-1].Payload);
										}
									}
								}
							}							
						}
					}
					if (bDetected)
					{
						// The message right after the timeout must be a heartbeat with no RX
						// timeout transactions, and only that one message is examined.
						if (i + 1 < cms.Count) {
							CommonMessage cmNext = cms[i + 1];
							if (cmNext.Type != MessageType.MT_HEART_BEAT)
							{
								tester.Log("Error : DUT does not abandon the Partial Command and complete the new command correctly.");
								mres = TestResult.FAILED;
								break;
							}
							tester.Log("DUT responds following Heart-beat packets.");
							bool allHeatBeat = true;
							for (int j = 0; j < cmNext.Packets.Count; j++)
							{
								DDCTransaction tr = cmNext.Packets[j];
								if (tr.RxTimeout)
								{
									allHeatBeat = false;
									tester.Log("Error : DUT does not abandon the Partial Command and complete the new command correctly.");
									mres = TestResult.FAILED;
									break;
								}
							}
							if (!allHeatBeat) 
							{
								break;
							}
							tester.Log("DUT responds following Heart-beat packets correctly.");
							break;
						}
						else {
							// A timeout in the last captured message leaves nothing to check, so
							// the iteration is INCONCLUSIVE.
							tester.Log("Error : no new issued packet after timeout packet from TE.");
							mres = TestResult.INCONCLUSIVE;
							break;
						}
					}
				}
				// The most recent non-PASSED iteration wins, so a later INCONCLUSIVE can replace
				// an earlier FAILED.
				if (mres != TestResult.PASSED) {
					individualRes = mres;
				}
			}

			//
			// return overall result
			//
			if (res != TestResult.FAILED)
			{
				// A connection failure overrides the iteration results, otherwise the last
				// non-PASSED iteration result, or PASSED, is returned.
				return individualRes;
			}
			else
			{
				return TestResult.FAILED;
			}
		}
	}
}
