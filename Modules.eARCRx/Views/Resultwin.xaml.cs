/*
 * Shows a modal result-check window with a one-second countdown that closes it as accepted when it
 * runs out, unless the user pauses it or answers first. Abort and Continue close it with false or
 * true, and radio buttons pick one of four video outcomes. Each radio change and the final close
 * report the chosen outcome as an int through OnVideoCheckEvent, so a subscriber can read the last
 * choice even if the timer closed the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Modules.eARCRx.Views
{
    /// <summary>
    /// ResultWin.xaml 的互動邏輯
    /// </summary>
    public partial class ResultChkDialog : Window
    {
        /// <summary>
        /// Receives the outcome as the int value of _VideoTypeEnum, 0 to 3 in declaration order.
        /// </summary>
        public delegate void VideoCheckEvent(int VideoType);
        public event VideoCheckEvent OnVideoCheckEvent;

        enum _VideoTypeEnum
        {
            E_GoodVideoWithHDCP,
            E_VideoSnow,
            E_NoVideo,
            E_PartVideoMute,
        }

        /// <summary>
        /// True while the countdown runs; Timer_Click flips it to pause and resume.
        /// </summary>
        private bool TimeStartFlag = true;
        private DispatcherTimer DelayTimer = new DispatcherTimer();

        private int TimerCount = 60;
        
        /// <summary>
        /// Stays E_NoVideo when the constructor's default value matches no case, so the close event
        /// still reports a defined outcome.
        /// </summary>
        _VideoTypeEnum videotype = _VideoTypeEnum.E_NoVideo;

        // Default init
        public ResultChkDialog(bool bShowVideoChk, string title, int timercout = 60, int defVideotype= (int)_VideoTypeEnum.E_NoVideo)
        {
            InitializeComponent();
            this.DataContext = this;
            Title = title;
            TimerCount = timercout;
            // A negative count leaves the label as designed, and the first tick then closes the
            // window after about one second.
            if (TimerCount >= 0)
            {
                Timer.Content = string.Format("{0}s", TimerCount);
            }
            switch (defVideotype)
            {
                case (int)_VideoTypeEnum.E_GoodVideoWithHDCP:
                    GoodVideoWithHDCPBtn.IsChecked = true;
                    videotype = _VideoTypeEnum.E_GoodVideoWithHDCP;
                    break;
                case (int)_VideoTypeEnum.E_VideoSnow:
                    VideoSnowBtn.IsChecked = true;
                    videotype = _VideoTypeEnum.E_VideoSnow;
                    break;
                case (int)_VideoTypeEnum.E_NoVideo:
                    NoVideoBtn.IsChecked = true;
                    videotype = _VideoTypeEnum.E_NoVideo;
                    break;
                case (int)_VideoTypeEnum.E_PartVideoMute:
                    PartVideoMuteBtn.IsChecked = true;
                    videotype = _VideoTypeEnum.E_PartVideoMute;
                    break;
                default:
                    break;

            }


            // Hidden keeps the panel's layout space, so the window size does not change between
            // the two modes.
            if (bShowVideoChk)
            {
                VideoChkContainer.Visibility = Visibility.Visible;
            }
            else
            {
                VideoChkContainer.Visibility = Visibility.Hidden;
            }

            DelayTimer.Tick += new EventHandler(DelayTimer_Tick);
            DelayTimer.Interval = new TimeSpan(0, 0, 1);
            DelayTimer.Start();
        }

        /// <summary>
        /// With a start of 60 the label reads 60s and counts down to 0s, and the 61st tick takes
        /// the count to -1 and accepts the dialog; setting DialogResult needs the window to have
        /// been shown with ShowDialog.
        /// </summary>
        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            if (TimeStartFlag)
            {
                TimerCount -= 1;
                if (TimerCount < 0)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    Timer.Content = string.Format("{0}s", TimerCount);
                }
            }
        }

        private void Abort_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Timer_Click(object sender, RoutedEventArgs e)
        {
            // Pausing stops only the decrement; the timer keeps ticking, so resuming continues
            // from the shown value.
            TimeStartFlag = !TimeStartFlag;
            if (TimeStartFlag == false)
            {
                Timer.Background = Brushes.LightPink;
            }
            else
            {
                Timer.Background = Brushes.Transparent;
            }
        }
        /// <summary>
        /// Works out the choice from the sender's control name; a name outside the four leaves the
        /// previous outcome but still raises the event.
        /// </summary>
        public void VideoCheckHandler(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).Name == "GoodVideoWithHDCPBtn")
            {
                videotype = _VideoTypeEnum.E_GoodVideoWithHDCP;
            }
            else if ((sender as RadioButton).Name == "NoVideoBtn")
            {
                videotype = _VideoTypeEnum.E_NoVideo;
            }
            else if ((sender as RadioButton).Name == "PartVideoMuteBtn")
            {
                videotype = _VideoTypeEnum.E_PartVideoMute;
            }
            else if ((sender as RadioButton).Name == "VideoSnowBtn")
            {
                videotype = _VideoTypeEnum.E_VideoSnow;
            }
            if (OnVideoCheckEvent != null)
            {
                OnVideoCheckEvent((int)videotype);
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Stopping the timer here ends ticks after any kind of close, including the title-bar
            // close button, for which ShowDialog returns false.
            DelayTimer.Stop();
            if (OnVideoCheckEvent != null)
            {
                OnVideoCheckEvent((int)videotype);
            }
        }        
    }
}
