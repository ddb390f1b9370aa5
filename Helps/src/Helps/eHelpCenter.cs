/*
 * Builds the HTML pieces of a help-center site (project menu, breadcrumb, tree, lists, search
 * results and article bodies) from help tables kept in the ASP.NET runtime cache, and records
 * clicks, searches and useful/useless votes. The constructor runs first for each request: it may
 * redirect between desktop and /phone/ addresses, and it answers the small form posts and the
 * addinteract action, ending the response for those. Otherwise it computes the current item's
 * ancestor path into allids and fills the page keywords and description. Page code then calls the
 * get* methods, which share the query-string fields, the cached tables and allids. Each link is
 * built as an .aspx address or a static .html address, depending on eConfig.staticURL().
 */
using System;
using System.Linq;
using System.Text;
using WELTETIA.Data;
using WELTETIA.LibHelper;

namespace WELTETIA.FrameWork
{
    public class eHelpCenter
    {
        /// <summary>
        /// Connection used only by Execute, created on first use through the DataBase property;
        /// other queries go through eBase.DataBase.
        /// </summary>
        private eDataBase db;
        private eDataBase DataBase
        {
            get
            {
                if (null == db) db = new eDataBase();
                return db;
            }
        }

        /// <summary>
        /// Row of a_eke_sysWebSites for the current SiteID, looked up once per instance and reused
        /// by PageSize, Title, Header, Footer, LogoAndName and getProjectList.
        /// </summary>
        private System.Data.DataRow _Site;
        public System.Data.DataRow Site
        {
            get
            {
                if (null == _Site)
                {
                    // The match uses SiteID as a bare number in the filter expression, so an ID
                    // such as 3 gives "SiteID=3".
                    System.Data.DataRow[] drs = eBase.a_eke_sysWebSites.Select("SiteID=" + this.SiteID);
                    if (drs.Length == 0)
                    {
                        // With no matching row, a message is written and the response is ended
                        // before drs[0] would be read.
                        eBase.Writeln("配置错误!");
                        eBase.End();
                    }
                    _Site = drs[0];
                }
                return _Site;
            }
        }

        /// <summary>
        /// Zero means "not read yet" as well as "not configured", so a site row holding 0 falls
        /// back to 10 items per page.
        /// </summary>
        private int _pagesize = 0;
        public int PageSize
        {
            get
            {
                if (_pagesize == 0)
                {
                    _pagesize = Convert.ToInt32(Site["PageSize"]);
                    if (_pagesize == 0) _pagesize = 10;
                }
                return _pagesize;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so id, clsid and pid are read from
        /// the query string as soon as the object is created.
        /// </summary>
        private string _id = eParameters.QueryString("id");
        private string _clsid = eParameters.QueryString("clsid");
        private string pid = eParameters.QueryString("pid");
        /// <summary>
        /// Comma-separated chain of item IDs from the root down to the current item, filled in the
        /// constructor by getParentIDS; getNav and getTreeView use it to mark the open path.
        /// </summary>
        private string allids = "";

        private System.Data.DataTable _projects;

        /// <summary>
        /// Every non-deleted Help_Projects row for all sites, shared across requests through
        /// HttpRuntime.Cache under "DataCache_Tables_Help_Projects". It is not memoized in the
        /// instance, so each access reads the cache again and a removed key is reloaded from the
        /// database.
        /// </summary>
        private System.Data.DataTable AllProjects
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_Projects";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select * from " + tableName + " where deltag=0";
                    table = edb.getDataTable(sql);
                    // A result with no columns is returned without being cached, so the next
                    // access queries the database again; a failing cache insert is ignored and the
                    // freshly read table is still returned.
                    if (table.Columns.Count > 0)
                    {
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Visible projects of the current site, ordered by px then addTime and kept for the life
        /// of this instance; it stays an empty table when no project rows exist at all.
        /// </summary>
        public System.Data.DataTable Projects
        {
            get
            {
                if (_projects == null)
                {
                    _projects = new System.Data.DataTable();
                    if (AllProjects.Rows.Count > 0)
                    {
                        _projects = AllProjects.Select("SiteID=" + this.SiteID + " and Show=1", "px,addTime").toDataTable();
                    }
                }
                return _projects;
            }
        }

        /// <summary>
        /// Cached Help_Items rows that are shown and not deleted, for every site. An extra "finish"
        /// column, starting false, marks rows whose body getBody has already processed, and the
        /// processed body is written back into this shared cached table.
        /// </summary>
        private System.Data.DataTable HelpItems
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_Items";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select * from " + tableName + " where deltag=0 and show=1";
                    table = edb.getDataTable(sql);
                    if (table.Columns.Count > 0)
                    {
                        // The flag is added before the table goes into the cache, so later
                        // requests see the same column and values.
                        table.Columns.Add("finish", typeof(bool));
                        foreach (System.Data.DataRow dr in table.Rows)
                        {
                            dr["finish"] = false;
                        }
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // A table found in the cache without the "finish" column (for example one
                    // stored under the same key by other code) gets the column added here, with
                    // every row set to false.
                    if (table.Columns.Count > 0 && !table.Columns.Contains("finish"))
                    {
                        table.Columns.Add("finish", typeof(bool));
                        foreach (System.Data.DataRow dr in table.Rows)
                        {
                            dr["finish"] = false;
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Terms that getBody turns into keyword links. Type 1 rows come from Help_KeyWords and
        /// Type 2 rows are Help_Items marked IsKey, with HelpItemID renamed to HelpKeyID so both
        /// sets share one column layout.
        /// </summary>
        private System.Data.DataTable KeyWords
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_KeyWords";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select 1 as Type,HelpKeyID,SiteID,HelpProjectID,Name,Body,ViewCount,PX,Show,webCode,URL,addTime,delTag";
                    sql += " from Help_KeyWords where show=1 and deltag=0";
                    sql += " union all";
                    sql += " select 2 as Type,HelpItemID as HelpKeyID,SiteID,HelpProjectID,Name,Body,ViewCount,PX,Show,webCode,URL,addTime,delTag";
                    sql += " from Help_Items where IsKey=1 and show=1 and delTag=0";
                    table = edb.getDataTable(sql);
                    if (table.Columns.Count > 0)
                    {
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Cached, shown hot keys for all sites; HotKeys filters them by site and project.
        /// </summary>
        private System.Data.DataTable AllHotKeys
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_HotKeys";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select * from " + tableName + " where deltag=0 and show=1";
                    table = edb.getDataTable(sql);
                    if (table.Columns.Count > 0)
                    {
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Cached, shown tags for all sites; Tags filters them by site and project.
        /// </summary>
        private System.Data.DataTable AllTags
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_Tags";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select * from " + tableName + " where deltag=0 and show=1";
                    table = edb.getDataTable(sql);
                    if (table.Columns.Count > 0)
                    {
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Cached channel links for all sites; ChannelLinks filters them by SiteID.
        /// </summary>
        private System.Data.DataTable Links
        {
            get
            {
                eDB edb = eBase.DataBase;
                string tableName = "Help_Links";
                string key = "DataCache_Tables_" + tableName;
                System.Web.Caching.Cache cache = System.Web.HttpRuntime.Cache;
                System.Data.DataTable table = (System.Data.DataTable)cache[key];
                if (null == table)
                {
                    string sql = "select * from " + tableName + " where show=1 and deltag=0";
                    table = edb.getDataTable(sql);
                    if (table.Columns.Count > 0)
                    {
                        try
                        {
                            cache.Insert(key, table);
                        }
                        catch
                        {
                        }
                    }
                }
                return table;
            }
        }

        /// <summary>
        /// Name of the project given by pid, or an empty string when pid is empty or names no
        /// visible project; null marks "not computed yet".
        /// </summary>
        private string _projectname;
        public string ProjectName
        {
            get
            {
                if (null == _projectname)
                {
                    _projectname = "";
                    if (PID.Length > 0)
                    {
                        System.Data.DataRow[] drs = this.Projects.Select("HelpProjectID=" + this.PID);
                        if (drs.Length > 0) _projectname = drs[0]["Name"].ToString();
                    }
                }
                return _projectname;
            }
        }

        /// <summary>
        /// Read from the project row on every access, without caching; false when pid matches no
        /// visible project.
        /// </summary>
        public bool simpleInteract
        {
            get
            {
                bool simple = false;
                System.Data.DataRow[] drs = this.Projects.Select("HelpProjectID=" + this.PID);
                if (drs.Length > 0)
                {
                    simple = eBase.parseBool(drs[0]["simpleInteract"]);
                }
                return simple;
            }
        }

        /// <summary>
        /// Same text as Title, fixed at its first read.
        /// </summary>
        private string _systemname;
        public string SystemName
        {
            get
            {
                if (null == _systemname) _systemname = this.Title;
                return _systemname;
            }
        }

        /// <summary>
        /// Page title: "item name - site name" when the current item is found in the site,
        /// otherwise just the site name. For an item named "Install" on a site named "Help" this
        /// gives "Install - Help"; when no item is found, _title is still null and the += yields
        /// only the site name.
        /// </summary>
        private string _title;
        public string Title
        {
            get
            {
                if (null == _title)
                {
                    if (ID.Length > 0)
                    {
                        System.Data.DataRow[] drs = this.HelpItems.Select("HelpItemID='" + ID + "' and SiteID=" + SiteID);
                        if (drs.Length > 0)
                        {
                            _title = drs[0]["name"].ToString() + " - ";
                        }
                    }
                    _title += this.Site["SiteName"].ToString();
                }
                return _title;
            }
        }

        /// <summary>
        /// The id query value, falling back to clsid when id is empty, so list pages and item pages
        /// both have a current item ID.
        /// </summary>
        private string ID
        {
            get
            {
                if (_id.Length == 0)
                {
                    _id = eParameters.QueryString("clsid");
                }
                return _id;
            }
        }

        private string ClsID
        {
            get { return _clsid; }
        }

        /// <summary>
        /// The last three characters of clsid, or an empty string when clsid is empty.
        /// </summary>
        private string Code
        {
            get
            {
                if (_clsid.Length > 0)
                {
                    return _clsid.Substring(_clsid.Length - 3);
                }
                return "";
            }
        }

        public string PID
        {
            get { return pid; }
        }

        private string _header;
        public string Header
        {
            get
            {
                if (null == _header)
                {
                    _header = this.Site["Header"].ToString();
                }
                return _header;
            }
        }

        private string _footer;
        public string Footer
        {
            get
            {
                if (null == _footer)
                {
                    _footer = this.Site["Footer"].ToString();
                }
                return _footer;
            }
        }

        /// <summary>
        /// Tag links for the current project, plus tags with no project, built once per instance;
        /// the result is empty when pid is empty or no tag matches.
        /// </summary>
        private string _tags;
        public string Tags
        {
            get
            {
                if (null == _tags)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.PID.Length > 0)
                    {
                        System.Data.DataRow[] drs = this.AllTags.Select("SiteID=" + SiteID + " and (HelpProjectID is null" + (this.PID.Length > 0 ? " or HelpProjectID=" + this.PID : "") + ")", "px,addtime");
                        if (drs.Length > 0)
                        {
                            foreach (System.Data.DataRow dr in drs)
                            {
                                // Without static URLs a tag with pid 3 and name "faq" links to
                                // "<root>Search.aspx?pid=3&tag=faq"; with static URLs it links to
                                // "<root>3/search.html?tag=faq".
                                string tag_url = eBase.getAbsolutePath() + (!eConfig.staticURL() ? "Search.aspx?pid=" + this.PID + "&tag=" + dr["name"].ToString() : this.PID + "/search.html?tag=" + dr["name"].ToString());
                                // The link is passed to the page's tags() script along with TagID,
                                // and that script is expected to post tagid back so the
                                // constructor can count the click.
                                sb.Append("<a href=\"javascript:;\" onclick=\"tags('" + tag_url + "','" + dr["TagID"].ToString() + "');\" onfocus=\"this.blur();\">" + dr["name"].ToString() + "</a>");
                            }
                            sb.Append("<div class=\"clear\"></div>");
                        }
                    }
                    _tags = sb.ToString();
                }
                return _tags;
            }
        }

        /// <summary>
        /// Hot key links for the current site: all project-less hot keys, and also those of the
        /// current project when pid is set. The list is prefixed with a label and is empty when
        /// there are none.
        /// </summary>
        private string _hotkeys;
        public string HotKeys
        {
            get
            {
                if (null == _hotkeys)
                {
                    StringBuilder sb = new StringBuilder();
                    System.Data.DataRow[] hotkey_drs = this.AllHotKeys.Select("SiteID=" + SiteID + " and (HelpProjectID is null" + (this.PID.Length > 0 ? " or HelpProjectID=" + this.PID : "") + ")", "px,addtime");
                    if (hotkey_drs.Length > 0)
                    {
                        sb.Append("热词：");
                        foreach (System.Data.DataRow dr in hotkey_drs)
                        {
                            // Under static URLs the pid folder is left out when pid is empty,
                            // giving "<root>search.html?key=...".
                            string hotkey_url = eBase.getAbsolutePath() + (!eConfig.staticURL() ? "Search.aspx?pid=" + this.PID + "&key=" + dr["name"].ToString() : (this.PID.Length > 0 ? this.PID + "/" : "") + "search.html?key=" + dr["name"].ToString());
                            sb.Append("<a href=\"javascript:;\" onclick=\"hotkey('" + hotkey_url + "','" + dr["HotKeyID"].ToString() + "');\" onfocus=\"this.blur();\">" + dr["name"].ToString() + "</a>");
                        }
                    }
                    _hotkeys = sb.ToString();
                }
                return _hotkeys;
            }
        }

        /// <summary>
        /// Set by Init or getProjectList; empty when neither found a value.
        /// </summary>
        private string _keywords;
        public string Keywords
        {
            get
            {
                if (null == _keywords)
                {
                    _keywords = "";
                }
                return _keywords;
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                if (null == _description)
                {
                    _description = "";
                }
                return _description;
            }
        }

        /// <summary>
        /// Picks meta keywords and description: from the current item (id, or clsid when id is
        /// empty) when there is one, otherwise from the current project. Called at the end of the
        /// constructor.
        /// </summary>
        private void Init()
        {
            this._id = eParameters.QueryString("id");
            if (this._id.Length == 0) this._id = this.ClsID;
            if (this._id.Length > 0)
            {
                System.Data.DataRow[] drs = this.HelpItems.Select("HelpItemID='" + this._id + "'");
                if (drs.Length > 0)
                {
                    this._keywords = drs[0]["Keywords"].ToString();
                    this._description = drs[0]["Description"].ToString();
                }
            }
            else
            {
                if (this.PID.Length > 0)
                {
                    System.Data.DataRow[] drs = Projects.Select("HelpProjectID=" + this.PID);
                    if (drs.Length > 0)
                    {
                        this._keywords = drs[0]["Keywords"].ToString();
                        this._description = drs[0]["Description"].ToString();
                    }
                }
            }
        }

        /// <summary>
        /// The search word, read from the request when the object is created; it drives search
        /// results and highlighting in getSearchBody and getBody.
        /// </summary>
        private string _key = eParameters.Request("key");
        public string Key
        {
            get { return _key; }
        }

        private string _tag = eParameters.Request("tag");
        public string Tag
        {
            get { return _tag; }
        }

        /// <summary>
        /// Each request handled by this class goes through these steps in order. Redirects, form
        /// posts and the addinteract action end the response before the later steps, so the
        /// empty-data checks, the allids path and Init run only for normal page views.
        /// </summary>
        public eHelpCenter()
        {
            string file_url_lower = Extension.File(System.Web.HttpContext.Current.Request.RawUrl).ToLower();
            // With static URLs enabled, a request for a file that does not end in .html receives
            // the 404 page and the response is ended.
            if (eConfig.staticURL() && file_url_lower.Length > 0 && !file_url_lower.EndsWith(".html"))
            {
                string body_error = eSite.getError_404();
                eBase.Write(body_error);
                eBase.End();
            }

            string url = System.Web.HttpContext.Current.Request.RawUrl;
            // A desktop browser on a /phone/ address is redirected to the same address with
            // "/phone/" replaced by "/".
            if (!eBase.IsMobile() && url.ToLower().IndexOf("/phone/") > -1)
            {
                url = System.Text.RegularExpressions.Regex.Replace(url, "/phone/", "/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Web.HttpContext.Current.Response.Redirect(url, true);
            }
            // A mobile browser outside /phone/ is redirected into it. With an application root of
            // "/help/", "/help/3/12.html" becomes "/help/phone/3/12.html"; with the site at "/",
            // "/3/12.html" becomes "/phone/3/12.html".
            if (eBase.IsMobile() && url.ToLower().IndexOf("/phone/") == -1)
            {
                string root = eBase.getAbsolutePath();
                if (root.Length > 1)
                {
                    url = System.Text.RegularExpressions.Regex.Replace(url, root, root + "phone/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                }
                else
                {
                    url = "/phone" + url;
                }
                System.Web.HttpContext.Current.Response.Redirect(url, true);
            }

            // Click counter post from the hot key links: increments clickCount when hotkeyid is an
            // integer and then ends the response whether or not anything was updated.
            if (null != System.Web.HttpContext.Current.Request.Form["hotkeyid"])
            {
                string hotkeyid = System.Web.HttpContext.Current.Request.Form["hotkeyid"];
                if (hotkeyid.Length > 0)
                {
                    if (eBase.isInt(hotkeyid))
                    {
                        eBase.DataBase.Execute("update Help_HotKeys set clickCount=clickCount+1 where HotKeyID=" + hotkeyid);
                    }
                }
                eBase.End();
            }
            // Same pattern for tag clicks, counting into Help_Tags.
            if (null != System.Web.HttpContext.Current.Request.Form["tagid"])
            {
                string tagid = System.Web.HttpContext.Current.Request.Form["tagid"];
                if (tagid.Length > 0)
                {
                    if (eBase.isInt(tagid))
                    {
                        eBase.DataBase.Execute("update Help_Tags set clickCount=clickCount+1 where TagID=" + tagid);
                    }
                }
                eBase.End();
            }
            // Search counter post: finds the Help_SearchKeys row for this word (and project when
            // pid is set), creating it first when missing, then increments SearchCount. An empty
            // key skips this block and lets the request continue.
            if (null != System.Web.HttpContext.Current.Request.Form["key"])
            {
                string key = System.Web.HttpContext.Current.Request.Form["key"];
                if (key.Length > 0)
                {
                    string keyid = eBase.DataBase.getValue("select SearchID from Help_SearchKeys where Name='" + key.Replace("'", "''") + "'" + (this.PID.Length > 0 ? " and HelpProjectID='" + this.PID.Replace("'", "''") + "'" : ""));
                    if (keyid.Length == 0)
                    {
                        eTable et_keys = new eTable("Help_SearchKeys", null);
                        et_keys.Fields.Add("SiteID", this.SiteID);
                        et_keys.Fields.Add("WebCode", this.WebCode);
                        et_keys.Fields.Add("HelpProjectID", this.PID.Length > 0 ? this.PID : null);
                        et_keys.Fields.Add("Name", key);
                        et_keys.Add();
                        // The new row's ID is taken from eTable after Add so the update below
                        // targets the row just inserted.
                        keyid = et_keys.ID;
                    }
                    eBase.DataBase.Execute("update Help_SearchKeys set SearchCount=SearchCount+1 where SearchID='" + keyid + "'");
                    eBase.End();
                }
            }

            string act = eParameters.QueryString("act");
            // Vote post: stores the value in Help_Interacts and then recounts the item's Useful
            // (Result=1) and Useless (Result=0) totals from all stored votes, rather than
            // incrementing them.
            if (act == "addinteract")
            {
                string str_value = eParameters.Form("value");
                eTable et = new eTable("Help_Interacts", null);
                et.Fields.Add("SiteID", SiteID);
                et.Fields.Add("WebCode", WebCode);
                et.Fields.Add("HelpProjectID", PID);
                et.Fields.Add("HelpItemID", ID);
                et.Fields.Add("Result", str_value);
                et.Add();
                eBase.DataBase.Execute("update Help_Items set Useful=(select count(1) from Help_Interacts where HelpItemID=Help_Items.HelpItemID and Result=1) where HelpItemID='" + ID.Replace("'", "''") + "'");
                eBase.DataBase.Execute("update Help_Items set Useless=(select count(1) from Help_Interacts where HelpItemID=Help_Items.HelpItemID and Result=0) where HelpItemID='" + ID.Replace("'", "''") + "'");
                eBase.Writeln("finish");
                eBase.End();
            }

            // A site with no visible projects, or no shown help items at all, gets a short message
            // and the response is ended.
            if (this.Projects.Rows.Count == 0)
            {
                eBase.Writeln("暂无项目!");
                eBase.End();
            }

            if (this.HelpItems.Rows.Count == 0)
            {
                eBase.Writeln("暂无内容!");
                eBase.End();
            }

            // Must run before Init and before any get* method that reads allids; with no current
            // item allids stays empty.
            if (this.ID.Length > 0)
            {
                allids = getParentIDS(this.ID);
            }

            Init();
        }

        /// <summary>
        /// Site name block: an optional logo image, its path taken relative to the application
        /// root, followed by the site's JC text.
        /// </summary>
        public string LogoAndName()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<span class=\"name\">");
            string logo = this.Site["Logo"].ToString();
            if (logo.Length > 0) {
                sb.Append("<img src=\"" + eBase.getAbsolutePath() + logo + "\" />");
            }
            sb.Append(this.Site["JC"].ToString());
            sb.Append("</span>");

            return sb.ToString();
        }

        /// <summary>
        /// Channel menu built from the site's Help_Links rows ordered by px and addtime. A Cur
        /// value of "1" marks the link as current and a non-empty Target is copied to the anchor.
        /// Returns an empty string when there is no site ID or no links.
        /// </summary>
        public string ChannelLinks()
        {
            StringBuilder sb = new StringBuilder();

            if (this.SiteID.Length == 0) return "";
            if (this.Links.Rows.Count == 0) return "";

            System.Data.DataRow[] drs = this.Links.Select("SiteID=" + this.SiteID, "px,addtime");
            if (drs.Length > 0)
            {
                sb.Append("<span class=\"mainmenu\">\r\n");
                foreach (System.Data.DataRow dr in drs)
                {
                    sb.Append("<a href=\"" + dr["URL"].ToString() + "\"" + (dr["Cur"].ToString() == "1" ? " class=\"cur\"" : "") + (dr["Target"].ToString().Length > 0 ? " target=\"" + dr["Target"].ToString() + "\"" : "") + " onfocus=\"this.blur();\">" + dr["MC"].ToString() + "</a>\r\n");
                }
                sb.Append("</span>\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Runs a non-query statement on this instance's own connection, opened on each call;
        /// getBody uses it to count a view.
        /// </summary>
        void Execute(string sql)
        {
            DataBase.Open();
            System.Data.Common.DbCommand cmd = DataBase.Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Search results page. When both key and tag are given, the tag search replaces the key
        /// search. The matching items are paged, each shown as a title and a plain-text excerpt,
        /// with every case-insensitive occurrence of the key highlighted.
        /// </summary>
        public string getSearchBody()
        {
            System.Data.DataRow[] drs = new System.Data.DataRow[0];

            if (this.Key.Length > 0)
            {
                // The filter runs on the cached DataTable, so "like '%word%'" is evaluated by
                // DataTable.Select, and doubling quotes keeps the word inside its string literal.
                drs = this.HelpItems.Select("SiteID=" + SiteID + " and show=1 and (Name like '%" + Key.Replace("'", "''") + "%' or Body like '%" + Key.Replace("'", "''") + "%')", "ParentID,px,addTime");
            }
            if (this.Tag.Length > 0)
            {
                drs = this.HelpItems.Select("SiteID=" + SiteID + " and show=1 and (Tags like '%" + Tag.Replace("'", "''") + "%')", "ParentID,px,addTime");
            }

            if (drs.Length == 0)
            {
                return "<div style=\"line-height:40px;padding-left:20px;\">暂无相关内容.</div>";
            }

            WELTETIA.UserControl.ePageControl oPageControl = new WELTETIA.UserControl.ePageControl();
            oPageControl.showSkipPage = false;
            oPageControl.PageSize = this.PageSize;
            oPageControl.RecordsCount = drs.Length;
            // A requested page past the end is pulled back to the last page, so page 9 of a 3-page
            // result shows page 3.
            if (oPageControl.Page > oPageControl.PageCount && oPageControl.PageCount > 0) oPageControl.Page = oPageControl.PageCount;

            // First row of the page: with PageSize 10, page 2 starts at index 10 and the loop
            // stops before 20 or at the end of the results.
            int i = (oPageControl.Page - 1) * oPageControl.PageSize;

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul class=\"search\">\r\n");
            for (; i < oPageControl.Page * oPageControl.PageSize && i < drs.Length; i++)
            {
                string name = drs[i]["name"].ToString();
                // Regex.Escape makes the key match literally, so characters such as "." or "+"
                // typed in a search do not act as patterns.
                System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(this.Key), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (this.Key.Length > 0)
                {
                    System.Text.RegularExpressions.Match m = re.Match(name);
                    while (m.Success)
                    {
                        // Each match's own text (keeping its original letter case) is wrapped, so
                        // "Setup" searched as "setup" is shown as "Setup" in red.
                        name = name.Replace(m.Groups[0].Value, "<font color=\"#ff0000\">" + m.Groups[0].Value + "</font>");
                        m = m.NextMatch();
                    }
                }

                sb.Append("<li>");
                string item_url = this.getLink(drs[i]);
                if (this.Key.Length > 0)
                {
                    // The key is carried to the item page so getBody can highlight it there; "?"
                    // or "&" is chosen by whether the link already has a query string.
                    item_url += (item_url.IndexOf("?") == -1 ? "?key=" + System.Web.HttpUtility.UrlEncode(this.Key) : "&key=" + System.Web.HttpUtility.UrlEncode(this.Key));
                }
                sb.Append("<a href=\"" + item_url + "\">" + name + "</a>");
                sb.Append("<p>");
                sb.Append("<a href=\"" + item_url + "\">");
                string body = drs[i]["body"].ToString();
                body = eBase.RemoveHTML(body);
                // The excerpt is cut after HTML is removed and before highlighting, so the 220 or
                // 70 character limit counts plain text only.
                int len = 220;
                if (eBase.IsMobile() || eBase.IsMobileURL()) len = 70;
                if (body.Length > len)
                {
                    body = body.Substring(0, len) + "...";
                }
                if (this.Key.Length > 0)
                {
                    System.Text.RegularExpressions.Match m = re.Match(body);
                    while (m.Success)
                    {
                        body = body.Replace(m.Groups[0].Value, "<font color=\"#ff0000\">" + m.Groups[0].Value + "</font>");
                        m = m.NextMatch();
                    }
                }
                sb.Append(body);
                sb.Append("</a></p>\r\n");
                sb.Append("</li>\r\n");
            }
            sb.Append("</ul>\r\n");

            if (oPageControl.PageCount > 1)
            {
                oPageControl.Visible = true;
                string page_html = oPageControl.getControlHTML();
                // Turns pager links into static addresses, dropping the pid part:
                // "Search.aspx?pid=3&key=abc&page=2" becomes "search.html?key=abc&page=2".
                if (eConfig.staticURL()) page_html = System.Text.RegularExpressions.Regex.Replace(page_html, "Search.aspx\\?(pid=\\d+&)?(key|tag)=([^&]*)&page=(\\d+)", "search.html?$2=$3&page=$4", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sb.Append(page_html);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the path of IDs from the top ancestor down to ID by following ParentID
        /// recursively. If item 7 has parent 4 and item 4 has no parent, the result is "4,7"; an ID
        /// not found in HelpItems is returned alone.
        /// </summary>
        string getParentIDS(string ID)
        {
            if (ID.Length == 0) return "";
            string ids = "";
            string ParentID = "";
            System.Data.DataRow[] item_drs = this.HelpItems.Select("HelpItemID='" + ID + "'", "px,addtime");
            if (item_drs.Length > 0) ParentID = item_drs[0]["ParentID"].ToString();
            if (ParentID.Length == 0)
            {
                ids = ID;
            }
            else
            {
                ids = getParentIDS(ParentID) + "," + ID;
            }

            return ids;
        }

        /// <summary>
        /// Entry address of a project: the first top-level item by px and addtime. Type 1 opens as
        /// an item page, any other type as its list page. Returns "javascript:;" when the project
        /// is not visible or has no top-level items.
        /// </summary>
        public string getTopLink(string pid)
        {
            System.Data.DataRow[] project_drs = this.Projects.Select("HelpProjectID=" + pid);
            if (project_drs.Length == 0) return "javascript:;";
            string link = eBase.getAbsolutePath();
            if (eBase.IsMobile() || eBase.IsMobileURL()) link += "phone/";

            System.Data.DataRow[] drs = this.HelpItems.Select("HelpProjectID='" + pid + "' and ParentID IS NULL", "px,addtime");
            if (drs.Length == 0) return "javascript:;";
            if (drs[0]["Type"].ToString() == "1")
            {
                // For pid 3 and item 12: "Item.aspx?pid=3&id=12" or, with static URLs,
                // "3/12.html".
                link += !eConfig.staticURL() ? "Item.aspx?pid=" + pid + "&id=" + drs[0]["HelpItemID"].ToString() : pid + "/" + drs[0]["HelpItemID"].ToString() + ".html";
            }
            else
            {
                // For pid 3 and item 12: "Items.aspx?pid=3&clsid=12" or, with static URLs,
                // "3-12_1.html", which is page 1 of the list.
                link += !eConfig.staticURL() ? "Items.aspx?pid=" + pid + "&clsid=" + drs[0]["HelpItemID"].ToString() : pid + "-" + drs[0]["HelpItemID"].ToString() + "_1.html";
            }

            return link;
        }

        /// <summary>
        /// Address of a help item. A non-empty URL column is used as is; Type 0 and 1 go to item
        /// pages and other types to list pages, in the mobile "phone/" folder when the request is
        /// mobile.
        /// </summary>
        public string getLink(System.Data.DataRow dr)
        {
            if (dr["URL"].ToString().Length > 0) return dr["URL"].ToString();

            string pid = dr["HelpProjectID"].ToString();
            string id = dr["HelpItemID"].ToString();

            string link = eBase.getAbsolutePath();
            if (eBase.IsMobile() || eBase.IsMobileURL()) link += "phone/";

            if (dr["Type"].ToString() == "0" || dr["Type"].ToString() == "1")
            {
                if (eConfig.staticURL())
                {
                    // Static item form for pid 3 and id 12 is "3/12.html"; with an empty id it is
                    // "3.html".
                    link += pid;
                    if (id.Length > 0) link += "/" + id;
                    link += ".html";
                }
                else
                {
                    link += "Item.aspx?pid=" + pid + "&id=" + id;
                }
            }
            else
            {
                if (eConfig.staticURL())
                {
                    // Static list form for pid 3 and id 12 is "3-12.html", with no page suffix,
                    // unlike getTopLink's "_1".
                    link += pid;
                    if (id.Length > 0) link += "-" + id;
                    link += ".html";
                }
                else
                {
                    link += "Items.aspx?pid=" + pid + "&clsid=" + id;
                }
            }

            return link;
        }

        /// <summary>
        /// Breadcrumb: a home link when the site has more than one project, then the project, then
        /// each item on the allids path. The current item is shown as text instead of a link, and
        /// the trail stops right after the first Type 2 entry it meets.
        /// </summary>
        public string getNav()
        {
            StringBuilder sb = new StringBuilder();

            System.Data.DataRow[] project_drs = this.Projects.Select();
            if (project_drs.Length > 1)
            {
                string root = eBase.getAbsolutePath();
                if (eBase.IsMobile() || eBase.IsMobileURL()) root += "phone/";
                sb.Append("<a href=\"" + root + "\">首页</a><span></span>");
            }
            sb.Append("<a href=\"" + this.getTopLink(this.PID) + "\">" + this.ProjectName + "</a>");
            string[] ids = this.allids.Split(",".ToCharArray());
            for (int i = 0; i < ids.Length; i++)
            {
                string id = ids[i];
                System.Data.DataRow[] drs = this.HelpItems.Select("SiteID=" + SiteID + " and HelpItemID='" + id + "'", "px,addtime");
                if (drs.Length > 0)
                {
                    sb.Append("<span></span>");
                    if (id != this._id) sb.Append("<a href=\"" + getLink(drs[0]) + "\">");
                    sb.Append(drs[0]["Name"].ToString());
                    if (id != this._id) sb.Append("</a>");

                    if (drs[0]["Type"].ToString() == "2") break;
                }
            }

            return sb.ToString();
        }

        public string getList()
        {
            // Children of the clsid item in the current project, newest first; clsid goes into the
            // filter unquoted.
            System.Data.DataRow[] drs = this.HelpItems.Select("HelpProjectID='" + this.PID + "' and ParentID=" + this.ClsID + " and Show=1", "addtime desc");
            if (drs.Length == 0)
            {
                return "暂无信息!";
            }

            WELTETIA.UserControl.ePageControl oPageControl = new WELTETIA.UserControl.ePageControl();
            oPageControl.showSkipPage = false;
            oPageControl.PageSize = this.PageSize;
            oPageControl.RecordsCount = drs.Length;
            if (oPageControl.Page > oPageControl.PageCount && oPageControl.PageCount > 0) oPageControl.Page = oPageControl.PageCount;

            int i = (oPageControl.Page - 1) * oPageControl.PageSize;

            StringBuilder sb = new StringBuilder();
            sb.Append("<ul class=\"list\">\r\n");
            for (; i < oPageControl.Page * oPageControl.PageSize && i < drs.Length; i++)
            {
                string link = getLink(drs[i]);
                sb.Append("<li>");
                sb.Append("<span>" + string.Format("{0:yyyy-MM-dd}", drs[i]["addTime"]) + "</span>");
                // Addresses that start with "http" (taken from the URL column) open in a new
                // window.
                sb.Append("<a href=\"" + link + "\"" + (link.ToLower().StartsWith("http") ? " target=\"_blank\"" : "") + ">");
                sb.Append(drs[i]["Name"].ToString());
                sb.Append("</a></li>\r\n");
            }
            sb.Append("</ul>\r\n");

            if (oPageControl.PageCount > 1)
            {
                oPageControl.Visible = true;
                string page_html = oPageControl.getControlHTML();
                // Static pager form: "Items.aspx?pid=3&clsid=12&page=2" becomes "3-12_2.html".
                if (eConfig.staticURL()) page_html = System.Text.RegularExpressions.Regex.Replace(page_html, "Items.aspx\\?pid=(\\d+)&clsid=(\\d+)&page=(\\d+)", "$1-$2_$3.html", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                sb.Append(page_html);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Article page for the current ID: title, author and edit line, processed body,
        /// references, view count update, and a directory of its shown children. The children
        /// directory is built even when the item itself is not found.
        /// </summary>
        public string getBody()
        {
            StringBuilder sb = new StringBuilder();

            System.Data.DataRow[] drs = this.HelpItems.Select("HelpItemID='" + this.ID + "' and show=1 and SiteID=" + SiteID);
            if (drs.Length > 0)
            {
                // Author data is read from the database rather than from the cached row: the label
                // depends on whether editUser is set, and the editor's nick is used when present,
                // otherwise the adder's.
                string sql = "SELECT a.viewcount,case when a.editUser IS NULL then '发布' else '编辑' end as type";
                sql += ",case when c.Nick IS NULL then b.Nick else c.Nick end as username";
                sql += " FROM Help_Items a";
                sql += " left join a_eke_sysUsers b on a.addUser=b.UserID";
                sql += " left join a_eke_sysUsers c on a.editUser=c.UserID";
                sql += " where a.HelpItemID='" + ID.Replace("'", "''") + "'";
                System.Data.DataTable dt = DataBase.getDataTable(sql);
                if (dt.Rows.Count == 0) eBase.End();
                System.Data.DataRow dr = dt.Rows[0];

                // The counter is incremented in the database only at the end of this method, so
                // the page shows the stored count plus one to include this view.
                string viewcount = (Convert.ToInt32(dr["viewCount"]) + 1).ToString();

                string title = drs[0]["name"].ToString();
                // The title highlight is a plain, case-sensitive replace, unlike the
                // case-insensitive highlighting in the search list.
                if (this.Key.Length > 0) title = title.Replace(this.Key, "<font color=\"#ff0000\">" + this.Key + "</font>");

                sb.Append("<div class=\"title\">" + title + "</div>");
                sb.Append("<p class=\"sub\">");
                sb.Append(dr["type"].ToString() + ": " + (dr["username"].ToString().Length > 1 ? dr["username"].ToString() : "不详"));
                sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;最后编辑时间: " + string.Format("{0:yyyy-MM-dd HH:mm}", drs[0]["editTime"] != System.DBNull.Value ? drs[0]["editTime"] : drs[0]["addTime"]));
                if (!eBase.IsMobile() && !eBase.IsMobileURL())
                {
                    sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;浏览: " + viewcount);
                    // The QR code span carries the static mobile address of this page, built from
                    // pid and the current ID.
                    sb.Append("&nbsp;&nbsp;&nbsp;&nbsp;<a href=\"javascript:;\" onclick=\"showcode();\" class=\"qrcode\"><span codeurl=\"" + eBase.getAbsoluteUrl() + "phone/" + this.PID + (this.ID.Length > 0 ? "/" + this.ID : "") + ".html\" class=\"qrimg\"></span></a>");
                }
                sb.Append("</p>");
                sb.Append("<div class=\"line\"></div>");

                string Body = "";
                // Keyword links and path rewriting run once per cached row: the result is written
                // back into the cached body and "finish" is set, so later requests reuse the
                // processed body until the cache entry is reloaded.
                if (drs[0]["finish"].ToString() == "False")
                {
                    Body = drs[0]["body"].ToString();

                    System.Data.DataRow[] drs_keys = this.KeyWords.Select("SiteID=" + SiteID + " and (HelpProjectID is null" + (this.PID.Length > 0 ? " or HelpProjectID=" + this.PID : "") + ")", "px,addTime");
                    foreach (System.Data.DataRow dr_key in drs_keys)
                    {
                        string url = dr_key["Url"].ToString();
                        // A keyword URL shorter than 10 characters is treated as absent, and a
                        // keyword page address is built from its type and HelpKeyID.
                        if (url.Length < 10)
                        {
                            if (eConfig.staticURL())
                            {
                                url = eBase.getAbsolutePath() + (eBase.IsMobile() || eBase.IsMobileURL() ? "phone/" : "") + PID + "/keyword/" + dr_key["type"].ToString() + "/" + dr_key["HelpKeyID"].ToString() + ".html";
                            }
                            else
                            {
                                url = eBase.getAbsolutePath() + (eBase.IsMobile() || eBase.IsMobileURL() ? "phone/" : "") + "keyword.aspx?type=" + dr_key["type"].ToString() + "&id=" + dr_key["HelpKeyID"].ToString();
                            }
                        }
                        // Every occurrence of the term is wrapped, including occurrences inside
                        // earlier inserted markup; keywords are applied in px and addTime order.
                        Body = Body.Replace(dr_key["Name"].ToString(), "<a href=\"javascript:;\" onclick=\"showKeyWords('" + dr_key["Name"].ToString() + "','" + url + "');\">" + dr_key["Name"].ToString() + "</a>");
                    }

                    // Relative "upload/" paths get the application root in front, and quoted
                    // "images/" or "/images/" paths are pointed at eRunTime.absRoot.
                    Body = System.Text.RegularExpressions.Regex.Replace(Body, "upload/", eBase.getAbsolutePath() + "upload/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    Body = System.Text.RegularExpressions.Regex.Replace(Body, "('|\")([/]?)(images)/", "$1" + eRunTime.absRoot + "$3/", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                    drs[0]["body"] = Body;
                    drs[0]["finish"] = true;
                }

                Body = drs[0]["body"].ToString();
                // Player handling and key highlighting run on every request, after the cached
                // processing, so the highlight never lands in the cached body.
                Body = eBase.handlePlayer(Body);
                if (this.Key.Length > 0)
                {
                    // Matches the key with one non-space character on each side. Occurrences whose
                    // left character is a quote, ">" or "/", or whose right character is ".", are
                    // skipped. For the others the outer characters are dropped and every
                    // case-insensitive occurrence of the remaining text is wrapped; "$" is doubled
                    // so the replacement text is not read as a group reference.
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("(\\S{1})" + System.Text.RegularExpressions.Regex.Escape(this.Key) + "(\\S{1})", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    System.Text.RegularExpressions.Match m = re.Match(Body);
                    while (m.Success)
                    {
                        string value = m.Groups[0].Value;
                        if (!value.StartsWith("'") && !value.StartsWith("\"") && !value.StartsWith(">") && !value.StartsWith("/") && !value.EndsWith("."))
                        {
                            value = value.Substring(1);
                            value = value.Substring(0, value.Length - 1);
                            Body = System.Text.RegularExpressions.Regex.Replace(Body, System.Text.RegularExpressions.Regex.Escape(value), "<font color=\"#ff0000\">" + value.Replace("$", "$$") + "</font>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        }
                        m = m.NextMatch();
                    }
                    // An element whose whole text is the key starts with ">" and so is skipped
                    // above; this plain replace highlights that case, for example ">Setup<".
                    Body = Body.Replace(">" + this.Key + "<", "><font color=\"#ff0000\">" + this.Key + "</font><");
                }

                if (Body.Length == 0) Body = "暂无内容.";
                sb.Append(Body);

                string Reference = drs[0]["Reference"].ToString();
                // Reference is expected to be a JSON array of objects with name and url; entries
                // without a url are listed as plain text.
                if (Reference.Length > 2 && Reference.StartsWith("["))
                {
                    sb.Append("<div class=\"reference\">\r\n");
                    sb.Append("<div>参考资料：</div>");
                    sb.Append("<ul>\r\n");
                    LitJson.JsonData json = LitJson.JsonMapper.ToObject(Reference);
                    foreach (LitJson.JsonData jd in json)
                    {
                        string name = jd.getValue("name");
                        string url = jd.getValue("url");
                        sb.Append("<li>");
                        if (url.Length > 0)
                        {
                            sb.Append("<a href=\"" + url + "\" target=\"_blank\">" + name + "</a>");
                        }
                        else
                        {
                            sb.Append(name);
                        }
                        sb.Append("</li>\r\n");
                    }
                    sb.Append("</ul>\r\n");
                    sb.Append("</div>\r\n");
                }

                // The view is counted through this instance's own connection; the cached HelpItems
                // viewCount is left unchanged.
                this.Execute("update Help_Items set viewCount=viewCount+1 where HelpItemID='" + this.ID.Replace("'", "''") + "'");
            }

            drs = this.HelpItems.Select("ParentID='" + this.ID + "' and show=1", "px,addtime");
            if (drs.Length > 0)
            {
                sb.Append("<h3>目录</h3>");
                sb.Append("<div class=\"dir\">");
                foreach (System.Data.DataRow dr in drs)
                {
                    string link = dr["URL"].ToString().Length > 0 ? dr["URL"].ToString() : getLink(dr);
                    sb.Append("<a href=\"" + link + "\"" + (link.ToLower().StartsWith("http") ? " target=\"_blank\"" : "") + " title=\"" + dr["name"].ToString() + "\">");
                    sb.Append(dr["name"].ToString());
                    sb.Append("</a>");
                }
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Navigation tree of the current project, or an empty string when pid is empty.
        /// </summary>
        public string getTreeView()
        {
            if (PID.Length == 0) return "";
            return getTreeView("");
        }

        /// <summary>
        /// Recursive tree of Type 1 and 2 items under ParentID, top level when ParentID is empty.
        /// Nested lists are hidden unless their parent lies on the allids path, and nodes with
        /// children get "open" or "close" classes the same way. The level goes up by one for each
        /// nesting step.
        /// </summary>
        private string getTreeView(string ParentID, int level = 1)
        {
            StringBuilder sb = new StringBuilder();

            System.Data.DataTable dt = this.HelpItems.Select("SiteID=" + this.SiteID + " and HelpProjectID=" + this.PID + " and Show=1 and Type>0 and Type<3 and " + (ParentID.Length == 0 ? "ParentID IS NULL" : "ParentID='" + ParentID + "'"), "px,addtime").toDataTable();
            if (ParentID.Length == 0)
            {
                sb.Append("<ul id=\"etreeview\" class=\"etreeview\">\r\n");
            }
            else
            {
                sb.Append("<ul" + (("," + allids + ",").IndexOf("," + ParentID + ",") == -1 ? " style=\"display:none;\"" : "") + " class=\"level" + level + "\">\r\n");
            }
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                System.Data.DataRow[] drs_s = this.HelpItems.Select("ParentID='" + dr["HelpItemID"].ToString() + "' and show=1 and Type>0 and Type<3", "px,addtime");
                // dics holds the number of shown Type 1 or 2 children; "0" makes the node a leaf
                // with no toggle and no nested list.
                string dics = drs_s.Length.ToString();
                sb.Append("<li");
                if (dics == "0")
                {
                    sb.Append(" class=\"item\">");
                }
                else
                {
                    sb.Append(" class=\"" + (("," + allids + ",").IndexOf("," + dr["HelpItemID"].ToString() + ",") == -1 ? "close" : "open") + "\">");
                }

                string id = ID;
                string[] s_ids = allids.toArray();
                // On an item page (no clsid) whose path has more than one entry, a Type 2 node is
                // marked current when it is the next-to-last entry of the path, so the item's
                // containing node is highlighted instead of the item.
                if (dr["Type"].ToString() == "2" && s_ids.Length > 1 && ClsID.Length == 0)
                {
                    id = s_ids[s_ids.Length - 2];
                }

                sb.Append("<a" + (id == dr["HelpItemID"].ToString() ? " class=\"cur\"" : ""));
                string link = getLink(dr);
                sb.Append(" href=\"" + link + "\"");
                if (link.ToLower().StartsWith("http")) sb.Append(" target=\"_blank\"");
                sb.Append(" title=\"" + dr["Name"].ToString() + "\" onfocus=\"this.blur();\">");
                sb.Append("<span class=\"icon\"" + (dics != "0" ? " onclick=\"show_eTreeView(this);\"" : "") + "></span>");
                sb.Append(dr["Name"].ToString());
                sb.Append("</a>");
                if (dics != "0") sb.Append(getTreeView(dr["HelpItemID"].ToString(), level + 1));
                sb.Append("</li>\r\n");
            }
            sb.Append("</ul>\r\n");

            return sb.ToString();
        }

        /// <summary>
        /// Two-level listing of the current project: each top-level item as a heading with its
        /// direct children below. A child that has children of its own gets the "dics" class.
        /// </summary>
        public string getTreeList()
        {
            StringBuilder sb = new StringBuilder();

            System.Data.DataTable dt = this.HelpItems.Select("SiteID=" + SiteID + " and HelpProjectID='" + this.PID + "' and show=1 and ParentID IS NULL", "px,addtime").toDataTable();
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                string link = dr["URL"].ToString().Length > 0 ? dr["URL"].ToString() : getLink(dr);
                sb.Append("<dl>\r\n");
                sb.Append("<dt><a href=\"" + link + "\"" + (link.ToLower().StartsWith("http") ? " target=\"_blank\"" : "") + ">" + dr["Name"].ToString() + "</a></dt>\r\n");
                sb.Append("<dd>\r\n");
                System.Data.DataTable dt_s = this.HelpItems.Select("SiteID=" + SiteID + " and ParentID='" + dr["HelpItemID"].ToString() + "' and show=1", "px,addtime").toDataTable();
                if (dt_s.Rows.Count > 0)
                {
                    sb.Append("<ul>\r\n");
                    foreach (System.Data.DataRow row in dt_s.Rows)
                    {
                        link = row["URL"].ToString().Length > 0 ? row["URL"].ToString() : getLink(row);
                        System.Data.DataRow[] drs = this.HelpItems.Select("ParentID='" + row["HelpItemID"].ToString() + "' and show=1", "px,addtime");
                        sb.Append("<li" + (drs.Length > 0 ? " class=\"dics\"" : "") + ">");
                        sb.Append("<a href=\"" + link + "\"" + (link.ToLower().StartsWith("http") ? " target=\"_blank\"" : "") + ">" + row["name"].ToString() + "</a>");
                        sb.Append("</li>\r\n");
                    }
                    sb.Append("</ul>\r\n");
                }
                sb.Append("</dd>\r\n");
                sb.Append("</dl>\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Drop-down of all visible projects, each linking to its entry item and marking the
        /// current pid. Nothing is output when there is only one project.
        /// </summary>
        public string ProjectMenu()
        {
            StringBuilder sb = new StringBuilder();

            System.Data.DataTable dt = this.Projects.Select("", "px,addTime").toDataTable();
            if (dt.Rows.Count > 1)
            {
                sb.Append("<span class=\"popmenu\">\r\n<ul>\r\n");
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    string url = this.getTopLink(dr["HelpProjectID"].ToString());
                    sb.Append("<li><a href=\"" + url + "\"" + (this.PID == dr["HelpProjectID"].ToString() ? " class=\"cur\"" : "") + " onfocus=\"this.blur();\">" + dr["Name"].ToString() + "</a></li>\r\n");
                }
                sb.Append("</ul>\r\n</span>\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Home page project list. It replaces the meta keywords and description with the site's
        /// own values, so it must run before the page writes Keywords and Description.
        /// </summary>
        public string getProjectList()
        {
            _keywords = this.Site["KeyWords"].ToString();
            _description = this.Site["Description"].ToString();

            StringBuilder sb = new StringBuilder();

            System.Data.DataTable dt = this.Projects.Select("SiteID=" + this.SiteID + " and Show=1", "px,addTime").toDataTable();
            // A site with exactly one visible project is redirected straight to that project's
            // entry page and the response ends there.
            if (dt.Rows.Count == 1)
            {
                string url = this.getTopLink(dt.Rows[0]["HelpProjectID"].ToString());
                System.Web.HttpContext.Current.Response.Redirect(url, true);
            }
            foreach (System.Data.DataRow dr in dt.Rows)
            {
                string url = this.getTopLink(dr["HelpProjectID"].ToString());
                sb.Append("<dl>\r\n");
                sb.Append("<dt><a href=\"" + url + "\" title=\"" + dr["name"].ToString() + "\">" + dr["Name"].ToString() + "</a></dt>\r\n");
                sb.Append("<dd>\r\n");
                // Under each project, only its top-level Type 1 and 2 items are listed; children
                // are marked by the "dics" class, not shown.
                System.Data.DataTable dt_s = this.HelpItems.Select("HelpProjectID='" + dr["HelpProjectID"].ToString() + "' and Show=1 and Type>0 and Type<3 and ParentID IS NULL", "px,addtime").toDataTable();
                if (dt_s.Rows.Count > 0)
                {
                    sb.Append("<ul>\r\n");
                    foreach (System.Data.DataRow row in dt_s.Rows)
                    {
                        url = this.getLink(row);
                        System.Data.DataRow[] drs = this.HelpItems.Select("ParentID='" + row["HelpItemID"].ToString() + "' and show=1", "px,addtime");
                        sb.Append("<li" + (drs.Length > 0 ? " class=\"dics\"" : "") + ">");
                        sb.Append("<a href=\"" + url + "\"" + (url.ToLower().StartsWith("http") ? " target=\"_blank\"" : "") + " title=\"" + row["name"].ToString() + "\">" + row["name"].ToString() + "</a>");
                        sb.Append("</li>\r\n");
                    }
                    sb.Append("</ul>\r\n");
                }
                sb.Append("</dd>\r\n");
                sb.Append("</dl>\r\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Search form target, built once. It reads pid from the query string and chooses "phone/"
        /// from IsMobile alone. For pid 3 this gives "Search.aspx?pid=3", or "3/search.html" with
        /// static URLs.
        /// </summary>
        public string SearchURL
        {
            get
            {
                if (null == _searchurl)
                {
                    string pid = eParameters.QueryString("pid");
                    if (!eConfig.staticURL())
                    {
                        _searchurl = eBase.getAbsolutePath() + (eBase.IsMobile() ? "phone/" : "") + "Search.aspx" + (pid.Length > 0 ? "?pid=" + pid : "");
                    }
                    else
                    {
                        _searchurl = eBase.getAbsolutePath() + (eBase.IsMobile() ? "phone/" : "") + (pid.Length > 0 ? pid + "/" : "") + "search.html";
                    }
                }
                return _searchurl;
            }
        }

        private string _searchurl;
        private string _siteid;
        /// <summary>
        /// Resolved through eBase.getWebSiteID on first use; most table filters and the Site lookup
        /// depend on it.
        /// </summary>
        public string SiteID
        {
            get
            {
                if (null == _siteid) _siteid = eBase.getWebSiteID();
                return _siteid;
            }
        }

        private string _webcode;
        /// <summary>
        /// Stored with new search keys and votes; resolved through eBase.getWebCode on first use.
        /// </summary>
        public string WebCode
        {
            get
            {
                if (null == _webcode) _webcode = eBase.getWebCode();
                return _webcode;
            }
        }
    }
}
