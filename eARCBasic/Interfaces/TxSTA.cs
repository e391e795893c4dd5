/*
 * Configuration and measurement records for connection timing, each constructor setting a complete
 * starting state so a new instance works without further setup. The Rx and Tx connection configs
 * copy their timing values from the Typical entries of SpecValues and each create their own
 * bit-timing object. CommonModeTimings starts its counts at 0 and uses -1 for timeouts, heartbeat
 * values and the error comma index.
 */
namespace eARCBasic.Interfaces
{
    public class CommonModeTimings
    {
        public int Ttx_conn_comma_count;
        public int Ttx_conn_earc_valid;
        public int Ttx_timeout;
        public int HB_first_write_value;
        public int HB_first_read_value;
        public int HB_second_read_value;

        public int Trx_conn_start;
        public int Trx_timeout;

        public ParamMaxMin Trx_conn_comma_on;
        public ParamMaxMin Trx_conn_comma_off;

        public bool extra_comma;
        public int comma_index_with_error;
        public bool first_comma_ignore;

        public CommonModeTimings()
        {
            Ttx_conn_comma_count = 0;
            Ttx_conn_earc_valid = 0;
            // -1 keeps these apart from any non-negative value, whereas counts and the start time
            // begin at 0.
            Trx_timeout = -1;
            Ttx_timeout = -1;
            HB_first_write_value = -1;
            HB_first_read_value = -1;
            HB_second_read_value = -1;
            Trx_conn_start = 0;
            // Each instance gets its own ParamMaxMin objects, so two CommonModeTimings never share
            // them.
            Trx_conn_comma_on = new ParamMaxMin(0, 0, 0);
            Trx_conn_comma_off = new ParamMaxMin(0, 0, 0);
            extra_comma = false;
            // No list index is negative, so -1 here cannot be confused with a real comma position.
            comma_index_with_error = -1;
            first_comma_ignore = false;
        }
    }

    public class ConnectionTimingConfigsRx
    {
        public int Trx_conn_comma_on;
        public int Trx_conn_comma_off;
        public uint cdf_test_period; // bit == period * 1000
        public bool audio_check_only;
        public bool not_send_comma;
        public bool by_pass_conn_check;
        public bool timeout_1st_hb_write;
        public RxBitTiming bit_timing;
        public bool other_hdmi_out;
        public ConnectionTimingConfigsRx()
        {
            // The Typical values are copied into int fields at construction, so changing
            // SpecValues later does not affect existing instances.
            Trx_conn_comma_on = SpecValues.Trx_conn_comma_on.Typical;
            Trx_conn_comma_off = SpecValues.Trx_conn_comma_off.Typical;
            // Same default, 10000, as in ConnectionTimingConfigsTx.
            cdf_test_period = 10000; // bit == period * 1000
            // Every flag of this class starts false.
            audio_check_only = false;
            not_send_comma = false;
            by_pass_conn_check = false;
            timeout_1st_hb_write = false;
            // Each config builds its own RxBitTiming, so editing one config's bit timing leaves
            // the others unchanged.
            bit_timing = new RxBitTiming();
            other_hdmi_out = false;
        }
    }

    public class ConnectionTimingConfigsTx
    {
        public int Ttx_conn_earc_valid;
        public bool hpdLowAfterFirstComma;
        public uint cdf_test_period; // bit == period * 1000
        public bool audio_check_only;
        public bool use_sw_state_machine;
        public bool not_resp_comma;
        public bool arc_extra_reset;
        public bool audio_mode_spdif;
        public StreamAudPath audioPath;
        public AudioDataType audioFile;
        public AudioDataType audioFile2; //2nd audio file
        public TxBitTiming bit_timing;
        public bool forCompressTest;
        public bool read_caps_in_conn;
        public bool snoop_common_msgs;
        public ConnectionTimingConfigsTx()
        {
            // Only Ttx_conn_earc_valid comes from SpecValues here; every bool field starts false.
            Ttx_conn_earc_valid = SpecValues.Ttx_conn_earc_valid.Typical;
            hpdLowAfterFirstComma = false;
            cdf_test_period = 10000; // bit == period * 1000
            audio_check_only = false;
            use_sw_state_machine = false;
            not_resp_comma = false;
            arc_extra_reset = false;
            read_caps_in_conn = false;
            audio_mode_spdif = false;
            // The audio defaults are StreamAudPath.FPGA_SPDIF and file_tone_lpcm_2_chan.
            // audioFile2 starts as Type_Null, so only the first file is set by default.
            audioPath = StreamAudPath.FPGA_SPDIF;
            audioFile = AudioDataType.file_tone_lpcm_2_chan;
            audioFile2 = AudioDataType.Type_Null;
            // A fresh TxBitTiming per config, so bit timing is never shared between instances.
            bit_timing = new TxBitTiming();
            forCompressTest = false;
            snoop_common_msgs = false;
        }
    }

    /// <summary>
    /// setup AT CDS bit timings and heartbeat behavior
    /// these are in ConnectionTimingConfigsRx
    /// </summary>
    public class RxBitTiming
    {
        /// <summary>
        /// Both bit-timing classes take TeARC_Bit_CM and TeARC_TGL_CM from the same SpecValues
        /// entries. This one adds TeARC_CM_RESPONSE, while TxBitTiming adds THeartBeat instead.
        /// </summary>
        public int TeARC_Bit_CM;
        public int TeARC_TGL_CM;
        public int TeARC_CM_RESPONSE;
        public RxBitTiming()
        {
            TeARC_Bit_CM = SpecValues.TeARC_Bit_CM.Typical;
            TeARC_TGL_CM = SpecValues.TeARC_TGL_CM.Typical;
            TeARC_CM_RESPONSE = SpecValues.TeARC_CM_RESPONSE.Typical;
        }
    }

    /// <summary>
    /// setup AT CDS bit timings and heartbeat behavior
    /// these are in ConnectionTimingConfigsTx
    /// </summary>
    public class TxBitTiming
    {
        public int TeARC_Bit_CM;
        public int TeARC_TGL_CM;
        public int THeartBeat;
        public TxBitTiming()
        {
            TeARC_Bit_CM = SpecValues.TeARC_Bit_CM.Typical;
            TeARC_TGL_CM = SpecValues.TeARC_TGL_CM.Typical;
            THeartBeat = SpecValues.THeartBeat.Typical;
        }
    }
}
