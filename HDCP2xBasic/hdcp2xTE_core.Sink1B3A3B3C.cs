/*
 * Runs sink-side HDCP 2.x test steps and test-case entry points that drive a device under test
 * through the shared fields of the hdcp2xTE_core partial class. When init_call is nonzero, each
 * 3A, 3B and 3C entry method runs sink_init, then sets lv_ flags and repeater depth and device
 * counts from g_TE_ settings. It then hands off, with init_call 0, to a 1A or 1B routine,
 * run_sink_core, or a step method. The STEP methods send RepeaterAuth_Send_ReceiverID_List
 * messages, read what the device sends back or poll its encryption state, and most end in
 * sink_irregular_reauth_check. Results are uint codes where 0 means pass, and the first nonzero
 * code is returned at once.
 */
using System;
using System.Collections;
using System.Reflection;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
        /// <summary>
        /// With send_IDlist nonzero, sends a receiver ID list and requires the device to answer
        /// with AKE_Init rather than RepeaterAuth_Send_Ack. With 0, it instead polls the encryption
        /// state around a timed window. Both paths end in the same reauthentication check under
        /// reference "Ref-1A-1".
        /// </summary>
        public uint sink_STEP_1B_02_1(uint send_IDlist = 0)
        {
            // Format index 1 is the empty string padded left-aligned to four characters, so the
            // log line is four spaces then the method name, e.g. "    sink_STEP_1B_02_1" followed
            // by CR LF; every method here opens with this same line.
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            // Both message kinds are accepted by rx_msg_header so that a RepeaterAuth_Send_Ack can
            // be told apart from any other reply and reported with its own message.
            ArrayList msg_indexlist = new ArrayList() { msg_indx.AKE_Init, msg_indx.RepeaterAuth_Send_Ack };

            UInt32 rcv_msg_id = 0;
            UInt32 err = 0;
            if (send_IDlist != 0)
            {
                // g_V_timeout_02T2 is passed as the send call's third argument; a nonzero code
                // from the send is returned unchanged, without printing a result.
                if ((err = RepeaterAuth_Send_ReceiverID_List("tx", sink, g_V_timeout_02T2)) != 0)
                {
                    return err;
                }
                err = rx_msg_header(msg_indexlist, ref rcv_msg_id, sink, g_AKE_init_receive_time);

                // The Ack test comes before the err test, so a received Ack is reported as such
                // even if rx_msg_header also returned an error.
                if (rcv_msg_id == msg_id[((int)msg_indx.RepeaterAuth_Send_Ack)])
                {
                    print_result(string.Format("Error(Ref-1A-1): DUT has to send AKE_Init, but sending RepeaterAuth_Send_Ack\r\n"));
                    return Error_sink_test;
                }
                else if (err != 0 || rcv_msg_id != msg_id[((int)msg_indx.AKE_Init)])
                {
                    print_result(string.Format("Error(Ref-1A-1): DUT has to send AKE_Init\r\n"));
                    return Error_sink_test;
                }
            }
            else
            {
                // SR is the single bit at position SR_HDCP_ENCRYPT_EN of the register at
                // sink.regbase + S_RADDR, so it is 0 or 1; for example a bit position of 3 and a
                // register value of 0x08 give SR = 1. It is read once, before the loop, and not
                // re-read inside it.
                UInt32 SR = ((FXintf.wregRead(sink.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 1);
                double T = get_time_ms(sink, REAL_TIME_ADDR);
                // Polls for 2700 ms as measured by get_time_ms on REAL_TIME_ADDR; inside this
                // window a check_hdcp_disable result of 0 fails the step, but only when SR was 1
                // at the start.
                while (get_time_ms(sink, REAL_TIME_ADDR) - T < 2700)
                {
                    // lv_notprinterror is 1 only for the duration of the check_hdcp_disable call
                    // and is cleared on both the failing return and the normal pass, so it never
                    // stays at 1 after the loop.
                    lv_notprinterror = 1;
                    if (SR == 1 && check_hdcp_disable("", sink) == 0)
                    {
                        print_result("Error(sink_STEP_1B_02_1): DUT must disable HDCP encryption, if enabled, after expiration of the three second timer\r\n");
                        lv_notprinterror = 0;
                        return Error_sink_test;
                    }
                    lv_notprinterror = 0;
                }
                // After the window, check_hdcp_disable is called again with 1300 as its third
                // argument and any nonzero result fails, so when SR was 1 the check must return
                // nonzero during the window and 0 here.
                if ((err = check_hdcp_disable("", sink, 1300)) != 0)
                {
                    print_result("Error(sink_STEP_1B_02_1): DUT didn't disable HDCP encryption, if enabled, after expiration of the three second timer\r\n");
                    return Error_sink_test;
                }
            }
            // Both branches finish with the same check, and its result, 0 for a pass, becomes the
            // step's result.
            return (sink_irregular_reauth_check(g_AKE_init_receive_time, "Ref-1A-1"));
        }

        /// <summary>
        /// Calls hdmi_disconnected then hdmi_connected on the sink, then runs sink_STEP_1A_01_2
        /// with hdp_ver set to both_version and sink_STEP_1B_01_1, both with TE_not_processing 1.
        /// The first nonzero code stops the sequence, and 0 is returned when both pass.
        /// </summary>
        public uint sink_STEP_1B_07_1()
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            hdmi_disconnected(sink);
            hdmi_connected(sink, 0);
            UInt32 err = 0;
            if ((err = sink_STEP_1A_01_2(hdp_ver: hdp_ver_t.both_version, TE_not_processing: 1)) != 0)
            {
                return err;
            }
            if ((err = sink_STEP_1B_01_1(TE_not_processing: 1)) != 0)
            {
                return err;
            }
            return err;
        }
        /// <summary>
        /// Sends a receiver ID list with Seq_num_V 0xFFFFFF and one device fewer than the
        /// configured count, reads RepeaterAuth_Send_Ack, then calls sink_STEP_1B_09_2 to send a
        /// second list. init_call selects the 1B settings when nonzero and the 3B settings when 0,
        /// and the same value is passed on.
        /// </summary>
        public uint sink_STEP_1B_09_1(uint init_call)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            // 0xFFFFFF is the largest value that fits in 24 bits; sink_STEP_1B_09_2 next sends 0,
            // so the two lists carry values that are consecutive modulo 2^24.
            Seq_num_V = 0xFFFFFF;
            if (init_call != 0)
            {
                // For example a configured count of 4 gives 3 devices in this list and 4 in the
                // second one.
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER - 1;
            }
            else
            {
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER - 1;
            }
            UInt32 err = 0;
            // Passes 0 as the third argument here, where sink_STEP_1B_02_1 passes
            // g_V_timeout_02T2.
            if ((err = RepeaterAuth_Send_ReceiverID_List("tx", sink, 0)) != 0)
            {
                return err;
            }
            // The Ack is read with g_RepeaterAuth_Send_Ack_receive_time as its third argument; a
            // nonzero code here skips the second list.
            if ((err = RepeaterAuth_Send_Ack("rx", sink, g_RepeaterAuth_Send_Ack_receive_time)) != 0)
            {
                return err;
            }
            return (sink_STEP_1B_09_2(init_call));
        }
        /// <summary>
        /// Sends a second receiver ID list with Seq_num_V 0 and the full configured device count,
        /// then runs the reauthentication check under reference "Ref-1A-7". It is public, so it can
        /// also be called on its own, in which case no Ack for an earlier list is read first.
        /// </summary>
        public uint sink_STEP_1B_09_2(uint init_call)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            // Seq_num_V and lv_DEVICE_COUNTER are set before the send, which takes no sequence or
            // count argument of its own.
            Seq_num_V = 0x000000;
            if (init_call != 0)
            {
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }
            else
            {
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
            }
            UInt32 err = 0;
            if ((err = RepeaterAuth_Send_ReceiverID_List("tx", sink, 0)) != 0)
            {
                return err;
            }
            return (sink_irregular_reauth_check(g_AKE_init_receive_time, "Ref-1A-7"));
        }
        /// <summary>
        /// Test 3A_01 reuses the 1A_01 routine: with init_call nonzero it first runs sink_init,
        /// then always calls sink_1A_01 with 0 as the last argument. With init_call 0 the caller
        /// must already have done that setup. The other 3A entries below follow the same shape,
        /// each mapped to a different 1A routine.
        /// </summary>
        private uint sink_3A_01(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                // Every sink_init call in these entries receives 0 as its third argument.
                sink_init(excel_file_name, otp_num, 0);
            }
            return (sink_1A_01(excel_file_name, otp_num, 0));
        }
        private uint sink_3A_02(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_02(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_03(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            // 3A_03 maps to 1A_08, not 1A_03; the 3A numbering does not follow the 1A numbering
            // (3A_04 to 1A_09, 3A_05 to 1A_11, 3A_06 to 1A_12, 3A_07 to 1A_13).
            return sink_1A_08(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_04(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_09(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_05T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // lv_Invalid_H is set after sink_init, so it holds 1 whatever sink_init did to it,
                // and only when this entry does its own setup.
                lv_Invalid_H = 1;
            }
            return sink_1A_11T1(excel_file_name, otp_num, 0);
        }
        /// <summary>
        /// The T2, T21, T3 and T31 variants of 3A_05 each call the matching 1A_11 routine and set
        /// no extra flag.
        /// </summary>
        private uint sink_3A_05T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_11T2(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_05T21(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_11T21(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_05T3(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_11T3(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_05T31(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_11T31(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_06(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_12(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_07T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // Same pattern as 3A_05T1, here with lv_Invalid_L for the 1A_13T1 routine; 3A_07T2
                // sets no flag.
                lv_Invalid_L = 1;
            }
            return sink_1A_13T1(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_07T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
            }
            return sink_1A_13T2(excel_file_name, otp_num, 0);
        }
        private uint sink_3A_07T21(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                // Two flags are raised together for the T21 case; nothing in this file sets them
                // back to 0.
                lv_send_L = 1;
                lv_not_send_L_8051 = 1;
            }
            return sink_1A_13T21(excel_file_name, otp_num, 0);
        }

        /// <summary>
        /// Test 3B_01 configures the sink as a repeater with the 3B cascade depth and device count
        /// and runs the 1B_01 routine. Every 3B entry sets these same three fields, and the entries
        /// differ only in the extra lv_ flag and the 1B routine they call.
        /// </summary>
        private uint sink_3B_01(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
            }
            // init_call: 0 is passed on because setup, when wanted, was done in the block above.
            return (sink_1B_01(excel_file_name: excel_file_name, otp_num: otp_num, init_call: 0));
        }

        private uint sink_3B_02T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
            }
            // T1 and T2 set no extra flag and differ only in the 1B routine they reach.
            return sink_1B_02T1(excel_file_name, otp_num, init_call: 0);
        }
        private uint sink_3B_02T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
            }
            return sink_1B_02T2(excel_file_name, otp_num, init_call: 0);
        }

        private uint sink_3B_03(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                // lv_Invalid_V is the one extra setting for this case, applied before sink_1B_03
                // runs.
                lv_Invalid_V = 1;
            }
            return sink_1B_03(excel_file_name, otp_num, init_call: 0);
        }
        private uint sink_3B_04(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                // Only the device-count limit flag is set here; lv_MAX_CASCADE_EXCEEDED is not
                // assigned in this entry.
                lv_MAX_DEVS_EXCEEDED = 1;
            }
            return sink_1B_04(excel_file_name, otp_num, init_call: 0);
        }
        private uint sink_3B_05(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                // Only the cascade limit flag is set here; lv_MAX_DEVS_EXCEEDED is not assigned in
                // this entry.
                lv_MAX_CASCADE_EXCEEDED = 1;
            }
            return sink_1B_05(excel_file_name, otp_num, init_call: 0);
        }
        private uint sink_3B_06(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
            }
            // 3B_06 maps to the 1B_09 routine, with its third argument passed positionally as 0.
            return sink_1B_09(excel_file_name, otp_num, 0);
        }
        private uint sink_3B_07T0(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                // 3B_07T0 sets lv_Invalid_M, while T1 and T2 below set lv_not_send_M_8051 instead;
                // the three then run 1B_10T0, 1B_10T1 and 1B_10T2.
                lv_Invalid_M = 1;
            }
            return sink_1B_10T0(excel_file_name, otp_num, init_call: 0);
        }
        private uint sink_3B_07T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                lv_not_send_M_8051 = 1;
            }
            return sink_1B_10T1(excel_file_name, otp_num, 0);
        }
        private uint sink_3B_07T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                lv_not_send_M_8051 = 1;
            }
            return sink_1B_10T2(excel_file_name, otp_num, 0);
        }
        /// <summary>
        /// Test 3C_11 runs the whole flow through run_sink_core as a repeater with the 3C11 depth
        /// and count, with both limit-exceeded flags and both presence flags cleared.
        /// </summary>
        private uint sink_3C_11(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C11_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C11_DEVICE_COUNTER;
                // Clearing all four here means this case does not depend on what an earlier case
                // left in these shared fields; the 3B entries only ever set the limit flags to 1.
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            return run_sink_core(init_call: 0);
        }
        /// <summary>
        /// Tests 3C_12 to 3C_15 share one setup with the 3C12 depth and count and all four flags
        /// cleared. Each runs one 1A routine and, on success, finishes with sink_3C_12_1; they
        /// differ only in that routine and its extra argument.
        /// </summary>
        private uint sink_3C_12(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            UInt32 err = 0;
            // repeater_init: 0 is passed along with init_call: 0; a nonzero result returns at once
            // and skips sink_3C_12_1.
            if ((err = sink_1A_03(excel_file_name, otp_num, init_call: 0, repeater_init: 0)) != 0)
            {
                return (err);
            }
            return sink_3C_12_1();
        }
        private uint sink_3C_13(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            UInt32 err = 0;
            if ((err = sink_1A_04(excel_file_name, otp_num, init_call: 0, repeater_init: 0)) != 0)
            {
                return (err);
            }
            return sink_3C_12_1();
        }
        private uint sink_3C_14(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            UInt32 err = 0;
            // sink_1A_05 takes last_step_cipher: 0 here instead of repeater_init.
            if ((err = sink_1A_05(excel_file_name, otp_num, init_call: 0, last_step_cipher: 0)) != 0)
            {
                return (err);
            }
            return sink_3C_12_1();
        }
        private uint sink_3C_15(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            UInt32 err = 0;
            if ((err = sink_1A_06(excel_file_name, otp_num, init_call: 0)) != 0)
            {
                return (err);
            }
            return sink_3C_12_1();
        }
        /// <summary>
        /// Runs the 1B_02T1 routine as a repeater with the 3C12 settings and passes send_IDlist on
        /// unchanged. The limit and presence flags are not assigned here. sink_3C_16T2 reaches this
        /// method with send_IDlist 1.
        /// </summary>
        private uint sink_3C_16T1(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
            }
            return sink_1B_02T1(excel_file_name, otp_num, init_call: 0, send_IDlist: send_IDlist);
        }
        private uint sink_3C_16T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
            }
            // Setup is done here, so init_call: 0 keeps sink_3C_16T1 from running sink_init again;
            // send_IDlist: 1 is the only difference between the two tests.
            return sink_3C_16T1(excel_file_name, otp_num, init_call: 0, send_IDlist: 1);
        }
        /// <summary>
        /// Does no setup of its own and reads neither init_call nor send_IDlist; sink_1B_03 is
        /// called with send_IDlist 1 and its own default for init_call.
        /// </summary>
        private uint sink_3C_17(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            return sink_1B_03(excel_file_name, otp_num, send_IDlist: 1);
        }
        /// <summary>
        /// 3C_18 and 3C_19 differ only in which g_TE_ global supplies each field: 3C_18 takes the
        /// 3C18 device count with the 3C12 depth, and 3C_19 takes the 3C19 depth with the 3C12
        /// count. Both run sink_STEP_1A_01_1 with TE_not_processing 1, then call
        /// Send_RepeaterAuth_Send_ReceiverID_List_reauth_check with 1; send_IDlist is not read.
        /// </summary>
        private uint sink_3C_18(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C18_DEVICE_COUNTER;
            }
            UInt32 err = 0;
            if ((err = sink_STEP_1A_01_1(TE_not_processing: 1)) != 0)
            {
                return (err);
            }
            if ((err = Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(1)) != 0)
            {
                return (err);
            }
            // err is 0 at this point, so the step passes only when both calls returned 0.
            return err;
        }
        private uint sink_3C_19(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C19_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
            }
            UInt32 err = 0;
            if ((err = sink_STEP_1A_01_1(TE_not_processing: 1)) != 0)
            {
                return (err);
            }
            if ((err = Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(1)) != 0)
            {
                return (err);
            }
            return err;
        }
        /// <summary>
        /// Test 3C_20 uses the 1B depth and count with lv_MAX_DEVS_EXCEEDED set to 1 and calls
        /// sink_1B_04 with send_IDlist 1. 3C_21 below does the same with lv_MAX_CASCADE_EXCEEDED
        /// and sink_1B_05. Neither assigns the other limit flag or the presence flags.
        /// </summary>
        private uint sink_3C_20(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 1;
            }
            return sink_1B_04(excel_file_name, otp_num, init_call: 0, send_IDlist: 1);
        }
        private uint sink_3C_21(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_MAX_CASCADE_EXCEEDED = 1;
            }
            return sink_1B_05(excel_file_name, otp_num, init_call: 0, send_IDlist: 1);
        }
        /// <summary>
        /// Same setup as 3C_11 except for the 3C12 depth and count and lv_PRESENT_HDCP2_0 set to 1;
        /// 3C_24 below sets lv_PRESENT_HDCP1_X instead. Each then runs run_sink_core.
        /// </summary>
        private uint sink_3C_23(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 1;
                lv_PRESENT_HDCP1_X = 0;
            }
            return run_sink_core(init_call: 0);
        }
        private uint sink_3C_24(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 1;
            }
            return run_sink_core(init_call: 0);
        }
        /// <summary>
        /// Test 3C_25 runs run_sink_core with the 3C12 settings while
        /// not_check_RepeaterAuth_Stream_Manage_rcv is 1. invalidM chooses one extra flag: 1 sets
        /// lv_Invalid_M, 2 sets lv_not_send_M_8051, and any other value sets none.
        /// </summary>
        private uint sink_3C_25(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint invalidM = 0)
        {
            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", MethodBase.GetCurrentMethod().Name, ""));

            UInt32 err;
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3C12_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3C12_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 0;
                lv_MAX_CASCADE_EXCEEDED = 0;
                lv_PRESENT_HDCP2_0 = 0;
                lv_PRESENT_HDCP1_X = 0;
            }
            // The invalidM flags are applied even when init_call is 0, unlike the flags in the
            // other entries, which are set only inside the setup block.
            if (invalidM == 1)
            {
                lv_Invalid_M = 1;
            }
            if (invalidM == 2)
            {
                lv_not_send_M_8051 = 1;
            }
            // The flag is 1 only while run_sink_core runs and is reset to 0 on both the failing
            // and the passing return; the method returns 0 only when run_sink_core did.
            not_check_RepeaterAuth_Stream_Manage_rcv = 1;
            if ((err = run_sink_core(init_call: 0)) != 0)
            {
                not_check_RepeaterAuth_Stream_Manage_rcv = 0;
                return err;
            }
            not_check_RepeaterAuth_Stream_Manage_rcv = 0;
            return 0;
        }
    }
}
