/*
 * Loads a shared resource dictionary from the assembly's Resources.xaml and serves lookups from
 * it. The same relative pack URI is handed to the task dialog helper, which builds its dialogs
 * from definitions in that file.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.AutoCAD.MyAutoCAD
{
    class Module
    {
        private static Uri s_uri = null;
        private static ResourceDictionary s_resourceDictionary = null;

        private static ResourceDictionary Resources
        {
            get
            {
                // Loaded lazily and cached, so every lookup after the first reuses one dictionary.
                if(s_resourceDictionary == null)
                    s_resourceDictionary = (ResourceDictionary)Application.LoadComponent(Uri);

                return s_resourceDictionary;
            }
        }

        public static Uri Uri
        {
            get
            {
                if(s_uri == null)
                    s_uri = new Uri("/MyAutoCAD;component/Resources/Resources.xaml", UriKind.Relative);

                return s_uri;
            }
        }

        public static object GetResource (string strResName)
        {
            return Resources[strResName];
        }

        public static Image GetImageResource (string strResName)
        {
            return GetResource(strResName) as Image;
        }

        public static string GetStringResource(string strResName)
        {
            string strRes = GetResource(strResName) as string;

            // Missing keys and non-string values both come back as an empty string, never null.
            if(string.IsNullOrEmpty(strRes))
                return string.Empty;

            return strRes;
        }
    }
}
