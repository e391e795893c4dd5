/*
 * Declares the shared enumerations and the callback struct used by the HDCP 2.x test code. It
 * covers protocol and bus identifiers, single-bit device and feature flags whose masks group those
 * bits per protocol, and logging and progress callbacks marshalled for unmanaged callers. It also
 * holds three contiguous step-index tables whose final member equals the number of entries before
 * it. The _TRIG_ symbol defined here applies only to conditional compilation within this file.
 */
#define _TRIG_
using CAUIF_CS;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;


namespace HDCP2xBasic
{
    /// <summary>
    /// PRO2_2 is the only member, so its value 0 is also the default of any uninitialised field of
    /// this type.
    /// </summary>
    public enum _E_HdcpProtocol
    {
        PRO2_2 = 0,
    }
    public enum _E_devName
    {
        HDMI, MHL
    }
   
    /// <summary>
    /// Each member other than None is a distinct single bit, so several bus types can be
    /// OR-combined into one value, and None (0) means no bit is set.
    /// </summary>
    public enum BusType
    {
        None    = 0,
        CBUS_1M = (1 << 0),
        bCBUS   = (1 << 1),
        eCBUS_D = (1 << 2),
        eCBUS_S = (1 << 3)
    };
    
    /// <summary>
    /// These values are single bits (1, 2, 4, 8), so a device can carry several roles in one
    /// combined value and each role is tested with a bitwise AND.
    /// </summary>
    public enum DeviceType
    {
       SOURCE  = 1<<0,
       SINK    = 1<<1,
       CABLE   = 1<<2,
       DONGLE  = 1<<3,
    }
    
    /// <summary>
    /// The bit layout is as follows: protocol selectors at bits 30 and 29, interface bits at 23/22
    /// (2.2) and 15/14 (1.4), test-role bits at 19–17 (2.2) and 11–9 (1.4), and bit 7 for
    /// HDCP2xTo1xRep.
    /// </summary>
    public enum _HDCP_Features
    {
        PRO_HDCP2_2     = (1 << 30),
        PRO_HDCP1_4     = (1 << 29),
    
        Inter2_2_HDMI   = (1 << 23),
        Inter2_2_MHL3   = (1 << 22),
    
        Test2_2_Receiver    = (1 << 19),
        Test2_2_Transmitter = (1 << 18),
        Test2_2_Repeater    = (1 << 17),
    
        /// <summary>
        /// Every operand is a distinct single bit, so this sum equals their bitwise OR.
        /// HDCP2xTo1xRep may be referenced before its declaration because enum members can refer to
        /// one another in any order. It is included in both masks, so a test against either mask
        /// matches it.
        /// </summary>
        PRO_HDCP2_2_Mask = PRO_HDCP2_2 + Inter2_2_HDMI + Inter2_2_MHL3 + Test2_2_Receiver + Test2_2_Transmitter + Test2_2_Repeater + HDCP2xTo1xRep,

        Inter1_4_HDMI = (1 << 15),
        Inter1_4_MHL  = (1 << 14),

        Test1_4_Receiver    = (1 << 11),
        Test1_4_Transmitter = (1 << 10),
        Test1_4_Repeater    = (1 << 9),
        
        PRO_HDCP1_4_Mask = PRO_HDCP1_4 + Inter1_4_HDMI + Inter1_4_MHL + Test1_4_Receiver + Test1_4_Transmitter + Test1_4_Repeater + HDCP2xTo1xRep,

        HDCP2xTo1xRep   = (1 << 7),
    };
   
    /// <summary>
    /// Bundles the two callbacks with the ICdfPtr handle, so that one value can be handed around as
    /// the test's host interface.
    /// </summary>
    public struct TestController
    {
        public TestController.LogFunc LoggingDelegate;
        public TestController.ReportProgress ReportingDelegate;
        public ICdfPtr Cdf;

        /// <summary>
        /// The Winapi convention and the LPWStr marshalling let native code call this delegate with
        /// a UTF-16 string pointer. Any delegate instance given to native code must stay referenced
        /// from managed code for as long as it may be called, or the garbage collector can reclaim
        /// it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate void LogFunc([MarshalAs(UnmanagedType.LPWStr)] string message, int loggingLevel);

        /// <summary>
        /// Called with a percentage; the int result is returned to the caller of the progress
        /// report.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        public delegate int ReportProgress(int progressPercentage);
    }

    /// <summary>
    /// These numbers differ from the private msg_indx numbering in hdcp2xTE_core (AKE_Init is 4
    /// here and 2 there), so a value of one enum cannot be cast to the other.
    /// </summary>
    public enum FuncList_Indx
    {
        Disconnect = 0,
        Connect = 1,
        HDCP_EN = 2,
        Null_message = 3,
        AKE_Init = 4,
        AKE_Send_Cert = 5,
        AKE_No_Stored_km = 6,
        AKE_Stored_km = 7,
        AKE_Send_rrx = 8,
        AKE_Send_H_prime = 9,
        AKE_Send_Pairing_Info = 10,
        LC_Init = 11,
        LC_Send_L_prime = 12,
        SKE_Send_Eks = 13,
        RepeaterAuth_Send_ReceiverID_List = 14,
        RTT_Ready = 15,
        RTT_Challenge = 16,
        RepeaterAuth_Send_Ack = 17,
        RepeaterAuth_Stream_Manage = 18,
        RepeaterAuth_Stream_Ready = 19,
        Receiver_AuthStatus = 20,
        AKE_Transmitter_Info = 21,
        AKE_Receiver_Info = 22,
        Not_yet = 23,
        Not_allowed = 24,
        check_hdcp_disable = 25,
        check_hdmi_video_running = 26,
        check_repeater = 27,
        clear_LC_Send_L_prime = 28,
        ftn_reset_side_info = 29,
        ftn_source_check_RxID_action = 30,
        ftn_source_check_repeater_action = 31,
        ftn_source_repeater_stream_manage = 32,
        ftn_sink_check_repeater = 33,
        ftn_wait_sink_ready_disconnected= 34,
        ftn_set_smng_parallel           = 35,
        ftn_set_lv_check_not_RCVList    = 36,
        ftn_wait_sink_done              = 37,
        ftn_wait_sink_done_reauth       = 38,
        ftn_sourceWsink_end             = 39,
        ftn_check_not_RepeaterAuth_Send_ReceiverID_List = 40,
        ftn_wait_sink_ready          = 41, 
        ftn_wait_connected_3C_22     = 42,
        reset_side_cr                = 43,
        check_repeater_end           = 44,
        wait_ms                      = 45,
        ftn_set_lv_skip_errormsg         = 46,
        ftn_video_on                     = 47,
        ftn_video_off                    = 48,

        /// <summary>
        /// SINK_END is 49, one past ftn_video_off, so inserting a step means renumbering every
        /// later member and SINK_END.
        /// </summary>
        SINK_END = 49,

    };
    /// <summary>
    /// Values run without gaps from 0 to 32, so sink_Func_Max (33) equals the number of entries
    /// before it.
    /// </summary>
    public enum SinkFunc_Indx
    {
        run_sink = 0,
        sink_1A_01 = 1,
        sink_1A_02 = 2,
        sink_1A_03 = 3,
        sink_1A_04 = 4,
        sink_1A_05 = 5,
        sink_1A_06 = 6,
        sink_1A_07 = 7,
        sink_1A_08 = 8,
        sink_1A_09 = 9,
        sink_1A_11T1 = 10,
        sink_1A_11T2 = 11,
        sink_1A_11T21 = 12,
        sink_1A_11T3 = 13,
        sink_1A_11T31 = 14,
        sink_1A_12 = 15,
        sink_1A_13T1 = 16,
        sink_1A_13T2 = 17,
        sink_1A_13T21 = 18,
        sink_1B_01 = 19,
        sink_1B_02T1 = 20,
        sink_1B_02T2 = 21,
        sink_1B_03 = 22,
        sink_1B_04 = 23,
        sink_1B_05 = 24,
        sink_1B_06 = 25,
        sink_1B_07 = 26,
        sink_1B_08 = 27,
        sink_1B_09 = 28,
        sink_1B_10T0 = 29,
        sink_1B_10T1 = 30,
        sink_1B_10T2 = 31,
        sink_begin_test = 32,
        sink_Func_Max = 33,

    };

    /// <summary>
    /// Some names repeat SinkFunc_Indx with different values (sink_1A_09 is 9 there and 24 here),
    /// so indices from the two enums are not interchangeable.
    /// </summary>
    public enum Repeater_DownFunc_Indx
    {
        run_sink = 0,
        sink_3A_01 = 1,
        sink_3A_02 = 2,
        sink_3A_03 = 3,
        sink_3A_04 = 4,
        sink_3A_05T1 = 5,
        sink_3A_05T2 = 6,
        sink_3A_05T21 = 7,
        sink_3A_05T3 = 8,
        sink_3A_05T31 = 9,
        sink_3A_06 = 10,
        sink_3A_07T1 = 11,
        sink_3A_07T2 = 12,
        sink_3A_07T21 = 13,
        sink_3B_01 = 14,
        sink_3B_02T1 = 15,
        sink_3B_02T2 = 16,
        sink_3B_03 = 17,
        sink_3B_04 = 18,
        sink_3B_05 = 19,
        sink_3B_06 = 20,
        sink_3B_07T0 = 21,
        sink_3B_07T1 = 22,
        sink_3B_07T2 = 23,
        sink_1A_09   = 24,
        sink_1A_11T1 = 25,
        sink_1A_11T2 = 26,
        sink_1A_11T21 = 27,
        sink_1A_11T3 = 28,
        sink_1A_11T31 = 29,
        sink_1A_13T1 = 30,
        sink_1A_13T2 = 31,
        sink_1A_13T21 = 32,
        sink_3C_11 = 33,
        sink_3C_12 = 34,
        sink_3C_13 = 35,
        sink_3C_14 = 36,
        sink_3C_15 = 37,
        sink_3C_16T1 = 38,
        sink_3C_16T2 = 39,
        sink_3C_17 = 40,
        sink_3C_18 = 41,
        sink_3C_19 = 42,
        sink_3C_20 = 43,
        sink_3C_21 = 44,
        sink_3C_23 = 45,
        sink_3C_24 = 46,
        sink_3C_25T0 = 47,
        sink_3C_25T1 = 48,
        sink_3C_25T2 = 49,
        sink_3C_25T3 = 50,
        siderx_info_set = 51,
        reset_side_rx_cr = 52,
        run_sink_repeater = 53,
        side_rx_done      = 54,
        sink_hdmi_disconnected = 55,
        set_side_rx_ready = 56,
        sink_begin_test = 57,
        /// <summary>
        /// With values contiguous from 0 to 57, repeater_DownFunc_Max (58) is the entry count.
        /// </summary>
        repeater_DownFunc_Max = 58,
    };
}
