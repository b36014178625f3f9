/*
 * Checks both lookups for lowercase and uppercase video and subtitle extensions, and for an
 * unknown extension that falls back to application/octet-stream.
 */
using bosxixi.ScorpioPlayer.Core;
using Xunit;

namespace ScorpioNetworkStreaming.Tests
{
    public class FileExtensionsTests
    {
        /// <summary>
        /// The uppercase rows show that both tables ignore case.
        /// </summary>
        [Theory]
        [InlineData(".mkv", "video/x-matroska", false)]
        [InlineData(".srt", "application/x-subrip", true)]
        [InlineData(".MP4", "video/mp4", false)]
        [InlineData(".ASS", "text/x-ssa", true)]
        [InlineData(".xyz", "application/octet-stream", false)]
        public void ExtensionGivesContentTypeAndSubtitleKind(string extension, string contentType, bool isSubtitle)
        {
            Assert.Equal(contentType, extension.GetContentType());
            Assert.Equal(isSubtitle, extension.IsSubtitleType());
        }
    }
}
