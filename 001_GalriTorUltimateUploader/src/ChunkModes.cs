/*
 * Lists the two selectable chunk modes: Auto and Manual.
 */
namespace GalriTor.UltimateUploader
{
    public enum ChunkModes
    {
        Auto,
        Manual
    }
}
