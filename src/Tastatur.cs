/*
 * Builds the key field as a tree of buttons and wires each key to a write, delete or action
 * callback. The window passes lambdas that read TB and MultiLine only when a key is clicked, so
 * pointing TB at another box retargets the same keys. The enter and cancel behaviour comes from
 * outside through the setters. The cancel delegate is cleared before it runs, so it fires once;
 * with none set, Abbr. calls D.HideTastatur.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace _817_WPF
{
    // Text on-screen keyboard (D.T): topmost window that never takes the focus; keys write into TB at the caret.
    // Enter runs the enter delegate (in multi-line mode it inserts a line break), "Abbr." the cancel delegate.
    public class Tastatur : Window
    {
        public delegate bool TastEnterDelegate();
        public delegate bool TastCancelDelegate();

        public TextBox TB { get; set; }
        public bool MultiLine;

        TastEnterDelegate EnterD;
        TastCancelDelegate CancelD;

        public Tastatur()
        {
            D.SetNoActivate(this);
            Content = Tasten(() => TB, () => { if (MultiLine) Schreiben(TB, Environment.NewLine); else HandleEnterDelegate(); },
                () => { if (CancelD == null) D.HideTastatur(); else HandleAndClearCancelDelegate(); });
        }

        static readonly string[] Reihen = { "1234567890ß", "qwertzuiopü", "asdfghjklöä", "yxcvbnm,.-_" };

        // the key field (also used by PwSperre): four rows of characters, Shift, Backspace, Space, @, Abbr., Enter
        public static UIElement Tasten(Func<TextBox> ziel, Action enter, Action abbruch)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(5) };
            // Shift state lives in this closure, so each key field returned by Tasten has its own
            // state; it starts in lower case.
            bool shift = false;
            var zeichenTasten = new System.Collections.Generic.List<Button>();
            foreach (string reihe in Reihen)
            {
                StackPanel r = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
                foreach (char c in reihe)
                {
                    Button b = Taste(r, c.ToString(), 80);
                    zeichenTasten.Add(b);
                    // Writes the button's current Content rather than c, so after Shift the key
                    // 'q' inserts "Q".
                    b.Click += (s, e) => Schreiben(ziel(), (string)b.Content);
                }
                sp.Children.Add(r);
            }
            StackPanel u = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
            Taste(u, "\u21E7", 100).Click += (s, e) =>
            {
                shift = !shift;
                foreach (Button b in zeichenTasten)
                {
                    string t = (string)b.Content;
                    // Digits and punctuation keep their text, so pressing Shift twice restores
                    // every key.
                    b.Content = shift ? t.ToUpper() : t.ToLower();
                }
            };
            Taste(u, "\u2190", 100).Click += (s, e) =>
            {
                TextBox tb = ziel();
                if (tb == null) return;
                // With nothing selected, the character before the caret is selected so that the
                // next line deletes it: the caret at 3 in "abcd" selects "c" and leaves "abd". At
                // position 0 nothing is selected and nothing changes.
                if (tb.SelectionLength == 0 && tb.SelectionStart > 0) tb.Select(tb.SelectionStart - 1, 1);
                tb.SelectedText = "";
            };
            Taste(u, " ", 360).Click += (s, e) => Schreiben(ziel(), " ");
            Taste(u, "@", 80).Click += (s, e) => Schreiben(ziel(), "@");
            Taste(u, "Abbr.", 120).Click += (s, e) => abbruch();
            Taste(u, "Enter", 140).Click += (s, e) => enter();
            sp.Children.Add(u);
            return sp;
        }

        static Button Taste(StackPanel p, string text, double breite)
        {
            Button b = new Button { Content = text, Focusable = false, FontSize = 24, Width = breite, Height = 62, Margin = new Thickness(2) };
            p.Children.Add(b);
            return b;
        }

        // insert at the caret, replacing the selection
        static void Schreiben(TextBox tb, string s)
        {
            if (tb == null) return;
            // The whole insertion is refused if it would exceed MaxLength (0 means no limit). The
            // selection is subtracted because it gets replaced: MaxLength 5 with "abcd" and no
            // selection gives 4 - 0 + 2 = 6 for "xy", so nothing is written.
            if (tb.MaxLength > 0 && tb.Text.Length - tb.SelectionLength + s.Length > tb.MaxLength) return;
            tb.SelectedText = s;
            // Moves the caret past the inserted text and leaves an empty selection, so the next
            // key adds to the text instead of overwriting it.
            tb.Select(tb.SelectionStart + s.Length, 0);
        }

        public void SetEnterDelegate(TastEnterDelegate d) { EnterD = d; }
        public void SetCancelDelegate(TastCancelDelegate d) { CancelD = d; }
        public void ClearEnterDelegate() { EnterD = null; }

        public bool HandleEnterDelegate() { return EnterD != null && EnterD(); }

        public void HandleAndClearCancelDelegate()
        {
            // The delegate is cleared before it is called, so it can set a new cancel delegate
            // that is kept, and a second Abbr. press does not call the old one again.
            TastCancelDelegate d = CancelD;
            CancelD = null;
            if (d != null) d();
        }
    }
}
