/*
 * Runs a first-run setup for the product. A single shared service reads product info through
 * Migrator, and SetAll then creates or reuses a profile in the current-user registry tree, builds
 * a new workspace in the main customization file, and records the user's choices and the new names
 * under a MyAutoCAD subkey. Every registry property opens keys under the root key name held in
 * MyProductInfo, so they depend on Init having filled that object. The shared Settings object
 * decides the template, palettes, ribbon tabs and tool palette group. The profile and workspace
 * names made by the first two steps are kept in fields until StoreNewNamesToRegistry writes them.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Customization;

using Microsoft.Win32;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    /// <summary>
    /// Holds the setup state for the wizard and applies it to the registry and the customization
    /// file. Each registry key it returns is a new handle, and the caller must dispose it.
    /// </summary>
    public sealed class MyAutoCADService : IDisposable
    {
        /// <summary>
        /// TotalPageCount returns this count when MyProductInfo.isAcad is set; isAcad is checked
        /// before isLT.
        /// </summary>
        private const int PageCount_AutoCAD = 3;
        /// <summary>
        /// TotalPageCount returns this count when isAcad is false and isLT is true.
        /// </summary>
        private const int PageCount_AutoCADLT = 2;
        /// <summary>
        /// Bounds the profile name search in CreateNewAndSetCurrentProfile. Indexes 0 to 98 give 99
        /// candidate names, where index 0 is the name formatted with an empty number.
        /// </summary>
        private const int MaxProfileCount = 99;
        /// <summary>
        /// Bounds the workspace name search in CreateAndSetCurrentNewWorkspace. The loop gives up
        /// when the counter reaches this value, so at most 99 names are tried.
        /// </summary>
        private const int MaxWorkspaceCount = 99;
        /// <summary>
        /// Created on first access to Instance and reset to null by Dispose.
        /// </summary>
        private static MyAutoCADService s_instance;
        /// <summary>
        /// Set only by Init: true when Migrator filled the product info, false when it did not.
        /// </summary>
        private bool m_isAlreadyInit;

        /// <summary>
        /// Set by CreateAndSetCurrentNewWorkspace after the customization file is saved, and read
        /// by SetAll. It stays empty when that step stops early.
        /// </summary>
        private string m_newWorkspaceName = string.Empty;
        /// <summary>
        /// Set by CreateNewAndSetCurrentProfile to the new or reused profile name, and written to
        /// the registry by SetAll. It stays empty when the profile step stops before assigning it.
        /// </summary>
        private string m_newProfileName = string.Empty;

        /// <summary>
        /// Filled in place by Init. RootKeyName, ProductName, TotalPageCount, the logo and the
        /// template names all read it.
        /// </summary>
        private ProductInfo m_productInfo = new ProductInfo();
        /// <summary>
        /// Loaded on first access to Logo. A null result is not cached, so the lookup is retried on
        /// the next access.
        /// </summary>
        private Image m_logo;
        /// <summary>
        /// Maps a page type to the page instance of that type, so at most one page is stored per
        /// type.
        /// </summary>
        private Hashtable m_pageCache = new Hashtable(4);
        private MainWindow m_mainWindow;
        private MyAutoCADSettings m_myAutoCADSettings = new MyAutoCADSettings();

        /// <summary>
        /// Compared in WriteSettingsToRegistry to decide whether to write ShowBalloonEnabled.
        /// </summary>
        private RunMode m_runMode;

        /// <summary>
        /// Returns the one shared instance and creates it on the first call. Dispose clears it, so
        /// a later call builds a fresh instance with default settings.
        /// </summary>
        public static MyAutoCADService Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new MyAutoCADService();
                }

                return s_instance;
            }
        }

		/// <summary>
		/// Constructor
		/// </summary>
		private MyAutoCADService( )
		{
		}

        public bool IsAlreadyInit
        {
            get { return m_isAlreadyInit; }
        }

        /// <summary>
        /// Initialize the needed environement variable.
        /// </summary>
        public void Init()
        {
            string rootKey = Migrator.GetVerifiedRootKeyFromIni();

            // Instance is this same object once the singleton exists, so this fills the shared
            // m_productInfo.
            bool success = Migrator.getProductInfoFromRegistryString(rootKey, Instance.MyProductInfo);
            if (!success)
            {
                m_isAlreadyInit = false;
                return;
            }
            m_isAlreadyInit = true;
        }

        #region Properties
        public ProductInfo MyProductInfo
        {
            get { return m_productInfo; }
            set { m_productInfo = value; }
        }

        public string RootKeyName
        {
            // Every registry property below opens paths relative to this name under HKCU or HKLM.
            get { return MyProductInfo.m_regRootKey; }
        }

        public RegistryKey CURootKey
        {
            // Opens a new writable handle on every access, and the result is null when the key is
            // absent. Callers wrap it in using.
            get { return Registry.CurrentUser.OpenSubKey(RootKeyName, true); }
        }

        public RegistryKey LocalMachineRootKey
        {
            // Opened read-only, because only installation-wide values such as Location and
            // DockingTools are read from it.
            get { return Registry.LocalMachine.OpenSubKey(RootKeyName, false); }
        }

        public RegistryKey MyAutoCADRegKey
        {
            // Returns a writable MyAutoCAD subkey under the HKCU product root, creating it if
            // absent. It returns null only when the root itself cannot be opened. Only the parent
            // handle is disposed here; the returned key stays open for the caller.
            get
            {
                using (RegistryKey hkcu = CURootKey)
                {
                    if (null == hkcu)
                    {
                        return null;
                    }

                    return hkcu.CreateSubKey("MyAutoCAD", RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
            }
        }

        public RegistryKey ProfileRegKey
        {
            // Opens the writable Profiles key under the HKCU root. The result is null when either
            // the root or Profiles is missing.
            get
            {
                using (RegistryKey hkcu = CURootKey)
                {
                    if (null == hkcu)
                    {
                        return null;
                    }

                    return hkcu.OpenSubKey("Profiles", true);
                }
            }
        }

        /// <summary>
        /// Shared across instances, so the Location lookup survives Dispose and a new Instance.
        /// </summary>
        private static string s_location = null;
        public string ProductLocation 
        {
            // Caches the HKLM Location value after the first successful read. When the HKLM key is
            // missing, String.Empty is returned without caching, so a later call tries the
            // registry again.
            get
            {
                if (null != s_location)
                    return s_location;

                using (RegistryKey hklm = LocalMachineRootKey)
                {
                    if (null == hklm)
                    {
                        return String.Empty;
                    }

                    // If Location is stored as a non-string kind, the as cast yields null. Null is
                    // then returned and not cached.
                    s_location = hklm.GetValue("Location", String.Empty) as string;
                }
                return s_location;
            }
        }

        public Image Logo
        {
            get 
            {
                if (null == m_logo)
                {
                    m_logo = GetLogo();
                }

                return m_logo; 
            }
        }

        public string ProductName
        {
            get { return MyProductInfo.m_productName; }
        }

        /// <summary>
        /// The value is 3 for the full product and 2 for LT. When neither flag is set, reading this
        /// throws NotSupportedException, and that also makes GetPageInfo throw.
        /// </summary>
        public int TotalPageCount
        {
            get
            {
                if (MyProductInfo.isAcad)
                {
                    return PageCount_AutoCAD;
                }
                else
                {
                    if (MyProductInfo.isLT)
                    {
                        return PageCount_AutoCADLT;
                    }
                    else
                    {
                        throw new NotSupportedException("Unknown AutoCAD version");
                    }
                }
            }
        }

        public MainWindow MainWindow
        {
            get { return m_mainWindow; }
            set { m_mainWindow = value; }
        }

        public MyAutoCADSettings Settings
        {
            get { return m_myAutoCADSettings; }
            set { m_myAutoCADSettings = value; }
        }

        public RunMode RunMode
        {
            get { return m_runMode; }
            set { m_runMode = value; }
        }
        #endregion

        /// <summary>
        /// Looks the page up by the type argument, not by the runtime type of the stored object. It
        /// returns default(T), which is null for page classes, when nothing was cached for that
        /// type.
        /// </summary>
        public T GetCachedPage<T> ()
        {
            if (m_pageCache.ContainsKey(typeof(T)))
            {
                return (T)m_pageCache[typeof(T)];
            }

            return default(T);
        }

        /// <summary>
        /// Hashtable.Add throws ArgumentException if a page of type T is already cached, so each
        /// page type can be added only once per service instance.
        /// </summary>
        public void AddPageToCache<T>(T page)
        {
            m_pageCache.Add(typeof(T), page);
        }

        /// <summary>
        /// Fills the PageInfo_Format resource with {0} as the page number and {1} as
        /// TotalPageCount; for example page 2 of the full product passes 2 and 3. It returns an
        /// empty string when the resource is missing or empty.
        /// </summary>
        public string GetPageInfo(int iPageNumber)
        {
            string pageInfoFormat = Module.GetStringResource("PageInfo_Format");

            if (!string.IsNullOrEmpty(pageInfoFormat))
            {
                return string.Format(pageInfoFormat, iPageNumber, TotalPageCount);
            }

            return string.Empty;
        }

        /// <summary>
        /// Writes a REG_SZ value. Passing a null key is a silent no-op, so callers can pass a key
        /// that failed to open.
        /// </summary>
        private void WriteStringToRegistry(RegistryKey regKey, string strValueName, string strValue)
        {
            if (null == regKey)
            {
                return;
            }

            regKey.SetValue(strValueName, strValue, RegistryValueKind.String);

            return;
        }

        /// <summary>
        /// Writes a REG_DWORD value, and does nothing when the key is null.
        /// </summary>
        private void WriteIntToRegistry(RegistryKey regKey, string strValueName, int iValue)
        {
            if (null == regKey)
            {
                return;
            }

            regKey.SetValue(strValueName, iValue, RegistryValueKind.DWord);

            return;
        }

        /// <summary>
        /// Picks the logo resource from the product flags, with the full product checked first.
        /// When neither flag is set it returns null without looking up any resource.
        /// </summary>
        private Image GetLogo()
        {
            string logoResourceName = string.Empty;

            if (MyProductInfo.isAcad)
            {
                logoResourceName = "InfoBar_Img_AutoCAD";
            }
            else if (MyProductInfo.isLT)
            {
                logoResourceName = "InfoBar_Img_AutoCADLT";
            }
            else
            {
                logoResourceName = string.Empty;
            }

            Image logo = null;
            if (!string.IsNullOrEmpty(logoResourceName))
            {
                logo = Module.GetImageResource(logoResourceName);
            }

            return logo;
        }

        /// <summary>
        /// Saves the wizard choices under the MyAutoCAD subkey: units, industry and template as
        /// enum names, and four 0/1 flags taken from the CustomWorkspace bit mask. It also
        /// increments RunCount, and in options-dialog mode it writes ShowBalloonEnabled. It does
        /// nothing when the MyAutoCAD key cannot be opened.
        /// </summary>
        public void WriteSettingsToRegistry()
        {
            using (RegistryKey hkcu = MyAutoCADRegKey)
            {
                if (null == hkcu)
                {
                    return;
                }

                WriteIntToRegistry(hkcu, "CIP", 1);
                WriteStringToRegistry(hkcu, "Units", Settings.Units.ToString());

                WriteStringToRegistry(hkcu, "Industry", Settings.Industry.ToString());

                WriteStringToRegistry(hkcu, "DrawingTemplate", Settings.TemplateSetting.ToString());

                // Each flag is 1 only when every bit of that CustomWorkspace value is set in
                // Settings.CustomWorkspace; see IsCustomWorkspaceSelected.
                WriteIntToRegistry(hkcu, "Component_3dModeling", IsCustomWorkspaceSelected(Settings, CustomWorkspace.Modeling) ? 1 : 0);
                WriteIntToRegistry(hkcu, "Component_PRRendering", IsCustomWorkspaceSelected(Settings, CustomWorkspace.PhotoRendering) ? 1 : 0);
                WriteIntToRegistry(hkcu, "Component_Review", IsCustomWorkspaceSelected(Settings, CustomWorkspace.ReviewMarkup) ? 1 : 0);
                WriteIntToRegistry(hkcu, "Component_SheetSet", IsCustomWorkspaceSelected(Settings, CustomWorkspace.SheetSets) ? 1 : 0);

                // A missing RunCount reads as 0 and is written back as 1, and an existing 4
                // becomes 5. The (int) cast needs the stored value to be a DWORD; any other kind
                // throws InvalidCastException.
                int runCount = (int)hkcu.GetValue("RunCount", 0);
                WriteIntToRegistry(hkcu, "RunCount", ++runCount);

                if (RunMode.FromOptionDialog == m_runMode)
                {
                    WriteIntToRegistry(hkcu, "ShowBalloonEnabled", 2);
                }
            }

            return;
        }

        /// <summary>
        /// Copies all values of sourceKey into destKey, keeping each value's registry kind, then
        /// recurses into each subkey depth-first. It returns false for a null argument, for any
        /// exception, or when a nested copy fails. Values and subkeys copied before a failure stay
        /// in destKey, and destKey must be writable.
        /// </summary>
        public bool CopyRegistryTree(RegistryKey sourceKey, RegistryKey destKey)
        {
            if (null == sourceKey || null == destKey)
            {
                return false;
            }

            try
            {
                // Copy the values
                string[] preferenceValueNames = sourceKey.GetValueNames();
                foreach (var valueName in preferenceValueNames)
                {
                    destKey.SetValue(valueName, sourceKey.GetValue(valueName), sourceKey.GetValueKind(valueName));
                }

                // Copy the keys
                string[] subkeyNames = sourceKey.GetSubKeyNames();
                foreach (var subkeyName in subkeyNames)
                {
                    // The source subkey opens read-only. CreateSubKey opens the destination subkey
                    // writable, or creates it, so values can be set in the recursive call.
                    using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(subkeyName))
                    using (RegistryKey destSubKey = destKey.CreateSubKey(subkeyName))
                    {
                        if (!CopyRegistryTree(sourceSubKey, destSubKey))
                        {
                            return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        // Create a new profile, and set it as current.
        // 1. Create a new profile keys.
        // 2. Set it as current profile.
        internal bool CreateNewAndSetCurrentProfile()
        {
            string sourceProfileName = string.Empty;

            // Create a new profile, and set it as current.
            using (RegistryKey profilesKey = ProfileRegKey)
            {
                if (null == profilesKey)
                {
                    return false;
                }

                // The list is taken before the new key is created. The free-name search below
                // compares against these existing names case-insensitively.
                string[] subKeyNames = profilesKey.GetSubKeyNames();

                // Get current profile name
                sourceProfileName = GetDefaultProfileName();

                // There is no profile exist.
                if (String.IsNullOrEmpty(sourceProfileName))
                {
                    return false;
                }

                string newProfileName = string.Empty;

                #region AutoCAD
                // The full-product branch runs first, so a product info with both flags set takes
                // this path.
                if (Instance.MyProductInfo.isAcad)
                {
                    // Create a new empty profile
                    // profile name "Unnamed profile(%d)"
                    string newProfileFormat = Module.GetStringResource("NewProfileFormat");

                    bool bFound = false;
                    // Tries the NewProfileFormat resource with an empty argument first, then with
                    // 1, 2 and so on up to 98. If the format yields a taken name for every value,
                    // bFound stays false and the method returns.
                    for (int i = 0; i < MaxProfileCount; i++)
                    {
                        if (0 == i) // null
                        {
                            newProfileName = string.Format(newProfileFormat, string.Empty);
                        }
                        else
                        {
                            newProfileName = string.Format(newProfileFormat, i.ToString());
                        }

                        if (!subKeyNames.Contains(newProfileName, StringComparer.OrdinalIgnoreCase))
                        {
                            bFound = true;
                            break;
                        }
                    }

                    if (!bFound)
                    {
                        return false;
                    }

                    // The source opens read-only and the new profile is created writable.
                    // CreateSubKey also opens an existing key, but the search above already chose
                    // a name not in subKeyNames.
                    using (RegistryKey sourceProfileKey = profilesKey.OpenSubKey(sourceProfileName))
                    using (RegistryKey newProfileKey = profilesKey.CreateSubKey(newProfileName))
                    {
                        // Copy values from sourceKey to destKey
                        if (null == sourceProfileKey || null == newProfileKey)
                        {
                            return false;
                        }

                        if (!CopyRegistryTree(sourceProfileKey, newProfileKey))
                        {
                            return false;
                        }

                        // The ProfileStorage information needs to be changed to the new profile path.
                        // It's value should be a path names *.aws file
                        string strLocation = this.ProductLocation;
                        if (string.IsNullOrEmpty(strLocation))
                        {
                            return false;
                        }

                        #region Create profile storage in current user.
                        // 1. Find the cache aws.
                        string unnamedProfileAWSPath = Module.GetStringResource("UnnamedProfileAWSPath");
                        // The template .aws path comes from the product's install folder joined
                        // with a relative path from the resources.
                        string cacheProfilePath = Path.Combine(strLocation, unnamedProfileAWSPath);

                        using (RegistryKey hkcu = CURootKey)
                        {
                            if (null == hkcu)
                            {
                                return false;
                            }

                            // The new profile's storage lives under the user's RoamableRootFolder.
                            // When that value is missing the method stops before any file is
                            // copied.
                            strLocation = (string)hkcu.GetValue("RoamableRootFolder", string.Empty);
                            if (string.IsNullOrEmpty(strLocation))
                            {
                                return false;
                            }

                            // 2. Create the roamable root path for new profile.
                            string roamableProfilePath = Path.Combine(Path.Combine(strLocation, @"Support\Profiles\"), newProfileName);
                            string roamableProfileFullFileName = Path.Combine(roamableProfilePath, "Profile.aws");

                            // 3. Copy default profile menu *.cui file(cache ad profile.aws) for each new profile.
                            try
                            {
                                // SafeFileCopy creates the folder if it is missing and overwrites
                                // an existing Profile.aws, even one marked read-only or hidden.
                                SafeFileCopy(cacheProfilePath, roamableProfileFullFileName);
                            }
                            catch (Exception)
                            {
                                // Builds a diagnostic message with both paths and notes whether
                                // the target folder or file exists after the failed copy, so the
                                // user sees where the copy stopped.
                                string exceptionDetailInfo = ".aws file creation exception"
                                        + Environment.NewLine
                                        + "cacheProfilePath: " + cacheProfilePath
                                        + Environment.NewLine
                                        + "roamableProfilePath: " + roamableProfileFullFileName;

                                if (!Directory.Exists(roamableProfilePath))
                                {
                                    exceptionDetailInfo += Environment.NewLine
                                        + "roamableProfile Directory is not exist!";
                                }
                                if (!File.Exists(roamableProfileFullFileName))
                                {
                                    exceptionDetailInfo += Environment.NewLine
                                        + "roamableProfile File is not exist!";
                                }

                                MessageBox.Show(exceptionDetailInfo, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }

                            // General was copied from the source profile by CopyRegistryTree. It
                            // is missing here only if the source profile had no General subkey.
                            using (RegistryKey profileGeneralKey = newProfileKey.OpenSubKey("General", true /* Setting value */))
                            {
                                if (null == profileGeneralKey)
                                {
                                    return false;
                                }

                                // 4. Set the new profile menu file path.
                                profileGeneralKey.SetValue("ProfileStorage", roamableProfileFullFileName);
                                // The name is recorded only after the profile has its own storage
                                // path. Any earlier return leaves m_newProfileName unchanged.
                                m_newProfileName = newProfileName;
                            }
                        } 
                        #endregion

                        // This runs on the new profile, so the template choice applies to the
                        // profile being made current and not to the source.
                        SetQnewTemplateInNewProfile(newProfileKey);
                    }
                    #endregion
                }
                else if (Instance.MyProductInfo.isLT)
                {
                    // LT makes no copy. The active profile's own General key gets the template
                    // setting, and the same name is written back as current below.
                    m_newProfileName = sourceProfileName;

                    using (RegistryKey profileKey = profilesKey.OpenSubKey(m_newProfileName, true))
                    {
                        SetQnewTemplateInNewProfile(profileKey);
                    }
                }
                else
                {
                    return false;
                }

                // Set the current profile
                profilesKey.SetValue(String.Empty, m_newProfileName, RegistryValueKind.String);
            }
            return true;
        }

        /// <summary>
        /// Applies Settings.TemplateSetting to the QnewTemplate value under the profile's General
        /// key. Existing stores the user's path, Default deletes the value (no error if absent),
        /// and NewCreated points it at a bundled .dwt. A null profile key is a no-op, and values
        /// not listed leave QnewTemplate alone.
        /// </summary>
        private void SetQnewTemplateInNewProfile(RegistryKey newProfileKey)
        {
            if (newProfileKey == null)
            {
                return;
            }

            using (RegistryKey profileGeneralKey = newProfileKey.OpenSubKey("General", true /* Setting value */))
            {
                // Set QnewTemplate value in new profile
                if (Settings.TemplateSetting == CustomDrawingTemplate.Existing)
                {
                    profileGeneralKey.SetValue("QnewTemplate", Settings.TemplatePath);
                }
                else if (CustomDrawingTemplate.Default == Settings.TemplateSetting)
                {
                    // delete the QnewTemplate value
                    profileGeneralKey.DeleteValue("QnewTemplate", false);
                }
                else if (CustomDrawingTemplate.NewCreated == Settings.TemplateSetting)
                {
                    //Get template path.
                    string sourceTemplatePath = GetProfileTemplatePath(profileGeneralKey);
                    string destTemplatePath = GetLocalTemplatePath();

                    // Check if there is any template in the acade*.dwt in the current profile user path.
                    // if not, use the template int the roaming path
                    string templateFileNameFormat = Module.GetStringResource("TemplateFileNameFormat");
                    string dwtFileName = string.Empty;
                    string sIndustry = Settings.Industry.ToString();
                    string sUnit = Settings.Units.ToString();
                    // A named industry gives the TemplateFileNameFormat resource filled with the
                    // industry and unit enum names. Industry Other uses a stock template: imperial
                    // gives acad.dwt or acadlt.dwt, and other units give acadiso.dwt or
                    // acadltiso.dwt.
                    if (Settings.Industry != CustomIndustry.Other)
                    {
                        dwtFileName = string.Format(templateFileNameFormat, sIndustry, sUnit);
                    }
                    else if (CustomUnitsType.Imperial == Settings.Units)
                    {
                        if (MyProductInfo.isLT)
                        {
                            dwtFileName = "acadlt.dwt";
                        }
                        else
                        {
                            dwtFileName = "acad.dwt";
                        }
                    }
                    else
                    {
                        if (MyProductInfo.isLT)
                        {
                            dwtFileName = "acadltiso.dwt";
                        }
                        else
                        {
                            dwtFileName = "acadiso.dwt";
                        }
                    }

                    string sourceFullTemplatePath = Path.Combine(sourceTemplatePath, dwtFileName);
                    // When the file is in neither folder, QnewTemplate is left as it was copied
                    // from the source profile.
                    if (!File.Exists(sourceFullTemplatePath))
                    {
                        sourceFullTemplatePath = Path.Combine(destTemplatePath, dwtFileName);
                        if (!File.Exists(sourceFullTemplatePath))
                        {
                            return;
                        }
                    }

                    profileGeneralKey.SetValue("QnewTemplate", sourceFullTemplatePath);
                }
            }
        }

        /// <summary>
        /// Returns &lt;Location&gt;\UserDataCache\Template, or an empty string when no install
        /// location is recorded.
        /// </summary>
        public string GetUserDataCachedTemplatePath()
        {
            string strLocation = this.ProductLocation;
            if (string.IsNullOrEmpty(strLocation))
            {
                return string.Empty;
            }

            string strTemplateLocation = Path.Combine(strLocation, @"UserDataCache\Template");
            return strTemplateLocation;
        }

        /// <summary>
        /// Returns &lt;LocalRootFolder&gt;\Template from the HKCU product root, or an empty string
        /// when LocalRootFolder is missing or empty.
        /// </summary>
        public string GetLocalTemplatePath()
        {
            string strTemplatePath = string.Empty;

            using (RegistryKey hkcu = CURootKey)
            {
                string strLocalRoot = hkcu.GetValue("LocalRootFolder") as string;
                if (!string.IsNullOrEmpty(strLocalRoot))
                {
                    strTemplatePath = Path.Combine(strLocalRoot, "Template");
                }
            }

            return strTemplatePath;
        }

        /// <summary>
        /// Reads TemplatePath from the given key, usually a profile's General key, and falls back
        /// to the local template folder when it is absent or empty. A non-string value would make
        /// the cast throw.
        /// </summary>
        public string GetProfileTemplatePath(RegistryKey key)
        {
            string strTemplatePath = string.Empty;
            strTemplatePath = (string)key.GetValue("TemplatePath");

            if (string.IsNullOrEmpty(strTemplatePath))
            {
                strTemplatePath = GetLocalTemplatePath();
            }

            return strTemplatePath;
        }

        /// <summary>
        /// Returns the active profile name, the UnnamedProfile resource when none is set, or null
        /// when the Profiles key cannot be opened.
        /// </summary>
        private string GetDefaultProfileName()
        {
            string profileName = null;
            using (RegistryKey profilesKey = ProfileRegKey)
            {
                if (null == profilesKey)
                {
                    return null;
                }

                // The name $ null ($). Specifies the name of the active profile. The name cannot be changed.
                profileName = (string)profilesKey.GetValue(string.Empty, string.Empty);
                if (String.IsNullOrEmpty(profileName))
                {
                    profileName = Module.GetStringResource("UnnamedProfile");
                }
            }

            return profileName;
        }

        /// <summary>
        /// Finds the active profile's menu file. It reads MenuFile from General Configuration,
        /// expands environment variables through MyProductInfo.EnvVars, and adds the customization
        /// file extension when the name lacks it. It returns an empty string when the profile, its
        /// key or the value is missing.
        /// </summary>
        private string GetMainCUIFilePath()
        {
            string sourceProfileName = GetDefaultProfileName();
            if (string.IsNullOrEmpty(sourceProfileName))
            {
                return string.Empty;
            }

            using (RegistryKey profilesKey = ProfileRegKey)
            {
                if (null == profilesKey)
                {
                    return string.Empty;
                }

                using (RegistryKey sourceProfileKey = profilesKey.OpenSubKey(sourceProfileName, true))
                {
                    if (null == sourceProfileKey)
                    {
                        return string.Empty;
                    }

                    string menuFileNameWithoutExt = null;
                    using (RegistryKey generalConfigurationKey = sourceProfileKey.OpenSubKey("General Configuration", false))
                    {
                        if (null == generalConfigurationKey)
                        {
                            return string.Empty;
                        }

                        menuFileNameWithoutExt = generalConfigurationKey.GetValue("MenuFile", string.Empty) as string;
                    }

                    // MenuFile is stored without an extension and may hold variable references.
                    // Expansion turns it into a real path before the extension is added.
                    menuFileNameWithoutExt = MyProductInfo.EnvVars.Expand(menuFileNameWithoutExt);

                    // The suffix test lowercases the name, and an empty name is left empty so
                    // callers can fall back to the default menu.
                    if (!menuFileNameWithoutExt.ToLower().EndsWith(CustomizationSection.EXTENSION_OPC) && !string.IsNullOrEmpty(menuFileNameWithoutExt))
                    {
                        menuFileNameWithoutExt += CustomizationSection.EXTENSION_OPC;
                    }

                    return menuFileNameWithoutExt;
                }
            }
        }

        /// <summary>
        /// Base name of the stock menu file, with no extension: acadlt for LT and acad otherwise.
        /// </summary>
        private string DefaultMenuFileName
        {
            get
            {
                string strMenuFileName;
                if (MyProductInfo.isLT)
                {
                    strMenuFileName = "acadlt";
                }
                else
                {
                    strMenuFileName = "acad";
                }

                return strMenuFileName;
            }
        }

        /// <summary>
        /// Returns &lt;RoamableRootFolder&gt;\Support\acad or acadlt, with no extension. It is the
        /// fallback menu file when the active profile has none. It returns an empty string only
        /// when the HKCU root cannot be opened.
        /// </summary>
        private string DefaultMenuInRoamingRoot
        {
            get
            {
                string strMenuFileName = DefaultMenuFileName;
                using (RegistryKey hkcu = CURootKey)
                {
                    if (null == hkcu)
                    {
                        return String.Empty;
                    }

                    string strRootPath = hkcu.GetValue("RoamableRootFolder", string.Empty) as string;
                    // Roaming\Autodesk\AutoCAD <Version> - <Language Code>\R<Release Version>\<Product Language Code>\Support+
                    strRootPath = System.IO.Path.Combine(strRootPath, @"Support\");
                    return System.IO.Path.Combine(strRootPath, strMenuFileName);
                }
            }
        }

        /// <summary>
        /// Returns the same base name under &lt;Location&gt;\UserDataCache\Support. When no
        /// location is recorded the path becomes relative, starting at UserDataCache.
        /// </summary>
        private string DefaultMenuInUserDataCache
        {
            get
            {
                string strMenuFileName = DefaultMenuFileName;
                string strLocation = ProductLocation;

                if (String.IsNullOrEmpty(strLocation))
                {
                    strLocation = string.Empty;
                }

                string strRootPath = System.IO.Path.Combine(strLocation, @"UserDataCache\Support\");
                return System.IO.Path.Combine(strRootPath, strMenuFileName);
            }
        }

        /// <summary>
        /// Linear scan of the loaded customization file, comparing workspace names without regard
        /// to case.
        /// </summary>
        bool WorkspaceExists(string name, CustomizationSection cui)
        {
            foreach (Workspace ws in cui.Workspaces)
            {
                if (String.Compare(ws.Name, name, true /* Ignore case */) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a workspace to the active menu file. It opens the file, picks a free name, adds
        /// docking windows and the wizard layout, saves the file, and records the name for SetAll.
        /// It returns false when no menu file can be found, when the file fails to open (after a
        /// message box), or when every candidate name is taken.
        /// </summary>
        public bool CreateAndSetCurrentNewWorkspace()
        {
            //Open CUI file
            // Source menu file 
            string sourceMenuFile = GetMainCUIFilePath();

            if (string.IsNullOrEmpty(sourceMenuFile))
            {
                // Used when the active profile names no menu file.
                sourceMenuFile = DefaultMenuInRoamingRoot;
            }

            if (string.IsNullOrEmpty(sourceMenuFile))
            {
                return false;
            }

            CustomizationSection srcCUI = null;
            try
            {
                srcCUI = new CustomizationSection(sourceMenuFile, false);
            }
            catch (System.Exception)
            {
                MessageBox.Show(String.Format("Problem opening menu file: {0}", sourceMenuFile), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Create a new workspace.
            int intUntitled = 0;
            string wsNameFormat = Module.GetStringResource("NewWorkspaceFormat");
            string wsName = string.Empty;

            // Tries the NewWorkspaceFormat resource with an empty argument first, then with 1 to
            // 98. For example, when the first two candidates exist, the counter stops at 2 and the
            // third format is used. When the counter reaches MaxWorkspaceCount the method gives
            // up.
            for (; ; )
            {
                wsName = string.Format(wsNameFormat, string.Empty);
                if (intUntitled > 0 && intUntitled < MaxWorkspaceCount)
                {
                    wsName = string.Format(wsNameFormat, intUntitled.ToString());
                }

                if (!WorkspaceExists(wsName, srcCUI))
                {
                    break;
                }
                intUntitled++;

                if (intUntitled == MaxWorkspaceCount)
                {
                    return false;
                }
            }

            // Create new worksapce
            Workspace newWorkspace = new Workspace(srcCUI, wsName);

            // Create WSElement for each custom workspce.
            this.CreateESWsForNewWorkspace(newWorkspace);

            srcCUI.UpdateWorkspaceConfig(newWorkspace.Name, true, false);
            // This runs after CreateESWsForNewWorkspace, so the palette, ribbon and tool palette
            // settings here override the hidden defaults set there.
            SetWorkspace(newWorkspace, Settings);

            // The file is saved before the name is recorded, so a failure while saving leaves
            // m_newWorkspaceName unchanged.
            srcCUI.Save();
            m_newWorkspaceName = wsName;

            return true;
        }

        /// <summary>
        /// Adds one dockable window for each subkey of HKLM DockingTools whose class name the
        /// workspace lacks. It then hides every dockable window and applies fixed settings to six
        /// class names. Two of those classes are shown and docked, one at the bottom and one at the
        /// top.
        /// </summary>
        private void CreateESWsForNewWorkspace(Workspace ws)
        {
            if (null == ws)
            {
                return;
            }

            // Add all DockingTools
            using (RegistryKey hklmRoot = LocalMachineRootKey)
            using (RegistryKey hklm = (null == hklmRoot) ? null : hklmRoot.OpenSubKey("DockingTools"))
            {
                if (null != hklm)
                {
                    string[] sKeyName = hklm.GetSubKeyNames();
                    foreach (string key in sKeyName)
                    {
                        using (RegistryKey keyInfo = hklm.OpenSubKey(key))
                        {
                            // Each subkey name is a window class name, with its Name and Command
                            // values. A class already present is neither duplicated nor marked
                            // modified.
                            if (-1 == ws.DockableWindows.IndexOfClassName(key))
                            {
                                new WorkspaceDockableWindow(ws, key, (string)keyInfo.GetValue("Name"), (string)keyInfo.GetValue("Command"));
                                ws.SetIsModified();
                            }
                        }
                    }
                }            
            }

            // Initialize the DockableWindow being hidden .
            foreach (WorkspaceDockableWindow dw in ws.DockableWindows)
            {
                dw.Display = YesNoIgnoreToggle.no;
            }

            // Initial all DockWindow property
            this.InitESWPropertyByClassName(ws, "{6D32A2D9-832E-11D2-A83C-0060B0872C0B}",
                                                YesNoIgnoreToggle.no,
                                                YesNoIgnoreToggle.no);

            this.InitESWPropertyByClassName(ws, "{B371F8AA-7FF7-11D2-BA58-0060B0B5E151}",
                                                YesNoIgnoreToggle.no,
                                                YesNoIgnoreToggle.no);

            this.InitESWPropertyByClassName(ws, "{B6BCB9F4-84B2-11D2-A127-0060B0CE2DA0}",
                                                YesNoIgnoreToggle.no,
                                                YesNoIgnoreToggle.no);

            // This class is hidden here. SetWorkspacePalette shows it again when SheetSets is
            // selected.
            this.InitESWPropertyByClassName(ws, "{BEBBB318-2898-4C03-ADA2-360DC6B7AA69}",
                                                YesNoIgnoreToggle.no,
                                                YesNoIgnoreToggle.no);

            this.InitESWPropertyByClassName(ws, "{D5CF410D-3E11-4D0C-AE69-A75C9B788C47}",
                                                YesNoIgnoreToggle.yes,
                                                DockedFloatingIgnoreToggle.docked,
                                                DockableWindowOrient.bottom,
                                                YesNoIgnoreToggle.ignore,
                                                OnOffIgnoreToggle.ignore,
                                                YesNoIgnoreToggle.ignore);

            // This is the same class that SetWorkspaceRibbon looks up and shows docked at the top.
            this.InitESWPropertyByClassName(ws, "{B1AC3ED0-9573-4569-A97A-D9CAE382F5D2}",
                                                YesNoIgnoreToggle.yes,
                                                DockedFloatingIgnoreToggle.docked,
                                                DockableWindowOrient.top,
                                                YesNoIgnoreToggle.ignore,
                                                OnOffIgnoreToggle.ignore,
                                                YesNoIgnoreToggle.ignore);

            return;
        }

        /// <summary>
        /// Short form that sets only display and transparency, passing ignore for docking,
        /// orientation, allow-dock and auto-hide.
        /// </summary>
        private void InitESWPropertyByClassName(Workspace ws, string eswClassName,
                                                                                YesNoIgnoreToggle displayToggle,
                                                                                YesNoIgnoreToggle useTransparencyToggle)
        {
            InitESWPropertyByClassName(ws, eswClassName, 
                                                        displayToggle,
                                                        DockedFloatingIgnoreToggle.ignore,
                                                        DockableWindowOrient.ignore,
                                                        YesNoIgnoreToggle.ignore,
                                                        OnOffIgnoreToggle.ignore,
                                                        useTransparencyToggle);
        }

        /// <summary>
        /// Overwrites all six properties of the window with the given class name. It does nothing
        /// for a null workspace, an empty class name or a class that is not present.
        /// </summary>
        private void InitESWPropertyByClassName(Workspace ws, string eswClassName, 
                                                        YesNoIgnoreToggle displayToggle,
                                                        DockedFloatingIgnoreToggle dockFloatToggle,
                                                        DockableWindowOrient orientation,
                                                        YesNoIgnoreToggle allowDockToggle,
                                                        OnOffIgnoreToggle autoHideToggle,
                                                        YesNoIgnoreToggle useTransparencyToggle)
        {
            if (null == ws || String.IsNullOrEmpty(eswClassName))
            {
                return;
            }
            int index = ws.DockableWindows.IndexOfClassName(eswClassName);
            if (-1 != index)
            {
                WorkspaceDockableWindow dw = ws.DockableWindows[index];
                if (null != dw)
                {
                    dw.Display = displayToggle;
                    dw.DockFloat = dockFloatToggle;
                    dw.Orientation = orientation;
                    dw.AllowDock = allowDockToggle;
                    dw.AutoHide = autoHideToggle;
                    dw.UseTransparency = useTransparencyToggle;
                }
            }
        }

        /// <summary>
        /// Applies the fixed workspace options, then the quick access toolbar, menus, toolbars,
        /// ribbon, palettes and tool palette, in that order. A null workspace is a no-op.
        /// </summary>
        private void SetWorkspace(Workspace ws, MyAutoCADSettings settings)
        {
            if (null == ws)
            {
                return;
            }

            //Workspace Options
            ws.StartOn = ModelLayoutIgnoreToggle.ignore;
            ws.MenuBar = MenuBarToggle.off;
            ws.StatusBar = ApplicationAndDrawingStatusBarsToggle.application;
            ws.LayoutModelTabs = OnOffIgnoreToggle.off;
            ws.ScreenMenus = OnOffIgnoreToggle.off;
            ws.ScrollBars = OnOffIgnoreToggle.off;
            ws.LayoutModelTabs = OnOffIgnoreToggle.on;

            // Quick access toolbar
            this.SetQAT(ws);

            // PopMenus
            this.SetPopMenus(ws);

            // Toolbars
            this.SetToolbars(ws);

            //Workspace Tabs and Panels to display on Ribbon
            this.SetWorkspaceRibbon(ws, settings);

            // Workspace Palette
            this.SetWorkspacePalette(ws, settings);

            // Workspace ToolPalette
            this.SetWorkspaceToolPalette(ws, settings);
            return;
        }

        /// <summary>
        /// Attaches the quick access toolbar with ID QAT_TOOLBAR1 when the customization file
        /// defines one. Otherwise the workspace gets none.
        /// </summary>
        private void SetQAT(Workspace ws)
        {
            QuickAccessToolbar qabar = ws.CustomizationSection.getMenuObj("QAT_TOOLBAR1") as QuickAccessToolbar;
            if (null != qabar)
            {
                new WorkspaceQuickAccessToolbar(ws, qabar);
            }
        }

        /// <summary>
        /// Replaces the workspace menus with the top-level menus found by these aliases, in the
        /// order listed. Aliases not found in the menu group are skipped.
        /// </summary>
        private void SetPopMenus(Workspace ws)
        {
            // Clear Existing
            ws.WorkspacePopMenus.Clear();

            // Get top-level PopMenus
            string[] funcMenuId = { "FILE", "EDIT", "VIEW", "INSERT", "FORMAT", "TOOLS", "DRAW", "DIMENSION", "MODIFY", "PARAMETRIC", "WINDOW", "HELP" };
            foreach (string id in funcMenuId)
            {
                PopMenu popMenu = ws.CustomizationSection.MenuGroup.PopMenus.FindPopWithAlias(id);

                if (null != popMenu)
                {
                    WorkspacePopMenu wsPopMenu = new WorkspacePopMenu(ws, popMenu);
                    ws.WorkspacePopMenus.Add(wsPopMenu);
                }
            }
        }

        /// <summary>
        /// Leaves the new workspace with no toolbars.
        /// </summary>
        private void SetToolbars(Workspace ws)
        {
            // Clear Existing
            ws.WorkspaceToolbars.Clear();
        }

        /// <summary>
        /// Tests a flag in the CustomWorkspace bit mask. It is true only when all bits of
        /// workspaceToTest are set; for example, a mask holding Modeling and SheetSets passes for
        /// each of those two and fails for PhotoRendering.
        /// </summary>
        private bool IsCustomWorkspaceSelected(MyAutoCADSettings settings, CustomWorkspace workspaceToTest)
        {
            return ((settings.CustomWorkspace & (int)workspaceToTest) == (int)workspaceToTest);
        }

        /// <summary>
        /// Shows and docks the palettes for each selected workspace flag independently, so several
        /// flags can show several palettes. Unselected palettes stay hidden from
        /// CreateESWsForNewWorkspace.
        /// </summary>
        private void SetWorkspacePalette(Workspace ws, MyAutoCADSettings settings)
        {
            if (IsCustomWorkspaceSelected(settings, CustomWorkspace.Modeling))                          // 3D Modeling
            {
                SetDockableWindowsByName(ws, "{60284BE8-5CB0-474B-BD85-9D3335F5E471}",
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.left,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on
                                     );
            }
            if (IsCustomWorkspaceSelected(settings, CustomWorkspace.PhotoRendering))                    // Rendering
            {
                WorkspaceDockableWindow dw = SetDockableWindowsByName(ws, "{9278AB26-9620-4FC2-87F1-E4C1187D2EEA}", //Material Palette
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.right,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.off);
                // This runs after SetDockableWindowsByName, which sets DockWidth to 0, so the 300
                // width and column 1 here are not reset.
                if (null != dw)
                {
                    dw.DockColumn = 1;
                    dw.DockWidth = 300;
                }

                SetDockableWindowsByName(ws, "{0939E07C-FCEF-4C0D-8349-662031189B8A}",      // Light palette
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.left,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on);

                SetDockableWindowsByName(ws, "{888F0E83-D9B4-48A5-AEA9-3867A6121478}",                                                 // Material browser
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.left,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on);

                SetDockableWindowsByName(ws, "{26C7CFE0-7187-4736-9B70-EF21C803A601}",    // Sun and location
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.left,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on);
            }
            if (IsCustomWorkspaceSelected(settings, CustomWorkspace.ReviewMarkup))                      // Review
            {
                SetDockableWindowsByName(ws, "{9403002C-2B99-4281-B9DD-F708E0858542}",                                               // View
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.right,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on);
            }
            if (IsCustomWorkspaceSelected(settings, CustomWorkspace.SheetSets))                         // SheetSet
            {
                SetDockableWindowsByName(ws, "{BEBBB318-2898-4C03-ADA2-360DC6B7AA69}",   // sheet management
                                     YesNoIgnoreToggle.yes,
                                     DockableWindowOrient.right,
                                     YesNoIgnoreToggle.yes,
                                     OnOffIgnoreToggle.on);
            }
        }

        /// <summary>
        /// Shows, docks and sizes the window with the given class name and returns it. It returns
        /// null when the workspace, class name or window is missing. Height and width are capped by
        /// the primary screen's working area: on a 1366x728 area the result is 600 high and 300
        /// wide, and on 800x560 it is 560 high.
        /// </summary>
        private WorkspaceDockableWindow SetDockableWindowsByName(Workspace ws, string dwClassName,
                                                                                    YesNoIgnoreToggle display,
                                                                                    DockableWindowOrient orientation,
                                                                                    YesNoIgnoreToggle allowDock,
                                                                                    OnOffIgnoreToggle autoHide)
        {
            if (null == ws || String.IsNullOrEmpty(dwClassName))
            {
                return null;
            }
            int index = ws.DockableWindows.IndexOfClassName(dwClassName);
            if (-1 != index)
            {
                WorkspaceDockableWindow dw = ws.DockableWindows[index];
                if (null != dw)
                {
                    dw.Display = display;
                    dw.Orientation = orientation;
                    dw.AllowDock = allowDock;
                    dw.AutoHide = autoHide;

                    dw.DockFloat = DockedFloatingIgnoreToggle.docked;
                    dw.DockWidth = 0;    // Using default
                    dw.DockHeight = 0;    // Using default

                    // Set width and height
                    int maxheight = 600; //maximun height
                    int maxwidth = 300;
                    System.Drawing.Rectangle rect = Screen.PrimaryScreen.WorkingArea;
                    dw.Height = System.Math.Min(maxheight, rect.Height);
                    dw.Width = System.Math.Min(maxwidth, rect.Width);

                    return dw;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets up the tool palette window from the chosen industry. It does nothing when that
        /// window class is not present.
        /// </summary>
        private void SetWorkspaceToolPalette(Workspace ws, MyAutoCADSettings settings)
        {
            // Display is accessed by ToolPalette window/command
            int index = ws.DockableWindows.IndexOfClassName("{B17B40A6-2761-4BCC-BC48-2B8A465AA5EB}");
            if (-1 == index)
            {
                return;
            }
            WorkspaceDockableWindow dw = ws.DockableWindows[index];

            // Auto-hide is turned on only when PhotoRendering is selected on the full product. The
            // MEP and Other branches set it to ignore regardless.
            OnOffIgnoreToggle autoHideToggle = OnOffIgnoreToggle.off;
            // Enable auto hide mode while user choose "Photo Rendering"
            if (IsCustomWorkspaceSelected(settings, CustomWorkspace.PhotoRendering) && !MyProductInfo.isLT)
            {
                autoHideToggle = OnOffIgnoreToggle.on;
            }

            bool needSettingWidthHeight = true;
            // Most industries show the palette docked on the right with their own default group.
            // MEP and Other hide it, show the all-palettes group and skip the sizing below.
            // Industry values without a case leave the properties unchanged but still get sized.
            switch (settings.Industry)
            {
                case CustomIndustry.Architectural:
                    dw.Display = YesNoIgnoreToggle.yes;
                    dw.Orientation = DockableWindowOrient.right;
                    dw.AllowDock = YesNoIgnoreToggle.yes;
                    dw.AutoHide = autoHideToggle;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_Architectural");
                    dw.UseTransparency = YesNoIgnoreToggle.no;
                    break;
                case CustomIndustry.Civil:
                    dw.Display = YesNoIgnoreToggle.yes;
                    dw.Orientation = DockableWindowOrient.right;
                    dw.AllowDock = YesNoIgnoreToggle.yes;
                    dw.AutoHide = autoHideToggle;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_Civil");
                    break;
                case CustomIndustry.Structural:
                    dw.Display = YesNoIgnoreToggle.yes;
                    dw.Orientation = DockableWindowOrient.right;
                    dw.AllowDock = YesNoIgnoreToggle.yes;
                    dw.AutoHide = autoHideToggle;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_Structural");
                    break;
                case CustomIndustry.MEP:
                    dw.Display = YesNoIgnoreToggle.no;
                    dw.Orientation = DockableWindowOrient.ignore;
                    dw.AllowDock = YesNoIgnoreToggle.ignore;
                    dw.AutoHide = OnOffIgnoreToggle.ignore;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_AllPalettes");
                    needSettingWidthHeight = false;
                    break;
                case CustomIndustry.Manufacturing:
                    dw.Display = YesNoIgnoreToggle.yes;
                    dw.Orientation = DockableWindowOrient.right;
                    dw.AllowDock = YesNoIgnoreToggle.yes;
                    dw.AutoHide = autoHideToggle;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_Manufacturing");
                    break;
                case CustomIndustry.Electrical:
                    dw.Display = YesNoIgnoreToggle.yes;
                    dw.Orientation = DockableWindowOrient.right;
                    dw.AllowDock = YesNoIgnoreToggle.yes;
                    dw.AutoHide = autoHideToggle;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_EE");
                    break;
                case CustomIndustry.Other: // Show all palette
                    dw.Display = YesNoIgnoreToggle.no;
                    dw.Orientation = DockableWindowOrient.ignore;
                    dw.AllowDock = YesNoIgnoreToggle.ignore;
                    dw.AutoHide = OnOffIgnoreToggle.ignore;
                    dw.DefaultGroup = Module.GetStringResource("DefaultGroup_AllPalettes");
                    needSettingWidthHeight = false;
                    break;
            }

            // Set width and height
            if (needSettingWidthHeight)
            {
                dw.DockFloat = DockedFloatingIgnoreToggle.docked;
                dw.DockWidth = 0;    // Using default
                dw.DockHeight = 0;    // Using default

                int maxheight = 600; //maximun height
                int maxwidth = 300;
                System.Drawing.Rectangle rect = Screen.PrimaryScreen.WorkingArea;
                dw.Height = System.Math.Min(maxheight, rect.Height);
                dw.Width = System.Math.Min(maxwidth, rect.Width);
            }
        }

        /// <summary>
        /// Shows the ribbon window docked at the top. It replaces the ribbon tabs with a set chosen
        /// from the Modeling and PhotoRendering flags, fixes the ribbon root options, and tells the
        /// user when any expected tab was missing from the customization file.
        /// </summary>
        private void SetWorkspaceRibbon(Workspace ws, MyAutoCADSettings settings)
        {
            int index = ws.DockableWindows.IndexOfClassName("{B1AC3ED0-9573-4569-A97A-D9CAE382F5D2}");
            WorkspaceDockableWindow dw = ws.DockableWindows[index];

            if (null == dw)
            {
                return;
            }

            dw.Display = YesNoIgnoreToggle.yes;
            dw.DockFloat = DockedFloatingIgnoreToggle.docked;
            dw.Orientation = DockableWindowOrient.top;

            string[] modelingRibbonTabs =
            {
                "Home3D",
                "MeshModeling",
                "Insert",
                "Annotate",
                "Parametric",
                "View3D",
                "Manage",
                "Output3D",
            };
            string[] renderRibbonTabs =
            {
                "Home",
                "Render",
                "Insert",
                "Annotate",
                "View3D",
                "Manage",
                "Output3D",
            };

            string[] modelingRenderRibbonTabs =
            {
                "Home3D",
                "MeshModeling",
                "Render",
                "Insert",
                "Annotate",
                "Parametric",
                "View3D",
                "Manage",
                "Output3D",
            };

            string[] defaultRibbonTabs =
            {
                "Home",
                "Insert",
                "Annotate",
                "Parametric",
                "View",
                "Manage",
                "Output",
            };

            bool bHasRibbon = false;
            // ReviewMarkup and SheetSets are masked out so only the modeling and rendering bits
            // choose the tab set. For example, Modeling with SheetSets selects the modeling tabs,
            // and no 3D flag selects the default tabs.
            int workspaceType = settings.CustomWorkspace & ~(int)CustomWorkspace.ReviewMarkup & ~(int)CustomWorkspace.SheetSets;
            switch (workspaceType)
            {
                case (int)CustomWorkspace.Modeling:
                    {
                        DeleteAllRibbonTabs(ws);
                        bHasRibbon = AddRibbonTabs(ws, modelingRibbonTabs);
                    }
                    break;
                case (int)CustomWorkspace.PhotoRendering:
                    {
                        DeleteAllRibbonTabs(ws);
                        bHasRibbon = AddRibbonTabs(ws, renderRibbonTabs);

                    }
                    break;
                case (int)(CustomWorkspace.Modeling | CustomWorkspace.PhotoRendering):
                    {
                        DeleteAllRibbonTabs(ws);
                        bHasRibbon = AddRibbonTabs(ws, modelingRenderRibbonTabs);
                    }
                    break;
                default:
                    {
                        DeleteAllRibbonTabs(ws);
                        bHasRibbon = AddRibbonTabs(ws, defaultRibbonTabs);
                    }
                    break;
            }

            // Set ribbon property
            ws.WorkspaceRibbonRoot.AutoHideMode = RibbonAutoHideMode.None;
            ws.WorkspaceRibbonRoot.LockMode = RibbonLockModes.None;
            ws.WorkspaceRibbonRoot.ShowPanelTitleInHorizontalOrientation = true;
            ws.WorkspaceRibbonRoot.ShowPanelTitleInVerticalOrientation = false;

            // The dialog names the workspace and the active menu file path. The tabs that were
            // found are still added.
            if (!bHasRibbon)
            {
                TaskDlgUtil.RibbonNotAdded(MyAutoCADService.Instance.MainWindow, ws.Name, GetMainCUIFilePath());
            }

            return;
        }

        /// <summary>
        /// Looks up each tab by the ID ID_Tab plus its name, so Home3D becomes ID_TabHome3D, and
        /// adds the ones found in the order given. It returns false if at least one tab was
        /// missing.
        /// </summary>
        private bool AddRibbonTabs(Workspace ws, string[] ribbonTabIDs)
        {
            bool bHasRibbon = true;
            string tabIdFormat = "ID_Tab{0}";
            foreach (string tabId in ribbonTabIDs)
            {
                RibbonTabSource rts = ws.CustomizationSection.MenuGroup.RibbonRoot.FindTab(String.Format(tabIdFormat, tabId));
                if (null != rts)
                {
                    // The reference needs its parent set to the workspace ribbon root as well as
                    // being added to that root's tab list.
                    WSRibbonTabSourceReference wsRts = WSRibbonTabSourceReference.Create(rts);
                    wsRts.SetParent(ws.WorkspaceRibbonRoot);
                    ws.WorkspaceRibbonRoot.WorkspaceTabs.Add(wsRts);
                }
                else
                {
                    bHasRibbon = false;
                }
            }

            return bHasRibbon;
        }

        private void DeleteAllRibbonTabs(Workspace ws)
        {
            ws.WorkspaceRibbonRoot.WorkspaceTabs.Clear();
            return;
        }

        /// <summary>
        /// Reads QnewTemplate from the active profile's General key without opening anything for
        /// write. It returns an empty string when the profile, the key or the value is missing.
        /// </summary>
        internal string GetQNewTemplateFromRegistry()
        {
            string profileName = GetDefaultProfileName();
            if (string.IsNullOrEmpty(profileName))
            {
                return string.Empty;
            }

            string strTemplatePath = string.Empty;
            using (RegistryKey profilesKey = ProfileRegKey)
            {
                using (RegistryKey currentProfileKey = profilesKey.OpenSubKey(profileName, false))
                {
                    if (null == currentProfileKey)
                    {
                        return string.Empty;
                    }

                    using (RegistryKey generalKey = currentProfileKey.OpenSubKey("General", false))
                    {
                        if (null == generalKey)
                        {
                            return string.Empty;
                        }

                        strTemplatePath = (string)generalKey.GetValue("QnewTemplate", string.Empty);
                    }
                }
            }

            return strTemplatePath;
        }

        #region IDisposable Members

        /// <summary>
        /// Only clears the shared instance, so the next Instance access builds a new service. The
        /// cached location in s_location is kept.
        /// </summary>
        public void Dispose()
        {
            s_instance = null;
        }

        #endregion

        /// <summary>
        /// Runs the finishing steps in order: profile, workspace, settings, stored names, then
        /// closing the main window. The true/false results of the first two steps are not checked,
        /// so the names written are whatever those steps recorded. An exception from any step shows
        /// its message and skips the rest, including closing the window.
        /// </summary>
        internal void SetAll()
        {
            try
            {
                this.CreateNewAndSetCurrentProfile();
                this.CreateAndSetCurrentNewWorkspace();
                this.WriteSettingsToRegistry();
                this.StoreNewNamesToRegistry(1, m_newProfileName, m_newWorkspaceName);

                this.MainWindow.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return;
        }

        /// <summary>
        /// Writes the set-current flag and both names as DWORD and REG_SZ values under MyAutoCAD.
        /// It does nothing when that key cannot be opened.
        /// </summary>
        private void StoreNewNamesToRegistry(int setCurrentNeeded, string newProfileName, string newWorkspaceName)
        {
            using (RegistryKey hkcu = MyAutoCADRegKey)
            {
                if (null == hkcu)
                {
                	return;
                }

                hkcu.SetValue("IsSetCurrentNeeded", setCurrentNeeded, RegistryValueKind.DWord);

                hkcu.SetValue("NewProfileName", newProfileName, RegistryValueKind.String);

                hkcu.SetValue("NewWorkspaceName", newWorkspaceName, RegistryValueKind.String);
            }

            return;
        }

        //Safe file copy: delete target file if readonly and hidden atributes exist, then copy source file
        private static void SafeFileCopy(string srcFile, string dstFile)
        {
            string dstBasePath = Path.GetDirectoryName(dstFile);
            if (!Directory.Exists(dstBasePath))
            {
                Directory.CreateDirectory(dstBasePath);
            }

            if (File.Exists(dstFile))
            {
                if ((File.GetAttributes(dstFile) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // XOR only clears the flag here, because the check above proves it is set; for
                    // example, ReadOnly plus Archive becomes Archive.
                    File.SetAttributes(dstFile, File.GetAttributes(dstFile) ^ FileAttributes.ReadOnly);
                }

                // Attributes are read again because the previous step may have changed them.
                if ((File.GetAttributes(dstFile) & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    File.SetAttributes(dstFile, File.GetAttributes(dstFile) ^ FileAttributes.Hidden);
                }
            }

            // Exceptions from a missing source or a denied write go to the caller, which in
            // CreateNewAndSetCurrentProfile shows the paths and returns false.
            File.Copy(srcFile, dstFile, true);

            if (File.Exists(dstFile))
            {
                // The copy can carry the source's read-only or hidden flags. Both are cleared so
                // the profile's .aws file can be written later.
                FileAttributes attrs = File.GetAttributes(dstFile);
                if ((attrs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attrs ^= FileAttributes.ReadOnly;
                }

                if ((attrs & FileAttributes.Hidden) == FileAttributes.Hidden)
                {
                    attrs ^= FileAttributes.Hidden;
                }

                File.SetAttributes(dstFile, attrs);
            }

            return;
        }
    }
}
