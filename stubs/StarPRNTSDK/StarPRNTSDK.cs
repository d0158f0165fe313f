// Stand-in for the StarPRNT SDK sample-app sources (namespace StarPRNTSDK): the types Star.cs and DataSend.cs use,
// sending through the StarIO stand-in. The sample receipts are reduced to a one-line text document.
using System.Text;
using StarMicronics.StarIO;
using StarMicronics.StarIOExtension;

namespace StarPRNTSDK
{
    /// <summary>
    /// Communication passes bytes to the StarIO imitation and always reports Success. Each
    /// PrinterFunctions builder returns the same one-line text document wrapped in begin and end
    /// document commands.
    /// </summary>
    public enum PrinterModel { L200 }
    public enum PaperSizeType { TwoInch }
    public enum LanguageType { German }

    public class ModelInformation
    {
        public PrinterModel Model;
        public string PortSettings { get { return "Portable"; } }
    }

    public class CommunicationResult
    {
        public Communication.Result Result;
    }

    public static class Communication
    {
        public enum Result { Success, ErrorEndCheckedBlock }

        public static CommunicationResult SendCommands(byte[] commands, string portName, string portSettings, int timeout)
        {
            IPort port = Factory.I.GetPort(portName, portSettings, timeout);
            port.WritePort(commands, 0, (uint)commands.Length);
            Factory.I.ReleasePort(port);
            return new CommunicationResult { Result = Result.Success };
        }

        public static CommunicationResult RetrieveStatus(ref StarPrinterStatus status, string portName, string portSettings, int timeout)
        {
            IPort port = Factory.I.GetPort(portName, portSettings, timeout);
            status = port.GetParsedStatus();
            Factory.I.ReleasePort(port);
            return new CommunicationResult { Result = Result.Success };
        }
    }

    public class LocalizeReceipt
    {
        public string Text = "Star Micronics receipt sample";
    }

    public class PaperSizeInfo
    {
        public PaperSizeType Type;
    }

    public class LanguageInfo
    {
        public LanguageType Type;
    }

    public class ReceiptInformationManager
    {
        public enum ReceiptType { Text, TextUTF8, Raster, RasterBothScale, RasterScale, RasterCoupon, RasterCouponRotation90 }

        public PaperSizeInfo PaperSize = new PaperSizeInfo();
        public LanguageInfo Language = new LanguageInfo();
        public ReceiptType Type = ReceiptType.Text;
        public LocalizeReceipt LocalizeReceipt = new LocalizeReceipt();
        public int ActualPaperSize { get { return 384; } }   // dots of a 2" paper
    }

    public static class PrinterFunctions
    {
        /// <summary>
        /// The utf8 flag here, and the width, bothScale and rotation arguments below, are ignored
        /// in this stub. The real SDK sample uses them to choose UTF-8 text, image scaling and
        /// coupon rotation.
        /// </summary>
        public static byte[] CreateTextReceiptData(Emulation emulation, LocalizeReceipt receipt, bool utf8)
        {
            return Document(emulation, receipt);
        }

        public static byte[] CreateRasterReceiptData(Emulation emulation, LocalizeReceipt receipt)
        {
            return Document(emulation, receipt);
        }

        public static byte[] CreateScaleRasterReceiptData(Emulation emulation, LocalizeReceipt receipt, int width, bool bothScale)
        {
            return Document(emulation, receipt);
        }

        public static byte[] CreateCouponData(Emulation emulation, LocalizeReceipt receipt, int width, BitmapConverterRotation rotation)
        {
            return Document(emulation, receipt);
        }

        private static byte[] Document(Emulation emulation, LocalizeReceipt receipt)
        {
            ICommandBuilder builder = StarIoExt.CreateCommandBuilder(emulation);
            builder.BeginDocument();
            builder.Append(Encoding.ASCII.GetBytes(receipt.Text + "\n"));
            builder.EndDocument();
            return builder.Commands;
        }
    }
}
