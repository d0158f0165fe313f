/*
 * Drives a step-by-step probe calibration: each step enables and blinks one button, its click
 * starts a measuring task through Abl.NextMessaufgabe, and results come back through NeuMesswert
 * into RefreshKalibStep. Repeatability steps take D.KalibWhMwCnt[D.KalibDAkkS] readings each and
 * re-arm the task after a delay. The bore and shaft deviation steps first take a nominal diameter
 * from a numeric keypad, then measure once. Results collect in D.LstKalibWh, newest first, shown
 * in the DataGrid and exported to a text file on Ok. Init must run before a run, and CloseOk or
 * CloseCancel restore the resolution and user correction it replaced.
 */
using System;
using System.IO;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WPFMessageBox;




namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für PageKalibWh.xaml
    /// </summary>
    public partial class PageKalibWh : Page
    {

        /// <summary>
        /// Sets the page's starting look: the input and measuring canvases and the probe-setup hint
        /// start hidden and are moved to fixed top margins, users cannot add rows, and the main
        /// window's Ok stays disabled until CtrlOkEnabled or TextBox_KeyUp enables it.
        /// </summary>
        public PageKalibWh()
        {
            InitializeComponent();

            // With virtualization, containers are built only for visible rows and columns, so the
            // frequent full refreshes of the result list stay cheap.
            DataGrid.EnableColumnVirtualization = true;
            DataGrid.EnableRowVirtualization = true;
            // Shows the standard already held in D.KalibDAkkS, so an earlier choice is visible as
            // soon as the page opens.
            SetNorm();

            CanvasTexte.Visibility = Visibility.Hidden;
            CanvasEingabe.Visibility = Visibility.Hidden;
            Thickness MmMargin = CanvasEingabe.Margin;
            MmMargin.Top = 160; CanvasEingabe.Margin = MmMargin;

            CanvasMessen.Visibility = Visibility.Hidden;
            MmMargin = CanvasMessen.Margin;
            MmMargin.Top = 160; CanvasMessen.Margin = MmMargin;

            DataGrid.CanUserAddRows = false;

            App.AppWindow.ButtonOk.IsEnabled = false;

            // Captures the label's foreground as defined in the markup, before any code here
            // changes it.
            LblStdColor = LblTextOben.Foreground;

            MmMargin = BorderTasterEinmessen.Margin;
            MmMargin.Top = 82; BorderTasterEinmessen.Margin = MmMargin;

            App.AppWindow.ButtonTasterkalibrierung.IsEnabled = true;
            BorderTasterEinmessen.Visibility = Visibility.Hidden;
        }



        //  Page Grundfunktionen
        //
        // ----------------------



        public Brush LblStdColor;

        /// <summary>
        /// Translates all child controls and each step instruction in place. aKalibTypPars is
        /// indexed by every tKalibTyp value, so the array needs one entry per enum value, in enum
        /// order, or the index goes out of range.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);

            foreach (tKalibTyp typ in Enum.GetValues(typeof(tKalibTyp)))
                Translate.TranslateString(ref aKalibTypPars[(int)typ].sAnweisung); // i3.2.3
        }

        public TextBox LastChangedTextBox;

        /// <summary>
        /// The menu that was active when the page was built; HandleCancel and HandleOk write it
        /// back to D.CallMenü when the page is left.
        /// </summary>
        D.tMenü CallMenü = D.CallMenü;

        // public vars
        public bool Durchführen = false;
        /// <summary>
        /// While true, TimerSek_Tick alternates the probe-setup hint with the instruction panel;
        /// MessStart clears it as soon as a step starts.
        /// </summary>
        public bool TasterKalibMsgShow = true;
        /// <summary>
        /// True from the start of a measuring step until RefreshKalibStep takes its last reading or
        /// HandleCancel aborts; step clicks are ignored meanwhile, and a delayed re-arm is dropped
        /// once it is false.
        /// </summary>
        public bool Measuring = false;
        /// <summary>
        /// Set by EnterDelegate once a nominal diameter is entered, so the next bore or shaft click
        /// measures instead of asking again; ActivateKalibStep clears it when entering those steps.
        /// </summary>
        public bool SollEdited = false;
        public int NullVal = 0;

        /// <summary>
        /// Field initializers run before the constructor, so these hold the global resolution and
        /// user correction from before Init overrides them; CloseOk and CloseCancel put them back.
        /// </summary>
        public D.tAuflösung AuflösungMem = D.Auflösung;
        public D.tAnwenderKorrektur AnwenderKorrekturMem = D.AnwenderKorrektur;

        public bool AbwZuGross = false;

        // local vars
        public tKalibTyp KalibTypStep = tKalibTyp.ksAntastVonOben;
        /// <summary>
        /// Number of readings already stored for the current step: 0 makes RefreshKalibStep insert
        /// a new list entry, higher values update entry 0.
        /// </summary>
        public int MessIdx = 0;
        public bool IsNewListEntry = false;

        /// <summary>
        /// Per-step settings: the measuring task to re-arm between readings, the instruction key
        /// shown in LblAnweisung, and the image file name appended to D.PrintPath for the result
        /// entry.
        /// </summary>
        public struct sKalibTypPars
        {
            public Abl.tMessaufgabe Messaufgabe;
            public string sAnweisung;
            public string sImage;
        }
        /// <summary>
        /// Indexed by (int)KalibTypStep, so the entries must follow the order of tKalibTyp; the
        /// final empty entry carries no measuring task.
        /// </summary>
        public sKalibTypPars[] aKalibTypPars = new sKalibTypPars[]
        {
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maAntastenUnten, 
                sAnweisung = "S~Wiederholbarkeit Ebene", // Step 1 a/b - DAkkS
                sImage     = "Antastung_von_oben_100.bmp" }, 

            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maAntastenOben, 
                sAnweisung = "S~Wiederholbarkeit Ebene", // Step 2 a/b - DAkkS
                sImage     = "Antastung_von_unten_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maBohrungUnten, 
                sAnweisung = "S~Wiederholbarkeit Bohrung", // Step 3 a/b - DAkkS
                sImage     = "Bohrung_unten_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maBohrungOben, 
                sAnweisung = "S~Wiederholbarkeit Bohrung", // Step 4 a/b - DAkkS
                sImage     = "Bohrung_oben_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maWelleVonOben, 
                sAnweisung = "S~Wiederholbarkeit Welle", // Step 5 a/b - DAkkS
                sImage     = "Welle_von_oben_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maWelleVonUnten, 
                sAnweisung = "S~Wiederholbarkeit Welle", // Step 6 a/b - DAkkS
                sImage     = "Welle_von_unten_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maBohrungDurchm, 
                sAnweisung = "S~Abweichung Bohrung", // Step 7
                sImage     = "Bohrung_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maWelle, 
                sAnweisung = "S~Abweichung Welle", // Step 8
                sImage     = "Welle_100.bmp" }, 
            new sKalibTypPars { Messaufgabe = Abl.tMessaufgabe.maNone, 
                sAnweisung = "", 
                sImage     = "" }
        };



        /// <summary>
        /// Highlights ButtonDAkkS for D.KalibDAkkS 1 and ButtonWN for 0, the flag that also decides
        /// how many steps a run has and what the export header says.
        /// </summary>
        public void SetNorm()
        {
            D.ShowButtonAktive(ButtonDAkkS, D.KalibDAkkS == 1, false);
            D.ShowButtonAktive(ButtonWN, D.KalibDAkkS == 0, false);
        }

        /// <summary>
        /// Returns both symbol panels to the probing image pair, hides the text and value labels,
        /// and unlocks both standard buttons for a new run.
        /// </summary>
        public void ResetAblauf()
        {
            ImgButtonSymbolOben.Visibility = Visibility.Visible;
            ImgButtonSymbolUnten.Visibility = Visibility.Visible;
            LblTextOben.Visibility = Visibility.Hidden;
            LblTextUnten.Visibility = Visibility.Hidden;

            ButtonWN.IsEnabled = true;
            ButtonDAkkS.IsEnabled = true;

            ImgButtonSymbolOben.Source = ImgAntastenUnten.Source;
            ImgButtonSymbolOben.Visibility = Visibility.Visible;
            LblValOben.Visibility = Visibility.Hidden;

            ImgButtonSymbolUnten.Source = ImgAntastenOben.Source;
            ImgButtonSymbolUnten.Visibility = Visibility.Visible;
            LblValUnten.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Prepares KalibTypStep: resets the reading count, shows the step's instruction, and
        /// enables only that step's button, which starts blinking. Only the first step re-enables
        /// the standard buttons; later steps leave them as MessStart set them, so the standard
        /// cannot change mid-run.
        /// </summary>
        public void ActivateKalibStep()
        {
            MessIdx = 0; //Antasten
            LblAnweisung.Content = aKalibTypPars[(int)KalibTypStep].sAnweisung;
            App.AppWindow.ButtonTasterkalibrierung.IsEnabled = true;

            switch (KalibTypStep)
            {
                case tKalibTyp.ksAntastVonOben:
                    ButtonWN.IsEnabled = true;
                    ButtonDAkkS.IsEnabled = true;
                    ButtonAntastungUnten.IsEnabled = true;
                    D.SetBlinkButton(ButtonAntastungUnten);

                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;


                    break;

                case tKalibTyp.ksAntastVonUnten:
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = true;
                    D.SetBlinkButton(ButtonAntastungOben);

                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksBohrungUnten:
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;

                    ButtonBohrungUnten.IsEnabled = true;
                    D.SetBlinkButton(ButtonBohrungUnten);

                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksBohrungOben:
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;

                    ButtonBohrungOben.IsEnabled = true;
                    D.SetBlinkButton(ButtonBohrungOben);

                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksWelleVonOben:
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;

                    ButtonWelleVonOben.IsEnabled = true;
                    D.SetBlinkButton(ButtonWelleVonOben);

                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksWelleVonUnten:
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;

                    ButtonWelleVonUnten.IsEnabled = true;
                    D.SetBlinkButton(ButtonWelleVonUnten);

                    ButtonBohrung.IsEnabled = false;
                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksBohrung:
                    SollEdited = false;
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;

                    ButtonBohrung.IsEnabled = true;
                    D.SetBlinkButton(ButtonBohrung);

                    ButtonWelle.IsEnabled = false;

                    break;

                case tKalibTyp.ksWelle:
                    SollEdited = false;
                    ButtonAntastungUnten.IsEnabled = false;
                    ButtonAntastungOben.IsEnabled = false;
                    ButtonBohrungUnten.IsEnabled = false;
                    ButtonBohrungOben.IsEnabled = false;
                    ButtonWelleVonOben.IsEnabled = false;
                    ButtonWelleVonUnten.IsEnabled = false;
                    ButtonBohrung.IsEnabled = false;

                    ButtonWelle.IsEnabled = true;
                    D.SetBlinkButton(ButtonWelle);

                    break;

                // Values outside the eight steps enable no step button.
                default:

                    break;
            }
        }



        /// <summary>
        /// Starts the current step after its button is clicked. On the first step with results
        /// present it asks whether to discard them, and declining aborts the start. Repeatability
        /// steps then begin measuring at once; bore and shaft steps measure only once a nominal
        /// diameter is entered, otherwise they open the keypad input.
        /// </summary>
        private void MessStart()
        {
            // Only the first step can clear old results, so every later step adds to the current
            // run's list.
            if (KalibTypStep == tKalibTyp.ksAntastVonOben)
                if (D.LstKalibWh.Count > 0) // Msglist löschen
                {
                    MessageBoxResult dlgres = MessageBoxResult.Yes;

                    dlgres =WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgNeustart.Content.ToString(), LblMsgDelKalib.Content.ToString(),
                        WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
                    // No is the default answer; choosing it returns with nothing started and
                    // Measuring still false, so the probing click handlers set no task.
                    if (dlgres == MessageBoxResult.Yes)
                    {
                        D.LstKalibWh.Clear();
                        DataGridRefresh();
                    }
                    else return;
                }

            switch (KalibTypStep)
            {
                case tKalibTyp.ksAntastVonOben:
                    ResetAblauf();
                    break;

                case tKalibTyp.ksAntastVonUnten:
                    break;

                // The bore pair reuses the upper and lower symbol panels; RefreshKalibStep later
                // shows the first step of each pair in the upper panel and the second in the
                // lower.
                case tKalibTyp.ksBohrungUnten:
                    ImgButtonSymbolOben.Source = ImgBohrungUnten.Source;
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    LblValOben.Visibility = Visibility.Hidden;

                    ImgButtonSymbolUnten.Source = ImgBohrungOben.Source;
                    ImgButtonSymbolUnten.Visibility = Visibility.Visible;
                    LblValUnten.Visibility = Visibility.Hidden;

                    break;

                case tKalibTyp.ksBohrungOben:
                    break;

                case tKalibTyp.ksWelleVonOben:
                    ImgButtonSymbolOben.Source = ImgWelleVonOben.Source;
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    LblValOben.Visibility = Visibility.Hidden;

                    ImgButtonSymbolUnten.Source = ImgWelleVonUnten.Source;
                    ImgButtonSymbolUnten.Visibility = Visibility.Visible;
                    LblValUnten.Visibility = Visibility.Hidden;

                    break;

                case tKalibTyp.ksWelleVonUnten:
                    ButtonAntastungUnten.IsEnabled = false;
                    break;


                case tKalibTyp.ksBohrung:
                    // Second click after the diameter was entered: the task is set here, because
                    // the bore and shaft click handlers set none themselves.
                    if (SollEdited) // Starte Messung wenn der Sollwert schon eingegeben wurde
                    {
                        D.ResetBlinkButton();
                        Abl.NextMessaufgabe = Abl.tMessaufgabe.maBohrungDurchm;
                        Measuring = true;
                    }
                    else // Durchmesser eingeben
                    {
                        ImgButtonSymbolOben.Visibility = Visibility.Hidden;
                        ImgButtonSymbolUnten.Visibility = Visibility.Hidden;
                        LblTextOben.Visibility = Visibility.Visible;
                        LblTextUnten.Visibility = Visibility.Visible;
                        LblValOben.Visibility = Visibility.Hidden;
                        LblValUnten.Visibility = Visibility.Hidden;

                        SollEdited = false;

                        CanvasEingabe.Visibility = Visibility.Visible;
                        // Prefills the last stored nominal bore diameter, converted from raw units
                        // to the display unit.
                        TextBox.Text = DM.RohToUnitString(D.KalibDurchmBohrung);

                        // Keeps keyboard focus inside the text box through the
                        // PreviewLostKeyboardFocus handlers while the keypad is open; the keypad's
                        // Enter calls EnterDelegate.
                        D.PreventFocusLost = true;
                        D.ShowNumTast(150, 450, false, TextBox);
                        D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(EnterDelegate));
                    }
                    break;


                case tKalibTyp.ksWelle:
                    if (SollEdited) // Starte Messung wenn der Sollwert schon eingegeben wurde
                    {
                        D.ResetBlinkButton();
                        Abl.NextMessaufgabe = Abl.tMessaufgabe.maWelle;
                        Measuring = true;
                    }
                    else // Durchmesser eingeben
                    {
                        // Unlike the bore step, the symbol images stay visible while the shaft
                        // diameter is entered.
                        LblValOben.Visibility = Visibility.Hidden;
                        LblValUnten.Visibility = Visibility.Hidden;

                        SollEdited = false;

                        CanvasEingabe.Visibility = Visibility.Visible;
                        TextBox.Text = DM.RohToUnitString(D.KalibDurchmWelle);

                        D.PreventFocusLost = true;
                        D.ShowNumTast(150, 450, false, TextBox);
                        D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(EnterDelegate));
                    }
                    break;


                default:

                    break;
            }

            // Bore and shaft steps skip these two lines, so for them Measuring comes only from the
            // SollEdited branch above.
            if (KalibTypStep < tKalibTyp.ksBohrung) Measuring = true;
            if (KalibTypStep < tKalibTyp.ksBohrung) CanvasMessen.Visibility = Visibility.Visible;
            // Stops the hint blinking in TimerSek_Tick.
            TasterKalibMsgShow = false;
            D.ResetBlinkButton();

            // Disables whichever standard button is not highlighted, freezing the standard until
            // ActivateKalibStep returns to the first step.
            if (D.IsButtonActive(ButtonDAkkS)) ButtonWN.IsEnabled = false; else ButtonDAkkS.IsEnabled = false;

            App.AppWindow.ButtonTasterkalibrierung.IsEnabled = false;
        }

        /// <summary>
        /// Waits on a thread-pool thread so the UI keeps responding; after 2 s the task is re-armed
        /// only if Measuring is still true, so a cancel within that window stops the sequence. The
        /// assignment to Abl.NextMessaufgabe then runs off the UI thread.
        /// </summary>
        private async void WaitAndSetNextMessaufgabe(Abl.tMessaufgabe Ma)
        {
            await Task.Run(() =>
            {
                Task.Delay(2000).Wait();  //  Abwarten der EinschwingZeit
                if (Measuring) Abl.NextMessaufgabe = Ma;
            });
        }

        /// <summary>
        /// One above the highest iId in the list, 1 for an empty list; e.g. ids 3, 7 and 5 give 8,
        /// so ids stay unique even after entries are removed.
        /// </summary>
        public int NextMesswertId()
        {
            int Max = 0;
            for (var i = 0; i < D.LstKalibWh.Count; i++)
            {
                if (D.LstKalibWh[i].iId > Max) Max = D.LstKalibWh[i].iId;
            }
            return Max + 1;
        }

        /// <summary>
        /// Stores one reading for the current step and decides what comes next; it does nothing
        /// unless a measurement is running. Repeatability steps keep each raw reading in entry 0,
        /// which the first reading creates. Bore and shaft steps store the span between two probe
        /// positions in their existing entry. After the last reading it shows the result, advances
        /// KalibTypStep and, when the run is complete, reports the end and starts over at the first
        /// step.
        /// </summary>
        public void RefreshKalibStep(int RohVal)
        {
            if (!Measuring) return;

            bool KalibFinished = false; // Normal oder stepA bis 3.2.3

            if (KalibTypStep < tKalibTyp.ksBohrung)
            {
                if (MessIdx == 0)
                {
                    // The new entry goes to index 0, so D.LstKalibWh is newest first and entry 0
                    // is the current step's.
                    D.LstKalibWh.Insert(0, new KalWert
                    {
                        KalibTyp = KalibTypStep,
                        NullpunktTyp = D.NullpunktTyp(),
                        ImageNull = D.ImageNull(),
                        iId = NextMesswertId(),
                        KalibValIdx = 0,
                        KalibEinzelMessValsRoh = RohVal,
                        Image1 = D.PrintPath + aKalibTypPars[(int)KalibTypStep].sImage
                    });
                }
                else
                {
                    // Later readings go into the same entry together with their index.
                    D.LstKalibWh[0].KalibValIdx = MessIdx;
                    D.LstKalibWh[0].KalibEinzelMessValsRoh = RohVal;
                }
            }
            else
            {
                // Entry 0 is the one EnterDelegate made with the nominal diameter; iValue2 gets
                // the measured span, e.g. positions 1200 and 51200 give 50000 raw units.
                D.LstKalibWh[0].iValue2 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0]);
            }
            DataGridRefresh();

            MessIdx++;

            // With a count of 5, readings 0 to 4 are taken: after the fifth, MessIdx is 5 and the
            // step ends. Bore and shaft steps always end after one reading because the first
            // condition fails.
            if ((KalibTypStep < tKalibTyp.ksBohrung) && (MessIdx < D.KalibWhMwCnt[D.KalibDAkkS]))
            {
                WaitAndSetNextMessaufgabe(aKalibTypPars[(int)KalibTypStep].Messaufgabe);
            }
            else
            {
                CanvasMessen.Visibility = Visibility.Hidden;
                Measuring = false;

                // The first step of each pair shows its result in the upper label and the second
                // in the lower; bore and shaft results go to the lower label because EnterDelegate
                // put the nominal value in the upper one.
                switch (KalibTypStep)
                {
                    case tKalibTyp.ksAntastVonOben:
                    case tKalibTyp.ksBohrungUnten:
                    case tKalibTyp.ksWelleVonOben:
                        LblValOben.Visibility = Visibility.Visible;
                        LblValOben.Content = D.LstKalibWh[0].sValue2Erg;
                        break;

                    case tKalibTyp.ksAntastVonUnten:
                    case tKalibTyp.ksBohrungOben:
                    case tKalibTyp.ksWelleVonUnten:
                        LblValUnten.Visibility = Visibility.Visible;
                        LblValUnten.Content = D.LstKalibWh[0].sValue2Erg;
                       break;

                    case tKalibTyp.ksBohrung:
                    case tKalibTyp.ksWelle:
                        LblValUnten.Visibility = Visibility.Visible;
                        LblValUnten.Content = D.LstKalibWh[0].sValue2Erg;
                       break;
                }


                #region KalibTypStep++.
                // DAkkS (KalibDAkkS 1) runs through every step up to EnumCount; the factory
                // standard stops after ksBohrungOben, so its runs never reach the shaft or
                // diameter steps.
                KalibTypStep++;
                if (D.KalibDAkkS == 1)
                {
                    if (KalibTypStep == tKalibTyp.EnumCount)
                    {
                        KalibFinished = true;
                    }
                }
                else
                {
                    if (KalibTypStep > tKalibTyp.ksBohrungOben)
                    {
                        KalibFinished = true;
                    }
                }
                if (KalibFinished)
                {
                    MessageBoxResult dlgres = MessageBoxResult.OK;
                    // The message box is modal; the step is reset only after it closes.
                    dlgres = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgEnde.Content.ToString(), "",
                        WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK, MessageBoxOptions.None);
                    // Wrapping to the first step keeps the list; the next start there asks whether
                    // to clear it.
                    KalibTypStep = tKalibTyp.ksAntastVonOben;
                }
                ActivateKalibStep();
                #endregion
            }
        }

        public void NewZVal()
        {
            // Shows the current position Abl.AktPos, converted by DM.RohPosToUnitString with the
            // travel direction and zero-point type.
            LblInVal.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp());
            // 3.2.3
        }

        /// <summary>
        /// Entry point for a finished probe reading. After RefreshKalibStep it pumps UI messages
        /// until Abl.AbhebenReady() reports true, so the caller does not return before then, and
        /// only afterwards refreshes the grid and the Ok button.
        /// </summary>
        public void NeuMesswert(int AntastPos)
        {
            RefreshKalibStep(AntastPos);

            do
            {
                D.DoEvents();
            } while (!Abl.AbhebenReady());

            DataGrid.Items.Refresh();
            CtrlOkEnabled();
        }


        public void SetBlinkButtonWelle()
        {
            D.SetBlinkButton(ButtonWelle);
        }

        /// <summary>
        /// Called once per timer tick. While TasterKalibMsgShow is set, each call swaps the
        /// probe-setup hint and the instruction panel, using the hint's Uid ("" or "X") as the
        /// toggle; otherwise the instruction panel stays shown.
        /// </summary>
        public void TimerSek_Tick()
        {
            if (TasterKalibMsgShow)
            {
                // 3.2.3
                if (BorderTasterEinmessen.Uid == "")
                {
                    BorderTasterEinmessen.Uid = "X";
                    BorderTasterEinmessen.Visibility = Visibility.Visible;
                    BorderAnweisung.Visibility = Visibility.Hidden;
                }
                else
                {
                    BorderTasterEinmessen.Uid = "";
                    BorderTasterEinmessen.Visibility = Visibility.Hidden;
                    BorderAnweisung.Visibility = Visibility.Visible;
                }
            }
            else
            {
                BorderTasterEinmessen.Visibility = Visibility.Hidden;
                BorderAnweisung.Visibility = Visibility.Visible;
            }
        }



        // Button Routinen
        //
        // ---------------



        // Routinen aller Seiten out page events

        public void Init(bool durchführen)
        {
            // True starts a fresh run with an empty list; false only shows the current list, with
            // the probing buttons and the probe calibration button disabled.
            Durchführen = durchführen;

            // Forces resolution a0001 for the run; the previous value is kept in AuflösungMem.
            D.Auflösung = D.tAuflösung.a0001;
            D.AnwenderKorrektur = AnwenderKorrekturMem;
            // The Z part of the user correction is dropped for the run, so akZ becomes akNone and
            // akZX becomes akX; the full setting returns on close.
            if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akZ) D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
            if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX) D.AnwenderKorrektur = D.tAnwenderKorrektur.akX;

            if (Durchführen)
            {
                TasterKalibMsgShow = true;

                D.LstKalibWh.Clear();

                App.AppWindow.ButtonTasterkalibrierung.IsEnabled = true;

                if (D.CallMenü == D.tMenü.mTasterKalib) // i3.2.3
                {
                    BorderAnweisung.Visibility = Visibility.Hidden;
                    if (D.LstKalibWh.Count > 0)
                    {
                        DataGrid.ScrollIntoView(DataGrid.Items[0]);
                        DataGrid.SelectedIndex = 0;
                    }
                }
                else // i3.2.3
                {
                    BorderAnweisung.Visibility = Visibility.Visible;
                }

                ResetAblauf();

                MessIdx = 0;
                ActivateKalibStep();
                CtrlOkEnabled();

                DataGridRefresh();
            }
            else
            {
                TasterKalibMsgShow = false;
                App.AppWindow.ButtonTasterkalibrierung.IsEnabled = false;
                ButtonAntastungOben.IsEnabled = false;
                ButtonAntastungUnten.IsEnabled = false;

                DataGridRefresh();
            }
        }

        /// <summary>
        /// Cancel works in three levels. An open keypad input is closed first. Otherwise a running
        /// measurement or an entered nominal value is aborted and the step restarts. Only when
        /// neither applies does it restore the calling menu and return true, meaning the cancel was
        /// not consumed here.
        /// </summary>
        public bool HandleCancel()
        {
            if (CanvasEingabe.Visibility == Visibility.Visible) // Nur Eingabe beenden
            {
                CanvasEingabe.Visibility = Visibility.Hidden;
                D.HideNumTast();
                return false;
            }
            else if (Measuring || SollEdited) // Stop manuelle Messung
            {
                CanvasMessen.Visibility = Visibility.Hidden;
                Measuring = false;
                SollEdited = false;
                // Only an entry begun by RefreshKalibStep is removed; a bore or shaft entry made
                // by EnterDelegate stays, because MessIdx is still 0 then.
                if (MessIdx > 0)
                {
                    D.LstKalibWh.RemoveAt(0);
                    MessIdx = 0;
                    DataGridRefresh();
                }
                ActivateKalibStep();
                return false;
            }
            else
            {
                D.CallMenü = CallMenü;
                return true;
            }
        }

        /// <summary>
        /// With the keypad open, Ok acts as Enter and keeps the page; otherwise it restores the
        /// calling menu and returns true.
        /// </summary>
        public bool HandleOk()
        {
            if (CanvasEingabe.Visibility == Visibility.Visible) // Eingabe wie Enter behandeln
            {
                D.HideNumTast();
                EnterDelegate();
                return false;
            }
            else
            {
                D.CallMenü = CallMenü;
                return true;
            }

        }

        public void CloseCancel()
        {
            D.Auflösung = AuflösungMem;
            D.AnwenderKorrektur = AnwenderKorrekturMem;
        }

        public void CloseOk()
        {
            ExportKalibTxtFile();
            D.Auflösung = AuflösungMem;
            D.AnwenderKorrektur = AnwenderKorrekturMem;
        }

        private void CtrlOkEnabled()
        {
            // Ok needs at least two results unless demo mode is on; a single entry leaves it
            // disabled.
            App.AppWindow.ButtonOk.IsEnabled = D.LstKalibWh.Count > 1 || D.Demo; // i3.2.3
        }




        // Methoden Programmspezifisch
        //
        // -------------------------- 





        public void DataGridRefresh()
        {
            // neuen Datagrid Source wg. Refresh und Gridlänge
            DataGrid.ItemsSource = D.LstKalibWh;
            // Reassigning the same list and calling Items.Refresh rebuilds the rows, so both new
            // entries and in-place changes to entries show. The widths below require at least six
            // columns.
            DataGrid.Items.Refresh();
            
            DataGrid.Columns[0].Width = 34;
            DataGrid.Columns[1].Width = 25;
            DataGrid.Columns[2].Width = 25;
            DataGrid.Columns[3].Width = 118;
			DataGrid.Columns[4].Width = 25;
            DataGrid.Columns[5].Width = 118;
        }



        private void DataGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clears every selection as soon as it happens, so rows never stay highlighted.
            DataGrid.UnselectAll();
        }

        /// <summary>
        /// Writes a plain-text report to D.CommonDataPath, replacing any file of that name: five
        /// header lines, then a blank line and three export lines for each result.
        /// </summary>
        public void ExportKalibTxtFile()
        {
            char[] cSep = new char[1] { ' ' };
            string ResStr;

            string KalibTime = D.DateFileStr(DateTime.Now);
            string WhFileName = D.KalibWhFileName + ".txt";
            StreamWriter file = new StreamWriter(D.CommonDataPath + @"\" + WhFileName);

            ResStr = "Calibration Range";
            file.WriteLine(ResStr);

            if (D.KalibDAkkS == 1) ResStr = "Standard: DAkkS"; else ResStr = "Factory-standard";
            file.WriteLine(ResStr);

            // "00000000" pads to eight digits, e.g. serial 42 becomes 00000042.
            ResStr = "Serial number:\t" + D.SerialNo.ToString("00000000");
            file.WriteLine(ResStr);

            // The underscore is a literal in this format, so 123456789 prints as 123456_789.
            ResStr = "Article number:\t" + D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000_000");
            file.WriteLine(ResStr);

            ResStr = "Date:\t" + D.DateStrInFile(DateTime.Now);
            file.WriteLine(ResStr);

            // Walks the list backwards; since entries are inserted at index 0, this writes them
            // oldest first, in measuring order.
            for (int i = D.LstKalibWh.Count - 1; i >= 0;  i--)
            { 
                file.WriteLine("");
                file.WriteLine(D.LstKalibWh[i].sExportTitle1);
                file.WriteLine(D.LstKalibWh[i].sExportTitle2);
                file.WriteLine(D.LstKalibWh[i].sExportErg);
            }

            // Close flushes the buffered lines to disk and releases the file.
            file.Close();
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled keeps the window from bouncing when a touch pan overshoots
            // the grid's scroll limits.
            e.Handled = true;
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // A cell that gets focus goes straight into edit mode.
            if (e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                DataGrid grid = (DataGrid)sender;
                grid.BeginEdit(e);
            }
        }

        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true, the click only serves the help display; the same check
            // opens every button handler here.
            if (D.ShowHelp(sender, e)) return;

            // Editing cannot start while the keypad input is open.
            if (CanvasEingabe.Visibility == Visibility.Hidden)
            {
                IsNewListEntry = false;
                StartEdit();
            }
        }

        private void StartEdit()
        {
        }

        private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While D.PreventFocusLost is set, focus cannot leave the page, which keeps keypad
            // input in TextBox.
            e.Handled = D.PreventFocusLost;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // D.PositionEditKeyDownHandled decides whether the key is swallowed, using the current
            // unit's entry in D.bVkEinheit and the Nk value for the current resolution and unit.
            e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, D.bVkEinheit[(int)D.Einheit], D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = D.PreventFocusLost;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Points the keypad D.NT at this box, so keypad input lands here.
            D.NT.TB = ((TextBox)sender);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void DataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            string InStr = TextBox.Text;

            // Ok is allowed while the box holds text; HandleOk then treats it as Enter.
            App.AppWindow.ButtonOk.IsEnabled = InStr.Length > 0;
        }



        // Button Routinen
        //
        // ---------------



        // Werksnormal
        private void ButtonWN_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // 0 selects the factory standard, and ButtonDAkkS_Click below sets 1; once a run has
            // started, MessStart has already disabled the other button.
            D.KalibDAkkS = 0;
            SetNorm();
        }

        private void ButtonDAkkS_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            D.KalibDAkkS = 1;
            SetNorm();
        }

        // Antastung Unten
        public void ButtonAntastungUnten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Ignored while a measurement runs.
            if (Measuring) return;
            MessStart();
            // MessStart can return without starting when clearing is declined, so the task is set
            // only if Measuring became true.
            if (Measuring) Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUnten; 
        }

        // Antastung Oben
        public void ButtonAntastungOben_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Measuring) return;
            MessStart();
            if (Measuring) Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenOben;
        }

        // Bohrung
        private void ButtonBohrung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (Measuring) return;

            if (CanvasEingabe.Visibility == Visibility.Visible) return;

            MessStart();
        }

        // Welle
        private void ButtonWelle_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // While the shaft task is active and waiting, a second click clears
            // Abl.MessaufgabeStepWait and marks the button active, unless help mode is on.
            if (Measuring)
            {
                if ((Abl.AktMessaufgabe == Abl.tMessaufgabe.maWelle) && !D.HelpActive)
                {
                    if (Abl.MessaufgabeStepWait) // Messung stoppen
                    {
                        Abl.MessaufgabeStepWait = false;

                        D.ResetBlinkButton();
                        D.ShowButtonAktive(ButtonWelle, true, true);
                    }
                }
            }
            else
            {
                if (CanvasEingabe.Visibility == Visibility.Visible) return;

                MessStart();
            }
        }

        /// <summary>
        /// Accepts the keypad input: converts the text to raw units, stores it as the bore or shaft
        /// nominal diameter, shows it in the upper label, and creates or updates the step's list
        /// entry. Setting SollEdited and blinking the step button again makes the next click start
        /// measuring. Always returns true.
        /// </summary>
        public bool EnterDelegate()
        {
            string InStr = TextBox.Text;
            Int32 Val = DM.UnitToRoh(D.StrToDouble(InStr));

            if (KalibTypStep == tKalibTyp.ksBohrung)
                D.KalibDurchmBohrung = Val;
            else
                D.KalibDurchmWelle = Val;

            LblValOben.Content = DM.RohToUnitString(Val);
            LblValOben.Visibility = Visibility.Visible;

            CanvasEingabe.Visibility = Visibility.Hidden;

            // A count not above the step's index means this step has no entry yet; e.g. with a
            // step index of 6, six entries lead to an insert, and seven lead to an update of entry
            // 0 when the value is entered again.
            if (D.LstKalibWh.Count <= (int)KalibTypStep)
            {
                D.LstKalibWh.Insert(0, new KalWert
                {
                    KalibTyp = KalibTypStep,
                    NullpunktTyp = D.NullpunktTyp(),
                    ImageNull = D.ImageNull(),
                    iId = NextMesswertId(),
                    Image1 = D.PrintPath + aKalibTypPars[(int)KalibTypStep].sImage,
                    iValue1 = Val
                });
            }
            else
            {
                D.LstKalibWh[0].iValue1 = Val;
            }

            DataGridRefresh();

            SollEdited = true;

            if (KalibTypStep == tKalibTyp.ksBohrung)
            {
                ButtonBohrung.IsEnabled = true;
                D.SetBlinkButton(ButtonBohrung);
            }
            if (KalibTypStep == tKalibTyp.ksWelle)
            {
                ButtonWelle.IsEnabled = true;
                D.SetBlinkButton(ButtonWelle);
            }

            return true;
        }

        // Bohrung mittig oben
        private void ButtonBohrungOben_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Measuring) return;
            MessStart();
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maBohrungOben;
        }

        // Bohrung mittig unten
        private void ButtonBohrungUnten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Measuring) return;
            MessStart();
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maBohrungUnten;
        }

        // Welle Gegenlagerseitig Unten
        private void ButtonWelleVonUnten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Measuring) return;
            MessStart();
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maWelleVonUnten;
        }

        // Welle Gegenlagerseitig Oben
        private void ButtonWelleVonOben_Click(object sender, RoutedEventArgs e)
        {

            if (D.ShowHelp(sender, e)) return;
            if (Measuring) return;
            MessStart();
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maWelleVonOben;
        }
    }
}
