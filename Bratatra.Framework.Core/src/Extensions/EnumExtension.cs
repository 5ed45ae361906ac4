using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Bratatra.Framework.Core.Extensions
{
    /// <summary>
    /// Extension methods for <see cref="Enum"/> class.
    /// Supports flags enumerations.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// The separator Enum.ToString puts between flag names, so "Read, Write" splits back into
        /// its names.
        /// </summary>
        private const string NextField = ", ";

        /// <summary>
        /// Returns an indication whether a constant with a specified value exists in a specified enumeration: is flags enum compliant.
        /// </summary>
        /// <param name="pType">An enumeration type.</param>
        /// <param name="pValue">The value or name of a constant in enumType.</param>
        /// <returns>true if a constant in value enumType has a value equal to value; otherwise, false.</returns>
        public static bool IsDefined(Type pType, object pValue)
        {
            // "0" is accepted for any flags enum, even one with no zero member.
            if (IsFlagsEnum(pType) && pValue is string && (string)pValue == "0") return true;

            // A value that is not a string, or a single name without a comma, goes straight to
            // Enum.IsDefined.
            if (!(pValue is string) || !((string)pValue).Contains(","))
                return Enum.IsDefined(pType, pValue);

            // The string splits only on comma followed by space, so "A,B" stays one token and
            // fails the lookup below.
            string[] lStrings = Split((string)pValue);

            foreach (string lString in lStrings)
                if (!Enum.IsDefined(pType, lString)) return false;

            return true;
        }

        /// <summary>
        /// Returns an indication wether an enum type is a flags enum type.
        /// </summary>
        /// <param name="pType">The enum type to test.</param>
        /// <returns>true if the specified type is a flags enum; otherwise, false.</returns>
        public static bool IsFlagsEnum(Type pType)
        {
            return pType != null && pType.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0;
        }

        /// <summary>
        /// Splits the specified <see cref="string"/> and extracts a non-empty-entries array.
        /// </summary>
        /// <param name="pValueString">The flags string value to split into enum strings array.</param>
        /// <returns>The non-empty-entries array corresponding to the specified flags enum value.</returns>
        public static string[] Split(string pValueString)
        {
            return pValueString.Split(new[] { NextField }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Append a flags string value to a string builder object.
        /// </summary>
        /// <param name="pStringBuilder">The string builder onto which append the flag string value.</param>
        /// <param name="pString">The flags string value to append.</param>
        public static void Append(StringBuilder pStringBuilder, string pString)
        {
            // The separator is added only when the builder already holds text, so the first name
            // has none before it.
            pStringBuilder.Append(pStringBuilder.Length == 0 ? pString : NextField + pString);
        }

        /// <summary>
        /// Gets the name of the constant in the enumeration that has the specified value.
        /// </summary>
        /// <typeparam name="tEnumType">The type of the enumeration to get the name of the constant with the specified value.</typeparam>
        /// <param name="pEnumObject">The value of a particular constant in enumType.</param>
        /// <returns>A string containing the name of the enumerated constant in enumType whose value is value.</returns>
        public static string GetName<tEnumType>(object pEnumObject)
        {
            return Enum.GetName(typeof(tEnumType), pEnumObject);
        }

        /// <summary>
        /// Retrieves an array of the names of the constants in a specified enumeration.
        /// </summary>
        /// <typeparam name="tEnumType">An enumeration type.</typeparam>
        /// <returns>A string array of the names of the constants in enumType</returns>
        public static string[] GetNames<tEnumType>()
        {
            return Enum.GetNames(typeof(tEnumType));
        }

        /// <summary>
        /// Converts the specified <see cref="string"/> representation of the name or numeric value of one or more enumerated 
        /// constants to an equivalent flags enumerated object.
        /// </summary>
        /// <typeparam name="tEnumToParse">A flags enumeration type.</typeparam>
        /// <param name="pObjectToParse">The object to parse.</param>
        /// <returns>An object of type enumType whose value is represented by pObjectToParse.</returns>
        public static tEnumToParse Parse<tEnumToParse>(object pObjectToParse)
        {
            string lObjectToParseAsString = pObjectToParse as string;
            // Non-string input, including a boxed enum value, returns default without parsing.
            if (string.IsNullOrEmpty(lObjectToParseAsString)) return default(tEnumToParse);

            // Throws ArgumentException for an unknown name and is case sensitive.
            object lResult = Enum.Parse(typeof(tEnumToParse), lObjectToParseAsString);

            return lResult == null ? default(tEnumToParse) : (tEnumToParse)lResult;
        }

        /// <summary>
        /// Retrieves the list of members of the specified <see cref="Enum"/>.
        /// </summary>
        /// <typeparam name="tEnumType">A flags enumeration type.</typeparam>
        /// <returns>The list of members</returns>
        public static List<tEnumType> GetMembers<tEnumType>()
        {
            // Get names of enum objects.
            string[] lMemberNames = GetNames<tEnumType>();
            if (lMemberNames == null || lMemberNames.Length <= 0) return null;

            // Each name is parsed back to its value, so aliases that share a value appear more
            // than once.
            return new List<tEnumType>((from lName in lMemberNames select Parse<tEnumType>(lName)));
        }
    }
}
