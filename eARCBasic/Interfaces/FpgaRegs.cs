/*
 * Holds fixed register addresses and bit values for two devices as compile-time constants, with no
 * methods. FpgaRegs lists uint addresses from 0x830D to 0x8587 plus three EDID bit masks.
 * SalzburgRegs lists byte-sized page numbers and register offsets.
 */
namespace eARCBasic.Interfaces
{
    /// <summary>
    /// With default internal access, these constants are usable only inside this assembly. Being
    /// const, each value is copied into the code that uses it at compile time, so a change takes
    /// effect only after that code is rebuilt.
    /// </summary>
    class FpgaRegs
    {
        public const uint EARC_CAP_DATA = 0x0000_830D;
        public const uint EARC_UC_RESET = 0x0000_830E;
        public const uint EARC_SLZB_INT = 0x0000_830F;
        public const uint EARC_STR_TIME_L = 0x0000_8403;
        public const uint EARC_STR_TIME_H = 0x0000_8404;
        public const uint EARC_FPGA_DAT = 0x0000_8405;
        public const uint EARC_FPGA_VER = 0x0000_8406;
        public const uint EARC_CAP_DONE = 0x0000_8407;//XPT_RX_INT_EARC_CAP_DONE
        public const uint EARC_CAP_STOP = 0x0000_8408;
        public const uint EARC_HPD_DATA = 0x0000_8409;
        public const uint EARC_HPD_DONE = 0x0000_840A;
        public const uint EARC_HPD_LEN = 0x0000_840B;

        /// <summary>
        /// This group runs consecutively from 0x8541 to 0x8545; the next group starts at 0x8553.
        /// </summary>
        public const uint EARC_AUD_CAP_START = 0x0000_8541;
        public const uint EARC_AUD_CAP_SIZE = 0x0000_8542;
        public const uint EARC_AUD_CAP_LOCK = 0x0000_8543;
        public const uint EARC_AUD_CAP_DONE = 0x0000_8544;
        public const uint EARC_AUD_CAP_DATA = 0x0000_8545;
        public const uint EARC_TX_EXT_EN_L = 0x0000_8553;
        public const uint EARC_TX_PHAL_ON_L = 0x0000_8554;
        public const uint EARC_TX_TX_I2S_PINS = 0x0000_8555;
        public const uint EARC_TX_SPDIF_SEL = 0x0000_8556;

        public const uint EARC_CEC_DATA = 0x0000_8560;
        public const uint EARC_CEC_LEN = 0x0000_8561;
        public const uint EARC_CEC_DONE = 0x0000_8562;
        public const uint EARC_TX_RAK_MCLK_SEL = 0x0000_856A;

        //0b0110 set VSYNC as trigger mode, trigger enabled mode  (before start capture, reset the xpt_rx_fpga)
        //0b0000 set VSYNC as trigger mode, trigger off         (before start capture, reset the xpt_rx_fpga)
        public const uint EARC_TRIG_I = 0x0000_856C;
        public const uint EARC_TRIG_O = 0x0000_856D; 
        public const uint EARC_AUD_SNOOP_EN = 0x0000_856E;

        /// <summary>
        /// The audio clock group takes five consecutive addresses, 0x8570 to 0x8574.
        /// </summary>
        public const uint EARC_AUD_CLK_RESET = 0x0000_8570;
        public const uint EARC_AUD_CLK_CAP_DONE = 0x0000_8571;
        public const uint EARC_AUD_CLK_CAP_STOP = 0x0000_8572;
        public const uint EARC_AUD_CLK_CAP_DATA = 0x0000_8573;
        public const uint EARC_AUD_CLK_CAP_LEN = 0x0000_8574;

        /// <summary>
        /// EDID access uses four consecutive addresses, 0x8576 to 0x8579.
        /// </summary>
        public const uint EDID_CONFIG = 0x0000_8576;
        public const uint EDID_DATA = 0x0000_8577;
        public const uint EDID_ADDR = 0x0000_8578;
        public const uint EDID_RESET = 0x0000_8579;

        public const uint AUD_CAPTURE_PHASE = 0x0000_8587;

        /// <summary>
        /// Each EDID value is a different single bit (bits 0, 2 and 7), so any of them can be
        /// combined with | in one byte without overlapping.
        /// </summary>
        public const byte EDID_BIT_READ = 0x01;
        public const byte EDID_BIT_CLEAR = 0x04;
        public const byte EDID_BIT_ENABLE = 0x80;
    }

    /// <summary>
    /// All values here are bytes, so each page or register number must fit in 0 to 255.
    /// </summary>
    class SalzburgRegs
    {
        public const byte SALZ_PAGE_VIENNA = 0x60;

        public const byte SALZ_REG_SNOOP_EN = 0x28;
        public const byte SALZ_REG_SPDIF_SEL = 0x11;
        public const byte SALZ_REG_IO_OEN = 0x9;

        public const byte SALZ_REG_TEST_CTRL = 0x2F;
        public const byte SALZ_REG_MCLK_CTRL = 0x1B;
        public const byte SALZ_PAGE_VIOLA_PHY = 0x64;
        /// <summary>
        /// This has the same value as SALZ_PAGE_VIOLA_PHY, 0x64, but the two are separate names, so
        /// changing one leaves the other as it is.
        /// </summary>
        public const byte SALZ_REG_VIOLA_MODE = 0x64;

        public const byte SALZ_PAGE_EARCTX = 0x6A;
        public const byte SALZ_REG_DISCSTAT = 0x77;

        public const byte SALZ_REG_CHST0 = 0x3; //0x83 0xA7 -- tx offset 0
        public const byte SALZ_REG_CHST1 = 0x4; //0x90 0x04 -- tx offset 1
        public const byte SALZ_REG_CHST3 = 0x6; //0x4A 0x40 -- tx offset 3
        public const byte SALZ_REG_CHST4 = 0x7; //0x02 0x02 -- tx offset 4
        public const byte SALZ_REG_CHST5 = 0x8; //0x08 0x08 -- tx offset 5
        public const byte SALZ_REG_EXTRA1 = 0xa; //0.. tx offset 7-~20
        public const byte SALZ_REG_EXTRA2 = 0xb; //0.. tx offset 21-~34
        public const byte SALZ_REG_CSUPG = 0xd; //tx capability upgradable

        public const byte SALZ_PAGE_EARCRX = 0x6E;
        public const byte SALZ_REG_DISCSTAT_RX = 0x68;
    }
}
