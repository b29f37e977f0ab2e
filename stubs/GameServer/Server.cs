// Stand-in for the game's server: the endpoints that the game's scripts call, on HttpListener, with its state in
// memory and its accounts from accounts.json. Form posts in; JSON out in the shapes of src/NetworkClasses.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServer
{
    public class Account
    {
        public string username { get; set; }
        public string password { get; set; }
        public string pin { get; set; }
        public int balance { get; set; }
        public int id;
    }

    public class Server
    {
        static readonly string[] Ordinals = { "1st", "2nd", "3rd", "4th", "5th", "6th", "7th", "8th", "9th", "10th" };

        readonly HttpListener listener = new HttpListener();
        readonly Random random = new Random();
        readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
        readonly Dictionary<int, (int number, int image)> rounds = new Dictionary<int, (int, int)>();
        readonly List<(int number, int image)> history = new List<(int, int)>();
        readonly Dictionary<(Account, int), int[]> stakes = new Dictionary<(Account, int), int[]>();
        readonly List<(int id, Account from, Account to, int amount, DateTime time)> transfers = new List<(int, Account, Account, int, DateTime)>();
        public readonly List<Account> accounts;

        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://localhost:5080/";
            new Server(url);
            Console.WriteLine("Game server stand-in on " + url);
            Thread.Sleep(Timeout.Infinite);
        }

        public Server(string url)
        {
            accounts = JsonSerializer.Deserialize<List<Account>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
            for (int i = 0; i < accounts.Count; i++) accounts[i].id = i + 1;
            for (int i = 0; i < 10; i++) history.Add((random.Next(10), random.Next(10)));
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext());
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Stop();

        static int Pid(Account a) => 1000 + a.id;

        static string UserId(Account a) => Pid(a).ToString();

        // The round is the UTC minute.
        static int CurrentRound => (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60);

        static string Multiplier(int image) => image == 7 ? "2x" : image == 8 ? "4x" : "1x";

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
            var auth = request.Headers["Authorization"] ?? "";
            int status = 200;
            object reply;
            lock (this)
            {
                sessions.TryGetValue(auth.StartsWith("Bearer ") ? auth.Substring(7) : "", out var user);
                string path = request.Url.AbsolutePath.Trim('/');
                try
                {
                    if (path == "login") reply = Login(form);
                    else if (path == "force-logout") reply = ForceLogout(form);
                    else if (user == null)
                    {
                        status = 401;
                        reply = new { success = false, message = "Unauthenticated" };
                    }
                    else reply = Authorized(path, user, form);
                }
                catch (Exception)
                {
                    status = 400;
                    reply = new { success = false, message = "Bad request" };
                }
                if (reply == null)
                {
                    status = 404;
                    reply = new { success = false, message = "Not found" };
                }
            }
            var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        object Authorized(string path, Account user, NameValueCollection form)
        {
            switch (path)
            {
                case "balance":
                    return new { success = true, balance = user.balance.ToString() };
                case "spinner-history":
                    var keys = new Dictionary<string, object> { ["success"] = true, ["response"] = "ok", ["game_id"] = CurrentRound, ["pid"] = Pid(user) };
                    for (int i = 0; i < history.Count; i++)
                        keys[Ordinals[i]] = new[] { history[i].number.ToString(), Multiplier(history[i].image) };
                    return keys;
                case "spinner-number":
                    int round = CurrentRound;
                    if (!rounds.TryGetValue(round, out var drawn))
                    {
                        rounds[round] = drawn = (random.Next(10), random.Next(10));
                        history.Add(drawn);
                        history.RemoveAt(0);
                    }
                    return new { success = true, response = "ok", spinner_number = drawn.number.ToString(), center_image_name = drawn.image.ToString(), game_id = round, pid = Pid(user) };
                case "set-number-point":
                    var points = form["points"].Split(',').Select(int.Parse).ToArray();
                    int total = points.Sum();
                    if (total > user.balance) return new { success = false, message = "Not enough balance", total = 0 };
                    user.balance -= total;
                    var key = (user, CurrentRound);
                    if (stakes.TryGetValue(key, out var kept)) points = points.Zip(kept, (a, b) => a + b).ToArray();
                    stakes[key] = points;
                    return new { success = true, message = "Bet placed", total };
                case "update-points":
                    int gameId = int.Parse(form["game_id"]);
                    if (!rounds.TryGetValue(gameId, out var result) || !stakes.Remove((user, gameId), out var staked))
                        return new { success = false, addon_balance = 0 };
                    int payout = 9 * staked[result.number] * int.Parse(Multiplier(result.image).TrimEnd('x'));
                    user.balance += payout;
                    return new { success = true, addon_balance = payout };
                case "points-transfer":
                    var to = accounts.FirstOrDefault(a => a.username == form["to"]);
                    if (form["password"] != user.password) return new { success = false, message = "Wrong password" };
                    if (to == null || to == user) return new { success = false, message = "Recipient not found" };
                    if (!int.TryParse(form["amount"], out int amount) || amount <= 0) return new { success = false, message = "Invalid amount" };
                    if (amount > user.balance) return new { success = false, message = "Not enough balance" };
                    user.balance -= amount;
                    to.balance += amount;
                    transfers.Add((transfers.Count + 1, user, to, amount, DateTime.UtcNow));
                    return new { success = true, message = "Points transferred" };
                case "change-password":
                    if (form["old"] != user.password) return new { success = false, message = "Old password is wrong" };
                    user.password = form["new"];
                    return new { success = true, message = "Password changed" };
                case "change-pin":
                    if (form["old"] != user.pin) return new { success = false, message = "Old pin is wrong" };
                    user.pin = form["new"];
                    return new { success = true, message = "Pin changed" };
                case "transactions":
                    return new
                    {
                        success = true,
                        message = transfers.Where(t => t.from == user || t.to == user).Select(t => new
                        {
                            id = t.id,
                            user_id = UserId(t.from),
                            recipient_id = UserId(t.to),
                            type = "transfer",
                            amount = t.amount.ToString(),
                            created_at = t.time.ToString("yyyy-MM-dd HH:mm:ss"),
                            user = UserJson(t.from),
                            receptionist = UserJson(t.to),
                        }),
                    };
            }
            return null;
        }

        object Login(NameValueCollection form)
        {
            var account = accounts.FirstOrDefault(a => a.username == form["username"] && a.password == form["password"]);
            if (account == null) return new { success = false, message = "Invalid username or password" };
            if (sessions.ContainsValue(account)) return new { success = false, message = "Already Logged in" };
            var token = Guid.NewGuid().ToString("N");
            sessions[token] = account;
            return new { success = true, message = "Logged in", token, user = UserJson(account) };
        }

        object ForceLogout(NameValueCollection form)
        {
            foreach (var session in sessions.Where(s => s.Value.username == form["username"]).ToList())
                sessions.Remove(session.Key);
            return new { success = true, message = "Logged out" };
        }

        static object UserJson(Account a) =>
            new { id = a.id, name = a.username, username = a.username, role = "player", balance = a.balance.ToString(), active = "1", user_id = UserId(a) };
    }
}
