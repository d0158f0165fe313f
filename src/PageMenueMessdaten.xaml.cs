/*
 * Shows measurement data as rows in a DataGrid and lets the user view them, delete them or copy
 * them to a USB drive. FillDataGrid rebuilds the static LstMessdaten from two generated rows,
 * which are written from D.LstMesswerte when needed, plus one row per file in D.MessDataPath, then
 * sorts it and binds it to the grid. Each action handler works on DataGrid.SelectedItems, then
 * calls Items.Refresh and EnabButtons. EnabButtons derives the button states from the list,
 * D.LstMesswerte, the USB drive list and the selection. The chosen drive is kept in D.UsbIdx,
 * which GetAndShowUsbDrives resets to 0 and ButtonPort_Click cycles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für PageMenüMessdaten.xaml
    /// </summary>
    public partial class PageMenüMessdaten : Page
    {
        /// <summary>
        /// Static, so all instances share one list; FillDataGrid clears and refills it. EnabButtons
        /// and ButtonDelete_Click treat grid positions 0 and 1 as the two generated rows and
        /// protect them from deletion.
        /// </summary>
        public static List<MessdatenZeile> LstMessdaten = new List<MessdatenZeile>();

        private bool MouseDown = false;

        public PageMenüMessdaten()
        {
            InitializeComponent();

            CanvasTexte.Visibility = Visibility.Hidden;
           
            // NaN lets each row size to its content; CanUserAddRows false removes the empty
            // new-item row, so every grid item is a MessdatenZeile and the casts in the handlers
            // hold.
            DataGrid.RowHeight = double.NaN;
            DataGrid.EnableColumnVirtualization = true;
            DataGrid.EnableRowVirtualization = true;
            DataGrid.CanUserAddRows = false;

            // Thickness is a struct, so Margin is copied, changed and assigned back; changing
            // CanvasWebBrowser.Margin.Left directly would not compile.
            Thickness Mrg = CanvasWebBrowser.Margin;
            Mrg.Left = 0;
            CanvasWebBrowser.Margin = Mrg;
            CanvasWebBrowser.Visibility = Visibility.Hidden;

            // D.StartUsbDriveControl is paired with D.EndUsbDriveControl in CloseCancel and
            // CloseOk.
            D.StartUsbDriveControl();
            GetAndShowUsbDrives();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Controls are translated before FillDataGrid, which reads LblMesswertliste.Content to
            // name the two generated rows.
            Translate.TranslateChildControls(this, 0);

            FillDataGrid();
        }

        public void FillDataGrid()
        {
            LstMessdaten.Clear();
            string FName, SDT;
            DateTime Dt;

            // The first two rows have IsFile false; their names come from the label plus .pdf and
            // .txt, and their content is produced on view or export from D.LstMesswerte.
            MessdatenZeile M = new MessdatenZeile()
            {
                FileName = LblMesswertliste.Content.ToString() + ".pdf",
                IsFile = false,
                DT = D.DtNewest
            };
            LstMessdaten.Add(M);

            M = new MessdatenZeile()
            {
                FileName = LblMesswertliste.Content.ToString() + ".txt",
                IsFile = false,
                DT = D.DtSecond
            };
            LstMessdaten.Add(M);



            // Only the top level of D.MessDataPath is listed; an exception from Directory.GetFiles
            // is not caught here.
            string[] Dateien = Directory.GetFiles(D.MessDataPath);

            foreach (string Datei in Dateien)
            {
                FName = Path.GetFileName(Datei);
                // The timestamp is taken as the 11 characters after the first underscore, in the
                // form yyMMdd-HHmm. With no underscore p is -1 and the read starts at index 0.
                int p = FName.IndexOf("_");
                try
                {
                    // A name too short for 11 characters, such as "abc.txt" with p = -1 and length
                    // 7, makes Substring throw; the catch then gives D.DtUndef, as does text that
                    // does not parse.
                    SDT = FName.Substring(p + 1, 11);
                    if(!DateTime.TryParseExact(SDT, "yyMMdd-HHmm", null, System.Globalization.DateTimeStyles.None, out Dt))
                    {
                        Dt = D.DtUndef;
                    }
                }
                catch
                {
                    Dt = D.DtUndef;
                }

                M = new MessdatenZeile()
                {
                    FileName = FName,
                    IsFile = true,
                    DT = Dt
                };
                LstMessdaten.Add(M);
            }

            // Sort uses MessdatenZeile's own ordering.
            LstMessdaten.Sort();
            DataGridRefresh();

            EnabButtons();
        }

        public void DataGridRefresh()
        {
            // List<T> sends no change notifications, so Items.Refresh is needed after every add or
            // remove to update the grid.
            DataGrid.ItemsSource = LstMessdaten;
            DataGrid.Items.Refresh();

            // The grid must have at least four columns, otherwise these indexers throw.
            DataGrid.Columns[0].Width = 180;
            DataGrid.Columns[1].Width = 37;
            DataGrid.Columns[2].Width = 45;
            DataGrid.Columns[3].Width = 80;
        }

        /// <summary>
        /// Returns false when it only closed the browser overlay, so the caller keeps the page
        /// open; returns true when nothing was open.
        /// </summary>
        public bool HandleCancel()
        {
            if (CanvasWebBrowser.Visibility == Visibility.Visible)
            {
                WebBrowser WB = BrowserFrame.Content as WebBrowser;
                WB.Dispose();
                BrowserFrame.Content = null;
                CanvasWebBrowser.Visibility = Visibility.Hidden;
                return false;
            }
            return true;
        }
        public bool HandleOk()
        {
            // With the overlay open, OK acts like Cancel and closes only the overlay.
            if (CanvasWebBrowser.Visibility == Visibility.Visible)
            {
                HandleCancel();
                return false;
            }
            return true;
        }
        public void CloseCancel()
        {
            D.EndUsbDriveControl();
        }
        public void CloseOk()
        {
            D.EndUsbDriveControl();
        }
        public void UsbCountChanged()
        {
            GetAndShowUsbDrives();
        }

        private void GetAndShowUsbDrives()
        {
            // Resets the drive choice to the first entry each time; with no drives the button
            // shows "USB ?".
            D.UsbIdx = 0;
            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            else
                ButtonPort.Content = "USB ?";
            EnabButtons();
        }

        /// <summary>
        /// Versucht neuen Zugriff auf USB-Stick
        /// </summary>
        /// <returns>true wenn zugriff auf aktuellen USB-Stick möglich ist</returns>
        private bool CtrlUsb()
        {
            // GetAndShowUsbDrives resets D.UsbIdx to 0, so the old index is saved and restored,
            // then checked against the current list length. Example: index 2 with two drives left
            // fails the check and gives false.
            int i = D.UsbIdx;
            GetAndShowUsbDrives();
            D.UsbIdx = i;

            if (D.LstUsbDriveNames.Count > 0 && D.UsbIdx < D.LstUsbDriveNames.Count)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
                return true;
            }

            ButtonPort.Content = "USB ?";
            return false;
        }

        public void UnselectAll()
        {
            DataGrid.UnselectAll();
        }

        public void EnabButtons()
        {
            ButtonExport.IsEnabled = false;
            // Export needs at least one drive and at least one row.
            if (D.LstUsbDriveNames.Count > 0 && LstMessdaten.Count > 0)
                ButtonExport.IsEnabled = true;

            ButtonDelete.IsEnabled = false;
            // With no measured values every row can be deleted. With measured values there must be
            // more than the two generated rows, one or two rows selected, and at least one
            // selection past position 1. Example: rows 0 and 3 selected gives count 2 and index 3
            // > 1, so Delete is enabled.
            if (LstMessdaten.Count > 0 && D.LstMesswerte.Count == 0)
                ButtonDelete.IsEnabled = true;
            else if ((LstMessdaten.Count > 2) && D.LstMesswerte.Count > 0)
            {
                if (DataGrid.SelectedItems.Count > 0 && DataGrid.SelectedItems.Count <= 2)
                    if ((DataGrid.SelectedItems.Count == 1 && DataGrid.Items.IndexOf(DataGrid.SelectedItems[0]) > 1) ||
                        (DataGrid.SelectedItems.Count == 2 && (DataGrid.Items.IndexOf(DataGrid.SelectedItems[0]) > 1 ||
                                                                                                        DataGrid.Items.IndexOf(DataGrid.SelectedItems[1]) > 1)))
                        ButtonDelete.IsEnabled = true;
            }

            // View acts on a single row only.
            ButtonView.IsEnabled = (DataGrid.SelectedItems.Count == 1);
        }

        /// <summary>
        /// Button to circle USB devices (available USB sticks / port list of USB dives)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonPort_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true, the click does nothing else; the other handlers use
            // the same check.
            if (D.ShowHelp(sender, e)) return;

            // Cycles through the drives and wraps to 0. Example: three drives and index 2 gives 3,
            // which is not less than 3, so 0. With no drives the index stays 0 and the label is
            // unchanged.
            D.UsbIdx++;
            if (!(D.UsbIdx < D.LstUsbDriveNames.Count)) D.UsbIdx = 0;

            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            EnabButtons();
        }

        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Each press is paired with the D.KEYEVENTF_KEYUP call in DataGrid_MouseUp, which also
            // updates the buttons after the selection change.
            D.keybd_event(D.VK_LCONTROL, 0, 1, 0);
        }
        private void DataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            D.keybd_event(D.VK_LCONTROL, 0, D.KEYEVENTF_KEYUP, 0);
            EnabButtons();
            MouseDown = false;
        }

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (DataGrid.SelectedIndex >= 0)
            {
            }
        }
        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled keeps the window from giving boundary feedback when touch
            // scrolling reaches the end of the grid.
            e.Handled = true;
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            int i = e.Row.GetIndex();
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            int SelCount = DataGrid.SelectedItems.Count;
            // Stays Yes when no prompt is shown, for example with nothing selected and at most one
            // row.
            MessageBoxResult result = MessageBoxResult.Yes;

            if (SelCount > 0)
            {
                // Walks backwards so that RemoveAt does not shift entries not yet visited; this
                // drops positions 0 and 1 from the selection.
                for (int i = DataGrid.SelectedItems.Count - 1; i >= 0; i--)
                {
                    //Lösche Messwerte-Werteliste aus DataGrid-Selection
                    if (!(DataGrid.Items.IndexOf(DataGrid.SelectedItems[i]) > 1))
                    {
                        DataGrid.SelectedItems.RemoveAt(i);
                    }
                }
            }
            // The confirmation text depends on how many rows remain selected: one, several, or
            // none, which means all.
            int SelCount1 = DataGrid.SelectedItems.Count;

            //eine Datei löschen
            if (SelCount1 == 1)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                        LblMsgDateiLöschen.Content.ToString(),
                                                        "",
                                                        WPFMessageBox.MessageBoxButton.YesNo,
                                                        MessageBoxImage.Question,
                                                       MessageBoxResult.No,
                                                       MessageBoxOptions.None);
            }

            //mehr als eine Datei löschen
            if (SelCount1 > 1)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                        SelCount1.ToString() + " " + LblMsgDateienLöschen.Content.ToString(),
                                                        "",
                                                        WPFMessageBox.MessageBoxButton.YesNo,
                                                        MessageBoxImage.Question,
                                                        MessageBoxResult.No,
                                                       MessageBoxOptions.None);
            }

            if (LstMessdaten.Count > 1)
            {
                // Alle Dateien löschen
                if (SelCount1 == 0)
                {
                    // With nothing selected, all rows are selected and the first two selected
                    // items are dropped, so the generated rows are excluded from "delete all".
                    DataGrid.SelectAll();
                    DataGrid.SelectedItems.RemoveAt(0);
                    DataGrid.SelectedItems.RemoveAt(0);

                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                            LblMsgAlleDateienLöschen.Content.ToString(),
                                                            "",
                                                            WPFMessageBox.MessageBoxButton.YesNo,
                                                            MessageBoxImage.Question,
                                                          MessageBoxResult.No,
                                                          MessageBoxOptions.None);
                }
                else
                {
                    for (int i = DataGrid.SelectedItems.Count - 1; i >= 0; i--)
                    {
                        //Lösche Messwerte-Werteliste aus DataGrid-Selection
                        if (!(DataGrid.Items.IndexOf(DataGrid.SelectedItems[i]) > 1))
                        {
                            DataGrid.SelectedItems.RemoveAt(i);
                        }
                    }
                }
            }

            // Alle selektierten Dateien löschen
            if (result == MessageBoxResult.Yes)
            {
                // Only file rows are deleted from disk and removed from the list. If File.Delete
                // throws, the catch leaves the row in place.
                for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                {
                    MessdatenZeile Sel = (MessdatenZeile)DataGrid.SelectedItems[i];
                    if (Sel.IsFile)
                    {
                        string Path = D.MessDataPath + "\\" + Sel.FileName;
                        try
                        {
                            File.Delete(Path);
                            LstMessdaten.RemoveAt(DataGrid.Items.IndexOf(DataGrid.SelectedItems[i]));
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Clears the temporary select-all, so the page returns to an empty selection.
            if (SelCount1 == 0)
                DataGrid.UnselectAll();

            DataGrid.Items.Refresh();
            EnabButtons();
        }
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {

            if (D.ShowHelp(sender, e)) return;

            int SelCount = DataGrid.SelectedItems.Count;
            MessageBoxResult result = MessageBoxResult.Yes;

            if (LstMessdaten.Count > 1)
            {
                // With nothing selected, everything, including the generated rows, is selected,
                // and the user is asked before copying all.
                if (SelCount == 0)
                {
                    DataGrid.SelectAll();

                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                        LblMsgAlleDateienKopieren.Content.ToString(),
                                                        "",
                                                        WPFMessageBox.MessageBoxButton.YesNo,
                                                        MessageBoxImage.Question,
                                                        MessageBoxResult.No,
                                                       MessageBoxOptions.None);
                }
            }

            //Alle selektierten Dateien kopieren
            if (result == MessageBoxResult.Yes)
            {
                for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                {
                    MessdatenZeile Sel = (MessdatenZeile)DataGrid.SelectedItems[i];
                    if (!Sel.IsFile)
                    {
                        // Generated rows are written fresh from D.LstMesswerte under a name from
                        // D.FileNamePrj with DateTime.Now. File rows are copied under their own
                        // name, and the overwrite flag true replaces an existing file.
                        if (Sel.Extension == "txt")
                            D.ExportLstMesswerte(D.LstUsbDrives[D.UsbIdx] + "\\" + D.FileNamePrj("Results", DateTime.Now) + ".txt", D.LstMesswerte, false);
                        if (Sel.Extension == "pdf")
                            App.AppWindow.SaveMesswertListeToPDF(D.LstUsbDrives[D.UsbIdx] + "\\" + D.FileNamePrj("Results", DateTime.Now) + ".pdf", D.LstMesswerte, false, false);
                    }
                    else
                    {
                        File.Copy(D.MessDataPath + "\\" + Sel.FileName, D.LstUsbDrives[D.UsbIdx] + "\\" + Sel.FileName, true);
                    }
                }

                if (DataGrid.SelectedItems.Count > 0)
                {
                    // The count covers every selected row, generated or copied.
                    string Antwort = DataGrid.SelectedItems.Count.ToString() + " ";
                    if (DataGrid.SelectedItems.Count == 1)
                        Antwort += LblMsgDateiKopiert.Content;
                    else
                        Antwort += LblMsgDateienKopiert.Content;

                    MessageBoxResult result1 = WPFMessageBox.MessageBox.Show(Translate.ButtonContents,
                                                                 Antwort,
                                                                 "",
                                                                 WPFMessageBox.MessageBoxButton.OK,
                                                                 MessageBoxImage.Asterisk,
                                                                 MessageBoxResult.OK,
                                                                 MessageBoxOptions.None);
                }
            }
            // Undoes the select-all made when nothing was selected.
            if (SelCount == 0)
                DataGrid.UnselectAll();


            DataGrid.Items.Refresh();
            EnabButtons();
        }

        private void ButtonView_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (DataGrid.SelectedItems.Count == 1)
            {
                MessdatenZeile Sel = (MessdatenZeile)DataGrid.SelectedItems[0];
                if (Sel.IsFile)
                {
                    // A file row is opened from the data folder; a generated row is first written
                    // to the temp folder under its display name, then opened from there.
                    D.ShowFile(D.MessDataPath + "\\" + Sel.FileName);
                }
                else
                {
                    if (Sel.Extension == "txt")
                    {
                        D.ExportLstMesswerte(Path.GetTempPath() + "\\" + Sel.FileName, D.LstMesswerte, false);
                    }
                    if (Sel.Extension == "pdf")
                    {
                        App.AppWindow.SaveMesswertListeToPDF(Path.GetTempPath() + "\\" + Sel.FileName, D.LstMesswerte, false, false);
                    }

                    D.ShowFile(Path.GetTempPath() + "\\" + ((MessdatenZeile)DataGrid.SelectedItems[0]).FileName);

                    // delete older temp files
                    D.DeleteOldestFiles(Path.GetTempPath());
                }
            }
            DataGrid.Items.Refresh();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            { }
        }


        private void DataGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MouseDown = true;
        }

        private void DataGrid_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void LblHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void CanvasHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Clicking the header clears the selection, so the next Delete or Export acts on all
            // rows.
            DataGrid.UnselectAll();
        }
    }
}
