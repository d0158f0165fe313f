/*
 * Runs a table of correction or calibration rows: each row pairs a reference value with a probed
 * raw measurement, and the page records, views, edits, saves and exports them. Init sets the mode
 * from Kalib, Durchführen and FactCust, and loads or seeds the rows that LstK returns. In
 * recording mode a probe button calls MessStart, and NeuMesswert later stores the probed position
 * in the selected row. After an in-tolerance result, the 3-second TimerStep moves to the next row
 * through NextStep. Edits go through CanvasEingabe: three linked text boxes are recalculated in
 * TextBox_LostFocus and written back by EnterDelegate. The host calls HandleOk or HandleCancel,
 * then CloseOk or CloseCancel, which save, reload or export the rows and restore the resolution
 * and user-correction settings captured at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DS = _817_WPF.DataSend;
using WPFMessageBox;

namespace _817_WPF
{
	/// <summary>
	/// Interaktionslogik für PageZKorrektur.xaml
	/// </summary>
	public partial class PageZKorrektur : Page
	{
		/// <summary>
		/// Created only in Init when Durchführen is true and null otherwise, so each use outside
		/// its own Tick handler is guarded by Durchführen.
		/// </summary>
		private DispatcherTimer TimerStep;
		/// <summary>
		/// Holds the label's original foreground so that red out-of-tolerance highlighting can be
		/// reverted.
		/// </summary>
		public Brush LblStdColor;
		/// <summary>
		/// Row being edited: StartEdit sets it and EnterDelegate reads it, then re-finds it after
		/// sorting.
		/// </summary>
		public static int EditIndex;
		/// <summary>
		/// The box that last committed a change; TextBox_LostFocus keeps that value fixed and
		/// derives the third. StartEdit resets it to null.
		/// </summary>
		public static TextBox LastChangedTextBox;

		/// <summary>
		/// Menu captured at construction; HandleOk and HandleCancel write it back into D.CallMenü
		/// when the page may close.
		/// </summary>
		private D.tMenü CallMenü = D.CallMenü;
		/// <summary>
		/// Index of the row receiving the next measurement; it follows the grid selection.
		/// </summary>
		public int MessIdx = 0;
		/// <summary>
		/// Zero-based run number of a DAkkS series, shown as LaufIdx + 1 of D.KalibMwCnt and used
		/// to index iKalibEinzelMessValsRoh.
		/// </summary>
		public int LaufIdx = 0;
		/// <summary>
		/// Raw position probed at row 0; later positions are stored relative to it, so row 0 always
		/// reads 0.
		/// </summary>
		public int NullVal = 0;
		private bool IgnoreMouseUp = false;
		private int TestCnt = 0;

		public PageZKorrektur()
		{
			InitializeComponent();
			DataGrid.EnableColumnVirtualization = true;
			DataGrid.EnableRowVirtualization = true;

			CanvasTexte.Visibility = Visibility.Hidden;
			CanvasEingabe.Visibility = Visibility.Hidden;
			Thickness tMargin = CanvasEingabe.Margin;
			tMargin.Left = 0;
			CanvasEingabe.Margin = tMargin;

			DataGrid.CanUserAddRows = false;
			// OK stays disabled until CtrlOkEnabled, StartEdit or a deletion turns it on.
			App.AppWindow.ButtonOk.IsEnabled = false;
			LblStdColor = LblMessVal.Foreground;

			tMargin = DataGrid.Margin;
			double d = tMargin.Top;
			tMargin.Left = 174;
			DataGrid.Margin = tMargin;

			// Each value button sits 18 units above its text box; ButtonWert_Click shows the
			// hidden box when its button is pressed.
			Canvas.SetTop(ButtonRefWert, Canvas.GetTop(TextBoxRefWert) - 18);
			Canvas.SetTop(ButtonMessWert, Canvas.GetTop(TextBoxMessWert) - 18);
			Canvas.SetTop(ButtonAbw, Canvas.GetTop(TextBoxAbw) - 18);

			TextBoxRefWert.Visibility = Visibility.Hidden;
			TextBoxMessWert.Visibility = Visibility.Hidden;
			TextBoxAbw.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// The setter goes through Dispatcher.Invoke, so other threads can set it; the getter reads
		/// the label directly and must run on the UI thread.
		/// </summary>
		internal String Status
		{
			get { return LblHeader.Content.ToString(); }
			set
			{
				this.Dispatcher.Invoke(
				 new Action(() => { LblHeader.Content = value; }));
			}
		}

		/// <summary>
		/// Every method reads the rows through this call, so the static Kalib and FactCust decide
		/// which list is shown. Before Init, the defaults (false, 0) select DM.LstZKorr[0].
		/// </summary>
		static List<ZKorrZeile> LstK()
		{
			if (Kalib)
				return DM.LstKalib;
			else
				return DM.LstZKorr[FactCust];
		}

		/// <summary>
		/// Must run before the page is used: it sets the static mode flags and creates TimerStep
		/// when recording. New only matters for a customer table outside probe calibration.
		/// </summary>
		public void Init(bool kalib, bool durchführen, byte factCust, bool New)
		{
			Kalib = kalib;
			Durchführen = durchführen;
			FactCust = factCust;

			// The factory table forces this resolution; CloseOk and CloseCancel restore
			// AuflösungMem.
			if (FactCust == 0)
				D.Auflösung = D.tAuflösung.a0001;

			// Starts from the value saved at construction, then removes the Z part: akZ becomes
			// akNone and akZX becomes akX.
			D.AnwenderKorrektur = AnwenderKorrekturMem;

			if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akZ)
				D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;

			if (D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX)
				D.AnwenderKorrektur = D.tAnwenderKorrektur.akX;

			if (Durchführen)
			{
				if (Kalib)
				{
					LblHeader.Content = LblHeaderKalib.Content.ToString();
					LblKorrValTxt.Content = LblTxtAbwVal.Content.ToString();
				}
				else
				{
					if (FactCust == 1)
						LblHeader.Content = LblHeaderKorrwerte.Content.ToString();
					else
						LblHeader.Content = LblHeaderKorrwerteAufnehmen.Content.ToString();

					LblKorrValTxt.Content = LblTxtKorrVal.Content.ToString();
					LblWiederholTxt.Visibility = Visibility.Hidden;
					LblWiederhol.Visibility = Visibility.Hidden;

					// While correction values are being recorded, user correction is fully
					// switched off.
					D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
					if (FactCust == 0)
					{
						// For the factory table, requests aLenCorrOff then aLenCorrState. Both
						// close paths request aLenCorrOn and aLenCorrState when D.WerksKorrektur
						// is set.
						if (DM.KorrState)
						{
							DM.AddNextAction(DM.tAction.aLenCorrOff);
							DM.AddNextAction(DM.tAction.aLenCorrState);
						}
					}
				}

				App.AppWindow.ButtonTasterkalibrierung.IsEnabled = true;

				// One-shot delay: NeuMesswert starts it after an in-tolerance result, and
				// TimerStep_Tick stops it before calling NextStep.
				TimerStep = new DispatcherTimer();
				TimerStep.Tick += TimerStep_Tick;
				TimerStep.Interval = new TimeSpan(0, 0, 0, 3, 0);

				if (D.CallMenü == D.tMenü.mTasterKalib)
				{
					if (KalibDAkkS())
					{
						TxtDAkkS();
					}
					else
					{
						BorderAnweisung.Visibility = Visibility.Hidden;
						if (LstK().Count > 0)
						{
							DataGrid.ScrollIntoView(DataGrid.Items[0]);
							DataGrid.SelectedIndex = 0;
						}
					}
					
				}
				else
				{
					if (FactCust == 1)
					{
						// A new customer table is emptied and seeded with one row: reference 0,
						// not yet measured (int.MaxValue).
						if (New)
						{
							LstK().Clear();
							LstK().Add(new ZKorrZeile() { dblRefValInUnit = 0, iMessValRoh = int.MaxValue });
						}
						else
						{ }
						DataGrid.SelectedIndex = 0;
						EnableEditButtons(true);
					}
					else
						LoadRefFile();
				}

				// In recording mode the grid moves down to top 571 with height 247.
				Thickness tMargin = DataGrid.Margin;
				double d = tMargin.Top;
				tMargin.Top = 571;
				DataGrid.Margin = tMargin;
				DataGrid.Height = 247;

				CtrlOkEnabled();
				DataGridRefresh();

				if (D.CallMenü != D.tMenü.mTasterKalib)
				{
					BorderAnweisung.Visibility = Visibility.Visible;
					LblAnweisung.Content = LblTxtTasterEinmessen.Content.ToString();
				}
			}
			else
			{
				// View-only mode: probing and stepping back are disabled, so rows cannot be
				// measured.
				BorderAnweisung.Visibility = Visibility.Hidden;
				if (Kalib)
				{
					LblHeader.Content = LblHeaderKalibShow.Content.ToString();
					LblKorrValTxt.Content = LblTxtAbwVal.Content.ToString();
				}
				else
				{
					LblHeader.Content = LblHeaderKorrwerte.Content.ToString();
					LblKorrValTxt.Content = LblTxtKorrVal.Content.ToString();
					LblWiederholTxt.Visibility = Visibility.Hidden;
					LblWiederhol.Visibility = Visibility.Hidden;
				}
				System.Windows.Media.Color c = (ButtonU4.Background as System.Windows.Media.SolidColorBrush).Color;
				ButtonAntastungOben.IsEnabled = false;
				ButtonAntastungUnten.IsEnabled = false;
				ButtonZurück.IsEnabled = false;
				DataGridRefresh();
			}
			CtrlEditButtonsEnabled();
			ListReadedZCorrFacts();
		}

		/// <summary>
		/// In plain viewing of correction values, the header gets D.sDateKorr in parentheses;
		/// CloseOk updates that date when the factory table is saved.
		/// </summary>
		public void ListReadedZCorrFacts()
		{
			if (!Durchführen && !Kalib)
			{
				LblHeader.Content = LblHeaderKorrwerte.Content.ToString() + " (" + D.sDateKorr + ")";
				ButtonAdd.IsEnabled = true;
				ButtonDel.IsEnabled = true;
				ButtonEdit.IsEnabled = true;
				CtrlEditButtonsEnabled();
			}
			DataGridRefresh();
			DataGrid.SelectedIndex = 0;
		}

		/// <summary>
		/// Returns true only when the page may close. Cancel works in layers: first it closes an
		/// open input canvas, then it stops a pending measurement, and only after that it leaves.
		/// </summary>
		public bool HandleCancel()
		{
			if (CanvasEingabe.Visibility == Visibility.Visible)
			{
				CanvasEingabe.Visibility = Visibility.Hidden;
				D.HideNumTast();
				if (IsNewListEntry)
				{
					IsNewListEntry = false;
					// A row added by ButtonAdd is still the last one here, because sorting happens
					// only in EnterDelegate, so removing the last row undoes the add.
					LstK().RemoveAt(LstK().Count - 1);
					DataGridRefresh();
				}
				EnableEditButtons(true);

				// OK is disabled again only if nothing was edited in this session.
				if (!KorrEdited)
					App.AppWindow.ButtonOk.IsEnabled = false;

				return false;
			}
			else if (Measuring)
			{
				Measuring = false;
				return false;
			}
			else
			{
				D.CallMenü = CallMenü;
				return true;
			}
		}

		/// <summary>
		/// Like HandleCancel, returns true only when the page may close. An open input canvas is
		/// committed through EnterDelegate first.
		/// </summary>
		public bool HandleOk()
		{
			if (CanvasEingabe.Visibility == Visibility.Visible)
			{
				D.HideNumTast();
				EnterDelegate();
				if (IsNewListEntry)
				{
					IsNewListEntry = false;
					// If the last row's raw reference still holds the int.MaxValue marker after
					// committing, it is dropped.
					if (LstK()[LstK().Count - 1].iRefValRoh == int.MaxValue)
					{
						LstK().RemoveAt(LstK().Count - 1);
						DataGridRefresh();
					}
				}
				EnableEditButtons(true);
				return false;
			}
			else
			{
				if (!Kalib)
				{
					// An incomplete correction table asks the user first. On Yes, each unmeasured
					// row gets measured = reference (zero deviation) and a machine position
					// shifted from row 0 by the measurement difference. Example: row 0 at position
					// 1000 with measurement 0, row i with reference 5000 → measurement 5000,
					// position 6000.
					if (!AllPointsMeasured())
					{
						MessageBoxResult r = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgKorrBeenden.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, System.Windows.MessageBoxOptions.None);
						if (r == MessageBoxResult.Yes)
						{
							for (int i = 0; i < LstK().Count; i++)
							{
								if (LstK()[i].iMessValRoh == int.MaxValue)
								{
									LstK()[i].iMessValRoh = LstK()[i].iRefValRoh;
									LstK()[i].iMaschinenPosRoh = (LstK()[0].iMaschinenPosRoh + (LstK()[i].iMessValRoh - LstK()[0].iMessValRoh));
								}
							}
							D.CallMenü = CallMenü;
							return true;
						}
						// On No, false is returned and the page stays open.
						return r == MessageBoxResult.Yes;
					}
				}
				else
				{

				}
				D.CallMenü = CallMenü;
				return true;
			}
		}

		/// <summary>
		/// Discards the session: restores the saved settings, and reloads the binary file (or
		/// clears the factory list) only when something was recorded or edited.
		/// </summary>
		public void CloseCancel()
		{
			if (Durchführen) TimerStep.Stop();
			D.Auflösung = AuflösungMem;
			D.AnwenderKorrektur = AnwenderKorrekturMem;

			if (!Kalib && Durchführen && D.WerksKorrektur)
			{
				DM.AddNextAction(DM.tAction.aLenCorrOn);
				DM.AddNextAction(DM.tAction.aLenCorrState);
			}
			if (FactCust == 1)
			{
				if (Durchführen || KorrEdited)
				{
					if (Kalib)
						F.LoadLstKalibBinData(D.KalibBinFileName);
					else
						F.LoadLstZKorrBinData_(FactCust, D.ZKorrCustBinFileName);
				}
			}
			else
			{
				if (Durchführen || KorrEdited)
				{
					if (Kalib)
						F.LoadLstKalibBinData(D.KalibBinFileName);
					else
						DM.LstZKorr[0].Clear();
				}
			}
		}

		/// <summary>
		/// Always writes the active list to its binary file first. Text export, and for the factory
		/// table the date stamp and DM.SendZKorrData, follow only when rows were recorded or
		/// edited.
		/// </summary>
		public void CloseOk()
		{
			if (Durchführen) TimerStep.Stop();
			if (Kalib)
			{
				F.SaveLstKalibBinData(D.KalibBinFileName);
			}
			else
			{
				string Filename;
				if (FactCust == 1) Filename = D.ZKorrCustBinFileName; else Filename = D.ZKorrFactBinFileName;
				F.SaveLstZKorrBinData_(FactCust, Filename);
			}

			if (Durchführen || KorrEdited)
			{
				if (Kalib)
				{
					ExportKalibTxtFile();
				}
				else
				{
					if (FactCust == 0)
					{
						// Stores today's date in the short date pattern ("d") of the current
						// culture.
						D.sDateKorr = DateTime.Now.ToString("d");
						DM.SendZKorrData(false);
						if (Durchführen && D.WerksKorrektur)
						{
							DM.AddNextAction(DM.tAction.aLenCorrOn);
							DM.AddNextAction(DM.tAction.aLenCorrState);
						}
					}
					ExportKorrTxtFile(FactCust);
				}
			}
			D.Auflösung = AuflösungMem;
			D.AnwenderKorrektur = AnwenderKorrekturMem;
		}

		/// <summary>
		/// OK needs at least two measured rows, and every measured row must be within
		/// D.MaxKorrAbweichungRoh unless D.Demo is set. Example: max 20, deviations 3 and 50 → OK
		/// disabled. Probe calibration is offered only while no row is measured.
		/// </summary>
		private void CtrlOkEnabled()
		{
			int Cnt = 0;
			bool ok = true;
			for (int i = 0; i < LstK().Count; i++)
			{
				if (LstK()[i].iMessValRoh != int.MaxValue)
				{
					Cnt++;
					if (Math.Abs(LstK()[i].iMessValRoh - LstK()[i].iRefValRoh) > D.MaxKorrAbweichungRoh)
						ok = false;
				}
			}
			App.AppWindow.ButtonOk.IsEnabled = (Cnt > 1) && (ok || D.Demo);

			App.AppWindow.ButtonTasterkalibrierung.IsEnabled = (Cnt == 0);
		}

		public void Reset()
		{
			if (KalibDAkkS())
			{
				TxtDAkkS();
			}
			else
			{
				BorderAnweisung.Visibility = Visibility.Hidden;
				LblAnweisung.Content = null;
			}
		}

		/// <summary>
		/// An empty list counts as fully measured.
		/// </summary>
		private bool AllPointsMeasured()
		{
			for (int i = 0; i < LstK().Count; i++)
			{
				if (LstK()[i].iMessValRoh == int.MaxValue)
				{
					return false;
				}
			}
			return true;
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			Translate.TranslateChildControls(this, 0);
		}

		/// <summary>
		/// DAkkS series mode applies only to calibration with D.KalibDAkkS equal to 1.
		/// </summary>
		public bool KalibDAkkS()
		{
			return (Kalib && D.KalibDAkkS == 1);
		}

		/// <summary>
		/// Shows the run counter, e.g. LaufIdx 1 with D.KalibMwCnt 5 gives "2/5".
		/// </summary>
		public void TxtDAkkS()
		{
			BorderAnweisung.Visibility = Visibility.Visible;
			LblAnweisung.Content = LblTxtDAkkS.Content.ToString() + " " + (LaufIdx + 1).ToString() + "/" + D.KalibMwCnt.ToString();
		}

		/// <summary>
		/// Live display during a measurement: row 0 shows the position via DM.RohPosToUnitString.
		/// Other rows show the offset from NullVal plus D.TasterOffsetPlusDurchmesser for the
		/// current travel direction.
		/// </summary>
		public void ShowMassstab()
		{
			if (Measuring)
			{
				if (MessIdx == 0)
				{
					LblMessVal.Content = DM.RohPosToUnitString(true, Abl.AktPos, Abl.FährtAufwärts, -1);
				}
				else
				{
					int aktPos = Abl.AktPos - NullVal + D.TasterOffsetPlusDurchmesser(Abl.FährtAufwärts, false);
					LblMessVal.Content = DM.RohToUnitString(aktPos);
				}
			}
		}

		/// <summary>
		/// Receives the raw probed position for row MessIdx. Row 0 sets NullVal, so p = MessPos −
		/// NullVal. Example: row 0 at 120000 → NullVal 120000; a row probed at 170000 gives p
		/// 50000, and with reference 50010 the deviation is −10.
		/// </summary>
		public void NeuMesswert(int MessPos)
		{
			Measuring = false;
			if (MessIdx == 0) NullVal = MessPos;
			int lp, abw;
			int p = MessPos - NullVal;
			LblMessVal.Content = DM.RohPosToUnitString(false, p, false, -1);
			abw = p - LstK()[MessIdx].iRefValRoh;
			LblKorrVal.Content = DM.RohToUnitString(abw);
			// An out-of-tolerance result sets AbwZuGross, turns the labels red and does not start
			// TimerStep, so the table does not advance on its own.
			if (Math.Abs(abw) > D.MaxKorrAbweichungRoh)
			{
				BorderAnweisung.Visibility = Visibility.Visible;
				BorderAnweisung.Visibility = Visibility.Visible;
				LblAnweisung.Content = LblTxtAbwZuGross.Content.ToString();
				AbwZuGross = true;
				LblMessVal.Foreground = Brushes.Red;
				LblKorrVal.Foreground = Brushes.Red;
			}
			else
			{
				if (KalibDAkkS())
				{
					TxtDAkkS();
				}
				else
				{
					BorderAnweisung.Visibility = Visibility.Hidden;
				}
				LblMessVal.Foreground = LblStdColor;
				LblKorrVal.Foreground = LblStdColor;
			}

			LstK()[MessIdx].iMessValRoh = p;

			// In live-feed mode over MarCom USB, the displayed value is sent with its unit in
			// lower case and a carriage return; positive values get a leading "+".
			if (D.DataModus == D.tDataModus.dmLifeFeed)
				if (Kalib || FactCust == 0)
					if (D.DataVerbindung == D.tDataVerbindung.dvMarComUSB)
					{
						String sMessValInMmOrInch = LblMessVal.Content.ToString();
						sMessValInMmOrInch = sMessValInMmOrInch + " " + D.aLabelEinheit[(int)D.Einheit].ToLower() + "\r";
						if (p > 0) sMessValInMmOrInch = "+" + sMessValInMmOrInch;
						DS.StringSendenMarcomUSB(sMessValInMmOrInch);
					}

			// In a DAkkS series, only this run's slot is written and the later runs' slots are
			// reset. Otherwise calibration copies up to 10 probe positions relative to NullVal,
			// and correction mode clears all 10.
			if (KalibDAkkS())
			{
				LstK()[MessIdx].iKalibEinzelMessValsRoh[LaufIdx] = p;
				for (lp = LaufIdx + 1; lp < 10; lp++)
				{
					LstK()[MessIdx].iKalibEinzelMessValsRoh[lp] = int.MaxValue;
				}
			}
			else
			{
				for (lp = 0; lp < 10; lp++)
				{
					if (Kalib)
					{
						if (Abl.aAntastPos[lp] != int.MaxValue)
							LstK()[MessIdx].iKalibEinzelMessValsRoh[lp] = Abl.aAntastPos[lp] - NullVal;
						else
							LstK()[MessIdx].iKalibEinzelMessValsRoh[lp] = int.MaxValue;
					}
					else
						LstK()[MessIdx].iKalibEinzelMessValsRoh[lp] = int.MaxValue;
				}
			}
			LstK()[MessIdx].iMaschinenPosRoh = Abl.AntastMaschinenPos;

			LblWiederhol.Content = LstK()[MessIdx].WiederholbarkeitInUnitStr.Trim(D.charsToTrim);

			// Keeps calling D.DoEvents until Abl.AbhebenReady() returns true, so this method
			// blocks without freezing the UI.
			do
			{
				D.DoEvents();
			}
			while (!Abl.AbhebenReady());

			DataGridRefreshAndPos(MessIdx);
			CtrlOkEnabled();
			// Auto-advance starts only for an in-tolerance result during recording.
			if (Math.Abs(abw) <= D.MaxKorrAbweichungRoh)
				if (Durchführen) TimerStep.Start();
		}

		/// <summary>
		/// Rebinds ItemsSource to whatever LstK currently returns, then takes the column headers
		/// from the page's label texts and sets fixed widths. In DAkkS mode, columns 1 and 2 are
		/// bound to the multi-run string properties.
		/// </summary>
		public void DataGridRefresh()
		{
			DataGrid.Columns[0].Header = LblRefValTxt.Content;
			DataGrid.Columns[1].Header = LblMessValTxt.Content;
			DataGrid.Columns[2].Header = LblKorrValTxt.Content;
			DataGrid.ItemsSource = LstK();
			DataGrid.Items.Refresh();
			DataGrid.Columns[0].Width = 114;
			DataGrid.Columns[1].Width = 114;
			DataGrid.Columns[2].Width = 114;

			if (KalibDAkkS())
			{
				DataGridTextColumn ColMess = (DataGridTextColumn)DataGrid.Columns[1];
				ColMess.Binding = new Binding("KalibMessValsInMmStrCR");

				DataGridTextColumn ColKorr = (DataGridTextColumn)DataGrid.Columns[2];
				ColKorr.Binding = new Binding("KalibKorrValsInMmStrCR");
			}
		}

		/// <summary>
		/// An Idx of int.MaxValue refreshes without changing the selection.
		/// </summary>
		public void DataGridRefreshAndPos(int Idx)
		{
			DataGridRefresh();
			if (Idx == int.MaxValue) return;
			if (Idx < LstK().Count)
			{
				DataGrid.ScrollIntoView(DataGrid.Items[Idx]);
			}
			DataGrid.SelectedIndex = Idx;
		}

		/// <summary>
		/// Clears the selection on each press unless D.ShowHelp returns true.
		/// </summary>
		private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			DataGrid.UnselectAll();
		}

		public void TimerStep_Tick(object sender, EventArgs e)
		{
			TimerStep.Stop();
			NextStep();
		}

		/// <summary>
		/// After an out-of-tolerance result it only clears the flag and stays on the row for a
		/// re-probe. Otherwise it moves to the next row, or at the last row of a DAkkS run it
		/// starts the next run at row 0. Example: D.KalibMwCnt 3 gives runs 0 to 2; after the last
		/// row of run 2 nothing changes.
		/// </summary>
		private void NextStep()
		{
			if (AbwZuGross)
			{
				 AbwZuGross = false;
			}
			else
			{
				AbwZuGross = false;
				if (MessIdx < LstK().Count - 1)
				{
					MessIdx++;
					DataGrid.SelectedIndex = MessIdx;
					DataGrid.ScrollIntoView(DataGrid.Items[MessIdx]);
				}
				else
				{
					if (KalibDAkkS())
					{
						if (LaufIdx < D.KalibMwCnt - 1)
						{
							LaufIdx++;
							MessIdx = 0;
							DataGrid.SelectedIndex = MessIdx;
							DataGrid.ScrollIntoView(DataGrid.Items[MessIdx]);
						}
					}
				}
			}
		}

		public void LoadRefFile()
		{
			string FileName = D.CommonDataPath + "\\Referenzwerte.TXT";
			LstK().Clear();

			if (File.Exists(FileName))
			{
				int Zeile = 0;
				double d;
				string s;
				StreamReader SR = new StreamReader(FileName);
				System.Globalization.NumberFormatInfo NumberFormatInfo = new System.Globalization.NumberFormatInfo();
				NumberFormatInfo.NumberDecimalSeparator = ".";
				bool DecSepOk = false;
				bool MesswertMax = false;
				while ((s = SR.ReadLine()) != null && !MesswertMax)
				{
					Zeile++;
					if (Zeile >= 4 && (Zeile % 2 == 0 || Kalib))
					{
						try
						{
							if (s.Trim(D.charsToTrim) != "")
							{
								if (!DecSepOk)
								{
									if (s.Contains(NumberFormatInfo.NumberDecimalSeparator))
									{
										DecSepOk = true;
									}
									else
									{
										if (NumberFormatInfo.NumberDecimalSeparator == ".")
											NumberFormatInfo.NumberDecimalSeparator = ",";
										else
											NumberFormatInfo.NumberDecimalSeparator = ".";
										if (s.Contains(NumberFormatInfo.NumberDecimalSeparator))
										{
											DecSepOk = true;
										}
									}
								}

								d = D.StrToDouble(s);

								if (d > (int)D.aArticleNo[(int)D.ArticleNo].Mess_mm)
									MesswertMax = true;
								else
								{
									LstK().Add(new ZKorrZeile() { dblRefValInUnit = d, iMessValRoh = int.MaxValue });
									LstK()[LstK().Count - 1].ResetMessVals();
								}
							}
						}
						catch
						{ }
					}
				}
				DataGridRefresh();
				CtrlOkEnabled();
				if (LstK().Count > 0)
					DataGrid.ScrollIntoView(DataGrid.Items[0]);
				DataGrid.SelectedIndex = 0;
				SR.Close();
			}
			else
			{
				// The list was cleared above, so a missing file always shows the message and
				// navigates to the service menu.
				if (LstK().Count == 0)
				{
					WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblTxtRefImport.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
					App.AppWindow.NavigateToMenü(D.tMenü.mMenüService, false);
				}
			}
		}

		/// <summary>
		/// Overwrites a tab-separated file with one line per row: reference, measurement and
		/// correction in units, raw machine position, raw correction. Customer data goes to
		/// D.MessDataPath, factory data to D.CommonDataPath.
		/// </summary>
		public void ExportKorrTxtFile(byte FactCust)
		{
			char[] TrimS = new char[] { ' ' };
			string s, fn;
			if (FactCust == 1) fn = D.MessDataPath; else fn = D.CommonDataPath;
			if (FactCust == 1) fn += "\\KorrZ_Cust.txt"; else fn += "\\KorrZ_Fact.txt";
			StreamWriter Datei = new StreamWriter(fn);

			for (int i = 0; i < DM.LstZKorr[FactCust].Count; i++)
			{
				s = DM.LstZKorr[FactCust][i].RefValInUnitStr + "\t" +
					DM.LstZKorr[FactCust][i].MessValInUnitStr + "\t" +
					DM.LstZKorr[FactCust][i].KorrValInUnitStr + "\t" +
					DM.LstZKorr[FactCust][i].iMaschinenPosRoh.ToString() + "\t" +
					DM.LstZKorr[FactCust][i].KorrValRohStr;
				Datei.WriteLine(s);
			}
			Datei.Close();
		}

		/// <summary>
		/// Writes D.KalibFileName + ".TXT" with a header line and column titles. DAkkS output has a
		/// Measuring/Deviation pair per run plus Range; otherwise it has Measuring 1..n, then one
		/// Deviation and Range.
		/// </summary>
		public void ExportKalibTxtFile()
		{
			char[] TrimS = new char[] { ' ' };
			string s, fn;
			fn = D.KalibFileName + ".TXT";


			StreamWriter Datei = new StreamWriter(D.CommonDataPath + "\\" + fn);

			String Rem1 = "Calibration\t";

			if (D.KalibDAkkS == 1)
				Rem1 += "DAkkS";
			else
				Rem1 += "Company Standard";

			D.ExportFileWriteHeader(Datei, Rem1, D.DateStrInFile(DateTime.Now));

			s = "Reference\t";
			if (D.KalibDAkkS > 0)
			{
				for (int i = 0; i < D.KalibMwCnt; i++)
				{
					s += "Measuring " + (i + 1).ToString() + "\tDeviation" + (i+1).ToString() + "\t";
				}
				s += "Range";
				Datei.WriteLine(s);

				for (int i = 0; i < DM.LstKalib.Count; i++)
				{
					s = DM.LstKalib[i].RefValInUnitStr.Trim(D.charsToTrim) + "\t" +
						DM.LstKalib[i].KalibDAkksResultsInUnitStr + "\t" +
						DM.LstKalib[i].WiederholbarkeitInUnitStr.Trim(D.charsToTrim);
					Datei.WriteLine(s);
				}
			}
			else
			{
				for (int i = 0; i < D.KalibMwCnt; i++)
				{
					s += "Measuring " + (i + 1).ToString() + "\t";
				}
				s += "Deviation\tRange";
				Datei.WriteLine(s);

				for (int i = 0; i < DM.LstKalib.Count; i++)
				{
					s = DM.LstKalib[i].RefValInUnitStr.Trim(D.charsToTrim) + "\t" +
						DM.LstKalib[i].KalibMessValsInUnitStr.Trim(D.charsToTrim) + "\t" +
						DM.LstKalib[i].KorrValInUnitStr.Trim(D.charsToTrim) + "\t" +
						DM.LstKalib[i].WiederholbarkeitInUnitStr.Trim(D.charsToTrim);
					Datei.WriteLine(s);
				}
			}

			Datei.Close();
		}

		/// <summary>
		/// Probing is allowed only in recording mode, on a row that has a reference. A row after
		/// row 0 is blocked until row 0 (in DAkkS: row 0 of the current run) is measured, because
		/// row 0 sets NullVal.
		/// </summary>
		private void EnableAntastButtons()
		{
			if (!Durchführen) return;

			int i;
			int Msc = 0;
			bool ok = true;

			if ((LstK().Count > 0) && DataGrid.SelectedIndex >= 0)
			{
				if (KalibDAkkS())
				{
					if ((DataGrid.SelectedIndex > 0) &&	(LstK()[0].iKalibEinzelMessValsRoh[LaufIdx] == int.MaxValue))
					{
						ButtonAntastungUnten.IsEnabled = false;
					}
					else
					{
						// Selecting row 0 in DAkkS blocks a re-probe when later rows of this run
						// are already measured. When that count equals D.KalibMwCnt and another
						// run remains, LaufIdx advances and probing is allowed.
						if (DataGrid.SelectedIndex == 0)
						{
							for (i = 1; i < LstK().Count; i++)
							{
								if (LstK()[i].iKalibEinzelMessValsRoh[LaufIdx] != int.MaxValue)
								{
									ok = false; Msc++;
								}
							}
							if (Msc == D.KalibMwCnt)
							{
								if (LaufIdx < D.KalibMwCnt - 1)
								{
									LaufIdx++;
									ok = true;
								}
							}
						}
						ButtonAntastungUnten.IsEnabled = ok && (LstK()[DataGrid.SelectedIndex].iRefValRoh != int.MaxValue);
					}
				}
				else
				{
					if ((DataGrid.SelectedIndex > 0) && (LstK()[0].iMessValRoh == int.MaxValue))
						ButtonAntastungUnten.IsEnabled = false;
					else
						ButtonAntastungUnten.IsEnabled = LstK()[DataGrid.SelectedIndex].iRefValRoh != int.MaxValue;
				}
			}
			else
			{
				ButtonAntastungUnten.IsEnabled = false;
			}
			// Both probe directions are always enabled or disabled together.
			ButtonAntastungOben.IsEnabled = ButtonAntastungUnten.IsEnabled;
		}
		/// <summary>
		/// A manual selection cancels a pending auto-advance, refreshes the value labels and moves
		/// MessIdx to the selected row. EnterDelegate calls it with null arguments, which the body
		/// does not read.
		/// </summary>
		private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			if (Durchführen)
			{
				if (TimerStep.IsEnabled)
				{
					TimerStep.Stop();
				}
				EnableAntastButtons();
			}

			if (DataGrid.SelectedIndex >= 0)
			{
				if (KalibDAkkS())
				{
					TxtDAkkS();
				}
				else
				{
					BorderAnweisung.Visibility = Visibility.Hidden;
				}
				AbwZuGross = false;
				LblRefVal.Content = LstK()[DataGrid.SelectedIndex].RefValInUnitStr.Trim(D.charsToTrim);
				LblMessVal.Content = LstK()[DataGrid.SelectedIndex].MessValInUnitStr.Trim(D.charsToTrim);
				LblKorrVal.Content = LstK()[DataGrid.SelectedIndex].KorrValInUnitStr.Trim(D.charsToTrim);
				LblWiederhol.Content = LstK()[DataGrid.SelectedIndex].WiederholbarkeitInUnitStr.Trim(D.charsToTrim);

				if (Math.Abs(LstK()[DataGrid.SelectedIndex].iKorrValRoh) > D.MaxKorrAbweichungRoh)
				{
					LblMessVal.Foreground = Brushes.Red;
					LblKorrVal.Foreground = Brushes.Red;
				}
				else
				{
					LblMessVal.Foreground = LblStdColor;
					LblKorrVal.Foreground = LblStdColor;
				} 
				MessIdx = DataGrid.SelectedIndex;
				
			}
		}

		/// <summary>
		/// If auto-advance is pending, the step is taken at once, so the measurement goes to the
		/// row selected after that step. It resets 30 entries of Abl.aAntastPos, of which
		/// NeuMesswert reads the first 10.
		/// </summary>
		private void MessStart()
		{
			App.AppWindow.ButtonTasterkalibrierung.IsEnabled = false;
			if (Durchführen)
				if (TimerStep.IsEnabled)
				{
					TimerStep.Stop();
					NextStep();
				}

			if (KalibDAkkS())
			{
				TxtDAkkS();
			}
			else
			{
				BorderAnweisung.Visibility = Visibility.Hidden;
			}
			Measuring = true;
			MessIdx = DataGrid.SelectedIndex;
			for (int i = 0; i < 30; i++) Abl.aAntastPos[i] = int.MaxValue;
			LblMessVal.Foreground = LblStdColor;
			LblKorrVal.Foreground = LblStdColor;
			LblKorrVal.Content = "";
			LblWiederhol.Content = "";
			DataGridRefreshAndPos(MessIdx);
		}

		/// <summary>
		/// Ignored while a measurement is running. Non-DAkkS calibration uses the Xmal task, every
		/// other mode a single probe; the task is set after MessStart.
		/// </summary>
		public void ButtonAntastungUnten_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (Measuring) return;
			MessStart();
			if (Kalib && D.KalibDAkkS != 1) Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUntenXmal; else Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUnten;
		}

		public void ButtonAntastungOben_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (Measuring) return;
			MessStart();
			if (Kalib && D.KalibDAkkS != 1) Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenObenXmal; else Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenOben;
		}

		/// <summary>
		/// The first press during a pending auto-advance only cancels it. After that, each press
		/// goes back one row; at row 0 of a DAkkS series it moves to the last row of the previous
		/// run.
		/// </summary>
		private void ButtonZurück_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (Durchführen)
				if (TimerStep.IsEnabled)
				{
					TimerStep.Stop();
					return;
				}

			if (MessIdx > 0)
			{
				MessIdx--;
				DataGrid.SelectedIndex = MessIdx;
				DataGrid.ScrollIntoView(DataGrid.Items[MessIdx]);
			}
			else
			{
				if (KalibDAkkS())
				{
					if (LaufIdx > 0)
					{
						LaufIdx--;
						MessIdx = LstK().Count - 1;
						DataGrid.SelectedIndex = MessIdx;
						DataGrid.ScrollIntoView(DataGrid.Items[MessIdx]);
					}
				}
			}
		}

		/// <summary>
		/// Marking the event handled stops the window from bouncing when touch scrolling reaches
		/// the end of the grid.
		/// </summary>
		private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// A row with both raw values set and a deviation beyond D.MaxKorrAbweichungRoh is painted
		/// red.
		/// </summary>
		private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			int i = e.Row.GetIndex();
			if ((i >= 0) && (i < LstK().Count))
				if ((LstK()[i].iMessValRoh != int.MaxValue) && (LstK()[i].iRefValRoh != int.MaxValue))
					if (Math.Abs(LstK()[i].iMessValRoh - LstK()[i].iRefValRoh) > D.MaxKorrAbweichungRoh)
					{
						e.Row.Background = Brushes.Red;
					}
		}

		private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
		{
			// Lookup for the source to be DataGridCell
			if (e.OriginalSource.GetType() == typeof(DataGridCell))
			{
				// Starts the Edit on the row;
				DataGrid grd = (DataGrid)sender;
				grd.BeginEdit(e);
			}
		}

		private void ButtonEdit_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (CanvasEingabe.Visibility == System.Windows.Visibility.Hidden)
			{
				IsNewListEntry = false;
				StartEdit();
			}
		}

		/// <summary>
		/// Works only when the list is not empty. It appends a row whose three raw values are
		/// int.MaxValue and flags it as new, so Cancel, or OK without a reference, can remove it
		/// again.
		/// </summary>
		private void ButtonAdd_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (CanvasEingabe.Visibility == System.Windows.Visibility.Hidden)
			{
				if (LstK().Count > 0)
				{
					IsNewListEntry = true;
					LstK().Add(new ZKorrZeile() { iMaschinenPosRoh = int.MaxValue, iRefValRoh = int.MaxValue, iMessValRoh = int.MaxValue });
					DataGridRefresh();
					DataGrid.SelectedIndex = LstK().Count - 1;
					StartEdit();
				}
			}
		}

		private void ButtonDel_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			// Row 0 cannot be deleted, since it is the zero point; any other deletion marks the
			// table edited and enables OK.
			if (DataGrid.SelectedIndex > 0)
			{
				LstK().RemoveAt(DataGrid.SelectedIndex);
				DataGridRefresh();
				CtrlEditButtonsEnabled();
				App.AppWindow.ButtonOk.IsEnabled = true;
				KorrEdited = true;
			}
		}

		/// <summary>
		/// All three Changed flags are set, so the first focus loss of each box recalculates. Only
		/// the reference box starts visible, with the numeric keypad attached, and EnterDelegate is
		/// registered as its commit.
		/// </summary>
		private void StartEdit()
		{
			if (DataGrid.SelectedIndex >= 0)
			{
				EditIndex = DataGrid.SelectedIndex;
				CanvasEingabe.Visibility = System.Windows.Visibility.Visible;
				TextBoxRefWert.Text = LstK()[DataGrid.SelectedIndex].RefValInUnitStr.Trim();
				TextBoxMessWert.Text = LstK()[DataGrid.SelectedIndex].MessValInUnitStr.Trim();
				TextBoxAbw.Text = LstK()[DataGrid.SelectedIndex].KorrValInUnitStr.Trim();
				ButtonRefWert.Content = TextBoxRefWert.Text;
				ButtonMessWert.Content = TextBoxMessWert.Text;
				ButtonAbw.Content = TextBoxAbw.Text;
				LastChangedTextBox = null;
				TextBoxRefWertChanged = true;
				TextBoxMessWertChanged = true;
				TextBoxAbwChanged = true;

				TextBoxRefWert.Visibility = Visibility.Visible;
				TextBoxMessWert.Visibility = Visibility.Hidden;
				TextBoxAbw.Visibility = Visibility.Hidden;

				D.ShowNumTast(90, 300, true, TextBoxRefWert);
				D.NT.SetEnterDelegate(EnterDelegate);
				App.AppWindow.ButtonOk.IsEnabled = true;
				EnableEditButtons(false);
			}
		}

		/// <summary>
		/// Builds a temporary row from the boxes. The machine position moves by the same amount as
		/// the measurement: pos + (new − old), taken from row 0 when the row has no position.
		/// Example: position 2000, measurement 500 → 520 gives 2020. An unparsable measurement
		/// gives int.MaxValue and keeps the position. Only a real change is copied back and sorted.
		/// The canvas is always hidden and true is returned.
		/// </summary>
		public bool EnterDelegate()
		{
			int iNew;
			ZKorrZeile item = new ZKorrZeile();
			try
			{
				item.RefValInUnitStr = TextBoxRefWert.Text;
				int iNewPos = int.MaxValue;
				try
				{
					iNew = DM.UnitToRoh(D.StrToDouble(TextBoxMessWert.Text));
					if (LstK()[EditIndex].iMaschinenPosRoh != int.MaxValue)
					{
						iNewPos =  (LstK()[EditIndex].iMaschinenPosRoh + (iNew - LstK()[EditIndex].iMessValRoh));
					}
					else
					{
						iNewPos = (LstK()[0].iMaschinenPosRoh + (iNew - LstK()[0].iMessValRoh));
					}
				}
				catch 
				{
					iNew = int.MaxValue;
					iNewPos = LstK()[EditIndex].iMaschinenPosRoh;
				}
				item.iMaschinenPosRoh = iNewPos;
				item.iMessValRoh = iNew;

				if ((item.dblRefValInUnit != LstK()[EditIndex].dblRefValInUnit) ||
					(item.iMessValRoh != LstK()[EditIndex].iMessValRoh) ||
					(item.iMaschinenPosRoh != LstK()[EditIndex].iMaschinenPosRoh))
				{
					KorrEdited = true;
					LstK()[EditIndex].dblRefValInUnit = item.dblRefValInUnit;
					LstK()[EditIndex].iMessValRoh = item.iMessValRoh;
					LstK()[EditIndex].iMaschinenPosRoh = item.iMaschinenPosRoh;

					LstK().OrderBy(o => o.iMaschinenPosRoh).ToList();
					// Sorts with the default comparer of ZKorrZeile, so EditIndex is found again
					// from the grid selection afterwards.
					LstK().Sort();
					DataGridRefresh();

					if (DataGrid.SelectedItems.Count == 1)
					{
						EditIndex = DataGrid.Items.IndexOf(DataGrid.SelectedItems[0]);
					}

					DataGrid.ScrollIntoView(DataGrid.Items[EditIndex]);
					DataGrid_SelectedCellsChanged(null, null);
				}
			}
			catch
			{
				iNew = int.MaxValue;
			}

			CanvasEingabe.Visibility = System.Windows.Visibility.Hidden;

			CtrlOkEnabled();
			return true;
		}

		private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		/// <summary>
		/// The key is handled according to D.PositionEditKeyDownHandled with the unit's flag and
		/// decimal count. Only the sender's box is then marked as changed.
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, D.bVkEinheit[(int)D.Einheit], D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
			TextBoxRefWertChanged = sender == TextBoxRefWert;
			TextBoxMessWertChanged = sender == TextBoxMessWert;
			TextBoxAbwChanged = sender == TextBoxAbw;
		}

		private void TextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			D.NT.TB = (TextBox)sender;
			IgnoreMouseUp = true;
		}

		private async void TextBoxSelectAllAsync(TextBox TextBox)
		{
			await System.Threading.Tasks.Task.Delay(300);
			TextBox.SelectAll();
		}

		private void TextBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// The three boxes are linked by Abw = Mess − Ref. When a changed box loses focus, the box
		/// last edited before it stays fixed and the remaining one is derived. Example: Ref 10.000,
		/// Mess 10.005 → Abw 0.005; changing Abw to 0.010 after Ref gives Mess 10.010. Ref and Mess
		/// are read with double.TryParse, which yields 0 on failure.
		/// </summary>
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			double dbRef, dbMess, dbKorr;

			if (sender == TextBoxRefWert)
			{
				if (TextBoxRefWertChanged)
				{
					double.TryParse(TextBoxRefWert.Text, out dbRef);
					if (LastChangedTextBox == TextBoxAbw)
					{
						double.TryParse(TextBoxAbw.Text, out dbKorr);
						dbMess = dbKorr + dbRef;
						TextBoxMessWert.Text = dbMess.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					else
					{
						double.TryParse(TextBoxMessWert.Text, out dbMess);
						dbKorr = dbMess - dbRef;
						TextBoxAbw.Text = dbKorr.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					TextBoxRefWertChanged = false;
					LastChangedTextBox = TextBoxRefWert;
				}
				TextBoxRefWert.Visibility = Visibility.Hidden;
			}

			if (sender == TextBoxMessWert)
			{
				if (TextBoxMessWertChanged)
				{
					double.TryParse(TextBoxMessWert.Text, out dbMess);
					if (LastChangedTextBox == TextBoxAbw)
					{
						double.TryParse(TextBoxAbw.Text, out dbKorr);
						dbRef = dbMess - dbKorr;
						TextBoxRefWert.Text = dbRef.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					else
					{
						double.TryParse(TextBoxRefWert.Text, out dbRef);
						dbKorr = dbMess - dbRef;
						TextBoxAbw.Text = dbKorr.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					TextBoxMessWertChanged = false;
					LastChangedTextBox = TextBoxMessWert;
				}
				TextBoxMessWert.Visibility = Visibility.Hidden;
			}

			if (sender == TextBoxAbw)
			{
				if (TextBoxAbwChanged)
				{
					dbKorr = D.StrToDouble(TextBoxAbw.Text);
					if (LastChangedTextBox == TextBoxRefWert)
					{
						dbRef = D.StrToDouble(TextBoxRefWert.Text);
						dbMess = dbKorr + dbRef;
						TextBoxMessWert.Text = dbMess.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					else
					{
						dbMess = D.StrToDouble(TextBoxMessWert.Text);
						dbRef = dbMess - dbKorr;
						TextBoxRefWert.Text = dbRef.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
					}
					TextBoxAbwChanged = false;
					LastChangedTextBox = TextBoxAbw;
				}
				TextBoxAbw.Visibility = Visibility.Hidden;
			}
			// The buttons always mirror the current box texts, including derived values.
			ButtonRefWert.Content = TextBoxRefWert.Text;
			ButtonMessWert.Content = TextBoxMessWert.Text;
			ButtonAbw.Content = TextBoxAbw.Text;
		}

		/// <summary>
		/// In customer mode or plain viewing, edit and delete apply only to a selected row after
		/// row 0.
		/// </summary>
		private void CtrlEditButtonsEnabled()
		{
			if (FactCust == 1 || !Durchführen && !Kalib)
			{
				if (DataGrid.SelectedItems.Count > 0)
				{
					ButtonEdit.IsEnabled = DataGrid.Items.IndexOf(DataGrid.SelectedItems[0]) > 0;
					ButtonDel.IsEnabled = ButtonEdit.IsEnabled;
				}
				else
				{
					ButtonEdit.IsEnabled = false;
					ButtonDel.IsEnabled = false;
				}
			}
		}

		/// <summary>
		/// Disabling turns off all three buttons; enabling re-applies the row-0 rule.
		/// </summary>
		private void EnableEditButtons(bool Enable)
		{
			ButtonEdit.IsEnabled = Enable;
			ButtonDel.IsEnabled = Enable;
			ButtonAdd.IsEnabled = Enable;
			if (Enable)
			{
				CtrlEditButtonsEnabled();
			}
		}
		private void DataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			CtrlEditButtonsEnabled();
		}
		/// <summary>
		/// Reveals the box under the pressed button and makes it the keypad's target. Moving focus
		/// triggers TextBox_LostFocus on the box that was active before.
		/// </summary>
		private void ButtonWert_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e)) return;
			if (sender == ButtonRefWert)
			{
				TextBoxRefWert.Visibility = Visibility.Visible;
				D.NT.TB = TextBoxRefWert;
			}
			if (sender == ButtonMessWert)
			{
				TextBoxMessWert.Visibility = Visibility.Visible;
				D.NT.TB = TextBoxMessWert;
			}
			if (sender == ButtonAbw)
			{
				TextBoxAbw.Visibility = Visibility.Visible;
				D.NT.TB = TextBoxAbw;
			}
			D.NT.TB.Focus();
			D.NT.TB.SelectAll();
		}

		private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (D.ShowHelp(sender, e)) { }
		}

		/// <summary>
		/// Each press shows a counter in the instruction label and increments it.
		/// </summary>
		private void ButtonO5_Click(object sender, RoutedEventArgs e)
		{
			LblAnweisung.Content = "Test " + TestCnt.ToString();
			TestCnt++;
		}

		/// <summary>
		/// These flags are static, so every page instance shares them and they outlive navigation.
		/// Init sets only Kalib, Durchführen and FactCust.
		/// </summary>
		private static bool Kalib = false;
		public static bool Durchführen = false;
		public static bool Measuring = false;
		public static byte FactCust = 0;
		/// <summary>
		/// Captured at construction, before Init changes D.Auflösung, and restored by both close
		/// paths.
		/// </summary>
		public D.tAuflösung AuflösungMem = D.Auflösung;
		public D.tAnwenderKorrektur AnwenderKorrekturMem = D.AnwenderKorrektur;
		public static bool AbwZuGross = false;
		public static bool TextBoxRefWertChanged = false;
		public static bool TextBoxMessWertChanged = false;
		public static bool TextBoxAbwChanged = false;
		/// <summary>
		/// Set by edits and deletions; it decides whether closing saves, exports or reloads.
		/// </summary>
		public static bool KorrEdited = false;
		public static bool IsNewListEntry = false;
	}
}
