using System;
using System.Windows;
using System.Windows.Controls;

namespace _817_WPF
{
    // Numeric on-screen keypad (D.NT): topmost window that never takes the focus, so the keys go as real key presses
    // (keybd_event) to the focused TextBox TB and its KeyDown/KeyUp handlers run. Enter runs the enter delegate
    // (the keypad closes when it returns true), cancel ("Abbr.") closes the keypad and runs the cancel delegate.
    public class NumTastatur : Window
    {
        public delegate bool NumTastEnterDelegate();
        public delegate bool NumTastCancelDelegate();

        public TextBox TB { get; set; }
        public Button ButtonKomma;
        public Button ButtonMinus;
        public bool MinusAllowed;

        NumTastEnterDelegate EnterD;
        NumTastCancelDelegate CancelD;

        const byte VK_BACK = 0x08, VK_OEM_COMMA = 0xBC, VK_OEM_MINUS = 0xBD, VK_OEM_PERIOD = 0xBE;

        public NumTastatur()
        {
            D.SetNoActivate(this);

            // 7 8 9 <-- / 4 5 6 - / 1 2 3 Abbr. / 0 , Enter
            Grid g = new Grid { Margin = new Thickness(5) };
            for (int i = 0; i < 4; i++)
            {
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
            }
            for (int i = 1; i <= 9; i++) Taste(g, i.ToString(), (i - 1) / 3 == 2 ? 0 : (i - 1) / 3 == 0 ? 2 : 1, (i - 1) % 3, (byte)('0' + i));
            Taste(g, "0", 3, 0, (byte)'0');
            ButtonKomma = Taste(g, ",", 3, 1, 0);
            Taste(g, "\u2190", 0, 3, VK_BACK);
            ButtonMinus = Taste(g, "-", 1, 3, VK_OEM_MINUS);
            Taste(g, "Abbr.", 2, 3, 0).Click += (s, e) => { D.HideNumTast(); HandleAndClearCancelDelegate(); };
            Taste(g, "Enter", 3, 2, 0, 2).Click += (s, e) => { if (EnterD != null && EnterD()) { EnterD = null; D.HideNumTast(); } };
            ButtonKomma.Click += (s, e) => D.TasteSenden(D.DecSep == "." ? VK_OEM_PERIOD : VK_OEM_COMMA);
            Content = g;
        }

        // key that sends vk (0 = none) to the focused control
        Button Taste(Grid g, string text, int row, int col, byte vk, int span = 1)
        {
            Button b = new Button { Content = text, Focusable = false, FontSize = 32, Margin = new Thickness(2) };
            Grid.SetRow(b, row);
            Grid.SetColumn(b, col);
            Grid.SetColumnSpan(b, span);
            g.Children.Add(b);
            if (vk != 0) b.Click += (s, e) => D.TasteSenden(vk);
            return b;
        }

        public void SetEnterDelegate(NumTastEnterDelegate d) { EnterD = d; }
        public void SetCancelDelegate(NumTastCancelDelegate d) { CancelD = d; }

        // runs the enter delegate; it stays set when it returns false (input not taken)
        public void HandleAndClearEnterDelegate()
        {
            if (EnterD != null && EnterD()) EnterD = null;
        }

        public void HandleAndClearCancelDelegate()
        {
            NumTastCancelDelegate d = CancelD;
            CancelD = null;
            if (d != null) d();
        }

        public bool EnterDelegate() { return EnterD != null && EnterD(); }
    }
}
