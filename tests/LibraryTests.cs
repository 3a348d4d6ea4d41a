/*
 * Tests static helpers of the library directly, with no site or server: distinct random draws from
 * a range, the Chinese money wording of amounts, digit-only strings, and the three HTML layouts of
 * the pager. Each test compares against fixed number sets or exact text fragments, so any change
 * to the wording or markup of these helpers shows up here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace GALDAVO.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void Digital_GetRandomNum_DrawsDistinctValuesOfTheRangeIncludingZero()
        {
            // The call runs on a task with a ten-second wait so that a draw that never finishes
            // fails the test instead of hanging it; this call asks for all ten values of 0 to 9,
            // zero included.
            Task<int[]> digits = Task.Run(() => Digital.GetRandomNum(10, 0, 10));
            Assert.True(digits.Wait(10000), "GetRandomNum(10, 0, 10) did not return");
            // Sorting and comparing with 0..9 requires exactly ten distinct values. The second
            // call expects the upper bound 8 to be excluded, which gives 5, 6 and 7.
            Assert.Equal(Enumerable.Range(0, 10), digits.Result.OrderBy(n => n));
            Assert.Equal(new[] { 5, 6, 7 }, Digital.GetRandomNum(3, 5, 8).OrderBy(n => n));
        }

        [Fact]
        public void Digital_ConvertToChineseMoney()
        {
            Assert.Equal("零元整", Digital.ConvertToChineseMoney(0m));
            // The minus sign of -1005.5 is expected to be dropped, and the inner zero of 1005 to
            // be worded only once.
            Assert.Equal("壹仟零伍元伍角整", Digital.ConvertToChineseMoney(-1005.5m));
            // Only two decimal places are expected to be worded; nothing stands for the third
            // digit of 12.345.
            Assert.Equal("壹拾贰元叁角肆分", Digital.ConvertToChineseMoney(12.345m));
            Assert.Equal("壹亿元整", Digital.ConvertToChineseMoney(100000000m));
            Assert.Equal("壹亿零壹拾万元整", Digital.ConvertToChineseMoney(100100000m));
            // A thirteen-digit amount is expected to return the fixed too-many-digits message
            // rather than throw.
            Assert.Equal("位数过大，无法转换！", Digital.ConvertToChineseMoney(10000000000000m));
        }

        [Fact]
        public void Digital_IsNum()
        {
            Assert.True(Digital.IsNum("0123"));
            Assert.False(Digital.IsNum("12a"));
        }

        [Fact]
        public void PageList_ShowPage_EachShowType()
        {
            // Every expected link carries ShowRows=10 and Num=3, three pages for 23 items. The
            // numbered layout is expected to stop at [ 3 ].
            string numbered = PageList.ShowPage(23, 10, 2, "list.aspx?k=1", 1);
            Assert.Contains("<a href='list.aspx?k=1&ShowRows=10&CurrentPage=1&Num=3'>首页</a>", numbered);
            Assert.Contains("<a href='list.aspx?k=1&ShowRows=10&CurrentPage=3&Num=3'>[ 3 ]</a>", numbered);
            Assert.DoesNotContain("[ 4 ]", numbered);
            Assert.Contains("<a href='list.aspx?k=1&ShowRows=10&CurrentPage=3&Num=3'>下一页</a>", numbered);

            string menu = PageList.ShowPage(23, 10, 3, "list.aspx?k=1", 2);
            Assert.Contains("共 23 条\u30003 / 3页 ", menu);
            Assert.Contains("下一页 - 末页", menu);
            Assert.Contains("<option value=list.aspx?k=1&ShowRows=10&CurrentPage=3&Num=3 selected>3</option>", menu);
            Assert.Contains("onChange=MM_jumpMenu('self',this,0)", menu);

            // On the first page, the count-only layout is expected to show first and previous as
            // plain text, with no drop-down and no numbered links.
            string counts = PageList.ShowPage(23, 10, 1, "list.aspx?k=1", 0);
            Assert.Contains("首页 - 上一页", counts);
            Assert.Contains("共 23 条\u30001 / 3页 ", counts);
            Assert.DoesNotContain("<select", counts);
            Assert.DoesNotContain("[ 1 ]", counts);
        }
    }
}
