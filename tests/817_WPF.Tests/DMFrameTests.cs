/*
 * Checks DM's frame building and decoding without a serial port by calling its frame helpers
 * directly. Answer frames are built with DM.Frame and fed to HandleFrame, or to ReceiveBytes as a
 * raw byte stream. Each test then reads the static fields DM updated. Tests that change shared
 * tables or switches set them back, because DM keeps its state in statics across tests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace _817_WPF.Tests
{
    // DM's frames (format at the top of src/DM.cs), without serial port: with no window DM posts nothing
    public class DMFrameTests
    {
        /// <summary>
        /// Wraps a payload in an answer frame whose kind byte is an action code; the byte overload
        /// serves kinds such as kZPos, kRefStatus and kTasten.
        /// </summary>
        static byte[] Answer(DM.tAction a, byte[] data) { return DM.Frame(DM.SyncAnsw, (byte)a, data); }
        static byte[] Answer(byte kind, byte[] data) { return DM.Frame(DM.SyncAnsw, kind, data); }
        /// <summary>
        /// Concatenates each int's four bytes in BitConverter order, so a payload of n ints is 4·n
        /// bytes long.
        /// </summary>
        static byte[] Ints(params int[] v)
        {
            List<byte> l = new List<byte>();
            foreach (int i in v) l.AddRange(BitConverter.GetBytes(i));
            return l.ToArray();
        }

        [Fact]
        public void KommandoRahmenMitUndOhneParameter()
        {
            // Layout shown by the expected bytes: sync, action, a 16-bit length (low byte first),
            // the data, then a checksum. For one data byte of 20 the checksum is action 0x01 +
            // length 0x01 + 20 = 22; the sync byte is not summed.
            Assert.Equal(new byte[] { 0xA5, 0x01, 0x01, 0x00, 20, (byte)(0x01 + 0x01 + 20) }, DM.BuildFrame(DM.tAction.aMeasure, new byte[] { 20 }));
            // With null data the length is 0 and no data follows, so the checksum is just the
            // action code.
            Assert.Equal(new byte[] { 0xA5, (byte)DM.tAction.aStopMotor, 0, 0, (byte)DM.tAction.aStopMotor }, DM.BuildFrame(DM.tAction.aStopMotor, null));
        }

        [Fact]
        public void PositionUndBewegung()
        {
            // The same position is sent twice so that, with no change between two readings,
            // MoveState reports stopped.
            DM.HandleFrame(Answer(DM.kZPos, Ints(1000000)));
            DM.HandleFrame(Answer(DM.kZPos, Ints(1000000)));
            Assert.Equal(1000000, DM.AktMaschinenPos);
            Assert.Equal(DM.tMoveState.msStopped, DM.MoveState());
            // A rise of 100 raw counts reads as moving up; the drop to 999000 that follows reads
            // as moving down.
            DM.HandleFrame(Answer(DM.kZPos, Ints(1000100)));
            Assert.Equal(DM.tMoveState.msMoveUp, DM.MoveState());
            DM.HandleFrame(Answer(DM.kZPos, Ints(999000)));
            Assert.Equal(DM.tMoveState.msMoveDown, DM.MoveState());
        }

        [Fact]
        public void TemperaturKorrekturReferenzUndTasten()
        {
            DM.HandleFrame(Answer(DM.tAction.aHeat, BitConverter.GetBytes((short)215)));
            Assert.Equal(215, DM.Heat);
            DM.HandleFrame(Answer(DM.tAction.aHeatHR, Ints(201234)));
            Assert.Equal(201234, DM.HeatHR);
            DM.HandleFrame(Answer(DM.tAction.aLenCorrState, new byte[] { 1 }));
            Assert.True(DM.KorrState);
            DM.HandleFrame(Answer(DM.tAction.aGetRefStatus, new byte[] { 0 }));
            Assert.False(DM.Referenziert);
            // Both the aGetRefStatus answer and the separate kRefStatus kind update Referenziert.
            DM.HandleFrame(Answer(DM.kRefStatus, new byte[] { 1 }));
            Assert.True(DM.Referenziert);
            DM.HandleFrame(Answer(DM.kTasten, new byte[] { 4 }));
            Assert.Equal(4, DM.StatusButtons);
        }

        [Fact]
        public void TabellenHorizontalsystemVersionUndBootloader()
        {
            // A leading 0 byte followed by six ints decodes into two rows of LstZKorr[0]. The
            // sixth int, 5000020, lands in the second row's iMessValRoh.
            List<byte> d = new List<byte> { 0 };
            d.AddRange(Ints(0, 0, 5, 5000000, 5000000, 5000020));
            DM.HandleFrame(Answer(DM.tAction.aGetAllZCorrFacts, d.ToArray()));
            Assert.Equal(2, DM.LstZKorr[0].Count);
            Assert.Equal(5000020, DM.LstZKorr[0][1].iMessValRoh);

            // Cleared first, so the assertion proves this frame set the flag.
            DM.XKorrReaded = false;
            // Six ints give three rows of position and deviation, and the last row's deviation is
            // -20.
            DM.HandleFrame(Answer(DM.tAction.aGetAllXCorrFacts, Ints(0, 0, 500000, 10, 1000000, -20)));
            Assert.True(DM.XKorrReaded);
            Assert.Equal(-20, DM.LstXKorrektur[0][2].iAbweichungRoh);

            // The payload is a status byte, two uints and then the ASCII name; the second uint
            // (42) becomes HorzSerNr.
            List<byte> h = new List<byte> { 1 };
            h.AddRange(BitConverter.GetBytes(12345678u));
            h.AddRange(BitConverter.GetBytes(42u));
            h.AddRange(Encoding.ASCII.GetBytes("Millimess X"));
            DM.HandleFrame(Answer(DM.tAction.aHorzSystemOn, h.ToArray()));
            Assert.Equal("Millimess X", DM.HorzName);
            Assert.Equal(42u, DM.HorzSerNr);

            DM.HandleFrame(Answer(DM.tAction.aGetVersion, Encoding.ASCII.GetBytes("V1.2")));
            Assert.Equal("V1.2", DM.FirmwareVersion);
            // Bootloader answer: the first byte is a status and the remaining bytes end up in
            // bAntwortBytes.
            DM.HandleFrame(Answer(DM.tAction.aBslData, new byte[] { 1, 0x55 }));   // Bootloader: ok, Antwortbytes
            Assert.Equal(new byte[] { 0x55 }, DM.bAntwortBytes);
        }

        [Fact]
        public void AnwenderZTabelleKorrigiertDiePositionAnUndZwischenDenZeilen()
        {   // Zeilen wie PageZKorrektur sie aufnimmt: bei 100 mm gemessen 100.002 mm
            // Measured 1000020 at reference 1000000. A reading on that row maps back to 1000000,
            // and 500010, halfway between the rows at 0 and 1000020, interpolates to 500000.
            DM.LstZKorr[1] = new List<ZKorrZeile> {
                new ZKorrZeile { iRefValRoh = 0, iMessValRoh = 0, iMaschinenPosRoh = 0 },
                new ZKorrZeile { iRefValRoh = 1000000, iMessValRoh = 1000020, iMaschinenPosRoh = 1000020 },
                new ZKorrZeile { iRefValRoh = 2000000, iMessValRoh = 2000000, iMaschinenPosRoh = 2000000 } };
            D.AnwenderKorrektur = D.tAnwenderKorrektur.akZ;
            int z1 = 1000020, z2 = 500010;
            DM.ZKorr(ref z1);
            DM.ZKorr(ref z2);
            // The switch and table are reset before asserting, so a failing assertion does not
            // leave the user correction active for other tests.
            D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
            DM.LstZKorr[1] = new List<ZKorrZeile>();
            Assert.Equal(1000000, z1);
            Assert.Equal(500000, z2);
        }

        [Fact]
        public void AnwenderZTabelleLässtKeinenWertStehen()
        {
            DM.LstZKorr[1] = new List<ZKorrZeile> { new ZKorrZeile { iRefValRoh = 1000000, iMessValRoh = 1000020, iMaschinenPosRoh = 1000020 } };
            D.AnwenderKorrektur = D.tAnwenderKorrektur.akZ;
            // int.MaxValue is the empty-value marker, and ZKorr must leave it unchanged even with
            // a table present.
            int z = int.MaxValue;
            DM.ZKorr(ref z);
            D.AnwenderKorrektur = D.tAnwenderKorrektur.akNone;
            DM.LstZKorr[1] = new List<ZKorrZeile>();
            Assert.Equal(int.MaxValue, z);
        }

        [Fact]
        public void ReferenzfahrtEndetErstMitDerMarkeAuchWennSchonReferenziert()
        {
            D.Demo = false;
            DM.Referenziert = true;
            // Referenziert is already true, yet the task must still be running after 300 ms. It
            // may finish only once the kRefStatus frame arrives.
            Task t = Task.Run(() => DM.RefFahrtAsyncMethod());
            bool frühEnde = t.Wait(300);
            DM.HandleFrame(Answer(DM.kRefStatus, new byte[] { 1 }));
            Assert.True(t.Wait(2000));
            // Pending actions are cleared before the last assertion so that a failure leaves
            // nothing queued.
            DM.ClearAllActions();
            Assert.False(frühEnde);
        }

        [Fact]
        public void EmpfangTrenntDenStromUndVerwirftFalschePrüfsumme()
        {
            // A stream of two junk bytes, a good heat frame (190), a heat frame with an inverted
            // checksum (999) and a position frame.
            byte[] a = Answer(DM.tAction.aHeat, BitConverter.GetBytes((short)190));
            byte[] b = Answer(DM.kZPos, Ints(777777));
            byte[] bad = Answer(DM.tAction.aHeat, BitConverter.GetBytes((short)999));
            bad[bad.Length - 1] ^= 0xFF;
            List<byte> s = new List<byte> { 0x00, 0x13 };
            s.AddRange(a); s.AddRange(bad); s.AddRange(b);
            byte[] all = s.ToArray();
            // Only 5 bytes are fed first, cutting the first frame, so DM must keep the partial
            // frame until the rest arrives.
            DM.ReceiveBytes(all, 5);
            byte[] rest = new byte[all.Length - 5];
            Array.Copy(all, 5, rest, 0, rest.Length);
            DM.ReceiveBytes(rest, rest.Length);
            // Heat staying at 190 shows the bad frame was dropped, and the position shows decoding
            // resumed after it.
            Assert.Equal(190, DM.Heat);
            Assert.Equal(777777, DM.AktMaschinenPos);
        }
    }
}
