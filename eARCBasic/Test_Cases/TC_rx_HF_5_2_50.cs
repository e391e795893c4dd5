/*
 * Checks, on the sink side, that a DUT reporting ARC support does not send CEC Initiate_ARC to the
 * TV earlier than Trx_timeout.Minimum after HPD rises. After a reset and the eARC connection
 * setup, it takes the HPD rise timestamp and the first matching CEC message after it. A message
 * that comes too early fails the test and a later one passes it. If no such message appears, the
 * tester enters legacy ARC mode for 20 seconds, and the test passes only if Initiate_ARC then
 * arrives.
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
        public static TestResult rx_HF_5_2_50(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-50 ...");








            // 2.27 Skip if DUT's cdf value "CDF_EARC_ARC_SUPPORTED" is "N"
            if (!cdf.CDF_EARC_ARC_SUPPORTED)
            {
                tester.Log("CDF_EARC_ARC_SUPPORTED is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }





            // 6.1 Prerequisites
            // 6.1.1 DUT Settings
            // 6.1.2 Tester settings
            tester.Reset();


            // 6.2.1 Prepare to Use eARC
            {
                ConnectionTimingConfigsTx timingConfigs = new ConnectionTimingConfigsTx();
                // The CDF test period is multiplied by 1000 before it goes to the connection
                // procedure, so a CDF value of 5 becomes 5000.
                timingConfigs.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;
                timingConfigs.not_resp_comma = true;
                timingConfigs.arc_extra_reset = true;
                if (!tester.Establish_Connection_to_eARC_RX_Procedure(timingConfigs, true))
                // auto init eARC
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                    return TestResult.FAILED;
                }
            }

            // A return of -1 means no HPD rise was recorded. Without it the timing check has no
            // reference point, so the result is inconclusive rather than failed.
            long hpdTime = tester.GetLastHpdRiseTime();
            if (hpdTime == -1)
            {
                tester.Log("Error : failed to get last HPD rise time.");
                return TestResult.INCONCLUSIVE;
            }

            // Only messages stamped after the HPD rise count, and the loop stops at the first
            // match. arcTiming therefore holds the earliest Initiate_ARC sent to the TV after HPD
            // went high, or stays -1.
            List<CecMessage> cecMessages = tester.GetCaptureCecMessages(true);
            long arcTiming = -1;
            foreach (CecMessage msg in cecMessages)
            {
                if (msg.TimeStamp > hpdTime && msg.DecodedString.Contains("->TV[0]") && msg.DecodedString.Contains("Initiate_ARC[0xc0]"))
                {
                    arcTiming = msg.TimeStamp;
                    break;
                }
            }

            if (arcTiming != -1)
            {
                // found TV -> Initiate_ARC
                float diff_ms = (arcTiming - hpdTime) / 1000000.0f;

                // The timestamp difference is divided by 1,000,000 to give the logged millisecond
                // value. For example, a gap of 250,000,000 gives 250, which fails only if it is
                // below Trx_timeout.Minimum; a value equal to the minimum passes.
                if (diff_ms < SpecValues.Trx_timeout.Minimum)
                {
                    tester.Log("Error : DUT uses CEC to establish an ARC Connection within TeARC_RX_TIMEOUT from when HPD goes HIGH, measured time = {0} ms.", diff_ms);
                    return TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT uses CEC to establish an ARC Connection after TeARC_RX_TIMEOUT from when HPD goes HIGH, measured time = {0} ms.", diff_ms);
                    return TestResult.PASSED;
                }
            }
            else
            {
                // no TV -> Initiate_ARC found
                tester.Log("DUT does not send any CEC commands to establish an ARC Connection within test period time.");

                TestResult finalResult = TestResult.PASSED;


                tester.Log("RestartCapture2");
                // The capture is restarted before legacy ARC mode is entered, and the DUT gets 20
                // seconds before the capture is read again.
                tester.RestartCapture(true);
                tester.EnterLegacyARCMode(true);
                Thread.Sleep(20000);




            

                cecMessages = tester.GetCaptureCecMessages(true);

                bool legacyArcEstablished = false;
                // Unlike the first scan, this one applies no HPD timestamp filter, so any
                // Initiate_ARC sent to the TV in this capture counts.
                foreach (CecMessage msg in cecMessages)
                {
                    if (msg.DecodedString.Contains("->TV[0]") && msg.DecodedString.Contains("Initiate_ARC[0xc0]"))
                    {
                        legacyArcEstablished = true;
                        break;
                    }    
                }

                if (!legacyArcEstablished)
                {
                    tester.Log("Error : Failed to establish an ARC connection with the DUT.");
                    finalResult = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Succeed to establish an ARC connection with the DUT.");
                }



                // Legacy ARC mode is left on both outcomes of the scan before the stored result is
                // returned.
                tester.EnterLegacyARCMode(false);

                return finalResult;
            }


        }
    }
}
