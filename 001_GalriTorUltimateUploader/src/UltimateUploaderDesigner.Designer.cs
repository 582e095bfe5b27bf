using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace GalriTor.UltimateUploader
{
    /// <summary>
    /// UltimateUploader Designer implementation.
    /// </summary>
    public class UltimateUploaderDesigner : ControlDesigner
    {
        #region Fields

        private UltimateUploader _uploader = null;

        #endregion

        #region Constructors

        public UltimateUploaderDesigner()
        {

        }

        #endregion

        #region Properties

        protected UltimateUploader Control
        {
            get
            {
                return this._uploader;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the control can be resized on the design surface.
        /// </summary>
        /// <returns>
        /// true if the control can be resized; otherwise, false.
        /// </returns>
        public override bool AllowResize
        {
            get
            {
                return base.AllowResize;
            }
        }

        #endregion

        #region Methods

        internal static void RequireComponentType(IComponent component, Type type)
        {
            if (!type.IsInstanceOfType(component))
            {
                throw new ArgumentException("General_ComponentMustBeA");
            }
        }

        /// <summary>
        /// Gets the design-time HTML.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            string requestUrl = Control.Page.ClientScript.GetWebResourceUrl(this.GetType(), "GalriTor.UltimateUploader.Resources.design-time.png");
            return GetDesignTimeHtml(requestUrl);
        }

        private string GetDesignTimeHtml(string requestUrl)
        {
            System.String designTimeHtml = "<img src=\"";
            designTimeHtml += HttpUtility.HtmlAttributeEncode(requestUrl);
            designTimeHtml += "\"";

            //Define Width & Height of the image
            Unit width = (this.Control.Width == Unit.Empty) ? Unit.Pixel(200) : this.Control.Width;
            if (width.Type != UnitType.Percentage && width.Value < 400d)
            {
                width = this._uploader.Width = Unit.Pixel(400);
            }
            designTimeHtml = designTimeHtml + " width=\"" + width.ToString(CultureInfo.InvariantCulture) + "\"";

            if (this.Control.Height != Unit.Empty)
            {
                Unit height = this.Control.Height;
                if (height.Type != UnitType.Percentage && height.Value < 200d)
                {
                    height = this._uploader.Height = Unit.Pixel(200);
                }
                designTimeHtml = designTimeHtml + " height=\"" + height.ToString(CultureInfo.InvariantCulture) + "\"";
            }

            //Add style
            designTimeHtml += " style=\"border: 1px solid black; background-color:white; background-repeat:no-repeat; background-position: center top; text-align: center;\">";
            return designTimeHtml;
        }

        /// <summary>
        /// Initializes the designer and loads the specified component.
        /// </summary>
        /// <param name="component">The <see cref="T:System.ComponentModel.IComponent"></see> to associate with the designer.</param>
        public override void Initialize(IComponent component)
        {
            UltimateUploaderDesigner.RequireComponentType(component, typeof(UltimateUploader));
            this._uploader = (UltimateUploader)component;
            base.Initialize(component);
        }

        /// <summary>
        /// Allows a designer to change or remove items from the set of properties that it exposes through a <see cref="T:System.ComponentModel.TypeDescriptor"/>.
        /// </summary>
        protected override void PreFilterProperties(IDictionary properties)
        {
            base.PreFilterProperties(properties);
            properties.Remove("SaveDirectory");
            properties.Remove("MaxFilesCount");
            properties.Remove("MaxFileSize");
            properties.Remove("ImageSize");
            properties.Remove("AllowedFileExtensions");
            properties.Remove("Theme");
            properties.Remove("JpegQuality");
            properties.Remove("ThumbnailSize");
            properties.Remove("ThumbNameTemplate");
            properties.Remove("PerFileParams");
            properties.Remove("ConcurrentUploads");
            properties.Remove("RetryAttempts");
        }

        public override void OnComponentChanged(object sender, System.ComponentModel.Design.ComponentChangedEventArgs ce)
        {
            switch (ce.Member != null ? ce.Member.Name : null)
            {
                case "JpegQuality":
                    if ((int)ce.NewValue < 1 || (int)ce.NewValue > 100)
                    {
                        _uploader.JpegQuality = (int)ce.OldValue;
                        throw new Exception("Jpeg quality should be between 1-100");
                    }
                    break;
                case "ImageSize":
                    if ((int)ce.NewValue < 0)
                    {
                        _uploader.ImageSize = (int)ce.OldValue;
                        throw new Exception("Invalid image size");
                    }
                    break;
                case "ThumbnailSize":
                    if ((int)ce.NewValue < 0)
                    {
                        _uploader.ThumbnailSize = (int)ce.OldValue;
                        throw new Exception("Invalid thumbnail size");
                    }
                    break;
                case "MaxFilesCount":
                    if ((int)ce.NewValue < 0)
                    {
                        _uploader.MaxFilesCount = (int)ce.OldValue;
                        throw new Exception("Invalid max files count, value should be between 0 and 2147483647");
                    }
                    break;
                case "MinFilesCount":
                    if ((int)ce.NewValue < 0)
                    {
                        _uploader.MinFilesCount = (int)ce.OldValue;
                        throw new Exception("Invalid min files count, value should be between 0 and 2147483647");
                    }
                    break;
                case "MaxFileSize":
                    if ((long)ce.NewValue < 0)
                    {
                        _uploader.MaxFileSize = (long)ce.OldValue;
                        throw new Exception("Invalid max file size, value should be between 0 and 9223372036854775807");
                    }
                    break;
                case "ConcurrentUploads":
                    if ((int)ce.NewValue < 1)
                    {
                        _uploader.ConcurrentUploads = (int)ce.OldValue;
                        throw new Exception("Value should be between 1 and 5");
                    }
                    break;
                case "ThumbNameTemplate":
                    string newThumbNameTemplate = (string)ce.NewValue;
                    if (!string.IsNullOrEmpty(newThumbNameTemplate) && !newThumbNameTemplate.Contains("{f_name}"))
                    {
                        _uploader.ThumbNameTemplate = (string)ce.OldValue;
                        throw new Exception("Thumbnail name template should contain '{f_name}'!");
                    }
                    break;
            }
            base.OnComponentChanged(sender, ce);
        }

        #endregion
    }
}
