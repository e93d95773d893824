// The netHub library's example: it does FendaTo's part with the library. It starts the main link to
// the control server and the notify link to UnityWinNotify, sends each line typed on standard input
// as a comment, and ends when the notify link receives CloseSpider.
// Arguments: <control server url> <studio id> <token> <UnityWinNotify url>
using FendaTo.Spider.entity;
using FendaTo.Spider.netHub;

string version = typeof(Program).Assembly.GetName().Version.ToString();
ConnectManager.Instance.StartInit(args[0], args[1], args[2], version);
ConnectManagerNofity.Instance.StartInit(args[3]);

string line;
while ((line = Console.ReadLine()) != null)
{
    // 与 ProxyController 发弹幕相同：type、nickname、content，getSubtitle 再加上工作室的值
    ConnectManager.Instance.send(SocketMessage.getSubtitle(new Dictionary<string, object>
    {
        { "type", ((int)Live.unknow).ToString() },
        { "nickname", Environment.UserName },
        { "content", line }
    }), true);
}
// Only CloseSpider ends the example, as it ends the spider.
Thread.Sleep(Timeout.Infinite);
