using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace eARCBasic
{
    public partial class eARCTE_core
    {
        private StringBuilder g_result_buf = new StringBuilder("", 1000);
        private StreamWriter RESULT_FILE;
        /// <summary>
        /// The log window (a RichTextBox) given to eARCTE_init, or null.
        /// </summary>
        private object s_logwin;
        private bool g_realtime_log = true;
        private string g_TE_VERSION = "";
        private string LogPath = Environment.CurrentDirectory;
        private string LogDir = "";
        private string LogfileName = "";

        public uint print_result(string des)	// user defined
        {
            // In real-time mode the window and file get any buffered text plus the new text.
            // Otherwise text accumulates until the next real-time write.
            if (g_realtime_log == true)
            {
                if (s_logwin != null)
                {
                    AppendToLogWindow(string.Format("{0}{1}", g_result_buf, des));
                }
                if (RESULT_FILE != null)
                {
                    RESULT_FILE.Write(string.Format("{0}{1}", g_result_buf, des));
                }
                g_result_buf.Clear();
            }
            else
            {
                g_result_buf.Append(des);
            }
            return 0;
        }

        /// <summary>
        /// Log and result text go to the same window and file.
        /// </summary>
        public void print_log(string des)	// user defined
        {
            print_result(des);
        }

        private void AppendToLogWindow(string text)
        {
            RichTextBox logwin = (RichTextBox)s_logwin;
            logwin.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(delegate
            {
                logwin.AppendText(text);
            }));
        }

        public void release()
        {
            if (RESULT_FILE != null)
            {
                RESULT_FILE.Close();
                RESULT_FILE = null;
            }
            g_result_buf.Clear();
        }

        public void SetLogRealTime(bool bRealTime)
        {
            g_realtime_log = bRealTime;
        }

        public void Set_TE_VERSION(string version)
        {
            g_TE_VERSION = version;
        }

        public void SetLogPath(string path)
        {
            if (path != null) LogPath = path;
        }
        public string GetLogPath()
        {
            return LogPath;
        }
        public string GetLogFileName()
        {
            return LogfileName;
        }

        /// <summary>
        /// Closes the current file and starts the log file name in LogPath/LogDir, overwriting
        /// a log of the same name.
        /// </summary>
        public void createlogfile(string name)		// createlogfile()
        {
            release();
            if (name != null) LogfileName = name;
            string LogDirectory = Path.Combine(LogPath, LogDir);
            if (!Directory.Exists(LogDirectory)) Directory.CreateDirectory(LogDirectory);

            RESULT_FILE = new StreamWriter(Path.Combine(LogDirectory, LogfileName), false);	// Overwrite
            RESULT_FILE.AutoFlush = true;
        }

        /// <summary>
        /// Shows the board picker (MessageBoxWin) on the log window's thread; the operator's
        /// choice comes back through SetSelectedScanItem.
        /// </summary>
        private void ShowBoardPicker()
        {
            ((RichTextBox)s_logwin).Dispatcher.Invoke(new Action(delegate
            {
                new MessageBoxWin(this).ShowDialog();
            }));
        }
   
        /// <summary>
        /// A modal question on the log window's thread: Yes/No when yesNo, else OK/Cancel; true
        /// for Yes or OK.
        /// </summary>
        private bool ShowQuestion(string instruction, bool yesNo)
        {
            bool answer = false;
            ((RichTextBox)s_logwin).Dispatcher.Invoke(new Action(delegate
            {
                MessageBoxResult r = MessageBox.Show(instruction, "eARC Test Equipment", yesNo ? MessageBoxButton.YesNo : MessageBoxButton.OKCancel, MessageBoxImage.Question);
                answer = (r == MessageBoxResult.Yes || r == MessageBoxResult.OK);
            }));
            Log("{0} -> {1}", instruction, answer ? "Yes" : "No");
            return answer;
        }

        private bool ShowChannelAllocation(string instruction, int allocMask)
        {
            bool answer = false;
            ((RichTextBox)s_logwin).Dispatcher.Invoke(new Action(delegate
            {
                answer = UserQueryDialog.ChannelAllocDialog.Ask(instruction, allocMask);
            }));
            Log("{0} -> {1}", instruction, answer ? "Yes" : "No");
            return answer;
        }
    }
}
