// Stand-in for the lobby look-up web service that JoinLobbyMenu asks, written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Usage: LobbyService PORT LOBBIES_JSON. The lobbies file maps lobby code to PUID. Answers
/// GET .../lobbyfind/CODE with [{"PUID": "..."}] for a known code and [] otherwise.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: LobbyService PORT LOBBIES_JSON");
            return 2;
        }
        int port = int.Parse(args[0]);
        var lobbies = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(args[1]));

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + port);

        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            string path = ctx.Request.Url.AbsolutePath;
            int at = path.LastIndexOf("/lobbyfind/", StringComparison.Ordinal);
            string body;
            if (ctx.Request.HttpMethod != "GET" || at < 0)
            {
                ctx.Response.StatusCode = 404;
                body = "[]";
            }
            else
            {
                string code = Uri.UnescapeDataString(path.Substring(at + "/lobbyfind/".Length));
                var answer = new JArray();
                if (lobbies.TryGetValue(code, out string puid))
                    answer.Add(new JObject { ["PUID"] = puid });
                body = answer.ToString(Formatting.None);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
