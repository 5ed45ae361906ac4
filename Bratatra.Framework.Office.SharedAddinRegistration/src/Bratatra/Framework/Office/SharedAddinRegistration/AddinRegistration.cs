/*
 * Command-line tool that writes or removes per-user registry entries under HKEY_USERS\<SID> so
 * that the classes in a given assembly that implement IDTExtensibility2 load as Outlook add-ins.
 * Main creates an instance and calls Execute, which parses the arguments into CommandParameters
 * and then shows help, unregisters or registers. Registration first runs the unregistration for
 * the same parameters. If Outlook's ProgId is registered, it then loads the assembly and, for each
 * add-in type, writes COM class keys, ProgId keys, a branding key and the Outlook Addins key,
 * repeating the COM keys under Wow6432Node in a 64-bit process. Every write goes through
 * CreateRegistryKeyAndSetValue, which opens the user's hive with OpenRegistryKeyForSid. Any
 * exception, such as an unknown SID, reaches Main, which prints its message and returns -1.
 */
namespace Bratatra.Framework.Office.SharedAddinRegistration {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Microsoft.Win32;

    /// <summary>
    /// Registers a shared Outlook addin for a user.
    /// </summary>
    class AddinRegistration
    {
        /// <summary>
        /// Returns the first assembly attribute of the given type.
        /// </summary>
        public static T GetAssemblyAttribute<T>(Assembly assembly)
            where T : Attribute
        {
            // A null assembly yields null instead of throwing, and callers read null as the
            // attribute being absent.
            if (assembly == null)
            {
                return null;
            }

            // Inherited attributes are included. When several match, only the first one in the
            // returned array is used.
            var atts = assembly.GetCustomAttributes(typeof(T), true);
            if (atts == null)
            {
                return null;
            }
            else if (atts.Length == 0)
            {
                return null;
            }
            else
            {
                return (T)atts[0];
            }
        }

        /// <summary>
        /// Returns the the add-in product name.
        /// </summary>
        public static string GetProductName(Assembly assembly)
        {
            var assemblyInfo = GetAssemblyAttribute<AssemblyProductAttribute>(assembly);
            // The product name becomes the last segment of the branding key
            // Software\<branding>\<product> and the first part of the Outlook FriendlyName.
            return assemblyInfo.Product;
        }

        /// <summary>
        /// Returns the add-in product description.
        /// </summary>
        public static string GetProductDescription(Assembly assembly)
        {
            var assemblyInfo = GetAssemblyAttribute<AssemblyDescriptionAttribute>(assembly);
            // An assembly without a description registers an empty one.
            if (assemblyInfo == null)
            {
                return string.Empty;
            }
            return assemblyInfo.Description;
        }

        /// <summary>
        /// Returns the the add-in prog id value.
        /// </summary>
        public static string GetProgId(Type type)
        {
            // With inherit set to false, only a ProgIdAttribute declared on the type itself
            // counts, not one on a base class. Without one, the ProgId is the empty string, and
            // every registry path built from it stops at the segment before it.
            var customAttributes = type.GetCustomAttributes(typeof(ProgIdAttribute), false);
            if (customAttributes == null || customAttributes.Length == 0)
            {
                return string.Empty;
            }

            var progIdAttribute = (ProgIdAttribute)customAttributes.First();
            return progIdAttribute.Value;
        }

        #region Private Fields

        // The command line parameters.
        private class CommandParameters
        {
            /// <summary>
            /// Action starts as Unknown, so any argument shape that ParseParameters does not
            /// recognise falls to the invalid-arguments branch in Execute.
            /// </summary>
            public CommandParameters()
            {
                this.Action = CommandAction.Unknown;
                this.EnableOutlookNonDefaultStoreScript = false;
            }

            public enum CommandAction
            {
                Unknown,
                DisplayHelp,
                Register,
                Unregister
            }

            public String AssemblyPath { get; set; }
            public String Branding { get; set; }
            /// <summary>
            /// The subkey of HKEY_USERS under which all writes and deletes happen. When it is not
            /// given on the command line, it is the SID of the account running the tool.
            /// </summary>
            public String UserSid { get; set; }
            /// <summary>
            /// When true, registration also writes the NonDefaultStoreScript policy values before
            /// touching any add-in keys.
            /// </summary>
            public bool EnableOutlookNonDefaultStoreScript { get; set; }
            public CommandAction Action
            {
                get;
                set;
            }
        }

        #endregion Private Fields

        #region Private Methods

        // Displays the help info.
        private void DisplayHelp()
        {
            string new_line = "\r\n";

            string info = "Bratatra Ms Office Shared Addin registration tool" + new_line + "Usage:" + new_line;
            info += "/u [full-path-to-client-assembly] [user-SID] [branding] to remove registry keys" + new_line;
            info += "[full-path-to-client-assembly] [branding (ex: Bratatra)] [user-SID] [EnableOutlookNonDefaultStoreScript (true|false)] to register the Outlook addin for a user";

            Console.WriteLine(info);
        }

        // Executes the commands.
        public void Execute(String[] args)
        {
            // Parsing never throws for an unknown shape; it only leaves Action as Unknown. A
            // non-boolean fourth argument in register mode does throw, which Main reports.
            var cmdParams = this.ParseParameters(args);
            switch (cmdParams.Action)
            {
                case CommandParameters.CommandAction.DisplayHelp:
                    this.DisplayHelp();
                    break;

                case CommandParameters.CommandAction.Unregister:
                    this.UnregisterOutlookAddin(cmdParams);
                    break;

                case CommandParameters.CommandAction.Register:
                    this.RegisterOutlookAddin(cmdParams);
                    break;

                // Reached for Unknown, for example for a single argument that is not /? or for
                // "/u" with no path.
                default:
                    Console.WriteLine("Invalid arguments passed.\r\n");
                    this.DisplayHelp();
                    break;
            }
        }

        // Parses the command line arguments.
        private CommandParameters ParseParameters(String[] args)
        {
            var cmdParams = new CommandParameters();
            // Unregister and register read their optional arguments in different orders. "/u
            // C:\a.dll S-1-5-21-x Brand" gives the SID and then the branding, while "C:\a.dll
            // Brand S-1-5-21-x true" gives the branding and then the SID.
            if (args.Length == 0)
            {
                cmdParams.Action = CommandParameters.CommandAction.DisplayHelp;
            }
            else if (args[0].ToUpper().Equals("/?"))
            {
                cmdParams.Action = CommandParameters.CommandAction.DisplayHelp;
            }
            else if (args[0].ToUpper().Equals("/U") && args.Length >= 2 && !String.IsNullOrEmpty(args[1]))
            {   // Unregister mode: anything other than /U will be consider a full path for registration.
                cmdParams.Action = CommandParameters.CommandAction.Unregister;
                cmdParams.AssemblyPath = args[1];

                if (args.Length >= 3)
                {
                    cmdParams.UserSid = args[2];
                }
                else
                {
                    // Falls back to the SID of the account running the tool, so an unregister with
                    // only a path removes that user's entries.
                    cmdParams.UserSid = WindowsIdentity.GetCurrent().User.ToString();
                }
                // Branding stays null when there is no fourth argument, and
                // RemoveAddinComRegistration then leaves the branding key alone.
                cmdParams.Branding = args.Length >= 4 ? args[3] : null;
            }
            else if (args.Length >= 2)
            {      
                // Both the path and the branding must contain non-whitespace, otherwise Action
                // stays Unknown.
                if (!String.IsNullOrWhiteSpace(args[0]) &&
                    !String.IsNullOrWhiteSpace(args[1]))
                {
                    // Registration mode (default).
                    cmdParams.Action = CommandParameters.CommandAction.Register;
                    cmdParams.AssemblyPath = args[0];
                    cmdParams.Branding = args[1];
                    cmdParams.UserSid = args.Length >= 3 ? args[2] : WindowsIdentity.GetCurrent().User.ToString();
                    // Only register mode trims the SID. Unregister mode passes it on exactly as
                    // typed.
                    cmdParams.UserSid = cmdParams.UserSid.Trim();
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                    // FormatException for anything else, which ends the run through Main with -1.
                    cmdParams.EnableOutlookNonDefaultStoreScript = args.Length >= 4 ? Convert.ToBoolean(args[3]) : false;
                }
            }

            return cmdParams;
        }

        // Create addin registry entries.
        private void CreateAddinRegistries(String userSid, String branding, Assembly registeredAssembly, Type addinType)
        {
            // Writes the native-view COM keys and then the Outlook user keys.
            this.DoAddinComRegistration(false, userSid, branding, registeredAssembly, addinType);
            this.DoAddinUserRegistration(userSid, registeredAssembly, addinType);
        }

        // Create addin registry entries.
        private void Create32bitAddinRegistriesOnWin64(String userSid, String branding, Assembly registeredAssembly, Type addinType)
        {
            // Differs from CreateAddinRegistries only in the Wow6432Node prefix. It rewrites the
            // same Outlook user values again.
            this.DoAddinComRegistration(true, userSid, branding, registeredAssembly, addinType);
            this.DoAddinUserRegistration(userSid, registeredAssembly, addinType);
        }

        /// <summary>
        /// Writes per-user class registration under HKEY_USERS\&lt;sid&gt;\Software\Classes.
        /// Registry key names are case-insensitive, so the "Software" and "SOFTWARE" spellings
        /// reach the same key. The mscoree.dll default value, together with Class, Assembly and
        /// CodeBase, follows the usual .NET COM interop layout: COM starts the runtime, which loads
        /// the class from CodeBase. Each value is written at two places, an
        /// InprocServer32\&lt;version&gt; subkey and InprocServer32 itself. For version
        /// 3.0.314.24025 the first is CLSID\{guid}\InprocServer32\3.0.314.24025.
        /// </summary>
        private void DoAddinComRegistration(bool pIs32BitOn64bitWin, String userSid, String branding, Assembly registeredAssembly, Type addinType)
        {
            String platformPath = String.Empty;
            if (pIs32BitOn64bitWin)
            {
                // The trailing backslash lets the prefix sit directly before "CLSID" or the ProgId
                // in every format string. With an empty prefix the paths stay unchanged.
                platformPath = @"Wow6432Node\";
            }

            var addInProductName = GetProductName(registeredAssembly);
            // Used for the ProgId keys at the end of this method.
            var addInProgId = GetProgId(addinType);
            // Set branding for an addin.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\{0}\{1}", branding, addInProductName),
                String.Empty,
                addInProductName,
                RegistryValueKind.String);

            // Set addin category as Office addin.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Classes\{0}CLSID\{{{1}}}\Implemented Categories\{{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}}", platformPath, addinType.GUID),
                string.Empty,
                string.Empty,
                RegistryValueKind.String);

            // Create the entries to activate the specified class.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32\{2}", platformPath, addinType.GUID, registeredAssembly.GetName().Version),
                "Class",
                addinType.FullName,
                RegistryValueKind.String);

            // All the values on the versioned subkey share one path, built from the assembly's
            // full four-part version.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32\{2}", platformPath, addinType.GUID, registeredAssembly.GetName().Version),
                "Assembly",
                registeredAssembly.FullName,
                RegistryValueKind.String);

            // The versioned subkey is given a fixed runtime version string, while the unversioned
            // InprocServer32 key below takes the assembly's ImageRuntimeVersion.
            this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32\{2}", platformPath, addinType.GUID, registeredAssembly.GetName().Version),
               "RuntimeVersion",
               "v4.0.30319",
               RegistryValueKind.String);

            // Location is the file path the assembly was loaded from, that is, the path given on
            // the command line.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32\{2}", platformPath, addinType.GUID, registeredAssembly.GetName().Version),
                "CodeBase",
                registeredAssembly.Location,
                RegistryValueKind.String);



            // The same Class, Assembly and CodeBase values again, this time on the unversioned
            // InprocServer32 key.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
                "Class",
                addinType.FullName,
                RegistryValueKind.String);

            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
                "Assembly",
                registeredAssembly.FullName,
                RegistryValueKind.String);

            this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
               "RuntimeVersion",
               registeredAssembly.ImageRuntimeVersion,
               RegistryValueKind.String);

            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
                "CodeBase",
                registeredAssembly.Location,
                RegistryValueKind.String);

            // Links the CLSID to its ProgId. It is the reverse of the ProgId\CLSID entry written
            // last.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\ProgId", platformPath, addinType.GUID),
                String.Empty,
                GetProgId(addinType),
                RegistryValueKind.String);

            // The CLSID key's default value is the class's full name.
            this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}", platformPath, addinType.GUID),
               String.Empty,
               addinType.FullName,
               RegistryValueKind.String);

           // ThreadingModel and the mscoree.dll default complete the in-process server entry.
           this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
               "ThreadingModel",
               "Both",
               RegistryValueKind.String);

           this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}CLSID\{{{1}}}\InprocServer32", platformPath, addinType.GUID),
               String.Empty,
               "mscoree.dll",
               RegistryValueKind.String);

            // "{{{0}}}" below wraps the GUID in braces, for example {0a1b...}, which is the form
            // used in the CLSID key names above.
            this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}{1}", platformPath, addInProgId),
               String.Empty,
               addinType.FullName,
               RegistryValueKind.String);

            this.CreateRegistryKeyAndSetValue(
               userSid,
               String.Format(@"SOFTWARE\Classes\{0}{1}\CLSID", platformPath, addInProgId),
               String.Empty,
               String.Format("{{{0}}}", addinType.GUID),
               RegistryValueKind.String);
        }

        // Creates the addin user specific registry entries.
        private void DoAddinUserRegistration(String userSid, Assembly registeredAssembly, Type addinType)
        {
            // Writes the values Outlook reads for the add-in under its ProgId. The FriendlyName
            // uses only the major and minor version, so product "Sample" at version 3.0.314.24025
            // gives "Sample 3.0".
            var addInProductName = GetProductName(registeredAssembly);
            var addInProgId = GetProgId(addinType);

            // Set HKEY_USERS addin properties.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Microsoft\Office\Outlook\Addins\{0}", addInProgId),
                "FriendlyName",
                String.Format("{0} {1}.{2}", addInProductName, registeredAssembly.GetName().Version.Major, registeredAssembly.GetName().Version.Minor),
                RegistryValueKind.String);

            // With RegistryValueKind.DWord, SetValue converts the string "3" and stores it as the
            // number 3, not as text.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Microsoft\Office\Outlook\Addins\{0}", addInProgId),
                "LoadBehavior",
                "3",
                RegistryValueKind.DWord);

            // An assembly without a description attribute writes an empty Description.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Microsoft\Office\Outlook\Addins\{0}", addInProgId),
                "Description",
                GetProductDescription(registeredAssembly),
                RegistryValueKind.String);
        }

        // Finds the Outlook addin types.
        IEnumerable<Type> FindOutlookAddinTypes(System.Reflection.Assembly assembly)
        {
            // Returns an empty list for a null assembly. Otherwise it scans every type in the
            // assembly.
            var result = new List<Type>();
            if (assembly == null)
            {
                return result;
            }

            // GetTypes throws ReflectionTypeLoadException if any type cannot be loaded, and that
            // aborts the whole run.
            var types = assembly.GetTypes();
            foreach (var type in types)
            {
                // The interface is matched by simple name only, so any interface named
                // IDTExtensibility2 qualifies whatever its namespace. Abstract types are skipped
                // because they cannot be created.
                if (!type.IsAbstract && type.GetInterface("IDTExtensibility2") != null)
                {
                    result.Add(type);
                }
            }

            return result;
        }

        // Registers the addin.
        private void RegisterOutlookAddin(CommandParameters cmdParams)
        {
            // Unregistering first clears entries from any earlier registration. It runs even when
            // Outlook is absent, so an absent Outlook still removes old entries, and an invalid
            // SID or a bad path throws here.
            this.UnregisterOutlookAddin(cmdParams);
            if (!this.IsOutlookInstalled())
            {
                // silently returns if missing.
                return;
            }

            // The policy values are written before the assembly is loaded, so they stay in place
            // even if the loading below fails.
            if (cmdParams.EnableOutlookNonDefaultStoreScript)
            {
                EnableOutlookNonDefaultStoreScript(cmdParams.UserSid);
            }

            var registeredAssembly = Assembly.LoadFrom(cmdParams.AssemblyPath);

            // Each add-in type found in the assembly is registered on its own. An assembly with
            // none writes nothing further.
            var types = this.FindOutlookAddinTypes(registeredAssembly);
            foreach (var type in types)
            {
                this.CreateAddinRegistries(cmdParams.UserSid, cmdParams.Branding, registeredAssembly, type);
                // IntPtr.Size is 8 only in a 64-bit process. That case adds the Wow6432Node copy
                // of the COM keys.
                if (this.IsWindows64bit())
                {
                    this.Create32bitAddinRegistriesOnWin64(cmdParams.UserSid, cmdParams.Branding, registeredAssembly, type);
                }
            }
        }

        /// <summary>
        /// Writes the same DWORD policy value, 1, under four Office version keys. Each write
        /// reopens the user's hive.
        /// </summary>
        private void EnableOutlookNonDefaultStoreScript(String userSid)
        {
            // office 2007 requires this registry key to enable script.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Policies\Microsoft\Office\12.0\Outlook\Security"),
                "NonDefaultStoreScript",
                "1",
                RegistryValueKind.DWord);
            // office 2010 requires this registry key to enable script.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Policies\Microsoft\Office\14.0\Outlook\Security"),
                "NonDefaultStoreScript",
                "1",
                RegistryValueKind.DWord);
            // office 2013 requires this registry key to enable script.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Policies\Microsoft\Office\15.0\Outlook\Security"),
                "NonDefaultStoreScript",
                "1",
                RegistryValueKind.DWord);
            // office 2016 requires this registry key to enable script.
            this.CreateRegistryKeyAndSetValue(
                userSid,
                String.Format(@"Software\Policies\Microsoft\Office\16.0\Outlook\Security"),
                "NonDefaultStoreScript",
                "1",
                RegistryValueKind.DWord);
        }

        // Unregisters the addin.
        private void UnregisterOutlookAddin(CommandParameters cmdParams)
        {
            // The assembly is loaded only to find the add-in types and their GUIDs, ProgIds and
            // product name. A missing file throws, which Main reports.
            var registeredAssembly = System.Reflection.Assembly.LoadFrom(cmdParams.AssemblyPath);
            var types = this.FindOutlookAddinTypes(registeredAssembly);

            foreach (var type in types)
            {
                // Removes the Outlook key first, then the native COM keys, then the Wow6432Node
                // copy in a 64-bit process. This mirrors what registration writes.
                this.RemoveAddinUserRegistration(cmdParams.UserSid, type);
                this.RemoveAddinComRegistration(false, cmdParams.UserSid, cmdParams.Branding, registeredAssembly, type);

                if (this.IsWindows64bit())
                {
                    this.RemoveAddinComRegistration(true, cmdParams.UserSid, cmdParams.Branding, registeredAssembly, type);
                }
            }
        }

        // Removes the addin common registry entries.
        private void RemoveAddinComRegistration(bool pIs32BitOn64bitWin, String userSid, String branding, System.Reflection.Assembly registeredAssembly, Type addinType)
        {
            String platformPath = String.Empty;
            if (pIs32BitOn64bitWin)
            {
                platformPath = @"Wow6432Node\";
            }

            var addInProductName = GetProductName(registeredAssembly);
            using (Microsoft.Win32.RegistryKey udKey = OpenRegistryKeyForSid(userSid))
            {
                // DeleteSubKeyTree with false does not throw when the key is missing, so removing
                // keys that were never written succeeds. This call removes the whole CLSID
                // subtree, versioned InprocServer32 keys included.
                udKey.DeleteSubKeyTree(String.Format(@"Software\Classes\{0}CLSID\{{{1}}}", platformPath, addinType.GUID), false);
                // Removes the ProgId key and its CLSID subkey.
                udKey.DeleteSubKeyTree(String.Format(@"SOFTWARE\Classes\{0}{1}", platformPath, GetProgId(addinType)), false);
                // Without a branding, as when /u is given none, there is no branding key to remove.
                if (!String.IsNullOrEmpty(branding))
                {
                    udKey.DeleteSubKeyTree(String.Format(@"Software\{0}\{1}", branding, addInProductName), false);
                }
            }
        }

        // Removes the addin user specific registry entries.
        private void RemoveAddinUserRegistration(String userSid, Type addinType)
        {
            using (Microsoft.Win32.RegistryKey udKey = OpenRegistryKeyForSid(userSid))
            {
                // DeleteSubKey removes only this key, which has no subkeys when written by
                // registration. With false, a missing key is ignored.
                udKey.DeleteSubKey(String.Format(@"Software\Microsoft\Office\Outlook\Addins\{0}", GetProgId(addinType)), false);
            }
        }

        // Creates a registry key for a given user and sets a value in it.
        private void CreateRegistryKeyAndSetValue(String userSid, String pKey, String pName, Object pValue, RegistryValueKind pRegistryValueKind)
        {
            // HKEY_USERS\<sid> is reopened, and closed, for every value written.
            using (var udKey = OpenRegistryKeyForSid(userSid))
            using (var key = udKey.CreateSubKey(pKey))
            {
                if (pKey != null)
                {
                    // An empty pName sets the key's default value. CreateSubKey opens the key if
                    // it already exists, so re-registering overwrites values in place.
                    key.SetValue(pName, pValue, pRegistryValueKind);
                }
            }
        }

        // Gets the registry key for a Windows SID.
        private RegistryKey OpenRegistryKeyForSid(String userSid)
        {
            //HKEY_USERS (or HKU)
            var udKey = Registry.Users.OpenSubKey(userSid, true);
            // OpenSubKey returns null when HKEY_USERS has no subkey with this name, for example
            // when the user's profile is not loaded. The key is opened writable because callers
            // create and delete beneath it.
            if (udKey == null)
            {
                throw new Exception(String.Format("Invalid user SID: {0}", userSid));
            }

            return udKey;
        }

        // Returns true if running on Win64.
        private bool IsWindows64bit()
        {
            // This reflects the pointer size of the running process.
            return IntPtr.Size == 8;
        }

        // Returns true if the Outlook application is registered.
        private bool IsOutlookInstalled()
        {
            // Outlook registers its ProgId with its CLSID under HKEY_CLASSES_ROOT.
            return Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CLSID") != null;
        }
        #endregion Private Methods

        #region Main Entry Point

        // Standard main() method.
        private static int Main(String[] args)
        {
            // Any exception from parsing, loading or registry access ends up here. Its message is
            // printed and the exit code is -1. A successful run, help included, returns 0.
            try
            {
                var reg = new AddinRegistration();
                reg.Execute(args);
            }
            catch (Exception exMain)
            {
                Console.WriteLine(exMain.Message);
                return -1;
            }

            return 0;
        }
        #endregion Main Entry Point
    }
}
