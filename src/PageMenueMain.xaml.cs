/*
 * Acts as the menu hub: each button first lets D.ShowHelp take the click, and only if it does not,
 * asks the main window to navigate to one sub-menu. The page holds no settings of its own, so its
 * OK and Cancel handlers accept at once and its close handlers have nothing to keep or restore.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    // the menu hub (ButtonMenü): one button per sub-menu; every sub-menu returns to mMenüMain
    public partial class PageMenüMain : Page
    {
        public PageMenüMain()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
        }

        /// <summary>
        /// Always accepts; there is nothing on this page to check.
        /// </summary>
        public bool HandleOk()
        {
            return true;
        }

        public bool HandleCancel()
        {
            return true;
        }

        /// <summary>
        /// Empty because the buttons change nothing in D, so there is nothing to apply or undo.
        /// </summary>
        public void CloseOk()
        {
        }

        public void CloseCancel()
        {
        }

        private void ButtonMessparameter_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true, the click was taken for help and the page stays; the
            // same guard comes first in every button handler below.
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüMessparameter);
        }

        private void ButtonGeräteeinstellungen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüGeräteeinstellungen);
        }

        private void ButtonKorrekturen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüKorrekturen);
        }

        private void ButtonDatentransfer_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüDatentransfer);
        }

        private void ButtonMessdaten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüMessdaten);
        }

        private void ButtonDateiOptionen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüDateiOptionen);
        }

        private void ButtonService_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüService);
        }

        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüUpdate);
        }

        /// <summary>
        /// Clicks on the page background reach only the help handler, never navigation.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }
}
