using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Textures downloaded once per url and kept.
/// </summary>
public class NetTextureManager : Singleton<NetTextureManager>
{
    private readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    public void Get(string url, Action<Texture2D> callback)
    {
        if (textures.TryGetValue(url, out Texture2D texture))
        {
            callback(texture);
            return;
        }
        CoroutineHelper.Instance.StartCoroutine(Download(url, callback));
    }

    private IEnumerator Download(string url, Action<Texture2D> callback)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("NetTextureManager " + url + ": " + request.error);
                yield break;
            }
            textures[url] = DownloadHandlerTexture.GetContent(request);
        }
        callback(textures[url]);
    }
}
