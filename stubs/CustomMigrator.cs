// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.CustomMigrator), which comes with AutoCAD itself.
// The product's registry root key is read from AutoCADStandIn.ini beside this assembly, from a line
//   RootKey=Software\Autodesk\AutoCAD\R18.1\ACAD-9001:409
using System;
using System.IO;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class ProductInfo
    {
        public string m_regRootKey;
        public string m_productName;
        public bool isAcad;
        public bool isLT;
        public EnvVars EnvVars = new EnvVars();
    }

    public class EnvVars
    {
        /// <summary>
        /// Expands the %VARIABLES% in a value read from the registry.
        /// </summary>
        public string Expand(string value)
        {
            return Environment.ExpandEnvironmentVariables(value);
        }
    }

    public static class Migrator
    {
        private const string IniFileName = "AutoCADStandIn.ini";
        private const string RootKeyEntry = "RootKey=";

        /// <summary>
        /// The root key named in the ini file, or an empty string when the file, its entry
        /// or the key under HKEY_CURRENT_USER is missing.
        /// </summary>
        public static string GetVerifiedRootKeyFromIni()
        {
            string iniPath = Path.Combine(Path.GetDirectoryName(typeof(Migrator).Assembly.Location), IniFileName);
            if (!File.Exists(iniPath))
            {
                return string.Empty;
            }

            foreach (string line in File.ReadAllLines(iniPath))
            {
                string entry = line.Trim();
                if (!entry.StartsWith(RootKeyEntry, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string rootKey = entry.Substring(RootKeyEntry.Length).Trim();
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(rootKey))
                {
                    return null == key ? string.Empty : rootKey;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Fills info from the root key and the product's key under HKEY_LOCAL_MACHINE;
        /// false when the key is empty or absent.
        /// </summary>
        public static bool getProductInfoFromRegistryString(string rootKey, ProductInfo info)
        {
            if (string.IsNullOrEmpty(rootKey))
            {
                return false;
            }

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey))
            {
                if (null == key)
                {
                    return false;
                }

                // The product part of the key: ACAD-9001:409 or ACADLT-9001:409
                string product = rootKey.Substring(rootKey.LastIndexOf('\\') + 1).Split('-')[0];

                info.m_regRootKey = rootKey;
                info.m_productName = key.GetValue("ProductName", string.Empty) as string;
                info.isAcad = string.Compare(product, "ACAD", true) == 0;
                info.isLT = string.Compare(product, "ACADLT", true) == 0;
            }

            return true;
        }
    }
}
