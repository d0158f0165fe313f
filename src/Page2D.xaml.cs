/*
 * Drives the 2D measurement page around D.LstMesswerte2D, whose tail holds fixed rows (an optional
 * Bezugsachse, the Nullpunkt, then the Z and X axes) that are located by counting from the end.
 * Probing results enter through NeuMesswert, either as new rows whose X is still pending or as
 * that X for the last pending row. The construction buttons derive new rows from the DataGrid
 * selection and append them via AddMesswert. Each selection change recounts points, lines and
 * circles into static counters that CtrlButtons uses to enable tools. DrawAll recomputes the
 * shared scale behind the static ValTo* mappings, and HandleOk copies the rows to the main list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Animation;


using System.Net.NetworkInformation;
using System.Threading;
using System.Printing;
using WPFMessageBox;
using InTheHand.Net.Sockets;
using System.Windows.Media.Effects;
using PdfFileWriter;
using TextBox = System.Windows.Controls.TextBox;


namespace _817_WPF
{
    public partial class Page2D : Page
    {
        /// <summary>
        /// Created fresh by ButtonSavePDF_Click; PdfText, PdfLine, PdfEllipse, PdfArc and
        /// PdfDataGrid all draw through it, so they only work while that export is running.
        /// </summary>
        public Pdf Pdf;

        /// <summary>
        /// Holds 0, 1 or -1 as set by the two mutually exclusive ButtonWerkstückGekippt buttons.
        /// While it is nonzero, NeuMesswert adds no row but fills the X value of the last matching
        /// pending row and latches this value into D.xAchseMeasured_2D, which mirrors the X drawing
        /// direction and locks the Kippwinkel buttons.
        /// </summary>
        public int xAchse = 0;
        /// <summary>
        /// Extremes over all rows, rebuilt by GetValRanges on every DrawAll; they are static so the
        /// static pixel mappings can read them.
        /// </summary>
        public static int XValMax, ZValMax;
        public static int XValMin, ZValMin;
        /// <summary>
        /// Spans of the X and Z values measured from XVal0 and ZVal0, with ten percent headroom
        /// added.
        /// </summary>
        public static int XValRange, ZValRange;
        /// <summary>
        /// The larger of the two spans, used for both axes, so one value unit has the same pixel
        /// length horizontally and vertically.
        /// </summary>
        public static int ValRange;
        public static List<UIElement> LstUI = new List<UIElement>();
        /// <summary>
        /// Value placed at the canvas origin: 0 unless GetValRanges finds a negative minimum, which
        /// then moves to the origin so negative coordinates stay on the canvas.
        /// </summary>
        public static int XVal0 = 0, ZVal0 = 0;
        /// <summary>
        /// Horizontal pixel geometry: the plot runs 639 pixels from the left origin 31 to the right
        /// origin 670 (31 + 639), and ValToXPos starts from whichever side matches
        /// D.xAchseMeasured_2D.
        /// </summary>
        public static int XPixRange = 639, XPix0L = 31, XPix0R = 670;
        /// <summary>
        /// Vertical pixel geometry: the origin is at pixel 649 and values grow upwards, so the top
        /// of the scale lands at 649 - 639 = 10.
        /// </summary>
        public static int ZPixRange = 639, ZPix0 = 649;
        /// <summary>
        /// Rebuilt from scratch in DataGrid_SelectionChanged; CtrlButtons and the construction
        /// handlers read them to decide which tools apply. A selected mtKreis, mtWelle or
        /// mtBohrungDurchm row with a known X counts both as Messpunkt and as Kreis.
        /// </summary>
        public static int SelectedMesspunktCount = 0, SelectedGeradeCount = 0, SelectedKreisCount = 0;
        /// <summary>
        /// SelectedX and SelectedZ mark that the X or Z axis row is selected;
        /// OnlyMesspunkteSelected turns false as soon as one selected row is not a point with a
        /// known X.
        /// </summary>
        public static bool SelectedX = false, SelectedZ = false, OnlyMesspunkteSelected = false;
        /// <summary>
        /// Set after DataGridRefreshAndPos selects a row by code; the next click in the grid or on
        /// the graph first clears that selection so it is not mixed into the user's own choice.
        /// </summary>
        public static bool DataGridAutoSelected = false;

        /// <summary>
        /// Set in the constructor to the index of the last non-fixed row whose X is known, or -1 if
        /// there is none; NeuMesswert overwrites it and each construction increments it.
        /// </summary>
        private int xIdx = -1;

        // Eingaben
        private bool DoEingabeKippwinkel = true;
        /// <summary>
        /// Angle typed in for a Bezugsachse, held in hundred-thousandths of a degree like the
        /// angles stored in iValueExt1, and subtracted from the measured direction in
        /// Bezugsachse(true).
        /// </summary>
        private double EingabeBezugWinkel = 0;

        /// <summary>
        /// Makes a nested DataGrid_SelectionChanged return at once while an earlier call is still
        /// recounting and redrawing.
        /// </summary>
        private bool GridSema = false;


        // ####################################################################

        public Page2D()
        {
            InitializeComponent();
            // The label shows the current Kippwinkel; DrawBezug later copies this label text into
            // the graph.
            LabelWinkel.Content = D.sWinkel(D.tSendDest.Grid, D.KippWinkel_2D);
            DataGrid.CanUserAddRows = false;
            DataGrid.EnableColumnVirtualization = true;
            DataGrid.EnableRowVirtualization = true;

            // All tool and input overlays start hidden; the angle entry canvases appear only
            // through StartWinkelEingabe.
            CanvasWerkzeug.Visibility = Visibility.Hidden;
            CanvasTexte.Visibility = Visibility.Hidden;
            CanvasEingabe.Visibility = Visibility.Hidden;
            CanvasEingabeDMS.Visibility = Visibility.Hidden;
            // Both angle entry canvases get the same margin with left 0, so the decimal variant
            // and the degree-minute-second variant occupy the same place.
            Thickness m = CanvasEingabe.Margin;
            m.Left = 0;
            CanvasEingabe.Margin = m;
            CanvasEingabeDMS.Margin = m;

            // The fixed axis rows must exist before FixedRows and the drawing code index from the
            // end of the list.
            AddAchsenToList();
            xIdx=-1;
            // Scans only the rows above the fixed tail; int.MaxValue in iValueX1 marks a row still
            // waiting for its X value, so xIdx ends on the last row whose X is known.
            for (int i = 0; i < D.LstMesswerte2D.Count - FixedRows(); i++) if (D.LstMesswerte2D[i].iValueX1 != int.MaxValue) xIdx = i;
            ShowGrafik();
            CtrlButtons();
            // Without D.DemoButtons the demo button is disabled and shown blank.
            if (!D.DemoButtons)
            {
                ButtonDemo.IsEnabled = false;
                ButtonDemo.Content = "";
            }
        }

        /// <summary>
        /// Counts the rows at the end of the list that are setup rows rather than results: always
        /// the Z and X axes, plus one each when the third- or fourth-last row is a Bezugsachse or
        /// Nullpunkt. Right after AddAchsenToList the list is Nullpunkt, Z, X and the result is 3;
        /// with a Bezugsachse in front it is 4. The constructor, CopyLstMesswerte2DToLstMesswerte
        /// and PdfDataGrid use it to stop before these rows.
        /// </summary>
        private int FixedRows()
        {  // Achsen werden nicht angezeigt
            int fRows = 2;
            if (D.LstMesswerte2D.Count > 2)
            {
                if (D.MesswertTypIsElementOf(D.LstMesswerte2D[D.LstMesswerte2D.Count - 3].MesswertTyp, new List<D.tMesswertTyp> { D.tMesswertTyp.mtBezugsachse, D.tMesswertTyp.mtNullpunkt })) fRows++;
                if (D.LstMesswerte2D.Count > 3)
                {
                    if (D.MesswertTypIsElementOf(D.LstMesswerte2D[D.LstMesswerte2D.Count - 4].MesswertTyp, new List<D.tMesswertTyp> { D.tMesswertTyp.mtBezugsachse, D.tMesswertTyp.mtNullpunkt })) fRows++;
                }
            }
            return fRows;
        }

        /// <summary>
        /// Once loaded, the page translates its controls, binds the grid to the row list and, in
        /// demo mode, fills in sample rows.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) { Translate.TranslateChildControls(this, 0); DataGridRefresh(); if (D.Demo) DemoValues(); }
        

        /// <summary>
        /// Returns false when the cancel was used on the page, either by closing the open number
        /// keypad or by deleting the selected rows, and true only when neither applied, which
        /// leaves the cancel to the caller. With no selection it returns true without deleting
        /// anything.
        /// </summary>
        public bool HandleCancel()
        {
            if (D.NumTastActive)
            {
                CanvasEingabe.Visibility = Visibility.Hidden;
                CanvasEingabeDMS.Visibility = Visibility.Hidden;
                CanvasLowerMenüleiste.IsEnabled = true;
                D.HideNumTast();
                D.NT.HandleAndClearCancelDelegate();
                return false;
            }
            else
            {
                if (DataGrid.SelectedItems.Count > 0) { DeleteMesswerte(); return false; } else { return true; }
            }
        }

        /// <summary>
        /// With the keypad open, OK only confirms the input: the registered enter delegate runs
        /// (WinkelEnterDelegate after StartWinkelEingabe) and false keeps the page open. Otherwise
        /// the rows are copied into the main list and true is returned.
        /// </summary>
        public bool HandleOk()
        {
            if (D.NumTastActive)
            {
                CanvasLowerMenüleiste.IsEnabled = true;
                D.HideNumTast();
                D.NT.HandleAndClearEnterDelegate();
                CanvasLowerMenüleiste.IsEnabled = true;
                return false;
            }
            CopyLstMesswerte2DToLstMesswerte();
            return true;
        }

        public void CloseCancel() { }

        public void CloseOk() { CloseCancel(); }

        /// <summary>
        /// Only for an empty list, creates the three fixed rows in the order Nullpunkt, Z axis, X
        /// axis, so the X axis ends up last and the Z axis second to last as LstIdxX and LstIdxZ
        /// expect. The axes are stored as lines through the origin whose iValueExt1 angle is in
        /// hundred-thousandths of a degree: 9000000 for 90 degrees on the Z axis and 0 on the X
        /// axis.
        /// </summary>
        private void AddAchsenToList()
        {
			if (D.LstMesswerte2D.Count == 0)
			{
				D.LstMesswerte2D.Add(new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtNullpunkt, iId = 0, iValueX1 = 0, iValueZ1 = 0, Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtNullpunkt] });
                D.LstMesswerte2D.Add(new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtZ, iId = 0, iValueX1 = 0, iValueZ1 = 0, iValueExt1 = 9000000 });
                D.LstMesswerte2D.Add(new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtX, iId = 0, iValueX1 = 0, iValueZ1 = 0, iValueExt1 = 0 });
            }	
        }
        
        /// <summary>
        /// Combines a measured Z and X into an X value using KippWinkel_2D in degrees: the Z part
        /// is scaled by tan(90 - angle) and the X part divided by sin(angle), each truncated to int
        /// before adding. At 90 degrees the result is just X; at 45 degrees, Z = 1000 and X = 1000
        /// give 1000 + 1414 = 2414.
        /// </summary>
        public static int iMessValueX(int iMessZ1, int iMessX1)
        {
            double w1 = D.KippWinkel_2D * D.cDegToRad;
            double w2 = (90-D.KippWinkel_2D) * D.cDegToRad;
            int v = (int)(iMessZ1 * Math.Tan(w2));
            int h = (int)((iMessX1) / Math.Sin(w1));
            return v + h;
        }

        /// <summary>
        /// Deletes depending on the selection: more than one row asks for confirmation with the
        /// count, and exactly one row is deleted without asking because UserChoice stays Yes. With
        /// no selection on a list of more than one row, all rows are briefly selected so the user
        /// sees what the question refers to, and the user is asked whether to delete everything.
        /// </summary>
        private void DeleteMesswerte()
        {
            int SelectCount = DataGrid.SelectedItems.Count;
            MessageBoxResult UserChoice = MessageBoxResult.Yes;
            if (SelectCount > 1) UserChoice = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, SelectCount.ToString() + " " + App.AppWindow.LblMsgMesswerteLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (D.LstMesswerte2D.Count>1) if (SelectCount == 0)
            {
                DataGrid.SelectAll();
                    UserChoice = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, App.AppWindow.LblMsgAlleMesswerteLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                DataGrid.UnselectAll();
            }

            // Deleting everything also forgets the alternative Nullpunkt and the Bezugsachse and
            // rebuilds the three fixed rows.
            if (UserChoice == MessageBoxResult.Yes)
            {
                if (SelectCount == 0)
                {
                    D.LstMesswerte2D.Clear();
                    D.NullDefined_2D = false;
                    D.xNull_2D = 0; D.zNull_2D = 0;
                    D.BezugDefined_2D = false;
                    D.BezugWinkel_2D = 0; D.xNullBezug_2D = 0; D.zNullBezug_2D = 0;
                    AddAchsenToList();
                }
                else
                {
                    // Removing a Nullpunkt or Bezugsachse row resets the matching D values so
                    // later exports and drawings no longer use them. Axis rows and the Nullpunkt
                    // row itself are not removed; the Nullpunkt row stays in place with its
                    // definition cleared.
                    for (int i = 0; i < SelectCount; i++)
                    {
                        if (((Messwert)DataGrid.SelectedItems[i]).MesswertTyp == D.tMesswertTyp.mtNullpunkt)
                        {
                            D.NullDefined_2D = false;
                            D.xNull_2D = 0; D.zNull_2D = 0;
                        }
                        if (((Messwert)DataGrid.SelectedItems[i]).MesswertTyp == D.tMesswertTyp.mtBezugsachse)
                        {
                            D.BezugDefined_2D = false;
                            D.BezugWinkel_2D = 0; D.xNullBezug_2D = 0; D.zNullBezug_2D = 0;
                        }
                        if (!D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[i]).MesswertTyp, new List<D.tMesswertTyp>
                        { D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ, D.tMesswertTyp.mtNullpunkt }))
                        {
                            // The grid is bound to D.LstMesswerte2D, so the item index in the grid
                            // is used as the list index.
                            D.LstMesswerte2D.RemoveAt(DataGrid.Items.IndexOf(DataGrid.SelectedItems[i]));
                        }
                    }
                    DataGrid.UnselectAll();
                }
			}
			// The rows were changed directly in the bound list, so the grid is told to re-read it
			// and the buttons are re-evaluated.
			DataGrid.Items.Refresh();
			CtrlButtons();
		}

        /// <summary>
        /// Exports the result rows into the main measurement list. The Count check and the loop
        /// bounds skip the fixed tail, so a list holding only setup rows exports nothing. Rows are
        /// handled from the one just above the fixed tail down to index 0, and their coordinates
        /// are made relative to the alternative Nullpunkt: with xNull_2D = 5000, a row at X 12000
        /// is stored with X 7000.
        /// </summary>
        private void CopyLstMesswerte2DToLstMesswerte()
        {
            if (!(D.LstMesswerte2D.Count > 2)) return;
            // Offset that moves the ids past the highest id already in the main list.
            int IdOffset = D.NextMesswertId() - 1;  // Offset Id
            for (int kk = D.LstMesswerte2D.Count - FixedRows() - 1; kk >= 0; kk--)
            {
                Messwert Mw = D.LstMesswerte2D[kk];
                Messwert MwNew = new Messwert();
                MwNew = D.MesswertClonen(D.LstMesswerte2D[kk], IdOffset);
                MwNew.iId = Mw.iId + IdOffset;
                MwNew.iValueX1 = Mw.iValueX1 - D.xNull_2D;
                MwNew.iValueZ1 = Mw.iValueZ1 - D.zNull_2D;
                D.MesswertSpeichern(MwNew);
            }
            // After all rows are stored, the main list is saved once and the main window grid is
            // refreshed.
            D.SaveLstMesswerte(false);
            App.AppWindow.DataGridRefresh();
        }

        /// <summary>
        /// Switches between two layouts: with the graph shown, the grid moves below it (top 740,
        /// height 135) and the graph is redrawn; otherwise the grid fills the page (top 234, height
        /// 460) and the angle label takes the graph's place.
        /// </summary>
        private void ShowGrafik()
        {
            Thickness u = DataGrid.Margin;
            if (D.GrafikZeigen2D)
            {
                CanvasGraph.Visibility = Visibility.Visible;
                u.Top = 740;
                DataGrid.Height = 135;
                ButtonGrafikZeigen1.Background = ImageGrafikZeigenAktiv.OpacityMask;
                ButtonGrafikZeigen2.Background = ImageGrafikZeigenAktiv.OpacityMask;
                Linie.Visibility = Visibility.Visible;
                LabelWinkel.Visibility = Visibility.Hidden;
                DrawAll();
            }
            else
            {
                CanvasGraph.Visibility = Visibility.Hidden;
                ButtonGrafikZeigen1.Background = ImageGrafikZeigenInaktiv.OpacityMask;
                ButtonGrafikZeigen2.Background = ImageGrafikZeigenInaktiv.OpacityMask;
                u.Top = 234;
                DataGrid.Height = 460;
                LabelWinkel.Visibility = Visibility.Visible;
                Linie.Visibility = Visibility.Hidden;
            }
            DataGrid.Margin = u;
        }

        /// <summary>
        /// Recomputes which buttons are usable from the row list and the selection counters. The
        /// ButtonWerkstückGekippt buttons need a row waiting for its X value; once
        /// D.xAchseMeasured_2D is fixed to 1 or -1, only the button for that side stays enabled.
        /// The Kippwinkel can only be set while no X has been measured, and with a side chosen only
        /// the measuring button matching the last pending row is enabled.
        /// </summary>
        public void CtrlButtons()
        {
            App.AppWindow.ButtonOk.IsEnabled = D.LstMesswerte2D.Count > 0;
            // NextXValLstIdx returns int.MaxValue when no row of that kind is waiting for its X
            // value.
            bool XValGeplant_BD = !(NextXValLstIdx(Abl.tMessaufgabe.maBohrungDurchm) == int.MaxValue);
            bool XValGeplant_W  = !(NextXValLstIdx(Abl.tMessaufgabe.maWelle) == int.MaxValue);
            bool XValGeplant_BM = !(NextXValLstIdx(Abl.tMessaufgabe.maBohrungsMittelpunkt) == int.MaxValue);
            if (!XValGeplant_BD && !XValGeplant_BM && !XValGeplant_W)
            {
                // Nothing is pending, so the side selection is reset and both
                // ButtonWerkstückGekippt buttons are shown inactive and disabled.
                xAchse = 0; D.ShowButtonAktive(ButtonWerkstückGekippt, false, false); D.ShowButtonAktive(ButtonWerkstückGekipptLinks, false, false);
                ButtonWerkstückGekippt.IsEnabled = false; ButtonWerkstückGekipptLinks.IsEnabled = false;
            }
            else
            {
                if (D.xAchseMeasured_2D == 0) { ButtonWerkstückGekippt.IsEnabled = true; ButtonWerkstückGekipptLinks.IsEnabled = true; }
                else if (D.xAchseMeasured_2D > 0) { ButtonWerkstückGekippt.IsEnabled = true; ButtonWerkstückGekipptLinks.IsEnabled = false; }
                else if (D.xAchseMeasured_2D < 0) { ButtonWerkstückGekippt.IsEnabled = false; ButtonWerkstückGekipptLinks.IsEnabled = true; }
            }
            if (D.xAchseMeasured_2D == 0)
            { ButtonKippwinkelErmitteln.IsEnabled = true; ButtonKippwinkelManuell.IsEnabled = true; }
            else
            { ButtonKippwinkelErmitteln.IsEnabled = false; ButtonKippwinkelManuell.IsEnabled = false; }
            Abl.tMessaufgabe NXVM = NextXValMessaufgabe();
            ButtonBohrung.IsEnabled=xAchse==0 || NXVM == Abl.tMessaufgabe.maBohrungDurchm;
            ButtonBohrungMittelpunkt.IsEnabled = xAchse == 0 || NXVM == Abl.tMessaufgabe.maBohrungsMittelpunkt;
            ButtonWelle.IsEnabled = xAchse == 0 || NXVM == Abl.tMessaufgabe.maWelle;
            // Construction tools follow what they need as input: a fit needs at least two selected
            // points and nothing else; Abstand needs two points, or a point and a line;
            // Schnittpunkt and the angle tool need two lines with no point, or a Kreis and a line
            // that meet; a new Nullpunkt needs exactly one point.
            ButtonAusgleichskreis.IsEnabled = SelectedMesspunktCount >= 2 && OnlyMesspunkteSelected;
            ButtonAusgleichsgerade.IsEnabled = SelectedMesspunktCount >= 2 && OnlyMesspunkteSelected;
            ButtonAbstand.IsEnabled = (SelectedMesspunktCount == 2 && SelectedGeradeCount == 0) || (SelectedMesspunktCount == 1 && SelectedGeradeCount == 1);
            ButtonSchnittpunkt.IsEnabled = (SelectedMesspunktCount == 0 && SelectedGeradeCount == 2) || KreisUndGeradeSelected();
            ButtonWinkelZwischenGeraden.IsEnabled = ButtonSchnittpunkt.IsEnabled;
            ButtonAlternativerNullpunkt.IsEnabled = SelectedMesspunktCount == 1 && SelectedGeradeCount == 0;
            // Bezugsachse is possible with two points alone, in which case the angle is typed in,
            // or with two points plus exactly one of the X and Z axis rows; the XOR rules out both
            // axes at once.
            ButtonBezugsachse.IsEnabled = ((SelectedX ^ SelectedZ) && SelectedMesspunktCount == 2 && SelectedGeradeCount == 1)
                                                            || (SelectedMesspunktCount == 2 && SelectedGeradeCount == 0);
        }

        /// <summary>
        /// True only for one selected Kreis and one selected line whose distance from the centre,
        /// as computed by AbstandSelectedPunktVonGerade, is at most the radius, so that
        /// ButtonSchnittpunkt_Click finds real intersections. iValueExt1 holds the diameter and is
        /// halved with integer division: a diameter of 10000 allows distances up to 5000.
        /// </summary>
        private bool KreisUndGeradeSelected()
        {
            if (SelectedKreisCount == 1 && SelectedGeradeCount == 1)
            {
                Messwert MwP; // Punkt
                Messwert MwG; // Gerade
                double xS, zS, xP, zP; // Schnittpunkt, Punkt
                double A = AbstandSelectedPunktVonGerade(out MwP, out MwG, out xS, out zS, out xP, out zP);
                if (A <= MwP.iValueExt1/2) return true;
            }
            return false;
        }

        /// <summary>
        /// Selects rows by clicking the graph: the hit shape's Uid is parsed and used as the index
        /// into both the list and the grid, and an empty Uid means the click hit no row shape.
        /// </summary>
        private void CanvasGraph_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string Uid = "";
            if (e.OriginalSource is Rectangle) Uid = ((Rectangle)e.OriginalSource).Uid;
            if (e.OriginalSource is Ellipse) Uid = ((Ellipse)e.OriginalSource).Uid;
            if (e.OriginalSource is TextBlock) Uid = ((TextBlock)e.OriginalSource).Uid;
            if (e.OriginalSource is Line) Uid = ((Line)e.OriginalSource).Uid;
            if (e.OriginalSource is Arc) Uid = ((Arc)e.OriginalSource).Uid;
            if (Uid != "")
            {
                int i = D.StrToInt32(Uid);

                // A row selected by code is dropped first so the click starts a fresh selection.
                if (DataGridAutoSelected)
                {
                    DataGrid.UnselectAll();
                }
                DataGridAutoSelected = false;
                DataGrid.UpdateLayout();
                
                // Negative Uids do not belong to a row and are ignored.
                if (i >= 0)
                {
                    // Row virtualization is on, so the row container only exists after the row has
                    // been scrolled into view and layout has run; if it is still null, the click
                    // has no effect.
                    DataGrid.UpdateLayout();
                    DataGrid.ScrollIntoView(DataGrid.Items[i]);
                    if ((DataGridRow)DataGrid.ItemContainerGenerator.ContainerFromIndex(i) != null)
                    {
                        // The click toggles the row: the Messwert's Selected flag flips and the
                        // grid row's IsSelected is set to match.
                        D.LstMesswerte2D[i].Selected = !D.LstMesswerte2D[i].Selected;
                        ((DataGridRow)DataGrid.ItemContainerGenerator.ContainerFromIndex(i)).IsSelected = D.LstMesswerte2D[i].Selected;
                    }
                }
            }
        }


        /// <summary>
        /// The X axis row is always last and the Z axis row second to last: AddAchsenToList appends
        /// them in that order, and later fixed rows are inserted before them.
        /// </summary>
        private int LstIdxX() { return D.LstMesswerte2D.Count - 1; }

        private int LstIdxZ() { return D.LstMesswerte2D.Count - 2; }

        /// <summary>
        /// Takes an index into DataGrid.SelectedItems, not into the list. Rows with a diameter
        /// count as points through their centre, and so do Schnittpunkt and Nullpunkt rows.
        /// </summary>
        private bool IsPunkt(int SelectedIdx)
        {
            if (D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[SelectedIdx]).MesswertTyp,
                  new List<D.tMesswertTyp> { D.tMesswertTyp.mtBohrungDurchm, D.tMesswertTyp.mtBohrungMitte,
                                              D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtKreis,
                                              D.tMesswertTyp.mtSchnittpunkt, D.tMesswertTyp.mtNullpunkt})) return true; else return false;
        }

        /// <summary>
        /// Rows that carry a diameter in iValueExt1 and can serve as the circle for Schnittpunkt.
        /// </summary>
        private bool IsKreis(int SelectedIdx)
        {
            if (D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[SelectedIdx]).MesswertTyp,
                  new List<D.tMesswertTyp> { D.tMesswertTyp.mtBohrungDurchm, D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtKreis })) return true; else return false;
        }

        /// <summary>
        /// Abstand rows count as lines through their two end points, and the axis rows as lines
        /// through the origin.
        /// </summary>
        private bool IsGerade(int SelectedIdx)
        {
            if (D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[SelectedIdx]).MesswertTyp,
                  new List<D.tMesswertTyp> { D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtAbstand, D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ})) return true; else return false;
        }

        /// <summary>
        /// Rebuilds the selection state from scratch: clears Selected on every row, sets it on the
        /// selected ones and counts points, lines and circles. Rows still waiting for their X value
        /// are not counted, so they cannot feed a construction. Example: an mtBohrungDurchm with
        /// known X plus a Gerade give one Messpunkt, one Kreis, one Gerade and
        /// OnlyMesspunkteSelected false.
        /// </summary>
        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GridSema) return;
            GridSema = true;
            SelectedMesspunktCount = 0;
            SelectedGeradeCount = 0;
            SelectedKreisCount = 0;
            SelectedX = false;
            SelectedZ = false;
            OnlyMesspunkteSelected = true;
            // Selected is reset on every row first, so rows dropped from the selection lose it as
            // well.
            for (int i = 0; i < D.LstMesswerte2D.Count; i++) D.LstMesswerte2D[i].Selected = false;
            for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
            {
                ((Messwert)DataGrid.SelectedItems[i]).Selected = true;
                // An iValueX1 of int.MaxValue means the X value is still pending.
                if (IsPunkt(i) && ((Messwert)DataGrid.SelectedItems[i]).iValueX1 != int.MaxValue) SelectedMesspunktCount++; else OnlyMesspunkteSelected = false;
                if (IsGerade(i) && ((Messwert)DataGrid.SelectedItems[i]).iValueX1 != int.MaxValue) SelectedGeradeCount++;
                if (IsKreis(i) && ((Messwert)DataGrid.SelectedItems[i]).iValueX1 != int.MaxValue) SelectedKreisCount++;
                if (((Messwert)DataGrid.SelectedItems[i]).MesswertTyp == D.tMesswertTyp.mtX) SelectedX = true;
                if (((Messwert)DataGrid.SelectedItems[i]).MesswertTyp == D.tMesswertTyp.mtZ) SelectedZ = true;
            }
            // Buttons and graph follow the new selection; the guard is released only afterwards.
            CtrlButtons(); DrawAll();
            GridSema = false;
        }

        /// <summary>
        /// Redraws the graph from scratch after rescaling; each row draws itself via Draw2D, given
        /// the canvas and its list index.
        /// </summary>
        private void DrawAll()
        {
            CanvasGraph.Children.Clear();
            GetValRanges();
            CanvasGraph.ClipToBounds = true; // Alles außerhalb des canvas weg
            int k;
            DrawBezug(); // erst zeichnen weil sonst fehlt Kippwinkel für Text
            for (k = 0; k < D.LstMesswerte2D.Count; k++)
            {
                if (!D.LstMesswerte2D[k].Selected) D.LstMesswerte2D[k].Draw2D(CanvasGraph, k);
            }
            // die selektierten Objekte danach, damit sie ganz oben liegen (besser sichtbar)
            for (k = 0; k < D.LstMesswerte2D.Count; k++)
            {
                if (D.LstMesswerte2D[k].Selected) D.LstMesswerte2D[k].Draw2D(CanvasGraph, k);
            }
        }

        /// <summary>
        /// Derives the value window for the graph from each row's reported extremes. The fixed rows
        /// from AddAchsenToList have X 0, so once they exist n is at least 3 and the general case
        /// runs: a negative minimum becomes the origin value, and the span up to the maximum gets
        /// ten percent headroom. Example: XValMin -2000 and XValMax 8000 give XVal0 -2000 and
        /// XValRange 11000. A span of 0 falls back to 1000.
        /// </summary>
        private void GetValRanges()
        {
            XValMin = 99999999;
            ZValMin = 99999999;
            XValMax = -99999999;
            ZValMax = -99999999;
            int x, z, n = 0;
            for (int i = 0; i < D.LstMesswerte2D.Count; i++)
            {
                if (D.LstMesswerte2D[i].iValueX1 != int.MaxValue) n++;
                if ((x = D.LstMesswerte2D[i].XValMin()) < XValMin) XValMin = x;
                if ((z = D.LstMesswerte2D[i].ZValMin()) < ZValMin) ZValMin = z;
                if ((x = D.LstMesswerte2D[i].XValMax()) > XValMax) XValMax = x;
                if ((z = D.LstMesswerte2D[i].ZValMax()) > ZValMax) ZValMax = z;
            }

            XVal0 = 0; ZVal0 = 0;
            // With no usable row the X range falls back to 1000, with one row to twice the first
            // row's X.
            if (n == 0) XValRange = 1000;
            else if (n == 1) XValRange = D.LstMesswerte2D[0].iValueX1 * 2;
            else
            {
                if (XValMin < 0) XVal0 = XValMin;
                XValRange = (int) ((XValMax-XVal0) * 1.1);
                if (XValRange == 0) XValRange = 1000;
            }
            // Z chooses its special cases by the row count instead of n.
            if (D.LstMesswerte2D.Count == 0) ZValRange = 1000;
            else if (D.LstMesswerte2D.Count==1) ZValRange = ZValMax * 2;
            else
            {
                if (ZValMin < 0) ZVal0 = ZValMin;
                ZValRange = (int) ((ZValMax-ZVal0) * 1.1);
                if (ZValRange == 0) ZValRange = 1000;
            }

            // The larger span sets the common scale, so both axes stay proportional and everything
            // fits.
            if (ZValRange > XValRange) { ValRange = ZValRange; }
            else
            {
                ValRange = XValRange;
            }
        }

        /// <summary>
        /// Turns a length in value units into pixels on the common scale: with ValRange 11000, a
        /// length of 5500 is 5500 * 639 / 11000 = 319.5 pixels.
        /// </summary>
        public static double ValToZ(int Val)
        {
            return (double)Val * ZPixRange / ValRange;
        }

        /// <summary>
        /// Maps a Z value to a canvas Y: ZVal0 lands on pixel 649 and ZVal0 + ValRange on pixel 10,
        /// because canvas Y grows downwards.
        /// </summary>
        public static double ValToZPos(int Val)
        {
            return ZPix0 - (double)(Val - ZVal0) * ZPixRange / ValRange;
        }

        /// <summary>
        /// Maps an X value to a canvas X. When D.xAchseMeasured_2D is positive the axis is
        /// mirrored: XVal0 sits at pixel 670 and values grow leftwards; otherwise XVal0 is at pixel
        /// 31 and values grow rightwards.
        /// </summary>
        public static double ValToXPos(int Val)
        {
            if (D.xAchseMeasured_2D > 0) { return XPix0R - (double)(Val - XVal0) * XPixRange / ValRange; }
            return XPix0L + (double)(Val - XVal0) * XPixRange / ValRange;
        }

        /// <summary>
        /// Rotates a point about the Bezugsachse origin (xNullBezug_2D, zNullBezug_2D) by minus
        /// BezugWinkel_2D, which is stored in hundred-thousandths of a degree. With BezugWinkel_2D
        /// 9000000 (90 degrees), a point 1000 to the right of the origin comes out 1000 below it in
        /// Z; results are truncated to int.
        /// </summary>
        public static void xzBezogen(int xi, int zi, out int xo, out int zo)
        {
            int x, z;
            double q = (-(double)D.BezugWinkel_2D / 100000) * D.cDegToRad;
            x = xi - D.xNullBezug_2D;
            z = zi - D.zNullBezug_2D;
            xo = D.xNullBezug_2D + (int)(x * Math.Cos(q) - z * Math.Sin(q));
            zo = D.zNullBezug_2D + (int)(x * Math.Sin(q) + z * Math.Cos(q));
        }

        /// <summary>
        /// Only places the Kippwinkel text at the origin corner; it is inserted at child index 0,
        /// so later shapes draw over it and the PDF export meets it first. With xAchseMeasured_2D
        /// == 1 its measured width is subtracted, so the text ends 10 pixels left of the right
        /// origin instead of starting 10 pixels right of the left one.
        /// </summary>
        private void DrawBezug()
        {
            Brush br, br1 = Brushes.Black, br2 = Brushes.Black;
            int X0, Align = 1;
            X0 = XPix0L;
            if (D.xAchseMeasured_2D == 1) { X0 = XPix0R; Align = -1; };

            TextBlock p = new TextBlock();
            p.Text = LabelWinkel.Content.ToString();
            p.FontSize = 16;
            p.FontWeight = FontWeights.Bold;
            double w = 0, h = 0;
            if (D.xAchseMeasured_2D==1) D.GetTextSize(p, ref w, ref h);
            p.Margin = new Thickness(X0 + 10 * Align-w, ZPix0 + 1, 0, 0);
            CanvasGraph.Children.Insert(0,  p);
        }

        /// <summary>
        /// Binds the grid to the row list and fixes the widths of the first six columns, which the
        /// XAML must provide.
        /// </summary>
        public void DataGridRefresh()
        {
            DataGrid.ItemsSource = D.LstMesswerte2D;
            DataGrid.Items.Refresh();
            DataGrid.Columns[0].Width = 34;
            DataGrid.Columns[1].Width = 25;
            DataGrid.Columns[2].Width = 25;
            DataGrid.Columns[3].Width = 118;
            DataGrid.Columns[4].Width = 25;
            DataGrid.Columns[5].Width = 118;
        }

        /// <summary>
        /// int.MaxValue, the no-row result of NextXValLstIdx, leaves the selection alone. A
        /// selection made here is flagged as automatic, so the user's next click replaces it
        /// instead of adding to it.
        /// </summary>
        public void DataGridRefreshAndPos(int Idx)
        {
            DataGridRefresh();
            if (Idx == int.MaxValue) return;
            if (Idx < D.LstMesswerte2D.Count)
            {
                DataGrid.ScrollIntoView(DataGrid.Items[Idx]);
            }
            DataGrid.SelectedIndex = Idx;
            DataGridAutoSelected = true;
            CtrlButtons();
        }

        /// <summary>
        /// Finds the row that the next X measurement for the given task belongs to: the last row in
        /// list order of the matching type whose X is still int.MaxValue. An mtBohrungDurchm row
        /// must have iValueExt1 set, an mtBohrungMitte row must not, and an mtWelle row has no such
        /// check. Returns int.MaxValue when nothing is pending or the task is none of the three.
        /// </summary>
        private int NextXValLstIdx(Abl.tMessaufgabe ma)
        {
            int r = int.MaxValue;
            switch (ma)
            {
                case Abl.tMessaufgabe.maBohrungDurchm:
                    r = int.MaxValue;
                    for (int i = D.LstMesswerte2D.Count - 1; i >= 0; i--)
                    {
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtBohrungDurchm
                            && D.LstMesswerte2D[i].iValueX1 == int.MaxValue
                            && D.LstMesswerte2D[i].iValueExt1 != int.MaxValue)
                        {
                            r = i;
                            break;
                        }
                    }
                    break;
                case Abl.tMessaufgabe.maBohrungsMittelpunkt:
                    r = int.MaxValue;
                    for (int i = D.LstMesswerte2D.Count - 1; i >= 0; i--)
                    {
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtBohrungMitte
                            && D.LstMesswerte2D[i].iValueX1 == int.MaxValue
                            && D.LstMesswerte2D[i].iValueExt1 == int.MaxValue)
                        {
                            r = i;
                            break;
                        }
                    }
                    break;
                case Abl.tMessaufgabe.maWelle:
                    r = int.MaxValue;
                    for (int i = D.LstMesswerte2D.Count - 1; i >= 0; i--)
                    {
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtWelle
                            && D.LstMesswerte2D[i].iValueX1 == int.MaxValue)
                        {
                            r = i;
                            break;
                        }
                    }
                    break;
            }
            return r;
        }
        
        /// <summary>
        /// Names the task of the last row in list order that is still waiting for its X value, or
        /// maNone. Unlike NextXValLstIdx, an mtWelle row only counts here when its iValueExt1 is
        /// set. CtrlButtons uses the result to leave only the matching measuring button enabled
        /// while a side is chosen.
        /// </summary>
        private Abl.tMessaufgabe NextXValMessaufgabe()
        {
            Abl.tMessaufgabe r = Abl.tMessaufgabe.maNone;
            for (int i = D.LstMesswerte2D.Count - 1; i >= 0; i--)
            {
                if (D.LstMesswerte2D[i].iValueX1 == int.MaxValue)
                {
                    if (D.LstMesswerte2D[i].iValueExt1 != int.MaxValue)
                    {
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtBohrungDurchm)
                        {
                            r = Abl.tMessaufgabe.maBohrungDurchm;
                            break;
                        }
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtWelle)
                        {
                            r = Abl.tMessaufgabe.maWelle;
                            break;
                        }
                    }
                    else
                    {
                        if (D.LstMesswerte2D[i].MesswertTyp == D.tMesswertTyp.mtBohrungMitte)
                        {
                            r = Abl.tMessaufgabe.maBohrungsMittelpunkt;
                            break;
                        }
                    }
                }
            }
            return r;
        }

		/// <summary>
		/// Gives the row its type images and stores it. With SaveAndSend the row goes through
		/// Messwert2DSpeichernUndSenden and, if Refresh is set, the graph is redrawn and grid row 0
		/// selected; callers adding several rows pass Refresh false and redraw once at the end.
		/// Without SaveAndSend the row is only stored through Messwert2DSpeichern.
		/// </summary>
		public void AddMesswert(bool SaveAndSend, bool Refresh, Messwert Mw)
		{
			Mw.Image1 = D.aMesswertTypImage1[(int)Mw.MesswertTyp];
			Mw.Image2 = D.aMesswertTypImage2[(int)Mw.MesswertTyp];
			if (SaveAndSend)
			{  // beim geführten Messen
				D.Messwert2DSpeichernUndSenden(Mw);
				if (Refresh)
				{
					DrawAll();
					DataGridRefreshAndPos(0);
				}
			}
			else
			{  // bei von der Anzeige geholten Messwerten (Pointing)
				D.Messwert2DSpeichern(Mw);
			}
		}

        /// <summary>
        /// Receives a finished probing result. With xAchse 0 it adds a new row whose Z comes from
        /// the probe and whose X stays int.MaxValue, marking it pending. Otherwise it looks up the
        /// pending row of the same task, sets its iMessValueX1, sends it and latches xAchse into
        /// D.xAchseMeasured_2D.
        /// </summary>
        public void NeuMesswert(Abl.tMessaufgabe Messaufgabe, int Val)
        {
            int Idx = 0;
            DataGrid.UnselectAll();
            if (xAchse != 0)
            {
                Idx = NextXValLstIdx(Messaufgabe);
                // No pending row for this task: return before D.xAchseMeasured_2D is latched or
                // anything is redrawn.
                if (Idx == int.MaxValue) return;
                D.xAchseMeasured_2D = xAchse;
            }
            xIdx = Idx;
            switch (Messaufgabe)
            {
                case Abl.tMessaufgabe.maBohrungDurchm:
                    if (xAchse != 0)
                    {
                        // mtBohrungDurchm and mtWelle use the midpoint of the two probe positions;
                        // for mtBohrungMitte the value arrives directly as Val.
                        D.LstMesswerte2D[Idx].iMessValueX1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2;
                        D.MesswertLifeFeedSenden(D.LstMesswerte2D[Idx], true);
                    }
                    else
                    {
                        // The new row's Z is the midpoint of the two probe positions and
                        // iValueExt1 is their distance: positions 1000 and 6000 give Z 3500 and a
                        // diameter of 5000.
                        AddMesswert(false, false, new Messwert
                        {
                            b2D = true,
                            xAchseMeasured_2D = D.xAchseMeasured_2D,
                            MesswertTyp = D.tMesswertTyp.mtBohrungDurchm,
                            NullpunktTyp = D.NullpunktTyp(),
                            iId = NextMesswertId(),
                            iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                            iValueX1 = int.MaxValue,
                            iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0]),
                            Comment = ""
                        });
                    }
                    break;
                case Abl.tMessaufgabe.maBohrungsMittelpunkt:
                    if (xAchse != 0)
                    {
                        D.LstMesswerte2D[Idx].iMessValueX1 = Val;
                        D.MesswertLifeFeedSenden(D.LstMesswerte2D[Idx], true);
                    }
                    else
                    {
                        AddMesswert(false, false, new Messwert
                        {
                            b2D = true,
                            xAchseMeasured_2D = D.xAchseMeasured_2D,
                            MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                            NullpunktTyp = D.NullpunktTyp(),
                            iId = NextMesswertId(),
                            iValueZ1 = Val,
                            iValueX1 = int.MaxValue,
                            iValueExt1 = int.MaxValue,
                            Comment = ""
                        });
                    }
                    break;
                case Abl.tMessaufgabe.maWelle:
                    if (xAchse != 0)
                    {
                        D.LstMesswerte2D[Idx].iMessValueX1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2;
                        D.MesswertLifeFeedSenden(D.LstMesswerte2D[Idx], true);
                    }
                    else
                    {
                        AddMesswert(false, false, new Messwert
                        {
                            b2D = true,
                            xAchseMeasured_2D = D.xAchseMeasured_2D,
                            MesswertTyp = D.tMesswertTyp.mtWelle,
                            NullpunktTyp = D.NullpunktTyp(),
                            iId = NextMesswertId(),
                            iValueZ1 = (Abl.aAntastPos[0] + Abl.aAntastPos[1]) / 2,
                            iValueX1 = int.MaxValue,
                            iValueExt1 = Math.Abs(Abl.aAntastPos[1] - Abl.aAntastPos[0]),
                            Comment = ""
                        });
                    }
                    break;
            }
            DrawAll();
            CtrlButtons();
            // Selects the row just completed, or grid row 0 for a newly added row.
            if (xAchse != 0) DataGridRefreshAndPos(Idx);
            else DataGridRefreshAndPos(0);
        }

        /// <summary>
        /// Highest id in the list plus one. The fixed rows have id 0, so the first result row gets
        /// id 1; ids 0, 4 and 7 give 8.
        /// </summary>
        public static int NextMesswertId()
        {
            int r = 0;
            for (int i = 0; i < D.LstMesswerte2D.Count; i++)
            {
                if (D.LstMesswerte2D[i].iId > r) r = D.LstMesswerte2D[i].iId;
            }
            return r + 1;
        }
        /// <summary>
        /// Slides the lower menu bar left in 30-pixel steps, letting the UI repaint between steps,
        /// until its left margin reaches -690, then moves it 5 more: from 0 that is 23 steps and a
        /// final margin of -695.
        /// </summary>
        private void ButtonPfeilRechts_Click(object sender, RoutedEventArgs e)
        {
            Thickness m = CanvasLowerMenüleiste.Margin;
            do
            {
                m.Left -= 30;
                CanvasLowerMenüleiste.Margin = m;
                CanvasLowerMenüleiste.InvalidateMeasure();
                D.DoEvents();
                Thread.Sleep(1);
            } while (m.Left > -(720 - 30));
            m.Left -= 5;
            CanvasLowerMenüleiste.Margin = m;
            CanvasLowerMenüleiste.InvalidateMeasure();
            ButtonPfeilRechts.Visibility = Visibility.Hidden;
            ButtonPfeilLinks.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverses the slide: first the extra 5 pixels, then 30-pixel steps until the margin is no
        /// longer negative, so from -695 it returns exactly to 0 after 23 steps.
        /// </summary>
        private void ButtonPfeilLinks_Click(object sender, RoutedEventArgs e)
        {
            Thickness m = CanvasLowerMenüleiste.Margin;
            m.Left += 5;
            CanvasLowerMenüleiste.Margin = m;
            CanvasLowerMenüleiste.InvalidateMeasure();
            do
            {
                m.Left += 30;
                CanvasLowerMenüleiste.Margin = m;
                CanvasLowerMenüleiste.InvalidateMeasure();
                D.DoEvents();
                Thread.Sleep(1);
            } while (m.Left < 0);
            ButtonPfeilLinks.Visibility = Visibility.Hidden;
            ButtonPfeilRechts.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs before the grid handles the click: a help click is consumed, an automatic selection
        /// is cleared, and the key is held down until DataGrid_MouseUp releases it, so the grid
        /// handles the click with it pressed.
        /// </summary>
        private void DataGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (DataGridAutoSelected)
            {
                DataGrid.UnselectAll();
            }
            DataGridAutoSelected = false;
            D.keybd_event(162, 0, 1, 0); // Ctrl- Taste niedergedrückt
        }

        /// <summary>
        /// Releases the key pressed in DataGrid_PreviewMouseDown and updates the buttons.
        /// </summary>
        private void DataGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            D.keybd_event(162, 0, 2, 0);     // Ctrl-Taste wieder hoch
            CtrlButtons();
        }

        private void DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (DataGrid.SelectedIndex >= 0)
            {
            }
        }

        private void DataGrid_ManipulationBoundaryFeedback(object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)   // UserControl unterdückt Komplettabscrollen der grid (wird im windows touch weiter propagiert)
        {
            e.Handled = true;
        }

        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            int currentRowIndex = e.Row.GetIndex();
        }

        private void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void DataGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// While D.PreventFocusLost is set, keyboard focus cannot leave the page.
        /// </summary>
        private void Page_PreviewLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e) { e.Handled = D.PreventFocusLost;}

        /// <summary>
        /// Requires Abl.Ready. The grid is hidden and m2D is stored as the calling menu before
        /// navigating to the mRechtWink menu.
        /// </summary>
        private void ButtonKippwinkelErmitteln_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!Abl.Ready()) return;
            DataGrid.Visibility = Visibility.Hidden;
            D.CallMenü = D.tMenü.m2D;
            App.AppWindow.NavigateToMenü(D.tMenü.mRechtWink, true);
        }

        private void ButtonKippwinkelManuell_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            StartWinkelEingabe(true);
        }

        /// <summary>
        /// Opens the angle entry, either decimal in one box or degrees, minutes and seconds in
        /// three, depending on D.WinkelDezimal. The Kippwinkel flag tells WinkelEnterDelegate
        /// whether the value is the Kippwinkel or a Bezugsachse angle. The menu bar stays disabled
        /// until HandleOk or HandleCancel closes the keypad.
        /// </summary>
        private void StartWinkelEingabe(bool Kippwinkel)
        {
            DoEingabeKippwinkel = Kippwinkel;
            if (D.WinkelDezimal)
            {
                D.ShowNumTast(150, 300, true, TextBoxEingabe);
                CanvasEingabe.Visibility = Visibility.Visible;
                TextBoxEingabe.Clear(); TextBoxEingabe.Focus();
            }
            else
            {
                D.ShowNumTast(150, 300, true, TextBoxDeg);
                CanvasEingabeDMS.Visibility = Visibility.Visible;
                TextBoxDeg.Clear(); TextBoxMin.Clear(); TextBoxSec.Clear(); TextBoxDeg.Focus();
            }
            // The keypad's OK reaches WinkelEnterDelegate through HandleOk.
            D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(WinkelEnterDelegate));
            CanvasLowerMenüleiste.IsEnabled = false;
        }
        /// <summary>
        /// Runs when the keypad confirms. In degree-minute-second form the degree field is required
        /// and empty minutes or seconds count as 0; h holds minutes and m holds seconds, combined
        /// as ((seconds / 60) + minutes) / 60 + degrees, so 30, 15 and 36 give 30.26. The entry
        /// canvas is hidden even when parsing fails, and then nothing is applied. Returns true in
        /// every case.
        /// </summary>
        public bool WinkelEnterDelegate()
        {
            string s;
            double d = 0;

            bool ok = true;
            if (D.WinkelDezimal)
            {
                s = TextBoxEingabe.Text; ok = ok && double.TryParse(s, out d);
                CanvasEingabe.Visibility = Visibility.Hidden;
            }
            else
            {
                double i = 0;
                double h = 0;
                double m = 0;
                s = TextBoxDeg.Text; ok = ok && double.TryParse(s, out i);
                s = TextBoxMin.Text; ok = ok && (s == "" || double.TryParse(s, out h));
                s = TextBoxSec.Text; ok = ok && (s == "" || double.TryParse(s, out m));
                d = m / 60 + h;
                d /= 60;
                d += i;
                CanvasEingabeDMS.Visibility = Visibility.Hidden;
            }
            // A new Kippwinkel takes effect at once in the label and the graph.
            if (ok && DoEingabeKippwinkel)
            {
                D.KippWinkel_2D = d;
                LabelWinkel.Content = D.sWinkel(D.tSendDest.Grid, D.KippWinkel_2D);
                DrawAll();
            }
            else if (ok)
            {
                // A Bezugsachse angle is stored in hundred-thousandths of a degree and truncated:
                // 30.26 becomes 3026000.
                EingabeBezugWinkel = (int)(d * 100000);
                Bezugsachse(true);
            }
            return true;
        }

        private void TextBoxEingabe_KeyDown(object sender, KeyEventArgs e)
        {
            // D.PositionEditKeyDownHandled decides whether the key is swallowed.
            e.Handled = D.PositionEditKeyDownHandled((TextBox)sender, e.Key, 3, 4);
            return;
        }

        /// <summary>
        /// OK is only enabled while the box is not empty.
        /// </summary>
        private void TextBoxEingabe_KeyUp(object sender, KeyEventArgs e)
        {
            string s = ((TextBox)sender).Text;
            App.AppWindow.ButtonOk.IsEnabled = s.Length > 0;
        }

        private void TextBoxEingabe_PreviewLostKeyboardFocus(Object sender, KeyboardFocusChangedEventArgs e) {
            e.Handled = D.PreventFocusLost;
        }

        /// <summary>
        /// The keypad types into whichever box got focus; selecting all lets the first key replace
        /// the old text.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            D.NT.TB = (TextBox)sender; D.NT.TB.SelectAll();
        }

        private void ButtonGrafikZeigen_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Toggles the shared graph flag and applies the matching layout.
            D.GrafikZeigen2D = !D.GrafikZeigen2D;
            ShowGrafik();
        }

        private void ButtonBohrung_Click(object sender, RoutedEventArgs e)
        {
			if (D.ShowHelp(sender, e)) return;
            // StartMessen returning false means the measurement did not start. With a side chosen,
            // the grid jumps to the pending row that will receive the X value.
            if (!App.AppWindow.StartMessen(ButtonBohrung, Abl.tMessaufgabe.maBohrungDurchm)) return;
            if (xAchse != 0)
            {
                int i = NextXValLstIdx(Abl.tMessaufgabe.maBohrungDurchm);
                DataGridRefreshAndPos(i);
            }
        }

        private void ButtonBohrungMittelpunkt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (!App.AppWindow.StartMessen(ButtonBohrungMittelpunkt, Abl.tMessaufgabe.maBohrungsMittelpunkt)) return;
            if (xAchse != 0)
            {
                int i = NextXValLstIdx(Abl.tMessaufgabe.maBohrungsMittelpunkt);
                DataGridRefreshAndPos(i);
            }
        }

        private void ButtonWelle_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // If an mtWelle measurement is already running and waiting at a step, the click
            // continues it instead of starting a new one: the wait flag is cleared, blinking stops
            // and the button shows active.
            if (Abl.AktMessaufgabe == Abl.tMessaufgabe.maWelle)
            {
                if (Abl.MessaufgabeStepWait)
                {
                    Abl.MessaufgabeStepWait = false;
                    D.ResetBlinkButton();
                    D.ShowButtonAktive(ButtonWelle, true, true);
                }
            }
            else
            { if (!App.AppWindow.StartMessen(ButtonWelle, Abl.tMessaufgabe.maWelle)) return; }
            if (xAchse != 0)
            {
                int i = NextXValLstIdx(Abl.tMessaufgabe.maWelle);
                DataGridRefreshAndPos(i);
            }
        }

        /// <summary>
        /// Shared handler for both ButtonWerkstückGekippt buttons, which act as toggles that
        /// exclude each other. xAchse follows the active one: ButtonWerkstückGekippt gives 1,
        /// ButtonWerkstückGekipptLinks gives -1, none gives 0.
        /// </summary>
        private void ButtonWerkstückGekippt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (sender == ButtonWerkstückGekippt)
            {
                D.ShowButtonAktive(ButtonWerkstückGekippt, !D.IsButtonActive(ButtonWerkstückGekippt), false);
                if (D.IsButtonActive(ButtonWerkstückGekippt)) D.ShowButtonAktive(ButtonWerkstückGekipptLinks, false, false);
            }
            else
            {
                D.ShowButtonAktive(ButtonWerkstückGekipptLinks, !D.IsButtonActive(ButtonWerkstückGekipptLinks), false);
                if (D.IsButtonActive(ButtonWerkstückGekipptLinks)) D.ShowButtonAktive(ButtonWerkstückGekippt, false, false);
            }
            if (D.IsButtonActive(ButtonWerkstückGekippt)) xAchse = 1;
            else if (D.IsButtonActive(ButtonWerkstückGekipptLinks)) xAchse = -1;
            else xAchse = 0;
            CtrlButtons();
        }

        /// <summary>
        /// Fills the page with fixed sample data: a Kippwinkel of 90.27 degrees,
        /// D.xAchseMeasured_2D -1, six mtBohrungMitte rows, one mtBohrungDurchm and one mtWelle,
        /// each given its X through iMessValueX1, then a redraw and selection of grid row 0.
        /// </summary>
        private void DemoValues()
        {
            D.KippWinkel_2D = 90.27;
            LabelWinkel.Content = D.sWinkel(D.tSendDest.Grid, D.KippWinkel_2D);
            D.xAchseMeasured_2D = -1;
            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 1400149,
                iMessValueX1 = 2080153,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });
            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 1840411,
                iMessValueX1 = 1840100,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });
            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 1840378,
                iMessValueX1 = 1330111,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });
            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 1400010,
                iMessValueX1 = 1080252,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });
            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 970270,
                iMessValueX1 = 1330111,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });

            xIdx++;
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungMitte,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 970385,
                iMessValueX1 = 1840091,
                iValueExt1 = int.MaxValue,
                Comment = ""
            });

            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtBohrungDurchm,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 500201,
                iMessValueX1 = 500113,
                iValueExt1 = 700131,
                Comment = ""
            });
            AddMesswert(false, false, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtWelle,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = 1500120,
                iMessValueX1 = 500713,
                iValueExt1 = 400121,
                Comment = ""
            });
            DrawAll();
            DataGridRefreshAndPos(0);
        }

        private void ButtonDemo_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            DemoValues();
        }

        /// <summary>
        /// Least-squares line through the selected rows whose original X is known, in the form Z =
        /// a + slope * X; the slope expression equals (n*Sxy - Sx*Sy) / (n*Sxx - Sx^2). Points (0,
        /// 0) and (1000, 1000) give slope 1, a = 0 and a 45-degree line stored as 4500000.
        /// </summary>
        private void ButtonAusgleichsgerade_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            double x,y;  // Messpunktkoordinaten
            double num = 0, sy = 0, sx = 0, syy = 0, sxx = 0, sxy = 0;
            double a, b, winkeltan, Xret = 0, Zret = 0, Winkelret;
            double X0 = 0;
            for (int i = 0; i < DataGrid.SelectedItems.Count; i++) if (((Messwert)DataGrid.SelectedItems[i]).iValueX1Org != int.MaxValue)
                {
                    num++;
                    y = ((Messwert)DataGrid.SelectedItems[i]).iValueZ1Org; sy += y; syy += y * y;
                    x = ((Messwert)DataGrid.SelectedItems[i]).iValueX1Org; sx += x; sxx += x * x;
                    sxy += y * x;
                    X0 = x;
                }
            winkeltan = (sy * sx - num * sxy) / (sx * sx - num * sxx);
            a = (sy - sx * winkeltan) / num;
            // A NaN slope, or one above 100 (about 89.4 degrees), counts as vertical: the line
            // then passes through the last point's X at exactly 90 degrees.
            if (double.IsNaN(winkeltan) || winkeltan>100) { Zret = 0; Xret = X0; Winkelret = 90; }
            else
            {
                // Otherwise the line is stored by its Z intercept at X 0, and its angle is folded
                // into 0 to 180 degrees.
                Xret = 0; Zret = a;
                Winkelret = Math.Atan(winkeltan) * 180 / Math.PI; if (Winkelret < 0) Winkelret = 180 + Winkelret;
            }
            xIdx++;
            // The angle goes into iValueExt1 rounded to four decimals and scaled by 100000.
            AddMesswert(true, true, new Messwert
            {
                b2D = true,
                xAchseMeasured_2D = D.xAchseMeasured_2D,
                MesswertTyp = D.tMesswertTyp.mtGerade,
                NullpunktTyp = D.NullpunktTyp(),
                iId = NextMesswertId(),
                iValueZ1 = (int)Zret,
                iValueX1 = (int)Xret,
                iValueExt1 = (int)((Math.Round(Winkelret, 4)) * 100000),
                Comment = ""
            });
        }

        /// <summary>
        /// Builds a Kreis from the selected points. Two points are taken as the ends of a diameter:
        /// (0, 0) and (6000, 8000) give centre (3000, 4000) and diameter 10000. Three points go to
        /// KreisReg.Circle3Punkte; more points get a Taubin fit as the start value for a
        /// Levenberg-Marquardt fit. In both fitted cases a row is only added when the result code
        /// is 0, with erg.y as Z, erg.x as X and 2r as diameter.
        /// </summary>
        private void ButtonAusgleichskreis_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            List<Messwert> Points = new List<Messwert>();
            KreisReg Kr = new KreisReg();
            sCircle Cir = default(sCircle); // abgeschätzt
            sCircle erg = default(sCircle); // ermittelt
            int iMode, j;
            double Delta = 0.01;
            
            if (DataGrid.SelectedItems.Count == 2)
            {
                int x1= ((Messwert)DataGrid.SelectedItems[0]).iValueX1Org;
                int x2= ((Messwert)DataGrid.SelectedItems[1]).iValueX1Org;
                int z1= ((Messwert)DataGrid.SelectedItems[0]).iValueZ1Org;
                int z2= ((Messwert)DataGrid.SelectedItems[1]).iValueZ1Org;
                int Z1 = (z1 + z2)/2;
                int X1 = (x1 + x2) / 2;
                // Distance between the two points, used as the diameter.
                int Ext = (int) Math.Abs(Math.Sqrt(Math.Pow(z2-z1 ,2) + Math.Pow(x2-x1, 2)));
                xIdx++;
                AddMesswert(true, true, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtKreis,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = Z1,
                    iValueX1 = X1,
                    iValueExt1 = Ext,
                    Comment = ""
                });
            }
            else if (DataGrid.SelectedItems.Count == 3)
            {
                for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                {
                    // Only selected points with a known X are passed to the fit.
                    if (IsPunkt(i) && ((Messwert)DataGrid.SelectedItems[i]).iValueX1 != int.MaxValue) Points.Add((Messwert)DataGrid.SelectedItems[i]);
                }
                iMode = Kr.Circle3Punkte(Points, ref erg);
                if (iMode == 0)
                {
                    xIdx++;
                    AddMesswert(true, true, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtKreis,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)erg.y,
                        iValueX1 = (int)erg.x,
                        iValueExt1 = (int)(erg.r * 2),
                        Comment = ""
                    });
                }
            }
            else
            {
                for (int i = 0; i < DataGrid.SelectedItems.Count; i++)
                {
                    // Each usable point is added 100 times before fitting.
                    for (int a = 0; a < 100; a++)
                    {
                        if (IsPunkt(i) && ((Messwert)DataGrid.SelectedItems[i]).iValueX1 != int.MaxValue) Points.Add((Messwert)DataGrid.SelectedItems[i]);
                    }
                }
                iMode = Kr.CircleFitByTaubin(Points, ref Cir);
                iMode = Kr.CircleFitByLevenbergMarquardtFull(Points, Cir, Delta, ref erg);
                if (iMode == 0)
                {
                    xIdx++;
                    AddMesswert(true, true, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtKreis,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)erg.y,
                        iValueX1 = (int)erg.x,
                        iValueExt1 = (int)(erg.r * 2),
                        Comment = ""
                    });
                }
            }
        }

        /// <summary>
        /// Finds the foot of the perpendicular from the selected point to the selected line and
        /// returns the distance. The point is item 0 if its type is mtBohrungDurchm,
        /// mtBohrungMitte, mtWelle or mtKreis, else item 1. With the X axis row selected the foot
        /// is (xP, 0), with the Z axis row (0, zP). Otherwise the line's slope and intercept come
        /// from its stored angle, or from the two end points of an Abstand row.
        /// </summary>
        private double AbstandSelectedPunktVonGerade(out Messwert MwP, out Messwert MwG,
            out double xS, out double zS, out double xP, out double zP) // Schnittp., Punkt
        {
            double b, n;
            int iP = 1, iG = 0;
            Messwert Mw0 = (Messwert)DataGrid.SelectedItems[0], Mw1 = (Messwert)DataGrid.SelectedItems[1];
            if (D.MesswertTypIsElementOf(Mw0.MesswertTyp,
                  new List<D.tMesswertTyp> {D.tMesswertTyp.mtBohrungDurchm, D.tMesswertTyp.mtBohrungMitte,
                                              D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtKreis }))
            { iP = 0; iG = 1; }
            MwP = (Messwert)DataGrid.SelectedItems[iP];
            MwG = (Messwert)DataGrid.SelectedItems[iG];
            xP = MwP.iValueX1; zP = MwP.iValueZ1;
            if (D.LstMesswerte2D[LstIdxX()].Selected) { xS = xP; zS = 0; }  // normale Messaufgabe (Bezug ist Kipptischdrehachse)
            else
                if (D.LstMesswerte2D[LstIdxZ()].Selected) { xS = 0; zS = zP; }  // Bezug ist horizontal
            else
                {
                    double m = MwG.iValueX1;
                    double mz = MwG.iValueZ1;
                    if (D.MesswertTypIsElementOf(MwG.MesswertTyp, new List<D.tMesswertTyp> { D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ }))
                    {
                        double w = (double)MwG.iValueExt1 / 100000;
                        n = Math.Tan(w * D.cDegToRad);
                        b = mz - n * m;
                    }
                    else // der Abstand wird von der Mitte zu beiden Punkten gemacht
                    {
                        double m1 = MwG.iValueX2;
                        double mz1 = MwG.iValueZ2;
                        D.GeradeAusPunkten(m, mz, m1, mz1, out n, out b);
                    }
                    // A NaN or steep slope is treated as vertical: the foot keeps the point's Z
                    // and takes the line's X.
                    if (double.IsNaN(n) || n>100) { 
                        zS=zP;
                        xS=m;
                    } else
                    {
                        // The perpendicular through the point is Z = -X/n + (zP + xP/n); equating
                        // it with Z = nX + b gives the foot. For n 1, b 0 and the point (0, 2000):
                        // xS = 2000 / 2 = 1000 and zS = 1000, at a distance of about 1414.
                        double xS1 = zP + (1 / n) * xP;
                        xS = (xS1 - b) / (n + 1 / n);
                        zS = n * xS + b;
                    }
                }
            return Math.Sqrt(D.Sqr(zP - zS) + D.Sqr(xP - xS));
        }

        /// <summary>
        /// Creates Abstand rows. Two points give the centre distance from their original
        /// coordinates; for each point with a diameter, two more rows run from the other point to
        /// the far and near edge of that circle along the connecting line. Example: P0 (0, 0) with
        /// diameter 2000 and P1 (10000, 0) give 10000, then 11000 ending at X -1000 and 9000 ending
        /// at X 1000.
        /// </summary>
        private void ButtonAbstand_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Returns when the selection no longer fits the enable rule in CtrlButtons.
            if (!((SelectedMesspunktCount == 2 && SelectedGeradeCount == 0) || (SelectedMesspunktCount == 1 && SelectedGeradeCount == 1))) return;
            Messwert Mw0 = (Messwert)DataGrid.SelectedItems[0];
            Messwert Mw1 = (Messwert)DataGrid.SelectedItems[1];
            // The ids go into each new row's comment; their order shows from which point a length
            // is measured.
            string sId0 = Mw0.sId;
            string sId1 = Mw1.sId;
            if (SelectedMesspunktCount == 2)
            {
                double x0 = Mw0.iValueX1Org;
                double x1 = Mw1.iValueX1Org;
                double z0 = Mw0.iValueZ1Org;
                double z1 = Mw1.iValueZ1Org;
                // Centre distance, truncated to int.
                int Ext = (int)Math.Sqrt(D.Sqr(z1 - z0) + D.Sqr(x1 - x0));
                xIdx++;
                AddMesswert(true, false, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtAbstand,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)z0,
                    iValueX1 = (int)x0,
                    iValueZ2 = (int)z1,
                    iValueX2 = (int)x1,
                    iValueExt1 = Ext,
                    Comment = "[" + sId0 + "/" + sId1 + "]"
                });

                // An iValueExt1 other than int.MaxValue means the first point has a diameter.
                if (Mw0.iValueExt1 != int.MaxValue)
                {
                    double Di = (double)Ext + Mw0.iValueExt1 / 2;  // Halber Durchmesser wird addiert
                    // The end point lies on the line from P1 towards P0, scaled by Di / Ext, so it
                    // ends half a diameter beyond or before P0's centre.
                    double x = x1 + Di / Ext * (x0 - x1);
                    double z = z1 + Di / Ext * (z0 - z1);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)z1,
                        iValueX1 = (int)x1,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId1 + "/" + sId0 + "]"
                    });  // von P2 gesehen
                    Di = (double)Ext - Mw0.iValueExt1 / 2;  // Halber Durchmesser wird abgezogen
                    x = x1 + Di / Ext * (x0 - x1);
                    z = z1 + Di / Ext * (z0 - z1);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)z1,
                        iValueX1 = (int)x1,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId1 + "/" + sId0 + "]"
                    });  // von P2 gesehen
                }
                // Same for the second point's circle, measured from the first point.
                if (Mw1.iValueExt1 != int.MaxValue)
                {
                    double Di = (double)Ext + Mw1.iValueExt1 / 2;  // Halber Durchmesser wird addiert
                    double x = x0 + Di / Ext * (x1 - x0);
                    double z = z0 + Di / Ext * (z1 - z0);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)z0,
                        iValueX1 = (int)x0,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId0 + "/" + sId1 + "]"
                    });  // von P1 gesehen
                    Di = (double)Ext - Mw1.iValueExt1 / 2;  // Halber Durchmesser wird abgezogen
                    x = x0 + Di / Ext * (x1 - x0);
                    z = z0 + Di / Ext * (z1 - z0);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)z0,
                        iValueX1 = (int)x0,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId0 + "/" + sId1 + "]"
                    });  // von P1 gesehen
                }
                // The rows were added with Refresh false, so the graph and grid are updated once
                // here.
                DrawAll(); DataGridRefreshAndPos(0);
            }
            else if (SelectedMesspunktCount == 1)
            {
                double Abst; // Abstand
                Messwert MwP; // Punkt
                Messwert MwG; // Gerade
                double xS, zS; // Schnittpunkt
                double xP; // Punkt
                double zP;
                // The point-to-line case uses iValueX1 and iValueZ1, not the original coordinates
                // used for two points.
                Abst = AbstandSelectedPunktVonGerade(out MwP, out MwG, out xS, out zS, out xP, out zP);
                xIdx++;
                AddMesswert(true, false, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtAbstand,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)zP,
                    iValueX1 = (int)xP,
                    iValueZ2 = (int)zS,
                    iValueX2 = (int)xS,
                    iValueExt1 = (int)Abst,
                    Comment = "[" + sId0 + "/" + sId1 + "]"
                });
                // With a diameter at the point, two more rows run from the foot to the far and
                // near edge of that circle.
                if (MwP.iValueExt1 != int.MaxValue)
                {
                    double Di = Abst + MwP.iValueExt1 / 2;  // Halber Durchmesser wird addiert
                    double x = xS + Di / Abst * (xP - xS);
                    double z = zS + Di / Abst * (zP - zS);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)zS,
                        iValueX1 = (int)xS,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId0 + "/" + sId1 + "]"
                    });
                    Di = Abst - MwP.iValueExt1 / 2;  // Halber Durchmesser wird abgezogen
                    x = xS + Di / Abst * (xP - xS);
                    z = zS + Di / Abst * (zP - zS);
                    AddMesswert(true, false, new Messwert
                    {
                        b2D = true,
                        xAchseMeasured_2D = D.xAchseMeasured_2D,
                        MesswertTyp = D.tMesswertTyp.mtAbstand,
                        NullpunktTyp = D.NullpunktTyp(),
                        iId = NextMesswertId(),
                        iValueZ1 = (int)zS,
                        iValueX1 = (int)xS,
                        iValueZ2 = (int)z,
                        iValueX2 = (int)x,
                        iValueExt1 = (int)Math.Abs(Di),
                        Comment = "[" + sId0 + "/" + sId1 + "]"
                    });
                }
                DrawAll(); DataGridRefreshAndPos(0);
            }
        }

        /// <summary>
        /// Creates Schnittpunkt rows. With one point selected, the item of type mtBohrungDurchm,
        /// mtWelle or mtKreis is the circle and the other item the line, and both intersections are
        /// added; with two lines, their single crossing is added.
        /// </summary>
        private void ButtonSchnittpunkt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            Messwert Mw0 = (Messwert)DataGrid.SelectedItems[0];
            Messwert Mw1 = (Messwert)DataGrid.SelectedItems[1];
            string sId0 = Mw0.sId;
            string sId1 = Mw1.sId;
            if (SelectedMesspunktCount == 1) // Das sind die Schnittpunkte von Gerade mit Punkt (Kreis)
            {
                int a = 0, b = 1;
                int x, y;
                if (D.MesswertTypIsElementOf(Mw0.MesswertTyp,
                   new List<D.tMesswertTyp> { D.tMesswertTyp.mtBohrungDurchm,
                                              D.tMesswertTyp.mtWelle, D.tMesswertTyp.mtKreis }))
                { a = 1; b = 0; }
                Messwert MwG = ((Messwert)DataGrid.SelectedItems[a]);
                Messwert MwP = ((Messwert)DataGrid.SelectedItems[b]);
                double r = 0;
                double x0 = 0, x1 = 0, y0 = 0, y1 = 0, m = 0, b1 = 0, px, pz;
                px = MwG.iValueX1; pz = MwG.iValueZ1;
                if (D.MesswertTypIsElementOf(MwG.MesswertTyp, new List<D.tMesswertTyp> { D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ }))
                {

                    r = (double)MwG.iValueExt1 / 100000;
                    m = Math.Tan(r * D.cDegToRad);
                    b1 = pz - m * px;
                }
                else // der Schnittpunkt ist in der Mitte zwischen den Punkten
                {
                    x0 = MwG.iValueX1;
                    x1 = MwG.iValueX2;
                    y0 = MwG.iValueZ1;
                    y1 = MwG.iValueZ2;
                    D.GeradeAusPunkten(x0, y0, x1, y1, out m, out b1);
                }
                x = MwP.iValueX1;
                y = MwP.iValueZ1;
                // Radius from the stored diameter, halved with integer division.
                double d = MwP.iValueExt1 / 2;

                // Substituting Z = m*X + b1 into the circle around (x, y) with radius d and
                // dividing by 1 + m^2 gives X^2 + ma*X + mb = 0, and both roots are used. Example:
                // centre (0, 0), diameter 10000 and the line m 0, b1 3000 give ma 0, mb -16000000
                // and intersections at X 4000 and -4000, both at Z 3000.
                double ma = (2 * m * b1 - 2 * m * y - 2 * x) / (1 + Math.Pow(m, 2));
                double mb = (Math.Pow(b1, 2) + Math.Pow(x, 2) + Math.Pow(y, 2) - Math.Pow(d, 2) - 2 * b1 * y) / (1 + Math.Pow(m, 2));
                double sx = -ma / 2 + Math.Sqrt(Math.Pow(ma / 2, 2) - mb);
                double sy = m * sx + b1;
                xIdx++;
                AddMesswert(true, false, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtSchnittpunkt,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)sy,
                    iValueX1 = (int)sx,
                    Comment = "[" + sId0 + "/" + sId1 + "]"
                });
                sx = -ma / 2 - Math.Sqrt(Math.Pow(ma / 2, 2) - mb);
                sy = m * sx + b1;
                xIdx++;
                AddMesswert(true, false, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtSchnittpunkt,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)sy,
                    iValueX1 = (int)sx,
                    Comment = "[" + sId0 + "/" + sId1 + "]"
                });
            }
            else // Zwei Geraden
            {
                double[] px = new double[2];
                double[] x1 = new double[2];
                double[] py = new double[2];
                double[] y1 = new double[2];
                double[] m = new double[2];
                double[] b = new double[2];
                double sx, sy;
                
                // Each line comes from its stored angle and point, or, for an Abstand row, from
                // its two end points.
                for (int i = 0; i < 2; i++)
                {
                    px[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueX1;
                    py[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueZ1;
                    if (D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[i]).MesswertTyp,
                           new List<D.tMesswertTyp> { D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ }))
                    {
                        double r = (double)((Messwert)DataGrid.SelectedItems[i]).iValueExt1 / 100000;
                        m[i] = Math.Tan(r * D.cDegToRad);
                        b[i] = py[i] - m[i] * px[i];
                    }
                    else // der Schnittpunkt ist in der Mitte zwischen den Punkten
                    {
                        x1[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueX2;
                        y1[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueZ2;
                        D.GeradeAusPunkten(px[i], py[i], x1[i], y1[i], out m[i], out b[i]);
                    }
                }
                //  y[0]=m[0] * x[0] + b[0];
                //  y[1]=m[1] * x[1] + b[1];
                // 0=m[0] * x + b[0] - m[1] * x - b[1];
                // 0=x * (m[0]-m[1]) + b[0] - b[1];
                // 0=(b[0] - b[1]) + x * (m[0]-m[1]);
                // x = (b[1] - b[0]) / (m[0] - m[1]);
                sx = (b[1] - b[0]) / (m[0] - m[1]);
                // Both lines give the same Z at the crossing; the one with the smaller slope is
                // used.
                if (m[0] < m[1]) sy = m[0] * sx + b[0];
                else sy = m[1] * sx + b[1];
                xIdx++;
                AddMesswert(true, false, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtSchnittpunkt,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)sy,
                    iValueX1 = (int)sx,
                    Comment = "[" + sId0 + "/" + sId1 + "]"
                });
            }
            DrawAll();
            DataGridRefreshAndPos(0);
        }

        /// <summary>
        /// Acts only on two lines with no point selected; the lines come from the original
        /// coordinates.
        /// </summary>
        private void ButtonWinkelZwischenGeraden_Click(object sender, RoutedEventArgs e)
        { // das sind die Schnittwinkel von zwei Geraden
            if (D.ShowHelp(sender, e)) return;
            if (SelectedMesspunktCount == 0 && SelectedGeradeCount == 2)
            {
                double[] x0 = new double[2];
                double[] x1 = new double[2];
                double[] z0 = new double[2];
                double[] z1 = new double[2];
                double[] m = new double[2];
                double[] b = new double[2];
                double w;
                string sId0 = ((Messwert)DataGrid.SelectedItems[0]).sId;
                string sId1 = ((Messwert)DataGrid.SelectedItems[1]).sId;
                double sx, sy, w0, w1;
                for (int i = 0; i < 2; i++)
                {
                    x0[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueX1Org;
                    z0[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueZ1Org;
                    if (D.MesswertTypIsElementOf(((Messwert)DataGrid.SelectedItems[i]).MesswertTyp,
                           new List<D.tMesswertTyp> { D.tMesswertTyp.mtGerade, D.tMesswertTyp.mtX, D.tMesswertTyp.mtZ }))
                    {
                        w = (double)((Messwert)DataGrid.SelectedItems[i]).iValueExt1 / 100000;
                        // An angle of exactly 90 degrees is marked by slope 10000 and intercept 0
                        // instead of a tangent.
                        if (w == 90) { m[i] = 10000; b[i] = 0; }
                        else
                        {
                            m[i] = Math.Tan(w * D.cDegToRad);
                            b[i] = z0[i] - m[i] * x0[i];
                        }
                    }
                    else // der Schnittpunkt ist in der Mitte zwischen den Punkten
                    {
                        x1[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueX2Org;
                        z1[i] = ((Messwert)DataGrid.SelectedItems[i]).iValueZ2Org;
                        D.GeradeAusPunkten(x0[i], z0[i], x1[i], z1[i], out m[i], out b[i]);
                    }
                }
                // When D.IsSenkrechte treats a line as vertical, the crossing lies at that line's
                // X and takes its Z from the other line.
                if (D.IsSenkrechte(ref m[0], ref b[0]))
                {
                    sx = x0[0];
                    sy = m[1] * sx + b[1];
                }
                else if (D.IsSenkrechte(ref m[1], ref b[1]))
                {
                    sx = x0[1];
                    sy = m[0] * sx + b[0];
                }
                else
                {
                    sx = (b[1] - b[0]) / (m[0] - m[1]);
                    if (m[0] < m[1]) sy = m[0] * sx + b[0];
                    else sy = m[1] * sx + b[1];
                }
                // Both directions are folded into 0 to 180 degrees. If their difference is
                // negative, 180 is added to it and to w0: 30 and 120 degrees give -90, then w 90
                // and w0 210.
                w0 = Math.Atan(m[0]) * 180 / Math.PI; if (w0 < 0) w0 += 180;
                w1 = Math.Atan(m[1]) * 180 / Math.PI; if (w1 < 0) w1 += 180;
                w = w0 - w1; if (w < 0) { w0 += 180; w += 180; }
                xIdx++;
                // Besides the angle in iValueExt1, iValueZ2 and iValueX2 carry the two line
                // directions, all in hundred-thousandths of a degree, with the crossing as the
                // row's point.
                AddMesswert(true, true, new Messwert
                {
                    b2D = true,
                    xAchseMeasured_2D = D.xAchseMeasured_2D,
                    MesswertTyp = D.tMesswertTyp.mtWinkel,
                    NullpunktTyp = D.NullpunktTyp(),
                    iId = NextMesswertId(),
                    iValueZ1 = (int)sy,
                    iValueX1 = (int)sx,
                    iValueExt1 = (int)(w * 100000),
                    Comment = "[" + sId0 + "/" + sId1 + "]",
                    iValueZ2 = (int)(w0 * 100000),
                    iValueX2 = (int)(w1 * 100000)
                });
            }
        }

        private void dSwitch(ref double Val1, ref double Val2)
        {
            double s = Val1;
            Val1 = Val2;
            Val2 = s;
        }

        /// <summary>
        /// Makes the first selected point the alternative origin; its X and Z become D.xNull_2D and
        /// D.zNull_2D, which CopyLstMesswerte2DToLstMesswerte subtracts from every exported row.
        /// </summary>
        private void ButtonAlternativerNullpunkt_Click(object sender, RoutedEventArgs e)
        {
            bool found = false;
            if (D.ShowHelp(sender, e)) return;
            Messwert NP;
            // Count > 2 guards the index Count - 3, where the Nullpunkt row is expected.
            if (D.LstMesswerte2D.Count > 2) if (D.LstMesswerte2D[D.LstMesswerte2D.Count-3].MesswertTyp == D.tMesswertTyp.mtNullpunkt)
            {
                    NP = D.LstMesswerte2D[D.LstMesswerte2D.Count - 3];
                    found = true;
            }
            if (!found)
            {
                NP = new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtNullpunkt, Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtNullpunkt], iId = 0 };
                // Inserting at Count - 2 places the row before the Z and X axis rows, so after the
                // insert it sits at Count - 3.
                D.LstMesswerte2D.Insert(D.LstMesswerte2D.Count - 2, NP);
            }
            D.NullDefined_2D = true;
            D.xNull_2D = ((Messwert)DataGrid.SelectedItems[0]).iValueX1;
            D.zNull_2D = ((Messwert)DataGrid.SelectedItems[0]).iValueZ1;
            D.LstMesswerte2D[D.LstMesswerte2D.Count - 3].iValueX1 = D.xNull_2D;
            D.LstMesswerte2D[D.LstMesswerte2D.Count - 3].iValueZ1 = D.zNull_2D;
            DataGridRefreshAndPos(D.LstMesswerte2D.Count - 3);
        }

        /// <summary>
        /// With no line selected, the angle is typed in first and Bezugsachse runs from
        /// WinkelEnterDelegate; with an axis row selected, it runs directly.
        /// </summary>
        private void ButtonBezugsachse_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (SelectedGeradeCount == 0) { StartWinkelEingabe(false); }
            else Bezugsachse(false);
        }

        /// <summary>
        /// Defines the reference axis from two selected points. The Bezugsachse row is expected
        /// fourth from last; the row is created even when fewer than two points are selected, but
        /// it is only filled when exactly two are.
        /// </summary>
        private void Bezugsachse(bool MitBezugsWinkel)
        {
            int[] x = new int[2];
            int[] z = new int[2];
            int idGerade = 0;
            bool XRef = true;
            int[] Pkt = new int[] { -1, -1 };
            int g = 0;
            double w;
            bool found = false;
            Messwert BA;
            if (D.LstMesswerte2D.Count > 3) if (D.LstMesswerte2D[D.LstMesswerte2D.Count - 4].MesswertTyp == D.tMesswertTyp.mtBezugsachse)
                {
                    BA = D.LstMesswerte2D[D.LstMesswerte2D.Count - 4];
                    found = true;
                }
            if (!found)
            {
                BA = new Messwert { b2D = true, MesswertTyp = D.tMesswertTyp.mtBezugsachse, Image1 = D.aMesswertTypImage1[(int)D.tMesswertTyp.mtBezugsachse], iId = 0 };
                // Inserting at Count - 3 places the row before the third-last row, normally the
                // Nullpunkt, so after the insert it is fourth from last.
                D.LstMesswerte2D.Insert(D.LstMesswerte2D.Count - 3, BA);
            }
            // Sorts the selection: an X or Z axis row sets XRef and idGerade, any other line only
            // g, and each non-line row fills Pkt[0], then Pkt[1].
            for (int j = 0; j < DataGrid.SelectedItems.Count; j++)
            {
                if (IsGerade(j))
                {
                    if (((Messwert)DataGrid.SelectedItems[j]).MesswertTyp == D.tMesswertTyp.mtX) { idGerade = j; XRef = true; }
                    else if (((Messwert)DataGrid.SelectedItems[j]).MesswertTyp == D.tMesswertTyp.mtZ) { idGerade = j; XRef = false; }
                    else g = j;
                }
                else { if (Pkt[0] == -1) Pkt[0] = j; else Pkt[1] = j; };
            }
            if (SelectedMesspunktCount == 2)
            {

                D.BezugDefined_2D = false;
                double m, mz;
                for (int i = 0; i < 2; i++)
                {
                    x[i] = ((Messwert)DataGrid.SelectedItems[Pkt[i]]).iValueX1;
                    z[i] = ((Messwert)DataGrid.SelectedItems[Pkt[i]]).iValueZ1;
                }
                D.GeradeAusPunkten(x[0], z[0], x[1], z[1], out m, out mz);
                // The direction of the two points is folded into 0 to 180 degrees and scaled by
                // 100000. A typed angle is subtracted; otherwise choosing the Z axis subtracts 90
                // degrees. Points (0, 0) and (1000, 1000) give 4500000; with the Z axis, -4500000;
                // with a typed 30.26, 1474000.
                w = Math.Atan(m) * 180 / Math.PI; if (w < 0) w += 180;
                w *= 100000;
                if (MitBezugsWinkel) { w -= EingabeBezugWinkel; }
                else
                {
                    if (!XRef) w -= 9000000;
                }
                D.BezugDefined_2D = true;
                D.BezugWinkel_2D = (int)w;
                // The second selected point becomes the rotation centre used by xzBezogen, and the
                // values are copied into the Bezugsachse row.
                D.xNullBezug_2D = x[1];
                D.zNullBezug_2D = z[1];
                D.LstMesswerte2D[D.LstMesswerte2D.Count - 4].iValueExt1 = D.BezugWinkel_2D;
                D.LstMesswerte2D[D.LstMesswerte2D.Count - 4].iValueX1 = D.xNullBezug_2D;
                D.LstMesswerte2D[D.LstMesswerte2D.Count - 4].iValueZ1 = D.zNullBezug_2D;
                DataGridRefreshAndPos(D.LstMesswerte2D.Count - 4);
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
        {
            D.ShowHelp(sender, e);
        }

        /// <summary>
        /// Converts canvas X to PDF page units: the canvas width maps to 195 units starting at 12,
        /// matching the clip square drawn in ButtonSavePDF_Click.
        /// </summary>
        public double XinPdf(double XinCanvas)
        {
            return 12+(XinCanvas / CanvasGraph.Width) * 195;
        }
        /// <summary>
        /// PDF Y runs upwards, so canvas Y is flipped: 0 maps to 205 and a distance equal to the
        /// canvas width maps to 10. The width is used for both axes so the drawing keeps its
        /// proportions.
        /// </summary>
        public double YinPdf(double YinCanvas)
        {
            return 205 - (YinCanvas / CanvasGraph.Width) * 195;
        }
        public double WidthInPdf(double WidthInCanvas)
        {
            return (WidthInCanvas / CanvasGraph.Width) * 195;
        }
        public double HeightInPdf(double HeightInCanvas)
        {
            return (HeightInCanvas / CanvasGraph.Width) * 195;
        }
        /// <summary>
        /// Font sizes are divided by 1.3: size 16 becomes about 12.3.
        /// </summary>
        public double PdfFontSize(double FontSize)
        {
            return FontSize/1.3;
        }

        /// <summary>
        /// White text becomes black so it shows on the page; bold text uses the bold font, and the
        /// baseline is moved down by 5 units.
        /// </summary>
        public void PdfText(TextBlock t)
        {
            System.Drawing.Color c;
            double FontType = Pdf.FontNormal;
            if (t.FontWeight == FontWeights.Bold) FontType = Pdf.FontBold;
            if (t.Foreground == Brushes.White) c = System.Drawing.Color.Black; else c = Pdf.WpfBrushToDrawingColor(t.Foreground);
            Pdf.DrawText (XinPdf(t.Margin.Left), YinPdf(t.Margin.Top)-5, PdfFontSize(t.FontSize), FontType, c, PdfFileWriter.TextJustify.Left, t.Text);
        }

        /// <summary>
        /// Strokes with an opacity of exactly 0.05 are not exported; the line width is divided by 3
        /// and the dash pattern is kept.
        /// </summary>
        public void PdfLine(Line l)
        {
            if (l.Stroke.Opacity == 0.05) return;
            System.Drawing.Color c = System.Drawing.Color.Black;
            if (l.Stroke != null) { 
                if (l.Stroke == Brushes.White) c = System.Drawing.Color.Black; 
                else c = Pdf.WpfBrushToDrawingColor(l.Stroke);
            }
            Pdf.DrawLine(XinPdf(l.X1), YinPdf(l.Y1), XinPdf(l.X2), YinPdf(l.Y2), l.StrokeThickness / 3, c, l.StrokeDashArray);
        }

        /// <summary>
        /// Ellipses filled black or white are exported filled, all others as outlines; the Y passed
        /// is the lower edge, Top plus Height, because PDF Y is flipped.
        /// </summary>
        public void PdfEllipse(Ellipse e)
        {
            if (e.Stroke.Opacity == 0.05) return;
            if (e.Fill == Brushes.Black || e.Fill == Brushes.White)
                Pdf.DrawOval(XinPdf(e.Margin.Left), YinPdf(e.Margin.Top+e.Height), WidthInPdf(e.Width), HeightInPdf(e.Height), PaintOp.Fill, e.StrokeDashArray);
            else
                Pdf.DrawOval(XinPdf(e.Margin.Left), YinPdf(e.Margin.Top+e.Height), WidthInPdf(e.Width), HeightInPdf(e.Height), PaintOp.Stroke, e.StrokeDashArray);
        }

        private void DrawHappyFace(PdfFileWriter.PdfContents Contents)
        {
            Contents.SaveGraphicsState();
            Contents.Translate(42.5, 75);
            Contents.SetColorNonStroking(System.Drawing.Color.Yellow);
            Contents.DrawOval(-15.0, -10.0, 30.0, 20.0, PaintOp.Fill);
            Contents.SetLineWidth(0.2);
            Contents.SetColorNonStroking(System.Drawing.Color.White);
            Contents.SetColorStroking(System.Drawing.Color.Black);
            Contents.DrawOval(-7.5, 0.0, 5.0, 5.0, PaintOp.CloseFillStroke);
            Contents.DrawOval(2.5, 0.0, 5.0, 5.0, PaintOp.CloseFillStroke);
            Contents.SetColorNonStroking(System.Drawing.Color.Black);
            Contents.MoveTo(-6.0, -4.0);
            Contents.LineTo(6.0, -4.0);
            Contents.Translate(0, 0);
            Contents.MoveTo(20, 20);
            PointD P1 = new PointD(20, 20);
            PointD P2 = new PointD(25, 15);
            SizeD S = new SizeD(11, 11);
            Pdf.Contents.DrawArc(P1, P2, S, 0, ArcType.SmallClockWise, BezierPointOne.LineTo);
            Contents.SetPaintOp(PaintOp.Stroke);
            Contents.RestoreGraphicsState();
        }
        /// <summary>
        /// Draws the arc from pStart to pEnd with radii RX and RY, then lines from (X0, Y0) to both
        /// ends, in black at width 0.5 inside its own saved graphics state.
        /// </summary>
        public void PdfArc(Arc a)
        {
            if (a.Stroke.Opacity == 0.05) return;
            Pdf.Contents.SaveGraphicsState();
            Pdf.Contents.SetLineWidth(0.5);
            Pdf.SetStrokeColor(System.Drawing.Color.Black);
            Pdf.Contents.SetColorNonStroking(System.Drawing.Color.Black);
            Pdf.Contents.MoveTo(XinPdf(a.X0), YinPdf(a.Y0));
            PointD P1 = new PointD(XinPdf(a.pStart.X), YinPdf(a.pStart.Y));
            PointD P2 = new PointD(XinPdf(a.pEnd.X), YinPdf(a.pEnd.Y));
            SizeD S = new SizeD(WidthInPdf(a.RX), HeightInPdf(a.RY));
            Pdf.Contents.DrawArc(P1, P2, S, 0, ArcType.SmallCounterClockWise, BezierPointOne.MoveTo);
            Pdf.DrawLine(XinPdf(a.X0), YinPdf(a.Y0), XinPdf(a.pStart.X), YinPdf(a.pStart.Y));
            Pdf.DrawLine(XinPdf(a.X0), YinPdf(a.Y0), XinPdf(a.pEnd.X), YinPdf(a.pEnd.Y));
            Pdf.Contents.SetPaintOp(PaintOp.Stroke);
            Pdf.Contents.RestoreGraphicsState();
        }

        /// <summary>
        /// With 500 or more files in the data folder, the user must confirm first. The file name is
        /// built from "2D" and the current time, and the file is shown after export.
        /// </summary>
        private void ButtonSaveTxt_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
           MessageBoxResult UserChoice = MessageBoxResult.Yes;
            if (D.FileCount(D.MessDataPath) >= 500) UserChoice = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, App.AppWindow.LblMsgErgListeVoll.Content + " " + App.AppWindow.LblMsgTrotzdemSpeichern.Content, "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
			if (UserChoice == MessageBoxResult.No) return;

			string Path = D.MessDataPath + "\\" + D.FileNamePrj("2D", DateTime.Now) + ".txt";
			D.ExportLstMesswerte(Path, D.LstMesswerte2D, false);
            D.ShowFile(Path);
        }

        /// <summary>
        /// Builds the PDF: page one gets the header and the graph by replaying the canvas children
        /// in their drawing order. PdfDataGrid then adds the list pages, and every page gets a
        /// border and a footer with its 1-based number. The button stays disabled during the
        /// export, and afterwards D.DeleteOldestFiles runs on the data folder.
        /// </summary>
        private void ButtonSavePDF_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            MessageBoxResult UserChoice = MessageBoxResult.Yes;
            if (D.FileCount(D.MessDataPath) >= 500) UserChoice = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, App.AppWindow.LblMsgErgListeVoll.Content + " " + App.AppWindow.LblMsgTrotzdemSpeichern.Content, "", WPFMessageBox.MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);
            if (UserChoice == MessageBoxResult.No) return;

            ButtonSavePDF.IsEnabled = false;
            string FilePath = D.MessDataPath + "\\" + D.FileNamePrj("2D", DateTime.Now) + ".pdf";

            Pdf = new Pdf();
            Pdf.LstContents.Clear();
            Pdf.LstContents.Add(Pdf.CreateDocument(false, FilePath));
            Pdf.Contents.SaveGraphicsState();
            Pdf.KopfSeite1(LbTxt2DMessung.Content.ToString());
            // Clips everything that follows to the graph square from 11 to 204 units; restoring
            // the graphics state after the loop removes the clip again.
            Pdf.DrawRectangle(11, 11, 193, 193, PaintOp.ClipPathEor);
            for (int x = 0; x < CanvasGraph.Children.Count; x++)
            {
                if (CanvasGraph.Children[x] is TextBlock) PdfText(CanvasGraph.Children[x] as TextBlock);
                if (CanvasGraph.Children[x] is Line) PdfLine(CanvasGraph.Children[x] as Line);
                if (CanvasGraph.Children[x] is Ellipse) PdfEllipse(CanvasGraph.Children[x] as Ellipse);
                if (CanvasGraph.Children[x] is Arc) PdfArc(CanvasGraph.Children[x] as Arc);
            }
            Pdf.Contents.RestoreGraphicsState();

            PdfDataGrid();
            // Pdf.Contents is switched to each page in turn so the border and footer land on that
            // page.
            for (int i = 0; i < Pdf.LstContents.Count; i++)
            {
                Pdf.Contents = Pdf.LstContents[i];
                Pdf.RandPlusFussZeile(LbTxt2DMessung.Content.ToString(), i + 1);
            }
            Pdf.SaveDocument();

			D.ShowFile(FilePath);
            D.DeleteOldestFiles(D.MessDataPath);
            ButtonSavePDF.IsEnabled = true;
		}

        /// <summary>
        /// Writes the result rows, without the fixed tail, from the one just above it down to index
        /// 0. top starts at 0, so the first row opens a page, and each page starts at 274 under a
        /// title line. A row takes 12 units, or 14 with a second value line; a separator is drawn
        /// only while the next row still fits. Example: the first row at 274 draws its separator at
        /// 273 and leaves top at 262.
        /// </summary>
        private void PdfDataGrid()
        {
            double top = 0;
            for (int i = D.LstMesswerte2D.Count - FixedRows() - 1; i >= 0; i--)
            {
                // Below 15 units there is no room for another row, so a new page is added with its
                // header line and title.
                if (top < 15)
                {
                    Pdf.LstContents.Add(Pdf.AddPage(false));
                    Pdf.DrawLine(10, 285, 205, 285, 0.2, System.Drawing.Color.Black, null);
                    Pdf.DrawText(108.5, 287, 12, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Center, LblxtMesswertliste.Content.ToString());
                    top = 274;
                }
                Pdf.DrawText(13, top + 5, 15, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Left, D.LstMesswerte2D[i].sId);
                if (D.LstMesswerte2D[i].Image1 != null)
                {
                    Pdf.DrawImagefromUri(30, top, 10, 10, D.LstMesswerte2D[i].Image1);
                }
                Pdf.DrawText(80, top + 5, 15, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, D.LstMesswerte2D[i].sValue1Func(true, D.tSendDest.Grid, true, false));
                if (D.LstMesswerte2D[i].Image2 != null)
                {
                    Pdf.DrawImagefromUri(100, top, 10, 10, D.LstMesswerte2D[i].Image2);
                }
                string s;
                bool Flag;
                s = D.LstMesswerte2D[i].sValue2Func(D.tSendDest.Grid, out Flag);
                // The second value is printed only when it is not empty.
                if (s != "")
                {
                    Pdf.DrawText(150, top + 5, 15, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, s);
                }
                s = D.LstMesswerte2D[i].sValue1Func(true, D.tSendDest.Grid, false, true);
                // A non-empty second line for the first value moves the row down 6 units instead
                // of 4.
                if (s != "")
                {
                    top -= 6;
                    Pdf.DrawText(80, top + 5, 15, Pdf.FontNormal, System.Drawing.Color.Black, PdfFileWriter.TextJustify.Right, s);
                }
                else top -= 4;
                if (top - 8 >= 15) Pdf.DrawLine(10, top + 3, 205, top + 3, 0.2, System.Drawing.Color.Black, null);
                top -= 8;
            }
        }
    }
}
