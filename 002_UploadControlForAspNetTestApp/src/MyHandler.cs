/*
 * Subclasses UploadHandler and attaches its own method to the inherited FileUploaded event in the
 * constructor; that method takes no action.
 */
using System.Web;
using GalriTor.UltimateUploader;

namespace UploadControlForAspNetTestApp {
    public class MyHandler : UploadHandler {
        public MyHandler() {
            FileUploaded += MyHandler_FileUploaded;
        }

        void MyHandler_FileUploaded(object sender, FileUploadedEventArgs e) {

        }
    }
}
