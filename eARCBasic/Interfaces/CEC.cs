namespace eARCBasic.Interfaces
{
    /// <summary>
    /// These are the 4-bit logical addresses 0 to 15; 15 is also the broadcast destination.
    /// </summary>
    public enum CEC_LA
    {
        TV = 0,		// Primary : TV1
	    RD1 = 1,	// Primary : Recording Device 1 (Audio Analyser)
	    RD2 = 2,	// Primary : Recording Device 2
	    TN1 = 3,	// Primary : Tuner 1
	    PD1 = 4,	// Playback Device 1
	    AS = 5,		// Audio System
	    TN2 = 6, 	// Secondary: Tuner 2
	    TN3 = 7,	// Secondary: Tuner 3
	    PD2 = 8,	// Secondary: Playback Device 2
	    RD3 = 9,	// Secondary: Recording Device 3
	    TN4 = 10,	// Secondary: Tuner 4
	    PD3 = 11,	// Secondary: Playback Device 3
	    Rs1 = 12,	// Reserved 1
	    Rs2 = 13,	// Reserved 2
	    SP = 14,	// Speaker / Audio System
	    UR = 15		// Un-registered / Broadcast
    }

    /// <summary>
    /// The values are opcode bytes sent on the CEC bus, so they must not be renumbered.
    /// </summary>
    public enum CEC_eARC_Cmd
    {
        Give_OSD_Name = 0x46,
        Set_OSD_Name = 0x47,
        System_Audio_Mode_Request = 0x70,
        Give_System_Audio_Mode = 0x71,
        Set_System_Audio_Mode = 0x72,
        Report_Audio_Status = 0x7a,
        Give_System_Audio_Mode_Status = 0x7d,
        Routing_Change = 0x80,
        Give_Physical_Address = 0x83,
        Report_Physical_Address = 0x84,
        Device_VendorID = 0x87,
        Give_Device_Vendor_ID = 0x8c,
        Get_CEC_Version = 0x9f,
        Request_Short_Audio_Descriptor = 0xa4,
        Initiate_ARC = 0xc0,
        Report_ARC_Initiated = 0xc1,	/* Means arc is initiated actually */
        Report_ARC_Terminated = 0xc2,	/* Not so much in use */
        Request_ARC_Initiation = 0xc3,	/* Sink -> Source */
        Request_ARC_Terminate = 0xc4,	/* Sink -> Source */
        Terminate_ARC = 0xc5			/* Source <-> Sink */
    }

}
