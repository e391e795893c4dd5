/*
 * Hosts the main window, whose content comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace CaptureViewer
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent(); 
        }
    }
}
