// Stand-in for the vendor's web platform (sign-in, user ids, live rooms, update notice), which
// can't be had here. It answers, on http://*:PORT/, the paths that SyvoRia's PRINOVIO_API calls,
// from accounts.txt and prinovio-tool.txt beside it, and 404 on any other path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace CloudServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string[][] accounts = File.ReadAllLines(Path.Combine(folder, "accounts.txt"), Encoding.UTF8)
                .Where(line => line.Trim() != "" && !line.StartsWith("#")).Select(line => line.Split(',')).ToArray();
            HashSet<string> loggedIn = new HashSet<string>();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://*:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("CloudServer listening on port " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var query = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);
                string[] account = accounts.FirstOrDefault(a => a[0] == query["user_Account"]);
                string answer = null;
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/AutoUpdate/prinovio-tool.txt":
                        answer = File.ReadAllText(Path.Combine(folder, "prinovio-tool.txt"), Encoding.UTF8);
                        break;
                    case "/home/getcount":
                        answer = loggedIn.Count.ToString();
                        break;
                    case "/Frame/Frame.ashx":
                        if (account == null || account[1] != query["userPwd"]) answer = "4";
                        else if (account[3] == "true") answer = "2";
                        else if (!loggedIn.Add(account[0])) answer = "6";
                        else answer = "3";
                        break;
                    case "/Training/api.ashx":
                        answer = account == null ? "" : account[2];
                        break;
                    case "/LiveTelecast/LiveInteractConfig.ashx":
                        answer = string.IsNullOrEmpty(query["key"]) || string.IsNullOrEmpty(query["userid"]) ? "0" : "1";
                        break;
                }
                if (answer == null) context.Response.StatusCode = 404;
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
