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
            Prog.sHeader PH = new Prog.sHeader { AntastGeschw = D.tAntastGeschw.a5, Abhebung = true, SaveAs = Prog.tSave.sPdf, SaveFileName = "Welle" };
            Prog.sMessPunkt P = new Prog.sMessPunkt { Soll = 250000, TolArt = D.tTolArt.taPlusMinus, TolPM = 100, ISO = "" };
            Prog.LstProg.Add(PH);
            Prog.LstProg.Add(new Prog.sEinMesspunkt { MesswertTyp = D.tMesswertTyp.mtAntastenOben, Pos = P });
            Prog.Save("Test:1");

            Prog.LstProg.Clear();
            Assert.True(Prog.Load("Test1"));
            Assert.Equal(2, Prog.LstProg.Count);
            Assert.Equal(Prog.tSave.sPdf, ((Prog.sHeader)Prog.LstProg[0]).SaveAs);
            Prog.sEinMesspunktNeu M = (Prog.sEinMesspunktNeu)Prog.LstProg[1];   // Load wandelt alte Messpunkte in die neue Form
            Assert.Equal(D.tMesswertTyp.mtAntastenOben, M.MesswertTyp);
            Assert.Equal(250000, M.Pos.Soll);
        }
    }
}
