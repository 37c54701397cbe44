/*
 * Pairs a display text with a help page value; the main window places instances into the info
 * bar's hyperlink list.
 */
namespace Autodesk.AutoCAD.MyAutoCAD
{
    public class HelpHyperLink
    {
        private string m_text;
        private string m_helpPage;
        public string Text { get { return m_text; } set { m_text = value; } }
        public string HelpPage { get { return m_helpPage; } set { m_helpPage = value; } }

        public HelpHyperLink(string text, string helpPage)
        {
            m_text = text;
            m_helpPage = helpPage;
        }
    }
}
