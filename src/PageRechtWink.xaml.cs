/*
 * Runs a squareness measurement: the machine travels up or down over a target length while a
 * horizontal gauge reports X deviations, and the page collects Z/X point pairs, fits a
 * least-squares line and derives squareness, angle, straightness and X extremes from it. Readings
 * arrive through NewXVal and NewZVal; NewXVal stores points via SaveMesspunkt, which feeds the
 * running sums and draws each segment. NewZVal stops the motor at the target length and sets
 * DoBeenden, so the next NewXVal ends the run through MessungEnde, Calculate, DrawWhole and
 * WriteValLabels. The up/down and pause buttons drive the Action state and zero X and Z through
 * Nullen before points are taken, and the first readings after each start are discarded. All
 * drawing maps raw increments to canvas pixels or PDF coordinates through the shared XValRange,
 * Xmid, LZSollRoh and ActionMess, and on closing the results are stored according to D.CallMenü.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Text;
namespace _817_WPF
{
  public partial class PageRechtWink : Page
  {
    /// <summary>
    /// Horizontal geometry of the PDF graph: XPdfGra0 is the centre column and XPdfGraRange the
    /// half width, so X values are drawn between 60 and 200 and clamped there.
    /// </summary>
    public double XPdfGraRange = 70;
    public double XPdfGra0 = 130;
    /// <summary>
    /// ZPdfGraRange is negative so that ZToYPdf maps a full run onto 80..280 in either direction:
    /// up from 80 at z=0 to 280 at z=+LZSoll, down from 280 at z=0 to 80 at z=-LZSoll.
    /// </summary>
    public double ZPdfGraRange = -200;
    public double ZPdfGra0Oben = 280;
    public double ZPdfGra0Unten = 80;
    private bool DrawToPdf = false;
    /// <summary>
    /// Direction of the last movement, kept equal to "Action is aUp" by NewZVal and NewXVal.
    /// </summary>
    private bool Aufwärts = false;
    /// <summary>
    /// Divisor for the deviation bar, always a power of two between 1 and 8; ScalingAlt holds the
    /// value last applied to the plus/minus marker images so they are only moved when it changes.
    /// </summary>
    private int Scaling = 1;
    private int ScalingAlt = 1;
    /// <summary>
    /// Pixel column of the bar's zero point and the maximum bar width on each side of it.
    /// </summary>
    private const int BalkenNullPix = 310;
    private const int BalkenPixBereich = 310;
    /// <summary>
    /// Horizontal offset added to every canvas element copied into the PDF, so the graph sits to
    /// the right of the result table.
    /// </summary>
    private const double PdfXGraOffs = 75;
    private int XVal = 0; // letzter Wert des Radiallaufs
    /// <summary>
    /// Thickness is a struct, so these are copies; changes only take effect when assigned back to
    /// the control's Margin.
    /// </summary>
    private Thickness margin;
    private Thickness marginMinus;
    private Thickness marginPlus;
    /// <summary>
    /// Pixel midpoint between the minus and plus marker images, computed once in the constructor;
    /// BalkenAnzeige places the markers symmetrically around it.
    /// </summary>
    private int ImgNullPix;
    /// <summary>
    /// Direction of the current or last run; unlike Action it survives pause and the end of the run
    /// (MessungEnde resets Action to aNone), so the coordinate mappings use it to redraw a finished
    /// graph the right way up.
    /// </summary>
    private tAction ActionMess = tAction.aNone;

    /// <summary>
    /// Measured travel in raw increments; set to exactly LZSollRoh once the target is reached.
    /// </summary>
    private int LZ;
		/// <summary>
		/// Results of Calculate in display units: squareness as X difference of the regression line
		/// over the run, its angle in degrees, and straightness as the perpendicular band width.
		/// </summary>
		private double RechtWink,
									Winkel, 
                  Geradheit;
    /// <summary>
    /// Half width of the plotted X range in raw increments; every X mapping divides by it.
    /// </summary>
    private double XValRange; // (µm)
    /// <summary>
    /// Pixel rows of z=0 for down runs (top) and up runs (bottom); ZPixRange spans the 700 rows
    /// between them.
    /// </summary>
    private const int ZPix0Oben = 50;
    private const int ZPix0Unten = 750;

    // Regressionsgerade und Grenzgeraden in Unit
    private double RegZ1, RegX1, RegZ2, RegX2;
    /// <summary>
    /// Boundary lines parallel to the regression line through the extreme points on either side;
    /// Min and Max are the left and right sides, ending at the first and last measured z.
    /// </summary>
    private double MinZ1, MinX1, MinZ2, MinX2;
    private double MaxZ1, MaxX1, MaxZ2, MaxX2;
    /// <summary>
    /// Regression line x = A + B·z in display units; Amin and Amax are the intercepts of the two
    /// parallel boundary lines.
    /// </summary>
    private double B, A, Amin, Amax;

    /// <summary>
    /// Field initializers run before the constructor body, so these capture the global correction
    /// settings before the constructor changes them for the service menus; DoClose writes them
    /// back.
    /// </summary>
    private bool WerksKorrMem = D.WerksKorrektur;
    private D.tAnwenderKorrektur AnwenderKorrekturMem = D.AnwenderKorrektur;

    private int MdiDeviceCount = 0;
    private SolidColorBrush yellowBrush = new SolidColorBrush();
    private SolidColorBrush blackBrush = new SolidColorBrush();
    /// <summary>
    /// LZSollRoh is the target length of the running measurement; NextLZSollRoh takes new keypad
    /// entries and is adopted only on the next fresh start, so a running graph keeps its scale.
    /// </summary>
    private D.tAntastGeschw AntastGeschw = D.RechtWinkAntastGeschw;
    private int LZSollRoh = D.RechtWinkLZSollRoh,
                NextLZSollRoh = D.RechtWinkLZSollRoh;
    private int GeradTolRoh = D.RechtWinkGeradTolRoh;

    /// <summary>
    /// int.MaxValue marks "no point yet"; SaveMesspunkt replaces it with the first X it sees.
    /// </summary>
    private int Xmin = int.MaxValue,
                Xmax = int.MaxValue; // Rohinkremente
    /// <summary>
    /// Sentinel meaning "no regression extremes yet"; Calculate and ScaleX compare against the same
    /// literal to decide whether to widen the X range with the boundary lines.
    /// </summary>
    private double XminReg = 42949.67295,
                  XmaxReg = 42949.67295; // UnitValue
    /// <summary>
    /// Centre of the plotted X range in raw increments, set by Calculate; iX and dX subtract it so
    /// the graph is centred on the measured span.
    /// </summary>
    private double Xmid = 0; // Rohinkremente
    private int XPixRange = 225;
    private int XPix0 = 230; // wegen Messuhr bei 680, sonst auf Mitte (450)

    private int ZPixRange = 700;

    /// <summary>
    /// Running sums for the least-squares fit, all in display units: count, ΣZ, ΣX, ΣZ², ΣX² and
    /// ΣZX.
    /// </summary>
    private double n = 0;
    private double SZ = 0;
    private double SX = 0;
    private double SZ2 = 0;
    private double SX2 = 0;
    private double SZX = 0;

    /// <summary>
    /// Current motion state: idle, moving up or down, or paused in one of the two directions; the
    /// buttons accept only the transitions allowed from each state.
    /// </summary>
    private tAction Action = tAction.aNone;
    public enum tAction
    {
      aNone,
      aUp,
      aDown,
      aUpPause,
      aDownPause,
      EnumCount
    }

    /// <summary>
    /// MessungBeendet gates storing, saving and the regression lines; DoBeenden is set by NewZVal
    /// when the target is reached and consumed at the end of the next NewXVal.
    /// </summary>
    private bool MessungBeendet = false;
	  private bool DoBeenden = false;
    private bool DMHorzConnected = false;

    /// <summary>
    /// LstZX holds measured points in raw increments relative to the start; LstL and LstP hold only
    /// the shapes this page added, so ClearGraph can remove them without touching the XAML children
    /// of the canvas.
    /// </summary>
    private List<ZX> LstZX = new List<ZX>();
    private List<Line> LstL = new List<Line>();
    private List<Ellipse> LstP = new List<Ellipse>();

    // Linien können in eine Polyline für die Ergebnisliste
    // gewandelt werden
    private Polyline PolyZX = new Polyline();
    private System.Windows.Media.PointCollection PolyZXPoints = new System.Windows.Media.PointCollection();

    /// <summary>
    /// 1 when opened from the corrections menu, otherwise 0; selects which DM.LstXKorrektur list
    /// receives correction rows and is saved.
    /// </summary>
    public byte FactCust = 0;
    public Pdf Pdf;
    private D.tAuflösung AuflösungMem = D.Auflösung;

    /// <summary>
    /// Count of readings still to discard after a start; set to 3, so NewXVal drops calls that
    /// bring it to 2, 1 and 0 and first accepts the fourth.
    /// </summary>
    private int xVerwerfen = 0; // vor Start exakt defin. R-Werte liefern
    /// <summary>
    /// Tick at the last fresh start; NewXVal waits D.RechtwinkWaitTicks after it before defining
    /// the Z zero and storing points.
    /// </summary>
    private int StartTick = Environment.TickCount;

    public PageRechtWink()
    {
      InitializeComponent();
      // Baseline for the 20000-increment spacing of correction points until Nullen resets it.
      MaschinenPosAlt = DM.AktMaschinenPos;
      if (!D.Ew) LblXCnt.Visibility = Visibility.Hidden;
      if (!D.Demo) SliderDemo.Visibility = Visibility.Hidden;
      CanvasMessuhrFehlt.Visibility = Visibility.Hidden;

      // Every opening starts with automatic X zoom, whatever zoom was left from before.
      D.RechtWinkZoomX = D.tZoomX.zAuto;

      if (D.CallMenü == D.tMenü.mMenüKorrekturen)
      {
        FactCust = 1;
      }
      else
      {
        FactCust = 0;
      }

      Xmin = int.MaxValue;
      Xmax = int.MaxValue;
      XminReg = 42949.67295;
      XmaxReg = 42949.67295;
      Xmid = 0;

      yellowBrush.Color = Colors.Yellow;
      blackBrush.Color = Colors.Black;

    CanvasTexte.Visibility = Visibility.Hidden;
    CanvasMessuhrFehlt.Visibility = Visibility.Hidden;
     // The three overlay panels are shifted to a left margin of 80 over the graph area.
     Thickness t = CanvasMessuhrFehlt.Margin; t.Left = 80; CanvasMessuhrFehlt.Margin = t;
    CanvasAbbruch.Visibility=  Visibility.Hidden;
    t = CanvasAbbruch.Margin; t.Left = 80; CanvasAbbruch.Margin = t;
      CanvasBitteWarten.Visibility = Visibility.Hidden;
    t = CanvasBitteWarten.Margin; t.Left = 80; CanvasBitteWarten.Margin = t;

      // XMin und XMax sind Abweichungen vom Nullpunkt
      t = RectBalken.Margin;
      marginMinus = ImgMinus.Margin;
      marginPlus = ImgPlus.Margin;

      // Zero column of the bar as the midpoint of the two marker images; for markers at 160 and
      // 460 this gives 310.
      ImgNullPix = (int)((marginMinus.Left + marginPlus.Left) / 2);

      ButtonGeradTol.Content = DM.RohToUnitString(GeradTolRoh);

      // Eingabefelder
      TextBoxGeradTol.Visibility = Visibility.Hidden;
      TextBoxLZSoll.Visibility = Visibility.Hidden;

      // In the service and correction menus the user correction is narrowed: X alone is turned off
      // and ZX becomes Z; DoClose restores the captured values.
      if (D.CallMenü == D.tMenü.mMenüService ||
          D.CallMenü == D.tMenü.mMenüKorrekturen)
      {
        // X Nicht erlaubt
        if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akX) D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
        // Z und ZX beide auf Z
        if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX) D.AnwenderKorrektur = D.tAnwenderKorrektur.akZ;
        // nur beim WerksMenü wird eine Korrektur eingelesen
        if (D.CallMenü == D.tMenü.mMenüService)
        {
          // The service menu measures without factory correction; the corrections menu instead
          // needs the factors from DM and starts its own list 1 empty.
          D.WerksKorrektur = false;
        }
        else
        {
          GetXKorrFactFromDM();
          DM.LstXKorrektur[1].Clear();
        }

        // Resolution is forced for these menus and restored on close from AuflösungMem.
        D.Auflösung = D.tAuflösung.a0001;

        // Target length comes from the article table in millimetres, both for the current and the
        // next run.
        ButtonLZSoll.Content = D.aArticleNo[(int)D.ArticleNo].mm.ToString();
        LZSollRoh = DM.mmToRoh(D.aArticleNo[(int)D.ArticleNo].mm);
        NextLZSollRoh = LZSollRoh;

        D.tAntastGeschw AG = D.XKorrAntastGeschw;
      }
      else
      {
        // Other menus show the stored target length and, when the user correction includes X, load
        // the customer correction file if list 1 is still empty.
        ButtonLZSoll.Content = DM.RohToUnitString(LZSollRoh);
        GetXKorrFactFromDM();
        if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akX ||
            D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX)
        {
          // Kundenkorrekturen im WerksMenuü einlesen
          if (DM.LstXKorrektur[1].Count == 0) F.LoadLstXKorrBinData(1, D.XKorrCustBinFileName);
        }
      }

      ButtonAntastGeschw.Content = D.aAntastGeschw[(int)AntastGeschw].Label;

      // Only the main menu follows the global save flags; elsewhere every save toggle is off and
      // disabled, except the angle, which stays on outside the service menu.
      if (D.CallMenü == D.tMenü.mMain)
      {
        D.SetOkButton(ButtonSaveLZ, D.SaveLZ);
        D.SetOkButton(ButtonSaveRechtWink, D.SaveRechtWink);
        D.SetOkButton(ButtonSaveXMin, D.SaveXMin);
        D.SetOkButton(ButtonSaveXMax, D.SaveXMax);
        D.SetOkButton(ButtonSaveWinkel, D.SaveWinkel);
        D.SetOkButton(ButtonSaveGeradheit, D.SaveGeradheit);
      }
      else
      {
        // Bei Service/Korrekturen dürfen diese nicht zurückgesetzt werden
        D.SetOkButton(ButtonSaveLZ, false);
        D.SetOkButton(ButtonSaveRechtWink, false);
        D.SetOkButton(ButtonSaveXMin, false);
        D.SetOkButton(ButtonSaveXMax, false);
        D.SetOkButton(ButtonSaveWinkel, true);
        D.SetOkButton(ButtonSaveGeradheit, false);
        ButtonSaveLZ.IsEnabled = false;
        ButtonSaveRechtWink.IsEnabled = false;
        ButtonSaveXMin.IsEnabled = false;
        ButtonSaveXMax.IsEnabled = false;
        ButtonSaveGeradheit.IsEnabled = false;
        ButtonGeradTol.IsEnabled = false;
        CanvasGeradheitIst.Visibility = Visibility.Hidden;
        CanvasGeradheitSoll.Visibility = Visibility.Hidden;
        if (D.CallMenü == D.tMenü.mMenüService)
        {
          D.SetOkButton(ButtonSaveWinkel, false);
          ButtonSaveWinkel.IsEnabled = false;
        }
      }

      // ResetWertAnzeigen clears values and calls ClearGraph, which already scales and draws the
      // axes; the following ScaleX and DrawAchsen repeat that with the same state.
      EnabButtons();
      ResetWertAnzeigen();
      ScaleX();
      DrawAchsen(false);
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
    }

    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
      Translate.TranslateChildControls(this, 0);
      // Starts the horizontal measuring system and the 50 ms demo timer; the overlay for a missing
      // gauge is shown first and cleared by MdiDeviceCountChanged once devices are counted.
      DM.StartHorzSystem();
      TimerDemoXVal.Tick += new EventHandler(TimerDemoXVal_Tick);
      TimerDemoXVal.Interval = new TimeSpan(0, 0, 0, 0, 50);
      ShowMessuhrState(true, false);
      D.MDI.StartContinuousDevice0(); 
      MdiDeviceCountChanged((int)D.MDI.NumDevices);
    }

    /// <summary>
    /// Returns false when an open keypad consumed the cancel (keypad closed, its cancel delegate
    /// run, menu bar enabled again); true only when no keypad was open.
    /// </summary>
    public bool HandleCancel()
    {
      if (D.NumTastActive)
      {
        D.HideNumTast();
        D.NT.HandleAndClearCancelDelegate();
        EnableButtons(true);
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Same pattern as HandleCancel for the OK key, running the keypad's enter delegate instead.
    /// </summary>
    public bool HandleOk()
    {
      if (D.NumTastActive)
      {
        D.HideNumTast();
        D.NT.HandleAndClearEnterDelegate();
        EnableButtons(true);
        return false;
      }
      else
      {
        return true;
      }
    }

    /// <summary>
    /// Undoes the temporary global settings, stops the gauge and horizontal system, queues a motor
    /// stop and the idle measuring rate; the service menu keeps its probing speed separately from
    /// the other menus, which persist speed, next target length and tolerance.
    /// </summary>
    private void DoClose()
    {
      D.WerksKorrektur = WerksKorrMem;
      D.AnwenderKorrektur = AnwenderKorrekturMem;
      D.Auflösung = AuflösungMem;
      D.MDI.StopContinuousDevice0(); 
      DM.StopHorzSystem();
      DM.AddNextAction(DM.tAction.aStopMotor);
      DM.AddNextParamAction(DM.tAction.aMeasure,
                            new byte[] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
      if (D.CallMenü == D.tMenü.mMenüService)
      {
        D.XKorrAntastGeschw = AntastGeschw;
      }
      else
      {
        LZSollRoh = NextLZSollRoh;
        D.RechtWinkAntastGeschw = AntastGeschw;
        D.RechtWinkLZSollRoh = LZSollRoh;
        D.RechtWinkGeradTolRoh = GeradTolRoh;
      }
    }

    public void CloseCancel()
    {
      DoClose();
      if (D.CallMenü == D.tMenü.mMenüKorrekturen)
      {
        // alle KorrFacts, auch unsichere, einlesen
        F.LoadLstXKorrBinData(1, D.XKorrCustBinFileName);
      }
    }

    /// <summary>
    /// Results are stored only after a completed run: the 2D menu takes 90° plus the angle, the
    /// service menu saves, dates, sends and exports the factory correction table, the corrections
    /// menu saves and exports the customer table.
    /// </summary>
    public void CloseOk()
    {
      DoClose();
      if (MessungBeendet) // nur wenn die Messung beendet wurde
      {
        if (D.CallMenü == D.tMenü.m2D)
        {
          D.KippWinkel_2D = 90 + Winkel;
        }
        else if (D.CallMenü == D.tMenü.mMenüService)
        {
          string FileName = D.XKorrFactBinFileName;
          F.SaveLstXKorrBinData(FactCust, FileName);
          D.sDateKorr = DateTime.Now.ToString("d");
          DM.SendXKorrData(false);
          F.ExportXKorrTxtFile(FactCust);
        }
        else if (D.CallMenü == D.tMenü.mMenüKorrekturen)
        {
          string FileName = D.XKorrCustBinFileName;
          F.SaveLstXKorrBinData(FactCust, FileName);
          F.ExportXKorrTxtFile(FactCust);
        }
        else
        {
          // in DataGrid aufnehmen
          int msgId = D.NextMesswertId();

          // Each enabled result is stored through D.MesswertSpeichern, and item 0 of
          // D.LstMesswerte is read back as the entry just added; the collected entries are sent
          // together only if at least one was enabled.
          List<Messwert> LstMesswert = new List<Messwert>();
          if (D.SaveGeradheit)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtGeradheit));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (D.SaveWinkel)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtAlpha));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (D.SaveXMax)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtXMax));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (D.SaveXMin)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtXMin));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (D.SaveRechtWink)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtRechtwink));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (D.SaveLZ)
          {
            D.MesswertSpeichern(CreateMesswert(D.tMesswertTyp.mtLz));
            LstMesswert.Add(D.LstMesswerte[0]);
          }
          if (LstMesswert.Count > 0) DataSend.LstMesswerteSenden(LstMesswert, false);
          App.AppWindow.DataGridRefreshAndPosItem0();
          D.SaveLstMesswerte(false);
        }
      }
    }

    /// <summary>
    /// Packs one result into a Messwert with integer scaling: straightness converted back to raw,
    /// angle times 100000 and squareness times 10000 (both truncated, e.g. 0.0123456° becomes
    /// 1234), X extremes and length already raw; each call draws a new id, unknown types give null.
    /// </summary>
    private Messwert CreateMesswert(D.tMesswertTyp MT)
    {
      string NullpunktImage = "";
      int NullpunktTyp = -1;
      switch (MT)
      {
        case D.tMesswertTyp.mtGeradheit:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = DM.UnitToRoh(Geradheit),
                                  Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, Comment = "" };
        case D.tMesswertTyp.mtAlpha:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = (int)(Winkel * 100000),
                                  Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, Comment = "" };
        case D.tMesswertTyp.mtXMax:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = Xmax,
                                  Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, Comment = "" };
        case D.tMesswertTyp.mtXMin:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = Xmin,
                                  Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, Comment = "" };
        case D.tMesswertTyp.mtRechtwink:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = (int)(RechtWink * 10000),
                                  Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, Comment = "" };
        case D.tMesswertTyp.mtLz:
          return new Messwert() { MesswertTyp = MT, NullpunktTyp = NullpunktTyp, ImageNull = NullpunktImage,
                                  iId = D.NextMesswertId(), iValueZ1 = LZ,
                                  Image1 = D.PrintPath + "Lz_100.bmp", iValueExt1 = int.MaxValue, Comment = "" };
        default:
          return null;
      }
    }

    /// <summary>
    /// Requests the correction factors from DM unless they are read already or a read is in
    /// progress, and shows the wait overlay; XCorrFactsReaded and XCorrFactsSended hide it again.
    /// </summary>
    public void GetXKorrFactFromDM()
    {
      if (!DM.XKorrReaded)
      {
        if (DM.AktAction.Action == DM.tAction.aGetAllXCorrFacts)
        {
        }
        else DM.ReadXKorr();
        CanvasBitteWarten.Visibility = Visibility.Visible;
      }
    }
    public void XCorrFactsReaded()
    {
      CanvasBitteWarten.Visibility = Visibility.Hidden;
    }
    public void XCorrFactsSended()
    {
      CanvasBitteWarten.Visibility = Visibility.Hidden;
    }
    public void SetzeNurWinkel()
    {
    }

    /// <summary>
    /// Removes only the shapes tracked in LstL and LstP, optionally recomputes the X scale, and
    /// redraws the axes.
    /// </summary>
    public void ClearGraph(bool DoScale)
    {
      for (int i = 0; i < LstL.Count; i++) CanvasGraph.Children.Remove(LstL[i]);
      for (int i = 0; i < LstP.Count; i++) CanvasGraph.Children.Remove(LstP[i]);
      LstL.Clear();
      LstP.Clear();
      if (DoScale) ScaleX();
      DrawAchsen(false);
    }

    /// <summary>
    /// With Xmin and Xmax back at int.MaxValue, the ScaleX call inside ClearGraph sees a span of 0
    /// and falls back to the zoom table entry; in the service and correction menus the correction
    /// list being filled is emptied too.
    /// </summary>
    public void ClearMessung()
    {
      n = 0;
      SZ = 0;
      SX = 0;
      SZ2 = 0;
      SX2 = 0;
      SZX = 0;
      Xmin = int.MaxValue;
      Xmax = int.MaxValue;
      XminReg = 42949.67295;
      XmaxReg = 42949.67295;
      Xmid = 0;

      LblZ.Content = "";
      LblXMax.Content = "";
      LblXMin.Content = "";
      LblRechtWink.Content = "";
      LblWinkel.Content = "";
      LblGeradheit.Content = "";
      

      ClearGraph(true);
      LstZX.Clear();
      if (D.CallMenü == D.tMenü.mMenüService ||
          D.CallMenü == D.tMenü.mMenüKorrekturen) DM.LstXKorrektur[FactCust].Clear();
    }

    /// <summary>
    /// In demo mode neither overlay is shown; otherwise the abort notice appears only together with
    /// the missing-gauge notice.
    /// </summary>
    private void ShowMessuhrState(bool DoShow, bool DoShowAbbruch )
    {
      if (DoShow && !D.Demo)
      {
        CanvasMessuhrFehlt.Visibility = Visibility.Visible;
        CanvasMessuhrFehlt.Height = TextBlockMessuhrFehlt.Height + 20;

        if (DoShowAbbruch)
        {
          CanvasAbbruch.Visibility = Visibility.Visible;
          CanvasAbbruch.Height = TextBlockAbbruch.Height + 20;
        }
        else
        {
          CanvasAbbruch.Visibility = Visibility.Hidden;
        }
      }
      else
      {
        CanvasMessuhrFehlt.Visibility = Visibility.Hidden;
        CanvasAbbruch.Visibility = Visibility.Hidden;
      }
    }

    public void EnabButtons()
    {
      // OK is usable while a keypad is open, or after a finished run when at least one result is
      // marked for saving or the page serves the 2D menu.
      App.AppWindow.ButtonOk.IsEnabled = D.NumTastActive
                                      || (MessungBeendet
                                          && ((D.SaveLZ
                                               || D.SaveRechtWink
                                               || D.SaveXMin
                                               || D.SaveXMax
                                               || D.SaveWinkel
                                               || D.SaveGeradheit) 
                                             || D.CallMenü == D.tMenü.m2D));
      if (MessungBeendet) // gemessen, Anzeige vorhanden falls Speichern aktiviert speichern
      {
        ButtonSavePDF.IsEnabled = true;
        ButtonSaveTXT.IsEnabled = true;
      }
      else
      {
        ButtonSavePDF.IsEnabled = false;
        ButtonSaveTXT.IsEnabled = false;
      }
    }

    public void MdiDeviceCountChanged(int DeviceCount)
    {
      MdiDeviceCount = DeviceCount;
      ShowConnected();
    }
    public void IntfDMHorzConnected(bool Connected)
    {
      DMHorzConnected = Connected;
      ShowConnected();
    }

    /// <summary>
    /// Without gauge device, horizontal system and demo mode, all run buttons are disabled, a
    /// running measurement is aborted and the idle rate is queued; otherwise the measuring rate is
    /// queued. EnabButtons runs last, so the PDF/TXT buttons end up following MessungBeendet.
    /// </summary>
    public void ShowConnected()
    {
      bool DoEnable = true;

      if (MdiDeviceCount == 0 && !DMHorzConnected && !D.Demo)
      {
        DoEnable = false;
        ShowMessuhrState(true, Action != tAction.aNone);
        if (Action != tAction.aNone) Abbruch();
        CanvasMessuhrFehlt.Visibility = Visibility.Visible;
        DM.AddNextParamAction(DM.tAction.aMeasure,
                              new byte[] { D.aMwRate[(int)D.MwRateLeerlauf].Rate }, 1);
      }
      else
      {
        ShowMessuhrState(false, false);
        SliderDemo.Visibility = Visibility.Hidden;
        DM.AddNextParamAction(DM.tAction.aMeasure,
                              new byte[] { D.aMwRate[(int)D.MwRateMessen].Rate }, 1);
      }
      ButtonNachOben.IsEnabled = DoEnable;
      ButtonNachUnten.IsEnabled = DoEnable;
      ButtonPause.IsEnabled = DoEnable;
      ButtonStop.IsEnabled = DoEnable;
      ButtonSavePDF.IsEnabled = DoEnable;
      ButtonSaveTXT.IsEnabled = DoEnable;
      ButtonNullen.IsEnabled = DoEnable;
      EnabButtons();
    }

    /// <summary>
    /// Stall detection for NewZVal: Moving is set by position jumps over 100, MoveCtrlTick is the
    /// tick of the last such jump.
    /// </summary>
    private bool Moving = false;
    private int MaschinenPos = 0;
    private int MoveCtrlTick = Environment.TickCount;

    public void StartTimerDemoXVal()
    {
      TimerDemoXVal.Start();
    }
    public void StopTimerTimerDemoXVal()
    {
      TimerDemoXVal.Stop();
    }

    private void TimerDemoXVal_Tick(object sender, EventArgs e)
    {
      // Sends the slider value times 10000, rounded, to the main window as an X reading; 0.25
      // becomes 2500.
      D.PostMessage(App.AppWindowHandle, 33779, (int)Math.Round(SliderDemo.Value * 10000), 0);
    }

    public void NewZVal(int maschinenPos) // kommt aus Abl, Range0..500000 [100000 = 10mm]
    {
      bool AufUeberprüft = false;

      // If the machine was moving but no jump over 100 has come for 5 s during an up or down run,
      // the run is aborted, finished with what was measured, and the abort text is shown.
      if (Moving)
      {
        if (Environment.TickCount > MoveCtrlTick + 5000)
        {
          if (Action == tAction.aUp || Action == tAction.aDown)
          {
            if (Math.Abs(MaschinenPos - maschinenPos) <  100)
            {
              Moving = false;
              Abbruch();
              MessungEnde();
              MessageBoxResult R = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, TextBlockAbbruch.Text.ToString(), "",
                                                                 WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk,
                                                                 MessageBoxResult.OK, MessageBoxOptions.None);
            }
          }
        }
      }
      if (Math.Abs(MaschinenPos - maschinenPos) > 100)
      {
        Moving = true;
        MoveCtrlTick = Environment.TickCount;
      }

      // The new position is stored only after the stall test, since the test compares against the
      // previous call's position.
      MaschinenPos = maschinenPos;
      if (ZNullDefined)
      {
        // Travel is shown only while driving, taken from Abl.AktPos for LZ and from the machine
        // position for the label.
        if (Action == tAction.aUp || Action == tAction.aDown)
        {
          LZ = Abl.AktPos - ZStartPos;
          LblLZ.Content = DM.RohToUnitString(MaschinenPos - MaschinenStartPos) + " ";
        }
        if (Aufwärts != (Action == tAction.aUp)) AufUeberprüft = true; 
        if (AufUeberprüft) 
        {  
          Aufwärts = Action == tAction.aUp;
        }
        // Once travel passes the target in the current direction the motor is stopped and LZ
        // forced to the target; the run itself ends in NewXVal, after that call's reading is
        // processed.
        if (   (Action == tAction.aUp   &&  Abl.AktPos > ZStartPos + LZSollRoh)
            || (Action == tAction.aDown && Abl.AktPos < ZStartPos - LZSollRoh))
        {
          DM.AddNextAction(DM.tAction.aStopMotor);
          LZ = LZSollRoh; // soll immer stimmen
          LblLZ.Content = DM.RohToUnitString(LZSollRoh) + " ";
          DoBeenden = true;
        }
      }
    }

    private int XNullVal = 0;
    private int MaschinenStartPos = 0;
    private int MaschinenPosAlt = 0;
    private int ZStartPos = 0;
    private int DemoDeltaX = 0;
    private bool XNullDefined = false;
    private bool ZNullDefined = false;
   

    public void NewXVal(int Val, int msg)
    {
      bool PunktSpeichern;
      bool AufUeberprüft = false;
      // In this mode each reading gets an offset that grows by one per call and is counted in the
      // label; NullenX resets the offset.
      if (D.Ew)
      {
        DemoDeltaX++;
        Val += DemoDeltaX;
        xCnt++;
        LblXCnt.Content = xCnt.ToString();
      }

      // The counter keeps decrementing on every call, so after the three discarded readings it
      // stays negative and passes everything.
      xVerwerfen--;
      if (xVerwerfen >= 0) return;

      // Readings with this message id are ignored while the horizontal system is connected, so
      // only one source feeds X at a time.
      switch(msg)
      {
        case 35769: if (DMHorzConnected) return; break;
        case 33779: break;
      }

      PunktSpeichern = true;
      XVal = Val;

      // Without braces this wait applies only to the Z-zero block: after Nullen clears
      // ZNullDefined, the first reading past the wait takes Abl.AktPos as Z start, the machine
      // position as baseline and the current X as X zero.
      if(Environment.TickCount > StartTick + D.RechtwinkWaitTicks)
      if (!ZNullDefined)
      {
        ZStartPos = Abl.AktPos;
        MaschinenStartPos = DM.AktMaschinenPos;
        MaschinenPosAlt = MaschinenStartPos;
        ZNullDefined = true;
        XNullVal = XVal;
      }

      if (!XNullDefined)
      {
        NullenX();
      }

      // Points are stored only after the wait and while driving, and only if the stall logic has
      // seen the machine move.
      if (Environment.TickCount > StartTick + D.RechtwinkWaitTicks)
      if (Action == tAction.aUp || Action == tAction.aDown)
      {
        // Im KorrMenü Messwerte nur mit versch. H aufnehmen +-20 Tura
        if (D.CallMenü == D.tMenü.mMenüService ||
            D.CallMenü == D.tMenü.mMenüKorrekturen)
        {
          // Correction menus keep one point per 20000 increments of machine position; the baseline
          // advances by exactly 20000, so from 100000 the next points fall at or after 120000,
          // 140000, and so on.
          if (Action == tAction.aUp)
          {
            if (MaschinenPos >= MaschinenPosAlt + 20000)
            {
              MaschinenPosAlt += 20000;
            }
            else
              PunktSpeichern = false;
          }
          if (Action == tAction.aDown)
          {
            if (MaschinenPos <= MaschinenPosAlt - 20000)
            {
              MaschinenPosAlt -= 20000;
            }
            else
              PunktSpeichern = false;
          }
        }
        if (PunktSpeichern && Moving)
        {
          SaveMesspunkt();
        }
      }

      // BalkenAnzeige muss immer kommen, sonst wird mal 2 mal pausiert oder gestartet
      BalkenAnzeige(XVal);

      if (XNullDefined)
      {
        if (Aufwärts != (Action == tAction.aUp)) AufUeberprüft = true; 
        if (AufUeberprüft) 
        {  
          Aufwärts = Action == tAction.aUp;
        }
      }

      // Ending here, after the point was stored and the bar updated, makes the final reading part
      // of the result.
      if (DoBeenden)
      {
        DoBeenden = false;
        MessungEnde();
      }
    }

    private int xCnt = 0;
    private DispatcherTimer TimerDemoXVal = new DispatcherTimer();

    /// <summary>
    /// Half the width of a zoom table entry in raw increments, in inch or millimetre depending on
    /// the unit setting.
    /// </summary>
    private double XRangeRoh(D.tZoomX ZoomX)
    {
      if (D.Einheit == D.tEinheit.eInch) return DM.InchToRoh(D.aZoomX[(int)ZoomX].Inch) / 2;
      else return DM.mmToRoh(D.aZoomX[(int)ZoomX].mm) / 2;
    }

    public void SaveMesspunkt()
    {
      // Stores the point relative to the Z start and the X zero; in correction menus the machine
      // position and the X deviation also become a correction row.
      int z = Abl.AktPos - ZStartPos;
      int x = XVal - XNullVal;
      D.tZoomX ZoomX;
      double Temp = 0;

      LstZX.Add(new ZX() { z = z, x = x });
      if (D.CallMenü == D.tMenü.mMenüService ||
          D.CallMenü == D.tMenü.mMenüKorrekturen)
      {
        DM.LstXKorrektur[FactCust].Add(new XKorrZeile() { iMaschinenPosRoh = MaschinenPos, iAbweichungRoh = x });
      }

      // The sums are kept in display units, so Calculate returns A, B and all results in display
      // units.
      double zUnit = DM.RohToUnit(z);
      double xUnit = DM.RohToUnit(x);

      n += 1;
      SZ += zUnit;
      SX += xUnit;
      SZ2 += zUnit * zUnit;
      SX2 += xUnit * xUnit;
      SZX += zUnit * xUnit;

      // int.MaxValue counts as "unset", so the first point sets both extremes; the labels show the
      // raw value divided by 10000 in the resolution format.
      if (Xmax == int.MaxValue || x > Xmax)
      {
        Xmax = x;
        LblXMax.Content = (Xmax / 10000.0).ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format) + " ";
      }
      if (Xmin == int.MaxValue || x < Xmin)
      {
        Xmin = x;
        LblXMin.Content = (Xmin / 10000.0).ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format) + " ";
      }

      // Autozoom
      if (D.RechtWinkZoomX == D.tZoomX.zAuto)
      {
        // ist größer auf Balken als im Diagramm
        if (Xmax > XValRange || Xmin < -XValRange) // Rohinkremente
        {
          Temp = Xmax;
          if (Math.Abs(Xmin) > Temp) Temp = Math.Abs(Xmin);
          ZoomX = D.tZoomX.z001;
          while (Temp > XRangeRoh(ZoomX) && ZoomX < D.tZoomX.z06) ZoomX++;
          XValRange = XRangeRoh(ZoomX);
          DrawWhole(true);
        }
      }

      // Draws only the segment ending at the new point, unless the autozoom above has just redrawn
      // everything.
      DrawLstLine(LstZX.Count - 1);
    }

    /// <summary>
    /// Maps z to a canvas row using ActionMess; the Action argument does not enter the result. Up,
    /// LZSoll 100000, z=50000: 750-350=400; down, z=-50000: 50+350=400. With ZInUnit the scale is
    /// converted so z may be in display units.
    /// </summary>
    public int ZToYPix(bool ZInUnit, tAction Action, double z)
    {
      double Scale;
      if (ZInUnit) Scale = DM.RohToUnit(LZSollRoh);
      else Scale = LZSollRoh;
      if (ActionMess == tAction.aDown) return ZPix0Oben - (int)(z * ZPixRange / Scale);
      else return ZPix0Unten - (int)(z * ZPixRange / Scale);
    }

    /// <summary>
    /// PDF counterpart of ZToYPix with the same direction rule, returning an unrounded coordinate.
    /// </summary>
    public double ZToYPdf(bool ZInUnit, tAction Action, double z)
    {
      double Scale;
      if (ZInUnit) Scale = DM.RohToUnit(LZSollRoh);
      else Scale = LZSollRoh;
      if (ActionMess == tAction.aDown) return ZPdfGra0Oben - z * ZPdfGraRange / Scale;
      else return ZPdfGra0Unten - z * ZPdfGraRange / Scale;
    }

    /// <summary>
    /// iX works on raw values, dX on display values; dX treats Xmid/10000 as the display value of
    /// the raw centre, and dXinv undoes dX.
    /// </summary>
    public double iX(double Xroh)
    {
      return Xroh - Xmid;
    }
    public double dX(double Xunit) // Xunit relevant für Messwert in Unit
    {
      return Xunit - Xmid / 10000.0;
    }

    public double dXinv(double X)
    {
      return X + Xmid / 10000.0;
    }

    /// <summary>
    /// Parses the converter's "#AARRGGBB" text in pairs as alpha, red, green, blue; this depends on
    /// the brush converting to that eight-digit form.
    /// </summary>
    private System.Drawing.Color MediaBrushToDrawingColor(Brush Color)
    {
      string S = new BrushConverter().ConvertToString(Color);
      System.Drawing.Color C = System.Drawing.Color.FromArgb(
                                       Convert.ToInt32(S.Substring(1, 2), 16),
                                       Convert.ToInt32(S.Substring(3, 2), 16),
                                       Convert.ToInt32(S.Substring(5, 2), 16),
                                       Convert.ToInt32(S.Substring(7, 2), 16));
      return C;
    }


    /// <summary>
    /// Maps raw X/Z end points to PDF or canvas coordinates. Canvas example: XPix0 230, XPixRange
    /// 225, XValRange 50000, Xmid 0, x=25000 gives 230+112=342. A segment lying wholly beyond one
    /// side is skipped when Clip is set (on the canvas it is first marked red); otherwise both X
    /// ends are clamped to the border while the Y ends stay.
    /// </summary>
    public void DrawRohLine(bool pdf,
                        double ix1, double iz1, double ix2, double iz2,
                        double strokeThickness, Brush stroke,
                        bool Clip)
    {
      double x1, y1, x2, y2;
      bool DoDraw = true;

      if (pdf)
      {
        x1 = XPdfGra0 + iX(ix1) * XPdfGraRange / XValRange;
        y1 = ZToYPdf(false, Action, iz1);
        x2 = XPdfGra0 + iX(ix2) * XPdfGraRange / XValRange;
        y2 = ZToYPdf(false, Action, iz2);
        // nicht zu zeichnen, vor oder hinter der Kurve
          if ((x1 > XPdfGra0 + XPdfGraRange && x2 > XPdfGra0 + XPdfGraRange)
              || (x1 < XPdfGra0 - XPdfGraRange && x2 < XPdfGra0 - XPdfGraRange))
          {
            if (Clip) DoDraw = false;
          }
          // an der Kurve abclipen, + eine mögliche Unlogik durch Rundung bzw. langsamen Verlauf berücksichtigen
          if (x1 > XPdfGra0 + XPdfGraRange) x1 = XPdfGra0 + XPdfGraRange;
          if (x2 > XPdfGra0 + XPdfGraRange) x2 = XPdfGra0 + XPdfGraRange;
          if (x1 < XPdfGra0 - XPdfGraRange) x1 = XPdfGra0 - XPdfGraRange;
          if (x2 < XPdfGra0 - XPdfGraRange) x2 = XPdfGra0 - XPdfGraRange;

          // PDF lines get half the canvas stroke width.
          if (DoDraw) Pdf.DrawLine(x1, y1, x2, y2, strokeThickness/2.0, 
                                   MediaBrushToDrawingColor(stroke), null); 
      }
      else
      {
        x1 = XPix0 + (int)(iX(ix1) * XPixRange / XValRange);
        y1 = ZToYPix(false, Action, iz1);
        x2 = XPix0 + (int)(iX(ix2) * XPixRange / XValRange);
        y2 = ZToYPix(false, Action, iz2);
        // nicht zu zeichnen, vor oder hinter der Kurve
          if ((x1 > XPix0 + XPixRange && x2 > XPix0 + XPixRange)
              || (x1 < XPix0 - XPixRange && x2 < XPix0 - XPixRange))
          {
            stroke = Brushes.Red;
            if (Clip) DoDraw = false;
          }
          // an der Kurve abclipen, + eine mögliche Unlogik durch Rundung bzw. langsamen Verlauf berücksichtigen
          if (x1 > XPix0 + XPixRange) x1 = XPix0 + XPixRange;
          if (x2 > XPix0 + XPixRange) x2 = XPix0 + XPixRange;
          if (x1 < XPix0 - XPixRange) x1 = XPix0 - XPixRange;
          if (x2 < XPix0 - XPixRange) x2 = XPix0 - XPixRange;

          if (DoDraw)
          {
            Line L = new Line();
            L.X1 = x1; L.Y1 = y1; L.X2 = x2; L.Y2 = y2;
            L.Stroke = stroke;
            L.StrokeThickness = strokeThickness;
            LstL.Add(L);
            CanvasGraph.Children.Add(L);
          }
        }
    }



    /// <summary>
    /// Target length signed with the direction: negative for down runs, matching the sign of z in
    /// LstZX.
    /// </summary>
    public int LZSollRohMitVz()
    {
      if (ActionMess == tAction.aDown) return -LZSollRoh; else return LZSollRoh;
    }

    public void DrawAchsen(bool PDF)
    {
      // Vertical axis along the whole travel, X axis across the full range at z=0, and two short
      // ticks at ±5000 raw.
      DrawRohLine(PDF, 0, 0, 0, LZSollRohMitVz(), 1.0, Brushes.DarkGray, true);
      DrawRohLine(PDF, -XValRange + Xmid, 0, XValRange + Xmid, 0, 1.0, Brushes.DarkGray, true);
      DrawRohLine(PDF, -5000, LZSollRoh / 150, -5000, -LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
      DrawRohLine(PDF, 5000, LZSollRoh / 150, 5000, -LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
      // Arrowheads at the X axis ends are drawn only when that end lies beyond zero as seen from
      // Xmid.
      if (Xmid > -XValRange)
      {
        DrawRohLine(PDF, -XValRange + Xmid, 0, -XValRange + Xmid + XValRange / 30,
                    LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
        DrawRohLine(PDF, -XValRange + Xmid, 0, -XValRange + Xmid + XValRange / 30,
                    -LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
      }
      if (Xmid < XValRange)
      {
        DrawRohLine(PDF, XValRange + Xmid, 0, XValRange + Xmid - XValRange / 30,
                    LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
        DrawRohLine(PDF, XValRange + Xmid, 0, XValRange + Xmid - XValRange / 30,
                    -LZSollRoh / 150, 1.0, Brushes.DarkGray, true);
      }

      int zSkala;
      // Arrow tip at the far end of the Z axis, pointing away from the start. The scale bar sits
      // just beyond the start for down runs and just beyond the target for up runs; with LZSoll
      // 100000 both zSkala values, 2000 and 102000, map to canvas row 36.
      if (ActionMess == tAction.aDown)
      {
        DrawRohLine(PDF, 0, LZSollRohMitVz(),
                    0 - XValRange / 50, LZSollRohMitVz() + LZSollRoh / 100,
                    1.0, Brushes.DarkGray, true);
        DrawRohLine(PDF, 0, LZSollRohMitVz(),
                    0 + XValRange / 50, LZSollRohMitVz() + LZSollRoh / 100,
                    1.0, Brushes.DarkGray, true);
        zSkala = LZSollRoh / 50;
      }
      else
      {
        DrawRohLine(PDF, 0, LZSollRohMitVz(),
                    0 - XValRange / 50, LZSollRohMitVz() - LZSollRohMitVz() / 100,
                    1.0, Brushes.DarkGray, true);
        DrawRohLine(PDF, 0, LZSollRohMitVz(),
                    0 + XValRange / 50, LZSollRohMitVz() - LZSollRohMitVz() / 100,
                    1.0, Brushes.DarkGray, true);
        zSkala = LZSollRoh + LZSollRoh / 50;
      }
      // Scale bar across the full X range with arrowheads and end ticks; LblScale carries the
      // width it stands for.
      DrawRohLine(PDF, -XValRange + Xmid, zSkala, XValRange + Xmid, zSkala,
                     1.0, Brushes.Black, true);
      DrawRohLine(PDF, -XValRange + Xmid, zSkala, -XValRange + Xmid + XValRange / 30,
                  zSkala + LZSollRoh / 150, 1.0, Brushes.Black, true);
      DrawRohLine(PDF, -XValRange + Xmid, zSkala, -XValRange + Xmid + XValRange / 30,
                  zSkala - LZSollRoh / 150, 1.0, Brushes.Black, true);
      DrawRohLine(PDF, XValRange + Xmid, zSkala, XValRange + Xmid - XValRange / 30,
                  zSkala + LZSollRoh / 150, 1.0, Brushes.Black, true);
      DrawRohLine(PDF, XValRange + Xmid, zSkala, XValRange + Xmid - XValRange / 30,
                  zSkala - LZSollRoh / 150, 1.0, Brushes.Black, true);
      DrawRohLine(PDF, XValRange + Xmid, zSkala + LZSollRoh / 150, XValRange + Xmid,
                  zSkala - LZSollRoh / 150, 1.0, Brushes.Black, true);
      DrawRohLine(PDF, -XValRange + Xmid, zSkala + LZSollRoh / 150, -XValRange + Xmid,
                  zSkala - LZSollRoh / 150, 1.0, Brushes.Black, true);
    }

    /// <summary>
    /// Draws the segment from point idx-1 to idx, so idx 0 draws nothing; a previous point with X
    /// at int.MaxValue is skipped. Segments wholly outside the range turn red, ends are clamped,
    /// and correction menus add a 3-pixel dot centred on the new point.
    /// </summary>
    public void DrawLstLine(int idx)
    {
      if (idx > 0 && LstZX.Count > 1)
      {
        if (LstZX[idx - 1].x != int.MaxValue)
        {
          Line L = new Line();
          L.X1 = XPix0 + (int)(iX(LstZX[idx - 1].x) * XPixRange / XValRange);
          L.X2 = XPix0 + (int)(iX(LstZX[idx].x) * XPixRange / XValRange);
          L.Y1 = ZToYPix(false, Action, LstZX[idx - 1].z);
          L.Y2 = ZToYPix(false, Action, LstZX[idx].z);
          L.Stroke = Brushes.LightSteelBlue;
          // nicht zu zeichnen, vor oder hinter der Kurve
          if ((L.X1 > XPix0 + XPixRange && L.X2 > XPix0 + XPixRange)
              || (L.X1 < XPix0 - XPixRange && L.X2 < XPix0 - XPixRange))
          {
            L.Stroke = Brushes.Red;
          }
          // an der Kurve abclipen, + eine mögliche Unlogik durch Rundung bzw. langsamen Verlauf berücksichtigen
          if (L.X1 > XPix0 + XPixRange) L.X1 = XPix0 + XPixRange;
          if (L.X2 > XPix0 + XPixRange) L.X2 = XPix0 + XPixRange;
          if (L.X1 < XPix0 - XPixRange) L.X1 = XPix0 - XPixRange;
          if (L.X2 < XPix0 - XPixRange) L.X2 = XPix0 - XPixRange;

          L.StrokeThickness = 2;
          LstL.Add(L);
          CanvasGraph.Children.Add(L);
          if (D.CallMenü == D.tMenü.mMenüService ||
              D.CallMenü == D.tMenü.mMenüKorrekturen)
          {
            Ellipse E = new Ellipse();
            E.Margin = new Thickness(L.X2 - 1, L.Y2 - 1, 0, 0);
            E.Width = 3;
            E.Height = 3;
            E.Stroke = L.Stroke;
            E.StrokeThickness = 2;
            E.Fill = L.Stroke;
            LstP.Add(E);
            CanvasGraph.Children.Add(E);
          }
        }
      }
    }

    /// <summary>
    /// PDF version of DrawLstLine; the 0.01 margin keeps segments lying exactly on the border from
    /// counting as outside.
    /// </summary>
    public void DrawLstLineToPdf(int idx)
    {
      System.Drawing.Color stroke = System.Drawing.Color.Black;

      if (idx > 0 && LstZX.Count > 1)
      {
        if (LstZX[idx - 1].x != int.MaxValue) // ungültig
        {
          double x1 = XPdfGra0 + iX(LstZX[idx - 1].x) * XPdfGraRange / XValRange;
          double x2 = XPdfGra0 + iX(LstZX[idx].x) * XPdfGraRange / XValRange;
          double y1 = ZToYPdf(false, Action, LstZX[idx - 1].z);
          double y2 = ZToYPdf(false, Action, LstZX[idx].z);
          stroke = System.Drawing.Color.LightSteelBlue;
          // nicht zu zeichnen, vor oder hinter der Kurve
          if ((x1 > XPdfGra0 + XPdfGraRange + 0.01 && x2 > XPdfGra0 + XPdfGraRange + 0.01)
              || (x1 < XPdfGra0 - XPdfGraRange - 0.01 && x2 < XPdfGra0 - XPdfGraRange - 0.01))
          {
            stroke = System.Drawing.Color.Red;
          }
          // an der Kurve abclipen, + eine mögliche Unlogik durch Rundung bzw. langsamen Verlauf berücksichtigen
          if (x1 > XPdfGra0 + XPdfGraRange) x1 = XPdfGra0 + XPdfGraRange;
          if (x2 > XPdfGra0 + XPdfGraRange) x2 = XPdfGra0 + XPdfGraRange;
          if (x1 < XPdfGra0 - XPdfGraRange) x1 = XPdfGra0 - XPdfGraRange;
          if (x2 < XPdfGra0 - XPdfGraRange) x2 = XPdfGra0 - XPdfGraRange;

          Pdf.DrawLine(x1, y1, x2, y2, 0.5, stroke, null);
        }
      }
    }

		/// <summary>
		/// MessungBeendet is set before DrawWhole so the redraw includes the regression lines.
		/// </summary>
		private void MessungEnde()
		{
			ButtonNullen.IsEnabled = true;
			Action = tAction.aNone;
			MessungBeendet = true;
			Moving = false;
			EnabButtons();
      D.ShowLastButtonInAktive();
			D.ShowButtonAktive(ButtonPause, false, false);
			// Fewer than 3 points, or less than 100 raw between first and last z, cannot give a
			// usable line, so only the repeat message appears and no results are computed.
			if (LstZX.Count < 3 || Math.Abs(LstZX[0].z - LstZX[LstZX.Count - 1].z) < 100)
			{
        MessageBoxResult R = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgMessungWiederholen.Content.ToString(), "",
                                                           WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                                           MessageBoxResult.OK, MessageBoxOptions.None);
      }
			else
			{
        Calculate();
				DrawWhole(true);
        WriteValLabels();
			}
		}

		/// <summary>
		/// Least-squares slope B = cov(z,x)/var(z) and intercept A from the running sums. Points
		/// (0,0), (10,1), (20,2): a = 50/3-10 = 6.667, b = 500/3-100 = 66.667, B = 0.1, A =
		/// 1-0.1·10 = 0.
		/// </summary>
		private void Calculate()
		{
      if (LstZX.Count == 0) return;
			double a = (SZX / n) - (SZ / n) * (SX / n);
			double b = (SZ2 / n) - (SZ / n) * (SZ / n);
			B = a / b;
			A = (SX / n) - B * (SZ / n);
      RegZ1 = DM.RohToUnit( LstZX[0].z);
      RegX1 = A + B * RegZ1; // im Rohwert
      RegZ2 = DM.RohToUnit( LstZX[LstZX.Count - 1].z);
      RegX2 = A + B * RegZ2;
			double xReg;
			double x, z;
      double zReg;

			double AbstLinks = 0;
			double AbstRechts = 0;
			double xLinks = 0;
			double zLinks = 0;
			double xRechts = 0;
			double zRechts = 0;
			AbstRechts = 0;
			AbstLinks = 0;
			// x2 and z2 are the horizontal and vertical offsets of a point from the line; x2·z2/m
			// (legs over hypotenuse) is its perpendicular distance. The farthest point right of
			// the line (x2>0) and the farthest on the other side are kept separately.
			for (int i = 0; i < LstZX.Count; i++)
			{
				z = DM.RohToUnit( LstZX[i].z);
				x = DM.RohToUnit( LstZX[i].x);
				xReg = A + B * z;
				zReg = (x - A) / B;
				double x2 = x - xReg;
				double z2 = z - zReg;
				double m = Math.Sqrt(x2 * x2 + z2 * z2);
				double Abst = x2 * z2 / m;
				Abst = Math.Abs(Abst);
				if(x2 > 0)
                {
					if (Abst > AbstRechts)
					{
						zRechts = z;
						xRechts = x;
						AbstRechts = Abst;
					}
				}
				else
				{
					if (Abst > AbstLinks)
					{
						zLinks = z;
						xLinks = x;
						AbstLinks = Abst;
					}
				}
			}

			// Parallels through the two extreme points get intercepts Amin and Amax, ending at the
			// first and last measured z like the regression line.
			Amin = xLinks - B * zLinks;
			Amax = xRechts - B * zRechts;
      MinZ1 = DM.RohToUnit(LstZX[0].z);
      MinX1 = Amin + B * MinZ1;
      MinZ2 = DM.RohToUnit(LstZX[LstZX.Count - 1].z);
      MinX2 = Amin + B * MinZ2;
      // Squareness is the regression line's X change from first to last point, rounded to 4
      // decimals.
      RechtWink = RegX1 - RegX2;
      RechtWink = Math.Round(RechtWink * 10000) / 10000;
      
      MaxZ1 = DM.RohToUnit(LstZX[0].z);
      MaxX1 = Amax + B * MaxZ1;
      MaxZ2 = DM.RohToUnit(LstZX[LstZX.Count - 1].z);
      MaxX2 = Amax + B * MaxZ2;
      // Angle from vertical: atan of the regression X difference over the target length, in
      // degrees to 7 decimals, negated for down runs; 0.01 over 100 gives 0.0057296°.
      Winkel = Math.Round(Math.Atan((RegX2 - RegX1) / DM.RohToUnit(LZSollRoh)) * 180 / Math.PI * 10000000) / 10000000;
      if (ActionMess == tAction.aDown) Winkel = -Winkel;
      // XminReg and XmaxReg are the outermost of the four boundary line end points.
      XminReg = MinX1;
      if (MinX2 < XminReg) XminReg = MinX2;
      if (MaxX1 < XminReg) XminReg = MaxX1;
      if (MaxX2 < XminReg) XminReg = MaxX2;
      XmaxReg = MinX1;
      if (MinX2 > XmaxReg) XmaxReg = MinX2;
      if (MaxX1 > XmaxReg) XmaxReg = MaxX1;
      if (MaxX2 > XmaxReg) XmaxReg = MaxX2;

      // The two perpendicular distances on opposite sides add up to the width of the band between
      // the parallel lines.
      Geradheit = AbstRechts + AbstLinks;

      // In the main menu the centre also covers the boundary lines, so they fit the graph; the
      // midpoint is integer and sets Xmid for the redraw that follows.
      int Xminres = Xmin,
          Xmaxres = Xmax;
      if (D.CallMenü == D.tMenü.mMain)
      if (XmaxReg != 42949.67295)
      {
        int i = DM.UnitToRoh(XminReg);
        int j = DM.UnitToRoh(XmaxReg);
        if (i < Xminres) Xminres = i;
        if (j > Xmaxres) Xmaxres = j;
      }
      Xmid = (Xmaxres + Xminres) / 2;
		}

    /// <summary>
    /// Regression line on the canvas in all but the correction menus; both boundary lines only in
    /// the main menu, red when straightness exceeds the tolerance, otherwise green. Display-unit X
    /// values are scaled by XValRange/10000.
    /// </summary>
    private void DrawRegLines()
    {
      //Regressionsgerden einzeichnen
      if (D.CallMenü != D.tMenü.mMenüService  &&
          D.CallMenü != D.tMenü.mMenüKorrekturen)
      {
        Line L = new Line();

        L.X1 = XPix0 + (int)(dX( RegX1) * XPixRange / (XValRange / 10000.0));
        L.X2 = XPix0 + (int)(dX( RegX2) * XPixRange / (XValRange / 10000.0));
        L.Y1 = ZToYPix(true, ActionMess, RegZ1);
        L.Y2 = ZToYPix(true, ActionMess, RegZ2);
        L.Stroke = Brushes.Black;
        L.StrokeThickness = 2;
        LstL.Add(L);
        CanvasGraph.Children.Add(L);
      }

      if (D.CallMenü == D.tMenü.mMain)
      {
        Line L = new Line();

        L.X1 = XPix0 + (int)(dX( MinX1) * XPixRange / (XValRange / 10000.0));
        L.X2 = XPix0 + (int)(dX( MinX2) * XPixRange / (XValRange / 10000.0));
        L.Y1 = ZToYPix(true, ActionMess, MinZ1);
        L.Y2 = ZToYPix(true, ActionMess, MinZ2);
        L.Stroke = Geradheit > DM.RohToUnit( GeradTolRoh) ? Brushes.Red : Brushes.Green;
        L.StrokeThickness = 2;
        LstL.Add(L);
        CanvasGraph.Children.Add(L);

        L = new Line();

        L.X1 = XPix0 + (int)(dX( MaxX1) * XPixRange / (XValRange / 10000.0));
        L.X2 = XPix0 + (int)(dX( MaxX2) * XPixRange / (XValRange / 10000.0));
        L.Y1 = ZToYPix(true, ActionMess, MaxZ1);
        L.Y2 = ZToYPix(true, ActionMess, MaxZ2);
        L.Stroke = Geradheit > DM.RohToUnit( GeradTolRoh) ? Brushes.Red : Brushes.Green;
        L.StrokeThickness = 2;
        LstL.Add(L);
        CanvasGraph.Children.Add(L);
      }
    }

    /// <summary>
    /// Inverts the PDF X mapping back to a display value, then solves the line with intercept A and
    /// slope B for z and returns the matching PDF row.
    /// </summary>
    private double CalcRegY(double X, double A)
    {
      // wichtig A ist Schnittpunkt der Geraden beim Nullpunkt(z) in Unit
      double x = (X - XPdfGra0) / XPdfGraRange * (XValRange / 10000);
      x = dXinv(x); // auf originalen Unit-Wert setzen
      double z = (x - A) / B;
      return ZToYPdf(true, Action, z);
    }
    /// <summary>
    /// Clamps an end point to the PDF graph border and moves its Y along the same line, so a
    /// clipped line keeps its slope, unlike the plain clamping in DrawRohLine.
    /// </summary>
    private void ControlPdfClippingRegX(ref double X, ref double Y, double A)
    {
      if (X > XPdfGra0 + XPdfGraRange)
      {
        X = XPdfGra0 + XPdfGraRange;
        Y = CalcRegY(X, A);
      }

      if (X < XPdfGra0 - XPdfGraRange)
      {
        X = XPdfGra0 - XPdfGraRange;
        Y = CalcRegY(X, A);
      }
    }

    /// <summary>
    /// The regression line is drawn in every menu here; in the main menu both boundary lines follow
    /// in green, without the tolerance colouring of the canvas.
    /// </summary>
    private void DrawRegLinesToPdf()
    {  
      //Regressionsgerden einzeichnen
      double x1 = XPdfGra0 + dX(RegX1) * XPdfGraRange / (XValRange / 10000.0);
      double x2 = XPdfGra0 + dX(RegX2) * XPdfGraRange / (XValRange / 10000.0);
      double y1 = ZToYPdf(true, Action, RegZ1);
      double y2 = ZToYPdf(true, Action, RegZ2);
      ControlPdfClippingRegX(ref x1, ref y1, A);
      ControlPdfClippingRegX(ref x2, ref y2, A);
      Pdf.DrawLine(x1, y1, x2, y2, 0.7, System.Drawing.Color.Black, null);


      if (D.CallMenü == D.tMenü.mMain)
      {   
        x1 = XPdfGra0 + dX(MinX1) * XPdfGraRange / (XValRange / 10000.0);
        x2 = XPdfGra0 + dX(MinX2) * XPdfGraRange / (XValRange / 10000.0);
        y1 = ZToYPdf(true, Action, MinZ1);
        y2 = ZToYPdf(true, Action, MinZ2);
        ControlPdfClippingRegX(ref x1, ref y1, Amin);
        ControlPdfClippingRegX(ref x2, ref y2, Amin);
        Pdf.DrawLine(x1, y1, x2, y2, 0.7, System.Drawing.Color.Green, null);

        x1 = XPdfGra0 + dX(MaxX1) * XPdfGraRange / (XValRange / 10000.0);
        x2 = XPdfGra0 + dX(MaxX2) * XPdfGraRange / (XValRange / 10000.0);
        y1 = ZToYPdf(true, Action, MaxZ1);
        y2 = ZToYPdf(true, Action, MaxZ2);
        ControlPdfClippingRegX(ref x1, ref y1, Amax);
        ControlPdfClippingRegX(ref x2, ref y2, Amax);
        Pdf.DrawLine(x1, y1, x2, y2, 0.7, System.Drawing.Color.Green, null);
      }
    }

    private void WriteValLabels()
    {
      LblRechtWink.Content = RechtWink.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format) + " ";
      LblWinkel.Content = D.sWinkel(D.tSendDest.Grid, Winkel);
      LblGeradheit.Content = Geradheit.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format) + " ";
      // Straightness is shown red above the tolerance and in near-white otherwise.
      LblGeradheit.Foreground = Geradheit > DM.RohToUnit(GeradTolRoh) ? Brushes.Red : new SolidColorBrush(Color.FromRgb(245, 245, 245));
    }

    /// <summary>
    /// Rebuilds the canvas from LstZX; the regression lines appear only once the run is finished.
    /// </summary>
    private void DrawWhole(bool DoScale)
    {
      ClearGraph(DoScale);
      for (int i = 0; i < LstZX.Count; i++) DrawLstLine(i);
      if (MessungBeendet) DrawRegLines();
    }

    private void DrawWholeToPdf()
    {
      DrawAchsen(true);
      for (int i = 0; i < LstZX.Count; i++) DrawLstLineToPdf(i);
      DrawRegLinesToPdf();
    }

    /// <summary>
    /// Bar length is the deviation from X zero relative to D.RechtWinkBalkenRohMax·Scaling. Example
    /// with a maximum of 1000 and Scaling 1: d=2500 gives width 775, halved twice to 193 with
    /// Scaling 4. Below a third of the bar (103 pixels) the scale is doubled back toward 1.
    /// </summary>
    private void BalkenAnzeige(int RohVal) // BalkenPos abwärts zählen
    {
      int Width;
      if (!XNullDefined) // erste Position
      {
        margin.Left = BalkenNullPix; 
        Width = 1;
      }
      else
      {
        double d = RohVal - XNullVal;
        double f = Math.Abs(d) / (D.RechtWinkBalkenRohMax * Scaling);
        Width = (int)(f * BalkenPixBereich);
        // A deviation too small to show still gives a 1-pixel bar, drawn on the plus side.
        if (Width < 1) 
        {
          Width = 1;
          d = 1;
        }
        if (Width > BalkenPixBereich)
        {
          while(Width > BalkenPixBereich)
          {
            if (Scaling >= 8) {break;}
            Width /= 2;
            Scaling *= 2;
          }
          if (Width > BalkenPixBereich) Width = BalkenPixBereich;
        }
        else
        {
          if (Scaling > 1)
          {
            while (Width < BalkenPixBereich / 3)
            {
              if (Scaling <= 1) {break;}
              Width *= 2;
              Scaling /= 2;
            }
          }
        }
        // Markers move to ImgNullPix ± 310/Scaling, so they show the span the bar currently
        // represents.
        if (Scaling != ScalingAlt)
        {
          marginMinus.Left = ImgNullPix - BalkenPixBereich / Scaling;
          marginPlus.Left = ImgNullPix + BalkenPixBereich / Scaling;
          ImgMinus.Margin = marginMinus;
          ImgPlus.Margin = marginPlus;
          ScalingAlt = Scaling;
        }

        // Positive deviations grow right from the zero column, negative ones extend left by their
        // width.
        if (d >= 0) 
        {
          margin.Left = BalkenNullPix; 
        }
        else 
        {
          margin.Left = BalkenNullPix - Width; 
        }
      }
    
      RectBalken.Width = Width;
      RectBalken.Margin = margin;
    }

    private void NullenX() // 1. Position nach Aufruf Hmove
    {
      // With the horizontal system the zero is set in the device by four queued command strings,
      // and the X zero becomes 0 passed through DM.XKorr for both lists; otherwise the current
      // reading becomes the zero.
      if (DMHorzConnected) // Nullen über DM machen
      {
        DM.AddNextMillimessCmd("CDT0");
        DM.AddNextMillimessCmd("RST");
        DM.AddNextMillimessCmd("RST");
        DM.AddNextMillimessCmd("CDT1");
        XNullVal = 0;
        DM.XKorr(0, ref XNullVal);
        DM.XKorr(1, ref XNullVal);
      }
      else  // Nullung pack DM in 2D
      {
        XNullVal = XVal;
      }
      DemoDeltaX = 0;
      XNullDefined = true;
    }

    /// <summary>
    /// Zeroes X at once and sets the Z start; because ZNullDefined is cleared, the first reading
    /// after the wait replaces ZStartPos with Abl.AktPos. In demo mode Z and X start at 0.
    /// </summary>
    public void Nullen(int ZRohVal)
    {
      if (D.Demo) 
      {
        ZRohVal = 0;
        XVal = 0;
      }

      NullenX();
      ZStartPos = ZRohVal;
      MaschinenStartPos = DM.AktMaschinenPos;
      MaschinenPosAlt = DM.AktMaschinenPos;
      ZNullDefined = false;
    }

    private void ResetWertAnzeigen()
    {
      ClearMessung();
    }

    private void EnableButtons(bool Enable)
    {
      CanvasLowerMenüleiste.IsEnabled = Enable;
    }

    private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      // Überschreibt PreventFocusLost, Focusebene wird nicht verlassen
    }

    private void TextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      D.NT.TB = (TextBox)sender;
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, D.bVkEinheit[(int)D.Einheit],
                                                D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
    }

    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
    }

    private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
    }

    /// <summary>
    /// Cycles through the probing speeds, wrapping to the first; ignored while a run or pause is
    /// active.
    /// </summary>
    private void ButtonAntastGeschw_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      if (Action != tAction.aNone) return;

      AntastGeschw++;
      if (AntastGeschw >= D.tAntastGeschw.EnumCount) AntastGeschw = D.tAntastGeschw.a0;
      ButtonAntastGeschw.Content = D.aAntastGeschw[(int)AntastGeschw].Label;
    }

    /// <summary>
    /// Sets zoom label and XValRange. In auto mode, if any points or boundary lines exist, the
    /// smallest zoom covering the larger extreme is chosen and the label shows the full width,
    /// 2·XValRange, in units; otherwise the zoom table entry applies.
    /// </summary>
    private void ScaleX()
    {
      D.tZoomX ZoomX;
      double Temp = 0;

      if (D.Einheit == D.tEinheit.eInch) ButtonZoom.Content = D.aZoomX[(int)D.RechtWinkZoomX].Label_Inch;
      else ButtonZoom.Content = D.aZoomX[(int)D.RechtWinkZoomX].Label_mm;
      if (D.RechtWinkZoomX == D.tZoomX.zAuto)
      {
        int Xminres = Xmin,
            Xmaxres = Xmax;
        if (D.CallMenü == D.tMenü.mMain)
        if (XmaxReg != 42949.67295)
        {
          int i = DM.UnitToRoh(XminReg);
          int j = DM.UnitToRoh(XmaxReg);
          if (i < Xminres) Xminres = i;
          if (j > Xmaxres) Xmaxres = j;
        }
        if (Xmaxres - Xminres > 0)
        {
          Temp = Xmax;
          if (Math.Abs(Xmin) > Temp) Temp = Math.Abs(Xmin);
          ZoomX = D.tZoomX.z001;
          while (Temp > XRangeRoh(ZoomX) && ZoomX < D.tZoomX.z06) ZoomX++;
          XValRange = XRangeRoh(ZoomX);
          LblScale.Content = DM.RohToUnit((int)XValRange * 2).ToString("0.########") + " " + D.aLabelEinheit[(int)D.Einheit];
        }
        else
        {
          if (D.Einheit == D.tEinheit.eInch) XValRange = DM.InchToRoh(D.aZoomX[(int)D.RechtWinkZoomX].Inch) / 2;
          else XValRange = DM.mmToRoh(D.aZoomX[(int)D.RechtWinkZoomX].mm) / 2;
          LblScale.Content = DM.RohToUnit((int)XValRange * 2).ToString("0.########") + " " + D.aLabelEinheit[(int)D.Einheit];
        }
      }
      else
      {
        if (D.Einheit == D.tEinheit.eInch) XValRange = DM.InchToRoh(D.aZoomX[(int)D.RechtWinkZoomX].Inch) / 2;
        else XValRange = DM.mmToRoh(D.aZoomX[(int)D.RechtWinkZoomX].mm) / 2;
        LblScale.Content = ButtonZoom.Content?.ToString() + " " + D.aLabelEinheit[(int)D.Einheit];
      }
    }

    /// <summary>
    /// Cycles the zoom setting, wrapping back to auto, and redraws at the new scale.
    /// </summary>
    private void ButtonZoom_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;

      D.RechtWinkZoomX++;
      if (D.RechtWinkZoomX >= D.tZoomX.EnumCount) D.RechtWinkZoomX = D.tZoomX.zAuto;
      ScaleX();
      DrawWhole(true);
    }

    /// <summary>
    /// Opens the keypad for the straightness tolerance; OK is enabled so the keypad entry can be
    /// confirmed through HandleOk, and the menu bar is locked until the keypad closes.
    /// </summary>
    private void ButtonGeradTol_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      if (D.NumTastActive) return;
      if (Action != tAction.aNone) return;

      TextBoxGeradTol.Text = ButtonGeradTol.Content.ToString();
      TextBoxGeradTol.Visibility = Visibility.Visible;
      D.ShowNumTast(260, 400, false, TextBoxGeradTol);
      D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(EnterDelegateGeradTol));
      D.NT.SetCancelDelegate(new NumTastatur.NumTastCancelDelegate(CancelDelegateGeradTol));
      App.AppWindow.ButtonOk.IsEnabled = true;
      EnableButtons(false);
      TextBoxGeradTol.Focus();
    }

    public bool CancelDelegateGeradTol()
    {
      TextBoxGeradTol.Visibility = Visibility.Hidden;
      return true;
    }

    /// <summary>
    /// Takes the typed value in display units as the new tolerance, stored raw.
    /// </summary>
    public bool EnterDelegateGeradTol()
    {
      GeradTolRoh = DM.UnitToRoh(D.StrToDouble(TextBoxGeradTol.Text));
      ButtonGeradTol.Content = DM.RohToUnitString(GeradTolRoh);
      TextBoxGeradTol.Visibility = Visibility.Hidden;
      return true;
    }

    /// <summary>
    /// Used when the target length box gets focus directly; focus is kept in the keypad layer while
    /// it is open.
    /// </summary>
    private void ShowNumTast(TextBox TB)
    {
      D.PreventFocusLost = true;
      D.ShowNumTast(760, 125, false, TB);
      D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(EnterDelegateLZSoll));
      D.NT.SetCancelDelegate(new NumTastatur.NumTastCancelDelegate(CancelDelegateLZSoll));
    }

    private void ButtonLZSoll_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      if (D.NumTastActive) return;
      if (Action != tAction.aNone) return;
      TextBoxLZSoll.Text = ButtonLZSoll.Content.ToString();
      TextBoxLZSoll.Visibility = Visibility.Visible;
      D.ShowNumTast(260, 400, false, TextBoxLZSoll);
      D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(EnterDelegateLZSoll));
      D.NT.SetCancelDelegate(new NumTastatur.NumTastCancelDelegate(CancelDelegateLZSoll));
      App.AppWindow.ButtonOk.IsEnabled = true;
      EnableButtons(false);
      TextBoxLZSoll.Focus();
    }

    public bool CancelDelegateLZSoll()
    {
      TextBoxLZSoll.Visibility = Visibility.Hidden;
      return true;
    }

    /// <summary>
    /// Values below 1, or equal to int.MaxValue, leave the previous next target unchanged; larger
    /// values are clamped to the article's length. The value takes effect at the next fresh start.
    /// </summary>
    public bool EnterDelegateLZSoll()
    {
      int LZSollRohMax = DM.mmToRoh(D.aArticleNo[(int)D.ArticleNo].mm);
      double d = D.StrToDouble(TextBoxLZSoll.Text);
      if (d >= 1 && d != int.MaxValue)
      {
        NextLZSollRoh = DM.UnitToRoh(d);
        if (NextLZSollRoh > LZSollRohMax) NextLZSollRoh = LZSollRohMax;
      }
      ButtonLZSoll.Content = DM.RohToUnitString(NextLZSollRoh);
      TextBoxLZSoll.Visibility = Visibility.Hidden;
      return true;
    }

    /// <summary>
    /// Simulates a run on the calling thread: Z moves 1 % of the target per step and X grows by 50
    /// to 149, both fed through the normal handlers; the loop returns only after MessungBeendet is
    /// set.
    /// </summary>
    public void DemoCurve()
    {
      int Zadd = LZSollRoh / 100;
      int Z1 = 0;
      int Y1 = 0;
      do
      {
        // Abläufe simulieren
        if (Action == tAction.aUp) Z1 += Zadd; else Z1 -= Zadd;
        Abl.AktPos = Z1;
        Y1+= 50 + Abl.rnd.Next(100);
        NewXVal(Y1, 33779);
        NewZVal(DM.AktMaschinenPos);
      } while (!MessungBeendet);
    }

    /// <summary>
    /// Starts a new upward run from idle or resumes an upward pause; a new start takes the next
    /// target length, clears values and zeroes. Moving is cleared so stall detection restarts, and
    /// the next three readings are discarded after either case.
    /// </summary>
    private void ButtonNachOben_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      if (Action != tAction.aNone && Action != tAction.aUpPause) return;

      bool NeuStart = Action != tAction.aUpPause;
      Moving = false;
      Action = tAction.aUp;
      ActionMess = Action;
      if (NeuStart)
      {
        // NeuStart
        StartTick = Environment.TickCount;
        LZSollRoh = NextLZSollRoh;
        MessungBeendet = false;
	      DoBeenden = false;
        ResetWertAnzeigen();
        D.ShowButtonAktive(ButtonNachOben, true, true);
        Nullen(Abl.AktPos);
        if (DMHorzConnected) XVal = 0;
        if (D.Demo) DemoCurve();
      }
      D.ShowButtonAktive(ButtonPause, false, false);
      ButtonNullen.IsEnabled = false;
      EnabButtons();
      DM.AddNextParamAction(DM.tAction.aDriveUp,
                            new byte[] { D.AntastGeschwindigkeit(AntastGeschw) }, 1);
      xVerwerfen = 3;
    }

    /// <summary>
    /// Mirror of ButtonNachOben_Click for downward runs.
    /// </summary>
    private void ButtonNachUnten_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      if (Action != tAction.aNone && Action != tAction.aDownPause) return;

      bool NeuStart = Action != tAction.aDownPause;
      Moving = false;
      Action = tAction.aDown;
      ActionMess = Action;
      if (NeuStart)
      {
        // NeuStart
        StartTick = Environment.TickCount;
        LZSollRoh = NextLZSollRoh;
        MessungBeendet = false;
	    DoBeenden = false;
        ResetWertAnzeigen();
        D.ShowButtonAktive(ButtonNachUnten, true, true);
        Nullen(Abl.AktPos);
        if (DMHorzConnected) XVal = 0;
        if (D.Demo) DemoCurve();
      }
		  D.ShowButtonAktive(ButtonPause, false, false);
      ButtonNullen.IsEnabled = false;
      EnabButtons();
      DM.AddNextParamAction(DM.tAction.aDriveDown,
                            new byte[] { D.AntastGeschwindigkeit(AntastGeschw) }, 1);
      xVerwerfen = 3;
    }

    /// <summary>
    /// Stops the drive and evaluates whatever was measured up to now.
    /// </summary>
    private void ButtonStop_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;

      Abbruch();
      MessungEnde();
    }

    /// <summary>
    /// Does nothing when idle; otherwise stops the motor and resets the buttons without evaluating.
    /// </summary>
    private void Abbruch()
    {
      if (Action == tAction.aNone) return;
      DM.AddNextAction(DM.tAction.aStopMotor);
      Action = tAction.aNone;
      D.ShowLastButtonInAktive();
      D.ShowButtonAktive(ButtonPause, false, false);
    }

    private void ButtonPause_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;

      if (Action == tAction.aNone) return;

      // Pausing stops the motor and keeps the direction in the pause state; resuming here queues
      // the drive again with the current speed, keeping zero, points and start positions.
      if (Action == tAction.aUp || Action == tAction.aDown)
      {
			  DM.AddNextAction(DM.tAction.aStopMotor);
				D.ShowButtonAktive(ButtonPause, true, false);
				if (Action == tAction.aUp) Action = tAction.aUpPause;
				if (Action == tAction.aDown) Action = tAction.aDownPause;
			} 
      else if (Action == tAction.aUpPause || Action == tAction.aDownPause)
      {
        D.ShowButtonAktive(ButtonPause, false, false);
				if (Action == tAction.aUpPause)
        {
          Action = tAction.aUp;
          DM.AddNextParamAction(DM.tAction.aDriveUp,
                                new byte[] { D.AntastGeschwindigkeit(AntastGeschw) }, 1);
        }
				if (Action == tAction.aDownPause)
        {
          Action = tAction.aDown;
          DM.AddNextParamAction(DM.tAction.aDriveDown,
                                new byte[] { D.AntastGeschwindigkeit(AntastGeschw) }, 1);
        }
			}
    }

    private void ButtonNullen_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;

      // Zeroes with the probe offset for the current direction added to the Z position.
      Nullen(Abl.AktPos + D.TasterOffsetPlusDurchmesser(Action == tAction.aUp, false));
    }

    private void SliderDemo_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (D.ShowHelp(sender, e)) return;
      D.PostMessage(App.AppWindowHandle, 33779, (int)Math.Round(SliderDemo.Value * 10000), 0);
    }

    private void ButtonSaveLZ_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      // Each toggle flips its global save flag; EnabButtons then decides again whether OK may
      // store anything.
      D.ToggleOkButton(ButtonSaveLZ, ref D.SaveLZ);
      EnabButtons();
    }

    private void ButtonSaveRechtWink_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      D.ToggleOkButton(ButtonSaveRechtWink, ref D.SaveRechtWink);
      EnabButtons();
    }

    private void ButtonSaveXMin_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      D.ToggleOkButton(ButtonSaveXMin, ref D.SaveXMin);
      EnabButtons();
    }

    private void ButtonSaveXMax_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      D.ToggleOkButton(ButtonSaveXMax, ref D.SaveXMax);
      EnabButtons();
    }

    private void ButtonSaveWinkel_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      // In the 2D menu the angle is always taken over, so its toggle cannot be changed there.
      if (D.CallMenü != D.tMenü.m2D)
      {
        D.ToggleOkButton(ButtonSaveWinkel, ref D.SaveWinkel);
        EnabButtons();
      }
    }

    private void ButtonSaveGeradheit_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;
      D.ToggleOkButton(ButtonSaveGeradheit, ref D.SaveGeradheit);
      EnabButtons();
    }

    /// <summary>
    /// Canvas-to-PDF mapping scaled by the canvas height onto 195 PDF units; Y is inverted, so
    /// YinPdf(0) is 205 and YinPdf(Height) is 10.
    /// </summary>
    public double XinPdf(double XinCanvas)
		{
			return 12 + XinCanvas / CanvasGraph.Height * 195;
		}

		public double YinPdf(double YinCanvas)
		{
			return 205 - YinCanvas / CanvasGraph.Height * 195;
		}

		public double WidthInPdf(double WidthInCanvas)
		{
			return WidthInCanvas / CanvasGraph.Height * 195;
		}

		public double HeightInPdf(double HeightInCanvas)
		{
			return HeightInCanvas / CanvasGraph.Height * 195;
		}

		public double PdfFontSize(double FontSize)
		{
			return FontSize / 1.3;
		}

		/// <summary>
		/// Copies a canvas text block into the PDF with bold or normal font, converted size and
		/// colour, placed 5 units lower.
		/// </summary>
		public void PdfText(TextBlock t)
		{
			double P_FontSize = Pdf.FontNormal;
			if(t.FontWeight == FontWeights.Bold) P_FontSize = Pdf.FontBold;
			System.Drawing.Color F = Pdf.WpfBrushToDrawingColor(t.Foreground);

			Pdf.DrawText(PdfXGraOffs + XinPdf(t.Margin.Left), YinPdf(t.Margin.Top) - 5,
                   PdfFontSize(t.FontSize), P_FontSize, F, PdfFileWriter.TextJustify.Left, t.Text);
		}

		/// <summary>
		/// Lines whose brush opacity is exactly 0.05 are left out; other lines keep colour and dash
		/// pattern at a third of the stroke width.
		/// </summary>
		public void PdfLine(System.Windows.Shapes.Line l)
		{
			if(l.Stroke.Opacity == 0.05)return;

			System.Drawing.Color Col = System.Drawing.Color.Black;
			if(!(l.Stroke == null))Col = Pdf.WpfBrushToDrawingColor(l.Stroke);
			Pdf.DrawLine(PdfXGraOffs + XinPdf(l.X1), YinPdf(l.Y1), PdfXGraOffs + XinPdf( l.X2), YinPdf( l.Y2),
                   l.StrokeThickness/3, Col, l.StrokeDashArray);
		}

		private void ButtonSavePdf_Click(object sender, RoutedEventArgs e)
		{ 
      string Arti = "", Arno = "", Sern = "";

      if (D.ShowHelp(sender, e)) return;

      MessageBoxResult R = MessageBoxResult.Yes;
      // At 500 or more files in the result folder the user must confirm before saving; answering
      // No cancels.
      if (D.FileCount(D.ProgResultPath) >= 500)
      {
        R = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                            App.AppWindow.LblMsgErgListeVoll.Content.ToString() + " " 
                          + App.AppWindow.LblMsgTrotzdemSpeichern.Content.ToString(),
                            "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
                            MessageBoxResult.No, MessageBoxOptions.None);
      }
      if (R == MessageBoxResult.No) return;




			/*------------------------------------------------------------------------*/
			string FilePath = D.MessDataPath + "\\" + D.FileNamePrj("RW", DateTime.Now) + ".pdf";
			
      // The graph is copied from the current canvas, so the PDF shows the axes, segments and lines
      // as drawn at this moment, with the scale label above it.
      Pdf = new Pdf();
			Pdf.LstContents.Clear();
			Pdf.LstContents.Add(Pdf.CreateDocument(false, FilePath));
			Pdf.Contents.SaveGraphicsState();

      Pdf.KopfSeite1(LblTxtRechtwinkligkeit.Content.ToString());

      Pdf.DrawText(PdfXGraOffs + XinPdf(CanvasGraph.Width / 2), 199, 10, Pdf.FontNormal,
                   System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center,
                   LblScale.Content.ToString());

			for (int i = 0; i < CanvasGraph.Children.Count; i++)
			{
				if(CanvasGraph.Children[i] is TextBlock)PdfText((CanvasGraph.Children[i] as TextBlock));
				if(CanvasGraph.Children[i] is System.Windows.Shapes.Line)PdfLine((CanvasGraph.Children[i] as System.Windows.Shapes.Line));
			}
			
			
      // Gauge identity comes from the horizontal system or, failing that, from the first device's
      // name with zero bytes removed; the identity block is written only when a name was found.
      if (DMHorzConnected)
      {
        Arti = DM.HorzName;
        Arno = DM.HorzArtNr.ToString("00000000");
        Sern = DM.HorzSerNr.ToString("00000000");
      }
      else
      {
        if (MdiDeviceCount > 0)
        {
          Arti = new ASCIIEncoding().GetString(D.MDI.aMdiDevice[0].DeviceName.Where(i => i != 0).ToArray());
        }
      }
			
			if (Arti != "")
			{
				Pdf.DrawText(12, 240.7, 10, Pdf.FontNormal, System.Drawing.Color.Black,
                     PdfFileWriter.TextJustify.Left, Translate.TranslateString("~Messuhr") + ":");

				Pdf.DrawText(106.5, 240.7, 10, Pdf.FontNormal, System.Drawing.Color.Black,
                     PdfFileWriter.TextJustify.Right, Arti);

				Pdf.DrawText(12, 236.7, 10, Pdf.FontNormal, System.Drawing.Color.Black, 
                     PdfFileWriter.TextJustify.Left, Translate.TranslateString("~Artikelnummer") + ":");

				Pdf.DrawText(106.5, 236.7, 10, Pdf.FontNormal,System.Drawing.Color.Black, 
                     PdfFileWriter.TextJustify.Right, Arno);

				Pdf.DrawText(12, 232.7, 10, Pdf.FontNormal, System.Drawing.Color.Black,
                     PdfFileWriter.TextJustify.Left, Translate.TranslateString("~Seriennummer") + ":");

				Pdf.DrawText(106.5, 232.7, 10, Pdf.FontNormal, System.Drawing.Color.Black, 
                     PdfFileWriter.TextJustify.Right, Sern);
			}

			// Settings block: target length, probing speed, straightness tolerance and number of
			// points, with values right-aligned at 203.
			Pdf.DrawText(110.5, 251, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblL.Content.ToString());
			Pdf.DrawText(114, 251, 7, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblSoll.Content.ToString());
			Pdf.DrawText(203, 251, 10, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, ButtonLZSoll.Content.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);
																	

			Pdf.DrawText(110.5, 246, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblV.Content.ToString());
			Pdf.DrawText(114, 246, 7, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblSoll.Content.ToString());
      Pdf.DrawText(203, 246, 10, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, ButtonAntastGeschw.Content.ToString());

			Pdf.DrawWaagr(110.5, 114.5, 242, 0.4, System.Drawing.Color.Black);
			Pdf.DrawText(115.5, 241, 7, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblSoll.Content.ToString());
      Pdf.DrawText(203, 241, 10, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, ButtonGeradTol.Content.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);

			Pdf.DrawText(110.5, 236, 10, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblTxtMesspunkte.Content.ToString());
			Pdf.DrawText(203, 236, 10, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LstZX.Count.ToString());

			// Result table left of the graph: row lines every 10 units, then length, squareness, X
			// min, X max, angle and straightness, the last red above the tolerance.
			double sizevar = XinPdf(0) + PdfXGraOffs - 3;
			Pdf.DrawSenkr(sizevar, 207, 10, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 197, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 187, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 177, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 167, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 157, 0.2, System.Drawing.Color.Black);
			Pdf.DrawWaagr(10, sizevar, 147, 0.2, System.Drawing.Color.Black);

			Pdf.DrawText(12, 200, 15, Pdf.FontNormal, System.Drawing.Color.Black, 
                   PdfFileWriter.TextJustify.Left, LblL.Content.ToString());
      Pdf.DrawText(sizevar - 2, 200, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblLZ.Content.ToString() + " "+D.aLabelEinheit[(int)D.Einheit]);

			Pdf.DrawSenkr(14.5, 194, 190, 0.4, System.Drawing.Color.Black);
			Pdf.DrawWaagr(12, 17, 190, 0.4, System.Drawing.Color.Black);
      Pdf.DrawText(sizevar - 2, 190, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblRechtWink.Content.ToString()+ " " + D.aLabelEinheit[(int)D.Einheit]);


			Pdf.DrawText(12, 180, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblX.Content.ToString());
      Pdf.DrawText(17, 180, 8, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblMin.Content.ToString());
      Pdf.DrawText(sizevar - 2, 180, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblXMin.Content.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);

			Pdf.DrawText(12, 170, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblX.Content.ToString());
			Pdf.DrawText(17, 170, 8, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblMax.Content.ToString());
      Pdf.DrawText(sizevar - 2, 170, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblXMax.Content.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);

			Pdf.DrawText(12, 160, 16, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, LblWinkelText.Content.ToString());
      Pdf.DrawText(sizevar - 2, 160, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblWinkel.Content.ToString());

			Pdf.DrawWaagr(12, 20, 152, 0.5, System.Drawing.Color.Black);
			Pdf.DrawText(sizevar - 2, 150, 12, Pdf.FontNormal, Geradheit > DM.RohToUnit( GeradTolRoh) ? System.Drawing.Color.Red : System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, LblGeradheit.Content.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);

			Pdf.Contents.RestoreGraphicsState();

			// Each content page gets frame and footer with its page number before the document is
			// saved, opened and old files pruned.
			for(int i = 0; i < Pdf.LstContents.Count; i++)
			{
				Pdf.Contents = Pdf.LstContents[i];
				Pdf.RandPlusFussZeile(LblTxtRechtwinkligkeit.Content.ToString(), i + 1);
			}

			Pdf.SaveDocument();

			D.ShowFile(FilePath);
      D.DeleteOldestFiles( D.MessDataPath);
    }

    private void ButtonSaveTxt_Click(object sender, RoutedEventArgs e)
    {
      if (D.ShowHelp(sender, e)) return;

      // Same file-count confirmation as the PDF export.
      MessageBoxResult R = MessageBoxResult.Yes;
      if (D.FileCount(D.ProgResultPath) >= 500)
      {
        R = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                            App.AppWindow.LblMsgErgListeVoll.Content.ToString() + " "
                          + App.AppWindow.LblMsgTrotzdemSpeichern.Content.ToString(),
                         "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Exclamation,
                         MessageBoxResult.No, MessageBoxOptions.None);
      }
      if (R == MessageBoxResult.No) return;

      string FilePath = D.MessDataPath + "\\" + D.FileNamePrj("RW", DateTime.Now) + ".txt";
      using (TextWriter writeFile = File.CreateText(FilePath))
      {
        writeFile.WriteLine(LblTxtRechtwinkligkeit.Content?.ToString() + " " + D.aLabelEinheit[(int)D.Einheit]);
        writeFile.WriteLine("\t");
        // All six results are written whatever the save toggles say, followed by a tab-separated
        // X/Z table in units that skips points with X at int.MaxValue.
        List<Messwert> LstMesswerte = new List<Messwert>();
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtGeradheit));
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtAlpha));
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtXMax));
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtXMin));
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtRechtwink));
        LstMesswerte.Add( CreateMesswert(D.tMesswertTyp.mtLz));
				for (int k = 0; k < LstMesswerte.Count; k++)
				{
          LstMesswerte[k].iId = int.MaxValue; /* invalid, sonst zeigt viewer inw zu speichern an */
          writeFile.WriteLine(LstMesswerte[k].sValueSaveString);
				}
        writeFile.WriteLine("\t");
        writeFile.WriteLine("     X     \t     Z");
        writeFile.WriteLine("\t");
 
        for (int i = 0; i < LstZX.Count; i++)
				{
          if (LstZX[i].x != int.MaxValue)
          {
					  writeFile.WriteLine(DM.RohToUnitString(LstZX[i].x) + "\t" + DM.RohToUnitString(LstZX[i].z));
					}
				}
				writeFile.Close();
			}

			D.ShowFile(FilePath);
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
      D.ShowHelp(sender, e);
    }

    private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
    {
      D.ShowHelp(sender, e);
    }

    private void TextBoxLZSoll_GotFocus(object sender, RoutedEventArgs e)
    {
      TextBox TB = sender as TextBox;
      ShowNumTast(TB);
    }

    private void TextBoxLZSoll_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, D.bVkEinheit[(int)D.Einheit],
                                              D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
    }

    private void TextBoxGeradTol_KeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, D.bVkEinheit[(int)D.Einheit],
                                              D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
    }
  }
}
