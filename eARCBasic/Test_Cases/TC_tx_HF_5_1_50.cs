/*
 * Checks that a source DUT answers a deliberately corrupted packet correctly during eARC DDC
 * traffic. After selecting the test port and connecting, the tester is told to corrupt one
 * outgoing packet and waits three maximum heartbeat periods. It then walks the captured messages
 * down to the packets of heartbeat-read transactions. The first value packet with both bits of
 * 0xC0 set marks the response: the next packet must be <RETRY>, the transaction must be complete,
 * and CheckHeartBeatContinued is then given that message index and the list. A connection failure
 * does not stop the run but forces FAILED at the end, unless the response is never found, which
 * returns INCONCLUSIVE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eARCBasic.Interfaces;
using System.Threading;



namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        public static TestResult tx_HF_5_1_50(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-50 ...");



            // Unique Step for this TC
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // stopSalzburg(true) and stopSalzburg(false) bracket the port change, with a 200 ms
            // pause after the first call. Only the low byte of the CDF port number is used, so
            // 0x102 would select port 2.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);


            // 6.1 Prerequisites
            // 6.1.1 Test Equipment Settings
            // 6.1.2 Source DUT(s)
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);


            // Normal Test Steps
            {
                TestResult finalResult = TestResult.PASSED;

                // 6.2.1 Prepare to connect
                {
                    ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
                    // A connection failure only marks finalResult. The defective-packet check
                    // still runs, and the failure is applied at the end.
                    if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
                    {
                        tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                        finalResult = TestResult.FAILED;
                    }
                }


                // 6.2.9 Respond to the Defective Packet with <RETRY>.
                {
                    // A single iteration is defined. Its two parameters go to
                    // SetRespondUncorrectablePacketOnce, and its description is used only in the
                    // log.
                    TestParam[] tps = new TestParam[]{
                        new TestParam(1, 3, "Bad Packet - <Cont>"),
                    };
                    TestResult eachResult = TestResult.PASSED;

                    foreach (TestParam tp in tps)
                    {
                        tester.Log("---> running iteration : \"{0}\"", tp.description);


                        // clean messages
                        tester.RestartCapture(false);
                        // tell Tester Firmware to trigger uncorrectable error for next packet to be sent
                        tester.SetRespondUncorrectablePacketOnce(tp.param0, tp.param1);

                        // wait sufficient time for DUT to detect uncorrectable error, cease packet transmission, and respond with <RETRY>
                        Thread.Sleep(SpecValues.THeartBeat.Maximum * 3);




                        // 1. check if any DDC Packet contains <RETRY> in proper timing
                        // 2. check DUT completes the Command when sends <RETRY>

                        bool foundResponseToDefective = false;

                        // The scan descends from message to transaction to packet and looks only
                        // at TT_HB_READ transactions. foundResponseToDefective is set by the first
                        // value packet whose payload has both bits of 0xC0 set. Every later break
                        // unwinds out to the message loop, so only that first occurrence is
                        // judged.
                        List<CommonMessage> commonMessages = tester.GetCaptureMessages();
                        for (int msgIndex = 0; msgIndex < commonMessages.Count; ++msgIndex)
                        {
                            CommonMessage commonMessage = commonMessages[msgIndex];

                            for (int tranIndex = 0; tranIndex < commonMessage.Packets.Count; ++tranIndex)
                            {
                                DDCTransaction ddcTransaction = commonMessage.Packets[tranIndex];

                                if (ddcTransaction.Type == TransType.TT_HB_READ)
                                {
                                    for (int pktIndex = 0; pktIndex < ddcTransaction.Data.Count; ++pktIndex)
                                    {
                                        DDCPacket ddcPacket = ddcTransaction.Data[pktIndex];

                                        if (ddcPacket.IsValue && ((ddcPacket.Payload & 0xC0) == 0xC0))
                                        {
                                            foundResponseToDefective = true;


                                            // When the marked packet ends the transaction, there
                                            // is no following packet to compare. The test ends
                                            // early with finalResult only if the packet posted
                                            // after it is a <READ> or <WRITE> command, which skips
                                            // the completion and heartbeat checks. Otherwise the
                                            // iteration fails.
                                            if (pktIndex + 1 == ddcTransaction.Data.Count)
                                            {
                                                // this Packet is last in this transaction
                                                if (ddcPacket.pktPost.Type == PacketType.PT_CMD)
                                                {
                                                    // <READ> or <WRITE>
                                                    if ((ddcPacket.pktPost.Payload == DDC_CMD.READ) || (ddcPacket.pktPost.Payload == DDC_CMD.WRITE))
                                                    {
                                                        tester.Log("DUT starts a new command with <READ> or <WRITE>");
                                                        return finalResult;
                                                    }
                                                }

                                                tester.Log("Error : DUT does not respond with <RETRY> to the defective Packet");
                                                eachResult = TestResult.FAILED;
                                                break;
                                            }

                                            // not last packet, check if it responds with <RETRY>
                                            DDCPacket ddcPacket1 = ddcTransaction.Data[pktIndex + 1];
                                            // A wrong follow-up packet fails this iteration.
                                            // Because foundResponseToDefective is already set, the
                                            // completion and heartbeat checks below still run and
                                            // can log their own results.
                                            if (ddcPacket1.Payload != DDC_CMD.RETRY)
                                            {
                                                tester.Log("Error : DUT does not respond with <RETRY>, but 0x{0:x2} to the defective Packet", ddcPacket1.Payload);
                                                eachResult = TestResult.FAILED;
                                                break;
                                            }

                                            tester.Log("DUT responds with <RETRY> to the defective Packet");
                                            break;
                                        }
                                    }

                                    if (foundResponseToDefective)
                                    {
                                        if (!ddcTransaction.Completed)
                                        {
                                            tester.Log("Error : DUT does not complete the command");
                                            eachResult = TestResult.FAILED;
                                            break;
                                        }

                                        tester.Log("DUT completes the command");
                                        break;
                                    }

                                }
                            }

                            if (foundResponseToDefective)
                            {
                                // A PASSED heartbeat result leaves eachResult unchanged, so an
                                // earlier <RETRY> or completion failure is not cleared. Any other
                                // result replaces it.
                                TestResult result = CheckHeartBeatContinued(tester, msgIndex, ref commonMessages);
                                if(result == TestResult.PASSED)
                                {
                                    break;
                                }
                                else
                                {
                                    eachResult = result;
                                }
                                break;
                            }
                        }


                        // If no marked packet appears anywhere in the capture, the corruption
                        // could not be observed, so the test is inconclusive even when the
                        // connection step failed.
                        if( !foundResponseToDefective )
                        {
                            tester.Log("Error : failed to trigger timeout respond packet.");
                            return TestResult.INCONCLUSIVE;
                        }

                    }

                    // A failed connection step outranks the packet checks; otherwise the iteration
                    // result is returned.
                    if (finalResult == TestResult.FAILED)
                    {
                        return TestResult.FAILED;
                    }
                    return eachResult;
                }
            }
        }
    }
}
