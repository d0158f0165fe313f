/*
 * Lets the user edit the two calibration widths, web (Steg) and groove (Nut), through the shared
 * on-screen numeric keypad. Each button click shows a hidden text box, opens the keypad on it and
 * registers enter and cancel delegates. The enter delegate converts the typed value to raw units
 * and stores it in a page-local field. The values reach D.KalibSteg and D.KalibNut only when
 * CloseOk runs, so cancelling the page discards every edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Resources;
using System.Windows.Markup;
using System.Windows.Interop;
using System.IO.Ports;
using System.Windows.Ink;

namespace _817_WPF
{
	/// <summary>
    /// Interaction logic for PageMenüKalibNormal.xaml
    /// </summary>
    public partial class PageMenüKalibNormal : Page
    {
        public PageMenüKalibNormal()
        {
            InitializeComponent();
            // The field initializers below run before this body, so KalibSteg and KalibNut already
            // hold the stored D values here.
            ButtonStegbreite.Content = DM.RohToUnitString(KalibSteg);
            ButtonNutbreite.Content = DM.RohToUnitString(KalibNut);
            TextBoxStegbreite.Visibility = Visibility.Hidden;
            TextBoxNutbreite.Visibility = Visibility.Hidden;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
        }

        /// <summary>
        /// While the keypad is open, Cancel only closes the keypad and runs its cancel delegate;
        /// returning false keeps the page open.
        /// </summary>
        public bool HandleCancel()
        {
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearCancelDelegate();
                return false;
            }
            return true;  // main handler closes the page
        }
        /// <summary>
        /// While the keypad is open, OK confirms the keypad entry through its enter delegate and
        /// leaves the page open.
        /// </summary>
        public bool HandleOk()
        {
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearEnterDelegate();
                return false;
            }
            return true;  // main handler closes the page
        }
        public void CloseCancel()
        { }
        public void CloseOk()
        {
            D.KalibNut = KalibNut;
            D.KalibSteg = KalibSteg;
        }
        // ------------------------------ NUMTAST
        int KalibNut = D.KalibNut;
        /// <summary>
        /// This field and KalibNut above are working copies in raw units; edits change only them
        /// until CloseOk copies them back.
        /// </summary>
        int KalibSteg = D.KalibSteg;

        private void ButtonStegbreite_Click(object sender, RoutedEventArgs e)
        {
            // Ignoring clicks while the keypad is open keeps the delegates registered for the
            // field being edited from being replaced.
            if (D.NumTastActive) return;
            // The keypad starts from the button's current unit string and is positioned beside
            // this field; the groove field uses other coordinates.
            TextBoxStegbreite.Text = ButtonStegbreite.Content.ToString();
            TextBoxStegbreite.Visibility = Visibility.Visible;
            D.ShowNumTast(240, 390, false, TextBoxStegbreite);
            D.NT.SetEnterDelegate(EnterDelegateStegbreite);
            D.NT.SetCancelDelegate(CancelDelegateStegbreite);
            App.AppWindow.ButtonOk.IsEnabled = true;
        }
        public bool CancelDelegateStegbreite()
        {
            TextBoxStegbreite.Visibility = Visibility.Hidden;
            return true;
        }
        public bool EnterDelegateStegbreite()
        {
            // Round trip through raw units: the text is parsed, converted with DM.UnitToRoh, then
            // shown again with DM.RohToUnitString, so the button shows the value as stored rather
            // than as typed.
            KalibSteg = DM.UnitToRoh(D.StrToDouble(TextBoxStegbreite.Text));
            ButtonStegbreite.Content = DM.RohToUnitString(KalibSteg);
            TextBoxStegbreite.Visibility = Visibility.Hidden;
            return true;
        }
        private void ButtonNutbreite_Click(object sender, RoutedEventArgs e)
        {
            if (D.NumTastActive) return;
            TextBoxNutbreite.Text = ButtonNutbreite.Content.ToString();
            TextBoxNutbreite.Visibility = Visibility.Visible;
            D.ShowNumTast(190, 453, false, TextBoxNutbreite);
            D.NT.SetEnterDelegate(EnterDelegateNutbreite);
            D.NT.SetCancelDelegate(CancelDelegateNutbreite);
            App.AppWindow.ButtonOk.IsEnabled = true;
        }
        public bool CancelDelegateNutbreite()
        {
            TextBoxNutbreite.Visibility = Visibility.Hidden;
            return true;
        }
        public bool EnterDelegateNutbreite()
        {
            KalibNut = DM.UnitToRoh(D.StrToDouble(TextBoxNutbreite.Text));
            ButtonNutbreite.Content = DM.RohToUnitString(KalibNut);
            TextBoxNutbreite.Visibility = Visibility.Hidden;
            return true;
        }
        // ---------------------------------------------------------- HELP
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }

}
