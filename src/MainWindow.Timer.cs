/*
 * Holds the main window's timer ticks and readout display code. A reference-run prompt starts a
 * background run, shortcut keys start measurements, and an automatic distance value is built from
 * the latest readings. The seconds tick handles device recovery, a battery test, start-up
 * counters, the clock, per-second counters and the live-feed LED. The blink tick animates the
 * data-transfer button, using its Uid as a two-state phase flag ("1" or "") that
 * SetButtonDatenübertragung also toggles. The readout methods take symbols and texts for the upper
 * and lower displays from shared settings, and ActivateMainView switches the window between the
 * main view and a state where only cancel and Ok are usable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Management;
using System.Windows.Media;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using WPFMessageBox;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Drawing.Printing;
using System.Security.Claims;
using PdfFileWriter;

namespace _817_WPF
{
    public partial class MainWindow : Window
    {
        #region Referenzfahrt

        /// <summary>
        /// Asks the user whether to start a reference run. The wording depends on whether the
        /// reference was never detected or was lost. Only a Yes starts the run; any other answer
        /// returns straight to the main view.
        /// </summary>
        private void RefPunktFahrt()
        {
            MessageBoxResult result = MessageBoxResult.No;
            // Both prompts default to No and end with the same start request and working-area
            // text. Only the first line differs between the two cases.
            if (DM.RefStatus == DM.tRefStatus.rsNotDetected) result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgNichtReferenziert.Content.ToString() + "\n" + LblMsgRefStart.Content.ToString() + "\n" + LblMsgArbeitsbereichFrei.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
            else result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgRefpunktVerloren.Content.ToString() + "\n" + LblMsgRefStart.Content.ToString() + "\n" + LblMsgArbeitsbereichFrei.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);

            if (result == MessageBoxResult.Yes)
            {
                // ShowAsync does not wait for the user, so the run starts right after it while the
                // Cancel box stays open. The numeric argument is passed through as given.
                WPFMessageBox.MessageBox.ShowAsync(Translate.ButtonContents, LblMsgReffahrt.Content.ToString(), App.AppWindowHandle, 41768, "", WPFMessageBox.MessageBoxButton.Cancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                RefFahrtAsync();
            }
        else ActivateMainView(true);
        }

        /// <summary>
        /// Runs the reference-run method on a thread-pool thread and awaits it there. The UI thread
        /// is not blocked, and because this is async void, RefPunktFahrt returns before the run has
        /// finished.
        /// </summary>
        public static async void RefFahrtAsync()
        {
            await Task.Run(() => DM.RefFahrtAsyncMethod());     // Task (task-based asynchronous operation) => https://docs.microsoft.com/en-us/dotnet/api/system.threading.tasks.task?view=netframework-4.8
        }

        #endregion
        /// <summary>
        /// Maps a shortcut key to a measurement; Up selects the upper key and false the lower key.
        /// In doubled shortcut mode both keys start a hole-diameter measurement from the main or 2D
        /// menu, and Up is ignored. Otherwise, in the main menu Up probes from above and false from
        /// below, and the Z-correction page forwards to its own probing buttons. In any other menu
        /// nothing happens.
        /// </summary>
        public void QuickStart(bool Up)
        {
            if (D.Schnelltasten == D.tSchnelltasten.stDoppelt)
            {
                if (D.MenüIsElementOf(D.ActMenü, new List<D.tMenü>() { D.tMenü.mMain, D.tMenü.m2D })) StartMessen(null, Abl.tMessaufgabe.maBohrungDurchm);
            }
            else
            {
                if (D.MenüIsElementOf(D.ActMenü, new List<D.tMenü>() { D.tMenü.mMain }))
                {
                    if (Up) StartMessen(null, Abl.tMessaufgabe.maAntastenOben);
                    else StartMessen(null, Abl.tMessaufgabe.maAntastenUnten);
                }
                else if (D.ActMenü == D.tMenü.mZKorrektur)
                {
                    // The enabled state of the upper probing button gates both directions, so if
                    // it is disabled neither key acts. The cast expects MainFrame to hold a
                    // PageZKorrektur whenever the menu is mZKorrektur.
                    if ((MainFrame.Content as PageZKorrektur).ButtonAntastungOben.IsEnabled)
                    {
                        if (Up) (MainFrame.Content as PageZKorrektur).ButtonAntastungOben_Click(null, null);
                        else (MainFrame.Content as PageZKorrektur).ButtonAntastungUnten_Click(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current heat text and writes a temperature log entry on every call.
        /// </summary>
        private void ShowHeat()
        {
            LblHeat.Content = DM.sHeat;
            D.LogTemp();
        }
        /// <summary>
        /// When automatic distance is on, stores a new distance value. It equals the newest entry
        /// (index 0) minus the first of entries 1 and 2 that is not itself a distance or USB value.
        /// Example: if entry 1 is a distance and entry 2 is a probe reading, Ind becomes 2, and
        /// values 1500 and 1200 give 300. If the list is too short or neither index qualifies,
        /// nothing is added.
        /// </summary>
        private void AddMesswertAutoDistanz()
        {
            int Diff;
            int Ind = 1;
            Messwert Mw;

            if (D.AutoDistanz == false) return;
            // Checks index 1 and then index 2. It returns when the list has no entry at that
            // index, and breaks with Ind set on the first entry that is not distance or USB. It
            // returns after index 2 when both entries were distance or USB values.
            for (int i = 1; i <= 2; i++)
            {
                if (D.LstMesswerte.Count < i + 1) return;       // Index1 und 2 vorhanden?
                if (D.MesswertTypIsElementOf(D.LstMesswerte[i].MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtUSB }) == false)
                {
                    Ind = i;
                    break;
                }
                if (i == 2) return;
            }

            int Id0, Val0, Id1, Val1;
            bool isOffLen0, isOffLen1;
            // Both lookups must succeed, otherwise no value is created. The difference Val0 - Val1
            // is therefore newest minus older.
            if (D.GetMesswertIdAndValue(0, out Id0, out Val0, out isOffLen0) == false) return;
            if (D.GetMesswertIdAndValue(Ind, out Id1, out Val1, out isOffLen1) == false) return;
            Diff = Val0 - Val1;
            // The new value keeps the difference in iValueZ1 and Int32.MaxValue in iValueExt1. Its
            // comment names both source ids as "[id0/id1]".
            Mw = new Messwert
            {
                MesswertTyp = D.tMesswertTyp.mtDistanz,
                NullpunktTyp = -5,
                ImageNull = "",
                iId = D.NextMesswertId(),
                iValueZ1 = Diff,
                Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtDistanz],
                iValueExt1 = Int32.MaxValue,
                Comment = "[" + D.IdString(Id0) + "/" + D.IdString(Id1) + "]",
            };
            D.MesswertSpeichern(Mw);
            // In live-feed mode, entries 1 and 0 are read after storing and sent in that order.
            // Whatever the list holds at that point is what gets sent.
            if (D.DataModus == D.tDataModus.dmLifeFeed) // LifeFeed
            {
                List<Messwert> Mwx = new List<Messwert>();
                Mwx.Add(D.LstMesswerte[1]);
                Mwx.Add(D.LstMesswerte[0]);
                DataSend.LstMesswerteSenden(Mwx, false);
            }
            // Shows the new value in the upper readout with the distance symbol and clears the
            // lower readout.
            NeuMesswertanzeige(Mw, D.tWertAnzeigeOben.waDistanz, D.tWertAnzeigeUnten.waNone);
        }

        #region Timer
        /// <summary>
        /// Called once per seconds-timer tick. Every counter below counts these calls, so its
        /// limits are in ticks (seconds).
        /// </summary>
        public void TimerSek_Tick()
        {
            if (FT260.State < 0)
            {
                // While the device state is negative, close and re-init are attempted at most once
                // every 10000 ms. The cast to uint keeps the elapsed time correct when
                // Environment.TickCount wraps. Example: last = int.MaxValue - 1000 and now =
                // int.MinValue + 9000 give 10001.
                if ((uint)(Environment.TickCount - FT260_Reset_LastTick) > 10000)
                {
                    FT260_Reset_LastTick = Environment.TickCount;
                    FT260.Close();
                    FT260.Init();
                }
            }
            // In battery test mode, the current value drops by one per tick. The percentage is
            // recomputed from the current and maximum values, and the result is posted to the
            // window as a message.
            if (BattTest)
            {
                BattValAct--;
                FT260.BattValAct = BattValAct;
                FT260.BattValMax = BattValMax;
                FT260.CalcBattProzent();
                D.PostMessage(App.AppWindowHandle, 36772, FT260.BattProz1, FT260.BattState);
            }


            // StartTick climbs to 11 and then stays there. The == 10 branch therefore runs once,
            // on the tick it reaches 10, and turns off start command logging.
            if (StartTick < 11) StartTick++;
            if (StartTick == 10)
            {
                D.DoStartCmdLog = false;
            }

            // While the flag is set, the 60th tick clears it and reactivates the main view if the
            // main menu is still open. StartTimeOutTick is not reset here, so it keeps counting
            // past 60, and a later timeout only fires if the counter is set back first.
            if (StartTimeOutCtrl)
            {
                StartTimeOutTick++;
                if (StartTimeOutTick == 60)
                {
                    StartTimeOutCtrl = false;
                    if (D.ActMenü == D.tMenü.mMain) ActivateMainView(true);
                }
            }


            // DateTime.Now is read once, so the date, time and settings-page clocks all show the
            // same instant. "d" and "T" use the current culture's short date and long time
            // patterns.
            DateTime now = DateTime.Now;
            LblDate.Content = now.ToString("d");     // "20.09.2018"
            LblTime.Content = now.ToString("T");     // "16:06:18"
            // WaitSekTick stops at 1000, so it is bounded.
            if (WaitSekTick < 1000) WaitSekTick++;

            D.CtrlScreenSaveAndAutoOff();
            ShowKorr();
            ShowTK();




            // The Z, X and input counts are shown and then reset on each tick. The labels
            // therefore show what arrived during the last second.
            LblMwZCnt.Content = MwZCnt.ToString();
            LblMwXCnt.Content = MwXCnt.ToString();
            MwZCnt = 0;
            MwXCnt = 0;
            LblTestCnt.Content = DM.DmInCnt.ToString();
            DM.DmInCnt = 0;

            // PrinterStartTick also stops at 11. The printer port restart happens only if the
            // printer link is selected on the single tick when the counter is 10.
            if (PrinterStartTick < 11)
            {
                PrinterStartTick++;
            }
            if (D.DataVerbindung == D.tDataVerbindung.dvDrucker)
            {
                if (PrinterStartTick == 10)
                {
                    DataSend.RestartPortAsync();
                }
            }
            // The LED is hidden when no data link is set. With the radio link and no connection it
            // is grey. Otherwise it is grey in send mode and lime in live-feed mode, and any other
            // mode leaves the fill as it was.
            if (D.DataVerbindung == D.tDataVerbindung.dvOff) LedLifeFeed.Visibility = Visibility.Hidden;
            else
            {
                LedLifeFeed.Visibility = Visibility.Visible;
                if ((D.DataVerbindung == D.tDataVerbindung.dvMarComFunk) && (!ANT.Connected)) LedLifeFeed.Fill = Brushes.Gray;
                else
                {
                    switch (D.DataModus)
                    {
                        case D.tDataModus.dmSenden:
                            LedLifeFeed.Fill = Brushes.Gray;
                            break;
                        case D.tDataModus.dmLifeFeed:
                            LedLifeFeed.Fill = Brushes.Lime;
                            break;
                    }
                }
            }
            // Detects the help window closing by comparing against the previous tick. Only a
            // change from open to closed clears HelpActive and resets the blinking button, so a
            // help window never seen open does not end help mode.
            if (D.HelpActive)
            {
                bool HelpOpen = D.IsWindow(D.HelpHandle);
                if (HelpOpen == false && HelpOpenAlt)
                {
                    D.HelpActive = false;
                    D.ResetBlinkButton();
                }
                HelpOpenAlt = HelpOpen;
            }
            // The settings and start-config pages show the clock and get the same time when they
            // are the current page. The type check keeps the as-cast from yielding null.
            if (D.ActMenü == D.tMenü.mMenüGeräteeinstellungen) if (MainFrame.Content is PageMenüGeräteeinstellungen) (MainFrame.Content as PageMenüGeräteeinstellungen).SetTime(now);
            if (D.ActMenü == D.tMenü.mStartConfig) if (MainFrame.Content is PageStartConfig) (MainFrame.Content as PageStartConfig).SetTime(now);

        }
        /// <summary>
        /// BlinkCount cycles 0, 1, 2. Branches guarded by BlinkCount == 0 switch images once every
        /// three ticks, while unguarded toggles switch on every tick. Each toggle reads Uid to pick
        /// the other image and flips it.
        /// </summary>
        public void TimerBlink_Tick()
        {
            BlinkCount++;
            if (BlinkCount > 2) BlinkCount = 0;
            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvMarComFunk:
                    // For the radio link, the connection is checked on every tick. Connected shows
                    // a steady image, and opened but not connected alternates two images every
                    // tick. Not opened shows a steady image when the stick is present, or blinks
                    // at the slow rate when it is missing.
                    ANT.CotrolConnection();
                    if (ANT.Connected)
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunkConnected.OpacityMask;
                        ButtonDatenübertragung.Uid = "";
                    }
                    else if (ANT.Opened)
                    {
                        if (ButtonDatenübertragung.Uid == "1")
                        {
                            ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunkOpened.OpacityMask;
                            ButtonDatenübertragung.Uid = "";
                        }
                        else
                        {
                            ButtonDatenübertragung.Background = ImgDatenübertragungBrineren.OpacityMask;
                            ButtonDatenübertragung.Uid = "1";
                        }
                    }
                    else
                    {
                        if (ANT.iStickConnected)
                        {
                            ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunk.OpacityMask;
                            ButtonDatenübertragung.Uid = "1";
                        }
                        else
                        {
                            if (BlinkCount == 0)
                            {
                                if (ButtonDatenübertragung.Uid == "1")
                                {
                                    ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunk.OpacityMask;
                                    ButtonDatenübertragung.Uid = "";
                                }
                                else
                                {
                                    ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunkIStick.OpacityMask;
                                    ButtonDatenübertragung.Uid = "1";
                                }
                            }
                        }
                    }
                    break;
                // For the printer link, inactive Bluetooth and a missing connection each blink on
                // BlinkCount 0 with their own image pair. When connected, a ready printer shows
                // blue steadily and a busy one toggles blue and plain on every tick.
                case D.tDataVerbindung.dvDrucker:
                    if (!Star.BluetoothActive)
                    {
                        if (BlinkCount == 0)
                        {
                            if (ButtonDatenübertragung.Uid == "1")
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungDrucker_StickFehlt.OpacityMask;
                                ButtonDatenübertragung.Uid = "";
                            }
                            else
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungUSB_NC.OpacityMask;
                                ButtonDatenübertragung.Uid = "1";
                            }
                        }
                    }
                    else if (!Star.Connected)
                    {
                        if (BlinkCount == 0)
                        {
                            if (ButtonDatenübertragung.Uid == "1")
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtRot.OpacityMask;
                                ButtonDatenübertragung.Uid = "";
                            }
                            else
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungDrucker.OpacityMask;
                                ButtonDatenübertragung.Uid = "1";
                            }
                        }
                    }
                    else
                    {
                        if (DataSend.PrintReady)
                        {
                            ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtBlau.OpacityMask;
                            ButtonDatenübertragung.Uid = "";
                        }
                        else
                        {
                            if (ButtonDatenübertragung.Uid == "1")
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtBlau.OpacityMask;
                                ButtonDatenübertragung.Uid = "";
                            }
                            else
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungDrucker.OpacityMask;
                                ButtonDatenübertragung.Uid = "1";
                            }
                        }
                    }
                    break;
                // For USB, a connection shows the USB image steadily; otherwise it alternates with
                // the not-connected image on BlinkCount 0. Other link types leave the button
                // unchanged in this tick.
                case D.tDataVerbindung.dvUSB:
                    if (DataSend.USBConnected)
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungUSB.OpacityMask;
                        ButtonDatenübertragung.Uid = "1";
                    }
                    else
                    {
                        if (BlinkCount == 0)
                        {
                            if (ButtonDatenübertragung.Uid == "1")
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungUSB.OpacityMask;
                                ButtonDatenübertragung.Uid = "";
                            }
                            else
                            {
                                ButtonDatenübertragung.Background = ImgDatenübertragungUSB_NC.OpacityMask;
                                ButtonDatenübertragung.Uid = "1";
                            }
                        }
                    }
                    break;
            }

        }
        /// <summary>
        /// Checks the data connection on every call. In demo mode it alternates two steps. Step 0
        /// waits until Abl.Ready() is true, hides the data grid and navigates to mRechtWink. Step 1
        /// runs the cancel button handler and goes back to step 0.
        /// </summary>
        public void Timer3Sek_Tick()
        {
            DataSend.CheckConnected();
            if (DemoAblauf)
            {
                if (DemoAblaufStep == 0)
                {
                    if (!Abl.Ready()) return;
                    DataGrid.Visibility = Visibility.Hidden;
                    NavigateToMenü(D.tMenü.mRechtWink, true);
                    DemoAblaufStep = 1;
                }
                else
                {
                    ButtonAbbruch_Click(null, null);
                    DemoAblaufStep = 0;
                }
            }
        }
        /// <summary>
        /// Queues the aHeat action with the single parameter byte 1, except while a firmware update
        /// is running.
        /// </summary>
        public void Timer10Sek_Tick()
        {
            if (!DM.FirmwareUpdateRunning) DM.AddNextParamAction(DM.tAction.aHeat, new byte[] { 1 }, 1);
        }
        #endregion

        /// <summary>
        /// Toggles the LED fill; lime becomes grey and any other fill becomes lime. The test
        /// compares against the shared Brushes.Lime instance, which is the one the fills in this
        /// code assign.
        /// </summary>
        public void BlinkLifeFeed()
        {
            if (LedLifeFeed.Fill == Brushes.Lime) LedLifeFeed.Fill = Brushes.Gray;
            else LedLifeFeed.Fill = Brushes.Lime;
        }
        /// <summary>
        /// Sets the data-transfer button for the chosen link. Off clears the background, and the
        /// printer link shows blue or red by connection without touching Uid. The other link types
        /// toggle between two images through Uid, so repeated calls alternate.
        /// </summary>
        public void SetButtonDatenübertragung()
        {
            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvOff:
                    ButtonDatenübertragung.Background = null;
                    break;
                case D.tDataVerbindung.dvMarComUSB:
                    if (ButtonDatenübertragung.Uid == "1")
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungBrineren.OpacityMask;
                        ButtonDatenübertragung.Uid = "";
                    }
                    else
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenUsb.OpacityMask;
                        ButtonDatenübertragung.Uid = "1";
                    }
                    break;
                case D.tDataVerbindung.dvMarComFunk:
                    if (ButtonDatenübertragung.Uid == "1")
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungBrineren.OpacityMask;
                        ButtonDatenübertragung.Uid = "";
                    }
                    else
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungBrinerenFunk.OpacityMask;
                        ButtonDatenübertragung.Uid = "1";
                    }
                    break;
                case D.tDataVerbindung.dvDrucker:
                    if (Star.Connected)
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtBlau.OpacityMask;
                    }
                    else
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtRot.OpacityMask;
                    }
                    break;
                case D.tDataVerbindung.dvUSB:
                    if (ButtonDatenübertragung.Uid == "1")
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungUSB.OpacityMask;
                        ButtonDatenübertragung.Uid = "";
                    }
                    else
                    {
                        ButtonDatenübertragung.Background = ImgDatenübertragungUSB_NC.OpacityMask;
                        ButtonDatenübertragung.Uid = "1";
                    }
                    break;
            }
        }
        /// <summary>
        /// Configures the upper readout from the stored D.WertAnzeigeOben setting, not from the
        /// argument, and returns whether the argument equals that setting. Both symbols are hidden
        /// and the label shown first, so each case only turns on what it needs; waNone hides the
        /// label too.
        /// </summary>
        public bool WertAnzeigeOben(D.tWertAnzeigeOben WAnz)
        {
            ImgSymbolOben.Visibility = Visibility.Hidden;
            ImgButtonSymbolOben.Visibility = Visibility.Hidden;
            LblInValOben.Visibility = Visibility.Visible;
            switch (D.WertAnzeigeOben)
            {
                case D.tWertAnzeigeOben.waNone:
                    LblInValOben.Visibility = Visibility.Hidden;
                    break;
                case D.tWertAnzeigeOben.waMassstab:
                    ImgSymbolOben.Visibility = Visibility.Visible;
                    ImgSymbolOben.Source = ImgSymbolMassstabOben.Source;
                    break;
                case D.tWertAnzeigeOben.waMittelpunkt:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgMittelpunkt.Source;
                    break;
                case D.tWertAnzeigeOben.waTasterDurchmesser:
                    ImgSymbolOben.Visibility = Visibility.Visible;
                    ImgSymbolOben.Source = ImgSymbolTasterDurchmOben.Source;
                    break;
                // Taper diameter reuses the probe-diameter symbol.
                case D.tWertAnzeigeOben.waKegelDurchmesser:
                    ImgSymbolOben.Visibility = Visibility.Visible;
                    ImgSymbolOben.Source = ImgSymbolTasterDurchmOben.Source;
                    break;
                case D.tWertAnzeigeOben.waAntastenOben:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgAntastenOben.Source;
                    break;
                case D.tWertAnzeigeOben.waAntastenUnten:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgAntastenUnten.Source;
                    break;
                case D.tWertAnzeigeOben.waBohrungOben:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgBohrungOben.Source;
                    break;
                case D.tWertAnzeigeOben.waBohrungUnten:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgBohrungUnten.Source;
                    break;
                case D.tWertAnzeigeOben.waWelleVonUnten:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgWelleVonUnten.Source;
                    break;
                case D.tWertAnzeigeOben.waWelleVonOben:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgWelleVonOben.Source;
                    break;
                case D.tWertAnzeigeOben.waDistanz:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgDistanz.Source;
                    break;
                case D.tWertAnzeigeOben.waSymmetrie:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgSymmetrie.Source;
                    break;
                case D.tWertAnzeigeOben.waBohrungsMittelpunkt:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgBohrungMitte.Source;
                    break;
                case D.tWertAnzeigeOben.waKonusWinkel:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgKonusWinkel.Source;
                    break;
                case D.tWertAnzeigeOben.waUSB:
                    ImgButtonSymbolOben.Visibility = Visibility.Visible;
                    ImgButtonSymbolOben.Source = ImgUSB.Source;
                    break;
            }
            return WAnz == D.WertAnzeigeOben;
        }
        /// <summary>
        /// Same pattern for the lower readout, driven by D.WertAnzeigeUnten, with the same return
        /// rule.
        /// </summary>
        public bool WertAnzeigeUnten(D.tWertAnzeigeUnten WAnz)
        {
            ImgSymbolUnten.Visibility = Visibility.Hidden;
            ImgButtonSymbolUnten.Visibility = Visibility.Hidden;
            LblInValUnten.Visibility = Visibility.Visible;
            switch (D.WertAnzeigeUnten)
            {
                case D.tWertAnzeigeUnten.waNone:
                    LblInValUnten.Visibility = Visibility.Hidden;
                    break;
                case D.tWertAnzeigeUnten.waMassstab:
                    ImgSymbolUnten.Visibility = Visibility.Visible;
                    ImgSymbolUnten.Source = ImgSymbolMassstabUnten.Source;
                    break;
                case D.tWertAnzeigeUnten.waDurchmesser:
                    ImgButtonSymbolUnten.Visibility = Visibility.Visible;
                    ImgButtonSymbolUnten.Source = ImgDurchmesser.Source;
                    break;
                case D.tWertAnzeigeUnten.waDistanz:
                    ImgButtonSymbolUnten.Visibility = Visibility.Visible;
                    ImgButtonSymbolUnten.Source = ImgDistanz.Source;
                    break;
                case D.tWertAnzeigeUnten.waTasterAbstand:
                    ImgSymbolUnten.Visibility = Visibility.Visible;
                    ImgSymbolUnten.Source = ImgSymbolTasterAbstandUnten.Source;
                    break;
            }
            return WAnz == D.WertAnzeigeUnten;
        }
        /// <summary>
        /// Fills the readout texts, each followed by a space. Upper: probe and taper diameter show
        /// the probe diameter, and the scale shows the live position with direction and zero-point
        /// type. Any other upper setting shows the newest stored value, as a length for distance or
        /// USB values and as a position otherwise. With an empty list, the default cases leave the
        /// label text unchanged.
        /// </summary>
        public void RefreshWertAnzeigen()
        {
            switch (D.WertAnzeigeOben)
            {
                case D.tWertAnzeigeOben.waTasterDurchmesser:
                    LblInValOben.Content = DM.RohToUnitString(D.TasterDurchmesser) + " ";
                    break;
                case D.tWertAnzeigeOben.waKegelDurchmesser:
                    LblInValOben.Content = DM.RohToUnitString(D.TasterDurchmesser) + " ";
                    break;
                case D.tWertAnzeigeOben.waMassstab:
                    LblInValOben.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp()) + " ";
                    break;
                default:
                    if (D.LstMesswerte.Count > 0)
                    {
                        if (D.MesswertTypIsElementOf(D.LstMesswerte[0].MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtUSB })) LblInValOben.Content = DM.RohToUnitString(D.LstMesswerte[0].iValueZ1) + " ";
                        else LblInValOben.Content = DM.RohPosToUnitString(false, D.LstMesswerte[0].iValueZ1, false, D.NullpunktTyp()) + " ";
                    }
                    break;
            }
            // Lower: probe spacing, the live scale position, or by default the newest entry's
            // iValueExt1.
            switch (D.WertAnzeigeUnten)
            {
                case D.tWertAnzeigeUnten.waTasterAbstand:
                    LblInValUnten.Content = DM.RohToUnitString(D.TasterAbstand) + " ";
                    break;
                case D.tWertAnzeigeUnten.waMassstab:
                    LblInValUnten.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp()) + " ";
                    break;
                default:
                    // For the automatic distance value, iValueExt1 is Int32.MaxValue, so the text
                    // shown is whatever RohToUnitString makes of that value.
                    if (D.LstMesswerte.Count > 0) LblInValUnten.Content = DM.RohToUnitString(D.LstMesswerte[0].iValueExt1) + " ";
                    break;
            }


        }

        /// <summary>
        /// True restores the main view: readouts are reset, the menu bars shown and button states
        /// recomputed. False hides the bars, measure area and arrow buttons and leaves cancel
        /// usable. Ok is enabled exactly when the view is inactive.
        /// </summary>
        public void ActivateMainView(bool Active)
        {
            if (Active)
            {
                ResetWertAnzeigen();
                CanvasUpperMenüleiste.Visibility = Visibility.Visible;
                CtrlButtonsEnabled();
            }
            else
            {
                CanvasUpperMenüleiste.Visibility = Visibility.Hidden;
                ButtonAbbruch.IsEnabled = true;
                // Each pair sends a key-down event followed by a KEYEVENTF_KEYUP event for the
                // same code. This sequence therefore leaves none of the three keys pressed.
                D.keybd_event(17, 0, 1, 0); D.keybd_event(17, 0, D.KEYEVENTF_KEYUP, 0);
                D.keybd_event(D.VK_LCONTROL, 0, 1, 0); D.keybd_event(D.VK_LCONTROL, 0, D.KEYEVENTF_KEYUP, 0);
                D.keybd_event(163, 0, 1, 0); D.keybd_event(163, 0, D.KEYEVENTF_KEYUP, 0);
            }
            CanvasUpperMenüleiste.IsEnabled = Active;
            // The measure canvas, lower bar and arrow canvas copy the upper bar's visibility, so
            // that bar must be set before these lines.
            CanvasMeasure.Visibility = CanvasUpperMenüleiste.Visibility;

            CanvasLowerMenüleiste.Visibility = CanvasUpperMenüleiste.Visibility;
            CanvasLowerMenüleiste.IsEnabled = Active;

            CanvasPfeilButtons.Visibility = CanvasUpperMenüleiste.Visibility;
            ButtonPfeilRechts.IsEnabled = Active;
            ButtonPfeilLinks.IsEnabled = Active;

            ButtonMenü.IsEnabled = Active;
            ButtonNullpunkte.IsEnabled = Active;
            ButtonTasterkalibrierung.IsEnabled = Active;
            ButtonOk.IsEnabled = !Active;

            // The data grid is only made visible here and never hidden, so deactivating leaves it
            // as it was; Timer3Sek_Tick hides it in demo mode.
            if (Active) DataGrid.Visibility = Visibility.Visible;
        }
    }
}
