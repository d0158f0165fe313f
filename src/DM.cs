/*
 * Runs a binary serial protocol to the measuring column. Callers put actions in a queue, and one
 * background worker sends them one at a time and waits for the answer with the same code. Incoming
 * frames update the static state and correction tables, then post a window message so the UI can
 * react. QueueActions is locked because callers and the worker share it, and RxBuf's lock keeps
 * OpenComPort from replacing the port while the worker reads it. Log lines and bootloader blocks
 * reach the UI through shared lists and the CmdSended/AnswReceived flags, and a timer posts the
 * periodic ticks.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace _817_WPF
{
    // DM: the serial link to the measuring column (HG1/817): action queue, worker thread, answers -> state + window messages.
    //
    // Frame format (binary, all integers little-endian, 115200 baud 8N1):
    //   command (program -> column):  0xA5  code  lenLo lenHi  param[len]  chk
    //   answer  (column -> program):  0x5A  kind  lenLo lenHi  data[len]   chk
    //   chk = (code/kind + lenLo + lenHi + all param/data bytes) & 0xFF
    // One command frame per queued action: code = (int)tAction, param = the parameter bytes of the action.
    // The column answers every command with an answer frame of kind = the command's code (worker waits for it, 1 s timeout);
    // its data per command:
    //   aHeat             int16 °C*10                      -> Heat, sHeat, msg 33780
    //   aHeatHR           int32 °C*10000                   -> HeatHR, msg 33781
    //   aLenCorrState     byte 0/1                         -> KorrState, msg 33782
    //   aGetRefStatus     byte tRefStatus                  -> RefStatus, Referenziert, msg 33794
    //   aGetAllZCorrFacts byte table, n * (int32 MaschinenPos, int32 Ref, int32 Mess) -> LstZKorr[0] (table 0), msg 33783
    //   aGetAllXCorrFacts n * (int32 MaschinenPos, int32 Abweichung)             -> LstXKorrektur[0], XKorrReaded, msg 33785
    //   aSetAllXCorrFacts -                                -> msg 33786
    //   aGetVersion       ASCII                            -> FirmwareVersion, msg 33796
    //   aHorzSystemOn     byte connected, uint32 ArtNr, uint32 SerNr, ASCII name -> HorzName/HorzArtNr/HorzSerNr, msg 33793
    //   aBslData          byte ok, answer bytes            -> bAntwortBytes, msgs 33791, 33789 (progress), 33792 (last block)
    //   all other codes   no data (acknowledge)
    // Frames the column sends by itself:
    //   0x81 Z position   int32 raw (streamed at the measuring rate while aMeasure is on) -> AktMaschinenPos, msg 33778
    //   0x82 X position   int32 raw of the horizontal system                            -> msg 33779 (wParam)
    //   0x83 dock keys    byte bit mask                                                 -> StatusButtons, msg 33788
    //   0x84 reference    byte tRefStatus                                               -> as aGetRefStatus
    //   0x85 error        byte kind, int32 value                                        -> msg 33818 (wParam kind, lParam value)
    //   0x86 echo         -                                                             -> msg 33770
    public static partial class DM
    {
        #region Aktionen

        public enum tAction
        {
            /// <summary>
            /// The values run on from 1 without gaps, so aBslData is 37 and each member's number is
            /// the frame code and the index into aActionDef.
            /// </summary>
            aMeasure = 1, aMeasureOff, aStopMotor, aDriveUp, aDriveDown, aRefRun, aGetRefStatus, aHeat, aHeatHR, aHeatCorrOn,
            aHeatCorrOff, aSetHeatCorrFact, aSetHeatCorrOffs, aLenCorrOn, aLenCorrOff, aLenCorrState, aGetAllZCorrFacts, aSetAllZCorrFacts, aGetAllXCorrFacts, aSetAllXCorrFacts,
            aGetCalibDate, aSetCalibDate, aSetSerialNo, aSetArticleNo, aGetVersion, aSendMeasurementDone, aSOFA, aSetMaschinenValue, aSetHorzSystem, aHorzSystemOn,
            aHorzSystemOff, aMillimessCmd, aFourTimes, aOszDelete, aFilterSet, aFilterRead, aBslData
            // 38..55: codes of the column without a name in the program (service list only)
        }

        /// <summary>
        /// Display text and parameter byte count for one command code.
        /// </summary>
        public struct sActionDef
        {
            public string Txt;
            public byte ParamSize;
            public sActionDef(string txt, byte paramSize) { Txt = txt; ParamSize = paramSize; }
        }

        /// <summary>
        /// Filled once when the class is initialised, with one entry for each code from 0 to 55.
        /// </summary>
        public static sActionDef[] aActionDef = ActionDefs();

        static sActionDef[] ActionDefs()
        {
            // 56 entries cover codes 0..55. Index 0 matches the idle AktAction code 0, which has
            // no enum member.
            sActionDef[] a = new sActionDef[56];
            a[0] = new sActionDef("", 0);
            a[1] = new sActionDef("Measure", 1);
            a[2] = new sActionDef("Measure off", 0);
            a[3] = new sActionDef("Stop motor", 0);
            a[4] = new sActionDef("Drive up", 1);
            a[5] = new sActionDef("Drive down", 1);
            a[6] = new sActionDef("Reference run", 0);
            a[7] = new sActionDef("Get reference status", 0);
            a[8] = new sActionDef("Heat", 1);
            a[9] = new sActionDef("Heat HR", 1);
            a[10] = new sActionDef("Heat corr on", 0);
            a[11] = new sActionDef("Heat corr off", 0);
            a[12] = new sActionDef("Set heat corr factor", 2);
            a[13] = new sActionDef("Set heat corr offset", 3);
            a[14] = new sActionDef("Length corr on", 0);
            a[15] = new sActionDef("Length corr off", 0);
            a[16] = new sActionDef("Length corr state", 0);
            a[17] = new sActionDef("Get all Z corr facts", 1);
            a[18] = new sActionDef("Set all Z corr facts", 0);
            a[19] = new sActionDef("Get all X corr facts", 2);
            a[20] = new sActionDef("Set all X corr facts", 0);
            a[21] = new sActionDef("Get calib date", 0);
            a[22] = new sActionDef("Set calib date", 8);
            a[23] = new sActionDef("Set serial no", 4);
            a[24] = new sActionDef("Set article no", 4);
            a[25] = new sActionDef("Get version", 0);
            a[26] = new sActionDef("Measurement done", 0);
            a[27] = new sActionDef("SOFA", 1);
            a[28] = new sActionDef("Set machine value", 7);
            a[29] = new sActionDef("Set horz system", 40);
            a[30] = new sActionDef("Horz system on", 0);
            a[31] = new sActionDef("Horz system off", 0);
            a[32] = new sActionDef("Millimess cmd", 0);
            a[33] = new sActionDef("Four times", 1);
            a[34] = new sActionDef("Osz delete", 2);
            a[35] = new sActionDef("Filter set", 3);
            a[36] = new sActionDef("Filter read", 1);
            a[37] = new sActionDef("Bootloader data", 0);
            // Codes without a name get a generic text such as "Code 40", so every code in range
            // has an entry.
            for (int i = 38; i < a.Length; i++) a[i] = new sActionDef("Code " + i.ToString(), 0);
            return a;
        }

        /// <summary>
        /// One queued command: the code plus its own copy of the parameter bytes.
        /// </summary>
        public class cAction
        {
            public tAction Action;
            public byte[] Param;
        }

        static readonly Queue<cAction> QueueActions = new Queue<cAction>();
        /// <summary>
        /// The action in flight. The worker resets it to code 0 when the queue is empty.
        /// HandleFrame compares answer codes with it.
        /// </summary>
        public static cAction AktAction = new cAction { Action = 0, Param = new byte[0] };

        /// <summary>
        /// Copies the first len bytes, so the caller may reuse par afterwards, and len 0 allows par
        /// to be null. The lock is needed because callers enqueue while the worker thread dequeues.
        /// </summary>
        public static void AddNextParamAction(tAction a, byte[] par, int len)
        {
            byte[] p = new byte[len];
            if (len > 0) Array.Copy(par, p, len);
            lock (QueueActions) QueueActions.Enqueue(new cAction { Action = a, Param = p });
        }

        public static void AddNextAction(tAction a) { AddNextParamAction(a, null, 0); }

        /// <summary>
        /// BitConverter gives the four bytes in the host's byte order.
        /// </summary>
        public static void AddNextUIntAction(tAction a, uint value) { AddNextParamAction(a, BitConverter.GetBytes(value), 4); }

        public static void AddNextMillimessCmd(string cmd)
        {
            byte[] b = Encoding.ASCII.GetBytes(cmd);
            AddNextParamAction(tAction.aMillimessCmd, b, b.Length);
        }

        /// <summary>
        /// Drops only the waiting actions. The one already sent keeps its pending answer.
        /// </summary>
        public static void ClearAllActions()
        {
            lock (QueueActions) QueueActions.Clear();
        }

        static cAction NextAction()
        {
            // Returns null on an empty queue. The worker takes that as "nothing to send".
            lock (QueueActions) return QueueActions.Count > 0 ? QueueActions.Dequeue() : null;
        }

        #endregion

        #region Zustand

        public enum tMoveState { msStopped, msMoveUp, msMoveDown }
        public enum tRefStatus { rsNotDetected, rsDetected, rsLost }

        /// <summary>
        /// Z position as streamed, before the Z correction. XKorr interpolates at it, and
        /// HandleFrame posts the corrected copy.
        /// </summary>
        public static int AktMaschinenPos = 0;
        public static int StatusButtons = 0;
        /// <summary>
        /// The defaults are 20 °C in both scales: 200 / 10 and 200000 / 10000.
        /// </summary>
        public static int Heat = 200;          // °C * 10
        public static int HeatHR = 200000;     // °C * 10000
        public static string sHeat = "";
        public static bool KorrState = false;
        public static bool Referenziert = false;
        public static tRefStatus RefStatus = tRefStatus.rsNotDetected;
        public static bool Abbruch = false;
        /// <summary>
        /// Counts frames that passed the checksum check.
        /// </summary>
        public static int DmInCnt = 0;
        public static string HorzName = "";
        public static uint HorzArtNr = 0;
        public static uint HorzSerNr = 0;
        public static string FirmwareVersion = "";

        const int MoveSchwelle = 5;            // raw change between two Z samples that counts as moving (0.5 µm)
        static tMoveState AktMoveState = tMoveState.msStopped;
        /// <summary>
        /// int.MaxValue means no previous sample, so the first Z sample always counts as stopped.
        /// </summary>
        static int LetztePos = int.MaxValue;

        // movement of the program's own drive commands (until the slide stands after aStopMotor) is no quick-mode movement
        static volatile bool MotorVomProgramm, StopGesendet;

        /// <summary>
        /// Reports stopped while a drive started by the program is still running. The flags are
        /// cleared only once a Z sample after aStopMotor shows the slide standing.
        /// </summary>
        public static tMoveState MoveState() { return MotorVomProgramm ? tMoveState.msStopped : AktMoveState; }

        // log handshake with MainWindow (msgs 33771/33772, 33790/33791)
        public static List<string> LstSend = new List<string>();
        public static List<string> LstRec = new List<string>();
        /// <summary>
        /// Both flags start true, so the first log entry does not have to wait for the UI.
        /// </summary>
        public static bool CmdSended = true;
        public static bool AnswReceived = true;

        // correction tables: [0] factory (device), [1] customer
        public static List<ZKorrZeile>[] LstZKorr = new List<ZKorrZeile>[2] { new List<ZKorrZeile>(), new List<ZKorrZeile>() };
        public static List<ZKorrZeile> LstKalib = new List<ZKorrZeile>();
        public static List<XKorrZeile>[] LstXKorrektur = new List<XKorrZeile>[2] { new List<XKorrZeile>(), new List<XKorrZeile>() };
        public static bool XKorrReaded = false;

        // bootloader
        public static bool FirmwareUpdateRunning = false;
        /// <summary>
        /// The last bootloader block sent, handed to the UI with message 33790 instead of a log
        /// line.
        /// </summary>
        public static byte[] bOutBuff = new byte[1];
        public static byte[] bAntwortBytes = new byte[0];
        const int BslBlockSize = 64;
        /// <summary>
        /// BslBlocks is set by FirmwareUpdate. BslBlocksDone counts answered or timed-out blocks
        /// and drives the progress percentage.
        /// </summary>
        static int BslBlocks, BslBlocksDone;
        static bool BslOk;                     // every block answered ok

        #endregion

        #region Frames

        public const byte SyncCmd = 0xA5, SyncAnsw = 0x5A;
        public const byte kZPos = 0x81, kXPos = 0x82, kTasten = 0x83, kRefStatus = 0x84, kFehler = 0x85, kEcho = 0x86;

        public static byte[] BuildFrame(tAction a, byte[] par) { return Frame(SyncCmd, (byte)a, par); }

        /// <summary>
        /// The 16-bit length field keeps only the low two bytes of n. Example: command aHeat (8)
        /// with parameter {1} gives A5 08 01 00 01 0A, where 0A = 8 + 1 + 0 + 1.
        /// </summary>
        public static byte[] Frame(byte sync, byte code, byte[] data)
        {
            int n = data == null ? 0 : data.Length;
            byte[] f = new byte[n + 5];
            f[0] = sync;
            f[1] = code;
            f[2] = (byte)(n & 0xFF);
            f[3] = (byte)(n >> 8);
            if (n > 0) Array.Copy(data, 0, f, 4, n);
            f[n + 4] = Chk(f, n);
            return f;
        }

        /// <summary>
        /// Sums f[1] through f[n+3]: code, both length bytes and the data, leaving out the sync
        /// byte.
        /// </summary>
        static byte Chk(byte[] f, int n)
        {
            int s = 0;
            for (int i = 1; i < n + 4; i++) s += f[i];
            return (byte)(s & 0xFF);
        }

        static readonly List<byte> RxBuf = new List<byte>();

        // bytes as read from the port: split into answer frames
        public static void ReceiveBytes(byte[] b, int n)
        {
            // Bytes may arrive split over several reads, so they pile up here until whole frames
            // can be cut off.
            for (int i = 0; i < n; i++) RxBuf.Add(b[i]);
            while (true)
            {
                while (RxBuf.Count > 0 && RxBuf[0] != SyncAnsw) RxBuf.RemoveAt(0);
                // Five bytes is the smallest frame (sync, kind, two length bytes, checksum), so
                // the length can be read only from here on.
                if (RxBuf.Count < 5) return;
                int len = RxBuf[2] | (RxBuf[3] << 8);
                // Example: a Z position has 4 data bytes, so 9 bytes are needed. With fewer, the
                // method returns and the next read completes the frame.
                if (RxBuf.Count < len + 5) return;
                byte[] f = RxBuf.GetRange(0, len + 5).ToArray();
                // The frame is removed before it is handled, even if its checksum turns out wrong.
                // The loop then goes on with the next frame in the buffer.
                RxBuf.RemoveRange(0, len + 5);
                HandleFrame(f);
            }
        }

        // one complete answer frame: update the state and tables, post the messages
        public static void HandleFrame(byte[] f)
        {
            // Callers pass a whole frame whose length matches its length bytes, as ReceiveBytes
            // does.
            int len = f[2] | (f[3] << 8);
            if (f[len + 4] != Chk(f, len))
            {
                // A bad checksum is reported as error kind 5, with the frame kind in lParam, and
                // the frame is dropped without touching any state.
                Post(33818, 5, f[1]);
                return;
            }
            byte kind = f[1];
            byte[] d = new byte[len];
            Array.Copy(f, 4, d, 0, len);
            DmInCnt++;
            switch (kind)
            {
                case kZPos:
                    int z = BitConverter.ToInt32(d, 0);
                    // Compares with the previous sample. With MoveSchwelle 5, going from 1000 to
                    // 1010 counts as moving up, 1000 to 994 as moving down, and 1000 to 1003 as
                    // stopped.
                    if (LetztePos != int.MaxValue && z - LetztePos > MoveSchwelle) AktMoveState = tMoveState.msMoveUp;
                    else if (LetztePos != int.MaxValue && LetztePos - z > MoveSchwelle) AktMoveState = tMoveState.msMoveDown;
                    else AktMoveState = tMoveState.msStopped;
                    // The stop sent by the program counts as done only once a stopped sample
                    // arrives. From then on, movement again counts as quick-mode movement.
                    if (StopGesendet && AktMoveState == tMoveState.msStopped) MotorVomProgramm = StopGesendet = false;
                    LetztePos = z;
                    AktMaschinenPos = z;
                    // Only the local copy is corrected. AktMaschinenPos keeps the raw value that
                    // XKorr interpolates at.
                    ZKorr(ref z);
                    Post(33778, 0, z);
                    // Position frames return here, so the stream at the measuring rate never
                    // reaches LogRec.
                    return;
                case kXPos:
                    Post(33779, BitConverter.ToInt32(d, 0), 0);
                    return;
                case kTasten:
                    StatusButtons = d[0];
                    Post(33788, 0, 0);
                    break;
                case kRefStatus:
                    SetRefStatus(d[0]);
                    break;
                case kFehler:
                    Post(33818, d[0], BitConverter.ToInt32(d, 1));
                    break;
                case kEcho:
                    Post(33770, 0, 0);
                    break;
                default:
                    HandleAnswer((tAction)kind, d);
                    // Only an answer with the in-flight code releases the worker. An answer with
                    // any other code is handled but leaves it waiting.
                    if (WaitAnswer && kind == (byte)AktAction.Action) WaitAnswer = false;
                    // Bootloader answers skip LogRec because message 33791 already carries them.
                    if (kind == (byte)tAction.aBslData) return;     // logged by the UI on 33791
                    break;
            }
            LogRec("< " + ((tAction)kind).ToString() + " " + BitConverter.ToString(d));
        }

        static void HandleAnswer(tAction a, byte[] d)
        {
            switch (a)
            {
                case tAction.aHeat:
                    Heat = BitConverter.ToInt16(d, 0);
                    // Heat is tenths of a degree. Example: 200 shows as "20.0 °C", or with
                    // Fahrenheit as 32 + 20.0 * 1.8 = "68.0 °F".
                    sHeat = D.TempAnzeigeCelsius ? (Heat / 10.0).ToString("0.0") + " °C" : (32.0 + Heat / 10.0 * 1.8).ToString("0.0") + " °F";
                    Post(33780, 0, 0);
                    break;
                case tAction.aHeatHR:
                    HeatHR = BitConverter.ToInt32(d, 0);
                    Post(33781, 0, 0);
                    break;
                case tAction.aLenCorrState:
                    KorrState = d[0] != 0;
                    Post(33782, 0, 0);
                    break;
                case tAction.aGetRefStatus:
                    SetRefStatus(d[0]);
                    break;
                case tAction.aGetAllZCorrFacts:
                    List<ZKorrZeile> lz = new List<ZKorrZeile>();
                    // Rows start after the table byte. Example: 25 data bytes give rows at 1 and
                    // 13, and a trailing part-row is ignored.
                    for (int i = 1; i + 12 <= d.Length; i += 12)
                        lz.Add(new ZKorrZeile { iMaschinenPosRoh = BitConverter.ToInt32(d, i), iRefValRoh = BitConverter.ToInt32(d, i + 4), iMessValRoh = BitConverter.ToInt32(d, i + 8) });
                    // Only table 0 is stored and announced. Rows for any other table number are
                    // parsed and then dropped.
                    if (d[0] == 0)
                    {
                        LstZKorr[0] = lz;
                        Post(33783, 0, 0);
                    }
                    break;
                case tAction.aGetAllXCorrFacts:
                    List<XKorrZeile> lx = new List<XKorrZeile>();
                    // No header byte here: rows of 8 bytes start at 0, and leftover bytes are
                    // ignored.
                    for (int i = 0; i + 8 <= d.Length; i += 8)
                        lx.Add(new XKorrZeile { iMaschinenPosRoh = BitConverter.ToInt32(d, i), iAbweichungRoh = BitConverter.ToInt32(d, i + 4) });
                    LstXKorrektur[0] = lx;
                    XKorrReaded = true;
                    Post(33785, 0, 0);
                    break;
                case tAction.aSetAllXCorrFacts:
                    Post(33786, 0, 0);
                    break;
                case tAction.aGetVersion:
                    FirmwareVersion = Encoding.ASCII.GetString(d);
                    Post(33796, 0, 0);
                    break;
                case tAction.aHorzSystemOn:
                    // Layout: d[0] connected flag, 1..4 article number, 5..8 serial number, and
                    // the name fills the rest.
                    HorzArtNr = BitConverter.ToUInt32(d, 1);
                    HorzSerNr = BitConverter.ToUInt32(d, 5);
                    HorzName = Encoding.ASCII.GetString(d, 9, d.Length - 9);
                    Post(33793, d[0], 0);
                    break;
                case tAction.aBslData:
                    // d[0] is the ok byte, and the rest is the block's answer that the UI reads on
                    // message 33791.
                    bAntwortBytes = new byte[d.Length - 1];
                    Array.Copy(d, 1, bAntwortBytes, 0, bAntwortBytes.Length);
                    // Waits at most about 200 ms for the UI to take the previous answer, then
                    // overwrites it anyway.
                    WaitHandshake(ref AnswReceived);
                    AnswReceived = false;
                    Post(33791, d[0], bAntwortBytes.Length);
                    BslBlocksDone++;
                    BslOk &= d[0] != 0;
                    // Integer percentage. Example: 3 of 10 blocks gives 30. The zero check keeps
                    // an empty update from dividing by zero.
                    Post(33789, 0, BslBlocks == 0 ? 100 : BslBlocksDone * 100 / BslBlocks);
                    if (BslBlocksDone >= BslBlocks)
                    {
                        FirmwareUpdateRunning = false;
                        // The final message carries 1 only if every block answered ok. BslOk is an
                        // AND over all d[0] bytes, and a timed-out block counts as 0.
                        Post(33792, BslOk ? 1 : 0, BslBlocksDone);
                    }
                    break;
            }
        }

        static void SetRefStatus(byte b)
        {
            RefStatus = (tRefStatus)b;
            Referenziert = RefStatus == tRefStatus.rsDetected;
            Post(33794, 0, 0);
            // StartMeldung is set by GetAllParams. The first reference status after start-up posts
            // 33795 only if referenced, and the flag is cleared either way, so later statuses do
            // not post it again.
            if (StartMeldung && Referenziert) Post(33795, 1, 0);
            StartMeldung = false;
        }

        #endregion

        #region Meldungen

        /// <summary>
        /// Keeping the access to App in its own method that is never inlined means a failure to
        /// load App is raised when this method is compiled. That happens inside the try in Fenster,
        /// not when Fenster itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static IntPtr AppHandle() { return App.AppWindowHandle; }

        // handle of the main window; IntPtr.Zero without window (and where WPF's App type cannot load, e.g. Linux tests)
        static IntPtr Fenster()
        {
            try { return AppHandle(); }
            catch { return IntPtr.Zero; }
        }

        /// <summary>
        /// Without a window the message is dropped, so state updates still happen in tests or
        /// before the window exists.
        /// </summary>
        static void Post(int msg, int w, int l)
        {
            IntPtr h = Fenster();
            if (h != IntPtr.Zero) D.PostMessage(h, msg, w, l);
        }

        /// <summary>
        /// Returns once the flag reads true or after about 200 ms. TickCount differences stay
        /// correct across its wrap-around because int subtraction wraps too.
        /// </summary>
        static void WaitHandshake(ref bool flag)
        {
            int t = Environment.TickCount;
            while (!flag && Environment.TickCount - t < 200) Thread.Sleep(1);
        }

        /// <summary>
        /// Sent commands are logged whenever a window exists. LogRec also needs one of the log
        /// switches.
        /// </summary>
        static void LogSend(string s)
        {
            if (Fenster() == IntPtr.Zero) return;
            WaitHandshake(ref CmdSended);
            LstSend.Add(s);
            // Cleared after adding the line, so the next entry waits until the flag is set true
            // again or the wait runs out.
            CmdSended = false;
            Post(33771, 0, 0);
        }

        static void LogRec(string s)
        {
            if (Fenster() == IntPtr.Zero || !(D.DoCmdLog || D.DoStartCmdLog)) return;
            WaitHandshake(ref AnswReceived);
            LstRec.Add(s);
            AnswReceived = false;
            Post(33772, 0, 0);
        }

        #endregion

        #region Port und Worker

        static SerialPort Port;
        static Thread Worker;
        static volatile bool WorkerStop;
        static volatile bool WaitAnswer;
        static int SendTick;
        static int ComPortBreakCnt;
        static bool StartMeldung;
        const int AnswerTimeout = 1000;

        public static void OpenComPort(string port)
        {
            // The worker is created once and keeps running across port changes. In demo mode it
            // runs without a port and drains the queue.
            if (Worker == null)
            {
                WorkerStop = false;
                Worker = new Thread(ThreadExecute) { IsBackground = true };
                Worker.Start();
            }
            if (D.Demo) return;
            // Holding RxBuf's lock keeps the worker loop out while the old port closes and the new
            // one opens.
            lock (RxBuf)
            {
                if (Port != null) Port.Close();
                Port = new SerialPort(port, 115200, Parity.None, 8, StopBits.One);
                try { Port.Open(); }
                catch { Port = null; Post(33818, 4, 0); }
            }
        }

        static void ThreadExecute()
        {
            byte[] b = new byte[4096];
            while (!WorkerStop)
            {
                lock (RxBuf)
                {
                    try
                    {
                        // Reads only what is already buffered, up to 4096 bytes, so the loop never
                        // blocks on the port.
                        if (Port != null && Port.BytesToRead > 0) ReceiveBytes(b, Port.Read(b, 0, Math.Min(b.Length, Port.BytesToRead)));
                        if (WaitAnswer && Environment.TickCount - SendTick > AnswerTimeout)
                        {
                            WaitAnswer = false;
                            // Timeout is error kind 3 with the action code in lParam. Clearing
                            // WaitAnswer lets the next action go out.
                            Post(33818, 3, (int)AktAction.Action);
                            // A one-byte zero answer makes HandleAnswer count the block as done
                            // and failed, so progress and the final message still arrive.
                            if (AktAction.Action == tAction.aBslData) HandleAnswer(tAction.aBslData, new byte[1]);   // a lost block counts as failed
                        }
                        if (!WaitAnswer)
                        {
                            cAction a = NextAction();
                            if (a != null) Send(a);
                            else AktAction = new cAction { Action = 0, Param = new byte[0] };
                        }
                    }
                    catch (Exception)
                    {
                        // Any port error also drops the wait, and the counter in lParam tells how
                        // many breaks have happened so far.
                        WaitAnswer = false;
                        Post(33769, 0, ++ComPortBreakCnt);
                        Thread.Sleep(100);
                    }
                }
                Thread.Sleep(1);
            }
        }

        static void Send(cAction a)
        {
            // Set even without a port, so the idle reset and the timeout always refer to the
            // action taken last.
            AktAction = a;
            // WaitAnswer stays false here, so the worker takes the next action on its next pass.
            if (Port == null) return;          // DEMO or no port: the action is dropped
            // Drive commands mark the movement as the program's own. aStopMotor arms the check in
            // HandleFrame that clears the mark once the slide stands.
            if (a.Action == tAction.aDriveUp || a.Action == tAction.aDriveDown) { MotorVomProgramm = true; StopGesendet = false; }
            else if (a.Action == tAction.aStopMotor) StopGesendet = true;
            // The frame is always the parameter length plus five bytes.
            Port.Write(BuildFrame(a.Action, a.Param), 0, a.Param.Length + 5);
            // The timeout clock starts after the write, so the write time is not counted against
            // the 1 s.
            SendTick = Environment.TickCount;
            WaitAnswer = true;
            if (a.Action == tAction.aBslData)
            {
                bOutBuff = a.Param;
                WaitHandshake(ref CmdSended);
                CmdSended = false;
                Post(33790, 0, 0);
            }
            else LogSend("> " + a.Action.ToString() + " " + BitConverter.ToString(a.Param));
        }

        #endregion

        #region Timer

        static Timer TickTimer;
        static int TickCnt;

        // 100 ms base: 32972 blink every 500 ms, 32968 every 1 s, 32969 every 3 s, 32970 every 10 s
        public static void StartTimer()
        {
            TickCnt = 0;
            TickTimer = new Timer(delegate
            {
                TickCnt++;
                if (TickCnt % 5 == 0) Post(32972, 0, 0);
                if (TickCnt % 10 == 0) Post(32968, 0, 0);
                if (TickCnt % 30 == 0) Post(32969, 0, 0);
                if (TickCnt % 100 == 0) Post(32970, 0, 0);
            }, null, 100, 100);
        }

        public static void StopTimer()
        {
            // The order is timer, then worker, then port, so the worker is told to stop and given
            // up to 500 ms before the port it reads is closed.
            if (TickTimer != null) TickTimer.Dispose();
            TickTimer = null;
            WorkerStop = true;
            if (Worker != null) Worker.Join(500);
            Worker = null;
            if (Port != null) Port.Close();
            Port = null;
        }

        #endregion

        #region Abläufe

        // start-up: read what the main window needs; the reference status answer decides: 33794 (+ 33795 if referenced)
        public static void GetAllParams()
        {
            // Demo mode sets a referenced state directly and posts 33795 without any queued
            // actions.
            if (D.Demo)
            {
                Referenziert = true;
                RefStatus = tRefStatus.rsDetected;
                KorrState = D.WerksKorrektur;
                Post(33795, 1, 0);
                return;
            }
            // Set before queueing, so the reference answer, which is queued last and so handled
            // after the other answers, decides 33794 and 33795.
            StartMeldung = true;
            AddNextAction(tAction.aGetVersion);
            AddNextParamAction(tAction.aHeat, new byte[] { 1 }, 1);
            AddNextAction(tAction.aLenCorrState);
            AddNextParamAction(tAction.aGetAllZCorrFacts, new byte[] { 0 }, 1);
            AddNextAction(tAction.aGetRefStatus);
        }

        // thread-pool task: reference run until the mark is found or the box is cancelled (Abbruch), then 33795
        // (0: run done, the main window goes on to the zero points; 1: not referenced, main view as after "No")
        public static void RefFahrtAsyncMethod()
        {
            // Abbruch is cleared at the start, so a cancel from an earlier box does not end this
            // run.
            Abbruch = false;
            if (D.Demo)
            {
                Referenziert = true;
                RefStatus = tRefStatus.rsDetected;
            }
            else
            {
                Referenziert = false;       // the column drops its reference when the run starts; the mark sets it again (0x84)
                AddNextAction(tAction.aRefRun);
            }
            while (!Referenziert && !Abbruch) Thread.Sleep(50);
            if (!Referenziert)
            {
                // On cancel, pending commands are dropped first, so aStopMotor is the next command
                // sent.
                ClearAllActions();
                AddNextAction(tAction.aStopMotor);
            }
            Post(33795, Referenziert ? 0 : 1, 0);
        }

        public static void StartHorzSystem() { AddNextAction(tAction.aHorzSystemOn); }

        public static void StopHorzSystem() { AddNextAction(tAction.aHorzSystemOff); }

        /// <summary>
        /// Two zero parameter bytes match the two-byte size listed for this code in aActionDef.
        /// </summary>
        public static void ReadXKorr() { AddNextParamAction(tAction.aGetAllXCorrFacts, new byte[] { 0, 0 }, 2); }

        // factory Z table LstZKorr[0] to the device; clear = delete the device table
        public static void SendZKorrData(bool clear)
        {
            // The leading 0 is the table number, matching the table byte that starts the answer to
            // aGetAllZCorrFacts. With clear, only this byte is sent.
            List<byte> p = new List<byte> { 0 };
            if (!clear)
                foreach (ZKorrZeile z in LstZKorr[0])
                {
                    p.AddRange(BitConverter.GetBytes(z.iMaschinenPosRoh));
                    p.AddRange(BitConverter.GetBytes(z.iRefValRoh));
                    p.AddRange(BitConverter.GetBytes(z.iMessValRoh));
                }
            // Each row adds 12 bytes, so 10 rows give 121 parameter bytes.
            AddNextParamAction(tAction.aSetAllZCorrFacts, p.ToArray(), p.Count);
        }

        // factory X table LstXKorrektur[0] to the device; clear = delete the device table; the answer posts 33786
        public static void SendXKorrData(bool clear)
        {
            // Clearing sends an empty table, which makes a frame with zero parameter bytes.
            SendXKorrTabelle(clear ? new List<XKorrZeile>() : LstXKorrektur[0]);
        }

        // diagnosis: a test X table (0..500 mm every 50 mm, deviation 1 µm per row)
        public static void SendXKorrDataTest()
        {
            List<XKorrZeile> t = new List<XKorrZeile>();
            // 11 rows with 500000 raw (50 mm) between positions. Row i has deviation i * 10 raw,
            // so the row at 500 mm has 100 raw = 10 µm.
            for (int i = 0; i <= 10; i++) t.Add(new XKorrZeile { iMaschinenPosRoh = i * 500000, iAbweichungRoh = i * 10 });
            SendXKorrTabelle(t);
        }

        static void SendXKorrTabelle(List<XKorrZeile> t)
        {
            // Rows of 8 bytes with no header byte, the same layout the aGetAllXCorrFacts answer is
            // parsed with.
            List<byte> p = new List<byte>();
            foreach (XKorrZeile x in t)
            {
                p.AddRange(BitConverter.GetBytes(x.iMaschinenPosRoh));
                p.AddRange(BitConverter.GetBytes(x.iAbweichungRoh));
            }
            AddNextParamAction(tAction.aSetAllXCorrFacts, p.ToArray(), p.Count);
        }

        // bootloader: the firmware image in blocks of 64 bytes; per block 33790 (sent), 33791 (answer), 33789 (progress %), at the end 33792
        public static void FirmwareUpdate(byte[] image)
        {
            FirmwareUpdateRunning = true;
            // Rounds up. Example: 130 bytes give (130 + 63) / 64 = 3 blocks of 64, 64 and 2 bytes.
            BslBlocks = (image.Length + BslBlockSize - 1) / BslBlockSize;
            BslBlocksDone = 0;
            // The counters are reset before any block is queued, so every answer is counted
            // against the new total.
            BslOk = true;
            for (int i = 0; i < image.Length; i += BslBlockSize)
            {
                int n = Math.Min(BslBlockSize, image.Length - i);
                byte[] blk = new byte[n];
                Array.Copy(image, i, blk, 0, n);
                AddNextParamAction(tAction.aBslData, blk, n);
            }
        }

        #endregion
    }
}
