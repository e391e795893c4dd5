using System;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.IO;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
         /// <summary>
         /// Writes a 256-byte table through one register: base block first, then the extension
         /// block, then enables output. It always returns 0, and a failed register write is not
         /// detected here.
         /// </summary>
         public UInt32 edid_init()
        {
            UInt32 wr_i = 0x0;
            // Output stays off for the whole load so the source never sees a half-written table;
            // it is only turned on after all 256 bytes are in.
            reg_edid_en = 0x0;
            for (wr_i = 0; wr_i < 128; wr_i++)
            {
                reg_blk_mem_edid_we = 0x0;
                reg_edid_rw_en = 0x1;
                reg_blk_mem_edid_addr = wr_i;
                reg_blk_mem_edid_din = g_Edid[wr_i];
                // Each byte is written twice with identical address and data, first with the
                // write-enable bit (bit 31) clear and then set, so the data is stable before the
                // strobe. Word layout: bit 31 write-enable, bit 30 read/write access, bit 29
                // output enable, address from bit 16, data in the low bits. For example, address 5
                // with data 0xFF and enable set packs to 0xC005_00FF.
                FXintf.wregWrite(EdidMemAddr, reg_blk_mem_edid_we << 31 | reg_edid_rw_en << 30 | reg_edid_en << 29 | reg_blk_mem_edid_addr << 16 | reg_blk_mem_edid_din);
                reg_blk_mem_edid_we = 0x1;
                FXintf.wregWrite(EdidMemAddr, reg_blk_mem_edid_we << 31 | reg_edid_rw_en << 30 | reg_edid_en << 29 | reg_blk_mem_edid_addr << 16 | reg_blk_mem_edid_din);
            }
            for (wr_i = 0; wr_i < 128; wr_i++)
            {
                reg_blk_mem_edid_we = 0x0;
                reg_edid_rw_en = 0x1;
                // The extension block goes in right after the base block, at addresses 128 to 255,
                // so the two loops together fill 256 bytes in order.
                reg_blk_mem_edid_addr = 128 + wr_i;
                // g_Edid and g_EdidExtHDMI must each hold at least 128 bytes, or indexing past the
                // end throws.
                reg_blk_mem_edid_din = g_EdidExtHDMI[wr_i];
                FXintf.wregWrite(EdidMemAddr, reg_blk_mem_edid_we << 31 | reg_edid_rw_en << 30 | reg_edid_en << 29 | reg_blk_mem_edid_addr << 16 | reg_blk_mem_edid_din);
                reg_blk_mem_edid_we = 0x1;
                FXintf.wregWrite(EdidMemAddr, reg_blk_mem_edid_we << 31 | reg_edid_rw_en << 30 | reg_edid_en << 29 | reg_blk_mem_edid_addr << 16 | reg_blk_mem_edid_din);
            }
            // Access is turned off and output on in a single final write. The address and data
            // fields still hold the last byte (address 255) with write-enable set.
            reg_edid_rw_en = 0x0;
            reg_edid_en = 0x1;
            FXintf.wregWrite(EdidMemAddr, reg_blk_mem_edid_we << 31 | reg_edid_rw_en << 30 | reg_edid_en << 29 | reg_blk_mem_edid_addr << 16 | reg_blk_mem_edid_din);
            return 0;
        }


        /// <summary>
        ///     Initialize sink.
        /// </summary>
        /// <param name="not_set_rx_ready">
        ///     Disable setting 'RDY' bit on 'HDCP_STAUS'
        /// </param>
        public UInt32 sink_init(string excel_file_name, UInt32 otp_num = 0, UInt32 not_set_rx_ready = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            reset_side_rx_cr();

            // The chosen OTP index is stored before configure_run so later steps can see which key
            // set is active.
            sink_current_otp = (int)otp_num;
            configure_run(excel_file_name, otp_num);

            if (g_config_verbose != 0)
            {
                print_log(String.Format("-- =================================================\r\n"));
            }
            //
            // Wait for device startup.
            //
            wait_ms(sink, 1000, 0);
            rx_msg_header_clear(sink);

            // With g_rand_gen set, Rrx is refilled with new random bytes on every init. Otherwise
            // the existing Rrx contents are sent unchanged.
            if (g_rand_gen != 0)
            {
                Random random = new Random();
                random.NextBytes(Rrx);
            }
            // Exactly 8 bytes of Rrx are written, so Rrx needs at least 8 bytes.
            FXintf.AHB_write_array(sink.ahb_sel, Rrx_addr, 8, Rrx); // Note>> No need to write HW_register, But 8051_code occurs some error

            byte[] RxCaps;
            // These three RxCaps bytes are fixed here, and the hardware value is overwritten on
            // every init.
            RxCaps = new byte[3] { 0x02, 0x00, 0x00 };
            FXintf.AHB_write_array(sink.ahb_sel, RxCaps_addr, 3, RxCaps);	// need to set RxCaps register manually



            //
            // Disconnect both ports.
            //
            hdmi_disconnected(sink);

            // 
            // Always Send DDC Access (TD: 1A-06)
            //
            trig_ddc(sink, g_trig_ddc_addr);

            //
            // EDID must be initialized since receiver's configuration is not matched with
            // table data on EDID. 
            // 
            if (g_Edid_Initialized == false)
            {
                // The table is loaded only once per process, because g_Edid_Initialized stays true
                // across later sink_init calls. If g_Edid or g_EdidExtHDMI changes after the first
                // load, the hardware is not updated.
                edid_init();
                g_Edid_Initialized = true;
            }

            //
            // (Case of HDCP_ST.RDY = ‘0’) Connected the TE port
            //
            FXintf.wregWrite(RxCtrlRegAddr, 0);
            // RxCtrlRegAddr is cleared before connecting, so connection starts from a known
            // control state. not_set_rx_ready passes through to control whether RDY is set.
            hdmi_connected(sink, (int)not_set_rx_ready);

            // Always returns 0, even if a step inside failed.
            return 0;
        }
        /// <summary>
        /// Turns off the DDC trigger (address 0), then reports and passes through the given error
        /// code unchanged.
        /// </summary>
        UInt32 sink_done(UInt32 error = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            trig_ddc(sink, 0);
            //
            // Makes the correct exit status depending on 'error':
            //
            print_error(error);
            return error;
        }
        /// <summary>
        /// The default Error_id is not used by the shown body, because the message text names
        /// Ref-1A-1 directly.
        /// </summary>
        public uint sink_irregular_reauth_check(UInt32 time_out = 2000, string Error_id = "Ref-1A-1")
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.AKE_Init };
            UInt32 rcv_msg_id = 0;
            UInt32 err = 0;

            err = rx_msg_header(exp_msg_id, ref  rcv_msg_id, sink, time_out, 1, 1, 0);
            // A receive error and a wrong message ID are both reported as the same failure.
            // msg_id[2] is the AKE_Init entry this check expects.
            if ((err != 0) || (rcv_msg_id != msg_id[2]))
            {
                print_result(String.Format("Error: DUT has to send AKE_Init (Ref-1A-1)\r\n"));
                return Error_sink_test;
            }

            print_log(String.Format("{0,-4}AKE_Init received\r\n", ""));

            // After AKE_Init is seen, its body is read without waiting for the header again (skip
            // flag 1), and no further sub-steps are chained (sub_call 0).
            return sink_STEP_1A_01_2(0, 1);
        }



        public UInt32 send_REAUTH_REQ()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            UInt32 err = 0;
            // Stale header state is cleared before the request, so the AKE_Init read afterwards
            // can only come from this re-authentication.
            rx_msg_header_clear(sink);
            hdcp_set_REAUTH_REQ(sink);

            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.AKE_Init };
            UInt32 rcv_msg_id = 0;
            // Check AKE_Init 
            err = rx_msg_header(exp_msg_id, ref rcv_msg_id, sink, g_time_out, 1, 1, 0);
            // Any failure is collapsed to 1 rather than a specific error code, and the wait below
            // still runs.
            if ((err != 0) || (rcv_msg_id != msg_id[2]))
            {
                err = 1;
            }
            // 33 ms is held so that more than 32 ms pass before the caller goes on.
            wait_ms(sink, 33, 0); // > 32ms 

            // Returns 0 or 1. The caller only checks for non-zero.
            return err;
        }


        public UInt32 Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(UInt32 not_reauth_check = 0)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (RepeaterAuth_Send_ReceiverID_List("tx", sink, 0) != 0)
            {
                return Error_sink_test;
            }

            // When not_reauth_check is non-zero, it only checks that encryption was turned off,
            // with a 3000 ms limit. Otherwise it waits for a new AKE_Init.
            if (not_reauth_check != 0)
            {
                return check_hdcp_disable("", sink, 3000);
            }
            else
            {
                return sink_irregular_reauth_check();
            }
        }





        // Note>> Execution until occurrence of AKE_Init
        public UInt32 sink_1A_01(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            // When init_call is 0, the caller must already have run sink_init, or have set up an
            // equivalent state.
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);


            // Uses the default sub_call 1, so this chains through every step of 1A-01 down to the
            // enable check.
            return sink_STEP_1A_01_1();
        }


        public UInt32 sink_1A_02(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01, with preparation trig.
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            // skip_rx_msg_header 0 waits for the AKE_Init header before reading the body.
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;

            // The certificate is sent here directly, so sink_STEP_1A_02_1 only has to check the
            // key message that follows.
            if (AKE_Send_Cert("tx", sink, 0) != 0)
            {
                return Error_sink_test;
            }

            return sink_STEP_1A_02_1();
        }


        /// <summary>
        ///     1A-03: Content Stream Management by Type 0 content seamless.
        /// 
        ///     * Allowed variable. Content Stream Management by Type 0 content seamless
        ///         - DUT shall not transmit content while Tester emulates the following scenario. 
        ///             i.	Upstream content protection message exchange until the HDCP2.2 receiver enables decryption
        ///             ii.	Transmitter disconnects and connects the link
        ///             iii.	Upstream content protection message exchange until the HDCP2.2 receiver enables decryption
        ///     * Repeater Only
        ///     * Mandatory for all Revision
        ///     * 3.3.20 Content Protection Streams Management
        /// </summary> 
        public UInt32 sink_1A_03(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1, 1A-01-01
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2, 1A-01-02, 1A-01-03
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;

            //
            // Subsequent loop until receive to repeater got reauth_request.
            //
            if (sub_call != 0)
            {
                // Disconnecting and reconnecting forces the source to start authentication over.
                // It must send AKE_Init again within the timeout.
                hdmi_disconnected(sink);
                hdmi_connected(sink, 0);
                //
                // CHECK HDCP_STATUS and receiving re-authentification messages from a HDCP transmitter.
                //
                err_code = sink_STEP_1A_01_2(1, 0); // Ref-1A-2, Ref-1A-3.
                if (err_code != 0)
                {
                    print_result(String.Format("Error: DUT does not restart Authentication and Key Exchange (Ref-1A-7)\r\n"));
                    return err_code;
                }
            }

            return 0;
        }
        /// <summary> 
        ///     1A-04: Content Protection Streams Management with Type 1 Content
        /// 
        ///     * Allowed variable. Content Protection Streams Management with Type 1 Content
        ///     * At least once with AKE_Send_Cert(AKE_No_Stored_km) and once with AKE_Stored_km.
        ///        * Where allowed by the compliance testing procedures, 
        ///             to speed up testing of a HDCP devices the Tester may send the same Master KeyKm Version to the DUT. 
        ///             In sequential revoked run.
        ///         ** Define as a variable to pass revoked case, g_TE_ALLOW_NOT_StoredKm
        ///     * 3.3.20 Content Protection Streams Management
        /// 
        /// </summary> 
        public UInt32 sink_1A_04(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint sub_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1, 1A-01-01.
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2, 1A-01-02, 1A-01-03.
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;

            if (AKE_Send_Cert("tx", sink, 0) != 0)
            {
                return Error_sink_test;
            }

            UInt32 rx_msg_id = 0;
            // With g_TE_ALLOW_NOT_StoredKm set, either key message passes, so a source without a
            // stored key can still run. Otherwise only AKE_Stored_km is accepted, and this needs
            // an earlier pairing.
            if (g_TE_ALLOW_NOT_StoredKm != 0)
            {
                ArrayList exp_msg_id_1A04 = new ArrayList { hdcp2xTE_core.msg_indx.AKE_Stored_km, hdcp2xTE_core.msg_indx.AKE_No_Stored_km };
                err_code = rx_msg_header(exp_msg_id_1A04, ref rx_msg_id, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
                if (err_code != 0)
                {
                    return err_code;
                }
                else
                {
                    // msg_id[5] is matched as AKE_Stored_km and msg_id[4] as AKE_No_Stored_km,
                    // just as in sink_STEP_1A_01_3.
                    if (rx_msg_id == msg_id[5])
                    {
                        err_code = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time);
                        if (err_code != 0)
                        {
                            return err_code;
                        }
                    }
                    else if (rx_msg_id == msg_id[4])
                    {
                        err_code = AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time);
                        if (err_code != 0)
                        {
                            return err_code;
                        }
                    }
                    else
                    {
                        return Error_sink_test;
                    }
                }
            }
            else
            {
                // Only AKE_Stored_km is expected here, so a source that sends AKE_No_Stored_km
                // fails this test.
                ArrayList exp_msg_id_1A04 = new ArrayList { hdcp2xTE_core.msg_indx.AKE_Stored_km }; // only AKE_Stored_km
                err_code = rx_msg_header(exp_msg_id_1A04, ref rx_msg_id, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
                if (err_code != 0)
                {
                    return err_code;
                }
                else
                {
                    if (rx_msg_id == msg_id[5])
                    {
                        // This branch returns the generic test error instead of the error code
                        // from AKE_Stored_km.
                        if (AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time) != 0)
                        {
                            return Error_sink_test;
                        }
                    }
                    else
                    {
                        return Error_sink_test;
                    }
                }

            }


            //
            // Subsequent loop until receive to repeater got reauth_request.
            //
            if (sub_call != 0)
            {
                hdmi_disconnected(sink);
                hdmi_connected(sink, 0);
                //
                // CHECK HDCP_STATUS and receiving re-authentification messages from a HDCP transmitter.
                //
                err_code = sink_STEP_1A_01_2(1, 0); // Ref-1A-2, Ref-1A-3.
                if (err_code != 0)
                {
                    print_result(String.Format("Error: DUT does not restart Authentication and Key Exchange (Ref-1A-7)\r\n"));
                    return err_code;
                }
            }

            return 0;
        }


        /// <summary>
        ///     1A-05: Content Protection Streams Management with type x content. 
        ///     Type x for Receive 2.0, Type 0 or Type 1 for 2.1
        ///     
        ///     * Allowed variable. Content Protection Streams Management with type x content.
        ///         Type x for Receive 2.0, Type 0 or Type 1 for 2.1
        ///         
        ///     * 3.3.20 Content Protection Streams Management    
        /// </summary>
        public UInt32 sink_1A_05(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint sub_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_3
            //
            err_code = sink_STEP_1A_01_3(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_4
            //
            if (LC_Init("rx", sink, g_LC_Init_receive_time) != 0)
            {
                return Error_sink_test;
            }

            //
            // Subsequent loop until receive to repeater got reauth_request.
            //
            if (sub_call != 0)
            {
                hdmi_disconnected(sink);
                hdmi_connected(sink, 0);
                //
                // CHECK HDCP_STATUS and receiving re-authentification messages from a HDCP transmitter.
                //
                err_code = sink_STEP_1A_01_2(1, 0); // Ref-1A-2, Ref-1A-3.
                if (err_code != 0)
                {
                    print_result(String.Format("Error: DUT does not restart Authentication and Key Exchange (Ref-1A-7)\r\n"));
                    return err_code;
                }
            }

            return 0;
        }


        /// <summary>
        ///     1A-06: Content Protection Streams Management with Type 1 Content.
        /// 
        ///     * Allowed variable. Content Protection Streams Management with Type 1 Content.
        ///     ** this test procedure tests all messages including Ref-1A-3 through Ref-1A-6 to verify successful completion of Authentication and Key Exchange.
        ///     
        ///     * On_received SKE_Send_Eks, make decrypt-enable
        ///     
        ///     *  It does not changes, from previous version(Receiver CTS v2.0)
        ///         The following sub test procedure specifications have changed.
        ///         – “1A-06: Content Protection Streams Management with type 1 content.
        ///         
        ///     *  3.3.20 Content Protection Streams Management
        /// 
        /// </summary>
        public UInt32 sink_1A_06(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint sub_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_3
            //
            err_code = sink_STEP_1A_01_3(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_4
            //
            err_code = sink_STEP_1A_01_4(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_5
            //
            err_code = sink_STEP_1A_01_5(0);
            if (err_code != 0) return err_code;
            //
            // Subsequent loop until receive to repeater got reauth_request.
            //
            if (sub_call != 0)
            {
                hdmi_disconnected(sink);
                hdmi_connected(sink, 0);
                //
                // CHECK HDCP_STATUS and receiving re-authentification messages from a HDCP transmitter.
                //
                err_code = sink_STEP_1A_01_2(1, 0); // Ref-1A-2, Ref-1A-3.
                if (err_code != 0)
                {
                    print_result(String.Format("Error: DUT does not restart Authentication and Key Exchange (Ref-1A-7)\r\n"));
                    return err_code;
                }
            }

            return 0;
        }




        /// <summary>
        ///     1A-07: Subsequent test procedures. 
        ///     1A-07-1: Content Stream Management. Send REAUTH_REQ on repeater mode
        ///     1A-07-2: Content Stream Management. Send TYPE_CHANGE on repeater mode
        ///     
        ///     * Mandatory for all Revision
        ///     * Mandatory for Repeater
        ///     * 3.3.20 Content Protection Streams Management
        ///     
        ///     * Allowed variable. Content Stream Management. 
        ///         Send REAUTH_REQ on repeater mode, Send TYPE_CHANGE on repeater mode
        /// </summary>
        public UInt32 sink_1A_07(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_3
            //
            err_code = sink_STEP_1A_01_3(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_4
            //
            err_code = sink_STEP_1A_01_4(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_5
            //
            err_code = sink_STEP_1A_01_5(0);
            if (err_code != 0) return err_code;

            // - 1A-07-1
            if ((err_code = send_REAUTH_REQ()) != 0)
            {
                return err_code;
            }

            // Rx no need to run 'Enforce Depth testing' (Ref-Appendix5I-1) at here.
            // Note>> Ref-1A-2: 'Enforce Depth testing' does not run
            // Note>> Ref-1A-3, 1A-07-1: Rx CP message flow
            err_code = sink_STEP_1A_01_2(1, 1); // Execute only Ref-1A-3
            if (err_code != 0)
            {
                print_result(String.Format("Error: DUT does not restart Authentication and Key Exchange (Ref-1A-7)\r\n"));
                return err_code;
            }

            return 0;
        }


        /// <summary>
        ///     1A-08: 3200 message for TE self-test.
        /// 
        ///     * Required for all revisions
        ///     * Optional for HDCP 1.4 and HDCP 2.1/2.2 receivers
        ///     * 3.3.20 Content Protection Streams Management
        /// </summary>
        public UInt32 sink_1A_08(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0) return err_code;
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0) return err_code;


            // STEP_1A_08_1
            err_code = sink_STEP_1A_08_1();
            if (err_code != 0) return err_code;

            return 0;
        }

        /// <summary>
        ///     1A-09: CP messages include Cert
        /// 
        ///     * Required for all revisions
        ///     * Optional for HDCP 1.4 and HDCP 2.1/2.2 receivers
        ///     * When the RepeaterAuth_Receiver_ID_List received from a repeater transmitter, 
        ///         fail the authentication in the cases below
        ///             ii. invalid last receiver ID on the list.
        /// 
        ///     * 3.3.20 Content Protection Streams Management
        ///     
        ///     * Allowed variable. CP messages include Cert
        ///         a) invalid Cert
        ///         b) Invalid receiver ID on the list (last bit - 1).
        ///         c) Invalid receiver ID on the list (last bit).
        /// </summary>
        public UInt32 sink_1A_09(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0)
            {
                return err_code;
            }
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0)
            {
                return err_code;
            }

            // STEP_1A_09_1, with Invalid Csrx
            if ((err_code = sink_STEP_1A_09_1()) != 0)
            {
                return err_code;
            }
            return 0;


        }


        /// <summary>
        ///     1A-11: Receive ID revocation, Type 1
        /// 
        ///     * Mandatory for Revision 2.0 (basic receiver), 2.1 (Type 0 and Type 1 Content) and greater protocol 
        ///         (it is required testing 1A-11T1 and 1A-11T2 to verify 1A-11), not for HDCP 1.4 receivers
        ///     * RepeaterAuth_Receiver_ID_List received from a repeater transmitter, 
        ///         fail the authentication in the cases below
        ///         i. invalid receiver ID on the list.
        ///         
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        ///     * 3.3.20 Content Protection Streams Management
        ///     
        ///     * Allowed variable. Receive ID revocation, Type1
        ///         Invalid receiver ID on the list (last bit - 1)        
        /// </summary>
        public UInt32 sink_1A_11T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // lv_Invalid_H is set only when this method runs init itself. If init_call is 0,
                // the flag keeps whatever value it had before.
                lv_Invalid_H = 1; // Set up => To Send Invalid ID last bit-1 at Ref-1A-7.
            }
            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0)
            {
                return err_code;
            }
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0)
            {
                return err_code;
            }

            // STEP_1A_11T1_1
            if ((err_code = sink_STEP_1A_11T1_1()) != 0)
            {
                return err_code;
            }
            return 0;


        }

        /// <summary>
        ///     1A-11: Receive ID revocation, Type 1
        /// 
        ///     * Mandatory for Revision 2.0 (basic receiver), 2.1 (Type 0 and Type 1 Content) and greater protocol 
        ///         (it is required testing 1A-11T1 and 1A-11T2 to verify 1A-11), not for HDCP 1.4 receivers
        ///     * RepeaterAuth_Receiver_ID_List received from a repeater transmitter, 
        ///         fail the authentication in the cases below
        ///         i. invalid receiver ID on the list.
        ///         
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        ///     * 3.3.20 Content Protection Streams Management
        /// 
        ///     * Allowed variable. Receive ID revocation, Type1
        ///         Invalid receiver ID on the list (last bit )
        /// </summary>
        public UInt32 sink_1A_11T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0)
            {
                return err_code;
            }
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0)
            {
                return err_code;
            }

            // STEP_1A_11T2_2
            if ((err_code = sink_STEP_1A_11T2_2()) != 0)
            {
                return err_code;
            }

            return 0;


        }



        /// <summary>
        /// Same with sink_1A_11T2,
        /// Only send API_RxBCAPS = 0x32 before 1A-01
        /// </summary>
        public UInt32 sink_1A_11T21(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            // Unlike sink_1A_11T31, this flag is set even when init_call is 0. It must be set
            // before sink_1A_11T2 runs, because that call skips init.
            lv_send_H = 1; // 0x32 setting
            UInt32 err_code = 0;

            // init_call 0 is passed on purpose. Another sink_init here would repeat the reset and
            // setup that was just done.
            if ((err_code = sink_1A_11T2(excel_file_name, otp_num, 0)) != 0)
            {
                return err_code;
            }

            return 0;
        }
        /// <summary>
        ///     1A-11: Receive ID revocation, Type 1
        /// 
        ///     * Mandatory for Revision 2.0 (basic receiver), 2.1 (Type 0 and Type 1 Content) and greater protocol 
        ///         (it is required testing 1A-11T1 and 1A-11T2 to verify 1A-11), not for HDCP 1.4 receivers
        ///     * RepeaterAuth_Receiver_ID_List received from a repeater transmitter, 
        ///         fail the authentication in the cases below
        ///         i. invalid receiver ID on the list.
        ///         
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        ///     * 3.3.20 Content Protection Streams Management
        ///         
        ///     * Allowed variable. Receive ID revocation, Type1
        ///         Invalid receiver ID on the list (last bit - 1).
        ///         Revoked receiver ID on the list (last bit - 1).        
        /// </summary>
        public UInt32 sink_1A_11T3(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0)
            {
                return err_code;
            }
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0)
            {
                return err_code;
            }

            // STEP_1A_11T3_3
            if ((err_code = sink_STEP_1A_11T3_3()) != 0)
            {
                return err_code;
            }

            return 0;


        }



        /// <summary>
        /// Same with 'sink_1A_11T3',
        /// Only send API_RxBCAPS = 0x32 before 1A-01
        /// </summary>
        public UInt32 sink_1A_11T31(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // Here the flag is only set together with init. With init_call 0, lv_send_H keeps
                // its earlier value.
                lv_send_H = 1; // 0x32 setting
            }
            UInt32 err_code = 0;

            if ((err_code = sink_1A_11T3(excel_file_name, otp_num, 0)) != 0)
            {
                return err_code;
            }

            return 0;
        }

        /// <summary>
        ///     1A-12 : Message Header EXP with Type 1 Content.
        /// 
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        ///     * Mandatory for Repeater
        ///     * Check the message size of content stream management.
        ///         if the repeater receives an unexpected message, or a message with an unexpected message size, 
        ///         the HDCP transmitter shall reset the Authentication and Key Exchange, and 
        ///         the HDCP repeater shall continue to transmit encrypted content, though the content may momentarily corrupt.
        ///         
        ///     * 3.3.20 Content Protection Streams Management  
        ///     
        ///     * Allowed variable. : TYPE-GAP-LCINIT-GAP-TYPE        
        /// </summary>
        public UInt32 sink_1A_12(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            uint err_code = 0;

            //
            // STEP_1A_01_1
            //
            err_code = sink_STEP_1A_01_1(0);
            if (err_code != 0)
            {
                return err_code;
            }
            //
            // STEP_1A_01_2
            //
            err_code = sink_STEP_1A_01_2(0, 0);
            if (err_code != 0)
            {
                return err_code;
            }

            // STEP_1A_12_1
            if ((err_code = sink_STEP_1A_12_1()) != 0)
            {
                return err_code;
            }

            return 0;
        }

        /// <summary>
        ///     1A-13: Authentication.
        ///     1A_13T1: Receives message with Non-zero message size for AKE_Send_Cert message and irregular Application message stream.
        ///         (Type-AKEcert-AppX-App(1))
        /// 
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        /// 	
        ///     * Check the message size of AKE_Send_Cert message.
        ///         If the transmitter receives an unexpected message, or a message with an unexpected message size, 
        ///         the transmitter shall fail authentication and the process repeats beginning 
        ///         with another AKE_Init message as described in Error Transition.
        /// 	
        ///     * 3.3.19 Content Protection Authentication and Key Exchange
        ///     
        ///     * Allowed variable. Authentication arbitrary message size check.
        ///         :Type-AKEcert-AppX-App(1)
        ///         
        ///     * Send Least size of (0xFFF7) message. 
        /// </summary>
        public UInt32 sink_1A_13T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {

            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);
            // lv_Invalid_L is set even when init_call is 0, so the size-rule case is always chosen
            // for this run.
            lv_Invalid_L = 1; // 1A-13T1. Least size
            uint err_code = 0;

            //
            // STEP_1A_01_1
            //
            if ((err_code = sink_STEP_1A_01_1(0)) != 0)
            {
                return err_code;
            }

            //
            // STEP_1A_01_2
            //
            if ((err_code = sink_STEP_1A_01_2(0, 0)) != 0)
            {
                return err_code;
            }

            // STEP_1A_01_3
            if ((err_code = sink_STEP_1A_01_3(0)) != 0)
            {
                return err_code;
            }

            if ((err_code = sink_STEP_1A_13T1_1()) != 0)  //For send AKE_send_cert with Length rule violation
            {
                return err_code;
            }

            return 0;
        }


        /// <summary>
        ///     1A-13: Authentication.
        ///     1A-13-T2: Receives message with Non-zero message size for AKE_Send_Cert message and irregular Application message stream.
        ///         (Type-AKEcert-AppX-App(1))
        /// 
        ///     * Mandatory for Revision 2.2 (=2.1 emended), not for HDCP 1.4, 2.0
        ///     		
        /// 	* Check the message size of AKE_Send_Cert message.
        ///         If the transmitter receives an unexpected message, or a message with an unexpected message size, 
        ///         the transmitter shall fail authentication and the process repeats beginning 
        ///         with another AKE_Init message as described in Error Transition.
        /// 	
        ///     * 3.3.19 Content Protection Authentication and Key Exchange    
        ///     
        ///     * Allowed variable. Authentication arbitrary message size check.
        ///         :Type-AKEcert-AppX-App(1)
        ///         
        ///     * Send Large size of (0xFFF9) message. 
        /// </summary>
        public UInt32 sink_1A_13T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0) sink_init(excel_file_name, otp_num, 0);

            // Set on every call before the steps begin, so later steps see it for this run.
            lv_not_send_L_8051 = 1;
            // HDCP RX may occur ERROR REAUTHENTICATE due to not getting any CP/status interrupt 
            // from 8051firmware.(auth succeed 1[hdcp_st == 3] and interrupt is not occured)

            UInt32 err_code = 0;

            //
            // STEP_1A_01_1
            //
            if ((err_code = sink_STEP_1A_01_1(0)) != 0)
            {
                return err_code;
            }

            //
            // STEP_1A_01_2
            //
            if ((err_code = sink_STEP_1A_01_2(0, 0)) != 0)
            {
                return err_code;
            }

            // STEP_1A_01_3
            if ((err_code = sink_STEP_1A_01_3(0)) != 0)
            {
                return err_code;
            }

            if ((err_code = sink_STEP_1A_13T2_3()) != 0)  //For send AKE_send_cert with Length rule violation
            {
                return err_code;
            }
            return 0;
        }



        /// <summary>
        /// Same with sink_1A_13T2,
        /// Only send API_RxBCAPS = 0x32 before 1A-01
        /// </summary>
        public UInt32 sink_1A_13T21(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // Both flags are set only when init runs here. The nested sink_1A_13T2 call sets
                // lv_not_send_L_8051 again anyway.
                lv_not_send_L_8051 = 1;
                lv_send_L = 1; // test 0x32 setting
            }
            UInt32 err_code = 0;

            if ((err_code = sink_1A_13T2(excel_file_name, otp_num, 0)) != 0)
            {
                return err_code;
            }
            return 0;
        }


        public UInt32 sink_STEP_1A_01_1(int sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            //
            // (Case of HDCP_ST.RDY = ‘0’) Connected the TE port, and wait ready indicator is ‘1’.
            //
            hdmi_connected(sink, 0);
            //
            // start sub call.
            //
            if (sub_call != 0)
            {
                UInt32 err_code = 0;
                err_code = sink_STEP_1A_01_2();
                if (err_code != 0) return err_code;
            }
            return 0;
        }


        /// <summary>
        /// Defaults chain to step 3. skip_rx_msg_header 1 assumes the AKE_Init header was already
        /// read by the caller.
        /// </summary>
        public UInt32 sink_STEP_1A_01_2(int sub_call = 1, int skip_rx_msg_header = 0)	// skip_rx_msg_header is used on sink_1A_08
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.AKE_Init };
            UInt32 rcv_msg_id = 0;
            UInt32 err = 0;
            if (skip_rx_msg_header == 0)
            {
                // rx_msg_header less time__ Only SFF Msg_ID Check
                err = rx_msg_header(exp_msg_id, ref  rcv_msg_id, sink, g_AKE_init_receive_time, 1, 1, 0);
                // Only the header ID is checked here. The body, including RxCaps, is read by
                // AKE_Init just after.
                if ((err != 0) || (rcv_msg_id != msg_id[2]))
                {
                    print_result(String.Format("Error: DUT does not transmit AKE_Init within 10 seconds (Ref-1A-3)\r\n"));
                    return Error_sink_test;
                }
                //
                // Check- RxCaps,  
                // 
                if ((err = AKE_Init("rx", sink, g_AKE_init_receive_time)) != 0)
                {
                    return err;
                }
            }
            else
            {
                //
                // Check- RxCaps,
                // 
                if ((err = AKE_Init("rx", sink, g_AKE_init_receive_time)) != 0)
                {
                    return err;
                }
            }


            //
            // Check- HDCP disable,  
            // 
            if ((err = check_hdcp_disable("", sink, 30)) != 0)
            {
                return err;
            }
            //
            // next sub call.
            //
            if (sub_call != 0)
            {
                if ((err = sink_STEP_1A_01_3()) != 0)
                {
                    return err;
                }
            }
            return 0;
        }



        public UInt32 sink_STEP_1A_01_3(int sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            UInt32 err = 0;
            if ((err = AKE_Send_Cert("tx", sink, 0)) != 0)
            {
                return Error_sink_test;
            }

            // The list order is different from sink_STEP_1A_02_1, but both accept the same two
            // IDs.
            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.AKE_No_Stored_km, hdcp2xTE_core.msg_indx.AKE_Stored_km };
            UInt32 rcv_msg_id = 0;

            if ((err = rx_msg_header(exp_msg_id, ref rcv_msg_id, sink, g_AKE_Stored_km_receive_time, 1, 1, 0)) != 0)
            {
                return err;
            }

            if (rcv_msg_id == msg_id[4])
            {
                if (AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time) != 0)
                {
                    return Error_sink_test;
                }

                //
                // Note>> Send H' and Pairing_Info if Km,KSV are not updated
                // 
                if (lv_cur_RxID != lv_pre_RxID)
                {
                    if ((err = AKE_Send_H_prime("tx", sink, 0)) != 0)
                    {
                        return err;
                    }

                    if ((err = AKE_Send_Pairing_Info("tx", sink, 0)) != 0)
                    {
                        return err;
                    }

                    // Without g_TE_ALLOW_NOT_StoredKm, the first pairing ends here. The link is
                    // reconnected so the source has to come back with AKE_Stored_km, and the outer
                    // chain does not go on to step 4. With the flag set, the method falls through
                    // to LC_Init.
                    if (g_TE_ALLOW_NOT_StoredKm == 0)
                    {
                        if (sub_call != 0)
                        {
                            hdmi_disconnected(sink);
                            // Recursion: step 1 runs steps 2 and 3 again. A source that keeps
                            // sending AKE_No_Stored_km while the ID changes keeps the recursion
                            // going.
                            if ((err = sink_STEP_1A_01_1()) != 0)
                            {
                                return err;
                            }
                        }
                        return 0;
                    }
                }
                else
                {
                    print_result(String.Format("Error(Ref-1A-4): Fail Subsequent test iterations has to be done with AKE_Stored_km\r\n"));
                    return Error_sink_test;
                }

            }
            else if (rcv_msg_id == msg_id[5])
            {
                if ((err = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0)
                {
                    return err;
                }

                //
                // Note>> Send H'
                // 
                if ((err = AKE_Send_H_prime("tx", sink, 0)) != 0)
                {
                    return err;
                }

            }
            else
            {
                print_result(String.Format("Error: Unexpected Message received(MSG_ID:{0}), expected msg(AKE_No_Stored_km or AKE_Stored_km)\r\n", rcv_msg_id));
                return Error_sink_test;
            }

            //
            // next sub call.
            //
            if (sub_call != 0)
            {
                if ((err = sink_STEP_1A_01_4()) != 0)
                {
                    return err;
                }
            }
            return 0;
        }



        public UInt32 sink_STEP_1A_01_4(int sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            UInt32 err = 0;

            //
            // Rx Ref-1A-5
            //
            if (LC_Init("rx", sink, g_LC_Init_receive_time) != 0)
            {
                print_result(String.Format("Error: DUT does not send LC_Init within 10 seconds (Ref-1A-5)\r\n"));
                return Error_sink_test;
            }

            // L' is sent only after LC_Init has been received, so locality checking keeps the
            // protocol order.
            if ((err = LC_Send_L_prime("tx", sink, 0)) != 0)
            {
                return err;
            }


            //
            // next sub call.
            //
            if (sub_call != 0)
            {
                if ((err = sink_STEP_1A_01_5()) != 0)
                {
                    return err;
                }
            }
            return 0;
        }



        public UInt32 sink_STEP_1A_01_5(int sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.SKE_Send_Eks };
            UInt32 rcv_msg_id = 0;
            UInt32 err = 0;
            err = rx_msg_header(exp_msg_id, ref rcv_msg_id, sink, g_SKE_Send_Eks_receive_time, 1, 1, 0);
            if ((err != 0) || (rcv_msg_id != msg_id[11]))
            {
                print_result(String.Format("Error: DUT does not send SKE_Eks within 10 seconds (Ref-1A-6)\r\n"));
                return Error_sink_test;
            }
            // The header was already checked above. This reads and handles the Eks body.
            if ((err = SKE_Send_Eks("rx", sink, g_SKE_Send_Eks_receive_time)) != 0)	// note ::: use SKE_Send_Eks function.
            {
                return err;
            }


            //
            // next sub call.
            //
            if (sub_call != 0)
            {
                if ((err = sink_STEP_1A_01_6()) != 0)
                {
                    return err;
                }
            }
            return 0;
        }




        public UInt32 sink_STEP_1A_01_6(int sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            //
            // start to wait decrypt ready if not repeater.
            //
            start_time = get_time_ms(sink, REAL_TIME_ADDR);
            HDCP_EN("tx", sink, 0);

            // Only a non-repeater waits for decryption to start. For a repeater this returns 0
            // right after HDCP_EN.
            if (lv_REPEATER == 0)
            {
                UInt32 err = 0;
                if ((err = check_hdcp_enable(sink, 200, (int)g_time_out)) != 0)
                {
                    return err;
                }
            }
            //
            // next sub call skip..
            //
            return 0;
        }

        public UInt32 sink_STEP_1A_02_1()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            UInt32 err = 0;

            // Encryption must still be off (30 ms check) before the key message is read.
            if ((err = check_hdcp_disable("", sink, 30)) != 0)
            {
                return err;
            }

            ArrayList exp_msg_id = new ArrayList { hdcp2xTE_core.msg_indx.AKE_No_Stored_km, hdcp2xTE_core.msg_indx.AKE_Stored_km };
            UInt32 rcv_msg_id = 0;

            //
            // Check AKE_No_Stored_km.
            //
            if ((err = rx_msg_header(exp_msg_id, ref rcv_msg_id, sink, g_AKE_Stored_km_receive_time, 1, 1, 0)) != 0)
            {
                print_result(String.Format("Error: DUT does not transmit AKE_No_Stored_km within 10 seconds (Ref-1A-3)\r\n"));
                return err;
            }

            if (rcv_msg_id == msg_id[4])
            {
                if ((err = AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0)
                {
                    return err;
                }
                return 0;
            }
            else if (rcv_msg_id == msg_id[5])
            {
                // Its body is read and ignored just to drain the message. The test fails anyway,
                // because a new receiver ID needs AKE_No_Stored_km.
                AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time);
                print_result(String.Format("Error: DUT has to send AKE_No_Stored_km (ref-1A-3)\r\n"));
                return Error_sink_test;
            }
            else
            {
                print_result(String.Format("Error: Unexpected Message received(MSG_ID:{0}), expected msg(AKE_No_Stored_km or AKE_Stored_km)\r\n", rcv_msg_id));
                return Error_sink_test;
            }

        }

        public UInt32 sink_STEP_1A_08_1()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            return sink_irregular_reauth_check();
        }



        public UInt32 sink_STEP_1A_09_1()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));
            // Set Certrx Message Invalid.
            UInt32 csrx_byte_data;
            // One byte of the certificate's signature is inverted so the source gets a certificate
            // that cannot be verified.
            csrx_byte_data = FXintf.AHBReadByte(sink.ahb_sel, Certrx_KPUBdcp_sign_addr);
            FXintf.AHBWriteByte(sink.ahb_sel, Certrx_KPUBdcp_sign_addr, ~csrx_byte_data);

            if (AKE_Send_Cert("tx", sink, 0) != 0)
            {
                return Error_sink_test;
            }
            // The original byte is put back right after sending, so later runs get a valid
            // certificate. If the send fails, the function returns above and the byte stays
            // inverted.
            FXintf.AHBWrite(sink.ahb_sel, Certrx_KPUBdcp_sign_addr, csrx_byte_data);

            // A source that rejects the certificate must start over with AKE_Init.
            return sink_irregular_reauth_check();
        }

    }
}
