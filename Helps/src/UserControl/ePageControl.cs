/*
 * Renders an HTML pager from RecordsCount, PageSize and Page. Every link keeps the current
 * request's other query values and changes only "page". The input box jumps to the page number
 * typed into it.
 */
using System.Text;
using System.Web;

namespace WELTETIA.UserControl
{
    public class ePageControl
    {
        public int PageSize = 10;
        public int RecordsCount;
        public bool showSkipPage = true;
        public bool Visible = true;

        private int _page;
        public int Page
        {
            get
            {
                // Values below 1 are read again from the query string. A missing or non-numeric
                // value is clamped to 1.
                if (_page < 1)
                {
                    int.TryParse(HttpContext.Current.Request.QueryString["page"], out _page);
                    if (_page < 1) _page = 1;
                }
                return _page;
            }
            set { _page = value; }
        }

        public int PageCount
        {
            // This is ceiling division: 21 records at 10 per page give (21+9)/10 = 3 pages. Zero
            // records give 0 pages and no number links.
            get { return (RecordsCount + PageSize - 1) / PageSize; }
        }

        public string getControlHTML()
        {
            if (!Visible) return "";
            HttpRequest request = HttpContext.Current.Request;
            // Links are relative to the current file name. "page=" is added last so that each link
            // can append its number.
            string url = System.IO.Path.GetFileName(request.FilePath) + "?";
            foreach (string name in request.QueryString.AllKeys)
            {
                if (name != null && name != "page") url += HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(request.QueryString[name]) + "&";
            }
            url += "page=";
            StringBuilder sb = new StringBuilder("<div class=\"pagecontrol\">");
            if (Page > 1) sb.Append("<a href=\"" + url + (Page - 1) + "\">上一页</a>");
            for (int i = 1; i <= PageCount; i++)
            {
                sb.Append(i == Page ? "<span>" + i + "</span>" : "<a href=\"" + url + i + "\">" + i + "</a>");
            }
            if (Page < PageCount) sb.Append("<a href=\"" + url + (Page + 1) + "\">下一页</a>");
            // On change, the box navigates to url followed by the typed value.
            if (showSkipPage) sb.Append("<input size=\"3\" onchange=\"location.href='" + url + "'+this.value;\" />");
            return sb.Append("</div>").ToString();
        }
    }
}
