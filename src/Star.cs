/*
 * Drives a Bluetooth receipt printer and translates the WPF interface. Star first searches StarIO
 * Bluetooth ports for one that answers a status request. If none does, it discovers nearby devices
 * whose name contains "STAR L200", pairs an unpaired one and searches again. The answering port is
 * kept in the static PortName, which every later print and status check uses. Progress goes to
 * D.PostMessage with App.AppWindowHandle and the WM_STAR_ constants, and the static flags Found,
 * Connected, BluetoothActive and DoCheckConnected carry state between the connect and check
 * methods. Translate swaps "~"-prefixed keys for values from a per-language ini file and keeps a
 * reverse cache so texts can be re-translated after a language change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using InTheHand.Net.Sockets; // Nuget package InTheHand.Net.Personal
using StarMicronics.StarIO; // StarPrinter .Net library
using StarPRNTSDK;  // universal driver
using System.Text;
using InTheHand.Net;  // Nuget package InTheHand.Net.Personal
using InTheHand.Net.Bluetooth;
using IniFileLib;
using System.Windows;
using System.Drawing;
using System.Threading.Tasks;
using StarMicronics.StarIOExtension;  // StarPrinter .Net library

namespace _817_WPF {

  /// <summary>
  /// Everything the connect, check and print paths use is static, so the class holds one connection
  /// for the whole process.
  /// </summary>
  internal class Star {
    /// <summary>
    /// Model is set to L200 by ConnectPrinter and CheckConnectedAsyncMethod, and its PortSettings
    /// is passed to every status request and command send.
    /// </summary>
    private static ModelInformation modelInfo = new ModelInformation();
    public static bool BluetoothActive = false;
    public static bool DoCheckConnected = false;
    public static bool Found = false;
    public static bool Connected = false;
    public static string PrinterName = "";
    public static string ModelName = "";
    public static string PortName = "";
    /// <summary>
    /// Four consecutive codes passed to D.PostMessage; the two numbers sent with them vary by step,
    /// e.g. ConnectPrinter sends WM_STAR_Info with 20 and then 0, 1, 2 or 3.
    /// </summary>
    public const int WM_STAR_Connected = 39768;
    public const int WM_STAR_Printed = 39769;
    public const int WM_STAR_Error = 39770;
    public const int WM_STAR_Info = 39771;

    /// <summary>
    /// ConnectPrinter sets two-inch paper and German language on this shared instance at every
    /// connect attempt.
    /// </summary>
    public static StarPRNTSDK.ReceiptInformationManager receiptInfo = new StarPRNTSDK.ReceiptInformationManager();

    public StarPRNTSDK.ReceiptInformationManager ReceiptInformationManager { get; set; }

    public enum ReceiptType {
      Text,
      TextUTF8,
      Raster,
      RasterBothScale,
      RasterScale,
      RasterCoupon,
      RasterCouponRotation90,
      TextLabel,
      Unknown
    }
    /// <summary>
    /// One command builder shared by all print methods; each clears it first, so two print calls
    /// that interleave would mix their commands.
    /// </summary>
    public static ICommandBuilder builder = StarIoExt.CreateCommandBuilder(Emulation.StarPRNT);
    public static TextBox TextBoxLog = null;
    /// <summary>
    /// Assigned only in ConnectPrinterAsyncMethod after a pairing request succeeds;
    /// UnconnectPrinter reads it and stays null until then.
    /// </summary>
    private static BluetoothDeviceInfo StarDevice;

    private static void Log(string stringToPrint) {
      if (TextBoxLog != null) {
      }
    }
    ///////////////////////
    // Pair and find printers //
    ///////////////////////

    public static bool PairPrinter(out string printerName) {

      // Stays empty unless the user confirms the dialog.
      printerName = "";

      BluetoothDeviceInfo device = null;
      InTheHand.Windows.Forms.SelectBluetoothDeviceDialog selectBluetoothDeviceDialog = new InTheHand.Windows.Forms.SelectBluetoothDeviceDialog();

      //Select device manually
      if (selectBluetoothDeviceDialog.ShowDialog() == DialogResult.OK) {
        device = selectBluetoothDeviceDialog.SelectedDevice;
        printerName = device.DeviceName;
      }
      ////////////
      // Discovery device //
      ////////////

      //Search all devices paired or not
      BluetoothAddress[] address = new BluetoothAddress[1000];
      List<string> Localname = new List<string>();
      BluetoothClient cli = new BluetoothClient();
      BluetoothDeviceInfo[] localDevice = cli.DiscoverDevices();


      for (int count = 0; count < localDevice.Length; count++) {

        address[count] = localDevice[count].DeviceAddress;
        Localname.Add(localDevice[count].DeviceName);
      }

      // True exactly when the dialog returned OK with a selected device.
      return device != null;
    }


    /// <summary>
    /// ConnectSema is set before the background run and cleared after the await, so a call made
    /// while a connect is running returns without doing anything.
    /// </summary>
    static public async void ConnectPrinterAsync() {

      if (!ConnectSema) {
        ConnectSema = true;
        await Task.Run(() => ConnectPrinterAsyncMethod());
        ConnectSema = false;
      }

    }
    /// <summary>
    /// Tries the StarIO port search first and only falls back to Bluetooth discovery and pairing
    /// when that finds no answering printer.
    /// </summary>
    static void ConnectPrinterAsyncMethod() {
      DoCheckConnected = false;
      PrinterName = "";
      D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 0, 1);
      // ConnectPrinter already sets Found, Connected and PrinterName and sends its own messages.
      if (!ConnectPrinter()) {
        List<BluetoothDeviceInfo> LstStarDevices = new List<BluetoothDeviceInfo>();
        SrchPrintDevices(ref LstStarDevices);
        // No device name matched, or discovery threw and left the list empty.
        if (LstStarDevices.Count == 0) {
          Found = false;
          Connected = false;
          PrinterName = "";
          D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 1);
          D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 0, 2);
          DoCheckConnected = true;
          return;
        }
        // Only unpaired devices are tried; the first that pairs becomes StarDevice, and the port
        // search runs once more. A device that is paired but did not answer in ConnectPrinter is
        // not retried here.
        for (int i = 0; i < LstStarDevices.Count; i++) {
          if (!IsPaired(LstStarDevices[i])) {
            D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 0, 3);
            if (PairPrinter(LstStarDevices[i])) {
              StarDevice = LstStarDevices[i];
              Connected = ConnectPrinter();
              DoCheckConnected = true;
              return;
            }
          }
        }
        // Reached when no pairing succeeded; Found still holds the value ConnectPrinter left.
        if (!Found) {
          Found = false;
          Connected = false;
          PrinterName = "";
          D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 2);
          D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 0, 4);
          DoCheckConnected = true;
          D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 0, 5);
        }
      }
      // Set on every path, which is what lets CheckConnectedAsync start running its checks.
      DoCheckConnected = true;
    }

    public static void UnconnectPrinter() {
      // Any exception is swallowed, including the one thrown when StarDevice was never assigned.
      try {
        InTheHand.Net.Bluetooth.BluetoothSecurity.RemoveDevice(Star.StarDevice.DeviceAddress);
      } catch {
      }
    }

    /// <summary>
    /// Clears the caller's list, then adds every discovered device whose name contains "STAR L200"
    /// as a case-sensitive substring, e.g. a longer name that merely includes it.
    /// </summary>
    static void SrchPrintDevices(ref List<BluetoothDeviceInfo> LstStarDevices) {
      LstStarDevices.Clear();
      try {
        //Discovery devices
        D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 10, 0);
        BluetoothClient cli = new BluetoothClient();
        BluetoothDeviceInfo[] localDevice = cli.DiscoverDevices();

        foreach (BluetoothDeviceInfo device in localDevice) {

          if (device.DeviceName.IndexOf("STAR L200") >= 0) {

            LstStarDevices.Add(device);
          }
        }
        // A discovery that completes, even with no match, counts as Bluetooth being available.
        BluetoothActive = true;
        D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 10, 1);
      } catch {
        // On any failure the list holds only what was added before the exception.
        BluetoothActive = false;
        D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 3);
        D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 10, 2);
      }
    }

    /// <summary>
    /// Asks the Bluetooth stack for up to 255 devices with the flags the comment below describes as
    /// already paired, and matches them with BluetoothDeviceInfo.Equals.
    /// </summary>
    static bool IsPaired(BluetoothDeviceInfo device) {
      BluetoothClient cli = new BluetoothClient();
      // look for already paired printers
      BluetoothDeviceInfo[] paired = cli.DiscoverDevices(255, false, true, false, false);
      for (int i = 0; i < paired.Length; i++) {
        if (device.Equals(paired[i])) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Registers an authentication handler that confirms every request and enables the serial-port
    /// service on the device. It then sends a pairing request with a fixed PIN and returns its
    /// result.
    /// </summary>
    static bool PairPrinter(BluetoothDeviceInfo StarDevice) {
      EventHandler<BluetoothWin32AuthenticationEventArgs> bluetoothWin32AuthenticationHandler = new EventHandler<BluetoothWin32AuthenticationEventArgs>(PairHandleRequests);
      BluetoothWin32Authentication bluetoothWin32Authentication = new BluetoothWin32Authentication(bluetoothWin32AuthenticationHandler);
      StarDevice.SetServiceState(InTheHand.Net.Bluetooth.BluetoothService.SerialPort, true, true);

      // Pair bluetooth device
      return InTheHand.Net.Bluetooth.BluetoothSecurity.PairRequest(StarDevice.DeviceAddress, "1234");
    }

    /// <summary>
    /// Accepts every authentication request without asking the user.
    /// </summary>
    static private void PairHandleRequests(object sender, BluetoothWin32AuthenticationEventArgs e) {
      e.Confirm = true;
    }

    ///////////////////////
    // Connect printer //
    ///////////////////////
    static bool ConnectPrinter() {
      // For each Bluetooth port StarIO reports, it records model and port and asks for status with
      // a 3000 ms timeout; the first success sets Connected, posts the connected message and
      // returns true.
      D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 20, 0);
      // Star PRNT SDK Model:
      modelInfo.Model = StarPRNTSDK.PrinterModel.L200;

      // when sensing the printer status, information of receipt paper is also sensed at the same time
      receiptInfo.PaperSize.Type = PaperSizeType.TwoInch;

      // Use to create textReceiptData. It becomes a parameter
      // of StarPRNTSDK.Communication.SendData().
      // Normally, recommend when print data is text only.
      receiptInfo.Language.Type = LanguageType.German;

      StarMicronics.StarIO.StarPrinterStatus status = new StarPrinterStatus();
      CommunicationResult result;
      List<PortInfo> ListPortInfo = new List<PortInfo>();
      // Bluetooth
      D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 20, 1);
      // ModelName and PortName are reset before the loop so a failed search does not leave values
      // from an earlier printer.
      ListPortInfo = SearchPrinterWithInterfaceType(PrinterInterfaceType.Bluetooth);
      Star.ModelName = "";
      Star.PortName = "";
      D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 21, ListPortInfo.Count);
      if (ListPortInfo.Count > 0) {
        Star.BluetoothActive = true;
        Found = true;
        // A port with ModelName M and PortName P gives PrinterName "M / P". If every port fails,
        // PortName keeps the last one tried, and Print and CheckConnectedAsyncMethod will use it.
        for (int count = 0; count < ListPortInfo.Count; count++) {
          Star.ModelName = ListPortInfo[count].ModelName;
          Star.PortName = ListPortInfo[count].PortName;
          Star.PrinterName = Star.ModelName + " / " + Star.PortName;
          PrinterName = Star.PrinterName;
          result = Communication.RetrieveStatus(ref status, Star.PortName, modelInfo.PortSettings, 3000);
          if (result.Result == Communication.Result.Success) {
            D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 20, 2);
            Star.Connected = true;
            D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 1, 0);
            return Connected;
          } else {
            Star.Connected = false;
          }

        }
        if (Star.Connected == false) D.PostMessage(App.AppWindowHandle, WM_STAR_Info, 20, 3);
      } else {
        // No port was reported at all, so the state is cleared rather than left from an earlier
        // success.
        Found = false;
        Connected = false;
        PrinterName = "";
        D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 0);
      }


      // On the failed-loop path this is a second connected message with 0, 0, after the info
      // message above.
      if (Star.Connected == false) D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 0);

      return Connected;

    }

    // Only check for connected Star printer
    public static void CheckConnectedAsyncMethod() {
      // Star PRNT SDK Model:
      modelInfo.Model = StarPRNTSDK.PrinterModel.L200;

      // A full reconnect runs when the printer was not found, Bluetooth was not active, or the
      // last check failed.
      if (!(Star.Found && Star.BluetoothActive) || !Star.Connected) {
        // Try to connect the printer if it is not found 
        ConnectPrinterAsyncMethod();
      }
      else {
        Star.BluetoothActive = true;
      }

      // Even right after a successful reconnect, a short 500 ms status request on PortName decides
      // the final Connected value.
      if (Star.Found == true ) {
        StarPrinterStatus receivestatusResult = new StarPrinterStatus();

        CommunicationResult result = Communication.RetrieveStatus(ref receivestatusResult,  // Retrieve status in communication with a printer.
                                                                  Star.PortName, modelInfo.PortSettings, 500);
        if (result.Result == Communication.Result.Success) {
          Star.Connected = true;
          D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 1, 0);
        }
        else {
          D.PostMessage(App.AppWindowHandle, WM_STAR_Connected, 0, 0);
          Star.Connected = false;
        }
      }
      else {
        Star.Connected = false;
      }
    }

    /// <summary>
    /// Does nothing until a connect attempt has finished and set DoCheckConnected, and skips calls
    /// while a check is still running.
    /// </summary>
    static public async void CheckConnectedAsync() {
      if (DoCheckConnected)
        if (!CheckConnectedAsyncActive) {
          CheckConnectedAsyncActive = true;
          await Task.Run(() => CheckConnectedAsyncMethod());
          CheckConnectedAsyncActive = false;
        }
    }

    //////////////////
    // Command Try  //
    //////////////////

    static bool CheckConnectedAsyncActive = false;

    /// <summary>
    /// Guard flag for ConnectPrinterAsync; public, so other code can see whether a connect is in
    /// progress.
    /// </summary>
    public static bool ConnectSema = false;

    /// <summary>
    /// Sends already built bytes to PortName; it relies on ConnectPrinter having set PortName and
    /// on the PortSettings of modelInfo.
    /// </summary>
    public static CommunicationResult Print(byte[] commands, int TimeOut) {
      string portSettings = modelInfo.PortSettings;

      // Sending commands to a printer.
      return Communication.SendCommands(commands, Star.PortName, portSettings, TimeOut);
    }

    /// <summary>
    /// Returns the port list StarIO reports for the interface type; no port settings are needed for
    /// a search.
    /// </summary>
    public static List<PortInfo> SearchPrinterWithInterfaceType(PrinterInterfaceType type) {
      // When searching devices, Communication Setting is unnecessary.
      return StarMicronics.StarIO.Factory.I.SearchPrinter(type);
    }

    /// <summary>
    /// Prints the image file, passing Size as the width argument of AppendBitmap, then the text
    /// with a trailing line feed. Text is encoded as Windows-1252, and the result of the send is
    /// discarded.
    /// </summary>
    public static void DoPrintPic(string FileName, string Text, int Size) {
      Bitmap image = new Bitmap(FileName);
      string encoding = "Windows-1252";
      builder.Clear();
      builder.BeginDocument();

      builder.AppendBitmap(image, false, Size, true, BitmapConverterRotation.Normal);
      builder.Append(System.Text.Encoding.GetEncoding(encoding).GetBytes(Text + "\n"));

      builder.EndDocument();
      var result = Star.Print(builder.Commands, 3000);
      image.Dispose();
    }

    /// <summary>
    /// Skips an empty string, but a null string still goes through, because null + "\n" is "\n", so
    /// null prints a blank line.
    /// </summary>
    public static void BuilderAppendString(string s, string encoding) {
      if (s != "") {
        byte[] temp = System.Text.Encoding.GetEncoding(encoding).GetBytes(s + "\n");
        int i;
        // After Windows-1252 encoding, two byte values are rewritten to other values before they
        // reach the printer, which the print methods set to code page CP437.
        for (i = 0; i < temp.Length; i++)
          if (temp[i] == 0xB0) temp[i] = 0xF8;
          else if (temp[i] == 0xD8) temp[i] = 0xED;
        builder.Append(temp);

      }
    }
    /// <summary>
    /// Builds one job with code page, international set, zero character spacing and left alignment,
    /// then the two print strings of the Messwert, each on its own line.
    /// </summary>
    public static CommunicationResult DoPrintMw(Messwert Mw) {
      builder.Clear();
      builder.BeginDocument();
      bool Test1 = false;
      string encoding;

      if (Test1) {
        encoding = "UTF-8";
        builder.AppendCodePage(StarMicronics.StarIOExtension.CodePageType.CP437);
      } else {
        encoding = "Windows-1252";
        builder.AppendCodePage(StarMicronics.StarIOExtension.CodePageType.CP437);
      }
      builder.AppendInternational(StarMicronics.StarIOExtension.InternationalType.USA);
      builder.AppendCharacterSpace(0);
      builder.AppendAlignment(StarMicronics.StarIOExtension.AlignmentPosition.Left);
      BuilderAppendString(Mw.sValuePrintString1, encoding);
      BuilderAppendString(Mw.sValuePrintString2, encoding);

      builder.EndDocument();
      return Star.Print(builder.Commands, 3000);

    }


    /// <summary>
    /// Same setup as DoPrintMw, but every Messwert adds its two lines into a single job.
    /// </summary>
    public static CommunicationResult DoPrintLstMw( List<Messwert> LstMw) {
      builder.Clear();
      builder.BeginDocument();
      bool Test1 = false;
      string encoding;

      if (Test1) {
        encoding = "UTF-8";
        builder.AppendCodePage(StarMicronics.StarIOExtension.CodePageType.CP437);
      } else {
        encoding = "Windows-1252";
        builder.AppendCodePage(StarMicronics.StarIOExtension.CodePageType.CP437);
      }
      builder.AppendInternational(StarMicronics.StarIOExtension.InternationalType.USA);
      builder.AppendCharacterSpace(0);
      builder.AppendAlignment(StarMicronics.StarIOExtension.AlignmentPosition.Left);
      for (int count = 0; count < LstMw.Count; count++) {
        BuilderAppendString(LstMw[count].sValuePrintString1, encoding);
        BuilderAppendString(LstMw[count].sValuePrintString2, encoding);
      }

      builder.EndDocument();
      // The timeout grows by 200 ms per entry, e.g. 5 entries give 3000 + 5 * 200 = 4000 ms.
      return Star.Print(builder.Commands, 3000 +LstMw.Count * 200);

    }

    /// <summary>
    /// Sends a job holding one line feed; the result is discarded.
    /// </summary>
    public static void DoPrintLinefeed() {
      builder.Clear();
      builder.BeginDocument();
      builder.AppendLineFeed();
      builder.EndDocument();
      var result = Star.Print(builder.Commands, 3000);
    }

    //Use to localization. Standard supported codepage:CP437,CP720  
    public static void PrintLocalizeReceipt(StarPRNTSDK.ReceiptInformationManager receiptInfo) {
      // The send result is not returned to the caller.
      byte[] commands = CreateLocalizeReceiptCommands(receiptInfo);
      Print(commands, 3000);
    }

    /// <summary>
    /// Chooses the StarPRNTSDK receipt builder by receiptInfo.Type. Scaled and coupon layouts also
    /// get ActualPaperSize, and TextUTF8 differs from Text only by the true flag.
    /// </summary>
    public static byte[] CreateLocalizeReceiptCommands(StarPRNTSDK.ReceiptInformationManager receiptInfo) {
      var printer_emulation = Emulation.StarPRNT;
      int actualPaperSize = (int)receiptInfo.ActualPaperSize;
      ReceiptInformationManager.ReceiptType receiptType = receiptInfo.Type;
      LocalizeReceipt localize_receipt = receiptInfo.LocalizeReceipt;

      switch (receiptType) {
        case ReceiptInformationManager.ReceiptType.Text:
          return PrinterFunctions.CreateTextReceiptData(printer_emulation, localize_receipt, false);

        case ReceiptInformationManager.ReceiptType.TextUTF8:
          return PrinterFunctions.CreateTextReceiptData(printer_emulation, localize_receipt, true);

        case ReceiptInformationManager.ReceiptType.Raster:
          return PrinterFunctions.CreateRasterReceiptData(printer_emulation, localize_receipt);

        case ReceiptInformationManager.ReceiptType.RasterBothScale:
          return PrinterFunctions.CreateScaleRasterReceiptData(printer_emulation, localize_receipt, actualPaperSize, true);

        case ReceiptInformationManager.ReceiptType.RasterScale:
          return PrinterFunctions.CreateScaleRasterReceiptData(printer_emulation, localize_receipt, actualPaperSize, false);

        case ReceiptInformationManager.ReceiptType.RasterCoupon:
          return PrinterFunctions.CreateCouponData(printer_emulation, localize_receipt, actualPaperSize, BitmapConverterRotation.Normal);

        case ReceiptInformationManager.ReceiptType.RasterCouponRotation90:
          return PrinterFunctions.CreateCouponData(printer_emulation, localize_receipt, actualPaperSize, BitmapConverterRotation.Right90);
      }
      // Any type without a case, such as TextLabel or Unknown, produces the plain text receipt.
      return PrinterFunctions.CreateTextReceiptData(printer_emulation, localize_receipt, false);
    }

  }


  /// <summary>
  /// All state is static; Init or ChangeLng must run before any translation, since LngIni is only
  /// set there.
  /// </summary>
  public class Translate {
    private static IniFile LngIni;
    public static string[] LngFiles;
    private static bool CreateLngFile = false;
    /// <summary>
    /// Reverse cache from a displayed translation back to its key, e.g. "OK" to "~OK", so a
    /// translated text can be turned back into its key and translated again in another language. It
    /// is never cleared.
    /// </summary>
    private static Dictionary<string, string> LngTmp = new Dictionary<string, string>();
    /// <summary>
    /// Keys that TranslateButtonContents replaces in place with their translations.
    /// </summary>
    public static string[] ButtonContents = new string[] { "~OK", "~ABBRUCH", "~JA", "~NEIN" };
    /// <summary>
    /// Compared in ChangeLng so the ini file is reloaded only when the language actually differs.
    /// </summary>
    public static string ActLanguage = "";

    /// <summary>
    /// Fills LngFiles with the base names of the *.LLNG files under D.AppPath, e.g. "Deutsch" for
    /// "Deutsch.LLNG", then loads the requested language.
    /// </summary>
    public static void Init(string Language) {

      // Get st of available Languages
      LngFiles = System.IO.Directory.GetFiles(D.AppPath, "*.LLNG");
      for (int count = 0; count < LngFiles.Length; count++) {
        LngFiles[count] = System.IO.Path.GetFileNameWithoutExtension(LngFiles[count]);
      }
      // Change to the current Language
      ChangeLng(Language);
    }


    public static void ChangeLng(string Language) {
      // Even for the same language the window, button texts and D.TranslateContents are processed
      // again, which picks up controls added since the last pass.
      if (ActLanguage != Language) {
        string LngFileName = D.AppPath + "\\" + Language + ".LLNG";
        LngIni = new IniFile(LngFileName);
        ActLanguage = Language;
      }

      // Works on texts already shown in a previous language because TranslateItem first maps them
      // back to their keys through LngTmp.
      TranslateChildControls(App.AppWindow, 0);
      TranslateButtonContents();

      D.TranslateContents();
    }

    /// <summary>
    /// Walks the visual tree depth-first and translates string Label content, TextBlock text and
    /// ComboBox items in place; p_nLevel is only passed down.
    /// </summary>
    public static void TranslateChildControls(System.Windows.Media.Visual p_vParent, int p_nLevel = 0) {
      int ChildCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(p_vParent);


      string Item;
      bool chg = false;

      for (int i = 0; i <= (ChildCount - 1); i++) {
        System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(p_vParent, i);

        if (v is System.Windows.Controls.Label) {
          if ((v as System.Windows.Controls.Label).Content is string) {
            Item = (string)(v as System.Windows.Controls.Label).Content;
            chg = TranslateItem(ref Item);
            if (chg) (v as System.Windows.Controls.Label).Content = Item;

          }
        } else if (v is System.Windows.Controls.TextBlock) {
          if ((v as System.Windows.Controls.TextBlock).Text != null) {
            Item = (v as System.Windows.Controls.TextBlock).Text;
            chg = TranslateItem(ref Item);
            if (chg) (v as System.Windows.Controls.TextBlock).Text = Item;

          }
        } else if (v is System.Windows.Controls.ComboBox) {
          // A translated ComboBox item is replaced by the translated string, even if it was a
          // different object before.
          for (int count = 0; count < (v as System.Windows.Controls.ComboBox).Items.Count; count++) {
            if ((v as System.Windows.Controls.ComboBox).Items[count] != null) {
              Item = (v as System.Windows.Controls.ComboBox).Items[count].ToString();
              chg = TranslateItem(ref Item);
              if (chg) (v as System.Windows.Controls.ComboBox).Items[count] = Item;
            }
          }
        }
        // Recurses into every child that has children, so nested panels and templates are covered.
        if (System.Windows.Media.VisualTreeHelper.GetChildrenCount(v) > 0) {
          TranslateChildControls(v, p_nLevel + 1);
        }
      }
    }


    /// <summary>
    /// Entries whose key is not found keep their old value.
    /// </summary>
    public static void TranslateButtonContents() {
      string Item;
      bool chg = false;

      for (int count = 0; count < ButtonContents.Length; count++) {
        Item = ButtonContents[count];
        chg = TranslateItem(ref Item);
        if (chg) ButtonContents[count] = Item;
      }
    }



    /// <summary>
    /// Returns the input unchanged, untrimmed, when no translation applies.
    /// </summary>
    public static string TranslateString(string Text) {
      string Item = Text;
      bool chg = false;

      chg = TranslateItem(ref Item);
      if (chg) Text = Item;
      return Text;
    }

    public static void TranslateString(ref String Text) {
      string Item = Text;
      bool chg = false;

      chg = TranslateItem(ref Item);
      if (chg) Text = Item;
    }


    /// <summary>
    /// Returns true and sets Item only when a translation was found. The input is trimmed, and a
    /// text without '~' that was translated before is first mapped back to its key through LngTmp.
    /// </summary>
    public static bool TranslateItem(ref string Item) {
      string OriginalItem = Item;
      string NewItem;
      string Translation;

      bool chg = false;
      Item = Item.Trim();
      if (Item.Length > 0) {
        // Only non-key texts use the cache, so for a displayed "OK" whose cached key is "~OK",
        // Item becomes "~OK" and is translated below.
        if (Item[0] != '~') {
          // Did we already translate the Item?
          if (LngTmp.TryGetValue(Item, out NewItem)) {
            Item = NewItem;
          }
        }


        // Two key forms: "~key" looks in section "_", and "Xkey" with '~' second uses the
        // one-character section X with key "~key". A lone "~" is never a key.
        if ((Item.Length > 1)) if ((Item[0] == '~') || (Item[1] == '~')) {
            //We have a translation key

            if (CreateLngFile && (ActLanguage.ToUpper() == "DEUTSCH")) {
              //  Create the correct language file

              if (Item[0] == '~') {
                // Section wasnt specified so translate in section "_"
                NewItem = Item.Substring(1, Item.Length - 1);
                // Writing mode, active only for the "DEUTSCH" language: the key is written with
                // the text after '~' as its value, e.g. "~Start" stores "Start", and that text is
                // returned.
                LngIni["_"][true, Item, ""] = NewItem;
              } else {
                // Language section was specified
                NewItem = Item.Substring(2, Item.Length - 2);
                // For "A~Start" the section is "A", the key "~Start" and the stored value "Start".
                LngIni[Item.Substring(0, 1)][true, Item.Substring(1, Item.Length - 1), ""] = NewItem;
              }
              Item = NewItem;
              chg = true;
            } else {
              // Translate
              if (Item[0] == '~') {

                // Deal with parameters
                int PPos = Item.IndexOf("#");
                // For "~Temp #25" the key is "~Temp " and the parameter "25"; a found translation
                // T gives "T 25", dropping the '#', and the cache maps "T 25" back to "~Temp #25".
                if (PPos >= 0) {
                  string TransParams = Item.Substring(PPos + 1, Item.Length - PPos - 1);
                  string WithoutParams;
                  bool blank = false;

                  // Section wasnt specified so translate in section "_"
                  WithoutParams = Item.Substring(0, PPos);
                  // The space before '#' is remembered so it can be put back after the
                  // translation.
                  if (WithoutParams[WithoutParams.Length - 1] == ' ') {
                    blank = true;
                  }
                  Translation = LngIni["_"][true, WithoutParams, "?"];
                  // "?" is passed as the fallback, so a "?" result means the key was not found and
                  // Item stays unchanged.
                  if (Translation != "?") {
                    // We found the translation
                    if (blank) Translation += " ";
                    NewItem = Translation + TransParams;
                    // Save in temp dictionary so that we dont translate this a second time
                    if (!LngTmp.TryGetValue(NewItem, out Translation)) { // if not already in there 
                                                                         // add translation und original value
                      LngTmp.Add(NewItem, WithoutParams + "#" + TransParams);
                    }
                    // Only the first translation that produces a given text is cached, because Add
                    // would throw on a duplicate key.
                    Item = NewItem;
                    chg = true;
                  }
                } else {
                  // Section wasnt specified so translate in section "_"
                  NewItem = LngIni["_"][true, Item, "?"];
                  // Nothing
                  if (NewItem == "") {

                  // Translation not found
                  } else if (NewItem != "?") { 
                    // Save in temp dictionary so that we dont translate this a second time
                    if (!LngTmp.TryGetValue(NewItem, out Translation)) { // if not already in there 
                                                                          // add translation und original value
                      LngTmp.Add(NewItem, Item);
                    }
                    // An empty value from the ini file is treated like a missing one in this
                    // branch, so the key stays visible.
                    Item = NewItem;
                    chg = true;
                  }
                }

                } else {
                // Language section was specified
                NewItem = LngIni[Item.Substring(0, 1)][true, Item.Substring(1, Item.Length - 1), "?"];
                // Unlike the "_" branch, an empty value here is accepted and replaces the text.
                if (NewItem != "?") {
                  // Save in temp dictionary so that we dont translate this a second time
                  if (!LngTmp.TryGetValue(NewItem, out Translation)) { // if not already in there 
                                                                        // add translation und original value
                    LngTmp.Add(NewItem, Item);
                  }
                  Item = NewItem;
                  chg = true; // we  translated
                }
              }
            }
          }
      }

      // False also for empty or whitespace-only input and for keys without a translation.
      return chg;
    }
  }
}
