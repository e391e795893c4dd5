/*
 * Two plain data holders with public fields and no behavior beyond their constructors.
 * AudioResults starts with every check flag true, Type at Unknown and markers for unset values.
 * TestCsBits stores one masked byte of expected channel-status bits together with a text form
 * built from it.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace eARCBasic.Interfaces
{
    public class AudioResults
    {
        public AudInfor CsBits;

        public bool PreambleOk;
        public bool BiPhaseCodeOk;

        public bool CbitsCorrect;
        public bool UbitsCorrect;
        public bool VbitsCorrect;
        public bool PbitsCorrect;
        public bool ECCDisabled;
        public float ECCPercent;
        public bool ECCCorrect;

        public bool Encrypted;

        public AudioType Type;
        public AudioLayout Layout;
        public bool Mute;
        public int ClockRate;
        public bool csMismatchWarn;

        public AudioResults()
        {
            CsBits = new AudInfor();

            Encrypted = false;

            Type = AudioType.Unknown;
            Layout = AudioLayout.Lo2;
            Mute = false;

            // Check flags start true, so a result reads as passing unless some check clears a
            // flag.
            PreambleOk = true;
            BiPhaseCodeOk = true;

            CbitsCorrect = true;
            UbitsCorrect = true;
            VbitsCorrect = true;
            PbitsCorrect = true;

            ECCDisabled = false;
            // Using -1 rather than 0 keeps an unset percentage apart from a measured 0.
            ECCPercent = -1;
            ECCCorrect = true;

            ClockRate = 0;

            csMismatchWarn = false;
        }
    }

    public class TestCsBits
    {
        public int startIdx;
        public byte mask;
        public byte value;
        public string bitString;
        public string meaningString;
        /// <summary>
        /// Bits of vl outside msk are ignored. msk needs at least one set bit: with msk = 0 the
        /// Remove call below gets -1 and throws ArgumentOutOfRangeException.
        /// </summary>
        public TestCsBits(int sI, byte msk, byte vl, string mS = "")
        {
            startIdx = sI;
            mask = msk;
            value = vl;
            bitString = "";
            string str = "[";
            // Goes from mask bit 0 upward: sI = 8, msk = 0x05 and vl = 0x04 give bitString
            // "Cs[8,10]=[01]".
            for (int i = 0; i < 8; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    bitString = bitString + string.Format("{0},", startIdx + i);
                    str += string.Format("{0}", (value & (1 << i)) != 0 ? 1 : 0);
                }
            }
            // Drops the comma left after the last index.
            bitString = bitString.Remove(bitString.Length - 1);
            str += "]";
            bitString = string.Format("Cs[{0}]={1}", bitString, str);
            meaningString = mS;
        }
    }
}
