// Stand-in for ISO286LibCSharp (ISO 286 limits and fits library): computes the limit deviations of holes
// and shafts from the tables of ISO 286-1 (standard tolerance grades IT01..IT18, fundamental deviations
// of holes A..ZC and shafts a..zc) for nominal sizes over 0 up to 3150 mm.
using System;
using System.Globalization;

namespace ISO286LibCSharp
{
    public static class Iso286Lib
    {
        // upper limits of the nominal size ranges of the IT table
        static readonly double[] aBereich = { 3, 6, 10, 18, 30, 50, 80, 120, 180, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150 };

        // standard tolerances in um, per range: IT01 IT0 IT1 .. IT18 (IT01 and IT0 only up to 500 mm)
        static readonly string[] aIT = {
            "0.3 0.5 0.8 1.2 2 3 4 6 10 14 25 40 60 100 140 250 400 600 1000 1400",
            "0.4 0.6 1 1.5 2.5 4 5 8 12 18 30 48 75 120 180 300 480 750 1200 1800",
            "0.4 0.6 1 1.5 2.5 4 6 9 15 22 36 58 90 150 220 360 580 900 1500 2200",
            "0.5 0.8 1.2 2 3 5 8 11 18 27 43 70 110 180 270 430 700 1100 1800 2700",
            "0.6 1 1.5 2.5 4 6 9 13 21 33 52 84 130 210 330 520 840 1300 2100 3300",
            "0.6 1 1.5 2.5 4 7 11 16 25 39 62 100 160 250 390 620 1000 1600 2500 3900",
            "0.8 1.2 2 3 5 8 13 19 30 46 74 120 190 300 460 740 1200 1900 3000 4600",
            "1 1.5 2.5 4 6 10 15 22 35 54 87 140 220 350 540 870 1400 2200 3500 5400",
            "1.2 2 3.5 5 8 12 18 25 40 63 100 160 250 400 630 1000 1600 2500 4000 6300",
            "2 3 4.5 7 10 14 20 29 46 72 115 185 290 460 720 1150 1850 2900 4600 7200",
            "2.5 4 6 8 12 16 23 32 52 81 130 210 320 520 810 1300 2100 3200 5200 8100",
            "3 5 7 9 13 18 25 36 57 89 140 230 360 570 890 1400 2300 3600 5700 8900",
            "4 6 8 10 15 20 27 40 63 97 155 250 400 630 970 1550 2500 4000 6300 9700",
            "x x 9 11 16 22 32 44 70 110 175 280 440 700 1100 1750 2800 4400 7000 11000",
            "x x 10 13 18 25 36 50 80 125 200 320 500 800 1250 2000 3200 5000 8000 12500",
            "x x 11 15 21 28 40 56 90 140 230 360 560 900 1400 2300 3600 5600 9000 14000",
            "x x 13 18 24 33 47 66 105 165 260 420 660 1050 1650 2600 4200 6600 10500 16500",
            "x x 15 21 29 39 55 78 125 195 310 500 780 1250 1950 3100 5000 7800 12500 19500",
            "x x 18 25 35 46 65 92 150 230 370 600 920 1500 2300 3700 6000 9200 15000 23000",
            "x x 22 30 41 55 78 110 175 280 440 700 1100 1750 2800 4400 7000 11000 17500 28000",
            "x x 26 36 50 68 96 135 210 330 540 860 1350 2100 3300 5400 8600 13500 21000 33000" };

        // fundamental deviations of the shafts in um: "b:v" = v for sizes up to b (over the previous b);
        // a..h give the upper deviation es, j..zc the lower deviation ei; x = not in the standard
        static readonly string[,] aGrundAbmass = {
            { "a", "3:-270 6:-270 10:-280 18:-290 30:-300 40:-310 50:-320 65:-340 80:-360 100:-380 120:-410 140:-460 160:-520 180:-580 200:-660 225:-740 250:-820 280:-920 315:-1050 355:-1200 400:-1350 450:-1500 500:-1650" },
            { "b", "3:-140 6:-140 10:-150 18:-150 30:-160 40:-170 50:-180 65:-190 80:-200 100:-220 120:-240 140:-260 160:-280 180:-310 200:-340 225:-380 250:-420 280:-480 315:-540 355:-600 400:-680 450:-760 500:-840" },
            { "c", "3:-60 6:-70 10:-80 18:-95 30:-110 40:-120 50:-130 65:-140 80:-150 100:-170 120:-180 140:-200 160:-210 180:-230 200:-240 225:-260 250:-280 280:-300 315:-330 355:-360 400:-400 450:-440 500:-480" },
            { "cd", "3:-34 6:-46 10:-56" },
            { "d", "3:-20 6:-30 10:-40 18:-50 30:-65 50:-80 80:-100 120:-120 180:-145 250:-170 315:-190 400:-210 500:-230 630:-260 800:-290 1000:-320 1250:-350 1600:-390 2000:-430 2500:-480 3150:-520" },
            { "e", "3:-14 6:-20 10:-25 18:-32 30:-40 50:-50 80:-60 120:-72 180:-85 250:-100 315:-110 400:-125 500:-135 630:-145 800:-160 1000:-170 1250:-195 1600:-220 2000:-240 2500:-260 3150:-290" },
            { "ef", "3:-10 6:-14 10:-18" },
            { "f", "3:-6 6:-10 10:-13 18:-16 30:-20 50:-25 80:-30 120:-36 180:-43 250:-50 315:-56 400:-62 500:-68 630:-76 800:-80 1000:-86 1250:-98 1600:-110 2000:-120 2500:-130 3150:-145" },
            { "fg", "3:-4 6:-6 10:-8" },
            { "g", "3:-2 6:-4 10:-5 18:-6 30:-7 50:-9 80:-10 120:-12 180:-14 250:-15 315:-17 400:-18 500:-20 630:-22 800:-24 1000:-26 1250:-28 1600:-30 2000:-32 2500:-34 3150:-38" },
            { "h", "3150:0" },
            { "j5", "3:-2 6:-2 10:-2 18:-3 30:-4 50:-5 80:-7 120:-9 180:-11 250:-13 315:-16 400:-18 500:-20" },
            { "j6", "3:-2 6:-2 10:-2 18:-3 30:-4 50:-5 80:-7 120:-9 180:-11 250:-13 315:-16 400:-18 500:-20" },
            { "j7", "3:-4 6:-4 10:-5 18:-6 30:-8 50:-10 80:-12 120:-15 180:-18 250:-21 315:-26 400:-28 500:-32" },
            { "j8", "3:-6" },
            { "k", "3:0 6:1 10:1 18:1 30:2 50:2 80:2 120:3 180:3 250:4 315:4 400:4 500:5 3150:0" },
            { "m", "3:2 6:4 10:6 18:7 30:8 50:9 80:11 120:13 180:15 250:17 315:20 400:21 500:23 630:26 800:30 1000:34 1250:40 1600:48 2000:58 2500:68 3150:76" },
            { "n", "3:4 6:8 10:10 18:12 30:15 50:17 80:20 120:23 180:27 250:31 315:34 400:37 500:40 630:44 800:50 1000:56 1250:66 1600:78 2000:92 2500:110 3150:135" },
            { "p", "3:6 6:12 10:15 18:18 30:22 50:26 80:32 120:37 180:43 250:50 315:56 400:62 500:68 630:78 800:88 1000:100 1250:120 1600:140 2000:170 2500:195 3150:240" },
            { "r", "3:10 6:15 10:19 18:23 30:28 50:34 65:41 80:43 100:51 120:54 140:63 160:65 180:68 200:77 225:80 250:84 280:94 315:98 355:108 400:114 450:126 500:132 560:150 630:155 710:175 800:185 900:210 1000:220 1120:250 1250:260 1400:300 1600:330 1800:370 2000:400 2240:440 2500:460 2800:550 3150:580" },
            { "s", "3:14 6:19 10:23 18:28 30:35 50:43 65:53 80:59 100:71 120:79 140:92 160:100 180:108 200:122 225:130 250:140 280:158 315:170 355:190 400:208 450:232 500:252 560:280 630:310 710:340 800:380 900:430 1000:470 1120:520 1250:580 1400:640 1600:720 1800:820 2000:920 2240:1000 2500:1100 2800:1250 3150:1350" },
            { "t", "24:x 30:41 40:48 50:54 65:66 80:75 100:91 120:104 140:122 160:134 180:146 200:166 225:180 250:196 280:218 315:240 355:268 400:294 450:330 500:360 560:400 630:450 710:500 800:560 900:620 1000:680 1120:780 1250:840 1400:960 1600:1050 1800:1200 2000:1350 2240:1500 2500:1650 2800:1900 3150:2100" },
            { "u", "3:18 6:23 10:28 18:33 24:41 30:48 40:60 50:70 65:87 80:102 100:124 120:144 140:170 160:190 180:210 200:236 225:258 250:284 280:315 315:350 355:390 400:435 450:490 500:540 560:600 630:660 710:740 800:840 900:940 1000:1050 1120:1150 1250:1300 1400:1450 1600:1600 1800:1850 2000:2000 2240:2300 2500:2500 2800:2900 3150:3200" },
            { "v", "14:x 18:39 24:47 30:55 40:68 50:81 65:102 80:120 100:146 120:172 140:202 160:228 180:252 200:284 225:310 250:340 280:385 315:425 355:475 400:530 450:595 500:660" },
            { "x", "3:20 6:28 10:34 14:40 18:45 24:54 30:64 40:80 50:97 65:122 80:146 100:178 120:210 140:248 160:280 180:310 200:350 225:385 250:425 280:475 315:525 355:590 400:660 450:740 500:820" },
            { "y", "18:x 24:63 30:75 40:94 50:114 65:144 80:174 100:214 120:254 140:300 160:340 180:380 200:425 225:470 250:520 280:580 315:650 355:730 400:820 450:920 500:1000" },
            { "z", "3:26 6:35 10:42 14:50 18:60 24:73 30:88 40:112 50:136 65:172 80:210 100:258 120:310 140:365 160:415 180:465 200:520 225:575 250:640 280:710 315:790 355:900 400:1000 450:1100 500:1250" },
            { "za", "3:32 6:42 10:52 14:64 18:77 24:98 30:118 40:148 50:180 65:226 80:274 100:335 120:400 140:470 160:535 180:600 200:670 225:740 250:820 280:920 315:1000 355:1150 400:1300 450:1450 500:1600" },
            { "zb", "3:40 6:50 10:67 14:90 18:108 24:136 30:160 40:200 50:242 65:300 80:360 100:445 120:525 140:620 160:700 180:780 200:880 225:960 250:1050 280:1200 315:1300 355:1500 400:1650 450:1850 500:2100" },
            { "zc", "3:60 6:80 10:97 14:130 18:150 24:188 30:218 40:274 50:325 65:405 80:480 100:585 120:690 140:800 160:900 180:1000 200:1150 225:1250 250:1350 280:1550 315:1700 355:1900 400:2100 450:2400 500:2600" } };

        // upper deviations ES of the holes J6, J7, J8 in um
        static readonly string[,] aJ = {
            { "J6", "3:2 6:5 10:5 18:6 30:8 50:10 80:13 120:16 180:18 250:22 315:25 400:29 500:33" },
            { "J7", "3:4 6:6 10:8 18:10 30:12 50:14 80:18 120:22 180:26 250:30 315:36 400:39 500:43" },
            { "J8", "3:6 6:10 10:12 18:15 30:20 50:24 80:28 120:34 180:41 250:47 315:55 400:60 500:66" } };

        public static void Init() { }

        // the value of the row for Nennmass, NaN when the row does not cover it
        static double Wert(string Zeile, double Nennmass)
        {
            foreach (string Paar in Zeile.Split(' '))
            {
                string[] T = Paar.Split(':');
                if (Nennmass <= double.Parse(T[0], CultureInfo.InvariantCulture))
                    return T[1] == "x" ? double.NaN : double.Parse(T[1], CultureInfo.InvariantCulture);
            }
            return double.NaN;
        }

        static double Suche(string[,] Tabelle, string Name, double Nennmass)
        {
            for (int i = 0; i < Tabelle.GetLength(0); i++)
                if (Tabelle[i, 0] == Name) return Wert(Tabelle[i, 1], Nennmass);
            return double.NaN;
        }

        // standard tolerance in um; Grad "01", "0", "1" .. "18"
        static double IT(string Grad, double Nennmass)
        {
            int g = Grad == "01" ? 0 : Grad == "0" ? 1 : int.Parse(Grad) + 1;
            int b = Array.FindIndex(aBereich, x => Nennmass <= x);
            if (g < 0 || g > 19 || b < 0) return double.NaN;
            string s = aIT[b].Split(' ')[g];
            return s == "x" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
        }

        // splits "H7" / "js6" into letters and grade; false when it is not of that form
        static bool Zerlege(string Passung, out string Buchstaben, out string Grad)
        {
            Passung = (Passung ?? "").Trim();
            int n = 0;
            while (n < Passung.Length && char.IsLetter(Passung[n])) n++;
            Buchstaben = Passung.Substring(0, n);
            Grad = Passung.Substring(n);
            return n > 0 && Grad.Length > 0 && Grad.Length <= 2 && (Grad == "01" || Grad[0] != '0' || Grad == "0")
                && int.TryParse(Grad, NumberStyles.None, CultureInfo.InvariantCulture, out int g) && g <= 18;
        }

        static int Ergebnis(double ObenUm, double UntenUm, out double Oben, out double Unten)
        {
            Oben = ObenUm / 1000;
            Unten = UntenUm / 1000;
            if (double.IsNaN(Oben) || double.IsNaN(Unten)) { Oben = Unten = 0; return 0; }
            return 1;
        }

        // shaft: Passung in lower case ("g6", "js6"); upper and lower deviation in mm; 1 = valid
        public static int Iso286Welle(double Nennmass, string Passung, out double Oben, out double Unten)
        {
            double es = double.NaN, ei = double.NaN;
            if (Nennmass > 0 && Zerlege(Passung, out string L, out string G) && L == L.ToLower())
            {
                double it = IT(G, Nennmass);
                int g = G.StartsWith("0") ? 0 : int.Parse(G);
                if (L == "js") { es = it / 2; ei = -it / 2; }
                else if (string.CompareOrdinal(L, "h") <= 0 && L.Length <= 2 && L != "j")
                {
                    es = Suche(aGrundAbmass, L, Nennmass);
                    ei = es - it;
                }
                else
                {
                    if (L == "j") ei = Suche(aGrundAbmass, "j" + G, Nennmass);
                    else if (L == "k") ei = g >= 4 && g <= 7 ? Suche(aGrundAbmass, "k", Nennmass) : Nennmass <= 3150 ? 0 : double.NaN;
                    else ei = Suche(aGrundAbmass, L, Nennmass);
                    es = ei + it;
                }
            }
            return Ergebnis(es, ei, out Oben, out Unten);
        }

        // hole: Passung in upper case ("H7", "JS7"); upper and lower deviation in mm; 1 = valid
        public static int Iso286Bohrung(double Nennmass, string Passung, out double Oben, out double Unten)
        {
            double ES = double.NaN, EI = double.NaN;
            if (Nennmass > 0 && Zerlege(Passung, out string L, out string G) && L == L.ToUpper())
            {
                double it = IT(G, Nennmass);
                int g = G.StartsWith("0") ? 0 : int.Parse(G);
                string l = L.ToLower();
                // delta = ITn - IT(n-1), for sizes over 3 up to 500 mm
                double Delta = Nennmass > 3 && Nennmass <= 500 && g >= 3 ? it - IT((g - 1).ToString(), Nennmass) : 0;
                double ei = Suche(aGrundAbmass, l, Nennmass);
                if (L == "JS") { ES = it / 2; EI = -it / 2; }
                else if (string.CompareOrdinal(l, "h") <= 0 && l.Length <= 2 && l != "j")
                {
                    EI = -Suche(aGrundAbmass, l, Nennmass);
                    ES = EI + it;
                }
                else
                {
                    if (L == "J") ES = Suche(aJ, L + G, Nennmass);
                    else if (L == "K") ES = g <= 8 ? -ei + Delta : Nennmass <= 3150 ? 0 : double.NaN;
                    else if (L == "M") ES = g <= 8 ? (Nennmass > 250 && Nennmass <= 315 && g == 6 ? -9 : -ei + Delta) : -ei;
                    else if (L == "N") ES = g <= 8 ? -ei + Delta : Nennmass > 3 ? 0 : -ei;
                    else ES = g <= 7 ? -ei + Delta : -ei;
                    EI = ES - it;
                }
            }
            return Ergebnis(ES, EI, out Oben, out Unten);
        }
    }
}
