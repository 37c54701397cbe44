/*
 * Two run modes; Startup is 0, so it is the default RunMode value.
 */
namespace Autodesk.AutoCAD.MyAutoCAD
{
    public enum RunMode
    {
        Startup,
        FromOptionDialog
    }

}
