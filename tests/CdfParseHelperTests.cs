/*
 * Checks how CdfParseHelper reads capability fields of an eARCTE_core through ICdf: the sample
 * rate each parse option selects, the compressed coding type taken from the support flags or from
 * a layout's descriptor bytes, and the channel allocation list. The helper takes the ICdf by ref,
 * so each test first puts the core into an ICdf local; that local refers to the same object, so
 * later changes to the core's lists are seen by the next call.
 */
using System;
using System.Collections.Generic;
using eARCBasic;
using eARCBasic.Interfaces;
using Xunit;

namespace eARC.Tests
{
  public class CdfParseHelperTests
  {
    [Fact]
    public void SampleRatesFollowEachOption()
    {
      // Each option reads its own fields: with both the 44.1 kHz and 32 kHz 2-channel flags set,
      // Fastest_2ch_Basic gives 44.1 kHz, while the LPCM fields hold rates in kHz, so 96 maps to
      // SF_96_0K and 192 to SF_192_0K.
      ICdf cdf = new eARCTE_core { CDF_EARC_2CH_44_1 = true, CDF_EARC_2CH_32 = true, CDF_EARC_MULTI_CHANNEL_2CH_32 = true,
        CDF_EARC_FASTEST_LPCM_2_CHANNEL = 96, CDF_EARC_FASTEST_LPCM_8_CHANNEL = 192, CDF_EARC_FASTEST_LPCM_16_CHANNEL = 96 };
      Assert.Equal(AudioSF.SF_44_1K, CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Basic));
      Assert.Equal(AudioSF.SF_96_0K, CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_2ch_Lpcm));
      Assert.Equal(AudioSF.SF_32_0K, CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Basic));
      Assert.Equal(AudioSF.SF_192_0K, CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_Nch_Lpcm));
      Assert.Equal(AudioSF.SF_96_0K, CdfParseHelper.GetCdfSF(ref cdf, CdfParseOption.Fastest_16ch_Lpcm));
      // An LPCM value of 44 gives SF_NONE, so that field maps no rate for it.
      ICdf none = new eARCTE_core { CDF_EARC_FASTEST_LPCM_2_CHANNEL = 44 };
      Assert.Equal(AudioSF.SF_NONE, CdfParseHelper.GetCdfSF(ref none, CdfParseOption.Fastest_2ch_Lpcm));
    }

    [Fact]
    public void CompressTypeTakesTheFlagsFirstThenTheDescriptor()
    {
      var core = new eARCTE_core { CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A = true };
      core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte> { 0x3F, 0x07, 0xC0 };   // DTS, 8 ch
      ICdf cdf = core;
      // The layout A DTS flag alone gives DTS for the slowest option, while the fastest layout A
      // option, with nothing set for it, gives ReferStreamHeader.
      Assert.Equal(AudioCodingType.DTS, CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutA));
      Assert.Equal(AudioCodingType.DTS, CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Slowest_LayoutB));
      Assert.Equal(AudioCodingType.ReferStreamHeader, CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutA));
      core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte> { 0x15, 0x07 };
      // This descriptor makes the helper throw a plain Exception instead of returning a type.
      Assert.Throws<Exception>(() => CdfParseHelper.GetCdfCompressType(ref cdf, CdfParseOptionCompress.Fastest_LayoutB));
    }

    [Fact]
    public void ChannelAllocationsAreCheckedAgainstTheSpeakerTable()
    {
      var core = new eARCTE_core();
      core.CDF_EARC_CHANNEL_ALLOCATION_LIST = new List<byte> { 0x0B, 0x60, 0x13, 0x12 };
      ICdf cdf = core;
      // The same list gives 7.1 as its maximum yet makes GetCdfCAList throw; an empty list gives
      // 2.0 as the maximum and still throws.
      Assert.Equal(AudioCA.CA_7_1_CH, CdfParseHelper.GetCdfMaxCA(ref cdf));
      Assert.Throws<Exception>(() => CdfParseHelper.GetCdfCAList(ref cdf));
      core.CDF_EARC_CHANNEL_ALLOCATION_LIST = new List<byte>();
      Assert.Equal(AudioCA.CA_2_0_CH, CdfParseHelper.GetCdfMaxCA(ref cdf));
      Assert.Throws<Exception>(() => CdfParseHelper.GetCdfCAList(ref cdf));
    }
  }
}
