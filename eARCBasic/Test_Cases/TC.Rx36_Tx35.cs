/*
 * Runs two eARC conformance checks and their helpers as part of the static partial class TC.
 * rx_HF_5_2_36 connects a sink tester to the device, confirms from the captured messages that
 * CAP_CHNG was set and then cleared, and walks every capability block the device reported,
 * checking each block and matching it against the CDF. The block walk sets found-flags and
 * collects raw bytes, which the checks after the loop read. Find3BytesInCdf and GetMaxPcmCCInCdf
 * read CDF byte lists as 3-byte groups. tx_HF_5_1_35 selects a port on a source tester, connects,
 * and delegates to tx_HF_CapChng_Check. Most failures are logged without returning, so one run
 * reports every problem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using eARCBasic.Interfaces;

namespace eARCBasic.Test_Cases
{
    static partial class TC
    {
        /// <summary>
        /// Returns PASSED only if no check set a failure. result starts as PASSED and is only ever
        /// changed to FAILED, so the order of the checks does not change the outcome.
        /// </summary>
        public static TestResult rx_HF_5_2_36(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-36 ...");
            tester.Reset();

            TestResult result = TestResult.PASSED;

            ConnectionTimingConfigsTx param = new ConnectionTimingConfigsTx();
            // The CDF test period is multiplied by 1000 before it goes to the connection
            // procedure, so a CDF value of 3 becomes 3000.
            param.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;
            param.read_caps_in_conn = true;
            // A failed connection marks the test FAILED but does not stop it. The captured
            // messages and the capability structure are still checked below.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(param, false))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                result = TestResult.FAILED;
            }

            // These are the messages captured by the tester. They are passed by ref to
            // GetCapLatResults to look for the CAP_CHNG transitions.
            List<CommonMessage> messages = tester.GetCaptureMessages();

            // The CAP_CHNG outcome is kept apart from result and is merged with it only at the
            // return at the end.
            TestResult result_cap0to1 = TestResult.PASSED;
            {
                string errorMess = "";
                // An index of -1 in the returned results means the matching transition was not
                // found among the captured messages.
                CapLatResults results = GetCapLatResults(ref messages, ref errorMess, false);

                if (results.Cap0to1_Hb_Index == -1)
                {
                    tester.Log("Error : the DUT does not set its CAP_CHNG to \"1\".");
                    result_cap0to1 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT sets its CAP_CHNG to \"1\".");
                }

                // The set check and the clear check are independent, and either one missing fails
                // the test. A device that never sets CAP_CHNG also logs a clear failure if no
                // clear is found.
                if (results.CapConf1to0_Hb_Index == -1)
                {
                    tester.Log("Error : the DUT does not clear CAP_CHNG to \"0\".");
                    result_cap0to1 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT clears CAP_CHNG to \"0\".");
                }
            }


            string buffer = "";

            // caps carries the version, the end-marker flag and the list of capability blocks read
            // from the remote device.
            CapabilityAndStatus caps = tester.GetCapsAndStatus();

            // Holds the ID of each block that passed the reserved-bit check. It is used to detect
            // duplicate IDs and, after the loop, to decide which existence checks apply.
            List<int> blockIDs = new List<int>();

            // The version must be exactly 1. Any other value fails the test, but the blocks are
            // still examined.
            if (caps.version != 1)
            {
                tester.Log(" > Error : Version is {0}, should be 1.", caps.version);
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log(" > Version is 1.");
            }

            if (caps.endMarkerInvalid)
            {
                tester.Log(" > Error : End marker is invalid!");
                result = TestResult.FAILED;
            }
            else
            {
                tester.Log(" > End marker is valid.");
            }

            // These flags are set while the blocks are walked and are read only by the summary
            // checks after the loop. sahSha marks a vendor-specific extended block. sadOrSvaFound
            // marks a tag-1 audio descriptor.
            bool sahSha = false;
            bool sadOrSvaFound = false;
            bool RCDBfound = false;
            bool SADBfound = false;
            bool SLDBfound = false;
            bool ASLfound = false;

            // Raw room-configuration bytes and speaker-location bytes are collected here, across
            // all blocks, so they can be compared with the CDF lists at the end.
            List<byte> rcdbBytes = new List<byte>();
            List<byte> sldbBytes = new List<byte>();
            // for each capabbility block in caps-and-status (reported back from remote device)
            for (int c = 0; c < caps.blocks.Count; c++)
            {
                var block = caps.blocks[c];

                string logStr = "";
                // The hex dump stops at the shorter of the length byte and the real payload, so a
                // length byte that is too large does not index past the list.
                logStr += string.Format(" > ID byte = {0} Length byte = {1} Payload = ", block.idByte, block.length);
                for (int j = 0; j < block.length && j < block.payload.Count; j++)
                {
                    logStr += string.Format("0x{0:X2} ", block.payload[j]);
                }
                tester.Log("{0}", logStr);

                // The low 5 bits are the block ID and the upper 3 bits must be zero. For example,
                // idByte 0x21 gives blockID 1, which differs from 0x21. That block is then
                // reported and skipped, and its ID is not recorded.
                int blockID = block.idByte & 0x1F;

                if (block.idByte != blockID)
                {
                    tester.Log(" > Error : block ID byte has non-zero bits for reserved bits!");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log(" > ");
                    tester.Log(" > Checking details for block ID == {0}", blockID);

                    // A duplicate ID is reported, but the block is still recorded again and
                    // checked in full like the first one.
                    if (blockIDs.Contains(blockID))
                    {
                        tester.Log(" > Capabilities Data Structure has more than one Capabilities Block with the same BLOCK_ID = {0:x}", block.idByte);
                        result = TestResult.FAILED;
                    }
                    blockIDs.Add(blockID);



                    // IDs other than 1, 2 and 3 have no case. They are logged and recorded, but
                    // their payloads are not checked.
                    switch (blockID)
                    {
                        case 0x01:  // From spec section 11.2.4 : CTA Audio Capabilities Data block

                            // The payload of block 1 is a run of headers. The top 3 bits of each
                            // header are a tag and the low 5 bits give the number of bytes that
                            // follow. For example, header 0x23 gives tag 1 and length 3.
                            for (int j = 0; j < block.payload.Count; /* incremented at the end of the loop */ )
                            {
                                int tag = ((block.payload[j] & 0xE0) >> 5);
                                int payloadlength = ((block.payload[j] & 0x1F));

                                int exttag;
                                // Tag 7 means the next byte is an extended tag. If the header is
                                // the last payload byte, exttag stays 0, and the entry falls
                                // through to the undefined-tag error below.
                                if (tag == 0x07 && j + 1 < block.payload.Count)
                                {
                                    exttag = block.payload[j + 1];
                                }
                                else
                                {
                                    exttag = 0;
                                }

                                int exttaglength;
                                if (tag == 0x07 && j + 1 < block.payload.Count)
                                {
                                    exttaglength = 1;
                                }
                                else
                                {
                                    exttaglength = 0;
                                }

                                // The header plus its declared bytes must fit in the payload. For
                                // example, with Count 4, j = 0 and length 3, the check is 4 <= 4,
                                // which passes. With length 4 it fails and an overflow is logged.
                                if ((j + payloadlength + 1) <= block.payload.Count)
                                {
                                    if (tag == 0x07 && (exttag == 0x13 || exttag == 0x11))
                                    {

                                        // Extended tag 0x13 is handled as a Room Configuration
                                        // Data Block and 0x11 as a Vendor-Specific block. Other
                                        // extended tags reach the undefined-tag error.
                                        if (exttag == 0x13)
                                        {
                                            // Room Configuration Data Block:
                                            // a unique array of 10 octets including extended tag code and SPM3
                                            for (int k = 0x02; k <= payloadlength; k++)
                                                rcdbBytes.Add(block.payload[j + k]);  

                                            // The copy loop above takes offsets j+2 through
                                            // j+payloadlength, which skips the header and the
                                            // extended tag. A length of 11 therefore gives 10
                                            // bytes. The copy happens before the length check, so
                                            // the bytes are collected even when the length is
                                            // wrong.
                                            RCDBfound = true;

                                            // The length byte counts the extended tag byte, so the
                                            // only accepted value is 11, which leaves 10 data
                                            // bytes.
                                            if (payloadlength - 1 != 10)
                                            {
                                                tester.Log(" > Error : Room Configuration Data Block has a Length == {0}, should be 10.", payloadlength);
                                                result = TestResult.FAILED;
                                            }
                                            else
                                            {
                                                // exttaglength is 1 here, so j + exttaglength + 1 is
                                                // the first byte after the extended tag. These four
                                                // reads stay in range because the length was checked
                                                // to be 11.
                                                tester.Log(" > -- > Room Configuration Data Block (Hex) : {0:X2} {1:X2} {2:X2} {3:X2} ...",
                                                        block.payload[j + exttaglength + 1],
                                                        block.payload[j + exttaglength + 2],
                                                        block.payload[j + exttaglength + 3],
                                                        block.payload[j + exttaglength + 4]
                                                        );

                                                // The fourth byte after the extended tag is read as
                                                // SPM3. Its upper nibble must be zero, so 0x0F
                                                // passes and 0x10 fails.
                                                byte SPM3 = block.payload[j + exttaglength + 4];
                                                if ((SPM3 & 0xF0) != 0)
                                                {
                                                    tester.Log(" > Error : Room Configuration Data Block Byte SPM3 = 0x{0:x2} is invalid.", SPM3);
                                                    result = TestResult.FAILED;
                                                }
                                                else
                                                {
                                                    tester.Log(" > Room Configuration Data Block Byte SPM3 = 0x{0:x2} is valid.", SPM3);
                                                }
                                            }
                                        }
                                        else // exttag == 0x11
                                        {
                                            // Vendor-Specific Data Block:
                                            sahSha = true;
                                            // sahSha is already set at this point, so even a
                                            // vendor-specific block that is too short still meets
                                            // the audio-block requirement after the loop.
                                            if (payloadlength < 3)
                                            {
                                                tester.Log(" > Error : Vendor-Specific Data Block has a Length == {0}, should be >= 3.", payloadlength);
                                                result = TestResult.FAILED;
                                            }
                                            else
                                            {
                                                // bits for Sha, Sah
                                                byte byte1 = block.payload[j + exttaglength + 1];
                                                byte byte2 = block.payload[j + exttaglength + 2];
                                                byte byte3 = block.payload[j + exttaglength + 3];

                                                // The three bytes after the extended tag are logged
                                                // in the order byte3, byte2, byte1.
                                                tester.Log(" > -- > Vendor-Specific Audio Data Block (Hex) : {0:X2} {1:X2} {2:X2} ...", 
                                                    byte3, byte2, byte1);
                                            }
                                        }
                                    }
                                    else if (tag == 0x01 || tag == 0x04) // AUDIO_ds or SAD_ds 
                                    {

                                        // Tags 1 and 4 hold 3-byte descriptors, so the length must
                                        // be a multiple of 3. For example, length 6 gives
                                        // descriptors at j+1..j+3 and j+4..j+6. Length 0 passes
                                        // and checks nothing.
                                        if ((payloadlength % 3) != 0)
                                        {
                                            tester.Log(" > Error : CTA-861-G Length byte is not 3*N for Tag == {0}.", tag);
                                            result = TestResult.FAILED;
                                        }
                                        else
                                        {
                                            int SADcount = payloadlength / 3;

                                            for (int k = 0; k < SADcount; k++)
                                            {
                                                byte byte1 = block.payload[j + (k * 3) + 1];
                                                byte byte2 = block.payload[j + (k * 3) + 2];
                                                byte byte3 = block.payload[j + (k * 3) + 3];

                                                // bits for coding type, maxchan, 
                                                if (tag == 0x01)
                                                {
                                                    // Only tag-1 descriptors set sadOrSvaFound. ParseSAD
                                                    // returns the coding type and fills buffer with a
                                                    // text that is logged as is.
                                                    sadOrSvaFound = true;


                                                    int formatKhz;
                                                    int freqs;
                                                    AudioCodingType codingType = CdfParseHelper.ParseSAD(byte1, byte2, byte3, out buffer, out formatKhz, out freqs);

                                                    tester.Log(buffer);

                                                    // Each LPCM descriptor must appear in the CDF LPCM
                                                    // list and every other coding type must appear in
                                                    // the compressed list. Both are matched as whole
                                                    // aligned triples by Find3BytesInCdf.
                                                    if (codingType == AudioCodingType.LPCM)
                                                    {
                                                        if (!Find3BytesInCdf(byte1, byte2, byte3, cdf.CDF_EARC_RX_LPCM_FORMATS))
                                                        {
                                                            tester.Log(" > -- >   Find in LPCM_FORMATS : No - ( Error : not found in CDF )");
                                                            result = TestResult.FAILED;
                                                        }
                                                        else
                                                        {
                                                            tester.Log(" > -- >   Find in LPCM_FORMATS : Yes");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (!Find3BytesInCdf(byte1, byte2, byte3, cdf.CDF_EARC_RX_COMPRESSED_FORMATS))
                                                        {
                                                            tester.Log(" > -- >   Find in COMP_FORMATS : No - ( Error : not found in CDF )");
                                                            result = TestResult.FAILED;
                                                        }
                                                        else
                                                        {
                                                            tester.Log(" > -- >   Find in COMP_FORMATS : Yes");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Tag-4 groups are handled as speaker allocation.
                                                    // Each group sets SADBfound, and its third byte must
                                                    // have a zero upper nibble.
                                                    SADBfound = true;

                                                    tester.Log(" > -- > ");
                                                    tester.Log(" > -- > Speaker Allocation Data Block (Hex) : {0:X2} {1:X2} {2:X2}", byte1, byte2, byte3);

                                                    if ((byte3 & 0xF0) != 0)
                                                    {
                                                        tester.Log(" > Error : Speaker Allocation Data Block Byte 3 = 0x{0:x2} is invalid.", byte3);
                                                        result = TestResult.FAILED;
                                                    }
                                                    else
                                                    {
                                                        tester.Log(" > Speaker Allocation Data Block Byte 3 = 0x{0:x2} is valid.", byte3);
                                                    }
                                                }

                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Any other tag, or tag 7 with an extended tag other than
                                        // 0x11 or 0x13, is an error. The walk still moves on to
                                        // the next header.
                                        tester.Log(" > Error : Tag = {0:x}, ExtTag = {1:x} is not defined in eARC Spec.", tag, exttag);
                                        result = TestResult.FAILED;
                                    }

                                }
                                else
                                {
                                    // On overflow the entry is not parsed, but j still advances,
                                    // which ends the loop because j then passes Count.
                                    tester.Log(" > Error : Length byte overflows.");
                                    result = TestResult.FAILED;
                                }

                                // Move to the next header: 1 header byte plus the declared length,
                                // which already counts the extended tag byte. For example, at j = 0
                                // with header 0x23, the next header is at j = 4. The step happens
                                // even after an overflow error, so the loop always ends.
                                j = j + payloadlength + 1;
                            }
                            break;

                        case 0x02: // SPL_DB (B.6.2)

                            // Add this point, we know SLD exists.
                            SLDBfound = true;

                            // The loop stops at the shorter of block.length and payload.Count. A
                            // shortage is reported by the descriptor checks below.
                            for (int i = 0; i < block.length && i < block.payload.Count; i++)
                            {
                                sldbBytes.Add(block.payload[i]);
                            }


                            // The length must be a non-zero multiple of 5. For example, 10 passes,
                            // while 0 and 7 fail.
                            if (block.length % 5 != 0 || block.length / 5 < 1)
                            {
                                tester.Log(" > Error : Length byte = {0} is not 5, 10, 15 ...", block.length);
                                result = TestResult.FAILED;
                            }
                            else
                            {
                                tester.Log(" > Length byte = {0} is correct.", block.length);
                            }

                            // Integer division drops any remainder, so a length of 12 still checks
                            // 2 descriptors, and a length under 5 checks none.
                            for (int j = 0; j < block.length / 5; j++) // assume block.length % 5 == 0 here
                            {
                                // Each descriptor needs its fifth byte in the payload. For
                                // example, with length 10 but only 7 payload bytes, descriptor 1
                                // needs index 9 and is reported as having 2 bytes.
                                if (j * 5 + 4 < block.payload.Count)
                                {
                                    byte byte1 = block.payload[j * 5 + 0];
                                    byte byte2 = block.payload[j * 5 + 1];
                                    byte byte3 = block.payload[j * 5 + 2];
                                    byte byte4 = block.payload[j * 5 + 3];
                                    byte byte5 = block.payload[j * 5 + 4];

                                    tester.Log(" > Speaker Location Descriptor [{0}] (Hex): {1:X2}, {2:X2}, {3:X2}, {4:X2}, {5:X2}", j, byte1, byte2, byte3, byte4, byte5);

                                    // In each descriptor, bit 7 of the first byte must be 0 and
                                    // bits 7 to 5 of the second byte must be 0. The last three
                                    // bytes are only logged.
                                    if ((byte1 & 0x80) != 0)
                                    {
                                        tester.Log(" > Error : Channel byte bit 7 is not 0.");
                                        result = TestResult.FAILED;
                                    }
                                    else
                                    {
                                        tester.Log(" > Channel byte bit 7 is 0.");
                                    }

                                    if ((byte2 & 0xE0) != 0)
                                    {
                                        tester.Log(" > Error : ID byte bit 7,6,5 is not 0.");
                                        result = TestResult.FAILED;
                                    }
                                    else
                                    {
                                        tester.Log(" > ID byte bit 7,6,5 is 0.");
                                    }

                                }
                                else
                                {
                                    tester.Log(" > Error : sub block {0} has {1} payload bytes (should have 5)", j, block.payload.Count - (j * 5));
                                    result = TestResult.FAILED;
                                }

                            }
                            break;

                        case 0x03: // ASL_DB (B.6.3)

                            // A wrong length byte is reported, but the fields are still read from
                            // payload[0] whenever the payload holds at least one byte.
                            if (block.length != 1) // b 0000 0001 {2}
                            {
                                tester.Log(" > Error : Length byte is not 1");
                                result = TestResult.FAILED;
                            }
                            else
                            {
                                tester.Log(" > Length byte is 1");
                            }

                            if (block.payload.Count >= 1)
                            {
                                // ASLfound depends only on there being a payload byte, not on the
                                // length byte or on the field checks that follow.
                                ASLfound = true;

                                // The layout byte is read as bit 5 reserved, bits 4 to 3
                                // oneBitAudio_Lo, and bits 2 to 0 multi_chPcm_Lo. For example,
                                // 0x0A gives 0, 1 and 2, which passes all three checks. Bits 7 and
                                // 6 are not checked.
                                int reserved_Bit = (block.payload[0] & 0x20) >> 5;
                                int oneBitAudio_Lo = (block.payload[0] & 0x18) >> 3;
                                int multi_chPcm_Lo = (block.payload[0] & 0x07);

                                if (reserved_Bit != 0)
                                {
                                    tester.Log(" > Error : reserved_Bit is not 0");
                                    result = TestResult.FAILED;
                                }
                                else
                                {
                                    tester.Log(" > reserved_Bit is 0");
                                }


                                // oneBitAudio_Lo may be 0 or 1 and multi_chPcm_Lo may be 0 to 2.
                                // Larger values fail.
                                if (oneBitAudio_Lo >= 2)
                                {
                                    tester.Log(" > Error : oneBitAudio_Lo >= 2");
                                    result = TestResult.FAILED;
                                }
                                else
                                {
                                    tester.Log(" > oneBitAudio_Lo < 2");
                                }

                                if (multi_chPcm_Lo >= 3)
                                {
                                    tester.Log(" > Error : multi_chPcm_Lo >= 3");
                                    result = TestResult.FAILED;
                                }
                                else
                                {
                                    tester.Log(" > multi_chPcm_Lo < 3");
                                }
                            }
                            break;
                    }
                }
            }

            // The checks from here on use the flags and byte lists built by the block loop. Each
            // check runs only when its block ID was recorded or its CDF capability is declared.
            if (blockIDs.Contains(0x01)) // AUDIO block
            {
                // check if BLOCK_ID == 0x01, SAD exists
                if (!sadOrSvaFound && !sahSha)
                {
                    // This fails only when a block with ID 1 was seen but it held neither a tag-1
                    // descriptor nor a vendor-specific block. A room-configuration or
                    // speaker-allocation entry alone does not count.
                    tester.Log("Error : Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=1, but no Audio Data Block nor Vendor-Specific Audio Data Block");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=1, and Audio Data Block and/or Vendor-Specific Audio Data Block is found");
                }
            }

            // A speaker-allocation block is required when the CDF LPCM list declares more than 2
            // channels, or when the CDF declares six-channel one-bit audio.
            if (GetMaxPcmCCInCdf(cdf.CDF_EARC_RX_LPCM_FORMATS) > 2 || cdf.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO)
            {
                // check if DUT supports PCM>2ch audio, speaker allocation exists
                if (!SADBfound)
                {
                    tester.Log("Error : DUT supports PCM > 2ch audio, but Capabilities Data Structure does not contain a Speaker Allocation Data Block.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT supports PCM > 2ch audio, and Capabilities Data Structure contains a Speaker Allocation Data Block.");
                }
            }

            if (blockIDs.Contains(0x02)) // SPL_DB block
            {
                // check if BLOCK_ID == 0x02, SLD exists
                if (!SLDBfound)
                {
                    tester.Log("Error : Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=2, but no Speaker Location Descriptor.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=2, and Speaker Location Descriptor is found.");
                }
            }
            // An ID 3 block with an empty payload is recorded, but it leaves ASLfound false, so it
            // fails here.
            if (blockIDs.Contains(0x03)) // ASL block
            {
                // check if BLOCK_ID == 0x03, ASL exists
                if (!ASLfound)
                {
                    tester.Log("Error : Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=3, but no Audio Stream Layout Block.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Capabilities Data Structure contains a Capabilities Block with BLOCK_ID=3, and Audio Stream Layout Block Descriptor is found.");
                }
            }

            // Declaring either 16-channel or 32-channel LPCM in the CDF requires a usable layout
            // block.
            if (cdf.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM || cdf.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM)
            {
                // check if support more than 8ch audio, ASL exist
                if (!ASLfound)
                {
                    tester.Log("Error : DUT supports 16-channel layout or 32-channel layout LPCM formats, but no Audio Stream Layout Block.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT supports 16-channel layout or 32-channel layout LPCM formats, and Audio Stream Layout Block Descriptor is found.");
                }
            }

            if (cdf.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM)
            {
                // check if RCDBfound
                if (!RCDBfound)
                {
                    tester.Log("Error : DUT supports 16-channel layout LPCM formats, but no Room Configuration Data Block.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT supports 16-channel layout LPCM formats, and Room Configuration Data Block is found.");
                    // Order is not compared. Each collected byte only has to occur somewhere in
                    // the CDF list, and the two counts must be equal. For example, {1,2} matches a
                    // CDF list {2,1}.
                    bool testMatches = (rcdbBytes.All(i => cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Contains(i)) &&
                                        rcdbBytes.Count == cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count);
                    if (!testMatches)
                    {
                        tester.Log("Error : Room Configuration Data Block does not match the information in CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.");
                        result = TestResult.FAILED;

                        // On a mismatch, the collected room-configuration bytes are dumped in hex
                        // so they can be compared with the CDF by hand.
                        var strLog = "> Room DB (Hex) : ";
                        for (int i = 0; i < rcdbBytes.Count; i++)
                        {
                            strLog += string.Format("{0:X2} ", rcdbBytes[i]);
                        }
                        tester.Log(strLog);

                    }
                    else
                    {
                        tester.Log("Room Configuration Data Block matches the information in CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.");
                    }
                }
            }

            if (cdf.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM)
            {
                // check if SLDBfound
                if (!SLDBfound)
                {
                    tester.Log("Error : DUT supports 32-channel layout LPCM formats, but no Speaker Location Descriptors (BLOCK_ID=2).");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT supports 16-channel layout LPCM formats, and Speaker Location Descriptors (BLOCK_ID=2) is found.");
                    // This uses the same order-free match as the room-configuration check.
                    // sldbBytes holds the bytes of every ID 2 block, capped at each block's
                    // payload size.
                    bool testMatches = (sldbBytes.All(i => cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Contains(i)) &&
                                   sldbBytes.Count == cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count);
                    if (!testMatches)
                    {
                        tester.Log("Error : Speaker Location Descriptors does not match the information in CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.");
                        result = TestResult.FAILED;

                        var strLog = "> Speaker Location Descriptors (Hex) : ";
                        for (int i = 0; i < sldbBytes.Count; i++)
                        {
                            strLog += string.Format("{0:X2} ", sldbBytes[i]);
                        }
                        tester.Log(strLog);
                    }
                    else
                    {
                        tester.Log("Speaker Location Descriptors matches the information in CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.");
                    }
                }
            }


            // The CAP_CHNG result and the structure result are combined. Either failure makes the
            // whole test FAILED.
            if (result == TestResult.FAILED || result_cap0to1 == TestResult.FAILED)
            {
                return TestResult.FAILED;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Only offsets that are multiples of 3 and have two bytes after them are compared, so the
        /// list is read as aligned triples. With 7 bytes, offsets 0 and 3 are checked and the last
        /// byte is ignored. An empty list gives false.
        /// </summary>
        private static bool Find3BytesInCdf(byte byte1, byte byte2, byte byte3, List<byte> listBytes)
        {
            for (int i = 0; i < listBytes.Count; i++)
            {
                if (i % 3 == 0 && i + 2 < listBytes.Count &&
                     listBytes[i] == byte1 && listBytes[i + 1] == byte2 && listBytes[i + 2] == byte3)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the largest channel count among the LPCM triples, or 0 if the list is empty or
        /// holds no LPCM triple.
        /// </summary>
        private static int GetMaxPcmCCInCdf(List<byte> cdfValues)
        {
            int retValue = 0;
            // Only starting offsets that are multiples of 3 are read.
            for (int i = 0; i + 2 < cdfValues.Count; i += 3)
            {
                byte byte1 = cdfValues[i + 0];
                byte byte2 = cdfValues[i + 1];
                byte byte3 = cdfValues[i + 2];

                // Bits 6 to 3 of the first byte give the coding type, and bits 2 to 0 give the
                // channel count minus one. For example, 0x0F gives type value 1 and 8 channels.
                AudioCodingType codingType = (AudioCodingType)((byte1 & 0x78) >> 3);
                int maxChannelNumber = (byte1 & 0x7) + 1;

                if (codingType == AudioCodingType.LPCM)
                {
                    retValue = Math.Max(retValue, maxChannelNumber);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns FAILED if the port is invalid, if the connection fails, or if the CAP_CHNG check
        /// fails.
        /// </summary>
        public static TestResult tx_HF_5_1_35(ISourceTester tester, ICdf cdf)
        {

            tester.Log("running test HF 5-1-35 ...");

            // A port number of 0 is rejected before any tester setup is done.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            // The port is set between stopSalzburg(true) and stopSalzburg(false), with a 200 ms
            // pause after the first call.
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            // Only the low 8 bits of the CDF port number are kept. For example, 258 becomes 2.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xFF);
            tester.setPort(port);
            tester.stopSalzburg(false);


            tester.Reset();
            tester.ConfigureCapabilities(7, 0); // 1 bit + 8ch
            TestResult result = TestResult.PASSED;

            ConnectionTimingConfigsRx param = new ConnectionTimingConfigsRx();


            // The same port byte set above is passed to the connection procedure. A failure is
            // recorded, but the CAP_CHNG check still runs.
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(param, false, port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                result = TestResult.FAILED;
            }

            // Both arguments are passed as false. The outcome is merged with the connection result
            // below, so either failure fails the test.
            TestResult result_cap_chng_check = tx_HF_CapChng_Check(tester, false, false);

            if (result == TestResult.FAILED || result_cap_chng_check == TestResult.FAILED)
            {
                return TestResult.FAILED;
            }
            else
            {
                return result;
            }
        }
    }
}
