/*
 * Tracks the lowest and highest Z position seen while a run moves up or down, shows the deviation
 * from a user-set zero as a bar, and on Ok stores the chosen results as records. The direction
 * buttons set Action and start a run. NewZVal reads the current position, redraws the bar through
 * BalkenAnzeige and, once Nullen has fixed a zero, updates Min, Max and the four labels. Pause
 * switches Action to a paused state that NewZVal ignores, and Stop marks the run finished if a
 * value was recorded. Min, Max, the zero and the bar scale are static, so every instance of the
 * page shares them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace _817_WPF
{
    public partial class PageMinMax : Page
    {
        /// <summary>
        /// Run state of the page: a direction, or the same direction paused. EnumCount equals the
        /// number of states before it.
        /// </summary>
        public enum tAction : int
        {
            aNone,
            aUp,
            aDown,
            aUpPause,
            aDownPause,
            EnumCount,
        }

        /// <summary>
        /// Only aUp and aDown let NewZVal record values. The pause states keep the direction so
        /// that a resume can continue without a reset.
        /// </summary>
        public tAction Action = tAction.aNone;

        /// <summary>
        /// Left margin of the bar in pixels at zero. Positive deviations grow to the right from
        /// here, and negative ones end here.
        /// </summary>
        const int BalkenNullPix = 350;
        /// <summary>
        /// Widest bar in pixels. A deviation of D.MinMaxBalkenRohMax times Scaling raw units fills
        /// it.
        /// </summary>
        const int BalkenPixBereich = 310;

        /// <summary>
        /// Raw position set as zero by Nullen. While NullDefined is false the bar stays 1 pixel
        /// wide and Min and Max are not tracked.
        /// </summary>
        static int BalkenNullRohVal = 0;
        static bool NullDefined = false;
        /// <summary>
        /// int.MaxValue in Min and Max means no value has been recorded yet. NewZVal, CloseOk and
        /// ButtonStop_Click test Min against it.
        /// </summary>
        static int Min = int.MaxValue;
        static int Max = int.MaxValue;
        /// <summary>
        /// Direction and mode used for the last label update, so NewZVal can recompute the labels
        /// when either changes, even without a new extreme.
        /// </summary>
        static bool Aufwärts = false;
        static bool MinMaxAbsolut = false;
        /// <summary>
        /// Bar scale factor, always 1, 2, 4 or 8. ScalingAlt is the factor the scale marks were
        /// last placed for, so the marks move only when the factor changes.
        /// </summary>
        static int Scaling = 1;
        static int ScalingAlt = 1;

        /// <summary>
        /// Copies of the layout margins taken in the constructor. Thickness is a struct, so each
        /// copy is edited and then assigned back.
        /// </summary>
        Thickness margin, marginMinus, marginPlus;
        /// <summary>
        /// Pixel midpoint between the minus and plus scale marks, from which both marks are placed
        /// at each scale.
        /// </summary>
        static int ImgNullPix;

        /// <summary>
        /// Set by ButtonStop_Click only when a value was recorded, and cleared by Reset.
        /// </summary>
        public bool MessungBeendet = false;

        /// <summary>
        /// Displayed results: raw positions in absolute mode, offsets from the zero in relative
        /// mode. AnzeigeMinMax is their span. CloseOk saves these values, not Min and Max.
        /// </summary>
        int AnzeigeMinMax;
        int AnzeigeMin;
        int AnzeigeMax;
        int AnzeigeMid;

        public PageMinMax()
        {
            InitializeComponent();
            D.SetOkButton(ButtonSaveMinMax, D.SaveMinMax);
            D.SetOkButton(ButtonSaveMid, D.SaveMid);
            D.SetOkButton(ButtonSaveMin, D.SaveMin);
            D.SetOkButton(ButtonSaveMax, D.SaveMax);
            // Reset clears Min and Max, but the static zero and scale stay as an earlier instance
            // left them.
            Reset();
            EnabButtonOk();
            D.ShowButtonAktive(ButtonREL, !D.MinMaxAbsolut);
            D.ShowButtonAktive(ButtonABS, D.MinMaxAbsolut);
            // Read before any code edits them, so they hold the layout positions.
            margin = RectBalken.Margin;
            marginMinus = ImgMinus.Margin;
            marginPlus = ImgPlus.Margin;
            // Example: marks at 40 and 660 give a center of 350.
            ImgNullPix = (int)((marginMinus.Left + marginPlus.Left) / 2);
            DM.AddNextParamAction(DM.tAction.aMeasure, new byte[] { 50}, 1);
            // With no zero defined, this draws a 1-pixel bar at BalkenNullPix.
            BalkenAnzeige(0);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, 0);
        }

        public void EnabButtonOk()
        {
            // Ok needs both a finished run and at least one save option switched on.
            App.AppWindow.ButtonOk.IsEnabled = MessungBeendet && (D.SaveMinMax || D.SaveMid || D.SaveMin || D.SaveMax);
        }

        public bool HandleCancel()
        {
            return true;
        }

        public bool HandleOk()
        {
            return true;
        }

        /// <summary>
        /// CloseOk calls this first, so a saving close queues the same stop actions as a cancel.
        /// </summary>
        public void CloseCancel()
        {
            DM.AddNextParamAction(DM.tAction.aMeasure, new byte[] { 20 }, 1);  // cytpeAquireStop
            DM.AddNextAction(DM.tAction.aStopMotor);
        }

        public void CloseOk()
        {
            string Image = "";
            string Comment;
            int Nullpunkttyp = -1;

            CloseCancel();

            // Absolute results carry the zero type from D.NullpunktTyp(), relative ones -5. Both
            // take the zero image.
            if (D.MinMaxAbsolut)
            {
                Nullpunkttyp = D.NullpunktTyp();
                Image = D.ImageNull();
            }
            else
            {
                Nullpunkttyp = -5;
                Image = D.ImageNull();
            }
            // Nothing is saved and the grid is not refreshed if no value was ever recorded.
            if (Min != int.MaxValue)
            {
                // ID is fetched before each record fetches its own id. The comment built below
                // refers to ID and ID+1.
                int ID = D.NextMesswertId();

                // Records are written in the order max, min, mid, span, each only if its save
                // option is on.
                if (D.SaveMax) D.MesswertSpeichernUndSenden(new Messwert()
                {
                    MesswertTyp = D.tMesswertTyp.mtMax,
                    NullpunktTyp = Nullpunkttyp,
                    ImageNull = Image,
                    iId = D.NextMesswertId(),
                    iValueZ1 = AnzeigeMax,
                    Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtMax],
                    iValueExt1 = int.MaxValue,
                    Comment = "",
                });
                if (D.SaveMin) D.MesswertSpeichernUndSenden(new Messwert()
                {
                    MesswertTyp = D.tMesswertTyp.mtMin,
                    NullpunktTyp = Nullpunkttyp,
                    ImageNull = Image,
                    iId = D.NextMesswertId(),
                    iValueZ1 = AnzeigeMin,
                    Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtMin],
                    iValueExt1 = int.MaxValue,
                    Comment = "",
                });
                // Mid and span get the bracketed pair of id strings only when both min and max are
                // saved, otherwise an empty comment.
                if (D.SaveMin && D.SaveMax) Comment = "[" + D.IdString(ID) + "/" + D.IdString(ID + 1) + "]"; else Comment = "";
                if (D.SaveMid) D.MesswertSpeichernUndSenden(new Messwert()
                {
                    MesswertTyp = D.tMesswertTyp.mtSymmetrieMinMax,
                    NullpunktTyp = Nullpunkttyp,
                    ImageNull = Image,
                    iId = D.NextMesswertId(),
                    iValueZ1 = AnzeigeMid,
                    Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtSymmetrieMinMax],
                    iValueExt1 = int.MaxValue,
                    Comment = Comment,
                });            
                // The span is the same in both modes because the zero cancels out, so it always
                // uses zero type -5 and no zero image.
                if (D.SaveMinMax) D.MesswertSpeichernUndSenden(new Messwert()
                {
                    MesswertTyp = D.tMesswertTyp.mtDistanzMinMax,
                    NullpunktTyp = -5,
                    ImageNull = "",
                    iId = D.NextMesswertId(),
                    iValueZ1 = AnzeigeMinMax,
                    Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtDistanzMinMax],
                    iValueExt1 = int.MaxValue,
                    Comment = Comment,
                });          
                // After all records are written, the grid refresh and list save run once.
                App.AppWindow.DataGridRefreshAndPosItem0();
                D.SaveLstMesswerte(false);
            }
        }

        public void NewZVal()
        {
            bool Changed = false;

            // Idle and paused states drop the value, so the results freeze during a pause.
            if ((Action != tAction.aDown) && (Action != tAction.aUp)) return;

            int val = Abl.AktPos + D.TasterOffsetPlusDurchmesser(Action == tAction.aUp, false);
            // The bar is redrawn before the zero check, so it still moves while no extremes are
            // tracked.
            BalkenAnzeige(val);
            if (NullDefined)
            {
                // The first value after a reset or zero sets both extremes. This must come before
                // the comparisons, because Max starts at int.MaxValue and no value exceeds it.
                if (Min == int.MaxValue)
                {
                    Min = val;
                    Max = val;
                    Changed = true;
                }

                if (val < Min)
                {
                    Changed = true;
                    Min = val;
                }
                if (val > Max)
                {
                    Changed = true;
                    Max = val;
                }
                // In absolute mode the direction feeds the label conversion, so a change of
                // direction forces a recompute. A change of mode does so in either mode.
                if (D.MinMaxAbsolut) if (Aufwärts != (Action == tAction.aUp)) Changed = true;
                if (MinMaxAbsolut != D.MinMaxAbsolut) Changed = true;

                if (Changed)
                {
                    AnzeigeMin = Min;
                    AnzeigeMax = Max;
                    MinMaxAbsolut = D.MinMaxAbsolut;
                    if (D.MinMaxAbsolut)
                    {
                        Aufwärts = Action == tAction.aUp;
                        // Example: Min 100 and Max 301 give Mid 200, since integer division
                        // truncates.
                        AnzeigeMid = (AnzeigeMin + AnzeigeMax) / 2;
                        LblMin.Content = DM.RohPosToUnitString(false, AnzeigeMin, Aufwärts, D.NullpunktTyp());
                        LblMax.Content = DM.RohPosToUnitString(false, AnzeigeMax, Aufwärts, D.NullpunktTyp());
                        LblMid.Content = DM.RohPosToUnitString(false, AnzeigeMid, Aufwärts, D.NullpunktTyp());
                    }
                    else
                    {
                        // Example: zero 50, Min 100 and Max 301 give 50, 251, Mid 150 and span
                        // 201.
                        AnzeigeMin = Min - BalkenNullRohVal;
                        AnzeigeMax = Max - BalkenNullRohVal;
                        AnzeigeMid = (AnzeigeMin + AnzeigeMax) / 2;
                        LblMin.Content = DM.RohToUnitString(AnzeigeMin);
                        LblMax.Content = DM.RohToUnitString(AnzeigeMax);
                        LblMid.Content = DM.RohToUnitString(AnzeigeMid);
                    }
                    // The span is computed after either branch and comes out the same in both.
                    AnzeigeMinMax = AnzeigeMax - AnzeigeMin;
                    LblMinMax.Content = DM.RohToUnitString(AnzeigeMinMax);
                }
            }
        }

        /// <summary>
        /// Labels show the converted int.MaxValue marker. The zero and the scale are left
        /// untouched.
        /// </summary>
        void Reset()
        {
            MessungBeendet = false;
            Min = int.MaxValue; Max = int.MaxValue;
            LblMin.Content = DM.RohToUnitString(int.MaxValue);
            LblMax.Content = DM.RohToUnitString(int.MaxValue);
            LblMid.Content = DM.RohToUnitString(int.MaxValue);
            LblMinMax.Content = DM.RohToUnitString(int.MaxValue);
        }

        void BalkenAnzeige(int RohVal)
        {
            int NewWidth;

            if (!NullDefined)
            {
                margin.Left = BalkenNullPix;
                NewWidth = 1;
            }
            else
            {
                double Diff = (RohVal - BalkenNullRohVal);
                // Example: a Diff of 2.5 times D.MinMaxBalkenRohMax at Scaling 1 gives 775 pixels.
                // The loop below halves this to 387 at Scaling 2, then to 193 at Scaling 4.
                double dNewWidth = Math.Abs(Diff) / (D.MinMaxBalkenRohMax * Scaling);
                NewWidth = (int)(dNewWidth * BalkenPixBereich);

                // Below 1 pixel the bar stays 1 pixel wide, and forcing Diff positive draws it to
                // the right of zero.
                if (NewWidth < 1)
                {
                    NewWidth = 1;
                    Diff = 1;       // Links oder Rechts wird versucht darzustellen
                }
                if (NewWidth > BalkenPixBereich)
                {
                    // Each doubling of the scale halves the width. At Scaling 8 the loop stops and
                    // the width is clamped, so larger deviations show a full bar.
                    while (NewWidth > BalkenPixBereich)
                    {
                        if (Scaling >= 8) break;
                        NewWidth /= 2;
                        Scaling *= 2;
                    }
                    if (NewWidth > BalkenPixBereich) NewWidth = BalkenPixBereich;
                }
                else
                {
                    // Zooms back in while the bar is under a third of the range (103 pixels) and
                    // the scale is above 1. Example: 60 pixels at Scaling 4 become 120 at Scaling
                    // 2.
                    if (Scaling > 1)
                    {
                        while (NewWidth < (BalkenPixBereich / 3))
                        {
                            if (Scaling <= 1) break;
                            NewWidth *= 2;
                            Scaling /= 2;
                        }
                    }
                }
                if (Scaling != ScalingAlt)
                {
                    // Marks sit 310/Scaling pixels from the center, for example 155 at Scaling 2,
                    // which is where a deviation of D.MinMaxBalkenRohMax ends.
                    marginMinus.Left = ImgNullPix - (BalkenPixBereich / Scaling);
                    marginPlus.Left = ImgNullPix + (BalkenPixBereich / Scaling);
                    ImgMinus.Margin = marginMinus;
                    ImgPlus.Margin = marginPlus;
                    ScalingAlt = Scaling;
                }
                // The bar starts at zero when moving right, or ends at zero when moving left.
                if (Diff >= 0) // Rechtsbewegung
                {
                    margin.Left = BalkenNullPix;
                }
                else // Linksbewegung
                {
                    margin.Left = BalkenNullPix - NewWidth;
                }
            }
            RectBalken.Width = NewWidth;
            RectBalken.Margin = margin;
        }

        private void BalkenNullen(int RohVal)
        {
            BalkenNullRohVal = RohVal;
            NullDefined = true;
        }

        /// <summary>
        /// Clears the extremes, so tracking starts fresh from the next value. The labels keep their
        /// old text until then.
        /// </summary>
        public void Nullen(int RohVal)
        {
            BalkenNullen(RohVal);
            Min = int.MaxValue;
            Max = int.MaxValue;
        }

        private void ButtonSaveMinMax_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true, the click does nothing else.
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonSaveMinMax, ref D.SaveMinMax);
            EnabButtonOk();
        }

        private void ButtonSaveMin_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonSaveMin, ref D.SaveMin);
            EnabButtonOk();
        }

        private void ButtonSaveMax_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonSaveMax, ref D.SaveMax);
            EnabButtonOk();
        }

        private void ButtonSaveMid_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonSaveMid, ref D.SaveMid);
            EnabButtonOk();
        }

        private void ButtonNullen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Uses the same offset formula as NewZVal, so the current position reads as zero.
            Nullen(Abl.AktPos + D.TasterOffsetPlusDurchmesser(Action == tAction.aUp, false));
        }

        // ##################################################################
        // Demo only

        void DemoValues()
        {
            // Relies on Action already being set to a direction, since NewZVal drops values
            // otherwise.
            Nullen(Abl.rnd.Next(100));
            for (int i = 0; i < 100; i++)
            {
                Abl.AktPos = -50 + Abl.rnd.Next(100);
                NewZVal();
            }
        }

        // Demo only
        // ##################################################################

        private void ButtonNachOben_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Starts only from idle or from an upward pause. A running or downward-paused state
            // rejects the click.
            if (Action != tAction.aNone && Action != tAction.aUpPause) return;
            // A fresh start clears the results and needs a new zero. A resume keeps both.
            if (Action != tAction.aUpPause)
            {
                Reset();
                EnabButtonOk();
                NullDefined = false;
                D.ShowButtonAktive(ButtonNachOben, true, true);
            }
            Action = tAction.aUp;
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenObenOhneStop;

            if (D.Demo) DemoValues();
        }

        private void ButtonNachUnten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Mirrors the upward button: starts from idle or resumes a downward pause.
            if (Action != tAction.aNone && Action != tAction.aDownPause) return;
            if (Action != tAction.aDownPause)
            {
                Reset();
                EnabButtonOk();
                NullDefined = false;
                D.ShowButtonAktive(ButtonNachUnten, true, true);
            }
            Action = tAction.aDown;
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUntenOhneStop;

            if (D.Demo) DemoValues();
        }

        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Action == tAction.aNone) return;
            // A Stop with no recorded value leaves MessungBeendet false, so Ok stays disabled.
            if (Min != int.MaxValue) MessungBeendet = true;
            EnabButtonOk();
            Abl.Abort();
            Action = tAction.aNone;
            D.ShowLastButtonInAktive();
            D.ShowButtonAktive(ButtonPause, false, false);
        }

        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (Action == tAction.aNone) return;
            // Toggles between running and paused in the same direction.
            if (Action == tAction.aUp || Action == tAction.aDown)
            {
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
                }
                if (Action == tAction.aDownPause)
                {
                    Action = tAction.aDown;
                }
            }
        }

        private void ButtonREL_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Takes effect on the next value NewZVal records, which notices the mode change and
            // recomputes the labels.
            D.MinMaxAbsolut = false;
            D.ShowButtonAktive(ButtonREL, !D.MinMaxAbsolut);
            D.ShowButtonAktive(ButtonABS, D.MinMaxAbsolut);
        }

        private void ButtonABS_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.MinMaxAbsolut = true;
            D.ShowButtonAktive(ButtonREL, !D.MinMaxAbsolut);
            D.ShowButtonAktive(ButtonABS, D.MinMaxAbsolut);
        }

        private void CanvasLowerMenüleiste_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
        }
}
