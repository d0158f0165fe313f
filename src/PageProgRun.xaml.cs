/*
 * Runs a loaded measurement program, one step per press or automatically, and records its results.
 * ProgLoad has Prog load the steps and builds one cloned row canvas per step in StackPanel;
 * ActivateStep then tracks the current step through ActStep and the Act* element fields.
 * StartActProgStep hands a step's probing task to Abl, possibly after a dwell countdown driven by
 * TimerSek_Tick or after a target travel that ZielpunktReady ends. The public methods NewZVal and
 * NeuMesswert take live positions and probe results, store each result as a Messwert, evaluate
 * calculated steps and advance. Past the last step, ProgEnde writes TXT and/or PDF reports and may
 * copy results into D.LstMesswerte; ButtonZurück can undo this.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace _817_WPF
{
    public partial class PageProgRun : Page
    {
        /// <summary>
        /// Program file name as passed to ProgLoad. It is shown in the title label and used as the
        /// stem of the result file names in ProgEnde.
        /// </summary>
        string FileName = "";
        /// <summary>
        /// Measurement type used by the overloads CreateCanvasProgZeileCopy(int) and
        /// GetCanvasTypeProgZeile() that take no step; starts at mtNone_.
        /// </summary>
        public D.tMesswertTyp NewMT = D.tMesswertTyp.mtNone_;
        /// <summary>
        /// Design height of StackPanel. CtrlStackPanelHeight uses it as the lower bound, so the
        /// panel never gets smaller than its visible area.
        /// </summary>
        private double StackPanelVisHeight;

        /// <summary>
        /// Report writer that each SaveToPDF call creates anew and shares with the PDF drawing
        /// helpers below.
        /// </summary>
        public Pdf Pdf;

        /// <summary>
        /// Background of the current step's row border.
        /// </summary>
        System.Windows.Media.Brush ColActive = new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromArgb(255, 204, 230, 255));
        /// <summary>
        /// Background of every other row; each cloned row starts with it.
        /// </summary>
        System.Windows.Media.Brush ColInActive = new System.Windows.Media.SolidColorBrush(
            System.Windows.Media.Color.FromArgb(255, 240, 240, 240));

        /// <summary>
        /// Scratch copies of the step being handled, one per step kind. Several methods set one of
        /// them and then call a helper that reads it, so the order of these assignments matters.
        /// </summary>
        Prog.sHeader PH;
        Prog.sEinMesspunktNeu P1;
        Prog.sEinMesspunkt P1Alt;
        Prog.sZweiMesspunkte P2;
        Prog.sDelay PD;
        Prog.sOhneWert PO;
        /// <summary>
        /// Step object at ActStep, set by ActivateStep; NeuMesswert, NewZVal and NextStep read its
        /// type from here.
        /// </summary>
        object ActProgStepObj = null;
        /// <summary>
        /// Index into Prog.LstProg of the current step. Index 0 is never activated, so runs begin
        /// at 1, and a value equal to the list count means the run has passed its last step. Stays
        /// -1 until the first ActivateStep.
        /// </summary>
        int ActStep = -1;
        /// <summary>
        /// Set by a Start or Step press and cleared by ProgEnde or Stop. NewZVal and ButtonPause
        /// check it.
        /// </summary>
        bool ProgRunning = false;
        /// <summary>
        /// True while a task has been handed to Abl and a result is awaited; NewZVal updates the
        /// live position only while it is set.
        /// </summary>
        bool Measuring = false;
        /// <summary>
        /// True after ButtonStep (one step per press) and false after ButtonStart (steps chain on
        /// their own).
        /// </summary>
        bool StepMode = true;
        bool Pause = false;
        /// <summary>
        /// Set when a delay step marked Stop is reached. The next Start or Step press first moves
        /// past that step, and WarteOderStarte skips the dwell countdown while the flag is set.
        /// </summary>
        bool Stopped = false;
        /// <summary>
        /// True once ProgEnde has written the results. It keeps CloseOk and NextStep from saving
        /// twice and tells ButtonZurück that saved output must be removed.
        /// </summary>
        bool ResultSaved = false;

        /// <summary>
        /// Probing task of the current step while it waits for a dwell countdown, a target travel
        /// or a button press; maNone when nothing is pending.
        /// </summary>
        Abl.tMessaufgabe WaitMessaufgabe = Abl.tMessaufgabe.maNone;
        /// <summary>
        /// Path without extension of the last written result files, kept so ButtonZurück can delete
        /// them.
        /// </summary>
        string ResultFName = "";
        /// <summary>
        /// Count left in the running countdown, for either a dwell or a delay step; -1 means no
        /// countdown. TimerSek_Tick lowers it by one per call.
        /// </summary>
        int DelaySeks = -1;
        /// <summary>
        /// Values of the two referenced steps of a Distanz or Symmetrie step; int.MaxValue marks a
        /// missing value.
        /// </summary>
        int[] CalcVals = { int.MaxValue, int.MaxValue };
        /// <summary>
        /// Whether the last single-point probe was one of the upper kinds listed in NeuMesswert. A
        /// Nullpunkt step passes it on when it takes the last value as zero.
        /// </summary>
        bool ObenAngetastet = false;
        /// <summary>
        /// Results of the current run in the order they were measured; cleared when a new run
        /// starts.
        /// </summary>
        List<Messwert> LstMesswerte = new List<Messwert>();

        /// <summary>
        /// Parts of the current row's canvas, looked up by name in ActivateStep. A part that the
        /// row's template lacks stays null.
        /// </summary>
        Border ActBorder;
        Canvas ActCanvas;
        Label ActLabel1;
        Label ActLabel2;
        Image ActImage1;
        Image ActImage2;
        /// <summary>
        /// Newest cloned row. CreateCanvasProgZeileCopy sets it, and the SetupCanvas helpers read
        /// it until the next clone.
        /// </summary>
        UIElement CanvasProgZeileCopy;
        /// <summary>
        /// Time label of a delay row that has just finished; the next TimerSek_Tick writes
        /// DelayStartSeks into it. Null while a dwell countdown runs before a probing step.
        /// </summary>
        Label DelayLabel;

        /// <summary>
        /// Hides the wait overlay and the tool and image areas, and disables Stop, Pause and Back
        /// until a run exists.
        /// </summary>
        public PageProgRun()
        {
            InitializeComponent();
            CanvasBitteWarten.Visibility = Visibility.Hidden;
            // Read before any rows are inserted, so this is the design height and not a content
            // height.
            StackPanelVisHeight = StackPanel.Height;

            StackPanelWerkzeug.Visibility = Visibility.Hidden;
            CanvasWerkzeug.Visibility = Visibility.Hidden;

            CanvasImages.Visibility = Visibility.Hidden;
            ButtonStop.IsEnabled = false;
            ButtonPause.IsEnabled = false;
            ButtonZurück.IsEnabled = false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the texts of all child controls with their translations once the page is
            // loaded.
            Translate.TranslateChildControls(this, 0);
        }

        /// <summary>
        /// Loads the program through Prog, builds one row per step and sizes the panel to fit;
        /// returns true in every case.
        /// </summary>
        public bool ProgLoad(string _FileName)
        {
            FileName = _FileName;
            LabelProgNamen.Content = FileName;
            Prog.Load(_FileName);
            FillEditorFromList();
            CtrlStackPanelHeight();
            return true;
        }

        /// <summary>
        /// Asks for confirmation only when the run has produced measurements, and returns true when
        /// the page may close. With no measurements it closes without asking.
        /// </summary>
        public bool HandleCancel()
        {
            if (LstMesswerte.Count > 0)
            {
                MessageBoxResult result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                    LabelMsgExit.Content.ToString(), "",
                    WPFMessageBox.MessageBoxButton.YesNo,
                    MessageBoxImage.Question,
                    MessageBoxResult.No, MessageBoxOptions.None);
                return result == MessageBoxResult.Yes;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns false when OK was consumed by the running step, so the page stays open. During a
        /// countdown, OK ends the wait at once and continues as the timer would. During a target
        /// travel, it aborts the travel and goes on as if the target had been reached. In all other
        /// cases it returns true.
        /// </summary>
        public bool HandleOk()
        {
            if (ActStep > 0 && ActStep < Prog.LstProg.Count)
            {
                if (DelaySeks >= 0)
                {
                    DelaySeks = -1;   // OK beendet die Wartezeit: der Timer darf den Schritt nicht noch einmal weiterschalten
                    // A delay step simply moves on, while a dwell before a probing step starts the
                    // travel or the probe right away.
                    if (Prog.StepMessTyp(Prog.LstProg[ActStep]) == D.tMesswertTyp.mtDelay)
                    {
                        NextStep();
                    }
                    else
                    {
                        if (!ZielFahrt())
                        {
                            Abl.NextMessaufgabe = WaitMessaufgabe;
                            WaitMessaufgabe = Abl.tMessaufgabe.maNone;
                            Measuring = true;
                        }
                    }
                    return false;
                }

                // Aborting Abl first lets ZielpunktReady pass on the pending task exactly as a
                // finished travel would.
                if ( Abl.AktMessaufgabe == Abl.tMessaufgabe.maZielPunkt)
                {
                    Abl.Abort();
                    ZielpunktReady();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets D.NullpunktLetzterMesswert, which a Nullpunkt step in NeuMesswert may have set.
        /// </summary>
        public void CloseCancel()
        {
            D.NullpunktLetzterMesswert = false;
        }

        /// <summary>
        /// Performs the same reset, and calls ProgEnde when the run has not saved yet, so results
        /// of an unfinished run are still written.
        /// </summary>
        public void CloseOk()
        {
            D.NullpunktLetzterMesswert = false;
            if (!ResultSaved)
            {
                ProgEnde();
            }

        }

        /// <summary>
        /// Copies the run's results to the front of D.LstMesswerte with ids moved past the global
        /// ones. For example, a global next id of 41 gives an offset of 40, and local ids 1, 2, 3
        /// become 41, 42, 43. Because each copy is inserted at index 0, the last one ends up first.
        /// ButtonZurück relies on these entries sitting at the front.
        /// </summary>
        private void SaveLstMesswerte()
        {
            int id = D.NextMesswertId() - 1;
            for (int i = 0; i < LstMesswerte.Count; i++)
            {
                Messwert MwOrig = LstMesswerte[i];
                // Each stored entry is a clone. The run's own list keeps its local ids, so
                // NextMesswertId and the reports are unaffected.
                Messwert Mw = D.MesswertClonen(LstMesswerte[i], id);
                Mw.iId = MwOrig.iId + id;
                D.LstMesswerte.Insert(0, Mw);
            }
            D.SaveLstMesswerte(false);
            App.AppWindow.DataGridRefresh();
        }

        /// <summary>
        /// Builds one row per step. ProgNum counts only measurement-point steps, so the displayed
        /// row numbers skip delay and no-value steps; the header step produces no row.
        /// </summary>
        private void FillEditorFromList()
        {
            D.tMesswertTyp MT;
            bool UnknownMesswertTyp = false;
            int ProgNum = 0;
            int progCnt = Prog.LstProg.Count;
            int ind, Idx;

            // The wait overlay appears only for programs with more than 50 steps.
            if (progCnt > 50)
                CanvasBitteWarten.Visibility = Visibility.Visible;
            for (Idx = 0; Idx < progCnt; Idx++)
            {
                if (Idx < 15) // try to increase speed
                    D.Refresh(this.StackPanel);
                // The header step sets the save-to-list labels and the save-format text from its
                // SaveInMwList and SaveAs fields.
                if (Prog.LstProg[Idx] is Prog.sHeader)
                {
                    PH = (Prog.sHeader)Prog.LstProg[Idx];
                    if (PH.SaveInMwList == false)
                    {
                        LabelSaveInListNo.Visibility = Visibility.Visible;
                        LabelSaveInListYes.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        LabelSaveInListNo.Visibility = Visibility.Hidden;
                        LabelSaveInListYes.Visibility = Visibility.Visible;
                    }
                    LabelSaveAs.Content = Prog.sSave[(int)PH.SaveAs];
                }
                else
                {
                    if (Prog.LstProg[Idx] is Prog.sEinMesspunkt)
                    {
                        ProgNum++;
                        P1Alt = (Prog.sEinMesspunkt)Prog.LstProg[Idx];
                        MT = P1Alt.MesswertTyp;
                    }
                    else if (Prog.LstProg[Idx] is Prog.sEinMesspunktNeu)
                    {
                        ProgNum++;
                        P1 = (Prog.sEinMesspunktNeu)Prog.LstProg[Idx];
                        MT = P1.MesswertTyp;
                    }
                    else if (Prog.LstProg[Idx] is Prog.sZweiMesspunkte)
                    {
                        ProgNum++;
                        P2 = (Prog.sZweiMesspunkte)Prog.LstProg[Idx];
                        MT = P2.MesswertTyp;
                    }
                    else if (Prog.LstProg[Idx] is Prog.sOhneWert)
                    {
                        PO = (Prog.sOhneWert)Prog.LstProg[Idx];
                        MT = PO.MesswertTyp;
                    }
                    else if (Prog.LstProg[Idx] is Prog.sDelay)
                    {
                        PD = (Prog.sDelay)Prog.LstProg[Idx];
                        MT = PD.MesswertTyp;
                    }
                    else
                    {
                        MT = D.tMesswertTyp.mtNone_;
                        UnknownMesswertTyp = true;
                    }

                    // Each row is inserted just before the last child of StackPanel, which keeps
                    // rows in program order. ActivateStep reads the row of step n as
                    // StackPanel.Children[n].
                    ind = VisualTreeHelper.GetChildrenCount(StackPanel);
                    // The SetupCanvas helpers called from here read P1 or P2 as set earlier in
                    // this same iteration.
                    CreateCanvasProgZeileCopy(ProgNum, Prog.LstProg[Idx], UnknownMesswertTyp);
                    StackPanel.Children.Insert(ind - 1, CanvasProgZeileCopy);
                }
            }

            // Makes step 1 current and clears ResultSaved, so a freshly loaded program can be
            // saved.
            ActivateStep(1, true);
            CanvasBitteWarten.Visibility = Visibility.Hidden;
            ResultSaved = false;
        }

        /// <summary>
        /// Lowers DelaySeks by one per call and does nothing while paused. A delay step with
        /// DelaySek 5 starts at 6, shows 5, 4 … 0 on successive calls and moves on at 0. A dwell of
        /// 3 before a probing step shows 3, 2, 1, 0 in the value label and starts the travel or
        /// probe on the call that takes the count to -1.
        /// </summary>
        public void TimerSek_Tick()
        {
            if (Pause)
                return;
            // A delay row that finished on the previous call gets its configured seconds back.
            // NextStep has already moved the Act fields to the following row, which is why this
            // row's label is kept separately.
            if (DelayStartSeks != 0)
            {
                DelayLabel.Content = DelayStartSeks.ToString();
                DelayStartSeks = 0;
            }

            if (DelaySeks > -1)
            {
                DelaySeks--;
                if (ActStep < Prog.LstProg.Count)
                {
                    if (Prog.StepMessTyp(Prog.LstProg[ActStep]) == D.tMesswertTyp.mtDelay)
                    {
                        ActLabel1.Visibility = Visibility.Visible;
                        ActLabel2.Visibility = Visibility.Visible;
                        ActLabel2.Content = DelaySeks.ToString();
                        if (DelaySeks == 0)
                        {
                            // Keeps this row's time label before NextStep replaces ActLabel2. A
                            // Stop delay leaves DelayStartSeks at 0, so its label is not
                            // rewritten.
                            DelayLabel = ActLabel2;
                            if (!((Prog.sDelay)Prog.LstProg[ActStep]).Stop)
                                DelayStartSeks = (int)((Prog.sDelay)Prog.LstProg[ActStep]).DelaySek;
                            DelaySeks = -1;
                            NextStep();
                        }
                    }
                    else
                    {
                        // Dwell before a probing step: showing DelaySeks + 1 makes the display
                        // reach 0 on the call that ends the wait. A null DelayLabel marks this as
                        // a dwell for the check below.
                        ActLabel1.Content = (DelaySeks + 1).ToString();
                        DelayLabel = null;
                    }
                }

                // Only the dwell path starts the task here. After a delay step, DelayLabel is
                // non-null and NextStep has already started whatever follows.
                if (DelaySeks == -1)
                {
                    if (DelayLabel == null)
                    {
                        if (!ZielFahrt())
                        {
                            Abl.NextMessaufgabe = WaitMessaufgabe;
                            WaitMessaufgabe = Abl.tMessaufgabe.maNone;
                            Measuring = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the live axis position in the current row while a result is awaited. Delay rows
        /// are skipped because their label shows the countdown.
        /// </summary>
        public void NewZVal()
        {
            if (ProgRunning && Measuring)
            {
                if (!(Prog.StepMessTyp(ActProgStepObj) == D.tMesswertTyp.mtDelay))
                    ActLabel1.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp());
            }
        }

        /// <summary>
        /// Adds a result to this run's list only; SaveLstMesswerte fills the global list later.
        /// </summary>
        public void MesswertSpeichern(Messwert Mw)
        {
            LstMesswerte.Add(Mw);
        }

        /// <summary>
        /// Every result stored in NeuMesswert goes through here, so each one is also passed to
        /// D.MesswertLifeFeedSenden.
        /// </summary>
        public void MesswertSpeichernUndSenden(Messwert Mw)
        {
            MesswertSpeichern(Mw);
            D.MesswertLifeFeedSenden(Mw, false);
        }

        /// <summary>
        /// Next id within this run: the largest iId in LstMesswerte plus one. An empty list yields
        /// 1, and ids 1, 2, 5 yield 6.
        /// </summary>
        public int NextMesswertId()
        {
            int id = 0;
            for (int i = 0; i < LstMesswerte.Count; i++)
            {
                if (LstMesswerte[i].iId > id)
                    id = LstMesswerte[i].iId;
            }
            return id + 1;
        }

        /// <summary>
        /// Continues after a target travel; HandleOk also calls it after aborting one. A
        /// Bohrungsmittelpunkt task waits for the blinking Step or Start button, and any other
        /// pending task goes to Abl right away.
        /// </summary>
        public void ZielpunktReady()
        {
            if (WaitMessaufgabe == Abl.tMessaufgabe.maBohrungsMittelpunkt)
            {
                SetBlinkButtonWeiter();
            }
            else
            {
                Abl.NextMessaufgabe = WaitMessaufgabe;
                WaitMessaufgabe = Abl.tMessaufgabe.maNone;
                Measuring = true;
            }
        }

        /// <summary>
        /// Takes a probe result for the current step, stores it as a Messwert with the step
        /// attached, shows it and turns it red when it is outside tolerance, then activates the
        /// next step. Steps that need no probing are handled by calling this method again with 0:
        /// Distanz, Symmetrie and Nullpunkt steps, and delay steps in step mode. So one result can
        /// run through several steps, and passing the end calls ProgEnde.
        /// </summary>
        public void NeuMesswert(int AntastPos)
        {
            Measuring = false;

            Messwert Mw;
            // The type comes from ActProgStepObj, while the step itself is read again from
            // Prog.LstProg[ActStep]. Both point to the current step as set by ActivateStep.
            D.tMesswertTyp MT = Prog.StepMessTyp(ActProgStepObj);
            switch (MT)
            {
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:
                    // The updated step is written back so that Prog.LstProg, and not only P1,
                    // holds the Ist value. The Messwert keeps the step in ProgStep for the TXT and
                    // PDF reports.
                    P1 = (Prog.sEinMesspunktNeu)Prog.LstProg[ActStep];
                    P1.Pos.Ist = AntastPos;
                    Prog.LstProg[ActStep] = P1;
                    MesswertSpeichernUndSenden(new Messwert()
                    {
                        MesswertTyp = MT, NullpunktTyp = D.NullpunktTyp(), ImageNull = D.ImageNull(),
                        iId = NextMesswertId(),
                        iValueZ1 = AntastPos, Image1 = D.aMesswertTypImage1[(int)MT], iValueExt1 = int.MaxValue, ProgStep = P1
                    });
                    ActLabel1.Content = DM.RohToUnitString(LstMesswerte[LstMesswerte.Count - 1].iValueZ1);
                    if (!Prog.TolOk(P1.Pos))
                        ActLabel1.Foreground = Brushes.Red;

                    // Only these three upper kinds mark the value as probed from above for a later
                    // Nullpunkt step.
                    switch (Prog.StepMessTyp(ActProgStepObj))
                    {
                        case D.tMesswertTyp.mtAntastenOben:
                        case D.tMesswertTyp.mtBohrungOben:
                        case D.tMesswertTyp.mtWelleVonUnten:
                            ObenAngetastet = true;
                            break;
                        default:
                            ObenAngetastet = false;
                            break;
                    }
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                    P2 = (Prog.sZweiMesspunkte)Prog.LstProg[ActStep];
                    // Two probe positions give a centre and a width. Positions 1000 and 1600 yield
                    // Pos.Ist 1300 (integer division) and Abstand.Ist 600, in either probing
                    // order.
                    P2.Pos.Ist = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2;
                    P2.Abstand.Ist = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0]);
                    Prog.LstProg[ActStep] = P2;
                    MesswertSpeichernUndSenden(new Messwert()
                    {
                        MesswertTyp = MT, NullpunktTyp = D.NullpunktTyp(), ImageNull = D.ImageNull(),
                        iId = NextMesswertId(),
                        iValueZ1 = P2.Pos.Ist, Image1 = D.aMesswertTypImage1[(int)MT],
                        iValueExt1 = P2.Abstand.Ist, Image2 = D.aMesswertTypImage2[(int)MT], ProgStep = P2
                    });

                    ActImage1.Visibility = Visibility.Visible;
                    ActLabel1.Content = DM.RohToUnitString(LstMesswerte[LstMesswerte.Count - 1].iValueZ1);
                    if (!Prog.TolOk(P2.Pos))
                        ActLabel1.Foreground = Brushes.Red;

                    ActImage2.Visibility = Visibility.Visible;
                    ActLabel2.Content = DM.RohToUnitString(P2.Abstand.Ist);
                    ActLabel2.Visibility = Visibility.Visible;
                    if (!Prog.TolOk(P2.Abstand))
                        ActLabel2.Foreground = Brushes.Red;

                    ObenAngetastet = false;

                    break;
                case D.tMesswertTyp.mtDistanz:
                    // Distanz is the absolute difference of the two referenced values, so 1200 and
                    // 500 give 700. If either value is int.MaxValue, the result stays
                    // int.MaxValue.
                    P1 = (Prog.sEinMesspunktNeu)Prog.LstProg[ActStep];
                    CalcVals[0] = Prog.StepMesswert(P1.CalcIdx1);
                    CalcVals[1] = Prog.StepMesswert(P1.CalcIdx2);
                    int DistanzVal = int.MaxValue;
                    if (CalcVals[0] != int.MaxValue && CalcVals[1] != int.MaxValue)
                        DistanzVal = Math.Abs(CalcVals[1] - CalcVals[0]);
                    P1.Pos.Ist = DistanzVal;
                    Prog.LstProg[ActStep] = P1;
                    Mw = new Messwert();
                    Mw.MesswertTyp = MT;
                    // A distance gets NullpunktTyp -5 and an empty zero image instead of the
                    // current zero settings that the Symmetrie result below uses.
                    Mw.NullpunktTyp = -5;
                    Mw.ImageNull = "";
                    Mw.iId = NextMesswertId();
                    Mw.iValueZ1 = DistanzVal;
                    Mw.Image1 = D.aMesswertTypImage1[(int)MT];
                    Mw.iValueExt1 = int.MaxValue;
                    // The comment records the referenced rows as three-digit numbers, for example
                    // [003/007].
                    Mw.Comment = "[" + P1.CalcIdx1.ToString("000") + "/" + P1.CalcIdx2.ToString("000") + "]";
                    Mw.ProgStep = P1;
                    MesswertSpeichernUndSenden(Mw);
                    ActLabel1.Visibility = Visibility.Visible;
                    ActLabel1.Content = DM.RohToUnitString(LstMesswerte[LstMesswerte.Count - 1].iValueZ1);
                    if (!Prog.TolOk(P1.Pos))
                        ActLabel1.Foreground = Brushes.Red;
                    break;
                case D.tMesswertTyp.mtSymmetrie:
                    // Symmetrie is the mean of the two referenced values with integer division, so
                    // 1200 and 501 give 850. A missing value gives int.MaxValue.
                    P1 = (Prog.sEinMesspunktNeu)Prog.LstProg[ActStep];
                    CalcVals[0] = Prog.StepMesswert(P1.CalcIdx1);
                    CalcVals[1] = Prog.StepMesswert(P1.CalcIdx2);
                    int SymmetrieVal = int.MaxValue;
                    if (CalcVals[0] != int.MaxValue && CalcVals[1] != int.MaxValue)
                        SymmetrieVal = (CalcVals[0] + CalcVals[1]) / 2;
                    P1.Pos.Ist = SymmetrieVal;
                    Prog.LstProg[ActStep] = P1;
                    Mw = new Messwert();
                    Mw.MesswertTyp = MT;
                    Mw.NullpunktTyp = D.NullpunktTyp();
                    Mw.ImageNull = D.ImageNull();
                    Mw.iId = NextMesswertId();
                    Mw.iValueZ1 = SymmetrieVal;
                    Mw.Image1 = D.aMesswertTypImage1[(int)MT];
                    Mw.iValueExt1 = int.MaxValue;
                    Mw.Comment = "[" + P1.CalcIdx1.ToString("000") + "/" + P1.CalcIdx2.ToString("000") + "]";
                    Mw.ProgStep = P1;
                    MesswertSpeichernUndSenden(Mw);
                    ActLabel1.Visibility = Visibility.Visible;
                    ActLabel1.Content = DM.RohToUnitString(LstMesswerte[LstMesswerte.Count - 1].iValueZ1);
                    if (!Prog.TolOk(P1.Pos))
                        ActLabel1.Foreground = Brushes.Red;
                    break;
                // Nullpunkt stores no Messwert. It makes this run's last result, if that result is
                // a position, the zero for later values, and it switches off D.AutoDistanz and
                // D.AutoKette.
                case D.tMesswertTyp.mtNullpunkt:
                    if (LstMesswerte.Count > 0 && !D.IstKeinePosition(LstMesswerte[LstMesswerte.Count - 1]))   // wie im Hauptfenster: eine Distanz ist keine Position
                    {
                        D.NullpunktLetzterMesswert = true;
                        D.NullpunktLetzterMesswertValue = LstMesswerte[LstMesswerte.Count - 1].iValueZ1;
                        D.NullpunktLetzterMesswertOben = ObenAngetastet;
                        D.AutoDistanz = false;
                        D.AutoKette = false;
                    }
                    break;
                // NullpunktFahrt adds the probed position Abl.AntastPos to D.Nullpunkt and marks
                // it as saved; the row then shows 0.
                case D.tMesswertTyp.mtNullpunktFahrt:
                    D.Nullpunkt = Abl.AntastPos + D.Nullpunkt;
                    D.NullpunktSaved = true;
                    ActLabel1.Content = DM.RohToUnitString(0);
                    break;
            }
                
            // Advances whatever the type. With Clear set this updates ActStep, which equals the
            // list count after the last step.
            ActivateStep(ActStep + 1, true);
            ButtonZurück.IsEnabled = true;

            if (ActStep < Prog.LstProg.Count)
            {
                // Follow-up for the newly activated step. Calculated steps are evaluated at once
                // by recursion. A delay is skipped in step mode; in automatic mode it gets a
                // countdown of DelaySek + 1 unless it is a Stop delay.
                switch (Prog.StepMessTyp(ActProgStepObj))
                {
                    case D.tMesswertTyp.mtDelay:
                        if (StepMode) NeuMesswert(0); else 
                            if (!((Prog.sDelay)Prog.LstProg[ActStep]).Stop)
                            DelaySeks = (int)((Prog.sDelay)Prog.LstProg[ActStep]).DelaySek + 1;
                        break;
                    case D.tMesswertTyp.mtDistanz:
                    case D.tMesswertTyp.mtSymmetrie:
                    case D.tMesswertTyp.mtNullpunkt:
                        NeuMesswert(0);
                        break;
                }
                // In automatic mode the next step starts at once. In step mode it waits for the
                // next Step press, and Stop is disabled.
                if (!StepMode)
                {
                    StartActProgStep(false);
                }
                else
                {
                    if (ActStep < Prog.LstProg.Count)
                        ButtonStop.IsEnabled = false;
                }
            }
            else
            {
                ProgEnde();
            }
            // OK is offered only once the run holds at least one result.
            App.AppWindow.ButtonOk.IsEnabled = LstMesswerte.Count > 0;
        }

        /// <summary>
        /// Ends the run and writes its results. ResultSaved is set before writing, so ButtonZurück
        /// can later remove what was written.
        /// </summary>
        public void ProgEnde()
        {
            DateTime dt = DateTime.Now;
            string fileNamedate = dt.ToString("yyMMdd-HHmm");

            // Result paths have the form ProgResultPath\FileName_yyMMdd-HHmm, to which .txt or
            // .pdf is added below.
            ResultFName = D.ProgResultPath + "\\" + FileName + "_" + fileNamedate;
            ProgRunning = false;
            ButtonStart.IsEnabled = false;
            ButtonStep.IsEnabled = false;
            ButtonStop.IsEnabled = true;
            ResultSaved = true;

            if (PH.SaveAs == Prog.tSave.sTxt || PH.SaveAs == Prog.tSave.sTxtPdf)
            {
                // A report is written only while the result folder holds fewer than 500 files;
                // D.DeleteOldestFiles runs afterwards in either case.
                if (D.FileCount(D.ProgResultPath) < 500)
                    SaveToTXT(ResultFName + ".txt", LstMesswerte);
            }
            if (PH.SaveAs == Prog.tSave.sPdf || PH.SaveAs == Prog.tSave.sTxtPdf)
            {
                if (D.FileCount(D.ProgResultPath) < 500)
                    SaveToPDF(ResultFName + ".pdf", LstMesswerte, false, false);
            }
            // Copies the results into the global list only when the program header asks for it.
            if (PH.SaveInMwList)
            {
                SaveLstMesswerte();
            }
            D.DeleteOldestFiles(D.ProgResultPath);
        }

        /// <summary>
        /// Makes the button that continues the run blink: Step in step mode, Start in automatic
        /// mode.
        /// </summary>
        public void SetBlinkButtonWeiter()
        {
            if (StepMode)
                D.SetBlinkButton(ButtonStep);
            else
                D.SetBlinkButton(ButtonStart);
        }

        /// <summary>
        /// Marks boundary feedback as handled, so the window does not bounce when touch scrolling
        /// reaches the end of the list.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender,
            ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Sets StackPanel's height to the sum of its Canvas children's heights, never below the
        /// design height; children that are not a Canvas count as 0. Rows of 40, 40 and 40 against
        /// a design height of 300 give 300.
        /// </summary>
        private void CtrlStackPanelHeight()
        {
            double h = 0;
            for (int i1 = 0; i1 < VisualTreeHelper.GetChildrenCount(StackPanel); i1++)
            {
                h += StackPanel.Children[i1] as Canvas != null ?
                ((Canvas)StackPanel.Children[i1]).Height :
                0;
            }
            if (h < StackPanelVisHeight) h = StackPanelVisHeight;
            StackPanel.Height = h;
        }

        /// <summary>
        /// Builds a row from NewMT alone, passing the type value in place of a step object.
        /// </summary>
        private void CreateCanvasProgZeileCopy(int Idx)
        {
            CreateCanvasProgZeileCopy(Idx, NewMT, true);
        }

        /// <summary>
        /// Clones the template canvas for the step's type by writing it to XAML and parsing it
        /// back, because a WPF element can have only one parent and the template stays in the page.
        /// The clone's Uid holds the type as a number, and its parts are then set up per type.
        /// </summary>
        private void CreateCanvasProgZeileCopy(int Idx, object ProgStepObj, bool SetDefaults)
        {
            Label LblIdx = null;
            D.tMesswertTyp MT = Prog.StepMessTyp(ProgStepObj);

            object Obj = GetCanvasTypeProgZeile(MT);
            // Problem with copy loaded XAML Tree
            // https://social.msdn.microsoft.com/Forums/vstudio/en-US/
            // a3c21879-e911-41ce-b955-2ff2e6b26d6c/problem-with-copy-loaded-xaml-tree?forum=wpf
            string xaml = System.Windows.Markup.XamlWriter.Save(Obj);
            CanvasProgZeileCopy =
              System.Windows.Markup.XamlReader.Parse(xaml) as UIElement;
            ((Canvas)CanvasProgZeileCopy).Uid = ((int)MT).ToString();

            switch (MT)
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:

                    // Single-point and calculated rows keep their index label visible, so they get
                    // the row number below.
                    LblIdx = ((Canvas)CanvasProgZeileCopy).FindName("LblIdxEinMesspunkt") as Label;
                    SetupCanvasEinMesspunkt(MT);
                    break;
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    LblIdx = ((Canvas)CanvasProgZeileCopy).FindName("LblIdxEinMesspunkt") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    SetupCanvasEinMesspunkt(MT);
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:

                    LblIdx = ((Canvas)CanvasProgZeileCopy).FindName("LblIdxZweiMesspunkte") as Label;
                    SetupCanvasZweiMesspunkte(MT);
                    break;
                case D.tMesswertTyp.mtDelay:
                    LblIdx = ((Canvas)CanvasProgZeileCopy).FindName("LblIdxDelay") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    SetupCanvasDelay(ProgStepObj, SetDefaults);
                    break;
                default:
                    LblIdx = ((Canvas)CanvasProgZeileCopy).FindName("LblIdxEinMesspunkt") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    break;
            }

            // The row number is shown with three digits, so 7 appears as 007, and only where the
            // index label stayed visible.
            if (LblIdx.Visibility == Visibility.Visible)
                LblIdx.Content = Idx.ToString("000");
        }

        /// <summary>
        /// Fills a single-point row in CanvasProgZeileCopy. It picks the image by type and, for
        /// calculated types, shows the referenced row numbers, with a red ? for an index of 0 or
        /// less. The Ist label is hidden until a result arrives, and the Soll appears only when the
        /// step has one. It reads P1 as the caller has just set it for this step.
        /// </summary>
        private void SetupCanvasEinMesspunkt(D.tMesswertTyp MT)
        {
            Image ImgStep = ((Canvas)CanvasProgZeileCopy).FindName("ImageProgStepEinMesspunkt") as Image;
            Label LabelIst = ((Canvas)CanvasProgZeileCopy).FindName("LabelIst") as Label;
            Label LabelSoll = ((Canvas)CanvasProgZeileCopy).FindName("LabelSoll") as Label;
            Border BorderStep = ((Canvas)CanvasProgZeileCopy).FindName("BorderEinMesspunkt") as Border;
            BorderStep.Background = ColInActive;

            switch (MT)
            {
                case D.tMesswertTyp.mtAntastenOben:
                    ImgStep.Source = this.ImageProgAntastenVonUnten.Source;
                    break;
                case D.tMesswertTyp.mtAntastenUnten:
                    ImgStep.Source = this.ImageProgAntastenVonOben.Source;
                    break;
                case D.tMesswertTyp.mtBohrungOben:
                    ImgStep.Source = this.ImageProgBohrungVonUnten.Source;
                    break;
                case D.tMesswertTyp.mtBohrungUnten:
                    ImgStep.Source = this.ImageProgBohrungVonOben.Source;
                    break;
                case D.tMesswertTyp.mtWelleVonOben:
                    ImgStep.Source = this.ImageProgWelleVonOben.Source;
                    break;
                case D.tMesswertTyp.mtWelleVonUnten:
                    ImgStep.Source = this.ImageProgWelleVonUnten.Source;
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                    ImgStep.Source = this.ImageProgBohrung.Source;
                    break;
                case D.tMesswertTyp.mtDistanz:
                    ImgStep.Source = this.ImageProgCalcDistanz.Source;
                    break;
                case D.tMesswertTyp.mtSymmetrie:
                    ImgStep.Source = this.ImageProgCalcSymmetrie.Source;
                    break;
                case D.tMesswertTyp.mtNullpunkt:
                    ImgStep.Source = this.ImageProgNullpunkt.Source;

                    break;
                case D.tMesswertTyp.mtNullpunktFahrt:
                    ImgStep.Source = this.ImageProgNullpunktFahrt.Source;
                    break;
                case D.tMesswertTyp.mtBohrungMitte:
                    ImgStep.Source = this.ImageProgBohrungMitte.Source;
                    break;
            }

            Label LabelCalcIdx1 = ((Canvas)CanvasProgZeileCopy).FindName("LabelCalcIdx1") as Label;
            Label LabelCalcIdx2 = ((Canvas)CanvasProgZeileCopy).FindName("LabelCalcIdx2") as Label;
            if (Prog.MesswertTypIsCalc(MT))
            {
                if (P1.CalcIdx1 > 0)
                    LabelCalcIdx1.Content = P1.CalcIdx1.ToString("000");
                else
                {
                    LabelCalcIdx1.Content = "?";
                    LabelCalcIdx1.Foreground = Brushes.Red;
                }
                if (P1.CalcIdx2 > 0)
                    LabelCalcIdx2.Content = P1.CalcIdx2.ToString("000");
                else
                {
                    LabelCalcIdx2.Content = "?";
                    LabelCalcIdx2.Foreground = Brushes.Red;
                }
            }
            else
            {
                LabelCalcIdx1.Visibility = Visibility.Hidden;
                LabelCalcIdx2.Visibility = Visibility.Hidden;
            }
            LabelIst.Visibility = Visibility.Hidden;
            // Zero-point rows show neither a Soll nor a tolerance.
            if (MT == D.tMesswertTyp.mtNullpunktFahrt || MT == D.tMesswertTyp.mtNullpunkt)
            {
                LabelSoll.Visibility = Visibility.Hidden;
                Border BorderTolEinMesspunkt = ((Canvas)CanvasProgZeileCopy).FindName("BorderTolEinMesspunkt") as Border;
                BorderTolEinMesspunkt.Visibility = Visibility.Hidden;
            }
            else
            {
                // int.MaxValue from StepSollPosRoh means the step has no target value, so the Soll
                // label is hidden.
                if (Prog.StepSollPosRoh(P1) != int.MaxValue)
                {
                    LabelSoll.Content = DM.RohToUnitString(P1.Pos.Soll);
                }
                else
                    LabelSoll.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Fills a two-point row. Images are chosen by type, and Nut and Steg also get symmetry and
        /// distance icons for their two values. Both Ist labels are hidden, and the Soll position
        /// and Soll distance each appear only when set. It reads P2 as set by the caller.
        /// </summary>
        private void SetupCanvasZweiMesspunkte(D.tMesswertTyp MT)
        {
            Image ImgStep = ((Canvas)CanvasProgZeileCopy).FindName("ImageProgStepZweiMesspunkte") as Image;
            Image ImgPos = ((Canvas)CanvasProgZeileCopy).FindName("ImagePos") as Image;
            Label LabelIstPos = ((Canvas)CanvasProgZeileCopy).FindName("LabelIstPos") as Label;
            Label LabelSollPos = ((Canvas)CanvasProgZeileCopy).FindName("LabelSollPos") as Label;
            Image ImgAbstand = ((Canvas)CanvasProgZeileCopy).FindName("ImageAbstand") as Image;
            Label LabelIstAbstand = ((Canvas)CanvasProgZeileCopy).FindName("LabelIstAbstand") as Label;
            Label LabelSollAbstand = ((Canvas)CanvasProgZeileCopy).FindName("LabelSollAbstand") as Label;
            Label Label1 = ((Canvas)CanvasProgZeileCopy).FindName("Label1") as Label;
            Label Label2 = ((Canvas)CanvasProgZeileCopy).FindName("Label2") as Label;
            Border BorderStep = ((Canvas)CanvasProgZeileCopy).FindName("BorderZweiMesspunkte") as Border;
            BorderStep.Background = ColInActive;

            switch (MT)
            {
                case D.tMesswertTyp.mtBohrungDurchm:
                    ImgStep.Source = this.ImageProgBohrung.Source;
                    break;

                case D.tMesswertTyp.mtWelle:
                    ImgStep.Source = this.ImageProgWelle.Source;
                    break;

                case D.tMesswertTyp.mtNut:
                    ImgStep.Source = this.ImageProgNut.Source;
                    ImgPos.Source = this.ImgSymmetrie.Source;
                    ImgAbstand.Source = this.ImgDistanz.Source;
                    break;

                case D.tMesswertTyp.mtSteg:
                    ImgStep.Source = this.ImageProgSteg.Source;
                    ImgPos.Source = this.ImgSymmetrie.Source;
                    ImgAbstand.Source = this.ImgDistanz.Source;
                    break;
            }

            LabelIstPos.Visibility = Visibility.Hidden;
            LabelIstAbstand.Visibility = Visibility.Hidden;
            if (Prog.StepSollPosRoh(P2) != int.MaxValue)
                LabelSollPos.Content = DM.RohToUnitString(P2.Pos.Soll);
            else
                LabelSollPos.Visibility = Visibility.Hidden;

            if (Prog.StepSollAbstandRoh(P2) != int.MaxValue)
                LabelSollAbstand.Content = DM.RohToUnitString(P2.Abstand.Soll);
            else
                LabelSollAbstand.Visibility = Visibility.Hidden;
        }

        private void SetupCanvasDelay(object ProgStepObj)
        {
            SetupCanvasDelay(ProgStepObj, true);
        }

        /// <summary>
        /// Fills a delay row. A Stop delay shows the stop text in place of seconds; any other delay
        /// shows its DelaySek in LabelTime, the label that TimerSek_Tick later uses for the
        /// countdown.
        /// </summary>
        private void SetupCanvasDelay(object ProgStepObj, bool SetDefaults)
        {
            Image ImgStep = ((Canvas)CanvasProgZeileCopy).FindName("ImageProgStepFkt") as Image;
            Label LabelDelay = ((Canvas)CanvasProgZeileCopy).FindName("LabelDelay") as Label;
            Label LabelTime = ((Canvas)CanvasProgZeileCopy).FindName("LabelTime") as Label;
            Border BorderStep = ((Canvas)CanvasProgZeileCopy).FindName("BorderDelay") as Border;
            BorderStep.Background = ColInActive;

            LabelDelay.Visibility = Visibility.Visible;
            if (((Prog.sDelay)ProgStepObj).Stop)
            {
                LabelDelay.Content = LblTxtStop.Content;
                LabelTime.Visibility = Visibility.Hidden;
            }
            else
            {
                LabelTime.Visibility = Visibility.Visible;
                Prog.sDelay ProgStep = (Prog.sDelay)ProgStepObj;
                LabelTime.Content = ProgStep.DelaySek.ToString();
            }
        }

        private object GetCanvasTypeProgZeile()
        {
            return GetCanvasTypeProgZeile(NewMT);
        }

        /// <summary>
        /// Maps a type to its template: single-point and zero types to CanvasProgEinMesspunkt,
        /// two-point types to CanvasProgZweiMesspunkte and delays to CanvasProgDelay. Any other
        /// type falls back to the single-point template.
        /// </summary>
        private object GetCanvasTypeProgZeile(D.tMesswertTyp MT)
        {
            object Obj = CanvasProgEinMesspunkt;
            switch (MT)
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    Obj = CanvasProgEinMesspunkt;
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                    Obj = CanvasProgZweiMesspunkte;
                    break;
                case D.tMesswertTyp.mtDelay:
                    Obj = CanvasProgDelay;
                    break;
            }
            return Obj;
        }

        /// <summary>
        /// Finds the child index for a vertical position. It adds Canvas heights over every child
        /// except the last two and returns i + 1 for the first child whose running total exceeds Y
        /// minus the scroll viewer's top margin. If none does, it returns the last child index.
        /// With rows of 40 and Y − margin = 50, the totals 40 and 80 give 2.
        /// </summary>
        private int GetProgZeilePosIdx(double Y)
        {
            double h = 0;
            int ret = VisualTreeHelper.GetChildrenCount(StackPanel) - 1;
            for (int i1 = 0; i1 < VisualTreeHelper.GetChildrenCount(StackPanel) - 2; i1++)
            {
                h += StackPanel.Children[i1] as Canvas != null ?
                    ((Canvas)StackPanel.Children[i1]).Height :
                    0;
                if ((Y - ScrollViewer.Margin.Top) < h)
                {
                    ret = i1 + 1;
                    return ret;
                }
            }
            return ret;
        }

        /// <summary>
        /// Advances after a delay ends or when OK cuts one short. It evaluates calculated steps at
        /// once, calls ProgEnde when past the last step and not yet saved, and in automatic mode
        /// starts the next step.
        /// </summary>
        private void NextStep()
        {
            ActivateStep(ActStep + 1, true);
            switch (Prog.StepMessTyp(ActProgStepObj))
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtNullpunkt:
                    NeuMesswert(0);
                    break;
            }
            if (!(ActStep < Prog.LstProg.Count) && !ResultSaved)
            {
                ProgEnde();
            }
            if (!StepMode)
            {
                if (ActStep < Prog.LstProg.Count)
                    StartActProgStep(false);
            }
        }

        /// <summary>
        /// Makes NextStep the highlighted row and, with Clear set, also the current step. Indexes
        /// outside 1 to count − 1 highlight nothing, but with Clear they still set ActStep, which
        /// is how the end of the program is recorded.
        /// </summary>
        private void ActivateStep(int NextStep, bool Clear)
        {
            // Colours the old row inactive while ActBorder still refers to it. SetStepColor always
            // paints ActBorder, so this has to happen before ActBorder is reassigned below.
            if (ActStep > 0 && ActStep < Prog.LstProg.Count)
            {
                SetStepColor(ActStep, ColInActive);
            }
            if (NextStep > 0 && NextStep < Prog.LstProg.Count)
            {
                ActProgStepObj = Prog.LstProg[NextStep];

                ActCanvas = StackPanel.Children[NextStep] as Canvas;
                // Rows built from different templates name their parts differently, so each field
                // tries the names of all three templates in turn.
                ActLabel1 = ActCanvas.FindName("LabelIst") as Label;
                if (ActLabel1 == null) ActLabel1 = ActCanvas.FindName("LabelIstPos") as Label;
                if (ActLabel1 == null) ActLabel1 = ActCanvas.FindName("LabelDelay") as Label;
                ActImage1 = ActCanvas.FindName("ImagePos") as Image;
                ActLabel2 = ActCanvas.FindName("LabelIstAbstand") as Label;
                if (ActLabel2 == null) ActLabel2 = ActCanvas.FindName("LabelTime") as Label;
                ActImage2 = ActCanvas.FindName("ImageAbstand") as Image;
                ActBorder = ActCanvas.FindName("BorderEinMesspunkt") as Border;
                if (ActBorder == null) ActBorder = ActCanvas.FindName("BorderZweiMesspunkte") as Border;
                if (ActBorder == null) ActBorder = ActCanvas.FindName("BorderDelay") as Border;

                SetStepColor(NextStep, ColActive);
                // Clear hides the row's values and resets red text to black, ready for a new
                // result.
                if (Clear)
                {
                    if (ActImage1 != null)
                    {
                        ActImage1.Visibility = Visibility.Hidden;
                    }
                    if (ActLabel1 != null)
                    {
                        ActLabel1.Visibility = Visibility.Hidden;
                        ActLabel1.Foreground = Brushes.Black;
                    }
                    if (ActImage2 != null)
                    {
                        ActImage2.Visibility = Visibility.Hidden;
                    }
                    if (ActLabel2 != null)
                    {
                        ActLabel2.Visibility = Visibility.Hidden;
                        ActLabel2.Foreground = Brushes.Black;
                    }
                }
                // Scrolls so that the active row sits about 400 units below the top of the view,
                // keeping the rows before it visible.
                System.Windows.Point point = ActCanvas.TranslatePoint(new System.Windows.Point(), StackPanel);
                ScrollViewer.ScrollToVerticalOffset(point.Y - 400);
            }
            // Without Clear the row is highlighted but ActStep keeps its value; ButtonStop uses
            // this to show step 1 while leaving ActStep at 0.
            if (Clear) ActStep = NextStep;
        }

        /// <summary>
        /// Paints ActBorder, not the border of Step; Step is only checked against the child count.
        /// </summary>
        private void SetStepColor(int Step, System.Windows.Media.Brush Color)
        {
            if (Step < VisualTreeHelper.GetChildrenCount(StackPanel))
            {
                ActBorder.Background = Color;
            }
        }

        /// <summary>
        /// Runs one step per press. When ActStep is 1 or less a new run begins: zero points are
        /// reset, results cleared, and ActivateStep walks from the last step down to 1, so each row
        /// loses its old values and step 1 ends up current.
        /// </summary>
        private void ButtonStep_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!(ActStep > 1))
            {
                D.ResetNullpunkte();
                LstMesswerte.Clear();
                ResultSaved = false;    // ein neuer Lauf
                for (int i1 = Prog.LstProg.Count - 1; i1 > 0; i1--) ActivateStep(i1, true);
            }

            // After a Stop delay the press first moves past it, though never beyond the last step.
            if (Stopped)
            {
                if (ActStep < Prog.LstProg.Count - 1)
                    ActivateStep(ActStep + 1, true);
            }

            StepMode = true;
            ProgRunning = true;
            // While Abl is inside a Steg or Welle task and waiting between its probes, the press
            // only releases that wait and stops the blinking; it starts no new step.
            if (Abl.AktMessaufgabe == Abl.tMessaufgabe.maSteg || Abl.AktMessaufgabe == Abl.tMessaufgabe.maWelle)
            {
                if (Abl.MessaufgabeStepWait)
                {
                    Abl.MessaufgabeStepWait = false;
                    D.ResetBlinkButton();
                }
            }
            else
            {
                StartActProgStep(true);
            }
            Stopped = false;
        }

        /// <summary>
        /// Prepares a run exactly as ButtonStep does, but in automatic mode. A Bohrungsmittelpunkt
        /// task that is waiting for confirmation is handed to Abl now instead of starting the step
        /// again.
        /// </summary>
        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!(ActStep > 1))
            {
                D.ResetNullpunkte();
                LstMesswerte.Clear();
                ResultSaved = false;    // ein neuer Lauf
                for (int i1 = Prog.LstProg.Count - 1; i1 > 0; i1--) ActivateStep(i1, true);
            }
                
            if (Stopped)
            {
                if (ActStep < Prog.LstProg.Count - 1)
                    ActivateStep(ActStep + 1,true);
            }

            ButtonStop.IsEnabled = true;
            StepMode = false;
            ProgRunning = true;
            D.ResetBlinkButton();
            if (WaitMessaufgabe == Abl.tMessaufgabe.maBohrungsMittelpunkt)
            {
                Abl.NextMessaufgabe = WaitMessaufgabe;
                WaitMessaufgabe = Abl.tMessaufgabe.maNone;
                Measuring = true;
            }
            else
            if (Abl.AktMessaufgabe == Abl.tMessaufgabe.maSteg || Abl.AktMessaufgabe == Abl.tMessaufgabe.maWelle)
            {
                if (Abl.MessaufgabeStepWait)
                {
                    Abl.MessaufgabeStepWait = false;
                }
            }
            else
            {
                StartActProgStep(true);
            }
            Stopped = false;
        }

        /// <summary>
        /// Starts the current step unless paused; when past the last step it only disables Pause.
        /// ButtonWahl is only passed on to the recursive call.
        /// </summary>
        private void StartActProgStep(bool ButtonWahl)
        {
            if (Pause)
                return;

            if (ActStep < Prog.LstProg.Count)
            {
                Abl.tMessaufgabe Messaufgabe = Prog.StepMessaufgabe(Prog.LstProg[ActStep]);
                ButtonStop.IsEnabled = true;
                // Steps without a probing task are handled here. Calculated steps run at once, and
                // a delay starts a countdown or stops the run. Any other step is skipped by
                // recursing into the next one, except the last step.
                if (Messaufgabe == Abl.tMessaufgabe.maNone)
                {
                    D.tMesswertTyp MT = Prog.StepMessTyp(Prog.LstProg[ActStep]);
                    switch (MT)
                    {
                        case D.tMesswertTyp.mtNullpunkt:
                        case D.tMesswertTyp.mtDistanz:
                        case D.tMesswertTyp.mtSymmetrie:
                            NeuMesswert(0);
                            break;
                        case D.tMesswertTyp.mtDelay:
                            if (((Prog.sDelay)Prog.LstProg[ActStep]).Stop)
                            {
                                Stopped = true;
                                ButtonZurück.IsEnabled = true;
                            }
                            else if (DelaySeks < 0)
                                DelaySeks = (int)((Prog.sDelay)Prog.LstProg[ActStep]).DelaySek + 1;
                            break;
                        default:
                            if (ActStep < Prog.LstProg.Count - 1)
                            {
                                ActivateStep(ActStep + 1, true);
                                StartActProgStep(ButtonWahl);
                            }
                            break;
                    }
                }
                else
                {
                    // For a probing step, Back is disabled and Pause is enabled only in automatic
                    // mode. The value label is shown in black for the live position.
                    ButtonZurück.IsEnabled = false;
                    ButtonPause.IsEnabled = !StepMode;
                    if (ActImage1 != null) ActImage1.Visibility = Visibility.Hidden;
                    ActLabel1.Visibility = Visibility.Visible;
                    ActLabel1.Foreground = Brushes.Black;

                    // ActLabel2 is reset only when the row has a second image, which leaves the
                    // time label of a delay row alone.
                    if (ActImage2 != null)
                    {
                        ActImage2.Visibility = Visibility.Hidden;
                        ActLabel2.Visibility = Visibility.Hidden;
                        ActLabel2.Foreground = Brushes.Black;
                    }

                    // The task waits in WaitMessaufgabe until WarteOderStarte, the timer, a
                    // finished travel or a button press hands it to Abl.
                    WaitMessaufgabe = Messaufgabe;
                    WarteOderStarte();
                }
            }
            else
                ButtonPause.IsEnabled = false;
        }

        /// <summary>
        /// Either starts a dwell countdown, which TimerSek_Tick ends, or goes straight to
        /// ZielFahrt. A dwell applies when one is configured, from the second step on, and not
        /// right after a Stop. Without a target travel, a Bohrungsmittelpunkt task waits for the
        /// blinking button and any other task goes to Abl.
        /// </summary>
        private void WarteOderStarte()
        {
            if  (D.ProgVerweilzeit != D.tProgVerweilzeit.pvNull && ActStep > 1 && !Stopped)
            {
                // The countdown is the configured entry's Ticks divided by 1000 with integer
                // division, so 3000 gives 3 and 2500 gives 2.
                DelaySeks = D.aProgVerweilzeit[((int)D.ProgVerweilzeit)].Ticks / 1000;
                // Clears the value label so that TimerSek_Tick's remaining count replaces the last
                // position.
                ActLabel1.Content = "";
                Measuring = false;
            }
            else
            {
                if (!ZielFahrt()) 
                {
                    if (WaitMessaufgabe == Abl.tMessaufgabe.maBohrungsMittelpunkt)
                    {
                        SetBlinkButtonWeiter();
                    }
                    else
                    {
                        Abl.NextMessaufgabe = WaitMessaufgabe;
                        WaitMessaufgabe = Abl.tMessaufgabe.maNone;
                        Measuring = true;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a travel to the step's target position when the step has a Sollwert and a travel
        /// speed is configured, and returns true. The step's own task then stays pending until
        /// ZielpunktReady. Otherwise it changes nothing and returns false.
        /// </summary>
        private bool ZielFahrt()
        {
            if (Prog.StepSollwert(ActStep) != int.MaxValue && D.ProgVerfahrGeschw != D.tProgVerfahrGeschw.pgNull)
            {
                Abl.ZielPunktPosRoh = Prog.StepSollPosRoh(Prog.LstProg[ActStep]);
                Abl.ZielPunktGeschw = (byte)D.aProgVerfahrGeschw[((int)D.ProgVerfahrGeschw)].Geschw;
                Abl.NextMessaufgabe = Abl.tMessaufgabe.maZielPunkt;
                Measuring = true;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Undoes the last step. If results were already saved, their report files are deleted. If
        /// they went into the global list, as many entries are removed from its front as
        /// SaveLstMesswerte inserted there, and the list is saved again.
        /// </summary>
        private void ButtonZurück_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (ResultSaved)
            {
                if (PH.SaveAs == Prog.tSave.sTxt || PH.SaveAs == Prog.tSave.sTxtPdf)
                    System.IO.File.Delete(ResultFName + ".TXT");
                if (PH.SaveAs == Prog.tSave.sPdf || PH.SaveAs == Prog.tSave.sTxtPdf)
                    System.IO.File.Delete(ResultFName + ".PDF");

                if (PH.SaveInMwList)
                {
                    for (int i = 0; i < LstMesswerte.Count; i++)
                    {
                        D.LstMesswerte.RemoveAt(0);
                    }
                    D.SaveLstMesswerte(true);
                    App.AppWindow.DataGridRefresh();
                }
                ResultSaved = false;
            }
            // Steps back at least once and keeps going back over steps without a probing task
            // until a probing step or step 1 is reached. On the way it removes the result each
            // revisited step had added. Going back from the end over a Distanz step to a probing
            // step, for example, revisits both steps.
            if (ActStep > 1)
            {
                DelaySeks = -1;
                do
                {
                    ActivateStep(ActStep - 1, true);
                    D.tMesswertTyp MT = Prog.StepMessTyp(Prog.LstProg[ActStep]);   // Schritte, die einen Messwert in die Liste gelegt haben
                    if (MT != D.tMesswertTyp.mtNullpunktFahrt && (Prog.StepIsMesswert(Prog.LstProg[ActStep]) || MT == D.tMesswertTyp.mtDistanz || MT == D.tMesswertTyp.mtSymmetrie))
                    {
                        LstMesswerte.RemoveAt(LstMesswerte.Count - 1);
                    }
                                                
                } while (Prog.StepMessaufgabe(Prog.LstProg[ActStep]) == Abl.tMessaufgabe.maNone && ActStep > 1);
                
            }
            // Afterwards the run is idle: Start and Step are available again and Pause is off.
            App.AppWindow.ButtonOk.IsEnabled = LstMesswerte.Count > 0;
            ButtonZurück.IsEnabled = ActStep > 0;
            ButtonStart.IsEnabled = true;
            ButtonStep.IsEnabled = true;
            Pause = false;
            D.ShowButtonAktive(ButtonPause, Pause, false);
            ButtonPause.IsEnabled = false;
        }

        /// <summary>
        /// Toggles Pause during an automatic run, or ends an existing pause. Resuming restarts the
        /// current step unless a countdown is still pending, which TimerSek_Tick then continues.
        /// </summary>
        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if ((ProgRunning && !StepMode) || Pause)
            {
                Pause = !Pause;
                D.ShowButtonAktive(ButtonPause, Pause, false);
                if (!Pause)
                {
                    if (DelaySeks < 0)
                        StartActProgStep(false);
                }
            }
        }

        /// <summary>
        /// Aborts Abl and any countdown. If the run had passed its last step, step 1 is highlighted
        /// while ActStep becomes 0, so the next Start or Step press begins a new run.
        /// </summary>
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            ProgRunning = false;
            Measuring = false;
            Abl.Abort();
            DelaySeks = -1;
            if (!(ActStep < Prog.LstProg.Count))
            {
                ActStep = 0;
                ActivateStep(1, false);
            }
            ButtonZurück.IsEnabled = ActStep > 0;
            ButtonStart.IsEnabled = true;
            ButtonStep.IsEnabled = true;
            ButtonStop.IsEnabled = false;
            Pause = false;
            D.ShowButtonAktive(ButtonPause, Pause, false);
            ButtonPause.IsEnabled = false;
        }

        /// <summary>
        /// Writes a tab-separated report: a title line with the Nennmass, Toleranz and Abweichung
        /// texts, then one line per result with its id and formatted value, followed by Soll,
        /// tolerances and deviation where tolerance checking is on. The list passed in is sorted in
        /// place by Messwert's own ordering, so ProgEnde's call reorders LstMesswerte.
        /// </summary>
        public void SaveToTXT(string FileName, List<Messwert> LstMw)
        {
            System.IO.StreamWriter w =
                    System.IO.File.CreateText(FileName);

            LstMw.Sort();

            using (w)
            {
                w.Write("\t");
                w.Write("\t");
                w.Write("\t");
                w.Write(LblTxtNennmass.Content.ToString());
                w.Write("\t");
                w.Write(LblTxtToleranz.Content.ToString());
                w.Write("\t");
                w.Write("\t");
                w.Write(LblTxtAbweichung.Content.ToString());
                w.WriteLine("");


                for (int i1 = 0; i1 < LstMw.Count; i1++)
                {
                    w.Write(LstMw[i1].sId);
                    w.Write("\t");
                    w.Write(LstMw[i1].sValue1Func(true, D.tSendDest.Export, true, false));
                    w.Write("\t");
                    if (LstMw[i1].ProgStep is Prog.sEinMesspunktNeu)
                    {
                        P1 = (Prog.sEinMesspunktNeu)LstMw[i1].ProgStep;
                        SaveSollUndTolToTxt(w, P1.Pos);
                        // Calculated steps add their referenced rows as [iii/jjj], with ? for an
                        // index of 0 or less.
                        if (Prog.MesswertTypIsCalc(P1.MesswertTyp))
                        {
                            w.Write("\t");
                            string s = "[";
                            if (P1.CalcIdx1 > 0)
                                s += P1.CalcIdx1.ToString("000");
                            else
                            {
                                s += "?";
                            }
                            s += "/";
                            if (P1.CalcIdx2 > 0)
                                s += P1.CalcIdx2.ToString("000");
                            else
                            {
                                s += "?";
                            }
                            s += "]";
                            w.Write(s);
                        }

                    }
                    else
                    if (LstMw[i1].ProgStep is Prog.sZweiMesspunkte)
                    {
                        Prog.sZweiMesspunkte ZweiMp = (Prog.sZweiMesspunkte)LstMw[i1].ProgStep;
                        SaveSollUndTolToTxt(w, ZweiMp.Pos);

                        // Two-point results get a second line for the distance, but only when
                        // sValue2Func returns text.
                        string Abstand = LstMw[i1].sValue2Func(D.tSendDest.Export, out _);
                        if (Abstand != "")
                        {
                            w.WriteLine("");
                            w.Write("\t");
                            w.Write(Abstand);
                            w.Write("\t");
                            SaveSollUndTolToTxt(w, ZweiMp.Abstand);
                        }

                    }
                    w.WriteLine("");
                }
            }
            w.Close();
        }

        /// <summary>
        /// Writes nothing when tolerance checking is off for the point. Otherwise it writes Soll,
        /// lower and upper tolerance and Ist minus Soll; Soll 1000 and Ist 1012 give 12 raw units
        /// before conversion.
        /// </summary>
        public void SaveSollUndTolToTxt(System.IO.StreamWriter w, Prog.sMessPunkt MessPunkt)
        {
            if (MessPunkt.TolArt != D.tTolArt.taOff)
            {
                w.Write(DM.RohToUnitString(MessPunkt.Soll));
                w.Write("\t");
                w.Write(Prog.TolUnten_UnitStr(MessPunkt));
                w.Write("\t");
                w.Write(Prog.TolOben_UnitStr(MessPunkt));
                w.Write("\t");
                w.Write(DM.RohToUnitString(MessPunkt.Ist-MessPunkt.Soll));
            }
        }

        /// <summary>
        /// Builds a PDF report: a first page with a title, the results grid, then a border and a
        /// footer with the page number on every page. DoShow opens the file after saving.
        /// </summary>
        public void SaveToPDF(string FileName, List<Messwert> LstMw, bool Selection, bool DoShow)
        {
            Pdf = new Pdf();
            Pdf.LstContents.Clear();
            Pdf.LstContents.Add(Pdf.CreateDocument(false, FileName));
            Pdf.Contents.SaveGraphicsState();
            Pdf.KopfSeite1(LblHeader.Content.ToString() + " - " + Prog.ProgName);
            Pdf.Contents.RestoreGraphicsState();

            // Sorts a copy so that the caller's list keeps its order.
            List<Messwert> TmpLstMwData = new List<Messwert>();
            bool PrintIsOk = true;
            for (int ind = 0; ind < LstMw.Count; ind++)
                TmpLstMwData.Add(LstMw[ind]);
            TmpLstMwData.Sort();

            if (PrintIsOk)
            {
                PdfDataGrid(Selection, TmpLstMwData);

                // PdfDataGrid may have added pages, so the footer is drawn on each page in
                // LstContents, numbered from 1.
                for (int pageInd = 0; pageInd < Pdf.LstContents.Count; pageInd++)
                {
                    Pdf.Contents = Pdf.LstContents[pageInd];
                    Pdf.RandPlusFussZeile(LblHeader.Content.ToString() + " - " + Prog.ProgName, pageInd + 1);
                }

                Pdf.SaveDocument();
                if (DoShow)
                    D.ShowFile(FileName);
            }
        }

        /// <summary>
        /// Vertical drawing cursor shared by PdfDataGrid and its helpers; it decreases as rows are
        /// drawn.
        /// </summary>
        private double y;
        /// <summary>
        /// Draws one block per result: 12 units high, or 24 for a two-point result with a second
        /// value. Page 1 starts at y 203, and the header takes 13, so the first row sits at 190 and
        /// the next at 178.
        /// </summary>
        public void PdfDataGrid(bool Selection, List<Messwert> LstMwDataSend)
        {
            y = 203;
            PdfDrawHeader();

            for (int ind = 0; ind < LstMwDataSend.Count; ind++)
            {
                // A new page starts at y 288 when less than 24 remains for a two-point result or
                // less than 12 for a single-point one. Results of other step kinds never start a
                // page.
                if ((LstMwDataSend[ind].ProgStep is Prog.sZweiMesspunkte && y < 24) ||
                    ((LstMwDataSend[ind].ProgStep is Prog.sEinMesspunktNeu && y < 12)))
                {
                    Pdf.LstContents.Add(Pdf.AddPage(false));
                    y = 288;
                    PdfDrawHeader();
                }

                Pdf.DrawText(12.5, y + 3.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left,
                    LstMwDataSend[ind].sId);

                // Image1
                if (LstMwDataSend[ind].Image1 != null)
                {
                    Pdf.DrawImagefromUri(22, y, 10, 10,
                        LstMwDataSend[ind].Image1);
                }

                // Value1 - Ist
                Pdf.DrawText(69, y + 3.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                    LstMwDataSend[ind].sValue1Func(true, D.tSendDest.PDF, true, false));
                Pdf.DrawSenkr(70, y - 1, y + 11, 0.4, System.Drawing.Color.Black, null);

                if (LstMwDataSend[ind].ProgStep is Prog.sEinMesspunktNeu)
                {
                    Prog.sEinMesspunktNeu EinMp = (Prog.sEinMesspunktNeu)LstMwDataSend[ind].ProgStep;

                    // Calculated steps show their two referenced row numbers stacked in a narrow
                    // column, red when unset.
                    if (Prog.MesswertTypIsCalc(EinMp.MesswertTyp))
                    {
                        string s = "";
                        System.Drawing.Color colorUnit = System.Drawing.Color.Black;
                        if (EinMp.CalcIdx1 > 0)
                            s = EinMp.CalcIdx1.ToString("000");
                        else
                        {
                            s = "?";
                            colorUnit = System.Drawing.Color.Red;
                        }
                        Pdf.DrawText(41, y + 6.5, 14, Pdf.FontNormal,
                            colorUnit, PdfFileWriter.TextJustify.Right, s);

                        colorUnit = System.Drawing.Color.Black;
                        if (EinMp.CalcIdx2 > 0)
                            s = EinMp.CalcIdx2.ToString("000");
                        else
                        {
                            s = "?";
                            colorUnit = System.Drawing.Color.Red;
                        }
                        Pdf.DrawText(41, y + 0.5, 14, Pdf.FontNormal, colorUnit, PdfFileWriter.TextJustify.Right,
                            s);
                        Pdf.DrawSenkr(42, y - 1, y + 11, 0.4, System.Drawing.Color.Black, null);
                    }
                    PdfDrawSollUndTol(EinMp.Pos);
                }
                else
                if (LstMwDataSend[ind].ProgStep is Prog.sZweiMesspunkte)
                {
                    Prog.sZweiMesspunkte ZweiMp = (Prog.sZweiMesspunkte)LstMwDataSend[ind].ProgStep;
                    PdfDrawSollUndTol(ZweiMp.Pos);

                    string Value2 = LstMwDataSend[ind].sValue2Func(D.tSendDest.PDF, out _);
                    if (Value2 != "")
                    {
                        y -= 12;
                        // Image2
                        if (LstMwDataSend[ind].Image2 != null)
                        {
                            Pdf.DrawImagefromUri(22, y, 10, 10,
                                LstMwDataSend[ind].Image2);
                        }

                        // Value2
                        Pdf.DrawText(69, y + 3.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                            Value2);
                        Pdf.DrawSenkr(70, y - 1, y + 11, 0.4, System.Drawing.Color.Black, null);

                        PdfDrawSollUndTol(ZweiMp.Abstand);
                    }
                }
                // The separator line is drawn only when the next row would still fit above 12.
                y -= 4;
                if (y - 8 >= 12)
                    Pdf.DrawWaagr(10, 205, y + 3, 0.2, System.Drawing.Color.Black, null);
                y -= 8;
            }
        }

        /// <summary>
        /// Column titles Messwert, Nennmass, Abweichung and Toleranz are centred at x 57, 84, 111
        /// and 138, with dividers at 70, 98, 125 and 152 to match the row columns; y then moves
        /// down by 13.
        /// </summary>
        public void PdfDrawHeader()
        {
            Pdf.DrawWaagr(10, 205, y - 2, 0.2, System.Drawing.Color.Black, null);
            Pdf.DrawText(57, y - 0.5, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center,
                LblTxtMesswert.Content.ToString());
            Pdf.DrawSenkr(70, y - 2, y + 4, 0.4, System.Drawing.Color.Black, null);

            Pdf.DrawText(84, y - 0.5, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center,
                LblTxtNennmass.Content.ToString());
            Pdf.DrawSenkr(98, y - 2, y + 4, 0.2, System.Drawing.Color.Black, null);

            Pdf.DrawText(111, y - 0.5, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center,
                LblTxtAbweichung.Content.ToString());
            Pdf.DrawSenkr(125, y - 2, y + 4, 0.2, System.Drawing.Color.Black, null);

            Pdf.DrawText(138, y - 0.5, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center,
                LblTxtToleranz.Content.ToString());
            Pdf.DrawSenkr(152, y - 2, y + 4, 0.2, System.Drawing.Color.Black, null);

            y -= 13;
        }

        /// <summary>
        /// Draws Soll, deviation and the upper and lower tolerance (stacked) in the columns right
        /// of the value. A tolerance bar between x 152.5 and 204.5 follows only when tolerance
        /// checking is on and both Soll and Ist are set.
        /// </summary>
        public void PdfDrawSollUndTol(Prog.sMessPunkt MessPunkt)
        {
            Pdf.DrawSenkr(98, y - 1, y + 11, 0.2, System.Drawing.Color.Black, null);
            Pdf.DrawSenkr(125, y - 1, y + 11, 0.2, System.Drawing.Color.Black, null);
            Pdf.DrawSenkr(152, y - 1, y + 11, 0.2, System.Drawing.Color.Black, null);
            Pdf.DrawText(97, y + 3.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                DM.RohToUnitString(MessPunkt.Soll));


            Pdf.DrawText(124, y + 3.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                DM.RohToUnitString(Prog.Abweichung(MessPunkt)));

            Pdf.DrawText(151, y + 6.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                Prog.TolDeltaOben_UnitStr(MessPunkt));
            Pdf.DrawText(151, y + 0.5, 14, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right,
                Prog.TolDeltaUnten_UnitStr(MessPunkt));

            if (MessPunkt.TolArt != D.tTolArt.taOff &&
                MessPunkt.Soll != int.MaxValue && MessPunkt.Ist != int.MaxValue)
            {
                DrawBar(MessPunkt, 152.5, 204.5, y + 8, y + 2);
            }
        }

        /// <summary>
        /// Scales lower limit, upper limit, Soll and Ist between their smallest and largest value
        /// onto the inner range XL + 3 to XR − 3. With XL 152.5 and XR 204.5 that range is 155.5 to
        /// 201.5. Limits 9.9 and 10.1 with Soll 10.0 and Ist 10.05 then map to 155.5, 201.5, 178.5
        /// and 190.
        /// </summary>
        public void DrawBar(Prog.sMessPunkt MessPunkt, double XL, double XR, double YO, double YU)
        {
            double MiddleXL = XL + 3;
            double MiddleXR = XR - 3;
            double TolUn = Prog.TolUnten_Unit(MessPunkt);
            double TolOb = Prog.TolOben_Unit(MessPunkt);
            double Soll = DM.RohToUnit(MessPunkt.Soll);
            double Ist = DM.RohToUnit(MessPunkt.Ist);
            // diff is the smallest of the four values and max the largest, so every mark lands
            // inside the bar.
            double diff = TolUn;
            if (TolOb < diff) diff = TolOb;
            if (Soll < diff) diff = Soll;
            if (Ist < diff) diff = Ist;

            double max = TolUn;
            if (TolOb > max) max = TolOb;
            if (Soll > max) max = Soll;
            if (Ist > max) max = Ist;

            double XTolUn = MiddleXL + (TolUn - diff) / (max - diff) * (MiddleXR - MiddleXL);
            double XTolOb = MiddleXL + (TolOb - diff) / (max - diff) * (MiddleXR - MiddleXL);
            double XSoll = MiddleXL + (Soll - diff) / (max - diff) * (MiddleXR - MiddleXL);
            double XIst = MiddleXL + (Ist - diff) / (max - diff) * (MiddleXR - MiddleXL);

            // Out of tolerance, the areas outside the tolerance band are filled red; the band
            // itself is always green.
            if (!Prog.TolOk(MessPunkt))
            {
                Pdf.DrawRectangle(XL, YU, XTolUn - XL, YO - YU, System.Drawing.Color.Red, System.Drawing.Color.Red,
                    PdfFileWriter.PaintOp.Fill);
                Pdf.DrawRectangle(XTolOb, YU, XR - XTolOb, YO - YU, System.Drawing.Color.Red, System.Drawing.Color.Red,
                    PdfFileWriter.PaintOp.Fill);
            }
            Pdf.DrawRectangle(XTolUn, YU, XTolOb - XTolUn, YO - YU, System.Drawing.Color.Lime, System.Drawing.Color.Lime,
                PdfFileWriter.PaintOp.Fill);

            Pdf.DrawWaagr(XL, XR, YO, 0.2, System.Drawing.Color.Gray, null);
            Pdf.DrawWaagr(XL, XR, YU, 0.2, System.Drawing.Color.Gray, null);

            Pdf.DrawSenkr(XTolUn, YO, YU, 0.2, System.Drawing.Color.Black, null);
            Pdf.DrawSenkr(XTolOb, YO, YU, 0.2, System.Drawing.Color.Black, null);

            // The Soll mark is thicker and reaches 1 unit past both edges, so it stays visible
            // when Ist lies on it.
            Pdf.DrawSenkr(XSoll, YO+1, YU-1, 0.4, System.Drawing.Color.Black, null);
            Pdf.DrawSenkr(XIst, YO, YU, 0.3, System.Drawing.Color.Black, null);

            System.Drawing.Color col;
            if (Prog.TolOk(MessPunkt))
                col = System.Drawing.Color.Lime;
            else
                col = System.Drawing.Color.Red;

            // Small triangles on the top and bottom edges point at the Ist position, filled green
            // inside tolerance and red outside.
            System.Drawing.PointF[] Points = { new System.Drawing.PointF((float)XIst, (float)YO),
                                              new System.Drawing.PointF((float)XIst - 1, (float)YO + 2),
                                              new System.Drawing.PointF((float)XIst       + 1, (float)YO + 2),
                                              new System.Drawing.PointF((float)XIst, (float)YO) };
            Pdf.DrawPolygon(Points, PdfFileWriter.PaintOp.CloseFillStroke, 0.2,
                System.Drawing.Color.Black, col, null);

            System.Drawing.PointF[] Points1 = { new System.Drawing.PointF((float)XIst, (float)YU),
                                              new System.Drawing.PointF((float)XIst - 1, (float)YU - 2),
                                              new System.Drawing.PointF((float)XIst       + 1, (float)YU - 2),
                                              new System.Drawing.PointF((float)XIst, (float)YU) };
            Pdf.DrawPolygon(Points1, PdfFileWriter.PaintOp.CloseFillStroke, 0.2,
                System.Drawing.Color.Black, col, null);
        }

        /// <summary>
        /// Only feeds D.ShowHelp's help mode; otherwise a click here does nothing.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            { }
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            { }
        }

        private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            { }
        }

        /// <summary>
        /// Configured seconds of a delay step that has just ended; the next TimerSek_Tick writes it
        /// into DelayLabel and sets it back to 0.
        /// </summary>
        private int DelayStartSeks = 0;
    }
}
