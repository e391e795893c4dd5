/*
 * A lookup table of speaker layouts indexed by channel allocation code; Ask in the same partial
 * class reads it to show the operator which speakers a code drives, and shows "?" for any code
 * outside the table.
 */
namespace eARCBasic.UserQueryDialog
{
    /// <summary>
    /// The speakers of each CTA-861 channel allocation code 0x00 to 0x31, one comma-separated
    /// entry per channel, so the number of commas tells how many channels a code carries.
    /// </summary>
    public static partial class ChannelAllocDialog
    {
        /// <summary>
        /// The array index is the code itself, and the 50 entries cover 0x00 to 0x31; for example,
        /// 0x0B (11) reads "FL,FR,LFE,FC,RL,RR", whose five commas mean six channels.
        /// </summary>
        public static readonly string[] CA2SpeakerStrings = new string[]
        {
            "FL,FR", "FL,FR,LFE", "FL,FR,FC", "FL,FR,LFE,FC",
            "FL,FR,RC", "FL,FR,LFE,RC", "FL,FR,FC,RC", "FL,FR,LFE,FC,RC",
            "FL,FR,RL,RR", "FL,FR,LFE,RL,RR", "FL,FR,FC,RL,RR", "FL,FR,LFE,FC,RL,RR",
            "FL,FR,RL,RR,RC", "FL,FR,LFE,RL,RR,RC", "FL,FR,FC,RL,RR,RC", "FL,FR,LFE,FC,RL,RR,RC",
            "FL,FR,RL,RR,RLC,RRC", "FL,FR,LFE,RL,RR,RLC,RRC", "FL,FR,FC,RL,RR,RLC,RRC", "FL,FR,LFE,FC,RL,RR,RLC,RRC",
            "FL,FR,FLC,FRC", "FL,FR,LFE,FLC,FRC", "FL,FR,FC,FLC,FRC", "FL,FR,LFE,FC,FLC,FRC",
            "FL,FR,RC,FLC,FRC", "FL,FR,LFE,RC,FLC,FRC", "FL,FR,FC,RC,FLC,FRC", "FL,FR,LFE,FC,RC,FLC,FRC",
            "FL,FR,RL,RR,FLC,FRC", "FL,FR,LFE,RL,RR,FLC,FRC", "FL,FR,FC,RL,RR,FLC,FRC", "FL,FR,LFE,FC,RL,RR,FLC,FRC",
            "FL,FR,FC,RL,RR,FCH", "FL,FR,LFE,FC,RL,RR,FCH", "FL,FR,FC,RL,RR,TC", "FL,FR,LFE,FC,RL,RR,TC",
            "FL,FR,RL,RR,FLH,FRH", "FL,FR,LFE,RL,RR,FLH,FRH", "FL,FR,RL,RR,FLW,FRW", "FL,FR,LFE,RL,RR,FLW,FRW",
            "FL,FR,FC,RL,RR,RC,TC", "FL,FR,LFE,FC,RL,RR,RC,TC", "FL,FR,FC,RL,RR,RC,FCH", "FL,FR,LFE,FC,RL,RR,RC,FCH",
            "FL,FR,FC,RL,RR,FCH,TC", "FL,FR,LFE,FC,RL,RR,FCH,TC", "FL,FR,FC,RL,RR,FLH,FRH", "FL,FR,LFE,FC,RL,RR,FLH,FRH",
            "FL,FR,FC,RL,RR,FLW,FRW", "FL,FR,LFE,FC,RL,RR,FLW,FRW"
        };
    }
}
