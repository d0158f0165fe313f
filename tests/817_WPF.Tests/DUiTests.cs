/*
 * Covers D's file logs, auto-off timing and help texts. The log tests write into a fresh temp
 * directory through D.LogDataPath; the other tests set D's static fields before each call.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace _817_WPF.Tests
{
    public class DUiTests
    {
        static string TmpDir() { string d = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Log_" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(d); return d; }

        [Fact]
        public void LogTempNeueDateiNachEinschaltenDannAnhängen()
        {
            D.LogDataPath = TmpDir();
            // TempLogCnt 0 marks a new log, so the first call starts the file afresh.
            D.DoLogTemp = true; D.TempLogCnt = 0; DM.sHeat = "21.5 °C";
            D.LogTemp(); D.LogTemp();
            string[] z = File.ReadAllLines(Path.Combine(D.LogDataPath, D.LogTempFileName + ".TXT"));
            // Two calls give three lines, and the last line ends with a tab and DM.sHeat.
            Assert.Equal(3, z.Length);
            Assert.EndsWith("\t21.5 °C", z[2]);
            Assert.NotEqual("", D.sDateLogTemp);
            // Resetting the counter starts the file over, leaving two lines.
            D.TempLogCnt = 0; D.LogTemp();
            Assert.Equal(2, File.ReadAllLines(Path.Combine(D.LogDataPath, D.LogTempFileName + ".TXT")).Length);
            // With logging off, LogTemp adds nothing.
            D.DoLogTemp = false; D.LogTemp();
            Assert.Equal(2, File.ReadAllLines(Path.Combine(D.LogDataPath, D.LogTempFileName + ".TXT")).Length);
        }

        [Fact]
        public void MwLogSchreibtWerteUndMarken()
        {
            D.LogDataPath = TmpDir();
            D.StartMwLog(); D.AddToMwLog(5); D.AddMwLogIdx(7); D.StopMwLog(); D.AddToMwLog(9);
            string f = Directory.GetFiles(D.LogDataPath, "MwLog_*.TXT").Single();
            Assert.Equal(new[] { "0\t5", "1\t*\t7" }, File.ReadAllLines(f));
        }

        [Fact]
        public void AutoOffZeiten()
        {
            DateTime t0 = new DateTime(2026, 1, 1, 8, 0, 0);
            D.LetzteEingabe = t0; D.DisplayIstAus = false;
            D.DisplayAutoOff = D.tDisplayAutoOff.da1min; D.PcAutoOff = D.tPcAutoOff.pa10min;
            // With a 1 min display timeout, 59 s gives nothing and 60 s switches the display off.
            // At 61 s nothing is reported again, so the display action is given once.
            Assert.Equal(D.tAutoOffAktion.aoNone, D.AutoOffAktion(t0.AddSeconds(59)));
            Assert.Equal(D.tAutoOffAktion.aoDisplayAus, D.AutoOffAktion(t0.AddSeconds(60)));
            Assert.Equal(D.tAutoOffAktion.aoNone, D.AutoOffAktion(t0.AddSeconds(61)));
            Assert.Equal(D.tAutoOffAktion.aoPcAus, D.AutoOffAktion(t0.AddMinutes(10)));
            D.PcAutoOff = D.tPcAutoOff.paOff; D.DisplayAutoOff = D.tDisplayAutoOff.daOff; D.DisplayIstAus = false;
            // With both timeouts off, even hours of idle time give no action.
            Assert.Equal(D.tAutoOffAktion.aoNone, D.AutoOffAktion(t0.AddHours(5)));
        }

        [Fact]
        public void HilfeTexte()
        {
            var h = D.LadeHilfeTexte(Path.Combine(AppContext.BaseDirectory, "Hilfe.txt"));
            Assert.True(h.Count > 200);
            Assert.All(h.Values, s => Assert.EndsWith(".", s));
            D.AppPath = AppContext.BaseDirectory;
            // HilfeText skips the empty key and uses the first known key, ButtonOk, ahead of
            // CanvasMeasure.
            Assert.Equal(h["ButtonOk"], D.HilfeText(new[] { "", "ButtonOk", "CanvasMeasure" }));
            // An unknown key falls back to the "Allgemein" text.
            Assert.Equal(h["Allgemein"], D.HilfeText(new[] { "GibtEsNicht" }));
        }
    }
}
