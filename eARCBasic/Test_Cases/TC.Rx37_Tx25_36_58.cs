/*
 * Runs HF conformance tests for eARC links, driving a tester against either a receiver or a
 * transmitter under test, and judges each run from captured link traffic or audio results. The
 * tests follow a common sequence: check CDF settings, reset the tester, run the connection
 * procedure, and then capture or stimulate. result1 records whether the connection succeeded and
 * result2 records the later checks. A failed connection forces FAILED; otherwise result2 is
 * returned. GetCapLatResults turns a capture into the first rise and fall of each heartbeat flag,
 * and the receiver test reads its STAT_CHNG results from it. The transmitter tests switch the
 * tester's port between a stop and a restart of the tester before they begin.
 */
using System;
using System.Collections.Generic;
using eARCBasic.Interfaces;
using System.Threading;
using System.Windows;

namespace eARCBasic.Test_Cases
{
    partial class TC
    {
        #region HF test cases
        /// <summary>
        /// Checks that the receiver raises and then clears STAT_CHNG twice: once during connection,
        /// and again after the equipment writes a new latency request. The test is skipped when the
        /// CDF says lipsync is not supported.
        /// </summary>
        public static TestResult rx_HF_5_2_37(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-37 ...");
            if (!cdf.CDF_EARC_LIPSYNC_SUPPORT)
            {
                tester.Log("CDF_EARC_LIPSYNC_SUPPORT is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            TestResult result1 = TestResult.PASSED;
            ConnectionTimingConfigsTx timingConfigs = new ConnectionTimingConfigsTx();
            // The CDF test period is scaled by 1000 before it goes into the timing config, so a
            // period of 3 becomes 3000.
            timingConfigs.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD * 1000;
            // A failed connection does not end the test. result1 records it, and the capture is
            // still analysed so the STAT_CHNG findings are logged.
            if (!tester.Establish_Connection_to_eARC_RX_Procedure(timingConfigs))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                result1 = TestResult.FAILED;
            }
            TestResult result2 = TestResult.PASSED;
            List<CommonMessage> messages = tester.GetCaptureMessages();
            string strLog = "";
            // An index of -1 means the scan found no such transition in this capture.
            CapLatResults res = GetCapLatResults(ref messages, ref strLog);
            if (res.Lat0to1_Hb_Index == -1)
            {
                tester.Log("Error : the DUT does not set its STAT_CHNG to \"1\".");
                result2 = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT sets its STAT_CHNG to \"1\".");
            }
            if (res.Lat1to0_Hb_Index == -1)
            {
                tester.Log("Error : the DUT does not clear STAT_CHNG to \"0\" within CDF_EARC_TEST_PERIOD from the Test Equipment setting STAT_CHNG_CONF to \"1\".");
                result2 = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT clears STAT_CHNG to \"0\" within CDF_EARC_TEST_PERIOD from the Test Equipment setting STAT_CHNG_CONF to \"1\".");
            }

            // The capture is restarted so the second scan only sees traffic that follows the
            // latency request written below. The written value is the minimum of the latency
            // adjustment range.
            tester.RestartCapture();
            Thread.Sleep(100);
            tester.WritePhyPacket(SpecValues.STATUS_ID, SpecValues.ERX_REQ_OFFSET, (byte)SpecValues.TEARC_LAT_ADJ_RANGE.Minimum);
            Thread.Sleep(50);
            byte value;
            tester.ReadDDCPackets(SpecValues.STATUS_ID, SpecValues.ERX_OFFSET, out value);
            // This gives the DUT the whole CDF test period to raise and clear STAT_CHNG before the
            // capture is collected.
            Thread.Sleep((int)cdf.CDF_EARC_TEST_PERIOD * 1000);

            messages = tester.GetCaptureMessages();
            string strLog2 = "";
            res = GetCapLatResults(ref messages, ref strLog2);
            // If there is no second rise, the clear is not checked. The first-phase verdict
            // stands: a result2 failure is returned first, then PASSED unless the connection
            // failed.
            if (res.Lat0to1_Hb_Index == -1)
            {
                tester.Log("PassSkip : DUT does not signal STAT_CHNG within CDF_EARC_TEST_PERIOD.");
                if (result2 != TestResult.PASSED)
                {
                    return result2;
                }
                else if (result1 != TestResult.FAILED)
                {
                    return TestResult.PASSED;
                }
                else
                {
                    return TestResult.FAILED;
                }
            }
            else
            {
                tester.Log("DUT sets its STAT_CHNG to \"1\" at 2nd time.");
            }
            if (res.Lat1to0_Hb_Index == -1)
            {
                tester.Log("Error : the DUT does not clear STAT_CHNG to \"0\" within CDF_EARC_TEST_PERIOD from the Test Equipment setting STAT_CHNG_CONF to \"1\" at 2nd time.");
                result2 = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT clears STAT_CHNG to \"0\" within CDF_EARC_TEST_PERIOD from the Test Equipment setting STAT_CHNG_CONF to \"1\" at 2nd time.");
            }

            // A connection failure overrides result2. Otherwise the STAT_CHNG verdict from both
            // phases is returned.
            if (result1 != TestResult.FAILED)
            {
                return result2;
            }
            else
            {
                return TestResult.FAILED;
            }
        }

        /// <summary>
        /// Sets up a capability-change scenario on a transmitter under test and leaves the
        /// pass/fail verdict to tx_HF_CapChng_Check. A port number of 0 fails at once, before the
        /// tester is touched.
        /// </summary>
        public static TestResult tx_HF_5_1_36(ISourceTester  tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-36 ...");
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            // Only the low byte of the CDF port is used, so 0x103 becomes port 3. The port is set
            // while the tester is stopped, after a 200 ms pause.
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            TestResult result1 = TestResult.PASSED;
            ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                result1 = TestResult.FAILED;
            }

            // The capture restarts after connection, so the change check only sees traffic from
            // the status-register write onward. The response is enabled with the CDF test period
            // in milliseconds.
            tester.RestartCapture();
            tester.SetRxStatusReg(false, true, false);
            tester.EnableRxCapChngResponse((int)cdf.CDF_EARC_TEST_PERIOD * 1000, false);

            TestResult result2 = tx_HF_CapChng_Check(tester, false, false);
            // The connection verdict overrides the capability-change verdict only when the
            // connection failed.
            if (result1 != TestResult.FAILED)
            {
                return result2;
            }
            return TestResult.FAILED;
        }

        /// <summary>
        /// Scans captured messages in order and records the list index of the first eEDID message
        /// and the first ERX read. For heartbeats, it compares the read byte with the previous
        /// heartbeat's read byte to find the first rise and fall of CAP_CHNG and STAT_CHNG. It
        /// compares the write byte the same way for CAP_CHNG_CONF, STAT_CHNG_CONF and HDMI_HPD. A
        /// field is filled only while it is still -1, so only the first occurrence counts.
        /// Heartbeat fields store both the heartbeat's own counter and its list position; HPD
        /// fields store only the list position.
        /// </summary>
        public static CapLatResults GetCapLatResults(ref List<CommonMessage> messages, ref string StringLog, bool preWriteValueFlag=false)
        {
            // StringLog is cleared and then collects a trace of every heartbeat's bytes and every
            // transition found.
            StringLog = "";
            CapLatResults res = new CapLatResults();
            // pre_r starts at 0, so a flag already set in the first heartbeat's read byte counts
            // as a rise at that heartbeat.
            int pre_r = 0;
            int pre_w = 0;
            // With preWriteValueFlag, the assumed previous write byte is 1 instead of 0. A first
            // heartbeat whose write byte has bit 0 set is then not counted as a rise of whichever
            // flag that bit is.
            if (preWriteValueFlag)
            {
                pre_w = 1;
            }
            else
            {
                pre_w = 0;
            }
            for (int i = 0; i < messages.Count; i++)
            {
                CommonMessage message = messages[i];
                if (res.Edid_Msg_Index == -1 && message.Type == MessageType.MT_E_EDID)
                {
                    res.Edid_Msg_Index = i;
                }
                if (res.Erx_Msg_Index == -1 && message.Type == MessageType.MT_ERX_READ)
                {
                    res.Erx_Msg_Index = i;
                }
                if (message.Type == MessageType.MT_HEART_BEAT)
                {
                    // Every heartbeat except the last must hold a read packet followed by a write
                    // packet, or the scan throws. The last message may have fewer than two
                    // packets, and it is then skipped instead of failing.
                    if (i != messages.Count - 1)
                    {
                        if (message.Packets.Count < 2 || message.Packets[0].Type != TransType.TT_HB_READ || message.Packets[1].Type != TransType.TT_HB_WRITE)
                            throw new Exception("Error : captured message does not comply with correct heart beat format.");
                    }
                    else if (message.Packets.Count < 2)
                    {
                        continue;
                    }
                    // The read and write bytes come from the first and second packets, in the
                    // order the format check enforces.
                    byte r = message.Packets[0].Value;
                    byte w = message.Packets[1].Value;
                    StringLog += String.Format("r value = 0x{0:x2}, w value = 0x{1:x2}\r\n", r, w);
                    StringLog += String.Format("pre_r value = 0x{0:x2}, pre_w value = 0x{1:x2}\r\n", pre_r, pre_w);
                    if (pre_r != -1)
                    {
                        // For example, a previous read byte with CAP_CHNG clear followed by one
                        // with it set records this heartbeat as Cap0to1. Later rises are ignored.
                        if (res.Cap0to1_Hb_Index == -1 && (pre_r & SpecValues.BIT_CAP_CHNG) == 0 && (r & SpecValues.BIT_CAP_CHNG) != 0)
                        {
                            res.Cap0to1_Hb_Index = message.HeartBeatIndex;
                            res.Cap0to1_Msg_Index = i;
                            StringLog += String.Format("-- Cap0to1_Msg_Index = 0x{0}\r\n", i);
                        }
                        if (res.Cap1to0_Hb_Index == -1 && (pre_r & SpecValues.BIT_CAP_CHNG) != 0 && (r & SpecValues.BIT_CAP_CHNG) == 0)
                        {
                            res.Cap1to0_Hb_Index = message.HeartBeatIndex;
                            res.Cap1to0_Msg_Index = i;
                            StringLog += String.Format("-- Cap1to0_Msg_Index = 0x{0}\r\n", i);
                        }

                        if (res.Lat0to1_Hb_Index == -1 && (pre_r & SpecValues.BIT_STAT_CHNG) == 0 && (r & SpecValues.BIT_STAT_CHNG) != 0)
                        {
                            res.Lat0to1_Hb_Index = message.HeartBeatIndex;
                            res.Lat0to1_Msg_Index = i;
                            StringLog += String.Format("-- Lat0to1_Msg_Index = 0x{0}\r\n", i);
                        }
                        if (res.Lat1to0_Hb_Index == -1 && (pre_r & SpecValues.BIT_STAT_CHNG) != 0 && (r & SpecValues.BIT_STAT_CHNG) == 0)
                        {
                            res.Lat1to0_Hb_Index = message.HeartBeatIndex;
                            res.Lat1to0_Msg_Index = i;
                            StringLog += String.Format("-- Lat1to0_Msg_Index = 0x{0}\r\n", i);
                        }
                    }
                    else
                    {
                        if (res.Cap0to1_Hb_Index == -1 && (r & SpecValues.BIT_CAP_CHNG) != 0)
                        {
                            res.Cap0to1_Hb_Index = message.HeartBeatIndex;
                            res.Cap0to1_Msg_Index = i;
                            StringLog += String.Format("-- -- Cap0to1_Msg_Index = 0x{0}\r\n", i);
                        }
                        if (res.Lat0to1_Hb_Index == -1 && (r & SpecValues.BIT_STAT_CHNG) != 0)
                        {
                            res.Lat0to1_Hb_Index = message.HeartBeatIndex;
                            res.Lat0to1_Msg_Index = i;
                            StringLog += String.Format("-- -- Lat0to1_Msg_Index = 0x{0}\r\n", i);
                        }
                     }
                    // The write-byte flags are compared the same way against the previous
                    // heartbeat's write byte.
                    if (pre_w != -1)
                    {
                        if (res.CapConf0to1_Hb_Index == -1 && (pre_w & SpecValues.BIT_CAP_CHNG_CONF) == 0 && (w & SpecValues.BIT_CAP_CHNG_CONF) != 0)
                        {
                            res.CapConf0to1_Hb_Index = message.HeartBeatIndex;
                            res.CapConf0to1_Msg_Index = i;
                            StringLog += String.Format("-- -- -- CapConf0to1_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }
                        if (res.CapConf1to0_Hb_Index == -1 && (pre_w & SpecValues.BIT_CAP_CHNG_CONF) != 0 && (w & SpecValues.BIT_CAP_CHNG_CONF) == 0)
                        {
                            res.CapConf1to0_Hb_Index = message.HeartBeatIndex;
                            res.CapConf1to0_Msg_Index = i;
                            StringLog += String.Format("-- -- -- CapConf1to0_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }

                        if (res.LatConf0to1_Hb_Index == -1 && (pre_w & SpecValues.BIT_STAT_CHNG_CONF) == 0 && (w & SpecValues.BIT_STAT_CHNG_CONF) != 0)
                        {
                            res.LatConf0to1_Hb_Index = message.HeartBeatIndex;
                            res.LatConf0to1_Msg_Index = i;
                            StringLog += String.Format("-- -- -- LatConf0to1_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }
                        if (res.LatConf1to0_Hb_Index == -1 && (pre_w & SpecValues.BIT_STAT_CHNG_CONF) != 0 && (w & SpecValues.BIT_STAT_CHNG_CONF) == 0)
                        {
                            res.LatConf1to0_Hb_Index = message.HeartBeatIndex;
                            res.LatConf1to0_Msg_Index = i;
                            StringLog += String.Format("-- -- -- LatConf1to0_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }
                        if (res.HdmiHpd1to0_Msg_Index == -1 && (pre_w & SpecValues.BIT_HDMI_HPD) != 0 && (w & SpecValues.BIT_HDMI_HPD) == 0)
                        {
                            res.HdmiHpd1to0_Msg_Index = i;
                            StringLog += String.Format("-- -- -- HdmiHpd1to0_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }
                        // A heartbeat at list position 0 is never recorded as an HPD rise, because
                        // its previous write byte is the assumed start value, not a captured one.
                        if (res.HdmiHpd0to1_Msg_Index == -1 && (pre_w & SpecValues.BIT_HDMI_HPD) == 0 && (w & SpecValues.BIT_HDMI_HPD) != 0 && i > 0)
                        {
                            res.HdmiHpd0to1_Msg_Index = i;
                            StringLog += String.Format("-- -- -- HdmiHpd0to1_Msg_Index = 0x{0}, hb_i = {1}\r\n", i, message.HeartBeatIndex);
                        }
                    }
                    // The previous bytes are updated only on heartbeats. Transitions are therefore
                    // measured between consecutive heartbeats, and any non-heartbeat messages
                    // between them are ignored.
                    pre_r = r;
                    pre_w = w;
                }
            }

            return res;
        }

        /// <summary>
        /// Tests heartbeat loss and recovery on a transmitter. The tester stops answering
        /// heartbeats for THeartBeat max plus TLost_HeartBeat max, which are milliseconds for
        /// Thread.Sleep. It then answers again and waits twice Trx_timeout max. The capture is
        /// split at the first comma sequence: before it, timed-out heartbeat attempts are measured;
        /// after it, the first new heartbeat is found.
        /// </summary>
        public static TestResult tx_HF_5_1_25(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-25 ...");
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            TestResult result1 = TestResult.PASSED;
            ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                result1 = TestResult.FAILED;
            }
            TestResult result2 = TestResult.PASSED;
            tester.RestartCapture();
            Thread.Sleep(100);
            tester.SetNoRespondHeartBeat(true);
            Thread.Sleep(SpecValues.THeartBeat.Maximum + SpecValues.TLost_HeartBeat.Maximum );
            tester.SetNoRespondHeartBeat(false);
            Thread.Sleep(SpecValues.Trx_timeout.Maximum * 2);
            List<CommonMessage> messages = tester.GetCaptureMessages();
            // The capture list is fetched before the extra firmware reset, and only that list is
            // analysed afterwards.
            tester.ExtraFWReset();
            long lastHbTime = -1;
            long hbFailTimestamp = -1;
            bool CommaOkFlag = true;
            long newCommaTimestamp = -1;
            long newHbTimestamp = -1;
            for (int i = 0; i < messages.Count; i++)
            {
                CommonMessage message = messages[i];
                // CommaOkFlag switches to false at the first comma message and never switches
                // back. After that point, timeout packets are ignored and only the first heartbeat
                // message is recorded.
                if (message.Type == MessageType.MT_COMMAS && newCommaTimestamp == -1)
                {
                    CommaOkFlag = false;
                    newCommaTimestamp = message.TimeStamp;
                }
                if ( ! CommaOkFlag )
                {
                    if (message.Type == MessageType.MT_HEART_BEAT && newHbTimestamp == -1)
                    {
                        newHbTimestamp = message.TimeStamp;
                    }
                }
                else
                {
                    // A timed-out heartbeat attempt appears as an unknown-type message with
                    // exactly one packet holding one command packet flagged as a timeout. The
                    // check i > 0 keeps messages[i - 1] in range.
                    if (i > 0 && message.Type == MessageType.MT_UNKNOWN && message.Packets.Count == 1 && message.Packets[0].Data.Count == 1)
                    {
                        DDCPacket packet = message.Packets[0].Data[0];
                        if (packet.Type == PacketType.PT_CMD && packet.IsTimeoutPkt)
                        {
                            // The failure start is the first timeout that directly follows a
                            // heartbeat message. lastHbTime keeps moving to each later timeout, so
                            // it ends at the last attempt before the comma.
                            if ( hbFailTimestamp == -1 && messages[i - 1].Type == MessageType.MT_HEART_BEAT)
                            {
                                hbFailTimestamp = message.TimeStamp;
                            }
                            lastHbTime = message.TimeStamp;
                        }
                    }
                }
            }
            // Without a failure start there is nothing to time against, so the run is INCONCLUSIVE
            // whatever the connection result.
            if ( hbFailTimestamp == -1 )
            {
                tester.Log("Error : failed to trigger no respond packet.");
                return TestResult.INCONCLUSIVE;
            }
            // Timestamp differences are divided by 1,000,000 to give the milliseconds used in the
            // logged limits. A difference of 45,000,000 gives 45 ms, which is then compared with
            // TLost_HeartBeat max.
            float lastHbTimeDelta = (float)(lastHbTime - hbFailTimestamp) / 1000000;
            if (lastHbTimeDelta > SpecValues.TLost_HeartBeat.Maximum)
            {
                tester.Log("Error : DUT continues its Heartbeat activity after TLost_HeartBeat{{max}} = {0} ms.", SpecValues.TLost_HeartBeat.Maximum);
                tester.Log("Measured last Heartbeat trying time - Heartbeat fail time = {0} ms.", lastHbTimeDelta);
                result2 = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT stops its Heartbeat activity after TLost_HeartBeat{{max}} = {0} ms.", SpecValues.TLost_HeartBeat.Maximum);
                tester.Log("Measured last Heartbeat trying time - Heartbeat fail time = {0} ms.", lastHbTimeDelta);
            }

            if ( newCommaTimestamp == -1 )
            {
                tester.Log("Error : failed to trigger new Comma sequence.");
                // A failure already found stands; only an unchecked restart is inconclusive.
                return (result1 == TestResult.FAILED || result2 == TestResult.FAILED) ? TestResult.FAILED : TestResult.INCONCLUSIVE;
            }
            // A new heartbeat that is missing, or that comes before the comma sequence, fails the
            // recovery check.
            if ( newHbTimestamp == -1 || newHbTimestamp < newCommaTimestamp)
            {
                tester.Log("Measured last Heartbeat trying time - Heartbeat fail time = {0} ms.", lastHbTimeDelta);
                result2 = TestResult.FAILED;
            }
            // Recovery time is measured from the first comma message to the first heartbeat after
            // it, and must not exceed TeARC_RX_TIMEOUT max.
            float newCommaTimestampDelta = (float)(newHbTimestamp - newCommaTimestamp) / 1000000;
            if (newCommaTimestampDelta > SpecValues.Trx_timeout.Maximum )
            {

                tester.Log("Error : DUT does not start its Heartbeat sequence within TeARC_RX_TIMEOUT{{max}} = {0} ms.", SpecValues.Trx_timeout.Maximum);
                tester.Log("Measured new Heartbeat time - Comma start time = {0} ms.", newCommaTimestampDelta);
                result2 = TestResult.FAILED;
            }
            else
            {
                tester.Log("DUT starts its Heartbeat sequence within TeARC_RX_TIMEOUT{{max}} = {0} ms.", SpecValues.Trx_timeout.Maximum);
                tester.Log("Measured new Heartbeat time - Comma start time = {0} ms.", newCommaTimestampDelta);
            }
            // A connection failure overrides the timing verdict.
            if (result1 != TestResult.FAILED)
            {
                return result2;
            }
            else
            {
                return TestResult.FAILED;
            }
        }

        /// <summary>
        /// Checks 16-channel LPCM audio from a transmitter at 48 kHz, and also at the CDF's fastest
        /// 16-channel rate when that rate differs and is not SF_NONE. The port switch happens
        /// before the CDF skip checks, so a skipped run still changes the tester's port.
        /// </summary>
        public static TestResult tx_HF_5_1_58(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-58 ...");
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            tester.stopSalzburg(true);
            Thread.Sleep(200);
            byte port = (byte)(cdf.CDF_EARC_TEST_PORT_NO & 0xff);
            tester.setPort(port);
            tester.stopSalzburg(false);

            if ( !cdf.CDF_EARC_OP_CAN_CONTROL_AUDIO )
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_AUDIO is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            if (cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Count == 0)
            {
                tester.Log("CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM is EMPTY, SKIP this test.");
                return TestResult.SKIPPED;
            }

            tester.Reset();
            tester.ConfigureCapabilities(7, 0);
            ConnectionTimingConfigsRx timingConfigs = new ConnectionTimingConfigsRx();
            // The connection here is set up with audio_check_only. Unlike the other tests, a
            // failed connection returns FAILED at once.
            timingConfigs.audio_check_only = true;
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(timingConfigs, false, port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }
            bool hasCaWarn = false;
            TestResult result2 = TestResult.PASSED;
            List<AudioSF> TestSampleRates = new List<AudioSF>();
            AudioSF SampleRate1 = AudioSF.SF_48_0K;
            TestSampleRates.Add(SampleRate1);
            AudioSF SampleRate2 = CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_16ch_Lpcm);
            if (SampleRate2 != SampleRate1 && SampleRate2 != AudioSF.SF_NONE)
            {
                TestSampleRates.Add(SampleRate2);
            }
            AudioCA TestChannelAlloc = AudioCA.CA_2_0_CH;
            // The speaker list string is built once and passed to every iteration's audio request.
            string speakerCA16List = CdfParseHelper.GetCdfCA16ListString(ref cdf);
            foreach (AudioSF TestSampleRate in TestSampleRates)
            {
                tester.Log(" == Running iteration ...");
                
                // The DUT is asked to send audio through the CDF control procedures. If that step
                // returns false, the test ends INCONCLUSIVE even when earlier iterations failed.
                if (!OperateDUTSendAudio(tester, true, AudioLayout.Lo16, AudioCodingType.LPCM, TestSampleRate, AudioBW.BW_16B, TestChannelAlloc,
                             "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC, "CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC", cdf.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC, speakerCA16List))

                {
                    return TestResult.INCONCLUSIVE;
                }
                // check Audio captures
                AudioResults auRes = tester.GetAudioResults();
                // A channel-status mismatch warning does not fail the run. It only turns an
                // otherwise PASSED result into WARNING at the end.
                if (auRes.csMismatchWarn)
                {
                    hasCaWarn = true;
                }
                // Each failed check sets result2 to FAILED but lets the iteration go on, so every
                // check gets logged.
                if (!auRes.PreambleOk)
                {
                    tester.Log("Error : Audio Data does not have a valid sequence of Preambles.");
                    result2 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has valid sequence of Preambles.");
                }
                if (!auRes.VbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have V bit equal to \"0\".");
                    result2 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has V bit equal to \"0\".");
                }
                if ( ! BitsMatch(ref tester, ref auRes.CsBits.bits, 0, 59, 32, 32, BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }
                CsAudioSF csSF2 = tester.Convert2CsSF(SampleRate1, (int)AudioBW.BW_16B);
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 3 * 8 + 0, 8 * 26 - 1, (byte)csSF2, (byte)csSF2, BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }

                /* check RESERVED and LFEPBL */
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 4 * 8 + 0, 0x0f, 0x00, 0x01, BitsPrintType.MatchSkip) &&
                    !BitsMatch(ref tester, ref auRes.CsBits.bits, 4 * 8 + 0, 0x0f, (byte)2, (byte)2, BitsPrintType.NoMatchFail))

                {
                    result2 = TestResult.FAILED;
                }

                /* check Multi-channel count*/
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 5 * 8 + 4, 0x0f, 11, 11, BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }

                /* check the DUT will write the byte as 0xfe. */
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 8 * 17 + 0, 0xff, 0xfe, 0xfe, BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }

                // Bytes 19 to 21 of the channel status must equal the first three entries of the
                // CDF speaker list, in order.
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 8 * 19 + 0, 0xff, cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[ 0 ], cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[0], BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 8 * 20 + 0, 0xff, cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[1], cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[1], BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }
                if (!BitsMatch(ref tester, ref auRes.CsBits.bits, 8 * 21 + 0, 0xff, cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[2], cdf.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM[2], BitsPrintType.NoMatchFail))
                {
                    result2 = TestResult.FAILED;
                }

                if (!auRes.PbitsCorrect)
                {
                    tester.Log("Error : Audio Data does not have correct P bits.");
                    result2 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data has correct P bits.");
                }

                // ECC counts as enabled when more than half the non-zero audio carries a valid ECC
                // field. Exactly 0.5 still passes.
                if (auRes.ECCPercent > 0.5f)
                {
                    tester.Log("Error : Audio Data is sent with ECC enabled (non-zero Audio Data contains a valid ECC field more than 50% of the time).");
                    result2 = TestResult.FAILED;
                }
                else
                {
                    tester.Log("Audio Data is sent with ECC disabled.");
                }
                // The mute procedure runs once per sample rate, and only when the CDF says the
                // operator can control mute. Only a FAILED result from it affects the verdict.
                if (!cdf.CDF_EARC_OP_CAN_CONTROL_MUTE)
                {
                    tester.Log("DUT's cdf value CDF_EARC_OP_CAN_CONTROL_MUTE is \"N\", skip mute steps.");
                }
                else
                {
                    if ( CheckTxMuteProcedure(ref tester, "CDF_EARC_OP_CONTROL_AUDIO_PROC", cdf.CDF_EARC_OP_CONTROL_AUDIO_PROC) ==
                    TestResult.FAILED)
                    {
                        result2 = TestResult.FAILED;
                    }
                }
            }
            // A warning never hides a failure: WARNING is returned only when every check passed.
            if (hasCaWarn && result2 == TestResult.PASSED)
            {
                return TestResult.WARNING;
            }
            return result2;
        }
        #endregion
    }
}
