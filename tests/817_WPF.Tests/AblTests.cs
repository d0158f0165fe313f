using System;
using Xunit;

namespace _817_WPF.Tests
{
    public class AblTests
    {
        [Fact]
        public void AbortLöschtAuchDasNächsteAbhebenUndDenWarteschritt()
        {
            Abl.NextAblauf = Abl.tAblauf.abAbhebenOben;   // ein vorgemerktes Abheben nach dem Antasten
            Abl.MessaufgabeStepWait = true;
            Abl.NextMessaufgabe = Abl.tMessaufgabe.maAntastenOben;

            Abl.Abort();

            Assert.Equal(Abl.tAblauf.abNone, Abl.NextAblauf);
            Assert.False(Abl.MessaufgabeStepWait);
            Assert.Equal(Abl.tMessaufgabe.maNone, Abl.NextMessaufgabe);
            Assert.True(Abl.Ready());
        }

        [Fact]
        public void KontaktwertNimmtMitJederEntprellzeitNurWerteAnDerFläche()
        {   // Anfahrt mit 15 mm/s auf eine Fläche bei 100 mm; Fenster wie Abl.DM_NewVal es setzt (DM_NewVal selbst braucht WPF)
            int n = D.aMiwMwCnt[(int)D.MiwMwCnt].MiwMwCnt;   // Mittelwert über die letzten n Werte
            for (int e = 0; e < D.aEntprellzeit.Length; e++)
            {
                Abl.InitAntastCtrl(D.aMwRate[(int)D.MwRateMessen].Rate * D.aEntprellzeit[e].Ticks / Abl.aPosCnt, D.aAuflösung[(int)D.Auflösung].AntastDelta);
                int p = 900000;
                while (!Abl.AntastCtrl(p)) p = Math.Min(p + 1500, 1000000);
                Assert.True(Abl.aAktPosCnt >= n);   // die gemittelten Werte liegen alle im ruhigen Fenster
                for (int i = 0; i < Abl.aAktPosCnt; i++) Assert.Equal(1000000, Abl.aAktMaschinenPos[i]);
            }
        }
    }
}
