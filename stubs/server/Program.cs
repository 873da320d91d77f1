// Stand-in for the app's web server: the JSON-over-POST endpoints that ChiamateREST calls, under
// /api/. It listens on APP_SERVER (host:port, default localhost:5080) and keeps its state in
// state.json in the SERVER_DATA folder (default: juggle-server in the user's personal folder), with
// uploaded photos beside it. Every reply is HTTP 200; resCode 200 is success, any other resCode
// comes with a readable resMess.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

string server = Environment.GetEnvironmentVariable("APP_SERVER") ?? "localhost:5080";
string dataDir = Environment.GetEnvironmentVariable("SERVER_DATA");
if (string.IsNullOrEmpty(dataDir))
{
    dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "juggle-server");
}
Directory.CreateDirectory(dataDir);

var json = new JsonSerializerOptions { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true, WriteIndented = true };
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), json);
var store = new Store(Path.Combine(dataDir, "state.json"), json);

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
});
var app = builder.Build();
app.Urls.Add("http://" + server);

object Fail(int code, string message) => new { resCode = code, resMess = message };
object Expired() => Fail(401, "Session expired, please log in again");

void Post(string path, Func<Req, State, object> handler) =>
    app.MapPost("/api/" + path, (Req r) => store.Run(state => handler(r, state)));

User Session(Req r, State s) => s.Users.FirstOrDefault(u => u.ID == r.ID && r.user_activation_key != null && u.user_activation_key == r.user_activation_key);

string TeamName(int id) => seed.appTeams.FirstOrDefault(t => t.ID == id)?.team_name;
string ShirtPath(int id) => seed.appTshirt.FirstOrDefault(t => t.ID == id)?.image_path;

string Achievements(User u)
{
    var goals = new (string name, bool done)[]
    {
        ("First session", u.juggle_total > 0),
        ("10 juggles in a row", u.juggle_record >= 10),
        ("100 juggles in total", u.juggle_total >= 100)
    };
    var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset='utf-8'><title>achievements</title></head><body><div id='app'>");
    html.Append($"<h1>{System.Net.WebUtility.HtmlEncode(u.user_nicename)}: {goals.Count(g => g.done)} OF {goals.Length} COMPLETED</h1><ul>");
    foreach (var g in goals)
    {
        html.Append($"<li class='{(g.done ? "done" : "todo")}'>{g.name}: {(g.done ? "done" : "not yet")}</li>");
    }
    html.Append($"</ul><p>Total {u.juggle_total}, record {u.juggle_record}, last session {u.juggle_last_session}</p></div></body></html>");
    return html.ToString();
}

object UserReply(User u) => new
{
    resCode = 200, resMess = "OK",
    u.ID, u.user_activation_key, u.user_nicename, u.image_path,
    team = TeamName(u.p_team), u.p_team, u.t_shirt_ID, t_shirt_path = ShirtPath(u.t_shirt_ID),
    u.juggle_total, u.juggle_last_session, u.juggle_record,
    htmlAchievements = Achievements(u),
    seed.appStadiums, seed.appTshirt, seed.appTeams
};

object FriendRecord(User u, Friendship f) => new
{
    u.ID, f.is_pending, f.id_user_from, u.user_nicename, u.user_name, u.user_surname, u.user_email, u.user_registered,
    u.juggle_total, u.juggle_last_session, u.juggle_record, u.image_path,
    u.p_team, team = TeamName(u.p_team), u.t_shirt_ID, t_shirt_path = ShirtPath(u.t_shirt_ID)
};

object BattlesReply(User u, State s) => new
{
    resCode = 200, resMess = "OK",
    records = s.Battles.Where(b => b.utenti.Any(p => p.id_user == u.ID)).Select(b =>
    {
        var stadium = seed.appStadiums.FirstOrDefault(st => st.ID == b.id_stadium);
        return new
        {
            b.ID, b.completata, b.create_by, b.winner, b.is_royal, b.id_stadium,
            img_stadio = stadium?.image_path, nome_stadio = stadium?.name,
            utenti = b.utenti.Select(p => new { p.id_user, p.num_juggle, p.is_pending, s.Users.First(x => x.ID == p.id_user).user_nicename })
        };
    }).ToList()
};

Post("users/create.php", (r, s) =>
{
    if (string.IsNullOrWhiteSpace(r.user_email) || string.IsNullOrEmpty(r.user_pass))
        return Fail(400, "Email and password are required");
    if (s.Users.Any(u => string.Equals(u.user_email, r.user_email.Trim(), StringComparison.OrdinalIgnoreCase)))
        return Fail(409, "This email is already registered");
    var user = new User
    {
        ID = ++s.LastUserID,
        user_email = r.user_email.Trim(),
        user_name = r.user_name,
        user_surname = r.user_surname,
        user_nicename = string.IsNullOrWhiteSpace(r.user_nicename) ? $"{r.user_name} {r.user_surname}".Trim() : r.user_nicename,
        user_registered = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
        user_activation_key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        salt = Convert.ToHexString(RandomNumberGenerator.GetBytes(8))
    };
    user.user_pass = Hash(user.salt, r.user_pass);
    s.Users.Add(user);
    return UserReply(user);
});

Post("users/login.php", (r, s) =>
{
    var user = s.Users.FirstOrDefault(u => string.Equals(u.user_email, r.user_email?.Trim(), StringComparison.OrdinalIgnoreCase));
    if (user == null || user.user_pass != Hash(user.salt, r.user_pass ?? ""))
        return Fail(401, "Wrong email or password");
    return UserReply(user);
});

Post("users/reload-user-data.php", (r, s) =>
{
    var user = Session(r, s);
    return user == null ? Expired() : UserReply(user);
});

Post("users/update-profile.php", (r, s) =>
{
    var user = s.Users.FirstOrDefault(u => u.ID == r.ID);
    if (user == null)
        return Fail(404, "User not found");
    if (!string.IsNullOrEmpty(r.base64))
    {
        byte[] photo;
        try { photo = Convert.FromBase64String(r.base64); }
        catch (FormatException) { return Fail(400, "The photo could not be read"); }
        string name = $"{user.ID}_{Guid.NewGuid():N}.jpg";
        File.WriteAllBytes(Path.Combine(dataDir, name), photo);
        user.image_path = name;
    }
    user.p_team = r.p_team;
    user.t_shirt_ID = r.t_shirt_ID;
    return new
    {
        resCode = 200, resMess = "OK",
        user.ID, user.image_path, user.p_team, team = TeamName(user.p_team), user.t_shirt_ID, t_shirt_path = ShirtPath(user.t_shirt_ID)
    };
});

Post("users/update-juggle.php", (r, s) =>
{
    var user = s.Users.FirstOrDefault(u => u.ID == r.ID);
    if (user == null)
        return Fail(404, "User not found");
    if (r.up_session_juggle < 0)
        return Fail(400, "Invalid juggle count");
    user.juggle_total += r.up_session_juggle;
    user.juggle_last_session = r.up_session_juggle;
    user.juggle_record = Math.Max(user.juggle_record, r.up_session_juggle);
    return new { resCode = 200, resMess = "OK", user.ID, user.juggle_total, user.juggle_last_session, user.juggle_record };
});

Post("users/friendslist.php", (r, s) =>
{
    if (!s.Users.Any(u => u.ID == r.ID))
        return Fail(404, "User not found");
    var records = s.Friends.Where(f => f.id_user_from == r.ID || f.id_user_to == r.ID)
        .Select(f => FriendRecord(s.Users.First(u => u.ID == (f.id_user_from == r.ID ? f.id_user_to : f.id_user_from)), f)).ToList();
    return new { resCode = 200, resMess = "OK", r.ID, records };
});

Post("friends/read.php", (r, s) =>
{
    if (Session(r, s) == null)
        return Expired();
    string text = r.user_email?.Trim() ?? "";
    var records = text.Length == 0 ? new List<object>() : s.Users
        .Where(u => u.user_email.Contains(text, StringComparison.OrdinalIgnoreCase))
        .Select(u => FriendRecord(u, new Friendship())).ToList();
    return records.Count == 0 ? Fail(404, "No user found with this email") : new { resCode = 200, resMess = "OK", records };
});

Post("friends/new-request.php", (r, s) =>
{
    var me = Session(r, s);
    if (me == null)
        return Expired();
    var other = s.Users.FirstOrDefault(u => string.Equals(u.user_email, r.user_email?.Trim(), StringComparison.OrdinalIgnoreCase));
    if (other == null)
        return Fail(404, "User not found");
    if (other.ID == me.ID)
        return Fail(400, "You cannot send a request to yourself");
    if (s.Friends.Any(f => (f.id_user_from == me.ID && f.id_user_to == other.ID) || (f.id_user_from == other.ID && f.id_user_to == me.ID)))
        return Fail(409, "You are already friends, or a request is waiting");
    s.Friends.Add(new Friendship { id_user_from = me.ID, id_user_to = other.ID, is_pending = true });
    return new { resCode = 200, resMess = "OK", other.ID, other.user_nicename, other.user_email };
});

Post("friends/accetta-request.php", (r, s) =>
{
    var me = Session(r, s);
    if (me == null)
        return Expired();
    var request = s.Friends.FirstOrDefault(f => f.is_pending && f.id_user_from == r.id_user_from && f.id_user_to == me.ID);
    if (request == null)
        return Fail(404, "No request is waiting from this user");
    if (r.accetta)
        request.is_pending = false;
    else
        s.Friends.Remove(request);
    return new { resCode = 200, resMess = "OK" };
});

Post("battle/read.php", (r, s) =>
{
    var me = Session(r, s);
    return me == null ? Expired() : BattlesReply(me, s);
});

Post("battle/create.php", (r, s) =>
{
    var me = Session(r, s);
    if (me == null)
        return Expired();
    if (!seed.appStadiums.Any(st => st.ID == r.id_stadium))
        return Fail(400, "Unknown stadium");
    var opponents = (r.opponent_list ?? new List<Player>()).Select(p => p.id_user).Where(id => id != me.ID).Distinct().ToList();
    if (opponents.Count == 0 || (r.is_royal == 0 && opponents.Count != 1))
        return Fail(400, r.is_royal == 0 ? "A single battle takes one opponent" : "Add at least one opponent");
    if (opponents.Any(id => !s.Users.Any(u => u.ID == id)))
        return Fail(404, "User not found");
    var battle = new Battle { ID = ++s.LastBattleID, create_by = me.ID, is_royal = r.is_royal != 0, id_stadium = r.id_stadium };
    foreach (var id in opponents.Prepend(me.ID))
        battle.utenti.Add(new Player { id_user = id, is_pending = true });
    s.Battles.Add(battle);
    return BattlesReply(me, s);
});

Post("battle/update-battle-juggle.php", (r, s) =>
{
    var me = Session(r, s);
    if (me == null)
        return Expired();
    var battle = s.Battles.FirstOrDefault(b => b.ID == r.battle_ID);
    var player = battle?.utenti.FirstOrDefault(p => p.id_user == me.ID);
    if (player == null)
        return Fail(404, "Battle not found");
    if (!player.is_pending)
        return Fail(409, "You have already played this battle");
    player.num_juggle = r.up_session_juggle;
    player.is_pending = false;
    if (battle.utenti.All(p => !p.is_pending))
    {
        battle.completata = true;
        battle.winner = battle.utenti.OrderByDescending(p => p.num_juggle).First().id_user;
    }
    return BattlesReply(me, s);
});

// The uploaded photos, at the address the app builds for a user's image_path.
app.MapGet("/images/user_circle/{name}", (string name) =>
{
    string file = Path.Combine(dataDir, Path.GetFileName(name));
    return File.Exists(file) ? Results.File(file, "image/jpeg") : Results.NotFound();
});

Console.WriteLine($"server stand-in listening on http://{server}, data in {dataDir}");
app.Run();

static string Hash(string salt, string password) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));

class Req
{
    public int ID { get; set; }
    public string user_activation_key { get; set; }
    public string user_email { get; set; }
    public string user_pass { get; set; }
    public string user_name { get; set; }
    public string user_surname { get; set; }
    public string user_nicename { get; set; }
    public string base64 { get; set; }
    public int p_team { get; set; }
    public int t_shirt_ID { get; set; }
    public int up_session_juggle { get; set; }
    public bool accetta { get; set; }
    public int id_user_from { get; set; }
    public int is_royal { get; set; }
    public int id_stadium { get; set; }
    public int battle_ID { get; set; }
    public List<Player> opponent_list { get; set; }
}

class User
{
    public int ID { get; set; }
    public string user_email { get; set; }
    public string user_pass { get; set; }
    public string salt { get; set; }
    public string user_name { get; set; }
    public string user_surname { get; set; }
    public string user_nicename { get; set; }
    public string user_registered { get; set; }
    public string user_activation_key { get; set; }
    public string image_path { get; set; }
    public int p_team { get; set; }
    public int t_shirt_ID { get; set; }
    public int juggle_total { get; set; }
    public int juggle_last_session { get; set; }
    public int juggle_record { get; set; }
}

class Friendship
{
    public int id_user_from { get; set; }
    public int id_user_to { get; set; }
    public bool is_pending { get; set; }
}

class Player
{
    public int id_user { get; set; }
    public int num_juggle { get; set; }
    public bool is_pending { get; set; }
}

class Battle
{
    public int ID { get; set; }
    public bool completata { get; set; }
    public int create_by { get; set; }
    public int winner { get; set; }
    public bool is_royal { get; set; }
    public int id_stadium { get; set; }
    public List<Player> utenti { get; set; } = new();
}

class Item
{
    public int ID { get; set; }
    public string image_path { get; set; }
    public string name { get; set; }
    public string team_name { get; set; }
}

class Seed
{
    public List<Item> appStadiums { get; set; }
    public List<Item> appTshirt { get; set; }
    public List<Item> appTeams { get; set; }
}

class State
{
    public int LastUserID { get; set; }
    public int LastBattleID { get; set; }
    public List<User> Users { get; set; } = new();
    public List<Friendship> Friends { get; set; } = new();
    public List<Battle> Battles { get; set; } = new();
}

/// <summary>The server's state, one request at a time, written to its file after each.</summary>
class Store(string path, JsonSerializerOptions json)
{
    readonly State state = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), json) : new State();

    public object Run(Func<State, object> handler)
    {
        lock (state)
        {
            var reply = handler(state);
            File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(state, json));
            File.Move(path + ".tmp", path, true);
            return reply;
        }
    }
}
