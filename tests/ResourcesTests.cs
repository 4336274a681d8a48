/*
 * Checks that GetMessageTypeString returns the resource text for Message and Error, each padded on
 * the right to twenty characters.
 */
using Xunit;

namespace MMTransfer.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void MessageTypeStringsComeFromTheResources()
        {
            Assert.Equal("Information".PadRight(20), ToolFunc.GetMessageTypeString(LogLevel.Message));
            Assert.Equal("!!!! Error !!!!".PadRight(20), ToolFunc.GetMessageTypeString(LogLevel.Error));
        }
    }
}
