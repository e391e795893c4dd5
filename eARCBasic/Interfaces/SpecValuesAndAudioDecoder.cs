/*
 * Checks and decodes a captured audio stream made of 64-bit words, and also holds the timing
 * ranges, register offsets, bit masks and DDC command flags used with it. Each word is one
 * subframe: a preamble in the top eight bits and 56 bi-phase cells below it. DecodeAudio walks the
 * words in order and checks the preambles, cell runs, parity, the V bit and the ECC of each word
 * pair. It passes each word's channel status bit to FillCsBits, which builds one left and one
 * right AudInfor per 384-word block. Distinct blocks are kept. The first left block then gives the
 * type, layout and mute state through GetAudTypeFromCs and GetAudLoFromCs. The static _savePath,
 * set beforehand through SetAudSavePath, turns on a text dump of every word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// A range with a typical value. The fields are public and writable, and the SpecValues
    /// instances are shared statics whose readonly modifier protects only the reference, so a write
    /// to a field changes the value for every reader.
    /// </summary>
    public class ParamMaxMin
    {
        public int Minimum;
        public int Maximum;
        public int Typical;

        /// <summary>
        /// Typical is the integer midpoint, truncated: (9, 11) gives 10, (0, 50) gives 25, (250,
        /// 300) gives 275 and (3, 11) gives 7.
        /// </summary>
        public ParamMaxMin(int min, int max)
        {
            Minimum = min;
            Maximum = max;
            Typical = (Minimum + Maximum) / 2;
        }
        /// <summary>
        /// typ is stored as given, with no check that it lies between min and max.
        /// </summary>
        public ParamMaxMin(int min, int max, int typ)
        {
            Minimum = min;
            Maximum = max;
            Typical = typ;
        }
    }

    /// <summary>
    /// Several names share a value: HDCP_ID and STATUS_ID are both 0x74, BIT_EARC_HPD and
    /// BIT_HDMI_HPD are both 0x1, and the CHNG and CHNG_CONF masks match. A raw value therefore
    /// can't tell which name was meant.
    /// </summary>
    public class SpecValues
    {
        public const byte HDCP_ID = 0x74;
        public const byte STATUS_ID = 0x74;
        public const byte E_EDID_ID = 0xA0;
        public const byte SINK_STATUS_OFFSET = 0xD0;
        public const byte SOURCE_STATUS_OFFSET = 0xD1;
        public const byte ERX_OFFSET = 0xD2;
        public const byte ERX_REQ_OFFSET = 0xD3;
        public const byte BIT_EARC_HPD = 0x1;
        public const byte BIT_CAP_CHNG = 0x8;
        public const byte BIT_STAT_CHNG = 0x10;
        public const byte BIT_HDMI_HPD = 0x1;
        public const byte BIT_CAP_CHNG_CONF = 0x8;
        public const byte BIT_STAT_CHNG_CONF = 0x10;
        public const byte BIT_EARC_VALID = 0x80;

        // trx - 0.5s - 2s
        public readonly static ParamMaxMin Trx_conn_start = new ParamMaxMin(0, 200);  // mS
        /// <summary>
        /// Receiver comma widths accept 9..11, typical 10. The Ttx pair below accepts the wider
        /// 8..12.
        /// </summary>
        public readonly static ParamMaxMin Trx_conn_comma_on = new ParamMaxMin(9, 11); // bit count
        public readonly static ParamMaxMin Trx_conn_comma_off = new ParamMaxMin(9, 11);// bit count
        public readonly static ParamMaxMin Trx_earc_valid_exit = new ParamMaxMin(0, 50);
        public readonly static ParamMaxMin Trx_disconn = new ParamMaxMin(0, 50); // R pull RTP low >= 50uS
        /// <summary>
        /// Typical 275, from the two-argument midpoint.
        /// </summary>
        public readonly static ParamMaxMin Trx_timeout = new ParamMaxMin(250, 300);

        // ttx - 0.5s - 2s
        public readonly static ParamMaxMin Ttx_conn_start = new ParamMaxMin(0, 50);  // mS
        public readonly static ParamMaxMin Ttx_conn_comma_on = new ParamMaxMin(8, 12); // bit count
        public readonly static ParamMaxMin Ttx_conn_comma_off = new ParamMaxMin(8, 12);// bit count 8..12
        /// <summary>
        /// Typical 7. Ttx_conn_earc_valid below gets 4.
        /// </summary>
        public readonly static ParamMaxMin Ttx_conn_comma_count = new ParamMaxMin(3, 11); // bit count 8..12
        public readonly static ParamMaxMin Ttx_conn_earc_valid = new ParamMaxMin(1, 7);	// TX/TTX drive eARC_Valid to test if RX/TRX is connected.
        public readonly static ParamMaxMin Ttx_timeout = new ParamMaxMin(450, 500);
        public readonly static ParamMaxMin Ttx_disconn = new ParamMaxMin(0, 50); // R pull RTP high >= 50uS

        // bit period valid range = 1000 +-5(midclock)
        public readonly static ParamMaxMin TeARC_Bit_CM = new ParamMaxMin(950, 1050);
        /// <summary>
        /// Each half of TeARC_Bit_CM: 475..525 against 950..1050, with typicals 500 and 1000.
        /// </summary>
        public readonly static ParamMaxMin TeARC_TGL_CM = new ParamMaxMin(475, 525);

        // CM 5..25 nomial 5000
        public readonly static ParamMaxMin TeARC_CM_TURNOVER = new ParamMaxMin(5000, 25000, 5000);
        /// <summary>
        /// The explicit typical of 5000 equals the minimum. The two-argument form would have given
        /// 15000.
        /// </summary>
        public readonly static ParamMaxMin TeARC_CM_RESPONSE = new ParamMaxMin(5000, 25000, 5000);

        // eARC HeartBeat bit timing detect
        public readonly static ParamMaxMin THeartBeat = new ParamMaxMin(45, 55);      // mS

        /// <summary>
        /// Typical 125. THeartBeat, declared just above, must stay ahead of THDMI_HPD_LOW, which
        /// reads THeartBeat.Maximum while static fields are initialised in text order. That gives a
        /// range of 155..1000 with typical 577, and reordering would dereference a null field.
        /// </summary>
        public readonly static ParamMaxMin TLost_HeartBeat = new ParamMaxMin(120, 130);		// ms (3*THeartBeat.Max)

        // start detect TEARC_HPD_LOW after received 3 times heart beat or TLost_HeartBeat timeout
        // reset means eARC HPD RX pulled eARC HPD low 
        // For FIRST_TRANSITION_TIMER(overall 18 secs!), the TX starts when it detects a change of eARC HPD state
        public readonly static ParamMaxMin TEARC_HPD_LOW = new ParamMaxMin(100, 1000);        // ms
        // start detect THDMI_HPD_LOW after eARC HPD RX is high
        // reset means HDMI HPD RX pulled HDMI HPD low
        public readonly static ParamMaxMin THDMI_HPD_LOW = new ParamMaxMin(100 + THeartBeat.Maximum, 1000);      // ms

        /// <summary>
        /// These ranges start at 0, so the typicals are half the maximum: 500 here, and 550, 550
        /// and 1000 for the next three.
        /// </summary>
        public readonly static ParamMaxMin TEDID_READY = new ParamMaxMin(0, 1000);     // ms
        public readonly static ParamMaxMin TEARC_LAT_ADJ_RANGE = new ParamMaxMin(100, 1000);  // ms time we can wait for latency rejustment
        public readonly static ParamMaxMin TEARC_TX_FORMAT_CHG = new ParamMaxMin(100, 1000);	// ms time we can wait send TX_STATUS after Audio format change
        public readonly static ParamMaxMin TeARC_CDS_RD_MAX = new ParamMaxMin(0, 2000);		//2.0 seconds - Max wait time for an attached Sink to copy the updated CDS.

        // pulse width check
        public readonly static ParamMaxMin Tcec_start_low = new ParamMaxMin(3500, 3900, 3700);  //4460
        public readonly static ParamMaxMin Tcec_start_hi = new ParamMaxMin(4300, 4700, 4500);  // 3540
        public readonly static ParamMaxMin Tcec_bit0_low = new ParamMaxMin(1300, 1700, 1500);  // 1540
        public readonly static ParamMaxMin Tcec_bit1_low = new ParamMaxMin(400, 800, 600);  //   440
        public readonly static ParamMaxMin Tcec_bits_hi = new ParamMaxMin(2050, 2750, 2400);
        /// <summary>
        /// No explicit typical, so it is 1050.
        /// </summary>
        public readonly static ParamMaxMin Tcec_sample_win = new ParamMaxMin(850, 1250);  //  909uS
    }

    /// <summary>
    /// Each flag is a separate single bit from 0x1 to 0x40, so flags can be ORed together and
    /// tested with &amp;; READ | ACK | STOP is 0x25.
    /// </summary>
    public class DDC_CMD
    {
        public const byte READ = 0x1;
        public const byte WRITE = 0x2;
        public const byte ACK = 0x4;
        public const byte NACK = 0x8;
        public const byte CONT = 0x10;
        public const byte STOP = 0x20;
        public const byte RETRY = 0x40;
    }

    /// <summary>
    /// Channel status of one 192-bit block for one side. FillCsBits ORs each field in bit by bit,
    /// and EqualTo compares two blocks.
    /// </summary>
    public class AudInfor
    {
        /// <summary>
        /// Five status bits land here (indices 0, 1, 3, 4 and 5, mapped to bits 0..4).
        /// GetAudTypeFromCs reads the result.
        /// </summary>
        public Int32 aud_format;    // origin audio format or type
        public Byte aud_format_ex;
        public Byte layout;         // speaker layout
        /// <summary>
        /// Seven bytes, filled from status indices 136..191, which is 56 bits.
        /// </summary>
        public byte[] aif;          // audio infor frame
        public byte catalog_code;
        public byte source_num;
        public byte channel_num;
        public Byte sample_freq;
        public Byte clock_accuracy;
        public Byte original_sf;
        public bool hbra;           // audio is high bit rate audio packet
        public Byte channel_alloc;  // used in AIF data block
        public Byte lfe_level;      // used in AIF data block
        public Byte channel_count;  // actual sample pair in a bi-phase capture frame
        public Byte cap_index;      // start index in capture data
        /// <summary>
        /// Every received bit in arrival order, including bits no field uses. Only the mismatch log
        /// reads it.
        /// </summary>
        public List<bool> bits;     // channel stat saved

        // default ctor
        public AudInfor()
        {
            // Starts zeroed with fresh arrays, so FillCsBits can OR into it.
            Clear();
        }

        // copy ctor / clone
        public AudInfor(ref AudInfor another)
        {
            // Clones aif and bits, so a stored snapshot shares no array with the working instance
            // that is refilled later. another.aif and another.bits must not be null, which Clear
            // ensures.
            aud_format = another.aud_format;
            catalog_code = another.catalog_code;
            source_num = another.source_num;
            channel_num = another.channel_num;
            sample_freq = another.sample_freq;
            clock_accuracy = another.clock_accuracy;
            aud_format_ex = another.aud_format_ex;
            original_sf = another.original_sf;
            layout = another.layout;
            hbra = another.hbra;
            channel_alloc = another.channel_alloc;
            lfe_level = another.lfe_level;
            channel_count = another.channel_count;
            cap_index = another.cap_index;
            aif = (Byte[])another.aif.Clone();
            bits = new List<Boolean>(another.bits.ToArray());
        }

        /// <summary>
        /// Zeroing is required because FillCsBits only ORs bits in; a 1 left from the previous
        /// block would survive into the next one. Fresh arrays also detach earlier copies.
        /// </summary>
        public void Clear()
        {
            catalog_code = 0x0;
            aud_format = 0x0;
            source_num = 0x0;
            channel_num = 0x0;
            sample_freq = 0x0;
            clock_accuracy = 0x0;
            aud_format_ex = 0x0;
            original_sf = 0x0;
            layout = 0x0;
            hbra = false;
            channel_alloc = 0x0;
            lfe_level = 0x0;
            channel_count = 0x0;
            cap_index = 0x0;
            // audio infor frame
            aif = new Byte[7];

            bits = new List<Boolean>();
        }

        /// <summary>
        /// Compares every scalar field and aif by content, but not bits. Blocks that differ only at
        /// unmapped indices (2, 6, 7, 40..43, 48, 49 and 65..135) compare equal. A null cmp throws.
        /// </summary>
        public bool EqualTo(AudInfor cmp)
        {
            if (aud_format == cmp.aud_format
                && catalog_code == cmp.catalog_code
                && source_num == cmp.source_num
                && channel_num == cmp.channel_num
                && sample_freq == cmp.sample_freq
                && clock_accuracy == cmp.clock_accuracy
                && aud_format_ex == cmp.aud_format_ex
                && original_sf == cmp.original_sf
                && layout == cmp.layout
                && hbra == cmp.hbra
                && channel_alloc == cmp.channel_alloc
                && lfe_level == cmp.lfe_level
                && channel_count == cmp.channel_count
                && cap_index == cmp.cap_index
                && aif.SequenceEqual(cmp.aif)
                )
            { 
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Kept as ints in eccCorrect. NOT_CHECKED, value 0, is the starting fill.
    /// </summary>
    public enum ECC_RESULTS { NOT_CHECKED, NO_DATA, CORRECT, INCORRECT }

    public class AudioDecoder
    {
        /// <summary>
        /// Puts one channel status bit at block position sampleIndex (0..191) into the left or
        /// right AudInfor. At position 0 only the side being written is cleared; the other side is
        /// cleared when its own position-0 word arrives. Positions with no case add the bit to bits
        /// only.
        /// </summary>
        private static void FillCsBits(byte csBit, int sampleIndex, bool subframe0, ref AudInfor csL, ref AudInfor csR)
        {
            if (sampleIndex == 0)
            {
                if (subframe0)
                {
                    csL.Clear();
                }
                else
                {
                    csR.Clear();
                }
            }

            switch (sampleIndex)
            {
                case 0:
                case 1:
                case 3:
                case 4:
                case 5:
                    if (subframe0)
                    {
                        // Positions 0 and 1 map to bits 0 and 1, and 3..5 map to bits 2..4,
                        // skipping position 2. Position 5 alone gives 16, positions 4 and 5 give
                        // 24, and positions 1 and 3 give 6.
                        csL.aud_format |= (csBit << (sampleIndex < 2 ? sampleIndex : sampleIndex - 1));
                    }
                    else
                    {
                        csR.aud_format |= (csBit << (sampleIndex < 2 ? sampleIndex : sampleIndex - 1));
                    }
                    break;
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                    if (subframe0)
                    {
                        // Fields are filled least significant bit first: position 8 becomes bit 0
                        // and position 15 becomes bit 7.
                        csL.catalog_code |= (byte)(csBit << (sampleIndex - 8));
                    }
                    else
                    {
                        csR.catalog_code |= (byte)(csBit << (sampleIndex - 8));
                    }
                    break;
                case 16:
                case 17:
                case 18:
                case 19:
                    if (subframe0)
                    {
                        csL.source_num |= (byte)(csBit << (sampleIndex - 16));
                    }
                    else
                    {
                        csR.source_num |= (byte)(csBit << (sampleIndex - 16));
                    }
                    break;
                case 20:
                case 21:
                case 22:
                case 23:
                    if (subframe0)
                    {
                        csL.channel_num |= (byte)(csBit << (sampleIndex - 20));
                    }
                    else
                    {
                        csR.channel_num |= (byte)(csBit << (sampleIndex - 20));
                    }
                    break;
                case 24:
                case 25:
                case 26:
                case 27:
                    if (subframe0)
                    {
                        csL.sample_freq |= (byte)(csBit << (sampleIndex - 24));
                    }
                    else
                    {
                        csR.sample_freq |= (byte)(csBit << (sampleIndex - 24));
                    }
                    break;
                case 28:
                case 29:
                case 30:
                case 31:
                    if (subframe0)
                    {
                        csL.clock_accuracy |= (byte)(csBit << (sampleIndex - 28));
                    }
                    else
                    {
                        csR.clock_accuracy |= (byte)(csBit << (sampleIndex - 28));
                    }
                    break;
                case 32:
                case 33:
                case 34:
                case 35:
                    if (subframe0)
                    {
                        csL.aud_format_ex |= (byte)(csBit << (sampleIndex - 32));
                    }
                    else
                    {
                        csR.aud_format_ex |= (byte)(csBit << (sampleIndex - 32));
                    }
                    break;
                case 36:
                case 37:
                case 38:
                case 39:
                    if (subframe0)
                    {
                        csL.original_sf |= (byte)(csBit << (sampleIndex - 36));
                    }
                    else
                    {
                        csR.original_sf |= (byte)(csBit << (sampleIndex - 36));
                    }
                    break;
                case 44:
                case 45:
                case 46:
                case 47:
                    if (subframe0)
                    {
                        csL.layout |= (byte)(csBit << (sampleIndex - 44));
                    }
                    else
                    {
                        csR.layout |= (byte)(csBit << (sampleIndex - 44));
                    }
                    break;
                case 50:
                    if (subframe0)
                    {
                        // A single flag at position 50, assigned rather than ORed.
                        csL.hbra = ((csBit == 0) ? false : true);
                    }
                    else
                    {
                        csR.hbra = ((csBit == 0) ? false : true);
                    }
                    break;
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 56:
                case 57:
                case 58:
                    if (subframe0)
                    {
                        // Eight positions, 51..58, fill a full byte.
                        csL.channel_alloc |= (byte)(csBit << (sampleIndex - 51));
                    }
                    else
                    {
                        csR.channel_alloc |= (byte)(csBit << (sampleIndex - 51));
                    }
                    break;
                case 59:
                case 60:
                    if (subframe0)
                    {
                        csL.lfe_level |= (byte)(csBit << (sampleIndex - 59));
                    }
                    else
                    {
                        csR.lfe_level |= (byte)(csBit << (sampleIndex - 59));
                    }
                    break;
                case 61:
                case 62:
                case 63:
                case 64:
                    if (subframe0)
                    {
                        // Positions 61..64 give a 4-bit count.
                        csL.channel_count |= (byte)(csBit << (sampleIndex - 61));
                    }
                    else
                    {
                        csR.channel_count |= (byte)(csBit << (sampleIndex - 61));
                    }
                    break;
                case 136:
                case 137:
                case 138:
                case 139:
                case 140:
                case 141:
                case 142:
                case 143:
                case 144:
                case 145:
                case 146:
                case 147:
                case 148:
                case 149:
                case 150:
                case 151:
                case 152:
                case 153:
                case 154:
                case 155:
                case 156:
                case 157:
                case 158:
                case 159:
                case 160:
                case 161:
                case 162:
                case 163:
                case 164:
                case 165:
                case 166:
                case 167:
                case 168:
                case 169:
                case 170:
                case 171:
                case 172:
                case 173:
                case 174:
                case 175:
                case 176:
                case 177:
                case 178:
                case 179:
                case 180:
                case 181:
                case 182:
                case 183:
                case 184:
                case 185:
                case 186:
                case 187:
                case 188:
                case 189:
                case 190:
                case 191:
                    // Example: position 154 gives offset 18, so byte 2, bit 2. Position 146 is
                    // byte 1, bit 2, which DecodeAudio reads as mute.
                    int byteIndex = (sampleIndex - 136) / 8;
                    int bitIndex = (sampleIndex - 136) % 8;
                    if (subframe0)
                    {
                        csL.aif[byteIndex] |= (byte)(csBit << bitIndex);
                    }
                    else
                    {
                        csR.aif[byteIndex] |= (byte)(csBit << bitIndex);
                    }
                    break;
            }

            if (subframe0)
            {
                // Runs for every position, so a block that starts at position 0 and completes
                // holds 192 entries.
                csL.bits.Add((csBit == 0 ? false : true));
            }
            else
            {
                csR.bits.Add((csBit == 0 ? false : true));
            }
        }

        /// <summary>
        /// Maps the 5-bit format to a type. Codes 6, 22 and 30 are 2, 16 and 24 with bits 1 and 2
        /// also set, and they also report encrypt. Any other code throws, and codes 24 and 30 throw
        /// when typeEx is nonzero.
        /// </summary>
        private static AudioType GetAudTypeFromCs(Int32 type, byte typeEx, out bool encrypt)
        {
            encrypt = false;
            switch (type)
            {
                case 0:
                    return AudioType.PCM_2ch;
                case 2:
                    return AudioType.Compressed;
                case 16:    // b0000 b0001 b0000
                    return AudioType.PCM_Nch;
                case 24:    // b0000 b0001 b1000 - extend not zero!
                    if (typeEx == 0)
                    {
                        return AudioType.OneBitRate;
                    }
                    else
                    {
                        throw new Exception("captured audio with extend_type != 0.");
                    }
                case 6:     // b0110
                    encrypt = true;
                    return AudioType.Compressed;
                case 22:    // b0110 b0001 b0000
                    encrypt = true;
                    return AudioType.PCM_Nch;
                case 30:    // b0110 b0001 b1000 - extend not zero!
                    encrypt = true;
                    if (typeEx == 0)
                    {
                        return AudioType.OneBitRate;
                    }
                    else
                    {
                        throw new Exception("captured audio (encrypted) with extend_type != 0.");
                    }
                default:
                    throw new Exception("captured audio with type == undefined.");
            }
        }

        /// <summary>
        /// Accepted layout values depend on the type: 0, 7, 11 or 3 for PCM; 0 or 7 for Compressed;
        /// 5 or 9 for OneBitRate. Any other value or type throws.
        /// </summary>
        private static AudioLayout GetAudLoFromCs(AudioType type, byte layoutBitsValue)
        {
            switch (type)
            {
                case AudioType.PCM_2ch:
                case AudioType.PCM_Nch:
                    switch (layoutBitsValue)
                    {
                        case 0: return AudioLayout.Lo2;
                        case 7: return AudioLayout.Lo8;
                        case 11: return AudioLayout.Lo16;
                        case 3: return AudioLayout.Lo32;
                        default:
                            throw new Exception(String.Format("captured audio with wrong layout value = {0} for {1} type.", layoutBitsValue, type.ToString()));
                    }
                case AudioType.Compressed:
                    switch (layoutBitsValue)
                    {
                        case 0: return AudioLayout.LoA_Compress;
                        case 7: return AudioLayout.LoB_Compress;
                        default:
                            throw new Exception(String.Format("captured audio with wrong layout value = {0} for {1} type.", layoutBitsValue, type.ToString()));
                    }
                case AudioType.OneBitRate:
                    switch (layoutBitsValue)
                    {
                        case 5: return AudioLayout.Lo6_OneBit;
                        case 9: return AudioLayout.Lo12_OneBit;
                        default:
                            throw new Exception(String.Format("captured audio with wrong layout value = {0} for {1} type.", layoutBitsValue, type.ToString()));
                    }
                default:
                    throw new Exception(String.Format("captured audio with wrong layout value = {0} for {1} type.", layoutBitsValue, type.ToString()));
            }
        }

        /// <summary>
        /// aSample is a 28-bit reordered word. Bits 4..11 hold the ECC byte. The checked value
        /// keeps bits 12..27 as bits 8..23 and bits 1..3 as bits 0..2, with bits 3..7 left zero, so
        /// the ECC byte itself is excluded. Operator precedence applies the &amp; masks before the
        /// |.
        /// </summary>
        public static bool CheckCompressAudioEcc(UInt32 aSample)
        {
            // input raw(for a bi-phase withou preamble) = 0xPDDDDDDDDDDD 

            // little-endian
            byte eccDataInByte = (byte)((aSample >> 4) & 0xff);

            // to reduce Verilog complexity, we only keep effective data (P(not included) NDDDDDDDDDDDDV(not included)=)
            // no fill-in "1" bits before D8 and no "1" bits after pD7
            UInt32 firstEffectiveData24 = (aSample >> 4) & 0xffffff00 | (aSample >> 1) & (UInt32)0x00000007;
            // The result of CaptureDecoder.CrcCalc over 24 bits with 0x1C1, cut to its low byte,
            // must equal bits 4..11.
            ulong eccFinalValue = CaptureDecoder.CrcCalc(firstEffectiveData24, 24, 0x1C1) & (ulong)0xff;

            return eccDataInByte == eccFinalValue;
        }

        /// <summary>
        /// Static, so the path applies to every later DecodeAudio call until it is changed. An
        /// empty string turns the dump off.
        /// </summary>
        static string _savePath = "";
        public static void SetAudSavePath(string path) { _savePath = path; }

        /// <summary>
        /// Reads captureData without changing it and clears decLog first. At least 384 words are
        /// needed, since the end reads csTagL[0].
        /// </summary>
        public static AudioResults DecodeAudio(ref List<UInt64> captureData, ref string decLog)
        {
            // out config
            decLog = "";
            // result to return
            AudioResults res = new AudioResults();

            // store every decoded cs[L][R] bits
            List<AudInfor> csTagL = new List<AudInfor>();
            // Only complete blocks are stored, and one is added only when it differs from the last
            // one stored.
            List<AudInfor> csTagR = new List<AudInfor>();

            // temp storage of cs[L][R]
            AudInfor csTmpL = new AudInfor();
            // Reused for every block. FillCsBits clears them at position 0.
            AudInfor csTmpR = new AudInfor();

            // record aud payload ECC
            bool[] eccOk = { true, true };
            // eccOk records the first two pairs. samplePair holds the even word, then the odd
            // word.
            int[] samplePair = new Int32[2];

            // The statistics window is capped at 1000 pairs. The subtraction of 2 means an empty
            // capture would give a negative array length, which throws.
            bool[] aCheckResults = new bool[Math.Min(1000, (captureData.Count - 2) / 2)];
            // The window length comes from aCheckResults.Length: 500 words give (498) / 2 = 249
            // entries, and 5000 words give 1000.
            int[] eccCorrect = Enumerable.Repeat((Int32)ECC_RESULTS.NOT_CHECKED, aCheckResults.Length).ToArray();

            // Each word's 28 decoded bits with the low four flag bits dropped.
            List<Int32> payloads = new List<Int32>();

            // raw payload data save
            bool saveData = !_savePath.Equals("");
            System.IO.StreamWriter file = null;
            string captureString = "";
            string csMismatch = "";
            int saveCount = captureData.Count;
            // At most 25 L/R mismatches are written to the logs.
            int csMismatchWarn = 25;
            if(saveData)
            {
                // Opening overwrites any existing file at the path.
                file = new System.IO.StreamWriter(_savePath);
                file.WriteLine("audio raw capture:");
            }

            // for each capture data(aud data) *** START
            for (int i = 0; i < captureData.Count; i++)
            {
                // A block is 384 words: 192 frames with two subframes each. For i = 385 the
                // remainder is 1, giving frame 0, right side; for i = 770 the remainder is 2,
                // giving frame 1, left side.
                int sampleIndex = (i % 384) / 2;
                bool subframe0 = ((i % 384) % 2) == 0;  // true for left; false for right

                if (saveData && i < saveCount)
                    captureString += String.Format("cap [{0:d5}] : ", i);

                // The first word of a block, the odd words and the other even words each accept
                // one byte or its bitwise complement (0xE8 and 0x17, for example). A failure
                // clears PreambleOk and nothing sets it back.
                UInt64 preamble = (captureData[i] >> 56);
                if ((i % 384) == 0)
                {
                    if (preamble != 0xE8 && preamble != 0x17)
                    {
                        res.PreambleOk = false;
                    }
                }
                else if ((i % 2) == 1)
                {
                    if (preamble != 0xE4 && preamble != 0x1B)
                    {
                        res.PreambleOk = false;
                    }
                }
                else
                {
                    if (preamble != 0xE2 && preamble != 0x1D)
                    {
                        res.PreambleOk = false;
                    }
                }

                if (saveData && i < saveCount)
                {
                    for (int j = 7; j >= 0; j--)
                    {
                        captureString += String.Format("{0}", (((preamble & (UInt64)(1 << j)) == 0) ? "0" : "1"));
                    }
                    captureString += " | ";
                }

                // Verify that there are no more than 3 bits of the same value in a row.
                if (i > 0)
                {
                    // Bit 0 of the previous word and bit 63 of this word must differ.
                    UInt64 old_p_bit = (captureData[i - 1] & 0x1);
                    UInt64 new_p_bit = (captureData[i] >> 63) & 0x1;

                    if (new_p_bit == old_p_bit)
                    {
                        res.BiPhaseCodeOk = false;
                    }
                }

                // Bit 55, the first cell after the preamble, must differ from bit 56, the last
                // preamble bit.
                UInt64 v_bit = (captureData[i] >> 55) & 0x1;
                if (v_bit == (preamble & 0x1))
                {
                    res.BiPhaseCodeOk = false;
                }

                Int32 Sample_Local = 0;
                // Starting from preamble bit 56 lets the first cell comparison reach back into the
                // preamble.
                bool old_bit = (((preamble & 1) == 1) ? true : false);
                // AudioBitsLocal counts raw 1 cells; StatusBitsLocal counts decoded 1 bits.
                Int32 CapBits = 0, StatusBitsLocal = 0, AudioBitsLocal = 0;
                // 56 cells form 28 cell pairs, from (55, 54) down to (1, 0).
                for (int j = 55; j >= 0; j--)
                {
                    UInt64 current_bit_mask = ((UInt64)1 << j);
                    bool new_bit = (((captureData[i] & current_bit_mask) == 0) ? false : true);

                    if (new_bit == old_bit)
                    {
                        // A run of n equal cells reaches n - 1, so four equal cells in a row
                        // (count 3) fail the bi-phase check. The count restarts for each word.
                        Sample_Local = Sample_Local + 1;
                    }
                    else
                    {
                        Sample_Local = 0;
                    }

                    if (Sample_Local >= 3)
                    {
                        // error
                        res.BiPhaseCodeOk = false;
                    }

                    // At even j the pair is complete. The bit is 1 when the two cells differ, so
                    // cells 1,0 give 1 and 1,1 give 0. It lands at j / 2, making cell pair (55,
                    // 54) bit 27.
                    if (j % 2 == 0)
                    {
                        Int32 bitTmp = ((new_bit == old_bit) ? 0 : 1);
                        Int32 bitIndex = (j / 2);
                        CapBits = CapBits + (bitTmp << bitIndex);
                        if (bitTmp == 1)
                        {
                            StatusBitsLocal = StatusBitsLocal + 1;
                        }
                    }

                    if (saveData && i < saveCount)
                    {
                        captureString += String.Format("{0}", (new_bit ? 1 : 0));
                    }

                    if (new_bit)    // count for internal parity check
                    {
                        AudioBitsLocal = AudioBitsLocal + 1;
                    }
                    old_bit = new_bit;
                }
                // Drops the P, C, bit 2 and V flag bits in bits 0..3.
                payloads.Add(CapBits >> 4);

                if (saveData && i < saveCount)
                {
                    captureString += String.Format(" - Payload = {0:x8}", CapBits);
                    captureString += String.Format("\n", "");
                    captureString += String.Format("            :  preamb  | ", "");
                    for (int j = 27; j >= 0; j--)
                    {
                        captureString += String.Format(" {0}", (((CapBits & (1 << j)) == 0) ? 0 : 1));
                    }
                    captureString += String.Format("      {0:d3} C({1}) P({2})", sampleIndex, (((CapBits & 2) == 0) ? 0 : 1), (((CapBits & 1) == 0) ? 0 : 1));
                    captureString += String.Format("\n", "");
                }

                // The number of ones among all 28 decoded bits, P included, must be even.
                if ((StatusBitsLocal % 2) != 0)    // Check disparity of bit P
                {
                    res.PbitsCorrect = false;
                }

                // Bit 3 of the decoded word is the V bit and must be 0.
                if ((CapBits & 0x8) != 0)          // Check that bit V is 0
                {
                    res.VbitsCorrect = false;
                }

                res.UbitsCorrect = true;

                // An even word waits in samplePair[0]; the following odd word completes the pair.
                if (i % 2 == 0)               // Collect info for ECC check
                {
                    samplePair[0] = CapBits;
                }
                else                           // Check ECC when all 2 audio samples extracted (only for Comressed Audio type)
                {
                    samplePair[1] = CapBits;
                    // Swaps the even-position bits of the two words. For word0 = 0x1 and word1 =
                    // 0x2 the result is 0x0 and 0x3. Bit 1 of the new CapBits still comes from the
                    // odd word itself, so the status bit read later is unchanged.
                    CapBits = (samplePair[1] & 0x0AAAAAAA) | (samplePair[0] & 0x05555555);
                    samplePair[0] = (samplePair[1] & 0x05555555) | (samplePair[0] & 0x0AAAAAAA);
                    samplePair[1] = CapBits;

                    // The pair passes only if both reordered words pass.
                    bool eccResult = CheckCompressAudioEcc((uint)samplePair[0]) && CheckCompressAudioEcc((uint)samplePair[1]);

                    // The pairs ending at i = 1 and 3 fill eccOk. At i = 5, if either failed,
                    // ECCDisabled is set; from i = 7 on, a failure clears ECCCorrect unless ECC is
                    // disabled.
                    if (i < 4)
                    {
                        eccOk[i / 2] = eccResult;
                    }
                    else if (i == 5)
                    {
                        res.ECCDisabled = !eccOk[0] || !eccOk[1];
                    }
                    else
                    {
                        if (!res.ECCDisabled && !eccResult)
                        {
                            res.ECCCorrect = false;
                        }
                    }

                    // No data means both words have no bits set above the low four.
                    bool nodata = (samplePair[0] >> 4 == 0) && (samplePair[1] >> 4 == 0);

                    // Pairs ending at i = 1..2·len−1 go to slots 0..len−1. The summary runs at i =
                    // 2·len + 1, which exists whenever len is at least 0, since len ≤ (count − 2)
                    // / 2.
                    if (i < (aCheckResults.Length * 2))
                    {
                        // save eccResult to satistic data
                        if (nodata)
                        {
                            eccCorrect[i / 2] = (int)ECC_RESULTS.NO_DATA;
                        }
                        else
                        {
                            eccCorrect[i / 2] = eccResult ? (int)ECC_RESULTS.CORRECT : (int)ECC_RESULTS.INCORRECT;
                        }
                    }
                    else if (i == (aCheckResults.Length * 2 + 1))
                    {
                        // ECCPercent leaves out NO_DATA and NOT_CHECKED. For example, 900 correct,
                        // 50 incorrect and 50 no-data give 900 / 950 ≈ 0.947. It is left
                        // unassigned if no pair was judged.
                        int[] noDataCount = eccCorrect.Where(c => c == (int)ECC_RESULTS.NO_DATA).ToArray();
                        float correctCount = eccCorrect.Where(c => c == (int)ECC_RESULTS.CORRECT).ToArray().Length;
                        float incorrectCount = eccCorrect.Where(c => c == (int)ECC_RESULTS.INCORRECT).ToArray().Length;
                        if((incorrectCount + correctCount) != 0)
                            res.ECCPercent = correctCount / (incorrectCount + correctCount);
                    }
                }

                // channel status bit output
                byte out_bit = (byte)((CapBits >> 1) & 0x1);

                // CS L/R bits process
                FillCsBits(out_bit, sampleIndex, subframe0, ref csTmpL, ref csTmpR);

                // CS L/R bits updat
                // online unique CS saved
                if (sampleIndex == 191 && !subframe0)
                {
                    // Runs at i % 384 == 383, when both sides of the block are complete. A
                    // mismatch writes the warning and both bit strings to the logs.
                    if (!csTmpL.EqualTo(csTmpR))
                    {
                        // cs L and R not match warning
                        if (csMismatchWarn-- > 0)
                        {
                            decLog += String.Format("WARN: cs bits not match between L & R! ({0})\r\n", i);
                            string leftStr = String.Format("CS [L] ({0}) : ", i);
                            string rightStr = String.Format("CS [R] ({0}) : ", i);
                            for (int il = 0; il < csTmpL.bits.Count; il++) { leftStr += String.Format("{0}", csTmpL.bits[il] ? "1" : "0"); }
                            leftStr += "\r\n";
                            csMismatch += leftStr;
                            for (int ir = 0; ir < csTmpR.bits.Count; ir++) { rightStr += String.Format("{0}", csTmpR.bits[ir] ? "1" : "0"); }
                            rightStr += "\r\n";
                            csMismatch += rightStr;
                            csMismatch += "\r\n";
                        }
                    }

                    // Only a change from the last stored block is added, so the sequence A, A, B,
                    // A stores three entries. A final partial block is never stored.
                    if ((csTagL.Count == 0) || (((csTagL.Count > 0) && !csTmpL.EqualTo(csTagL[csTagL.Count - 1]))))
                    {
                        csTagL.Add(new AudInfor(ref csTmpL));
                    }
                    if ((csTagR.Count == 0) || (((csTagR.Count > 0) && !csTmpR.EqualTo(csTagR[csTagR.Count - 1]))))
                    {
                        csTagR.Add(new AudInfor(ref csTmpR));
                    }
                }

                if (saveData && i < saveCount)
                {
                    file.Write(captureString);
                    captureString = "";
                }
            } // for each capture data(aud data) *** END

            // Closing here flushes the dump before a rename copy may be written.
            if (saveData)
            {
                file.Close();
            }

            // make sure just one of cs bits captured
            if (csTagL.Count != 1 || csTagR.Count != 1 || !csTagL[0].EqualTo(csTagR[0]))
            {
                // Warns when a side holds more than one distinct block or the first left and right
                // blocks differ.
                decLog += String.Format("WARN: cs bits not match in whole capture\r\n");
            }
            // The first left block decides the result, and its aif[1] bit 2 (status position 146)
            // gives Mute. With fewer than 384 words csTagL is empty and this index throws.
            AudInfor cs = csTagL[0];

            bool audioEncrypted;

            // Check audio type.
            res.Type = GetAudTypeFromCs(cs.aud_format, cs.aud_format_ex, out audioEncrypted);
            // Only reached if GetAudTypeFromCs did not throw; an unknown format ends DecodeAudio
            // with its exception.
            res.Encrypted = audioEncrypted;

            // Check audio layout.
            res.Layout = GetAudLoFromCs(res.Type, cs.layout);

            // check mute => aif[1]:D2
            res.Mute = (cs.aif[1] & 0x4) == 0x4;

            // return results
            res.CsBits = cs;

            // save data
            res.csMismatchWarn = !decLog.Equals("");
            // csMismatchWarn is true for any decLog text, including the whole-capture warning and
            // not only L/R mismatches.
            if (saveData && res.csMismatchWarn)
            {
                // rename the file to indicate cs L&R bits not match!
                System.IO.StreamWriter filex = null;
                // The path must contain ".txt": LastIndexOf returns -1 otherwise, and Insert then
                // throws. "a.txt" becomes "amismatchLR.txt".
                string replace = _savePath.Insert(_savePath.LastIndexOf(".txt"), "mismatchLR");
                filex = new System.IO.StreamWriter(replace);
                filex.WriteLine("audio Cs bits mismatch L & R capture:\r\n");
                filex.Write(csMismatch);
                filex.Close();
            }

            return res;
        }
    }
}
