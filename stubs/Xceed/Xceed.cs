// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit.dll): MessageBox, the PropertyGrid the settings pages use, the Zoombox namespace and the toolkit's xaml namespace.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>The toolkit's styled message box; the stand-in shows the WPF one.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }

        /// <summary>A null owner shows the box without an owner window.</summary>
        public static MessageBoxResult Show(Window owner, string messageText, string caption)
        {
            return owner == null ? System.Windows.MessageBox.Show(messageText, caption)
                                 : System.Windows.MessageBox.Show(owner, messageText, caption);
        }
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Grid that lists and edits the public properties of SelectedObject (grouped by [Category],
    /// labelled by [DisplayName]). The host's build of the grid has a Revert command that raises
    /// RevertEvent so the page can restore the defaults; the stand-in draws nothing.
    /// </summary>
    public class PropertyGrid : Control
    {
        public object SelectedObject { get; set; }

        public event ExecutedRoutedEventHandler RevertEvent;
    }
}

namespace Xceed.Wpf.Toolkit.Zoombox
{
    // Imported by Modules.eARCRx (eARCRxModule) but nothing in it is used; the namespace only has to exist.
    internal static class NamespaceDoc { }
}
