/*
 * Runs one wizard page where the user picks the drawing template that new drawings will start
 * from: the product default, an existing .dwt file, or a template built from the chosen industry
 * and units. Two alternate control sets share the page. The context set is shown when the registry
 * already names a QNEW template, and the default set is shown otherwise, and every read of the
 * controls first checks which set is visible. On Finish, GatherSelection copies the visible
 * controls into the three fields, CheckTemplateFileExistence validates them (falling back to
 * Default when the file is missing), and WriteValuesToCustomData stores them in the service
 * settings before SetAll is called.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// Interaction logic for TemplatePage.xaml
    /// </summary>
    public partial class TemplatePage : Page
    {
        #region Constants

        /// <summary>
        /// Page index passed to GetPageInfo for the full product; other products use index 2
        /// instead.
        /// </summary>
        private const int PageNumber = 3;

        #endregion

        #region Fields and Properties

        /// <summary>
        /// Kind of template chosen. GatherSelection sets it, CheckTemplateFileExistence may reset
        /// it to Default, and WriteValuesToCustomData reads it.
        /// </summary>
        private CustomDrawingTemplate m_templateChoice;

        /// <summary>
        /// Units for a newly created template. It stays Imperial unless a units combo box with a
        /// nonzero index is read.
        /// </summary>
        private CustomUnitsType m_unitsChoice = CustomUnitsType.Imperial;

        /// <summary>
        /// Path of the existing template. It is only written to the settings when the choice is
        /// Existing.
        /// </summary>
        private string m_templatePath = string.Empty;

        #endregion

        #region Constructors

        public TemplatePage()
        {
            InitializeComponent();

            // Adds this instance to the service's page cache, the same cache the GetCachedPage
            // lookups on this page read from.
            MyAutoCADService.Instance.AddPageToCache(this);

            // With isAcad true the info text comes from page 3; otherwise it comes from page 2.
            PageInfoLabel.Content = MyAutoCADService.Instance.GetPageInfo(MyAutoCADService.Instance.MyProductInfo.isAcad ? PageNumber : 2);

            string filePath = MyAutoCADService.Instance.GetQNewTemplateFromRegistry();

            // A non-empty QNEW template switches the page to the context panel and pre-fills the
            // path box, so later reads go through the context controls.
            if (!string.IsNullOrEmpty(filePath))
            {
                this.DefaultStackPanel.Visibility = Visibility.Collapsed;
                this.ContextStackPanel.Visibility = Visibility.Visible;

                this.ExistingTemplateTextbox.Text = filePath;
            }

            // Must run after the panel visibility is decided, because it fills only the combo box
            // of the visible panel.
            PopulateFromRegistry();

            // The resource is a format string, and the product name fills its placeholder for both
            // Default radio buttons.
            string defaultControlTextFormat = Module.GetStringResource("TemplatePage_DefaultRadioButtonText");

            this.DefaultRadioButton.Content = string.Format(defaultControlTextFormat, MyAutoCADService.Instance.ProductName);
            this.DefaultContextRadioButton.Content = string.Format(defaultControlTextFormat, MyAutoCADService.Instance.ProductName);

            // The tip text and the product-specific Finish label are only set at startup; in any
            // other run mode the tip panel is hidden.
            if (MyAutoCADService.Instance.RunMode == RunMode.Startup)
            {
                string tipcontent = Module.GetStringResource("TemplatePage_TipText");

                this.tipContentTextBlock.Text = string.Format(tipcontent, MyAutoCADService.Instance.ProductName);

                string finishBtnContent = Module.GetStringResource("TemplatePage_FinishButton");

                this.finishButton.Content = string.Format(finishBtnContent, MyAutoCADService.Instance.ProductName);
            }
            else
            {
                this.tipPanel.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// Builds the resource key from the industry enum's name and shows the resulting label in
        /// whichever panel is visible. For example, Industry Other gives the key
        /// "IndustryPage_IndustryName_Other".
        /// </summary>
        private void ReadIndustryData()
        {
            string strIndustryLabel = string.Empty;

            string keyName = "IndustryPage_IndustryName_{0}";

            strIndustryLabel = Module.GetStringResource(
                            string.Format(keyName, MyAutoCADService.Instance.Settings.Industry.ToString()));

            if (this.DefaultStackPanel.Visibility == Visibility.Visible)
            {
                this.Industrylabel.Content = strIndustryLabel;
            }
            else
            {
                this.IndustryContextLabel.Content = strIndustryLabel;
            }
        }

        /// <summary>
        /// Preselects the units combo box of the visible panel from the stored "Units" value.
        /// Metric selects index 1, and any other value, or a missing value read as Imperial,
        /// selects index 0.
        /// </summary>
        private void PopulateFromRegistry()
        {
            // The using block disposes the key returned by the service, and a null key leaves the
            // combo boxes unchanged.
            using (RegistryKey key = MyAutoCADService.Instance.MyAutoCADRegKey)
            {
                if (key == null)
                {
                    return;
                }

                string units = (string)key.GetValue("Units", CustomUnitsType.Imperial.ToString());

                if (this.DefaultStackPanel.Visibility == Visibility.Visible)
                {
                    if (units == CustomUnitsType.Metric.ToString())
                    {
                        UnitsComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        UnitsComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    if (units == CustomUnitsType.Metric.ToString())
                    {
                        UnitsContextComboBox.SelectedIndex = 1;
                    }
                    else
                    {
                        UnitsContextComboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        #endregion

        #region Page event handlers

        /// <summary>
        /// Runs on each Load of the page, so the help links and the industry label are refreshed
        /// whenever the page is navigated back to.
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            HelpHyperLink[] links = new HelpHyperLink[]
            {
                new HelpHyperLink
                (
                    Module.GetStringResource("TemplatePage_HelpLinkString0"),
                    Module.GetStringResource("TemplatePage_HelpTopic0")
                ),
                new HelpHyperLink
                (
                    Module.GetStringResource("TemplatePage_HelpLinkString1"),
                    Module.GetStringResource("TemplatePage_HelpTopic1")
                ),
                new HelpHyperLink
                (
                    Module.GetStringResource("TemplatePage_HelpLinkString2"),
                    Module.GetStringResource("TemplatePage_HelpTopic2")
                )
            };

            // Puts this page's three help links (display text plus help topic) into the main
            // window.
            MyAutoCADService.Instance.MainWindow.SetHyperlinks(links);

            ReadIndustryData();
        }

        /// <summary>
        /// The full product goes back to the workspace page and LT goes back to the industry page.
        /// When the product is neither, or the cached page is null, the click does nothing.
        /// </summary>
        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            if (MyAutoCADService.Instance.MyProductInfo.isAcad)
            {
                WorkspaceConfigPage page = MyAutoCADService.Instance.GetCachedPage<WorkspaceConfigPage>();

                if (page != null)
                {
                    this.NavigationService.Navigate(page);
                }
            }
            else if (MyAutoCADService.Instance.MyProductInfo.isLT)
            {
                IndustryPage page = MyAutoCADService.Instance.GetCachedPage<IndustryPage>();

                if (page != null)
                {
                    this.NavigationService.Navigate(page);
                }
            }
        }

        /// <summary>
        /// The settings are written and SetAll is called only when CheckTemplateFileExistence
        /// returns true. Exceptions from SetAll are caught, so the page stays open.
        /// </summary>
        private void OnFinishButtonClick(object sender, RoutedEventArgs e)
        {
            // Reads the radio buttons and combo boxes of the visible panel into the fields. The
            // first checked button wins, and if none is checked the fields keep their earlier
            // values.
            GatherSelection();

            if (CheckTemplateFileExistence())
            {
                WriteValuesToCustomData();

                try
                {
                    MyAutoCADService.Instance.SetAll();
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
                // Reached only when the template choice was not a known enum value, and it resets
                // all three fields to Default, empty path and Imperial.
                ClearSelection();
            }
        }

        private void GatherSelection()
        {
            // The default panel checks its buttons in the order Default, Existing, Industry/units.
            // The context panel checks Existing, Industry/units, then Default.
            if (this.DefaultStackPanel.Visibility == Visibility.Visible)
            {
                if (DefaultRadioButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.Default;

                    return;
                }

                if (ExistingRadioButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.Existing;
                    m_templatePath = TemplatePathTextBox.Text;

                    return;
                }

                if (IndustryUnitRadioButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.NewCreated;

                    // Combo index 0 is Imperial and any other index is Metric, which matches the
                    // indexes PopulateFromRegistry selects.
                    if (this.UnitsComboBox.SelectedIndex == 0)
                    {
                        m_unitsChoice = CustomUnitsType.Imperial;
                    }
                    else
                    {
                        m_unitsChoice = CustomUnitsType.Metric;
                    }

                    return;
                }
            }
            else if (this.ContextStackPanel.Visibility == Visibility.Visible)
            {
                if (this.ExistingContextRadioButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.Existing;
                    m_templatePath = this.ExistingTemplateTextbox.Text;

                    return;
                }

                if (this.IndustryUnitsContextButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.NewCreated;

                    if (this.UnitsContextComboBox.SelectedIndex == 0)
                    {
                        m_unitsChoice = CustomUnitsType.Imperial;
                    }
                    else
                    {
                        m_unitsChoice = CustomUnitsType.Metric;
                    }

                    return;
                }

                if (this.DefaultContextRadioButton.IsChecked ?? false)
                {
                    m_templateChoice = CustomDrawingTemplate.Default;

                    return;
                }
            }
        }

        /// <summary>
        /// Restores the same values the fields fall back to when nothing has been validated.
        /// </summary>
        private void ClearSelection()
        {
            m_templateChoice = CustomDrawingTemplate.Default;
            m_templatePath = string.Empty;
            m_unitsChoice = CustomUnitsType.Imperial;
        }

        /// <summary>
        /// Returns false only for an unrecognized template kind. A missing Existing or NewCreated
        /// file does not fail; it silently downgrades the choice to Default and returns true.
        /// </summary>
        private bool CheckTemplateFileExistence()
        {
            bool fileExists = true;

            string templatePath = m_templatePath;

            switch (m_templateChoice)
            {
                case CustomDrawingTemplate.Default:
                    {
                        break;
                    }
                case CustomDrawingTemplate.Existing:
                    {
                        // An Existing choice needs a non-empty path to a file that exists at the
                        // moment of the check.
                        if (string.IsNullOrEmpty(templatePath) ||
                            !File.Exists(templatePath))
                        {
                            fileExists = false;
                        }

                        break;
                    }
                case CustomDrawingTemplate.NewCreated:
                    {
                        string fileName = string.Empty;

                        // For an industry other than Other, the file name comes from a resource
                        // format filled with the industry and units enum names. For Other, a fixed
                        // product template is used: for example, LT with Metric gives
                        // acadltiso.dwt, and the full product with Imperial gives acad.dwt.
                        if (MyAutoCADService.Instance.Settings.Industry != CustomIndustry.Other)
                        {
                            string templateFilenameFormat = Module.GetStringResource("TemplateFileNameFormat");

                            string industryFileName = MyAutoCADService.Instance.Settings.Industry.ToString();

                            string unitsFileName = m_unitsChoice.ToString();

                            fileName = string.Format(templateFilenameFormat,
                                                     industryFileName,
                                                     unitsFileName);
                        }
                        else
                        {
                            if (m_unitsChoice == CustomUnitsType.Imperial)
                            {
                                if (MyAutoCADService.Instance.MyProductInfo.isLT)
                                    fileName = "acadlt.dwt";
                                else
                                    fileName = "acad.dwt";
                            }
                            else
                            {
                                if (MyAutoCADService.Instance.MyProductInfo.isLT)
                                    fileName = "acadltiso.dwt";
                                else
                                    fileName = "acadiso.dwt";
                            }
                        }

                        // The file is looked for only in the service's local template folder, and
                        // the combined path is used just for this existence test.
                        string templateFolder = MyAutoCADService.Instance.GetLocalTemplatePath();

                        templatePath = Path.Combine(templateFolder, fileName);

                        if (!File.Exists(templatePath))
                        {
                            fileExists = false;
                        }

                        break;
                    }
                // Returns before the fallback below, so the caller clears the selection instead of
                // downgrading it.
                default:
                    return false;
            }

            if (!fileExists)
            {
                m_templateChoice = CustomDrawingTemplate.Default;
                fileExists = true;
            }

            return fileExists;
        }

        /// <summary>
        /// TemplatePath is only written for Existing, so for other choices the settings keep
        /// whatever path they already held.
        /// </summary>
        private void WriteValuesToCustomData()
        {
            MyAutoCADService.Instance.Settings.TemplateSetting = m_templateChoice;

            MyAutoCADService.Instance.Settings.Units = m_unitsChoice;

            if (m_templateChoice == CustomDrawingTemplate.Existing)
            {
                MyAutoCADService.Instance.Settings.TemplatePath = m_templatePath;
            }
        }

        /// <summary>
        /// When the page was opened from the options dialog, Cancel closes the window with false.
        /// Otherwise it goes to the skip page, reusing the cached one when present, and tells that
        /// page it came from this one.
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            RunMode runMode = MyAutoCADService.Instance.RunMode;

            if (runMode == RunMode.FromOptionDialog)
            {
                MyAutoCADService.Instance.MainWindow.Close(false);
            }
            else
            {
                SkipPage page = MyAutoCADService.Instance.GetCachedPage<SkipPage>();

                if (page == null)
                {
                    page = new SkipPage();
                }

                page.PrePage = SkipPage.PrePageEnum.Template;

                this.NavigationService.Navigate(page);
            }
        }

        #region Custom template

        /// <summary>
        /// A cancelled or empty dialog result leaves the path box as it was; the context variant
        /// below behaves the same way for the context box.
        /// </summary>
        private void OnBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string templatePath = GetUserChoseTemplatedFile();

            if (!string.IsNullOrEmpty(templatePath))
            {
                this.TemplatePathTextBox.Text = templatePath;
            }
        }

        private void OnContextBrowseButtonClick(object sender, RoutedEventArgs e)
        {
            string templatePath = GetUserChoseTemplatedFile();

            if (!string.IsNullOrEmpty(templatePath))
            {
                this.ExistingTemplateTextbox.Text = templatePath;
            }
        }

        /// <summary>
        /// Shows a single-file .dwt open dialog and returns the chosen path, or an empty string
        /// when the dialog is cancelled.
        /// </summary>
        private string GetUserChoseTemplatedFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Title = Module.GetStringResource("TemplatePage_OpenFileDialog_Title");
            dialog.DefaultExt = ".dwt";
            dialog.Filter = Module.GetStringResource("TemplatePage_OpenFileDialog_Filter");
            dialog.Multiselect = false;

            // Finds the current profile's template folder to use as the dialog's starting
            // directory. The profile key's default value names the profile, and its General subkey
            // holds TemplatePath.
            using (RegistryKey profileKey = MyAutoCADService.Instance.ProfileRegKey)
            {
                if (profileKey == null)
                {
                    return (dialog.ShowDialog() ?? false) ? dialog.FileName : string.Empty; // Browse without the profile's template folder
                }

                // An empty or missing default value means the unnamed profile, whose subkey name
                // comes from a resource.
                string profileName = (string)profileKey.GetValue(string.Empty, string.Empty);

                if (string.IsNullOrEmpty(profileName))
                {
                    profileName = Module.GetStringResource("UnnamedProfile");
                }

                using (RegistryKey userProfileKey = profileKey.OpenSubKey(profileName))
                {
                    if (userProfileKey == null)
                    {
                        return (dialog.ShowDialog() ?? false) ? dialog.FileName : string.Empty; // Browse without the profile's template folder
                    }

                    using (RegistryKey generalKey = userProfileKey.OpenSubKey("General", false))
                    {
                        if (generalKey == null)
                        {
                            return (dialog.ShowDialog() ?? false) ? dialog.FileName : string.Empty; // Browse without the profile's template folder
                        }

                        // A missing TemplatePath value gives an empty InitialDirectory, so the
                        // dialog opens without a set starting folder.
                        string templateFolder = (string)generalKey.GetValue("TemplatePath", string.Empty);

                        dialog.InitialDirectory = templateFolder;

                        bool? result = dialog.ShowDialog();

                        if (result ?? false)
                        {
                            return dialog.FileName;
                        }
                    }
                }
            }

            // Reached only when the dialog with the profile folder was cancelled; the early
            // returns above cover the missing registry keys.
            return string.Empty;
        }

        #endregion

        #endregion
    }
}
