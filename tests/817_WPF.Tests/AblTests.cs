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
    }
}
