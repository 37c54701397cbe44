/*
 * Builds task dialogs from definitions in the shared resource file and shows them owned by a WPF
 * window. Each public method loads one dialog by key and fills in product, workspace or path text.
 * It then shows the dialog through one helper that finds the window's native handle. The two
 * cancel prompts map the raw button result to ExitOption, and any unexpected result becomes
 * Return, so the caller keeps the window open.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Collections.Generic;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    // internal class to show custom task dialog. You can see task dialog in "Resources.xaml" file.

    internal sealed class TaskDlgUtil
    {
        private TaskDlgUtil()
        {
        }

        public enum ExitOption
        {
            /// <summary>
            /// Raw results from the dialog are cast straight to this enum, so only results equal to
            /// 1001 or 1002 count as a known choice.
            /// </summary>
            Return = 1001,
            Discard = 1002
        }

        #region Private Helper Methods

        private static int ShowTaskDialog(TaskDialog tskdlg, Window parent)
        {
            // Stays zero when there is no parent or it has no window source yet, so Show receives
            // a zero handle.
            IntPtr hWnd = IntPtr.Zero;

            if(parent != null)
            {
                HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(parent);

                if(hwndSource != null)
                    hWnd = hwndSource.Handle;
            }

            return tskdlg.Show(hWnd);
        }

        #endregion

        #region TaskDialog_CancelInitialSetup

        public static ExitOption CancelInitialSetup(Window parent)
        {
            var dic = new Dictionary<string, string>();
            dic.Add("ProductName", MyAutoCADService.Instance.ProductName);
            TaskDialog tskdlg = TaskDialog.CreateFromFile(Module.Uri, "TaskDialog_CancelInitialSetup", dic);
            var nOption = (ExitOption)ShowTaskDialog(tskdlg, parent);
            switch(nOption)
            {
            case ExitOption.Return:
            case ExitOption.Discard:
                return nOption;
            default:
                // Any other result is treated as Return, so MainWindow cancels the close rather
                // than proceeding.
                return ExitOption.Return;
            }
        }

        #endregion TaskDialog_CancelInitialSetup

        #region TaskDialog_CancelMyAutoCAD

        public static ExitOption CancelMyAutoCAD(Window parent)
        {
            TaskDialog tskdlg = TaskDialog.CreateFromFile(Module.Uri, "TaskDialog_CancelMyAutoCAD");
            var nOption = (ExitOption)ShowTaskDialog(tskdlg, parent);
            switch(nOption)
            {
            case ExitOption.Return:
            case ExitOption.Discard:
                return nOption;
            default:
                return ExitOption.Return;
            }
        }

        #endregion

        #region TaskDialog_RibbonNotAdded

        public static int RibbonNotAdded(Window parent, string wsName, string cuiPath)
        {   // Show the warning task dialog that says that MyAutoCAD ribbon can't be added.
            TaskDialog tskdlg = TaskDialog.CreateFromFile(Module.Uri, "TaskDialog_MyAutoCADRibbonNotAdded");
            // The loaded main instruction and content text act as format strings: any {0} becomes
            // the workspace name and the CUI path respectively.
            tskdlg.MainInstruction = string.Format(tskdlg.MainInstruction, wsName);
            tskdlg.ContentText = string.Format(tskdlg.ContentText, cuiPath);
            return ShowTaskDialog(tskdlg, parent);
        }

        #endregion
    }
}
