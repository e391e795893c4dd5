/*
 * Provides the property grid through which the operator edits the transmit-side test settings, and
 * starts or stops the test run. The nested settings class wraps a stored settings object and
 * mirrors edited values into the test core that the module holds. Most setters also hand the
 * module a fresh settings summary. The view binds a new settings object to the grid when it is
 * built. That bind, and each rebind after a revert, a log-path change, a save or a load, makes the
 * grid read every getter, and those reads copy the stored values into the core. The Start button
 * runs the test on one static background thread, and the file dialogs save or load declaration
 * values through the stored settings object.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Threading;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Regions;
using Infrastructure.Controls;
using Infrastructure.Events;
using Infrastructure.Model;
using Database;
using System.Linq;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Modularity;
using System.Diagnostics;
using eARCBasic;
using eARCBasic.Interfaces;

namespace Modules.eARCTx.Views
{
    /// <summary>
    /// Interaction logic for HomeView.xaml
    /// </summary>
    [RegionMemberLifetime(KeepAlive = false)]
    public partial class HomeView
    {
        /// <summary>
        /// Sits between the property grid and the stored settings. Most getters copy the stored
        /// value into the core and return the core's value. The setters write the store first,
        /// refresh the module's summary, and then write the core when one is held. The Category and
        /// DisplayName attributes on each property are what a property grid uses to group and label
        /// the entry, so renaming a C# property does not change what the operator sees.
        /// </summary>
        public class Settings
        {
            /// <summary>
            /// This is the store that revert, save and load act on. Being public, and also returned
            /// by Get_ConfSettings, it is the same object the grid properties read, so a change
            /// made through it reaches the core only when the grid reads the getters again.
            /// </summary>
            public Database.Configure_Settings _Settings;
            /// <summary>
            /// The core reference that the properties write into. The store is the source and this
            /// core is the target for every mirrored value, so a value reaches the core only
            /// through a getter or setter of this class.
            /// </summary>
            private eARCTE_core TE_Core;

            /// <summary>
            /// Private constructor; instances come only from CreateSetting.
            /// </summary>
            private Settings()
            {
                // The field has no initializer, so this branch always runs when a new instance is
                // built.
                if (_Settings == null)
                {
                    // Each settings object builds its own store here. Two views created one after
                    // another therefore do not share a store object, even though both start from
                    // the same constructor argument.
                    _Settings = new Database.Configure_Settings(0);
                }
                // The core is fetched once, at construction. If the module has no core yet, the
                // null checks in the setters skip the core update for the life of this object.
                TE_Core = eARCTxModule.Get_TECore();
                // At construction the module gets the settings summary and the report flag before
                // the grid has read any property.
                eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                eARCTxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
            }

            /// <summary>
            /// Hands the view the underlying store so that revert, save and load work on the same
            /// object the properties read. The view follows each such call with a rebind so the
            /// core sees the result.
            /// </summary>
            public Configure_Settings Get_ConfSettings()
            {
                return _Settings;
            }

            /// <summary>
            /// The log folder is not read from the settings store but from the current user's
            /// registry, so it is kept apart from the declaration values that revert, save and load
            /// act on.
            /// </summary>
            [Description("")]
            [Category("Information")]
            [DisplayName("LogPath")]
            public String LogPath
            {
                // Reads the saved log folder from the current user's registry branch. The saved
                // value is applied to the core only when that folder still exists; otherwise the
                // core keeps its current path. The result is always the core's path, not the raw
                // registry value.
                get
                {
                    // Stays null when the program's subkey is missing. In that case the apply step
                    // below is skipped and the core keeps its current path.
                    string logp = null;
                    // Only the current-user hive is used, so each Windows account keeps its own
                    // log folder.
                    Microsoft.Win32.RegistryKey CRK = Microsoft.Win32.Registry.CurrentUser;
                    //打开指定项
                    Microsoft.Win32.RegistryKey sk = CRK.OpenSubKey("SOFTWARE", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                    Microsoft.Win32.RegistryKey sk2 = sk.OpenSubKey("Zenbetra Labs");
                    if (sk2 == null)
                    {
                        // The vendor subkey is created on first read, so the first read of the
                        // property writes to the registry.
                        sk2 = sk.CreateSubKey("Zenbetra Labs");
                    }
                    // On a read the program subkey is only opened, never created. Before the first
                    // save through the setter it is missing, and logp stays null.
                    Microsoft.Win32.RegistryKey sk1 = sk2.OpenSubKey("eARC");
                    if (sk1 != null)
                    {
                        // The default of an empty string means logp is never null once the subkey
                        // exists. An empty value fails the Directory.Exists check below.
                        logp = sk1.GetValue("eARCTxLogPath", "").ToString();
                    }

                    // The hive handle is closed before the core is touched, so the registry work
                    // is finished whichever branch follows.
                    CRK.Close();
                    // Example: a saved folder that was later deleted fails Directory.Exists, so
                    // the core keeps the path it already had and the getter returns that path
                    // instead of the saved one.
                    if (logp != null && Directory.Exists(logp))
                    {
                        TE_Core.SetLogPath(logp);
                    }
                    if (TE_Core != null)
                    {
                        return TE_Core.GetLogPath();
                    }
                    // This line is reached only when no core is held, and the grid then has no
                    // path to show.
                    return null;
                }

                // The registry is written first and the core second, so the next read of the
                // getter finds the same folder in both places.
                set
                {
                    // A folder that does not exist is ignored without any message: the registry
                    // and the core both keep the old path.
                    if ((TE_Core != null) && Directory.Exists(value))
                    {
                        Microsoft.Win32.RegistryKey CRK = Microsoft.Win32.Registry.CurrentUser;
                        //打开指定项
                        Microsoft.Win32.RegistryKey sk = CRK.OpenSubKey("SOFTWARE", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
                        // Here the vendor key is opened with write access, because a missing
                        // program subkey has to be created under it.
                        Microsoft.Win32.RegistryKey sk2 = sk.OpenSubKey("Zenbetra Labs", true);
                        if (sk2 == null)
                        {
                            sk2 = sk.CreateSubKey("Zenbetra Labs");
                        }
                        // Opened with write access, because SetValue on a key handle opened
                        // read-only throws instead of storing the value.
                        Microsoft.Win32.RegistryKey sk1 = sk2.OpenSubKey("eARC", true);
                        if (sk1 == null)
                        {
                            // Creates the subkey on first save, so a later read of the getter
                            // finds the value.
                            sk1 = sk2.CreateSubKey("eARC");
                        }
                        // Stored under the same value name the getter reads, so a later view picks
                        // this folder up on its first read.
                        sk1.SetValue("eARCTxLogPath", value);
                        CRK.Close();
                        // The core is updated last. If any registry step above throws, the
                        // exception leaves before this line and the core keeps its old path.
                        TE_Core.SetLogPath(value);
                    }
                }
            }

            /// <summary>
            /// Unlike the declaration fields further down, the two version entries and the repeat
            /// count also refresh the report flag whenever they are set, not only the summary.
            /// </summary>
            [DisplayName("TE_VERSION")]
            [Category("Information")]
            [Description("")]
            public String TE_VERSION
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Every read pushes the stored version into the core, so the core follows
                        // whatever the settings store holds.
                        TE_Core.Set_TE_VERSION(_Settings.TE_VERSION);
                    }
                    // The value comes back from the store rather than the core, so the stored
                    // version is shown even when no core is held.
                    return _Settings.TE_VERSION;
                }
                set
                {
                    // The store comes first and the core second, and the summary and report flag
                    // are built last from the store, so both already carry the new version.
                    _Settings.TE_VERSION = value;
                    if (TE_Core != null)
                    {
                        TE_Core.Set_TE_VERSION(value);
                    }
                    // After each change the module receives a fresh summary and report flag, so
                    // the displayed info follows the edit.
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    eARCTxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }

            /// <summary>
            /// No core field is written for this value in this class; the module sees it only
            /// through the summary and the report flag that the setter hands over.
            /// </summary>
            [Description("")]
            [Category("Information")]
            [DisplayName("SW Release Version")]
            public String SW_VERSION
            {
                get
                {
                    // This read has no side effects, unlike the other getters in this class, which
                    // copy into the core or the module.
                    return _Settings.SW_VERSION;
                }
                set
                {
                    // The store is assigned first, then the summary and report flag are
                    // refreshed.
                    _Settings.SW_VERSION = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    eARCTxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }

            /// <summary>
            /// The repeat count goes to the module itself rather than to the core, on both read and
            /// write.
            /// </summary>
            [Description("Test times for each test item")]
            [Category("Controls")]
            [DisplayName("Repeat_Times")]
            public UInt32 Repeat_Times
            {
                get
                {
                    // Reading the value also forwards it to the module, so binding the grid alone
                    // sets the repeat count used by a run.
                    eARCTxModule.Set_Repeat_Times(_Settings.Repeat_Times);
                    return _Settings.Repeat_Times;
                }
                set
                {
                    // The store is assigned first, so the summary built just after already
                    // contains the new count.
                    _Settings.Repeat_Times = value;
                    // The stored value is passed, not the raw argument; after the assignment just
                    // above, the two are equal.
                    eARCTxModule.Set_Repeat_Times(_Settings.Repeat_Times);
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    eARCTxModule.SetIsGenerateReport(_Settings.IsGenerateReport());
                }
            }

            /// <summary>
            /// The five DUT identity setters refresh the summary before touching the core, and
            /// unlike the version entries they do not refresh the report flag.
            /// </summary>
            [Category("CDF DUT")]
            [DisplayName("Company Name")]
            [Description("")]
            public String CompanyName
            {
                get
                {
                    // The DUT identity fields copy the store into the core and then also pass the
                    // value through the core's setter method.
                    if (TE_Core != null)
                    {
                        TE_Core.CompanyName = _Settings.CompanyName;
                        TE_Core.SetCompanyName(TE_Core.CompanyName);
                    }
                    // The value returned is read back from the core after the copy above, so it
                    // matches the store whenever a core is held.
                    return TE_Core.CompanyName;
                }
                set
                {
                    // Written to the store first, so the summary built on the next line includes
                    // the new name.
                    _Settings.CompanyName = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        // The property is assigned first and the setter method then receives that
                        // same property value, so both paths into the core carry the new name.
                        TE_Core.CompanyName = value;
                        TE_Core.SetCompanyName(TE_Core.CompanyName);
                    }
                }
            }

            /// <summary>
            /// Uses the same read and write pattern as the company name, with the DeviceType
            /// property and SetDeviceType as the core targets.
            /// </summary>
            [Category("CDF DUT")]
            [DisplayName("Device Type")]
            [Description("")]
            public String DeviceType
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.DeviceType = value;
                        TE_Core.SetDeviceType(TE_Core.DeviceType);
                    }
                }
            }

            /// <summary>
            /// The grid label is Product Model#, but the store and the core both hold the value as
            /// ModelNumber, and SetProductModelNumber is the core method that receives it.
            /// </summary>
            [Description("")]
            [DisplayName("Product Model#")]
            [Category("CDF DUT")]
            public String ProductModelNumber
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.ModelNumber = value;
                        TE_Core.SetProductModelNumber(TE_Core.ModelNumber);
                    }
                }
            }

            /// <summary>
            /// Follows the identity pattern, with ProductDescription on both sides and
            /// SetProductDescription as the core method.
            /// </summary>
            [DisplayName("Product Description")]
            [Description("")]
            [Category("CDF DUT")]
            public String ProductDescription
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.ProductDescription = value;
                        TE_Core.SetProductDescription(TE_Core.ProductDescription);
                    }
                }
            }

            /// <summary>
            /// Shown as SW/FW Revision, but held in DeviceVersion on both sides and passed to the
            /// core through SetSWFWRevision.
            /// </summary>
            [Description("")]
            [Category("CDF DUT")]
            [DisplayName("SW/FW Revision")]
            public String SWFWRevision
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.DeviceVersion = value;
                        TE_Core.SetSWFWRevision(TE_Core.DeviceVersion);
                    }
                }
            }

            /// <summary>
            /// The entries in the EARC category from here on share one pattern. The getter copies
            /// store to core and returns the core value. The setter writes the store, refreshes the
            /// summary, and then writes the core when present. None of them calls a core setter
            /// method or refreshes the report flag.
            /// </summary>
            [Category("CDF EARC_")]
            [Description("A time period which is long enough that the DUT always has time to react to test stimulus. Example: 10 seconds")]
            [DisplayName("Test_Period")]
            public UInt32 CDF_EARC_TEST_PERIOD
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // The UInt32 type keeps the period non-negative. No upper bound is checked
                        // here, so any value the grid accepts reaches the core.
                        TE_Core.CDF_EARC_TEST_PERIOD = _Settings.CDF_EARC_TEST_PERIOD;
                    }
                    // With a core held, this returns the value just copied from the store, so the
                    // grid shows the stored period.
                    return TE_Core.CDF_EARC_TEST_PERIOD;
                }
                set
                {
                    // The store is updated before the summary is built, so the summary reflects
                    // the new value.
                    _Settings.CDF_EARC_TEST_PERIOD = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_TEST_PERIOD = value;
                    }
                }
            }

            /// <summary>
            /// No check is made here against the number of ports the hardware has; any unsigned
            /// value goes to the store and the core.
            /// </summary>
            [Category("CDF EARC_")]
            [DisplayName("Test_Port_Number")]
            [Description("Port number under test for test case HFR5-1-52 : eARC TX eARC Discovery Fails, Try ARC Fallback")]
            public UInt32 CDF_EARC_TEST_PORT_NO
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_TEST_PORT_NO = _Settings.CDF_EARC_TEST_PORT_NO;
                    }
                    return TE_Core.CDF_EARC_TEST_PORT_NO;
                }
                set
                {
                    // The store is written before the summary is built, so the summary carries the
                    // new port number.
                    _Settings.CDF_EARC_TEST_PORT_NO = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_TEST_PORT_NO = value;
                    }
                }
            }

            /// <summary>
            /// Boolean entries like this one are mirrored on their own. Nothing in this class makes
            /// one flag depend on another, so turning one on changes no other entry.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_CanCtrl_TxCompress")]
            public Boolean CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO = _Settings.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO;
                    }
                    return TE_Core.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO;
                }
                set
                {
                    // The store is assigned first, so the summary handed over on the next line
                    // includes the new flag.
                    _Settings.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_COMPRESSED_AUDIO = value;
                    }
                }
            }

            /// <summary>
            /// Follows the same flag pattern as the compressed-audio control entry above, targeting
            /// the audio-control field on both sides.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_CanCtrl_Audio")]
            public Boolean CDF_EARC_OP_CAN_CONTROL_AUDIO
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_AUDIO = _Settings.CDF_EARC_OP_CAN_CONTROL_AUDIO;
                    }
                    return TE_Core.CDF_EARC_OP_CAN_CONTROL_AUDIO;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CAN_CONTROL_AUDIO = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_AUDIO = value;
                    }
                }
            }

            /// <summary>
            /// Free procedure text passed through to the core unchanged. No parsing or length check
            /// is applied, unlike the byte-list entries.
            /// </summary>
            [Description("Operator Procedure to cause TX to send LPCM Audio with a specific format. Operator can control Sample Rate, Sample Word Length, number of active channels. Operator can select 2-channel layout. Procedure is defined in a document provided by the DUT manufacturer.")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Audio_Ctrl_Proc")]
            public String CDF_EARC_OP_CONTROL_AUDIO_PROC
            {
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
                    // The text is stored as entered, and the summary built next includes it.
                    _Settings.CDF_EARC_OP_CONTROL_AUDIO_PROC = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_AUDIO_PROC = value;
                    }
                }
            }

            /// <summary>
            /// Example: the description's sample, 0x00, 0x01, 0x0B, 0x31, is kept word for word in
            /// the store. The core gets whatever bytes String2Bytes returns for that text, and the
            /// grid then shows what Bytes2String makes of those bytes.
            /// </summary>
            [Description("Comma Separated list of testable Channel Allocation values, from CEA-861-G Table 33 \"Audio InfoFrame Data Byte 4\" Example: 0x00, 0x01, 0x0B, 0x31")]
            [DisplayName("Channel_Allocation_List")]
            [Category("CDF EARC_")]
            public String CDF_EARC_CHANNEL_ALLOCATION_LIST
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // The stored text is parsed as hex bytes on each read, and the result is
                        // formatted back for display. The grid therefore shows the form the core
                        // holds rather than the raw text that was entered.
                        TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_CHANNEL_ALLOCATION_LIST).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST);
                }
                set
                {
                    // The raw text goes into the store, and the parsed bytes go into the core as a
                    // new list.
                    _Settings.CDF_EARC_CHANNEL_ALLOCATION_LIST = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST != null)
                        {
                            // The old list is emptied before it is replaced. Anything else that
                            // still holds that list sees it empty rather than holding stale
                            // values.
                            TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST.Clear();
                        }
                        // The new list is built from an array copy of the parser's output, so the
                        // core does not share a collection with the parser.
                        TE_Core.CDF_EARC_CHANNEL_ALLOCATION_LIST = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// This flag is stored separately from the channel allocation list and its procedure
            /// text; none of the three changes the others.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_CanCtrl_Ch_Alloc")]
            public Boolean CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION = _Settings.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION;
                    }
                    return TE_Core.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION;
                }
                set
                {
                    // The store is written first, then the summary is refreshed, and the core
                    // follows.
                    _Settings.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_CHANNEL_ALLOCATION = value;
                    }
                }
            }

            /// <summary>
            /// Procedure text for compressed audio, copied through unchanged like the other
            /// procedure entries.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Ctrl_TxCompre_Proc")]
            public String CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC = _Settings.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC;
                    }
                    return TE_Core.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_COMPRESSED_AUDIO_PROC = value;
                    }
                }
            }

            /// <summary>
            /// Lip-sync support flag; it is mirrored the same way as the other flags and has no
            /// link to any other entry here.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("LipSync_Support")]
            public Boolean CDF_EARC_LIPSYNC_SUPPORT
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_LIPSYNC_SUPPORT = value;
                    }
                }
            }

            /// <summary>
            /// ARC support flag, mirrored into the core with the store as the source.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("ARC_Support")]
            public Boolean CDF_EARC_ARC_SUPPORTED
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_ARC_SUPPORTED = value;
                    }
                }
            }

            /// <summary>
            /// Stored and mirrored independently of the standby procedure text below; setting one
            /// does not fill in the other.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_CanCtrl_TxStandby")]
            public Boolean CDF_EARC_OP_CAN_CONTROL_TX_STANDBY
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY = _Settings.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY;
                    }
                    return TE_Core.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_TX_STANDBY = value;
                    }
                }
            }

            /// <summary>
            /// Free text with no parsing; the core holds exactly what the store holds after each
            /// read or write.
            /// </summary>
            [Description("Operator Procedure to set the DUT into Standby, and to set it out of Standby. Procedure is defined in a document provided by the DUT manufacturer.")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Ctrl_TxStandby_Proc")]
            public String CDF_EARC_OP_CONTROL_TX_STANDBY_PROC
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_TX_STANDBY_PROC = _Settings.CDF_EARC_OP_CONTROL_TX_STANDBY_PROC;
                    }
                    return TE_Core.CDF_EARC_OP_CONTROL_TX_STANDBY_PROC;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CONTROL_TX_STANDBY_PROC = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_TX_STANDBY_PROC = value;
                    }
                }
            }

            /// <summary>
            /// Pairs with the channel-allocation flag and the allocation list above, but each of
            /// the three is mirrored on its own.
            /// </summary>
            [Description("Operator Procedure to send Audio in 8-channel layout, and to set the outgoing audio Channel Allocation field to control which Audio Channels are active." +
                 "Procedure is defined in a document provided by the DUT manufacturer.")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Ctrl_Ch_Alloc_Proc")]
            public String CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC
            {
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_CHANNEL_ALLOCATION_PROC = value;
                    }
                }
            }

            /// <summary>
            /// The C# name drops the CDF_EARC_OP_ prefix that the store and core fields carry, and
            /// the grid label comes from DisplayName, not from this name.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_CanCtrl_Mute")]
            public Boolean CAN_CONTROL_MUTE
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_MUTE = _Settings.CDF_EARC_OP_CAN_CONTROL_MUTE;
                    }
                    return TE_Core.CDF_EARC_OP_CAN_CONTROL_MUTE;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CAN_CONTROL_MUTE = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CAN_CONTROL_MUTE = value;
                    }
                }
            }

            /// <summary>
            /// Exposed under a short name, while the store and core field is
            /// CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A. Renaming the field means editing both the
            /// getter and the setter.
            /// </summary>
            [Description("if DUT supports compressed audio in Layout A format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_CompressA")]
            public Boolean Support_CompressA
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_A = value;
                    }
                }
            }

            /// <summary>
            /// The layout B counterpart of the entry above, writing the LAYOUT_B field on both
            /// sides.
            /// </summary>
            [Description("if DUT supports compressed audio in Layout B format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_CompressB")]
            public Boolean Support_CompressB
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_COMPRESSED_LAYOUT_B = value;
                    }
                }
            }

            /// <summary>
            /// AC3 support for layout A, mirrored through CDF_EARC_SUPPORTS_AC3_LAYOUT_A in the
            /// store and the core.
            /// </summary>
            [Description("if DUT supports AC3 audio in Layout A format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_AC3_A")]
            public Boolean Support_AC3_A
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_A = value;
                    }
                }
            }

            /// <summary>
            /// AC3 support for layout B, using the LAYOUT_B field and otherwise matching the layout
            /// A entry.
            /// </summary>
            [Description("if DUT supports AC3 audio in Layout B format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_AC3_B")]
            public Boolean Support_AC3_B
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_AC3_LAYOUT_B = value;
                    }
                }
            }

            /// <summary>
            /// The store and core field is named DTS_DCA, while the property and the grid label say
            /// DTS.
            /// </summary>
            [Description("if DUT supports DTS audio in Layout A format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_DTS_A")]
            public Boolean Support_DTS_A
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_A = value;
                    }
                }
            }

            /// <summary>
            /// The layout B counterpart of the DTS entry, again backed by a DTS_DCA field.
            /// </summary>
            [Description("if DUT supports DTS audio in Layout B format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_DTS_B")]
            public Boolean Support_DTS_B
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_DTS_DCA_LAYOUT_B = value;
                    }
                }
            }

            /// <summary>
            /// The three two-channel rate flags each map to their own CDF_EARC_2CH field, so every
            /// rate is declared separately.
            /// </summary>
            [Description("if DUT supports LPCM 32k audio in Layout 2ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_2ch_32")]
            public Boolean Support_BasicAud_2ch_32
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
                    // The summary refresh follows the store write, as in every declaration setter.
                    _Settings.CDF_EARC_2CH_32 = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_2CH_32 = value;
                    }
                }
            }

            /// <summary>
            /// The 44.1k entry of the two-channel group, backed by CDF_EARC_2CH_44_1.
            /// </summary>
            [Description("if DUT supports LPCM 44.1k audio in Layout 2ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_2ch_44_1")]
            public Boolean Support_BasicAud_2ch_44_1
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_2CH_44_1 = value;
                    }
                }
            }

            /// <summary>
            /// The 48k entry of the two-channel group, backed by CDF_EARC_2CH_48.
            /// </summary>
            [Description("if DUT supports LPCM 48k audio in Layout 2ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_2ch_48")]
            public Boolean Support_BasicAud_2ch_48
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_2CH_48 = value;
                    }
                }
            }

            /// <summary>
            /// The eight-channel properties write fields named MULTI_CHANNEL_2CH in the store and
            /// core, while the property names say 8ch. A search for 8ch will not find the backing
            /// fields.
            /// </summary>
            [Description("if DUT supports LPCM 32k audio in Layout 8ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_Mch_2ch_32")]
            public Boolean Support_BasicAud_8ch_32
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_32 = value;
                    }
                }
            }

            /// <summary>
            /// The 44.1k eight-channel entry, backed by CDF_EARC_MULTI_CHANNEL_2CH_44_1.
            /// </summary>
            [Description("if DUT supports LPCM 44.1k audio in Layout 8ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_Mch_2ch_44_1")]
            public Boolean Support_BasicAud_8ch_44_1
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_44_1 = value;
                    }
                }
            }

            /// <summary>
            /// The 48k eight-channel entry, backed by CDF_EARC_MULTI_CHANNEL_2CH_48.
            /// </summary>
            [Description("if DUT supports LPCM 48k audio in Layout 8ch format")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_Mch_2ch_48")]
            public Boolean Support_BasicAud_8ch_48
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_MULTI_CHANNEL_2CH_48 = value;
                    }
                }
            }

            /// <summary>
            /// Word-length flag mirrored into the field whose name ends in AT_BASIC_AUDIO_RATES.
            /// </summary>
            [Description("if DUT supports LPCM basic audio for 20bits formats")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_20Bit_Audio")]
            public Boolean Support_20Bit_Audio
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES = _Settings.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES;
                    }
                    return TE_Core.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES;
                }
                set
                {
                    _Settings.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_20BIT_AUDIO_AT_BASIC_AUDIO_RATES = value;
                    }
                }
            }

            /// <summary>
            /// The 24-bit counterpart of the entry above, also backed by an AT_BASIC_AUDIO_RATES
            /// field.
            /// </summary>
            [Description("if DUT supports LPCM basic audio for 24bits formats")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_24Bit_Audio")]
            public Boolean Support_24Bit_Audio
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES = _Settings.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES;
                    }
                    return TE_Core.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES;
                }
                set
                {
                    _Settings.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_24BIT_AUDIO_AT_BASIC_AUDIO_RATES = value;
                    }
                }
            }

            /// <summary>
            /// Described as a three-byte value, but that length is not enforced here, so whatever
            /// count of bytes the hex parser returns reaches the core.
            /// </summary>
            [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 ")]
            [Category("CDF EARC_")]
            [DisplayName("Highest Compress LoA")]
            public String CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Three-byte format value, parsed as hex the same way as the channel
                        // allocation list.
                        TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A).ToArray());
                    }
                    // The grid shows the reformatted bytes held by the core, not the text as it
                    // was typed.
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A);
                }
                set
                {
                    _Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A != null)
                        {
                            // The old list is emptied before it is replaced, the same way as for
                            // the channel allocation list.
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Clear();
                        }
                        TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// The layout B counterpart of the entry above, using the same hex parsing and the same
            /// clear-then-replace step.
            /// </summary>
            [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 ")]
            [DisplayName("Highest Compress LoB")]
            [Category("CDF EARC_")]
            public String CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B);
                }
                set
                {
                    _Settings.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B != null)
                        {
                            TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Clear();
                        }
                        TE_Core.CDF_EARC_HIGHEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// The lowest-bitrate entry for layout A, parsed and mirrored in the same way as the
            /// highest-bitrate entries.
            /// </summary>
            [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 ")]
            [DisplayName("Lowest Compressed LoA")]
            [Category("CDF EARC_")]
            public String CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A);
                }
                set
                {
                    _Settings.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A != null)
                        {
                            TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A.Clear();
                        }
                        TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_A = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// The lowest-bitrate entry for layout B; only the target field differs from the layout
            /// A entry.
            /// </summary>
            [Description("3 bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.2 ")]
            [DisplayName("Lowest Compressed LoB")]
            [Category("CDF EARC_")]
            public String CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B);
                }
                set
                {
                    _Settings.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B != null)
                        {
                            TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B.Clear();
                        }
                        TE_Core.CDF_EARC_LOWEST_BITRATE_COMPRESSED_FORMAT_LAYOUT_B = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// The description lists allowed rates, but the property accepts any unsigned value and
            /// nothing here maps or checks it before it reaches the core.
            /// </summary>
            [Description("One of 0, 48 KHz, 96 KHz, 192 KHz.")]
            [DisplayName("Fastest_2ch_format")]
            [Category("CDF EARC_")]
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
                    // The raw number is stored, and the summary is built from the store, so it
                    // shows the value exactly as entered.
                    _Settings.CDF_EARC_FASTEST_LPCM_2_CHANNEL = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_2_CHANNEL = value;
                    }
                }
            }

            /// <summary>
            /// The eight-channel rate entry, mirrored the same way as the two-channel one.
            /// </summary>
            [Description("One of 0, 48 KHz, 96 KHz, 192 KHz.")]
            [Category("CDF EARC_")]
            [DisplayName("Fastest_8ch_format")]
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_8_CHANNEL = value;
                    }
                }
            }

            /// <summary>
            /// Example: entering 1, 2 keeps that text in the store. The core gets the bytes the
            /// decimal parser returns for it, and the grid shows them back through
            /// Bytes2StringDecimal.
            /// </summary>
            [Description("Empty, or list of Port ID’s which are capable of being used as the audio source for the eARC TX transmission besides the eARC port itself.")]
            [DisplayName("Other_HDMI_Ports")]
            [Category("CDF EARC_")]
            public String CDF_EARC_TX_OTHER_HDMI_PORTS
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Port IDs are parsed as decimal numbers, unlike the hex byte fields.
                        // Entering hex here would go through the decimal parser instead.
                        TE_Core.CDF_EARC_TX_OTHER_HDMI_PORTS = new List<byte>(CdfParseHelper.String2BytesDecimal(_Settings.CDF_EARC_TX_OTHER_HDMI_PORTS).ToArray());
                    }
                    // The decimal formatter matches the decimal parser used above, so a value read
                    // back is shown in the same number base it was parsed in.
                    return CdfParseHelper.Bytes2StringDecimal(TE_Core.CDF_EARC_TX_OTHER_HDMI_PORTS);
                }
                set
                {
                    _Settings.CDF_EARC_TX_OTHER_HDMI_PORTS = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_TX_OTHER_HDMI_PORTS != null)
                        {
                            TE_Core.CDF_EARC_TX_OTHER_HDMI_PORTS.Clear();
                        }
                        // The decimal parser again; the text stays in the store unchanged.
                        TE_Core.CDF_EARC_TX_OTHER_HDMI_PORTS = new List<byte>(CdfParseHelper.String2BytesDecimal(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// The 16-channel rate entry; like the other rate entries, it carries no range check
            /// here.
            /// </summary>
            [Description("One of 0, 48 KHz, 96 KHz, 192 KHz.")]
            [DisplayName("Fastest_ch16_format")]
            [Category("CDF EARC_")]
            public UInt32 CDF_EARC_FASTEST_LPCM_16_CHANNEL
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_16_CHANNEL = _Settings.CDF_EARC_FASTEST_LPCM_16_CHANNEL;
                    }
                    return TE_Core.CDF_EARC_FASTEST_LPCM_16_CHANNEL;
                }
                set
                {
                    _Settings.CDF_EARC_FASTEST_LPCM_16_CHANNEL = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_16_CHANNEL = value;
                    }
                }
            }

            /// <summary>
            /// The 32-channel rate entry, mirrored into CDF_EARC_FASTEST_LPCM_32_CHANNEL.
            /// </summary>
            [Description("One of 0, 48 KHz, 96 KHz, 192 KHz.")]
            [DisplayName("Fastest_ch32_format")]
            [Category("CDF EARC_")]
            public UInt32 CDF_EARC_FASTEST_LPCM_32_CHANNEL
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_32_CHANNEL = _Settings.CDF_EARC_FASTEST_LPCM_32_CHANNEL;
                    }
                    return TE_Core.CDF_EARC_FASTEST_LPCM_32_CHANNEL;
                }
                set
                {
                    _Settings.CDF_EARC_FASTEST_LPCM_32_CHANNEL = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_FASTEST_LPCM_32_CHANNEL = value;
                    }
                }
            }

            /// <summary>
            /// Multi-byte hex entry. The core receives the parsed bytes, and the store keeps the
            /// text as typed.
            /// </summary>
            [Description("Multi bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.16 ")]
            [Category("CDF EARC_")]
            [DisplayName("Speaker Loc_16ch DBs")]
            public String CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Speaker data is parsed with the hex parser, and its length is not
                        // checked here.
                        TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM);
                }
                set
                {
                    _Settings.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM != null)
                        {
                            TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM.Clear();
                        }
                        TE_Core.CDF_EARC_SPEAKERS_FOR_16_CHANNEL_LPCM = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// Parsed and mirrored like the 16-channel speaker entry above, with its own store and
            /// core field.
            /// </summary>
            [Description("Multi bytes value [0xNN, 0xNN, 0xNN] - refer to CTA-861-G section 7.5.16 ")]
            [Category("CDF EARC_")]
            [DisplayName("Speaker Location DBs")]
            public String CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = new List<byte>(CdfParseHelper.String2Bytes(_Settings.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK).ToArray());
                    }
                    return CdfParseHelper.Bytes2String(TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK);
                }
                set
                {
                    _Settings.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        if (TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK != null)
                        {
                            TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK.Clear();
                        }
                        TE_Core.CDF_EARC_SPEAKER_LOCATION_DATA_BLOCK = new List<byte>(CdfParseHelper.String2Bytes(value).ToArray());
                    }
                }
            }

            /// <summary>
            /// Support flag for 16-channel LPCM. It is separate from the 16-channel rate and
            /// speaker entries, and none of them sets the others.
            /// </summary>
            [Description("if DUT supports LPCM basic audio for 16 channel formats")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_16ch_Pcm")]
            public Boolean Support_16ch_Pcm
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_16_CHANNEL_LPCM = value;
                    }
                }
            }

            /// <summary>
            /// Support flag for 32-channel LPCM, mirrored into CDF_EARC_SUPPORTS_32_CHANNEL_LPCM.
            /// </summary>
            [Description("if DUT supports LPCM basic audio for 32 channel formats")]
            [Category("CDF EARC_")]
            [DisplayName("Supp_32ch_Pcm")]
            public Boolean Support_32ch_Pcm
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
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_SUPPORTS_32_CHANNEL_LPCM = value;
                    }
                }
            }

            /// <summary>
            /// The property name is shorter than the field it writes,
            /// CDF_EARC_CDF_CAUSES_EDID_UPDATE, on both the store and the core.
            /// </summary>
            [Description("")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Cause_Edid_Update")]
            public Boolean CAUSE_EDID_UPDATE
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_CDF_CAUSES_EDID_UPDATE = _Settings.CDF_EARC_CDF_CAUSES_EDID_UPDATE;
                    }
                    return TE_Core.CDF_EARC_CDF_CAUSES_EDID_UPDATE;
                }
                set
                {
                    _Settings.CDF_EARC_CDF_CAUSES_EDID_UPDATE = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_CDF_CAUSES_EDID_UPDATE = value;
                    }
                }
            }

            /// <summary>
            /// Unlike the other-ports entry, this list is kept as text, so the store and core hold
            /// the same string.
            /// </summary>
            [Description("Empty, or list of internal functions or features which are capable of being used as the audio source for eARC TX transmission.")]
            [Category("CDF EARC_")]
            [DisplayName("Other_Audio_Source")]
            public String CDF_EARC_TX_OTHER_AUDIO_SOURCES
            {
                get
                {
                    if (TE_Core != null)
                    {
                        // Plain text is copied without any parsing.
                        TE_Core.CDF_EARC_TX_OTHER_AUDIO_SOURCES = _Settings.CDF_EARC_TX_OTHER_AUDIO_SOURCES;
                    }
                    return TE_Core.CDF_EARC_TX_OTHER_AUDIO_SOURCES;
                }
                set
                {
                    _Settings.CDF_EARC_TX_OTHER_AUDIO_SOURCES = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_TX_OTHER_AUDIO_SOURCES = value;
                    }
                }
            }

            /// <summary>
            /// Procedure text copied through unchanged, in the same way as the other procedure
            /// entries.
            /// </summary>
            [Description("Operator Procedure to command the DUT to use a specific internal function or feature as the Audio input.")]
            [Category("CDF EARC_")]
            [DisplayName("Op_Ctrl_OtherSrc_Proc")]
            public String CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC
            {
                get
                {
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC = _Settings.CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC;
                    }
                    return TE_Core.CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC;
                }
                set
                {
                    _Settings.CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC = value;
                    eARCTxModule.SettingInfo(_Settings.GetSettingsInfo(1));
                    if (TE_Core != null)
                    {
                        TE_Core.CDF_EARC_OP_CONTROL_TX_OTHER_AUDIO_SOURCES_PROC = value;
                    }
                }
            }

            /// <summary>
            /// Factory for the grid's selected object. Each call builds a new settings store loaded
            /// with index zero.
            /// </summary>
            public static Settings CreateSetting()
            {
                // The constructor's calls into the module run on every call here, so each new
                // settings object also hands the module a fresh summary and report flag.
                return new Settings();
            }
        }

        /// <summary>
        /// Static, so one test thread is shared across all HomeView instances. The view is not kept
        /// alive in its region, and a run started from one instance is still tracked after a new
        /// instance is created.
        /// </summary>
        private static Thread thrd;

        /// <summary>
        /// Builds the view, binds a new settings object and registers this view's controls with the
        /// module. The grid bind comes first, so the getters' module calls run before this view's
        /// controls are handed to the module.
        /// </summary>
        public HomeView()
        {
            // This must run first, because _propertyGrid and the other named controls are created
            // by it.
            InitializeComponent();

            // Binding the settings object makes the grid read every getter, and each getter copies
            // its stored value into the test core. This binding is what brings the core in line
            // with the stored settings.
            _propertyGrid.SelectedObject = Settings.CreateSetting();
            // The grid's revert command reaches RevertEventHandler, which resets the store and
            // rebinds.
            _propertyGrid.RevertEvent += RevertEventHandler;

            // The module gets the description box and the status text, so later runs can write to
            // this view.
            eARCTxModule.SetControlHandler(rtfItemDesc);
            eARCTxModule.SetStatusTextBlock(StatusTextBlock);
            // A new view marks the test core as not yet initialized.
            eARCTxModule.SetTEInitialized(false);
        }

        /// <summary>
        /// The same button both stops a running test and starts a new one. Which action happens
        /// depends on the module's button state.
        /// </summary>
        public static void StartTestClick()
        {
            // A full collection runs, with finalizers awaited, before each start or stop.
            GC.Collect();
            // Waiting for finalizers after the collection lets unreachable objects finish their
            // cleanup before the start or stop goes ahead.
            GC.WaitForPendingFinalizers();
            // StopReady means a run is under way, so the click becomes a stop request; any other
            // state is treated as a start.
            if (eARCTxModule.GetStartButtonStatus() == eARCTxModule.StartButtonStatus.StopReady)
            {
                // Stopping is left to the module, and the thread field is not touched here. The
                // next start decides by the thread's state whether a new thread is needed.
                eARCTxModule.StopCurrentRunning();
            }
            else
            {
                // When this check returns true, no thread is started.
                if (eARCTxModule.CheckExistDirectory())
                {
                    return;
                }

                // A new thread is created only when none exists or the last one has stopped or
                // been aborted. This keeps two runs from overlapping.
                if (thrd == null || (thrd.ThreadState & (System.Threading.ThreadState.Stopped | System.Threading.ThreadState.Aborted)) != 0)
                {
                    // ThreadFunc takes no arguments; the only arguments the run receives are the
                    // constants written inside it.
                    thrd = new Thread(ThreadFunc);
                    // As a background thread, it does not keep the process alive after the window
                    // closes.
                    thrd.IsBackground = true;
                    // Start returns at once, so the click handler does not wait for the run to
                    // finish.
                    thrd.Start();
                }
                else if (thrd.ThreadState == System.Threading.ThreadState.Background)
                {
                    // A thread in the Background state is still running its test, so the operator
                    // is told instead of a second run starting.
                    Xceed.Wpf.Toolkit.MessageBox.Show((Window)null, "BackThread is still running, pleas abort it first!!", "Warning");
                }
            }
        }

        /// <summary>
        /// Hands the start button object to the module; this view keeps no reference to it.
        /// </summary>
        public static void SetStartButtonHandler(Object StartButton)
        {
            eARCTxModule.SetStartButtonHandler(StartButton);
        }

        /// <summary>
        /// The module receives handlers only when both windows are given. Passing a single window
        /// does nothing.
        /// </summary>
        private static void SetLogHandler(Object LogWin, Object LogExWin = null)
        {
            if (LogWin != null && LogExWin != null)
            {
                eARCTxModule.SetLogHandler(LogWin, LogExWin);
            }
        }

        /// <summary>
        /// The body of the test thread; the whole run happens inside this call.
        /// </summary>
        public static void ThreadFunc()
        {
            // The call blocks this background thread until the run returns. The thread then ends
            // in the Stopped state, which lets the next start create a fresh thread.
            eARCTxModule.run_tx("source", 1, 0);
        }

        /// <summary>
        /// Restores the defaults in the store, then rebinds so the core and the display pick them
        /// up.
        /// </summary>
        private void RevertEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // In this view the grid's selected object is a Settings instance, set by the
            // constructor and by each rebind.
            var settings = _propertyGrid.SelectedObject as Settings;

            // Reverting acts on the store itself, so the defaults replace whatever the operator
            // had loaded or typed.
            Database.Configure_Settings dbs = settings.Get_ConfSettings();
            if (dbs != null)
            {
                dbs.RevertToDef();
                // Clearing and then reassigning the selected object makes the grid read every
                // getter again. That pushes the reverted defaults into the test core and into the
                // displayed values.
                _propertyGrid.SelectedObject = null;
                _propertyGrid.SelectedObject = settings;
            }
        }

        private void SetLogPath_Click(object sender, RoutedEventArgs e)
        {
            // The folder dialog comes from Windows Forms and is shown inside this WPF view without
            // an owner window.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog
                = new System.Windows.Forms.FolderBrowserDialog();

            // The settings object is taken from the grid so that the same instance is rebound
            // afterwards.
            var settings = _propertyGrid.SelectedObject as Settings;
            // Reading LogPath here also applies the registry value to the core, so the dialog
            // opens at the folder the core uses.
            folderBrowserDialog.SelectedPath = settings.LogPath;
            folderBrowserDialog.Description = "Please select (or create) a folder to save log files";

            // Any result other than Cancel is accepted as a choice.
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
                // The setter ignores folders that do not exist, so a choice that fails that check
                // leaves the path unchanged.
                settings.LogPath = folderBrowserDialog.SelectedPath;
                // Rebinding makes the grid read LogPath again. The grid then shows the path the
                // core actually uses, which stays unchanged if the chosen folder was rejected.
                _propertyGrid.SelectedObject = null;
                _propertyGrid.SelectedObject = settings;
            }

        }

        /// <summary>
        /// Writes the current declaration to a spreadsheet file the operator chooses, then rebinds
        /// and refreshes the module's summary.
        /// </summary>
        private void StoreCdf_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            // Set filter for file extension
            saveFileDialog.Filter = "License File(*.xls)|*.xls";

            // Only OK writes a file; closing the dialog any other way writes nothing.
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = saveFileDialog.FileName;

                // The same settings instance is used for the save and for the rebind, so the grid
                // keeps showing this object.
                var settings = _propertyGrid.SelectedObject as Settings;

                Database.Configure_Settings dbs = settings.Get_ConfSettings();
                if (dbs != null)
                {
                    // Save errors are shown to the operator, and the grid keeps its current
                    // values.
                    try
                    {
                        // The store is both the object doing the save and the data passed in to be
                        // saved.
                        dbs.SaveCDFValues(fileName, dbs, 1);
                        // Rebinding makes the grid re-read all getters, so the core receives the
                        // values that were just stored.
                        _propertyGrid.SelectedObject = null;
                        _propertyGrid.SelectedObject = settings;

                        // The summary is refreshed after saving, so the displayed info matches the
                        // stored values.
                        eARCTxModule.SettingInfo(dbs.GetSettingsInfo(1));
                    }
                    catch (Exception ex)
                    {
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Loads a declaration from a chosen spreadsheet file into the store, then rebinds so the
        /// core and the module follow.
        /// </summary>
        private void LoadCdf_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // Uses the same filter as the save dialog, so by default only files with that
            // extension are listed.
            openFileDialog.Filter = "License File(*.xls)|*.xls";

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                String fileName = openFileDialog.FileName;

                // A name typed into the dialog for a file that does not exist is dropped without
                // any message.
                if (System.IO.File.Exists(fileName))
                {
                    var settings = _propertyGrid.SelectedObject as Settings;
                    Database.Configure_Settings dbs = settings.Get_ConfSettings();
                    if (dbs != null)
                    {
                        try
                        {
                            // If loading throws, control moves to the catch below before any
                            // rebind, so the grid keeps showing the previous values.
                            dbs.UpdateCDFValues(fileName);
                            // Rebinding after the load makes every getter copy the loaded values
                            // into the test core. Without it, the core would keep running with the
                            // previous declaration.
                            _propertyGrid.SelectedObject = null;
                            _propertyGrid.SelectedObject = settings;

                            // The summary is refreshed after loading, so the displayed info
                            // matches the loaded declaration.
                            eARCTxModule.SettingInfo(dbs.GetSettingsInfo(1));
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the core's current log folder in the file explorer. Nothing happens when the
        /// module has no core.
        /// </summary>
        private void OpenLog_Click(object sender, RoutedEventArgs e)
        {
            // The core is fetched from the module when the button is clicked, not taken from the
            // settings object, so the button uses whatever core the module holds now.
            eARCTE_core TE_Core = eARCTxModule.Get_TECore();
            if (TE_Core != null)
            {
                // Explorer starts as a separate process, and the click does not wait for it.
                Process.Start("explorer.exe", TE_Core.GetLogPath());
            }
        }

    }

}
