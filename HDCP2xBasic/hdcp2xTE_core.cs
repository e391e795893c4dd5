using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
        /// <summary>
        /// Sets up logging, the hardware interface and the board selection, and returns 0 on
        /// success or the nonzero code from usb_port_configure (1 when no USB device is found or
        /// the FPGA version differs, 2 when no board has the requested role, 3 when a third board
        /// is present). The result buffer, writer, FXintf and g_Clock are each created only while
        /// still null, so a repeated call reuses them. g_Clock is built only after the port check
        /// passes, so a failed call leaves it unset.
        /// </summary>
        public uint hdcp2xTE_init(string mode, object LogWin, string lgpath, string lgdir, string logfile, bool SkipLog = false)
        {
            // The buffer starts with capacity 1000 and is kept across later calls, so earlier
            // results are not cleared here.
            if (g_result_buf == null)
            {
                g_result_buf = new StringBuilder("", 1000);
            }
             // Create 'Result' Directory and Result File;
            if (!SkipLog)
            {
                // A null argument keeps the current LogPath or LogDir, so a caller can change just
                // one of them.
                if (lgpath != null)
                {
                    LogPath = lgpath;
                }

                if (lgdir != null)
                {
                    LogDir = lgdir;
                }

                // The parts are joined with a literal backslash, so Windows separators are
                // assumed; for example LogPath "out" and LogDir "Result" give "out\Result".
                string resultDir = LogPath + "\\" + LogDir;
                // CreateDirectory also creates any missing parent folders in the path.
                if (!Directory.Exists(resultDir))
                {
                    Directory.CreateDirectory(resultDir);
                }

                string resultFile = resultDir + "\\" + logfile;
                // Only the bare file name is stored in LogfileName, not the joined path.
                LogfileName = logfile;
                // The writer is opened once, with append false, so an existing file of that name
                // is overwritten; a later call with another logfile name updates LogfileName but
                // keeps writing to the first file.
                if (RESULT_FILE == null)
                {
                    RESULT_FILE = new StreamWriter(resultFile, false);
                }
                // AutoFlush pushes every write to disk at once, so the file stays complete if a
                // run stops abruptly.
                RESULT_FILE.AutoFlush = true;
                // From here on LOG_FILE and RESULT_FILE name the same writer.
                LOG_FILE = RESULT_FILE;
                // The cast throws InvalidCastException if LogWin is not a RichTextBox; a null
                // LogWin is stored as null.
                s_logwin = (RichTextBox)LogWin;

            }

            // FXintf is created once and then shared by the clock object and by every register
            // read and write in this class.
            if (FXintf == null)
            {
                FXintf = new FX2intf(this);
            }

            // g_mode has to be set before usb_port_configure runs, because that method compares it
            // with each board's role bit.
            g_mode = mode;
            sink_current_otp = -1;
            bCheckReceiverId_List = false;
            // usb_port_configure reads registers through FXintf, which is why FXintf is created
            // above first.
            uint ret = usb_port_configure();
            if (ret != 0)
            {
                return ret;
            }

            // The clock helper gets the same FXintf, so clock setup and register access go to the
            // same selected board.
            if (g_Clock == null)
            {
                g_Clock = new Clock(FXintf, this);
            }

            return 0;
        }

        /// <summary>
        /// Source mode with a second window sends log output to LogExWin; every other case uses
        /// LogWin. g_mode is read here, so the choice depends on the mode last given to
        /// hdcp2xTE_init.
        /// </summary>
        public void SetLogHandler(object LogWin, object LogExWin=null)
        {
            if ((g_mode == "source") && (LogExWin != null))
            {
                s_logwin = (RichTextBox)LogExWin;
            }
            else
            {
                s_logwin = (RichTextBox)LogWin;
            }
        }

        public void SetLogRealTime(bool bRealTime)
        {
            g_realtime_log = bRealTime;
        }

        public void Set_TE_VERSION(string version)
        {
            g_TE_VERSION = version;
        }

        /// <summary>
        /// Values 0 to 4 map to device names; any other value leaves g_DEVICE as it was.
        /// titan_configure looks for exactly "MHL" and "SMHL" to pick its tester path.
        /// </summary>
        public void Set_DEVICE(uint devnum)
        {
            if (devnum == 0) g_DEVICE      = "HDMI";
            else if (devnum == 1) g_DEVICE = "MHL";
            else if (devnum == 2) g_DEVICE = "MHL-HDMI Repeater";
            else if (devnum == 3) g_DEVICE = "MHL-MHL Repeater";
            else if (devnum == 4) g_DEVICE = "SMHL";     // SMHL
        }

        public string Get_DEVICE()
        {
            return g_DEVICE;
        }

        public void Set_MHL_LANE(uint lane)
        {
            g_MHL_LANE = lane;
        }

        public void Set_MHL_FPLL_DIV(uint mhl_fpll_div)
        {
            g_MHL_FPLL_DIV = mhl_fpll_div;
        }

        /// <summary>
        /// Only 0 is recognised and sets "2.2"; any other value leaves g_VERSION unchanged.
        /// </summary>
        public void Set_VERSION(uint version)
        {
            if (version == 0) g_VERSION = "2.2";
        }
        public string Get_VERSION()
        {
            return g_VERSION;
        }

        public void Set_HPD_time(uint hdp_time)
        {
            g_HPD_time = hdp_time;
        }

        /// <summary>
        /// Zero is ignored, so the previous DDC output clock setting stays in effect.
        /// </summary>
        public void Set_ddc_output_clk(uint ddc_output_clk)
        {
            if (ddc_output_clk > 0)
            {
                g_ddc_output_clk = ddc_output_clk;
            }
        }

        public void Set_H_timeout_11T2(uint h_timeout_11T2)
        {
            g_H_timeout_11T2 = h_timeout_11T2;
        }

        public void Set_H_timeout_11T3(uint h_timeout_11T3)
        {
            g_H_timeout_11T3 = h_timeout_11T3;
        }

        public void Set_L_timeout_13T2(uint l_timeout_13T2)
        {
            g_L_timeout_13T2 = l_timeout_13T2;
        }

        public void Set_AUTH_done_time(uint AUTH_done_time)
        {
            g_AUTH_done_time = AUTH_done_time;
        }

        public void Set_trig_ddc_addr(uint trig_ddc_addr)
        {
            g_trig_ddc_addr = trig_ddc_addr;
        }

        public void Set_ddc_time_out(uint ddc_time_out)
        {
            g_ddc_time_out = ddc_time_out;
        }

        public void Set_hdcp_dis_time_out(uint hdcp_dis_time_out)
        {
            g_hdcp_dis_time_out = hdcp_dis_time_out;
        }

        public void Set_time_out(uint time_out)
        {
            g_time_out = time_out;
        }

        public void Set_side_time_out(uint side_time_out)
        {
            g_side_time_out = side_time_out;
        }

        public void Set_rand_gen(uint rand_gen)
        {
            g_rand_gen = rand_gen;
        }

        public void Set_verbose(uint verbose)
        {
            g_verbose = verbose;
        }

        public void Set_interim_verbose(uint interim_verbose)
        {
            g_interim_verbose = interim_verbose;
        }

        //Option



        public void Set_REAUTH_REQ_OLD(uint REAUTH_REQ_OLD)
        {
            g_REAUTH_REQ_OLD = REAUTH_REQ_OLD;
        }

        public void Set_TE_ALLOW_NOT_StoredKm(uint TE_ALLOW_NOT_StoredKm)
        {
            g_TE_ALLOW_NOT_StoredKm = TE_ALLOW_NOT_StoredKm;
        }

        public void Set_TE_1B_CASCADE_DEPTH(uint TE_1B_CASCADE_DEPTH)
        {
            g_TE_1B_CASCADE_DEPTH = TE_1B_CASCADE_DEPTH;
        }

        public void Set_TE_1B_DEVICE_COUNTER(uint TE_1B_DEVICE_COUNTER)
        {
            g_TE_1B_DEVICE_COUNTER = TE_1B_DEVICE_COUNTER;
        }

        public void Set_TE_3B_CASCADE_DEPTH(uint TE_3B_CASCADE_DEPTH)
        {
            g_TE_3B_CASCADE_DEPTH = TE_3B_CASCADE_DEPTH;
        }

        public void Set_TE_3B_DEVICE_COUNTER(uint TE_3B_DEVICE_COUNTER)
        {
            g_TE_3B_DEVICE_COUNTER = TE_3B_DEVICE_COUNTER;
        }

        public void Set_TE_3C11_CASCADE_DEPTH(uint TE_3C11_CASCADE_DEPTH)
        {
            g_TE_3C11_CASCADE_DEPTH = TE_3C11_CASCADE_DEPTH;
        }

        public void Set_TE_3C11_DEVICE_COUNTER(uint TE_3C11_DEVICE_COUNTER)
        {
            g_TE_3C11_DEVICE_COUNTER = TE_3C11_DEVICE_COUNTER;
        }
        public void Set_TE_3C12_CASCADE_DEPTH(uint TE_3C12_CASCADE_DEPTH)
        {
            g_TE_3C12_CASCADE_DEPTH = TE_3C12_CASCADE_DEPTH;        
        }

        public void Set_TE_3C12_DEVICE_COUNTER(uint TE_3C12_DEVICE_COUNTER)
        {
            g_TE_3C12_DEVICE_COUNTER = TE_3C12_DEVICE_COUNTER;
        }

        public void Set_TE_3C18_DEVICE_COUNTER(uint TE_3C18_DEVICE_COUNTER)
        {
            g_TE_3C18_DEVICE_COUNTER = TE_3C18_DEVICE_COUNTER;
        }

        public void Set_TE_3C19_CASCADE_DEPTH(uint TE_3C19_CASCADE_DEPTH)
        {
            g_TE_3C19_CASCADE_DEPTH = TE_3C19_CASCADE_DEPTH;
        }

        /// <summary>
        /// The value is stored under a different field name, g_test_wait_time.
        /// </summary>
        public void Set_SourceStartTestWaitTime(uint SourceStartTestWaitTime)
        {
            g_test_wait_time = SourceStartTestWaitTime;
        }

        public void Set_VPG_EN(uint VPG_EN)
        {
            g_VPG_EN = VPG_EN;
        }

        public void Set_Not_stop_hdcp_disable_error(uint Not_stop_hdcp_disable_error)
        {
            g_Not_stop_hdcp_disable_error = Not_stop_hdcp_disable_error;
        }

        public void Set_V_timeout_02T2(uint V_timeout_02T2)
        {
            g_V_timeout_02T2 = V_timeout_02T2;
        }

        public void Set_M_timeout_10T2(uint M_timeout_10T2)
        {
            g_M_timeout_10T2 = M_timeout_10T2;
        }

        public void Set_AKE_init_send_time(uint AKE_init_send_time)
        {
            g_AKE_init_send_time = AKE_init_send_time;
        }

        public void Set_HDCP_EN_CLR(uint HDCP_EN_CLR)
        {
            g_HDCP_EN_CLR = HDCP_EN_CLR;
        }

        public void Set_AKE_init_receive_time(uint AKE_init_receive_time)
        {
            g_AKE_init_receive_time = AKE_init_receive_time;
        }

        public void Set_AKE_Stored_km_receive_time(uint AKE_Stored_km_receive_time)
        {
            g_AKE_Stored_km_receive_time = AKE_Stored_km_receive_time;
        }

        public void Set_AKE_Send_H_prime_receive_time(uint AKE_Send_H_prime_receive_time)
        {
            g_AKE_Send_H_prime_receive_time = AKE_Send_H_prime_receive_time;
        }

        public void Set_LC_Init_receive_time(uint LC_Init_receive_time)
        {
            g_LC_Init_receive_time = LC_Init_receive_time;
        }

        public void Set_SKE_Send_Eks_receive_time(uint SKE_Send_Eks_receive_time)
        {
            g_SKE_Send_Eks_receive_time = SKE_Send_Eks_receive_time;
        }

        /// <summary>
        /// Prints a status table, one row for the Tx side (source) and one for the Rx side (sink):
        /// TE enable, HDMI connection, HDCP version and trigger buffer size. It then prints the DDC
        /// polling and frequency registers and, when addr is nonzero, the full address map. It only
        /// reads registers and writes nothing to the hardware.
        /// </summary>
        private void check(uint addr = 0)
        {
            print_log(String.Format("--{0,8} {1,12}{2,12}{3,12}{4,12}\r\n", "", "[TE enable]", "[HDMI]", "[HDCP Ver]", "[Trig buf]"));
            
            // Each row is labelled by comparing DevName with source.DevName, so configure must
            // have given source and sink their distinct names first.
            devstruct[] ds = {source, sink};
            uint data = 0;
            foreach (devstruct j in ds)
            {
                if (j.DevName == source.DevName)
                {
                    print_log(String.Format("--{0,8}:", "HDMI Tx"));
                }
                else
                {
                    print_log(String.Format("--{0,8}:", "HDMI Rx"));
                }

                data = FXintf.wregRead(j.regbase + C_RADDR);
                // Each flag is tested by shifting the register right by the bit index and masking
                // with 1.
                if (((data >> (int)CR_HDCP_TE_EN) & 1) != 0)
                {
                    print_log(string.Format("{0,12}", "Enable"));
                }
                else
                {
                    print_log(string.Format("{0,12}", "Disable"));
                }

                data = FXintf.wregRead(j.regbase + S_RADDR);
                if (((data >> (int)SR_HDMI_CONNECTED) & 1) != 0)
                {
                    print_log(string.Format("{0,12}", "Connect"));
                }
                else
                {
                    print_log(string.Format("{0,12}","Disconnect"));
                }

                // On the sink row an encrypting link is shown as 2.2 only in sink mode when bit 1
                // of register 1 is set, and as 1.4 otherwise. The source row below shows 2.2
                // whenever encryption is on.
                if (j.DevName == sink.DevName)
                {
                    if (((FXintf.wregRead(j.regbase + S_RADDR) >> (int)SR_HDCP_ENCRYPT_EN) & 1) != 0)
                    {
                        if ((g_mode == "sink") && (((FXintf.wregRead(1) >> 1) & 1) != 0))
                        {
                            print_log(string.Format("{0,12}", "2.2"));
                        }
                        else
                        {
                            print_log(string.Format("{0,12}", "1.4"));
                        }
                    }
                    else
                    {
                        print_log(string.Format("{0,12}", "No"));
                    }
                }
                else
                {
                    if (((FXintf.wregRead(j.regbase + S_RADDR) >> (int)SR_HDCP_ENCRYPT_EN) & 1) != 0)
                    {
                        print_log(string.Format("{0,12}", "2.2"));
                    }
                    else
                    {
                        print_log(string.Format("{0,12}", "No"));
                    }
                }
                {
                    // The last column shows msg_trig_size for the device in this row.
                    print_log(string.Format("{0,12}", msg_trig_size(j)));
                }
                print_log(String.Format("\r\n"));
            }

            // >DDC 
            print_log(String.Format("-- Rx DDC({0:x}): ", FXintf.wregRead(0x8201)));
            // Polling register layout as decoded here: bit 31 enables polling, bits 16 to 23 are
            // printed as the interval, bits 24 to 30 are printed in hex, and the low 16 bits
            // divided by 16 give milliseconds. For example, 0x0140 gives 320 / 16 = 20 ms.
            data = FXintf.wregRead(MAIN_DDC_POLLING_ADDR);
            print_log(String.Format("0x{0:x} Polling interval", (data >> 16) & 0xff));
            if (((data >> 31) & 1) != 0)
            {
                print_log(String.Format("({0}ms({1:x}))", ((data & 0xffff) / 16.0), ((data >> 24) & 0x7f)));
            }
            else
            {
                print_log(String.Format("(Stop)"));
            }

            // Frequency register: bit 31 enables it and the low 24 bits are a divisor, with kHz =
            // 50000 / divisor; for example, 500 gives 100 kHz. The zero check keeps the printed
            // value from being infinite.
            data = FXintf.wregRead(MAIN_DDC_FREQ_ADDR);
            print_log(String.Format(", DDC Freq"));
            if (((data >> 31) & 1) != 0 && ((data & 0xffffff) != 0))
            {
                print_log(string.Format("({0}Khz({1:x}))", 50000.0 / (data & 0xffffff), (data >> 24) & 0xff));
            }
            else
            {
                print_log(string.Format("(Stop)"));
            }
            print_log(String.Format("\r\n"));

            // data still holds the frequency register read above, and this line decodes it with
            // the polling field layout.
            print_log(String.Format("-- 0x{0:X} Polling interval({1}): {2}ms\r\n", (data >> 24) & 0xff, (data >> 16) & 0xff, ((data & 0xffff) / 16.0)));
            print_log(String.Format("-- Tx DDC: {0:X}\r\n", FXintf.wregRead(0x8101)));

            // Any nonzero addr prints the table; the value itself is used for nothing else.
            if (addr != 0)
            {
                print_log(String.Format("-- HDCP TE address =================================================\r\n"));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Rtx_addr", Rtx_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Rtx_TxCaps_addr", Rtx_TxCaps_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Certrx_Rx_ID", Certrx_Rx_ID));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Certrx_RX_pub_n_addr", Certrx_RX_pub_n_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Certrx_RX_pub_e_addr", Certrx_RX_pub_e_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Certrx_KPUBdcp_sign_addr", Certrx_KPUBdcp_sign_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Rrx_addr", Rrx_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RxCaps_addr", RxCaps_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Ekpub_Km_addr", Ekpub_Km_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Ekh_Km_addr", Ekh_Km_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "M_addr", M_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Rrx_addr", Rrx_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "H_prime_addr", H_prime_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Ekh_Km_addr", Ekh_Km_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Rn_addr", Rn_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "L_prime_addr", L_prime_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Edkey_Ks_addr", Edkey_Ks_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Riv_addr", Riv_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RxInfo_addr", RxInfo_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Seq_num_V_addr", Seq_num_V_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "V_prime_addr", V_prime_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Receiver_ID_addr", Receiver_ID_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "L_addr", L_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "V_addr", V_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Seq_num_M_addr", Seq_num_M_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "K_addr", K_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RepeaterAuth_Stream_ID_Type_addr", RepeaterAuth_Stream_ID_Type_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "M_prime_addr", M_prime_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "TX_INFO_LENGTH_addr", TX_INFO_LENGTH_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "TX_INFO_VERSION_addr", TX_INFO_VERSION_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "TX_INFO_CAPABILITY_addr", TX_INFO_CAPABILITY_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RX_INFO_LENGTH_addr", RX_INFO_LENGTH_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RX_INFO_VERSION_addr", RX_INFO_VERSION_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "RX_INFO_CAPABILITY_addr", RX_INFO_CAPABILITY_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "Km_addr", Km_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKey_addr", PrvKey_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKeyP_addr", PrvKeyP_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKeyQ_addr", PrvKeyQ_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKeyDmodP_addr", PrvKeyDmodP_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKeyDmodQ_addr", PrvKeyDmodQ_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "PrvKeyQinv_addr", PrvKeyQinv_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "HASH_addr", HASH_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "dkey0_addr", dkey0_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "dkey1_addr", dkey1_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "dkey2_addr", dkey2_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "DCPkpub_addr", DCPkpub_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "H_addr", H_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "tmp_n_addr", tmp_n_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "tmp_e_addr", tmp_e_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "tmp_M_addr", tmp_M_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "tmp_addr", tmp_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "res_addr", res_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "hmac_tmp_addr", hmac_tmp_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "hmac_key_tmp_addr", hmac_key_tmp_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "hmac_result_addr", hmac_result_addr));
                print_log(String.Format("-- {0,-30}: 0x{1:X}\r\n", "hmac_buf_tmp_addr", hmac_buf_tmp_addr));
                print_log(String.Format("-- HDCP TE address =================================================\r\n"));
            }
        }
        /// <summary>
        /// Timer callback armed by titan_configure. obj is the thread that started configuration.
        /// The method logs recovery steps and shows a modal box, which blocks the timer thread
        /// until the user closes it, and then calls Thread.Abort on that thread. On .NET Framework
        /// this raises ThreadAbortException in the configuring thread.
        /// </summary>
        private void Excute(object obj)
        {
            print_log("Error: Ecbus establishment time out!\r\n");
            print_log("Please do following steps to retest:\r\n");
            print_log(" 1. Power off DUT and M3X and SL-8800, close the HDCP application on PC.\r\n");
            print_log(" 2. Power on M3X first, then power on DUT and SL-8800, reopen HDCP application.\r\n");
            print_log(" 3. Configure GUI to <MHL> device, Retest again.\r\n");
            MessageBox.Show("Ecbus establishment time out!\r\n\r\nPlease do following steps to retest:\r\n 1. Power off DUT and M3X and SL-8800, close the HDCP application on PC.\r\n 2. Power on M3X first, then power on DUT and SL8800, reopen HDCP application.\r\n 3. Configure GUI to <MHL> device, Retest again.\r\n", "Ecbus Error", MessageBoxButton.OK, MessageBoxImage.Error);
            (obj as Thread).Abort();
        }

        private uint titan_configure()
        {
            // MHL only: a one-shot watchdog, 15000 ms with period 0, so Excute runs at most once,
            // passing the current thread so Excute can abort it. Both result branches below
            // dispose it. SMHL and other devices run without a watchdog.
            if (g_DEVICE == "MHL") g_timer = new Timer(new TimerCallback(Excute), Thread.CurrentThread, 15000, 0);

            int titan_result = 0;

            print_log("=======Tx Configure start=====\r\n");
            // g_DEVICE picks Create for MHL or CreateSmhl for SMHL, both as SINK on eCBUS_S. Any
            // other device string only logs an error and leaves titan_result at 0, so the method
            // then reports success.
            TesterWrapper tester = new TesterWrapper();
            if (g_DEVICE == "MHL")
            {
                titan_result = tester.Create(FXintf.GetCurrentDeviceHandle(), DeviceType.SINK, BusType.eCBUS_S);
            }
            else if (g_DEVICE == "SMHL")
            {
                titan_result = tester.CreateSmhl(FXintf.GetCurrentDeviceHandle(), DeviceType.SINK, BusType.eCBUS_S);
            }
            else
            {
                print_log(string.Format("Error: titan_configure g_DEVICE:{0}\r\n", g_DEVICE));
            }

            if (titan_result != 0)
            {
                string type = "";
                // The low 7 bits of a nonzero result are matched against the BusType values to
                // name a bus in the message; codes whose low bits match none of them print
                // "Notdefined".
                switch (titan_result & 0x7F)
                {
                    case (int)BusType.None: type = "BusType.None"; break;
                    case (int)BusType.CBUS_1M: type = "BusType.CBUS_1M"; break;
                    case (int)BusType.bCBUS: type = "BusType.bCBUS"; break;
                    case (int)BusType.eCBUS_D: type = "BusType.eCBUS_D"; break;
                    case (int)BusType.eCBUS_S: type = "BusType.eCBUS_S"; break;
                    default: type = "Notdefined"; break;
                }
                print_log(string.Format("=======Tx Configure Failed({0})=======\r\n", type));
                print_log("eCbus establish failed!!"); 
                print_log("Please do following steps to retest:\r\n");
                print_log(" 1. Power off DUT and M3X and SL-8800, close the HDCP application on PC.\r\n");
                print_log(" 2. Power on M3X first, then power on DUT and SL-8800, reopen HDCP application.\r\n");
                print_log(" 3. Configure GUI to <MHL> device, Retest again.\r\n");
                // Disposing the timer here stops the watchdog once the tester call has returned.
                if (g_DEVICE == "MHL") g_timer.Dispose();
            }
            else
            {
                print_log("=======Tx Configure end=======\r\n");
                print_log("eCbus establish succesfully!!\r\n");
                if (g_DEVICE == "MHL") g_timer.Dispose();
            }
            // The raw code is returned with all its bits; a negative int becomes a large uint
            // through the cast.
            return (uint)titan_result;
        }

        /// <summary>
        /// Gives the six device structs their register base addresses and names, turns self test
        /// off with set_self_test(0), and always returns 0.
        /// </summary>
        public uint configure(string excel_file_name)
        {

            if (g_verbose != 0) print_log(string.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));

            // source and dump share base 0x1000, and extsource and extdump share 0xC000, so each
            // dump struct addresses the same register block as its partner.
            set_base_addr(FXintf, 0x00001000, ref source);          // Device Name           : source  
            set_base_addr(FXintf, 0x00003000, ref sink);            // Device Name           : sink    
            set_base_addr(FXintf, 0x0000C000, ref extsource);       // Device Name           : extsource  
            set_base_addr(FXintf, 0x0000E000, ref extsink);         // Device Name           : extsink    
            set_base_addr(FXintf, 0x00001000, ref dump);            // Device Name           : dump    
            set_base_addr(FXintf, 0x0000C000, ref extdump);         // Device Name           : extdump   
            
            // The names are set after set_base_addr; check relies on them to tell the source row
            // from the sink row.
            source.DevName      = "source";
            sink.DevName        = "sink";
            extsource.DevName   = "extsource";
            extsink.DevName     = "extsink";
            dump.DevName        = "dump";
            extdump.DevName     = "extdump";
            set_self_test(0);
            return 0;
        }

        /// <summary>
        /// Finds the board or boards and selects the one whose role bit matches g_mode, rejects a
        /// third board, checks the FPGA version against g_TE_VERSION, and then writes the initial
        /// register setup. It returns 0, or 1, 2 or 3 as the failure codes below show.
        /// </summary>
        private uint usb_port_configure()
        {
            // Register 0 is read once and the value is discarded.
            FXintf.wregRead(0x00000000); //FPGA version

            // The name buffer is passed by ref; an empty name at index 0 means no board, and the
            // method returns 1.
            String name = new string('\0', 256);
            FXintf.getDeviceName(0, ref name);
            if (name == "")
            {
                print_result(String.Format("Error!!! USB is not connected\r\n"));
                return 1;
            }
            FXintf.SetDeviceName(name);
            print_result(String.Format("USB0 NAME:\"{0}\"\r\n", name));

            String name2 = new string('\0', 256);
            FXintf.getDeviceName(1, ref name2);

            if (name2 != "")
            {
                print_result(String.Format("USB1 NAME:\"{0}\"\r\n", name2));

                // Bit 31 of register 0x8001 is the board role: 1 must match sink mode and 0 any
                // other mode. If port 0 does not match, port 1 is selected and checked. If neither
                // matches, 2 is returned. With only one board no role check is made.
                if ((FXintf.wregRead(0x8001) >> 31 & 1) == ((g_mode == "sink") ? 1 : 0))
                {
                    print_log(String.Format("USB port 0 is set as {0}\r\n", g_mode));
                }
                else
                {
                    FXintf.SetDeviceName(name2);
                    if ((FXintf.wregRead(0x8001) >> 31 & 1) != ((g_mode == "sink") ? 1 : 0))
                    {
                        print_result(String.Format("Error!!! You have to set one board as {0} using J16\r\n", g_mode));
                        return 2;
                    }
                    print_log(String.Format("USB port 1 is set as {0}\r\n", g_mode));
                }
            }

            String name3 = new string('\0', 256);
            FXintf.getDeviceName(2, ref name3);
            // A device at index 2 means three boards are present, and 3 is returned before any
            // version check.
            if (name3 != "")
            {
                print_result(String.Format("It only supports up to two PERT boards.\r\n"));
                return 3;
            }
            // Register 1 holds the version in bits 24 to 31 and the revision in bits 16 to 23.
            // They are formatted with a two-digit revision, so version 3 with revision 5 gives
            // "3.05", and the text must equal g_TE_VERSION. A mismatch returns 1, the same code as
            // a missing USB device.
            uint fpga_version = ((FXintf.wregRead(1) >> 24) & 0xff);
            uint fpga_revision = ((FXintf.wregRead(1) >> 16) & 0xff);
            string version      = string.Format("{0}.{1:d02}", fpga_version, fpga_revision);
            print_log(String.Format("FPGA version: {0}\r\n", version));
            if (string.Compare(version, g_TE_VERSION) != 0)
            {
                print_log(String.Format("Requires FPGA version {0}.\r\n", g_TE_VERSION));
                return 1;
            }

            // Read-modify-write that replaces the low byte of register 0x8 with 0x4 and keeps the
            // upper 24 bits.
            FXintf.wregWrite(0x8, FXintf.wregRead(0x8) & 0xffffff00 | 0x4);

            // Clears only bit 8 of register 0x800.
            FXintf.wregWrite(0x800, FXintf.wregRead(0x800) & 0xfffffeff);    // Disable Sink TE
            uint tgctr = FXintf.wregRead(0x211);
            // & binds tighter than |, so bit 31 is cleared first, then bit 28 is set; every other
            // bit of 0x211 is kept.
            FXintf.wregWrite(0x211, tgctr & 0x7fffffff | 0x10000000);

            return 0;
        }
        /// <summary>
        /// Maps a timing name to a pixel clock in kHz (480p and NOPE give 27000, 720p 74250, 1080p
        /// 148500); any other name is logged and nothing is changed. It then reads the three
        /// measured clocks and reprograms them when force is nonzero, when any clock is unlocked,
        /// or when any is out of tolerance.
        /// </summary>
        private void pll_set(string vpg_timing, uint force = 0)
        {
            print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));

            uint vpg_clock = 0;

            if (vpg_timing == "480p")
            {
                vpg_clock = 27000;
            }
            else if (vpg_timing == "720p")
            {
                vpg_clock = 74250;
            }
            else if (vpg_timing == "1080p")
            {
                vpg_clock = 148500;
            }
            else if (vpg_timing == "NOPE")
            {
                vpg_clock = 27000;
            }
            else
            {
                print_log(String.Format("Undefined timing({0})\r\n", vpg_timing));
                return;
            }



            // GetClockFreq returns text, either a number or "UnLock"; the caller compares and
            // converts that text.
            string A_str = g_Clock.GetClockFreq(0x218);
            string B_str = g_Clock.GetClockFreq(0x219);
            string VPG_str = g_Clock.GetClockFreq(0x8300);
            // The "UnLock" tests come first, so the range check in the else-if only converts
            // numeric text with Convert.ToUInt32.
            if (force != 0 || A_str == "UnLock" || B_str == "UnLock" || VPG_str == "UnLock")
            {
                g_Clock.clockSyncSet(0x212, CLKA_freq, CLKB_freq, vpg_clock);

                // Clears bits 0 and 8 of register 0x8000 and writes, then sets both and writes
                // again, giving a low-then-high pulse on those bits after the clocks are set.
                uint temp_data = FXintf.wregRead(0x8000);
                temp_data &= 0xfffffefe;
                FXintf.wregWrite(0x8000, temp_data);
                temp_data |= 0x101;
                FXintf.wregWrite(0x8000, temp_data);
            }
            else if (Convert.ToUInt32(A_str) < 59 || Convert.ToUInt32(A_str) > 61 ||
                     Convert.ToUInt32(B_str) < 49 || Convert.ToUInt32(B_str) > 51 ||
                     Convert.ToUInt32(VPG_str) < ((vpg_clock / 1000) - 1) || Convert.ToUInt32(VPG_str) > ((vpg_clock / 1000) + 1))
            {
                // The ranges that lead here are A at 59 to 61, B at 49 to 51, and VPG within 1 of
                // vpg_clock / 1000 using integer division; for 720p, 74250 / 1000 = 74, so 73 to
                // 75 is accepted. Outside any range, the clocks are set and the register is pulsed
                // exactly as in the forced branch above.
                g_Clock.clockSyncSet(0x212, CLKA_freq, CLKB_freq, vpg_clock);
                uint temp_data = FXintf.wregRead(0x8000);
                temp_data &= 0xfffffefe;
                FXintf.wregWrite(0x8000, temp_data);
                temp_data |= 0x101;
                FXintf.wregWrite(0x8000, temp_data);
            }

        }


    }
}
