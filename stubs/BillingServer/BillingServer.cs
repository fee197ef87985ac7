// Stand-in for the game's billing, leaderboard and friends web server: plain HTTP on 127.0.0.1, accounts kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

public class BillingServer
{
    public const int StartingBalance = 1000;

    private static readonly byte[] avatarPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

    private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
    private readonly HttpListener listener = new HttpListener();
    private readonly int port;

    public BillingServer(int port)
    {
        this.port = port;
        this.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
    }

    public class Account
    {
        public int Id;
        public string Username = "Guest";
        public string Avatar;
        public int Balance = StartingBalance;
        public int Score;
        public int Offer = -1;
        public List<string> Friends = new List<string>();
    }

    public void Start()
    {
        this.listener.Start();
        Task.Run(this.Serve);
    }

    public void Stop()
    {
        this.listener.Close();
    }

    public Account GetAccount(string uid)
    {
        lock (this.accounts)
        {
            Account account;
            if (!this.accounts.TryGetValue(uid, out account))
            {
                account = new Account { Id = this.accounts.Count + 1 };
                account.Avatar = this.DefaultAvatar(account);
                this.accounts[uid] = account;
            }
            return account;
        }
    }

    private string DefaultAvatar(Account account)
    {
        return string.Format("http://127.0.0.1:{0}/avatar/{1}.png", this.port, account.Id);
    }

    private async Task Serve()
    {
        while (this.listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await this.listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            using (var response = context.Response)
            {
                byte[] body = avatarPng;
                response.KeepAlive = false;
                response.ContentType = "image/png";
                string path = context.Request.Url.AbsolutePath;
                if (!path.StartsWith("/avatar/"))
                {
                    string reply = null;
                    var parts = path.Trim('/').Split('/');
                    try
                    {
                        string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        lock (this.accounts)
                            reply = this.Answer(string.Join("/", parts.Take(parts.Length - 1)), JsonDocument.Parse(text).RootElement);
                    }
                    catch (Exception)
                    {
                    }
                    response.StatusCode = reply == null ? 404 : 200;
                    response.ContentType = "application/json";
                    body = Encoding.UTF8.GetBytes(reply ?? "{}");
                }
                response.OutputStream.Write(body, 0, body.Length);
            }
        }
    }

    private string Answer(string address, JsonElement request)
    {
        string cmd = Text(request, "cmd");
        string uid = Text(request, address == "billing" && cmd == "unbind" ? "uuid" : "uid");
        if (uid == null)
            return null;
        if (address == "billing" && cmd == "init")
        {
            var account = this.GetAccount(uid);
            account.Username = NonEmpty(Text(request, "username")) ?? account.Username;
            account.Avatar = NonEmpty(Text(request, "avatar")) ?? account.Avatar;
            return Info(account);
        }
        if (address == "billing" && cmd == "unbind")
        {
            var account = this.GetAccount(uid);
            account.Username = "Guest";
            account.Avatar = this.DefaultAvatar(account);
            return Json(new { status = "OK" });
        }
        Account known;
        if (!this.accounts.TryGetValue(uid, out known))
            return Json(new { status = "UNKNOWN_USER" });
        switch (address + ":" + cmd)
        {
            case "billing:get_info":
                return Info(known);
            case "billing:show_offer":
                bool offered = known.Offer >= 0;
                known.Offer = -1;
                return Json(new { status = offered ? "OK" : "NO_OFFER" });
            case "friends:invite":
                known.Friends = known.Friends.Union(request.GetProperty("ids").EnumerateArray().Select(e => e.GetString())).ToList();
                return Json(new { status = "OK" });
            case "lb:around":
            case "lb:monthly":
            case "lb:weekly":
                return this.Leaderboard(known, cmd, request.GetProperty("count").GetInt32());
            case "store/receipt:":
                return Json(new { status = "REFUSED" });
            default:
                return null;
        }
    }

    private string Leaderboard(Account own, string cmd, int count)
    {
        var ranked = this.accounts.Values.OrderByDescending(a => a.Score).ThenBy(a => a.Id)
            .Select((a, i) => new { username = a.Username, score = a.Score, avatar = a.Avatar, rank = i + 1, id = a.Id }).ToList();
        var player = ranked.First(p => p.id == own.Id);
        int first = cmd == "around" ? Math.Max(0, Math.Min(player.rank - 1 - count / 2, ranked.Count - count)) : 0;
        return Json(new { status = "OK", cmd, top = ranked.Take(3), scores = ranked.Skip(first).Take(count) });
    }

    private static string Info(Account account)
    {
        return Json(new { status = "OK", id = account.Id, username = account.Username, balance = account.Balance, avatar = account.Avatar, offer = account.Offer });
    }

    private static string Text(JsonElement request, string name)
    {
        JsonElement value;
        return request.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    }

    private static string NonEmpty(string text)
    {
        return string.IsNullOrEmpty(text) ? null : text;
    }

    private static string Json(object value)
    {
        return JsonSerializer.Serialize(value);
    }
}
