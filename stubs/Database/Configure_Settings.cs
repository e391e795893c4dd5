// Stand-in for the host shell's settings profile Database.Configure_Settings (and the DatabaseModel namespace): the values the Rx/Tx modules' property grids edit, held in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DatabaseModel
{
    // Imported by Modules.eARCRx (eARCRxModule) but nothing in it is used; the namespace only has to exist.
    internal static class NamespaceDoc { }
}

namespace Database
{
    /// <summary>
    /// One settings profile: the tester's information, the run controls and the DUT's CDF
    /// (capability declaration). The host keeps profiles in its database under an AID; this
    /// stand-in starts each profile from plain defaults (empty text, false, 0, one repetition).
    /// List-valued CDF fields are text here ("0x01, 0x02, "); the views convert them.
    /// </summary>
    public class Configure_Settings
    {
        public Configure_Settings(uint aid)
        {
        }

        public string TE_VERSION { get; set; } = "";
        public string SW_VERSION { get; set; } = "";
        /// <summary>Iterations per test item; 0 would run nothing, so the default is 1.</summary>
        public uint Repeat_Times { get; set; } = 1;

        public bool External_Audio_Mode { get; set; }
        public bool Snoop_Common_Message { get; set; }
        public string External_Audio_Source { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public string DeviceType { get; set; } = "";
        public string ModelNumber { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        public string DeviceVersion { get; set; } = "";
        public uint CDF_EARC_TEST_PERIOD { get; set; }
        public string CDF_EARC_OP_CONTROL_AUDIO_PROC { get; set; } = "";
        public string CDF_EARC_CHANNEL_ALLOCATION_LIST { get; set; } = "";
        public bool CDF_EARC_LIPSYNC_SUPPORT { get; set; }
        public bool CDF_EARC_ARC_SUPPORTED { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_RX_STANDBY { get; set; }
        public string CDF_EARC_OP_CONTROL_RX_STANDBY_PROC { get; set; } = "";
        public bool CDF_EARC_HPD_BIT_SUPPORTED { get; set; }
        public bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B { get; set; }
        public bool CDF_EARC_SUPPORTS_AC3_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_AC3_LAYOUT_B { get; set; }
        public bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B { get; set; }
        public bool CDF_EARC_2CH_32 { get; set; }
        public bool CDF_EARC_2CH_44_1 { get; set; }
        public bool CDF_EARC_2CH_48 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_32 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_44_1 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_48 { get; set; }
        public string CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; set; } = "";
        public string CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; set; } = "";
        public string CDF_EARC_RX_LPCM_FORMATS { get; set; } = "";
        public string CDF_EARC_RX_COMPRESSED_FORMATS { get; set; } = "";
        public uint CDF_EARC_FASTEST_LPCM_2_CHANNEL { get; set; }
        public uint CDF_EARC_FASTEST_LPCM_8_CHANNEL { get; set; }
        public string CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC { get; set; } = "";
        public string CDF_EARC_HBEAT_RX_IGNORE { get; set; } = "";
        public string CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM { get; set; } = "";
        public string CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK { get; set; } = "";
        public bool CDF_EARC_SUPPORTS_16_CHANNEL_LPCM { get; set; }
        public bool CDF_EARC_SUPPORTS_32_CHANNEL_LPCM { get; set; }
        public bool CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO { get; set; }
        public bool CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO { get; set; }
        public string CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC { get; set; } = "";
        public uint CDF_EARC_TEST_PORT_NO { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_AUDIO { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION { get; set; }
        public string CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC { get; set; } = "";
        public bool CDF_EARC_OP_CAN_CONTROL_TX_STANDBY { get; set; }
        public string CDF_EARC_OP_CONTROL_TX_STANDBY_PROC { get; set; } = "";
        public bool CDF_EARC_OP_CAN_CONTROL_MUTE { get; set; }
        public bool CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; set; }
        public bool CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; set; }
        public string CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; set; } = "";
        public string CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; set; } = "";
        public string CDF_EARC_TX_OTHER_HDMI_PORTS { get; set; } = "";
        public uint CDF_EARC_FASTEST_LPCM_16_CHANNEL { get; set; }
        public uint CDF_EARC_FASTEST_LPCM_32_CHANNEL { get; set; }
        public bool CDF_EARC_CDF_CAUSES_EDID_UPDATE { get; set; }
        public string CDF_EARC_TX_OTHER_AUDIO_SOURCES { get; set; } = "";
        public string CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC { get; set; } = "";

        /// <summary>False would mark the report "(Debug Mode)"; the stand-in has no debug mode.</summary>
        public bool IsGenerateReport()
        {
            return true;
        }

        /// <summary>Puts every setting back to its default.</summary>
        public void RevertToDef()
        {
            Configure_Settings defaults = new Configure_Settings(0);
            foreach (PropertyInfo p in Settable())
                p.SetValue(this, p.GetValue(defaults));
        }

        /// <summary>The settings as text, one "name=value" line each; mode 2 is the Rx module, 1 the Tx module.</summary>
        public string GetSettingsInfo(int mode)
        {
            StringBuilder sb = new StringBuilder(mode == 1 ? "eARC Tx settings:\r\n" : "eARC Rx settings:\r\n");
            foreach (PropertyInfo p in GetType().GetProperties())
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}\r\n", p.Name, p.GetValue(this));
            return sb.ToString();
        }

        /// <summary>
        /// Writes the settings of <paramref name="settings"/> to <paramref name="fileName"/> as
        /// "name=value" lines, which UpdateCDFValues reads back. Every setting is written, whatever
        /// the mode (2 Rx, 1 Tx).
        /// </summary>
        public void SaveCDFValues(string fileName, Configure_Settings settings, int mode)
        {
            File.WriteAllLines(fileName, settings.Settable().Select(p =>
                p.Name + "=" + Convert.ToString(p.GetValue(settings), CultureInfo.InvariantCulture)));
        }

        /// <summary>Loads the "name=value" lines written by SaveCDFValues; other lines are skipped.</summary>
        public void UpdateCDFValues(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName))
            {
                int eq = line.IndexOf('=');
                PropertyInfo p = eq > 0 ? GetType().GetProperty(line.Substring(0, eq)) : null;
                if (p != null && p.CanWrite)
                    p.SetValue(this, Convert.ChangeType(line.Substring(eq + 1), p.PropertyType, CultureInfo.InvariantCulture));
            }
        }

        private IEnumerable<PropertyInfo> Settable()
        {
            return GetType().GetProperties().Where(p => p.CanWrite);
        }
    }
}
