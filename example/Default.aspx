<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="GALDAVO" %>
<script runat="server">
    protected int ShowRows = 3, CurrentPage = 1;
    protected string LastVisit;
    protected DataTable Products;

    protected void Page_Load(object sender, EventArgs e)
    {
        LastVisit = Cookie.getCookie("LastVisit");
        Cookie.setCookie("LastVisit", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 7);
        if (!int.TryParse(Request.QueryString["CurrentPage"], out CurrentPage) || CurrentPage < 1)
            CurrentPage = 1;
        Products = SQLHelper.GetDataSet("select * from [Product] order by [ProductID]").Tables[0];
    }
</script>
<html>
<head>
<meta charset="utf-8" />
<title><%= WebConfig.getAppSettingKey("SiteName") %></title>
<script type="text/javascript">
    function MM_jumpMenu(targ, selObj, restore) {
        window[targ].location = selObj.options[selObj.selectedIndex].value;
        if (restore) selObj.selectedIndex = 0;
    }
</script>
</head>
<body>
<h1><%= WebConfig.getAppSettingKey("SiteName") %></h1>
<p>Cookie LastVisit sent with this request: <%= Server.HtmlEncode(LastVisit ?? "(none: reload the page)") %></p>
<table border="1">
<tr><th>ID</th><th>Name</th><th>Price</th><th>In Chinese capitals</th></tr>
<% for (int i = (CurrentPage - 1) * ShowRows; i < Math.Min(CurrentPage * ShowRows, Products.Rows.Count); i++) { DataRow row = Products.Rows[i]; %>
<tr><td><%= row["ProductID"] %></td><td><%= Server.HtmlEncode(row["Name"].ToString()) %></td><td><%= row["Price"] %></td>
<td><%= Digital.ConvertToChineseMoney(Convert.ToDecimal(row["Price"])) %></td></tr>
<% } %>
</table>
<%= PageList.ShowPage(Products.Rows.Count, ShowRows, CurrentPage, "Default.aspx?list=1", 2) %>
</body>
</html>
