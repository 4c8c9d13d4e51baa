/*
 * Checks LinesNLS lookups by message number and language code: language fallback to English, a
 * placeholder past message 208, and head/tail splitting of labels.
 */
using AlignCS;
using Xunit;

namespace AlignCS.Tests
{
    public class LinesNLSTests
    {
        [Fact]
        public void GetString_ReadsTheListedLanguage_AndEnglishForAnUnlistedCode()
        {
            Assert.Equal("HALT", LinesNLS.GetString(2, "DE"));
            Assert.Equal("STOP", LinesNLS.GetString(2, "XX"));
        }

        [Fact]
        public void GetString_GivesTheLastMessage_AndThePlaceholderPastItInEveryLanguage()
        {
            Assert.Equal("Language", LinesNLS.GetString(208, "EN"));
            // Looping over languageList checks the placeholder for every listed code, not only
            // English.
            foreach (string code in LinesNLS.languageList)
            {
                Assert.Equal("?????", LinesNLS.GetString(209, code));
            }
        }

        [Fact]
        public void HeadAndTail_SplitATwoSpaceLabel_AndKeepAOneWordLabelWhole()
        {
            Assert.Equal("Undo", LinesNLS.GetStringHead(147, "EN"));
            Assert.Equal("Ctrl X", LinesNLS.GetStringTail(147, "EN"));
            // A one-word label comes back whole from both head and tail.
            Assert.Equal("STOP", LinesNLS.GetStringHead(2, "EN"));
            Assert.Equal("STOP", LinesNLS.GetStringTail(2, "EN"));
        }
    }
}
