/*
 * End-to-end tests run against one site copy that every test in a class shares through an xunit
 * class fixture. SiteTests uses .aspx addresses, and StaticSiteTests uses the .html addresses that
 * staticURL enables. Assertions check rendered HTML fragments and database values read back
 * through Site.Sql. Because the database is shared and test order is not fixed, a count that other
 * tests can also raise is compared with a value read just before.
 */
using Xunit;

public class SiteTests : IClassFixture<Site>
{
    /// <summary>
    /// Contains "iphone" and "mobile", both of which match the pattern in eBase.IsMobile.
    /// </summary>
    private const string Phone = "Mozilla/5.0 (iPhone; CPU iPhone OS 17_0 like Mac OS X) Mobile/15E148";
    private Site site;

    public SiteTests(Site site)
    {
        this.site = site;
    }

    [Fact]
    public void HomeListsTheProjects()
    {
        string page = site.Get("/");
        // As seeded, project 1 opens at the category list of item 1, and project 2 opens directly
        // at article 5.
        Assert.Contains("<dt><a href=\"/Items.aspx?pid=1&clsid=1\" title=\"用户手册\">用户手册</a></dt>", page);
        Assert.Contains("<dt><a href=\"/Item.aspx?pid=2&id=5\" title=\"开发指南\">开发指南</a></dt>", page);
    }

    [Fact]
    public void ArticleCountsTheViewLinksKeywordsAndListsReferences()
    {
        // Other tests also open article 2, so only the increase by one is asserted, both on the
        // page and in the table.
        string views = site.Sql("select ViewCount from Help_Items where HelpItemID=2");
        string page = site.Get("/Item.aspx?pid=1&id=2");
        Assert.Contains("<div class=\"title\">安装 SQLite</div>", page);
        Assert.Contains("浏览: " + (int.Parse(views) + 1), page);
        Assert.Equal((int.Parse(views) + 1).ToString(), site.Sql("select ViewCount from Help_Items where HelpItemID=2"));
        Assert.Contains("onclick=\"showKeyWords('数据库',", page);
        Assert.Contains("<li><a href=\"https://sqlite.org/docs.html\" target=\"_blank\">SQLite 文档</a></li>", page);
    }

    [Fact]
    public void CategoryListAndItsSecondPage()
    {
        // Item 1 has three articles. The assertions expect newest first, so the oldest, article 4,
        // is on page 2, where the current page shows as a span.
        string page = site.Get("/Items.aspx?pid=1&clsid=1");
        Assert.Contains("<li><span>2026-01-03</span><a href=\"/Item.aspx?pid=1&id=2\">安装 SQLite</a></li>", page);
        Assert.DoesNotContain("<li><span>2026-01-01</span>", page);
        Assert.Contains("<a href=\"Items.aspx?pid=1&clsid=1&page=2\">2</a>", page);
        page = site.Get("/Items.aspx?pid=1&clsid=1&page=2");
        Assert.Contains("<li><span>2026-01-01</span><a href=\"/Item.aspx?pid=1&id=4\">修改密码</a></li>", page);
        Assert.Contains("<span>2</span>", page);
    }

    [Fact]
    public void SearchByKeyByTagAndWithNoHit()
    {
        // The key is highlighted with a red font tag.
        Assert.Contains("修改<font color=\"#ff0000\">密码</font>", site.Get("/Search.aspx?pid=1&key=密码"));
        Assert.Contains("<a href=\"/Item.aspx?pid=1&id=2\">安装 SQLite</a>", site.Get("/Search.aspx?pid=1&tag=数据库"));
        Assert.Contains("暂无相关内容", site.Get("/Search.aspx?pid=1&key=nothing"));
        // The quoted key is URL-encoded as UTF-8 in both the article links and the pager links.
        // The results fill more than one page.
        string page = site.Get("/Search.aspx?pid=1&key=\"设置\"");
        Assert.Contains("<a href=\"/Item.aspx?pid=1&id=4&key=%22%e8%ae%be%e7%bd%ae%22\">修改密码</a>", page);
        Assert.Contains("<a href=\"Search.aspx?pid=1&key=%22%e8%ae%be%e7%bd%ae%22&page=2\">2</a>", page);
    }

    [Fact]
    public void HotKeyAndTagClicksAreCounted()
    {
        site.Get("/Search.aspx?pid=1", "hotkeyid=1");
        site.Get("/Search.aspx?pid=1", "tagid=1");
        // The non-numeric tagid must not add a click, so each count stays at 1.
        site.Get("/Search.aspx?pid=1", "tagid=x");
        Assert.Equal("1\n1", site.Sql("select clickCount from Help_HotKeys; select clickCount from Help_Tags;"));
    }

    [Fact]
    public void SearchKeysAreLoggedAndCounted()
    {
        // Two posts of the same key on an article give one row with SearchCount 2. A key posted
        // from the home page has no project, which sqlite3 prints as an empty field.
        site.Get("/Item.aspx?pid=1&id=2", "key=登录");
        site.Get("/Item.aspx?pid=1&id=2", "key=登录");
        site.Get("/", "key=设置");
        Assert.Equal("登录|1|2\n设置||1", site.Sql("select Name, HelpProjectID, SearchCount from Help_SearchKeys order by HelpProjectID desc"));
    }

    [Fact]
    public void FeedbackIsStoredAndCounted()
    {
        // The feedback reply is the bare text "finish". value=1 raises Useful and value=0 raises
        // Useless, by one each.
        Assert.StartsWith("200 \nfinish", site.Get("/Item.aspx?pid=1&id=3&act=addinteract", "value=1"));
        site.Get("/Item.aspx?pid=1&id=3&act=addinteract", "value=0");
        Assert.Equal("1|1", site.Sql("select Useful, Useless from Help_Items where HelpItemID=3"));
    }

    [Fact]
    public void PhonesAreSentToThePhonePagesAndOthersBack()
    {
        // A phone agent on a desktop page is redirected under /phone/, and a request without an
        // agent on a phone page is sent back.
        Assert.StartsWith("302 /phone/Items.aspx?pid=1&clsid=1\n", site.Get("/Items.aspx?pid=1&clsid=1", null, Phone));
        Assert.StartsWith("302 /Items.aspx?pid=1&clsid=1\n", site.Get("/phone/Items.aspx?pid=1&clsid=1"));
        Assert.Contains("<a href=\"/phone/Item.aspx?pid=1&id=2\">安装 SQLite</a>", site.Get("/phone/Items.aspx?pid=1&clsid=1", null, Phone));
    }
}

public class StaticSiteTests : IClassFixture<StaticSite>
{
    private Site site;

    public StaticSiteTests(StaticSite site)
    {
        this.site = site;
    }

    [Fact]
    public void HtmlLinksServeThePagesAndAspxIsNotFound()
    {
        // With staticURL on, the home page's hot keys link to search.html.
        Assert.Contains("hotkey('/search.html?key=密码','1')", site.Get("/"));
        // 1-1.html is the list for project 1, category 1, and its page 2 is 1-1_2.html. Articles
        // are at /project/id.html.
        string page = site.Get("/1-1.html");
        Assert.Contains("<a href=\"/1/2.html\">安装 SQLite</a>", page);
        Assert.Contains("<a href=\"1-1_2.html\">2</a>", page);
        Assert.Contains("<li><span>2026-01-01</span><a href=\"/1/4.html\">修改密码</a></li>", site.Get("/1-1_2.html"));
        Assert.Contains("<a href=\"search.html?key=%22%e8%ae%be%e7%bd%ae%22&page=2\">2</a>", site.Get("/search.html?key=\"设置\""));
        Assert.Contains("<div class=\"title\">安装 SQLite</div>", site.Get("/1/2.html"));
        // The .aspx address answers 404 once static URLs are on.
        Assert.StartsWith("404 ", site.Get("/Item.aspx?pid=1&id=2"));
    }
}
