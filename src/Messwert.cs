/*
 * Holds one row of measured values (raw Z and X, a second point and an extra value) and turns it
 * into every output form the program uses: grid text, TXT and printer lines, MarCom serial lines,
 * ANT byte payloads and shapes on the 2D canvas. The row kind (MesswertTyp, b2D, NullpunktTyp)
 * decides how the first value is read: as an angle, as a length with no zero point, as a 2D
 * coordinate pair, or through DM's zero-point conversion. The kind likewise decides whether the
 * extra value is an angle, a diameter or a plain length. 2D rows use D's global reference axis and
 * zero only while they are in the open 2D list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace _817_WPF
{
    // one row of the measured-value lists (D.LstMesswerte, D.LstMesswerte2D)
    // raw values: 10000 = 1 mm, int.MaxValue = no value, angles degrees * 100000
    [Serializable]
    public class Messwert : IComparable<Messwert>
    {
        public D.tMesswertTyp MesswertTyp { get; set; }
        public int NullpunktTyp { get; set; } = -1;   // -5 computed, -1 none, 0..2 W01..W03, 3 PR
        public string ImageNull { get; set; } = "";
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public string Comment { get; set; } = "";
        public int iId { get; set; }
        public int iValueZ1 { get; set; }
        public int iValueX1 { get; set; }
        public int iValueZ2 { get; set; }
        public int iValueX2 { get; set; }
        /// <summary>
        /// int.MaxValue means there is no second value; every output checks for it before
        /// formatting.
        /// </summary>
        public int iValueExt1 { get; set; } = int.MaxValue;
        public bool b2D { get; set; }
        public int xAchseMeasured_2D { get; set; }
        public bool Selected { get; set; }
        public object ProgStep { get; set; }

        // stored values are device values relative to the base zero; zero points / the 2D reference axis are applied only in the texts
        public int iValueZ1Org { get { return iValueZ1; } }
        public int iValueX1Org { get { return iValueX1; } }
        public int iValueZ2Org { get { return iValueZ2; } }
        public int iValueX2Org { get { return iValueX2; } }
        public int iValueExt1Org { get { return iValueExt1; } }
        public int iValueZ1Gerätebezogen { get { return iValueZ1; } }

        // X probed on the tilted table
        public int iMessValueX1 { set { iValueX1 = Page2D.iMessValueX(iValueZ1, value); } }

        /// <summary>
        /// Both 0 and int.MaxValue mean no id and give an empty text.
        /// </summary>
        public string sId { get { return (iId == 0 || iId == int.MaxValue) ? "" : D.IdString(iId); } }

        public int CompareTo(Messwert other) { return other == null ? 1 : iId.CompareTo(other.iId); }

        // ------------------------------------------------------------ kinds

        bool IsWinkel(D.tMesswertTyp t)
        {
            // mtWinkel counts as an angle only outside 2D.
            return t == D.tMesswertTyp.mtAlpha || t == D.tMesswertTyp.mtKegelWinkel_ || (t == D.tMesswertTyp.mtWinkel && !b2D);
        }

        // value without reference to a zero point (distances, deviations)
        bool IsLaenge(D.tMesswertTyp t)
        {
            // NullpunktTyp -5 makes every type that is not an angle count as a length, so no zero
            // point is applied to it.
            return NullpunktTyp == -5 || D.MesswertTypIsElementOf(t, new List<D.tMesswertTyp> {
                D.tMesswertTyp.mtDistanz, D.tMesswertTyp.mtDistanzMinMax, D.tMesswertTyp.mtGeradheit, D.tMesswertTyp.mtXMax,
                D.tMesswertTyp.mtXMin, D.tMesswertTyp.mtRechtwink, D.tMesswertTyp.mtLz, D.tMesswertTyp.mtXVal, D.tMesswertTyp.mtUSB });
        }

        bool Ext1IstWinkel()
        {
            return D.MesswertTypIsElementOf(MesswertTyp, new List<D.tMesswertTyp> {
                D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtWinkel, D.tMesswertTyp.mtBezugsachse });
        }

        bool Ext1IstDurchmesser()
        {
            return D.MesswertTypIsElementOf(MesswertTyp, new List<D.tMesswertTyp> {
                D.tMesswertTyp.mtBohrungDurchm, D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtKreis });
        }

        string Einheit(bool mitEinheit) { return mitEinheit ? " " + D.aLabelEinheit[(int)D.Einheit] : ""; }

        // 2D coordinates; rows of the open 2D list get the reference axis (Page2D.xzBezogen) and the alternative zero, rotated
        // as the value (rows copied into the main list already have the zero subtracted)
        void Xz2D(out int xo, out int zo)
        {
            int x = iValueX1, z = iValueZ1, xn = D.xNull_2D, zn = D.zNull_2D;
            xo = x; zo = z;
            // Rows outside the open 2D list, and rows with no X, keep their stored values
            // unchanged.
            if (x == int.MaxValue || !D.LstMesswerte2D.Contains(this)) return;
            if (D.BezugDefined_2D)
            {
                Page2D.xzBezogen(x, z, out xo, out zo);
                // The zero is transformed with the same reference axis as the point, so the
                // subtraction happens in the rotated frame.
                Page2D.xzBezogen(D.xNull_2D, D.zNull_2D, out xn, out zn);
            }
            if (D.NullDefined_2D) { xo -= xn; zo -= zn; }
        }

        // ------------------------------------------------------------ texts

        // line1: main value, line2: second line (2D: X coordinate), "" = none
        public string sValue1Func(bool mitEinheit, D.tSendDest dest, bool line1, bool line2)
        {
            string s1 = "", s2 = "";
            if (b2D)
            {
                // Axis rows in 2D have no value text.
                if (MesswertTyp == D.tMesswertTyp.mtX || MesswertTyp == D.tMesswertTyp.mtZ) return "";
                int x, z;
                Xz2D(out x, out z);
                s1 = "Z " + DM.RohToUnitString(z) + Einheit(mitEinheit);
                if (iValueX1 != int.MaxValue) s2 = "X " + DM.RohToUnitString(x) + Einheit(mitEinheit);
            }
            else if (IsWinkel(MesswertTyp)) s1 = D.sWinkel(dest, iValueZ1 / 100000.0);
            else if (IsLaenge(MesswertTyp)) s1 = DM.RohToUnitString(iValueZ1) + Einheit(mitEinheit);
            else s1 = DM.RohToMesswertTypString(dest, MesswertTyp, iValueZ1, D.Einheit, NullpunktTyp) + Einheit(mitEinheit);
            // The two lines are joined by "\n"; when there is no X line only the first is
            // returned.
            if (line1 && line2) return s2 == "" ? s1 : s1 + "\n" + s2;
            if (line1) return s1;
            if (line2) return s2;
            return "";
        }

        // second value (diameter, width, distance, angle); "" = none; Flag: a second value exists
        public string sValue2Func(D.tSendDest dest, out bool Flag)
        {
            string s = "";
            // 2D axis rows show no second value even though iValueExt1 holds their angle.
            if (iValueExt1 != int.MaxValue && !(b2D && (MesswertTyp == D.tMesswertTyp.mtX || MesswertTyp == D.tMesswertTyp.mtZ)))
            {
                // Angles are divided by 100000 to get degrees; other values get "Ø " for diameters
                // and a unit suffix everywhere except in the grid.
                if (Ext1IstWinkel()) s = D.sWinkel(dest, iValueExt1 / 100000.0);
                else s = (Ext1IstDurchmesser() ? "Ø " : "") + DM.RohToUnitString(iValueExt1) + Einheit(dest != D.tSendDest.Grid);
            }
            Flag = s != "";
            return s;
        }

        public string sValue1 { get { return sValue1Func(false, D.tSendDest.Grid, true, true); } }
        public string sValue2 { get { bool f; return sValue2Func(D.tSendDest.Grid, out f); } }

        // one TXT line: id, value, second value
        public string sValueSaveString
        {
            get
            {
                bool f;
                // Fields are the id and the first line, then the 2D X line, the second value and a
                // bracketed comment when present, all separated by tabs.
                string s = sId + "\t" + sValue1Func(true, D.tSendDest.Export, true, false);
                string s2 = sValue1Func(true, D.tSendDest.Export, false, true);
                if (s2 != "") s += "\t" + s2;
                string v2 = sValue2Func(D.tSendDest.Export, out f);
                if (v2 != "") s += "\t" + v2;
                // Only comments in the "[...]" form are exported, which is one of the forms
                // GetCalcIdxsFromComment reads.
                if (Comment != null && Comment != "" && Comment.StartsWith("[")) s += "\t" + Comment;
                return s;
            }
        }

        // MarCom line(s) for the COM port: "+12.3456 mm\r" (unit only if D.EinheitSenden); second value as second line
        string MarComZahl(int v, bool winkel)
        {
            string s;
            // Angles use the exported degree text with "°" replaced by " deg" or removed; lengths
            // get the lower-case unit label only when D.EinheitSenden is set.
            if (winkel) s = D.sWinkel(D.tSendDest.Export, v / 100000.0).Replace("°", D.EinheitSenden ? " deg" : "");
            else s = DM.RohToUnitString(v) + (D.EinheitSenden ? " " + D.aLabelEinheit[(int)D.Einheit].ToLower() : "");
            // Only positive values get an explicit "+"; zero stays unsigned.
            if (v > 0) s = "+" + s;
            return s + "\r";
        }

        int Wert1Anzeige()
        {
            int x, z;
            // Uses the same value basis as the texts: 2D rows take the referenced Z, angles and
            // lengths the stored value, and all other rows the value with DM's zero point applied.
            if (b2D) { Xz2D(out x, out z); return z; }
            if (IsWinkel(MesswertTyp) || IsLaenge(MesswertTyp)) return iValueZ1;
            return DM.RohMitNullpunkt(iValueZ1, NullpunktTyp);
        }

        public string sValueMarComString
        {
            get
            {
                string s = MarComZahl(Wert1Anzeige(), IsWinkel(MesswertTyp));
                // Each value is its own line ending in "\r": the first value, then the 2D X, then
                // the second value.
                if (b2D && iValueX1 != int.MaxValue) s += MarComZahl(Wert2DX(), false);
                if (iValueExt1 != int.MaxValue) s += MarComZahl(iValueExt1, Ext1IstWinkel());
                return s;
            }
        }

        // printer lines: "001  12.3456 mm" and the second value ("" = skip)
        public string sValuePrintString1 { get { return (sId + "  " + sValue1Func(true, D.tSendDest.Export, true, true).Replace("\n", "  ")).Trim(); } }
        /// <summary>
        /// Five spaces indent the second value under the first line.
        /// </summary>
        public string sValuePrintString2 { get { bool f; string s = sValue2Func(D.tSendDest.Export, out f); return s == "" ? "" : "     " + s; } }

        // ANT payload: [0..3] value as int32 little endian in units of the display resolution, [4] decimals (bit 7: inch, bit 6: angle)
        bool ToAntBytes(byte[] b, int v, bool winkel)
        {
            // With no value nothing is written, b is left as it was and the result is false.
            if (v == int.MaxValue) return false;
            int nk;
            double d;
            byte code = 0;
            // Angles always use 4 decimals of degrees and set bit 6; lengths take the decimals of
            // the current resolution and unit.
            if (winkel) { nk = 4; d = v / 100000.0; code = 0x40; }
            else
            {
                nk = D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk;
                d = DM.RohToUnit(v);
                if (D.Einheit == D.tEinheit.eInch) code = 0x80;
            }
            // Example: 123456 raw in mm with 4 decimals gives 12.3456 and n = 123456 (0x0001E240),
            // so b = 40 E2 01 00 04. 45° stored as 4500000 gives n = 450000 and b[4] = 0x44. The
            // shifts store negative n in two's complement.
            int n = (int)Math.Round(Math.Round(d, nk, MidpointRounding.AwayFromZero) * Math.Pow(10, nk));   // as DM.RohToUnitString
            b[0] = (byte)(n & 0xFF);
            b[1] = (byte)((n >> 8) & 0xFF);
            b[2] = (byte)((n >> 16) & 0xFF);
            b[3] = (byte)((n >> 24) & 0xFF);
            b[4] = (byte)(code | nk);
            return true;
        }

        public bool Value1ToAntBytes(byte[] b) { return ToAntBytes(b, Wert1Anzeige(), IsWinkel(MesswertTyp)); }
        int Wert2DX() { int x, z; Xz2D(out x, out z); return x; }

        /// <summary>
        /// 2D rows send X as the second value and the extra value as the third; other rows send the
        /// extra value second and no third.
        /// </summary>
        public bool Value2ToAntBytes(byte[] b) { return b2D ? ToAntBytes(b, Wert2DX(), false) : ToAntBytes(b, iValueExt1, Ext1IstWinkel()); }
        public bool Value3ToAntBytes(byte[] b) { return b2D ? ToAntBytes(b, iValueExt1, Ext1IstWinkel()) : false; }

        // ------------------------------------------------------------ Comment "[001/002]" or "... IDX:Idx1=n Idx2=m"

        public void GetCalcIdxsFromComment(out int Idx1, out int Idx2)
        {
            Idx1 = 0; Idx2 = 0;
            string c = Comment ?? "";
            // The "Idx1=" form takes precedence over brackets, and Idx2 is read only when Idx1 is
            // present; "IDX:Idx1=12 Idx2=3" gives 12 and 3.
            int k = c.IndexOf("Idx1=");
            if (k >= 0)
            {
                Idx1 = LeadingInt(c.Substring(k + 5));
                k = c.IndexOf("Idx2=");
                if (k >= 0) Idx2 = LeadingInt(c.Substring(k + 5));
                return;
            }
            int a = c.IndexOf('['), m = c.IndexOf('/'), e = c.IndexOf(']');
            // Example: "[001/002]" gives Idx1 1 and Idx2 2; unless '[', '/' and ']' appear in that
            // order, both stay 0.
            if (a >= 0 && m > a && e > m)
            {
                Idx1 = LeadingInt(c.Substring(a + 1, m - a - 1));
                Idx2 = LeadingInt(c.Substring(m + 1, e - m - 1));
            }
        }

        static int LeadingInt(string s)
        {
            int i = 0, r = 0;
            s = s.Trim();
            // After trimming, digits are read up to the first non-digit, so " 12a" gives 12 and
            // text with no leading digit gives 0.
            while (i < s.Length && char.IsDigit(s[i])) { r = r * 10 + (s[i] - '0'); i++; }
            return r;
        }

        // ------------------------------------------------------------ 2D extent and drawing

        int R() { return (Ext1IstDurchmesser() && iValueExt1 != int.MaxValue) ? iValueExt1 / 2 : 0; }
        bool Punkt() { return iValueX1 != int.MaxValue && iValueZ1 != int.MaxValue; }
        bool Strecke() { return MesswertTyp == D.tMesswertTyp.mtAbstand; }

        /// <summary>
        /// Rows without a point return 99999999 for minima and -99999999 for maxima, so real
        /// coordinates inside that range win any min or max over rows. Circles extend by their
        /// radius, and mtAbstand also covers its second end.
        /// </summary>
        public int XValMin() { if (!Punkt()) return 99999999; int x = iValueX1 - R(); return Strecke() ? Math.Min(x, iValueX2) : x; }
        public int XValMax() { if (!Punkt()) return -99999999; int x = iValueX1 + R(); return Strecke() ? Math.Max(x, iValueX2) : x; }
        public int ZValMin() { if (!Punkt()) return 99999999; int z = iValueZ1 - R(); return Strecke() ? Math.Min(z, iValueZ2) : z; }
        public int ZValMax() { if (!Punkt()) return -99999999; int z = iValueZ1 + R(); return Strecke() ? Math.Max(z, iValueZ2) : z; }

        // draws the element with Page2D's current scale; every shape gets Uid = row index
        public void Draw2D(Canvas c, int rowIdx)
        {
            // Selected rows are drawn red, with thicker lines and a larger point.
            Brush br = Selected ? Brushes.Red : Brushes.Black;
            string uid = rowIdx.ToString();
            double thick = Selected ? 3 : 1.5;
            switch (MesswertTyp)
            {
                case D.tMesswertTyp.mtX:
                case D.tMesswertTyp.mtZ:
                case D.tMesswertTyp.mtGerade:
                case D.tMesswertTyp.mtBezugsachse:
                    {
                        // axes: X 0 degrees, Z 90 degrees (iValueExt1)
                        if (!Punkt() || iValueExt1 == int.MaxValue || (MesswertTyp == D.tMesswertTyp.mtBezugsachse && !D.BezugDefined_2D)) return;
                        // The angle is in degrees, and the line reaches 2000 canvas units each way
                        // from the point. The Z offset is added on the first end where X is
                        // subtracted because canvas Y grows downward.
                        double w = iValueExt1 / 100000.0;
                        double x0 = Page2D.ValToXPos(iValueX1), z0 = Page2D.ValToZPos(iValueZ1);
                        double len = 2000, dx = Math.Cos(w * D.cDegToRad) * len, dz = Math.Sin(w * D.cDegToRad) * len;
                        // A positive xAchseMeasured_2D mirrors the X direction.
                        if (D.xAchseMeasured_2D > 0) dx = -dx;
                        Line l = new Line { X1 = x0 - dx, Y1 = z0 + dz, X2 = x0 + dx, Y2 = z0 - dz, Stroke = br, StrokeThickness = thick, Uid = uid };
                        // Reference axes are dashed 4-2 and other axes solid; axis rows return
                        // without a point marker.
                        if (MesswertTyp == D.tMesswertTyp.mtBezugsachse) l.StrokeDashArray = new DoubleCollection { 4, 2 };
                        c.Children.Add(l);
                        return;
                    }
                case D.tMesswertTyp.mtAbstand:
                    {
                        if (!Punkt()) return;
                        c.Children.Add(new Line { X1 = Page2D.ValToXPos(iValueX1), Y1 = Page2D.ValToZPos(iValueZ1), X2 = Page2D.ValToXPos(iValueX2),
                            Y2 = Page2D.ValToZPos(iValueZ2), Stroke = br, StrokeThickness = thick, StrokeDashArray = new DoubleCollection { 2, 2 }, Uid = uid });
                        // break rather than return, so a distance also gets the point, circle and
                        // id drawn at its first end.
                        break;
                    }
            }
            if (!Punkt()) return;
            double x = Page2D.ValToXPos(iValueX1), z = Page2D.ValToZPos(iValueZ1);
            if (R() > 0)
            {
                // The diameter is scaled through Page2D.ValToZ, and the Margin sets the top-left
                // corner so the circle's centre lies on the point.
                double d = Page2D.ValToZ(R() * 2);
                c.Children.Add(new Ellipse { Width = d, Height = d, Margin = new System.Windows.Thickness(x - d / 2, z - d / 2, 0, 0),
                    Stroke = br, StrokeThickness = thick, Fill = Brushes.Transparent, Uid = uid });
            }
            double p = Selected ? 10 : 7;
            c.Children.Add(new Ellipse { Width = p, Height = p, Margin = new System.Windows.Thickness(x - p / 2, z - p / 2, 0, 0),
                Stroke = br, Fill = br, Uid = uid });
            // Rows with an id of 0 or below get no label.
            if (iId > 0)
                c.Children.Add(new TextBlock { Text = sId, FontSize = 14, Foreground = br, Margin = new System.Windows.Thickness(x + 5, z - 20, 0, 0), Uid = uid });
        }
    }
}
