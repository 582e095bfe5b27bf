/*
 * Receives file chunks over HTTP and stores them under SavePath, resolving a leading slash through
 * Server.MapPath. ProcessRequest reads the query string and refuses names that leave the folder or
 * carry a server-run extension. It then either answers a probe with the current file length or
 * writes the request body, appending when start is positive and the file exists and creating the
 * file otherwise. When flush is on the upload counts as finished and FileUploaded fires with the
 * file, extra info and site id. Failures come back as response text, not HTTP errors.
 */
using System;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using System.Web.Configuration;

namespace GalriTor.UltimateUploader
{
    /// <summary>
    /// Summary description for UploadHandler
    /// </summary>
    public class UploadHandler : IHttpHandler
    {
        /// <summary>
        /// Compared against a lowercased extension, so every entry must stay lowercase with its
        /// leading dot.
        /// </summary>
        private static readonly string[] ServerExecutableExtensions = {
            ".aspx", ".ashx", ".asmx", ".ascx", ".asax", ".master", ".axd", ".svc", ".rem", ".soap", ".xamlx",
            ".cshtml", ".vbhtml", ".config", ".asp", ".asa", ".cer", ".shtml", ".stm" };
        /// <summary>
        /// Default used until SavePath is assigned.
        /// </summary>
        private String _savePath = "/InvalidPath/";

        public event EventHandler<FileUploadedEventArgs> FileUploaded;

        #region Properties
        /// <summary>
        /// This is where all the uploded files will be placed. Make sure this
        /// folder inherits write permissions. It is also good practice to 
        /// remove INHERIT from this folder and to set up adequate ACL rules manually
        /// </summary>
        public virtual string SavePath
        {
            get { return _savePath; }
            set { _savePath = value; }
        }
        #endregion

        #region IHttpHandler Members
        /// <summary>
        /// Uploads files
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            string fileName = context.Request.QueryString["fileName"];

            // Strips any "x-file-name=" prefix from the decoded value; a missing parameter stays
            // null and ends the request below.
            fileName = fileName == null ? null : System.Web.HttpUtility.UrlDecode(fileName).Replace("x-file-name=", string.Empty);
            // flush defaults to true when absent and probe to false; Boolean.Parse throws on
            // anything but true or false, and these parses, like long.Parse for start, run outside
            // the try block below.
            bool flush = string.IsNullOrEmpty(context.Request.QueryString["flush"]) || Boolean.Parse(context.Request.QueryString["flush"]);
            bool probe = !string.IsNullOrEmpty(context.Request.QueryString["probe"]) && Boolean.Parse(context.Request.QueryString["probe"]);
            long start = string.IsNullOrEmpty(context.Request.QueryString["start"]) ? 0 : long.Parse(context.Request.QueryString["start"]);
            string extraInfo = context.Request.QueryString["extra"] != null ? HttpUtility.UrlDecode(context.Request.QueryString["extra"]) : string.Empty;
            string siteId = context.Request.QueryString["siteId"] != null ? HttpUtility.UrlDecode(context.Request.QueryString["siteId"]) : string.Empty;

            // Ends with an empty response when there is no file name or nowhere to write.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(SavePath))
            {
                return;
            }

            string resolvedPath = SavePath;
            // Map save path to an absloute path (if it is not already absolutely)
            if (SavePath.StartsWith("/") || SavePath.StartsWith(@"\"))
            {
                try
                {
                    // A failing MapPath is swallowed and the unmapped path is used as it is.
                    resolvedPath = context.Server.MapPath(SavePath);
                }
                catch { }
            }

            string sFilePath = Path.Combine(resolvedPath, fileName);
            // Both checks run on the combined path, so a name like "..\x.txt", or an absolute path
            // that Path.Combine lets replace the folder, is refused.
            if (!IsInsideFolder(resolvedPath, sFilePath) || IsServerExecutable(fileName))
            {
                return;
            }

            // Probe for truncated/incomplete files
            if (probe)
            {
                // The three probe answers are -2 for a missing folder, -1 for a missing file, and
                // otherwise the current byte length, which a client can resume from.
                if (!Directory.Exists(resolvedPath))
                {
                    context.Response.Write("-2"); // special case: no write persmissions
                    context.Response.Flush();
                    return;
                }
                FileInfo finfo = new FileInfo(sFilePath);
                if (!finfo.Exists)
                {
                    context.Response.Write("-1");
                }
                else
                {
                    context.Response.Write(finfo.Length.ToString());
                }
                context.Response.Flush();
                return;
            }


            // Perform chunk upload
            try
            {
                // Appending writes at the file's current end: start only selects this branch and
                // is echoed back, it does not seek. A start of 0 or a missing file goes to
                // File.Create, which truncates any existing file.
                if (start > 0 && File.Exists(sFilePath))
                {
                    //append to current file
                    using (FileStream fs = File.Open(sFilePath, FileMode.Append))
                    {
                        WriteToStream(context.Request.InputStream, fs);
                        context.Response.Write(string.Format("{0}", start));
                    }
                }
                else
                {
                    //create new file
                    using (FileStream fs = File.Create(sFilePath))
                    {
                        WriteToStream(context.Request.InputStream, fs);
                        context.Response.Write("0");
                    }
                }

                // Get a reference to the uploaded file and fire the event
                if (flush)
                {
                    // Clear drops the offset written above, so a finished upload replies only with
                    // the success text.
                    context.Response.Clear();
                    context.Response.Write("File successfully uploaded");
                    try
                    {
                        // Subscriber exceptions are caught separately, so a failing handler still
                        // reports that the file itself was saved.
                        if (FileUploaded != null)
                        {
                            FileUploaded(this, new FileUploadedEventArgs(new FileInfo(sFilePath), extraInfo, siteId));
                        }
                    }
                    catch (Exception ex)
                    {
                        context.Response.Clear();
                        context.Response.Write("File uploaded, but an unhandled exception has been thrown! Error message: " + ex.Message);
                        context.Response.Flush();
                    }
                }

                context.Response.Flush();
            }
            catch (Exception ex)
            {
                context.Response.Clear();
                context.Response.Write("An unhandled exception has been thrown! Error message: " + ex.Message);
                context.Response.Flush();
            }
        }

        public bool IsReusable
        {
            get
            {
                // false tells ASP.NET not to reuse this instance for other requests.
                return false;
            }
        }

        /// <summary>
        /// Determines whether a path lies within the given folder
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            // GetFullPath resolves ".." segments before the comparison.
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the file name has an extension that ASP.NET or IIS runs or reads as configuration
        /// </summary>
        private static bool IsServerExecutable(string fileName)
        {
            // Trailing dots and spaces are trimmed first, so "page.aspx." or "page.ASPX " yields
            // ".aspx" and is caught.
            string extension = Path.GetExtension(fileName.TrimEnd('.', ' ')).ToLowerInvariant();
            return Array.IndexOf(ServerExecutableExtensions, extension) >= 0;
        }

        /// <summary>
        /// Efficiently copies bytes from input to output
        /// </summary>
        /// <param name="input"></param>
        /// <param name="output"></param>
        private void WriteToStream(Stream input, FileStream output)
        {
            // Copies in 4096-byte blocks until Read returns 0, so the whole request body is
            // written without holding it all in memory.
            byte[] buff = new byte[4096];
            int c;
            while ((c = input.Read(buff, 0, buff.Length)) != 0)
            {
                output.Write(buff, 0, c);
            }
        }
        #endregion
    }
}
