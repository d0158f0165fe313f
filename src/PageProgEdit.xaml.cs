/*
 * Builds a touch-driven editor for a measuring program: each entry of Prog.LstProg becomes a row
 * Canvas cloned from a XAML template and inserted into StackPanel, and the rows are turned back
 * into Prog structures when the program is saved. Rows sit between the first and the last child of
 * StackPanel, and each row stores its (int)D.tMesswertTyp as a string in its Uid; every load,
 * save, numbering and delete path reads the type from there. New rows come from dragging a palette
 * image onto the list. Value buttons open the numeric or text keyboard over a hidden TextBox
 * linked through Tag. The Editing and NumEditing flags decide whether HandleOk and HandleCancel
 * close a keyboard or finish the page. Row setup works on the shared field CanvasProgZeileCopy,
 * and loaded values pass through the fields PH, P1, P2 and PD, so each clone has to be set up and
 * inserted before the next one is made.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ISO286LibCSharp;
using System.Windows.Threading;

namespace _817_WPF
{
    public partial class PageProgEdit: Page
	{
        /// <summary>
        /// One-shot timer: its Tick renumbers the rows once and then stops itself. The interval is
        /// set in the constructor.
        /// </summary>
        DispatcherTimer TimerRefresh = new DispatcherTimer();

        /// <summary>
        /// Program header taken from the list on load and written back first on save.
        /// ButtonSaveAs_Click changes its SaveAs value in place.
        /// </summary>
        Prog.sHeader PH;
        /// <summary>
        /// Holds an entry in the older single-point format while FillEditorFromList converts it
        /// into P1.
        /// </summary>
        Prog.sEinMesspunkt P1Alt;
        /// <summary>
        /// Current single-point entry. SetupCanvasEinMesspunkt reads it when SetDefaults is false,
        /// and FillListFromEditor reuses it as scratch space.
        /// </summary>
        Prog.sEinMesspunktNeu P1;
        /// <summary>
        /// Current two-point entry, used the same way by SetupCanvasZweiMesspunkte and
        /// FillListFromEditor.
        /// </summary>
        Prog.sZweiMesspunkte P2;
        Prog.sDelay PD;
        Prog.sOhneWert PO;
        /// <summary>
        /// StackPanel height captured from XAML in the constructor. CtrlStackPanelHeight never
        /// shrinks the panel below this value.
        /// </summary>
        double StackPanelVisHeight;
        /// <summary>
        /// Type chosen by the last press on a palette image. The one-argument
        /// CreateCanvasProgZeileCopy and GetCanvasTypeProgZeile build rows of this type.
        /// </summary>
        public D.tMesswertTyp NewMT = D.tMesswertTyp.mtNone_;
        /// <summary>
        /// True while the numeric keypad edits a value. It is kept exclusive with Editing by every
        /// method that starts an edit.
        /// </summary>
        bool NumEditing = false;
        bool Editing = false;
        /// <summary>
        /// Passed to D.ShowNumTast, and picks which set of horizontal limits StartNumEditing uses
        /// to place the keypad.
        /// </summary>
        bool Minus = true;

        /// <summary>
        /// Changes made here to template controls, such as moving ButtonTolAbstandISO and
        /// TextBoxTolAbstandISO onto the left edge of ButtonTolAbstandPM, carry over into every
        /// row, because rows are cloned from the serialized templates. The Canvas.Left attached
        /// property is written out with them.
        /// </summary>
        public PageProgEdit()
        {
            InitializeComponent();
            StackPanelVisHeight = StackPanel.Height;
  
            // Bedienelement unsichtbar
            StackPanelWerkzeug.Visibility = Visibility.Hidden;
            CanvasWerkzeug.Visibility = Visibility.Hidden;
            TextBoxNamen.Visibility = Visibility.Hidden;
            ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Hidden;
			
            // Und Positionen etwas ändern
            Canvas.SetLeft(ButtonTolAbstandISO, Canvas.GetLeft(ButtonTolAbstandPM));
            Canvas.SetLeft(TextBoxTolAbstandISO, Canvas.GetLeft(ButtonTolAbstandPM) + 5);

            // The interval is one second, so the renumbering in TimerRefresh_Tick runs one second
            // after the timer is started.
            TimerRefresh.Tick += new EventHandler(TimerRefresh_Tick);
			TimerRefresh.Interval = new TimeSpan(0, 0, 0, 1, 0);	// 1 Sekunden

			LabelX.Visibility = Visibility.Hidden;
			LabelY.Visibility = Visibility.Hidden;
            CanvasBitteWarten.Visibility = Visibility.Hidden;
			// Made visible for the lifetime of this page. Page_Unloaded hides it again.
			App.AppWindow.BorderLongerHG1.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Labels are translated after loading, so only controls present in the page at that time
        /// are covered. The copy made by XamlWriter carries the translated text into rows created
        /// later.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Und jetzt noch die Labels der Bedienelemente anpassen
            Translate.TranslateChildControls(this, 0);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
			App.AppWindow.BorderLongerHG1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Name the program was loaded under. HandleOk compares it with the name button to detect a
        /// rename.
        /// </summary>
        string ProgName = "";
        /// <summary>
        /// Order matters: Prog.Load must fill Prog.LstProg before FillEditorFromList reads it, and
        /// the panel height is only recomputed once all rows exist. Always returns true.
        /// </summary>
        public bool ProgLoad(string _ProgName)
        {
            ProgName = _ProgName;
            ButtonNamen.Content = ProgName;
            Prog.Load(ProgName);
            FillEditorFromList();
            CtrlStackPanelHeight();
            return true;
        }

        /// <summary>
        /// Renumbers all rows without touching the calculation combo boxes (Diff 0), then stops so
        /// it fires only once per start.
        /// </summary>
        public void TimerRefresh_Tick(object sender, EventArgs e)
        {
            UpdateIds(1, 0);
            TimerRefresh.Stop();
        }

        // Wird gebraucht wenn aus NUM-TAST oder Tastatur die Page-Ownership zurückgewechselt wird
        public bool HandleCancel()
        {
            // Returns false whenever a keyboard edit was open and has just been cancelled. Only
            // with no edit in progress does it return true, letting the caller leave the page.
            if (NumEditing)
            {
                HandleNumEditingCancel();
                return false;
            }
            else if (Editing)
            {
                HandleEditingCancel();
                return false;
            }
            else return true;
        }

        // Wird gebraucht wenn aus NUM-TAST oder Tastatur die Page-Ownership zurückgewechselt wird
        public bool HandleOk()
        {
            // While an edit is open, OK only confirms that edit and returns false. Otherwise the
            // rows are written back into Prog.LstProg and saved.
            if (NumEditing)
            {
                HandleNumEditingOk();
                return false;
            }
            else if (Editing)
            {
                HandleEditingOk();
                return false;
            }
            else
            {
                FillListFromEditor();
                // A rename deletes the file under the old name before saving under the new one.
                // Without a rename the program is saved over its current name.
                if (ProgName != ButtonNamen.Content.ToString())
                {
                    Prog.Delete(ProgName);
                    ProgName = ButtonNamen.Content.ToString();
                }
                Prog.Save(ProgName);
                return true;
            }
        }

        /// <summary>
        /// Hides the TextBox the keypad was editing. Its button keeps its old content, because the
        /// value is only copied over by an enter delegate.
        /// </summary>
        private void HandleNumEditingCancel()
        {
            D.NT.TB.Visibility = Visibility.Hidden;

            D.HideNumTast();
            D.PreventFocusLost = false;
            NumEditing = false;
        }

        /// <summary>
        /// Runs the enter delegate registered on the keypad (TextBoxNumEnterDelegate or
        /// TextBoxDelayEnterDelegate), which copies the value into the button before the keypad is
        /// hidden.
        /// </summary>
        private void HandleNumEditingOk()
        {
            D.NT.EnterDelegate();
            D.HideNumTast();
            NumEditing = false;

        }

        /// <summary>
        /// Text-keyboard counterpart of HandleNumEditingCancel. The button keeps its old content.
        /// </summary>
        private void HandleEditingCancel()
        {
            D.T.TB.Visibility = Visibility.Hidden;
            D.HideTastatur();
            D.PreventFocusLost = false;
            Editing = false;
        }

        /// <summary>
        /// Editing is cleared only when the keyboard's enter delegate accepts the input. A rejected
        /// ISO code keeps the keyboard open, and the page stays in editing mode.
        /// </summary>
        private bool HandleEditingOk()
        {
            if (D.T.HandleEnterDelegate())
            {
                Editing = false;
                return true;
            }
            else return false;
        }

        public void CloseCancel() { }
        public void CloseOk() { }

        // StackPanel im Editor mit der Program-Liste laden
        void FillEditorFromList()
        {
            // Walks Prog.LstProg in order. Header entries update the save buttons, and every other
            // entry becomes one row inserted just before the last StackPanel child, so rows keep
            // the list order.
            D.tMesswertTyp MT;
            bool UnknownMesswertTyp = false;

            ImageProgNullpunktFahrt.Visibility = Visibility.Visible;
            ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Hidden;

            // For programs with more than 50 entries the wait overlay stays up until the loop
            // ends.
            if (Prog.LstProg.Count > 50) CanvasBitteWarten.Visibility = Visibility.Visible;

            // in die Scrolling Liste einfüllen
            int Cnt;
            int Idx = 0;
            for (int i = 0; i < Prog.LstProg.Count; i++)
            {
                // Only the first ten iterations force a repaint of the panel, which limits the
                // time spent redrawing on long programs.
                if (i < 10) D.Refresh(StackPanel);  // für Progressbar und dass es nicht so lange dauert!
                if (Prog.LstProg[i] is Prog.sHeader)
                {
                    PH = (Prog.sHeader)Prog.LstProg[i];
                    D.SetOkButtonWithUid(ButtonSaveInMwList, PH.SaveInMwList);
                    ButtonSaveAs.Content = Prog.sSave[(int)PH.SaveAs];
                }
                else
                {
                    // Reset per entry, because it is passed as SetDefaults below: known types are
                    // filled from the stored fields, and unknown ones get an empty default row.
                    UnknownMesswertTyp = false;
                    if (Prog.LstProg[i] is Prog.sEinMesspunkt)
                    {
                        // Older single-point entries become the newer format with both calculation
                        // indexes at 0, so SetupCanvasEinMesspunkt can read everything from P1.
                        P1Alt = (Prog.sEinMesspunkt)Prog.LstProg[i];
                        MT = P1Alt.MesswertTyp;
                        P1 = new Prog.sEinMesspunktNeu();
                        P1.CalcIdx1 = 0;
                        P1.CalcIdx2 = 0;
                        P1.MesswertTyp = P1Alt.MesswertTyp;
                        P1.Pos = P1Alt.Pos;
                    }
                    else if (Prog.LstProg[i] is Prog.sEinMesspunktNeu)
                    {
                        P1 = (Prog.sEinMesspunktNeu)Prog.LstProg[i];
                        MT = P1.MesswertTyp;
                    }
                    else if (Prog.LstProg[i] is Prog.sZweiMesspunkte)
                    {
                        P2 = (Prog.sZweiMesspunkte)Prog.LstProg[i];
                        MT = P2.MesswertTyp;
                    }
                    else if (Prog.LstProg[i] is Prog.sOhneWert)
                    {
                        // Only one zero-point travel is offered: while such a row exists, the
                        // palette shows the disabled image instead of the draggable one.
                        PO = (Prog.sOhneWert)Prog.LstProg[i];
                        MT = PO.MesswertTyp;
                        if (MT == D.tMesswertTyp.mtNullpunktFahrt)
                        {
                            ImageProgNullpunktFahrt.Visibility = Visibility.Hidden;
                            ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Visible;
                        }
                    }
                    else if (Prog.LstProg[i] is Prog.sDelay)
                    {
                        PD = (Prog.sDelay)Prog.LstProg[i];
                        MT = PD.MesswertTyp;
                    }
                    else
                    {
                        // Unknown entries still get a row based on the single-point template, but
                        // its Uid holds mtNone_. UpdateId hides its number, and FillListFromEditor
                        // has no case for it, so it is dropped on the next save.
                        MT = D.tMesswertTyp.mtNone_;
                        UnknownMesswertTyp = true;
                    }

                    // Einzelnes Programmelement in eine Progressdarstellung umwandeln und einfügen 
                    Cnt = VisualTreeHelper.GetChildrenCount(StackPanel);
                    // Cnt - 1 is the index of the last child, so the new row goes in front of it.
                    // The same index is passed on for the calculation combo boxes, which then list
                    // every earlier row.
                    CreateCanvasProgZeileCopy(Cnt - 1, MT, UnknownMesswertTyp);
                    StackPanel.Children.Insert(Cnt - 1, CanvasProgZeileCopy);
                    // Numbers each row as it is added. Idx carries the running number across
                    // iterations, and Diff 0 leaves the combo boxes as SetupCanvasEinMesspunkt
                    // selected them.
                    UpdateId(Cnt-1, ref Idx, 1, 0);
                }
            }
            StackPanel.Visibility = Visibility.Visible;
            // Renumbers once more over the complete list, without changing any combo box
            // selections.
            UpdateIds(1, 0);
            CanvasBitteWarten.Visibility = Visibility.Hidden;
        }

        void FillListFromEditor()
        {
            // Prog.LstProg is rebuilt from scratch, so its order matches the rows on screen. The
            // header always comes first.
            Prog.LstProg.Clear();

            // Only SaveInMwList is read back from its button. SaveAs is already current in PH
            // because ButtonSaveAs_Click writes it directly.
            PH.SaveInMwList = D.GetOkButtonUid(ButtonSaveInMwList);
            Prog.LstProg.Add(PH);

            Canvas C;
            D.tMesswertTyp MT;

            int Count = VisualTreeHelper.GetChildrenCount(StackPanel);

            // Index 0 and the last child are skipped, so only the rows between them are read.
            for (int i = 1; i < Count - 1; i++)
            {
                C = StackPanel.Children[i] as Canvas;
                // The row type comes from the Uid set by CreateCanvasProgZeileCopy.
                // Convert.ToInt32 throws if a child's Uid is not a number.
                MT = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
                // Types with no case here, such as mtNone_, are not written back, so such rows
                // vanish from the saved program.
                switch (MT)
                {
                    case D.tMesswertTyp.mtDistanz:
                    case D.tMesswertTyp.mtSymmetrie:
                    case D.tMesswertTyp.mtAntastenUnten:
                    case D.tMesswertTyp.mtAntastenOben:
                    case D.tMesswertTyp.mtBohrungOben:
                    case D.tMesswertTyp.mtBohrungUnten:
                    case D.tMesswertTyp.mtWelleVonUnten:
                    case D.tMesswertTyp.mtWelleVonOben:
                    case D.tMesswertTyp.mtBohrungMitte:
                        P1 = CreateProgEinMesspunktFromCanvas(MT, C);
                        Prog.LstProg.Add(P1);
                        break;
                    case D.tMesswertTyp.mtBohrungDurchm:
                    case D.tMesswertTyp.mtWelle:
                    case D.tMesswertTyp.mtNut:
                    case D.tMesswertTyp.mtSteg:
                        P2 = CreateProgZweiMesspunkteFromCanvas(MT, C);
                        Prog.LstProg.Add(P2);
                        break;
                    case D.tMesswertTyp.mtNullpunkt:
                    case D.tMesswertTyp.mtNullpunktFahrt:
                        PO = CreateProgOhneWertFromCanvas(MT, C);
                        Prog.LstProg.Add(PO);
                        break;
                    case D.tMesswertTyp.mtDelay:
                        PD = CreateProgDelayFromCanvas(MT, C);
                        Prog.LstProg.Add(PD);
                        break;
                }
            }
        }

        /// <summary>
        /// ImageCopy1 is the floating copy of a palette image while it is dragged. It is created on
        /// mouse down and removed on mouse up.
        /// </summary>
        Image ImageCopy1 = new Image();
        Image ImageCopy2 = new Image();
        /// <summary>
        /// Set on mouse down and cleared by the first mouse up, so a drop is handled only once per
        /// drag.
        /// </summary>
        bool ImageStepMove = false;

        /// <summary>
        /// The mapping crosses names: the ...VonUnten images yield the ...Oben types and the
        /// reverse. SetupCanvasEinMesspunkt undoes the same crossing to pick the row icon, so both
        /// tables have to be changed together. Images not listed leave NewMT unchanged.
        /// </summary>
        private void SetNewMTTypeFromImage(Image Img)
        {
            if (Img == ImageProgAntastenVonUnten) NewMT = D.tMesswertTyp.mtAntastenOben;
            else if (Img == ImageProgAntastenVonOben) NewMT = D.tMesswertTyp.mtAntastenUnten;
            else if (Img == ImageProgBohrung) NewMT = D.tMesswertTyp.mtBohrungDurchm;
            else if (Img == ImageProgWelle) NewMT = D.tMesswertTyp.mtWelle;
            else if (Img == ImageProgBohrungVonUnten) NewMT = D.tMesswertTyp.mtBohrungOben;
            else if (Img == ImageProgBohrungVonOben) NewMT = D.tMesswertTyp.mtBohrungUnten;
            else if (Img == ImageProgWelleVonUnten) NewMT = D.tMesswertTyp.mtWelleVonOben;
            else if (Img == ImageProgWelleVonOben) NewMT = D.tMesswertTyp.mtWelleVonUnten;
            else if (Img == ImageProgNut) NewMT = D.tMesswertTyp.mtNut;
            else if (Img == ImageProgSteg) NewMT = D.tMesswertTyp.mtSteg;
            else if (Img == ImageProgCalcDistanz) NewMT = D.tMesswertTyp.mtDistanz;
            else if (Img == ImageProgCalcSymmetrie) NewMT = D.tMesswertTyp.mtSymmetrie;
            else if (Img == ImageProgDelay) NewMT = D.tMesswertTyp.mtDelay;
            else if (Img == ImageProgWNullpunkt) NewMT = D.tMesswertTyp.mtNullpunkt;
            else if (Img == ImageProgBohrungMitte) NewMT = D.tMesswertTyp.mtBohrungMitte;
            else if (Img == ImageProgNullpunktFahrt) NewMT = D.tMesswertTyp.mtNullpunktFahrt;
        }

        /// <summary>
        /// Starts a drag from the palette. The pressed image is cloned through XAML and added to
        /// MainGrid, and the move and up handlers go on the copy, because XamlWriter does not
        /// serialize event handlers.
        /// </summary>
        private void ImageProg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            SetNewMTTypeFromImage(sender as Image);

            // Pointer position and the image's margin at the start of the drag. The move handler
            // adds the pointer offset to this margin.
            startPoint = e.GetPosition(MainGrid);
            OldMargin1 = (sender as Image).Margin;
            OldMargin2 = (sender as Image).Margin;
            OldMargin2.Top += 163;

            Thickness T = (sender as Image).Margin;
            string XamlString = XamlWriter.Save(sender as Image);
            ImageCopy1 = XamlReader.Parse(XamlString) as Image;

            MainGrid.Children.Add(ImageCopy1);
            ImageCopy1.PreviewMouseMove += new MouseEventHandler(ImageProg_PreviewMouseMove);
            ImageCopy1.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ImageProg_PreviewMouseLeftButtonUp);
            T.Left = T.Left - 100;
            ImageStepMove = true;
        }

        /// <summary>
        /// While the left button is held, the copy's margin equals its start margin plus the
        /// pointer's offset from startPoint. With a start margin of Left 20, Top 100 and a pointer
        /// moved by (50, -30), the copy sits at Left 70, Top 70.
        /// </summary>
        private void ImageProg_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(MainGrid);
			Vector diff = mousePos - startPoint;
            if(e.LeftButton  == MouseButtonState.Pressed)
            {
				Thickness  T = OldMargin1;
                T.Left = T.Left + diff.X;
                T.Top = T.Top + diff.Y;
                ImageCopy1.Margin = T;
                LabelX.Content = T.Left.ToString();
                LabelY.Content = T.Top.ToString();

                T = OldMargin1;
                T.Left = T.Left + diff.X;
                T.Top = T.Top + diff.Y;
			}
        }

		/// <summary>
		/// Drops the dragged image and inserts a new row of type NewMT with default values, then
		/// renumbers everything after the insertion point and shifts combo box selections by +1.
		/// </summary>
		private void ImageProg_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
            int Idx;
            bool ScrollTop = false;
            bool ScrollBottom = false;

            // Guards against a second mouse-up for the same drag, because the flag is only set
            // again by the next mouse down.
            if (!ImageStepMove) return;
            ImageStepMove = false;

            // Copy-Image im Main-Canvas löschen
            MainGrid.Children.Remove(ImageCopy1);

            // A copy dropped lower than the top of the lower menu bar appends the row, and a
            // zero-point travel row still goes to the front.
            if (ImageCopy1.Margin.Top > CanvasLowerMenüleiste.Margin.Top)
            {
                // A zero-point travel row is always placed at index 1, the first row slot, and its
                // palette image is disabled until the row is deleted.
                if (NewMT == D.tMesswertTyp.mtNullpunktFahrt)
                {
                    Idx = 1;
                    ImageProgNullpunktFahrt.Visibility = Visibility.Hidden;
                    ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Visible;
                    ScrollTop = true;
                }
                else
                {
                    // The last child index, so the row lands just before that trailing child.
                    Idx = VisualTreeHelper.GetChildrenCount(StackPanel) - 1;
                    ScrollBottom = true;
                }
            }
            else
            {
                if (NewMT == D.tMesswertTyp.mtNullpunktFahrt)
                {
                    Idx = 1;
                    ImageProgNullpunktFahrt.Visibility = Visibility.Hidden;
                    ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Visible;
                }
                else
                {
                    // The drop height plus the scroll offset gives a position in the list content,
                    // which GetProgZeilePosIdx turns into an insertion index.
                    Idx = GetProgZeilePosIdx((int)ImageCopy1.Margin.Top + ScrollViewer.VerticalOffset);   // Entscheidet über Einfügeposition
                    // A row dropped at the very front moves behind an existing zero-point travel
                    // row, so that row stays first.
                    if (Idx == 1)
                    {
                        if (Idx < StackPanel.Children.Count - 1)        // Nach dem Idx 0 
                        {
                            Canvas C = StackPanel.Children[Idx] as Canvas;
                            D.tMesswertTyp MTTest = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
                            if (MTTest == D.tMesswertTyp.mtNullpunktFahrt)
                            {
                                Idx++;
                            }
                        }
                    }
                }
            }

            // Element in die Scrolling Liste einfügen
            int Cnt = VisualTreeHelper.GetChildrenCount(StackPanel);
            // Builds the row with defaults from NewMT into CanvasProgZeileCopy. It must run before
            // the Insert that places that field.
            CreateCanvasProgZeileCopy(Idx);
            StackPanel.Children.Insert(Idx, CanvasProgZeileCopy);
			CtrlStackPanelHeight();
			// Diff 1 moves combo box selections at or above Idx up by one, so calculation rows
			// keep pointing at the same measurement.
			UpdateIds(Idx, 1);

            if (ScrollTop) ScrollViewer.ScrollToTop();
            if (ScrollBottom) ScrollViewer.ScrollToBottom();
		}

        // Nummerierung aller Programmzeilen neu setzen
        public void UpdateIds(int FromIdx, int Diff)
        {
            // Numbering runs only over the rows, children 1 to Count-2. Idx starts at 0, so the
            // first numbered row shows 001.
            int Count = VisualTreeHelper.GetChildrenCount(StackPanel);
            int Idx = 0;
            for (int i = 1; i < Count - 1; i++)
            {
                UpdateId(i, ref Idx, FromIdx, Diff);
            }
        }

        /// <summary>
        /// Finds the number label of the row at ChildIdx, bumps the running number Idx if that
        /// label is visible, and, when Diff is not 0, rebuilds and shifts the calculation combo
        /// boxes of calculation rows.
        /// </summary>
        public void UpdateId(int ChildIdx, ref int Idx, int FromIdx, int Diff)
        {
            D.tMesswertTyp MT = D.tMesswertTyp.mtNone_;
            Canvas C = null;
            Label LblIdx = null;

            C = StackPanel.Children[ChildIdx] as Canvas;
            MT = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
            // The label name depends on the template the row was cloned from. Zero-point, delay
            // and unknown rows hide their label, so they take no number and the numbers of
            // measuring rows stay consecutive.
            switch (MT)
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:
                    LblIdx = C.FindName("LblIdxEinMesspunkt") as Label;
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                    LblIdx = C.FindName("LblIdxZweiMesspunkte") as Label;
                    break;
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    LblIdx = C.FindName("LblIdxNullpunkt") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    break;
                case D.tMesswertTyp.mtDelay:
                    LblIdx = C.FindName("LblIdxDelay") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    break;
                default:
                    LblIdx = C.FindName("LblIdxEinMesspunkt") as Label;
                    LblIdx.Visibility = Visibility.Hidden;
                    break;
            }

            // Example: rows Distanz, Nullpunkt, Welle get the numbers 001, hidden, 002, formatted
            // with three digits.
            if (LblIdx.Visibility == Visibility.Visible)
            {
                Idx = Idx + 1;
                LblIdx.Content = Idx.ToString("000");
            }

            // Only calculation types carry the two combo boxes that refer to earlier row numbers.
            if (Diff != 0 && Prog.MesswertTypIsCalc(MT))
            {
                ComboBox CalcIdx1 = C.FindName("ComboBoxCalcIdx1") as ComboBox;
                UpdateComboBoxFromStackPanel(FromIdx, ChildIdx, CalcIdx1, Diff);
                ComboBox CalcIdx2 = C.FindName("ComboBoxCalcIdx2") as ComboBox;
                UpdateComboBoxFromStackPanel(FromIdx, ChildIdx, CalcIdx2, Diff);
            }
        }

        /// <summary>
        /// Refills CB with the numbers available before row Idx and moves the old selection by
        /// Diff. FromIdx is compared with the selected number itself.
        /// </summary>
        void UpdateComboBoxFromStackPanel(int FromIdx, int Idx, ComboBox CB, int Diff)
        {
            int Selected = 0;
            // With nothing selected, Selected stays 0.
            if (CB.SelectedItem != null) Selected = D.StrToInt32(CB.SelectedItem.ToString());
            FillComboBoxWithIdxsForCalcFromStackPanel(Idx, CB);

            // For a deletion (Diff -1), a selection equal to FromIdx is cleared and larger ones
            // drop by one. Example: FromIdx 3, Selected 5 gives "004", and Selected 2 stays "002".
            if (Diff == -1)
            {
                if (Selected == FromIdx)
                {
                    CB.SelectedItem = "";
                }
                else
                {
                    if (Selected > FromIdx) Selected += Diff;
                    CB.SelectedItem = Selected.ToString("000");
                }
            }
            else if (Diff == 1)
            {
                // For an insertion (Diff 1), selections at or above FromIdx rise by one: FromIdx
                // 2, Selected 2 gives "003". For any other Diff the list is refilled but nothing
                // is selected.
                if (Selected >= FromIdx) Selected += Diff;
                CB.SelectedItem = Selected.ToString("000");
            }
        }

        /// <summary>
        /// Lists, as three-digit strings, the numbers of rows before UntilIdx that a calculation
        /// may use. Rows that only take a number advance the counter without being listed, so the
        /// entries match the labels UpdateId shows.
        /// </summary>
        public void FillComboBoxWithIdxsForCalcFromStackPanel(int UntilIdx, ComboBox CB)
        {
            CB.Items.Clear();
            int Nr = 0;
            // The loop starts at child 1 and stops before UntilIdx, so only rows above the one
            // being set up are offered.
            for (int i = 1; i < UntilIdx; i++)
            {
                Canvas C = StackPanel.Children[i] as Canvas;
                D.tMesswertTyp MT = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
                if (Prog.MesswertTypForCalc(MT))
                {
                    Nr++;
                    CB.Items.Add(Nr.ToString("000"));
                }
                else if (Prog.MesswertTypForIdx(MT))
                {
                    Nr++;
                }
            }
        }

        /// <summary>
        /// New rows from the palette always use NewMT and default values.
        /// </summary>
        void CreateCanvasProgZeileCopy(int Idx)
        {
            CreateCanvasProgZeileCopy(Idx, NewMT, true);
        }
        /// <summary>
        /// Clones the template for MT through XAML into CanvasProgZeileCopy, tags it with the type,
        /// and wires and fills the copy through the matching Setup method. Idx is only used by
        /// single-point rows to fill their combo boxes. Types without a case keep the bare clone.
        /// </summary>
        void CreateCanvasProgZeileCopy(int Idx, D.tMesswertTyp MT, bool SetDefaults)
        {
            Object CanvasTypeProgZeile = GetCanvasTypeProgZeile(MT);
            string XamlString = XamlWriter.Save(CanvasTypeProgZeile);
            CanvasProgZeileCopy = XamlReader.Parse(XamlString) as Canvas;
            // Every other method recovers the row type from this Uid.
            CanvasProgZeileCopy.Uid = ((int)MT).ToString();

            switch (MT)
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:
                    SetupCanvasEinMesspunkt(Idx, MT, SetDefaults);
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                    SetupCanvasZweiMesspunkte(MT, SetDefaults);
                    break;
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    SetupCanvasNullpunkt(MT, SetDefaults);
                    break;
                case D.tMesswertTyp.mtDelay:
                    SetupCanvasDelay(MT, SetDefaults);
                    break;
            }
        }

        /// <summary>
        /// Digit limits for the numeric TextBoxes: Vk is passed as the integer-digit count and Nk
        /// as the decimal count.
        /// </summary>
        int Vk = 5;
        /// <summary>
        /// Read from the current resolution and unit once, when the page is constructed. A later
        /// change of D.Auflösung or D.Einheit does not reach this value.
        /// </summary>
        int Nk = D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Nk;

        /// <summary>
        /// The shared key filter from D decides which keys are blocked, given the Vk and Nk limits.
        /// </summary>
        private void TextBoxNum_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, Vk, Nk);
        }

        /// <summary>
        /// The delay time is limited to 3 integer digits and no decimals.
        /// </summary>
        private void TextBoxDelay_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = D.PositionEditKeyDownHandled(sender as TextBox, e.Key, 3, 0);
        }

        /// <summary>
        /// The ISO field takes new keys only while its text has at most 2 characters, unless the
        /// whole text is selected and will be replaced. Example: with "H7" a key is accepted; with
        /// "H7a" every key is swallowed.
        /// </summary>
        private void TextBoxISO_KeyDown(object sender, KeyEventArgs e)
        {
            if ((sender as TextBox).SelectedText == (sender as TextBox).Text) return;

            string All = (sender as TextBox).Text;
            int iLen = All.Length;
            e.Handled = iLen > 2;
        }

        /// <summary>
        /// Marking the event handled stops the window from bouncing when a touch scroll reaches the
        /// end of the list.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The delete image sits directly in its row Canvas, so its Parent is the row to remove.
        /// </summary>
        private void ImageProgStepDelete_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Canvas C = (sender as Image).Parent as Canvas;
            D.tMesswertTyp MT = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
            // Removing the zero-point travel row makes its palette image draggable again.
            if (MT == D.tMesswertTyp.mtNullpunktFahrt)
            {
                ImageProgNullpunktFahrt.Visibility = Visibility.Visible;
                ImageProgNullpunktFahrtDisabled.Visibility = Visibility.Hidden;
            }

            // Defaults to 1 if the row is not found among the children.
            int Idx = 1;

            for (int i = 1; i < StackPanel.Children.Count; i++)
            {
                if (StackPanel.Children[i] == C)
                {
                    Idx = i;
                    break;
                }
            }
            StackPanel.Children.Remove(C);
            CtrlStackPanelHeight();
            // Renumbers and shifts combo box selections by -1, using the removed row's former
            // child index.
            this.UpdateIds(Idx, -1);
        }

        private void ButtonEinheit_Click(object sender, RoutedEventArgs e)
        {

        }

		/// <summary>
		/// Calls both ISO 286 lookups with nominal size 10, once as shaft h7 and once as hole H7.
		/// </summary>
		private void ButtonTest_Click(object sender, RoutedEventArgs e)
		{
			unsafe{
				double iD1;
				double *pD1 = &iD1;
				double iD2;
				double *pD2 = &iD2;
				int Ret = Iso286Lib.Iso286Welle(10, "h7", out iD1, out iD2);
				Ret = Iso286Lib.Iso286Bohrung(10, "H7", out iD1, out iD2);
			}
        }

        /// <summary>
        /// Backspace is swallowed in the name field.
        /// </summary>
        private void TextBoxNamen_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = (e.Key == Key.Back);
        }

        /// <summary>
        /// A typed "/" is marked handled.
        /// </summary>
        private void TextBoxNamen_TextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = (e.Text == "/");
        }

        private void TextBoxNamen_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Zeichen, die in Dateinamen nicht erlaubt sind, abweisen
            string Allowed = Regex.Replace(e.Text, "[\\\\/:*?\"<>|]", string.Empty);
            // Input is rejected only when each of its characters is one of \ / : * ? " < > |. Text
            // that still has some other character after removal passes unchanged.
            e.Handled = (Allowed == string.Empty);
        }

        private void ButtonAntastGeschw_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ButtonAuflösung_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ButtonAbhebung_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns early when D.ShowHelp reports true, so the click is not treated as a toggle. The
        /// same guard begins the other click handlers.
        /// </summary>
        private void ButtonSaveInMwList_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.ToggleOkButtonUid(ButtonSaveInMwList);
        }

        private void ButtonSaveAs_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Steps SaveAs through its values and wraps to sNone once the incremented value
            // reaches 4. The button text comes from Prog.sSave at the same index.
            if ((int)++PH.SaveAs >= 4) PH.SaveAs = Prog.tSave.sNone;
            ButtonSaveAs.Content = Prog.sSave[(int)PH.SaveAs];
        }

        /// <summary>
        /// Stores TolArt on the clicked tolerance-type button and shows only the value buttons of
        /// that type, in the section the button belongs to. The button's name decides the section:
        /// the single-point row, the distance section of a two-point row, or any other button,
        /// treated as the position section.
        /// </summary>
        void SetTolArt(object sender, D.tTolArt TolArt)
        {
            bool Pos = true;
            bool Retry = false;
            Button Soll = null;
            Button Tol1 = null;
			Button Tol2 = null;
			Button TolPM = null;
			Button TolISO = null;
            Label ISO_U = null;
            Label ISO_O = null;

            // The tolerance type is kept on the button through D.SetButtonWithUid.
            // CreateProg...FromCanvas later reads it back from there.
            D.SetButtonWithUid(sender as Button, (int)TolArt, D.aTolArt[(int)TolArt]);
            Canvas C = (Canvas)(sender as Button).Parent;

            if ((sender as Button).Name == "ButtonTolArt")
            {
                Soll = C.FindName("ButtonSoll") as Button;
                Tol1 = C.FindName("ButtonTol1") as Button;
                Tol2 = C.FindName("ButtonTol2") as Button;
                TolPM = C.FindName("ButtonTolPM") as Button;
                Retry = true;
            }
            else if ((sender as Button).Name == "ButtonTolArtAbstand")
            {
                // Only the distance section has ISO controls. The ISO labels are recomputed here
                // from the current nominal distance and ISO text, so those buttons must already
                // hold their values when this runs.
                Pos = false;

                Retry = true;
                Soll = C.FindName("ButtonSollAbstand") as Button;
                Tol1 = C.FindName("ButtonTolAbstand1") as Button;
                Tol2 = C.FindName("ButtonTolAbstand2") as Button;
                TolPM = C.FindName("ButtonTolAbstandPM") as Button;
                TolISO = C.FindName("ButtonTolAbstandISO") as Button;
                ISO_U = C.FindName("LabelTolAbstandISO_U") as Label;
                ISO_O = C.FindName("LabelTolAbstandISO_O") as Label;
                CalcAndShowISO(C);
            }
            else
            {
                Retry = true;
                Soll = C.FindName("ButtonSollPos") as Button;
                Tol1 = C.FindName("ButtonTolPos1") as Button;
                Tol2 = C.FindName("ButtonTolPos2") as Button;
                TolPM = C.FindName("ButtonTolPosPM") as Button;
            }

            if (!Retry) return; // Nur wegen Warning/XamlPad!!!

            // taOff hides all tolerance inputs, taPlusMinus shows only the ± button, and taAB
            // shows the two limit buttons. taISO hides those three and, in the distance section
            // only, shows the ISO button and both limit labels.
            switch (TolArt)
            {
                case D.tTolArt.taOff:
                    Tol1.Visibility = Visibility.Hidden;
					Tol2.Visibility = Visibility.Hidden;
					TolPM.Visibility = Visibility.Hidden;
                    if ((sender as Button).Name == "ButtonTolArtAbstand")
                    {
                        TolISO.Visibility = Visibility.Hidden;
                        ISO_U.Visibility = Visibility.Hidden;
                        ISO_O.Visibility = Visibility.Hidden;
                    }
                    break;
                case D.tTolArt.taPlusMinus:
                    Tol1.Visibility = Visibility.Hidden;
                    Tol2.Visibility = Visibility.Hidden;
                    TolPM.Visibility = Visibility.Visible;
                    if ((sender as Button).Name == "ButtonTolArtAbstand")
                    {
                        TolISO.Visibility = Visibility.Hidden;
                        ISO_U.Visibility = Visibility.Hidden;
                        ISO_O.Visibility = Visibility.Hidden;
                    }
                    break;
                case D.tTolArt.taAB:
                    Tol1.Visibility = Visibility.Visible;
					Tol2.Visibility = Visibility.Visible;
					TolPM.Visibility = Visibility.Hidden;
                    if ((sender as Button).Name == "ButtonTolArtAbstand")
                    {
                        TolISO.Visibility = Visibility.Hidden;
                        ISO_U.Visibility = Visibility.Hidden;
                        ISO_O.Visibility = Visibility.Hidden;
                    }
                    break;
                case D.tTolArt.taISO:
                    Tol1.Visibility = Visibility.Hidden;
					Tol2.Visibility = Visibility.Hidden;
					TolPM.Visibility = Visibility.Hidden;
                    if ((sender as Button).Name == "ButtonTolArtAbstand")
                    {
                        TolISO.Visibility = Visibility.Visible;
                        ISO_U.Visibility = Visibility.Visible;
                        ISO_O.Visibility = Visibility.Visible;
                    }
                    break;
            }

        }
		/// <summary>
		/// Advances the button's stored tolerance type with a limit of 3 and applies it to the
		/// position section.
		/// </summary>
		private void ButtonTolArtPos_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            D.tTolArt TolArt = (D.tTolArt)D.SetNextButtonValueUid(sender as Button, 3);
            SetTolArt(sender, TolArt);
        }
        private void ButtonTolArtAbstand_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // The distance section passes 4 minus D.TolartDiff as the limit. It is the only
            // section with controls for taISO.
            D.tTolArt TolArt = (D.tTolArt)D.SetNextButtonValueUid(sender as Button, 4-D.TolartDiff);
            SetTolArt(sender, TolArt);
        }

        /// <summary>
        /// Stop mode shows the stop text and hides the time and unit, and delay mode shows them.
        /// The bool is stored on the button, where CreateProgDelayFromCanvas reads it.
        /// </summary>
        void SetDelay(object sender, bool Stop)
        {
            Canvas C = (Canvas)(sender as Button).Parent;
            Button ButtonDelayTime = C.FindName("ButtonDelayTime") as Button;
            Label LblUnitDelay = C.FindName("LblUnitDelay") as Label;

            if (Stop)
            {
                (sender as Button).Content = LblTxtStop.Content;
                ButtonDelayTime.Visibility = Visibility.Hidden;
                LblUnitDelay.Visibility = Visibility.Hidden;
            }
            else
            {
                (sender as Button).Content = LblTxtDelay.Content;
                ButtonDelayTime.Visibility = Visibility.Visible;
                LblUnitDelay.Visibility = Visibility.Visible;
            }
            D.SetBoolButtonUid(sender as Button, Stop);
        }
        /// <summary>
        /// Toggles the bool stored on the button and shows the matching mode.
        /// </summary>
        private void ButtonDelay_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            bool bDelayOrStop = D.ToggleBoolButtonUid(sender as Button);
            SetDelay(sender, bDelayOrStop);
        }

        /// <summary>
        /// Returns the node only when it is a Button, otherwise null.
        /// </summary>
        DependencyObject FindLogicalNode(Canvas can, string NodeName)
        {
            return LogicalTreeHelper.FindLogicalNode(can, NodeName) as Button;
        }

		/// <summary>
		/// Finds the value button Name in the current row copy and lays a hidden clone of
		/// TextBoxVorlage over it: 5 right, 6 down, 10 narrower. The button and the TextBox point
		/// to each other through Tag, the path every edit start and enter delegate uses.
		/// </summary>
		void SetupTextBoxButton(string Name, out Button Button, out TextBox TextBox)
		{
			Button = (CanvasProgZeileCopy as Canvas).FindName(Name) as Button;
			// The TextBox is added to the row Canvas itself, so TB.Parent is the row, which the
			// enter delegates use to find sibling controls.
			string XamlString = XamlWriter.Save(TextBoxVorlage);
			TextBox = XamlReader.Parse(XamlString) as TextBox;
			(CanvasProgZeileCopy as Canvas).Children.Add(TextBox);
			Canvas.SetLeft(TextBox, Canvas.GetLeft(Button) + 5);
			Canvas.SetTop(TextBox, Canvas.GetTop(Button) + 6);
			TextBox.Width = Button.Width - 10;
			TextBox.Text = "";
			TextBox.Visibility = Visibility.Hidden;
			Button.Tag = TextBox;
			TextBox.Tag = Button;
			// The delay time gets its own click and key handlers, so it only takes whole seconds.
			// Every other button edits a measuring value.
			if (Name == "ButtonDelayTime")
			{
				Button.Click += new RoutedEventHandler(ButtonDelayTime_Click);
				TextBox.KeyDown += new KeyEventHandler(TextBoxDelay_KeyDown);
			}
			else
			{
				Button.Click += new RoutedEventHandler(ButtonSoll_Click);
				TextBox.KeyDown += new KeyEventHandler(TextBoxNum_KeyDown);
			}

		}

        // Erstellen von Eingabeelemente
        void SetupCanvasEinMesspunkt(int Idx, D.tMesswertTyp MT)
        {
            // Overload that always sets up a single-point row with default values.
            SetupCanvasEinMesspunkt(Idx, MT, true);
        }
        /// <summary>
        /// Sets up the single-point row in CanvasProgZeileCopy. Idx is its future child index and
        /// bounds the combo box lists; with SetDefaults false every value comes from P1, so P1 must
        /// hold the entry being shown.
        /// </summary>
        void SetupCanvasEinMesspunkt(int Idx, D.tMesswertTyp MT, bool SetDefaults)
        {
            Image ImageActual = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepEinMesspunkt") as Image;
            // Row icons reverse the crossing in SetNewMTTypeFromImage, so each type shows the
            // palette image it was dragged from.
            switch (MT)
            {
                case D.tMesswertTyp.mtAntastenOben: ImageActual.Source = ImageProgAntastenVonUnten.Source; break;
                case D.tMesswertTyp.mtAntastenUnten: ImageActual.Source = ImageProgAntastenVonOben.Source; break;
                case D.tMesswertTyp.mtBohrungOben: ImageActual.Source = ImageProgBohrungVonUnten.Source; break;
                case D.tMesswertTyp.mtBohrungUnten: ImageActual.Source = ImageProgBohrungVonOben.Source; break;
                case D.tMesswertTyp.mtWelleVonOben: ImageActual.Source = ImageProgWelleVonUnten.Source; break;
                case D.tMesswertTyp.mtWelleVonUnten: ImageActual.Source = ImageProgWelleVonOben.Source; break;
                case D.tMesswertTyp.mtDistanz: ImageActual.Source = ImageProgCalcDistanz.Source; break;
                case D.tMesswertTyp.mtSymmetrie: ImageActual.Source = ImageProgCalcSymmetrie.Source; break;
                case D.tMesswertTyp.mtBohrungMitte: ImageActual.Source = ImageProgBohrungMitte.Source; break;
            }

            Button ButtonTolArt;

            ButtonTolArt = (CanvasProgZeileCopy as Canvas).FindName("ButtonTolArt") as Button;
            ButtonTolArt.Click += new RoutedEventHandler(ButtonTolArtPos_Click);
            ComboBox CalcIdx1 = (CanvasProgZeileCopy as Canvas).FindName("ComboBoxCalcIdx1") as ComboBox;
            ComboBox CalcIdx2 = (CanvasProgZeileCopy as Canvas).FindName("ComboBoxCalcIdx2") as ComboBox;
            // Combo boxes list only rows above Idx. A stored index missing from the list, such as
            // 0 written as "000", matches no item.
            if (Prog.MesswertTypIsCalc(MT))
            {
                FillComboBoxWithIdxsForCalcFromStackPanel(Idx, CalcIdx1);
                FillComboBoxWithIdxsForCalcFromStackPanel(Idx, CalcIdx2);
                if (!SetDefaults)
                {
                    CalcIdx1.SelectedItem = P1.CalcIdx1.ToString("000");
                    CalcIdx2.SelectedItem = P1.CalcIdx2.ToString("000");
                }
            }
            else
            {
                // Non-calculation single-point rows hide both combo boxes, and FillListFromEditor
                // then stores no indexes for them.
                CalcIdx1.Visibility = Visibility.Hidden;
                CalcIdx2.Visibility = Visibility.Hidden;
            }

            // The Soll, Tol1, Tol2 and TolPM buttons each get an overlay TextBox wired for numeric
            // entry.
            Button ButtonTextBox1; TextBox CanvasTextBox1;
            SetupTextBoxButton("ButtonSoll", out ButtonTextBox1, out CanvasTextBox1);

            Button ButtonTextBox2; TextBox CanvasTextBox2;
            SetupTextBoxButton("ButtonTol1", out ButtonTextBox2, out CanvasTextBox2);

            Button ButtonTextBox3; TextBox CanvasTextBox3;
            SetupTextBoxButton("ButtonTol2", out ButtonTextBox3, out CanvasTextBox3);

            Button ButtonTextBox4; TextBox CanvasTextBox4;
            SetupTextBoxButton("ButtonTolPM", out ButtonTextBox4, out CanvasTextBox4);

            Image ImageProgStepDelete;
            ImageProgStepDelete = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepDeleteEinMesspunkt") as Image;
            ImageProgStepDelete.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ImageProgStepDelete_PreviewMouseLeftButtonUp);

            // A new row starts with tolerance type taOff and empty values.
            if (SetDefaults)
            {
                // Default-Werte
                SetTolArt(ButtonTolArt, D.tTolArt.taOff);
                ButtonTextBox1.Content = "";
                ButtonTextBox2.Content = "";
                ButtonTextBox3.Content = "";
                ButtonTextBox4.Content = "";
            }
            else
            {
                // Stored raw values are converted to unit strings for display.
                // CreateProgEinMesspunktFromCanvas converts them back with DM.UnitStringToRoh.
                SetTolArt(ButtonTolArt, P1.Pos.TolArt);
                ButtonTextBox1.Content = DM.RohToUnitString(P1.Pos.Soll);
                ButtonTextBox2.Content = DM.RohToUnitString(P1.Pos.Tol1);
                ButtonTextBox3.Content = DM.RohToUnitString(P1.Pos.Tol2);
                ButtonTextBox4.Content = DM.RohToUnitString(P1.Pos.TolPM);
            }
        }

        /// <summary>
        /// Reads a single-point row back: the tolerance type from the button's stored value and
        /// each value from button text through DM.UnitStringToRoh.
        /// </summary>
        private Prog.sEinMesspunktNeu CreateProgEinMesspunktFromCanvas(D.tMesswertTyp MT, Canvas C)
        {
            Prog.sEinMesspunktNeu P = new Prog.sEinMesspunktNeu();

            Button ButtonTolArt = C.FindName("ButtonTolArt") as Button;
            Button ButtonSoll = C.FindName("ButtonSoll") as Button;
            Button ButtonTol1 = C.FindName("ButtonTol1") as Button;
            Button ButtonTol2 = C.FindName("ButtonTol2") as Button;
            Button ButtonTolPM = C.FindName("ButtonTolPM") as Button;

            P.MesswertTyp = MT;
            P.Pos.TolArt = (D.tTolArt)D.GetButtonUid(ButtonTolArt);
            P.Pos.Soll = DM.UnitStringToRoh(ButtonSoll.Content.ToString());
            P.Pos.Tol1 = DM.UnitStringToRoh(ButtonTol1.Content.ToString());
            P.Pos.Tol2 = DM.UnitStringToRoh(ButtonTol2.Content.ToString());
            P.Pos.TolPM = DM.UnitStringToRoh(ButtonTolPM.Content.ToString());
            // Calculation indexes are only read for calculation types. An empty selection gives 0.
            if (Prog.MesswertTypIsCalc(MT))
            {
                ComboBox CalcIdx1 = C.FindName("ComboBoxCalcIdx1") as ComboBox;
                ComboBox CalcIdx2 = C.FindName("ComboBoxCalcIdx2") as ComboBox;
                P.CalcIdx1 = 0;
                P.CalcIdx2 = 0;
                if (CalcIdx1.SelectedItem != null) P.CalcIdx1 = D.StrToInt32(CalcIdx1.SelectedItem.ToString());
                if (CalcIdx2.SelectedItem != null) P.CalcIdx2 = D.StrToInt32(CalcIdx2.SelectedItem.ToString());
            }

            return P;
        }

        // Erstellen von Eingabeelemente
        void SetupCanvasZweiMesspunkte(D.tMesswertTyp MT)
        {
            // Overload that always sets up a two-point row with default values.
            SetupCanvasZweiMesspunkte(MT, true);
        }
        /// <summary>
        /// Sets up a two-point row in CanvasProgZeileCopy, with one set of tolerance buttons for
        /// position and one for distance. With SetDefaults false the values come from P2.
        /// </summary>
        void SetupCanvasZweiMesspunkte(D.tMesswertTyp MT, bool SetDefaults)
        {
            Image ImageActual = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepZweiMesspunkte") as Image;
            // For Steg and Nut, the two section icons are replaced with the symmetry and distance
            // icons.
            if (MT == D.tMesswertTyp.mtSteg || MT == D.tMesswertTyp.mtNut)
            {
                Image ImageActual2 = (CanvasProgZeileCopy as Canvas).FindName("ImgSollPos") as Image;
                Image ImageActual3 = (CanvasProgZeileCopy as Canvas).FindName("ImgAbstand") as Image;
                ImageActual2.Source = ImgSymmetrie.Source;
                ImageActual3.Source = ImgDistanz.Source;
            }
            switch (MT)
            {
                case D.tMesswertTyp.mtBohrungDurchm: ImageActual.Source = ImageProgBohrung.Source; break;
                case D.tMesswertTyp.mtWelle: ImageActual.Source = ImageProgWelle.Source; break;
                case D.tMesswertTyp.mtNut: ImageActual.Source = ImageProgNut.Source; break;
                case D.tMesswertTyp.mtSteg: ImageActual.Source = ImageProgSteg.Source; break;
            }

            Button ButtonTolArtPos;
            Button ButtonTolArtAbstand;

            ButtonTolArtPos = (CanvasProgZeileCopy as Canvas).FindName("ButtonTolArtPos") as Button;
            ButtonTolArtPos.Click += new RoutedEventHandler(ButtonTolArtPos_Click);
            ButtonTolArtAbstand = (CanvasProgZeileCopy as Canvas).FindName("ButtonTolArtAbstand") as Button;
            // Resets the Uid inherited from the template to 0. SetTolArt below then stores the
            // actual type.
            ButtonTolArtAbstand.Uid = 0.ToString();
            ButtonTolArtAbstand.Click += new RoutedEventHandler(ButtonTolArtAbstand_Click);

            Button ButtonTextBoxSollPos; TextBox CanvasTextBoxSollPos;
            SetupTextBoxButton("ButtonSollPos", out ButtonTextBoxSollPos, out CanvasTextBoxSollPos);
            Button ButtonTextBoxTolPos1; TextBox CanvasTextBoxTolPos1;
            SetupTextBoxButton("ButtonTolPos1", out ButtonTextBoxTolPos1, out CanvasTextBoxTolPos1);
            Button ButtonTextBoxTolPos2; TextBox CanvasTextBoxTolPos2;
            SetupTextBoxButton("ButtonTolPos2", out ButtonTextBoxTolPos2, out CanvasTextBoxTolPos2);
            Button ButtonTextBoxTolPosPM; TextBox CanvasTextBoxTolPosPM;
            SetupTextBoxButton("ButtonTolPosPM", out ButtonTextBoxTolPosPM, out CanvasTextBoxTolPosPM);

            Button ButtonTextBoxSollAbstand; TextBox CanvasTextBoxSollAbstand;
            SetupTextBoxButton("ButtonSollAbstand", out ButtonTextBoxSollAbstand, out CanvasTextBoxSollAbstand);
            Button ButtonTextBoxTolAbstand1; TextBox CanvasTextBoxTolAbstand1;
            SetupTextBoxButton("ButtonTolAbstand1", out ButtonTextBoxTolAbstand1, out CanvasTextBoxTolAbstand1);
            Button ButtonTextBoxTolAbstand2; TextBox CanvasTextBoxTolAbstand2;
            SetupTextBoxButton("ButtonTolAbstand2", out ButtonTextBoxTolAbstand2, out CanvasTextBoxTolAbstand2);
            Button ButtonTextBoxTolAbstandPM; TextBox CanvasTextBoxTolAbstandPM;
            SetupTextBoxButton("ButtonTolAbstandPM", out ButtonTextBoxTolAbstandPM, out CanvasTextBoxTolAbstandPM);

            // The ISO button and its TextBox exist in the template already, so they are linked
            // here rather than through SetupTextBoxButton. Their key handler limits the code
            // length.
            Button ButtonTextBoxTolAbstandISO = (CanvasProgZeileCopy as Canvas).FindName("ButtonTolAbstandISO") as Button;
            TextBox CanvasTextBoxTolAbstandISO = (CanvasProgZeileCopy as Canvas).FindName("TextBoxTolAbstandISO") as TextBox;
            ButtonTextBoxTolAbstandISO.Tag = CanvasTextBoxTolAbstandISO;
            CanvasTextBoxTolAbstandISO.Tag = ButtonTextBoxTolAbstandISO;
            ButtonTextBoxTolAbstandISO.Click += new RoutedEventHandler(ButtonTolAbstandISO_Click);
            CanvasTextBoxTolAbstandISO.Visibility = Visibility.Hidden;
            CanvasTextBoxTolAbstandISO.KeyDown += new KeyEventHandler(TextBoxISO_KeyDown);

            Label LabelTolAbstandISO_U = (CanvasProgZeileCopy as Canvas).FindName("LabelTolAbstandISO_U") as Label;
            Label LabelTolAbstandISO_O = (CanvasProgZeileCopy as Canvas).FindName("LabelTolAbstandISO_O") as Label;

            Image ImageProgStepDelete;
            ImageProgStepDelete = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepDeleteZweiMesspunkte") as Image;
            ImageProgStepDelete.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ImageProgStepDelete_PreviewMouseLeftButtonUp);

            // Values are filled in before each SetTolArt call, because SetTolArt on the distance
            // button runs CalcAndShowISO, which reads the nominal distance and ISO code from these
            // buttons.
            if (SetDefaults)
            {
                // Default-Werte
                ButtonTextBoxSollPos.Content = "";
                ButtonTextBoxTolPos1.Content = "";
                ButtonTextBoxTolPos2.Content = "";
                ButtonTextBoxTolPosPM.Content = "";
                SetTolArt(ButtonTolArtPos, D.tTolArt.taOff);

                ButtonTextBoxSollAbstand.Content = "";
                ButtonTextBoxTolAbstand1.Content = "";
                ButtonTextBoxTolAbstand2.Content = "";
                ButtonTextBoxTolAbstandPM.Content = "";
				ButtonTextBoxTolAbstandISO.Content = "";
                SetTolArt(ButtonTolArtAbstand, D.tTolArt.taOff);
            }
            else
            {
                // Same order as the default branch: values first, then SetTolArt, so the ISO
                // limits shown match the loaded distance and code.
                ButtonTextBoxSollPos.Content = DM.RohToUnitString(P2.Pos.Soll);
                ButtonTextBoxTolPos1.Content = DM.RohToUnitString(P2.Pos.Tol1);
                ButtonTextBoxTolPos2.Content = DM.RohToUnitString(P2.Pos.Tol2);
                ButtonTextBoxTolPosPM.Content = DM.RohToUnitString(P2.Pos.TolPM);
                SetTolArt(ButtonTolArtPos, P2.Pos.TolArt);

                ButtonTextBoxSollAbstand.Content = DM.RohToUnitString(P2.Abstand.Soll);
                ButtonTextBoxTolAbstand1.Content = DM.RohToUnitString(P2.Abstand.Tol1);
                ButtonTextBoxTolAbstand2.Content = DM.RohToUnitString(P2.Abstand.Tol2);
                ButtonTextBoxTolAbstandPM.Content = DM.RohToUnitString(P2.Abstand.TolPM);
                ButtonTextBoxTolAbstandISO.Content = P2.Abstand.ISO;
                SetTolArt(ButtonTolArtAbstand, P2.Abstand.TolArt);
            }
        }

        /// <summary>
        /// Reads both tolerance sections of a two-point row back. The ISO code is kept as the
        /// button's text, not converted.
        /// </summary>
        Prog.sZweiMesspunkte CreateProgZweiMesspunkteFromCanvas(D.tMesswertTyp MT, Canvas C)
        {
            Prog.sZweiMesspunkte P = new Prog.sZweiMesspunkte();

            Button ButtonTolArtPos = C.FindName("ButtonTolArtPos") as Button;
            Button ButtonTolArtAbstand = C.FindName("ButtonTolArtAbstand") as Button;
            Button ButtonSollPos = C.FindName("ButtonSollPos") as Button;
            Button ButtonTolPos1 = C.FindName("ButtonTolPos1") as Button;
            Button ButtonTolPos2 = C.FindName("ButtonTolPos2") as Button;
            Button ButtonTolPosPM = C.FindName("ButtonTolPosPM") as Button;
            Button ButtonSollAbstand = C.FindName("ButtonSollAbstand") as Button;
            Button ButtonTolAbstand1 = C.FindName("ButtonTolAbstand1") as Button;
            Button ButtonTolAbstand2 = C.FindName("ButtonTolAbstand2") as Button;
            Button ButtonTolAbstandPM = C.FindName("ButtonTolAbstandPM") as Button;
            Button ButtonTolAbstandISO = C.FindName("ButtonTolAbstandISO") as Button;

            P.MesswertTyp = MT;
            P.Pos.TolArt = (D.tTolArt)D.GetButtonUid(ButtonTolArtPos);
            P.Pos.Soll = DM.UnitStringToRoh(ButtonSollPos.Content.ToString());
            P.Pos.Tol1 = DM.UnitStringToRoh(ButtonTolPos1.Content.ToString());
            P.Pos.Tol2 = DM.UnitStringToRoh(ButtonTolPos2.Content.ToString());
            P.Pos.TolPM = DM.UnitStringToRoh(ButtonTolPosPM.Content.ToString());

            P.Abstand.TolArt = (D.tTolArt)D.GetButtonUid(ButtonTolArtAbstand);
            P.Abstand.Soll = DM.UnitStringToRoh(ButtonSollAbstand.Content.ToString());
            P.Abstand.Tol1 = DM.UnitStringToRoh(ButtonTolAbstand1.Content.ToString());
            P.Abstand.Tol2 = DM.UnitStringToRoh(ButtonTolAbstand2.Content.ToString());
            P.Abstand.TolPM = DM.UnitStringToRoh(ButtonTolAbstandPM.Content.ToString());
            // Content.ToString() throws if the ISO button's content is null.
            P.Abstand.ISO = ButtonTolAbstandISO.Content.ToString();

            return P;
        }

        // Erstellen von Eingabeelemente
        void SetupCanvasDelay(D.tMesswertTyp MT)
        {
            // Overload that always sets up a delay row with default values.
            SetupCanvasDelay(MT, true);
        }
        /// <summary>
        /// Wires the mode toggle, the time entry and the delete image of a delay row in
        /// CanvasProgZeileCopy. With SetDefaults false the values come from PD.
        /// </summary>
        void SetupCanvasDelay(D.tMesswertTyp MT, bool SetDefaults)
        {
            Button ButtonDelay = (CanvasProgZeileCopy as Canvas).FindName("ButtonDelay") as Button;
            Button ButtonTextBoxDelayTime; TextBox CanvasTextBoxDelayTime;
            SetupTextBoxButton("ButtonDelayTime", out ButtonTextBoxDelayTime, out CanvasTextBoxDelayTime);
            Image ImageProgStepDelete = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepDeleteDelay") as Image;
            ButtonDelay.Click += new RoutedEventHandler(ButtonDelay_Click);
            ImageProgStepDelete.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ImageProgStepDelete_PreviewMouseLeftButtonUp);

            // A new delay row starts in stop mode with a time of 10.
            if (SetDefaults)
            {
                SetDelay(ButtonDelay, true);
				ButtonTextBoxDelayTime.Content = "10";
            }
            else
            {
                SetDelay(ButtonDelay, PD.Stop);
				ButtonTextBoxDelayTime.Content = PD.DelaySek.ToString();
            }
        }

        /// <summary>
        /// Reads a delay row back: the mode flag stored on ButtonDelay and the time as an unsigned
        /// integer.
        /// </summary>
        Prog.sDelay CreateProgDelayFromCanvas(D.tMesswertTyp MT, Canvas C)
        {
            Prog.sDelay P = new Prog.sDelay();

            Button ButtonDelay = C.FindName("ButtonDelay") as Button;
            Button ButtonDelayTime = C.FindName("ButtonDelayTime") as Button;

            P.MesswertTyp = MT;
            P.Stop = D.GetOkButtonUid(ButtonDelay);
            // Convert.ToUInt32 throws on empty, non-integer or negative text. The text normally
            // comes from the default "10" or from TextBoxDelayEnterDelegate, which writes a
            // rounded, non-negative number.
            P.DelaySek = Convert.ToUInt32(ButtonDelayTime.Content.ToString());

            return P;
        }


        /// <summary>
        /// Overload that always sets up a zero-point row with default values.
        /// </summary>
        void SetupCanvasNullpunkt(D.tMesswertTyp MT)
        {
            SetupCanvasNullpunkt(MT, true);
        }
        /// <summary>
        /// Zero-point rows only get their icon and the delete handler. They hold no values, so both
        /// branches below are empty.
        /// </summary>
        void SetupCanvasNullpunkt(D.tMesswertTyp MT, bool SetDefaults)
        {
            Image ImageProgStepNullpunkt = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepNullpunkt") as Image;
            switch (MT)
            {
                case D.tMesswertTyp.mtNullpunkt: ImageProgStepNullpunkt.Source = ImageProgWNullpunkt.Source; break;
                case D.tMesswertTyp.mtNullpunktFahrt: ImageProgStepNullpunkt.Source = ImageProgNullpunktFahrt.Source; break;
            }
            Image ImageProgStepDelete = (CanvasProgZeileCopy as Canvas).FindName("ImageProgStepDeleteNullpunkt") as Image;
            ImageProgStepDelete.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ImageProgStepDelete_PreviewMouseLeftButtonUp);

            if (SetDefaults)
            {
                // Default-Werte
            }
            else
            {
            }
        }

        /// <summary>
        /// Only the type is kept for zero-point rows.
        /// </summary>
        Prog.sOhneWert CreateProgOhneWertFromCanvas(D.tMesswertTyp MT, Canvas C)
        {
            Prog.sOhneWert P = new Prog.sOhneWert();

            P.MesswertTyp = MT;

            return P;
        }

        /// <summary>
        /// Uses the type last chosen on the palette.
        /// </summary>
        object GetCanvasTypeProgZeile()
        {
            return GetCanvasTypeProgZeile(NewMT);
        }
        /// <summary>
        /// Maps a row type to its template Canvas. Any type without a case, such as mtNone_, gets
        /// the single-point template.
        /// </summary>
        object GetCanvasTypeProgZeile(D.tMesswertTyp MT)
        {
            Object CanvasTypeProgZeile = CanvasProgEinMesspunkt;
            switch (MT)
            {
                case D.tMesswertTyp.mtDistanz:
                case D.tMesswertTyp.mtSymmetrie:
                case D.tMesswertTyp.mtAntastenUnten:
                case D.tMesswertTyp.mtAntastenOben:
                case D.tMesswertTyp.mtBohrungOben:
                case D.tMesswertTyp.mtBohrungUnten:
                case D.tMesswertTyp.mtWelleVonUnten:
                case D.tMesswertTyp.mtWelleVonOben:
                case D.tMesswertTyp.mtBohrungMitte:
                    CanvasTypeProgZeile = CanvasProgEinMesspunkt;
                    break;
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtNut:
                case D.tMesswertTyp.mtSteg:
                    CanvasTypeProgZeile = CanvasProgZweiMesspunkte;
                    break;
                case D.tMesswertTyp.mtNullpunkt:
                case D.tMesswertTyp.mtNullpunktFahrt:
                    CanvasTypeProgZeile = CanvasProgNullpunkt;
                    break;
                case D.tMesswertTyp.mtDelay:
                    CanvasTypeProgZeile = CanvasProgDelay;
                    break;
            }

            return CanvasTypeProgZeile;
        }
        public void CanvasProgZeileSetDefaults()
        {
        }

        /// <summary>
        /// Clones the template for NewMT into MainGrid, centred vertically on y.
        /// </summary>
        void CreateMoveCanvasProgZeile(int y)
        {
            Object CanvasTypeProgZeile = GetCanvasTypeProgZeile();
            string XamlString = XamlWriter.Save(CanvasTypeProgZeile);
            CanvasProgZeileCopy = XamlReader.Parse(XamlString) as UIElement;

            Thickness T = (CanvasProgZeileCopy as Canvas).Margin;
            T.Left = 0;
            // Centres the copy on y: with a Height of 60 and y = 200, Top becomes 170.
            T.Top = y - (CanvasProgZeileCopy as Canvas).Height / 2;
            MainGrid.Children.Add(CanvasProgZeileCopy);
            (CanvasProgZeileCopy as Canvas).Margin = T;
        }

        /// <summary>
        /// Moves the clone made by CreateMoveCanvasProgZeile so it stays centred on y.
        /// </summary>
        void PosMoveCanvasProgZeile(int y)
        {
            Thickness T = (CanvasProgZeileCopy as Canvas).Margin;
            T.Left = 0;
            T.Top = y - (CanvasProgZeileCopy as Canvas).Height / 2;
            (CanvasProgZeileCopy as Canvas).Margin = T;
        }

        // Canvas-Höhe aes StackPanels neu berechnen
        void CtrlStackPanelHeight()
        {
            // Sums the heights of all children, the first and last included, and casts each one to
            // Canvas.
            double Height = 0;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(StackPanel); i++)
            {
                Height += (StackPanel.Children[i] as Canvas).Height;
            }
            // Keeps the panel at least as tall as in XAML.
            if (Height < StackPanelVisHeight) Height = StackPanelVisHeight;
            StackPanel.Height = Height;
        }

        /// <summary>
        /// Output of CreateCanvasProgZeileCopy and the row every Setup method works on. Each new
        /// clone replaces it.
        /// </summary>
        System.Windows.UIElement CanvasProgZeileCopy;
        Point startPoint;
        Thickness OldMargin1;
        /// <summary>
        /// OldMargin2 is the start margin moved down by 163.
        /// </summary>
        Thickness OldMargin2;

        /// <summary>
        /// Turns a Y position into the child index to insert at, by adding up child heights from
        /// the top.
        /// </summary>
        private int GetProgZeilePosIdx(double Y)
        {
            double SumHeight = 0;
            // If Y lies below every counted child, the result is the last child index, so the row
            // is appended.
            int Idx = VisualTreeHelper.GetChildrenCount(StackPanel) - 1;

            // Counts all children except the last two. Example: with heights 40, 60, 60 and a last
            // child (Count 4), only children 0 and 1 are summed, and Y minus the ScrollViewer
            // margin = 70 gives index 2 because 70 < 40 + 60.
            for (int Cnt = 0; Cnt < VisualTreeHelper.GetChildrenCount(StackPanel) - 2; Cnt++)
            {
                SumHeight += (StackPanel.Children[Cnt] as Canvas).Height;
                if (Y - ScrollViewer.Margin.Top < SumHeight)
                {
                    Idx = Cnt + 1;
                    return Idx;
                }
            }
            return Idx;
        }
        /// <summary>
        /// Starts keypad entry for a value button: the linked TextBox is shown over the button with
        /// its text, OK is enabled, and the keypad is placed near the button. The caller registers
        /// the enter delegate afterwards.
        /// </summary>
        private void StartNumEditing(object sender)
        {
            D.HideTastatur();
            Button B = sender as Button;
            TextBox TB = B.Tag as TextBox;
            TB.Text = B.Content.ToString();
            TB.Visibility = Visibility.Visible;
            TB.Focus();
            App.AppWindow.ButtonOk.IsEnabled = true;
            bool Ret = false;
            Editing = false;
            NumEditing = true;

            double XP, YP;
            D.GetButtonAbsolutePos(sender, out XP, out YP);

            // The horizontal position is folded back and then clamped. With Minus true, XP = 600
            // becomes 106 and marks Ret, while XP = 300 is clamped to 195. With Minus false the
            // limits are 374 and 315.
            if (Minus)
            {
                if (XP >= 494)
                {
                    XP -= 494;
                    Ret = true;
                }
                if (XP > 195) XP = 195;
            }
            else
            {
                if (XP >= 374)
                {
                    XP -= 374;
                    Ret = true;
                }
                if (XP > 315) XP = 315;
            }

            // Above 600 the keypad goes below the button, 2 pixels under it, unless Ret was set.
            // From 600 down it is moved up by 494, and by the button height less when Ret is set.
            // Example: YP = 650, Ret false gives 156.
            if (YP < 600)
            {
                if (!Ret) YP += (sender as Button).Height + 2;
            }
            else if (YP >= 600)
            {
                YP -= 494;
                if (Ret) YP += (sender as Button).Height;

            }
            D.ShowNumTast((int)XP, (int)YP, Minus, (sender as Button).Tag as TextBox);
        }

        /// <summary>
        /// Opens the text keyboard for the ISO code below the button, or above it if it would reach
        /// past 768, and registers TextBoxISOEnterDelegate.
        /// </summary>
        private void StartEditingISO(object sender)
        {
            D.HideTastatur();
            Button B = sender as Button;
            Editing = true;
            NumEditing = false;

            double XP, YP;
            D.GetButtonAbsolutePos(sender, out XP, out YP);
            // Example: YP = 500 and a 30-high button give 532. Since 532 + 335 > 768 it becomes
            // 163. Only if that is still too low is it pinned to 431.
            double YPos = YP + (sender as Button).Height + 2;
            if (YPos + 335 > 768)
            {
                YPos = YP - 335 - 2;
                if (YPos + 335 > 768)
                {
                    YPos = 768 - 337;
                }
            }
            D.ShowTastatur((int)YPos, (sender as Button).Tag as TextBox, false);
			D.T.SetEnterDelegate(new Tastatur.TastEnterDelegate(TextBoxISOEnterDelegate));
        }

        /// <summary>
        /// Pressing the name field opens the text keyboard at a fixed height of 435. On enter,
        /// TextBoxNameEnterDelegate copies the text into ButtonNamen.
        /// </summary>
        private void TextBoxNamen_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            Editing = true;
            NumEditing = false;

            D.HideNumTast();
            D.ShowTastatur(435, this.TextBoxNamen, false);
			D.T.SetEnterDelegate(new Tastatur.TastEnterDelegate(TextBoxNameEnterDelegate));
        }

        /// <summary>
        /// Copies the keypad text, formatted for the current resolution and unit, into the linked
        /// button. A parsed value equal to Int32.MaxValue leaves the button empty.
        /// </summary>
        public bool TextBoxNumEnterDelegate()
        {
            string S = D.NT.TB.Text;
            double Val = D.StrToDouble(S);
            if (Val == Int32.MaxValue) S = "";
            else S = Val.ToString(D.aAuflösung[(int)D.Auflösung].aAuflösungUnit[(int)D.Einheit].Format);
            (D.NT.TB.Tag as Button).Content = S;

            D.NT.TB.Visibility = Visibility.Hidden;

            D.HideNumTast();
            NumEditing = false;
            D.PreventFocusLost = false;
            // A new nominal distance changes the ISO limits, so they are recomputed on the row
            // that holds this TextBox.
            if ((D.NT.TB.Tag as Button).Name == "ButtonSollAbstand") CalcAndShowISO(D.NT.TB.Parent as Canvas);
            return true;
        }
        /// <summary>
        /// Whole, non-negative seconds only: -3 becomes 0 and 2.6 becomes 3. This keeps
        /// Convert.ToUInt32 in CreateProgDelayFromCanvas working.
        /// </summary>
        public bool TextBoxDelayEnterDelegate()
        {
            string S = D.NT.TB.Text;
            S = Math.Round(Math.Max(0, D.StrToDouble(S))).ToString();
            (D.NT.TB.Tag as Button).Content = S;

            D.NT.TB.Visibility = Visibility.Hidden;
            D.HideNumTast();
            NumEditing = false;
            D.PreventFocusLost = false;
            return true;
        }
        /// <summary>
        /// The new name only reaches the name button here. HandleOk then compares it with ProgName
        /// to rename the program on save.
        /// </summary>
        public bool TextBoxNameEnterDelegate()
        {
            string S = D.T.TB.Text;
            ButtonNamen.Content = S;

			D.T.TB.Visibility = Visibility.Hidden;
            D.HideTastatur();
            Editing = false;
            D.PreventFocusLost = false;
            return true;
        }
        /// <summary>
        /// Takes the typed ISO code only if CalcAndShowISO accepts it. Otherwise the button gets
        /// its previous text back and false keeps the keyboard open.
        /// </summary>
        public bool TextBoxISOEnterDelegate()
        {
            string Old = (D.T.TB.Tag as Button).Content.ToString();
            (D.T.TB.Tag as Button).Content = D.T.TB.Text;
            if(CalcAndShowISO(D.T.TB.Parent as Canvas))
            {
                D.T.TB.Visibility = Visibility.Hidden;
                D.HideTastatur();
                Editing = false;
                D.PreventFocusLost = false;
                return true;
            }
            else
            {
                (D.T.TB.Tag as Button).Content = Old;
                // CalcAndShowISO has already written the case-adjusted code into the TextBox, so
                // the text stays editable.
                return false;
            }
        }

        /// <summary>
        /// Looks up the ISO 286 limits for the row's nominal distance and ISO code, shows them in
        /// the two labels, and writes the code back in the case the row type needs. Returns true
        /// only when the library reports 1.
        /// </summary>
        public bool CalcAndShowISO(Canvas C)
        {
            int Ret = 0;
            double O = 0;
            double U = 0;
            int IntNom;
            TextBox TextBoxISO = C.FindName("TextBoxTolAbstandISO") as TextBox;
            Button ButtonISO = C.FindName("ButtonTolAbstandISO") as Button;
            Button ButtonSollAbstand = C.FindName("ButtonSollAbstand") as Button;
            Label LabelISO_U = C.FindName("LabelTolAbstandISO_U") as Label;
            Label LabelISO_O = C.FindName("LabelTolAbstandISO_O") as Label;

            string ISOVal = "";
            if (ButtonISO.Content != null) ISOVal = ButtonISO.Content.ToString();

            D.tMesswertTyp MT = (D.tMesswertTyp)Convert.ToInt32(C.Uid);
            // If the nominal distance cannot be converted, the exception is caught and a nominal
            // size of 0 is used.
            try
            {
                IntNom = DM.UnitToRoh(D.StrToDouble(ButtonSollAbstand.Content.ToString()));
            }
            catch
            {
                IntNom = 0;
            }
            // Bores and slots use hole codes, written in upper case under ISO 286, and shafts and
            // webs use shaft codes in lower case. Other types call neither lookup, leave Ret at 0,
            // and clear the labels.
            switch (MT)
            {
                case D.tMesswertTyp.mtBohrungDurchm:
                case D.tMesswertTyp.mtNut:
                    ISOVal = ISOVal.ToUpper();
                    Ret = Iso286Lib.Iso286Bohrung(DM.RohToMm(IntNom), ISOVal, out O, out U);
                    break;
                case D.tMesswertTyp.mtWelle:
                case D.tMesswertTyp.mtSteg:
                    ISOVal = ISOVal.ToLower();
                    Ret = Iso286Lib.Iso286Welle(DM.RohToMm(IntNom), ISOVal, out O, out U);
                    break;
            }

            // U is written to the lower label and O to the upper one, using the default double
            // format.
            if (Ret == 1)
            {
                LabelISO_U.Content = U.ToString();
                LabelISO_O.Content = O.ToString();
            }
            else
            {
                LabelISO_U.Content = "";
                LabelISO_O.Content = "";
            }
            ButtonISO.Content = ISOVal;
            // The TextBox gets the case-adjusted code even when the lookup fails.
            TextBoxISO.Text = ISOVal;  // wird hier gebraucht wenn Ret ungültig!

            return Ret == 1;
        }
    

        // Page der Edit-Fläche im ScrollViewer
        // Deshalb nur zur Vollständigkeit

        private void Page_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }


        // kommt vor OnManipul....
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only lets D.ShowHelp handle the press. The result has no effect here, as in the next
            // three handlers.
            if (D.ShowHelp(sender, e))
            {
            }
        }

        private void LblHeader_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }

        private void CanvasLowerMenüleiste_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }

        /// <summary>
        /// A value button opens the keypad only when neither keyboard is already open.
        /// </summary>
        private void ButtonSoll_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (D.NumTastActive) return;
            if (D.TastActive) return;

            StartNumEditing(sender);
            // Registered after StartNumEditing, so confirming the keypad runs
            // TextBoxNumEnterDelegate for this button.
            D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(this.TextBoxNumEnterDelegate));
        }

        /// <summary>
        /// Same start as ButtonSoll_Click, but confirmation runs TextBoxDelayEnterDelegate, which
        /// rounds to whole seconds.
        /// </summary>
        private void ButtonDelayTime_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            if (D.NumTastActive) return;
            if (D.TastActive) return;

            StartNumEditing(sender);
            D.NT.SetEnterDelegate(new NumTastatur.NumTastEnterDelegate(TextBoxDelayEnterDelegate));
        }

		/// <summary>
		/// Shows the ISO TextBox with the button's current code, then opens the text keyboard
		/// through StartEditingISO. Focus is set only after the keyboard is shown.
		/// </summary>
		private void ButtonTolAbstandISO_Click(object sender, RoutedEventArgs e)
		{
            if (D.ShowHelp(sender, e)) return;
            if (D.NumTastActive) return;
            if (D.TastActive) return;

            Editing = true;
			NumEditing = false;
			Button B = sender as Button;
			TextBox TB = B.Tag as TextBox;
			TB.Text = B.Content.ToString();
			TB.Visibility = Visibility.Visible;
			StartEditingISO(B);
			App.AppWindow.ButtonOk.IsEnabled = true;
			TB.Focus();
		}

		/// <summary>
		/// Opens the name TextBox filled with the current name at the same keyboard height as
		/// TextBoxNamen_PreviewMouseDown. The result goes through TextBoxNameEnterDelegate.
		/// </summary>
		private void ButtonNamen_Click(object sender, RoutedEventArgs e)
		{
            if (D.ShowHelp(sender, e)) return;
            if (D.NumTastActive) return;
            if (D.TastActive) return;

            Editing = true;
			NumEditing = false;
			TextBoxNamen.Text = ButtonNamen.Content.ToString();
			TextBoxNamen.Visibility = Visibility.Visible;
			D.HideNumTast();
			D.ShowTastatur(435, this.TextBoxNamen, false);
			D.T.SetEnterDelegate(new Tastatur.TastEnterDelegate(TextBoxNameEnterDelegate));
			App.AppWindow.ButtonOk.IsEnabled = true;
			TextBoxNamen.Focus();
        }


    }
}
