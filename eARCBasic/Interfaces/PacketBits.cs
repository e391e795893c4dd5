/*
 * Single-bit masks for a 16-bit packet word: parity, five ECC bits, eight payload bits, a reserved
 * bit, and CD in bit 15.
 */
namespace eARCBasic.Interfaces
{
    public enum PacketBits : int
    {
        PARITY = 0x0001,
        ECC_0 = 0x0002,
        ECC_1 = 0x0004,
        ECC_2 = 0x0008,
        ECC_3 = 0x0010,
        ECC_4 = 0x0020,
        PAYLD_0 = 0x0040,
        PAYLD_1 = 0x0080,
        PAYLD_2 = 0x0100,
        PAYLD_3 = 0x0200,
        PAYLD_4 = 0x0400,
        PAYLD_5 = 0x0800,
        PAYLD_6 = 0x1000,
        PAYLD_7 = 0x2000,
        RSVD = 0x4000,
        CD = 0x8000,
    }
}
