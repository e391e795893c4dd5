/*
 * Draws logic-capture data on a black WinForms control: up to three bit traces, byte labels under
 * them, and optional timestamp gaps and highlighted bit pairs. Callers hand over their lists
 * through the Set methods, which keep the references. Each paint maps a timestamp to a pixel
 * column as timeStamp / _zoomFactor + _offsetH. The wheel, ZoomView, NavToTimestamp, ReSetView and
 * mouse dragging only change those two values or the measurement state, and drawing happens only
 * in UserControl1_Paint. That handler fills point and text lists through CollectBitsBytes for the
 * first and third groups, builds the second group inline, and then draws everything inside one try
 * block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BitLogViewer
{
  /// <summary>
  /// One captured sample: its time, in the units that _zoomFactor divides, and the level the trace
  /// is drawn at from this sample on.
  /// </summary>
  public class CaptureBits
  {
    public long timeStamp;
    public bool level;
    public CaptureBits(long time, bool lvl) 
    { timeStamp = time; level = lvl; }
  }

  /// <summary>
  /// A label tied to a bit: bitIndex is the position in the matching CaptureBits list where
  /// byteString is drawn. CollectBitsBytes matches these in order, so bitIndex must strictly rise
  /// across the list. An entry that no bit index reaches stops all later labels from showing.
  /// </summary>
  public class CaptureBytes
  {
    public int bitIndex;
    public string   byteString;
    public CaptureBytes(int idx, string bStr) { bitIndex = idx; byteString = bStr; }
  }

  public class UserControl1 : UserControl
  {
    private System.ComponentModel.IContainer components = null;

    string _bitsTitle = "Bits";
    string _bytesTitle = "Bytes";
    string _bitsTitle2 = "Bits2";
    string _bitsTitle3 = "Bits3";
    string  _bytesTitle3 = "Bytes3";
    List<CaptureBits> _capBits;
    List<CaptureBytes> _capBytes;
    /// <summary>
    /// Each entry h marks the bit pair h and h+1. Entries must be ascending because
    /// CollectBitsBytes walks them with a single forward cursor.
    /// </summary>
    List<int>          _highlightBits;
    List<CaptureBits> _capBits2; 
    List<CaptureBits> _capBits3;
    List<CaptureBytes> _capBytes3;
    List<int> _highlightBits3; 

    bool _showDistances;
    bool _showHighlightBits;
    bool _inMeasuring;
    /// <summary>
    /// Pixel column of the gray navigation cursor; NavToTimestamp puts the chosen timestamp here.
    /// </summary>
    readonly int _zoomHoffsetBase    = 150;
    int _navPktOffset;
    int _offsetH;
    bool _mouseDown;
    int _mouseX;
    int _measureX0;
    bool _showMeasurement;


    Color _colorBits = Color.Chartreuse;
    Color _colorBytes = Color.DodgerBlue;
    Color _colorHlBits = Color.Red;
    Color _colorNavCursor = Color.Gray;
    Color _colorBits2 = Color.Gold;
    Color _colorMeasure = Color.Violet;
    Color _colorBits3 = Color.LightCoral;
    Color _colorBytes3 = Color.LightCoral;

    /// <summary>
    /// Timestamp units per pixel, so a larger value shows more time across the control. Zooming in
    /// halves it, zooming out doubles it, and ReSetView restores 100000.
    /// </summary>
    double _zoomFactor = 100000;

    public UserControl1()
    {
      InitializeComponent();
      this.MouseWheel   += new MouseEventHandler(UserControl1_MouseWheel);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.SuspendLayout();
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackColor = Color.Black;
      this.Name = "UserControl1";
      this.Size = new Size(585, 226);
      this.Paint += new PaintEventHandler(this.UserControl1_Paint);
      this.MouseDown += new MouseEventHandler(this.UserControl1_MouseDown);
      this.MouseMove += new MouseEventHandler(this.UserControl1_MouseMove);
      this.MouseUp += new MouseEventHandler(this.UserControl1_MouseUp);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Keeps the caller's list reference, not a copy, so later edits to that list appear on the
    /// next repaint. None of the Set methods invalidates, so the caller must trigger that repaint.
    /// </summary>
    public void SetCaptureBits(string bitsTitle, ref List<CaptureBits> capBits)
    {
      _bitsTitle = bitsTitle;
      _capBits = capBits;
    }

    public void SetCaptureBits2(string bitsTitle, ref List<CaptureBits> capBits)
    {
      _bitsTitle2 = bitsTitle;
      _capBits2 = capBits;
    }
    
    

    public void SetCaptureBytes(string bytesTitle, ref List<CaptureBytes> capBytes)
    {
      _bytesTitle = bytesTitle;
       _capBytes = capBytes;
    }

    public void SetHighlightBits(ref List<int> hlBits)
    {
      _highlightBits = hlBits;
    }

    public void SetCaptureBits3(string bitsTitle, ref List<CaptureBits> capBits)
    {
      _bitsTitle3 = bitsTitle;
      _capBits3 = capBits;
    }

    public void SetCaptureBytes3(string bytesTitle, ref List<CaptureBytes> capBytes)
    {
      _bytesTitle3 = bytesTitle;
      _capBytes3 = capBytes;
    }

    public void SetHighlightBits3(ref List<int> hlBits)
    {
      _highlightBits3 = hlBits;
    }

    public void ShowDistance(bool en)
    {
      _showDistances = en;
    }

    public void ShowHighlightBits(bool en)
    {
      _showHighlightBits = en;
    }

    /// <summary>
    /// While this is on, a drag shows a time measurement from the press column to the pointer
    /// instead of panning.
    /// </summary>
    public void EnterMesuringMode(bool en)
    {
      _inMeasuring   = en;
      if (en) this.Cursor = Cursors.Cross; else this.Cursor = Cursors.Default;
    }


    /// <summary>
    /// Returns to the initial view: timestamp 0 at pixel 0, at 100000 units per pixel.
    /// </summary>
    public void ReSetView()
    {
      _offsetH = 0;
      _zoomFactor = 100000;
      this.Invalidate();
    }

    /// <summary>
    /// Scrolls without zooming so that bitTimestamp lands on the navigation cursor column. Example:
    /// at zoom 100000, timestamp 2,000,000 maps to 20 px, so _offsetH becomes 130 and the bit is
    /// drawn at x = 150.
    /// </summary>
    public void NavToTimestamp(long bitTimestamp)
    {
      _navPktOffset     = _zoomHoffsetBase;
      _offsetH          = _navPktOffset - (int)(bitTimestamp / _zoomFactor);
      this.Invalidate();


    }
    

    private void UserControl1_MouseWheel(object sender, MouseEventArgs e)
    {
      ZoomView(e.Delta > 0, e.Location.X);
    }

    /// <summary>
    /// Zooms by a factor of two about originX and keeps the timestamp under that column fixed on
    /// screen. The wheel passes the pointer column, with a positive delta meaning zoom in.
    /// </summary>
    public void ZoomView(bool zoomIn, int originX)
    {
      double k;
      if (zoomIn)
      {
        // Zooming in stops once the factor is 4 or less; starting from 100000, repeated halving
        // ends at about 3.05 units per pixel. Zooming out has no limit.
        k = _zoomFactor > 4 ? 2 : 1;
      }
      else
      {
        k = 0.5;
      }
      _zoomFactor /= k;
      // Rescales the distance from originX to time zero. Example: with _offsetH 0 and originX 100,
      // zooming in moves a bit from 100 px to 200 px before the offset. _offsetH then becomes
      // -100, so the bit stays at 100.
      _offsetH = originX - (int)((originX - _offsetH) * k);
      if (originX == _zoomHoffsetBase)
      {
        _navPktOffset = _zoomHoffsetBase;
      }
      this.Invalidate();

    }

    /// <summary>
    /// Records the pointer column for panning and as the moving end of a measurement; in measuring
    /// mode the press column is also stored as the fixed start.
    /// </summary>
    private void UserControl1_MouseDown(object sender, MouseEventArgs e)
    {
      _mouseDown = true;
      _mouseX = e.Location.X;
      if (_inMeasuring)
      {
        _measureX0 = e.Location.X;
        _showMeasurement = true;
      }
      else
      {
        Cursor = Cursors.Hand;
      }
    }

    private void UserControl1_MouseUp(object sender, MouseEventArgs e)
    {
      _mouseDown = false;
      if (_inMeasuring)
      {
        _showMeasurement = false;
        Invalidate();
      }
      else
      {
        Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// While a button is held, pans by the horizontal movement since the last event, or, when
    /// measuring, only moves the measurement end. _mouseX is updated every time, so each move adds
    /// only its own step.
    /// </summary>
    private void UserControl1_MouseMove(object sender, MouseEventArgs e)
    {
      if (_mouseDown)
      {
        if (!_inMeasuring)
        {
          _offsetH += (e.Location.X - _mouseX);
        }
        _mouseX = e.Location.X;
        this.Invalidate();
      }
    }
    

    /// <summary>
    /// A string and the top-left point to draw it at, gathered before any drawing starts.
    /// </summary>
    struct Text2Draw
    {
      public Point point;
      public string text;

      public Text2Draw(Point pt, string txt) { point = pt; text = txt; }
    }
    struct Bits2Draw
    {
      public int      x;
      public bool     l;
      public Bits2Draw(int xIn, bool lIn) { x = xIn; l = lIn; }
    }
    /// <summary>
    /// Walks one bit list and its byte list once and turns them into screen data for the paint
    /// handler: polyline points for the trace, four points per highlighted pair, and labels for bit
    /// gaps, bytes and byte gaps. bitsY is the top of the trace band and bitsH its height, with
    /// high drawn at bitsY and low at bitsY + bitsH. Output lists are appended to, except that a
    /// timestamp below 100 clears the trace points.
    /// </summary>
    private void CollectBitsBytes(
        ref List<CaptureBits> capBits,
        ref List<CaptureBytes> capBytes,
        ref List<int> highlightBits,
        ref List<Point> bitsGroup,
        ref List<Point> bitsHighlight,
        ref List<Text2Draw> distanceBits,
        ref List<Text2Draw> bytesTexts,
        ref List<Text2Draw> distanceBytes,
        int bitsY, int bitsH, int bytesY,
        ref PaintEventArgs e
        )
    {
      // byteCnt and hlBitsCnt are cursors into capBytes and highlightBits that only move forward,
      // which is why both inputs must be sorted by bit index.
      int byteCnt = 0;
      int hlBitsCnt = 0;
      int prevByteIdx = -1;
      for (int j = 0; capBits != null && j < capBits.Count; j++)
      {
        bool haveByte = capBytes != null && byteCnt < capBytes.Count && capBytes[byteCnt].bitIndex == j;
        // A highlight entry h lights both bit h and bit h+1, and its cursor moves on after h+1.
        bool bitHighlighted = _showHighlightBits && highlightBits != null && hlBitsCnt < highlightBits.Count &&
            (highlightBits[hlBitsCnt] == j || highlightBits[hlBitsCnt] + 1 == j);
        int x = (int)(capBits[j].timeStamp / _zoomFactor) + _offsetH;
        // Each bit adds a vertical edge at its x from W, the opposite level, to L, its own level.
        // DrawLines then joins L to the next bit's W, which gives the flat part of the square wave
        // when levels alternate.
        int W = capBits[j].level ? bitsY + bitsH : bitsY;
        int L = capBits[j].level ? bitsY : bitsY + bitsH;
        // The first bit uses -1 as its previous x and the last bit uses Width + 1 as its next x,
        // so each counts as off screen on that side.
        int xPrev = j > 0 ? (int)(capBits[j - 1].timeStamp / _zoomFactor) + _offsetH : -1;
        int xNext = j + 1 < capBits.Count ? (int)(capBits[j + 1].timeStamp / _zoomFactor) + _offsetH : this.Width + 1;
        // Keeps a bit if it or a neighbour is on screen, or if its neighbours lie on both sides of
        // the control, so a long level still crosses the whole view. Bits further off are dropped
        // to keep the point list short.
        if ((xPrev >= 0 && xPrev <= this.Width) || (x >= 0 && x <= this.Width) || (xNext >= 0 && xNext <= this.Width) || (xPrev < 0 && xNext > this.Width))
        {
          // A bit that falls on the same pixel as both neighbours adds nothing visible and is
          // skipped.
          if (x != xPrev || x != xNext)
          {
            // A timestamp below 100 restarts the trace: earlier points are cleared, and the edge
            // is flattened to one point at the bit's own level.
            if (capBits[j].timeStamp < 100)
            {
              bitsGroup.Clear();
              W = L;
            }
            bitsGroup.Add(new Point(x, W));
            bitsGroup.Add(new Point(x, L));
          }
        }
        // Highlight points are added whether or not the bit is on screen, two per bit. A full
        // entry therefore yields four points, which the paint handler draws as edge, level, edge.
        if (bitHighlighted)
        {
          bitsHighlight.Add(new Point(x, W));
          bitsHighlight.Add(new Point(x, L));
          if (highlightBits[hlBitsCnt] + 1 == j) hlBitsCnt++;
        }
        // The bit-gap label shows the timestamp difference to the next bit, centred between the
        // two columns and in the middle of the band. It is kept only if it ends before the next
        // bit's column.
        if ((_showDistances) && (j < capBits.Count - 1))
        {
          int xNextX = (int)(capBits[j + 1].timeStamp / _zoomFactor) + _offsetH;
          string str = string.Format("{0}", capBits[j + 1].timeStamp - capBits[j].timeStamp);
          SizeF wh = e.Graphics.MeasureString(str, this.Font);
          int strX = x + (xNextX - x) / 2 - (int)(wh.Width / 2);
          int strY = bitsY + (bitsH) / 2 - (int)(wh.Height / 2);
          if (strX + wh.Width < xNextX)
            distanceBits.Add(new Text2Draw(new Point(strX, strY), str));
        }

        if (haveByte)
        {
          bytesTexts.Add(new Text2Draw(new Point(x, bytesY), capBytes[byteCnt].byteString));
          if (_showDistances)
          {
            // The byte gap is the time from the previous byte's bit to this one. It is drawn one
            // text height below the byte row, starting at the previous byte's column, and its X is
            // -1 when it would reach this byte.
            if (prevByteIdx != -1)
            {
              int lastByteX = (int)(capBits[prevByteIdx].timeStamp / _zoomFactor) + _offsetH;
              string str = string.Format("{0} ->", capBits[j].timeStamp - capBits[prevByteIdx].timeStamp);
              SizeF wh = e.Graphics.MeasureString(str, this.Font);
              int strX = lastByteX;
              int strY = bytesY + (int)wh.Height - 1;
              distanceBytes.Add(new Text2Draw(new Point(strX + wh.Width < x ? strX : -1, strY), str));
            } else {
              // The first byte gets an empty placeholder so that distanceBytes stays index-aligned
              // with bytesTexts, which the paint handler relies on.
              distanceBytes.Add(new Text2Draw(new Point(-1, -1), ""));
            }
          }
          byteCnt++;
          prevByteIdx = j;
        }

      }

    }

    private void UserControl1_Paint(object sender, PaintEventArgs e)
    {
      int bitsBytesHeight = Height;
      int width = Width;
      Point pText = new Point(width / 30, 20);
      Point pText2 = new Point(width / 30, 10 + bitsBytesHeight / 2);
      // Layout at the default 585 x 226 size: hBitsShow 56, bitsYtop 37, bytesY 150, bits2Ytop 96,
      // bits2Height 28, bytes3Y 180. The second and third groups share one band.
      int hBitsShow = bitsBytesHeight / 4; // bits top
      int bitsYtop = bitsBytesHeight / 6; // bits top
      int bytesY =  bitsBytesHeight / 6 + bitsBytesHeight / 2; // bytes text top
      int bits2Ytop =  bitsBytesHeight * 3 / 7;
      int bits2Height =  bitsBytesHeight / 8;
      int bits3Ytop = bits2Ytop;
      int bits3Height = bits2Height;
      int bytes3Y = bytesY + 30;

      e.Graphics.DrawString(_bitsTitle, this.Font, new SolidBrush(_colorBits), pText);
      e.Graphics.DrawString(_bytesTitle, this.Font, new SolidBrush(_colorBytes), pText2);

      // Gray navigation cursor at the column NavToTimestamp targets, from mid height up to one
      // sixth of the height.
      e.Graphics.DrawLine(new Pen(_colorNavCursor), new Point(_zoomHoffsetBase, bitsBytesHeight / 2), new Point(_zoomHoffsetBase, bitsBytesHeight / 6));

      List<Point> bitsGroup = new List<Point>();
      List<Point> bitsHighlight = new List<Point>();
      List<Text2Draw> distanceBits = new List<Text2Draw>();
      List<Text2Draw> bytesTexts = new List<Text2Draw>();
      List<Text2Draw> distanceBytes = new List<Text2Draw>();

      // hBitsShow goes in as the band top and bitsYtop as its height, so the first trace spans
      // from Height/4 to Height/4 + Height/6.
      CollectBitsBytes(ref _capBits, ref _capBytes, ref _highlightBits, ref bitsGroup, ref bitsHighlight, 
        ref distanceBits, ref bytesTexts, ref distanceBytes, hBitsShow, bitsYtop, bytesY, ref e
        );

      List<Point> bitsGroup3 = new List<Point>();
      List<Point> bitsHighlight3 = new List<Point>();
      List<Text2Draw> distanceBits3 = new List<Text2Draw>();
      List<Text2Draw> bytesTexts3 = new List<Text2Draw>();
      List<Text2Draw> distanceBytes3 = new List<Text2Draw>();

      CollectBitsBytes(ref _capBits3, ref _capBytes3, ref _highlightBits3, ref bitsGroup3, ref bitsHighlight3,
        ref distanceBits3, ref bytesTexts3, ref distanceBytes3, bits3Ytop, bits3Height, bytes3Y, ref e
        );


      // The second group is not filtered by visibility: each bit with a timestamp of 100 or more
      // becomes a pair of points, an edge from the opposite level to its own.
      List<Point> bitsGroup2 = new List<Point>();
      for (int j = 0; _capBits2 != null && j < _capBits2.Count; j++)
      {
        if (_capBits2[j].timeStamp < 100) continue;
        int x = (int)(_capBits2[j].timeStamp / _zoomFactor) + _offsetH;
        int W = _capBits2[j].level ? bits2Ytop + bits2Height : bits2Ytop;
        int L = _capBits2[j].level ? bits2Ytop : bits2Ytop + bits2Height;
        bitsGroup2.Add(new Point(x, W));
        bitsGroup2.Add(new Point(x, L));
      }

      
      // Any drawing error is shown as text on the control rather than left to escape the paint handler.
      try
      {
        // draw BITS group
        if (bitsGroup.Count > 0)
          e.Graphics.DrawLines(new Pen(_colorBits), bitsGroup.ToArray());
        
        int prevByteX = -1;
        for (int j = 0; j < bytesTexts.Count; j++)
        {
          Point p = bytesTexts[j].point;
          // A byte label is skipped if it would start at or before the right end of the last drawn
          // label, and its gap label is skipped with it; measured text widths set that end.
          if (p.X > prevByteX)
          {
            e.Graphics.DrawString(bytesTexts[j].text, this.Font, new SolidBrush(_colorBytes), bytesTexts[j].point);
            if (_showDistances)
            {
              Point pDist = distanceBytes[j].point;
              if (pDist.X != -1)
                e.Graphics.DrawString(distanceBytes[j].text, this.Font, new SolidBrush(_colorBytes), distanceBytes[j].point);
            }
            int textWidth = (int)(e.Graphics.MeasureString(bytesTexts[j].text, this.Font).Width);
            prevByteX = bytesTexts[j].point.X + textWidth;
          }
        }

        if (_showDistances)
        {
          for (int j = 0; j < distanceBits.Count; j++)
          {
            e.Graphics.DrawString(distanceBits[j].text, this.Font, new SolidBrush(_colorBits), distanceBits[j].point);
          }
        }

        // Highlight points come in fours, one group per entry; a trailing incomplete group is not
        // drawn.
        if (_showHighlightBits)
          for (int j = 0; j + 3 < bitsHighlight.Count; j += 4)
          {
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight[j], bitsHighlight[j + 1]);
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight[j + 1], bitsHighlight[j + 2]);
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight[j + 2], bitsHighlight[j + 3]);
          }

        if (bitsGroup2.Count > 0)
        {
          if (bitsGroup2.Count % 2 != 0) throw new Exception("hpd bits drawing error!");
          for (int k = 0; k < bitsGroup2.Count; k += 2)
          {
            Point pStart = bitsGroup2[k];
            Point pEnd = bitsGroup2[k + 1];
            bool swap = (pStart.Y > pEnd.Y);
            // Each second-group bit becomes a smooth edge through five points. It runs from 8 px
            // before the column at the old level, through the midpoint at the column, to 8 px
            // after at the new level, bent 2 px toward the other level near each end.
            Point[] points = new Point[] {
              new Point(pStart.X - 8, pStart.Y),
              new Point(pStart.X - 4, swap ? pStart.Y - 2 : pStart.Y + 2), 
              new Point(pStart.X,     (pStart.Y + pEnd.Y) / 2), 
              new Point(pEnd.X + 4, swap ? pEnd.Y + 2 : pEnd.Y - 2),
              new Point(pEnd.X + 8,   pEnd.Y)
            };
            e.Graphics.DrawCurve(new Pen(_colorBits2, 2), points);
            // The title is drawn once, left of the first edge and just below the upper level.
            if (k == 0) e.Graphics.DrawString(_bitsTitle2, this.Font, new SolidBrush(_colorBits2), new Point(pStart.X - 30, Math.Min(pEnd.Y, pStart.Y) + 5));
          }
        }

        // The measurement needs at least two bits in the first group, and mouse up hides it again.
        if (_showMeasurement && _capBits != null && _capBits.Count > 1)
        {
          e.Graphics.DrawLine(new Pen(_colorMeasure), new Point(_measureX0, pText2.Y + 10), new Point(_measureX0, bitsBytesHeight / 6 + 5));
          e.Graphics.DrawLine(new Pen(_colorMeasure), new Point(_mouseX, pText2.Y + 10), new Point(_mouseX, bitsBytesHeight / 6 + 5));
          // delta points the arrowhead at the pointer, whichever side of the start it is on.
          int delta = _mouseX > _measureX0 ? 5 : -5;
          int W = pText2.Y + 10 - 5;
          e.Graphics.DrawLine(new Pen(_colorMeasure), new Point(_measureX0, W), new Point(_mouseX, W));
          e.Graphics.DrawLine(new Pen(_colorMeasure), new Point(_mouseX, W), new Point(_mouseX - delta, W - delta));
          e.Graphics.DrawLine(new Pen(_colorMeasure), new Point(_mouseX, W), new Point(_mouseX - delta, W + delta));
          // Pixel span times units per pixel, labelled ns. Example: a 40 px drag at 100000 gives
          // 4000000 ns, and dragging left gives a negative value.
          double interval = (_mouseX - _measureX0) * _zoomFactor; // ns
          string str = string.Format("{0} ns", interval);
          int textWidth = (int)(e.Graphics.MeasureString(str, this.Font).Width);
          e.Graphics.DrawString(str, this.Font, new SolidBrush(_colorMeasure), new Point((_mouseX + _measureX0 - textWidth) / 2, W));
        }


        // draw 3-rd BITS group
        if (bitsGroup3.Count > 0)
        {
          e.Graphics.DrawLines(new Pen(_colorBits3), bitsGroup3.ToArray());
          // The third title is placed past the last point, and only once the trace holds at least
          // two bits.
          if (bitsGroup3.Count > 3)
          {
            Point p3Group3 = new Point(bitsGroup3[bitsGroup3.Count - 1].X + 5, bits3Ytop + 5);
            e.Graphics.DrawString(_bitsTitle3, this.Font, new SolidBrush(_colorBits3), p3Group3);
          }
        }

        // The same overlap rule as the first group's labels, applied to the third group.
        prevByteX = -1;
        for (int j = 0; j < bytesTexts3.Count; j++)
        {
          Point p = bytesTexts3[j].point;
          if (p.X > prevByteX)
          {
            e.Graphics.DrawString(bytesTexts3[j].text, this.Font, new SolidBrush(_colorBytes3), bytesTexts3[j].point);
            if (_showDistances)
            {
              Point pDist = distanceBytes3[j].point;
              if (pDist.X != -1)
                e.Graphics.DrawString(distanceBytes3[j].text, this.Font, new SolidBrush(_colorBytes3), distanceBytes3[j].point);
            }
            int textWidth = (int)(e.Graphics.MeasureString(bytesTexts3[j].text, this.Font).Width);
            prevByteX = bytesTexts3[j].point.X + textWidth;
          }
        }

        if (_showDistances)
        {
          for (int j = 0; j < distanceBits3.Count; j++)
          {
            e.Graphics.DrawString(distanceBits3[j].text, this.Font, new SolidBrush(_colorBits3), distanceBits3[j].point);
          }
        }

        if (_showHighlightBits)
          for (int j = 0; j + 3 < bitsHighlight3.Count; j += 4)
          {
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight3[j], bitsHighlight3[j + 1]);
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight3[j + 1], bitsHighlight3[j + 2]);
            e.Graphics.DrawLine(new Pen(_colorHlBits), bitsHighlight3[j + 2], bitsHighlight3[j + 3]);
          }

      }
      catch (Exception ex)
      {
        e.Graphics.DrawString(ex.Message, this.Font, new SolidBrush(_colorHlBits), Point.Empty);
      }
    }
  }
}
