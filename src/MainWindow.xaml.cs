/*
 * Hosts the setup window. The constructor initializes the shared service and closes itself at once
 * if that initialization did not take, so callers check the service's init flag before showing the
 * window. Every close runs through one handler. Unless a silent close was requested, that handler
 * asks the user whether to discard or return; a discard bumps a run counter in the registry, and a
 * return cancels the close. Any close that goes through records in the registry that the tool has
 * run, and disposes the service.
 */
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// False for closes the user starts, such as the title bar button; Close() and Close(true)
        /// set it so the confirmation dialog is skipped.
        /// </summary>
        private bool m_bSilentlyClose = false;

        public MainWindow()
        {
            MyAutoCADService.Instance.Init();
            if(!MyAutoCADService.Instance.IsAlreadyInit)
            {
                // Resolves to the silent overload, and the Closing handler is not attached yet, so
                // no dialog or registry write happens here.
                this.Close();
                return;
            }

            InitializeComponent();
            this.Closing += new CancelEventHandler(OnWindowClosing);

            string strTitleFormat = Module.GetStringResource("MainWindowTitleFormat");
            this.Title = string.Format(strTitleFormat, MyAutoCADService.Instance.ProductName);

            this.m_infoBar.Logo = MyAutoCADService.Instance.Logo;
        }

        public void StartFromDialog(int isModal)
        {
            if(!MyAutoCADService.Instance.IsAlreadyInit) // Closed by the constructor
                return;

            MyAutoCADService.Instance.RunMode = RunMode.FromOptionDialog;

            // Any value other than 1 shows the window modelessly.
            if(isModal == 1) // Show as modal
                this.ShowDialog();
            else // Show as non-modal
                this.Show();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            MyAutoCADService.Instance.MainWindow = this;
        }

        public void SetHyperlinks(IList<HelpHyperLink> links)
        {
            var helpHyperlinkList = this.m_infoBar.HelpHyperlinkList;
            if(helpHyperlinkList == null)
                return;

            // Clears first so the info bar shows exactly the given links, in their order.
            helpHyperlinkList.Clear();
            foreach(HelpHyperLink hyperLink in links)
                helpHyperlinkList.Add(hyperLink);
        }

        public void Close(bool bSilent)
        {
            m_bSilentlyClose = bSilent;
            base.Close();
        }

        public new void Close()
        {
            Close(true);            
        }

        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(m_bSilentlyClose == false)
            {
                TaskDlgUtil.ExitOption nOption;
                // The startup run gets the initial-setup wording; StartFromDialog switches the
                // mode so later runs get the general cancel dialog.
                if(MyAutoCADService.Instance.RunMode == RunMode.Startup)
                    nOption = TaskDlgUtil.CancelInitialSetup(this);
                else
                    nOption = TaskDlgUtil.CancelMyAutoCAD(this);

                switch(nOption)
                {
                case TaskDlgUtil.ExitOption.Discard:
                    using(RegistryKey regKey = MyAutoCADService.Instance.MyAutoCADRegKey)
                    {
                        if(regKey == null)
                            break;

                        // A missing value reads as 0, so the first discard stores 1.
                        int nRunCount = (int)regKey.GetValue("RunCount", 0);
                        regKey.SetValue("RunCount", ++nRunCount, RegistryValueKind.DWord);
                    }
                    break;

                case TaskDlgUtil.ExitOption.Return:
                    e.Cancel = true;
                    break;

                default:
                    break;
                }
            }

            // Also reached after a silent close or a discard; only a Return answer keeps the
            // window open and skips this cleanup.
            if(e.Cancel == false)
            {
                using(RegistryKey regKey = MyAutoCADService.Instance.MyAutoCADRegKey)
                {
                    if(regKey != null)
                        regKey.SetValue("IsMyAutoCADRunAlready", 1);
                }

                this.m_infoBar.Logo = null;
                MyAutoCADService.Instance.Dispose();
            }
        }
    }
}
