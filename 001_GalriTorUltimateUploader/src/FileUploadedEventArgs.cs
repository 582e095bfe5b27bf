/*
 * Packages one uploaded file's FileInfo with the comment and tag sent with it as read-only event
 * data, set once at construction and exposed only through getters.
 */
namespace GalriTor.UltimateUploader {
    using System;
    using System.Web;
    using System.Web.UI;
    using System.IO;

    public class FileUploadedEventArgs : EventArgs {
        private FileInfo _uploadedFile;
        private string _fileComment;
        private string _tag;

        /// <summary>
        /// Stores the arguments without checks, so a null passed here comes back as null from the
        /// matching property.
        /// </summary>
        public FileUploadedEventArgs(FileInfo uploadedFile, string fileComment, string tag) {
            this._uploadedFile = uploadedFile;
            this._fileComment = fileComment;
            this._tag = tag;
        }

        public FileInfo UploadedFile {
            get {
                return _uploadedFile;
            }
        }

        public string FileComment {
            get {
                return _fileComment;
            }
        }

        public string Tag {
            get {
                return _tag;
            }
        }

    }

}
