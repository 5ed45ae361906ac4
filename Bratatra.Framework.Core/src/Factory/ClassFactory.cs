/*
 * Loads an assembly from a path, rejects it unless its public key matches the executing
 * assembly's, then picks a type and creates an instance cast to T through Activator. The public
 * Create overloads differ only in how they find the type: by full name, or as the single
 * non-abstract type in the assembly that implements or derives from T. Create<TEnum> first builds
 * the file name from T's namespace through Names, so T must sit under a '.Interface' namespace.
 * Failures surface as exceptions from LoadAssembly or the private Create, never as a null result.
 */
using System;
using System.IO;
using System.Reflection;
using Bratatra.Framework.Core.Extensions;

namespace Bratatra.Framework.Core.Factory
{
    public static class ClassFactory<T> where T : class
    {
        public static T Create(string pRelativePath, string pClassFullName)
        {
            Assembly lAssembly = LoadAssembly(pRelativePath);
            // GetType returns null for an unknown name, and the private Create then throws 'not
            // loaded properly'.
            return Create(lAssembly.GetType(pClassFullName), pClassFullName, null);
        }

        public static T Create(string pRelativePath)
        {
            return Create(FindTypeThatInheritsFromT(LoadAssembly(pRelativePath)), typeof(T).Name, null);
        }

        /// <summary>
        /// A call with a single extra string argument binds to the class-name overload above, not
        /// to this params overload.
        /// </summary>
        public static T Create(string pRelativePath, params object[] pParams)
        {
            return Create(FindTypeThatInheritsFromT(LoadAssembly(pRelativePath)), typeof(T).Name, pParams);
        }

        public static T Create<TEnum>(TEnum pSettingMethod)
        {
            if (!typeof(TEnum).IsEnum)
                throw new ArgumentException("The setting method must be an Enum.");

            // The built name is used as a format string with the enum value as its only argument,
            // then loaded like any other relative path.
            return Create(string.Format(Names.GetDllName(typeof(T)), pSettingMethod));
        }

        #region private methods

        private static Assembly LoadAssembly(string pRelativePath)
        {
            string lPath = pRelativePath.Combine();
            if (!File.Exists(lPath))
                throw new FileNotFoundException(string.Format("Missing file at: {0}", lPath));

            Assembly lAssembly = Assembly.LoadFrom(lPath);

            if (lAssembly == null)
                throw new Exception(string.Format("No {0} at Path: {1}", pRelativePath, Path.GetDirectoryName((Assembly.GetExecutingAssembly()).Location)));

            if (!IsSignatureValid(lAssembly))
                throw new Exception(string.Format("Invalid signature of assembly: {0}", lAssembly));

            return lAssembly;
        }

        private static T Create(Type pType, string pTypeName, params object[] pParams)
        {
            if (pType == null)
                throw new Exception(string.Format("Type: {0} not loaded properly", pTypeName));

            // A null parameter array selects the parameterless constructor; otherwise Activator
            // picks the constructor that matches the arguments. A type that is not a T fails at
            // the cast, before the null check below.
            T lClass = pParams == null ? (T)Activator.CreateInstance(pType) : (T)Activator.CreateInstance(pType, pParams);
            if (lClass == null)
                throw new Exception(string.Format("Cannot create an instance of {0}", pTypeName));

            return lClass;
        }

        private static bool IsSignatureValid(Assembly pAssembly)
        {
            byte[] lByteArrayPassed = pAssembly.GetName().GetPublicKey();
            byte[] lByteArrayCurrent = Assembly.GetExecutingAssembly().GetName().GetPublicKey();

            // The full public keys are compared byte by byte, and a length mismatch fails before
            // any byte is read.
            if (lByteArrayPassed.Length != lByteArrayCurrent.Length)
                return false;

            for (int lByteArrayIndex = 0; lByteArrayIndex < lByteArrayPassed.Length; lByteArrayIndex++)
                if (lByteArrayPassed[lByteArrayIndex] != lByteArrayCurrent[lByteArrayIndex])
                    return false;

            return true;
        }

        private static Type FindTypeThatInheritsFromT(Assembly pAssembly)
        {
            try
            {
                // GetTypes can throw when some types fail to load; the catch below turns that into
                // null, which the private Create then reports as 'not loaded properly'.
                Type[] lTypeArray = pAssembly.GetTypes();

                int lInheritingTypeCount = 0;
                Type lType = null;

                foreach (Type lTypeToCheck in lTypeArray)
                {
                    if (!lTypeToCheck.IsAbstract && InheritFromType(lTypeToCheck))
                    {
                        lInheritingTypeCount++;
                        lType = lTypeToCheck;
                    }
                }

                // Abstract classes and interfaces cannot be created, so they are not counted. Two
                // matching types make the choice ambiguous, so it throws; that throw is caught
                // below and also ends as null.
                if (lInheritingTypeCount > 1)
                    throw new Exception(string.Format("Interface: {0} is inherited by more than once class in assembly {1}", typeof(T).Name, pAssembly));

                if (lInheritingTypeCount == 0)
                    return null;

                return lType;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool InheritFromType(Type pType)
        {
            if (typeof(T).IsInterface)
                return pType.GetInterface(typeof(T).FullName) != null;

            // For a class T, this walks the base chain and stops at object, so only strict
            // subclasses match: with C : B : A and T = A, C's base B fails, then B's base A
            // matches. A type equal to T itself returns false.
            while (pType.BaseType != null && pType.BaseType != typeof(object))
            {
                if (pType.BaseType == typeof(T))
                    return true;
                pType = pType.BaseType;
            }
            return false;
        }

        #endregion
    }
}
