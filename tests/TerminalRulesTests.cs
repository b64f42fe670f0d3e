/*
 * Checks helpers that need no connection. GlobalFunctions converts between bytes and strings of 0
 * and 1, most significant bit first. UniCodeMapper maps characters to and from terminal bytes for
 * each language.
 */
using terminalCommunication;
using Xunit;

namespace tests
{
    /// <summary>
    /// The terminal part's rules that need no device: bit strings and the character sets.
    /// </summary>
    public class TerminalRulesTests
    {
        [Fact]
        public void GlobalFunctions_ConvertBitStringsMostSignificantFirst()
        {
            // "10000001" is 0x81, so the first character is the top bit.
            Assert.Equal(5, GlobalFunctions.StringToByte("00000101"));
            Assert.Equal(0x81, GlobalFunctions.StringToByte("10000001"));
            // A ninth character is not counted: the result 5 is the value of the last eight,
            // 00000101.
            Assert.Equal(5, GlobalFunctions.StringToByte("100000101"));
            Assert.Equal("00000101", GlobalFunctions.ByteToString(5));
            Assert.Equal("1000000011111111", GlobalFunctions.ByteArrayToString(new byte[] { 0x80, 0xFF }));
            // null gives an empty string, not an exception.
            Assert.Equal("", GlobalFunctions.ByteArrayToString(null));
        }

        [Theory]
        [InlineData("en-pl", 0x141, 0xA3)]
        [InlineData("en-pl", 0x17A, 0x9F)]
        [InlineData("en-lt", 0x17D, 0xDE)]
        [InlineData("en-ru", 0x430, 0xE0)]
        [InlineData("en-jp", 0xFF71, 0xB1)]
        [InlineData("zh-pt", 0xFF21, 0x41)]
        [InlineData("zh-pt", 0x3164, 0x20)]
        public void UniCodeMapper_MapsBothWays(string language, int unicode, int terminal)
        {
            // Each case pairs a character with one terminal byte for its language and checks both
            // directions.
            UniCodeMapper mapper = new UniCodeMapper(language);

            Assert.Equal(new byte[] { (byte)terminal }, mapper.mapToSeltavanJap((char)unicode));
            Assert.Equal((char)unicode, mapper.seltavanJapToUnicode(new byte[] { (byte)terminal }));
        }

        [Fact]
        public void UniCodeMapper_PassesUnmappedCharactersThroughAsTheirLowByte()
        {
            UniCodeMapper plain = new UniCodeMapper("de");
            Assert.Equal(new byte[] { 0x41 }, plain.mapToSeltavanJap('A'));
            Assert.Equal('A', plain.seltavanJapToUnicode(new byte[] { 0x41 }));
            Assert.Equal(new byte[] { 0xA9 }, new UniCodeMapper("en-pl").mapToSeltavanJap('\u03A9'));
            Assert.Equal('\u00C9', new UniCodeMapper("en-pl").seltavanJapToUnicode(new byte[] { 0xC9 }));
        }

        [Fact]
        public void UniCodeMapper_ZhPtSendsOtherCharactersAsUtf8()
        {
            UniCodeMapper mapper = new UniCodeMapper("zh-pt");

            Assert.Equal(new byte[] { 0xE4, 0xB8, 0xAD }, mapper.mapToSeltavanJap('\u4E2D'));
            Assert.Equal('\u4E2D', mapper.seltavanJapToUnicode(new byte[] { 0xE4, 0xB8, 0xAD }));
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, mapper.mapToSeltavanJap('\u00E9'));
            Assert.Equal('\u00E9', mapper.seltavanJapToUnicode(new byte[] { 0xC3, 0xA9 }));
        }
    }
}
