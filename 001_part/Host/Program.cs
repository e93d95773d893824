// Does Unity's part for the studio: it creates the start-up objects that the studio's scene holds,
// then runs the player loop of the engine stand-in on this console (see README for the input lines).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;

CommonConfig config = CommonConfig.Load();
// Sign-in is a service outside the studio: with no token kept, sign in as the user of the settings
// and keep what the sign-in gives, as the real sign-in would.
if (PlayerPrefs.GetString("token") == "")
{
    var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "name", config.USER_NAME } });
    string text = new HttpClient().PostAsync(config.API_HOST + "/internal/user/signIn", form).Result.Content.ReadAsStringAsync().Result;
    JsonNode user = JsonNode.Parse(text)["data"];
    foreach (string key in new[] { "token", "unionid", "system_uuid" })
    {
        PlayerPrefs.SetString(key, user[key].ToString());
    }
}

AppStart appStart = new GameObject("AppStart").AddComponent<AppStart>();
appStart.AppConfig = config;
new GameObject("PromiseEvent").AddComponent<PromiseEvent>();
// The edit lock of the canvas: an inactive Mask under the front canvas's background.
GameObject mask = new GameObject("Mask");
mask.transform.SetParent(GameObject.Find("Front_Canvas/BackGround").transform, false);
mask.SetActive(false);
new GameObject("UICanvasManagerInit").AddComponent<UICanvasManagerInit>();
new GameObject("SetWindowText").AddComponent<SetWindowText>();

StandInPlayer.Run(Console.In);
