/*
 * Names the view choices: Grid, Thumbnails, or Both together.
 */
namespace GalriTor.UltimateUploader
{
    public enum AvailableViews
    {
        Grid,
        Thumbnails,
        Both
    }
}
