/*
 * Starts a private copy of the Helps site for a test class and removes it on Dispose. The
 * constructor copies the folder to a temp directory and deletes the build output and database. It
 * then starts the site's start script on a free loopback port and waits for the port to accept
 * connections before seeding the database. Tests use Get for HTTP requests and Sql to read or
 * change the same database file through the sqlite3 command. StaticSite differs only in switching
 * staticURL to true in the copied Web.config.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

// A fresh copy of Helps, seeded, served by its own start command on a free port.
public class Site : IDisposable
{
    private string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private int port;
    private Process start;

    public Site() : this(false)
    {
    }

    protected Site(bool staticURL)
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "Helps"))) repo = Path.GetDirectoryName(repo);
        // When staticURL is requested, sed changes the staticURL setting's value in the copied
        // Web.config from false to true.
        Run("bash", "-c \"cp -r '" + repo + "/Helps' '" + root + "' && rm -rf '" + root + "/src/obj' '" + root + "/src/App_Data/help.db'"
            + (staticURL ? " && sed -i 's/staticURL\\\" value=\\\"false/staticURL\\\" value=\\\"true/' '" + root + "/src/Web.config'" : "") + "\"");
        // Binding to port 0 lets the OS pick a free port. The listener is stopped straight away so
        // the site can bind to that port.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        start = Process.Start(new ProcessStartInfo(root + "/start", port.ToString()) { UseShellExecute = false });
        // A connection attempt is made every 200 ms, with no limit on the number of tries.
        for (bool up = false; !up; System.Threading.Thread.Sleep(200))
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                up = true;
            }
            catch (SocketException)
            {
            }
        }
        // PageSize 2 spreads the three articles under item 1 over two pages. Doubled quotes in the
        // verbatim string reach SQLite as single double quotes, both in the bodies and in the JSON
        // reference list.
        Sql(@"update a_eke_sysWebSites set PageSize=2;
insert into Help_Projects (HelpProjectID, SiteID, Name, simpleInteract) values (1, 1, '用户手册', 1), (2, 1, '开发指南', 0);
insert into Help_Items (HelpItemID, SiteID, HelpProjectID, ParentID, Type, Name, Body, Tags, Reference, addTime) values
 (1, 1, 1, null, 2, '入门', '', '', '', '2026-01-01'),
 (2, 1, 1, 1, 1, '安装 SQLite', '<p>先安装 SQLite 数据库</p>', '数据库', '[{""name"":""SQLite 文档"",""url"":""https://sqlite.org/docs.html""}]', '2026-01-03'),
 (3, 1, 1, 1, 1, '第一次登录', '<p>打开首页的""设置""</p>', '', '', '2026-01-02'),
 (4, 1, 1, 1, 1, '修改密码', '<p>进入""设置""</p>', '', '', '2026-01-01'),
 (5, 1, 2, null, 1, '接口说明', '<p>接口""设置""</p>', '', '', '2026-01-01');
insert into Help_KeyWords (SiteID, Name) values (1, '数据库');
insert into Help_HotKeys (SiteID, Name) values (1, '密码');
insert into Help_Tags (SiteID, HelpProjectID, Name) values (1, 1, '数据库');");
    }

    private static string Run(string file, string args, string input = null)
    {
        ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process process = Process.Start(info))
        {
            // Input is written and closed before output is read, so the child sees end of input. A
            // null input writes nothing.
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }
    }

    public string Sql(string sql)
    {
        // The SQL goes in on standard input. Outputs of several statements come back on separate
        // lines, and the whole result is trimmed.
        return Run("sqlite3", "'" + root + "/src/App_Data/help.db'", sql);
    }

    // The status, the Location header and the body of one request.
    public string Get(string path, string form = null, string agent = null)
    {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + path);
        // Redirects are not followed, so tests can check the 302 status and its Location header.
        request.AllowAutoRedirect = false;
        request.UserAgent = agent;
        if (form != null)
        {
            byte[] data = Encoding.UTF8.GetBytes(form);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
        }
        HttpWebResponse response;
        try
        {
            response = (HttpWebResponse)request.GetResponse();
        }
        catch (WebException e)
        {
            // Error statuses such as 404 throw WebException, but its Response still holds the
            // status and body, which are returned like any other.
            response = (HttpWebResponse)e.Response;
        }
        using (response)
        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
        {
            // For example, "302 /phone/Items.aspx?...\n..." or, with no Location header, "200
            // \n...".
            return (int)response.StatusCode + " " + response.Headers["Location"] + "\n" + reader.ReadToEnd();
        }
    }

    public void Dispose()
    {
        // The server process is killed and awaited before its directory is removed.
        Run("kill", start.Id.ToString());
        start.WaitForExit();
        Run("rm", "-rf '" + root + "'");
    }
}

public class StaticSite : Site
{
    public StaticSite() : base(true)
    {
    }
}
