namespace eARCBasic.Interfaces
{
    #region Compliance Analyzer Interfaces

    /// <summary>
    /// The enumeration of type of the packet type.
    /// </summary>
    public enum PacketType : int
    {
        /// <summary>
        /// Command packet
        /// </summary>
        PT_CMD = 0,

        /// <summary>
        /// Data packet
        /// </summary>
        PT_DATA = 1,

        /// <summary>
        /// Commas packet
        /// </summary>
        PT_COMMA = 2,

        /// <summary>
        /// NULL packet
        /// </summary>
        PT_NULL = 3,
    }

    /// <summary>
    /// The enumeration of the packet from source.
    /// </summary>
    public enum PacketFrom : int
    {
        /// <summary>
        /// The packet is from TX.
        /// </summary>
        PF_TX = 0,

        /// <summary>
        /// The packet is from RX.
        /// </summary>
        PF_RX = 1,
    }

    /// <summary>
    /// The enumeration of transfer type.
    /// </summary>
    public enum TransType : int
    {
        /// <summary>
        /// E-EDID (STB) command.
        /// </summary>
        TT_E_EDID = 0,

        /// <summary>
        /// HDCP command.
        /// </summary>
        TT_HDCP = 1,

        /// <summary>
        /// Commas transfer.
        /// </summary>
        TT_COMMAS = 2,

        /// <summary>
        /// Heartbeat-Read command.
        /// </summary>
        TT_HB_READ = 3,

        /// <summary>
        /// Heartbeat-Write command.
        /// </summary>
        TT_HB_WRITE = 4,

        /// <summary>
        /// Enhanced Return Channel-Read command.
        /// </summary>
        TT_ERX_READ = 5,

        /// <summary>
        /// Enhanced Return Channel-Write command.
        /// </summary>
        TT_ERX_WRITE = 6,

        /// <summary>
        /// The transfer type is unknown.
        /// </summary>
        TT_UNKNOWN = 7
    }

    /// <summary>
    /// The enumeration of bit error type for HDMI/ARC/e-ARC sideband channel.
    /// </summary>
    public enum PhyPktBitErrType : int
    {
        /// <summary>
        /// Type_Null is 0, so it is also the value of any field of this type that was never
        /// assigned.
        /// </summary>
        Type_Null = 0,

        Write_Opcode = 1,
        Write_DevID = 2,
        Write_Offset = 3,
        Write_Data = 4,
        Write_STOP = 5,
        Read_Opcode = 6,
        Read_DevID = 7,
        Read_Offset = 8,
        Read_CONT = 9,
        Read_STOP = 10
    }

    /// <summary>
    /// The enumeration of timeout type for HDMI/ARC/e-ARC sideband channel.
    /// </summary>
    public enum PhyPktTimeoutType : int
    {
        Type_Null = 0,

        /// <summary>
        /// Read members come before Write members here, the reverse of PhyPktBitErrType. A member
        /// name maps to a different number in each enum, so never convert between these enums by
        /// casting the integer.
        /// </summary>
        Read_Opcode = 1,
        Read_DevID = 2,
        Read_Offset = 3,
        Read_CONT = 4,
        Read_STOP = 5,
        Write_Opcode = 6,
        Write_DevID = 7,
        Write_Offset = 8,
        Write_Data = 9,
        Write_STOP = 10
    }

    /// <summary>
    /// The enumeration of NACK type for HDMI/ARC/e-ARC sideband channel.
    /// </summary>
    public enum PhyPktNackType : int
    {
        Type_Null = 0,

        /// <summary>
        /// Only the device ID, CONT and data stages have a NACK entry, and these numbers match none
        /// of the other sideband enums.
        /// </summary>
        Read_DevID = 1,
        Read_CONT = 2,
        Write_DevID = 3,
        Write_Data = 4,
    }

    /// <summary>
    /// The enumeration of the type for incorrect order of HDMI/ARC/e-ARC sideband channel.
    /// </summary>
    public enum PhyPktAbandonType : int
    {
        Type_Null = 0,

        /// <summary>
        /// Only the opcode, device ID and offset stages are listed for reads and writes. There are
        /// no data, CONT or STOP members.
        /// </summary>
        Write_Opcode = 1,
        Write_DevID = 2,
        Write_Offset = 3,
        Read_Opcode = 4,
        Read_DevID = 5,
        Read_Offset = 6
    }

    /// <summary>
    /// The enumeration of audio source for e-ARC transmitter.
    /// </summary>
    public enum StreamAudPath : int
    {
        /// <summary>
        /// The values are set explicitly, so the stored numbers stay fixed. Add new sources at the
        /// end rather than reordering.
        /// </summary>
        HDMI = 0,
        TOSLINK = 1,
        COAXIAL = 2,
        GPIO_SPDIF = 3,
        GPIO_I2S = 4,
        FPGA_SPDIF = 5,
        FPGA_I2S = 6,
        FPGA_PHY = 7
    }
    #endregion Compliance Analyzer Interfaces
}
