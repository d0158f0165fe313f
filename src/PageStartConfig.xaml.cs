/*
 * Start configuration page for language, unit mode, date and time. Its fields copy several D
 * settings when the page is built. A language picked in the combo box is applied at once through
 * Translate.ChangeLng. CloseCancel restores the unit mode and switches the language back. CloseOk
 * stores the language and forces millimetres when only millimetres are allowed. It also sets the
 * system clock if a time combo box was touched or the date changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageStartConfig.xaml
    /// </summary>
    public partial class PageStartConfig : Page
    {
        bool Passwortschutz = D.Passwortschutz;
        /// <summary>
        /// Local language choice; it is updated on every selection and compared with D.Sprache in
        /// CloseCancel.
        /// </summary>
        string Passwort = D.Passwort;
        string Sprache = D.Sprache;
        /// <summary>
        /// Stays false until the constructor ends, so selection events raised during setup do not
        /// change the language.
        /// </summary>
        bool Started = false;

        byte BrightnessOld = D.Brightness;
        bool BrightnessAutoOld = D.BrightnessAuto;
        D.tEinheitAllowed EinheitAllowedOld = D.EinheitAllowed;

        bool TimeChanged = false;
        /// <summary>
        /// Date when the page was built; CloseOk compares the picker with it to find a changed
        /// date.
        /// </summary>
        DateTime DatumAlt = DateTime.Now.Date;

        #region Initialisierung

        public PageStartConfig()
        {
            InitializeComponent();

            DatePicker.SelectedDate = DateTime.Now.Date;

            ComboBoxSprache.Items.Clear();
            for (int i = 0; i < Translate.LngFiles.Length; i++)
            {               
                ComboBoxSprache.Items.Add(Translate.LngFiles[i]);              
            }

            ComboBoxStunden.Items.Clear();
            // Item text equals the item's index, so SelectedIndex is the hour itself (index 13
            // holds "13"). SetzeSystemzeit relies on this.
            for (int i = 0; i < 24; i++)
            {
                ComboBoxStunden.Items.Add(i.ToString());
            }

            ComboBoxMinuten.Items.Clear();
            ComboBoxSekunden.Items.Clear();
            for (int i = 0; i < 60; i++)
            {
                ComboBoxMinuten.Items.Add(i.ToString());
                ComboBoxSekunden.Items.Add(i.ToString());
            }

            TimeChanged = false;

            // The label array is indexed by the enum's integer value.
            ButtonEinheit.Content = D.aLabelEinheitAllowed[(int)D.EinheitAllowed];

            Started = true;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Started is already true here, so this selection can raise SelectionChanged and call
            // Translate.ChangeLng.
            ComboBoxSprache.SelectedItem = Sprache;

            Translate.TranslateChildControls(this);
        }


        #endregion

        #region Close Routinen       

        public bool HandleCancel()
        {
            return true;
        }

        public bool HandleOk()
        {
            return true;
        }


        public void CloseCancel()
        {
            D.EinheitAllowed = EinheitAllowedOld;
            // Sprache differs from D.Sprache only after the user picked another language.
            // D.Sprache is written only in CloseOk, so it still holds the language that was in use
            // before.
            if (Sprache != D.Sprache) Translate.ChangeLng(D.Sprache);
        }

        public void CloseOk()
        {
            D.Sprache = ComboBoxSprache.SelectedValue.ToString();

            // With only millimetres allowed, the current unit is forced to millimetres as well.
            if (D.EinheitAllowed == D.tEinheitAllowed.eMm) D.Einheit = D.tEinheit.eMm;

            if (TimeChanged || DatePicker.SelectedDate != DatumAlt) SetzeSystemzeit();
        }

        public void SetTime(DateTime thisDate)
        {
            // Once the user has pressed a time combo box, outside updates stop so they cannot
            // overwrite the user's choice.
            if (TimeChanged) return;

            ComboBoxStunden.SelectedIndex = thisDate.Hour;
            ComboBoxMinuten.SelectedIndex = thisDate.Minute;
            ComboBoxSekunden.SelectedIndex = thisDate.Second;
        }

        #endregion


        #region Aktionen

        private void ComboBoxSprache_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                Sprache = ComboBoxSprache.SelectedItem.ToString();

                if (Sprache != "")
                {
                    Translate.ChangeLng(Sprache);
                }
            }
        }

        private void ComboBoxDisplayOff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void ComboBoxTime_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            TimeChanged = true;
        }

        public void SetzeSystemzeit()
        {
            D.str_Zeit zeit = new D.str_Zeit();
            // With no date chosen, today is used.
            if (!DatePicker.SelectedDate.HasValue) DatePicker.SelectedDate = DateTime.Now.Date;

            zeit.Jahr = (short)DatePicker.SelectedDate.Value.Year;
            zeit.Monat = (short)DatePicker.SelectedDate.Value.Month;
            // The DayOfWeek cast counts Sunday as 0 and Saturday as 6.
            zeit.TagInDerWoche = (short)DatePicker.SelectedDate.Value.DayOfWeek;
            zeit.Tag = (short)DatePicker.SelectedDate.Value.Day;

            zeit.Stunde = (short)ComboBoxStunden.SelectedIndex;
            zeit.Minute = (short)ComboBoxMinuten.SelectedIndex;
            zeit.Sekunde = (short)ComboBoxSekunden.SelectedIndex;
            zeit.Millisekunde = 0;

            D.SetLocalTime(ref zeit);
        }

        #endregion

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void DatePicker_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void ButtonEinheit_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Toggles between the two modes; any value other than eMmInch becomes eMmInch.
            if (D.EinheitAllowed == D.tEinheitAllowed.eMmInch) D.EinheitAllowed = D.tEinheitAllowed.eMm;
            else D.EinheitAllowed = D.tEinheitAllowed.eMmInch;

            ButtonEinheit.Content = D.aLabelEinheitAllowed[(int)D.EinheitAllowed];
        }

        private void ComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }
    }


}
