/*
 * Tests MFilterMgr filtering ids by equipment, both from a trie loaded under a subsystem and key
 * and from parallel id and expression arrays, and Simplify rewriting an expression as an OR of AND
 * terms, with & as AND and ! as OR.
 */
using System;
using System.Text;
using Xunit;

namespace MultiTests
{
    public class FilterTests
    {
        /// <summary>
        /// Pins the UTF-8 bytes with fixed so Load gets a pointer and length; the pin ends when the
        /// call returns.
        /// </summary>
        private static unsafe void Load(MFilterMgr.MFilterMgr filter, string trie, string subSystem, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(trie);
            fixed (byte* p = data)
                filter.Load(p, data.Length, subSystem, key);
        }

        [Fact]
        public void FilterProductIsNullUntilTheTrieIsLoaded()
        {
            MFilterMgr.MFilterMgr filter = new MFilterMgr.MFilterMgr();
            Assert.Null(filter.FilterProduct("1=A", "SM", "01"));

            Load(filter, "100\t1=A&1323=E\r\n200\t1=B\n300\t\n400\t284=B!284=C\n", "SM", "01");
            // With 1=A&1323=E&284=C: 100 matches, 200 fails on 1=B, 300 has no expression and
            // passes, and 400 matches through 284=C.
            Assert.Equal("100;300;400", filter.FilterProduct("1=A&1323=E&284=C", "SM", "01"));
            Assert.Null(filter.FilterProduct("1=A", "SM", "02"));
            Assert.Null(filter.FilterProduct("1=A", "ST", "01"));

            filter.Dispose();
            Assert.Null(filter.FilterProduct("1=A", "SM", "01"));
        }

        [Fact]
        public void FilterProductByExpressions()
        {
            MFilterMgr.MFilterMgr filter = new MFilterMgr.MFilterMgr();
            string[] ids = { "DOC:1", "DOC:2", "DOC:3", "DOC:4", "DOC:5" };
            string[] expressions = { "FPC-1=A&FPC-1323=E", "FPC-1=B!FPC-284=B", "FPC-1=A&FPC-1323=F", "", "FPC-1=A&(FPC-284=C!FPC-284=B)" };

            // DOC:2 passes through 284=B and DOC:3 fails on 1323=F; the FPC- prefix in expressions
            // lines up with bare families in the equipment string.
            Assert.Equal("DOC:1;DOC:2;DOC:4;DOC:5", filter.FilterProduct("1=A&1323=E&284=B", ids, expressions));

            // A partial equipment string leaves the families it does not name open;
            // an individual vehicle's string names all it has.
            Assert.Equal("DOC:1;DOC:2;DOC:3;DOC:4;DOC:5", filter.FilterProduct("1=A", ids, expressions));
            filter.mIsIndivid = true;
            // Only DOC:4, with its empty expression, survives, since 1323 and 284 are missing
            // here.
            Assert.Equal("DOC:4", filter.FilterProduct("1=A&ECO-1=12&", ids, expressions));
        }

        [Fact]
        public void SimplifyGivesOrOfAndTerms()
        {
            MFilterMgr.MFilterMgr filter = new MFilterMgr.MFilterMgr();
            Assert.Equal("1=A&284=B!1=A&284=C", filter.Simplify("1=A&(284=B!284=C)"));
            // Repeated and covered terms go: 1=A&1323=E is covered by 1=A, and 284=B&284=B
            // collapses to 284=B.
            Assert.Equal("1=A!284=B", filter.Simplify("1=A!1=A&1323=E!284=B&284=B!1=A"));
            Assert.Equal("", filter.Simplify(""));
            Assert.Throws<ArgumentException>(() => filter.Simplify("(1=A!284=B"));
        }
    }
}
