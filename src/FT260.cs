// FT260: link to the panel board behind the FT260 USB bridge (UART): battery and power adapter, display
// brightness and its light sensor, beeper control, power-off before Windows shuts down, the desktop firmware's bootloader.
// A command thread sends one queued command at a time and waits for its answer; a UART read thread collects the answers.
// Frames both ways: [0] 0x02, [1] frame length, [2] command, [3..] data, [last] checksum (low byte of the sum of the bytes before).
// Reports to the main window: 36768 battery raw, 36769 battery 5 % steps, 36770 light sensor, 36771 adapter/battery presence,
// 36772 battery %, 36773/36774 frame sent/received, 36775 battery error, 36776 timeout, 36777 versions,
// 36784 bootloader progress, 36785/36786 bootloader frame sent/received, 36787 desktop ready.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using FT260LibCSharp;

namespace _817_WPF
{
    public static class FT260
    {
        public enum tUartCmds
        {
            GetVersion = 1,         // answer: ASCII text
            GetInformation2 = 2,    // answer: 16-bit status, low byte first
            GetBattState = 10,      // answer: act (2), max (2), error byte, flags (bit0 battery, bit1 power adapter)
            GetBrightVal = 20,      // answer: light sensor raw (2), exponent in bits 12..15, mantissa in bits 0..11 (lux = 0.01 * 2^e * m)
            SetBrightness = 21,     // param: LCD %
            SetBeeperControl = 30,  // param: 1 = the board controls the beeper
            SetBootLoader = 77,     // the board starts its bootloader
            BslData = 79,           // data: one block of the desktop firmware (bootloader running)
            PowerOff = 78           // the board switches off after Windows has shut down
        }

        private struct sUartCmd
        {
            public uint Cmd;
            public int Par;
        }

        private struct sHell
        {
            public int Lux;
            public int Proz;
        }

        // LCD % for the ambient light (interpolated between the points)
        private static readonly sHell[] aHellKurve = new sHell[] {
            new sHell { Lux = 0, Proz = 10 }, new sHell { Lux = 5, Proz = 20 }, new sHell { Lux = 20, Proz = 30 },
            new sHell { Lux = 100, Proz = 50 }, new sHell { Lux = 300, Proz = 70 }, new sHell { Lux = 700, Proz = 90 },
            new sHell { Lux = 1000, Proz = 100 } };

        public const int AnswerTimeout_ms = 500;
        public const int BattPollTime_ms = 5000;
        public const int HellPollTime_ms = 5000;
        public const int HellPollTimeFast_ms = 1000;

        public static int State = -1;                    // 1 = working, -1 closed, -2 no FT260, -3 write error or timeout
        public static byte[] bOutBuff = new byte[64];
        public static byte[] bAntwortBytes = new byte[64];
        public static bool CmdSended = false;
        public static bool AnswReceived = false;

        public static int BattValAct = 0;
        public static int BattValMax = 0;
        public static int BattProz1 = 0;
        public static int BattState = 0;                 // -1 charging, -2 battery error, -3 discharging, -4 charged
        public static bool BatteryPresent = false;
        public static bool PowerAdapterPresent = false;
        public static byte ReadBattError = 0;

        public static bool SensorBrightnessExists = false;
        public static ushort SensorBrightnessRoh = 0;
        public static int SensorBrightness = 0;          // lux
        public static int LcdProzent = -1;               // LCD % last set, -1 = not yet

        public static uint Information2 = 0;
        public static string Version = "";

        private static IntPtr Handle = IntPtr.Zero;
        private static Thread CommandThread;
        private static Thread UartReadThread;
        private static bool CommandThreadRun = false;
        private static bool UartReadThreadRun = false;
        private static readonly Queue<sUartCmd> NextCmds = new Queue<sUartCmd>();
        private static int CmdsQueued = 0;
        private static int CmdsDone = 0;
        private static readonly AutoResetEvent AnswerEvent = new AutoResetEvent(false);
        private static bool BootLoaderActive = false;
        private const int BslBlockSize = 56;            // firmware bytes per frame (frame max. 64 bytes)
        private static byte[] BslImage = null;
        private static int BattProz5 = -1;
        private static int PresenceFlags = -1;

        /// <summary>
        /// Close runs first, so a repeated Init does not leave an earlier handle or thread pair
        /// behind. The device is opened by USB VID 0x0403 and PID 0x6030, and on failure no thread
        /// is started.
        /// </summary>
        public static void Init()
        {
            Close();
            if (LibFT260.FT260_OpenByVidPid(0x0403, 0x6030, 0, out Handle) != FT260_STATUS.FT260_OK)
            {
                State = -2;
                return;
            }
            State = 1;
            // Emptying the queue and setting CmdsDone equal to CmdsQueued marks every earlier
            // ticket as done, so any caller still waiting in AddNextParamUartCmdAndWait returns.
            lock (NextCmds) NextCmds.Clear();
            CmdsDone = CmdsQueued;
            BattProz5 = -1;
            PresenceFlags = -1;
            // The read thread starts before the command thread, so the answer to the first queued
            // command can be collected.
            UartReadThreadRun = true;
            UartReadThread = new Thread(UartReadExecute) { IsBackground = true };
            UartReadThread.Start();
            CommandThreadRun = true;
            CommandThread = new Thread(CommandExecute) { IsBackground = true };
            CommandThread.Start();
            AddNextUartCmd((uint)tUartCmds.GetVersion);
            AddNextUartCmd((uint)tUartCmds.GetInformation2);
            // With automatic brightness, LcdProzent = -1 makes the next HandleBrightness send its
            // value whatever the hysteresis.
            if (!D.BrightnessAuto) SetBrightness(D.Brightness, false);
            else LcdProzent = -1;
        }

        public static void Close()
        {
            // Both threads get bounded joins before the handle is closed and State goes back to
            // -1.
            StopCommandThread();
            StopUartReadThread();
            if (Handle != IntPtr.Zero) LibFT260.FT260_Close(Handle);
            Handle = IntPtr.Zero;
            State = -1;
        }

        public static void StopCommandThread()
        {
            CommandThreadRun = false;
            if (CommandThread != null) CommandThread.Join(2000);
            CommandThread = null;
        }

        public static void StopUartReadThread()
        {
            UartReadThreadRun = false;
            if (UartReadThread != null) UartReadThread.Join(1000);
            UartReadThread = null;
        }

        public static void AddNextUartCmd(uint Cmd)
        {
            AddNextParamUartCmd(Cmd, 0);
        }

        private static int AddNextParamUartCmd(uint Cmd, int Par)
        {
            // While State is negative nothing is queued, and returning CmdsDone makes a waiter's
            // CmdsDone < Nr test false at once.
            if (State < 0) return CmdsDone;
            lock (NextCmds)
            {
                NextCmds.Enqueue(new sUartCmd { Cmd = Cmd, Par = Par });
                // The returned count is a ticket: the command counts as finished once CmdsDone
                // reaches it.
                return ++CmdsQueued;
            }
        }

        // Queues the command and waits (max. 2 s) until it has been answered or has timed out.
        public static void AddNextParamUartCmdAndWait(uint Cmd, int Par)
        {
            // For example, with ticket 5 the loop ends when CmdsDone reaches 5, when State turns
            // negative, or after 2000 ms. The TickCount difference stays correct across
            // wraparound.
            int Nr = AddNextParamUartCmd(Cmd, Par);
            int StartTick = Environment.TickCount;
            while (State >= 0 && CmdsDone < Nr && Environment.TickCount - StartTick < 2000) Thread.Sleep(10);
        }

        public static void SetBrightness(byte Value, bool Store)
        {
            if (Store) D.Brightness = Value;
            // LcdProzent takes the requested value before the board answers, and HandleBrightness
            // compares against that value.
            LcdProzent = Value;
            AddNextParamUartCmd((uint)tUartCmds.SetBrightness, Value);
        }

        public static void SetBeeperControl(bool On)
        {
            AddNextParamUartCmd((uint)tUartCmds.SetBeeperControl, On ? 1 : 0);
        }

        public static void SetBootLoader()
        {
            // With BslImage null, SendCmd treats this SetBootLoader as the final bootloader step,
            // so it posts progress 100 and desktop ready right away.
            BslImage = null;
            AddNextUartCmd((uint)tUartCmds.SetBootLoader);
        }

        // desktop firmware: starts the bootloader, then sends the image block by block (36784 progress, 36787 ready)
        public static void FirmwareUpdate(byte[] Image)
        {
            // The image is stored before queuing, so SetBootLoader is not taken as the last step.
            // For a 120-byte image, blocks 0, 1 and 2 are queued (offsets 0, 56, 112), and the
            // last block carries 8 bytes.
            BslImage = Image;
            AddNextUartCmd((uint)tUartCmds.SetBootLoader);
            for (int i = 0; i * BslBlockSize < Image.Length; i++) AddNextParamUartCmd((uint)tUartCmds.BslData, i);
        }

        // BattProz1 and BattState from BattValAct/BattValMax and the power adapter.
        public static void CalcBattProzent()
        {
            // A zero or negative reading of either value counts as a battery error with 0 %.
            if (BattValMax <= 0 || BattValAct <= 0)
            {
                BattProz1 = 0;
                BattState = -2;
                return;
            }
            // For example, act 1800 and max 2000 give 90 %: charging (-1) with the power adapter,
            // discharging (-3) without it. act above max is capped at 100, which with the adapter
            // means charged (-4).
            BattProz1 = (int)Math.Min(100L, (long)BattValAct * 100 / BattValMax);
            if (!PowerAdapterPresent) BattState = -3;
            else if (BattProz1 >= 100) BattState = -4;
            else BattState = -1;
        }

        // LCD % for the last light sensor value: with BrightnessAuto from aHellKurve, with HellHyst only taken
        // when it differs by at least HellHystProz points from the LCD % in effect; otherwise D.Brightness.
        public static int HandleBrightness()
        {
            if (!D.BrightnessAuto || !SensorBrightnessExists) return D.Brightness;
            int Ziel = aHellKurve[aHellKurve.Length - 1].Proz;
            for (int i = 1; i < aHellKurve.Length; i++)
                if (SensorBrightness < aHellKurve[i].Lux)
                {
                    sHell a = aHellKurve[i - 1], b = aHellKurve[i];
                    // Linear interpolation with integer division. For example, 60 lux lies between
                    // (20, 30) and (100, 50), giving 30 + 40 * 20 / 80 = 40 %. At 1000 lux or more
                    // the loop finds no segment and Ziel stays 100; a negative reading is treated
                    // as 0 lux, giving 10.
                    Ziel = a.Proz + (Math.Max(SensorBrightness, 0) - a.Lux) * (b.Proz - a.Proz) / (b.Lux - a.Lux);
                    break;
                }
            // For example, with LcdProzent 40 and HellHystProz 5, a Ziel of 43 is not sent but 46
            // is. When LcdProzent is negative the value is always sent.
            if (LcdProzent < 0 || !D.HellHyst || Math.Abs(Ziel - LcdProzent) >= D.HellHystProz)
                SetBrightness((byte)Ziel, false);
            // LcdProzent is either the value just sent or the earlier value kept by the
            // hysteresis.
            return LcdProzent;
        }

        private static void Post(int Msg, int wParam, int lParam)
        {
            // Without a window handle the report is silently dropped.
            if (App.AppWindowHandle != IntPtr.Zero) D.PostMessage(App.AppWindowHandle, Msg, wParam, lParam);
        }

        // Posts a log message and waits (max. 200 ms) until the main window has logged the buffer.
        private static void PostAndWait(int Msg, int wParam, int lParam, bool Answer)
        {
            if (App.AppWindowHandle == IntPtr.Zero) return;
            // The flag is cleared before posting, so a flag left set by an earlier message cannot
            // end this wait. The wait ends when the flag is set outside this method or after 200
            // ms, before bOutBuff or bAntwortBytes is reused.
            if (Answer) AnswReceived = false; else CmdSended = false;
            D.PostMessage(App.AppWindowHandle, Msg, wParam, lParam);
            int StartTick = Environment.TickCount;
            while (!(Answer ? AnswReceived : CmdSended) && Environment.TickCount - StartTick < 200) Thread.Sleep(2);
        }

        private static void CommandExecute()
        {
            // BattTick starts one period in the past, so the first battery poll is due at once;
            // the first light poll waits a full interval.
            int BattTick = Environment.TickCount - BattPollTime_ms;
            int HellTick = Environment.TickCount;
            while (CommandThreadRun)
            {
                Thread.Sleep(10);
                // While State is negative (closed or after an error) nothing is sent, and queued
                // commands stay until Init clears them.
                if (State < 0) continue;
                sUartCmd Cmd;
                lock (NextCmds)
                {
                    // Polls are queued only when the queue is empty, so queued commands go first,
                    // and the battery poll takes precedence over the light poll. Each poll also
                    // raises CmdsQueued, so ticket numbers stay in step with CmdsDone.
                    if (NextCmds.Count == 0)
                    {
                        if (Environment.TickCount - BattTick >= BattPollTime_ms)
                        {
                            BattTick = Environment.TickCount;
                            NextCmds.Enqueue(new sUartCmd { Cmd = (uint)tUartCmds.GetBattState });
                            CmdsQueued++;
                        }
                        else if (Environment.TickCount - HellTick >= (D.HellSensorFast ? HellPollTimeFast_ms : HellPollTime_ms))
                        {
                            HellTick = Environment.TickCount;
                            NextCmds.Enqueue(new sUartCmd { Cmd = (uint)tUartCmds.GetBrightVal });
                            CmdsQueued++;
                        }
                        // A poll just queued is sent on the next pass, 10 ms later.
                        continue;
                    }
                    Cmd = NextCmds.Dequeue();
                }
                // SendCmd runs outside the lock, so callers can keep queuing during its answer
                // wait of up to 500 ms.
                SendCmd(Cmd);
                CmdsDone++;
            }
        }

        private static void SendCmd(sUartCmd Cmd)
        {
            bool Bsl = Cmd.Cmd == (uint)tUartCmds.BslData;
            bool Boot = Bsl || Cmd.Cmd == (uint)tUartCmds.SetBootLoader;
            // For a 120-byte image, block 2 gives 3 * 56 = 168 >= 120, so it is last. A
            // SetBootLoader is last only when no image is set.
            bool Last = Bsl ? (Cmd.Par + 1) * BslBlockSize >= BslImage.Length : BslImage == null;   // bootloader: the step that ends it
            if (Boot)
            {
                BootLoaderActive = true;
                if (!Bsl) Post(36784, 0, 0);
            }
            int n = 1;                                  // data bytes
            if (Bsl)
            {
                // For the last block of a 120-byte image, n = min(56, 120 - 112) = 8.
                n = Math.Min(BslBlockSize, BslImage.Length - Cmd.Par * BslBlockSize);
                Array.Copy(BslImage, Cmd.Par * BslBlockSize, bOutBuff, 3, n);
            }
            else bOutBuff[3] = (byte)Cmd.Par;
            bOutBuff[0] = 0x02;
            // The length byte counts start, length, command and checksum plus the n data bytes: 5
            // for a one-parameter command, 60 for a full block.
            bOutBuff[1] = (byte)(n + 4);
            bOutBuff[2] = (byte)Cmd.Cmd;
            bOutBuff[n + 3] = CheckSum(bOutBuff, n + 3);
            // The event is reset before writing, so an earlier late answer's Set cannot be taken
            // as this command's answer.
            AnswerEvent.Reset();
            uint Written;
            if (LibFT260.FT260_UART_Write(Handle, bOutBuff, (uint)bOutBuff.Length, (uint)(n + 4), out Written) != FT260_STATUS.FT260_OK || Written != n + 4)
            {
                // State -3 stops the command thread from sending anything more until Init runs
                // again.
                State = -3;
                if (Boot) Post(36787, 0, 0);
                BootLoaderActive = false;
                return;
            }
            PostAndWait(Boot ? 36785 : 36773, 0, 0, false);
            // On timeout, State -3 blocks any further sends, but the progress and ready reports
            // below still run.
            bool Answered = AnswerEvent.WaitOne(AnswerTimeout_ms);
            if (!Answered)
            {
                State = -3;
                if (Boot) Post(36786, 0, 0);
                else Post(36776, (int)Cmd.Cmd, 0);
            }
            // For example, block 0 of 120 bytes gives 56 * 100 / 120 = 46 %.
            if (Bsl) Post(36784, 0, Math.Min(100, (Cmd.Par + 1) * BslBlockSize * 100 / BslImage.Length));
            if (Boot && (Last || !Answered))
            {
                if (!Bsl) Post(36784, 0, 100);
                // wParam 1 reports that the bootloader step or transfer ended answered, 0 that it
                // failed.
                Post(36787, Answered ? 1 : 0, 0);
                if (!Answered) lock (NextCmds) NextCmds.Clear();   // a failed transfer sends no further blocks
                BslImage = null;
            }
            // BootLoaderActive is true only while one bootloader command waits, so HandleAnswer
            // logs only that answer as a bootloader frame.
            BootLoaderActive = false;
        }

        private static byte CheckSum(byte[] Buff, int Len)
        {
            int Sum = 0;
            for (int i = 0; i < Len; i++) Sum += Buff[i];
            // The cast keeps the low byte of the int sum: for example 0x02 + 0x05 + 0x15 + 0x32 =
            // 0x4E.
            return (byte)Sum;
        }

        private static void UartReadExecute()
        {
            byte[] Rx = new byte[64];
            byte[] Frame = new byte[64];
            // Frame and FrameLen persist across reads, so a frame split over several reads is
            // still assembled.
            int FrameLen = 0;
            while (UartReadThreadRun)
            {
                uint Read;
                if (LibFT260.FT260_UART_Read(Handle, Rx, (uint)Rx.Length, (uint)Rx.Length, out Read) != FT260_STATUS.FT260_OK || Read == 0)
                {
                    Thread.Sleep(5);
                    continue;
                }
                for (int i = 0; i < Read; i++)
                {
                    // Bytes before a start byte 0x02 are skipped.
                    if (FrameLen == 0 && Rx[i] != 0x02) continue;
                    Frame[FrameLen++] = Rx[i];
                    // A length outside 4..64 discards the partial frame, and assembly restarts at
                    // the next 0x02 in the stream.
                    if (FrameLen >= 2 && (Frame[1] < 4 || Frame[1] > Frame.Length))
                        FrameLen = 0;
                    else if (FrameLen >= 2 && FrameLen == Frame[1])
                    {
                        // A frame with a wrong checksum is dropped without setting AnswerEvent, so
                        // the waiting command times out.
                        if (Frame[FrameLen - 1] == CheckSum(Frame, FrameLen - 1)) HandleAnswer(Frame, FrameLen);
                        FrameLen = 0;
                    }
                }
            }
        }

        private static void HandleAnswer(byte[] Frame, int Len)
        {
            // The frame is copied for the posted log message before decoding.
            Array.Copy(Frame, bAntwortBytes, Len);
            if (BootLoaderActive) PostAndWait(36786, 1, Len, true);
            else PostAndWait(36774, 0, 0, true);
            // n excludes start, length, command and checksum bytes.
            int n = Len - 4;    // data bytes
            switch ((tUartCmds)Frame[2])
            {
                case tUartCmds.GetVersion:
                    Version = Encoding.ASCII.GetString(Frame, 3, n);
                    Post(36777, 0, 0);
                    break;
                case tUartCmds.GetInformation2:
                    if (n >= 2) Information2 = (uint)(Frame[3] | Frame[4] << 8);
                    break;
                case tUartCmds.GetBattState:
                    // Six data bytes occupy frame indices 3..8; shorter answers are ignored but
                    // still release the waiting command.
                    if (n < 6) break;
                    BattValAct = Frame[3] | Frame[4] << 8;
                    BattValMax = Frame[5] | Frame[6] << 8;
                    BatteryPresent = (Frame[8] & 1) != 0;
                    PowerAdapterPresent = (Frame[8] & 2) != 0;
                    Post(36768, BattValAct, 0);
                    // PresenceFlags starts at -1, which no byte equals, so the first answer always
                    // reports presence.
                    if (Frame[8] != PresenceFlags)
                    {
                        PresenceFlags = Frame[8];
                        Post(36771, 0, 0);
                    }
                    if (Frame[7] != ReadBattError)
                    {
                        ReadBattError = Frame[7];
                        Post(36775, 3, ReadBattError);
                    }
                    CalcBattProzent();
                    Post(36772, BattProz1, BattState);
                    // For example, 87 % gives 17 and is reported as 85 %; reports repeat only when
                    // the 5 % step changes.
                    if (BattProz1 / 5 != BattProz5)
                    {
                        BattProz5 = BattProz1 / 5;
                        Post(36769, BattProz5 * 5, BattState);
                    }
                    break;
                case tUartCmds.GetBrightVal:
                    if (n < 2) break;
                    SensorBrightnessRoh = (ushort)(Frame[3] | Frame[4] << 8);
                    // 0xFFFF means no sensor: if automatic brightness was following it, the stored
                    // manual value is restored.
                    if (SensorBrightnessRoh == 0xFFFF)
                    {
                        if (SensorBrightnessExists && D.BrightnessAuto) SetBrightness(D.Brightness, false);
                        SensorBrightnessExists = false;
                        Post(36770, -1, 0);
                        break;
                    }
                    SensorBrightnessExists = true;
                    // For example, raw 0x3100 has exponent 3 and mantissa 256, giving 256 << 3 =
                    // 2048, / 100 = 20 lux.
                    SensorBrightness = ((SensorBrightnessRoh & 0x0FFF) << (SensorBrightnessRoh >> 12)) / 100;
                    Post(36770, SensorBrightness, 0);
                    break;
            }
            // The event is set after the fields are updated, for any valid frame whatever its
            // command byte, so the command thread moves on with the decoded values.
            AnswerEvent.Set();
        }
    }
}
