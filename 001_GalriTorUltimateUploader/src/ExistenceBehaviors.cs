/*
 * Selectable existence behaviors: Resume, Overwrite, or AskUser.
 */
namespace GalriTor.UltimateUploader
{
    public enum ExistenceBehaviors
    {
        Resume,
        Overwrite,
        AskUser
    }
}
