using System.Collections.Generic;

/// <summary>
/// The virtual sound card, through the UnityWinNotify helper: it asks whether the card is the
/// default output and switches the output to it or back. isVAudioOn follows the helper's answers.
/// </summary>
public static class RegisterVSC
{
    public static bool isVAudioOn;

    /// <summary>
    /// The answer comes back a moment later into isVAudioOn.
    /// </summary>
    public static void QueryVCardStatus()
    {
        ConnectManager.Instance.send(SocketMessage.getQueryVCardStatus(), reply =>
        {
            isVAudioOn = IsSuccess(reply);
            CommonUtil.LogInfo("QueryVCardStatus:" + isVAudioOn);
        });
    }

    /// <summary>
    /// With stopping, the switch comes from the end of a live show rather than from the user.
    /// </summary>
    public static void SwitchAudio(bool on, bool stopping)
    {
        CommonUtil.LogInfo("SwitchAudio on:" + on + ",stopping:" + stopping);
        ConnectManager.Instance.send(SocketMessage.getSwitchAudio(on), reply =>
        {
            if (IsSuccess(reply))
            {
                isVAudioOn = on;
            }
        });
    }

    private static bool IsSuccess(Dictionary<string, string> reply)
    {
        return reply != null && reply.TryGetValue("success", out string success) && bool.Parse(success);
    }
}
