/*
 * Four resize modes: Fit, FitByWidth, FitByHeight, and Stretch.
 */
namespace GalriTor.UltimateUploader
{
    public enum ResizeModes
    {
        Fit,
        FitByWidth,
        FitByHeight,
        Stretch
    }
}
