/*
 * Settings page for password protection, language, decimal separator, auto-off timers, display
 * brightness, date and time, and factory reset. When the page is built, fields copy the current
 * global values from D, and the user's edits go into these copies. Brightness and language are
 * applied at once, so CloseCancel restores them. CloseOk writes the other copies back to D and
 * sets the system clock only if the date or time was touched. While the on-screen keyboard is
 * open, HandleOk and HandleCancel pass the keys to its delegates instead of closing the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFMessageBox;

namespace _817_WPF
{
	public partial class PageMenüGeräteeinstellungen : Page
	{
		bool Passwortschutz = D.Passwortschutz;
		string Passwort = D.Passwort;
		string Sprache = D.Sprache;
		string DecSep = D.DecSep;
		bool Started = false;
		/// <summary>
		/// The brightness values in effect when the page opened, which CloseCancel restores because
		/// the slider changes brightness right away.
		/// </summary>
		Byte BrightnessOld = D.Brightness;
		bool BrightnessAutoOld = D.BrightnessAuto;
		bool TimeChanged = false;
		/// <summary>
		/// Today's date when the page was built; CloseOk compares the picker's date against it to
		/// find out whether the user changed the date.
		/// </summary>
		DateTime DatumAlt = DateTime.Now.Date;

		public PageMenüGeräteeinstellungen()
		{
			InitializeComponent();

			CanvasWerkzeug.Visibility = Visibility.Collapsed;

			System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			string strVersion = version.ToString(3);
			if (version.MinorRevision > 0)
				strVersion += " Beta (" + version.MinorRevision.ToString() + ")";
			LblVersion.Content = strVersion;

			DatePicker.SelectedDate = DateTime.Now.Date;
			D.SetOkButton(ButtonPasswortschutz, Passwortschutz);
			CanvasPW.Visibility = Visibility.Collapsed;
			// Sets the password panel's left margin to zero and keeps its other margins as they
			// are.
			CanvasPW.Margin = new Thickness(0, CanvasPW.Margin.Top, CanvasPW.Margin.Right, CanvasPW.Margin.Bottom);
			TextBoxPw1.Text = Passwort;
			TextBoxPw2.Text = Passwort;

			ComboBoxSprache.Items.Clear();
			for (int i = 0; i < Translate.LngFiles.Length; i++)
			{
				ComboBoxSprache.Items.Add(Translate.LngFiles[i]);
			}
			ButtonDecSep.Content = D.DecSep;
			ComboBoxAutoOff.Items.Clear();
			for (int i = 0; i < (int)D.tPcAutoOff.Count; i++)
			{
				ComboBoxAutoOff.Items.Add(D.aPcAutoOff[i].Label);
			}
			ComboBoxDisplayOff.Items.Clear();
			for (int i = 0; i < (int)D.tDisplayAutoOff.Count; i++)
			{
				ComboBoxDisplayOff.Items.Add(D.aDisplayAutoOff[i].Label);
			}

			SliderHelligkeit.Value = D.Brightness;
			if(FT260.SensorBrightnessExists)
				D.ShowButtonAktive(ButtonHelligkeitAuto, D.BrightnessAuto);
			else
			{
				// With no brightness sensor, automatic mode is switched off in the global setting
				// too, and the slider is widened to 244 to take the space of the hidden button.
				D.BrightnessAuto = false;
				D.ShowButtonAktive(ButtonHelligkeitAuto, false);
				SliderHelligkeit.Width = 244;
				ButtonHelligkeitAuto.Visibility = Visibility.Collapsed;
				ButtonHelligkeitAuto.IsEnabled = false;
			}
			SliderHelligkeit.IsEnabled = !D.BrightnessAuto;
			SetSliderHelligkeitEnabled();

			SerialNoChanged();

			ComboBoxStunden.Items.Clear();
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
			// Filling the time combo boxes is not a user edit, so the flag stays false until
			// ComboBoxTime_PreviewMouseDown sets it.
			TimeChanged = false;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			ComboBoxSprache.SelectedItem = Sprache;
			// Started is set only after the stored language has been selected, so this first
			// selection does not call ChangeLng.
			Started = true;
			Translate.TranslateChildControls(this);

			ComboBoxAutoOff.SelectedIndex = (int)D.PcAutoOff;
			ComboBoxDisplayOff.SelectedIndex = (int)D.DisplayAutoOff;
		}

		public bool HandleCancel()
		{
			// Returns false after passing the key to the on-screen keyboard, and true only when no
			// keyboard is active.
			if (D.TastActive)
			{
				D.T.HandleAndClearCancelDelegate();
				return false;
			}
			else
				return true;
		}
		public bool HandleOk()
		{
			if (D.TastActive)
			{
				D.T.HandleEnterDelegate();
				return false;
			}
			else
				return true;
		}
		public void CloseCancel()
		{
            D.Brightness = BrightnessOld;
			D.BrightnessAuto = BrightnessAutoOld;
			FT260.SetBrightness(D.Brightness, true);
			// Sprache holds a language that was applied live from the combo box, so the stored
			// language is loaded again if they differ.
			if (Sprache != D.Sprache)
				Translate.ChangeLng(D.Sprache);
		}
		public void CloseOk()
		{
			D.Passwortschutz = this.Passwortschutz;
			D.Passwort = this.Passwort;
			D.Sprache = ComboBoxSprache.SelectedValue.ToString();
			D.PcAutoOff = (D.tPcAutoOff)ComboBoxAutoOff.SelectedIndex;
			D.DisplayAutoOff = (D.tDisplayAutoOff)ComboBoxDisplayOff.SelectedIndex;
			if (DecSep != D.DecSep)
			{
				D.DecSep = DecSep;
				D.SetCultureInfo();
			}
			// The system time is set only when a time combo was clicked or the date moved away
			// from DatumAlt.
			if (TimeChanged || DatePicker.SelectedDate != DatumAlt)
				SetzeSystemzeit();
		}

		public void SerialNoChanged()
		{
			// The custom format splits nine digits with an underscore, so for example 301745123
			// becomes "301745_123"; the serial number is padded to eight digits, so 42 becomes
			// "00000042".
			LblArticleNo.Content = D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000_000");
			LblSerialNo.Content = D.SerialNo.ToString("00000000");
			int Number = 301745;
			if (D.ArticleNo == D.tArticleNo.an600)
				Number = 301752;
			LblSGTIN.Content = "FNC10104067263" + Number.ToString("000000") + "210500" + D.SerialNo.ToString("00000000");
		}

		public void SetTime(DateTime thisDate)
		{
			// Once the user has clicked a time combo, later calls no longer overwrite what they
			// chose.
			if (TimeChanged)
				return;
			// Each combo holds the values 0–23 or 0–59 in order, so a value and its index are the
			// same.
			ComboBoxStunden.SelectedIndex = thisDate.Hour;
			ComboBoxMinuten.SelectedIndex = thisDate.Minute;
			ComboBoxSekunden.SelectedIndex = thisDate.Second;
		}

		private void ButtonPasswortschutz_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e))
				return;

			// Turning protection on opens the password panel with the keyboard, and the main
			// canvas is locked until Enter or Cancel is pressed.
			D.ToggleOkButton(ButtonPasswortschutz, ref Passwortschutz);
			if (Passwortschutz)
			{
				CanvasMain.IsEnabled = false;
				CanvasPW.IsEnabled = true;
				CanvasPW.Visibility = Visibility.Visible;
				D.ShowTastatur(435, TextBoxPw1, false);
				D.T.SetEnterDelegate(EnterDelegatePW);
				D.T.SetCancelDelegate(CancelDelegatePW);
			}
		}

		public bool CancelDelegatePW()
		{
			CanvasPW.Visibility = Visibility.Collapsed;
			D.HideTastatur();
			TextBoxPw1.Text = Passwort;
			TextBoxPw2.Text = Passwort;
			CanvasMain.IsEnabled = true;
			// Cancelling toggles the button back, so protection returns to off and the password
			// stays as it was.
			D.ToggleOkButton(ButtonPasswortschutz, ref Passwortschutz);
			return true;
		}

		public bool EnterDelegatePW()
		{
			string pw1 = TextBoxPw1.Text;
			string pw2 = TextBoxPw2.Text;

				// The password is accepted only if both boxes match; otherwise a message is shown
				// and the panel stays open.
				if (pw1 == pw2)
				{
				Passwort = pw1;
				CanvasPW.Visibility = Visibility.Collapsed;
				CanvasMain.IsEnabled = true;
				D.T.ClearEnterDelegate();
				D.HideTastatur();
				}
				else
				{
				MessageBoxResult result = WPFMessageBox.MessageBox.Show(D.T, Translate.ButtonContents, LblMsgPwAnders.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			return true;
		}

		private void ComboBoxSprache_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if(Started)
			{
				Sprache = ComboBoxSprache.SelectedItem.ToString();
				if (Sprache != "")
				{
					// Both auto-off selections are saved before the language switch and set again
					// after it, so the user's choices survive the change.
					D.tPcAutoOff PcAutoOff = (D.tPcAutoOff)ComboBoxAutoOff.SelectedIndex;
					D.tDisplayAutoOff DisplayAutoOff = (D.tDisplayAutoOff)ComboBoxDisplayOff.SelectedIndex;
					Translate.ChangeLng(Sprache);
					ComboBoxAutoOff.SelectedIndex = (int)PcAutoOff;
					ComboBoxDisplayOff.SelectedIndex = (int)DisplayAutoOff;
				}
			}
		}

		private void ComboBoxDisplayOff_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{

		}

		private void SliderHelligkeit_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (D.ShowHelp(sender, e))
				return;

			if (Started)
			{
				// Values under 10 are raised to 10. Setting Value fires this handler again, and
				// that call sends 10 to the device.
				if (SliderHelligkeit.Value < 10)
					SliderHelligkeit.Value = 10;
				FT260.SetBrightness((Byte)SliderHelligkeit.Value, true);
			}
		}

		private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}
		private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void ComboBoxTime_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (D.ShowHelp(sender, e))
				return;

			TimeChanged = true;
		}
		/// <summary>
		/// Builds the time struct from the date picker and the combo indexes, so hour index 14
		/// becomes Stunde 14. DayOfWeek counts Sunday as 0. If no date is chosen, today's date is
		/// used.
		/// </summary>
		public void SetzeSystemzeit()
		{
			D.str_Zeit str_Zeit;
			if (!DatePicker.SelectedDate.HasValue)
				DatePicker.SelectedDate = DateTime.Now.Date;
			str_Zeit.Jahr = (Int16)DatePicker.SelectedDate.Value.Year;
			str_Zeit.Monat = (Int16)DatePicker.SelectedDate.Value.Month;			//(1-12)
			str_Zeit.TagInDerWoche = (Int16)DatePicker.SelectedDate.Value.DayOfWeek;
			str_Zeit.Tag = (Int16)DatePicker.SelectedDate.Value.Day;
			str_Zeit.Stunde = (Int16)ComboBoxStunden.SelectedIndex;
			str_Zeit.Minute = (Int16)ComboBoxMinuten.SelectedIndex;
			str_Zeit.Sekunde = (Int16)ComboBoxSekunden.SelectedIndex;
			str_Zeit.Millisekunde = 0;
			D.SetLocalTime(ref str_Zeit);
		}
		private void ButtonHelligkeitAuto_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e))
				return;

			D.BrightnessAuto = !D.BrightnessAuto;
			D.ShowButtonAktive(ButtonHelligkeitAuto, D.BrightnessAuto);
			// When automatic mode is turned off, the slider's current value is sent at once, so
			// the display does not keep its last automatic level.
			SliderHelligkeit.IsEnabled = !D.BrightnessAuto;
			SetSliderHelligkeitEnabled();
			if (!D.BrightnessAuto)
			{
				FT260.SetBrightness((Byte)SliderHelligkeit.Value, true);
			}
		}

		private void SetSliderHelligkeitEnabled()
		{
			System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
			// In automatic mode the mask is mostly transparent, which dims the disabled slider.
			if (D.BrightnessAuto)
				SliderHelligkeit.OpacityMask = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#33FFFFFF");
			else
			{
				SliderHelligkeit.OpacityMask = (System.Windows.Media.Brush)brushConverter.ConvertFromString("#FFFFFFFF");
			}
		}

		private void Grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			D.ShowHelp(sender, e);
		}

		private void DatePicker_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			D.ShowHelp(sender, e);
		}

		private void ButtonFactoryReset_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e))
				return;

			MessageBoxResult result = WPFMessageBox.MessageBox.Show(
						Translate.ButtonContents,
						LblMsgWerkseinstellungen.Content.ToString(),
						WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
			if (result == MessageBoxResult.Yes)
			{
				// The factory file overwrites the active ini file. The settings are then loaded
				// again, marked for start configuration, saved, and the start-configuration menu
				// is opened.
				System.IO.File.Copy(D.CommonDataPath + "\\" + D.ShortPrjName + "Factory.ini", D.CommonDataPath + "\\" + D.ShortPrjName + ".ini", true);
				D.LoadIni();
				D.StartConfig = true;
				D.SaveIni();
				App.AppWindow.NavigateToMenü(D.tMenü.mStartConfig, false);
			}
		}


		private void ComboBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			D.ShowHelp(sender, e);
		}

		private void TextBoxPw_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			string strText = (sender as TextBox).Text;
			// A keystroke is blocked once the text is longer than 15 characters and nothing is
			// selected. Typing can therefore reach 16 characters, and a selection can still be
			// typed over.
			if ((sender as TextBox).SelectedText == "")
				e.Handled = strText.Length > 15;
		}

		private void TextBoxPw_GotFocus(object sender, RoutedEventArgs e)
		{
			// Tells the on-screen keyboard which password box should get its input.
			D.T.TB = (sender as TextBox);
		}

		private void BtnTest_Click(object sender, RoutedEventArgs e)
		{
			PwSperre dlg = new PwSperre();
			_ = dlg.ShowDialog();
		}

		private void ComboBoxAutoOff_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}

		private void ButtonDecSep_Click(object sender, RoutedEventArgs e)
		{
			// Switches only between comma and dot; the new separator is applied in CloseOk through
			// SetCultureInfo.
			if (DecSep == ",")
				DecSep = ".";
			else
				DecSep = ",";
			ButtonDecSep.Content = DecSep;
		}

		private void DatePicker_CalendarClosed(object sender, RoutedEventArgs e)
		{
		}

		private void DatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
		{
			if (DatePicker.SelectedDate.HasValue)
			{
			}
		}

	}
}
