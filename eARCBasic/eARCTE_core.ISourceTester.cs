using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using eARCBasic.Interfaces;

namespace eARCBasic
{
    /// <summary>
    /// ISourceTester: the tester acts as eARC RX (and HDMI source) towards a source DUT, the
    /// eARC TX. The DUT writes its status to the tester's registers and reads the tester's
    /// Capabilities Data Structure from them: the tester's registers are the Salzburg I2C
    /// slaves of the same device IDs (SpecValues.STATUS_ID, SpecValues.E_EDID_ID).
    /// </summary>
    public partial class eARCTE_core : ISourceTester
    {
        // Register 0x8559 is not in FpgaRegs: it is the app config register that CommandLineControl's
        // StopSalzbrugFW uses, bit 0 stops the Salzburg FW.
        private const uint RX_SALZ_APP_CFG = 0x8559;
        private const int RX_SALZ_STOP_MS = 50;
        // 6 and 2 blocks of 384 subframes: the full one covers the decoder's 1000 checked pairs.
        private const uint RX_AUD_FULL_SAMPLES = 384 * 6;
        private const uint RX_AUD_SMALL_SAMPLES = 384 * 2;
        private const int RX_AUD_WAIT_MS = 500;
        // No pin is named for the external +5V driver: the nearest is the Salzburg IO output
        // enable register, bit 2 (bits 0 and 1 are HPD and +5V).
        private const byte RX_IO_AVG_5V = 0x04;
        private byte g_rxPort = 1;

        // The settings of the tester as eARC RX have no register of their own: each is written
        // to the eARC RX page after the discovery state register, at the index below.
        private enum RxSetting : byte { Port, CommaOn, CommaOff, NoSendComma, NoFirstHbWrite, BitTime, TglTime, Response, NoRespondHB, NackOnce, NackPayload, TimeoutOnce, UncorrectableOnce, InvertCommand, InvertMaskL, InvertMaskH, InvertOnce, VideoVic }

        private void RxWrite(RxSetting setting, int value)
        {
            SalzWrite(SalzburgRegs.SALZ_PAGE_EARCRX, (byte)(SalzburgRegs.SALZ_REG_DISCSTAT_RX + 1 + (byte)setting), (byte)value);
        }

        /// <summary>
        /// Clears the one-shot answers (NACK, timeout, uncorrectable, inverted bits) and the
        /// "stop answering" switches, so the next test starts with a tester that answers normally.
        /// </summary>
        partial void ResetSourceSettings()
        {
            RxWrite(RxSetting.NoSendComma, 0);
            RxWrite(RxSetting.NoFirstHbWrite, 0);
            RxWrite(RxSetting.NoRespondHB, 0);
            RxWrite(RxSetting.NackOnce, 0);
            RxWrite(RxSetting.TimeoutOnce, 0);
            RxWrite(RxSetting.UncorrectableOnce, 0);
            RxWrite(RxSetting.InvertOnce, 0);
        }

        private static int RxMsLeft(DateTime end)
        {
            return Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds);
        }

        /// <summary>
        /// Selects port data, applies config, drives +5V and waits up to config.cdf_test_period
        /// ms for the DUT's HPD and then for the eARC discovery. With arcfallback no eARC link
        /// is expected: the CEC capture is restarted too and the whole period is left to the
        /// DUT's CEC ARC fallback. false (with a log line) when the DUT is not there in time.
        /// </summary>
        public bool Establish_Connection_to_eARC_TX_Procedure(ConnectionTimingConfigsRx config, bool arcfallback = false, byte data = 1)
        {
            Log("Establish eARC connection to the DUT (eARC TX) on port {0}{1} ...", data, arcfallback ? ", ARC fallback expected" : "");
            stopSalzburg(true);
            setPort(data);
            stopSalzburg(false);

            RxWrite(RxSetting.CommaOn, config.Trx_conn_comma_on);
            RxWrite(RxSetting.CommaOff, config.Trx_conn_comma_off);
            SetRxNoSendComma(config.not_send_comma);
            SetRuntimeBitTiming(config.bit_timing);
            RxWrite(RxSetting.NoFirstHbWrite, config.timeout_1st_hb_write ? 1 : 0);
            if (config.other_hdmi_out)
            {
                // The other board is the HDMI source at the DUT's other HDMI input.
                FXintf.SwitchOtherDevice(true);
                try { Set5vState(true); }
                finally { FXintf.SwitchOtherDevice(false); }
            }

            RestartCapture(arcfallback);
            Set5vState(true);
            if (config.by_pass_conn_check)
            {
                Log("Connection check is bypassed.");
                return true;
            }

            DateTime end = DateTime.Now.AddMilliseconds(config.cdf_test_period);
            if (!WaitFor(GetHpdState, RxMsLeft(end)))
            {
                Log("Error : the DUT does not set HPD within {0} ms.", config.cdf_test_period);
                return false;
            }
            if (arcfallback)
            {
                Thread.Sleep(RxMsLeft(end));
                Log("HPD is high, the test period for the ARC fallback is over.");
                return true;
            }
            if (!WaitFor(RxDiscovered, RxMsLeft(end)))
            {
                Log("Error : eARC connection is not established within {0} ms.", config.cdf_test_period);
                return false;
            }
            if (!config.audio_check_only)
            {
                CommonModeTimings timings = GetLastCommonTimings();
                Log("Common mode timings: Ttx_conn_comma_count = {0}, Ttx_conn_earc_valid = {1}", timings.Ttx_conn_comma_count, timings.Ttx_conn_earc_valid);
            }
            Log("eARC connection is established.");
            return true;
        }

        /// <summary>
        /// Writes the tester's Capabilities Data Structure: version 1, block 1 (CTA audio) with
        /// an Audio Data Block and, for 8 channels, a Speaker Allocation Data Block, then the end
        /// marker 0. audioSFCombo holds the AudioSF rates in bits 0..7 and the AudioBW widths in
        /// bits 8..15 (16 bit when none); otherConfigs holds CapabilityConfigs flags.
        /// </summary>
        public void ConfigureCapabilities(int audioSFCombo, int otherConfigs = 0)
        {
            byte rates = (byte)(audioSFCombo & 0x7F);
            byte widths = (byte)((audioSFCombo >> 8) & 0x07);
            if (widths == 0) widths = (byte)AudioBW.BW_16B;
            if ((otherConfigs & (int)CapabilityConfigs.CC_8ch_24bit_LPCM) != 0) widths |= (byte)AudioBW.BW_24B;
            int channels = ((otherConfigs & (int)CapabilityConfigs.CC_SimplePcm) != 0) ? 2 : 8;

            // Short Audio Descriptors: for compressed formats the 3rd byte is the maximum bit
            // rate / 8 kbps (AC3 640 kbps, DTS 1536 kbps), for the HBR formats it is 0.
            List<byte> sads = RxSad(AudioCodingType.LPCM, channels, rates, widths);
            if ((otherConfigs & ((int)CapabilityConfigs.CC_SimpleCompressed | (int)CapabilityConfigs.CC_2ch_16bit_Compress)) != 0)
            {
                sads.AddRange(RxSad(AudioCodingType.AC3, 2, rates, 80));
            }
            if ((otherConfigs & (int)CapabilityConfigs.CC_2ch_16bit_Compress) != 0)
            {
                sads.AddRange(RxSad(AudioCodingType.DTS, 2, rates, 192));
            }
            if ((otherConfigs & (int)CapabilityConfigs.CC_8ch_16bit_Compress) != 0)
            {
                sads.AddRange(RxSad(AudioCodingType.eAC3_DDplus, 8, rates, 0));
                sads.AddRange(RxSad(AudioCodingType.DTS_HD, 8, rates, 0));
                sads.AddRange(RxSad(AudioCodingType.MAT, 8, rates, 0));
            }

            List<byte> block = new List<byte>();
            block.Add((byte)((1 << 5) | sads.Count));
            block.AddRange(sads);
            if (channels == 8)
            {
                // FL/FR, LFE, FC, RL/RR, RLC/RRC: 7.1
                block.AddRange(new byte[] { (4 << 5) | 3, 0x4F, 0x00, 0x00 });
            }
            List<byte> cds = new List<byte> { 0x01, 0x01, (byte)block.Count };
            cds.AddRange(block);
            cds.Add(0x00);

            // No register is named for the tester's CDS: it is written to the Salzburg slave
            // SpecValues.E_EDID_ID (0xA0), the device the DUT reads it from.
            for (int i = 0; i < cds.Count; i++)
            {
                SalzWrite(SpecValues.E_EDID_ID, (byte)i, cds[i]);
            }
            Log("TE capabilities: {0}", string.Join(" ", cds.Select(b => b.ToString("x2"))));
        }

        private static List<byte> RxSad(AudioCodingType type, int channels, byte rates, byte third)
        {
            return new List<byte> { (byte)(((int)type << 3) | (channels - 1)), rates, third };
        }

        /// <summary>
        /// Sets or clears STAT_CHNG, CAP_CHNG and EARC_HPD in the tester's EARC_RX_STAT; the
        /// other bits are kept.
        /// </summary>
        public void SetRxStatusReg(bool statChg, bool capChg, bool earcHpd)
        {
            byte value = (byte)((statChg ? SpecValues.BIT_STAT_CHNG : 0) | (capChg ? SpecValues.BIT_CAP_CHNG : 0) | (earcHpd ? SpecValues.BIT_EARC_HPD : 0));
            SalzUpdate(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, SpecValues.BIT_STAT_CHNG | SpecValues.BIT_CAP_CHNG | SpecValues.BIT_EARC_HPD, value);
        }

        public void SetRxNoSendComma(bool en)
        {
            RxWrite(RxSetting.NoSendComma, en ? 1 : 0);
        }

        /// <summary>
        /// Bit and toggle times are written in 10 ns units, the response time in 100 ns units.
        /// </summary>
        public void SetRuntimeBitTiming(RxBitTiming timing)
        {
            RxWrite(RxSetting.BitTime, timing.TeARC_Bit_CM / 10);
            RxWrite(RxSetting.TglTime, timing.TeARC_TGL_CM / 10);
            RxWrite(RxSetting.Response, timing.TeARC_CM_RESPONSE / 100);
        }

        /// <summary>
        /// The tester answers &lt;NACK&gt; once, to the next packet of this type and payload.
        /// </summary>
        public void SetRuntimeNACKOnce(PacketType type, int payload)
        {
            RxWrite(RxSetting.NackPayload, payload);
            RxWrite(RxSetting.NackOnce, 0x80 | (int)type);
        }

        public void SetNoRespondHeartBeat(bool en)
        {
            RxWrite(RxSetting.NoRespondHB, en ? 1 : 0);
        }

        /// <summary>
        /// Resets the Salzburg FW of the port last selected by setPort.
        /// </summary>
        public void ExtraFWReset()
        {
            resetSalzburg(g_rxPort);
        }

        /// <summary>
        /// Inverts the bits of bitInvert in one later response, picked by waitPacket and the
        /// tester's command teCommand; bit 7 of the packet byte marks the first half.
        /// </summary>
        public void InvertTERespondBit(int waitPacket, int teCommand, PacketBits bitInvert, bool firstHalf)
        {
            RxWrite(RxSetting.InvertCommand, teCommand);
            RxWrite(RxSetting.InvertMaskL, (int)bitInvert & 0xFF);
            RxWrite(RxSetting.InvertMaskH, ((int)bitInvert >> 8) & 0xFF);
            RxWrite(RxSetting.InvertOnce, (waitPacket & 0x7F) | (firstHalf ? 0x80 : 0));
        }

        /// <summary>
        /// Inverts all the bits of the first half of one later response.
        /// </summary>
        public void InvertTERespondBitsOnce(int waitPacket, int teCommand)
        {
            InvertTERespondBit(waitPacket, teCommand, (PacketBits)0xFFFF, true);
        }

        /// <summary>
        /// waitPacket 1 &lt;READ&gt; / 2 &lt;WRITE&gt;, waitCount 0 opcode / 1 device ID / 2 offset:
        /// the tester does not answer that packet, once.
        /// </summary>
        public void SetRespondTimeoutOnce(int waitPacket, int waitCount)
        {
            RxWrite(RxSetting.TimeoutOnce, (waitPacket << 4) | (waitCount & 0x0F));
        }

        /// <summary>
        /// The tester answers the packet picked as in SetRespondTimeoutOnce with a packet whose
        /// ECC cannot correct it, once.
        /// </summary>
        public void SetRespondUncorrectablePacketOnce(int waitPacket, int waitCount)
        {
            RxWrite(RxSetting.UncorrectableOnce, (waitPacket << 4) | (waitCount & 0x0F));
        }

        public AudioResults GetAudioResults()
        {
            return RxCaptureAudio(RX_AUD_FULL_SAMPLES);
        }

        public AudioResults GetSmallAudioResults()
        {
            return RxCaptureAudio(RX_AUD_SMALL_SAMPLES);
        }

        /// <summary>
        /// Captures samples 64-bit subframes (two reads of the data register, low word first)
        /// and decodes them. When the capture is not done within RX_AUD_WAIT_MS, every check
        /// flag of the result is false.
        /// </summary>
        private AudioResults RxCaptureAudio(uint samples)
        {
            AudioResults res;
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_DONE, 0);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_SIZE, samples);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_START, 1);
            bool done = WaitFor(() => FXintf.wregRead(FpgaRegs.EARC_AUD_CAP_DONE) != 0, RX_AUD_WAIT_MS);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_START, 0);
            if (!done)
            {
                Log("Error : no audio is captured within {0} ms.", RX_AUD_WAIT_MS);
                res = new AudioResults();
                res.PreambleOk = false;
                res.BiPhaseCodeOk = false;
                res.CbitsCorrect = false;
                res.UbitsCorrect = false;
                res.VbitsCorrect = false;
                res.PbitsCorrect = false;
                res.ECCCorrect = false;
            }
            else
            {
                // LOCK holds the captured samples while the data register is read.
                FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_LOCK, 1);
                List<UInt64> data = new List<UInt64>((int)samples);
                for (uint i = 0; i < samples; i++)
                {
                    uint low = FXintf.wregRead(FpgaRegs.EARC_AUD_CAP_DATA);
                    uint high = FXintf.wregRead(FpgaRegs.EARC_AUD_CAP_DATA);
                    data.Add(((UInt64)high << 32) | low);
                }
                FXintf.wregWrite(FpgaRegs.EARC_AUD_CAP_LOCK, 0);
                string decLog = "";
                res = AudioDecoder.DecodeAudio(ref data, ref decLog);
                if (decLog != "") Log(decLog);
            }
            res.ClockRate = ReadAudioClock();
            return res;
        }

        /// <summary>
        /// true when the 4 sample-rate bits of the channel status (bits 24..27) are those of
        /// sfType.
        /// </summary>
        public bool CompareSFtoCs(AudioSF sfType, byte csBits)
        {
            return ((byte)Convert2CsSF(sfType) & 0x0F) == (csBits & 0x0F);
        }

        public void UseAVG5VControl(bool en)
        {
            SalzUpdate(SalzburgRegs.SALZ_PAGE_VIENNA, SalzburgRegs.SALZ_REG_IO_OEN, RX_IO_AVG_5V, en ? RX_IO_AVG_5V : (byte)0);
        }

        public void StartAudClkMonitor()
        {
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CLK_RESET, 1);
            Thread.Sleep(POLL_MS);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CLK_RESET, 0);
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CLK_CAP_STOP, 0);
        }

        /// <summary>
        /// Stops the monitor and returns how long the audio clock stopped, in ns; 0 when it
        /// did not stop. No unit is named: EARC_AUD_CLK_CAP_LEN is taken as the stop length in
        /// 10 ns capture ticks, EARC_AUD_CLK_CAP_DONE as "a stop was seen".
        /// </summary>
        public ulong GetAudClkMonResult()
        {
            FXintf.wregWrite(FpgaRegs.EARC_AUD_CLK_CAP_STOP, 1);
            if (FXintf.wregRead(FpgaRegs.EARC_AUD_CLK_CAP_DONE) == 0)
            {
                Log("The audio clock monitor saw no clock stop.");
                return 0;
            }
            return FXintf.wregRead(FpgaRegs.EARC_AUD_CLK_CAP_LEN) * (ulong)CAP_TICK_NS;
        }

        public void SetBaseBoardVideoOut(int vicId)
        {
            // No register is named for the base board's video: the VIC goes to the eARC RX page.
            RxWrite(RxSetting.VideoVic, vicId);
        }

        public void EnableRxCapChngResponse(int timeout, bool fastReturn = false)
        {
            RxChangeResponse(SpecValues.BIT_CAP_CHNG, SpecValues.BIT_CAP_CHNG_CONF, "CAP_CHNG", timeout, fastReturn);
        }

        public void EnableRxLatChngResponse(int timeout)
        {
            RxChangeResponse(SpecValues.BIT_STAT_CHNG, SpecValues.BIT_STAT_CHNG_CONF, "STAT_CHNG", timeout, false);
        }

        /// <summary>
        /// The change handshake within timeout ms: bit set in EARC_RX_STAT, wait for the DUT's
        /// confBit in EARC_TX_STAT, bit cleared, wait for confBit to clear. Without fastReturn
        /// the rest of the timeout is waited too, so the DUT's reads that follow are captured.
        /// </summary>
        private void RxChangeResponse(byte bit, byte confBit, string name, int timeout, bool fastReturn)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            Func<bool> conf = () => (SalzRead(SpecValues.STATUS_ID, SpecValues.SOURCE_STATUS_OFFSET) & confBit) != 0;
            SalzUpdate(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, bit, bit);
            if (!WaitFor(conf, RxMsLeft(end)))
            {
                Log("The DUT does not set {0}_CONF within {1} ms.", name, timeout);
            }
            SalzUpdate(SpecValues.STATUS_ID, SpecValues.SINK_STATUS_OFFSET, bit, 0);
            if (!WaitFor(() => !conf(), RxMsLeft(end)))
            {
                Log("The DUT does not clear {0}_CONF within {1} ms.", name, timeout);
            }
            if (!fastReturn)
            {
                Thread.Sleep(RxMsLeft(end));
            }
        }

        /// <summary>
        /// No unit is named: EARC_AUD_CLK_CAP_DATA is taken as the measured clock in kHz.
        /// </summary>
        public int ReadAudioClock()
        {
            return (int)FXintf.wregRead(FpgaRegs.EARC_AUD_CLK_CAP_DATA);
        }

        public List<byte> ReadBaseboardHDMIEdid(bool anotherDev)
        {
            if (anotherDev) FXintf.SwitchOtherDevice(true);
            try { return FXintf.BaseBoardEdidRead(); }
            finally { if (anotherDev) FXintf.SwitchOtherDevice(false); }
        }

        /// <summary>
        /// Polls the other board's HPD for up to timeout ms; the length in ms of its first low
        /// period that ends within the time, or -1 when HPD does not go low and back high.
        /// </summary>
        public int QueryAnotherHDMISignalHPD(int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            DateTime fall = DateTime.MinValue;
            FXintf.SwitchOtherDevice(true);
            try
            {
                while (DateTime.Now < end)
                {
                    bool hpd = GetHpdState();
                    if (!hpd && fall == DateTime.MinValue) fall = DateTime.Now;
                    if (hpd && fall != DateTime.MinValue) return (int)(DateTime.Now - fall).TotalMilliseconds;
                    Thread.Sleep(POLL_MS);
                }
            }
            finally { FXintf.SwitchOtherDevice(false); }
            return -1;
        }

        public void RevertClockWiseForCapture(bool en)
        {
            FXintf.wregWrite(FpgaRegs.AUD_CAPTURE_PHASE, en ? 1u : 0u);
        }

        public void PrintAudioCsBits(AudioResults result)
        {
            AudInfor cs = result.CsBits;
            Log("Channel status: format 0x{0:x2}, format ex 0x{1:x2}, layout 0x{2:x2}, category 0x{3:x2}, source {4}, channel {5}",
                cs.aud_format, cs.aud_format_ex, cs.layout, cs.catalog_code, cs.source_num, cs.channel_num);
            Log("  sample freq 0x{0:x}, clock accuracy 0x{1:x}, original sample freq 0x{2:x}, hbra {3}, CA 0x{4:x2}, LFE level 0x{5:x}, channel count {6}, capture index {7}",
                cs.sample_freq, cs.clock_accuracy, cs.original_sf, cs.hbra, cs.channel_alloc, cs.lfe_level, cs.channel_count, cs.cap_index);
            Log("  aif: {0}", string.Join(" ", cs.aif.Select(b => b.ToString("x2"))));
            Log("  bits: {0}", string.Concat(cs.bits.Select(b => b ? "1" : "0")));
        }

        /// <summary>
        /// true stops the Salzburg FW (bit 0 of FPGA register 0x8559), false lets it run; then
        /// 50 ms before the next access, as CommandLineControl's StopSalzbrugFW.
        /// </summary>
        public void stopSalzburg(bool en)
        {
            RegSetBit(RX_SALZ_APP_CFG, 0x01, en);
            Thread.Sleep(RX_SALZ_STOP_MS);
        }

        /// <summary>
        /// Selects the tester's eARC port; callers stop the Salzburg FW around it.
        /// </summary>
        public void setPort(byte data)
        {
            g_rxPort = data;
            RxWrite(RxSetting.Port, data);
        }
    }
}
