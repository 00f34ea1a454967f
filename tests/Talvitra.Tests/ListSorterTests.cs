/*
 * Checks that the AddSorted list extension inserts into an ascending list at the right place, both
 * with the default order and with a given comparer.
 */
using System;
using System.Collections.Generic;
using Talvitra.Containers;
using Xunit;

namespace Talvitra.Tests
{
    public class ListSorterTests
    {
        [Fact]
        public void AddSortedKeepsOrder()
        {
            var list = new List<int> { 1, 3, 5 };
            // 4 goes between 3 and 5, 0 to the front and 9 to the end.
            list.AddSorted(4);
            list.AddSorted(0);
            list.AddSorted(9);
            Assert.Equal(new[] { 0, 1, 3, 4, 5, 9 }, list);

            // Given comparer; an item equal to existing ones goes ahead of them.
            var words = new List<string> { "a", "b", "c" };
            words.AddSorted("B", StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new[] { "a", "B", "b", "c" }, words);
        }
    }
}
