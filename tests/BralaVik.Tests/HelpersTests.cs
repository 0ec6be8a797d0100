/*
 * Checks two pure text helpers by their outputs: phone number formatting for mobile, landline and
 * eight-digit local numbers, and shortening an address by dropping its last comma part.
 */
using BralaVik.Helpers;
using Xunit;

namespace BralaVik.Tests
{
    public class HelpersTests
    {
        /// <summary>
        /// A +61 mobile takes its national form with a leading 0, and null gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("+61 412 345 678", "0412 345 678")]
        [InlineData("0412345678", "0412 345 678")]
        [InlineData("0298765432", "02 9876 5432")]
        [InlineData("98765432", "9876 5432")]
        [InlineData("61234567", "6123 4567")]
        [InlineData(null, "")]
        public void FormatPhoneNumber_FormatsMobileLandlineAndLocalNumbers(string input, string expected)
        {
            Assert.Equal(expected, PhoneNumber.FormatPhoneNumber(input));
        }

        [Fact]
        public void ShortAddress_DropsTheLastPart()
        {
            Assert.Equal("1 Main St, Springfield", NameConverter.ShortAddress("1 Main St, Springfield, IL"));
            // Without a comma the result is empty, not the input.
            Assert.Equal("", NameConverter.ShortAddress("No comma"));
        }
    }
}
