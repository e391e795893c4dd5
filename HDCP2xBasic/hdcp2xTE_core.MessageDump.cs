/*
 * Turns a device's hardware trigger buffer into a readable message log, and toggles HPD while
 * watching the encryption status bit. msg_trig_dump reads each buffered word and sorts it by its
 * flag bits into status, timestamp, event, message-header or payload words. Payload bytes go to
 * msg_trig_dump_parser, which prints field labels and line breaks per message type and appends
 * decoded fields to a text buffer; msg_trig_dump prints that buffer when the next header or event
 * arrives or when the dump ends. hpd calls hpd_core in SET/RESET pairs and carries the last seen
 * encryption bit from one call to the next.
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
        /// This numbering is what the header byte in the trigger buffer is compared against:
        /// msg_trig_dump_parser switches on these values, and msg_trig_dump checks
        /// RepeaterAuth_Send_ReceiverID_List by it.
        /// </summary>
        enum msg_indx
        {
            Zero_message = 0,
            Null_message = 1,
            //--------------------------
            // Authentication Messages
            //--------------------------
            AKE_Init = 2,
            AKE_Send_Cert = 3,
            AKE_No_Stored_km = 4,
            AKE_Stored_km = 5,
            AKE_Send_rrx = 6,
            AKE_Send_H_prime = 7,
            AKE_Send_Pairing_Info = 8,
            LC_Init = 9,
            LC_Send_L_prime = 10,
            SKE_Send_Eks = 11,
            RepeaterAuth_Send_ReceiverID_List = 12,
            RTT_Ready = 13,
            RTT_Challenge = 14,
            RepeaterAuth_Send_Ack = 15,
            RepeaterAuth_Stream_Manage = 16,
            RepeaterAuth_Stream_Ready = 17,
            Receiver_AuthStatus = 18,
            AKE_Transmitter_Info = 19,
            AKE_Receiver_Info = 20,
            MAX_SIZE = 21
        };

        /// <summary>
        /// Delegate shape taking a direction string, a device and an optional time that defaults to
        /// 0.
        /// </summary>
        private delegate UInt32 pFunc(string dir, hdcp2xTE_core.devstruct dev, UInt32 time = 0);

        #region HDCP2.X Register Map
        /// <summary>
        /// Describes one device as seen by the dump code: DevName is compared with source.DevName
        /// to tell whether the source is being dumped, and regbase is the base added to every
        /// register offset.
        /// </summary>
        public struct devstruct
        {
            public string DevName;
            public UInt32 regbase, ahb_sel;
            public hdcp2xCAU CAU;
        };

        #endregion
        
        
        /// <summary>
        /// Reads the trigger buffer and logs its contents, returning 1 if a
        /// RepeaterAuth_Send_ReceiverID_List was seen while the latest two-byte status word fails
        /// the ready check, and 0 otherwise. print_num is the number of payload bytes per printed
        /// line before a wrap.
        /// </summary>
        public UInt32 msg_trig_dump(devstruct dev, UInt32 print_num = 16)
        {
            print_log(string.Format("{2,-4}{0}({1})\r\n", MethodBase.GetCurrentMethod().Name, dev.DevName, ""));
            UInt32 data, result;
            UInt32 pre_timestamp = 0;
            UInt32 timestamp_cnt = 0;
            UInt32 timestamp = 0;
            UInt32 print_line_cnt = 0;
            UInt32 msg_header = 0;
            UInt32 payload_cnt = 0;
            UInt32 ret = 0;
            string str = "";
            byte[] DataBuf = new byte[2];
            UInt32 BufIndx = 0;
            UInt32 RxStat = 0;
            UInt32 LengthHB = 0;
            UInt32 LengthHBCnt = 0;
            // bCfgReady is set once a header with a known name has been printed; while it is set,
            // RxStatus lines are appended to str so that they appear after the pending payload
            // instead of in the middle of it.
            bool bCfgReady = false;
            bool bVTimingDetect = false;
            // This flag starts true only when dumping the source device; for other devices it
            // becomes true once a version-register word is read, and while it stays false every
            // RxStatus line is followed by a warning.
            bool bSRCTKNCHKON = (dev.DevName == source.DevName);

            // result is used as the number of words to read from the buffer in the loop below.
            result = msg_trig_size(dev);
            print_log(string.Format("-- =================================================\r\n"));
            print_log(string.Format("-- {0}: Start Trigger buf dump({1})\r\n", dev.DevName, result));
            print_log(g_ConfigureInfo);
            print_log(string.Format("-- =================================================\r\n"));



            // This control-register write is issued once, before any buffer word is read.
            FXintf.wregWrite(dev.regbase + C_RADDR, RESET | (1U << TRIG_AUTO_CLEAR_EN));

            do
            {
                for (UInt32 i = 0; i < result; i++)
                {
                    // Each read is preceded by a write of 0 to the same data register, so the pair
                    // is kept together for every word.
                    FXintf.wregWrite(dev.regbase + MSG_TRIG_DATA, 0);

                    data = FXintf.wregRead(dev.regbase + MSG_TRIG_DATA);
                    // Bit 11 set marks a status word. Within it, bit 10 clear with bit 9 clear
                    // carries one byte of a 16-bit status value, bit 10 clear with bit 9 set
                    // carries a flag word, and bit 10 set carries a video-timing report.
                    if (((data >> 11) & 0x1) == 0x1)
                    {
                        if (((data >> 10) & 0x1) == 0x0)
                        {
                            if (((data >> 9) & 0x1) == 0)
                            {
                                // Because bit 9 is 0 on this path, RxStat can only be 0 or 1 here:
                                // it is bit 8, which selects the "DDC Polling DUT" or "TE" wording
                                // later.
                                RxStat = (data >> 8) & 0x3;
                                if (LengthHBCnt == 0)
                                {
                                    // The two bytes are assembled high byte first. For example,
                                    // bytes 0x04 then 0x22 give LengthHB 0x0422. Further bytes are
                                    // ignored until a timestamp resets LengthHBCnt to 0.
                                    LengthHB = data & 0xff;
                                    ++LengthHBCnt;
                                }
                                else if (LengthHBCnt == 1)
                                {
                                    LengthHB = (LengthHB << 8) + (data & 0xff);
                                    ++LengthHBCnt;
                                }
                            }
                            else
                            {
                                if (((data >> 8) & 0x1) == 0x0)
                                {
                                    // This flag suppresses the time suffix of the next timestamp
                                    // that is not tied to a status value, after which it is
                                    // cleared.
                                    bVTimingDetect = true;
                                }
                                else
                                {
                                    bSRCTKNCHKON = true;
                                    print_log(string.Format("-- Read HDCP2Version Register: {0:x2}", (data & 0xff)));
                                }
                            }
                        }
                        else if (((data >> 10) & 0x1) == 0x1)
                        {
                            if ((data & 0x1) != 0)
                            {
                                print_log(string.Format("-- +++ Video Timing Detected: "));
                            }
                            else
                            {
                                print_log(string.Format("-- --- Video Timing Not Detected: "));
                            }
                        }
                    }
                    else
                    {
                        // A timestamp arrives as four bytes, most significant first, each in a
                        // word with bit 10 set and bits 8–9 equal to 1. For example, bytes 00 00
                        // 01 40 give 0x140 = 320.
                        if (((data >> 10) & 0x1) == 0x1 && ((data >> 8) & 0x3) == 0x1)
                        {
                            timestamp = (timestamp << 8) | (data & 0xff);
                            ++timestamp_cnt;

                            if (timestamp_cnt >= 4)
                            {
                                // Timestamps are in units of 1/16 ms; they are printed as
                                // value/16.0, and g_GapTime is scaled by 16 to match. For example,
                                // 320 with g_GapTime 0 prints as 20ms.
                                timestamp -= (UInt32)(g_GapTime * 16);
                                // When both status bytes have arrived, the timestamp belongs to
                                // that status value, and a line naming its source is printed
                                // directly, or appended to str while a message payload is still
                                // pending.
                                if (LengthHBCnt >= 2)
                                {
                                    if (bCfgReady == false)
                                    {
                                        if (RxStat == 0)
                                        {
                                            print_log(string.Format("-- DDC Polling DUT RxStatus 0x{0:x4}  ", LengthHB));
                                        }
                                        else
                                        {
                                            print_log(string.Format("-- TE RxStatus 0x{0:x4}  ", LengthHB));
                                        }
                                    }
                                    else
                                    {
                                        if (RxStat == 0)
                                        {
                                            str += string.Format("-- DDC Polling DUT RxStatus 0x{0:x4}  ", LengthHB);
                                        }
                                        else
                                        {
                                            str += string.Format("-- TE RxStatus 0x{0:x4}  ", LengthHB);
                                        }
                                    }
                                }
                                // The +ms delta is measured against pre_timestamp. That is only
                                // updated by timestamps without a status value, so status lines
                                // are timed relative to the last such event.
                                if (LengthHBCnt >= 2)
                                {
                                    if (bCfgReady == false)
                                    {
                                        print_log(string.Format("({0}ms(+{1}ms))\r\n", timestamp / 16.0, (timestamp - pre_timestamp) / 16.0));
                                        if (bSRCTKNCHKON == false)
                                        {
                                            print_log(string.Format("-- Warning DUT should read HDCP2Version Register before authentication\r\n", LengthHB));
                                        }
                                    }
                                    else
                                    {
                                        str += string.Format("({0}ms(+{1}ms))\r\n", timestamp / 16.0, (timestamp - pre_timestamp) / 16.0);
                                        if (bSRCTKNCHKON == false)
                                        {
                                            str += string.Format("-- Warning DUT should read HDCP2Version Register before authentication\r\n", LengthHB);
                                        }
                                    }
                                }
                                else
                                {
                                    if (bVTimingDetect == false)
                                    {
                                        print_log(string.Format("({0}ms(+{1}ms))\r\n", timestamp / 16.0, (timestamp - pre_timestamp) / 16.0));
                                    }
                                    bVTimingDetect = false;
                                }
                                // Resetting LengthHBCnt here lets the next status value start
                                // again from its high byte.
                                if (LengthHBCnt >= 2)
                                {
                                    LengthHBCnt = 0;
                                }
                                else
                                {
                                    pre_timestamp = timestamp;
                                }
                                timestamp = 0;
                                timestamp_cnt = 0;
                            }
                        }
                        else
                        {
                            // A non-timestamp word arriving after one to three timestamp bytes
                            // means the 32-bit value is incomplete, so the partial value is
                            // reported and discarded.
                            if (timestamp_cnt < 4 && timestamp_cnt > 0)
                            {
                                print_log(string.Format("\r\n!!!Missing timer value (4-time_cnt)\r\n"));
                            }
                            timestamp = 0;
                            timestamp_cnt = 0;
                        }

                        // Bit 10 marks an event word, and every timestamp byte also reaches this
                        // block. A pending payload line and its decoded text are printed first, so
                        // the payload appears with its byte count before the event.
                        if (((data >> 10) & 0x1) == 0x1)
                        {
                            if (print_line_cnt != 0)
                            {
                                print_log(string.Format("({0})\r\n{1}\r\n", payload_cnt, str));
                                bCfgReady = false;
                                payload_cnt = 0;
                                str = "";
                                print_line_cnt = 0;
                            }
                            if (((data >> 8) & 0x3) == 0x0)
                            {

                                // The wording depends on g_mode: in "source" mode HPD changes are
                                // attributed to the DUT, otherwise to the TE. In both modes a
                                // rising HPD enables g_bMsgDump, which gates the message-name
                                // lookup below.
                                if (g_mode == "source")
                                {
                                    if ((data & 0x1) != 0)
                                    {
                                        print_log(string.Format("-- +++ DUT has asserted HPD: "));
                                        g_bMsgDump = true;
                                    }
                                    else
                                    {
                                        print_log(string.Format("-- --- DUT has de-asserted HPD: "));
                                    }
                                }
                                else
                                {
                                    if ((data & 0x1) != 0)
                                    {
                                        print_log(string.Format("-- +++ TE has asserted HPD: "));
                                        g_bMsgDump = true;
                                    }
                                    else
                                    {
                                        print_log(string.Format("-- --- TE has de-asserted HPD: "));
                                    }	
                                }
                            }
                            if (((data >> 8) & 0x3) == 0x2)
                            {
                                if ((data & 0x1) != 0)
                                {
                                    print_log(string.Format("-- XXX HDCP Encryption Enabled: "));
                                }
                                else
                                {
                                    print_log(string.Format("-- OOO HDCP Encryption Disabled: "));
                                }
                            }
                            if (((data >> 8) & 0x3) == 0x3)
                            {
                                print_log(string.Format("-- DDC Read 0x{0:x} Addr:", data & 0xff));
                            }
                        }
                        else if (((data >> 8) & 0x1) == 0x1)
                        {
                            // The previous message is printed with its payload count here, whether
                            // or not a line is in progress, so each header starts a fresh block
                            // and payload_cnt restarts at 0.
                            if (print_line_cnt != 0 || payload_cnt != 0)
                            {
                                print_log(string.Format("({0})\r\n{1}\r\n", payload_cnt, str));
                                bCfgReady = false;
                                payload_cnt = 0;
                                str = "";
                                print_line_cnt = 0;
                            }

                            msg_header = data & 0xff;
                            string name = "    ";
                            // A queued line name is taken only when message dump is enabled, the
                            // ID is within msg_name_by_ID, it has a name and its queue is not
                            // empty. Otherwise four spaces keep the column alignment.
                            if (msg_header < msg_name_by_ID.Count<string>() && g_bMsgDump == true && msg_name_by_ID[msg_header] != "" && msgLineQueue[msg_header].Count > 0)
                            {
                                name = string.Format("{0,-4}", msgLineQueue[msg_header].Dequeue());
                            }

                            if (((data >> 9) & 0x1) == 0x1)
                            {
                                print_log(string.Format("\r\n{0}tx: ", name));
                            }
                            else
                            {
                                print_log(string.Format("\r\n{0}rx: ", name));
                            }

                            if (msg_header < msg_name_by_ID.Count<string>())
                            {
                                // The ready check uses the last assembled status value: it reports
                                // an error when it came from DUT polling (RxStat 0), has a nonzero
                                // value in its low six bits and has bit 10 (0x0400) clear.
                                if (msg_header == (int)msg_indx.RepeaterAuth_Send_ReceiverID_List &&
                                    RxStat == 0 &&
                                    ((LengthHB & 0x3F) != 0) &&
                                    ((LengthHB & 0x0400) == 0))
                                {
                                    print_log(string.Format("\r\nError: Ready Bit of RxStatus Register must be set for RepeaterAuth_Send_ReceiverID_List!!\r\n"));
                                    ret = 1;
                                }

                                if (msg_name_by_ID[msg_header] != "")
                                {
                                    print_log(string.Format("{0}: ", msg_name_by_ID[msg_header]));
                                    bCfgReady = true;
                                }
                                else
                                {
                                    print_log(string.Format("Undefined Message ID({0}): ", msg_header));
                                }
                            }
                            else
                            {
                                print_log(string.Format("Undefined Message ID({0}): ", msg_header));
                            }

                        }
                        else
                        {
                            // Wraps the payload after print_num bytes per line; the parser may
                            // also reset print_line_cnt at field ends.
                            if (print_line_cnt >= print_num)
                            {
                                print_log(string.Format("\r\n    ")); print_line_cnt = 0;
                            }
                            // inline parsing.
                            msg_trig_dump_parser(msg_header, payload_cnt++, ref print_line_cnt, data & 0xff, ref str, ref DataBuf, ref BufIndx);
                        }
                    }
                }
                result = 0;// it's for quit, exit while since msg dump loop no longer needed.
            } while (result > 0);

            // The last message's payload has no following header or event to flush it, so it is
            // printed here.
            if (print_line_cnt != 0)
            {
                print_log(string.Format("({0})\r\n{1}\r\n", payload_cnt, str));
                payload_cnt = 0;
                str = "";
                print_line_cnt = 0;
            }
            print_log(string.Format("-- =================================================\r\n"));
            print_log(string.Format("-- {0}: End Trigger buf dump\r\n", dev.DevName));
            print_log(string.Format("-- =================================================\r\n"));
            return ret;
        }

        /// <summary>
        /// Logs the call with the device's register base in hex, then writes ddc_addr to the
        /// device's TRIG_DDC_ADDR register; it always returns 0.
        /// </summary>
        public UInt32 trig_ddc(devstruct dev, UInt32 ddc_addr)
        {
            print_log(string.Format("{2,-4}{0}::{1:x}\r\n", MethodBase.GetCurrentMethod().Name, dev.regbase, ""));
            FXintf.wregWrite(dev.regbase + TRIG_DDC_ADDR, ddc_addr);
            return 0;
        }
        /// <summary>
        /// Prints one payload byte as two hex digits, after first printing a label when the byte
        /// starts a field of the current message type. Offsets written as N - 1 mark the last byte
        /// of an N-byte span. Decoded text goes into parseStr, which msg_trig_dump prints after the
        /// message. The return value is always 0.
        /// </summary>
        public UInt32 msg_trig_dump_parser(UInt32 msg_header, UInt32 payload_cnt, ref UInt32 print_line_cnt, UInt32 data, ref string parseStr, ref byte[] DataBuf, ref UInt32 BufIndx)
        {
            UInt32 ret = 0;
            switch (msg_header)
            {
                case (UInt32)msg_indx.AKE_Init:
                    {
                        // For AKE_Init, Rtx spans bytes 0–7 and ends its line at byte 7, and
                        // TxCaps starts at byte 8.
                        if (payload_cnt == 0)
                        {
                            print_log(("  Rtx:\r\n    "));
                        }
                        else if (payload_cnt == 8 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x9 - 1)
                        {
                            print_log(("  TxCaps:\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.AKE_Send_Cert:
                    {
                        // For AKE_Send_Cert, the field spans traced from these offsets are:
                        // Receiver ID at bytes 0–4, public key at 5–0x87 (131 bytes), Reserved at
                        // 0x88–0x89, signature at 0x8A–0x209 (384 bytes), Rrx at 0x20A–0x211, and
                        // RxCaps from 0x212.
                        if (payload_cnt == 0)
                        {
                            print_log(("  Receiver ID:\r\n    "));
                        }
                        else if (payload_cnt == 0x5 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x6 - 1)
                        {
                            print_log(("  Receiver Public Key:\r\n    "));
                        }
                        else if (payload_cnt == 0x88 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x89 - 1)
                        {
                            print_log(("  Reserved:\r\n    "));
                        }
                        else if (payload_cnt == 0x8a - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x8b - 1)
                        {
                            print_log(("  DCP LLC Signature:\r\n    "));
                        }
                        else if (payload_cnt == 0x20a - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x20b - 1)
                        {
                            print_log(("  Rrx:\r\n    "));
                        }
                        else if (payload_cnt == 0x212 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x213 - 1)
                        {
                            print_log(("  RxCaps:\r\n    "));
                            // The RxCaps byte at offset 0x212 is reported as the version, and bit
                            // 0 of the byte at 0x214 is reported as the downstream repeater flag.
                            parseStr += string.Format("\r\nVersion: {0}\r\n", data & 0xFF);
                        }
                        else if (payload_cnt == 0x215 - 1)
                        {
                            if ((data & 0x1) == 0x1)
                            {
                                parseStr += string.Format("Downstream is a Repeater: Yes\r\n\r\n");
                            }
                            else
                            {
                                parseStr += string.Format("Downstream is a Repeater: No\r\n\r\n");
                            }


                        }

                        break;
                    }
                case (UInt32)msg_indx.AKE_No_Stored_km:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  Ekpub_Km:\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.AKE_Stored_km:
                    {
                        if (payload_cnt == 0)
                        {
                            // For AKE_Stored_km, Ekh_Km is bytes 0–15 and m starts at byte 16;
                            // SKE_Send_Eks below splits the same way into Edkey_Ks and Riv.
                            print_log(("  Ekh_Km:\r\n    "));
                        }
                        else if (payload_cnt == 0x10 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x11 - 1)
                        {
                            print_log(("  m:\r\n    "));
                        }

                        break;
                    }
                case (UInt32)msg_indx.AKE_Send_H_prime:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  H\':\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.AKE_Send_Pairing_Info:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  Ekh_Km:\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.LC_Init:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  Rn:\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.LC_Send_L_prime:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  L\':\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.SKE_Send_Eks:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  Edkey_Ks:\r\n    "));
                        }
                        else if (payload_cnt == 0x10 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x11 - 1)
                        {
                            print_log(("  Riv:\r\n    "));
                        }

                        break;
                    }
                case (UInt32)msg_indx.RepeaterAuth_Send_ReceiverID_List:
                    {
                        UInt32 dep, dcnt;
                        switch (payload_cnt)
                        {
                            case 0:
                                print_log(("  RxInfo:\r\n    "));
                                // The first byte is stored at DataBuf[BufIndx & 1] and BufIndx is
                                // incremented. At the next byte, (BufIndx + 1) & 1 points back to
                                // the same slot, so byte 0 is recovered whatever value BufIndx
                                // held before.
                                DataBuf[BufIndx & 0x1] = (byte)(data & 0xff);
                                BufIndx++;
                                break;
                            case 0x1:
                                // Depth is bits 1–3 of byte 0, and the device count is bit 0 of
                                // byte 0 followed by the high nibble of byte 1. For example, bytes
                                // 0x03 and 0x20 give depth 1 and device count (1 << 4) | 2 = 18.
                                dep = (((UInt32)DataBuf[(BufIndx + 1) & 0x1] & 0x000e) >> 1);
                                dcnt = (((DataBuf[(BufIndx + 1) & 0x1] & 0x1U) << 4) | ((data & 0xf0) >> 4));
                                parseStr += string.Format("\r\nDepth: {0}\r\n", dep);
                                parseStr += string.Format("Device Count: {0}\r\n", dcnt);
                                parseStr += string.Format("Max Device Exceeded: {0}\r\n", (data & 0x00000008) >> 3);
                                parseStr += string.Format("Max Cascade Exceeded: {0}\r\n", (data & 0x00000004) >> 2);
                                parseStr += string.Format("HDCP2.0 Repeater Downstream: {0}\r\n", (data & 0x00000002) >> 1);
                                parseStr += string.Format("HDCP1.x Repeater Downstream: {0}\r\n", data & 0x00000001);
                                break;

                            case 0x2:
                                print_log("\r\n");
                                // The remaining layout is: seq_num_V at bytes 2–4, V' at 5–0x14
                                // (16 bytes), and receiver IDs from 0x15, five bytes each.
                                print_log(("  seq_num_V:\r\n    "));
                                break;

                            case 0x4:
                                ret = 1;
                                break;

                            case 0x5:
                                print_log(("  V\':\r\n    "));
                                break;

                            case 0x14:
                                ret = 1;
                                break;

                            case 0x15:
                                print_log(("  Receiver ID List:\r\n    RcvID0: "));
                                break;

                            default:
                                // Each later receiver ID starts 5 bytes after the previous one.
                                // For example, offset 0x1A prints RcvID1, since (0x1A - 0x15) / 5
                                // = 1, and the line counter is reset so that the ID starts a new
                                // line.
                                if (payload_cnt >= (0x14 + 0x6) && ((payload_cnt - 0x14 - 0x6) % 5 == 0))
                                {
                                    print_log(string.Format("\r\n    RcvID{0}: ", (payload_cnt - 0x15) / 5));
                                    print_line_cnt = 0;
                                }
                                break;
                        }

                        break;
                    }
                case (UInt32)msg_indx.RepeaterAuth_Send_Ack:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  V:\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.RepeaterAuth_Stream_Manage:
                    {
                        if (payload_cnt == 0)
                        {
                            // For RepeaterAuth_Stream_Manage, seq_num_M is bytes 0–2 and k is
                            // bytes 3–4; stream entries follow from byte 5 onward.
                            print_log(("  seq_num_M:\r\n    "));
                        }
                        else if (payload_cnt == 0x3 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x4 - 1)
                        {
                            print_log(("  k:\r\n    "));
                        }
                        else if (payload_cnt == 0x5 - 1)
                        {
                            ret = 1;
                        }
                        else if (payload_cnt == 0x6 - 1)
                        {
                            print_log(("  StreamID(1 byte)Type(1 byte):\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.RepeaterAuth_Stream_Ready:
                    {
                        if (payload_cnt == 0)
                        {
                            print_log(("  M\':\r\n    "));
                        }
                        break;
                    }
                case (UInt32)msg_indx.Receiver_AuthStatus:
                    {
                        break;
                    }
                case (UInt32)msg_indx.AKE_Transmitter_Info:
                    {
                        break;
                    }
                case (UInt32)msg_indx.AKE_Receiver_Info:
                    {
                        break;
                    }
            }
            print_log(string.Format("{0:X2} ", data & 0xFF));
            // A set ret marks the last byte of a field, so the line is ended there and the wrap
            // counter in msg_trig_dump restarts.
            if (ret != 0)// if return 'line end' flag
            {
                print_log(("\r\n"));
                print_line_cnt = 0;//reset
            }
            else
            {
                print_line_cnt += 1;//increment
            }
            return 0;
        }

        /// <summary>
        /// Repeats cnt times a HPD-high call followed by a HPD-low call, passing each call's
        /// returned encryption bit into the next call so changes are detected across the toggles.
        /// The initial value 0 treats encryption as off.
        /// </summary>
        public UInt32 hpd(devstruct dev,  UInt32 cnt = 10, UInt32 cpcheck_cnt = 4000)
        {
            UInt32 pre_hdcp = 0;
            for (int i = 0; i < cnt; i++)
            {
                pre_hdcp = hpd_core(dev, SET, pre_hdcp, cpcheck_cnt);
                pre_hdcp = hpd_core(dev, RESET, pre_hdcp, cpcheck_cnt);
            }
            return 0;
        }


        /// <summary>
        /// Polls the encryption-enable status bit cpcheck_cnt times and logs each change, then
        /// drives HPD to the requested level and returns the last seen bit for the next call.
        /// </summary>
        UInt32 hpd_core(devstruct dev, UInt32 hpd, UInt32 pre_hdcp, UInt32 cpcheck_cnt = 4000)
        {
            UInt32 cp_change_cnt = 0;
            for (int i = 0; i < cpcheck_cnt; i++)
            {
                UInt32 hdcp = (FXintf.wregRead(dev.regbase + S_RADDR) >> SR_HDCP_ENCRYPT_EN) & 0x1;
                if (pre_hdcp != hdcp)
                {
                    pre_hdcp = hdcp;
                    print_log(string.Format("HDCP Encryption {0}\r\n", (hdcp != 0) ? "Enable" : "Disable"));
                    // The count is post-incremented, so the early return happens on the third
                    // change seen in one call. It returns 0 without writing HPD, and the caller
                    // then treats encryption as off.
                    if (cp_change_cnt++ > 1)
                    {
                        print_log(string.Format("HDCP Encryption is changed more than one time({0})\r\n", cp_change_cnt + 1));
                        return 0;
                    }
                }
            }

            if (cp_change_cnt == 0)
            {
                print_log("HDCP Encryption is not changed at all\n");
            }
            // The HPD level is written to the control register at sink.regbase, together with the
            // CR_HDMI_CONNECTED bit.
            FXintf.wregWrite(sink.regbase + C_RADDR, (hpd | (1U << CR_HDMI_CONNECTED)));
            print_log(string.Format("HPD {0}\r\n", (hpd == SET) ? "High" : "Low"));
            return pre_hdcp;
        }
        /// <summary>
        /// Clears g_Edid_Initialized and changes nothing else.
        /// </summary>
        public void reset_Edid_Initialized_Flag()
        {
            g_Edid_Initialized = false;
        }
    }
}
