/*
 * Defines an ASP.NET server control whose settings, all but Font, live in ViewState, each getter
 * returning a fixed default when its entry is absent. Render reads these properties, turns the
 * handler and help URLs into absolute ones against the current request, clamps the size, and
 * builds an init script holding only settings that differ from their defaults. It then writes
 * fixed markup, an embedded script reference and that script. Unless FreeMode is set, it goes on
 * to write lines for any Javascript callback names and optional named functions. ColorToString and
 * FontUnitToString turn styling values into option strings, where an empty result suppresses the
 * option.
 */
namespace GalriTor.UltimateUploader {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Web;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    [ToolboxData("<{0}:UltimateUploader Height=400px Width=600px runat=server></{0}:UltimateUploader>")]
    [Designer(typeof(UltimateUploaderDesigner))]
    public class UltimateUploader : WebControl {

        /// <summary>
        /// Render throws when this is empty and otherwise makes the resolved value absolute before
        /// putting it into the init script; a missing entry yields the built-in default string.
        /// </summary>
        [Description("The url of the handler that receives uploaded files.")]
        [Category("Upload")]
        [DefaultValue("Upload.ashx")]
        public string UploadHandler {
            get {
                // Getter and setter share one ViewState key, as every ViewState-backed property
                // here does, so values survive postbacks only while view state is enabled.
                object value = ViewState[StringCache.k(-1932655915)];
                return (value == null ? StringCache.k(-1932655927) : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655915)] = value;
            }
        }

        /// <summary>
        /// Reaches the client only when ChunkMode is not Auto. The setter stores a boxed long,
        /// which the getter's (long) unboxing cast requires.
        /// </summary>
        [Description("The size (in bytes) of the chunks sent to the server.")]
        [Category("Upload")]
        [DefaultValue(65536L)]
        [TypeConverter(typeof(Int64Converter))]
        public long ChunkSize {
            get {
                object value = ViewState[StringCache.k(-1932655983)];
                return (value == null ? 65536 : (long)value);
            }
            set {
                ViewState[StringCache.k(-1932655983)] = value;
            }
        }

        /// <summary>
        /// Has no default: an absent entry gives null, and Render emits the filter only when it is
        /// neither null nor empty.
        /// </summary>
        [Description("The filter of file types allowed for upload to the server.")]
        [Category("Upload")]
        public string FileTypesFilter {
            get {
                return (ViewState[StringCache.k(-1932655877)] == null ? null :
                    ViewState[StringCache.k(-1932655877)].ToString());
            }
            set {
                ViewState[StringCache.k(-1932655877)] = value;
            }
        }

        /// <summary>
        /// Zero, the default, makes Render write no size option; any other value, for example
        /// 1048576, is formatted into the init script unchanged.
        /// </summary>
        [Description("The maximum size (in bytes) of the file that can be uploaded to the server.")]
        [Category("Upload")]
        [DefaultValue(0L)]
        [TypeConverter(typeof(Int64Converter))]
        public long MaxFileSize {
            get {
                object value = ViewState[StringCache.k(-1932655999)];
                return (value == null ? 0 : (long)value);
            }
            set {
                ViewState[StringCache.k(-1932655999)] = value;
            }
        }

        /// <summary>
        /// Uses 0 as its default and is emitted only when non-zero, independently of MaxFilesCount.
        /// </summary>
        [Description("The minimum files count allowable for upload.")]
        [Category("Upload")]
        [DefaultValue(0)]
        [TypeConverter(typeof(Int32Converter))]
        public int MinFilesCount {
            get {
                object value = ViewState[StringCache.k(-1932655949)];
                return (value == null ? 0 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932655949)] = value;
            }
        }

        /// <summary>
        /// Same rule as MinFilesCount: 0 is the default and is left out of the init script.
        /// </summary>
        [Description("The maximum files count allowable for upload.")]
        [Category("Upload")]
        [DefaultValue(0)]
        [TypeConverter(typeof(Int32Converter))]
        public int MaxFilesCount {
            get {
                object value = ViewState[StringCache.k(-1932655961)];
                return (value == null ? 0 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932655961)] = value;
            }
        }

        /// <summary>
        /// Render omits the option at its default of 1, so setting 1 explicitly and leaving it
        /// unset give the same output; 0 or negative values are emitted unchanged.
        /// </summary>
        [Description("The maximum number of parallel uploads.")]
        [Category("Upload")]
        [DefaultValue(1)]
        [TypeConverter(typeof(Int32Converter))]
        public int ConcurrentUploads {
            get {
                object value = ViewState[StringCache.k(-1932656037)];
                return (value == null ? 1 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932656037)] = value;
            }
        }

        /// <summary>
        /// Auto suppresses both the mode option and ChunkSize in Render; any other mode emits the
        /// mode name followed by ChunkSize.
        /// </summary>
        [Description("The mode defining automatically or manually the sizes of chunks will be defined")]
        [Category("Upload")]
        [DefaultValue(ChunkModes.Auto)]
        public ChunkModes ChunkMode {
            get {
                object value = ViewState[StringCache.k(-1932656013)];
                return (value == null ? ChunkModes.Auto : (ChunkModes)ViewState[StringCache.k(-1932656013)]);
            }
            set {
                ViewState[StringCache.k(-1932656013)] = value;
            }
        }

        /// <summary>
        /// Overridden to keep the colour in this control's own ViewState entry instead of going
        /// through the base implementation, so Render reads it here and passes it to ColorToString.
        /// </summary>
        [Description("The color of upload control background")]
        [Category("Appearance")]
        [TypeConverter(typeof(WebColorConverter))]
        public override Color BackColor {
            get {
                object value = ViewState[StringCache.k(-1932656029)];
                // Color.Empty makes ColorToString return an empty string, so no colour option
                // is emitted.
                return (value == null ? Color.Empty : (Color)value);
            }
            set {
                ViewState[StringCache.k(-1932656029)] = value;
            }
        }

        /// <summary>
        /// Same storage and Color.Empty default as BackColor; an empty colour yields no foreground
        /// option.
        /// </summary>
        [Description("The color of upload control foreground")]
        [Category("Appearance")]
        [TypeConverter(typeof(WebColorConverter))]
        public override Color ForeColor {
            get {
                object value = ViewState[StringCache.k(-1932656109)];
                return (value == null ? Color.Empty : (Color)value);
            }
            set {
                ViewState[StringCache.k(-1932656109)] = value;
            }
        }

        /// <summary>
        /// Overridden only to attach designer attributes; the FontInfo still comes from the base
        /// control, and Render reads its Name, Size, Italic and Bold.
        /// </summary>
        [Description("The font of upload control text elements")]
        [Category("Appearance")]
        public override FontInfo Font {
            get {
                return base.Font;
            }
        }

        /// <summary>
        /// Emitted only when true, so the init script receives the formatted value True and never
        /// False.
        /// </summary>
        [Description("Defines whether it is necessary to resize images before uploading")]
        [Category("Upload")]
        [DefaultValue(false)]
        public bool ResizeImages {
            get {
                object value = ViewState[StringCache.k(-1932656125)];
                return (value == null ? false : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932656125)] = value;
            }
        }

        /// <summary>
        /// Written whenever non-zero, independently of ResizeImages, so a size is emitted even when
        /// ResizeImages is false.
        /// </summary>
        [Description("The target size (in pixels) of the images if they are resized")]
        [Category("Upload")]
        [DefaultValue(0)]
        [TypeConverter(typeof(Int32Converter))]
        public int ImageSize {
            get {
                object value = ViewState[StringCache.k(-1932656076)];
                return (value == null ? 0 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932656076)] = value;
            }
        }

        /// <summary>
        /// 90 is both the getter default and the value Render skips: 75 is emitted, while 90 never
        /// appears in the init script.
        /// </summary>
        [Description("The quality of resized JPEG images and thumbnails")]
        [Category("Upload")]
        [DefaultValue(90)]
        [TypeConverter(typeof(Int32Converter))]
        public int JpegQuality {
            get {
                object value = ViewState[StringCache.k(-1932656092)];
                return (value == null ? 90 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932656092)] = value;
            }
        }

        /// <summary>
        /// Like ResizeImages, written only when true; ThumbnailSize and ThumbNameTemplate are
        /// emitted on their own conditions whatever this flag holds.
        /// </summary>
        [Description("Defines whether image thumbnails will be uploaded with images")]
        [Category("Upload")]
        [DefaultValue(false)]
        public bool UploadThumbnails {
            get {
                object value = ViewState[StringCache.k(-1932655658)];
                return (value == null ? false : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932655658)] = value;
            }
        }

        [Description("The size (in pixels) of the image thumbnails")]
        [Category("Upload")]
        [DefaultValue(0)]
        [TypeConverter(typeof(Int32Converter))]
        public int ThumbnailSize {
            get {
                object value = ViewState[StringCache.k(-1932655665)];
                return (value == null ? 0 : (int)value);
            }
            set {
                ViewState[StringCache.k(-1932655665)] = value;
            }
        }

        /// <summary>
        /// An absent entry gives an empty string, which Render treats as unset.
        /// </summary>
        [Description("Template of thumbnail files naming")]
        [Category("Upload")]
        public string ThumbNameTemplate {
            get {
                object value = ViewState[StringCache.k(-1932655645)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655645)] = value;
            }
        }

        /// <summary>
        /// Render's emit test uses this raw value, while the value it emits is the absolute form
        /// computed from it earlier.
        /// </summary>
        [Description("URL of help page opening at help button click")]
        [Category("Misc")]
        [DefaultValue("")]
        public string HelpUrl {
            get {
                object value = ViewState[StringCache.k(-1932655717)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655717)] = value;
            }
        }

        /// <summary>
        /// Formatted into the init script exactly as stored whenever it is non-empty.
        /// </summary>
        [Description("Custom tag defined for upload control instance")]
        [Category("Misc")]
        [DefaultValue("")]
        public string Tag {
            get {
                object value = ViewState[StringCache.k(-1932655735)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655735)] = value;
            }
        }

        /// <summary>
        /// OnStart and the other On... names are written by Render only when non-empty and only
        /// when FreeMode is false, each as one formatted line.
        /// </summary>
        [Description("Javascript function calling at upload process start")]
        [Category("Javascript")]
        public string OnStart {
            get {
                object value = ViewState[StringCache.k(-1932655693)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655693)] = value;
            }
        }

        [Description("Javascript function calling at upload process pause")]
        [Category("Javascript")]
        public string OnPause {
            get {
                object value = ViewState[StringCache.k(-1932655711)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655711)] = value;
            }
        }

        [Description("Javascript function calling at upload process cancel")]
        [Category("Javascript")]
        public string OnCancel {
            get {
                object value = ViewState[StringCache.k(-1932655697)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655697)] = value;
            }
        }

        [Description("Javascript function calling at upload process completion")]
        [Category("Javascript")]
        public string OnComplete {
            get {
                object value = ViewState[StringCache.k(-1932655780)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655780)] = value;
            }
        }

        [Description("Javascript function calling at file upload start")]
        [Category("Javascript")]
        public string OnFileStart {
            get {
                object value = ViewState[StringCache.k(-1932655793)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655793)] = value;
            }
        }

        [Description("Javascript function calling at file upload complete")]
        [Category("Javascript")]
        public string OnFileComplete {
            get {
                object value = ViewState[StringCache.k(-1932655775)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655775)] = value;
            }
        }

        /// <summary>
        /// StartMethod, PauseMethod and CancelMethod each make Render write a three-line block when
        /// non-empty, and, like the callbacks, only outside FreeMode.
        /// </summary>
        [Description("Name of the generated javascript function starting upload")]
        [Category("Javascript")]
        public string StartMethod {
            get {
                object value = ViewState[StringCache.k(-1932655852)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655852)] = value;
            }
        }

        [Description("Name of the generated javascript function pausing upload")]
        [Category("Javascript")]
        public string PauseMethod {
            get {
                object value = ViewState[StringCache.k(-1932655866)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655866)] = value;
            }
        }

        [Description("Name of the generated javascript function cancelling upload")]
        [Category("Javascript")]
        public string CancelMethod {
            get {
                object value = ViewState[StringCache.k(-1932655816)];
                return (value == null ? string.Empty : value.ToString());
            }
            set {
                ViewState[StringCache.k(-1932655816)] = value;
            }
        }

        /// <summary>
        /// The three Show... flags default to true and are emitted only when false, so the client
        /// only ever receives the formatted value False for them.
        /// </summary>
        [Description("Defines whether the upload button should be visible in the user interface")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowUploadButton {
            get {
                object value = ViewState[StringCache.k(-1932655827)];
                return (value == null ? true : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932655827)] = value;
            }
        }

        [Description("Defines whether the cancel button should be visible in the user interface")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowCancelButton {
            get {
                object value = ViewState[StringCache.k(-1932656446)];
                return (value == null ? true : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932656446)] = value;
            }
        }

        [Description("Defines whether the help button should be visible in the user interface")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowHelpButton {
            get {
                object value = ViewState[StringCache.k(-1932656389)];
                return (value == null ? true : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932656389)] = value;
            }
        }

        /// <summary>
        /// Follows the Show... pattern: only false is written to the init script.
        /// </summary>
        [Description("Defines whether file comments should be allowed for users")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool AllowFileComments {
            get {
                object value = ViewState[StringCache.k(-1932656402)];
                return (value == null ? true : (bool)value);
            }
            set {
                ViewState[StringCache.k(-1932656402)] = value;
            }
        }

        /// <summary>
        /// Stored as the member's name; the getter parses it back and returns Resume whenever
        /// Enum.Parse throws, so a bad stored entry never surfaces as an exception here.
        /// </summary>
        [Description("Behavior of the program in case of file part existence.")]
        [Category("Upload")]
        [DefaultValue(ExistenceBehaviors.Resume)]
        public ExistenceBehaviors ExistenceBehavior {
            get {
                object v = ViewState[StringCache.k(-1932656506)];
                if (v == null) return ExistenceBehaviors.Resume;
                try {
                    return (ExistenceBehaviors)Enum.Parse(typeof(ExistenceBehaviors), v.ToString());
                } catch {
                    return ExistenceBehaviors.Resume;
                }
            }
            set {
                // ToString stores the member name, which the getter's Enum.Parse can read back.
                ViewState[StringCache.k(-1932656506)] = value.ToString();
            }
        }

        /// <summary>
        /// Uses the same string storage and parse fallback as ExistenceBehavior, with Both as the
        /// default that Render omits.
        /// </summary>
        [Description("Available view for the user interface.")]
        [Category("Behavior")]
        [DefaultValue(AvailableViews.Both)]
        public AvailableViews AvailableView {
            get {
                object v = ViewState[StringCache.k(-1932656450)];
                if (v == null) return AvailableViews.Both;
                try {
                    return (AvailableViews)Enum.Parse(typeof(AvailableViews), v.ToString());
                } catch {
                    return AvailableViews.Both;
                }
            }
            set {
                ViewState[StringCache.k(-1932656450)] = value.ToString();
            }
        }

        /// <summary>
        /// Emitted only when non-empty, as the last init script option, after FreeMode.
        /// </summary>
        [Description("Used to register full version of control.")]
        [Category("Misc")]
        [DefaultValue("")]
        public string LicenseKey {
            get {
                object v = ViewState[StringCache.k(-1932656558)];
                return v == null ? string.Empty : v.ToString();
            }
            set {
                ViewState[StringCache.k(-1932656558)] = value;
            }
        }

        /// <summary>
        /// When true, Render adds a FreeMode option and stops writing right after the fixed markup.
        /// </summary>
        [Description("Defines activation of free mode.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool FreeMode {
            get {
                object v = ViewState[StringCache.k(-1932656571)];
                return (v == null ? false : (bool)v);
            }
            set {
                ViewState[StringCache.k(-1932656571)] = value;
            }
        }

        /// <summary>
        /// Produces all output in one pass: check and absolutize URLs, clamp the size, build the
        /// init script, then write markup and script, followed by optional callback and method
        /// lines. It writes raw strings and does not call base.Render, so no standard WebControl
        /// tag or attributes are produced.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) {
            // The getter substitutes a default for a missing or null entry, so only an explicitly
            // assigned empty string reaches this throw.
            if (string.IsNullOrEmpty(UploadHandler)) {
                throw new ApplicationException(StringCache.k(-1932656526));
            }

            // ResolveUrl rewrites an app-relative path such as ~/h/up.ashx to a path under the
            // application root; the check below decides whether a scheme and host still have to be
            // added.
            string uploadHandlerUrl = ResolveUrl(UploadHandler);
            // The prefix test runs on a lower-cased copy, so it ignores case; a URL that already
            // has the prefix is used unchanged.
            if (!uploadHandlerUrl.ToLower().StartsWith(StringCache.k(-1932656614))) {
                // The base is built from the page request's scheme and the current context's
                // authority, which includes the port when it is not the scheme's default.
                var basePath = Page.Request.Url.Scheme + StringCache.k(-1932656633);
                basePath += System.Web.HttpContext.Current.Request.Url.Authority;
                // When this check matches, TrimEnd strips every trailing '/' character, not just
                // one.
                if (basePath.EndsWith(StringCache.k(-1932656591))) {
                    basePath = basePath.TrimEnd('/');
                }
                // Uri parses the combined string and AbsoluteUri returns its normalized absolute
                // form; a combination Uri cannot parse makes the constructor throw during
                // rendering.
                var url = new Uri(basePath + ResolveUrl(uploadHandlerUrl));
                uploadHandlerUrl = url.AbsoluteUri;
            }

            // The help URL takes the same absolutizing steps, but the result is emitted only when
            // HelpUrl itself is non-empty.
            var helpUrl = ResolveUrl(HelpUrl);
            if (!helpUrl.ToLower().StartsWith(StringCache.k(-1932656614))) {
                var basePath = Page.Request.Url.Scheme + StringCache.k(-1932656633);
                basePath += System.Web.HttpContext.Current.Request.Url.Authority;
                if (basePath.EndsWith(StringCache.k(-1932656591))) {
                    basePath = basePath.TrimEnd('/');
                }
                var url = new Uri(basePath + ResolveUrl(helpUrl));
                helpUrl = url.AbsoluteUri;
            }
            // GetWebResourceUrl returns a URL through which the page serves a resource embedded in
            // the assembly of the given type; because GetType() is passed, a subclass in another
            // assembly resolves against that assembly.
            var scriptLink = Page.ClientScript.GetWebResourceUrl(GetType(), StringCache.k(-1932656583));
            // Clamps to at least 200 and 400 using only the numeric Value and ignoring the unit:
            // Height=150px gives 200, while Width=600px stays 600. An unset Unit has Value 0 and
            // so also takes the minimum.
            double height = Height.Value < 200 ? 200 : Height.Value;
            double width = Width.Value < 400 ? 400 : Width.Value;
            string backcolorStr = ColorToString(BackColor);
            string forecolorStr = ColorToString(ForeColor);
            // Becomes a pixel number or an empty string; see FontUnitToString.
            string fontSize = FontUnitToString(Font.Size);

            // Starts with the clamped height and width and then the absolute handler URL; later
            // options are appended only when they differ from their getter defaults, so a control
            // with nothing set emits just these three values.
            StringBuilder initScript = new StringBuilder(
                string.Format(StringCache.k(-1932656177), height, width));
            initScript.AppendFormat(StringCache.k(-1932656152), uploadHandlerUrl);

            // In Auto mode neither the mode nor ChunkSize is written, whatever ChunkSize holds.
            if (ChunkMode != ChunkModes.Auto) {
                initScript.AppendFormat(StringCache.k(-1932656253), ChunkMode);
                initScript.AppendFormat(StringCache.k(-1932656202), ChunkSize);
            }
            if (!string.IsNullOrEmpty(FileTypesFilter)) {
                initScript.AppendFormat(StringCache.k(-1932656211), FileTypesFilter);
            }
            if (ConcurrentUploads != 1) {
                initScript.AppendFormat(StringCache.k(-1932656314), ConcurrentUploads);
            }
            if (MaxFileSize != 0) {
                initScript.AppendFormat(StringCache.k(-1932656283), MaxFileSize);
            }
            if (MinFilesCount != 0) {
                initScript.AppendFormat(StringCache.k(-1932656358), MinFilesCount);
            }

            if (MaxFilesCount != 0) {
                initScript.AppendFormat(StringCache.k(-1932656331), MaxFilesCount);
            }
            if (!string.IsNullOrEmpty(backcolorStr)) {
                initScript.AppendFormat(StringCache.k(-1932656340), backcolorStr);
            }
            if (!string.IsNullOrEmpty(forecolorStr)) {
                initScript.AppendFormat(StringCache.k(-1932654909), forecolorStr);
            }
            // Name and size are tested separately, so a name can be emitted without a size and the
            // other way round; a size in an unsupported unit yields no size option.
            if (!string.IsNullOrEmpty(Font.Name)) {
                initScript.AppendFormat(StringCache.k(-1932654858), Font.Name);						
            }
            if (!string.IsNullOrEmpty(fontSize)) {
                initScript.AppendFormat(StringCache.k(-1932654868), fontSize);						
            }
            // Italic and Bold pass a fixed string instead of the flag itself, so only the true
            // case adds anything.
            if (Font.Italic) {
                initScript.AppendFormat(StringCache.k(-1932654976), StringCache.k(-1932654921));
            }
            if (Font.Bold) {
                initScript.AppendFormat(StringCache.k(-1932654942), StringCache.k(-1932655016));
            }
            if (ResizeImages) {
                initScript.AppendFormat(StringCache.k(-1932655035), ResizeImages);
            }
            if (UploadThumbnails) {
                initScript.AppendFormat(StringCache.k(-1932654979), UploadThumbnails);
            }
            if (ImageSize != 0) {
                initScript.AppendFormat(StringCache.k(-1932655079), ImageSize);
            }
            if (ThumbnailSize != 0) {
                initScript.AppendFormat(StringCache.k(-1932655092), ThumbnailSize);
            }
            if (JpegQuality != 90) {
                initScript.AppendFormat(StringCache.k(-1932655065), JpegQuality);
            }
            if (!string.IsNullOrEmpty(ThumbNameTemplate)) {
                initScript.AppendFormat(StringCache.k(-1932654628), ThumbNameTemplate);
            }
            // Tests the raw HelpUrl but emits helpUrl, the absolute form computed above.
            if (!string.IsNullOrEmpty(HelpUrl)) {
                initScript.AppendFormat(StringCache.k(-1932654597), helpUrl);
            }
            if (!ShowUploadButton) {
                initScript.AppendFormat(StringCache.k(-1932654612), ShowUploadButton);
            }
            if (!ShowCancelButton) {
                initScript.AppendFormat(StringCache.k(-1932654712), ShowCancelButton);
            }
            if (!ShowHelpButton) {
                initScript.AppendFormat(StringCache.k(-1932654684), ShowHelpButton);
            }
            // Enum values go through AppendFormat by name, so a non-default member is written as
            // its member name.
            if (ExistenceBehavior != ExistenceBehaviors.Resume) {
                initScript.AppendFormat(StringCache.k(-1932654754), ExistenceBehavior);
            }
            if (AvailableView != AvailableViews.Both) {
                initScript.AppendFormat(StringCache.k(-1932654723), AvailableView);
            }
            if (!AllowFileComments) {
                initScript.AppendFormat(StringCache.k(-1932654828), AllowFileComments);
            }
            if (!string.IsNullOrEmpty(Tag)) {
                initScript.AppendFormat(StringCache.k(-1932654797), Tag);
            }
            if (FreeMode) {
                initScript.AppendFormat(StringCache.k(-1932654816), FreeMode);
            }
            if (!string.IsNullOrEmpty(LicenseKey)) {
                initScript.AppendFormat(StringCache.k(-1932655404), LicenseKey);
            }

            // The following writes go straight to the response writer in this order: fixed markup
            // sized with the same clamped height and width as the init script, then the script
            // reference, then the init script.
            writer.WriteLine(string.Format(StringCache.k(-1932655414), StringCache.k(-1932655474), height, width));
            writer.WriteLine(StringCache.k(-1932655429));
            writer.WriteLine(string.Format(StringCache.k(-1932655577), scriptLink));
            // initScript is passed as one format argument, so any braces inside option values are
            // copied literally instead of being read as placeholders.
            writer.WriteLine(string.Format(StringCache.k(-1932655154), initScript.ToString()));
            writer.WriteLine(StringCache.k(-1932655203));
            writer.WriteLine(StringCache.k(-1932655272));
            writer.WriteLine(StringCache.k(-1932655256));
            writer.WriteLine(StringCache.k(-1932655326));
            writer.WriteLine(StringCache.k(-1932654076));
            // In FreeMode rendering ends here; the callback lines, the generated methods and the
            // final closing line below are written only when FreeMode is false.
            if (FreeMode) {
                return;
            }
            writer.WriteLine();
            writer.WriteLine(StringCache.k(-1932654019));
            writer.WriteLine(StringCache.k(-1932653629));
            writer.WriteLine(StringCache.k(-1932653592));
            // Each set callback name becomes its own formatted line, in the order start, complete,
            // pause, cancel, file start, file complete.
            if (!string.IsNullOrEmpty(OnStart))
                writer.WriteLine(StringCache.k(-1932653756), OnStart);
            if (!string.IsNullOrEmpty(OnComplete))
                writer.WriteLine(StringCache.k(-1932653804), OnComplete);
            if (!string.IsNullOrEmpty(OnPause))
                writer.WriteLine(StringCache.k(-1932653786), OnPause);
            if (!string.IsNullOrEmpty(OnCancel))
                writer.WriteLine(StringCache.k(-1932654345), OnCancel);
            if (!string.IsNullOrEmpty(OnFileStart))
                writer.WriteLine(StringCache.k(-1932654455), OnFileStart);
            if (!string.IsNullOrEmpty(OnFileComplete))
                writer.WriteLine(StringCache.k(-1932654499), OnFileComplete);
            writer.WriteLine(StringCache.k(-1932654573));
            // The same closing string also ends each generated method block below.
            writer.WriteLine(StringCache.k(-1932654135));
            writer.WriteLine();
            // Each block uses the same opening format with its name and the same closing line;
            // only the middle line differs between start, pause and cancel.
            if (!string.IsNullOrEmpty(StartMethod)) {
                writer.WriteLine(StringCache.k(-1932654095), StartMethod);
                writer.WriteLine(StringCache.k(-1932654103));
                writer.WriteLine(StringCache.k(-1932654135));
            }
            if (!string.IsNullOrEmpty(PauseMethod)) {
                writer.WriteLine(StringCache.k(-1932654095), PauseMethod);
                writer.WriteLine(StringCache.k(-1932654250));
                writer.WriteLine(StringCache.k(-1932654135));
            }
            if (!string.IsNullOrEmpty(CancelMethod)) {
                writer.WriteLine(StringCache.k(-1932654095), CancelMethod);
                writer.WriteLine(StringCache.k(-1932654329));
                writer.WriteLine(StringCache.k(-1932654135));
            }
            writer.WriteLine(StringCache.k(-1932652809));
        }

        /// <summary>
        /// Returns an empty string for Color.Empty so Render can skip the option. Otherwise it
        /// joins a fixed prefix with R, G and B, each formatted by the same format string; the
        /// alpha channel is ignored.
        /// </summary>
        private string ColorToString(Color value) {
            if (value.IsEmpty) return string.Empty;
            return StringCache.k(-1932652658) + value.R.ToString(StringCache.k(-1932652618)) + value.G.ToString(StringCache.k(-1932652618)) + value.B.ToString(StringCache.k(-1932652618));
        }

        /// <summary>
        /// Converts a font size to a number of pixels: pixel sizes pass through and point sizes
        /// scale by 96/72, so 12pt gives 16 and 10.5pt gives 14. An empty size, or any other unit
        /// such as em or percent, returns an empty string so Render omits the option.
        /// </summary>
        private string FontUnitToString(FontUnit value) {
            if (value.IsEmpty) return string.Empty;
            switch (value.Unit.Type) {
                case UnitType.Pixel:
                    // InvariantCulture keeps a '.' decimal separator whatever the server culture,
                    // so 10.5 stays 10.5 rather than 10,5.
                    return value.Unit.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case UnitType.Point:
                    return (value.Unit.Value * 96 / 72).ToString(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

    }
}
