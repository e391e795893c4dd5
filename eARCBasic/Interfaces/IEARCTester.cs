using System.Collections.Generic;
using System.Linq;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// Specifies some common functions how to init/stop a tester process and obtain its cature results.
    /// </summary>
    internal interface ITester
    {
        void Reset();
        void RestartCapture(bool isCEC = false);
        void Log(string format, params object[] args);
        /// <summary>
        /// Get the modes' usage informaiton required for USB record. It will be updated after every 'Establish_Connection' functions.
        /// This function is ideally designed to obtain the last connection times.
        /// </summary>
        /// <returns>usage times instantce.</returns>
        CommonModeTimings GetLastCommonTimings(bool hbTimeoutInside = false);
        /// <summary>
        /// Capture results reflect the last capture; RestartCapture clears them for the next one.
        /// </summary>
        List<CommonMessage> GetCaptureMessages();
        List<CecMessage> GetCaptureCecMessages(bool isCEC = false);
        List<DDCPacket> GetCapturePackets();
        List<int> GetMalformedBits();

        bool AskUserOperation(string instruction);
        bool AskCheckAudioAllocation(string instruction, int allocMask);
        /// <summary>
        /// intructs how to change test target picture
        /// </summary>
        /// <param name="instruction"></param>
        /// <param name="picMask">video picture; select from Mask IDs that are commented above.</param>
        /// <returns></returns>
        bool AskOperateAsPicture(string instruction, int picMask);
        bool AskUserDecision(string instruction);
        long GetLastHpdRiseTime();
        long GetFirstHpdFallTime();


        void EnterPhyMode();
        bool WaitPhyConnectionDone(bool forTx, int timeout);
        void WritePhyPacket(byte devId, byte offset, byte data);
        bool ReadPhyPacket(byte devId, byte offset, out byte data);
        void SetTxPhyRetryOnce();
        void SetTxPhyEarcValid(int timeMs);
        void SetPhyHBGapTime(int timeMs);
        void SetRxPhyNackOnce(PhyPktNackType type);
        void SetRxPhyTimeout(PhyPktTimeoutType type);
        void SetPhyTurnoverTime(bool forTx, int timeNs);
        void SetPhyBitTiming(bool forTx, int timeNs, int tglNs);
        void SetRxPhyCommaTiming(int timeMsOn, int timeMsOff);
        bool Get5vState();
        void Set5vState(bool level);
        bool GetHpdState();
        void SetHpdState(bool level);
        void SetPhyHpdOffAfterFirstComma(bool en);
        void SetRxPhyNoRspHB(bool en);
        bool AbandonTxPacket(PhyPktAbandonType type);
        void StopAudioPhyMode();

        bool ReadCapabilityRegs();

        /// <summary>
        /// The multiple value scales the base rate, for example to reach the higher CsAudioSF
        /// rates.
        /// </summary>
        CsAudioSF Convert2CsSF(AudioSF sfBits, int multiple = 1);
        CsAudioSF Convert2CsSF(float frameRate);

        /// <summary>
        /// Due to lack of disconnectivity with protocol analyzer, This function is mainly used when closing the tester source suites.
        /// </summary>
        void EnterLegacyARCMode(bool en);
        /// <summary>
        /// This function can simply get the tester back from phy mode.
        /// </summary>
        void RestartNormalCapture();

        void EnterCommandLineMode(bool en);
        void SetTriggerOut(bool hi);

        void resetSalzburg(byte port);
        void resetSalzburg_2(byte port);
        void SendARCInitate();
    }

    /// <summary>
    /// Indicates one captured message.
    /// This struct is used to save the kind of the message.
    /// </summary>
    public enum MessageType : int
    {
        /// <summary>
        /// Values start at 0 and increase by one, so existing captures depend on their order.
        /// </summary>
        MT_E_EDID = 0,
        MT_HDCP,
        MT_COMMAS,
        MT_HEART_BEAT,
        MT_HEART_BEAT_DUMMY,
        MT_ERX_READ,
        MT_ERX_WRITE,
        MT_UNKNOWN
    }

}
