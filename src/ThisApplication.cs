using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    public class ThisApplication : IExtensionApplication
    {        
        void IExtensionApplication.Initialize()
        {
            // Start the wizard as the initial setup, unless the window closed itself
            MainWindow mainWindow = new MainWindow();
            // The window is constructed in every case but shown only while IsAlreadyInit is true.
            if (MyAutoCADService.Instance.IsAlreadyInit)
                mainWindow.ShowDialog();
        }

        void IExtensionApplication.Terminate()
        {
            
        }
    }
}
