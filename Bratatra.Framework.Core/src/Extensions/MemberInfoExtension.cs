using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// MemberInfo extension class.
    /// </summary>
    public static class MemberInfoExtension
    {
        /// <summary>
        /// Determines if the MemberInfo is a PropertyInfo.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>
        /// 	<c>True</c> if the MemberInfo is a PropertyInfo; otherwise <c>false</c>.
        /// </returns>
        public static bool IsProperty(this MemberInfo pMemberInfo)
        {
            return pMemberInfo.IsMemberType(MemberTypes.Property);
        }

        /// <summary>
        /// Determines if the MemberInfo is a MethodInfo.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>
        /// 	<c>True</c> if the MemberInfo is a MethodInfo; otherwise <c>false</c>.
        /// </returns>
        public static bool IsMethod(this MemberInfo pMemberInfo)
        {
            return pMemberInfo.IsMemberType(MemberTypes.Method);
        }

        /// <summary>
        /// Determines if the MemberInfo is a FieldInfo.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>
        /// 	<c>True</c> if the MemberInfo is a FieldInfo; otherwise <c>false</c>.
        /// </returns>
        public static bool IsField(this MemberInfo pMemberInfo)
        {
            return pMemberInfo.IsMemberType(MemberTypes.Field);
        }

        /// <summary>
        /// Determines if the MemberInfo is a EventInfo.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>
        /// 	<c>True</c> if the MemberInfo is a EventInfo; otherwise <c>false</c>.
        /// </returns>
        public static bool IsEvent(this MemberInfo pMemberInfo)
        {
            return pMemberInfo.IsMemberType(MemberTypes.Event);
        }

        /// <summary>
        /// Determines if the MemberInfo is a ConstructorInfo.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>
        /// 	<c>True</c> if the MemberInfo is a ConstructorInfo; otherwise <c>false</c>.
        /// </returns>
        public static bool IsConstructor(this MemberInfo pMemberInfo)
        {
            return pMemberInfo.IsMemberType(MemberTypes.Constructor);
        }

        /// <summary>
        /// Determines if the MemberInfo is the same MemberInfo type.
        /// </summary>
        /// <param name="pMemberInfo">The member info.</param>
        /// <param name="pMemberTypes">The member types.</param>
        /// <returns>True if the MemberInfo is the same member types.</returns>
        private static bool IsMemberType(this MemberInfo pMemberInfo, MemberTypes pMemberTypes)
        {
            // A null member throws ArgumentException, not ArgumentNullException, for all the Is*
            // helpers.
            if (pMemberInfo == null)
            {
                throw new ArgumentException("Null member info.");
            }

            return pMemberInfo.MemberType == pMemberTypes;
        }

        /// <summary>
        /// Converts a MemberInfo to another MemberInfo type.
        /// </summary>
        /// <typeparam name="TInfo">The new MemberInfo type.</typeparam>
        /// <param name="pMemberInfo">The member info.</param>
        /// <returns>An instance of the MemberInfo of type TInfo; otherwise <c>Default(TInfo)</c> if the MemberInfo could not be cast.</returns>
        public static TInfo ConvertTo<TInfo>(this MemberInfo pMemberInfo) where TInfo : MemberInfo
        {
            if (pMemberInfo == null)
            {
                throw new ArgumentException("Null member info.");
            }

            // For the five known info types, MemberType is checked before casting, so a mismatch
            // returns null instead of relying on the cast alone.
            if (typeof(TInfo) == typeof(MethodInfo))
            {
                if (pMemberInfo.IsMethod())
                {
                    return pMemberInfo as TInfo;
                }
                return default(TInfo);
            }

            if (typeof(TInfo) == typeof(PropertyInfo))
            {
                if (pMemberInfo.IsProperty())
                {
                    return pMemberInfo as TInfo;
                }
                return default(TInfo);
            }

            if (typeof(TInfo) == typeof(FieldInfo))
            {
                if (pMemberInfo.IsField())
                {
                    return pMemberInfo as TInfo;
                }
                return default(TInfo);
            }

            if (typeof(TInfo) == typeof(EventInfo))
            {
                if (pMemberInfo.IsEvent())
                {
                    return pMemberInfo as TInfo;
                }

                return default(TInfo);
            }

            if (typeof(TInfo) == typeof(ConstructorInfo))
            {
                if (pMemberInfo.IsConstructor())
                {
                    return pMemberInfo as TInfo;
                }

                return default(TInfo);
            }

            // Any other TInfo falls back to a plain cast. MethodBase, for example, accepts both
            // methods and constructors.
            return pMemberInfo as TInfo;
        }

        /// <summary>
        /// Gets MemberInfos of a specific type TInfo from the MemberInfo[].
        /// </summary>
        /// <typeparam name="TInfo">Elements of the resulting array.</typeparam>
        /// <param name="pMemberInfos">An array of MemberInfos to convert to TInfo member.</param>
        /// <returns>An array of all TInfos present in the resulting pMemberInfos.</returns>
        public static TInfo[] GetMemberInfos<TInfo>(this MemberInfo[] pMemberInfos) where TInfo : MemberInfo
        {
            // A null or empty array throws rather than returning an empty result.
            if (pMemberInfos == null || pMemberInfos.Length <= 0)
            {
                throw new ArgumentException("Null or empty member infos.");
            }

            List<TInfo> memberInfos = new List<TInfo>();
            foreach (MemberInfo memberInfo in pMemberInfos)
            {
                // Null entries are skipped instead of throwing inside ConvertTo.
                if (memberInfo == null)
                {
                    continue;
                }

                TInfo newMemberInfo = memberInfo.ConvertTo<TInfo>();
                // Members of another kind convert to null and are left out, so the result may be
                // shorter than the input or empty.
                if (newMemberInfo != null)
                {
                    memberInfos.Add(newMemberInfo);
                }
            }

            return memberInfos.ToArray();
        }
    }
}
