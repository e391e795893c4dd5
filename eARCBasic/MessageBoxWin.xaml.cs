/*
 * Shows one label per entry of the core's USB scan list and lets the user pick one by clicking it.
 * Each label keeps its list position in TabIndex. A click passes that index to SetSelectedScanItem
 * and ends the dialog with a true result, while the hover handlers only recolor the label. Without
 * a core, the window shows no labels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace eARCBasic
{
    public partial class MessageBoxWin : Window
    {
        /// <summary>
        /// May be null. The click handler uses it without a check, which works because labels are
        /// only created when it is not null.
        /// </summary>
        eARCTE_core g_TE_Core;

        public MessageBoxWin(eARCTE_core te_core)
        {
            InitializeComponent();
            g_TE_Core = te_core;

            if (g_TE_Core != null)
            {
                var UsbDUTList = g_TE_Core.GetUsbScanList();
                // Thickness is a struct, so each label gets its own copy of this margin.
                var margin = new Thickness(5, 2, 5, 2);
                for (int i = 0; i < UsbDUTList.Count; ++i)
                {
                    var lb = new Label();
                    // TabIndex doubles as the list index read back on click, so it must match the
                    // label's position in UsbDUTList.
                    lb.TabIndex = i;
                    lb.Margin = margin;
                    lb.Background = System.Windows.Media.Brushes.LightGray;
                    lb.Content = UsbDUTList[i];
                    lb.MouseEnter += MouseEnterEventHandler;
                    lb.MouseLeave += MouseLeaveEventHandler;
                    lb.MouseLeftButtonDown += MouseButtonDownEventHandler;
                    UsbDUTArea.Children.Add(lb);
                }
            }
        }

        private void MouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightGreen;
        }
        private void MouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            (sender as Label).Background = System.Windows.Media.Brushes.LightGray;
        }
        private void MouseButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            g_TE_Core.SetSelectedScanItem((sender as Label).TabIndex);
            // Setting DialogResult makes ShowDialog return true. WPF throws
            // InvalidOperationException here if the window was opened with Show instead of
            // ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
    }
}
