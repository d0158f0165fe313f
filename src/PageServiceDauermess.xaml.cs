/*
 * Configures and runs a continuous measurement series on a WPF page, keeping its settings in
 * static fields on D. The settings are shown on buttons and changed by cycling through option
 * tables or through the shared numeric keypad. The start buttons begin a run upward or downward,
 * the pause button toggles it, and Stop ends it. The run state lives in Action, while
 * Abl.Dauermessen and Abl.NextMessaufgabe tell Abl what to measure. NeuMesswert takes each new
 * probe position, logs it, counts it and stops the run once a count, time or low-battery limit is
 * reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF {
  public partial class PageServiceDauermess : Page {
    /// <summary>
    /// The pause states remember the direction, so that resuming can give Abl the same probing task
    /// again.
    /// </summary>
    public enum tAction { aNone, aUp, aDown, aUpPause, aDownPause, EnumCount} // Enumeration zum Setzen, was Messvorgang macht.
    /// <summary>
    /// aNone means idle; a start button only acts when Action is aNone or its own direction's pause
    /// state.
    /// </summary>
    public tAction Action = tAction.aNone;
    public bool DauermessAufwärts = true;
    /// <summary>
    /// Hours and minutes are split out of D.DauermessMinuten and kept here, so editing one part can
    /// be recombined with the other as iStunden * 60 + iMinuten.
    /// </summary>
    int iStunden; 
    int iMinuten; 
    public PageServiceDauermess() {
      InitializeComponent();

      // The edit text boxes stay hidden; StartNumEdit is handed each one together with the button
      // it edits.
      CanvasWerkzeug.Visibility = Visibility.Hidden;
      TextBoxAnzahl.Visibility = Visibility.Hidden;
      TextBoxDauerStunden.Visibility = Visibility.Hidden;
      TextBoxDauerMinuten.Visibility = Visibility.Hidden;

      ButtonAnzahl.Content = D.DauermessAnzahl.ToString();
      
      // Example: 135 stored minutes shows as 2 hours and 15 minutes.
      iStunden = D.DauermessMinuten / 60;
      iMinuten = D.DauermessMinuten % 60;
      ButtonDauerStunden.Content = iStunden.ToString();
      ButtonDauerMinuten.Content = iMinuten.ToString();

      D.SetOkButton(ButtonAnzahlSelected, D.DauermessAnzahlSelected);
      D.SetOkButton(ButtonDauerSelected, D.DauermessDauerSelected);
      // Each cycling option shows the Label of the table entry indexed by its stored enum value.
      ButtonGeschwAbh.Content = D.aGeschw[(int)D.DauermessGeschwAbh].Label;
      ButtonDistanzAbh.Content = D.aAbheben_mm[(int)D.DauermessAbheben_mm].Label;
      ButtonMessinterval.Content = D.aDauermessInterval[(int)D.DauermessInterval].Label;
      D.SetOkButton(ButtonMesswerteLog, D.DauermessDoLogMesswerte);
      D.SetOkButton(ButtonBattLog, D.DauermessDoLogBatt);
      D.SetOkButton(ButtonTempLog, D.DauermessDoLogTemp);

    }

    private void Page_Loaded(object sender, RoutedEventArgs e) {
      Translate.TranslateChildControls(this, 0);
    }

    /// <summary>
    /// Returns false when only the open keypad was dismissed, and true after any run has been
    /// stopped.
    /// </summary>
    public bool HandleCancel() {
      if (D.NumTastActive) {
        D.HideNumTast(); D.NT.HandleAndClearCancelDelegate(); return false;
      }
      else {
        Stop();
        return true;
      }
    }

    public bool HandleOk() {
      if (D.NumTastActive) {
        D.HideNumTast(); D.NT.HandleAndClearEnterDelegate(); return false;
      }
      else {
        Stop();
        return true;
      }
    }

    /// <summary>
    /// Both close paths clear Abl.Dauermessen and save the settings, so OK and Cancel keep page
    /// edits alike.
    /// </summary>
    public void CloseCancel() { Abl.Dauermessen = false; D.SaveIni(); }
    public void CloseOk() { Abl.Dauermessen = false; D.SaveIni(); }


    public void NewZVal() {
      LblInVal.Content = DM.RohPosToUnitString(true, Abl.AktPos, false, D.NullpunktTyp());
    }

    // Uhrzeitsymbol aktualisieren:
    public void TimerSek_Tick() {
      // Counts only while actively measuring, so paused time is left out of the duration; 3725
      // seconds shows as 01:02:05.
      if (Action == tAction.aDown || Action == tAction.aUp) {
        D.DauermessSekCnt++;
        LblDauer.Content = (D.DauermessSekCnt / 60 / 60).ToString("00") + ":" + (D.DauermessSekCnt / 60 % 60).ToString("00") + ":" + (D.DauermessSekCnt % 60).ToString("00");
      }
    }



    /// <summary>
    /// Pumps pending events with D.DoEvents until Abl reports lift-off ready, which keeps the UI
    /// responsive while waiting.
    /// </summary>
    public void NeuMesswert(int AntastPos) {
      do {
        D.DoEvents();
      } while (!Abl.AbhebenReady());
      // The first value of a series is not logged. With DauermessAnzahl 10, calls 2 to 11 are
      // logged and call 11 makes the count 11 > 10, so exactly 10 values are logged.
      if (D.DauermessCnt > 0) D.LogDauermess(AntastPos);
      D.DauermessCnt++;
      bool AbbruchKrit = false;
      if (D.DauermessAnzahlSelected) {
        if (D.DauermessCnt > D.DauermessAnzahl) {
          AbbruchKrit = true;
        }
      }
      if (D.DauermessDauerSelected) {
        // Compares elapsed minutes as a fraction; a 90-minute limit stops at the first value after
        // 5400 seconds.
        if (D.DauermessSekCnt / 60.0 > D.DauermessMinuten) {
          AbbruchKrit = true;
        }
      }
      // A low battery ends the run whether or not any limit is selected.
      if (App.AppWindow.BattLow > 0) {
        AbbruchKrit = true;
      }
      if (AbbruchKrit) {
        Stop();
      }
      else {
        LblAnzahl.Content = D.DauermessCnt.ToString();
      }
    }


    // WPF-Kram:
    private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
    }

    private void Grid_MouseDown(object sender, MouseButtonEventArgs e) {
      if(D.ShowHelp(sender, e)) {}
    }
    
    private void ButtonAnzahlSelected_Click(object sender, RoutedEventArgs e) {
      D.ToggleOkButton(ButtonAnzahlSelected, ref D.DauermessAnzahlSelected);
    }
    
    private void ButtonDauerSelected_Click(object sender, RoutedEventArgs e) {
      D.ToggleOkButton(ButtonDauerSelected, ref D.DauermessDauerSelected);
    }
    
    private void ButtonMesswerteLog_Click(object sender, RoutedEventArgs e) {
      D.ToggleOkButton(ButtonMesswerteLog, ref D.DauermessDoLogMesswerte);
    }
    private void ButtonBattLog_Click(object sender, RoutedEventArgs e) {
      D.ToggleOkButton(ButtonBattLog, ref D.DauermessDoLogBatt);
    }
    private void ButtonTempLog_Click(object sender, RoutedEventArgs e) {
      D.ToggleOkButton(ButtonTempLog, ref D.DauermessDoLogTemp);
    }
    
    /// <summary>
    /// Without a selection to overwrite, input stops at 6 characters; comma and period are always
    /// rejected, so only whole numbers get in.
    /// </summary>
    private void TextBoxAnzahl_KeyDown(object sender, KeyEventArgs e) {
      if ((sender as TextBox).SelectedText == "") {
        String s = (sender as TextBox).Text;
        if (s.Length >= 6) e.Handled = true;
      }
      if (e.Key == Key.OemComma || e.Key == Key.OemPeriod) e.Handled = true;
    }
    
    private void TextBoxAnzahl_KeyUp(object sender, KeyEventArgs e) {
      string Text = (sender as TextBox).Text;
      // OK is enabled only while the box holds text.
      App.AppWindow.ButtonOk.IsEnabled = Text.Length>0;
    }
    
    /// <summary>
    /// Same rule as the count box, with 2 characters for hours and minutes.
    /// </summary>
    private void TextBoxDauer_KeyDown(object sender, KeyEventArgs e) {
      if ((sender as TextBox).SelectedText == "") {
        String s = (sender as TextBox).Text;
        if (s.Length >= 2) e.Handled = true;
      }
      if (e.Key == Key.OemComma || e.Key == Key.OemPeriod) e.Handled = true;
    }
    
    private void TextBoxDauer_KeyUp(object sender, KeyEventArgs e) {
      string Text = (sender as TextBox).Text;
      App.AppWindow.ButtonOk.IsEnabled = Text.Length > 0;
    }
    private void TextBoxDauer_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
      
    }
    
    private void ButtonGeschwAbh_Click(object sender, RoutedEventArgs e) {
      if (D.ShowHelp(sender, e)) return;
      // Steps to the next speed entry and wraps to a5 once the index reaches 7.
      D.DauermessGeschwAbh = (D.tGeschw)((int)D.DauermessGeschwAbh + 1);
      if (!((int)D.DauermessGeschwAbh < 7)) D.DauermessGeschwAbh = D.tGeschw.a5;
      ButtonGeschwAbh.Content = D.aGeschw[(int)D.DauermessGeschwAbh].Label;
    }
    private void ButtonDistanzAbh_Click(object sender, RoutedEventArgs e) {
      if (D.ShowHelp(sender, e)) return;
      // Steps to the next lift-off distance and wraps to a1mm once the index reaches 10.
      D.DauermessAbheben_mm = (D.tAbheben_mm)((int)D.DauermessAbheben_mm + 1);
      if (!((int)D.DauermessAbheben_mm < 10)) D.DauermessAbheben_mm = D.tAbheben_mm.a1mm;
      ButtonDistanzAbh.Content = D.aAbheben_mm[(int)D.DauermessAbheben_mm].Label;
    }
    private void ButtonMessinterval_Click(object sender, RoutedEventArgs e) {
      if (D.ShowHelp(sender, e)) return;
      // Steps to the next interval and wraps to di1s once the index reaches 7.
      D.DauermessInterval = (D.tDauermessInterval)((int)D.DauermessInterval + 1);
      if (!((int)D.DauermessInterval < 7)) D.DauermessInterval = D.tDauermessInterval.di1s;
      ButtonMessinterval.Content = D.aDauermessInterval[(int)D.DauermessInterval].Label;
    }

    private void ButtonAnzahl_Click(object sender, RoutedEventArgs e) {
      // All three number buttons share EnterDelegate and CancelDelegate; EnterDelegate uses
      // D.NumTastButton to tell which field was edited.
      D.StartNumEdit(300, 280, false, ButtonAnzahl, TextBoxAnzahl, EnterDelegate, CancelDelegate);
    }
    private void ButtonDauerStunden_Click(object sender, RoutedEventArgs e) {
      D.StartNumEdit(300, 380, false, ButtonDauerStunden, TextBoxDauerStunden, EnterDelegate, CancelDelegate);
    }
    private void ButtonDauerMinuten_Click(object sender, RoutedEventArgs e) {
      D.StartNumEdit(300, 380, false, ButtonDauerMinuten, TextBoxDauerMinuten, EnterDelegate, CancelDelegate);
    }

    public bool CancelDelegate() {
      D.EndNumEdit();
      return true;
    }
    public bool EnterDelegate() {
      // The count is read from the keypad's text box. A result of Int32.MaxValue becomes 0, and
      // values above 65535 are clamped so they fit the UInt16, e.g. 70000 gives 65535.
      if (D.NumTastButton == ButtonAnzahl) {
        int a = D.StrToInt32(D.NT.TB.Text);
        if (a == Int32.MaxValue) a = 0;
        if (a > UInt16.MaxValue) a = UInt16.MaxValue;
        D.NumTastButton.Content = a.ToString();
        D.DauermessAnzahl = (UInt16)a;
      }
      else if (D.NumTastButton == ButtonDauerStunden) {
        // Hours have no upper clamp; the total is rebuilt from the stored minutes part.
        iStunden = D.StrToInt32(TextBoxDauerStunden.Text);
        if (iStunden == Int32.MaxValue) iStunden = 0;
        D.NumTastButton.Content = iStunden.ToString("");
        D.DauermessMinuten = iStunden * 60 + iMinuten;
      }
      else {
        iMinuten = D.StrToInt32(TextBoxDauerMinuten.Text);
        if (iMinuten == Int32.MaxValue) iMinuten = 0;
        // Example: 2 hours with 75 entered minutes stores 59 minutes, so DauermessMinuten becomes
        // 179.
        if (iMinuten > 59) iMinuten = 59;
        D.NumTastButton.Content = iMinuten.ToString("");
        D.DauermessMinuten = iStunden * 60 + iMinuten;
      }
      D.EndNumEdit();
      return true;
    }


    void Abbruch() {
      // Does nothing when idle; otherwise queues a motor stop and clears the active button
      // highlights.
      if (Action == tAction.aNone) return;
      DM.AddNextAction(DM.tAction.aStopMotor);
      Action = tAction.aNone;
      D.ShowLastButtonInAktive();
      D.ShowButtonAktive(ButtonPause, false, false);
    }
    private void ButtonAntastungUnten_Click(object sender, RoutedEventArgs e) { // Messung starten
      if (D.ShowHelp(ButtonAntastungUnten, null)) return;

      // Starts only when Abl is ready, and either from idle (a new series) or from the downward
      // pause (resuming).
      if (!Abl.Ready()) return;
      if ((Action != tAction.aNone) && (Action != tAction.aDownPause)) return;
      // Settings input is locked while a run is active; Stop unlocks it.
      CanvasEingabe.IsEnabled = false;
      // Counters are reset only for a new series, so resuming keeps counting from where the pause
      // left off.
      if (Action != tAction.aDownPause) { // Pause.Txt:"Pausieren"
        D.DauermessCnt = 0;
        D.DauermessSekCnt = 0;
        LblAnzahl.Content = D.DauermessCnt.ToString();
        LblDauer.Content = "00:00:00";
      }
      else { // Pause.Txt:"Weiter"
      }
      D.ShowButtonAktive(ButtonPause, false, false);
      Abl.Dauermessen = true;

      // Abl picks up the probing task from NextMessaufgabe, while Action keeps the direction for
      // pause and resume.
      Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUnten;
      D.ShowButtonAktive(ButtonAntastungUnten, true, true);
      Action = tAction.aDown;
    }
    /// <summary>
    /// Mirrors the downward start for probing upward, resuming only from aUpPause.
    /// </summary>
    private void ButtonAntastungOben_Click(object sender, RoutedEventArgs e) {
      if (D.ShowHelp(sender, null)) return;

      if (!Abl.Ready()) return;
      if ((Action != tAction.aNone) && (Action != tAction.aUpPause)) return;
      CanvasEingabe.IsEnabled = false;
      if (Action != tAction.aUpPause) { // Pause.Txt:"Pausieren"
        D.DauermessCnt = 0;
        D.DauermessSekCnt = 0;
        LblAnzahl.Content = D.DauermessCnt.ToString();
        LblDauer.Content = "00:00:00";
      }
      else { // Pause.Txt:"Weiter"
      }
      D.ShowButtonAktive(ButtonPause, false, false);
      Abl.Dauermessen = true;

      Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenOben;
      D.ShowButtonAktive(ButtonAntastungOben, true, true);
      Action = tAction.aUp;
    }
    private void ButtonPause_Click(object sender, RoutedEventArgs e) { // Soll "Weiter" sein, wenn Pausiert
      if (Action == tAction.aNone) return;
      // Pausing moves to the matching pause state, clears Dauermessen, aborts Abl if it is busy
      // and queues a motor stop.
      if (Action == tAction.aUp || Action == tAction.aDown) {
        D.ShowButtonAktive(ButtonPause, true, false);
        if (Action == tAction.aUp) Action = tAction.aUpPause;
        if (Action == tAction.aDown) Action = tAction.aDownPause;
        Abl.Dauermessen = false;
        if (!Abl.Ready()) {
          Abl.Abort();
        }
        DM.AddNextAction(DM.tAction.aStopMotor);
      }
      else if (Action == tAction.aUpPause || Action == tAction.aDownPause) {
        D.ShowButtonAktive(ButtonPause, false, false);
        Abl.Dauermessen = true;
        if (Action == tAction.aUpPause) {
          Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenOben;
          Action = tAction.aUp;
        }
        if (Action == tAction.aDownPause) {
          Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenUnten;
          Action = tAction.aDown;
        }
        DM.AddNextAction(DM.tAction.aStopMotor);
      }
    }
    private void ButtonStop_Click(object sender, RoutedEventArgs e) {
      Stop();
    }
    /// <summary>
    /// Used by the Stop button, by HandleOk and HandleCancel, and by NeuMesswert when a limit is
    /// hit. It unlocks input, aborts Abl if it is busy and returns to idle.
    /// </summary>
    void Stop() {
      CanvasEingabe.IsEnabled = true;
      Abl.Dauermessen = false;
      if (!Abl.Ready()) {
        Abl.Abort();
      }
      D.ShowLastButtonInAktive();
      Action = tAction.aNone;

      D.ShowButtonAktive(ButtonPause, false, false);
    }

    private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e) {
    }





  }

}
