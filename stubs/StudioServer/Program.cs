// Stand-in for the control server of the live-streaming studio (the backend that cannot be had here).
// It listens on 127.0.0.1 only. Arguments: the port (default 8090) and the store file (default
// store.json beside the program; a new store starts from seed.json).
// REST calls under /internal/... (Api.cs and the *Api.cs files), files under /files/..., and the
// websockets: /spider for the comment spider (netHub ConnectManager), /studio for the studio's main
// socket, /realtime for the realtime presenter and /xunfei for speech (MainSocket.cs and its neighbours).

var port = args.Length > 0 ? args[0] : "8090";
var storePath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "store.json");
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
// The studio uploads files of up to 150 MB (LocalDialog.MAX_UPLOAD_SIZE), with their form around them.
long uploadLimit = 151L * 1024 * 1024;
builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = uploadLimit);
builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(options => options.MultipartBodyLengthLimit = uploadLimit);
var app = builder.Build();
app.UseWebSockets();

var store = new Store(storePath);
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(store.FilesDir),
    RequestPath = "/files",
    ServeUnknownFileTypes = true
});
var api = new Api(app, store);
StudioApi.Map(api);
UnitApi.Map(api);
VoiceApi.Map(api);

var spiders = new SpiderSocket(store);
app.Map("/spider", spiders.Accept);
MainSocket.Map(app, api, spiders);

app.Run();
