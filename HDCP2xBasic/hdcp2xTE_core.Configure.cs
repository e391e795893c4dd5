/*
 * Programs the HDCP 2.x test equipment through FXintf register reads and writes: the video pattern
 * generator (timing, control and an infoframe block), the TX/RX link mode for HDMI or MHL, DDC
 * polling, and per-device message and constant address tables. TE_configure is the main path: it
 * picks a timing from g_VPG_EN, then runs pll_set, vpg_set, configure and interface_set (which
 * calls tx_configure and rx_configure), disables HDCP, runs TE_check and records the DDC poll
 * interval in g_ConfigureInfo. init enables the test engine for the side chosen by g_mode, records
 * the offset between host and engine timers, and programs both the source and sink devstructs. The
 * TE_Call* methods map numeric test indices to handlers. Shared state is the g_ fields and the
 * source and sink devstructs; many writes first read the register and skip the write if it already
 * holds the target value.
 */
using System;
using System.Linq;
using System.Threading;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
	{
        /// <summary>
        /// Sets up the pattern generator for "480p", "720p" or "1080p" in source mode, or turns it
        /// off for sink mode or "NOPE". Each timing branch writes the infoframe block and enable
        /// bits; the common tail then reprograms the timing registers only if they differ from the
        /// wanted values.
        /// </summary>
        private void vpg_set(string timing)
        {
            uint vpg_hactive, vpg_vactive;
            uint vpg_hbporch, vpg_hfporch, vpg_hsync;
            uint vpg_vbporch, vpg_vfporch, vpg_vsync;
            uint vpg_ctrl;

            // Only db0 and db2 vary between timings; the remaining bytes stay 0 but are still
            // summed, so the checksum always covers all fourteen data bytes.
            uint vpg_checksum = 0x55;
            uint vpg_if1_type = 0;
            uint vpg_if1_db0 = 0x18;
            uint vpg_if1_db1 = 0;
            uint vpg_if1_db2 = 0x2;

            uint vpg_if1_db3 = 0;
            uint vpg_if1_db4 = 0;
            uint vpg_if1_db5 = 0;

            uint vpg_if1_db6 = 0;
            uint vpg_if1_db7 = 0;
            uint vpg_if1_db8 = 0;
            uint vpg_if1_db9 = 0;
            uint vpg_if1_db10 = 0;
            uint vpg_if1_db11 = 0;

            uint vpg_if1_db12 = 0;
            uint vpg_if1_db13 = 0;

            // Both registers are read once, before any branch, so the enable bits are ORed into,
            // or masked out of, the values they held on entry.
            uint regbackup = FXintf.wregRead(reg403_Addr);
            uint regbackup2 = FXintf.wregRead(reg404_Addr);

            // Integer division, so the result is truncated; for example, a g_ddc_output_clk of 100
            // writes 120. This write happens on every path, including the undefined-timing path.
            FXintf.wregWrite(0x830, 12000 / g_ddc_output_clk); // to support properly DDC access during VPG on

            // Only source mode generates video. The timing strings must match exactly, so "1080P"
            // falls through to the undefined-timing branch.
            if (g_mode == "source" && timing == "480p")
            {
                print_log(String.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, timing, ""));
                vpg_hactive = 720;
                vpg_vactive = 480;
                vpg_hbporch = 16;
                vpg_hfporch = 62;
                vpg_hsync = 60;
                vpg_vbporch = 9;
                vpg_vfporch = 6;
                vpg_vsync = 30;
                vpg_ctrl=1;
                vpg_ctrl |= 0x20; // enable VPG packing 16 bits --> 24 bits(3 Pixels, 9 bits/sample) for YCbCr 4:4:4

                vpg_if1_db0 = 0x18;
                vpg_if1_db2 = 0x2;

                // The byte is chosen so that the constant, type, data bytes and checksum add to 0
                // modulo 256. For 480p: 0x91 + 0x18 + 0x2 = 0xAB, and 256 - 0xAB = 0x55.
                vpg_checksum = 0x91 + vpg_if1_type + vpg_if1_db0 + vpg_if1_db1 + vpg_if1_db2 + vpg_if1_db3 + vpg_if1_db4 + vpg_if1_db5 + vpg_if1_db6 + vpg_if1_db7 + vpg_if1_db8 + vpg_if1_db9 + vpg_if1_db10 + vpg_if1_db11 + vpg_if1_db12 + vpg_if1_db13;
                vpg_checksum = (vpg_checksum & 0xff);
                vpg_checksum = 256 - vpg_checksum; // mod 256 of (p1+...+p14)

                // The first three registers each hold four bytes, low byte first. Here the
                // checksum is in bits 0–7, the type in bits 8–15, db0 in bits 16–23 and db1 in
                // bits 24–31.
                FXintf.wregWrite(0x8405, vpg_checksum + (vpg_if1_type << 8) + (vpg_if1_db0 << 16) + (vpg_if1_db1 << 24));
                FXintf.wregWrite(0x8406, vpg_if1_db2 + (vpg_if1_db3 << 8) + (vpg_if1_db4 << 16) + (vpg_if1_db5 << 24));
                FXintf.wregWrite(0x8407, vpg_if1_db6 + (vpg_if1_db7 << 8) + (vpg_if1_db8 << 16) + (vpg_if1_db9 << 24));
                // Only the low 16 bits belong to db10 and db11. The upper half is read back and
                // kept, so db12 and db13 are never written to hardware even though they are
                // counted in the checksum.
                FXintf.wregWrite(0x8408, vpg_if1_db10 + (vpg_if1_db11 << 8) + (FXintf.wregRead(0x8408) & 0xffff0000));
                
                // The enable and repeat bits are added to the values saved on entry; the sink/NOPE
                // branch clears exactly these same bits.
                FXintf.wregWrite(reg403_Addr, regbackup | reg_avi_en | reg_avi_rpt | reg_aud_en | reg_aud_rpt);
                FXintf.wregWrite(reg404_Addr, regbackup2 | reg_cp_en | reg_cp_rpt);
            }
            else if (g_mode == "source" && timing == "720p")
            {
                print_log(String.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, timing, ""));
                vpg_hactive = 1280;
                vpg_vactive = 720;
                vpg_hbporch = 110;
                vpg_hfporch = 40;
                vpg_hsync = 220;
                vpg_vbporch = 5;
                vpg_vfporch = 5;
                vpg_vsync = 20;
                vpg_ctrl = 1;
                vpg_ctrl |=(1<<2); // VSYNC active high 
                vpg_ctrl |= (1 << 3); // HSYNC active high 
                vpg_ctrl |= 0x20; // enable VPG packing 16 bits --> 24 bits(3 Pixels, 9 bits/sample) for YCbCr 4:4:4

                // 720p worked checksum: 0x91 + 0x28 + 0x4 = 0xBD, giving 256 - 0xBD = 0x43.
                vpg_if1_db0 = 0x28;
                vpg_if1_db2 = 0x4;

                vpg_checksum = 0x91 + vpg_if1_type + vpg_if1_db0 + vpg_if1_db1 + vpg_if1_db2 + vpg_if1_db3 + vpg_if1_db4 + vpg_if1_db5 + vpg_if1_db6 + vpg_if1_db7 + vpg_if1_db8 + vpg_if1_db9 + vpg_if1_db10 + vpg_if1_db11 + vpg_if1_db12 + vpg_if1_db13;
                vpg_checksum = (vpg_checksum & 0xff);
                vpg_checksum = 256 - vpg_checksum; // mod 256 of (p1+...+p14)

                FXintf.wregWrite(0x8405, vpg_checksum + (vpg_if1_type << 8) + (vpg_if1_db0 << 16) + (vpg_if1_db1 << 24));
                FXintf.wregWrite(0x8406, vpg_if1_db2 + (vpg_if1_db3 << 8) + (vpg_if1_db4 << 16) + (vpg_if1_db5 << 24));
                FXintf.wregWrite(0x8407, vpg_if1_db6 + (vpg_if1_db7 << 8) + (vpg_if1_db8 << 16) + (vpg_if1_db9 << 24));
                FXintf.wregWrite(0x8408, vpg_if1_db10 + (vpg_if1_db11 << 8) + (FXintf.wregRead(0x8408) & 0xffff0000));

                FXintf.wregWrite(reg403_Addr, regbackup | reg_avi_en | reg_avi_rpt | reg_aud_en | reg_aud_rpt);
                FXintf.wregWrite(reg404_Addr, regbackup2 | reg_cp_en | reg_cp_rpt);
            }
            else if (g_mode == "source" && timing == "1080p")
            {
                print_log(String.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, timing, ""));
                vpg_hactive = 1920;
                vpg_vactive = 1080;
                vpg_hbporch = 88;
                vpg_hfporch = 44;
                vpg_hsync = 148;
                vpg_vbporch = 4;
                vpg_vfporch = 5;
                vpg_vsync = 36;
                vpg_ctrl=1;
                vpg_ctrl |= (1 << 2); // VSYNC active high 
                vpg_ctrl |= (1 << 3); // HSYNC active high 
                vpg_ctrl |= 0x20; // enable VPG packing 16 bits --> 24 bits(3 Pixels, 9 bits/sample) for YCbCr 4:4:4

                vpg_if1_db0 = 0x28;
                // 1080p worked checksum: 0x91 + 0x28 + 0x10 = 0xC9, giving 256 - 0xC9 = 0x37.
                vpg_if1_db2 = 0x10;

                vpg_checksum = 0x91 + vpg_if1_type + vpg_if1_db0 + vpg_if1_db1 + vpg_if1_db2 + vpg_if1_db3 + vpg_if1_db4 + vpg_if1_db5 + vpg_if1_db6 + vpg_if1_db7 + vpg_if1_db8 + vpg_if1_db9 + vpg_if1_db10 + vpg_if1_db11 + vpg_if1_db12 + vpg_if1_db13;
                vpg_checksum = (vpg_checksum & 0xff);
                vpg_checksum = 256 - vpg_checksum; // mod 256 of (p1+...+p14)

                FXintf.wregWrite(0x8405, vpg_checksum + (vpg_if1_type << 8) + (vpg_if1_db0 << 16) + (vpg_if1_db1 << 24));
                FXintf.wregWrite(0x8406, vpg_if1_db2 + (vpg_if1_db3 << 8) + (vpg_if1_db4 << 16) + (vpg_if1_db5 << 24));
                FXintf.wregWrite(0x8407, vpg_if1_db6 + (vpg_if1_db7 << 8) + (vpg_if1_db8 << 16) + (vpg_if1_db9 << 24));
                FXintf.wregWrite(0x8408, vpg_if1_db10 + (vpg_if1_db11 << 8) + (FXintf.wregRead(0x8408) & 0xffff0000));

                FXintf.wregWrite(reg403_Addr, regbackup | reg_avi_en | reg_avi_rpt | reg_aud_en | reg_aud_rpt);
                FXintf.wregWrite(reg404_Addr, regbackup2 | reg_cp_en | reg_cp_rpt);
            } else if (g_mode=="sink" || timing=="NOPE") {
                vpg_disable();

                FXintf.wregWrite(reg403_Addr, regbackup & ~(reg_avi_en | reg_avi_rpt | reg_aud_en | reg_aud_rpt));
                FXintf.wregWrite(reg404_Addr, regbackup2 & ~(reg_cp_en | reg_cp_rpt));

                return;
            } else {
                print_log(String.Format("Undefined timing({0})\r\n", timing));
                return;
            }

			// The generator is reprogrammed only when a geometry or control register differs, so
			// repeated calls with the same timing leave a running pattern undisturbed. For 1080p,
			// 0x8041 must read (1920 << 16) | 1080 = 0x07800438.
			if(FXintf.wregRead(0x8041) != ((vpg_hactive<<16)|vpg_vactive) || FXintf.wregRead(0x8042) != ((vpg_hbporch<<16)|vpg_hfporch) || 
				FXintf.wregRead(0x8043) != ((vpg_hsync<<16)|vpg_vbporch) ||FXintf.wregRead(0x8044) != ((vpg_vfporch<<16)|vpg_vsync) || 
				FXintf.wregRead(0x8040) != vpg_ctrl)
			{
				// The generator is stopped and given 100 ms before its geometry changes. The new
				// geometry is then written while the control register is still 0.
				vpg_disable();
				Thread.Sleep(100);
				FXintf.wregWrite(0x8041, ((vpg_hactive << 16) | vpg_vactive));
				FXintf.wregWrite(0x8042, ((vpg_hbporch << 16) | vpg_hfporch));
				FXintf.wregWrite(0x8043, ((vpg_hsync << 16) | vpg_vbporch));
				FXintf.wregWrite(0x8044, ((vpg_vfporch << 16) | vpg_vsync));

				// The control word, which carries the enable bit and the sync polarities, is
				// written after all four geometry registers so that the generator starts with the
				// complete timing.
				FXintf.wregWrite(0x8040, vpg_ctrl);

				Thread.Sleep(500);

				// Bits 0 and 8 of 0x8000 are cleared and then set again, giving a reset pulse; the
				// other bits keep the value just read.
				uint temp = FXintf.wregRead(0x8000);
				temp = temp & 0xfffffefe; // VPG reset
				FXintf.wregWrite(0x8000, temp);
				temp = temp | 0x101;
				FXintf.wregWrite(0x8000, temp);
			}
		}

        /// <summary>
        /// Writes 0 to the whole control register, clearing the enable, polarity and packing bits
        /// together. The next vpg_set compare therefore sees a mismatch and reprograms.
        /// </summary>
        private void vpg_disable()
        {
            FXintf.wregWrite(0x8040, 0); // disable color bar
        }

        /// <summary>
        /// Chooses the TX and RX link types from g_DEVICE and g_mode. MHL, SMHL and MHL-MHL
        /// Repeater use the same mapping. MHL-HDMI Repeater differs only in sink mode, where both
        /// sides are set to HDMI.
        /// </summary>
        private void interface_set()
        {
            if (g_DEVICE == "HDMI")
            {
                tx_configure("HDMI");
                rx_configure("HDMI");
            }
            else if (g_DEVICE == "MHL" || g_DEVICE == "SMHL")
            {
                // If g_mode is neither "source" nor "sink", neither side is configured and nothing
                // is logged.
                if (g_mode == "source")
                {
                    tx_configure("MHL");
                    rx_configure("HDMI");
                }
                else if (g_mode == "sink")
                {
                    tx_configure("HDMI");
                    rx_configure("MHL");
                }
            }
            else if (g_DEVICE == "MHL-HDMI Repeater")
            {
                if (g_mode == "source")
                {
                    tx_configure("MHL");
                    rx_configure("HDMI");
                }
                else if (g_mode == "sink")
                {
                    tx_configure("HDMI");
                    rx_configure("HDMI");
                }
            }
            else if (g_DEVICE == "MHL-MHL Repeater")
            {
                if (g_mode == "source")
                {
                    tx_configure("MHL");
                    rx_configure("HDMI");
                }
                else if (g_mode == "sink")
                {
                    tx_configure("HDMI");
                    rx_configure("MHL");
                }
            }
            else
            {
                print_result("Error!!! DEVICE lane has to be betwen HDMI or MHL\r\n");
            }
        }

		/// <summary>
		/// Writes the CR_POLL_ENABLE bit mask together with RESET to the control register at offset
		/// 0x1000. polling_on writes the same mask with SET.
		/// </summary>
		public void polling_off()
		{
			FXintf.wregWrite(0x1000 + C_RADDR, RESET + (1u << CR_POLL_ENABLE)); // turn off DDC polling
			print_result("Turn off DDC polling\r\n");
		}	

		public void polling_on()
		{
			FXintf.wregWrite(0x1000 + C_RADDR, SET + (1u << CR_POLL_ENABLE)); // turn on DDC polling
			print_result("Turn on DDC polling\r\n");
		}


		/// <summary>
		/// Waits 10 ms before calling Recover_DDC. A message is logged only when Recover_DDC
		/// returns 0; any other value is ignored silently.
		/// </summary>
		public void Checking_DDC_Busy()
		{
			print_log(String.Format("{0,-4}Checking DDC Busy\r\n", ""));
			Thread.Sleep(10);
			
			uint return_val = FXintf.Recover_DDC();
			
			if (return_val == 0)
			{
				print_log(String.Format("{0,-4}Detected DDC Busy and Recovered\r\n", ""));
			}
		}

        /// <summary>
        /// Brings the equipment to a configured state. The order is PLL, pattern generator, core
        /// configure, link interfaces, HDCP disable, then the reauth flag, TE_check and the
        /// poll-interval report. force is passed only to pll_set.
        /// </summary>
        public void TE_configure(uint force = 1)
        {
			print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));

            // For an MHL-type source, interrupts are masked and the TX control register is zeroed,
            // followed by a one-second wait, before titan_config_S runs. interface_set later
            // writes the final TX control value.
            if (g_mode == "source" && g_DEVICE != "HDMI")
            {
                FXintf.wregWrite(0x8400, 0x0); // INNER IRQ MASK				
                FXintf.wregWrite(0x708, 0x00); // disable RCP/RAP Rx interrupt
                Thread.Sleep(1000);
                FXintf.titan_config_S();
            }

            // Any g_VPG_EN other than 1, 2 or 3 leaves "NOPE", which makes vpg_set turn the
            // generator off.
            string timing = "NOPE";
            if (g_VPG_EN == 1)
            {
                timing = "480p"; // vpg
            }
            else if (g_VPG_EN == 2)
            {
                timing = "720p"; // vpg
            }
            else if (g_VPG_EN == 3)
            {
                timing = "1080p"; // vpg
            }

            // pll_set runs before vpg_set, so the clock for the selected timing is set up before
            // the generator is touched.
            pll_set(timing, force);
            vpg_set(timing);
            configure("");
            interface_set();

            if (g_mode == "source")
            {
                hdcp_disable(source);
                FXintf.wregWrite(0x5, 0x1); //support: source is bypass and sink is hdcp-enable
            }
            else if (g_mode == "sink")
            {
                hdcp_disable(sink);
                FXintf.wregWrite(0x5, 0x0); //support: source is bypass and sink is hdcp-enable
            }

            // Only bit 8 is cleared, and it is then replaced by g_REAUTH_REQ_OLD shifted into that
            // position. All other bits keep their current value.
            uint var = FXintf.wregRead(0x8) & 0xfffffeff; //REAUTH_REQ_OLD, 0:MHL1.0,1:MHL2.x
            var |= (g_REAUTH_REQ_OLD << 8);
            FXintf.wregWrite(0x8, var);

            TE_check();

            // Cleared on every call, so in sink mode it stays empty.
            g_ConfigureInfo = "";
            if (g_mode == "source")
            {
                // Any string other than "UnLock" must parse as an integer; otherwise
                // Convert.ToInt32 throws and the configuration stops here.
                string sync_freq = g_Clock.GetClockFreq(0x218);
                if (sync_freq != "UnLock")
                {
                    int freq = Convert.ToInt32(sync_freq);
                    uint poll_interval = FXintf.wregRead(source.regbase + TX_POLL_INTERVAL);
                    // The TX_POLL_INTERVAL register holds two 16-bit values. The
                    // CR_POLL_INTERVAL_SEL bit of the control register picks the upper half when
                    // set and the lower half when clear.
                    if (((FXintf.wregRead(source.regbase + C_RADDR) >> CR_POLL_INTERVAL_SEL) & 1) != 0)
                    {
                        poll_interval >>= 16;
                    }
                    else
                    {
                        poll_interval &= 0xffff;
                    }
                    // The chosen count is multiplied by 16 and then divided by freq × 1024. For
                    // example, a count of 256 becomes 4096, and with freq 100 that gives 4096 /
                    // 102400 = 0.04.
                    poll_interval <<= 4;
                    g_ConfigureInfo = String.Format("-- {0}: DDC Poll interval:{1}ms\r\n", g_mode, (double)poll_interval / (double)(freq * 1024));
                }
                else
                {
                    g_ConfigureInfo = String.Format("-- {0}: sync1AFreq is UnLock!!!\r\n", g_mode);
                }
            }
		}

        /// <summary>
        /// Any string other than "source", including null, returns sink.
        /// </summary>
        public devstruct get_dev(string device)
        {
            if (device == "source") return source;
            if (device == "sink") return sink;

            return sink;
        }

		/// <summary>
		/// Maps a source-side function index to a handler. Indices with a case below call a
		/// dedicated method and ignore dir and time; all other indices use FuncList.
		/// </summary>
		public uint TE_CallSourceFunc(uint funcIndx, string dir, devstruct dev, uint time = 0)
		{
			uint dummy;

			switch (funcIndx)
			{
				// These indices do nothing and report 0.
				case 33: // reserved ftn_reset_rx_cr
				case 44: // reserved ftn_source_stream_msg_manage
				case 45: // reserved ftn_source_stream_msg_manage_reauth
				case 49: // reserved ftn_set_adopter_id
					return 0;

				case 47: // ftn_videoon
					return VideoOn();
				case 48: // ftn_videomute
					return VideoMute(0);
				case 46:
					return ftn_set_skip_errormsg();

				case 34: // ftn_wait_sink_ready_disconnected
					return ftn_wait_sink_ready_disconnected();
				case 35: // ftn_set_smng_parallel
					return ftn_set_smng_parallel();

				case 36: // ftn_set_lv_check_not_RCVList
					return ftn_set_lv_check_not_RCVList();
				case 37: // ftn_wait_sink_done
					return ftn_wait_sink_done();
				case 38: // ftn_wait_sink_done_reauth
					return ftn_wait_sink_done_reauth(dev);
				case 39: // ftn_sourceWsink_end
					return ftn_sourceWsink_end();

				case 40: // ftn_check_not_RepeaterAuth_Send_ReceiverID_List
					return ftn_check_not_RepeaterAuth_Send_ReceiverID_List();

				case 41: // ftn_wait_sink_ready
					return ftn_wait_sink_ready();
                case 42: // ftn_wait_connected_3C_22
                    return ftn_wait_connected_3C_22();
				case 43: // reset_side_cr
					return reset_side_cr();
                case 29: // ftn_reset_side_info
                    return ftn_reset_side_info();
                case 30: // ftn_source_check_RxID_action
                    return ftn_source_check_RxID_action();
                case 31: // ftn_source_check_repeater_action
                    return ftn_source_check_repeater_action();
                case 32: // ftn_local_repeater_stream_manage
					// The value passed by reference is thrown away; only the return value reaches
					// the caller.
					dummy = 0;
					return ftn_source_repeater_stream_manage(ref dummy);
			}

            // This is the only path that passes dir, dev and time through. FuncList is indexed
            // directly by funcIndx.
            return FuncList[funcIndx](dir, dev, time);			
		}

		/// <summary>
		/// Runs the sink test at position funcIndx and returns its result. Index 0 runs run_sink,
		/// 32 runs sink_begin_test, and every unlisted index returns 1.
		/// </summary>
		public uint TE_CallSinkFunc(uint funcIndx, string excel_file_name, uint otp_num = 0, uint init_call = 1)
		{
			uint result = 0;
			switch (funcIndx)
			{
				// run_sink gets no init_call. Every numbered test from 1 to 31 does.
				case 0:
					result = run_sink(excel_file_name, otp_num);
					break;
				case 1:
					result = sink_1A_01(excel_file_name, otp_num, init_call);
					break;
				case 2:
					result = sink_1A_02(excel_file_name, otp_num, init_call);
					break;
				case 3:
					result = sink_1A_03(excel_file_name, otp_num, init_call);
					break;
				case 4:
					result = sink_1A_04(excel_file_name, otp_num, init_call);
					break;
				case 5:
					result = sink_1A_05(excel_file_name, otp_num, init_call);
					break;
				case 6:
					result = sink_1A_06(excel_file_name, otp_num, init_call);
					break;
				case 7:
					result = sink_1A_07(excel_file_name, otp_num, init_call);
					break;
				case 8:
					result = sink_1A_08(excel_file_name, otp_num, init_call);
					break;
				case 9:
					result = sink_1A_09(excel_file_name, otp_num, init_call);
					break;
				case 10:
					// Indices are positions, not test numbers: index 10 runs sink_1A_11T1, and
					// there is no entry for a 1A_10 test.
					result = sink_1A_11T1(excel_file_name, otp_num, init_call);
					break;
				case 11:
					result = sink_1A_11T2(excel_file_name, otp_num, init_call);
					break;
                case 12:
                    result = sink_1A_11T21(excel_file_name, otp_num, init_call);
                    break;
				case 13:
					result = sink_1A_11T3(excel_file_name, otp_num, init_call);
					break;
                case 14:
                    result = sink_1A_11T31(excel_file_name, otp_num, init_call);
                    break;
				case 15:
					result = sink_1A_12(excel_file_name, otp_num, init_call);
					break;
				case 16:
					result = sink_1A_13T1(excel_file_name, otp_num, init_call);
					break;
				case 17:
					result = sink_1A_13T2(excel_file_name, otp_num, init_call);
					break;
                case 18:
                    result = sink_1A_13T21(excel_file_name, otp_num, init_call);
                    break;
				case 19:
					result = sink_1B_01(excel_file_name, otp_num, init_call);
					break;
				case 20:
					result = sink_1B_02T1(excel_file_name, otp_num, init_call);
					break;
				case 21:
					result = sink_1B_02T2(excel_file_name, otp_num, init_call);
					break;
				case 22:
					result = sink_1B_03(excel_file_name, otp_num, init_call);
					break;
				case 23:
					result = sink_1B_04(excel_file_name, otp_num, init_call);
					break;
				case 24:
					result = sink_1B_05(excel_file_name, otp_num, init_call);
					break;
				case 25:
					result = sink_1B_06(excel_file_name, otp_num, init_call);
					break;
				case 26:
					result = sink_1B_07(excel_file_name, otp_num, init_call);
					break;
				case 27:
					result = sink_1B_08(excel_file_name, otp_num, init_call);
					break;
				case 28:
					result = sink_1B_09(excel_file_name, otp_num, init_call);
					break;
				case 29:
					result = sink_1B_10T0(excel_file_name, otp_num, init_call);
					break;
				case 30:
					result = sink_1B_10T1(excel_file_name, otp_num, init_call);
					break;
				case 31:
					result = sink_1B_10T2(excel_file_name, otp_num, init_call);
					break;
				case 32:
					result = sink_begin_test();
					break;
				default:
					result = 1;
					break;
			}

			return (result);
		}

        /// <summary>
        /// The repeater variant of the sink table. 1–23 run the 3A and 3B tests, 24–32 reuse 1A
        /// sink handlers, 33–50 run the 3C tests, and 51–57 are helpers. Unlisted indices return 1.
        /// </summary>
        public uint TE_CallRepeaterSinkFunc(uint funcIndx, string excel_file_name, uint otp_num = 0, uint init_call = 1)
        {
            uint result = 0;
            switch (funcIndx)
            {
                case 0: result = run_sink(excel_file_name, otp_num); break;
                case 1: result = sink_3A_01(excel_file_name, otp_num, init_call); break;
                case 2: result = sink_3A_02(excel_file_name, otp_num, init_call); break;
                case 3: result = sink_3A_03(excel_file_name, otp_num, init_call); break;
                case 4: result = sink_3A_04(excel_file_name, otp_num, init_call); break;
                case 5: result = sink_3A_05T1(excel_file_name, otp_num, init_call); break;
                case 6: result = sink_3A_05T2(excel_file_name, otp_num, init_call); break;
                case 7: result = sink_3A_05T21(excel_file_name, otp_num, init_call); break;
                case 8: result = sink_3A_05T3(excel_file_name, otp_num, init_call); break;
                case 9: result = sink_3A_05T31(excel_file_name, otp_num, init_call); break;
                case 10: result = sink_3A_06(excel_file_name, otp_num, init_call); break;
                case 11: result = sink_3A_07T1(excel_file_name, otp_num, init_call); break;
                case 12: result = sink_3A_07T2(excel_file_name, otp_num, init_call); break;
                case 13: result = sink_3A_07T21(excel_file_name, otp_num, init_call); break;

                case 14: result = sink_3B_01(excel_file_name, otp_num, init_call); break;
                case 15: result = sink_3B_02T1(excel_file_name, otp_num, init_call); break;
                case 16: result = sink_3B_02T2(excel_file_name, otp_num, init_call); break;
                case 17: result = sink_3B_03(excel_file_name, otp_num, init_call); break;
                case 18: result = sink_3B_04(excel_file_name, otp_num, init_call); break;
                case 19: result = sink_3B_05(excel_file_name, otp_num, init_call); break;
                case 20: result = sink_3B_06(excel_file_name, otp_num, init_call); break;
                case 21: result = sink_3B_07T0(excel_file_name, otp_num, init_call); break;
                case 22: result = sink_3B_07T1(excel_file_name, otp_num, init_call); break;
                case 23: result = sink_3B_07T2(excel_file_name, otp_num, init_call); break;

                // These entries call the same 1A handlers as TE_CallSinkFunc, but at different
                // indices: 24 here matches 9 there.
                case 24: result = sink_1A_09(excel_file_name, otp_num, init_call); break;
                case 25: result = sink_1A_11T1(excel_file_name, otp_num, init_call); break;
                case 26: result = sink_1A_11T2(excel_file_name, otp_num, init_call); break;
                case 27: result = sink_1A_11T21(excel_file_name, otp_num, init_call); break;
                case 28: result = sink_1A_11T3(excel_file_name, otp_num, init_call); break;
                case 29: result = sink_1A_11T31(excel_file_name, otp_num, init_call); break;
                case 30: result = sink_1A_13T1(excel_file_name, otp_num, init_call); break;
                case 31: result = sink_1A_13T2(excel_file_name, otp_num, init_call); break;
                case 32: result = sink_1A_13T21(excel_file_name, otp_num, init_call); break;

                case 33: result = sink_3C_11(excel_file_name, otp_num, init_call); break;
                case 34: result = sink_3C_12(excel_file_name, otp_num, init_call); break;
                case 35: result = sink_3C_13(excel_file_name, otp_num, init_call); break;
                case 36: result = sink_3C_14(excel_file_name, otp_num, init_call); break;
                case 37: result = sink_3C_15(excel_file_name, otp_num, init_call); break;
                case 38: result = sink_3C_16T1(excel_file_name, otp_num, init_call); break;
                case 39: result = sink_3C_16T2(excel_file_name, otp_num, init_call); break;
                case 40: result = sink_3C_17(excel_file_name, otp_num, init_call); break;
                case 41: result = sink_3C_18(excel_file_name, otp_num, init_call); break;
                case 42: result = sink_3C_19(excel_file_name, otp_num, init_call); break;
                case 43: result = sink_3C_20(excel_file_name, otp_num, init_call); break;
                case 44: result = sink_3C_21(excel_file_name, otp_num, init_call); break;
                case 45: result = sink_3C_23(excel_file_name, otp_num, init_call); break;
                case 46: result = sink_3C_24(excel_file_name, otp_num, init_call); break;
                case 47: result = sink_3C_25T0(excel_file_name, otp_num, init_call); break;
                case 48: result = sink_3C_25T1(excel_file_name, otp_num, init_call); break;
                case 49: result = sink_3C_25T2(excel_file_name, otp_num, init_call); break;
                case 50: result = sink_3C_25T3(excel_file_name, otp_num, init_call); break;

                // Each helper takes a different subset of the arguments; several ignore the file
                // name and init_call.
                case 51: result = side_rx_info_set(excel_file_name, otp_num, init_call); break;
                case 52: result = reset_side_rx_cr(); break;
                case 53: result = run_sink_repeater(excel_file_name, otp_num); break;
                case 54: result = side_rx_done(otp_num); break;
                case 55: result = sink_hdmi_disconnected(); break;
                case 56: result = set_side_rx_ready(); break;
                case 57: result = sink_begin_test(); break;

                default: result = 1; break;
            }

            return (result);
        }

        /// <summary>
        /// Sets the TX side to HDMI or MHL. Each register is written only if its current value
        /// differs. Any other device string changes nothing beyond the log line.
        /// </summary>
        public void tx_configure(string device)
        {
			print_log(String.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, device,""));

			uint TX_CTRL;

			if (device == "HDMI")
			{
				if (FXintf.wregRead(0x8105) != 0x6)
				{
					FXintf.wregWrite(0x8105, 0x6);
				}

				if (FXintf.wregRead(0x708) != 0x30)
				{
					FXintf.wregWrite(0x708, 0x30);
				}
			}
			else if (device == "MHL")
			{
				if (FXintf.wregRead(0x8105) != 0x406)
				{
					FXintf.wregWrite(0x8105, 0x406);
				}

				// The fields are added together, so they must not overlap: lane count minus one
				// goes in bits 2–3, the scrambler in bit 1, plus bit 4, bit 31 and 0x21. For
				// example, lane 3 with the scrambler on gives 0x8000003B.
				TX_CTRL = (uint)(0x21 + (1 << 31) + ((g_MHL_LANE - 1) << 2) + (g_Scrambler_EN << 1) + (1 << 4));

				if (FXintf.wregRead(0x708) != TX_CTRL)
				{
					FXintf.wregWrite(0x708, TX_CTRL);
				}
			}
		}

		/// <summary>
		/// Sets the RX side to HDMI or MHL in the same read-compare-write style as tx_configure.
		/// Any other device string changes nothing beyond the log line.
		/// </summary>
		public void rx_configure(string device)
		{
			print_log(String.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, device,""));
			uint RX_CTRL;
			uint RX_FPLL_DIV;

			if (device == "HDMI")
			{
				// When a change is needed, bit 3 is written high and then low, around the target
				// mode value; MHL mode below uses the same sequence.
				if (FXintf.wregRead(0x8205) != 0x4)
				{
					FXintf.wregWrite(0x8205, 0xc);
					FXintf.wregWrite(0x8205, 0x4);
				}

				if (FXintf.wregRead(0x707) != 0x11810)
				{
					FXintf.wregWrite(0x707, 0x11810);
				}
			}
			else if (device == "MHL")
			{
				uint MODE = 0x00000046;
				if (FXintf.wregRead(0x8205) != MODE)
				{
					FXintf.wregWrite(0x8205, MODE | (1 << 3));
					FXintf.wregWrite(0x8205, MODE);
				}
				// A g_MHL_FPLL_DIV of 0 means the divider is derived from the lane count: 1 lane
				// gives 3 and 3 lanes give 1. Any non-zero value is used as given.
				if (g_MHL_FPLL_DIV == 0)
				{
					if (g_MHL_LANE == 1)
					{
						RX_FPLL_DIV = 0x3;
					}
					else if (g_MHL_LANE == 3)
					{
						RX_FPLL_DIV = 0x1;
					}
					else
					{
						// This return comes after 0x8205 has already been switched to MHL mode, so
						// 0x707 keeps its previous value.
						print_result(String.Format("Error!!! MHL_LANE has to be betwen 1 or 3\r\n"));
						return;
					}
				}
				else
				{
					RX_FPLL_DIV = g_MHL_FPLL_DIV;
				}

				// For example, 1 lane with the scrambler off and divider 3 gives 0x10801 +
				// 0x80000000 + 0x3000 + 0x10 = 0x80013811.
				RX_CTRL = (uint)(0x10801 + (1 << 31) + (RX_FPLL_DIV << 12) + ((g_MHL_LANE - 1) << 2) + (g_Scrambler_EN << 1) + (1 << 4));

				if (FXintf.wregRead(0x707) != RX_CTRL)
				{
					FXintf.wregWrite(0x707, RX_CTRL);
				}
			}
		}

        /// <summary>
        /// Runs the clock check before check, forwarding core_check.
        /// </summary>
        public void TE_check(uint core_check = 0)
        {
			print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
			g_Clock.ClockCheck();
			check(core_check);
		}

		/// <summary>
		/// Sets ahb_sel 0x1000 above regbase and builds a new hdcp2xCAU on it. Because dev is
		/// passed by ref, the caller's variable is updated. The method always returns 0.
		/// </summary>
		public uint set_base_addr(FX2intf FXintf, uint regbase, ref devstruct dev)
		{
			dev.regbase = regbase;
			dev.ahb_sel = regbase + 0x1000;
			dev.CAU = new hdcp2xCAU(dev.ahb_sel, 0, FXintf, this);
			return 0;
		}

		/// <summary>
		/// Prepares the test engine for a run. It enables the side chosen by g_mode, measures the
		/// timer offset, and programs message and constant addresses for both devices. It returns
		/// 0, or the non-zero result of titan_configure.
		/// </summary>
		public uint init(string excel_file_name)
		{
			if (g_verbose != 0)
			{
				print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
			}			
						
			double time1 = 0;
			double time2 = 0;
			// Reset here so that a g_mode other than source or sink leaves the offset at 0, since
			// neither branch sets the times.
			g_TimerDiff=0;
            g_GapTime=0;

			if (g_mode == "source")
			{
				enable_te(source);
				disable_te(sink);

				timer_init(source);
				time2 = get_time_ms(source, REAL_TIME_ADDR);
				// DateTime ticks are 100 ns, so dividing by 10000 gives whole milliseconds since
				// year 1; the integer division drops the fraction before the value becomes a
				// double.
				DateTime currentTime = new DateTime();
                currentTime = System.DateTime.Now;
				time1 = currentTime.Ticks / 10000;
                print_log(String.Format("System Timer:{0}ms\r\n", time1));
                print_log(String.Format("source TE RTL Timer:{0}ms\r\n", time2));
			}
			else if (g_mode == "sink")
			{
				disable_te(source);
				enable_te(sink);

                if (g_DEVICE != "HDMI") {
                    sink_init("", 0, 1);
                }
				timer_init(sink);
				time2 = get_time_ms(sink, REAL_TIME_ADDR);
                time1 = System.DateTime.Now.Ticks / 10000;
                print_log(String.Format("System Timer:{0}ms\r\n", time1));
                print_log(String.Format("sink TE RTL Timer:{0}ms\r\n", time2));

				// g_Edid_Initialized is set after the first call, so later sink inits skip
				// edid_init.
				if (!g_Edid_Initialized) //EDID should be set by first sink init
				{
					edid_init();
					g_Edid_Initialized = true;
				}
			}
			// This is the offset to add to an engine timer reading to express it in host
			// milliseconds.
			g_TimerDiff=time1-time2;
			
            // Both devices are programmed the same way whatever g_mode is; the blocks for source
            // and sink must stay identical.
            devstruct dev;

            dev = source;

            if (RXMSGID_BUF_USE != 0)
            {
                rx_msg_buf_init(dev);
            }

            // Writes RESET with the TRIG_AUTO_CLEAR_EN bit to the control register before the
            // address tables are loaded.
            FXintf.wregWrite(dev.regbase + C_RADDR, (uint)(RESET + (1 << TRIG_AUTO_CLEAR_EN)));

            // The same 13-bit address goes into both halves of each message register. For example,
            // a base of 0x0123 is written as 0x01230123.
            for (int i = 0; i < SUPPORTED_MSG_KIND.Count(); i++)
            {
                FXintf.wregWrite((uint)(dev.regbase + MSG_REGBASE_ADDR[SUPPORTED_MSG_KIND[i]]),
                    (uint)((((msg_base_addr[SUPPORTED_MSG_KIND[i]]) & 0x1FFF) << 16) + ((msg_base_addr[SUPPORTED_MSG_KIND[i]]) & 0x1FFF)));
            }

            // The constant table is 11 words, each holding two 13-bit addresses with the first in
            // the upper half; the last word holds only one. Any address above 0x1FFF is truncated
            // by the mask.
            FXintf.AHBWrite(dev.ahb_sel, Const_addr, ((Rrx_addr & 0x1FFF) << 16) + (dkey0_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 4, ((DCPkpub_addr & 0x1FFF) << 16) + (Rn_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 8, ((RxInfo_addr & 0x1FFF) << 16) + (Receiver_ID_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 12, ((K_addr & 0x1FFF) << 16) + (Seq_num_V_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 16, ((Seq_num_M_addr & 0x1FFF) << 16) + (L_prime_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 20, ((M_prime_addr & 0x1FFF) << 16) + (RepeaterAuth_Stream_ID_Type_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 24, ((tmp_e_addr & 0x1FFF) << 16) + (tmp_n_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 28, ((tmp_addr & 0x1FFF) << 16) + (tmp_M_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 32, ((hmac_tmp_addr & 0x1FFF) << 16) + (res_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 36, ((hmac_result_addr & 0x1FFF) << 16) + (hmac_key_tmp_addr & 0x1fff));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 40, (hmac_buf_tmp_addr & 0x1fff));

            // This is a repeat of the source setup above, done for the sink.
            dev = sink;

            if (RXMSGID_BUF_USE != 0)
            {
                rx_msg_buf_init(dev);
            }

            FXintf.wregWrite(dev.regbase + C_RADDR, (uint)(RESET + (1 << TRIG_AUTO_CLEAR_EN)));

            for (int i = 0; i < SUPPORTED_MSG_KIND.Count(); i++)
            {
                FXintf.wregWrite((uint)(dev.regbase + MSG_REGBASE_ADDR[SUPPORTED_MSG_KIND[i]]),
                    (uint)((((msg_base_addr[SUPPORTED_MSG_KIND[i]]) & 0x1FFF) << 16) + ((msg_base_addr[SUPPORTED_MSG_KIND[i]]) & 0x1FFF)));
            }

            FXintf.AHBWrite(dev.ahb_sel, Const_addr, ((Rrx_addr & 0x1FFF) << 16) + (dkey0_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 4, ((DCPkpub_addr & 0x1FFF) << 16) + (Rn_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 8, ((RxInfo_addr & 0x1FFF) << 16) + (Receiver_ID_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 12, ((K_addr & 0x1FFF) << 16) + (Seq_num_V_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 16, ((Seq_num_M_addr & 0x1FFF) << 16) + (L_prime_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 20, ((M_prime_addr & 0x1FFF) << 16) + (RepeaterAuth_Stream_ID_Type_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 24, ((tmp_e_addr & 0x1FFF) << 16) + (tmp_n_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 28, ((tmp_addr & 0x1FFF) << 16) + (tmp_M_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 32, ((hmac_tmp_addr & 0x1FFF) << 16) + (res_addr & 0x1FFF));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 36, ((hmac_result_addr & 0x1FFF) << 16) + (hmac_key_tmp_addr & 0x1fff));
            FXintf.AHBWrite(dev.ahb_sel, Const_addr + 40, (hmac_buf_tmp_addr & 0x1fff));

			// Only an MHL-type source needs titan_configure. A non-zero result is returned at
			// once, skipping the 100 ms wait.
			if (g_mode == "source" && g_DEVICE != "HDMI")
			{
                uint ret = titan_configure();
				if (ret != 0)
				{
					return ret;
				}
				wait_ms(source, 100, 0);	// wait Rx initial done				
			}

            return (0);
        }
    }
}
