using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// The settings of one assembly: the [Setting] members it declares and their values, read from
    /// and stored in the appSettings of the .config file beside the assembly.
    /// </summary>
    internal class AssemblySettings
    {
        private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Gets the assembly whose settings these are.
        /// </summary>
        public Assembly Assembly { get; private set; }

        /// <summary>
        /// Gets the full path of the .config file.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Gets the stored values by key; a missing key gives null.
        /// </summary>
        public NameValueCollection AppSettings { get; private set; }

        /// <summary>
        /// Gets the settings declared by the assembly.
        /// </summary>
        public VariableList Variables { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblySettings"/> class: reads the file and
        /// applies its values to every setting of the assembly.
        /// </summary>
        /// <param name="pAssembly">The assembly.</param>
        public AssemblySettings(Assembly pAssembly)
        {
            Assembly = pAssembly;
            FileName = pAssembly.Location + ".config";
            AppSettings = new NameValueCollection();
            if (File.Exists(FileName))
            {
                foreach (XElement lAdd in AppSettingsElement(XDocument.Load(FileName)).Elements("add"))
                    AppSettings[(string)lAdd.Attribute("key")] = (string)lAdd.Attribute("value");
            }

            Variables = new VariableList();
            Type[] lTypes;
            try
            {
                lTypes = pAssembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                lTypes = exception.Types.Where(lType => lType != null).ToArray();
            }

            foreach (Type lType in lTypes)
            {
                foreach (FieldInfo lFieldInfo in lType.GetFields(StaticMembers))
                    foreach (SettingAttribute lAttribute in lFieldInfo.GetCustomAttributes(typeof(SettingAttribute), false))
                        if (lAttribute.IsSupported(lFieldInfo, false))
                            Variables.Add(new Variable(this, lFieldInfo, lType, lAttribute));

                foreach (PropertyInfo lPropertyInfo in lType.GetProperties(StaticMembers))
                    foreach (SettingAttribute lAttribute in lPropertyInfo.GetCustomAttributes(typeof(SettingAttribute), false))
                        if (lAttribute.IsSupported(lPropertyInfo, false))
                            Variables.Add(new Variable(this, lPropertyInfo, lType, lAttribute));
            }
        }

        /// <summary>
        /// Stores the current value of the setting in the .config file, one key per scalar: a
        /// struct member under Path.Member, an array as Path.Length and Path[i].
        /// </summary>
        /// <param name="pVariable">The setting.</param>
        public void Store(Variable pVariable)
        {
            XDocument lDocument = File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("configuration"));
            Write(AppSettingsElement(lDocument), pVariable);
            lDocument.Save(FileName);
        }

        private void Write(XElement pAppSettings, Variable pVariable)
        {
            if (pVariable.IsArray)
            {
                Array lArray = pVariable.Value as Array;
                Write(pAppSettings, pVariable.Path + ".Length", (lArray == null ? 0 : lArray.Length).ToString(CultureInfo.CurrentCulture));
                foreach (Variable lElement in pVariable.ArrayVariables(lArray))
                    Write(pAppSettings, lElement);
            }
            else if (pVariable.IsStruct)
            {
                foreach (Variable lMember in pVariable.StructVariables(pVariable.Value))
                    Write(pAppSettings, lMember);
            }
            else
                Write(pAppSettings, pVariable.Path, Convert.ToString(pVariable.Value, CultureInfo.CurrentCulture));
        }

        private void Write(XElement pAppSettings, string pKey, string pValue)
        {
            AppSettings[pKey] = pValue;
            XElement lAdd = pAppSettings.Elements("add").FirstOrDefault(lElement => (string)lElement.Attribute("key") == pKey);
            if (lAdd == null)
                pAppSettings.Add(lAdd = new XElement("add", new XAttribute("key", pKey)));
            lAdd.SetAttributeValue("value", pValue);
        }

        private static XElement AppSettingsElement(XDocument pDocument)
        {
            XElement lAppSettings = pDocument.Root.Element("appSettings");
            if (lAppSettings == null)
                pDocument.Root.Add(lAppSettings = new XElement("appSettings"));
            return lAppSettings;
        }
    }
}
