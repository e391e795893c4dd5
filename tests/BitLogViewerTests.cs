/*
 * Renders the BitLogViewer control to bitmaps and checks that loading capture bits and bytes draws
 * visible lanes, and that zooming or jumping to a timestamp changes the picture. Draw paints the
 * control off screen, LitColumns counts columns holding any bright pixel, and Hash fingerprints a
 * sampled pixel grid so two renders can be compared.
 */
using System.Collections.Generic;
using System.Drawing;
using BitLogViewer;
using Xunit;

namespace eARC.Tests
{
  public class BitLogViewerTests
  {
    static Bitmap Draw(UserControl1 view)
    {
      var bmp = new Bitmap(view.Width, view.Height);
      view.DrawToBitmap(bmp, new Rectangle(0, 0, view.Width, view.Height));
      return bmp;
    }

    /// <summary>
    /// A column counts once, at its first pixel whose R+G+B exceeds 120; for example (50,50,30)
    /// sums to 130 and lights the column, while (40,40,40) sums to exactly 120 and does not.
    /// </summary>
    static int LitColumns(Bitmap bmp)
    {
      int lit = 0;
      for (int x = 0; x < bmp.Width; x++)
        for (int y = 0; y < bmp.Height; y++)
        {
          Color c = bmp.GetPixel(x, y);
          if (c.R + c.G + c.B > 120) { lit++; break; }
        }
      return lit;
    }

    [Fact]
    public void CaptureIsDrawnAndZoomAndNavigationChangeIt()
    {
      var bits = new List<CaptureBits>();
      // 40 edges 2,000,000 ns apart from 1,000,000, alternating high and low, so the last lands at
      // 79,000,000.
      for (int i = 0; i < 40; i++) bits.Add(new CaptureBits(1000000L + i * 2000000L, i % 2 == 0));
      var bytes = new List<CaptureBytes> { new CaptureBytes(2, "0x74"), new CaptureBytes(10, "0xD0") };
      var hl = new List<int> { 4 };
      var view = new UserControl1 { Width = 600, Height = 240 };
      view.SetCaptureBits("Bits", ref bits);
      view.SetCaptureBytes("Bytes", ref bytes);
      view.SetHighlightBits(ref hl);
      view.ShowHighlightBits(true);
      view.ReSetView();

      Bitmap empty = Draw(new UserControl1 { Width = 600, Height = 240 });
      Bitmap first = Draw(view);
      Assert.True(LitColumns(first) > LitColumns(empty) + 100, "lanes are drawn");

      view.ZoomView(true, 150);
      Bitmap zoomed = Draw(view);
      // Resetting first means the moved render differs from the first only by the jump, not by the
      // zoom.
      view.ReSetView();
      view.NavToTimestamp(40000000L);
      Bitmap moved = Draw(view);
      Assert.NotEqual(Hash(first), Hash(zoomed));
      Assert.NotEqual(Hash(first), Hash(moved));
    }

    static long Hash(Bitmap bmp)
    {
      long h = 17;
      for (int x = 0; x < bmp.Width; x += 3)
        for (int y = 0; y < bmp.Height; y += 3)
          h = h * 31 + bmp.GetPixel(x, y).ToArgb();
      return h;
    }
  }
}
