using dorraNo.Utils;
using Xunit;

namespace dorraNo.Tests
{
    public class CommandLineTests
    {
        [Fact]
        public void QuotedWordsStayWhole()
        {
            Assert.Equal(new[] { "prog.exe", "/t", "a b", "c" }, CommandLine.ParseCommand("prog.exe /t \"a b\" c"));
        }

        [Fact]
        public void DoubledQuotesBecomeOneQuote()
        {
            Assert.Equal(new[] { "say", "he said \"hi\"" }, CommandLine.ParseCommand("say \"he said \"\"hi\"\"\""));
        }

        [Fact]
        public void RunsOfSpacesCollapseButEndsLeaveEmptyWords()
        {
            // A leading or trailing space yields an empty first or last word, but inner runs of
            // spaces yield none.
            Assert.Equal(new[] { "", "a", "b", "" }, CommandLine.ParseCommand(" a    b "));
        }
    }
}
