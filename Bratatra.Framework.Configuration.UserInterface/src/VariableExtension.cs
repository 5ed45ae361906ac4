/*
 * Builds the labels and the editor panel for a setting; GetControl picks the panel by testing the
 * variable's kind in a fixed order, and the first test that matches decides.
 */
namespace Bratatra.Framework.Configuration.UserInterface
{
    using System.Windows.Forms;
    using Core.Configuration;
    using Core.Extensions;

    /// <summary>
    /// Labels and editors for a setting.
    /// </summary>
    internal static class VariableExtension
    {
        public static Label CreateTypeLabel(this Variable pVariable)
        {
            return new Label { Text = Variable.TypeName(pVariable.Type), Dock = DockStyle.Top, AutoSize = true };
        }

        public static Label CreateNameLabel(this Variable pVariable)
        {
            return new Label { Text = pVariable.Path, Dock = DockStyle.Top, AutoSize = true };
        }

        public static Label CreateArrayElementNameLabel(this Variable pVariable)
        {
            return new Label { Text = pVariable.LabelName, Dock = DockStyle.Left, AutoSize = true };
        }

        /// <summary>
        /// Returns the editor the variable's type needs.
        /// </summary>
        public static Control GetControl(this Variable pVariable, SettingsForm pSettingsForm)
        {
            // Arrays and structs are tested before any element type, so an array of bools gets an
            // array panel, not a bool panel.
            if (pVariable.IsArray)
                return new ArrayPanel(pSettingsForm, pVariable);
            if (pVariable.IsStruct)
                return new StructPanel(pSettingsForm, pVariable);
            if (pVariable.Type == typeof(bool))
                return new BoolPanel(pSettingsForm, pVariable);
            // Flags enums are tested before the general enum case, so they get a panel for several
            // values rather than a single choice.
            if (pVariable.Type.IsEnum && EnumExtension.IsFlagsEnum(pVariable.Type))
                return new FlagsEnumPanel(pSettingsForm, pVariable);
            // A config-scope variable also gets the single-choice panel, even when its type is not
            // an enum.
            if (pVariable.Type.IsEnum || pVariable.IsConfigScope)
                return new EnumPanel(pSettingsForm, pVariable);
            return new ValuePanel(pSettingsForm, pVariable);
        }
    }
}
