/*
 * Plain property bags for the server, a file, a folder and a named subtitle payload. They have no
 * logic, so nothing here fills them, checks them or ties Name to FullName.
 */
namespace bosxixi.ScorpioPlayer.Core
{
    public class ScorpioStreamingServerInfo
    {
        public int Version { get; set; }
        public string Platform { get; set; }
    }

    public class ScorpioServerFile
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string FileType { get; set; }
        public string Folder { get; set; }
        public string FullName { get; set; }
    }

    public class ScorpioServerFolder
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// A stored flag only; nothing here computes it.
        /// </summary>
        public bool HasSubFolder { get; set; }
    }

    public class SubtitlePackage
    {
        public string Name { get; set; }
        public string Base64 { get; set; }
    }
}
