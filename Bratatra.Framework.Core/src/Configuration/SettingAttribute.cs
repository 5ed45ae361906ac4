using System;
using System.Reflection;

namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// Marks a static field or property as a setting stored under a dotted path in the .config
    /// file beside its assembly; on a struct member the path is relative to the struct's path,
    /// and on a struct type it exposes all the struct's public members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Struct | AttributeTargets.Class, AllowMultiple = true)]
    public sealed class SettingAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingAttribute"/> class.
        /// </summary>
        /// <param name="pPath">The path of the setting.</param>
        public SettingAttribute(string pPath)
        {
            Path = pPath;
        }

        /// <summary>
        /// Gets the path of the setting.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Gets or sets the comment shown to the user.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the user interface may not edit the setting.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Determines whether the member can be read and written as a setting.
        /// </summary>
        /// <param name="pMemberInfo">The field or property.</param>
        /// <param name="pIsInstance"><c>true</c> for the members of a struct, <c>false</c> for static members.</param>
        public bool IsSupported(MemberInfo pMemberInfo, bool pIsInstance)
        {
            FieldInfo lFieldInfo = pMemberInfo as FieldInfo;
            if (lFieldInfo != null)
                return !lFieldInfo.IsLiteral && !lFieldInfo.IsInitOnly && lFieldInfo.IsStatic != pIsInstance && IsSupported(lFieldInfo.FieldType);

            PropertyInfo lPropertyInfo = pMemberInfo as PropertyInfo;
            if (lPropertyInfo == null || !lPropertyInfo.CanRead || !lPropertyInfo.CanWrite || lPropertyInfo.GetIndexParameters().Length > 0)
                return false;

            return lPropertyInfo.GetGetMethod(true).IsStatic != pIsInstance && IsSupported(lPropertyInfo.PropertyType);
        }

        private static bool IsSupported(Type pType)
        {
            if (pType.IsArray)
                return IsSupported(pType.GetElementType());

            return pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType == typeof(decimal) || pType == typeof(DateTime) || pType.IsValueType;
        }
    }
}
