/*
 * Lets the user set a base zero point by a timed probing run, or fill three zero-point slots and
 * one preset slot (index 3) from the measurement selected in the DataGrid. The constructor copies
 * the shared zero-point state from D into page fields, and the slot buttons, delete buttons and
 * canvases edit only those copies. HandleOk writes the copies back to D and fixes each
 * measurement's NullpunktTyp marker. HandleCancel discards them. The base run is different:
 * Timer_Tick writes its result straight into D once Abl reports ready. A slot holding int.MaxValue
 * counts as empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Threading;

// https://stackoverflow.com/questions/10199741/wpf-focus-stays-on-textbox-after-checking-the-focusable-property


namespace _817_WPF
{
    /// <summary>
    /// Interaktionslogik für PageNullpunkte.xaml
    /// </summary>
    public partial class PageNullpunkte : Page
    {
        [DllImport("user32", EntryPoint = "PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, int wparam, int lparam);

		/// <summary>
		/// naNull marks a running base probe that Timer_Tick polls; naPrEingabe marks an open
		/// preset entry on the numeric keypad. While either is set, the slot, canvas and delete
		/// handlers do nothing.
		/// </summary>
		public enum tNPAction
		{
			naNone = 0,
			naNull,
			naPrEingabe,
			EnumCount
		}

		public tNPAction NPAction = tNPAction.naNone;
		public tNPAction LastNPAction = tNPAction.naNone;
		public int NPStep = 0;
		public int NPSubStep = 0;
		public int TickCnt = 0;
		public int DemoPos = 0;

		/// <summary>
		/// Field initializers snapshot D when the page is built. The arrays are copied element by
		/// element, so edits here stay local until HandleOk assigns them back.
		/// </summary>
		public bool NullpunktSaved = D.NullpunktSaved;
		public int Nullpunkt = D.Nullpunkt;
		public int[] WNullpunkt = new int[] { D.WNullpunkt[0], D.WNullpunkt[1], D.WNullpunkt[2], D.WNullpunkt[3] };
		public bool[] WNullpunktOben = new bool[] { D.WNullpunktOben[0], D.WNullpunktOben[1], D.WNullpunktOben[2], D.WNullpunktOben[3] };
		public int Preset = D.Preset;
		public int[] WNullpunktId = new int[] { D.WNullpunktId[0], D.WNullpunktId[1], D.WNullpunktId[2], D.WNullpunktId[3] };
		public int WNullpunktIdx = D.WNullpunktIdx;
		/// <summary>
		/// Index in D.LstMesswerte of the measurement that was selected when a preset was entered.
		/// It stays -1 until PrEnterDelegate runs, and at -1 HandleOk leaves the preset marker
		/// alone.
		/// </summary>
		public int PresetMwIdx = -1;

		static DispatcherTimer TimerNP = new DispatcherTimer();  // Timer object

		public PageNullpunkte()
        {
            this.InitializeComponent();
			
			// A 10 ms interval makes Timer_Tick poll Abl about every 10 ms while a base probe
			// runs.
			TimerNP = new DispatcherTimer();
			TimerNP.Tick += new EventHandler(Timer_Tick);
			TimerNP.Interval = new TimeSpan(0, 0, 0, 0, 10);

			CtrlButtonsEnabled();
			ResetSelections();

			CanvasEingabe.Visibility = Visibility.Hidden;
			LabelNp1MwNr.Content = "";
			LabelNp1Mw.Content = "";
			ButtonNp1Delete.Visibility = Visibility.Hidden;
			LabelNp2MwNr.Content = "";
			LabelNp2Mw.Content = "";
			ButtonNp2Delete.Visibility = Visibility.Hidden;
			LabelNp3MwNr.Content = "";
			LabelNp3Mw.Content = "";
			ButtonNp3Delete.Visibility = Visibility.Hidden;
			LabelPrMwNr.Content = "";
			LabelPrMw.Content = "";
			ButtonPrDelete.Visibility = Visibility.Hidden;

			// Fill the labels only for slots that hold a value, and show the delete button only
			// there. The other slots stay blank, as set above.
			if (WNullpunkt[0] != int.MaxValue)
			{
				LabelNp1MwNr.Content = "/ " + WNullpunktId[0].ToString();
				LabelNp1Mw.Content = DM.RohToUnitString(WNullpunkt[0]);
				ButtonNp1Delete.Visibility = Visibility.Visible;
			}

			if (WNullpunkt[1] != int.MaxValue)
			{
				LabelNp2MwNr.Content = "/ " + WNullpunktId[1].ToString();
				LabelNp2Mw.Content = DM.RohToUnitString(WNullpunkt[1]);
				ButtonNp2Delete.Visibility = Visibility.Visible;
			}

			if (WNullpunkt[2] != int.MaxValue)
			{
				LabelNp3MwNr.Content = "/ " + WNullpunktId[2].ToString();
				LabelNp3Mw.Content = DM.RohToUnitString(WNullpunkt[2]);
				ButtonNp3Delete.Visibility = Visibility.Visible;
			}

			if (WNullpunkt[3] != int.MaxValue)  // Index 3 !
			{
				LabelPrMwNr.Content = "/ " + WNullpunktId[3].ToString();
				// The preset slot shows the entered Preset value, not the raw measurement stored
				// in WNullpunkt[3].
				LabelPrMw.Content = DM.RohToUnitString(Preset);
				ButtonPrDelete.Visibility = Visibility.Visible;
			}

			// Highlight the active slot. WNullpunktIdx of -1 matches no case, so every canvas
			// stays inactive.
			switch (WNullpunktIdx)
			{
				case 0:
					CanvasNp1.Background = D.BrushNpActive;
					break;

				case 1:
					CanvasNp2.Background = D.BrushNpActive;
					break;

				case 2:
					CanvasNp3.Background = D.BrushNpActive;
					break;

				case 3:
					CanvasPr.Background = D.BrushNpActive;
					break;
			}

			// With no measurements, or no saved zero point, the base probe starts at once, as if
			// the base button had been pressed. The sender is null here.
			if ((D.LstMesswerte.Count == 0) || (!D.NullpunktSaved))
			{
				ButtonNP_Basis_Click(null, new RoutedEventArgs());
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
            Translate.TranslateChildControls(this, 0);
		}

		public void CtrlButtonsEnabled()
		{
			// Antastvorgang kann nur einzeln ausgelöst werden
			bool Enable = false;

			// The buttons are enabled only when exactly one measurement is selected, its type is
			// in the list below, and its NullpunktTyp is at least -1.
			if (D.MesswerteSelectedCnt() == 1)
			{
				int sIdx = D.MesswertSelectedIdx();

				Enable = D.MesswertTypIsElementOf(D.LstMesswerte[sIdx].MesswertTyp, new List<D.tMesswertTyp> { 
						D.tMesswertTyp.mtSymmetrie, 
						D.tMesswertTyp.mtAntastenUnten, D.tMesswertTyp.mtAntastenOben, 
                        D.tMesswertTyp.mtBohrungOben, D.tMesswertTyp.mtBohrungUnten, D.tMesswertTyp.mtWelleVonUnten, D.tMesswertTyp.mtWelleVonOben,
                        D.tMesswertTyp.mtBohrungDurchm, D.tMesswertTyp.mtBohrungMitte, D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtNut,
                        D.tMesswertTyp.mtSteg
                }) && (D.LstMesswerte[sIdx].NullpunktTyp >= -1);
			}

			SetButtonsEnabled(Enable);
		}

		public void SetButtonsEnabled(bool Enab)
		{
			ButtonNP_01.IsEnabled = Enab;
			// Slots fill in order: slot 2 needs slot 1 filled, and slot 3 needs slots 1 and 2. The
			// preset button is not bound this way.
			ButtonNP_02.IsEnabled = Enab && (WNullpunkt[0] != int.MaxValue);
			ButtonNP_03.IsEnabled = Enab && (WNullpunkt[0] != int.MaxValue) && (WNullpunkt[1] != int.MaxValue);

			ButtonNP_PR.IsEnabled = Enab;
		}

		public bool HandleCancel()
		{
			App.AppWindow.DataGrid.Visibility = Visibility.Visible;
			D.HideNumTast();
			StopTimer();
			Abl.Abort();
			ButtonNP_Basis.IsEnabled = true;

			CanvasEingabe.Visibility = Visibility.Hidden;

			// Returns true only when no action was running. Otherwise it ends the running action
			// and returns false.
			if (NPAction == tNPAction.naNone)
			{
				return true;
			}
			else
			{
				NPAction = tNPAction.naNone;
				return false;
			}
		}

		public bool HandleOk()
		{
			bool DataGridRefrRequired = false;
			App.AppWindow.DataGrid.Visibility = Visibility.Visible;
			// NumTast-Eingabe beenden?
			if (CanvasEingabe.Visibility == Visibility.Visible)
			{
				D.HideNumTast();
				PrEnterDelegate();
				NPAction = tNPAction.naNone;
				return false;
			}

			D.NullpunktSaved = NullpunktSaved;
			D.Nullpunkt = Nullpunkt;
			// These are array assignments, so from here on D and this page share the same arrays.
			D.WNullpunkt = WNullpunkt;
			D.WNullpunktOben = WNullpunktOben;
			D.Preset = Preset;

			// The old preset id must be read before D.WNullpunktId is replaced on the next lines.
			// Read afterwards, it would give the new id.
			Int32 OldPresetId = D.WNullpunktId[3];

			D.WNullpunktId = WNullpunktId;
			D.WNullpunktIdx = WNullpunktIdx;

			// Markierung (NullpunktTyp = 3) ggf. auf eine andere Messung übernehmen
			if (PresetMwIdx >= 0)
			{
				// Move the preset marker (NullpunktTyp 3) from the previously linked measurement
				// to the newly selected one. This is skipped when both are the same measurement.
				int OldPresetMwIdx = D.MesswertIdGetIdx(OldPresetId);
				if (OldPresetMwIdx != PresetMwIdx)
				{
					if (OldPresetMwIdx >= 0)
                        D.LstMesswerte[OldPresetMwIdx].NullpunktTyp = -1;
					D.LstMesswerte[PresetMwIdx].NullpunktTyp = 3;
					DataGridRefrRequired = true;
				}
			}
			for (int i = 0; i < D.LstMesswerte.Count; i++)
			{
				// Any measurement whose NullpunktTyp points at a slot that is now empty loses its
				// marker and image. For example, NullpunktTyp 1 with D.WNullpunkt[1] ==
				// int.MaxValue becomes -1. This indexing needs NullpunktTyp to stay below 4.
				if ((D.LstMesswerte[i].NullpunktTyp >= 0) &&                    
					(D.WNullpunkt[D.LstMesswerte[i].NullpunktTyp] == int.MaxValue))
				{
					D.LstMesswerte[i].NullpunktTyp = -1;
					D.LstMesswerte[i].ImageNull = "";
					DataGridRefrRequired = true;
				}
				
			}
			// The grid is always refreshed, but the list is saved only when a marker actually
			// changed.
			App.AppWindow.DataGridRefresh();
			if (DataGridRefrRequired)
				D.SaveLstMesswerte(true);
			
			return true;
		}

		public void CloseCancel()
		{
			D.HideNumTast();
			Abl.Abort();
		}

		public void CloseOk()
		{
			D.HideNumTast();
		}

		public void StartTimer()
		{
			TimerNP.Start();
		}

		public void StopTimer()
		{
			TimerNP.Stop();
		}

		public void Reset()
		{
			NPAction = tNPAction.naNone;
			StopTimer();
		}

		public void ResetSelections()
		{
			CanvasNp1.Background = D.BrushNpInActive;
			CanvasNp2.Background = D.BrushNpInActive;
			CanvasNp3.Background = D.BrushNpInActive;
			CanvasPr.Background = D.BrushNpInActive;
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			TickCnt++;

			switch (NPAction)
			{
				case tNPAction.naNull:
					// Polled every tick until Abl reports the probe done. The probed AntastPos is
					// then added to the current zero point in D.
					if (Abl.Ready())
					{
						App.AppWindow.DataGrid.Visibility = Visibility.Visible;
						D.Nullpunkt = Abl.AntastPos + D.Nullpunkt;
						D.NullpunktSaved = true;

						// A new base zero point invalidates all four slots and their ids, and no
						// slot stays active.
						for (int i = 0; i < 4; i++)
						{
							D.WNullpunkt[i] = int.MaxValue;
							D.WNullpunktId[i] = 0;
						}
						D.WNullpunktIdx = -1;
						StopTimer();
						NPAction = tNPAction.naNone;

						PostMessage(App.AppWindowHandle, 0x83F2, 0, 0);
						App.AppWindow.NavigateToMenü(D.tMenü.mMain, true);
						PostMessage(App.AppWindowHandle, 0x800B, 0, 1);  // Anzeige obere Messgröße auf gespeicherten Nullpunkt setzen

						D.WertAnzeigeOben = D.tWertAnzeigeOben.waAntastenUnten;
						App.AppWindow.LblInValOben.Content = DM.RohToUnitString(0) + " ";

						// Button "Null" im Hauptmenü mit schwarzem Zeichen hinterlegen
						App.AppWindow.ButtonNullpunkte.Background = App.AppWindow.ImageNullpunktSchwarz.OpacityMask;
					}
					else
					{
						// In demo mode, DemoPos counts down by one per tick from 180 and stops at
						// 17. The posted value therefore runs from 17,900,000 on the first tick
						// down to 1,700,000, and then stays there.
						if (D.Demo)
						{
							if (DemoPos > 17) DemoPos--;
							PostMessage(App.AppWindowHandle, 0x83F2, 0, DemoPos * 100000);
						}
					}
					break;
			}
		}

		private void ButtonNP_Basis_Click(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e))
			{
				return;
			}

			// A second press while an action is running has no effect. All slot buttons are
			// disabled until the run ends or is cancelled.
			if (NPAction == tNPAction.naNone)
			{
				ButtonNP_Basis.IsEnabled = false;
				ButtonNP_01.IsEnabled = false;
				ButtonNP_02.IsEnabled = false;
				ButtonNP_03.IsEnabled = false;
				ButtonNP_PR.IsEnabled = false;

				NPStep = 1;
				NPSubStep = 1;
				// Reset runs before NPAction is set to naNull, because Reset itself clears
				// NPAction.
				Reset();
				NPAction = tNPAction.naNull;


				D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;					
				D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
				App.AppWindow.DataGrid.Visibility = Visibility.Hidden;
				Abl.NextAblauf = Abl.tAblauf.abAntastenUntenMitAbheben;
				PostMessage(App.AppWindowHandle, 0x8000, 0, 0);

				// Starting value for the demo countdown in Timer_Tick.
				DemoPos = 180;
				
				StartTimer();
			}
		}
		
		private void ButtonNP_X(object sender, RoutedEventArgs e)  // 1, 2, 3, PR
		{
			if (D.ShowHelp(sender, e))
			{
				return;
			}

			int sIdx = 0;  // kann auch 0 bedeuten, enthält im Erfolgsfall immer den Index des / eines in der Datagrid markierten Element(e)s
			int IdxX = 0;  // ist 0, 1, 2 oder 3. Beachte: WNullpunktIdx kann (-1, 0 (1.9.iger Code), 1, 2, oder 3) enthalten. 

			if (NPAction != tNPAction.naNone) return;

			ResetSelections();

			// Any sender other than the first three buttons is treated as the preset button, index
			// 3.
			if (sender == ButtonNP_01) IdxX = 0;
			else if (sender == ButtonNP_02) IdxX = 1;
			else if (sender == ButtonNP_03) IdxX = 2;
			else IdxX = 3;

			sIdx = D.MesswertSelectedIdx();

			WNullpunktIdx = IdxX;
			// Without a selected measurement, nothing is copied. The switch below then only shows
			// the slot's existing value and marks it active.
			if (sIdx >= 0)
			{
				WNullpunkt[IdxX] = D.LstMesswerte[sIdx].iValueZ1Gerätebezogen;
				WNullpunktId[IdxX] = D.LstMesswerte[sIdx].iId;
				WNullpunktOben[IdxX] = D.MwObenAngetastet(sIdx);
				// For the preset slot the grid selection is kept, because PrEnterDelegate later
				// reads it to set PresetMwIdx.
				if (IdxX < 3)   // Index 3 !
					App.AppWindow.DataGrid.UnselectAll();

				SetButtonsEnabled(false);
			}

			switch (IdxX)
			{
				case 0:
					LabelNp1MwNr.Content = "/ " + D.IdString(WNullpunktId[IdxX]);
					LabelNp1Mw.Content = DM.RohToUnitString(WNullpunkt[IdxX]);
					CanvasNp1.Background = D.BrushNpActive;
					ButtonNp1Delete.Visibility = Visibility.Visible;
					App.AppWindow.ButtonOk.IsEnabled = true;
					break;

				case 1:
					LabelNp2MwNr.Content = "/ " + D.IdString(WNullpunktId[IdxX]);
					LabelNp2Mw.Content = DM.RohToUnitString(WNullpunkt[IdxX]);
					CanvasNp2.Background = D.BrushNpActive;
					ButtonNp2Delete.Visibility = Visibility.Visible;
					App.AppWindow.ButtonOk.IsEnabled = true;
					break;

				case 2:
					LabelNp3MwNr.Content = "/ " + D.IdString(WNullpunktId[IdxX]);
					LabelNp3Mw.Content = DM.RohToUnitString(WNullpunkt[IdxX]);
					CanvasNp3.Background = D.BrushNpActive;
					ButtonNp3Delete.Visibility = Visibility.Visible;
					App.AppWindow.ButtonOk.IsEnabled = true;
					break;

				case 3:	// PR
					NPAction = tNPAction.naPrEingabe;

					// The preset opens the numeric keypad on TextBoxPr and registers
					// PrEnterDelegate as its enter handler. PreventFocusLost makes both
					// PreviewLostKeyboardFocus handlers block the focus from leaving the box.
					D.ShowNumTast(120, 750, true, TextBoxPr);
					D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(PrEnterDelegate));
					CanvasEingabe.Visibility = Visibility.Visible;
					TextBoxPr.Clear();
					TextBoxPr.Focus();
					D.PreventFocusLost = true;	

					// Blockade Anzeigen für NumTast aktivieren
					D.WertAnzeigeOben = D.tWertAnzeigeOben.waNone;					
					D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
					
					PostMessage(App.AppWindowHandle, 0x800A, 0, 0);
					break;
			}

			CtrlButtonsEnabled();
		}

		/// <summary>
		/// Reached from the keypad's enter key or from HandleOk. Any exception from parsing or unit
		/// conversion is swallowed. In that case Preset and the labels keep their previous values,
		/// the steps after the failing call are skipped, and the method still returns true.
		/// </summary>
		public bool PrEnterDelegate()
		{
			string St = TextBoxPr.Text;
			CanvasEingabe.Visibility = Visibility.Hidden;
			try
			{
				Preset = DM.UnitToRoh(D.StrToDouble(St));
				// This is -1 if nothing is selected, and then HandleOk does not move the preset
				// marker.
				PresetMwIdx = D.MesswertSelectedIdx();

				// Labels im Nullpunkt Menü aktivieren / markieren
				LabelPrMwNr.Content = "/ " + WNullpunktId[3].ToString();
				LabelPrMw.Content = DM.RohToUnitString(Preset);
				CanvasPr.Background = D.BrushNpActive;
				ButtonPrDelete.Visibility = Visibility.Visible;

				App.AppWindow.DataGrid.UnselectAll();  // Markierung im DataGrid löschen
				App.AppWindow.DataGridRefresh();       // Aktivierte PR Messung markieren
				CtrlButtonsEnabled();                  // Buttons im NP Menü nach der Markierungslöschung im DataGrid aktualisieren

				// Anzeige oben auf Nullpunkt-Massstab setzen (dieser wird ggf. von der PR bstimmt)
				D.WertAnzeigeOben = D.tWertAnzeigeOben.waMassstab;						
				D.WertAnzeigeUnten = D.tWertAnzeigeUnten.waNone;
				App.AppWindow.WertAnzeigeOben(D.tWertAnzeigeOben.waNone);
				App.AppWindow.WertAnzeigeUnten(D.tWertAnzeigeUnten.waNone);
			}
			catch (System.Exception)
			{
			}
			return true;
		}

		private void NPx_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (D.ShowHelp(sender, e))
			{
				return;
			}

			if (NPAction != tNPAction.naNone) return;

			if (sender is Canvas)
			{
				Canvas S = sender as Canvas;

				// Clicking the active slot deactivates it and leaves no slot active. Clicking an
				// inactive slot activates it only if its value label is not empty, so empty slots
				// cannot become active.
				if (S.Background == D.BrushNpActive)
				{
					// Markierung zurücksetzen / Nullpunkt der ber. Messung löschen
					S.Background = D.BrushNpInActive;
					WNullpunktIdx = -1;
					App.AppWindow.ButtonOk.IsEnabled = true;
				}
				else
				{
					if ((sender == CanvasNp1) && ((string)LabelNp1Mw.Content != ""))
					{
						ResetSelections();
						S.Background = D.BrushNpActive;
						WNullpunktIdx = 0;
						App.AppWindow.ButtonOk.IsEnabled = true;
					}
					if ((sender == CanvasNp2) && ((string)LabelNp2Mw.Content != ""))
					{
						ResetSelections();
						S.Background = D.BrushNpActive; 
						WNullpunktIdx = 1;
						App.AppWindow.ButtonOk.IsEnabled = true;
					}
					if ((sender == CanvasNp3) && ((string)LabelNp3Mw.Content != ""))
					{
						ResetSelections();
						S.Background = D.BrushNpActive;
						WNullpunktIdx = 2;
						App.AppWindow.ButtonOk.IsEnabled = true;	
					}
					if ((sender == CanvasPr) && ((string)LabelPrMw.Content != ""))
					{
						ResetSelections();
						S.Background = D.BrushNpActive;
						WNullpunktIdx = 3;
						App.AppWindow.ButtonOk.IsEnabled = true;	
					}
				}
			}
		}

		private void ButtonNpXDeleteClick(object sender, RoutedEventArgs e)
		{
			if (D.ShowHelp(sender, e))
			{
				return;
			}

			if (NPAction != tNPAction.naNone) return;

			int IdxX = 0;

			App.AppWindow.ButtonOk.IsEnabled = true;

			if (sender == ButtonNp1Delete) IdxX = 0;
			else if (sender == ButtonNp2Delete) IdxX = 1;
			else if (sender == ButtonNp3Delete) IdxX = 2;
			else IdxX = 3;

			// Clearing a slot also clears the active index if that slot was active, so
			// WNullpunktIdx never points at an empty slot. CtrlButtonsEnabled then runs again, so
			// deleting slot 1 disables the buttons for slots 2 and 3.
			WNullpunkt[IdxX] = int.MaxValue;
			WNullpunktId[IdxX] = 0;
			if (WNullpunktIdx == IdxX)
				WNullpunktIdx = -1;

			switch (IdxX)
			{
				case 0:
					LabelNp1MwNr.Content = "";
					LabelNp1Mw.Content = "";
					CanvasNp1.Background = D.BrushNpInActive;
					ButtonNp1Delete.Visibility = Visibility.Hidden;
					break;

				case 1:
					LabelNp2MwNr.Content = "";
					LabelNp2Mw.Content = "";
					CanvasNp2.Background = D.BrushNpInActive;
					ButtonNp2Delete.Visibility = Visibility.Hidden;
					break;

				case 2:
					LabelNp3MwNr.Content = "";
					LabelNp3Mw.Content = "";
					CanvasNp3.Background = D.BrushNpInActive;
					ButtonNp3Delete.Visibility = Visibility.Hidden;
					break;

				case 3:
					LabelPrMwNr.Content = "";
					LabelPrMw.Content = "";
					CanvasPr.Background = D.BrushNpInActive;
					ButtonPrDelete.Visibility = Visibility.Hidden;
					break;
			}
			CtrlButtonsEnabled();
		}

		private void TextBoxPr_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Keeps the keyboard focus in the preset box while D.PreventFocusLost is set.
			e.Handled = D.PreventFocusLost;
		}

		private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			e.Handled = D.PreventFocusLost;
		}

		private void TextBoxPr_KeyDown(object sender, KeyEventArgs e)
		{
			// D.PositionEditKeyDownHandled decides whether the key is blocked. It gets the current
			// unit and that unit's decimal places from the active resolution table.
			e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, D.bVkEinheit[(int)D.Einheit], D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk);
		}

		private void TextBoxPr_KeyUp(object sender, KeyEventArgs e)
		{
			string S = TextBoxPr.Text;
			// Ok stays disabled while the preset box is empty.
			App.AppWindow.ButtonOk.IsEnabled = (S.Length > 0);
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Marked handled before the help check, so the click does not travel on to parent
			// elements.
			e.Handled = true;
			D.ShowHelp(sender, e);
		}
    }
}
