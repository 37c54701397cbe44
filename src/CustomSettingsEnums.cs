/*
 * Choices for industry, unit system and workspace used by custom settings.
 */
namespace Autodesk.AutoCAD.MyAutoCAD
{
    public enum CustomIndustry
    {
        Architectural,
        Civil,
        Structural,
        MEP,
        Manufacturing,
        Electrical,
        Other
    }
    
    public enum CustomUnitsType
    {
        Imperial,
        Metric
    }

    public enum CustomWorkspace
    {
        /// <summary>
        /// Each workspace has its own bit, so values combine by bitwise OR: Modeling | SheetSets is
        /// 9.
        /// </summary>
        Modeling = 1, PhotoRendering = 2, ReviewMarkup = 4, SheetSets = 8
    }

}
