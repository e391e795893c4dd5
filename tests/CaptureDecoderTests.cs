using System.Collections.Generic;
using System.IO;
using System.Linq;
using BitLogViewer;
using eARCBasic.Interfaces;
using Xunit;

namespace eARC.Tests
{
  public class CaptureDecoderTests
  {
    // Common-mode line as CaptureDecoder reads it (times in ns): each edge toggles the line; a 1 is two
    // 500 ns halves, a 0 one 1000 ns level. A comma is 1010101010; a packet is the preamble 111111, the
    // sync 0000 and a 16-bit word whose last bit (0) holds the line low until the next edge.
    class Line
    {
      public readonly List<CaptureBits> Edges = new List<CaptureBits>();
      public readonly List<int> Starts = new List<int>(); // first edge of the comma and of each packet
      long t = 1000000;
      bool hi;

      public Line Hold(int ns) { t += ns; hi = !hi; Edges.Add(new CaptureBits(t, hi)); return this; }

      Line Bits(int v, int n)
      {
        for (int b = n - 1; b >= 0; b--)
          if ((v >> b & 1) == 1) Hold(500).Hold(500); else Hold(1000);
        return this;
      }

      public Line Comma(int gap) { Starts.Add(Edges.Count); return Hold(gap).Bits(0x2AA, 10); }
      public Line Packet(int gap, int word) { Starts.Add(Edges.Count); return Hold(gap).Bits(0x3F0, 10).Bits(word >> 1, 15); }
    }

    // Word: bit 15 command flag, bit 14 reserved 0, bits 13..6 payload, bits 5..1 the CRC of bits 15..6 by x^5+x^4+x^2+1, bit 0 = 0.
    static int Word(int top10)
    {
      int r = top10 << 5;
      for (int b = 14; b >= 5; b--)
        if ((r >> b & 1) == 1) r ^= 0x35 << (b - 5);
      return top10 << 6 | r << 1;
    }

    const int Cmd = 0x200, Read = Cmd | 1, Write = Cmd | 2, Ack = Cmd | 4, Cont = Cmd | 0x10, Stop = Cmd | 0x20;
    // Heartbeat read of device 0x74 offset 0xD0: TX and RX packets alternate, the sink answers 0x09.
    static readonly int[] Heartbeat = { Read, Ack, 0x74, Ack, 0xD0, Ack, Cont, 0x09, Stop, Ack };

    // A comma, then the packets after ~10 us turnarounds (100 ns longer each, so each RespTime names its gap);
    // the word at xorAt gets two ECC bits flipped.
    static Line Exchange(int[] words, int xorAt = -1)
    {
      var line = new Line().Comma(1000);
      for (int k = 0; k < words.Length; k++) line.Packet(10000 + k * 100, Word(words[k]) ^ (k == xorAt ? 6 : 0));
      line.Hold(10000); // ends the last packet's final bit
      return line;
    }

    static List<CaptureBits> Decode(Line line)
    {
      var edges = line.Edges;
      CaptureDecoder.DecodeMessages(ref edges);
      return edges;
    }

    [Fact]
    public void HeartbeatReadIsDecodedAndSavedForTheViewer()
    {
      Line line = Exchange(Heartbeat);
      List<CaptureBits> edges = Decode(line);

      List<CommonMessage> msgs = CaptureDecoder.GetDecodeMessages();
      Assert.Equal(new[] { MessageType.MT_COMMAS, MessageType.MT_HEART_BEAT }, msgs.Select(m => m.Type).ToArray());
      Assert.Equal(edges[line.Starts[0]].timeStamp, msgs[0].TimeStamp);
      DDCTransaction hb = Assert.Single(msgs[1].Packets);
      Assert.Equal(TransType.TT_HB_READ, hb.Type);
      Assert.Equal(new[] { 0x74, 0xD0, 0x09, 1 }, new int[] { hb.DeviceId, hb.Offset, hb.Value, hb.Command });
      Assert.True(hb.Completed);
      Assert.False(hb.RxTimeout || hb.TxTimeout);
      Assert.Equal(edges[line.Starts[1]].timeStamp, msgs[1].TimeStamp);

      List<DDCPacket> pkts = CaptureDecoder.GetDecodePackets();
      Assert.Equal(11, pkts.Count);
      Assert.Equal(PacketType.PT_COMMA, pkts[0].Type);
      Assert.Same(pkts[0], msgs[0].Packets[0].Data[0]);
      Assert.Equal(pkts.Skip(1), hb.Data);
      for (int k = 0; k < Heartbeat.Length; k++)
      {
        DDCPacket p = pkts[k + 1];
        Assert.Equal(Heartbeat[k] >= Cmd ? PacketType.PT_CMD : PacketType.PT_DATA, p.Type);
        Assert.Equal((byte)Heartbeat[k], p.Payload);
        Assert.Equal(k % 2 == 0 ? PacketFrom.PF_TX : PacketFrom.PF_RX, p.From);
        Assert.Equal(line.Starts[k + 1], p.startBit);
        Assert.Equal(edges[p.startBit].timeStamp, p.TimeStamp);
        Assert.Equal(10000 + k * 100, p.RespTime); // the low gap before the packet
        Assert.Equal(k == 7, p.IsValue);
        Assert.False(p.BitEccWrong || p.BitParityWrong || p.IsTimeoutPkt);
      }
      Assert.Empty(CaptureDecoder.GetDecodeMalBits());

      var none = new List<CaptureBits>();
      CaptureDecoder.DecodeCECMessages(ref none);
      string path = Path.GetTempFileName();
      CaptureDecoder.SaveDecodeResult(ref edges, ref none, ref none, path);
      string[] lines = File.ReadAllLines(path);
      File.Delete(path);
      Assert.Equal(new[] { "bits:", "bytes:", "malformed bits:", "hpd bits:", "cec bits:", "cec bytes:" },
        lines.Where(l => l.EndsWith(":")));
      int bits = 1, bytes = bits + edges.Count + 1;
      // Bit lines as WaveDisplay.ParseLogFile reads them: "<level> <timestamp>", level > 0 is high.
      for (int i = 0; i < edges.Count; i++)
      {
        string[] f = lines[bits + i].Split(new[] { ' ' }, 2);
        Assert.Equal((edges[i].level, edges[i].timeStamp), (int.Parse(f[0]) > 0, long.Parse(f[1])));
      }
      Assert.Equal("bytes:", lines[bytes - 1]);
      var expect = new[] { "Comma", "Read", "Ack", "74", "Ack", "D0", "Ack", "Cont", "09", "Stop", "Ack" };
      Assert.Equal(expect.Select((s, k) => line.Starts[k] + " " + s), lines.Skip(bytes).Take(11));
      Assert.Equal("malformed bits:", lines[bytes + 11]);
    }

    [Theory]
    [InlineData(1, 13, 400, 12)] // the Read's first sync bit, a 0 on the high level, lasts 1400 ns
    [InlineData(3, 21, 500, 19)] // 0x74's bit 12, a 1 that starts low, has a 1000 ns second half
    [InlineData(1, 2, 200, 0)]   // the Read's first preamble 1 has a 700 ns low second half
    public void MalformedBitIsReportedAtTheEdgeThatStartsIt(int frame, int shiftFrom, int ns, int bitStart)
    {
      Line line = Exchange(Heartbeat);
      int s = line.Starts[frame];
      for (int i = s + shiftFrom; i < line.Edges.Count; i++) line.Edges[i].timeStamp += ns;
      Decode(line);
      Assert.Equal(new[] { s + bitStart }, CaptureDecoder.GetDecodeMalBits());
    }

    [Fact]
    public void WrongEccAndUnansweredReadAreFlagged()
    {
      // The offset 0xD0 goes out with two ECC bits flipped (one would break the parity); a last Read gets no answer.
      Decode(Exchange(Heartbeat.Concat(new[] { Read }).ToArray(), xorAt: 4));
      List<DDCPacket> pkts = CaptureDecoder.GetDecodePackets();
      Assert.Equal(new[] { 5 }, Enumerable.Range(0, pkts.Count).Where(k => pkts[k].BitEccWrong));
      Assert.Equal(new[] { 11 }, Enumerable.Range(0, pkts.Count).Where(k => pkts[k].IsTimeoutPkt));

      List<CommonMessage> msgs = CaptureDecoder.GetDecodeMessages();
      Assert.Equal(new[] { MessageType.MT_COMMAS, MessageType.MT_HEART_BEAT, MessageType.MT_UNKNOWN }, msgs.Select(m => m.Type).ToArray());
      Assert.Equal(0xD0, msgs[1].Packets[0].Offset);
      Assert.True(msgs[2].Packets[0].RxTimeout);
      Assert.False(msgs[2].Packets[0].Completed);
    }

    [Fact]
    public void WrittenValueOneIsDataNotANewCommand()
    {
      // Heartbeat write of 0x01: the data byte equals the Read code but is no command, so no side timed out.
      Decode(Exchange(new[] { Write, Ack, 0x74, Ack, 0xD1, Ack, 0x01, Ack, Stop, Ack }));
      DDCTransaction hb = CaptureDecoder.GetDecodeMessages()[1].Packets[0];
      Assert.Equal((TransType.TT_HB_WRITE, 1), (hb.Type, (int)hb.Value));
      Assert.True(hb.Completed);
      Assert.False(hb.RxTimeout || hb.TxTimeout);
      Assert.DoesNotContain(CaptureDecoder.GetDecodePackets(), p => p.IsTimeoutPkt);
    }
  }
}
