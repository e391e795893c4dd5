/*
 * Reads the capture file named by the first argument, turns each "level timestamp" line under its
 * "bits:" heading into a CaptureBits, and shows them in a UserControl1 filling a window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BitLogViewer;

// Example: shows the "bits:" section of a capture file (lines "level timestamp") in UserControl1.
static class Program
{
  [STAThread]
  static void Main(string[] args)
  {
    var bits = new List<CaptureBits>();
    bool inBits = false;
    foreach (string line in File.ReadAllLines(args[0]))
    {
      // A line ending in a colon starts a section; only "bits:" turns collection on.
      if (line.EndsWith(":")) { inBits = line == "bits:"; continue; }
      string[] f = line.Split(' ');
      // Lines without exactly two fields are skipped; any level above zero counts as true.
      if (inBits && f.Length == 2)
        bits.Add(new CaptureBits(Convert.ToInt64(f[1]), Convert.ToInt32(f[0]) > 0));
    }
    var view = new UserControl1 { Dock = DockStyle.Fill };
    view.SetCaptureBits("Bits", ref bits);
    view.ReSetView();
    var form = new Form { Text = "Capture: " + args[0], Width = 900, Height = 300 };
    form.Controls.Add(view);
    Application.Run(form);
  }
}
