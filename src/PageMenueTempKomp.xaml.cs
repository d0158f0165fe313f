/*
 * Lets the user pick the temperature compensation mode and enter the workpiece's expansion
 * coefficient and temperature through a numeric on-screen keypad. All three values are copied from
 * D into fields when the page is built and edited only there; CloseOk writes them back and
 * requests the matching heat-correction action, while CloseCancel does nothing, which discards the
 * edits. Each value button opens the keypad with a hidden text box and registers enter and cancel
 * delegates that parse or discard the entry. The temperature is always held in degrees Celsius and
 * converted only for display and input when D.TempAnzeigeCelsius is false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageMenüTempKomp.xaml
    /// </summary>
    public partial class PageMenüTempKomp : Page
    {
        /// <summary>
        /// Working copies of the D values; nothing reaches D until CloseOk runs.
        /// </summary>
        D.tTempKomp TempKomp = D.TempKomp;
        double AlphaWrkst = D.AlphaWrkst;
        double TempWrkst = D.TempWrkst;
        /// <summary>
        /// Constructor
        /// </summary>
        public PageMenüTempKomp()
        {
            InitializeComponent();
            ShowAlphaWrkst();
            ShowTempWrkst();
            TextBoxAlphaW.Visibility = Visibility.Hidden;
            TextBoxTW.Visibility = Visibility.Hidden;
            // Only the unit label changes here; ShowTempWrkst converts the value itself.
            if (!D.TempAnzeigeCelsius)
            {
                LblTempEinh.Content = "°F";
            }
            ShowTempKomp();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, (int)App.eApplicationPart.aMenu);
        }

        /// <summary>
        /// On cancel key
        /// </summary>
        /// <returns></returns>
        public bool HandleCancel()
        {
            // While the keypad is open the key only closes it and runs the registered cancel
            // delegate, returning false; otherwise true leaves the key to the caller.
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearCancelDelegate();
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// On ok key
        /// </summary>
        /// <returns></returns>
        public bool HandleOk()
        {
            // Like HandleCancel, but runs the enter delegate, so the keypad entry is parsed and
            // stored in the working copy.
            if (D.NumTastActive)
            {
                D.HideNumTast();
                D.NT.HandleAndClearEnterDelegate();
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// By pressing cancel soft key / not changed dimension
        /// </summary>
        public void CloseCancel()
        {
        }
        public void CloseOk()
        {
            // An action is queued only when the mode really changed; any mode above tkNone
            // switches correction on, tkNone switches it off. Expansion coefficient and
            // temperature are written back every time.
            if (D.TempKomp != TempKomp)
            {
                if (TempKomp > D.tTempKomp.tkNone)
                    DM.AddNextAction(DM.tAction.aHeatCorrOn);
                else
                    DM.AddNextAction(DM.tAction.aHeatCorrOff);
                D.TempKomp = TempKomp;
            }
            D.AlphaWrkst = AlphaWrkst;
            D.TempWrkst = TempWrkst;
        }

        /// <summary>
        /// Show temperature for measured product in °C or °F
        /// </summary>
        private void ShowTempWrkst()
        {
            // A temperature equal to int.MaxValue is shown as 0.0 instead of being converted.
            if (TempWrkst == int.MaxValue)
                ButtonTW.Content = 00.ToString("0.0");
            else
            {
                if (D.TempAnzeigeCelsius)
                {
                    ButtonTW.Content = TempWrkst.ToString("0.0");
                }
                else
                {
                    // Converts the stored Celsius value for display, for example 20 gives 32 + 36
                    // = 68.0.
                    ButtonTW.Content = (32 + (TempWrkst * 1.8)).ToString("0.0");
                }
            }
        }
        /// <summary>
        /// Show alpha value for thermal expansion of product
        /// </summary>
        private void ShowAlphaWrkst()
        {
            // As for the temperature, int.MaxValue is shown as 0.0; other values keep their
            // default formatting.
            if (AlphaWrkst == int.MaxValue)
                ButtonAlphaW.Content = 00.ToString("0.0");
            else
                ButtonAlphaW.Content = AlphaWrkst.ToString();
        }
        /// <summary>
        /// Show Icon for TempKomp
        /// </summary>
        private void ShowTempKomp()
        {
            // The icon is the OpacityMask of the matching image on the main window; a value
            // outside the three cases leaves the background unchanged.
            switch (TempKomp)
            {
                case D.tTempKomp.tkNone:
                    ButtonTempKomp.Background = App.AppWindow.ImageAbbruch.OpacityMask;
                    break;
                case D.tTempKomp.tkUmgebung:
                    ButtonTempKomp.Background = App.AppWindow.ImageTK.OpacityMask;
                    break;
                case D.tTempKomp.tkWerkstück:
                    ButtonTempKomp.Background = App.AppWindow.ImageTKW.OpacityMask;
                    break;
            }
        }

        /// <summary>
        /// Temp. compensation button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonTempKomp_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
                return;
            // Steps to the next mode and wraps to tkNone once thiTempKom is reached, so repeated
            // clicks cycle tkNone, tkUmgebung, tkWerkstück.
            TempKomp = TempKomp + 1;
            if (TempKomp >= D.tTempKomp.thiTempKom)
                TempKomp = D.tTempKomp.tkNone;
            ShowTempKomp();
        }
        /// <summary>
        /// Button pressed to change alpha dimension of the measured product
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonAlphaW_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
                return;
            // Ignored while the keypad is open, so the delegates registered for the other input
            // are not replaced.
            if (D.NumTastActive)
                return;
            // The keypad starts from the value currently shown on the button.
            TextBoxAlphaW.Text = ButtonAlphaW.Content.ToString();
            TextBoxAlphaW.Visibility = Visibility.Visible;
            D.ShowNumTast(260, 700, false, TextBoxAlphaW);
            D.NT.SetEnterDelegate(EnterDelegateAlphaW);
            D.NT.SetCancelDelegate(CancelDelegateAlphaW);
            App.AppWindow.ButtonOk.IsEnabled = true;
        }
        public bool CancelDelegateAlphaW()
        {
            TextBoxAlphaW.Visibility = Visibility.Hidden;
            return true;
        }
        public bool EnterDelegateAlphaW()
        {
            AlphaWrkst = D.StrToDouble(TextBoxAlphaW.Text);
            ShowAlphaWrkst();
            TextBoxAlphaW.Visibility = Visibility.Hidden;
            return true;
        }
        /// <summary>
        /// Button pressed to enter product temprature
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonTW_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
                return;
            if (D.NumTastActive)
                return;
            TextBoxTW.Text = ButtonTW.Content.ToString();
            TextBoxTW.Visibility = Visibility.Visible;
            D.ShowNumTast(260, 700, false, TextBoxTW);
            D.NT.SetEnterDelegate(EnterDelegateTW);
            D.NT.SetCancelDelegate(CancelDelegateTW);
            App.AppWindow.ButtonOk.IsEnabled = true;
        }
        public bool CancelDelegateTW()
        {
            TextBoxTW.Visibility = Visibility.Hidden;
            return true;
        }
        public bool EnterDelegateTW()
        {
            // When Fahrenheit is shown the entry is turned back into Celsius, for example 68 gives
            // (68 - 32) / 1.8 = 20; int.MaxValue is kept as it is.
            TempWrkst = D.StrToDouble(TextBoxTW.Text);
            if (TempWrkst != int.MaxValue)
                if (!D.TempAnzeigeCelsius)
                {
                    TempWrkst = ((TempWrkst - 32) / 1.8);
                }
            ShowTempWrkst();
            TextBoxTW.Visibility = Visibility.Hidden;
            return true;
        }
        /// <summary>
        /// On mouse down => shows help if aktive
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        /// <summary>
        /// Whether a key is handled is decided by D.PositionEditKeyDownHandled; the two boxes pass
        /// different numeric arguments.
        /// </summary>
        private void TextBoxAlphaW_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, 4, 1);
        }

        private void TextBoxTW_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, 4, 2);
        }
    }
}
