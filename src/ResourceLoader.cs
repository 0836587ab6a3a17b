/*
 * Reads a text resource embedded in the executing assembly. The manifest name is built from the
 * assembly name, a Resources folder and the given relative path.
 */
using System;
using System.IO;
using System.Reflection;

namespace MelroLor
{
    internal static class ResourceLoader
    {
        /// <summary>
        /// Backslashes become dots to match manifest names, e.g. "Templates\\mail.html" becomes
        /// "MelroLor.Resources.Templates.mail.html" when the assembly name is MelroLor.
        /// </summary>
        public static String GetResource(String resourcePath)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resourceName = assembly.GetName().Name + ".Resources." + resourcePath.Replace('\\', '.');

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A null stream means no manifest resource has exactly this name, and the lookup
                // is case-sensitive.
                if (stream == null)
                {
                    throw new FileNotFoundException("Resource '" + resourceName + "' not found.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    // Decodes as UTF-8 unless a byte order mark says otherwise.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
