/*
 * Builds a three-level tree of test items under this root TreeViewItem and keeps each item's
 * checkbox, selection and result icon in step with the module's test list. The constructor reads
 * the list from eARCRxModule, groups entries by the 0xF00 bits of their ID, and stores each node's
 * controls in arrays that share the list's index. Checkbox handlers push a check or uncheck down
 * to descendants and up to ancestors, and write IsSelected back into the list. Static SetResult
 * and dialog methods use the same static arrays and marshal onto the UI thread, so test code on a
 * worker thread can report results and ask the operator questions once a view has been built.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using HTMLReportEngine14;

using eARCBasic;
using eARCBasic.Test_Cases;
using Xceed.Wpf.Toolkit;


namespace Modules.eARCRx.Views
{
    /// <summary>
    /// Interaction logic for NavigationView.xaml
    /// </summary>
    public partial class NavigationView : TreeViewItem
    {
        /// <summary>
        /// Loaded once when the type is first used and shared by every instance. The check handlers
        /// write each item's IsSelected flag back into these entries, and every array below uses
        /// the same index as this list.
        /// </summary>
        public static TestItems[] pModule = eARCRxModule.GetTestItems();
        private TreeViewItem[] tvItm;
        private DockPanel[] dkpanel;
        /// <summary>
        /// The checkbox, image, bitmap and brush arrays are static so the static SetResult and
        /// dialog methods can reach them without an instance. Each constructor run replaces them,
        /// so they hold the controls of the most recently built view.
        /// </summary>
        public static CheckBox[] chkbox;
        public static Image[] img;
        private Uri[] uri;
        public static BitmapImage[] bitmap;
        public static Brush[] brush;
        /// <summary>
        /// Set to false by an item's Selected handler and restored by the root's handler, so one
        /// selection is not reported twice.
        /// </summary>
        private static bool RootSelectEn = true;
        /// <summary>
        /// Works like RootSelectEn, for the Expanded events of items and the root.
        /// </summary>
        private static bool RootExpandEn = true;
        private ContentPresenter[] cntP;

        public NavigationView()
        {
            InitializeComponent();
            // With an empty list no arrays are created here, and the static methods that index img
            // have nothing to work on.
            if (pModule.Length > 0)
            {
                tvItm = new TreeViewItem[pModule.Length];
                dkpanel = new DockPanel[pModule.Length];
                chkbox = new CheckBox[pModule.Length];
                img = new Image[pModule.Length];
                cntP = new ContentPresenter[pModule.Length];

                // Icons are indexed by (int)TestResult, so the five slots must match the enum's
                // ordinals for PASSED, WARNING, FAILED, SKIPPED and INCONCLUSIVE.
                uri = new Uri[5];
                bitmap = new BitmapImage[5];
                // The icon paths are built from the process working directory, so the Images
                // folder must sit under whatever directory the process was started in.
                uri[(int)TestResult.PASSED] = new Uri(Environment.CurrentDirectory + @"/Images/pass.png");
                bitmap[(int)TestResult.PASSED] = new BitmapImage(uri[(int)TestResult.PASSED]);
                uri[(int)TestResult.WARNING] = new Uri(Environment.CurrentDirectory + @"/Images/warn.png");
                bitmap[(int)TestResult.WARNING] = new BitmapImage(uri[(int)TestResult.WARNING]);
                uri[(int)TestResult.FAILED] = new Uri(Environment.CurrentDirectory + @"/Images/fail.png");
                bitmap[(int)TestResult.FAILED] = new BitmapImage(uri[(int)TestResult.FAILED]);
                uri[(int)TestResult.SKIPPED] = new Uri(Environment.CurrentDirectory + @"/Images/skip.png");
                bitmap[(int)TestResult.SKIPPED] = new BitmapImage(uri[(int)TestResult.SKIPPED]);
                uri[(int)TestResult.INCONCLUSIVE] = new Uri(Environment.CurrentDirectory + @"/Images/inconclusive.png");
                bitmap[(int)TestResult.INCONCLUSIVE] = new BitmapImage(uri[(int)TestResult.INCONCLUSIVE]);
                
                // brush is read with the same (int)TestResult index as bitmap, so its fixed order
                // must match those ordinals too. For example, if FAILED is ordinal 2, a failed
                // item gets a red checkbox border.
                brush = new Brush[5] {Brushes.Green, Brushes.Yellow, Brushes.Red, Brushes.Yellow, Brushes.Black};
                // topIdx holds the index of the last top-level item and childIdx the last second-level
                // item, so each entry is attached to the nearest earlier parent. The list must
                // therefore put every parent before its children.
                int topIdx = 0;
                int childIdx = 0;
                for (int i = 0; i < pModule.Length; i++)
                {
                    // Only the level bits pick the node's depth. For example, ID 0x215 & 0xF00
                    // gives 0x200, a second-level item, and 256 is 0x100, the top level. Entries
                    // with any other level bits get no node.
                    switch (pModule[i].ID & 0xF00)
                    {
                        case 256:
                            tvItm[i] = new TreeViewItem();
                            dkpanel[i] = new DockPanel();
                            chkbox[i] = new CheckBox();
                            chkbox[i].IsThreeState = true;
                            // The same three handlers serve every checkbox. They find the sender's
                            // index by searching chkbox, so the controls must stay in these
                            // arrays.
                            chkbox[i].Checked += new RoutedEventHandler(HandleChecked);
                            chkbox[i].Unchecked += new RoutedEventHandler(HandleUnchecked);
                            chkbox[i].Indeterminate += new RoutedEventHandler(HandleThirdState);
                            chkbox[i].BorderBrush = Brushes.LightGray;
                            img[i] = new Image();
                            img[i].Source = bitmap[(int)TestResult.PASSED];
                            dkpanel[i].Children.Add(img[i]);
                            dkpanel[i].Children.Add(chkbox[i]);
                            cntP[i] = new ContentPresenter();
                            cntP[i].Content = pModule[i].ItemName;
                            dkpanel[i].Children.Add(cntP[i]);
                            tvItm[i].Header = dkpanel[i];
                            tvItm[i].Tag = typeof(HomeView);
                            tvItm[i].Selected += new RoutedEventHandler(RoutedSelectedEventHandler);
                            tvItm[i].Expanded += new RoutedEventHandler(OnExpanded);
                            topIdx = i;
                            // Top-level items hang off this root item. Children attach to
                            // tvItm[topIdx], which defaults to index 0 if no top-level entry has been
                            // seen yet.
                            this.AddChild(tvItm[i]);
                            break;
                        case 0x200:
                            tvItm[i] = new TreeViewItem();
                            dkpanel[i] = new DockPanel();
                            chkbox[i] = new CheckBox();
                            chkbox[i].IsThreeState = true;
                            chkbox[i].Checked += new RoutedEventHandler(HandleChecked);
                            chkbox[i].Unchecked += new RoutedEventHandler(HandleUnchecked);
                            chkbox[i].Indeterminate += new RoutedEventHandler(HandleThirdState);
                            // Item 0x215 is marked with a red background instead of the grey
                            // border. HandleChecked also disables it, so it cannot stay selected.
                            if (pModule[i].ID == 0x215)
                                chkbox[i].Background = Brushes.Red;
                            else
                                chkbox[i].BorderBrush = Brushes.LightGray;
                            img[i] = new Image();
                            img[i].Source = bitmap[(int)TestResult.PASSED];
                            dkpanel[i].Children.Add(img[i]);
                            dkpanel[i].Children.Add(chkbox[i]);
                            cntP[i] = new ContentPresenter();
                            cntP[i].Content = pModule[i].ItemName;
                            dkpanel[i].Children.Add(cntP[i]);
                            tvItm[i].Header = dkpanel[i];
                            tvItm[i].Tag = typeof(HomeView);
                            tvItm[i].Selected += new RoutedEventHandler(RoutedSelectedEventHandler);
                            tvItm[i].Expanded += new RoutedEventHandler(OnExpanded);
                            childIdx = i;
                            // Attaches to the most recent top-level node, which is why
                            // second-level entries must follow their parent in the list.
                            tvItm[topIdx].Items.Add(tvItm[i]);
                            break;

                        case 0x300:
                            tvItm[i] = new TreeViewItem();
                            dkpanel[i] = new DockPanel();
                            chkbox[i] = new CheckBox();
                            chkbox[i].IsThreeState = true;
                            chkbox[i].Checked += new RoutedEventHandler(HandleChecked);
                            chkbox[i].Unchecked += new RoutedEventHandler(HandleUnchecked);
                            chkbox[i].Indeterminate += new RoutedEventHandler(HandleThirdState);
                            chkbox[i].BorderBrush = Brushes.LightGray;
                            img[i] = new Image();
                            img[i].Source = bitmap[(int)TestResult.PASSED];
                            dkpanel[i].Children.Add(img[i]);
                            dkpanel[i].Children.Add(chkbox[i]);
                            cntP[i] = new ContentPresenter();
                            cntP[i].Content = pModule[i].ItemName;
                            dkpanel[i].Children.Add(cntP[i]);
                            tvItm[i].Header = dkpanel[i];
                            tvItm[i].Tag = typeof(HomeView);
                            tvItm[i].Selected += new RoutedEventHandler(RoutedSelectedEventHandler);
                            tvItm[i].Expanded += new RoutedEventHandler(OnExpanded);
                            // Third-level entries attach to the most recent second-level node held
                            // in childIdx.
                            tvItm[childIdx].Items.Add(tvItm[i]);
                            break;
                    }
                }
                // Icons are hidden until SetResult reports a result; the PASSED bitmap is only a
                // placeholder.
                for (int j = 0; j < pModule.Length; j++)
                {
                    img[j].Visibility = System.Windows.Visibility.Hidden;
                }
                // The root starts expanded so the top-level items are visible at once.
                this.IsExpanded = true;
            }
        }

        public void RunTest()
        {
            // The method is found by name with every binding flag, so renaming StartTestClick
            // breaks this lookup. Invoke passes no target and no arguments, so it can only reach a
            // static method that takes no parameters.
            var eventMethod = typeof(HomeView).GetMethod("StartTestClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (eventMethod != null)
            {
                eventMethod.Invoke(null, null);
            }
        }

        /// <summary>
        /// Finds the index of the selected node, tells the module which item has focus, and shows
        /// that item's name and description in the module's RichTextBox when one is supplied.
        /// </summary>
        private void RoutedSelectedEventHandler(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pModule.Length; i++)
            {
                if (((TreeViewItem)sender == tvItm[i]) && ((TreeViewItem)sender).IsSelected)
                {
                    // Clearing the flag tells RootRoutedSelectedEventHandler that an item has
                    // already handled this selection, so it will not replace the item text with
                    // the root text.
                    RootSelectEn = false;
                    eARCRxModule.SetFocusItem(i);
                    System.Windows.Controls.RichTextBox rtbx = eARCRxModule.GetControlHandler() as System.Windows.Controls.RichTextBox;
                    if(rtbx != null)
                    {
                        rtbx.Document.Blocks.Clear();
                        rtbx.AppendText(string.Format("Item <{0}>: {1}\r\n", pModule[i].ItemName, pModule[i].ItemDesc));
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// When no item has just been selected, this resets focus to -1, meaning no item, and shows
        /// the root caption. Otherwise it only restores the flag for the next selection.
        /// </summary>
        private void RootRoutedSelectedEventHandler(object sender, RoutedEventArgs e)
        {
            if (RootSelectEn)
            {
                eARCRxModule.SetFocusItem(-1);
                System.Windows.Controls.RichTextBox rtbx = eARCRxModule.GetControlHandler() as System.Windows.Controls.RichTextBox;
                if (rtbx != null)
                {
                    rtbx.Document.Blocks.Clear();
                    rtbx.AppendText("eARC Receiver Test");
                }
            }
            else
            {
                RootSelectEn = true;
            }
        }

        /// <summary>
        /// Can be called from a worker thread. In that case the dialog is run on the UI thread
        /// and the caller waits until it closes. A reply of No means the operator rejected the
        /// video state.
        /// </summary>
        public static MessageBoxResult ShowCheckVideoDlg(int index)
        {
            MessageBoxResult msgboxret = MessageBoxResult.Yes;
            // Dispatcher.CurrentDispatcher belongs to the calling thread. If its thread differs
            // from the one that owns the tree's controls, the message box is shown synchronously
            // through the controls' dispatcher, and the result is captured by the closure.
            if (img[0].Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
            {
                img[0].Dispatcher.Invoke(new Action(() =>
                {
                    // An IsOutVideo value of exactly "X" means the item expects no video, so the
                    // question asks the operator to confirm that there is no output.
                    msgboxret = Xceed.Wpf.Toolkit.MessageBox.Show(pModule[index].IsOutVideo == "X" ? "There should be no video output, is it right?" : "Should output correct video, is it right?", pModule[index].ItemName, MessageBoxButton.YesNo, MessageBoxImage.Question);
                }));
            }
            else
            {
                msgboxret = Xceed.Wpf.Toolkit.MessageBox.Show(pModule[index].IsOutVideo == "X" ? "There should be no video output, is it right?" : "Should output correct video, is it right?", pModule[index].ItemName, MessageBoxButton.YesNo, MessageBoxImage.Question);
            }
            return msgboxret;
        }

        /// <summary>
        /// TestResult.NULL clears the item back to its untested look. Any other value must be one
        /// of the five indexed results.
        /// </summary>
        public static void SetResult(int ItmIndx, TestResult ResultStatus)
        {
            // As in the dialog methods, a call from another thread is passed to the UI dispatcher
            // synchronously, so the icon is updated before SetResult returns.
            if(Thread.CurrentThread != img[ItmIndx].Dispatcher.Thread)
            {
                img[ItmIndx].Dispatcher.Invoke(new Action(() =>
                {
                    if (ItmIndx < pModule.Length)
                    {
                        if (ResultStatus != TestResult.NULL)
                        {
                            // The result ordinal selects both the icon and the border colour. For
                            // example, FAILED shows the fail bitmap and the brush stored at
                            // FAILED's index.
                            img[ItmIndx].Source = bitmap[(int)ResultStatus];
                            img[ItmIndx].Visibility = System.Windows.Visibility.Visible;
                            chkbox[ItmIndx].BorderBrush = brush[(int)ResultStatus];
                        }
                        else
                        {
                            // Hiding the image and putting back the PASSED placeholder and the
                            // grey border restores the state the constructor left.
                            img[ItmIndx].Visibility = System.Windows.Visibility.Hidden;
                            img[ItmIndx].Source = bitmap[(int)TestResult.PASSED];
                            chkbox[ItmIndx].BorderBrush = Brushes.LightGray;
                        }
                    }
                }));
            }
            else
            {
                if (ItmIndx < pModule.Length)
                {
                    if (ResultStatus != TestResult.NULL)
                    {
                        img[ItmIndx].Source = bitmap[(int)ResultStatus];
                        img[ItmIndx].Visibility = System.Windows.Visibility.Visible;
                        chkbox[ItmIndx].BorderBrush = brush[(int)ResultStatus];
                    }
                    else
                    {
                        img[ItmIndx].Visibility = System.Windows.Visibility.Hidden;
                        img[ItmIndx].Source = bitmap[(int)TestResult.PASSED];
                        chkbox[ItmIndx].BorderBrush = Brushes.LightGray;
                    }
                }
            }
        }

        /// <summary>
        /// Any item expanding clears RootExpandEn, so RootOnExpanded skips its next action for the
        /// same expansion.
        /// </summary>
        private void OnExpanded(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pModule.Length; i++)
            {
                if (((TreeViewItem)sender == tvItm[i]) && ((TreeViewItem)sender).IsExpanded)
                {
                    RootExpandEn = false;
                }
            }
        }

        /// <summary>
        /// A root expansion that did not come from an item selects the root node. When the flag was
        /// cleared by an item's expansion, this call only resets it.
        /// </summary>
        private void RootOnExpanded(object sender, RoutedEventArgs e)
        {
            if (RootExpandEn)
            {
                ((TreeViewItem)sender).IsSelected = true;
            }
            else
            {
                RootExpandEn = true;
            }
        }

        /// <summary>
        /// The box offers Yes and No, so the caller gets one of those results and not OK.
        /// </summary>
        public static MessageBoxResult ShowInfoDialog(int index, string showinfo)
        {
            MessageBoxResult msgboxret = MessageBoxResult.OK;
            if (img[0].Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
            {
                img[0].Dispatcher.Invoke(new Action(() =>
                {
                    msgboxret = Xceed.Wpf.Toolkit.MessageBox.Show(showinfo, pModule[index].ItemName, MessageBoxButton.YesNo, MessageBoxImage.Information);
                }));
            }
            else
            {
                msgboxret = Xceed.Wpf.Toolkit.MessageBox.Show(showinfo, pModule[index].ItemName, MessageBoxButton.YesNo, MessageBoxImage.Information);
            }
            return msgboxret;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Every handler is detached first because the code below sets IsChecked on many boxes.
        /// Without this, each change would fire these handlers again and start new scans before the
        /// current one finishes.
        /// </summary>
        public void HandleChecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pModule.Length; i++)
            {
                chkbox[i].Checked -= HandleChecked;
                chkbox[i].Unchecked -= HandleUnchecked;
                chkbox[i].Indeterminate -= HandleThirdState;
            }
            for (int i = 0; i < pModule.Length; i++)
            {
                if ((CheckBox)sender == chkbox[i])
                {
                    chkbox[i].IsChecked = true;
                    pModule[i].IsSelected = true;
                    tvItm[i].Focus();
                    // lvl holds the 0xF00 depth bits of the item being processed. It moves up one
                    // parent at a time as the scan climbs the tree.
                    uint lvl = (uint)pModule[i].ID & 0xF00;
                    // old is the value to give the parent: true while every sibling seen so far is
                    // checked, and null as soon as one is not, which makes the parent
                    // indeterminate.
                    bool? old = true;
                    bool bl = false;
                    while (!bl)
                    {
                        bl = true;
                        // The forward scan checks every deeper entry, meaning the item's
                        // descendants. At a sibling it continues only while that sibling is
                        // checked, and it stops at the first shallower entry, where the item's
                        // subtree ends.
                        for (int j = i + 1; j < pModule.Length; j++)
                        {
                            if (lvl < ((uint)pModule[j].ID & 0xF00))
                            {
                                chkbox[j].IsChecked = true;
                                pModule[j].IsSelected = true;
                            }
                            else if ((int)lvl == (pModule[j].ID & 0xF00))
                            {
                                if (chkbox[j].IsChecked ?? false)
                                    continue;
                                old = null;
                                break;
                            }
                            else
                                break;
                        }
                        // The backward scan tests the earlier siblings in the same way, skips
                        // deeper entries such as the siblings' children, and stops its test at the
                        // first shallower entry, which is the parent.
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if ((int)lvl == (pModule[j].ID & 0xF00))
                            {
                                if (old != null)
                                {
                                    if (chkbox[j].IsChecked ?? false)
                                        continue;
                                    old = null;
                                }
                                continue;
                            }
                            if (lvl > ((uint)pModule[j].ID & 0xF00))
                            {
                                // Once the result is mixed, every further ancestor also becomes
                                // indeterminate, so the scan keeps walking backward without
                                // restarting.
                                if (old == null)
                                {
                                    chkbox[j].IsChecked = old;
                                    pModule[j].IsSelected = old;
                                    lvl = (uint)pModule[j].ID & 0xF00;
                                    continue;
                                }
                                chkbox[j].IsChecked = old;
                                pModule[j].IsSelected = old;
                                lvl = (uint)pModule[j].ID & 0xF00;
                                // When all siblings are checked, the parent is checked and the
                                // loop repeats with the parent as the current item. Example: with
                                // IDs 0x101, 0x201 and 0x202, checking 0x202 while 0x201 is
                                // checked sets 0x101 checked, and the rerun from index 0 checks
                                // both children. If 0x201 is unchecked, 0x101 becomes
                                // indeterminate instead.
                                i = j;
                                bl = false;
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            for (int i = 0; i < pModule.Length; i++)
            {
                // These three IDs are forced to disabled, unchecked and unselected after every
                // change, so a parent check can never leave them selected.
                if ((pModule[i].ID == 0x215) || (pModule[i].ID == 0x20C) || (pModule[i].ID == 0x20D))
                {
                    chkbox[i].IsEnabled = false;
                    chkbox[i].IsChecked = false;
                    pModule[i].IsSelected = false;
                }
                chkbox[i].Checked += HandleChecked;
                chkbox[i].Unchecked += HandleUnchecked;
                chkbox[i].Indeterminate += HandleThirdState;
            }
        }
        /// <summary>
        /// The mirror of HandleChecked. The sender is cleared, its descendants are cleared, and
        /// parents become unchecked when all siblings are unchecked, or indeterminate when any
        /// sibling is not.
        /// </summary>
        public void HandleUnchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < pModule.Length; i++)
            {
                chkbox[i].Checked -= HandleChecked;
                chkbox[i].Unchecked -= HandleUnchecked;
                chkbox[i].Indeterminate -= HandleThirdState;
            }
            for (int i = 0; i < pModule.Length; i++)
            {
                if ((CheckBox)sender == chkbox[i])
                {
                    chkbox[i].IsChecked = false;
                    pModule[i].IsSelected = false;
                    tvItm[i].Focus();
                    uint lvl = (uint)pModule[i].ID & 0xF00;
                    bool? old = false;
                    bool bl = false;
                    while (!bl)
                    {
                        bl = true;
                        for (int j = i + 1; j < pModule.Length; j++)
                        {
                            if (lvl < ((uint)pModule[j].ID & 0xF00))
                            {
                                chkbox[j].IsChecked = false;
                                pModule[j].IsSelected = false;
                            }
                            else if ((int)lvl == (pModule[j].ID & 0xF00))
                            {
                                // Here a null IsChecked counts as not unchecked, so an
                                // indeterminate sibling makes the parent indeterminate.
                                if (!(chkbox[j].IsChecked ?? true))
                                    continue;
                                old = null;
                                break;
                            }
                            else
                                break;
                        }
                        for (int j = i - 1; j >= 0; j--)
                        {
                            if ((int)lvl == (pModule[j].ID & 0xF00))
                            {
                                if (old != null)
                                {
                                    if (!(chkbox[j].IsChecked ?? true))
                                        continue;
                                    old = null;
                                }
                                continue;
                            }
                            if (lvl > ((uint)pModule[j].ID & 0xF00))
                            {
                                if (old == null)
                                {
                                    chkbox[j].IsChecked = old;
                                    pModule[j].IsSelected = old;
                                    lvl = (uint)pModule[j].ID & 0xF00;
                                    continue;
                                }
                                chkbox[j].IsChecked = old;
                                pModule[j].IsSelected = old;
                                lvl = (uint)pModule[j].ID & 0xF00;
                                i = j;
                                bl = false;
                                break;
                            }
                        }
                    }
                    break;
                }
            }
            // Unlike HandleChecked, no items are forced to disabled here. The handlers are
            // attached again only after all the programmatic changes are done.
            for (int i = 0; i < pModule.Length; i++)
            {
                chkbox[i].Checked += HandleChecked;
                chkbox[i].Unchecked += HandleUnchecked;
                chkbox[i].Indeterminate += HandleThirdState;
            }
        }
        /// <summary>
        /// Handlers are detached while the code sets IsChecked to null, so this runs only when the
        /// box enters the third state some other way, such as a user click. That state is then
        /// handled as unchecking the item and its subtree.
        /// </summary>
        public void HandleThirdState(object sender, RoutedEventArgs e)
        {
            HandleUnchecked(sender, e);
        }
    }
}
