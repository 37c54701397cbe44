// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.Runtime), which comes with AutoCAD itself.
namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// Implemented by a plug-in: the host calls Initialize when it loads the plug-in, Terminate when it quits.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }
}
