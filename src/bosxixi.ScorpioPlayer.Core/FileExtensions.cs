/*
 * Maps a file extension, dot included, to a MIME content type and tells whether it is a subtitle
 * format. Both tables use case-insensitive comparers, so ".MKV" and ".mkv" give the same answers.
 * Each key carries its leading dot, so an extension passed without one matches nothing.
 */
using System;
using System.Collections.Generic;

namespace bosxixi.ScorpioPlayer.Core
{
    /// <summary>
    /// What a file extension such as ".mkv" holds, in either case.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// Several extensions share one type, such as .mpg and .mpeg, or .ts and .m2ts.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".mp4", "video/mp4" },
            { ".m4v", "video/x-m4v" },
            { ".mkv", "video/x-matroska" },
            { ".avi", "video/x-msvideo" },
            { ".wmv", "video/x-ms-wmv" },
            { ".mov", "video/quicktime" },
            { ".flv", "video/x-flv" },
            { ".webm", "video/webm" },
            { ".mpg", "video/mpeg" },
            { ".mpeg", "video/mpeg" },
            { ".ts", "video/mp2t" },
            { ".m2ts", "video/mp2t" },
            { ".3gp", "video/3gpp" },
            { ".mp3", "audio/mpeg" },
            { ".m4a", "audio/mp4" },
            { ".aac", "audio/aac" },
            { ".flac", "audio/flac" },
            { ".wav", "audio/wav" },
            { ".wma", "audio/x-ms-wma" },
            { ".ogg", "audio/ogg" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".png", "image/png" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".srt", "application/x-subrip" },
            { ".ass", "text/x-ssa" },
            { ".ssa", "text/x-ssa" },
            { ".vtt", "text/vtt" },
            { ".sub", "text/x-microdvd" },
            { ".smi", "application/smil" }
        };

        /// <summary>
        /// Every extension in this set also has an entry in ContentTypes, so a subtitle gets its
        /// own type and not the fallback.
        /// </summary>
        private static readonly HashSet<string> SubtitleTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".srt", ".ass", ".ssa", ".vtt", ".sub", ".smi"
        };

        public static string GetContentType(this string extension)
        {
            // An unknown extension such as ".xyz", or one without its dot such as "mkv", gets
            // application/octet-stream; a null extension throws from the dictionary lookup.
            return ContentTypes.TryGetValue(extension, out var contentType) ? contentType : "application/octet-stream";
        }

        /// <summary>
        /// The answer depends only on the extension string, never on the file's contents.
        /// </summary>
        public static bool IsSubtitleType(this string extension) => SubtitleTypes.Contains(extension);
    }
}
