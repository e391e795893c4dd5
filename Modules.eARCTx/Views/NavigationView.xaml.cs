using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Modules.eARCTx.Views
{
    /// <summary>
    /// The Tx test tree the module puts into the shell's navigation region: one row per entry of
    /// eARCTxModule.GetTestItems() with a result icon, a check box that selects the item for the
    /// run, and the item name. Depth comes from ID &amp; 0xF00 (0x100 group, 0x200 test, 0x300
    /// sub-test), so the list must put each parent before its children.
    /// </summary>
    public partial class NavigationView : TreeViewItem
    {
        public static Modules.eARCRx.TestItems[] pModule = eARCTxModule.GetTestItems();
        private TreeViewItem[] tvItm;
        public static CheckBox[] chkbox;
        public static Image[] img;
        /// <summary>Icons and check-box borders indexed by (int)TestResult, PASSED to INCONCLUSIVE.</summary>
        public static BitmapImage[] bitmap;
        public static Brush[] brush = { Brushes.Green, Brushes.Yellow, Brushes.Red, Brushes.Yellow, Brushes.Black };

        public NavigationView()
        {
            InitializeComponent();
            bitmap = new[] { "pass", "warn", "fail", "skip", "inconclusive" }
                .Select(n => new BitmapImage(new Uri(Environment.CurrentDirectory + "/Images/" + n + ".png"))).ToArray();
            tvItm = new TreeViewItem[pModule.Length];
            chkbox = new CheckBox[pModule.Length];
            img = new Image[pModule.Length];
            TreeViewItem[] lastAtDepth = new TreeViewItem[4];
            for (int i = 0; i < pModule.Length; i++)
            {
                int depth = (pModule[i].ID & 0xF00) >> 8;
                img[i] = new Image { Visibility = Visibility.Hidden };
                chkbox[i] = new CheckBox { IsChecked = pModule[i].IsSelected, BorderBrush = Brushes.LightGray };
                chkbox[i].Click += OnCheckClick;
                DockPanel row = new DockPanel();
                row.Children.Add(img[i]);
                row.Children.Add(chkbox[i]);
                row.Children.Add(new ContentPresenter { Content = pModule[i].ItemName });
                tvItm[i] = new TreeViewItem { Header = row, Tag = typeof(HomeView) };
                ItemsControl parent = (depth > 1 && depth < 4 && lastAtDepth[depth - 1] != null) ? lastAtDepth[depth - 1] : this;
                parent.Items.Add(tvItm[i]);
                if (depth < 4)
                    lastAtDepth[depth] = tvItm[i];
            }
            IsExpanded = true;
        }

        /// <summary>The shell's Start button: starts or stops the run through HomeView.</summary>
        public void RunTest()
        {
            HomeView.StartTestClick();
        }

        /// <summary>
        /// Selecting a test (the event bubbles up from it) or the root sets the module's focus item
        /// (-1 for the root) and shows its description.
        /// </summary>
        private void OnSelected(object sender, RoutedEventArgs e)
        {
            int i = Array.IndexOf(tvItm, e.OriginalSource);
            eARCTxModule.SetFocusItem(i);
            RichTextBox rtbx = eARCTxModule.GetControlHandler() as RichTextBox;
            if (rtbx != null)
            {
                rtbx.Document.Blocks.Clear();
                rtbx.AppendText(i < 0 ? "eARC Transmitter Test" : string.Format("Item <{0}>: {1}\r\n", pModule[i].ItemName, pModule[i].ItemDesc));
            }
        }

        /// <summary>
        /// A click sets the item and everything below it; then each parent shows checked when all
        /// its children are, unchecked when none is, and indeterminate otherwise. IsSelected follows
        /// each box (run_tx runs the items whose IsSelected is true).
        /// </summary>
        private void OnCheckClick(object sender, RoutedEventArgs e)
        {
            int i = Array.IndexOf(chkbox, sender);
            bool on = chkbox[i].IsChecked == true;
            for (int j = i; j < pModule.Length && (j == i || (pModule[j].ID & 0xF00) > (pModule[i].ID & 0xF00)); j++)
            {
                chkbox[j].IsChecked = on;
                pModule[j].IsSelected = on;
            }
            for (int k = pModule.Length - 1; k >= 0; k--)
            {
                int depth = pModule[k].ID & 0xF00;
                bool any = false;
                bool? state = null;
                for (int j = k + 1; j < pModule.Length && (pModule[j].ID & 0xF00) > depth; j++)
                {
                    if ((pModule[j].ID & 0xF00) != depth + 0x100)
                        continue;
                    state = (!any || state == chkbox[j].IsChecked) ? chkbox[j].IsChecked : null;
                    any = true;
                }
                if (any)
                {
                    chkbox[k].IsChecked = state;
                    pModule[k].IsSelected = state;
                }
            }
        }

        /// <summary>
        /// Shows an item's result (may be called from the test thread; it waits for the UI).
        /// NULL, or any code without an icon, clears the item back to its untested look.
        /// </summary>
        public static void SetResult(int ItmIndx, eARCBasic.Test_Cases.TestResult ResultStatus)
        {
            if (img == null || ItmIndx < 0 || ItmIndx >= img.Length)
                return;
            if (!img[ItmIndx].Dispatcher.CheckAccess())
            {
                img[ItmIndx].Dispatcher.Invoke(new Action(() => SetResult(ItmIndx, ResultStatus)));
                return;
            }
            int r = (int)ResultStatus;
            bool shown = r >= 0 && r < bitmap.Length;
            img[ItmIndx].Source = shown ? bitmap[r] : null;
            img[ItmIndx].Visibility = shown ? Visibility.Visible : Visibility.Hidden;
            chkbox[ItmIndx].BorderBrush = shown ? brush[r] : Brushes.LightGray;
        }
    }
}
