using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Welririx.ReportViewer.Tests
{
    /// <summary>
    /// The site started with the README's start command on a free port of 127.0.0.1, stopped afterwards.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public string BaseUrl { get; private set; }
        private readonly string _port;

        public SiteFixture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + _port + "/";
            Run("");
            using (HttpClient client = new HttpClient())
            {
                for (DateTime end = DateTime.Now.AddMinutes(4); ; Thread.Sleep(1000))
                {
                    try
                    {
                        if (client.GetAsync(BaseUrl + "Default.aspx").Result.IsSuccessStatusCode) break;
                    }
                    catch (AggregateException) when (DateTime.Now < end) { }
                }
            }
        }

        private void Run(string argument)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", "start.sh " + argument) { WorkingDirectory = Root, UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = _port;
            Process process = Process.Start(start);
            if (argument != "") process.WaitForExit();
        }

        public string WebPath(string path)
        {
            return Path.Combine(Root, "web", path);
        }

        public void Dispose()
        {
            Run("stop");
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }

    /// <summary>
    /// A browser session on the site: it posts forms with their hidden fields and reads what the page shows.
    /// </summary>
    public class Browser
    {
        private readonly HttpClient _client;
        private readonly string _baseUrl;
        public string Html { get; private set; }
        public string Url { get; private set; }
        public string ContentType { get; private set; }

        public Browser(SiteFixture site)
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            _baseUrl = site.BaseUrl;
        }

        /// <summary>
        /// Another window of the same session, at the page the browser shows.
        /// </summary>
        public Browser(Browser window)
        {
            _client = window._client;
            _baseUrl = window._baseUrl;
            Url = window.Url;
            Html = window.Html;
        }

        public Browser Get(string path)
        {
            Url = path.StartsWith("http") ? path : _baseUrl + path.TrimStart('/');
            return Read(_client.GetAsync(Url).Result);
        }

        private Browser Read(HttpResponseMessage response)
        {
            ContentType = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.MediaType;
            Html = response.Content.ReadAsStringAsync().Result;
            return this;
        }

        /// <summary>
        /// Posts the current page's form with its hidden fields and the given fields.
        /// </summary>
        public Browser Post(params string[] fields)
        {
            List<KeyValuePair<string, string>> data = Regex.Matches(Html, "<input type=\"hidden\"[^>]*>").Cast<Match>()
                .Select(m => new KeyValuePair<string, string>(Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value,
                    WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value)))
                .Where(pair => !fields.Any(f => f.StartsWith(pair.Key + "="))).ToList();
            data.AddRange(fields.Select(f => new KeyValuePair<string, string>(f.Substring(0, f.IndexOf('=')), f.Substring(f.IndexOf('=') + 1))));
            return Read(_client.PostAsync(Url, new FormUrlEncodedContent(data)).Result);
        }

        /// <summary>
        /// Starts a report from the start page with the start page's fields.
        /// </summary>
        public Browser StartReport(string report, params string[] fields)
        {
            return Get("Default.aspx").Post(new[] { "report=" + report }.Concat(fields).ToArray());
        }

        /// <summary>
        /// The result line of the start page.
        /// </summary>
        public string Result
        {
            get { return WebUtility.HtmlDecode(Regex.Match(Html, "<span id=\"lbResult\">(.*?)</span>", RegexOptions.Singleline).Groups[1].Value); }
        }

        /// <summary>
        /// The commands that the page gives the browser, each as its name and arguments.
        /// </summary>
        public List<string[]> Commands
        {
            get
            {
                return Regex.Matches(Html, "welririx\\.run\\((.*?)\\);").Cast<Match>()
                    .Select(m => Regex.Matches(m.Groups[1].Value, "\"((?:[^\"\\\\]|\\\\.)*)\"|([\\w.]+)").Cast<Match>()
                        .Select(a => a.Groups[1].Success ? Regex.Unescape(a.Groups[1].Value) : a.Groups[2].Value).ToArray()).ToList();
            }
        }

        /// <summary>
        /// The value that the page shows in the text box or text area of the id.
        /// </summary>
        public string Value(string id)
        {
            Match input = Regex.Match(Html, "<input [^>]*id=\"" + id + "\"[^>]*>");
            Match value = input.Success ? Regex.Match(input.Value, "value=\"([^\"]*)\"") : Regex.Match(Html, "<textarea [^>]*id=\"" + id + "\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline);
            return WebUtility.HtmlDecode(value.Groups[1].Value);
        }

        /// <summary>
        /// The URL of the only command of the name.
        /// </summary>
        public string CommandUrl(string name)
        {
            return Assert.Single(Commands, c => c[0] == name)[1];
        }
    }
}
