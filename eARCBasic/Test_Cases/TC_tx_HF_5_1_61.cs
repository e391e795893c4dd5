/*
 * Checks LPCM audio in the 32-channel layout from a source DUT by having the operator listen for
 * packetization errors. After selecting the test port, it skips DUTs whose audio cannot be
 * controlled or that do not report 32-channel LPCM support. It then resets and configures the
 * tester and brings up the eARC connection in audio-check mode. A single pass at 48 kHz with the
 * 2.0 channel allocation drives the DUT to send audio and records the operator's Yes or No as
 * PASSED or FAILED.
 */
using eARCBasic.Interfaces;
using System.Threading;



namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        public static TestResult tx_HF_5_1_61(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-61 ...");


            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            tester.stopSalzburg(true);
            Thread.Sleep(200);
            // Only the low byte of the CDF port number is passed to setPort. The call sits between
            // stopSalzburg(true) and stopSalzburg(false), with a 200 ms pause after the first
            // call.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);




            // 2. SKIP the test if on of the required cdf value is not fufilled
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if( !cdf.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM )
            {
                tester.Log("CDF_EARC_SUPPORTS_32_CHANNEL_LPCM is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }




            // 6.1 Prerequisites
            // 6.1.1 Test Equipment Settings
            // 6.1.2 Source DUT(s)
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);


            // 6.2.18 and others
            {
                TestResult finalResult = TestResult.PASSED;

                // 6.2.1 Prepare to connect
                {
                    ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
                    timingConfigs.audio_check_only = true;
                    // Unlike the 16-channel test, the connection is established once, before the
                    // DUT is asked to send audio.
                    if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
                    {
                        tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                        return TestResult.FAILED;
                    }
                }

                // 6.2.18 DUT LPCM 32-Channel
                {
                    AudioSF a_sf = AudioSF.SF_48_0K;
                    AudioCA a_ca = AudioCA.CA_2_0_CH;
                    // The 32-channel allocation string from the CDF is passed together with the
                    // two CDF procedure entries and their names.
                    string ca32as7 = CdfParseHelper.GetCdfCA32ListString(ref cdf);
                    if (!OperateDUTSendAudio(tester,
                            true,
                            AudioLayout.Lo32,
                            AudioCodingType.LPCM,
                            a_sf,
                            AudioBW.BW_16B,
                            a_ca,
                            "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                            cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                            "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                            cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC,
                            ca32as7))
                    { 
                        // A failure to drive the DUT ends the test as inconclusive before the
                        // operator is asked anything.
                        return TestResult.INCONCLUSIVE;
                    }

                    // 6.2.19 Check audio for Packetization errors
                    if (
                        !tester.AskUserDecision(
                            "Check audio for Packetization errors :\n" +
                            "Audio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n" +
                            "( Press Yes for good audio and No for bad one. )"
                            )
                        )
                    {
                        tester.Log("Error : Audio Data Packetization errors are detected.");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("No Audio Data Packetization error is detected.");
                    }
                }



                return finalResult;
            }

        }
    }
}
