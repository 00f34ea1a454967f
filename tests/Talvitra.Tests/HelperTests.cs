/*
 * Unit tests of small helpers: GCD and LCM, enum descriptions, hex-string parsing and
 * special-character removal.
 */
using System;
using System.ComponentModel;
using Talvitra.Maths;
using Talvitra.Reflection;
using Xunit;
using SM = Talvitra.StringManipulation.StringManipulation;

namespace Talvitra.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Pink carries a Description and Blue has none, so both the attribute and the name
        /// fallback are covered.
        /// </summary>
        private enum Colour
        {
            [Description("Light red")]
            Pink,
            Blue
        }

        [Fact]
        public void GcdAndLcm()
        {
            Assert.Equal(6, FindGCDAndLCM.GetGCD(12, 18));
            Assert.Equal(12, FindGCDAndLCM.GetLCM(4, 6));
            // The product 40000 times 60000 exceeds Int32.MaxValue, while the LCM, 120000, does
            // not.
            Assert.Equal(120000, FindGCDAndLCM.GetLCM(40000, 60000));
            // Bad input throws a plain Exception; Assert.Throws needs that exact type.
            Assert.Throws<Exception>(() => FindGCDAndLCM.GetGCD(0, 5));
            var e = Assert.Throws<Exception>(() => FindGCDAndLCM.GetLCM(-4, 6));
            Assert.StartsWith("Error occured while calculating Least Common Multiple", e.Message);
        }

        [Fact]
        public void EnumDescription()
        {
            Assert.Equal("Light red", Enums.GetEnumDescription(Colour.Pink));
            Assert.Equal("Blue", Enums.GetEnumDescription(Colour.Blue));
        }

        [Fact]
        public void StringToByteArray()
        {
            // An odd digit count gets a leading zero: ABC reads as 0ABC, giving 0x0A and 0xBC.
            Assert.Equal(new byte[] { 0x0A, 0xBC }, SM.StringToByteArray("ABC"));
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, SM.StringToByteArray("de-ad:be ef"));
            // Input holding only separators yields null rather than an empty array.
            Assert.Null(SM.StringToByteArray(" -- "));

            // Spaces throw only with both flags; any other non-hex character with the second.
            Assert.Equal(new byte[] { 0xAB, 0xCD }, SM.StringToByteArray("AB CD", false, true));
            Assert.Throws<Exception>(() => SM.StringToByteArray("AB CD", true, true));
            Assert.Throws<Exception>(() => SM.StringToByteArray("AB-CD", false, true));
        }

        [Fact]
        public void RemoveSpecialCharacters()
        {
            // Letters, digits, '.' and '_' stay; Ä, '-', the space and '!' are dropped.
            Assert.Equal("bc.d_1", SM.RemoveSpecialCharacters("Ä-b c.d_1!"));
        }
    }
}
