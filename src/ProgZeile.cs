/*
 * Represents one row of a program list: a file name plus a timestamp, shown through derived
 * strings for the name, extension, time and date. Rows sort newest first by timestamp, and two
 * rows are equal only when both timestamp and file name match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace _817_WPF
{
 [Serializable]
 public  class ProgZeile : IEquatable<ProgZeile>, IComparable<ProgZeile>
 {
  public String FileName { get; set; }   // Properties, damit die DataGrid Spalten sie binden koennen
  public DateTime DT { get; set; }
  public string ProgName
  {
   get
   {
    // Passing an empty extension leaves a trailing dot, which the next line drops. For example,
    // "abcdefghijklmnop.x" becomes "abcdefghijklmnop".
    string progname = System.IO.Path.ChangeExtension(FileName, "");
    progname = progname.Remove(progname.Length - 1);
    // With a defined DT and a timestamped file name, the trailing 12 characters are cut as well,
    // so the example above becomes "abcd".
    if (DT != D.DtUndef && FNameHasDT) progname = progname.Remove(progname.Length - 12);
    return progname;
   }
   // The setter stores the whole value as FileName, extension included.
   set { FileName = value; }
  }
  public string Extension
  {
   get
   {
    string Extension = System.IO.Path.GetExtension(FileName);
    if (Extension != "") Extension = Extension.Remove(0, 1);
    return Extension;
   }
   set { }
  }
  public string Time
  {
   get
   {
    // The two sentinel timestamps show as blank cells.
    if (DT == D.DtUndef || DT == D.DtNewest) return "";
    else return DT.ToString("T").Substring(0, 5).TrimEnd(':');
   }
   set { }
  }
  public string Date
  {
   get
   {
    if (DT == D.DtUndef || DT == D.DtNewest) return "";
    else return DT.ToString("d");
   }
   set { }
  }

  public override bool Equals(Object obj)
  {
   if (obj == null) return false;
   ProgZeile mdzObj = obj as ProgZeile;
   if (mdzObj == null) return false;
   else return Equals(mdzObj);
  }

  //IComparable<ProgZeile>
  public int CompareTo(ProgZeile mdzCompare)
  {
   //compare dt instead of filename here(!!)
   if (mdzCompare == null) return 1;
   else return mdzCompare.DT.CompareTo(DT);
  }

  //IEquatable<ProgZeile>
  public bool Equals(ProgZeile other)
  {
   if (other == null) return false;
   else return this.DT.Equals(other.DT) && this.FileName == other.FileName;
  }
  /// <summary>
  /// Only the ProgName getter reads this flag.
  /// </summary>
  public bool FNameHasDT = false;


 }
}
