/*
 * Service menu page whose buttons send the main frame to the Z and X correction, calibration,
 * import/export, test and log pages. Where correction or calibration data already exists, the page
 * first asks whether to replace it and passes the answer into the target page's Init. Most
 * navigations call NavigateToMenü and then pump D.DoEvents until MainFrame.Content has the
 * expected page type, so the following cast and Init call reach that page. KalibSelected is shared
 * state: the calibration and Z-correction buttons set it, and ZCorrFactsReaded reads it. A last
 * button replaces the startup shortcuts and forces a restart.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFMessageBox;
using MessageBox = WPFMessageBox.MessageBox;
using MessageBoxButton = WPFMessageBox.MessageBoxButton;

namespace _817_WPF
{
    public partial class PageMenüService : Page
    {
        /// <summary>
        /// Set to true by the calibration button and to false by the Z-correction button;
        /// ZCorrFactsReaded uses it to choose the prompt texts and the first Init argument.
        /// </summary>
        private bool KalibSelected = false;

        #region BASISROUTINEN
        /// <summary>
        /// The tool canvas, the test-function label and button, and the WH calibration button start
        /// hidden, and the code here never makes them visible again.
        /// </summary>
        public PageMenüService()
        {
            InitializeComponent();
            CanvasWerkzeug.Visibility = Visibility.Hidden;
            LblTestFkt.Visibility = Visibility.Hidden;
            ButtonTestFkt.Visibility = Visibility.Hidden;
            ButtonKalibWH.Visibility = Visibility.Hidden;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, 0);
        }

        /// <summary>
        /// If the numeric keypad is open, cancel only closes it and clears its cancel delegate, and
        /// the method returns false; it returns true only when no keypad is shown.
        /// </summary>
        public bool HandleCancel()
        {
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearCancelDelegate();
                return false;
            }
            else return true;
        }

        public bool HandleOk()
        {
            return true;
        }

        public void CloseCancel()
        {
        }

        public void CloseOk()
        {
        }

        /// <summary>
        /// The loop has no time limit: it spins until the frame holds a PageZKorrektur, so the
        /// caller's cast does not yield null.
        /// </summary>
        private void NavigateToZKorr()
        {
            App.AppWindow.NavigateToMenü(D.tMenü.mZKorrektur);
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageZKorrektur) == null);
        }

        /// <summary>
        /// Res starts as Yes, so when LstZKorr[0] is empty no question is asked and Init gets true
        /// for both flags. With factors present the dialog defaults to No, and choosing No passes
        /// false for both flags.
        /// </summary>
        public void ZCorrFactsReaded()
        {
            MessageBoxResult Res = MessageBoxResult.Yes;
            if (DM.LstZKorr[0].Count > 0)
            {
                if (KalibSelected) Res = MessageBox.Show(Translate.ButtonContents, LblMsgNewKalib.Content.ToString(), 
                                       LblMsgDelKalib.Content.ToString(), MessageBoxButton.YesNo, 
                                       MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
                else Res = MessageBox.Show(Translate.ButtonContents, LblMsgNewKorr.Content.ToString(), 
                                LblMsgDelKorr.Content.ToString(), MessageBoxButton.YesNo,
                                MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
            }
            App.AppWindow.NavigateToMenü(D.tMenü.mZKorrektur);
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageZKorrektur) == null);
            (App.AppWindow.MainFrame.Content as PageZKorrektur).Init(KalibSelected, Res == MessageBoxResult.Yes, 0, Res == MessageBoxResult.Yes);
        }

        /// <summary>
        /// If Z-correction factors are already in memory, the page continues at once. Otherwise it
        /// queues a read of the calibration date, measure off, and a fetch of all factors with a
        /// one-byte zero parameter.
        /// </summary>
        private void ButtonZKorrektur_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            KalibSelected = false;
            if (DM.LstZKorr[0].Count > 0)
            {
                ZCorrFactsReaded();
            }
            else
            {
                DM.AddNextAction(DM.tAction.aGetCalibDate);
                DM.AddNextAction(DM.tAction.aMeasureOff);
                DM.AddNextParamAction(DM.tAction.aGetAllZCorrFacts, new byte[1], 1);
            }
        }

        /// <summary>
        /// The file is read only when the in-memory list is empty. If the list is still empty after
        /// that, Res stays Yes and the angle page opens without asking. Answering No keeps the
        /// existing data and opens PageXKorrektur.
        /// </summary>
        private void ButtonXKorrektur_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            MessageBoxResult Res = MessageBoxResult.Yes;
            if (DM.LstXKorrektur[0].Count == 0) F.LoadLstXKorrBinData(0, D.XKorrFactBinFileName);
            if (DM.LstXKorrektur[0].Count > 0)
            {
                Res = MessageBox.Show(Translate.ButtonContents, LblMsgNewKorr.Content.ToString(), LblMsgDelKorr.Content.ToString(), 
                                      MessageBoxButton.YesNo, MessageBoxImage.Question, 
                                      MessageBoxResult.No, MessageBoxOptions.None);
            }
            if (Res == MessageBoxResult.Yes)
            {
                App.AppWindow.NavigateToMenü(D.tMenü.mRechtWink);
            }
            else
            {
                App.AppWindow.NavigateToMenü(D.tMenü.mXKorrektur);
                do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageXKorrektur) == null);
                (App.AppWindow.MainFrame.Content as PageXKorrektur).Init();
            }
        }

        /// <summary>
        /// Unlike the other buttons, this one skips the help check and reloads the calibration file
        /// on every click. The calibration flag is passed to Init as true, with the answer used for
        /// both replacement flags.
        /// </summary>
        private void ButtonKalib_Click(object sender, RoutedEventArgs e)
        {
            KalibSelected = true;
            MessageBoxResult Res = MessageBoxResult.Yes;
            F.LoadLstKalibBinData(D.KalibBinFileName);
            if (DM.LstKalib.Count > 0)
            {
                Res = MessageBox.Show(Translate.ButtonContents, LblMsgNewKalib.Content.ToString(), LblMsgDelKalib.Content.ToString(), 
                                      MessageBoxButton.YesNo, MessageBoxImage.Question, 
                                      MessageBoxResult.No, MessageBoxOptions.None);
            }
            App.AppWindow.NavigateToMenü(D.tMenü.mZKorrektur);
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageZKorrektur) == null);
            (App.AppWindow.MainFrame.Content as PageZKorrektur).Init(true, Res == MessageBoxResult.Yes, 0, Res == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Reachable only when the button is visible, and the constructor hides it.
        /// </summary>
        private void ButtonKalibWH_Click(object sender, RoutedEventArgs e)
        {
            App.AppWindow.NavigateToMenü(D.tMenü.mKalibWh);
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageKalibWh) == null);
            (App.AppWindow.MainFrame.Content as PageKalibWh).Init(true);
        }

        /// <summary>
        /// Opens the Z-correction page in calibration mode with false for both replacement flags,
        /// so no question is asked.
        /// </summary>
        private void ButtonKalibShow_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            NavigateToZKorr();
            (App.AppWindow.MainFrame.Content as PageZKorrektur).Init(true, false, 0, false);
        }

        /// <summary>
        /// Waits for the import/export page to appear but calls no Init on it.
        /// </summary>
        private void ButtonImpExp_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mServiceImExport);
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageServiceImExport) == null);
        }

        private void ButtonTestParam_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüTestParam);
        }
        #endregion BASISROUTINEN

        #region HILFSROUTINEN

        private void ButtonLogfunktionen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mServiceLog);
        }

        private void ButtonTestFkt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüTestFkt);
        }
        #endregion BASIS

        #region HILFSROUTINEN
        /// <summary>
        /// While D.PreventFocusLost is true, marking the preview event handled cancels the focus
        /// change, so the focused control keeps keyboard focus.
        /// </summary>
        private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = D.PreventFocusLost;
        }
        /// <summary>
        /// Only used to trigger help; the result is ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }
        #endregion//HILFSROUTINEN

        #region SHUTDOWN

        /// <summary>
        /// Deletes every .lnk shortcut in the current user's Startup folder. It then runs the batch
        /// shortcut in the executable's directory, passing FName. D.Ew selects the EW variant of
        /// that batch.
        /// </summary>
        private void CopyToAutostart(string FName)
        {
            string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            string ExePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var files = Directory.GetFiles(startupFolder, "*.lnk");
            foreach (var file in files)
            {
                File.Delete(file);
            }
            string BatchName = "\\ActivateSelectCfg.bat.lnk";
            if (D.Ew) BatchName = "\\ActivateSelectCfg.bat EW.lnk";
            D.RunBatchWithPars(ExePath + BatchName, FName);
        }

        /// <summary>
        /// Does nothing when D.NoShutDown is set. Otherwise it starts a hidden cmd running Windows
        /// shutdown with the given switches; "-f -r -t 2" forces applications closed and restarts
        /// after two seconds.
        /// </summary>
        public void StartShutDown(string param)
        {
            if (D.NoShutDown) return;
            System.Diagnostics.ProcessStartInfo proc = new System.Diagnostics.ProcessStartInfo();
            proc.FileName = "cmd";
            proc.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
            proc.Arguments = "/C shutdown " + param;
            System.Diagnostics.Process.Start(proc);
        }

        /// <summary>
        /// The confirmation defaults to No. SelectCfg.lnk is looked up relative to the current
        /// directory; if it is missing, SelectCnf.lnk is passed instead. Windows are closed before
        /// the forced restart starts.
        /// </summary>
        private void ButtonDesktopCnf_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult Res = MessageBox.Show(Translate.ButtonContents, LblDesktopCnf.Content.ToString(), MessageBoxButton.YesNo,
                                    MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
            if (Res == MessageBoxResult.Yes)
            {
                if (System.IO.File.Exists("SelectCfg.lnk")) CopyToAutostart("SelectCfg.lnk");
                else CopyToAutostart("SelectCnf.lnk");
                App.AppWindow.CloseAll(false);
                StartShutDown("-f -r -t 2");
            }
        }

        #endregion //SHUTDOWN
    }
}
