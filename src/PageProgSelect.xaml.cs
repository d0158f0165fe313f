/*
 * Lists either the saved programs or the result files in one DataGrid, sharing a single row list
 * and a flag that says which of the two is shown, and lets the user create, edit, start, delete,
 * view, import and export them. ShowProgs and ShowResults rebuild the rows from disk,
 * DataGridRefresh binds them and sets the column layout, and EnabButtons then gates the buttons on
 * the view and the selection count. Naming a new program opens an input canvas with an on-screen
 * keyboard; EnterDelegate or CancelDelegate closes it, and HandleOk and HandleCancel route the
 * main window's buttons there first. USB drive control starts in the constructor and ends in
 * CloseOk or CloseCancel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Threading;

using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Linq.Expressions;

using WPFMessageBox;

namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für PageProgSelect.xaml
    /// </summary>
    public partial class PageProgSelect : Page
    {
        /// <summary>
        /// Rows for whichever view is active; ShowProgs and ShowResults clear and refill it, and
        /// EnterDelegate adds to it or updates it in place.
        /// </summary>
        List<ProgZeile> LstProgs = new List<ProgZeile>();
        /// <summary>
        /// True while result files are listed and false while programs are; column widths, enabled
        /// buttons and the folder used by delete and export all depend on it.
        /// </summary>
        bool ResultsVisible = false;

        public bool IsSelected { get; set; }

        /// <summary>
        /// Set while the file-name input canvas is open, so HandleOk and HandleCancel act on the
        /// input instead of leaving the page.
        /// </summary>
        bool Editing = false;

        /// <summary>
        /// Set by ProgFromMwList so that EnterDelegate saves the program already built by
        /// Prog.CreateFromMwList instead of calling Prog.Create, and cleared whenever the input
        /// ends other than through a No answer.
        /// </summary>
        bool IsProgFromMwList = false;

        public PageProgSelect()
        {
            InitializeComponent();

            // All three overlay canvases start hidden; StartInputFileName and
            // ButtonParameter_Click show them on demand.
            CanvasTexte.Visibility = Visibility.Hidden;
            CanvasEingabe.Visibility = Visibility.Hidden;
            CanvasParameter.Visibility = Visibility.Hidden;

            Thickness newmargin = CanvasEingabe.Margin;
            newmargin.Left = 0;
            CanvasEingabe.Margin = newmargin;

            // The two parameter buttons show the labels stored at the current settings' indexes,
            // the same lookup their click handlers use after cycling.
            ButtonVerweilzeit.Content = D.aProgVerweilzeit[(int)D.ProgVerweilzeit].Label;
            ButtonFahrGeschw.Content = D.aProgVerfahrGeschw[(int)D.ProgVerfahrGeschw].Label;

            // Drive control started here is ended by CloseOk or CloseCancel, so every way of
            // leaving the page should reach one of them.
            D.StartUsbDriveControl();
            GetAndShowUsbDrives();

            ShowProgs();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, 0);
        }

        /// <summary>
        /// Switches to the program view: marks the program header active, reloads every file in
        /// D.ProgDataPath that ends in D.ProgExt, and stamps each row with the file's last write
        /// time.
        /// </summary>
        public void ShowProgs()
        {
            D.ShowButtonAktive(ButtonHeaderProgs, true, false);
            D.ShowButtonAktive(ButtonHeaderResults, false, false);
            ResultsVisible = false;
            LstProgs.Clear();
            string DateiName;

            string[] Fi = Directory.GetFiles(D.ProgDataPath, "*" + D.ProgExt);
            foreach (string fname in Fi)
            {
                DateiName = System.IO.Path.GetFileName(fname);
                ProgZeile PZ = new ProgZeile();
                PZ.FileName = DateiName;
                PZ.DT = System.IO.Directory.GetLastWriteTime(fname);
                // Program names carry no time stamp, so the flag is always false in this view.
                PZ.FNameHasDT = false;
                LstProgs.Add(PZ);
            }
            // Sorted by ProgZeile's own ordering before binding, so the grid order and the indexes
            // used by ProgSelect match the sorted list.
            LstProgs.Sort();
            DataGridRefresh();
            EnabButtons();

        }

        /// <summary>
        /// Switches to the result view and lists every file in D.ProgResultPath, trying to read a
        /// time stamp from the text that follows the last underscore in its name.
        /// </summary>
        public void ShowResults()
        {
            string DateiName,SDT;
            DateTime DT;
            ProgZeile PZ;
            int l;
            bool flag = false;
            ResultsVisible = true;
            bool isFittingDT = false;
            D.ShowButtonAktive(ButtonHeaderProgs, false, false);
            D.ShowButtonAktive(ButtonHeaderResults, true, false);
            LstProgs.Clear();

            string[] Fi = Directory.GetFiles(D.ProgResultPath, "*.*");
            foreach (string fname in Fi)
            {
                DateiName = System.IO.Path.GetFileName(fname);

                SDT = DateiName;
                // Starts undefined so a name with no usable stamp keeps D.DtUndef and FNameHasDT
                // stays false.
                DT = D.DtUndef;
                l = -1;

                flag = false;
                isFittingDT = false;
                // Each pass removes everything up to and including the first remaining underscore;
                // the pass that finds none parses what is left, and only if at least one
                // underscore was seen, so a name with no underscore is never parsed.
                do
                {
                    l = SDT.IndexOf("_");
                    if (l >= 0)
                    {
                        flag = true;
                        SDT = SDT.Remove(0, l + 1);
                    }

                    if (l < 0 && flag)
                    {
                        try
                        {
                            // The first 11 characters must match yyMMdd-HHmm; a shorter tail such
                            // as "xyz" from "A_B_xyz" makes Substring throw, which the catch turns
                            // into an undefined stamp.
                            SDT = SDT.Substring(0, 11);
                            isFittingDT = true;
                            if (!DateTime.TryParseExact(SDT, "yyMMdd-HHmm", null, DateTimeStyles.None, out DT)) { DT = D.DtUndef; isFittingDT = false; }
                        }
                        catch { DT = D.DtUndef; isFittingDT = false; }
                    }
                } while (l >= 0);

              
                PZ = new ProgZeile();
                PZ.FileName = DateiName;
                PZ.DT = DT;
                PZ.FNameHasDT = isFittingDT;
                
                LstProgs.Add(PZ);
            }
            LstProgs.Sort();
            DataGridRefresh();
            EnabButtons();

        }

        /// <summary>
        /// Rebinds the grid to the row list and resets the four column widths for the current view.
        /// </summary>
        public void DataGridRefresh()
        {
            DataGrid.ItemsSource = LstProgs;
            DataGrid.Items.Refresh();

            if (ResultsVisible)
            {
                // In the result view the four widths add up to 175 + 37 + 45 + 85 = 342, the same
                // total the program view gives to its single file-name column.
                DataGrid.Columns[0].Width = 175;
                DataGrid.Columns[1].Width = 37;
                DataGrid.Columns[2].Width = 45;
                DataGrid.Columns[3].Width = 85;
            }
            else
            {
                // Programs show only the name column; the other three are collapsed to zero width.
                DataGrid.Columns[0].Width = 342;
                DataGrid.Columns[1].Width = 0;
                DataGrid.Columns[2].Width = 0;
                DataGrid.Columns[3].Width = 0;
            }
        }

        /// <summary>
        /// Called for the main window's Cancel: an open input is cancelled first, then an open
        /// parameter panel is closed, and true, meaning the caller may go on, is returned only when
        /// neither was open.
        /// </summary>
        public bool HandleCancel()
        {
            if (Editing)
            {
                HandleEditingCancel();
                return false;
            }
            else
            {
                if (D.IsButtonActive(ButtonParameter))
                {
                    // Calling the click handler again toggles the panel back off and restores the
                    // grid's size.
                    ButtonParameter_Click(ButtonParameter, null);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Same order as HandleCancel, except that an open input is confirmed through EnterDelegate
        /// instead of discarded.
        /// </summary>
        public bool HandleOk()
        {
            if (Editing)
            {
                HandleEditingOk();
                return false;
            }
            else
            {
                if (D.IsButtonActive(ButtonParameter))
                {
                    ButtonParameter_Click(ButtonParameter, null);
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Closes the input without saving and drops the flag set by ProgFromMwList, so a later new
        /// program is created fresh.
        /// </summary>
        void HandleEditingCancel()
        {
            IsProgFromMwList = false;
            D.HideTastatur();
            App.AppWindow.ButtonOk.IsEnabled = false;
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.PreventFocusLost = false;
            Editing = false;
        }

        void HandleEditingOk()
        {
            EnterDelegate();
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

        /// <summary>
        /// Resets the selected drive to index 0 and shows its name, or "USB ?" when the list is
        /// empty, then re-evaluates the import and export buttons.
        /// </summary>
        private void GetAndShowUsbDrives()
        {
            D.UsbIdx = 0;

            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            else
                ButtonPort.Content = "USB ?";

            EnabButtons();


        }

        /// <summary>
        /// Refreshes the drive display while keeping the previously chosen index, and returns
        /// false, showing "USB ?", when that index no longer fits the drive list.
        /// </summary>
        bool CtrlUsb()
        {
            int usbidx = D.UsbIdx;
            // GetAndShowUsbDrives sets the index to 0, which is why the saved value is put back
            // right afterwards.
            GetAndShowUsbDrives();
            D.UsbIdx = usbidx;

            if (D.LstUsbDriveNames.Count > 0 && D.UsbIdx < D.LstUsbDriveNames.Count)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
                return true;
            }
            else
            {
                ButtonPort.Content = "USB ?";
                return false;
            }
        }

        public void UnselectAll()
        {
            DataGrid.UnselectAll();
        }

        /// <summary>
        /// Refuses when the program folder already holds 100 or more files; otherwise builds the
        /// program through Prog.CreateFromMwList and asks for a name with an empty input, returning
        /// whether the name input was opened.
        /// </summary>
        public bool ProgFromMwList()
        {
            MessageBoxResult result=MessageBoxResult.Yes; 

            int n = D.FileCount(D.ProgDataPath);
            if (n >= 100)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgProgVoll.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;
            }
            else
            {
                Prog.CreateFromMwList();
                IsProgFromMwList = true;
                StartInputFileName(true);
                return true;
            }
        }

        /// <summary>
        /// Selects the first row whose ProgName equals Prog.ProgName; when no row matches, the grid
        /// selection is left unchanged.
        /// </summary>
        public void ProgSelect()
        {
            for (int i = 0; i < LstProgs.Count; i++)
            {
                if(Prog.ProgName==LstProgs[i].ProgName)
                {
                    DataGrid.SelectedIndex = i;
                    EnabButtons();
                    break;
                }
            }
        }


        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens the name input, cleared or with its previous text, shows the keyboard and routes
        /// its Enter and Cancel to EnterDelegate and CancelDelegate.
        /// </summary>
        void StartInputFileName(bool Clear)
        {
            if (Clear) TextBoxEingabe.Text = "";
            CanvasEingabe.IsEnabled = true;
            CanvasEingabe.Visibility = Visibility.Visible;
            Editing=true;

            D.ShowTastatur(435, TextBoxEingabe, false);

            App.AppWindow.ButtonOk.IsEnabled = true;
            D.T.SetEnterDelegate(EnterDelegate);
            D.T.SetCancelDelegate(CancelDelegate);
        }

        /// <summary>
        /// A new program needs a free slot: with 100 or more files in the program folder only a
        /// message is shown.
        /// </summary>
        private void ButtonNew_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            MessageBoxResult result = MessageBoxResult.Yes;

            int n = D.FileCount(D.ProgDataPath);
            if (n>=100)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgProgVoll.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            else
                StartInputFileName(true);
        }

        /// <summary>
        /// Hides the input and keyboard for a cancel from the keyboard; unlike HandleEditingCancel
        /// it leaves Editing and D.PreventFocusLost as they are.
        /// </summary>
        public bool CancelDelegate()
        {
            IsProgFromMwList = false;
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.HideTastatur();
            App.AppWindow.ButtonOk.IsEnabled = false;
            return true;
        }

        /// <summary>
        /// Confirms the typed name: closes the input, asks before overwriting an existing file,
        /// then saves and updates the list. Yes saves, No reopens the input with the typed text
        /// kept, and Cancel saves nothing.
        /// </summary>
        public bool EnterDelegate()
        {
            string FName = TextBoxEingabe.Text;
            string FFName = FName + D.ProgExt;

            D.HideTastatur();
            App.AppWindow.ButtonOk.IsEnabled = false;
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.PreventFocusLost = false;
            Editing = false;

            // Stays Yes when no file of that name exists, so a new name is saved without a
            // question.
            MessageBoxResult result=MessageBoxResult.Yes;
            bool Exists = false;
            int l=0;
            for (int i = 0; i < LstProgs.Count; i++)
            {
                if (FFName == LstProgs[i].FileName)
                {
                    Exists = true;
                    l = i;
                    break;
                }
            }

            if (Exists)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgFileExists.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No);
            }


            if (result == MessageBoxResult.Yes)
            {
                if (!IsProgFromMwList) Prog.Create(FName);   // aus der Messwertliste: nicht neu Erzeugen
                Prog.Save(FName);
                // An overwritten file keeps its row and only gets a fresh time; a new file gets a
                // new row, and the list is sorted again in both cases.
                if (Exists) { LstProgs[l].DT = DateTime.Now; }
                else
                {
                    ProgZeile PZ = new ProgZeile();
                    PZ.FileName = FFName;
                    PZ.DT = DateTime.Now;
                    LstProgs.Add(PZ);
                }
                LstProgs.Sort();
                DataGridRefresh();

            }

            // On No the flag set by ProgFromMwList is kept so the next confirmed name still saves
            // the program built from the list.
            if (result == MessageBoxResult.No)
            {
                StartInputFileName(false);
            }
            else IsProgFromMwList = false;

            return true;
        }

        

        /// <summary>
        /// Opens the editor for the single selected program; EnabButtons enables this button only
        /// when exactly one program row is selected.
        /// </summary>
        private void ButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            App.AppWindow.NavigateToMenü(D.tMenü.mProgEdit, true);
            
            // Pumps events until the frame holds the editor page, because the navigation completes
            // later and PPE would otherwise be null.
            do { D.DoEvents();  }
                while ((App.AppWindow.MainFrame.Content as PageProgEdit) == null);

            PageProgEdit PPE = (App.AppWindow.MainFrame.Content as PageProgEdit);
            PPE.ProgLoad(((ProgZeile)DataGrid.SelectedItems[0]).ProgName);
        }

        /// <summary>
        /// Starts the selected program, first warning when 500 or more result files exist;
        /// answering No cancels the start.
        /// </summary>
        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            
            if (D.ShowHelp(sender, e)) return;
           
            // Stays Yes below the limit, so the start goes ahead without a question.
            MessageBoxResult result = MessageBoxResult.Yes;

            if (D.FileCount(D.ProgResultPath) >= 500)
            {
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgErgListeVoll.Content.ToString() + " " + LblMsgKeinSpeichernStarten.Content.ToString(),
                    "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            }
            if (result == MessageBoxResult.No)
                return;
                    

            App.AppWindow.NavigateToMenü(D.tMenü.mProgRun, true);

            // Waits like ButtonEdit_Click until the run page is the frame's content before loading
            // the program into it.
            do { D.DoEvents(); }
            while ((App.AppWindow.MainFrame.Content as PageProgRun) == null);

            PageProgRun PPR = (App.AppWindow.MainFrame.Content as PageProgRun);
            PPR.ProgLoad(((ProgZeile)DataGrid.SelectedItems[0]).ProgName);
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void CanvasUpperMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
        {
              D.ShowHelp(sender, e);
        }

        /// <summary>
        /// Buttons for selecting and running one program need exactly one selected program row;
        /// viewing needs exactly one result row; import and new work only in the program view;
        /// import and export also need at least one drive.
        /// </summary>
        public void EnabButtons()
        {
            ButtonStart.IsEnabled = !ResultsVisible && (DataGrid.SelectedItems.Count == 1);
            ButtonEdit.IsEnabled = !ResultsVisible && (DataGrid.SelectedItems.Count == 1);
            ButtonNew.IsEnabled = !ResultsVisible;
            ButtonDel.IsEnabled = (DataGrid.Items.Count > 0);
            ButtonView.IsEnabled = ResultsVisible && (DataGrid.SelectedItems.Count == 1);
            ButtonImport.IsEnabled = (D.LstUsbDriveNames.Count > 0) && !ResultsVisible;
            ButtonExport.IsEnabled = (D.LstUsbDriveNames.Count > 0) && LstProgs.Count > 0;
            ButtonParameter.IsEnabled = !ResultsVisible;
        }

        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // The left Control key-down sent here is paired with the key-up in DataGrid_MouseUp,
            // so rows are selected as if Control were held for the length of the press.
            D.keybd_event(D.VK_LCONTROL, 0, 0x0001, 0);
        }

        private void DataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            D.keybd_event(D.VK_LCONTROL, 0, D.KEYEVENTF_KEYUP, 0);
            EnabButtons();
        }

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (DataGrid.SelectedIndex >= 0)
            {
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marks the boundary feedback as handled so panning past the grid's end does not move
            // the window.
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

        /// <summary>
        /// Steps to the next drive and wraps to 0 after the last; with no drives the index ends at
        /// 0 and the caption is left as it is.
        /// </summary>
        private void ButtonPort_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            D.UsbIdx++;
            if (D.UsbIdx >= D.LstUsbDriveNames.Count) D.UsbIdx = 0;

            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];

            EnabButtons();

        }

        private void ButtonHeaderProgs_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (ResultsVisible)
            {
                ShowProgs();               
            }
        }

        private void ButtonHeaderResults_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (!ResultsVisible)
            {
                // The parameter panel belongs to the program view, so it is closed before
                // switching to results.
                if (D.IsButtonActive(ButtonParameter)) { ButtonParameter_Click(ButtonParameter,null); }

                ShowResults();
                
            }
        }

        private void TextBoxEingabe_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TextBoxEingabe_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the selected rows, or all rows when none is selected and the list has more than
        /// one row, after a Yes/No question that matches the count and the view; the view is
        /// reloaded from disk afterwards in every case.
        /// </summary>
        private void ButtonDel_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            int selected = DataGrid.SelectedItems.Count;
            MessageBoxResult result = MessageBoxResult.Yes;
           
            if (selected > 1)
            {
                if(ResultsVisible)
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, selected.ToString() + " " + LblMsgErgebnisseLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, selected.ToString() + " " + LblMsgProgrammeLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            }
            else
            if (selected == 1)
            {
                // Scrolls the single selected row into view so the user sees what the question
                // refers to.
                if (!D.DataGridRowVisble(DataGrid, DataGrid.SelectedIndex))
                    DataGrid.ScrollIntoView(DataGrid.SelectedItems[0]);
                if (ResultsVisible)
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgErgebnisLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgProgrammLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            }

            if (LstProgs.Count > 1)
            if (selected == 0)
            {
                // Selects every row only while the question is shown, then unselects them so a No
                // leaves no selection behind.
                DataGrid.SelectAll();
                if (ResultsVisible)
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleErgebnisseLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleProgrammeLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                DataGrid.UnselectAll();
            }


            if (result == MessageBoxResult.Yes)
            {
                if (selected == 0)
                {
                    // For a confirmed delete-all, every row is selected again so the loop below
                    // walks all of them.
                    DataGrid.SelectAll();
                }

                for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                {
                    if (ResultsVisible)
                    {
                        // Result files are deleted directly from the result folder, while programs
                        // go through Prog.Delete by name.
                        if (File.Exists(D.ProgResultPath + "\\" + ((ProgZeile)DataGrid.SelectedItems[i]).FileName))
                            File.Delete(D.ProgResultPath + "\\" + ((ProgZeile)DataGrid.SelectedItems[i]).FileName); // Pfad

                    }
                    else
                    {
                    Prog.Delete(((ProgZeile)DataGrid.SelectedItems[i]).ProgName);
                    }
                }
            }

            if (ResultsVisible)
            {
                ShowResults();
            }
            else
            {
                ShowProgs();
                
            }
            
        }

        private void ButtonView_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            D.ShowFile(D.ProgResultPath + "\\" + ((ProgZeile)DataGrid.SelectedItems[0]).FileName); // Pfad
        }

        /// <summary>
        /// Imports from the chosen drive only if the programs already stored plus the .PRG files
        /// there stay within 100; for example 95 stored and 8 on the drive exceed it by 3, and that
        /// excess is shown in the message.
        /// </summary>
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            if (!ResultsVisible)
            {
                int n = D.FileCount(D.ProgDataPath);
                int m = D.FileCount("*.PRG", D.LstUsbDrives[D.UsbIdx]);

                if (n + m > 100)
                {
                    MessageBoxResult result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgProgVoll.Content.ToString(), LblMsgZuViele.Content.ToString() + (n + m - 100).ToString(), WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                }
                else
                    ImportProgs();
            }
        }

        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            
            ExportProgsOrResults();
        }

        /// <summary>
        /// Copies all .PRG files from the chosen drive into the program folder, reloads the program
        /// list and reports the count returned by D.CopyFiles, with singular or plural wording.
        /// </summary>
        public void ImportProgs()
        {
     
            int Anz = D.CopyFiles("*.PRG", D.LstUsbDrives[D.UsbIdx], D.ProgDataPath);
            ShowProgs();
      
            string MsgTxt = Anz.ToString() + " ";

            if (Anz == 1) MsgTxt += LblMsgDateiKopiert.Content;
            else MsgTxt += LblMsgDateienKopiert.Content;
         
            MessageBoxResult result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, MsgTxt, "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

        }

        /// <summary>
        /// Copies the selected rows of the current view to the chosen drive, overwriting same-named
        /// files, or the whole folder by wildcard when nothing is selected; returns the number of
        /// files copied.
        /// </summary>
        public int ExportProgsOrResults()
        {
            int selected = DataGrid.SelectedItems.Count;
            MessageBoxResult result = MessageBoxResult.Yes;
            int Anz = 0;

            
            // The question for copying everything is shown only when the list has more than one
            // row; otherwise result stays Yes and the whole-folder copy runs without asking.
            if (LstProgs.Count>1)
            if (selected == 0)
            {
                DataGrid.SelectAll();
                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleDateienKopieren.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                DataGrid.UnselectAll();
            }

            if (result == MessageBoxResult.Yes)
            {
                if (selected == 0)
                {

                    if (ResultsVisible)
                        Anz = D.CopyFiles("*.*", D.ProgResultPath, D.LstUsbDrives[D.UsbIdx]);
                    else
                        Anz = D.CopyFiles("*.PRG",D.ProgDataPath, D.LstUsbDrives[D.UsbIdx]);

                }
                else
                {
                    for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                    {

                        // For a selection the reported count is the number of selected rows.
                        Anz = DataGrid.SelectedItems.Count;
                        if (ResultsVisible)
                        {
                            File.Copy(D.ProgResultPath + "\\" + ((ProgZeile)DataGrid.SelectedItems[i]).FileName, D.LstUsbDrives[D.UsbIdx] + "\\" +
                                  System.IO.Path.GetFileName(((ProgZeile)DataGrid.SelectedItems[i]).FileName), true);
                        }
                        else
                        {
                            File.Copy(D.ProgDataPath + "\\" + ((ProgZeile)DataGrid.SelectedItems[i]).FileName, D.LstUsbDrives[D.UsbIdx] + "\\" +
                                System.IO.Path.GetFileName(((ProgZeile)DataGrid.SelectedItems[i]).FileName), true);
                        }
                    }
                   
                }
            }
            

           
            // The copy message appears only when something was copied; a No answer or an empty
            // folder ends silently and returns 0.
            if (Anz>0)
            {
                string MsgTxt = Anz.ToString() + " ";

                if (Anz == 1) MsgTxt += LblMsgDateiKopiert.Content;
                else MsgTxt += LblMsgDateienKopiert.Content;

                result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, MsgTxt, "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
            return Anz;
        }

        

        

        /// <summary>
        /// Toggles the parameter panel and resizes the grid around it: open puts the grid at top
        /// 222 with height 280, closed puts it back at top 272 with height 380.
        /// </summary>
        private void ButtonParameter_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            D.ShowButtonAktive(sender as Button, !D.IsButtonActive(sender as Button),false); 

            Thickness
                newMargin = DataGrid.Margin;

            if (D.IsButtonActive(sender as Button))
            {
                CanvasParameter.Visibility = Visibility.Visible;
                 newMargin.Top = 222;
                 DataGrid.Height = 280;
            }
            else
            {
                CanvasParameter.Visibility = Visibility.Hidden;
                newMargin.Top = 272;
                DataGrid.Height = 380;

            }
            
            DataGrid.Margin = newMargin;
        }

        private void ButtonVerweilzeit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Cycles through the eight setting indexes 0 to 7, going back to m0s when the next
            // index would be 8, and then shows the label stored for the new value.
            D.ProgVerweilzeit = (D.tProgVerweilzeit)((int)D.ProgVerweilzeit + 1);
            if ((int)D.ProgVerweilzeit >= 8) D.ProgVerweilzeit = D.tProgVerweilzeit.m0s;
            ButtonVerweilzeit.Content = D.aProgVerweilzeit[(int)D.ProgVerweilzeit].Label;
         }

        private void ButtonFahrGeschw_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Cycles through the seven indexes 0 to 6, going back to a0 at 7, and then updates the
            // button label the same way as ButtonVerweilzeit_Click.
            D.ProgVerfahrGeschw = (D.tProgVerfahrGeschw)((int)D.ProgVerfahrGeschw + 1);
            if ((int)D.ProgVerfahrGeschw >= 7) D.ProgVerfahrGeschw = D.tProgVerfahrGeschw.a0; 
            ButtonFahrGeschw.Content = D.aProgVerfahrGeschw[(int)D.ProgVerfahrGeschw].Label;
        }
    }
}
