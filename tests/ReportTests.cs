/*
 * Builds HTML reports with HTMLReportEngine14 and checks the saved text. Save fills a core's
 * device fields, writes the report into a fresh folder and returns the file's contents; MakeReport
 * builds a three-row table of Item, Result and TestNum, an optional chart, and one test item
 * holding one passed trial and a total result.
 */
using System.Data;
using System.IO;
using eARCBasic;
using HTMLReportEngine14;
using Xunit;

namespace eARC.Tests
{
  public class ReportTests
  {
    static string Save(Report report)
    {
      var core = new eARCTE_core();
      // Each of these values must appear as its own table cell in the saved report.
      core.SetCompanyName("Acme");
      core.SetDeviceType("AVR");
      core.SetProductModelNumber("M-1");
      core.SetProductDescription("Receiver");
      core.SetSWFWRevision("2.3");
      string dir = Path.Combine(CoreTests.TempDir(), "Report_Acme_M-1");
      report.SaveReport(core, dir, "eARC_Report.html");
      return File.ReadAllText(Path.Combine(dir, "eARC_Report.html"));
    }

    static Report MakeReport(bool chart)
    {
      // The chart groups rows by Result and sums TestNum per group: two Passed rows and one Failed
      // give Passed 2 and Failed 1.
      var report = new Report { ReportTitle = "eARC Rx Report", ReportFont = "Arial", IncludeChart = chart,
        ChartTitle = "Test Result Statistic", ChartChangeOnField = "Result", ChartValueField = "TestNum", ChartLabelHeader = "Status" };
      report.ReportFields.Add(new Field("Item", "Item"));
      report.ReportFields.Add(new Field("Result", "Result"));
      var table = new DataTable("HDCP2xTestTbl");
      table.Columns.Add("Item"); table.Columns.Add("Result"); table.Columns.Add("TestNum", typeof(int));
      table.Rows.Add("HFR5-2-20", "Passed", 1);
      table.Rows.Add("HFR5-2-21", "Failed", 1);
      table.Rows.Add("HFR5-2-22", "Passed", 1);
      var set = new DataSet(); set.Tables.Add(table);
      report.ReportSource = set;
      // The item is keyed by 513, and the trial and total-result calls below must use the same key
      // to reach it.
      report.AddTestItem(513, "HFR5-2-20", "first", 20);
      report.AddTestTrial(513, _Test_Result.Passed, "/tmp/logs/HFR5-2-20_1.txt", null);
      report.SetTotalResult(513, _Test_Result.Passed);
      return report;
    }

    [Fact]
    public void ReportHoldsDeviceRowsChartAndTrialLinks()
    {
      string html = Save(MakeReport(true));
      Assert.Contains("<h1 class=\"title\">eARC Rx Report</h1>", html);
      foreach (string s in new[] { "Acme", "AVR", "M-1", "Receiver", "2.3" }) Assert.Contains("<td>" + s + "</td>", html);
      Assert.Contains("<td>HFR5-2-21</td><td class=\"failed\">Failed</td>", html);
      Assert.Contains("<th>Status</th>", html);
      // Passed holds 2 of 3 rows, so its bar shows 2/3 = 66.67%, rounded to one decimal as 66.7%.
      Assert.Matches("<td class=\"passed\">Passed</td><td class=\"barcell\">.*66.7%</td><td class=\"value\">2</td>", html);
      Assert.Contains("<td class=\"value\">1</td>", html);
      Assert.Contains("<a href=\"file:///tmp/logs/HFR5-2-20_1.txt\">HFR5-2-20_1.txt</a>", html);
      Assert.Contains("Total Result: <span class=\"passed\">Passed</span>", html);

      Assert.DoesNotContain("class=\"chart\"", Save(MakeReport(false)));
    }

    [Fact]
    public void TrialsStopAtTheMaximumAndRevertClearsThem()
    {
      // The third argument 1 allows one trial: the second AddTrial returns false and is not
      // counted.
      var item = new _TestItem("HFR5-2-20", "first", 1);
      Assert.True(item.AddTrial(_Test_Result.Passed, "a.txt", null));
      Assert.False(item.AddTrial(_Test_Result.Failed, "b.txt", null));
      Assert.Equal(1, item.TrialCnt);
      // RevertTrial leaves no trials here, so GetTrial(0) gives null and the total result falls
      // back to Incomplete.
      item.RevertTrial();
      Assert.Equal(0, item.TrialCnt);
      Assert.Null(item.GetTrial(0));
      Assert.Equal(_Test_Result.Incomplete, item.TotalResult);
    }
  }
}
