using System;
using System.Globalization;
using System.Reflection;

namespace Bratatra.Framework.Core.Configuration.Reflection
{
    /// <summary>
    /// Property binder, allows to find the property info to bind to
    /// </summary>
    internal class PropertyBinder : Binder
    {
        /// <summary>
        /// Only the property's type is kept from this info; SelectProperty matches candidates on
        /// PropertyType alone, not on name or declaring type.
        /// </summary>
        private PropertyInfo _propertyInfo;
        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBinder"/> class.
        /// </summary>
        /// <param name="pPropertyInfo">The p property info.</param>
        public PropertyBinder(PropertyInfo pPropertyInfo)
        {
            // The instance is created per call in Variable, so each binder is tied to exactly one
            // member being read or written.
            _propertyInfo = pPropertyInfo;
        }

        /// <summary>
        /// When overridden in a derived class, selects a field from a list of candidates, and returns the field to be used.
        /// </summary>
        /// <param name="bindingAttr">One of the <see cref="T:System.Reflection.BindingFlags"/> bit flags.</param>
        /// <param name="match">A list of <see cref="T:System.Reflection.FieldInfo"/> objects that the binder can choose from.</param>
        /// <param name="value">The <see cref="T:System.Object"/> created by the binder; null if the binder is not responsible for creating <see cref="T:System.Object"/>.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"/> object used by the <see cref="T:System.Reflection.Binder"/>.</param>
        /// <returns>An <see cref="T:System.Reflection.MemberInfo"/> containing the property used by InvokeMember, or null, if the binder is unable to identify a property.</returns>
        /// <exception cref="T:System.Reflection.AmbiguousMatchException"><paramref name="match"/> is an empty array, or more than one property in <paramref name="match"/> matches the binding criteria, or the property to be returned implements one of the <see cref="N:System.Int16"/>, <see cref="N:System.Int32"/>, or <see cref="N:System.Int64"/> integer types.</exception>
        /// <exception cref="T:System.ArgumentNullException">All parameters are null.</exception>
        /// <exception cref="T:System.MissingFieldException"><see cref="T:System.Reflection.BindingFlags"/> is set to <see cref="F:System.Reflection.BindingFlags.SetField"/> and the field is a static field, initialonly field, or literal field.</exception>
        public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
        {
            // Field access goes through a separate binder, so this binder never picks a field;
            // returning null makes a field lookup through it find nothing.
            return null;
        }

        /// <summary>
        /// When overridden in a derived class, selects a method to be called from a list of candidates, and sets the <see cref="T:System.Object"/> array of named parameters to the parameter order in which the method expects them.
        /// </summary>
        /// <param name="bindingAttr">One of the <see cref="T:System.Reflection.BindingFlags"/> bit flags.</param>
        /// <param name="match">A list of <see cref="T:System.Reflection.MethodBase"/> objects to be considered.</param>
        /// <param name="args">The provided arguments.</param>
        /// <param name="modifiers">An array of <see cref="T:System.Reflection.ParameterModifier"/> objects that represent the attributes associated with the arguments.</param>
        /// <param name="culture">The culture for the called method.</param>
        /// <param name="names">The parameter names, used if a rearrangement of the parameters has occurred.</param>
        /// <param name="state">The state of Binder. When the overridable method completes, if args has been reordered, state must be set to whatever value is necessary for ReorderArgumentArray to restore args to its original order.</param>
        /// <returns>The method to be invoked.</returns>
        /// <exception cref="T:System.Reflection.AmbiguousMatchException"><paramref name="match"/> is an empty array, or more than one method in <paramref name="match"/> matches the binding criteria, or the method to be returned implements one of the <see cref="N:System.Int16"/>, <see cref="N:System.Int32"/>, or <see cref="N:System.Int64"/> integer types.</exception>
        /// <exception cref="T:System.ArgumentNullException">All parameters are null.</exception>
        /// <exception cref="T:System.MissingMethodException">Exactly one method must be specified in <paramref name="match"/>, and <paramref name="bindingAttr"/> must include <see cref="F:System.Reflection.BindingFlags.InvokeMethod"/>.<paramref name="args"/> is an empty array, <paramref name="match"/> must have a single method, and <paramref name="bindingAttr"/> must include either InvokeMethod, SetProperty, or CreateInstance.<paramref name="args"/> is an empty array, <paramref name="match"/> must have a single method, <paramref name="bindingAttr"/> must include either SetProperty, or DefaultValue, or SendSessionData, or TerminateDesigner, or TerminateRuntime, or SetDesignerState, or GetDesignerState.</exception>
        /// <exception cref="T:System.FormatException">Not supported for this method.</exception>
        /// <exception cref="T:System.ApplicationException"><paramref name="bindingAttr"/> contains <see cref="F:System.Reflection.BindingFlags.InvokeMethod"/>, the argument is supposed to be an enum type, but the argument type is neither a <see cref="T:System.Type"/> nor an <see cref="T:System.Object"/>.-or-<paramref name="bindingAttr"/> contains <see cref="F:System.Reflection.BindingFlags.InvokeMethod"/> and the argument is not an enum, an enum string, or an <see cref="N:System.Object"/>.-or-Bad value specified for the possible values of the enum type.</exception>
        public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state)
        {
            // No argument reordering is done, so the state handed back to ReorderArgumentArray is
            // always null.
            state = null;
            // A property setter or getter lookup reaches here with one candidate; with zero or
            // several candidates no method is chosen rather than guessing.
            if (match.Length != 1)
            {
                return null;
            }
            // The supplied args are passed through unchanged, so the value must already be of the
            // property's type.
            return match[0];
        }


        /// <summary>
        /// When overridden in a derived class, changes <paramref name="value"/> from one type to another.
        /// </summary>
        /// <param name="value">The <see cref="T:System.Object"/> to be converted.</param>
        /// <param name="type">The <see cref="T:System.Type"/> to which value is to be converted.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo"/> object used by the <see cref="T:System.Reflection.Binder"/>.</param>
        /// <returns>An object of type <see cref="T:System.Type"/>.</returns>
        /// <exception cref="T:System.InvalidCastException">The are no arguments that can be converted.-or- If an enumerated type is given, one of Int16, Int32, or Int64 could not be used for conversion.-or- An empty string was given, and the specified type is neither a string nor an object.</exception>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="value"/> is null.</exception>
        /// <exception cref="T:System.FormatException">An empty string must be converted to a numeric value.</exception>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.String"/> is not a member of the enumeration.</exception>
        public override object ChangeType(object value, System.Type type, CultureInfo culture)
        {
            // No conversion is offered; a value of the wrong type is not coerced through this
            // binder.
            return null;
        }

        /// <summary>
        /// When overridden in a derived class, reorders a list of arguments.
        /// </summary>
        /// <param name="args">The arguments to be reordered.</param>
        /// <param name="state">State information.</param>
        /// <exception cref="T:System.ArgumentNullException">Both parameters are null.</exception>
        public override void ReorderArgumentArray(ref object[] args, object state)
        {
        }

        /// <summary>
        /// When overridden in a derived class, selects a method from a list of candidates, and returns the method to be used. Types are permitted to be null when binding to parameters that are neither value nor reference types.
        /// </summary>
        /// <param name="bindingAttr">One of the <see cref="T:System.Reflection.BindingFlags"/> bit flags.</param>
        /// <param name="match">A list of <see cref="T:System.Reflection.MethodBase"/> objects that the binder can choose from.</param>
        /// <param name="types">Contains the number, order, and type of the parameters of the method to be bound.</param>
        /// <param name="modifiers">An array of <see cref="T:System.Reflection.ParameterModifier"/> objects that represent the attributes associated with the arguments.</param>
        /// <returns>An <see cref="T:System.Reflection.MemberInfo"/> containing the method used by InvokeMember, or null, if the binder is unable to identify any method.</returns>
        /// <exception cref="T:System.Reflection.AmbiguousMatchException"><paramref name="match"/> is an empty array, or more than one method in <see cref="T:System.Reflection.MethodBase"/> matches the binding criteria, or the method to be returned implements one of the <see cref="N:System.Int16"/>, <see cref="N:System.Int32"/>, or <see cref="N:System.Int64"/> integer types.</exception>
        /// <exception cref="T:System.ArgumentNullException">All the arguments are null.</exception>
        public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers)
        {
            // Method selection by parameter types is not supported; callers must rely on
            // BindToMethod.
            return null;
        }

        /// <summary>
        /// When overridden in a derived class, selects a property to be called from a list of candidates, and returns the property to be used.
        /// </summary>
        /// <param name="bindingAttr">One of the <see cref="T:System.Reflection.BindingFlags"/> bit flags.</param>
        /// <param name="match">A list of <see cref="T:System.Reflection.PropertyInfo"/> objects to be considered.</param>
        /// <param name="returnType">The <see cref="T:System.Type"/> expected to be returned.</param>
        /// <param name="indexes">Indexes to be accessed by the property.</param>
        /// <param name="modifiers">An array of <see cref="T:System.Reflection.ParameterModifier"/> objects that represent the attributes associated with the arguments.</param>
        /// <returns>An <see cref="T:System.Reflection.MemberInfo"/> containing the property used by InvokeMember, or null, if the binder is unable to identify a property.</returns>
        /// <exception cref="T:System.Reflection.AmbiguousMatchException"><paramref name="match"/> is an empty array, or more than one property in <paramref name="match"/> matches the binding criteria, or the property to be returned implements one of the <see cref="N:System.Int16"/>, <see cref="N:System.Int32"/>, or <see cref="N:System.Int64"/> integer types.</exception>
        /// <exception cref="T:System.ArgumentNullException">Both parameters are null.</exception>
        public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
        {
            // The first candidate whose type equals the bound property's type wins, so a derived
            // class hiding the property with the same type still resolves to one member.
            foreach (PropertyInfo property in match)
            {
                if (property.PropertyType == _propertyInfo.PropertyType)
                {
                    return property;
                }
            }
            // With no candidate of the same type, no property is selected and the reflection call
            // does not bind.
            return null;
        }
    }
}
