/*
 * Defines a bindable test-list entry whose selection, ID, name and description changes notify the
 * UI, plus a plain holder for a direction, function index and timeout. TestItems also exposes
 * ModelDisplay, a computed one-line summary that is re-announced with every notifying property
 * change.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using eARCBasic;
using Modules.eARCRx.Views;

namespace Modules.eARCRx
{
    public class TestItems : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so null is a third state; string formatting prints null as empty in
        /// ModelDisplay.
        /// </summary>
        private bool? _isSelected;
        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private int _ID;	//ID
        public int ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }

        private string _ItemName;	//_ItemName
        public string ItemName
        {
            get { return _ItemName; }
            set
            {
                _ItemName = value;
                OnPropertyChanged("ItemName");
            }
        }

        private string _ItemDesc; //_ItemDesc
        public string ItemDesc
        {
            get { return _ItemDesc; }
            set
            {
                _ItemDesc = value;
                OnPropertyChanged("ItemDesc");
            }
        }

        /// <summary>
        /// IsOutVideo and TestResult are set without notification, so bound views do not refresh
        /// when they change.
        /// </summary>
        private string _IsOutVideo;
        public string IsOutVideo
        {
            get { return _IsOutVideo; }
            set { _IsOutVideo = value; }
        }

        private string _TestResult;
        public string TestResult
        {
            get { return _TestResult; }
            set { _TestResult = value; }
        }


        public string ModelDisplay
        {
            get
            {
                // Pads the name-and-description pair to 20 characters so entries line up; for
                // ItemName "A" and ItemDesc "B" this gives "A B" plus 17 spaces, and longer text
                // is not cut.
                string tmpstr = string.Format("{0} {1}", ItemName, ItemDesc).PadRight(20);
                return string.Format("ID={0}: ItemDesc= {1}, IsSelected= {2}", ID, tmpstr, IsSelected);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                // ModelDisplay has no setter, so each change to its inputs raises it too; with no
                // subscribers neither event is raised.
                PropertyChanged(this, new PropertyChangedEventArgs("ModelDisplay"));
            }
        }
    }

    /// <summary>
    /// Holds plain values without change notification.
    /// </summary>
    public class ItemsFunc
    {
        private string _Dir;
        public string Dir
        {
            get { return _Dir; }
            set { _Dir = value; }
        }

        private RxFunc_Indx _Func_Indx;
        public RxFunc_Indx Func_Indx
        {
            get { return _Func_Indx; }
            set { _Func_Indx = value; }
        }

        private uint _TimeOut;
        public uint TimeOut
        {
            get { return _TimeOut; }
            set { _TimeOut = value; }
        }
    }
}
