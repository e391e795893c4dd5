using System.Windows;

namespace eARCBasic.UserQueryDialog
{
    public static partial class ChannelAllocDialog
    {
        /// <summary>
        /// Asks the operator whether exactly the speakers of channel allocation ca sound; true
        /// for Yes.
        /// </summary>
        public static bool Ask(string instruction, int ca)
        {
            string speakers = (ca >= 0 && ca < CA2SpeakerStrings.Length) ? CA2SpeakerStrings[ca] : "?";
            return MessageBox.Show(string.Format("{0}\n\nChannel allocation 0x{1:x2}: [ {2} ]", instruction, ca, speakers),
                "Channel allocation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
