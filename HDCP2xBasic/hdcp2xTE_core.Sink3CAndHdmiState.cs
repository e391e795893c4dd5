/*
 * Controls the HDMI link and HDCP encryption at register level for the devices held in sink,
 * source and extsource, and runs a few sink test sequences on top of that. Connect, cipher-enable
 * and re-auth request bits are written to each device's C_RADDR control register and read back
 * from its S_RADDR status register, mostly by busy-polling against get_time_ms timeouts. A
 * side-info control register carries RX_READY and RX_DONE handshake flags: sink-side helpers write
 * them through extsource.regbase, while the ftn_ waiters read and reset them through
 * source.regbase. hdmi_disconnected and hdmi_connected share g_HpdGapTime, so a reconnect keeps
 * the link down for at least g_HPD_time ms. Most methods return 0 on success or an Error_ code,
 * and callers stop at the first nonzero value.
 */
using System;
using System.Collections;
using System.Reflection;
namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
        /// <summary>
        /// sink_3C_25T0 core function
        /// </summary>
        /// <param name="excel_file_name"></param>
        /// <param name="otp_num"></param>
        /// <param name="init_call"></param>
        /// <returns></returns>
        private uint sink_3C_25T0(string excel_file_name
                            , uint otp_num
                            , uint init_call
                            )
        {
            // Runs the shared sink_3C_25 sequence as variant 0, then expects the DUT's next
            // message to be RepeaterAuth_Stream_Manage within
            // g_RepeaterAuth_Stream_Manage_receive_time. On a match it receives the message,
            // answers with RepeaterAuth_Stream_Ready and enables HDCP from the tx side. Unlike the
            // T1 to T3 variants, a failed header read is printed and its own code returned, rather
            // than Error_wait_connected_3C_25.
            uint error = 0;
            uint msg_id = 0;
            ArrayList skip_list = new ArrayList();
            if ((error = sink_3C_25(excel_file_name, otp_num, init_call, 0)) != 0) { return error; }
            if ((error = rx_msg_header(skip_list, ref msg_id, sink, g_RepeaterAuth_Stream_Manage_receive_time, 1, 1, 0)) == 0)
            {
                // IDs of 21 and above are rejected before msg_name_by_ID is indexed, so the name
                // lookup only runs for IDs 0 to 20.
                if (msg_id < 21)
                {
                    if (msg_name_by_ID[msg_id] == "RepeaterAuth_Stream_Manage")
                    {
                        if ((error = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0) { return error; }
                        if ((error = RepeaterAuth_Stream_Ready("tx", sink, 0)) != 0) { return error; }
                        // error still holds 0 from the Ready step, so the method returns 0 once
                        // HDCP_EN finishes.
                        HDCP_EN("tx", sink, 0);
                    }
                    else
                    {
                        print_result(string.Format("Error: expected_msg_name(RepeaterAuth_Stream_Manage)"));
                        print_result(string.Format("received_msg_name({0})\r\n", msg_name_by_ID[msg_id]));
                        return Error_wait_connected_3C_25;
                    }
                }
                else
                {
                    print_result(string.Format("msg_header({0}) > msg_indx.MAX_SIZE\r\n", msg_id));
                    return Error_wait_connected_3C_25;
                }
            }
            else
            {
                print_error(error);
            }
            return error;
        }
        /// <summary>
        /// Variant 1 of sink_3C_25. After sending Stream_Ready it does not enable HDCP; instead it
        /// requires the encryption status bit to clear within 200 ms. A failed header read maps to
        /// Error_wait_connected_3C_25 with no message printed.
        /// </summary>
        private uint sink_3C_25T1(string excel_file_name
                                   , uint otp_num
                                   , uint init_call
                                   )
        {
            uint error = 0;
            uint msg_id = 0;
            ArrayList skip_list = new ArrayList();
            if ((error = sink_3C_25(excel_file_name, otp_num, init_call, 1)) != 0) { return error; }

            if ((error = rx_msg_header(skip_list, ref msg_id, sink, g_RepeaterAuth_Stream_Manage_receive_time, 1, 1, 0)) == 0)
            {
                if (msg_id < 21)
                {
                    if (msg_name_by_ID[msg_id] == "RepeaterAuth_Stream_Manage")
                    {
                        if ((error = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0) { return error; }
                        if ((error = RepeaterAuth_Stream_Ready("tx", sink, 0)) != 0) { return error; }
                        // check_hdcp_disable polls the sink's encryption status bit and fails with
                        // Error_hdcp_disable if the bit is still set after 200 ms.
                        if ((error = check_hdcp_disable("", sink, 200)) != 0) { return error; }

                        return 0;
                    }
                    else
                    {
                        print_result("Error: expected_msg_name(RepeaterAuth_Stream_Manage)");
                        print_result(string.Format("received_msg_name({0})\n", msg_name_by_ID[msg_id]));

                        return Error_wait_connected_3C_25;
                    }

                }
                else
                {
                    print_result(string.Format("msg_header({0}) > msg_indx.MAX_SIZE\r\n", msg_id));

                    return Error_wait_connected_3C_25;
                }
            }
            else
            {
                return Error_wait_connected_3C_25;

            }

        }

        /// <summary>
        /// Variant 2 of sink_3C_25. It receives RepeaterAuth_Stream_Manage but never sends
        /// Stream_Ready, then requires encryption to be off within 200 ms. Header failures return
        /// Error_wait_connected_3C_25 without a message.
        /// </summary>
        private uint sink_3C_25T2(string excel_file_name
                                   , uint otp_num
                                   , uint init_call
                                   )
        {
            uint error = 0;
            uint msg_id = 0;
            ArrayList skip_list = new ArrayList();
            if ((error = sink_3C_25(excel_file_name, otp_num, init_call, 2)) != 0) { return error; }
            if ((error = rx_msg_header(skip_list, ref msg_id, sink, g_RepeaterAuth_Stream_Manage_receive_time, 1, 1, 0)) == 0)
            {
                if (msg_id < 21)
                {
                    if (msg_name_by_ID[msg_id] == "RepeaterAuth_Stream_Manage")
                    {
                        if ((error = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0) { return error; }
                        if ((error = check_hdcp_disable("", sink, 200)) != 0) { return error; }

                        return 0;
                    }
                    else
                    {
                        print_result("Error: expected_msg_name(RepeaterAuth_Stream_Manage)");
                        print_result(string.Format("received_msg_name({0})\n", msg_name_by_ID[msg_id]));

                        return Error_wait_connected_3C_25;
                    }

                }
                else
                {
                    print_result(string.Format("msg_header({0}) > msg_indx.MAX_SIZE\r\n", msg_id));

                    return Error_wait_connected_3C_25;
                }
            }
            else
            {
                return Error_wait_connected_3C_25;

            }

        }


        /// <summary>
        /// Passes variant 2 to sink_3C_25, the same value as sink_3C_25T2. After receiving
        /// Stream_Manage it pauses 150 ms, then sends Stream_Ready before the 200 ms encryption-off
        /// check.
        /// </summary>
        private uint sink_3C_25T3(string excel_file_name
                                  , uint otp_num
                                  , uint init_call
                                  )
        {
            uint error = 0;
            uint msg_id = 0;
            ArrayList skip_list = new ArrayList();
            if ((error = sink_3C_25(excel_file_name, otp_num, init_call, 2)) != 0) { return error; }
            if ((error = rx_msg_header(skip_list, ref msg_id, sink, g_RepeaterAuth_Stream_Manage_receive_time, 1, 1, 0)) == 0)
            {
                if (msg_id < 21)
                {
                    if (msg_name_by_ID[msg_id] == "RepeaterAuth_Stream_Manage")
                    {

                        if ((error = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0) { return error; }
                        // The result of wait_ms is not kept, so a nonzero code from this 150 ms
                        // pause does not stop the sequence.
                        wait_ms(sink, 150, 0);
                        
                        // Change lv_RepeaterAuth_Stream_Ready_r8051 Flag for r8051
                        lv_RepeaterAuth_Stream_Ready_r8051 = 0;
                        // lv_RepeaterAuth_Stream_Ready_r8051 is held at 0 only for this one send
                        // and set back to 1 on both the failure and the success path, so this
                        // method leaves the flag at 1 either way.
                        if ((error = RepeaterAuth_Stream_Ready("tx", sink, 0)) != 0) { lv_RepeaterAuth_Stream_Ready_r8051 = 1; return error; }
                        lv_RepeaterAuth_Stream_Ready_r8051 = 1;

                        if ((error = check_hdcp_disable("", sink, 200)) != 0) { return error; }

                        return 0;
                    }
                    else
                    {
                        print_result("Error: expected_msg_name(RepeaterAuth_Stream_Manage)");
                        print_result(string.Format("received_msg_name({0})\n", msg_name_by_ID[msg_id]));

                        return Error_wait_connected_3C_25;
                    }

                }
                else
                {
                    print_result(string.Format("msg_header({0}) > msg_indx.MAX_SIZE\r\n", msg_id));

                    return Error_wait_connected_3C_25;
                }
            }
            else
            {
                return Error_wait_connected_3C_25;

            }

        }


        /// <summary>
        /// sink_3C_12_1 core function
        /// </summary>
        /// <returns></returns>
        private uint sink_3C_12_1()
        {
            // First step of the 12_1 → 12_2 → 12_3 chain. It drops the sink's connected bit, which
            // also stamps g_HpdGapTime. It then waits up to g_time_out ms for extsource's status
            // to show the link gone before moving on to the reconnect.
            uint error = 0;
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            hdmi_disconnected(sink);
            if ((error = wait_hdmi_disconnected(extsource, (int)g_time_out)) != 0) { return error; }
            return sink_3C_12_2();
        }

        /// <summary>
        /// sink_3C_12_2 core funtion
        /// </summary>
        /// <returns></returns>
        private uint sink_3C_12_2()
        {
            // Reconnects the sink, which can block for the rest of g_HPD_time. It then waits for
            // extsource to read disconnected and then connected, each bounded by g_time_out.
            // Called directly, it skips the forced disconnect of 12_1.
            uint error = 0;
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            hdmi_connected(sink);
            // If extsource already reads disconnected, this returns at once. In either case it
            // clears extsource's cipher enable and its received message header before the connect
            // wait begins.
            if ((error = wait_hdmi_disconnected(extsource, (int)g_time_out)) != 0) { return error; }
            if ((error = wait_hdmi_connected(extsource, (int)g_time_out)) != 0) { return error; }

            return sink_3C_12_3();
        }

        /// <summary>
        /// Final step: hands off to sink_irregular_reauth_check with the AKE_Init receive window
        /// and the reference tag "Ref-1A-7".
        /// </summary>
        private uint sink_3C_12_3()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            return sink_irregular_reauth_check(g_AKE_init_receive_time, "Ref-1A-7");
        }
        /// <summary>
        /// hdmi_connected
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="not_set_rx_ready"></param>
        /// <returns></returns>
        public uint hdmi_connected(devstruct dev, int not_set_rx_ready = 0)
        {
            // Acts only while the control register's connected bit is clear, so a call on an
            // already connected link skips the HPD wait and always returns 0. Otherwise it runs
            // these steps in order: optionally raise ENCRYPT_EN_CLR, wait out the rest of
            // g_HPD_time, drop ENCRYPT_EN_CLR, reset the DDC receive FIFO, raise the side RX_READY
            // flag unless not_set_rx_ready is nonzero, and set the connected bit last.
            if (g_verbose != 0) { print_log(string.Format("{3,-4}{0}::{1}(not_set_rx_ready:{2})\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, not_set_rx_ready, "")); }
            
            if (((FXintf.wregRead(dev.regbase + C_RADDR) >> CR_HDMI_CONNECTED) & 0x1) == 0)
            {
                if (g_HDCP_EN_CLR == 1)
                {
                    // SET is combined with the one-bit mask; the shift binds tighter than the OR.
                    // CR_HDCP_ENCRYPT_EN_CLR is raised for the whole HPD wait, and the RESET write
                    // with the same mask below drops it when the wait ends.
                    FXintf.wregWrite(dev.regbase + C_RADDR, (SET | 0x1 << CR_HDCP_ENCRYPT_EN_CLR)); 
                }

                print_log(string.Format("{0,-4}Wait HPD_time - start\r\n", ""));
                
                // Ticks count 100 ns units, so dividing by 10000 gives milliseconds. Subtracting
                // the stamp stored by hdmi_disconnected gives how long the link has been down.
                // Example: g_HPD_time 100 and a gap of 30 means a 70 ms wait; a gap of 120 means
                // no wait. The field now holds the gap, not a timestamp, so a later connect with
                // no new hdmi_disconnected computes a very large gap and skips the wait.
                g_HpdGapTime = DateTime.Now.Ticks / 10000 - g_HpdGapTime;
                // The gap is negative only when the stored value is later than now; that case
                // falls back to waiting the full g_HPD_time.
                if (g_HpdGapTime < 0) { wait_ms(dev, (float)g_HPD_time, 0); }
                else if (g_HpdGapTime < g_HPD_time) 
                {
                    wait_ms(dev, g_HPD_time - (int)(g_HpdGapTime), 0); 
                }

                print_log(string.Format("{0,-4}Wait HPD_time - done\r\n", ""));
                if (g_HDCP_EN_CLR == 1)
                {
                    FXintf.wregWrite(dev.regbase + C_RADDR, (RESET | 0x1 << CR_HDCP_ENCRYPT_EN_CLR)); 
                }

                // The DDC receive FIFO is reset while the connected bit is still clear.
                ddc_rx_fifo_init(dev);
                if (not_set_rx_ready == 0) { set_side_rx_ready(); }
                

                FXintf.wregWrite(dev.regbase + C_RADDR, SET | 0x1 << CR_HDMI_CONNECTED);

            }
            
            return 0;
        }


        /// <summary>
        /// hdmi_disconnected
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public uint hdmi_disconnected(devstruct dev)
        {
            // Always returns 0. It stores the current time in milliseconds, clears the connected
            // bit with the RESET form of the mask, and reinitialises the received message buffer
            // only when RXMSGID_BUF_USE is nonzero.
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); }
            // hdmi_connected subtracts this millisecond stamp to size its HPD wait.
            g_HpdGapTime = DateTime.Now.Ticks / 10000;
            FXintf.wregWrite(dev.regbase + C_RADDR, (RESET | 0x1 << CR_HDMI_CONNECTED));
            if (RXMSGID_BUF_USE != 0)
            {
                rx_msg_buf_init(dev);
            }
            return 0;
        }
        #region SetHPD
        /// <summary>
        /// Writes the connected bit at the fixed register base 0x3000 rather than a devstruct's
        /// regbase. It does none of the HPD timing, FIFO reset or g_HpdGapTime bookkeeping done by
        /// hdmi_connected and hdmi_disconnected. A value of 0 clears the bit; any other value sets
        /// it.
        /// </summary>
        public uint SetHpd(uint HpdValue)
        {
            if (HpdValue == 0x0)
            {
                FXintf.wregWrite(0x3000 + C_RADDR, (RESET | 0x1 << CR_HDMI_CONNECTED));
            }
            else
            {
                FXintf.wregWrite(0x3000 + C_RADDR, (SET | 0x1 << CR_HDMI_CONNECTED));
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Acts only when g_DEVICE is "HDMI" or bForceMute is nonzero; otherwise it returns 0 and
        /// touches nothing. It calls vpg_disable, then does a read-modify-write on two registers.
        /// Only the listed enable and repeat bits are cleared, and every other bit is written back
        /// as it was read.
        /// </summary>
        public uint VideoMute(int bForceMute = 0)
        {
            if (g_DEVICE == "HDMI" || bForceMute != 0)
            {
                vpg_disable();

                uint aReg403_1 = FXintf.wregRead(reg403_Addr);
                uint aReg404_1 = FXintf.wregRead(reg404_Addr);

                // Disable
                FXintf.wregWrite(reg403_Addr, aReg403_1 & ~(reg_avi_en | reg_avi_rpt | reg_aud_en | reg_aud_rpt));
                FXintf.wregWrite(reg404_Addr, aReg404_1 & ~(reg_cp_en | reg_cp_rpt));
            }
            return 0;
        }

        /// <summary>
        /// g_VPG_EN values 1, 2 and 3 select "480p", "720p" and "1080p". Any other value passes
        /// "NOPE" to vpg_set. The method returns 0 regardless of the timing chosen.
        /// </summary>
        public uint VideoOn()
        {

            string vTiming = "NOPE";

            if (g_VPG_EN == 1)
                vTiming = "480p";
            else if (g_VPG_EN == 2)
                vTiming = "720p";
            else if (g_VPG_EN == 3)
                vTiming = "1080p";


            vpg_set(vTiming);
            return 0;
        }

        /// <summary>
        /// hdcp_enable
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="wait_time"></param>
        /// <returns></returns>
        public uint hdcp_enable(devstruct dev, uint wait_time = 0, uint check_reauth_hpd = 0)
        {
            // A wait_time of 0 skips the pause. A nonzero code from wait_ms aborts before any
            // register is written. AES_NEW_FRAME_CNT is zeroed before, not after, the
            // cipher-enable bit is set.
            uint error = 0;
            if (wait_time > 0)
            {
                if ((error = wait_ms(dev, wait_time, check_reauth_hpd)) != 0) { return error; }
            }
            FXintf.wregWrite(dev.regbase + AES_NEW_FRAME_CNT_ADDR, 0x00);
            FXintf.wregWrite(dev.regbase + C_RADDR, (SET | 0x1 << CR_HDCP_CIPHER_EN));
            return 0;
        }

        /// <summary>
        /// hdcp_disable
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public uint hdcp_disable(devstruct dev)
        {
            // Clears only the CR_HDCP_CIPHER_EN control bit. check_hdcp_disable reads the separate
            // SR_HDCP_ENCRYPT_EN status bit in S_RADDR, not this bit.
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | 0x1 << CR_HDCP_CIPHER_EN);
            return 0;
        }
        
        /// <summary>
        /// hdcp_set_REAUTH_REQ
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public uint hdcp_set_REAUTH_REQ(devstruct dev)
        {
            // Raises CR_REAUTH_REQ. hdcp_reset_REAUTH_REQ writes the RESET form of the same mask
            // to drop it.
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(dev.regbase + C_RADDR, SET | 0x1 << CR_REAUTH_REQ);
            return 0;
        }

        /// <summary>
        /// hdcp_reset_REAUTH_REQ
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public uint hdcp_reset_REAUTH_REQ(devstruct dev)
        {
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); } 
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | 0x1 << CR_REAUTH_REQ);
            return 0;
        }
        /// <summary>
        /// sink_hdmi_disconnected
        /// </summary>
        /// <returns></returns>
        public uint sink_hdmi_disconnected()
        {
            // Fixed-device wrapper around hdmi_disconnected for sink; it returns 0 just as that
            // call does.
            hdmi_disconnected(sink);
            return 0;
        }

        /// <summary>
        /// wait_hdmi_connected
        /// </summary>
        /// <returns></returns>
        public uint wait_hdmi_connected(devstruct dev, int time_out = 0)
        {
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); }
            // Busy-polls the connected status bit with no sleep between reads. A time_out of 0 or
            // less waits with no limit; otherwise the call fails with Error_hdmi_connected once
            // more than time_out ms have passed. Example: with time_out 500, a bit still clear at
            // 501 ms gives the error.
            double cur_time = get_time_ms(dev);
            while (((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDMI_CONNECTED) & 0x1) == 0)
            {
                if (time_out > 0)
                {
                    if ((get_time_ms(dev) - cur_time) > time_out)
                    {
                        print_result(string.Format("Error: (Time out) HDMI has to be connected within {0} ms (Ref-2C-1)\r\n", time_out));
                        return Error_hdmi_connected;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// wait_hdmi_disconnected
        /// </summary>
        /// <returns></returns>
        public uint wait_hdmi_disconnected(devstruct dev, int time_out, uint check_rx_done_flag = 0)
        {
            if (g_verbose != 0) { print_log(string.Format("{2,-4}{0}::{1}\r\n", dev.DevName, MethodBase.GetCurrentMethod().Name, "")); }
            // Spins while check_hdmi_connected returns 1. A time_out of 0 or less has no limit; an
            // overrun returns Error_source_test. With check_rx_done_flag 1 and g_mode "source", a
            // raised RX_DONE side flag ends the wait early with 0. That early return skips the
            // hdcp_disable and header clear done after a real disconnect.
            double cur_time = get_time_ms(dev);
            while (check_hdmi_connected(dev) == 1)
            {
                if (time_out > 0)
                {
                    if ((get_time_ms(dev) - cur_time) > time_out)
                    {
                        print_result(string.Format("Error: (Time out) HDMI has to be dis-connected within {0} ms\r\n", time_out));
                        return Error_source_test;
                    }
                }

                if (check_rx_done_flag == 1 && g_mode == "source")
                {
                    if (check_side_rx_done() != 0)
                    {
                        print_log("External Rx done flag asserted\n");
                        return 0;
                    }
                }

            }
            // Once the link is down, the cipher enable is cleared and rx_msg_header_clear resets
            // the device's received header state.
            hdcp_disable(dev);
            rx_msg_header_clear(dev);

            return 0;
        }

        /// <summary>
        /// check_hdmi_connected
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public uint check_hdmi_connected(devstruct dev)
        {
            // Returns the raw SR_HDMI_CONNECTED status bit: 1 while connected, 0 otherwise.
            return (FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDMI_CONNECTED) & 0x1;
        }

        /// <summary>
        /// Returns the SR_REAUTH_REQ status bit, 1 or 0. ftn_wait_sink_done polls it while waiting
        /// for RX_DONE.
        /// </summary>
        public uint check_reauth_req(devstruct dev)
        {
            return (FXintf.wregRead(dev.regbase + S_RADDR) >> SR_REAUTH_REQ) & 0x1;
        }

        /// <summary>
        /// check_video_running
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="time_out"></param>
        /// <returns></returns>
        public uint check_hdmi_video_running(string dir, devstruct dev, uint time_out = 0)
        {
            // A single read, not a poll. dir and time_out are not used, and a clear timing-detect
            // bit returns Error_video_running at once after a warning.
            if (((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_VIDEO_TIMING_DETECT) & 0x1) == 0)
            {
                print_result(string.Format("Warning: Video has to be running (Ref-1A-2)\r\n"));
                return Error_video_running;
            }

            return 0;
        }
        /// <summary>
        /// check_hdcp_disable
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="time_out"></param>
        /// <returns></returns>
        public uint check_hdcp_disable(string dir, devstruct dev, uint time_out = 30)
        {
            // Polls the encryption status bit until it clears. With time_out 0 there is no grace
            // period: a bit set on the first read fails at once. Otherwise the bit may stay set
            // for up to time_out ms, 30 by default. When lv_notprinterror is 1 the message is
            // suppressed, but Error_hdcp_disable is still returned. dir is not used.
            double cur_time = get_time_ms(dev);
            while (((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 0x1) == 1)
            {
                if (time_out == 0 || (get_time_ms(dev) - cur_time) > time_out)
                {
                    if (lv_notprinterror != 1)
                    {
                        print_result(string.Format("Error: HDCP Encryption has to be disabled within {0}ms\r\n", time_out));
                    }
                    return Error_hdcp_disable;
                }

            }
            print_log(string.Format("{0,-4}HDCP is disabled\r\n", ""));
            return 0;
        }


        /// <summary>
        /// check_hdcp_enable
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="min_time"></param>
        /// <param name="max_time"></param>
        /// <returns></returns>
        public uint check_hdcp_enable(devstruct dev, int min_time = 200, int max_time = 250)
        {
            // start_time is a class field, not a local, so this call overwrites it. With max_time
            // 0, a clear encryption bit fails at once with the Ref-1B-1 message instead of
            // waiting. Otherwise the bit has max_time ms to appear.
            start_time = get_time_ms(dev);
            while (((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 0x1) == 0)
            {
                if (max_time != 0)
                {
                    if (((get_time_ms(dev) - start_time) > max_time) && max_time != 0)
                    {
                        print_result(string.Format("Error: (Time out) HDCP is not enabled\r\n"));
                        return Error_hdcp_enable;
                    }
                }
                else
                {
                    print_result(string.Format("Error: DUT has to enable HDCP Encryption (Ref-1B-1)\r\n"));
                    return Error_hdcp_enable;
                }
            }

            // The timing window uses the two values get_time_ms returns for the
            // MSG_HDCP_EN_TIME_ADDR and MSG_CUR_MSG_STIME_ADDR arguments, not the loop time.
            // Example: with min 200 and max 250, a gap of 180 fails and a gap of 230 passes. A 0
            // for either bound turns the window check off.
            double gap_time = get_time_ms(dev, MSG_HDCP_EN_TIME_ADDR) - get_time_ms(dev, MSG_CUR_MSG_STIME_ADDR);
            if ((gap_time < min_time || gap_time > max_time) && (min_time != 0 && max_time != 0))
            {
                print_result(string.Format("Error: HDCP encryption has to be enabled({0}ms) between {1}ms and {2}ms (Ref-1A-6)\r\n", gap_time, min_time, max_time));
                return Error_hdcp_enable;
            }
            return 0;
        }



        /// <summary>
        /// check_repeater
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="time_out"></param>
        /// <returns></returns>
        public uint check_repeater(string dir, devstruct dev, uint time_out = 0)
        {
            // Compares the RSI_REPEATER bit of dev's RX_SIDE_INFO register, the word
            // side_rx_info_set writes, with bit 0 of the byte at RxCaps_addr + 2 read over AHB.
            // Any mismatch returns Error_check_repeater. dir and time_out are not used.
            uint sink_repeater = (FXintf.wregRead(dev.regbase + RX_SIDE_INFO) >> RSI_REPEATER) & 0x1;
            uint dut_repeater = (FXintf.AHBReadByte(dev.ahb_sel, (RxCaps_addr + 2)) & 0x1);

            if (sink_repeater != dut_repeater)
            {
                print_result(string.Format("Error(Ref-2C-3): HDCP REPATER has to be 'FALSE'\r\n"));
                return Error_check_repeater;
            }
            return 0;
        }



        /// <summary>
        /// Spins with no timeout until bit msg_id of R8051_TXMSG_DONE is set, so it does not return
        /// while that bit stays clear. Unless not_clr is nonzero, it then writes back the last
        /// value read with only that bit cleared. Example: msg_id 3 and a read of 0x0C write back
        /// 0x04. It returns 0.
        /// </summary>
        private uint check_r8051_txmsg_done(devstruct dev, uint msg_id, uint not_clr = 0)
        {
            uint val = 0;
            uint chk = 0;
            do
            {
                chk = FXintf.wregRead(dev.regbase + R8051_TXMSG_DONE);
                val = chk;
            } while (((chk >> (int)msg_id) & 0x1) == 0);
            // Following section should be protected in R8051-based implementation
            if (not_clr == 0)
            {
                val &= ~(0x1u << (int)msg_id);
                FXintf.wregWrite(dev.regbase + R8051_TXMSG_DONE, val);
            }
            return 0;
        }        

        /// <summary>
        /// Beginning of Functions for Linker Core (New Way)
        /// </summary>
        /// <returns></returns>
        public uint ftn_wait_connected()
        {
            // wait_hdmi_connected is called with its default time_out of 0, so this waits with no
            // limit for the source's connected status bit.
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }

            uint error = wait_hdmi_connected(source);

            return error;
        }

        /// <summary>
        /// Bounded by g_time_out. check_rx_done_flag keeps its default of 0, so only a real
        /// disconnect or the timeout ends the wait.
        /// </summary>
        public uint ftn_wait_disconnected()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }

            uint error = wait_hdmi_disconnected(source, (int)g_time_out);

            return error;
        }

        /// <summary>
        /// First waits for the RX_READY flag, which ftn_wait_sink_ready also clears, then for the
        /// source link to drop within g_time_out.
        /// </summary>
        public uint ftn_wait_sink_ready_disconnected()
        {
            uint error = 0;
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }

            if ((error = ftn_wait_sink_ready()) != 0) { return error; }
            error = wait_hdmi_disconnected(source, (int)g_time_out);

            return error;
        }

        /// <summary>
        /// Sets lv_Skip_ErrorMsg to 1; wait_side_rx_done_clear sets it back to 0 after each of its
        /// own header reads.
        /// </summary>
        public uint ftn_set_skip_errormsg()
        {
            lv_Skip_ErrorMsg = 1;
            return 0;
        }

        public uint ftn_wait_connected_3C_22()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }

            // If the source is not connected, this waits up to 5000 ms. On that timeout it returns
            // 0 and skips the AKE exchange and the repeater check. Otherwise it sends AKE_Init,
            // receives AKE_Send_Cert within g_AKE_Send_Cert_receive_time, then checks the DUT's
            // RxCaps byte.
            if (((FXintf.wregRead(source.regbase + S_RADDR) >> SR_HDMI_CONNECTED) & 0x1) == 0)
            {
                double start_time = get_time_ms(source);
                while (((FXintf.wregRead(source.regbase + S_RADDR) >> SR_HDMI_CONNECTED) & 0x1) == 0)
                {
                    if (get_time_ms(source) - start_time > 5000)
                    {
                        return 0;
                    }
                }
            }

            uint error = 0;
            if ((error = AKE_Init("tx", source)) != 0) { return error; }
            if ((error = AKE_Send_Cert("rx", source, g_AKE_Send_Cert_receive_time)) != 0) { return error; }

            // Bit 0 of the byte at RxCaps_addr + 2, read after AKE_Send_Cert, must be 0; a nonzero
            // value fails with Error_wait_connected_3C_22.
            uint dut_repeater = (FXintf.AHBReadByte(source.ahb_sel, (RxCaps_addr + 2)) & 0x1);

            if (dut_repeater != 0)
            {
                print_result(string.Format("Error: ZERO DOWNSTREAM REPEATER DUT has to be authenticated as receiver DUT!!!\r\n"));

                return Error_wait_connected_3C_22;
            }

            return 0;
        }

        /// <summary>
        /// Raises RX_DONE through extsource.regbase. wait_side_rx_done_clear polls it at that same
        /// base until it clears, while check_side_rx_done reads the flag through source.regbase.
        /// </summary>
        public uint set_side_rx_done()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(extsource.regbase + SIDE_INFO_CR, SET | 0x1 << SIC_RX_DONE);
            return 0;
        }
        /// <summary>
        /// Raises RX_READY through extsource.regbase; hdmi_connected calls it before setting the
        /// connected bit. ftn_wait_sink_ready polls the flag, and reset_side_rx_ready clears it,
        /// through source.regbase.
        /// </summary>
        public uint set_side_rx_ready()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(extsource.regbase + SIDE_INFO_CR, SET | 0x1 << SIC_RX_READY);
            return 0;
        }
        /// <summary>
        /// Sets SIC_TX_READY in the source's side-info control register.
        /// </summary>
        public uint set_side_tx_ready()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(source.regbase + SIDE_INFO_CR, SET | 0x1 << SIC_TX_READY);
            return 0;
        }

        /// <summary>
        /// The mask 0x7FFFFFFF covers bits 0 to 30, every bit but 31, in one RESET write.
        /// ftn_wait_sink_done_reauth uses it after RX_DONE has been seen.
        /// </summary>
        public uint reset_side_cr()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(source.regbase + SIDE_INFO_CR, RESET | 0x7FFFFFFF);
            return 0;
        }
        /// <summary>
        /// Clears only RX_READY. ftn_wait_sink_ready calls it after seeing the flag, so the next
        /// wait needs a new assertion.
        /// </summary>
        public uint reset_side_rx_ready()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(source.regbase + SIDE_INFO_CR, RESET | 0x1 << SIC_RX_READY);
            return 0;
        }
        /// <summary>
        /// Because the shifts bind tighter than the ORs, a single write clears both RX_DONE and
        /// RX_READY at the extsource base.
        /// </summary>
        public uint reset_side_rx_cr()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(extsource.regbase + SIDE_INFO_CR, RESET | 0x1 << SIC_RX_DONE | 0x1 << SIC_RX_READY);
            return 0;
        }

        /// <summary>
        /// Writes otp_num unchanged as the whole RX_SIDE_INFO word at extsource; excel_file_name
        /// and init_call are not used. check_repeater later reads this register's RSI_REPEATER bit.
        /// </summary>
        public uint side_rx_info_set(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(extsource.regbase + RX_SIDE_INFO, otp_num);
            return 0;
        }
        /// <summary>
        /// Zeroes the whole RX_SIDE_INFO word at the source base.
        /// </summary>
        private uint ftn_reset_side_info()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            FXintf.wregWrite(source.regbase + RX_SIDE_INFO, 0x0);
            return 0;
        }

        /// <summary>
        /// Returns the RX_DONE bit read through source.regbase; 1 means raised.
        /// </summary>
        public uint check_side_rx_done()
        {
            return (FXintf.wregRead(source.regbase + SIDE_INFO_CR) >> SIC_RX_DONE) & 0x1;
        }
        public uint check_side_rx_ready()
        {
            return (FXintf.wregRead(source.regbase + SIDE_INFO_CR) >> SIC_RX_READY) & 0x1;
        }
        public uint check_side_tx_ready()
        {
            return 0;
        }

        /// <summary>
        /// Waits for RX_DONE at extsource to clear, for at most 15000 ms. On timeout the error is
        /// only printed: the method returns 0 on both paths.
        /// </summary>
        public uint wait_side_rx_done_clear(uint bCheckReauth = 0)
        {
            uint error = 0;
            ArrayList skip_list = new ArrayList() { msg_indx.AKE_Init };
            uint rx_id = 0;
            double start_time = get_time_ms(sink);
            while (((FXintf.wregRead(extsource.regbase + SIDE_INFO_CR) >> SIC_RX_DONE) & 0x1) == 1)
            {
                // With bCheckReauth set, each pass listens for a header for 100 ms with
                // lv_Skip_ErrorMsg raised around the read. When the header ID equals AKE_Init's,
                // run_sink_core(0) runs and the 15 s timer starts over, so time spent in that
                // re-run does not count toward the limit.
                if (bCheckReauth > 0)
                {
                    lv_Skip_ErrorMsg = 1;
                    error = rx_msg_header(skip_list, ref rx_id, sink, 100, 0, 0, 0);
                    lv_Skip_ErrorMsg = 0;
                    if (error == 0 && rx_id == msg_id[(uint)msg_indx.AKE_Init])
                    {
                        run_sink_core(0);
                        start_time = get_time_ms(sink);
                    }
                }

                if ((get_time_ms(sink) - start_time) > 15000)
                {
                    print_result(string.Format("Error: (Time out){0} ({1})\r\n", MethodBase.GetCurrentMethod().Name, 15000));
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// A full handshake: raises RX_DONE, then blocks until it clears or the 15 s limit passes.
        /// </summary>
        public uint side_rx_done(uint bCheckReauth = 0)
        {
            set_side_rx_done();
            return wait_side_rx_done_clear(bCheckReauth);
        }
        
        /// <summary>
        /// Polls RX_READY at the source base for up to 20000 ms, returning Error_sink_test on
        /// timeout. On success it clears the flag, so a repeat call waits for a new assertion.
        /// </summary>
        public uint ftn_wait_sink_ready()
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            double start_time = get_time_ms(source);
            uint error = 0;
            while (this.check_side_rx_ready() == 0)
            {
                if ((get_time_ms(source) - start_time) > 20000)
                {
                    print_result(string.Format("Error: (Time out){0} ({1})\r\n", MethodBase.GetCurrentMethod().Name, 20000));
                    error = Error_sink_test;
                    return error;
                }
            }
            reset_side_rx_ready();
            return error;
        }
        public uint ftn_check_sink_done()
        {
            return check_side_rx_done();
        }

        /// <summary>
        /// Polls RX_DONE for up to 20000 ms and returns Error_time_check on timeout. With
        /// check_reauth_hpd 1, each pass also checks REAUTH_REQ and the connected bit. Either event
        /// calls polling_off and returns Error_hdmi_disconnected, the same code for both. RX_DONE
        /// is left set here.
        /// </summary>
        public uint ftn_wait_sink_done(uint check_reauth_hpd=0)
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            double start_time = get_time_ms(source);
            while (this.check_side_rx_done() == 0)
            {
                if (check_reauth_hpd == 1) {
                    if (check_reauth_req(source) == 1) {
                        print_result("HDMI REAUTH_REQ bit is set!!\r\n");
                        polling_off();
                        return Error_hdmi_disconnected;
                    }
                
                    if (check_hdmi_connected(source) == 0) {
                        print_result("HDMI disconnected!!\r\n");
                        polling_off();
                        return Error_hdmi_disconnected;
                    }
                }

                if ((get_time_ms(source) - start_time) > 20000)
                {
                    print_result(string.Format("Error: (Time out){0} ({1})\r\n", MethodBase.GetCurrentMethod().Name, 20000));
                    return Error_time_check;
                }
            }
            return 0;
        }

        /// <summary>
        /// dev is not used. After a successful wait, reset_side_cr clears side-info bits 0 to 30 at
        /// the source base.
        /// </summary>
        public uint ftn_wait_sink_done_reauth(devstruct dev) 
        {
            if (g_verbose != 0) { print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, "")); }
            uint error = 0;
            if ((error = ftn_wait_sink_done(1)) != 0) { return error; }
            reset_side_cr();
            return 0;
        }
        
        /// <summary>
        /// End of Functions for Linker Core (New Way)
        /// </summary>
        /// <returns></returns>

        /// <summary>
        /// Disconnect
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public uint Disconnect(string dir, devstruct dev, uint time = 0)
        {

            // "tx" drops this side's link through hdmi_disconnected and returns 0. "rx" waits up
            // to time ms for the link to drop, with 0 meaning no limit. Any other dir does nothing
            // and returns 0.
            if (g_verbose != 0) { print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, dir == "tx" ? "." : "<-", dir, MethodBase.GetCurrentMethod().Name, "")); }
            uint error = 0;

            if (dir == "tx")
            {
                hdmi_disconnected(dev);
            }
            else if (dir == "rx")
            {
                error = wait_hdmi_disconnected(dev, (int)time);
            }

            return error;
        }

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public uint Connect(string dir, devstruct dev, uint time = 0)
        {
            // "tx" raises the link through hdmi_connected. "rx" calls VideoMute, waits for the
            // link (time 0 means no limit), then calls VideoOn. Every path that reaches the end
            // clears the cipher enable, including an unknown dir that skips both branches.
            if (g_verbose != 0) { print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, dir == "tx" ? "->" : "<-", dir, MethodBase.GetCurrentMethod().Name, "")); }
            uint error = 0;
            if (dir == "tx")
            {
                error = hdmi_connected(dev);
            }
            else if (dir == "rx")
            {
                VideoMute();
                error = wait_hdmi_connected(dev, (int)time);
            }
            if (error != 0) { return error; }
            if (dir == "rx") { VideoOn(); }  // VIDEO
            hdcp_disable(dev);
            return error;
        }

        /// <summary>
        /// HDCP_EN
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="wait_time"></param>
        /// <returns></returns>
        public uint HDCP_EN(string dir, devstruct dev, uint wait_time = 0)
        {
            // Both directions enable the cipher through hdcp_enable with the optional wait_time;
            // "tx" also calls trig_ddc(dev, 0). Any other dir skips enabling but still waits. The
            // final wait lasts g_AUTH_done_time and passes g_check_reauth_hpd through to wait_ms.
            if (g_verbose != 0) { print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, dir == "tx" ? "->" : "<-", dir, MethodBase.GetCurrentMethod().Name, "")); }

            uint error = 0;

            if (dir == "tx")
            {
                error = hdcp_enable(dev, wait_time, g_check_reauth_hpd);
                trig_ddc(dev, 0);
            }
            else if (dir == "rx")
            {
                error = hdcp_enable(dev, wait_time, g_check_reauth_hpd);
            }
            if (error != 0) { return error; }

            error = wait_ms(dev, g_AUTH_done_time, g_check_reauth_hpd);  // Wait for the authentication done time

            return error;

        }

        /// <summary>
        /// Null_message
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="dev"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public uint Null_message(string dir, devstruct dev, uint time = 0)
        {
            // "tx" starts a Null_message send and returns the result of tx_msg_done_check. "rx"
            // reads the header within g_time_out and then the payload. Neither result is assigned
            // to error, so the rx branch returns 0.
            if (g_verbose != 0) { print_log(string.Format("{0}{1}{2}::{3}\r\n", dev.DevName, dir == "tx" ? "->" : "<-", dir, MethodBase.GetCurrentMethod().Name)); }
            uint error = 0;
            if (dir == "tx")
            {
                tx_msg_start((uint)msg_indx.Null_message, msg_size_name[(uint)msg_indx.Null_message], dev, time);
                error = tx_msg_done_check(dev, time);
            }
            else if (dir == "rx")
            {
                ArrayList skip_list = new ArrayList() { msg_indx.Null_message };
                uint msg_id = 0;
                rx_msg_header(skip_list, ref msg_id, dev, g_time_out, 0, 1, 0);
                rx_msg_payload(dev, msg_size_name[(uint)msg_indx.Null_message], 1);
            }

            return error;
        }

    }
}
