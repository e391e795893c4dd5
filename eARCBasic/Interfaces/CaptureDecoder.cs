/*
 * Decodes captured level and timestamp lists into protocol results, keeping them all in static
 * lists that later calls read. DecodeMessages handles the common-mode line: a per-edge state
 * machine turns timing gaps into 16-bit packets and comma bursts, GetTransType groups the packets
 * into typed transactions, adjacent heartbeat read and write pairs are merged into messages, and
 * E-EDID read bytes are parsed into capability blocks. DecodeCECMessages fills the CEC message
 * list on its own. GetCommTimings, SaveDecodeResult and the getters only read what those two
 * passes left behind, so they must run afterwards, and each new decode replaces the earlier
 * results.
 */
using BitLogViewer;
using System;
using System.Collections.Generic;
using System.IO;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// All state is static, so only the most recent decode of each kind is kept, and every caller
    /// shares it.
    /// </summary>
    public class CaptureDecoder
    {
        private static List<CaptureBytes> _captureBytes = null;
        /// <summary>
        /// Packets from the last DecodeMessages run, in capture order; the list is cleared rather
        /// than replaced at the start of each run, so a reference returned by GetDecodePackets sees
        /// the new contents.
        /// </summary>
        private static List<DDCPacket> ddcPackets = new List<DDCPacket>();
        /// <summary>
        /// Indices into the capture list of edges judged malformed; several checks can add the same
        /// edge, so an index may appear more than once.
        /// </summary>
        private static List<int> malformedBitsIndexes = new List<int>();
        /// <summary>
        /// Null until the first DecodeMessages call, then replaced by a new list on each run, so a
        /// caller holding an old list keeps the old results.
        /// </summary>
        private static List<CommonMessage> decodedMsgs = null;
        private static List<CecMessage> decodedCecMsgs = null;
        /// <summary>
        /// Replaced by a fresh object at the start of DecodeMessages and filled from E-EDID bytes
        /// near its end; null before the first run.
        /// </summary>
        private static CapabilityAndStatus CapsAndStatus;

        /// <summary>
        /// Decodes only when no result exists yet; after that the argument is ignored and the
        /// result of the most recent DecodeMessages call is returned, whichever capture it came
        /// from.
        /// </summary>
        public static CapabilityAndStatus DecodeCapsAndStatus(ref List<CaptureBits> captureData)
        {
            if (CapsAndStatus == null)
            {
                DecodeMessages(ref captureData);
            }
            return CapsAndStatus;
        }

        public static List<CaptureBytes> GetLastCaptureBytes()
        {
            return _captureBytes;
        }

        /// <summary>
        /// Maps a command payload to the label used in saved results; a value that matches none of
        /// the seven DDC_CMD constants gives "unknown".
        /// </summary>
        public static string GetDdcCmdString(int cmdValue)
        {
            switch (cmdValue)
            {
                case DDC_CMD.READ: return "Read";
                case DDC_CMD.WRITE: return "Write";
                case DDC_CMD.ACK: return "Ack";
                case DDC_CMD.NACK: return "Nack";
                case DDC_CMD.CONT: return "Cont";
                case DDC_CMD.STOP: return "Stop";
                case DDC_CMD.RETRY: return "Retry";
                default: return "unknown";
            }
        }

        /// <summary>
        /// Writes a text report in six sections, each a header line followed by one line per item.
        /// The section order is: common-mode bits as level (1 or 0) and timestamp, packets as
        /// start-edge index and label, malformed edge indices, HPD bits, CEC bits, then CEC
        /// messages as start index and decoded text. The packet, malformed and CEC message sections
        /// come from the static results, not from the arguments, so they match the bit sections
        /// only if the same captures were decoded. An existing file at fullPath is overwritten.
        /// </summary>
        public static void SaveDecodeResult(ref List<CaptureBits> captureData, ref List<CaptureBits> captureHpd, ref List<CaptureBits> captureCec, string fullPath)
        {
            StreamWriter sw = new StreamWriter(fullPath);
            sw.WriteLine("bits:");
            for (int i = 0; i < captureData.Count; i++)
            {
                sw.WriteLine(string.Format("{0} {1}", captureData[i].level ? 1 : 0, captureData[i].timeStamp));
            }

            sw.WriteLine("bytes:");
            for (int i = 0; i < ddcPackets.Count; i++)
            {
                string packetStr = "";
                // Commas print as "Comma", commands by name, and data bytes as two hex digits; for
                // example, payload 0x5 prints "05".
                if(ddcPackets[i].Type == PacketType.PT_COMMA)
                {
                    packetStr = "Comma";
                }
                else if(ddcPackets[i].Type == PacketType.PT_CMD)
                {
                    packetStr = GetDdcCmdString(ddcPackets[i].Payload);
                }
                else
                {
                    packetStr = string.Format("{0:X2}", ddcPackets[i].Payload);
                }
                sw.WriteLine(string.Format("{0} {1}", ddcPackets[i].startBit, packetStr));
            }

            sw.WriteLine("malformed bits:");
            for(int i = 0; i < malformedBitsIndexes.Count; i++)
            {
                sw.WriteLine(string.Format("{0}", malformedBitsIndexes[i]));
            }

            sw.WriteLine("hpd bits:");
            for (int i = 0; i < captureHpd.Count; i++)
            {
                sw.WriteLine(string.Format("{0} {1}", captureHpd[i].level ? 1 : 0, captureHpd[i].timeStamp));
            }

            sw.WriteLine("cec bits:");
            for (int i = 0; i < captureCec.Count; i++)
            {
                sw.WriteLine(string.Format("{0} {1}", captureCec[i].level ? 1 : 0, captureCec[i].timeStamp));
            }

            sw.WriteLine("cec bytes:");
            // decodedCecMsgs is read without a null check, so DecodeCECMessages must have run
            // before saving.
            for (int i = 0; i < decodedCecMsgs.Count; i++)
            {
                sw.WriteLine(string.Format("{0} {1}", decodedCecMsgs[i].StartBitIndex, decodedCecMsgs[i].DecodedString));
            }

            sw.Close();
        }

        /// <summary>
        /// Returns the live static list, not a copy; the next DecodeMessages call clears and
        /// refills it.
        /// </summary>
        public static List<DDCPacket> GetDecodePackets()
        {
            return ddcPackets;
        }

        /// <summary>
        /// Measures connection timings relative to the HPD rise time, starting from message
        /// msgIdxStart. DecodeMessages must have run first, because decodedMsgs is read here and
        /// the IsValue flags on heartbeat packets are set there. Until the first heartbeat, commas
        /// set the start time, the on-time and off-time ranges and the comma count. The first
        /// heartbeat fixes the validity gap, the timeouts and the first read and write values; a
        /// later heartbeat only supplies a second read value. Fields still at -1 are treated as
        /// unset.
        /// </summary>
        public static CommonModeTimings GetCommTimings(long hpdRiseTime, int msgIdxStart)
        {
            CommonModeTimings cmt = new CommonModeTimings();

            // firstComma marks that the next comma starts the sequence; bTxInfoOk becomes true
            // once any heartbeat has been seen; bExtraValue becomes true once a second read value
            // is stored; trxNegEdgeTime holds the start of the comma counted as first, or -1 while
            // there is none.
            bool firstComma = true;
            bool bExtraValue = false;
            bool bTxInfoOk = false;
            long trxNegEdgeTime = -1;

            for (int i = msgIdxStart; i < decodedMsgs.Count; i++)
            {
                if(decodedMsgs[i].Type == MessageType.MT_COMMAS)
                {
                    if (firstComma)
                    {
                        // A first comma earlier than the HPD rise would give a negative start
                        // time, so the measurement stops with an exception.
                        if(decodedMsgs[i].TimeStamp < hpdRiseTime)
                        {
                            throw new Exception("comma start before Hpd occur!");
                        }
                        cmt.Trx_conn_start = (int)(decodedMsgs[i].TimeStamp - hpdRiseTime);
                        // Packets[0].Data[0] is the single packet of a comma message, and its
                        // Duration is the burst's on-time; both ends of the range start from the
                        // first comma.
                        cmt.Trx_conn_comma_on.Maximum = (int)decodedMsgs[i].Packets[0].Data[0].Duration;
                        cmt.Trx_conn_comma_on.Minimum = (int)decodedMsgs[i].Packets[0].Data[0].Duration;
                        cmt.Ttx_conn_comma_count = 1;
                        trxNegEdgeTime = decodedMsgs[i].TimeStamp;
                        firstComma = false;
                    }
                    else
                    {
                        cmt.Trx_conn_comma_on.Maximum = Math.Max((int)decodedMsgs[i].Packets[0].Data[0].Duration, cmt.Trx_conn_comma_on.Maximum);
                        cmt.Trx_conn_comma_on.Minimum = Math.Min((int)decodedMsgs[i].Packets[0].Data[0].Duration, cmt.Trx_conn_comma_on.Minimum);

                        // Only back-to-back commas count towards the comma count and the off-time
                        // range; a comma that follows some other message updates only the on-time
                        // range.
                        if (i > 0 && decodedMsgs[i - 1].Type == MessageType.MT_COMMAS)
                        {
                            if (!bTxInfoOk)
                            {
                                cmt.Ttx_conn_comma_count++;
                            }
                            else // extra values after Tx beat j bits seen.
                            {
                                cmt.extra_comma = true;
                            }

                            // Off-time runs from the end of the previous comma to the start of
                            // this one; for example, a previous comma at 1000 lasting 300 and this
                            // one at 1500 give 200.
                            long gap = decodedMsgs[i].TimeStamp - decodedMsgs[i - 1].TimeStamp - decodedMsgs[i - 1].Packets[0].Data[0].Duration;
                            // When the second comma in a row follows a gap longer than twice the
                            // spec maximum off-time scaled by 1000000, the first comma is treated
                            // as stray. Timing restarts from this comma, the count stays at 2, and
                            // the gap is left out of the off-time range.
                            if( cmt.Ttx_conn_comma_count == 2 && gap > SpecValues.Ttx_conn_comma_off.Maximum * 2 * 1000000)
                            {
                                cmt.first_comma_ignore = true;
                                cmt.Trx_conn_start = (int)(decodedMsgs[i].TimeStamp - hpdRiseTime);
                                trxNegEdgeTime = decodedMsgs[i].TimeStamp;
                            }
                            else
                            {
                                cmt.Trx_conn_comma_off.Maximum = Math.Max((int)gap, cmt.Trx_conn_comma_off.Maximum);
                                // A Minimum of 0 counts as unset, so the first gap seeds it before
                                // Math.Min is applied; for example, gaps of 50 then 40 leave
                                // Minimum at 40.
                                cmt.Trx_conn_comma_off.Minimum = cmt.Trx_conn_comma_off.Minimum == 0 ? (int)gap : cmt.Trx_conn_comma_off.Minimum;
                                cmt.Trx_conn_comma_off.Minimum = Math.Min((int)gap, cmt.Trx_conn_comma_off.Minimum);
                            }
                            
                        }

                        // If the capture ends on a comma before any heartbeat, the receiver
                        // timeout runs from the first counted comma to the end of the last one;
                        // otherwise the first heartbeat sets it below.
                        if (trxNegEdgeTime != -1 && cmt.Trx_timeout == -1 && !bTxInfoOk)
                        {
                            if(i == decodedMsgs.Count - 1)
                            {
                                cmt.Trx_timeout = (int)(decodedMsgs[i].TimeStamp - trxNegEdgeTime + decodedMsgs[i].Packets[0].Data[0].Duration);
                            }                            
                        }
                    }
                    // Records the message index of the earliest comma flagged with a bit error; -1
                    // means none has been found yet.
                    if (decodedMsgs[i].Packets[0].Data[0].BitError)
                    {
                        if (cmt.comma_index_with_error == -1)
                            cmt.comma_index_with_error = i;
                    }

                }

                if (decodedMsgs[i].Type == MessageType.MT_HEART_BEAT)
                {
                    if (!bTxInfoOk)
                    {
                        // Ttx_conn_earc_valid is the idle gap between the end of the comma just
                        // before the first heartbeat and that heartbeat's start; it stays unset if
                        // the heartbeat does not directly follow a comma.
                        if(i > 0 && decodedMsgs[i - 1].Type == MessageType.MT_COMMAS)
                        {
                            cmt.Ttx_conn_earc_valid = (int)(decodedMsgs[i].TimeStamp - decodedMsgs[i - 1].TimeStamp - decodedMsgs[i - 1].Packets[0].Data[0].Duration);
                        }
                        if (trxNegEdgeTime != -1)
                        {
                            // This overwrites any value taken from a trailing comma, so the
                            // timeout runs from the first counted comma to the first heartbeat.
                            cmt.Trx_timeout = (int)(decodedMsgs[i].TimeStamp - trxNegEdgeTime);
                        }
                        if (cmt.Ttx_timeout == -1)
                        {
                            cmt.Ttx_timeout = (int)(decodedMsgs[i].TimeStamp - hpdRiseTime);
                        }
                    }

                    // The first heartbeat supplies the first write and read values. After that
                    // only read values are taken, stored as the second read value, and scanning
                    // stops once one has been found. When a transaction holds several value
                    // packets, the last one wins.
                    if (!bTxInfoOk || !bExtraValue)
                    {
                        for (int j = 0; j < decodedMsgs[i].Packets.Count; j++)
                        {
                            if (decodedMsgs[i].Packets[j].Type == TransType.TT_HB_WRITE)
                            {
                                foreach (DDCPacket pkt in decodedMsgs[i].Packets[j].Data)
                                {
                                    if (pkt.IsValue && !bTxInfoOk)
                                    {
                                        cmt.HB_first_write_value = pkt.Payload;
                                    }
                                }
                            }
                            if (decodedMsgs[i].Packets[j].Type == TransType.TT_HB_READ)
                            {
                                foreach (DDCPacket pkt in decodedMsgs[i].Packets[j].Data)
                                {
                                    if (pkt.IsValue)
                                    {
                                        if (!bTxInfoOk)
                                        {
                                            cmt.HB_first_read_value = pkt.Payload;
                                        }
                                        else
                                        {
                                            cmt.HB_second_read_value = pkt.Payload;
                                            bExtraValue = true;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Set after any heartbeat, so later back-to-back commas are flagged as extra
                    // and later heartbeats no longer move the timeouts.
                    bTxInfoOk = true;
                }
            }

            return cmt;
        }

        public static List<int> GetDecodeMalBits()
        {
            return malformedBitsIndexes;
        }

        public static List<CommonMessage> GetDecodeMessages()
        {
            return decodedMsgs;
        }

        public static List<CecMessage> GetDecodeCecMessages()
        {
            return decodedCecMsgs;
        }

        /// <summary>
        /// Classifies one grouped transaction and fills in its details in a single walk over the
        /// packets. It also writes IsValue, From and IsTimeoutPkt on the packets themselves, which
        /// later readers such as GetCommTimings rely on. The out values stay at -1, false and 0
        /// when nothing sets them. An empty list, or one led by a data packet, gives TT_UNKNOWN.
        /// </summary>
        private static TransType GetTransType(ref List<DDCPacket> packets, out int devID, out int offID, out bool completed, out bool rxTimeout, out bool txTimeout, out byte value)
        {
            devID = -1;
            offID = -1;
            completed = false;
            rxTimeout = false;
            txTimeout = false;
            value = 0;

            if (packets.Count > 0)
            {
                if (packets[0].Type == PacketType.PT_COMMA)
                {
                    return TransType.TT_COMMAS;
                }
                
                if (packets[0].Type == PacketType.PT_CMD)
                {
                    bool isRead = packets[0].Payload == DDC_CMD.READ;
                    // nackCount counts ACK command packets; the device ID is the packet just
                    // before the second ACK and the offset is the packet just before the third.
                    // For example, WRITE, ACK, dev, ACK, off, ACK, data, ACK gives devID = dev and
                    // offID = off, and the data byte becomes the value at the fourth ACK.
                    int nackCount = 0;
                    for(int i = 0; i < packets.Count; i++)
                    {
                        if(packets[i].Type == PacketType.PT_CMD && packets[i].Payload == DDC_CMD.ACK)
                        {
                            nackCount++;
                            // An ACK directly after a STOP marks the transaction as completed.
                            if(i > 0 && packets[i-1].Type == PacketType.PT_CMD && packets[i - 1].Payload == DDC_CMD.STOP)
                            {
                                completed = true;
                            }
                        }
                        if(devID == -1 && nackCount == 2 && i > 0)
                        {
                            devID = packets[i - 1].Payload;
                        }
                        if(offID == -1 && nackCount == 3 && i > 0)
                        {
                            offID = packets[i - 1].Payload;
                        }
                        // For reads, the packet right after each CONT command is a returned byte,
                        // and value ends up holding the last one.
                        if(isRead && i > 0 && packets[i - 1].Type == PacketType.PT_CMD && packets[i-1].Payload == DDC_CMD.CONT)
                        {
                            packets[i].IsValue = true;
                            value = packets[i].Payload;
                        }
                        // For writes, once at least four ACKs have been counted, a data packet
                        // just before the current packet is a written byte.
                        if(!isRead && i > 0 && nackCount >= 4 && packets[i-1].Type == PacketType.PT_DATA)
                        {
                            packets[i-1].IsValue = true;
                            value = packets[i-1].Payload;
                        }
                        // Direction is taken from position alone: even indices come from the
                        // transmitter and odd ones from the receiver, so one lost packet flips the
                        // direction of every later one.
                        packets[i].From = i % 2 == 0 ? PacketFrom.PF_TX : PacketFrom.PF_RX;

                        // A transmitter packet counts as unanswered when the next packet's
                        // RespTime exceeds 6/5 of the spec maximum (integer arithmetic) or when it
                        // is the last packet in the group.
                        if(packets[i].From == PacketFrom.PF_TX)
                        {
                            // if this is not last packet, compare to next packet
                            // if this is last, compare with this packet itself.
                            // this packet's Duration is invalid, so just use last packet's Response time for both case.
                            if ( (i + 1 < packets.Count && packets[i + 1].RespTime > SpecValues.TeARC_CM_RESPONSE.Maximum * 6 / 5)
                                || (i + 1 == packets.Count))
                            {
                                rxTimeout = true;
                                packets[i].IsTimeoutPkt = true;
                            }
                        }

                        // Rx expect STOP from Tx, but not.
                        if (packets[i].From == PacketFrom.PF_RX && i > 0 
                            && packets[i-1].Payload != DDC_CMD.STOP)
                        {
                            // The receiver's packet counts as timed out when the transmitter
                            // starts a new READ or WRITE instead, or when nothing follows it; the
                            // continue only skips the last-packet check, which could not hold
                            // here.
                            if(i + 1 < packets.Count)
                            {
                                if(packets[i+1].Type == PacketType.PT_CMD && (packets[i+1].Payload == DDC_CMD.READ || packets[i+1].Payload == DDC_CMD.WRITE)) // Tx send new command
                                {
                                    txTimeout = true;
                                    packets[i].IsTimeoutPkt = true;
                                    continue;
                                }
                            }
                            if (i + 1 == packets.Count)
                            {
                                txTimeout = true;
                                packets[i].IsTimeoutPkt = true;
                            }
                        }
                    }

                    // The type comes from the device ID, offset and direction: status reads and
                    // writes at the two status offsets are the two halves of a heartbeat, the two
                    // ERX offsets give the ERX types, and HDCP or E-EDID are recognised by device
                    // ID alone. Any other combination is TT_UNKNOWN.
                    if (isRead && devID == SpecValues.STATUS_ID && offID == SpecValues.SINK_STATUS_OFFSET)
                    {
                        return TransType.TT_HB_READ;
                    }
                    else if (!isRead && devID == SpecValues.STATUS_ID && offID == SpecValues.SOURCE_STATUS_OFFSET)
                    {
                        return TransType.TT_HB_WRITE;
                    }
                    else if(isRead && devID == SpecValues.STATUS_ID && offID == SpecValues.ERX_OFFSET)
                    {
                        return TransType.TT_ERX_READ;
                    }
                    else if (!isRead && devID == SpecValues.STATUS_ID && offID == SpecValues.ERX_REQ_OFFSET)
                    {
                        return TransType.TT_ERX_WRITE;
                    }
                    else if (devID == SpecValues.HDCP_ID)
                    {
                        return TransType.TT_HDCP;
                    }
                    else if(devID == SpecValues.E_EDID_ID)
                    {
                        return TransType.TT_E_EDID;
                    }
                }

            }
            return TransType.TT_UNKNOWN;
        }

        /* [source, <length>]
         * "10011", dWidth = 5, cW = 2, dIn = "10", crc = "01"
         * LFSR value = "11001" -> x^5 + x^4 + x^1 + 1
         * Gx value = 11
         */
        public static ulong CrcCalc(ulong dIn, int dWidth, ulong gx)
        {
            // Computes a CRC by polynomial division over GF(2) and returns the data with the
            // remainder appended in the low cW bits, where cW is the index of gx's top set bit.
            // For example, gx = 0b11 (cW = 1), dIn = 0b10 and dWidth = 2 give work = 0b100; bit 2
            // XOR 0b110 leaves 0b010, then bit 1 XOR 0b011 leaves 0b001, so the result is 0b101.
            // DecodeMessages passes gx 0x35, which gives cW 5 and a 15-bit result.
            int cW = 0;
            for (cW = 63; cW >= 0; cW--)
            {
                if ((((ulong)1 << cW) & gx) != 0)
                {
                    break;
                }
            }

            // The three checks require a polynomial of degree at least 1, data plus check bits
            // that fit in 64 bits, and data at least as wide as the check field; a gx of 0 or 1
            // fails the first check.
            if (cW < 1)
            {
                throw new Exception("parameter in wrong : cW < 1");
            }
            if (dWidth + cW > 64)
            {
                throw new Exception("parameter in wrong : dW + cW > 64");
            }
            if (dWidth < cW)
            {
                throw new Exception("parameter in wrong : dW < cW");
            }

            ulong work = dIn << cW;
            // Walks the data bits from the top, and each set bit is cleared by XORing the
            // polynomial aligned under it, so only the low cW bits can remain.
            for (int i = dWidth + cW - 1; i >= cW; i--)
            {
                if ((work & ((ulong)1 << i)) != 0)
                {
                    work = work ^ (gx << (i - cW));
                }
            }

            // A remainder wider than cW bits can only appear if dIn has bits above dWidth, which
            // the loop never reaches.
            if(work >= ((ulong)1 << cW))
            {
                throw new Exception("crc result bad width.");
            }
            return dIn << cW | work;
        }

        /// <summary>
        /// Runs three stages over one capture: an edge-timing state machine that produces packets
        /// and commas, grouping of those into transactions, and then messages plus the E-EDID
        /// capability parse. The gap between an entry and the one before it is treated as the time
        /// the earlier entry's level lasted.
        /// </summary>
        public static void DecodeMessages(ref List<CaptureBits> captureData)
        {
            CapsAndStatus = new CapabilityAndStatus();
            decodedMsgs = new List<CommonMessage>();
            DecodeStates curState = DecodeStates.DS_IDLE;

            // The margins widen the spec half-toggle and bit-time windows, and the bit window gets
            // 1.5 times the margin, which is 150 for a margin of 100.
            int errorMargin = 100;// Nano seconds
            ParamMaxMin halfClkRange = new ParamMaxMin(SpecValues.TeARC_TGL_CM.Minimum - errorMargin, SpecValues.TeARC_TGL_CM.Maximum + errorMargin);
            ParamMaxMin bitRange = new ParamMaxMin(SpecValues.TeARC_Bit_CM.Minimum - errorMargin * 3/ 2, SpecValues.TeARC_Bit_CM.Maximum + errorMargin * 3 /2);

            int errorMargin2 = 20;// Nano seconds
            ParamMaxMin tglRange2 = new ParamMaxMin(SpecValues.TeARC_TGL_CM.Minimum - errorMargin2, SpecValues.TeARC_TGL_CM.Maximum + errorMargin2);
            ParamMaxMin bitRange2 = new ParamMaxMin(SpecValues.TeARC_Bit_CM.Minimum - errorMargin2, SpecValues.TeARC_Bit_CM.Maximum + errorMargin2);

            ddcPackets.Clear();
            malformedBitsIndexes.Clear();

            // firstHalfClk marks a half toggle waiting for its partner. preambleCount, syncBitCnt
            // and bitIdx count progress through the preamble, the sync and the 16 data bits.
            // syncCnt tracks the comma-start sequence through 2 and 3 to 4, which means inside a
            // comma. pktTime, idx and respTime hold the start time, start edge index and preceding
            // idle time of the packet being built.
            bool firstHalfClk = false;
            int preambleCount = 0;
            int syncCnt = 0;

            bool comma = false;
            int commaBitIdx = 0;
            int syncBitCnt = 0;
            int bitIdx = 0;
            int bitVal = 0;

            long pktTime = 0;
            int idx = 0;
            long respTime = 0;

            for (int i = 0; i < captureData.Count; i++)
            {
                // At i = 0 there is no gap, and the line is taken as low before the first entry.
                bool preVal = i > 0 ? captureData[i - 1].level : false;
                long currGap = i > 0 ? captureData[i].timeStamp - captureData[i - 1].timeStamp : 0;
                
                // in preamble, every character is 2 bits width
                bool timeInHlfTgl = currGap >= halfClkRange.Minimum && currGap <= halfClkRange.Maximum;
                bool timeInFullTgl = currGap >= bitRange.Minimum && currGap <= bitRange.Maximum;

                // syncCnt reaches 4 only through the IDLE path. From here until the line
                // stays low for more than three bit times, or the capture ends, every edge is
                // treated as part of a comma. Each comma bit is checked as half, half, full toggle
                // through commaBitIdx % 3.
                if (syncCnt == 4)
                {

                    // A comma ends when a low level lasts more than three maximum bit times or the
                    // capture runs out. Its duration reaches the last edge before the ending gap,
                    // and BitError records whether any comma edge broke the half, half, full
                    // pattern.
                    if ((preVal == false && currGap > bitRange.Maximum * 3) || i == captureData.Count - 1)
                    {
                        DDCPacket ddcPkt = new DDCPacket();
                        ddcPkt.Type = PacketType.PT_COMMA;
                        ddcPkt.TimeStamp = pktTime;
                        ddcPkt.startBit = idx;
                        ddcPkt.RespTime = respTime;
                        ddcPkt.Duration = captureData[i - 1].timeStamp - pktTime;
                        ddcPkt.BitError = comma;
                        ddcPackets.Add(ddcPkt);

                        firstHalfClk = false;
                        preambleCount = 0;
                        syncCnt = 0;
                        syncBitCnt = 0;
                        bitIdx = 0;
                        bitVal = 0;

                        curState = DecodeStates.DS_IDLE;
                    }
                    else
                    {
                        // A high level that fits neither window is logged as malformed but does
                        // not by itself flag the comma; pattern breaks do both, so one edge can be
                        // logged twice.
                        if (preVal == true && (!timeInHlfTgl && !timeInFullTgl))
                        { 
                            malformedBitsIndexes.Add(i - 1);
                        }
                        if ((commaBitIdx % 3 == 0 && !timeInHlfTgl)
                             || (commaBitIdx % 3 == 1 && !timeInHlfTgl)
                             || (commaBitIdx % 3 == 2 && !timeInFullTgl))
                        {
                            comma = true;
                            malformedBitsIndexes.Add(i - 1);
                        }
                    }
                    commaBitIdx++;
                    continue;
                }

                // Test increased margin for last bit.
                if (bitIdx == 15 && currGap > bitRange.Maximum)
                {
                    timeInFullTgl = true;
                }

                // A gap that fits neither window drops any partial packet. The edge blamed is the
                // one that started the bad level if that level was high, or the first half of an
                // unfinished half pair if it was low.
                if (!timeInHlfTgl && !timeInFullTgl)
                {
                    preambleCount = 0;
                    syncCnt = 0;
                    syncBitCnt = 0;
                    bitIdx = 0;
                    bitVal = 0;
                    curState = DecodeStates.DS_IDLE;
                    if (preVal)
                    {
                        malformedBitsIndexes.Add(i - 1);
                    }
                    else if (firstHalfClk && i > 1) // first bit changed to low but half clk is too long.
                    {
                        malformedBitsIndexes.Add(i - 2);
                    }
                    firstHalfClk = false;
                    continue;
                }

                // A half toggle with no pending partner is only stored. Two consecutive half
                // toggles form one symbol, judged by the level held during the second, while a
                // full toggle forms a symbol on its own.
                if (! firstHalfClk && timeInHlfTgl != false)
                { // transation from High to low!!! so this must be first half clock.
                    firstHalfClk = true;
                    continue;
                }

                // A full toggle after a lone half toggle cannot form a symbol, so decoding
                // restarts; when the full-length level was high, the edge that started the lone
                // half is logged.
                if (firstHalfClk && !timeInHlfTgl)
                { // transation is over half clock!!! reject current bit
                    firstHalfClk = false;
                    preambleCount = 0;
                    syncCnt = 0;
                    syncBitCnt = 0;
                    bitIdx = 0;
                    bitVal = 0;
                    curState = DecodeStates.DS_IDLE;
                    if (preVal && i > 1)
                    {
                        malformedBitsIndexes.Add(i - 2);
                    }
                    continue;
                }

                firstHalfClk = false;

                // Symbols are classed by length and by the level held during the gap just ended:
                // half2Low and full2High cover gaps spent low, while half2High and full2Low cover
                // gaps spent high.
                bool half2Low = timeInHlfTgl && !preVal;
                bool half2High = timeInHlfTgl && preVal;
                bool full2Low = timeInFullTgl && preVal;
                bool full2High = timeInFullTgl && !preVal;

                switch (curState)
                {
                    // Six half2Low symbols in a row form the preamble, and anything else either
                    // advances the comma-start sequence or resets. A comma needs exactly one
                    // preamble symbol, then full2Low, half2High and full2High in that order, after
                    // which syncCnt = 4 hands every later edge to the comma branch above.
                    case DecodeStates.DS_IDLE:
                        if (!half2Low)
                        {
                            if (preambleCount == 1)
                            {
                                if(full2Low)
                                {
                                    syncCnt = 2;
                                    continue;
                                }
                            }
                            if(syncCnt == 2)
                            {
                                if(half2High)
                                {
                                    syncCnt = 3;
                                    continue;
                                }
                            }
                            if(syncCnt == 3)
                            {
                                if(full2High)
                                {
                                    syncCnt = 4;
                                    comma = false;
                                    commaBitIdx = 0;
                                    continue;
                                }
                            }
                            firstHalfClk = false;
                            preambleCount = 0;
                            syncCnt = 0;
                            syncBitCnt = 0;
                            bitIdx = 0;
                            bitVal = 0;
                            curState = DecodeStates.DS_IDLE;
                            continue;
                        }

                        if (preambleCount < 6)
                        {
                            preambleCount++;
                        }
                        // On the first preamble symbol, the packet start is the edge that began
                        // its half pair (i - 2), and respTime is the gap before that edge, or -1
                        // when idx is below 2.
                        if (preambleCount == 1)
                        {
                            pktTime = i > 1 ? captureData[i - 2].timeStamp : 0;
                            idx = i > 1 ? i - 2 : 0;
                            respTime = idx > 1 ? captureData[idx].timeStamp - captureData[idx - 1].timeStamp : -1;
                        }
                        if (preambleCount != 6)
                        {
                            continue;
                        }
                        // The sixth symbol switches the state and is consumed by the break, so the
                        // loop moves on to the next edge.
                        curState = DecodeStates.DS_GOT_PREAMBLE;
                        break;
                    case DecodeStates.DS_GOT_PREAMBLE:
                        // The sync is four full toggles of either level; a half pair here resets
                        // to idle.
                        if (!full2High && !full2Low)
                        {
                            firstHalfClk = false;
                            preambleCount = 0;
                            syncCnt = 0;
                            syncBitCnt = 0;
                            bitIdx = 0;
                            bitVal = 0;
                            curState = DecodeStates.DS_IDLE;
                        
                            // this bit seemingly disturbed reversely
                            if (preVal)
                            {
                                malformedBitsIndexes.Add(i - 1);
                            }
                            continue;
                        }
                        if (syncBitCnt < 4)
                        {
                            syncBitCnt++;
                        }
                        if (syncBitCnt != 4)
                        {
                            continue;
                        }
                        curState = DecodeStates.DS_GOT_SYNC;
                        break;

                    case DecodeStates.DS_GOT_SYNC:
                        // Data bits fill bitVal from bit 15 downward, with a half pair as 1 and a
                        // full toggle as 0; for example, a half pair as the first symbol sets bit
                        // 15 (0x8000), which makes the packet a command.
                        if (bitIdx < 16)
                        {
                            bitIdx++;
                            if (half2Low || half2High)
                            {
                                bitVal += ((1 << (16 - bitIdx)));
                            }
                        }
                        if (bitIdx == 16)
                        {


                            DDCPacket ddcPkt = new DDCPacket();
                            // Bit 15 selects command or data, bit 14 feeds BitRsvdWrong, bits 13-6
                            // are the payload, bit 0 feeds BitParityWrong, and BitEccWrong
                            // compares CrcCalc over the top 10 bits (gx 0x35) with bits 15-1, so
                            // bits 5-1 hold the check value.
                            ddcPkt.Type = (bitVal & 0x8000) == 0 ? PacketType.PT_DATA : PacketType.PT_CMD;
                            ddcPkt.Payload = (byte)((bitVal >> 6) & 0xFF);
                            ddcPkt.BitRsvdWrong = (bitVal & 0x4000) == 1;
                            ddcPkt.BitParityWrong = (bitVal & 0x1) == 1;
                            ddcPkt.BitEccWrong = ((int)CrcCalc((ulong)(bitVal >> 6), 10, 0x35) != (bitVal >> 1));
                            ddcPkt.TimeStamp = pktTime;
                            ddcPkt.startBit = idx;
                            ddcPkt.RespTime = respTime;
                            // Duration runs from the preamble start to the edge before the last
                            // data gap, so the length of the final symbol is not included.
                            ddcPkt.Duration = captureData[i-1].timeStamp - pktTime;
                            ddcPkt.BitError = false;
                            ddcPackets.Add(ddcPkt);

                            firstHalfClk = false;
                            preambleCount = 0;
                            syncCnt = 0;
                            syncBitCnt = 0;
                            bitIdx = 0;
                            bitVal = 0;
                            curState = DecodeStates.DS_IDLE;
                        }


                        break;
                    default:
                        break;
                }
            }


            // Groups packets into transactions. A comma closes any open group and becomes a
            // one-packet TT_COMMAS transaction. A READ or WRITE command closes the open group and
            // starts a new one, and every other packet joins the open group.
            List<DDCTransaction> ddcTrans = new List<DDCTransaction>();
            List<DDCPacket> ddcTransTemp = new List<DDCPacket>();

            for (int i = 0; i < ddcPackets.Count; i++)
            {
                // The neighbours' type and payload are copied into each packet, with PT_NULL and 0
                // at either end of the list.
                ddcPackets[i].pktPre.Type = i > 0 ? ddcPackets[i - 1].Type : PacketType.PT_NULL;
                ddcPackets[i].pktPre.Payload = i > 0 ? ddcPackets[i - 1].Payload : (byte)0;

                ddcPackets[i].pktPost.Type = i < ddcPackets.Count - 1 ? ddcPackets[i + 1].Type : PacketType.PT_NULL;
                ddcPackets[i].pktPost.Payload = i < ddcPackets.Count - 1 ? ddcPackets[i + 1].Payload : (byte)0;

                if ( ddcPackets[i].Type == PacketType.PT_COMMA )
                {
                    if (ddcTransTemp.Count > 0)
                    {
                        DDCTransaction ddcTrans2 = new DDCTransaction();
                        // Command is the first packet's payload even when the group did not start
                        // with READ or WRITE, for example an ACK that follows a comma.
                        ddcTrans2.Type = GetTransType(ref ddcTransTemp, out int devID, out int offID, out bool completed, out bool rxTimeout, out bool txTimeout, out byte value);
                        ddcTrans2.RxTimeout = rxTimeout;
                        ddcTrans2.TxTimeout = txTimeout;
                        ddcTrans2.Completed = completed;
                        ddcTrans2.Value = value;
                        if (devID != -1)
                        {
                            ddcTrans2.DeviceId = (byte)devID;
                        }
                        if (offID != -1)
                        {
                            ddcTrans2.Offset = (byte)offID;
                        }
                        ddcTrans2.Command = ddcTransTemp[0].Payload;
                        // The group is copied because ddcTransTemp is cleared and reused.
                        ddcTrans2.Data = new List<DDCPacket>(ddcTransTemp.ToArray());
                        ddcTrans2.TimeStamp = ddcTransTemp[0].TimeStamp;
                        ddcTrans.Add(ddcTrans2);
                        ddcTransTemp.Clear();
                    }

                    DDCTransaction ddcTrans3 = new DDCTransaction();
                    ddcTrans3.Type = TransType.TT_COMMAS;
                    ddcTrans3.Data = new List<DDCPacket>();
                    ddcTrans3.Data.Add(ddcPackets[i]);
                    ddcTrans3.TimeStamp = ddcPackets[i].TimeStamp;
                    ddcTrans.Add(ddcTrans3);
                    continue;
                }

                if (ddcPackets[i].Type == PacketType.PT_CMD)
                {
                    if (ddcPackets[i].Payload == DDC_CMD.READ || ddcPackets[i].Payload == DDC_CMD.WRITE)
                    {
                        if (ddcTransTemp.Count > 0)
                        {
                            DDCTransaction ddcTrans2 = new DDCTransaction();
                            ddcTrans2.Type = GetTransType(ref ddcTransTemp, out int devID, out int offID, out bool completed, out bool rxTimeout, out bool txTimeout, out byte value);
                            ddcTrans2.RxTimeout = rxTimeout;
                            ddcTrans2.TxTimeout = txTimeout;
                            ddcTrans2.Completed = completed;
                            ddcTrans2.Value = value;
                            if (devID != -1)
                            {
                                ddcTrans2.DeviceId = (byte)devID;
                            }
                            if (offID != -1)
                            {
                                ddcTrans2.Offset = (byte)offID;
                            }
                            ddcTrans2.Command = ddcTransTemp[0].Payload;
                            ddcTrans2.Data = new List<DDCPacket>(ddcTransTemp.ToArray());
                            ddcTrans2.TimeStamp = ddcTransTemp[0].TimeStamp;
                            ddcTrans.Add(ddcTrans2);
                            ddcTransTemp.Clear();
                        }
                    }
                }

                ddcTransTemp.Add(ddcPackets[i]);
            }
            // Closes the last open group, built the same way as the ones above.
            if (ddcTransTemp.Count > 0)
            {
                DDCTransaction ddcTrans2 = new DDCTransaction();
                ddcTrans2.Type = GetTransType(ref ddcTransTemp, out int devID, out int offID, out bool completed, out bool rxTimeout, out bool txTimeout, out byte value);
                ddcTrans2.RxTimeout = rxTimeout;
                ddcTrans2.TxTimeout = txTimeout;
                ddcTrans2.Completed = completed;
                ddcTrans2.Value = value;
                if (devID != -1)
                {
                    ddcTrans2.DeviceId = (byte)devID;
                }
                if (offID != -1)
                {
                    ddcTrans2.Offset = (byte)offID;
                }
                ddcTrans2.Command = ddcTransTemp[0].Payload;
                ddcTrans2.Data = new List<DDCPacket>(ddcTransTemp.ToArray());
                ddcTrans2.TimeStamp = ddcTransTemp[0].TimeStamp;
                ddcTrans.Add(ddcTrans2);
                ddcTransTemp.Clear();
            }

            // A heartbeat read directly followed by a heartbeat write becomes one MT_HEART_BEAT
            // message stamped with the read's time and numbered from 0, and the read is not turned
            // into a message of its own.
            int hbIndex = 0;
            List<byte> capsBytesArray = new List<byte>();

            for (int i = 0; i < ddcTrans.Count; i++)
            {
                if( ddcTrans[i].Type == TransType.TT_HB_READ && i+1 < ddcTrans.Count && ddcTrans[i + 1].Type == TransType.TT_HB_WRITE)
                {
                    // the read is merged with the following write.
                    continue;
                }
                else if (i > 0 && ddcTrans[i].Type == TransType.TT_HB_WRITE && ddcTrans[i - 1].Type == TransType.TT_HB_READ)
                {
                    // merge two trans to one hb.
                    decodedMsgs.Add(new CommonMessage()
                    {
                        Type = MessageType.MT_HEART_BEAT,
                        Packets = new List<DDCTransaction>()
                        {
                            ddcTrans[i - 1],
                            ddcTrans[i],
                        },
                        TimeStamp = ddcTrans[i - 1].TimeStamp,
                        HeartBeatIndex = hbIndex++,
                    });
                    continue;
                }
                else if ((int)ddcTrans[i].Type <= 7)
                {
                    // keep all same type message.
                    decodedMsgs.Add(new CommonMessage()
                    {
                        Type = (MessageType)ddcTrans[i].Type,
                        Packets = new List<DDCTransaction>()
                        {
                            ddcTrans[i],
                        },
                        TimeStamp = ddcTrans[i].TimeStamp
                    });

                    // Transactions that are not merged and whose type value is above 7 produce no
                    // message; smaller values are cast to MessageType directly. E-EDID bytes are
                    // collected only from a read whose offset equals the number of bytes gathered
                    // so far, so the data must be read in order from offset 0; each data packet
                    // directly after a CONT command adds one byte.
                    if(ddcTrans[i].Type == TransType.TT_E_EDID && ddcTrans[i].Offset == capsBytesArray.Count)
                    {
                        for(int j = 0; j < ddcTrans[i].Data.Count; j++)
                        {
                            bool extra = j > 0 && ddcTrans[i].Data[j - 1].Type == PacketType.PT_CMD && ddcTrans[i].Data[j - 1].Payload == DDC_CMD.CONT && ddcTrans[i].Data[j].Type == PacketType.PT_DATA;
                            if (extra)
                            {
                                capsBytesArray.Add(ddcTrans[i].Data[j].Payload);
                            }
                        }
                    }

                    continue;
                }
            }

            // Parses the collected bytes: byte 0 is the version, then come blocks of id, length
            // and that many data bytes until an id of 0x00, after which the remaining bytes are
            // ignored. For example, 01 05 02 AA BB 00 gives version 1, one block with id 5 holding
            // AA BB, and then the end marker.
            UInt16 capsAndStatusPointer = 0;
            // parsing caps and stats read from redriver.
            for (int i = 0; i < capsBytesArray.Count; i++)
            {
                byte curByte = capsBytesArray[i];
                
                switch (capsAndStatusPointer)
                {
                    case 0:
                        // version
                        CapsAndStatus.version = curByte;
                        capsAndStatusPointer = 1;
                        break;
                    case 1:
                        if (curByte == 0x00)
                        {
                            capsAndStatusPointer = 2;
                            CapsAndStatus.endMarker = 0;
                            CapsAndStatus.endMarkerInvalid = false;
                        }
                        else
                        {
                            // A missing length byte reads as 0, and the data loop stops at the end
                            // of the bytes, so a short block keeps fewer bytes than its length
                            // says.
                            byte length = ((i + 1) < capsBytesArray.Count) ? capsBytesArray[i + 1] : (byte)0;
                            List<byte> dataBlock = new List<byte>();
                            int j;
                            for (j = i + 2; j < capsBytesArray.Count && j < i + 2 + length; j++)
                            {
                                dataBlock.Add(capsBytesArray[j]);
                            }
                            // Moves i to the last byte consumed so the loop's increment lands on
                            // the next block id; with length 0 this skips only the length byte.
                            i = j - 1;
                            CapsAndStatus.blocks.Add(new CapsBlock(curByte, length, dataBlock));
                            // Running out of bytes inside a block, or exactly at its end, means no
                            // 0x00 marker followed, so endMarkerInvalid is set.
                            if(j == capsBytesArray.Count )
                            {
                                CapsAndStatus.endMarkerInvalid = true;
                            }
                        }
                        break;
                    case 2:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Decodes a CEC capture by looking only at low periods. A low within the start-bit window
        /// opens a message, a shorter low is a data bit, and a longer one aborts the current
        /// message. Every 10 bits form one block of 8 data bits, EOM and ACK, and a block with EOM
        /// set closes the message as completed. Each message is then given a readable string.
        /// </summary>
        public static void DecodeCECMessages(ref List<CaptureBits> captureData)
        {
            decodedCecMsgs = new List<CecMessage>();
            int marginInUs = 1;
            ParamMaxMin cecStartRange = new ParamMaxMin(SpecValues.Tcec_start_low.Minimum - marginInUs, SpecValues.Tcec_start_low.Maximum + marginInUs);

            long pktTime = 0;
            long respTime = 0;
            int startIndex = 0;
            List <CecTransaction> cecPackets = new List<CecTransaction>();
            int cecValue = 0;
            int cecIndex = 10;
            for(int i = 0; i < captureData.Count; i++)
            {
                // The line is taken as high before the first entry, and gaps are divided by 1000
                // before being compared with the CEC spec values and the one-unit margin.
                bool preVal = i > 0 ? captureData[i - 1].level : true;
                long currGap = i > 0 ? (captureData[i].timeStamp - captureData[i - 1].timeStamp) / 1000 : 0;
                if (!preVal)
                {
                    if(currGap >= cecStartRange.Minimum && currGap <= cecStartRange.Maximum) // Start bit
                    {
                        // A new start bit while a message is open closes that message as not
                        // completed.
                        if(pktTime != 0)
                        {
                            decodedCecMsgs.Add(new CecMessage()
                            {
                                TimeStamp = pktTime,
                                StartBitIndex = startIndex,
                                Completed = false,
                                Packets = new List<CecTransaction>(cecPackets.ToArray()),
                            });
                        }
                        pktTime = captureData[i].timeStamp;
                        startIndex = i - 1;
                        cecPackets.Clear();
                        cecValue = 0;
                        cecIndex = 10;
                    }
                    else if(currGap < cecStartRange.Minimum)
                    {
                        // A low shorter than the typical sample point is a 1, otherwise a 0; bits
                        // are stored from bit 9 downward as cecIndex counts from 10 to 0.
                        if(currGap < SpecValues.Tcec_sample_win.Typical) // 0.75 rt
                        {
                            cecValue |= (1 << (cecIndex - 1));
                        }
                        cecIndex--;

                        // The first bit of each block sets respTime, which becomes that block's
                        // TimeStamp.
                        if (cecIndex == 9)
                        {
                            respTime = captureData[i].timeStamp;
                        }

                        if(cecIndex == 0)
                        {
                            // Bits 9-2 are the byte, bit 1 is EOM and bit 0 is ACK, where 0 means
                            // acknowledged; for example, cecValue 0x102 gives payload 0x40 with
                            // EOM set and Ack true.
                            CecTransaction cecTrans = new();
                            cecTrans.Ack = (cecValue & 0x1) == 0; // ack low active.
                            bool eom = (cecValue & 0x2) == 0x2;
                            cecTrans.Eom = eom;
                            cecTrans.Payload = (byte)((cecValue >> 2) & 0xFF);
                            cecTrans.Completed = true;
                            cecTrans.TimeStamp = respTime;
                            cecPackets.Add(cecTrans);

                            if(eom)
                            {
                                decodedCecMsgs.Add(new CecMessage()
                                {
                                    TimeStamp = pktTime,
                                    StartBitIndex = startIndex,
                                    Completed = true,
                                    Packets = new List<CecTransaction>(cecPackets.ToArray()),
                                });
                                pktTime = 0;
                                cecPackets.Clear();
                            }

                            cecValue = 0;
                            cecIndex = 10;
                        }
                    }
                    else
                    {
                        // An over-long low ends the current message as not completed; this also
                        // adds an entry with TimeStamp 0 when no start bit is open.
                        decodedCecMsgs.Add(new CecMessage()
                        {
                            TimeStamp = pktTime,
                            StartBitIndex = startIndex,
                            Completed = false,
                            Packets = new List<CecTransaction>(cecPackets.ToArray()),
                        });
                        cecValue = 0;
                        cecIndex = 10;

                        cecPackets.Clear();
                        pktTime = 0;
                    }
                }
            }

            // A message still open at the end of the capture is kept as not completed.
            if(pktTime != 0)
            {
                decodedCecMsgs.Add(new CecMessage()
                {
                    TimeStamp = pktTime,
                    StartBitIndex = startIndex,
                    Completed = false,
                    Packets = new List<CecTransaction>(cecPackets.ToArray()),
                });
            }


            // The first block gives the source (high nibble) and destination (low nibble), named
            // through CEC_LA; the second gives the opcode, named through CEC_eARC_Cmd only within
            // 0x46-0xC5 and otherwise shown as "-"; any further blocks are listed in hex. For
            // example, blocks 0x40 and 0x90 give name[4]->name[0]: name[0x90].
            for(int i = 0; i < decodedCecMsgs.Count; i++)
            {
                string packetDecoded = "";
                if(decodedCecMsgs[i].Packets.Count >= 1)
                {
                    byte source = (byte)((decodedCecMsgs[i].Packets[0].Payload >> 4) & 0xF);
                    byte dest = (byte)((decodedCecMsgs[i].Packets[0].Payload >> 0) & 0xF);

                    var eSource = (source >= 0 && source <= 0xf) ? ((CEC_LA)source).ToString() : "-";
                    var eDest = (dest >= 0 && dest <= 0xf) ? ((CEC_LA)dest).ToString() : "-";

                    packetDecoded += $"{eSource}[{source}]->{eDest}[{dest}]";

                }
                if (decodedCecMsgs[i].Packets.Count >= 2)
                {
                    byte cmd = (decodedCecMsgs[i].Packets[1].Payload);

                    var eCmd = (cmd >= 0x46 && cmd <= 0xc5) ? ((CEC_eARC_Cmd)cmd).ToString() : "-";

                    packetDecoded += $": {eCmd}[0x{cmd:x2}]";

                }
                for (int j = 2; j < decodedCecMsgs[i].Packets.Count; j++)
                {
                    byte parm = (decodedCecMsgs[i].Packets[j].Payload);

                    packetDecoded += $" [0x{parm:x2}]";
                }

                decodedCecMsgs[i].DecodedString = packetDecoded;
            }
        }
    }

}
