using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BitLogViewer;
using eARCBasic.Interfaces;
using eARCBasic.Test_Cases;

namespace eARCBasic
{
    /// <summary>
    /// ITester: the board access, the captures and the operator questions shared by both roles.
    /// A captured edge is one word of a data register: bit 31 is the level after the edge and
    /// bits 30..0 the time since the capture started in 10 ns ticks.
    /// </summary>
    public partial class eARCTE_core
    {
        private const long CAP_TICK_NS = 10;
        private const int POLL_MS = 10;
        private List<CaptureBits> g_capBits = new List<CaptureBits>();
        private List<CaptureBits> g_hpdBits = new List<CaptureBits>();
        private List<CaptureBits> g_cecBits = new List<CaptureBits>();
        private bool g_capDecoded;

        #region board access
        private byte SalzRead(byte page, byte offset)
        {
            byte data;
            FXintf.SalzburgI2cRead(page, offset, out data);
            return data;
        }

        private void SalzWrite(byte page, byte offset, byte data)
        {
            FXintf.SalzburgI2cWrite(page, offset, data);
        }

        /// <summary>
        /// Read-modify-write of the bits in mask of one Salzburg register.
        /// </summary>
        private void SalzUpdate(byte page, byte offset, byte mask, byte value)
        {
            SalzWrite(page, offset, (byte)((SalzRead(page, offset) & ~mask) | (value & mask)));
        }

        private void RegSetBit(uint addr, uint mask, bool set)
        {
            uint data = FXintf.wregRead(addr);
            FXintf.wregWrite(addr, set ? (data | mask) : (data & ~mask));
        }

        /// <summary>
        /// Polls cond every 10 ms until it holds (true) or timeoutMs has passed (false).
        /// </summary>
        private bool WaitFor(Func<bool> cond, int timeoutMs)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!cond())
            {
                if (DateTime.Now >= end) return false;
                Thread.Sleep(POLL_MS);
            }
            return true;
        }

        /// <summary>
        /// Appends the edges waiting in a capture: lenReg holds how many words dataReg gives.
        /// </summary>
        private void ReadEdges(uint lenReg, uint dataReg, List<CaptureBits> bits)
        {
            uint len = FXintf.wregRead(lenReg);
            for (uint i = 0; i < len; i++)
            {
                uint word = FXintf.wregRead(dataReg);
                bits.Add(new CaptureBits((word & 0x7FFFFFFF) * CAP_TICK_NS, (word & 0x80000000) != 0));
            }
            if (len != 0) FXintf.wregWrite(lenReg, 0);
        }

        /// <summary>
        /// Reads the new common-mode and HPD edges and decodes the whole capture since the last
        /// RestartCapture, unless no edge came since the last decode. The capture is also saved
        /// beside the log, in the text form CaptureViewer opens.
        /// </summary>
        private void DecodeCapture()
        {
            int edges = g_capBits.Count + g_hpdBits.Count;
            // The common-mode capture has no length register: the done register holds the count.
            ReadEdges(FpgaRegs.EARC_CAP_DONE, FpgaRegs.EARC_CAP_DATA, g_capBits);
            ReadEdges(FpgaRegs.EARC_HPD_LEN, FpgaRegs.EARC_HPD_DATA, g_hpdBits);
            if (g_capDecoded && edges == g_capBits.Count + g_hpdBits.Count) return;
            g_capDecoded = true;
            CaptureDecoder.DecodeMessages(ref g_capBits);
            if (RESULT_FILE != null && LogfileName != "")
            {
                GetCaptureCecMessages();
                CaptureDecoder.SaveDecodeResult(ref g_capBits, ref g_hpdBits, ref g_cecBits, Path.Combine(LogPath, LogDir, Path.GetFileNameWithoutExtension(LogfileName) + "_capture.txt"));
            }
        }
        #endregion

        partial void ResetSinkSettings();
        partial void ResetSourceSettings();

        // No bit is named in the discovery state registers: bit 0 is taken as "eARC connected".
        private bool TxDiscovered()
        {
            return (SalzRead(SalzburgRegs.SALZ_PAGE_EARCTX, SalzburgRegs.SALZ_REG_DISCSTAT) & 0x01) != 0;
        }

        private bool RxDiscovered()
        {
            return (SalzRead(SalzburgRegs.SALZ_PAGE_EARCRX, SalzburgRegs.SALZ_REG_DISCSTAT_RX) & 0x01) != 0;
        }

        public void Reset()
        {
            print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            FXintf.wregWrite(FpgaRegs.EARC_UC_RESET, 1);
            Thread.Sleep(POLL_MS);
            FXintf.wregWrite(FpgaRegs.EARC_UC_RESET, 0);
            ResetSinkSettings();
            ResetSourceSettings();
            RestartCapture();
        }

        public void RestartCapture(bool isCEC = false)
        {
            FXintf.wregWrite(FpgaRegs.EARC_CAP_STOP, 1);
            FXintf.wregWrite(FpgaRegs.EARC_CAP_DONE, 0);
            FXintf.wregWrite(FpgaRegs.EARC_HPD_DONE, 0);
            FXintf.wregWrite(FpgaRegs.EARC_HPD_LEN, 0);
            g_capBits.Clear();
            g_hpdBits.Clear();
            if (isCEC)
            {
                FXintf.wregWrite(FpgaRegs.EARC_CEC_DONE, 0);
                FXintf.wregWrite(FpgaRegs.EARC_CEC_LEN, 0);
                g_cecBits.Clear();
            }
            g_capDecoded = false;
            FXintf.wregWrite(FpgaRegs.EARC_CAP_STOP, 0);
        }

        /// <summary>
        /// Writes the text into the test's log; format is used only when args are given, so
        /// ready-made text may hold braces.
        /// </summary>
        public void Log(string format, params object[] args)
        {
            print_result(((args == null || args.Length == 0) ? format : string.Format(format, args)) + "\r\n");
        }

        public CommonModeTimings GetLastCommonTimings(bool hbTimeoutInside = false)
        {
            DecodeCapture();
            try
            {
                return CaptureDecoder.GetCommTimings(hbTimeoutInside ? 0 : Math.Max(GetLastHpdRiseTime(), 0), 0);
            }
            catch (Exception e)
            {
                Log("Common mode timings: {0}", e.Message);
                return new CommonModeTimings();
            }
        }

        public List<CommonMessage> GetCaptureMessages()
        {
            DecodeCapture();
            return CaptureDecoder.GetDecodeMessages();
        }

        public List<CecMessage> GetCaptureCecMessages(bool isCEC = false)
        {
            ReadEdges(FpgaRegs.EARC_CEC_LEN, FpgaRegs.EARC_CEC_DATA, g_cecBits);
            CaptureDecoder.DecodeCECMessages(ref g_cecBits);
            return CaptureDecoder.GetDecodeCecMessages();
        }

        public List<DDCPacket> GetCapturePackets()
        {
            DecodeCapture();
            return CaptureDecoder.GetDecodePackets();
        }

        public List<int> GetMalformedBits()
        {
            DecodeCapture();
            return CaptureDecoder.GetDecodeMalBits();
        }

        #region operator questions
        private bool Windowless(string kind, string instruction)
        {
            if (g_CommandLineMode || s_logwin == null)
            {
                Log("{0}: {1} -> No (no operator window)", kind, instruction);
                return true;
            }
            return false;
        }

        public bool AskUserOperation(string instruction)
        {
            if (Windowless("Operation", instruction)) return false;
            return ShowQuestion(instruction, false);
        }

        public bool AskUserDecision(string instruction)
        {
            if (Windowless("Decision", instruction)) return false;
            return ShowQuestion(instruction, true);
        }

        public bool AskCheckAudioAllocation(string instruction, int allocMask)
        {
            if (Windowless("Audio allocation", instruction)) return false;
            return ShowChannelAllocation(instruction, allocMask);
        }

        /// <summary>
        /// picMask 1: Tx DUT set-up, 2: tester at the DUT's other HDMI input, 3: Rx DUT set-up.
        /// </summary>
        public bool AskOperateAsPicture(string instruction, int picMask)
        {
            if (Windowless("Set-up " + picMask, instruction)) return false;
            return ShowQuestion(instruction, false);
        }
        #endregion

        #region HPD and +5V
        private long HpdEdgeTime(bool rising, bool last)
        {
            ReadEdges(FpgaRegs.EARC_HPD_LEN, FpgaRegs.EARC_HPD_DATA, g_hpdBits);
            var edges = g_hpdBits.Where((b, i) => b.level == rising && (i == 0 || g_hpdBits[i - 1].level != rising));
            CaptureBits edge = last ? edges.LastOrDefault() : edges.FirstOrDefault();
            return edge == null ? -1 : edge.timeStamp;
        }

        public long GetLastHpdRiseTime()
        {
            return HpdEdgeTime(true, true);
        }

        public long GetFirstHpdFallTime()
        {
            return HpdEdgeTime(false, false);
        }

        // No register is named for the HPD and +5V lines: the nearest is the Salzburg IO output
        // enable register, bit 0 for HPD and bit 1 for +5V.
        private const byte IO_HPD = 0x01;
        private const byte IO_5V = 0x02;

        public bool Get5vState()
        {
            return (SalzRead(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_IO_OEN) & IO_5V) != 0;
        }

        public void Set5vState(bool level)
        {
            SalzUpdate(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_IO_OEN, IO_5V, level ? IO_5V : (byte)0);
        }

        public bool GetHpdState()
        {
            return (SalzRead(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_IO_OEN) & IO_HPD) != 0;
        }

        public void SetHpdState(bool level)
        {
            SalzUpdate(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_IO_OEN, IO_HPD, level ? IO_HPD : (byte)0);
        }
        #endregion

        #region PHY mode
        // The PHY (Viola) mode settings have no register of their own: each is written to the
        // Viola page at the mode register's offset plus the index below.
        private enum PhySetting : byte { Mode, TxRetryOnce, TxEarcValid, HBGap, RxNackOnce, RxTimeout, TxTurnover, RxTurnover, TxBit, TxTgl, RxBit, RxTgl, CommaOn, CommaOff, HpdOffAfterComma, RxNoRspHB, Abandon, Audio }

        private void PhyWrite(PhySetting setting, int value)
        {
            SalzWrite(SalzburgRegs.SALZ_PAGE_VIOLA_PHY, (byte)(SalzburgRegs.SALZ_REG_VIOLA_MODE + (byte)setting), (byte)value);
        }

        public void EnterPhyMode()
        {
            PhyWrite(PhySetting.Mode, 1);
        }

        public bool WaitPhyConnectionDone(bool forTx, int timeout)
        {
            return WaitFor(() => forTx ? TxDiscovered() : RxDiscovered(), timeout);
        }

        public void WritePhyPacket(byte devId, byte offset, byte data)
        {
            SalzWrite(devId, offset, data);
            Log("TE <WRITE> 0x{0:x2}/0x{1:x2} = 0x{2:x2}", devId, offset, data);
        }

        public bool ReadPhyPacket(byte devId, byte offset, out byte data)
        {
            uint ret = FXintf.SalzburgI2cRead(devId, offset, out data);
            Log("TE <READ> 0x{0:x2}/0x{1:x2} -> 0x{2:x2}", devId, offset, data);
            return ret == 0;
        }

        public void SetTxPhyRetryOnce() { PhyWrite(PhySetting.TxRetryOnce, 1); }
        public void SetTxPhyEarcValid(int timeMs) { PhyWrite(PhySetting.TxEarcValid, timeMs); }
        public void SetPhyHBGapTime(int timeMs) { PhyWrite(PhySetting.HBGap, timeMs); }
        public void SetRxPhyNackOnce(PhyPktNackType type) { PhyWrite(PhySetting.RxNackOnce, (int)type); }
        public void SetRxPhyTimeout(PhyPktTimeoutType type) { PhyWrite(PhySetting.RxTimeout, (int)type); }
        public void SetPhyTurnoverTime(bool forTx, int timeNs) { PhyWrite(forTx ? PhySetting.TxTurnover : PhySetting.RxTurnover, timeNs / 10); }
        public void SetPhyBitTiming(bool forTx, int timeNs, int tglNs)
        {
            PhyWrite(forTx ? PhySetting.TxBit : PhySetting.RxBit, timeNs / 10);
            PhyWrite(forTx ? PhySetting.TxTgl : PhySetting.RxTgl, tglNs / 10);
        }
        public void SetRxPhyCommaTiming(int timeMsOn, int timeMsOff)
        {
            PhyWrite(PhySetting.CommaOn, timeMsOn);
            PhyWrite(PhySetting.CommaOff, timeMsOff);
        }
        public void SetPhyHpdOffAfterFirstComma(bool en) { PhyWrite(PhySetting.HpdOffAfterComma, en ? 1 : 0); }
        public void SetRxPhyNoRspHB(bool en) { PhyWrite(PhySetting.RxNoRspHB, en ? 1 : 0); }
        public bool AbandonTxPacket(PhyPktAbandonType type)
        {
            PhyWrite(PhySetting.Abandon, (int)type);
            return true;
        }
        public void StopAudioPhyMode() { PhyWrite(PhySetting.Audio, 0); }

        public void RestartNormalCapture()
        {
            PhyWrite(PhySetting.Mode, 0);
            RestartCapture();
        }
        #endregion

        /// <summary>
        /// Reads the DUT's Capabilities Data Structure (device 0xA0) through the tester's reads,
        /// which GetCapsAndStatus then finds in the capture; true when every read was done.
        /// </summary>
        public bool ReadCapabilityRegs()
        {
            byte data;
            for (int offset = 0; offset < 256; offset++)
            {
                if (FXintf.SalzburgI2cRead(SpecValues.E_EDID_ID, (byte)offset, out data) != 0) return false;
            }
            Log("TE <READ> 0x{0:x2}/0x00..0xff", SpecValues.E_EDID_ID);
            return true;
        }

        #region channel status sample rates
        private static readonly float[] CsRateHz = { 44100, 0, 48000, 32000, 22050, 384000, 24000, 0, 88200, 768000, 96000, 64000, 176400, 352800, 192000 };

        /// <summary>
        /// The channel-status code of the rate sfBits times multiple (the link-rate factor of the
        /// layout: 4 for 8-channel layouts, 16 for 32 channels). Gives CsSF_INVALID for a rate
        /// with no code.
        /// </summary>
        public CsAudioSF Convert2CsSF(AudioSF sfBits, int multiple = 1)
        {
            float rate;
            switch (sfBits)
            {
                case AudioSF.SF_32_0K: rate = 32000; break;
                case AudioSF.SF_44_1K: rate = 44100; break;
                case AudioSF.SF_48_0K: rate = 48000; break;
                case AudioSF.SF_88_2K: rate = 88200; break;
                case AudioSF.SF_96_0K: rate = 96000; break;
                case AudioSF.SF_176_4K: rate = 176400; break;
                case AudioSF.SF_192_0K: rate = 192000; break;
                default: return CsAudioSF.NoIndicate;
            }
            return CsSFOfRate(rate * multiple, 0.5f);
        }

        /// <summary>
        /// The nearest channel-status code to a measured frame rate in Hz (within 1 %).
        /// </summary>
        public CsAudioSF Convert2CsSF(float frameRate)
        {
            return CsSFOfRate(frameRate, frameRate / 100);
        }

        private static CsAudioSF CsSFOfRate(float rate, float tolerance)
        {
            foreach (CsAudioSF sf in Enum.GetValues(typeof(CsAudioSF)))
            {
                if (Math.Abs(CsRate(sf) - rate) <= tolerance) return sf;
            }
            return CsAudioSF.CsSF_INVALID;
        }

        /// <summary>
        /// The codes above 0x0e carry their rate as a multiple in the upper bits; their rate is
        /// read from the name (CsSF_1411_2K is 1411.2 kHz).
        /// </summary>
        private static float CsRate(CsAudioSF sf)
        {
            if ((int)sf < CsRateHz.Length) return CsRateHz[(int)sf];
            string name = sf.ToString();
            if (!name.StartsWith("CsSF_") || !name.EndsWith("K")) return 0;
            return float.Parse(name.Substring(5, name.Length - 6).Replace('_', '.'), System.Globalization.CultureInfo.InvariantCulture) * 1000;
        }
        #endregion

        /// <summary>
        /// Legacy ARC (CEC initiated) on or off; no register is named for it, so it is the
        /// Salzburg test control register's bit 0.
        /// </summary>
        public void EnterLegacyARCMode(bool en)
        {
            SalzUpdate(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_TEST_CTRL, 0x01, en ? (byte)0x01 : (byte)0);
        }

        public void SetTriggerOut(bool hi)
        {
            FXintf.wregWrite(FpgaRegs.EARC_TRIG_O, hi ? 1u : 0u);
        }

        /// <summary>
        /// Pulses the Salzburg interrupt/reset register for the given port.
        /// </summary>
        public void resetSalzburg(byte port)
        {
            FXintf.wregWrite(FpgaRegs.EARC_SLZB_INT, (uint)(1 << port));
            Thread.Sleep(POLL_MS);
            FXintf.wregWrite(FpgaRegs.EARC_SLZB_INT, 0);
        }

        /// <summary>
        /// The same reset on the other board (FX2intf's second device).
        /// </summary>
        public void resetSalzburg_2(byte port)
        {
            FXintf.SwitchOtherDevice(true);
            try { resetSalzburg(port); }
            finally { FXintf.SwitchOtherDevice(false); }
        }

        /// <summary>
        /// Sends the CEC message &lt;Initiate ARC&gt; (0xC0) from the audio system (5) to the TV (0):
        /// the header and the opcode are written to the CEC data register.
        /// </summary>
        public void SendARCInitate()
        {
            FXintf.wregWrite(FpgaRegs.EARC_CEC_DATA, (uint)((((int)CEC_LA.AS << 4) | (int)CEC_LA.TV) << 8 | (int)CEC_eARC_Cmd.Initiate_ARC));
            Log("TE sends <Initiate ARC>");
        }
    }
}
