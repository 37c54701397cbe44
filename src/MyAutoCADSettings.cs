/*
 * Holds the answers collected by the first-run wizard pages as plain get/set properties, and
 * defines the drawing-template choice. The wizard pages write into one shared instance, reached
 * through the service's Settings property.
 */
namespace Autodesk.AutoCAD.MyAutoCAD
{
    #region CustomSettingsDataStructures
    public class MyAutoCADSettings
    {
        private string m_templatePath;
        private CustomUnitsType m_units;
        private CustomIndustry m_industry;
        private CustomDrawingTemplate m_template;
        /// <summary>
        /// This is a bitwise OR of workspace flags built by the workspace page, not a single
        /// choice; 0 means no option was checked.
        /// </summary>
        private int m_workspace;

        public string TemplatePath
        {
            get
            {
                return m_templatePath;
            }
            set
            {
                m_templatePath = value;
            }
        }

        public CustomUnitsType Units
        {
            get
            {
                return m_units;
            }
            set
            {
                m_units = value;
            }
        }

        public CustomIndustry Industry
        {
            get
            {
                return m_industry;
            }
            set
            {
                m_industry = value;
            }
        }

        public CustomDrawingTemplate TemplateSetting
        {
            get
            {
                return m_template;
            }
            set
            {
                m_template = value;
            }
        }
        public int CustomWorkspace
        {
            get
            {
                return m_workspace;
            }
            set
            {
                m_workspace = value;
            }
        }

    }

    /// <summary>
    /// Default has the value 0, so a TemplateSetting that was never assigned reads as Default.
    /// </summary>
    public enum CustomDrawingTemplate
    {
        Default = 0,
        Existing = 1,
        NewCreated = 2
    }
    #endregion
}
