/*
 * Holds rows for the Z correction and calibration tables, the X correction tables and the
 * repeatability list. Each row keeps raw integer values and exposes them as unit strings through
 * DM's conversions. In ZKorrZeile and KalWert, int.MaxValue marks a missing value, and every
 * derived property checks for it and yields int.MaxValue or an empty string instead of computing
 * with it. ZKorrZeile derives the correction as measured minus reference and rebuilds the measured
 * value from a typed correction, so its reference has to be set first. Up to ten single
 * calibration runs per row are kept in fixed arrays and summarised as a span, as lists or as
 * deviations.
 */
using System;

namespace _817_WPF
{
    // row of the Z correction / calibration tables (DM.LstZKorr[0/1], DM.LstKalib); raw: 10000 = 1 mm, int.MaxValue = no value
    [Serializable]
    public class ZKorrZeile : IComparable<ZKorrZeile>
    {
        /// <summary>
        /// A row starts empty: reference, measured value and machine position all start as
        /// int.MaxValue.
        /// </summary>
        public int iRefValRoh { get; set; } = int.MaxValue;
        public int iMessValRoh { get; set; } = int.MaxValue;
        public int iMaschinenPosRoh { get; set; } = int.MaxValue;
        /// <summary>
        /// Ten slots, each filled with int.MaxValue; every summary below skips slots that still
        /// hold it.
        /// </summary>
        public int[] iKalibEinzelMessValsRoh = NeuEinzel();

        static int[] NeuEinzel()
        {
            int[] a = new int[10];
            for (int i = 0; i < a.Length; i++) a[i] = int.MaxValue;
            return a;
        }

        /// <summary>
        /// Rows sort by raw reference, so a row without a reference (int.MaxValue) sorts after all
        /// the others, and any row sorts after null.
        /// </summary>
        public int CompareTo(ZKorrZeile other) { return other == null ? 1 : iRefValRoh.CompareTo(other.iRefValRoh); }

        public double dblRefValInUnit
        {
            // A missing reference comes back as int.MaxValue converted to double, not as a unit
            // value, so callers have to test for it.
            get { return iRefValRoh == int.MaxValue ? int.MaxValue : DM.RohToUnit(iRefValRoh); }
            set { iRefValRoh = DM.UnitToRoh(value); }
        }

        public int iKorrValRoh
        {
            // Example: reference 100000 (10 mm) and measured 100025 give 25, that is 0.0025 mm; if
            // either value is missing the result is int.MaxValue.
            get { return (iMessValRoh == int.MaxValue || iRefValRoh == int.MaxValue) ? int.MaxValue : iMessValRoh - iRefValRoh; }
        }

        public string RefValInUnitStr
        {
            get { return DM.RohToUnitString(iRefValRoh); }
            set { iRefValRoh = DM.UnitStringToRoh(value); }
        }

        public string MessValInUnitStr { get { return DM.RohToUnitString(iMessValRoh); } }

        // setter: measured = reference + correction (set the reference first)
        public string KorrValInUnitStr
        {
            get { return DM.RohToUnitString(iKorrValRoh); }
            set
            {
                int k = DM.UnitStringToRoh(value);
                // Example: with reference 100000, a typed correction worth 25 raw stores measured
                // 100025. An input that converts to int.MaxValue, or a missing reference, clears
                // the measured value.
                iMessValRoh = (k == int.MaxValue || iRefValRoh == int.MaxValue) ? int.MaxValue : iRefValRoh + k;
            }
        }

        public string KorrValRohStr { get { return iKorrValRoh == int.MaxValue ? "" : iKorrValRoh.ToString(); } }

        int EinzelMin(out int max)
        {
            // max starts at int.MinValue so the first filled slot sets both bounds; with no filled
            // slot min stays int.MaxValue, which callers use as the empty test.
            int min = int.MaxValue; max = int.MinValue;
            foreach (int v in iKalibEinzelMessValsRoh)
                if (v != int.MaxValue) { if (v < min) min = v; if (v > max) max = v; }
            return min;
        }

        // range of the single values
        public string WiederholbarkeitInUnitStr
        {
            // Example: single values 100010, 100004 and 100007 give a span of 6 raw (0.0006 mm);
            // no values give "".
            get { int max, min = EinzelMin(out max); return min == int.MaxValue ? "" : DM.RohToUnitString(max - min); }
        }

        // single values, tab-separated
        public string KalibMessValsInUnitStr
        {
            get
            {
                string s = "";
                // Every value is followed by a tab, so a non-empty result ends in a tab.
                foreach (int v in iKalibEinzelMessValsRoh) if (v != int.MaxValue) s += DM.RohToUnitString(v) + "\t";
                return s;
            }
        }

        // "value\tdeviation\t" per run
        public string KalibDAkksResultsInUnitStr
        {
            get
            {
                string s = "";
                foreach (int v in iKalibEinzelMessValsRoh)
                    if (v != int.MaxValue) s += DM.RohToUnitString(v) + "\t" + (iRefValRoh == int.MaxValue ? "" : DM.RohToUnitString(v - iRefValRoh)) + "\t";
                return s;
            }
        }

        public string KalibMessValsInMmStrCR
        {
            get
            {
                string s = "";
                // Line breaks go only between values, never before the first or after the last.
                foreach (int v in iKalibEinzelMessValsRoh) if (v != int.MaxValue) s += (s == "" ? "" : "\r\n") + DM.RohToUnitString(v);
                return s;
            }
        }

        public string KalibKorrValsInMmStrCR
        {
            get
            {
                string s = "";
                // Without a reference no deviation can be formed, so the whole text is empty.
                if (iRefValRoh == int.MaxValue) return s;
                foreach (int v in iKalibEinzelMessValsRoh) if (v != int.MaxValue) s += (s == "" ? "" : "\r\n") + DM.RohToUnitString(v - iRefValRoh);
                return s;
            }
        }

        public void ResetMessVals()
        {
            // Only measured data is cleared; the reference value is kept.
            iMessValRoh = int.MaxValue;
            iMaschinenPosRoh = int.MaxValue;
            for (int i = 0; i < iKalibEinzelMessValsRoh.Length; i++) iKalibEinzelMessValsRoh[i] = int.MaxValue;
        }
    }

    // row of the X correction tables (DM.LstXKorrektur[0/1]): deviation of X at a machine (Z) position
    [Serializable]
    public class XKorrZeile
    {
        /// <summary>
        /// Unlike ZKorrZeile, these default to 0, not int.MaxValue.
        /// </summary>
        public int iMaschinenPosRoh { get; set; }
        public int iAbweichungRoh { get; set; }

        public string MaschPosInUnitStr
        {
            get { return DM.RohToUnitString(iMaschinenPosRoh); }
            set { iMaschinenPosRoh = DM.UnitStringToRoh(value); }
        }

        public string KorrValInUnitStr
        {
            get { return DM.RohToUnitString(iAbweichungRoh); }
            set { iAbweichungRoh = DM.UnitStringToRoh(value); }
        }
    }

    // row of D.LstKalibWh (repeatability, PageKalibWh)
    public class KalWert
    {
        public tKalibTyp KalibTyp { get; set; }
        public int NullpunktTyp { get; set; }
        public int iId { get; set; }
        public int KalibValIdx { get; set; }
        public string ImageNull { get; set; }
        public string Image1 { get; set; }
        public int iValue1 { get; set; }                   // nominal diameter (bore/shaft rows; the grid shows it)
        public int iValue2 { get; set; } = int.MaxValue;   // measured diameter
        /// <summary>
        /// Same ten-slot layout as ZKorrZeile, filled one slot at a time through
        /// KalibEinzelMessValsRoh; an index outside 0..9 is ignored.
        /// </summary>
        readonly int[] aEinzel = NeuEinzel();

        static int[] NeuEinzel()
        {
            int[] a = new int[10];
            for (int i = 0; i < a.Length; i++) a[i] = int.MaxValue;
            return a;
        }

        // stores the value at KalibValIdx (set KalibValIdx first)
        public int KalibEinzelMessValsRoh { set { if (KalibValIdx >= 0 && KalibValIdx < aEinzel.Length) aEinzel[KalibValIdx] = value; } }

        public string sValue2Erg
        {
            get
            {
                // Relies on enum order: ksBohrung and every type declared after it are treated as
                // diameter rows whose result is measured minus nominal, while earlier types report
                // the span of their single values.
                if (KalibTyp >= tKalibTyp.ksBohrung)
                    return (iValue1 == int.MaxValue || iValue2 == int.MaxValue) ? "" : DM.RohToUnitString(iValue2 - iValue1);
                int min = int.MaxValue, max = int.MinValue;
                foreach (int v in aEinzel) if (v != int.MaxValue) { if (v < min) min = v; if (v > max) max = v; }
                return min == int.MaxValue ? "" : DM.RohToUnitString(max - min);
            }
        }

        /// <summary>
        /// Substring(2) drops the first two characters of the enum name, so ksBohrung becomes
        /// Bohrung.
        /// </summary>
        public string sExportTitle1 { get { return D.IdString(iId) + "\t" + KalibTyp.ToString().Substring(2); } }

        public string sExportTitle2
        {
            get
            {
                if (KalibTyp >= tKalibTyp.ksBohrung)
                    return "Nominal:\t" + DM.RohToUnitString(iValue1) + "\tMeasured:\t" + DM.RohToUnitString(iValue2);
                string s = "Values:";
                foreach (int v in aEinzel) if (v != int.MaxValue) s += "\t" + DM.RohToUnitString(v);
                return s;
            }
        }

        public string sExportErg { get { return "Result:\t" + sValue2Erg + "\t" + D.aLabelEinheit[(int)D.Einheit]; } }
    }
}
