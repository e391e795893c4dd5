/*
 * Programs two clock synthesizer chips over I2C and reads back measured clock frequencies for
 * display. clockSet configures both synthesizers in turn through clockSyncSet. For each of three
 * outputs, clockSyncSet asks pll_PQ to turn a target against a 24000 reference into P, Q,
 * loop-filter, odd-bit and post-divider values. It packs these into three-byte register groups and
 * writes the dividers last, after holding them at zero. GetClockFreq turns a settled counter
 * register into a whole-number frequency string, and ClockCheck collects twelve of these into a
 * printed report; failures are printed through the parent core, not thrown.
 */
namespace eARCBasic
{
    // this is for clock gen.
    public class Clock
    {
        /// <summary>
        /// Hardware access used for every I2C write and register read in this class; set once by
        /// the constructor.
        /// </summary>
        public FX2intf FXintf;
        // constant value   0:10bit SYN1xxx control, 1:10bit SYN2xxx control
        uint syn1Port;
        uint syn2Port;
        /// <summary>
        /// CNST_REF_CK_FREQ (24) scales both the post-divider choice and the frequency readout,
        /// CNST_MAX_CK_FREQ (200) caps the post-divider, CNST_OSC_CNT (4096) divides the counter,
        /// the top bit marks a settled reading and the mask keeps the 31-bit count.
        /// </summary>
        uint CNST_REF_CK_FREQ, CNST_MAX_CK_FREQ, CNST_OSC_CNT, CNST_FREQ_SETTLE, CNST_FREQ_MASK;
        /// <summary>
        /// Parent core; in this class it is used only for print_log and print_result output.
        /// </summary>
        eARCTE_core g_hdcp2xTE_core;

        public Clock(FX2intf intf_p, eARCTE_core pParent)
        {
            g_hdcp2xTE_core = pParent;

            syn1Port = 0x212;
            syn2Port = 0x213;
            CNST_REF_CK_FREQ = 24;
            CNST_MAX_CK_FREQ = 200;
            CNST_OSC_CNT = 4096;
            CNST_FREQ_SETTLE = 0x80000000;
            CNST_FREQ_MASK = 0x7FFFFFFF;

            FXintf = intf_p;
        }

        /* Greatest Common Divisor */
        uint gcd(uint a, uint b)
        {
            if (a == 0)
                return b;
            while (b > 0)
            {
                if (a > b)
                    a = a - b;
                else
                    b = b - a;
            }
            return a;
        }

        /*
            P, Q values are calculated like below.
                <original>
                Div = Mclock * a / b / Fref
                      Div value의 범위는 16 ~ 1600 이다.
                      Div 값이 16 ~ 231 이면 LF = 0, 232 ~ 626 이면 LF = 1
                */
        public uint pll_PQ(uint input_F, uint output_F, ref uint Div, ref uint LF, ref uint PO, ref uint P, ref uint Q)
        {
            uint Pt, Qt;	/* for zero divider removing */
            uint tempVal;	  /* for gcd function */

            Pt = input_F;
            Qt = output_F;

            // Lifts a small Qt to at least 16 by a whole factor, e.g. Qt 5 gives factor 4 and Qt
            // 20. This Div is only a scale factor and is replaced by the post-divider computed
            // below.
            if (Qt < 16)
            {
                Div = 16 / Qt + 1;	// This calculation could make the value bigger than 16.
                Qt *= Div;
                Pt *= Div;
            }

            // Reducing by the common divisor keeps Qt and Pt as small as possible, so P and Q are
            // more likely to fit their register widths.
            tempVal = gcd(Qt, Pt);
            Qt /= tempVal;
            Pt /= tempVal;

            // Reduction can drop Qt below 16 again, so it is scaled back up by the same rule.
            if (Qt < 16)
            {
                tempVal = 16 / Qt + 1;	// This calculation could make the value bigger than 16.
                Qt *= tempVal;
                Pt *= tempVal;
            }

            // Maps Qt to a loop-filter code by range; a Qt above 1600 has no code and the call
            // fails.
            if ((Qt >= 16) && (Qt < 232))
                LF = 0;
            else if ((Qt >= 232) && (Qt < 627))
                LF = 1;
            else if ((Qt >= 627) && (Qt < 835))
                LF = 2;
            else if ((Qt >= 835) && (Qt < 1044))
                LF = 3;
            else if ((Qt >= 1044) && (Qt <= 1600))
                LF = 4;
            else
            {
                g_hdcp2xTE_core.print_log(string.Format("Error: Can't make Pixel clock.(Pt:{0}, Qt:{1})", Qt, Pt));
                return 0;
            }

            // Integer division picks the largest whole Div for which Div times the truncated
            // 24*Qt/Pt stays within 200. The floor of 1 covers ratios above 200.
            Div = CNST_MAX_CK_FREQ / (CNST_REF_CK_FREQ * Qt / Pt);
            if (Div == 0)
                Div = 1;
            Qt *= Div;

            // Qt is split into its lowest bit and a halved count less 3. P must fit in 10 bits
            // because only bits 0-9 are packed into the registers.
            PO = Qt % 2;
            P = Qt / 2 - 3;
            if (P > 1023)
            {
                g_hdcp2xTE_core.print_log(string.Format("Error: Can't make Pixel clock.(P:{0})", P));
                return 0;
            }

            // Q must fit in one byte; a Pt below 2 wraps the unsigned subtraction past 255 and is
            // rejected the same way.
            Q = Pt - 2;
            if (Q > 255)
                return 0;

            return 1;
        }

        /// <summary>
        /// Zeroes the three divider registers first, then writes CLKA's packed PLL bytes to eight
        /// register groups and CLKB's and CLKC's to one group each. After a fixed two-byte value at
        /// 0x0e it writes the computed dividers. If any pll_PQ call fails, it prints a result and
        /// returns, leaving the dividers at the zero written at the start.
        /// </summary>
        public void clockSyncSet(uint synPort, uint clka, uint clkb, uint clkc)
        {
            uint DivA = 0, DivB = 0, DivC = 0;
            uint LF = 0, PO = 0, P = 0, Q = 0;
            byte[] data = new byte[10];
            uint length;

            data[0] = (byte)(0x00);
            data[1] = (byte)(0x00);
            length = 1;
            FXintf.i2c_write(synPort, 0xd2, 0x08, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x0a, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x0c, data, length);

            if (pll_PQ(24000, clka, ref DivA, ref  LF, ref PO, ref  P, ref  Q) == 0)
            {
                g_hdcp2xTE_core.print_result(string.Format("Failed Syn1 CLKA PLL set!!!"));
                return;
            }

            // With P 46, LF 0, PO 1 and Q 14 this packs to bytes 14, 0x2E and 0x40|0x04 = 0x44;
            // the third byte carries P bits 8-9 in its low two bits.
            data[0] = (byte)Q;
            data[1] = (byte)(P & 0x00ff);
            data[2] = (byte)(0x40 | (LF << 3) | (PO << 2) | ((P & 0x0300) >> 8 & 0x03));

            length = 3;
            // The same three bytes go to eight consecutive three-byte groups from 0x40 to 0x55.
            FXintf.i2c_write(synPort, 0xd2, 0x40, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x43, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x46, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x49, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x4c, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x4f, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x52, data, length);
            FXintf.i2c_write(synPort, 0xd2, 0x55, data, length);

            if (pll_PQ(24000, clkb, ref DivB, ref LF, ref PO, ref P, ref Q) == 0)
            {
                g_hdcp2xTE_core.print_result(string.Format("Failed Syn1 CLKB PLL set!!!"));
                return;
            }
            data[0] = (byte)Q;
            data[1] = (byte)(P & 0x00ff);
            data[2] = (byte)(0x40 | (LF << 3) | (PO << 2) | ((P & 0x0300) >> 8 & 0x03));
            length = 3;
            FXintf.i2c_write(synPort, 0xd2, 0x11, data, length);

            if (pll_PQ(24000, clkc, ref DivC, ref LF, ref PO, ref P, ref Q) == 0)
            {
                g_hdcp2xTE_core.print_result(string.Format("Failed Syn1 CLKC PLL set!!!"));
                return;
            }
            data[0] = (byte)Q;
            data[1] = (byte)(P & 0x00ff);
            data[2] = (byte)(0x40 | (LF << 3) | (PO << 2) | ((P & 0x0300) >> 8 & 0x03));
            length = 3;
            FXintf.i2c_write(synPort, 0xd2, 0x14, data, length);
            data[0] = 0x39;
            data[1] = 0x08;
            length = 2;
            FXintf.i2c_write(synPort, 0xd2, 0x0e, data, length);
            length = 1;
            // The cast keeps only the low 8 bits of each divider.
            data[0] = (byte)DivA;
            FXintf.i2c_write(synPort, 0xd2, 0x08, data, length);
            data[0] = (byte)DivB;
            FXintf.i2c_write(synPort, 0xd2, 0x0a, data, length);
            data[0] = (byte)DivC;
            FXintf.i2c_write(synPort, 0xd2, 0x0c, data, length);
        }

        /// <summary>
        /// Configures the first synthesizer fully before the second; a failure in the first does
        /// not stop the second.
        /// </summary>
        public void clockSet(uint clk1a, uint clk1b, uint clk1c, uint clk2a, uint clk2b, uint clk2c)
        {
            clockSyncSet(syn1Port, clk1a, clk1b, clk1c);
            clockSyncSet(syn2Port, clk2a, clk2b, clk2c);
        }

        /// <summary>
        /// Reads all twelve frequency registers before printing. CLKA/B/C are printed as pairs:
        /// 0x218 with 0x21A, 0x219 with 0x21B, 0x8300 with 0x8301.
        /// </summary>
        public void ClockCheck()
        {
            string strNum1, strNum2, strNum3, strNum4, strNum5, strNum6, strNum7, strNum8;
            string strNum9, strNum10, strNum11, strNum12;

            strNum1 = GetClockFreq(0x0218);
            strNum2 = GetClockFreq(0x0219);
            strNum3 = GetClockFreq(0x8300);
            strNum4 = GetClockFreq(0x021A);
            strNum5 = GetClockFreq(0x021B);
            strNum6 = GetClockFreq(0x8301);

            // HDMI Sub
            strNum7 = GetClockFreq(0x8302);
            strNum8 = GetClockFreq(0x8303);
            //HDMI Side Port
            strNum9 = GetClockFreq(0x022B);
            strNum10 = GetClockFreq(0x022c);
            strNum11 = GetClockFreq(0x022d);
            strNum12 = GetClockFreq(0x022e);
            g_hdcp2xTE_core.print_result(string.Format("-- Clock Information =================================================\r\n"));
            g_hdcp2xTE_core.print_result(string.Format("-- HDMI Sub : (Rx){0}, (Tx){1}\r\n", strNum7, strNum8));
            g_hdcp2xTE_core.print_result(string.Format("-- HDMI Side: (0){0}, (1){1}, (2){2}, (3){3}\r\n", strNum9, strNum10, strNum11, strNum12));
            g_hdcp2xTE_core.print_result(string.Format("-- CLKA: {0}MHz, {1}MHz\r\n", strNum1, strNum4));
            g_hdcp2xTE_core.print_result(string.Format("-- CLKB: {0}MHz, {1}MHz\r\n", strNum2, strNum5));
            g_hdcp2xTE_core.print_result(string.Format("-- CLKC: {0}MHz, {1}MHz\r\n", strNum3, strNum6));
            g_hdcp2xTE_core.print_result(string.Format("-- Clock Information =================================================\r\n"));

        }

        /// <summary>
        /// Returns the frequency as text when the register's top bit says the count has settled,
        /// else "UnLock". The formula runs in unsigned integers before the float cast, so the
        /// fraction is dropped: a count of 25599 gives 24*25600/4096 = 150, and 25000 gives 146.
        /// </summary>
        public string GetClockFreq(uint faddr)
        {
            uint Din = 0;
            float temp = 0;

            Din = FXintf.wregRead(faddr);

            if ((Din & CNST_FREQ_SETTLE) == CNST_FREQ_SETTLE)
            {
                Din &= CNST_FREQ_MASK;

                temp = (float)(CNST_REF_CK_FREQ * (Din + 1) / CNST_OSC_CNT);
                return string.Format("{0}", temp);
            }

            return "UnLock";
        }
    }


    /// <summary>
    /// Entries take implicit values from 0; rx_Func_Max equals 29, the number of entries before it.
    /// </summary>
    public enum RxFunc_Indx
    {
        rx_HF_5_2_20,
        rx_HF_5_2_21,
        rx_HF_5_2_22,
        rx_HF_5_2_23,
        rx_HF_5_2_24,
        rx_HF_5_2_25,
        rx_HF_5_2_26,
        rx_HF_5_2_27,
        rx_HF_5_2_28,
        rx_HF_5_2_29,
        rx_HF_5_2_30,
        rx_HF_5_2_31,
        rx_HF_5_2_32,
        rx_HF_5_2_33,
        rx_HF_5_2_34,
        rx_HF_5_2_35,
        rx_HF_5_2_36,
        rx_HF_5_2_37,
        rx_HF_5_2_38,
        rx_HF_5_2_39,
        rx_HF_5_2_40,
        rx_HF_5_2_41,
        rx_HF_5_2_50,
        rx_HF_5_2_51,
        rx_HF_5_2_52,
        rx_HF_5_2_53,
        rx_HF_5_2_54,
        rx_HF_5_2_55,
        rx_HF_5_2_56,
        rx_Func_Max,
    }

    /// <summary>
    /// tx_Func_Max equals 33, the number of entries before it.
    /// </summary>
    public enum TxFunc_Indx
    {
        tx_HF_5_1_20,
        tx_HF_5_1_21,
        tx_HF_5_1_22,
        tx_HF_5_1_23,
        tx_HF_5_1_24,
        tx_HF_5_1_25,
        tx_HF_5_1_26,
        tx_HF_5_1_27,
        tx_HF_5_1_28,
        tx_HF_5_1_29,
        tx_HF_5_1_30,
        tx_HF_5_1_31,
        tx_HF_5_1_32,
        tx_HF_5_1_33,
        tx_HF_5_1_34,
        tx_HF_5_1_35,
        tx_HF_5_1_36,
        tx_HF_5_1_37,
        tx_HF_5_1_38,
        tx_HF_5_1_39,
        tx_HF_5_1_40,
        tx_HF_5_1_41,
        tx_HF_5_1_50,
        tx_HF_5_1_51,
        tx_HF_5_1_52,
        tx_HF_5_1_55,
        tx_HF_5_1_56,
        tx_HF_5_1_57,
        tx_HF_5_1_58,
        tx_HF_5_1_59,
        tx_HF_5_1_60,
        tx_HF_5_1_61,
        tx_HF_5_1_62,
        tx_Func_Max,
    }

}
