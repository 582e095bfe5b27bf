namespace UploadControlForAspNetTestApp
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::GalriTor.UltimateUploader.UltimateUploader UltimateUploader1;

        protected global::GalriTor.UltimateUploader.UltimateUploader UltimateUploader2;
    }
}
