// Part of the stand-in for the control server of the live-streaming studio: the studio's main socket
// (/studio) and the hub through which the rest of the server reaches the studios' sockets.
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// The studio's main socket. A studio connects with ?unionid= of a signed-in user (a cloud machine with
/// none) and is greeted with the "Opened" status; user.mainRelation registers the socket for a studio
/// with the user's token.
/// The socket answers user.ping (status "10" while the studio's spider is bound, "11" when not), keeps
/// the live state of studio.callbackNotice, answers the host's inserts (interact.direct / interact.ask)
/// as sendResponse comments, and passes on what happens elsewhere: the spider's comments
/// (sendContent, gameData), its binding and loss (noticeMain), cloud-live takeovers (studioStart,
/// studioEnd) and the end of a realtime stream (studioStreamStop).
/// </summary>
public class MainSocket
{
    /// <summary>The interact_type of a viewer's comment; "30" asks for an on-demand scene.</summary>
    private const string VIEWER_COMMENT = "10";
    private const string ONDEMAND_REQUEST = "30";
    private const string SYSTEM_NOTICE = "99";

    /// <summary>noticeMain codes: the spider's link of the studio is lost / bound.</summary>
    private const string SPIDER_LOST = "10001";
    private const string SPIDER_BOUND = "10002";

    /// <summary>The kinds of comment the comments table keeps.</summary>
    private static readonly string[] KINDS = { "chat", "gift", "member", "like" };

    /// <summary>
    /// One connected studio: its link, and once registered, its user and studio.
    /// </summary>
    private class Client
    {
        public Link Link;
        public JsonObject User;
        public string StudioId = "";
    }

    private readonly Store store;
    private readonly SpiderSocket spiders;
    private readonly List<Client> clients = new List<Client>();

    public MainSocket(Store store, SpiderSocket spiders)
    {
        this.store = store;
        this.spiders = spiders;
        spiders.Bound += (studioId, token) => SpiderNotice(studioId, token, SPIDER_BOUND);
        spiders.Lost += (studioId, token) => SpiderNotice(studioId, token, SPIDER_LOST);
        spiders.Comment += SpiderComment;
    }

    /// <summary>
    /// Maps the sockets and calls of the live part of the server: the studio's main socket, the
    /// realtime stream (its calls and its presenter socket), the cloud machines and the speech socket.
    /// </summary>
    public static void Map(WebApplication app, Api api, SpiderSocket spiders)
    {
        var hub = new MainSocket(api.Store, spiders);
        app.Map("/studio", hub.Accept);
        app.Map("/realtime", new RealtimeSocket(api.Store, hub).Accept);
        app.Map("/xunfei", XunfeiSocket.Accept);
        RealtimeApi.Map(api, hub);
        CloudApi.Map(api, hub);
    }

    public async Task Accept(HttpContext context)
    {
        if (!context.WebSockets.IsWebSocketRequest)
        {
            context.Response.StatusCode = StatusCodes.Status400BadRequest;
            return;
        }
        string unionid = context.Request.Query["unionid"].ToString();
        bool known;
        lock (store.Gate)
        {
            // A cloud machine has no unionid: its socket belongs to the user of the token that
            // user.mainRelation sends.
            known = unionid == "" || store.Where("users", "unionid", unionid).Any();
        }
        if (!known)
        {
            SpiderSocket.Log($"studio refused: unknown unionid={unionid}");
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var client = new Client { Link = new Link(socket) };
        lock (clients)
        {
            clients.Add(client);
        }
        SpiderSocket.Log($"studio connected unionid={unionid}");
        client.Link.Post(Frame("system.success", "", new JsonObject { ["status"] = "Opened" }));
        string text;
        while ((text = await client.Link.Receive()) != null)
        {
            JsonObject message;
            try
            {
                message = JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                message = null;
            }
            if (message == null)
            {
                SpiderSocket.Log($"studio frame ignored: {text}");
                continue;
            }
            Handle(client, message);
        }
        lock (clients)
        {
            clients.Remove(client);
        }
        SpiderSocket.Log($"studio disconnected studio={client.StudioId}");
    }

    private void Handle(Client client, JsonObject message)
    {
        string cmd = Store.Text(message, "cmd");
        JsonObject data = message["data"] as JsonObject;
        switch (cmd)
        {
            case "user.mainRelation":
                Register(client, data);
                break;
            case "user.ping":
                // 爬虫在线: the spider of this studio is bound with the same token.
                string status = spiders.IsBound(Store.Text(data, "studio_id"), Store.Text(data, "token")) ? "10" : "11";
                client.Link.Post(Frame("user.ping", "", new JsonObject { ["status"] = status }));
                break;
            case "studio.callbackNotice":
                Notice(client, data);
                break;
            case "interact.direct":
            case "interact.ask":
                Insert(client, data, cmd == "interact.ask");
                break;
            default:
                SpiderSocket.Log($"studio {cmd} ignored");
                break;
        }
    }

    /// <summary>
    /// user.mainRelation: the socket now belongs to the token's user and to the studio ("0" = none
    /// yet); a studio of another user is refused.
    /// </summary>
    private void Register(Client client, JsonObject data)
    {
        string studioId = Store.Text(data, "studio_id");
        lock (store.Gate)
        {
            JsonObject user = UserOf(data);
            if (user == null || !Allowed(user, studioId))
            {
                SpiderSocket.Log($"studio mainRelation refused studio={studioId}");
                client.Link.Post(Error("mainRelation", user == null ? "登录已失效，请重新登录" : "直播间不存在"));
                return;
            }
            client.User = user;
            client.StudioId = studioId;
        }
        SpiderSocket.Log($"studio mainRelation studio={studioId} user={Store.Text(client.User, "name")}");
        client.Link.Post(Frame("system.success", "mainRelation", new JsonObject { ["studio_id"] = studioId }));
    }

    /// <summary>
    /// studio.callbackNotice: "start" / "end" keep whether the studio is live (field living "1"/"0"
    /// of the studio); "response" marks the comment whose reply the presenter has taken up.
    /// </summary>
    private void Notice(Client client, JsonObject data)
    {
        string studioId = Store.Text(data, "studio_id");
        string action = Store.Text(data, "action");
        lock (store.Gate)
        {
            JsonObject user = UserOf(data);
            if (user == null || !Allowed(user, studioId))
            {
                client.Link.Post(Error("callbackNotice", "直播间不存在"));
                return;
            }
            JsonObject studio = store.Find("studios", studioId);
            if ((action == "start" || action == "end") && studio != null)
            {
                studio["living"] = action == "start" ? "1" : "0";
            }
            else if (action == "response")
            {
                JsonObject comment = Comment(studioId, Store.Text(data, "id"));
                if (comment != null)
                {
                    comment["answered"] = true;
                }
            }
            store.Save();
        }
        SpiderSocket.Log($"studio callbackNotice studio={studioId} action={action} id={Store.Text(data, "id")}");
    }

    /// <summary>
    /// The host's insert: answered as a comment (sendResponse) to the studio's sockets. Direct text
    /// is spoken as it is; a question is answered with the line of the studio's script that shares
    /// the most words with it. With interact_id the insert is the reply to that comment.
    /// </summary>
    private void Insert(Client client, JsonObject data, bool ask)
    {
        string studioId = Store.Text(data, "studio_id");
        string content = Store.Text(data, "content");
        JsonObject answer;
        string userId;
        lock (store.Gate)
        {
            JsonObject user = UserOf(data);
            if (user == null || !Allowed(user, studioId))
            {
                client.Link.Post(Error("sendResponse", "直播间不存在"));
                return;
            }
            userId = Store.Text(user, "id");
            string reply = ask ? Answer(studioId, content) : content;
            JsonObject comment = Comment(studioId, Store.Text(data, "interact_id"));
            answer = new JsonObject
            {
                ["studio_id"] = studioId,
                ["interact_type"] = Store.Text(data, "type"),
                ["page_id"] = "",
                ["id"] = comment != null ? Store.Text(comment, "id") : store.NewId(),
                ["nickname"] = comment != null ? Store.Text(comment, "nickname") : Store.Text(user, "name"),
                ["content"] = comment != null ? Store.Text(comment, "content") : content,
                ["reply"] = reply
            };
            if (comment != null)
            {
                comment["reply"] = reply;
            }
            store.Save();
        }
        SpiderSocket.Log($"studio {(ask ? "interact.ask" : "interact.direct")} studio={studioId} id={answer["id"]} reply={answer["reply"]}");
        JsonObject frame = Frame("system.success", "sendResponse", answer);
        List<Link> links = Links(studioId, userId);
        if (!links.Contains(client.Link))
        {
            links.Add(client.Link);
        }
        links.ForEach(link => link.Post(frame));
    }

    /// <summary>
    /// A comment of the studio's spider: kept in the comments table and sent with its kind to the
    /// studio's sockets (sendContent); a comment naming the keyword of an on-demand page asks for that
    /// page, and "a" or "b" while a QA PK runs is also a PK answer (gameData).
    /// </summary>
    private void SpiderComment(string studioId, string token, JsonObject data)
    {
        JsonObject comment;
        string userId;
        string pageId = "";
        bool pkAnswer;
        lock (store.Gate)
        {
            JsonObject user = store.Where("users", "token", token).FirstOrDefault();
            if (user == null || !Allowed(user, studioId))
            {
                SpiderSocket.Log($"spider comment dropped: studio={studioId} is not the token's");
                return;
            }
            userId = Store.Text(user, "id");
            string kind = Store.Text(data, "type");
            comment = store.Add("comments", new JsonObject
            {
                ["id"] = store.NewId(),
                ["studio_id"] = studioId,
                ["type"] = KINDS.Contains(kind) ? kind : "chat",
                ["nickname"] = Store.Text(data, "nickname"),
                ["content"] = Store.Text(data, "content"),
                ["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            });
            bool chat = Store.Text(comment, "type") == "chat";
            string content = Store.Text(comment, "content");
            if (chat)
            {
                JsonObject ondemand = store.Where("ondemand", "studio_id", studioId).FirstOrDefault(row => Names(content, Store.Text(row, "keyword")));
                pageId = Store.Text(ondemand, "page_id");
            }
            pkAnswer = chat && (Option(content) != "") && PkRunning(studioId);
            store.Save();
        }
        JsonObject message = Frame("system.success", "sendContent", new JsonObject
        {
            ["studio_id"] = studioId,
            ["interact_type"] = pageId != "" ? ONDEMAND_REQUEST : VIEWER_COMMENT,
            ["page_id"] = pageId,
            ["id"] = Store.Text(comment, "id"),
            ["nickname"] = Store.Text(comment, "nickname"),
            ["content"] = Store.Text(comment, "content"),
            ["reply"] = "",
            ["type"] = Store.Text(comment, "type")
        });
        JsonObject game = Frame("system.success", "gameData", new JsonObject
        {
            ["options"] = Option(Store.Text(comment, "content")),
            ["headimg"] = "",
            ["nickname"] = Store.Text(comment, "nickname")
        });
        foreach (Link link in Links(studioId, userId))
        {
            link.Post(message);
            if (pkAnswer)
            {
                link.Post(game);
            }
        }
    }

    /// <summary>The spider of the studio was bound or lost: noticeMain to the studio's sockets.</summary>
    private void SpiderNotice(string studioId, string token, string code)
    {
        string userId;
        lock (store.Gate)
        {
            userId = Store.Text(store.Where("users", "token", token).FirstOrDefault(), "id");
        }
        if (userId == "")
        {
            return;
        }
        JsonObject frame = Frame("system.success", "noticeMain", new JsonObject
        {
            ["studio_id"] = studioId,
            ["interact_type"] = SYSTEM_NOTICE,
            ["code"] = code
        });
        Links(studioId, userId).ForEach(link => link.Post(frame));
    }

    /// <summary>Sends the frame to the sockets registered for that studio by that user.</summary>
    public void SendToStudio(string studioId, string userId, JsonObject frame)
    {
        Links(studioId, userId).ForEach(link => link.Post(frame));
    }

    /// <summary>Sends the frame to every registered socket of that user.</summary>
    public void SendToUser(string userId, JsonObject frame)
    {
        List<Link> links;
        lock (clients)
        {
            links = clients.Where(c => c.User != null && Store.Text(c.User, "id") == userId).Select(c => c.Link).ToList();
        }
        links.ForEach(link => link.Post(frame));
    }

    /// <summary>A frame of the main socket: {cmd, method, data}.</summary>
    public static JsonObject Frame(string cmd, string method, JsonObject data)
    {
        return new JsonObject { ["cmd"] = cmd, ["method"] = method, ["data"] = data };
    }

    private static JsonObject Error(string method, string message)
    {
        return new JsonObject { ["cmd"] = "system.error", ["method"] = method, ["message"] = message };
    }

    private List<Link> Links(string studioId, string userId)
    {
        lock (clients)
        {
            return clients.Where(c => c.User != null && c.StudioId == studioId && Store.Text(c.User, "id") == userId).Select(c => c.Link).ToList();
        }
    }

    /// <summary>The user of the frame's token, or null. Called under the store's lock.</summary>
    private JsonObject UserOf(JsonObject data)
    {
        string token = Store.Text(data, "token");
        return token == "" ? null : store.Where("users", "token", token).FirstOrDefault();
    }

    /// <summary>
    /// Whether the user may act for that studio: any id the store does not hold as a studio (e.g. "0"
    /// before one is opened), or a studio of the user's own.
    /// </summary>
    private bool Allowed(JsonObject user, string studioId)
    {
        JsonObject studio = store.Find("studios", studioId);
        return studio == null || Store.Text(studio, "user_id") == Store.Text(user, "id");
    }

    private JsonObject Comment(string studioId, string id)
    {
        return id == "" ? null : store.Where("comments", "id", id).FirstOrDefault(row => Store.Text(row, "studio_id") == studioId);
    }

    /// <summary>Whether the comment names one of the keywords (separated by commas or spaces).</summary>
    private static bool Names(string content, string keywords)
    {
        return keywords.Split(new[] { ',', '，', ' ', '、' }, StringSplitOptions.RemoveEmptyEntries).Any(word => content.Contains(word.Trim()));
    }

    /// <summary>The side a comment picks in a QA PK ("a" or "b"), "" for any other comment.</summary>
    private static string Option(string content)
    {
        string option = content.Trim().ToLowerInvariant();
        return option == "a" || option == "b" ? option : "";
    }

    /// <summary>A QA PK runs while the studio is live and has a QA-PK unit (unit_type "13").</summary>
    private bool PkRunning(string studioId)
    {
        JsonObject studio = store.Find("studios", studioId);
        return Store.Text(studio, "living") == "1" && store.Where("units", "studio_id", studioId).Any(unit => Store.Text(unit, "unit_type") == "13");
    }

    /// <summary>
    /// The line of the studio's script (its pages' content) that shares the most words with the
    /// question, "" when none does. A Chinese character counts as a word.
    /// </summary>
    private string Answer(string studioId, string question)
    {
        HashSet<string> asked = Words(question);
        string best = "";
        int bestScore = 0;
        foreach (JsonObject page in store.Where("pages", "studio_id", studioId))
        {
            foreach (string line in Store.Text(page, "content").Split(new[] { '\n', '。', '！', '？', '!', '?', ';', '；' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int score = Words(line).Count(asked.Contains);
                if (score > bestScore)
                {
                    best = line.Trim();
                    bestScore = score;
                }
            }
        }
        return best;
    }

    private static HashSet<string> Words(string text)
    {
        var words = new HashSet<string>();
        var word = new StringBuilder();
        foreach (char c in text.ToLowerInvariant() + " ")
        {
            bool chinese = c >= '\u4e00' && c <= '\u9fff';
            if (char.IsLetterOrDigit(c) && !chinese)
            {
                word.Append(c);
                continue;
            }
            if (word.Length > 0)
            {
                words.Add(word.ToString());
                word.Clear();
            }
            if (chinese)
            {
                words.Add(c.ToString());
            }
        }
        return words;
    }
}

/// <summary>
/// One websocket connection of the server: text frames in, frames out one at a time in the order
/// they were posted.
/// </summary>
public class Link
{
    private static readonly JsonSerializerOptions JSON = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private readonly WebSocket socket;
    private Task sending = Task.CompletedTask;

    /// <summary>True once the connection has ended without a close from the other side.</summary>
    public bool Aborted { get; private set; }

    public Link(WebSocket socket)
    {
        this.socket = socket;
    }

    /// <summary>The next text frame, or null when the connection has ended.</summary>
    public async Task<string> Receive()
    {
        var buffer = new byte[16384];
        using var text = new MemoryStream();
        try
        {
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await Post(null);
                    return null;
                }
                text.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
        {
            Aborted = true;
            return null;
        }
        return Encoding.UTF8.GetString(text.ToArray());
    }

    /// <summary>
    /// Queues the frame (as it is now) to be sent after the frames posted before it; null answers
    /// the other side's close.
    /// </summary>
    public Task Post(JsonNode frame)
    {
        byte[] bytes = frame == null ? null : Encoding.UTF8.GetBytes(frame.ToJsonString(JSON));
        lock (this)
        {
            sending = sending.ContinueWith(_ => Send(bytes)).Unwrap();
            return sending;
        }
    }

    private async Task Send(byte[] bytes)
    {
        try
        {
            if (bytes == null)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            else if (socket.State == WebSocketState.Open)
            {
                await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
        }
        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
        {
            // A link that went away is noticed by its receive loop.
        }
    }
}
