namespace GalriTor.UltimateUploader
{
    #region AvailableViews
    /// <summary>
    /// Specifies which SubVieW-available within the uploader are to be draw
    /// </summary>
    public enum AvailableViews
    {
        /// <summary>
        /// Grid - SubView
        /// </summary>
        Grid = 0,
        /// <summary>
        /// Thumbnails - SubView
        /// </summary>
        Thumbnails = 1,
        /// <summary>
        /// Show both SubViews (Grid and Thumbnails)
        /// </summary>
        Both = 2,
    }
    #endregion

    #region ExistenceBehaviors
    /// <summary>
    /// Contains availible behaviors for the uploader in case that a file with the same
    /// name (or CRC:ed value) is already uploaded. 
    /// </summary>
    public enum ExistenceBehaviors
    {
        /// <summary>
        /// Resume the upload where it stoped
        /// </summary>
        Resume = 0,
        /// <summary>
        /// Overwrite the existing file with the new one, starting at zero (from the begining)
        /// </summary>
        Overwrite = 1,
        /// <summary>
        /// Raise the event FileAlreadyExists and pass the ball to the developer. He/she should handle
        /// the situation and return one of the cases in this enum
        /// </summary>
        AskUser = 2
    }
    #endregion

    #region ChunkModes
    /// <summary>
    /// Contains availible Chunk Upload modes
    /// </summary>
    public enum ChunkModes
    {
        /// <summary>
        /// The control writes all the neccessary JavaScript algorithms 
        /// to determine an optimal chunk size based on connection speed and error feedback
        /// </summary>
        Auto = 0,
        /// <summary>
        /// The user should manually determine the chunk size
        /// </summary>
        Manual = 1
    }
    #endregion
}
