using System;
using System.Globalization;
using System.Reflection;

namespace Bratatra.Framework.Core.Configuration.Reflection
{
    /// <summary>
    /// Binds a reflection call to the one field it was made for: the candidate of the same type,
    /// which settles a field hidden with new in a derived class. No conversion is done.
    /// </summary>
    internal class FieldBinder : Binder
    {
        private FieldInfo _fieldInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldBinder"/> class.
        /// </summary>
        /// <param name="pFieldInfo">The field to bind to.</param>
        public FieldBinder(FieldInfo pFieldInfo)
        {
            _fieldInfo = pFieldInfo;
        }

        public override FieldInfo BindToField(BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture)
        {
            foreach (FieldInfo field in match)
            {
                if (field.FieldType == _fieldInfo.FieldType)
                {
                    return field;
                }
            }
            return null;
        }

        public override MethodBase BindToMethod(BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state)
        {
            state = null;
            return null;
        }

        public override object ChangeType(object value, Type type, CultureInfo culture)
        {
            return null;
        }

        public override void ReorderArgumentArray(ref object[] args, object state)
        {
        }

        public override MethodBase SelectMethod(BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers)
        {
            return null;
        }

        public override PropertyInfo SelectProperty(BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers)
        {
            return null;
        }
    }
}
