/*
 * Plays LPCM audio in the 16-channel layout from a source DUT and asks the operator to judge it
 * for packetization errors. The test port is selected first, and the test is skipped unless the
 * DUT's audio can be controlled and the CDF lists speakers for 16-channel LPCM. Each sample rate
 * in the iteration list runs in turn: the DUT is driven to send audio, the eARC connection is
 * brought up in audio-check mode, and the operator's answer is recorded. A bad answer fails the
 * test, but the remaining rates still run. A failure to drive the DUT or to connect ends the test
 * at once.
 */
using System.Collections.Generic;
using eARCBasic.Interfaces;
using System.Threading;



namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        public static TestResult tx_HF_5_1_60(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-60 ...");


            // The port check runs before the skip checks, so an invalid port number fails the test
            // even when the DUT would otherwise be skipped.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);




            // 2. SKIP the test if on of the required cdf value is not fufilled     
            if ( !cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO )
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count == 0)
            {
                tester.Log("CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM is EMPTY, SKIP this test.");
                return TestResult.SKIPPED;
            }





            // 6.1 Prerequisites
            // 6.1.1 Test Equipment Settings
            // 6.1.2 Source DUT(s)
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);


            // 6.2.16 and others
            {
                TestResult finalResult = TestResult.PASSED;


                // iteration list
                List<AudioSF> sfs = new List<AudioSF>();

                AudioSF sf_48 = AudioSF.SF_48_0K;
                sfs.Add(sf_48);

                // 48 kHz is always tested. The fastest 16-channel LPCM rate from the CDF is added
                // only when it differs from 48 kHz and is not SF_NONE, so the list holds one or
                // two rates. For example, a CDF whose fastest rate is 48 kHz gives a single
                // iteration.
                AudioSF fastest16 = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_16ch_Lpcm);
                if (fastest16 != sf_48 && fastest16 != AudioSF.SF_NONE)
                {
                    sfs.Add(fastest16);
                }

                AudioCA a_ca = AudioCA.CA_2_0_CH;
                string ca16as7 = CdfParseHelper.GetCdfCA16ListString(ref cdf);

                // each iteration
                foreach (AudioSF a_sf in sfs)
                {
                    tester.Log(" == Running iteration ...");



                    // 6.2.1, 6.2.2, 6.2.16, 6.2.17
                    if (!OperateDUTSendAudio(tester,
                            true,
                            AudioLayout.Lo16,
                            AudioCodingType.LPCM,
                            a_sf,
                            AudioBW.BW_16B,
                            a_ca,
                            "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                            cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                            "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                            cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC,
                            ca16as7))
                    {
                        return TestResult.INCONCLUSIVE;
                    }




                    // 6.2.7 Prepare to Disable eARC.
                    {
                        ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
                        timingConfigs.audio_check_only = true;
                        // Here the connection procedure runs after the DUT has been told to send
                        // audio, and it runs once per rate. A failure returns FAILED immediately,
                        // discarding any earlier operator verdict.
                        if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
                        {
                            tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                            return TestResult.FAILED;
                        }
                    }



                    // 6.2.20 Check audio for Packetization errors
                    if (
                        !tester.AskUserDecision(
                            "Check audio for Packetization errors :\n" +
                            "Audio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n" +
                            "( Press Yes for good audio and No for bad one. )"
                            )
                        )
                    {
                        tester.Log("Error : Audio Data Packetization errors are detected.");
                        // Setting finalResult instead of returning lets the loop continue with the
                        // next rate.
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
