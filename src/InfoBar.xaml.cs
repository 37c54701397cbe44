/*
 * Code-behind for a user control that exposes a logo image as a dependency property and an
 * observable list of help hyperlinks for its markup to show.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// Interaction logic for InfoBar.xaml
    /// </summary>
    public partial class InfoBar : UserControl
    {
        public static readonly DependencyProperty LogoProperty = DependencyProperty.Register("Logo", typeof(Image), typeof(InfoBar));
        /// <summary>
        /// Never replaced, so callers edit its contents instead of swapping the list.
        /// </summary>
        private ObservableCollection<HelpHyperLink> m_helpHyperlinkList = new ObservableCollection<HelpHyperLink>();

        public InfoBar()
        {
            InitializeComponent();
        }

        public Image Logo { get { return (Image)GetValue(LogoProperty); } set { SetValue(LogoProperty, value); } }
        public ObservableCollection<HelpHyperLink> HelpHyperlinkList { get { return m_helpHyperlinkList; } }
    }
}
