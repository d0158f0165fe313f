using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace _817_WPF
{
    // D part: runtime state, logging, Win32/system and power, UI helpers, USB sticks.
    // The log files and the auto-off timing use no WPF/user32 until the final action (Linux tests call them).
    public static partial class D
    {
        // ---------------------------------------------------------------- runtime state (not persisted)

        // command-line flags (MainWindow)
        public static bool Demo, DemoButtons, NoShutDown, NoProductKey, Ew, LogDataTransfer;

        public static bool DoCmdLog = false;
        public static bool DoStartCmdLog = true;          // the first 10 s
        public static tMenü ActMenü = tMenü.mMain;
        public static tMenü CallMenü = tMenü.mMain;
        public static tMenü ProgSelectCallMenü = tMenü.mMain;
        public static bool QuickModeEnabled = true;       // as NavigateToMenü sets it for ActMenü (mMain at start)
        public static tWertAnzeigeOben WertAnzeigeOben;
        public static tWertAnzeigeUnten WertAnzeigeUnten;
        public static ClassMDI MDI;
        public static bool HelpActive = false;
        public static IntPtr HelpHandle = IntPtr.Zero;
        public static bool PreventFocusLost = false;
        public static bool NumTastActive = false;
        public static bool TastActive = false;
        public static Button NumTastButton;
        public static bool AutoDistanz = false;
        public static bool AutoKette = false;
        public static int AutoKetteLastValue = 0;
        public static string BattLogString = "";

        // keypad and keyboard windows, created on first use (UI thread)
        static NumTastatur nt;
        static Tastatur t;
        public static NumTastatur NT { get { if (nt == null) nt = new NumTastatur(); return nt; } }
        public static Tastatur T { get { if (t == null) t = new Tastatur(); return t; } }

        // one fixed instance each (PageNullpunkte compares Background == BrushNpActive); created on first use
        static Brush brushNpActive, brushNpInActive, brushAktiv, brushOk;
        public static Brush BrushNpActive { get { if (brushNpActive == null) brushNpActive = new SolidColorBrush(Colors.LightGreen); return brushNpActive; } }
        public static Brush BrushNpInActive { get { if (brushNpInActive == null) brushNpInActive = new SolidColorBrush(Colors.LightGray); return brushNpInActive; } }
        static Brush BrushAktiv { get { if (brushAktiv == null) brushAktiv = new SolidColorBrush(Colors.Orange); return brushAktiv; } }
        static Brush BrushOk { get { if (brushOk == null) brushOk = new SolidColorBrush(Colors.LightGreen); return brushOk; } }

        // ---------------------------------------------------------------- logging

        static readonly object LogLock = new object();

        // trace while DoCmdLog or during the first 10 s (DoStartCmdLog): <Desktop>\Log\Debug.TXT
        public static string LogDebugFileName() { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Log", "Debug.TXT"); }

        public static void LogDebug(string s)
        {
            // The check is made before the lock, so a disabled log costs no file access.
            if (!DoCmdLog && !DoStartCmdLog) return;
            lock (LogLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogDebugFileName()));
                File.AppendAllText(LogDebugFileName(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + s + Environment.NewLine);
            }
        }

        // <LogDataPath>\<name>.TXT, as PageServiceImExport exports it
        public static string LogFileName(string name) { return Path.Combine(LogDataPath, name + ".TXT"); }

        // one line with date and time; neu = start the file again with a header line
        static void LogZeile(string name, bool neu, string kopf, string zeile)
        {
            lock (LogLock)
            {
                Directory.CreateDirectory(LogDataPath);
                // When neu is true, the file is overwritten with the header before the line is
                // appended.
                if (neu) File.WriteAllText(LogFileName(name), "Datum Zeit\t" + kopf + Environment.NewLine);
                File.AppendAllText(LogFileName(name), DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + "\t" + zeile + Environment.NewLine);
            }
        }

        // with every heat value while DoLogTemp; a new file after the log was switched on (TempLogCnt = 0)
        public static void LogTemp()
        {
            if (!DoLogTemp) return;
            if (TempLogCnt == 0) sDateLogTemp = DateTimeFileStr(DateTime.Now);
            LogZeile(LogTempFileName, TempLogCnt == 0, "Temperatur", DM.sHeat);
            TempLogCnt++;
        }

        // caller checks DoLogBatt; a new file after the log was switched on (BattLogCnt = 0)
        public static void LogBatt(string s)
        {
            if (BattLogCnt == 0) sDateLogBatt = DateTimeFileStr(DateTime.Now);
            LogZeile(LogBattFileName, BattLogCnt == 0, "Batterie %\tIst\tMax\tFehler", s);
            BattLogCnt++;
        }

        // one line per endurance measurement (DauermessCnt 1 = first line, new file)
        public static void LogDauermess(int antastPos)
        {
            // A count of 0 also starts a new file.
            bool neu = DauermessCnt <= 1;
            if (neu) sDateLogDauermess = DateTimeFileStr(DateTime.Now);
            string k = "Nr", z = DauermessCnt.ToString();
            // antastPos / 10000 is written with four decimals: 123456 gives 12.3456.
            if (DauermessDoLogMesswerte) { k += "\tMesswert mm"; z += "\t" + (antastPos / 10000.0).ToString("0.0000"); }
            if (DauermessDoLogTemp) { k += "\tTemperatur"; z += "\t" + DM.sHeat; }
            if (DauermessDoLogBatt) { k += "\tBatterie"; z += "\t" + BattLogString; }
            LogZeile(LogDauermessFileName, neu, k, z);
        }

        // one line per endurance cycle (DauerlaufCnt 1 = first line, new file; the export takes sDateLogDauermess)
        public static void LogDauerlauf()
        {
            bool neu = DauerlaufCnt <= 1;
            if (neu) sDateLogDauermess = DateTimeFileStr(DateTime.Now);
            string k = "Nr", z = DauerlaufCnt.ToString();
            if (DauerlaufDoLogTemp) { k += "\tTemperatur"; z += "\t" + DM.sHeat; }
            if (DauerlaufDoLogBatt) { k += "\tBatterie"; z += "\t" + BattLogString; }
            LogZeile(LogDauerlaufFileName, neu, k, z);
        }

        // Z samples (diag checkbox): <LogDataPath>\MwLog_<time>.TXT; full after MwLogMaxZeilen lines -> stop, post 35068
        public static int MwLogMaxZeilen = 1000000;
        public static int BrightLogMaxZeilen = 100000;
        static StreamWriter MwLog, BrightLog;
        static int MwLogZeilen, BrightLogZeilen;

        public static void StartMwLog()
        {
            StopMwLog();
            Directory.CreateDirectory(LogDataPath);
            MwLog = new StreamWriter(LogFileName("MwLog_" + DateTimeFileStr(DateTime.Now)));
            MwLogZeilen = 0;
        }

        public static void StopMwLog()
        {
            if (MwLog != null) MwLog.Close();
            MwLog = null;
        }

        public static void AddToMwLog(int rawPos) { MwLogSchreiben(rawPos.ToString()); }

        // marks a contact point
        public static void AddMwLogIdx(int rawPos) { MwLogSchreiben("*\t" + rawPos); }

        static void MwLogSchreiben(string s)
        {
            if (MwLog == null) return;
            MwLog.WriteLine(MwLogZeilen + "\t" + s);
            // The counter rises after each write, so the log closes after exactly MwLogMaxZeilen
            // lines. MwLog is then null, so 35068 is posted once and later samples are dropped.
            if (++MwLogZeilen < MwLogMaxZeilen) return;
            StopMwLog();
            PostAnApp(35068, 0, 0);
        }

        // light sensor and LCD % (diag checkbox): <LogDataPath>\BrightLog_<time>.TXT; full -> stop, post 35071
        public static void StartBrightLog()
        {
            StopBrightLog();
            Directory.CreateDirectory(LogDataPath);
            BrightLog = new StreamWriter(LogFileName("BrightLog_" + DateTimeFileStr(DateTime.Now)));
            BrightLog.WriteLine("Zeit\tSensor\tLCD %");
            BrightLogZeilen = 0;
        }

        public static void StopBrightLog()
        {
            if (BrightLog != null) BrightLog.Close();
            BrightLog = null;
        }

        public static void AddToBrightLog(string sensor, string lcdPercent)
        {
            if (BrightLog == null) return;
            BrightLog.WriteLine(DateTime.Now.ToString("HH:mm:ss") + "\t" + sensor + "\t" + lcdPercent);
            if (++BrightLogZeilen < BrightLogMaxZeilen) return;
            StopBrightLog();
            PostAnApp(35071, 0, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PostAnApp(int msg, int wParam, int lParam) { PostMessage(App.AppWindowHandle, msg, wParam, lParam); }

        // ---------------------------------------------------------------- Win32 / system

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        static extern bool PostMessagePtr(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
        // wParam/lParam widened with sign: a 64-bit process gets negative values back as negative ints ((int)wParam in WndProc)
        public static bool PostMessage(IntPtr hWnd, int msg, int wParam, int lParam) { return PostMessagePtr(hWnd, msg, (IntPtr)wParam, (IntPtr)lParam); }
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);
        public const byte VK_LCONTROL = 0xA2;
        public const uint KEYEVENTF_KEYUP = 2;
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);
        [DllImport("kernel32.dll")]
        public static extern bool SetLocalTime(ref str_Zeit zeit);
        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);
        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        const uint ES_CONTINUOUS = 0x80000000, ES_SYSTEM_REQUIRED = 0x1, ES_DISPLAY_REQUIRED = 0x2;
        static bool StandbyUnterdrückt = false;

        // Abl worker loop, every pass while a task runs: only the first call after a change reaches Windows
        public static void SuppressStandby()
        {
            // ES_CONTINUOUS keeps the request until it is replaced. The flag keeps repeated calls
            // from the worker loop away from Windows.
            if (StandbyUnterdrückt) return;
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            StandbyUnterdrückt = true;
        }

        public static void ResetStandbyMode()
        {
            if (!StandbyUnterdrückt) return;
            // Passing ES_CONTINUOUS alone clears the earlier system and display requirements.
            SetThreadExecutionState(ES_CONTINUOUS);
            StandbyUnterdrückt = false;
        }

        // minutes per tDisplayAutoOff / tPcAutoOff value (0 = off)
        public static readonly int[] DisplayAutoOffMin = { 0, 1, 5, 10, 30 };
        public static readonly int[] PcAutoOffMin = { 0, 10, 30, 60, 120 };
        public static DateTime LetzteEingabe = DateTime.Now;
        public static bool DisplayIstAus = false;

        public enum tAutoOffAktion { aoNone, aoDisplayAus, aoPcAus }

        // decision of the 1-s tick: display off once after DisplayAutoOff, PC off after PcAutoOff without input
        public static tAutoOffAktion AutoOffAktion(DateTime jetzt)
        {
            // The PC check comes first and returns aoPcAus on every tick once reached. The display
            // goes off once per idle period, because DisplayIstAus blocks repeats until
            // ResetScreenSaveAndAutoOff. Example with display 5 and PC 30: one aoDisplayAus at 5
            // min, then nothing until 30 min.
            double min = (jetzt - LetzteEingabe).TotalMinutes;
            // The enum value is used as an index, so it must stay within 0..4.
            int pc = PcAutoOffMin[(int)PcAutoOff];
            if (pc > 0 && min >= pc) return tAutoOffAktion.aoPcAus;
            int disp = DisplayAutoOffMin[(int)DisplayAutoOff];
            if (disp > 0 && min >= disp && !DisplayIstAus)
            {
                DisplayIstAus = true;
                return tAutoOffAktion.aoDisplayAus;
            }
            return tAutoOffAktion.aoNone;
        }

        static bool PcAusGestartet = false;

        public static void CtrlScreenSaveAndAutoOff()
        {
            switch (AutoOffAktion(DateTime.Now))
            {
                case tAutoOffAktion.aoDisplayAus:
                    Monitor(2);
                    break;
                case tAutoOffAktion.aoPcAus:
                    // aoPcAus comes back every second, so this flag makes sure the shutdown is
                    // started only once.
                    if (PcAusGestartet) break;
                    PcAusGestartet = true;
                    UartCmdAndWindowsShutDown();
                    break;
            }
        }

        // key, mouse, docking keys, Abl worker thread
        public static void ResetScreenSaveAndAutoOff()
        {
            LetzteEingabe = DateTime.Now;
            // The monitor is switched on only if the auto-off had turned it off.
            if (!DisplayIstAus) return;
            DisplayIstAus = false;
            Monitor(-1);
        }

        // SC_MONITORPOWER to all top-level windows: 2 = off, -1 = on
        static void Monitor(int an) { PostMessage((IntPtr)0xFFFF, 0x0112, 0xF170, an); }

        // saves the settings, stops the threads and shuts Windows down (not with NOSHUTDOWN)
        public static void WindowsShutDown()
        {
            if (NoShutDown) return;
            // Settings are saved before the windows close and the shutdown starts. -f forces
            // programs to close and -t 0 means no delay.
            SaveIni();
            App.AppWindow.CloseAll(false);
            Process.Start(new ProcessStartInfo("cmd", "/C shutdown -s -f -t 0") { WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
        }

        // power-off command to the board, then Windows off
        public static void UartCmdAndWindowsShutDown()
        {
            if (NoShutDown) return;
            // The board command is issued before Windows goes down.
            FT260.AddNextParamUartCmdAndWait((uint)FT260.tUartCmds.PowerOff, 0);
            WindowsShutDown();
        }

        public static void RunBatchWithPars(string file, string pars)
        {
            Process.Start(new ProcessStartInfo(file, pars) { UseShellExecute = true });
        }

        // msg 40768 (product key received over the data link): installs it as the Windows product key with Windows'
        // own slmgr; the exit code goes back as msg 32780. Not with NOPRODUCTKEY.
        public static void ChangeProductKey(string key)
        {
            if (NoProductKey || key == "") return;
            IntPtr h = App.AppWindowHandle;
            // This runs off the UI thread because WaitForExit blocks. The window handle is read
            // before the task starts, so the task never touches App; the exit code goes back as
            // wParam.
            Task.Run(() =>
            {
                ProcessStartInfo psi = new ProcessStartInfo("cscript", "//nologo \"" + Path.Combine(Environment.SystemDirectory, "slmgr.vbs") + "\" /ipk " + key)
                    { UseShellExecute = false, CreateNoWindow = true };
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    PostMessage(h, 32780, p.ExitCode, 0);
                }
            });
        }

        // keypad and keyboard windows: topmost, without frame, and never active, so the edited TextBox keeps the keyboard focus
        internal static void SetNoActivate(Window w)
        {
            w.Topmost = true;
            w.ShowActivated = false;
            w.ShowInTaskbar = false;
            w.WindowStyle = WindowStyle.None;
            w.ResizeMode = ResizeMode.NoResize;
            w.SizeToContent = SizeToContent.WidthAndHeight;
            w.Owner = App.AppWindow;
            // The extended style can only be set once the HWND exists, and SourceInitialized fires
            // before the window is shown.
            w.SourceInitialized += (s, e) =>
            {
                const int GWL_EXSTYLE = -20, WS_EX_NOACTIVATE = 0x08000000;
                IntPtr hWnd = new WindowInteropHelper(w).Handle;
                SetWindowLong(hWnd, GWL_EXSTYLE, GetWindowLong(hWnd, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
            };
        }

        // one key press to the focused control
        internal static void TasteSenden(byte vk)
        {
            keybd_event(vk, 0, 0, 0);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, 0);
        }

        // ---------------------------------------------------------------- UI helpers: help mode

        // <AppPath>\Hilfe.txt: ControlName=Satz (lines with # are comments)
        public static string HilfeDateiName() { return Path.Combine(AppPath, "Hilfe.txt"); }

        static Dictionary<string, string> hilfeTexte;

        public static Dictionary<string, string> LadeHilfeTexte(string datei)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            if (!File.Exists(datei)) return d;
            foreach (string zeile in File.ReadAllLines(datei))
            {
                int i = zeile.IndexOf('=');
                // Lines starting with "#", or with no key before the first "=", are skipped. The
                // value may contain further "=", and a later duplicate key overwrites an earlier
                // one.
                if (zeile.StartsWith("#") || i <= 0) continue;
                d[zeile.Substring(0, i).Trim()] = zeile.Substring(i + 1).Trim();
            }
            return d;
        }

        // text of the control or of the nearest named parent that has one; else the "Allgemein" text
        public static string HilfeText(IEnumerable<string> namen)
        {
            // Hilfe.txt is read on the first help request only and is not read again later.
            if (hilfeTexte == null) hilfeTexte = LadeHilfeTexte(HilfeDateiName());
            string s;
            // Empty names are skipped, and the first name with a text wins: the sender first, then
            // the hit element and its parents.
            foreach (string n in namen) if (n != "" && hilfeTexte.TryGetValue(n, out s)) return s;
            return hilfeTexte.TryGetValue("Allgemein", out s) ? s : "";
        }

        static Window HilfeFenster;

        // x:Name, or for the main window's controls (made in code without Name) the name of its field
        static string ElementName(FrameworkElement fe)
        {
            if (fe.Name != "" || App.AppWindow == null) return fe.Name;
            // Reflection is used only for elements without x:Name. The first field of MainWindow
            // that refers to the element gives the name.
            foreach (System.Reflection.FieldInfo f in typeof(MainWindow).GetFields(System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.GetValue(App.AppWindow) == fe) return f.Name;
            return "";
        }

        // help mode: show the help of the pressed control (sender, or where the finger hit for mouse events) and return true
        public static bool ShowHelp(object sender, RoutedEventArgs e)
        {
            if (!HelpActive || sender == null) return false;
            List<string> namen = new List<string>();
            DependencyObject o = (e != null ? e.OriginalSource as DependencyObject : null) ?? sender as DependencyObject;
            // The walk follows visual parents and falls back to logical parents for non-visual
            // elements. The collected names run from the hit element outward.
            for (; o != null; o = o is Visual ? VisualTreeHelper.GetParent(o) : LogicalTreeHelper.GetParent(o))
                if (o is FrameworkElement) namen.Add(ElementName(o as FrameworkElement));
            if (sender is FrameworkElement) namen.Insert(0, ElementName(sender as FrameworkElement));

            if (HilfeFenster != null) HilfeFenster.Close();
            StackPanel sp = new StackPanel { Margin = new Thickness(15) };
            sp.Children.Add(new TextBlock { Text = HilfeText(namen), TextWrapping = TextWrapping.Wrap, FontSize = 24, Width = 500 });
            Button ok = new Button { Content = "OK", FontSize = 24, Width = 120, Height = 60, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            sp.Children.Add(ok);
            Window w = new Window { Title = "Hilfe", Content = sp, SizeToContent = SizeToContent.WidthAndHeight, Topmost = true,
                ResizeMode = ResizeMode.NoResize, WindowStyle = WindowStyle.ToolWindow, ShowInTaskbar = false,
                Owner = App.AppWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            ok.Click += (s, a) => w.Close();
            // The field is cleared only if it still refers to this window, so closing an older
            // window cannot drop a newer one.
            w.Closed += (s, a) => { if (HilfeFenster == w) HilfeFenster = null; };
            HilfeFenster = w;
            // EnsureHandle creates the HWND before Show, so HelpHandle is valid straight away.
            HelpHandle = new WindowInteropHelper(w).EnsureHandle();
            w.Show();
            return true;
        }

        // ---------------------------------------------------------------- buttons

        static Button BlinkButton;
        static DispatcherTimer BlinkTimer;

        // one button blinks (opacity) until ResetBlinkButton
        public static void SetBlinkButton(Button b)
        {
            // Any previous blinking button is restored first, so only one ever blinks.
            ResetBlinkButton();
            if (b == null) return;
            BlinkButton = b;
            BlinkTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            // The opacity toggles between 1 and 0.3 every 500 ms.
            BlinkTimer.Tick += (s, e) => b.Opacity = b.Opacity < 1 ? 1 : 0.3;
            BlinkTimer.Start();
        }

        public static void ResetBlinkButton()
        {
            if (BlinkTimer != null) BlinkTimer.Stop();
            BlinkTimer = null;
            if (BlinkButton != null) BlinkButton.Opacity = 1;
            BlinkButton = null;
        }

        static Button LastAktivButton;

        // active = coloured frame (the background may be the button's image); remember = "last active button"
        public static void ShowButtonAktive(Button b, bool active, bool remember = false)
        {
            if (b == null) return;
            if (active)
            {
                b.BorderBrush = BrushAktiv;
                b.BorderThickness = new Thickness(4);
                if (remember) LastAktivButton = b;
            }
            else
            {
                // ClearValue falls back to the style or default value instead of fixing a new one.
                b.ClearValue(Control.BorderBrushProperty);
                b.ClearValue(Control.BorderThicknessProperty);
                if (b == LastAktivButton) LastAktivButton = null;
            }
        }

        /// <summary>
        /// This compares references against the single BrushAktiv instance, so another brush of the
        /// same colour does not count as active.
        /// </summary>
        public static bool IsButtonActive(Button b) { return b != null && b.BorderBrush == BrushAktiv; }

        public static void ShowLastButtonInAktive()
        {
            if (LastAktivButton != null) ShowButtonAktive(LastAktivButton, false);
        }

        static List<Button> DisabledButtons;

        // disables every enabled button under root (page in the frame included); EnableAllDisabledButtons undoes exactly that
        public static void DisableAllButtons(MainWindow root, int menu)
        {
            // The list is kept between calls, so two Disable calls before one Enable are undone
            // together. Buttons that were already disabled are not recorded and stay disabled.
            if (DisabledButtons == null) DisabledButtons = new List<Button>();
            Disable(root);
        }

        static void Disable(DependencyObject o)
        {
            if (o is Button && (o as Button).IsEnabled)
            {
                (o as Button).IsEnabled = false;
                DisabledButtons.Add(o as Button);
            }
            // Only the visual tree is walked, so buttons not yet in it are not reached.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(o); i++) Disable(VisualTreeHelper.GetChild(o, i));
        }

        public static void EnableAllDisabledButtons()
        {
            if (DisabledButtons == null) return;
            foreach (Button b in DisabledButtons) b.IsEnabled = true;
            DisabledButtons.Clear();
        }

        // check-mark look: green background
        public static void SetOkButton(Button b, bool ok)
        {
            if (ok) b.Background = BrushOk;
            else b.ClearValue(Control.BackgroundProperty);
        }

        public static void ToggleOkButton(Button b, ref bool ok)
        {
            ok = !ok;
            SetOkButton(b, ok);
        }

        public static void SetRadioButton(Button b, bool on) { SetOkButton(b, on); }

        // PageProgEdit: the value is kept in Uid (survives the XAML cloning of the rows); "1"/"0" for bool
        public static void SetButtonWithUid(Button b, int value, string caption)
        {
            b.Uid = value.ToString();
            b.Content = caption;
        }

        public static int GetButtonUid(Button b)
        {
            int i;
            return int.TryParse(b.Uid, out i) ? i : 0;
        }

        public static int SetNextButtonValueUid(Button b, int count)
        {
            // This cycles through 0..count-1: with count 3, 2 becomes 0. A Uid that is not a
            // number counts as 0.
            int v = (GetButtonUid(b) + 1) % count;
            b.Uid = v.ToString();
            return v;
        }

        public static void SetBoolButtonUid(Button b, bool v) { b.Uid = v ? "1" : "0"; }

        public static bool GetOkButtonUid(Button b) { return b.Uid == "1"; }

        public static bool ToggleBoolButtonUid(Button b)
        {
            bool v = !GetOkButtonUid(b);
            SetBoolButtonUid(b, v);
            return v;
        }

        public static void SetOkButtonWithUid(Button b, bool ok)
        {
            SetBoolButtonUid(b, ok);
            SetOkButton(b, ok);
        }

        public static void ToggleOkButtonUid(Button b) { SetOkButtonWithUid(b, !GetOkButtonUid(b)); }

        // top left corner of the control on the screen (WPF units)
        public static void GetButtonAbsolutePos(object sender, out double x, out double y)
        {
            // The offset is relative to AppWindow, and adding Left/Top gives the screen position.
            // The sender must be a Visual inside AppWindow.
            Point p = (sender as Visual).TransformToAncestor(App.AppWindow).Transform(new Point(0, 0));
            x = p.X + App.AppWindow.Left;
            y = p.Y + App.AppWindow.Top;
        }

        // ---------------------------------------------------------------- keypad and keyboard

        public static void ShowNumTast(int x, int y, bool minusAllowed, TextBox tb)
        {
            NumTastatur n = NT;
            n.TB = tb;
            n.MinusAllowed = minusAllowed;
            // Handlers from an earlier edit are cleared first; StartNumEdit sets new ones after
            // the keypad is shown.
            n.SetEnterDelegate(null);
            n.SetCancelDelegate(null);
            n.ButtonMinus.Visibility = minusAllowed ? Visibility.Visible : Visibility.Hidden;
            n.ButtonKomma.Visibility = Visibility.Visible;
            n.Left = x;
            n.Top = y;
            n.Show();
            NumTastActive = true;
            PreventFocusLost = true;
        }

        // NT.TB stays set: enter delegates read it after HideNumTast
        public static void HideNumTast()
        {
            if (nt != null) nt.Hide();
            NumTastActive = false;
            PreventFocusLost = false;
        }

        // edit the number of btn in tb (shown in its place) with the keypad
        public static void StartNumEdit(int x, int y, bool minusAllowed, Button btn, TextBox tb, NumTastatur.NumTastEnterDelegate enter, NumTastatur.NumTastCancelDelegate cancel)
        {
            NumTastButton = btn;
            tb.Text = btn.Content == null ? "" : btn.Content.ToString();
            tb.Visibility = Visibility.Visible;
            tb.Focus();
            tb.SelectAll();
            ShowNumTast(x, y, minusAllowed, tb);
            NT.SetEnterDelegate(enter);
            NT.SetCancelDelegate(cancel);
        }

        public static void EndNumEdit()
        {
            HideNumTast();
            if (nt != null && nt.TB != null) nt.TB.Visibility = Visibility.Hidden;
        }

        // full keyboard at the given top, across the screen; multiLine: Enter writes a line break
        public static void ShowTastatur(int top, TextBox tb, bool multiLine)
        {
            Tastatur k = T;
            k.TB = tb;
            k.MultiLine = multiLine;
            k.SetEnterDelegate(null);
            k.SetCancelDelegate(null);
            k.Top = top;
            // A 1000-wide keyboard is centred on the window; in a narrower window it starts at the
            // left edge.
            k.Left = App.AppWindow.Left + Math.Max(0, (App.AppWindow.ActualWidth - 1000) / 2);
            k.Show();
            tb.Focus();
            TastActive = true;
            PreventFocusLost = true;
        }

        public static void HideTastatur()
        {
            if (t != null) t.Hide();
            TastActive = false;
            PreventFocusLost = false;
        }

        // KeyDown of number boxes: true = swallow. Digits up to vkDigits before and nkDigits after the separator,
        // one separator (only if nkDigits > 0), minus at the start where the keypad allows it; editing keys pass.
        public static bool PositionEditKeyDownHandled(TextBox tb, Key key, int vkDigits, int nkDigits)
        {
            string ein;
            if (key >= Key.D0 && key <= Key.D9) ein = (key - Key.D0).ToString();
            else if (key >= Key.NumPad0 && key <= Key.NumPad9) ein = (key - Key.NumPad0).ToString();
            else if (key == Key.OemComma || key == Key.OemPeriod || key == Key.Decimal) ein = ",";
            else if (key == Key.OemMinus || key == Key.Subtract) ein = "-";
            else return !(key == Key.Back || key == Key.Delete || key == Key.Left || key == Key.Right || key == Key.Home || key == Key.End || key == Key.Tab);

            // The candidate text is built as the box would read after this key replaces the
            // selection, with "." read as ",", so the checks below judge the result and not the
            // key alone. Example with vkDigits 3 and nkDigits 4: "12,345" plus "6" at the end
            // gives "12,3456" and passes, but one more digit makes five decimals and is swallowed.
            string neu = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.SelectionStart, ein).Replace('.', ',');
            // A minus passes only at position 0, only as the single minus in the result, and only
            // while the keypad is attached to this very box and allows minus; a box typed into
            // without the keypad never takes a minus.
            if (ein == "-") return !(tb.SelectionStart == 0 && neu.LastIndexOf('-') == 0 && nt != null && nt.TB == tb && nt.MinusAllowed);
            // A separator is refused when no decimals are allowed or when it would be the second
            // one.
            if (ein == "," && (nkDigits <= 0 || neu.IndexOf(',') != neu.LastIndexOf(','))) return true;
            string[] teile = neu.TrimStart('-').Split(',');
            // The minus is stripped before counting, so "-123" fits vkDigits 3.
            return teile[0].Length > vkDigits || (teile.Length > 1 && teile[1].Length > nkDigits);
        }

        public static bool DataGridRowVisble(DataGrid dg, int rowIdx)
        {
            DataGridRow row = dg.ItemContainerGenerator.ContainerFromIndex(rowIdx) as DataGridRow;
            if (row == null || !row.IsVisible) return false;
            Point p = row.TransformToAncestor(dg).Transform(new Point(0, 0));
            // A row counts only when it lies fully inside the grid's height. Rows without a
            // generated container return false.
            return p.Y >= 0 && p.Y + row.ActualHeight <= dg.ActualHeight;
        }

        // runs everything queued on the dispatcher down to background priority (pages busy-wait on it)
        public static void DoEvents()
        {
            // Invoke at Background priority returns only after the queued items of higher priority
            // have run.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        public static void Refresh(UIElement el)
        {
            el.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
        }

        public static void GetTextSize(TextBlock tb, ref double w, ref double h)
        {
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            w = tb.DesiredSize.Width;
            h = tb.DesiredSize.Height;
        }

        // after a language change: the "~" captions of D's tables
        public static void TranslateContents()
        {
            foreach (string[] a in new[] { aTolArt, aDataVerbindung, aDataModus })
                for (int i = 0; i < a.Length; i++) a[i] = Translate.TranslateString(a[i]);
            foreach (sLabel[] a in new[] { aDauerAntasten, aPcAutoOff, aDisplayAutoOff, aAntastFakt })
                for (int i = 0; i < a.Length; i++) a[i].Label = Translate.TranslateString(a[i].Label);
            foreach (sAntastGeschw[] a in new[] { aAntastGeschw, aGeschw, aProgVerfahrGeschw })
                for (int i = 0; i < a.Length; i++) a[i].Label = Translate.TranslateString(a[i].Label);
            for (int i = 0; i < aZoomX.Length; i++)
            {
                aZoomX[i].Label_mm = Translate.TranslateString(aZoomX[i].Label_mm);
                aZoomX[i].Label_Inch = Translate.TranslateString(aZoomX[i].Label_Inch);
            }
        }

        // number formatting with the chosen decimal separator (UI thread and new threads)
        public static void SetCultureInfo()
        {
            CultureInfo ci = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            ci.NumberFormat.NumberDecimalSeparator = DecSep;
            Thread.CurrentThread.CurrentCulture = ci;
            // DefaultThreadCurrentCulture covers threads created later. The current thread is set
            // as well, because the default does not change threads that are already running.
            CultureInfo.DefaultThreadCurrentCulture = ci;
        }

        // ---------------------------------------------------------------- USB sticks

        public static string UsbDrive = "";                              // stick of the USB data link (ini)
        public static List<string> LstUsbDrives = new List<string>();    // roots with "\"
        public static List<string> LstUsbDriveNames = new List<string>();
        public static int UsbIdx = 0;
        static DispatcherTimer UsbTimer;

        // lists now, then every second; a change posts 32978 (wParam 1 = the drives could not be read)
        public static void StartUsbDriveControl()
        {
            UsbLesen();
            // The timer and its handler are created once, so repeated Start calls add no second
            // handler.
            if (UsbTimer == null)
            {
                UsbTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                UsbTimer.Tick += (s, e) =>
                {
                    // An IOException while reading the drives is reported with wParam 1, and the
                    // timer keeps running.
                    try { if (UsbLesen()) PostAnApp(32978, 0, 0); }
                    catch (IOException) { PostAnApp(32978, 1, 0); }
                };
            }
            UsbTimer.Start();
        }

        public static void EndUsbDriveControl()
        {
            if (UsbTimer != null) UsbTimer.Stop();
        }

        // true = the sticks changed
        static bool UsbLesen()
        {
            List<string> roots = new List<string>(), namen = new List<string>();
            foreach (DriveInfo di in DriveInfo.GetDrives())
                if (di.DriveType == DriveType.Removable && di.IsReady)
                {
                    roots.Add(di.RootDirectory.FullName);
                    namen.Add((di.VolumeLabel == "" ? "USB" : di.VolumeLabel) + " (" + di.Name.TrimEnd('\\') + ")");
                }
            // Only the drive roots are compared, so a changed volume label alone is not reported.
            if (string.Join("|", roots) == string.Join("|", LstUsbDrives)) return false;
            LstUsbDrives = roots;
            LstUsbDriveNames = namen;
            // UsbIdx goes back to 0 when the stick it pointed to is gone from the end of the list.
            if (UsbIdx >= roots.Count) UsbIdx = 0;
            return true;
        }
    }
}
