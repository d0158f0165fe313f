/*
 * Turns window messages into actions in the UI and the device layers. WndProc has the signature of
 * an HwndSourceHook and switches on the message number. Depending on the message, it updates
 * labels, enables buttons, logs traffic, queues device actions in DM, records measurements through
 * AddMesswert, or passes wParam/lParam on to the page that is showing. Most hand-offs to a page
 * need two things: D.ActMenü must name that menu, and MainFrame.Content must be that page's type.
 * The meaning of wParam and lParam differs for each message. State shared with other code includes
 * DM's and FT260's lists, buffers and flags, plus counters kept on the window.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Interop;

namespace _817_WPF    //WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns IntPtr.Zero for every message and never assigns handled, so handled leaves as it
        /// came in. A message that is dealt with here still reaches the window's default handling.
        /// The switch has no default branch, so an unknown number is simply ignored.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Local status word for the two firmware-receive log lines. Because it is a local, it
            // starts as "Ok" on every call and becomes "ERROR" only within that call.
            string Erg = "Ok";

            // Holds the choice from any message box opened below. Only the shutdown question reads
            // it back.
            MessageBoxResult result = MessageBoxResult.OK;

            // Each case handles one message number, either named by a constant or written as a
            // literal. Several cases repeat the same pattern: a check of D.ActMenü plus a type
            // check on MainFrame.Content before calling a page method.
            switch (msg)
            {
                // A key press or a left mouse click counts as user activity. It restarts the
                // screen-saver and auto-off countdown in D.
                case WM_KEYDOWN:
                    // Only resets the countdown. The key event itself still goes on to WPF,
                    // because handled is not set.
                    D.ResetScreenSaveAndAutoOff();
                    break;
                // Same reset as for key presses, so that touch or mouse input also keeps the
                // device awake.
                case WM_LBUTTONDOWN:
                    D.ResetScreenSaveAndAutoOff();
                    break;
                // Passes wParam, narrowed to int, to HandleWelleBohrungMessage. lParam is not
                // used.
                case 32973:
                    HandleWelleBohrungMessage((int)wParam);
                    break;
                // Shows the raw lParam number in a diagnostic label. The next case does the same
                // for a second label.
                case 33768:
                    LblTickCall.Content = lParam.ToString();
                    break;
                case 33769:
                    LblComPortBreakCall.Content = lParam.ToString();
                    break;
                // A new raw Z value has arrived in lParam. It goes first to Abl, then to whichever
                // measuring page is shown, then to the upper and lower value labels, and finally
                // to the curve. Pages are reached by independent if statements rather than
                // else-if; at most one can match, because D.ActMenü holds a single value.
                case 33778:
                    {
                        // Counts incoming Z values. The counter is only incremented here and is
                        // read elsewhere.
                        MwZCnt++;

                        // Abl.DM_NewVal runs before any display code. The labels below format
                        // Abl.AktPos and Abl.FährtAufwärts, not lParam, so they show whatever
                        // state Abl holds after this call.
                        Abl.DM_NewVal((int)lParam);
                        // The menu check and the 'is' check must both succeed. If D.ActMenü was
                        // changed before the frame finished navigating, the page method is skipped
                        // instead of the cast yielding null.
                        if (D.ActMenü == D.tMenü.mZKorrektur)
                            if (MainFrame.Content is PageZKorrektur)
                                (MainFrame.Content as PageZKorrektur).ShowMassstab();
                        if (D.ActMenü == D.tMenü.mMinMax)
                            if (MainFrame.Content is PageMinMax)
                                (MainFrame.Content as PageMinMax).NewZVal();
                        // PageRechtWink is the only page here that receives the raw lParam. The
                        // other pages are just told that a new value exists.
                        if (D.ActMenü == D.tMenü.mRechtWink)
                            if (MainFrame.Content is PageRechtWink)
                                (MainFrame.Content as PageRechtWink).NewZVal((int)lParam);
                        if (D.ActMenü == D.tMenü.mKalibWh)
                            if (MainFrame.Content is PageKalibWh)
                                (MainFrame.Content as PageKalibWh).NewZVal();
                        if (D.ActMenü == D.tMenü.mProgRun)
                            if (MainFrame.Content is PageProgRun)
                                (MainFrame.Content as PageProgRun).NewZVal();
                        if (D.ActMenü == D.tMenü.mServiceDauerlauf)
                            if (MainFrame.Content is PageServiceDauerlauf)
                                (MainFrame.Content as PageServiceDauerlauf).NewZVal();
                        if (D.ActMenü == D.tMenü.mServiceDauermess)
                            if (MainFrame.Content is PageServiceDauermess)
                                (MainFrame.Content as PageServiceDauermess).NewZVal();

                        // The upper label is rewritten only when WertAnzeigeOben reports that it
                        // is set to show the scale value. The lower label below is checked
                        // separately, so both, one or neither may be updated. The trailing space
                        // is added to the formatted text.
                        if (WertAnzeigeOben(D.tWertAnzeigeOben.waMassstab))
                        {
                            // RohPosToUnitString gets the raw position, the direction of travel
                            // and the current zero-point type from D.NullpunktTyp().
                            LblInValOben.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp()) + " ";
                        }
                        if (WertAnzeigeUnten(D.tWertAnzeigeUnten.waMassstab))
                        {
                            LblInValUnten.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, D.NullpunktTyp()) + " ";
                        }
                        // Points are added to the curve only while its canvas is visible. Values
                        // that arrive while it is hidden are not stored for later.
                        if (CanvasCurve.Visibility == Visibility.Visible)
                        {
                            AddValToCurve((int)lParam);
                        }
                        break;
                    }
                // Passes wParam as a device count to the right-angle page. No other page receives
                // it.
                case 35768:
                    if (D.ActMenü == D.tMenü.mRechtWink)
                        if (MainFrame.Content is PageRechtWink)
                            (MainFrame.Content as PageRechtWink).MdiDeviceCountChanged((int)wParam);
                    break;
                // Shows an information box whose text is the Content of the label
                // LblMsgMwListeVoll. The label's current text is what the user sees. The title
                // string is empty.
                case 32871:
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                        LblMsgMwListeVoll.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK,
                                         System.Windows.MessageBoxImage.Information,
                                         MessageBoxResult.OK,
                                         System.Windows.MessageBoxOptions.None);
                    break;
                // Tells the right-angle page whether the horizontal interface is connected. Any
                // positive wParam counts as connected; zero or a negative value counts as not
                // connected.
                case 33793:
                    if (D.ActMenü == D.tMenü.mRechtWink)
                        if (MainFrame.Content is PageRechtWink)
                            (MainFrame.Content as PageRechtWink).IntfDMHorzConnected(((int)wParam > 0));
                    break;
                // Two message numbers share this branch for new X values. Both increment MwXCnt.
                // Only 35769 gets the X correction and can also create a USB measurement entry;
                // 33779 passes its value to the page unchanged.
                case 33779:
                case 35769:
                    MwXCnt++;
                    if (D.ActMenü == D.tMenü.mRechtWink)
                        if (MainFrame.Content is PageRechtWink)
                        {
                            // A copy of wParam, because DM.XKorr takes it by ref. The correction
                            // changes this copy and never wParam.
                            Int32 i;
                            i = (int)wParam;
                            if (msg == 35769)
                            {
                                //Korrektur X:
                                DM.XKorr(0, ref i);
                                // The two correction calls run in a fixed order, index 0 first and
                                // then 1, and each works on the result of the one before.
                                DM.XKorr(1, ref i);
                            }
                            (MainFrame.Content as PageRechtWink).NewXVal(i, msg);
                        }

                    // This block adds a USB entry to the measurement list only for 35769 when the
                    // main menu is shown. It holds off until WaitSekTick is above 2, so values
                    // that arrive before that are not recorded.
                    if (msg == 35769)
                    {
                        if (WaitSekTick > 2)
                            if (D.ActMenü == D.tMenü.mMain)
                            {
                                // The stored iValueZ1 is the raw wParam, not the corrected copy i,
                                // which exists only inside the right-angle branch. NullpunktTyp is
                                // set to ntNone, and iValueExt1 gets int.MaxValue, as in the other
                                // single-value entries below.
                                AddMesswert(new Messwert()
                                {
                                    MesswertTyp = D.tMesswertTyp.mtUSB,
                                    NullpunktTyp = (int)Abl.tNullpunktTyp.ntNone,
                                    iId = D.NextMesswertId(),
                                    iValueZ1 = (int)wParam,
                                    iValueExt1 = int.MaxValue
                                },
                                         D.tWertAnzeigeOben.waUSB,
                                         D.tWertAnzeigeUnten.waNone);
                            }
                    }
                    break;
                // Writes device error reports to the DM log, with wParam choosing the text. Code 0
                // logs lParam as four bytes in reversed order and also in decimal. Codes 1 and 2
                // are fixed MWX texts. Any other code is logged as a number with the prefix "ERROR
                // DM".
                case 33818:
                    switch ((int)wParam)
                    {
                        case 0:
                            // On a little-endian machine GetBytes puts the low byte first, so the
                            // reversal puts the high byte first. For example, lParam 0x01020304
                            // gives 04,03,02,01; reversed and formatted, it prints as
                            // "01-02-03-04".
                            byte[] MwzBytes = BitConverter.GetBytes((int)lParam);
                            Array.Reverse(MwzBytes);
                            AddToDmLog("ERROR MWZ: " + BitConverter.ToString(MwzBytes, 0, 4) + " - " + ((int)lParam).ToString());
                            break;
                        case 1:
                            AddToDmLog("ERROR MWX: " + ((int)lParam).ToString());
                            break;
                        case 2:
                            AddToDmLog("ERROR MWX: EXCEPTION");
                            break;
                        default:
                            AddToDmLog("ERROR DM: " + ((int)wParam).ToString());
                            break;
                    }
                    break;
                // Forwards straight to ShowHeat. No parameter is passed.
                case 33780:
                    ShowHeat();
                    break;
                // Sends the heat data through DataSend. The message parameters are not used.
                case 33781:
                    DataSend.HeatHRSenden();
                    break;
                // Runs only on the first message of this kind after DMKorrFirstRead was set. It
                // then brings the device's length-correction state, DM.KorrState, into line with
                // the setting D.WerksKorrektur.
                case 33782:
                    if (DMKorrFirstRead)
                    {
                        DMKorrFirstRead = false;
                        // If the device correction is on but the setting wants it off, the device
                        // is switched off. If it is off but should be on, it is switched on. Each
                        // time, a state read is queued afterwards so that DM learns the new state.
                        // When the two already agree, nothing is queued.
                        if (DM.KorrState && !D.WerksKorrektur)
                        {
                            DM.AddNextAction(DM.tAction.aLenCorrOff);
                            DM.AddNextAction(DM.tAction.aLenCorrState);
                        }
                        else
                            if (!DM.KorrState && D.WerksKorrektur)
                            {
                                DM.AddNextAction(DM.tAction.aLenCorrOn);
                                DM.AddNextAction(DM.tAction.aLenCorrState);
                            }
                    }
                    break;
                // Z correction factors have been read. The same event goes to four possible pages,
                // and each uses its own method name for it.
                case 33783:
                    if (D.ActMenü == D.tMenü.mMenüService)
                        if (MainFrame.Content is PageMenüService)
                            (MainFrame.Content as PageMenüService).ZCorrFactsReaded();
                    if (D.ActMenü == D.tMenü.mZKorrektur)
                        if (MainFrame.Content is PageZKorrektur)
                            (MainFrame.Content as PageZKorrektur).ListReadedZCorrFacts();
                    if (D.ActMenü == D.tMenü.mServiceImExport)
                        if (MainFrame.Content is PageServiceImExport)
                            (MainFrame.Content as PageServiceImExport).ListReadedZCorrFacts();
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).ZCorrFactsReaded();
                    break;
                // Counterpart of the previous case for X correction factors. PageRechtWink is also
                // told here.
                case 33785:
                    if (D.ActMenü == D.tMenü.mXKorrektur)
                        if (MainFrame.Content is PageXKorrektur)
                            (MainFrame.Content as PageXKorrektur).ListReadedXKorrFacts();
                    if (D.ActMenü == D.tMenü.mServiceImExport)
                        if (MainFrame.Content is PageServiceImExport)
                            (MainFrame.Content as PageServiceImExport).ListReadedXCorrFacts();
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).XCorrFactsReaded();
                    if (D.ActMenü == D.tMenü.mRechtWink)
                        if (MainFrame.Content is PageRechtWink)
                            (MainFrame.Content as PageRechtWink).XCorrFactsReaded();
                    break;
                // Only the update page is told that X correction factors were sent.
                case 33786:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).XCorrFactsSended();
                    break;
                // Logs the first entry of DM.LstSend, removes it and sets DM.CmdSended. The list
                // must hold at least one entry when this message arrives, or the indexer throws.
                // Each message takes exactly one entry, so the list behaves as a queue in sending
                // order.
                case 33771:
                    AddToDmLog(DM.LstSend[0]);
                    DM.LstSend.RemoveAt(0);
                    DM.CmdSended = true;
                    break;
                // The receive entry is logged and removed only while command logging or start-up
                // command logging is on. Otherwise DM.LstRec is left untouched. DM.AnswReceived is
                // set in every case.
                case 33772:
                    if (D.DoCmdLog || D.DoStartCmdLog)
                    {
                        AddToDmLog(DM.LstRec[0]);
                        DM.LstRec.RemoveAt(0);
                    }
                    DM.AnswReceived = true;
                    break;
                // Adds only the word "ECHO" to the log. Nothing else changes.
                case 33770:
                    AddToDmLog("ECHO");
                    break;
                // Logs just the first byte of DM.bOutBuff as hex, for example "FW Send
                // BslBytes[0]: 5A". It then flags the command as sent, as the plain command case
                // does.
                case 33790:
                    AddToDmLog("FW Send BslBytes[0]: " + BitConverter.ToString(DM.bOutBuff, 0, 1));
                    DM.CmdSended = true;
                    break;
                // wParam 0 marks the answer as failed. A positive lParam is the number of bytes of
                // DM.bAntwortBytes to log. For example, wParam 1 and lParam 3 logs "FW Recv: Ok"
                // followed by three hex bytes; with lParam 0 only the status word is logged.
                case 33791:
                    if ((int)wParam == 0) Erg = "ERROR";
                    if ((int)lParam > 0) AddToDmLog("FW Recv: " + Erg + " " + BitConverter.ToString(DM.bAntwortBytes, 0, (int)lParam));
                    else AddToDmLog("FW Recv: " + Erg);
                    DM.AnswReceived = true;
                    break;
                // Update progress: lParam is passed on as the progress value.
                case 33789:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).SetProgressBar((int)lParam);
                    break;
                // Passes both parameters to PageUpdate.PillarReady. The shown code does not
                // interpret them.
                case 33792:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).PillarReady((int)wParam, (int)lParam);
                    break;
                // Calls ShowKorr first. Then, unless the update menu is open, it starts a
                // reference-point run if DM does not yet report the device as referenced. During
                // an update no reference run is started from here.
                case 33794:
                    {
                        //Korrektur E: Reset zurückholen
                        ShowKorr();

                        //Korrektur F: Messschieber fahren

                        if (!(D.ActMenü == D.tMenü.mMenüUpdate))
                        {
                            if (!DM.Referenziert)
                            {
                                RefPunktFahrt();
                            }
                        }
                        break;
                    }

                // Stops the timeout control and closes any open message box before queueing more
                // actions, so the box does not stay open over the next screen.
                case 33795:
                    {
                        StartTimeOutCtrl = false;
                        WPFMessageBox.MessageBox.CloseCurrent();

                        // The correction-state read is queued whatever the menu. The next steps
                        // depend on the main menu being shown.
                        DM.AddNextAction(DM.tAction.aLenCorrState);

                        if (D.ActMenü == D.tMenü.mMain)
                        {
                            // With wParam 0 it queues the calibration date read, measure off, and
                            // a read of all Z correction factors with the one-byte parameter 0x00,
                            // in that order, then opens the zero-point menu. Any other wParam
                            // returns to the main view.
                            if ((int)wParam == 0)
                            {
                                DM.AddNextAction(DM.tAction.aGetCalibDate);
                                DM.AddNextAction(DM.tAction.aMeasureOff);
                                DM.AddNextParamAction(DM.tAction.aGetAllZCorrFacts, new byte[] { 0x00 }, 1);
                                NavigateToMenü(D.tMenü.mNullpunkte, true);
                            }
                            else
                                ActivateMainView(true);
                        }
                    }
                    break;
                case 33796:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).ShowFirmwareVersions();
                    break;
                // Shows the current step number of Abl as sent in wParam.
                case Abl.WM_Abl_Step:
                    LblAblStep.Content = ((int)wParam).ToString();
                    break;
                // A sequence of Abl has reached a step. lParam gives the measuring task and wParam
                // the step number. Only two pairs are acted on: Steg at step 3 and Welle at step
                // 11. For those, a button starts blinking so the user knows to continue.
                case Abl.WM_Abl_Ready:
                    switch ((Abl.tMessaufgabe)(int)lParam)
                    {
                        case Abl.tMessaufgabe.maSteg:
                            // In a program run the page's "continue" button blinks. In any other
                            // menu the main window's Steg button blinks through D.SetBlinkButton.
                            if((int)wParam == 3)
                            {
                                if (D.ActMenü == D.tMenü.mProgRun)
                                {
                                    if (MainFrame.Content is PageProgRun)
                                        (MainFrame.Content as PageProgRun).SetBlinkButtonWeiter();
                                }
                                else
                                    D.SetBlinkButton(ButtonSteg);
                            }
                            break;
                        case Abl.tMessaufgabe.maWelle:
                            // Chooses the button in this order: the calibration page's shaft
                            // button if that page is open, else the program-run continue button,
                            // else the main window's Welle button.
                            if ((int)wParam == 11)
                            {
                                if (D.ActMenü == D.tMenü.mKalibWh)
                                {
                                    if (MainFrame.Content is PageKalibWh)
                                        (MainFrame.Content as PageKalibWh).SetBlinkButtonWelle();
                                }
                                else
                                    if (D.ActMenü == D.tMenü.mProgRun)
                                    {
                                        if (MainFrame.Content is PageProgRun)
                                            (MainFrame.Content as PageProgRun).SetBlinkButtonWeiter();
                                    }
                                    else
                                        D.SetBlinkButton(ButtonWelle);
                            }
                            break;
                    }
                    break;
                // Logs the pair as "wParam: lParam" and sets DM.CmdSended.
                case Abl.WM_Abl_Data:
                    AddToDmLog(wParam.ToString() + ": " + lParam.ToString());
                    DM.CmdSended = true;
                    break;
                // This message is accepted and deliberately left without any action.
                case Abl.WM_Abl_DataReady:
                    break;
                // Stops the measured-value log twice: first in D, then in the window. Message
                // 35071 below does the same for the brightness log.
                case 35068:
                    D.StopMwLog();
                    StopMwLog();
                    break;
                case 35070:
                    break;
                case 35071:
                    D.StopBrightLog();
                    StopBrightLog();
                    break;
                // A measurement is complete. wParam is the task and lParam the measured value. The
                // branch confirms the measurement to the device, beeps, counts it, then either
                // hands the value to the open page or turns it into a new list entry.
                case Abl.WM_Mess_Ready:
                    {
                        // The confirmation is queued before anything else, so it is sent even if a
                        // later step finds no page to receive the value.
                        DM.AddNextAction(DM.tAction.aSendMeasurementDone);

                        BMC.Beep(1, 350, 0);
                        D.MessZaehler++;
                        // The last pressed button is shown as inactive again, except for the two
                        // probing tasks that run without a stop and except in the
                        // continuous-measurement service menu.
                        if ((int)wParam != (int)Abl.tMessaufgabe.maAntastenObenOhneStop &&
                            (int)wParam != (int)Abl.tMessaufgabe.maAntastenUntenOhneStop &&
                             D.ActMenü != D.tMenü.mServiceDauermess)
                            D.ShowLastButtonInAktive();

                        // The four menus ZKorrektur, KalibWh, ProgRun and ServiceDauermess take
                        // priority. In them the value goes only to the page, whatever the task,
                        // and no list entry is created.
                        if (D.ActMenü == D.tMenü.mZKorrektur)
                        {
                            if (MainFrame.Content is PageZKorrektur)
                                (MainFrame.Content as PageZKorrektur).NeuMesswert((int)lParam);
                        }
                        else
                            if (D.ActMenü == D.tMenü.mKalibWh)
                            {
                                if (MainFrame.Content is PageKalibWh)
                                    (MainFrame.Content as PageKalibWh).NeuMesswert((int)lParam);
                            }
                            else
                                if (D.ActMenü == D.tMenü.mProgRun)
                                {
                                    if (MainFrame.Content is PageProgRun)
                                        (MainFrame.Content as PageProgRun).NeuMesswert((int)lParam);
                                }
                                else
                                    if (D.ActMenü == D.tMenü.mServiceDauermess)
                                    {
                                        if (MainFrame.Content is PageServiceDauermess)
                                            (MainFrame.Content as PageServiceDauermess).NeuMesswert((int)lParam);
                                    }
                                    else
                                    {
                                        // Reached only in other menus. The task decides both the
                                        // entry type and which two display slots, upper and lower,
                                        // are requested. Tasks not listed here produce no entry.
                                        switch ((Abl.tMessaufgabe)(int)wParam)
                                        {
                                            // Probing without a stop creates no entry. In the
                                            // MinMax menu the value is used for PageMinMax.Nullen;
                                            // in any other menu it is dropped.
                                            case Abl.tMessaufgabe.maAntastenObenOhneStop:
                                            case Abl.tMessaufgabe.maAntastenUntenOhneStop:
                                                if (D.ActMenü == D.tMenü.mMinMax)
                                                {
                                                    if (MainFrame.Content is PageMinMax)
                                                        (MainFrame.Content as PageMinMax).Nullen((int)lParam);
                                                }
                                                break;
                                            // The upper probe, single or repeated, is stored with
                                            // lParam as the value. It records the current
                                            // zero-point type and zero image from D and a fresh id
                                            // from D.NextMesswertId().
                                            case Abl.tMessaufgabe.maAntastenOben:
                                            case Abl.tMessaufgabe.maAntastenObenXmal:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtAntastenOben,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                             D.tWertAnzeigeOben.waAntastenOben,
                                                             D.tWertAnzeigeUnten.waNone);
                                                break;
                                            case Abl.tMessaufgabe.maAntastenUnten:
                                            case Abl.tMessaufgabe.maAntastenUntenXmal:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtAntastenUnten,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                     D.tWertAnzeigeOben.waAntastenUnten,
                                                     D.tWertAnzeigeUnten.waNone);
                                                break;
                                            // For Nut the value comes from the two stored probe
                                            // positions, not from lParam. Z1 is their midpoint,
                                            // using integer division, and Ext1 is their distance.
                                            // For example, positions 1000 and 3001 give Z1 2000
                                            // and Ext1 2001.
                                            case Abl.tMessaufgabe.maNut:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtNut,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                                                    iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0])
                                                },
                                                             D.tWertAnzeigeOben.waMittelpunkt,
                                                             D.tWertAnzeigeUnten.waDistanz);
                                                break;
                                            // Steg uses the same midpoint and distance as Nut,
                                            // with its own type. The display requests midpoint in
                                            // the upper slot and distance in the lower slot.
                                            case Abl.tMessaufgabe.maSteg:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtSteg,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                                                    iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0])
                                                },
                                                             D.tWertAnzeigeOben.waMittelpunkt,
                                                             D.tWertAnzeigeUnten.waDistanz);
                                                break;
                                            // In the 2D menu the bore diameter goes to Page2D with
                                            // task and value. Elsewhere it is stored from the
                                            // probe positions like Nut, but the lower slot shows a
                                            // diameter instead of a distance.
                                            case Abl.tMessaufgabe.maBohrungDurchm:
                                                if (D.ActMenü == D.tMenü.m2D)
                                                {
                                                    if (MainFrame.Content is Page2D)
                                                        (MainFrame.Content as Page2D).NeuMesswert((Abl.tMessaufgabe)(int)wParam, (int)lParam);
                                                }
                                                else
                                                {
                                                    AddMesswert(new Messwert()
                                                    {
                                                        MesswertTyp = D.tMesswertTyp.mtBohrungDurchm,
                                                        NullpunktTyp = D.NullpunktTyp(),
                                                        ImageNull = D.ImageNull(),
                                                        iId = D.NextMesswertId(),
                                                        iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                                                        iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0])
                                                    },
                                                                 D.tWertAnzeigeOben.waMittelpunkt,
                                                                 D.tWertAnzeigeUnten.waDurchmesser);
                                                }
                                                break;
                                            // Shaft handling matches the bore diameter case: 2D
                                            // page if open, otherwise midpoint and distance from
                                            // Abl.aAntastPos with a diameter display.
                                            case Abl.tMessaufgabe.maWelle:
                                                if (D.ActMenü == D.tMenü.m2D)
                                                {
                                                    if (MainFrame.Content is Page2D)
                                                        (MainFrame.Content as Page2D).NeuMesswert((Abl.tMessaufgabe)(int)wParam, (int)lParam);
                                                }
                                                else
                                                {
                                                    AddMesswert(new Messwert()
                                                    {
                                                        MesswertTyp = D.tMesswertTyp.mtWelle,
                                                        NullpunktTyp = D.NullpunktTyp(),
                                                        ImageNull = D.ImageNull(),
                                                        iId = D.NextMesswertId(),
                                                        iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                                                        iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0])   // AntastDistanz
                                                    },
                                                                 D.tWertAnzeigeOben.waMittelpunkt,
                                                                 D.tWertAnzeigeUnten.waDurchmesser);
                                                }
                                                break;
                                            // The single-value bore and shaft tasks that follow
                                            // store lParam directly. iValueExt1 is int.MaxValue,
                                            // and each one requests its own upper display slot.
                                            case Abl.tMessaufgabe.maBohrungUnten:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtBohrungUnten,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                             D.tWertAnzeigeOben.waBohrungUnten,
                                                             D.tWertAnzeigeUnten.waNone);
                                                break;
                                            case Abl.tMessaufgabe.maBohrungOben:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtBohrungOben,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                             D.tWertAnzeigeOben.waBohrungOben,
                                                             D.tWertAnzeigeUnten.waNone);
                                                break;
                                            case Abl.tMessaufgabe.maWelleVonUnten:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtWelleVonUnten,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                             D.tWertAnzeigeOben.waWelleVonUnten,
                                                             D.tWertAnzeigeUnten.waNone);
                                                break;
                                            case Abl.tMessaufgabe.maWelleVonOben:
                                                AddMesswert(new Messwert()
                                                {
                                                    MesswertTyp = D.tMesswertTyp.mtWelleVonOben,
                                                    NullpunktTyp = D.NullpunktTyp(),
                                                    ImageNull = D.ImageNull(),
                                                    iId = D.NextMesswertId(),
                                                    iValueZ1 = (int)lParam,
                                                    iValueExt1 = int.MaxValue
                                                },
                                                             D.tWertAnzeigeOben.waWelleVonOben,
                                                             D.tWertAnzeigeUnten.waNone);
                                                break;
                                            // In the 2D menu the bore midpoint goes to Page2D.
                                            // Otherwise it becomes an entry with lParam as Z1 and,
                                            // unlike the other entries, an explicitly empty
                                            // Comment.
                                            case Abl.tMessaufgabe.maBohrungsMittelpunkt:
                                                if (D.ActMenü == D.tMenü.m2D)
                                                {
                                                    if (MainFrame.Content is Page2D)
                                                        (MainFrame.Content as Page2D).NeuMesswert((Abl.tMessaufgabe)(int)wParam, (int)lParam);
                                                }
                                                else
                                                {
                                                    AddMesswert(new Messwert()
                                                    {
                                                        MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                                                        NullpunktTyp = D.NullpunktTyp(),
                                                        ImageNull = D.ImageNull(),
                                                        iId = D.NextMesswertId(),
                                                        iValueZ1 = (int)lParam,
                                                        iValueExt1 = int.MaxValue,
                                                        Comment = ""
                                                    },
                                                                 D.tWertAnzeigeOben.waBohrungsMittelpunkt,
                                                                 D.tWertAnzeigeUnten.waNone);
                                                }
                                                break;
                                        }
                                    }
                        break;
                    }
                // Only the program-run page is told that a target point was reached. In any other
                // menu the message has no effect.
                case Abl.WM_Zielpunkt_Ready:
                    if (D.ActMenü == D.tMenü.mProgRun)
                    {
                        if (MainFrame.Content is PageProgRun)
                            (MainFrame.Content as PageProgRun).ZielpunktReady();
                    }
                    else
                    {
                        break;
                    }
                    break;
                // Only the endurance-run service page is told that a drive has finished.
                case Abl.WM_DauerlaufFahrt_Ready:
                    if (D.ActMenü == D.tMenü.mServiceDauerlauf)
                        if (MainFrame.Content is PageServiceDauerlauf)
                            (MainFrame.Content as PageServiceDauerlauf).DauerlaufFahrtReady();
                    break;
                // Once-per-second tick: first the window's TimerSek_Tick, then the tick of
                // whichever of four pages is open. The window's tick always runs first.
                case 32968:
                    TimerSek_Tick();
                    if (D.ActMenü == D.tMenü.mKalibWh)
                    {
                        if (MainFrame.Content is PageKalibWh)
                            (MainFrame.Content as PageKalibWh).TimerSek_Tick();
                    }
                    if (D.ActMenü == D.tMenü.mProgRun)
                    {
                        if (MainFrame.Content is PageProgRun)
                            (MainFrame.Content as PageProgRun).TimerSek_Tick();
                    }
                    if (D.ActMenü == D.tMenü.mServiceDauerlauf)
                        if (MainFrame.Content is PageServiceDauerlauf)
                            (MainFrame.Content as PageServiceDauerlauf).TimerSek_Tick();
                    if (D.ActMenü == D.tMenü.mServiceDauermess)
                        if (MainFrame.Content is PageServiceDauermess)
                            (MainFrame.Content as PageServiceDauermess).TimerSek_Tick();
                    break;
                // The 3-second, 10-second and blink ticks each call only the window's own handler.
                case 32969:
                    Timer3Sek_Tick();
                    break;
                case 32970:
                    Timer10Sek_Tick();
                    break;
                case 32972:
                    TimerBlink_Tick();
                    break;
                // Two message numbers share this branch. Outside demo mode they disable the OK
                // button; in demo mode it stays as it was. After that both display slots are
                // queried with waNone.
                case 32768:
                case 32771:
                    if (!D.Demo)
                        ButtonOk.IsEnabled = false;
                    if (WertAnzeigeOben(D.tWertAnzeigeOben.waNone))
                    {
                    }
                    if (WertAnzeigeUnten(D.tWertAnzeigeUnten.waNone))
                    {
                    }
                    break;
                // wParam says which zero position was reached. For 0, the upper label shows
                // D.TasterDurchmesser when it is set to probe diameter or to cone diameter. For 1,
                // the lower label shows D.TasterAbstand when set to probe distance.
                case 32769:
                    switch ((uint)wParam)
                    {
                        case 0:	//Nullposition war der Tasterdurchmesser
                            if (WertAnzeigeOben(D.tWertAnzeigeOben.waTasterDurchmesser))
                            {
                                LblInValOben.Content = DM.RohToUnitString(D.TasterDurchmesser) + " ";
                            }
                            if (WertAnzeigeOben(D.tWertAnzeigeOben.waKegelDurchmesser))
                            {
                                LblInValOben.Content = DM.RohToUnitString(D.TasterDurchmesser) + " ";
                            }
                            break;
                        case 1:	//Nullposition war der Tasterabstand   
                            if (WertAnzeigeUnten(D.tWertAnzeigeUnten.waTasterAbstand))
                            {
                                LblInValUnten.Content = DM.RohToUnitString(D.TasterAbstand) + " ";
                            }
                            break;
                    }
                    // OK is enabled only for lParam exactly 1. No other value changes the button
                    // here.
                    if ((int)lParam == 1) ButtonOk.IsEnabled = true; //Taster in Endposition -> Messen möglich
                    break;
                // Passes both raw parameters, unconverted, to the probe-calibration page.
                case 32770:
                    (MainFrame.Content as PageTasterkalib).DoMoveComp(wParam, lParam);
                    break;
                // Same as the earlier branch that disables OK, but without the demo-mode
                // exception.
                case 32778:
                    ButtonOk.IsEnabled = false;
                    if (WertAnzeigeOben(D.tWertAnzeigeOben.waNone))
                    {
                    }
                    if (WertAnzeigeUnten(D.tWertAnzeigeUnten.waNone))
                    {
                    }
                    break;
                // Beeps once, then starts reading the X correction through DM.
                case 32779:
                    BMC.Beep(1, 350, 0);
                    DM.ReadXKorr();
                    break;
                case 32868:
                    break;
                // Refreshes the DataGrid's item view so that changes made to its source appear.
                case 32869:
                    DataGrid.Items.Refresh();
                    break;
                // wParam 1 first shows a USB error box. In every case, each page that lists USB
                // devices is then told that the count changed.
                case 32978:
                    if ((int)wParam == 1)
                    {
                        result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                   "Error USB", WPFMessageBox.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Error,
                                                            MessageBoxResult.OK,
                                                            System.Windows.MessageBoxOptions.None);
                    }
                    if (D.ActMenü == D.tMenü.mServiceImExport)
                        if (MainFrame.Content is PageServiceImExport)
                            (MainFrame.Content as PageServiceImExport).UsbCountChanged();

                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).UsbCountChanged();

                    if (D.ActMenü == D.tMenü.mMenüMessdaten)
                        if (MainFrame.Content is PageMenüMessdaten)
                            (MainFrame.Content as PageMenüMessdaten).UsbCountChanged();
                    if (D.ActMenü == D.tMenü.mMenüDatentransfer)
                        if (MainFrame.Content is PageMenüDatentransfer)
                            (MainFrame.Content as PageMenüDatentransfer).UsbCountChanged();
                    if (D.ActMenü == D.tMenü.mProgSelect)
                        if (MainFrame.Content is PageProgSelect)
                            (MainFrame.Content as PageProgSelect).UsbCountChanged();
                    if (D.ActMenü == D.tMenü.mMenüLogo)
                        if (MainFrame.Content is PageMenüLogo)
                            (MainFrame.Content as PageMenüLogo).UsbCountChanged();
                    break;
                // Shows the product-key programming result code from wParam in an information box.
                case 32780:
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                               "Programming Product Key\nResult " + ((int)wParam).ToString(), "", WPFMessageBox.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Information,
                                                            MessageBoxResult.OK,
                                                            System.Windows.MessageBoxOptions.None);
                    break;
                // Sets DM's abort flag. The flag is only set here.
                case 41768:
                    DM.Abbruch = true;
                    break;
                // Battery values: raw reading as uint, then two percentage messages. Each passes
                // both parameters as int to its own handler.
                case 36768:
                    HandleBattRoh((uint)wParam);
                    break;
                case 36772:
                    HandleBattProzent1((int)wParam, (int)lParam);
                    break;
                case 36769:
                    HandleBattProzent5((int)wParam, (int)lParam);
                    break;
                // Logs the battery error code. For code 3, lParam bit 4 sets the percentage to 0
                // and bit 8 to 100. Both bits are tested, so lParam 12 runs both calls, 0 first
                // and then 100. For any other code, any positive lParam shows the red battery
                // rectangle.
                case 36775:
                    AddToDmLog("FT-BattError" + ((int)wParam).ToString());
                    if ((int)wParam == 3)
                    {
                        if (((int)lParam & 4) > 0)
                        {
                            HandleBattProzent1(0, 0);
                            LblBattProz.Visibility = System.Windows.Visibility.Visible;
                        }
                        if (((int)lParam & 8) > 0)
                        {
                            HandleBattProzent1(100, 0);
                            LblBattProz.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                        if ((int)lParam > 0)
                        {
                            RectBattRed.Visibility = System.Windows.Visibility.Visible;
                        }
                    // The error byte is shown in two-digit hex, so 5 is shown as "0x05".
                    LblBattInfo.Content = "0x" + FT260.ReadBattError.ToString("X2");
                    break;
                // A negative wParam means the brightness read failed. Otherwise the value is
                // shown, the raw sensor value is shown as four hex digits, the LCD brightness is
                // updated from FT260.HandleBrightness(), and both numbers are added to the
                // brightness log.
                case 36770:
                    if ((int)wParam < 0)
                        LblReadedHelligkeit.Content = "ERROR";
                    else
                    {
                        LblReadedHelligkeit.Content = ((uint)wParam).ToString();

                        LblReadedHelligkeitRoh.Content = FT260.SensorBrightnessRoh.ToString("X4");
                        string tmp = FT260.HandleBrightness().ToString();
                        LblLcdHelligkeit.Content = tmp + " %";
                        D.AddToBrightLog(LblReadedHelligkeit.Content.ToString(), tmp);
                    }
                    break;
                // Shows the power symbol while a power adapter is present. Without a battery, the
                // percentage is forced to 0. The battery error byte is refreshed whatever happens.
                case 36771:
                    if (FT260.PowerAdapterPresent) ImgPower.Visibility = System.Windows.Visibility.Visible;
                    else ImgPower.Visibility = System.Windows.Visibility.Hidden;
                    if (!FT260.BatteryPresent)
                        HandleBattProzent1(0, 0);

                    LblBattInfo.Content = "0x" + FT260.ReadBattError.ToString("X2");
                    break;
                // Logs the sent FT260 buffer. The number of bytes logged comes from byte 1 of the
                // buffer itself; for example, 6 there logs the first six bytes. Then CmdSended is
                // set.
                case 36773:
                    AddToDmLog("FT-S:" + BitConverter.ToString(FT260.bOutBuff, 0, FT260.bOutBuff[1]));
                    FT260.CmdSended = true;
                    break;
                // Same as the previous case for the received bytes, using byte 1 of
                // FT260.bAntwortBytes as the length, and sets AnswReceived.
                case 36774:
                    AddToDmLog("FT-R:" + BitConverter.ToString(FT260.bAntwortBytes, 0, FT260.bAntwortBytes[1]));
                    FT260.AnswReceived = true;
                    break;
                // After a timeout the FT260 is closed and initialised again, at most once every 10
                // seconds. The subtraction and uint cast give the elapsed milliseconds even when
                // Environment.TickCount wraps from int.MaxValue to int.MinValue.
                case 36776:
                    AddToDmLog("FT-Timout: " + ((int)wParam).ToString("X2"));
                    if ((uint)(Environment.TickCount - FT260_Reset_LastTick) > 10000)
                    {
                        FT260_Reset_LastTick = Environment.TickCount;
                        FT260.Close();
                        FT260.Init();
                    }
                    break;
                case 36777:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).ShowFirmwareVersions();
                    break;
                // The FT260 counterparts of the firmware send, receive and progress cases for DM
                // follow. They use the "FW CP" prefix and FT260's buffers and flags.
                case 36785:
                    AddToDmLog("FW CP Send BslBytes[0]: " + BitConverter.ToString(FT260.bOutBuff, 0, 1));
                    FT260.CmdSended = true;
                    break;
                case 36786:
                    if ((int)wParam == 0) Erg = "ERROR";
                    if ((int)lParam > 0) AddToDmLog("FW CP Recv: " + Erg + " " + BitConverter.ToString(FT260.bAntwortBytes, 0, (int)lParam));
                    else AddToDmLog("FW CP Recv: " + Erg);
                    FT260.AnswReceived = true;
                    break;
                case 36784:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).SetProgressBar((int)lParam);
                    break;
                // Passes both parameters to PageUpdate.DeskTopReady, in the same way as
                // PillarReady.
                case 36787:
                    if (D.ActMenü == D.tMenü.mMenüUpdate)
                        if (MainFrame.Content is PageUpdate)
                            (MainFrame.Content as PageUpdate).DeskTopReady((int)wParam, (int)lParam);
                    break;
                // A dock key was pressed, so the activity countdown is reset first. The key state
                // is then read from DM.StatusButtons as bits, and each check is independent. For
                // example, value 6 both toggles the quick-key mode and starts a quick run.
                case 33788:
                    D.ResetScreenSaveAndAutoOff();
                    if ((DM.StatusButtons & 4) != 0)    //Dockey 3 gedrückt
                    {
                        // Bit 4 switches the quick keys between double and single, then redraws
                        // them.
                        if (D.Schnelltasten == D.tSchnelltasten.stDoppelt)
                            D.Schnelltasten = D.tSchnelltasten.stEinfach;
                        else
                            D.Schnelltasten = D.tSchnelltasten.stDoppelt;
                        SchnelltastenAnzeigen();
                    }
                    // Bit 2 or bit 1: if Abl is still busy, the key aborts it and resets the last
                    // button. If Abl is ready, QuickStart gets true when bit 2 is set and false
                    // when only bit 1 is set.
                    if ((DM.StatusButtons & 2) != 0 || (DM.StatusButtons & 1) != 0)    //Dockey 1 für Start, Dockey 2 für Stop
                    {
                        if (!Abl.Ready())
                        {
                            Abl.Abort();
                            D.ShowLastButtonInAktive();
                        }
                        else
                            QuickStart((DM.StatusButtons & 2) != 0);
                    }
                    break;
                // GPIO 0 state goes to the test-function page when it is open. A value of 0 asks
                // whether to shut down, with No as the default answer.
                case BMC.WM_BMC_GPIO_0:
                    if (D.ActMenü == D.tMenü.mMenüTestFkt)
                        if (MainFrame.Content is PageMenüTestfunktionen)
                            (MainFrame.Content as PageMenüTestfunktionen).ShowGpio1((int)wParam > 0);

                    if ((int)wParam == 0)
                    {
                        // While the question is open the flag is set, so further wParam 0 messages
                        // open no second question. The flag is cleared only after the dialog
                        // returns.
                        if (!MessageBoxSema)
                        {
                            MessageBoxSema = true;
                            result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                          LblMsgHerunterfahren.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo,
                                                                                            System.Windows.MessageBoxImage.Question,
                                                                                            MessageBoxResult.No,
                                                                                            System.Windows.MessageBoxOptions.None);
                            if (result == MessageBoxResult.Yes)
                            {
                                // Only a Yes answer triggers D.UartCmdAndWindowsShutDown().
                                D.UartCmdAndWindowsShutDown();
                            }
                            MessageBoxSema = false;
                        }
                    }
                    break;
                // ANT device number and channel assignment go only to the data-transfer page.
                case ANT.WM_ANT_DeviceNr:
                    if (D.ActMenü == D.tMenü.mMenüDatentransfer)
                        if (MainFrame.Content is PageMenüDatentransfer)
                            (MainFrame.Content as PageMenüDatentransfer).NewAntDeviceNr((int)wParam);
                    break;
                case ANT.WM_ANT_ChannelAssigned:
                    if (D.ActMenü == D.tMenü.mMenüDatentransfer)
                        if (MainFrame.Content is PageMenüDatentransfer)
                            (MainFrame.Content as PageMenüDatentransfer).AntChannelAssigned((int)wParam);
                    break;
                case ANT.WM_ANT_SerialError:
                    break;
                // Reported only when the data connection is set to the printer and the
                // data-transfer page is open.
                case Star.WM_STAR_Connected:
                    if (D.DataVerbindung == D.tDataVerbindung.dvDrucker)
                        if (D.ActMenü == D.tMenü.mMenüDatentransfer)
                            if (MainFrame.Content is PageMenüDatentransfer)
                                (MainFrame.Content as PageMenüDatentransfer).StarConnected((int)wParam);
                    break;
                // When printing finishes, the data-transfer button is enabled again and its
                // background becomes the OpacityMask brush of ImgDatenübertragungDruckerBtBlau.
                case Star.WM_STAR_Printed:
                    ButtonDatenübertragung.IsEnabled = true;
                    ButtonDatenübertragung.Background = ImgDatenübertragungDruckerBtBlau.OpacityMask;
                    break;
                // Enables the button again before showing the error box, so it is usable after the
                // box closes.
                case Star.WM_STAR_Error:
                    ButtonDatenübertragung.IsEnabled = true;
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                               LblMsgErrorPrinting.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Error,
                                                            MessageBoxResult.OK,
                                                            System.Windows.MessageBoxOptions.None);
                    break;
                // Appends "wParam lParam" and a line break to the diagnostic log only while the
                // diagnostics canvas is visible. The page forwarding below is checked separately.
                case Star.WM_STAR_Info:
                    if (CanvasDiag.Visibility == System.Windows.Visibility.Visible)
                        TextBoxStarLog.Text = TextBoxStarLog.Text + ((int)wParam).ToString() + " " + ((int)lParam).ToString() + "\r\n";
                    if (D.DataVerbindung == D.tDataVerbindung.dvDrucker)
                        if (D.ActMenü == D.tMenü.mMenüDatentransfer)
                            if (MainFrame.Content is PageMenüDatentransfer)
                                (MainFrame.Content as PageMenüDatentransfer).StarInfo((int)wParam, (int)lParam);
                    break;
                // Sets the product key from the value currently held in DataSend.ProductKey.
                case 40768:
                    D.ChangeProductKey(DataSend.ProductKey);
                    break;
                // A new serial number is reported to whichever of two settings pages is open.
                case DataSend.WM_DATA_NewSerialNo:
                    if (D.ActMenü == D.tMenü.mMenüGeräteeinstellungen)
                        if (MainFrame.Content is PageMenüGeräteeinstellungen)
                            (MainFrame.Content as PageMenüGeräteeinstellungen).SerialNoChanged();
                    if (D.ActMenü == D.tMenü.mMenüTestParam)
                        if (MainFrame.Content is PageMenüTestParam)
                            (MainFrame.Content as PageMenüTestParam).SerialNoChanged();
                    break;
                // An abort received through DataSend is handled by AblAbbruch.
                case DataSend.WM_DATA_Abbruch:
                    AblAbbruch();
                    break;
                // Passes both parameters to PageProgEdit.UpdateIds when the program editor is
                // open.
                case 32870:
                    if (D.ActMenü == D.tMenü.mProgEdit)
                        if (MainFrame.Content is PageProgEdit)
                            (MainFrame.Content as PageProgEdit).UpdateIds((int)wParam, (int)lParam);
                    break;
            }
            // Zero is returned for every message, including those handled above.
            return IntPtr.Zero; //default processing.
        }
    }
}
