/*
 * Five decoder states, in order from idle to packet; internal only.
 */
namespace eARCBasic.Interfaces
{
    internal enum DecodeStates
    {
        DS_IDLE,
        DS_GOT_COMMA,
        DS_GOT_PREAMBLE,
        DS_GOT_SYNC,
        DS_PACKET
    }

}
