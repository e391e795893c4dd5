/*
 * Hosts the receiver-side test page, where a property grid edits a database settings profile
 * through the nested Settings adapter. Each adapter getter and setter copies its value into the
 * shared test-engine core and, on edits, republishes a settings summary to the module. The view
 * constructor binds a fresh adapter, gives the module its description box and status text, and
 * wires the grid's revert command. A static start routine runs the receiver test on one background
 * thread held in a static field. Button handlers revert, store or load CDF spreadsheets, choose or
 * open the log folder, and rebind the grid afterwards so every getter runs again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;
using Infrastructure.Controls;
using System.ComponentModel;
using System.Data.OleDb;
using System.Data;
using System.Windows.Forms;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using System.Threading;
using eARCBasic;
using Interfaces = eARCBasic.Interfaces;
using System.IO;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace Modules.eARCRx.Views
{
    [RegionMemberLifetime(KeepAlive = false)]
    public partial class HomeView : DemoView
    { 
        /// <summary>
        /// Static, so the running test thread outlives the view; KeepAlive is false, so a recreated
        /// view still sees the old thread and will not start a second one.
        /// </summary>
        static Thread thrd = null;
        /// <summary>
        /// Order matters here: InitializeComponent must run first because it assigns _propertyGrid,
        /// rtfItemDesc and StatusTextBlock, all used below. Binding the grid builds a Settings,
        /// whose constructor reads the profile and asks the module for the core. So by the time the
        /// handlers are registered, the module has already been told it is uninitialized.
        /// </summary>
        public HomeView ()
        {
            InitializeComponent();
                      
            // The grid is bound to a new Settings on each view creation, so each new view reloads
            // the profile and pushes it into the module again.
            _propertyGrid.SelectedObject = Settings.CreateSetting();
            // Hooked so the grid's revert command also resets the database profile, not just the
            // displayed text.
            _propertyGrid.RevertEvent += new ExecutedRoutedEventHandler(this.RevertEventHandler);

            //Set inital ui handler for eARCTE-Core
            eARCRxModule.SetControlHandler(rtfItemDesc);
            // Gives the module the view's description box and status text to write into; each new
            // view replaces the previous targets.
            eARCRxModule.SetStatusTextBlock(StatusTextBlock);
        }
      
        /// <summary>
        /// Adapter object shown by the property grid. Each property keeps two copies in step: the
        /// database profile in _Settings and the live value in TE_Core. Getters copy the stored
        /// value into TE_Core before returning it, so just displaying the grid pushes every stored
        /// setting into the core.
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// Only the private constructor assigns this profile, and it never becomes null again
            /// afterwards, so the getters and setters below can dereference it without checking.
            /// </summary>
            public Database.Configure_Settings _Settings = null;
            /// <summary>
            /// Captured once in the constructor and never refreshed, so if the module later
            /// replaces its core, this adapter keeps the old reference until a new Settings is
            /// bound to the grid.
            /// </summary>
            eARCTE_core TE_Core;
            /// <summary>
            /// Private, so CreateSetting is the only way to build one. Building one loads profile 0
            /// from the database and publishes it to the module, so each construction has
            /// module-wide side effects and is not just a new object.
            /// </summary>
            private Settings()
            {
                // The field is always null at this point in a new instance, so a fresh profile
                // with AID 0 is loaded every time a Settings object is created.
                if (_Settings == null)
                {
                    //Get the configure settings profile from DataBase by passing the AID.(defined in TE-Core adapter)
                    _Settings = new Database.Configure_Settings((UInt32)0);
                }

                // TE_Core may be null here. Each accessor checks it before writing, but most
                // getters then read TE_Core without that check, so a null core makes those getters
                // throw.
                TE_Core = eARCRxModule.Get_TECore();
                // Publishing the settings summary, the report flag and an uninitialized TE state
                // on creation means a newly opened view always forces the test engine to
                // initialize again before the next run.
                eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                eARCRxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                eARCRxModule.SetTEInitialized(false);
            }
            /// <summary>
            /// Returns the profile object itself, not a copy, so the revert, store and load
            /// handlers change the very profile that every grid property reads from.
            /// </summary>
            public Database.Configure_Settings Get_ConfSettings()
            {
                return _Settings;
            }
            #region "Customer Settings"

            /// <summary>
            /// Unlike the other settings, this code never reads or writes the log path in the
            /// database profile. It lives in the per-user registry and in the core, and the grid
            /// shows it under Information.
            /// </summary>
            [Description(""), DisplayName("LogPath"), Category("Information")]
            public string LogPath
            {
                // The registry is read again on every display, so a path changed in the registry
                // while the view is open shows up the next time the grid reads this row.
                get
                {
                    // With no core, the grid shows no log path; the registry is read only when
                    // there is a core to apply the value to.
                    if (TE_Core != null)
                    {
                        // Stays null when the eARC subkey is absent. The existence test below
                        // treats null the same as a path that is not present.
                        string RegLogPath = null;
                        // The key is HKEY_CURRENT_USER, so the stored log path is kept separately
                        // for each Windows user.
                        RegistryKey hkcu = Registry.CurrentUser;
                        // This assumes SOFTWARE always exists under the current user, because the
                        // result is dereferenced without a null check.
                        RegistryKey software = hkcu.OpenSubKey("SOFTWARE", true);
                        // Opened without write access because this path only reads from it. If the
                        // key is missing, CreateSubKey below both creates it and returns it ready
                        // to use.
                        RegistryKey vendorKey = software.OpenSubKey("Zenbetra Labs");
                        if (vendorKey == null)
                        {
                            // Creating the vendor key on a read lets the setter below open it
                            // later with write access.
                            vendorKey = software.CreateSubKey("Zenbetra Labs");
                        }
                        // Unlike the vendor key, the eARC subkey is not created on a read. A user
                        // who has never chosen a path has no eARC subkey until the setter below
                        // runs.
                        RegistryKey earcKey = vendorKey.OpenSubKey("eARC");
                        if (earcKey != null)
                        {
                            // When the value is missing, GetValue returns the empty default
                            // instead of null. Directory.Exists("") is false, so the core keeps
                            // its existing path.
                            RegLogPath = earcKey.GetValue("eARCRxLogPath", "").ToString();
                        }
                        hkcu.Close();

                        // The registry path is applied only if the folder still exists; a path
                        // that was deleted or moved falls back to whatever the core already holds.
                        if (RegLogPath != null && Directory.Exists(RegLogPath))
                        {
                            TE_Core.SetLogPath(RegLogPath);
                        }
                        // The displayed value always comes from the core, so it shows the path
                        // actually in use rather than the raw registry text.
                        return TE_Core.GetLogPath();
                    }
                    else return null;
                }
                // Choosing a path writes it to two places: the per-user registry for later
                // sessions and the core for the current one. The getter then reports it back from
                // the core.
                set
                {
                    // Paths to folders that do not exist are silently ignored, so neither the
                    // registry nor the core ever stores a path that is missing at the moment it is
                    // set.
                    if (TE_Core != null && Directory.Exists(value))
                    {
                        RegistryKey hkcu = Registry.CurrentUser;
                        // SOFTWARE is opened writable so that CreateSubKey can add the vendor key
                        // under it when it does not exist yet.
                        RegistryKey software = hkcu.OpenSubKey("SOFTWARE", true);
                        // The key is opened writable here, unlike in the getter, because SetValue
                        // below needs write access to the eARC subkey.
                        RegistryKey vendorKey = software.OpenSubKey("Zenbetra Labs", true);
                        if (vendorKey == null)
                        {
                            vendorKey = software.CreateSubKey("Zenbetra Labs");
                        }
                        RegistryKey earcKey = vendorKey.OpenSubKey("eARC", true);
                        if (earcKey == null)
                        {
                            // CreateSubKey returns the new key already writable, so after this
                            // branch earcKey is ready for SetValue whether it was opened or
                            // created.
                            earcKey = vendorKey.CreateSubKey("eARC");
                        }
                        // The registry value is written before the core is updated, so the choice
                        // persists for later sessions even if the core call fails.
                        earcKey.SetValue("eARCRxLogPath", value);
                        hkcu.Close();
                        TE_Core.SetLogPath(value);
                    }
                }
            }

            /// <summary>
            /// One of three properties, with SW_VERSION and Repeat_Times, whose setters also
            /// republish the report flag. Most CDF setters below republish only the summary.
            /// </summary>
            [Description(""), DisplayName("TE_VERSION"), Category("Information")]
            public string TE_VERSION
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Reading the version also pushes it into the core, so the core always
                        // matches what the grid shows.
                        TE_Core.Set_TE_VERSION(_Settings.TE_VERSION);
                    }
                    // Returns the profile's value rather than the core's, so unlike most
                    // properties, the version still displays when no core exists.
                    return _Settings.TE_VERSION;
                }
                set
                {
                    _Settings.TE_VERSION = value;
                    if (TE_Core != null)
                    {
                        TE_Core.Set_TE_VERSION(value);
                    }
                    // Every edit republishes the settings summary (mode 2) so other parts of the
                    // module see the change right away.
                    eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                    eARCRxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }

            /// <summary>
            /// Kept only in the profile; no core field is touched. The getter works with or without
            /// a core, and the setter stores the value, then republishes the summary and the report
            /// flag.
            /// </summary>
            [Description(""), DisplayName("SW Release Version"), Category("Information")]
            public string SW_VERSION 
            {
                get
                {
                    return _Settings.SW_VERSION;
                }
                set
                {
                    _Settings.SW_VERSION = value;
                    eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                    eARCRxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }
            //end Information

            [Description("Test times for each test item"), DisplayName("Repeat_Times"), Category("Controls")]
            public UInt32 Repeat_Times
            {
                get 
                {
                    // Repeat_Times lives in the module rather than in TE_Core, so it is pushed
                    // there on every read and write and needs no core null check.
                    eARCRxModule.Set_Repeat_Times(_Settings.Repeat_Times);
                    return _Settings.Repeat_Times;
                }
                // Example: entering 3 stores 3 in the profile, sets the module's repeat count to
                // 3, and then republishes the summary so it reports 3 repeats.
                set 
                {
                    _Settings.Repeat_Times = value;
                    eARCRxModule.Set_Repeat_Times(_Settings.Repeat_Times);
                    eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                    eARCRxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }

            /// <summary>
            /// The setter writes the profile and republishes the summary before it touches the
            /// core, so the summary reflects the new mode even when there is no core to update.
            /// </summary>
            [Description("Use external HDMI audio source to perform tests."), 
            DisplayName("External Audio Mode"), 
            Category("Controls")]
            public bool External_Aud
            {
                get {
                    if (TE_Core != null)
                    {
                        TE_Core.External_Audio_Mode = _Settings.External_Audio_Mode;
                    }
                    // This getter reads TE_Core even when it is null, unlike the setter; the same
                    // pattern repeats in most getters below.
                    return TE_Core.External_Audio_Mode; 
                }
                set { 
                    _Settings.External_Audio_Mode = value;
                    eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                    if (TE_Core != null)
                    {
                        TE_Core.External_Audio_Mode = value;
                    }
                }
            }

            /// <summary>
            /// Unlike its neighbours, this setter never calls SettingInfo. Toggling it changes the
            /// profile and the core but leaves the published summary unchanged until some other
            /// property is edited.
            /// </summary>
            [Description("Capture common mode messages during Audio tests. (will take longer time to run)"), 
           DisplayName("Snoop Common Msgs"), 
           Category("Controls")]
            public bool Snoop_Comm_Msg
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.Snoop_Common_Message = _Settings.Snoop_Common_Message;
                    }
                    return TE_Core.Snoop_Common_Message;
                }
                set
                {
                    _Settings.Snoop_Common_Message = value;
                    if (TE_Core != null)
                    {
                        TE_Core.Snoop_Common_Message = value;
                    }
                }
            }

            /// <summary>
            /// Free text copied unchanged between profile and core; nothing in this code checks its
            /// content or length.
            /// </summary>
            [Description("External audio source description."), DisplayName("External Audio Source"), Category("Controls")]
            public string External_Aud_Src
            {
                get { 
                    if (TE_Core != null)
                    {
                        TE_Core.External_Audio_Source = _Settings.External_Audio_Source;
                    }
                    return TE_Core.External_Audio_Source; 
                }
                set { 
                    _Settings.External_Audio_Source = value;
                    eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                    if (TE_Core != null)
                    {
                        TE_Core.External_Audio_Source = value;
                    }
                }
            }
            #endregion "Customer Settings"

            #region "Consumer eARC CDF"
            //Section - General
                #region "General DUT Information"
                [DisplayName("Company Name"), Category("CDF DUT"), Description("")]
                public string CompanyName
                {
                    // The DUT information fields make two core calls each time: the core property
                    // is assigned, then the matching Set method is called with that same value. So
                    // the Set method runs on every display as well as on every edit.
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CompanyName = _Settings.CompanyName;
                            TE_Core.SetCompanyName(TE_Core.CompanyName);
                        }                        
                        return TE_Core.CompanyName;
                    }
                    // The profile is written and the summary republished before the core calls, so
                    // a failure inside SetCompanyName would leave the profile and summary already
                    // updated.
                    set
                    {
                        _Settings.CompanyName = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CompanyName = value;
                            TE_Core.SetCompanyName(TE_Core.CompanyName);
                        }                        
                    }
                }
                [DisplayName("Device Type"), Category("CDF DUT"), Description("")]
                public string DeviceType
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.DeviceType = _Settings.DeviceType;
                            TE_Core.SetDeviceType(TE_Core.DeviceType);
                        }                        
                        return TE_Core.DeviceType;
                    }
                    set
                    {
                        _Settings.DeviceType = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.DeviceType = value;
                            TE_Core.SetDeviceType(TE_Core.DeviceType);
                        }                        
                    }
                }
                /// <summary>
                /// Shown as Product Model#, but backed by the ModelNumber field in both the profile
                /// and the core, so a search for ProductModelNumber alone will not find the stored
                /// value.
                /// </summary>
                [DisplayName("Product Model#"), Category("CDF DUT"), Description("")]
                public string ProductModelNumber
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.ModelNumber = _Settings.ModelNumber;
                            TE_Core.SetProductModelNumber(TE_Core.ModelNumber);
                        }

                        return TE_Core.ModelNumber;
                    }
                    set
                    {
                        _Settings.ModelNumber = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.ModelNumber = value;
                            TE_Core.SetProductModelNumber(TE_Core.ModelNumber);
                        }
                    }
                }
                [DisplayName("Product Description"), Category("CDF DUT"), Description("")]
                public string ProductDescription
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.ProductDescription = _Settings.ProductDescription;
                            TE_Core.SetProductDescription(TE_Core.ProductDescription);
                        }

                        return TE_Core.ProductDescription;
                    }
                    set
                    {
                        _Settings.ProductDescription = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.ProductDescription = value;
                            TE_Core.SetProductDescription(TE_Core.ProductDescription);
                        }
                    }
                }
                /// <summary>
                /// The grid label reads SW/FW Revision, but the value is stored in the
                /// DeviceVersion field of both profile and core and passed to SetSWFWRevision.
                /// </summary>
                [DisplayName("SW/FW Revision"), Category("CDF DUT"), Description("")]
                public string SWFWRevision
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.DeviceVersion = _Settings.DeviceVersion;
                            TE_Core.SetSWFWRevision(TE_Core.DeviceVersion);
                        }                        
                        return TE_Core.DeviceVersion;
                    }
                    set
                    {
                        _Settings.DeviceVersion = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.DeviceVersion = value;
                            TE_Core.SetSWFWRevision(TE_Core.DeviceVersion);
                        }                        
                    }
                }
                #endregion "General DUT Information"
                #region "General DUT Config"
                /// <summary>
                /// Stored as an unsigned number and passed through unchanged. This code places no
                /// lower or upper bound on it, so 0 is accepted as readily as 10.
                /// </summary>
                [Description("A time period which is long enough that the DUT always has time to react to test stimulus. Example: 10 seconds"),
                DisplayName("Test_Period"),
                Category("CDF EARC_")]
                public UInt32 CDF_EARC_TEST_PERIOD
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_TEST_PERIOD = _Settings.CDF_EARC_TEST_PERIOD;
                        }
                        return TE_Core.CDF_EARC_TEST_PERIOD;
                    }
                    set
                    {
                        _Settings.CDF_EARC_TEST_PERIOD = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_TEST_PERIOD = value;
                        }
                    }
                }
                [Description("Operator Procedure to cause TX to send LPCM Audio with a specific format. " +
                    "Operator can control Sample Rate, Sample Word Length, number of active channels. " +
                    "Operator can select 2-channel layout. Procedure is defined in a document provided by the DUT manufacturer."),
                DisplayName("Op_Audio_Ctrl_Proc"),
                Category("CDF EARC_")]
                public string CDF_EARC_OP_CONTROL_AUDIO_PROC
                {
                    // The procedure text is copied between profile and core unchanged, so the core
                    // sees exactly what was saved in the profile.
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_AUDIO_PROC = _Settings.CDF_EARC_OP_CONTROL_AUDIO_PROC;
                        }
                        return TE_Core.CDF_EARC_OP_CONTROL_AUDIO_PROC;
                    }
                    set
                    {
                        _Settings.CDF_EARC_OP_CONTROL_AUDIO_PROC = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_AUDIO_PROC = value;
                        }
                    }
                }
                /// <summary>
                /// Values are kept as text in the profile and as byte lists in the core. For
                /// example "0x00, 0x01, 0x0B" becomes the bytes 00 01 0B in the core, and the
                /// getter shows the core's bytes reformatted by Bytes2String.
                /// </summary>
                [Description("Comma Separated list of testable Channel Allocation values, from CEA-861-G Table 33 \"Audio InfoFrame Data Byte 4\" " +
                    "Example: 0x00, 0x01, 0x0B, 0x31"),
                DisplayName("Channel_Allocation_List"),
                Category("CDF EARC_")]
                public string CDF_EARC_CHANNEL_ALLOCATION_LIST
                {
                    // Each display reparses the stored text, so the core receives a newly built
                    // list every time the grid reads this row, not only after an edit.
                    get
                    {
                        if (TE_Core != null)
                        {
                            // A new List is built from the parsed bytes, so the core never shares
                            // a list instance with the parser's result.
                            TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST =
                              new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_CHANNEL_ALLOCATION_LIST).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST);
                    }
                    set
                    {
                        _Settings.CDF_EARC_CHANNEL_ALLOCATION_LIST = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST != null)
                            {
                                // The old list is cleared before being replaced, so any other
                                // holder of that same list instance also sees it empty instead of
                                // stale bytes.
                                TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST.Clear();
                            }
                            // Example: typing "0x00, 0x0B" stores that exact text in the profile,
                            // while the core receives a new two-element list holding 00 and 0B.
                            TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                /// <summary>
                /// The boolean flags in this region all follow one order: profile first, summary
                /// republished, then the core updated only if it exists.
                /// </summary>
                [Description(""),
                DisplayName("LipSync_Support"),
                Category("CDF EARC_")]
                public bool CDF_EARC_LIPSYNC_SUPPORT
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_LIPSYNC_SUPPORT = _Settings.CDF_EARC_LIPSYNC_SUPPORT;
                        }
                        return TE_Core.CDF_EARC_LIPSYNC_SUPPORT; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_LIPSYNC_SUPPORT = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_LIPSYNC_SUPPORT = value;
                        }
                    }
                }
                [Description(""),
                DisplayName("ARC_Support"),
                Category("CDF EARC_")]
                public bool CDF_EARC_ARC_SUPPORTED
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_ARC_SUPPORTED = _Settings.CDF_EARC_ARC_SUPPORTED;
                        }
                        return TE_Core.CDF_EARC_ARC_SUPPORTED; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_ARC_SUPPORTED = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_ARC_SUPPORTED = value;
                        }
                    }
                }
                /// <summary>
                /// Paired with the standby procedure text below, but this code keeps the two
                /// independent: setting the flag does not require the text, and the text is stored
                /// even when the flag is false.
                /// </summary>
                [Description(""),
                DisplayName("Op_CanCtrl_RxStandby"),
                Category("CDF EARC_")]
                public bool CDF_EARC_OP_CAN_CONTROL_RX_STANDBY
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY = _Settings.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY;
                        }
                        return TE_Core.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY;
                    }
                    set
                    {
                        _Settings.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));

                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CAN_CONTROL_RX_STANDBY = value;
                        }
                    }
                }
                [Description("Operator Procedure to set the DUT into Standby, and to set it out of Standby. Procedure is defined in a document provided by the DUT manufacturer."),
                DisplayName("Op_Ctrl_RxStandby_Proc"),
                Category("CDF EARC_")]
                public string CDF_EARC_OP_CONTROL_RX_STANDBY_PROC
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_RX_STANDBY_PROC = _Settings.CDF_EARC_OP_CONTROL_RX_STANDBY_PROC;
                        }
                        return TE_Core.CDF_EARC_OP_CONTROL_RX_STANDBY_PROC;
                    }
                    set
                    {
                        _Settings.CDF_EARC_OP_CONTROL_RX_STANDBY_PROC = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_RX_STANDBY_PROC = value;
                        }
                    }
                }
                /// <summary>
                /// The property name differs from the backing CDF_EARC_HPD_BIT_SUPPORTED fields, so
                /// a search by the grid's property name will not find the profile field.
                /// </summary>
                [Description("if DUT supports bit eARC_HPD in register"),
                DisplayName("HPD_Bit_Support"),
                Category("CDF EARC_")]
                public bool HPD_BIT_SUPPORT
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_HPD_BIT_SUPPORTED = _Settings.CDF_EARC_HPD_BIT_SUPPORTED;
                        }
                        return TE_Core.CDF_EARC_HPD_BIT_SUPPORTED;
                    }
                    set
                    {
                        _Settings.CDF_EARC_HPD_BIT_SUPPORTED = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_HPD_BIT_SUPPORTED = value;
                        }
                    }
                }
                #endregion "General DUT Config"

                #region "eARC Transmitter audio supportted"
                /// <summary>
                /// The A and B layout flags for each codec are stored as separate fields, so
                /// setting one never changes its partner.
                /// </summary>
                [Description("if DUT supports compressed audio in Layout A format"),
                DisplayName("Supp_CompressA"),
                Category("CDF EARC_")]
                public bool Support_CompressA
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A = _Settings.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A = value;
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A = value;
                        }
                    }
                }
                [Description("if DUT supports compressed audio in Layout B format"),
                DisplayName("Supp_CompressB"),
                Category("CDF EARC_")]
                public bool Support_CompressB
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B = _Settings.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B = value;
                        }
                    }
                }
                [Description("if DUT supports AC3 audio in Layout A format"),
                DisplayName("Supp_AC3_A"),
                Category("CDF EARC_")]
                public bool Support_AC3_A
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_A = _Settings.CDF_EARC_SUPPORTS_AC3_LAYOUT_A;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_A; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_AC3_LAYOUT_A = value;
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_A = value;
                        }
                    }
                }
                [Description("if DUT supports AC3 audio in Layout B format"),
                DisplayName("Supp_AC3_B"),
                Category("CDF EARC_")]
                public bool Support_AC3_B
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_B = _Settings.CDF_EARC_SUPPORTS_AC3_LAYOUT_B;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_B; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_AC3_LAYOUT_B = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_B = value;
                        }
                    }
                }
                [Description("if DUT supports DTS audio in Layout A format"),
                DisplayName("Supp_DTS_A"),
                Category("CDF EARC_")]
                public bool Support_DTS_A
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A = _Settings.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A = value;
                        }
                    }
                }
                [Description("if DUT supports DTS audio in Layout B format"),
                DisplayName("Supp_DTS_B"),
                Category("CDF EARC_")]
                public bool Support_DTS_B
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B = _Settings.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B = value;
                        }
                    }
                }
                /// <summary>
                /// Each 2-channel sample rate has its own flag, so marking 48k as supported says
                /// nothing here about 32k or 44.1k.
                /// </summary>
                [Description("if DUT supports LPCM 32k audio in Layout 2ch format"),
                DisplayName("Supp_2ch_32"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_2ch_32
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_32 = _Settings.CDF_EARC_2CH_32;
                        }
                        return TE_Core.CDF_EARC_2CH_32; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_2CH_32 = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_32 = value;
                        }
                    }
                }
                [Description("if DUT supports LPCM 44.1k audio in Layout 2ch format"),
                DisplayName("Supp_2ch_44_1"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_2ch_44_1
                {
                    get
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_44_1 = _Settings.CDF_EARC_2CH_44_1;
                        }
                        return TE_Core.CDF_EARC_2CH_44_1;
                    }
                    set
                    {
                        _Settings.CDF_EARC_2CH_44_1 = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_44_1 = value;
                        }
                    }
                }
                [Description("if DUT supports LPCM 48k audio in Layout 2ch format"),
                DisplayName("Supp_2ch_48"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_2ch_48
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_48 = _Settings.CDF_EARC_2CH_48;
                        }
                        return TE_Core.CDF_EARC_2CH_48; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_2CH_48 = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_2CH_48 = value;
                        }
                    }
                }
                /// <summary>
                /// The property name says 8ch, the grid label says Mch_2ch, and the backing fields
                /// are MULTI_CHANNEL_2CH. The same three-way naming applies to the 44.1k and 48k
                /// entries below.
                /// </summary>
                [Description("if DUT supports LPCM 32k audio in Layout 8ch format"),
                DisplayName("Supp_Mch_2ch_32"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_8ch_32
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_32 = _Settings.CDF_EARC_MULTI_CHANNEL_2CH_32;
                        }
                        return TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_32; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_MULTI_CHANNEL_2CH_32 = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_32 = value;
                        }
                    }
                }
                [Description("if DUT supports LPCM 44.1k audio in Layout 8ch format"),
                DisplayName("Supp_Mch_2ch_44_1"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_8ch_44_1
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_44_1 = _Settings.CDF_EARC_MULTI_CHANNEL_2CH_44_1;
                        }
                        return TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_44_1; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_MULTI_CHANNEL_2CH_44_1 = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_44_1 = value;
                        }
                    }
                }
                [Description("if DUT supports LPCM 48k audio in Layout 8ch format"),
                DisplayName("Supp_Mch_2ch_48"),
                Category("CDF EARC_")]
                public bool Support_BasicAud_8ch_48
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_48 = _Settings.CDF_EARC_MULTI_CHANNEL_2CH_48;
                        }
                        return TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_48; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_MULTI_CHANNEL_2CH_48 = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_48 = value;
                        }
                    }
                }
                /// <summary>
                /// The description asks for three bytes, but this code does not check the count of
                /// the parsed list; whatever the parser returns goes to the core.
                /// </summary>
                [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 "),
                DisplayName("Highest Compress LoA"),
                Category("CDF EARC_")]
                public string CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A =
                           new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A != null)
                            {
                                TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Clear();
                            }
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                /// <summary>
                /// Handled exactly like the Layout A value above, with its own profile text and its
                /// own core list; the two are never copied into each other.
                /// </summary>
                [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 "),
                DisplayName("Highest Compress LoB"),
                Category("CDF EARC_")]
                public string CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B =
                           new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B != null)
                            {
                                TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Clear();
                            }
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                /// <summary>
                /// The description allows M groups of three bytes. This code passes the flat byte
                /// list through without grouping it or checking that its length is a multiple of
                /// three.
                /// </summary>
                [Description("bytes value [0xNN, 0xNN, 0xNN] * M - refer to CTA-861-G section 7.5.2 "),
                DisplayName("Rx LPCM formats"),
                Category("CDF EARC_")]
                public string CDF_EARC_RX_LPCM_FORMATS
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_RX_LPCM_FORMATS = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_RX_LPCM_FORMATS).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_RX_LPCM_FORMATS); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_RX_LPCM_FORMATS = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_RX_LPCM_FORMATS != null)
                            {
                                TE_Core.CDF_EARC_RX_LPCM_FORMATS.Clear();
                            }
                            TE_Core.CDF_EARC_RX_LPCM_FORMATS = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                [Description("bytes value [0xNN, 0xNN, 0xNN] * M - refer to CTA-861-G section 7.5.2 "),
                DisplayName("Rx Compressed formats"),
                Category("CDF EARC_")]
                public string CDF_EARC_RX_COMPRESSED_FORMATS
                {
                    // Same flat-list handling as the LPCM formats above. For example, six parsed
                    // bytes reach the core as one six-element list, not as two entries.
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_RX_COMPRESSED_FORMATS = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_RX_COMPRESSED_FORMATS).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_RX_COMPRESSED_FORMATS); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_RX_COMPRESSED_FORMATS = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_RX_COMPRESSED_FORMATS != null)
                            {
                                TE_Core.CDF_EARC_RX_COMPRESSED_FORMATS.Clear();
                            }
                            TE_Core.CDF_EARC_RX_COMPRESSED_FORMATS = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                /// <summary>
                /// The value is stored as a plain number; the grid does not check it against the
                /// listed allowed rates.
                /// </summary>
                [Description("One of 0, 48 KHz, 96 KHz, 192 KHz."),
                DisplayName("Fastest_2ch_format"),
                Category("CDF EARC_")]
                public UInt32 CDF_EARC_FASTEST_LPCM_2_CHANNEL
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_FASTEST_LPCM_2_CHANNEL = _Settings.CDF_EARC_FASTEST_LPCM_2_CHANNEL;
                        }
                        return TE_Core.CDF_EARC_FASTEST_LPCM_2_CHANNEL; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_FASTEST_LPCM_2_CHANNEL = value;
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_FASTEST_LPCM_2_CHANNEL = value;
                        }
                    }
                }
                /// <summary>
                /// Same pass-through as the 2-channel rate above. For example, 96 is stored and
                /// handed to the core as 96, and any other number is stored just as readily.
                /// </summary>
                [Description("One of 0, 48 KHz, 96 KHz, 192 KHz."),
                DisplayName("Fastest_8ch_format"),
                Category("CDF EARC_")]
                public UInt32 CDF_EARC_FASTEST_LPCM_8_CHANNEL
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_FASTEST_LPCM_8_CHANNEL = _Settings.CDF_EARC_FASTEST_LPCM_8_CHANNEL;
                        }
                        return TE_Core.CDF_EARC_FASTEST_LPCM_8_CHANNEL; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_FASTEST_LPCM_8_CHANNEL = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_FASTEST_LPCM_8_CHANNEL = value;
                        }
                    }
                }
                [Description("Operator Procedure to send Audio in 8-channel layout, and to set the outgoing audio Channel Allocation field to control which Audio Channels are active." +
                    "Procedure is defined in a document provided by the DUT manufacturer."),
                DisplayName("Op_Ctrl_Ch_Alloc_Proc"),
                Category("CDF EARC_")]
                public string CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC
                {
                    // Procedure text stored separately from the channel allocation list. Editing
                    // one does not change the other.
                    get
                    {
                        if (TE_Core != null)
                        {
							TE_Core.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC = _Settings.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC;
						}
						return TE_Core.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC;
					}
                    set
                    {
                        _Settings.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC = value;
                        }
                    }
                }
            #endregion "eARC Transmitter audio supportted"

            #region "eARC Capacity Data Structure"
                /// <summary>
                /// Only the first parsed byte is kept, so "0x19, 0x01" sets 0x19. Text that parses
                /// to no bytes leaves the core's previous mask in place.
                /// </summary>
                [Description("Byte-wide mask (in Hex). A \"1\" bit indicates that the read value of that bit in the DUT register EARC_RX_STAT should not be checked. This must be set to 0x19 when testing an HDMI 2.1 DUT."),
                DisplayName("Hbeat_Rx_Ignore"),
                Category("CDF EARC_")]
                public string CDF_EARC_HBEAT_RX_IGNORE
                {
                    // Unlike the list properties, the core holds a single byte here, so the getter
                    // formats it with String.Format instead of going through Bytes2String.
                    get 
                    {
                        if (TE_Core != null)
                        {
                            System.Collections.Generic.List<byte> temp = Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_HBEAT_RX_IGNORE);
                            // The Count check guards temp[0]. Without it, text that parses to
                            // nothing would cause an index error on every display.
                            if (temp.Count >= 1)
                            {
                                TE_Core.CDF_EARC_HBEAT_RX_IGNORE = temp[0];
                            }
                        }
                        // The mask is always shown as two hex digits, for example 25 is shown as
                        // "0x19", no matter how it was typed.
                        return String.Format("0x{0:X2}", TE_Core.CDF_EARC_HBEAT_RX_IGNORE);
                    }
                    set
                    {
                        // The profile keeps the full typed text even though the core takes only
                        // its first byte, so the saved profile can hold more bytes than the core
                        // ever uses.
                        _Settings.CDF_EARC_HBEAT_RX_IGNORE = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            System.Collections.Generic.List<byte> temp = Interfaces.CdfParseHelper.String2Bytes(value);
                            if (temp.Count >= 1)
                            {
                                TE_Core.CDF_EARC_HBEAT_RX_IGNORE = temp[0];
                            }
                        }
                    }
                }
                /// <summary>
                /// Uses the same clear-then-replace list handling as the audio format lists above,
                /// so the previous core list is emptied before the new one is assigned.
                /// </summary>
                [Description("Multi bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.16 "),
                DisplayName("Speaker Loc_16ch DBs"),
                Category("CDF EARC_")]
                public string CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM =
                            new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM != null)
                            {
                                TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Clear();
                            }
                            TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                [Description("Multi bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.16 "),
                DisplayName("Speaker Location DBs"),
                Category("CDF EARC_")]
                public string CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK
                {
                    // Stored as text in the profile and as a byte list in the core, like the
                    // 16-channel speaker entry above, but in separate fields that are never
                    // merged.
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(_Settings.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK).ToArray());
                        }
                        return Interfaces.CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK); 
                    }
                    set
                    {
                        _Settings.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = value;
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            if (TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK != null)
                            {
                                TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Clear();
                            }
                            TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = new System.Collections.Generic.List<byte>(Interfaces.CdfParseHelper.String2Bytes(value).ToArray());
                        }
                    }
                }
                /// <summary>
                /// The 16- and 32-channel LPCM flags are independent fields; setting one does not
                /// imply or clear the other.
                /// </summary>
                [Description("if DUT supports LPCM basic audio for 16 channel formats"),
                DisplayName("Supp_16ch_Pcm"),
                Category("CDF EARC_")]
                public bool Support_16ch_Pcm
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM = _Settings.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM = value; 
                        eARCRxModule.SettingInfo(_Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM = value;
                        }
                    }
                }
                [Description("if DUT supports LPCM basic audio for 32 channel formats"),
                DisplayName("Supp_32ch_Pcm"),
                Category("CDF EARC_")]
                public bool Support_32ch_Pcm
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM = _Settings.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM = value;
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM = value;
                        }                        
                    }
                }
            #endregion "eARC Capacity Data Structure"

            #region "One-Bit Audio"
                /// <summary>
                /// Support for 6- and 12-channel one-bit audio is kept in separate flags, and the
                /// procedure text below is stored regardless of either.
                /// </summary>
                [Description("if DUT supports 6-channel one-bit audio"),
                DisplayName("Supp_OneBitAud_6ch"),
                Category("CDF EARC_")]
                public bool Support_OneBitAud_6ch
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO = _Settings.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_6_CHANNEL_ONE_BIT_AUDIO = value;
                        }
                    }
                }
                [Description("if DUT supports 12-channel one-bit audio"),
                DisplayName("Supp_OneBitAud_12ch"),
                Category("CDF EARC_")]
                public bool Support_OneBitAud_12ch
                {
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO = _Settings.CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO;
                        }
                        return TE_Core.CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO = value; 
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_SUPPORTS_12_CHANNEL_ONE_BIT_AUDIO = value;
                        }
                    }
                }
                [Description("Operator Procedure to cause TX to send One Bit Audio with a specific format."),
                DisplayName("Op_Ctrl_OneBitAud_Proc"),
                Category("CDF EARC_")]
                public string CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC
                {
                    // The text is copied into the core on each display, like the other procedure
                    // strings, so a profile reload through rebinding reaches the core without an
                    // edit.
                    get 
                    {
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC = _Settings.CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC;
                        }
                        return TE_Core.CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC; 
                    }
                    set 
                    { 
                        _Settings.CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC = value;
                        eARCRxModule.SettingInfo( _Settings.GetSettingsInfo(2));
                        if (TE_Core != null)
                        {
                            TE_Core.CDF_EARC_OP_CONTROL_ONE_BIT_AUDIO_PROC = value;
                        }
                    }
                }
            #endregion "One-Bit Audio"
            #endregion "Consumer eARC CDF"

            //create a new instance, it used combine with the propertygrid
            public static Settings CreateSetting()
            {
                // Every call runs the private constructor. Each call therefore reloads profile 0,
                // publishes its summary and report flag, and marks the core as uninitialized.
                return new Settings();
            }
        }
        /// <summary>
        /// Static, so it can be called without a view instance; it relies only on the module and on
        /// the static thread field.
        /// </summary>
        public static void StartTestClick()
        {
            //for eARC - Rx
            //GC run collection and finalize, make sure the COM resource can be release
            GC.Collect();
            // A full collection and a wait for pending finalizers happen on every click, including
            // a stop click, before the module is asked anything.
            GC.WaitForPendingFinalizers();
            
            // The start button toggles: while it reports StopReady, the same click stops the
            // current run instead of starting a new one.
            if (eARCRxModule.GetStartButtonStatus() == eARCRxModule.StartButtonStatus.StopReady)
            {
                // This branch only asks the module to stop. thrd is neither aborted nor replaced,
                // so a later start still depends on the ThreadState test below.
                eARCRxModule.StopCurrentRunning();
            }
            else
            {
                // When CheckExistDirectory returns true, the run is not started and nothing else
                // happens here.
                if (eARCRxModule.CheckExistDirectory())
                {
                    return;
                }
                // A new worker is created only when none exists or the previous one has finished
                // or been aborted, so at most one test run thread is started from here at a time.
                if (thrd == null || (thrd.ThreadState & (ThreadState.Stopped | ThreadState.Aborted)) != 0)
                {
                    // ThreadFunc takes no arguments, so the run parameters are fixed inside it
                    // rather than passed in from the click.
                    thrd = new Thread(ThreadFunc);
                    // Marking the thread as background means it does not keep the process alive
                    // when the window closes, so a run in progress ends with the application.
                    thrd.IsBackground = true;
                    thrd.Start();
                }
                else if (thrd.ThreadState == ThreadState.Background)
                {
                    // A running background thread reports exactly ThreadState.Background, because
                    // Running is 0. A worker that is sleeping or waiting reports Background
                    // combined with WaitSleepJoin, fails this equality test, and then the click
                    // shows nothing at all.
                    Xceed.Wpf.Toolkit.MessageBox.Show(null, "BackThread is still running, pleas abort it first!!", "Warning");
                }
            }
        }
        /// <summary>
        /// The button is passed through as an object, so the module decides how to toggle its
        /// state.
        /// </summary>
        public static void SetStartButtonHandler(object StartButton)
        {
            eARCRxModule.SetStartButtonHandler(StartButton);
        }
        /// <summary>
        /// Only aborts the worker. thrd keeps the reference, and once its state includes Aborted or
        /// Stopped, the next start click creates a new worker.
        /// </summary>
        private void AbortBackThread(object sender, RoutedEventArgs e)
        {
            if (thrd != null)
            {
                // Thread.Abort raises ThreadAbortException inside the run, which may stop it
                // partway through a test step.
                thrd.Abort();
            }
        }
        /// <summary>
        /// Runs entirely on the worker thread. When run_rx returns, the thread state becomes
        /// Stopped, which lets StartTestClick create a fresh worker.
        /// </summary>
        public static void ThreadFunc()
        {
            //Run "run_rx" or "run_tx" by customer project
            eARCRxModule.run_rx("sink", (UInt32)1, (UInt32)0);
        }
        /// <summary>
        /// The handler is registered only when both log windows are present; with one or both
        /// missing, the existing handlers stay in place.
        /// </summary>
        private static void SetLogHandler(object LogWin, object LogExWin)
        {
            if (LogWin != null && LogExWin != null)
            {
                eARCRxModule.SetLogHandler(LogWin, LogExWin);
            }
        }
        /// <summary>
        /// Reverting resets the database profile to its defaults. The grid is then rebound so its
        /// getters run again and push the defaults into the core.
        /// </summary>
        private void RevertEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast expects the grid to hold a Settings. The constructor and every handler here
            // bind only Settings instances, apart from the brief null during rebinding.
            Settings sels = (Settings)(_propertyGrid.SelectedObject);
            Database.Configure_Settings sets = sels.Get_ConfSettings();
            if (sets != null)
            {
                sets.RevertToDef(); //undo the change from database.
                // Setting SelectedObject to the same instance would not rebuild the grid, so it is
                // cleared first to force every property to be read again.
                _propertyGrid.SelectedObject = null;
                // Rebinding runs only getters, which copy the reverted values into the core. No
                // setter runs, so the summary is not republished by this handler.
                _propertyGrid.SelectedObject = sels;
                //just for refresh the propertygrid frame forcefully, not do refresh the Text value.
            }
        }
        /// <summary>
        /// Uses a Windows Forms folder dialog inside the WPF view; ShowDialog blocks this handler
        /// until the dialog closes.
        /// </summary>
        private void SetLogPath_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            Settings _selections = (Settings)(_propertyGrid.SelectedObject);
            // Reading LogPath also reapplies the registry path to the core, so the dialog opens at
            // the folder currently in use. It may be null when there is no core.
            folderBrowserDialog.SelectedPath = _selections.LogPath;
            folderBrowserDialog.Description = "Please select (or create) a folder to save log files";
            // Any result except Cancel is accepted. The new path still goes through the LogPath
            // setter, which ignores folders that do not exist.
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                _selections.LogPath = folderBrowserDialog.SelectedPath;
                // Rebinding makes the grid call the LogPath getter again, which rereads the
                // registry and shows the path the setter just stored in the core.
                _propertyGrid.SelectedObject = null;
                _propertyGrid.SelectedObject = _selections;
            }
        }
        private void StoreCdf_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms save dialog is used here, so DialogResult below is the Forms enum
            // brought in by the using directive.
            SaveFileDialog _sfd = new SaveFileDialog();
            // Despite the filter label, the file holds CDF values in spreadsheet form, mode 2, the
            // same mode used for the settings summary.
            _sfd.Filter = "License File(*.xls)|*.xls";
            // Only OK proceeds; Cancel or any other result leaves the profile and the grid
            // untouched.
            if (_sfd.ShowDialog() == DialogResult.OK)
            {
                string _filename = _sfd.FileName;
                Settings sels = (Settings)(_propertyGrid.SelectedObject);
                Database.Configure_Settings sets = sels.Get_ConfSettings();
                if (sets != null)
                {
                    try
                    {
                        // After saving, the grid is rebound and the summary refreshed, in case
                        // saving normalized any values in the profile.
                        sets.SaveCDFValues(_filename, sets, 2);
                        _propertyGrid.SelectedObject = null;
                        _propertyGrid.SelectedObject = sels;
                        eARCRxModule.SettingInfo(sets.GetSettingsInfo(2));
                    }
                    catch (Exception err)
                    {
                        // Any exception from saving, rebinding or publishing is shown in a message
                        // box and not rethrown, so the handler always returns normally.
                        System.Windows.Forms.MessageBox.Show(err.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Like storing, loading works on the profile object behind the grid, not on a copy, so the
        /// grid and the core pick up the loaded values through that same object.
        /// </summary>
        private void LoadCdf_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // Only .xls files are offered, matching the spreadsheet type that StoreCdf_Click
            // writes.
            ofd.Filter = "License File(*.xls)|*.xls";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                string filename = ofd.FileName;
                // The file is checked again because the dialog result alone does not guarantee
                // that the file still exists.
                if (System.IO.File.Exists(filename))
                {
                    Settings sels = (Settings)(_propertyGrid.SelectedObject);
                    Database.Configure_Settings sets = sels.Get_ConfSettings();
                    if (sets != null)
                    {
                        try
                        {
                            // Loading overwrites the profile. Rebinding the grid then runs every
                            // getter, which pushes the loaded values into the core.
                            sets.UpdateCDFValues(filename);
                            _propertyGrid.SelectedObject = null;
                            _propertyGrid.SelectedObject = sels;
                            // The summary is republished here because rebinding runs only getters,
                            // and no getter publishes it.
                            eARCRxModule.SettingInfo(sets.GetSettingsInfo(2));
                        }
                        catch (Exception err)
                        {
                            // A failure in loading, rebinding or publishing is reported in a
                            // message box and not rethrown, so the user sees the message and the
                            // view stays open.
                            System.Windows.Forms.MessageBox.Show(err.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks the module for the core on each click instead of using the adapter's captured core,
        /// so it uses whichever core the module holds at that moment.
        /// </summary>
        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            // With no core there is no log path to open, so the click does nothing.
            eARCTE_core TECore = eARCRxModule.Get_TECore();
            if (TECore != null)
            {
                // The current core log path is handed to Explorer as its argument.
                System.Diagnostics.Process.Start("explorer.exe", TECore.GetLogPath());
            }
        }
    }
}
