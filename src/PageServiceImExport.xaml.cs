/*
 * Backs a WPF page that moves correction tables, calibration files, reference values and log files
 * between the program's data folders and a chosen USB drive, and clears some of them. Eight toggle
 * buttons each flip a shared flag, and the Export, Import and Delete handlers walk those flags in
 * a fixed order and call the matching routine. The selected drive is the shared index D.UsbIdx,
 * used both in D.LstUsbDriveNames for the button label and in D.LstUsbDrives for file paths. Every
 * routine reports its result as a coloured line in TextBlockInfo, which ShowHeaderInfo opens and
 * the close handlers collapse again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace _817_WPF
{
    public partial class PageServiceImExport : Page
    {

        /// <summary>
        /// Reads the drive list right after D.StartUsbDriveControl, so the first drive label and
        /// the Export/Import enablement reflect the list at that moment.
        /// </summary>
        public PageServiceImExport()
        {
            InitializeComponent();

            CanvasWerkzeug.Visibility = Visibility.Hidden;

            // Each toggle button is paired with the flag that its click handler flips and that the
            // Export, Import and Delete handlers later read.
            D.SetOkButton(ButtonImpExpReferenzwerte, D.ImpExpReferenzwerte);
            D.SetOkButton(ButtonImpExpZKorrwerte, D.ImpExpZKorrwerte);
            D.SetOkButton(ButtonImpExpXKorrwerte, D.ImpExpXKorrwerte);
            D.SetOkButton(ButtonImpExpKalibriermessung, D.ImpExpKalibriermessung);
            D.SetOkButton(ButtonImpExpLogDauerlauf, D.ImpExpLogDauerlauf);
            D.SetOkButton(ButtonImpExpLogBatt, D.ImpExpLogBatt);
            D.SetOkButton(ButtonImpExpLogDauermess, D.ImpExpLogDauermess);
            D.SetOkButton(ButtonImpExpLogTemp, D.ImpExpLogTemp);

            // Only the left margin changes, to 10; the other three sides keep their values from
            // the markup.
            CanvasHeader.Margin = new Thickness(10, CanvasHeader.Margin.Top, CanvasHeader.Margin.Right, CanvasHeader.Margin.Bottom);

            D.StartUsbDriveControl();
            GetAndShowUsbDrives();

            DM.AddNextAction(DM.tAction.aGetCalibDate);
        }

        /// <summary>
        /// Ends with the same three steps as ButtonCloseInfo_Click, so the page always opens with
        /// the 53-high header and no messages.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, 0);

            CanvasHeader.Height = 53.0;
            TextBlockInfo.Inlines.Clear();
            ButtonCloseInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Does the same as CloseOk: either way the drive control started in the constructor is
        /// ended.
        /// </summary>
        public void CloseCancel() //abort
        {
            D.EndUsbDriveControl();
        }

        public void CloseOk()
        {
            D.EndUsbDriveControl();
        }

        /// <summary>
        /// Goes through GetAndShowUsbDrives, so any change in drive count also moves the selection
        /// back to the first drive.
        /// </summary>
        public void UsbCountChanged()
        {
            GetAndShowUsbDrives();
        }

        /// <summary>
        /// Always resets the selection to index 0; with no drives the label becomes "USB ?" and
        /// EnabButtons disables Export and Import.
        /// </summary>
        private void GetAndShowUsbDrives()
        {
            D.UsbIdx = 0;
            if (D.LstUsbDriveNames.Count > 0)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            }
            else
            {
                ButtonPort.Content = "USB ?";
            }

            EnabButtons();
        }

        /// <summary>
        /// Re-reads the list, which resets the index, then puts the old index back and checks that
        /// it is still in range. Example: three drives with index 2 selected and one unplugged
        /// gives count 2; 2 &lt; 2 fails, the label shows "USB ?" and the Export or Import handler
        /// returns without doing anything.
        /// </summary>
        private bool CtrlUsb()
        {
            int OldIdx = D.UsbIdx;
            GetAndShowUsbDrives();
            D.UsbIdx = OldIdx;
            if (D.LstUsbDriveNames.Count > 0 && D.UsbIdx < D.LstUsbDriveNames.Count)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
                return true;
            }
            else
            {
                ButtonPort.Content = "USB ?";
                return false;
            }
        }

        /// <summary>
        /// Depends only on whether any drive is listed, not on whether D.UsbIdx is in range;
        /// CtrlUsb covers that case at click time.
        /// </summary>
        public void EnabButtons()
        {
            if (D.LstUsbDriveNames.Count > 0)
            {
                ButtonExport.IsEnabled = true;
                ButtonImport.IsEnabled = true;
            }
            else
            {
                ButtonExport.IsEnabled = false;
                ButtonImport.IsEnabled = false;
            }
        }

        /// <summary>
        /// Callers end each message with "\n", so every call adds one coloured line to the info
        /// panel.
        /// </summary>
        public void TextBlockInfoAdd(Brush Color, String s)
        {
            TextBlockInfo.Inlines.Add(new Run(s) { Foreground = Color });
        }

        /// <summary>
        /// Only forwards; the file holds whatever DM.LstZKorr[0] contains when this is called.
        /// </summary>
        public void ListReadedZCorrFacts()
        {
            ExportZCorrTxtData();
        }

        public void ListReadedXCorrFacts()
        {
            ExportXCorrTxtData();
        }

        public void ImportBinData(bool Kalib)
        {
        }

        /// <summary>
        /// Writes the layout that ImportZCorrTxtData parses: a "Machine Pos 0" line, a blank line,
        /// the "Reference" column header, then one tab-separated row per entry. The labels must
        /// stay identical to the strings the importer compares against.
        /// </summary>
        public void ExportZCorrTxtData()
        {
            char[] SepChar = new char[1] { ' ' };

            string sLine;
            string sFilename = D.ZKorrFactExpFileName;
            // The name goes in by ref, so the name reported at the end is whatever
            // CreateExportFile left in sFilename.
            StreamWriter file = D.CreateExportFile(ref sFilename, D.sDateKorr, "Z-Correction-Table");

            // The raw machine position of the first entry is used; an empty table writes 0, and
            // ImportZCorrTxtData treats a 0 there as a format error.
            sLine = "Machine Pos 0" + "\t" + (DM.LstZKorr[0].Count > 0 ? DM.LstZKorr[0][0].iMaschinenPosRoh : 0).ToString();
            file.WriteLine(sLine);
            file.WriteLine("");

            sLine = "Reference" + "\t" + "Correction";
            file.WriteLine(sLine);

            for (int i = 0; i < DM.LstZKorr[0].Count; i++)
            {
                // Reference and correction are written as the entries' unit strings, which the
                // importer assigns back unchanged; a tab inside either string would shift the
                // columns on import.
                sLine = DM.LstZKorr[0][i].RefValInUnitStr + "\t"
                        + DM.LstZKorr[0][i].KorrValInUnitStr;

                file.WriteLine(sLine);
            }

            file.Close();

            TextBlockInfoAdd(Brushes.Black, "- " + sFilename + "\n");
        }


        /// <summary>
        /// Same layout as the Z export, but the column header is "Position", which is the string
        /// ImportXCorrTxtData looks for.
        /// </summary>
        public void ExportXCorrTxtData()
        {
            char[] SepChar = new char[1] { ' ' };

            string sLine;
            string sFilename = D.XKorrFactExpFileName;
            StreamWriter file = D.CreateExportFile(ref sFilename, D.sDateKorr, "X-Correction-Table");

            sLine = "Machine Pos 0" + "\t" + (DM.LstXKorrektur[0].Count > 0 ? DM.LstXKorrektur[0][0].iMaschinenPosRoh : 0).ToString();
            file.WriteLine(sLine);
            file.WriteLine("");

            sLine = "Position" + "\t" + "Correction";
            file.WriteLine(sLine);

            for (int i = 0; i < DM.LstXKorrektur[0].Count; i++)
            {
                sLine = DM.LstXKorrektur[0][i].MaschPosInUnitStr + "\t"
                        + DM.LstXKorrektur[0][i].KorrValInUnitStr;

                file.WriteLine(sLine);
            }

            file.Close();

            TextBlockInfoAdd(Brushes.Black, "- " + sFilename + "\n");
        }

        /// <summary>
        /// Loads the newest matching Z table from the selected drive into DM.LstZKorr[0] and sends
        /// it only if the file had a nonzero "Machine Pos 0" and a "Reference" header; otherwise
        /// the previous list is put back.
        /// </summary>
        public void ImportZCorrTxtData()
        {
            char[] SepChar = new char[1] { ' ' };
            string sLine;
            DateTime FileWriteTime;
            DateTime ActFileWriteTime = new DateTime(2000, 1, 01, 1, 12, 0);
            Int32 iMachinePos0FromFile = 0;
            bool HeaderFound = false;
            // Pattern: file name, article number, serial number, any suffix, ".TXT". Example:
            // article number 1234567 with format "000000_000" gives "001234_567", and serial 42
            // gives "00000042".
            string sTargetfilename = D.ZKorrFactExpFileName + "-" + D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000_000") + "-" + D.SerialNo.ToString("00000000") + "*.TXT";
            // Only the top folder of the selected drive is searched, and the path is formed from
            // D.LstUsbDrives at the index CtrlUsb has just checked.
            string[] sFilenames = Directory.GetFiles(D.LstUsbDrives[D.UsbIdx], sTargetfilename, SearchOption.TopDirectoryOnly);
            int iLatest = 0;

            if (sFilenames.Length == 0)
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNichtGefunden.Content + " " + sTargetfilename + "\n");
            }
            else
            {
                // With one match the loop is skipped and index 0 is used. With several, the one
                // with the latest write time wins; a file written before the fixed start time
                // never replaces index 0.
                if (sFilenames.Length > 1)
                {
                    for (int i = 0; i < sFilenames.Length; i++)
                    {
                        FileWriteTime = File.GetLastWriteTime(sFilenames[i]);
                        if (FileWriteTime > ActFileWriteTime)
                        {
                            ActFileWriteTime = FileWriteTime;
                            iLatest = i;
                        }
                    }
                }
                StreamReader file = new StreamReader(sFilenames[iLatest]);
                // The copy is taken before clearing so that a failed parse can put the old table
                // back whole.
                List<ZKorrZeile> LstAlt = new List<ZKorrZeile>(DM.LstZKorr[0]);   // bleibt bei Formatfehler
                DM.LstZKorr[0].Clear();
                while ((sLine = file.ReadLine()) != null)
                {
                    // Empty fields are dropped, so "Machine Pos 0\t\t123" still gives two fields.
                    // Blank lines and single-field lines are skipped by the length check.
                    string[] StrValArr = sLine.Split((new char[] { '\t' }), StringSplitOptions.RemoveEmptyEntries);
                    if (StrValArr.Length > 1)
                    {
                        if (StrValArr[0] == "Machine Pos 0")
                        {
                            int.TryParse(StrValArr[1], out iMachinePos0FromFile);   // keine Zahl: 0, also Formatfehler
                        }
                        else if (StrValArr[0] == "Reference")
                        {
                            HeaderFound = true;
                        }
                        else if ((iMachinePos0FromFile != 0) && HeaderFound)
                        {
                            ZKorrZeile ZLine = new ZKorrZeile();
                            {
                                ZLine.RefValInUnitStr = StrValArr[0];
                                ZLine.KorrValInUnitStr = StrValArr[1];
                                // The raw position is the file's position 0 offset by the entry's
                                // iMessValRoh, read after both strings have been assigned.
                                ZLine.iMaschinenPosRoh = iMachinePos0FromFile + ZLine.iMessValRoh;
                                DM.LstZKorr[0].Add(ZLine);
                            };
                        }

                    }
                }
                file.Close();

                // A file with both header lines but no data rows still passes and sends an empty
                // table.
                if ((iMachinePos0FromFile != 0) && HeaderFound)
                {
                    // "d" is the short date pattern of the current culture.
                    D.sDateKorr = System.DateTime.Now.ToString("d");
                    DM.SendZKorrData(false);
                    TextBlockInfoAdd(Brushes.Black, "- " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
                else
                {
                    // The saved copy replaces the list object held at index 0, rather than
                    // refilling the cleared one.
                    DM.LstZKorr[0] = LstAlt;
                    TextBlockInfoAdd(Brushes.Red, "- " + LblTxtFormatFehler.Content + " " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
            }
        }

        /// <summary>
        /// Works like ImportZCorrTxtData but looks for the "Position" header, and rows take only
        /// the two strings. The position value serves only as a validity check, and D.sDateKorr is
        /// not updated.
        /// </summary>
        public void ImportXCorrTxtData()
        {
            char[] SepChar = new char[1] { ' ' };
            string sLine;
            DateTime FileWriteTime;
            DateTime ActFileWriteTime = new DateTime(2000, 1, 01, 1, 12, 0);
            Int32 iMachinePos0FromFile = 0;
            bool HeaderFound = false;
            string sTargetfilename = D.XKorrFactExpFileName + "-" + D.aArticleNo[(int)D.ArticleNo].uiNumber.ToString("000000_000") + "-" + D.SerialNo.ToString("00000000") + "*.TXT";
            string[] sFilenames = Directory.GetFiles(D.LstUsbDrives[D.UsbIdx], sTargetfilename, SearchOption.TopDirectoryOnly);
            int iLatest = 0;

            if (sFilenames.Length == 0)
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNichtGefunden.Content + " " + sTargetfilename + "\n");
            }
            else
            {
                if (sFilenames.Length > 1)
                {
                    for (int i = 0; i < sFilenames.Length; i++)
                    {
                        FileWriteTime = File.GetLastWriteTime(sFilenames[i]);
                        if (FileWriteTime > ActFileWriteTime)
                        {
                            ActFileWriteTime = FileWriteTime;
                            iLatest = i;
                        }
                    }
                }
                StreamReader file = new StreamReader(sFilenames[iLatest]);
                List<XKorrZeile> LstAlt = new List<XKorrZeile>(DM.LstXKorrektur[0]);   // bleibt bei Formatfehler
                DM.LstXKorrektur[0].Clear();
                while ((sLine = file.ReadLine()) != null)
                {
                    string[] StrValArr = sLine.Split((new char[] { '\t' }), StringSplitOptions.RemoveEmptyEntries);
                    if (StrValArr.Length > 1)
                    {
                        if (StrValArr[0] == "Machine Pos 0")
                        {
                            int.TryParse(StrValArr[1], out iMachinePos0FromFile);   // keine Zahl: 0, also Formatfehler
                        }
                        else if (StrValArr[0] == "Position")
                        {
                            HeaderFound = true;
                        }
                        else if ((iMachinePos0FromFile != 0) && HeaderFound)
                        {
                            XKorrZeile XLine = new XKorrZeile();
                            {
                                XLine.MaschPosInUnitStr = StrValArr[0];
                                XLine.KorrValInUnitStr = StrValArr[1];
                                DM.LstXKorrektur[0].Add(XLine);
                            };
                        }
                    }
                }
                file.Close();

                if ((iMachinePos0FromFile != 0) && HeaderFound)
                {
                    DM.SendXKorrData(false);
                    TextBlockInfoAdd(Brushes.Black, "- " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
                else
                {
                    DM.LstXKorrektur[0] = LstAlt;
                    TextBlockInfoAdd(Brushes.Red, "- " + LblTxtFormatFehler.Content + " " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
            }
        }

        /// <summary>
        /// Copies the local calibration text file to the drive under a name built from its own
        /// "Date:" line. It returns false, and copies nothing, when the file is missing or has no
        /// such line; ButtonExport_Click then shows the red message.
        /// </summary>
        public bool ExportKalibTxtData(bool wh)
        {
            char[] SepChar = new char[1] { ' ' };
            string sLine;
            DateTime KalibDate = DateTime.MinValue;
            bool DateFound = false;
            string[] sDateiFilename;
            string sDataPath = D.CommonDataPath;

            // The pattern has no wildcard, so at most one file matches and only index 0 is used.
            if (wh)
                sDateiFilename = Directory.GetFiles(sDataPath, D.KalibWhFileName + ".txt", SearchOption.TopDirectoryOnly);
            else
                sDateiFilename = Directory.GetFiles(sDataPath, D.KalibFileName + ".txt", SearchOption.TopDirectoryOnly);

            if (sDateiFilename.Length != 0)
            {
                /*Get Date and Time from Kalibfile*/
                StreamReader file = new StreamReader(sDateiFilename[0]);

                // Stops at the first "Date:" line that has a value; later lines are not read.
                while ((sLine = file.ReadLine()) != null)
                {
                    string[] StrValArr = sLine.Split((new char[] { '\t' }), StringSplitOptions.RemoveEmptyEntries);
                    if (StrValArr.Length > 1)
                    {
                        if (StrValArr[0] == "Date:")
                        {
                            KalibDate = D.DateStrToDate(StrValArr[1]);
                            DateFound = true;
                            break;
                        }
                    }
                }
                file.Close();
            }

            if (DateFound)
            {
                string Filename;
                if (wh)
                    Filename = D.KalibWhFileName;
                else
                    Filename = D.KalibFileName;

                Filename = D.ExportFileName(Filename, KalibDate);
                // The target path is the drive entry joined directly to the file name, so entries
                // in D.LstUsbDrives must end with a path separator. An existing file is
                // overwritten.
                File.Copy(sDateiFilename[0], D.LstUsbDrives[D.UsbIdx] + Filename, true);
                TextBlockInfoAdd(Brushes.Black, "- " + Filename + "\n");

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception gives false. If the text file cannot be deleted, the binary file is not
        /// tried. File.Delete does not throw for a file that does not exist, so missing files still
        /// give true.
        /// </summary>
        public bool DeleteKalibData()
        {
            try
            {
                File.Delete(D.CommonDataPath + "\\" + D.KalibFileName + ".TXT");
                File.Delete(D.KalibBinFileName);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the correction imports, the pattern has no article or serial number. The newest
        /// match overwrites Referenzwerte.TXT in the common data folder, and a copy failure is
        /// shown in red instead of being thrown.
        /// </summary>
        public void ImportRefwerte()
        {
            char[] SepChar = new char[1] { ' ' };
            DateTime FileWriteTime;
            DateTime ActFileWriteTime = new DateTime(2000, 1, 01, 1, 12, 0);
            string sTargetfilename = "Referenzwerte*.TXT";
             string[] sFilenames = Directory.GetFiles(D.LstUsbDrives[D.UsbIdx], sTargetfilename, SearchOption.TopDirectoryOnly);
            int iLatest = 0;

            if (sFilenames.Length == 0)
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNichtGefunden.Content + " " + sTargetfilename + "\n");
            }
            else
            {
                if (sFilenames.Length > 1)
                {
                    for (int i = 0; i < sFilenames.Length; i++)
                    {
                        FileWriteTime = File.GetLastWriteTime(sFilenames[i]);
                        if (FileWriteTime > ActFileWriteTime)
                        {
                            ActFileWriteTime = FileWriteTime;
                            iLatest = i;
                        }
                    }
                }
                try
                {
                   File.Copy(sFilenames[iLatest], D.CommonDataPath + "\\Referenzwerte.TXT", true);
                    TextBlockInfoAdd(Brushes.Black, "- " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
                catch
                {
                    TextBlockInfoAdd(Brushes.Red, "- ERROR COPY " + Path.GetFileName(sFilenames[iLatest]) + "\n");
                }
            }
        }

        /// <summary>
        /// Writes D.LstMesswerte from the last entry to the first, one sValue1 per line, to a file
        /// named with the serial number and the current time.
        /// </summary>
        private void ExportMesswertliste()
        {
            char[] SepChar = new char[1] { ' ' };

            string LineStr;
            string Filename;
            Filename = "MesswertListe-" + D.SerialNo.ToString("00000000") + "-" + D.DateTimeFileStr(DateTime.Now) + ".TXT";
            StreamWriter Messwertliste = new StreamWriter(D.LstUsbDrives[D.UsbIdx] + Filename);
            for (int i = D.LstMesswerte.Count - 1; i >= 0; i--)
            {
                LineStr = D.LstMesswerte[i].sValue1;

                Messwertliste.WriteLine(LineStr);
            }
            Messwertliste.Close();
            TextBlockInfoAdd(Brushes.Black, "- " + Filename + "\n");
        }

        /// <summary>
        /// The flag is passed by ref, so the shared flag itself is flipped and later visits to the
        /// page see the new state.
        /// </summary>
        private void ButtonImpExpReferenzwerte_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpReferenzwerte, ref D.ImpExpReferenzwerte);
        }

        private void ButtonImpExpZKorrwerte_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpZKorrwerte, ref D.ImpExpZKorrwerte);
        }

        private void ButtonImpExpXKorrwerte_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpXKorrwerte, ref D.ImpExpXKorrwerte);
        }

        private void ButtonImpExpKalibriermessung_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpKalibriermessung, ref D.ImpExpKalibriermessung);
        }

        private void ButtonImpExpLogDauerlauf_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpLogDauerlauf, ref D.ImpExpLogDauerlauf);
        }

        private void ButtonImpExpLogBatt_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpLogBatt, ref D.ImpExpLogBatt);
        }

        private void ButtonImpExpLogDauermess_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpLogDauermess, ref D.ImpExpLogDauermess);
        }

        private void ButtonImpExpLogTemp_Click(object sender, RoutedEventArgs e)
        {
            D.ToggleOkButton(ButtonImpExpLogTemp, ref D.ImpExpLogTemp);
        }

        /// <summary>
        /// Cycles through the drives with wrap-around. Example: with three drives, index 2 becomes
        /// 3 and wraps to 0. With no drives the index stays 0 and the label is left as it was.
        /// </summary>
        private void ButtonPort_Click(object sender, RoutedEventArgs e)
        {
            D.UsbIdx++;
            if (D.UsbIdx >= D.LstUsbDriveNames.Count)
                D.UsbIdx = 0;
            if (D.LstUsbDriveNames.Count > 0)
            {
                ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            }
            EnabButtons();

        }

        /// <summary>
        /// Enlarges the header from 53 to 453 to show the panel, and clears the previous run's
        /// messages so each action lists only its own results.
        /// </summary>
        private void ShowHeaderInfo(string Title)
        {
            CanvasHeader.Height = 453.0;
            TextBlockInfo.Inlines.Clear();
            TextBlockInfoAdd(Brushes.Black, Title + "\n");
            ButtonCloseInfo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Re-checks the drive first, then handles the categories in a fixed order, each adding its
        /// own line.
        /// </summary>
        private void ButtonExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CtrlUsb())
                return;

            ShowHeaderInfo(LblTxtDateienExportiert.Content.ToString());

            // Reference values are not exported; the flag only adds a red note.
            if (D.ImpExpReferenzwerte)
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNoRefExp.Content + "\n");
            }

            if (D.ImpExpZKorrwerte)
            {
                // The Z table is not written in this handler; two actions are queued instead, the
                // second with the single parameter byte 0.
                DM.AddNextAction(DM.tAction.aMeasureOff);
                DM.AddNextParamAction(DM.tAction.aGetAllZCorrFacts, new byte[] { 0 }, 1);
            }

            if (D.ImpExpXKorrwerte)
            {
                // If the X table has not been read yet, the list is cleared and a read is queued;
                // otherwise the file is written right away from the list in memory.
                if (!DM.XKorrReaded)
                {
                    DM.LstXKorrektur[0].Clear();
                    DM.AddNextParamAction(DM.tAction.aGetAllXCorrFacts, new byte[] { 0, 0 }, 2);
                }
                else
                {
                    ExportXCorrTxtData();
                }
            }

            if (D.ImpExpKalibriermessung)
            {
                // Only the non-wh calibration file is exported here.
                bool ExpOk = ExportKalibTxtData(false);
                if (!ExpOk)
                    TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNoKalibmessung.Content + "\n");
            }

            if (D.ImpExpLogDauerlauf)
            {
                ExportLogFile(D.LogDauerlaufFileName, D.sDateLogDauermess, LblLogDauerlauf.Content.ToString());
            }

            if (D.ImpExpLogBatt)
            {
                ExportLogFile(D.LogBattFileName, D.sDateLogBatt, LblLogBatt.Content.ToString());
            }

            if (D.ImpExpLogDauermess)
            {
                ExportLogFile(D.LogDauermessFileName, D.sDateLogDauermess, LblLogDauermess.Content.ToString());
            }

            if (D.ImpExpLogTemp)
            {
                ExportLogFile(D.LogTempFileName, D.sDateLogTemp, LblLogTemp.Content.ToString());
            }
        }

        /// <summary>
        /// Copies LogDataPath\&lt;name&gt;.TXT to the drive under a name from D.ExportFileName with
        /// the given date string, overwriting any existing file. A missing source gives a red "not
        /// found" line with the category label. ButtonExport_Click does not use the returned value.
        /// </summary>
        private bool ExportLogFile(string FileName, string sDate, string Kind)
        {
            string sLogFilepath = D.LogDataPath + "\\" + FileName + ".TXT";
            if (File.Exists(sLogFilepath))
            {
                string Filename = D.ExportFileName(FileName, sDate);
                File.Copy(sLogFilepath, D.LstUsbDrives[D.UsbIdx] + Filename, true);
                TextBlockInfoAdd(Brushes.Black, "- " + Filename + "\n");
                return true;
            }
            else
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNichtGefunden.Content + " " + Kind + "\n");
                return false;
            }

        }

        /// <summary>
        /// Only reference values and the Z and X tables can be imported; the other selected
        /// categories each get a red "not possible" line.
        /// </summary>
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            if (!CtrlUsb())
                return;

            ShowHeaderInfo(LblTxtDateienImportiert.Content.ToString());
            if (D.ImpExpReferenzwerte)
            {
                ImportRefwerte();
            }

            if (D.ImpExpZKorrwerte)
            {
                ImportZCorrTxtData();
            }

            if (D.ImpExpXKorrwerte)
            {
                ImportXCorrTxtData();
            }

            if (D.ImpExpKalibriermessung)
            {
                TextBlockInfoAdd(Brushes.Red, "- " + LblTxtNoKalibImp.Content + "\n");
            }

            if (D.ImpExpLogDauerlauf)
            {
                TextBlockAddNoImport(LblLogDauerlauf.Content.ToString());
            }

            if (D.ImpExpLogBatt)
            {
                TextBlockAddNoImport(LblLogBatt.Content.ToString());
            }

            if (D.ImpExpLogDauermess)
            {
                TextBlockAddNoImport(LblLogDauermess.Content.ToString());
            }

            if (D.ImpExpLogTemp)
            {
                TextBlockAddNoImport(LblLogTemp.Content.ToString());
            }
        }

        /// <summary>
        /// Builds "- &lt;import label&gt; &lt;category&gt; &lt;not possible label&gt;" from the
        /// translated label texts.
        /// </summary>
        private void TextBlockAddNoImport(string sImport)
        {
            TextBlockInfoAdd(Brushes.Red, "- " + LblTxtImport.Content + " " + sImport + " " + LblTxtNotPossible.Content + "\n");
        }

        /// <summary>
        /// Unlike Export and Import, this does not call CtrlUsb, since it uses no drive path. Log
        /// categories are not handled here.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            ShowHeaderInfo(LblTxtDateienGelöscht.Content.ToString());
            if (D.ImpExpReferenzwerte)
            {
                // A line is shown only when the delete succeeds; an exception leaves no line.
                try
                {
                    File.Delete(D.CommonDataPath + "\\Referenzwerte.TXT");
                    TextBlockInfoAdd(Brushes.Black, "- " + LblRefWerte.Content + "\n");
                }
                catch
                {

                }
            }

            if (D.ImpExpZKorrwerte)
            {
                // The correction date is set to today before SendZKorrData(true) is called, as on
                // a successful Z import.
                D.sDateKorr = DateTime.Now.ToString("d");
                DM.SendZKorrData(true);
                TextBlockInfoAdd(Brushes.Black, "- " + LblZKorrwerte.Content + "\n");
            }

            if (D.ImpExpXKorrwerte)
            {
                DM.SendXKorrData(true);
                TextBlockInfoAdd(Brushes.Black, "- " + LblXKorrwerte.Content + "\n");
            }

            if (D.ImpExpKalibriermessung)
            {
                // Shown only when DeleteKalibData returns true.
                if (DeleteKalibData())
                    TextBlockInfoAdd(Brushes.Black, "- " + LblKalMessung.Content + "\n");
            }

        }

        /// <summary>
        /// Restores the same collapsed state that Page_Loaded sets.
        /// </summary>
        private void ButtonCloseInfo_Click(object sender, RoutedEventArgs e)
        {
            CanvasHeader.Height = 53.0;
            TextBlockInfo.Inlines.Clear();
            ButtonCloseInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A click on the header area closes the panel the same way as the close button.
        /// </summary>
        private void CanvasHeader_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ButtonCloseInfo_Click(sender, e);
        }

        private void TextBlockInfo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ButtonCloseInfo_Click(sender, e);
        }

    }
}
