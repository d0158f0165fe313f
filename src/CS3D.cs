/*
 * Declares a value struct of seven doubles and two Int32 fields, and an enum whose final EnumCount
 * member evaluates to eight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Media3D;


namespace _817_WPF {
	struct sCircle {
		public double x, y, r, s, g, Gx, Gy;
		public Int32 i, j;
	}
	public enum tKalibTyp
	{ ksAntastVonOben=0, ksAntastVonUnten, ksBohrungUnten, ksBohrungOben,
	  ksWelleVonOben, ksWelleVonUnten, ksBohrung, ksWelle,
	EnumCount };
}
