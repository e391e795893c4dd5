/*
 * Runs one source-side audio test. It selects the CDF test port and checks the CDF prerequisites,
 * then connects to the device under test with audio-only timing. Next it loops over the rates
 * taken from the CDF: each run asks the device to send 16-bit two-channel LPCM in the 8-channel
 * layout and checks the captured audio results. A second block repeats the same checks once, at 24
 * or 20 bits, at the first listed rate. Checks lower finalResult instead of returning, and
 * suggestionExist carries any channel-status mismatch across both blocks. A failed audio request
 * returns INCONCLUSIVE at once.
 */
using System.Collections.Generic;
using eARCBasic.Interfaces;



namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        /// <summary>
        /// Checks channel status, preambles, V, P and ECC bits for two-channel LPCM in the
        /// 8-channel layout at the chosen rates, with optional mute and 20/24-bit checks. The
        /// result is WARNING when all checks pass but a channel-status mismatch was flagged.
        /// </summary>
        public static TestResult tx_HF_5_1_29(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-29 ...");











            // Unique Step for this TC
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                // Zero is treated as no port configured, so the case fails before the tester is
                // stopped or switched.
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // The tester is stopped, given 200 ms, switched to the CDF port and restarted, in that
            // order, before the reset and any connection.
            tester.stopSalzburg(true);
            System.Threading.Thread.Sleep(200);
            // Only the low byte of the CDF port number is kept; for example 258 (0x102) becomes
            // port 2.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);







            // check requirement cdf support
            if (!cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO)
            {
                tester.Log("Error : CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\".");
                // This logs "Error" but returns SKIPPED.
                return TestResult.SKIPPED;
            }

            // Any one of the three two-channel basic rates in the multi-channel layout is enough
            // to go on; the case is skipped only when all three are missing.
            if (!cdf.CDF_EARC_MULTI_CHANNEL_2CH_32 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1 && !cdf.CDF_EARC_MULTI_CHANNEL_2CH_48)
            {
                tester.Log("DUT does not support at least one of the Basic Audio formats in multi-channel layout, SKIP this test.");
                return TestResult.SKIPPED;
            }




            // 6.1 Prerequisites
            // 6.1.1 Test Equipment Settings
            // 6.1.2 Source DUT(s)
            tester.Reset();
            tester.ConfigureCapabilities(7, 0);






            // Main
            {
                // 6.2.1 Connect to DUT
                {
                    // A fresh timing config is used, left at its defaults apart from the
                    // audio-only flag.
                    ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
                    timingConfigs.audio_check_only = true;
                    // The connection uses the port chosen above, so it must come after the port
                    // switch and reset; a failure here returns FAILED before any audio is
                    // requested.
                    if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port) )
                    {
                        tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                        return TestResult.FAILED;
                    }
                }

                // The flag is shared by the loop and the wide-sample block, and is used only to
                // turn a final PASSED into WARNING.
                bool suggestionExist = false;
                // finalResult is only ever lowered to FAILED, and no later check restores it, so
                // one failure in any run decides the result.
                TestResult finalResult = TestResult.PASSED;



                // Prepare check loop
                List<AudioSF> sfs = new List<AudioSF>();
                // The fastest multi-channel basic rate comes first, then the fastest two-channel
                // LPCM rate if it differs. The list can be empty, in which case only the 20/24-bit
                // block below can run.
                AudioSF a_sf2 = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Basic);
                // SF_NONE marks a rate the CDF does not give, and such a rate is left out of the
                // list.
                if (a_sf2 != AudioSF.SF_NONE)
                {
                    sfs.Add(a_sf2);
                }
                AudioSF a_sf = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm);
                // Example: if both options give the same rate, the list holds it once; if the
                // multi-channel option gives SF_NONE and the two-channel option gives a rate, the
                // list holds only that rate.
                if (a_sf != a_sf2 && a_sf != AudioSF.SF_NONE)
                {
                    sfs.Add(a_sf);
                }


                // Check Loop
                foreach (AudioSF sf in sfs)
                {
                    // Each run requests audio again and reads fresh results, so nothing carries
                    // over between rates except finalResult and suggestionExist.
                    tester.Log(" == Running iteration ...");



                    // 6.2.11, 6.2.16, 6.2.3
                    if (
                            !OperateDUTSendAudio(tester,
                                true,
                                AudioLayout.Lo8,
                                AudioCodingType.LPCM,
                                sf,
                                AudioBW.BW_16B,
                                AudioCA.CA_2_0_CH,
                                "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                                cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                                "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                                cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC, "")
                        )
                    {
                        // A failed audio request ends the case as INCONCLUSIVE at once, even when
                        // an earlier run has already set FAILED.
                        return TestResult.INCONCLUSIVE;
                    }





                    // 6.2.20
                    AudioResults rs = tester.GetAudioResults();

                    // A channel-status mismatch alone never fails the case and only leads to
                    // WARNING at the end.
                    if (rs.csMismatchWarn)
                    {
                        suggestionExist = true;
                    }


                    // 3.27 Preambles
                    if (!rs.PreambleOk)
                    {
                        tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                        // Each failed check logs and lowers finalResult, but the run goes on, so
                        // the log lists every failing item for this rate.
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has valid sequence of Preambles.");
                    }

                    // 8.6.9 V-bits
                    if (!rs.VbitsCorrect)
                    {
                        tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has V bit equal to \"0\".");
                    }

                    // 8.3.3.7 Table 74-79 in IEC 60958-3
                    // Table 73,74, 85 for CodingType 
                    // Table 73,75, 85 for Fs
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 0, 59, 32, 32, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    // 8.3.3.10 Frequency at Sampling Frequency Fs
                    // Table 73
                    CsAudioSF bSf = tester.Convert2CsSF(sf, 1);
                    // The expected rate code is derived from the sampling rate sent in this
                    // iteration.
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 24, 207, (byte)bSf, (byte)bSf, BitsPrintType.NoMatchFail))
                    {
                        // bSf comes from the loop's rate, so the expected code changes from one
                        // run to the next.
                        finalResult = TestResult.FAILED;
                    }
                    // max Fs value  
                    // Table 73
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 32, 15, 0, 1, BitsPrintType.MatchSkip))
                    {
                        // Reached only when the first max-rate check, made in MatchSkip mode, does
                        // not match; this second check then decides with NoMatchFail.
                        if (!BitsMatch(ref tester, ref rs.CsBits.bits, 32, 15, 2, 2, BitsPrintType.NoMatchFail))
                        {
                            finalResult = TestResult.FAILED;
                        }
                    }

                    // 8.6.4 Multichannel bit
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 44, 15, 0, 0, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    // 8.6.8 Valid bit
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 136, 255, 0, 0, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    // 8.6.11 Parity bit error
                    if (!rs.PbitsCorrect)
                    {
                        tester.Log("Error : Audio Data does not have correct P bits.");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has correct P bits.");
                    }

                    // 8.6.14 ECC bit
                    if (rs.ECCPercent > 0.5f)
                    {
                        // ECCPercent is compared as a fraction, where 0.5 means 50%: a value of
                        // 0.51 fails and exactly 0.5 passes.
                        tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data is sent with ECC disabled.");
                    }
                    
                    // The mute steps are skipped, not failed, when the CDF says mute cannot be
                    // controlled, and only a FAILED from them counts.
                    if(!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                    {
                        tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                    }
                    else
                    {
                        // The mute procedure runs after the audio checks of the same run, so it
                        // uses the audio stream that was just checked.
                        if (CheckTxMuteProcedure(ref tester,
                                "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                                cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC
                                ) == TestResult.FAILED)
                        {
                            finalResult = TestResult.FAILED;
                        }
                    }

                } // iteration




                // 20&24bit
                if ( !cdf.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES && !cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES )
                {
                    // When neither 20-bit nor 24-bit is supported the wide-sample block is
                    // skipped.
                    if (suggestionExist && (finalResult == TestResult.PASSED))
                    {
                        // Example: a mismatch flag with all checks passed gives WARNING here; any
                        // FAILED from the loop is returned unchanged.
                        return TestResult.WARNING;
                    }
                    return finalResult;
                }

                {
                    // 24-bit is preferred when both depths are supported, so only one depth is
                    // tested.
                    AudioBW aBw = cdf.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES ? AudioBW.BW_24B : AudioBW.BW_20B;



                    // 6.2.9, 6.2.16, 6.2.4
                    if ( !OperateDUTSendAudio(   tester,
                            true,
                            AudioLayout.Lo8,
                            AudioCodingType.LPCM,
                            a_sf2,
                            aBw,
                            AudioCA.CA_2_0_CH,
                            "CDF_EARC_OP_CONTROL_AUDIO_PROC",
                            cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC,
                            "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC",
                            cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC, "" )
                        )
                    {
                        // As in the loop, a failed request returns INCONCLUSIVE and replaces any
                        // FAILED already recorded.
                        return TestResult.INCONCLUSIVE;
                    }





                    // 6.2.20
                    AudioResults rs = tester.GetAudioResults();

                    // A mismatch here also sets the shared flag, so the wide-sample run alone can
                    // cause WARNING.
                    if (rs.csMismatchWarn)
                    {
                        suggestionExist = true;
                    }


                    // 3.27 Preambles
                    if (!rs.PreambleOk)
                    {
                        tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has valid sequence of Preambles.");
                    }

                    // 8.6.9 V-bits
                    if (!rs.VbitsCorrect)
                    {
                        tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has V bit equal to \"0\".");
                    }


                    // 8.3.3.7
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 0, 59, 32, 32, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    
                    // 8.3.3.10 Frequency at Sampling Frequency Fs
                    CsAudioSF msf = tester.Convert2CsSF(a_sf2, 1);
                    // The expected rate code comes from a_sf2, the rate this block sent, not from
                    // any loop rate.
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 24, 207, (byte)msf, (byte)msf, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }
                    // max Fs value
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 32, 15, 0, 1, BitsPrintType.MatchSkip))
                    {
                        // The expected maximum-rate code depends on the sample depth chosen above.
                        if (aBw == AudioBW.BW_24B)
                        {
                            if (!BitsMatch(ref tester, ref rs.CsBits.bits, 32, 15, 11, 11, BitsPrintType.NoMatchFail))
                            {
                                finalResult = TestResult.FAILED;
                            }
                        }
                        else if (aBw == AudioBW.BW_20B)
                        {
                            if (!BitsMatch(ref tester, ref rs.CsBits.bits, 32, 15, 10, 3, BitsPrintType.NoMatchFail))
                            {
                                finalResult = TestResult.FAILED;
                            }
                        }
                    }

                    // 8.6.4 Multichannel bit
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 44, 15, 0, 0, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    // 8.6.8 Valid bit
                    if (!BitsMatch(ref tester, ref rs.CsBits.bits, 136, 255, 0, 0, BitsPrintType.NoMatchFail))
                    {
                        finalResult = TestResult.FAILED;
                    }

                    // 8.6.11 Parity bit error
                    if (!rs.PbitsCorrect)
                    {
                        tester.Log("Error : Audio Data does not have correct P bits.");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data has correct P bits.");
                    }

                    // 8.6.14 ECC bit
                    if (rs.ECCPercent > 0.5f)
                    {
                        tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                        finalResult = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Audio Data is sent with ECC disabled.");
                    }

                } // 20&24bit




                // finally
                if (suggestionExist && (finalResult == TestResult.PASSED))
                {
                    // The same final rule as the early return: WARNING only when the flag is set
                    // and nothing failed, otherwise finalResult as it stands.
                    return TestResult.WARNING;
                }
                return finalResult;
                
            } // Main

        }
    }
}
