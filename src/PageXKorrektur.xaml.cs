using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace _817_WPF
{
    // view of the factory X correction table DM.LstXKorrektur[0] (PageMenüService -> X-Korrektur -> not new);
    // Init reads it from the device; OK keeps and exports it, Cancel puts back what was there before
    public partial class PageXKorrektur : Page
    {
        /// <summary>
        /// Field initializers run before the constructor, so the list copy and the resolution are
        /// taken before it switches to a0001. The copy is shallow: Cancel restores the list itself,
        /// and the row objects are shared.
        /// </summary>
        List<XKorrZeile> LstMem = new List<XKorrZeile>(DM.LstXKorrektur[0]);
        readonly D.tAuflösung AuflösungMem = D.Auflösung;

        // factory values are shown at full resolution, as PageZKorrektur does for the factory Z table
        public PageXKorrektur()
        {
            InitializeComponent();
            D.Auflösung = D.tAuflösung.a0001;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Translate.TranslateChildControls(this);
            LblEinheit.Content = D.aLabelEinheit[(int)D.Einheit];
            // Shows what slot 0 holds now; after the read started by Init, msg 33785 calls this
            // again.
            ListReadedXKorrFacts();
        }

        // read the table from the device; the answer is msg 33785 -> ListReadedXKorrFacts
        public void Init()
        {
            DM.ReadXKorr();
        }

        public void ListReadedXKorrFacts()
        {
            DataGrid.ItemsSource = DM.LstXKorrektur[0];
            DataGrid.Items.Refresh();
        }

        public bool HandleOk()
        {
            return true;
        }

        public bool HandleCancel()
        {
            return true;
        }

        public void CloseOk()
        {
            F.SaveLstXKorrBinData(0, D.XKorrFactBinFileName);
            F.ExportXKorrTxtFile(0);
            D.Auflösung = AuflösungMem;
        }

        public void CloseCancel()
        {
            // Cancel puts the list from before the page opened back into slot 0.
            DM.LstXKorrektur[0] = LstMem;
            D.Auflösung = AuflösungMem;
        }
    }
}
