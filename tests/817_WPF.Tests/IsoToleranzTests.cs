/*
 * Checks that ISO fits on a 25 mm nominal give the standard deviations in raw units. An unknown
 * fit gives zero for both limits.
 */
using Xunit;

namespace _817_WPF.Tests
{
    public class IsoToleranzTests
    {
        [Theory]
        [InlineData("H7", 0.021, 0.0)]
        [InlineData("g6", -0.007, -0.020)]
        public void IsoFitGivesTheStandardsDeviations(string fit, double upper, double lower)
        {
            Prog.sMessPunkt P = new Prog.sMessPunkt { Soll = DM.mmToRoh(25), TolArt = D.tTolArt.taISO, ISO = fit };
            Assert.Equal(DM.mmToRoh(upper), Prog.TolDeltaOben(P));
            Assert.Equal(DM.mmToRoh(lower), Prog.TolDeltaUnten(P));
        }

        [Fact]
        public void UnknownFitIsRefused()
        {
            Prog.sMessPunkt P = new Prog.sMessPunkt { Soll = DM.mmToRoh(25), TolArt = D.tTolArt.taISO, ISO = "Q7" };
            Assert.Equal(0, Prog.TolDeltaOben(P));
            Assert.Equal(0, Prog.TolDeltaUnten(P));
        }
    }
}
