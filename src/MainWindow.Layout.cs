/*
 * Builds the 800 by 600 main window entirely in code instead of from markup. The fields hold every
 * control, and InitializeComponent positions each one on nested canvases by absolute margins
 * through Place and its wrappers Knopf, Text and Meldung, builds the table columns with BildSpalte
 * and WertSpalte, and then attaches event handlers. Later children of a Canvas draw over earlier
 * ones, so the order of the Place calls sets the stacking: MainFrame covers the measurement strip
 * and table, and CanvasCurve and CanvasDiag cover nearly everything. After all visible controls
 * are placed, a reflection pass over the non-public instance fields gives each Image field a
 * placeholder bitmap as Source and as OpacityMask, and puts any image still without a parent into
 * CanvasWerkzeug; placing such an image again afterwards would fail because it already has a
 * parent. MainFrame_Navigated scales oversized pages to fit the frame on every navigation.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Brushes = System.Windows.Media.Brushes;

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
        /// <summary>
        /// Measurement strip directly under the 60-pixel title bar, 695 by 110. Its two rows (top
        /// at 0, bottom at 58) each pair a 50-pixel symbol image with a right-aligned value label
        /// 600 wide, the top value in 40-point type and the bottom one in 32-point.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasMeasure = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Label LblInValOben = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label LblInValUnten = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Image ImgSymbolOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgSymbolUnten = new System.Windows.Controls.Image();
        /// <summary>
        /// Has exactly the position of ImgSymbolOben and is added after it, so it draws above it;
        /// ImgButtonSymbolUnten stands over ImgSymbolUnten the same way.
        /// </summary>
        internal System.Windows.Controls.Image ImgButtonSymbolOben = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgButtonSymbolUnten = new System.Windows.Controls.Image();
        /// <summary>
        /// Covers 695 by 460 from y 60, which is the measurement strip and the table together, and
        /// is added after both, so it draws above them. Its navigation bar is hidden, and every
        /// navigation passes through MainFrame_Navigated for scaling.
        /// </summary>
        internal System.Windows.Controls.Frame MainFrame = new System.Windows.Controls.Frame();
        /// <summary>
        /// Twice the visible width (1390) inside an unnamed clipping canvas of 695 by 80. The 20
        /// buttons sit at 1 + i * 69.5, so indices 0 to 9 fall on the first page (button 9 at
        /// 626.5, ending at 693.5) and indices 10 to 19 start at 696 on the second page, which
        /// shows only when the strip is shifted left.
        /// </summary>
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
        /// <summary>
        /// Gets an empty caption, because the last two entries of the lower-bar text array are
        /// empty strings; at index 19 it sits at x 1321.5, and ButtonDemoAblauf (index 18) sits at
        /// 1252.
        /// </summary>
        internal System.Windows.Controls.Button ButtonO9 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDemoAblauf = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSaveTXT = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSavePDF = new System.Windows.Controls.Button();
        /// <summary>
        /// Left column, 170 by 350 at y 170 beside the table; its buttons keep Knopf's default
        /// 80-pixel square, in columns at x 3 and 87 and rows 85 apart (5, 90, 175).
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasUpperMenüleiste = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonAutoDistanz = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonAutoKette = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonNullpunktLetzterMesswert = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonSymmetrieberechnung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDistanzberechnung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDoppeltasterOben = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDoppeltasterUnten = new System.Windows.Controls.Button();
        /// <summary>
        /// Placed with zero width and height, so Place leaves its size automatic. It collects
        /// LedLifeFeed_Copy and every Image field that is still without a parent once the layout is
        /// built, each at 0, 0 and 50 by 50. As the last child of Root, anything visible inside it
        /// draws above all other areas.
        /// </summary>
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
        internal System.Windows.Controls.Image ImgDatenübertragungBrineren = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungBrinerenUsb = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDrucker = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDruckerBtBlau = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungBrinerenFunk = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungUSB = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungUSB_NC = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungBrinerenFunkOpened = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungBrinerenFunkConnected = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungBrinerenFunkIStick = new System.Windows.Controls.Image();
        internal System.Windows.Shapes.Ellipse LedLifeFeed_Copy = new System.Windows.Shapes.Ellipse();
        internal System.Windows.Controls.Image ImgDatenübertragungDruckerBtRot = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgQuickInaktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgQuickAktiv = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgDatenübertragungDrucker_StickFehlt = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgUSB = new System.Windows.Controls.Image();
        internal System.Windows.Controls.Image ImgMittelpunkt = new System.Windows.Controls.Image();
        /// <summary>
        /// Sits right of the upper menu bar at x 174 (170 plus a 4-pixel gap), 521 by 350, ending
        /// at y 520 where the lower menu bar begins. Its initial column widths add up to 34 + 3 ×
        /// 25 + 2 × 118 = 345 of the 521 pixels.
        /// </summary>
        internal System.Windows.Controls.DataGrid DataGrid = new System.Windows.Controls.DataGrid();
        /// <summary>
        /// Covers 695 by 540 from y 60 to the bottom of the window, so unlike MainFrame it also
        /// lies over the lower menu bar; it clips its own drawing to those bounds.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasCurve = new System.Windows.Controls.Canvas();
        /// <summary>
        /// Same area as MainFrame and added after CanvasCurve, so it draws above it where they
        /// overlap. Its row of ten service buttons at 5 + i * 69, each 66 wide, ends at 692, inside
        /// the 695-pixel width.
        /// </summary>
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
        /// <summary>
        /// Added to Root after the table and before CanvasCurve and CanvasDiag, so it draws over
        /// the measurement strip and the top of the table but under those two canvases.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasEingabe = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.TextBox TextBoxEingabe = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Image ImgSymbolKegelTaster = new System.Windows.Controls.Image();
        /// <summary>
        /// Zero-size holder for the message labels. Meldung adds them without Place, so they keep
        /// their default size and alignment and carry only their text.
        /// </summary>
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
        /// <summary>
        /// Its Black background is set before any Text call on it, because Text chooses a white
        /// foreground only by comparing the panel's background with Brushes.Black.
        /// </summary>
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
        /// <summary>
        /// RectBatt and RectBattRed share the same 35 by 18 rectangle at 684, 11, which lies inside
        /// ImgBatt (680, 8, 45 by 24). RectBattRed is added second, so it covers RectBatt wherever
        /// both are visible.
        /// </summary>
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
        /// <summary>
        /// Right bar, 105 wide, from y 60 to 520. Its buttons are 95 by 52 and placed every 56
        /// pixels from 4 to 284; Abbruch and OK are 50 high at 351 and 405, so the last one ends at
        /// 455, inside the 460-pixel height.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasRechts = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonMenü = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonHelp = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonNullpunkte = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonTasterkalibrierung = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonQuick = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonDatenübertragung = new System.Windows.Controls.Button();
        /// <summary>
        /// Thin 95 by 8 strip at y 339, between the Daten button (which ends at 336) and Abbruch
        /// (which starts at 351); it starts out gray.
        /// </summary>
        internal System.Windows.Shapes.Rectangle LedLifeFeed = new System.Windows.Shapes.Rectangle();
        internal System.Windows.Controls.Button ButtonAbbruch = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonOk = new System.Windows.Controls.Button();
        /// <summary>
        /// Both arrow buttons share one 95 by 70 spot; ButtonPfeilLinks is added second, so it lies
        /// on top whenever both are visible.
        /// </summary>
        internal System.Windows.Controls.Canvas CanvasPfeilButtons = new System.Windows.Controls.Canvas();
        internal System.Windows.Controls.Button ButtonPfeilRechts = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button ButtonPfeilLinks = new System.Windows.Controls.Button();
        /// <summary>
        /// White 695 by 540 background from y 60. It is added to Root right after the title bar, so
        /// every other element of the working area draws above it.
        /// </summary>
        internal System.Windows.Controls.Border BorderLongerHG1 = new System.Windows.Controls.Border();

        // Platzhalterbild (Projektressource), solange keine Grafiken vorhanden sind
        private const string BlankUri = "pack://application:,,,/817_WPF;component/Images/Blank.png";

        /// <summary>
        /// Oberflächenelemente aufbauen (ersetzt MainWindow.xaml) und Ereignisse verbinden
        /// </summary>
        public void InitializeComponent()
        {
            MainWin = this;

            // Fenster: Touch-Panel 800 x 600 (Titelleiste 60, Arbeitsbereich 695 x 540, rechte Leiste 105)
            Title = "817";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            Canvas Root = new Canvas() { Width = 800, Height = 600, ClipToBounds = true };
            Content = Root;

            // Titelleiste
            Place(CanvasTitelleiste, Root, 0, 0, 800, 60);
            CanvasTitelleiste.Background = Brushes.Black;
            Place(ImgLogo, CanvasTitelleiste, 5, 5, 90, 50);
            Text(LblDate, CanvasTitelleiste, 100, 0, 110, 30, 14, "");
            Text(LblTime, CanvasTitelleiste, 100, 28, 110, 30, 14, "");
            Text(LabelUnit, CanvasTitelleiste, 215, 5, 70, 50, 24, "mm");
            Text(LblHeat, CanvasTitelleiste, 290, 0, 90, 30, 14, "");
            Place(ImgTK, CanvasTitelleiste, 290, 30, 28, 28);
            Place(ImgTKW, CanvasTitelleiste, 290, 30, 28, 28);
            Text(LblKorr, CanvasTitelleiste, 385, 0, 60, 30, 14, "KORR");
            Place(ImgKZ, CanvasTitelleiste, 385, 30, 28, 28);
            Place(ImgKZR, CanvasTitelleiste, 385, 30, 28, 28);
            Place(ImgKR, CanvasTitelleiste, 385, 30, 28, 28);
            Text(LblReferenziert, CanvasTitelleiste, 450, 15, 60, 30, 14, "");
            Place(ImgSchnelltasten, CanvasTitelleiste, 515, 10, 40, 40);
            Text(LblDemo, CanvasTitelleiste, 560, 10, 75, 40, 20, "DEMO");
            LblDemo.Foreground = Brushes.Red;
            Text(LblAblStep, CanvasTitelleiste, 560, 0, 40, 20, 10, "");
            Text(LblMwZCnt, CanvasTitelleiste, 600, 0, 40, 20, 10, "");
            Text(LblMwXCnt, CanvasTitelleiste, 600, 20, 40, 20, 10, "");
            Text(LblTestCnt, CanvasTitelleiste, 560, 20, 40, 20, 10, "");
            Text(LblTickCall, CanvasTitelleiste, 560, 40, 80, 20, 10, "");
            Place(ImgPower, CanvasTitelleiste, 642, 15, 30, 30);
            Place(ImgBatt, CanvasTitelleiste, 680, 8, 45, 24);
            Place(ImgBattFehlt, CanvasTitelleiste, 680, 2, 45, 24);    // Margin setzt der Konstruktor (ImgBatt, Top - 6)
            Place(RectBatt, CanvasTitelleiste, 684, 11, 35, 18);      // Breite = 35 * Prozent / 100
            Place(RectBattRed, CanvasTitelleiste, 684, 11, 35, 18);
            RectBatt.Fill = Brushes.Lime;
            RectBattRed.Fill = Brushes.Red;
            Text(LblBattProz, CanvasTitelleiste, 675, 32, 60, 26, 12, "-- %");
            Text(LblNoMax, CanvasTitelleiste, 735, 0, 65, 30, 10, "NoMax");

            // Hintergrund für PageProgEdit (die Seiten selbst: MainFrame, nach der Messwerttabelle)
            Place(BorderLongerHG1, Root, 0, 60, 695, 540);
            BorderLongerHG1.Background = Brushes.White;

            // obere Menüleiste (linke Spalte neben der Messwerttabelle)
            Place(CanvasUpperMenüleiste, Root, 0, 170, 170, 350);
            Knopf(ButtonAutoDistanz, CanvasUpperMenüleiste, 3, 5, "Auto-\nDistanz");
            Knopf(ButtonAutoKette, CanvasUpperMenüleiste, 87, 5, "Auto-\nKette");
            Knopf(ButtonNullpunktLetzterMesswert, CanvasUpperMenüleiste, 3, 90, "Null =\nletzter\nWert");
            Knopf(ButtonSymmetrieberechnung, CanvasUpperMenüleiste, 87, 90, "Symmetrie");
            Knopf(ButtonDistanzberechnung, CanvasUpperMenüleiste, 3, 175, "Distanz");
            Knopf(ButtonDoppeltasterOben, CanvasUpperMenüleiste, 3, 5, "Doppel-\ntaster\noben");     // Lage von ButtonAutoDistanz
            Knopf(ButtonDoppeltasterUnten, CanvasUpperMenüleiste, 87, 5, "Doppel-\ntaster\nunten");  // Lage von ButtonAutoKette

            // Messwertanzeige
            Place(CanvasMeasure, Root, 0, 60, 695, 110);
            Place(ImgSymbolOben, CanvasMeasure, 10, 5, 50, 50);
            Place(ImgButtonSymbolOben, CanvasMeasure, 10, 5, 50, 50);
            Text(LblInValOben, CanvasMeasure, 70, 0, 600, 58, 40, "");
            Place(ImgSymbolUnten, CanvasMeasure, 10, 58, 50, 50);
            Place(ImgButtonSymbolUnten, CanvasMeasure, 10, 58, 50, 50);
            Text(LblInValUnten, CanvasMeasure, 70, 58, 600, 50, 32, "");
            LblInValOben.HorizontalContentAlignment = HorizontalAlignment.Right;
            LblInValUnten.HorizontalContentAlignment = HorizontalAlignment.Right;

            // Messwerttabelle: sId | Image1 | ImageNull | Wert | Image2 | Wert 2 / Toleranz (Breiten setzt DataGridRefresh)
            Place(DataGrid, Root, 174, 170, 521, 350);
            DataGrid.AutoGenerateColumns = false;
            DataGrid.IsReadOnly = true;
            DataGrid.CanUserAddRows = false;
            DataGrid.CanUserSortColumns = false;
            DataGrid.CanUserResizeColumns = false;
            DataGrid.CanUserReorderColumns = false;
            DataGrid.SelectionMode = DataGridSelectionMode.Extended;
            DataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            DataGrid.HeadersVisibility = DataGridHeadersVisibility.None;
            DataGrid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
            DataGrid.FontSize = 16;
            ScrollViewer.SetPanningMode(DataGrid, PanningMode.VerticalOnly);
            DataGrid.Columns.Add(new DataGridTextColumn() { Binding = new Binding("sId"), Width = 34 });
            DataGrid.Columns.Add(BildSpalte("Image1", 25));
            DataGrid.Columns.Add(BildSpalte("ImageNull", 25));
            DataGrid.Columns.Add(WertSpalte("sValue1", 118));
            DataGrid.Columns.Add(BildSpalte("Image2", 25));
            DataGrid.Columns.Add(WertSpalte("sValue2", 118));

            // Seiten über Messwertanzeige und Tabelle: PageNullpunkte und PageTasterkalib teilen sich das Fenster mit ihnen
            Place(MainFrame, Root, 0, 60, 695, 460);
            MainFrame.NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden;
            MainFrame.Navigated += MainFrame_Navigated;

            // untere Menüleiste: 2 Seiten zu 695 px, verschoben durch die Pfeil-Buttons (Margin.Left 0 / -695)
            Canvas Unten = new Canvas() { ClipToBounds = true };
            Place(Unten, Root, 0, 520, 695, 80);
            Place(CanvasLowerMenüleiste, Unten, 0, 0, 2 * 695, 80);
            Button[] aUnten = { ButtonAntastungOben, ButtonAntastungUnten, ButtonBohrung, ButtonWelle, ButtonNut, ButtonSteg,
                                ButtonBohrungOben, ButtonBohrungUnten, ButtonWelleVonOben, ButtonWelleVonUnten,
                                ButtonBohrungMittePositionsanzeige, ButtonKonusWinkelmessung, ButtonMinMaxFunkt, ButtonRechtwinkligkeit,
                                Button2D, ButtonProg, ButtonSaveTXT, ButtonSavePDF, ButtonDemoAblauf, ButtonO9 };
            string[] aUntenText = { "Antasten\noben", "Antasten\nunten", "Bohrung", "Welle", "Nut", "Steg",
                                    "Bohrung\noben", "Bohrung\nunten", "Welle\nvon oben", "Welle\nvon unten",
                                    "Bohrungs-\nmitte", "Konus-\nwinkel", "Min/Max", "Rechtw.",
                                    "2D", "Prog", "TXT", "PDF", "", "" };
            for (int i = 0; i < aUnten.Length; i++)
            {
                Place(aUnten[i], CanvasLowerMenüleiste, 1 + i * 69.5, 2, 67, 76);
                aUnten[i].Content = aUntenText[i];
            }

            // Pfeil-Buttons rechts neben der unteren Menüleiste
            Place(CanvasPfeilButtons, Root, 695, 520, 105, 80);
            Place(ButtonPfeilRechts, CanvasPfeilButtons, 5, 5, 95, 70);
            Place(ButtonPfeilLinks, CanvasPfeilButtons, 5, 5, 95, 70);
            ButtonPfeilRechts.Content = "\u25BA";
            ButtonPfeilLinks.Content = "\u25C4";
            ButtonPfeilRechts.FontSize = ButtonPfeilLinks.FontSize = 28;

            // rechte Leiste
            Place(CanvasRechts, Root, 695, 60, 105, 460);
            CanvasRechts.Background = Brushes.LightGray;
            Knopf(ButtonMenü, CanvasRechts, 5, 4, "Menü", 95, 52);
            Knopf(ButtonHelp, CanvasRechts, 5, 60, "Hilfe", 95, 52);
            Knopf(ButtonNullpunkte, CanvasRechts, 5, 116, "Nullpunkt", 95, 52);
            Knopf(ButtonTasterkalibrierung, CanvasRechts, 5, 172, "Taster", 95, 52);
            Knopf(ButtonQuick, CanvasRechts, 5, 228, "Quick", 95, 52);
            Knopf(ButtonDatenübertragung, CanvasRechts, 5, 284, "Daten", 95, 52);
            Place(LedLifeFeed, CanvasRechts, 5, 339, 95, 8);
            LedLifeFeed.Fill = Brushes.Gray;
            Knopf(ButtonAbbruch, CanvasRechts, 5, 351, "~ABBRUCH", 95, 50);
            Knopf(ButtonOk, CanvasRechts, 5, 405, "~OK", 95, 50);

            // Eingabe (Konuswinkel: d5), Lage setzt der Konstruktor (Top 83)
            Place(CanvasEingabe, Root, 0, 83, 695, 90);
            CanvasEingabe.Background = Brushes.White;
            Place(ImgSymbolKegelTaster, CanvasEingabe, 10, 15, 60, 60);
            Text(new Label(), CanvasEingabe, 80, 20, 60, 50, 24, "d5 =");
            Place(TextBoxEingabe, CanvasEingabe, 150, 20, 300, 50);
            TextBoxEingabe.FontSize = 28;

            // Kurve (Diagnose, 695 x 540)
            Place(CanvasCurve, Root, 0, 60, 695, 540);
            CanvasCurve.Background = Brushes.White;
            CanvasCurve.ClipToBounds = true;

            // Diagnose / Service
            Place(CanvasDiag, Root, 0, 60, 695, 460);
            CanvasDiag.Background = Brushes.WhiteSmoke;
            Place(ListBoxComPorts, CanvasDiag, 5, 5, 100, 110);
            Knopf(ButtonComPortDMOpen, CanvasDiag, 110, 5, "COM öffnen", 90, 30);
            Text(LblComPortBreakCall, CanvasDiag, 205, 5, 100, 30, 12, "");
            Place(CbxSendCommand, CanvasDiag, 110, 40, 200, 28);
            Place(TextBoxSendPar, CanvasDiag, 315, 40, 80, 28);
            Place(TextBoxSendHorzSystem, CanvasDiag, 400, 40, 120, 28);
            Knopf(ButtonSendCommand, CanvasDiag, 525, 40, "Senden", 80, 28);
            Place(CBxDoDmLog, CanvasDiag, 110, 80, 100, 25);
            Place(CbxDoLogMw, CanvasDiag, 215, 80, 100, 25);
            Place(CbxDoLogBrightness, CanvasDiag, 320, 80, 120, 25);
            CBxDoDmLog.Content = "DM-Log";
            CbxDoLogMw.Content = "Mw-Log";
            CbxDoLogBrightness.Content = "Hell-Log";
            Place(TextBoxDmLog, CanvasDiag, 5, 120, 340, 200);
            Place(TextBoxTestDM, CanvasDiag, 350, 120, 340, 100);
            Place(TextBoxStarLog, CanvasDiag, 350, 260, 340, 60);
            foreach (TextBox t in new TextBox[] { TextBoxDmLog, TextBoxTestDM, TextBoxStarLog })
            {
                t.AcceptsReturn = true;
                t.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            }
            Knopf(ButtonAddVal, CanvasDiag, 350, 225, "Add", 80, 30);
            Knopf(ButtonSaveText, CanvasDiag, 435, 225, "Save", 80, 30);
            Knopf(ButtonClear, CanvasDiag, 520, 225, "Clear", 80, 30);
            Knopf(ButtonClearLog, CanvasDiag, 5, 325, "Log löschen", 100, 30);
            Button[] aDiag = { BtnTest1, BtnShutDown2, BtnReset, BtnBootloader, BtnBeep, BtnDemo, BtnBeeperCtrlOn, BtnBeeperCtrlOff, BtnTest, BtnAusschalter };
            string[] aDiagText = { "Test1", "Shutdown", "Reset\nFT260", "Boot-\nloader", "Beep", "Demo", "Beeper\nein", "Beeper\naus", "Test", "Aus-\nschalter" };
            for (int i = 0; i < aDiag.Length; i++) Knopf(aDiag[i], CanvasDiag, 5 + i * 69, 365, aDiagText[i], 66, 40);
            Text(LblReadedHelligkeit, CanvasDiag, 5, 410, 120, 25, 12, "");
            Text(LblLcdHelligkeit, CanvasDiag, 130, 410, 120, 25, 12, "");
            Text(LblReadedHelligkeitRoh, CanvasDiag, 255, 410, 120, 25, 12, "");
            Text(LblBattInfo, CanvasDiag, 380, 410, 120, 25, 12, "");

            // Texte für Meldungen (unsichtbar; "~" = Schlüssel für Translate)
            Place(CanvasTexte, Root, 0, 0, 0, 0);
            Meldung(LblMsgMesswerteLöschen, "~Messwerte löschen?");
            Meldung(LblMsgAlleMesswerteLöschen, "~Alle Messwerte löschen?");
            Meldung(LblMsgBezugswertInAuswahl, "~Der Bezugswert ist in der Auswahl.");
            Meldung(LblMsgTrotzdemLöschen, "~Trotzdem löschen?");
            Meldung(LblMsgHerunterfahren, "~Gerät ausschalten?");
            Meldung(LblMsgBattLow, "~Akku fast leer!");
            Meldung(LblMsgBattLowShutDown, "~Akku leer! Das Gerät wird ausgeschaltet.");
            Meldung(LblMsgErrorPrinting, "~Fehler beim Drucken!");
            Meldung(LblTxtMesswerte, "~Messwerte");
            Meldung(LblMsgAlleMesswerteSenden, "~Alle Messwerte senden?");
            Meldung(LblMsgProgAusMesswerten, "~Programm aus den Messwerten erstellen?");
            Meldung(LblMsgMesswertLöschen, "~Messwert löschen?");
            Meldung(LblMsgAlleMesswerteExportieren, "~Alle Messwerte exportieren?");
            Meldung(LblMsgNichtReferenziert, "~Das Gerät ist nicht referenziert.");
            Meldung(LblMsgRefStart, "~Referenzfahrt starten?");
            Meldung(LblMsgReffahrt, "~Referenzfahrt läuft ...");
            Meldung(LblMsgArbeitsbereichFrei, "~Arbeitsbereich freihalten!");
            Meldung(LblMsgRefpunktVerloren, "~Der Referenzpunkt ist verloren.");
            Meldung(LblMsgMwListeVoll, "~Messwertliste voll!");
            Meldung(LblMsgErgListeVoll, "~Ergebnisliste voll.");
            Meldung(LblMsgKeinSpeichern, "~Es wird nicht gespeichert.");
            Meldung(LblMsgTrotzdemSpeichern, "~Trotzdem speichern?");
            Meldung(LblMsgZuVieleProgSchritte, "~Zu viele Programmschritte: höchstens 100 Messwerte auswählen.");

            // Bildhalter: Platzhalterbild als Source und als OpacityMask (Knopfhintergrund), ungenutzte Bilder in CanvasWerkzeug
            Place(CanvasWerkzeug, Root, 0, 0, 0, 0);
            Place(LedLifeFeed_Copy, CanvasWerkzeug, 0, 0, 10, 10);
            BitmapImage Blank = new BitmapImage(new Uri(BlankUri));
            ImageBrush BlankBrush = new ImageBrush(Blank);
            foreach (FieldInfo f in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                Image Img = f.GetValue(this) as Image;
                if (Img == null) continue;
                Img.Source = Blank;
                Img.OpacityMask = BlankBrush;
                if (Img.Parent == null) Place(Img, CanvasWerkzeug, 0, 0, 50, 50);
            }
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

        // Element an Position (Margin, wie in der XAML des Designers) in ein Panel setzen
        private static void Place(FrameworkElement e, Panel p, double Left, double Top, double W, double H)
        {
            // Left and top alignment make the Margin an offset from the panel's top-left corner.
            // In the Canvas panels used here, Canvas.Left and Canvas.Top stay unset, so the margin
            // alone decides the position.
            e.HorizontalAlignment = HorizontalAlignment.Left;
            e.VerticalAlignment = VerticalAlignment.Top;
            e.Margin = new Thickness(Left, Top, 0, 0);
            // A width or height of 0 keeps the automatic size, which is how CanvasTexte and
            // CanvasWerkzeug stay unsized; any positive value is set as given.
            if (W > 0) e.Width = W;
            if (H > 0) e.Height = H;
            // Children.Add throws if the element already has a parent, so each element can be
            // placed only once; this is why the image pass checks Parent before placing an image
            // in CanvasWerkzeug.
            p.Children.Add(e);
        }

        /// <summary>
        /// Seiten, die für einen größeren Bildschirm angelegt sind, ganz im MainFrame zeigen (verkleinert).
        /// Ohne eigene Größe: PageZKorrektur und PageRechtWink (untere Menüleiste bei 820, Balken bis 1120).
        /// PageMenüTestParam bleibt 480 breit und scrollt: ScrollViewer unter dem Kopf (60) so hoch wie der Rest
        /// </summary>
        private void MainFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            Page P = e.Content as Page;
            // Frame content that is not a Page is left as it is.
            if (P == null) return;
            // These two pages get a fixed 1120 by 900 size here, so that the scale factor below
            // has real dimensions to work with.
            if (P is PageZKorrektur || P is PageRechtWink) { P.Width = 1120; P.Height = 900; }
            // The ScrollViewer fills the frame below a 60-pixel header; with the frame at 460, it
            // becomes 400 high.
            if (P is PageMenüTestParam) (P as PageMenüTestParam).ScrollViewer.Height = MainFrame.Height - 60;
            // Takes the smaller of the width and height ratios, each capped at 1, so the aspect
            // ratio is kept and pages are never enlarged. For 1120 by 900 in 695 by 460: 695/1120
            // ≈ 0.62 and 460/900 ≈ 0.51, so f ≈ 0.51 and the page shows at about 572 by 460. A
            // page without an explicit Width or Height has NaN there; comparisons with NaN are
            // false, so that dimension yields 1.
            double f = Math.Min(P.Width > MainFrame.Width ? MainFrame.Width / P.Width : 1, P.Height > MainFrame.Height ? MainFrame.Height / P.Height : 1);
            // A LayoutTransform makes the frame lay out the page at its scaled size. When f is 1,
            // any LayoutTransform the page already has is kept.
            if (f < 1) P.LayoutTransform = new ScaleTransform(f, f);
        }

        /// <summary>
        /// Places a button and sets its caption, where "\n" breaks it into lines. The default 80 by
        /// 80 is the size of the upper menu buttons; the right bar and service buttons pass their
        /// own sizes.
        /// </summary>
        private static void Knopf(Button b, Panel p, double Left, double Top, string Beschriftung, double W = 80, double H = 80)
        {
            Place(b, p, Left, Top, W, H);
            b.Content = Beschriftung;
        }

        /// <summary>
        /// Places a label and sets its font size and initial text.
        /// </summary>
        private static void Text(Label l, Panel p, double Left, double Top, double W, double H, double Größe, string s)
        {
            Place(l, p, Left, Top, W, H);
            l.FontSize = Größe;
            l.Content = s;
            // The comparison is by brush object, so it matches only the shared Brushes.Black
            // instance set on the title bar. A colour set after the call, such as the red of
            // LblDemo, overrides the white.
            if (p is Canvas && (p as Canvas).Background == Brushes.Black) l.Foreground = Brushes.White;
        }

        /// <summary>
        /// Adds a label to CanvasTexte with its text only, without position or size; a label can go
        /// through here only once, because a second Add throws.
        /// </summary>
        private void Meldung(Label l, string s)
        {
            l.Content = s;
            CanvasTexte.Children.Add(l);
        }

        /// <summary>
        /// Builds a template column in which each cell is an Image whose Source is bound to the
        /// named property of the row object.
        /// </summary>
        private static DataGridTemplateColumn BildSpalte(string Eigenschaft, double W)
        {
            FrameworkElementFactory f = new FrameworkElementFactory(typeof(Image));
            f.SetBinding(Image.SourceProperty, new Binding(Eigenschaft));
            // The value must be the double 20.0: FrameworkElementFactory.SetValue checks it
            // against the property type, and an int 20 would be rejected.
            f.SetValue(Image.HeightProperty, 20.0);
            return new DataGridTemplateColumn() { CellTemplate = new DataTemplate() { VisualTree = f }, Width = W };
        }

        /// <summary>
        /// Builds a text column bound to the named property; the ElementStyle right-aligns the
        /// display TextBlock, and each call creates its own Style.
        /// </summary>
        private static DataGridTextColumn WertSpalte(string Eigenschaft, double W)
        {
            Style st = new Style(typeof(TextBlock));
            st.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            return new DataGridTextColumn() { Binding = new Binding(Eigenschaft), Width = W, ElementStyle = st };
        }

    }
}
