/*
 * Stores each uploaded file in a subfolder of ~/Uploads named by the upload's tag, rejecting tags
 * or names that resolve outside it. The page sets that tag and a session value, which the handler
 * writes back in its response.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using GalriTor.UltimateUploader;

namespace UploadControlForAspNetTestApp
{
    public class MyHandler : UploadHandler
    {
        public MyHandler()
        {
            SavePath = "~/Uploads/";
            FileUploaded += new EventHandler<FileUploadedEventArgs>(MyHandler_FileUploaded);
        }

        void MyHandler_FileUploaded(object sender, FileUploadedEventArgs e)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            // A single trailing separator keeps the prefix checks to whole folder names, so
            // "C:\site\Uploads" becomes "C:\site\Uploads\".
            string uploadsRoot = Path.GetFullPath(Context.Server.MapPath("~/Uploads/")).TrimEnd(Path.DirectorySeparatorChar) + separator;
            string folder = Path.GetFullPath(Path.Combine(uploadsRoot, e.Tag ?? string.Empty)).TrimEnd(Path.DirectorySeparatorChar) + separator;
            // A tag such as "..\x" resolves outside the root and gets a 400 response, while a null
            // tag maps to the root itself.
            if (!folder.StartsWith(uploadsRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new HttpException(400, "Invalid upload tag.");
            }
            string target = Path.GetFullPath(Path.Combine(folder, Path.GetFileName(e.UploadedFile.Name) ?? string.Empty));
            // Equal lengths mean an empty name resolved to the folder itself.
            if (!target.StartsWith(folder, StringComparison.OrdinalIgnoreCase) || target.Length == folder.Length)
            {
                throw new HttpException(400, "Invalid file name.");
            }
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            Context.Response.Write(Context.Session["test"]);
            e.UploadedFile.MoveTo(target);
        }
    }

    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           // The handler uses "543" as the subfolder name.
           UltimateUploader1.Tag= "543";
           Context.Session["test"] = "testvalue";
        }
    }
}
