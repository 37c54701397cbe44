using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    public class ThisApplication : IExtensionApplication
    {        
        void IExtensionApplication.Initialize()
        {
          
        }

        void IExtensionApplication.Terminate()
        {
            
        }
    }
}
