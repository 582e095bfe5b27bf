/*
 * Gives the UltimateUploader control its design-surface behavior. Initialize must run first: it
 * checks the component type and caches the control in _OwnerControl, which GetDesignTimeHtml and
 * OnComponentChanged both read through Control. GetDesignTimeHtml renders a placeholder div sized
 * from the control, raises small sizes to minimums and writes them back to the control.
 * PreFilterProperties hides inherited styling and accessibility properties from the property grid.
 * OnComponentChanged rejects out-of-range edits by restoring the old value and throwing before the
 * base notification runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Globalization;
using System.Collections;
using System.Security.Permissions;
using System.Web.UI.WebControls;

namespace GalriTor.UltimateUploader
{
    /// <summary>
    /// Provides the design-mode designer for UltimateUploader
    /// </summary>
    public class UltimateUploaderDesigner : ControlDesigner
    {
        /// <summary>
        /// Set only by Initialize and null until the designer framework calls it, so Control and
        /// every method that reads it depend on that call having happened.
        /// </summary>
        private UltimateUploader _OwnerControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="UltimateUploaderDesigner"/> class.
        /// </summary>
        public UltimateUploaderDesigner()
        {
        }

        /// <summary>
        /// Gets the control hosting the ControlDesigner.
        /// </summary>
        /// <returns>The System.Web.UI.Control being designed.</returns>
        protected UltimateUploader Control
        {
            get { return _OwnerControl; }
        }

        /// <summary>
        /// Gets a value indicating whether the designer's component can be resized.
        /// </summary>
        /// <returns>true if the component can be sized; otherwise, false. The default is true.</returns>
        public override bool AllowResize
        {
            // Returns the base value unchanged, so ControlDesigner alone decides whether resizing
            // is allowed.
            get { return base.AllowResize; }
        }

        internal static void EnsureComponentType(IComponent comp, Type expectedType)
        {
            // IsInstanceOfType accepts the exact type and any subclass; a null comp fails the
            // check and throws.
            if (!expectedType.IsInstanceOfType(comp))
            {
                throw new ArgumentException("component");
            }
        }

        /// <summary>
        /// Gets the HTML markup that is used to represent the control at design time.
        /// </summary>
        /// <returns>The HTML markup that represents the control at design time.</returns>
        public override string GetDesignTimeHtml()
        {
            // The embedded init script is looked up by this designer's own type and resolved
            // through the page's ClientScript, so Control.Page must be set.
            string scriptUrl = Control.Page.ClientScript.GetWebResourceUrl(GetType(), "GalriTor.UltimateUploader.Extra.Scripts.UploaderInit.js");
            return GetDesignTimeHtml(scriptUrl);
        }

        private string GetDesignTimeHtml(string scriptUrl)
        {
            // 0x400 is an initial capacity of 1024 characters, enough for the short markup built
            // here without regrowing.
            var sb = new StringBuilder(0x400);

            sb.Append("<script src='");
            // The URL goes inside a single-quoted src attribute, which is why it is
            // attribute-encoded.
            sb.Append(HttpUtility.HtmlAttributeEncode(scriptUrl));
            sb.Append("' type='text/javascript'></script>");

            // An unset width falls back to 200 pixels, which the next check then lifts: an empty
            // width becomes 200px, is below 400, and so both the markup and Control.Width become
            // 400px.
            Unit width = Control.Width == Unit.Empty ? Unit.Pixel(200) : Control.Width;
            // Percentage widths are left alone because their Value is not a pixel count; the
            // assignment turns 400 into a pixel Unit implicitly and stores it on the control.
            if (width.Type != UnitType.Percentage && width.Value < 400) width = Control.Width = 400;
            // InvariantCulture keeps the decimal separator a dot in the CSS, whatever the
            // designer's culture is.
            sb.Append("<div style=\"width:" + width.ToString(CultureInfo.InvariantCulture) + ";");

            // Height is emitted only when set, so an unset height lets the div size to its text.
            if (Control.Height != Unit.Empty)
            {
                Unit height = Control.Height;
                // Same rule as width with a 200-pixel floor: a height of 150px becomes 200px in
                // both the markup and the control.
                if (height.Type != UnitType.Percentage && height.Value < 200)
                {
                    height = Control.Height = 200;
                }
                sb.Append("height:" + height.ToString(CultureInfo.InvariantCulture) + ";");
            }
            sb.Append("\">Ultimate Uploader</div>");

            return sb.ToString();
        }

        /// <summary>
        /// This method is called by the main designer framework to initialize the designer object.
        /// </summary>
        /// <param name="component">The control element to associate with the designer.</param>
        public override void Initialize(IComponent component)
        {
            // Validating before the cast makes a wrong component fail with ArgumentException
            // rather than InvalidCastException, and the control is cached before base.Initialize
            // runs.
            EnsureComponentType(component, typeof(UltimateUploader));
            _OwnerControl = (UltimateUploader)component;

            base.Initialize(component);
        }

        /// <summary>
        /// Adjust the set of properties the component will expose through a TypeDescriptor.
        /// </summary>
        protected override void PreFilterProperties(IDictionary properties)
        {
            // Base filtering runs first so the removals apply to the full property set; removing a
            // key that is not present does nothing.
            base.PreFilterProperties(properties);

            properties.Remove("Enabled");
            properties.Remove("ToolTip");
            properties.Remove("TabIndex");
            properties.Remove("ForeColor");
            properties.Remove("Font");
            properties.Remove("BackColor");
            properties.Remove("BackImageUrl");
            properties.Remove("BorderColor");
            properties.Remove("BorderStyle");
            properties.Remove("BorderWidth");
            properties.Remove("AccessKey");
        }

        /// <summary>
        /// Called when a managed component of the associated control has been changed.
        /// The method calls it's base method and performs simple model validation.
        /// </summary>
        public override void OnComponentChanged(object sender, ComponentChangedEventArgs ce)
        {
            // A null Member, meaning the whole component changed, gives a null switch value,
            // matches no case and goes straight to the base call.
            switch (ce.Member != null ? ce.Member.Name : null)
            {
                case "JpegQuality":
                    // Each check restores the previous value on the control before throwing, so
                    // the rejected edit is not kept, and the throw also skips
                    // base.OnComponentChanged. JpegQuality accepts 1 through 100 inclusive.
                    if ((int)ce.NewValue < 1 || (int)ce.NewValue > 100)
                    {
                        Control.JpegQuality = (int)ce.OldValue;
                        throw new Exception("JpegQuality should be an integer value between 1 and 100");
                    }
                    break;
                case "ImageSize":
                    // Zero passes here; only negative values are rejected.
                    if ((int)ce.NewValue < 0)
                    {
                        Control.ImageSize = (int)ce.OldValue;
                        throw new Exception("ImageSize should be a positive integer value");
                    }
                    break;
                case "ThumbnailSize":
                    if ((int)ce.NewValue < 0)
                    {
                        Control.ThumbnailSize = (int)ce.OldValue;
                        throw new Exception("ThumbnailSize should be a positive integer value");
                    }
                    break;
                case "MaxFilesCount":
                    if ((int)ce.NewValue < 0)
                    {
                        Control.MaxFilesCount = (int)ce.OldValue;
                        throw new Exception("MaxFilesCount should be a positive integer");
                    }
                    break;
                case "MinFilesCount":
                    if ((int)ce.NewValue < 0)
                    {
                        Control.MinFilesCount = (int)ce.OldValue;
                        throw new Exception("MinFilesCount should be a positive integer");
                    }
                    break;
                case "MaxFileSize":
                    // MaxFileSize is a long, so both values are unboxed as long; unboxing them as
                    // int would throw InvalidCastException.
                    if ((long)ce.NewValue < 0)
                    {
                        Control.MaxFileSize = (long)ce.OldValue;
                        throw new Exception("MaxFileSize should be a positive long integer value");
                    }
                    break;
                case "ConcurrentUploads":
                    // ConcurrentUploads needs at least 1, unlike the counts above, which accept
                    // zero.
                    if ((int)ce.NewValue < 1)
                    {
                        Control.ConcurrentUploads = (int)ce.OldValue;
                        throw new Exception("2");
                    }
                    break;
                case "ThumbNameTemplate":
                    string newValue = (string)ce.NewValue;
                    // A null or empty template is accepted; a non-empty one must contain {0}, so
                    // "thumb_{0}" passes and "thumb" is rolled back.
                    if (!string.IsNullOrEmpty(newValue) && !newValue.Contains("{0}"))
                    {
                        Control.ThumbNameTemplate = (string)ce.OldValue;
                        throw new Exception("ThumbNameTemplate must contain {0} placeholder!");
                    }
                    break;
            }
            // Reached only when none of the checks above threw.
            base.OnComponentChanged(sender, ce);
        }
    }
}
