/*
 * Round-trips settings through SaveIni and LoadIni, checks defaults for damaged entries, and looks
 * up a key in a shipped language file. Each test instance points D.CommonDataPath at its own fresh
 * temp directory, which Dispose deletes again.
 */
using System;
using System.IO;
using System.Reflection;
using IniFileLib;
using Xunit;

namespace _817_WPF.Tests
{
    public class DSettingsTests : IDisposable
    {
        readonly string Dir = Path.Combine(Path.GetTempPath(), "817_ini_" + Guid.NewGuid().ToString("N"));
        public DSettingsTests() { Directory.CreateDirectory(Dir); D.CommonDataPath = Dir; }
        public void Dispose() { Directory.Delete(Dir, true); }

        [Fact]
        public void EinstellungenWerdenGespeichertUndWiederGelesen()
        {
            // A multi-line comment and a backslash path check that such values survive being
            // written and read back.
            D.AntChannel = 3; D.Einheit = D.tEinheit.eInch; D.Sprache = "English";
            D.KippWinkel_2D = 90.27; D.ProtKommentar = "Zeile 1" + Environment.NewLine + "Zeile 2";
            D.ProtHeader1 = @"C:\Daten\neu";
            D.SaveIni();
            // Every field is overwritten, so only LoadIni can bring back the saved values.
            D.AntChannel = 1; D.Einheit = D.tEinheit.eMm; D.Sprache = "Deutsch"; D.KippWinkel_2D = 0; D.ProtKommentar = ""; D.ProtHeader1 = "";

            D.LoadIni();

            Assert.Equal(3, D.AntChannel);
            Assert.Equal(D.tEinheit.eInch, D.Einheit);
            Assert.Equal("English", D.Sprache);
            Assert.Equal(90.27, D.KippWinkel_2D);
            Assert.Equal("Zeile 1" + Environment.NewLine + "Zeile 2", D.ProtKommentar);
            Assert.Equal(@"C:\Daten\neu", D.ProtHeader1);
        }

        [Fact]
        public void BeschädigterOderFehlenderWertGibtDenVorgabewert()
        {
            D.AntChannel = 3; D.Einheit = D.tEinheit.eInch;
            D.SaveIni();
            string f = D.IniFileName();
            // Makes AntChannel non-numeric and removes the Einheit entry; LoadIni must then fall
            // back to 1 and eMm.
            File.WriteAllText(f, File.ReadAllText(f).Replace("AntChannel=3", "AntChannel=drei").Replace("Einheit=eInch", ""));

            D.LoadIni();

            Assert.Equal(1, D.AntChannel);
            Assert.Equal(D.tEinheit.eMm, D.Einheit);
        }

        // Translate.Init walks the WPF window: the test hands Translate the shipped language file directly
        [Theory]
        [InlineData("English", "~ABBRUCH", "Cancel")]
        public void SprachdateiÜbersetztSchlüssel(string Sprache, string Key, string Text)
        {
            string file = Path.Combine(AppContext.BaseDirectory, Sprache + ".LLNG");
            // The private static LngIni is set by reflection to the language file copied next to
            // the test binaries, skipping Translate.Init.
            typeof(Translate).GetField("LngIni", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new IniFile(file));
            Assert.Equal(Text, Translate.TranslateString(Key));
        }
    }
}
