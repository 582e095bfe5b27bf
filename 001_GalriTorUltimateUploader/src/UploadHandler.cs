/*
 * Receives an uploaded file over HTTP, whole or in chunks, and stores it in the save folder. The
 * query string decides the action. A length query reports how many bytes of a partial file exist
 * so a client can resume. A chunk with chunkId above zero is appended to the temporary file
 * clientId+fileName. A completed upload renames that file to fileName and raises FileUploaded.
 * Each reply is a short plain-text token. The handler is not reusable, so each request sets
 * _context at the start of ProcessRequest, and every later step reads it.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Configuration;

namespace GalriTor.UltimateUploader
{
    /// <summary>
    /// File upload handler.
    /// </summary>
    public class UploadHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Static, so the probe in ensurePermission is serialised across all handler instances and
        /// requests.
        /// </summary>
        private static readonly object locker = new object();
        /// <summary>
        /// Entries are lower-case and keep the leading dot, matching how IsServerExecutable
        /// normalises Path.GetExtension output.
        /// </summary>
        private static readonly string[] ServerExecutableExtensions = {
            ".aspx", ".ashx", ".asmx", ".ascx", ".asax", ".master", ".axd", ".svc", ".rem", ".soap", ".xamlx",
            ".cshtml", ".vbhtml", ".config", ".asp", ".asa", ".cer", ".shtml", ".stm" };
        private HttpContext _context;
        /// <summary>
        /// App-relative default; paths beginning with "~" or "." are turned into physical paths
        /// with Server.MapPath.
        /// </summary>
        private string _savePath = "~/assets/UltimateUploader/Files/";

        /// <summary>
        /// This event is raised when uploading progress has complited.
        /// You can use this event to do domething with the uploaded file.
        /// </summary>
        public event EventHandler<FileUploadedEventArgs> FileUploaded;

        /// <summary>
        /// Gets the HTTP context.
        /// </summary>
        /// <value>The HTTP context.</value>
        public virtual HttpContext Context { get { return _context; } }

        /// <summary>
        /// Save path of the files
        /// </summary>
        public virtual string SavePath
        {
            get { return _savePath; }
            set { _savePath = value; }
        }

        /// <summary>
        /// Processes the HTTP request.
        /// </summary>
        /// <param name="context">The HTTP context.</param>
        public void ProcessRequest(HttpContext context)
        {
            this._context = context;
            // Absent means false. Any value other than true or false makes bool.Parse throw here,
            // before the try block below.
            bool hasFile = !string.IsNullOrEmpty(this._context.Request.QueryString["hasFile"]) && bool.Parse(this._context.Request.QueryString["hasFile"]);
            
            var fileName = this._context.Request.QueryString["fileName"];
            // After URL-decoding, every "./" is removed, so "./photo.jpg" becomes "photo.jpg";
            // containment is still checked below.
            fileName = fileName == null ? null : HttpUtility.UrlDecode(fileName).Replace("./", String.Empty);
            // Absent means true, so a single request without this flag is finalised at once.
            bool isCompleted = String.IsNullOrEmpty(this._context.Request.QueryString["isCompleted"]) || bool.Parse(this._context.Request.QueryString["isCompleted"]);
            
            bool getUploadedFileLength = !String.IsNullOrEmpty(this._context.Request.QueryString["getUploadedFileLength"]) && bool.Parse(this._context.Request.QueryString["getUploadedFileLength"]);
            // Zero, the default, means a first chunk, which recreates the temporary file instead
            // of appending to it.
            long chunkId = string.IsNullOrEmpty(this._context.Request.QueryString["chunkId"]) ? 0 : Int64.Parse(this._context.Request.QueryString["chunkId"]);
            string componentId = this._context.Request.QueryString["componentId"] != null ? HttpUtility.UrlDecode(this._context.Request.QueryString["componentId"]) : "";
            string customData = this._context.Request.QueryString["customData"] != null ? HttpUtility.UrlDecode(this._context.Request.QueryString["customData"]) : "";
            string clientId = this._context.Request.QueryString["clientId"] != null ? HttpUtility.UrlDecode(this._context.Request.QueryString["clientId"]) : "";
            
            // Returns with an empty body; the client receives no token.
            if (string.IsNullOrEmpty(fileName)
                || string.IsNullOrEmpty(this.SavePath))
            {
                return;
            }

            string filesFolder = SavePath;

            // If MapPath throws, the raw SavePath string is used as the folder.
            if (SavePath.StartsWith("~") || SavePath.StartsWith("."))
            {
                try
                {
                    filesFolder = this._context.Server.MapPath(SavePath);
                }
                catch { }
            }

            // The clientId prefix keeps different clients' partial files apart, e.g. clientId "c1"
            // and fileName "a.jpg" give "c1a.jpg".
            var temporaryFilename = Path.Combine(filesFolder, clientId + fileName);

            // Both the temporary path and the final path must resolve inside the folder; otherwise
            // nothing is written and the body stays empty.
            if (!IsInsideFolder(filesFolder, temporaryFilename)
                || !IsInsideFolder(filesFolder, Path.Combine(filesFolder, fileName)))
            {
                return;
            }

            // A file that the web server would run as code is refused.
            if (IsServerExecutable(fileName))
            {
                this._context.Response.Write("ERR_OCCURED");
                this._context.Response.Flush();
                return;
            }

            // Resume query replies: "-1" when the folder is missing, "0" when there is no partial
            // file, otherwise the bytes already stored.
            if (getUploadedFileLength)
            {
                if (!Directory.Exists(filesFolder))
                {
                    this._context.Response.Write("-1");
                    this._context.Response.Flush();
                    return;
                }

                var fileInfo = new FileInfo(temporaryFilename);

                if (!fileInfo.Exists)
                {
                    this._context.Response.Write("0");
                }
                else
                {
                    this._context.Response.Write(fileInfo.Length.ToString());
                }

                this._context.Response.Flush();
                return;
            }

            FileStream stream = null;
            try
            {
                // "-3" tells the client that a posted form file was expected but none arrived.
                if (hasFile && this._context.Request.Files.Count < 1)
                {
                    this._context.Response.Write("-3");
                    this._context.Response.Flush();
                    return;
                }

                // Append mode is used only when the chunk is not the first and the partial file
                // exists. Otherwise File.Create truncates, so a later chunk whose temporary file
                // is gone restarts the file from this chunk's bytes.
                if (chunkId > 0 && File.Exists(temporaryFilename))
                {
                    stream = File.Open(temporaryFilename, FileMode.Append);
                    this._context.Response.Write(String.Format("UPLOAD:CHUNK:{0}:", chunkId));
                }
                else
                {
                    stream = File.Create(temporaryFilename);
                    this._context.Response.Write("UPLOAD:STARTED:");
                }

                if (stream != null)
                {
                    // The raw request body is used for plain posts; for form posts only the first
                    // file, Files[0], is read.
                    if (!hasFile)
                    {
                        this.WriteToStream(this._context.Request.InputStream, stream);
                    }
                    else
                    {
                        this.WriteToStream(this._context.Request.Files[0].InputStream, stream);
                    }
                    // Closing here releases the file handle before the file is deleted or moved
                    // below.
                    stream.Close();
                }

                if (isCompleted)
                {
                    // Without a clientId the temporary file is already the final one.
                    if (clientId.Length > 0)
                    {
                        // File.Move throws when the destination exists, so an earlier file with
                        // the same final name is deleted first.
                        if (File.Exists(Path.Combine(filesFolder, fileName)))
                        {
                            File.Delete(Path.Combine(filesFolder, fileName));
                        }

                        File.Move(temporaryFilename, Path.Combine(filesFolder, fileName));
                    }

                    // Clear drops the buffered STARTED or CHUNK prefix, so the reply is only the
                    // COMPLETED token.
                    this._context.Response.Clear();
                    this._context.Response.Write("UPLOAD:COMPLETED:FileName=" + fileName + ";");

                    try
                    {
                        // An exception from a subscriber replaces the reply with
                        // ERR_OCCURED:CUSTOM_EVT and its message; the saved file stays in place.
                        if (FileUploaded != null)
                            FileUploaded(this, new FileUploadedEventArgs(new FileInfo(Path.Combine(filesFolder, fileName)), componentId, customData));
                    }
                    catch (Exception fileUploadedExc)
                    {
                        this._context.Response.Clear();
                        this._context.Response.Write("ERR_OCCURED:CUSTOM_EVT:" + fileUploadedExc.Message);
                        this._context.Response.Flush();
                    }
                }

                this._context.Response.Flush();
            }
            catch (Exception)
            {
                // Any I/O, parse or move failure inside the try ends up here and is reported only
                // as ERR_OCCURED. Closing the stream here and again in finally is harmless,
                // because closing an already-closed FileStream has no effect.
                if (stream != null)
                {
                    stream.Close();
                }
                this._context.Response.Clear();
                this._context.Response.Write("ERR_OCCURED");
                this._context.Response.Flush();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"/> instance.
        /// </summary>
        /// <returns>true if the <see cref="T:System.Web.IHttpHandler"/> instance is reusable; otherwise, false.</returns>
        public bool IsReusable { get { return false; } }

        /// <summary>
        /// A separator is appended to the root so that "C:\files" does not accept "C:\files2\x".
        /// The comparison ignores case; both sides are normalised with GetFullPath, so "..\"
        /// segments are resolved first.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the file name has an extension that ASP.NET or IIS runs or reads as configuration.
        /// </summary>
        private static bool IsServerExecutable(string fileName)
        {
            // Trailing dots and spaces are trimmed first, since Windows drops them from file
            // names: "page.aspx. " yields ".aspx".
            string extension = Path.GetExtension(fileName.TrimEnd('.', ' ')).ToLowerInvariant();
            return Array.IndexOf(ServerExecutableExtensions, extension) >= 0;
        }

        /// <summary>
        /// Copies in 4096-byte blocks until Read returns 0; the output stream is left open for the
        /// caller to close.
        /// </summary>
        private void WriteToStream(Stream inputStream, FileStream outputStream)
        {
            byte[] buffer = new byte[4096];
            int readedLength;

            while ((readedLength = inputStream.Read(buffer, 0, buffer.Length)) != 0)
            {
                outputStream.Write(buffer, 0, readedLength);
            }
        }

        /// <summary>
        /// Writes "0" to a randomly named file in the folder and deletes it again. It returns true
        /// only if both steps succeed; any exception yields false.
        /// </summary>
        private bool ensurePermission(string folderPath)
        {
            string fileName = Path.Combine(folderPath, Path.GetRandomFileName());
            lock (locker)
            {
                try
                {
                    using (StreamWriter writer = new StreamWriter(fileName, true))
                    {
                        try
                        {
                            writer.Write("0");
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    if (File.Exists(fileName)) File.Delete(fileName);
                    return true;
                }
                catch { return false; }

            }
        }

        /// <summary>
        /// Decodes base64 text to bytes and reads them as UTF-8; invalid base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        private string myFriendlyB64StringToString(string message)
        {
            byte[] decbuff = Convert.FromBase64String(message);
            return Encoding.UTF8.GetString(decbuff);
        }

        /// <summary>
        /// Reads maxRequestLength from the httpRuntime section in machine.config, then replaces it
        /// with the application's effective setting when that section is available. The value is in
        /// kilobytes; the initial 4096 is always overwritten, either from machine.config or from
        /// the application's section.
        /// </summary>
        private int getMaxRequestLength()
        {
            int maxRequestLenth = 4096;

            Configuration configTemp = System.Configuration.ConfigurationManager.OpenMachineConfiguration();
            ConfigurationSectionGroup cs = configTemp.SectionGroups["system.web"];
            ConfigurationSection c = cs.Sections["httpRuntime"];
            maxRequestLenth = Convert.ToInt32(c.ElementInformation.Properties["maxRequestLength"].Value);
            HttpRuntimeSection section = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
            if (section != null)
            {
                maxRequestLenth = section.MaxRequestLength;
            }
            return maxRequestLenth;
        }
    }
}
