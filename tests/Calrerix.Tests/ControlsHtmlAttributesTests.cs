/*
 * Tests HtmlAttributes through each way text can enter it: the implicit conversion from string,
 * Parse with its AttributesParseError result, TryParse, and the TypeDescriptor converter.
 * Well-formed text comes back normalised from ToString, and every path rejects malformed text.
 */
using System;
using System.ComponentModel;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Forms.Silverlight.Controls.PropertyClasses;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The extra HTML attributes of Html5.Attributes: parsed from and written back to the text of a start tag.
    /// </summary>
    public class ControlsHtmlAttributesTests
    {
        [Fact]
        public void ParsesAttributeListAndWritesItBack()
        {
            // Parsing normalises the text. Runs of spaces and the tab become single spaces, the
            // unquoted x gains double quotes, a value holding double quotes keeps its single
            // quotes, and the bare hidden stays bare. The normalised text parses back to itself.
            HtmlAttributes attributes = "  id=\"main\"  data-role='a \"b\"'\ttitle = x hidden ";

            Assert.Equal(4, attributes.Count);
            Assert.Equal("id=\"main\" data-role='a \"b\"' title=\"x\" hidden", attributes.ToString());
            HtmlAttributes again = attributes.ToString();
            Assert.Equal(attributes.ToString(), again.ToString());
        }

        [Fact]
        public void EmptyTextIsAnEmptyList()
        {
            Assert.True(HtmlAttributes.TryParse(""));
            HtmlAttributes attributes = " \t ";
            Assert.Equal(0, attributes.Count);
            Assert.Equal("", attributes.ToString());
        }

        /// <summary>
        /// Each case breaks one rule: a name starting with a digit, a character not allowed in a
        /// name, a missing or unclosed value, a '&lt;' in an unquoted value, or no whitespace
        /// between attributes. The last case fails because "A" repeats "a", so duplicates are found
        /// regardless of case.
        /// </summary>
        [Theory]
        [InlineData("1st=x", AttributesParseError.InvalidName)]
        [InlineData("a$b=x", AttributesParseError.InvalidNameChar)]
        [InlineData("a=", AttributesParseError.Value)]
        [InlineData("a=\"open", AttributesParseError.Value)]
        [InlineData("a=b<c", AttributesParseError.Value)]
        [InlineData("a=\"1\"b=\"2\"", AttributesParseError.Whitespace)]
        [InlineData("a=1 b=2 A=3", AttributesParseError.Duplicates)]
        public void MalformedTextIsReportedWithItsFault(string text, AttributesParseError expected)
        {
            HtmlAttributes attributes;
            Assert.Equal(expected, HtmlAttributes.Parse(text, out attributes));
            Assert.Null(attributes);
            Assert.False(HtmlAttributes.TryParse(text));

            // The implicit conversion cannot report a result code, so it throws a FormatException
            // whose message names the error.
            var ex = Assert.Throws<FormatException>(() => { HtmlAttributes a = text; });
            Assert.Contains(expected.ToString(), ex.Message);
        }

        [Fact]
        public void ConverterTurnsTextIntoAttributesAndBack()
        {
            var converter = TypeDescriptor.GetConverter(typeof(HtmlAttributes));
            Assert.IsType<HtmlAttributesConverter>(converter);

            var attributes = (HtmlAttributes)converter.ConvertFromInvariantString("lang=en dir=\"rtl\"");
            Assert.Equal(2, attributes.Count);
            Assert.Equal("lang=\"en\" dir=\"rtl\"", converter.ConvertToInvariantString(attributes));
            // A repeated name also makes the converter throw a FormatException.
            Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("lang=en lang=de"));
        }
    }
}
