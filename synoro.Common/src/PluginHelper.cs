/*
 * Scans Software\synoro in the current-user hive and then in the local-machine hive for plugin
 * subkeys. For each one it reads the name, version and install path, and loads the single matching
 * common-controls library from the install folder. Only libraries signed with the same public key
 * as this assembly are returned, keyed by assembly, with the registry details as values.
 */
using Synoro.Products.Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Synoro.Products.Common
{
    /// <summary>
    /// Finds companion plugins registered under Software\synoro whose subkey has an IsExcelPlugin
    /// value.
    /// </summary>
    public static class PluginHelper
    {
        private const string CommonAppLibraryName = "CommonRequiredControls*.dll";

        public static Dictionary<Assembly, Dictionary<string,object>> GetinolaPlugins()
        {
            Dictionary<Assembly, Dictionary<string,object>> synoroPlugins = new Dictionary<Assembly, Dictionary<string,object>>();
            // Pass 0 reads HKEY_CURRENT_USER and pass 1 reads HKEY_LOCAL_MACHINE; if both passes
            // yield the same Assembly object, the local-machine entry replaces the current-user
            // one.
            for (int i = 0; i < 2; i++)
            {
                bool hkcu = i == 0;
                if (RegistryExtensions.KeyExists(hkcu, @"Software\synoro"))
                {
                    RegistryKey k = RegistryExtensions.GetKey(hkcu, @"Software\synoro");
                    string[] subkeys = k.GetSubKeyNames();

                    foreach (var subkey in subkeys)
                    {
                        RegistryKey sk = RegistryExtensions.GetKey(k, subkey);
                        if (RegistryExtensions.ContainsValue(sk, "IsExcelPlugin"))
                        {
                            Dictionary<string, object> plugin = new Dictionary<string, object>();
                            // Missing Name and Version values default to their own value names, so a plugin without
                            // Name shows "Name".
                            plugin["name"] = RegistryExtensions.GetValue<string>(sk, "Name", "Name");
                            plugin["version"] = RegistryExtensions.GetValue<string>(sk, "Version", "Version");
                            // Null when the value is missing; the check below then skips the
                            // plugin.
                            string installationPath = RegistryExtensions.GetValue<string>(sk, "InstallationPath", null);
                            plugin["installationPath"] = installationPath;

                            if (installationPath != null && System.IO.Directory.Exists(installationPath))
                            {
                                string[] commonFiles = System.IO.Directory.GetFiles(installationPath, CommonAppLibraryName);
                                // The wildcard pattern must match exactly one file; none or
                                // several leave the plugin out of the result.
                                if (commonFiles.Count() == 1)
                                {
                                    plugin["assemblyPath"] = commonFiles[0];
                                    Assembly asm = Assembly.LoadFile(commonFiles[0]);
                                    // Plugins whose library is signed with a different key are
                                    // dropped, though their assembly has already been loaded.
                                    if (asm != null && SigningMatches(asm))
                                        synoroPlugins[asm] = plugin;
                                }
                            }
                        }
                    }
                }
            }
            return synoroPlugins;
        }

        /// <summary>
        /// Public keys come back as byte arrays, which == would compare by reference, so both are
        /// turned into hyphenated hex text and compared as strings.
        /// </summary>
        private static bool SigningMatches(Assembly asm)
        {
            string pluginKey = BitConverter.ToString(asm.GetName().GetPublicKey());
            string ownKey = BitConverter.ToString(Assembly.GetExecutingAssembly().GetName().GetPublicKey());
            return pluginKey == ownKey;
        }

    }
}
