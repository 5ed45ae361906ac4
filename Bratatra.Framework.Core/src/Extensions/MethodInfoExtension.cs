using System;
using System.Linq;
using System.Reflection;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension helpers that invoke a method by reflection and pick one overload by name and by
    /// the runtime types of the arguments.
    /// </summary>
    public static class MethodInfoExtension
    {
        /// <summary>
        /// Invoke a method by reflection.
        /// </summary>
        /// <param name="pMethodInfo">The <see cref="MethodInfo"/>.</param>
        /// <param name="pObjectToInvoke">The object instance to invoke.</param>
        /// <param name="pParameters">The parameter to use for the method invokation.</param>
        /// <returns>The invokation result.</returns>
        public static TResult InvokePublicInstance<TResult>(this MethodInfo pMethodInfo, object pObjectToInvoke, object[] pParameters)
        {
            // For a MethodInfo the binding flags do not select the member; they are passed on to
            // the invoke call, and the public and protected variants differ only in those flags.
            return Invoke<TResult>(pMethodInfo, pObjectToInvoke, BindingFlags.Instance | BindingFlags.Public, pParameters);
        }

        /// <summary>
        /// Invoke a method by reflection.
        /// </summary>
        /// <param name="pMethodInfo">The <see cref="MethodInfo"/>.</param>
        /// <param name="pParameters">The parameter to use for the method invokation.</param>
        /// <returns>The invokation result.</returns>
        public static TResult InvokePublicStatic<TResult>(this MethodInfo pMethodInfo, object[] pParameters)
        {
            // A null target means the method must be static, or the invoke call throws.
            return Invoke<TResult>(pMethodInfo, null, BindingFlags.Static | BindingFlags.Public, pParameters);
        }

        /// <summary>
        /// Invoke a method by reflection.
        /// </summary>
        /// <param name="pMethodInfo">The <see cref="MethodInfo"/>.</param>
        /// <param name="pObjectToInvoke">The object instance to invoke.</param>
        /// <param name="pParameters">The parameter to use for the method invokation.</param>
        /// <returns>The invokation result.</returns>
        public static TResult InvokeProtectedInstance<TResult>(this MethodInfo pMethodInfo, object pObjectToInvoke, object[] pParameters)
        {
            // Public is kept next to NonPublic so that this variant also accepts a public method.
            return Invoke<TResult>(pMethodInfo, pObjectToInvoke, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, pParameters);
        }

        /// <summary>
        /// Invoke a method by reflection.
        /// </summary>
        /// <param name="pMethodInfo">The <see cref="MethodInfo"/>.</param>
        /// <param name="pParameters">The parameter to use for the method invokation.</param>
        /// <returns>The invokation result.</returns>
        public static TResult InvokeProtectedStatic<TResult>(this MethodInfo pMethodInfo, object[] pParameters)
        {
            return Invoke<TResult>(pMethodInfo, null, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, pParameters);
        }

        /// <summary>
        /// Invoke a method by reflection.
        /// </summary>
        /// <param name="pMethodInfo">The <see cref="MethodInfo"/>.</param>
        /// <param name="pObjectToInvoke">The object instance to invoke.</param>
        /// <param name="pBindingFlags">The <see cref="BindingFlags"/> of the property.</param>
        /// <param name="pParameters">The parameter to use for the method invokation.</param>
        /// <returns>The invokation result.</returns>
        private static TResult Invoke<TResult>(this MethodInfo pMethodInfo, object pObjectToInvoke, BindingFlags pBindingFlags, object[] pParameters)
        {
            // A null MethodInfo raises ArgumentException, not ArgumentNullException, here and in
            // every other guard in these files.
            if (pMethodInfo == null) throw new ArgumentException("Null method info.");
            // A method returning void yields null, which casts to a reference TResult as null but
            // throws for a value-type TResult; a mismatched return type throws
            // InvalidCastException.
            return (TResult)pMethodInfo.Invoke(pObjectToInvoke, pBindingFlags | BindingFlags.InvokeMethod, null, pParameters, null);
        }

        /// <summary>
        /// Identifies method into a list of <see cref="MethodInfo"/> according to his name and a list of parameters to use.
        /// </summary>
        /// <param name="pMethodInfos">The list of method infos.</param>
        /// <param name="pMethodName">The method name to search in the list of method infos.</param>
        /// <param name="pParameters">The list of parameters to use when invoking the method.</param>
        /// <returns>The method info matching the criterias or null if not found.</returns>
        public static MethodInfo GetMethodInfoFromNameAndParameters(this MethodInfo[] pMethodInfos, string pMethodName, params object[] pParameters)
        {
            if (pMethodInfos == null) throw new ArgumentException("Null array of method infos.");

            // An empty array returns null before the name is checked, so a null or empty name is
            // accepted when there are no candidates.
            if (pMethodInfos.Length <= 0) return null;

            if (string.IsNullOrEmpty(pMethodName)) throw new ArgumentException("Null or empty method name.");
            // Names are compared with ordinal equality, so the match is case sensitive; null
            // entries in the array are skipped.
            MethodInfo[] lMethodInfosFromName = (from lMethodInfo in pMethodInfos where lMethodInfo != null && lMethodInfo.Name == pMethodName select lMethodInfo).ToArray();
            if (lMethodInfosFromName == null || lMethodInfosFromName.Length <= 0) return null;
            // A single name match is returned without checking the parameters, so it can be
            // returned even when the arguments do not fit.
            if (lMethodInfosFromName.Length == 1) return lMethodInfosFromName[0];

            foreach (MethodInfo lMethodInfoFromName in lMethodInfosFromName)
            {
                if (lMethodInfoFromName == null) continue;
                Type[] lParameterTypes = GetParameterTypes(lMethodInfoFromName);
                // A parameterless overload matches a null or empty argument list, whichever of the
                // two the caller passes.
                if ((lParameterTypes == null || lParameterTypes.Length <= 0) && (pParameters == null || pParameters.Length <= 0))
                    return lMethodInfoFromName;

                if (lParameterTypes == null || pParameters == null || lParameterTypes.Length != pParameters.Length) continue;

                for (int lIterator = 0, lMaximum = pParameters.Length; lIterator < lMaximum; lIterator++)
                {
                    object lParameter = pParameters[lIterator];
                    // The runtime type must equal the declared type exactly: an int argument does
                    // not match a long or object parameter, and a null argument never matches
                    // because its type is taken as null.
                    Type lParameterType = lParameter == null ? null : lParameter.GetType();
                    if (lParameterType != lParameterTypes[lIterator]) break;
                    // Returns once the last argument has matched; the first overload that matches
                    // wins, in array order.
                    if (lIterator == lMaximum - 1) return lMethodInfoFromName;
                }
            }

            return null;
        }

        /// <summary>
        /// Identifies parameter tyes associated to a <see cref="MethodInfo"/> instance.
        /// </summary>
        /// <param name="pMethodInfo">The specified <see cref="MethodInfo"/> instance.</param>
        /// <returns>The parameter types if the specified <see cref="MethodInfo"/> instance.</returns>
        public static Type[] GetParameterTypes(this MethodInfo pMethodInfo)
        {
            if (pMethodInfo == null) throw new ArgumentException("Null method info.");

            ParameterInfo[] lParameterInfos = pMethodInfo.GetParameters();
            // Returns an empty array, never null, so callers can read Length directly.
            if (lParameterInfos == null || lParameterInfos.Length <= 0) return new Type[0];

            return new System.Collections.Generic.List<Type>((from lParameterInfo in lParameterInfos where lParameterInfo != null select lParameterInfo.ParameterType)).ToArray();
        }
    }
}
