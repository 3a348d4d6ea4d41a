/*
 * Builds the HTML for a pager from a total row count, a page size and the current page number.
 * ShowPage first works out the page count and the clamped previous and next page numbers. It then
 * emits one of three layouts, chosen by ShowType. Every link appends ShowRows, CurrentPage and Num
 * (the page count) to Url with '&', so Url must already contain a query string. The whole result
 * comes back as one string.
 */
using System.Web;
using System.Data.SqlClient ;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GALDAVO
{
    public class PageList
    {
        public PageList()
        { }
        public static string ShowPage(int AllNum, int ShowRows, int CurrentPage,
                                      string Url, int ShowType)
        {
            string ShowPage = "";
            // The page count is the ceiling of AllNum / ShowRows. For example, 23 rows at 10 per
            // page gives 2 with remainder 3, so there are 3 pages. A ShowRows of zero throws
            // DivideByZeroException, and an AllNum of 0 gives 0 pages.
            int PageNums = AllNum / ShowRows;
            if (AllNum % ShowRows != 0)
            {
                PageNums++;
            }
            // Neighbouring pages are clamped to the valid range: on page 5 of 5 the next link
            // points at 5 again, and on page 1 the previous link points at 1.
            int nextpage = CurrentPage + 1 <= PageNums ? CurrentPage + 1 : PageNums;
            int backpage = CurrentPage - 1 >= 1 ? CurrentPage - 1 : 1;
            int lastpage = PageNums;
            int firstpage = 1;
            int i, j, k;
            // ShowType 1 writes first and previous links, then a window of numbered page links,
            // then next and last links.
            if (ShowType == 1)
            {
                ShowPage += "<div align=center>";
                // On the first page, the first and previous labels are plain text, so the current
                // page never links to itself; the last-page check further down does the same for
                // next and last.
                if (CurrentPage == firstpage)
                {
                    ShowPage += "首页";
                    ShowPage += " - ";
                    ShowPage += "上一页";
                }
                else
                {
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + firstpage 
                        + "&Num=" + PageNums + "'>首页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + backpage 
                        + "&Num=" + PageNums + "'>上一页</a>";
                }
                // The numbered window spans up to five pages on each side of the current one,
                // clipped to the range 1..lastpage. Page 3 of 20 shows 1 to 8, and page 18 of 20
                // shows 13 to 20. With 0 pages, j becomes 0 and no numbered links are written.
                i = CurrentPage - 5;
                j = CurrentPage + 5;
                if (i < 1)
                    i = 1;
                if (j > lastpage)
                    j = lastpage;
                for (k = i; k <= j; k++)
                {
                    ShowPage += " <a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + k + "&Num=" + PageNums + "'>[ " +
                                k + " ]</a> ";
                }
                if (CurrentPage == lastpage)
                {
                    ShowPage += " - ";
                    ShowPage += "下一页";
                    ShowPage += " - ";
                    ShowPage += "末页";
                }
                else
                {
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + nextpage + "&Num=" 
                        + PageNums + "'>下一页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + lastpage + "&Num=" 
                        + PageNums + "'>末页</a>";
                }
                ShowPage += "</div>";

            }
            else if (ShowType == 2)
            {
                ShowPage += "<div align=center>";
                ShowPage += "<a href='javascript:location.reload()'>刷新页面</a> ";
                ShowPage += ShowRows + " 条 / 页 ";
                ShowPage += "共 " + AllNum + " 条\u3000" + CurrentPage + " / " + PageNums + "页 ";
                if (CurrentPage == firstpage)
                {
                    ShowPage += "首页";
                    ShowPage += " - ";
                    ShowPage += "上一页";
                }
                else
                {
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + firstpage + "&Num=" 
                        + PageNums + "'>首页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + backpage + "&Num=" 
                        + PageNums + "'>上一页</a>";
                }
                if (CurrentPage == lastpage)
                {
                    ShowPage += " - ";
                    ShowPage += "下一页";
                    ShowPage += " - ";
                    ShowPage += "末页";
                }
                else
                {
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + nextpage + "&Num=" 
                        + PageNums + "'>下一页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + lastpage + "&Num=" 
                        + PageNums + "'>末页</a>";
                }
                i = CurrentPage - 5;
                j = CurrentPage + 5;
                if (i < 1)
                    i = 1;
                if (j > lastpage)
                    j = lastpage;
                // The drop-down's onChange calls MM_jumpMenu, which this markup does not define.
                // Each option's value is the full target URL.
                ShowPage += " &nbsp;<select name=menu1 onChange=MM_jumpMenu('self',this,0) width=10>";
                for (k = i; k <= j; k++)
                {
                    // The current page's option is marked selected, so the drop-down opens showing
                    // the page the user is on.
                    if (CurrentPage == k)
                    {
                        ShowPage += "<option value=" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + k + "&Num=" 
                            + PageNums + " selected>" +
                                    k + "</option>";
                    }
                    else
                    {
                        ShowPage += "<option value=" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + k + "&Num=" 
                            + PageNums + ">" +
                                    k + "</option>";
                    }
                }
                ShowPage += "</select>";
                ShowPage += "</div>";
            }
            else
            {
                ShowPage += "<div align=center>";
                ShowPage += "<a href='javascript:location.reload()'>刷新页面</a> ";
                ShowPage += ShowRows + " 条 / 页 ";
                ShowPage += "共 " + AllNum + " 条\u3000" + CurrentPage + " / " + PageNums + "页 ";
                if (CurrentPage == firstpage)
                {
                    ShowPage += "首页";
                    ShowPage += " - ";
                    ShowPage += "上一页";
                }
                else
                {
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + firstpage + "&Num=" 
                        + PageNums + "'>首页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + backpage + "&Num=" 
                        + PageNums + "'>上一页</a>";
                }
                if (CurrentPage == lastpage)
                {
                    ShowPage += " - ";
                    ShowPage += "下一页";
                    ShowPage += " - ";
                    ShowPage += "末页";
                }
                else
                {
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + nextpage + "&Num=" 
                        + PageNums + "'>下一页</a>";
                    ShowPage += " - ";
                    ShowPage += "<a href='" + Url + "&ShowRows=" + ShowRows + "&CurrentPage=" + lastpage + "&Num=" 
                        + PageNums + "'>末页</a>";
                }
                ShowPage += "</div>";
            }

            return ShowPage;
        }
    }
}
