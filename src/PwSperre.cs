using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace _817_WPF
{
    // Password lock shown at start when D.Passwortschutz is set: full screen, closes only after D.Passwort has been
    // typed on its own on-screen keyboard (a modal dialog disables the other windows, D.T too).
    public class PwSperre : Window
    {
        readonly TextBox TextBoxPw = new TextBox { FontSize = 28, Width = 400, Margin = new Thickness(10) };
        readonly Label LblInfo = new Label { FontSize = 24, Content = "Passwort eingeben", HorizontalAlignment = HorizontalAlignment.Center };
        bool PwOk = false;

        public PwSperre()
        {
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Maximized;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            StackPanel sp = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            sp.Children.Add(LblInfo);
            sp.Children.Add(TextBoxPw);
            sp.Children.Add(Tastatur.Tasten(() => TextBoxPw, Pruefen, () => TextBoxPw.Clear()));
            Content = sp;
            Loaded += (s, e) => TextBoxPw.Focus();
            Closing += (s, e) => e.Cancel = !PwOk;
        }

        void Pruefen()
        {
            if (TextBoxPw.Text == D.Passwort)
            {
                PwOk = true;
                DialogResult = true;
            }
            else
            {
                LblInfo.Content = "Falsches Passwort";
                LblInfo.Foreground = Brushes.Red;
                TextBoxPw.Clear();
            }
        }
    }
}
