using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFMessageBox;
using MessageBox = WPFMessageBox.MessageBox;
using MessageBoxButton = WPFMessageBox.MessageBoxButton;

namespace _817_WPF
{
    // firmware update of the column (DM bootloader) and of the desktop board (FT260) from files on a USB stick.
    // Start: read the factory Z and X tables (33783, 33785) and keep them, column firmware (33789 progress, 33792 ready),
    // board (36784 progress, 36787 ready), write the kept tables back (33786), D.WasFirmwareUpdate, SaveIni.
    public partial class PageUpdate : Page
    {
        // firmware files in the root of the stick; the highest name wins (names carry the version)
        const string cFwSäule = "817_Saeule*.bin";
        const string cFwDesktop = "817_Bedienteil*.bin";

        /// <summary>
        /// Order of a run: sZLesen, sXLesen, sSäule, sDesktop, sKorrSchreiben, then Ende sets sNone
        /// again. Every answer handler checks its own step first, so an answer that arrives in
        /// another step, or after a cancel, does nothing.
        /// </summary>
        enum tStep { sNone, sZLesen, sXLesen, sSäule, sDesktop, sKorrSchreiben }
        tStep Step = tStep.sNone;

        string FileSäule = "";
        string FileDesktop = "";
        bool DesktopFehlt = false;   // board file found but not sent (no board, or the transfer failed)
        /// <summary>
        /// Shallow copies of slot 0 of the factory tables, taken before any firmware is sent;
        /// KorrSchreiben puts them back.
        /// </summary>
        List<ZKorrZeile> LstZMem;
        List<XKorrZeile> LstXMem;

        public PageUpdate()
        {
            InitializeComponent();
            // Paired with D.EndUsbDriveControl in both CloseOk and CloseCancel.
            D.StartUsbDriveControl();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
            UsbCountChanged();
            ShowFirmwareVersions();
            DM.AddNextAction(DM.tAction.aGetVersion);
        }

        public bool HandleOk()
        {
            // OK can leave the page only while no update runs.
            return Step == tStep.sNone;
        }

        // Abbruch while the update runs stops it (remaining bootloader blocks are dropped) and stays on the page
        public bool HandleCancel()
        {
            if (Step == tStep.sNone) return true;
            MessageBoxResult Res = MessageBox.Show(Translate.ButtonContents, LblMsgLäuft.Content.ToString(), "",
                                                   MessageBoxButton.YesNo, MessageBoxImage.Question,
                                                   MessageBoxResult.No, MessageBoxOptions.None);
            if (Res == MessageBoxResult.Yes)
            {
                DM.ClearAllActions();
                if (Step == tStep.sDesktop) FT260.Close();   // drops the board's blocks; the main window's second tick opens it again
                Ende(LblTxtAbgebrochen);
            }
            return false;
        }

        public void CloseOk()
        {
            D.EndUsbDriveControl();
        }

        public void CloseCancel()
        {
            D.EndUsbDriveControl();
        }

        // msg 32978: look for the firmware files on the sticks
        public void UsbCountChanged()
        {
            FileSäule = "";
            FileDesktop = "";
            foreach (string drv in D.LstUsbDrives)
            {
                // Each file is taken from the first stick that has one, so the two files may come
                // from different sticks.
                if (FileSäule == "") FileSäule = FindFile(drv, cFwSäule);
                if (FileDesktop == "") FileDesktop = FindFile(drv, cFwDesktop);
            }
            LblFileSäule.Content = Path.GetFileName(FileSäule);
            LblFileDesktop.Content = Path.GetFileName(FileDesktop);
            // While a run is going, only the file names are refreshed; the start button and the
            // status stay as the run set them.
            if (Step != tStep.sNone) return;
            ButtonStart.IsEnabled = FileSäule != "" || FileDesktop != "";
            LblStatus.Content = ButtonStart.IsEnabled ? LblTxtBereit.Content : LblTxtKeinStick.Content;
        }

        static string FindFile(string drv, string pattern)
        {
            try
            {
                // A drive that was pulled or is not ready throws here; the catch treats that as no
                // file.
                string[] files = Directory.GetFiles(drv, pattern);
                if (files.Length == 0) return "";
                // Names are compared as text, character by character, so "817_Saeule_9.bin" sorts
                // after "817_Saeule_10.bin".
                System.Array.Sort(files);
                return files[files.Length - 1];
            }
            catch { return ""; }
        }

        // msgs 33796 (column) and 36777 (board)
        public void ShowFirmwareVersions()
        {
            LblVersionSäule.Content = DM.FirmwareVersion;
            LblVersionDesktop.Content = FT260.Version;
        }

        private void ButtonStart_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            ButtonStart.IsEnabled = false;
            ProgressBar.Value = 0;
            // Set before the first read and cleared only in Ende.
            DM.FirmwareUpdateRunning = true;
            LblStatus.Content = LblTxtKorrLesen.Content;
            Step = tStep.sZLesen;
            DM.AddNextParamAction(DM.tAction.aGetAllZCorrFacts, new byte[1], 1);
        }

        // msg 33783: factory Z table read -> keep it, read the X table
        public void ZCorrFactsReaded()
        {
            if (Step != tStep.sZLesen) return;
            LstZMem = new List<ZKorrZeile>(DM.LstZKorr[0]);
            Step = tStep.sXLesen;
            DM.ReadXKorr();
        }

        // msg 33785: factory X table read -> keep it, send the column firmware
        public void XCorrFactsReaded()
        {
            if (Step != tStep.sXLesen) return;
            LstXMem = new List<XKorrZeile>(DM.LstXKorrektur[0]);
            // Without a column file the tables are still read and kept, and the board step follows
            // directly.
            if (FileSäule == "")
            {
                StartDesktop();
                return;
            }
            Step = tStep.sSäule;
            LblStatus.Content = LblTxtSäule.Content;
            ProgressBar.Value = 0;
            DM.FirmwareUpdate(File.ReadAllBytes(FileSäule));
        }

        // msgs 33789 (column), 36784 (board)
        public void SetProgressBar(int percent)
        {
            ProgressBar.Value = percent;
        }

        // msg 33792: last block of the column firmware answered (w = answer of the last block, 0 = error)
        public void PillarReady(int w, int l)
        {
            if (Step != tStep.sSäule) return;
            if (w == 0)
            {
                Ende(LblTxtFehler);
                return;
            }
            // Raised again before the board step; on this page only Ende clears it.
            DM.FirmwareUpdateRunning = true;
            DM.AddNextAction(DM.tAction.aGetVersion);
            StartDesktop();
        }

        // the board only where a file is on the stick and the FT260 bridge is open
        private void StartDesktop()
        {
            // Example: a board file on the stick with FT260.State -1 gives DesktopFehlt true, so
            // the run ends with the error text even though the column may have been flashed.
            DesktopFehlt = FileDesktop != "" && FT260.State < 0;
            if (FileDesktop == "" || FT260.State < 0)
            {
                // The kept tables are written back even when no board firmware is sent.
                KorrSchreiben();
                return;
            }
            Step = tStep.sDesktop;
            LblStatus.Content = LblTxtDesktop.Content;
            ProgressBar.Value = 0;
            FT260.FirmwareUpdate(File.ReadAllBytes(FileDesktop));
        }

        // msg 36787: board bootloader done (w 1 = ok)
        public void DeskTopReady(int w, int l)
        {
            if (Step != tStep.sDesktop) return;
            // A failed board transfer still goes on to write the tables back; only the final text
            // shows the error.
            DesktopFehlt = w == 0;
            KorrSchreiben();
        }

        // write the kept tables back; the X table's answer is msg 33786
        private void KorrSchreiben()
        {
            Step = tStep.sKorrSchreiben;
            LblStatus.Content = LblTxtKorrSchreiben.Content;
            // Slot 0 again holds the tables read before flashing, both for the sends and for the
            // rest of the program.
            DM.LstZKorr[0] = LstZMem;
            DM.LstXKorrektur[0] = LstXMem;
            DM.SendZKorrData(false);
            // Only the X send has an answer handler here (msg 33786), and that answer ends the
            // run.
            DM.SendXKorrData(false);
        }

        // msg 33786
        public void XCorrFactsSended()
        {
            if (Step != tStep.sKorrSchreiben) return;
            // Reached only when the column step ended without an error and the run was not
            // cancelled.
            D.WasFirmwareUpdate = true;
            D.SaveIni();
            Ende(DesktopFehlt ? LblTxtFehler : LblTxtFertig);
        }

        private void Ende(Label Txt)
        {
            Step = tStep.sNone;
            DM.FirmwareUpdateRunning = false;
            LblStatus.Content = Txt.Content;
            // Once Step is sNone, UsbCountChanged overwrites LblStatus with the ready or no-stick
            // text, so the result text is set again afterwards.
            UsbCountChanged();
            LblStatus.Content = Txt.Content;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }
}
