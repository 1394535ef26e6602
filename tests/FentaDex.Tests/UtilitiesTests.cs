/*
 * Checks the static cache, expression predicate composition, reflection and AppDomain lookups,
 * email validation and DistinctBy. The cache and the DataDirectory setting are process-wide, so
 * values written here outlive the test that wrote them.
 */
using System;
using System.Linq;
using FentaDex.Collections;
using FentaDex.Utilities;
using FentaDex.Validation;
using Xunit;
using Environment = FentaDex.Utilities.Environment;

namespace FentaDex.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void CacheAddsGetsExpiresAndClears()
        {
            Assert.True(Cache.Add("tests.cache", "first"));
            // Adding an existing key replaces its value and still reports true. A Get with the
            // wrong type gives null rather than throwing, and a negative lifetime stores an entry
            // that is already expired.
            Assert.True(Cache.Add("tests.cache", "second"));
            Assert.Equal("second", Cache.Get<string>("tests.cache"));
            Assert.Null(Cache.Get<Uri>("tests.cache"));
            Cache.Add("tests.expired", "gone", -1);
            Assert.Null(Cache.Get<string>("tests.expired"));
            Cache.Clear();
            Assert.Null(Cache.Get<string>("tests.cache"));
        }

        [Fact]
        public void PredicatesCompose()
        {
            var numbers = Enumerable.Range(0, 10).AsQueryable();
            // True seeds And chains and False seeds Or chains, so the seed never changes the
            // result. AsQueryable makes Where take the composed expression tree.
            var inRange = PredicateBuilder.True<int>().And(x => x > 2).And(x => x < 6);
            Assert.Equal(new[] { 3, 4, 5 }, numbers.Where(inRange).ToArray());
            var either = PredicateBuilder.False<int>().Or(x => x == 1).Or(x => x == 8);
            Assert.Equal(new[] { 1, 8 }, numbers.Where(either).ToArray());
            Assert.Empty(numbers.Where(PredicateBuilder.False<int>()));
        }

        [Fact]
        public void EnvironmentFindsMethodsAndDataDirectory()
        {
            Assert.True(Environment.MethodExists<string>("Substring"));
            Assert.False(Environment.MethodExists<string>("NoSuchMethod"));
            // SetData changes the AppDomain for the whole test process.
            AppDomain.CurrentDomain.SetData("DataDirectory", "/srv/data");
            Assert.Equal("/srv/data", Environment.GetDataDirectoryPath());
        }

        [Theory]
        [InlineData("person@campus.example", true)]
        [InlineData("not-an-address", false)]
        public void EmailAddressesAreChecked(string address, bool valid)
        {
            Assert.Equal(valid, address.IsValidEmailAddress());
        }

        [Fact]
        public void DistinctByKeepsTheFirstOfEachKey()
        {
            var words = new[] { "apple", "avocado", "banana", "blueberry", "cherry" };
            Assert.Equal(new[] { "apple", "banana", "cherry" }, words.DistinctBy(w => w[0]).ToArray());
            // ToList forces enumeration, so both checks pass whether DistinctBy validates its
            // arguments eagerly or on first iteration. The explicit type arguments are needed
            // because a null selector gives nothing to infer from.
            Assert.Throws<ArgumentNullException>(() => ((string[])null).DistinctBy(w => w).ToList());
            Assert.Throws<ArgumentNullException>(() => words.DistinctBy<string, int>(null).ToList());
        }
    }
}
