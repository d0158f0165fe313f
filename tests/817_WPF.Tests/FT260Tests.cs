/*
 * Checks FT260's battery percentage and state codes for several readings, and the display
 * brightness chosen from the light sensor with and without hysteresis.
 */
using Xunit;

namespace _817_WPF.Tests
{
    public class FT260Tests
    {
        /// <summary>
        /// 2000 of 4000 gives 50 %, and 4400 of 4000 is capped at 100. The states are -2 for no
        /// battery, -3 discharging, -1 charging and -4 charged.
        /// </summary>
        [Theory]
        [InlineData(0, 4000, false, 0, -2)]       // kein Akku / Akkufehler
        [InlineData(2000, 4000, false, 50, -3)]   // entlädt
        [InlineData(2000, 4000, true, 50, -1)]    // lädt
        [InlineData(4400, 4000, true, 100, -4)]   // geladen
        public void AkkuProzentUndZustand(int Act, int Max, bool Netzteil, int Proz, int State)
        {
            FT260.BattValAct = Act;
            FT260.BattValMax = Max;
            FT260.PowerAdapterPresent = Netzteil;
            FT260.CalcBattProzent();
            Assert.Equal(Proz, FT260.BattProz1);
            Assert.Equal(State, FT260.BattState);
        }

        [Fact]
        public void HelligkeitFolgtDemSensorMitHysterese()
        {
            D.BrightnessAuto = true;
            FT260.SensorBrightnessExists = true;
            D.HellHyst = false;
            // LcdProzent -1 marks no previous level, so the first reading is taken as is.
            FT260.LcdProzent = -1;
            FT260.SensorBrightness = 0;
            Assert.Equal(10, FT260.HandleBrightness());
            FT260.SensorBrightness = 5000;
            Assert.Equal(100, FT260.HandleBrightness());

            D.HellHyst = true;
            D.HellHystProz = 10;
            FT260.LcdProzent = -1;
            // With 10 % hysteresis, 140, 150 and 90 lux keep the level at 50. Only 60 and 200 lux
            // move it, to 40 and 60.
            int[] Lux = { 100, 140, 150, 90, 60, 200 };
            int[] Lcd = { 50, 50, 50, 50, 40, 60 };
            for (int i = 0; i < Lux.Length; i++)
            {
                FT260.SensorBrightness = Lux[i];
                Assert.Equal(Lcd[i], FT260.HandleBrightness());
            }

            // With auto off, the set brightness is returned regardless of the sensor.
            D.BrightnessAuto = false;
            D.Brightness = 80;
            Assert.Equal(80, FT260.HandleBrightness());
        }
    }
}
