/*
 * Runs the probe calibration animation on a WPF page and collects its measured positions. Each
 * start button picks a procedure (taNut, taSteg, taDoppel or taKegel), resets the images, sets the
 * first Abl.NextAblauf and starts a 10 ms DispatcherTimer. Timer_Tick is a state machine keyed by
 * TasterAction, KalibStep and KalibSubStep. Once Abl.Ready() returns true, it stores Abl.AntastPos
 * and requests the next Abl sequence; otherwise it sets up an image move through MoveComp,
 * MoveDir, MoveDelta and MoveDestPos, which DoMoveComp steps until it sets MoveReady. Finished
 * procedures write D.TasterDurchmesser or D.TasterAbstand, and the public Handle and Close methods
 * abort the run, keep the results or roll them back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;

namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für PageTasterkalib.xaml
    /// </summary>
    public partial class PageTasterkalib : Page
    {
        /// <summary>
        /// Win32 PostMessage queues the message for the window and returns without waiting for it
        /// to be handled, so the timer never blocks on the main window. Every message number posted
        /// here is 32768 or above, which is the WM_APP range Windows leaves for application-defined
        /// messages.
        /// </summary>
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, int wparam, int lparam);

        /// <summary>
        /// Static, so it is shared by every instance of the page. The constructor replaces it with
        /// a new timer wired to that instance's Timer_Tick. DispatcherTimer raises Tick on the
        /// dispatcher thread, so Timer_Tick can change the images directly.
        /// </summary>
        private static DispatcherTimer TimerKalib = new DispatcherTimer();

        public enum tMoveComp
        {
            mcNone,
            mcTaster,
            mcDoppelTaster,
            mcKegeltaster,
            mcEinmessblock,
            EnumCount
        };
        /// <summary>
        /// Read by DoMoveComp on each call. mcNone, the start value, and EnumCount match no case
        /// there, so DoMoveComp then moves nothing and leaves MoveReady unchanged.
        /// </summary>
        public tMoveComp MoveComp = tMoveComp.mcNone;

        public enum tMoveDir
        {
            mdLeft,
            mdRight,
            mdUp,
            mdDown,
            EnumCount
        };
        /// <summary>
        /// DoMoveComp tests only mdLeft and mdRight for mcEinmessblock and only mdUp and mdDown for
        /// the probe images. Any other pairing fails the move test, so MoveReady is set on the
        /// first call without moving anything.
        /// </summary>
        public tMoveDir MoveDir = tMoveDir.mdLeft;
        /// <summary>
        /// Fixed distance from the upper to the lower double-probe image, taken from the XAML
        /// layout in the constructor. Reset and DoMoveComp add it to the upper image's margin so
        /// the two images move as one pair.
        /// </summary>
        private double DoppelOffsetX;
        private double DoppelOffsetY;
        /// <summary>
        /// Layout position of ImgTaster, captured before Reset first moves anything. Reset returns
        /// both ImgTaster and the upper double-probe image to this point.
        /// </summary>
        private double TasterStartX;
        private double TasterStartY;

        public enum tTasterAction
        {
            taNone,
            taNut,
            taSteg,
            taDoppel,
            taKegel,
            EnumCount
        };
        /// <summary>
        /// Active procedure. taNone means idle: the start buttons only begin a run when it is
        /// taNone, and HandleCancel returns true in that state.
        /// </summary>
        public tTasterAction TasterAction = tTasterAction.taNone;
        /// <summary>
        /// Set only when a procedure finishes in Timer_Tick or when HandleOk accepts the cone
        /// entry. CloseOk reads it to decide D.DoppeltasterAktiv.
        /// </summary>
        public tTasterAction LastTasterAction = tTasterAction.taNone;

        /// <summary>
        /// Phase within the active procedure, set to 1 by the start buttons. In the taNut branch,
        /// odd steps take the upper readings and even steps the lower ones; taSteg and taDoppel add
        /// repositioning phases between readings.
        /// </summary>
        public int KalibStep = 0;
        /// <summary>
        /// Position within the image-move sequence of the current KalibStep. It returns to 0
        /// whenever KalibStep advances, so the next phase starts by setting up its first move.
        /// </summary>
        public int KalibSubStep = 0;
        /// <summary>
        /// Incremented at the top of every tick and zeroed when a move ends. The pause substeps
        /// increment it a second time and compare it with 5.
        /// </summary>
        public int TickCnt = 0;
        /// <summary>
        /// False while a move set up by Timer_Tick is unfinished. DoMoveComp sets it true on
        /// reaching the target, and Timer_Tick forces it true when a reading completes a step.
        /// </summary>
        public bool MoveReady = true;
        /// <summary>
        /// Signed pixels added to the moved margin on each DoMoveComp call. It must be negative for
        /// mdLeft and mdUp and positive for mdRight and mdDown. Otherwise the margin drifts away
        /// from MoveDestPos and MoveReady never turns true.
        /// </summary>
        public int MoveDelta = 0;
        /// <summary>
        /// Target margin in pixels: Left for ImgEinmessblock, Top for the probe images.
        /// </summary>
        public int MoveDestPos = 0;
        /// <summary>
        /// Upper readings taken from Abl.AntastPos, averaged in pairs with integer division.
        /// taDoppel overwrites them after its diameter phase to measure the probe distance.
        /// </summary>
        public int[] AntastPosOben = new int[4];
        /// <summary>
        /// Lower readings, filled and averaged like AntastPosOben.
        /// </summary>
        public int[] AntastPosUnten = new int[4];

        private Action EmptyDelegate = delegate () { };

        /// <summary>
        /// D's values captured once, when the page is constructed. CloseCancel restores these
        /// values, which discards every result written while the page existed, not only the last
        /// run's.
        /// </summary>
        public int TasterDurchmesserMem = D.TasterDurchmesser;
        public int TasterAbstandMem = D.TasterAbstand;

        /// <summary>
        /// Scratch copy for margin edits. Thickness is a struct, so each Margin is read into it,
        /// changed and assigned back; changing the copy alone would not move the element.
        /// </summary>
        private Thickness margin;

        /// <summary>
        /// Hides the cone-diameter entry and records the layout offsets and start point before
        /// Reset uses them. It then creates the calibration timer and calls Reset, so a new page
        /// starts idle with the timer stopped.
        /// </summary>
        public PageTasterkalib()
        {
            InitializeComponent();

            CanvasEingabe.Visibility = Visibility.Hidden;
            // Must run before Reset, which moves the images. Reading after Reset would capture the
            // reset positions instead of the designed layout.
            DoppelOffsetX = ImgDoppeltasterUnten.Margin.Left - ImgDoppeltasterOben.Margin.Left;
            DoppelOffsetY = ImgDoppeltasterUnten.Margin.Top - ImgDoppeltasterOben.Margin.Top;
            TasterStartX = ImgTaster.Margin.Left;
            TasterStartY = ImgTaster.Margin.Top;

            TimerKalib = new DispatcherTimer();
            TimerKalib.Tick += new EventHandler(Timer_Tick);
            // TimeSpan(days, hours, minutes, seconds, milliseconds), giving a 10 ms tick.
            TimerKalib.Interval = new TimeSpan(0, 0, 0, 0, 10);

            Reset();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, 0);
        }

        /// <summary>
        /// Returns the page to idle without touching KalibStep or KalibSubStep. It hides the probe
        /// images, puts the calibration block at Left 60 and the probes at the captured start
        /// point, clears both D value displays, posts message 32768 and stops the timer.
        /// ImgEinmessblock stays as visible as it was.
        /// </summary>
        public void Reset()
        {
            TasterAction = tTasterAction.taNone;

            ImgTaster.Visibility = Visibility.Hidden;
            ImgDoppeltasterOben.Visibility = Visibility.Hidden;
            ImgDoppeltasterUnten.Visibility = Visibility.Hidden;
            ImgKegelTaster.Visibility = Visibility.Hidden;
            ImgKegelTaster.Visibility = Visibility.Hidden;
            ImgSymbolNullpunktBasis.Visibility = Visibility.Hidden;

            margin = ImgEinmessblock.Margin; margin.Left = 60; ImgEinmessblock.Margin = margin;
            margin = ImgTaster.Margin;
            margin.Left = TasterStartX;
            margin.Top = TasterStartY;
            ImgTaster.Margin = margin;
            // The upper double-probe image goes to ImgTaster's start point, not its own layout
            // position. The lower image is then placed by the stored offset so the pair keeps its
            // shape.
            margin = ImgDoppeltasterOben.Margin;
            margin.Left = TasterStartX;
            margin.Top = TasterStartY;
            ImgDoppeltasterOben.Margin = margin;
            margin = ImgDoppeltasterUnten.Margin;
            margin.Left = ImgDoppeltasterOben.Margin.Left + DoppelOffsetX;
            margin.Top = ImgDoppeltasterOben.Margin.Top + DoppelOffsetY;
            ImgDoppeltasterUnten.Margin = margin;

            D.WertAnzeigeOben = D.tWertAnzeigeOben.waNone;
            D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;

            PostMessage(App.AppWindowHandle, 32768, 0, 0);

            StopTimer();
        }

        /// <summary>
        /// Returns true when no procedure is active, after only closing the numeric keypad and the
        /// entry canvas. Otherwise it aborts an unfinished Abl sequence, resets the page,
        /// re-enables the start buttons and returns false.
        /// </summary>
        public bool HandleCancel()
        {
            D.HideNumTast();
            CanvasEingabe.Visibility = Visibility.Hidden;

            if (TasterAction == tTasterAction.taNone) return true;
            else
            {
                // Abl.Abort is called only while Abl.Ready() is false, so a sequence that has
                // already finished is not aborted.
                if (!Abl.Ready()) Abl.Abort();
                Reset();
                ButtonTasterNut.IsEnabled = true;
                ButtonTasterSteg.IsEnabled = true;
                ButtonDoppeltaster.IsEnabled = true;
                ButtonDurchmEingabe.IsEnabled = true;
                return false;
            }
        }

        /// <summary>
        /// Acts only while the cone-diameter entry is open. It hides the keypad, applies the typed
        /// value through KegelDurchmEnterDelegate, re-enables the buttons, records the action as
        /// the last one and returns false. With the entry closed it changes nothing and returns
        /// true.
        /// </summary>
        public bool HandleOk()
        {
            if (CanvasEingabe.Visibility == Visibility.Visible)
            {
                D.HideNumTast();
                KegelDurchmEnterDelegate();
                ButtonTasterNut.IsEnabled = true;
                ButtonTasterSteg.IsEnabled = true;
                ButtonDoppeltaster.IsEnabled = true;
                ButtonDurchmEingabe.IsEnabled = true;
                // Records the action before clearing it, so CloseOk later sees a finished cone
                // entry rather than taNone.
                LastTasterAction = TasterAction;
                TasterAction = tTasterAction.taNone;
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Restores the diameter and distance captured at construction, then resets the page.
        /// </summary>
        public void CloseCancel()
        {
            D.TasterDurchmesser = TasterDurchmesserMem;
            D.TasterAbstand = TasterAbstandMem;
            Reset();
        }

        public void CloseOk()
        {
            Reset();
            // True only when the last finished action was the double-probe calibration. A page
            // closed without any finished action, where LastTasterAction is still taNone, sets it
            // false.
            D.DoppeltasterAktiv = LastTasterAction == tTasterAction.taDoppel;
            App.AppWindow.TasterAnzeigen();
        }

        public void StartTimer()
        {
            TimerKalib.Start();
        }
        public void StopTimer()
        {
            TimerKalib.Stop();
        }

        /// <summary>
        /// Advances the current move by one MoveDelta step per call. The Comp and Koords arguments
        /// are not read. A move continues while the margin is still short of MoveDestPos in the
        /// direction of travel. For example, Top 390 moving up with -10 toward 383 becomes 380, and
        /// the next call finds 380 not above 383 and sets MoveReady. So a move can pass the target
        /// by less than one step, and completion is reported one call after the last change.
        /// </summary>
        public void DoMoveComp(IntPtr Comp, IntPtr Koords)
        {
            switch (MoveComp)
            {
                case tMoveComp.mcEinmessblock:
                    margin = ImgEinmessblock.Margin;
                    // Block example: Left 60 moving left with -2 toward 0 takes 30 calls to reach
                    // 0. The 31st call sets MoveReady.
                    if ((MoveDir == tMoveDir.mdLeft && margin.Left > MoveDestPos) || (MoveDir == tMoveDir.mdRight && margin.Left < MoveDestPos))
                    {
                        margin.Left += MoveDelta;
                        ImgEinmessblock.Margin = margin;
                    }
                    else
                    {
                        MoveReady = true;
                    }
                    break;
                case tMoveComp.mcTaster:
                    margin = ImgTaster.Margin;
                    if ((MoveDir == tMoveDir.mdUp && margin.Top > MoveDestPos) || (MoveDir == tMoveDir.mdDown && margin.Top < MoveDestPos))
                    {
                        margin.Top += MoveDelta;
                        ImgTaster.Margin = margin;
                    }
                    else
                    {
                        MoveReady = true;
                    }
                    break;
                case tMoveComp.mcDoppelTaster:
                    // Only the upper image is tested against MoveDestPos. The lower image is
                    // re-placed from it with the stored offset after each step.
                    margin = ImgDoppeltasterOben.Margin;
                    if ((MoveDir == tMoveDir.mdUp && margin.Top > MoveDestPos) || (MoveDir == tMoveDir.mdDown && margin.Top < MoveDestPos))
                    {
                        margin.Top += MoveDelta;
                        ImgDoppeltasterOben.Margin = margin;
                        margin = ImgDoppeltasterUnten.Margin;
                        margin.Left = ImgDoppeltasterOben.Margin.Left + DoppelOffsetX;
                        margin.Top = ImgDoppeltasterOben.Margin.Top + DoppelOffsetY;
                        ImgDoppeltasterUnten.Margin = margin;
                    }
                    else
                    {
                        MoveReady = true;
                    }
                    break;
                case tMoveComp.mcKegeltaster:
                    margin = ImgKegelTaster.Margin;
                    if ((MoveDir == tMoveDir.mdUp && margin.Top > MoveDestPos) || (MoveDir == tMoveDir.mdDown && margin.Top < MoveDestPos))
                    {
                        margin.Top += MoveDelta;
                        ImgKegelTaster.Margin = margin;
                    }
                    else
                    {
                        MoveReady = true;
                    }
                    break;

            }
        }

        /// <summary>
        /// Starts the taNut procedure. Nothing happens while help mode claims the click or while
        /// another procedure is active.
        /// </summary>
        private void ButtonTasterNut_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp reports the click as consumed, the click starts nothing.
            if (D.ShowHelp(sender, e)) return;
            if (TasterAction == tTasterAction.taNone)
            {
                ButtonTasterSteg.IsEnabled = false;
                ButtonDoppeltaster.IsEnabled = false;
                ButtonDurchmEingabe.IsEnabled = false;
                // The step counters are set before Reset, which leaves them alone. Reset sets
                // TasterAction to taNone, and it is replaced with the new action right after.
                KalibStep = 1;
                KalibSubStep = 0;
                Reset();

                TasterAction = tTasterAction.taNut;
                ImgTaster.Visibility = Visibility.Visible;
                ImgEinmessblock.Visibility = Visibility.Visible;
                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
                // The first request made to Abl. Timer_Tick waits for Abl.Ready() before storing
                // the first upper reading.
                Abl.NextAblauf = Abl.tAblauf.abAntastenOben;

                PostMessage(App.AppWindowHandle, 32768, 0, 0);
                StartTimer();
            }
        }

        /// <summary>
        /// Starts the taSteg procedure the same way as the taNut start. It differs in placing the
        /// probe 70 pixels right of its start point and in opening with abAntastenObenMitAbheben.
        /// </summary>
        private void ButtonTasterSteg_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (TasterAction == tTasterAction.taNone)
            {
                ButtonTasterNut.IsEnabled = false;
                ButtonDoppeltaster.IsEnabled = false;
                ButtonDurchmEingabe.IsEnabled = false;
                KalibStep = 1;
                KalibSubStep = 0;
                Reset();

                TasterAction = tTasterAction.taSteg;
                ImgEinmessblock.Visibility = Visibility.Visible;
                ImgTaster.Visibility = Visibility.Visible;
                margin = ImgTaster.Margin;
                margin.Left = TasterStartX + 70; margin.Top = TasterStartY;
                ImgTaster.Margin = margin;
                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
                Abl.NextAblauf = Abl.tAblauf.abAntastenObenMitAbheben;

                PostMessage(App.AppWindowHandle, 32768, 0, 0);
                StartTimer();
            }
        }

        /// <summary>
        /// Starts the taDoppel procedure, showing both double-probe images instead of ImgTaster.
        /// Like taNut, it opens with abAntastenOben.
        /// </summary>
        private void ButtonDoppeltaster_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (TasterAction == tTasterAction.taNone)
            {
                ButtonTasterNut.IsEnabled = false;
                ButtonTasterSteg.IsEnabled = false;
                ButtonDurchmEingabe.IsEnabled = false;
                KalibStep = 1;
                KalibSubStep = 0;
                Reset();

                TasterAction = tTasterAction.taDoppel;
                ImgEinmessblock.Visibility = Visibility.Visible;
                ImgDoppeltasterOben.Visibility = Visibility.Visible;
                ImgDoppeltasterUnten.Visibility = Visibility.Visible;
                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
                Abl.NextAblauf = Abl.tAblauf.abAntastenOben;

                PostMessage(App.AppWindowHandle, 32768, 0, 0);
                StartTimer();
            }
        }


        /// <summary>
        /// Opens the cone-diameter entry instead of starting the timer. The step counters are not
        /// set here, and Reset leaves the timer stopped.
        /// </summary>
        private void ButtonKegeltaster_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (TasterAction == tTasterAction.taNone)
            {
                ButtonTasterNut.IsEnabled = false;
                ButtonTasterSteg.IsEnabled = false;
                ButtonDoppeltaster.IsEnabled = false;
                Reset();

                TasterAction = tTasterAction.taKegel;
                CanvasEingabe.Visibility = Visibility.Visible;
                TextBoxKegel.Clear();
                TextBoxKegel.Focus();
                // While set, both PreviewLostKeyboardFocus handlers mark focus changes handled,
                // which keeps keyboard focus in TextBoxKegel.
                D.PreventFocusLost = true;

                D.WertAnzeigeOben = D.tWertAnzeigeOben.waNone;
                D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;

                PostMessage(App.AppWindowHandle, 32768, 0, 0);
            }
            // Outside the idle check, so the keypad is shown and its enter delegate set even when
            // another procedure is running.
            D.ShowNumTast(150, 300, false, TextBoxKegel);
            D.NT.SetEnterDelegate(KegelDurchmEnterDelegate);
        }

        /// <summary>
        /// Converts the typed text with D.StrToDouble and DM.UnitToRoh and stores the result as
        /// D.TasterDurchmesser. It then switches the upper display to the cone diameter, posts
        /// 32769 with lparam 1 and hides the entry canvas. It always returns true.
        /// </summary>
        public bool KegelDurchmEnterDelegate()
        {
            string Wert = TextBoxKegel.Text;
            D.TasterDurchmesser = DM.UnitToRoh(D.StrToDouble(Wert));
            D.WertAnzeigeOben = D.tWertAnzeigeOben.waKegelDurchmesser;
            PostMessage(App.AppWindowHandle, 32769, 0, 1);
            CanvasEingabe.Visibility = Visibility.Hidden;
            return true;
        }

        /// <summary>
        /// Runs every 10 ms while the timer is on. Each procedure alternates two kinds of phase. A
        /// reading phase drives a slow probe move until Abl.Ready() returns true, then stores
        /// Abl.AntastPos and advances KalibStep. A repositioning phase chains block and probe moves
        /// through KalibSubStep. While a move is unfinished, each tick posts 32770.
        /// </summary>
        void Timer_Tick(object sender, EventArgs e)
        {
            TickCnt++;
            switch (TasterAction)
            {
                case tTasterAction.taNut:
                    switch (KalibStep)
                    {
                        // Upper readings. Step 1 fills index 0 and requests abAntastenUnten; step
                        // 3 fills index 1 and requests abAntastenUntenMitAbheben.
                        case 1:
                        case 3:
                            if (Abl.Ready())
                            {
                                if (KalibStep != 3)
                                {
                                    AntastPosOben[0] = Abl.AntastPos;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenUnten;
                                }
                                else
                                {
                                    AntastPosOben[1] = Abl.AntastPos;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                }
                                KalibStep++;
                                KalibSubStep = 0;
                                MoveReady = true;
                            }
                            else
                            {
                                // While Abl is busy, substep 0 starts the probe upward one pixel
                                // per call toward Top 527. Substep 1 then posts 32770 until
                                // MoveReady turns true. Afterwards it only zeroes TickCnt, leaving
                                // the probe still until the reading arrives.
                                switch (KalibSubStep)
                                {
                                    case 0:
                                        MoveComp = tMoveComp.mcTaster;
                                        MoveDir = tMoveDir.mdUp;
                                        MoveReady = false;
                                        MoveDelta = -1;
                                        MoveDestPos = 527;
                                        KalibSubStep++;
                                        break;
                                    case 1:
                                        if (MoveReady)
                                        {
                                            TickCnt = 0;
                                        }
                                        else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                        break;
                                }
                            }
                            break;
                        case 2:
                        case 4:
                            if (Abl.Ready())
                            {
                                // Step 2 stores the first lower reading and requests the second
                                // upper one. The break leaves the KalibStep switch, so no new move
                                // is set up in this tick.
                                if (KalibStep == 2)
                                {
                                    AntastPosUnten[0] = Abl.AntastPos;
                                    KalibStep++;
                                    KalibSubStep = 0;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenOben;
                                    MoveReady = true;
                                    break;
                                }
                                else
                                {
                                    AntastPosUnten[1] = Abl.AntastPos;
                                    // Groove width minus the gap between the averaged readings.
                                    // Example: upper 1000 and 1002 average to 1001, and lower 6000
                                    // and 6001 average to 12001 / 2 = 6000. The gap is |1001 -
                                    // 6000| = 4999, and with D.KalibNut 5500 the diameter is 501.
                                    D.TasterDurchmesser = (D.KalibNut - Math.Abs((AntastPosOben[0] + AntastPosOben[1]) / 2 - (AntastPosUnten[0] + AntastPosUnten[1]) / 2));
                                    TimerKalib.Stop();
                                    LastTasterAction = TasterAction;
                                    TasterAction = tTasterAction.taNone;
                                    ImgTaster.Visibility = Visibility.Hidden;
                                    ButtonTasterNut.IsEnabled = true;
                                    ButtonTasterSteg.IsEnabled = true;
                                    ButtonDoppeltaster.IsEnabled = true;
                                    ButtonDurchmEingabe.IsEnabled = true;
                                    D.WertAnzeigeOben = D.tWertAnzeigeOben.waTasterDurchmesser;
                                    PostMessage(App.AppWindowHandle, 32769, 0, 1);
                                }
                            }
                            // Lower reading move: the probe goes down one pixel per call toward
                            // Top 574.
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcTaster;
                                    MoveDir = tMoveDir.mdDown;
                                    MoveReady = false;
                                    MoveDelta = 1;
                                    MoveDestPos = 574;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                    }
                    // Demo mode posts a value derived from the probe's Top, truncated to int. Top
                    // 527 gives 100000000 - 52700000 = 47300000, so a lower image yields a smaller
                    // value.
                    if (D.Demo)
                    {
                        PostMessage(App.AppWindowHandle, 33778, 0, 100000000 - (int)ImgTaster.Margin.Top * 100000);
                    }
                    break;
                case tTasterAction.taSteg:
                    switch (KalibStep)
                    {
                        // Upper readings at steps 1 and 5, stored at indices 0 and 1. No Abl
                        // request is made here; the repositioning phase after each reading sets
                        // the next one.
                        case 1:
                        case 5:
                            if (Abl.Ready())
                            {
                                if (KalibStep != 5)
                                {
                                    AntastPosOben[0] = Abl.AntastPos;
                                }
                                else
                                {
                                    AntastPosOben[1] = Abl.AntastPos;
                                }
                                KalibStep++;
                                KalibSubStep = 0;
                                MoveReady = true;
                            }
                            else
                            {
                                switch (KalibSubStep)
                                {
                                    case 0:
                                        MoveComp = tMoveComp.mcTaster;
                                        MoveDir = tMoveDir.mdUp;
                                        MoveReady = false;
                                        MoveDelta = -1;
                                        MoveDestPos = 527;
                                        KalibSubStep++;
                                        break;
                                    case 1:
                                        if (MoveReady)
                                        {
                                            TickCnt = 0;
                                        }
                                        else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                        break;
                                }
                            }
                            break;
                        // Repositioning before a lower reading. The block slides left from 60 to
                        // 0, then a pause, then the probe moves up in steps of 10 toward Top 383.
                        // The block then returns to 60, and abAntastenUntenMitAbheben is
                        // requested.
                        case 2:
                        case 6:
                            if (Abl.Ready())
                            {
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcEinmessblock;
                                    MoveDir = tMoveDir.mdLeft;
                                    MoveReady = false;
                                    MoveDelta = -2;
                                    MoveDestPos = 0;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                // TickCnt rises twice per tick here, once at the top and once
                                // below, starting from 0. Ticks give 2, 4, 6, so the pause lasts
                                // three ticks, about 30 ms.
                                case 2:
                                    TickCnt++;
                                    if (TickCnt >= 5)
                                    {
                                        MoveComp = tMoveComp.mcTaster;
                                        MoveDir = tMoveDir.mdUp;
                                        MoveReady = false;
                                        // Starting from 527 the probe would pass 517 down to 387
                                        // and stop at 377, the first value not above 383.
                                        MoveDelta = -10;
                                        MoveDestPos = 383;
                                        KalibSubStep++;
                                    }
                                    break;
                                case 3:
                                    if (MoveReady)
                                    {
                                        MoveComp = tMoveComp.mcEinmessblock;
                                        MoveDir = tMoveDir.mdRight;
                                        MoveReady = false;
                                        MoveDelta = 2;
                                        MoveDestPos = 60;
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 4:
                                    if (MoveReady)
                                    {
                                        KalibStep++;
                                        KalibSubStep = 0;
                                        Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                        // Lower readings at steps 3 and 7. The probe creeps down one pixel per
                        // call toward Top 417. Step 3 stores index 0 and breaks before a new move
                        // is set up.
                        case 3:
                        case 7:
                            if (Abl.Ready())
                            {
                                if (KalibStep == 3)
                                {
                                    AntastPosUnten[0] = Abl.AntastPos;
                                    KalibStep++;
                                    KalibSubStep = 0;
                                    MoveReady = true;
                                    break;
                                }
                                else
                                {
                                    AntastPosUnten[1] = Abl.AntastPos;
                                    // Averaged lower minus averaged upper minus D.KalibSteg, taken
                                    // as an absolute value. Example: averages 1000 and 6500 with
                                    // D.KalibSteg 5000 give |5500 - 5000| = 500.
                                    D.TasterDurchmesser = Math.Abs((AntastPosUnten[0] + AntastPosUnten[1]) / 2 - (AntastPosOben[0] + AntastPosOben[1]) / 2 - D.KalibSteg);
                                    TimerKalib.Stop();
                                    LastTasterAction = TasterAction;
                                    TasterAction = tTasterAction.taNone;
                                    ImgTaster.Visibility = Visibility.Hidden;
                                    ButtonTasterNut.IsEnabled = true;
                                    ButtonTasterSteg.IsEnabled = true;
                                    ButtonDoppeltaster.IsEnabled = true;
                                    ButtonDurchmEingabe.IsEnabled = true;
                                    D.WertAnzeigeOben = D.tWertAnzeigeOben.waTasterDurchmesser;
                                    PostMessage(App.AppWindowHandle, 32769, 0, 1);
                                }
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcTaster;
                                    MoveDir = tMoveDir.mdDown;
                                    MoveReady = false;
                                    MoveDelta = 1;
                                    MoveDestPos = 417;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                        // Repositioning before an upper reading. The block slides left to 0, then
                        // a three-tick pause, then the probe moves down in steps of 10 toward Top
                        // 550. The block returns to 60, and abAntastenObenMitAbheben is requested.
                        case 4:
                        case 8:
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcEinmessblock;
                                    MoveDir = tMoveDir.mdLeft;
                                    MoveReady = false;
                                    MoveDelta = -2;
                                    MoveDestPos = 0;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 2:
                                    TickCnt++;
                                    if (TickCnt >= 5)
                                    {
                                        MoveComp = tMoveComp.mcTaster;
                                        MoveDir = tMoveDir.mdDown;
                                        MoveReady = false;
                                        MoveDelta = 10;
                                        MoveDestPos = 550;
                                        KalibSubStep++;
                                    }
                                    break;
                                case 3:
                                    if (MoveReady)
                                    {
                                        MoveComp = tMoveComp.mcEinmessblock;
                                        MoveDir = tMoveDir.mdRight;
                                        MoveReady = false;
                                        MoveDelta = 2;
                                        MoveDestPos = 60;
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 4:
                                    if (MoveReady)
                                    {
                                        KalibStep++;
                                        KalibSubStep = 0;
                                        Abl.NextAblauf = Abl.tAblauf.abAntastenObenMitAbheben;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                    }
                    if (D.Demo)
                    {
                        PostMessage(App.AppWindowHandle, 33778, 0, 100000000 - (int)ImgTaster.Margin.Top * 100000);
                    }
                    break;
                // Steps 1 to 4 measure the diameter like taNut, using the probe pair. Steps 5 to
                // 12 reuse both position arrays to measure the distance between the probes and
                // store it in D.TasterAbstand.
                case tTasterAction.taDoppel:
                    switch (KalibStep)
                    {
                        case 1:
                        case 3:
                            if (Abl.Ready())
                            {
                                if (KalibStep != 3)
                                {
                                    AntastPosOben[0] = Abl.AntastPos;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenUnten;
                                }
                                else
                                {
                                    AntastPosOben[1] = Abl.AntastPos;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                }
                                KalibStep++;
                                KalibSubStep = 0;
                                MoveReady = true;
                            }
                            else
                            {
                                switch (KalibSubStep)
                                {
                                    case 0:
                                        MoveComp = tMoveComp.mcDoppelTaster;
                                        MoveDir = tMoveDir.mdUp;
                                        MoveReady = false;
                                        MoveDelta = -1;
                                        MoveDestPos = 527;
                                        KalibSubStep++;
                                        break;
                                    case 1:
                                        if (MoveReady)
                                        {
                                            TickCnt = 0;
                                        }
                                        else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                        break;
                                }
                            }
                            break;
                        // Step 4 computes the diameter with the taNut formula but keeps the timer
                        // running. It moves on to step 5, shows the diameter above and the scale
                        // below, and posts 32769 with lparam 0.
                        case 2:
                        case 4:
                            if (Abl.Ready())
                            {
                                if (KalibStep == 2)
                                {
                                    AntastPosUnten[0] = Abl.AntastPos;
                                    KalibStep++;
                                    KalibSubStep = 0;
                                    Abl.NextAblauf = Abl.tAblauf.abAntastenOben;
                                    MoveReady = true;
                                }
                                else
                                {
                                    AntastPosUnten[1] = Abl.AntastPos;
                                    D.TasterDurchmesser = (D.KalibNut - Math.Abs((AntastPosOben[0] + AntastPosOben[1]) / 2 - (AntastPosUnten[0] + AntastPosUnten[1]) / 2));
                                    KalibStep++;
                                    KalibSubStep = 0;
                                    MoveReady = true;
                                    D.WertAnzeigeOben = D.tWertAnzeigeOben.waTasterDurchmesser;
                                    D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waMassstab;
                                    PostMessage(App.AppWindowHandle, 32769, 0, 0);
                                }
                            }
                            else
                            {
                                switch (KalibSubStep)
                                {
                                    case 0:
                                        MoveComp = tMoveComp.mcDoppelTaster;
                                        MoveDir = tMoveDir.mdDown;
                                        MoveReady = false;
                                        MoveDelta = 1;
                                        MoveDestPos = 574;
                                        KalibSubStep++;
                                        break;
                                    case 1:
                                        if (MoveReady)
                                        {
                                            TickCnt = 0;
                                        }
                                        else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                        break;
                                }
                            }
                            break;
                        // The block travels from 60 to -70 in 65 calls. After a three-tick pause
                        // the pair rises in steps of 10 toward Top 383. The block then moves right
                        // to 30, and abAntastenUntenMitAbheben is requested for step 6.
                        case 5:
                            if (Abl.Ready())
                            {
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcEinmessblock;
                                    MoveDir = tMoveDir.mdLeft;
                                    MoveReady = false;
                                    MoveDelta = -2;
                                    MoveDestPos = -70;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 2:
                                    TickCnt++;
                                    if (TickCnt >= 5)
                                    {
                                        MoveComp = tMoveComp.mcDoppelTaster;
                                        MoveDir = tMoveDir.mdUp;
                                        MoveReady = false;
                                        MoveDelta = -10;
                                        MoveDestPos = 383;
                                        KalibSubStep++;
                                    }
                                    break;
                                case 3:
                                    if (MoveReady)
                                    {
                                        MoveComp = tMoveComp.mcEinmessblock;
                                        MoveDir = tMoveDir.mdRight;
                                        MoveReady = false;
                                        MoveDelta = 2;
                                        MoveDestPos = 30;
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 4:
                                    if (MoveReady)
                                    {
                                        KalibStep++;
                                        KalibSubStep = 0;
                                        Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                        // Steps 6 and 10 store the readings at index 0 and 1 of AntastPosUnten,
                        // overwriting the values used for the diameter. Meanwhile the pair creeps
                        // down toward Top 417.
                        case 6:
                        case 10:
                            if (Abl.Ready())
                            {
                                if (KalibStep == 6)
                                {
                                    AntastPosUnten[0] = Abl.AntastPos;
                                }
                                else
                                {
                                    AntastPosUnten[1] = Abl.AntastPos;
                                }
                                KalibStep++;
                                KalibSubStep = 0;
                                MoveReady = true;
                            }
                            else
                            {
                                switch (KalibSubStep)
                                {
                                    case 0:
                                        MoveComp = tMoveComp.mcDoppelTaster;
                                        MoveDir = tMoveDir.mdDown;
                                        MoveReady = false;
                                        MoveDelta = 1;
                                        MoveDestPos = 417;
                                        KalibSubStep++;
                                        break;
                                    case 1:
                                        if (MoveReady)
                                        {
                                            TickCnt = 0;
                                        }
                                        else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                        break;
                                }
                            }
                            break;
                        // The pair rises in steps of 10 toward Top 282, then a three-tick pause,
                        // then the block moves right to 100. After that, abAntastenUntenMitAbheben
                        // is requested for the next reading step.
                        case 7:
                        case 11:
                            if (Abl.Ready())
                            {
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcDoppelTaster;
                                    MoveDir = tMoveDir.mdUp;
                                    MoveReady = false;
                                    MoveDelta = -10;
                                    MoveDestPos = 282;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 2:
                                    TickCnt++;
                                    if (TickCnt >= 5)
                                    {
                                        MoveComp = tMoveComp.mcEinmessblock;
                                        MoveDir = tMoveDir.mdRight;
                                        MoveReady = false;
                                        MoveDelta = 2;
                                        MoveDestPos = 100;
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    break;
                                case 3:
                                    if (MoveReady)
                                    {
                                        KalibStep++;
                                        KalibSubStep = 0;
                                        Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                        // Steps 8 and 12 store their readings in AntastPosOben while the pair
                        // creeps down toward Top 325. Step 12 finishes the procedure.
                        case 8:
                        case 12:
                            if (Abl.Ready())
                            {
                                if (KalibStep == 8)
                                {
                                    AntastPosOben[0] = Abl.AntastPos;
                                    KalibStep++;
                                    KalibSubStep = 0;
                                    MoveReady = true;
                                    break;
                                }
                                else
                                {
                                    TimerKalib.Stop();
                                    LastTasterAction = TasterAction;
                                    TasterAction = tTasterAction.taNone;
                                    AntastPosOben[1] = Abl.AntastPos;
                                    // The gap between the two averages is the probe distance.
                                    // Example: averages 3000 and 7200 give 4200. The lower display
                                    // switches to it, and 32769 is posted with wparam 1.
                                    D.TasterAbstand = Math.Abs((AntastPosOben[0] + AntastPosOben[1]) / 2 - (AntastPosUnten[0] + AntastPosUnten[1]) / 2);
                                    ImgDoppeltasterOben.Visibility = Visibility.Hidden;
                                    ImgDoppeltasterUnten.Visibility = Visibility.Hidden;
                                    ButtonTasterNut.IsEnabled = true;
                                    ButtonTasterSteg.IsEnabled = true;
                                    ButtonDoppeltaster.IsEnabled = true;
                                    ButtonDurchmEingabe.IsEnabled = true;
                                    D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waTasterAbstand;
                                    PostMessage(App.AppWindowHandle, 32769, 1, 1);
                                }
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcDoppelTaster;
                                    MoveDir = tMoveDir.mdDown;
                                    MoveReady = false;
                                    MoveDelta = 1;
                                    MoveDestPos = 325;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                        // The block moves back left from 100 to 30, then a three-tick pause. The
                        // pair then descends in steps of 10 toward Top 383, and
                        // abAntastenUntenMitAbheben is requested for step 10.
                        case 9:
                            if (Abl.Ready())
                            {
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcEinmessblock;
                                    MoveDir = tMoveDir.mdLeft;
                                    MoveReady = false;
                                    MoveDelta = -2;
                                    MoveDestPos = 30;
                                    KalibSubStep++;
                                    TickCnt = 0;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                                case 2:
                                    TickCnt++;
                                    if (TickCnt >= 5)
                                    {
                                        MoveComp = tMoveComp.mcDoppelTaster;
                                        MoveDir = tMoveDir.mdDown;
                                        MoveReady = false;
                                        MoveDelta = 10;
                                        MoveDestPos = 383;
                                        KalibSubStep++;
                                        TickCnt = 0;
                                    }
                                    break;
                                case 3:
                                    if (MoveReady)
                                    {
                                        KalibStep++;
                                        KalibSubStep = 0;
                                        Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                    }
                    if (D.Demo)
                    {
                        PostMessage(App.AppWindowHandle, 33778, 0, 100000000 - (int)ImgDoppeltasterOben.Margin.Top * 100000);
                    }
                    break;
                // Single phase: the cone probe creeps down toward Top 732 until Abl.Ready()
                // returns true. Then the timer stops, the images hide and the upper display shows
                // the cone diameter.
                case tTasterAction.taKegel:
                    switch (KalibStep)
                    {
                        case 1:
                            if (Abl.Ready())
                            {
                                TimerKalib.Stop();
                                LastTasterAction = TasterAction;
                                TasterAction = tTasterAction.taNone;
                                ImgKegelTaster.Visibility = Visibility.Hidden;
                                ImgSymbolNullpunktBasis.Visibility = Visibility.Hidden;
                                ButtonTasterNut.IsEnabled = true;
                                ButtonTasterSteg.IsEnabled = true;
                                ButtonDoppeltaster.IsEnabled = true;
                                ButtonDurchmEingabe.IsEnabled = true;
                                D.WertAnzeigeOben = D.tWertAnzeigeOben.waKegelDurchmesser;
                                PostMessage(App.AppWindowHandle, 32769, 0, 1);
                            }
                            switch (KalibSubStep)
                            {
                                case 0:
                                    MoveComp = tMoveComp.mcKegeltaster;
                                    MoveDir = tMoveDir.mdDown;
                                    MoveReady = false;
                                    MoveDelta = 1;
                                    MoveDestPos = 732;
                                    KalibSubStep++;
                                    break;
                                case 1:
                                    if (MoveReady)
                                    {
                                        TickCnt = 0;
                                    }
                                    else PostMessage(App.AppWindowHandle, 32770, 0, 0);
                                    break;
                            }
                            break;
                    }
                    if (D.Demo)
                    {
                        PostMessage(App.AppWindowHandle, 33778, 0, 100000000 - (int)ImgKegelTaster.Margin.Top * 100000);
                    }
                    break;
            }
        }

        private void ButtonTasterNut_TouchLeave(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Marking PreviewLostKeyboardFocus handled cancels the focus change, so the text box keeps
        /// focus while D.PreventFocusLost is true.
        /// </summary>
        private void TextBoxKegel_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = D.PreventFocusLost;
        }

        /// <summary>
        /// Same rule at page level, which covers focus leaving through any child of the page.
        /// </summary>
        private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = D.PreventFocusLost;
        }

        private void TextBoxKegel_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys that the helper reports as handled never reach the text box. The last argument
            // is the Nk entry of D.aAuflösung for the current D.Auflösung and D.Einheit.
            e.Handled = D.PositionEditKeyDownHandled(TextBoxKegel, e.Key, 3, D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
        }

        private void TextBoxKegel_KeyUp(object sender, KeyEventArgs e)
        {
            string Wert = TextBoxKegel.Text;
            // The main window's OK button is enabled only while the box holds text, so an empty
            // entry cannot be confirmed through it.
            App.AppWindow.ButtonOk.IsEnabled = Wert.Length > 0;
        }

        private void TextBoxKegel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
