/*
 * Defines the catalogue of eARC transmitter test cases and runs the selected ones against a shared
 * test-equipment core, logging to WPF controls and writing an HTML report. The static item table
 * mixes three group headers with the real cases, and the module constructor binds each real case,
 * by its ItemName, to the transmitter function it calls. run_tx walks the table in order and
 * repeats each selected case. It pushes each outcome to the navigation view, a DataTable and the
 * report, then saves the report under a folder named from the company and model. All state is
 * static and shared by every caller. run_tx needs the module constructed and Log_Win set to a
 * RichTextBox first, and a stop request only raises a flag that run_tx checks between iterations
 * and items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Threading;
using Microsoft.Win32;
using System.Data;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Regions;
using Infrastructure;
using Infrastructure.Events;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using HTMLReportEngine14;
using Modules.eARCTx.Views;
using eARCBasic;
using TestItems = Modules.eARCRx.TestItems;
using System.Windows.Documents;
using Infrastructure.Extensions;

namespace Modules.eARCTx
{
    /// <summary>
    /// Prism module whose instance part only registers views and fills ItemFunc. The rest is a
    /// static toolkit driven by the view code through setters and run_tx.
    /// </summary>
    public class eARCTxModule : ModuleBase
    {
        /// <summary>
        /// Holds 36 entries in display order. Indexes 0, 10 and 27 are group headers with empty
        /// ItemDesc and IsOutVideo "O", and they never get an ItemFunc entry, so run_tx skips them.
        /// Indexes 1–9, 11–26 and 28–35 are cases with IsOutVideo "X". The array index doubles as
        /// the item number passed to NavigationView.SetResult and stored in g_FocusItem, so
        /// reordering entries changes both, and the constructor bindings too.
        /// </summary>
        public static TestItems[] InitTestItems = new TestItems[]
        {
            new TestItems
            {
                IsSelected = false,
                ID = 257,
                ItemName = "Common-Mode Protocol Tests",
                ItemDesc = "",
                IsOutVideo = "O",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 513,
                ItemName = "HFR5-1-20",
                ItemDesc = "eARC TX behavior during eARC Discovery",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 514,
                ItemName = "HFR5-1-21",
                ItemDesc = "eARC TX behavior after eARC established",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 515,
                ItemName = "HFR5-1-22",
                ItemDesc = "eARC TX gets <NACK> indicating eARC RX Busy",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 516,
                ItemName = "HFR5-1-23",
                ItemDesc = "eARC TX gets Common Mode Slow Response",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 517,
                ItemName = "HFR5-1-50",
                ItemDesc = "eARC TX Responds <RETRY> to Read Data Packet With Uncorrectable ECC Error",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 518,
                ItemName = "HFR5-1-55",
                ItemDesc = "eARC TX gets Heartbeat Failure during Discovery ",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 519,
                ItemName = "HFR5-1-24",
                ItemDesc = "eARC TX gets Timeout during Heartbeat",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 520,
                ItemName = "HFR5-1-25",
                ItemDesc = "eARC TX gets Heartbeat Disconnect",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 521,
                ItemName = "HFR5-1-26",
                ItemDesc = "eARC TX gets HDMI +5V Power LOW",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 258,
                ItemName = "Audio Tests",
                ItemDesc = "",
                IsOutVideo = "O",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 522,
                ItemName = "HFR5-1-28",
                ItemDesc = "eARC TX 2-channel LPCM Audio Packet Structure",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 523,
                ItemName = "HFR5-1-29",
                ItemDesc = "eARC TX Multi-Channel 2-channel layout LPCM Audio Packet Structure",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 524,
                ItemName = "HFR5-1-56",
                ItemDesc = "eARC TX Multi-Channel 8-channel layout LPCM Audio Packet Structure",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 525,
                ItemName = "HFR5-1-58",
                ItemDesc = "eARC TX Multi-Channel 16-channel layout LPCM Audio Packet",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 526,
                ItemName = "HFR5-1-59",
                ItemDesc = "eARC TX Multi-Channel 32-channel layout LPCM Audio Packet",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 527,
                ItemName = "HFR5-1-27",
                ItemDesc = "eARC TX Compressed Layout A Audio Packet Structure",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 528,
                ItemName = "HFR5-1-40",
                ItemDesc = "eARC TX Compressed Layout B Audio Packet Structure",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
             new TestItems
            {
                IsSelected = false,
                ID = 529,
                ItemName = "HFR5-1-30",
                ItemDesc = "eARC TX behavior on Format Change",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 530,
                ItemName = "HFR5-1-32",
                ItemDesc = "eARC TX 2-channel Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 531,
                ItemName = "HFR5-1-33",
                ItemDesc = "eARC TX Multi-channel 2-channel layout LPCM Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 532,
                ItemName = "HFR5-1-57",
                ItemDesc = "eARC TX Multi-channel 8-channel layout LPCM Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 533,
                ItemName = "HFR5-1-60",
                ItemDesc = "eARC TX Multi-channel 16-channel layout LPCM Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 534,
                ItemName = "HFR5-1-61",
                ItemDesc = "eARC TX Multi-channel 32-channel layout LPCM Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
             new TestItems
            {
                IsSelected = false,
                ID = 535,
                ItemName = "HFR5-1-34",
                ItemDesc = "eARC TX Channel Allocation Field",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
             new TestItems
            {
                IsSelected = false,
                ID = 536,
                ItemName = "HFR5-1-31",
                ItemDesc = "eARC TX Compressed Layout A Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
             new TestItems
            {
                IsSelected = false,
                ID = 537,
                ItemName = "HFR5-1-41",
                ItemDesc = "eARC TX Compressed Layout B Audio Rates",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
             new TestItems
            {
                IsSelected = false,
                ID = 259,
                ItemName = "Capability and Others",
                ItemDesc = "",
                IsOutVideo = "O",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 538,
                ItemName = "HFR5-1-35",
                ItemDesc = "eARC TX Reads Capability Data Structure and ERX_LATENCY at startup",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 539,
                ItemName = "HFR5-1-36",
                ItemDesc = "eARC TX Re-reads Capability Data Structure when CAP_CHNG->1",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 540,
                ItemName = "HFR5-1-37",
                ItemDesc = "eARC TX Re-reads ERX_LATENCY when STAT_CHNG->1",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 541,
                ItemName = "HFR5-1-38",
                ItemDesc = "eARC TX set HPD LOW when leaving Standby Test",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 542,
                ItemName = "HFR5-1-39",
                ItemDesc = "eARC TX EDID Update and HDMI_HPD Test",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 543,
                ItemName = "HFR5-1-51",
                ItemDesc = "eARC TX EDID Update and HPD on CDS Change Test",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 544,
                ItemName = "HFR5-1-62",
                ItemDesc = "eARC TX Sends Audio from all Sources over eARC",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            },
            new TestItems
            {
                IsSelected = false,
                ID = 545,
                ItemName = "HFR5-1-52",
                ItemDesc = "eARC TX eARC Discovery Fails, Try ARC Fallback",
                IsOutVideo = "X",
                TestResult = "Incomplete"
            }
        };

        /// <summary>
        /// Maps an ItemName to the ordered list of functions run for that case. Only names present
        /// here are runnable, and keys are names, so two bound items must not share a name.
        /// </summary>
        public static Dictionary<string, eARCBasic.ItemsFunc[]> ItemFunc = new Dictionary<string, eARCBasic.ItemsFunc[]>();
        /// <summary>
        /// Single test-equipment core shared by every method here. run_tx recreates it only if it
        /// has been set to null.
        /// </summary>
        public static eARCTE_core TE_core = new eARCTE_core();
        /// <summary>
        /// Set true by run_tx after a successful core init. run_tx clears it again at the start of
        /// each run before checking it.
        /// </summary>
        public static bool g_TEInitialized = false;
        /// <summary>
        /// Main log box. run_tx casts it to RichTextBox and uses its Dispatcher, so it must be set
        /// through SetLogHandler before a run. Log_WinEx is only passed through to eARCTE_init.
        /// </summary>
        public static object Log_Win = null;
        public static object Log_WinEx = null;

        /// <summary>
        /// Iterations per selected case. Zero means the per-case loop body never runs, and the item
        /// keeps the "Incomplete" result that was reset at the start of the run.
        /// </summary>
        private static uint g_Repeat_Times = 1;
        /// <summary>
        /// Stored by Set_TimerCount; nothing in this class reads it.
        /// </summary>
        private static int g_TimerCount = 60;

        /// <summary>
        /// Settings text printed at the head of every iteration's log. It is spliced into a format
        /// string, so any brace in it is read as a format item.
        /// </summary>
        private static string g_SettingInfo = null;
        /// <summary>
        /// Report, DataSet and DataTable are built once on the first run_tx and reused. Later runs
        /// clear the table rows and keep the same report object.
        /// </summary>
        private static HTMLReportEngine14.Report report = null;
        private static DataSet dataSet = null;
        private static DataTable dataTable = null;
        /// <summary>
        /// Only changes the report title in run_tx; the report is saved either way.
        /// </summary>
        private static bool g_IsGenerateReport = true;

        private static TextBlock g_StatusTextBlock = null;

        /// <summary>
        /// Index into InitTestItems for the item shown by SetControlHandler; -1 means no item. A
        /// value of 36 or more would index past the array.
        /// </summary>
        private static int g_FocusItem = -1;

        /// <summary>
        /// Three reusable banner paragraphs. Index 0 (light gray) is placed at the top of the log
        /// when a run starts. Indexes 1 (sky blue) and 2 (sea green) alternate per iteration so
        /// adjacent runs are told apart.
        /// </summary>
        public static Paragraph[] newExternalParagraph = new Paragraph[3] { new Paragraph(new Run("")), new Paragraph(new Run("")), new Paragraph(new Run("")) };
        /// <summary>
        /// Last OTP value parsed from an ItemsFunc entry, carried over between runs. run_tx seeds
        /// its local copy from it and writes the final value back.
        /// </summary>
        public static uint g_otp = 0;
        /// <summary>
        /// Must be a Button whenever it is non-null, since every use casts it with "as" and
        /// dereferences the result.
        /// </summary>
        public static object g_startbutton = null;
        public static object g_rtfItem = null;
        /// <summary>
        /// Stop flag raised by StopCurrentRunning. run_tx clears it at start and polls it after
        /// each iteration and after each item, so a test function already running always finishes
        /// first.
        /// </summary>
        private static bool _callStopping = false;

        /// <summary>
        /// Video outcome codes. The shown code stores the chosen value through SetVideoStatus as a
        /// plain int and does not read it back.
        /// </summary>
        private enum _OutVideoTypeEnum
        {
            E_GoodVideoWithHDCP = 0,
            E_VideoSnow = 1,
            E_NoVideo = 2,
            E_PartVideoMute = 3
        };
        /// <summary>
        /// Defaults to E_NoVideo (2).
        /// </summary>
        private static int g_OutVideoType = (int)_OutVideoTypeEnum.E_NoVideo;
        /// <summary>
        /// Static, so the "connect your DUT" picture is asked for only until the operator confirms
        /// it once in the process. A refusal leaves it false, and the next run asks again.
        /// </summary>
        private static bool picShowDone = false;
        /// <summary>
        /// Fills the static ItemFunc on every construction. Assigning through the indexer
        /// overwrites existing keys, so building the module twice does not throw on duplicate
        /// names.
        /// </summary>
        public eARCTxModule(IUnityContainer container, IRegionManager regionManager)
            : base(container, regionManager)
        {
            // Starts at 0, the "Common-Mode Protocol Tests" header. The bare itemIdx++ at each
            // group skips that header. Each following line binds the next case in array order, so
            // the TxFunc_Indx on a line must match the ItemName at that position.
            int itemIdx = 0;

            // Only the paragraph colours are set here; their Run text stays empty and run_tx
            // appends a line break after placing one.
            newExternalParagraph[0].Foreground = Brushes.Black;
            newExternalParagraph[0].Background = Brushes.LightGray;
            newExternalParagraph[1].Foreground = Brushes.Black;
            newExternalParagraph[1].Background = Brushes.LightSkyBlue;
            newExternalParagraph[2].Foreground = Brushes.Black;
            newExternalParagraph[2].Background = Brushes.LightSeaGreen;

            // Advances past index 0. The nine bindings that follow cover indexes 1–9 (IDs
            // 513–521), leaving itemIdx at 10, the "Audio Tests" header.
            itemIdx++;
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_20, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_21, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_22, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_23, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_50, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_55, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_24, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_25, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_26, OTP = "0" } };

            // Skips index 10. The sixteen bindings below cover indexes 11–26 (IDs 522–537), ending
            // at 27.
            itemIdx++;
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_28, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_29, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_56, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_58, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_59, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_27, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_40, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_30, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_32, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_33, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_57, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_60, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_61, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_34, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_31, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_41, OTP = "0" } };


            // Skips the "Capability and Others" header at index 27.
            itemIdx++;
            // The last eight bindings cover indexes 28–35, leaving itemIdx at 36, the array
            // length. One more binding line would throw IndexOutOfRangeException.
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_35, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_36, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_37, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_38, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_39, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_51, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_62, OTP = "0" } };
            ItemFunc[InitTestItems[itemIdx++].ItemName] = new ItemsFunc[] { new ItemsFunc { Dir = "tx", Func_Indx = TxFunc_Indx.tx_HF_5_1_52, OTP = "0" } };

        }




        /// <summary>
        /// Places the navigation view in the shell's navigation region when Prism initialises the
        /// module.
        /// </summary>
        protected override void InitializeModule()
        {
            RegionManagerExtensions.RegisterViewWithRegion(RegionManager, RegionNames.NavigationRegion, typeof(NavigationView));
        }

        /// <summary>
        /// Registers HomeView so it can be navigated to by type.
        /// </summary>
        protected override void RegisterViewsAndTypes()
        {
            Container.RegisterNavigationType(typeof(HomeView));
        }

        /// <summary>
        /// Returns the live array, not a copy, so callers that set IsSelected on its entries are
        /// choosing which cases run_tx will run.
        /// </summary>
        public static TestItems[] GetTestItems()
        {
            return InitTestItems;
        }

        /// <summary>
        /// The count is read fresh at each item's repeat loop, so a change made during a run
        /// affects the items that have not started yet.
        /// </summary>
        public static void Set_Repeat_Times(uint rep_times)
        {
            g_Repeat_Times = rep_times;
        }

        public static void Set_TimerCount(int timercnt)
        {
            g_TimerCount = timercnt;
        }

        public static void SettingInfo(string settinginfo)
        {
            g_SettingInfo = settinginfo;
        }

        /// <summary>
        /// True gives the title "eARC Tx Report" and false adds "(Debug Mode)". Nothing else in
        /// run_tx depends on it.
        /// </summary>
        public static void SetIsGenerateReport(bool IsGenerateReport)
        {
            g_IsGenerateReport = IsGenerateReport;
        }

        public static void SetTEInitialized(bool bTEInitialized)
        {
            g_TEInitialized = bTEInitialized;
        }

        public static void SetStatusTextBlock(TextBlock txtblk)
        {
            g_StatusTextBlock = txtblk;
        }

        /// <summary>
        /// No-op until SetStatusTextBlock has supplied a block.
        /// </summary>
        public static void SetStatusText(string txt)
        {
            if (g_StatusTextBlock != null)
            {
                // Off the UI thread the text is set through a synchronous Dispatcher.Invoke, so
                // the caller waits until the UI thread has applied it.
                if (Thread.CurrentThread != g_StatusTextBlock.Dispatcher.Thread)
                {
                    g_StatusTextBlock.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                    {
                        g_StatusTextBlock.Text = txt;
                    }));
                }
                else
                    g_StatusTextBlock.Text = txt;
            }

        }
        /// <summary>
        /// Only affects the heading SetControlHandler writes, and is read only when
        /// SetControlHandler is next called.
        /// </summary>
        public static void SetFocusItem(int itemum)
        {
            g_FocusItem = itemum;
        }

        public static eARCTE_core Get_TECore()
        {
            return TE_core;
        }

        /// <summary>
        /// run_tx requires LogHandler to be a RichTextBox; both objects are forwarded to
        /// eARCTE_init on each run.
        /// </summary>
        public static void SetLogHandler(object LogHandler, object LogExHandler)
        {
            Log_Win = LogHandler;
            Log_WinEx = LogExHandler;
        }

        public static void SetStartButtonHandler(object StartButton)
        {
            g_startbutton = StartButton;
        }

        /// <summary>
        /// Touches the Button directly, so it must run on the button's UI thread;
        /// SetStartButtonStatus takes care of that. The three Content strings here are the exact
        /// values GetStartButtonStatus compares against, so a change to one must be made in both
        /// places.
        /// </summary>
        public static void UpdateStartButtonStatus(StartButtonStatus statusId)
        {
            switch (statusId)
            {
                case StartButtonStatus.StartReady:
                    (g_startbutton as Button).IsEnabled = true;
                    (g_startbutton as Button).Content = "Start Test";
                    (g_startbutton as Button).Background = Brushes.SkyBlue;
                    (g_startbutton as Button).Foreground = Brushes.DarkSlateGray;
                    break;
                case StartButtonStatus.StopReady:
                    (g_startbutton as Button).IsEnabled = true;
                    (g_startbutton as Button).Content = "Stop Test";
                    (g_startbutton as Button).Background = Brushes.IndianRed;
                    (g_startbutton as Button).Foreground = Brushes.White;
                    break;
                // Disables the button and leaves its background as it was, normally the red set by
                // StopReady.
                case StartButtonStatus.Stopping:
                    (g_startbutton as Button).IsEnabled = false;
                    (g_startbutton as Button).Content = "Stopping ...";
                    (g_startbutton as Button).Foreground = Brushes.RoyalBlue;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Derives the state from the button caption rather than a stored field. A caption other
        /// than the three known strings, or no button at all, yields Unknown.
        /// </summary>
        public static StartButtonStatus GetStartButtonStatus()
        {
            if (g_startbutton == null)
                return StartButtonStatus.Unknown;

            // Reads Content without going through the dispatcher, so this has to be called on the
            // button's thread.
            if ((g_startbutton as Button).Content.Equals("Start Test"))
            {
                return StartButtonStatus.StartReady;
            }
            else if ((g_startbutton as Button).Content.Equals("Stop Test"))
            {
                return StartButtonStatus.StopReady;
            }
            else if ((g_startbutton as Button).Content.Equals("Stopping ..."))
            {
                return StartButtonStatus.Stopping;
            }
            else
                return StartButtonStatus.Unknown;
        }

        /// <summary>
        /// The button goes to Stopping first so the operator cannot press it again. run_tx resets
        /// the flag at its start, so a request made before run_tx reaches that point is discarded.
        /// </summary>
        public static void StopCurrentRunning()
        {
            SetStartButtonStatus(StartButtonStatus.Stopping);
            _callStopping = true;
        }
        /// <summary>
        /// Does nothing while no start button is registered.
        /// </summary>
        public static void SetStartButtonStatus(StartButtonStatus statusId)
        {

            if (g_startbutton == null)
                return;
            // Marshals to the button's thread synchronously, as SetStatusText does, so callers on
            // a worker thread block until the change is applied.
            if (Thread.CurrentThread != (g_startbutton as Button).Dispatcher.Thread)
            {
                (g_startbutton as Button).Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                {
                    UpdateStartButtonStatus(statusId);
                }));

            }
            else
            {
                UpdateStartButtonStatus(statusId);
            }
        }

        /// <summary>
        /// Writes a heading into the given rich text box right away, so g_FocusItem should be set
        /// before this call. It must be a RichTextBox and, unlike the other setters, is written
        /// without dispatcher marshalling.
        /// </summary>
        public static void SetControlHandler(object rtfItem)
        {
            g_rtfItem = rtfItem;

            // For example, g_FocusItem 1 writes "Item <HFR5-1-20>: eARC TX behavior during eARC
            // Discovery" and a line break. With -1 it writes the generic title with no line break.
            if (g_FocusItem >= 0)
                (g_rtfItem as RichTextBox).AppendText(string.Format("Item <{0}>: {1}\r\n", InitTestItems[g_FocusItem].ItemName, InitTestItems[g_FocusItem].ItemDesc));
            else
                (g_rtfItem as RichTextBox).AppendText("eARC Transmitter Test");
        }

        public static object GetControlHandler()
        {
            return g_rtfItem;
        }



        /// <summary>
        /// Expects one of the _OutVideoTypeEnum values as an int; no range check is made.
        /// </summary>
        public static void SetVideoStatus(int VideoType)
        {
            g_OutVideoType = VideoType;
        }

        /// <summary>
        /// Returns true only when a log or report folder for the current company and model exists
        /// and the operator answers No to overwriting it. It returns false when neither folder
        /// exists, when TE_core is null, or when the operator answers Yes.
        /// </summary>
        public static bool CheckExistDirectory()
        {
            String reportname = "";
            String fullreportname = "";
            String logpath = "";
            String fulllogpath = "";
            Boolean logexist = false;
            Boolean reportexist = false;
            Boolean needupdate = false;

            if (TE_core != null)
            {
                // Builds the same sanitised name as run_tx, replacing characters Windows forbids
                // in file names with "_". For example, company "A/B" and model "C:1" give
                // "A_B_C_1", hence folders "Log_A_B_C_1" and "Report_A_B_C_1" under GetLogPath().
                string normalize_name = TE_core.GetCompanyName() + "_" + TE_core.GetProductModelNumber();
                normalize_name = normalize_name.Replace("?", "_");
                normalize_name = normalize_name.Replace("/", "_");
                normalize_name = normalize_name.Replace("\\", "_");
                normalize_name = normalize_name.Replace("|", "_");
                normalize_name = normalize_name.Replace("*", "_");
                normalize_name = normalize_name.Replace("<", "_");
                normalize_name = normalize_name.Replace(">", "_");
                normalize_name = normalize_name.Replace(":", "_");
                normalize_name = normalize_name.Replace("\"", "_");

                reportname = "Report_" + normalize_name;
                logpath = "Log_" + normalize_name;
                fulllogpath = TE_core.GetLogPath() + "\\" + logpath;
                logexist = Directory.Exists(fulllogpath);
                fullreportname = TE_core.GetLogPath() + "\\" + reportname;
                reportexist = Directory.Exists(fullreportname);
            }

            // When both folders exist, the prompt names only the log folder.
            if ((logexist == false) && (reportexist == false))
            {
                needupdate = false;
            }
            else
            {
                if (Xceed.Wpf.Toolkit.MessageBox.Show(string.Format("Overwrite the existing directory({0})?", (logexist == true) ? fulllogpath : fullreportname), "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    needupdate = false;
                }
                else
                {
                    needupdate = true;
                }
            }

            return needupdate;
        }

        /// <summary>
        /// Runs every selected item in table order and always returns 0 once the loop is reached;
        /// pass or fail is reported through NavigationView, the item's TestResult and the HTML
        /// report. It returns 1 or the init code early if the core cannot be brought up or dut is
        /// neither "source" nor "repeater". Those early returns skip the button reset, core release
        /// and report save at the end.
        /// </summary>
        public static uint run_tx(string dut, UInt32 iter = 1, UInt32 special_mode = 0)
        {
            Field field = null;
            DataRow dataRow = null;

            // Created once; the table and report fields are also built only on the first call, so
            // later runs reuse the same objects.
            if (dataSet == null)
            {
                dataSet = new DataSet();
            }

            if (dataTable == null)
            {
                // Each row is one item with its final result. TestNum is always 1 and is the value
                // field the report chart is told to use, with Result as the field it changes on.
                dataTable = new DataTable("HDCP2xTestTbl");
                dataTable.Columns.Add(new DataColumn("ID", System.Type.GetType("System.Int32")));
                dataTable.Columns.Add(new DataColumn("Item", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new DataColumn("Description", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new DataColumn("Result", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new DataColumn("TestNum", System.Type.GetType("System.Int32")));
                dataSet.Tables.Add(dataTable);
            }
            else
            {
                // Clears rows left over from the previous run before any new rows are added.
                dataTable.Rows.Clear();
            }

            if (report == null)
            {
                report = new HTMLReportEngine14.Report();

                field = new Field("Item", "Item");
                report.ReportFields.Add(field);

                field = new Field("Description", "Description");
                report.ReportFields.Add(field);

                field = new Field("Result", "Result");
                report.ReportFields.Add(field);
            }

            // The title is set on every call because the report object outlives runs.
            if (g_IsGenerateReport == true)
            {
                report.ReportTitle = "eARC Tx Report";
            }
            else
            {
                report.ReportTitle = "eARC Tx Report (Debug Mode)";
            }

            report.ReportFont = "Arial";
            report.IncludeChart = true;
            report.ChartTitle = "Test Result Statistic";
            report.ChartChangeOnField = "Result";
            report.ChartValueField = "TestNum";
            report.ChartLabelHeader = "Status";
            report.ReportSource = dataSet;

            // Throws InvalidCastException if Log_Win is not a RichTextBox, and fails with a null
            // reference if it was never set.
            RichTextBox item_RichTextBoxHandler = (RichTextBox)Log_Win;
            // The log is cleared and given the gray banner only when run_tx is called off the UI
            // thread. Called on the UI thread, this block and the per-iteration banners below are
            // skipped.
            if (Thread.CurrentThread != item_RichTextBoxHandler.Dispatcher.Thread)
            {
                item_RichTextBoxHandler.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                {
                    item_RichTextBoxHandler.Document.Blocks.Clear();
                    item_RichTextBoxHandler.Document.Blocks.Add(newExternalParagraph[0]);
                    item_RichTextBoxHandler.AppendText("\r\n");
                }));
            }

            if (TE_core == null)
            {
                TE_core = new eARCTE_core();
            }

            String reportname = "";
            String logpath = "";
            // Same sanitising as CheckExistDirectory, so both look at the same folders. logpath is
            // handed to the core for logs, and reportname becomes the folder that receives
            // eARC_Report.html.
            string normalize_name = TE_core.GetCompanyName() + "_" + TE_core.GetProductModelNumber();
            normalize_name = normalize_name.Replace("?", "_");
            normalize_name = normalize_name.Replace("/", "_");
            normalize_name = normalize_name.Replace("\\", "_");
            normalize_name = normalize_name.Replace("|", "_");
            normalize_name = normalize_name.Replace("*", "_");
            normalize_name = normalize_name.Replace("<", "_");
            normalize_name = normalize_name.Replace(">", "_");
            normalize_name = normalize_name.Replace(":", "_");
            normalize_name = normalize_name.Replace("\"", "_");

            reportname = "Report_" + normalize_name;
            logpath = "Log_" + normalize_name;

            uint _ret = 0;
            // Cleared just before the check, so the core is fully re-initialised on every run.
            g_TEInitialized = false;
            if (g_TEInitialized == false)
            {
                // Opens the core in "sink" role with the run's log folder and an init log file.
                // Any non-zero status aborts the run with 1 before the button or item states are
                // touched.
                if (TE_core.eARCTE_init("sink", Log_Win, null, logpath, "TransmitterInitLog.txt", Log_WinEx) != 0)
                {
                    return 1;
                }

                TE_core.TE_configure(1);
                // A non-zero init status is returned unchanged to the caller.
                _ret = TE_core.init("");

                if (_ret != 0)
                {
                    return _ret;
                }

                g_TEInitialized = true;
            }
            else
            {
                if (TE_core.eARCTE_init("sink", Log_Win, null, logpath, "TransmitterInitLog.txt", Log_WinEx) !=0 )
                {
                    return 1;
                }

                TE_core.print_log("TE has been initialized!!\r\n");
            }

            uint _otp = g_otp;

            // Validated only after the core is initialised. The value is not used beyond this
            // check in the shown loop.
            if ((dut != "source") && (dut != "repeater"))
            {
                TE_core.print_log(string.Format("You have to choose between \"source\" or \"repeater\"\r\n"));
                return 1;
            }

            // Only selected items are reset. Unselected items keep whatever TestResult they held
            // from an earlier run, and that value is what their table rows show below.
            for (int itemIdx = 0; itemIdx < InitTestItems.Length; itemIdx++)
            {
                if (InitTestItems[itemIdx].IsSelected == true)
                {
                    // Update rsult icon
                    NavigationView.SetResult(itemIdx, eARCBasic.Test_Cases.TestResult.NULL);
                    InitTestItems[itemIdx].TestResult = "Incomplete";
                }
            }

            // Cleared here so that a stop left over from the previous run does not end this one at
            // once.
            _callStopping = false;

            SetStartButtonStatus(StartButtonStatus.StopReady);

            bool IsNeedConnecetDut;
            IsNeedConnecetDut = false;
            // Finds whether any selected item is runnable; selecting only a header does not count.
            for (int itemIdx = 0; itemIdx < InitTestItems.Length; itemIdx++)
            {
                if (ItemFunc.ContainsKey(InitTestItems[itemIdx].ItemName) == true)
                {
                    if (InitTestItems[itemIdx].IsSelected == true)
                    {
                        IsNeedConnecetDut = true;
                        break;
                    }
                }
            }

            bool IsDutConnected = true;
            // Declining the prompt leaves IsDutConnected false. The main loop then runs no item,
            // but the core is still released, an empty report is saved, and 0 is returned.
            if (picShowDone == false)
            {
                if (IsNeedConnecetDut)
                {
                    if (TE_core.AskOperateAsPicture("Please connect your Tx DUT as shown above", 1) != true)
                        IsDutConnected = false;
                    else
                        picShowDone = true;
                }
            }
            int runCount;

            runCount = 0;
            HTMLReportEngine14._Test_Result result = HTMLReportEngine14._Test_Result.Incomplete;
            // runCount carries across items, so the banner colour keeps alternating through the
            // whole run instead of restarting for each item.
            for (int itemIdx = 0; IsDutConnected && itemIdx < InitTestItems.Length; itemIdx++)
            {
                // Group headers are skipped without a table row, but still honour a pending stop.
                if (ItemFunc.ContainsKey(InitTestItems[itemIdx].ItemName)==false)
                {
                    if (_callStopping)
                        break;
                    continue;
                }

                if (InitTestItems[itemIdx].IsSelected == true)
                {
                    // Registers the item in the report before its trials are added; the trials and
                    // total below refer to it by the same ID.
                    report.AddTestItem(InitTestItems[itemIdx].ID, InitTestItems[itemIdx].ItemName, InitTestItems[itemIdx].ItemDesc, 20);
                }
                else
                {
                    // Unselected runnable items still get a row so the report lists every case,
                    // with their carried-over result.
                    dataRow = dataTable.NewRow();
                    dataRow["ID"] = InitTestItems[itemIdx].ID;
                    dataRow["Item"] = InitTestItems[itemIdx].ItemName;
                    dataRow["Description"] = InitTestItems[itemIdx].ItemDesc;
                    dataRow["Result"] = InitTestItems[itemIdx].TestResult;
                    dataRow["TestNum"] = 1;
                    dataTable.Rows.Add(dataRow);

                    if (_callStopping)
                        break;
                    continue;
                }

                SetStatusText(InitTestItems[itemIdx].ItemName + " test is running");
                _ret = 0;
                // As with the opening banner, the log is cleared only when running off the UI
                // thread.
                if (Thread.CurrentThread != item_RichTextBoxHandler.Dispatcher.Thread)
                {
                    item_RichTextBoxHandler.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                    {
                        item_RichTextBoxHandler.Document.Blocks.Clear();
                    }));
                }



                // Each pass is one iteration with its own log file and report trial. A stop
                // request ends the loop after the pass that is running.
                for (int itr_idx = 0; itr_idx < g_Repeat_Times; itr_idx++)
                {
                    // First iteration gives runCount 1, which is odd, so the sea-green banner [2]
                    // is shown. The second gives 2 and sky blue [1], and a following item's first
                    // iteration gives 3 and sea green again.
                    runCount++;
                    if (Thread.CurrentThread != item_RichTextBoxHandler.Dispatcher.Thread)
                    {
                        item_RichTextBoxHandler.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                        {
                            item_RichTextBoxHandler.Document.Blocks.Clear();
                            // Forces a full collection and waits for finalizers on the UI thread
                            // on every iteration, so each repeat carries that pause.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            if (runCount % 2 == 0)
                            {
                                item_RichTextBoxHandler.Document.Blocks.Add(newExternalParagraph[1]);
                            }
                            else
                            {
                                item_RichTextBoxHandler.Document.Blocks.Add(newExternalParagraph[2]);
                            }
                            item_RichTextBoxHandler.AppendText("\r\n");
                        }));
                    }

                    result = HTMLReportEngine14._Test_Result.Incomplete;
                    // One log file per iteration, named from the item and a 1-based count, for
                    // example "HFR5-1-20_1.txt" then "HFR5-1-20_2.txt". AddTestTrial below links
                    // to whichever file the core reports as current.
                    TE_core.createlogfile(string.Format(InitTestItems[itemIdx].ItemName + "_{0}.txt", (itr_idx + 1)));
                    TE_core.print_result(string.Format("Test Time:{0}\r\n", DateTime.Now));

                    // Prints the FPGA version in lowercase hex padded to at least two digits, for
                    // example 10 as "0x0a".
                    TE_core.print_result(string.Format("\nFPGA Version: 0x{0:x02}\r\n", TE_core.fpgaVerValue));

                    TE_core.print_result(string.Format(g_SettingInfo + "\r\n" + "================Test Item({0}) Iteration({1}) Begin===============\r\n", InitTestItems[itemIdx].ItemName, itr_idx + 1));

                    TE_core.SetLogRealTime(true);
                    // Every bound item has IsOutVideo "X", so for all items reachable here video
                    // checking is switched off; only headers carry "O".
                    TE_core.SetCheckingVideo((InitTestItems[itemIdx].IsOutVideo == "O"));
                    // Runs the item's functions in order and stops at the first non-zero status.
                    // Every shown binding has a single function, so the item's status is that
                    // function's return value.
                    for (int funcidx = 0; funcidx < ItemFunc[InitTestItems[itemIdx].ItemName].Length; funcidx++)
                    {
                        // OTP strings are parsed as hexadecimal, so "0" gives 0 and "1A" would
                        // give 26. A string that is not hex throws FormatException and ends the
                        // run.
                        _otp = Convert.ToUInt32(ItemFunc[InitTestItems[itemIdx].ItemName][funcidx].OTP, 16);
                        _ret = TE_core.TE_CallTxFunc((uint)ItemFunc[InitTestItems[itemIdx].ItemName][funcidx].Func_Indx, "", _otp, 1);
                        if (_ret != 0)
                        {
                            break;
                        }
                    }

                    TE_core.SetLogRealTime(true);

                    TE_core.print_result("\r\n");

                    // The same numeric status is cast to two enums: one sets the navigation icon
                    // and one gives the result text. Both must keep matching values for the icon
                    // and the report to agree.
                    NavigationView.SetResult(itemIdx, (eARCBasic.Test_Cases.TestResult)_ret);
                    TE_core.print_result(string.Format("\r\n" + "================Test Item({0}) Iteration({1}) {2}===============\r\n", InitTestItems[itemIdx].ItemName, itr_idx + 1, ((HTMLReportEngine14._Test_Result)_ret).ToString()));
                    result = (HTMLReportEngine14._Test_Result)_ret;

                    report.AddTestTrial(InitTestItems[itemIdx].ID, result, TE_core.GetLogPath() + "\\" + logpath + "\\" + TE_core.GetLogFileName(), null);

                    // Overwritten on every iteration, so after the loop the item's result is that
                    // of its last iteration, not a combination of all of them.
                    InitTestItems[itemIdx].TestResult = ((HTMLReportEngine14._Test_Result)_ret).ToString();
                    // Leaves the repeat loop after logging the finished iteration. The item still
                    // gets its table row and total result below before the outer loop also stops.
                    if (_callStopping)
                        break;
                }

                // Added after the repeats, so there is one row per item whatever the repeat count.
                dataRow = dataTable.NewRow();
                dataRow["ID"] = InitTestItems[itemIdx].ID;
                dataRow["Item"] = InitTestItems[itemIdx].ItemName;
                dataRow["Description"] = InitTestItems[itemIdx].ItemDesc;
                dataRow["Result"] = InitTestItems[itemIdx].TestResult;
                dataRow["TestNum"] = 1;
                dataTable.Rows.Add(dataRow);

                // Maps the last iteration's text back to an enum. Any other text, such as
                // "Incomplete" when no iteration ran, leaves result at its current value.
                if (InitTestItems[itemIdx].TestResult == "Passed")
                {
                    result = HTMLReportEngine14._Test_Result.Passed;
                }
                else if (InitTestItems[itemIdx].TestResult == "Failed")
                {
                    result = HTMLReportEngine14._Test_Result.Failed;
                }
                else if (InitTestItems[itemIdx].TestResult == "Warning")
                {
                    result = HTMLReportEngine14._Test_Result.Warning;
                }

                // Sets the item's overall result in the report from the last iteration's outcome.
                report.SetTotalResult(InitTestItems[itemIdx].ID, result);

                SetStatusText(InitTestItems[itemIdx].ItemName + " test is finished");

                // Remaining items get no table rows once a stop is honoured.
                if (_callStopping)
                    break;
            }

            // Reached after every completed loop, including a stopped run and a declined DUT
            // prompt. The report is then saved under the log root in the "Report_" folder.
            TE_core.release();

            report.SaveReport(TE_core, TE_core.GetLogPath() + "\\" + reportname, "eARC_Report.html");

            // Keeps the last parsed OTP for the next run; with no selected runnable items it
            // simply writes back the value it started with.
            g_otp = _otp;
            SetStatusText("All tests are finished");
            SetStartButtonStatus(StartButtonStatus.StartReady);

            return 0;
        }

        /// <summary>
        /// States derived from the start button's caption by GetStartButtonStatus. Unknown means no
        /// button is set or its caption matches none of the three known texts.
        /// </summary>
        public enum StartButtonStatus : int
        {
            StartReady = 0,
            StopReady = 1,
            Stopping = 2,
            Unknown = 3
        };
    }

}
