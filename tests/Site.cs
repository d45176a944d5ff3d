using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A browser session on the running site: GET a page, fill its form fields, post back with a button or a
/// __doPostBack target, following redirects and keeping the session cookie.
/// </summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080";
    private readonly HttpClient client;
    private readonly Dictionary<string, string[]> values = new Dictionary<string, string[]>();
    private readonly List<Tuple<string, string, byte[], string>> files = new List<Tuple<string, string, byte[], string>>();
    public string Html { get; private set; } = "";
    public string Url { get; private set; } = "";
    public HtmlDocument Doc { get; private set; } = new HtmlDocument();

    public Site()
    {
        client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true });
        client.Timeout = TimeSpan.FromMinutes(3);
    }

    /// <summary>A session signed in through the sign-in stand-in as the given user.</summary>
    public static Site SignedIn(int userId = 1)
    {
        Site site = new Site().Get("/signin");
        return site.Set("ddUser", userId.ToString()).Click("btnSignIn");
    }

    public Site Get(string path)
    {
        return Load(client.GetAsync(Root + path).Result);
    }

    private Site Load(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        Url = response.RequestMessage.RequestUri.AbsolutePath;
        Doc = new HtmlDocument();
        Doc.LoadHtml(Html);
        values.Clear();
        files.Clear();
        return this;
    }

    /// <summary>The full name of the form field whose name ends with $suffix (or is suffix).</summary>
    public string Name(string suffix)
    {
        HtmlNode node = Doc.DocumentNode.Descendants().FirstOrDefault(n => n.GetAttributeValue("name", "") is string name && name != "" && (name == suffix || name.EndsWith("$" + suffix)));
        Assert.True(node != null, "no field " + suffix + " on " + Url);
        return node.GetAttributeValue("name", "");
    }

    /// <summary>Sets a field; a list box takes several values.</summary>
    public Site Set(string suffix, params string[] value)
    {
        values[Name(suffix)] = value;
        return this;
    }

    /// <summary>Ticks or clears a checkbox.</summary>
    public Site Check(string suffix, bool on = true)
    {
        values[Name(suffix)] = on ? new[] { "on" } : new string[0];
        return this;
    }

    /// <summary>Attaches a file to the upload field whose name ends with the suffix; the next post sends it.</summary>
    public Site Attach(string suffix, string fileName, byte[] content, string contentType = "application/octet-stream")
    {
        files.Add(Tuple.Create(Name(suffix), fileName, content, contentType));
        return this;
    }

    private List<KeyValuePair<string, string>> Form()
    {
        List<KeyValuePair<string, string>> form = new List<KeyValuePair<string, string>>();
        HashSet<string> set = new HashSet<string>(values.Keys);
        foreach (HtmlNode n in Doc.DocumentNode.Descendants().Where(n => n.Name == "input" || n.Name == "select" || n.Name == "textarea"))
        {
            string name = n.GetAttributeValue("name", "");
            if (name == "" || set.Contains(name) || n.Attributes.Contains("disabled")) continue;
            string type = n.GetAttributeValue("type", "text").ToLower();
            if (n.Name == "input" && (type == "submit" || type == "button" || type == "image" || type == "file")) continue;
            if ((type == "checkbox" || type == "radio") && !n.Attributes.Contains("checked")) continue;
            if (n.Name == "select")
            {
                List<HtmlNode> options = n.Descendants("option").ToList();
                List<HtmlNode> selected = options.Where(o => o.Attributes.Contains("selected")).ToList();
                if (selected.Count == 0 && !n.Attributes.Contains("multiple") && options.Count > 0) selected.Add(options[0]);
                foreach (HtmlNode o in selected) form.Add(Pair(name, WebUtility.HtmlDecode(o.GetAttributeValue("value", o.InnerText))));
                continue;
            }
            form.Add(Pair(name, WebUtility.HtmlDecode(n.Name == "textarea" ? n.InnerText : n.GetAttributeValue("value", type == "checkbox" || type == "radio" ? "on" : ""))));
        }
        foreach (KeyValuePair<string, string[]> v in values)
            foreach (string item in v.Value) form.Add(Pair(v.Key, item));
        return form;
    }

    private static KeyValuePair<string, string> Pair(string k, string v) { return new KeyValuePair<string, string>(k, v); }

    private Site Post(List<KeyValuePair<string, string>> form)
    {
        string action = WebUtility.HtmlDecode(Doc.DocumentNode.SelectSingleNode("//form")?.GetAttributeValue("action", "") ?? "");
        Uri target = new Uri(new Uri(Root + Url), action == "" ? Url : action);
        // Encoded here: FormUrlEncodedContent refuses values past 64K characters (a large view state).
        if (files.Count == 0)
            return Load(client.PostAsync(target, new StringContent(string.Join("&", form.Select(p => WebUtility.UrlEncode(p.Key) + "=" + WebUtility.UrlEncode(p.Value ?? ""))),
                System.Text.Encoding.UTF8, "application/x-www-form-urlencoded")).Result);
        MultipartFormDataContent multipart = new MultipartFormDataContent();
        foreach (KeyValuePair<string, string> p in form) multipart.Add(new StringContent(p.Value ?? ""), p.Key);
        foreach (Tuple<string, string, byte[], string> f in files)
        {
            ByteArrayContent file = new ByteArrayContent(f.Item3);
            file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
            multipart.Add(file, f.Item1, f.Item2);
        }
        return Load(client.PostAsync(target, multipart).Result);
    }

    /// <summary>Posts the form with the button whose name ends with the suffix.</summary>
    public Site Click(string suffix)
    {
        string name = Name(suffix);
        HtmlNode button = Doc.DocumentNode.Descendants("input").First(n => n.GetAttributeValue("name", "") == name);
        List<KeyValuePair<string, string>> form = Form();
        form.Add(Pair(name, WebUtility.HtmlDecode(button.GetAttributeValue("value", ""))));
        return Post(form);
    }

    /// <summary>Posts the form as a click on the image button whose name ends with the suffix, at (x, y) in the image.</summary>
    public Site ClickAt(string suffix, int x, int y)
    {
        string name = Name(suffix);
        List<KeyValuePair<string, string>> form = Form();
        form.Add(Pair(name + ".x", x.ToString()));
        form.Add(Pair(name + ".y", y.ToString()));
        return Post(form);
    }

    /// <summary>Posts back as __doPostBack(target, argument) does; target is the full id or its $suffix.</summary>
    public Site PostBack(string target, string argument = "")
    {
        if (!target.Contains("$"))
        {
            string found = Targets(target).FirstOrDefault();
            Assert.True(found != null, "no postback " + target + " on " + Url);
            target = found;
        }
        List<KeyValuePair<string, string>> form = Form().Where(p => p.Key != "__EVENTTARGET" && p.Key != "__EVENTARGUMENT").ToList();
        form.Add(Pair("__EVENTTARGET", target));
        form.Add(Pair("__EVENTARGUMENT", argument));
        return Post(form);
    }

    /// <summary>The __doPostBack targets on the page whose id is the suffix or ends with $suffix, in page order.</summary>
    public List<string> Targets(string suffix)
    {
        // Links write __doPostBack('..'), AutoPostBack fields setTimeout('__doPostBack(\'..\')'), attributes encode the quote.
        return Regex.Matches(Html, @"__doPostBack\(\\?(?:&#39;|')([^'&\\]+)").Cast<Match>()
            .Select(x => x.Groups[1].Value).Where(t => t == suffix || t.EndsWith("$" + suffix)).Distinct().ToList();
    }

    /// <summary>The text of the element whose id ends with the suffix, or null.</summary>
    public string Text(string idSuffix)
    {
        HtmlNode node = Doc.DocumentNode.Descendants().FirstOrDefault(n => n.Id != "" && (n.Id == idSuffix || n.Id.EndsWith("_" + idSuffix)));
        return node == null ? null : WebUtility.HtmlDecode(node.InnerText).Trim();
    }
}

/// <summary>Plain SQL on the site's database, for a test's own setup and checks.</summary>
public static class Db
{
    public const string Connection = "Server=127.0.0.1;Port=3306;Database=dbo;User ID=app;Password=app;Character Set=utf8mb4";

    public static object Scalar(string sql, params object[] args)
    {
        using (MySqlConnection c = new MySqlConnection(Connection))
        using (MySqlCommand cmd = Command(c, sql, args))
            return cmd.ExecuteScalar();
    }

    /// <summary>Runs the statement; returns the id of the row it inserted, if any.</summary>
    public static long Exec(string sql, params object[] args)
    {
        using (MySqlConnection c = new MySqlConnection(Connection))
        using (MySqlCommand cmd = Command(c, sql, args))
        {
            cmd.ExecuteNonQuery();
            return cmd.LastInsertedId;
        }
    }

    private static MySqlCommand Command(MySqlConnection c, string sql, object[] args)
    {
        c.Open();
        MySqlCommand cmd = new MySqlCommand(sql, c);
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@" + i, args[i]);
        return cmd;
    }
}
