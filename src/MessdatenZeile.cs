/*
 * Represents one row of the measurement-data list: a file name and a timestamp, or, when IsFile is
 * false, a non-file entry whose name is shown without its extension. The read-only display
 * properties FileType, Extension, Time and Date derive their text from FileName, IsFile and DT,
 * and FileType takes localized label text from the measurement-data page shown in the main frame.
 * Two rows are equal when both DT and FileName match. CompareTo orders rows by DT with the newest
 * first, so a plain Sort on a list of rows gives a newest-first listing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Resources;
using System.Windows.Markup;
using System.Windows.Threading;
using System.IO;
using System.IO.Ports;
using WPFMessageBox;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Management;
using System.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using InTheHand.Windows.Forms;

namespace _817_WPF
{
    [Serializable]
    public class MessdatenZeile : IEquatable<MessdatenZeile>, IComparable<MessdatenZeile>
    {
        /// <summary>
        /// Defaults to true, so a row counts as a file unless a caller clears it.
        /// </summary>
        public bool IsFile = true;
        public string FileName;
        public DateTime DT;

        /// <summary>
        /// The type text comes from substrings of FileName, checked in the order RW, 2D, then
        /// Results or MW, so a name holding both RW and 2D gets the RW label; names without
        /// D.ShortPrjName or without any of these markers are shown unchanged.
        /// </summary>
        public string FileType
        {
            get
            {
                if (!IsFile)
                {
                    return System.IO.Path.GetFileNameWithoutExtension(FileName);
                }
                else if (FileName.IndexOf(D.ShortPrjName) >= 0)
                {
                    if (FileName.IndexOf("RW") >= 0)
                    {
                        // The extension test is case-insensitive: both report.txt and REPORT.TXT
                        // count as measured values, and any other extension counts as an image.
                        if (System.IO.Path.GetExtension(FileName).ToUpper() == ".TXT")
                        {
                            // The labels are read from App.AppWindow.MainFrame.Content cast to
                            // PageMenüMessdaten, so this getter expects that page to be the
                            // frame's content when it runs.
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtRechtwink.Content + " " + (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtMesswerte.Content;
                        }
                        else
                        {
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtRechtwink.Content + " " + (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtBild.Content;
                        }
                    }
                    else if (FileName.IndexOf("2D") >= 0)
                    {
                        if (System.IO.Path.GetExtension(FileName).ToUpper() == ".TXT")
                        {
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxt2D.Content + " " + (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtMesswerte.Content;
                        }
                        else
                        {
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxt2D.Content + " " + (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtBild.Content;
                        }
                    }
                    else if (FileName.IndexOf("Results") >= 0 || FileName.IndexOf("MW") >= 0)
                    {
                        if (System.IO.Path.GetExtension(FileName).ToUpper() == ".TXT")
                        {
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtMesswerte.Content.ToString();
                        }
                        else
                        {
                            return (App.AppWindow.MainFrame.Content as PageMenüMessdaten).LblTxtMesswerte.Content.ToString();
                        }
                    }
                    else return FileName;
                }
                else return FileName;
            }
            set
            {

            }
        }
        public string Extension
        {
            get
            {
                // For data.txt this yields txt; a name without an extension yields an empty
                // string.
                return System.IO.Path.GetExtension(FileName).TrimStart('.');
            }
            set
            {

            }
        }
        public string Time
        {
            get
            {
                if (!IsFile) return "";
                else if (DT == D.DtUndef || DT == D.DtNewest || DT == D.DtSecond) return "";
                else return DT.ToString("T").Substring(0, 5).TrimEnd(':');
            }
            set
            {

            }
        }
        public string Date
        {
            get
            {
                if (!IsFile) return "";
                if (DT == D.DtUndef || DT == D.DtNewest || DT == D.DtSecond) return "";
                else return D.DateStr(DT);
            }
            set
            {

            }
        }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            MessdatenZeile mdzObj = obj as MessdatenZeile;
            if (mdzObj == null) return false;
            else return Equals(mdzObj);
        }
        /// <summary>
        /// The arguments are reversed against DateTime's own comparison, so a later DT sorts first:
        /// a row from 10:00 compared with one from 09:00 returns a negative value.
        /// </summary>
        public int CompareTo(MessdatenZeile mdzCompare)
        {
            // A null value means that this object is greater.
            if (mdzCompare == null)
                return 1;

            else
                return mdzCompare.DT.CompareTo(this.DT);
        }
        /// <summary>
        /// Both the timestamp and the exact, case-sensitive file name must match; CompareTo returns
        /// 0 for an equal DT alone, so two different files with the same time sort as ties but are
        /// not equal.
        /// </summary>
        public bool Equals(MessdatenZeile other)
        {
            if (other == null) return false;
            return (this.DT.Equals(other.DT) && this.FileName == other.FileName);
        }
    }
}
