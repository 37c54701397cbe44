using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    public class ThisApplication : IExtensionApplication
    {        
        void IExtensionApplication.Initialize()
        {
            // Start the wizard as the initial setup
            new MainWindow().ShowDialog();
        }

        void IExtensionApplication.Terminate()
        {
            
        }
    }
}
