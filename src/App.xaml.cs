using System;
using System.Windows;

namespace _817_WPF
{
    public partial class App : Application
    {
        // set by MainWindow itself (ctor / OnSourceInitialized)
        public static MainWindow AppWindow;
        public static IntPtr AppWindowHandle;

        // level argument of Translate.TranslateChildControls
        public enum eApplicationPart { aMenu }

        // there is no MainWindow.xaml (no StartupUri): create and show the main window here
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
