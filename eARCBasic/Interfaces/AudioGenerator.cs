/*
 * Turns 16-bit samples into a list of 64-bit encoded subframes and writes them out as text lines.
 * InitWithFile fills the AudBits queue, optionally padding it with zeros, then calls FillContent,
 * which drains that queue one 384-subframe block at a time into RawBits. It then calls
 * SaveRawData, which prints every RawBits entry. FillContent needs AudBits filled beforehand and
 * rebuilds csBits itself. It clears RawBits at its start, so each run replaces the previous
 * output.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// this class used to generate information for tx input
    /// convert some special audio file to eARC I2S bits format
    /// save eARC raw bits to file as tx input.
    /// </summary>
    public class AudioGenerator
    {
        /// <summary>
        /// One 64-bit value per encoded subframe: the top 8 bits hold a header pattern, bits 55..2
        /// hold 27 coded data bits as two-cell symbols, and bits 1..0 close the subframe.
        /// </summary>
        List<long> RawBits = new List<long>();
        /// <summary>
        /// Works as a queue: FillContent reads index 0 and removes it, so the list is empty after a
        /// run.
        /// </summary>
        List<int> AudBits = new List<int>();
        /// <summary>
        /// Each array has 192 entries and subframe i reads entry i / 2. The two subframes of a pair
        /// therefore share one bit, and a block of 384 subframes uses every entry once.
        /// </summary>
        int[] csBits = new int[192];
        int[] uBits = new int[192];

        /// <summary>
        /// fill Cs information
        /// </summary>
        public void FillCsBits()
        {
            // Every entry is rewritten on each call, so nothing from an earlier call survives;
            // only the twelve listed indices end up as 1.
            for (int i = 0; i < 192; ++i)
            {
                switch (i)
                {
                    case 1:
                    case 25:
                    case 33:
                    case 36:
                    case 38:
                    case 39:
                    case 44:
                    case 45:
                    case 46:
                    case 136:
                    case 137:
                    case 139:
                        csBits[i] = 1; break;

                    default:
                        csBits[i] = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// reverse the order of the lowest count bits
        /// </summary>
        private int ReviseBits(int Bits, int count)
        {
            int value = 0;
            for (int i = 0; i < count; ++i)
            {
                // Bit i moves to position count-1-i and bits at or above count are dropped; for
                // example Bits = 0b0011 with count = 4 gives 0b1100.
                if ((Bits & (1 << i)) != 0)
                    value |= ((1 << (count -1 - i)));
            }
            return value;
        }

        /// <summary>
        /// build raw frame bits from the audio samples.
        /// </summary>
        /// <param name="lPcmMode"></param>
        public void FillContent(bool lPcmMode)
        {
            bool bFinished = false;
            RawBits.Clear();
            FillCsBits();
            // Each pass always emits a full block of 384 subframes, so the output is a multiple of
            // 384. With 400 samples, the second pass uses 16 samples and 368 zeros, giving 768
            // entries. An empty queue still yields one block.
            while (!bFinished)
            {
                for (int i = 0; i < 384; ++i)
                {
                    long A64_Base = 0;
                    // Only the top byte differs: one pattern for the block's first subframe, one
                    // for odd indices and one for the other even indices.
                    if (i == 0)
                        A64_Base = unchecked((long)0xE800000000000000);
                    else if ((i % 2) == 1)
                        A64_Base = unchecked((long)0xE400000000000000);
                    else
                        A64_Base = unchecked((long)0xE200000000000000);
                    int B24 = 0;
                    if (AudBits.Count > 0)
                    {
                        B24 = AudBits[0];
                        AudBits.RemoveAt(0);
                    }
                    else
                    {
                        // A missing sample becomes 0, and the flag stops the outer loop only after
                        // the current block is finished.
                        bFinished = true;
                    }

                    ulong crc;
                    if (!lPcmMode)
                    {
                        // In the non-LPCM layout, the 16 reversed sample bits go to bits 23..8,
                        // the u bit to bit 1 and the c bit to bit 0, leaving bits 7..2 zero while
                        // the CRC is computed.
                        B24 = ReviseBits(B24, 16);// revise audio value bits
                        B24 <<= 8; // audio content
                        B24 |= uBits[i / 2] << 1;
                        B24 |= csBits[i / 2];
                        // Keeps the low 8 bits of CaptureDecoder.CrcCalc taken over those 24 bits.
                        crc = CaptureDecoder.CrcCalc((ulong)B24, 24, 449) & 0xFF; // CRC calculation
                        // Repacks into 27 bits: the sample moves to bits 26..11, the CRC to bits
                        // 10..3, and bits 2..0 are kept, so bit 2 stays 0 ahead of u and c.
                        B24 = ((B24 & 0xFFFF00) << 3) | (int)(crc << 3) | (B24 & 0x7);
                    }
                    else
                    {
                        // The LPCM layout has no bit reversal and no CRC: the sample sits above
                        // the low three bits, with u at bit 1 and c at bit 0.
                        B24 <<= 3; // audio content
                        B24 |= uBits[i / 2] << 1;
                        B24 |= csBits[i / 2];
                    }

                    // Codes the 27 bits MSB first, biphase-mark style. Each symbol inverts the
                    // previous level (bit 56 of the header for j = 26, otherwise the low cell of
                    // the symbol before), and a 1 inverts again mid-symbol. After a 0 level, a 0
                    // becomes 11 and a 1 becomes 10.
                    for (int j = 26; j >= 0; --j)
                    {
                        bool prevBit = (A64_Base & (1L << (56 - ((26 - j) * 2)))) != 0;
                        bool dataBit = ((B24 & (1 << j)) != 0);
                        int symbol = dataBit ? (prevBit ? 1 : 2) : (prevBit ? 0 : 3);
                        A64_Base |= (long)symbol << (56 - ((26 - j) * 2) - 2);
                    }
                    
                    // The last symbol ends at bit 2. The closing pair always finishes at level 0:
                    // 10 after a 0 level and 00 after a 1 level.
                    bool lastBit = (A64_Base & 0x04) != 0;
                    A64_Base |= lastBit ? 0L : 2L;
                    RawBits.Add(A64_Base);
                }
            }
        }
        /// <summary>
        /// the input file must be S16_LE wav format
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="Lo8orB"></param>
        public void InitWithFile(string filePath, bool Lo8orB)
        {
            // The path is checked before any stream is opened, so a bad path raises this message
            // rather than a FileStream error.
            if(!File.Exists(filePath))
                throw new Exception(string.Format("wrong input file path : {0}", filePath));
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            try
            {
                // Reads little-endian 16-bit words from the very first byte of the file until
                // EndOfStreamException ends the loop. A single trailing byte is dropped, because
                // ReadUInt16 needs two bytes.
                while (true)
                {
                    ushort tmp = br.ReadUInt16();
                    AudBits.Add((int)tmp);
                    if (Lo8orB == true)
                    {
                        // The count reaches 2 mod 8 after every second sample, so each pair is
                        // followed by six zeros. Counts go 1, 2→8, 9, 10→16, forming 8-entry
                        // groups, as long as AudBits starts empty.
                        if ((AudBits.Count % 8) == 2)
                        {
                            AudBits.Add(0);
                            AudBits.Add(0);
                            AudBits.Add(0);
                            AudBits.Add(0);
                            AudBits.Add(0);
                            AudBits.Add(0);
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
            }

            br.Close();

            // Always uses the non-LPCM layout with reversed bits and a CRC.
            FillContent(false);
            SaveRawData();
        }
        /// <summary>
        /// save the "0b...LL" string to the file "compress_audio.txt"
        /// </summary>
        public void SaveRawData()
        {
            // The relative path puts the file in the current working directory, and an existing
            // file there is overwritten.
            StreamWriter sw = new StreamWriter("compress_audio.txt");
            for (int i = 0; i < RawBits.Count; ++i)
            {
                string str = "0b";
                // Prints bit 63 first. With the ull suffix and the trailing comma, each line is a
                // C/C++ unsigned 64-bit literal that can sit in an array initializer.
                for (int j = 63; j >= 0; --j)
                {
                    str += ((RawBits[i] & (1L << j)) == 0) ? "0" : "1";
                }
                
                str += "ull,";
                sw.WriteLine(str);
            }

            sw.Close();
        }
    }
}
