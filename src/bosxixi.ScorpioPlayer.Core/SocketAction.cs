namespace bosxixi.ScorpioPlayer.Core
{
    /// <summary>
    /// The request codes a player sends, each as a big-endian Int32, followed by its arguments.
    /// </summary>
    public enum SocketAction
    {
        /// <summary>
        /// Codes count from 0 in declaration order, so inserting or reordering members changes the
        /// wire values.
        /// </summary>
        Disconnect,
        VERIFY_TOKEN,
        SEEK,
        GET_FILE_LENGTH,
        REQUEST_BLOCK,
        GET_ALL_FILES_INFO_IN_ROOT,
        GET_FILE,
        GET_ALL_SUBTITLES,
        GET_ALL_FOLDERS,
        GET_ALL_FOLDERS_IN_SUBFOLDER,
        GET_ALL_FILES
    }
}
