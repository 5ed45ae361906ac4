using System;
using System.Linq;
using System.Reflection;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Core.Utility.Collections;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Reflection helpers that find members by name or binding flags and invoke methods or read and
    /// write properties through them; a missing member throws instead of returning null.
    /// </summary>
    public static class TypeExtension
    {
        #region constant

        /// <summary>
        /// Public together with NonPublic, with no Instance or Static flag, so reflection calls
        /// given only this constant return no members.
        /// </summary>
        public const BindingFlags ProtectedBindingFlag = BindingFlags.Public | BindingFlags.NonPublic;
        private const BindingFlags InvokeMethodPublicBindingFlag = BindingFlags.Public | BindingFlags.InvokeMethod;
        private const BindingFlags InvokeMethodProtectedBindingFlag = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
        #endregion

        #region public methods

        /// <summary>
        /// Get MemberInfos instance
        /// </summary>
        public static TInfo[] GetPublicInstanceMemberInfos<TInfo>(this Type pType) where TInfo : MemberInfo
        {
            // Without Instance or Static in the flags the lookup returns nothing, so each wrapper
            // adds exactly one of them.
            return GetMemberInfos<TInfo>(pType, BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Instance);
        }

        /// <summary>
        /// Get MemberInfos static
        /// </summary>
        public static TInfo[] GetPublicStaticMemberInfos<TInfo>(this Type pType) where TInfo : MemberInfo
        {
            return GetMemberInfos<TInfo>(pType, BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.Static);
        }

        /// <summary>
        /// Get MemberInfos instance
        /// </summary>
        public static TInfo[] GetProtectedInstanceMemberInfos<TInfo>(this Type pType) where TInfo : MemberInfo
        {
            return GetMemberInfos<TInfo>(pType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Instance);
        }

        /// <summary>
        /// Get MemberInfos static
        /// </summary>
        public static TInfo[] GetProtectedStaticMemberInfos<TInfo>(this Type pType) where TInfo : MemberInfo
        {
            return GetMemberInfos<TInfo>(pType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod | BindingFlags.Static);
        }

        /// <summary>
        /// Get MemberName from the Type.
        /// </summary>
        /// <param name="pType">Type instance not null</param>
        /// <param name="pMemberName">MemberName not null nor empty</param>
        /// <returns>Valid TInfo instance otherwise null</returns>
        /// <exception cref="System.ArgumentException">pType is null || pMemberName is null || pMemberName is empty</exception>
        public static TInfo GetMemberInfoFromName<TInfo>(this Type pType, string pMemberName) where TInfo : MemberInfo
        {
            // ArgumentException is thrown on a null type too, not ArgumentNullException, so
            // callers catching by type see one exception for both checks.
            if (pType == null)
                throw new ArgumentException("Null type invoked.");

            if (string.IsNullOrEmpty(pMemberName))
                throw new ArgumentException("Null or empty invoked method name.");

            // Compared with ==, so only the exact base info types are matched; any other TInfo
            // falls through to GetMember.
            if (typeof(TInfo) == typeof(MethodInfo))
                return pType.GetMethod(pMemberName) as TInfo;

            if (typeof(TInfo) == typeof(PropertyInfo))
                return pType.GetProperty(pMemberName) as TInfo;

            if (typeof(TInfo) == typeof(FieldInfo))
                return pType.GetField(pMemberName) as TInfo;

            if (typeof(TInfo) == typeof(EventInfo))
                return pType.GetEvent(pMemberName) as TInfo;

            // GetMember returns a MemberInfo array, whose first member is taken.
            return pType.GetMember(pMemberName).FirstOrDefault() as TInfo;
        }

        /// <summary>
        /// Invoke a method with the specified parameters on the specified object instance.
        /// </summary>
        /// <param name="pObjectToInvoke">Object instance where the method is invoked.</param>
        /// <param name="pMethodName">Invoked method names</param>
        /// <param name="pParameters">Method's parameters</param>
        /// <returns>Valid Result otherwise null.</returns>
        /// <exception cref="System.ArgumentException">Invoked method name is null or empty</exception>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static void InvokeMethodPublicInstance(this Type pType, string pMethodName, object pObjectToInvoke, params object[] pParameters)
        {
            // The string type argument only selects the generic overload; its result is thrown
            // away.
            InvokeMethodPublicInstance<string>(pType, pMethodName, pObjectToInvoke, pParameters);
        }
        /// <summary>
        /// Finds a public method by name through Type.GetMethod, which throws
        /// AmbiguousMatchException when the name is overloaded.
        /// </summary>
        public static TResult InvokeMethodPublicInstance<TResult>(this Type pType, string pMethodName, object pObjectToInvoke, params object[] pParameters)
        {
            MethodInfo lMethodInfo = pType.GetMemberInfoFromName<MethodInfo>(pMethodName);

            if (lMethodInfo == null)
                throw new Exception(string.Format("Unknown invoked method: {0}.", pMethodName));

            // A null method info never gets this far: it is turned into a plain Exception naming
            // the method.
            return lMethodInfo.InvokePublicInstance<TResult>(pObjectToInvoke, pParameters);
        }

        /// <summary>
        /// Invoke a static method with the specified parameters.
        /// </summary>
        /// <param name="pMethodName">Invoked method names</param>
        /// <param name="pParameters">Method's parameters</param>
        /// <returns>Valid Result otherwise null.</returns>
        /// <exception cref="System.ArgumentException">Invoked method name is null or empty</exception>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static void InvokeMethodPublicStatic(this Type pType, string pMethodName, params object[] pParameters)
        {
            InvokeMethodPublicStatic<string>(pType, pMethodName, pParameters);
        }
        /// <summary>
        /// Uses the same public name lookup as the instance variant, so calling an instance method
        /// by name here only fails when it is invoked.
        /// </summary>
        public static TResult InvokeMethodPublicStatic<TResult>(this Type pType, string pMethodName, params object[] pParameters)
        {
            MethodInfo lMethodInfo = pType.GetMemberInfoFromName<MethodInfo>(pMethodName);

            if (lMethodInfo == null)
                throw new Exception(string.Format("Unknown invoked method: {0}", pMethodName));

            return lMethodInfo.InvokePublicStatic<TResult>(pParameters);
        }

        /// <summary>
        /// Get a property value with the specified PropertyInfo on the specified object instance.
        /// </summary>
        /// <param name="pObjectInstance">Object where the property value is taken.</param>
        /// <param name="pPropertyName">Valid PropertyInfo instance.</param>
        /// <returns>Valid Result otherwise null.</returns>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static TResult GetPropertyValuePublicInstance<TResult>(this Type pType, string pPropertyName, object pObjectInstance)
        {
            PropertyInfo lPropertyInfo = pType.GetMemberInfoFromName<PropertyInfo>(pPropertyName);

            if (lPropertyInfo == null)
                throw new Exception(string.Format("Unknown invoked property get: {0}.", pPropertyName));

            return lPropertyInfo.GetValuePublicInstance<TResult>(pObjectInstance);
        }

        /// <summary>
        /// Get a property value with the specified PropertyInfo.
        /// </summary>
        /// <returns>Valid Result otherwise null.</returns>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static TResult GetPropertyValuePublicStatic<TResult>(this Type pType, string pPropertyName)
        {
            PropertyInfo lPropertyInfo = pType.GetMemberInfoFromName<PropertyInfo>(pPropertyName);

            if (lPropertyInfo == null)
                throw new Exception(string.Format("Unknown invoked property get: {0}.", pPropertyName));

            return lPropertyInfo.GetValuePublicStatic<TResult>();
        }

        /// <summary>
        /// Set a property value with the specified PropertyInfo on the specified object instance.
        /// </summary>
        /// <param name="pObjectInstance">Object where the property value is setted.</param>
        /// <param name="pPropertyName">Valid PropertyInfo instance.</param>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static void SetPropertyValuePublicInstance(this Type pType, string pPropertyName, object pObjectInstance, object pValue)
        {
            PropertyInfo lPropertyInfo = pType.GetMemberInfoFromName<PropertyInfo>(pPropertyName);

            if (lPropertyInfo == null)
                throw new Exception(string.Format("Unknown invoked set property: {0}.", pPropertyName));

            lPropertyInfo.SetValuePublicInstance(pObjectInstance, pValue);
        }

        /// <summary>
        /// Set a property value with the specified PropertyInfo.
        /// </summary>
        /// <exception cref="Exception">Doesn't find the method to invoke.</exception>
        public static void SetPropertyValuePublicStatic(this Type pType, string pPropertyName, object pValue)
        {
            PropertyInfo lPropertyInfo = pType.GetMemberInfoFromName<PropertyInfo>(pPropertyName);

            if (lPropertyInfo == null)
                throw new Exception(string.Format("Unknown invoked property set: {0}.", pPropertyName));

            lPropertyInfo.SetValuePublicStatic(pValue);
        }

        /// <summary>
        /// Returns null instead of throwing when the type has no public properties or the lookup
        /// fails; the failure is only logged.
        /// </summary>
        public static ReadOnlyDictionary<string, PropertyInfo> GetPublicInstancePropertyInfosDictionary(this Type pType)
        {
            return GetPropertyInfosDictionary(pType, true);
        }

        public static ReadOnlyDictionary<string, PropertyInfo> GetPublicStaticPropertyInfosDictionary(this Type pType)
        {
            return GetPropertyInfosDictionary(pType, false);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Get MemberInfos with the specified binding flags.
        /// </summary>
        /// <exception cref="System.ArgumentException">pType is null</exception>
        private static TInfo[] GetMemberInfos<TInfo>(this Type pType, BindingFlags pBindingFlags) where TInfo : MemberInfo
        {
            if (pType == null)
                throw new ArgumentException("Null type.");

            // The runtime returns arrays of the exact info type, so the "as" casts succeed for
            // these branches.
            if (typeof(TInfo) == typeof(MethodInfo))
                return pType.GetMethods(pBindingFlags) as TInfo[];

            if (typeof(TInfo) == typeof(PropertyInfo))
                return pType.GetProperties(pBindingFlags) as TInfo[];

            if (typeof(TInfo) == typeof(FieldInfo))
                return pType.GetFields(pBindingFlags) as TInfo[];

            if (typeof(TInfo) == typeof(EventInfo))
                return pType.GetEvents(pBindingFlags) as TInfo[];

            if (typeof(TInfo) == typeof(ConstructorInfo))
                return pType.GetConstructors(pBindingFlags) as TInfo[];

            // GetMembers returns MemberInfo[], which casts to TInfo[] only when TInfo is
            // MemberInfo itself; any other TInfo gives null here.
            return pType.GetMembers(pBindingFlags) as TInfo[];
        }

        private static ReadOnlyDictionary<string, PropertyInfo> GetPropertyInfosDictionary(this Type pType, bool pIsInstance)
        {
            ReadOnlyDictionary<string, PropertyInfo> lReadOnlyDictionary = null;
            try
            {
                PropertyInfo[] lPropertyInfosArray = pIsInstance ? GetPublicInstanceMemberInfos<PropertyInfo>(pType) : GetPublicStaticMemberInfos<PropertyInfo>(pType);
                // A type with no matching properties counts as an error, so the caller gets null,
                // not an empty dictionary.
                if (lPropertyInfosArray == null || lPropertyInfosArray.Length <= 0)
                    throw new Exception("Null or empty array of member infos.");

                // ToDictionary throws on duplicate names, for example a property hidden with "new"
                // in a derived class; the catch below then returns null.
                lReadOnlyDictionary = new ReadOnlyDictionary<string, PropertyInfo>(lPropertyInfosArray.Where(lPropertyInfo => lPropertyInfo != null).ToDictionary(lPropertyInfo => lPropertyInfo.Name));
            }
            catch (Exception ex)
            {
                // Logs the failure and returns null, so callers must check for null.
                FrameworkLogManager.This.PostLog(LogCategoryType.Core, LogSeverityType.Error, "Unable to get the PropertyInfos dictionary.", ex);
                lReadOnlyDictionary = null;
            }
            return lReadOnlyDictionary;
        }

        #endregion
    }
}
