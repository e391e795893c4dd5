/*
 * Runs four conformance checks for an eARC link: one drives a sink-side device under test, one
 * relies on an operator plus packet capture, and two drive a source-side device. Each method logs
 * every check and returns a TestResult. A failed check usually sets FAILED and the method carries
 * on, while missing capture data or an operator cancel returns INCONCLUSIVE at once. The test
 * harness (ISinkTester or ISourceTester) supplies connection procedures, captured packets and
 * messages, and operator prompts. The parsed ICdf settings decide which iterations run, which
 * cases are skipped and which status bits are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eARCBasic.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;

namespace eARCBasic.Test_Cases {
    partial class TC
    {
        /// <summary>
        /// Runs the connection procedure twice, with the fastest and then the slowest legal COMMA
        /// response time. After each run it checks the receiver's connection timings, its COMMA
        /// patterns and the CAP_CHNG and eARC_HPD bits read from its heartbeat registers. FAILED is
        /// sticky across both iterations, but a missing first heartbeat read returns INCONCLUSIVE
        /// straight away and drops any earlier FAILED.
        /// </summary>
        public static TestResult rx_HF_5_2_20(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-2-20 ...");
            // Reset comes before any iteration so both runs start from the same tester state; it
            // is not repeated between iterations.
            tester.Reset();


            // Only param0 is read below; it becomes the transmitter's COMMA valid time for that
            // iteration.
            TestParam[] testParams = {
                new TestParam(SpecValues.Ttx_conn_earc_valid.Minimum, 0, "Fastest legal COMMA response"),
                new TestParam(SpecValues.Ttx_conn_earc_valid.Maximum, 0, "Slowest legal COMMA response")
            };

            // Declared outside the loop so a duration measured in the first iteration is sent to
            // the tester in the second; the first run starts with 0.
            int heartBeatLength = 0;
            TestResult result = TestResult.PASSED;

            foreach (TestParam testParam in testParams)
            {
                tester.Log("\n---> running iteration : \"{0}\"", testParam.description);

                var config = new ConnectionTimingConfigsTx();
                // The test period is multiplied by 1000 to change units before it is handed to the
                // procedure, for example 5 becomes 5000.
                config.Ttx_conn_earc_valid = testParam.param0;
                // add timeout:
                config.cdf_test_period = cdf.CDF_EARC_TEST_PERIOD*1000;

                // Must be set before the connection procedure, because that procedure is what
                // exchanges heartbeats with the DUT.
                tester.SetDUTHeartBeatLength(heartBeatLength);

                // A failed procedure only marks FAILED, so the timing checks below still run on
                // whatever GetLastCommonTimings returns.
                if (!tester.Establish_Connection_to_eARC_RX_Procedure(config, false))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_RX_Procedure()");
                    result = TestResult.FAILED;
                }

                // All timing fields are raw capture values; dividing by 1,000,000 gives the
                // milliseconds printed in the logs, for example 150,000,000 becomes 150.0 ms.
                var stat = tester.GetLastCommonTimings();

                // check power-on to connection establish
                float value = stat.Trx_conn_start / 1000000.0f;
                if (value < SpecValues.Trx_conn_start.Minimum || value > SpecValues.Trx_conn_start.Maximum)
                {
                    tester.Log("Error : timing checks fail - Trx_conn_start = {0}, not in range [{1}, {2}] ms", value,
                        SpecValues.Trx_conn_start.Minimum, SpecValues.Trx_conn_start.Maximum);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("timing checks ok - Trx_conn_start = {0}, in range [{1}, {2}] ms", value,
                        SpecValues.Trx_conn_start.Minimum, SpecValues.Trx_conn_start.Maximum);
                }

                // check ON time for first burst
                float value_minOn = stat.Trx_conn_comma_on.Minimum / 1000000.0f;
                float value_maxOn = stat.Trx_conn_comma_on.Maximum / 1000000.0f;
                // The measured minimum ON time is compared with the spec minimum and the measured
                // maximum with the spec maximum, so every burst must fall inside the range, not
                // just their average.
                if (value_minOn < SpecValues.Trx_conn_comma_on.Minimum || value_maxOn > SpecValues.Trx_conn_comma_on.Maximum)
                {
                    tester.Log("Error : timing checks fail - Trx_conn_comma_on = {0}-{1}, not in range [{2}, {3}] ms", value_minOn, value_maxOn,
                        SpecValues.Trx_conn_comma_on.Minimum, SpecValues.Trx_conn_comma_on.Maximum);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("timing checks ok - Trx_conn_comma_on = {0}-{1}, in range [{2}, {3}] ms", value_minOn, value_maxOn,
                        SpecValues.Trx_conn_comma_on.Minimum, SpecValues.Trx_conn_comma_on.Maximum);
                }


                // check  OFF time for burst
                float value_minOff = stat.Trx_conn_comma_off.Minimum / 1000000.0f;
                float value_maxOff = stat.Trx_conn_comma_off.Maximum / 1000000.0f;
                // Same two-sided check as the ON time, applied to the gaps between bursts.
                if (value_minOff < SpecValues.Trx_conn_comma_off.Minimum || value_maxOff > SpecValues.Trx_conn_comma_off.Maximum)
                {
                    tester.Log("Error : timing checks fail - Trx_conn_comma_off = {0}-{1}, not in range [{2}, {3}] ms", value_minOff, value_maxOff,
                        SpecValues.Trx_conn_comma_off.Minimum, SpecValues.Trx_conn_comma_off.Maximum);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("timing checks ok - Trx_conn_comma_off = {0}-{1}, in range [{2}, {3}] ms", value_minOff, value_maxOff,
                        SpecValues.Trx_conn_comma_off.Minimum, SpecValues.Trx_conn_comma_off.Maximum);
                }

                // A value of -1 means no COMMA pattern had a digital error; any other value is the
                // index of the bad pattern, which is logged.
                if (stat.comma_index_with_error != -1)
                {
                    tester.Log("Error : Digital Pattern of COMMA Pattern [{0}] is not correct.", stat.comma_index_with_error);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("timing checks ok - Digital Pattern of COMMA Patterns are correct.");
                }

                // Without a first heartbeat read none of the register checks below make sense, so
                // the whole test stops here.
                if (stat.HB_first_read_value == -1)
                {
                    tester.Log("Error : failed to find first read byte from captured data, abort test!");
                    return TestResult.INCONCLUSIVE;
                }

                // It is enough for either of the first two heartbeat reads to carry CAP_CHNG; the
                // check fails only when both of them lack the bit.
                if ((stat.HB_first_read_value & (int)SpecValues.BIT_CAP_CHNG) != (int)SpecValues.BIT_CAP_CHNG &&
                    (stat.HB_second_read_value & (int)SpecValues.BIT_CAP_CHNG) != (int)SpecValues.BIT_CAP_CHNG
                    )
                {
                    tester.Log("Error : DUT does not set CAP_CHNG to \"1\" in its first nor second Heartbeat sequence, reg value = 0x{0:X2}, 0x{1:X2}", stat.HB_first_read_value, stat.HB_second_read_value);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT sets CAP_CHNG to \"1\" in its first or second Heartbeat sequence, reg value = 0x{0:X2}, 0x{1:X2}", stat.HB_first_read_value, stat.HB_second_read_value);
                }


                // Only the first heartbeat read is checked, and only when the CDF says the
                // eARC_HPD bit is not supported.
                if (!cdf.CDF_EARC_HPD_BIT_SUPPORTED)
                {
                    // for "Im not supporting eARC 'HPD'". See CDF spec page 7-9.
                    if ((stat.HB_first_read_value & (int)SpecValues.BIT_EARC_HPD) == (int)SpecValues.BIT_EARC_HPD)
                    {
                        tester.Log("Error : DUT sets eARC_HPD to \"1\" in its first Heartbeat sequence, reg value = 0x{0:X2}", stat.HB_first_read_value);
                        result = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("DUT sets eARC_HPD to \"0\" in its first Heartbeat sequence, reg value = 0x{0:X2}", stat.HB_first_read_value);
                    }
                }

                // Counts heartbeat read transactions across all captured messages so the second
                // one can be timed.
                int heartbeat_count = 0;
                // Holds the first heartbeat payload that has any bit outside the CDF ignore mask;
                // it stays -1 when every payload is clean.
                int bitStatusInfo = -1;
                // The low nibble is a state: 0 means no CAP_CHNG seen yet, 1 means CAP_CHNG read
                // as set, 2 means it then dropped without a write. Each write carrying CAP_CHNG
                // adds 16, which freezes that state.
                int statePresence = 0; // bit0 is the registers ever set CAP_CHNG to 1, bit1 is CAP_CHNG ever to 0.
                // Set once any heartbeat read payload shows CAP_CHNG clear; after that it does not
                // go back.
                bool CAP_CHNG_Became_0 = false;
                /*
                 * gathering Bit Error information
                 */
                var capturedMessages = tester.GetCaptureMessages();
                // Only heartbeat messages are examined; within them, reads feed the bit checks and
                // writes feed the state machine's freeze.
                for (int i = 0; i < capturedMessages.Count; i++)
                {
                    var message = capturedMessages[i];
                    if (message.Type == MessageType.MT_HEART_BEAT)
                    {
                        //
                        // check HB duration. 
                        //
                        foreach (var dpacket in message.Packets)
                        {
                            if (dpacket.Type == TransType.TT_HB_READ)
                            {
                                heartbeat_count++;
                                // The second read is the one that gets timed, so the duration
                                // comes from a heartbeat that follows an earlier one.
                                if (heartbeat_count == 2)
                                {

                                    // The duration is this message's timestamp minus the previous
                                    // captured message's timestamp, minus the response time of the
                                    // first data item.
                                    long cecTimePassed = message.TimeStamp - capturedMessages[i-1].TimeStamp - dpacket.Data[0].RespTime;
                                    // Dividing by 1000 gives microseconds, for example 12,000,000
                                    // − 2,000,000 = 10,000,000 becomes 10000 µs, which the next
                                    // iteration passes to SetDUTHeartBeatLength.
                                    heartBeatLength = (int)(cecTimePassed/1000);
                                    tester.Log("DUT's HeartBeat Duration is measured = {0} us.", heartBeatLength);

                                }
                                foreach (var dpacket_d in dpacket.Data)
                                {
                                    if (dpacket_d.IsValue)
                                    {
                                        if (bitStatusInfo == -1)
                                        {
                                            // Masking with the complement of the ignore mask
                                            // leaves only the bits that are not allowed to be set.
                                            // For example, with an ignore mask of 0x01, the
                                            // payload 0x03 leaves 0x02, so 0x03 is recorded.
                                            if ((dpacket_d.Payload & ~cdf.CDF_EARC_HBEAT_RX_IGNORE) != 0)
                                            {
                                                bitStatusInfo = (int)(dpacket_d.Payload);
                                            }
                                        }
                                        // Only the first clear CAP_CHNG matters; later reads
                                        // cannot undo the flag.
                                        if (CAP_CHNG_Became_0 == false)
                                        {
                                            if ((dpacket_d.Payload & (int)SpecValues.BIT_CAP_CHNG) == 0)
                                            {
                                                CAP_CHNG_Became_0 = true;
                                            }
                                        }
                                        // state machine to figure out the status of CAP_CHNG
                                        if (statePresence < 16) {
                                            // Both checks run on the same payload in order, so a
                                            // set bit moves state 0 to 1, and the second check
                                            // then leaves it at 1.
                                            if (statePresence == 0 && ((dpacket_d.Payload & (int)SpecValues.BIT_CAP_CHNG) == (int)SpecValues.BIT_CAP_CHNG))
                                            {
                                                statePresence = 1;
                                            }
                                            // Reaching 2 means CAP_CHNG went from 1 to 0 while no
                                            // write with CAP_CHNG had yet been seen, which is the
                                            // failure case tested after the loop.
                                            if (statePresence == 1 && ((dpacket_d.Payload & (int)SpecValues.BIT_CAP_CHNG) == 0))
                                            {
                                                statePresence = 2;
                                            }
                                        }

                                    }

                                }
                            }
                            else if (dpacket.Type == TransType.TT_HB_WRITE)
                            {
                                foreach (var dpacket_d in dpacket.Data)
                                {
                                    if (dpacket_d.IsValue)
                                    {
                                        if ((dpacket_d.Payload & (int)SpecValues.BIT_CAP_CHNG) == (int)SpecValues.BIT_CAP_CHNG)
                                        {
                                            // For example, a read with the bit set gives 1 and a
                                            // write with the bit set gives 17. A later clear read
                                            // is then ignored because 17 is not below 16, and 17 &
                                            // 0xF is 1, so the check passes.
                                            statePresence += 16; // prevent state machine going reverse.
                                        }
                                    }

                                }
                            }

                        }
                    }
                }

                // Masking with 0xF removes the added multiples of 16, so a frozen 2 (for example
                // 18) still fails, and a frozen 1 or 0 passes.
                if ((statePresence & 0xF) == 2) {
                    tester.Log("Error : DUT does not keep CAP_CHNG = \"1\" before seeing CAP_CHNG_CONF from transmitter side.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("DUT keeps CAP_CHNG = \"1\" before seeing CAP_CHNG_CONF from transmitter side.");
                }

                // Any recorded payload means some heartbeat read set a bit the CDF does not allow
                // the receiver to set.
                if (bitStatusInfo != -1)
                {
                    tester.Log("Error : the remaining value other than CDF_EARC_HBEAT_RX_IGNORE is not 0x00, status register = 0x{0:X}", bitStatusInfo);
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("The remaining value other than CDF_EARC_HBEAT_RX_IGNORE are all 0x00");
                }

                 // Checked separately from the state machine, so a receiver that never clears
                 // CAP_CHNG fails even though its state stays at 1.
                 if (!CAP_CHNG_Became_0) {
                     tester.Log("Error : the bit CAP_CHNG does not become \"0\" at least once");
                     result = TestResult.FAILED;
                 }
                 else
                 {
                     tester.Log("The bit CAP_CHNG becomes \"0\" at least once");
                 }


            }

            // PASSED only if no check in either iteration set FAILED.
            return result;
        }


        /// <summary>
        /// An operator unplugs the DUT, confirms an LED on the transmitter board, and plugs the DUT
        /// back in. The method then scans the captured packets for COMMA bursts and for the DDC
        /// status write and read that precede heartbeats. Timing is measured from the last HPD
        /// rise; operator cancels and missing capture data give INCONCLUSIVE.
        /// </summary>
        public static TestResult rx_HF_9_20_early(ISinkTester tester, ICdf cdf)
        {
            tester.Log("running test HF 9-20 (early CTS version)...");
            // Cancelling any operator prompt ends the test as INCONCLUSIVE instead of FAILED.
            if (!tester.AskUserOperation("Please unplug DUT from Salzburg Tx starter kit."))
            {
                tester.Log("User indicates failed to operate DUT!");
                return TestResult.INCONCLUSIVE;
            }

            var ret = TestResult.PASSED;
            // The reset happens while the DUT is unplugged, so the capture read later covers the
            // reconnect.
            tester.Reset();

            // The LED answer only marks FAILED; the capture checks below still run.
            if (false == tester.AskUserDecision("Is LED 2 blinking at correct rate on eARC Tx board?"))
            {
                tester.Log("Error : eARC TX LED 2 is not blinking at the correct rate.");
                ret = TestResult.FAILED;
            }



            if (!tester.AskUserOperation("Please connect DUT to Salzburg Tx starter kit."))
            {
                tester.Log("User indicates failed to operate DUT!");
                return TestResult.INCONCLUSIVE;
            }

            // The packet list is read once and scanned in a single pass, so every index check
            // below refers to positions in this list.
            var packets = tester.GetCapturePackets();

            // A value of -1 means no HPD rise was captured, so there is no reference point for the
            // first COMMA.
            long lastHpdRiseTime = tester.GetLastHpdRiseTime();
            if (lastHpdRiseTime == -1)
            {
                tester.Log("Error : failed to get last HPD rise time.");
                return TestResult.INCONCLUSIVE;
            }

            // index counts COMMA packets seen so far and decides which checks apply: the start
            // time for the first and the gap for the second.
            int index = 0;    // count number of comma
            long lastCommaOffTimeStamp = -1;
            // Each of these stays -1 until found, and only the first match is kept.
            int index_0xD1 = -1, index_0xD0 = -1, index_firstHeartbeat = -1;
            for (int i = 0; i < packets.Count; i++)
            {
                if (packets[i].Type == PacketType.PT_COMMA)
                {
                    tester.Log("--- --- Found <Comma> command at packet index = {0} --- ---", i);
                    if (index == 0)
                    {
                        /*
                         * Salzburg starter kit uses Comma ON time as per CDF's specification, so below tests should PASS.
                         */
                        var timeComma = (packets[i].TimeStamp - lastHpdRiseTime) / 1000.0f / 1000.0f;
                        // A negative time means the COMMA timestamp is earlier than the HPD rise;
                        // it is reported separately from the too-late case.
                        if (timeComma < 0)
                        {
                            tester.Log("Error : Comma payload is detected before HPD rise edge.");
                            ret = TestResult.FAILED;
                        }
                        else if (timeComma > SpecValues.Trx_conn_start.Maximum)
                        {
                            tester.Log("Error : time from HPD HIGH (2.0V Input Level) to the first COMMA Burst = {0}ms > {1}ms.",
                                timeComma,
                                SpecValues.Trx_conn_start.Maximum);

                            ret = TestResult.FAILED;
                        }
                        else
                        {
                            tester.Log("Time from HPD HIGH (2.0V Input Level) to the first COMMA Burst = {0}ms in range.", timeComma);
                        }
                        // The end of the first burst is its start plus its duration, and the gap
                        // to the second burst is measured from here. It is set only once, so only
                        // the first gap is checked.
                        lastCommaOffTimeStamp = packets[i].TimeStamp + packets[i].Duration;
                    }
                    else if (index == 1)
                    {   // (1.5 SHOULD in future, v1.5, CTS 1.3.1)
                        // For example, a first burst ending at 200,000,000 and a second one
                        // starting at 203,000,000 gives a gap of 3.0 ms.
                        var timeOffBetweenComma = (packets[i].TimeStamp - lastCommaOffTimeStamp) / 1000.0f / 1000.0f;
                        if (timeOffBetweenComma > SpecValues.Ttx_conn_comma_off.Maximum ||
                            timeOffBetweenComma < SpecValues.Ttx_conn_comma_off.Minimum)
                        {
                            tester.Log("Error : gap between 1st and 2nd Comma = {0}ms not in range[{1},{2}]ms."
                                , timeOffBetweenComma, SpecValues.Ttx_conn_comma_off.Minimum, SpecValues.Ttx_conn_comma_off.Maximum);
                            ret = TestResult.FAILED;
                        }
                        else
                        {
                            tester.Log("Gap between 1st and 2nd Comma = {0}ms in range.", timeOffBetweenComma);
                        }
                    }

                    // (1.4), (1.5 SHOULD)
                    float timeOnLastComma = (packets[i].Duration) / 1000.0f / 1000.0f;
                    // ON duration and bit pattern are checked for every COMMA, not only the first
                    // two.
                    if (timeOnLastComma > SpecValues.Ttx_conn_comma_on.Maximum ||
                        timeOnLastComma < SpecValues.Ttx_conn_comma_on.Minimum)
                    {
                        tester.Log("Error : duration of the {0} Comma On = {1}ms not in range[{2},{3}]ms."
                            , index + 1, timeOnLastComma, SpecValues.Ttx_conn_comma_on.Minimum, SpecValues.Ttx_conn_comma_on.Maximum);
                        ret = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Duration of the {0} Comma On = {1}ms in range.", index + 1, timeOnLastComma);
                    }
                    // BitError on the packet is the only pattern check; the code does not inspect
                    // the payload bits itself.
                    if (packets[i].BitError)
                    {
                        tester.Log("Error : Comma pattern does not consist of all alternating '1' and '0'.");
                        ret = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Comma pattern consists of all alternating '1' and '0'.");
                    }

                    /*Test Step 3. Ensure sending heart-beats after DDC communication. In this example test, Salzburg does not send DDC heart-beat at all */
                    if (index_firstHeartbeat != -1)
                    {
                        // index_firstHeartbeat is set only after both the 0xD0 read and the 0xD1
                        // write sequences are found, to the smaller of their two indexes. Any
                        // COMMA that comes after both of them is reported here as a heartbeat
                        // before COMMA.
                        tester.Log("Error : found heart-beat before Comma pattern [{0}].", index + 1);
                        ret = TestResult.FAILED;
                    }
                    else
                    {
                        tester.Log("Found no heart-beat before Comma pattern [{0}].", index + 1);
                    }


                    index++;
                }

                /*Start searching DDC command prior to Comma pattern.
                 * CDC i/f spec 6.8.3, 6.8.4 */
                if (packets[i].Type == PacketType.PT_CMD && packets[i].Payload == DDC_CMD.WRITE && i + 9 < packets.Count)
                {
                    // Requires ten packets from i onward, the guard being i + 9 < Count. The inner
                    // loop stops at the first COMMA among them, so count_comma reaches 10 only
                    // when none of the ten is a COMMA. For example, a write at 20 and a COMMA at
                    // 25 stop the loop at 5 and nothing is recorded.
                    int count_comma = 0;
                    for (count_comma = 0; count_comma < 10; count_comma++)
                    {
                        // Serch for DDC command in advance.
                        if (packets[i + count_comma].Type == PacketType.PT_COMMA)
                        {
                            break; // Jump out from the for-loop because no DDC packet is left before Comma.
                        }                        
                    }
                    // Packet i + 4 must be a data packet carrying the source status offset; only
                    // then is this write taken as the status sequence.
                    if (index_0xD1 == -1 && count_comma == 10 &&
                        // Search for DDC command 0xD1.
                        packets[i + 4].Type == PacketType.PT_DATA && packets[i + 4].Payload == SpecValues.SOURCE_STATUS_OFFSET)
                    {
                        index_0xD1 = i;
                        tester.Log("--- --- Found DDC <Write> 0xD1 sequence at packet index = {0} --- ---", i);
                    }
                }
        
                // Same ten-packet look-ahead as for the write, applied to read commands and
                // matched against the sink status offset.
                if (packets[i].Type == PacketType.PT_CMD && packets[i].Payload == DDC_CMD.READ && i + 9 < packets.Count)
                {
                    int count_comma = 0;
                    for (count_comma = 0; count_comma < 10; count_comma++)
                    {
                        // Serch for DDC command in advance.
                        if (packets[i + count_comma].Type == PacketType.PT_COMMA)
                        {
                            break; // Jump out from the for-loop because no DDC packet is left before Comma.
                        }
                    }
                    if (index_0xD0 == -1 && count_comma == 10 &&
                        // Search for DDC command 0xD0.
                        packets[i + 4].Type == PacketType.PT_DATA && packets[i + 4].Payload == SpecValues.SINK_STATUS_OFFSET)
                    {
                        index_0xD0 = i;
                        tester.Log("--- --- Found DDC <Read> 0xD0 sequence at packet index = {0} --- ---", i);
                    }
                }

                // A heart-beat FIRST SHOULD NOT be sent before sending Comma.
                if (index_firstHeartbeat == -1 && index_0xD0 != -1 && index_0xD1 != -1)
                {
                    //Note that the order of the packets may have irregularity. So we should return smaller value out of the two.
                    index_firstHeartbeat = Math.Min(index_0xD0, index_0xD1);
                }

            }



            // With no COMMA at all none of the per-burst checks ran, so INCONCLUSIVE replaces any
            // FAILED from the LED or the HPD steps.
            if (index == 0)
            {
                tester.Log("Error : found no Comma packet!");
                return TestResult.INCONCLUSIVE;
            }


            // PASSED only if every checked COMMA and the LED answer were good.
            return ret;
        }

        /// <summary>
        /// Connects to the source DUT with the COMMA handshake turned off by the config flag and
        /// looks for a CEC ARC request after HPD rise. If one is found, it must come later than the
        /// spec's minimum timeout. If none is found, the method first accepts an earlier ARC
        /// exchange anywhere in the capture. Otherwise it power-cycles the port, sends an ARC
        /// initiate from the tester, and accepts any ARC message seen within the following minute.
        /// </summary>
        public static TestResult tx_HF_5_1_52(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-52 ...");
            // Devices that do not declare legacy ARC support are skipped, not failed.
            if (!cdf.CDF_EARC_ARC_SUPPORTED)
            {
                tester.Log("CDF_EARC_ARC_SUPPORTED is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            // Port 0 is treated as unconfigured, which fails the test before any hardware is
            // touched.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }
            // The operator confirms that the DUT port matching the CDF port number is the one
            // cabled.
            string query_string = string.Format("Is Port {0} under test?", cdf.CDF_EARC_TEST_PORT_NO);

            bool answer = tester.AskUserOperation(query_string);
            if( false == answer )
            {
                tester.Log("Error : User canceled the operation.");
                return TestResult.INCONCLUSIVE;
            }
            //make sure we are in the right state

            tester.stopSalzburg(true);
            // The tester is stopped, given a 200 ms pause, switched to the port and restarted, so
            // the port change happens while it is idle.
            Thread.Sleep(200);

            // Only the low 8 bits of the port number are kept, for example 258 becomes 2.
            byte test_port = ((byte)((cdf.CDF_EARC_TEST_PORT_NO) & 0xff));
            tester.setPort(test_port);

            tester.stopSalzburg(false);
            tester.Reset();

            //timings are not a concern in this test, reset config
            var config = new ConnectionTimingConfigsRx();
            // Timing settings are left at defaults; only the flag that stops COMMA transmission is
            // set.
            config.not_send_comma = true;

            // The third argument passes the port selected above to the procedure.
            if (!tester.Establish_Connection_to_eARC_TX_Procedure(config, true, test_port))
            {
                tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                return TestResult.FAILED;
            }

            // The HPD rise time is the reference for the CEC timing check and the filter for the
            // first scan.
            long lastHpdRiseTime = tester.GetLastHpdRiseTime();
            if ( lastHpdRiseTime == -1)
            {
                tester.Log("Error : failed to get last HPD rise time.");
                return TestResult.INCONCLUSIVE;
            }
            // Messages are matched by substrings of their decoded text: "TV[0]->" marks messages
            // sent by the TV, and "->AS[5]" marks messages sent to the audio system.
            var cecMessageList = tester.GetCaptureCecMessages(true);

            // Stays -1 unless a Request_ARC_Initiation after the HPD rise is found, and the first
            // such message wins.
            long cecInitTime = -1;
            foreach (var message in cecMessageList)
            {
                // check for xxx->TV
                if ((message.TimeStamp > lastHpdRiseTime) &&
                    message.DecodedString.Contains("TV[0]->") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]"))
                {
                    cecInitTime = message.TimeStamp;
                    tester.Log("lastHpdRiseTime = {0}", lastHpdRiseTime);
                    tester.Log("cecInitTime = {0}", cecInitTime);
                    break;
                }
                // check for xxx->Audio
                else if ((message.TimeStamp > lastHpdRiseTime) &&
                         message.DecodedString.Contains("->AS[5]") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]"))
                {
                    cecInitTime = message.TimeStamp;
                    tester.Log("lastHpdRiseTime = {0}", lastHpdRiseTime);
                    tester.Log("cecInitTime = {0}", cecInitTime);
                    break;
                }
            }

            if (cecInitTime != -1)
            {
                // For example, an HPD rise at 1,000,000,000 and a request at 3,500,000,000 give
                // 2500 ms.
                var cecTimePassed = (cecInitTime - lastHpdRiseTime) / 1000000.0f;
                // A request earlier than the minimum timeout fails. Once a request is found, the
                // method returns here and skips the fallback steps below.
                if (cecTimePassed < SpecValues.Ttx_timeout.Minimum)
                {
                    tester.Log("Error : DUT uses CEC to establish an ARC Connection within TeARC_TX_TIMEOUT from when HPD goes HIGH, measured time = {0} ms.",cecTimePassed);
                    return TestResult.FAILED;
                }

                tester.Log("DUT uses CEC to establish an ARC Connection after TeARC_TX_TIMEOUT from when HPD goes HIGH, measured time = {0} ms.", cecTimePassed);
                return TestResult.PASSED;
            }


            // The rest of the method handles a DUT that sent no ARC request after the HPD rise.
            tester.Log("DUT does not send any CEC commands to establish an ARC Connection within test period time.");

            var ret = TestResult.PASSED;

            // loop to find RequestARC and Report ARCInitiated
            bool foundArcConn = false;
            // This scan has no time filter and also accepts Report_ARC_Initiated, so an ARC
            // exchange anywhere in the capture passes the test.
            foreach (var message in cecMessageList)
            {
                if ((message.DecodedString.Contains("TV[0]->") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]") ||
                     (message.DecodedString.Contains("TV[0]->") && message.DecodedString.Contains("Report_ARC_Initiated[0xc1]"))) ||
                    (message.DecodedString.Contains("->AS[5]") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]") ||
                     (message.DecodedString.Contains("->AS[5]") && message.DecodedString.Contains("Report_ARC_Initiated[0xc1]"))))
                {
                    // Leaves legacy ARC mode before returning, as the end of the method also does.
                    tester.EnterLegacyARCMode(false);
                    foundArcConn = true;
                    return ret;
                }
            }

            // Recomputed from the CDF with the same low-byte rule as before.
            test_port = ((byte)((cdf.CDF_EARC_TEST_PORT_NO) & 0xff));

            tester.stopSalzburg(true);
            // Dropping 5V together with stopping the tester simulates an unplug before the port is
            // selected again.
            tester.Set5vState(false);
            Thread.Sleep(200);
            tester.setPort(test_port);

            // The capture is restarted while the tester is stopped, so the rescan below sees only
            // messages from after the reconnect.
            tester.RestartCapture( true );

            tester.stopSalzburg(false);
            tester.Set5vState(true);

            // Waits 6 s after 5V returns before the tester sends its own ARC initiate.
            Thread.Sleep(6000);
            tester.SendARCInitate();
            // Allows 60 s for the DUT to answer before the capture is read again.
            Thread.Sleep(60000);

            cecMessageList = tester.GetCaptureCecMessages(true);

            foundArcConn = false;
            // Accepts any of the four request or report patterns, in either direction, with no
            // time filter.
            foreach (var message in cecMessageList)
            {
                if ((message.DecodedString.Contains("TV[0]->") && message.DecodedString.Contains("Report_ARC_Initiated[0xc1]")) ||
                    (message.DecodedString.Contains("TV[0]->") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]")) ||
                    (message.DecodedString.Contains("->AS[5]") && message.DecodedString.Contains("Report_ARC_Initiated[0xc1]")) ||
                    (message.DecodedString.Contains("->AS[5]") && message.DecodedString.Contains("Request_ARC_Initiation[0xc3]")))
                {
                    foundArcConn = true;
                    break;
                }
            }

            if (foundArcConn == false)
            {
                tester.Log("Error : Failed to establish an ARC connection with the DUT.");
                ret = TestResult.FAILED;
            }
            else
            {
                tester.Log("Succeed to establish an ARC connection with the DUT.");
            }

            // Leaves legacy ARC mode on both the pass and the fail path of the fallback.
            tester.EnterLegacyARCMode(false);

            return ret;
        }




        /// <summary>
        /// Checks that the source DUT sends compressed Layout B audio without packetization errors.
        /// The operator judges each playback by ear, once per distinct coding type taken from the
        /// CDF. The port is selected before the skip checks, and each iteration reconnects before
        /// asking the DUT to send audio.
        /// </summary>
        public static TestResult tx_HF_5_1_41(ISourceTester tester, ICdf cdf)
        {
            tester.Log("running test HF 5-1-41 ...");

            // Port 0 fails the test before the port switch below.
            if (cdf.CDF_EARC_TEST_PORT_NO == 0)
            {
                tester.Log("Error : Invalid test port");
                return TestResult.FAILED;
            }

            //make sure we are in the right state
            tester.stopSalzburg(true);
            // The stop, 200 ms pause, port switch and restart happen before the skip checks, so
            // the port changes even when the test is then skipped.
            Thread.Sleep(200);
            byte test_port = ((byte)((cdf.CDF_EARC_TEST_PORT_NO) & 0xff));
            tester.setPort(test_port);
            tester.stopSalzburg(false);


            // Skipped unless the CDF says the operator can control compressed audio and the DUT
            // supports compressed Layout B.
            if (false == cdf.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO)
            {
                tester.Log("CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO is \"N\", SKIP this test");
                return TestResult.SKIPPED;
            }
            if (false == cdf.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B)
            {
                tester.Log("CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B is \"N\", SKIP this test.");
                return TestResult.SKIPPED;
            }
            // Fails when the CDF names no compressed Layout B format at all: no AC3, no DTS, and
            // an empty lowest-bitrate list.
            if (!cdf.CDF_EARC_SUPPORTS_AC3_LAYOUT_B &&
                !cdf.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B &&
                cdf.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Count == 0)
            {
                tester.Log("CDF_EARC_SUPPORTS_AC3_LAYOUT_A and CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A are \"N\", and CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A is not defined.");
                return TestResult.FAILED;
            }
            // A single reset before the loop; each iteration only reconnects.
            tester.Reset();

            var result = TestResult.PASSED;

            // Holds at most two coding types, for the slowest and the fastest Layout B formats.
            var codingTypes = new List<AudioCodingType>();
            var ct1 = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutB);
            // A result of ReferStreamHeader names no concrete type, so it is left out of the list.
            if(ct1 != AudioCodingType.ReferStreamHeader)
                codingTypes.Add( ct1 );
            var ct2 = CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutB);
            // The fastest type is added only when it differs from the slowest. For example, two
            // identical AC3 results give one iteration, and if both are ReferStreamHeader the loop
            // does not run and the test passes.
            if(ct2 != ct1 && ct2!=AudioCodingType.ReferStreamHeader)
                codingTypes.Add( ct2 );
            
            foreach (var code in codingTypes)
            {
                tester.Log(" == Running iteration ...");
                // Called again in every iteration, before the connection procedure, so each
                // connection starts with the same capabilities.
                tester.ConfigureCapabilities(7, 0); //just audio, disable AV caps

                var config = new ConnectionTimingConfigsRx();
                // The connection is set up only for the audio check, and the procedure gets the
                // port chosen earlier.
                config.audio_check_only = true;

                if (!tester.Establish_Connection_to_eARC_TX_Procedure(config, false, test_port))
                {
                    tester.Log("Error : Failed to do Establish_Connection_to_eARC_TX_Procedure()");
                    return TestResult.FAILED;
                }


                // tell DUT to send sound.
                if (!OperateDUTSendAudio(tester,
                                    true,
                                    AudioLayout.LoB_Compress,
                                    code,
                                    AudioSF.SF_48_0K,
                                    AudioBW.BW_NONE,
                                    AudioCA.CA_2_0_CH,
                                    "CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC",
                                    cdf.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC))
                {
                    // If the DUT cannot be made to play audio, the remaining coding types are not
                    // tried and the test ends as INCONCLUSIVE.
                    return TestResult.INCONCLUSIVE;
                }

                // The operator's answer is the only audio check; a No marks FAILED and the loop
                // moves on to the next coding type.
                if (false == tester.AskUserDecision("Check audio for Packetization errors :\nAudio Data Packetization errors can be detected by observing no sound, extraneous sound, unnecessary mute, wrong or varying tone frequency, wrong volume, and other problems.\n( Press Yes for good audio and No for bad one. )"))
                {
                    tester.Log("Error : Audio Data Packetization errors are detected.");
                    result = TestResult.FAILED;
                }
                else
                {
                    tester.Log("No Audio Data Packetization error is detected.");
                }
            }

            // PASSED when the operator approved every coding type, or when none qualified.
            return result;
        }
    }
}
