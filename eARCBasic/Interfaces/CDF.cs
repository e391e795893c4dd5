/*
 * Declares how CDF data can be turned into a calculated result, and the read-only set of CDF
 * fields a tester consumes. Two enums choose the calculation: one by channel count and basic or
 * LPCM handling, one by compressed layout and slowest or fastest rate. ICdf exposes every field as
 * a getter only, typed as flags, numbers, byte lists or procedure strings.
 */
using System.Collections.Generic;
using System.Linq;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// Defines the algorithm to get a calculated result from given CDF data.
    /// </summary>
    public enum CdfParseOption
    {
        /// <summary>
        /// As the first member it has value 0, which is also default(CdfParseOption).
        /// </summary>
        Fastest_2ch_Basic,      // default option
        Fastest_2ch_Lpcm,
        Fastest_Nch_Basic,      // 48khz and 24bit fixed
        Fastest_Nch_Lpcm,

        Fastest_16ch_Lpcm
    }

    /// <summary>
    /// Defines the algorithm to get a calculated result from given CDF data and their audio layouts.
    /// </summary>
    public enum CdfParseOptionCompress
    {
        /// <summary>
        /// Slowest and fastest alternate within each layout, giving values 0 to 3.
        /// </summary>
        Slowest_LayoutA,
        Fastest_LayoutA,
        Slowest_LayoutB,
        Fastest_LayoutB
    }





    /// <summary>
    /// All members are get-only, so callers cannot reassign them through this interface.
    /// </summary>
    public interface ICdf
    {
        uint CDF_EARC_TEST_PERIOD { get; }
        bool CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO { get; }
        bool CDF_EARC_OP_CAN_CONTROL_AUDIO { get; }
        /// <summary>
        /// Procedure fields are strings and sit alongside boolean CAN_CONTROL flags of matching
        /// names.
        /// </summary>
        string CDF_EARC_OP_CONTROL_AUDIO_PROC { get; }
        /// <summary>
        /// Multi-valued fields are exposed as List&lt;byte&gt;; the getter cannot be reassigned,
        /// but the list it returns is mutable.
        /// </summary>
        List<byte> CDF_EARC_CHANNEL_ALLOCATION_LIST { get; }
        bool CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION { get; }
        string CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC { get; }
        bool CDF_EARC_LIPSYNC_SUPPORT { get; }
        bool CDF_EARC_ARC_SUPPORTED { get; }
        bool CDF_EARC_OP_CAN_CONTROL_TX_STANDBY { get; }
        string CDF_EARC_OP_CONTROL_TX_STANDBY_PROC { get; }
        bool CDF_EARC_OP_CAN_CONTROL_RX_STANDBY { get; }
        string CDF_EARC_OP_CONTROL_RX_STANDBY_PROC { get; }
        string CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC { get; }
        byte CDF_EARC_HBEAT_RX_IGNORE { get; }
        bool CDF_EARC_OP_CAN_CONTROL_MUTE { get; }
        List<byte> CDF_EARC_TX_OTHER_HDMI_PORTS { get; }
        bool CDF_EARC_HPD_BIT_SUPPORTED { get; }
        /// <summary>
        /// See Table 16 'Native Layout A Compressed Audio Data' in CEA-861-H document(https://standards.cta.tech/kwspub/published_docs/ANSI_CTA_861-H.pdf)
        /// </summary>
        bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A { get; }
        /// <summary>
        /// Per-codec support flags for Layout A, following the general Layout A flag.
        /// </summary>
        bool CDF_EARC_SUPPORTS_AC3_LAYOUT_A { get; }
        bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A { get; }
        /// <summary>
        /// See Table 14 'Native Layout? Compressed Audio Data' in CEA-861-H document(https://standards.cta.tech/kwspub/published_docs/ANSI_CTA_861-H.pdf)
        /// </summary>
        bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B { get; }
        bool CDF_EARC_SUPPORTS_AC3_LAYOUT_B { get; }
        bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B { get; }

        /// <summary>
        /// Basic-rate support flags, one per rate, with separate multi-channel variants and 20-bit
        /// and 24-bit flags.
        /// </summary>
        bool CDF_EARC_2CH_32 { get; }
        bool CDF_EARC_2CH_44_1 { get; }
        bool CDF_EARC_2CH_48 { get; }
        bool CDF_EARC_MULTI_CHANNEL_2CH_32 { get; }
        bool CDF_EARC_MULTI_CHANNEL_2CH_44_1 { get; }
        bool CDF_EARC_MULTI_CHANNEL_2CH_48 { get; }
        bool CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; }
        bool CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; }

        /// <summary>
        /// Fields without the CDF_EARC prefix cover external audio mode and message snooping.
        /// </summary>
        bool External_Audio_Mode { get; }
        string External_Audio_Source { get; }
        bool Snoop_Common_Message { get; }

        /// <summary>
        /// Highest and lowest bitrate format lists are kept separately for each layout.
        /// </summary>
        List<byte> CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; }
        List<byte> CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; }
        List<byte> CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; }
        List<byte> CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; }

        List<byte> CDF_EARC_RX_LPCM_FORMATS { get; }
        List<byte> CDF_EARC_RX_COMPRESSED_FORMATS { get; }

        /// <summary>
        /// Fastest-rate fields are numbers, while 16- and 32-channel support are flags, each with
        /// its own fastest-rate number below.
        /// </summary>
        uint CDF_EARC_FASTEST_LPCM_2_CHANNEL { get; }
        uint CDF_EARC_FASTEST_LPCM_8_CHANNEL { get; }
        bool CDF_EARC_SUPPORTS_16_CHANNEL_LPCM { get; }
        bool CDF_EARC_SUPPORTS_32_CHANNEL_LPCM { get; }

        uint CDF_EARC_FASTEST_LPCM_16_CHANNEL { get; }
        uint CDF_EARC_FASTEST_LPCM_32_CHANNEL { get; }

        List<byte> CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK { get; }
        List<byte> CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM { get; }

        bool CDF_EARC_CDF_CAUSES_EDID_UPDATE { get; }
        string CDF_EARC_TX_OTHER_AUDIO_SOURCES { get; }
        string CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC { get; }

        bool CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO { get; }
        bool CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO { get; }
        string CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC { get; }

        uint CDF_EARC_TEST_PORT_NO { get; }
    }
}
