using System;
using Autodesk.AutoCAD.MyAutoCAD;
using Autodesk.AutoCAD.Runtime;

namespace Host
{
    /// <summary>
    /// Does AutoCAD's part: loads the plug-in, or, given "options", opens the wizard as the Options dialog does.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "options")
            {
                new MainWindow().StartFromDialog(1);
            }
            else
            {
                IExtensionApplication plugIn = new ThisApplication();
                plugIn.Initialize();
            }
        }
    }
}
