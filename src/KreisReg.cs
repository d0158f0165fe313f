/*
 * Fits circles to measured 2D points by converting each Messwert's raw X and Z to millimetres,
 * solving there, and scaling centre, radius, RMS and form back to raw units through one shared
 * result builder. There are three methods: an exact circle through three points, the algebraic
 * Taubin fit, and an iterative Levenberg-Marquardt refinement that starts from a circle given in
 * raw units. When a method returns early because there are too few points, the ref result is left
 * unchanged.
 */
using System;
using System.Collections.Generic;

// KreisReg and sCircle are internal (sCircle is internal in CS3D.cs); the tests fit circles directly
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("817_WPF.Tests")]

namespace _817_WPF
{
    // best-fit circle through 2D points (x = iValueX1Org, y = iValueZ1Org); methods return 0 on success.
    // Taubin and Levenberg-Marquardt after N. Chernov's circle fitting codes; computed in mm, results raw (10000 = 1 mm).
    // sCircle: x, y centre, r radius, s RMS of the radial deviations, g form deviation (max - min radial distance), i/j iterations
    internal class KreisReg
    {
        /// <summary>
        /// Raw units per millimetre, used for the conversion in both directions.
        /// </summary>
        const double Skala = 10000.0;

        static void Punkte(List<Messwert> pts, out double[] X, out double[] Y)
        {
            X = new double[pts.Count]; Y = new double[pts.Count];
            // X comes from the X value and Y from Z, both divided by Skala, so 20000 raw becomes
            // 2.0 mm.
            for (int i = 0; i < pts.Count; i++) { X[i] = pts[i].iValueX1Org / Skala; Y[i] = pts[i].iValueZ1Org / Skala; }
        }

        static double Sigma(double[] X, double[] Y, double a, double b, double r)
        {
            double sum = 0;
            // d is the signed radial residual: the distance from the centre minus the radius.
            for (int i = 0; i < X.Length; i++) { double d = Math.Sqrt((X[i] - a) * (X[i] - a) + (Y[i] - b) * (Y[i] - b)) - r; sum += d * d; }
            return Math.Sqrt(sum / X.Length);
        }

        static double Form(double[] X, double[] Y, double a, double b)
        {
            double min = double.MaxValue, max = double.MinValue;
            for (int i = 0; i < X.Length; i++)
            {
                double d = Math.Sqrt((X[i] - a) * (X[i] - a) + (Y[i] - b) * (Y[i] - b));
                // Form is the spread of the distances from the centre alone; the radius plays no
                // part.
                if (d < min) min = d; if (d > max) max = d;
            }
            return max - min;
        }

        static sCircle Ergebnis(double[] X, double[] Y, double a, double b, double r, int i, int j)
        {
            sCircle c = default(sCircle);
            // Centre and radius go back to raw units; the iteration counts are passed through
            // unchanged.
            c.x = a * Skala; c.y = b * Skala; c.r = r * Skala;
            c.s = Sigma(X, Y, a, b, r) * Skala;
            c.g = Form(X, Y, a, b) * Skala;
            c.i = i; c.j = j;
            return c;
        }

        // circle through exactly 3 points; 1 = not 3 points or on one line
        public int Circle3Punkte(List<Messwert> pts, ref sCircle erg)
        {
            if (pts.Count != 3) return 1;
            double[] X, Y;
            Punkte(pts, out X, out Y);
            // d is twice the determinant of the three points and is zero exactly when they lie on
            // one line, so near-zero values are rejected before dividing by d.
            double d = 2 * (X[0] * (Y[1] - Y[2]) + X[1] * (Y[2] - Y[0]) + X[2] * (Y[0] - Y[1]));
            if (Math.Abs(d) < 1e-12) return 1;
            double s0 = X[0] * X[0] + Y[0] * Y[0], s1 = X[1] * X[1] + Y[1] * Y[1], s2 = X[2] * X[2] + Y[2] * Y[2];
            // Example: points (0,0), (2,0) and (0,2) mm give d = 8 and s = 0, 4, 4, so a = 1, b =
            // 1 and r = 1.414 mm, stored as 10000, 10000 and about 14142 raw.
            double a = (s0 * (Y[1] - Y[2]) + s1 * (Y[2] - Y[0]) + s2 * (Y[0] - Y[1])) / d;
            double b = (s0 * (X[2] - X[1]) + s1 * (X[0] - X[2]) + s2 * (X[1] - X[0])) / d;
            double r = Math.Sqrt((X[0] - a) * (X[0] - a) + (Y[0] - b) * (Y[0] - b));
            // The fit is exact, so s is about 0; both iteration counts are 0.
            erg = Ergebnis(X, Y, a, b, r, 0, 0);
            return 0;
        }

        // algebraic fit (Taubin), also the start value for Levenberg-Marquardt
        public int CircleFitByTaubin(List<Messwert> pts, ref sCircle cir)
        {
            int n = pts.Count;
            if (n < 3) return 1;
            double[] X, Y;
            Punkte(pts, out X, out Y);
            double meanX = 0, meanY = 0;
            for (int i = 0; i < n; i++) { meanX += X[i]; meanY += Y[i]; }
            // Moments are taken about the centroid, so the centre found is relative to it and is
            // shifted back before the result is built.
            meanX /= n; meanY /= n;
            double Mxx = 0, Myy = 0, Mxy = 0, Mxz = 0, Myz = 0, Mzz = 0;
            for (int i = 0; i < n; i++)
            {
                double Xi = X[i] - meanX, Yi = Y[i] - meanY, Zi = Xi * Xi + Yi * Yi;
                Mxy += Xi * Yi; Mxx += Xi * Xi; Myy += Yi * Yi; Mxz += Xi * Zi; Myz += Yi * Zi; Mzz += Zi * Zi;
            }
            Mxx /= n; Myy /= n; Mxy /= n; Mxz /= n; Myz /= n; Mzz /= n;
            double Mz = Mxx + Myy, Cov_xy = Mxx * Myy - Mxy * Mxy, Var_z = Mzz - Mz * Mz;
            double A3 = 4 * Mz, A2 = -3 * Mz * Mz - Mzz;
            double A1 = Var_z * Mz + 4 * Cov_xy * Mz - Mxz * Mxz - Myz * Myz;
            double A0 = Mxz * (Mxz * Myy - Myz * Mxy) + Myz * (Myz * Mxx - Mxz * Mxy) - Var_z * Cov_xy;
            double A22 = A2 + A2, A33 = A3 + A3 + A3;
            double x = 0, y = A0;
            int iter;
            // Newton iteration for a root of the cubic A0 + A1 x + A2 x² + A3 x³, starting at x =
            // 0, where Dy is its derivative. It stops after 99 steps, when a step leaves x
            // unchanged, gives NaN or infinity, or fails to reduce |y|; the last improving x is
            // kept.
            for (iter = 0; iter < 99; iter++)
            {
                double Dy = A1 + x * (A22 + A33 * x);
                double xnew = x - y / Dy;
                if (xnew == x || double.IsNaN(xnew) || double.IsInfinity(xnew)) break;
                double ynew = A0 + xnew * (A1 + xnew * (A2 + xnew * A3));
                if (Math.Abs(ynew) >= Math.Abs(y)) break;
                x = xnew; y = ynew;
            }
            double DET = x * x - x * Mz + Cov_xy;
            // DET is the divisor of both centre formulas, so a zero value counts as failure.
            if (DET == 0) return 1;
            double Xc = (Mxz * (Myy - x) - Myz * Mxy) / DET / 2;
            double Yc = (Myz * (Mxx - x) - Mxz * Mxy) / DET / 2;
            // Adding Mz turns the centroid-relative centre into the radius; a negative radicand
            // gives NaN and is reported as failure.
            double r = Math.Sqrt(Xc * Xc + Yc * Yc + Mz);
            if (double.IsNaN(r)) return 1;
            // i is 0 and j holds the Newton step count.
            cir = Ergebnis(X, Y, Xc + meanX, Yc + meanY, r, 0, iter);
            return 0;
        }

        // geometric fit (Levenberg-Marquardt in the full (a,b,R) space); 1 = too many iterations, 2 = too many inner iterations, 3 = centre out of range
        public int CircleFitByLevenbergMarquardtFull(List<Messwert> pts, sCircle init, double LambdaIni, ref sCircle erg)
        {
            int n = pts.Count;
            if (n < 3) return 1;
            double[] X, Y;
            Punkte(pts, out X, out Y);
            double meanX = 0, meanY = 0;
            for (int i = 0; i < n; i++) { meanX += X[i]; meanY += Y[i]; }
            meanX /= n; meanY /= n;

            const int IterMAX = 99;
            const double factorUp = 10, factorDown = 0.04, ParLimit = 1e6, epsilon = 3e-8;
            double aOld, bOld, rOld, sOld;
            // The start circle is given in raw units and is converted to millimetres like the
            // points.
            double na = init.x / Skala, nb = init.y / Skala, nr = init.r / Skala;
            double ns = Sigma(X, Y, na, nb, nr);
            double lambda = LambdaIni;
            int iter = 0, inner = 0, code = 0;
            while (true)
            {
                // Each outer pass starts from the last accepted circle, and the result is always
                // built from these saved values, so a rejected trial never reaches erg.
                aOld = na; bOld = nb; rOld = nr; sOld = ns;
                if (++iter > IterMAX) { code = 1; break; }
                double Mu = 0, Mv = 0, Muu = 0, Mvv = 0, Muv = 0, Mr = 0;
                for (int i = 0; i < n; i++)
                {
                    double dx = X[i] - aOld, dy = Y[i] - bOld, ri = Math.Sqrt(dx * dx + dy * dy);
                    // u and v are the unit vector from the centre to each point; their averages
                    // build the normal equations.
                    double u = dx / ri, v = dy / ri;
                    Mu += u; Mv += v; Muu += u * u; Mvv += v * v; Muv += u * v; Mr += ri;
                }
                Mu /= n; Mv /= n; Muu /= n; Mvv /= n; Muv /= n; Mr /= n;
                // F1 to F3 are the gradient of the squared-distance objective at the current
                // circle.
                double F1 = aOld + rOld * Mu - meanX, F2 = bOld + rOld * Mv - meanY, F3 = rOld - Mr;
                bool fertig = false, weiter = false;
                while (!fertig && !weiter)
                {
                    // The damped normal matrix (moments plus lambda on the diagonal) is
                    // Cholesky-factored into G, then forward and back substitution give the step
                    // dX, dY, dR.
                    double UUl = Muu + lambda, VVl = Mvv + lambda, Nl = 1 + lambda;
                    double G11 = Math.Sqrt(UUl), G12 = Muv / G11, G13 = Mu / G11;
                    double G22 = Math.Sqrt(VVl - G12 * G12), G23 = (Mv - G12 * G13) / G22;
                    double G33 = Math.Sqrt(Nl - G13 * G13 - G23 * G23);
                    double D1 = F1 / G11, D2 = (F2 - G12 * D1) / G22, D3 = (F3 - G13 * D1 - G23 * D2) / G33;
                    double dR = D3 / G33, dY = (D2 - G23 * dR) / G22, dX = (D1 - G12 * dY - G13 * dR) / G11;
                    // Converged when the step size relative to 1 + radius drops below epsilon;
                    // code stays 0 and the circle before this step is returned.
                    if ((Math.Abs(dR) + Math.Abs(dX) + Math.Abs(dY)) / (1 + rOld) < epsilon) { fertig = true; break; }
                    na = aOld - dX; nb = bOld - dY;
                    // A centre beyond ParLimit mm ends the fit with code 3; erg still receives the
                    // last accepted circle.
                    if (Math.Abs(na) > ParLimit || Math.Abs(nb) > ParLimit) { code = 3; fertig = true; break; }
                    nr = rOld - dR;
                    if (nr <= 0)
                    {
                        // A non-positive radius is rejected: damping rises tenfold and the step is
                        // recomputed from the same circle.
                        lambda *= factorUp;
                        if (++inner > IterMAX) { code = 2; fertig = true; }
                        continue;
                    }
                    ns = Sigma(X, Y, na, nb, nr);
                    // A trial that lowers the RMS is accepted and damping is multiplied by 0.04;
                    // otherwise damping rises tenfold and the trial is repeated. Inner failures
                    // are counted across all outer passes, and more than 99 end the fit with code
                    // 2.
                    if (ns < sOld) { lambda *= factorDown; weiter = true; }
                    else
                    {
                        if (++inner > IterMAX) { code = 2; fertig = true; break; }
                        lambda *= factorUp;
                    }
                }
                if (fertig) break;
            }
            // iter and inner become i and j of the result.
            erg = Ergebnis(X, Y, aOld, bOld, rOld, iter, inner);
            return code;
        }
    }
}
