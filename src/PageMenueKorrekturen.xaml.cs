/*
 * Lets the user cycle D.AnwenderKorrektur through four states and opens the pages of the
 * correction work. The value found on entry from the main menu is kept in a static field, so it
 * survives while the user visits a sub-page and this page is rebuilt on return. CloseCancel writes
 * that value back and CloseOk leaves D as it is. The Z button first asks about an existing
 * customer table, then navigates, waits until the frame holds the new PageZKorrektur and only then
 * calls its Init.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFMessageBox;
using MessageBox = WPFMessageBox.MessageBox;
using MessageBoxButton = WPFMessageBox.MessageBoxButton;

namespace _817_WPF
{
    // user correction on/off and the ways into the customer correction work; OK keeps, Cancel restores
    public partial class PageMenüKorrekturen : Page
    {
        // zum Zurücksetzen
        static D.tAnwenderKorrektur AnwenderKorrekturMem = D.AnwenderKorrektur;

        /// <summary>
        /// The enum value cast to int is the index, so the order must follow D.tAnwenderKorrektur;
        /// the length of four also bounds the cycle in the click handler.
        /// </summary>
        static readonly string[] aAnwenderKorrektur = { "~Aus", "Z", "X", "Z + X" };   // by D.tAnwenderKorrektur

        public PageMenüKorrekturen()
        {
            InitializeComponent();
            if (D.CallMenü == D.tMenü.mMenüMain) AnwenderKorrekturMem = D.AnwenderKorrektur;   // entered from the menu, not back from a sub-page
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
            ShowAnwenderKorrektur();
        }

        private void ShowAnwenderKorrektur()
        {
            // An enum value outside 0..3 would throw here.
            ButtonAnwenderKorrektur.Content = Translate.TranslateString(aAnwenderKorrektur[(int)D.AnwenderKorrektur]);
        }

        public void CloseCancel()
        {
            D.AnwenderKorrektur = AnwenderKorrekturMem;
        }

        public void CloseOk()
        {
        }

        private void ButtonAnwenderKorrektur_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Steps to the next state; from the last one, index 3 + 1 = 4 reaches the array
            // length, and the next line wraps to akNone.
            D.AnwenderKorrektur = (D.tAnwenderKorrektur)((int)D.AnwenderKorrektur + 1);
            if ((int)D.AnwenderKorrektur >= aAnwenderKorrektur.Length) D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
            ShowAnwenderKorrektur();
        }

        // customer Z table (factCust 1); PageZKorrektur returns to D.CallMenü = mMenüKorrekturen
        private void ButtonZKorrektur_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // With an empty customer table no question is asked, and Init gets true.
            MessageBoxResult Res = MessageBoxResult.Yes;
            if (DM.LstZKorr[1].Count > 0)
            {
                // The two labels' contents serve as the message texts; the default answer is No.
                Res = MessageBox.Show(Translate.ButtonContents, LblMsgNewKorr.Content.ToString(),
                                      LblMsgDelKorr.Content.ToString(), MessageBoxButton.YesNo,
                                      MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
            }
            App.AppWindow.NavigateToMenü(D.tMenü.mZKorrektur);
            // Frame navigation completes asynchronously, so events are pumped until the new page
            // is the frame content; calling Init any earlier would find null.
            do D.DoEvents(); while ((App.AppWindow.MainFrame.Content as PageZKorrektur) == null);
            (App.AppWindow.MainFrame.Content as PageZKorrektur).Init(false, true, 1, Res == MessageBoxResult.Yes);
        }

        // customer X table: PageRechtWink records it when called from mMenüKorrekturen
        private void ButtonXKorrektur_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mRechtWink);
        }

        private void ButtonKalibNormal_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüKalibNormal);
        }

        private void ButtonTempKomp_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            App.AppWindow.NavigateToMenü(D.tMenü.mMenüTempKomp);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }
}
