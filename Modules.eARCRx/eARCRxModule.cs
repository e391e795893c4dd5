/*
 * Registers a Prism module for an eARC receiver test station and exposes static entry points that
 * a UI uses to set up and run receiver test cases against one shared eARCTE_core instance.
 * InitTestItems is the master list of group headers and test cases, and the constructor maps each
 * test name to the receiver function TE_core runs for it, so run_rx runs nothing until an
 * eARCRxModule has been constructed. Callers register the log RichTextBox, the Start button and
 * the status bar through the Set* methods before calling run_rx. run_rx then initializes the
 * hardware, asks once for the cabling to be confirmed, runs each selected item for the configured
 * repeat count, and writes per-iteration logs and an HTML report into folders named from the
 * company and model. StopCurrentRunning only raises a flag that run_rx checks between iterations
 * and items, and every UI update is forwarded to the owning control's dispatcher when called from
 * another thread.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Infrastructure;
using Infrastructure.Extensions;
using eARCBasic;
using Infrastructure.Managers;
using Modules.eARCRx.Views;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Diagnostics;
using Infrastructure.Models;
using System.Threading;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Media.Animation;
using DatabaseModel;
using Xceed.Wpf.Toolkit.Zoombox;
using HTMLReportEngine14;

namespace Modules.eARCRx
{
    /// <summary>
    /// All test state lives in static members, so every instance and every caller shares one item
    /// list, one function map and one TE_core.
    /// </summary>
    public class eARCRxModule : ModuleBase
    {        
        /// <summary>
        /// Hands the container and region manager to ModuleBase, colors the three realtime
        /// paragraphs and fills the static ItemFunc map from InitTestItems.
        /// </summary>
        public eARCRxModule(IUnityContainer container, IRegionManager regionManager)
            : base(container, regionManager)
        {
            #region Report Binding
            // Paragraph 0 opens each run in run_rx, while paragraphs 1 and 2 alternate per
            // iteration, so the three backgrounds tell the start banner and consecutive iterations
            // apart.
            newExternalParagraph[0].Foreground = System.Windows.Media.Brushes.Black;
            newExternalParagraph[0].Background = System.Windows.Media.Brushes.LightGray;
            newExternalParagraph[1].Foreground = System.Windows.Media.Brushes.Black;
            newExternalParagraph[1].Background = System.Windows.Media.Brushes.LightSkyBlue;
            newExternalParagraph[2].Foreground = System.Windows.Media.Brushes.Black;
            newExternalParagraph[2].Background = System.Windows.Media.Brushes.LightSeaGreen;
            #endregion

            #region Function Dictionary Construction
            // i walks InitTestItems in step with the blocks below, so their order must match the
            // array exactly: a bare i++ skips a header row (indices 0, 10 and 25), and every other
            // block keys the entry at i by its ItemName, so index 1, "HFR5-2-20", gets
            // rx_HF_5_2_20. Groups 3 and 4 have no header row in the array and therefore no skip.
            // Moving an entry in one place but not the other shifts every later name onto the
            // wrong function. Indexer assignment replaces existing keys, so constructing the
            // module again rewrites the same 27 entries instead of throwing.
            int i = 0;
            //Group1: Common-Mode Protocol Tests Header
            i++;

            //Group1: HFR5_2_20
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_20, TimeOut=0},                       
            };
            //Group1: HFR5_2_21
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                        new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_21, TimeOut=0},               
            };
            //Group1: HFR5_2_22
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_22, TimeOut=0},    
            };
            //Group1: HFR5_2_53
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_53, TimeOut=0},   
            };
            //Group1: HFR5_2_23
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_23, TimeOut=0},   
            };
            //Group1: HFR5_2_24
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_24, TimeOut=0},     
            };
            //Group1: HFR5_2_25
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_25, TimeOut=0},   
            };
            //Group1: HFR5_2_26
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_26, TimeOut=0},    
            };
            //Group1: HFR5_2_27
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                        new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_27, TimeOut=0},       
            };

            //Group2: Audio Tests Header
            i++;

            //Group2: HFR5_2_29
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_29, TimeOut=0},  
            };
            //Group2: HFR5_2_30
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_30, TimeOut=0},        
            };

            //Group3: HFR5_2_54
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_54, TimeOut=0},   
            };
            //Group3: HFR5_2_55
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_55, TimeOut=0},   
            };
            //Group3: HFR5_2_28
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_28, TimeOut=0},  
            };
            //Group3: HFR5_2_40
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_40, TimeOut=0},   
            };

            //Group3: HFR5_2_31
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_31, TimeOut=0},           
            };
            //Group3: HFR5_2_52
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_52, TimeOut=0},         
            };

            //Group4: HFR5_2_33
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_33, TimeOut=0},       
            };
            //Group4: HFR5_2_34
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_34, TimeOut=0},         
            };
            //Group4: HFR5_2_35
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_35, TimeOut=0},           
            };
            //Group4: HFR5_2_56
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_56, TimeOut=0},          
            };
            //Group4: HFR5_2_32
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_32, TimeOut=0},          
            };
            //Group4: HFR5_2_41
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_41, TimeOut=0},        
            };

            //Group5: Capability Header
            i++;

            //Group5: HFR5_2_36
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_36, TimeOut=0},      
            };
            //Group5: HFR5_2_37
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_37, TimeOut=0},      
            };
            //Group5: HFR5_2_39
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_39, TimeOut=0},     
            };
            //Group5: HFR5_2_50
            ItemFunc[InitTestItems[i++].ItemName] = new ItemsFunc[]{
                     new ItemsFunc() {Dir="rx", Func_Indx=RxFunc_Indx.rx_HF_5_2_50, TimeOut=0},      
            };
            #endregion
        }

        #region Override Methods

        /// <summary>
        /// Places NavigationView in the shared navigation region when the module initializes.
        /// </summary>
        protected override void InitializeModule()
        {
            RegionManager.RegisterViewWithRegion(global::Infrastructure.RegionNames.NavigationRegion, typeof(NavigationView));
        }

        /// <summary>
        /// Registers HomeView with the container through the RegisterNavigationType extension.
        /// </summary>
        protected override void RegisterViewsAndTypes()
        {
            Container.RegisterNavigationType(typeof(HomeView));
        }


        #endregion

        #region Test item define, structure and dictionary
        /// <summary>
        /// Holds three header rows (IDs 257 to 259, IsOutVideo "O", empty description) and 27 test
        /// rows with IDs 513 to 539. ItemName is the key run_rx looks up in ItemFunc, and headers
        /// have no entry there, so they are never run or put in the report table. IsSelected and
        /// TestResult change at run time, and positions in this array are the indices used by
        /// NavigationView.SetResult and by g_FocusItem.
        /// </summary>
        public static TestItems[] InitTestItems = new TestItems[]
        {
            //Group 1
            new TestItems() { IsSelected = false, ID = 257, ItemName = "Common-Mode Protocol Tests", ItemDesc = "",  IsOutVideo = "O", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 513, ItemName = "HFR5-2-20", ItemDesc = "eARC RX behavior during eARC Discovery", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 514, ItemName = "HFR5-2-21", ItemDesc = "eARC RX behavior after eARC established", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 515, ItemName = "HFR5-2-22", ItemDesc = "eARC RX behavior if no response to eARC Discovery", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 516, ItemName = "HFR5-2-53", ItemDesc = "eARC RX Receives <RETRY> indicating eARC TX Error Detection ", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 517, ItemName = "HFR5-2-23", ItemDesc = "eARC RX gets Unexpected Device ID", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 518, ItemName = "HFR5-2-24", ItemDesc = "eARC RX gets new Opcode in the middle of a Command", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 519, ItemName = "HFR5-2-25", ItemDesc = "eARC RX gets Heartbeat Disconnect", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 520, ItemName = "HFR5-2-26", ItemDesc = "eARC RX gets HPD LOW during eARC Discovery", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 521, ItemName = "HFR5-2-27", ItemDesc = "eARC RX gets HPD LOW after eARC established", IsOutVideo = "X", TestResult = "Incomplete"},

            //Group 2
            new TestItems() { IsSelected = false, ID = 258, ItemName = "Audio Tests", ItemDesc = "",  IsOutVideo = "O", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 522, ItemName = "HFR5-2-29", ItemDesc = "eARC RX 2-channel layout LPCM Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 523, ItemName = "HFR5-2-30", ItemDesc = "eARC RX 8-channel layout LPCM Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},

            //Group 3
            new TestItems() { IsSelected = false, ID = 524, ItemName = "HFR5-2-54", ItemDesc = "eARC RX Multi-channel 16-channel layout LPCM Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 525, ItemName = "HFR5-2-55", ItemDesc = "eARC RX Multi-channel 32-channel layout LPCM Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 526, ItemName = "HFR5-2-28", ItemDesc = "eARC RX Compressed Layout A Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 527, ItemName = "HFR5-2-40", ItemDesc = "eARC RX Compressed Layout B Audio Mute", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 528, ItemName = "HFR5-2-31", ItemDesc = "eARC RX Compressed Audio Error Correction", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 529, ItemName = "HFR5-2-52", ItemDesc = "eARC RX Compressed Audio Layout B  Error Correction", IsOutVideo = "X", TestResult = "Incomplete"},

            //Group 4
            new TestItems() { IsSelected = false, ID = 530, ItemName = "HFR5-2-33", ItemDesc = "eARC RX Multi-channel 2-channel layout Audio Rates", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 531, ItemName = "HFR5-2-34", ItemDesc = "eARC RX 8-channel layout Audio Rates", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 532, ItemName = "HFR5-2-35", ItemDesc = "eARC RX Channel Allocation Field", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 533, ItemName = "HFR5-2-56", ItemDesc = "eARC RX Multi-channel 16-channel layout LPCM Audio Rates", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 534, ItemName = "HFR5-2-32", ItemDesc = "eARC RX Compressed Layout A Audio Rates", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 535, ItemName = "HFR5-2-41", ItemDesc = "eARC RX Compressed Layout B Audio Rates", IsOutVideo = "X", TestResult = "Incomplete"},

            //Group 5
            new TestItems() { IsSelected = false, ID = 259, ItemName = "Capability and Others", ItemDesc = "", IsOutVideo = "O",  TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 536, ItemName = "HFR5-2-36", ItemDesc = "eARC RX Capability Data Structure", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 537, ItemName = "HFR5-2-37", ItemDesc = "eARC RX Announces ERX_LATENCY_REQ With STAT_CHNG->1 ", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 538, ItemName = "HFR5-2-39", ItemDesc = "eARC RX HDMI_HPD and TX EDID Test", IsOutVideo = "X", TestResult = "Incomplete"},
            new TestItems() { IsSelected = false, ID = 539, ItemName = "HFR5-2-50", ItemDesc = "eARC RX eARC Discovery Fails, Try ARC Fallback ", IsOutVideo = "X", TestResult = "Incomplete"},

        };

        /// <summary>
        /// Maps a test name to the receiver functions run for it, in order. It stays empty until
        /// the constructor runs. Each entry built there holds a single function with TimeOut 0.
        /// </summary>
        public static Dictionary<string, ItemsFunc[]> ItemFunc = new Dictionary<string, ItemsFunc[]>();
        #endregion

        #region external reference
        /// <summary>
        /// Shared by every static method; run_rx creates a new one only if the field has been set
        /// to null.
        /// </summary>
        public static eARCTE_core TE_core = new eARCTE_core();
        /// <summary>
        /// run_rx clears this at the start of each call and sets it again after a successful init.
        /// </summary>
        public static bool g_TEInitialized = false;
        /// <summary>
        /// run_rx casts Log_Win directly to RichTextBox and hands it to TE_core as its log target,
        /// so SetLogHandler must supply a RichTextBox before a run; Log_WinEx is only passed
        /// through to eARCTE_init.
        /// </summary>
        public static object Log_Win = null;
        public static object Log_WinEx = null;
        /// <summary>
        /// Held as object and cast to Button at each use; while it is null, SetStartButtonStatus
        /// does nothing and GetStartButtonStatus returns Unknown.
        /// </summary>
        public static object g_startbutton = null;
        /// <summary>
        /// Cast to RichTextBox in SetControlHandler, which appends to it immediately.
        /// </summary>
        public static object g_rtfItem = null;

        #endregion

        #region eARC Rx Control Function

        /// <summary>
        /// Iterations per selected item in run_rx; with 0, no iteration runs, but the item still
        /// gets its report row.
        /// </summary>
        private static UInt32 g_Repeat_Times = 1; //Indicated that test item repeat count
        private static int g_TimerCount = 60; //initial value(seconds) will be override by apply button in setting menu
        /// <summary>
        /// Prepended to each iteration's begin banner; null concatenates as an empty string.
        /// </summary>
        private static string g_SettingInfo = null; //The display information for real setting condition

        /// <summary>
        /// Created on the first run_rx and reused on later runs: the report keeps its fields and
        /// the table keeps its columns, while the rows are cleared each run.
        /// </summary>
        private static HTMLReportEngine14.Report report = null;
        private static System.Data.DataSet dataSet = null;
        private static System.Data.DataTable dataTable = null;

        /// <summary>
        /// In the code here, this only switches the report title between normal and debug mode.
        /// </summary>
        private static bool g_IsGenerateReport = true;
        private static TextBlock g_StatusTextBlock = null;
        /// <summary>
        /// Index into InitTestItems read by SetControlHandler; -1 means no item is focused.
        /// </summary>
        private static int g_FocusItem = -1; //When Control rtb_AdvTestItem visual this variable will record the item no.
        
                                 
        //Now Control Form Item
        public enum StartButtonStatus
        {
            /// <summary>
            /// GetStartButtonStatus maps the button's text back to these values, so the labels
            /// written in UpdateStartButtonStatus are what identify the state.
            /// </summary>
            StartReady = 0,
            StopReady,
            Stopping,
            Unknown
        }

        /// <summary>
        /// Realtime Report Paragraph 
        /// </summary>
        public static Paragraph[] newExternalParagraph = new Paragraph[]
            {
               new Paragraph(new Run("")),
               new Paragraph(new Run("")),
               new Paragraph(new Run(""))
            };

        private enum _OutVideoTypeEnum
        {
            E_GoodVideoWithHDCP = 0,
            E_VideoSnow = 1,
            E_NoVideo = 2,
            E_PartVideoMute = 3
        }

        /// <summary>
        /// Set by StopCurrentRunning and cleared at the start of run_rx. run_rx polls it after each
        /// iteration and after each item, so a function call already in progress always finishes
        /// first.
        /// </summary>
        private static bool _callStopping = false;
        /// <summary>
        /// Holds the last SetVideoStatus value as an int, starting at E_NoVideo (2).
        /// </summary>
        private static int g_OutVideoType = (int)_OutVideoTypeEnum.E_NoVideo; //Default value
        /// <summary>
        /// Once the user confirms the connection picture, later runs skip it for the life of the
        /// process; a refusal leaves this false, so the next run asks again.
        /// </summary>
        private static bool picShowDone = false;        
        #endregion

        

        #region HReeArc control API
        /************************************
         * @brief To Get Test Items information of this eARC Rx TE
         *        it will return the structure array
         *        Return:
         *        InitTestItems: TestItem structure
         * *********************************/
        public static TestItems[] GetTestItems()
        {
            // Returns the shared array itself, not a copy, so changes the caller makes, such as
            // IsSelected, are exactly what run_rx reads.
            return InitTestItems;
        }

        /*********************************
          * @brief To Get the eARC chip configuration and TE interface
          *        it will return the eARCTE_core
          *        Return:
          *        TE_core: TE core class
          * ********************************/
        public static eARCTE_core Get_TECore()
        {
            // Returns the same instance run_rx uses, so any configuration made through it carries
            // into the next run.
            return TE_core;
        }

        /*********************************
         * @brief To Set Test Item(s) repeating times
         *        Parameter: 
         *        rep_times: repeat time for each item
         * *******************************/
        public static void Set_Repeat_Times(UInt32 rep_times)
        {
            // Read by the repeat loop of the next run_rx call.
            g_Repeat_Times = rep_times;
        }

        /*********************************
         * @brief To Set Default checking  time out counter (unit: 1 sec)
         * 
         *        Parameter: 
         *        timercnt: time out counter
         * *******************************/
        public static void Set_TimerCount(int timercnt)
        {
            g_TimerCount = timercnt;
        }

        /*********************************
         * @brief To record the setting information in test log for debugging
         *        the repeat time is sure to report the correct value
         * 
         *        Parameter: 
         *        settinginfo: display information must be a string
         * *******************************/
        public static void SettingInfo(string settinginfo)
        {
            g_SettingInfo = settinginfo;
        }

        /// <summary>
        /// To Enable generate HTML report
        /// </summary>
        /// <param name="IsGenerateReport"></param>
        public static void SetIsGenerateReport(bool IsGenerateReport)
        {
            g_IsGenerateReport = IsGenerateReport;
        }

        /// <summary>
        /// To Turnoff Initialization if In the UI mode, user can decide show log or skip init log
        /// </summary>
        /// <param name="bTEInitialized"></param>
        public static void SetTEInitialized(bool bTEInitialized)
        {
            // run_rx clears the flag on entry, so a value set here is replaced at the next run.
            g_TEInitialized = bTEInitialized;
        }

        /// <summary>
        /// Register StatusBar of MainWindow
        /// </summary>
        /// <param name="txtblk"></param>
        public static void SetStatusTextBlock(TextBlock txtblk)
        {
            // Until a block is registered, SetStatusText does nothing.
            g_StatusTextBlock = txtblk;
        }

        /// <summary>
        /// To Show Status on MainWindow's StatusBar
        /// </summary>
        /// <param name="txt"></param>
        public static void SetStatusText(string txt)
        {
            // A missing block makes the call a silent no-op.
            if (g_StatusTextBlock != null)
            {
                // WPF controls may only be touched on the thread that owns them, so a call from a
                // worker thread is forwarded to the control's dispatcher. Invoke is synchronous,
                // so the caller waits until the text is set, and Send priority puts it ahead of
                // other queued work.
                if (Thread.CurrentThread != g_StatusTextBlock.Dispatcher.Thread)
                {
                    g_StatusTextBlock.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(delegate()
                    {
                        g_StatusTextBlock.Text = txt;
                    }));
                }
                else
                {
                    g_StatusTextBlock.Text = txt;
                }
            }
        }

        /// <summary>
        /// To Set Focus Item
        /// </summary>
        /// <param name="itemum"></param>
        public static void SetFocusItem(int itemum)
        {
            // Set this before SetControlHandler for the item line to appear; the value must be
            // below InitTestItems.Length (30).
            g_FocusItem = itemum;
        }

        /************************************
         * @brief To register Log Windows for TE_core(Log API entry point)
         *        Parameter: 
         *        LogHandler: log routine , accept void *hwnd. const char *msg type function pointer
         *        LogExHandler: log extension routine , accept void *hwnd. const char *title, const char *field type function pointer
         * *********************************/
        public static void SetLogHandler(object LogHandler, object LogExHandler)
        {
            // Only stored here; run_rx reads both on each run.
            Log_Win = LogHandler;
            Log_WinEx = LogExHandler;
        }


        /*********************************
         * @brief To Set handler of WPF StartButton
         *        Parameter: 
         *        StartButton: button class object
         * *******************************/
        public static void SetStartButtonHandler(object StartButton)
        {
            g_startbutton = StartButton;
        }

        /*********************************
         * @brief To update the text, colors and enabled state of the StartButton
         *  Parameter: 
         *  statusId: the status to show
         * *******************************/
        public static void UpdateStartButtonStatus(StartButtonStatus statusId)
        {
            // Touches the button directly, so it must run on the button's thread with a non-null
            // button; SetStartButtonStatus checks both before calling it.
            switch (statusId)
            {
                case StartButtonStatus.StartReady:
                    (g_startbutton as Button).IsEnabled = true;
                    (g_startbutton as Button).Content = "Start Test";
                    (g_startbutton as Button).Background = System.Windows.Media.Brushes.SkyBlue;
                    (g_startbutton as Button).Foreground = System.Windows.Media.Brushes.DarkSlateGray;
                    break;

                case StartButtonStatus.StopReady:
                    (g_startbutton as Button).IsEnabled = true;
                    (g_startbutton as Button).Content = "Stop Test";
                    (g_startbutton as Button).Background = System.Windows.Media.Brushes.IndianRed;
                    (g_startbutton as Button).Foreground = System.Windows.Media.Brushes.White;
                    break;

                // Disables the button and leaves the background as it is, so when reached from
                // StopReady it stays red.
                case StartButtonStatus.Stopping:
                    (g_startbutton as Button).IsEnabled = false;
                    (g_startbutton as Button).Content = "Stopping ...";
                    (g_startbutton as Button).Foreground = System.Windows.Media.Brushes.RoyalBlue;
                    break;

                // Unknown leaves the button untouched.
                default:
                    break;
            }
        }

        /// <summary>
        /// Recovers the state from the button's text, so the strings compared here must stay
        /// identical to those set in UpdateStartButtonStatus; any other content gives Unknown.
        /// </summary>
        public static StartButtonStatus GetStartButtonStatus()
        {
            if (g_startbutton == null)
                return StartButtonStatus.Unknown;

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
        /// Only changes the button and raises the flag. run_rx notices the flag after the current
        /// iteration, finishes that item's table row, leaves the item loop, releases TE_core and
        /// saves the report.
        /// </summary>
        public static void StopCurrentRunning()
        {
            // The button is switched first, so it reads Stopping while the current iteration
            // completes.
            SetStartButtonStatus(StartButtonStatus.Stopping);
            _callStopping = true;
        }

        public static void SetStartButtonStatus(StartButtonStatus statusId)
        {
            if (g_startbutton == null)
                return;

            // Forwards to the button's dispatcher the same way SetStatusText does, so run_rx can
            // call it from a worker thread.
            if (Thread.CurrentThread != (g_startbutton as Button).Dispatcher.Thread)
            {
                (g_startbutton as Button).Dispatcher.Invoke(DispatcherPriority.Send, (Action)(delegate()
                {
                    UpdateStartButtonStatus(statusId);
                }));
            }
            else
            {
                UpdateStartButtonStatus(statusId);
            }
        }

        /*********************************
         * @brief To Set handler of WPF rtfItem
         *        Parameter: 
         *        rtfItem: rich textbox class object, to show demo item
         * *******************************/
        public static void SetControlHandler(object rtfItem)
        {
            // Appends to whatever the box already holds. With g_FocusItem 1, the line reads "Item
            // <HFR5-2-20>: eARC RX behavior during eARC Discovery".
            g_rtfItem = rtfItem;
            if (g_FocusItem >= 0)
            {                
                (g_rtfItem as System.Windows.Controls.RichTextBox).AppendText(string.Format("Item <{0}>: {1}\r\n", InitTestItems[g_FocusItem].ItemName, InitTestItems[g_FocusItem].ItemDesc));
            }
            else
            {
                (g_rtfItem as System.Windows.Controls.RichTextBox).AppendText(string.Format("eARC Receiver Test"));
            }
        }

        /*********************************
         * @brief To Get handler of WPF rtfItem
         *        Parameter: 
         *        NONE
         * *******************************/
        public static object GetControlHandler()
        {
            return g_rtfItem;
        }


        public static void SetVideoStatus(int VideoType)
        {
            g_OutVideoType = VideoType;
        }

        

        /*********************************
         * @brief To checking the Report/Log directory is existing or not, if existing, asking for replace or not
         * 
         * *******************************/
        public static bool CheckExistDirectory()
        {
            #region Make report directory and file name
            // Returns true only when a log or report folder already exists and the user declines
            // to overwrite it. It returns false when neither folder exists, when TE_core is null,
            // or when the user answers Yes.
            string reportName = "";
            string reportFolder = "";
            string logName = "";
            string logFolder = "";
            bool isReportDirExist = false;
            bool isLogDirExist = false;
            bool resultBfRun = false;

            if (TE_core != null)
            {
                // Builds "company_model" and replaces the nine characters Windows does not allow
                // in file names with underscores; company "A/B" and model "X:1" give "A_B_X_1".
                // run_rx repeats these steps, so both must change together or the folder checked
                // here will differ from the one written.
                string tmpCompanyName = TE_core.GetCompanyName() + "_" + TE_core.GetProductModelNumber();
                tmpCompanyName = tmpCompanyName.Replace("?", "_");
                tmpCompanyName = tmpCompanyName.Replace("/", "_");
                tmpCompanyName = tmpCompanyName.Replace("\\", "_");
                tmpCompanyName = tmpCompanyName.Replace("|", "_");
                tmpCompanyName = tmpCompanyName.Replace("*", "_");
                tmpCompanyName = tmpCompanyName.Replace("<", "_");
                tmpCompanyName = tmpCompanyName.Replace(">", "_");
                tmpCompanyName = tmpCompanyName.Replace(":", "_");
                tmpCompanyName = tmpCompanyName.Replace("\"", "_");

                reportName = "Report_" + tmpCompanyName;
                logName = "Log_" + tmpCompanyName;
                // Both folders sit directly under TE_core.GetLogPath(), for example
                // path\Log_A_B_X_1 and path\Report_A_B_X_1.
                logFolder = TE_core.GetLogPath() + "\\" + logName;
                isLogDirExist = System.IO.Directory.Exists(logFolder);
                reportFolder = TE_core.GetLogPath() + "\\" + reportName;
                isReportDirExist = System.IO.Directory.Exists(reportFolder);
            }

            if (!isLogDirExist && !isReportDirExist)
            {
                resultBfRun = false;
            }
            else
            {
                // The prompt names only one path, the log folder when it exists and otherwise the
                // report folder, although the answer covers both.
                if (Xceed.Wpf.Toolkit.MessageBox.Show(string.Format("Overwrite the existing directory({0})?", (isLogDirExist) ? logFolder : reportFolder), "Warning", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    resultBfRun = false;
                   
                }
                else
                {
                    // Declining returns true at once, without touching either folder.
                    resultBfRun = true;
                    return resultBfRun;
                }
            }
            #endregion

            return resultBfRun;
        }
        /***********************************
          * @brief To Start Run Rx CC Test
          *        it will return the eARC TE Error Code
          *        Parameter: 
          *        dut: "sink" or "repeater"
          *        run_iter: not use yet, the repeat count is set by Set_Repeat_Times
          *        special_mode: not use yet, you should use default value
          *        Return:
          *        (UInt32)return_val: the test result
          * *******************/
        public static uint run_rx(string dut, uint run_iter = 1, uint special_mode = 0)
        {
            #region Initialize a report
            // The dataset, table and report are built once and reused; later calls only clear the
            // rows, so rows from a previous run never mix into the next report.
            HTMLReportEngine14.Field field = null;
            System.Data.DataRow dr = null;

            if (dataSet == null)
            {
                dataSet = new System.Data.DataSet();
            }

            if (dataTable == null)
            {
                dataTable = new System.Data.DataTable("HDCP2xTestTbl");
                dataTable.Columns.Add(new System.Data.DataColumn("ID", System.Type.GetType("System.Int32")));
                dataTable.Columns.Add(new System.Data.DataColumn("Item", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new System.Data.DataColumn("Description", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new System.Data.DataColumn("Result", System.Type.GetType("System.String")));
                dataTable.Columns.Add(new System.Data.DataColumn("TestNum", System.Type.GetType("System.Int32")));
                dataSet.Tables.Add(dataTable);
            }
            else
            {
                dataTable.Rows.Clear();
            }

            if (report == null)
            {
                report = new Report();

                // Only Item, Description and Result become report fields, and they are added only
                // when the report is first created, so repeated runs do not duplicate them; ID and
                // TestNum stay in the table only.
                field = new Field("Item", "Item");
                report.ReportFields.Add(field);

                field = new Field("Description", "Description");
                report.ReportFields.Add(field);

                field = new Field("Result", "Result");
                report.ReportFields.Add(field);
            }

            if (g_IsGenerateReport)
            {
                report.ReportTitle = "eARC Rx Report";
            }
            else
            {
                report.ReportTitle = "eARC Rx Report (Debug Mode)";
            }

            // The chart takes Result as the field it changes on and TestNum as its value, and
            // every row added below sets TestNum to 1.
            report.ReportFont = "Arial";
            report.IncludeChart = true;
            report.ChartTitle = "Test Result Statistic";
            report.ChartChangeOnField = "Result";
            report.ChartValueField = "TestNum";
            report.ChartLabelHeader = "Status";
            report.ReportSource = dataSet;
            #endregion

            #region Update ReportDisplay in Advance Setting Page
            // Log_Win must be a RichTextBox registered through SetLogHandler; the direct cast and
            // the Dispatcher access fail otherwise.
            var rtb = (System.Windows.Controls.RichTextBox)Log_Win;
            // Starts the run display with the light gray paragraph 0 on a cleared box.
            if (Thread.CurrentThread != rtb.Dispatcher.Thread)
            {
                rtb.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(delegate()
                {
                    rtb.Document.Blocks.Clear();
                    rtb.Document.Blocks.Add(newExternalParagraph[0]);
                    rtb.AppendText("\r\n");
                }));
            }

            if (TE_core == null)
                TE_core = new eARCTE_core();

            string reportName = "";
            string logName = "";

            #region Make report directory and file name
            // Uses the same sanitizing as CheckExistDirectory; reportName and logName name the
            // folders for the report, the per-iteration logs and the trial links.
            string tmpCompanyName = TE_core.GetCompanyName() + "_" + TE_core.GetProductModelNumber();
            tmpCompanyName = tmpCompanyName.Replace("?", "_");
            tmpCompanyName = tmpCompanyName.Replace("/", "_");
            tmpCompanyName = tmpCompanyName.Replace("\\", "_");
            tmpCompanyName = tmpCompanyName.Replace("|", "_");
            tmpCompanyName = tmpCompanyName.Replace("*", "_");
            tmpCompanyName = tmpCompanyName.Replace("<", "_");
            tmpCompanyName = tmpCompanyName.Replace(">", "_");
            tmpCompanyName = tmpCompanyName.Replace(":", "_");
            tmpCompanyName = tmpCompanyName.Replace("\"", "_");

            reportName = "Report_" + tmpCompanyName;
            logName = "Log_" + tmpCompanyName;

            #endregion

            UInt32 return_val = 0;
            // Clearing the flag first means the initialization branch runs on every call.
            g_TEInitialized = false;
            if (!g_TEInitialized)
            {
                // Initializes logging with logName as the folder and ReceiverInitLog.txt as the
                // file. Any nonzero status aborts with 1 before the button or any item is touched.
                if (0 != TE_core.eARCTE_init("source", Log_Win, null, logName, "ReceiverInitLog.txt", Log_WinEx))
                {
                    return 1;
                }

                //make temp eARC lib configure  
                TE_core.TE_configure(1);

                // initial print log port and testing board               
                return_val = TE_core.init("");
                // A nonzero init status is returned unchanged, again before any item is reset.
                if (0 != return_val)
                {
                    return return_val;
                }
                g_TEInitialized = true;
            }
            else
            {
                TE_core.eARCTE_init("source", Log_Win, null, logName, "ReceiverInitLog.txt", Log_WinEx);
                TE_core.print_log("TE has been initialized!!\r\n");
            }

            // Checked only after TE initialization, so a bad dut still initializes the hardware
            // and returns 1 without release() or resetting the Start button.
            if ((dut != "sink") && (dut != "repeater"))
            {
                TE_core.print_log(string.Format("You have to choose between \"sink\" or \"repeater\"\r\n"));
                return 1;
            }

            // Selected items lose the result of the previous run, both in the navigation view and
            // in InitTestItems, before anything executes; unselected items keep theirs.
            for (int i = 0; i < InitTestItems.Length; i++)
            {
                if (InitTestItems[i].IsSelected == true)
                {
                    NavigationView.SetResult(i, eARCBasic.Test_Cases.TestResult.NULL);
                    InitTestItems[i].TestResult = "Incomplete";
                }
            }

            // Clears any stop request left from the previous run, then turns the button into Stop
            // Test.
            _callStopping = false;
            SetStartButtonStatus(StartButtonStatus.StopReady);

            // Looks for at least one selected item that has functions in ItemFunc, so a selection
            // of headers alone does not bring up the connection prompt.
            bool hasTest = false;
            for (int i = 0; i < InitTestItems.Length; i++)
            {
                if (ItemFunc.ContainsKey(InitTestItems[i].ItemName))
                {
                    if (InitTestItems[i].IsSelected == true)
                    {
                        hasTest = true;
                        break;
                    }
                }
            }

            if (picShowDone == false)
            {
                if (hasTest)
                {
                    bool fnlRet = TE_core.AskOperateAsPicture("Please connect your Rx DUT as shown above", 3);
                    // If the user does not confirm the connection, nothing runs: TE_core is
                    // released, a report with no rows is saved because the table is still empty,
                    // the button returns to Start Test, and the call returns the 0 left by init.
                    if (!fnlRet)
                    {
                        TE_core.release();
                        report.SaveReport(TE_core, TE_core.GetLogPath() + "\\" + reportName, "eARC_Report.html");
                        SetStatusText("All tests are finished");
                        SetStartButtonStatus(StartButtonStatus.StartReady);
                        return return_val;
                    }
                    picShowDone = true;
                }
            }


            // num counts iterations across every item in this run and only picks the paragraph
            // color; trialResult is overwritten per iteration and again per item.
            int num = 0;
            _Test_Result trialResult = _Test_Result.Incomplete;
            // Only items present in ItemFunc are visited, so header rows never reach the table;
            // selected items run, and unselected items only get a row with their current result.
            for (int i = 0; i < InitTestItems.Length; i++)
            {
                if (ItemFunc.ContainsKey(InitTestItems[i].ItemName))
                {
                    if (InitTestItems[i].IsSelected != false)
                    {
                        // Adds the item to the report once; each iteration below adds one trial
                        // under the same ID.
                        report.AddTestItem(InitTestItems[i].ID, InitTestItems[i].ItemName, InitTestItems[i].ItemDesc, 20);
                        SetStatusText(InitTestItems[i].ItemName + " test is running");
                        return_val = 0;

                        // Clears the live log box so each item starts with an empty display.
                        if (Thread.CurrentThread != rtb.Dispatcher.Thread)
                        {
                            rtb.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(delegate()
                            {
                                rtb.Document.Blocks.Clear();
                            }));
                        }

                        // g_Repeat_Times is a UInt32 and iter an int, so the comparison widens
                        // both to long and works for any uint count.
                        for (int iter = 0; iter < g_Repeat_Times; iter++)
                        {
                            num++;
                            if (Thread.CurrentThread != rtb.Dispatcher.Thread)
                            {
                                rtb.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(delegate()
                                {
                                    rtb.Document.Blocks.Clear();
                                    System.GC.Collect();
                                    System.GC.WaitForPendingFinalizers();                                

                                    // With three repeats, num runs 1, 2, 3 for the first item and
                                    // continues at 4 for the next, so colors keep alternating
                                    // across items: odd values show paragraph 2 (light sea green)
                                    // and even values show paragraph 1 (light sky blue).
                                    if (num % 2 == 0)
                                        rtb.Document.Blocks.Add(newExternalParagraph[1]);
                                    else
                                        rtb.Document.Blocks.Add(newExternalParagraph[2]);

                                    rtb.AppendText("\r\n");
                                }));
                            }

                            //Report Content: 
                            trialResult = _Test_Result.Incomplete;

                            // Each iteration writes to its own log file named from the item and
                            // the 1-based iteration, such as HFR5-2-20_1.txt and HFR5-2-20_2.txt;
                            // the trial link below is built from GetLogFileName in the same log
                            // folder.
                            TE_core.createlogfile(string.Format(InitTestItems[i].ItemName + "_{0}.txt", iter + 1));

                            TE_core.print_result(string.Format("Test Time:{0}\r\n", DateTime.Now));
                            // The FPGA version is printed in hex with at least two digits, so a
                            // value of 10 appears as 0x0a.
                            TE_core.print_result(string.Format("\nFPGA Version: 0x{0:x02}\r\n", TE_core.fpgaVerValue));
                            // The banner shows the 1-based iteration, for example "Test
                            // Item(HFR5-2-20) Iteration(1) Begin".
                            TE_core.print_result(string.Format(g_SettingInfo + "\r\n" + "================Test Item({0}) Iteration({1}) Begin===============\r\n", InitTestItems[i].ItemName, iter + 1));

                            #region Check Video Checking and How to Check
                            // Video checking is on only for rows marked "O". In the initial table
                            // those are the header rows, which have no functions, so test items
                            // run with it off.
                            TE_core.SetCheckingVideo((InitTestItems[i].IsOutVideo == "O") ? true : false);
                            #endregion

                            // Runs the item's functions in order and stops at the first nonzero
                            // status; return_val then holds that status, or 0 if every call
                            // returned 0. Each entry built by the constructor has one function, so
                            // this runs once.
                            for (int fi = 0; fi < ItemFunc[InitTestItems[i].ItemName].Length; fi++)
                            {
                                // Func_Indx is cast to UInt32 for the core, while Dir and TimeOut
                                // are passed unchanged.
                                return_val = TE_core.TE_CallRxFunc((UInt32)ItemFunc[InitTestItems[i].ItemName][fi].Func_Indx, ItemFunc[InitTestItems[i].ItemName][fi].Dir, ItemFunc[InitTestItems[i].ItemName][fi].TimeOut);
                                if (0 != return_val)  //return value 0, test items will keep running, until return_val != 0, such as timeout, internal error...
                                    break;
                            }

                            TE_core.SetLogRealTime(true);
                            TE_core.print_result(string.Format("\r\n"));

                            //realize for result use
                            NavigationView.SetResult(i, (eARCBasic.Test_Cases.TestResult)return_val);

                            // The core's status code is read directly as a _Test_Result value, and
                            // its ToString is both printed here and stored as the item's
                            // TestResult.
                            TE_core.print_result(string.Format("\r\n" + "================Test Item({0}) Iteration({1}) {2} ===============\r\n", InitTestItems[i].ItemName, iter + 1, ((_Test_Result)return_val).ToString()));

                            trialResult = (_Test_Result)return_val;

                            //Add report trial detail
                            report.AddTestTrial(InitTestItems[i].ID, trialResult, TE_core.GetLogPath() + "\\" + logName + "\\" + TE_core.GetLogFileName(), null);

                            //Update dictionary
                            InitTestItems[i].TestResult = ((_Test_Result)return_val).ToString();

                            // A stop request ends the repeats after the current iteration; the
                            // item still gets its table row and total result below.
                            if (_callStopping)
                            {
                                break;
                            }
                        }

                        // One row per visited item with TestNum 1, so each item adds 1 to the
                        // chart value whatever its repeat count.
                        dr = dataTable.NewRow();
                        dr["ID"] = InitTestItems[i].ID;
                        dr["Item"] = InitTestItems[i].ItemName;
                        dr["Description"] = InitTestItems[i].ItemDesc;
                        dr["Result"] = InitTestItems[i].TestResult;
                        dr["TestNum"] = 1;
                        dataTable.Rows.Add(dr);

                        //Total result
                        if (InitTestItems[i].TestResult == "Passed")
                            trialResult = _Test_Result.Passed;
                        else if (InitTestItems[i].TestResult == "Failed")
                            trialResult = _Test_Result.Failed;
                        else if (InitTestItems[i].TestResult == "Warning")
                            trialResult = _Test_Result.Warning;

                        // The total recorded is the outcome of the last iteration: the comparisons
                        // above recognize only Passed, Failed and Warning, and otherwise
                        // trialResult keeps its current value.
                        report.SetTotalResult(InitTestItems[i].ID, trialResult);
                        SetStatusText(InitTestItems[i].ItemName + " test is finished");
                    }
                    else
                    {
                        // Unselected items still appear in the table with whatever TestResult they
                        // already had, so the report lists every test row visited.
                        dr = dataTable.NewRow();
                        dr["ID"] = InitTestItems[i].ID;
                        dr["Item"] = InitTestItems[i].ItemName;
                        dr["Description"] = InitTestItems[i].ItemDesc;
                        dr["Result"] = InitTestItems[i].TestResult;
                        dr["TestNum"] = 1;
                        dataTable.Rows.Add(dr);
                    }
                }

                // Also checked after each item, so items after the stopped one are neither run nor
                // added to the table.
                if (_callStopping)
                {                    
                    break;
                }
            }

            // Reached after both a full run and a stop; the hardware is released before the report
            // is saved as eARC_Report.html in the Report_ folder under the log path.
            TE_core.release();
            report.SaveReport(TE_core, TE_core.GetLogPath() + "\\" + reportName, "eARC_Report.html");

            // Resets the status bar and the button so the UI is ready for the next run.
            SetStatusText("All tests are finished");
            SetStartButtonStatus(StartButtonStatus.StartReady);
            #endregion

            // Returns the status of the last function run, or 0 if no selected item ran.
            return return_val;

        }
        
        #endregion

    }

    
}
