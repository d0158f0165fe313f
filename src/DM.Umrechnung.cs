using System;
using System.Collections.Generic;

namespace _817_WPF
{
    // DM: conversions raw <-> unit (10000 raw = 1 mm, int.MaxValue = no value) and the X and Z corrections
    public static partial class DM
    {
        const double RohProMm = 10000.0;
        const double RohProInch = 254000.0;

        /// <summary>
        /// An inch is 25.4 mm, so 25.4 * 10000 = 254000 raw; every unit conversion below depends on
        /// the setting D.Einheit has at the time of the call.
        /// </summary>
        static double RohProUnit() { return D.Einheit == D.tEinheit.eInch ? RohProInch : RohProMm; }

        // number in the current unit and resolution, no unit, no "+"; int.MaxValue -> ""
        public static string RohToUnitString(int raw)
        {
            if (raw == int.MaxValue) return "";
            D.sAuflösungUnit au = D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit];
            // Adding 0.0 turns a rounded -0 into +0, so a value such as -0.00001 never shows as
            // "-0.000".
            return (Math.Round(RohToUnit(raw), au.Nk, MidpointRounding.AwayFromZero) + 0.0).ToString(au.Format);
        }

        // inverse of RohToUnitString; "" (or invalid) -> int.MaxValue
        public static int UnitStringToRoh(string s)
        {
            if (s == null || s.Trim() == "") return int.MaxValue;
            return UnitToRoh(D.StrToDouble(s.Trim()));
        }

        public static double RohToUnit(int raw) { return raw / RohProUnit(); }

        // int.MaxValue (D.StrToDouble's error value) stays int.MaxValue
        public static int UnitToRoh(double v)
        {
            // Catches the error value before the multiplication; 2147483647 * 10000 would not fit
            // the int cast.
            if (v == int.MaxValue) return int.MaxValue;
            // Rounds half away from zero: 1.23456 mm -> 12345.6 -> 12346 raw, 0.5 inch -> 127000
            // raw.
            return (int)Math.Round(v * RohProUnit(), MidpointRounding.AwayFromZero);
        }

        public static double RohToMm(int raw) { return raw / RohProMm; }

        public static int mmToRoh(double mm) { return (int)Math.Round(mm * RohProMm, MidpointRounding.AwayFromZero); }

        public static int InchToRoh(double inch) { return (int)Math.Round(inch * RohProInch, MidpointRounding.AwayFromZero); }

        // position (relative to the base zero) shown relative to a zero point: 0..2 W01..W03, 3 PR (preset), -2 last value, else base zero
        internal static int RohMitNullpunkt(int raw, int nullpunktTyp)
        {
            if (raw == int.MaxValue) return raw;
            // A W zero point that is not set (int.MaxValue) falls through and shows the position
            // against the base zero.
            if (nullpunktTyp >= 0 && nullpunktTyp <= 2 && D.WNullpunkt[nullpunktTyp] != int.MaxValue) return raw - D.WNullpunkt[nullpunktTyp];
            // An unset W03 counts as 0; raw 100000, W03 20000, preset 5000 -> 85000.
            if (nullpunktTyp == 3) return raw - (D.WNullpunkt[3] == int.MaxValue ? 0 : D.WNullpunkt[3]) + D.Preset;
            if (nullpunktTyp == -2) return raw - D.NullpunktLetzterMesswertValue;
            return raw;
        }

        // live: the probe offset of the moving direction is added (contact with the upper side when moving up)
        public static string RohPosToUnitString(bool live, int raw, bool aufwaerts, int nullpunktTyp)
        {
            if (raw == int.MaxValue) return "";
            // The probe offset is added before the zero point is taken off.
            if (live) raw += D.TasterOffsetPlusDurchmesser(aufwaerts, false);
            return RohToUnitString(RohMitNullpunkt(raw, nullpunktTyp));
        }

        // value text by value type: angles (degrees * 100000), lengths, or positions relative to the zero point
        public static string RohToMesswertTypString(D.tSendDest dest, D.tMesswertTyp typ, int raw, D.tEinheit einheit, int nullpunktTyp)
        {
            if (raw == int.MaxValue) return "";
            switch (typ)
            {
                case D.tMesswertTyp.mtAlpha:
                case D.tMesswertTyp.mtKegelWinkel_:
                case D.tMesswertTyp.mtWinkel:
                    return D.sWinkel(dest, raw / 100000.0);
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtDistanzMinMax:
                case D.tMesswertTyp.mtGeradheit:
                case D.tMesswertTyp.mtXMax:
                case D.tMesswertTyp.mtXMin:
                case D.tMesswertTyp.mtXVal:
                case D.tMesswertTyp.mtRechtwink:
                case D.tMesswertTyp.mtLz:
                case D.tMesswertTyp.mtUSB:
                    return RohToUnitString(raw);
            }
            // Type -5 shows the raw value without any zero point.
            if (nullpunktTyp == -5) return RohToUnitString(raw);
            return RohToUnitString(RohMitNullpunkt(raw, nullpunktTyp));
        }

        // X correction: table 0 factory (if D.WerksKorrektur), 1 customer (if D.AnwenderKorrektur has X);
        // deviation interpolated linearly at the machine position DM.AktMaschinenPos (ends held), subtracted from rawX
        public static void XKorr(int table, ref int rawX)
        {
            if (rawX == int.MaxValue) return;
            if (table == 0 && !D.WerksKorrektur) return;
            if (table == 1 && !(D.AnwenderKorrektur == D.tAnwenderKorrektur.akX || D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX)) return;
            List<XKorrZeile> t = LstXKorrektur[table];
            if (t == null || t.Count == 0) return;
            // The deviation is looked up at the Z machine position AktMaschinenPos, not at rawX
            // itself.
            rawX -= Abweichung(t, AktMaschinenPos);
        }

        // Z correction: customer table 1 (if D.AnwenderKorrektur has Z; PageZKorrektur switches it off while it records);
        // deviation measured - reference of its measured rows interpolated at the machine position rawZ as for X, subtracted
        public static void ZKorr(ref int rawZ)
        {
            if (rawZ == int.MaxValue) return;
            if (!(D.AnwenderKorrektur == D.tAnwenderKorrektur.akZ || D.AnwenderKorrektur == D.tAnwenderKorrektur.akZX)) return;
            List<XKorrZeile> t = new List<XKorrZeile>();
            // Rows without a machine position or without a correction value are skipped; only the
            // customer table LstZKorr[1] is used here.
            foreach (ZKorrZeile k in LstZKorr[1])
                if (k.iMaschinenPosRoh != int.MaxValue && k.iKorrValRoh != int.MaxValue) t.Add(new XKorrZeile { iMaschinenPosRoh = k.iMaschinenPosRoh, iAbweichungRoh = k.iKorrValRoh });
            // The uncorrected rawZ is the lookup position; an empty table leaves rawZ unchanged.
            if (t.Count > 0) rawZ -= Abweichung(t, rawZ);
        }

        // deviation of a table interpolated linearly at the machine position z (ends held)
        static int Abweichung(List<XKorrZeile> t, int z)
        {
            // Sorts a copy so the order of the caller's table stays as it is.
            List<XKorrZeile> s = new List<XKorrZeile>(t);
            s.Sort((a, b) => a.iMaschinenPosRoh.CompareTo(b.iMaschinenPosRoh));
            double abw;
            // Outside the table the end row's deviation is held, not extrapolated.
            if (z <= s[0].iMaschinenPosRoh) abw = s[0].iAbweichungRoh;
            else if (z >= s[s.Count - 1].iMaschinenPosRoh) abw = s[s.Count - 1].iAbweichungRoh;
            else
            {
                // The search stops because z lies below the last position; p0 ends below z and p1
                // at or above it.
                int i = 1;
                while (s[i].iMaschinenPosRoh < z) i++;
                XKorrZeile p0 = s[i - 1], p1 = s[i];
                double f = (p1.iMaschinenPosRoh == p0.iMaschinenPosRoh) ? 0 : (double)(z - p0.iMaschinenPosRoh) / (p1.iMaschinenPosRoh - p0.iMaschinenPosRoh);
                // Rows (0, 0) and (500000, 10) at z = 250000 give f = 0.5 and a deviation of 5
                // raw.
                abw = p0.iAbweichungRoh + f * (p1.iAbweichungRoh - p0.iAbweichungRoh);
            }
            // Math.Round without a mode rounds halves to even (2.5 -> 2), unlike the
            // away-from-zero rounding of the conversions.
            return (int)Math.Round(abw);
        }
    }
}
