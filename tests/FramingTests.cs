/*
 * Tests Adapter's byte-level framing helpers on ArrayLists of bytes, through a TCPIPdeBus whose
 * methods here are only called for framing and never to send. It covers the CRC, the escaping of
 * control bytes and its reverse, and finding a reply between start and end markers. It also covers
 * turning error statuses into exception messages and the list of individual bus addresses. List
 * and Bytes convert between the byte arrays written in the tests and the ArrayLists these methods
 * take and return.
 */
using System;
using System.Collections;
using deBusCommunication;
using Xunit;

namespace tests
{
    /// <summary>
    /// The framing rules of Adapter, through a transport that derives from it.
    /// </summary>
    public class FramingTests
    {
        private readonly Adapter adapter = new TCPIPdeBus("127.0.0.1", 2101, 0);

        private static ArrayList List(params byte[] bytes)
        {
            return new ArrayList(bytes);
        }

        /// <summary>
        /// ToArray with typeof(byte) throws if any element cannot be cast to a byte.
        /// </summary>
        private static byte[] Bytes(ArrayList list)
        {
            return (byte[])list.ToArray(typeof(byte));
        }

        [Fact]
        public void CreateCRC_GivesTheChecksumOfAKnownFrameAndZeroForNothing()
        {
            Assert.Equal(new byte[] { 0x18, 0x0A }, adapter.createCRC(List(0xFD, 0x21, 0x11, 0x02)));
            Assert.Equal(new byte[] { 0x07, 0x6D }, adapter.createCRC(List(0xFB, 0x11, 0x21, 0x02, 0x00)));
            // An empty list gives two zero bytes rather than an error.
            Assert.Equal(new byte[] { 0x00, 0x00 }, adapter.createCRC(new ArrayList()));
        }

        [Fact]
        public void ControlBytes_AreEscapedAndRestored()
        {
            ArrayList plain = List(0x21, 0xF8, 0xFB, 0xFD, 0xFE, 0x11);
            // Each control byte becomes 0xF8 followed by a code: 0xF8 gives 00, 0xFB gives 01,
            // 0xFD gives 02 and 0xFE gives 03. 0x21 and 0x11 pass unchanged.
            byte[] escaped = { 0x21, 0xF8, 0x00, 0xF8, 0x01, 0xF8, 0x02, 0xF8, 0x03, 0x11 };

            Assert.Equal(escaped, Bytes(adapter.replaceControlChars(plain)));
            Assert.Equal(Bytes(plain), Bytes(adapter.restoreControlChars(List(escaped))));
        }

        [Fact]
        public void RestoreControlChars_DropsAnEscapeAtTheEndAndAnUnknownCode()
        {
            // Both inputs must be dropped: a trailing 0xF8 with nothing after it, and 0xF8
            // followed by 0x07, which is not one of the four codes.
            Assert.Equal(new byte[] { 0x11, 0x21 }, Bytes(adapter.restoreControlChars(List(0x11, 0x21, 0xF8))));
            Assert.Equal(new byte[] { 0x11, 0x21 }, Bytes(adapter.restoreControlChars(List(0x11, 0xF8, 0x07, 0x21))));
        }

        [Fact]
        public void SearchAnswer_FindsACompleteReplyOnly()
        {
            // Bytes before 0xFB and after 0xFE are ignored, and only the bytes between them are
            // returned.
            Assert.Equal(new byte[] { 0x11, 0x21, 0x02 }, Bytes(adapter.searchAnswer(List(0xFF, 0xFB, 0x11, 0x21, 0x02, 0xFE, 0x33))));
            // A second 0xFB before the end marker, or no 0xFE at all, gives an empty list.
            Assert.Empty(adapter.searchAnswer(List(0xFB, 0x11, 0xFB, 0x21, 0xFE)));
            Assert.Empty(adapter.searchAnswer(List(0xFB, 0x11, 0x21, 0x02)));
        }

        [Fact]
        public void IsErrorAnswer_LetsSuccessStatusesPassAndNamesTheOthers()
        {
            // With 0x02 as the third byte, these fourth-byte statuses are expected not to throw.
            adapter.isErrorAnswer(List(0x11, 0x21, 0x02, 0x00));
            adapter.isErrorAnswer(List(0x11, 0x21, 0x02, 0x34));
            adapter.isErrorAnswer(List(0x11, 0x21, 0x02, 0x2F));

            // With 0x10 as the third byte, the status becomes the message in decimal, 0x31 being
            // 49, and further values are appended after slashes.
            Assert.Equal("49", Assert.Throws<Exception>(() => adapter.isErrorAnswer(List(0x11, 0x21, 0x10, 0x31))).Message);
            Assert.Equal("51/7", Assert.Throws<Exception>(() => adapter.isErrorAnswer(List(0x11, 0x21, 0x10, 0x33, 0x00, 0x00, 0x07))).Message);
            // The last two byte pairs are read low byte first: 0x02, 0x01 gives 0x0102 = 258, and
            // 0x04, 0x03 gives 0x0304 = 772.
            Assert.Equal("48/7/9/258/772", Assert.Throws<Exception>(() => adapter.isErrorAnswer(
                List(0x11, 0x21, 0x10, 0x30, 0x00, 0x00, 0x07, 0x09, 0x02, 0x01, 0x04, 0x03))).Message);
        }

        [Fact]
        public void BusAdresses_ListsExactlyTheIndividualAddresses()
        {
            byte[] individual = new BusAdresses().getIndividualAdresses();

            // The count 14 * 15 = 210 fits high nibbles 1 to E and low nibbles 1 to F. That makes
            // 0x11 first and 0xEF last, and leaves out 0x20 (low nibble 0), 0x0F (high nibble 0)
            // and 0xF1 (high nibble F).
            Assert.Equal(14 * 15, individual.Length);
            Assert.Equal(0x11, individual[0]);
            Assert.Equal(0xEF, individual[individual.Length - 1]);
            Assert.Contains((byte)0x21, individual);
            Assert.DoesNotContain((byte)0x20, individual);
            Assert.DoesNotContain((byte)0x0F, individual);
            Assert.DoesNotContain((byte)0xF1, individual);
        }
    }
}
