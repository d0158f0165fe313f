/*
 * Lets the user edit eight text fields held on D, one at a time, through a shared input panel
 * (CanvasEingabe) and an on-screen keyboard, and builds a PDF preview. ButtonStartEingabe records
 * the pressed button in EditButton, fills TextBox from the matching D field and disables every
 * edit button; OK or Enter copies the text back to that same D field. Edits are written to D right
 * away, so the fields snapshot D at construction and CloseCancel writes that snapshot back.
 * HandleOk and HandleCancel first close an open editor and only report true when none was open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageMenüProtokoll.xaml
    /// </summary>
    public partial class PageMenüProtokoll : Page
    {
        /// <summary>
        /// The button that opened the current edit; ButtonStartEingabe sets it and
        /// TextBoxEnterDelegate compares against it to choose which D field receives the text.
        /// </summary>
        private Button EditButton;
        /// <summary>
        /// Values of D as they were when the page was created; CloseCancel writes them back,
        /// undoing any edits already stored in D while the page was open.
        /// </summary>
        private string ProtHeader1Mem = D.ProtHeader1;
        private string ProtHeader2Mem = D.ProtHeader2;
        private string ProtHeader3Mem = D.ProtHeader3;
        private string ProtArtikelMem = D.ProtArtikel;
        private string ProtBezeichnungMem = D.ProtBezeichnung;
        private string ProtText1Mem = D.ProtText1;
        private string ProtText2Mem = D.ProtText2;
        private string ProtKommentarMem = D.ProtKommentar;
        public PageMenüProtokoll()
        {
            InitializeComponent();
            // The input panel stays hidden until an edit button is pressed; its visibility is what
            // HandleOk and HandleCancel test to tell whether an edit is in progress.
            CanvasEingabe.Visibility = Visibility.Hidden;
            Thickness thick = CanvasEingabe.Margin;
            thick.Top = 0;
            CanvasEingabe.Margin = thick;
            LabelEingabeText.Content = "Hallo";
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this, (int)App.eApplicationPart.aMenu);
        }
        /// <summary>
        /// Returns false after closing an open editor, so the key only ends the edit; returns true
        /// when no editor was open, leaving the key to the caller.
        /// </summary>
        public bool HandleCancel()
        {
            if (CanvasEingabe.Visibility == Visibility.Visible)
            {
                HandleEditingCancel();
                return false;
            }
            else
                return true;
        }
        public bool HandleOk()
        {
            if (CanvasEingabe.Visibility == Visibility.Visible)
            {
                HandleEditingOk();
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Closes the editor without storing anything and clears D.PreventFocusLost, so TextBox no
        /// longer keeps the focus, then enables the edit buttons again.
        /// </summary>
        private void HandleEditingCancel()
        {
            CanvasEingabe.Visibility = Visibility.Hidden;
            D.HideTastatur();
            D.PreventFocusLost = false;
            EnabButtons(true);
        }
        private void HandleEditingOk()
        {
            // Closing first does not lose the entry, because TextBoxEnterDelegate reads
            // TextBox.Text, which hiding the panel leaves in place.
            HandleEditingCancel();
            TextBoxEnterDelegate();
        }
        /// <summary>
        /// Needed because TextBoxEnterDelegate has already written the edits into D; CloseOk has
        /// nothing to do for the same reason.
        /// </summary>
        public void CloseCancel()
        {
            D.ProtHeader1 = ProtHeader1Mem;
            D.ProtHeader2 = ProtHeader2Mem;
            D.ProtHeader3 = ProtHeader3Mem;
            D.ProtArtikel = ProtArtikelMem;
            D.ProtBezeichnung = ProtBezeichnungMem;
            D.ProtText1 = ProtText1Mem;
            D.ProtText2 = ProtText2Mem;
            D.ProtKommentar = ProtKommentarMem;
        }
        public void CloseOk()
        {
        }
        public void EnabButtons(bool Enab)
        {
            ButtonHeader1.IsEnabled = Enab;
            ButtonHeader2.IsEnabled = Enab;
            ButtonHeader3.IsEnabled = Enab;
            ButtonArtikel.IsEnabled = Enab;
            ButtonBezeichnung.IsEnabled = Enab;
            ButtonText1.IsEnabled = Enab;
            ButtonText2.IsEnabled = Enab;
            ButtonKommentar.IsEnabled = Enab;
        }

        private void TextBoxPr_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // While D.PreventFocusLost is true, marking the event handled cancels the focus
            // change, so keyboard focus stays in the input box.
            e.Handled = D.PreventFocusLost;
        }

        private void ButtonStartEingabe(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true the click only triggers help and no edit is started.
            if (D.ShowHelp(sender, e))
                return;
            CanvasEingabe.Visibility = Visibility.Visible;
            EditButton = sender as Button;
            int Top = 435;
            // The last argument is true only for the comment field, which is also the only field
            // where Return inserts a new line instead of being plain input.
            D.ShowTastatur(Top, TextBox, EditButton == ButtonKommentar);
            if (EditButton == ButtonKommentar)
                TextBox.AcceptsReturn = true;
            else
                TextBox.AcceptsReturn = false;
            // Registers the Enter handler, so confirming on the on-screen keyboard stores the text
            // the same way the OK key does.
            D.T.SetEnterDelegate(this.TextBoxEnterDelegate);
            if (EditButton == ButtonHeader1)
                TextBox.Text = D.ProtHeader1;
            if (EditButton == ButtonHeader2)
                TextBox.Text = D.ProtHeader2;
            if (EditButton == ButtonHeader3)
                TextBox.Text = D.ProtHeader3;
            if (EditButton == ButtonArtikel)
                TextBox.Text = D.ProtArtikel;
            if (EditButton == ButtonBezeichnung)
                TextBox.Text = D.ProtBezeichnung;
            if (EditButton == ButtonText1)
                TextBox.Text = D.ProtText1;
            if (EditButton == ButtonText2)
                TextBox.Text = D.ProtText2;
            if (EditButton == ButtonKommentar)
                TextBox.Text = D.ProtKommentar;
            // Reset first so the caption has a value even if EditButton matches none of the eight
            // buttons; otherwise it takes the label text next to the pressed button.
            LabelEingabeText.Content = "Hallo";
            if (EditButton == ButtonHeader1)
                LabelEingabeText.Content = LabelHeader1.Content;
            if (EditButton == ButtonHeader2)
                LabelEingabeText.Content = LabelHeader2.Content;
            if (EditButton == ButtonHeader3)
                LabelEingabeText.Content = LabelHeader3.Content;
            if (EditButton == ButtonArtikel)
                LabelEingabeText.Content = LabelArtikel.Content;
            if (EditButton == ButtonBezeichnung)
                LabelEingabeText.Content = LabelBezeichnung.Content;
            if (EditButton == ButtonText1)
                LabelEingabeText.Content = LabelText1.Content;
            if (EditButton == ButtonText2)
                LabelEingabeText.Content = LabelText2.Content;
            if (EditButton == ButtonKommentar)
                LabelEingabeText.Content = LabelKommentar.Content;
            Action EmptyDelegate = delegate () { };
            // Invoking an empty action at Background priority blocks until the dispatcher has
            // worked off its higher-priority queue, including rendering, so the new caption and
            // text appear before the buttons are disabled.
            LabelEingabeText.Dispatcher.Invoke(EmptyDelegate, System.Windows.Threading.DispatcherPriority.Background);
            EnabButtons(false);
        }

        /// <summary>
        /// Copies TextBox.Text into the D field that belongs to EditButton; when EditButton matches
        /// none of them nothing is stored. Always returns true.
        /// </summary>
        public bool TextBoxEnterDelegate()
        {
            string Text = D.T.TB.Text;
            if (EditButton == ButtonHeader1)
                D.ProtHeader1 = TextBox.Text;
            if (EditButton == ButtonHeader2)
                D.ProtHeader2 = TextBox.Text;
            if (EditButton == ButtonHeader3)
                D.ProtHeader3 = TextBox.Text;
            if (EditButton == ButtonArtikel)
                D.ProtArtikel = TextBox.Text;
            if (EditButton == ButtonBezeichnung)
                D.ProtBezeichnung = TextBox.Text;
            if (EditButton == ButtonText1)
                D.ProtText1 = TextBox.Text;
            if (EditButton == ButtonText2)
                D.ProtText2 = TextBox.Text;
            if (EditButton == ButtonKommentar)
                D.ProtKommentar = TextBox.Text;
            return true;
        }
        private void ButtonView_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e))
                return;

            // Builds a one-page PDF at CommonDataPath\Kopf.pdf and opens it; each D.LogDebug call
            // marks how far the build got.
            DateTime dt = DateTime.Now;
            string FilenameF = dt.ToString("yyMMdd-HHmm");
            string Path = D.CommonDataPath + "\\Kopf.pdf";
            D.LogDebug("1");
            Pdf P = new Pdf();
            D.LogDebug("2");
            P.LstContents.Clear();
            D.LogDebug(Path);
            P.LstContents.Add(P.CreateDocument(false, Path));
            D.LogDebug("3");
            // The header is drawn between saving and restoring the graphics state, so settings it
            // changes do not carry over into the border and footer drawn afterwards.
            P.Contents.SaveGraphicsState();
            D.LogDebug("4");
            P.KopfSeite1(LblTxtMessaufgabe.Content.ToString());
            P.Contents.RestoreGraphicsState();
            D.LogDebug("5");

            // Draws border and footer on each page in LstContents, with a 1-based page number:
            // index 0 becomes page 1.
            for (int Page = 0; Page < P.LstContents.Count; Page++)
                {
                P.Contents = P.LstContents[Page];
                P.RandPlusFussZeile(LblTxtMessaufgabe.Content.ToString(), (Page + 1));
                }
            D.LogDebug("6");
            P.SaveDocument();
            D.LogDebug("7");
            D.ShowFile(Path);
            D.LogDebug("8");
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The call is made only for its help side effect; its result is not used.
            if (D.ShowHelp(sender, e))
            {
            }
        }
    }
}
