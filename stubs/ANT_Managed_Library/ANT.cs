// Stand-in for Dynastream's ANT_Managed_Library (ANT_NET.dll): no ANT USB stick attached (0 devices).
// Only the types and members ANT.cs calls; a device cannot be opened, so the channel calls report failure.
using System;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00
        }

        public enum ANTMessageID : byte
        {
            VERSION_0x3E = 0x3E,
            RESPONSE_EVENT_0x40 = 0x40,
            UNASSIGN_CHANNEL_0x41 = 0x41,
            ASSIGN_CHANNEL_0x42 = 0x42,
            CHANNEL_MESG_PERIOD_0x43 = 0x43,
            CHANNEL_RADIO_FREQ_0x45 = 0x45,
            NETWORK_KEY_0x46 = 0x46,
            OPEN_CHANNEL_0x4B = 0x4B,
            CLOSE_CHANNEL_0x4C = 0x4C,
            REQUEST_0x4D = 0x4D,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50,
            CHANNEL_ID_0x51 = 0x51,
            EXT_BROADCAST_DATA_0x5D = 0x5D,
            EXT_ACKNOWLEDGED_DATA_0x5E = 0x5E,
            EXT_BURST_DATA_0x5F = 0x5F,
            RX_EXT_MESGS_ENABLE_0x66 = 0x66,
            STARTUP_MESG_0x6F = 0x6F
        }

        public enum ANTEventID : byte
        {
            RESPONSE_NO_ERROR_0x00 = 0x00,
            EVENT_RX_SEARCH_TIMEOUT_0x01 = 0x01,
            EVENT_RX_FAIL_0x02 = 0x02,
            EVENT_TX_0x03 = 0x03,
            EVENT_TRANSFER_RX_FAILED_0x04 = 0x04,
            EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
            EVENT_TRANSFER_TX_FAILED_0x06 = 0x06,
            EVENT_CHANNEL_CLOSED_0x07 = 0x07,
            EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08,
            EVENT_CHANNEL_COLLISION_0x09 = 0x09,
            EVENT_TRANSFER_TX_START_0x0A = 0x0A,
            CHANNEL_IN_WRONG_STATE_0x15 = 0x15,
            INVALID_MESSAGE_0x28 = 0x28
        }

        public enum StartupMessage : byte
        {
            RESET_POR_0x00 = 0x00,
            RESET_RST_0x01 = 0x01,
            RESET_WDT_0x02 = 0x02,
            RESET_CMD_0x20 = 0x20,
            RESET_SYNC_0x40 = 0x40,
            RESET_SUSPEND_0x80 = 0x80
        }
    }

    public static class ANT_Common
    {
        public static uint getNumDetectedUSBDevices()
        {
            // Always 0 in this stub; the library counts the ANT USB sticks that are actually
            // attached.
            return 0;
        }
    }

    public class ANT_ChannelID
    {
        public ushort deviceNumber;
        public byte deviceTypeID;
        public byte transmissionTypeID;
    }

    public class ANT_Response
    {
        public byte responseID;
        public byte antChannel;
        public byte[] messageContents = new byte[0];

        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode() { return (ANT_ReferenceLibrary.ANTEventID)messageContents[2]; }
        public ANT_ReferenceLibrary.ANTMessageID getMessageID() { return (ANT_ReferenceLibrary.ANTMessageID)messageContents[1]; }
        public bool isExtended() { return false; }
        public ANT_ChannelID getDeviceIDfromExt() { return new ANT_ChannelID(); }
        public byte[] getDataPayload() { return new byte[8]; }
    }

    public class ANT_Device
    {
        public enum serialErrorCode { }
        public delegate void dDeviceResponseHandler(ANT_Response response);
        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        public event dDeviceResponseHandler deviceResponse;
        public event dSerialErrorHandler serialError;

        public ANT_Device()
        {
            // Always throws in this stub; the library's constructor opens an attached ANT USB
            // device and throws only when none can be opened.
            throw new Exception("No ANT USB stick found");
        }

        public ANT_Channel getChannel(int num) { return new ANT_Channel(); }
        public void ResetSystem() { }
        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime) { return false; }
        public void enableRxExtendedMessages(bool enable) { }
        public static void shutdownDeviceInstance(ref ANT_Device device) { device = null; }
    }

    public class ANT_Channel
    {
        public event dChannelResponseHandler channelResponse;

        /// <summary>
        /// Every channel configuration call here returns false without sending anything; in the
        /// library each sends its command and returns true once the stick acknowledges it.
        /// </summary>
        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelType, byte netNumber, uint responseWaitTime) { return false; }
        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime) { return false; }
        public bool setChannelFreq(byte rfFreqOffset, uint responseWaitTime) { return false; }
        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime) { return false; }
        public bool openChannel(uint responseWaitTime) { return false; }
        public bool closeChannel() { return false; }
        public bool unassignChannel(uint responseWaitTime) { return false; }
        public void sendBroadcastData(byte[] data) { }
        public void sendAcknowledgedData(byte[] data) { }
        public ANT_ChannelID requestID(uint responseWaitTime) { return new ANT_ChannelID(); }
    }
}
