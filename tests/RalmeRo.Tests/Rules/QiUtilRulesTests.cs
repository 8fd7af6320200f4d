/*
 * Calls QiUtil's static methods directly with fixed inputs, with no fixture, database or network,
 * so these tests have nothing to reset.
 */
using RalmeRo.Models;
using Xunit;

namespace RalmeRo.Tests.Rules
{
    /// <summary>
    /// QiUtil's rules: markup kept through translation, default group titles, chat colours and the
    /// sign-in validators.
    /// </summary>
    public class QiUtilRulesTests
    {
        [Fact]
        public void Markup_IsTakenOutForTranslationAndPutBackInTheTarget()
        {
            // Splitting gives two entries, so the anchor together with its text counts as one
            // piece and the img tag as another.
            string html = "Hi <a href=\"https://x.example/\">link</a> look <img src=\"a.png\"> bye";
            var split = QiUtil.splitStringByHtml(html);

            Assert.True(split.isHtml);
            Assert.DoesNotContain("<", split.sourceText);
            Assert.Equal(2, split.htmlList.Count);
            // The "[en] " prefix stands for a translation of the plain text; rebuilding must
            // restore the original markup after it.
            string target = QiUtil.buildTargetString("[en] " + split.sourceText, split.htmlList);
            Assert.Equal("[en] " + html, target);

            var plain = QiUtil.splitStringByHtml("no markup here");
            Assert.False(plain.isHtml);
            Assert.Equal("no markup here", plain.sourceText);
        }

        /// <summary>
        /// Digits are grouped by 万 and 亿, with 零 for skipped places: 1005 gives 一千零五.
        /// </summary>
        [Theory]
        [InlineData("1", "一")]
        [InlineData("10", "十")]
        [InlineData("1005", "一千零五")]
        [InlineData("12345", "一万二千三百四十五")]
        [InlineData("100000000", "一亿")]
        public void NumToChinese_WritesGroupNumbers(string number, string text)
        {
            Assert.Equal(text, QiUtil.NumToChinese(number));
        }

        [Fact]
        public void HexToRgba_ReadsAlphaFirst()
        {
            // The first byte, 0x80 = 128, is alpha: 128/255 ≈ 0.50 with two decimals. FF0000 is
            // red.
            Assert.Equal("rgba(255, 0, 0, 0.50)", QiUtil.HexToRgba("#80FF0000"));
        }

        /// <summary>
        /// "dem" has only three characters, "2demo" starts with a digit, and the hyphen rejects
        /// "demo-1".
        /// </summary>
        [Theory]
        [InlineData("demo", true)]
        [InlineData("d_emo_2026", true)]
        [InlineData("2demo", false)]
        [InlineData("dem", false)]
        [InlineData("demo-1", false)]
        public void ValidUserName_LetterFirstFourToSixteenWordChars(string name, bool valid)
        {
            Assert.Equal(valid, QiUtil.validUserName(name));
        }

        /// <summary>
        /// "123456" has no letter, "abcdef" has no digit, and "ab12" is too short, while a space
        /// and "@" are allowed.
        /// </summary>
        [Theory]
        [InlineData("demo123", true)]
        [InlineData("p@ss w0rd", true)]
        [InlineData("123456", false)]
        [InlineData("abcdef", false)]
        [InlineData("ab12", false)]
        public void ValidPassword_NeedsLetterAndDigitSixOrMore(string password, bool valid)
        {
            Assert.Equal(valid, QiUtil.validPassword(password));
        }
    }
}
