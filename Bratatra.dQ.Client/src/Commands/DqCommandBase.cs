using System;
using System.Drawing;
using Microsoft.Office.Core;
using Bratatra.dQ.Client.Extensions;
using Bratatra.dQ.Client.UI;
using Bratatra.Framework.Core.Log.Interface;
using Bratatra.Framework.Office;
using Properties = Bratatra.dQ.Client.Properties;

namespace Bratatra.dQ.Client.Commands
{
    /// <summary>
    /// </summary>
    internal abstract class DqCommandBase : CommandBase
    {
        /// <summary>
        /// The maximum selection.
        /// </summary>
        public const int MaximumSelection = 25;

        /// <summary>
        /// The tool tip changed
        /// </summary>
        public event EventHandler TooltipChanged;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                // The runtime type name serves as the command name, so renaming a subclass changes
                // it, and so do the "release" and "configuration" name checks.
                return GetType().Name;
            }
        }

        /// <summary>
        /// Gets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        public virtual string Label
        {
            get
            {
                return ClientManager.This.ResolveResourceText(_labelText);
            }
        }

        /// <summary>
        /// Gets the tool tip.
        /// </summary>
        /// <value>
        /// The tool tip.
        /// </value>
        public string Tooltip
        {
            get
            {
                // A blank tooltip falls back to the label, so every button still shows hover text.
                if (string.IsNullOrWhiteSpace(_tooltip))
                {
                    return Label;
                }

                return ClientManager.This.ResolveResourceText(_tooltip);
            }
            protected set
            {
                if (_tooltip == value)
                {
                    return;
                }

                _tooltip = value;
                if (TooltipChanged != null)
                {
                    // Handlers receive null in place of EventArgs, so they must not read the args.
                    TooltipChanged(this, null);
                }
            }
        }

        /// <summary>   
        /// Gets a image of this command. 
        /// </summary>
        /// 
        /// <value> The image. </value>
        public stdole.IPictureDisp Image
        {
            get
            {
                return _icon != null ? ImageTranslator.Convert(_icon) : null;
            }
        }

        /// <summary>   Gets a Large image of this command. </summary>
        /// 
        /// <value> The Large image. </value>
        public stdole.IPictureDisp LargeImage
        {
            get
            {
                // The large image falls back to the small one, which can itself be null.
                return _iconLarge != null ? ImageTranslator.Convert(_iconLarge) : Image;
            }
        }

        /// <summary>   Gets the type of the update ui. </summary>
        /// 
        /// <value> The type of the update ui. </value>
        public UpdateUIType UpdateUIType
        {
            get;
            protected set;
        }

        /// <summary>   Gets the type of the update ui. </summary>
        /// 
        /// <value> The type of the update ui. </value>
        public TriggerType TriggerType
        {
            get;
            protected set;
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="pObject">The object to execute.</param>
        public override void Execute(object pObject)
        {
            // Disabled commands do nothing, and the confirmation dialog only appears for enabled
            // ones.
            if (!CanExecute(pObject))
            {
                return;
            }

            if (IsMultipleConfirmed())
            {
                DoExecute(pObject);
            }
        }

        /// <summary>
        /// Executes the specified command.
        /// </summary>
        /// <param name="pObject">The object to execute.</param>
        protected abstract void DoExecute(object pObject);

        /// <summary>
        /// The label text.
        /// </summary>
        protected string _labelText = string.Empty;
        
        /// <summary>
        /// The <see cref="Drawing.Image"/>.
        /// </summary>
        protected Image _icon;

        /// <summary>
        /// The <see cref="Drawing.Image"/>.
        /// </summary>
        protected Image _iconLarge;

        /// <summary>
        /// The tool tip
        /// </summary>
        protected string _tooltip = string.Empty;

        /// <summary>Initializes a new instance of the <see cref="DqCommandBase" /> class.</summary>
        public DqCommandBase()
        {
            // Setting the type to None recomputes the flags, and later Update calls force Enabled
            // to false until a subclass sets another type.
            EnableType = EnableType.None;
            UpdateUIType = UpdateUIType.All;
            TriggerType = TriggerType.None;
        }

        /// <summary>
        /// Gets the command bar button.
        /// </summary>
        /// <param name="pCommandBarButton">Command bar button.</param>
        public void CustomizeButton(CommandBarButton pCommandBarButton)
        {
            if (pCommandBarButton == null)
            {
                return;
            }

            // Errors from COM calls on the button are logged and swallowed so that one broken
            // button cannot abort setting up the toolbar.
            try
            {
                pCommandBarButton.Style = MsoButtonStyle.msoButtonIconAndCaption;
                pCommandBarButton.Caption = Label;
                pCommandBarButton.TooltipText = Tooltip;
                pCommandBarButton.Enabled = Enabled;
                pCommandBarButton.Visible = Visible;
                SetPicture(pCommandBarButton);
            }
            catch (Exception e)
            {
                LogManager.This.PostError(LogCategoryType.Command, "ActionBase.CustomizeButton failed", e);
            }
        }

        private void SetPicture(CommandBarButton pCommandBarButton)
        {
            if (Image == null)
            {
                return;
            }

            pCommandBarButton.Picture = Image;
            // The mask is built from _icon, the small image, matching Picture.
            pCommandBarButton.Mask = CreateMask(_icon);
        }

        private stdole.IPictureDisp CreateMask(Image pImage)
        {
            // The picture keeps its own copy of the pixels, so the mask is disposed after it.
            using (Bitmap mask = new Bitmap(pImage))
            {
                // Only the top-left 16x16 pixels are visited, so the icon must be at least 16x16 or
                // GetPixel throws.
                for (int y = 0; y < 16; y++)
                {
                    for (int x = 0; x < 16; x++)
                    {
                        Color color = mask.GetPixel(x, y);
                        // Pure black pixels become white (transparent) in the mask and every other
                        // pixel becomes black (opaque); so black, and only black, is treated as the
                        // transparent colour.
                        if (color.R == 0 && color.G == 0 && color.B == 0)
                        {
                            mask.SetPixel(x, y, Color.White);
                        }
                        else
                        {
                            mask.SetPixel(x, y, Color.Black);
                        }
                    }
                }

                return ImageTranslator.Convert(mask);
            }
        }

        private bool IsMultipleConfirmed()
        {
            // Below 25 items no prompt appears; at exactly 25 or more the user has to confirm. For
            // example, 24 items run at once and 25 items ask first.
            if (SelectedMailItems == null || SelectedMailItems.Count < MaximumSelection)
            {
                return true;
            }

            return ConfirmMultiple();
        }

        private static bool ConfirmMultiple()
        {
            System.Windows.MessageBoxResult returnValue = System.Windows.MessageBox.Show(
                ClientManager.This.ResolveResourceText(Properties.Resources.MaximumSelection),
                "Microsoft Office Outlook",
                System.Windows.MessageBoxButton.OKCancel, 
                System.Windows.MessageBoxImage.Exclamation);

            // Anything other than OK, including closing the dialog, cancels the action.
            return returnValue == System.Windows.MessageBoxResult.OK;
        }
    }
}
