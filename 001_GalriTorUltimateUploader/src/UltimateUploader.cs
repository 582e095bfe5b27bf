/*
 * Renders an ASP.NET WebForms file-upload widget. Every setting lives in ViewState under its own
 * property name, and each getter falls back to a fixed default when that key is absent. Render
 * turns the upload handler and help URLs into absolute URLs and writes a fixed HTML frame whose
 * element ids are prefixed with the control ID. It also writes a style block: CSS rules sized from
 * Height and Width, followed by one ';s=.Name{value}' entry for each of the control's own
 * properties whose value differs from its DefaultValue attribute. Unless FreeMode is set, a jQuery
 * ready call with the client callbacks and optional trigger functions follows.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Web.UI.Design;
using System.Reflection;

[assembly: WebResource("GalriTor.UltimateUploader.Extra.Scripts.UploaderInit.js", "text/javascript")]

namespace GalriTor.UltimateUploader
{
    #region Controls
    /// <summary>
    /// Toolbox markup gives a newly dropped instance 600 by 400 pixels, which is above the 400-wide
    /// by 200-high floor that Render applies to Width and Height.
    /// </summary>
    [
        ToolboxData("<{0}:UltimateUploader Height=400px Width=600px runat=server></{0}:UltimateUploader>"),
        Designer(typeof(UltimateUploaderDesigner))
    ]
    public class UltimateUploader : WebControl
    {
        #region Constructor
        /// <summary>
        /// Nothing is initialised here. Every setting starts absent from ViewState and reads as its
        /// getter's default until it is assigned.
        /// </summary>
        public UltimateUploader()
            : base()
        {            
        }
        #endregion

        #region Properties
        #region Base props

        [
            Description("The url of the handler that receives uploaded files."),
            Category("Upload"),
            DefaultValue("Upload.ashx")
        ]
        public string UploadHandler
        {
            get
            {
                // A missing key reads as null, and that is the only case that yields the default;
                // any stored value is returned through ToString.
                object o = ViewState["UploadHandler"];
                if (o == null)
                    return "Upload.ashx";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["UploadHandler"] = value;
            }
        }

        /// <summary>
        /// This property has no DefaultValue attribute, and its getter returns null when unset.
        /// Render therefore writes a .FileTypesFilter entry only after a non-null value is
        /// assigned, and passes the text through without parsing it.
        /// </summary>
        [
            Description("The filter of file types allowed for upload to the server."),
            Category("Upload")
        ]
        public string FileTypesFilter
        {
            get
            {
                // ViewState is indexed twice, once for the test and once for the value; both reads
                // see the same entry within a single call.
                return ViewState["FileTypesFilter"] != null ? ViewState["FileTypesFilter"].ToString() : null;
            }
            set
            {
                ViewState["FileTypesFilter"] = value;
            }
        }

        /// <summary>
        /// Chunk length in bytes, 65536 (64 KiB) unless set. Because the attribute default is a
        /// long literal, it compares Equal to the getter's boxed long in Render. A boxed int 65536
        /// would not be Equal to a boxed long, so an int default would cause the value to be
        /// written even when unchanged.
        /// </summary>
        [
            Description("The size (in bytes) of the chunks sent to the server."),
            Category("Upload"),
            DefaultValue(65536L),
            TypeConverter(typeof(Int64Converter))
        ]
        public long ChunkSize
        {
            get
            {
                object o = ViewState["ChunkSize"];
                if (o == null)
                    return 65536;
                else
                    return (long)o;
            }
            set
            {
                // The setter always stores a boxed long, which the getter's direct unbox depends
                // on. A boxed int placed under the same key by other code would make the getter
                // throw InvalidCastException.
                ViewState["ChunkSize"] = value;
            }
        }

        /// <summary>
        /// Upper chunk bound in bytes, 2097152 (2 MiB) unless set. Both chunk values are forwarded
        /// unchanged, and no ordering between ChunkSize and MaxChunkSize is checked in this class.
        /// </summary>
        [
            Description("The size (in bytes) of the chunks sent to the server."),
            Category("Upload"),
            DefaultValue(2097152L),
            TypeConverter(typeof(Int64Converter))
        ]
        public long MaxChunkSize
        {
            get
            {
                object o = ViewState["MaxChunkSize"];
                if (o == null)
                    return 2097152;
                else
                    return (long)o;
            }
            set
            {
                ViewState["MaxChunkSize"] = value;
            }
        }

        /// <summary>
        /// The flag is forwarded as '.ChunkMultipart{True}' only when set to true, because false
        /// equals the attribute default and is skipped.
        /// </summary>
        [
        Description("Defines whether request for each chunk should be encoded with multipart encoding."),
        Category("Upload"),
        DefaultValue(false)
        ]
        public bool ChunkMultipart
        {
            get
            {
                object o = ViewState["ChunkMultipart"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ChunkMultipart"] = value;
            }
        }

        /// <summary>
        /// Element id forwarded verbatim once assigned. This class neither looks the form up nor
        /// checks that it exists.
        /// </summary>
        [
            Description("The id of the html form which values should be posted to server with file chunks."),
            Category("Upload")
        ]
        public string FormName
        {
            get
            {
                return ViewState["FormName"] != null ? ViewState["FormName"].ToString() : null;
            }
            set
            {
                ViewState["FormName"] = value;
            }
        }

        #endregion

        #region Custom post fields

        /// <summary>
        /// The six post-field properties carry no attributes at all, so none of them has a
        /// DefaultValue. Render writes any non-null value assigned to one of them as an entry named
        /// after the property, for example '.PostFieldsFile{name}'.
        /// </summary>
        public string PostFieldsFile
        {
            get
            {
                return ViewState["PostFieldsFile"] != null ? ViewState["PostFieldsFile"].ToString() : null;
            }
            set
            {
                ViewState["PostFieldsFile"] = value;
            }
        }
        public string PostFieldsFileId
        {
            get
            {
                return ViewState["PostFieldsFileId"] != null ? ViewState["PostFieldsFileId"].ToString() : null;
            }
            set
            {
                ViewState["PostFieldsFileId"] = value;
            }
        }
        public string PostFieldsFileSize
        {
            get
            {
                return ViewState["PostFieldsFileSize"] != null ? ViewState["PostFieldsFileSize"].ToString() : null;
            }
            set
            {
                ViewState["PostFieldsFileSize"] = value;
            }
        }
        /// <summary>
        /// The text is passed through unchanged; this class imposes no format on it.
        /// </summary>
        public string CustomPostFields
        {
            get
            {
                return ViewState["CustomPostFields"] != null ? ViewState["CustomPostFields"].ToString() : null;
            }
            set
            {
                ViewState["CustomPostFields"] = value;
            }
        }
        public string PostFieldsFilesCount
        {
            get
            {
                return ViewState["PostFieldsFilesCount"] != null ? ViewState["PostFieldsFilesCount"].ToString() : null;
            }
            set
            {
                ViewState["PostFieldsFilesCount"] = value;
            }
        }
        public string PostFieldsFileIndex
        {
            get
            {
                return ViewState["PostFieldsFileIndex"] != null ? ViewState["PostFieldsFileIndex"].ToString() : null;
            }
            set
            {
                ViewState["PostFieldsFileIndex"] = value;
            }
        }

        #endregion

        #region Limitations

        /// <summary>
        /// Byte limit that is forwarded only when nonzero, because 0 is the attribute default and
        /// an unchanged zero produces no entry.
        /// </summary>
        [
            Description("The maximum size (in bytes) of the file that can be uploaded to the server."),
            Category("Upload"),
            DefaultValue(0L),
            TypeConverter(typeof(Int64Converter))
        ]
        public long MaxFileSize
        {
            get
            {
                object o = ViewState["MaxFileSize"];
                if (o == null)
                    return 0;
                else
                    return (long)o;
            }
            set
            {
                ViewState["MaxFileSize"] = value;
            }
        }

        /// <summary>
        /// Both count limits are ints with a default of 0, and a zero produces no entry. No
        /// relation between the minimum and the maximum is enforced here.
        /// </summary>
        [
        Description("The minimum files count allowable for upload."),
        Category("Upload"),
            DefaultValue(0),
            TypeConverter(typeof(Int32Converter))
        ]
        public int MinFilesCount
        {
            get
            {
                object o = ViewState["MinFilesCount"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["MinFilesCount"] = value;
            }
        }

        [
        Description("The maximum files count allowable for upload."),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int MaxFilesCount
        {
            get
            {
                object o = ViewState["MaxFilesCount"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["MaxFilesCount"] = value;
            }
        }

        /// <summary>
        /// Defaults to 1 and is forwarded only when it differs from 1. For example, 3 becomes
        /// ';s=.ConcurrentUploads{3}'.
        /// </summary>
        [
        Description("The maximum number of parallel uploads."),
        Category("Upload"),
        DefaultValue(1),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ConcurrentUploads
        {
            get
            {
                object o = ViewState["ConcurrentUploads"];
                if (o == null)
                    return 1;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ConcurrentUploads"] = value;
            }
        }

        /// <summary>
        /// Stored in ViewState as the boxed enum itself, unlike ExistenceBehavior and
        /// AvailableView, which store the name string. Render writes the enum name through ToString
        /// whenever the value is not Auto.
        /// </summary>
        [
        Description("The mode defining automatically or manually the sizes of chunks will be defined"),
        Category("Upload"),
        DefaultValue(ChunkModes.Auto)
        ]
        public ChunkModes ChunkMode
        {
            get
            {
                object o = ViewState["ChunkMode"];
                if(o == null)
                    return ChunkModes.Auto;
                else
                    return (ChunkModes)o;
            }
            set
            {
                ViewState["ChunkMode"] = value;
            }
        }

        #endregion

        #region Appearance props

        /// <summary>
        /// Forwarded as a setting only. Render writes the same frame markup whatever this flag
        /// holds.
        /// </summary>
        [
        Description("Enable or disable hidden mode."),
        Category("Appearance"),
        DefaultValue(false)
        ]
        public bool HiddenMode
        {
            get
            {
                object o = ViewState["HiddenMode"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["HiddenMode"] = value;
            }
        }

        /// <summary>
        /// The override keeps the colour in ViewState under its own key instead of the control's
        /// Style object. Render does not call the base renderer, so the colour reaches the page
        /// only through ColorToString as a '.BackColor{#RRGGBB}' entry.
        /// </summary>
        [
        TypeConverter(typeof(WebColorConverter)),
        Description("The color of upload control background"),
        Category("Appearance")
        ]
        public override Color BackColor
        {
            get
            {
                // Color is a struct, so the unbox needs a stored Color. When unset, the getter
                // returns Color.Empty, which ColorToString maps to an empty string that Render
                // then skips.
                object o = ViewState["BackColor"];
                if (o != null)
                    return (Color)o;
                return Color.Empty;
            }
            set
            {
                ViewState["BackColor"] = value;
            }
        }

        /// <summary>
        /// Handled exactly like BackColor: an empty colour writes nothing, and a set colour becomes
        /// a '.ForeColor{#RRGGBB}' entry.
        /// </summary>
        [
        TypeConverter(typeof(WebColorConverter)),
        Description("The color of upload control foreground"),
        Category("Appearance")
        ]
        public override Color ForeColor
        {
            get
            {
                object o = ViewState["ForeColor"];
                if (o != null)
                    return (Color)o;
                return Color.Empty;
            }
            set
            {
                ViewState["ForeColor"] = value;
            }
        }

        /// <summary>
        /// Only the getter is overridden and it returns the base FontInfo, so the font is set
        /// through its subproperties. Render reads Size, Italic, Bold and Name from it and emits
        /// CSS declarations rather than a '.Font' entry.
        /// </summary>
        [
        Description("The font of upload control text elements"),
        Category("Appearance")
        ]
        public override FontInfo Font
        {
            get { return base.Font; }
        }

        #endregion

        #region Image resize props

        /// <summary>
        /// Image resize settings are only forwarded as entries; no image is processed anywhere in
        /// this class.
        /// </summary>
        [
        Description("Defines whether it is necessary to resize images before uploading"),
        Category("Upload"),
        DefaultValue(false)
        ]
        public bool ResizeImages
        {
            get
            {
                object o = ViewState["ResizeImages"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ResizeImages"] = value;
            }
        }

        /// <summary>
        /// The pixel targets default to 0 and are written only when nonzero. No range or aspect
        /// check is made on the numbers.
        /// </summary>
        [
        Description("The target size (in pixels) of the images if they are resized"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ImageSize
        {
            get
            {
                object o = ViewState["ImageSize"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ImageSize"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so only an explicit false produces an entry,
        /// '.ImagePreserveMetadata{False}'.
        /// </summary>
        [
        Description("Defines whether it is necessary to preserve original image metadata"),
        Category("Upload"),
        DefaultValue(true)
        ]
        public bool ImagePreserveMetadata
        {
            get
            {
                object o = ViewState["ImagePreserveMetadata"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ImagePreserveMetadata"] = value;
            }
        }

        [
        Description("The target width (in pixels) of the images if they are resized"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ImageWidth
        {
            get
            {
                object o = ViewState["ImageWidth"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ImageWidth"] = value;
            }
        }

        [
        Description("The target height (in pixels) of the images if they are resized"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ImageHeight
        {
            get
            {
                object o = ViewState["ImageHeight"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ImageHeight"] = value;
            }
        }

        /// <summary>
        /// Written as the enum name whenever it is not Fit.
        /// </summary>
        [
        Description("The resize mode for images. if they are resized"),
        Category("Upload"),
        DefaultValue(ResizeModes.Fit)
        ]
        public ResizeModes ImageResizeMode
        {
            get
            {
                object o = ViewState["ImageResizeMode"];
                if (o == null)
                    return ResizeModes.Fit;
                else
                    return (ResizeModes)o;
            }
            set
            {
                ViewState["ImageResizeMode"] = value;
            }
        }

        /// <summary>
        /// Compared with the 'jpeg' default using string Equals, which is case-sensitive. 'JPEG'
        /// therefore differs and is written as '.ImageResizeFormat{JPEG}', while 'jpeg' is omitted.
        /// Any text is accepted; nothing here limits the value to jpeg or png.
        /// </summary>
        [
        Description("The image format. Valid values are : 'jpeg', 'png"),
        Category("Upload"),
        DefaultValue("jpeg")
        ]
        public string ImageResizeFormat
        {
            get
            {
                // When the key is absent, this getter returns the literal 'jpeg' rather than null,
                // so the property never reads as null.
                return ViewState["ImageResizeFormat"] != null ? ViewState["ImageResizeFormat"].ToString() : "jpeg";
            }
            set
            {
                ViewState["ImageResizeFormat"] = value;
            }
        }

        /// <summary>
        /// Defaults to 90 and is written only when different; no range is enforced on the number.
        /// </summary>
        [
        Description("The quality of resized JPEG images and thumbnails"),
        Category("Upload"),
        DefaultValue(90),
        TypeConverter(typeof(Int32Converter))
        ]
        public int JpegQuality
        {
            get
            {
                object o = ViewState["JpegQuality"];
                if (o == null)
                    return 90;
                else
                    return (int)o;
            }
            set
            {
                ViewState["JpegQuality"] = value;
            }
        }

        /// <summary>
        /// Thumbnail settings follow the same scheme as the image settings above: stored per key
        /// and forwarded only when different from their attribute defaults.
        /// </summary>
        [
        Description("Defines whether image thumbnails will be uploaded with images"),
        Category("Upload"),
        DefaultValue(false)
        ]
        public bool UploadThumbnails
        {
            get
            {
                object o = ViewState["UploadThumbnails"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["UploadThumbnails"] = value;
            }
        }

        [
        Description("The size (in pixels) of the image thumbnails"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ThumbnailSize
        {
            get
            {
                object o = ViewState["ThumbnailSize"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ThumbnailSize"] = value;
            }
        }

        [
        Description("Defines whether it is necessary to preserve original image metadata"),
        Category("Upload"),
        DefaultValue(true)
        ]
        public bool ThumbnailPreserveMetadata
        {
            get
            {
                object o = ViewState["ThumbnailPreserveMetadata"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ThumbnailPreserveMetadata"] = value;
            }
        }

        [
        Description("The width (in pixels) of the image thumbnails"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ThumbnailWidth
        {
            get
            {
                object o = ViewState["ThumbnailWidth"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ThumbnailWidth"] = value;
            }
        }

        [
        Description("The height (in pixels) of the image thumbnails"),
        Category("Upload"),
        DefaultValue(0),
        TypeConverter(typeof(Int32Converter))
        ]
        public int ThumbnailHeight
        {
            get
            {
                object o = ViewState["ThumbnailHeight"];
                if (o == null)
                    return 0;
                else
                    return (int)o;
            }
            set
            {
                ViewState["ThumbnailHeight"] = value;
            }
        }

        [
        Description("The resize mode for images. if they are resized"),
        Category("Upload"),
        DefaultValue(ResizeModes.Fit)
        ]
        public ResizeModes ThumbnailResizeMode
        {
            get
            {
                object o = ViewState["ThumbnailResizeMode"];
                if (o == null)
                    return ResizeModes.Fit;
                else
                    return (ResizeModes)o;
            }
            set
            {
                ViewState["ThumbnailResizeMode"] = value;
            }
        }

        /// <summary>
        /// Uses the same case-sensitive comparison with 'jpeg' as ImageResizeFormat.
        /// </summary>
        [
        Description("Format of generated thumbnails. Valid values are : 'jpeg', 'png"),
        Category("Upload"),
        DefaultValue("jpeg")
        ]
        public string ThumbnailResizeFormat
        {
            get
            {
                return ViewState["ThumbnailResizeFormat"] != null ? ViewState["ThumbnailResizeFormat"].ToString() : "jpeg";
            }
            set
            {
                ViewState["ThumbnailResizeFormat"] = value;
            }
        }

        /// <summary>
        /// This property has no DefaultValue, and when unset the getter returns the shared
        /// string.Empty instance. Render's check against that instance treats it as empty, so
        /// nothing is written until a template is assigned.
        /// </summary>
        [
        Description("Template of thumbnail files naming"),
        Category("Upload")
        ]
        public string ThumbNameTemplate
        {
            get
            {
                object o = ViewState["ThumbNameTemplate"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["ThumbNameTemplate"] = value;
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Empty unless set. Render resolves the value to an absolute URL the same way as
        /// UploadHandler. The result reaches the page only when HelpUrl differs from the empty
        /// attribute default.
        /// </summary>
        [
        Description("URL of help page opening at help button click"),
        Category("Misc"),
        DefaultValue("")
        ]
        public string HelpUrl
        {
            get
            {
                object o = ViewState["HelpUrl"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["HelpUrl"] = value;
            }
        }

        /// <summary>
        /// Free text forwarded as a '.Tag{...}' entry once it is set to something non-empty.
        /// </summary>
        [
        Description("Custom tag defined for upload control instance"),
        Category("Misc"),
        DefaultValue("")
        ]
        public string Tag
        {
            get
            {
                object o = ViewState["Tag"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["Tag"] = value;
            }
        }


        #endregion

        #region JS Functions

        /// <summary>
        /// Name or expression of a client function. Render pastes it raw after 'onStart :' inside
        /// the options object, so it must be valid JavaScript at that position; for example,
        /// 'startHandler' gives 'onStart : startHandler,'. Because it has no default, a set value
        /// is also copied into the style entries.
        /// </summary>
        [
        Description("Javascript function calling at upload process start"),
        Category("Javascript")
        ]
        public string OnStart
        {
            get
            {
                object o = ViewState["OnStart"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnStart"] = value;
            }
        }

        /// <summary>
        /// Written raw into the options object as 'onError : value,' when non-empty, in the
        /// position fixed by Render's order of callbacks.
        /// </summary>
        [
        Description("Javascript function calling when error occured"),
        Category("Javascript")
        ]
        public string OnError
        {
            get
            {
                object o = ViewState["OnError"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnError"] = value;
            }
        }

        [
        Description("Javascript function calling at upload process pause"),
        Category("Javascript")
        ]
        public string OnPause
        {
            get
            {
                object o = ViewState["OnPause"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnPause"] = value;
            }
        }

        [
        Description("Javascript function calling at upload process cancel"),
        Category("Javascript")
        ]
        public string OnCancel
        {
            get
            {
                object o = ViewState["OnCancel"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnCancel"] = value;
            }
        }

        [
        Description("Javascript function calling at upload process completion"),
        Category("Javascript")
        ]
        public string OnComplete
        {
            get
            {
                object o = ViewState["OnComplete"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnComplete"] = value;
            }
        }

        [
        Description("Javascript function calling at file upload start"),
        Category("Javascript")
        ]
        public string OnFileStart
        {
            get
            {
                object o = ViewState["OnFileStart"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFileStart"] = value;
            }
        }

        [
        Description("Javascript function calling at file upload complete"),
        Category("Javascript")
        ]
        public string OnFileComplete
        {
            get
            {
                object o = ViewState["OnFileComplete"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFileComplete"] = value;
            }
        }

        [
        Description("Javascript function calling at file upload process cancel"),
        Category("Javascript")
        ]
        public string OnFileCancelled
        {
            get
            {
                object o = ViewState["OnFileCancelled"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFileCancelled"] = value;
            }
        }

        [
        Description("Javascript function calling at file upload process resume"),
        Category("Javascript")
        ]
        public string OnFileResumed
        {
            get
            {
                object o = ViewState["OnFileResumed"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFileResumed"] = value;
            }
        }

        /// <summary>
        /// Like the other callbacks in this group, a non-empty value is written both to the options
        /// object and to the style entries.
        /// </summary>
        [
        Description("Javascript function calling periodically during upload process"),
        Category("Javascript")
        ]
        public string OnFileProgress
        {
            get
            {
                object o = ViewState["OnFileProgress"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFileProgress"] = value;
            }
        }

        [
        Description("Javascript function calling when files added"),
        Category("Javascript")
        ]
        public string OnFilesAdd
        {
            get
            {
                object o = ViewState["OnFilesAdd"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFilesAdd"] = value;
            }
        }

        [
        Description("Javascript function calling when files removed"),
        Category("Javascript")
        ]
        public string OnFilesRemove
        {
            get
            {
                object o = ViewState["OnFilesRemove"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnFilesRemove"] = value;
            }
        }

        /// <summary>
        /// Unlike OnStart through OnFilesRemove, this property and the three image-resize callbacks
        /// are not written into the uploader options. They reach the page only as style entries
        /// such as '.OnPreviewLoaded{name}'.
        /// </summary>
        [
        Description("Javascript function called when image preview loaded for file"),
        Category("Javascript")
        ]
        public string OnPreviewLoaded
        {
            get
            {
                object o = ViewState["OnPreviewLoaded"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnPreviewLoaded"] = value;
            }
        }

        [
        Description("Javascript function called when image resize process started"),
        Category("Javascript")
        ]
        public string OnImagesResizeStart
        {
            get
            {
                object o = ViewState["OnImagesResizeStart"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnImagesResizeStart"] = value;
            }
        }

        [
        Description("Javascript function called periodiacally during image resize process"),
        Category("Javascript")
        ]
        public string OnImagesResizeProgress
        {
            get
            {
                object o = ViewState["OnImagesResizeProgress"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnImagesResizeProgress"] = value;
            }
        }

        [
        Description("Javascript function called when image resize process completed"),
        Category("Javascript")
        ]
        public string OnImagesResizeComplete
        {
            get
            {
                object o = ViewState["OnImagesResizeComplete"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["OnImagesResizeComplete"] = value;
            }
        }

        /// <summary>
        /// When set, Render defines a global function with this name that clicks the _btnUpload
        /// element. For example, StartMethod 'beginUpload' with ID 'up1' gives 'function
        /// beginUpload() { $('#up1_btnUpload').click(); }'. The name must therefore be a valid
        /// JavaScript identifier.
        /// </summary>
        [
        Description("Name of the generated javascript function starting upload"),
        Category("Javascript")
        ]
        public string StartMethod
        {
            get
            {
                object o = ViewState["StartMethod"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["StartMethod"] = value;
            }
        }

        /// <summary>
        /// Same pattern as StartMethod; the generated function clicks the element with the
        /// _btnPause suffix.
        /// </summary>
        [
        Description("Name of the generated javascript function pausing upload"),
        Category("Javascript")
        ]
        public string PauseMethod
        {
            get
            {
                object o = ViewState["PauseMethod"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["PauseMethod"] = value;
            }
        }

        /// <summary>
        /// Same pattern as StartMethod; the generated function clicks the element with the
        /// _btnCancel suffix.
        /// </summary>
        [
        Description("Name of the generated javascript function cancelling upload"),
        Category("Javascript")
        ]
        public string CancelMethod
        {
            get
            {
                object o = ViewState["CancelMethod"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["CancelMethod"] = value;
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// Marked Obsolete but still stored under its own key, independent of UploadButtonVisible;
        /// neither getter reads the other's value. Because Render finds properties by reflection,
        /// setting either one to false writes its own entry, for example
        /// '.ShowUploadButton{False}'.
        /// </summary>
        [
        Description("Defines whether the upload button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true),
        Obsolete("Please use UploadButtonVisible property")
        ]
        public bool ShowUploadButton
        {
            get
            {
                object o = ViewState["ShowUploadButton"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ShowUploadButton"] = value;
            }
        }

        [
        Description("Defines whether the cancel button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true),
        Obsolete("Please use CancelButtonVisible property")
        ]
        public bool ShowCancelButton
        {
            get
            {
                object o = ViewState["ShowCancelButton"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ShowCancelButton"] = value;
            }
        }

        /// <summary>
        /// Defaults to false, so only true is written, as '.ShowHelpButton{True}'.
        /// </summary>
        [
        Description("Defines whether the help button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(false),
        Obsolete("Please use HelpButtonVisible property")
        ]
        public bool ShowHelpButton
        {
            get
            {
                object o = ViewState["ShowHelpButton"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ShowHelpButton"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so hiding the button writes '.UploadButtonVisible{False}'. The markup
        /// for the button div is rendered either way.
        /// </summary>
        [
        Description("Defines whether the upload button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool UploadButtonVisible
        {
            get
            {
                object o = ViewState["UploadButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["UploadButtonVisible"] = value;
            }
        }

        /// <summary>
        /// Controls the element rendered with the _btnPause suffix by the same default-true rule.
        /// The generated PauseMethod clicks that element whether or not it is shown.
        /// </summary>
        [
        Description("Defines whether the upload button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool PauseButtonVisible
        {
            get
            {
                object o = ViewState["PauseButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["PauseButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the cancel button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool CancelButtonVisible
        {
            get
            {
                object o = ViewState["CancelButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["CancelButtonVisible"] = value;
            }
        }

        /// <summary>
        /// Defaults to false, unlike the other button flags, so only true produces an entry.
        /// </summary>
        [
        Description("Defines whether the help button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(false)
        ]
        public bool HelpButtonVisible
        {
            get
            {
                object o = ViewState["HelpButtonVisible"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["HelpButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the add button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool AddButtonVisible
        {
            get
            {
                object o = ViewState["AddButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["AddButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the remove button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool RemoveButtonVisible
        {
            get
            {
                object o = ViewState["RemoveButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["RemoveButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the clear button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool ClearButtonVisible
        {
            get
            {
                object o = ViewState["ClearButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ClearButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the grid view button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool GridViewButtonVisible
        {
            get
            {
                object o = ViewState["GridViewButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["GridViewButtonVisible"] = value;
            }
        }

        [
        Description("Defines whether the thumbnails view button should be visible in the user interface"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool ThumbsViewButtonVisible
        {
            get
            {
                object o = ViewState["ThumbsViewButtonVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ThumbsViewButtonVisible"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so only an explicit false produces an entry.
        /// </summary>
        [
        Description("Defines whether file comments should be allowed for users"),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool AllowFileComments
        {
            get
            {
                object o = ViewState["AllowFileComments"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["AllowFileComments"] = value;
            }
        }

        /// <summary>
        /// Both column flags default to true and are written only when switched off.
        /// </summary>
        [
        Description("Defines whether size column should be visible in files list."),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool SizeColumnVisible
        {
            get
            {
                object o = ViewState["SizeColumnVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["SizeColumnVisible"] = value;
            }
        }

        [
        Description("Defines whether progress column should be visible in files list."),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool ProgressColumnVisible
        {
            get
            {
                object o = ViewState["ProgressColumnVisible"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ProgressColumnVisible"] = value;
            }
        }        

        /// <summary>
        /// Stored as the enum name string rather than the boxed enum, and parsed back on every
        /// read.
        /// </summary>
        [
        Description("Behavior of the program in case of file part existence."),
        Category("Upload"),
        DefaultValue(ExistenceBehaviors.Resume)
        ]
        public ExistenceBehaviors ExistenceBehavior
        {
            get
            {
                object o = ViewState["ExistenceBehavior"];
                if (o == null)
                    return ExistenceBehaviors.Resume;
                else
                {
                    try
                    {
                        // Enum.Parse is case-sensitive and also accepts numeric text. Any failure,
                        // such as a name the enum does not define, falls back to Resume instead of
                        // throwing.
                        return (ExistenceBehaviors)Enum.Parse(typeof(ExistenceBehaviors), o.ToString());
                    }
                    catch
                    {
                        return ExistenceBehaviors.Resume;
                    }
                }
            }
            set
            {
                // The value is stored as its name, for example 'Resume', which the getter parses
                // back.
                ViewState["ExistenceBehavior"] = value.ToString();
            }
        }

        /// <summary>
        /// Uses the same name-string storage and parse-with-fallback scheme as ExistenceBehavior,
        /// with Both as the fallback.
        /// </summary>
        [
        Description("Available view for the user interface."),
        Category("Behavior"),
        DefaultValue(AvailableViews.Both)
        ]
        public AvailableViews AvailableView
        {
            get
            {
                object o = ViewState["AvailableView"];
                if (o == null)
                    return AvailableViews.Both;
                else
                {
                    try
                    {
                        return (AvailableViews)Enum.Parse(typeof(AvailableViews), o.ToString());
                    }
                    catch
                    {
                        return AvailableViews.Both;
                    }
                }
            }
            set
            {
                ViewState["AvailableView"] = value.ToString();
            }
        }

        /// <summary>
        /// Written like any other string setting when non-empty, as a '.LicenseKey{...}' style
        /// entry. This class does nothing else with the value.
        /// </summary>
        [
        Description("Used to register full version of control."),
        Category("Misc"),
        DefaultValue("")
        ]
        public string LicenseKey
        {
            get
            {
                object o = ViewState["LicenseKey"];
                if (o == null)
                    return string.Empty;
                else
                    return o.ToString();
            }
            set
            {
                ViewState["LicenseKey"] = value;
            }
        }

        /// <summary>
        /// When true, Render returns right after the markup, so neither the jQuery initialization
        /// nor the Start, Pause and Cancel functions are emitted. The style block with all its
        /// setting entries is still written.
        /// </summary>
        [
        Description("Defines activation of free mode."),
        Category("Misc"),
        DefaultValue(false)
        ]
        public bool FreeMode
        {
            get
            {
                object o = ViewState["FreeMode"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["FreeMode"] = value;
            }
        }

        [
        Description("Show or not background image in grod and thumnails view."),
        Category("Appearance"),
        DefaultValue(true)
        ]
        public bool ShowBackgroundImage
        {
            get
            {
                object o = ViewState["ShowBackgroundImage"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["ShowBackgroundImage"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so only false produces an entry.
        /// </summary>
        [
        Description("Determines whether error messages should be displayed in a popup window."),
        Category("Behavior"),
        DefaultValue(true)
        ]
        public bool DisplayErrorMessages
        {
            get
            {
                object o = ViewState["DisplayErrorMessages"];
                if (o == null)
                    return true;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["DisplayErrorMessages"] = value;
            }
        }

        /// <summary>
        /// Unlike UploadHandler and HelpUrl, this URL and the icon URLs below are not passed
        /// through ResolveUrl. They are written verbatim and only when they differ from their
        /// root-relative defaults.
        /// </summary>
        [
        Description("Url to the background image."),
        Category("Appearance"),
        DefaultValue("/Images/drop.png")
        ]
        public string BackgroundImageUrl
        {
            get
            {
                // The default is rooted at the site root, not the application root, so it points
                // outside a virtual directory.
                object o = ViewState["BackgroundImageUrl"];
                if (o == null)
                    return "/Images/drop.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["BackgroundImageUrl"] = value;
            }
        }

        /// <summary>
        /// All the icon properties share one scheme: a default under /Images and an entry such as
        /// '.AddButtonIcon{url}' only when changed.
        /// </summary>
        [
        Description("Url to the icon for add button."),
        Category("Appearance"),
        DefaultValue("/Images/add.png")
        ]
        public string AddButtonIcon
        {
            get
            {
                object o = ViewState["AddButtonIcon"];
                if (o == null)
                    return "/Images/add.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["AddButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for remove button."),
        Category("Appearance"),
        DefaultValue("/Images/remove.png")
        ]
        public string RemoveButtonIcon
        {
            get
            {
                object o = ViewState["RemoveButtonIcon"];
                if (o == null)
                    return "/Images/remove.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["RemoveButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for clear button."),
        Category("Appearance"),
        DefaultValue("/Images/clear.png")
        ]
        public string ClearButtonIcon
        {
            get
            {
                object o = ViewState["ClearButtonIcon"];
                if (o == null)
                    return "/Images/clear.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["ClearButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for grid view button."),
        Category("Appearance"),
        DefaultValue("/Images/gridview.png")
        ]
        public string GridViewButtonIcon
        {
            get
            {
                object o = ViewState["GridViewButtonIcon"];
                if (o == null)
                    return "/Images/gridview.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["GridViewButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for thumbs view button."),
        Category("Appearance"),
        DefaultValue("/Images/thumbsview.png")
        ]
        public string ThumbsViewButtonIcon
        {
            get
            {
                object o = ViewState["ThumbsViewButtonIcon"];
                if (o == null)
                    return "/Images/thumbsview.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["ThumbsViewButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for cancel button."),
        Category("Appearance"),
        DefaultValue("/Images/cancel.png")
        ]
        public string CancelButtonIcon
        {
            get
            {
                object o = ViewState["CancelButtonIcon"];
                if (o == null)
                    return "/Images/cancel.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["CancelButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for pause button."),
        Category("Appearance"),
        DefaultValue("/Images/pause.png")
        ]
        public string PauseButtonIcon
        {
            get
            {
                object o = ViewState["PauseButtonIcon"];
                if (o == null)
                    return "/Images/pause.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["PauseButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for upload button."),
        Category("Appearance"),
        DefaultValue("/Images/upload.png")
        ]
        public string UploadButtonIcon
        {
            get
            {
                object o = ViewState["UploadButtonIcon"];
                if (o == null)
                    return "/Images/upload.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["UploadButtonIcon"] = value;
            }
        }

        [
        Description("Url to the icon for help button."),
        Category("Appearance"),
        DefaultValue("/Images/help.png")
        ]
        public string HelpButtonIcon
        {
            get
            {
                object o = ViewState["HelpButtonIcon"];
                if (o == null)
                    return "/Images/help.png";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["HelpButtonIcon"] = value;
            }
        }

        /// <summary>
        /// Defaults to false, so only true produces an entry.
        /// </summary>
        [
        Description("Detrmines whether Ultimate uploader should automatically detect user language."),
        Category("Appearance"),
        DefaultValue(false)
        ]
        public bool LanguageAutoDetect
        {
            get
            {
                object o = ViewState["LanguageAutoDetect"];
                if (o == null)
                    return false;
                else
                    return (bool)o;
            }
            set
            {
                ViewState["LanguageAutoDetect"] = value;
            }
        }

        /// <summary>
        /// The '{0}' placeholder is not filled in by this class. The pattern is written verbatim,
        /// and only when it differs from the default.
        /// </summary>
        [
        Description("Url to the xml file with translation."),
        Category("Appearance"),
        DefaultValue("Extra/Languages/Language_{0}.xml")
        ]
        public string LanguageFile
        {
            get
            {
                object o = ViewState["LanguageFile"];
                if (o == null)
                    return "Extra/Languages/Language_{0}.xml";
                else
                    return o.ToString();
            }
            set
            {
                ViewState["LanguageFile"] = value;
            }
        }

        #endregion
        #endregion

        #region Functions
        /// <summary>
        /// Builds the whole widget by hand and never calls base.Render, so the control's own tag
        /// and its attributes, such as CssClass, are not emitted. The output order is: drop-zone
        /// div, script include, style block, frame table and then, unless FreeMode is set, the
        /// initialization script.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Prefix for every generated element id and for the jQuery selector. It uses the plain
            // ID rather than ClientID and falls back to 'ctrl' when ID is unset; for example, ID
            // 'up1' gives 'up1_btnUpload'.
            string cid = string.IsNullOrEmpty(ID) ? "ctrl" : ID;
            // Only an empty string can fail this test, because null reads back as the Upload.ashx
            // default.
            if (string.IsNullOrEmpty(UploadHandler))
                throw new ApplicationException("Please specify the address of the server handler for\n receiving files of your Ultimate Uploader component.");

            string handler = ResolveUrl(UploadHandler);
            if (!handler.ToLower().StartsWith("http://") && !handler.ToLower().StartsWith("https://"))
            {
                // Authority includes the port when it is not the scheme's default. The trim
                // prevents a doubled slash when the rooted path is appended.
                string basePath = Page.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority;
                if (basePath.EndsWith("/"))
                    basePath = basePath.TrimEnd('/');
                // ResolveUrl runs a second time on the already resolved value. The Uri constructor
                // throws UriFormatException if the concatenation is not a valid absolute URI, and
                // this statement sits outside the try block below.
                Uri uriHandler = new Uri(basePath + ResolveUrl(handler));
                handler = uriHandler.AbsoluteUri;
            }
            // HelpUrl gets the same treatment and is computed even when empty. Its result matters
            // only if the property loop writes the HelpUrl entry.
            string helpUrl = ResolveUrl(HelpUrl);
            if (!helpUrl.ToLower().StartsWith("http://") && !helpUrl.ToLower().StartsWith("https://"))
            {
                string basePath = Page.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority;
                if (basePath.EndsWith("/"))
                    basePath = basePath.TrimEnd('/');
                Uri uriHelp = new Uri(basePath + ResolveUrl(helpUrl));
                helpUrl = uriHelp.AbsoluteUri;
            }
            // The URL of the embedded UploaderInit.js resource comes from the assembly of
            // GetType(), so the script must be embedded in the assembly of the runtime type.
            string jsFile = Page.ClientScript.GetWebResourceUrl(GetType(), "GalriTor.UltimateUploader.Extra.Scripts.UploaderInit.js");
            // Sets floors of 200 high and 400 wide. Unit.Value is used as pixels whatever the unit
            // type, so an unset size (value 0) takes the floor; for example, 150px becomes 200
            // while 480px stays 480.
            double height = (Height.Value < 200) ? 200 : Height.Value;
            double width = (Width.Value < 400) ? 400 : Width.Value;
            string backColor = ColorToString(BackColor);
            string foreColor = ColorToString(ForeColor);
            // fontSize feeds the FontInfo case in the loop. It is empty for an empty size and for
            // units other than px and pt, and then no font-size entry is written.
            string fontSize = FontUnitToString(Font.Size);
            // Seed CSS for the .MainTable wrapper. Doubled braces come out of string.Format as
            // single braces, giving for example '.MainTable { background:transparent; width:600px;
            // height:400px; }'.
            StringBuilder css = new StringBuilder(string.Format(
                ".MainTable\n{{ background:transparent; width:{0}px; height:{1}px; }}\n" +
                ".MainTable td\n{{ height:10px; }}\n" +
                ".MainTable td tr, .MainTable td th {{ padding: 0; }}",
                width, height
                ));
            // val holds the default and then the current value, output the value written into the
            // entry, and copy says whether the generic entry is appended at all.
            object val = null;
            object output = val;
            bool copy = true;
            // GetProperties returns every public property of the runtime type, including those
            // inherited from WebControl and the obsolete ones above. The module test below keeps
            // only properties declared in the module of this type.
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                // Reset for each property so that a default or copy flag from the previous
                // property cannot leak into this one.
                val = null;
                output = val;
                copy = true;

                // A DefaultValue attribute, matched by its simple type name, sets val to the
                // declared default. Properties without one keep val null and can pass only the
                // first branch of the test below.
                foreach (object a in prop.GetCustomAttributes(true))
                {
                    if (a.GetType().Name == "DefaultValueAttribute")
                        val = ((DefaultValueAttribute)a).Value;
                }

                // An exception while reading or formatting one property skips only that property.
                // The catch is empty, so the remaining properties are still processed and written.
                try
                {
                    // The first branch requires no declared default and a current value that is
                    // non-null and not the string.Empty instance. The second branch requires a
                    // declared default that does not Equal the current value. For example,
                    // ChunkSize 131072 against the default 65536L passes the second branch, while
                    // an unchanged Upload.ashx fails it and produces no entry.
                    if (prop.Module.Equals(GetType().Module))
                        if (val == null && prop.GetValue(this, null) != null && prop.GetValue(this, null) != (object)string.Empty ||
                            val != null && !val.Equals(prop.GetValue(this, null)))
                        {
                            // From here val holds the current value; output starts equal to it and
                            // is replaced below by a string form.
                            val = prop.GetValue(this, null);
                            output = val;
                            if (val != null)
                            {
                                // Dispatch is on the full type name. FontInfo expands into several
                                // entries, Color becomes hex, and anything else uses ToString, so
                                // enums give their names and booleans give 'True' or 'False'.
                                switch (prop.PropertyType.FullName)
                                {
                                    // Writes up to four entries of the form ';s=css-declaration'
                                    // with no property selector. For example, 12pt bold Arial
                                    // gives
                                    // ';s=font-size:16px;s=font-weight:bold;s=font-family:Arial'.
                                    // Clearing copy stops a '.Font{...}' entry from following.
                                    // Font is never null and has no default, so this runs on every
                                    // render.
                                    case "System.Web.UI.WebControls.FontInfo":
                                        if (!string.IsNullOrEmpty(fontSize)) css.AppendFormat(";s=font-size:{0}px", fontSize);
                                        if (Font.Italic) css.AppendFormat(";s={0}", "font-style:italic");
                                        if (Font.Bold) css.AppendFormat(";s={0}", "font-weight:bold");
                                        if (!string.IsNullOrEmpty(Font.Name)) css.AppendFormat(";s=font-family:{0}", Font.Name);
                                        copy = false;
                                        break;
                                    // An empty colour maps to an empty string and clears copy, so
                                    // an unset BackColor or ForeColor writes nothing. A set colour
                                    // yields an entry such as '.BackColor{#FF0AC8}'.
                                    case "System.Drawing.Color":
                                        output = ColorToString((Color)val);
                                        copy = !string.IsNullOrEmpty(output.ToString());
                                        break;
                                    default:
                                        output = val.ToString();
                                        break;
                                }
                            }
                            // The raw setting is replaced with the absolute URLs computed at the
                            // top, so these two entries carry full URLs whenever they are written.
                            if (prop.Name == "UploadHandler")
                                output = handler;
                            if (prop.Name == "HelpUrl")
                                output = helpUrl;
                            // The entry format is ';s=.' + name + '{value}', for example
                            // ';s=.ConcurrentUploads{3}'. The property name is spliced into the
                            // format string, and the value is inserted without escaping.
                            if (copy)
                                css.AppendFormat(";s=." + prop.Name + "{{{0}}}", output);
                        }
                }
                catch (Exception)
                {
                }
            }

            // The outer drop-zone div fixes the widget at the floored width and height and centres
            // it with automatic margins.
            writer.WriteLine(string.Format("<div style='max-width:{1}px; margin:0px auto; width:{1}px; height:{0}px;' id='{2}_dropZoneDiv'>", height, width, cid));
            // The script include precedes the style block and the markup that it works on.
            writer.WriteLine(string.Format("<script type='text/javascript' src=\"{0}\"></script>", jsFile));
            // The seed CSS and every ';s=' entry are written together inside one style element.
            writer.WriteLine(string.Format("<style> {0} </style>", css.ToString()));
            writer.WriteLine("<div class='MainTable' id='" + cid + "_upCont'>");
            writer.WriteLine("<table id=\"{0}_tblUploader\">", cid);
            writer.WriteLine("<tr><td colspan='3' style='height:35px'>");
            // The toolbar placeholders are empty divs with fixed id suffixes. The generated Start,
            // Pause and Cancel functions depend on the _btnUpload, _btnPause and _btnCancel
            // suffixes, so renaming one of them here breaks its function. The add button carries
            // the same UploadButton class as _btnUpload.
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnAdd' class='UploadButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnRemove' class='RemoveButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnCancel' class='CancelButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnPause' class='PauseButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnUpload' class='UploadButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnClear' class='ClearButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnGridView' class='GridViewButton'></div>");
            writer.WriteLine("<div style='float: left;display:inline;' id='" + cid + "_btnThumbsView' class='ThumbsViewButton'></div>");
            // The help button alone floats right, and its div also closes the toolbar cell and
            // row.
            writer.WriteLine("<div style='float: right;display:inline;' id='" + cid + "_btnHelp' class='HelpButton'></div></td></tr>");
            writer.WriteLine("<tr style='height:100%;'><td style='width:10px;'>&nbsp;</td>");
            // The main frame wires mouseup and mousedown to functions named cid + '_frameDiv_Up'
            // and cid + '_frameDiv_Down'. Those functions must exist on the page under the same
            // cid prefix.
            writer.WriteLine("<td style='vertical-align:top;'><div onmouseup='" + cid + "_frameDiv_Up(event);' onmousedown='" + cid + "_frameDiv_Down(event);' class='UploaderMainFrame' id='" + cid + "_frameDiv'></div></td>");
            writer.WriteLine("<td style='width:10px;'>&nbsp;</td></tr>");
            writer.WriteLine("</table></div></div>");
            // In free mode, output stops here, after the markup and style block but before any
            // initialization script.
            if (FreeMode)
                return;

            writer.WriteLine();
            writer.WriteLine("<script type='text/javascript'>");
            // Applies the jQuery 'uploader' plugin to the element whose id equals cid once the DOM
            // is ready. jQuery itself must already be on the page, because this control does not
            // load it.
            writer.WriteLine("$(document).ready(function(){ $('#" + cid + "').uploader(");
            writer.WriteLine("{");
            // Each non-empty callback is written raw as 'name : value,' in a fixed order. An empty
            // callback property writes no line at all rather than a null member.
            if (!string.IsNullOrEmpty(OnStart))
                writer.WriteLine("onStart : " + OnStart + ",");
            if (!string.IsNullOrEmpty(OnComplete))
                writer.WriteLine("onComplete : " + OnComplete + ",");
            if (!string.IsNullOrEmpty(OnPause))
                writer.WriteLine("onPause : " + OnPause + ",");
            if (!string.IsNullOrEmpty(OnCancel))
                writer.WriteLine("onCancel : " + OnCancel + ",");
            if (!string.IsNullOrEmpty(OnFileStart))
                writer.WriteLine("onFileStart : " + OnFileStart + ",");
            if (!string.IsNullOrEmpty(OnFileComplete))
                writer.WriteLine("onFileComplete : " + OnFileComplete + ",");
            if (!string.IsNullOrEmpty(OnFileCancelled))
                writer.WriteLine("onFileCancelled : " + OnFileCancelled + ",");
            if (!string.IsNullOrEmpty(OnFileResumed))
                writer.WriteLine("onFileResumed : " + OnFileResumed + ",");
            if (!string.IsNullOrEmpty(OnFileProgress))
                writer.WriteLine("onFileProgress : " + OnFileProgress + ",");
            if (!string.IsNullOrEmpty(OnError))
                writer.WriteLine("onError : " + OnError + ",");
            if (!string.IsNullOrEmpty(OnFilesAdd))
                writer.WriteLine("onFilesAdd : " + OnFilesAdd + ",");
            if (!string.IsNullOrEmpty(OnFilesRemove))
                writer.WriteLine("onFilesRemove : " + OnFilesRemove + ",");
            // A fixed final member means every callback line can end with a comma and the object
            // literal stays valid even when no callbacks are set.
            writer.WriteLine("dummystring : ''");
            writer.WriteLine("}); });");
            writer.WriteLine();
            // Each trigger function is emitted only when its name is set. It clicks the matching
            // toolbar div through jQuery, so it works only after the plugin has bound that
            // element.
            if (!string.IsNullOrEmpty(StartMethod))
            {
                writer.WriteLine("function " + StartMethod + "()");
                writer.WriteLine("{ $('#" + cid + "_btnUpload').click(); }");
                writer.WriteLine();
            }
            if (!string.IsNullOrEmpty(PauseMethod))
            {
                writer.WriteLine("function " + PauseMethod + "()");
                writer.WriteLine("{ $('#" + cid + "_btnPause').click(); }");
                writer.WriteLine();
            }
            if (!string.IsNullOrEmpty(CancelMethod))
            {
                writer.WriteLine("function " + CancelMethod + "()");
                writer.WriteLine("{ $('#" + cid + "_btnCancel').click(); }");
                writer.WriteLine();
            }
            // This closes the one script element that holds both the ready call and any trigger
            // functions.
            writer.WriteLine("</script>");
        }

        /// <summary>
        /// Returns '#RRGGBB' with uppercase hex digits taken from the R, G and B channels, dropping
        /// alpha. Only Color.Empty yields an empty string; Color.Transparent gives '#FFFFFF', and
        /// FromArgb(255, 10, 200) gives '#FF0AC8'.
        /// </summary>
        private string ColorToString(Color color)
        {
            return color.IsEmpty ? string.Empty : "#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        /// <summary>
        /// Returns a pixel size as text, or an empty string for an empty size or any unit other
        /// than pixels and points. Points are scaled by 96/72 and the double is printed with a dot
        /// whatever the culture.
        /// Example: 12pt gives 16, 10pt gives 13.333...
        /// </summary>
        private string FontUnitToString(FontUnit fu)
        {
            if (fu.IsEmpty)
                return string.Empty;
            switch (fu.Unit.Type)
            {
                case UnitType.Pixel:
                    return fu.Unit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case UnitType.Point:
                    double pts = fu.Unit.Value * 96.0d / 72.0d;
                    return pts.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }
        #endregion
    }
    #endregion
}
