/*
 * Tests Messwert and the D/DM helpers, which share static settings and the static D.LstMesswerte.
 * Setup fixes culture, unit and resolution, so formatting tests compare exact strings. Tests that
 * fill shared lists clear them again afterwards. Raw values are in 0.1 µm steps, as mmToRoh(25) =
 * 250000 shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Xunit;

namespace _817_WPF.Tests
{
    // Messwerte: Liste speichern/laden, TXT-Export, MarCom-/Drucker-/ANT-Formen, Umrechnungen, Ausgleichskreis, X-Korrektur
    public class MesswertTests
    {
        /// <summary>
        /// Every formatting test calls this first, because other tests may leave inch units or
        /// another resolution in D.
        /// </summary>
        static void Setup(D.tEinheit e, D.tAuflösung a)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;   // Dezimalpunkt
            D.Einheit = e;
            D.Auflösung = a;                                             // a00001: 4 Stellen mm, 5 Stellen inch
            D.DataModus = D.tDataModus.dmSenden;                         // kein LifeFeed
            D.EinheitSenden = true;
        }

        /// <summary>
        /// 500000 and 200010 raw are 50 mm and 20.001 mm.
        /// </summary>
        static Messwert Bohrung(int id)
        {   // Bohrung: Mitte 50 mm, Durchmesser 20.001 mm
            return new Messwert { MesswertTyp = D.tMesswertTyp.mtBohrungDurchm, NullpunktTyp = -1, iId = id,
                iValueZ1 = 500000, iValueExt1 = 200010, Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtBohrungDurchm] };
        }

        static Messwert Antasten(int id)
        {   // Antasten oben bei 12.3456 mm
            // Only Z is set; after saving and reloading, the missing second value reads
            // int.MaxValue.
            return new Messwert { MesswertTyp = D.tMesswertTyp.mtAntastenOben, NullpunktTyp = -1, iId = id, iValueZ1 = 123456 };
        }

        [Fact]
        public void MesswertSpeichernSpeichertNeuestenVorneUndListeUeberlebtNeustart()
        {
            Setup(D.tEinheit.eMm, D.tAuflösung.a00001);
            // A fresh temp directory keeps the saved list away from real data.
            D.CommonDataPath = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Mw." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(D.CommonDataPath);
            D.LstMesswerte.Clear();

            // IDs come out as 1 and 2, the newer one is inserted at index 0, and the next ID is 3.
            // sId pads the ID to three digits.
            D.MesswertSpeichern(Antasten(D.NextMesswertId()));
            D.MesswertSpeichern(Bohrung(D.NextMesswertId()));
            Assert.Equal(2, D.LstMesswerte[0].iId);             // neuester vorne
            Assert.Equal("002", D.LstMesswerte[0].sId);
            Assert.Equal(3, D.NextMesswertId());
            D.SaveLstMesswerte(false);

            D.LstMesswerte.Clear();
            // The list is cleared first, so the asserted values can only come from the file.
            D.LoadLstMesswerte();                                // wie beim Programmstart
            Assert.Equal(2, D.LstMesswerte.Count);
            Assert.Equal(D.tMesswertTyp.mtBohrungDurchm, D.LstMesswerte[0].MesswertTyp);
            Assert.Equal(200010, D.LstMesswerte[0].iValueExt1);
            Assert.Equal(123456, D.LstMesswerte[1].iValueZ1);
            Assert.Equal(int.MaxValue, D.LstMesswerte[1].iValueExt1);
            Directory.Delete(D.CommonDataPath, true);
        }

        [Fact]
        public void ErrechneteZeileIstKeinePositionFuerKetteUndNullpunkt()
        {   // AutoKette: Differenzzeilen (NullpunktTyp -5) sind weder Basis der Kette noch Nullpunkt
            Messwert Kette = Antasten(3);
            Kette.NullpunktTyp = -5;
            D.LstMesswerte.Clear();
            D.LstMesswerte.Add(Kette);
            D.LstMesswerte.Add(Antasten(2));
            int Id, Value; bool Oben;
            // A row with NullpunktTyp -5 yields no ID and value.
            Assert.False(D.GetMesswertIdAndValue(0, out Id, out Value, out Oben));
            Assert.Equal(1, D.FindLastPosMesswertIdx01());
            D.LstMesswerte.Insert(0, Kette);
            // With computed rows at indexes 0 and 1, the result is -1 even though a real
            // measurement sits at index 2.
            Assert.Equal(-1, D.FindLastPosMesswertIdx01());
            D.LstMesswerte.Clear();
        }

        [Fact]
        public void ExportLstMesswerteSchreibtZweiWerteAeltesterZuerst()
        {
            Setup(D.tEinheit.eMm, D.tAuflösung.a00001);
            string f = Path.Combine(Path.GetTempPath(), D.FileNamePrj("Results", new DateTime(2026, 12, 10, 14, 5, 0)) + ".txt");

            // The list is passed newest first, and the export writes the oldest line first. The
            // bore line holds the centre and then the diameter prefixed with Ø.
            D.ExportLstMesswerte(f, new List<Messwert> { Bohrung(2), Antasten(1) }, false);   // Liste wie D.LstMesswerte: neuester vorne
            string[] z = File.ReadAllLines(f);
            File.Delete(f);
            Assert.Contains("001\t12.3456 mm", z);
            Assert.Contains("002\t50.0000 mm\tØ 20.0010 mm", z);
            Assert.True(Array.IndexOf(z, "001\t12.3456 mm") < Array.IndexOf(z, "002\t50.0000 mm\tØ 20.0010 mm"));
        }

        [Fact]
        public void MarComDruckerUndAntFormenEinesWertes()
        {
            Setup(D.tEinheit.eMm, D.tAuflösung.a00001);
            Messwert Mw = Bohrung(7);

            // Each value is signed, carries its unit and ends with \r.
            Assert.Equal("+50.0000 mm\r+20.0010 mm\r", Mw.sValueMarComString);   // Zeile(n) für den MarCom-Port
            Assert.Equal("007  50.0000 mm", Mw.sValuePrintString1);
            Assert.Equal("     Ø 20.0010 mm", Mw.sValuePrintString2);
            Assert.Equal("", Antasten(8).sValuePrintString2);                   // "" = Drucker überspringt

            byte[] b = new byte[5];
            // The 5 bytes are the value as a little-endian int followed by the digit count. 500000
            // is 0x0007A120, giving 20 A1 07 00 04.
            Assert.True(Mw.Value1ToAntBytes(b));                                 // 500000 (4 Stellen) little endian, Stellen 4
            Assert.Equal(new byte[] { 0x20, 0xA1, 0x07, 0x00, 0x04 }, b);
            // 200010 is 0x00030D4A, giving 4A 0D 03 00 04. A bore has no third value, and Antasten
            // has no second.
            Assert.True(Mw.Value2ToAntBytes(b));                                 // 200010
            Assert.Equal(new byte[] { 0x4A, 0x0D, 0x03, 0x00, 0x04 }, b);
            Assert.False(Mw.Value3ToAntBytes(b));
            Assert.False(Antasten(8).Value2ToAntBytes(b));                       // kein zweiter Wert
        }

        [Fact]
        public void UmrechnungenMmUndInchMitLeerfaellen()
        {
            Setup(D.tEinheit.eMm, D.tAuflösung.a00001);
            Assert.Equal("12.3456", DM.RohToUnitString(123456));
            // int.MaxValue and "" stand for each other as the empty value in both directions.
            Assert.Equal("", DM.RohToUnitString(int.MaxValue));
            Assert.Equal(123456, DM.UnitStringToRoh("12.3456"));
            Assert.Equal(int.MaxValue, DM.UnitStringToRoh(""));
            Assert.Equal(int.MaxValue, DM.UnitToRoh(int.MaxValue));
            Assert.Equal(12.3456, DM.RohToUnit(123456), 6);
            Assert.Equal(250000, DM.mmToRoh(25));
            Assert.Equal(2.5, DM.RohToMm(25000), 6);

            Setup(D.tEinheit.eInch, D.tAuflösung.a00001);
            // One inch is 254000 raw (25.4 mm), so 0.5 inch is 127000 and 2 inch is 508000.
            Assert.Equal("1.00000", DM.RohToUnitString(254000));
            Assert.Equal(254000, DM.UnitStringToRoh("1.00000"));
            Assert.Equal(127000, DM.UnitToRoh(0.5));
            Assert.Equal(0.5, DM.RohToUnit(127000), 6);
            Assert.Equal(508000, DM.InchToRoh(2));
            // Switches back to mm so later tests do not inherit inch.
            Setup(D.tEinheit.eMm, D.tAuflösung.a00001);
        }

        [Fact]
        public void AusgleichskreisDurchPunkteEinesBekanntenKreises()
        {   // Kreis: Mitte X 30 mm, Z 20 mm, Radius 15 mm
            List<Messwert> Pts = new List<Messwert>();
            for (int i = 0; i < 8; i++)
            {
                // Eight points 45° apart, starting at 0.3 rad, on a circle of centre (300000,
                // 200000) and radius 150000 raw.
                double a = 0.3 + i * Math.PI / 4;
                Pts.Add(new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                    iValueX1 = (int)Math.Round(300000 + 150000 * Math.Cos(a)), iValueZ1 = (int)Math.Round(200000 + 150000 * Math.Sin(a)) });
            }
            KreisReg Kr = new KreisReg();
            sCircle Cir = default(sCircle), Erg = default(sCircle), Erg3 = default(sCircle);

            // A return of 0 means success. The Taubin fit's circle is the starting guess for the
            // Levenberg–Marquardt fit.
            Assert.Equal(0, Kr.CircleFitByTaubin(Pts, ref Cir));
            Assert.Equal(0, Kr.CircleFitByLevenbergMarquardtFull(Pts, Cir, 0.01, ref Erg));
            Assert.InRange(Erg.x, 299999.0, 300001.0);     // .x -> X
            Assert.InRange(Erg.y, 199999.0, 200001.0);     // .y -> Z
            Assert.InRange(Erg.r, 149999.0, 150001.0);
            Assert.True(Erg.s < 1);                        // Formabweichung (RMS) unter 0.1 µm

            // Three exact points on the circle are enough for Circle3Punkte to recover the radius.
            Assert.Equal(0, Kr.Circle3Punkte(Pts.GetRange(0, 3), ref Erg3));
            Assert.InRange(Erg3.r, 149999.0, 150001.0);
        }

        [Fact]
        public void XKorrekturZwischenZweiTabellenpunkten()
        {
            // Enables the factory table LstXKorrektur[0]; its rows are added with the higher
            // position first.
            D.WerksKorrektur = true;
            DM.LstXKorrektur[0].Clear();
            DM.LstXKorrektur[0].Add(new XKorrZeile { iMaschinenPosRoh = 1000000, iAbweichungRoh = 100 });   // 100 mm: 10 µm
            DM.LstXKorrektur[0].Add(new XKorrZeile { iMaschinenPosRoh = 0, iAbweichungRoh = 0 });

            DM.AktMaschinenPos = 250000;                   // ein Viertel zwischen den Punkten
            int x = 5000;
            DM.XKorr(0, ref x);
            // The position 250000 is a quarter of the way to 1000000, so the deviation
            // interpolates to 25 and is subtracted: 5000 - 25 = 4975.
            Assert.Equal(4975, x);
            DM.LstXKorrektur[0].Clear();
        }
    }
}
