/*
 * Connects the main window's measurement buttons to the sequencer Abl. Each button first lets
 * D.ShowHelp take the click. StartMessen then stores the chosen task in Abl.NextMessaufgabe, marks
 * the button active and resets both value displays. Other handlers switch menus, toggle the
 * diagnostic and curve canvases and logs, and show probe, shortcut, temperature-compensation and
 * correction states. A raw-value curve is drawn on CanvasCurve using the shared fields x, yNull,
 * yAlt and LstL. Battery handlers turn a percentage and a state code into a label, a bar width, a
 * low-battery warning and a timed shutdown. The cone-angle entry sets KonusMessung, which blocks
 * every other measurement start until Enter or cancel clears it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using System.IO.Ports;
using System.Collections.Concurrent;
using WPFMessageBox;

namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    //2020-01-29
    //2020-04-16
    //2020-06-09



    public partial class MainWindow : Window
    {
        //2020-01-29
        public bool StartMessen(Button Button, Abl.tMessaufgabe Messaufgabe)
        {
            // Nothing is queued while Abl is not ready, so a running task is never replaced. The
            // same applies while the cone-angle input is open. Returning false tells callers that
            // no task was started.
            if (!Abl.Ready()) return false;
            if (KonusMessung) return false;

            // Only the demo button resets the demo target-point index to -1. This happens before
            // the task is queued.
            if (Button == ButtonDemoAblauf)
            {
                Abl.DemoZielPunktPosIdx = -1;
            }

            // The task is only stored as the next one; Abl picks it up from there, so this method
            // does not drive the measurement itself.
            Abl.NextMessaufgabe = Messaufgabe;

            D.ShowButtonAktive(Button, true, true);

            // Equivalent to (!Ready && AntastAblauf) || Demo. Ready() was true at the guard above.
            // If it is still true here, Ok stays disabled unless demo mode is on.
            ButtonOk.IsEnabled = !(Abl.Ready() || !Abl.AntastAblauf()) || D.Demo;

            // Clears stale readings from a previous task before the new one produces values.
            ResetWertAnzeigen();

            ButtonAbbruch.IsEnabled = true;

            return true;
        }

        public void ResetWertAnzeigen()
        {
            // Both the D state field and the displayed mode are set, so the stored mode and the
            // visible one stay in step.
            D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
            WertAnzeigeOben(D.tWertAnzeigeOben.waMassstab);
            // The label shows whatever RohToUnitString yields for int.MaxValue. This is the same
            // sentinel that KonusWinkelmessungEnterDelegate writes to iValueExt1.
            LblInValOben.Content = DM.RohToUnitString(int.MaxValue) + " ";

            D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
            WertAnzeigeUnten(D.tWertAnzeigeUnten.waNone);
            LblInValUnten.Content = DM.RohToUnitString(int.MaxValue) + " ";
        }


        //2020-02-01
        public bool StartMessenOrHelp(Button Button, Abl.tMessaufgabe Messaufgabe)
        {
            // In help mode the click only shows help: no task is queued and false is returned.
            if (D.ShowHelp(Button, null)) return false;

            return StartMessen(Button, Messaufgabe);
        }


        private void ButtonAntastungOben_Click(object sender, RoutedEventArgs e)
        {
            // The result is not needed here; the empty block only discards it.
            if (StartMessenOrHelp(ButtonAntastungOben, Abl.tMessaufgabe.maAntastenOben)) { }
        }

        private void ButtonAntastungUnten_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonAntastungUnten, Abl.tMessaufgabe.maAntastenUnten)) { }
        }

        private void ButtonBohrung_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonBohrung, Abl.tMessaufgabe.maBohrungDurchm)) { }
        }

        private void ButtonWelle_Click(object sender, RoutedEventArgs e)
        {
            // A first click, or any click in help mode, starts the shaft task normally. A later
            // click while this task is current does not restart it. If Abl is waiting between
            // steps, the click clears the wait, stops the blinking and marks the button active
            // again. Otherwise the click does nothing.
            if (D.HelpActive || Abl.AktMessaufgabe != Abl.tMessaufgabe.maWelle)
            {
                if (!StartMessenOrHelp(ButtonWelle, Abl.tMessaufgabe.maWelle)) return;
            }
            else
            {
                if (Abl.MessaufgabeStepWait)
                {
                    Abl.MessaufgabeStepWait = false;
                    D.ResetBlinkButton();
                    D.ShowButtonAktive(ButtonWelle, true, true);
                }
            }
        }

        private void ButtonBohrungUnten_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonBohrungUnten, Abl.tMessaufgabe.maBohrungUnten)) { }
        }

        private void ButtonBohrungOben_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonBohrungOben, Abl.tMessaufgabe.maBohrungOben)) { }
        }

        private void ButtonWelleVonUnten_Click(object sender, RoutedEventArgs e)
        {
            // The button is taken from sender rather than from a named field.
            if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maWelleVonUnten)) { }
        }

        private void ButtonWelleVonOben_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maWelleVonOben)) { }
        }

        private void ButtonNut_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonNut, Abl.tMessaufgabe.maNut)) { }
        }

        private void ButtonSteg_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the shaft button: a repeat click only releases a pending step wait
            // of the current task.
            if (D.HelpActive || Abl.AktMessaufgabe != Abl.tMessaufgabe.maSteg)
            {
                if (!StartMessenOrHelp(ButtonSteg, Abl.tMessaufgabe.maSteg)) return;
            }
            else
            {
                if (Abl.MessaufgabeStepWait)
                {
                    Abl.MessaufgabeStepWait = false;
                    D.ResetBlinkButton();
                    D.ShowButtonAktive(ButtonSteg, true, true);
                }
            }
        }

        private void ButtonMinMaxFunkt_Click(object sender, RoutedEventArgs e)
        {
            // Menu switches happen only outside help mode and only when no sequencer task is
            // running. The results grid is hidden before navigating.
            if (D.ShowHelp(sender, e)) return;

            if (!Abl.Ready()) return;

            DataGrid.Visibility = Visibility.Hidden;
            NavigateToMenü(D.tMenü.mMinMax, true);
        }

        private void ButtonRechtwinkligkeit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (!Abl.Ready()) return;

            DataGrid.Visibility = Visibility.Hidden;
            NavigateToMenü(D.tMenü.mRechtWink, true);
        }

        private void Button2D_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (!Abl.Ready()) return;

            DataGrid.Visibility = Visibility.Hidden;

            // The 2D state is reset before navigating, so the 2D page opens with reset data.
            D.Reset2D();

            NavigateToMenü(D.tMenü.m2D, true);
        }

        //2020-04-01
        private void LblDate_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Closing everything from the date label is possible only when D.Ew is set.
            if (D.Ew) CloseAll(true);
        }

        //2020-04-02
        private void DataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pairs with DataGrid_PreviewMouseDown. In the main menu the press sends a left-Ctrl
            // key-down, so a click acts like Ctrl+click and adds to the selection. This release
            // sends the matching key-up and then refreshes the enabled state of the control
            // buttons.
            switch (D.ActMenü)
            {
                case D.tMenü.mMain:
                    D.keybd_event(D.VK_LCONTROL, 0, D.KEYEVENTF_KEYUP, 0);
                    CtrlButtonsEnabled();
                    break;

                case D.tMenü.mNullpunkte:
                    ((PageNullpunkte)MainFrame.Content).CtrlButtonsEnabled();
                    break;
            }
        }

        //2020-04-14
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // A selection made by code is dropped on the first user press, so the user's click
            // starts a fresh selection. The flag is cleared either way.
            if (DataGridAutoSelected) DataGrid.UnselectAll();
            DataGridAutoSelected = false;

            switch (D.ActMenü)
            {
                case D.tMenü.mMain:
                    // Flag value 1 has no key-up bit set, so this is a key press of left Ctrl. The
                    // key is released again in DataGrid_MouseUp.
                    D.keybd_event(D.VK_LCONTROL, 0, 1, 0);//STRG
                    break;

                case D.tMenü.mNullpunkte:
                    // In the zero-point menu every press clears the selection first. The following
                    // click then leaves only the clicked row selected.
                    DataGrid.UnselectAll();
                    break;
            }
        }

        //2020-04-25
        private void ButtonAddVal_Click(object sender, RoutedEventArgs e)
        {
            // Appends one tab-separated line holding the raw probe position and its unit string,
            // ending in CR LF.
            TextBoxTestDM.Text += Abl.AntastPos.ToString() + "\t" + DM.RohToUnitString(Abl.AntastPos) + "\r\n";
        }

        private void ButtonSaveText_Click(object sender, RoutedEventArgs e)
        {
            // Uses the WinForms save dialog. The text box content is written only on OK with a
            // non-empty name, and an existing file is overwritten.
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.FileName = "Testdata.txt";
            sfd.Filter = "Text file|*.txt";
            sfd.Title = "Save an Image File";
            System.Windows.Forms.DialogResult result = sfd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK && sfd.FileName != "")
            {
                System.IO.File.WriteAllText(sfd.FileName, TextBoxTestDM.Text);
            }
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            TextBoxTestDM.Text = "";
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the feedback handled stops WPF from shifting the whole window when touch
            // panning hits the end of the grid.
            e.Handled = true;
        }

        //2020-06-09
        private void LblTime_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opening the diagnostic canvas requires D.Ew or D.DiagWin. Hiding it is always
            // allowed, because a visible canvas passes this check.
            if (!D.Ew && !D.DiagWin && CanvasDiag.Visibility == Visibility.Hidden) return;

            if (CanvasDiag.Visibility != Visibility.Visible)
            {
                CanvasDiag.Visibility = Visibility.Visible;
                D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;
                // Opening the canvas switches the upper display to scale mode and refills the COM
                // port list. The list is cleared first so repeated opening does not duplicate
                // entries. The first port is preselected when any exist.
                WertAnzeigeOben(D.tWertAnzeigeOben.waMassstab);
                List<string> LstCom = new List<string>();
                ListBoxComPorts.Items.Clear();
                LstCom = D.GetAllComPorts();
                for (int i = 0; i < LstCom.Count; i++)
                {
                    ListBoxComPorts.Items.Add(LstCom[i]);
                }
                if (LstCom.Count > 0) ListBoxComPorts.SelectedIndex = 0;
            }
            else
            {
                CanvasDiag.Visibility = Visibility.Hidden;
            }
        }
        //2020-08-12
        private void LabelUnit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The curve canvas can only be opened with D.DiagWin, but it can always be hidden. The
            // curve is reset on both show and hide, so drawing restarts at x = 0.
            if (!D.DiagWin && CanvasCurve.Visibility == Visibility.Hidden) return;

            if (CanvasCurve.Visibility == Visibility.Hidden) CanvasCurve.Visibility = Visibility.Visible; else CanvasCurve.Visibility = Visibility.Hidden;
            ResetCurve();
        }

        private void CBxDoDmLog_Checked(object sender, RoutedEventArgs e)
        {
            // Only sets the D flag; the logging itself happens wherever D.DoCmdLog is read.
            D.DoCmdLog = true;
        }

        private void CBxDoDmLog_Unchecked(object sender, RoutedEventArgs e)
        {
            D.DoCmdLog = false;
        }

        private void OberhalbDatagrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            DataGrid.UnselectAll();
        }

        private void ButtonBohrungMittePositionsanzeige_Click(object sender, RoutedEventArgs e)
        {
            if (StartMessenOrHelp(ButtonBohrungMittePositionsanzeige, Abl.tMessaufgabe.maBohrungsMittelpunkt)) { }
        }

        public void TasterAnzeigen()
        {
            if (D.DoppeltasterAktiv)
            {
                // Button images are brushes taken from the OpacityMask of hidden image elements.
                // Swapping the background therefore swaps the icon.
                ButtonTasterkalibrierung.Background = ImageDoppeltasterSchwarz.OpacityMask;
                ButtonDoppeltasterOben.Visibility = Visibility.Visible;
                ButtonDoppeltasterUnten.Visibility = Visibility.Visible;
                // With the double probe active, the click handlers of the auto-distance and
                // auto-chain buttons are invoked for whichever mode is on. Both buttons are then
                // hidden.
                if (D.AutoDistanz) ButtonAutoDistanz_Click(null, new RoutedEventArgs());
                if (D.AutoKette) ButtonAutoKette_Click(null, new RoutedEventArgs());
                ButtonAutoKette.Visibility = Visibility.Hidden;
                ButtonAutoDistanz.Visibility = Visibility.Hidden;

                // DoppeltasterOben picks which half of the double probe shows as active; the other
                // half shows inactive.
                if (D.DoppeltasterOben)
                {
                    ButtonDoppeltasterOben.Background = ImageDoppeltasterObenAktiv.OpacityMask;
                    ButtonDoppeltasterUnten.Background = ImageDoppeltasterUntenInaktiv.OpacityMask;
                }
                else
                {
                    ButtonDoppeltasterOben.Background = ImageDoppeltasterObenInaktiv.OpacityMask;
                    ButtonDoppeltasterUnten.Background = ImageDoppeltasterUntenAktiv.OpacityMask;
                }
            }
            else
            {
                ButtonTasterkalibrierung.Background = ImageTasterSchwarz.OpacityMask;
                ButtonDoppeltasterOben.Visibility = Visibility.Hidden;
                ButtonDoppeltasterUnten.Visibility = Visibility.Hidden;
                ButtonAutoKette.Visibility = Visibility.Visible;
                ButtonAutoDistanz.Visibility = Visibility.Visible;
            }
        }

        public void SchnelltastenAnzeigen()
        {
            // Values other than the two cases leave the current image unchanged.
            switch (D.Schnelltasten)
            {
                case D.tSchnelltasten.stDoppelt:
                    ImgSchnelltasten.Source = ImgSchnelltastenDoppelt.Source;
                    break;

                case D.tSchnelltasten.stEinfach:
                    ImgSchnelltasten.Source = ImgSchnelltastenEinfach.Source;
                    break;
            }
        }

        public void ShowTK()
        {
            // Thickness is a struct, so the margin is edited as a copy and must be assigned back
            // at the end. Every case sets Top to 0.
            Thickness margin = LblHeat.Margin;
            // tkUmgebung shows ImgTK and tkWerkstück shows ImgTKW. Other values leave both images
            // as they were.
            switch (D.TempKomp)
            {
                case D.tTempKomp.tkNone:
                    ImgTKW.Visibility = Visibility.Hidden;
                    ImgTK.Visibility = Visibility.Hidden;
                    margin.Top = 0;
                    break;

                case D.tTempKomp.tkUmgebung:
                    ImgTKW.Visibility = Visibility.Hidden;
                    ImgTK.Visibility = Visibility.Visible;
                    margin.Top = 0;
                    break;

                case D.tTempKomp.tkWerkstück:
                    ImgTKW.Visibility = Visibility.Visible;
                    ImgTK.Visibility = Visibility.Hidden;
                    margin.Top = 0;
                    break;
            }
            LblHeat.Margin = margin;
        }

        public void ShowKorr()
        {
            Thickness margin = LblKorr.Margin;
            // At most one of ImgKZ, ImgKR and ImgKZR is visible. akX maps to ImgKR. Gray text
            // means no correction; white means a correction is chosen.
            switch (D.AnwenderKorrektur)
            {
                case D.tAnwenderKorrektur.akNone:
                    ImgKZ.Visibility = Visibility.Hidden;
                    ImgKR.Visibility = Visibility.Hidden;
                    ImgKZR.Visibility = Visibility.Hidden;
                    LblKorr.Foreground = Brushes.Gray;
                    margin.Top = 0;
                    break;

                case D.tAnwenderKorrektur.akZ:
                    ImgKZ.Visibility = Visibility.Visible;
                    ImgKR.Visibility = Visibility.Hidden;
                    ImgKZR.Visibility = Visibility.Hidden;
                    LblKorr.Foreground = Brushes.White;
                    margin.Top = 0;
                    break;

                case D.tAnwenderKorrektur.akX:
                    ImgKZ.Visibility = Visibility.Hidden;
                    ImgKR.Visibility = Visibility.Visible;
                    ImgKZR.Visibility = Visibility.Hidden;
                    LblKorr.Foreground = Brushes.White;
                    margin.Top = 0;
                    break;

                case D.tAnwenderKorrektur.akZX:
                    ImgKZ.Visibility = Visibility.Hidden;
                    ImgKR.Visibility = Visibility.Hidden;
                    ImgKZR.Visibility = Visibility.Visible;
                    LblKorr.Foreground = Brushes.White;
                    margin.Top = 0;
                    break;
            }
            // Red overrides gray or white whenever the correction state is off, the axis is not
            // referenced, or the first Z correction table has fewer than two entries. LstZKorr
            // must hold at least one table for this index to work.
            if (!DM.KorrState || !DM.Referenziert || (DM.LstZKorr[0].Count < 2))
                LblKorr.Foreground = Brushes.Red;

            if (DM.Referenziert) LblReferenziert.Content = "JA"; else LblReferenziert.Content = "NEIN";
            LblKorr.Margin = margin;
        }

        //2020-08-12
        private void ResetCurve()
        {
            // Removes every drawn line from the canvas and empties LstL. Setting x to 0 makes the
            // next AddValToCurve start a new baseline.
            for (int i = 0; i < LstL.Count; i++)
            {
                CanvasCurve.Children.Remove(LstL[i]);
            }
            LstL.Clear();
            x = 0;
        }

        private void RepaintCurve(int yOffset)
        {
            // Removes all drawn segments without redrawing them. The following segments are drawn
            // against the shifted yNull.
            for (int i = 0; i < LstL.Count; i++)
            {
                CanvasCurve.Children.Remove(LstL[i]);
            }
            LstL.Clear();

        }

        /// <summary>
        /// One raw unit is one pixel. The plot is 695 px wide with its centre line at y = 270, so
        /// it covers yNull ± 270 raw units. The first call stores the value as baseline yNull and
        /// previous value yAlt, and draws the grey centre line. Later calls draw one 1-px-wide
        /// segment each. After x passes 695 the curve is reset and this value becomes the new
        /// baseline.
        /// </summary>
        private void AddValToCurve(int RohVal)
        {
            if (x == 0)
            {
                yNull = RohVal;
                yAlt = RohVal;
                x = 1;
                LstL.Add(new Line() { X1 = 0, Y1 = 270, X2 = 695, Y2 = 270, Stroke = Brushes.DarkGray, StrokeThickness = 1 });
                CanvasCurve.Children.Add(LstL[LstL.Count - 1]);
            }
            else
            {
                if (x > 695)
                {
                    ResetCurve();
                    AddValToCurve(RohVal);
                }
                else
                {
                    // When a value leaves the band, the window shifts by a full 540 units and the
                    // old lines are cleared. Example: yNull 1000 and RohVal 1300 gives a
                    // difference of 300, which is over 270. yNull becomes 1540 and the segment
                    // ends at Y = 270 - (1300 - 1540) = 510.
                    if (RohVal - yNull > 270)
                    {
                        yNull = yNull + 540;
                        RepaintCurve(-540);
                    }
                    if (RohVal - yNull < -270)
                    {
                        yNull = yNull - 540;
                        RepaintCurve(540);
                    }
                    // WPF y grows downward, so values above yNull are drawn above the centre line.
                    // Y1 uses the previous value against the current yNull, so after a shift the
                    // segment still starts at the right height.
                    LstL.Add(new Line() { X1 = x - 1, Y1 = 270 - (yAlt - yNull), X2 = x, Y2 = 270 - (RohVal - yNull), Stroke = Brushes.Black, StrokeThickness = 1 });
                    CanvasCurve.Children.Add(LstL[LstL.Count - 1]);
                    yAlt = RohVal;
                    x++;
                }
            }
        }

        private void HandleBattRoh(uint BattRoh)
        {
        }
        private void HandleBattProzent1(int BattProz, int State)
        {
            // Without a battery the missing-battery image and the red bar are shown; nothing is
            // logged and no warnings are handled.
            if (!FT260.BatteryPresent)
            {
                ImgBattFehlt.Visibility = Visibility.Visible;
                LblBattProz.Visibility = Visibility.Hidden;
                RectBatt.Visibility = Visibility.Hidden;
                RectBattRed.Visibility = Visibility.Visible;
            }
            else
            {
                ImgBattFehlt.Visibility = Visibility.Hidden;
                ImgBatt.Visibility = Visibility.Visible;
                LblBattProz.Visibility = Visibility.Visible;
                LblBattProz.Visibility = Visibility.Visible;
                RectBatt.Visibility = Visibility.Visible;
                // Builds the log line: percentage as three digits with " %", then the actual and
                // maximum values from FT260, then the read error as four hex digits, separated by
                // tabs. It is only written when D.DoLogBatt is set.
                D.BattLogString = BattProz.ToString("000") + " %\t" + FT260.BattValAct.ToString() + "\t" + FT260.BattValMax.ToString() + " \t" + FT260.ReadBattError.ToString("X4");
                if ( D.DoLogBatt)
                {
                    D.LogBatt(D.BattLogString);
                    BattProzAlt = BattProz;
                }

                // Any state other than -2 cancels a running shutdown countdown.
                if (State != -2) BattLowShutDown = 0;
                if (State == -1)//Laden
                {
                    // The label still holds the previous percentage here, because the content is
                    // only updated further down.
                    AddToDmLog(LblBattProz.Content.ToString());
                    RectBattRed.Visibility = Visibility.Hidden;
                }
                else if (State == -2)//Error Batt 0
                {
                    AddToDmLog("Error Batt 0");
                    RectBattRed.Visibility = Visibility.Hidden;
                    // BattLow is set to 2, so the check below is true and both boxes close when a
                    // power adapter is present. On battery power, only the first -2 call starts
                    // the countdown and records its start tick; later -2 calls keep the original
                    // tick.
                    BattLow = 2;//Für schnelle Batterieentladung
                    if (!FT260.PowerAdapterPresent)
                    {
                        if (BattLowShutDown == 0)
                        {
                            BattLowShutDown = 1;
                            BattLowShutDownStartTick = Environment.TickCount;
                        }
                        else
                        {
                        }
                    }
                    else
                    {
                        if (BattLow > 1)
                        {
                            WPFMessageBox.MessageBox.Close(ref MessageBoxBattLow);
                            WPFMessageBox.MessageBox.Close(ref MessageBoxBattLowShutDown);
                        }
                        BattLowShutDown = 0;
                        // 101 lies above every real percentage from 0 to 100, so the next
                        // measurement state records a new minimum.
                        BattProzMin = 101;
                    }
                }
                else if (State == -3)//Messung
                {
                    RectBattRed.Visibility = Visibility.Hidden;
                    if (!FT260.PowerAdapterPresent)
                    {
                        // On battery power during measurement, each new minimum sets BattLow to 1
                        // and triggers the warning below. Example: minimum 101, reading 40 warns
                        // and stores 40. A second reading of 40 does not warn, but 39 warns again.
                        if (BattLow < 2)
                            if (BattProz < BattProzMin)
                            {
                                BattLow = 1;//Fast leer
                                BattProzMin = BattProz;
                            }
                        if (BattLow == 0)
                        {
                        }
                    }
                    else
                    {
                        // With a power adapter, any open low-battery or shutdown box is closed and
                        // all low-battery tracking is reset.
                        if (BattLow > 0)
                        {
                            WPFMessageBox.MessageBox.Close(ref MessageBoxBattLow);
                            WPFMessageBox.MessageBox.Close(ref MessageBoxBattLowShutDown);
                        }
                        BattLow = 0;
                        BattLowShutDown = 0;
                        BattProzMin = 101;
                    }
                }
                else
                {
                    // All other states, including -4 for charged, store the current percentage as
                    // the new minimum and show the red bar. Charged also closes the current box if
                    // a warning was pending.
                    if (State != -1) BattProzMin = BattProz;
                    RectBattRed.Visibility = Visibility.Visible;
                    if (State == -4)//geladen
                    {
                        if (BattLow > 0) WPFMessageBox.MessageBox.CloseCurrent();
                        BattLow = 0;
                    }
                }

                LblBattProz.Content = BattProz.ToString() + " %";
                // Integer arithmetic on a 35-px bar: 57 % gives 35 * 57 / 100 = 1995 / 100 = 19
                // px.
                RectBatt.Width = 35 * BattProz / 100;

                // Stage 1 shows the shutdown box once 10 s have passed. It then moves to stage 2
                // and restarts the tick, so the shutdown at stage 3 comes 30 s after the box
                // appears. Subtracting TickCount values still yields the elapsed time when the
                // counter wraps.
                if (BattLowShutDown > 0)
                {
                    if (Environment.TickCount - BattLowShutDownStartTick > 30000)
                    {
                        if (BattLowShutDown < 3)
                        {
                            BattLowShutDown = 3;
                            D.UartCmdAndWindowsShutDown();
                        }
                    }
                    if (Environment.TickCount - BattLowShutDownStartTick > 10000)
                    {
                        if (BattLowShutDown == 1)
                        {
                            BattLowShutDown = 2;
                            WPFMessageBox.MessageBox.Close(ref MessageBoxBattLow);
                            MessageBoxBattLowShutDown = WPFMessageBox.MessageBox.Create(Translate.ButtonContents, LblMsgBattLowShutDown.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                            WPFMessageBox.MessageBox.Show(MessageBoxBattLowShutDown);
                            BattLowShutDownStartTick = Environment.TickCount;
                        }
                    }
                }
                // The plain low-battery warning is shown only when no shutdown countdown is
                // running. Any open shutdown box is closed first. BattLow ends at 0, so the next
                // warning needs a new minimum.
                if ((BattLowShutDown == 0) && (BattLow > 0))
                {
                    if (BattLow == 1)
                    {
                        BattLow = 2;
                        WPFMessageBox.MessageBox.Close(ref MessageBoxBattLowShutDown);
                        MessageBoxBattLow = WPFMessageBox.MessageBox.Create(Translate.ButtonContents, LblMsgBattLow.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                        WPFMessageBox.MessageBox.Show(MessageBoxBattLow);
                        BattLowStartTick = Environment.TickCount;
                        BattLow = 0;
                    }
                }
            }
        }
        private void HandleBattProzent5(int BattProzent5, int State)
        {
            // For states other than -1 and -2, the last five-percent value is recorded. Apart from
            // making the label and bar visible, nothing else is updated here.
            LblBattProz.Visibility = Visibility.Visible;
            RectBatt.Visibility = Visibility.Visible;
            if ((State != -1) && (State != -2))
            {
                if (BattProzent5 != BattProz5Alt)
                {
                    BattProz5Alt = BattProzent5;
                }
            }
        }
        //2020-10-24
        private void ButtonKonusWinkelmessung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (!Abl.Ready()) return;

            if (KonusMessung) return;

            // Disables every main-menu button except this one. Ok is enabled only once the text
            // box holds text. A numeric keypad bound to TextBoxEingabe is shown, and Enter is
            // routed to KonusWinkelmessungEnterDelegate. KonusMessung is set last and blocks
            // StartMessen and repeated clicks until the input closes.
            D.DisableAllButtons(App.AppWindow, (int)D.tMenü.mMain);
            ButtonKonusWinkelmessung.IsEnabled = true;
            D.ShowButtonAktive(ButtonKonusWinkelmessung, true, true);
            ButtonOk.IsEnabled = TextBoxEingabe.Text != "";
            ButtonAbbruch.IsEnabled = true;
            D.ShowNumTast(150, 300, false, TextBoxEingabe);
            D.NT.SetEnterDelegate(KonusWinkelmessungEnterDelegate);
            CanvasEingabe.Visibility = Visibility.Visible;

            TextBoxEingabe.Focus();
            TextBoxEingabe.SelectAll();


            KonusMessung = true;
        }

        /// <summary>
        /// Fügt abgelegten Wert in Wertliste ein
        /// </summary>
        /// <returns>False wenn Enterdrücken nicht ausgewertet wurde damit soll Pzeichenreset erhalten bleiben
        /// True bedeutet Pzeichenreset</returns>
        //2020-10-24
        public bool KonusWinkelmessungEnterDelegate()
        {
            string s = TextBoxEingabe.Text;
            double d5;
            // Text that does not parse, or a length of zero, returns false. The input stays open
            // because the typed length is the divisor below.
            if (!double.TryParse(s, out d5)) return false;

            if (d5 == 0) return false;

            double d, dKegelwinkel;
            int RowL, RowR, iL, iR;
            string SL, SR;

            // Needs two selected measurement values. Their raw difference is converted to units
            // and made positive. The cone angle in degrees is atan(difference / length). Example:
            // difference 1 and length 2 give 26.56505°, stored as 2656505 after multiplying by
            // 100000 and truncating.
            if (D.GetSelectedMesswertBerechnungsIdxsAndIdsAndValues(out RowL, out RowR, out SL, out SR, out iL, out iR)) //2020-06-15
            {
                d = DM.RohToUnit((iR - iL));
                if (d < 0) d = -d;
                dKegelwinkel = Math.Atan(d / d5) * 180 / Math.PI;

                Messwert mw = new Messwert();

                mw.MesswertTyp = D.tMesswertTyp.mtKegelWinkel_;
                mw.NullpunktTyp = (int)Abl.tNullpunktTyp.ntNone;
                mw.ImageNull = "";

                mw.iId = D.NextMesswertId();
                mw.iValueZ1 = (int)(dKegelwinkel * 100000);
                mw.iValueExt1 = int.MaxValue;
                // The comment records SL and SR, the two source values, in square brackets.
                mw.Comment = "[" + SL + "/" + SR + "]";
                AddMesswert(mw, D.tWertAnzeigeOben.waKonusWinkel, D.tWertAnzeigeUnten.waNone);
            }

            // The input is closed and the buttons are restored even when no value pair was
            // selected. In that case no Messwert is added.
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.HideNumTast();
            D.ShowLastButtonInAktive();
            CtrlButtonsEnabled();
            D.EnableAllDisabledButtons();
            KonusMessung = false;
            return true;
        }

        //2020-06-23
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The key filter receives the current unit flag and the number of decimal places for
            // the active resolution and unit.
            e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, D.bVkEinheit[(int)D.Einheit], D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            string s = (sender as TextBox).Text;
            // Ok on the main window follows whether the edited text box is empty.
            App.AppWindow.ButtonOk.IsEnabled = s.Length > 0;
        }

        private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While D.PreventFocusLost is set, the text box keeps keyboard focus.
            e.Handled = D.PreventFocusLost;
        }

        //2020-10-27
        private void HandleKonusMessungCancel()
        {
            // Closes the cone input without storing a value. It restores the buttons and clears
            // KonusMessung so measurements can start again.
            D.EnableAllDisabledButtons();
            D.HideNumTast();
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.ShowLastButtonInAktive();
            KonusMessung = false;
        }
        //2020-10-27
        private void HandleKonusMessungOk()
        {
            // The result is ignored. Invalid input therefore leaves the cone input open, just as
            // pressing Enter does.
            KonusWinkelmessungEnterDelegate();
        }

        private void CbxDoLogMw_Checked(object sender, RoutedEventArgs e)
        {
            D.StartMwLog();
        }

        private void CbxDoLogMw_Unchecked(object sender, RoutedEventArgs e)
        {
            D.StopMwLog();
        }

        public void StopMwLog()
        {
            // Unchecking the box raises its Unchecked event, which calls D.StopMwLog. If the box
            // is already unchecked, no event is raised.
            CbxDoLogMw.IsChecked = false;
        }

        private void CbxDoLogBrightness_Checked(object sender, RoutedEventArgs e)
        {
            D.StartBrightLog();
        }

        private void CbxDoLogBrightness_Unchecked(object sender, RoutedEventArgs e)
        {
            D.StopBrightLog();
        }

        public void StopBrightLog()
        {
            // Works like StopMwLog: unchecking raises the Unchecked handler, which stops the
            // brightness log in D.
            CbxDoLogBrightness.IsChecked = false;
        }

        private void ButtonProg_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // A running sequencer task is aborted before the program menu opens.
            if (!Abl.Ready())
            {
                Abl.Abort();
                D.ShowLastButtonInAktive();
            }
            int cnt = DataGrid.SelectedItems.Count;
            MessageBoxResult mbr = MessageBoxResult.No;
            // The question is asked only when there are at least two measurement values. If none
            // are selected, all are selected first. With fewer values the answer stays No, which
            // opens the program menu directly.
            if (D.LstMesswerte.Count > 1)
            {
                if (cnt == 0)
                {
                    DataGrid.SelectAll();
                }
                mbr = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgProgAusMesswerten.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
            }
            // Cancel drops the selection and keeps the grid visible. Yes and No hide the grid.
            if (mbr == MessageBoxResult.Cancel)
            {
                DataGrid.UnselectAll();
            }
            else
            {
                DataGrid.Visibility = Visibility.Hidden;
            }

            if (mbr == MessageBoxResult.Yes)
            {
                int cnt2 = DataGrid.SelectedItems.Count;
                // More than 100 selected values are refused with a message, and the grid is shown
                // again.
                if (cnt2 > 100)//Maximale Zahl der Prgschritte 100
                {
                    WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgZuVieleProgSchritte.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.None);
                    DataGrid.Visibility = Visibility.Visible;
                    return;
                }
                else
                {
                    D.ProgSelectCallMenü = D.ActMenü;
                    NavigateToMenü(D.tMenü.mProgSelect, true);
                    // Navigation does not update the frame content at once. Events are pumped
                    // until the frame holds a PageProgSelect, and only then is the program built
                    // from the selected values.
                    do
                    {
                        D.DoEvents();
                    } while (MainFrame.Content as PageProgSelect == null);
                    if (!(MainFrame.Content as PageProgSelect).ProgFromMwList())
                    {
                        return;
                    }
                }
            }
            else if (mbr == MessageBoxResult.No)
            {
                D.ProgSelectCallMenü = D.ActMenü;
                NavigateToMenü(D.tMenü.mProgSelect, true);
            }
        }

        //2020-11-20 In Versuchen
        private bool KillHelp()
        {
            return false;
        }

        private void BtnBeep_Click(object sender, RoutedEventArgs e)
        {
            // Plays the same length through BMC.Beep and Console.Beep at 800 Hz. The label shows
            // the length just used, and each click adds 50 ms.
            BMC.Beep(1, Duration, 0);
            Console.Beep(800, Duration);
            BtnBeep.Content = "Beep " + Duration.ToString() + "ms";
            Duration = Duration + 50;
        }

        private void BtnTest1_Click(object sender, RoutedEventArgs e)
        {
            // Queues a UART command that reads the brightness value.
            FT260.AddNextUartCmd((uint)FT260.tUartCmds.GetBrightVal);
        }

        private void BtnShutDown2_Click(object sender, RoutedEventArgs e)
        {
            //2021-02-26 Es ist schon alles was danach passieren soll in der Funktion
            D.WindowsShutDown();
        }

        private void BtnShutDown3_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnShutDown4_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnShutDown4_Copy_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ButtonClearLog_Click(object sender, RoutedEventArgs e)
        {
            TextBoxDmLog.Clear();
        }

        private void BtnBootloader_Click(object sender, RoutedEventArgs e)
        {
            FT260.SetBootLoader();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // Closes the FT260 connection and initializes it again.
            FT260.Close();
            FT260.Init();
        }

        private void Canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Clears the selection on whichever page is showing. A type check guards each cast,
            // since the frame may still hold another page.
            if (D.ActMenü == D.tMenü.mMain) DataGrid.UnselectAll();
            if (D.ActMenü == D.tMenü.mProgSelect) if (MainFrame.Content is PageProgSelect) ((PageProgSelect)MainFrame.Content).UnselectAll();
            if (D.ActMenü == D.tMenü.mMenüMessdaten) if (MainFrame.Content is PageMenüMessdaten) ((PageMenüMessdaten)MainFrame.Content).UnselectAll();
        }

        private void BtnTest2_Click(object sender, RoutedEventArgs e)
        {
            DM.SendXKorrDataTest();
        }

        //2021-03-01
        public void ButtonSavePDF_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Saving is refused when the results folder holds 500 or more files.
            if (D.FileCount(D.MessDataPath) >= 500)
            {
                WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgErgListeVoll.Content.ToString() + " " + LblMsgKeinSpeichern.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK, MessageBoxOptions.None);
                return;
            }

            // The file name combines the path, a "Results" project name and the current time.
            // After saving, the oldest files in the folder are deleted.
            SaveMesswertListeToPDF(D.MessDataPath + "\\" + D.FileNamePrj("Results", DateTime.Now) + ".pdf", D.LstMesswerte, true, true);

            D.DeleteOldestFiles(D.MessDataPath);
        }
    }
}
