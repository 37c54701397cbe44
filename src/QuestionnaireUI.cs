/*
 * Builds the pages of a first-run questionnaire hosted in a WPF frame. The control opens on the
 * industry page, which leads to the workspace page for the full product or to the template page
 * for the LT product; each page can also branch to a skip page. Every page adds itself to the
 * service's page cache in its constructor, so back and next handlers reuse an existing instance
 * and construct a page only when the cache returns null. Pages preset their controls from the
 * product's registry key and, on Next, write the user's choices into the shared Settings object.
 * The skip page ends the run by updating a RunCount registry value and closing the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// User Control for first run wizard
    /// </summary>
    public partial class Questionnaire : UserControl
    {
        public Questionnaire()
        {
            InitializeComponent();

            // The first page shown; later pages are reached through this frame's
            // NavigationService.
            m_pageFrame.Content = new IndustryPage();
        }
    }

    public partial class IndustryPage : Page
    {
        /// <summary>
        /// Passed to GetPageInfo so the label shows this page's position in the wizard.
        /// </summary>
        private const int PageNumber = 1;
        public IndustryPage()
        {
            InitializeComponent();

            // Registering here lets back navigation from later pages find this instance with its
            // current selections.
            MyAutoCADService.Instance.AddPageToCache<IndustryPage>(this);

            PageInfoLabel.Content = MyAutoCADService.Instance.GetPageInfo(PageNumber);

            //Get the page title
            string strPageTitle = Module.GetStringResource("IndustryPage_Title_Format");

            // The key is opened and disposed here and opened again in PopulateFromRegistry; if it
            // is null, ProductTitle is not changed.
            using (RegistryKey pRegKey = MyAutoCADService.Instance.MyAutoCADRegKey)
            {
                if (pRegKey != null)
                { 
                    // A missing value reads as 0. Any value of 1 or more counts as an earlier run,
                    // so the welcome-back text takes priority over the formatted title.
                    int iRunAlready = (int)pRegKey.GetValue("IsMyAutoCADRunAlready", 0);

                    if (iRunAlready >= 1)
                    {
                        ProductTitle.Text = Module.GetStringResource("IndustryPage_WelcomeBack_TitleText");
                    }
                    else if (!string.IsNullOrEmpty(strPageTitle))
                    {
                        // Reached only on a first run with a non-empty format resource; the
                        // product name is the single format argument.
                        ProductTitle.Text = string.Format(strPageTitle, MyAutoCADService.Instance.ProductName);
                    }
                }
            }

            //Get registry values
            PopulateFromRegistry();

            string strDescription = Module.GetStringResource("IndustryPage_Description");
            DescriptionText.Text = string.Format(strDescription, MyAutoCADService.Instance.ProductName);
        }

        /// <summary>
        /// Get values from registry and update page UI
        /// </summary>
        private void PopulateFromRegistry()
        {
            using (RegistryKey pRegKey = MyAutoCADService.Instance.MyAutoCADRegKey)
            {
                if (pRegKey == null)
                {
                    return;
                }
                // The stored text is compared with enum member names, so a stored "Civil" checks
                // the Civil box. An empty, missing or unrecognised value falls through to the
                // final branch.
                string strIndustry = (string)pRegKey.GetValue("Industry", string.Empty);

                if (CustomIndustry.Architectural.ToString() == strIndustry)
                {
                    Architectural.IsChecked = true;
                }
                else if (CustomIndustry.Civil.ToString() == strIndustry)
                {
                    Civil.IsChecked = true;
                }
                else if (CustomIndustry.Structural.ToString() == strIndustry)
                {
                    Structural.IsChecked = true;
                }
                else if (CustomIndustry.MEP.ToString() == strIndustry)
                {
                    MEP.IsChecked = true;
                }
                else if (CustomIndustry.Manufacturing.ToString() == strIndustry)
                {
                    Manufacturing.IsChecked = true;
                }
                else if (CustomIndustry.Electrical.ToString() == strIndustry)
                {
                    EE.IsChecked = true;
                }
                else if (CustomIndustry.Other.ToString() == strIndustry)
                {
                    Other.IsChecked = true;
                }
                else
                {
                    // With no usable stored industry, Architectural is preselected.
                    Architectural.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Fires when the page was loaded
        /// Add page related help link  
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Each link pairs display text with a help topic taken from resources, and all three
            // are handed to the main window each time this page loads.
            HelpHyperLink[] helpLinks = new HelpHyperLink[]
            {
                new HelpHyperLink(Module.GetStringResource("IndustryPage_HelpLinkString0"), Module.GetStringResource("IndustryPage_HelpTopic0")),
                new HelpHyperLink(Module.GetStringResource("IndustryPage_HelpLinkString1"), Module.GetStringResource("IndustryPage_HelpTopic1")),
                new HelpHyperLink(Module.GetStringResource("IndustryPage_HelpLinkString2"), Module.GetStringResource("IndustryPage_HelpTopic2"))
            };

            MyAutoCADService.Instance.MainWindow.SetHyperlinks(helpLinks);
        }

        /// <summary>
        /// Fires when the next button was clicked
        /// Navigate to the workspace page for the full product,
        /// or to the template page for the LT product
        /// </summary>
        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            // The industry is stored before the product check. It is therefore written even when
            // neither isAcad nor isLT is set, in which case the page does not navigate.
            WriteValuesToCustomData();
            // isAcad is tested first, so if both flags were set, the workspace page would be
            // chosen.
            if (MyAutoCADService.Instance.MyProductInfo.isAcad)
            {
                // A null result means no instance is cached yet; the new page's constructor adds
                // itself to the cache.
                WorkspaceConfigPage page = MyAutoCADService.Instance.GetCachedPage<WorkspaceConfigPage>();
                if (null == page)
                {
                    page = new WorkspaceConfigPage();
                }

                NavigationService.Navigate(page);
            }
            else if (MyAutoCADService.Instance.MyProductInfo.isLT)
            {
                TemplatePage page = MyAutoCADService.Instance.GetCachedPage<TemplatePage>();
                if (null == page)
                {
                    page = new TemplatePage();
                }

                NavigationService.Navigate(page);
            }
        }

        private void WriteValuesToCustomData()
        {
            CustomIndustry industry;
            // The checks run in a fixed order and the first checked box wins. IsChecked is a
            // nullable bool, so comparing it with true treats null as unchecked. If no box is
            // checked, the result is Other, which covers both the Other box and no selection.
            if (Architectural.IsChecked == true)
            {
                industry = CustomIndustry.Architectural;
            }
            else if (Civil.IsChecked == true)
            {
                industry = CustomIndustry.Civil;
            }
            else if (Structural.IsChecked == true)
            {
                industry = CustomIndustry.Structural;
            }
            else if (MEP.IsChecked == true)
            {
                industry = CustomIndustry.MEP;
            }
            else if (Manufacturing.IsChecked == true)
            {
                industry = CustomIndustry.Manufacturing;
            }
            else if (EE.IsChecked == true)
            {
                industry = CustomIndustry.Electrical;
            }
            else
            {
                industry = CustomIndustry.Other;
            }

            MyAutoCADService.Instance.Settings.Industry = industry;
        }

        /// <summary>
        /// Fires when the skip button was clicked
        /// If it was called from the option dialog, close the dialog window
        /// Otherwise navigate to the skip page
        /// </summary>
        private void OnSkipButtonClick(object sender, RoutedEventArgs e)
        {
            // In options-dialog mode the skip page is bypassed and the main window is closed
            // directly with false passed.
            RunMode mode = MyAutoCADService.Instance.RunMode;

            if (RunMode.FromOptionDialog == mode)
            {
                MyAutoCADService.Instance.MainWindow.Close(false);
            }
            else
            {
                SkipPage page = MyAutoCADService.Instance.GetCachedPage<SkipPage>();

                if (null == page)
                {
                    page = new SkipPage();
                }

                // Tells the skip page where its Back button returns. It must be set on every
                // visit, because a cached skip page keeps the value from its previous caller.
                page.PrePage = SkipPage.PrePageEnum.Industry;

                NavigationService.Navigate(page);
            }
        }
    }

    public partial class SkipPage : Page
    {
        /// <summary>
        /// One member per page that can lead here; OnBackButtonClick switches on it.
        /// </summary>
        public enum PrePageEnum
        {
            Industry = 0,
            WorkspaceConfig = 1,
            Template = 2
        };
        /// <summary>
        /// Starts at Industry (0) until PrePage is assigned.
        /// </summary>
        private PrePageEnum prePage;

        public SkipPage()
        {
            InitializeComponent();

            // Cached so IndustryPage and WorkspaceConfigPage reuse this instance and only update
            // its PrePage.
            MyAutoCADService.Instance.AddPageToCache<SkipPage>(this);

            string strStartButtonContent = Module.GetStringResource("SkipPage_FinishButtonContent");
            // The button text, description and reminder each take the product name as their only
            // format argument.
            m_startBtn.Content = string.Format(strStartButtonContent, MyAutoCADService.Instance.ProductName);

            string strText = Module.GetStringResource("SkipPage_Text");
            m_description.Text = string.Format(strText, MyAutoCADService.Instance.ProductName);

            Reminder.Content = string.Format(Module.GetStringResource("SkipPage_Reminder_Text"),
                    MyAutoCADService.Instance.ProductName);
        }

        /// <summary>
        /// Fires when the page was loaded
        /// Add page related help link  
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Unlike the second link, the first link's text is itself formatted with the product
            // name.
            string strHelpLink = string.Format(Module.GetStringResource("SkipPage_HelpLink"),
                MyAutoCADService.Instance.ProductName);
            HelpHyperLink[] helpLinks = new HelpHyperLink[]
            {
                new HelpHyperLink(strHelpLink, Module.GetStringResource("SkipPage_HelpTopic0")),
                new HelpHyperLink(Module.GetStringResource("SkipPage_HelpLinkString1"), Module.GetStringResource("SkipPage_HelpTopic1"))
            };
            MyAutoCADService.Instance.MainWindow.SetHyperlinks(helpLinks);
        }

        /// <summary>
        /// Fires when the back button was clicked
        /// Navigate to previous page
        /// </summary>
        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            // Returns to the cached instance of the recorded previous page; if that page is not
            // cached, the click does nothing.
            switch (prePage)
            {
                case PrePageEnum.Industry:
                    IndustryPage page1 = MyAutoCADService.Instance.GetCachedPage<IndustryPage>();
                    if (null != page1)
                    {
                        NavigationService.Navigate(page1);
                    }
                    break;
                case PrePageEnum.WorkspaceConfig:
                    WorkspaceConfigPage page2 = MyAutoCADService.Instance.GetCachedPage<WorkspaceConfigPage>();
                    if (null != page2)
                    {
                        NavigationService.Navigate(page2);
                    }
                    break;
                case PrePageEnum.Template:
                    TemplatePage page3 = MyAutoCADService.Instance.GetCachedPage<TemplatePage>();
                    if (null != page3)
                    {
                        NavigationService.Navigate(page3);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fires when the Finish button was clicked
        /// If the reminder checkbox is checked, set the value of the RunCount registry entry to 0
        /// Otherwise, increase the value of the RunCount registry entry by 1
        /// Then close the dialog window
        /// </summary>
        private void OnStartButtonClick(object sender, RoutedEventArgs e)
        {
            using (RegistryKey pRegKey = MyAutoCADService.Instance.MyAutoCADRegKey)
            {
                // Without the registry key, the handler returns here before the window is closed.
                if (pRegKey == null)
                {
                    return;
                }

                // A checked reminder resets RunCount to 0. Otherwise the count goes up by one: a
                // stored 2 becomes 3, and a missing value becomes 1.
                if (Reminder.IsChecked == true)
                {
                    pRegKey.SetValue("RunCount", 0, RegistryValueKind.DWord);
                }
                else
                {
                    int runcount = (int)pRegKey.GetValue("RunCount", 0);
                    pRegKey.SetValue("RunCount", (runcount + 1), RegistryValueKind.DWord);
                }
            }

            // Unlike the options-dialog paths, this uses the parameterless Close overload.
            MyAutoCADService.Instance.MainWindow.Close();
        }

        /// <summary>
        /// Set the value of prePage
        /// </summary>
        public PrePageEnum PrePage
        {
            // Write-only; the value is read only by OnBackButtonClick.
            set
            {
                prePage = value;
            }
        }
    }

    public partial class WorkspaceConfigPage : Page
    {
        /// <summary>
        /// Second step, passed to GetPageInfo for the position label.
        /// </summary>
        private const int PageNumber = 2;
        public WorkspaceConfigPage()
        {
            InitializeComponent();

            MyAutoCADService.Instance.AddPageToCache<WorkspaceConfigPage>(this);

            PageInfoLabel.Content = MyAutoCADService.Instance.GetPageInfo(PageNumber);

            PopulateFromRegistry();

        }

        /// <summary>
        /// Populate the checkbox item from registry values
        /// </summary>
        private void PopulateFromRegistry()
        {
            using (RegistryKey pRegKey = MyAutoCADService.Instance.MyAutoCADRegKey)
            {
                if (pRegKey == null)
                {
                    return;
                }

                // Each component box is checked only when its stored value is exactly 1. A missing
                // value (default 0) or any other number leaves it unchecked.
                int val = (int)pRegKey.GetValue("Component_3dModeling", 0);
                ThreeDModeling.IsChecked = (val == 1);

                val = (int)pRegKey.GetValue("Component_PRRendering", 0);
                Rendering.IsChecked = (val == 1);

                val = (int)pRegKey.GetValue("Component_Review", 0);
                Markup.IsChecked = (val == 1);

                val = (int)pRegKey.GetValue("Component_SheetSet", 0);
                SheetSet.IsChecked = (val == 1);
            }
        }

        /// <summary>
        /// Stored as dependency properties and read and written through GetValue/SetValue; the
        /// hover handler sets them and OnPageUnloaded clears them.
        /// </summary>
        public static readonly DependencyProperty PreviewImageProperty =
            DependencyProperty.Register("PreviewImage",
                                        typeof(System.Windows.Controls.Image),
                                        typeof(WorkspaceConfigPage));

        public System.Windows.Controls.Image PreviewImage
        {
            get { return (System.Windows.Controls.Image)GetValue(PreviewImageProperty); }
            set { SetValue(PreviewImageProperty, value); }
        }

        public static readonly DependencyProperty IncludesTextProperty =
            DependencyProperty.Register("IncludesText",
                                        typeof(UIElement),
                                        typeof(WorkspaceConfigPage));


        public UIElement IncludesText
        {
            get { return (UIElement)GetValue(IncludesTextProperty); }
            set { SetValue(IncludesTextProperty, value); }
        }

        /// <summary>
        /// Fires when the page was loaded
        /// Add page related help link  
        /// </summary>
        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // Five help links for this page are handed to the main window each time it loads.
            HelpHyperLink[] helpLinks = new HelpHyperLink[]
            {
                new HelpHyperLink(Module.GetStringResource("WorkspacePage_HelpLinkString0"), Module.GetStringResource("WorkspacePage_HelpTopic0")),
                new HelpHyperLink(Module.GetStringResource("WorkspacePage_HelpLinkString1"), Module.GetStringResource("WorkspacePage_HelpTopic1")),
                new HelpHyperLink(Module.GetStringResource("WorkspacePage_HelpLinkString2"), Module.GetStringResource("WorkspacePage_HelpTopic2")),
                new HelpHyperLink(Module.GetStringResource("WorkspacePage_HelpLinkString3"), Module.GetStringResource("WorkspacePage_HelpTopic3")),
                new HelpHyperLink(Module.GetStringResource("WorkspacePage_HelpLinkString4"), Module.GetStringResource("WorkspacePage_HelpTopic4"))
            };
            MyAutoCADService.Instance.MainWindow.SetHyperlinks(helpLinks);
        }

        /// <summary>
        /// Fires when the page is unloaded.
        /// Clear preview image and includes text
        /// </summary>
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            //Clear the preview image and includes text since we don't want to keep them
            PreviewImage = null;
            // Clearing both on unload means a later visit shows no preview from the previous visit
            // until a checkbox is hovered.
            IncludesText = null;
        }

        
        /// <summary>
        /// Derives resource keys from the checkbox name: hovering ThreeDModeling looks up
        /// "WS_ThreeDModeling" and "Includes_ThreeDModeling". If the image is missing, the method
        /// returns before touching the includes text. If only the text is missing, the new image is
        /// shown alongside the previous includes text.
        /// </summary>
        private void UpdatePreviewImageIncludesText(string strToolName)
        {
            //Find the image according to the control's x:Name
            string strImageName = String.Format("WS_{0}", strToolName);
            System.Windows.Controls.Image image = Module.GetImageResource(strImageName);
            if (null == image)
            {
                return;
            }

            //Set the found image to the Preview area
            PreviewImage = image;

            //Find the includes text according to the control's x:Name
            strImageName = String.Format("Includes_{0}", strToolName);
            // Looked up as a general resource and cast with as, so a resource of another type
            // counts as missing.
            UIElement includesText = Module.GetResource(strImageName) as UIElement;

            if (null == includesText)
            {
                return;
            }

            IncludesText = includesText;
        }

        /// <summary>
        /// Fires when the mouse enters the checkbox
        /// </summary>
        private void OnToolsCheckboxMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only CheckBox senders update the preview. The contents are set first, then the area
            // switches to image mode.
            System.Windows.Controls.CheckBox checkBox = sender as System.Windows.Controls.CheckBox;
            if (null != checkBox)
            {
                //Update the preivew and includes text
                UpdatePreviewImageIncludesText(checkBox.Name);

                //Update preivew area UI
                UpdatePreviewAreaShowMode(PreviewAreaShowMode.ShowPreviewImageIncludesText);
            }
        }

        /// <summary>
        /// Fires when the mouse leaves the checkbox
        /// </summary>
        private void OnToolsCheckboxMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            //Update the preview area UI
            UpdatePreviewAreaShowMode(PreviewAreaShowMode.ShowHoverText);
        }

        /// <summary>
        /// Display state for the preview area; ShowHoverText has the value 1.
        /// </summary>
        enum PreviewAreaShowMode
        {
            ShowPreviewImageIncludesText=0,
            ShowHoverText
        }

        /// <summary>
        /// Update the preview area according to the value of PreviewAreaShowMode
        /// </summary>
        private void UpdatePreviewAreaShowMode(PreviewAreaShowMode mode)
        {
            // Hover-text mode collapses the image but only hides the includes panel, so the panel
            // keeps its layout space while invisible.
            if (mode == PreviewAreaShowMode.ShowHoverText)
            {
                PreviewImageControl.Visibility = Visibility.Collapsed;
                IncludesPanel.Visibility = Visibility.Hidden;
                HoverText.Visibility = Visibility.Visible;
            }
            else
            {
                PreviewImageControl.Visibility = Visibility.Visible;
                IncludesPanel.Visibility = Visibility.Visible;
                HoverText.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Navigate to the previous page when click the back button
        /// </summary>
        private void OnBackButtonClick(object sender, RoutedEventArgs e)
        {
            // Back goes only to a cached IndustryPage; if none is cached, the click does nothing.
            IndustryPage page = MyAutoCADService.Instance.GetCachedPage<IndustryPage>();
            if (null != page)
            {
                NavigationService.Navigate(page);
            }
        }

        /// <summary>
        /// Fires when the next button was clicked
        /// Navigate to next page
        /// </summary>
        private void OnNextButtonClick(object sender, RoutedEventArgs e)
        {
            // Workspace choices are stored before moving to the template page, which is reused
            // from the cache when present.
            WriteValuesToCustomData();

            TemplatePage page = MyAutoCADService.Instance.GetCachedPage<TemplatePage>();
            if (null == page)
            {
                page = new TemplatePage();
            }

            NavigationService.Navigate(page);
        }

        /// <summary>
        /// Fires when the skip button was clicked
        /// If it was called from the option dialog, close the dialog window
        /// Otherwise navigate to the skip page
        /// </summary>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            // Same flow as IndustryPage's skip handler, except the skip page is told to return
            // here.
            RunMode mode = MyAutoCADService.Instance.RunMode;

            if (RunMode.FromOptionDialog == mode)
            {
                MyAutoCADService.Instance.MainWindow.Close(false);
            }
            else
            {
                SkipPage page = MyAutoCADService.Instance.GetCachedPage<SkipPage>();

                if (null == page)
                {
                    page = new SkipPage();
                }

                page.PrePage = SkipPage.PrePageEnum.WorkspaceConfig;

                NavigationService.Navigate(page);
            }
        }

        private void WriteValuesToCustomData()
        {
            // Starts at 0 and ORs in one CustomWorkspace flag per checked box. No selection stores
            // 0, and several selections combine into one int.
            int workspace = 0;

            if (ThreeDModeling.IsChecked == true)
            {
                workspace = workspace | (int)CustomWorkspace.Modeling;
            }
            if (Rendering.IsChecked == true)
            {
                workspace = workspace | (int)CustomWorkspace.PhotoRendering;
            }
            if (Markup.IsChecked == true)
            {
                workspace = workspace | (int)CustomWorkspace.ReviewMarkup;
            }
            if (SheetSet.IsChecked == true)
            {
                workspace = workspace | (int)CustomWorkspace.SheetSets;
            }

            // Replaces any earlier value instead of merging with it.
            MyAutoCADService.Instance.Settings.CustomWorkspace = workspace;
        }
    }


}
