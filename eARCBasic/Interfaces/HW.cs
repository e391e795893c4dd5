using System.Collections.Generic;

namespace eARCBasic.Interfaces
{
    /// <summary>
    /// Specifies majoy sink/source players related to the test suites.
    /// </summary>
    internal interface ISinkTester : ITester
    {
        /// <summary>
        /// Essential procedure to make a connection between eARC sink and the tester(as source).
        /// </summary>
        /// <param name="config"></param>
        /// <param name="isCEC"></param>
        /// <returns></returns>
        bool Establish_Connection_to_eARC_RX_Procedure(ConnectionTimingConfigsTx config, bool isCEC = false);
        void SetDUTHeartBeatLength(int lenUs);
        void SetRuntimeBitTiming(TxBitTiming timing);
        /// <summary>
        /// The methods named Once apply to a single later packet, picked by its packet position and
        /// wait count.
        /// </summary>
        void SetRuntimeRetryDataOnce(int waitPacket, int waitCount);
        void SetTxNoRespComma(bool en);
        void SetTxStatusReg(byte value);
        /// <summary>
        /// bitInvert picks one PacketBits flag, and firstHalf picks which half of the packet to
        /// alter.
        /// </summary>
        void InvertTERequestBit(int waitPacket, int teCommand, PacketBits bitInvert, bool firstHalf);
        void InvertTERequestBitsOnce(int waitPacket, int teCommand);
        void SetPartialSequence(int waitPacket, int waitCount);
        bool ReadDDCPackets(byte devId, byte offset, out byte data);
        void SetRuntimeTxStateBits(byte bitsMask, byte bitsValue);
        void SwitchToPhyModeAudio(AudioDataType phyFile);
        void EnableCapsStatusRead(bool en);
        CapabilityAndStatus GetCapsAndStatus();
        void SetTxStatusBitHDMIHpd(bool bitV);
        void SetMuteInCsBit(bool en);
        void DebugLossOfAudio(byte en);
        bool GetBaseBoardHpdState();
        void InitBaseBoardEDID(List<byte> edidData);
        bool CheckBaseBoardEdidReadOut();
        void ClearBaseBoardEDIDReadStatus();
        /// <summary>
        /// When updateCsMulti2ch is true, the multi-2ch channel-status copy is changed as well.
        /// </summary>
        void SetCAInCsBit(byte caValue, bool updateCsMulti2ch = false);
        void InsertAudioErrorBits(int payloadIdx, int bitIdx, int bitLen, bool for2ndRAM);
        void UpdateTxCsBit(byte regOffset, byte csBitsValue, byte bitsMask, bool updateCsMulti2ch = false);

        void UpdateTxCsBitForMulti2ch();
    }

    /// <summary>
    /// Specifies majoy source player related to the test suites.
    /// </summary>
    internal interface ISourceTester : ITester
    {
        /// <summary>
        /// Introduced this function to cope with the changes in CEC Spec that now only required for the Tester source to act the role of sink
        /// during the eARC RX test. The eARC TX test should be the last test to be done because the last CAPS packet exchange in such test turns
        /// human sink's Caps changed bit in status register, that should notify and not answer packets anymore, to '0'.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="arcfallback"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        bool Establish_Connection_to_eARC_TX_Procedure(ConnectionTimingConfigsRx config, bool arcfallback = false, byte data = 1);
        /// <summary>
        /// Capabilities can be configured with this function combined with 'SetRuntimeRetryDataOnce'.
        /// </summary>
        /// <param name="audioSFCombo">audioSFCombo value is AudioSF + AudioBW</param>
        /// <param name="otherConfigs"></param>
        void ConfigureCapabilities(int audioSFCombo, int otherConfigs = 0);
        /// <summary>
        /// Capabilities byte data can be changed or due to needs.
        /// </summary>
        /// <param name="statChg"></param>
        /// <param name="capChg"></param>
        /// <param name="earcHpd"></param>
        void SetRxStatusReg(bool statChg, bool capChg, bool earcHpd);
        /// <summary>
        /// These methods control how the tester, acting as receiver, answers the device under test.
        /// </summary>
        void SetRxNoSendComma(bool en);
        void SetRuntimeBitTiming(RxBitTiming timing);
        void SetRuntimeNACKOnce(PacketType type, int payload);
        void SetNoRespondHeartBeat(bool en);

        void ExtraFWReset();
        void InvertTERespondBit(int waitPacket, int teCommand, PacketBits bitInvert, bool firstHalf);
        void InvertTERespondBitsOnce(int waitPacket, int teCommand);
        void SetRespondTimeoutOnce(int waitPacket, int waitCount);
        void SetRespondUncorrectablePacketOnce(int waitPacket, int waitCount);

        /// <summary>
        /// Read out calclated packet-parsed results via UUT EDID's CDF data. This result should be re-calculated through 'GetAudioResults'
        /// function when the tester's EDID has changed.
        /// </summary>
        /// <returns>The result 'AudioResults' class instance.</returns>
        AudioResults GetAudioResults();
        /// <summary>
        /// Shorter verson of 'GetAudioResult', to cope with AVR Box used in the eARC.
        /// </summary>
        /// <returns>The result simple 'AudioResults' class instance.</returns>
        AudioResults GetSmallAudioResults();
        /// <summary>
        /// A simple comparing function for 'AudioSF' enum and Audio SubPacket. As defined in CEA-861 CDF spec, A fastest SF rate affects
        /// calculation. So eARCTE just see only simple match; no combination and performance match test.
        /// </summary>
        /// <param name="sfType">'Freq sampling rate', 'Original sampling rate', 'Original sampling rate' in SubPacket respectively.</param>
        /// <param name="csBits"></param>
        /// <returns>true with an acceptable-matching, false elsewhere.</returns>
        bool CompareSFtoCs(AudioSF sfType, byte csBits);

        /// <summary>
        /// Use V5V driver instead of phy-related procedure functions using V5V pin.
        /// This needs additional power cables to be provided.
        /// </summary>
        /// <param name="en"></param>
        void UseAVG5VControl(bool en);
        void StartAudClkMonitor();
        ulong GetAudClkMonResult();
        /// <summary>
        /// Changes the picture on baseboard's video signal output.
        /// </summary>
        /// <param name="vicId"></param>
        void SetBaseBoardVideoOut(int vicId);
        /// <summary>
        /// Set eARC Tester Source as a capable-to-respond-to-change-notification mode.
        /// </summary>
        /// <param name="timeout"></param>
        void EnableRxCapChngResponse(int timeout, bool fastReturn = false);
        /// <summary>
        /// Set eARC Tester Source as a latency-change-response mode.
        /// </summary>
        /// <param name="timeout"></param>
        void EnableRxLatChngResponse(int timeout);

        int ReadAudioClock();
        /// <summary>
        /// Get HDMI EDID block that is currently injected to Base board as a monitor mode or register initialize routine.
        /// </summary>
        /// <param name="anotherDev"></param>
        List<byte> ReadBaseboardHDMIEdid(bool anotherDev);
        /// <summary>
        /// Read another HDMI Val5V detect value and returns Val high or low.
        /// </summary>
        /// <param name="timeout"></param>
        int QueryAnotherHDMISignalHPD(int timeout);

        void RevertClockWiseForCapture(bool en);
        void PrintAudioCsBits(AudioResults result);
        void stopSalzburg(bool en);
        void setPort(byte data);
    }


}
