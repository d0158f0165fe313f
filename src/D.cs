/*
 * Holds the program-wide static state of the measuring application: enums that pick menus, value
 * types and option steps, lookup tables indexed by those enums, every setting with its default,
 * the data paths, and small parsing, date and geometry helpers. Settings persist through one ini
 * file. IniRun walks each persisted field in a fixed order and hands it to V, which records
 * defaults in mode 0 (once, from the initialiser of IniDefDone), loads in mode 1 and saves in mode
 * 2. Init must run first at start-up: it builds paths and folders, loads the ini, then calls the
 * Init methods of Translate, BMC and FT260. LoadIni and SaveIni lock on IniDef because a run
 * shares static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using IniFileLib;

namespace _817_WPF
{
    // D: global data of the program - enums, tables, settings, paths, ini file, parsing helpers.
    // (D.Messwerte.cs: value lists, zero points, files; D.UI.cs: runtime state, logging, Win32, UI helpers)
    public static partial class D
    {
        // ---------------------------------------------------------------- enums

        public enum tMenü
        {
            /// <summary>
            /// Members carry no explicit numbers, so each equals its position in the list;
            /// MenüIsElementOf only tests membership in a list of them.
            /// </summary>
            mNone, mMain, mStartConfig, mMenüMain, mMenüMessparameter, mMenüGeräteeinstellungen, mMenüKorrekturen,
            mMenüDatentransfer, mMenüMessdaten, mMenüDateiOptionen, mMenüService, mMenüUpdate, mMenüTestParam, mMenüTestFkt,
            mMenüKalibNormal, mMenüTempKomp, mMenüProtokollkopf, mMenüLogo, mServiceLog, mServiceDauerlauf, mServiceDauermess,
            mServiceImExport, mZKorrektur, mXKorrektur, mKalibWh, mTasterKalib, mNullpunkte, mMinMax, mRechtWink, m2D,
            mProgSelect, mProgEdit, mProgRun
        }

        /// <summary>
        /// Declaration order matters. MakeImages casts each position from Enum.GetNames back to
        /// this enum, so members must stay consecutive from 0 without explicit numbers. Each name
        /// minus its first two characters and any trailing underscore names a symbol image, so
        /// adding or renaming a member needs a matching /Symbole/&lt;name&gt;.png resource;
        /// mtKegelWinkel_ maps to KegelWinkel.png.
        /// </summary>
        public enum tMesswertTyp
        {
            mtNone_, mtDistanz,
            mtAntastenOben, mtAntastenUnten, mtBohrungOben, mtBohrungUnten, mtWelleVonUnten, mtWelleVonOben,
            mtBohrungDurchm, mtWelle, mtNut, mtSteg, mtBohrungMitte,
            mtSymmetrie, mtKegelWinkel_, mtMax, mtMin, mtSymmetrieMinMax, mtDistanzMinMax,
            mtGeradheit, mtAlpha, mtXMax, mtXMin, mtRechtwink, mtLz, mtXVal,
            mtNullpunkt, mtZ, mtX, mtBezugsachse, mtKreis, mtGerade, mtAbstand, mtSchnittpunkt, mtWinkel,
            mtNullpunktFahrt, mtDelay, mtUSB
        }

        public enum tWertAnzeigeOben
        {
            waNone, waMassstab, waMittelpunkt, waTasterDurchmesser, waKegelDurchmesser, waAntastenOben, waAntastenUnten,
            waBohrungOben, waBohrungUnten, waWelleVonUnten, waWelleVonOben, waDistanz, waSymmetrie, waBohrungsMittelpunkt,
            waKonusWinkel, waUSB
        }
        /// <summary>
        /// Enum settings go to the ini as member names, since Convert.ToString of an enum gives its
        /// name. Renaming a member makes its stored value unreadable, and it falls back to the
        /// default. Reordering keeps the ini readable but shifts the table rows the value selects.
        /// </summary>
        public enum tWertAnzeigeUnten { waNone, waMassstab, waDurchmesser, waDistanz, waTasterAbstand }
        public enum tDataVerbindung { dvOff, dvMarComUSB, dvMarComFunk, dvDrucker, dvUSB }
        public enum tDataModus { dmSenden, dmLifeFeed }
        public enum tSendDest { Grid, Export, PDF }
        public enum tSchnelltasten { stDoppelt, stEinfach }
        public enum tTempKomp { tkNone, tkUmgebung, tkWerkstück, thiTempKom }
        public enum tAnwenderKorrektur { akNone, akZ, akX, akZX }
        public enum tEinheit { eMm, eInch }
        public enum tEinheitAllowed { eMm, eMmInch }
        public enum tAuflösung { a01, a001, a0001, a00001 }
        /// <summary>
        /// EnumCount (7) equals the length of aAntastGeschw and is not a speed; indexing the table
        /// with it runs past the end.
        /// </summary>
        public enum tAntastGeschw { a0, a5, a8, a10, a15, a20, a50, EnumCount }
        public enum tMwRate { mr20, mr50, mr100 }
        public enum tMiwMwCnt { mm10, mm20, mm50, mm100 }
        public enum tAbheben_mm { a1mm, a2mm, a3mm, a4mm, a5mm, a6mm, a7mm, a8mm, a9mm, a10mm }
        public enum tAntastFakt { af1, af2, af3, af4 }
        public enum tDauerAntasten { daOff, da1, da2, da5, da10, da20, da50, da100 }
        public enum tQuickDeltaTime { q01s, q02s, q03s, q05s, q1s, q15s, q2s, q3s }
        public enum tQuickDeltaPos { q05mm, q1mm, q2mm, q3mm, q5mm, q10mm, q15mm, q20mm, q30mm }
        /// <summary>
        /// Number (2) equals the row count of aArticleNo; an350 and an600 index its two rows.
        /// </summary>
        public enum tArticleNo { an350, an600, Number }
        public enum tGeschw { a5, a8, a10, a15, a20, a30, a50 }
        public enum tDauermessInterval { di1s, di2s, di5s, di10s, di30s, di60s, di300s }
        /// <summary>
        /// Count here and in tDisplayAutoOff is the number of real options, five each, matching the
        /// five labels of aPcAutoOff and aDisplayAutoOff.
        /// </summary>
        public enum tPcAutoOff { paOff, pa10min, pa30min, pa60min, pa120min, Count }
        public enum tDisplayAutoOff { daOff, da1min, da5min, da10min, da30min, Count }
        /// <summary>
        /// pvNull and m0s share the value 0, so both select row 0 of aProgVerweilzeit (0 s), and
        /// m1s..m30s run 1..7 to match its eight rows; turning 0 back into a name may give either
        /// of the two.
        /// </summary>
        public enum tProgVerweilzeit { pvNull, m0s = 0, m1s, m2s, m3s, m5s, m10s, m20s, m30s }
        /// <summary>
        /// Same pattern as tProgVerweilzeit: pgNull and a0 are both 0 and select the ~Aus row of
        /// aProgVerfahrGeschw, while a5..a50 are 1..6.
        /// </summary>
        public enum tProgVerfahrGeschw { pgNull, a0 = 0, a5, a8, a10, a15, a20, a50 }
        public enum tTolArt { taOff, taPlusMinus, taAB, taISO }
        /// <summary>
        /// zAuto is row 0 of aZoomX and EnumCount (8) is the table length.
        /// </summary>
        public enum tZoomX { zAuto, z001, z002, z005, z01, z02, z03, z06, EnumCount }
        // Abl's contact window = rate * ms / 1000 samples; its contact value is the mean of the last MiwMwCnt (at least 10) samples,
        // which must lie in the window: nothing below 100 ms (10 samples at 100/s)
        public enum tEntprellzeit { ep100ms, ep200ms, ep500ms }

        /// <summary>
        /// Eight 16-bit fields with sequential layout, in the order and sizes of the Win32
        /// SYSTEMTIME structure, so it can be marshalled to Win32 time functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct str_Zeit
        {
            public short Jahr, Monat, TagInDerWoche, Tag, Stunde, Minute, Sekunde, Millisekunde;
        }

        // ---------------------------------------------------------------- tables (index = (int)enum)

        public struct sMwRate { public string Label; public byte Rate; }
        public struct sMiwMwCnt { public string Label; public int MiwMwCnt; }
        public struct sAbheben_mm { public string Label; public double mm; }
        public struct sLabel { public string Label; }
        public struct sAntastGeschw { public string Label; public int Geschw; }
        public struct sQuickDeltaTime { public string Label_s; public double Sek; }
        public struct sQuickDeltaPos { public string Label_mm; public double mm; }
        public struct sArticleNo { public uint uiNumber; public string Name; public double Mess_mm; public double mm; }
        public struct sDauermessInterval { public string Label; public int s; }
        /// <summary>
        /// Ticks are milliseconds: the rows of aEntprellzeit hold 100, 200 and 500 for their
        /// labels.
        /// </summary>
        public struct sEntprellzeit { public string Label; public int Ticks; }
        public struct sAuflösungUnit { public int Nk; public string Format; }
        /// <summary>
        /// aAuflösungUnit holds one decimal count and matching numeric format string per tEinheit,
        /// index 0 for mm and index 1 for inch.
        /// </summary>
        public struct sAuflösung { public string Label; public int AntastDelta; public sAuflösungUnit[] aAuflösungUnit; }
        /// <summary>
        /// Ticks are milliseconds here as well; the 1 s row holds 1000.
        /// </summary>
        public struct sProgVerweilzeit { public string Label; public int Ticks; }
        public struct sZoomX { public double mm; public double Inch; public string Label_mm; public string Label_Inch; }

        /// <summary>
        /// Row order must follow the enum member order. For example, MwRateMessen = mr100 (2) reads
        /// row 2, Rate 100, and MwRateLeerlauf = mr20 reads row 0, Rate 20.
        /// </summary>
        public static sMwRate[] aMwRate = {
            new sMwRate { Label = "20/s", Rate = 20 }, new sMwRate { Label = "50/s", Rate = 50 }, new sMwRate { Label = "100/s", Rate = 100 } };
        /// <summary>
        /// Row 0, with 10 samples, is the smallest averaging count; the window rule on
        /// tEntprellzeit is worked out from it.
        /// </summary>
        public static sMiwMwCnt[] aMiwMwCnt = {
            new sMiwMwCnt { Label = "10", MiwMwCnt = 10 }, new sMiwMwCnt { Label = "20", MiwMwCnt = 20 },
            new sMiwMwCnt { Label = "50", MiwMwCnt = 50 }, new sMiwMwCnt { Label = "100", MiwMwCnt = 100 } };
        /// <summary>
        /// Built in code rather than listed: row i is i + 1 mm, so a1mm..a10mm give 1..10 mm.
        /// </summary>
        public static sAbheben_mm[] aAbheben_mm = MakeAbheben();
        public static sLabel[] aAntastFakt = { new sLabel { Label = "1" }, new sLabel { Label = "2" }, new sLabel { Label = "3" }, new sLabel { Label = "4" } };
        public static sLabel[] aDauerAntasten = {
            new sLabel { Label = "~Aus" }, new sLabel { Label = "1" }, new sLabel { Label = "2" }, new sLabel { Label = "5" },
            new sLabel { Label = "10" }, new sLabel { Label = "20" }, new sLabel { Label = "50" }, new sLabel { Label = "100" } };
        /// <summary>
        /// Includes 0 mm/s as row 0. aGeschw and aProgVerfahrGeschw reuse this row type with other
        /// steps, so each table must be indexed only by its own enum.
        /// </summary>
        public static sAntastGeschw[] aAntastGeschw = {
            new sAntastGeschw { Label = "0 mm/s", Geschw = 0 }, new sAntastGeschw { Label = "5 mm/s", Geschw = 5 },
            new sAntastGeschw { Label = "8 mm/s", Geschw = 8 }, new sAntastGeschw { Label = "10 mm/s", Geschw = 10 },
            new sAntastGeschw { Label = "15 mm/s", Geschw = 15 }, new sAntastGeschw { Label = "20 mm/s", Geschw = 20 },
            new sAntastGeschw { Label = "50 mm/s", Geschw = 50 } };
        /// <summary>
        /// Sek is seconds and Label_s is only for display; the default q05s selects row 3, 0.5 s.
        /// </summary>
        public static sQuickDeltaTime[] aQuickDeltaTime = {
            new sQuickDeltaTime { Label_s = "0.1 s", Sek = 0.1 }, new sQuickDeltaTime { Label_s = "0.2 s", Sek = 0.2 },
            new sQuickDeltaTime { Label_s = "0.3 s", Sek = 0.3 }, new sQuickDeltaTime { Label_s = "0.5 s", Sek = 0.5 },
            new sQuickDeltaTime { Label_s = "1 s", Sek = 1 }, new sQuickDeltaTime { Label_s = "1.5 s", Sek = 1.5 },
            new sQuickDeltaTime { Label_s = "2 s", Sek = 2 }, new sQuickDeltaTime { Label_s = "3 s", Sek = 3 } };
        public static sQuickDeltaPos[] aQuickDeltaPos = {
            new sQuickDeltaPos { Label_mm = "0.5 mm", mm = 0.5 }, new sQuickDeltaPos { Label_mm = "1 mm", mm = 1 },
            new sQuickDeltaPos { Label_mm = "2 mm", mm = 2 }, new sQuickDeltaPos { Label_mm = "3 mm", mm = 3 },
            new sQuickDeltaPos { Label_mm = "5 mm", mm = 5 }, new sQuickDeltaPos { Label_mm = "10 mm", mm = 10 },
            new sQuickDeltaPos { Label_mm = "15 mm", mm = 15 }, new sQuickDeltaPos { Label_mm = "20 mm", mm = 20 },
            new sQuickDeltaPos { Label_mm = "30 mm", mm = 30 } };
        /// <summary>
        /// mm and Mess_mm are equal in both rows; uiNumber joins 817 with the length, giving 817350
        /// and 817600.
        /// </summary>
        public static sArticleNo[] aArticleNo = {
            new sArticleNo { uiNumber = 817350, Name = "817 - 350 mm", Mess_mm = 350, mm = 350 },
            new sArticleNo { uiNumber = 817600, Name = "817 - 600 mm", Mess_mm = 600, mm = 600 } };
        /// <summary>
        /// Starts at 5 mm/s and includes 30 mm/s, unlike aAntastGeschw, so the two enums are not
        /// interchangeable: tGeschw.a30 is 5, which in aAntastGeschw is the 20 mm/s row.
        /// </summary>
        public static sAntastGeschw[] aGeschw = {
            new sAntastGeschw { Label = "5 mm/s", Geschw = 5 }, new sAntastGeschw { Label = "8 mm/s", Geschw = 8 },
            new sAntastGeschw { Label = "10 mm/s", Geschw = 10 }, new sAntastGeschw { Label = "15 mm/s", Geschw = 15 },
            new sAntastGeschw { Label = "20 mm/s", Geschw = 20 }, new sAntastGeschw { Label = "30 mm/s", Geschw = 30 },
            new sAntastGeschw { Label = "50 mm/s", Geschw = 50 } };
        /// <summary>
        /// s is seconds; di300s is row 6, 300 s.
        /// </summary>
        public static sDauermessInterval[] aDauermessInterval = {
            new sDauermessInterval { Label = "1 s", s = 1 }, new sDauermessInterval { Label = "2 s", s = 2 },
            new sDauermessInterval { Label = "5 s", s = 5 }, new sDauermessInterval { Label = "10 s", s = 10 },
            new sDauermessInterval { Label = "30 s", s = 30 }, new sDauermessInterval { Label = "60 s", s = 60 },
            new sDauermessInterval { Label = "300 s", s = 300 } };
        /// <summary>
        /// At 20/s the 500 ms row gives a window of 20 * 500 / 1000 = 10 samples, which just holds
        /// the smallest average of 10.
        /// </summary>
        public static sEntprellzeit[] aEntprellzeit = {
            new sEntprellzeit { Label = "100 ms", Ticks = 100 }, new sEntprellzeit { Label = "200 ms", Ticks = 200 },
            new sEntprellzeit { Label = "500 ms", Ticks = 500 } };
        // resolution: mm decimals / inch decimals; AntastDelta = raw contact window (10000 raw = 1 mm)
        public static sAuflösung[] aAuflösung = {
            MakeAuflösung("0.1", 1000, 1, 2), MakeAuflösung("0.01", 100, 2, 3),
            MakeAuflösung("0.001", 10, 3, 4), MakeAuflösung("0.0001", 1, 4, 5) };
        /// <summary>
        /// Labels only; the minutes exist only in the enum member names.
        /// </summary>
        public static sLabel[] aPcAutoOff = {
            new sLabel { Label = "~Aus" }, new sLabel { Label = "10 min" }, new sLabel { Label = "30 min" },
            new sLabel { Label = "60 min" }, new sLabel { Label = "120 min" } };
        public static sLabel[] aDisplayAutoOff = {
            new sLabel { Label = "~Aus" }, new sLabel { Label = "1 min" }, new sLabel { Label = "5 min" },
            new sLabel { Label = "10 min" }, new sLabel { Label = "30 min" } };
        /// <summary>
        /// Rows follow tProgVerweilzeit m0s..m30s; Ticks are milliseconds, 1000 per second.
        /// </summary>
        public static sProgVerweilzeit[] aProgVerweilzeit = {
            new sProgVerweilzeit { Label = "0 s", Ticks = 0 }, new sProgVerweilzeit { Label = "1 s", Ticks = 1000 },
            new sProgVerweilzeit { Label = "2 s", Ticks = 2000 }, new sProgVerweilzeit { Label = "3 s", Ticks = 3000 },
            new sProgVerweilzeit { Label = "5 s", Ticks = 5000 }, new sProgVerweilzeit { Label = "10 s", Ticks = 10000 },
            new sProgVerweilzeit { Label = "20 s", Ticks = 20000 }, new sProgVerweilzeit { Label = "30 s", Ticks = 30000 } };
        /// <summary>
        /// Row 0 (Geschw 0, ~Aus) is selected by both pgNull and a0.
        /// </summary>
        public static sAntastGeschw[] aProgVerfahrGeschw = {
            new sAntastGeschw { Label = "~Aus", Geschw = 0 }, new sAntastGeschw { Label = "5 mm/s", Geschw = 5 },
            new sAntastGeschw { Label = "8 mm/s", Geschw = 8 }, new sAntastGeschw { Label = "10 mm/s", Geschw = 10 },
            new sAntastGeschw { Label = "15 mm/s", Geschw = 15 }, new sAntastGeschw { Label = "20 mm/s", Geschw = 20 },
            new sAntastGeschw { Label = "50 mm/s", Geschw = 50 } };
        // full width of the squareness graph; zAuto is used when there are no points
        public static sZoomX[] aZoomX = {
            MakeZoomX(0.6, 0.024, "~Auto", "~Auto"), MakeZoomX(0.01, 0.0004, "0.01 mm", "0.0004 in"),
            MakeZoomX(0.02, 0.0008, "0.02 mm", "0.0008 in"), MakeZoomX(0.05, 0.002, "0.05 mm", "0.002 in"),
            MakeZoomX(0.1, 0.004, "0.1 mm", "0.004 in"), MakeZoomX(0.2, 0.008, "0.2 mm", "0.008 in"),
            MakeZoomX(0.3, 0.012, "0.3 mm", "0.012 in"), MakeZoomX(0.6, 0.024, "0.6 mm", "0.024 in") };
        /// <summary>
        /// Plain label lists with as many entries as the enum of the matching name: four for
        /// tTolArt, five for tDataVerbindung, two for tDataModus.
        /// </summary>
        public static string[] aTolArt = { "~Aus", "+/-", "A/B", "ISO" };
        public static string[] aDataVerbindung = { "~Aus", "~MarCom USB", "~MarCom Funk", "~Drucker", "~USB-Stick" };
        public static string[] aDataModus = { "~Senden", "~LifeFeed" };
        /// <summary>
        /// Two entries each, matching the two members of tEinheit and tEinheitAllowed.
        /// </summary>
        public static string[] aLabelEinheit = { "mm", "inch" };
        public static string[] aLabelEinheitAllowed = { "mm", "mm/inch" };
        /// <summary>
        /// Filled once during type initialisation by MakeImages, one entry per tMesswertTyp; index
        /// by (int) of the value type.
        /// </summary>
        public static string[] aMesswertTypImage1 = MakeImages(false);
        public static string[] aMesswertTypImage2 = MakeImages(true);
        public static int[] bVkEinheit = { 4, 2 };      // digits before the separator: mm / inch
        public static int[] KalibWhMwCnt = { 5, 10 };   // repeats per repeatability step: factory / DAkkS
        /// <summary>
        /// Four resource names; LogoSelected is persisted and defaults to 0.
        /// </summary>
        public static string[] Logo = { "Logo", "Logo1", "Logo2", "Logo3" };
        /// <summary>
        /// Whitespace set for Trim calls: space, tab, carriage return and line feed.
        /// </summary>
        public static char[] charsToTrim = { ' ', '\t', '\r', '\n' };
        /// <summary>
        /// Multiply degrees by it to get radians: 90 * cDegToRad = π/2 ≈ 1.5708.
        /// </summary>
        public const double cDegToRad = Math.PI / 180.0;
        /// <summary>
        /// The earliest value DateTime can hold.
        /// </summary>
        public static readonly DateTime DtUndef = DateTime.MinValue;
        public static readonly DateTime DtNewest = DateTime.MaxValue;
        /// <summary>
        /// One day before DtNewest, so it sorts directly below DtNewest and above any ordinary
        /// date.
        /// </summary>
        public static readonly DateTime DtSecond = DateTime.MaxValue.AddDays(-1);

        /// <summary>
        /// Row i gets label and value i + 1, so row 1 is "2 mm" with 2.0.
        /// </summary>
        static sAbheben_mm[] MakeAbheben()
        {
            sAbheben_mm[] a = new sAbheben_mm[10];
            for (int i = 0; i < 10; i++) a[i] = new sAbheben_mm { Label = (i + 1) + " mm", mm = i + 1 };
            return a;
        }

        /// <summary>
        /// Builds one resolution row. MakeAuflösung("0.01", 100, 2, 3) gives AntastDelta 100 raw
        /// (0.01 mm), mm values formatted F2 and inch values F3, so each row shows inch with one
        /// decimal more than mm.
        /// </summary>
        static sAuflösung MakeAuflösung(string label, int antastDelta, int nkMm, int nkInch)
        {
            return new sAuflösung {
                Label = label, AntastDelta = antastDelta, aAuflösungUnit = new sAuflösungUnit[] {
                    new sAuflösungUnit { Nk = nkMm, Format = "F" + nkMm }, new sAuflösungUnit { Nk = nkInch, Format = "F" + nkInch } } };
        }

        /// <summary>
        /// Plain constructor for a zoom row; the zAuto row reuses 0.6 mm and 0.024 in, the widest
        /// fixed zoom, as its width.
        /// </summary>
        static sZoomX MakeZoomX(double mm, double inch, string lmm, string linch)
        {
            return new sZoomX { mm = mm, Inch = inch, Label_mm = lmm, Label_Inch = linch };
        }

        // resource image per value type ("/Symbole/<type>.png"); second image only for types with a second value
        static string[] MakeImages(bool second)
        {
            // GetNames returns names in value order, which here is declaration order, so position
            // i is the member with value i.
            string[] names = Enum.GetNames(typeof(tMesswertTyp));
            string[] a = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Drops the two-character prefix and trailing underscores: mtBohrungOben becomes
                // BohrungOben and mtNone_ becomes None.
                string n = names[i].Substring(2).TrimEnd('_');
                tMesswertTyp mt = (tMesswertTyp)i;
                // For the second image the type name is replaced: the five two-value types get
                // Durchmesser, and every other type gets an empty name.
                if (second) n = (mt == tMesswertTyp.mtBohrungDurchm || mt == tMesswertTyp.mtWelle || mt == tMesswertTyp.mtNut
                    || mt == tMesswertTyp.mtSteg || mt == tMesswertTyp.mtBohrungMitte) ? "Durchmesser" : "";
                // An empty name or mtNone_ gives an empty path. So aMesswertTypImage1 for
                // mtBohrungMitte is /Symbole/BohrungMitte.png and aMesswertTypImage2 for it is
                // /Symbole/Durchmesser.png.
                a[i] = (n == "" || mt == tMesswertTyp.mtNone_) ? "" : "/Symbole/" + n + ".png";
            }
            return a;
        }

        // ---------------------------------------------------------------- settings (defaults; LoadIni overwrites)

        // PageMenüTestParam
        public static tMwRate MwRateLeerlauf = tMwRate.mr20;
        /// <summary>
        /// These initial values are what IniRun(0) records as defaults; a load that finds nothing
        /// usable restores them, not the value held before the load.
        /// </summary>
        public static tMwRate MwRateMessen = tMwRate.mr100;
        public static tMiwMwCnt MiwMwCnt = tMiwMwCnt.mm10;
        public static tAbheben_mm Abheben_mm = tAbheben_mm.a2mm;
        public static tAntastFakt AntastFakt = tAntastFakt.af1;
        public static tAntastGeschw FeinAntastGeschw = tAntastGeschw.a5;
        public static bool FeinAntasten = false;
        public static bool MotorAnlassen = false;
        public static bool MesswerteSpeichern = false;
        public static tDauerAntasten DauerAntasten = tDauerAntasten.daOff;
        /// <summary>
        /// A plain int, not an enum, so any integer read from the ini is accepted without a range
        /// check.
        /// </summary>
        public static int KalibMwCnt = 5;
        /// <summary>
        /// Stored as byte: ini text outside 0..255 makes Convert.ChangeType throw, and the default
        /// 0 is kept.
        /// </summary>
        public static byte KalibDAkkS = 0;
        public static tQuickDeltaTime QuickDeltaTime = tQuickDeltaTime.q05s;
        public static tQuickDeltaPos QuickDeltaPos = tQuickDeltaPos.q1mm;
        public static bool HellHyst = false;
        public static int HellHystProz = 10;
        public static bool HellSensorFast = false;
        public static bool DemoAblauf = false;
        public static bool DiagWin = false;
        public static bool WerksKorrektur = true;
        public static ushort TempFaktor = 0;
        /// <summary>
        /// Two entries, persisted separately under the keys TempOffset0 and TempOffset1.
        /// </summary>
        public static short[] TempOffset = new short[2];
        public static uint SerialNo = 0;
        public static tArticleNo ArticleNo = tArticleNo.an350;
        public static int MessZaehler = 0;
        // serial number of the panel PC's mainboard (WMI Win32_BaseBoard), shown on the test page
        public static string BoardID
        {
            get
            {
                // Runs a WMI query on every read and returns the trimmed SerialNumber of the first
                // board object; a null property becomes an empty string through Convert.ToString.
                using (System.Management.ManagementObjectSearcher s = new System.Management.ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard"))
                using (System.Management.ManagementObjectCollection c = s.Get())
                    foreach (System.Management.ManagementBaseObject mo in c)
                        return Convert.ToString(mo["SerialNumber"]).Trim();
                // Reached only when the query returns no objects.
                return "";
            }
        }

        // measuring parameters
        public static tAntastGeschw AntastGeschw = tAntastGeschw.a15;
        /// <summary>
        /// a0001 selects row 3 of aAuflösung: AntastDelta 1 raw, 4 mm decimals and 5 inch decimals.
        /// </summary>
        public static tAuflösung Auflösung = tAuflösung.a0001;
        public static tEinheit Einheit = tEinheit.eMm;
        public static bool Abhebung = true;
        public static tAbheben_mm AbhebenQuick_mm = tAbheben_mm.a1mm;
        public static tEntprellzeit Entprellzeit = tEntprellzeit.ep100ms;
        /// <summary>
        /// Not in IniRun, so it is never loaded or saved and starts at this value on every run; the
        /// same holds for MaxKorrAbweichungRoh and TolartDiff below.
        /// </summary>
        public static int RichtungsUmkehr = 100;          // raw (0.01 mm)
        public static int MaxKorrAbweichungRoh = 1000;    // raw (0.1 mm)
        public static bool Signalton = true;
        public static bool TempAnzeigeCelsius = true;
        public static bool QuickMode = false;
        public static tSchnelltasten Schnelltasten = tSchnelltasten.stEinfach;
        public static int TolartDiff = 0;

        // device settings
        public static bool Passwortschutz = false;
        public static string Passwort = "";
        public static string Sprache = "Deutsch";
        public static string DecSep = ",";
        public static tPcAutoOff PcAutoOff = tPcAutoOff.paOff;
        public static tDisplayAutoOff DisplayAutoOff = tDisplayAutoOff.daOff;
        public static byte Brightness = 80;
        public static bool BrightnessAuto = false;
        public static bool StartConfig = true;
        public static tEinheitAllowed EinheitAllowed = tEinheitAllowed.eMmInch;
        public static bool WasFirmwareUpdate = false;

        // zero points (kept in the ini; raw, relative to the base zero Nullpunkt)
        public static int Nullpunkt = 0;                 // machine position of the base zero
        public static bool NullpunktSaved = false;
        /// <summary>
        /// The four slots start at int.MaxValue, the value the parse helpers use for invalid. Each
        /// slot is persisted as WNullpunkt0..3, together with its Oben and Id entries.
        /// </summary>
        public static int[] WNullpunkt = { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };   // W01..W03, PR reference
        public static bool[] WNullpunktOben = new bool[4];
        public static int[] WNullpunktId = new int[4];
        public static int WNullpunktIdx = -1;            // -1 base zero, 0..2 W01..W03, 3 PR
        public static int Preset = 0;                    // value the PR reference shows

        // probe, calibration standard, temperature, corrections
        public static int TasterDurchmesser = 50000;      // raw 5 mm
        public static int TasterAbstand = 0;
        public static bool DoppeltasterAktiv = false;
        public static bool DoppeltasterOben = true;
        public static int KalibNut = 200000;              // raw 20 mm
        public static int KalibSteg = 200000;
        public static int KalibDurchmBohrung = 200000;
        public static int KalibDurchmWelle = 200000;
        public static tTempKomp TempKomp = tTempKomp.tkNone;
        /// <summary>
        /// int.MaxValue stored as a double, the same invalid marker StrToDouble returns; AlphaWrkst
        /// and TempWrkst are written with format R, so they reload exactly.
        /// </summary>
        public static double AlphaWrkst = int.MaxValue;
        public static double TempWrkst = int.MaxValue;
        public static tAnwenderKorrektur AnwenderKorrektur = tAnwenderKorrektur.akNone;

        // data transfer (UsbDrive: D.UI.cs)
        public static tDataVerbindung DataVerbindung = tDataVerbindung.dvOff;
        public static tDataModus DataModus = tDataModus.dmSenden;
        public static bool EinheitSenden = true;
        public static int AntChannel = 1;
        public static bool AntECO = false;
        public static int AntDeviceNr = -1;
        public static bool AntPairing = false;
        public static string DataSendComPort = "";

        // report / PDF
        public static string ProtHeader1 = "";
        public static string ProtHeader2 = "";
        public static string ProtHeader3 = "";
        public static string ProtArtikel = "";
        public static string ProtBezeichnung = "";
        public static string ProtText1 = "";
        public static string ProtText2 = "";
        public static string ProtKommentar = "";
        public static int LogoSelected = 0;
        /// <summary>
        /// PdfTitle, PdfAuthor and the sPrt* texts are not in IniRun and keep these values on every
        /// start.
        /// </summary>
        public static string PdfTitle = "817";
        public static string PdfAuthor = "817";
        public static string sPrtFusszeile = "";
        public static string sPrtObenRechts1 = "";
        public static string sPrtObenRechts2 = "";

        // PageRechtWink, PageMinMax, Page2D
        public static tAntastGeschw RechtWinkAntastGeschw = tAntastGeschw.a5;
        public static tAntastGeschw XKorrAntastGeschw = tAntastGeschw.a5;
        public static int RechtWinkLZSollRoh = 3500000;   // raw 350 mm
        public static int RechtWinkGeradTolRoh = 100;     // raw 0.01 mm
        public static tZoomX RechtWinkZoomX = tZoomX.zAuto;
        /// <summary>
        /// This, the two bar maxima below and RechtWinkZoomX are not persisted.
        /// </summary>
        public static int RechtwinkWaitTicks = 1000;
        public static int RechtWinkBalkenRohMax = 1000;
        public static int MinMaxBalkenRohMax = 1000;
        /// <summary>
        /// All ten Save* flags on these two lines are persisted under the Messung section.
        /// </summary>
        public static bool SaveLZ = true, SaveRechtWink = true, SaveXMin = false, SaveXMax = false, SaveWinkel = true, SaveGeradheit = true;
        public static bool SaveMin = true, SaveMax = true, SaveMid = false, SaveMinMax = true;
        public static bool MinMaxAbsolut = false;
        public static bool GrafikZeigen2D = true;
        public static bool WinkelDezimal = true;
        /// <summary>
        /// Persisted as a double with round-trip format, so a value such as 89.5 reloads unchanged.
        /// </summary>
        public static double KippWinkel_2D = 90;

        // service logs and endurance tests
        public static bool DoLogBatt = false, DoLogTemp = false;
        /// <summary>
        /// These counters are not in IniRun and restart at 0 on every run, unlike DoLogBatt and
        /// DoLogTemp above, which are persisted.
        /// </summary>
        public static int BattLogCnt = 0, TempLogCnt = 0;
        public static ushort DauermessAnzahl = 100;
        public static int DauermessMinuten = 60;
        public static bool DauermessAnzahlSelected = true, DauermessDauerSelected = false;
        public static bool DauermessDoLogMesswerte = true, DauermessDoLogBatt = false, DauermessDoLogTemp = false;
        public static tGeschw DauermessGeschwAbh = tGeschw.a5;
        public static tAbheben_mm DauermessAbheben_mm = tAbheben_mm.a5mm;
        public static tDauermessInterval DauermessInterval = tDauermessInterval.di1s;
        public static ushort DauerlaufAnzahl = 100;
        public static int DauerlaufMinuten = 60;
        public static bool DauerlaufAnzahlSelected = true, DauerlaufDauerSelected = false;
        public static bool DauerlaufDoLogBatt = false, DauerlaufDoLogTemp = false;
        public static tGeschw DauerlaufGeschw = tGeschw.a20;
        /// <summary>
        /// Runtime counters only, never persisted; as static ints they start at 0.
        /// </summary>
        public static int DauermessCnt, DauermessSekCnt, DauerlaufCnt, DauerlaufSekCnt;

        // service import/export switches
        public static bool ImpExpReferenzwerte, ImpExpZKorrwerte, ImpExpXKorrwerte, ImpExpKalibriermessung,
            ImpExpLogDauerlauf, ImpExpLogBatt, ImpExpLogDauermess, ImpExpLogTemp;

        // program run
        public static tProgVerweilzeit ProgVerweilzeit = tProgVerweilzeit.m0s;
        /// <summary>
        /// pgNull (0) is the same value as a0, the ~Aus row of aProgVerfahrGeschw.
        /// </summary>
        public static tProgVerfahrGeschw ProgVerfahrGeschw = tProgVerfahrGeschw.pgNull;

        // identity
        public static string ShortPrjName = "HG1";
        public static string LongPrjName = "HG1 817";

        // ---------------------------------------------------------------- paths and file names (set by Init)

        public static string AppPath = "";
        /// <summary>
        /// Init builds all data paths under the machine-wide CommonApplicationData folder; until
        /// Init runs they are empty strings.
        /// </summary>
        public static string CommonDataPath = "";
        public static string MessDataPath = "";
        public static string ProgDataPath = "";
        public static string ProgResultPath = "";
        public static string LogDataPath = "";
        public static string PrintPath = "/Symbole/";   // resource folder of the *_100.bmp print images
        public static string ProgExt = ".PRG";
        /// <summary>
        /// Full paths filled by Init; the file names on the lines after this one are bare base
        /// names.
        /// </summary>
        public static string ZKorrFactBinFileName = "", ZKorrCustBinFileName = "", XKorrFactBinFileName = "", XKorrCustBinFileName = "", KalibBinFileName = "";
        public static string KalibFileName = "Kalibrierung";
        public static string KalibWhFileName = "KalibWh";
        public static string ZKorrFactExpFileName = "ZKorrFact";
        public static string XKorrFactExpFileName = "XKorrFact";
        public static string LogBattFileName = "LogBatt";
        public static string LogDauerlaufFileName = "LogDauerlauf";
        public static string LogDauermessFileName = "LogDauermess";
        public static string LogTempFileName = "LogTemp";
        /// <summary>
        /// The sDate* strings are persisted, sDateKorr under Taster and the three log dates under
        /// Service.
        /// </summary>
        public static string sDateKorr = "";
        public static string sDateLogBatt = "";
        public static string sDateLogDauermess = "";
        public static string sDateLogTemp = "";

        // paths, folders, settings from the ini file; then starts language, BMC and FT260
        public static void Init()
        {
            // Trailing separators are removed so that joining with a separator later gives no
            // doubled slash.
            AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
            CommonDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "817_WPF");
            MessDataPath = Path.Combine(CommonDataPath, "Messdaten");
            ProgDataPath = Path.Combine(CommonDataPath, "Programme");
            ProgResultPath = Path.Combine(CommonDataPath, "ProgErgebnisse");
            LogDataPath = Path.Combine(CommonDataPath, "Log");
            ZKorrFactBinFileName = Path.Combine(CommonDataPath, "ZKorrFact.bin");
            ZKorrCustBinFileName = Path.Combine(CommonDataPath, "ZKorrCust.bin");
            XKorrFactBinFileName = Path.Combine(CommonDataPath, "XKorrFact.bin");
            XKorrCustBinFileName = Path.Combine(CommonDataPath, "XKorrCust.bin");
            KalibBinFileName = Path.Combine(CommonDataPath, "Kalib.bin");
            // CreateDirectory does nothing for a folder that exists, so this is harmless on every
            // start; the folders then exist before the ini in CommonDataPath is opened.
            foreach (string dir in new[] { CommonDataPath, MessDataPath, ProgDataPath, ProgResultPath, LogDataPath })
                Directory.CreateDirectory(dir);
            // Needs CommonDataPath already set, since the ini path is built from it and
            // ShortPrjName, giving HG1.ini in that folder.
            LoadIni();
            SetCultureInfo();
            // Runs after LoadIni, so it receives the stored language rather than the default
            // Deutsch.
            Translate.Init(Sprache);
            BMC.Init();
            FT260.Init();
        }

        // <CommonDataPath>\<ShortPrjName>.ini (factory reset copies <ShortPrjName>Factory.ini over it)
        public static string IniFileName() { return Path.Combine(CommonDataPath, ShortPrjName + ".ini"); }

        /// <summary>
        /// Both entry points lock on IniDef because IniRun keeps its mode, position, section and
        /// file in shared static fields, and two runs at once would mix them.
        /// </summary>
        public static void LoadIni() { lock (IniDef) IniRun(1); }

        public static void SaveIni() { lock (IniDef) IniRun(2); }

        /// <summary>
        /// IniIdx counts the V calls of the current run and is the position read from IniDef.
        /// </summary>
        static int IniMode, IniIdx;         // IniMode: 0 = remember defaults, 1 = load, 2 = save
        static string IniSec;
        /// <summary>
        /// Null in mode 0; otherwise a new IniFile on the ini path for each load or save.
        /// </summary>
        static IniFile Ini;
        /// <summary>
        /// One boxed default per V call, in call order; filled once in mode 0 and only read
        /// afterwards.
        /// </summary>
        static readonly List<object> IniDef = new List<object>();
        /// <summary>
        /// IniDef must be declared above this field, because static initialisers run in textual
        /// order and IniRun(0) adds to IniDef.
        /// </summary>
        static readonly bool IniDefDone = IniRun(0);   // after all setting initialisers above: keeps their defaults

        // every persisted setting, once; a missing or unreadable value gives the default
        static bool IniRun(int mode)
        {
            // Resets the position so that the n-th V call of this run meets the n-th recorded
            // default.
            IniMode = mode; IniIdx = 0;
            Ini = mode == 0 ? null : new IniFile(IniFileName());
            // A key is read and written in the section current when its V call runs, so moving a
            // call into another group moves its key to another section, and a value stored under
            // the old section is no longer found.
            IniSec = "Messparameter";
            V("MwRateLeerlauf", ref MwRateLeerlauf); V("MwRateMessen", ref MwRateMessen); V("MiwMwCnt", ref MiwMwCnt);
            V("Abheben_mm", ref Abheben_mm); V("AntastFakt", ref AntastFakt); V("FeinAntastGeschw", ref FeinAntastGeschw);
            V("FeinAntasten", ref FeinAntasten); V("MotorAnlassen", ref MotorAnlassen); V("MesswerteSpeichern", ref MesswerteSpeichern);
            V("DauerAntasten", ref DauerAntasten); V("KalibMwCnt", ref KalibMwCnt); V("KalibDAkkS", ref KalibDAkkS);
            V("QuickDeltaTime", ref QuickDeltaTime); V("QuickDeltaPos", ref QuickDeltaPos); V("HellHyst", ref HellHyst);
            V("HellHystProz", ref HellHystProz); V("HellSensorFast", ref HellSensorFast); V("DemoAblauf", ref DemoAblauf);
            V("DiagWin", ref DiagWin); V("WerksKorrektur", ref WerksKorrektur); V("TempFaktor", ref TempFaktor);
            V("TempOffset0", ref TempOffset[0]); V("TempOffset1", ref TempOffset[1]); V("SerialNo", ref SerialNo);
            V("ArticleNo", ref ArticleNo); V("MessZaehler", ref MessZaehler);
            V("AntastGeschw", ref AntastGeschw); V("Auflösung", ref Auflösung); V("Einheit", ref Einheit);
            V("Abhebung", ref Abhebung); V("AbhebenQuick_mm", ref AbhebenQuick_mm); V("Entprellzeit", ref Entprellzeit);
            V("Signalton", ref Signalton); V("TempAnzeigeCelsius", ref TempAnzeigeCelsius); V("QuickMode", ref QuickMode);
            V("Schnelltasten", ref Schnelltasten); V("WinkelDezimal", ref WinkelDezimal);
            IniSec = "Geraet";
            V("Passwortschutz", ref Passwortschutz); V("Passwort", ref Passwort); V("Sprache", ref Sprache); V("DecSep", ref DecSep);
            V("PcAutoOff", ref PcAutoOff); V("DisplayAutoOff", ref DisplayAutoOff); V("Brightness", ref Brightness);
            V("BrightnessAuto", ref BrightnessAuto); V("StartConfig", ref StartConfig); V("EinheitAllowed", ref EinheitAllowed);
            V("WasFirmwareUpdate", ref WasFirmwareUpdate);
            IniSec = "Taster";
            V("TasterDurchmesser", ref TasterDurchmesser); V("TasterAbstand", ref TasterAbstand);
            V("DoppeltasterAktiv", ref DoppeltasterAktiv); V("DoppeltasterOben", ref DoppeltasterOben);
            V("KalibNut", ref KalibNut); V("KalibSteg", ref KalibSteg); V("KalibDurchmBohrung", ref KalibDurchmBohrung);
            V("KalibDurchmWelle", ref KalibDurchmWelle); V("TempKomp", ref TempKomp); V("AlphaWrkst", ref AlphaWrkst);
            V("TempWrkst", ref TempWrkst); V("AnwenderKorrektur", ref AnwenderKorrektur); V("sDateKorr", ref sDateKorr);
            IniSec = "Nullpunkte";
            V("Nullpunkt", ref Nullpunkt); V("NullpunktSaved", ref NullpunktSaved); V("WNullpunktIdx", ref WNullpunktIdx); V("Preset", ref Preset);
            // Keeps the per-slot order WNullpunkt, WNullpunktOben, WNullpunktId for i = 0..3,
            // giving keys such as WNullpunkt2 and WNullpunktId2.
            for (int i = 0; i < 4; i++)
            {
                V("WNullpunkt" + i, ref WNullpunkt[i]); V("WNullpunktOben" + i, ref WNullpunktOben[i]); V("WNullpunktId" + i, ref WNullpunktId[i]);
            }
            IniSec = "Datentransfer";
            V("DataVerbindung", ref DataVerbindung); V("DataModus", ref DataModus); V("EinheitSenden", ref EinheitSenden);
            V("AntChannel", ref AntChannel); V("AntECO", ref AntECO); V("AntDeviceNr", ref AntDeviceNr);
            V("AntPairing", ref AntPairing); V("DataSendComPort", ref DataSendComPort); V("UsbDrive", ref UsbDrive);
            IniSec = "Protokoll";
            V("ProtHeader1", ref ProtHeader1); V("ProtHeader2", ref ProtHeader2); V("ProtHeader3", ref ProtHeader3);
            V("ProtArtikel", ref ProtArtikel); V("ProtBezeichnung", ref ProtBezeichnung); V("ProtText1", ref ProtText1);
            V("ProtText2", ref ProtText2); V("ProtKommentar", ref ProtKommentar); V("LogoSelected", ref LogoSelected);
            IniSec = "Messung";
            V("RechtWinkAntastGeschw", ref RechtWinkAntastGeschw); V("XKorrAntastGeschw", ref XKorrAntastGeschw);
            V("RechtWinkLZSollRoh", ref RechtWinkLZSollRoh); V("RechtWinkGeradTolRoh", ref RechtWinkGeradTolRoh);
            V("SaveLZ", ref SaveLZ); V("SaveRechtWink", ref SaveRechtWink); V("SaveXMin", ref SaveXMin); V("SaveXMax", ref SaveXMax);
            V("SaveWinkel", ref SaveWinkel); V("SaveGeradheit", ref SaveGeradheit); V("SaveMin", ref SaveMin); V("SaveMax", ref SaveMax);
            V("SaveMid", ref SaveMid); V("SaveMinMax", ref SaveMinMax); V("MinMaxAbsolut", ref MinMaxAbsolut);
            V("GrafikZeigen2D", ref GrafikZeigen2D); V("KippWinkel_2D", ref KippWinkel_2D);
            V("ProgVerweilzeit", ref ProgVerweilzeit); V("ProgVerfahrGeschw", ref ProgVerfahrGeschw);
            IniSec = "Service";
            V("DoLogBatt", ref DoLogBatt); V("DoLogTemp", ref DoLogTemp); V("sDateLogBatt", ref sDateLogBatt);
            V("sDateLogTemp", ref sDateLogTemp); V("sDateLogDauermess", ref sDateLogDauermess);
            V("DauermessAnzahl", ref DauermessAnzahl); V("DauermessMinuten", ref DauermessMinuten);
            V("DauermessAnzahlSelected", ref DauermessAnzahlSelected); V("DauermessDauerSelected", ref DauermessDauerSelected);
            V("DauermessDoLogMesswerte", ref DauermessDoLogMesswerte); V("DauermessDoLogBatt", ref DauermessDoLogBatt);
            V("DauermessDoLogTemp", ref DauermessDoLogTemp); V("DauermessGeschwAbh", ref DauermessGeschwAbh);
            V("DauermessAbheben_mm", ref DauermessAbheben_mm); V("DauermessInterval", ref DauermessInterval);
            V("DauerlaufAnzahl", ref DauerlaufAnzahl); V("DauerlaufMinuten", ref DauerlaufMinuten);
            V("DauerlaufAnzahlSelected", ref DauerlaufAnzahlSelected); V("DauerlaufDauerSelected", ref DauerlaufDauerSelected);
            V("DauerlaufDoLogBatt", ref DauerlaufDoLogBatt); V("DauerlaufDoLogTemp", ref DauerlaufDoLogTemp);
            V("DauerlaufGeschw", ref DauerlaufGeschw);
            // The result only initialises IniDefDone; LoadIni and SaveIni ignore it.
            return true;
        }

        /// <summary>
        /// Handles one setting in the current mode. Every mode must make the same V calls in the
        /// same order, because mode 1 finds a default by position, not by key. Adding a call
        /// anywhere in IniRun is fine, but skipping one conditionally would pair later keys with
        /// the wrong defaults and make the cast in mode 1 fail.
        /// </summary>
        static void V<T>(string key, ref T v)
        {
            // Boxing stores a copy of a value-type default; for strings it stores the reference to
            // the immutable text.
            if (IniMode == 0) IniDef.Add(v);
            else if (IniMode == 2) Ini[IniSec][true, key, ""] = IniStr(v);
            else
            {
                // The cast to T holds because the same field was recorded at this position in mode
                // 0.
                T def = (T)IniDef[IniIdx];
                // The default goes to the lookup as text too, and the text read back is parsed
                // with the default as fallback.
                v = IniParse(Ini[IniSec][false, key, IniStr(def)], def);
            }
            // Counted in every mode so that positions stay aligned across load, save and default
            // recording.
            IniIdx++;
        }

        /// <summary>
        /// Turns a setting into ini text. Strings drop carriage returns and are escaped: a line
        /// break becomes backslash-n, a typed backslash-n becomes two backslashes and n, and a lone
        /// letter n stays n. Other values use the invariant culture, so bools give True or False
        /// and enums give their names.
        /// </summary>
        static string IniStr(object v)
        {
            // line break -> \n; a backslash run before a line break or a letter n is doubled, so a text's own \n stays
            if (v is string) return System.Text.RegularExpressions.Regex.Replace(((string)v).Replace("\r", ""), "(\\\\*)(n|\n)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "n" ? "n" : "\\n"));
            // Format R keeps all digits, so the value reloads unchanged, always with a point as
            // separator whatever DecSep or the culture is.
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns ini text back into T; any exception, such as one from unparseable or overflowing
        /// text, returns def.
        /// </summary>
        static T IniParse<T>(string s, T def)
        {
            try
            {
                // Inverse of the string escaping in IniStr: a run of k backslashes before n gives
                // k / 2 backslashes, then a line break if k is odd or the letter n if it is even.
                // So backslash-n (k = 1) becomes a line break, and two backslashes with n (k = 2)
                // become backslash-n.
                if (typeof(T) == typeof(string)) return (T)(object)System.Text.RegularExpressions.Regex.Replace(s, "(\\\\+)n", m => new string('\\', m.Groups[1].Length / 2) + (m.Groups[1].Length % 2 == 1 ? Environment.NewLine : "n"));
                // Numbers and bools use the invariant culture, so 1.5 reads as one and a half for
                // a double and True reads for a bool.
                if (!typeof(T).IsEnum) return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
                // Enum.Parse is case-sensitive here and also accepts numeric text.
                object e = Enum.Parse(typeof(T), s);
                // A number with no matching member, such as 99, is rejected and def is returned.
                if (Enum.IsDefined(typeof(T), e)) return (T)e;
            }
            catch (Exception) { }
            return def;
        }

        /// <summary>
        /// Short date in the current culture, for display.
        /// </summary>
        public static string DateStr(DateTime dt) { return dt.ToString("d"); }
        /// <summary>
        /// Compact stamp for file names to the minute; DateTimeFileStr below adds seconds.
        /// </summary>
        public static string DateFileStr(DateTime dt) { return dt.ToString("yyMMdd-HHmm"); }
        /// <summary>
        /// Fixed day.month.year layout with the invariant culture for text stored in files;
        /// DateStrToDate reads exactly this layout back.
        /// </summary>
        public static string DateStrInFile(DateTime dt) { return dt.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Trims surrounding whitespace, then throws FormatException for any other layout.
        /// </summary>
        public static DateTime DateStrToDate(string s) { return DateTime.ParseExact(s.Trim(), "dd.MM.yyyy", CultureInfo.InvariantCulture); }
        public static string DateTimeFileStr(DateTime dt) { return dt.ToString("yyMMdd-HHmmss"); }

        // ---------------------------------------------------------------- parsing, formatting, geometry

        // "." and "," both accepted; int.MaxValue = invalid
        public static double StrToDouble(string s)
        {
            double d;
            // Commas become points, so 1,5 and 1.5 both give 1.5; thousands separators are not
            // allowed, so 1.000,5 becomes 1.000.5 and fails.
            if (s != null && double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d;
            // Null, empty and unparseable text all land here, so callers compare the result with
            // int.MaxValue.
            return int.MaxValue;
        }

        // int.MaxValue = invalid
        public static int StrToInt32(string s)
        {
            int i;
            // No comma handling and no decimal point, so 12.0 and 1,000 both fail; surrounding
            // whitespace is trimmed.
            if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            return int.MaxValue;
        }

        // throws on invalid input (callers catch)
        public static uint StrToUInt32(string s) { return uint.Parse(s.Trim(), CultureInfo.InvariantCulture); }

        // angle text: decimal degrees or D° M' S"
        public static string sWinkel(tSendDest dest, double degrees)
        {
            // The decimal form uses four decimals and the separator of the current culture.
            if (WinkelDezimal) return degrees.ToString("F4") + "°";
            // Works on the absolute value and puts the sign in front once, so -0.5° gives -0° 30'
            // 0.0" instead of a negative minute.
            double a = Math.Abs(degrees);
            // For 12.5125°: g = 12, the fraction 0.5125 * 60 = 30.75 gives m = 30, and sek = 0.75
            // * 60 = 45.0, so the text is 12° 30' 45.0".
            int g = (int)a, m = (int)((a - g) * 60);
            double sek = ((a - g) * 60 - m) * 60;
            return (degrees < 0 ? "-" : "") + g + "° " + m + "' " + sek.ToString("F1") + "\"";
        }

        // number of different bytes (> 0 = different)
        public static int CompareBuffers(byte[] a, int offA, byte[] b, int offB, int len)
        {
            // len 0 returns 0; both ranges must lie inside their arrays, or indexing throws.
            int n = 0;
            for (int i = 0; i < len; i++) if (a[offA + i] != b[offB + i]) n++;
            return n;
        }

        public static double Sqr(double x) { return x * x; }

        // line z = m * x + b through two points; a vertical line gets m = 10000, b = 0 (as Page2D stores it)
        public static void GeradeAusPunkten(double x0, double z0, double x1, double z1, out double m, out double b)
        {
            // Equal x means a vertical line; slope 10000 is the marker IsSenkrechte tests for.
            if (x1 == x0) { m = 10000; b = 0; return; }
            // For (0, 1) and (2, 5): m = 4 / 2 = 2 and b = 1 - 2 * 0 = 1.
            m = (z1 - z0) / (x1 - x0);
            b = z0 - m * x0;
        }

        /// <summary>
        /// Any slope of magnitude 10000 or more counts as vertical, whether it is the marker or a
        /// genuinely steep line.
        /// </summary>
        public static bool IsSenkrechte(ref double m, ref double b) { return Math.Abs(m) >= 10000; }

        /// <summary>
        /// Table lookup in mm/s, valid for a0..a50; EnumCount indexes past the table.
        /// </summary>
        public static byte AntastGeschwindigkeit(tAntastGeschw g) { return (byte)aAntastGeschw[(int)g].Geschw; }

        // lift-off with the normal probing speed
        public static byte AbhebeGeschwindigkeit() { return AntastGeschwindigkeit(AntastGeschw); }

        /// <summary>
        /// Sorted with the default culture-aware string comparison, so COM10 comes before COM2.
        /// </summary>
        public static List<string> GetAllComPorts()
        {
            List<string> l = new List<string>(System.IO.Ports.SerialPort.GetPortNames());
            l.Sort();
            return l;
        }

        /// <summary>
        /// Plain List.Contains, so an empty list gives false.
        /// </summary>
        public static bool MenüIsElementOf(tMenü m, List<tMenü> lst) { return lst.Contains(m); }

        // pack URI of a resource ("Symbole/x.jpg", "\\Symbole/x.jpg", "/Symbole/x.png")
        public static Uri UriResource(string relPath)
        {
            return new Uri("pack://application:,,,/" + relPath.Replace('\\', '/').TrimStart('/'), UriKind.Absolute);
        }
    }
}
