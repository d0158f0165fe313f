/*
 * Shows ten measuring settings on buttons and changes D directly on each click. The values are
 * snapshotted in readonly instance fields when the page is built, so each visit gets a fresh
 * snapshot, which CloseCancel writes back. Cycling buttons step an enum and wrap by the length of
 * its label table, the yes/no settings go through D's Ok-button helpers, and ShowSettings fills
 * every button when the page loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    // measuring settings; the buttons change D directly, OK keeps (main window saves and applies), Cancel restores
    public partial class PageMenüMessparameter : Page
    {
        // zum Zurücksetzen
        readonly D.tEinheit EinheitMem = D.Einheit;
        /// <summary>
        /// Field initializers run before the constructor body, so these capture D as it was before
        /// any click on this page.
        /// </summary>
        readonly D.tAuflösung AuflösungMem = D.Auflösung;
        readonly D.tAntastGeschw AntastGeschwMem = D.AntastGeschw;
        readonly D.tEntprellzeit EntprellzeitMem = D.Entprellzeit;
        readonly D.tAbheben_mm AbhebenQuickMem = D.AbhebenQuick_mm;
        readonly bool AbhebungMem = D.Abhebung;
        readonly bool SignaltonMem = D.Signalton;
        readonly bool WinkelDezimalMem = D.WinkelDezimal;
        readonly bool TempAnzeigeCelsiusMem = D.TempAnzeigeCelsius;
        readonly D.tSchnelltasten SchnelltastenMem = D.Schnelltasten;

        /// <summary>
        /// Indexed by the enum cast to int, so the order must match D.tSchnelltasten.
        /// </summary>
        static readonly string[] aSchnelltasten = { "~Doppelt", "~Einfach" };   // by D.tSchnelltasten

        public PageMenüMessparameter()
        {
            InitializeComponent();
            // inch only where the device allows it
            ButtonEinheit.IsEnabled = D.EinheitAllowed == D.tEinheitAllowed.eMmInch;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
            ShowSettings();
        }

        private void ShowSettings()
        {
            // Each label comes from a D table indexed by the current enum value; a value past the
            // end of a table would throw.
            ButtonEinheit.Content = D.aLabelEinheit[(int)D.Einheit];
            ButtonAuflösung.Content = D.aAuflösung[(int)D.Auflösung].Label;
            ButtonAntastGeschw.Content = D.aAntastGeschw[(int)D.AntastGeschw].Label;
            ButtonEntprellzeit.Content = D.aEntprellzeit[(int)D.Entprellzeit].Label;
            ButtonAbhebenQuick.Content = D.aAbheben_mm[(int)D.AbhebenQuick_mm].Label;
            D.SetOkButton(ButtonAbhebung, D.Abhebung);
            D.SetOkButton(ButtonSignalton, D.Signalton);
            D.SetOkButton(ButtonWinkelDezimal, D.WinkelDezimal);
            // These two symbols are set directly and are not passed through the translation.
            ButtonTempAnzeige.Content = D.TempAnzeigeCelsius ? "°C" : "°F";
            ButtonSchnelltasten.Content = Translate.TranslateString(aSchnelltasten[(int)D.Schnelltasten]);
        }

        /// <summary>
        /// Every setting that has a Mem field above is restored here; a new setting needs both a
        /// field and a line here, or Cancel would keep its change.
        /// </summary>
        public void CloseCancel()
        {
            D.Einheit = EinheitMem;
            D.Auflösung = AuflösungMem;
            D.AntastGeschw = AntastGeschwMem;
            D.Entprellzeit = EntprellzeitMem;
            D.AbhebenQuick_mm = AbhebenQuickMem;
            D.Abhebung = AbhebungMem;
            D.Signalton = SignaltonMem;
            D.WinkelDezimal = WinkelDezimalMem;
            D.TempAnzeigeCelsius = TempAnzeigeCelsiusMem;
            D.Schnelltasten = SchnelltastenMem;
        }

        public void CloseOk()
        {
            // Nothing is written back on OK because the buttons have already changed D; the only
            // step is the main window's SchnelltastenAnzeigen, since the Schnelltasten setting is
            // changed on this page.
            App.AppWindow.SchnelltastenAnzeigen();
        }

        private void ButtonEinheit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // There are only two units, and the button is disabled unless the device allows inch,
            // so this toggle is only reached in that case.
            if (D.Einheit == D.tEinheit.eMm) D.Einheit = D.tEinheit.eInch; else D.Einheit = D.tEinheit.eMm;
            ButtonEinheit.Content = D.aLabelEinheit[(int)D.Einheit];
        }

        private void ButtonAuflösung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.Auflösung = (D.tAuflösung)((int)D.Auflösung + 1);
            // Wraps by the label table length: with a table of four labels, index 3 + 1 = 4 gives
            // 0.
            if ((int)D.Auflösung >= D.aAuflösung.Length) D.Auflösung = 0;
            ButtonAuflösung.Content = D.aAuflösung[(int)D.Auflösung].Label;
        }

        private void ButtonAntastGeschw_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // a0 (0 mm/s) would not move the slide: not offered for probing
            D.AntastGeschw++;
            // Unlike the other cycles, this one wraps by EnumCount and to a5 rather than to the
            // first value, so once it has wrapped, values ordered before a5 are not reached again.
            if (D.AntastGeschw >= D.tAntastGeschw.EnumCount) D.AntastGeschw = D.tAntastGeschw.a5;
            ButtonAntastGeschw.Content = D.aAntastGeschw[(int)D.AntastGeschw].Label;
        }

        private void ButtonEntprellzeit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.Entprellzeit = (D.tEntprellzeit)((int)D.Entprellzeit + 1);
            if ((int)D.Entprellzeit >= D.aEntprellzeit.Length) D.Entprellzeit = 0;
            ButtonEntprellzeit.Content = D.aEntprellzeit[(int)D.Entprellzeit].Label;
        }

        private void ButtonAbhebenQuick_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.AbhebenQuick_mm = (D.tAbheben_mm)((int)D.AbhebenQuick_mm + 1);
            if ((int)D.AbhebenQuick_mm >= D.aAbheben_mm.Length) D.AbhebenQuick_mm = 0;
            ButtonAbhebenQuick.Content = D.aAbheben_mm[(int)D.AbhebenQuick_mm].Label;
        }

        private void ButtonAbhebung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // The D field is passed by reference, so the helper can change it together with the
            // button.
            D.ToggleOkButton(ButtonAbhebung, ref D.Abhebung);
        }

        private void ButtonSignalton_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonSignalton, ref D.Signalton);
        }

        private void ButtonWinkelDezimal_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButton(ButtonWinkelDezimal, ref D.WinkelDezimal);
        }

        private void ButtonTempAnzeige_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.TempAnzeigeCelsius = !D.TempAnzeigeCelsius;
            ButtonTempAnzeige.Content = D.TempAnzeigeCelsius ? "°C" : "°F";
        }

        private void ButtonSchnelltasten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // With only two states, a plain toggle takes the place of the wrap used above.
            if (D.Schnelltasten == D.tSchnelltasten.stDoppelt) D.Schnelltasten = D.tSchnelltasten.stEinfach;
            else D.Schnelltasten = D.tSchnelltasten.stDoppelt;
            ButtonSchnelltasten.Content = Translate.TranslateString(aSchnelltasten[(int)D.Schnelltasten]);
        }

        /// <summary>
        /// Clicks on the page background reach only the help handler.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }
}
