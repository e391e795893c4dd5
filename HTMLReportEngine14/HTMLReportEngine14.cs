/*
 * Keeps the test outcomes shown in the report. Each _TestItem allocates a fixed number of
 * _TrialStruct slots when built and marks them all Incomplete with no log files. AddTrial fills
 * the slots in order, GetTrial reads back only the filled ones, and RevertTrial empties them
 * again. The item's overall result lives in TotalResult, which nothing in this file derives from
 * the trials.
 */
namespace HTMLReportEngine14
{
    /// <summary>
    /// Result of one trial or of a whole test item. The modules cast the same code to this and to
    /// eARCBasic.Test_Cases.TestResult, so the values follow its order (PASSED = 0 ... NULL = 5);
    /// the names are what ToString() gives and what the modules compare with ("Passed", ...).
    /// Incomplete stands for TestResult.NULL: not run, or no result yet.
    /// </summary>
    public enum _Test_Result
    {
        Passed = 0,
        Warning = 1,
        Failed = 2,
        Skipped = 3,
        Inconclusive = 4,
        Incomplete = 5
    }


    /// <summary>
    /// One column of the report table: the DataTable column to read and the header to show.
    /// </summary>
    public class Field
    {
        private string _fieldname;
        private string _headername;

        public Field(string fieldName, string headerName)
        {
            _fieldname = fieldName;
            _headername = headerName;
        }

        public string FieldName
        {
            get { return _fieldname; }
            set { _fieldname = value; }
        }
        public string HeaderName
        {
            get { return _headername; }
            set { _headername = value; }
        }
    }


    /// <summary>
    /// Outcome of one trial and the paths of its two log files; a slot that has not been filled
    /// stays Incomplete with both paths null.
    /// </summary>
    public class _TrialStruct
    {
        private _Test_Result _testresult;
        private string _logfile;
        private string _logfileEx;

        public _Test_Result TestResult
        {
            get { return _testresult; }
            set { _testresult = value; }
        }
        public string LogFile
        {
            get { return _logfile; }
            set { _logfile = value; }
        }
        public string LogFileEx
        {
            get { return _logfileEx; }
            set { _logfileEx = value; }
        }
    }   


	public class _TestItem
	{
        private string _itemname;
        private string _itemdesc;
        /// <summary>
        /// Count of filled slots, which is also the index AddTrial writes to next; AddTrial and
        /// RevertTrial keep it between 0 and _maxtrialcnt.
        /// </summary>
        private int _trialcnt;
        private int _maxtrialcnt;
        private _TrialStruct[] _trial;
        private _Test_Result _totalresult;

		public _TestItem( string itemname, string itemdesc, int maxtrial_count )
		{
			_itemname = itemname;
            _itemdesc = itemdesc;
            _maxtrialcnt = maxtrial_count;
            // A negative maxtrial_count makes this array creation throw OverflowException; zero
            // gives an empty array, so every AddTrial call returns false.
            _trial = new _TrialStruct[_maxtrialcnt];
            for (int i = 0; i < _maxtrialcnt; i++)
            {
                _trial[i] = new _TrialStruct();
                _trial[i].TestResult = _Test_Result.Incomplete;
                _trial[i].LogFile = null;
                _trial[i].LogFileEx = null;
            }
            _trialcnt = 0;
            _totalresult = _Test_Result.Incomplete;
		}


        public string ItemName
        {
            get { return _itemname; }
            set { _itemname = value; }
        }
        public string ItemDesc
        {
            get { return _itemdesc; }
            set { _itemdesc = value; }
        }
        public _Test_Result TotalResult
        {
            get { return _totalresult; }
            set { _totalresult = value; }
        }
        public int TrialCnt
        {
            get { return _trialcnt; }
            set { _trialcnt = value; }
        }
        public int MaxTrialCnt
        {
            get { return _maxtrialcnt; }
            set { _maxtrialcnt = value; }
        }
        /// <summary>
        /// Stores the trial in the next free slot and advances the count; once all slots are used
        /// it returns false and changes nothing, so with a maximum of 3 the fourth call fails.
        /// </summary>
        public bool AddTrial(_Test_Result testresult, string logfile, string logfileEx)
        {
            if (_trialcnt >= _maxtrialcnt)
            {
                return false;
            }
            _trial[_trialcnt].TestResult = testresult;
            _trial[_trialcnt].LogFile = logfile;
            _trial[_trialcnt].LogFileEx = logfileEx;
            _trialcnt++;

            return true;
        }
        /// <summary>
        /// Resets every slot, not only the filled ones, and sets the count back to zero;
        /// TotalResult is left unchanged and the method always returns true.
        /// </summary>
        public bool RevertTrial()
        {
            for (int i = 0; i < _maxtrialcnt; i++)
            {
                _trial[i].TestResult = _Test_Result.Incomplete;
                _trial[i].LogFile = null;
                _trial[i].LogFileEx = null;
            }

            _trialcnt = 0;
            return true;
        }
        /// <summary>
        /// Returns the stored slot object itself, so changes made through it change the item; an
        /// index at or past the count gives null, while a negative index passes the check and
        /// throws IndexOutOfRangeException.
        /// </summary>
        public _TrialStruct GetTrial(int indx)
        {
            if (indx >= _trialcnt)
            {
                return null;
            }

            return _trial[indx];
        }
       
	}
}
