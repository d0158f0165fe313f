/*
 * Manages four company logos, slot 0 and three user slots, each a JPEG named after D.Logo[i] in
 * D.CommonDataPath. The constructor maps the slot buttons into ButtonLogo, loads the images, marks
 * the current selection and starts USB drive monitoring, which CloseOk and CloseCancel end again.
 * Choosing a slot writes D.LogoSelected at once, and Cancel restores the value remembered on
 * opening. Import copies matching logo files from the root of the chosen USB drive, Delete removes
 * the selected user logo, and both reload the images afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Resources;
using System.Windows.Markup;
using System.IO;
using System.Windows.Interop;
using System.IO.Ports;
using System.Windows.Ink;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Management;
using WPFMessageBox;

namespace _817_WPF
{
    /// <summary>
    /// Interaction logic for PageMenüLogo.xaml
    /// </summary>
    public partial class PageMenüLogo : Page
    {
        // -------------------------------------------->

        Button[] ButtonLogo = new Button[4];
        /// <summary>
        /// The selection on opening; HandleCancel writes it back because SelectLogo changes
        /// D.LogoSelected immediately.
        /// </summary>
        int LogoSelectedMem = D.LogoSelected;

        public PageMenüLogo()
        {
            InitializeComponent();
            CanvasTexte.Visibility = Visibility.Hidden;
            ButtonLogo[0] = ButtonLogoBrineren;
            ButtonLogo[1] = ButtonLogo1;
            ButtonLogo[2] = ButtonLogo2;
            ButtonLogo[3] = ButtonLogo3;
            LoadLogos();
            SelectLogo(D.LogoSelected);
            D.StartUsbDriveControl();
            GetAndShowUsbDrives();
        }

        /// <summary>
        /// Slot 0 is replaced only when its file exists, while slots 1 to 3 fall back to the blank
        /// placeholder image and show their missing label when the file is absent.
        /// </summary>
        private void LoadLogos()
        {
            if(File.Exists(D.CommonDataPath + @"\" + D.Logo[0]+@".jpg")) ImageLogoBrineren.Source = BitmapFromUri(new Uri(D.CommonDataPath + @"\" + D.Logo[0] + @".jpg", UriKind.Absolute));
            if (File.Exists(D.CommonDataPath + @"\" + D.Logo[1] + @".jpg"))
            {
                ImageLogo1.Source = BitmapFromUri(D.UriResource("Symbole/Logo Leer.jpg"));
                ImageLogo1.Source = BitmapFromUri(new Uri(D.CommonDataPath + @"\" + D.Logo[1] + @".jpg", UriKind.Absolute));
                LblLogo1Missing.Visibility = Visibility.Hidden;
            }
            else
            {
                ImageLogo1.Source = BitmapFromUri(D.UriResource("Symbole/Logo Leer.jpg"));
                LblLogo1Missing.Visibility = Visibility.Visible;
            }
            if (File.Exists(D.CommonDataPath + @"\" + D.Logo[2] + @".jpg"))
            {
                ImageLogo2.Source = BitmapFromUri(new Uri(D.CommonDataPath + @"\" + D.Logo[2] + @".jpg", UriKind.Absolute));
                LblLogo2Missing.Visibility = Visibility.Hidden;
            }
            else
            {
                ImageLogo2.Source = BitmapFromUri(D.UriResource("Symbole/Logo Leer.jpg"));
                LblLogo2Missing.Visibility = Visibility.Visible;
            }
            if (File.Exists(D.CommonDataPath + @"\" + D.Logo[3] + @".jpg"))
            {
                ImageLogo3.Source = BitmapFromUri(new Uri(D.CommonDataPath + @"\" + D.Logo[3] + @".jpg", UriKind.Absolute));
                LblLogo3Missing.Visibility = Visibility.Hidden;
            }
            else
            {
                ImageLogo3.Source = BitmapFromUri(D.UriResource("Symbole/Logo Leer.jpg"));
                LblLogo3Missing.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// IgnoreImageCache makes WPF read the file again instead of reusing an earlier decode of
        /// the same path, so a newly imported logo appears; OnLoad reads the whole image during
        /// EndInit and then releases the file, which lets Import overwrite it and Delete remove it
        /// later.
        /// </summary>
        public static ImageSource BitmapFromUri(Uri source)
        {
            // --- from https://wpf-tutorial.com/de/89/dialoge/der-openfiledialog/
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = source;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }
        //-------------------------------------------
        private void SelectLogo(int LogoIdx)
        {
            D.LogoSelected = LogoIdx;
            // Exactly one of the four buttons ends up checked, the one at LogoIdx.
            for (int i = 0; i <= 3; i++)
            {
                D.SetRadioButton(ButtonLogo[i], (i == LogoIdx));
            }
            EnabButtons();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
        }

        public bool HandleCancel()
        {
            D.LogoSelected = LogoSelectedMem;
            return true;  // main handler closes the page
        }
        public bool HandleOk()
        {
            return true;  // main handler closes the page
        }
        public void CloseCancel()
        {
            D.EndUsbDriveControl();
        }
        public void CloseOk()
        {
            D.EndUsbDriveControl();
        }
        public void UsbCountChanged()
        {
            GetAndShowUsbDrives();
        }
        void GetAndShowUsbDrives()
        {
            // Every call resets the choice to the first drive, including the refresh done by
            // UsbCountChanged.
            D.UsbIdx = 0;
            // ---------------------------- show usb drives and select first one
            if(D.LstUsbDriveNames.Count>0) ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            else ButtonPort.Content = "USB ?";
            EnabButtons();
        }
        /// <summary>
        /// Refreshes the display but keeps the previous drive index if it is still valid: with
        /// index 2 and now only two drives, the button shows USB ? and the result is false.
        /// </summary>
        bool CtrlUsb()
        {
            int i = D.UsbIdx;
            GetAndShowUsbDrives();
            // ---------------------------- show usb drives and select first one
            D.UsbIdx = i;
            if (D.LstUsbDriveNames.Count > 0 && D.UsbIdx<D.LstUsbDriveNames.Count)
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
        public void EnabButtons()
        {
            if (D.LstUsbDriveNames.Count > 0)
            {
                ButtonImport.IsEnabled = true;
            }
            else
            {
                ButtonImport.IsEnabled = false;
            }
            // Slot 0 cannot be deleted, so Delete is enabled only for slots 1 to 3.
            if (D.LogoSelected == 0) ButtonDelete.IsEnabled = false; else ButtonDelete.IsEnabled = true;
        }
        private void ButtonPort_Click(object sender, RoutedEventArgs e)
        {
            // When D.ShowHelp returns true, the click counts as a help request and the button's
            // action is skipped; the other handlers follow the same pattern.
            if (D.ShowHelp(sender, e)) return;
            // Cycles through the drives: with three drives the index goes 0, 1, 2, 0; with none it
            // stays 0 and the button text is left unchanged.
            D.UsbIdx++;
            if (!(D.UsbIdx < D.LstUsbDriveNames.Count)) D.UsbIdx = 0;
            if (D.LstUsbDriveNames.Count > 0) ButtonPort.Content = D.LstUsbDriveNames[D.UsbIdx];
            else
            {
                // not available
            }
            EnabButtons();
        }
        //#####################################################
        private void ButtonImport_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // Clears the user slot images before their files are overwritten; LoadLogos then sets
            // fresh sources.
            ImageLogo1.Source = null;
            ImageLogo2.Source = null;
            ImageLogo3.Source = null;
            // Tries all four names, slot 0 included; names missing on the drive are skipped, and
            // existing local files are overwritten.
            for (int i = 0; i <= 3; i++) ImportLogo(D.Logo[i]+".jpg");
            LoadLogos();
        }
        bool ImportLogo(string Logo)
        {
            if (File.Exists(D.LstUsbDrives[D.UsbIdx] + @"\" + Logo))
            {
                File.Copy(D.LstUsbDrives[D.UsbIdx] + @"\" + Logo, D.CommonDataPath + @"\" + Logo, true);
                return true;
            }
            else return false;
        }
        private void ButtonLogoBrineren_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            SelectLogo(0);
        }
        private void ButtonLogo1_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            SelectLogo(1);
        }
        private void ButtonLogo2_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            SelectLogo(2);
        }
        private void ButtonLogo3_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            SelectLogo(3);
        }
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (D.ShowHelp(sender, e)) return;
            // The deletion runs only after the user confirms with OK in the message box.
            MessageBoxResult result = WPFMessageBox.MessageBox.Show(Translate.ButtonContents, LblMsgLogoLöschen.Content.ToString(), "", WPFMessageBox.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question, MessageBoxResult.OK, MessageBoxOptions.None);
            if (result == MessageBoxResult.OK)
            {
                switch (D.LogoSelected)
                {
                    case 1: ImageLogo1.Source = null; break;
                    case 2: ImageLogo2.Source = null; break;
                    case 3: ImageLogo3.Source = null; break;
                }
                // Deletes the file of the selected slot; the following LoadLogos then shows the
                // placeholder and the missing label for it, while the selection stays on the
                // emptied slot.
                File.Delete(D.CommonDataPath + @"\" + D.Logo[D.LogoSelected] + ".jpg");
                LoadLogos();
            }
        }
        // ---------------------------------------------------------- HELP
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (D.ShowHelp(sender, e))
            {
            }
        }
    }

}
