using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Bratatra.Framework.Core.Configuration.Reflection;
using Bratatra.Framework.Core.Extensions;
using Bratatra.Framework.Core.Log.Interface;

namespace Bratatra.Framework.Core.Configuration
{
    /// <summary>
    /// Wrapper for FieldInfo and PropertyInfo members
    /// </summary>
    internal class Variable
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="Variable"/> is supports being expanded/collapsed. 
        /// </summary>
        public bool Collapsible { get { return IsStruct || IsArray; } }
        /// <summary>
        /// Only meaningful for structs and arrays; for other types IsExpanded reports true
        /// regardless of this flag.
        /// </summary>
        private bool _isExpanded;
        /// <summary>
        /// Gets a value indicating whether this <see cref="Variable"/> is expanded.
        /// </summary>
        public bool IsExpanded { get { return !Collapsible || _isExpanded; } }
 
        /// <summary>
        /// Gets the name of the label.
        /// </summary>
        public string LabelName
        {
            // For a plain member the label is the last dotted segment, e.g. "Struct.Field" gives
            // "Field".
            get
            {
                // Array element paths end with "]" and need the index chain kept as the label.
                if (!Path.EndsWith("]"))
                    return Path.Substring(Path.LastIndexOf('.') + 1);
                
                //is an array: Path = "Struct.Array[0][1][345]"
                int firstIndex = Path.LastIndexOf('[');
                // Walks back over consecutive index groups so nested arrays keep every index:
                // "Struct.Array[0][1][345]" gives "[0][1][345]".
                while (firstIndex > 0 && Path[firstIndex - 1] == ']')
                {
                    // Searching in the prefix skips the '[' already found, moving to the previous
                    // index group.
                    string arrayOfArray = Path.Substring(0, firstIndex);
                    firstIndex = arrayOfArray.LastIndexOf('[');
                }
                // The label starts at the first '[' of the trailing index chain.
                return Path.Substring(firstIndex);
            }
        }

        /// <summary>
        /// Gets or sets the b assembly settings.
        /// </summary>
        /// <value>The b assembly settings.</value>
        public AssemblySettings AssemblySetting { get; private set; }
        /// <summary>
        /// Gets or sets the value of the parent Variable
        /// </summary>
        /// <value>The b parent.</value>
        public Variable Parent { get; private set; }
        /// <summary>
        /// Gets or sets the full path
        /// </summary>
        /// <value>The b path.</value>
        public string Path { get; private set; }
        /// <summary>
        /// Gets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment
        {
            get 
            {
                if (_settingsAttribute != null)
                    return _settingsAttribute.Comment;

                // Variables without a SettingAttribute, such as struct members found by
                // AllStructVariables or array elements, have no comment.
                return string.Empty;
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="Variable"/> is readonly.
        /// </summary>
        public bool ReadOnly { get { return (_settingsAttribute != null) && _settingsAttribute.ReadOnly; } }

        //don't cache, as some parent of this node can be replace at anytime
        /// <summary>
        /// Gets or sets the name of this instance
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            // Read each time rather than cached, because a parent node can be replaced at any
            // time.
            get 
            {
                if (_fieldInfo != null)
                    return _fieldInfo.Name;

                if (_propertyInfo != null)
                    return _propertyInfo.Name;

                // Array elements have neither a field nor a property, so they have no name.
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a struct.
        /// </summary>
        /// <value><c>true</c> if this instance is a struct; otherwise, <c>false</c>.</value>
        public bool IsStruct
        {
            get { return IsAStruct(Type); }
        }

        /// <summary>
        /// Determines whether the specified p type is a struct.
        /// </summary>
        /// <param name="pType">Type of the p.</param>
        /// <returns>
        /// 	<c>true</c> if the specified p type is a struct; otherwise, <c>false</c>.
        /// </returns>
        private bool IsAStruct(Type pType)
        {
            // Primitives, enums, decimals and dates are value types too, so they are excluded to
            // leave only user structs as expandable.
            return pType.IsValueType && !pType.IsPrimitive && !pType.IsEnum && pType != typeof(decimal) && pType != typeof(DateTime);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is an array.
        /// </summary>
        /// <value><c>true</c> if this instance is an array; otherwise, <c>false</c>.</value>
        public bool IsArray { get { return Type.IsArray; } }

        /// <summary>
        /// Gets or sets the value at start
        /// </summary>
        /// <value>The default value.</value>
        public object DefaultValue { get; private set; }

        /// <summary>
        /// The setter lets the member be swapped after construction; Name, Type and Value follow
        /// the new member immediately.
        /// </summary>
        private PropertyInfo _propertyInfo;
        /// <summary>
        /// Sets the PropertyInfo.
        /// </summary>
        /// <value>The property info.</value>
        public PropertyInfo PropertyInfo { set { _propertyInfo = value; } }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <value>The value.</value>
        public object Value 
        {
            // Child variables of a struct or array hold their own copy; only top-level variables
            // read the static member live.
            get
            {
                // Any variable with a parent returns its cached value even if it wraps a field or
                // property.
                if (Parent != null)
                    return _value;

                // Top-level members are static, so no target is passed; the binder restricts the
                // match to the wrapped property's type.
                if (_propertyInfo != null)
                    return _classType.InvokeMember(_propertyInfo.Name,
                                                   BindingFlags.Static |
                                                   BindingFlags.Public |
                                                   BindingFlags.NonPublic |
                                                   BindingFlags.GetProperty,
                                                   new Reflection.PropertyBinder(_propertyInfo), 
                                                   null, null);

                if (_fieldInfo != null)
                    return _classType.InvokeMember(_fieldInfo.Name,
                                                   BindingFlags.Static |
                                                   BindingFlags.Public |
                                                   BindingFlags.NonPublic |
                                                   BindingFlags.GetField,
                                                   new FieldBinder(_fieldInfo), 
                                                   null, null);
                
                // Reached only when neither a field nor a property is set.
                return _value;
            }
            // Errors from the reflection call are logged, not thrown, so a failed assignment
            // leaves the old value in place.
            set
            {
                try
                {
                    // A null assignment is ignored entirely; a value can never be cleared to null
                    // through this setter.
                    if (value == null)
                    {
                        return;
                    }

                    // Child values are stored locally only; writing back into the parent struct or
                    // array is left to the caller.
                    if (Parent != null)
                    {
                        _value = value;
                        return;
                    }

                    if (_propertyInfo != null)
                        _classType.InvokeMember(_propertyInfo.Name,
                                                BindingFlags.Static |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic |
                                                BindingFlags.SetProperty,
                                                new Reflection.PropertyBinder(_propertyInfo), 
                                                null, new [] { value });
                    else if (_fieldInfo != null)
                        _classType.InvokeMember(_fieldInfo.Name,
                                                BindingFlags.Static |
                                                BindingFlags.Public |
                                                BindingFlags.NonPublic |
                                                BindingFlags.SetField,
                                                new FieldBinder(_fieldInfo), 
                                                null, new [] { value });
                    else
                        _value = value;

                }
                catch (Exception pException)
                {
                    FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error, "SetValue", pException);
                }
            }
        }

        /// <summary>
        /// Holds a pending edit from the user interface; null means no edit differs from the
        /// current value.
        /// </summary>
        private object _userInterfaceValue;
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <value>The value.</value>
        public object UserInterfaceValue 
        {
            // Shows the pending edit when there is one, otherwise the live value.
            get
            {
                if (_userInterfaceValue != null)
                    return _userInterfaceValue;

                return Value;
            }
            // An edit equal to the current value clears the pending edit, so unchanged fields are
            // not reported as modified.
            set
            {
                // Value must not be null here, because Equals is called on it.
                if (!(IsArray))
                    _userInterfaceValue = !Value.Equals(value) ? value : null;
                else
                {
                    if (value == null)
                        _userInterfaceValue = null;
                    else
                    {
                        Array userInterfaceValue = value as Array;
                        // Arrays are compared against the pending edit when one exists, otherwise
                        // against the live value.
                        Array currentValue = _userInterfaceValue == null ? Value as Array : _userInterfaceValue as Array;
                        // A length change always counts as an edit.
                        if (currentValue == null || userInterfaceValue.Length != currentValue.Length)
                            _userInterfaceValue = value;
                        else
                        {
                            // With equal length the edit is kept only if some element differs, but
                            // a matching array leaves any earlier pending edit as it was.
                            for (int i = 0; i < userInterfaceValue.Length; i++)
                            {
                                // A null element is treated as a change even when the current
                                // element is also null.
                                if (userInterfaceValue.GetValue(i) == null || !userInterfaceValue.GetValue(i).Equals(currentValue.GetValue(i)))
                                {
                                    _userInterfaceValue = value;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// For arrays, an array of expansion states in which slot 0 is the array itself and slot
        /// i+1 is element i.
        /// </summary>
        private object _userInterfaceExpanded;
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <value>The value.</value>
        public object UserInterfaceExpanded 
        {
            // Non-array variables report the IsExpanded flag instead of the stored object.
            get 
            {
                if (IsArray)
                    return _userInterfaceExpanded;

                return IsExpanded;
            }
            set
            {
                _userInterfaceExpanded = value;
            }
        }

        private FieldInfo _fieldInfo;
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public Type Type
        {
            // Array elements have neither member info, so their type is the element type stored in
            // _classType.
            get
            {
                if (_fieldInfo != null)
                    return _fieldInfo.FieldType;
                if (_propertyInfo != null)
                    return _propertyInfo.PropertyType;

                return _classType;
            }
        }

        /// <summary>
        /// Gets or sets the key
        /// </summary>
        /// <value>The key.</value>
        public string Key { get { return Path; } }
        /// <summary>
        /// For a top-level variable, the static class that declares the member; for a child, the
        /// parent's type or element type.
        /// </summary>
        private Type _classType;
        private SettingAttribute _settingsAttribute;
        private object _value;

        /// <summary>
        /// Gets a value indicating whether this instance is config scope.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is config scope; otherwise, <c>false</c>.
        /// </value>
        public bool IsConfigScope { get { return Path.EndsWith(".ConfigScope"); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="pAssemblySetting">The p assembly setting.</param>
        /// <param name="pFieldInfo">The p field info.</param>
        /// <param name="pType">Type of the p.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        public Variable(AssemblySettings pAssemblySetting, FieldInfo pFieldInfo, Type pType, SettingAttribute pSettingsAttribute)
        {
            // The field is set before InitSettingsAttribute because Init reads Type and Value,
            // which depend on it.
            _fieldInfo = pFieldInfo;
            InitSettingsAttribute(pAssemblySetting, pType, pSettingsAttribute);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class.
        /// </summary>
        /// <param name="pAssemblySetting">The p assembly setting.</param>
        /// <param name="pPropertyInfo">The p property info.</param>
        /// <param name="pType">Type of the p.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        public Variable(AssemblySettings pAssemblySetting, PropertyInfo pPropertyInfo, Type pType, SettingAttribute pSettingsAttribute)
        {
            _propertyInfo = pPropertyInfo;
            InitSettingsAttribute(pAssemblySetting, pType, pSettingsAttribute);
        }

        /// <summary>
        /// Inits the settings attribute.
        /// </summary>
        /// <param name="pAssemblySetting">The p assembly setting.</param>
        /// <param name="pType">Type of the p.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        private void InitSettingsAttribute(AssemblySettings pAssemblySetting, Type pType, SettingAttribute pSettingsAttribute)
        {
            _settingsAttribute = pSettingsAttribute;
            // Top-level variables have no parent, and the configuration key comes from the
            // attribute's Path.
            Init(null, pSettingsAttribute.Path, pAssemblySetting, pType);
        }

        /// <summary>
        /// Init the content of the Variable
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        /// <param name="pPath">The p path.</param>
        /// <param name="pAssemblySetting">The p assembly setting.</param>
        /// <param name="pType">Type of the p.</param>
        private void Init( Variable pParent, string pPath, AssemblySettings pAssemblySetting, Type pType)
        {
            // Fields are assigned before reading Value, since Value uses Parent and _classType to
            // choose how to read.
            _classType = pType;
            Parent = pParent;
            AssemblySetting = pAssemblySetting;
            Path = pPath;
            // The static member's value before configuration is applied becomes the default to
            // reset to.
            DefaultValue = Value;
            // A null result from configuration leaves the static member unchanged, since the Value
            // setter ignores null.
            Value = SettingsValue();

            // Strings get empty rather than null so the Equals call in UserInterfaceValue and
            // display code never meet null.
            if (Type.ToString() == "System.String")
            {
                if (DefaultValue == null)
                    DefaultValue = string.Empty;
                // Assigning empty writes back to the static member when it was null.
                if (Value == null)
                    Value = string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class (init a struct).
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        /// <param name="pFieldInfo">The p field info.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        /// <param name="pParentValue">The parent value.</param>
        public Variable(Variable pParent, FieldInfo pFieldInfo, SettingAttribute pSettingsAttribute, object pParentValue)
        {
            // A struct member wraps a field or a property, never both.
            _fieldInfo = pFieldInfo;
            _propertyInfo = null;
            
            InitializeParent(pParent, pSettingsAttribute, pParentValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class (init a struct).
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        /// <param name="pPropertyInfo">The p property info.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        /// <param name="pParentValue">The parent value.</param>
        public Variable(Variable pParent, PropertyInfo pPropertyInfo, SettingAttribute pSettingsAttribute, object pParentValue)
        {
            _fieldInfo = null;
            _propertyInfo = pPropertyInfo;

            InitializeParent(pParent, pSettingsAttribute, pParentValue);
        }

        /// <summary>
        /// Inits the parent.
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        /// <param name="pSettingsAttribute">The p settings attribute.</param>
        /// <param name="pParentValue">The parent value.</param>
        private void InitializeParent(Variable pParent, SettingAttribute pSettingsAttribute, object pParentValue)
        {
            Parent = pParent;
            _settingsAttribute = pSettingsAttribute;
            NewStructVariable(pParentValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class (init a struct).
        /// </summary>
        /// <param name="pParentValue">The parent value.</param>
        private void NewStructVariable(object pParentValue)
        {
            // Children read members on the struct's type, so _classType is the parent's type, not
            // a declaring class.
            _classType = Parent.Type;

            AssemblySetting = Parent.AssemblySetting;
            // The attribute path overrides the member name as the last path segment, e.g. parent
            // "A.B" and path "C" give "A.B.C".
            if (_settingsAttribute != null)
                Path = string.Format("{0}.{1}", Parent.Path, _settingsAttribute.Path);
            else if (_fieldInfo != null)
                Path = string.Format("{0}.{1}", Parent.Path, _fieldInfo.Name);
            else if (_propertyInfo != null)
                Path = string.Format("{0}.{1}", Parent.Path, _propertyInfo.Name);

            // A missing default or value is replaced with a zeroed struct so member reads never
            // run against null.
            object parentDefaultValue = Parent.DefaultValue == null
                                            ? Activator.CreateInstance(Parent.Type)
                                            : Parent.DefaultValue;
            object parentCurrentValue = pParentValue == null
                                            ? Activator.CreateInstance(Parent.Type)
                                            : pParentValue;

            // Values are read directly into _value; the Value setter would skip null.
            DefaultValue = GetInstanceValue(parentDefaultValue);
            _value = GetInstanceValue(parentCurrentValue);
            
            if (Type.ToString() == "System.String")
            {
                if (DefaultValue == null)
                    DefaultValue = string.Empty;
                if (Value == null)
                    Value = string.Empty;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Variable"/> class (init an array).
        /// </summary>
        /// <param name="pParent">The p parent.</param>
        /// <param name="pIndex">The p index.</param>
        /// <param name="pValue">The p value.</param>
        public Variable(Variable pParent, int pIndex, object pValue)
        {
            // Parent must be set first: the Value assignment below then only stores the element
            // locally.
            Parent = pParent;

            _classType = pParent.Type.GetElementType();

            AssemblySetting = pParent.AssemblySetting;
            // Index is appended to the parent path, e.g. "A.List" and 2 give "A.List[2]".
            Path = string.Format("{0}[{1}]", pParent.Path, pIndex);
            // Elements beyond the default array's length have no default.
            DefaultValue = pParent.DefaultValue == null || pIndex >= ((Array)pParent.DefaultValue).Length
                                ? null
                                : ((Array) pParent.DefaultValue).GetValue(pIndex);
            // Slot 0 describes the parent itself, so element i reads its state from slot i+1.
            if (Parent.UserInterfaceExpanded!=null && ((Array)Parent.UserInterfaceExpanded).Length > pIndex + 1)
            {
                if (IsArray)
                    _userInterfaceExpanded = ((Array) Parent.UserInterfaceExpanded).GetValue(pIndex + 1);
                else if (IsStruct)
                {
                    object isExpand = ((Array)Parent.UserInterfaceExpanded).GetValue(pIndex + 1);
                    // A missing or null state leaves the struct collapsed.
                    _isExpanded = isExpand != null && (bool) isExpand;
                }
            }
            Value = pValue;

            if (Type.ToString() == "System.String")
            {
                if (DefaultValue == null)
                    DefaultValue = string.Empty;
                if (Value == null)
                    Value = string.Empty;
            }
        }

        /// <summary>
        /// struct know how to find all their child Field Pr Property
        /// </summary>
        /// <returns></returns>
        public VariableList StructVariables(object pObject)
        {
            //look for some tag
            foreach (var attribute in Type.GetCustomAttributes(true))
            {
                // A struct type marked with SettingAttribute exposes all its public members,
                // ignoring tags on individual members.
                if (attribute is SettingAttribute)
                    return AllStructVariables(pObject);
            }

            // Otherwise tagged members are used if there are any, falling back to all public
            // members.
            VariableList tagged = TaggedStructVariables(pObject);
            if (tagged.Count > 0)
                return tagged;

            return AllStructVariables(pObject);
        }

        /// <summary>
        /// Taggeds the struct variables.
        /// </summary>
        /// <param name="pObject">The p object.</param>
        /// <returns></returns>
        public VariableList TaggedStructVariables(object pObject)
        {
            VariableList result = new VariableList();
            // Tagged members may be non-public; untagged fallback uses public members only.
            foreach (FieldInfo info in Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                //check if this variable has been overriden by Setting.Path
                foreach (var attribute in System.Attribute.GetCustomAttributes(info))
                {
                    SettingAttribute settingAttribute = attribute as SettingAttribute;
                    // A member with several supported SettingAttributes gets one variable each,
                    // which will clash in the keyed list if their paths match.
                    if (settingAttribute != null && settingAttribute.IsSupported(info, true))
                    {
                        result.Add(new Variable(this, info, settingAttribute, pObject));
                    }
                }
            }
            foreach (PropertyInfo info in Type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                //check if this variable has been overriden by Setting.Path
                foreach (var attribute in System.Attribute.GetCustomAttributes(info))
                {
                    SettingAttribute settingAttribute = attribute as SettingAttribute;
                    if (settingAttribute != null && settingAttribute.IsSupported(info, true))
                    {
                        result.Add(new Variable(this, info, settingAttribute, pObject));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Alls the struct variables.
        /// </summary>
        /// <param name="pObject">The p object.</param>
        /// <returns></returns>
        public VariableList AllStructVariables(object pObject)
        {
            VariableList result = new VariableList();
            foreach (FieldInfo info in Type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                result.Add(new Variable(this, info, null, pObject));
            }
            foreach (PropertyInfo info in Type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Properties must be both readable and writable to be loaded and saved back.
                if (info.CanRead && info.CanWrite)
                    result.Add(new Variable(this, info, null, pObject));
            }
            return result;
        }

        /// <summary>
        /// arrays know how to recreate they encapsulate variables
        /// </summary>
        /// <param name="pArray">The p array.</param>
        /// <returns>return a VariableList of arrayHolder</returns>
        public VariableList ArrayVariables(Array pArray)
        {
            if (pArray == null)
                return new VariableList();

            VariableList elements = new VariableList();
            // The loop starts at 0 since the list was just created; one variable per element, in
            // index order.
            for (int i = elements.Count; i < pArray.Length; i++)
            {
                elements.Add(new Variable(this, i, pArray.GetValue(i)));
            }
            return elements;
        }

        /// <summary>
        /// Converts from dictionary string to the actual value type
        /// </summary>
        /// <param name="pValue">The p value.</param>
        /// <returns>the converted value</returns>
        public object ConvertValue(object pValue)
        {
            // Values from the user interface may already be typed; only strings are parsed.
            switch (Type.ToString())
            {
                // Parse calls use the current culture and throw on bad text; callers must handle
                // the exception.
                case "System.String": return pValue;
                case "System.Boolean":
                    {
                        if (pValue is string)
                            return Boolean.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Byte":
                    {
                        if (pValue is string)
                            return byte.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Int16":
                    {
                        if (pValue is string)
                            return Int16.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Int32":
                    {
                        if (pValue is string)
                            return Int32.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Int64":
                    {
                        if (pValue is string)
                            return Int64.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Single":
                    {
                        if (pValue is string)
                            return Single.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Double":
                    {
                        if (pValue is string)
                            return Double.Parse((string)pValue);

                        return pValue;
                    }
                case "System.Decimal":
                    {
                        if (pValue is string)
                            return Decimal.Parse((string)pValue);

                        return pValue;
                    }
                case "System.DateTime":
                    {
                        if (pValue is string)
                            return DateTime.Parse((string)pValue);

                        return pValue;
                    }
                default:
                    {
                        if (Type.IsEnum)
                        {
                            // An enum value must arrive as a string; an empty string gives the
                            // enum's zero value.
                            if (((string) pValue).Length == 0)
                                return Activator.CreateInstance(Type);

                            return Enum.Parse(Type, (string)pValue);
                        }
                        return pValue;
                    }
            }
        }

        /// <summary>
        /// Finds the setting Value.
        /// </summary>
        /// <returns></returns>
        private object SettingsValue()
        {
            // Structs and arrays are assembled from per-member and per-element keys instead of one
            // key.
            if (IsAStruct(Type))
                return StructSettingsValue();

            if (Type.IsArray)
                return ArraySettingsValue();

            // A missing key returns null, which leaves the current value as configured in code.
            string value = AssemblySetting.AppSettings[Path];
            if (value != null)
            {
                try
                {
                    switch (Type.ToString())
                    {
                        case "System.Boolean":
                            {
                                return Boolean.Parse(value);
                            }
                        case "System.String":
                            {
                                return value;
                            }
                        case "System.Byte":
                            {
                                return byte.Parse(value);
                            }
                        case "System.Int16":
                            {
                                return Int16.Parse(value);
                            }
                        case "System.Int32":
                            {
                                return Int32.Parse(value);
                            }
                        case "System.Int64":
                            {
                                return Int64.Parse(value);
                            }
                        case "System.Single":
                            {
                                return Single.Parse(value);
                            }
                        case "System.Double":
                            {
                                return Double.Parse(value);
                            }
                        case "System.Decimal":
                            {
                                return Decimal.Parse(value);
                            }
                        case "System.DateTime":
                            {
                                return DateTime.Parse(value);
                            }
                        default:
                            {
                                if (Type.IsEnum)
                                {
                                    try
                                    {
                                        // Names no longer in the enum are logged and yield null
                                        // rather than throwing.
                                        if (EnumExtension.IsDefined(Type, value))
                                            return Enum.Parse(Type, value);
                                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error,
                                                                   string.Format("Enum {0} does not contain the value {1} anymore, remove it from the config file",
                                                                                 Path, value));
                                    }
                                    catch
                                    {
                                        FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error,
                                                                   string.Format("Enum {0} Problem parsing {1}, remove it from the config file",
                                                                                 Path, value));
                                    }
                                    return null;
                                }
                                // Unsupported types fall through to null, so they are never loaded
                                // from configuration.
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Any parse failure is logged with the key and raw text, and the setting keeps
                    // its prior value.
                    FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error,
                                               string.Format("Error parsing the config file setting ({0}) for {1}", value,
                                                             Path), ex);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Struct settingses the value.
        /// </summary>
        /// <returns></returns>
        private object StructSettingsValue()
        {
            // Starts from a copy of the default so members absent from configuration keep their
            // default values.
            object result = CloneDefaultStruct();
            VariableList structVariables = StructVariables(Value);
            foreach (Variable variable in structVariables)
            {
                object newValue = variable.SettingsValue();
                // SetInstanceValue acts on the boxed copy in result, so the change survives and is
                // returned.
                variable.SetInstanceValue(result, newValue != null ? newValue : variable.GetInstanceValue(DefaultValue));
            }
            return result;
        }

        /// <summary>
        /// Arraies the settings value.
        /// </summary>
        /// <returns></returns>
        private object ArraySettingsValue()
        {
            try
            {
                // The array size is stored under "<path>.Length"; without it the array is not
                // loaded at all.
                string value = AssemblySetting.AppSettings[Path + ".Length"];
                if (value == null)
                    return null;

                // The first elements are copied from the default; e.g. default length 3 and
                // Length=5 gives defaults at 0..2 and empty slots at 3..4.
                Array result = CloneDefaultArray(Int32.Parse(value));
                for (int i = 0; i < result.Length; i++)
                {
                    // A temporary element variable is built only to read the key "<path>[i]".
                    object arrayValue = new Variable(this, i, null).SettingsValue();
                    // Elements missing from configuration keep the copied default.
                    if (arrayValue != null)
                        result.SetValue(arrayValue, i);
                }
                return result;
            }
            catch (Exception ex)
            {
                FrameworkLogManager.This.PostLog(LogCategoryType.Settings, LogSeverityType.Error, "ArraySettingsValue", ex);
                return null;
            }
        }

        /// <summary>
        /// Clones the default struct.
        /// </summary>
        /// <returns></returns>
        public object CloneDefaultStruct()
        {
            // A missing default is replaced by a new zeroed struct and stored, so later calls
            // clone it.
            if (DefaultValue == null)
                return DefaultValue = Activator.CreateInstance(Type); 

            // MemberwiseClone is invoked by reflection because it is protected; it copies the
            // boxed struct so edits do not touch DefaultValue.
            return Type.InvokeMember("MemberwiseClone",
                      BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
                      null, DefaultValue, null);
        }

        /// <summary>
        /// creates a new array based on DefaultValue and copyExisting (that might be the same instance as DefaultValue)
        /// </summary>
        /// <param name="pSize">The size.</param>
        /// <returns></returns>
        public Array CloneDefaultArray(int pSize)
        {
            // Elements past the default's length stay at the element type's default.
            Array result = Array.CreateInstance(Type.GetElementType(), pSize);

            if (DefaultValue is Array)
            {
                Array initialArray = DefaultValue as Array;
                for (int i = 0; i < Math.Min(initialArray.Length, pSize) ; i++)
                {
                    result.SetValue(initialArray.GetValue(i), i);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the instance value.
        /// </summary>
        /// <param name="pTarget">The p target.</param>
        /// <returns></returns>
        public object GetInstanceValue(object pTarget)
        {
            // Members are read on the given boxed instance by name, with the binder narrowing the
            // match by type.
            if (_fieldInfo == null)
                return pTarget.GetType().InvokeMember(Name,
                                                      BindingFlags.Instance |
                                                      BindingFlags.Public | BindingFlags.NonPublic
                                                      | BindingFlags.GetProperty,
                                                      new PropertyBinder(_propertyInfo), pTarget, null);

            return pTarget.GetType().InvokeMember(Name,
                                                  BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.GetField,
                                                  new FieldBinder(_fieldInfo), pTarget, null);
        }

        /// <summary>
        /// Setters the value of this member on a struct (changed are discarded).
        /// </summary>
        /// <param name="pStructTarget">The p struct target.</param>
        /// <param name="pValue">The p value.</param>
        /// <returns></returns>
        public object SetInstanceValue(object pStructTarget, object pValue)
        {
            // Sets the member on the boxed object passed in; for an unboxed struct copy the change
            // would be lost.
            if (_fieldInfo == null)
                return pStructTarget.GetType().InvokeMember(Name,
                                                            BindingFlags.Instance |
                                                            BindingFlags.Public | BindingFlags.NonPublic
                                                            | BindingFlags.SetProperty,
                                                            new PropertyBinder(_propertyInfo), pStructTarget, new [] { pValue });

            return pStructTarget.GetType().InvokeMember(Name,
                                                        BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.SetField,
                                                        new FieldBinder(_fieldInfo), pStructTarget, new [] { pValue });
        }

        /// <summary>
        /// Pushes the user interface value in _value and update thoses array of any depthn
        /// </summary>
        public void UpdateValue()
        {
            // Without a pending edit the value is left alone, then the edit is cleared either way.
            if (_userInterfaceValue != null)
                Value = _userInterfaceValue;
            _userInterfaceValue = null;
        }

        /// <summary>
        /// Updates to default value.
        /// </summary>
        public void UpdateToDefaultValue()
        {
            // A null default is ignored by the Value setter, so the current value stays.
            Value = DefaultValue;
            _userInterfaceValue = null;
        }

        /// <summary>
        /// Names the of the type given
        /// </summary>
        /// <param name="pType">Type of the p.</param>
        /// <returns></returns>
        public static string TypeName(Type pType)
        {
            string typeDisplay = pType.ToString();
            // Keeps the text after the last '.' or '+', so nested types drop their container name,
            // e.g. "A.B+C" gives "C".
            return typeDisplay.Substring(typeDisplay.LastIndexOfAny(new []{'.', '+'}) + 1);
        }

        /// <summary>
        /// Toggles the is expanded.
        /// </summary>
        /// <returns></returns>
        public bool ToggleIsExpanded()
        {
            // Assigns and returns the new state in one step.
            return _isExpanded = !_isExpanded;
        }

    }

    /// <summary>
    /// A Key values container
    /// </summary>
    internal class VariableList : KeyedCollection<string, Variable>
    {
        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override string GetKeyForItem(Variable item)
        {
            // Paths must be unique within a list; adding a duplicate key throws.
            return item.Key;
        }

        /// <summary>
        /// Defaults the contents and clears the list
        /// </summary>
        public void DefaultAndClear()
        {
            // Values are reset before clearing, because after Clear the variables can no longer be
            // reached here.
            foreach (Variable variable in Items)
            {
                variable.UpdateToDefaultValue();
            }
            Clear();
        }
    }
}
