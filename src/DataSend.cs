/*
 * Sends measurement values (Messwert) over whichever output the selected D.tDataVerbindung names:
 * a serial port, an ANT wireless link, a Star printer, a text file on a USB drive, or nothing.
 * OpenPort and ClosePort set up and tear down the link and record its kind in DataVerbindung. The
 * send methods instead switch on D.DataVerbindung. The static PrintReady flag gates sending: a
 * send is dropped while it is false. Synchronous branches reset it at once, while printer jobs
 * reset it when their background task ends. The serial port also takes text commands, one per CR
 * or LF terminated line, and answers on the same port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;

using StarPRNTSDK;
using WPFMessageBox;


namespace _817_WPF
{
    internal class DataSend
    {
        /// <summary>
        /// Connection kind last passed to OpenPort. ClosePort uses it to decide what to tear down,
        /// so it must be the kind that was actually opened.
        /// </summary>
        public static D.tDataVerbindung DataVerbindung = D.tDataVerbindung.dvOff;

        /// <summary>
        /// Set true by OpenPort only for the serial link (copied from ComPortIsOpen) and for ANT
        /// after a successful Init. ClosePort skips all teardown while it is false.
        /// </summary>
        public static bool PortIsOpen = false;
        /// <summary>
        /// True only between a successful SerialPort.Open and CloseComPort. ComWrite and
        /// CloseComPort check it before touching ComPort.
        /// </summary>
        public static bool ComPortIsOpen = false;
        /// <summary>
        /// Refreshed by CheckConnected from whether the D.UsbDrive directory currently exists.
        /// </summary>
        public static bool USBConnected = false;
        public static string ProductKey = "";

        public static byte[] bOutBuff = new byte[100];

        public static SerialPort ComPort;

        /// <summary>
        /// Window message ids posted to App.AppWindowHandle by the receive handler:
        /// WM_DATA_NewSerialNo after an accepted S command, WM_DATA_Abbruch after POS or STOP.
        /// </summary>
        public const int WM_DATA_NewProductKey = 40768;
        public const int WM_DATA_NewSerialNo = 40769;
        public const int WM_DATA_Abbruch = 40770;

        /// <summary>
        /// Busy gate shared by all send paths. A send started while it is false returns without
        /// sending. For printer output it stays false until the background print finishes, so
        /// values sent during a print are dropped rather than queued.
        /// </summary>
        public static bool PrintReady = true;


        /// <summary>
        /// Any open link is closed first, so only one connection kind is active at a time. DV is
        /// recorded even when opening fails, and PortIsOpen then stays false.
        /// </summary>
        public static void OpenPort(D.tDataVerbindung DV)
        {
            if (PortIsOpen) ClosePort();

            switch (DV)
            {
                case D.tDataVerbindung.dvOff:
                    break;
                case D.tDataVerbindung.dvMarComUSB:
                    PortIsOpen = OpenComPort(D.DataSendComPort);
                    // ComPortIsOpen becomes true in OpenComPort only after SerialPort.Open
                    // succeeds, so PortIsOpen reports whether a port really opened.
                    PortIsOpen = ComPortIsOpen;
                    break;
                case D.tDataVerbindung.dvMarComFunk:
                    // Configure and StartThread run only after Init succeeds; otherwise PortIsOpen
                    // stays false.
                    if (ANT.Init())
                    {
                        ANT.Configure(D.AntDeviceNr, D.AntPairing, D.AntChannel, D.AntECO);
                        ANT.StartThread();
                        PortIsOpen = true;
                    }
                    break;
                case D.tDataVerbindung.dvDrucker:
                    // ConnectPrinterAsync is not awaited and PortIsOpen is not changed here.
                    Star.ConnectPrinterAsync();
                    break;
                // Nothing is opened for USB; availability is polled by CheckConnected.
                case D.tDataVerbindung.dvUSB:
                    break;
            }

            DataVerbindung = DV;
        }

        public static void ClosePort()
        {
            // Teardown follows the kind recorded at open time, not the current D.DataVerbindung.
            // The flag is cleared in every case.
            if (PortIsOpen)
                switch (DataVerbindung)
                {
                    case D.tDataVerbindung.dvOff:
                        break;
                    case D.tDataVerbindung.dvMarComUSB:
                        CloseComPort();
                        break;
                    case D.tDataVerbindung.dvMarComFunk:
                        // The worker thread started in OpenPort is stopped before the device is
                        // closed and shut down.
                        ANT.StopThread();
                        ANT.Close();
                        ANT.ShutDown();
                        break;
                    case D.tDataVerbindung.dvDrucker:
                        Star.UnconnectPrinter();
                        break;
                    case D.tDataVerbindung.dvUSB:
                        break;
                }
            PortIsOpen = false;
        }

        /// <summary>
        /// Only the printer and USB kinds are polled; for every other kind the flags stay as they
        /// are.
        /// </summary>
        public static void CheckConnected()
        {

            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvDrucker:
                    try
                    {
                        Star.CheckConnectedAsync();
                    }
                    catch
                    {
                        PortIsOpen = false;
                    }
                    break;
                case D.tDataVerbindung.dvUSB:
                    // Directory.Exists returns false rather than throwing for an empty or invalid
                    // path, so an unset drive reads as not connected.
                    USBConnected = Directory.Exists(D.UsbDrive);
                    break;
            }
        }

        /// <summary>
        /// Takes the PrintReady gate before dispatching. For example, two calls in a row on the
        /// printer link: the first clears the flag and starts a background print, and the second
        /// returns at once until that print task sets the flag back.
        /// </summary>
        public static void MesswertSenden(Messwert Mw, bool In2D)
        {
            if (!PrintReady) return;
            PrintReady = false;

            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvOff:
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvMarComUSB:
                    MesswertSendenMarComUSB(Mw);
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvMarComFunk:
                    MesswertSendenMarComFunk(Mw);
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvDrucker:
                    // The gate is not released here; MesswertSendenStarPrntAsyncMethod sets
                    // PrintReady when the print attempts end.
                    MesswertSendenStarPrntAsync(Mw);
                    break;
                case D.tDataVerbindung.dvUSB:
                    MesswertSpeichernUSB(Mw,In2D);
                    PrintReady = true;
                    break;
            }
        }

        /// <summary>
        /// Only the serial link writes the string, terminated with a carriage return like the
        /// replies in ComPort_DataReceived. Every other kind just releases the gate.
        /// </summary>
        public static void StringSendenMarcomUSB(string sWert)
        {
            if (!PrintReady) return;
            PrintReady = false;

            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvOff:
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvMarComUSB:
                    try
                    {
                        // A failed write is swallowed so the gate below is still released.
                        ComPort.Write(sWert + "\r");
                    }
                    catch
                    {
                    }
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvMarComFunk:
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvDrucker:
                    PrintReady = true;
                    break;
                case D.tDataVerbindung.dvUSB:
                    PrintReady = true;
                    break;
            }
        }

        /// <summary>
        /// The printer prints the whole list as one job behind the gate. USB writes one file and
        /// does not touch the gate. Every other kind sends the items one by one, in list order,
        /// through MesswertSenden, which takes and releases the gate for each item synchronously.
        /// </summary>
        public static void LstMesswerteSenden(List<Messwert> LstMw, bool In2D)
        {
            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvDrucker:
                    if (!PrintReady) return;
                    PrintReady = false;

                    SelectedMesswerteSendenStarPrntAsync(LstMw);
                    break;
                case D.tDataVerbindung.dvUSB:
                    SelectedMesswerteSpeichernUSB(LstMw, In2D);
                    break;
                default:
                    int i = App.AppWindow.DataGrid.SelectedItems.Count;
                    for (int f = 0; f < LstMw.Count; f++)
                        MesswertSenden(LstMw[f],In2D);
                    break;
            }
        }


        /// <summary>
        /// Wraps one value in a list so single and multiple saves share the same file naming.
        /// </summary>
        public static void MesswertSpeichernUSB(Messwert Mw, bool In2D)
        {
            List<Messwert> lstMw = new List<Messwert>();
            lstMw.Add(Mw);
            SelectedMesswerteSpeichernUSB(lstMw,In2D);
        }

        /// <summary>
        /// Builds the file name from UsbDrive, the text of LblTxtMesswerte, an optional "2D", "_"
        /// and the current date as yyMMdd plus ".TXT". For example, drive "E:", label "Serie1" and
        /// In2D true give "E:\Serie12D_yyMMdd.TXT". A null label adds nothing. Nothing is written
        /// when UsbDrive is empty or missing.
        /// </summary>
        public static void SelectedMesswerteSpeichernUSB(List<Messwert> LstMw, bool In2D)
        {
            // Long Output-File
            string DateStr = DateTime.Now.ToString("yyMMdd");
            if (D.UsbDrive != "")
                if (Directory.Exists(D.UsbDrive))
                {
                    string FName = D.UsbDrive + "\\" + App.AppWindow.LblTxtMesswerte.Content?.ToString();
                    if (In2D) FName += "2D";

                    D.ExportLstMesswerte(FName + "_" + DateStr + ".TXT", LstMw, true);
                }
        }

        public static void MesswertSendenMarComUSB(Messwert Mw)
        {
            try
            {
                // Writes the value's prepared string as is, with no terminator added here. Write
                // errors are swallowed.
                ComPort.Write(Mw.sValueMarComString);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Checks this class's DataVerbindung, the one set by OpenPort, so it writes only while a
        /// serial link was opened.
        /// </summary>
        public static void HeatHRSenden()
        {
            if (DataVerbindung == D.tDataVerbindung.dvMarComUSB)
            {
                try
                {
                    // DM.HeatHR is scaled by 1/10000. For example, 215000 gives 21.5, sent as
                    // "TEMPHR +021.5000 degC\r", or in Fahrenheit 32 + 21.5 * 1.8 = 70.7, sent as
                    // "TEMPHR +070.7000 degF\r". The three format sections give a leading + for
                    // positive values, - for negative values and no sign for zero.
                    double dHeat = ((double)DM.HeatHR) / 10000.0;
                    if (!D.TempAnzeigeCelsius)
                    {
                        dHeat = 32.0 + dHeat * 1.8;
                    };

                    string s = "TEMPHR " + dHeat.ToString("+000.0000;-000.0000;000.0000") + " ";
                    if (D.TempAnzeigeCelsius) s += "degC\r";
                    else s += "degF\r";
                    ComPort.Write(s);
                }
                catch
                {
                    return;
                }
            }
        }

        public static void MesswertSendenMarComFunk(Messwert Mw)
        {
            // Up to three values are each converted into the same 5-byte buffer. Each one is sent
            // only when its conversion returns true, and the buffer is refilled right before each
            // send.
            byte[] b = new byte[5];

            if (Mw.Value1ToAntBytes(b))
                ANT.SendValue(b);
            if (Mw.Value2ToAntBytes(b))
                ANT.SendValue(b);
            if (Mw.Value3ToAntBytes(b))
                ANT.SendValue(b);
        }

        /// <summary>
        /// async void: the caller returns as soon as the print task is started, and PrintReady is
        /// released inside the worker method.
        /// </summary>
        public static async void MesswertSendenStarPrntAsync(Messwert Mw)
        {
            // Task fasst einen Methodenaufruf alles was in der Methode ist, ist im Task
            await Task.Run(() => MesswertSendenStarPrntAsyncMethod(Mw));
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the blocking 500 ms waits do not stall the caller. It
        /// makes up to 5 attempts, waiting after every failure including the last. For example,
        /// fail, fail, success means 3 prints and 1000 ms of waiting. The outcome is reported to
        /// App.AppWindowHandle as Star.WM_STAR_Error or WM_STAR_Printed, and then the gate is
        /// released.
        /// </summary>
        public static void MesswertSendenStarPrntAsyncMethod(Messwert Mw)
        {
            CommunicationResult communicationResult;
            int Try = 0;
            do
            {
                Try++;
                communicationResult = Star.DoPrintMw(Mw);
                if (communicationResult.Result != StarPRNTSDK.Communication.Result.Success)
                {
                    Task.Delay(500).Wait();
                }
            } while ((communicationResult.Result != StarPRNTSDK.Communication.Result.Success) 
              && Try < 5);

            if (communicationResult.Result != StarPRNTSDK.Communication.Result.Success) 
                D.PostMessage(App.AppWindowHandle, Star.WM_STAR_Error, 1, 0);
            else
                D.PostMessage(App.AppWindowHandle, Star.WM_STAR_Printed, 1, 0);

            PrintReady = true;
        }

        /// <summary>
        /// Single synchronous attempt whose result is ignored; it releases the gate afterwards.
        /// </summary>
        public static void MesswertSendenStarPrntDirect(Messwert Mw)
        {
            Star.DoPrintMw(Mw);
            PrintReady = true;
        }

        public static async void SelectedMesswerteSendenStarPrntAsync(List<Messwert> LstMw)
        {
            await Task.Run(() => SelectedMesswerteSendenStarPrntAsyncMethod(LstMw));
        }

        /// <summary>
        /// Same retry loop as the single-value print, but an ErrorEndCheckedBlock result also ends
        /// the retries. That result still counts as a failure, so it posts WM_STAR_Error after one
        /// attempt and one 500 ms wait.
        /// </summary>
        public static void SelectedMesswerteSendenStarPrntAsyncMethod(List<Messwert> LstMw)
        {
            CommunicationResult communicationResult;

            int Try = 0;
            do
            {
                Try++;
                communicationResult = Star.DoPrintLstMw(LstMw);
                if (communicationResult.Result != StarPRNTSDK.Communication.Result.Success)
                {
                    Task.Delay(500).Wait();
                }
            } while ((communicationResult.Result != StarPRNTSDK.Communication.Result.Success)
              && (communicationResult.Result != StarPRNTSDK.Communication.Result.ErrorEndCheckedBlock)
              && Try < 5);

            if (communicationResult.Result != StarPRNTSDK.Communication.Result.Success) 
                D.PostMessage(App.AppWindowHandle, Star.WM_STAR_Error, 1, 0);
            else 
                D.PostMessage(App.AppWindowHandle, Star.WM_STAR_Printed, 1, 0);

            PrintReady = true;
        }

        /// <summary>
        /// Single synchronous list print whose result is ignored; it releases the gate afterwards.
        /// </summary>
        public static void SelectedMesswerteSendenStarPrntDirect(List<Messwert> LstMw)
        {
            Star.DoPrintLstMw(LstMw);
            PrintReady = true;
        }


        public static void RestartPortAsyncMethod()
        {
            // Reopens with D.DataVerbindung, so a changed selection becomes the recorded
            // DataVerbindung.
            DataSend.ClosePort();
            DataSend.OpenPort(D.DataVerbindung);
        }

        /// <summary>
        /// Runs the close and reopen on a thread-pool thread; the caller is not blocked.
        /// </summary>
        public static async void RestartPortAsync()
        {
            await Task.Run(() => RestartPortAsyncMethod());
        }

        /*****************************************************
        * ANSCHLUß COM-Port
        * Hint:
        * 
        * The USB - port can be reassigned or change his number
        * when unsetting and setting it again!
        * 
        * For identifying the port, I catch the exception
        * scan the available ports
        * and take the first with != "COM1"!!!!
        * 
        *****************************************************/
        #region COM-Port
        public static bool OpenComPort(string PortName)
        {
            // Opens the port at 57600 baud, even parity, 8 data bits and one stop bit. On any
            // failure it takes the first listed port other than COM1, stores it in
            // D.DataSendComPort, saves the settings, and retries once with the same settings. A
            // message box reports the port as missing when no candidate exists or the retry fails.
            try
            {
                // Closes and disposes any previous SerialPort before the field is replaced.
                CloseComPort();

                ComPort = new SerialPort(PortName, 57600, Parity.Even, 8, StopBits.One);
                ComPort.PinChanged += new SerialPinChangedEventHandler(ComPort_PinChanged);
                ComPort.DataReceived += new SerialDataReceivedEventHandler(ComPort_DataReceived);
                ComPort.Open();
                // Reached only if Open did not throw, so the flag never claims a port that failed
                // to open.
                ComPortIsOpen = true;
                return true;
            }
            catch
            {
                // unzulässigen Parameter abfangen, COM-Port neu doppelschießen, 
                // Port neu zuweisen
                PortName = FindComPort();
                // Stored and saved even when empty. For example, ports COM1 and COM4 lead to COM4
                // being saved and tried. Only COM1 leads to "" being saved and the missing-port
                // box without a retry.
                D.DataSendComPort = PortName;
                D.SaveIni();
                if (D.DataSendComPort != "")
                {
                    try
                    {
                        CloseComPort();

                        ComPort = new SerialPort(PortName, 57600, Parity.Even, 8, StopBits.One);
                        ComPort.PinChanged += new SerialPinChangedEventHandler(ComPort_PinChanged);
                        ComPort.DataReceived += new SerialDataReceivedEventHandler(ComPort_DataReceived);
                        ComPort.Open();
                        ComPortIsOpen = true;
                        return true;
                    }
                    catch
                    {
                        MessageBox.Show(Translate.ButtonContents, "Datasend-Port " + PortName + " MISSING", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(Translate.ButtonContents, "Datasend-Port " + PortName + " MISSING", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
                    return false;
                }
            }

        }

        /// <summary>
        /// Does nothing unless a port is open, so repeated calls are harmless. A disposed
        /// SerialPort is never reused, because OpenComPort always creates a new one.
        /// </summary>
        public static void CloseComPort()
        {
            if (ComPortIsOpen)
            {
                ComPort.Close();
                ComPort.Dispose();
                ComPortIsOpen = false;
            }
        }

        /// <summary>
        /// Keeps the order returned by D.GetAllComPorts and returns "" when nothing but COM1 is
        /// listed.
        /// </summary>
        public static string FindComPort()
        {
            List<string> LstPorts = new List<string>();
            LstPorts = D.GetAllComPorts();
            for (int i = 0; i < LstPorts.Count; i++)
            {
                if (LstPorts[i] != "COM1")
                {
                    return LstPorts[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Accumulator that collects bytes across DataReceived events until a line terminator
        /// arrives. It is reset after every completed line and after any exception in the handler.
        /// </summary>
        static int AllInBytesCnt = 0;
        static byte[] bAllInBytes = new byte[4096];

        public static void ComPort_PinChanged
          (object sender, System.IO.Ports.SerialPinChangedEventArgs e)
        {
            // A break and every other pin change return without action.
            switch (e.EventType)
            {
                case System.IO.Ports.SerialPinChange.Break:
                    return;
            }
        }

        /// <summary>
        /// Raised by SerialPort on a secondary thread. It reads every available byte, growing the
        /// 512-byte buffer when more is waiting, and appends them to the accumulator. When the last
        /// byte of this chunk is CR or LF, the accumulated text minus its terminator is decoded as
        /// UTF-8 and handled as one command.
        /// </summary>
        private static void ComPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // received data
            byte[] bRec = new byte[512];
            int iRecLen = 0;
            int iAvailable = ComPort.BytesToRead;
            if (iAvailable > bRec.Length) bRec = new byte[iAvailable];
            if (iAvailable > 0)
            {
                try
                {
                    iRecLen = ComPort.Read(bRec, 0, iAvailable);

                    if (iRecLen > 0)
                    {

                        // The accumulated text is dropped when it would reach the 4096-byte
                        // capacity. For example, 4000 held plus 100 new bytes restarts at 0 with
                        // just those 100. A single chunk of 4096 or more bytes makes Array.Copy
                        // throw, which the catch below handles by resetting the count.
                        if (AllInBytesCnt + iRecLen >= bAllInBytes.Length) AllInBytesCnt = 0; // macht Fehler erst neu anfangen

                        Array.Copy(bRec, 0, bAllInBytes, AllInBytesCnt, iRecLen);
                        AllInBytesCnt = AllInBytesCnt + iRecLen;


                        // Only the last byte of this chunk is checked, so a terminator followed by
                        // more bytes in the same chunk does not end the line.
                        if ((bRec[iRecLen - 1] == '\r') || (bRec[iRecLen - 1] == '\n'))
                        {

                            string s;
                            // An LF ending strips two bytes, assuming CR LF. For example,
                            // "ID?\r\n" (5 bytes) yields "ID?", while "ID?\n" would yield "ID". A
                            // lone "\n" gives a count of -1, which throws and is handled by the
                            // catch.
                            if (bRec[iRecLen - 1] == '\n') s = System.Text.Encoding.UTF8.GetString(bAllInBytes, 0, AllInBytesCnt - 2);
                            else s = System.Text.Encoding.UTF8.GetString(bAllInBytes, 0, AllInBytesCnt - 1);

                            string sa; uint u32Result; bool bRet = false;
                            // Commands are tested in this order. ID?, STOP, ?, TEMP, TEMP?,
                            // TCORR1, TCORR0 and TEMPHR? must match exactly, while "T ", "S ",
                            // DES? and POS only need to start the line. An unmatched line gets no
                            // reply.
                            if (s == "ID?")
                            {
                                sa = "T " + D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000000") + " S " + D.SerialNo.ToString("00000000") + "\r";
                                // "T 000350000 S 19870304"
                                ComPort.Write(sa);
                            }
                            else if (s.IndexOf("T ") == 0)
                            {
                                // The text after "T " is parsed and compared against the article
                                // table from an350 up to, but not including, Number. A match sets
                                // the article, queues the action, replies "T\r" and saves. "ERR
                                // T2" means no entry matched, and "ERR T1" means something in the
                                // block threw.
                                sa = s.Substring(2, s.Length - 2);
                                try
                                {
                                    u32Result = D.StrToUInt32(sa);
                                    for (D.tArticleNo ArtNr = D.tArticleNo.an350; ArtNr < D.tArticleNo.Number; ArtNr++)
                                    {
                                        if (u32Result == D.aArticleNo[(int)ArtNr].uiNumber)
                                        {
                                            D.ArticleNo = ArtNr;
                                            DM.AddNextUIntAction(DM.tAction.aSetArticleNo, D.aArticleNo[(int)D.ArticleNo].uiNumber);
                                            ComPort.Write("T\r");
                                            D.SaveIni();
                                            bRet = true;
                                            break;
                                        }
                                    }
                                    if (!bRet) ComPort.Write("ERR T2\r");
                                }
                                catch
                                {
                                    ComPort.Write("ERR T1\r");
                                };
                            }
                            else if (s.IndexOf("S ") == 0)
                            {
                                sa = s.Substring(2, s.Length - 2);
                                // Only the first 8 characters after "S " are parsed; for example,
                                // "S 123456789" uses "12345678". On success it replies "S\r",
                                // saves and posts WM_DATA_NewSerialNo. Any exception replies "ERR
                                // S1".
                                if (sa.Length > 8) sa = sa.Substring(0, 8);
                                try
                                {
                                    u32Result = D.StrToUInt32(sa);
                                    D.SerialNo = u32Result;
                                    DM.AddNextUIntAction(DM.tAction.aSetSerialNo, D.SerialNo);
                                    ComPort.Write("S\r");
                                    D.SaveIni();
                                    D.PostMessage(App.AppWindowHandle, WM_DATA_NewSerialNo, 0, 0);
                                }
                                catch
                                {
                                    ComPort.Write("ERR S1\r");
                                };
                            }
                            else if (s.IndexOf("DES?") == 0)
                            {
                                sa = D.LongPrjName + "\r";
                                ComPort.Write(sa);
                            }
                            else if (s.IndexOf("POS") == 0)
                            {
                                // The current task is aborted before any parsing, so even a
                                // malformed POS line stops it. The expected layout is "POS <value>
                                // <inch|mm> <word> <speed>". For example, "POS 12.5 mm X 300"
                                // parses 12.5 in mm, skips "X", and reads speed 300, which is
                                // capped at 255. A missing space or a short tail throws in
                                // Substring, which the catch below handles without a reply.
                                Abl.Abort();
                                D.PostMessage(App.AppWindowHandle, WM_DATA_Abbruch, 0, 0);
                                s = s.Remove(0, 4);
                                int k = s.IndexOf(" ");
                                sa = s.Substring(0, k);
                                s = s.Remove(0, k + 1);
                                double Val = D.StrToDouble(sa);
                                // "inch " is removed as 5 characters; any other unit is removed as
                                // 3 characters, which fits "mm ".
                                if (s.Substring(0, 4) == "inch")
                                {
                                    Abl.ZielPunktPosRoh = DM.InchToRoh(Val);
                                    s = s.Remove(0, 5);
                                }
                                else
                                {
                                    Abl.ZielPunktPosRoh = DM.mmToRoh(Val);
                                    s = s.Remove(0, 3);
                                }

                                // Skips the space-delimited token between the unit and the speed.
                                k = s.IndexOf(" ");
                                s = s.Remove(0, k + 1);

                                k = s.IndexOf(" ");
                                if (k < 0) sa = s;
                                else sa = s.Substring(0, k);

                                int v = D.StrToInt32(sa);
                                if (v > 255) v = 255;
                                Abl.ZielPunktGeschw = (byte)v;
                                Abl.Fernsteuerung = true;
                                // The target, speed and Fernsteuerung are set before
                                // NextMessaufgabe, which is assigned last.
                                Abl.NextMessaufgabe = Abl.tMessaufgabe.maZielPunkt;
                            }
                            else if (s == "STOP")
                            {
                                Abl.Abort();
                                D.PostMessage(App.AppWindowHandle, WM_DATA_Abbruch, 0, 0);
                                
                                // The reply echoes the command.
                                ComPort.Write("STOP\r");
                            }
                            else if (s == "?")
                            {
                                // Switches the upper display to the scale view, then replies with
                                // the current position in the selected unit and the lowercased
                                // unit label. For example, if the position string is "12.345" and
                                // the label is "MM", the reply is "+12.345 mm\r". The "+" is added
                                // only when AktPos > 0.
                                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                                sa = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp());
                                sa = sa + " " + D.aLabelEinheit[(int)D.Einheit].ToLower() + "\r";
                                if (Abl.AktPos > 0) sa = "+" + sa;
                                ComPort.Write(sa);
                            }
                            else if ((s == "TEMP") || (s == "TEMP?"))
                            {
                                // DM.Heat is in tenths. For example, 215 gives "TEMP +021.5
                                // degC\r", or "TEMP +070.7 degF\r" in Fahrenheit. Zero is printed
                                // without a sign.
                                double dHeat = ((double)DM.Heat) / 10.0;
                                if (!D.TempAnzeigeCelsius)
                                {
                                    dHeat = 32.0 + dHeat * 1.8;
                                };
                                sa = ("TEMP " + dHeat.ToString("+000.0;-000.0;000.0") + " ");

                                if (D.TempAnzeigeCelsius) sa += "degC\r";
                                else sa += "degF\r";
                                ComPort.Write(sa);
                            }
                            else if (s == "TCORR1")
                            {
                                // TCORR1 and TCORR0 queue the matching action, set D.TempKomp and
                                // echo the command.
                                DM.AddNextAction(DM.tAction.aHeatCorrOn);
                                D.TempKomp = D.tTempKomp.tkUmgebung;
                                ComPort.Write(s + "\r");
                            }
                            else if (s == "TCORR0")
                            {
                                DM.AddNextAction(DM.tAction.aHeatCorrOff);
                                D.TempKomp = D.tTempKomp.tkNone;
                                ComPort.Write(s + "\r");
                            }
                            else if (s == "TEMPHR?")
                            {
                                // Queues aHeatHR with the one-byte parameter 1; this handler
                                // writes no reply.
                                byte[] b = new byte[1] { 1 };
                                DM.AddNextParamAction(DM.tAction.aHeatHR, b, 1);
                            }

                            // Cleared after every terminated line, whether or not it matched a
                            // command.
                            AllInBytesCnt = 0;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception discards the partial line without sending an error reply.
                    AllInBytesCnt = 0;
                };
            }
        }
        #endregion

        /// <summary>
        /// Writes the first count bytes of buffer. It silently does nothing while no serial port is
        /// open.
        /// </summary>
        public static void ComWrite(byte[] buffer, int count)
        {
            if (!ComPortIsOpen) return;
            ComPort.Write(buffer, 0, count);
        }
    }
}
