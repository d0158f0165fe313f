/*
 * Exports measurement values from the data grid to a text file or to a multi-page PDF, and handles
 * several main-window buttons. Both exports get their rows from GetDataGridSelection, which takes
 * the selected grid rows or, after a yes/no question, the whole list, sorted. The PDF path builds
 * page one, PdfDataGrid adds pages as rows run low, and a final pass draws border and footer on
 * every page. The shaft and bore buttons share MouseDownTick and MouseCancel: holding one for a
 * second toggles its direction flag on a background task and posts a window message, while the
 * Click handler starts the measurement for the current direction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Threading.Tasks;
using WPFMessageBox;
using PdfFileWriter;
using System.Drawing;
using ISO286LibCSharp;
using System.Windows.Threading;

namespace _817_WPF
{
    public partial class MainWindow : Window
    {
        private void ButtonSaveTxt_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp reports the click as handled, the method returns and nothing is
            // saved.
            if (D.ShowHelp(sender, e)) return;
            int FComp = D.FileCount(D.MessDataPath);
            // Saving is refused with a warning once the data folder holds 500 or more files; a
            // count of 499 still saves.
            if (FComp < 500)
            {
                string FileName = D.MessDataPath + "\\" + D.FileNamePrj("Results", System.DateTime.Now) + ".txt";
                List<Messwert> LstMw = new List<Messwert>();
                // Nothing is written when GetDataGridSelection returns false, which happens when
                // there is no selection and the user declines, or the list is empty.
                if (GetDataGridSelection(D.LstMesswerte, LstMw))
                {
                    D.ExportLstMesswerte(FileName, LstMw, false);
                    D.ShowFile(FileName);
                    // Runs only after the new file has been written and shown.
                    D.DeleteOldestFiles(D.MessDataPath);
                }
            }
            else
            {
                WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                    LblMsgErgListeVoll.Content.ToString() + " " + LblMsgKeinSpeichern.Content.ToString(), "",
                    WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.None);
            }
        }

        /// <summary>
        /// Fills LstMwDataSend and returns whether to export. Selected rows are copied and sorted
        /// without asking. With no selection, the user is asked about all rows, and Yes copies the
        /// whole of LstMw. An empty LstMw keeps the result at No, so the method returns false.
        /// </summary>
        private bool GetDataGridSelection(List<Messwert> LstMw, List<Messwert> LstMwDataSend)
        {
            // Starts as Yes so that a non-empty selection counts as consent without a question.
            System.Windows.MessageBoxResult MsgBoxRes = System.Windows.MessageBoxResult.Yes;
            int n = DataGrid.SelectedItems.Count;
            if (n > 0)
            {
                for (int i = 0; i < n; i++)
                    LstMwDataSend.Add((Messwert)DataGrid.SelectedItems[i]);
                // The sort uses Messwert's default ordering, so the output order does not depend
                // on the order in which rows were clicked.
                LstMwDataSend.Sort();
            }
            else
            {
                MsgBoxRes = System.Windows.MessageBoxResult.No;
                if (LstMw.Count > 0)
                {
                    // All rows are highlighted only while the question is open, to show which rows
                    // would go, and UnselectAll clears them again.
                    DataGrid.SelectAll();
                    MsgBoxRes = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleMesswerteExportieren.Content.ToString(), "",
                        WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
                    DataGrid.UnselectAll();
                }
                if (MsgBoxRes == System.Windows.MessageBoxResult.Yes)
                {
                    for (int i = 0; i < LstMw.Count; i++)
                        LstMwDataSend.Add(LstMw[i]);
                    LstMwDataSend.Sort();
                }
            }
            return MsgBoxRes == System.Windows.MessageBoxResult.Yes;
        }

        /// <summary>
        /// Keeps the PDF button disabled while the document is built. With Selection true, rows
        /// come from the grid through GetDataGridSelection; with false, all of LstMw is exported
        /// without asking.
        /// </summary>
        public void SaveMesswertListeToPDF(string FileName, List<Messwert> LstMw, bool Selection, bool DoShow)
        {
            ButtonSavePDF.IsEnabled = false;
            bool MsgBoxRes=true;
            List<Messwert> LstMwDataSend = new List<Messwert>();
            if(Selection)
            {
                MsgBoxRes = GetDataGridSelection(LstMw, LstMwDataSend);
            }
            else
            {
                for (int i = 0; i < LstMw.Count; i++)
                    LstMwDataSend.Add(LstMw[i]);
                LstMwDataSend.Sort(); //Es müssem gleich die richtigen LstMW in die PDF eingefügt werden
            }
            if (MsgBoxRes)
            {
                // Each call makes a new Pdf. LstContents holds one contents object per page,
                // starting with the one returned by CreateDocument.
                Pdf = new Pdf();
                Pdf.LstContents.Clear();
                Pdf.LstContents.Add(Pdf.CreateDocument(false, FileName));
                // Save and restore wrap the page-one header so its graphics state does not carry
                // into the rows.
                Pdf.Contents.SaveGraphicsState();
                Pdf.KopfSeite1(LblTxtMesswerte.Content.ToString());
                Pdf.Contents.RestoreGraphicsState();
                PdfDataGrid(Selection, LstMwDataSend);
                // Runs after all pages exist. Pdf.Contents is switched to each page before
                // drawing, and pg + 1 numbers the pages from 1.
                for (int pg = 0; pg < Pdf.LstContents.Count; pg++)
                {
                    Pdf.Contents = Pdf.LstContents[pg];
                    Pdf.RandPlusFussZeile(LblTxtMesswerte.Content.ToString(), (pg + 1));
                }

                Pdf.SaveDocument();
                if (DoShow) D.ShowFile(FileName);
            }
            ButtonSavePDF.IsEnabled = true;
        }

        /// <summary>
        /// Draws one row per value from the top down, starting at y 196 below the page-one header
        /// and at 274 on later pages. A row uses 12 units, or 14 when a second value line exists (6
        /// + 8 instead of 4 + 8). For example, plain rows from 196 go to 184, 172 and so on, and a
        /// new page starts once y is below 15.
        /// </summary>
        public void PdfDataGrid(bool Selection, List<Messwert> LstMwDataSend)
        {
            float yZeile = 196;
            double r = 0.0;
            foreach (Messwert mw in LstMwDataSend)
            {
                if (yZeile < 15)
                {
                    // Each new page gets a rule at y 285 and the title centred at x 108.5.
                    Pdf.LstContents.Add(Pdf.AddPage(false));
                    Pdf.DrawLine(10, 285, 205, 285, 0.2, Color.Black, null);
                    Pdf.DrawText(108.5, 287, 12, Pdf.FontNormal, Color.Black, TextJustify.Center, LblTxtMesswerte.Content.ToString());
                    yZeile = 274;
                }
                Pdf.DrawText(13, yZeile + 3, 15, Pdf.FontNormal, Color.Black, TextJustify.Left, mw.sId);
                if (mw.Image1 != null)
                {
                    Pdf.DrawImagefromUri(30, yZeile, 10, 10, mw.Image1);
                }
                if (mw.ImageNull != null)
                {
                    Pdf.DrawImagefromUri(40.5, yZeile, 10, 10, mw.ImageNull);
                }
                string tsh = mw.sValue1Func(true, D.tSendDest.PDF, false, true);
                // When the extra string tsh is not empty, r lifts the main value by 2 so that both
                // lines fit in one row.
                if (tsh != "") r = 2.0;
                else r = 0.0;
                Pdf.DrawText(80, yZeile + 3 + r, 15, Pdf.FontNormal, Color.Black, TextJustify.Right, mw.sValue1Func(true, D.tSendDest.PDF, true, false)); //Wert
                if (mw.Image2 != null)
                {
                    Pdf.DrawImagefromUri(100, yZeile, 10, 10, mw.Image2);
                }

                string s2;
                s2 = mw.sValue2Func(D.tSendDest.PDF, out _);
                if (s2 != "")
                {
                    Pdf.DrawText(150, yZeile + 3, 15, Pdf.FontNormal, Color.Black, TextJustify.Right, s2); //Toleranz                
                }
                if (tsh != "")
                {
                    yZeile = yZeile - 6;
                    // The extra line is drawn 6 units lower, using the same r offset.
                    Pdf.DrawText(80, yZeile + 3 + r, 15, Pdf.FontNormal, Color.Black, TextJustify.Right, tsh); //Toleranz
                }
                else yZeile = yZeile - 4;
                //30.06.2018 Hier begrenzt, weil sonst in den Seitenkopf geschrieben wird
                if ((yZeile - 8) >= 15)
                    Pdf.DrawLine(10, yZeile + 3, 205, yZeile + 3, 0.2, Color.Black, null);
                // Moves the cursor 8 further down after the separator line.
                yZeile = yZeile - 8;
            }
        }

        private void ButtonDemoAblauf_Click(object sender, RoutedEventArgs e) //Messaufgabe: maDemoAblauf
        {
            // The result of StartMessenOrHelp is not used.
            if (StartMessenOrHelp(ButtonDemoAblauf, Abl.tMessaufgabe.maDemoAblauf)) { }
            return;
        }

        private void BtnDemo_Click(object sender, RoutedEventArgs e)
        {
            // Each press toggles demo mode and restarts it at step 0.
            DemoAblaufStep = 0;
            DemoAblauf = !DemoAblauf;
        }


        private void BtnBeeperCtrlOn_Click(object sender, RoutedEventArgs e)
        {
            FT260.SetBeeperControl(true);
        }

        private void BtnBeeperCtrlOff_Click(object sender, RoutedEventArgs e)
        {
            FT260.SetBeeperControl(false);
        }

        private void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            // This test button shuts Windows down through D.WindowsShutDown.
            D.WindowsShutDown();
        }


        #region Welle oder Bohrung
        private void HandleWelleBohrungMessage(int Slct)
        {
        }
        #endregion

        /// <summary>
        /// WelleVonOben chooses the task: true gives maWelleVonOben, false gives maWelleVonUnten.
        /// </summary>
        private void ButtonWelleVonObenVonUnten_Click(object sender, RoutedEventArgs e)
        {
            if (WelleVonOben)
            {
                if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maWelleVonOben)) { }
                else return;
            }
            else
            {

                if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maWelleVonUnten)) { }
                else return;
            }
        }

        /// <summary>
        /// Records the press time and clears MouseCancel, then starts the wait without awaiting it
        /// so that the event handler returns at once.
        /// </summary>
        private void ButtonWelleVonObenVonUnten_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseDownTick = System.Environment.TickCount;
            MouseCancel = false;
            D.ShowButtonAktive(sender as Button, true, true);
            WelleMouseWaitAsync();
        }

        /// <summary>
        /// Runs the polling on a thread-pool thread so the UI thread stays free while the button is
        /// held.
        /// </summary>
        public async void WelleMouseWaitAsync()
        {
            await Task.Run(() => WelleMouseWaitAsyncMethod());
        }

        public void WelleMouseWaitAsyncMethod()
        {
            // Polls every 100 ms until mouse up sets MouseCancel or 1000 ms have passed since
            // MouseDownTick. If the button is released after 400 ms, the loop ends early and no
            // toggle follows.
            do
            {
                Task.Delay(100).Wait();
            } while ((MouseCancel == false) && (System.Environment.TickCount < (MouseDownTick + 1000)));
            // Because the test is strict, the toggle happens only when more than a full second has
            // passed.
            if (System.Environment.TickCount > (MouseDownTick + 1000)) //zusästzlich, falls User am PC via Maus
            {
                WelleVonOben = !WelleVonOben;
                // The flag is toggled on the pool thread. The window is told by posting message
                // 32973 with wParam 1, instead of touching controls from this thread.
                D.PostMessage(App.AppWindowHandle, 32973, 1, 0);
            }
        }

        private void ButtonWelleVonObenVonUnten_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse ends the polling loop early.
            MouseCancel = true;
        }

        /// <summary>
        /// BohrungUnten chooses the task: true gives maBohrungUnten, false gives maBohrungOben.
        /// </summary>
        private void ButtonBohrungUntenOben_Click(object sender, RoutedEventArgs e)
        {
            if (BohrungUnten)
            {
                if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maBohrungUnten)) { }
                else return;
            }
            else
            {

                if (StartMessenOrHelp(sender as Button, Abl.tMessaufgabe.maBohrungOben)) { }
                else return;
            }
        }

        /// <summary>
        /// Uses the same hold logic as the shaft button and shares the MouseDownTick and
        /// MouseCancel fields with it.
        /// </summary>
        private void ButtonBohrungUntenOben_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseDownTick = System.Environment.TickCount;
            MouseCancel = false;
            D.ShowButtonAktive(sender as Button, true, true);
            BohrungMouseWaitAsync();
        }

        public async void BohrungMouseWaitAsync()
        {
            await Task.Run(() => BohrungMouseWaitAsyncMethod());
        }

        public void BohrungMouseWaitAsyncMethod()
        {
            do
            {
                Task.Delay(100).Wait();
            } while ((MouseCancel == false) && (System.Environment.TickCount < (MouseDownTick + 1000)));
            if (System.Environment.TickCount > (MouseDownTick + 1000)) //zusästzlich, falls User am PC via Maus
            {
                BohrungUnten = !BohrungUnten;
                // wParam 2 marks the bore toggle; the shaft toggle uses 1.
                D.PostMessage(App.AppWindowHandle, 32973, 2, 0);
            }
        }

        private void ButtonBohrungUntenOben_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MouseCancel = true;
        }

        private void BtnAusschalter_Click(object sender, RoutedEventArgs e)
        {
            // Posts BMC.WM_BMC_GPIO_0 with zero parameters to the app window, so the work is done
            // in that window's message handling.
            D.PostMessage(App.AppWindowHandle, BMC.WM_BMC_GPIO_0, 0, 0);
        }
    }
}
