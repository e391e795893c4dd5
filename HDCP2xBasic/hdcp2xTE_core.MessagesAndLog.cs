/*
 * Drives single protocol messages between the test tool and a device through register reads and
 * writes, and routes the text this produces to a log window, a file or a memory buffer.
 * Per-message methods bump the shared g_MsgLine counter, then either start a transmit with
 * tx_msg_start and poll tx_msg_done_check, or wait for a header with rx_msg_header (which arms
 * rxmsg_header_received_irq) and poll rx_msg_payload until the payload size arrives. Error codes
 * are bit flags ORed together and decoded by print_error. Key helpers load Ks and Riv into
 * registers and derive dkey0, dkey1 and H through the device's CAU. createlogfile opens the shared
 * writer that print_result and print_log use, and msg_trig_init resets the line counter and dump
 * queues before a run.
 */
using System;
using System.Windows.Controls;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace HDCP2xBasic
{
    public partial class hdcp2xTE_core
    {
		/// TE for transmit message
        public uint AKE_Transmitter_Info(string dir, devstruct dev, uint time = 0)
        {
            // Every call counts one message line, even when dir is neither "tx" nor "rx"; that
            // number is printed left-aligned in a four-wide first column and later queued for the
            // message dump.
            g_MsgLine++;
            if (g_verbose != 0)
            {
                print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, ((dir == "tx") ? "->" : "<-"), dir, System.Reflection.MethodBase.GetCurrentMethod().Name, g_MsgLine));
            }

            uint error = 0;
            // With "tx" the message is started with the caller's delay, and the done check waits
            // up to g_ddc_time_out plus that delay; its error is returned, but the line is still
            // queued below.
            if (dir == "tx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                tx_msg_start((uint)msg_indx.AKE_Transmitter_Info, msg_size_name[(uint)msg_indx.AKE_Transmitter_Info], dev, time);
                error = tx_msg_done_check(dev, time);
            }
            else if (dir == "rx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                // A one-entry expected list makes rx_msg_header report any other received message
                // ID as Error_msg_header.
                System.Collections.ArrayList expected_msg = new System.Collections.ArrayList();
                uint received_msg_id = 0;

                expected_msg.Add(msg_indx.AKE_Transmitter_Info);
                error = rx_msg_header(expected_msg, ref received_msg_id, dev, g_time_out);
                // Returning here skips both the payload wait and the dump queue, so a failed
                // receive leaves no line number recorded for this message.
                if (error != 0)
					return error;

				// Payload
                error |= rx_msg_payload(dev, msg_size_name[(uint)msg_indx.AKE_Transmitter_Info], (uint)msg_indx.AKE_Transmitter_Info);
                if (error != 0)
					return error;
            }

			// Queued per message index so a later dump can match each message to the log line that
			// printed it; a dir other than tx or rx also reaches here with error 0.
			msgLineQueue[(uint)msg_indx.AKE_Transmitter_Info].Enqueue(g_MsgLine);		// for msg dump
            return error;
        }

        /// <summary>
        /// Same exchange as AKE_Transmitter_Info, using the AKE_Receiver_Info size, ID and payload
        /// register.
        /// </summary>
        public uint AKE_Receiver_Info(string dir, devstruct dev, uint time = 0)
        {
            g_MsgLine++;
            if (g_verbose != 0)
            {
                print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, ((dir == "tx") ? "->" : "<-"), dir, System.Reflection.MethodBase.GetCurrentMethod().Name, g_MsgLine));
            }

            uint error = 0;
            if (dir == "tx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                tx_msg_start((uint)msg_indx.AKE_Receiver_Info, msg_size_name[(uint)msg_indx.AKE_Receiver_Info], dev, time);
                error = tx_msg_done_check(dev, time);
            }
            else if (dir == "rx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                System.Collections.ArrayList expected_msg = new System.Collections.ArrayList();
                uint received_msg_id = 0;

                expected_msg.Add(msg_indx.AKE_Receiver_Info);
                error = rx_msg_header(expected_msg, ref received_msg_id, dev, g_time_out);
                if (error != 0)
					return error;

				// Payload
                error |= rx_msg_payload(dev, msg_size_name[(uint)msg_indx.AKE_Receiver_Info], (uint)msg_indx.AKE_Receiver_Info);
                if (error != 0)
					return error;
            }

			msgLineQueue[(uint)msg_indx.AKE_Receiver_Info].Enqueue(g_MsgLine);		// for msg dump
            return error;
        }

        /// <summary>
        /// Runs the AKE_Receiver_Info exchange in either direction but, unlike the two methods
        /// above, queues no line number for the dump.
        /// </summary>
        public uint Not_yet(string dir, devstruct dev, uint time = 0)
        {
            g_MsgLine++;
            if (g_verbose != 0)
            {
                print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, ((dir == "tx") ? "->" : "<-"), dir, System.Reflection.MethodBase.GetCurrentMethod().Name, g_MsgLine));
            }

            uint error = 0;
            if (dir == "tx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                tx_msg_start((uint)msg_indx.AKE_Receiver_Info, msg_size_name[(uint)msg_indx.AKE_Receiver_Info], dev, time);
                error = tx_msg_done_check(dev, time);
            }
            else if (dir == "rx")
            {
                print_log(string.Format("!!!NOT YET!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
                System.Collections.ArrayList expected_msg = new System.Collections.ArrayList();
                uint received_msg_id = 0;

                expected_msg.Add(msg_indx.AKE_Receiver_Info);
				error = rx_msg_header(expected_msg, ref received_msg_id, dev, g_time_out);
				if (error != 0)
					return error;

				// Payload
                error |= rx_msg_payload(dev, msg_size_name[(uint)msg_indx.AKE_Receiver_Info], (uint)msg_indx.AKE_Receiver_Info);
                if (error != 0)
					return error;
            }

            return error;
        }

        /// <summary>
        /// Counts and logs the call, then does no register access and returns 0 whatever dir is.
        /// </summary>
        public uint Not_allowed(string dir, devstruct dev, uint time = 0)
        {
            g_MsgLine++;
            if (g_verbose != 0)
            {
                print_log(string.Format("{4,-4}{0}{1}{2}::{3}\r\n", dev.DevName, ((dir == "tx") ? "->" : "<-"), dir, System.Reflection.MethodBase.GetCurrentMethod().Name, g_MsgLine));
            }

            uint error = 0;
            print_log(string.Format("!!!NOT Allowed!!!({0})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name));
            return error;
        }

        /// <summary>
        /// Ks is read as 16 bytes, most significant first: each register takes four bytes
        /// big-endian, Ks3 holding bytes 0-3 and Ks0 bytes 12-15. For example, bytes 0-3 of 01 02
        /// 03 04 put 0x01020304 into Ks3.
        /// </summary>
        private void Set_Ks(devstruct dev, byte[] Ks)
        {
            FXintf.wregWrite(dev.regbase + Ks0_ADDR, (uint)Ks[12] << 24 | (uint)Ks[13] << 16 | (uint)Ks[14] << 8 | (uint)Ks[15]);
			FXintf.wregWrite(dev.regbase + Ks1_ADDR, (uint)Ks[8]  << 24 | (uint)Ks[9]  << 16 | (uint)Ks[10] << 8 | (uint)Ks[11]);
			FXintf.wregWrite(dev.regbase + Ks2_ADDR, (uint)Ks[4]  << 24 | (uint)Ks[5]  << 16 | (uint)Ks[6]  << 8 | (uint)Ks[7] );
			FXintf.wregWrite(dev.regbase + Ks3_ADDR, (uint)Ks[0]  << 24 | (uint)Ks[1]  << 16 | (uint)Ks[2]  << 8 | (uint)Ks[3] );
        }
        /// <summary>
        /// Same layout for the 8-byte Riv: Riv1 takes bytes 0-3 and Riv0 takes bytes 4-7.
        /// </summary>
        private void Set_Riv(devstruct dev, byte[] Riv)
        {
			FXintf.wregWrite(dev.regbase + Riv0_ADDR, (uint)Riv[4] << 24 | (uint)Riv[5] << 16 | (uint)Riv[6] << 8 | (uint)Riv[7] );
			FXintf.wregWrite(dev.regbase + Riv1_ADDR, (uint)Riv[0] << 24 | (uint)Riv[1] << 16 | (uint)Riv[2] << 8 | (uint)Riv[3] );
        }
        /// <summary>
        /// Fills the first 16 bytes of buf with Rtx in bytes 0-7 and Rrx in bytes 8-15; buf must
        /// hold at least 16 bytes or BlockCopy throws. The hex dumps print only when
        /// g_interim_verbose allows.
        /// </summary>
        private void dkey_in(devstruct dev, ref byte[] buf)
        {
            FXintf.array_printf("Rtx", "null", Rtx, 0, 8, 8, g_interim_verbose);
            FXintf.array_printf("Rrx", "null", Rrx, 0, 8, 8, g_interim_verbose);
            if (g_DEVICE == "IIA")
            {
                Buffer.BlockCopy(Rtx, 0, buf, 0, 8);
                Buffer.BlockCopy(Rrx, 0, buf, 8, 8);
            }
            else
            {
                Buffer.BlockCopy(Rtx, 0, buf, 0, 8);
                Buffer.BlockCopy(Rrx, 0, buf, 8, 8);
            }
        }
        /// <summary>
        /// Derives two 16-byte dkeys by AES of the Rtx||Rrx block under Km, stores them in AHB
        /// memory and in Kd, then has the CAU compute H from the memory copies. Always returns 0.
        /// </summary>
        private uint H_calc(devstruct dev)
        {
            byte[] aes_key = new byte[16];
            byte[] dkey0_array = new byte[16];
            byte[] dkey1_array = new byte[16];

            dkey_in(dev, ref aes_key);
            aes_key[15] ^= 0x00;
            // dkey0 is computed from the block with its last byte as dkey_in left it.
            dev.CAU.cau_aes(Km, aes_key, ref dkey0_array, 0);
            FXintf.AHB_write_array(dev.ahb_sel, dkey0_addr, 16, dkey0_array);
			FXintf.AHB_mem_printf("dkey0", "null", dev.ahb_sel, dkey0_addr, 16, 8, 0, 0, g_interim_verbose);

			// dkey1
            aes_key[15] ^= 0x1;
            // This input differs from the dkey0 input only in bit 0 of byte 15, flipped just
            // above; a last byte of 0x5A, for example, becomes 0x5B.
            dev.CAU.cau_aes(Km, aes_key, ref dkey1_array, 0);
			FXintf.AHB_write_array(dev.ahb_sel, dkey1_addr, 16, dkey1_array);
			FXintf.AHB_mem_printf("dkey1", "null", dev.ahb_sel, dkey1_addr, 16, 8, 0, 0, g_interim_verbose);

            // Kd ends up with dkey0 in bytes 0-15 and dkey1 in bytes 16-31.
            Buffer.BlockCopy(dkey0_array, 0, Kd, 0, 16);
            Buffer.BlockCopy(dkey1_array, 0, Kd, 16, 16);
            // The CAU is given offsets, so each AHB address is cut to its low 13 bits (0 to
            // 0x1FFF). The IIA variant also takes lv_REPEATER; the other variant passes the RxCaps
            // and Rtx_TxCaps addresses instead.
            if (g_DEVICE == "IIA")
                dev.CAU.hmac_sha_H_IIAIrq(((uint)hmac_tmp_addr & 0x1fff), ((uint)dkey0_addr & 0x1fff), lv_REPEATER, ((uint)Rtx_addr & 0x1fff), ((uint)H_addr & 0x1fff), 0);
            else	// HDMI, 2.1
                dev.CAU.hmac_sha_H_HDMIIrq(((uint)hmac_tmp_addr & 0x1fff), ((uint)dkey0_addr & 0x1fff), ((uint)Rtx_addr & 0x1fff), ((uint)RxCaps_addr & 0x1fff), ((uint)Rtx_TxCaps_addr & 0x1fff), ((uint)H_addr & 0x1fff), 0);

            return 0;
        }

        /// <summary>
        /// Full send: clear the transmit FIFO, arm the message, then block until DDC_TX_BUSY drops
        /// or times out. wait_time reaches tx_msg_start as a float, so only whole units of delay
        /// can be requested here.
        /// </summary>
        public uint tx_msg(uint msg, uint msg_size, devstruct dev, uint wait_time)
        {
            if (g_verbose > 1)
            {
                print_log(string.Format("{4,-4}({0}ms){1}(0x{2:x},0x{3:x})\r\n", get_time_ms(dev, REAL_TIME_ADDR), System.Reflection.MethodBase.GetCurrentMethod().Name, dev.regbase, msg, ""));
            }

            ddc_tx_fifo_init(dev);
            tx_msg_start(msg, msg_size, dev, (float)wait_time);
            return (tx_msg_done_check(dev, wait_time));                  // Return 0 --> "No error" , not 0 --> "Error occurred"
        }

        public uint tx_msg_start(uint msg, uint msg_size, devstruct dev, float wait_time)
        {
            if (g_verbose > 1)
            {
                print_log(string.Format("{4,-4}({0}ms){1}(0x{2:x},0x{3:x})\r\n", get_time_ms(dev, REAL_TIME_ADDR), System.Reflection.MethodBase.GetCurrentMethod().Name, dev.regbase, msg, ""));
            }

            // The FIFO is cleared here too, so callers that use tx_msg_start directly, like the
            // AKE methods, need no separate reset.
            ddc_tx_fifo_init(dev);
            // A nonzero wait_time loads the delay counter and sets bit 31 of the trigger word;
            // zero writes the word without bit 31.
            if (wait_time != 0)
            {
                uint int_wait_time;
                uint float_wait_time;

                // The delay is stored in sixteenths: the whole part shifted left by 4 plus the
                // fraction times 16, truncated. For 2.5 that is 2<<4 = 32 plus 0.5*16 = 8, so 40
                // is written; anything finer than 1/16 is dropped.
                int_wait_time = (uint)wait_time << 4;	// Timer resolution : 62.5ns
                float_wait_time = (uint)((wait_time - (int)wait_time) * 16);
                FXintf.wregWrite(dev.regbase + TX_MSG_START_WAIT_TIME, int_wait_time + float_wait_time);
                // Trigger word layout: msg_size from bit 8 up, and the ID looked up in msg_id in
                // bits 0-7. With a delay, size 0x21 and ID 0x07 give 0x80002107.
                FXintf.wregWrite(dev.regbase + TXMSG_RADDR, (1u << 31) | msg_size << 8 | (msg_id[msg] & 0xFF)); // Register trigger
            }
            else
            {
                FXintf.wregWrite(dev.regbase + TXMSG_RADDR, msg_size << 8 | (msg_id[msg] & 0xFF));// Normal trigger, by Pin or Register, Here register trigger, wait_time = 0
            }
            return 0;
        }

        // For abnormal flow
        public uint tx_msg_ready_check(devstruct dev)
        {
            // A single connection check with no waiting; on disconnect it also turns polling off
            // before returning Error_hdmi_disconnected.
            if (check_hdmi_connected(dev) == 0)
            {
                print_result(string.Format("HDMI is disconnected!\r\n"));
                polling_off();
                return Error_hdmi_disconnected;
            }
            return 0;
        }

        /// <summary>
        /// Polls until the DDC_TX_BUSY status bit reads 0. The body runs once before the first
        /// status read, so a lost HDMI link is reported even if the bit is already clear.
        /// </summary>
        public uint tx_msg_done_check(devstruct dev, uint wait_time = 0)         // Done flag = DDC_TX_BUSY bit , Return : 0 --> Sucessfully done, not 0 --> Error occurred 
        {
            double start = get_time_ms(dev, REAL_TIME_ADDR);
            do
            {
                if (check_hdmi_connected(dev) == 0)
                {
                    print_result(string.Format("HDMI is disconnected!\r\n"));
                    polling_off();
                    return Error_hdmi_disconnected;
                }
                // The limit is g_ddc_time_out plus the caller's wait_time, giving a delayed start
                // extra room; g_ddc_time_out of 0 removes the limit, so the loop waits as long as
                // the bit stays set. On time out the FIFO is cleared and both payload and time-out
                // bits are returned.
                if ((get_time_ms(dev, REAL_TIME_ADDR) - start) > (g_ddc_time_out + wait_time) && g_ddc_time_out != 0)	// for DDC_TX_BUSY=0 time out
                {
                    ddc_tx_fifo_init(dev);
                    print_result(string.Format("Error: (Time out) DDC_TX_BUSY\r\n"));
                    return (Error_msg_payload | Error_ddc_time_out);
                }
            } while ((((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_DDC_TX_BUSY) & 0x1) == 0x1));
            return 0;
        }

        /// <summary>
        /// Waits for a message header, reads its ID into recevied_msg_id and checks it against msg,
        /// whose entries are msg_indx values. Returns 0 on a match, and also when msg is empty,
        /// since then nothing is compared.
        /// </summary>
        public uint rx_msg_header(System.Collections.ArrayList msg, ref uint recevied_msg_id, devstruct dev, double time_out = 10000, uint tag_no_change = 0, uint check_rx_done_flag = 1, uint check_video_encrypted = 0)
        {
            get_time_ms(dev, REAL_TIME_ADDR);

            uint error = 0;
            uint rechk_flag = 0, compare_rxmsg_header = 0;
            // Whatever the caller passes, the external done flag is not armed, so
            // rxmsg_header_received_irq never sets bit 30 from this path.
            check_rx_done_flag = 0;				// Not to check ExtDone, But to check AuthReq, Encrypttion stop

            if (msg.Count >= 1)
            {
                compare_rxmsg_header = 1;
            }

            // Any wait error (time out, disconnect, reauth request, encryption start) returns
            // before the ID register is read.
            error = rxmsg_header_received_irq(msg, dev, time_out, 1, check_rx_done_flag, compare_rxmsg_header, check_video_encrypted);
            if (error != 0) return error;
            if (g_verbose > 1)
            {
                print_log(string.Format("{3,-4}({0}ms){1}({2:X}))\r\n", get_time_ms(dev, REAL_TIME_ADDR), System.Reflection.MethodBase.GetCurrentMethod().Name, dev.regbase, ""));
            }

            // With the ID buffer in use the ID comes from the buffer data register, which is
            // cleared afterwards unless tag_no_change is nonzero; without it only the low 8 bits
            // of the chosen register are kept.
            if (RXMSGID_BUF_USE != 0)
            {
                recevied_msg_id = FXintf.wregRead(dev.regbase + RXMSGID_BUF_DATA_ADDR);
                if (tag_no_change == 0) rx_msg_header_clear(dev);
            }
            else
            {
                if (tag_no_change == 1) recevied_msg_id = FXintf.wregRead(dev.regbase + RXMSG_RADDR_WT_TAGCHANGE) & 0xFF;
                else recevied_msg_id = FXintf.wregRead(dev.regbase + RXMSG_RADDR) & 0xFF;
            }

            rechk_flag = compare_rxmsg_header;
            // Blank entries and index 0 are skipped; the first entry whose msg_id equals the
            // received ID clears the error. An expected list of {AKE_Receiver_Info} passes only
            // when msg_id[AKE_Receiver_Info] equals the ID read.
            for (int i = 0; i < msg.Count; i++)
            {
                if (!"".Equals(msg[i]) && Convert.ToInt32(msg[i]) != 0 && msg_id[Convert.ToInt32(msg[i])] == recevied_msg_id)
                {
                    rechk_flag = 0;
                    break;
                }
            }
            if (rechk_flag != 0)	// Error
            {
                error |= Error_msg_header;		// default case
                if (lv_Skip_ErrorMsg == 0)	print_result(string.Format("Error: expected_msg_name({0}", "".Equals(msg[0]) ? "null" : msg_name_by_ID[Convert.ToInt32(msg[0])]));
                for (int kk = 1; kk < msg.Count; kk++) if (lv_Skip_ErrorMsg == 0) print_result(string.Format(",{0}", "".Equals(msg[kk]) ? "null" : msg_name_by_ID[Convert.ToInt32(msg[kk])]));
                if (lv_Skip_ErrorMsg == 0) print_result(string.Format("),"));
                // IDs of 21 and above are not looked up in msg_name_by_ID; the message ends as
                // UNKNOWN, and this line prints even when lv_Skip_ErrorMsg is set.
                if (recevied_msg_id >= 21)	// Undefined msg_id
                {
                    print_result(string.Format("UNKNOWN message)\r\n"));
                    return error;
                }
                if (lv_Skip_ErrorMsg == 0)
                {
                    // An empty name for an ID below 21 falls back to printing the number.
                    if (msg_name_by_ID[recevied_msg_id] != "") print_result(string.Format("received_msg_name({0})\r\n", msg_name_by_ID[recevied_msg_id]));
                    else print_result(string.Format("received_msg_id({0})\r\n", recevied_msg_id));
                }
            }

            return error;
        }

        /// <summary>
        /// Spins until the low 16 bits of this message's received-size register reach size, so a
        /// larger count also counts as done. With g_ddc_time_out at 0 there is no limit. For size
        /// 33 it keeps polling while the register reads 32 and stops at 33.
        /// </summary>
        public uint rx_msg_payload(devstruct dev, uint size, uint msg_addr_indx)
        {
            // MSG_REGBASE_ADDR maps the msg_indx value to that message's received-size register.
            uint addr = dev.regbase + MSG_REGBASE_ADDR[msg_addr_indx];
            uint data;
            double start = get_time_ms(dev, REAL_TIME_ADDR);
            for (; ; )
            {
                data = FXintf.wregRead(addr) & 0xFFFF;	// received_size[15:0]
                if (data >= size)
                {
                    break;
                }
                else
                {
                    if ((get_time_ms(dev, REAL_TIME_ADDR) - start) > g_ddc_time_out && g_ddc_time_out != 0)	// for time out
                    {
                        print_result(string.Format("Error: (Time out) rx_msg_payload\r\n"));
                        return (Error_msg_payload | Error_ddc_time_out);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Buffered mode clears the ID by writing 0; otherwise the read itself clears the header,
        /// so its value is discarded.
        /// </summary>
        public uint rx_msg_header_clear(devstruct dev)
        {
            if (RXMSGID_BUF_USE != 0)
            {
                FXintf.wregWrite(dev.regbase + RXMSGID_BUF_DATA_ADDR, 0);
            }
            else
            {
                FXintf.wregRead(dev.regbase + RXMSG_RADDR);	// Cleared rx_msg_header
            }
            return 0;
        }

        /// <summary>
        /// In buffered mode the raw size register value is returned, so callers should test for
        /// nonzero rather than for 1.
        /// </summary>
        public uint check_rx_msg_header_received(devstruct dev)
        {
            if (RXMSGID_BUF_USE != 0)
            {
                return FXintf.wregRead(dev.regbase + RXMSGID_BUF_SIZE_ADDR);  // if received, return 1 otherewise return 0
            }
            else
            {
                return ((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_RXMSG_RECEIVED) & 0x1);  // if received, return 1 otherewise return 0
            }
        }

		/// enable interrupt checker for rx msg
        private uint rxmsg_header_received_irq(System.Collections.ArrayList msg, devstruct dev, double time_out, uint hdmi_discon_en, uint check_rx_done_flag, uint compare_rxmsg_header, uint check_video_encrypted = 0)
        {
            // Arms the hardware wait with one word: bit 31 enable, the time out in sixteenths in
            // the low 27 bits, bit 28 for time out, 29 for HDMI disconnect and 30 for the external
            // done flag. time_out 10000 gives 160000 (0x27100) in the low bits; larger products
            // are masked to 27 bits.
            uint int_enable = 0x80000000 | ((uint)(time_out * 16) & 0x7FFFFFF);
            if (time_out > 0) int_enable |= 0x10000000;
            if (hdmi_discon_en != 0) int_enable |= 0x20000000;
            if (check_rx_done_flag != 0) int_enable |= 0x40000000;

            uint loop = 0;
            uint return_val = 0;

            FXintf.wregWrite(dev.regbase + RXMSGID_BUF_DATA_ADDR, int_enable);
            // The loop ends when a header sits in the buffer (size register nonzero) or when an
            // interrupt or the encryption check sets loop; a header alone leaves return_val at 0.
            do
            {
                // This exit sets loop. The read of the buffer size below is ORed into loop, so
                // the exit set here is kept.
                if (check_video_encrypted != 0 && ((FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 0x1) == 1)	// HDCP_ENCRYPT_EN
                {
                    return_val = Error_hdcp_disable;
                    loop = 1;
                }

				// Practically not necessary to check every time, but checking is neccessary for error checking
				ulong intr_val = FXintf.interruptRead();             // interrupt bd indicated included

				// It should be here for checking of REAUTH is needed before receiving msg
				loop |= FXintf.wregRead(dev.regbase + RXMSGID_BUF_SIZE_ADDR);	// icurrent int_enable bit is removed from buffer when read

                // Interrupt bits are tested in a fixed order, REAUTH_REQ (31), time out (28),
                // disconnect (29), done flag (30), so when several are set at once only the first
                // decides the error.
                if (((intr_val >> 31) & 0x1) == 0x1)	 //  interrupt received by REAUTH_REQ Rising
                {
                    print_log(string.Format("(rxstatus): REAUTH_REQ flag asserted\r\n"));
                    polling_off();						 // Automatic interrupt clear
                    return_val = Error_hdmi_disconnected;// Error_hdmi_disconnected, Patch for REAUTH_REQ , otherwise other interupt errors could happend
                    loop = 1;
                }
                else if (((intr_val >> 28) & 0x1) == 0x1)	// interrupt received by Sink Timed out
                {
                    if (compare_rxmsg_header != 0)
                    {
                        if (lv_Skip_ErrorMsg == 0)
                        {
                            print_result(string.Format("Error(rxmsg_header): (Time out) rxmsg_header({0}", msg[0]));
                        }

                        // These extra expected entries print even when lv_Skip_ErrorMsg is set.
                        for (int kk = 1; kk < msg.Count; kk++)
                        {
                            print_result(string.Format(",{0}", msg[kk]));
                        }

                        if (lv_Skip_ErrorMsg == 0)
                        {
                            print_result(string.Format(") not received in {0}ms\r\n", time_out));
                        }
                    }
                    else
                    {
                        if (lv_Skip_ErrorMsg == 0)
                        {
                            print_result(string.Format("Error(rxmsg_header): Message not received in {0}ms\r\n", time_out));
                        }
                    }
                    return_val = Error_msg_header;
                    loop = 1;
                }
                else if (((intr_val >> 29) & 0x1) == 0x1)	// interrupt received by HDMI Disconnected
                {
                    print_log(string.Format("(rxmsg_header): HDMI link disconnected\r\n"));
                    polling_off();
                    return_val = Error_hdmi_disconnected;
                    loop = 1;
                }
                else if (((intr_val >> 30) & 0x1) == 0x1)	// interrupt received by external rx_done_flag
                {
                    print_log(string.Format("(rxmsg_header): External Rx done flag asserted\r\n"));
                    return_val = Error_rx_done_flag;
                    loop = 1;
                }
            } while (loop == 0);

            //Release buffer I have to disable interrupt and ready to check msg_header
            FXintf.wregWrite(dev.regbase + RXMSGID_BUF_DATA_ADDR, (1u << 31) | (1u << 27));

            // return_val is 0 only when the header arrived with no event in the same pass; the
            // release word above is written on every path, since the loop has no early return.
            return return_val;
        }

        /// <summary>
        /// Zeroes the buffer size register that check_rx_msg_header_received and the header wait
        /// both read.
        /// </summary>
        public uint rx_msg_buf_init(devstruct dev)		// Message data buffer clear
        {
            if (g_verbose != 0)
            {
                print_log(string.Format("{2,-4}{0} {1}\r\n", dev.DevName, System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            }

            FXintf.wregWrite(dev.regbase + RXMSGID_BUF_SIZE_ADDR, 0);         // Clean buffer size value
            return 0;
        }

        public uint wait_key_in()
        {
            return 0;
        }

        public uint program_download()
        {
            return 0;
        }
        public uint program_download_core(devstruct dev)
        {
            return 0;
        }

        public uint mem_test(devstruct dev)
        {
            return 0;
        }

        /// <summary>
        /// In real-time mode any text buffered earlier goes out first, to the window on its UI
        /// thread through a blocking Dispatcher.Invoke and to RESULT_FILE, and the buffer is
        /// emptied only when a file is open. Otherwise text just accumulates in g_result_buf until
        /// a later real-time call flushes it.
        /// </summary>
        public uint print_result(string des)	// user defined
        {
            if (g_realtime_log == true)
            {
                if (s_logwin != null)
                {
                    s_logwin.Dispatcher.Invoke(DispatcherPriority.DataBind,
						  new Action(delegate
						  {
						  	s_logwin.AppendText(string.Format("{0}{1}", g_result_buf, des));
						  }));
                }
                if (RESULT_FILE != null)
                {
                    RESULT_FILE.Write(string.Format("{0}{1}", g_result_buf, des));
                    g_result_buf.Clear();
                }
            }
            else
            {
                g_result_buf.Append(des);
            }
            return 0;
        }
        /// <summary>
        /// Each flag is tested separately, so a combined code prints one line per bit; the time out
        /// from tx_msg_done_check, Error_msg_payload | Error_ddc_time_out, prints two lines.
        /// </summary>
        public uint print_error(uint id)	// print ID number
        {
            if ((id & Error_msg_header) != 0)			print_result(string.Format("Detect Error_msg_header          \r\n"));
            if ((id & Error_msg_payload) != 0)			print_result(string.Format("Detect Error_msg_payload         \r\n"));
            if ((id & Error_ddc_time_out) != 0)			print_result(string.Format("Detect Error_ddc_time_out        \r\n"));
            if ((id & Error_hdmi_disconnected) != 0)	print_result(string.Format("Detect Error_hdmi_disconnected   \r\n"));
            if ((id & Error_hdmi_connected) != 0)		print_result(string.Format("Detect Error_hdmi_connected      \r\n"));
            if ((id & Error_rx_done_flag) != 0)			print_result(string.Format("Detect Error_rx_done_flag        \r\n"));
            if ((id & Error_time_check) != 0)			print_result(string.Format("Detect Error_time_check          \r\n"));
            if ((id & Error_sink_test) != 0)			print_result(string.Format("Detect Error_sink_test           \r\n"));
            if ((id & Error_video_running) != 0)		print_result(string.Format("Detect Error_video_running       \r\n"));
            if ((id & Error_hdcp_enable) != 0)			print_result(string.Format("Detect Error_hdcp_enable         \r\n"));
            if ((id & Error_hdcp_disable) != 0)			print_result(string.Format("Detect Error_hdcp_disable        \r\n"));
            if ((id & Error_check_repeater) != 0)		print_result(string.Format("Detect Error_check_repeater      \r\n"));
            if ((id & Error_wait_connected_3C_22) != 0) print_result(string.Format("Detect Error_wait_connected_3C_22\r\n"));
            if ((id & Error_sink_done_reauth) != 0)		print_result(string.Format("Detect Error_sink_done_reauth    \r\n"));
            if ((id & Error_source_test) != 0)			print_result(string.Format("Detect Error_source_test         \r\n"));
            if ((id & Error_undef_RxID) != 0)			print_result(string.Format("Detect Error_undef_RxID          \r\n"));
            if ((id & Error_receive_illegal_msgID) != 0)print_result(string.Format("Detect Received illegal message  \r\n"));
            if ((id & Error_RxInfo) != 0)				print_result(string.Format("Detect Error_RxInfo  \r\n"));
            if ((id & Error_wait_connected_3C_25) != 0) print_result(string.Format("Detect Error_wait_connected_3C_25  \r\n"));
            return 0;
        }
        /// <summary>
        /// Same routing as print_result but to LOG_FILE; after createlogfile both names refer to
        /// one writer, so logs and results land in one file in call order.
        /// </summary>
        public void print_log(string des)	// user defined
        {
            if (g_realtime_log == true)
            {
                if (s_logwin != null)
                {
                    s_logwin.Dispatcher.Invoke(DispatcherPriority.DataBind,
						  new Action(delegate
						  {
						  	s_logwin.AppendText(string.Format("{0}{1}", g_result_buf, des));
						  }));
                }

                if (LOG_FILE != null)
                {
                    LOG_FILE.Write(string.Format("{0}{1}", g_result_buf, des));
                    g_result_buf.Clear();
                }
            }
            else
            {
                g_result_buf.Append(des);
            }
        }
        /// <summary>
        /// Closes both writers and nulls them, then drops any unflushed buffered text; later
        /// real-time output reaches only the window.
        /// </summary>
        public void release()
        {
            if (RESULT_FILE != null)
            {
                RESULT_FILE.Close();
                RESULT_FILE = null;
            }
            if (LOG_FILE != null)
            {
                LOG_FILE.Close();
                LOG_FILE = null;
            }
            g_result_buf.Clear();
        }

        public void SetLogPath(string path)
        {
            // A null path is ignored and the previous one kept; the setters below follow the same
            // rule.
            if (path != null) LogPath = path;
        }
        public string GetLogPath()
        {
            return LogPath;
        }
        public string GetLogFileName()
        {
            return LogfileName;
        }
        public string GetCfgPath()
        {
            return CfgPath;
        }

        /// <summary>
        /// Opens a fresh log at LogPath\LogDir\LogfileName, closing any previous writer first.
        /// LogPath must be set: if it is null the directory string stays null and CreateDirectory
        /// throws. A null name keeps the last file name.
        /// </summary>
        public void createlogfile(string name)		// createlogfile()
        {
            string LogDirectory = null;
            release();
            if (name != null) LogfileName = name;
            if (LogPath != null) LogDirectory = @LogPath + @"\" + LogDir ;

		    // check directory existance
            if (!System.IO.Directory.Exists(LogDirectory)) System.IO.Directory.CreateDirectory(LogDirectory);
            LogDirectory = LogDirectory + @"\" + LogfileName;

            // The file is truncated, and AutoFlush pushes each write to the file without an
            // explicit Flush.
            RESULT_FILE = new StreamWriter(LogDirectory, false);	// Overwrite
            RESULT_FILE.AutoFlush = true;
            // Results and logs share this single writer.
            LOG_FILE = RESULT_FILE;
            if (g_result_buf == null) g_result_buf = new StringBuilder("", 1000);
        }

        public void SetCompanyName(string name)
        {
            if (name != null) g_CompanyName = name;
        }
        public string GetCompanyName()
        {
            return g_CompanyName;
        }

        public void SetDeviceType(string type)
        {
            if (type != null) g_DeviceType = type;
        }
        public string GetDeviceType()
        {
            return g_DeviceType;
        }

        public void SetProductModelNumber(string productmodel)
        {
            if (productmodel != null) g_ProductModelNumber = productmodel;
        }
        public string GetProductModelNumber()
        {
            return g_ProductModelNumber;
        }

        public void SetProductDescription(string productdesc)
        {
            if (productdesc != null) g_ProductDescription = productdesc;
        }
        public string GetProductDescription()
        {
            return g_ProductDescription;
        }

        public void SetSWFWRevision(string swfwrevision)
        {
            if (swfwrevision != null) g_FWSWRevision = swfwrevision;
        }
        public string GetSWFWRevision()
        {
            return g_FWSWRevision;
        }
        /// <summary>
        /// Resets per-run message state; call it before a message sequence so line numbers restart
        /// at 1 and the dump queues start empty.
        /// </summary>
        public uint msg_trig_init(devstruct dev)
        {
            print_log(string.Format("{2,-4}{0}({1})\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, dev.DevName, ""));

            // Pulses the trigger-init bit by writing it with SET and then with RESET.
            FXintf.wregWrite(dev.regbase + C_RADDR, SET | (1u << CR_MSG_TRIG_INIT));
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1u << CR_MSG_TRIG_INIT));
            g_MsgLine = 0;

            // Message dumping is switched on only in source mode.
            if (g_mode == "source")
            {
                g_bMsgDump = true;
            }
            else
            {
                g_bMsgDump = false;
            }

            // Clears queues 0 to 20, matching the ID bound of 21 used in rx_msg_header.
            for (int i = 0; i < 21; i++)
            {
                msgLineQueue[i].Clear();
            }

            return 0;
        }

        /// <summary>
        /// Returns the trigger size register unmasked.
        /// </summary>
        public uint msg_trig_size(devstruct dev)
        {
            uint buf;
            buf = FXintf.wregRead(dev.regbase + MSG_TRIG_SIZE);
            return buf;
        }
    }
}
