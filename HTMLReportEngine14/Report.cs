/*
 * Builds one HTML page in memory and writes it to disk. Callers set the title, font, report
 * fields, chart settings and ReportSource, and register test items and their trials by id.
 * SaveReport then reads Tables[0] and appends the head, the device table, the summary table, the
 * optional chart and the test details, in that order, before writing the file. Every value taken
 * from data or settings passes through Enc before it is inserted. Text equal to a _Test_Result
 * name is turned by ResultClass into a CSS class, which colours that cell or bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace HTMLReportEngine14
{
    /// <summary>
    /// HTML report of one test run: the title, the device under test, the first table of
    /// ReportSource, an optional chart, and each test item with its trials and log links.
    /// The modules keep one static Report and reuse it across runs, so AddTestItem with a known
    /// id starts that item afresh; items of earlier runs that are not added again stay in it.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// Callers fill this list through ReportFields, and its order sets the summary table's
        /// column order: HeaderName heads a column and FieldName picks the DataTable column.
        /// </summary>
        private List<Field> _reportfields;
        private string _reporttitle;
        private string _reportfont;
        private bool _includechart;
        private string _charttitle;
        private string _chartchangeonfield;
        private string _chartvaluefield;
        private string _chartlabelheader;
        private DataSet _reportsource;
        // Ids in the order first added; a re-added id keeps its place.
        private List<int> _itemids;
        /// <summary>
        /// Holds an entry for every id in _itemids, because AddTestItem is the only place that
        /// writes either collection, so WriteTestItems indexes it without checking.
        /// </summary>
        private Dictionary<int, _TestItem> _testitems;

        public Report()
        {
            _reportfields = new List<Field>();
            _itemids = new List<int>();
            _testitems = new Dictionary<int, _TestItem>();
            // The chart is off by default, and SaveReport writes the chart section only when
            // IncludeChart is set.
            _includechart = false;
        }


        public List<Field> ReportFields
        {
            get { return _reportfields; }
        }
        public string ReportTitle
        {
            get { return _reporttitle; }
            set { _reporttitle = value; }
        }
        public string ReportFont
        {
            get { return _reportfont; }
            set { _reportfont = value; }
        }
        public bool IncludeChart
        {
            get { return _includechart; }
            set { _includechart = value; }
        }
        public string ChartTitle
        {
            get { return _charttitle; }
            set { _charttitle = value; }
        }
        /// <summary>Column whose values are the chart's bars (one bar per distinct value).</summary>
        public string ChartChangeOnField
        {
            get { return _chartchangeonfield; }
            set { _chartchangeonfield = value; }
        }
        /// <summary>Column summed per bar; when empty or not in the table each row counts 1.</summary>
        public string ChartValueField
        {
            get { return _chartvaluefield; }
            set { _chartvaluefield = value; }
        }
        public string ChartLabelHeader
        {
            get { return _chartlabelheader; }
            set { _chartlabelheader = value; }
        }
        /// <summary>Only Tables[0] is written; a null or empty DataSet gives a table of headers only.</summary>
        public DataSet ReportSource
        {
            get { return _reportsource; }
            set { _reportsource = value; }
        }

        public void AddTestItem(int id, string itemName, string itemDesc, int maxTrialCount)
        {
            // A new _TestItem, not RevertTrial: maxTrialCount may differ from the earlier one.
            if (!_testitems.ContainsKey(id))
            {
                _itemids.Add(id);
            }
            // The indexer assignment replaces any earlier item with its trials and total result,
            // while the id keeps its original place in _itemids.
            _testitems[id] = new _TestItem(itemName, itemDesc, maxTrialCount);
        }
        public bool AddTestTrial(int id, _Test_Result result, string logFile, string logFileEx)
        {
            // False for an id never added, or once the item's trials are full.
            if (!_testitems.ContainsKey(id))
            {
                return false;
            }

            return _testitems[id].AddTrial(result, logFile, logFileEx);
        }
        public bool SetTotalResult(int id, _Test_Result result)
        {
            if (!_testitems.ContainsKey(id))
            {
                return false;
            }

            // Can be set before or after the trials are added, and the last call wins.
            _testitems[id].TotalResult = result;
            return true;
        }

        /// <summary>
        /// Creates folder and writes (overwrites) folder/fileName. The core is only read: the
        /// modules call this after TE_core.release(). IO errors are thrown to the caller.
        /// </summary>
        public void SaveReport(eARCBasic.eARCTE_core core, string folder, string fileName)
        {
            // table stays null when there is no source or it has no tables. WriteTable then writes
            // only the header row, and WriteChart writes only its header and a Total of 0.
            DataTable table = null;
            if (_reportsource != null && _reportsource.Tables.Count > 0)
            {
                table = _reportsource.Tables[0];
            }

            // core must not be null, since WriteDevice reads its properties. If any writer throws,
            // no file is created or changed, because the page is written only after it is fully
            // built.
            StringBuilder html = new StringBuilder();
            WriteHead(html);
            WriteDevice(html, core);
            WriteTable(html, table);
            if (_includechart)
            {
                WriteChart(html, table);
            }
            WriteTestItems(html);
            html.Append("</body>\r\n</html>\r\n");

            // CreateDirectory does nothing for an existing folder. UTF8Encoding(false) writes no
            // byte-order mark, which matches the meta charset declared in the head.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, fileName), html.ToString(), new UTF8Encoding(false));
        }


        private void WriteHead(StringBuilder html)
        {
            html.Append("<!DOCTYPE html>\r\n<html>\r\n<head>\r\n<meta charset=\"utf-8\">\r\n");
            html.Append("<title>" + Enc(_reporttitle) + "</title>\r\n");
            html.Append("<style>\r\n");
            html.Append("body { font-family: " + Enc(_reportfont) + ", sans-serif; font-size: 10pt; margin: 16px; }\r\n");
            html.Append("h1 { font-size: 18pt; margin-bottom: 2px; }\r\n");
            html.Append("h2 { font-size: 13pt; margin-top: 22px; border-bottom: 1px solid #999; }\r\n");
            html.Append("h3 { font-size: 11pt; margin: 14px 0 2px 0; }\r\n");
            html.Append("p { margin: 2px 0; }\r\n");
            html.Append("table { border-collapse: collapse; margin: 4px 0; }\r\n");
            html.Append("th, td { border: 1px solid #999; padding: 2px 8px; text-align: left; vertical-align: top; }\r\n");
            html.Append("th { background: #dde4ee; }\r\n");
            // ResultClass yields a lower-cased _Test_Result name or "other", so a result is
            // coloured only when its lower-cased name appears among these selectors.
            html.Append(".passed { background: #c6ebc6; } .warning { background: #fbe6a6; } .failed { background: #f4bcbc; }\r\n");
            html.Append(".skipped, .inconclusive { background: #e2e2e2; } .incomplete, .other { background: #f6f6f6; }\r\n");
            html.Append("div.bar { display: inline-block; height: 12px; margin-right: 6px; vertical-align: middle; background: #5b7fb8; }\r\n");
            html.Append("div.bar.passed { background: #3a9a3a; } div.bar.warning { background: #d9a400; } div.bar.failed { background: #c83232; }\r\n");
            html.Append("div.bar.skipped, div.bar.inconclusive, div.bar.incomplete { background: #8c8c8c; }\r\n");
            html.Append("td.barcell { width: 260px; }\r\n");
            html.Append("</style>\r\n</head>\r\n<body>\r\n");
            html.Append("<h1 class=\"title\">" + Enc(_reporttitle) + "</h1>\r\n");
            // The local time is formatted with the invariant culture, so the stamp looks the same
            // on any machine setting.
            html.Append("<p class=\"time\">Created " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "</p>\r\n");
        }

        private void WriteDevice(StringBuilder html, eARCBasic.eARCTE_core core)
        {
            html.Append("<h2>Device Under Test</h2>\r\n<table class=\"device\">\r\n");
            html.Append("<tr><th>Company</th><td>" + Enc(core.CompanyName) + "</td></tr>\r\n");
            html.Append("<tr><th>Device Type</th><td>" + Enc(core.DeviceType) + "</td></tr>\r\n");
            html.Append("<tr><th>Model Number</th><td>" + Enc(core.ModelNumber) + "</td></tr>\r\n");
            html.Append("<tr><th>Product Description</th><td>" + Enc(core.ProductDescription) + "</td></tr>\r\n");
            html.Append("<tr><th>SW/FW Revision</th><td>" + Enc(core.DeviceVersion) + "</td></tr>\r\n");
            html.Append("</table>\r\n");
        }

        private void WriteTable(StringBuilder html, DataTable table)
        {
            html.Append("<h2>Test Summary</h2>\r\n<table class=\"source\">\r\n<tr>");
            foreach (Field field in _reportfields)
            {
                // The header row is written even when table is null, so an empty report still
                // shows its columns.
                html.Append("<th>" + Enc(field.HeaderName) + "</th>");
            }
            html.Append("</tr>\r\n");

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    html.Append("<tr>");
                    foreach (Field field in _reportfields)
                    {
                        // A field naming no column gives an empty cell instead of an exception.
                        string text = "";
                        if (field.FieldName != null && table.Columns.Contains(field.FieldName))
                        {
                            // Convert.ToString turns DBNull into an empty string, and the
                            // invariant culture keeps numbers and dates independent of the
                            // machine's culture.
                            text = Convert.ToString(row[field.FieldName], CultureInfo.InvariantCulture);
                        }
                        // The colour match is exact and case-sensitive, since Enum.IsDefined
                        // compares names that way.
                        html.Append("<td" + ClassAttr(text) + ">" + Enc(text) + "</td>");
                    }
                    html.Append("</tr>\r\n");
                }
            }
            html.Append("</table>\r\n");
        }

        private void WriteChart(StringBuilder html, DataTable table)
        {
            // Bars in the order their value first appears in the table.
            List<string> labels = new List<string>();
            Dictionary<string, double> sums = new Dictionary<string, double>();
            // The sum over all rows, used as the denominator for every bar's percentage.
            double total = 0;

            if (table != null && _chartchangeonfield != null && table.Columns.Contains(_chartchangeonfield))
            {
                // Computed once before the loop. When it is false each row adds 1, so the chart
                // counts rows per label.
                bool hasValueField = !string.IsNullOrEmpty(_chartvaluefield) && table.Columns.Contains(_chartvaluefield);
                foreach (DataRow row in table.Rows)
                {
                    string label = Convert.ToString(row[_chartchangeonfield], CultureInfo.InvariantCulture);
                    double value = 1;
                    if (hasValueField)
                    {
                        // DBNull or text that is not a number adds 0.
                        double.TryParse(Convert.ToString(row[_chartvaluefield], CultureInfo.InvariantCulture),
                                        NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                    }
                    if (!sums.ContainsKey(label))
                    {
                        labels.Add(label);
                        sums[label] = 0;
                    }
                    // Rows with the same label accumulate into one bar. For example, labels A, B,
                    // A with values 2, 3, 1 give A = 3 and B = 3.
                    sums[label] += value;
                    total += value;
                }
            }

            html.Append("<h2>" + Enc(_charttitle) + "</h2>\r\n<table class=\"chart\">\r\n");
            html.Append("<tr><th>" + Enc(_chartlabelheader) + "</th><th>Percentage</th><th>Value</th></tr>\r\n");
            foreach (string label in labels)
            {
                // When total is 0 (no rows, or values summing to 0) every row shows 0%. Negative
                // values can push a percentage outside 0..100.
                double percent = (total > 0) ? sums[label] * 100.0 / total : 0;
                // The percentage is clamped to 0..100 and doubled, so bars span 0 to 200 px inside
                // the 260 px cell. For example, 3 of 8 rows gives 37.5%, which rounds to a 75 px
                // bar.
                int width = (int)Math.Round(Math.Max(0, Math.Min(100, percent)) * 2);
                html.Append("<tr><td" + ClassAttr(label) + ">" + Enc(label) + "</td>");
                // A label that is not a result name gets "bar other". div.bar outranks .other in
                // specificity, so such bars keep the default blue.
                html.Append("<td class=\"barcell\"><div class=\"bar " + ResultClass(label) + "\" style=\"width: " + width + "px\"></div>"
                            + percent.ToString("0.0", CultureInfo.InvariantCulture) + "%</td>");
                // Num prints at most two decimals, dropping trailing zeros.
                html.Append("<td class=\"value\">" + Num(sums[label]) + "</td></tr>\r\n");
            }
            html.Append("<tr><th>Total</th><th></th><th class=\"value\">" + Num(total) + "</th></tr>\r\n");
            html.Append("</table>\r\n");
        }

        private void WriteTestItems(StringBuilder html)
        {
            html.Append("<h2>Test Details</h2>\r\n");
            // Items appear in the order their ids were first added, not in id order.
            foreach (int id in _itemids)
            {
                _TestItem item = _testitems[id];
                // Enum ToString gives the member name, or the number for a value with no name,
                // which ResultClass then maps to "other".
                string total = item.TotalResult.ToString();

                // The anchor id is "item-" plus the numeric id, for example "item-12", so it is
                // unique as long as ids are.
                html.Append("<div class=\"item\" id=\"item-" + id + "\">\r\n");
                html.Append("<h3>" + Enc(item.ItemName) + "</h3>\r\n");
                html.Append("<p class=\"desc\">ID " + id + ": " + Enc(item.ItemDesc) + "</p>\r\n");
                html.Append("<p class=\"total\">Total Result: <span class=\"" + ResultClass(total) + "\">" + Enc(total) + "</span></p>\r\n");

                // An item with no trials still shows its heading and total result but no trials
                // table.
                if (item.TrialCnt == 0)
                {
                    html.Append("<p class=\"notrial\">No trials.</p>\r\n</div>\r\n");
                    continue;
                }

                html.Append("<table class=\"trials\">\r\n<tr><th>Trial</th><th>Result</th><th>Log File</th></tr>\r\n");
                for (int i = 0; i < item.TrialCnt; i++)
                {
                    // Trials are numbered from 1 in the order AddTrial stored them.
                    _TrialStruct trial = item.GetTrial(i);
                    string result = trial.TestResult.ToString();

                    html.Append("<tr><td>" + (i + 1) + "</td><td class=\"" + ResultClass(result) + "\">" + Enc(result) + "</td><td>");
                    html.Append(Link(trial.LogFile));
                    // A null LogFileEx adds nothing, while an empty string adds a second line
                    // showing "-".
                    if (trial.LogFileEx != null)
                    {
                        html.Append("<br>" + Link(trial.LogFileEx));
                    }
                    html.Append("</td></tr>\r\n");
                }
                html.Append("</table>\r\n</div>\r\n");
            }
        }


        private static string Enc(string text)
        {
            // Maps null to an empty string, so unset titles, fonts or core properties render as
            // empty text rather than throwing.
            return WebUtility.HtmlEncode(text ?? "");
        }

        // A _Test_Result name gives its CSS class ("passed", ...); anything else gives "other".
        private static string ResultClass(string text)
        {
            // Enum.IsDefined throws on a null string, hence the ?? "". It also checks names only,
            // so a numeric string such as "1" falls through to "other".
            if (Enum.IsDefined(typeof(_Test_Result), text ?? ""))
            {
                // text is non-null here, because an empty string never names an enum member.
                return text.ToLowerInvariant();
            }

            return "other";
        }

        // Table cells are coloured only when they hold a result name.
        private static string ClassAttr(string text)
        {
            string cls = ResultClass(text);
            // The result starts with a space, so callers append it directly after the tag name.
            return (cls == "other") ? "" : " class=\"" + cls + "\"";
        }

        private static string Num(double value)
        {
            // For example, 2.5 becomes "2.5", 3 becomes "3" and 1.234 becomes "1.23".
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Link(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "-";
            }

            return "<a href=\"" + Enc(new Uri(path).AbsoluteUri) + "\">" + Enc(Path.GetFileName(path)) + "</a>";
        }
    }
}
