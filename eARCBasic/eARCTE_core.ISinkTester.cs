using System;
using System.Collections.Generic;
using System.Threading;
using eARCBasic.Interfaces;

namespace eARCBasic
{
    /// <summary>
    /// ISinkTester: the tester as eARC TX (the HDMI sink) towards an eARC RX DUT. It drives HPD,
    /// writes the TX status byte and the channel status the DUT receives, and loads the base
    /// board's EDID.
    /// </summary>
    public partial class eARCTE_core : ISinkTester
    {
        private bool g_txCapsStatusRead;

        #region TX settings
        // The TX settings below have no register of their own: each is written to the eARC TX page
        // at the discovery register's offset plus the index below (index 0 is the discovery state).
        private enum TxSetting : byte { DiscStat, NoRespComma, DutHbLenL, DutHbLenH, OncePacket, OnceCount, OnceCommand, OnceBitsL, OnceBitsH, Once, AudErrBlock, AudErrBit, AudErrRam, AudErrLen, LossOfAudio, AudioFile, AudioFile2 }

        /// <summary>
        /// What the armed one-shot does to the TE's next matching packet; None disarms it.
        /// </summary>
        private enum TxOnce : byte { None, RetryData, InvertFirstHalf, InvertSecondHalf, InvertBits, PartialSequence }

        private void TxWrite(TxSetting setting, int value)
        {
            SalzWrite(SalzburgRegs.SALZ_PAGE_EARCTX, (byte)(SalzburgRegs.SALZ_REG_DISCSTAT + (byte)setting), (byte)value);
        }

        /// <summary>
        /// Writes the packet position, wait count, command and bit mask first and the kind last,
        /// which arms the one-shot.
        /// </summary>
        private void TxArmOnce(TxOnce kind, int waitPacket, int waitCount, int teCommand, int bits)
        {
            TxWrite(TxSetting.OncePacket, waitPacket);
            TxWrite(TxSetting.OnceCount, waitCount);
            TxWrite(TxSetting.OnceCommand, teCommand);
            TxWrite(TxSetting.OnceBitsL, bits);
            TxWrite(TxSetting.OnceBitsH, bits >> 8);
            TxWrite(TxSetting.Once, (int)kind);
        }

        partial void ResetSinkSettings()
        {
            g_txCapsStatusRead = false;
            TxWrite(TxSetting.Once, (int)TxOnce.None);
            TxWrite(TxSetting.AudErrLen, 0);
            SetDUTHeartBeatLength(0);
        }
        #endregion

        /// <summary>
        /// Applies config, raises HPD and waits up to config.cdf_test_period ms for the eARC
        /// discovery; true when the link is up. With isCEC (ARC fallback) the CEC capture runs
        /// too and the whole period is captured for the caller, who judges the CEC messages.
        /// </summary>
        public bool Establish_Connection_to_eARC_RX_Procedure(ConnectionTimingConfigsTx config, bool isCEC = false)
        {
            print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            // The TX timings have no register of their own: they go through the PHY settings (Viola page).
            SetRuntimeBitTiming(config.bit_timing);
            SetTxPhyEarcValid(config.Ttx_conn_earc_valid);
            SetPhyHpdOffAfterFirstComma(config.hpdLowAfterFirstComma);
            SetTxNoRespComma(config.not_resp_comma);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_SNOOP_EN, config.snoop_common_msgs ? 1u : 0u);
            SalzWrite(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_SNOOP_EN, (byte)(config.snoop_common_msgs ? 1 : 0));
            TxSetAudio(config);

            // HPD goes low and high again, so the new capture holds the rise the DUT connects after.
            SetHpdState(false);
            Thread.Sleep(SpecValues.TEARC_HPD_LOW.Minimum);
            RestartCapture(isCEC);
            SetHpdState(true);

            if (isCEC)
            {
                Thread.Sleep((int)config.cdf_test_period);
                Log("ARC fallback: CEC captured for {0} ms", config.cdf_test_period);
                return true;
            }
            if (!WaitFor(TxDiscovered, (int)config.cdf_test_period))
            {
                Log("Error : no eARC connection to the DUT within {0} ms", config.cdf_test_period);
                return false;
            }
            Log("eARC connection to the DUT is up");
            if ((config.read_caps_in_conn || g_txCapsStatusRead) && !ReadCapabilityRegs())
            {
                Log("Error : the DUT's Capabilities Data Structure was not read");
            }
            return true;
        }

        /// <summary>
        /// External paths enable the external input (active low), FPGA_PHY turns PHAL on (active
        /// low), the I2S paths use the I2S pins and the SPDIF select takes the path number. The
        /// Salzburg takes SPDIF or I2S by audio_mode_spdif.
        /// </summary>
        private void TxSetAudio(ConnectionTimingConfigsTx config)
        {
            StreamAudPath path = config.audioPath;
            FXintf.wregWrite(FpgaRegs.EARC_TX_EXT_EN_L, (path < StreamAudPath.FPGA_SPDIF) ? 0u : 1u);
            FXintf.wregWrite(FpgaRegs.EARC_TX_PHAL_ON_L, (path == StreamAudPath.FPGA_PHY) ? 0u : 1u);
            FXintf.wregWrite(FpgaRegs.EARC_TX_TX_I2S_PINS, (path == StreamAudPath.GPIO_I2S || path == StreamAudPath.FPGA_I2S) ? 1u : 0u);
            FXintf.wregWrite(FpgaRegs.EARC_TX_SPDIF_SEL, (uint)path);
            SalzWrite(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_SPDIF_SEL, (byte)(config.audio_mode_spdif ? 1 : 0));
            TxWrite(TxSetting.AudioFile, (int)config.audioFile);
            TxWrite(TxSetting.AudioFile2, (int)config.audioFile2);
        }

        public void SetDUTHeartBeatLength(int lenUs)
        {
            TxWrite(TxSetting.DutHbLenL, lenUs);
            TxWrite(TxSetting.DutHbLenH, lenUs >> 8);
        }

        /// <summary>
        /// Bit period, toggle and heartbeat period of the TE as TX, changed while connected.
        /// </summary>
        public void SetRuntimeBitTiming(TxBitTiming timing)
        {
            SetPhyBitTiming(true, timing.TeARC_Bit_CM, timing.TeARC_TGL_CM);
            SetPhyHBGapTime(timing.THeartBeat);
        }

        public void SetRuntimeRetryDataOnce(int waitPacket, int waitCount)
        {
            TxArmOnce(TxOnce.RetryData, waitPacket, waitCount, 0, 0);
        }

        public void SetTxNoRespComma(bool en)
        {
            TxWrite(TxSetting.NoRespComma, en ? 1 : 0);
        }

        #region TX status byte
        /// <summary>
        /// The TX status byte the TE writes to the DUT (EARC_TX_STAT, device 0x74 offset 0xD1).
        /// </summary>
        public void SetTxStatusReg(byte value)
        {
            SalzWrite(SpecValues.STATUS_ID, SpecValues.SOURCE_STATUS_OFFSET, value);
        }

        public void SetRuntimeTxStateBits(byte bitsMask, byte bitsValue)
        {
            SalzUpdate(SpecValues.STATUS_ID, SpecValues.SOURCE_STATUS_OFFSET, bitsMask, bitsValue);
        }

        public void SetTxStatusBitHDMIHpd(bool bitV)
        {
            SetRuntimeTxStateBits(SpecValues.BIT_HDMI_HPD, bitV ? SpecValues.BIT_HDMI_HPD : (byte)0);
        }
        #endregion

        public void InvertTERequestBit(int waitPacket, int teCommand, PacketBits bitInvert, bool firstHalf)
        {
            TxArmOnce(firstHalf ? TxOnce.InvertFirstHalf : TxOnce.InvertSecondHalf, waitPacket, 0, teCommand, (int)bitInvert);
        }

        public void InvertTERequestBitsOnce(int waitPacket, int teCommand)
        {
            TxArmOnce(TxOnce.InvertBits, waitPacket, 0, teCommand, 0);
        }

        /// <summary>
        /// The TE aborts its command after packet waitCount (0 opcode, 1 device ID, 2 offset) of
        /// a &lt;Read&gt; (waitPacket 1) or &lt;Write&gt; (waitPacket 2) and starts a new opcode.
        /// </summary>
        public void SetPartialSequence(int waitPacket, int waitCount)
        {
            TxArmOnce(TxOnce.PartialSequence, waitPacket, waitCount, 0, 0);
        }

        public bool ReadDDCPackets(byte devId, byte offset, out byte data)
        {
            return ReadPhyPacket(devId, offset, out data);
        }

        /// <summary>
        /// Type_Null goes back to normal audio, as StopAudioPhyMode does.
        /// </summary>
        public void SwitchToPhyModeAudio(AudioDataType phyFile)
        {
            PhyWrite(PhySetting.Audio, (int)phyFile);
        }

        /// <summary>
        /// When on, every connection reads the DUT's Capabilities Data Structure, as
        /// read_caps_in_conn does.
        /// </summary>
        public void EnableCapsStatusRead(bool en)
        {
            g_txCapsStatusRead = en;
        }

        public CapabilityAndStatus GetCapsAndStatus()
        {
            DecodeCapture();
            return CaptureDecoder.DecodeCapsAndStatus(ref g_capBits);
        }

        public void DebugLossOfAudio(byte en)
        {
            TxWrite(TxSetting.LossOfAudio, en);
        }

        #region base board EDID
        // No register is named for the base board's HPD: the nearest is EDID_CONFIG, bit 1.
        private const uint TxEdidHpd = 0x02;

        public bool GetBaseBoardHpdState()
        {
            return (FXintf.wregRead(FpgaRegs.EDID_CONFIG) & TxEdidHpd) != 0;
        }

        /// <summary>
        /// Resets the EDID memory, writes edidData from address 0 and enables the EDID.
        /// </summary>
        public void InitBaseBoardEDID(List<byte> edidData)
        {
            FXintf.wregWrite(FpgaRegs.EDID_CONFIG, 0);
            FXintf.wregWrite(FpgaRegs.EDID_RESET, 1);
            FXintf.wregWrite(FpgaRegs.EDID_RESET, 0);
            for (int i = 0; i < edidData.Count; i++)
            {
                FXintf.wregWrite(FpgaRegs.EDID_ADDR, (uint)i);
                FXintf.wregWrite(FpgaRegs.EDID_DATA, edidData[i]);
            }
            FXintf.wregWrite(FpgaRegs.EDID_CONFIG, FpgaRegs.EDID_BIT_ENABLE);
        }

        /// <summary>
        /// True when the DUT has read the base board's EDID since the last clear.
        /// </summary>
        public bool CheckBaseBoardEdidReadOut()
        {
            return (FXintf.wregRead(FpgaRegs.EDID_CONFIG) & FpgaRegs.EDID_BIT_READ) != 0;
        }

        public void ClearBaseBoardEDIDReadStatus()
        {
            uint config = FXintf.wregRead(FpgaRegs.EDID_CONFIG) & ~(uint)(FpgaRegs.EDID_BIT_READ | FpgaRegs.EDID_BIT_CLEAR);
            FXintf.wregWrite(FpgaRegs.EDID_CONFIG, config | FpgaRegs.EDID_BIT_CLEAR);
            FXintf.wregWrite(FpgaRegs.EDID_CONFIG, config);
        }
        #endregion

        #region channel status
        // CS byte n is the register SALZ_REG_CHST0 + n of the eARC TX page (CHST0..CHST5 are bytes
        // 0..5, SALZ_REG_EXTRA1 is byte 7), so CA (bits 136-143) is byte 17 and mute (bit 146)
        // byte 18, bit 2.
        private const byte TxCsCaReg = (byte)(SalzburgRegs.SALZ_REG_EXTRA1 + 10);
        private const byte TxCsMuteReg = (byte)(SalzburgRegs.SALZ_REG_EXTRA1 + 11);
        private const byte TxCsMute = 0x04;
        // No register is named for the multi-2ch copy: it is taken to follow the 24 CS bytes.
        private const byte TxCsMulti2ch = 24;

        /// <summary>
        /// Read-modify-write of the bits in bitsMask of the eARC TX page register regOffset.
        /// </summary>
        public void UpdateTxCsBit(byte regOffset, byte csBitsValue, byte bitsMask, bool updateCsMulti2ch = false)
        {
            SalzUpdate(SalzburgRegs.SALZ_PAGE_EARCTX, regOffset, bitsMask, csBitsValue);
            if (updateCsMulti2ch)
            {
                SalzUpdate(SalzburgRegs.SALZ_PAGE_EARCTX, (byte)(regOffset + TxCsMulti2ch), bitsMask, csBitsValue);
            }
        }

        public void SetMuteInCsBit(bool en)
        {
            UpdateTxCsBit(TxCsMuteReg, en ? TxCsMute : (byte)0, TxCsMute, true);
        }

        public void SetCAInCsBit(byte caValue, bool updateCsMulti2ch = false)
        {
            UpdateTxCsBit(TxCsCaReg, caValue, 0xFF, updateCsMulti2ch);
        }

        /// <summary>
        /// Multichannel 2ch: the 8-channel layout (7 in CS bits 44-47) with CA 2.0.
        /// </summary>
        public void UpdateTxCsBitForMulti2ch()
        {
            UpdateTxCsBit(SalzburgRegs.SALZ_REG_CHST5, 0x70, 0xF0, true);
            SetCAInCsBit((byte)AudioCA.CA_2_0_CH, true);
        }
        #endregion

        /// <summary>
        /// Inserts bitLen bit errors from bitIdx of the audio payload; payloadIdx is the block
        /// order (0 Pa,Pb, 1 Pb,Pa) and bitLen 0 turns the insertion off.
        /// </summary>
        public void InsertAudioErrorBits(int payloadIdx, int bitIdx, int bitLen, bool for2ndRAM)
        {
            TxWrite(TxSetting.AudErrBlock, payloadIdx);
            TxWrite(TxSetting.AudErrBit, bitIdx);
            TxWrite(TxSetting.AudErrRam, for2ndRAM ? 1 : 0);
            TxWrite(TxSetting.AudErrLen, bitLen);
        }
    }
}
