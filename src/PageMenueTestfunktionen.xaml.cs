/*
 * Shows and switches test outputs: on construction it reads the GPIO states and an information
 * word from BMC and FT260 into the controls, and ButtonBMC_Click flips a GPIO output and sends the
 * new state to BMC. The other button handlers only forward the click to the help display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageMenüTestfunktionen.xaml
    /// </summary>
    public partial class PageMenüTestfunktionen : Page
    {
        public PageMenüTestfunktionen()
        {
            InitializeComponent();
            ShowGpio1(BMC.State_GPIO0_Int_OnOff);
            ShowInformation2(FT260.Information2);
            D.ShowButtonAktive(ButtonGPIO2PillarOnOff, BMC.State_GPIO2_Pillar_OnOff, false);
            D.ShowButtonAktive(ButtonGPIO3Beeper, BMC.State_GPIO3_Beeper, false);
            D.ShowButtonAktive(ButtonGPIO4KillOnOff, BMC.State_GPIO4_Kill_OnOff, false);
            D.ShowButtonAktive(ButtonGPIO5ResetUSB, BMC.State_GPIO5_ResetUSB, false);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, (int)App.eApplicationPart.aMenu);
        }
        /// <summary>
        /// By pressing cancel soft key / not changed dimension
        /// </summary>
        public void CloseCancel()
        {
        }
        public void CloseOk()
        {
        }

        private void ButtonBattVolt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }

        private void ButtonBattAmpere_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }
        /// <summary>
        /// Lime green when the input is set, gray otherwise.
        /// </summary>
        public void ShowGpio1(bool Gpio1)
        {
            SolidColorBrush scb = new SolidColorBrush();
            if (Gpio1)
                scb.Color = Colors.LimeGreen;
            else
                scb.Color = Colors.Gray;
            RectGpio1.Fill = scb;
        }
        public void ShowInformation2(uint Information2)
        {
            // Shows the value in binary, padded to at least 16 digits, for example 5 becomes
            // 0000000000000101; PadLeft does not shorten longer values.
            LblInformation2.Content = Convert.ToString(Information2, 2).PadLeft(16, '0');
        }
        private void ButtonBMC_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
                return;
            // The button's active look is toggled first, so each following IsButtonActive call
            // reads the new state, and that state is the one sent to the GPIO bit belonging to the
            // pressed button.
            D.ShowButtonAktive(sender as Button, !D.IsButtonActive(sender as Button), false);
            if ((sender as Button) == ButtonGPIO2PillarOnOff)
                BMC.SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_2, D.IsButtonActive(sender as Button));
            if ((sender as Button) == ButtonGPIO3Beeper)
                BMC.SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_3, D.IsButtonActive(sender as Button));
            if ((sender as Button) == ButtonGPIO4KillOnOff)
                BMC.SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_4, D.IsButtonActive(sender as Button));
            if ((sender as Button) == ButtonGPIO5ResetUSB)
                BMC.SetGPIOBit(FSCBMCAPI.GPIO_Bit.GPIO_5, D.IsButtonActive(sender as Button));
        }
        private void ButtonSetChargeLimit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }
        private void ButtonI2CReset_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }
    }
}
