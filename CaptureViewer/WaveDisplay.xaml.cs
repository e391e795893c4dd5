/*
 * Loads a text capture log into a waveform view and a message grid, and steps between numbered
 * sibling logs. ParseLogFile fills six shared lists from the file's sections, LoadCaptureFile
 * hands them to view1 and rebuilds the grid from the decoded bytes, and the file dialog and
 * previous/next buttons all route through LoadCaptureFile. Grid rows map back through msgs to a
 * bit index in _capBits, so selecting a row scrolls the view to that bit's timestamp. The
 * checkboxes and zoom buttons only forward their state to view1.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using BitLogViewer;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Documents;
using System.ComponentModel.Design;

namespace CaptureViewer
{
    /// <summary>
    /// Interaction logic for WaveDisplay.xaml
    /// </summary>
    ///
    public partial class WaveDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Neighbour paths are recomputed on each load and are empty when no such file exists,
        /// which keeps the matching button disabled.
        /// </summary>
        private string  prevFilePath = "";
        private string  nextFilePath = "";
		/// <summary>
		/// Messages built by ResetDataGridView, in the same order as the grid rows, so a row's
		/// Index is a position in this list.
		/// </summary>
		private List<GridMsg> msgs = new List<GridMsg>();
        public struct GridMsg
        {
            public GridMsg(int i, string t, string s) {
                index = i;
                type = t;
                msg = s;
            }
            /// <summary>
            /// Bit index of the message's opening token, used to look up a timestamp in _capBits.
            /// </summary>
            public int index;
            public string type;
            public string msg;
        }

		/// <summary>
		/// Filled by ParseLogFile, with each list taking one section of the log.
		/// </summary>
		private List<CaptureBits> _capBits     = new List<CaptureBits>();
		private List<CaptureBytes> _capBytes   = new List<CaptureBytes>();
		/// <summary>
		/// Integers read from the malformed bits section, passed to the view as highlight
		/// positions.
		/// </summary>
		private List<int> _malfBits            = new List<int>();
		private List<CaptureBits> _hpdBits     = new List<CaptureBits>();
		private List<CaptureBits> _capCecBits  = new List<CaptureBits>();
		private List<CaptureBytes> _capCecBytes = new List<CaptureBytes>();	

        public WaveDisplay()
        {
            InitializeComponent();
            // No file is loaded yet, so there are no neighbours to step to.
            buttonNextFile.IsEnabled = false;
            buttonPrevFile.IsEnabled = false;
        }
        /// <summary>
        /// Builds the path of the neighbouring numbered log from the integer between the last '('
        /// and ')'. For "cap(3).txt", checkLeft gives "cap(2).txt" and otherwise "cap(4).txt".
        /// Everything from '(' onward is replaced with "(n).txt", so any other extension is
        /// dropped. Returns "" when the brackets are missing, '(' is the first character, the
        /// number does not parse or is not positive, or the target file does not exist.
        /// </summary>
        private string NeighberFileCheck(string filePath, bool checkLeft) {
            
            string newStr = filePath;
            int startLoc = newStr.LastIndexOf("(");
            int endLoc = newStr.LastIndexOf(")");
            int num = 0;
            if (endLoc > 0 && startLoc > 0 && endLoc > startLoc)
            {
                try
                {
                    // A non-numeric value leaves num at 0, which the next test treats as no
                    // neighbour.
                    num = Convert.ToInt32(newStr.Substring(startLoc + 1, endLoc - startLoc - 1));
                }
                catch (Exception)
                {
                }
            }
            if (num > 0)
            {
                newStr = newStr.Substring(0, startLoc);
                newStr += String.Format("({0}).txt", (checkLeft?num-1:num+1));
                if (System.IO.File.Exists(newStr))
                    return newStr;
            }
            return "";
        }
        /// <summary>
        /// Nothing on screen changes if parsing fails; otherwise the view gets all six lists before
        /// ReSetView, and the grid is rebuilt from _capBytes only, not the CEC bytes.
        /// </summary>
        public void LoadCaptureFile(string filePath) {
            if (!ParseLogFile(filePath)) 
                return;
            textBox1.Text = filePath;
            view1.SetCaptureBits("Common Bits", ref _capBits);
            view1.SetCaptureBits2("Hpd", ref _hpdBits);
            view1.SetCaptureBytes("Decoded Packets", ref _capBytes);
            view1.SetCaptureBits3("CEC", ref _capCecBits);
            view1.SetCaptureBytes3("Decoded Packets", ref _capCecBytes);
            view1.SetHighlightBits(ref _malfBits);
            view1.ReSetView();
            ResetDataGridView(ref _capBytes);
            
            // Each assignment stores the neighbour path later used by the click handlers, and the
            // button is enabled only when that path is non-empty.
            buttonPrevFile.IsEnabled = !(prevFilePath = NeighberFileCheck(filePath, true)).Equals("");
            buttonNextFile.IsEnabled = !(nextFilePath = NeighberFileCheck(filePath, false)).Equals("");
        }
        private void buttonPrevFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadCaptureFile(prevFilePath);
        }
        private void buttonNextFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadCaptureFile(nextFilePath);
        }
        private void buttonZoomOut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            view1.ZoomView(false, 150);
        }

        private void buttonZoomIn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            view1.ZoomView(true, 150);
        }
        /// <summary>
        /// Classifies a message by the literal prefix it starts with, checked in order: the first
        /// match wins, and anything else gets " - ". Because messages are space-joined tokens,
        /// "Read Ack A0 " matches only when the third token is exactly A0.
        /// </summary>
        public string GetMessageType(string msgStr) {
            if (msgStr.IndexOf("Read Ack 74 Ack D0") == 0)
                return "HeartBeat R";
            if (msgStr.IndexOf("Write Ack 74 Ack D1") == 0)
                return "HeartBeat W";
            if (msgStr.IndexOf("Read Ack 74 Ack D2") == 0)
                return "LipSync R";
            if (msgStr.IndexOf("Write Ack 74 Ack D3") == 0)
                return "LipSync W";
            if (msgStr.IndexOf("Read Ack A0 ") == 0)
                return "Edid";
            if (msgStr.IndexOf("Comma") == 0)
                return "Comma";
            return " - ";
            
        }

        /// <summary>
        /// Groups decoded tokens into messages, where each "Comma", "Read" or "Write" token closes
        /// the current message and starts a new one. For tokens Read(bit 10) Ack A0 Write(bit 40)
        /// Ack, this yields "Read Ack A0 " at 10 and "Write Ack " at 40. Tokens before the first
        /// marker form a message at index 0.
        /// </summary>
        public void ResetDataGridView(ref List<CaptureBytes> capBytes)
        {
            string cmdLine = "";
            int index = 0;
            msgs.Clear();
            for (int i = 0; i < capBytes.Count; i++)
            {
                int bitIndex = capBytes[i].bitIndex;
                string byteString = capBytes[i].byteString;
                if (byteString.Equals("Comma") || byteString.Equals("Read") || byteString.Equals("Write") )
                {
                    if (!cmdLine.Equals(""))
                    {
                        string stype = GetMessageType(cmdLine);
                        msgs.Add(new GridMsg(index, stype, cmdLine));
                        cmdLine = "";
                    }
                    index = bitIndex;
                }
                cmdLine = cmdLine + byteString + " ";
            }
            // Flushes the final message, which no later marker closed.
            if (!cmdLine.Equals("")){
                string stype = GetMessageType(cmdLine);
                msgs.Add(new GridMsg(index, stype, cmdLine));
            }
             
            // Row Index is the position in msgs rather than the bit index, so the selection
            // handler can look the message up again.
            ObservableCollection<GridRowItem> items = new ObservableCollection<GridRowItem>();
            for (int i = 0; i < msgs.Count; ++i)
            {
                GridRowItem item = new GridRowItem
                {
                    Index = i,
                    Type = msgs[i].type,
                    Messages = msgs[i].msg,
                };
                items.Add(item);
            }

            // set the binding source to the grid
            dataGrid1.DataContext = items;
        }

        private void dataGrid1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var row = dataGrid1.SelectedItem as GridRowItem;
            if (row != null)
            {
                // The bit index comes from the decoded bytes, so it is bounds-checked before
                // indexing _capBits.
                int index = this.msgs[row.Index].index;
                if (index < _capBits.Count)
                {
                    this.view1.NavToTimestamp(_capBits[index].timeStamp);
                }
            }
        }

        /// <summary>
        /// Opens a chosen .txt log, and cancelling the dialog leaves the current capture in place.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text documents (.txt)|*.txt";
            bool? result = dlg.ShowDialog();
            if (result == true)
                LoadCaptureFile(dlg.FileName);
        }
        /// <summary>
        /// Reads the log line by line: a header line selects which list the following lines go to,
        /// and lines before any header are ignored. Data lines split at the first space into two
        /// fields. Returns false after showing a message if any read or conversion throws, by which
        /// point the lists have already been cleared.
        /// </summary>
        bool ParseLogFile(string path)
        {
            try
            {
                if (System.IO.File.Exists(path) == true)
                {
                    // Clearing here means a new file fully replaces the previous capture.
                    _capBits.Clear();
                    _capBytes.Clear();
                    _malfBits.Clear();
                    _hpdBits.Clear();
                    _capCecBits.Clear();
                    _capCecBytes.Clear();
                    System.IO.StreamReader file = new System.IO.StreamReader(path);
                    string line = "";
                    int record = 0;
                    while ((file.EndOfStream == false))
                    {
                        line = file.ReadLine();
                        if (line.Equals("bits:"))
                            record = 1;
                        else if (line.Equals("bytes:"))
                            record = 2;
                        else if (line.Equals("malformed bits:"))
                            record = 3;
                        else if (line.Equals("hpd bits:"))
                            record = 4;
						else if (line.Equals("cec bits:"))
							record = 5;
						else if (line.Equals("cec bytes:"))
							record = 6;
                        else
                        {
                            int spaceLoc = line.IndexOf(" ");
                            string argv1 = "";
                            string argv2 = "" ;
                            // With no space, or a space at position 0, both fields stay empty, and
                            // every section except malformed bits then skips the line.
                            if (spaceLoc > 0) {
                                argv1 = line.Substring(0, spaceLoc);
                                argv2 = line.Substring(spaceLoc+1);
                            }
                            switch (record)
                            {
                                case 1:
                                case 5:
                                    if (spaceLoc > 0)
                                    {
                                        // Any positive first field means a high level, and the
                                        // second field is the 64-bit value passed first to
                                        // CaptureBits. For example, "1 2500" gives (2500, true).
                                        bool l = Convert.ToInt32(argv1) > 0;
                                        Int64 r = Convert.ToInt64(argv2);
                                        if (record == 1)
                                            _capBits.Add(new CaptureBits(r, l));
										else if (record == 5)
											_capCecBits.Add(new CaptureBits(r, l));
                                    }
                                    break;
                                case 2:
								case 6:
                                    if (spaceLoc > 0)
                                    {
                                        // Byte lines keep the text after the space verbatim as the
                                        // token, so "12 Read" gives bit index 12 and the token
                                        // Read.
                                        int l = Convert.ToInt32(argv1);
                                        if (record == 2)
											_capBytes.Add(new CaptureBytes(l, argv2));
										else if (record == 6)
											_capCecBytes.Add(new CaptureBytes(l, argv2));
                                    }
                                    break;
                                case 3:
                                    // Malformed-bit lines hold a single integer, so an empty or
                                    // non-numeric line rejects the whole file.
                                    _malfBits.Add(Convert.ToInt32(line));
                                    break;
                                case 4:
                                    if (spaceLoc > 0)
                                    {
                                        bool l = Convert.ToInt32(argv1) > 0;
                                        Int64 r = Convert.ToInt64(argv2);
                                        _hpdBits.Add(new CaptureBits(r, l));
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    file.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Not a valid eARC Log file!"+e.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Highlighting is toggled and then the view is redrawn so the change shows at once; the
        /// distance toggle below works the same way.
        /// </summary>
        private void checkBox2_Click(object sender, RoutedEventArgs e)
        {
            view1.ShowHighlightBits(checkBox2.IsChecked.Value);
            view1.Invalidate();
        }

        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            view1.ShowDistance(checkBox1.IsChecked.Value);
            view1.Invalidate();
        }

        private void checkBox3_Click(object sender, RoutedEventArgs e)
        {
            view1.EnterMesuringMode(checkBox3.IsChecked.Value);
        }

        /// <summary>
        /// Row shape bound to dataGrid1, where Index is the position in msgs.
        /// </summary>
        public class GridRowItem
        {
            public int Index { get; set; }
            public string Type { get; set; }
            public string Messages { get; set; }
        }
    }
}
