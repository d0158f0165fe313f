using System;
using System.IO.Ports;
using System.Windows;
using HSSchnittstelleLibNF;
using System.Windows.Controls;
using System.Management;
using System.IO.Compression;
using System.Windows.Media;
using Method;
using PdfFileWriter;
using System.Windows.Forms;
using System.Drawing.Printing;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Net.NetworkInformation;
using Star.Remotecutter;
using Star.PM90;
using Star.RCT10L;
using StarMicronics.CutterControl.CutterService;
using StarMicronics.CutterControl.CutterCommon;
using StarIOExtension.CutterControl.AsbPrintTemplate;
using StarIOExtension.CutterControl.Configuration.PM90;
using StarIOExtension.CutterControl.BillingDataFactory;
using FT260LibCSharp;
using System.Drawing;
using Brushes = System.Windows.Media.Brushes;
using StarMicronics.StarIOExtension;

namespace _817_WPF
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Flags / Konstanten
        /// </summary>
        

        private static bool BattTest = false;
        private static int BattValAct = 100;
        private static int BattValMax = 1000;
        private static bool HelpOpenAlt = false;

        // Oberflächenelemente
        internal MainWindow MainWin;
        internal System.Windows.Controls.Canvas CanvasMeasure = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Label LblInValOben = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblInValUnten = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgSymbolOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgButtonSymbolOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgButtonSymbolUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Frame MainFrame = new System.Windows.Controls.Frame();
        internal System.Windows.Controls.Canvas CanvasLowerMenüleiste = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonBohrungMittePositionsanzeige = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonWelleVonOben = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonWelleVonUnten = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonBohrung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonBohrungUnten = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonBohrungOben = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonWelle = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonAntastungUnten = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonAntastungOben = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonNut = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSteg = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonMinMaxFunkt = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonKonusWinkelmessung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonRechtwinkligkeit = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button Button2D = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonProg = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonO9 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDemoAblauf = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSaveTXT = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSavePDF = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Canvas CanvasUpperMenüleiste = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonAutoDistanz = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonAutoKette = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonNullpunktLetzterMesswert = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSymmetrieberechnung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDistanzberechnung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDoppeltasterOben = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDoppeltasterUnten = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Canvas CanvasWerkzeug = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Image ImageOk = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageAbbruch = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageZ = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageT = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageZT = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageTasterSchwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageDoppeltasterSchwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageKegeltasterSchwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageDoppeltasterObenInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageDoppeltasterObenAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktSchwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktW01Schwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktW02Schwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktW03Schwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktPrSchwarz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolMassstabOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolTasterDurchmOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolKegelDurchmOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgAntastenOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgAntastenUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgBohrungOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgBohrungUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgWelleVonUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgWelleVonOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolTasterAbstandUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolMassstabUnten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDistanz = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymmetrie = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDurchmesser = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktLetzterMesswertInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageNullpunktLetzterMesswertAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageAutoDistanzInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageAutoDistanzAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageAutoKetteInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageAutoKetteAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageDoppeltasterUntenInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageDoppeltasterUntenAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgBohrungMitte = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageTK = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImageTKW = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSchnelltastenDoppelt = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSchnelltastenEinfach = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgKonusWinkel = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgLadenRot = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgLadenGrün = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahr = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahrUsb = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDrucker = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDruckerBtBlau = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahrFunk = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungUSB = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungUSB_NC = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahrFunkOpened = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahrFunkConnected = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungMahrFunkIStick = new System.Windows.Controls.Image();
        internal System.Windows.Shapes.Ellipse LedLifeFeed_Copy = new System.Windows.Shapes.Ellipse();
        internal System.Windows.Controls.Image ImgDatenübertragungDruckerBtRot = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgQuickInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgQuickAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDrucker_StickFehlt = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgUSB = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgMittelpunkt = new System.Windows.Controls.Image();
        internal System.Windows.Controls.DataGrid DataGrid = new System.Windows.Controls.DataGrid();
        internal System.Windows.Controls.Canvas CanvasCurve = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Canvas CanvasDiag = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.ListBox ListBoxComPorts = new System.Windows.Controls.ListBox();
        internal System.Windows.Controls.Button ButtonComPortDMOpen = new System.Windows.Controls.Button();
        internal System.Windows.Controls.ComboBox CbxSendCommand = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.Button ButtonSendCommand = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label LblComPortBreakCall = new System.Windows.Controls.Label();
        internal System.Windows.Controls.TextBox TextBoxTestDM = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Button ButtonAddVal = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSaveText = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonClear = new System.Windows.Controls.Button();
        internal System.Windows.Controls.TextBox TextBoxDmLog = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.TextBox TextBoxSendPar = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.TextBox TextBoxSendHorzSystem = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.CheckBox CBxDoDmLog = new System.Windows.Controls.CheckBox();
        internal System.Windows.Controls.CheckBox CbxDoLogMw = new System.Windows.Controls.CheckBox();
        internal System.Windows.Controls.Button BtnTest1 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnShutDown2 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonClearLog = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnReset = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnBootloader = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label LblReadedHelligkeit = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblLcdHelligkeit = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblReadedHelligkeitRoh = new System.Windows.Controls.Label();
        internal System.Windows.Controls.CheckBox CbxDoLogBrightness = new System.Windows.Controls.CheckBox();
        internal System.Windows.Controls.TextBox TextBoxStarLog = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Button BtnBeep = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnDemo = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnBeeperCtrlOn = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnBeeperCtrlOff = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnTest = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label LblBattInfo = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblReferenziert = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Button BtnAusschalter = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Canvas CanvasEingabe = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.TextBox TextBoxEingabe = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Image ImgSymbolKegelTaster = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Canvas CanvasTexte = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Label LblMsgMesswerteLöschen = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgAlleMesswerteLöschen = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgBezugswertInAuswahl = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgTrotzdemLöschen = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgHerunterfahren = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgBattLow = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgBattLowShutDown = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgErrorPrinting = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblTxtMesswerte = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgAlleMesswerteSenden = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgProgAusMesswerten = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgMesswertLöschen = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgAlleMesswerteExportieren = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgNichtReferenziert = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgRefStart = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgReffahrt = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgArbeitsbereichFrei = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgRefpunktVerloren = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgMwListeVoll = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgErgListeVoll = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgKeinSpeichern = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgTrotzdemSpeichern = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMsgZuVieleProgSchritte = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Canvas CanvasTitelleiste = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Image ImgLogo = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSchnelltasten = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Label LblKorr = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgPower = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgTK = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgTKW = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Label LblMwXCnt = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblMwZCnt = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblTickCall = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgBatt = new System.Windows.Controls.Image();
        internal System.Windows.Shapes.Rectangle RectBattRed = new System.Windows.Shapes.Rectangle();
        internal System.Windows.Shapes.Rectangle RectBatt = new System.Windows.Shapes.Rectangle();
        internal System.Windows.Controls.Label LblDemo = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgKZ = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgKZR = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgKR = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Label LblNoMax = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblTestCnt = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblDate = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblTime = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LabelUnit = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblHeat = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblAblStep = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblBattProz = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgBattFehlt = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Canvas CanvasRechts = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonMenü = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonHelp = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonNullpunkte = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonTasterkalibrierung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonQuick = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDatenübertragung = new System.Windows.Controls.Button();
        internal System.Windows.Shapes.Rectangle LedLifeFeed = new System.Windows.Shapes.Rectangle();
        internal System.Windows.Controls.Button ButtonAbbruch = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonOk = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Canvas CanvasPfeilButtons = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonPfeilRechts = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonPfeilLinks = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Border BorderLongerHG1 = new System.Windows.Controls.Border();

        /// <summary>
        /// Ereignisse der Oberflächenelemente verbinden
        /// </summary>
        public void InitializeComponent()
        {
            MainWin = this;
            Loaded += MainWin_Loaded;
            Closing += MainWin_Closing;
            PreviewLostKeyboardFocus += MainWin_PreviewLostKeyboardFocus;

            CanvasMeasure.MouseDown += Canvas_MouseDown;
            CanvasLowerMenüleiste.MouseDown += Canvas_MouseDown;
            CanvasUpperMenüleiste.MouseDown += Canvas_MouseDown;
            CanvasTitelleiste.MouseDown += Canvas_MouseDown;

            LblInValOben.MouseDown += OberhalbDatagrid_MouseDown;
            LblInValUnten.MouseDown += OberhalbDatagrid_MouseDown;
            ImgSymbolOben.MouseDown += OberhalbDatagrid_MouseDown;
            ImgSymbolUnten.MouseDown += OberhalbDatagrid_MouseDown;
            ImgButtonSymbolOben.MouseDown += OberhalbDatagrid_MouseDown;
            ImgButtonSymbolUnten.MouseDown += OberhalbDatagrid_MouseDown;
            MainFrame.MouseDown += OberhalbDatagrid_MouseDown;

            // Messfunktionen
            ButtonBohrungMittePositionsanzeige.Click += ButtonBohrungMittePositionsanzeige_Click;
            ButtonWelleVonOben.Click += ButtonWelleVonOben_Click;
            ButtonWelleVonUnten.Click += ButtonWelleVonUnten_Click;
            ButtonBohrung.Click += ButtonBohrung_Click;
            ButtonBohrungUnten.Click += ButtonBohrungUnten_Click;
            ButtonBohrungOben.Click += ButtonBohrungOben_Click;
            ButtonWelle.Click += ButtonWelle_Click;
            ButtonAntastungUnten.Click += ButtonAntastungUnten_Click;
            ButtonAntastungOben.Click += ButtonAntastungOben_Click;
            ButtonNut.Click += ButtonNut_Click;
            ButtonSteg.Click += ButtonSteg_Click;
            ButtonMinMaxFunkt.Click += ButtonMinMaxFunkt_Click;
            ButtonKonusWinkelmessung.Click += ButtonKonusWinkelmessung_Click;
            ButtonRechtwinkligkeit.Click += ButtonRechtwinkligkeit_Click;
            Button2D.Click += Button2D_Click;
            ButtonProg.Click += ButtonProg_Click;
            ButtonDemoAblauf.Click += ButtonDemoAblauf_Click;
            ButtonSaveTXT.Click += ButtonSaveTxt_Click;
            ButtonSavePDF.Click += ButtonSavePDF_Click;
            ButtonAutoDistanz.Click += ButtonAutoDistanz_Click;
            ButtonAutoKette.Click += ButtonAutoKette_Click;
            ButtonNullpunktLetzterMesswert.Click += ButtonNullpunktLetzterMesswert_Click;
            ButtonSymmetrieberechnung.Click += ButtonSymmetrieberechnung_Click;
            ButtonDistanzberechnung.Click += ButtonDistanzberechnung_Click;
            ButtonDoppeltasterOben.Click += ButtonDoppeltasterOben_Click;
            ButtonDoppeltasterUnten.Click += ButtonDoppeltasterUnten_Click;

            // Messwerttabelle
            DataGrid.MouseUp += DataGrid_MouseUp;
            DataGrid.PreviewMouseDown += DataGrid_PreviewMouseDown;
            DataGrid.ManipulationBoundaryFeedback += DataGrid_ManipulationBoundaryFeedback;

            // Service / Test
            ButtonComPortDMOpen.Click += ButtonComPortDMOpen_Click;
            ButtonSendCommand.Click += ButtonSendCommand_Click;
            ButtonAddVal.Click += ButtonAddVal_Click;
            ButtonSaveText.Click += ButtonSaveText_Click;
            ButtonClear.Click += ButtonClear_Click;
            CBxDoDmLog.Checked += CBxDoDmLog_Checked;
            CBxDoDmLog.Unchecked += CBxDoDmLog_Unchecked;
            CbxDoLogMw.Checked += CbxDoLogMw_Checked;
            CbxDoLogMw.Unchecked += CbxDoLogMw_Unchecked;
            BtnTest1.Click += BtnTest1_Click;
            BtnShutDown2.Click += BtnShutDown2_Click;
            ButtonClearLog.Click += ButtonClearLog_Click;
            BtnReset.Click += BtnReset_Click;
            BtnBootloader.Click += BtnBootloader_Click;
            CbxDoLogBrightness.Checked += CbxDoLogBrightness_Checked;
            CbxDoLogBrightness.Unchecked += CbxDoLogBrightness_Unchecked;
            BtnBeep.Click += BtnBeep_Click;
            BtnDemo.Click += BtnDemo_Click;
            BtnBeeperCtrlOn.Click += BtnBeeperCtrlOn_Click;
            BtnBeeperCtrlOff.Click += BtnBeeperCtrlOff_Click;
            BtnTest.Click += BtnTest_Click;
            BtnAusschalter.Click += BtnAusschalter_Click;

            // Eingabe
            TextBoxEingabe.PreviewLostKeyboardFocus += TextBox_PreviewLostKeyboardFocus;
            TextBoxEingabe.KeyDown += TextBox_KeyDown;
            TextBoxEingabe.KeyUp += TextBox_KeyUp;

            // Titelleiste
            LblDate.MouseUp += LblDate_MouseUp;
            LblTime.MouseUp += LblTime_MouseUp;
            LabelUnit.MouseUp += LabelUnit_MouseUp;

            // rechte Leiste
            ButtonMenü.Click += ButtonMenü_Click;
            ButtonHelp.Click += ButtonHelp_Click;
            ButtonNullpunkte.Click += ButtonNullpunkte_Click;
            ButtonTasterkalibrierung.Click += ButtonTasterkalibrierung_Click;
            ButtonQuick.Click += ButtonQuick_Click;
            ButtonDatenübertragung.Click += ButtonDatenübertragung_Click;
            ButtonAbbruch.Click += ButtonAbbruch_Click;
            ButtonOk.Click += ButtonOk_Click;
            ButtonPfeilRechts.Click += ButtonPfeilRechts_Click;
            ButtonPfeilLinks.Click += ButtonPfeilLinks_Click;
        }

    }
}
