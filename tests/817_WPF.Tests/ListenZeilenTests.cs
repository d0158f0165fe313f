/*
 * Checks that list rows with the same time but different file names compare unequal.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace _817_WPF.Tests
{
    // Zeilen der Dateilisten (Messdaten, Programme): TXT und PDF derselben Minute sind zwei Zeilen
    public class ListenZeilenTests
    {
        [Fact]
        public void MessdatenZeilenDerselbenMinuteSindVerschieden()
        {
            DateTime dt = new DateTime(2026, 12, 10, 14, 5, 0);
            MessdatenZeile Txt = new MessdatenZeile { FileName = "817_261210-1405.TXT", DT = dt };
            MessdatenZeile Pdf = new MessdatenZeile { FileName = "817_261210-1405.PDF", DT = dt };
            List<MessdatenZeile> Lst = new List<MessdatenZeile> { Txt, Pdf };

            Assert.False(Txt.Equals(Pdf));
            // IndexOf uses Equals, so the PDF row is found at 1 rather than matching the TXT row
            // at 0.
            Assert.Equal(1, Lst.IndexOf(Pdf));
        }

        [Fact]
        public void ProgZeilenDesselbenDatumsSindVerschieden()
        {
            DateTime dt = new DateTime(2026, 12, 10, 14, 5, 0);
            ProgZeile PZ = new ProgZeile { FileName = "Welle.PRG", DT = dt };
            ProgZeile PZ2 = new ProgZeile { FileName = "Bohrung.PRG", DT = dt };

            Assert.False(PZ.Equals(PZ2));
        }
    }
}
