/*
 * Drives screen switching in the main window. NavigateToMenü closes the page for D.ActMenü with
 * CloseOk or CloseCancel and clears MainFrame. It then builds and shows the page for the requested
 * menu, stores that menu in D.ActMenü and keeps the previous one in D.CallMenü. Several toolbar
 * click handlers feed into it after returning early when D.ShowHelp takes the click and after
 * aborting a busy Abl sequence. ButtonAbbruch_Click maps each active menu to a parent menu and
 * asks the page's HandleCancel before leaving; AblAbbruch does the same for screens that run a
 * sequence. D.ActMenü has to name the page actually in MainFrame, because every close and cancel
 * call casts MainFrame.Content to the page type that menu implies.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace _817_WPF
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Switches screens in three phases: close the page being left, create and show the target
        /// page while D.ActMenü is mNone, then set D.ActMenü and the quick-mode flag. Ok chooses
        /// CloseOk over CloseCancel for the page being left; the cancel paths in this file pass
        /// false. A menu with no case in a switch is skipped there. For example, mMain has no close
        /// step and is shown with ActivateMainView(true) rather than as a frame page.
        /// </summary>
        public void NavigateToMenü(D.tMenü NextMenü,bool Ok = true)
        {
            // Clears the main grid selection unless the current menu is mMain or the target is
            // mProgSelect. Example: going from mMenüMain to mMain clears it, while going from
            // mMain to mMenüMain keeps it.
            if (NextMenü != D.tMenü.mProgSelect && D.ActMenü!=D.tMenü.mMain) DataGrid.UnselectAll();
            // Each case casts MainFrame.Content to the page class of the current menu. If the
            // frame holds another type, the as cast yields null and the method call throws, so
            // D.ActMenü and the frame content must stay in step.
            switch (D.ActMenü)
            {
                case D.tMenü.mMenüMain:
                    // Ok true commits through CloseOk and false uses CloseCancel; the same pattern
                    // repeats in every case of this switch.
                    if (Ok) (MainFrame.Content as PageMenüMain).CloseOk();
                    else (MainFrame.Content as PageMenüMain).CloseCancel();
                    // Drops the closed page from the frame. The second switch fills the frame
                    // again for every target except mMain.
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mStartConfig:
                    if (Ok) (MainFrame.Content as PageStartConfig).CloseOk();
                    else (MainFrame.Content as PageStartConfig).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüMessparameter:
                    if (Ok) (MainFrame.Content as PageMenüMessparameter).CloseOk();
                    else (MainFrame.Content as PageMenüMessparameter).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüGeräteeinstellungen:
                    if (Ok) (MainFrame.Content as PageMenüGeräteeinstellungen).CloseOk();
                    else (MainFrame.Content as PageMenüGeräteeinstellungen).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüKorrekturen:
                    if (Ok) (MainFrame.Content as PageMenüKorrekturen).CloseOk();
                    else (MainFrame.Content as PageMenüKorrekturen).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüDatentransfer:
                    if (Ok) (MainFrame.Content as PageMenüDatentransfer).CloseOk();
                    else (MainFrame.Content as PageMenüDatentransfer).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüMessdaten:
                    if (Ok) (MainFrame.Content as PageMenüMessdaten).CloseOk();
                    else (MainFrame.Content as PageMenüMessdaten).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüDateiOptionen:
                    if (Ok) (MainFrame.Content as PageMenüDateiOptionen).CloseOk();
                    else (MainFrame.Content as PageMenüDateiOptionen).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüService:
                    if (Ok) (MainFrame.Content as PageMenüService).CloseOk();
                    else (MainFrame.Content as PageMenüService).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüUpdate:
                    if (Ok) (MainFrame.Content as PageUpdate).CloseOk();
                    else (MainFrame.Content as PageUpdate).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüTestParam:
                    if (Ok) (MainFrame.Content as PageMenüTestParam).CloseOk();
                    else (MainFrame.Content as PageMenüTestParam).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüTestFkt:
                    if (Ok) (MainFrame.Content as PageMenüTestfunktionen).CloseOk();
                    else (MainFrame.Content as PageMenüTestfunktionen).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mServiceLog:
                    if (Ok) (MainFrame.Content as PageServiceLog).CloseOk();
                    else (MainFrame.Content as PageServiceLog).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mServiceDauerlauf:
                    if (Ok) (MainFrame.Content as PageServiceDauerlauf).CloseOk();
                    else (MainFrame.Content as PageServiceDauerlauf).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mServiceDauermess:
                    if (Ok) (MainFrame.Content as PageServiceDauermess).CloseOk();
                    else (MainFrame.Content as PageServiceDauermess).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüKalibNormal:
                    if (Ok) (MainFrame.Content as PageMenüKalibNormal).CloseOk();
                    else (MainFrame.Content as PageMenüKalibNormal).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüTempKomp:
                    if (Ok) (MainFrame.Content as PageMenüTempKomp).CloseOk();
                    else (MainFrame.Content as PageMenüTempKomp).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüProtokollkopf:
                    if (Ok) (MainFrame.Content as PageMenüProtokoll).CloseOk();
                    else (MainFrame.Content as PageMenüProtokoll).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mMenüLogo:
                    if (Ok) (MainFrame.Content as PageMenüLogo).CloseOk();
                    else (MainFrame.Content as PageMenüLogo).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mZKorrektur:
                    // When the target is mTasterKalib, this page is not closed but only Reset. The
                    // PageZKorrektur field and the frame content are kept, so the mZKorrektur
                    // branch below can show this same instance again on the way back from
                    // mTasterKalib.
                    if (NextMenü != D.tMenü.mTasterKalib)
                    {
                        if (Ok) (MainFrame.Content as PageZKorrektur).CloseOk();
                        else (MainFrame.Content as PageZKorrektur).CloseCancel();
                        // Releasing the field makes the next ordinary entry into mZKorrektur build
                        // a fresh page.
                        PageZKorrektur = null;
                        MainFrame.Content = null;
                    }
                    else (MainFrame.Content as PageZKorrektur).Reset();
                    break;

                case D.tMenü.mXKorrektur:
                    if (Ok) (MainFrame.Content as PageXKorrektur).CloseOk();
                    else (MainFrame.Content as PageXKorrektur).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mKalibWh:
                    // Unlike mZKorrektur, PageKalibWh is closed with CloseOk or CloseCancel in
                    // both cases. Only the instance and the frame content are kept when heading to
                    // mTasterKalib, for reuse on return.
                    if (Ok) (MainFrame.Content as PageKalibWh).CloseOk();
                    else (MainFrame.Content as PageKalibWh).CloseCancel();
                    if (NextMenü != D.tMenü.mTasterKalib)
                    {
                        PageKalibWh = null;
                        MainFrame.Content = null;
                    }
                    break;

                case D.tMenü.mMinMax:
                    if (Ok) (MainFrame.Content as PageMinMax).CloseOk();
                    else (MainFrame.Content as PageMinMax).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mRechtWink:
                    if (Ok) (MainFrame.Content as PageRechtWink).CloseOk();
                    else (MainFrame.Content as PageRechtWink).CloseCancel();
                    // WaitSekTick is zeroed here only when leaving mRechtWink.
                    WaitSekTick = 0;
                    MainFrame.Content = null;
                    break;

                case D.tMenü.m2D:
                    if (Ok) (MainFrame.Content as Page2D).CloseOk();
                    else (MainFrame.Content as Page2D).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mProgSelect:
                    if (Ok) (MainFrame.Content as PageProgSelect).CloseOk();
                    else (MainFrame.Content as PageProgSelect).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mProgEdit:
                    if (Ok) (MainFrame.Content as PageProgEdit).CloseOk();
                    else (MainFrame.Content as PageProgEdit).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mProgRun:
                    if (Ok) (MainFrame.Content as PageProgRun).CloseOk();
                    else (MainFrame.Content as PageProgRun).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mServiceImExport:
                    if (Ok) (MainFrame.Content as PageServiceImExport).CloseOk();
                    else (MainFrame.Content as PageServiceImExport).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mTasterKalib:
                    if (Ok) (MainFrame.Content as PageTasterkalib).CloseOk();
                    else (MainFrame.Content as PageTasterkalib).CloseCancel();
                    MainFrame.Content = null;
                    break;

                case D.tMenü.mNullpunkte:
                    if (Ok) (MainFrame.Content as PageNullpunkte).CloseOk();
                    else (MainFrame.Content as PageNullpunkte).CloseCancel();
                    MainFrame.Content = null;
                    break;

             }
            // CallMenü records the menu being left. ButtonAbbruch_Click uses it as the return
            // target for mRechtWink, mZKorrektur, mKalibWh, mXKorrektur and mTasterKalib. The
            // mZKorrektur, mKalibWh and mProgSelect branches below read it to decide whether to
            // reuse a page or reselect. Every navigation overwrites it, so it holds only one step
            // of history.
            D.CallMenü = D.ActMenü;
            // ActMenü stays mNone while the new page is created and navigated, so any check of
            // D.ActMenü during that time sees no active menu.
            D.ActMenü = D.tMenü.mNone;
            // Runs on every navigation, whatever the target menu is.
            ResetNullpunktAutoKette();

            // Every branch except mMain hides the main view with ActivateMainView(false) before
            // putting its page into MainFrame.
            switch (NextMenü)
            {
                case D.tMenü.mMain:
                    ActivateMainView(true);
                    break;
                
                case D.tMenü.mStartConfig:
                    ActivateMainView(false);
                    // The start configuration screen also hides the measurement grid and disables
                    // ButtonDatenübertragung; nothing in this method turns them back on.
                    DataGrid.Visibility = Visibility.Hidden;
                    ButtonDatenübertragung.IsEnabled = false;
                    MainFrame.Navigate(new PageStartConfig());
                    break;

                case D.tMenü.mMenüMain:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüMain());
                    break;

                case D.tMenü.mMenüMessparameter:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüMessparameter());
                    break;

                case D.tMenü.mMenüGeräteeinstellungen:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüGeräteeinstellungen());
                    break;

                case D.tMenü.mMenüKorrekturen:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüKorrekturen());
                    break;

                case D.tMenü.mMenüDatentransfer:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüDatentransfer());
                    break;

                case D.tMenü.mMenüMessdaten:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüMessdaten());
                    break;

                case D.tMenü.mMenüDateiOptionen:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüDateiOptionen());
                    break;

                case D.tMenü.mMenüService:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüService());
                    break;

                case D.tMenü.mMenüUpdate:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageUpdate());
                    break;

                case D.tMenü.mMenüTestParam:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüTestParam());
                    break;

                case D.tMenü.mMenüTestFkt:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüTestfunktionen());
                    break;

                case D.tMenü.mServiceLog:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageServiceLog());
                    break;

                case D.tMenü.mServiceDauerlauf:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageServiceDauerlauf());
                    break;

                case D.tMenü.mServiceDauermess:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageServiceDauermess());
                    break;

                case D.tMenü.mMenüKalibNormal:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüKalibNormal());
                    break;

                case D.tMenü.mMenüTempKomp:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüTempKomp());
                    break;

                case D.tMenü.mMenüProtokollkopf:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüProtokoll());
                    break;

                case D.tMenü.mMenüLogo:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMenüLogo());
                    break;

                case D.tMenü.mZKorrektur:
                    ActivateMainView(false);
                    // On return from mTasterKalib, the instance kept by the first switch is shown
                    // again instead of a new one, and ButtonTasterkalibrierung is re-enabled. When
                    // Ok is true, BorderAnweisung on that page is hidden.
                    if (D.CallMenü == D.tMenü.mTasterKalib)
                    {
                        MainFrame.Navigate(PageZKorrektur);
                        ButtonTasterkalibrierung.IsEnabled = true;
                        if (Ok) PageZKorrektur.BorderAnweisung.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // Any other caller gets a new page, which is stored in the field so a
                        // later trip through mTasterKalib can find it.
                        PageZKorrektur = new PageZKorrektur();
                        MainFrame.Navigate(PageZKorrektur);
                    }
                    break;

                case D.tMenü.mXKorrektur:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageXKorrektur());
                    break;

                case D.tMenü.mKalibWh:
                    ActivateMainView(false);
                    // Same reuse rule as mZKorrektur. From mTasterKalib the kept PageKalibWh is
                    // shown again; otherwise a fresh one is created and stored in the field.
                    if (D.CallMenü == D.tMenü.mTasterKalib)
                    {
                        MainFrame.Navigate(PageKalibWh);
                        ButtonTasterkalibrierung.IsEnabled = true;
                    }
                    else
                    {
                        PageKalibWh = new PageKalibWh();
                        MainFrame.Navigate(PageKalibWh);
                    }
                    break;

                case D.tMenü.mServiceImExport:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageServiceImExport());
                    break;

                case D.tMenü.mMinMax:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageMinMax());
                    break;

                case D.tMenü.mRechtWink:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageRechtWink());
                    break;

                case D.tMenü.m2D:
                    ActivateMainView(false);
                    MainFrame.Navigate(new Page2D());
                    break;

                case D.tMenü.mProgSelect:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageProgSelect());
                    // After leaving mProgEdit or mProgRun, the selection page also gets its
                    // ProgSelect call. WPF Frame.Navigate completes asynchronously, so D.DoEvents
                    // is called repeatedly until MainFrame.Content is a PageProgSelect, and only
                    // then is ProgSelect called on it. From any other caller the page is only
                    // shown.
                    if (D.CallMenü==D.tMenü.mProgEdit || D.CallMenü == D.tMenü.mProgRun)
                    {
                        do
                        {
                            D.DoEvents();
                        } while ((App.AppWindow.MainFrame.Content as PageProgSelect) == null);
                        (App.AppWindow.MainFrame.Content as PageProgSelect).ProgSelect();
                    }
                    break;

                case D.tMenü.mProgEdit:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageProgEdit());
                    break;

                case D.tMenü.mProgRun:
                    ActivateMainView(false);
                    MainFrame.Navigate(new PageProgRun());
                    break;

                case D.tMenü.mTasterKalib:
                    ActivateMainView(false);
                    // Shows CanvasMeasure. It gives the lower menu bar and the arrow-button canvas
                    // the upper bar's visibility, then disables the lower bar, both arrows and
                    // ButtonOk, so these controls start inert on this page.
                    CanvasMeasure.Visibility = Visibility.Visible;
                    CanvasLowerMenüleiste.Visibility = CanvasUpperMenüleiste.Visibility;
                    CanvasLowerMenüleiste.IsEnabled = false;
                    CanvasPfeilButtons.Visibility = CanvasUpperMenüleiste.Visibility;
                    ButtonPfeilRechts.IsEnabled = false;
                    ButtonPfeilLinks.IsEnabled = false;
                    ButtonOk.IsEnabled = false;
                    MainFrame.Navigate(new PageTasterkalib());
                    break;

                case D.tMenü.mNullpunkte:
                    ActivateMainView(false);
                    CanvasMeasure.Visibility = Visibility.Visible;
                    // Unlike mTasterKalib, the lower menu bar is hidden outright instead of
                    // copying the upper bar's visibility; the other control settings are the same.
                    CanvasLowerMenüleiste.Visibility = Visibility.Hidden;
                    CanvasLowerMenüleiste.IsEnabled = false;
                    CanvasPfeilButtons.Visibility = CanvasUpperMenüleiste.Visibility;
                    ButtonPfeilRechts.IsEnabled = false;
                    ButtonPfeilLinks.IsEnabled = false;
                    ButtonOk.IsEnabled = false;
                    MainFrame.Navigate(new PageNullpunkte());
                    break;


            }

            // ActMenü is set only after the page has been navigated to, so from here on it names
            // the new page.
            D.ActMenü = NextMenü;
            // Quick mode is allowed only on mMain and m2D, and ButtonQuick's enabled state follows
            // that flag. D.QuickMode itself is not changed, so quick mode that was switched on
            // stays set while the button is disabled.
            D.QuickModeEnabled = D.MenüIsElementOf(D.ActMenü, new List<D.tMenü> { D.tMenü.mMain, D.tMenü.m2D });
            ButtonQuick.IsEnabled = D.QuickModeEnabled;
        }

        /// <summary>
        /// Opens the main settings menu from the toolbar. A busy Abl sequence is aborted first,
        /// without calling the current page's HandleCancel. The grid is then hidden and the current
        /// page is closed with CloseOk.
        /// </summary>
        private void ButtonMenü_Click(object sender, RoutedEventArgs e)
        {
            // When help mode takes the click, D.ShowHelp returns true and the button's normal
            // action is skipped; most handlers in this file start with this guard.
            if (D.ShowHelp(sender,e)) return;
            if (!Abl.Ready())
            {
                Abl.Abort();
                D.ShowLastButtonInAktive();
            }
            DataGrid.Visibility = Visibility.Hidden;
            NavigateToMenü(D.tMenü.mMenüMain, true);
        }

        /// <summary>
        /// Toggles help mode. Entering it stops current activity: with KonusMessung set,
        /// HandleKonusMessungCancel runs; otherwise a busy Abl sequence is aborted and cleaned up
        /// through AblAbbruch. ButtonHelp then blinks. Leaving help mode stops the blink and posts
        /// WM_CLOSE to the window whose handle is in D.HelpHandle.
        /// </summary>
        private void ButtonHelp_Click(object sender, RoutedEventArgs e)
        {
            D.HelpActive = !D.HelpActive;
            if (D.HelpActive)
            {
                // The Konus measurement is checked before the sequence, so only one of the two
                // cancel paths runs per click.
                if (KonusMessung) 
                {
                    HandleKonusMessungCancel();
                }
                else if (!Abl.Ready())
                {
                    Abl.Abort();
                    AblAbbruch();
                }
                D.SetBlinkButton(ButtonHelp);
            }
            else
            {
                D.ResetBlinkButton();
                D.PostMessage(D.HelpHandle, WM_CLOSE, 0, 0);
            }
        }

        /// <summary>
        /// Opens mNullpunkte after aborting a busy sequence. NavigateToMenü disables ButtonOk for
        /// this menu; when D.Demo is set, it is enabled again right afterwards.
        /// </summary>
        private void ButtonNullpunkte_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!Abl.Ready())
            {
                Abl.Abort();
                D.ShowLastButtonInAktive();
            }
            NavigateToMenü(D.tMenü.mNullpunkte, true);
            if (D.Demo) ButtonOk.IsEnabled = true;
        }

        /// <summary>
        /// Opens mTasterKalib with the grid hidden after aborting a busy sequence. NavigateToMenü
        /// stores the current menu in D.CallMenü, and the cancel path later returns there.
        /// </summary>
        private void ButtonTasterkalibrierung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!Abl.Ready())
            {
                Abl.Abort();
                D.ShowLastButtonInAktive();
            }
            DataGrid.Visibility = Visibility.Hidden;
            NavigateToMenü(D.tMenü.mTasterKalib, true);
        }

        private void ButtonData_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sends measurement values over the configured data connection. Outside mMain and m2D it
        /// does nothing unless D.Ew is set.
        /// </summary>
        private void ButtonDatenübertragung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!D.Ew && !D.MenüIsElementOf(D.ActMenü, new List<D.tMenü> { D.tMenü.mMain, D.tMenü.m2D })) return;
            // For dvMarComFunk with ANT not opened, the click only starts a port restart and
            // returns, so nothing is sent by this click.
            if (D.DataVerbindung==D.tDataVerbindung.dvMarComFunk && !ANT.Opened)
            {
                DataSend.RestartPortAsync();
                return;
            }
            else
               if (D.DataVerbindung == D.tDataVerbindung.dvDrucker && !Star.Connected)
            {   
                // The printer path is handled the same way when Star is not connected, but it also
                // refreshes the button state after starting the restart.
                DataSend.RestartPortAsync();
                SetButtonDatenübertragung();
                return;
            }
            if (D.DataVerbindung == D.tDataVerbindung.dvDrucker)
            {
                // A connected printer that is not PrintReady also drops the click.
                if (!DataSend.PrintReady) return;
            }

            // This holds when ActMenü is mMain or m2D, or when D.Ew is set, which the guard at the
            // top already ensures for every click that gets this far.
            if (!(D.ActMenü != D.tMenü.mMain && D.ActMenü != D.tMenü.m2D) || D.Ew)
            {
                DataGrid lDataGrid;
                List<Messwert> lLstMesswerte;
                // With D.Ew set, the main grid and D.LstMesswerte are used on any menu. Otherwise
                // m2D uses the grid on Page2D and D.LstMesswerte2D, and the method returns if the
                // frame does not hold a Page2D.
                if (D.ActMenü == D.tMenü.mMain || D.Ew)
                {
                    lDataGrid = DataGrid;
                    lLstMesswerte = D.LstMesswerte;
                }
                else
                {
                    if (MainFrame.Content is Page2D)
                    {
                        lDataGrid = (MainFrame.Content as Page2D).DataGrid;
                        lLstMesswerte = D.LstMesswerte2D;
                    }
                    else return;
                }

                // Selected rows are copied and sorted with Messwert's default ordering before
                // sending. Example: selecting three rows in any click order sends those three
                // values in sort order, not in the order they were clicked.
                int ln = lDataGrid.SelectedItems.Count;
                if (ln > 0)
                {
                    List<Messwert> lLst = new List<Messwert>();
                    for (int i = 0; i < ln; i++) lLst.Add((Messwert)lDataGrid.SelectedItems[i]);
                    // List.Sort with no comparer relies on Messwert's own comparison, and it
                    // throws if Messwert has none.
                    lLst.Sort();
                    DataSend.LstMesswerteSenden(lLst,false);
                }
                else
                {
                    // With nothing selected, all rows are highlighted while the yes/no question is
                    // open and unselected afterwards. An empty list skips the question, so Res
                    // stays No and nothing is sent.
                    MessageBoxResult Res = MessageBoxResult.No;
                    if (lLstMesswerte.Count>0)
                    {
                        lDataGrid.SelectAll();
                        Res = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleMesswerteSenden.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
                        lDataGrid.UnselectAll();
                    }
                    if (Res == MessageBoxResult.Yes)
                    {
                        List<Messwert> lLst = new List<Messwert>();
                        // The whole list is copied before sorting, so D.LstMesswerte or
                        // D.LstMesswerte2D keeps its own order.
                        for (int i = 0; i < lLstMesswerte.Count; i++) lLst.Add(lLstMesswerte[i]);
                        lLst.Sort();
                        DataSend.LstMesswerteSenden(lLst,false);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles quick mode, updates the button image and saves the setting with D.SaveIni.
        /// </summary>
        private void ButtonQuick_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.QuickMode = !D.QuickMode;
            ShowQuickMode();
            D.SaveIni();
        }

        private void ShowQuickMode()
        {
            // Uses the OpacityMask brush of ImgQuickAktiv or ImgQuickInaktiv as the button
            // background, so the look follows D.QuickMode.
            if (D.QuickMode) ButtonQuick.Background = ImgQuickAktiv.OpacityMask;
            else ButtonQuick.Background = ImgQuickInaktiv.OpacityMask;
        }

        /// <summary>
        /// Finishes an abort of the Abl sequence. Both handlers in this file call it right after
        /// Abl.Abort. mNullpunkte, mZKorrektur and mKalibWh return to mMain with Ok false when
        /// their HandleCancel returns true. mTasterKalib only runs HandleCancel and stays open.
        /// Afterwards, for every menu, the blinking button is reset, the last button is shown
        /// inactive, control buttons are re-enabled and ButtonAbbruch is enabled.
        /// </summary>
        public void AblAbbruch()
        {
            switch (D.ActMenü)
            {
                case D.tMenü.mTasterKalib:
                    (MainFrame.Content as PageTasterkalib).HandleCancel();
                    break;

                case D.tMenü.mNullpunkte:
                    if ((MainFrame.Content as PageNullpunkte).HandleCancel())
                        NavigateToMenü(D.tMenü.mMain, false);
                    break;

                case D.tMenü.mZKorrektur:
                    if ((MainFrame.Content as PageZKorrektur).HandleCancel())
                        NavigateToMenü(D.tMenü.mMain, false);
                    break;

                case D.tMenü.mKalibWh:
                    if ((MainFrame.Content as PageKalibWh).HandleCancel())
                        NavigateToMenü(D.tMenü.mMain, false);
                    break;

            }
            D.ResetBlinkButton();
            D.ShowLastButtonInAktive();
            CtrlButtonsEnabled();
            ButtonAbbruch.IsEnabled = true;
        }

        private void ButtonAbbruch_Click(object sender, RoutedEventArgs e)
        {
            // A pending StartTimeOutCtrl takes precedence over everything else: it is cleared and
            // the main view is shown, without the help check.
            if (StartTimeOutCtrl) 
            {
                StartTimeOutCtrl = false;
                ActivateMainView(true);
            }
            else
            {
                // Help mode, a running Konus measurement and a busy Abl sequence each take the
                // click, in that order, before any navigation.
                if (D.ShowHelp(sender, e)) return;
                if (KonusMessung)
                {
                    HandleKonusMessungCancel();
                    return;
                }
                else if (!Abl.Ready())
                {
                    Abl.Abort();
                    AblAbbruch();
                    return;
                }
                // Each menu returns to a parent menu. Where the page has HandleCancel, navigation
                // happens only when it returns true. Every return passes Ok false except the one
                // from mStartConfig. A menu with no case here ignores the click.
                switch (D.ActMenü)
                {
                    case D.tMenü.mMain:
                        // On the main view the cancel button deletes measurement values instead of
                        // navigating.
                        DeleteMesswerte();
                        break;

                    case D.tMenü.mStartConfig:
                        // mStartConfig returns to mMain when it was opened from
                        // mMenüGeräteeinstellungen and to mNullpunkte from anywhere else. Since Ok
                        // is true, the page is closed with CloseOk.
                        if (D.CallMenü == D.tMenü.mMenüGeräteeinstellungen)
                            NavigateToMenü(D.tMenü.mMain, true);
                        else
                            NavigateToMenü(D.tMenü.mNullpunkte, true);
                        break;

                    case D.tMenü.mMenüMain:
                        if ((MainFrame.Content as PageMenüMain).HandleCancel())
                        {
                            NavigateToMenü(D.tMenü.mMain, false);
                        }
                        break;

                    case D.tMenü.mMinMax:
                        // D.SaveIni runs after NavigateToMenü has already closed the page with
                        // CloseCancel.
                        NavigateToMenü(D.tMenü.mMain, false);
                        D.SaveIni();
                        break;

                    case D.tMenü.mRechtWink:
                        if ((MainFrame.Content as PageRechtWink).HandleCancel())
                        {
                            // D.CallMenü still holds the menu that opened mRechtWink, because it
                            // changes only on navigation.
                            NavigateToMenü(D.CallMenü, false);
                            D.SaveIni();
                        }
                        break;

                    case D.tMenü.m2D:
                        if ((MainFrame.Content as Page2D).HandleCancel())
                        {
                            NavigateToMenü(D.tMenü.mMain, false);
                            D.SaveIni();
                        }
                        break;

                    case D.tMenü.mProgSelect:
                        if ((MainFrame.Content as PageProgSelect).HandleCancel())
                            NavigateToMenü(D.ProgSelectCallMenü, false);
                        break;

                    case D.tMenü.mProgEdit:
                        if ((MainFrame.Content as PageProgEdit).HandleCancel())
                            NavigateToMenü(D.tMenü.mProgSelect, false);
                        break;
                    case D.tMenü.mProgRun:
                        if ((MainFrame.Content as PageProgRun).HandleCancel())
                            NavigateToMenü(D.tMenü.mProgSelect, false);
                        break;

                    case D.tMenü.mMenüMessparameter:
                    // These three menus return to mMenüMain without asking the page.
                    case D.tMenü.mMenüKorrekturen:
                    case D.tMenü.mMenüDatentransfer:
                        NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;

                    case D.tMenü.mMenüMessdaten:
                        if ((MainFrame.Content as PageMenüMessdaten).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;
                    case D.tMenü.mMenüDateiOptionen:
                        if ((MainFrame.Content as PageMenüDateiOptionen).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;
                    case D.tMenü.mMenüService:
                        if ((MainFrame.Content as PageMenüService).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;
                    case D.tMenü.mMenüUpdate:
                        if ((MainFrame.Content as PageUpdate).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;
                    case D.tMenü.mMenüGeräteeinstellungen:
                        if ((MainFrame.Content as PageMenüGeräteeinstellungen).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüMain, false);
                        break;
                    case D.tMenü.mMenüProtokollkopf:
                        if ((MainFrame.Content as PageMenüProtokoll).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüDateiOptionen, false);
                        break;
                    case D.tMenü.mMenüLogo:
                        if ((MainFrame.Content as PageMenüLogo).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüDateiOptionen, false);
                        break;

                    case D.tMenü.mZKorrektur:
                        if ((MainFrame.Content as PageZKorrektur).HandleCancel())
                            NavigateToMenü(D.CallMenü, false);
                        break;

                    case D.tMenü.mKalibWh:
                        if ((MainFrame.Content as PageKalibWh).HandleCancel())
                            NavigateToMenü(D.CallMenü, false);
                        break;

                    case D.tMenü.mXKorrektur:
                        if ((MainFrame.Content as PageXKorrektur).HandleCancel())
                            NavigateToMenü(D.CallMenü, false);
                        break;

                    case D.tMenü.mServiceImExport:
                        // mServiceImExport, mMenüTestParam, mMenüTestFkt and mServiceLog return to
                        // mMenüService; only mServiceImExport and mMenüTestFkt skip HandleCancel.
                        NavigateToMenü(D.tMenü.mMenüService, false);
                        break;

                    case D.tMenü.mMenüTestParam:
                        if ((MainFrame.Content as PageMenüTestParam).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüService, false);
                        break;

                    case D.tMenü.mMenüTestFkt:
                        NavigateToMenü(D.tMenü.mMenüService, false);
                        break;

                    case D.tMenü.mServiceLog:
                        if ((MainFrame.Content as PageServiceLog).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüService, false);
                        break;

                    case D.tMenü.mServiceDauerlauf:
                        // mServiceDauerlauf and mServiceDauermess return to mServiceLog, one level
                        // below mMenüService.
                        if ((MainFrame.Content as PageServiceDauerlauf).HandleCancel())
                            NavigateToMenü(D.tMenü.mServiceLog, false);
                        break;

                    case D.tMenü.mServiceDauermess:
                        if ((MainFrame.Content as PageServiceDauermess).HandleCancel())
                            NavigateToMenü(D.tMenü.mServiceLog, false);
                        break;

                    case D.tMenü.mMenüKalibNormal:
                        // mMenüKalibNormal and mMenüTempKomp return to mMenüKorrekturen.
                        if ((MainFrame.Content as PageMenüKalibNormal).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüKorrekturen, false);
                        break;

                    case D.tMenü.mMenüTempKomp:
                        if ((MainFrame.Content as PageMenüTempKomp).HandleCancel())
                            NavigateToMenü(D.tMenü.mMenüKorrekturen, false);
                        break;

                    case D.tMenü.mTasterKalib:
                        if ((MainFrame.Content as PageTasterkalib).HandleCancel())
                        {
                            // Returns to the menu that opened mTasterKalib. If that menu is
                            // mZKorrektur or mKalibWh, NavigateToMenü sees CallMenü as
                            // mTasterKalib and shows the kept page again.
                            NavigateToMenü(D.CallMenü, false);
                        }
                        break;

                    case D.tMenü.mNullpunkte:
                        // mNullpunkte returns to mMain whichever menu opened it.
                        if ((MainFrame.Content as PageNullpunkte).HandleCancel())
                            NavigateToMenü(D.tMenü.mMain, false);
                        break;
                }
            }
        }
    }
}
