/*
 * Derives the assembly file-name pattern for an interface type by cutting its full name at the
 * last '.Interface' and appending a format key and '.dll'.
 */
using System;
using System.Reflection;

namespace Bratatra.Framework.Core.Factory
{
    [Obfuscation(Exclude = true)]
    internal static class Names
    {
        const string InterfaceExtension = ".Interface";

        public static string GetDllName(Type pType)
        {
            if (pType == null)
                return null;

            string lString = pType.FullName;
            int lInterfaceLastIndex = lString.LastIndexOf(InterfaceExtension);
            if (lInterfaceLastIndex == -1)
                throw new ArgumentException("The assembly name doesn't end with '.Interface'");

            // For 'A.Log.Interface.ILog' the cut keeps 'A.Log'.
            return lString.Remove(lInterfaceLastIndex) + "." + Constants.Keys.String.StringFormatZero + ".dll";
        }
    }
}
