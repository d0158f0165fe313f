/*
 * Exercises Prog's static step list LstProg: saving to and loading from files under
 * D.ProgDataPath, rewriting a saved file with Format, failure on a missing folder or on unreadable
 * content, and turning the probe references of a distance value into program step indexes. LstProg
 * and the D paths are shared static state, so each test clears the list or sets the path before it
 * uses them.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace _817_WPF.Tests
{
    public class ProgTests
    {
        [Fact]
        public void ProgramIsSavedAndLoadedBack()
        {
            D.ProgDataPath = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Prog");
            Directory.CreateDirectory(D.ProgDataPath);
            D.ProgExt = ".PRG";
            Prog.LstProg.Clear();
            // The first entry is the header, followed here by one measuring point in the older
            // sEinMesspunkt form.
            Prog.sHeader PH = new Prog.sHeader { AntastGeschw = D.tAntastGeschw.a5, Abhebung = true, SaveAs = Prog.tSave.sPdf, SaveFileName = "Welle" };
            Prog.sMessPunkt P = new Prog.sMessPunkt { Soll = 250000, TolArt = D.tTolArt.taPlusMinus, TolPM = 100, ISO = "" };
            Prog.LstProg.Add(PH);
            Prog.LstProg.Add(new Prog.sEinMesspunkt { MesswertTyp = D.tMesswertTyp.mtAntastenOben, Pos = P });
            // The file is later loaded as "Test1", so Save must remove the colon from the name for
            // that Load to succeed.
            Prog.Save("Test:1");

            Prog.LstProg.Clear();
            Assert.True(Prog.Load("Test1"));
            Assert.Equal(2, Prog.LstProg.Count);
            Assert.Equal(Prog.tSave.sPdf, ((Prog.sHeader)Prog.LstProg[0]).SaveAs);
            Prog.sEinMesspunktNeu M = (Prog.sEinMesspunktNeu)Prog.LstProg[1];   // Load wandelt alte Messpunkte in die neue Form
            Assert.Equal(D.tMesswertTyp.mtAntastenOben, M.MesswertTyp);
            // Soll 250000 must come back unchanged through the save, the load and the conversion.
            Assert.Equal(250000, M.Pos.Soll);
        }

        [Fact]
        public void FormatKeepsTheBinaryProgramFile()
        {
            D.ProgDataPath = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Prog");
            Directory.CreateDirectory(D.ProgDataPath);
            Prog.LstProg.Clear();
            Prog.LstProg.Add(new Prog.sHeader { SaveFileName = "Welle" });
            Prog.LstProg.Add(new Prog.sEinMesspunktNeu { MesswertTyp = D.tMesswertTyp.mtAntastenOben, Pos = new Prog.sMessPunkt { Soll = 250000, ISO = "" } });
            Assert.True(Prog.Save("Test2"));

            // The path is built the same way Save names its file, so Format rewrites the file just
            // written; the following Load must still read it.
            Prog.Format(D.ProgDataPath + @"\Test2" + D.ProgExt);
            Assert.True(Prog.Load("Test2"));
            Assert.Equal(250000, ((Prog.sEinMesspunktNeu)Prog.LstProg[1]).Pos.Soll);
        }

        [Fact]
        public void SaveIntoAMissingFolderFails()
        {
            // The parent folder "817_WPF.Tests.fehlt" is never created, so Save has to return
            // false instead of throwing.
            D.ProgDataPath = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.fehlt", "Prog");
            Assert.False(Prog.Save("Test3"));
        }

        [Fact]
        public void DamagedProgramFileIsReleasedAfterLoad()
        {
            D.ProgDataPath = Path.Combine(Path.GetTempPath(), "817_WPF.Tests.Prog");
            Directory.CreateDirectory(D.ProgDataPath);
            string FName = D.ProgDataPath + @"\Kaputt" + D.ProgExt;
            // Plain text in place of a saved program makes Load fail.
            File.WriteAllText(FName, "kein Programm");

            Assert.False(Prog.Load("Kaputt"));
            new FileStream(FName, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();   // wirft, solange Load die Datei offen hält
        }

        [Fact]
        public void DistanceFromValueListPointsAtTheStepsOfItsProbes()
        {
            // Ids 1 and 3 are the two probes; a header at step 0 and no step for mtKegelWinkel_
            // put them at steps 1 and 2, as the step list below expects.
            List<Messwert> LstMw = new List<Messwert> {
                new Messwert { iId = 1, MesswertTyp = D.tMesswertTyp.mtAntastenOben, iValueZ1 = 250010 },
                new Messwert { iId = 2, MesswertTyp = D.tMesswertTyp.mtKegelWinkel_ },    // macht keinen Programmschritt
                new Messwert { iId = 3, MesswertTyp = D.tMesswertTyp.mtAntastenUnten, iValueZ1 = 100010 },
                new Messwert { iId = 4, MesswertTyp = D.tMesswertTyp.mtDistanz, Comment = "[001/003]" } };
            int Idx1, Idx2;
            // The comment "[001/003]" holds the ids of the two values the distance was computed
            // from.
            LstMw[3].GetCalcIdxsFromComment(out Idx1, out Idx2);
            int CalcIdx1 = Prog.FindIdInMwList(LstMw, Idx1), CalcIdx2 = Prog.FindIdInMwList(LstMw, Idx2);

            Prog.LstProg.Clear();   // die Schritte, die CreateFromMwList aus dieser Auswahl macht, mit gemessenen Istwerten
            Prog.LstProg.Add(new Prog.sHeader());
            Prog.LstProg.Add(new Prog.sEinMesspunktNeu { MesswertTyp = D.tMesswertTyp.mtAntastenOben, Pos = new Prog.sMessPunkt { Ist = 250010 } });
            Prog.LstProg.Add(new Prog.sEinMesspunktNeu { MesswertTyp = D.tMesswertTyp.mtAntastenUnten, Pos = new Prog.sMessPunkt { Ist = 100010 } });
            // The distance step keeps only the two step indexes, and StepMesswert must return the
            // Ist stored at each of them: 250010 and 100010.
            Prog.LstProg.Add(new Prog.sEinMesspunktNeu { MesswertTyp = D.tMesswertTyp.mtDistanz, CalcIdx1 = CalcIdx1, CalcIdx2 = CalcIdx2 });
            Assert.Equal(250010, Prog.StepMesswert(CalcIdx1));
            Assert.Equal(100010, Prog.StepMesswert(CalcIdx2));
        }
    }
}
