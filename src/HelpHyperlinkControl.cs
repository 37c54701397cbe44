/*
 * Shows a WPF hyperlink whose text comes from the HelpText property and, when clicked, opens the
 * help topic named by HelpPage. On click it reads the install location and an optional help path
 * from the registry. It then prefers a local CHM file chosen by product type and jumps to the
 * topic "<HelpPage>.htm". Without that file it falls back to an index.html page, opened through
 * ShellExecute with a contextId query. An empty install location, or a product that is neither LT
 * nor full, makes the click do nothing.
 */
using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Help = System.Windows.Forms.Help;
using System.Windows.Controls;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// Interaction logic for HelpHyperlinkControl.xaml
    /// </summary>
    public partial class HelpHyperlinkControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Identifies the HelpText dependency property.
        /// </summary>
        private static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register("HelpText", typeof(string), typeof(HelpHyperlinkControl), new PropertyMetadata(new PropertyChangedCallback(OnHelpTextChanged)));

        /// <summary>
        /// Identifies the HelpPage dependency property.
        /// </summary>
        private static readonly DependencyProperty HelpPageProperty = DependencyProperty.Register("HelpPage", typeof(string), typeof(HelpHyperlinkControl));

        #endregion

        #region  DLL imports

        /// <summary>
        /// Values for the nShowCmd argument of ShellExecute; the click handler only passes
        /// SW_SHOWNORMAL.
        /// </summary>
        enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11

        }

        /// <summary>
        /// Win32 ShellExecute import; its returned handle is ignored by the click handler.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation,
        string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpHyperlinkControl"/> class.
        /// </summary>
        public HelpHyperlinkControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is executed each time the HelpText metadata is changed.
        /// Sets the inline text inside the Hyperlink element, and updates the UI.
        /// </summary>
        /// <param name="d">Sender object</param>
        /// <param name="e">event arguments</param>
        public static void OnHelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null)
            {
                return;
            }
            HelpHyperlinkControl helpHyperlink = d as HelpHyperlinkControl;

            // Clearing first makes the new text replace the old run instead of appending; a null
            // new value leaves the link with no text.
            helpHyperlink.PART_HyperLink.Inlines.Clear();
            if (e.NewValue != null)
            {
                helpHyperlink.PART_HyperLink.Inlines.Add(e.NewValue as string);
            }
            helpHyperlink.UpdateLayout();
        }

        /// <summary>
        /// Sets the help file style and topic and opens it
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event Arguments</param>
        private void OnHyperLinkClicked(object sender, RoutedEventArgs e)
        {
            string root = String.Empty;
            string url = String.Empty;
            // The root key is disposed when this block ends, along with the help subkey opened
            // from it.
            using (RegistryKey rootKey = MyAutoCADService.Instance.LocalMachineRootKey)
            {
                // A missing "Location" value yields an empty string, and the handler then returns
                // without opening anything.
                root = (string)rootKey.GetValue("Location", string.Empty);
                if (string.IsNullOrEmpty(root)) { return; }
                // The Help subkey is optional; when it is absent, url stays empty and only the
                // local help folder is used.
                using (RegistryKey helpKey = rootKey.OpenSubKey("CadManagerControl\\Help"))
                {
                    if (helpKey != null)
                        url = (string)helpKey.GetValue("LocalHelpPath", string.Empty);
                }
            }


            string localPath = Path.Combine(root, "help");
            string chmFilename;
            // The product type picks which string resource names the CHM file; any other product
            // ends the click silently.
            if (MyAutoCADService.Instance.MyProductInfo.isLT)
                chmFilename = Module.GetStringResource("LTHelpFileName");
            else if (MyAutoCADService.Instance.MyProductInfo.isAcad)
                chmFilename = Module.GetStringResource("ACADHelpFileName");
            else
                return;

            string chmPath = Path.Combine(localPath, chmFilename);
            if (File.Exists(chmPath))
            {
                // For example, a HelpPage of "OPTIONS" becomes the CHM topic "OPTIONS.htm".
                string helpURIFormat = "{0}.htm";
                string helpUri =   string.Format(helpURIFormat, this.HelpPage);
                Help.ShowHelp(null, chmPath, System.Windows.Forms.HelpNavigator.Topic, helpUri);
                return;
            }

            // Fallback order: index.html under LocalHelpPath if that file exists, otherwise
            // index.html under the install's help folder.
            if (!string.IsNullOrEmpty(url))
            {
                chmPath = Path.Combine(url, "index.html");
                if (!File.Exists(chmPath))
                    chmPath = Path.Combine(localPath, "index.html");
            }
            else
            {
                chmPath = Path.Combine(localPath, "index.html");
            }
            chmPath = "file://" + chmPath;

            string pageFormat = "?contextId={0}";
            string page = string.Format(pageFormat, this.HelpPage);
            chmPath += page;

            // IEXPLORE is launched with the URL as its parameter, shown in a normal window with no
            // owner window.
            ShellExecute(IntPtr.Zero, "open", "IEXPLORE", chmPath, null, ShowCommands.SW_SHOWNORMAL);
        }

        /// <summary>
        /// Accessors for the dependency properties
        /// </summary>
        #region Accessors for DependencyProperties
        public string HelpText
        {
            // CLR wrapper; setting it runs OnHelpTextChanged whenever the value changes.
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        public string HelpPage
        {
            // Read at click time only; changing it does not touch the displayed text.
            get { return (string)GetValue(HelpPageProperty); }
            set { SetValue(HelpPageProperty, value); }
        }
        #endregion

    }
}
