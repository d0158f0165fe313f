/*
 * Lets the user edit a set of measurement, calibration and device settings, each shown on a
 * button. Most values are copied into fields when the page is built, changed there by the click
 * handlers, and written back to D only in CloseOk, so nothing else sees them until then. The
 * hysteresis and sensor buttons change D directly, so CloseCancel restores those from saved
 * copies. HandleOk and HandleCancel first pass OK and Cancel to the active numeric entry, and
 * HandleOk also commits the serial and article numbers. Changed device values are queued as DM
 * actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.IO.Ports;
using System.Windows.Threading;


namespace _817_WPF
{
	/// <summary>
	/// Interaktionslogik für PageMenüTestParam.xaml
	/// </summary>
	public partial class PageMenüTestParam : Page
	{
		#region Lokale (Kopien von) Parameter
		/// <summary>
		/// Working copies taken from the matching D members when the page is constructed. Handlers
		/// change only these copies, and CloseOk writes them back, so any path that skips CloseOk
		/// drops the edits.
		/// </summary>
		D.tMwRate       MwRateLeerlauf  =D.MwRateLeerlauf;
		D.tMwRate       MwRateMessen    =D.MwRateMessen;
		D.tMiwMwCnt     MiwMwCnt        =D.MiwMwCnt;
		D.tAbheben_mm   Abheben_mm      =D.Abheben_mm;
		D.tAntastFakt   AntastFakt      =D.AntastFakt;
		int             KalibMwCnt      =D.KalibMwCnt;
		bool            MotorAnlassen   =D.MotorAnlassen;
		bool            FeinAntasten    =D.FeinAntasten;
		D.tAntastGeschw FeinAntastGeschw=D.FeinAntastGeschw;
		D.tDauerAntasten DauerAntasten  =D.DauerAntasten;
		bool            MesswerteSpeichern=D.MesswerteSpeichern;
		D.tQuickDeltaTime QuickDeltaTime=D.QuickDeltaTime;
		D.tQuickDeltaPos  QuickDeltaPos =D.QuickDeltaPos;
		/// <summary>
		/// Unlike the other fields, these keep the original values: the hysteresis and sensor
		/// buttons edit D.HellHyst, D.HellHystProz and D.HellSensorFast in place, and CloseCancel
		/// restores them from here.
		/// </summary>
		bool            HellHystMem     =D.HellHyst;
		int             HellHystProzMem =D.HellHystProz;
		bool            HellSensorFastMem =D.HellSensorFast;
		bool            DemoAblauf      =D.DemoAblauf;
		bool            DiagWin         =D.DiagWin;
		ushort          TempFaktor      =D.TempFaktor;
		/// <summary>
		/// A new array holding copies of both entries, so edits stay local until CloseOk compares
		/// each entry with D.TempOffset and writes back only those that differ.
		/// </summary>
		short[]         TempOffset      =new short[] {D.TempOffset[0],D.TempOffset[1]};
		bool            WerksKorrektur  =D.WerksKorrektur;
		uint            SerialNo        =D.SerialNo;
		D.tArticleNo    ArticleNo       =D.ArticleNo;
		byte            KalibDAkkS      =D.KalibDAkkS;
		/// <summary>
		/// Filled in Page_Loaded from the translated labels, and empty before that. ShowKalibArt
		/// shows one of them on ButtonKalibArt.
		/// </summary>
		string          sKalibWN        ="";
		string          sKalibDAkkS     ="";
		#endregion // Lokale (Kopien von) Parameter
		public PageMenüTestParam()
		{
			InitializeComponent();

			CanvasWerkzeug.Visibility=Visibility.Hidden;
			CanvasReserve.Visibility=Visibility.Hidden;
			ScrollViewer.Height=1120;

			// Each enum value is cast to int and used as an index into its label table, so every
			// table needs an entry for every value its click handler can reach.
			ButtonFeinAntastGeschw.Content=D.aAntastGeschw[(int)FeinAntastGeschw].Label;
			ButtonMessrateLeerlauf.Content=D.aMwRate[(int)MwRateLeerlauf].Label;
			ButtonMessrate.Content=D.aMwRate[(int)MwRateMessen].Label;
			ButtonMiwMwCnt.Content=D.aMiwMwCnt[(int)MiwMwCnt].Label;

			D.SetOkButton(ButtonFeinAntasten,FeinAntasten);
			D.SetOkButton(ButtonMotorAnlassen,MotorAnlassen);
			D.SetOkButton(ButtonMesswerteSpeichern,MesswerteSpeichern);

			ButtonAbhebenMm.Content=D.aAbheben_mm[(int)Abheben_mm].Label;
			ButtonAntastFakt.Content=D.aAntastFakt[(int)AntastFakt].Label;
			ButtonKalibMwCnt.Content=KalibMwCnt.ToString();
			LblMesszaehler.Content=D.MessZaehler.ToString();

			LblBoardId.Content=D.BoardID;
			LblNullpunkt.Content=D.Nullpunkt.ToString();
			LblTasterdurchmesser.Content=D.TasterDurchmesser.ToString();
			ButtonQuickDeltaTime.Content=D.aQuickDeltaTime[(int)QuickDeltaTime].Label_s;
			ButtonQuickDeltaPos.Content=D.aQuickDeltaPos[(int)QuickDeltaPos].Label_mm;
			// These buttons show D's values and not local copies, because their handlers edit D
			// directly.
			D.SetOkButton(ButtonHellHystSlct,D.HellHyst);
			ButtonHellHystValue.Content=D.HellHystProz.ToString()+" %";
			D.SetOkButton(ButtonHellSensor,D.HellSensorFast);
			D.SetOkButton(ButtonDemoAblauf,DemoAblauf);
			D.SetOkButton(ButtonDiag,DiagWin);
			// Ticks every 100 ms. The timer only runs between PreviewMouseDown and PreviewMouseUp
			// on the hysteresis value button.
			TimerVal.Tick+=new EventHandler(TimerVal_Tick);
			TimerVal.Interval=new TimeSpan(0,0,0,0,100);

			ButtonTempFaktor.Content=TempFaktor.ToString();
			// Offsets are stored in steps of 0.0625, so a stored 40 shows as 2.5. EnterDelegate
			// divides by 0.0625 to convert back.
			ButtonTempOffset0.Content=(TempOffset[0]*0.0625).ToString();
			TextBoxTempFaktor.Visibility=Visibility.Hidden;
			TextBoxTempOffset0.Visibility=Visibility.Hidden;
			D.SetOkButton(ButtonWerksKorrektur,WerksKorrektur);

			SerialNoChanged();
			TextBoxSerialNo.Visibility=Visibility.Hidden;
		}

		void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// The calibration label texts are read after TranslateChildControls, so the two
			// strings hold translated text. ShowKalibArt must run after they are set.
			Translate.TranslateChildControls(this,0);
			ButtonDauerAntasten.Content=D.aDauerAntasten[(int)DauerAntasten].Label;
			sKalibWN=LblTxtKalibWN.Content.ToString();
			sKalibDAkkS=LblTxtKalibDAkkS.Content.ToString();
			ShowKalibArt();
		}

		void ShowKalibArt()
		{
			// Any nonzero KalibDAkkS selects the DAkkS text, and zero selects the WN text.
			if(KalibDAkkS>0)ButtonKalibArt.Content=sKalibDAkkS;
			else ButtonKalibArt.Content=sKalibWN;
		}

		public bool HandleCancel()
		{
			// While a numeric entry is open, Cancel only closes it and runs its cancel delegate,
			// returning false. The result is true otherwise.
			if(D.NumTastActive)
			{
				D.HideNumTast();
				D.NT.HandleAndClearCancelDelegate();
				return false;
			}

			return true;
		}

		public bool HandleOk()
		{
			// While a numeric entry is open, OK only closes it and runs its enter delegate,
			// returning false. Otherwise the serial and article numbers are committed here and not
			// in CloseOk.
			if(D.NumTastActive)
			{
				D.HideNumTast();
				D.NT.HandleAndClearEnterDelegate();
				return false;
			}

			if(SerialNo!=D.SerialNo)
			{
				D.SerialNo=SerialNo;
				// Queued only when the value differs from D, so pressing OK without a change sends
				// nothing.
				DM.AddNextUIntAction(DM.tAction.aSetSerialNo,D.SerialNo);
			}

			 if(ArticleNo!=D.ArticleNo)
			{
				D.ArticleNo=ArticleNo;
				// The device gets the article number from the table entry (uiNumber), not the enum
				// index.
				DM.AddNextUIntAction(DM.tAction.aSetArticleNo,D.aArticleNo[(int)D.ArticleNo].uiNumber);
			}

			return true;
		}

		/// <summary>
		/// Only these three need restoring, because every other edit stays in the local fields.
		/// </summary>
		public void CloseCancel()
		{
			D.HellHyst=HellHystMem;
			D.HellHystProz=HellHystProzMem;
			D.HellSensorFast=HellSensorFastMem;
		}
		/// <summary>
		/// Copies all local edits back to D. Only the idle rate and the temperature values also
		/// queue DM actions, and only when they changed; MwRateMessen is only stored.
		/// </summary>
		public void CloseOk()
		{
			D.FeinAntastGeschw=FeinAntastGeschw;
			D.FeinAntasten=FeinAntasten;

			if(D.MwRateLeerlauf!=MwRateLeerlauf)
			{
				D.MwRateLeerlauf=MwRateLeerlauf;
				DM.AddNextParamAction(DM.tAction.aMeasure,new byte[] {D.aMwRate[(int)D.MwRateLeerlauf].Rate},1);
			}
			D.MwRateMessen=MwRateMessen;

			D.MiwMwCnt=MiwMwCnt;
			D.DauerAntasten=DauerAntasten;
			D.Abheben_mm=Abheben_mm;
			D.MotorAnlassen=MotorAnlassen;
			D.MesswerteSpeichern=MesswerteSpeichern;

			//			HellHyst wird schon in ToggleButton gesetzt

			D.AntastFakt=AntastFakt;
			D.KalibMwCnt=KalibMwCnt;
			D.QuickDeltaPos=QuickDeltaPos;
			D.QuickDeltaTime=QuickDeltaTime;
			D.DemoAblauf=DemoAblauf;
			D.DiagWin=DiagWin;
			D.WerksKorrektur=WerksKorrektur;
			D.KalibDAkkS=KalibDAkkS;

			if(TempFaktor!=D.TempFaktor)
			{
				D.TempFaktor=TempFaktor;
				// Sent low byte first: a factor of 0x1234 becomes {0x34, 0x12}.
				DM.AddNextParamAction(DM.tAction.aSetHeatCorrFact,new byte[] {(byte)(D.TempFaktor&0xff),(byte)((D.TempFaktor&0xff00)>>8)},2);
			}

			// Each offset is sent on its own, with channel byte b+1 (1 or 2) followed by the low
			// and high byte. For example, -16 on channel 1 becomes {1, 0xF0, 0xFF}.
			for(int b=0;b<2;b++)
			{
				if(TempOffset[b]!=D.TempOffset[b])
				{
					D.TempOffset[b]=TempOffset[b];
					DM.AddNextParamAction(DM.tAction.aSetHeatCorrOffs,new byte[] {(byte) (b+1), (byte)(D.TempOffset[b]&0xff),(byte)((D.TempOffset[b]&0xff00)>>8)},3);
				}
			}
		}

		public void SerialNoChanged()
		{
			// Any exception from the table lookup or formatting is swallowed, and both buttons
			// keep their previous content. Article 350 shows as "000000_350" and serial 1234 as
			// "00001234".
			try
			{
				ButtonArticleNo.Content=D.aArticleNo[(int)ArticleNo].uiNumber.ToString("000000_000");
				ButtonSerialNo.Content=SerialNo.ToString("00000000");
			}
			catch {}
		}

		private void ButtonMessrateLeerlauf_Click(object sender, RoutedEventArgs e)
		{
			// Every handler begins like this: when D.ShowHelp returns true, it returns without
			// changing any value.
			if(D.ShowHelp(sender,e))return;
			// Cycles the index: add one, and go back to mr20 once it reaches 3. The other cycling
			// handlers use the same pattern with their own bound and first value.
			MwRateLeerlauf=(D.tMwRate)((int)MwRateLeerlauf+1);
			if((int)MwRateLeerlauf>=3)MwRateLeerlauf=D.tMwRate.mr20;
			ButtonMessrateLeerlauf.Content=D.aMwRate[(int)MwRateLeerlauf].Label;
		}

		private void ButtonMessrate_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			MwRateMessen=(D.tMwRate)((int)MwRateMessen+1);
			if((int)MwRateMessen>=3)MwRateMessen=D.tMwRate.mr20;
			ButtonMessrate.Content=D.aMwRate[(int)MwRateMessen].Label;
		}

		private void ButtonMiwMwCnt_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			MiwMwCnt=(D.tMiwMwCnt)((int)MiwMwCnt+1);
			if((int)MiwMwCnt>=4)MiwMwCnt=D.tMiwMwCnt.mm10;
			ButtonMiwMwCnt.Content=D.aMiwMwCnt[(int)MiwMwCnt].Label;
		}

		private void ButtonDauerantasten_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			DauerAntasten=(D.tDauerAntasten)((int)DauerAntasten+1);
			if((int)DauerAntasten>=8)DauerAntasten=D.tDauerAntasten.daOff;
			ButtonDauerAntasten.Content=D.aDauerAntasten[(int)DauerAntasten].Label;
		}

		private void ButtonFeinAntasten_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonFeinAntasten,ref  FeinAntasten);
		}

		private void ButtonAntastGeschw_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			FeinAntastGeschw=(D.tAntastGeschw)((int)FeinAntastGeschw+1);
			// The bound here is the EnumCount member, not a literal.
			if(FeinAntastGeschw>=D.tAntastGeschw.EnumCount)FeinAntastGeschw=D.tAntastGeschw.a0;
			ButtonFeinAntastGeschw.Content=D.aAntastGeschw[(int)FeinAntastGeschw].Label;
		}

		private void ButtonMotorAnlassen_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonMotorAnlassen,ref  MotorAnlassen);
		}

		private void ButtonAbhebenMm_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			Abheben_mm=(D.tAbheben_mm)((int)Abheben_mm+1);
			// Wraps to a1mm when the index reaches 10.
			if((int)Abheben_mm>=10)Abheben_mm=D.tAbheben_mm.a1mm;
			ButtonAbhebenMm.Content=D.aAbheben_mm[(int)Abheben_mm].Label;
		}

		private void ButtonMesswerteSpeichern_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonMesswerteSpeichern,ref  MesswerteSpeichern);
		}

		private void ButtonZaehlerReset_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.MessZaehler=0;
			LblMesszaehler.Content=D.MessZaehler.ToString();
		}

		private void ButtonAntastFakt_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			AntastFakt=(D.tAntastFakt)((int)AntastFakt+1);
			if((int)AntastFakt>=4)AntastFakt=D.tAntastFakt.af1;
			ButtonAntastFakt.Content=D.aAntastFakt[(int)AntastFakt].Label;
		}

		private void ButtonKalibMwCnt_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// Cycles from 1 to 10: 10 becomes 11, which wraps to 1. A starting value of 0 becomes
			// 1.
			KalibMwCnt++;
			if(KalibMwCnt>10) KalibMwCnt=1;
			ButtonKalibMwCnt.Content=KalibMwCnt.ToString();
		}

		private void ButtonQuickDeltaTime_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			QuickDeltaTime=(D.tQuickDeltaTime)((int)QuickDeltaTime+1);
			if((int)QuickDeltaTime>=8)QuickDeltaTime=D.tQuickDeltaTime.q01s;
			ButtonQuickDeltaTime.Content=D.aQuickDeltaTime[(int)QuickDeltaTime].Label_s;
		}

		private void ButtonQuickDeltaPos_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			QuickDeltaPos=(D.tQuickDeltaPos)((int)QuickDeltaPos+1);
			if((int)QuickDeltaPos>=9)QuickDeltaPos=D.tQuickDeltaPos.q05mm;
			ButtonQuickDeltaPos.Content=D.aQuickDeltaPos[(int)QuickDeltaPos].Label_mm;
		}

		private void ButtonHellHystSlct_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// D.HellHyst is passed by ref, so the toggle changes D immediately, and CloseCancel
			// undoes it.
			D.ToggleOkButton(ButtonHellHystSlct,ref  D.HellHyst);
		}
		/// <summary>
		/// A click changes nothing here. The value is stepped by the PreviewMouseDown and
		/// PreviewMouseUp handlers and the timer.
		/// </summary>
		private void ButtonHellHystValue_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
		}

		int TimerValCnt=0;
		DispatcherTimer TimerVal=new DispatcherTimer();

		/// <summary>
		/// Wraps from 100 to 1, so stepping never produces 0.
		/// </summary>
		void IncHellHystProz()
		{
			D.HellHystProz++;
			if(D.HellHystProz>100) D.HellHystProz=1;
			ButtonHellHystValue.Content=D.HellHystProz.ToString()+" %";
		}

		/// <summary>
		/// Speeds up while held. At 100 ms per tick it steps at ticks 5 and 10, then on every even
		/// tick from 12 to 30 (ten steps), then on every tick after 30.
		/// </summary>
		public void TimerVal_Tick(object sender, EventArgs e)
		{
			TimerValCnt++;
			if(TimerValCnt>30)
			{
				IncHellHystProz();
			}
			else
				if(TimerValCnt>10 && TimerValCnt%2==0)
				{
					IncHellHystProz();
				}
				else
					if(TimerValCnt==5 || TimerValCnt==10) IncHellHystProz();
		}

		private void ButtonHellHystValue_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// Resets the counter, steps once immediately, then starts the timer to repeat while
			// the button is held.
			TimerValCnt=0;
			IncHellHystProz();
			TimerVal.Start();
		}

		private void ButtonHellHystValue_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			TimerVal.Stop();
		}

		private void ButtonHellSensor_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonHellSensor,ref  D.HellSensorFast);
		}

		private void ButtonDemoAblauf_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonDemoAblauf,ref  DemoAblauf);
		}

		private void ButtonDiag_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonDiag,ref  DiagWin);
		}

		private void MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(D.ShowHelp(sender,e))
			{
			}
		}

		public bool CancelDelegate()
		{
			// Ends the numeric edit with no change to the local values.
			D.EndNumEdit();
			return true;
		}

		/// <summary>
		/// Shared by the two temperature buttons, which are told apart by D.NumTastButton. The
		/// factor is clamped to 0..65535, so 70000 becomes 65535 and -5 becomes 0.
		/// </summary>
		public bool EnterDelegate()
		{
			if(D.NumTastButton==ButtonTempFaktor)
			{
				int newValue=D.StrToInt32(D.NT.TB.Text);
				if(newValue==int.MaxValue)newValue=0;
				newValue=Math.Min(Math.Max(newValue,0),ushort.MaxValue);
				D.NumTastButton.Content=newValue.ToString();
				TempFaktor=(ushort)newValue;
			}
			else
			{
				// The offset is converted to 0.0625 steps, and the cast truncates. Entering 2.53
				// gives 40.48, stored as 40 (2.5), while the button still shows 2.53.
				double newValue=D.StrToDouble(D.NT.TB.Text);
				if(newValue==int.MaxValue)newValue=0;
				D.NumTastButton.Content=newValue.ToString();
				if(D.NumTastButton==ButtonTempOffset0)
				{
					TempOffset[0]=(short)(newValue/0.0625);
				}
				else
				{
					TempOffset[1]=(short)(newValue/0.0625);
				}
			}

			D.EndNumEdit();
			return true;
		}
		private void ButtonTempFaktor_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// The comma key is hidden after the edit starts because the factor takes only whole
			// numbers.
			D.StartNumEdit(10,387,false,ButtonTempFaktor,TextBoxTempFaktor,EnterDelegate,CancelDelegate);
			D.NT.ButtonKomma.Visibility=Visibility.Hidden;
		}

		private void ButtonTempOffset_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// Only ButtonTempOffset0 starts an edit. Any other sender does nothing.
			if(sender==ButtonTempOffset0) D.StartNumEdit(10,387,true,ButtonTempOffset0,TextBoxTempOffset0,EnterDelegate,CancelDelegate);
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
		}

		private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
		}

		private void TextBox_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
		}

		private void TextBox_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
		}

		private void ButtonWerksKorrektur_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			D.ToggleOkButton(ButtonWerksKorrektur,ref  WerksKorrektur);
		}

		private void ButtonSerialNo_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			// Serial entry uses its own text box and delegates and not StartNumEdit. It is ignored
			// while another numeric entry is open.
			if(D.NumTastActive)return;
			TextBoxSerialNo.Text=ButtonSerialNo.Content.ToString();
			TextBoxSerialNo.Visibility=Visibility.Visible;

			// The whole text is selected so the first key typed replaces the old number.
			TextBoxSerialNo.SelectionStart=0;
			TextBoxSerialNo.SelectionLength=TextBoxSerialNo.Text.Length;

			D.ShowNumTast(10,387,false,TextBoxSerialNo);
			D.NT.SetEnterDelegate(EnterDelegateId);
			D.NT.SetCancelDelegate(CancelDelegateId);

			// Enables the main window's OK button, which TextBoxSerialNo_KeyUp then keeps in step
			// with the text length.
			App.AppWindow.ButtonOk.IsEnabled=true;
		}

		public bool CancelDelegateId()
		{
			TextBoxSerialNo.Visibility=Visibility.Hidden;
			return true;
		}

		public bool EnterDelegateId()
		{
			try
			{
				// Values above 1999999 are capped. If parsing throws, an error box is shown and
				// SerialNo, the button and the visible text box stay as they were. It returns true
				// either way.
				SerialNo=D.StrToUInt32(TextBoxSerialNo.Text);
				if(SerialNo>1999999) SerialNo=1999999;
				ButtonSerialNo.Content=SerialNo.ToString("00000000");
				TextBoxSerialNo.Visibility=Visibility.Hidden;
			}
			catch 
			{
				WPFMessageBox.MessageBox.Show(Translate.ButtonContents,"ERROR",WPFMessageBox.MessageBoxButton.OK,MessageBoxImage.Error,MessageBoxResult.OK,MessageBoxOptions.None);
			}
			return true;
		}

		private void TextBoxSerialNo_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			string k=TextBoxSerialNo.Text;
			// With nothing selected, keys are marked handled once the text has eight characters,
			// the width of the serial format. With a selection, a key may still replace the
			// selected text.
			if(TextBoxSerialNo.SelectedText=="")e.Handled=k.Length>="00000000".Length;
		}

		private void TextBoxSerialNo_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			string k=TextBoxSerialNo.Text;
			// OK stays enabled only while the box holds at least one character.
			App.AppWindow.ButtonOk.IsEnabled=k.Length>0;
		}

		private void TextBoxSerialNo_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			// Keeps focus in the box while D.PreventFocusLost is true.
			e.Handled=D.PreventFocusLost;
		}
		private void ButtonArticleNo_Click(object sender, RoutedEventArgs e)
		{
			if(D.ShowHelp(sender,e))return;
			ArticleNo=(D.tArticleNo)((int)ArticleNo+1);
			// Wraps to an350 when the index reaches the Number member.
			if(ArticleNo>=D.tArticleNo.Number)ArticleNo=D.tArticleNo.an350;
			ButtonArticleNo.Content=D.aArticleNo[(int)ArticleNo].uiNumber.ToString("000000_000");
		}

    void ButtonFactoryReset_Click(object sender, RoutedEventArgs e)
    {
		if(D.ShowHelp(sender,e))return;

		// Asks for confirmation, with No as the default. On Yes it commits the local values with
		// CloseOk, calls D.SaveIni, and then copies the ini file over any existing Factory copy.
		// The serial and article numbers are not committed here, because only HandleOk does that.
		MessageBoxResult r=WPFMessageBox.MessageBox.Show(Translate.ButtonContents,LblMsgWerkseinstellungen.Content.ToString(),WPFMessageBox.MessageBoxButton.YesNo,MessageBoxImage.Question,MessageBoxResult.No,MessageBoxOptions.None);
		if(r==MessageBoxResult.Yes)
		{
			CloseOk();
			D.SaveIni();
			File.Copy(D.CommonDataPath+@"\"+D.ShortPrjName+@".ini",D.CommonDataPath+@"\"+D.ShortPrjName+@"Factory.ini",true);
		}
    }

    void ButtonKalibArt_Click(object sender, RoutedEventArgs e)
    {
		if(D.ShowHelp(sender,e))return;

		// Toggles between 0 and 1, and any nonzero value becomes 0.
		if(KalibDAkkS>0)KalibDAkkS=0;
		else KalibDAkkS=1;
		ShowKalibArt();
    }
  }
}
