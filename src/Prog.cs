using System;
using System.Collections.Generic;
using System.Linq;
using MdiLibCSharp;
using ISO286LibCSharp;

namespace _817_WPF
{
    // Verwaltet Messprogramme im Dateisystem mit Hilfe der Klasse Prog

    public partial class Prog
    {
        public static string       ProgName = "";    // der Name des Programms

        /// <summary>
        /// BinaryFormatter stores field names and types. Renaming, removing or retyping a field in
        /// these [Serializable] structs stops existing .PRG files from loading, which is why fields
        /// like Einheit_Unused stay.
        /// </summary>
        [Serializable]               // die serialisierte MesswertTyp enthaelt alle Felder einer Messaufgabe, die fuer das Programm gebraucht werden
        public struct sHeader        // R57  neu da auch die Essentrials gespeichert werden
        {
            public D.tAntastGeschw AntastGeschw;
            public D.tEinheit Einheit_Unused;
            public D.tAuflösung Auflösung_Unused;
            public bool Abhebung;
            public bool SaveInMwList;         // Programm speichern in der Messwert Liste
            public tSave SaveAs;              // Programm in txt Datei speichern, oder in pdf Datei, oder BEIDE
            public string SaveFileName;
        }
        // Objekte in der Liste:      ab Laufzeit- und Speicherbedarf-Optimierung   Index hinzugefuegt fuer Berechnung von distanzen und symetrien

        
        [Serializable]
        public struct sEinMesspunkt   // 02.01.2022   Abstand war eine SubStruct das nun weg faellt
        {
            public D.tMesswertTyp MesswertTyp;    // MesswertTyp
            public sMessPunkt Pos;
        }

        [Serializable]               // struct z.B. fuer D.MesswertTyp.df_Distanz
        public struct sZweiMesspunkte // Abstand war eine SubStruct das nun weg faellt
        {
            public D.tMesswertTyp MesswertTyp;    // D.tMesswertTyp
            public sMessPunkt Pos;
            public sMessPunkt Abstand;
        }

        [Serializable] // struct fuer z.B. D.MesswertTyp.mtDelay
        public struct sDelay
        {
            public D.tMesswertTyp MesswertTyp;    // D.tMesswertTyp
            public uint DelaySek;
            public bool Stop;
        }

        [Serializable] 
        public struct sEinMesspunktNeu    // 10.03.2023   Index Pos1 Pos2  erkannt. gleiche Sollwerte koennen bei EinMesspunktberechnern vorkommen
        {
            public D.tMesswertTyp MesswertTyp;    // D.tMesswertTyp
            public sMessPunkt Pos;
            public int        CalcIdx1;
            public int        CalcIdx2;
        }

        [Serializable]
        public struct sOhneWert 
        {
            public D.tMesswertTyp MesswertTyp;    // D.tMesswertTyp
        }


        /// <summary>
        /// Soll, Tol1, Tol2, TolPM and Ist are raw integer units, converted by DM. int.MaxValue
        /// means "no value".
        /// </summary>
        [Serializable]
        public struct sMessPunkt
        {
            public int Soll;
            public D.tTolArt TolArt;
            public int Tol1;
            public int Tol2;
            public int TolPM;
            public string  ISO;    // Dynamisch allozierter Typ (System.String) wird ohne expliziten Built-in-Serializer serialisiert
            public int Ist;        // nur noetig fuer die Messwert Liste 
        }

        private static sHeader PH;

        /// <summary>
        /// Index 0 holds the sHeader written by Create and CreateFromMwList. Program steps start at
        /// index 1.
        /// </summary>
        public static List<object> LstProg = new List<object>();  // der gesamte Programm Inhalt

        // Berechnungen fuer Soll/Istwerte TypeMesswert.For_Distanz_or_Walzendurchmesser und  sZweiMesspunkt.Pos     nur beim Messen und in der MesswertListe
        public static int Abweichung (sMessPunkt MessPunkt)  // Abweichung ist immer Ist-Soll
        {
            // int.MaxValue in either operand propagates as "no value". Example: Ist 1050, Soll
            // 1000 gives 50.
            if (MessPunkt.Ist != int.MaxValue && MessPunkt.Soll != int.MaxValue) return MessPunkt.Ist - MessPunkt.Soll;
            else                                                                 return int.MaxValue;
        }
        public static int TolDeltaUnten(sMessPunkt MessPunkt)
        {
            int delta = 0;
            switch (MessPunkt.TolArt)
            {
                case D.tTolArt.taOff:
                    delta = 0;
                    break;
                case D.tTolArt.taPlusMinus:
                    delta = -MessPunkt.TolPM;
                    break;
                case D.tTolArt.taAB:
                    // A/B takes the smaller tolerance as the lower bound, so the entry order
                    // doesn't matter. Example: Tol1 20, Tol2 -10 gives unten -10 and oben 20.
                    if (MessPunkt.Tol1 < MessPunkt.Tol2) delta = MessPunkt.Tol1;
                    else                                 delta = MessPunkt.Tol2;
                    break;
                case D.tTolArt.taISO:
                    delta = 0;
                    double O, U;
                    // Tries the hole table first and the shaft table only if that result is not 1.
                    // If both fail, delta stays 0. Soll goes in as mm, and U comes back converted
                    // to raw units.
                    int err = Iso286Lib.Iso286Bohrung(DM.RohToMm(MessPunkt.Soll), MessPunkt.ISO, out O, out U);
                    if (err != 1) err = Iso286Lib.Iso286Welle(DM.RohToMm(MessPunkt.Soll), MessPunkt.ISO, out O, out U);
                    if (err == 1) delta = DM.mmToRoh(U);
                    break;
            }
            return delta;
        }
        public static int TolDeltaOben(sMessPunkt MessPunkt)
        {
            int delta = 0;
            switch (MessPunkt.TolArt)
            {
                case D.tTolArt.taOff:
                    delta = 0;
                    break;
                case D.tTolArt.taPlusMinus:
                    delta = MessPunkt.TolPM;
                    break;
                case D.tTolArt.taAB:
                    if (MessPunkt.Tol1 > MessPunkt.Tol2) delta = MessPunkt.Tol1;
                    else                                 delta = MessPunkt.Tol2;
                    break;
                case D.tTolArt.taISO:
                    delta = 0;
                    double O, U;
                    // Same lookup order as TolDeltaUnten, but takes the upper deviation O.
                    int err = Iso286Lib.Iso286Bohrung(DM.RohToMm(MessPunkt.Soll), MessPunkt.ISO, out O, out U);
                    if (err != 1) err = Iso286Lib.Iso286Welle (DM.RohToMm(MessPunkt.Soll), MessPunkt.ISO, out O, out U);
                    if (err == 1) delta = DM.mmToRoh(O);
                    break;
            }
            return delta;
        }
        public static double TolDeltaUnten_Unit(sMessPunkt MessPunkt) { return DM.RohToUnit(TolDeltaUnten(MessPunkt)); }
        public static double TolDeltaOben_Unit (sMessPunkt MessPunkt) { return DM.RohToUnit(TolDeltaOben(MessPunkt)); }
        public static string TolDeltaUnten_UnitStr(sMessPunkt MessPunkt) { return DM.RohToUnitString(TolDeltaUnten(MessPunkt)); }
        public static string TolDeltaOben_UnitStr (sMessPunkt MessPunkt) { return DM.RohToUnitString(TolDeltaOben(MessPunkt)); }
        public static int TolUnten(sMessPunkt MessPunkt)
        {
            int unten = MessPunkt.Soll + TolDeltaUnten(MessPunkt);
            return unten;
        }
        public static int TolOben(sMessPunkt MessPunkt)
        {
            int oben = MessPunkt.Soll + TolDeltaOben(MessPunkt);
            return oben;
        }
        /// <summary>
        /// Returns the middle of the tolerance band, not Soll.
        /// </summary>
        public static int TolMitte(sMessPunkt MessPunkt)     // 04.06.2020   zwischen unten und oben liegt nicht immer der SollWert 
        {                                                    // z.B. Toleranzart plus/minus  oder  Toleranzart A/B 
            int mitte = MessPunkt.Soll;
            switch (MessPunkt.TolArt)
            {
                case D.tTolArt.taOff:
                    mitte = MessPunkt.Soll;
                    break;
                case D.tTolArt.taPlusMinus:
                    mitte = MessPunkt.Soll;
                    break;
                case D.tTolArt.taAB:
                    // Integer division truncates toward zero. Soll 1000 with Tol1 20, Tol2 -10
                    // gives 1005. With Tol2 -11 it gives 1000 + 9/2 = 1004.
                    mitte = MessPunkt.Soll + (MessPunkt.Tol1 + MessPunkt.Tol2) / 2;
                    break;
                case D.tTolArt.taISO:
                    mitte = MessPunkt.Soll + (TolDeltaUnten(MessPunkt) + TolDeltaOben(MessPunkt)) / 2;
                    break;
            }
            return mitte;
        }
        public static double TolUnten_Unit(sMessPunkt MessPunkt) { return DM.RohToUnit(TolUnten(MessPunkt)); }
        public static double TolOben_Unit(sMessPunkt MessPunkt) { return DM.RohToUnit(TolOben(MessPunkt)); }
        public static double TolMitte_Unit(sMessPunkt MessPunkt) { return DM.RohToUnit(TolMitte(MessPunkt)); }
        public static string TolUnten_UnitStr(sMessPunkt MessPunkt) { return DM.RohToUnitString(TolUnten(MessPunkt)); }
        public static string TolOben_UnitStr(sMessPunkt MessPunkt) { return DM.RohToUnitString(TolOben(MessPunkt)); }
        public static string TolMitte_UnitStr(sMessPunkt MessPunkt) { return DM.RohToUnitString(TolMitte(MessPunkt)); }
        public static bool    TolOk(sMessPunkt MessPunkt)
        {
            // Compares in display units after conversion. Both bounds are inclusive.
            double ISt = DM.RohToUnit(MessPunkt.Ist);
            switch (MessPunkt.TolArt)
            {
                case D.tTolArt.taOff:
                    // With tolerances off, every Ist counts as OK, as does any TolArt not listed.
                    return true;
                case D.tTolArt.taPlusMinus:
                case D.tTolArt.taAB:
                case D.tTolArt.taISO:
                    if (ISt < TolUnten_Unit(MessPunkt)) return false;
                    if (ISt > TolOben_Unit(MessPunkt)) return false;
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Indexed by tSave. The entry order must match the enum, and sEnumCount has no text.
        /// </summary>
        public static string[] sSave = new string[] { "-", "TXT", "PDF", "TXT / PDF" };   // fuer Anzeige auf dem Screen
        [Serializable] 
        public enum tSave
        {
            sNone,
            sTxt,
            sPdf,
            sTxtPdf,
            sEnumCount
        }

        public Prog() { }

        public static bool Save(string _ProgName)
        {
            // Removes the characters Windows forbids in file names, e.g. "A/B:1" becomes "AB1".
            // ProgName changes even if saving fails later.
            _ProgName = System.Text.RegularExpressions.Regex.Replace(_ProgName, "[\\\\/:*?\"<>|]", string.Empty);
            ProgName = _ProgName;
            try
            {
                // Serializes into memory first. The old file is deleted only after serialization
                // has succeeded.
                System.IO.MemoryStream Stream = new System.IO.MemoryStream();   // erst ganz serialisieren, die alte Datei bleibt bis dahin
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                // Any exception from serialize, delete or write ends in false.
                bf.Serialize(Stream, LstProg);
                Delete(ProgName);
                System.IO.File.WriteAllBytes(D.ProgDataPath + @"\" + ProgName + D.ProgExt, Stream.ToArray());
            }
            catch
            {
                return false;
            }
            return true;
        }  // Save

        public static void Create(string _ProgName)
        {
            // Starts a new program that holds only the header. The file is written immediately.
            LstProg.Clear();
            // Uses the static PH, so fields not set here keep their earlier values.
            PH.AntastGeschw = D.AntastGeschw;
            PH.Abhebung = D.Abhebung;
            PH.SaveInMwList = true;
            PH.SaveAs = tSave.sNone;
            PH.SaveFileName = "FileName";
            LstProg.Add(PH);
            Save(_ProgName);
        }

        // der AssemblyName hatte sich geändert von HG1_WPF zu 817_WPF aber die serialisierten Dateinamen enthalten natuerlich immer noch "HG1_WPF"
        public static void Format(string _ProgPath)   // mache betrifft : Ersetze HG1_WPF durch 817_WPF
        {
            // Code page 28591 maps every byte 0..255 to exactly one char, so the binary file
            // passes through ReadAllText/WriteAllText unchanged.
            string s = System.IO.File.ReadAllText(_ProgPath, System.Text.Encoding.GetEncoding(28591));   // Latin-1: jedes Byte bleibt ein Zeichen
            // Both assembly names are 7 characters long. The replacement therefore keeps every
            // string length and byte offset in the serialized stream intact.
            string r = s.Replace(">HG1_WPF, Version=", ">817_WPF, Version=");   // textuell im coepiertn File
            System.IO.File.WriteAllText(_ProgPath, r, System.Text.Encoding.GetEncoding(28591));
        }

        public static bool Load(string _ProgName)
        {
            ProgName = _ProgName;
            string _Filename = D.ProgDataPath + @"\" + ProgName + D.ProgExt;
            // OpenRead is outside the try, so a missing or locked file throws to the caller
            // instead of returning false.
            System.IO.Stream Stream = System.IO.File.OpenRead(_Filename);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            try
            {
                // The binder must be set before Deserialize so that files naming the old assembly
                // resolve to the current one.
                bf.Binder = new PreMergeToMergedDeserializationBinder();

                // LstProg is replaced only when deserialization succeeds. On failure the previous
                // program stays loaded.
                LstProg = (List<object>)bf.Deserialize(Stream);
                Stream.Close();
            }
            catch (Exception exc)
            {
                string s = exc.Message;
                Stream.Close();
                return false;
            }

            // Converts each old sEinMesspunkt into sEinMesspunktNeu with both CalcIdx set to 0.
            // RemoveAt followed by Insert at the same index keeps the count and order, so i stays
            // valid while looping.
            for (int i=0; i<LstProg.Count; i++) if (LstProg[i] is sEinMesspunkt) 
                {
                    sEinMesspunkt Org = (sEinMesspunkt)LstProg[i];
                    sEinMesspunktNeu New; // dda es Schon einen Typ sEinMesspunkt gibt nennt man den "neuen" einfach nur ...Neu
                    New.CalcIdx1 = 0;  // hier gibt es nun eine Korrektur aktueller Standrad R57 eingefuegt 17.03.2023
                    New.CalcIdx2 = 0;
                    New.MesswertTyp = Org.MesswertTyp;
                    New.Pos= Org.Pos;
                    LstProg.RemoveAt(i);
                    LstProg.Insert  (i, New);
                }
            
            return true;
        }  // Load

        public static bool    Delete(string _ProgName)
        {
            // A missing file is not an error. The method always returns true.
            if (System.IO.File.Exists(D.ProgDataPath + @"\" + _ProgName + D.ProgExt)) System.IO.File.Delete(D.ProgDataPath + @"\" + _ProgName + D.ProgExt);
            return true;
        } // Delete

        public static int       FindIdInMwList(List<Messwert> LstMw, int MwLstId)   // CalcIdxs sind 0 beim 1. Kalkulierten Messwert.  MwLstId in CommentString ist MwLstIdx + 1    "MessWertTyp IDX:Idx1=n Idx2-=m [mapmik]"
        {
            // The range check relies on the enum declaration order from mtDistanz to mtSymmetrie.
            int Cnt = 0;   // gezaehlt wie in StepMesswert: nur die Messwerte mtDistanz .. mtSymmetrie, aus denen CreateFromMwList gezaehlte Schritte macht
            for (int i = 0; i < LstMw.Count; i++) if (LstMw[i].MesswertTyp >= D.tMesswertTyp.mtDistanz && LstMw[i].MesswertTyp <= D.tMesswertTyp.mtSymmetrie)
                { Cnt++; if (LstMw[i].iId == MwLstId) return Cnt; }  // Weil im CommentString der IDX um 1qerhoeht zum MessWertTyp gespeichert ist
            // CreateFromMwList stores this 0 as CalcIdx when the referenced value is not among the
            // selection.
            return 0;   // 0 heist Fehler
        }
        public static bool CreateFromMwList()   // Das aktuelle Programm aus MesswertListe erzeugen
        {
            // Header1 erstellen, mindestens diese 1 Header-Objekt kommt immer in den Prog Stream
            LstProg.Clear();
            sHeader PH;
            PH.AntastGeschw = D.AntastGeschw;
            PH.Einheit_Unused = D.Einheit;
            PH.Auflösung_Unused = D.Auflösung;
            PH.Abhebung = D.Abhebung;
            PH.SaveInMwList = true;
            PH.SaveAs = tSave.sNone;
            PH.SaveFileName = "NONAME";

            LstProg.Add(PH);   // die ggf. 500 Programmkommandos folgen jetzt. Ausfuehrung ab Index 1

            sEinMesspunktNeu EinMesspunkt;
            sZweiMesspunkte ZweiMesspunkte;
            sDelay     Delay;
            sOhneWert  OhneWert;
            List<Messwert> LstMw = new List<Messwert>();
            for (int i = App.AppWindow.DataGrid.SelectedItems.Count, LstIdx = 0; LstIdx < i; LstIdx++) LstMw.Add((Messwert)App.AppWindow.DataGrid.SelectedItems[LstIdx]);
            // Steps are created in the sort order of Messwert, not in the order of selection.
            LstMw.Sort();  // List<Messwert> ist nach MesswertListenIdx sortiert !

            int zMw = LstMw.Count;  // Anzahl der selektierten Messewerte
            for (int LstIdx = 0; LstIdx < zMw; LstIdx++)
            {
                Messwert Mw = LstMw[LstIdx];
                // Types without a case here are skipped and produce no step.
                switch (Mw.MesswertTyp)
                {
                    case D.tMesswertTyp.mtDistanz:
                    case D.tMesswertTyp.mtSymmetrie:
                    case D.tMesswertTyp.mtAntastenUnten:
                    case D.tMesswertTyp.mtAntastenOben:
                    case D.tMesswertTyp.mtBohrungOben:
                    case D.tMesswertTyp.mtBohrungUnten:
                    case D.tMesswertTyp.mtWelleVonUnten:
                    case D.tMesswertTyp.mtWelleVonOben:
                    case D.tMesswertTyp.mtBohrungMitte:
                        EinMesspunkt = new sEinMesspunktNeu();
                        EinMesspunkt.MesswertTyp  = Mw.MesswertTyp;
                        
                        
                        
                        // New steps start with Soll taken from the measured value and tolerances
                        // off.
                        EinMesspunkt.Pos.Soll = Mw.iValueZ1Org;
                        EinMesspunkt.Pos.TolArt = D.tTolArt.taOff;
                        EinMesspunkt.Pos.Tol1 = 0;
                        EinMesspunkt.Pos.Tol2 = 0;
                        EinMesspunkt.Pos.TolPM = 0;
                        int Idx1;     // liefert von 1 aufwärts
                        int Idx2;     // liefert von 1 aufwärts
                        // Comment indices are 1-based and translated into positions among the
                        // selected values, or 0.
                        Mw.GetCalcIdxsFromComment(out Idx1, out Idx2);
                        EinMesspunkt.CalcIdx1 = FindIdInMwList(LstMw, Idx1);
                        EinMesspunkt.CalcIdx2 = FindIdInMwList(LstMw, Idx2);
                        LstProg.Add(EinMesspunkt);
                        break;
                    case D.tMesswertTyp.mtBohrungDurchm:
                    case D.tMesswertTyp.mtWelle:
                    case D.tMesswertTyp.mtNut:
                    case D.tMesswertTyp.mtSteg:
                        ZweiMesspunkte = new sZweiMesspunkte();
                        ZweiMesspunkte.MesswertTyp = Mw.MesswertTyp;
                        ZweiMesspunkte.Pos.Soll = Mw.iValueZ1Org;
                        ZweiMesspunkte.Pos.TolArt = D.tTolArt.taOff;
                        ZweiMesspunkte.Pos.Tol1 = 0;
                        ZweiMesspunkte.Pos.Tol2 = 0;
                        ZweiMesspunkte.Pos.TolPM = 0;

                        // The second measured value becomes the Abstand target.
                        ZweiMesspunkte.Abstand.Soll = Mw.iValueExt1Org;
                        ZweiMesspunkte.Abstand.TolArt = D.tTolArt.taOff;
                        ZweiMesspunkte.Abstand.Tol1 = 0;
                        ZweiMesspunkte.Abstand.Tol2 = 0;
                        ZweiMesspunkte.Abstand.TolPM = 0;
                        ZweiMesspunkte.Abstand.ISO = "";

                        LstProg.Add(ZweiMesspunkte);
                        break;
                    case D.tMesswertTyp.mtNullpunkt:
                    case D.tMesswertTyp.mtNullpunktFahrt:
                        OhneWert = new sOhneWert();
                        OhneWert.MesswertTyp = Mw.MesswertTyp; // weil Prog.sOhneWert[0] MesswertTyp die einzige OhneWert Var ist
                        LstProg.Add(OhneWert);
                        break;
                    case D.tMesswertTyp.mtDelay:
                        Delay = new sDelay();
                        Delay.MesswertTyp = Mw.MesswertTyp;
                        Delay.DelaySek = 0;
                        Delay.Stop = false;
                        LstProg.Add(Delay);
                        break;
                }  // switch Messwert typ
            } // for gehe ueber alle selektierten Messewerte

            return true;
        }


        // Zugriffsfunktionen auf LstProg     fuer DlgProgramEdit  und  Main   Ziel:  alle LstProg Zugriffe aus Main und DlgProgramEdit entfernen
        public static int StepSollwert(int LstIdx)   // Soll Wert des Messwertes
        {
            // Index 0 (the header) and negative indices yield the sentinel. An index of Count or
            // above throws.
            if (LstIdx > 0)
            {
                object o = LstProg[LstIdx];
                if (o is sEinMesspunkt)   { return ((sEinMesspunkt)o).Pos.Soll; }
                else if (o is sEinMesspunktNeu) { return ((sEinMesspunktNeu)o).Pos.Soll; }
                else if (o is sZweiMesspunkte) { return ((sZweiMesspunkte)o).Pos.Soll; }
                else if (o is sOhneWert)  { return int.MaxValue; }
                else if (o is sDelay)     { return int.MaxValue; }
                else return int.MaxValue;
            }
            else return int.MaxValue;
        }
        public static D.tMesswertTyp StepMT(int LstIdx)   // Messwert Typ des Programmschrittes
        {
            // As with StepSollwert, the header and negative indices give mtNone_.
            if (LstIdx > 0)
            {
                object o = LstProg[LstIdx];
                if (o is sEinMesspunkt)    { return ((sEinMesspunkt)o).MesswertTyp; }
                else if (o is sEinMesspunktNeu) { return ((sEinMesspunktNeu)o).MesswertTyp; }
                else if (o is sZweiMesspunkte)  { return ((sZweiMesspunkte)o).MesswertTyp; }
                else if (o is sOhneWert)   { return ((sOhneWert)o).MesswertTyp; }
                else if (o is sDelay)      { return ((sDelay)o).MesswertTyp; }
                else return D.tMesswertTyp.mtNone_;
            }
            else return D.tMesswertTyp.mtNone_;
        }

        // Recebt viel Laufzeit, der Rueckgabewert ist der Messwert, der vom Messwert LstProg[CalcIdx] berechnet wird.
        public static int StepMesswert(int CalcIdx)  // 817.08.10.2022
        {
            int Cnt = 0;
            // Index 0 is the header, so counting starts at 1. Each call scans the list linearly.
            for (int LstIdx=1; LstIdx < LstProg.Count; LstIdx++)
            {
                // Because MesswertTypForCalc true implies MesswertTypForIdx true, Cnt counts every
                // step whose type is not mtNone_, mtNullpunkt, mtDelay or mtNullpunktFahrt.
                // Example: [header, Nullpunkt, AntastenUnten, Distanz] numbers AntastenUnten 1 and
                // Distanz 2, so CalcIdx 2 returns the Distanz Ist.
                D.tMesswertTyp MT = StepMessTyp(LstProg[LstIdx]);
                if (MesswertTypForCalc(MT)) { // Der Index findet sich im CommentString  und kann mit GetCalcIdxsFromComment abgeholt werden
                    Cnt++;
                }
                else if (MesswertTypForIdx(MT)) { // // Der IDX im CommentString wird beim drufen MesswertTypForCalc incrementiert
                    Cnt++;
                }
                if (Cnt == CalcIdx) // der LstIdx zeigt auf das im CommentString gemeinte Objekt
                {
                    object o = LstProg[LstIdx];
                    if (o is sEinMesspunkt) return ((sEinMesspunkt)o).Pos.Ist;
                    if (o is sEinMesspunktNeu) return ((sEinMesspunktNeu)o).Pos.Ist;
                    if (o is sZweiMesspunkte) return ((sZweiMesspunkte)o).Pos.Ist;
                    if (o is sOhneWert) return int.MaxValue;
                    if (o is sDelay) return int.MaxValue;
                    return int.MaxValue;
                }
            }
            return int.MaxValue;
        }

        public static D.tMesswertTyp StepMessTyp(object ProgStepObj)   // Messwert Typ des LstIdx-ten Prog Steps   fuer das Times Sign nutzbar
        {
            if (ProgStepObj is sEinMesspunkt)    { return ((sEinMesspunkt)ProgStepObj).MesswertTyp; }
            else if (ProgStepObj is sEinMesspunktNeu) { return ((sEinMesspunktNeu)ProgStepObj).MesswertTyp; }
            else if (ProgStepObj is sZweiMesspunkte) { return ((sZweiMesspunkte)ProgStepObj).MesswertTyp; }
            else if (ProgStepObj is sOhneWert)   { return ((sOhneWert)ProgStepObj).MesswertTyp; }
            else if (ProgStepObj is sDelay)      { return ((sDelay)ProgStepObj).MesswertTyp; }
            else return D.tMesswertTyp.mtNone_;
        }
        // Abschnitt : Zugriffsfunktionen auf LstProg
        public static bool MesswertTypIsCalc(D.tMesswertTyp MT)  // Ein Messwert der aus anderen  Messwert berechnet wird
        {
            if (MT == D.tMesswertTyp.mtDistanz) return true;
            if (MT == D.tMesswertTyp.mtSymmetrie) return true;
            return false;
        }
        /// <summary>
        /// mtDistanz steps cannot serve as a calculation source, although they still advance the
        /// index via MesswertTypForIdx.
        /// </summary>
        public static bool MesswertTypForCalc(D.tMesswertTyp MT)  // Ein Messwert aus dem andere Messwerte Berechnet werden, int zb 
        {
            switch (MT)
            {
                case D.tMesswertTyp.mtNone_:
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtDelay:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Steps of the excluded types are not numbered at all.
        /// </summary>
        public static bool MesswertTypForIdx(D.tMesswertTyp MT)  // das Gegenstueck zu MesswertTypForTypIdx   ist fuer den Calcidx da CommentIdx-1 == Anzahl dieser Messwerte
        {
            switch (MT)     // No Problem Gentleman:   moegliche CommentIdxs:  [1, 5, 12, 15]   (MesswertTypForIdx == false)  sind a discared.   die CommentIdx fuer die gilt (X)(X)(X)
            {
                case D.tMesswertTyp.mtNone_:
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtDelay:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    return false;
            }
            return true;
        }
        public static void FillComboBoxWithIdxsForCalc(int UntilIdx, System.Windows.Controls.ComboBox CB)  // CB IstProgIdxs Combobox fuellen mit den Indexen der Messwerte von denen der Hier programmierte Messwert abhaengt
        {    // number of ligh rows in comboBox Idx1
            CB.Items.Clear();   
            int CommentIdx = 0;  // S:1143  CommentIdx entspricht MesswertListIdx
            // Only steps before UntilIdx are offered. UntilIdx must not exceed LstProg.Count.
            for (int LstIdx = 1; LstIdx < UntilIdx; LstIdx++)
            {
                D.tMesswertTyp MT = D.tMesswertTyp.mtNone_;
                object oPS = LstProg[LstIdx];
                if (oPS is sEinMesspunkt)    { MT = ((sEinMesspunkt)oPS).MesswertTyp; }
                else if (oPS is sEinMesspunktNeu) { MT = ((sEinMesspunktNeu)oPS).MesswertTyp; }
                else if (oPS is sZweiMesspunkte) { MT = ((sZweiMesspunkte)oPS).MesswertTyp; }
                else if (oPS is sOhneWert)   { MT = ((sOhneWert)oPS).MesswertTyp; }

                // Uses the same numbering as StepMesswert, but only steps usable as a calculation
                // source are listed. An mtDistanz step advances the number without getting an
                // entry, so the list can skip numbers ("001", "003"). sDelay is left as mtNone_,
                // which counts the same as mtDelay.
                if (MesswertTypForCalc(MT)) { CommentIdx++; CB.Items.Add(CommentIdx.ToString("000")); } // Der Index findet sich im CommentString  und kann mit GetCalcIdxsFromComment abgeholt werden
                else
                    if (MesswertTypForIdx(MT)) CommentIdx++; // CommentIdx== CalcIdx wird beim drufen MesswertTypForCalc incrementiert
            }
        }
        public static D.tTolArt StepPosTolArt(object ProgStepObj)
        {
            if (ProgStepObj is sEinMesspunkt)    { return ((sEinMesspunkt)ProgStepObj).Pos.TolArt; }
            else if (ProgStepObj is sEinMesspunktNeu) { return ((sEinMesspunktNeu)ProgStepObj).Pos.TolArt; }
            else if (ProgStepObj is sZweiMesspunkte) { return ((sZweiMesspunkte)ProgStepObj).Pos.TolArt; }
            else return D.tTolArt.taOff;
        }
        public static D.tTolArt StepAbstandTolArt(object ProgStepObj)
        {
            if (ProgStepObj is sZweiMesspunkte) { return ((sZweiMesspunkte)ProgStepObj).Abstand.TolArt; }
            else return D.tTolArt.taOff;
        }
        /// <summary>
        /// Returns the tolerance middle rather than Soll. Example: Soll 1000 with A/B 20/-10 gives
        /// 1005.
        /// </summary>
        public static int StepSollPosRoh(object ProgStepObj)       // Soll Wert des ersten Meesbetrages eines Messpunktes
        {
            {
                if (ProgStepObj is sEinMesspunkt) { return TolMitte(((sEinMesspunkt)ProgStepObj).Pos); }
                else if (ProgStepObj is sEinMesspunktNeu) { return TolMitte(((sEinMesspunktNeu)ProgStepObj).Pos); }
                else if (ProgStepObj is sZweiMesspunkte) { return TolMitte(((sZweiMesspunkte)ProgStepObj).Pos); }
                else if (ProgStepObj is sOhneWert) { return int.MaxValue; }
                else if (ProgStepObj is sDelay) { return int.MaxValue; }
                else return int.MaxValue;
            }
        }
        public static int StepSollAbstandRoh(object ProgStepObj)       // Soll Wert des zweiten Meesbetrages eines Messpunktes 
        {
            {
                // Only sZweiMesspunkte has an Abstand. All other steps give int.MaxValue.
                if (ProgStepObj is sZweiMesspunkte)       { return TolMitte(((sZweiMesspunkte)ProgStepObj).Abstand); }
                else return int.MaxValue;
            }
        }

        public static Abl.tMessaufgabe StepMessaufgabe(object ProgStep)
        {
            switch (StepMessTyp(ProgStep))
            {
                // MesswertTyp der Id Messaufgabe und MesswertTyp der ProgrammSchritte
                case D.tMesswertTyp.mtAntastenOben:    return Abl.tMessaufgabe.maAntastenOben;
                case D.tMesswertTyp.mtAntastenUnten:   return Abl.tMessaufgabe.maAntastenUnten;
                case D.tMesswertTyp.mtBohrungDurchm:   return Abl.tMessaufgabe.maBohrungDurchm;
                case D.tMesswertTyp.mtBohrungMitte:    return Abl.tMessaufgabe.maBohrungsMittelpunkt;
                case D.tMesswertTyp.mtWelle:           return Abl.tMessaufgabe.maWelle;
                case D.tMesswertTyp.mtBohrungOben:     return Abl.tMessaufgabe.maBohrungOben;
                case D.tMesswertTyp.mtBohrungUnten:    return Abl.tMessaufgabe.maBohrungUnten;
                case D.tMesswertTyp.mtWelleVonOben:    return Abl.tMessaufgabe.maWelleVonOben;
                case D.tMesswertTyp.mtWelleVonUnten:   return Abl.tMessaufgabe.maWelleVonUnten;
                case D.tMesswertTyp.mtNut:             return Abl.tMessaufgabe.maNut;
                case D.tMesswertTyp.mtSteg:            return Abl.tMessaufgabe.maSteg;
                // A zero-point run is probed like mtAntastenUnten. mtDistanz, mtSymmetrie,
                // mtNullpunkt and mtDelay give maNone.
                case D.tMesswertTyp.mtNullpunktFahrt:  return Abl.tMessaufgabe.maAntastenUnten;
            }
            return Abl.tMessaufgabe.maNone;
        }
        public static bool StepIsMesswert(object ProgStep)
        {
            D.tMesswertTyp MT = StepMessTyp(ProgStep);
            // The case list matches the types mapped in StepMessaufgabe. Keep the two in step.
            switch (MT)
            {
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtBohrungMitte:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    return true;
            }
            return false;
        }

    }   // end class Prog
}
