// Stand-in for the control server of the live-streaming studio (the backend that cannot be had here).
// It listens on 127.0.0.1 only; the port comes from the command line (default 8090).
// ws://127.0.0.1:<port>/spider is the link of the comment spider (netHub ConnectManager).

var port = args.Length > 0 ? args[0] : "8090";
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();
app.UseWebSockets();

var spiders = new SpiderSocket();
app.Map("/spider", spiders.Accept);

app.Run();
