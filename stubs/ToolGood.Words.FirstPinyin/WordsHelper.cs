// Stands in for ToolGood.Words.FirstPinyin's WordsHelper.GetFirstPinyin: the GB2312 level-1 characters
// (0xB0A1-0xD7F9) are ordered by pinyin, so the first letter follows from the code's range.
using System.Text;

namespace ToolGood.Words.FirstPinyin;

public static class WordsHelper
{
    // First GB2312 code of each initial letter (I, U and V start no syllable).
    private static readonly (int start, char letter)[] ranges =
    {
        (0xB0A1, 'A'), (0xB0C5, 'B'), (0xB2C1, 'C'), (0xB4EE, 'D'), (0xB6EA, 'E'), (0xB7A2, 'F'), (0xB8C1, 'G'),
        (0xB9FE, 'H'), (0xBBF7, 'J'), (0xBFA6, 'K'), (0xC0AC, 'L'), (0xC2E8, 'M'), (0xC4C3, 'N'), (0xC5B6, 'O'),
        (0xC5BE, 'P'), (0xC6DA, 'Q'), (0xC8BB, 'R'), (0xC8F6, 'S'), (0xCBFA, 'T'), (0xCDDA, 'W'), (0xCEF4, 'X'),
        (0xD1B9, 'Y'), (0xD4D1, 'Z'),
    };

    private static Encoding? gb2312;

    private static Encoding getGb2312()
    {
        if (gb2312 == null)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            gb2312 = Encoding.GetEncoding("GB2312");
        }
        return gb2312;
    }

    /// <summary>First pinyin letter (upper case) of each Chinese character; other characters are kept.</summary>
    public static string GetFirstPinyin(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        var sb = new StringBuilder(text.Length);
        foreach (char ch in text)
        {
            sb.Append(ch < 0x80 ? ch : firstLetter(ch));
        }
        return sb.ToString();
    }

    private static char firstLetter(char ch)
    {
        byte[] bytes = getGb2312().GetBytes(ch.ToString());
        if (bytes.Length != 2) return ch;
        int code = bytes[0] << 8 | bytes[1];
        if (code < 0xB0A1 || code > 0xD7F9) return ch;
        char letter = ch;
        foreach (var (start, l) in ranges)
        {
            if (code < start) break;
            letter = l;
        }
        return letter;
    }
}
