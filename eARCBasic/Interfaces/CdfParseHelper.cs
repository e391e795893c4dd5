/*
 * Turns capability fields read from an ICdf object into audio enums, speaker-name strings and byte
 * masks, and converts byte lists to and from hex or decimal text. Most Get* methods read one or
 * more CDF fields and either pick a single value (sample rate, coding type, widest channel
 * allocation) or expand packed bits through the lookup tables caListRef and speakerListRef.
 * GetCdfCompressType passes raw three-byte descriptors to ParseSAD, which splits the bit fields,
 * builds a text log and, for LPCM, packs sample-rate masks per bit width through AssignPcmCombo.
 * The class keeps no mutable state, and CDF fields of the wrong length are reported by throwing
 * Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitLogViewer;


namespace eARCBasic.Interfaces
{
    public class CdfParseHelper
    {
        /// <summary>
        /// Picks one sample rate from the CDF fields selected by option; SF_NONE is returned for an
        /// unknown option, for no set flag, or for a numeric field value that matches none of the
        /// listed rates.
        /// </summary>
        public static AudioSF GetCdfSF(ref ICdf cdf, CdfParseOption option)
        {
            AudioSF sf = AudioSF.SF_NONE;
            
            switch(option)
            {
                // The boolean flags are tested from the highest rate down, so a sink that sets
                // both the 48 and 32 flags yields SF_48_0K.
                case CdfParseOption.Fastest_2ch_Basic:
                    if(cdf.CDF_EARC_2CH_48) sf = AudioSF.SF_48_0K;
                    else if(cdf.CDF_EARC_2CH_44_1) sf = AudioSF.SF_44_1K;
                    else if(cdf.CDF_EARC_2CH_32) sf = AudioSF.SF_32_0K;
                    break;
                    
                // The field holds a rate number rather than a bitmask; only 192, 96 and 48 map to
                // a rate, so a value such as 44 leaves SF_NONE.
                case CdfParseOption.Fastest_2ch_Lpcm:
                    if(cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 192) sf = AudioSF.SF_192_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 96) sf = AudioSF.SF_96_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 48) sf = AudioSF.SF_48_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_2_CHANNEL == 0) sf = AudioSF.SF_NONE;
                    break;
                    
                case CdfParseOption.Fastest_Nch_Basic:
                    if(cdf.CDF_EARC_MULTI_CHANNEL_2CH_48) sf = AudioSF.SF_48_0K;
                    else if(cdf.CDF_EARC_MULTI_CHANNEL_2CH_44_1) sf = AudioSF.SF_44_1K;
                    else if(cdf.CDF_EARC_MULTI_CHANNEL_2CH_32) sf = AudioSF.SF_32_0K;
                    break;
                    
                case CdfParseOption.Fastest_Nch_Lpcm:
                    if(cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 192) sf = AudioSF.SF_192_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 96) sf = AudioSF.SF_96_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 48) sf = AudioSF.SF_48_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_8_CHANNEL == 0) sf = AudioSF.SF_NONE;
                    break;
                    
                // Only 96 and 48 are recognised for 16 channels; any other value leaves SF_NONE.
                case CdfParseOption.Fastest_16ch_Lpcm:
                    if(cdf.CDF_EARC_FASTEST_LPCM_16_CHANNEL == 96) sf = AudioSF.SF_96_0K;
                    if(cdf.CDF_EARC_FASTEST_LPCM_16_CHANNEL == 48) sf = AudioSF.SF_48_0K;
                    else if(cdf.CDF_EARC_FASTEST_LPCM_16_CHANNEL == 0) sf = AudioSF.SF_NONE;
                    break;
                    
                default:
                    break;
            }
            
            
            return sf;
        }
        
        
        /// <summary>
        /// Chooses a compressed coding type for layout A or B; ReferStreamHeader is returned when
        /// the relevant flags are clear and the descriptor list is empty.
        /// </summary>
        public static AudioCodingType GetCdfCompressType(ref ICdf cdf, CdfParseOptionCompress option)
        {
            AudioCodingType compType = AudioCodingType.ReferStreamHeader;
            
            switch(option)
            {
                // Slowest prefers the AC3 flag, then DTS, and only then decodes the lowest-bitrate
                // descriptor, so the descriptor is ignored whenever either flag is set.
                case CdfParseOptionCompress.Slowest_LayoutA:
                    if(cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_A) compType = AudioCodingType.AC3;
                    else if(cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A) compType = AudioCodingType.DTS;
                    else if(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count != 0)
                    {
                        // A non-empty descriptor must be exactly one three-byte descriptor;
                        // anything else throws instead of being partly decoded.
                        if(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count != 3)
                        {
                            throw new Exception("CDF value CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A has bytes count != 3!");
                        }
                        string parseLog = "";
                        int pcm2chCombo = 0, pcm8chCombo = 0;
                        // Only the coding type returned by ParseSAD is used; the log text and PCM
                        // combos it produces are discarded here.
                        compType = ParseSAD(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[0],
                                            cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[1],
                                            cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[2],
                                            out parseLog,
                                            out pcm2chCombo,
                                            out pcm8chCombo);
                    }
                    break;
                // Fastest has no flag shortcut and relies on the highest-bitrate descriptor alone.
                case CdfParseOptionCompress.Fastest_LayoutA:
                    if(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count != 0)
                    {
                        if(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Count != 3)
                        {
                            throw new Exception("CDF value CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A has bytes count != 3!");
                        }
                        string parseLog = "";
                        int pcm2chCombo = 0, pcm8chCombo = 0;
                        compType = ParseSAD(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[0],
                                            cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[1],
                                            cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A[2],
                                            out parseLog,
                                            out pcm2chCombo,
                                            out pcm8chCombo);
                    }
                    break;
                    
                case CdfParseOptionCompress.Slowest_LayoutB:
                    if(cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B) compType = AudioCodingType.AC3;
                    else if(cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B) compType = AudioCodingType.DTS;
                    else if(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count != 0)
                    {
                        if(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count != 3)
                        {
                            throw new Exception("CDF value CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B has bytes count != 3!");
                        }
                        string parseLog = "";
                        int pcm2chCombo = 0, pcm8chCombo = 0;
                        compType = ParseSAD(cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[0],
                                            cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[1],
                                            cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[2],
                                            out parseLog,
                                            out pcm2chCombo,
                                            out pcm8chCombo);
                    }
                    break;
                case CdfParseOptionCompress.Fastest_LayoutB:
                    if(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count != 0)
                    {
                        if(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count != 3)
                        {
                            throw new Exception("CDF value CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B has bytes count != 3!");
                        }
                        string parseLog = "";
                        int pcm2chCombo = 0, pcm8chCombo = 0;
                        compType = ParseSAD(cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[0],
                                            cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[1],
                                            cdf.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B[2],
                                            out parseLog,
                                            out pcm2chCombo,
                                            out pcm8chCombo);
                    }
                    break;
                default:
                    break;
            }
            
            return compType;
        }
        
        /// <summary>
        /// Returns the allocation from the CDF list whose speaker string has the most
        /// comma-separated entries, starting from CA_2_0_CH as the baseline.
        /// </summary>
        public static AudioCA GetCdfMaxCA(ref ICdf cdf)
        {
            AudioCA ca = AudioCA.CA_2_0_CH;
            
            for(int i = 0; i < cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST.Count; i++)
            {
                byte curPick = cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST[i];
                // Codes past the end of CA2SpeakerStrings are skipped silently here, while
                // GetCdfCAList throws on them.
                if(curPick < UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings.Length)
                {
                    string speakerList = UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[curPick];
                    // The comparison is strictly greater, so among allocations with equal entry
                    // counts the first one listed, or the baseline, is kept.
                    if(speakerList.Split(new char[]{','}).Length > UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings[(int)ca].Split(new char[]{','}).Length)
                    {
                        ca = (AudioCA)curPick;
                    }
                }
            }
            
            return ca;
        }
        
        /// <summary>
        /// Names indexed by bit position in the 16-channel speaker mask; entry i is selected by bit
        /// i, and pairs such as "FL/FR" stand for one bit.
        /// </summary>
        public static readonly string[] caListRef =  
        {
            "FL/FR",
            "LFE1",
            "FC",
            "BL/BR",
            "BC",
            "FLC/FRC",
            "RLC/RRC",
            "FLW/FRW",
            "TpFL/TpFR",
            "TpC",
            "TpFC",
            "LS/RS",
            "LFE2",
            "TpBC",
            "SiL/SiR",
            "TpSiL/TpSiR",
            "TpBL/TpBR",
            "BtFC",
            "BtFL/BtFR",
            "TpLS/TpRS"
        };
        
        /// <summary>
        /// Lists the speakers named in the three-byte 16-channel LPCM speaker field; any other
        /// length throws.
        /// </summary>
        public static string GetCdfCA16ListString(ref ICdf cdf)
        {
            string value = "";
            
            if(cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count != 3)
            {
                throw new Exception("CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM has invalid length, should be 3!");
            }
            
            byte byte0 = cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[0];
            byte byte1 = cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[1];
            byte byte2 = cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[2];
            
            // byte0 is the low byte, so bit 0 of byte0 is bit 0 of the map and bit 0 of byte2 is
            // bit 16.
            int SadBitMap = ((int)byte2 << 16) | ((int)byte1 << 8) | ((int)byte0);
            
            // Only bits 0 to 19 have names; bits 20 to 23 are ignored. Names are concatenated with
            // no separator, so byte0 = 0x05 gives "FL/FR" followed by "FC", i.e. "FL/FRFC".
            for(int i = 0; i < 20; i++)
            {
                if((SadBitMap & (0x1 << i)) != 0)
                {
                    value += caListRef[i];
                }
            }
            
            return value;
        }//GetCdfCA16ListString
        
        /// <summary>
        /// Speaker names indexed by the 5-bit speaker code read from the speaker location data
        /// block.
        /// </summary>
        public static readonly string[] speakerListRef =  
        {
            "FL",
            "FR",
            "FC",
            "LFE1",
            "BL",
            "BR",
            "FLc",
            "FRc",
            "BC",
            "LFE2",
            "SiL",
            "SiR",
            "TpFL",
            "TpFR",
            "TpFC",
            "TpC",
            "TpBL",
            "TpBR",
            "TpSiL",
            "TpSiR",
            "TpBC",
            "BtFC",
            "BtFL",
            "BtFR",
            "FLw",
            "FRw",
            "LS",
            "RS"
        };
        
        /// <summary>
        /// Walks the speaker location block record by record and concatenates the speaker name of
        /// each record with no separator.
        /// </summary>
        public static string GetCdfCA32ListString(ref ICdf cdf)
        {
            string value = "";
            byte spkByte;
            
            for(int i = 0; i < cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count; i++)
            {
                spkByte = cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK[i];
                
                // Every record needs at least a second byte, so a lone trailing byte throws.
                if(i+1 >= cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count)
                {
                    throw new Exception(string.Format("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK has bad value after byte[{0}] = 0x{1:x2}!", i, spkByte));
                }
                
                // The name comes from the low five bits of the byte after the record's first byte.
                value += speakerListRef[cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK[i+1] & 0x1f];
                
                //Check if next byte is continuing
                if((spkByte & 0x40) == 0)
                {
                    //Last byte of this speaker
                    
                    i += 1;
                }
                else
                {
                    //more speaker following
                    if(i+4 >= cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count)
                    {
                        // When bit 0x40 of the first byte is set the record is five bytes long, so
                        // at least four more bytes must follow or the block is rejected.
                        throw new Exception(string.Format("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK has bad value after byte[{0}] = 0x{1:x2}!", i, spkByte));
                    }
                    
                    // Together with the loop's i++, this advances five bytes; the short-record
                    // branch advances two bytes.
                    i += 4;
                }
            }//for
            
            return value;
        }//GetCdfCA32ListString
        
        /// <summary>
        /// Walks the same record layout as GetCdfCA32ListString but gathers speaker codes into a
        /// 32-bit mask and returns it as four bytes, low byte first.
        /// </summary>
        public static List<byte> GetCdfCA32IndexBytes(ref ICdf cdf)
        {
            List<byte> indexBytes = new List<byte>();
            int spkByte4 = 0;
            byte spkByte;
            int spkIndex = 0;
            
            for(int i = 0; i < cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count; i++)
            {
                spkByte = cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK[i];
                
                if(i+1 >= cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count)
                {
                    throw new Exception(string.Format("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK has bad value after byte[{0}] = 0x{1:x2}!", i, spkByte));
                }
                
                // Here the code is the low five bits of the record's first byte, giving a bit
                // position from 0 to 31.
                spkIndex = spkByte & 0x1f ;
                
                // Repeated codes set the same bit again, so duplicates do not change the mask.
                spkByte4 = spkByte4 | (0x1 << spkIndex);
                
                //Check if next byte is continuing
                if((spkByte & 0x40) == 0)
                {
                    //Last byte of this speaker
                    
                    i += 1;
                }
                else
                {
                    //more speaker following
                    if(i+4 >= cdf.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Count)
                    {
                        throw new Exception(string.Format("CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK has bad value after byte[{0}] = 0x{1:x2}!", i, spkByte));
                    }
                    
                    i += 4;
                }
            }//for
            
            // Example: a single code of 2 gives mask 0x4 and the bytes 04 00 00 00.
            indexBytes.Add((byte)(spkByte4 & 0xff));
            indexBytes.Add((byte)((spkByte4 & 0xff00) >> 8));
            indexBytes.Add((byte)((spkByte4 & 0xff0000) >> 16));
            // 0xff000000 is a uint literal, so the expression is evaluated as long; a code of 31,
            // which makes spkByte4 negative, still yields 0x80 in this top byte.
            indexBytes.Add((byte)((spkByte4 & 0xff000000) >> 24));
            
            return indexBytes;
        }
        
        /// <summary>
        /// Returns every allocation code in the CDF list in order, duplicates included; it is
        /// stricter than GetCdfMaxCA and throws rather than skipping bad input.
        /// </summary>
        public static List<AudioCA> GetCdfCAList(ref ICdf cdf)
        {
            List<AudioCA> caList = new List<AudioCA>();
            
            for(int i = 0; i < cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST.Count; i++)
            {
                byte curCa = cdf.CDF_EARC_CHANNEL_ALLOCATION_LIST[i];
                
                // Any code without an entry in CA2SpeakerStrings aborts the whole list.
                if(curCa >= UserQueryDialog.ChannelAllocDialog.CA2SpeakerStrings.Length)
                {
                    throw new Exception(string.Format("Error : Invalid Channel Allocation value 0x{0:x2} in CDF_EARC_CHANNEL_ALLOCATION_LIST.", curCa));
                }
                
                caList.Add((AudioCA)curCa);
            }
            
            // An empty list is an error, so callers always get at least one allocation.
            if(caList.Count == 0)
            {
                throw new Exception("Error : found no valid CA value in CDF_EARC_CHANNEL_ALLOCATION_LIST.");
            }
            
            return caList;
        }
        
        /// <summary>
        /// Decodes a three-byte short audio descriptor, returns its coding type and fills a text
        /// log; Pcm2chCombo and Pcm8chCombo are non-zero only for LPCM with two or eight channels.
        /// </summary>
        public static AudioCodingType ParseSAD(byte b1, byte b2, byte b3, out string parseLog, out int Pcm2chCombo, out int Pcm8chCombo)
        {
            Pcm2chCombo = 0;
            Pcm8chCombo = 0;
            parseLog = "";
            // Bits 6..3 of b1 hold the coding type; bit 7 is masked off.
            AudioCodingType act = (AudioCodingType)((b1>>3) & 0xf);
            // The low three bits store the channel count minus one, so b1 = 0x09 gives type code 1
            // and cmax 2, and the range is 1 to 8.
            int cmax = (b1 & 7) + 1;
            int sf = b2 & 0x7f;
            int bw2 = b3 & 0x7;
            // b3 is read three ways depending on the type: low three bits as a bit-width mask,
            // upper five bits as the extended type code, or the whole byte as a bit-rate value.
            ExtAudioCodingType extCodeType = (ExtAudioCodingType)(b3>>3);
            
            // The header line is always added, so the log is never empty before the trailing line
            // break is trimmed.
            parseLog += " > -- > \r\n";
            if(AudioCodingType.ExtCodeType != act)
                parseLog += string.Format(" > -- > Audio Data Block (Hex) : {0:X2} {1:X2} {2:X2} - {3}\r\n", b1, b2, b3, act);
            else
                parseLog += string.Format(" > -- > Audio Data Block (Hex) : {0:X2} {1:X2} {2:X2} - {3}\r\n", b1, b2, b3, extCodeType);
            
            // Lists sample rates for the basic types from LPCM to WWAPro and for the extended AAC,
            // AAC+ and 3D-audio LPCM codes in the listed ranges.
            if((AudioCodingType.LPCM <= act && act <= AudioCodingType.WWAPro) ||
                (AudioCodingType.ExtCodeType == act && 
                  ( (ExtAudioCodingType.MPEG4_HE_AAC <= extCodeType && extCodeType <= ExtAudioCodingType.MPEG4_AAC_LC) ||
                     ExtAudioCodingType.MPEG4_HE_AAC_Plus == extCodeType ||
                    (ExtAudioCodingType.MPEG4_AAC_LC_Plus <= extCodeType && extCodeType <= ExtAudioCodingType.LPCM_3D_Audio)
                  )
                )
              )
            {
                parseLog += string.Format(" > -- >   Sample Rate supports : {0}\r\n", GetSampleRateSupported(sf));
            }
            
            // Bit widths are only meaningful for plain LPCM and 3D-audio LPCM.
            if( AudioCodingType.LPCM == act || 
                (AudioCodingType.ExtCodeType == act && ExtAudioCodingType.LPCM_3D_Audio == extCodeType)
              )
            {
                parseLog += string.Format(" > -- >   Bit Width supports   : {0}\r\n", GetBitWidthSupported(bw2));
            }
            
            // For AC3 through ATRAC the whole of b3 is scaled by 8, so b3 = 0x50 (80) logs 640.
            if(AudioCodingType.AC3 <= act && act <= AudioCodingType.ATRAC)
            {
                parseLog += string.Format(" > -- >   Maximum Bit Rate     : {0} kHz\r\n", b3*8);
            }
            
            // This extended range differs from the sample-rate one above: it stops at
            // MPEG4_AAC_LC_Plus and so excludes codes beyond it such as LPCM_3D_Audio.
            if((AudioCodingType.LPCM <= act && act <= AudioCodingType.WWAPro) ||
                (AudioCodingType.ExtCodeType == act && 
                  ( (ExtAudioCodingType.MPEG4_HE_AAC <= extCodeType && extCodeType <= ExtAudioCodingType.MPEG4_AAC_LC) ||
                    (ExtAudioCodingType.MPEG4_HE_AAC_Plus <= extCodeType && extCodeType <= ExtAudioCodingType.MPEG4_AAC_LC_Plus)
                  )
                )
              )
            {
                parseLog += string.Format(" > -- >   Channel Count Max    : {0:d}\r\n", cmax);
            }
            
            // Every line ends in "\r\n", so removing the last two characters drops only the final
            // line break.
            if(parseLog.Length > 2)
            {
                parseLog = parseLog.Remove(parseLog.Length - 2);
            }
            
            // Other channel counts such as 6 leave both combos at zero even for LPCM.
            if(AudioCodingType.LPCM == act)
            {
                if(cmax == 2)
                {
                    Pcm2chCombo = AssignPcmCombo(b2, b3);
                }
                else if(cmax == 8)
                {
                    Pcm8chCombo = AssignPcmCombo(b2, b3);
                }
            }
            
            return act;
        }
        
        /// <summary>
        /// Returns the highest rate whose bit is set in the 7-bit rate mask; e.g. 0x07 gives
        /// SF_48_0K.
        /// </summary>
        public static AudioSF GetAudioSFSupported(int sfCombo)
        {
            if((sfCombo & 0x40) != 0) 
                return AudioSF.SF_192_0K;
            if((sfCombo & 0x20) != 0) 
                return AudioSF.SF_176_4K;
            if((sfCombo & 0x10) != 0) 
                return AudioSF.SF_96_0K;
            if((sfCombo & 0x08) != 0) 
                return AudioSF.SF_88_2K;
            if((sfCombo & 0x04) != 0) 
                return AudioSF.SF_48_0K;
            if((sfCombo & 0x02) != 0) 
                return AudioSF.SF_44_1K;
            if((sfCombo & 0x01) != 0) 
                return AudioSF.SF_32_0K;
            // Zero means no rate at all.
            if(sfCombo == 0) 
                return AudioSF.SF_NONE;
            // Reached only when the mask is non-zero but has no bits in 0x01..0x40, such as 0x80.
            return AudioSF.SF_MAXIMUM_UNKNOWN;
        }
        
        /// <summary>
        /// Builds a pipe-separated list from highest to lowest rate, e.g. 0x06 gives "| 48k | 44.1k
        /// | "; an empty mask yields just "| ".
        /// </summary>
        private static string GetSampleRateSupported(int sfCombo)
        {
            string physSF = "| ";
            if((sfCombo & 0x40) != 0) physSF += "192k | ";
            if((sfCombo & 0x20) != 0) physSF += "176.4k | ";
            if((sfCombo & 0x10) != 0) physSF += "96k | ";
            if((sfCombo & 0x08) != 0) physSF += "88.2k | ";
            if((sfCombo & 0x04) != 0) physSF += "48k | ";
            if((sfCombo & 0x02) != 0) physSF += "44.1k | ";
            if((sfCombo & 0x01) != 0) physSF += "32k | ";
            
            return physSF;
        }
        
        /// <summary>
        /// Same layout as GetSampleRateSupported for the three bit-width flags, widest first.
        /// </summary>
        private static string GetBitWidthSupported(int bitWidth)
        {
            string physicsBw2;
            
            physicsBw2 = "| ";
            if((bitWidth & 0x4) != 0) physicsBw2 += "24b | ";
            if((bitWidth & 0x2) != 0) physicsBw2 += "20b | ";
            if((bitWidth & 0x1) != 0) physicsBw2 += "16b | ";
            
            return physicsBw2;
        }
        
        /// <summary>
        /// Places the sample-rate mask b2 in one byte slot per supported bit width: 16-bit in bits
        /// 16..23, 20-bit in bits 8..15, 24-bit in bits 0..7.
        /// </summary>
        private static int AssignPcmCombo(int b2, int b3)
        {
            int PcmCombo = 0;
            
            // Example: b2 = 0x07 with b3 = 0x05 (16 and 24 bits) gives 0x070007; b2 is used whole,
            // without the 0x7f mask applied in ParseSAD.
            if((b3 & 0x01) != 0)//b16
            {
                PcmCombo |= b2 << 16;
            }
            if((b3 & 0x02) != 0)//b20
            {
                PcmCombo |= b2 << 8;
            }
            if((b3 & 0x04) != 0)//b24
            {
                PcmCombo |= b2;
            }
            
            return PcmCombo;
        }
        
        /// <summary>
        /// Reads every "0x" followed by exactly two hex digits, in order; null gives an empty list
        /// and the text between tokens is ignored.
        /// </summary>
        public static List<byte> String2Bytes(string strIn)
        {
            List<byte> bytesOut = new List<byte>();
            
            if(null == strIn) 
            {
                return bytesOut;
            }
            
            string subStr = strIn;
            
            // The search is case-sensitive, so "0X1A" is not recognised.
            while(-1 != subStr.IndexOf("0x"))
            {
                try
                {
                    // A token with fewer than two valid hex digits, such as "0x5," or "0x" at the
                    // end of the string, throws here and is skipped without adding a byte.
                    byte value = Convert.ToByte(subStr.Substring(subStr.IndexOf("0x")+2, 2), 16);
                    bytesOut.Add(value);
                }
                catch(Exception)
                {
                }
                finally
                {
                    // Advancing past "0x" in finally runs even after a parse failure, which is
                    // what guarantees the loop ends.
                    subStr = subStr.Substring(subStr.IndexOf("0x")+2);
                }
            }
            return bytesOut;
        }
        
        /// <summary>
        /// Writes each byte as "0xNN, ", leaving a trailing separator; String2Bytes reads this
        /// format back unchanged.
        /// </summary>
        public static string Bytes2String(List<byte> bytesIn)
        {
            string strOut = "";
            
            foreach(byte myb in bytesIn)
            {
                strOut += string.Format("0x{0:X2}, ", myb);
            }
            
            return strOut;
        }
        
        /// <summary>
        /// Parses decimal numbers split by space, comma, period, colon or tab into bytes.
        /// </summary>
        public static List<byte> String2BytesDecimal(string strIn)
        {
            char[] seperator = { ' ', ',', '.', ':', '\t'};
            List<byte> bytesOut = new List<byte>();
            // Consecutive separators produce empty tokens, which the catch block skips.
            string[] strArray = strIn.Split(seperator);
            for(int i = 0; i < strArray.Length; i++)
            try
            {
                int value = Convert.ToInt32(strArray[i], 10);
                bytesOut.Add((byte)value);
            }
            catch(Exception)
            {
                // Empty tokens fail Convert.ToInt32 and are skipped, so "1, 2" parses as two
                // bytes.
                if(strArray[i] == "") 
                {
                    continue;
                }
                // Any other bad token shows a warning and returns only the bytes parsed before it.
                System.Windows.MessageBox.Show("Other_HDMI_Ports field is not correct.  Shoud be numberic with separated comma","Warning");
                return bytesOut;
            }
            return bytesOut;
        }
        
        /// <summary>
        /// Writes each byte in decimal followed by ", "; String2BytesDecimal reads this back, since
        /// the trailing separators become skipped empty tokens.
        /// </summary>
        public static string Bytes2StringDecimal(List<byte> bytesIn)
        {
            string strOut = "";
            
            foreach(byte myb in bytesIn)
            {
                strOut += string.Format("{0}, ", myb);
            }
            
            return strOut;
        }
    }
}
