using System;
using System.Collections.Generic;
using System.Linq;

namespace eARCBasic.Interfaces
{
    /// # Class for transmitted DDC packet
    public class DDCPacketIter
    {
        public DDCPacketIter()
        {
            Type = PacketType.PT_NULL;
            Payload = 0;
        }

        public PacketType Type;         // packet type, defined as PacketType enum.
        public Byte Payload;            // Payload for current packet
    }

    /// # Class for transmitted DDC packet
    public class DDCPacket
    {
        public DDCPacket()
        {
            pktPre = new DDCPacketIter();
            pktPost = new DDCPacketIter();
        }

        public PacketType Type;     // packet type, defined as PacketType enum.
        public Byte Payload;        // Payload for current packet
        // following information only exist in message guarded by eARC.
        public Boolean BitRsvdWrong;      /// status found when transmitted                 // bit if packet's reserved bit is wrong
        public Boolean BitParityWrong;    /// status found when transmitted                 // bit if packet's parity bit is wrong
        public Boolean BitEccWrong;       /// status found when transmitted                 // bit if packet's ecc is wrong
        public PacketFrom From;     // packet is form RX or TX
        public Int64 TimeStamp;
        /// <summary>
        /// Span from the packet start through the CTX and turnover to the packet end.
        /// </summary>
        public Int64 Duration;      // packet's start - ctx+turn-over+packet - end
        /// <summary>
        /// Span from the packet start through the CTX and turnover, without the packet body;
        /// checked against the turnover minimum and response maximum.
        /// </summary>
        public Int64 RespTime;      // packet's start - ctx+turn-over - end
        public bool BitError;       // found its bits' size is not good.
        public bool TimingDiff;     // found its timing difference between Tnh+midpos from specification middle pos
        public bool IsValue;        // value defined as Specification described for system control + debugging
                                    // such as 4-bit string bit0:bit1:bit1:bit1 in heartbeat

        public bool IsTimeoutPkt;   /* @ V2.4.1 support ... */ // recognized as timeout packted in transferTask()
        /// <summary>
        /// Bit index where the packet begins; malformed-bit positions are compared against it.
        /// </summary>
        public int startBit;                      // start bit#

        public DDCPacketIter pktPre;
        public DDCPacketIter pktPost;
    }

    /// # Class for transmitted DDC packet
    // notice 1: the timing between different transactions are not exactly the same, but '100us' status
    /// field is certain.
    public class DDCTransaction
    {
        public TransType Type;      // Type defined as TransType enum
        public byte Command;
        public byte DeviceId;
        public byte Offset;
        public byte Value;
        public List<DDCPacket> Data;
        /// <summary>
        /// Heartbeat transactions record their start, others their end, so timestamps of different
        /// kinds are not directly comparable.
        /// </summary>
        public Int64 TimeStamp;     // for heart beat is the time when its packet starts. or else is the time when its packet ends.
                                    // due to sometimes heart beat and other packet change.
        public Boolean Completed;
        public Boolean TxTimeout;   // no TURNOVER packet got
        public Boolean RxTimeout;   // no respond packet got
        public Boolean RxInvalid;   // respond not begin at CTX, or not end with odd parity
    }

    /// # Class for transmitted message.
    public class CommonMessage
    {
        public MessageType Type;                    // define message type.
        public List<DDCTransaction> Packets;
        public Int64 TimeStamp;                     // timestamp of the packet, for heartbeat, is the time when the heartbeat packet complete.
        public int HeartBeatIndex;                  // index in decoder's HeartBeat message.
    }

    /// # Class for transmitted CEC packet
    public class CecTransaction
    {
        public Byte Payload;
        public Boolean Eom;
        public Boolean Ack;
        public Int64 TimeStamp;
        public Boolean Completed;
    }

    /// # Class for transmitted CEC Message
    public class CecMessage
    {
        public List<CecTransaction> Packets;
        public Int64 TimeStamp;
        public Boolean Completed;
        public int StartBitIndex;
        public string DecodedString;
    }

    // @ eARC descryption 4.0 (final)
    public class CapsBlock
    {
        public CapsBlock(byte id, byte len, List<byte> pl)
        {
            idByte = id;
            length = len;
            // Copies the list so later changes to the caller's list do not alter this block.
            payload = new List<byte>(pl.ToArray());
            illegal = false;
        }

        public byte idByte;
        public byte length;
        public List<byte> payload;
        public bool illegal;
    }

    // @ eARC descryption 4.0 (final)
    public class CapabilityAndStatus
    {
        public CapabilityAndStatus()
        {
            version = 0;
            blocks = new List<CapsBlock>();
            endMarker = 0;
            // The end marker starts out invalid until parsing sets it.
            endMarkerInvalid = true;
        }

        public byte version;
        public List<CapsBlock> blocks;
        public byte endMarker;
        public bool endMarkerInvalid;
    }
}
