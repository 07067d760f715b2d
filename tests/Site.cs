/*
 * Starts the site through its start script and waits for it, resets its node folder and database
 * between tests, reads and writes node files, runs SQL on the database with sqlite3, and stands in
 * for a browser. Browser holds cookies and the last page body, which PostBack scrapes to resend
 * the page's form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

//one site at a time: the database test sets the process's environment, which Mono doesn't guard against other threads
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoDiscoverWeb.Tests
{
    //the site as the README starts it, on a loopback port of its own, with its own node folder and database
    public class Site : IDisposable
    {
        /// <summary>
        /// Four levels up from the test binaries, where the start script and stubs/bwdb.sql live.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        public readonly string RunDir;
        public readonly string NodeDir;
        public readonly string Url;
        private Process server;

        public Site()
        {
            // Binding port 0 lets the system pick a free port, which is released so the site can
            // take it; the number also names the run folder.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            RunDir = Path.Combine(Path.GetTempPath(), "express-site-" + port);
            NodeDir = Path.Combine(RunDir, "node");
            Directory.CreateDirectory(Path.Combine(NodeDir, "Devices"));

            ProcessStartInfo start = new ProcessStartInfo("bash", Root + "/start") { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["RUN_DIR"] = RunDir;
            server = Process.Start(start);
            // Polls up to 100 times, 300 ms apart, until the page answers 302 Found as it does
            // before sign-in; failed connections surface as AggregateException and are retried,
            // and after the last try the constructor simply returns.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (new Browser(this).Get("/Express.aspx").StatusCode == HttpStatusCode.Found)
                    {
                        break;
                    }
                }
                catch (AggregateException)
                {
                }
                Thread.Sleep(300);
            }
        }

        //an empty node folder and database, as before the first deploy
        public void Reset()
        {
            foreach (string file in Directory.GetFiles(NodeDir, "*", SearchOption.AllDirectories))
            {
                // Program files and their config stay, as do folders such as Devices; every other
                // file in the node folder is deleted.
                if (!file.EndsWith(".exe") && !file.EndsWith(".dll") && !file.EndsWith(".config"))
                {
                    File.Delete(file);
                }
            }
            Sql("delete from pProject; delete from pNode;");
        }

        public string Node(string file)
        {
            return File.ReadAllText(Path.Combine(NodeDir, file));
        }

        public void WriteNode(string file, string text)
        {
            File.WriteAllText(Path.Combine(NodeDir, file), text);
        }

        public string Sql(string sql)
        {
            // The SQL goes in double quotes as one argument, so it must hold none itself; sqlite3
            // prints one row per line with columns joined by |, as in Plant|Line1.
            return Run("sqlite3", RunDir + "/bwdb.db \"" + sql + "\"");
        }

        public static string Run(string program, string args)
        {
            Process process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading all output before WaitForExit keeps a full pipe from stalling the child.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        public void Dispose()
        {
            Run("kill", server.Id.ToString());
            server.WaitForExit();
        }
    }

    //a browser's session on the site: it keeps the last page to post it back
    public class Browser
    {
        private HttpClient client;
        public string Page;

        public Browser(Site site)
        {
            // Redirects are not followed so tests can read Location headers, and the cookie
            // container keeps the site's cookies between requests.
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            client.BaseAddress = new Uri(site.Url);
        }

        public HttpResponseMessage Get(string path)
        {
            return Read(client.GetAsync(path));
        }

        public HttpResponseMessage SignIn(string userName)
        {
            return Post(new Dictionary<string, string> { { "UserName", userName } });
        }

        //the page's own form: its view state and text boxes, and the fields its script sets
        public HttpResponseMessage PostBack(params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            // Matches hidden and text inputs in either attribute order: value before name fills
            // group 1, name, id, value fills group 3, and the other group is empty, so joining
            // them yields the value.
            foreach (Match input in Regex.Matches(Page, "<input type=\"(?:hidden|text)\" (?:value=\"([^\"]*)\" )?name=\"([^\"]*)\"(?: id=\"[^\"]*\" value=\"([^\"]*)\")?"))
            {
                form[input.Groups[2].Value] = WebUtility.HtmlDecode(input.Groups[1].Value + input.Groups[3].Value);
            }
            // Fields come as name, value pairs that override scraped ones; an odd count throws on
            // the last name.
            for (int i = 0; i < fields.Length; i += 2)
            {
                form[fields[i]] = fields[i + 1];
            }
            return Post(form);
        }

        private HttpResponseMessage Post(Dictionary<string, string> form)
        {
            return Read(client.PostAsync("/Express.aspx", new FormUrlEncodedContent(form)));
        }

        private HttpResponseMessage Read(System.Threading.Tasks.Task<HttpResponseMessage> request)
        {
            HttpResponseMessage response = request.Result;
            Page = response.Content.ReadAsStringAsync().Result;
            return response;
        }
    }
}
