// Stand-in for Star Micronics StarIO.dll: one Bluetooth printer "STAR L200", always online.
// Every byte sent to it is appended to %TEMP%\STAR_L200.prn, so that a print can be read back.
using System.Collections.Generic;
using System.IO;

namespace StarMicronics.StarIO
{
    /// <summary>
    /// No call here fails: WritePort reports all bytes written, status is empty and ReleasePort
    /// does nothing, whereas real StarIO ports can time out or throw.
    /// </summary>
    public enum PrinterInterfaceType { Bluetooth }

    public class PortInfo
    {
        public string ModelName;
        public string PortName;
    }

    public class StarPrinterStatus
    {
    }

    public interface IPort
    {
        uint WritePort(byte[] buffer, uint offset, uint size);
        StarPrinterStatus GetParsedStatus();
    }

    public class Factory
    {
        public static readonly Factory I = new Factory();
        public static readonly string PrintFile = Path.Combine(Path.GetTempPath(), "STAR_L200.prn");

        public List<PortInfo> SearchPrinter(PrinterInterfaceType type)
        {
            return new List<PortInfo> { new PortInfo { ModelName = "STAR L200", PortName = "BT:STAR L200" } };
        }

        public IPort GetPort(string portName, string portSettings, int timeout)
        {
            return new FilePort();
        }

        public void ReleasePort(IPort port)
        {
        }

        private class FilePort : IPort
        {
            public uint WritePort(byte[] buffer, uint offset, uint size)
            {
                using (FileStream f = new FileStream(PrintFile, FileMode.Append, FileAccess.Write))
                    f.Write(buffer, (int)offset, (int)size);
                return size;
            }

            public StarPrinterStatus GetParsedStatus()
            {
                return new StarPrinterStatus();
            }
        }
    }
}
