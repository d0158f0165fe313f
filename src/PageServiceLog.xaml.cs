/*
 * Service log page: two buttons switch battery and temperature logging on or off, and two others
 * open service submenus. Switching a log on resets its counter to zero. HandleCancel returns false
 * while D.NumTastActive is set, so that cancel only hides the keypad and leaves the page open.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageServiceLog.xaml
    /// </summary>
    public partial class PageServiceLog : Page
    {

        #region Initialisierung

        public PageServiceLog()
        {
            InitializeComponent();

            CanvasWerkzeug.Visibility = Visibility.Hidden;

            // Each button is passed the current value of its log flag; the flag itself is not
            // passed by reference here.
            D.SetOkButton(ButtonBattLog, D.DoLogBatt);
            D.SetOkButton(ButtonTempLog, D.DoLogTemp);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
        }


        #endregion

        #region Close Routinen

        /// <summary>
        /// When D.NumTastActive is set, this hides it, runs and clears D.NT's cancel delegate, and
        /// returns false so the page stays open. Otherwise it returns true.
        /// </summary>
        public bool HandleCancel()
        {
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearCancelDelegate();
                return false;
            }

            return true;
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

        private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Marking the preview event handled cancels the focus change, so focus cannot leave
            // the page while D.PreventFocusLost is true.
            e.Handled = D.PreventFocusLost;
        }

        #endregion

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The result of ShowHelp is ignored; the empty statement after the if does nothing.
            if (D.ShowHelp(sender, e)) { };
        }

        private void ButtonDauerlauf_Click(object sender, RoutedEventArgs e)
        {
            // If ShowHelp returns true, the click stops here and no navigation happens.
            if (D.ShowHelp(sender, e)) return;

            App.AppWindow.NavigateToMenü(D.tMenü.mServiceDauerlauf, true);
        }

        private void ButtonDauermess_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            App.AppWindow.NavigateToMenü(D.tMenü.mServiceDauermess, true);
        }

        private void ButtonBattLog_Click(object sender, RoutedEventArgs e)
        {
            // The flag is toggled by reference. The counter is reset only when logging has just
            // been switched on, so each new run starts counting at 0.
            D.ToggleOkButton(ButtonBattLog, ref D.DoLogBatt);
            if (D.DoLogBatt) D.BattLogCnt = 0;
        }

        private void ButtonTempLog_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonTempLog, ref D.DoLogTemp);
            if (D.DoLogTemp) D.TempLogCnt = 0;
        }
    }


}
