/*
 * Drives one ANT USB stick as a slave receive channel. Init finds the stick and hooks the device,
 * serial-error and channel callbacks. Configure then resets the module and sets up and opens
 * channel 0, and Close and ShutDown undo those steps. The Send methods put outgoing 8-byte
 * acknowledged messages into the NextAction ring buffer. A worker thread started by StartThread
 * calls HandleActions about every millisecond and sends one entry at a time, and ChannelResponse
 * frees the slot when the transfer completes or after three failures. ChannelResponse also tracks
 * the link from received data, checks received broadcasts against BytesId and answers acknowledged
 * requests by queueing replies, with all state shared through static fields.
 */
using System;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;  //DispatcherTimer

using System.Runtime.InteropServices;
using IniFileLib;


using ANT_Managed_Library;

namespace _817_WPF
{
	public class ANT
	{
        /// <summary>
        /// Window message numbers handed to D.PostMessage with App.AppWindowHandle; the first
        /// argument carries the state, e.g. WM_ANT_Connected goes with 1 on received data and with
        /// 0 once data has stopped for more than 3000 ms.
        /// </summary>
        public const int WM_ANT_SerialError = 38768;
        public const int WM_ANT_DeviceNr    = 38769;
        public const int WM_ANT_ChannelAssigned = 38770;
        public const int WM_ANT_Connected   = 38771;

        // User radio channel settings
        static readonly byte    USER_ANT_CHANNEL   = 0x00;
        static readonly ushort  USER_DEVICENUM     = 0;//0x0000;             // Any device number
        /// <summary>
        /// Device type and transmission type are passed to setChannelID in Configure, together with
        /// the caller's device number.
        /// </summary>
        static readonly byte    USER_DEVICETYPE    = 0x09;
        static readonly byte    USER_TRANSTYPE     = 0x01;
        static readonly ushort  CLOCK_FREQUENCY    = 32768;   // The frequency of the ANT dongle (32 kHz)
        static readonly byte[]  USER_NETWORK_KEY   = {0x00, 0x00, 0x00, 0x00, // Put here your network key
                                              0x00, 0x00, 0x00, 0x00 };//An ANT or ANT+ key can be ordered from thisisant.com.  
        /// <summary>
        /// The same network number goes to setNetworkKey and to assignChannel, so the channel uses
        /// the key set just before it.
        /// </summary>
        static readonly byte    USER_NETWORK_NUM   = 1 ;                // The network key is assigned to this
        /// <summary>
        /// Indexed by the ChFreqIdx argument of Configure, so only indices 0 to 3 are valid; the
        /// chosen entry is passed to setChannelFreq.
        /// </summary>
        static readonly byte[]  USER_RADIOFREQ     = { 0, 3, 39, 75};

        static ANT_Managed_Library.ANT_ReferenceLibrary.ChannelType channelType = ANT_Managed_Library.ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00;
        ///The default TX broadcast data
        static byte[] txBroadcastBuffer = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };	// ANT message payload

        ///The default TX acknowledged data
        static byte[] txAcknowledgedBuffer = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };	// ANT message payload

        ///The display mode to output data to the console or screen
        static readonly bool bDisplay = true;

        static bool bDone;
        /// <summary>
        /// Position 0 to 3 in the spinner written to the log on TX events while not broadcasting;
        /// masked with 3 after each use.
        /// </summary>
        private static int iIndex = 0;
        /// <summary>
        /// Set in Configure just before openChannel and cleared if the open fails or by Close; TX
        /// events send txBroadcastBuffer only while it is true.
        /// </summary>
        private static bool bBroadcasting;
        /// <summary>
        /// Log target; while it is null, Log drops its text.
        /// </summary>
        public static TextBox TextBoxLog = null;

        private delegate void dAppendText(string toAppend); //String to be printed as an argument for Log
        /// <summary>
        /// Queues the append on the text box's own dispatcher at Background priority, so the ANT
        /// callbacks and the worker thread never touch the control directly; each entry gets a
        /// newline added.
        /// </summary>
        private static void Log(string stringToPrint){ //Prints a string
            if (TextBoxLog != null)
            {
                TextBoxLog.Dispatcher.BeginInvoke(new dAppendText(TextBoxLog.AppendText), DispatcherPriority.Background, stringToPrint + Environment.NewLine);
            }
        }

        public static bool Initialized = false;
        public static bool Opened = false;
        /// <summary>
        /// Set true by every received data message, and set false by CotrolConnection or by an Rx
        /// Fail event once LastConnectedTick is more than 3000 ms old.
        /// </summary>
        public static bool Connected = false;
        /// <summary>
        /// Environment.TickCount of the last received data message; it starts at class load, so the
        /// 3000 ms timeout also counts from there.
        /// </summary>
        public static int  LastConnectedTick = Environment.TickCount;
        private static ANT_Managed_Library.ANT_Device device;   //Creates a new ANT_Device object named device which represents an available USB device with ANT connectivity   
        private static ANT_Managed_Library.ANT_Channel channel; //Opens a channel and assigns it with the provided variables   
        /// <summary>
        /// Filled only by the aaGetChannelId action through requestID.
        /// </summary>
        public static ANT_Managed_Library.ANT_ChannelID ChannelId;

        /// <summary>
        /// Refreshed by CotrolConnection from the number of detected USB devices after the 3000 ms
        /// timeout.
        /// </summary>
        public static bool  iStickConnected = false;

        private static ushort USER_CHANNELPERIOD;

        /// <summary>
        /// Filled by SendId: the uiNumber of the D.aArticleNo entry in bytes 0 to 3 and D.SerialNo
        /// in bytes 4 to 7, low byte first. Received 8-byte broadcasts are compared against it.
        /// </summary>
        public static byte[] BytesId = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
        /// <summary>
        /// 1 when D.CompareBuffers returned a positive value for either half of the last 8-byte
        /// broadcast, otherwise 0; SendValue puts it in bit 4 of payload byte 1.
        /// </summary>
        public static byte  IdErr = 0;

        /// <summary>
        /// Ring size. Both pointers advance before use and equal pointers mean the queue is empty,
        /// so at most 1000 entries can be pending at once.
        /// </summary>
        private const int ActionBuffSize = 1001;
        /// <summary>
        /// One queued command: the action kind and, for actions with data, a private copy of
        /// ParamSize bytes in Param.
        /// </summary>
        public struct sAction
        {
            public tAction Action;
            public byte ParamSize;
            public byte[] Param;
        }
        /// <summary>
        /// aNone marks AktAction as idle, which lets HandleActions take the next queued entry.
        /// </summary>
        public enum tAction
        {
            aNone,
            aaSendBroadcastData,
            aaSendAcknowledgedData,
            aaGetChannelId
        }
        /// <summary>
        /// Ring buffer. Writers fill the next slot and only then store the new NextActionWrPtr;
        /// HandleActions advances NextActionRdPtr and then reads that slot, so slot 0 is first used
        /// only after a wrap.
        /// </summary>
        public static sAction[] NextAction = new sAction[ActionBuffSize];
        public static int ActionResult = 0;
        public static int NextActionWrPtr = 0;
        public static int NextActionRdPtr = 0;
        /// <summary>
        /// Counts Transfer Failed events for the current acknowledged send; reset to 0 each time an
        /// entry is taken from the queue.
        /// </summary>
        public static int ActionTryCnt = 0;
        /// <summary>
        /// The entry being processed; HandleActions takes a new one only while its Action is aNone.
        /// </summary>
        public static sAction AktAction;
        /// <summary>
        /// Toggled between 0 and 1 by every SendValue call and sent in bit 0 of payload byte 1, so
        /// consecutive values differ in that bit.
        /// </summary>
        public static byte NewValFlag = 1;

        /// <summary>
        /// Cleared once the first extended data message has supplied the device number; Configure
        /// sets it again.
        /// </summary>
        public static bool   FirstResponse = true;

        public static System.Threading.Thread thread;

        /// <summary>
        /// Runs ThreadExecute on a new thread at the highest priority; StopThread aborts that
        /// thread.
        /// </summary>
        public static void StartThread()
        {
            thread = new Thread(ThreadExecute);
            thread.Priority = ThreadPriority.Highest;
            thread.Start();

        }
        public static void StopThread()
        {
            thread.Abort();
        }

        /// <summary>
        /// Needs at least one detected USB device. Builds the ANT_Device, hooks its response and
        /// serial-error events and the response event of channel USER_ANT_CHANNEL, then marks the
        /// action slot idle. Any exception is logged and gives false.
        /// </summary>
        public static bool Init()
        {
            if (ANT_Common.getNumDetectedUSBDevices() < 1)//At least 1 USB STICK is needed.
            {	//Exits if there was no USB Stick detected
                Log("No i-Stick");
                return false;
            }
            try
            {
                device = new ANT_Device();
                device.deviceResponse += new ANT_Device.dDeviceResponseHandler(DeviceResponse); //You can use an event to handle each response
                device.serialError += new ANT_Device.dSerialErrorHandler(SerialErrorHandler);


                channel = device.getChannel(USER_ANT_CHANNEL);
                channel.channelResponse += new ANT_Managed_Library.dChannelResponseHandler(ChannelResponse);

                Log("Initialization was successful!");

                Initialized = true;

                AktAction.Action = tAction.aNone;
                return true;
            }
            catch (Exception e)
            {
                //Upon failure inform the user
                if (device == null)
                {
                    // device still being null here means the ANT_Device constructor threw.
                    Log("Could not connect to any device.\n" + "Details: \n   " + e.Message);
                }
                else
                {
                    Log("Error connecting to ANT: " + e.Message);
                }
                return false;
            }

        }

        /// <summary>
        /// Runs the setup steps in this order: reset and wait 500 ms, network key, channel
        /// assignment, channel ID, radio frequency, period, open, then extended messages. A failing
        /// step is only logged and the next one still runs. ChFreqIdx must be 0 to 3. A
        /// DeviceNumber below 0 becomes 0, and the ushort cast cuts larger ones to 16 bits, e.g.
        /// 70000 becomes 4464.
        /// </summary>
        public static void Configure(int DeviceNumber, bool Pairing, int ChFreqIdx, bool ECO)
        {
            // Clears the close flag and lets the next extended data message report the device
            // number again.
            bDone = false;
            FirstResponse = true;

            // Soft reset of system
            Log("Resetting module...");
            device.ResetSystem();
            // Gives the module time to restart before the following configuration commands reach
            // it.
            Thread.Sleep(500);

            // Assign the network key
            Log("Setting network key...");
            if (!device.setNetworkKey(USER_NETWORK_NUM, USER_NETWORK_KEY, 500)) Log("Error configuring network key");


            // Assign the channel
            if (!channel.assignChannel(channelType, USER_NETWORK_NUM, 500)) Log("Error assigning channel");

            //Set Channel ID
            if (DeviceNumber < 0) DeviceNumber = 0;
            if (!channel.setChannelID((ushort)DeviceNumber, Pairing, USER_DEVICETYPE, USER_TRANSTYPE, 500)) Log("Error configuring Channel ID");

            // Set Radio Frequency
            if (!channel.setChannelFreq(USER_RADIOFREQ[ChFreqIdx], 500)) Log("Error configuring Radio Frequency");

            // With the 32768 Hz clock, ECO gives a period of 16384 ticks, otherwise 8192.
            if (ECO)
                USER_CHANNELPERIOD = (ushort)(CLOCK_FREQUENCY / 2); // Set Channel Period to 2 Hz
            else
                USER_CHANNELPERIOD = (ushort)(CLOCK_FREQUENCY / 4); // Set Channel Period to 4 Hz

            if (!channel.setChannelPeriod(USER_CHANNELPERIOD, 500)) Log("Error configuring Channel Period");

            // Set before openChannel so it already holds when TX events follow the open; cleared
            // again if the open fails.
            bBroadcasting = true;
            if (!channel.openChannel(500))
            {
                bBroadcasting = false;
                Log("Error opening channel");
            }

            // Enable Extended messages
            Log("Enabling extended messages...");
            // Extended data lets ChannelResponse read the sender's channel ID from incoming
            // messages; DeviceResponse logs whether the module accepted the request.
            device.enableRxExtendedMessages(true);

            // Hands WM_ANT_ChannelAssigned with 1 to D.PostMessage; this happens even when an
            // earlier step logged an error.
            D.PostMessage(App.AppWindowHandle, WM_ANT_ChannelAssigned, 1, 0);
            Opened = true;
        }
        private static uint GetNumUsbSticks()
        {
            return ANT_Common.getNumDetectedUSBDevices();
        }

        /// <summary>
        /// Stops broadcasting first, then asks the module to close. The unassign, and
        /// WM_ANT_ChannelAssigned with 0, follow from the Channel Closed event in ChannelResponse.
        /// </summary>
        public static void Close()
        {
            bBroadcasting = false;
            channel.closeChannel();

            Opened = false;

        }

        /// <summary>
        /// Releases the device through the library and clears Initialized.
        /// </summary>
        public static void ShutDown()
        {
            ANT_Device.shutdownDeviceInstance(ref device);
            Initialized = false;
        }

        /// <summary>
        /// Once no data has arrived for more than 3000 ms, clears Connected and rechecks the USB
        /// stick count, and clears Opened when no stick is left. The uint cast keeps the elapsed
        /// time right across the TickCount wrap, e.g. going from int.MaxValue - 1000 to
        /// int.MinValue + 2000 gives 3001.
        /// </summary>
        public static void CotrolConnection()
        {
            if ((uint)(Environment.TickCount - LastConnectedTick) > 3000)
            {
                Connected = false;
                iStickConnected = GetNumUsbSticks() != 0; 
                if (!iStickConnected) Opened = false;
            }

        }
        /// <summary>
        /// Queues the reply to an incoming 'V': bytes 2 to 4 carry the marker and version 1.1, and
        /// the remaining bytes stay 0.
        /// </summary>
        public static void SendVersion()
        {
            byte[] txBuffer = new byte[8];

            txBuffer[0] = 0;//Always set to 0
            txBuffer[1] = 0;
            txBuffer[2] = 0x56; //'V'
            txBuffer[3] = 1;    //Major Number
            txBuffer[4] = 1;    //Minor Number
            for (int i = 5; i < 7; i++)
                txBuffer[i] = 0;

            AddNextParamAction(tAction.aaSendAcknowledgedData, txBuffer, 8);
        }

        /// <summary>
        /// Splits the two numbers into bytes, low byte first, and queues them; e.g. a D.SerialNo of
        /// 0x12345678 gives 78 56 34 12 in bytes 4 to 7. BytesId keeps these bytes for the check on
        /// received broadcasts.
        /// </summary>
        public static void SendId()
        {
            BytesId[0] = (byte)(D.aArticleNo[(int)D.ArticleNo].uiNumber & 0xFF);
            BytesId[1] = (byte)((D.aArticleNo[(int)D.ArticleNo].uiNumber & 0xFF00) >> 8);
            BytesId[2] = (byte)((D.aArticleNo[(int)D.ArticleNo].uiNumber & 0xFF0000) >> 16);
            BytesId[3] = (byte)((D.aArticleNo[(int)D.ArticleNo].uiNumber & 0xFF000000) >> 24);
            BytesId[4] = (byte)(D.SerialNo & 0xFF);
            BytesId[5] = (byte)((D.SerialNo & 0xFF00) >> 8);
            BytesId[6] = (byte)((D.SerialNo & 0xFF0000) >> 16);
            BytesId[7] = (byte)((D.SerialNo & 0xFF000000) >> 24);

            Log("Send Id");

            AddNextParamAction(tAction.aaSendAcknowledgedData, BytesId, 8);
        }

        /// <summary>
        /// Queues the eight character codes as an acknowledged reply; it answers an incoming 'I'
        /// followed by 'D'.
        /// </summary>
        public static void SendName()
        {
            byte[] txBuffer = new byte[8];

            txBuffer[0] = (byte)'D';
            txBuffer[1] = (byte)'M';
            txBuffer[2] = (byte)'8';
            txBuffer[3] = (byte)'1';
            txBuffer[4] = (byte)'7';
            txBuffer[5] = (byte)'C';
            txBuffer[6] = (byte)'L';
            txBuffer[7] = (byte)'T';

            AddNextParamAction(tAction.aaSendAcknowledgedData, txBuffer, 8);
        }

        /// <summary>
        /// Queues a value message: byte 2 is 0xDD, and bytes 3 to 7 are the first five bytes of the
        /// argument, which must hold at least five. Byte 1 combines the toggled NewValFlag in bit 0
        /// with IdErr in bit 4, e.g. flag 1 and IdErr 1 give 0x11.
        /// </summary>
        public static void SendValue(byte[] bytes)
        {
            byte[] txBuffer = new byte[8];

            txBuffer[0] = 0; //Always set to 0
            txBuffer[1] = 0;
            txBuffer[2] = 0xDD;
            for (int i = 0; i < 5; i++)
                txBuffer[i + 3] = bytes[i];

            if (NewValFlag == 1)
                NewValFlag = 0;
            else
                NewValFlag = 1;

            txBuffer[1] = (byte)(txBuffer[1] | NewValFlag | (IdErr << 4));


            AddNextParamAction(tAction.aaSendAcknowledgedData, txBuffer, 8);
            Log("AddNextParamAction value");
        }

        /// <summary>
        /// Appends an action without data. Both Add methods work on a local copy of the pointer and
        /// store NextActionWrPtr only after the slot is filled; a pointer of 1000 becomes 1001 and
        /// wraps to slot 0.
        /// </summary>
        public static void AddNextAction(tAction Action)
        {
            int WrPtr = NextActionWrPtr;
            WrPtr++;
            if (WrPtr >= ActionBuffSize) WrPtr = 0;
            NextAction[WrPtr].Action = Action;
            NextAction[WrPtr].ParamSize = 0;

            NextActionWrPtr = WrPtr;
        }
        /// <summary>
        /// Like AddNextAction, but copies the first ParamSize bytes of Param into a new array, so
        /// the caller may reuse its buffer, as SendId does with BytesId.
        /// </summary>
        public static void AddNextParamAction(tAction Action, byte[] Param, byte ParamSize)
        {
            int WrPtr = NextActionWrPtr;
            WrPtr++;
            if (WrPtr >= ActionBuffSize) WrPtr = 0;
            NextAction[WrPtr].Action = Action;
            NextAction[WrPtr].Param = new byte[ParamSize];
            for (int i = 0; i < ParamSize; i++) NextAction[WrPtr].Param[i] = Param[i];
            NextAction[WrPtr].ParamSize = ParamSize;

            NextActionWrPtr = WrPtr;
        }

        /// <summary>
        /// Every serial error, critical or not, is only passed on as WM_ANT_SerialError to
        /// D.PostMessage.
        /// </summary>
        static void SerialErrorHandler(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            D.PostMessage(App.AppWindowHandle, WM_ANT_SerialError, 0, 0);
        }

        /// <summary>
        /// Handles events and data for the channel; any exception inside is caught and logged, so
        /// none leaves this handler.
        /// </summary>
        static void ChannelResponse(ANT_Response response)
        {
            //Data payload access
            try
            {
                ANT_ReferenceLibrary.ANTMessageID messageID = (ANT_ReferenceLibrary.ANTMessageID)response.responseID;
                switch (messageID)
                {
                    case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                        switch (response.getChannelEventCode())
                        {
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_TX_0x03:
                                // The counter byte changes on every TX event, wrapping from 255 to
                                // 0, whether or not it is sent.
                                txBroadcastBuffer[0]++;
                                if(bBroadcasting)
                                { 
                                    channel.sendBroadcastData(txBroadcastBuffer);
                                    Log("Tx: (" + response.antChannel.ToString() + ")" + BitConverter.ToString(txBroadcastBuffer));
                                }
                                else
                                {
                                    string[] sArray = new string[] {"|","/","_","\\"};
                                    // When not broadcasting, the log shows a spinner instead;
                                    // iIndex runs 0, 1, 2, 3 and the mask brings 4 back to 0.
                                    Log("Tx: " + sArray[iIndex++] + "\r");
                                    iIndex &= 3;
                                }
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_SEARCH_TIMEOUT_0x01:
                                Log("Search Timeout");
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02:
                                Log("Rx Fail");

                                // More than 3000 ms without data on a connected link reports
                                // WM_ANT_Connected with 0 once, because Connected then stays false
                                // until new data arrives.
                                if (Connected)
                                {
                                    if ((uint)(Environment.TickCount - LastConnectedTick) > 3000)
                                    {
                                        D.PostMessage(App.AppWindowHandle, WM_ANT_Connected, 0, 0);
                                        Connected = false;
                                    }
                                }
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_RX_FAILED_0x04:
                                Log("Burst receive has failed");
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05:
                                Log("Transfer Completed");
                                // Frees the action slot so HandleActions can send the next queued
                                // entry.
                                AktAction.Action = tAction.aNone;
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06:
                                Log("Transfer Failed");
                                // txAcknowledgedBuffer still holds the bytes HandleActions copied
                                // in, so a retry resends the same payload. The first two failures
                                // resend and the third frees the slot, making three sends in
                                // total.
                                ActionTryCnt++;
                                if (ActionTryCnt < 3) channel.sendAcknowledgedData(txAcknowledgedBuffer);
                                else AktAction.Action = tAction.aNone;
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07:
                                Log("Channel Closed");
                                Log("Unassigning Channel...");
                                // The channel is reported closed only after a successful unassign;
                                // if that fails, Opened stays true.
                                if (channel.unassignChannel(500))
                                {
                                    Log("Unassigned Channel");
                                    D.PostMessage(App.AppWindowHandle, WM_ANT_ChannelAssigned, 0, 0);
                                    Opened = false;
                                    bDone = true;
                                }
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_GO_TO_SEARCH_0x08:
                                Log("Go to Search");
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_COLLISION_0x09:
                                Log("Channel Collision");
                                break;
                            case ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_START_0x0A:
                                Log("Burst Started");
                                break;
                            default:
                                Log("Unhandled Channel Event " + response.getChannelEventCode() + "");
                                break;
                        }
                        break;
                    case ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                    case ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                    case ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E:
                    case ANT_ReferenceLibrary.ANTMessageID.EXT_BURST_DATA_0x5F:
                        // Any kind of data message counts as life on the link and restarts the
                        // 3000 ms timeout.
                        Connected = true;
                        LastConnectedTick = Environment.TickCount;
                        D.PostMessage(App.AppWindowHandle, WM_ANT_Connected, 1, 0);

                        if (response.isExtended())
                        {
                            // Only the first extended message after Configure supplies the device
                            // number: it goes to D.AntDeviceNr, D.AntPairing is set false, and
                            // WM_ANT_DeviceNr carries the number.
                            if (FirstResponse)
                            {
                                ANT_ChannelID idFromExt = response.getDeviceIDfromExt();
                                D.AntDeviceNr = idFromExt.deviceNumber;
                                D.AntPairing = false;

                                Log("Chan ID(" + idFromExt.deviceNumber + "," + idFromExt.deviceTypeID + "," + idFromExt.transmissionTypeID + ")" + " - ");
                                D.PostMessage(App.AppWindowHandle, WM_ANT_DeviceNr, D.AntDeviceNr, 0);
                                FirstResponse = false;
                            }
                        }

                        if ((messageID == ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E) || (messageID == ANT_ReferenceLibrary.ANTMessageID.EXT_BROADCAST_DATA_0x5D))
                        {
                            byte[] aRxBytes = response.getDataPayload();
                            Log("Rx:(" + response.antChannel + "): ");

                            // Only 8-byte payloads update IdErr. Bytes 0 to 3 are compared with
                            // BytesId first, and bytes 4 to 7 only when the first half gives no
                            // positive result.
                            if (aRxBytes.Length == 8)
                            {

                                if (D.CompareBuffers(BytesId, 0, aRxBytes, 0, 4) > 0)
                                {
                                    IdErr = 1;
                                }
                                else
                                {
                                    if (D.CompareBuffers(BytesId, 4, aRxBytes, 4, 4) > 0)
                                    {
                                        IdErr = 1;
                                    }
                                    else
                                    {
                                        IdErr = 0;
                                    }
                                }
                            }
                            Log(BitConverter.ToString(aRxBytes) + " Id: " + IdErr);
                            
                        }
                        else if ((messageID == ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F) || (messageID == ANT_ReferenceLibrary.ANTMessageID.EXT_ACKNOWLEDGED_DATA_0x5E))
                        {
                            Log("Acked Rx:(" + response.antChannel + "): ");
                            Log(BitConverter.ToString(response.getDataPayload()));
                            // Byte 3 of the raw message selects the reply: 'V' queues SendVersion,
                            // and 'I' queues SendName when byte 4 is 'D' and SendId otherwise. Any
                            // other value gets no reply.
                            switch (response.messageContents[3])
                            {
                                case 0x56:	//"V"
                                    SendVersion();
                                    break;
                                case 0x49:	//"I"
                                    if(response.messageContents[4] == 0x44)
                                        SendName();//SendName
                                    else
                                        SendId(); //SendId
                                    break;
                            }
                        }
                        break;
                    default:
                        Log("Unknown Message " + response.responseID + "");
                        break;
                }
            }
            catch (Exception e) {
                Log("Channel response processing failed with exception: " + e.Message);
            }
        }

        /// <summary>
        /// Handles replies from the module itself: the reset reason after a reset, the version
        /// string, and responses to configuration commands, which are logged as errors when their
        /// event code is not RESPONSE_NO_ERROR.
        /// </summary>
        static void DeviceResponse(ANT_Response response)
        {

            switch ((ANT_ReferenceLibrary.ANTMessageID)response.responseID)
            {
                case ANT_ReferenceLibrary.ANTMessageID.STARTUP_MESG_0x6F:
                    Log("RESET Complete, reason: ");
                    byte utmp = response.messageContents[0];

                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_POR_0x00) Log("RESET_POR");
                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_RST_0x01) Log("RESET_RST");
                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_WDT_0x02) Log("RESET_WDT");
                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_CMD_0x20) Log("RESET_CMD");
                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_SYNC_0x40) Log("RESET_SYNC");
                    if (utmp == (byte)ANT_ReferenceLibrary.StartupMessage.RESET_SUSPEND_0x80) Log("RESET_SUSPEND");
                    break;

                case ANT_ReferenceLibrary.ANTMessageID.VERSION_0x3E:
                    Log("VERSION: " + new System.Text.ASCIIEncoding().GetString(response.messageContents));
                    break;
                case ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                    {
                        // For a response event, getMessageID gives the command being answered, so
                        // the switch below branches on that command.
                        ANT_ReferenceLibrary.ANTMessageID messageID = response.getMessageID();

                        switch (messageID)
                        {
                            case ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C:
                                if (response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.CHANNEL_IN_WRONG_STATE_0x15) //Asks to unassign the channel when it has already been closed
                                {
                                    Log("Channel is already closed");
                                    Log("Unassigning Channel...");
                                    if (channel.unassignChannel(500))
                                    {
                                        Log("Unassigned Channel");
                                        Log("Press enter to exit");
                                        bDone = true;
                                    }
                                }
                                break;
                            case ANT_ReferenceLibrary.ANTMessageID.UNASSIGN_CHANNEL_0x41:
                            case ANT_ReferenceLibrary.ANTMessageID.ASSIGN_CHANNEL_0x42:
                            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_MESG_PERIOD_0x43:
                            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_RADIO_FREQ_0x45:
                            case ANT_ReferenceLibrary.ANTMessageID.NETWORK_KEY_0x46:
                            case ANT_ReferenceLibrary.ANTMessageID.OPEN_CHANNEL_0x4B:
                            case ANT_ReferenceLibrary.ANTMessageID.CHANNEL_ID_0x51:
                                Log("DeviceRespond: " + ((byte)messageID).ToString("X2"));
                                if (response.getChannelEventCode() != ANT_ReferenceLibrary.ANTEventID.RESPONSE_NO_ERROR_0x00)
                                {
                                    Log(String.Format("Error {0} configuring {1}", response.getChannelEventCode(), response.getMessageID()));
                                }
                                break;

                            case ANT_ReferenceLibrary.ANTMessageID.RX_EXT_MESGS_ENABLE_0x66:
                                if (response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.INVALID_MESSAGE_0x28)
                                {
                                    // Nothing wrong other than module doesn't support the feature
                                    Log("Extended messages not supported in this ANT product");
                                }
                                else if (response.getChannelEventCode() != ANT_ReferenceLibrary.ANTEventID.RESPONSE_NO_ERROR_0x00)
                                {
                                    Log(String.Format("Error {0} configuring {1}", response.getChannelEventCode(), response.getMessageID()));
                                }
                    else
                                    Log("Extended messages enabled");
                                break;
                            case ANT_ReferenceLibrary.ANTMessageID.REQUEST_0x4D:
                                if (response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.INVALID_MESSAGE_0x28)
                                {
                                    // Nothing wrong other than module doesn't support the feature
                                    Log("Requested message not supported in this ANT product");
                                }

                                break;
                            default:
                                Log("Unhandled response " + response.getChannelEventCode() + " to message " + response.getMessageID());
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Endless loop that checks the queue about once per millisecond; it ends only when the
        /// thread is aborted.
        /// </summary>
        public static void ThreadExecute()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(1));
                HandleActions();
            }
        }

        /// <summary>
        /// Takes at most one entry per call, and only while the slot is idle. An acknowledged send
        /// stays current until ChannelResponse reports completion or the third failure.
        /// aaGetChannelId calls requestID with 1000 and frees the slot straight away.
        /// </summary>
        public static void HandleActions()
        {
            if (AktAction.Action == tAction.aNone)
            {   //Nichts zu tun
                if (NextActionRdPtr != NextActionWrPtr)
                {
                    //Es gibt was zu tun!
                    Log("NextActionRdPtr " + NextActionRdPtr);
                    // The read pointer advances before reading, matching the writers, e.g. from
                    // 1000 it wraps to slot 0.
                    NextActionRdPtr++;
                    if (NextActionRdPtr >= ActionBuffSize) NextActionRdPtr = 0;
                    AktAction = NextAction[NextActionRdPtr];
                    ActionTryCnt = 0;

                    switch (AktAction.Action)
                    {
                        case tAction.aaSendBroadcastData:
                            break;

                        case tAction.aaSendAcknowledgedData:
                            // Param must hold at least 8 bytes; every Send method queues exactly
                            // 8.
                            for (int i = 0; i < 8; i++) txAcknowledgedBuffer[i] = AktAction.Param[i];

                            channel.sendAcknowledgedData(txAcknowledgedBuffer);
                            Log("Acked Tx:(0):");
                            Log(BitConverter.ToString(txAcknowledgedBuffer));

                            break;
                        case tAction.aaGetChannelId:
                            ChannelId = channel.requestID(1000);
                            AktAction.Action = tAction.aNone;

                            break;
                    }
                }
            }
        }

    }
}
