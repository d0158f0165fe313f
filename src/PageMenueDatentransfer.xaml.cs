/*
 * A WPF page for choosing how data leaves the device: the connection type (ANT radio, printer, USB
 * and others), the data mode, the ANT channel, ECO flag and device number, the USB drive and
 * whether units are sent. Most choices are written straight into the shared D settings as buttons
 * are clicked. The values D held when the page was created are kept in readonly fields, so
 * CloseCancel can put them back and reopen the port. The host calls HandleOk or HandleCancel
 * before closing and then CloseOk or CloseCancel. Callbacks such as NewAntDeviceNr,
 * AntChannelAssigned, StarConnected, StarInfo and UsbCountChanged update the display when hardware
 * state changes.
 */
using System;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageMenüDatentransfer.xaml
    /// </summary>
    public partial class PageMenüDatentransfer : Page
    {
        // zum Zurücksetzen
        readonly D.tDataVerbindung DataVerbindungMem = D.DataVerbindung;
        /// <summary>
        /// These snapshot fields are read once, when the page object is constructed; CloseCancel
        /// writes each back into D, so every change made on this page is undone on cancel.
        /// </summary>
        readonly D.tDataModus DataModusMem = D.DataModus;

        /// <summary>
        /// Unlike the snapshots, this is a working copy that ButtonEinheiten toggles; it reaches D
        /// only in CloseOk, so cancel discards it without a restore step.
        /// </summary>
        bool EinheitSenden = D.EinheitSenden;

        /// <summary>
        /// The ANT settings are captured too because the channel, ECO, pairing and device-number
        /// handlers change D directly.
        /// </summary>
        readonly int AntChannelMem = D.AntChannel;
        readonly bool AntECOMem = D.AntECO;
        readonly int AntDeviceNrMem = D.AntDeviceNr;
        readonly bool AntPairingMem = D.AntPairing;

        /// <summary>
        /// Set while a finger is on the log box and read only by ButtonTest_Click.
        /// </summary>
        bool Scrolling = false;

        public PageMenüDatentransfer()
        {
            InitializeComponent();

            // The test buttons, the printer log and the ANT send button are hidden when the page
            // is built, so the user never sees them on this page.
            ButtonTest1.Visibility = Visibility.Hidden;
            ButtonTest2.Visibility = Visibility.Hidden;
            TextBoxStarLog.Visibility = Visibility.Hidden;

            ButtonAntSend.Visibility = Visibility.Hidden;

            CanvasTools.Visibility = Visibility.Hidden;

            // vermutlich Probleme mit der Darstellung des Labels
            CanvasWerkzeug.Visibility = Visibility.Hidden;

            // Meldungen ohne weißen Hintergrund
            var Margin = LblPrinterNichtVerbunden.Margin;
            // The not-connected and stick-missing labels get the top margin of the connected
            // label, so all three messages sit in the same spot; ShowDataVerbindung makes at most
            // one of them visible.
            Margin.Top = LblPrinterVerbunden.Margin.Top;
            LblPrinterNichtVerbunden.Margin = Margin;
            LblPrinterStickFehlt.Margin = Margin;

            Margin = CanvasStarPrnt.Margin;
            // The printer and USB canvases are moved to the left edge.
            Margin.Left = 0;
            CanvasStarPrnt.Margin = Margin;

            Margin = CanvasUSB.Margin;
            Margin.Left = 0;
            CanvasUSB.Margin = Margin;

            ProgressBar.Visibility = Visibility.Hidden;

            // Every call to StartUsbDriveControl here is matched by EndUsbDriveControl in both
            // CloseCancel and CloseOk. GetAndShowUsbDrives resets UsbIdx to 0.
            D.StartUsbDriveControl();
            GetAndShowUsbDrives();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Controls are translated first, then button captions are read from D arrays indexed
            // by the enum value, so each array needs one entry per enum value.
            Translate.TranslateChildControls(this);

            ShowDataVerbindung();
            ButtonDataVerbindung.Content = D.aDataVerbindung[(int)D.DataVerbindung];
            ButtonDataModus.Content = D.aDataModus[(int)D.DataModus];
            // If the channel label has no content, the null-conditional gives an empty string and
            // the caption becomes just " 2" for channel 2.
            ButtonAntChannel.Content = LblAntChannel.Content?.ToString() + " " + D.AntChannel.ToString();
            D.SetOkButton(ButtonAntECO, D.AntECO);
            D.SetOkButton(ButtonEinheiten, EinheitSenden);

            SetAntDeviceNr();
        }

        public bool HandleCancel()
        {
            return true; // zurück erlaubt
        }

        /// <summary>
        /// Leaving with OK is refused only when the ANT radio connection is selected and ANT is not
        /// connected; every other connection type is allowed.
        /// </summary>
        public bool HandleOk()
        {
            // ANT verbunden?
            if (D.DataVerbindung == D.tDataVerbindung.dvMarComFunk)
            {
                if (ANT.Connected) return true; // weiter erlaubt
                return false;
            }
            return true; // weiter erlaubt
        }

        /// <summary>
        /// The settings are restored before ClosePort and OpenPort, so the port is reopened for the
        /// original connection type and not for the one last chosen on the page.
        /// </summary>
        public void CloseCancel()
        {
            // TextBoxen zurücksetzen
            ANT.TextBoxLog = null; // nochmal zurücksetzen, könnte veraltet sein
            D.EndUsbDriveControl();
            D.DataVerbindung = DataVerbindungMem; // wieder auf gespeicherten Schalterwert stellen
            D.DataModus = DataModusMem; // wieder auf gespeicherten Schalterwert stellen
            D.AntChannel = AntChannelMem; // wieder auf gespeicherten Schalterwert stellen
            D.AntECO = AntECOMem; // wieder auf gespeicherten Schalterwert stellen
            D.AntDeviceNr = AntDeviceNrMem; // wieder auf gespeicherten Schalterwert stellen
            D.AntPairing = AntPairingMem; // wieder auf gespeicherten Schalterwert stellen
            DataSend.ClosePort(); // unabhängig von evtl. veränderter ANT-Einstellung schließen wegen Abbruch
            DataSend.OpenPort(D.DataVerbindung); // entsprechend der gespeicherten Einstellung öffnen
        }

        public void CloseOk()
        {
            // TextBoxen zurücksetzen
            ANT.TextBoxLog = null; // nochmal zurücksetzen, könnte veraltet sein
            D.EndUsbDriveControl();
            D.EinheitSenden = EinheitSenden; // Wert in CPU
            // The index is checked against LstUsbDrives; if it is out of range, D.UsbDrive keeps
            // its previous value.
            if (D.UsbIdx < D.LstUsbDrives.Count) D.UsbDrive = D.LstUsbDrives[D.UsbIdx];
        }



        /// <summary>
        /// When called from another thread, it runs itself again synchronously on the UI dispatcher
        /// and returns that result; on the UI thread it returns true.
        /// </summary>
        private bool DoCheapGuiAccess(int percent)
        {
            if (!Dispatcher.CheckAccess())
            {
                return (bool)Dispatcher.Invoke(new Func<int, bool>(DoCheapGuiAccess), new object[] { percent });
            }
            return true;
        }

        /// <summary>
        /// All four canvases are hidden and both log boxes detached first, then only the panel for
        /// the current connection is shown; a connection value with no case leaves every panel
        /// hidden.
        /// </summary>
        private void ShowDataVerbindung()
        {
            CanvasAnt.Visibility = Visibility.Hidden;
            CanvasLog.Visibility = Visibility.Hidden;
            CanvasStarPrnt.Visibility = Visibility.Hidden;
            CanvasUSB.Visibility = Visibility.Hidden;

            ANT.TextBoxLog = null;
            Star.TextBoxLog = null;

            switch (D.DataVerbindung)
            {
                case D.tDataVerbindung.dvMarComFunk:
                    // The log canvas is shown and wired to ANT only when LogDataTransfer is set.
                    if (D.LogDataTransfer)
                    {
                        CanvasLog.Visibility = Visibility.Visible;
                        ANT.TextBoxLog = TextBoxLog;
                    }
                    CanvasAnt.Visibility = Visibility.Visible;
                    AntShowVerbindung();
                    break;

                case D.tDataVerbindung.dvDrucker:
                    CanvasStarPrnt.Visibility = Visibility.Visible;
                    string printer;
                    // "..." is shown when Star has found no printer.
                    if (Star.Found) printer = Star.PrinterName; else printer = "...";
                    // Three states: connected shows the connected label; not connected but
                    // Bluetooth active shows not-connected plus the progress bar; otherwise the
                    // stick-missing label is shown. This method does not hide the progress bar;
                    // StarConnected does.
                    if (Star.Connected)
                    {
                        LblPrinterVerbunden.Visibility = Visibility.Visible;
                        LblPrinterNichtVerbunden.Visibility = Visibility.Hidden;
                        LblPrinterStickFehlt.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        if (Star.BluetoothActive)
                        {
                            LblPrinterVerbunden.Visibility = Visibility.Hidden;
                            LblPrinterNichtVerbunden.Visibility = Visibility.Visible;
                            LblPrinterStickFehlt.Visibility = Visibility.Hidden;
                            ProgressBar.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            LblPrinterVerbunden.Visibility = Visibility.Hidden;
                            LblPrinterNichtVerbunden.Visibility = Visibility.Hidden;
                            LblPrinterStickFehlt.Visibility = Visibility.Visible;
                        }
                    }
                    LblPrinter.Content = printer;
                    InvalidateVisual(); // refresh
                    break;

                case D.tDataVerbindung.dvUSB:
                    CanvasUSB.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void ButtonDataVerbindung_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Cycles through the connection types by integer value and wraps at 5, so 3 goes to 4
            // and 4 goes to 0.
            D.DataVerbindung = (D.tDataVerbindung)((int)D.DataVerbindung + 1);
            if ((int)D.DataVerbindung >= 5) D.DataVerbindung = 0;
            ButtonDataVerbindung.Content = D.aDataVerbindung[(int)D.DataVerbindung];
            ShowDataVerbindung();

            // For ANT no port is opened here; connecting is left to ButtonAntConnect. A printer
            // port is opened only when no printer is connected, with the search button disabled
            // until StarConnected enables it again. Every other type is opened at once.
            DataSend.ClosePort(); // immer schließen, ANT-Verbindung ggf. erhalten
            if (D.DataVerbindung == D.tDataVerbindung.dvMarComFunk)
            {
                AntShowVerbindung(); // für den Fall, dass ANT-Verbindung noch erhalten
            }
            else
            {
                if (D.DataVerbindung == D.tDataVerbindung.dvDrucker)
                {
                    if (!Star.Connected)
                    {
                        ProgressBar.Visibility = Visibility.Visible;
                        ButtonStarPrntSearch.IsEnabled = false;
                        DataSend.OpenPort(D.DataVerbindung);
                    }
                }
                else
                {
                    DataSend.OpenPort(D.DataVerbindung);
                }
            }
            // Lets the main window update its data-transfer button for the new connection.
            App.AppWindow.SetButtonDatenübertragung();
        }

        public void UsbCountChanged()
        {
            GetAndShowUsbDrives();
        }

        /// <summary>
        /// Always starts again at the first drive, or shows "USB ?" when there are no drive names.
        /// </summary>
        private void GetAndShowUsbDrives()
        {
            D.UsbIdx = 0;
            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            else
                ButtonPort.Content = "USB ?";
        }

        /// <summary>
        /// UsbIdx is saved and restored around GetAndShowUsbDrives because that call resets it to
        /// 0. It then returns false and shows "USB ?" if the list is empty or the index is past its
        /// end; for example, index 2 with two drives gives false.
        /// </summary>
        private bool CtrlUsb()
        {
            var PrevUsbIdx = D.UsbIdx; // sonst wird UsbIdx verstellt, falls innerhalb GetAndShowUsbDrives ein ungültiger Index eingestellt wird
            GetAndShowUsbDrives();
            D.UsbIdx = PrevUsbIdx; // wieder zurückstellen
            if (D.LstUsbDriveNames.Count > 0 && D.UsbIdx < D.LstUsbDriveNames.Count)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
                return true;
            }
            else
            {
                ButtonPort.Content = "USB ?";
                return false;
            }
        }

        private void ButtonPort_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // With three drives the index moves 2 to 3 and wraps to 0. With no drives it wraps to
            // 0 and the caption is left as it was.
            D.UsbIdx++;
            if (D.UsbIdx >= D.LstUsbDriveNames.Count) D.UsbIdx = 0;

            if (D.LstUsbDriveNames.Count > 0)
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
        }

        private void ButtonDataModus_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            D.DataModus = (D.tDataModus)((int)D.DataModus + 1);
            // Wraps at 2, so the two data modes alternate on each click.
            if ((int)D.DataModus >= 2) D.DataModus = 0;
            ButtonDataModus.Content = D.aDataModus[(int)D.DataModus];
        }

        /// <summary>
        /// A device number received from outside ends pairing mode, so the number is shown instead
        /// of dots.
        /// </summary>
        public void NewAntDeviceNr(int DeviceNr)
        {
            D.AntDeviceNr = DeviceNr;
            D.AntPairing = false;
            SetAntDeviceNr();
        }

        /// <summary>
        /// The button's Uid is its state flag: "1" means the button offers disconnect, "0" means
        /// connect; ButtonAntConnect_Click branches on it.
        /// </summary>
        public void AntChannelAssigned(int Assigned)
        {
            if (Assigned == 1)
            {
                ButtonAntConnect.Content = LblTrennen.Content;
                ButtonAntConnect.Uid = "1";
            }
            else
            {
                ButtonAntConnect.Content = LblVerbinden.Content;
                ButtonAntConnect.Uid = "0";
            }
        }

        /// <summary>
        /// Same captions as AntChannelAssigned, but based on whether the ANT port is open rather
        /// than on a reported channel assignment.
        /// </summary>
        public void AntShowVerbindung()
        {
            if (ANT.Opened)
            {
                ButtonAntConnect.Content = LblTrennen.Content;
                ButtonAntConnect.Uid = "1";
            }
            else
            {
                ButtonAntConnect.Uid = "0";
                ButtonAntConnect.Content = LblVerbinden.Content;
            }
        }

        /// <summary>
        /// Whatever value is passed in, the progress bar is hidden, search is enabled again and the
        /// whole panel is redrawn from the current Star state.
        /// </summary>
        public void StarConnected(int Connected)
        {
            ProgressBar.Visibility = Visibility.Hidden;
            ButtonStarPrntSearch.IsEnabled = true;
            ShowDataVerbindung();
        }

        /// <summary>
        /// Info pairs are appended only while the printer log box is visible; it is hidden when the
        /// page is built.
        /// </summary>
        public void StarInfo(int Info1, int Info2)
        {
            if (TextBoxStarLog.Visibility == Visibility.Visible)
                TextBoxStarLog.Text += Info1.ToString() + " " + Info2.ToString() + "\r\n";
        }


        private void ButtonAntConnect_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // For connect, the port is closed before it is opened on the current connection type;
            // for disconnect, it is only closed. The caption is then refreshed from ANT.Opened.
            if (ButtonAntConnect.Uid != "1") // link war Verbinden
            {
                DataSend.ClosePort(); // schließen für den Fall, dass PairPeripherial auf altem Kanal offen gehalten wird
                DataSend.OpenPort(D.DataVerbindung); // öffnen, wird automatisch verbunden und nach Sensor gesucht
            }
            else // link war Trennen
            {
                DataSend.ClosePort(); // schließen, wenn PairPeripherial auf altem Kanal offen gehalten wird
            }
            AntShowVerbindung(); // immer anzeigen, kann an dieser Stelle bei USB, Drucker auf dem Kommando noch nicht corretc sein
        }

        private void ButtonAntReset_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // Toggles pairing mode; while pairing, the device number shows as dots.
            D.AntPairing = !D.AntPairing;
            SetAntDeviceNr();
        }

        private void TextBoxLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Once the log passes 200 lines it is cleared entirely rather than trimmed, then
            // scrolled to the newest text.
            if (TextBoxLog.LineCount > 200) TextBoxLog.Clear();
            TextBoxLog.ScrollToEnd();
        }

        public void SetAntDeviceNr()
        {
            // Device number 42 shows as "D00042"; pairing mode or the value -1 shows dots.
            if (D.AntPairing || D.AntDeviceNr == -1)
                ButtonAntDeviceNr.Content = "D . . . . .";
            else
                ButtonAntDeviceNr.Content = "D" + D.AntDeviceNr.ToString("D5");
        }

        private void ButtonAntChannel_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // The channel cycles 1, 2, 3: from 3 the increment gives 4, which wraps to 1.
            D.AntChannel++;
            if (D.AntChannel > 3) D.AntChannel = 1;
            ButtonAntChannel.Content = LblAntChannel.Content?.ToString() + " " + D.AntChannel.ToString();
        }

        private void ButtonAntECO_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            // The flag is passed by ref, so D.AntECO itself is flipped immediately, unlike the
            // unit flag, which is a local copy.
            D.ToggleOkButton(ButtonAntECO, ref D.AntECO);
        }

        private void ButtonAntSend_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Sends only the first stored measurement, and only when the list is not empty.
            if (D.LstMesswerte.Count > 0) DataSend.MesswertSenden(D.LstMesswerte[0], false);
        }

        /// <summary>
        /// This button only offers help.
        /// </summary>
        private void ButtonAntDeviceNr_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
        }

        private void ButtonTest_Click(object sender, RoutedEventArgs e)
        {
            // Appends nothing while the log is being touched.
            if (!Scrolling)
                TextBoxLog.AppendText("");
        }

        /// <summary>
        /// The touch-down and touch-up handlers bracket a finger scroll on the log.
        /// </summary>
        private void TextBoxLog_TouchDown(object sender, TouchEventArgs e)
        {
            Scrolling = true;
        }

        private void TextBoxLog_TouchUp(object sender, TouchEventArgs e)
        {
            Scrolling = false;
        }

        /// <summary>
        /// Resets the display to the not-connected state with "..." as the name and starts the
        /// asynchronous connect; StarConnected restores the button and progress bar when it reports
        /// back.
        /// </summary>
        private void ButtonStarPrntSearch_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;

            ProgressBar.Visibility = Visibility.Visible;
            ButtonStarPrntSearch.IsEnabled = false;
            LblPrinter.Content = "...";
            LblPrinterNichtVerbunden.Visibility = Visibility.Visible;
            LblPrinterVerbunden.Visibility = Visibility.Hidden;
            LblPrinterStickFehlt.Visibility = Visibility.Hidden;
            InvalidateVisual(); // refresh
            Star.ConnectPrinterAsync();
        }

        private void ButtonStarTest_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            string Name;
            // Asks Star to pair a printer.
            Star.PairPrinter(out Name);
        }

        /// <summary>
        /// Any mouse press in the grid is passed to ShowHelp first, before the controls receive it.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void ButtonEinheiten_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Toggles the local copy; D.EinheitSenden changes only in CloseOk.
            D.ToggleOkButton(ButtonEinheiten, ref EinheitSenden);
        }

        private void ButtonTest1_Click(object sender, RoutedEventArgs e)
        {
            // Both test handlers print a bitmap from the PrintSymbols folder with a caption and a
            // numeric argument.
            Star.DoPrintPic("PrintSymbols\\StarAntastenVonUnten.bmp", "Monochrom Bild 40x40", 40);
        }

        private void ButtonTest2_Click(object sender, RoutedEventArgs e)
        {
            Star.DoPrintPic("PrintSymbols\\Antastung_von_unten_100.bmp", "Button-Bild Skaliert", 60);
        }
    }
}
