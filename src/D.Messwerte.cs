using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;

namespace _817_WPF
{
    // D: measured-value lists, zero points, result/export files
    public static partial class D
    {
        // ---------------------------------------------------------------- measured-value lists

        const int MaxMesswerte = 999;   // ids are shown with 3 digits
        const string LstMesswerteFileName = "Messwerte.dat";

        public static List<Messwert> LstMesswerte = new List<Messwert>();     // newest at index 0
        public static List<Messwert> LstMesswerte2D = new List<Messwert>();   // newest at 0, axes / zero / reference axis at the end
        public static List<KalWert> LstKalibWh = new List<KalWert>();

        public static bool NullDefined_2D = false;
        public static int xNull_2D = 0, zNull_2D = 0;
        public static bool BezugDefined_2D = false;
        public static int BezugWinkel_2D = 0;            // degrees * 100000
        public static int xNullBezug_2D = 0, zNullBezug_2D = 0;
        public static int xAchseMeasured_2D = 0;         // -1 / 0 / +1

        static string LstMesswertePath() { return Path.Combine(CommonDataPath, LstMesswerteFileName); }

        // the whole list is rewritten (both after adding and after deleting rows)
        public static void SaveLstMesswerte(bool Alle)
        {
            // FileMode.Create truncates the file, so it always holds exactly the current list.
            using (FileStream fs = new FileStream(LstMesswertePath(), FileMode.Create))
                new BinaryFormatter().Serialize(fs, LstMesswerte);
        }

        public static void LoadLstMesswerte()
        {
            LstMesswerte.Clear();
            if (!File.Exists(LstMesswertePath())) return;
            try
            {
                // AddRange runs only after the whole list has been read, so a failed read leaves
                // the list empty.
                using (FileStream fs = new FileStream(LstMesswertePath(), FileMode.Open, FileAccess.Read))
                    LstMesswerte.AddRange((List<Messwert>)new BinaryFormatter().Deserialize(fs));
            }
            catch (Exception ex)
            {
                LogDebug("LoadLstMesswerte: " + ex.Message);
            }
        }

        // newest first; when the list is full the oldest value goes and the main window shows "list full" (32871)
        public static void MesswertSpeichern(Messwert Mw)
        {
            // The oldest entry is dropped before the insert, so a full list stays at MaxMesswerte
            // entries.
            if (LstMesswerte.Count >= MaxMesswerte)
            {
                LstMesswerte.RemoveAt(LstMesswerte.Count - 1);
                ListeVollMelden();
            }
            LstMesswerte.Insert(0, Mw);
        }

        // own method: App (a WPF Application) is only loaded when the list is full
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ListeVollMelden()
        {
            // A zero handle means there is no main window yet, so nothing is posted.
            if (App.AppWindowHandle != IntPtr.Zero) PostMessage(App.AppWindowHandle, 32871, 0, 0);
        }

        public static void MesswertSpeichernUndSenden(Messwert Mw)
        {
            MesswertSpeichern(Mw);
            MesswertLifeFeedSenden(Mw, false);
        }

        // sends the value at once in LifeFeed mode
        public static void MesswertLifeFeedSenden(Messwert Mw, bool In2D)
        {
            if (DataModus == tDataModus.dmLifeFeed) DataSend.MesswertSenden(Mw, In2D);
        }

        public static void Messwert2DSpeichern(Messwert Mw) { LstMesswerte2D.Insert(0, Mw); }

        public static void Messwert2DSpeichernUndSenden(Messwert Mw)
        {
            Messwert2DSpeichern(Mw);
            MesswertLifeFeedSenden(Mw, true);
        }

        // copy; the ids in a "[id1/id2]" comment are moved by idOffset like the id itself
        public static Messwert MesswertClonen(Messwert Src, int idOffset)
        {
            Messwert Mw = new Messwert
            {
                MesswertTyp = Src.MesswertTyp, NullpunktTyp = Src.NullpunktTyp, ImageNull = Src.ImageNull, Image1 = Src.Image1, Image2 = Src.Image2,
                Comment = Src.Comment, iId = Src.iId + idOffset, iValueZ1 = Src.iValueZ1, iValueX1 = Src.iValueX1, iValueZ2 = Src.iValueZ2,
                iValueX2 = Src.iValueX2, iValueExt1 = Src.iValueExt1, b2D = Src.b2D, xAchseMeasured_2D = Src.xAchseMeasured_2D, ProgStep = Src.ProgStep
            };
            int i1, i2;
            Mw.GetCalcIdxsFromComment(out i1, out i2);
            // Only a comment that starts with "[" and yields two positive ids is rewritten; any
            // other text is copied unchanged. Example: "[003/004]" with idOffset 10 becomes
            // "[013/014]".
            if (i1 > 0 && i2 > 0 && Mw.Comment.StartsWith("["))
                Mw.Comment = "[" + IdString(i1 + idOffset) + "/" + IdString(i2 + idOffset) + "]";
            return Mw;
        }

        // highest id + 1, no side effect
        public static int NextMesswertId()
        {
            int r = 0;
            // Ids of int.MaxValue are skipped, so such a row never makes the result overflow. An
            // empty list gives 1; ids 5, 12 and int.MaxValue give 13.
            foreach (Messwert Mw in LstMesswerte) if (Mw.iId > r && Mw.iId != int.MaxValue) r = Mw.iId;
            return r + 1;
        }

        public static string IdString(int id) { return id.ToString("000"); }

        public static int MesswertIdGetIdx(int id) { return LstMesswerte.FindIndex(m => m.iId == id); }

        public static int MesswertSelectedIdx()
        {
            Messwert Mw = App.AppWindow.DataGrid.SelectedItem as Messwert;
            return Mw == null ? -1 : LstMesswerte.IndexOf(Mw);
        }

        public static int MesswerteSelectedCnt() { return App.AppWindow.DataGrid.SelectedItems.Count; }

        // probed with the upper side of the ball (moving up)
        public static bool MwObenAngetastet(int idx)
        {
            return MesswertTypIsElementOf(LstMesswerte[idx].MesswertTyp, new List<tMesswertTyp> {
                tMesswertTyp.mtAntastenOben, tMesswertTyp.mtBohrungOben, tMesswertTyp.mtWelleVonUnten });
        }

        // value types that are no position (angles, squareness results, 2D rows, computed rows)
        public static bool IstKeinePosition(Messwert Mw)
        {
            // Any one of these makes the row a non-position: the 2D flag, zero type -5, or a Z1 of
            // int.MaxValue.
            return Mw.b2D || Mw.NullpunktTyp == -5 || Mw.iValueZ1 == int.MaxValue || MesswertTypIsElementOf(Mw.MesswertTyp, new List<tMesswertTyp> {
                tMesswertTyp.mtNone_, tMesswertTyp.mtWinkel, tMesswertTyp.mtKegelWinkel_, tMesswertTyp.mtAlpha, tMesswertTyp.mtXVal,
                tMesswertTyp.mtGeradheit, tMesswertTyp.mtXMin, tMesswertTyp.mtXMax, tMesswertTyp.mtRechtwink, tMesswertTyp.mtLz });
        }

        // id, raw value (relative to the base zero) and probe direction of LstMesswerte[idx]; false = not usable
        public static bool GetMesswertIdAndValue(int idx, out int id, out int value, out bool oben)
        {
            // The outputs are set first, so every false return leaves id 0 and value int.MaxValue.
            id = 0; value = int.MaxValue; oben = false;
            if (idx < 0 || idx >= LstMesswerte.Count || IstKeinePosition(LstMesswerte[idx])) return false;
            id = LstMesswerte[idx].iId;
            value = LstMesswerte[idx].iValueZ1;
            oben = MwObenAngetastet(idx);
            return true;
        }

        // exactly two rows selected in the main grid; L = the older one (smaller id)
        public static bool GetSelectedMesswertBerechnungsIdxsAndIdsAndValues(out int RowL, out int RowR, out string sL, out string sR, out int iL, out int iR)
        {
            RowL = -1; RowR = -1; sL = ""; sR = ""; iL = int.MaxValue; iR = int.MaxValue;
            System.Collections.IList sel = App.AppWindow.DataGrid.SelectedItems;
            if (sel.Count != 2) return false;
            Messwert a = sel[0] as Messwert, b = sel[1] as Messwert;
            if (a == null || b == null) return false;
            // Rows are ordered by id, not by the order they were clicked, so L is always the
            // smaller id. Both rows must also be found in LstMesswerte, otherwise the method
            // returns false.
            if (a.iId > b.iId) { Messwert t = a; a = b; b = t; }
            RowL = LstMesswerte.IndexOf(a); RowR = LstMesswerte.IndexOf(b);
            if (RowL < 0 || RowR < 0) return false;
            sL = a.sId; sR = b.sId;
            iL = a.iValueZ1; iR = b.iValueZ1;
            return true;
        }

        // newest position value (index 0 or 1) for AutoKette, -1 if none
        public static int FindLastPosMesswertIdx01()
        {
            // Only indexes 0 and 1 are looked at. Distance and USB rows are skipped as well.
            for (int i = 0; i < 2 && i < LstMesswerte.Count; i++)
                if (!IstKeinePosition(LstMesswerte[i]) &&
                    !MesswertTypIsElementOf(LstMesswerte[i].MesswertTyp, new List<tMesswertTyp> { tMesswertTyp.mtDistanz, tMesswertTyp.mtUSB })) return i;
            return -1;
        }

        public static bool MesswertTypIsElementOf(tMesswertTyp t, List<tMesswertTyp> lst) { return lst.Contains(t); }

        public static void Reset2D()
        {
            LstMesswerte2D.Clear();
            NullDefined_2D = false; xNull_2D = 0; zNull_2D = 0;
            BezugDefined_2D = false; BezugWinkel_2D = 0; xNullBezug_2D = 0; zNullBezug_2D = 0;
            xAchseMeasured_2D = 0;
        }

        // ---------------------------------------------------------------- zero points (raw, relative to the base zero Nullpunkt)

        // Nullpunkt, NullpunktSaved, WNullpunkt..., Preset: settings in D.cs (kept in the ini)
        public static bool NullpunktLetzterMesswert = false;
        public static int NullpunktLetzterMesswertId = 0;
        public static int NullpunktLetzterMesswertValue = 0;
        public static bool NullpunktLetzterMesswertOben = false;

        // zero type for new values: -2 last value, 0..2 W01..W03, 3 PR, -1 base zero
        public static int NullpunktTyp()
        {
            if (NullpunktLetzterMesswert) return -2;
            // A W zero counts only when its slot holds a value (int.MaxValue = empty), while PR
            // needs no stored value. "Last value" takes precedence over both.
            if (WNullpunktIdx >= 0 && WNullpunktIdx <= 2 && WNullpunkt[WNullpunktIdx] != int.MaxValue) return WNullpunktIdx;
            if (WNullpunktIdx == 3) return 3;
            return -1;
        }

        public static string ImageNull()
        {
            switch (NullpunktTyp())
            {
                case -2: return "/Symbole/NullpunktLetzterMesswert.png";
                case 0: return "/Symbole/NullpunktW01.png";
                case 1: return "/Symbole/NullpunktW02.png";
                case 2: return "/Symbole/NullpunktW03.png";
                case 3: return "/Symbole/NullpunktPr.png";
            }
            return "";
        }

        // W01..W03, PR and "last value" go; the base zero stays (callers add the next contact to it)
        public static void ResetNullpunkte()
        {
            // Four slots are cleared: W01..W03 and PR. int.MaxValue marks a slot as empty, which
            // is what NullpunktTyp tests for.
            for (int i = 0; i < 4; i++) { WNullpunkt[i] = int.MaxValue; WNullpunktOben[i] = false; WNullpunktId[i] = 0; }
            WNullpunktIdx = -1;
            Preset = 0;
            NullpunktLetzterMesswert = false;
            NullpunktLetzterMesswertId = 0;
            NullpunktLetzterMesswertValue = 0;
        }

        // offset added to the probe position (the base zero is probed with the lower side of the ball):
        // upper side +diameter, bore centre +radius, plus the distance of the upper probe of a double probe
        public static int TasterOffsetPlusDurchmesser(bool oben, bool mitte)
        {
            int r = 0;
            // mitte takes precedence over oben. Example: TasterDurchmesser 3000 gives 1500 for a
            // bore and 3000 for the upper side, and an active upper double probe adds
            // TasterAbstand on top.
            if (mitte) r = TasterDurchmesser / 2;
            else if (oben) r = TasterDurchmesser;
            if (DoppeltasterAktiv && DoppeltasterOben) r += TasterAbstand;
            return r;
        }

        // ---------------------------------------------------------------- files

        // "<ShortPrjName>-<kind>_yyMMdd-HHmmss" (PageMenüMessdaten reads the 11 characters after the first "_")
        public static string FileNamePrj(string kind, DateTime dt) { return ShortPrjName + "-" + kind + "_" + DateTimeFileStr(dt); }

        public static int FileCount(string dir) { return Directory.Exists(dir) ? Directory.GetFiles(dir).Length : 0; }

        public static int FileCount(string pattern, string dir) { return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern).Length : 0; }

        const int MaxFiles = 500;

        // keeps the newest MaxFiles result files of the folder (names with "_yyMMdd-HHmm", so other files in the temp folder stay)
        public static void DeleteOldestFiles(string dir)
        {
            if (!Directory.Exists(dir)) return;
            // Only names with "_", 6 digits, "-" and 4 digits are counted or deleted. They are
            // ordered by last write time, not by name.
            List<FileInfo> f = new DirectoryInfo(dir).GetFiles().Where(x => Regex.IsMatch(x.Name, @"_\d{6}-\d{4}"))
                .OrderByDescending(x => x.LastWriteTime).ToList();
            // Indexes from MaxFiles on are the older files; a folder with 500 or fewer matching
            // files loses nothing.
            for (int i = MaxFiles; i < f.Count; i++) f[i].Delete();
        }

        public static int CopyFiles(string pattern, string srcDir, string dstDir)
        {
            int n = 0;
            foreach (string s in Directory.GetFiles(srcDir, pattern))
            {
                // A file of the same name in dstDir is overwritten.
                File.Copy(s, Path.Combine(dstDir, Path.GetFileName(s)), true);
                n++;
            }
            return n;
        }

        // opens a TXT/PDF with its viewer
        public static void ShowFile(string path)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        // "<name>-<article no>-<serial no>-<date>.TXT" (import mask of PageServiceImExport)
        public static string ExportFileName(string baseName, DateTime date) { return ExportFileName(baseName, DateTimeFileStr(date)); }

        public static string ExportFileName(string baseName, string sDate)
        {
            // Characters not allowed in file names, such as ":" or "/" in a date, become "-".
            foreach (char c in Path.GetInvalidFileNameChars()) sDate = sDate.Replace(c, '-');
            // The "_" is a literal character in the format: article no 1234567 gives "001234_567",
            // and serial no 42 gives "00000042".
            return baseName + "-" + aArticleNo[(int)ArticleNo].uiNumber.ToString("000000_000") + "-" + SerialNo.ToString("00000000") + "-" + sDate + ".TXT";
        }

        // creates the export file on the selected USB stick with its header; name returns the file name
        public static StreamWriter CreateExportFile(ref string name, string sDate, string title)
        {
            name = ExportFileName(name, sDate);
            // The drive roots already end with "\", so the name is appended directly. UsbIdx must
            // point to an existing stick.
            StreamWriter w = new StreamWriter(LstUsbDrives[UsbIdx] + name);
            ExportFileWriteHeader(w, title, sDate);
            w.WriteLine("");
            return w;
        }

        public static void ExportFileWriteHeader(StreamWriter w, string remark, string date)
        {
            w.WriteLine(remark);
            w.WriteLine("Serial number:\t" + SerialNo.ToString("00000000"));
            w.WriteLine("Article number:\t" + aArticleNo[(int)ArticleNo].uiNumber.ToString("000000_000"));
            w.WriteLine("Date:\t" + date);
        }

        // TXT export of a value list, oldest first. Short form (TXT button, result files): title and date, then per value
        // sValueSaveString (id, value with unit, second value). Long form (USB data link, one file per day, appended):
        // header only in a new file, per value id, type, value, second value, comment.
        public static void ExportLstMesswerte(string path, List<Messwert> LstMw, bool Lang)
        {
            List<Messwert> l = new List<Messwert>(LstMw);
            // The sort works on a copy, so the caller's list keeps newest at index 0.
            l.Sort();
            // This is checked before the writer opens, because opening creates the file. In long
            // form, a header line goes only into a new file.
            bool neu = !File.Exists(path);
            // Long form appends to the file; short form overwrites it.
            using (StreamWriter w = new StreamWriter(path, Lang))
            {
                if (!Lang) w.WriteLine(LongPrjName + "\t" + DateStr(DateTime.Now) + "\r\n");
                else if (neu) w.WriteLine("Id\tType\tValue\tValue 2\tComment");
                foreach (Messwert Mw in l)
                {
                    bool f;
                    string v1 = Mw.sValue1Func(true, tSendDest.Export, true, true).Replace("\n", " ");
                    string v2 = Mw.sValue2Func(tSendDest.Export, out f);
                    if (v1 == "" && v2 == "") continue;   // 2D axes
                    if (!Lang) w.WriteLine(Mw.sValueSaveString);
                    else w.WriteLine(Mw.sId + "\t" + Mw.MesswertTyp.ToString().Substring(2).TrimEnd('_') + "\t" + v1 + "\t" + v2 + "\t" + Mw.Comment);
                }
            }
        }
    }
}
