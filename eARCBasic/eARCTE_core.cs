using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using eARCBasic.Interfaces;
using eARCBasic.Test_Cases;

namespace eARCBasic
{
    /// <summary>
    /// The eARC tester core: it opens the tester board through FX2intf, keeps the log and result
    /// files, holds the DUT's product information and CDF settings, and runs the test cases.
    /// Log windows are kept as object; every WPF call is made in a small method of its own that
    /// runs only when a window was given, so the core runs without WPF as well.
    /// </summary>
    public partial class eARCTE_core : ICdf
    {
        public FX2intf FXintf;
        private Clock g_Clock;
        private string g_mode = "";
        private uint g_fpgaVerValue;
        private bool g_CommandLineMode;
        private List<string> g_UsbScanList = new List<string>();
        private int g_SelectedScanItem;

        /// <summary>
        /// Returns 0 on success or the non-zero code from usb_port_configure. mode is the tester's
        /// role: "source" (the tester is the eARC TX) or "sink" (the tester is the eARC RX). A
        /// null lgpath or lgdir keeps the previous LogPath or LogDir.
        /// </summary>
        public uint eARCTE_init(string mode, object logWin, string lgpath, string lgdir, string logfile, object logWinEx)
        {
            if (lgpath != null) LogPath = lgpath;
            if (lgdir != null) LogDir = lgdir;

            string resultDir = Path.Combine(LogPath, LogDir);
            if (!Directory.Exists(resultDir))
            {
                Directory.CreateDirectory(resultDir);
            }
            LogfileName = logfile;
            // An already open writer is kept, as in createlogfile; release closes it.
            if (RESULT_FILE == null)
            {
                RESULT_FILE = new StreamWriter(Path.Combine(resultDir, logfile), false);
                RESULT_FILE.AutoFlush = true;
            }
            // The extra window is used only in source mode and only when it is given.
            s_logwin = ((mode == "source") && (logWinEx != null)) ? logWinEx : logWin;

            if (FXintf == null)
            {
                FXintf = new FX2intf(this);
            }

            g_mode = mode;
            uint ret = usb_port_configure();
            if (ret != 0)
            {
                return ret;
            }

            if (g_Clock == null)
            {
                g_Clock = new Clock(FXintf, this);
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 on success and 1 when no board is found. With more than one board the
        /// operator picks the tester in the board window (only when a log window is there,
        /// else the first board is taken); the next board becomes the other device that
        /// FX2intf.SwitchOtherDevice reaches.
        /// </summary>
        private uint usb_port_configure()
        {
            g_UsbScanList.Clear();
            for (int i = 0; ; i++)
            {
                string name = new string('\0', 256);
                FXintf.getDeviceName(i, ref name);
                if (name == "") break;
                g_UsbScanList.Add(name);
            }
            if (g_UsbScanList.Count == 0)
            {
                print_result(String.Format("Error!!! USB is not connected\r\n"));
                return 1;
            }

            g_SelectedScanItem = 0;
            if (g_UsbScanList.Count > 1 && s_logwin != null && !g_CommandLineMode)
            {
                ShowBoardPicker();
            }
            FXintf.SetDeviceName(g_UsbScanList[g_SelectedScanItem]);
            print_result(String.Format("USB{0} NAME:\"{1}\"\r\n", g_SelectedScanItem, g_UsbScanList[g_SelectedScanItem]));
            if (g_UsbScanList.Count > 1)
            {
                int other = (g_SelectedScanItem + 1) % g_UsbScanList.Count;
                FXintf.SetDevice2Name(g_UsbScanList[other]);
                print_log(String.Format("USB{0} NAME:\"{1}\" is the other device\r\n", other, g_UsbScanList[other]));
            }
            return 0;
        }

        public List<string> GetUsbScanList()
        {
            return g_UsbScanList;
        }

        public void SetSelectedScanItem(int index)
        {
            if (index >= 0 && index < g_UsbScanList.Count) g_SelectedScanItem = index;
        }

        /// <summary>
        /// Prints the board's clocks and sets the trigger input to VSYNC with the trigger off,
        /// as it must be before a capture starts.
        /// </summary>
        public void TE_configure(uint force = 1)
        {
            print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            FXintf.wregWrite(FpgaRegs.EARC_TRIG_I, 0x0);
            if (force != 0)
            {
                g_Clock.ClockCheck();
            }
        }

        /// <summary>
        /// Returns 0 when the board answers and 1 when no board is open. Reads the FPGA version
        /// into fpgaVerValue.
        /// </summary>
        public uint init(string excel_file_name)
        {
            print_log(String.Format("{1,-4}{0}\r\n", System.Reflection.MethodBase.GetCurrentMethod().Name, ""));
            if (FXintf == null || FXintf.GetCurrentDeviceHandle() == 0)
            {
                print_result(String.Format("Error!!! Test Equipment is not opened\r\n"));
                return 1;
            }
            g_fpgaVerValue = FXintf.wregRead(FpgaRegs.EARC_FPGA_VER);
            print_log(String.Format("FPGA version: 0x{0:x02}, date: 0x{1:x08}\r\n", g_fpgaVerValue, FXintf.wregRead(FpgaRegs.EARC_FPGA_DAT)));
            print_log(String.Format("TE version: {0}\r\n", g_TE_VERSION));
            print_log(String.Format("{0} TE System Timer:{1}ms\r\n", g_mode, System.DateTime.Now.Ticks / 10000));
            return 0;
        }

        /// <summary>
        /// Runs the Rx test case named by funcIndx (RxFunc_Indx) with the tester as eARC TX and
        /// returns its TestResult as a number.
        /// </summary>
        public uint TE_CallRxFunc(uint funcIndx, string dir, uint timeOut)
        {
            return CallTestCase(((RxFunc_Indx)funcIndx).ToString());
        }

        /// <summary>
        /// Runs the Tx test case named by funcIndx (TxFunc_Indx) with the tester as eARC RX and
        /// returns its TestResult as a number.
        /// </summary>
        public uint TE_CallTxFunc(uint funcIndx, string excel_file_name, uint otp_num, uint init_call)
        {
            return CallTestCase(((TxFunc_Indx)funcIndx).ToString());
        }

        /// <summary>
        /// The RxFunc_Indx / TxFunc_Indx names are the TC method names. An entry with no test case
        /// and a test case that throws are logged and give FAILED.
        /// </summary>
        private uint CallTestCase(string name)
        {
            print_log(String.Format("{1,-4}{0}\r\n", name, ""));
            MethodInfo testCase = typeof(TC).GetMethod(name, BindingFlags.Public | BindingFlags.Static);
            if (testCase == null)
            {
                Log("Error: there is no test case {0}", name);
                return (uint)TestResult.FAILED;
            }
            try
            {
                return (uint)(TestResult)testCase.Invoke(null, new object[] { this, this });
            }
            catch (TargetInvocationException e)
            {
                Log("Error: {0} stopped: {1}", name, e.InnerException.Message);
                return (uint)TestResult.FAILED;
            }
        }

        public uint fpgaVerValue
        {
            get { return g_fpgaVerValue; }
        }

        /// <summary>
        /// In command-line mode no window opens: operator questions are logged and answered No.
        /// </summary>
        public void EnterCommandLineMode(bool en)
        {
            g_CommandLineMode = en;
        }

        /// <summary>
        /// Logs whether the running item also checks the video output (item flag "O").
        /// </summary>
        public void SetCheckingVideo(bool en)
        {
            print_log(String.Format("Checking video: {0}\r\n", en ? "O" : "X"));
        }

        #region product information
        public string CompanyName { get; set; } = "";
        public string DeviceType { get; set; } = "";
        public string ModelNumber { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        public string DeviceVersion { get; set; } = "";

        public void SetCompanyName(string name)
        {
            if (name != null) CompanyName = name;
        }
        public string GetCompanyName()
        {
            return CompanyName;
        }
        public void SetDeviceType(string type)
        {
            if (type != null) DeviceType = type;
        }
        public void SetProductModelNumber(string productmodel)
        {
            if (productmodel != null) ModelNumber = productmodel;
        }
        public string GetProductModelNumber()
        {
            return ModelNumber;
        }
        public void SetProductDescription(string productdesc)
        {
            if (productdesc != null) ProductDescription = productdesc;
        }
        public void SetSWFWRevision(string swfwrevision)
        {
            if (swfwrevision != null) DeviceVersion = swfwrevision;
        }
        #endregion

        #region CDF settings (ICdf), set by the suite views
        public uint CDF_EARC_TEST_PERIOD { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_AUDIO { get; set; }
        public string CDF_EARC_OP_CONTROL_AUDIO_PROC { get; set; } = "";
        public List<byte> CDF_EARC_CHANNEL_ALLOCATION_LIST { get; set; } = new List<byte>();
        public bool CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION { get; set; }
        public string CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC { get; set; } = "";
        public bool CDF_EARC_LIPSYNC_SUPPORT { get; set; }
        public bool CDF_EARC_ARC_SUPPORTED { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_TX_STANDBY { get; set; }
        public string CDF_EARC_OP_CONTROL_TX_STANDBY_PROC { get; set; } = "";
        public bool CDF_EARC_OP_CAN_CONTROL_RX_STANDBY { get; set; }
        public string CDF_EARC_OP_CONTROL_RX_STANDBY_PROC { get; set; } = "";
        public string CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC { get; set; } = "";
        public byte CDF_EARC_HBEAT_RX_IGNORE { get; set; }
        public bool CDF_EARC_OP_CAN_CONTROL_MUTE { get; set; }
        public List<byte> CDF_EARC_TX_OTHER_HDMI_PORTS { get; set; } = new List<byte>();
        public bool CDF_EARC_HPD_BIT_SUPPORTED { get; set; }
        public bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_AC3_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A { get; set; }
        public bool CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B { get; set; }
        public bool CDF_EARC_SUPPORTS_AC3_LAYOUT_B { get; set; }
        public bool CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B { get; set; }
        public bool CDF_EARC_2CH_32 { get; set; }
        public bool CDF_EARC_2CH_44_1 { get; set; }
        public bool CDF_EARC_2CH_48 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_32 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_44_1 { get; set; }
        public bool CDF_EARC_MULTI_CHANNEL_2CH_48 { get; set; }
        public bool CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; set; }
        public bool CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES { get; set; }
        public bool External_Audio_Mode { get; set; }
        public string External_Audio_Source { get; set; } = "";
        public bool Snoop_Common_Message { get; set; }
        public List<byte> CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_RX_LPCM_FORMATS { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_RX_COMPRESSED_FORMATS { get; set; } = new List<byte>();
        public uint CDF_EARC_FASTEST_LPCM_2_CHANNEL { get; set; }
        public uint CDF_EARC_FASTEST_LPCM_8_CHANNEL { get; set; }
        public bool CDF_EARC_SUPPORTS_16_CHANNEL_LPCM { get; set; }
        public bool CDF_EARC_SUPPORTS_32_CHANNEL_LPCM { get; set; }
        public uint CDF_EARC_FASTEST_LPCM_16_CHANNEL { get; set; }
        public uint CDF_EARC_FASTEST_LPCM_32_CHANNEL { get; set; }
        public List<byte> CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK { get; set; } = new List<byte>();
        public List<byte> CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM { get; set; } = new List<byte>();
        public bool CDF_EARC_CDF_CAUSES_EDID_UPDATE { get; set; }
        public string CDF_EARC_TX_OTHER_AUDIO_SOURCES { get; set; } = "";
        public string CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC { get; set; } = "";
        public bool CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO { get; set; }
        public bool CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO { get; set; }
        public string CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC { get; set; } = "";
        public uint CDF_EARC_TEST_PORT_NO { get; set; }
        #endregion
    }
}
