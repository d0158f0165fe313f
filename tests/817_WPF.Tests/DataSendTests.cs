/*
 * Checks that DataSend.PrintReady stays true after StringSendenMarcomUSB, once in printer mode and
 * once with an unopened COM99 port. Each test saves D.DataVerbindung and restores it before
 * asserting.
 */
using System.IO.Ports;
using Xunit;

namespace _817_WPF.Tests
{
    public class DataSendTests
    {
        [Fact]
        public void StringSendenImDruckermodusSperrtKeinWeiteresSenden()
        {
            D.tDataVerbindung alt = D.DataVerbindung;
            D.DataVerbindung = D.tDataVerbindung.dvDrucker;
            DataSend.PrintReady = true;
            DataSend.StringSendenMarcomUSB("+25.004 mm");
            D.DataVerbindung = alt;
            Assert.True(DataSend.PrintReady);
        }

        [Fact]
        public void StringSendenAnGeschlossenenPortSperrtKeinWeiteresSenden()
        {
            D.tDataVerbindung alt = D.DataVerbindung;
            D.DataVerbindung = D.tDataVerbindung.dvMarComUSB;
            DataSend.PrintReady = true;
            DataSend.ComPort = new SerialPort("COM99");   // nicht geöffnet
            DataSend.StringSendenMarcomUSB("+25.004 mm");
            D.DataVerbindung = alt;
            Assert.True(DataSend.PrintReady);
        }
    }
}
