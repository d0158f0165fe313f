/*
 * Sets up the application's main window and drives its start-up and shutdown. The constructor
 * turns command-line switches into flags on D, creates a Log folder on the desktop, hides and
 * repositions controls, and chooses borderless placement on the first screen whose working area is
 * at most 1200 wide. MainWin_Loaded then loads data, fills the COM-port list, refreshes the
 * display, opens ports, starts the timer and threads, and queues parameter requests. It sets
 * MainWinLoaded last, and CloseAll checks that flag before stopping everything that was started.
 * ApplySetup aligns the display and the device's length correction with the settings, and
 * AddToDmLog appends to the on-screen log.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup.Localizer;
using System.IO.Ports;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.Printing;
using System.Windows.Interop;
using System.IO;
using WPFMessageBox;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each switch is compared after ToUpper, so "demo" and "Demo" both set the demo flag.
        /// Arguments that match no switch are ignored, and args[0], the program path, is tested as
        /// well.
        /// </summary>
        public MainWindow()
        {
            D.LogDebug("MainWindow Start");
            InitializeComponent();

            App.AppWindow = this;

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToUpper() == "DEMO") D.Demo = true;
                if (args[i].ToUpper() == "DEMOBUTTONS") D.DemoButtons = true;
                if (args[i].ToUpper() == "NOSHUTDOWN") D.NoShutDown = true;
                if (args[i].ToUpper() == "NOPRODUCTKEY") D.NoProductKey = true;
                if (args[i].ToUpper() == "EW") D.Ew = true;
                if (args[i].ToUpper() == "LOGDATATRANSFER") D.LogDataTransfer = true;
            }
            // The start-up command log stays on only when the EW switch was given; otherwise it is
            // turned off whatever its earlier value.
            if(!D.Ew) D.DoStartCmdLog = false;

            // CreateDirectory does not fail when the folder already exists, so this runs on every
            // start.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\Log\");

            ImgSymbolUnten.Visibility = Visibility.Hidden;

            // weitere Versteckte Objecte
            CanvasWerkzeug.Visibility = Visibility.Hidden;
            CanvasTexte.Visibility = Visibility.Hidden;
            CanvasCurve.Visibility = Visibility.Hidden;
            CanvasEingabe.Visibility = Visibility.Hidden;
            RectBatt.Visibility = Visibility.Hidden;
            RectBattRed.Visibility = Visibility.Hidden;
            LblBattProz.Visibility = Visibility.Hidden;
            ImgPower.Visibility = Visibility.Hidden;
            LblAblStep.Visibility = Visibility.Hidden;
            LblMwXCnt.Visibility = Visibility.Hidden;
            LblTestCnt.Visibility = Visibility.Hidden;
            LblMwZCnt.Visibility = Visibility.Hidden;
            LblTickCall.Visibility = Visibility.Hidden;
            // Format "X4" shows zero as four uppercase hex digits, "0000".
            LblReadedHelligkeitRoh.Content = (0).ToString("X4");
            if (!D.Demo) LblDemo.Visibility = Visibility.Hidden;
            BorderLongerHG1.Visibility = Visibility.Hidden;

            // Thickness is a struct, so each block copies a margin, changes fields on the copy and
            // assigns it back. Writing to a control's Margin.Left directly would not compile.
            Thickness Margin;

            // Eingabe
            Margin = CanvasEingabe.Margin;
            Margin.Left = 0;
            Margin.Top = 83;
            CanvasEingabe.Margin = Margin;

            // Kurve
            Margin = CanvasCurve.Margin;
            Margin.Left = 0;
            CanvasCurve.Margin = Margin;


            // DataGrid
            Margin = DataGrid.Margin;
            Margin.Left = 174;
            DataGrid.Margin = Margin;
            DataGrid.CanUserAddRows = false;
            DataGrid.EnableColumnVirtualization = true;
            DataGrid.EnableRowVirtualization = true;


            //Abbruch/Ok-Buttons
            CtrlButtonsEnabled();

            //Diagnose-Canvas verstecken
            CanvasDiag.Visibility = Visibility.Hidden;

            // Pfeil-Buttons
            ButtonPfeilRechts.Visibility = Visibility.Visible;
            ButtonPfeilLinks.Visibility = Visibility.Hidden;

            // Button Doppeltaster Oben
            Margin = ButtonDoppeltasterOben.Margin;
            // This button takes ButtonAutoDistanz's position and starts hidden, so the two share a
            // spot and visibility decides which one is seen.
            Margin.Left = ButtonAutoDistanz.Margin.Left;
            Margin.Top = ButtonAutoDistanz.Margin.Top;
            ButtonDoppeltasterOben.Margin = Margin;
            ButtonDoppeltasterOben.Visibility = Visibility.Hidden;

            // Button Doppeltaster Unten
            Margin = ButtonDoppeltasterUnten.Margin;
            Margin.Left = ButtonAutoKette.Margin.Left;
            Margin.Top = ButtonAutoKette.Margin.Top;
            ButtonDoppeltasterUnten.Margin = Margin;
            ButtonDoppeltasterUnten.Visibility = Visibility.Hidden;

            // ImgBattFehlt
            Margin = ImgBatt.Margin;
            // The missing-battery image sits on the battery image's position, moved 6 units up.
            Margin.Top = Margin.Top - 6;
            ImgBattFehlt.Margin = Margin;
            ImgBattFehlt.Visibility = Visibility.Hidden;

            //Logo sichtbar schalten
            ImgSymbolOben.Visibility = Visibility.Visible;

            //Logo für Startbild verstecken
            ImgButtonSymbolOben.Visibility = Visibility.Hidden;

            // Only the first screen whose working area is 1200 or narrower is used. The window
            // becomes borderless and moves to that screen's top-left corner. If no screen
            // qualifies, the window keeps its default style and location.
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                if (!(screen.WorkingArea.Width > 1200)) { 
                  WindowStyle = WindowStyle.None;
                  WindowStartupLocation = WindowStartupLocation.Manual;
                  this.Left = screen.WorkingArea.Left;
                  this.Top = screen.WorkingArea.Top;
                  if (screen.WorkingArea.Width == 800)
                  {
                      // Read in MainWin_Loaded, which maximizes the window there.
                      DoMaximize = true;
                  }
                 break;
                }
            }

            D.keybd_event(0xA3, 0, 0x0001, 0); // R Ctrl -> Virtual
            D.keybd_event(0xA3, 0, 0x0001 | D.KEYEVENTF_KEYUP, 0);
            D.LogDebug("MainWindow End");
        }

        /// <summary>
        /// ButtonUsed is passed by ref, so the caller's own variable is replaced rather than a
        /// local copy.
        /// </summary>
        void AssignButtons(ref Button ButtonUsed, Button ButtonToBeAssigned)
        {
            ButtonUsed = ButtonToBeAssigned;
        }

        private PageZKorrektur PageZKorrektur;
        private PageKalibWh PageKalibWh;
        public Pdf Pdf;
        int yNull;
        int yAlt;
        int x;

        int WaitSekTick = 0;
        bool DMKorrFirstRead = true;
        int MwZCnt = 0;
        int MwXCnt = 0;


        List<System.Windows.Shapes.Line> LstL = new System.Collections.Generic.List<System.Windows.Shapes.Line>();
        bool KonusMessung = false;
        bool MessageBoxSema = false;

        /// <summary>
        /// The order of steps matters. Data is loaded before the grid refresh. The password dialog
        /// is modal, so the ports, timer and thread below start only after it closes. MainWinLoaded
        /// is set only at the very end.
        /// </summary>
        private void MainWin_Loaded(object sender, RoutedEventArgs e)
        {


            D.LogDebug("MainWin_Loaded Start");
            if(DoMaximize)
            {
                WindowState = WindowState.Maximized;
                LblNoMax.Visibility = Visibility.Hidden;
            }
            LblNoMax.Visibility = Visibility.Hidden;
              
            D.Init();
            D.LogDebug("1");
            D.LoadLstMesswerte();
            DataGridRefresh();
            D.LogDebug("2");
            F.LoadLstZKorrBinData_(1, D.ZKorrCustBinFileName);
            D.LogDebug("3");


            // Every port found is listed. While no send port is configured, the first port other
            // than COM1 is stored and saved. Once one is set, the empty check fails for later
            // ports. Example: COM1, COM3, COM4 with an empty setting gives COM3, and COM4 is
            // skipped.
            List<string> SerialComPorts = new List<string>();
            ListBoxComPorts.Items.Clear();

            SerialComPorts = D.GetAllComPorts();

            for (int i = 0; i < SerialComPorts.Count; i++)
            {
                ListBoxComPorts.Items.Add(SerialComPorts[i]);
                if(D.DataSendComPort == "")
                {
                    if(SerialComPorts[i] != "COM1")
                    {
                        D.DataSendComPort = SerialComPorts[i];
                        D.SaveIni();
                    }
                }
            }
            // The first entry is selected only when the list has one.
            if(SerialComPorts.Count>0) ListBoxComPorts.SelectedIndex = 0;
            D.LogDebug("4");
            SetButtonNullpunkte();
            D.LogDebug("5");
            ShowQuickMode();
            D.LogDebug("6");
            SchnelltastenAnzeigen();
            D.LogDebug("7");
            TasterAnzeigen();
            ResetWertAnzeigen();
            D.LogDebug("8");

            CbxSendCommand.Items.Clear();
            // Adds the Txt of each action definition from aMeasure up to enum value 55, in enum
            // order.
            for (DM.tAction a = DM.tAction.aMeasure; (int)a < 56; a++)
            {
                CbxSendCommand.Items.Add(DM.aActionDef[(int)a].Txt);
            }

            if (D.Passwortschutz && D.Passwort != "")
            {
                PwSperre PwSperre = new PwSperre();
                PwSperre.ShowDialog();
            }

            D.LogDebug("9");
            DM.OpenComPort("COM1");
            D.LogDebug("10");
            // The data-send port is restarted for every connection type except the printer.
            if(D.DataVerbindung!= D.tDataVerbindung.dvDrucker)
            {
                DataSend.RestartPortAsync();
            }
            DM.StartTimer();
            D.LogDebug("11");
            Abl.StartThread();
            D.LogDebug("12");

            // The update flag is cleared and persisted so that it is handled on one start only.
            if(D.WasFirmwareUpdate)
            {
                D.WasFirmwareUpdate = false;
                D.SaveIni();
            }


            // All parameters are requested first, then a measure action is queued with the
            // one-byte argument 20 and the final argument 1.
            DM.GetAllParams();
            DM.AddNextParamAction(DM.tAction.aMeasure, new byte[] { 20 }, 1);

            D.LogDebug("13");

            // Events are pumped until the frame's content is a PageStartConfig, so the rest of the
            // setup runs only after that page is loaded.
            if (D.StartConfig)
            {
                NavigateToMenü(D.tMenü.mStartConfig, true);
                do
                {
                    D.DoEvents();
                } while ((MainFrame.Content as PageStartConfig) == null);
            }

            if (D.Demo)
            {
                ButtonOk.IsEnabled = true;
            }
            // A checked box gives true and an unchecked one false; an indeterminate (null) state
            // counts as true.
            D.DoCmdLog = CBxDoDmLog.IsChecked ?? true;
            // Passing false refreshes the display without queuing any length-correction actions.
            ApplySetup(false);

            D.LogDebug("14");

            ISO286LibCSharp.Iso286Lib.Init();

            D.LogDebug("15");

            D.MDI = new ClassMDI();

            D.LogDebug("16");

            if (!D.Ew) D.ShowWindow(D.FindWindow("Shell_TrayWnd", ""), 0);

            D.LogDebug("17");

            // CloseAll returns at once until this is set, so shutdown steps run only after
            // start-up has completed.
            MainWinLoaded = true;
            D.LogDebug("MainWin_Loaded End");
        }

        bool MainWinLoaded = false;
        /// <summary>
        /// Stops the library, the send port, the timer and the threads in a fixed order. With
        /// CloseApp false, as from the Closing handler, Close is not called because the window is
        /// already closing.
        /// </summary>
        public void CloseAll(bool CloseApp)
        {
            if (!MainWinLoaded) return;
            D.MDI.CloseLib();
            DataSend.ClosePort();
            DM.StopTimer();
            Abl.StopThread();
            FT260.StopCommandThread();
            FT260.StopUartReadThread();

            BMC.StopTimerRead();

            if(CloseApp) Close();
        }


        WPFMessageBox.MessageBox MessageBoxBattLowShutDown = null;
        WPFMessageBox.MessageBox MessageBoxBattLow = null;
        int BattProz5Alt = -1;
        int BattProzAlt = -1;
        int BattProzMin = 101;
        int BlinkCount = 0;
        bool DataGridAutoSelected = false;
        public int BattLow = 0;
        int BattLowStartTick = 0;
        int BattLowShutDown = 0;
        int BattLowShutDownStartTick = 0;
        /// <summary>
        /// When Edited is true, the device's correction state is compared with the
        /// factory-correction setting. If they differ, an off or on action is queued, followed by a
        /// state query so that the new state is read back. If they match, nothing is queued. The
        /// demo button is enabled and labelled only when the demo run is configured.
        /// </summary>
        public void ApplySetup(bool Edited)
        {
            LabelUnit.Content = D.aLabelEinheit[(int)D.Einheit];
            ShowHeat();
            if (D.DemoAblauf)
            {
                ButtonDemoAblauf.IsEnabled = true;
                ButtonDemoAblauf.Content = "DEMO";
            }
            else
            {
                ButtonDemoAblauf.IsEnabled = false;
                ButtonDemoAblauf.Content = "";
            }
            if (Edited)
            {
                if (DM.KorrState && !D.WerksKorrektur)
                {
                    DM.AddNextAction(DM.tAction.aLenCorrOff);
                    DM.AddNextAction(DM.tAction.aLenCorrState);
                }
                else if (!DM.KorrState && D.WerksKorrektur)
                {
                    DM.AddNextAction(DM.tAction.aLenCorrOn);
                    DM.AddNextAction(DM.tAction.aLenCorrState);
                }
            }
            ButtonDatenübertragung.Uid = "";
            SetButtonDatenübertragung();

        }

        bool DoMaximize;

        int PrinterStartTick = 0;
        /// <summary>
        /// The HwndSource exists only from this point, not in the constructor. So the WndProc hook
        /// is added here, and the native handle is published on App for other code.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;

            source.AddHook(WndProc);
            App.AppWindowHandle = new WindowInteropHelper(this).Handle;

        }

        /// <summary>
        /// Passes false so that CloseAll does not call Close a second time during closing.
        /// </summary>
        private void MainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseAll(false);
        }


        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_KEYDOWN = 0x0100;
        int MouseDownTick = Environment.TickCount;
        int Duration = 100;


        bool DemoAblauf = false;
        int DemoAblaufStep = 0;
        bool StartTimeOutCtrl = true;
        int StartTimeOutTick = 0;
        int StartTick = 0;
        int FT260_Reset_LastTick = 0;

        bool MouseCancel = false;

        const int WM_CLOSE = 0x10;

        bool WelleVonOben = true;
        bool BohrungUnten = true;

        /// <summary>
        /// Text is appended only when either log flag is on. Moving SelectionStart to the end puts
        /// the caret after the new text. Each call rebuilds the whole string, so the cost grows
        /// with the log's length.
        /// </summary>
        public void AddToDmLog(string s)
        {
            if (D.DoCmdLog || D.DoStartCmdLog)
            {
                TextBoxDmLog.Text += s + "\r\n";
                TextBoxDmLog.SelectionStart = TextBoxDmLog.Text.Length;
            }
        }
    }
}
