/*
 * Static helpers for the current HttpContext: writing and ending the response, reading request
 * values, app settings, site paths and URLs, phone detection, and regex-based HTML clean-up. Every
 * request value accessor returns "" in place of null. Database access goes through DataBase, which
 * builds a new eDB on each read, so nothing is shared between calls.
 */
using System.Configuration;
using System.Text.RegularExpressions;
using System.Web;
using WELTETIA.Data;

namespace WELTETIA.FrameWork
{
    public static class eBase
    {
        public static System.Data.DataTable a_eke_sysWebSites
        {
            get { return DataBase.getDataTable("select * from a_eke_sysWebSites"); }
        }

        public static eDB DataBase
        {
            // Each read makes a new eDB with its own closed connection.
            get { return new eDB(); }
        }

        public static void Write(string s)
        {
            HttpContext.Current.Response.Write(s);
        }

        public static void Writeln(string s)
        {
            Write(s + "\r\n");
        }

        public static void End()
        {
            HttpContext.Current.Response.End();
        }

        /// <summary>
        /// Only "1" or "true", in any letter case, give true. Null becomes "" and is false, as are
        /// "yes" and "on".
        /// </summary>
        public static bool parseBool(object o)
        {
            string s = System.Convert.ToString(o).ToLower();
            return s == "1" || s == "true";
        }

        public static bool isInt(string s)
        {
            int i;
            return int.TryParse(s, out i);
        }

        public static string RemoveHTML(string s)
        {
            return Regex.Replace(s, "<[^>]*>", "");
        }

        public static string handlePlayer(string body)
        {
            // An embed whose src ends in .mp4, .webm or .ogg becomes a video tag that keeps the
            // src from group 1. For example, <embed src="a.mp4"> becomes <video src="a.mp4"
            // controls="controls"></video>. Other embeds are left unchanged.
            return Regex.Replace(body, "<embed[^>]*?src=[\"']([^\"']+\\.(mp4|webm|ogg))[\"'][^>]*>(</embed>)?", "<video src=\"$1\" controls=\"controls\"></video>", RegexOptions.IgnoreCase);
        }

        public static string getAbsolutePath()
        {
            // The result always ends in exactly one slash. An app at the root gives "/", and one
            // at "/help" gives "/help/".
            return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/";
        }

        public static string getAbsoluteUrl()
        {
            return HttpContext.Current.Request.Url.GetLeftPart(System.UriPartial.Authority) + getAbsolutePath();
        }

        public static bool IsMobile()
        {
            // A missing user agent counts as empty and so not mobile. The match is a
            // case-insensitive substring match, so any agent containing "mobile" counts.
            return Regex.IsMatch(HttpContext.Current.Request.UserAgent ?? "", "iphone|ipod|android|windows phone|mobile", RegexOptions.IgnoreCase);
        }

        public static bool IsMobileURL()
        {
            // The raw URL includes the query string, so "/phone/" appearing anywhere in it counts.
            return HttpContext.Current.Request.RawUrl.ToLower().IndexOf("/phone/") > -1;
        }

        public static string getWebSiteID()
        {
            return ConfigurationManager.AppSettings["WebSiteID"];
        }

        public static string getWebCode()
        {
            return ConfigurationManager.AppSettings["WebCode"];
        }
    }

    public static class eParameters
    {
        public static string QueryString(string name)
        {
            return HttpContext.Current.Request.QueryString[name] ?? "";
        }

        public static string Form(string name)
        {
            return HttpContext.Current.Request.Form[name] ?? "";
        }

        public static string Request(string name)
        {
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables in turn.
            return HttpContext.Current.Request[name] ?? "";
        }
    }

    public static class eConfig
    {
        public static bool staticURL()
        {
            return eBase.parseBool(ConfigurationManager.AppSettings["staticURL"]);
        }
    }

    public static class eSite
    {
        public static string getError_404()
        {
            // The 404 status is set as a side effect. The caller writes the returned text.
            HttpContext.Current.Response.StatusCode = 404;
            return "404 Not Found";
        }
    }

    public static class eRunTime
    {
        public static string absRoot
        {
            get { return eBase.getAbsolutePath(); }
        }
    }
}
