// Part of the stand-in for the control server of the live-streaming studio: how its REST calls are
// answered. Each call is checked against the tokens the server issued (sign-in stands in for the real
// sign-in service), runs under the store's lock, and answers ResultData JSON:
// {"code":0,"message":"","data":...}. An unknown token gets code 401; a call whose callers send
// non-members away gets code 403 for a user who is not a member.
using System.Text.Json.Nodes;

public class Api
{
    public readonly Store Store;
    private readonly WebApplication app;

    public Api(WebApplication app, Store store)
    {
        this.app = app;
        Store = store;
        // 登录: a token and unionid for a user name, the same ones each time; a new user is not a member.
        Post("/internal/user/signIn", call =>
        {
            string name = call["name"];
            JsonObject user = Store.Where("users", "name", name).FirstOrDefault();
            if (user == null)
            {
                user = Store.Add("users", new JsonObject
                {
                    ["id"] = Store.NewId(),
                    ["name"] = name,
                    ["token"] = Guid.NewGuid().ToString("N"),
                    ["unionid"] = Guid.NewGuid().ToString("N"),
                    ["system_uuid"] = Guid.NewGuid().ToString(),
                    ["member"] = false
                });
            }
            return Reply.Ok(new JsonObject
            {
                ["token"] = Store.Text(user, "token"),
                ["unionid"] = Store.Text(user, "unionid"),
                ["system_uuid"] = Store.Text(user, "system_uuid")
            });
        }, signedIn: false);
        // Only for tests and tries: makes the user of that name a member.
        Post("/internal/test/makeMember", call =>
        {
            JsonObject user = Store.Where("users", "name", call["name"]).FirstOrDefault();
            if (user == null)
            {
                return Reply.Fail(404, "no such user");
            }
            user["member"] = true;
            return Reply.Ok();
        }, signedIn: false);
    }

    public void Get(string path, Func<Call, Reply> handler, bool member = false, bool signedIn = true)
    {
        app.MapGet(path, context => Answer(context, handler, member, signedIn));
    }

    public void Post(string path, Func<Call, Reply> handler, bool member = false, bool signedIn = true)
    {
        app.MapPost(path, context => Answer(context, handler, member, signedIn));
    }

    private async Task Answer(HttpContext context, Func<Call, Reply> handler, bool member, bool signedIn)
    {
        IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : null;
        Reply reply;
        lock (Store.Gate)
        {
            Call call = new Call(context, Store, form);
            if (signedIn && call.User == null)
            {
                reply = Reply.Fail(401, "登录已失效，请重新登录");
            }
            else if (member && call.User["member"]?.GetValue<bool>() != true)
            {
                reply = Reply.Fail(403, "您还不是会员");
            }
            else
            {
                reply = handler(call);
            }
            if (context.Request.Method == "POST")
            {
                Store.Save();
            }
        }
        SpiderSocket.Log($"{context.Request.Method} {context.Request.Path} code={reply.Code}");
        await context.Response.WriteAsJsonAsync(reply.Body);
    }
}

/// <summary>
/// One REST call: its fields (query or form), its files, the signed-in user.
/// </summary>
public class Call
{
    public readonly HttpContext Http;
    public readonly Store Store;
    public readonly JsonObject User;
    private readonly IFormCollection form;

    public Call(HttpContext http, Store store, IFormCollection form)
    {
        Http = http;
        Store = store;
        this.form = form;
        string token = http.Request.Headers["Token"].ToString();
        User = token == "" ? null : store.Where("users", "token", token).FirstOrDefault();
    }

    /// <summary>A field of the form or of the query string, "" when it was not sent.</summary>
    public string this[string name]
    {
        get
        {
            if (form != null && form.ContainsKey(name))
            {
                return form[name].ToString();
            }
            return Http.Request.Query[name].ToString();
        }
    }

    /// <summary>
    /// The studio of that id when the user may use it: a studio of the user's own, or a template
    /// that the call only reads (write false). Otherwise null, and refused holds the answer.
    /// </summary>
    public JsonObject Studio(string studioId, bool write, out Reply refused)
    {
        JsonObject studio = Store.Find("studios", studioId);
        bool template = Store.Text(studio, "template") == "true";
        if (studio != null && (template ? !write : Store.Text(studio, "user_id") == Store.Text(User, "id")))
        {
            refused = null;
            return studio;
        }
        refused = Reply.Fail(404, "直播间不存在");
        return null;
    }

    /// <summary>The uploaded file of that form field, or null.</summary>
    public IFormFile File(string name)
    {
        return form?.Files[name];
    }

    /// <summary>Keeps the bytes under FilesDir at that relative name and gives its url.</summary>
    public string SaveFile(string name, byte[] bytes)
    {
        string file = Path.Combine(Store.FilesDir, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        System.IO.File.WriteAllBytes(file, bytes);
        return Url(name);
    }

    /// <summary>The url under which a file of FilesDir is served; a file the store names but does not
    /// hold yet (seeded art, a rendered video) is its blank placeholder.</summary>
    public string Url(string name)
    {
        string file = Path.Combine(Store.FilesDir, name);
        if (!System.IO.File.Exists(file))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            System.IO.File.WriteAllBytes(file, Media.Placeholder(name));
        }
        return $"{Http.Request.Scheme}://{Http.Request.Host}/files/{name}";
    }
}

/// <summary>
/// The answer of a call: ResultData {code, message, data}, or a bare object where the callers read
/// one at the top level.
/// </summary>
public class Reply
{
    public int Code;
    public JsonNode Body;

    public static Reply Ok(JsonNode data = null)
    {
        return new Reply { Code = 0, Body = new JsonObject { ["code"] = 0, ["message"] = "", ["data"] = data } };
    }

    public static Reply Fail(int code, string message)
    {
        return new Reply { Code = code, Body = new JsonObject { ["code"] = code, ["message"] = message } };
    }

    public static Reply Bare(JsonObject body)
    {
        return new Reply { Code = 0, Body = body };
    }
}
