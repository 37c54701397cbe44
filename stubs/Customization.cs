// Stand-in for AutoCAD's customization API (Autodesk.AutoCAD.Customization), which comes with AutoCAD itself.
// Its menu file is a small XML file of this stand-in's own, not AutoCAD's format:
//   <MenuFile>
//     <PopMenu Alias="FILE" />
//     <RibbonTab Id="ID_TabHome" />
//     <QuickAccessToolbar Id="QAT_TOOLBAR1" />
//     <Workspace Name="Drafting &amp; Annotation" Current="true" />
//   </MenuFile>
// Save writes the workspaces back; a new or modified one with its settings, quick access toolbar,
// pop menus, ribbon tabs and dockable windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Customization
{
    #region Toggles

    public enum YesNoIgnoreToggle { ignore, yes, no }

    public enum OnOffIgnoreToggle { ignore, on, off }

    public enum DockedFloatingIgnoreToggle { ignore, docked }

    public enum DockableWindowOrient { ignore, left, right, top, bottom }

    public enum ModelLayoutIgnoreToggle { ignore }

    public enum MenuBarToggle { off }

    public enum ApplicationAndDrawingStatusBarsToggle { application }

    public enum RibbonAutoHideMode { None }

    public enum RibbonLockModes { None }

    #endregion

    #region Menu file

    public class CustomizationSection
    {
        public const string EXTENSION_OPC = ".cuix";

        private string m_fileName;
        private bool m_readOnly;
        private XDocument m_document;
        private MenuGroup m_menuGroup = new MenuGroup();
        private List<QuickAccessToolbar> m_quickAccessToolbars = new List<QuickAccessToolbar>();
        private List<Workspace> m_workspaces = new List<Workspace>();
        private string m_currentWorkspace;
        private string m_defaultWorkspace;

        /// <summary>
        /// Reads the menu file; a name without extension gets EXTENSION_OPC. Throws when the file is missing.
        /// </summary>
        public CustomizationSection(string fileName, bool readOnly)
        {
            m_fileName = string.IsNullOrEmpty(Path.GetExtension(fileName)) ? fileName + EXTENSION_OPC : fileName;
            m_readOnly = readOnly;
            m_document = XDocument.Load(m_fileName);

            XElement root = m_document.Root;
            foreach (XElement e in root.Elements("PopMenu"))
            {
                m_menuGroup.PopMenus.Add(new PopMenu((string)e.Attribute("Alias")));
            }
            foreach (XElement e in root.Elements("RibbonTab"))
            {
                m_menuGroup.RibbonRoot.Tabs.Add(new RibbonTabSource((string)e.Attribute("Id")));
            }
            foreach (XElement e in root.Elements("QuickAccessToolbar"))
            {
                m_quickAccessToolbars.Add(new QuickAccessToolbar((string)e.Attribute("Id")));
            }
            foreach (XElement e in root.Elements("Workspace"))
            {
                // A workspace read here keeps only its name, its Current and Default flags and its
                // element. Its toggles start at their defaults, and its dockable windows, pop
                // menus and ribbon tabs start empty, so IndexOfClassName finds no window in it.
                // AutoCAD differs: it loads a workspace's contents from the menu file. Once such a
                // workspace is marked modified, ToXml builds it again from these empty lists.
                Workspace ws = new Workspace(this, (string)e.Attribute("Name"));
                ws.Source = e;
                if ((bool?)e.Attribute("Current") == true)
                {
                    m_currentWorkspace = ws.Name;
                }
                if ((bool?)e.Attribute("Default") == true)
                {
                    m_defaultWorkspace = ws.Name;
                }
            }
        }

        public List<Workspace> Workspaces { get { return m_workspaces; } }

        public MenuGroup MenuGroup { get { return m_menuGroup; } }

        /// <summary>
        /// The quick access toolbar or ribbon tab with that id, or null.
        /// </summary>
        public object getMenuObj(string id)
        {
            // Only quick access toolbars and ribbon tabs are searched here, quick access toolbars
            // first. AutoCAD's getMenuObj finds other kinds of menu element by their id as well.
            QuickAccessToolbar qat = m_quickAccessToolbars.FirstOrDefault(q => q.Id == id);
            return (object)qat ?? m_menuGroup.RibbonRoot.FindTab(id);
        }

        /// <summary>
        /// Makes the workspace the current one, the default one, or both.
        /// </summary>
        public void UpdateWorkspaceConfig(string workspaceName, bool current, bool isDefault)
        {
            if (current)
            {
                m_currentWorkspace = workspaceName;
            }
            if (isDefault)
            {
                m_defaultWorkspace = workspaceName;
            }
        }

        public bool Save()
        {
            if (m_readOnly)
            {
                return false;
            }

            XElement root = m_document.Root;
            root.Elements("Workspace").Remove();
            foreach (Workspace ws in m_workspaces)
            {
                XElement e = ws.ToXml();
                e.SetAttributeValue("Current", ws.Name == m_currentWorkspace ? (object)true : null);
                e.SetAttributeValue("Default", ws.Name == m_defaultWorkspace ? (object)true : null);
                root.Add(e);
            }

            m_document.Save(m_fileName);
            return true;
        }
    }

    public class MenuGroup
    {
        private PopMenuCollection m_popMenus = new PopMenuCollection();
        private RibbonRoot m_ribbonRoot = new RibbonRoot();

        public PopMenuCollection PopMenus { get { return m_popMenus; } }

        public RibbonRoot RibbonRoot { get { return m_ribbonRoot; } }
    }

    public class PopMenu
    {
        internal PopMenu(string alias)
        {
            Alias = alias;
        }

        public string Alias { get; private set; }
    }

    public class PopMenuCollection : List<PopMenu>
    {
        public PopMenu FindPopWithAlias(string alias)
        {
            return this.FirstOrDefault(p => string.Compare(p.Alias, alias, true) == 0);
        }
    }

    public class RibbonTabSource
    {
        internal RibbonTabSource(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    public class RibbonRoot
    {
        internal List<RibbonTabSource> Tabs = new List<RibbonTabSource>();

        public RibbonTabSource FindTab(string id)
        {
            return Tabs.FirstOrDefault(t => t.Id == id);
        }
    }

    public class QuickAccessToolbar
    {
        internal QuickAccessToolbar(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    #endregion

    #region Workspace

    public class Workspace
    {
        private CustomizationSection m_customizationSection;
        private string m_name;
        private bool m_isModified;
        private WorkspaceDockableWindowCollection m_dockableWindows = new WorkspaceDockableWindowCollection();
        private List<WorkspacePopMenu> m_popMenus = new List<WorkspacePopMenu>();
        private List<string> m_toolbars = new List<string>();
        private WorkspaceRibbonRoot m_ribbonRoot = new WorkspaceRibbonRoot();

        /// <summary>
        /// A new workspace, added to the section.
        /// </summary>
        public Workspace(CustomizationSection customizationSection, string name)
        {
            m_customizationSection = customizationSection;
            m_name = name;
            customizationSection.Workspaces.Add(this);
        }

        // As read from the menu file; null for a new workspace.
        internal XElement Source { get; set; }

        internal WorkspaceQuickAccessToolbar QuickAccessToolbar { get; set; }

        public string Name { get { return m_name; } }

        public CustomizationSection CustomizationSection { get { return m_customizationSection; } }

        public WorkspaceDockableWindowCollection DockableWindows { get { return m_dockableWindows; } }

        public List<WorkspacePopMenu> WorkspacePopMenus { get { return m_popMenus; } }

        public List<string> WorkspaceToolbars { get { return m_toolbars; } }

        public WorkspaceRibbonRoot WorkspaceRibbonRoot { get { return m_ribbonRoot; } }

        public ModelLayoutIgnoreToggle StartOn { get; set; }

        public MenuBarToggle MenuBar { get; set; }

        public ApplicationAndDrawingStatusBarsToggle StatusBar { get; set; }

        public OnOffIgnoreToggle LayoutModelTabs { get; set; }

        public OnOffIgnoreToggle ScreenMenus { get; set; }

        public OnOffIgnoreToggle ScrollBars { get; set; }

        public void SetIsModified()
        {
            m_isModified = true;
        }

        internal XElement ToXml()
        {
            if (null != Source && !m_isModified)
            {
                return Source;
            }

            XElement e = new XElement("Workspace",
                new XAttribute("Name", m_name),
                new XAttribute("StartOn", StartOn),
                new XAttribute("MenuBar", MenuBar),
                new XAttribute("StatusBar", StatusBar),
                new XAttribute("LayoutModelTabs", LayoutModelTabs),
                new XAttribute("ScreenMenus", ScreenMenus),
                new XAttribute("ScrollBars", ScrollBars));

            if (null != QuickAccessToolbar)
            {
                e.Add(new XElement("QuickAccessToolbar", new XAttribute("Id", QuickAccessToolbar.Toolbar.Id)));
            }
            foreach (WorkspacePopMenu popMenu in m_popMenus)
            {
                e.Add(new XElement("PopMenu", new XAttribute("Alias", popMenu.PopMenu.Alias)));
            }
            e.Add(m_ribbonRoot.ToXml());
            foreach (WorkspaceDockableWindow dw in m_dockableWindows)
            {
                e.Add(dw.ToXml());
            }

            return e;
        }
    }

    public class WorkspaceQuickAccessToolbar
    {
        /// <summary>
        /// Makes the toolbar the workspace's quick access toolbar.
        /// </summary>
        public WorkspaceQuickAccessToolbar(Workspace ws, QuickAccessToolbar toolbar)
        {
            Toolbar = toolbar;
            ws.QuickAccessToolbar = this;
        }

        internal QuickAccessToolbar Toolbar { get; private set; }
    }

    public class WorkspacePopMenu
    {
        public WorkspacePopMenu(Workspace ws, PopMenu popMenu)
        {
            PopMenu = popMenu;
        }

        internal PopMenu PopMenu { get; private set; }
    }

    public class WorkspaceRibbonRoot
    {
        private List<WSRibbonTabSourceReference> m_workspaceTabs = new List<WSRibbonTabSourceReference>();

        public List<WSRibbonTabSourceReference> WorkspaceTabs { get { return m_workspaceTabs; } }

        public RibbonAutoHideMode AutoHideMode { get; set; }

        public RibbonLockModes LockMode { get; set; }

        public bool ShowPanelTitleInHorizontalOrientation { get; set; }

        public bool ShowPanelTitleInVerticalOrientation { get; set; }

        internal XElement ToXml()
        {
            return new XElement("Ribbon",
                new XAttribute("AutoHideMode", AutoHideMode),
                new XAttribute("LockMode", LockMode),
                new XAttribute("ShowPanelTitleInHorizontalOrientation", ShowPanelTitleInHorizontalOrientation),
                new XAttribute("ShowPanelTitleInVerticalOrientation", ShowPanelTitleInVerticalOrientation),
                m_workspaceTabs.Select(t => new XElement("RibbonTab", new XAttribute("Id", t.TabSource.Id))));
        }
    }

    public class WSRibbonTabSourceReference
    {
        private WSRibbonTabSourceReference(RibbonTabSource tabSource)
        {
            TabSource = tabSource;
        }

        internal RibbonTabSource TabSource { get; private set; }

        internal WorkspaceRibbonRoot Parent { get; private set; }

        public static WSRibbonTabSourceReference Create(RibbonTabSource tabSource)
        {
            return new WSRibbonTabSourceReference(tabSource);
        }

        public void SetParent(WorkspaceRibbonRoot parent)
        {
            Parent = parent;
        }
    }

    public class WorkspaceDockableWindowCollection : List<WorkspaceDockableWindow>
    {
        /// <summary>
        /// The window at that index, or null when the index is out of range.
        /// </summary>
        public new WorkspaceDockableWindow this[int index]
        {
            get { return (index >= 0 && index < Count) ? base[index] : null; }
        }

        public int IndexOfClassName(string className)
        {
            return FindIndex(dw => string.Compare(dw.ClassName, className, true) == 0);
        }
    }

    public class WorkspaceDockableWindow
    {
        /// <summary>
        /// A new dockable window, added to the workspace.
        /// </summary>
        public WorkspaceDockableWindow(Workspace ws, string className, string name, string command)
        {
            ClassName = className;
            Name = name;
            Command = command;
            ws.DockableWindows.Add(this);
        }

        public string ClassName { get; private set; }

        public string Name { get; private set; }

        public string Command { get; private set; }

        public YesNoIgnoreToggle Display { get; set; }

        public DockedFloatingIgnoreToggle DockFloat { get; set; }

        public DockableWindowOrient Orientation { get; set; }

        public YesNoIgnoreToggle AllowDock { get; set; }

        public OnOffIgnoreToggle AutoHide { get; set; }

        public YesNoIgnoreToggle UseTransparency { get; set; }

        public int DockColumn { get; set; }

        public int DockWidth { get; set; }

        public int DockHeight { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string DefaultGroup { get; set; }

        internal XElement ToXml()
        {
            XElement e = new XElement("DockableWindow",
                new XAttribute("ClassName", ClassName),
                new XAttribute("Display", Display),
                new XAttribute("DockFloat", DockFloat),
                new XAttribute("Orientation", Orientation),
                new XAttribute("AllowDock", AllowDock),
                new XAttribute("AutoHide", AutoHide),
                new XAttribute("UseTransparency", UseTransparency),
                new XAttribute("DockColumn", DockColumn),
                new XAttribute("DockWidth", DockWidth),
                new XAttribute("DockHeight", DockHeight),
                new XAttribute("Width", Width),
                new XAttribute("Height", Height));
            e.SetAttributeValue("Name", Name);
            e.SetAttributeValue("Command", Command);
            e.SetAttributeValue("DefaultGroup", DefaultGroup);
            return e;
        }
    }

    #endregion
}
