/*
 * Enumerations describing audio formats: sample-rate and bit-width flags, channel allocation
 * codes, capability layout and type codes, coding types, named test audio files, capability
 * presets, audio kinds, layouts and channel-status sample-rate codes. System is imported for the
 * Int32.MinValue used in AudioSF. The types hold numeric values only and have no methods.
 */
using System;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// Each known rate is a distinct bit, so several rates can be ORed into one value.
    /// SF_MAXIMUM_UNKNOWN sets only the sign bit, so it overlaps no rate bit.
    /// </summary>
    public enum AudioSF
    {
        SF_NONE = 0,
        SF_32_0K = 1,
        SF_44_1K = 2,
        SF_48_0K = 4,
        SF_88_2K = 8,
        SF_96_0K = 16,
        SF_176_4K = 32,
        SF_192_0K = 64,
        SF_MAXIMUM_UNKNOWN = Int32.MinValue,
    }

    /// <summary>
    /// Bit widths are also one bit each; BW_NONE is zero, the default for the type.
    /// </summary>
    public enum AudioBW
    {
        BW_NONE = 0,
        BW_16B = 1,
        BW_20B = 2,
        BW_24B = 4,
    }

    /// <summary>
    /// Values run without gaps from 0x00 to 0x31. Names with an x carry their own hex code, and
    /// only four codes have channel-count names.
    /// </summary>
    public enum AudioCA
    {  // Audio Channel Allocations in CC3
        CA_2_0_CH = 0x00,
        CA_2_1_CH = 0x01,
        CA_x2_CH = 0x02,
        CA_x3_CH = 0x03,
        CA_x4_CH = 0x04,
        CA_x5_CH = 0x05,
        CA_x6_CH = 0x06,
        CA_x7_CH = 0x07,
        CA_x8_CH = 0x08,
        CA_x9_CH = 0x09,
        CA_xA_CH = 0x0a,
        CA_5_1_CH = 0x0b,
        CA_xC_CH = 0x0c,
        CA_xD_CH = 0x0d,
        CA_xE_CH = 0x0e,
        CA_xF_CH = 0x0f,
        CA_x10_CH = 0x10,
        CA_x11_CH = 0x11,
        CA_x12_CH = 0x12,
        CA_7_1_CH = 0x13,
        CA_x14_CH = 0x14,
        CA_x15_CH = 0x15,
        CA_x16_CH = 0x16,
        CA_x17_CH = 0x17,
        CA_x18_CH = 0x18,
        CA_x19_CH = 0x19,
        CA_x1A_CH = 0x1a,
        CA_x1B_CH = 0x1b,
        CA_x1C_CH = 0x1c,
        CA_x1D_CH = 0x1d,
        CA_x1E_CH = 0x1e,
        CA_x1F_CH = 0x1f,
        CA_x20_CH = 0x20,
        CA_x21_CH = 0x21,
        CA_x22_CH = 0x22,
        CA_x23_CH = 0x23,
        CA_x24_CH = 0x24,
        CA_x25_CH = 0x25,
        CA_x26_CH = 0x26,
        CA_x27_CH = 0x27,
        CA_x28_CH = 0x28,
        CA_x29_CH = 0x29,
        CA_x2A_CH = 0x2a,
        CA_x2B_CH = 0x2b,
        CA_x2C_CH = 0x2c,
        CA_x2D_CH = 0x2d,
        CA_x2E_CH = 0x2e,
        CA_x2F_CH = 0x2f,
        CA_x30_CH = 0x30,
        CA_x31_CH = 0x31
    }

    /// <summary>
    /// Undefined 0x10 lies apart from the single defined code 0x00.
    /// </summary>
    public enum AudioCapExtType
    {
        OneBitRateAudio = 0x00,
        Undefined = 0x10,
    }

    /// <summary>
    /// Codes are not in numeric order; Undefined uses 0x10, above every listed layout code.
    /// </summary>
    public enum AudioCapLayoutType
    {
        Layout2ch_or_A = 0x00,
        Layout8ch_or_B = 0x07,
        Layout16ch = 0x0b,
        Layout32ch = 0x03,
        OneBit6ch = 0x05,
        OneBit12ch = 0x09,
        Undefined = 0x10,
    }

    /// <summary>
    /// Undefined 0x20 is above all listed type codes, which stay within 0x00-0x1e.
    /// </summary>
    public enum AudioCapType
    {
        Unencrypted_2ch_PCM = 0x00,
        Unencrypted_Nch_PCM = 0x10,
        Unencrypted_Table9_24 = 0x18,
        Unencrypted_Compressed = 0x02,
        Encrypted_Compressed = 0x06,
        Encrypted_Nch_PCM = 0x16,
        Encrypted_Table9_24 = 0x1e,
        Undefined = 0x20,
    }

    /// <summary>
    /// Values 0 to 15 fit in four bits.
    /// </summary>
    public enum AudioCodingType
    {
        ReferStreamHeader = 0,
        LPCM = 1,
        AC3 = 2,
        MPEG1 = 3,
        MP3 = 4,
        MPEG2 = 5,
        AAC_LC = 6,
        DTS = 7,
        ATRAC = 8,
        OneBitAudio = 9,
        eAC3_DDplus = 10,
        DTS_HD = 11,
        MAT = 12,
        DST = 13,
        WWAPro = 14,
        ExtCodeType = 15,
    }

    /// <summary>
    /// Values run from 0 to 14 with no gaps.
    /// </summary>
    public enum ExtAudioCodingType
    {
        ReferDB1 = 0,
        NotInUse1 = 1,
        NotInUse2 = 2,
        NotInUse3 = 3,
        MPEG4_HE_AAC = 4,
        MPEG4_HE_AAC_v2 = 5,
        MPEG4_AAC_LC = 6,
        DRA = 7,
        MPEG4_HE_AAC_Plus = 8,
        Rsvd = 9,
        MPEG4_AAC_LC_Plus = 10,
        MPEG_H_3D_Audio = 11,
        AC4 = 12,
        LPCM_3D_Audio = 13,
        Rsvd2 = 14,
    }

    /// <summary>
    /// Type_Null takes value 0 and so is the default for the type; the rest follow in declaration
    /// order.
    /// </summary>
    public enum AudioDataType
    {
        Type_Null,
        file_2_Channel_32k_1k,
        file_2_Channel_48k_1k,
        file_2_Channel_96k_1k,
        file_2_Channel_192k_1k,
        file_2_Channel_checksum_test_1,
        file_2_Channel_checksum_test_2,
        file_8_Channel_2P1Ach_192k_4k,
        file_8_Channel_2P1ch_192k_4k,
        file_8_Channel_5P1ch_192k_4k,
        file_8_Channel_8ch_48k_1k,
        file_8_Channel_8ch_96k_2k,
        file_8_Channel_8ch_192k_4k,
        file_tone_ac3_61937_layout_a,
        file_tone_ac3_61937_layout_b,
        file_tone_ac3_61937_spdif,
        file_tone_dts_61937_layout_a,
        file_tone_dts_61937_layout_b,
        file_tone_dts_61937_spdif,
        file_tone_lpcm_2_chan,
    }

    /// <summary>
    /// Each preset is its own bit, so presets can be combined with OR.
    /// </summary>
    public enum CapabilityConfigs
    {
        CC_2ch_16bit_Compress = 1,
        CC_8ch_16bit_Compress = 2,
        CC_8ch_24bit_LPCM = 4,
        CC_SimplePcm = 8,
        CC_SimpleCompressed = 16,
    }

    /// <summary>
    /// Specifies the bit length and audio components that can be received in I2S.
    /// </summary>
    public enum AudioType
    {
        PCM_2ch,
        PCM_Nch,
        Compressed,
        OneBitRate,

        /// <summary>
        /// Unknown takes value 4, after the four named kinds.
        /// </summary>
        Unknown,
    }

    /// <summary>
    /// Layouts take implicit values 0 to 7 in declaration order.
    /// </summary>
    public enum AudioLayout
    {
        Lo2,
        Lo8,
        LoA_Compress,
        LoB_Compress,
        Lo16,
        Lo32,
        Lo6_OneBit,
        Lo12_OneBit,
    }
 


    /**
     *  This is same with 'hdmi_audio_infoframe' struct of Linux hdmi.h. And its range of enumeration variables are also same.
     *  However, we also allow error-situational values as the tester output result values. Therefore, this can be bigger range
     *  than Linux one.
     */
    public enum CsAudioSF
    {
        /// <summary>
        /// Codes are not contiguous: 0x07 is unused, and the codes after 0x0e also set bits above
        /// the low nibble.
        /// </summary>
        CsSF_44_1K = 0x00,
        NoIndicate = 0x01,
        CsSF_48K = 0x02,
        CsSF_32K = 0x03,
        CsSF_22_05K = 0x04,
        CsSF_384K = 0x05,
        CsSF_24K = 0x06,
        CsSF_88_2K = 0x08,
        CsSF_768K = 0x09,
        CsSF_96K = 0x0a,
        CsSF_64K = 0x0b,
        CsSF_176_4K = 0x0c,
        CsSF_352_8K = 0x0d,
        CsSF_192K = 0x0e,
        CsSF_1536K = 0x45,
        CsSF_256K = 0x4b,
        CsSF_1411_2K = 0x4d,
        CsSF_128K = 0x8b,
        CsSF_705_6K = 0x8d,
        CsSF_1024K = 0xc5,
        CsSF_512K = 0xcb,
        /// <summary>
        /// CsSF_INVALID 0xcc is distinct from every listed rate code.
        /// </summary>
        CsSF_INVALID = 0xcc,
    }

}
