/*
 * Brings up and times the HDCP 2.x test engines this class drives, one for the source side and one
 * for the sink side. Control-register pulses reset the engine, the DDC FIFOs and the timer.
 * re_init loads message and constant buffer addresses, and configure_run resets both RISC cores
 * before load_otp writes key and certificate bytes over AHB. Hardware time registers in a
 * fixed-point millisecond format feed wait_ms, time_check and the sink loop. The source helpers
 * chain repeater and AKE exchanges and stop at the first nonzero error, while run_sink_core runs
 * the sink as a loop driven by per-message action tables held in class fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
        /// <summary>
        /// Reprograms the active device's message and constant buffer address registers without
        /// touching the RISC or key memory. It returns 0 whether or not any write took effect.
        /// </summary>
        public uint re_init()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            // Any g_mode other than "source" ends up on sink, because the else branch always
            // overwrites the initial value.
            devstruct dev = dump;
            if (g_mode == "source") dev = source;
            else dev = sink;

            // The receive-message ID buffer is set up only when RXMSGID_BUF_USE is nonzero.
            if (RXMSGID_BUF_USE != 0)
                rx_msg_buf_init(dev);

            // Writes with the RESET command on the TRIG_AUTO_CLEAR_EN bit of the control register,
            // clearing that bit before the buffer addresses are loaded.
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)TRIG_AUTO_CLEAR_EN));

            // Each supported message kind has its own address register. The 13-bit buffer address
            // is packed into both 16-bit halves, so 0x0123 is written as 0x01230123.
            for (int i = 0; i < SUPPORTED_MSG_KIND.Count(); i++)
            {
                FXintf.wregWrite(dev.regbase + MSG_REGBASE_ADDR[SUPPORTED_MSG_KIND[i]], ((msg_base_addr[SUPPORTED_MSG_KIND[i]] & 0x1fff) << 16)
                            | (msg_base_addr[SUPPORTED_MSG_KIND[i]] & 0x1fff));
            }

            // Each constant-table word holds two 13-bit buffer addresses, the first in bits 0-12
            // and the second in bits 16-28. For example, dkey0_addr 0x100 and Rrx_addr 0x200 give
            // 0x02000100. Any address bits above 0x1fff are dropped by the masks.
            FXintf.AHBWrite(dev.ahb_sel, Const_addr, (dkey0_addr & 0x1fff) | ((Rrx_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x4, (Rn_addr & 0x1fff) | ((DCPkpub_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x8, (Receiver_ID_addr & 0x1fff) | ((RxInfo_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0xc, (Seq_num_V_addr & 0x1fff) | ((K_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x10, (L_prime_addr & 0x1fff) | ((Seq_num_M_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x14, (RepeaterAuth_Stream_ID_Type_addr & 0x1fff) | ((M_prime_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x18, (tmp_n_addr & 0x1fff) | ((tmp_e_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x1c, (tmp_M_addr & 0x1fff) | ((tmp_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x20, (res_addr & 0x1fff) | ((hmac_tmp_addr & 0x1fff) << 16));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x24, (hmac_key_tmp_addr & 0x1fff) | ((hmac_result_addr & 0x1fff) << 16));
            // The last word carries only one address, so its upper half is left 0. The table spans
            // Const_addr to Const_addr+0x28, which is eleven 32-bit words.
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 0x28, (hmac_buf_tmp_addr & 0x1fff));

            return 0;
        }

        /// <summary>
        /// Returns the g_TimerDiff field as it stands; nothing in these methods updates it.
        /// </summary>
        public double Get_TimerDiff()
        {
            return g_TimerDiff;
        }

        /// <summary>
        /// Stores the gap time in g_GapTime for code that reads that field.
        /// </summary>
        public void Set_GapTime(double time)
        {
            g_GapTime = time;
        }

        /// <summary>
        /// Pulses CR_TE_INIT by setting it and then clearing it on the device's control register.
        /// The bit is therefore left clear when the method returns.
        /// </summary>
        public uint TE_init(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            // The SET write followed at once by the RESET write gives a one-shot pulse, and the
            // order must stay SET then RESET.
            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1 << (int)CR_TE_INIT));
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)CR_TE_INIT));

            return 0;
        }
        /// <summary>
        /// Pulses CR_DDC_TX_FIFO_INIT in the same set-then-clear way as TE_init.
        /// </summary>
        public uint ddc_tx_fifo_init(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1 << (int)CR_DDC_TX_FIFO_INIT));
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)CR_DDC_TX_FIFO_INIT));

            return 0;
        }
        /// <summary>
        /// Pulses CR_DDC_RX_FIFO_INIT with the same set-then-clear pattern.
        /// </summary>
        public uint ddc_rx_fifo_init(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1 << (int)CR_DDC_RX_FIFO_INIT));
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)CR_DDC_RX_FIFO_INIT));

            return 0;
        }
        /// <summary>
        /// Pulses CR_TIMER_INIT with the same set-then-clear pattern, which affects the REAL_TIME
        /// register that get_time_ms reads.
        /// </summary>
        public uint timer_init(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1 << (int)CR_TIMER_INIT));
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)CR_TIMER_INIT));

            return 0;
        }

        /// <summary>
        /// Resets both sides through init_run_core before load_otp writes key material. The OTP
        /// bytes therefore land after the RISC cores have gone through their reset assert/release.
        /// </summary>
        public uint configure_run(string excel_file_name, uint otp_num = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            init_run_core();

            load_otp(excel_file_name, otp_num);

            return 0;
        }

        /// <summary>
        /// Returns source and sink to a known idle state. For each side, in turn, it disables HDCP,
        /// clears the received message header, and asserts then releases the RISC reset. The test
        /// flags are reset first.
        /// </summary>
        public uint init_run_core()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            // Restores the lv_ test flags to defaults and clears the sink's 8051 control bits
            // before any device reset.
            test_purpose_vaiable_init();
            hdcp_disable(source);
            rx_msg_header_clear(source);
            risc_reset_assert(source);
            risc_reset_release(source);
            hdcp_disable(sink);
            rx_msg_header_clear(sink);
            risc_reset_assert(sink);
            risc_reset_release(sink);
            // Only the sink's REAUTH_REQ is reset here; the source's REAUTH_REQ is left unchanged.
            hdcp_reset_REAUTH_REQ(sink);

            return 0;
        }

        /// <summary>
        /// Chooses which blocks to load from g_mode, and nothing is loaded for any other mode. The
        /// sink gets a certificate and a private key selected by otp_num. The source gets DCPkpub
        /// byte-reversed.
        /// </summary>
        public uint load_otp(string excel_file_name, uint otp_num)
        {
            if (g_verbose != 0) print_log(string.Format("{2,-4}{0}({1})\r\n", MethodBase.GetCurrentMethod().Name, otp_num, ""));
            if (g_mode == "sink")
            {
                // The sheet names are built as "certrx" + otp_num and "PrivateKey" + otp_num.
                // read_val_sheet only recognises suffixes 0 and 1, so any other otp_num writes
                // nothing.
                read_val_sheet(excel_file_name, string.Format("certrx{0}", otp_num), Certrx_Rx_ID, 522, 0, sink);
                read_val_sheet(excel_file_name, string.Format("PrivateKey{0}", otp_num), PrvKey_addr, 320, 0, sink);
            }

            if (g_mode == "source")
            {
                // Passing reverse=1 makes read_val_sheet write the 384 DCPkpub bytes in reverse
                // order.
                read_val_sheet(excel_file_name, "DCPkpub", DCPkpub_addr, 384, 1, source);
            }

            return 0;
        }

        /// <summary>
        /// Resets every lv_ test-control field to its default and clears four sink control bits.
        /// This always acts on sink, whatever g_mode is.
        /// </summary>
        public uint test_purpose_vaiable_init()
        {
            lv_cur_RxID = 0;
            lv_pre_RxID = 0;
            lv_Invalid_H = 0;// not error injection
            lv_Invalid_L = 0;// not error injection
            lv_not_send_L_8051 = 0;// not error injection
            lv_Invalid_V = 0;// not error injection
            lv_Invalid_V_ack = 0;// not error injection
            lv_Invalid_M = 0;// not error injection
            lv_send_H= 0;
            lv_send_L= 0;
            lv_Seq_num_V_inc = 0;// not increment SeqNum_V after checking SeqNum_V
            lv_not_send_M_8051 = 0;// not error injection
            lv_check_not_RCVList = 0;
            lv_REPEATER = 0;
            lv_CASCADE_DEPTH = 0;
            // The device counter starts at 1, not 0, and run_sink sets the same value again.
            lv_DEVICE_COUNTER = 1;
            lv_MAX_DEVS_EXCEEDED = 0;
            lv_MAX_CASCADE_EXCEEDED = 0;
            lv_PRESENT_HDCP2_0 = 0;
            lv_PRESENT_HDCP1_X = 0;
            lv_smng_parallel = 0;
            lv_sm_k = 1;
            // A fresh 16-byte zeroed stream ID/type buffer is allocated on each call, with its
            // count set to match at 16.
            lv_sm_STREAM_ID_TYPE_pack = new byte[16];
            lv_sm_STREAM_ID_TYPE_cnt = 16;
            lv_notprinterror = 0;
            // These two flags default to 1, unlike the other lv_ flags, which default to 0.
            lv_LC_Send_L_prime_r8051 = 1;
            lv_RepeaterAuth_Stream_Ready_r8051 = 1;
            lv_Skip_ErrorMsg = 0;
            // The four RESET writes clear the sink's 8051 error-injection control bits, so the
            // hardware matches the zeroed lv_ flags above.
            FXintf.wregWrite(sink.regbase + C_RADDR, RESET | (1 << (int)CR_8051_Invalid_L));
            FXintf.wregWrite(sink.regbase + C_RADDR, RESET | (1 << (int)CR_8051_not_send_L));
            FXintf.wregWrite(sink.regbase + C_RADDR, RESET | (1 << (int)CR_8051_Invalid_M));
            FXintf.wregWrite(sink.regbase + C_RADDR, RESET | (1 << (int)CR_8051_not_send_M));
            return 0;
        }

        /// <summary>
        /// Asserting the RISC reset clears the RISC_RESET bit in RISC_CR_ADDR, and
        /// risc_reset_release sets it again. The two calls must be paired in that order.
        /// </summary>
        public uint risc_reset_assert(devstruct dev)
        {
            FXintf.wregWrite(dev.regbase + RISC_CR_ADDR, RESET | (1 << (int)RISC_RESET));
            return 0;
        }
        /// <summary>
        /// Sets RISC_RESET, which releases the core from the reset that risc_reset_assert applied.
        /// </summary>
        public uint risc_reset_release(devstruct dev)
        {
            FXintf.wregWrite(dev.regbase + RISC_CR_ADDR, SET | (1 << (int)RISC_RESET));
            return 0;
        }
        public uint main_fpga_reset()
        {

            return 0;
        }

        /// <summary>
        /// Writes one named key or certificate block to the device's AHB memory at addr. The bytes
        /// come from the in-memory arrays certrx0, privatekey0, certrx1, privatekey1 or DCPkpub,
        /// selected by sheet_name. An unrecognised sheet_name writes nothing, and the method
        /// returns 0 either way.
        /// </summary>
        public uint read_val_sheet(string excel_file_name, string sheet_name, uint addr, uint size, uint reverse, devstruct dev)
        {
            if (reverse != 0)
            {
                // The scratch buffer is 522 bytes, the largest size load_otp passes (the
                // certificate), so a size up to 522 fits.
                byte[] temp = new byte[522]; //dec 522
                if (sheet_name == "certrx0")
                {
                    // The reverse copy puts the array's last byte first. With size 3 and source
                    // bytes {a,b,c}, temp starts {c,b,a}. Only the first size bytes of temp are
                    // passed on.
                    for (int i = 0; i < size; i++)
                        temp[i] = certrx0[size - 1 - i];
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, temp);
                }
                else if (sheet_name == "PrivateKey0")
                {
                    for (int i = 0; i < size; i++)
                        temp[i] = privatekey0[size - 1 - i];
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, temp);
                }
                else if (sheet_name == "certrx1")
                {
                    for (int i = 0; i < size; i++)
                        temp[i] = certrx1[size - 1 - i];
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, temp);
                }
                else if (sheet_name == "PrivateKey1")
                {
                    for (int i = 0; i < size; i++)
                        temp[i] = privatekey1[size - 1 - i];
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, temp);
                }
                else if (sheet_name == "DCPkpub")
                {
                    for (int i = 0; i < size; i++)
                        temp[i] = DCPkpub[size - 1 - i];
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, temp);
                }
            }
            else
            {
                // Without reversal, the arrays are handed straight to AHB_write_array with the
                // requested size.
                if (sheet_name == "certrx0")
                {
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, certrx0);
                }
                else if (sheet_name == "PrivateKey0")
                {
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, privatekey0);
                }
                else if (sheet_name == "certrx1")
                {
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, certrx1);
                }
                else if (sheet_name == "PrivateKey1")
                {
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, privatekey1);
                }
                else if (sheet_name == "DCPkpub")
                {
                    FXintf.AHB_write_array(dev.ahb_sel, addr, size, DCPkpub);
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets CR_HDCP_TE_EN, which leaves the test engine enabled until disable_te clears the
        /// same bit.
        /// </summary>
        public uint enable_te(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1 << (int)CR_HDCP_TE_EN));

            return 0;
        }

        /// <summary>
        /// Clears CR_HDCP_TE_EN. This is the counterpart of enable_te.
        /// </summary>
        public uint disable_te(devstruct dev)
        {
            if (g_init_verbose != 0) print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, ""));

            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1 << (int)CR_HDCP_TE_EN));

            return 0;
        }


        /// <summary>
        /// Compares the measured gap from get_msg_time with a limit in ms. It returns
        /// Error_time_check when the gap is larger and 0 otherwise.
        /// </summary>
        public uint time_check(devstruct dev, uint time, string msg_name)
        {

            // A limit of 0 turns the check off, and the hardware is not read.
            if (time > 0)
            {
                uint real_time = get_msg_time(dev);
                // The check is strict: with a limit of 200, a real time of 200 passes and 201
                // fails. The success line is printed only when g_verbose is above 1.
                if (real_time > time)
                {
                    print_result(string.Format("time_check Error: {0},time({1}),real({2} ms)\r\n", msg_name, time, real_time));
                    return Error_time_check;
                }
                else if (g_verbose > 1)
                {
                    print_result(string.Format("Satisfy Timing: {0}({1} ms>{2} ms)\r\n", msg_name, time, real_time));
                }
            }

            return 0;
        }

        /// <summary>
        /// Measures from the previous message's start time to the current message's end time, both
        /// read through get_time_ms. The fractional part is dropped by the uint cast, so 12.9 ms
        /// becomes 12.
        /// </summary>
        uint get_msg_time(devstruct dev)
        {
            double cur_msg_etime = get_time_ms(dev, MSG_CUR_MSG_ETIME_ADDR);
            double prv_msg_stime = get_time_ms(dev, MSG_PREV_MSG_STIME_ADDR);

            // The uint cast truncates toward zero.
            return (uint)(cur_msg_etime - prv_msg_stime);
        }

        /// <summary>
        /// Reads REAL_TIME_ADDR once and optionally logs it, returning the whole-millisecond part.
        /// </summary>
        uint get_real_time_obsolete(devstruct dev, uint display = 0)
        {
            double real_time = 0;


            real_time = get_time_ms(dev, REAL_TIME_ADDR);

            if (display != 0)
            {
                print_log(string.Format("real time: {0}ms\r\n", real_time));
            }

            return (uint)real_time;
        }

        /// <summary>
        /// Converts a timer register to milliseconds. The register is unsigned fixed point with 4
        /// fraction bits: the upper bits are whole ms and the low nibble counts sixteenths.
        /// </summary>
        public double get_time_ms(devstruct dev, uint addr)
        {
            double time = FXintf.wregRead(dev.regbase + addr);

            // Worked example: a raw value of 0x35 gives 0x35>>4 = 3 plus (0x35 & 0xF)/16 = 5/16,
            // so 3.3125 ms.
            time = (((uint)time >> 4) + ((double)((uint)time & 0x0f) / (1 << 4)));

            return time;
        }

        /// <summary>
        /// Checks the source's REAUTH_REQ first and HDMI connection second. Either condition stops
        /// polling and returns Error_hdmi_disconnected, so a caller cannot tell the two apart by
        /// the return code.
        /// </summary>
        public uint check_reauth_hpd()
        {

            if (check_reauth_req(source) == 1)
            {
                print_result("HDMI REAUTH_REQ bit is set!!\r\n");
                polling_off();

                return Error_hdmi_disconnected;
            }

            if (check_hdmi_connected(source) == 0)
            {
                print_result("HDMI disconnected!!\r\n");
                polling_off();

                return Error_hdmi_disconnected;
            }

            return 0;
        }

        /// <summary>
        /// Busy-waits for wait_time milliseconds, measured on dev's REAL_TIME register with no
        /// sleep between reads. With wait_time 0 or less the loop never runs.
        /// </summary>
        public uint wait_ms(devstruct dev, float wait_time = 0, uint check_reauth_hpd = 0)
        {

            if (g_verbose != 0) print_log(string.Format("{3,-4}{0}::{1}({2})\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, wait_time, ""));

            // The start time is taken once, and the elapsed time is recomputed from it on every
            // pass.
            double cur_time = get_time_ms(dev, REAL_TIME_ADDR);
            double real_time = 0;
            while (real_time < wait_time)
            {

                // This flag parameter has the same name as the check_reauth_hpd method and hides
                // it inside this method. The checks always look at source, even when dev is sink.
                if (check_reauth_hpd == 1)
                {
                    if (check_reauth_req(source) == 1)
                    {
                        print_result("HDMI REAUTH_REQ bit is set!!\r\n");
                        polling_off();
                        return Error_hdmi_disconnected;
                    }

                    if (check_hdmi_connected(source) == 0)
                    {
                        print_result("HDMI disconnected!!\r\n");
                        polling_off();
                        return Error_hdmi_disconnected;
                    }
                }

                // The elapsed time is updated at the end of each pass, so at least one reauth/HPD
                // check happens when wait_time is positive.
                real_time = get_time_ms(dev, REAL_TIME_ADDR) - cur_time;
            }

            return 0;
        }

        /// <summary>
        /// Watches the source's incoming messages for up to 3000 ms on the source timer. It fails
        /// with Error_source_test if a RepeaterAuth_Send_ReceiverID_List was seen.
        /// </summary>
        uint ftn_check_not_RepeaterAuth_Send_ReceiverID_List()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            System.Collections.ArrayList rx_msg_exp_list = new System.Collections.ArrayList { "" };
            uint rx_msgID = 0;
            uint ret = 0;

            double start_time = get_time_ms(source, REAL_TIME_ADDR);

            bool fRepeaterAuth_Send_ReceiverID_List_reclist = false;

            // Return codes other than 0, Error_hdmi_disconnected and Error_msg_header neither end
            // the wait nor set the flag; the loop just polls again.
            while (get_time_ms(source, REAL_TIME_ADDR) - start_time < 3000)
            {
                ret = rx_msg_header(rx_msg_exp_list, ref rx_msgID, source, g_RepeaterAuth_Send_ReceiverID_List_receive_time, 0, 0, 0);

                if (ret == 0)
                {
                    // Seeing the list only sets the flag. The failure is reported when the window
                    // ends, either on Error_msg_header or on the 3000 ms timeout.
                    if (rx_msgID == msg_id[(int)msg_indx.RepeaterAuth_Send_ReceiverID_List])
                        fRepeaterAuth_Send_ReceiverID_List_reclist = true;
                }
                else if (ret == Error_hdmi_disconnected)
                {
                    print_result(string.Format("ftn_check_not_RepeaterAuth_Send_ReceiverID_List: HDMI Disconnected!!\r\n"));
                    return ret;
                }
                else if (ret == Error_msg_header)
                {
                    // Error_msg_header ends the wait early. If no list has been seen, this counts
                    // as success (0).
                    if (fRepeaterAuth_Send_ReceiverID_List_reclist == true)
                    {
                        print_result(string.Format("Error: DUT shall not transmit RepeaterAuth_Send_ReceiverID_List(Ref-3C-5)\r\n"));
                        return Error_source_test;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            // The same verdict is reached when the 3000 ms window runs out.
            if (fRepeaterAuth_Send_ReceiverID_List_reclist == true)
            {
                print_result(string.Format("Error: DUT shall not transmit RepeaterAuth_Send_ReceiverID_List(Ref-3C-5)\r\n"));
                return Error_source_test;
            }

            return 0;
        }

        /// <summary>
        /// Runs the source's steps after authentication. A repeater gets ReceiverID list handling,
        /// an Ack and stream management; a non-repeater goes straight to HDCP_EN. The first nonzero
        /// step result is returned.
        /// </summary>
        uint ftn_source_check_repeater_action()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            uint ret = 0;
            uint rxid_flag = 0;

            // When lv_check_not_RCVList is set, only the negative check runs, and HDCP_EN is not
            // called on this path.
            if (lv_check_not_RCVList != 0)
            {
                if ((ret = ftn_check_not_RepeaterAuth_Send_ReceiverID_List()) != 0)
                    return ret;
            }
            else
            {
                // The REPEATER flag is bit 0 of the third RxCaps byte, read from the source's AHB
                // memory.
                uint REPEATER = FXintf.AHBReadByte(source.ahb_sel, RxCaps_addr + 2) & 1;

                if (REPEATER != 0)
                {
                    // In parallel mode, stream management goes first. The list may arrive during
                    // it, and in that case rxid_flag is set to 1 so it is not read a second time
                    // below.
                    if (lv_smng_parallel != 0)
                    {
                        ret = ftn_source_repeater_stream_manage(ref rxid_flag);
                        if (ret != 0)
                            return ret;
                    }

                    // The list is read here only if stream management has not already read it.
                    if (rxid_flag == 0)
                    {
                        if (g_verbose != 0) print_log(string.Format("{0,-4}Repeater(RxID) 1:\r\n", ""));
                        ret = RepeaterAuth_Send_ReceiverID_List("rx", source, g_RepeaterAuth_Send_ReceiverID_List_receive_time);
                        if (ret != 0)
                            return ret;
                    }

                    // The Ack, and in sequential mode the stream management after it, are skipped
                    // when either RxInfo exceeded flag is set. Control still goes on to HDCP_EN.
                    if (RxInfo_MAX_DEVS_EXCEEDED == 0 && RxInfo_MAX_CASCADE_EXCEEDED == 0)
                    {
                        if (g_verbose != 0) print_log(string.Format("{0,-4}Repeater(RxID) 2:\r\n", ""));
                        ret = RepeaterAuth_Send_Ack("tx", source, 0);
                        if (ret != 0) return ret;

                        if (lv_smng_parallel == 0)
                        {
                            ret = ftn_source_repeater_stream_manage(ref rxid_flag);
                            if (ret != 0)
                                return ret;
                        }
                    }

                    // The repeater path passes 100 to HDCP_EN and the non-repeater path passes
                    // 200.
                    if ((ret = HDCP_EN("rx", source, 100)) != 0)
                    {
                        return ret;
                    }
                }
                else
                {
                    if ((ret = HDCP_EN("rx", source, 200)) != 0)
                    {
                        return ret;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Optionally runs the negative ReceiverID-list check, then enables HDCP on the source
        /// while g_check_reauth_hpd is 1.
        /// </summary>
        uint ftn_sourceWsink_end()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            uint ret;
            if (lv_check_not_RCVList != 0)
            {
                if ((ret = ftn_check_not_RepeaterAuth_Send_ReceiverID_List()) != 0)
                    return ret;
            }

            // g_check_reauth_hpd is raised only for the HDCP_EN call and cleared on both the
            // failure and the success path, so later waits are unaffected.
            g_check_reauth_hpd = 1;
            if ((ret = HDCP_EN("rx", source, 200)) != 0)
            {
                g_check_reauth_hpd = 0;
                return ret;
            }
            g_check_reauth_hpd = 0;

            return ret;
        }

        uint ftn_set_lv_check_not_RCVList()
        {
            lv_check_not_RCVList = 1;

            return 0;
        }

        /// <summary>
        /// Sends RepeaterAuth_Stream_Manage and waits for Stream_Ready. It also accepts a
        /// ReceiverID list that arrives first, handles that list, and then waits again for
        /// Stream_Ready.
        /// </summary>
        uint ftn_source_repeater_stream_manage(ref uint rxid_flag)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            uint ret = 0;
            uint rx_msgID = 0;

            if (g_verbose != 0) print_log(string.Format("{0,-4}Repeater(StreamMM) 1:\r\n", ""));
            ret = RepeaterAuth_Stream_Manage("tx", source, 0);
            if (ret != 0) return ret;

            if (g_verbose != 0) print_log(string.Format("{0,-4}Repeater(StreamMM) 2:\r\n", ""));

            // Either message is accepted at this point, since a repeater can send its ReceiverID
            // list before Stream_Ready.
            System.Collections.ArrayList rx_msg_exp_list = new System.Collections.ArrayList { msg_indx.RepeaterAuth_Stream_Ready, msg_indx.RepeaterAuth_Send_ReceiverID_List };

            ret = rx_msg_header(rx_msg_exp_list, ref rx_msgID, source, g_RepeaterAuth_Stream_Ready_receive_time, 1, 1, 0);

            if (ret != 0) return ret;

            // When the list arrives first, it is processed, rxid_flag is set, and a second header
            // wait expects only Stream_Ready.
            if (rx_msgID == msg_id[(int)msg_indx.RepeaterAuth_Send_ReceiverID_List]) // RepeaterAuth_Send_ReceiverID_List
            {
                if (g_verbose != 0) print_log(string.Format("{0,-4}Repeater(RxID) 1:\r\n", ""));
                ret = RepeaterAuth_Send_ReceiverID_List("rx", source, g_RepeaterAuth_Send_ReceiverID_List_receive_time);
                if (ret != 0)
                    return ret;
                rxid_flag = 1; //check to receive Receiver ID List at emulation of ""source_check_RxID_action"" or "sourceWsink_end"

                rx_msg_exp_list = new System.Collections.ArrayList { msg_indx.RepeaterAuth_Stream_Ready };
                ret = rx_msg_header(rx_msg_exp_list, ref rx_msgID, source, g_RepeaterAuth_Stream_Ready_receive_time, 1, 1, 0);

                if (ret != 0) return ret;
            }

            // Stream_Ready is processed only after its header has been received by one of the two
            // waits above.
            ret = RepeaterAuth_Stream_Ready("rx", source, g_RepeaterAuth_Stream_Ready_receive_time);
            if (ret != 0)
                return ret;

            return ret;
        }

        /// <summary>
        /// Starts AKE from the source with AKE_Stored_km. Error_undef_RxID selects the no-stored-km
        /// route, which adds AKE_Send_Pairing_Info; any other error is returned as is.
        /// </summary>
        uint ftn_source_check_RxID_action()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            uint ret = 0;

            ret = AKE_Stored_km("tx", source, 0);
            if (ret != 0)
            {
                // Error_undef_RxID is the only error that leads to the fallback. All other nonzero
                // codes end the method.
                if (ret == Error_undef_RxID)
                {
                    ret = AKE_No_Stored_km("tx", source, 0);
                    if (ret != 0) return ret;

                    ret = AKE_Send_H_prime("rx", source, g_time_out);
                    if (ret != 0) return ret;
                    // On the no-stored-km route, the H' limit comes from
                    // g_AKE_Send_H_prime_receive_time. A value of 0 there disables the check.
                    ret = time_check(source, g_AKE_Send_H_prime_receive_time, "AKE_Send_H_prime");
                    if (ret != 0) return ret;

                    ret = AKE_Send_Pairing_Info("rx", source, g_time_out);
                    if (ret != 0) return ret;
                    // Pairing info must follow within 2000 ms, measured by get_msg_time from the
                    // previous message's start.
                    ret = time_check(source, 2000, "AKE_Send_Pairing_Info");
                    if (ret != 0) return ret;
                }
                else
                    return ret;
            }
            else
            {
                // On the stored-km route, H' uses a fixed limit of 2000 ms instead of the
                // configurable one.
                ret = AKE_Send_H_prime("rx", source, g_time_out);
                if (ret != 0) return ret;
                ret = time_check(source, 2000, "AKE_Send_H_prime");
                if (ret != 0) return ret;
            }

            return ret;
        }

        /// <summary>
        /// Turns on parallel stream management, which ftn_source_check_repeater_action reads.
        /// </summary>
        uint ftn_set_smng_parallel()
        {
            lv_smng_parallel = 1;

            return 0;
        }

        /// <summary>
        /// Turns parallel stream management off, the default set by test_purpose_vaiable_init.
        /// </summary>
        uint ftn_reset_smng_parallel()
        {
            lv_smng_parallel = 0;
            return 0;
        }

        /// <summary>
        /// Read-modify-write of bit 13 in the register at offset 0. The bit is cleared and then
        /// OR-ed with g_self_test&lt;&lt;13, so 1 sets 0x2000 and 0 clears it.
        /// </summary>
        public uint set_self_test(UInt32 self_test)
        {
            int self_test_bit_offset = 13;

            g_self_test = self_test;
            UInt32 self_test_bit = FXintf.wregRead(0);
            // Only bit 13 is masked before the OR, so the other bits keep their values when
            // self_test is 0 or 1.
            self_test_bit = (uint)((self_test_bit & ~(1 << self_test_bit_offset)) | (g_self_test << self_test_bit_offset));
            FXintf.wregWrite(0, self_test_bit);

            return 0;
        }

        #region SINK Core Function
        /// <summary>
        /// Decides whether the sink loop stops after a SINK_END-type action. A nonzero forever
        /// always yields 0 and does nothing.
        /// </summary>
        uint check_sink_end(uint sink_end_arg, uint forever = 1)
        {
            if (forever == 0)
            {
                // Code 1 calls sink_done(0) and returns 1, which stops run_sink_core. Code 2 waits
                // for a key press and code 3 re-runs msg_trig_init on sink; both return 0, so the
                // loop goes on.
                if (sink_end_arg == 1)
                {
                    sink_done(0);
                    return 1;
                }
                else if (sink_end_arg == 2)
                    wait_key_in();
                else if (sink_end_arg == 3)
                    msg_trig_init(sink);
            }

            return 0;
        }

        /// <summary>
        /// Runs the sink as a message-driven loop. It receives a header, runs that message's
        /// receive handler, and then carries out the actions listed in sink_Action_list for that
        /// message name, using sink_Time_list[i] as each action's argument.
        /// </summary>
        uint run_sink_core(uint forever = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            uint iteration = 0;
            System.Collections.ArrayList rx_msg_exp_list = new System.Collections.ArrayList();
            uint rx_msgID = 0;
            uint ret;

            // start_time and end_time are class fields. end_time marks when each header arrived,
            // and start_time is reset after each action that sends a message or by STIME_START.
            start_time = get_time_ms(sink, REAL_TIME_ADDR);
            while (true)
            {
                rx_msgID = 0;
                // The expected-message list is empty, and any receive error ends the loop through
                // sink_done.
                ret = rx_msg_header(rx_msg_exp_list, ref rx_msgID, sink, g_time_out, 1, 1, 0);
                if (ret != 0)
                {
                    sink_done(ret);
                    return ret;
                }

                // The limit is checked after a header arrives. Messages at iteration 0 to 20 are
                // handled (21 in all), and the next header returns Error_time_check.
                if (iteration > 20)
                {
                    print_log(string.Format("iteration > {0}\r\n", iteration));
                    return Error_time_check;
                }


                print_log(string.Format("{1,-4}iteration = {0}\r\n", iteration, ""));

                end_time = get_time_ms(sink, REAL_TIME_ADDR);

                // IDs 0 to 20 index msg_func and msg_name_by_ID, and any higher ID is treated as
                // illegal.
                if (rx_msgID < 21)
                {
                    // A failing receive handler skips this message's actions but still counts
                    // toward the iteration limit.
                    if (msg_func[rx_msgID]("rx", sink, g_time_out) != 0)
                    {
                        iteration++;
                        continue;
                    }

                    // The actions run in table order, and a returning action ends the loop without
                    // running the rest.
                    for (uint i = 0; i < sink_Action_list[msg_name_by_ID[rx_msgID]].Count(); i++)
                    {
                        // SINK_END stops the sink only when check_sink_end returns nonzero, which
                        // means forever is 0 and the time-list value is 1.
                        if (sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i] == (uint)act.SINK_END)
                        {
                            if (check_sink_end(sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i], forever) != 0)
                            {
                                print_log("SINK_END\r\n");
                                return 0;
                            }
                        }
                        else if (sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i] == (uint)act.HDCP_EN)
                        {
                            // After HDCP_EN, a repeater sink goes on to send its ReceiverID list,
                            // and check_sink_end is not consulted on this path.
                            uint REPEATER = FXintf.AHBReadByte(sink.ahb_sel, RxCaps_addr + 2) & 1;

                            if (REPEATER != 0)
                            {
                                if ((ret = HDCP_EN("tx", sink, 0)) != 0)
                                    return ret;

                                // A failed HDCP_EN returns without sink_done, but a failed list
                                // send goes through sink_done.
                                ret = RepeaterAuth_Send_ReceiverID_List("tx", sink, 0);
                                if (ret != 0)
                                {
                                    sink_done(ret);
                                    return ret;
                                }
                            }
                            else
                            {
                                if ((ret = HDCP_EN("tx", sink, 0)) != 0)
                                    return ret;

                                // For a non-repeater, the same time-list entry is passed to
                                // check_sink_end after HDCP is enabled.
                                if (check_sink_end(sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i], forever) != 0)
                                {
                                    print_log(string.Format("{1,-4}check_sink_end({0})\r\n", forever, ""));
                                    return 0;
                                }
                            }
                        }
                        else if (sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i] == (uint)act.SINK_END_2)
                        {
                            // SINK_END_2 needs an Ack to have been received, and then either a
                            // Stream_Manage or the not_check flag set to 1. Otherwise the action
                            // does nothing.
                            if (RepeaterAuth_Send_Ack_rcv != 0)
                            {
                                if (RepeaterAuth_Stream_Manage_rcv != 0 || not_check_RepeaterAuth_Stream_Manage_rcv == 1)
                                {
                                    // With not_check set to 1, the loop returns 0 right away
                                    // without calling check_sink_end.
                                    if (not_check_RepeaterAuth_Stream_Manage_rcv == 1)
                                    {
                                        print_log(string.Format("{0,-4}Begin to Check RepeaterAuth_Stream_Manage\r\n", ""));
                                        return 0;
                                    }
                                    if (check_sink_end(sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i], forever) != 0)
                                    {
                                        print_log(string.Format("{0,-4}Repeater SINK_END\r\n", ""));
                                        return 0;
                                    }
                                }
                            }
                        }
                        else if (sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i] == (uint)act.WAIT)
                        {
                            // The time-list value gives the wait in ms here, and wait_ms's result
                            // is not checked.
                            wait_ms(sink, sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i]);
                        }
                        else if (sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i] == (uint)act.STIME_START)
                        {
                            // STIME_START only restarts the interval that the next transmitted
                            // message is measured against.
                            start_time = get_time_ms(sink, REAL_TIME_ADDR);
                        }
                        else
                        {
                            // Any other action transmits a message through FuncList. Before that,
                            // the time from start_time to this header's arrival is checked against
                            // the time-list value; a value of 0 skips the check.
                            if (sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i] > 0)
                            {
                                if (sink_time_check(msg_name_by_ID[rx_msgID], sink_Time_list[msg_name_by_ID[rx_msgID]][(int)i], (uint)(end_time - start_time)) != 0)
                                {
                                    sink_done(Error_time_check);
                                    return Error_time_check;
                                }
                            }

                            // FuncList is indexed by the action code itself, so action codes must
                            // be valid FuncList indices.
                            ret = FuncList[sink_Action_list[msg_name_by_ID[rx_msgID]][(int)i]]("tx", sink, 0);

                            if (ret != 0)
                            {
                                sink_done(ret);

                                // sink_done always sees the full error. When
                                // g_Not_stop_hdcp_disable_error is set, only the
                                // Error_hdcp_disable bit is masked out, so an error made up of
                                // that bit alone lets the loop continue.
                                if (g_Not_stop_hdcp_disable_error != 0)
                                    ret = ret & ~Error_hdcp_disable;

                                if (ret != 0)
                                    return ret;
                            }

                            // The timing interval restarts after every transmitted message, even
                            // when an error was masked.
                            start_time = get_time_ms(sink, REAL_TIME_ADDR);
                        }
                    }
                }
                else
                {
                    // An ID of 21 or more is logged, passed to sink_done and returned as
                    // Error_receive_illegal_msgID.
                    print_result(string.Format("Error: Received illegal message({0})!!!\r\n", rx_msgID));
                    sink_done(Error_receive_illegal_msgID);
                    return Error_receive_illegal_msgID;
                }
                iteration++;
            }
        }

        /// <summary>
        /// Initialises the sink with the chosen OTP set, applies the repeater setting, and runs the
        /// loop. forever defaults to 0 here, so end codes in the action table can stop it.
        /// </summary>
        uint run_sink(string excel_file_name, uint otp_num = 0, uint repeat = 0, uint forever = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            sink_init(excel_file_name, otp_num, 0);

            // These three assignments override the defaults from test_purpose_vaiable_init after
            // sink_init has run.
            lv_REPEATER = repeat;
            lv_CASCADE_DEPTH = 0;
            lv_DEVICE_COUNTER = 1;

            return run_sink_core(forever);
        }

        /// <summary>
        /// Runs the sink as a repeater with forever 0.
        /// </summary>
        uint run_sink_repeater(string excel_file_name, uint otp_num)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            return run_sink(excel_file_name, otp_num, 1);
        }

        /// <summary>
        /// Passes forever=1, so check_sink_end never stops the loop. It ends only on an error, the
        /// iteration limit, or the SINK_END_2 not-check return.
        /// </summary>
        uint run_sink_repeater_forever(string excel_file_name, uint otp_num = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            return run_sink(excel_file_name, otp_num, 1, 1);
        }

        /// <summary>
        /// Fails with Error_sink_test only for AKE_Init and SKE_Send_Eks when real_time is greater
        /// than req_time. Every other message name passes. The limit applied is req_time, not the
        /// figure in the printed text.
        /// </summary>
        uint sink_time_check(string rx_msg_name, uint req_time, UInt32 real_time)
        {
            // A req_time of 0 disables the check. The limit is strict, so real_time equal to
            // req_time passes.
            if (req_time > 0 && real_time > req_time)
            {
                if (rx_msg_name == "AKE_Init")
                {
                    print_result(string.Format("Error(sink_time_check): AKE_Init has to be arrived in 10seconds\r\n"));
                    return Error_sink_test;
                }

                if (rx_msg_name == "SKE_Send_Eks")
                {
                    print_result(string.Format("Error(sink_time_check): SKE_Send_Eks has to be arrived in 10seconds\r\n"));
                    return Error_sink_test;
                }
            }

            return 0;
        }

        /// <summary>
        /// Stores the flag in bCheckReceiverId_List for code that reads it.
        /// </summary>
        public void set_checkReceiverId_List(bool bchecked)
        {
            bCheckReceiverId_List = bchecked;
        }
        #endregion
        /// <summary>
        /// Returns and sets the sink_current_otp field. load_otp uses its own otp_num argument
        /// instead of this field.
        /// </summary>
        public int get_sink_otp()
        {
            return sink_current_otp;
        }

        public void set_sink_otp(int otp)
        {
            sink_current_otp = otp;
        }
    }
}
