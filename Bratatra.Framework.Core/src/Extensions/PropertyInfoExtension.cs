using System;
using System.Reflection;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="PropertyInfo"/> class.
    /// </summary>
    public static class PropertyInfoExtension
    {
        /// <summary>
        /// Gets the value of public instance property by reflection.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectInstance">The object instance to get its property.</param>
        /// <returns>The value of the public instance property.</returns>
        public static TResult GetValuePublicInstance<TResult>(this PropertyInfo pPropertyInfo, object pObjectInstance)
        {
            // For a non-indexed property the binding flags are passed on to the getter call and do
            // not choose the property.
            return GetValue<TResult>(pPropertyInfo, pObjectInstance, BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Gets the value of public static property by reflection.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <returns>The value of the public static property.</returns>
        public static TResult GetValuePublicStatic<TResult>(this PropertyInfo pPropertyInfo)
        {
            // A null instance is valid only for a static property; otherwise the call throws
            // TargetException.
            return GetValue<TResult>(pPropertyInfo, null, BindingFlags.Static | BindingFlags.Public);
        }

        /// <summary>
        /// Gets the value of protected instance property by reflection.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectInstance">The object instance to get its property.</param>
        /// <returns>The value of the protected instance property.</returns>
        public static TResult GetValueProtectedInstance<TResult>(this PropertyInfo pPropertyInfo, object pObjectInstance)
        {
            // Public is kept next to NonPublic so that this variant also reads a public property.
            return GetValue<TResult>(pPropertyInfo, pObjectInstance, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Gets the value of protected static property by reflection.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <returns>The value of the protected static property.</returns>
        public static TResult GetValueProtectedStatic<TResult>(this PropertyInfo pPropertyInfo)
        {
            return GetValue<TResult>(pPropertyInfo, null, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Gets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectInstance">The object instance to get its property.</param>
        /// <param name="pBindingFlags">The <see cref="BindingFlags"/> of the property.</param>
        /// <returns>A <see cref="TResult"/>.</returns>
        private static TResult GetValue<TResult>(this PropertyInfo pPropertyInfo, object pObjectInstance, BindingFlags pBindingFlags)
        {
            if (pPropertyInfo == null) throw new ArgumentException("Null property info.");
            // A null value cast to a value-type TResult throws NullReferenceException; a value of
            // another type throws InvalidCastException.
            return (TResult)pPropertyInfo.GetValue(pObjectInstance, pBindingFlags, null, null, null);
        }

        /// <summary>
        /// Sets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectInstance">The object instance to get its property.</param>
        /// <param name="pValue">The value to set.</param>
        public static void SetValuePublicInstance(this PropertyInfo pPropertyInfo, object pObjectInstance, object pValue)
        {
            SetValue(pPropertyInfo, pObjectInstance, pValue, BindingFlags.Instance | BindingFlags.Public);
        }

        /// <summary>
        /// Sets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pValue">The value to set.</param>
        public static void SetValuePublicStatic(this PropertyInfo pPropertyInfo, object pValue)
        {
            // A null target is valid only for a static property.
            SetValue(pPropertyInfo, null, pValue, BindingFlags.Static | BindingFlags.Public);
        }

        /// <summary>
        /// Sets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectInstance">The object instance to get its property.</param>
        /// <param name="pValue">The value to set.</param>
        public static void SetValueProtectedInstance(this PropertyInfo pPropertyInfo, object pObjectInstance, object pValue)
        {
            // Public is kept next to NonPublic so that this variant also writes a public property.
            SetValue(pPropertyInfo, pObjectInstance, pValue, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Sets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pValue">The value to set.</param>
        public static void SetValueProtectedStatic(this PropertyInfo pPropertyInfo, object pValue)
        {
            SetValue(pPropertyInfo, null, pValue, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Sets the value indicated by the specified <see cref="PropertyInfo"/>.
        /// </summary>
        /// <param name="pPropertyInfo">The <see cref="PropertyInfo"/>.</param>
        /// <param name="pObjectToInvoke">The object instance to get its property.</param>
        /// <param name="pValue">The value to set.</param>
        /// <param name="pBindingFlags">The <see cref="BindingFlags"/> of the property.</param>
        private static void SetValue(this PropertyInfo pPropertyInfo, object pObjectToInvoke, object pValue, BindingFlags pBindingFlags)
        {
            if (pPropertyInfo == null) throw new ArgumentException("Null property info.");
            // The index argument is null, so this works only for a non-indexed property; a value
            // of the wrong type throws ArgumentException.
            pPropertyInfo.SetValue(pObjectToInvoke, pValue, pBindingFlags, null, null, null);
        }
    }
}
