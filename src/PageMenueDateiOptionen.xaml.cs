using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    // the way to the report header and the logo (both return here); the main window does not save
    // after this page (nor after Logo OK), so OK and Abbruch save the ini (this page has no own setting to undo)
    public partial class PageMenüDateiOptionen : Page
    {
        /// <summary>
        /// The page holds no working copy of any setting, so construction only builds the XAML.
        /// </summary>
        public PageMenüDateiOptionen()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
        }

        public bool HandleOk()
        {
            return true;
        }

        public bool HandleCancel()
        {
            return true;
        }

        public void CloseOk()
        {
            D.SaveIni();
        }

        public void CloseCancel()
        {
            D.SaveIni();
        }

        private void ButtonProtokollkopf_Click(object sender, RoutedEventArgs e)
        {
            // When ShowHelp reports true the click was used for help and no navigation happens.
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüProtokollkopf);
        }

        private void ButtonLogo_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüLogo);
        }

        /// <summary>
        /// Clicks outside the buttons also go to help; there is nothing else to do, so the result
        /// is ignored.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }
}
