/*
 * Runs the main window's measurement workflow: the Ok button dispatch per active menu page, the
 * sliding lower menu bar, service commands sent to the device, the measurement-value grid, and
 * calculations from two selected values. State is shared through the static-style members D
 * (settings, value list, mode flags), DM (device communication) and Abl (running sequence). New
 * values take one path: AddMesswert applies the auto-chain offset, updates the display, waits for
 * Abl.AbhebenReady, stores (and sends, unless auto-distance is on), refreshes the grid and button
 * states, and saves the list. Three modes, "zero point at last value", auto-distance and
 * auto-chain, are kept mutually exclusive by the toggle handlers, which set one flag, clear the
 * others and disable their buttons.
 */
namespace _817_WPF
{
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Windows;
	using System.Windows.Documents;
	using System.Threading;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Text;
	using Microsoft.Win32;
	using WPFMessageBox;



	public partial class MainWindow : Window
	{
		/// <summary>
		/// Handles Ok in three tiers. A cone measurement in progress takes precedence. Next, a
		/// running probing sequence (not Ready and AntastAblauf, the same test that enables
		/// ButtonOk), or demo mode on the main page, is ended. Only otherwise is Ok treated as
		/// "confirm the current menu page".
		/// </summary>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// When D.ShowHelp reports true, the click is used for help and nothing else happens.
			if (D.ShowHelp(sender, e)) return;
			// Ablauf mit ok beenden
			if (KonusMessung)
			{
				HandleKonusMessungOk();
			}
			else if (!(Abl.Ready() || !Abl.AntastAblauf()) || (D.Demo && D.ActMenü == D.tMenü.mMain))
			{
				// stop auch im Demomodus!
				Abl.End();
				// In demo mode the sequence is aborted as well as ended.
				if (D.Demo) Abl.Abort();
				D.ResetBlinkButton();
				D.ShowLastButtonInAktive();
				// Button enablement is re-evaluated because the sequence is no longer running.
				CtrlButtonsEnabled();
			}
			else
			{
				// In most cases the page's HandleOk decides whether leaving is allowed; false
				// keeps the user on the page. Cases differ in the target page and in whether
				// SaveIni and ApplySetup follow.
				switch (D.ActMenü)
				{
					case D.tMenü.mMenüMain:
						// Precondition for every cast below: MainFrame must host the page type
						// that matches D.ActMenü, otherwise the as-cast yields null.
						if ((MainFrame.Content as PageMenüMain).HandleOk())
						{
							// The grid is rebound before returning to the main page, so changes
							// made in the menu show up there.
							DataGridRefresh();
							NavigateToMenü(D.tMenü.mMain, true);
							RefreshWertAnzeigen();
						}
						break;

					// Finishing the start configuration clears the flag. If it was opened from
					// device settings it returns to main, otherwise it continues to the zero-point
					// page. The settings are saved either way.
					case D.tMenü.mStartConfig:
						D.StartConfig = false;
						if (D.CallMenü == D.tMenü.mMenüGeräteeinstellungen)
							NavigateToMenü(D.tMenü.mMain, true);
						else
							NavigateToMenü(D.tMenü.mNullpunkte, true);
						D.SaveIni();
						break;

					// Min/max has no page validation; Ok always returns to main and saves.
					case D.tMenü.mMinMax:
						NavigateToMenü(D.tMenü.mMain, true);
						D.SaveIni();
						break;

					case D.tMenü.mRechtWink:
						if ((MainFrame.Content as PageRechtWink).HandleOk())
						{
							// Returns to whichever page opened this one (D.CallMenü) rather than a
							// fixed page.
							NavigateToMenü(D.CallMenü, true);
							D.SaveIni();
						}
						break;

					case D.tMenü.m2D:
						if ((MainFrame.Content as Page2D).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMain, true);
							D.SaveIni();
						}
						break;

					case D.tMenü.mProgSelect:
						// Program selection returns to its own recorded caller,
						// D.ProgSelectCallMenü.
						if ((MainFrame.Content as PageProgSelect).HandleOk()) NavigateToMenü(D.ProgSelectCallMenü, true);
						break;

					case D.tMenü.mProgEdit:
						if ((MainFrame.Content as PageProgEdit).HandleOk())    NavigateToMenü(D.tMenü.mProgSelect, true);
						break;

					case D.tMenü.mProgRun:
						if ((MainFrame.Content as PageProgRun).HandleOk())     NavigateToMenü(D.tMenü.mProgSelect, true);
						break;

					// These three sub-menus share one exit. Only the data-transfer page is asked
					// via HandleOk; the other two always leave, save and re-apply the setup.
					case D.tMenü.mMenüMessparameter:
					case D.tMenü.mMenüKorrekturen:
					case D.tMenü.mMenüDatentransfer:
						if (D.ActMenü == D.tMenü.mMenüDatentransfer && !(MainFrame.Content as PageMenüDatentransfer).HandleOk()) break;
						NavigateToMenü(D.tMenü.mMenüMain, true);
						D.SaveIni();
						ApplySetup(true);
						break;

					case D.tMenü.mMenüMessdaten:
						if ((MainFrame.Content as PageMenüMessdaten).HandleOk()) NavigateToMenü(D.tMenü.mMenüMain, true);
						break;

					case D.tMenü.mMenüDateiOptionen:
						if ((MainFrame.Content as PageMenüDateiOptionen).HandleOk()) NavigateToMenü(D.tMenü.mMenüMain, true);
						break;

					// SaveIni and ApplySetup run even when HandleOk returns false; only the
					// navigation depends on it.
					case D.tMenü.mMenüService:
						if ((MainFrame.Content as PageMenüService).HandleOk()) NavigateToMenü(D.tMenü.mMenüMain, true);
						D.SaveIni();
						ApplySetup(true);
						break;

					case D.tMenü.mMenüUpdate:
						if ((MainFrame.Content as PageUpdate).HandleOk()) NavigateToMenü(D.tMenü.mMenüMain, true);
						break;

					case D.tMenü.mMenüGeräteeinstellungen:
						if ((MainFrame.Content as PageMenüGeräteeinstellungen).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMenüMain, true);
							D.SaveIni();
							ApplySetup(true);
						}
						break;

					case D.tMenü.mMenüProtokollkopf:
						if ((MainFrame.Content as PageMenüProtokoll).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMenüDateiOptionen, true);
							D.SaveIni();
						}
						break;

					case D.tMenü.mMenüLogo:
						if ((MainFrame.Content as PageMenüLogo).HandleOk()) NavigateToMenü(D.tMenü.mMenüDateiOptionen, true);
						break;

					case D.tMenü.mZKorrektur:
						if ((MainFrame.Content as PageZKorrektur).HandleOk()) NavigateToMenü(D.CallMenü, true);
						break;

					case D.tMenü.mXKorrektur:
						if ((MainFrame.Content as PageXKorrektur).HandleOk()) NavigateToMenü(D.CallMenü, true);
						break;

					case D.tMenü.mKalibWh:
						if ((MainFrame.Content as PageKalibWh).HandleOk()) NavigateToMenü(D.CallMenü, true);
						break;

					// The import/export page always returns to the service menu, without a page
					// check.
					case D.tMenü.mServiceImExport:
						NavigateToMenü(D.tMenü.mMenüService, true);
						break;

					case D.tMenü.mMenüTestParam:
						if ((MainFrame.Content as PageMenüTestParam).HandleOk()) NavigateToMenü(D.tMenü.mMenüService, true);
						break;

					case D.tMenü.mMenüTestFkt:
						NavigateToMenü(D.tMenü.mMenüService, true);
						break;

					case D.tMenü.mServiceLog:
						if ((MainFrame.Content as PageServiceLog).HandleOk())
						NavigateToMenü(D.tMenü.mMenüService, true);
						break;

					// Endurance run and continuous measurement return to the service log page, not
					// to the service menu.
					case D.tMenü.mServiceDauerlauf:
						if ((MainFrame.Content as PageServiceDauerlauf).HandleOk())
							NavigateToMenü(D.tMenü.mServiceLog, true);
						break;

					case D.tMenü.mServiceDauermess:
						if ((MainFrame.Content as PageServiceDauermess).HandleOk())
							NavigateToMenü(D.tMenü.mServiceLog, true);
						break;

					case D.tMenü.mMenüKalibNormal:
						if ((MainFrame.Content as PageMenüKalibNormal).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMenüKorrekturen, true);
							D.SaveIni();
						}
						break;

					case D.tMenü.mMenüTempKomp:
						if ((MainFrame.Content as PageMenüTempKomp).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMenüKorrekturen, true);
							D.SaveIni();
						}
						break;

					case D.tMenü.mTasterKalib:
						if ((MainFrame.Content as PageTasterkalib).HandleOk())
						{
							NavigateToMenü(D.CallMenü, true);
							D.SaveIni();
						}
						break;

					// This is the only case that navigates with false as the second argument.
					// After saving, the zero-point button icon is updated to the newly chosen zero
					// point.
					case D.tMenü.mNullpunkte:
						if ((MainFrame.Content as PageNullpunkte).HandleOk())
						{
							NavigateToMenü(D.tMenü.mMain, false);
							D.SaveIni();
							SetButtonNullpunkte();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Maps D.WNullpunktIdx to an icon: -1 gives the plain icon, 0 to 2 give the three W icons,
		/// and 3 gives the Pr icon. Any other value leaves the background unchanged. Each image
		/// element's OpacityMask is reused as the brush.
		/// </summary>
		public void SetButtonNullpunkte()
		{
			switch (D.WNullpunktIdx)
			{
				case -1: ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktSchwarz.OpacityMask; break;
				case 0: ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktW01Schwarz.OpacityMask; break;
				case 1: ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktW02Schwarz.OpacityMask; break;
				case 2: ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktW03Schwarz.OpacityMask; break;
				case 3: ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktPrSchwarz.OpacityMask; break;
			}
		}

		private void ButtonPfeilRechts_Click(object sender, RoutedEventArgs e)
		{
			// Slides the lower menu bar left in 30-pixel steps. D.DoEvents plus a 1 ms sleep let
			// each step render. From Left = 0 the loop stops after 23 steps at -690, and the extra
			// 5 puts it at -695.
			System.Windows.Thickness l = CanvasLowerMenüleiste.Margin;
			do
			{
				l.Left -= 30; CanvasLowerMenüleiste.Margin = l;
				CanvasLowerMenüleiste.InvalidateMeasure();
				D.DoEvents();
				Thread.Sleep(1);
			}
			while (l.Left > (-590-100));
			l.Left -= 5; CanvasLowerMenüleiste.Margin = l;
			CanvasLowerMenüleiste.InvalidateMeasure();

			ButtonPfeilRechts.Visibility = Visibility.Hidden;
			ButtonPfeilLinks.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Reverses ButtonPfeilRechts: +5 first, then 30-pixel steps until Left is no longer
		/// negative. From -695 that is -690 and then 23 steps back to 0.
		/// </summary>
		private void ButtonPfeilLinks_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Thickness l = CanvasLowerMenüleiste.Margin;
			l.Left += 5; CanvasLowerMenüleiste.Margin = l;
			CanvasLowerMenüleiste.InvalidateMeasure();

			do
			{
				l.Left += 30; CanvasLowerMenüleiste.Margin = l;
				CanvasLowerMenüleiste.InvalidateMeasure();
				D.DoEvents();
				Thread.Sleep(1);
			}
			while (l.Left < 0);

			ButtonPfeilLinks.Visibility = Visibility.Hidden;
			ButtonPfeilRechts.Visibility = Visibility.Visible;
		}

		private void ButtonComPortDMOpen_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens without a selection; the list entry's text is used as the port name.
			if (ListBoxComPorts.SelectedIndex >= 0)
			{
				DM.OpenComPort((ListBoxComPorts.Items[ListBoxComPorts.SelectedIndex].ToString()));
			}
		}

		/// <summary>
		/// The upper/lower double-probe buttons act as a radio pair: the flag is set and both icons
		/// are swapped.
		/// </summary>
		private void ButtonDoppeltasterOben_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			D.DoppeltasterOben = true;
			ButtonDoppeltasterOben.Background = ImageDoppeltasterObenAktiv.OpacityMask;
			ButtonDoppeltasterUnten.Background = ImageDoppeltasterUntenInaktiv.OpacityMask;
			D.DoEvents();
		}


		private void ButtonDoppeltasterUnten_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			D.DoppeltasterOben = false;
			ButtonDoppeltasterOben.Background = ImageDoppeltasterObenInaktiv.OpacityMask;
			ButtonDoppeltasterUnten.Background = ImageDoppeltasterUntenAktiv.OpacityMask;
			D.DoEvents();
		}

		private void MainWin_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// While D.PreventFocusLost is set, marking the preview event handled keeps keyboard
			// focus from leaving.
			e.Handled = D.PreventFocusLost;
		}

		// Service DMSendComand
		private void ButtonSendCommand_Click(object sender, RoutedEventArgs e)
		{
			// The combo box index plus 1 is the DM.tAction value (index 0 is action 1). Parameters
			// go into a 40-byte buffer in little-endian order. The length comes from
			// aActionDef[...].ParamSize, except for the two string commands, which pass their
			// string length.
			byte[] ParamBuf = new byte[40];
			int P1;

			if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aSOFA)
			{
				ParamBuf[0] = 0;
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aSetMaschinenValue)
			{
				// The current machine position is sent as 4 little-endian bytes, followed by the
				// constant 100 as 2 bytes (0x64, 0x00) and a zero byte.
				ParamBuf[0] = (byte)(DM.AktMaschinenPos & 0xFF);
				ParamBuf[1] = (byte)((DM.AktMaschinenPos >> 8) & 0xFF);
				ParamBuf[2] = (byte)((DM.AktMaschinenPos >> 16) & 0xFF);
				ParamBuf[3] = (byte)((DM.AktMaschinenPos >> 24) & 0xFF);
				int Val = 100;
				ParamBuf[4] = (byte)(Val & 0xFF);
				ParamBuf[5] = (byte)((Val >> 8) & 0xFF);
				ParamBuf[6] = 0;
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aSetHorzSystem)
			{
				string s = TextBoxSendHorzSystem.Text;
				// ASCII encoding yields one byte per character, so b has exactly n bytes; those n
				// bytes are copied and n is passed as the length.
				byte[] b = Encoding.ASCII.GetBytes(s);
				int n = s.Length;

				for (int K = 1; K <= n; K++) ParamBuf[K - 1] = b[K - 1];
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, (byte)n);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aSetCalibDate)
			{
				// The "d" format follows the current culture. Two characters are removed starting
				// at index 6, and each remaining character is sent as one byte. The string must
				// have at least 8 characters for Remove to succeed.
				string str = DateTime.Now.ToString("d");
				str = str.Remove(6, 2);
				for (int i = 0; i < str.Length; i++) ParamBuf[i] = (byte)str[i];
				DM.AddNextParamAction(DM.tAction.aSetCalibDate, ParamBuf, (byte)str.Length);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aFourTimes)
			{
				ParamBuf[0] = 0;
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aOszDelete)
			{
				ParamBuf[0] = 0;
				ParamBuf[1] = 0;
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aFilterSet)
			{
				// Unparsable text falls back to 0. Byte 0 selects filter type 1, and P1 follows as
				// 16 bits little-endian; for example, 300 gives 0x2C, 0x01.
				try { P1 = D.StrToInt32(TextBoxSendPar.Text); }
				catch { P1 = 0; }
				ParamBuf[0] = 1; // Filtertyp1
				ParamBuf[1] = (byte)(P1 & 0xFF);
				ParamBuf[2] = (byte)((P1 >> 8) & 0xFF);
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if ((CbxSendCommand.SelectedIndex + 1) == (int)DM.tAction.aFilterRead)
			{
				ParamBuf[0] = 1; // Filtertyp1
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize);
			}
			else if (DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize > 0)
			{
				try { P1 = D.StrToInt32(TextBoxSendPar.Text); }
				catch { P1 = 0; }
				ParamBuf[0] = (byte)(P1 & 0xFF);
				ParamBuf[1] = (byte)((P1 >> 8) & 0xFF);
				ParamBuf[2] = (byte)((P1 >> 16) & 0xFF);
				ParamBuf[3] = (byte)((P1 >> 24) & 0xFF);
				DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), ParamBuf, (DM.aActionDef[CbxSendCommand.SelectedIndex + 1].ParamSize));
			}
			else DM.AddNextParamAction((DM.tAction)(CbxSendCommand.SelectedIndex + 1), null, 0);
		}

		// Messwerttabelle Füllen
		public void DataGridRefresh()
		{
			// Rebinds and refreshes the grid, then reapplies fixed column widths. This assumes the
			// grid has at least six columns.
			DataGrid.ItemsSource = D.LstMesswerte;
			DataGrid.Items.Refresh();
			DataGrid.Columns[0].Width = 34;
			DataGrid.Columns[1].Width = 25;
			DataGrid.Columns[2].Width = 25;
			DataGrid.Columns[3].Width = 118;
			DataGrid.Columns[4].Width = 25;
			DataGrid.Columns[5].Width = 118;
		}

		/// <summary>
		/// After the refresh, the grid scrolls to its first row if the list is not empty.
		/// DataGridAutoSelected is set in either case.
		/// </summary>
		public void DataGridRefreshAndPosItem0()
		{
			DataGridRefresh();
			if (D.LstMesswerte.Count > 0)
			{
				DataGrid.ScrollIntoView(DataGrid.Items[0]);
			}
			DataGridAutoSelected = true;
		}

		/// <summary>
		/// Asks for confirmation by case. With more than one row selected it shows the count. With
		/// one row selected it asks only if that row was scrolled out of view, otherwise it deletes
		/// without asking. With nothing selected and more than one value, it briefly selects all
		/// rows while asking. With nothing selected and a single value, res stays Yes and the list
		/// is cleared without a prompt.
		/// </summary>
		private void DeleteMesswerte()
		{
			int SelLen = DataGrid.SelectedItems.Count;
			System.Windows.MessageBoxResult res = System.Windows.MessageBoxResult.Yes;
			if (SelLen > 1) res = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, SelLen + " " + LblMsgMesswerteLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No, System.Windows.MessageBoxOptions.None);
			else if (SelLen == 1)
			{
				if (!D.DataGridRowVisble(DataGrid, DataGrid.SelectedIndex))
				{
					DataGrid.ScrollIntoView(DataGrid.SelectedItems[0]);
					res = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgMesswertLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No, System.Windows.MessageBoxOptions.None);
				}
			}

			if (D.LstMesswerte.Count > 1) if (SelLen == 0)
				{
					DataGrid.SelectAll();
					res = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgAlleMesswerteLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No, System.Windows.MessageBoxOptions.None);
					DataGrid.UnselectAll();
				}

			if (res == System.Windows.MessageBoxResult.Yes)
			{
				if (res == System.Windows.MessageBoxResult.Yes)
				{
					// Without a selection the whole list is cleared and the zero points are reset.
					if (SelLen == 0)
					{ D.LstMesswerte.Clear(); D.ResetNullpunkte(); }
					else
					{
						// Each selected item's position in the grid's Items is used as the index
						// into D.LstMesswerte. If the list ends up empty, the zero points are
						// reset, as in the clear case.
						for (int i = 0; i < SelLen; i++) D.LstMesswerte.RemoveAt(DataGrid.Items.IndexOf(DataGrid.SelectedItems[i]));
						if (D.LstMesswerte.Count == 0) D.ResetNullpunkte();
					}
				}
			}
			// The list is saved, the grid refreshed and the buttons updated whatever the answer
			// was.
			D.SaveLstMesswerte(true);
			DataGrid.Items.Refresh();
			CtrlButtonsEnabled();
		}

		// Demomode
		private void DataGridDemoFill()
		{
			// Demo filling calls the button handlers directly with a null sender.
			RoutedEventArgs e = new RoutedEventArgs();
			// Datengrid Auffüllen mit fiktiven Werten
			ButtonBohrung_Click(null, e);     // 1,21
			ButtonBohrung_Click(null, e);     // 2,22
			ButtonAntastungOben_Click(null, e);// 3,23
			ButtonAntastungUnten_Click(null, e);// 4,24
			ButtonAntastungUnten_Click(null, e);// 5,25
			ButtonWelle_Click(null, e);       // 6,26
			ButtonAntastungUnten_Click(null, e);// 7,27
			ButtonAntastungOben_Click(null, e);// 8,28
			ButtonAntastungUnten_Click(null, e);// 9,29
			ButtonAntastungUnten_Click(null, e);// 10,30
			ButtonWelle_Click(null, e);       // 11,31
			ButtonAntastungUnten_Click(null, e);// 12,32
			ButtonAntastungOben_Click(null, e);// 13,33
			ButtonAntastungUnten_Click(null, e);// 14,34
			ButtonAntastungUnten_Click(null, e);// 15,35
			ButtonWelle_Click(null, e);       // 16,36
			ButtonAntastungUnten_Click(null, e);// 17,37
		}

		public void CtrlButtonsEnabled()
		{
			// Abbruch is enabled when values exist, a sequence is running, or StartTimeOutCtrl is
			// set. Ok is enabled only during a running probing sequence.
			ButtonAbbruch.IsEnabled = ((D.LstMesswerte.Count > 0) || !Abl.Ready()) || StartTimeOutCtrl;
			ButtonOk.IsEnabled = !Abl.Ready() && Abl.AntastAblauf();

			// Button Distanzberechnung
			bool BerechnungMöglich = false;
			// Distance, symmetry and cone calculation need two selected values. Neither may be of
			// a type in the excluded list, both must share a zero-point type of at least -2 (so
			// computed values marked -5 are excluded), and neither may be a 2D value.
			if (D.LstMesswerte.Count > 1)
			{
				int RowL, RowR;
				string SL, SR;
				int iL, iR;
				if (D.GetSelectedMesswertBerechnungsIdxsAndIdsAndValues(out RowL, out RowR, out SL, out SR, out iL, out iR))
				{
					if ((D.MesswertTypIsElementOf(D.LstMesswerte[RowL].MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtNone_, D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtWinkel, D.tMesswertTyp.mtKegelWinkel_, D.tMesswertTyp.mtAlpha, D.tMesswertTyp.mtXVal, D.tMesswertTyp.mtGeradheit, D.tMesswertTyp.mtXMin, D.tMesswertTyp.mtXMax, D.tMesswertTyp.mtRechtwink, D.tMesswertTyp.mtLz, D.tMesswertTyp.mtUSB }) == false) &&
					(D.MesswertTypIsElementOf(D.LstMesswerte[RowR].MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtNone_, D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtWinkel, D.tMesswertTyp.mtKegelWinkel_, D.tMesswertTyp.mtAlpha, D.tMesswertTyp.mtXVal, D.tMesswertTyp.mtGeradheit, D.tMesswertTyp.mtXMin, D.tMesswertTyp.mtXMax, D.tMesswertTyp.mtRechtwink, D.tMesswertTyp.mtLz, D.tMesswertTyp.mtUSB }) == false) &&
					(D.LstMesswerte[RowL].NullpunktTyp == D.LstMesswerte[RowR].NullpunktTyp) &&
					(D.LstMesswerte[RowL].NullpunktTyp >= -2) && (D.LstMesswerte[RowR].NullpunktTyp >= -2) &&
					(D.LstMesswerte[RowL].b2D == false) && (D.LstMesswerte[RowR].b2D == false))
						BerechnungMöglich = true;
				}
			}
			ButtonDistanzberechnung.IsEnabled = BerechnungMöglich;
			ButtonSymmetrieberechnung.IsEnabled = BerechnungMöglich;
			ButtonKonusWinkelmessung.IsEnabled = BerechnungMöglich;
		}

		/// <summary>
		/// Sets both display modes, shows the formatted value above and the extended value below,
		/// then loops on DoEvents until Abl.AbhebenReady. The caller is held there while the UI
		/// stays responsive.
		/// </summary>
		private void NeuMesswertanzeige(Messwert Mw, D.tWertAnzeigeOben wao, D.tWertAnzeigeUnten wau)
		{
			D.WertAnzeigeOben = wao;
			WertAnzeigeOben(wao);
			D.WertAnzeigeUnten = wau;
			WertAnzeigeUnten(wau);

			LblInValOben.Content = DM.RohToMesswertTypString(D.tSendDest.Grid, Mw.MesswertTyp, Mw.iValueZ1, D.Einheit, Mw.NullpunktTyp);
			LblInValUnten.Content = DM.RohToUnitString(Mw.iValueExt1) + " ";

			while (!Abl.AbhebenReady())
			{
				D.DoEvents();
			};
		}


		// Neuen Messwert Rechnen und Speichern
		public void AddMesswert(Messwert Mw, D.tWertAnzeigeOben WaO, D.tWertAnzeigeUnten WaU)
		{
			// The type images are looked up by the enum value, so both image arrays must cover
			// every tMesswertTyp.
			DataGrid.UnselectAll();
			Mw.Image1 = D.aMesswertTypImage1[(int)Mw.MesswertTyp];
			Mw.Image2 = D.aMesswertTypImage2[(int)Mw.MesswertTyp];

			// Auto-chain stores each value relative to the previous chain base and marks it as
			// computed (-5). The raw value is captured before the subtraction so it can become the
			// next base. Example: base 1000, new raw value 1500, stored 500, new base 1500.
			// Distance and USB values are also offset but leave the base unchanged.
			if (D.AutoKette)
			{
				int LastMesswertvalue = D.AutoKetteLastValue;
				if (!D.MesswertTypIsElementOf(Mw.MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtUSB })) 
				{ 
					LastMesswertvalue = Mw.iValueZ1; 
				}
				Mw.iValueZ1 = Mw.iValueZ1 - D.AutoKetteLastValue;
				Mw.NullpunktTyp = -5; // Errechnet
				Mw.ImageNull = "";
				D.AutoKetteLastValue = LastMesswertvalue;
			}

			// aktualise Messwertanzeige
			NeuMesswertanzeige(Mw, WaO, WaU);

			// With auto-distance on, the value is only stored, not sent. For types other than
			// distance and USB, AddMesswertAutoDistanz then runs. Otherwise
			// MesswertSpeichernUndSenden stores and sends.
			if (D.AutoDistanz)
			{
				D.MesswertSpeichern(Mw);
				if (!D.MesswertTypIsElementOf(Mw.MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtUSB }))
				{
					AddMesswertAutoDistanz();// AutoDistanz bei Neuemsswert
				}
			}
			else D.MesswertSpeichernUndSenden(Mw);

			// The grid is repositioned to item 0, buttons are re-evaluated, and the list is saved
			// with false (DeleteMesswerte passes true).
			DataGridRefreshAndPosItem0();
			CtrlButtonsEnabled();
			D.DoEvents();
			D.SaveLstMesswerte(false);
		}

		// Distanzberechnung zweier ausgewählter Messwerten
		private void ButtonDistanzberechnung_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			int AbsDist, RowL, RowR;
			string SL, SR;
			int iL, iR;
			// Returns silently when no valid pair is selected. Otherwise the result is the
			// absolute difference of the two values: iL = 2500, iR = 1000 gives 1500.
			if (D.GetSelectedMesswertBerechnungsIdxsAndIdsAndValues(out RowL, out RowR, out SL, out SR, out iL, out iR))
			{
				AbsDist = iR - iL;
				if (AbsDist < 0) { AbsDist *= -1; }
			}
			else
				return;

			// The result is marked computed (-5), which keeps it out of further two-value
			// calculations. int.MaxValue serves as the extended value, and the comment records
			// both source ids, as in "[SL/SR]".
			Messwert Mw = new Messwert();
			Mw.MesswertTyp = D.tMesswertTyp.mtDistanz;
			Mw.NullpunktTyp = -5; // Errechnet
			Mw.ImageNull = "";
			Mw.iId = D.NextMesswertId();
			Mw.iValueZ1 = AbsDist;
			Mw.iValueExt1 = int.MaxValue;
			Mw.Comment = "[" + SL + "/" + SR + "]";
			AddMesswert(Mw, D.tWertAnzeigeOben.waDistanz, D.tWertAnzeigeUnten.waNone);
		}

		// Symetrieberechnung Distanz zweier Wertpaare
		private void ButtonSymmetrieberechnung_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			int Symmetriewert, RowL, RowR;
			string SL, SR;
			int iL, iR;
			if (D.GetSelectedMesswertBerechnungsIdxsAndIdsAndValues(out RowL, out RowR, out SL, out SR, out iL, out iR))
			{
				// Symmetry uses the device-related values, not the iL/iR returned by the
				// selection. Integer division truncates toward zero: 3 and 4 give 3, and -3 and -4
				// give -3.
				iL = D.LstMesswerte[RowL].iValueZ1Gerätebezogen;
				iR = D.LstMesswerte[RowR].iValueZ1Gerätebezogen;
				Symmetriewert = (iL + iR) / 2;
			}
			else
				return;

			Messwert Mw = new Messwert();
			Mw.MesswertTyp = D.tMesswertTyp.mtSymmetrie;
			// Unlike a distance, the result takes the currently active zero-point type and image.
			Mw.NullpunktTyp = D.NullpunktTyp();
			Mw.ImageNull = D.ImageNull();
			Mw.iId = D.NextMesswertId();
			Mw.iValueZ1 = Symmetriewert;
			Mw.iValueExt1 = int.MaxValue;
			Mw.Comment = "[" + SL + "/" + SR + "]";
			AddMesswert(Mw, D.tWertAnzeigeOben.waSymmetrie, D.tWertAnzeigeUnten.waNone);
		}

		/// <summary>
		/// Turns off whichever of the three exclusive modes is active, restores its inactive icon
		/// and re-enables all three buttons. If none is active, nothing changes.
		/// </summary>
		private void ResetNullpunktAutoKette()
		{
			if (D.NullpunktLetzterMesswert)
			{
				D.NullpunktLetzterMesswert = false; ButtonNullpunktLetzterMesswert.Background = ImageNullpunktLetzterMesswertInaktiv.OpacityMask;
				ButtonNullpunktLetzterMesswert.IsEnabled = true;
				ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true;
			}
			if (D.AutoDistanz) { D.AutoDistanz = false; ButtonAutoDistanz.Background = ImageAutoDistanzInaktiv.OpacityMask; ButtonNullpunktLetzterMesswert.IsEnabled = true; ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true; }
			if (D.AutoKette) { D.AutoKette = false; ButtonAutoKette.Background = App.AppWindow.ImageAutoKetteInaktiv.OpacityMask; ButtonNullpunktLetzterMesswert.IsEnabled = true; ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true; }
		}

		// Letzer Messwert wird zum Nullpunkt gesetzt
		private void ButtonNullpunktLetzterMesswert_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			// Toggles the mode. Enabling requires a non-empty list whose item 0 is neither a
			// distance nor USB, and a successful GetMesswertIdAndValue. The id, value and
			// upper/lower flag of that item are stored, the other two modes are cleared, and their
			// buttons are disabled.
			if (D.NullpunktLetzterMesswert)
			{
				D.NullpunktLetzterMesswert = false;
				ButtonNullpunktLetzterMesswert.Background = ImageNullpunktLetzterMesswertInaktiv.OpacityMask;
				ButtonNullpunktLetzterMesswert.IsEnabled = true;
				ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true;
			}
			else
			{
				if ((D.LstMesswerte.Count > 0) && (!D.MesswertTypIsElementOf(D.LstMesswerte[0].MesswertTyp, new List<D.tMesswertTyp>() { D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtUSB })))
				{
					int Id, Value;bool Oben;
					if (D.GetMesswertIdAndValue(0, out Id, out Value, out Oben))
					{
						D.NullpunktLetzterMesswert = true;
						D.NullpunktLetzterMesswertId = Id;
						D.NullpunktLetzterMesswertValue = Value;
						D.NullpunktLetzterMesswertOben = Oben;
						D.AutoDistanz = false; D.AutoKette = false;
						ButtonNullpunktLetzterMesswert.Background = ImageNullpunktLetzterMesswertAktiv.OpacityMask;
						ButtonAutoDistanz.Background = ImageAutoDistanzInaktiv.OpacityMask; ButtonAutoKette.Background = ImageAutoKetteInaktiv.OpacityMask;
						ButtonNullpunktLetzterMesswert.IsEnabled = true;
						ButtonAutoDistanz.IsEnabled = false; ButtonAutoKette.IsEnabled = false;
					}
				}
			}
		}

		// Automatische Distanzrechnung beim Antasten ein/aus
		public void ButtonAutoDistanz_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			// Switching off re-enables all three buttons. Switching on clears the other two modes
			// and disables their buttons, while this button stays enabled so it can be turned off
			// again.
			if (D.AutoDistanz)
			{
				D.AutoDistanz = false;
				ButtonAutoDistanz.Background = ImageAutoDistanzInaktiv.OpacityMask;
				ButtonNullpunktLetzterMesswert.IsEnabled = true;
				ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true;
			}
			else
			{
				D.NullpunktLetzterMesswert = false;
				D.AutoDistanz = true;
				D.AutoKette = false;
				ButtonNullpunktLetzterMesswert.Background = ImageNullpunktLetzterMesswertInaktiv.OpacityMask;
				ButtonAutoDistanz.Background = ImageAutoDistanzAktiv.OpacityMask;
				ButtonAutoKette.Background = ImageAutoKetteInaktiv.OpacityMask;
				ButtonNullpunktLetzterMesswert.IsEnabled = false;
				ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = false;
			}
		}

		// AutoKette ein/aus
		public void ButtonAutoKette_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			bool LastMesswertOk = false;
			// Switching on needs a value from D.FindLastPosMesswertIdx01 to serve as the chain
			// base in AutoKetteLastValue. If no index is found or its value cannot be read, all
			// flags and buttons stay as they were.
			if (D.AutoKette)
			{
				D.AutoKette = false;
				ButtonAutoKette.Background = App.AppWindow.ImageAutoKetteInaktiv.OpacityMask;
				ButtonNullpunktLetzterMesswert.IsEnabled = true;
				ButtonAutoDistanz.IsEnabled = true; ButtonAutoKette.IsEnabled = true;
			}
			else
			{
				int Index = D.FindLastPosMesswertIdx01();
				if (Index >= 0)
				{
					int Id, Value;
					bool Oben;
					if (D.GetMesswertIdAndValue(Index, out Id, out Value, out Oben))
					{
						D.AutoKetteLastValue = Value;
						LastMesswertOk = true;
					}
				}
				if (LastMesswertOk)
				{
					D.NullpunktLetzterMesswert = false;
					D.AutoDistanz = false;
					D.AutoKette = true;
					ButtonNullpunktLetzterMesswert.Background = App.AppWindow.ImageNullpunktLetzterMesswertInaktiv.OpacityMask;
					ButtonAutoDistanz.Background = App.AppWindow.ImageAutoDistanzInaktiv.OpacityMask;
					ButtonAutoKette.Background = App.AppWindow.ImageAutoKetteAktiv.OpacityMask;
					ButtonNullpunktLetzterMesswert.IsEnabled = false;
					ButtonAutoDistanz.IsEnabled = false; ButtonAutoKette.IsEnabled = true;
				}
			}
		}
	}
}
