/*
 * Checks first-letter and pinyin conversion on mixed Chinese and ASCII input.
 */
using WELTETIA.ePinyin;
using Xunit;

public class PinyinTests
{
    [Fact]
    public void FirstLetterIsEachCharactersInitial()
    {
        Assert.Equal("ZGabc", ePinyin.getFirstLetter("中国abc"));
    }

    [Fact]
    public void PinYinWithAndWithoutTones()
    {
        Assert.Equal("lv se abc", ePinyin.getPinYin("绿色abc"));
        Assert.Equal("lǜ sè abc", ePinyin.getPinYin("绿色abc", true));
    }

    [Fact]
    public void QuoteAndLineBreakReachTheScriptIntact()
    {
        // The apostrophe, CRLF and backslash must come back unchanged around the converted
        // characters.
        Assert.Equal("It's\r\nZG\\", ePinyin.getFirstLetter("It's\r\n中国\\"));
    }
}
