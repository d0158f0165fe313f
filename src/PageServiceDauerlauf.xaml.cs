/*
 * Runs a repeated drive cycle and counts it, from configuration to finish. The constructor loads
 * the stored count, duration, speed and logging flags into buttons. Numeric entry goes through
 * StartNumEdit, and EnterDelegate writes the result back. ButtonStart and ButtonPause set Action
 * and Abl.NextMessaufgabe. From then on, TimerSek_Tick counts seconds while driving, and
 * DauerlaufFahrtReady counts each completed cycle. DauerlaufFahrtReady calls Stop once the
 * selected count or duration is exceeded or the battery flag is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO.Ports;
using System.Windows.Threading;

namespace _817_WPF
{
  /// <summary>
  /// Interaction logic for PageServiceDauerlauf.xaml
  /// </summary>
  public partial class PageServiceDauerlauf : Page
  {
    /// <summary>
    /// Set by starting or resuming and cleared by the next DauerlaufFahrtReady call, so that call
    /// skips D.LogDauerlauf.
    /// </summary>
    bool Start = false;

    public enum tAction
    {
      aNone,
      aDrive,
      aPause,
      EnumCount
    }

    public tAction Action = tAction.aNone;

    /// <summary>
    /// Direction to resume in, saved by ButtonPause_Click as the opposite of the direction current
    /// at the time of pausing.
    /// </summary>
    public bool DauerlaufAufwärts = true;

    /// <summary>
    /// Hours and minutes are kept separately so that editing one can be recombined with the other
    /// into D.DauerlaufMinuten.
    /// </summary>
    int iStunden;
    int iMinuten;

    public PageServiceDauerlauf()
    {
      InitializeComponent();
      // The edit text boxes stay hidden; the buttons show the values until numeric entry starts.
      CanvasWerkzeug.Visibility = Visibility.Hidden;
      TextBoxAnzahl.Visibility = Visibility.Hidden;
      TextBoxDauerStunden.Visibility = Visibility.Hidden;
      TextBoxDauerMinuten.Visibility = Visibility.Hidden;

      ButtonAnzahl.Content = D.DauerlaufAnzahl.ToString();
      // Splits the stored minutes for display, e.g. 135 gives 2 hours and 15 minutes.
      iStunden = D.DauerlaufMinuten / 60;
      iMinuten = D.DauerlaufMinuten % 60;
      ButtonDauerStunden.Content = iStunden.ToString();
      ButtonDauerMinuten.Content = iMinuten.ToString();
      D.SetOkButton(ButtonAnzahlSelected, D.DauerlaufAnzahlSelected);
      D.SetOkButton(ButtonDauerSelected, D.DauerlaufDauerSelected);
      D.SetOkButton(ButtonBattLog, D.DauerlaufDoLogBatt);
      D.SetOkButton(ButtonTempLog, D.DauerlaufDoLogTemp);

      ButtonGeschw.Content = D.aGeschw[(int)D.DauerlaufGeschw].Label;

    }

    void Page_Loaded(object sender, RoutedEventArgs e)
    {
      Translate.TranslateChildControls(this, 0);
    }

    public bool HandleCancel()
    {
      // While numeric entry is open, Cancel closes only that entry and returns false; otherwise it
      // stops the run and returns true.
      if (D.NumTastActive)
      {
        D.HideNumTast();
        D.NT.HandleAndClearCancelDelegate();
        return false;
      }
      else
      {
        Stop();
        return true;
      }
    }
    public bool HandleOk()
    {
      if (D.NumTastActive)
      {
        D.HideNumTast();
        D.NT.HandleAndClearEnterDelegate();
        return false;
      }
      else
      {
        Stop();
        return true;
      }
    }
    public void CloseCancel() 
    { 
      // Settings are saved whether the page closes with Ok or Cancel.
      D.SaveIni(); 
    }
    public void CloseOk() 
    {
      D.SaveIni(); 
    }

    public void TimerSek_Tick()
    {
      // Seconds accumulate only in aDrive, so time spent paused is not counted toward the duration
      // limit.
      if (Action == tAction.aDrive)
      {
        D.DauerlaufSekCnt++;
          // Formats elapsed seconds as hh:mm:ss, e.g. 3725 gives 01:02:05.
          LblDauer.Content = (D.DauerlaufSekCnt / 60 / 60).ToString("00") + ":" + (D.DauerlaufSekCnt / 60 % 60).ToString("00") + ":" + (D.DauerlaufSekCnt % 60).ToString("00");
      }
    }
    public void NewZVal()
    {
      LblInVal.Content = DM.RohPosToUnitString(true, Abl.AktPos, false, D.NullpunktTyp());
    }

    public void DauerlaufFahrtReady()
    {
      if (D.DauerlaufCnt > 0 && !Start)
        D.LogDauerlauf();
      D.DauerlaufCnt++;
      Start = false;
      bool bEnde = false;
      // With a count of 10, the run stops on the call that raises DauerlaufCnt to 11.
      if (D.DauerlaufAnzahlSelected)
      {
        if (D.DauerlaufCnt > D.DauerlaufAnzahl)
        {
          bEnde = true;
        }
      }
      if (D.DauerlaufDauerSelected)
      {
        // Compares fractional minutes, so with a limit of 60 the run ends once 3601 seconds have
        // elapsed (60.02 > 60).
        if (D.DauerlaufSekCnt / 60.0 > D.DauerlaufMinuten)
        {
          bEnde = true;
        }
      }
      if (App.AppWindow.BattLow > 0)
      {
        bEnde = true;
      }
      if (bEnde)
      {
        Stop();
      }
      else
        LblAnzahl.Content = D.DauerlaufCnt.ToString();

    }
    void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {

    }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
        }

        private void ButtonAnzahlSelected_Click(object sender, RoutedEventArgs e)
    {
      D.ToggleOkButton(ButtonAnzahlSelected, ref D.DauerlaufAnzahlSelected);
    }

    private void ButtonDauerSelected_Click(object sender, RoutedEventArgs e)
    {
      D.ToggleOkButton(ButtonDauerSelected, ref D.DauerlaufDauerSelected);
    }

    private void ButtonBattLog_Click(object sender, RoutedEventArgs e)
    {
      D.ToggleOkButton(ButtonBattLog, ref D.DauerlaufDoLogBatt);
    }

    private void ButtonTempLog_Click(object sender, RoutedEventArgs e)
    {
      D.ToggleOkButton(ButtonTempLog, ref D.DauerlaufDoLogTemp);
    }

    private void TextBoxAnzahl_KeyDown(object sender, KeyEventArgs e)
    {
      // Unless text is selected to be replaced, no further keys are accepted once six characters
      // are present; comma and period are always rejected.
      if ((sender as TextBox).SelectedText == "")
      {
        string s = (sender as TextBox).Text;
        if (s.Length >= 6)
          e.Handled = true;
      }

      if ((e.Key == Key.OemComma) || (e.Key == Key.OemPeriod))
        e.Handled = true;
    }

    private void TextBoxAnzahl_KeyUp(object sender, KeyEventArgs e)
    {
      string s = (sender as TextBox).Text;
      // Ok is enabled only while the box holds text.
      App.AppWindow.ButtonOk.IsEnabled = (s.Length > 0);
    }

    private void TextBoxAnzahl_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {

    }

    private void TextBoxDauer_KeyDown(object sender, KeyEventArgs e)
    {
      if ((sender as TextBox).SelectedText == "")
      {
        string s = (sender as TextBox).Text;
        if (s.Length >= 2)
          e.Handled = true;
      }

      if ((e.Key == Key.OemComma) || (e.Key == Key.OemPeriod))
        e.Handled = true;
    }

    private void TextBoxDauer_KeyUp(object sender, KeyEventArgs e)
    {
      string s = (sender as TextBox).Text;
      App.AppWindow.ButtonOk.IsEnabled = (s.Length > 0);
    }

    private void TextBoxDauer_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {

    }

    private void ButtonGeschw_Click(object sender, RoutedEventArgs e)
    {
      // If D.ShowHelp returns true, the click does nothing else.
      if (D.ShowHelp(sender, e)) return;
      // Advances the selection. Once the value reaches 7 it is set back to a5, and the label is
      // read from D.aGeschw at the new index.
      D.DauerlaufGeschw++;
      if ((int)D.DauerlaufGeschw >= 7) 
        D.DauerlaufGeschw = D.tGeschw.a5;
      ButtonGeschw.Content = D.aGeschw[(int)D.DauerlaufGeschw].Label;
    }

    private void ButtonAnzahl_Click(object sender, RoutedEventArgs e)
    {
      D.StartNumEdit(300, 280, false, ButtonAnzahl, TextBoxAnzahl, EnterDelegate, CancelDelegate);
    }

    private void ButtonDauerStunden_Click(object sender, RoutedEventArgs e)
    {
      D.StartNumEdit(300, 380, false, ButtonDauerStunden, TextBoxDauerStunden, EnterDelegate, CancelDelegate);
    }
    private void ButtonDauerMinuten_Click(object sender, RoutedEventArgs e)
    {
      D.StartNumEdit(300, 380, false, ButtonDauerMinuten, TextBoxDauerMinuten, EnterDelegate, CancelDelegate);
    }

    public bool CancelDelegate()
    {
      D.EndNumEdit();
      return true;
    }

    public bool EnterDelegate()
    {
      if (D.NumTastButton == ButtonAnzahl)
      {
        // A result of Int32.MaxValue is treated as 0. Larger values are clamped to 65535, e.g.
        // 70000, so the ushort cast cannot wrap.
        int i = D.StrToInt32(D.NT.TB.Text);
        if (i == Int32.MaxValue)
          i = 0;
        if (i > ushort.MaxValue)
          i = ushort.MaxValue;

        D.NumTastButton.Content = i.ToString();
        D.DauerlaufAnzahl = (ushort)i;
      }
      else if (D.NumTastButton == ButtonDauerStunden)
      {
        iStunden = D.StrToInt32(TextBoxDauerStunden.Text);
        if (iStunden == Int32.MaxValue)
          iStunden = 0;

        D.NumTastButton.Content = iStunden.ToString("");
        // Recombines with the stored minutes, e.g. 2 hours and 15 minutes give 135.
        D.DauerlaufMinuten = iStunden * 60 + iMinuten;
      }
      else
      {
        iMinuten = D.StrToInt32(TextBoxDauerMinuten.Text);
        if (iMinuten == Int32.MaxValue)
          iMinuten = 0;
        // Minutes are capped at 59, so the hours field carries anything larger.
        if (iMinuten > 59)
          iMinuten= 59;
        D.NumTastButton.Content = iMinuten.ToString("");
        D.DauerlaufMinuten = iStunden * 60 + iMinuten;
      }
      D.EndNumEdit();
      return true;
    }

    private void TextBoxDauerStunden_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    private void ButtonStart_Click(object sender, RoutedEventArgs e)
    {
      // Does nothing unless Abl.Ready() is true, so a cycle in progress is not restarted.
      if (D.ShowHelp(ButtonStart, null)) return;
      if (!Abl.Ready())
        return;
      Start = true;
      CanvasEingabe.IsEnabled = false;
      // A fresh start resets direction and both counters. Resuming from pause keeps them and
      // restores the saved direction.
      if (Action != tAction.aPause)
      {
        Abl.DauerlaufAufwärts = true;
        D.DauerlaufCnt = 0;
        D.DauerlaufSekCnt = 0;
        LblAnzahl.Content = D.DauerlaufCnt.ToString();
        LblDauer.Content = D.DauerlaufCnt.ToString();
      }
      else
      {
        Abl.DauerlaufAufwärts = DauerlaufAufwärts;
        // The decrement offsets the increment in the next DauerlaufFahrtReady call, so an
        // interrupted upward cycle is not counted twice.
        if (DauerlaufAufwärts)
          D.DauerlaufCnt--;
      }

      D.ShowButtonAktive(ButtonPause, false, false);
      Abl.NextMessaufgabe = Abl.tMessaufgabe.maDauerlauf;
      D.ShowButtonAktive(ButtonStart, true, true);
      Action = tAction.aDrive;
    }

    private void ButtonPause_Click(object sender, RoutedEventArgs e)
    {
      if (Action == tAction.aPause)
      {
        Start = true;
        Action = tAction.aDrive;
        Abl.DauerlaufAufwärts = DauerlaufAufwärts;
        if (DauerlaufAufwärts)
          D.DauerlaufCnt--;
        Abl.NextMessaufgabe = Abl.tMessaufgabe.maDauerlauf;
        D.ShowButtonAktive(ButtonStart, true, true);
        D.ShowButtonAktive(ButtonPause, false, false);
      }
      else
      {
        // Saves the opposite of the current direction before aborting, which is the direction used
        // on resume.
        DauerlaufAufwärts = !Abl.DauerlaufAufwärts;
        Abl.Abort();
        Action = tAction.aPause;
        D.ShowButtonAktive(ButtonPause, true, false);
      }
    }

    private void ButtonStop_Click(object sender, RoutedEventArgs e)
    {
      Stop();
    }

    private void Stop()
    {
      CanvasEingabe.IsEnabled = true;
      // Aborts only if a cycle is still in progress; the input canvas is re-enabled and Action
      // reset either way.
      if (!Abl.Ready())
      {
        Abl.Abort();
        D.ShowLastButtonInAktive();
      }
      Action = tAction.aNone;
      D.ShowButtonAktive(ButtonPause, false, false);
    }

    private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
    {

    }


  }
}
