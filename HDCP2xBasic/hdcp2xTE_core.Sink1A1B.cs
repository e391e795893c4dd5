/*
 * Runs the HDCP 2.x sink-side test steps for groups 1A and 1B. Here the device under test is the
 * transmitter, and these methods play the receiver or repeater side. Each step sends a message
 * through a tx helper, waits for the next expected message with rx_msg_header, and reads it
 * through an rx helper. A step returns 0 on pass, passes up a nonzero helper code, or returns
 * Error_sink_test. Steps chain into each other, for example 1A_12_1 into 1A_12_2 into 1A_12_3, or
 * 1B_01_1 into 1B_01_2 into 1B_01_3, so a test can also start part-way through. The 1B entry
 * points set the shared lv_ state from g_ settings before the common 1A start and the repeater
 * steps, and many steps end with sink_irregular_reauth_check.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Win32;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
        /// <summary>
        /// Sends the certificate and reads the transmitter's pairing reply. It then sends H' with
        /// lv_Invalid_H raised and ends with the reauthentication check, using a window of 2000 and
        /// tag Ref-1A-1.
        /// </summary>
        public uint sink_STEP_1A_11T1_1()
        {
            // With verbose logging on, the format pads the empty second argument to four spaces
            // before the method name, so the log line reads "    sink_STEP_1A_11T1_1" followed by
            // CRLF.
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint un_AKE_Stored_km = 0;
            uint rc = 0;

            // A nonzero code from sending the certificate is returned unchanged, and so are the
            // other helper codes in this method.
            if ((rc = AKE_Send_Cert("tx", sink, 0)) != 0) return rc;

            // A nonzero g_TE_ALLOW_NOT_StoredKm accepts either AKE_Stored_km or AKE_No_Stored_km.
            // Otherwise only AKE_Stored_km passes, and a receive error or any other message is
            // reported as Ref-1A-4.
            if (g_TE_ALLOW_NOT_StoredKm != 0)
            {
                ArrayList v1 = new ArrayList{msg_indx.AKE_Stored_km, msg_indx.AKE_No_Stored_km};
                // rx_msg_header stores the received message ID in un_AKE_Stored_km. That ID is
                // compared with msg_id entries indexed by msg_indx to choose the matching reader.
                if ((rc = rx_msg_header(v1, ref un_AKE_Stored_km, sink, g_AKE_Stored_km_receive_time, 1, 1, 0)) != 0) return rc;
                if (un_AKE_Stored_km == msg_id[(int)msg_indx.AKE_Stored_km])
                {
                    if ((rc = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0) return rc;
                }
                else if (un_AKE_Stored_km == msg_id[(int)msg_indx.AKE_No_Stored_km])
                {
                    if ((rc = AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0) return rc;
                }
                else
                {
                    // An ID that matches neither accepted message fails the step, even though the
                    // receive itself returned 0.
                    return Error_sink_test;
                }

                // Before H' is sent, check_hdcp_disable is called with 30, and a nonzero result
                // ends the step in both branches.
                if ((rc = check_hdcp_disable("", sink, 30)) != 0) return rc;
            }
            else
            {
                ArrayList v1 = new ArrayList { msg_indx.AKE_Stored_km };
                rc = rx_msg_header(v1, ref un_AKE_Stored_km, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
                if (rc != 0 || un_AKE_Stored_km != msg_id[(int)msg_indx.AKE_Stored_km])
                {
                    print_result(String.Format("Error: DUT does not send AKE_Stored_km (Ref-1A-4)\r\n"));
                    return Error_sink_test;
                }

                if ((rc = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0) return rc;

                if ((rc = check_hdcp_disable("", sink, 30)) != 0)                   return rc;
            }

            /* Step 5 */
            lv_Invalid_H = 1;
            // lv_Invalid_H is 1 during this send. After a successful send it goes back to 0, so
            // later sends run with it cleared.
            if ((rc = AKE_Send_H_prime("tx", sink, 0)) != 0) return rc;
            lv_Invalid_H = 0;

            /* Step 6 */
            return sink_irregular_reauth_check(2000, "Ref-1A-1");
        }

        /// <summary>
        ///  hdcp22_TE_1A_11_02
        /// </summary>
        public uint sink_STEP_1A_11T2_2()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint un_AKE_Stored_km = 0;
            // Works like 11T1_1, but H' is sent only when lv_send_H is nonzero, using the delay
            // g_H_timeout_11T2. After that the transmitter must restart with AKE_Init.
            uint order = 0;
            uint rc;

            /* Step 2. */
            if (AKE_Send_Cert("tx", sink, 0) != 0) return Error_sink_test;

            // The two branches differ in what they accept. With g_TE_ALLOW_NOT_StoredKm set,
            // AKE_No_Stored_km ends the test early. Without it, only AKE_Stored_km passes.
            if (g_TE_ALLOW_NOT_StoredKm != 0)
            {
                ArrayList v1 = new ArrayList { msg_indx.AKE_Stored_km, msg_indx.AKE_No_Stored_km };
                rc = rx_msg_header(v1, ref order, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
                if (rc != 0) return rc;
                if (order == msg_id[(int)msg_indx.AKE_Stored_km])
                {
                    if ((rc = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0)
                        return rc;
                }
                else
                {
                    if (order == msg_id[(int)msg_indx.AKE_No_Stored_km])
                    {
                        // With no stored km there is no stored-km path left to test, so the method
                        // logs this and returns 0 (pass) without sending H'.
                        print_log("DUT does not appear to implement persistent pairing for faster authentication\r\n");
                        return 0;
                    }

                    return Error_sink_test;
                }
            }
            else
            {
                ArrayList v1 = new ArrayList { msg_indx.AKE_Stored_km };
                // Here the return code from rx_msg_header is held in un_AKE_Stored_km. A receive
                // error and a wrong ID are both reported as Ref-1A-4.
                un_AKE_Stored_km = rx_msg_header(v1, ref order, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
                if (un_AKE_Stored_km != 0 || order != msg_id[(int)msg_indx.AKE_Stored_km])
                {
                    print_result(String.Format("Error: DUT does not send AKE_Stored_km (Ref-1A-4)\r\n"));
                    return Error_sink_test;
                }

                if ((un_AKE_Stored_km = AKE_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0) return un_AKE_Stored_km;
            }

            /* Step 5 */
            if (lv_send_H != 0)
            {
                // The third argument, g_H_timeout_11T2, is passed as this send's timing value, so
                // H' goes out late rather than at once as in 11T1_1.
                if ((rc = AKE_Send_H_prime("tx", sink, g_H_timeout_11T2)) != 0)   return rc;

                /* Step 6 */
                ArrayList v1 = new ArrayList { msg_indx.AKE_Init };
                // The transmitter must respond to the delayed H' by starting over with AKE_Init
                // within g_AKE_init_receive_time. No message, or any other message, fails with
                // Ref-1A-8.
                rc = rx_msg_header(v1, ref order, sink, g_AKE_init_receive_time, 1, 1, 0);
                if (rc != 0 || order != msg_id[(int)msg_indx.AKE_Init])
                {
                    print_result(String.Format("Error(Ref-1A-8): DUT has to send AKE_Init\r\n"));
                    return Error_sink_test;
                }

                // The AKE_Init header is cleared here, as after other accepted messages in this
                // file. The final check then runs with a window of 2000 × 5 + 200 = 10200.
                rx_msg_header_clear(sink);
            }

            /* Step 9 */
            return sink_irregular_reauth_check(2000 * 5 + 200, "Ref-1A-1");
        }

        /// <summary>
        /// Requires AKE_No_Stored_km, and any other reply fails. H' is then delayed by
        /// g_H_timeout_11T3. The final window is g_AKE_init_receive_time + 1000, so a receive time
        /// of 200 gives 1200.
        /// </summary>
        public uint sink_STEP_1A_11T3_3()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint uRC = 0;
            if ((uRC = AKE_Send_Cert("tx", sink, 0)) != 0) return uRC;
            ArrayList v1 = new ArrayList { msg_indx.AKE_No_Stored_km };
            uint order = 0;
            if ((uRC = rx_msg_header(v1, ref order, sink, g_AKE_Stored_km_receive_time, 1, 1, 0)) != 0 || order != msg_id[(int)msg_indx.AKE_No_Stored_km])
            {
                print_result(String.Format("Error: DUT does not send AKE_Stored_km (Ref-1A-4)\r\n"));
                return Error_sink_test;
            }

            // The no-stored-km message is read with the same receive time used while waiting for
            // its header.
            if ((uRC = AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0) return uRC;

            /* Step 5 */
            if (lv_send_H != 0)
            {
                if ((uRC = AKE_Send_H_prime("tx", sink, g_H_timeout_11T3)) != 0)     return uRC;

                /* Step 6 */
                lv_pre_RxID = 0x0L;
                // The one-item list is reused to hold AKE_Init in place of AKE_No_Stored_km, and
                // lv_pre_RxID has just been cleared before this wait.
                v1[0] = msg_indx.AKE_Init;
                if ((uRC = rx_msg_header(v1, ref order, sink, g_AKE_init_receive_time, 1, 1, 0)) != 0 || order != msg_id[(int)msg_indx.AKE_Init])
                {
                    print_result(String.Format("Error(Ref-1A-8): DUT has to send AKE_Init\r\n"));
                    return Error_sink_test;
                }

                rx_msg_header_clear(sink);
            }

            /* Step 9 */
            return sink_irregular_reauth_check(g_AKE_init_receive_time + 1000, "Ref-1A-1");
        }

        /// <summary>
        /// Starts 1A_12: the certificate must be answered with AKE_No_Stored_km. The method then
        /// checks that HDCP is disabled and continues into 1A_12_2 and 1A_12_3.
        /// </summary>
        public uint sink_STEP_1A_12_1()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint rc = 0;
            // A failure to send the certificate becomes Error_sink_test instead of the helper's
            // own code.
            if (AKE_Send_Cert("tx", sink, 0) != 0) return Error_sink_test;
            ArrayList v1 = new ArrayList { msg_indx.AKE_No_Stored_km };
            uint order = 0;
            rc = rx_msg_header(v1, ref order, sink, g_AKE_Stored_km_receive_time, 1, 1, 0);
            if (rc != 0 || order != msg_id[(int)msg_indx.AKE_No_Stored_km])
            {
                print_result(String.Format("Error: DUT does not send AKE_No_Stored_km (Ref-1A-3)\r\n"));
                return Error_sink_test;
            }

            if ((rc = AKE_No_Stored_km("rx", sink, g_AKE_Stored_km_receive_time)) != 0)
                return rc;

            if ((rc = check_hdcp_disable("", sink, 30)) != 0)
                return rc;

            // 1A_12_2 sends H' with no delay and then runs 1A_12_3. Each of these can also be
            // called on its own.
            return sink_STEP_1A_12_2();
        }
        public uint sink_STEP_1A_12_2()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint un_AKE_Stored_km;
            if ((un_AKE_Stored_km = AKE_Send_H_prime("tx", sink, 0)) != 0)
                return un_AKE_Stored_km;
            return sink_STEP_1A_12_3();
        }

        public uint sink_STEP_1A_12_3()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            // The window is the AKE_Init receive time plus 200, so a receive time of 100 gives a
            // check window of 300.
            return sink_irregular_reauth_check(g_AKE_init_receive_time + 200, "Ref-1A-1");
        }

        /// <summary>
        /// Runs the locality check for 13T1. It receives LC_Init, clears its header, answers at
        /// once with L', and then loops in 13T1_2 until AKE_Init arrives.
        /// </summary>
        public uint sink_STEP_1A_13T1_1()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint uRC = 0;

            // Any nonzero code from LC_Init is turned into Error_sink_test.
            if ((LC_Init("rx", sink, g_LC_Init_receive_time)) != 0) return Error_sink_test;
            rx_msg_header_clear(sink);

            if ((uRC = LC_Send_L_prime("tx", sink, 0)) != 0) return uRC;
            return sink_STEP_1A_13T1_2();
        }

        public uint sink_STEP_1A_13T1_2()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            // count is the number of repeated LC_Init messages seen before AKE_Init.
            int count = 0;
            ArrayList v1 = new ArrayList();
            uint order = 0;
            uint rc;
            do
            {
                // With an empty list, the code below classifies the received ID itself. AKE_Init
                // ends the loop, LC_Init counts a retry, and anything else fails. Each wait is
                // 2000.
                if ((rc = rx_msg_header(v1, ref order, sink, 2000, 1, 1, 0)) != 0)
                {
                    return rc;
                }
                else
                {
                    if (order == msg_id[(int)msg_indx.AKE_Init])
                    {
                        if (g_verbose != 0) print_log(String.Format("{1,-4}Locality check re-trial number is {0}.\r\n", count, ""));
                        break;
                    }
                    else if (order == msg_id[(int)msg_indx.LC_Init])
                    {
                        rx_msg_header_clear(sink);
                        count++;
                        // count is incremented before this test. So the 1024th repeated LC_Init
                        // fails, while 1023 retries followed by AKE_Init still pass.
                        if (count >= 1024)
                        {
                            print_result(String.Format("Error: MAX locality check re-trial count is 1024\r\n"));
                            return Error_sink_test; // test error
                        }
                    }
                    else
                    {
                        print_result(String.Format("Error: Allowed message is only AKE_Init or LC_Init, but received (MSG_ID:{0})\r\n", order));
                        return Error_sink_test; // test error
                    }
                }
            } while (true);

            // This point is reached only through the break on AKE_Init. The transmitter has then
            // given up locality and restarted authentication.
            return sink_irregular_reauth_check(2000, "Ref-1A-1");
        }
        /// <summary>
        /// Receives LC_Init for 13T2 without sending L'. The loop in 13T2_4 decides whether L' is
        /// sent and when.
        /// </summary>
        public uint sink_STEP_1A_13T2_3()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if ((LC_Init("rx", sink, g_LC_Init_receive_time)) != 0) return Error_sink_test;
            rx_msg_header_clear(sink);
            return sink_STEP_1A_13T2_4();
        }

        public uint sink_STEP_1A_13T2_4()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            int count = 0;
            ArrayList v1 = new ArrayList();
            uint order = 0;
            uint rc;
            do
            {
                // A nonzero lv_send_L makes every pass answer with a delayed L' before waiting.
                // Otherwise the loop only waits and counts retries, like 13T1_2.
                if (lv_send_L != 0)
                {
                    /* Delay L' sending time */
                    lv_LC_Send_L_prime_r8051 = 0;
                    // L' is sent with delay g_L_timeout_13T2 while lv_LC_Send_L_prime_r8051 is
                    // held at 0, and the flag is set back to 1 after the call. The send's return
                    // value is not checked, so the wait below always follows.
                    LC_Send_L_prime("tx", sink, g_L_timeout_13T2);
                    lv_LC_Send_L_prime_r8051 = 1;

                    // The wait after a delayed L' is 2020, which is 20 longer than the 2000 used
                    // in the branch that sends nothing.
                    if ((rc = rx_msg_header(v1, ref order, sink, 2020, 1, 1, 0)) != 0) return rc;
                    if (order == msg_id[(int)msg_indx.AKE_Init])
                    {
                        if (g_verbose != 0) print_log(String.Format("{1,-4}Locality check re-trial number is {0}.\r\n", count, ""));
                        break;
                    }
                    else if (order == msg_id[(int)msg_indx.LC_Init])
                    {
                        rx_msg_header_clear(sink);
                        count++;
                        if (count >= 1024)
                        {
                            print_result(String.Format("Error: MAX locality check re-trial count is 1024\r\n"));
                            return Error_sink_test;
                        }
                    }
                    else
                    {
                        print_result(String.Format("Error: Allowed message is only AKE_Init or LC_Init, but received (MSG_ID:{0})\r\n", order));
                        return Error_sink_test; // test error
                    }
                }
                else
                {
                    // No L' is sent in this branch, and the same retry limit of 1024 applies.
                    if ((rc = rx_msg_header(v1, ref order, sink, 2000, 1, 1, 0)) != 0) return rc;
                    if (order == msg_id[(int)msg_indx.AKE_Init])
                    {
                        if (g_verbose != 0) print_log(String.Format("{1,-4}Locality check re-trial number is {0}.\r\n", count, ""));
                        break;
                    }
                    else if (order == msg_id[(int)msg_indx.LC_Init])
                    {
                        rx_msg_header_clear(sink);
                        count++;
                        if (count >= 1024)
                        {
                            print_result(String.Format("Error: MAX locality check re-trial count is 1024\r\n"));
                            return Error_sink_test;
                        }
                    }
                    else
                    {
                        print_result(String.Format("Error: Allowed message is only AKE_Init or LC_Init, but received (MSG_ID:{0})\r\n", order));
                        return Error_sink_test; // test error
                    }
                }
            } while (true);
            return sink_irregular_reauth_check(2000, "Ref-1A-1");
        }

        /// <summary>
        /// Runs 1B_01. A nonzero init_call loads the test setup and configures a repeater with the
        /// 1B cascade depth and device count. The 1A start then runs, followed by the full repeater
        /// sequence.
        /// </summary>
        public uint sink_1B_01(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                // With init_call 0 this setup is skipped, and the lv_ values left by the caller
                // are used. Chained tests such as 1B_08 and 1B_09 rely on this.
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }

            uint rc;
            // The argument 1 is passed to the 1A start shared by every 1B test in this file.
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            if ((rc = sink_STEP_1B_01_1(1)) != 0) return rc;

            return 0;
        }
        /// <summary>
        /// Runs the 1A start and then sink_STEP_1B_02_1 with send_IDlist, which defaults to 0 here
        /// and to 1 in 1B_02T2.
        /// </summary>
        public uint sink_1B_02T1(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }

            uint rc;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            if ((rc = sink_STEP_1B_02_1(send_IDlist)) != 0) return rc;

            return 0;
        }

        public uint sink_1B_02T2(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint send_IDlist = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }
            uint rc;
            // Setup has already been done above, so T1 is called with init_call 0 to avoid running
            // it again. The only difference from T1 is the send_IDlist default.
            if ((rc = sink_1B_02T1(excel_file_name, otp_num, 0, send_IDlist)) != 0) return rc;
            return 0;
        }
        /// <summary>
        /// 1B_03, 1B_04 and 1B_05 run the same two steps. They differ only in which lv_ flag they
        /// raise before sending: lv_Invalid_V, lv_MAX_DEVS_EXCEEDED or lv_MAX_CASCADE_EXCEEDED.
        /// </summary>
        public uint sink_1B_03(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint not_reauth_check = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_Invalid_V = 1;
            }
            else
            {
                // When init_call is 0, setup is skipped but the topology comes from the 3B cascade
                // depth and device count rather than the 1B values, and the flag is still raised.
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                lv_Invalid_V = 1;
            }

            uint rc;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            // not_reauth_check is passed through to the helper that sends the ID list and runs the
            // reauthentication check.
            if ((rc = Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(not_reauth_check)) != 0) return rc;
            return 0;
        }

        public uint sink_1B_04(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint not_reauth_check = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 1;
            }
            else
            {
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                lv_MAX_DEVS_EXCEEDED = 1;
            }

            uint rc;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            if ((rc = Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(not_reauth_check)) != 0) return rc;
            return 0;
        }
        public uint sink_1B_05(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint not_reauth_check = 0)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_MAX_CASCADE_EXCEEDED = 1;
            }
            else
            {
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_3B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_3B_DEVICE_COUNTER;
                lv_MAX_CASCADE_EXCEEDED = 1;
            }

            uint rc;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            if ((rc = Send_RepeaterAuth_Send_ReceiverID_List_reauth_check(not_reauth_check)) != 0)  return rc;

            return 0;
        }

        /// <summary>
        /// Sends the ID list with lv_Seq_num_V_inc set and accepts two outcomes. An Ack leads to
        /// the reauthentication check. AKE_Init leads to a fresh 1A authentication through
        /// sink_STEP_1A_01_2(0, 1).
        /// </summary>
        public uint sink_1B_06(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint uRC;
            ArrayList v1 = new ArrayList { msg_indx.AKE_Init, msg_indx.RepeaterAuth_Send_Ack };
            uint order = 0;

            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_Seq_num_V_inc = 1;
            }

            if ((uRC = sink_STEP_1A_01_1(1)) != 0) return uRC;
            if ((uRC = RepeaterAuth_Send_ReceiverID_List("tx", sink, 0)) != 0) return uRC;

            // A receive error, or an ID other than the Ack or AKE_Init, reaches the second branch
            // and fails with Ref-1A-1.
            if ((uRC = rx_msg_header(v1, ref order, sink, 2000, 1, 1, 0)) == 0 && order == msg_id[(int)msg_indx.RepeaterAuth_Send_Ack])
            {
                rx_msg_header_clear(sink);

                if (sink_irregular_reauth_check(2000, "Ref-1A-1") != 0) return Error_sink_test;
            }
            else if (uRC != 0 || order != msg_id[(int)msg_indx.AKE_Init])
            {
                print_result(String.Format("Error(\"Ref-1A-1\"): DUT has to send AKE_Init\r\n"));
                return Error_sink_test;
            }
            else
            {
                if ((uRC = sink_STEP_1A_01_2(0, 1)) != 0) return uRC;
            }

            return 0;
        }

        /// <summary>
        /// 1B_07 calls sink_STEP_1B_01_1 with sub_call 2, so it stops right after sending the ID
        /// list without waiting for the Ack. Then sink_STEP_1B_07_1 runs.
        /// </summary>
        public uint sink_1B_07(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }

            uint rc;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            if ((rc = sink_STEP_1B_01_1(2)) != 0) return rc;
            if ((rc = sink_STEP_1B_07_1()) != 0) return rc;
            return 0;
        }
        public uint sink_1B_08(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }

            uint rc = 0;
            // 1B_01 is called with init_call 0, so the setup above is kept.
            if ((rc = sink_1B_01(excel_file_name, otp_num, 0)) != 0) return rc;
            // After a full 1B_01 pass, a reauthentication request is sent. Authentication is then
            // expected to run again through sink_STEP_1A_01_2(1, 1) and the full repeater
            // sequence.
            if ((rc = send_REAUTH_REQ()) != 0) return rc;
            if ((rc = sink_STEP_1A_01_2(1, 1)) != 0) return rc;
            if ((rc = sink_STEP_1B_01_1(1)) != 0) return rc;
            return rc;
        }
        public uint sink_1B_09(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
            }

            uint rc;
            if ((rc = sink_1B_01(excel_file_name, otp_num, 0)) != 0) return rc;

            // init_call is forwarded as the step's argument, so the step also knows whether this
            // method did the setup.
            return sink_STEP_1B_09_1(init_call);
        }

        /// <summary>
        /// Runs the 1A start and stops the repeater sequence after the Ack. It then handles
        /// Stream_Manage with lv_Invalid_M, and M_prime_sending_time controls Stream_Ready.
        /// Afterwards another Stream_Manage is expected.
        /// </summary>
        public uint sink_1B_10T0(string excel_file_name, uint otp_num = 0, uint init_call = 1, uint M_prime_sending_time = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_Invalid_M = 1;
            }

            uint rc = 0;
            if ((rc = sink_STEP_1A_01_1(1)) != 0) return rc;
            // sub_call 0 makes the step return 0 right after the Ack is read, without handling
            // Stream_Manage.
            if ((rc = sink_STEP_1B_01_1(0)) != 0) return rc;
            if ((rc = sink_STEP_1B_01_2(0, lv_Invalid_M, M_prime_sending_time)) != 0) return rc;

            // The test waits 100 ms before listening for the next Stream_Manage.
            Thread.Sleep(100); // delay 100 msec
            if ((rc = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0)
            {
                // Only a payload error fails the test. A timeout or any other error just logs a
                // warning, and the method still returns 0.
                if (rc == Error_msg_payload) return rc;
                print_result(String.Format("Warning: DUT does not transmit new RepeaterAuth_Stream_Manage\r\n"));
            }

            return 0;
        }
        public uint sink_1B_10T1(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_not_send_M_8051 = 1;
            }

            // M_prime_sending_time 0 runs 10T0 without sending Stream_Ready, with
            // lv_not_send_M_8051 set during setup.
            return sink_1B_10T0(excel_file_name, otp_num, 0, 0);
        }
        public uint sink_1B_10T2(string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (init_call != 0)
            {
                sink_init(excel_file_name, otp_num, 0);
                lv_REPEATER = 1;
                lv_CASCADE_DEPTH = g_TE_1B_CASCADE_DEPTH;
                lv_DEVICE_COUNTER = g_TE_1B_DEVICE_COUNTER;
                lv_not_send_M_8051 = 1;
            }

            // g_M_timeout_10T2 is passed as M_prime_sending_time, so Stream_Ready is sent with
            // that delay instead of at once.
            return sink_1B_10T0(excel_file_name, otp_num, 0, g_M_timeout_10T2);
        }

        public uint sink_begin_test()
        {
            // Only writes the start banner when verbose logging is on, and always returns 0.
            if (g_verbose != 0) print_log(String.Format("\r\nBegin Test:\r\n\r\n"));
            return 0;
        }

        /// <summary>
        /// sub_call selects how far the step goes. A value of 2 stops after sending the ID list. A
        /// value of 0 stops after reading the Ack. Any other value continues into 1B_01_2 and then
        /// 1B_01_3.
        /// </summary>
        public uint sink_STEP_1B_01_1(uint sub_call = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            ArrayList v1 = new ArrayList { msg_indx.RepeaterAuth_Send_Ack };
            uint order = 0;
            uint rc = 0;

            if ((rc = RepeaterAuth_Send_ReceiverID_List("tx", sink, 0)) != 0) return rc;

            if (sub_call == 2) return rc;

            // A receive error or a message other than RepeaterAuth_Send_Ack becomes
            // Error_sink_test, and the underlying code is dropped.
            if ((rc = rx_msg_header(v1, ref order, sink, g_RepeaterAuth_Send_Ack_receive_time, 1, 1, 0)) != 0 || order != msg_id[(int)msg_indx.RepeaterAuth_Send_Ack]) return Error_sink_test;
            if ((rc = RepeaterAuth_Send_Ack("rx", sink, g_RepeaterAuth_Send_Ack_receive_time)) != 0) return rc;

            if (sub_call != 0)
            {
                return sink_STEP_1B_01_2(1, 0, 1);
            }

            return 0;
        }

        /// <summary>
        /// Reads RepeaterAuth_Stream_Manage and answers with Stream_Ready according to
        /// M_prime_sending_time. If sub_call is nonzero, it then checks encryption in 1B_01_3.
        /// </summary>
        public uint sink_STEP_1B_01_2(uint sub_call = 1, uint Invalid_M_clear = 0, uint M_prime_sending_time = 1)
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            uint uRC = 0;
            uint order = 0;
            ArrayList v1 = new ArrayList { msg_indx.RepeaterAuth_Stream_Manage };
            if ((uRC = rx_msg_header(v1, ref order, sink, g_RepeaterAuth_Stream_Manage_receive_time, 1, 1, 0)) != 0 || order != msg_id[(int)msg_indx.RepeaterAuth_Stream_Manage])
            {
                return Error_sink_test;
            }

            if ((uRC = RepeaterAuth_Stream_Manage("rx", sink, g_RepeaterAuth_Stream_Manage_receive_time)) != 0) return uRC;

            // A value of 0 sends no Stream_Ready, and 1 sends it with no delay. Any larger value,
            // such as g_M_timeout_10T2, is passed to the send as its timing value.
            if (M_prime_sending_time > 0)
            {
                if (M_prime_sending_time == 1)
                {
                    if ((uRC = RepeaterAuth_Stream_Ready("tx", sink, 0)) != 0) return uRC;
                }
                else
                {
                    // lv_RepeaterAuth_Stream_Ready_r8051 is 0 only during the delayed send and is
                    // set back to 1 on both the error and success paths.
                    lv_RepeaterAuth_Stream_Ready_r8051 = 0;
                    if ((uRC = RepeaterAuth_Stream_Ready("tx", sink, M_prime_sending_time)) != 0)
                    {
                        lv_RepeaterAuth_Stream_Ready_r8051 = 1;
                        return uRC;
                    }
                    lv_RepeaterAuth_Stream_Ready_r8051 = 1;
                }
            }

            if (sub_call != 0)
            {
                return sink_STEP_1B_01_3();
            }

            return 0;
        }

        public uint sink_STEP_1B_01_3()
        {
            if (g_verbose != 0) print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            // Reads the sink's status register at regbase + S_RADDR, shifts it right by
            // SR_HDCP_ENCRYPT_EN and masks it to one bit. If the bit is already set, the step
            // passes. Otherwise it waits in check_hdcp_enable for up to g_time_out.
            uint rc = (FXintf.wregRead(sink.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 0x1;
            if (rc == 0)
                return check_hdcp_enable(sink, 0, (int)g_time_out);
            else
                return 0;
        }
    }
}
