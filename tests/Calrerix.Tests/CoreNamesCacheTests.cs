/*
 * Checks the name registry of one scope through its public calls: names are added, renamed,
 * removed and cleared, and New, NewIndexed and Exists are then read against that set, with letter
 * case ignored when names are compared.
 */
using System.Text;
using Calrerix.Studio.Core;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// UniqueNamesCache: the names in use in one scope (controls of a form, localization keys)
    /// and the new unique names it hands out.
    /// </summary>
    public class CoreNamesCacheTests
    {
        [Fact]
        public void NewNamesTakeTheFirstFreeNumberAndAreRegistered()
        {
            var cache = new UniqueNamesCache("vals");
            cache.Add("Value1");
            cache.Add("value2");

            // Value1 and value2 both count as taken whatever their case, so the first free number
            // is 3; New registers what it returns, so the next call gets 4.
            Assert.Equal("Value3", cache.New("Value"));
            Assert.Equal("Value4", cache.New("Value"));
            Assert.True(cache.Exists("VALUE4"));
            // A type gives its short name as the stem, and StringBuilder has no entry yet, so
            // numbering starts at 1.
            Assert.Equal("StringBuilder1", cache.New(typeof(StringBuilder)));
            // The explicit number 5 lands in the result, giving $String5 for a stem not used
            // before.
            Assert.Equal("$String5", cache.New("$String", 5u));
        }

        /// <summary>
        /// button2 counts on from its own number, and button3 is taken, so the result is button4;
        /// OK carries no number, so counting starts at 1.
        /// </summary>
        [Theory]
        [InlineData("button2", "button4")]
        [InlineData("OK", "OK1")]
        public void NewIndexedCountsOnFromTheNumberOfTheName(string name, string expected)
        {
            var cache = new UniqueNamesCache("base");
            cache.Add(name);
            cache.Add("button3");

            Assert.Equal(expected, cache.NewIndexed(name));
            Assert.True(cache.Exists(expected));
        }

        [Fact]
        public void RenamesAndRemovalsFreeTheOldName()
        {
            var cache = new UniqueNamesCache("Localization");
            cache.Add("Caption");
            cache.Add("Title");

            cache.Change("Caption", "Header");
            cache.Remove("title");

            Assert.False(cache.Exists("Caption"));
            Assert.True(cache.Exists("Header"));
            Assert.False(cache.Exists("Title"));
            // Caption is free again after the rename, yet New still appends a number even though
            // the bare stem is unused.
            Assert.Equal("Caption1", cache.New("Caption"));

            cache.Clear();
            Assert.False(cache.Exists("Header"));
        }

        [Fact]
        public void UnnamedObjectsAreNotRegistered()
        {
            var cache = new UniqueNamesCache("base");

            // Add and Remove ignore empty and null names rather than throwing, and Exists reports
            // false for both.
            cache.Add(string.Empty);
            cache.Add((string)null);
            cache.Remove((string)null);

            Assert.False(cache.Exists(string.Empty));
            Assert.False(cache.Exists(null));
        }
    }
}
