using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Runs the app's download coroutines.
/// </summary>
public class CoroutineHelper : MBSingleton<CoroutineHelper>
{
    /// <summary>
    /// Loads each image from materialcache/{studio_id}/{mat_id} when it is there, else from its url,
    /// and calls back with its texture filled.
    /// </summary>
    public void DownLoadCourseImage(List<ImageData> images, Action<ImageData> callback)
    {
        foreach (ImageData image in images)
        {
            string cache = Path.Combine(Application.persistentDataPath, "materialcache", image.studio_id, image.mat_id);
            string url = File.Exists(cache) ? new Uri(cache).AbsoluteUri : image.url;
            StartCoroutine(DownloadTexture(url, texture =>
            {
                image.texture = texture;
                callback(image);
            }));
        }
    }

    /// <summary>
    /// Downloads a texture; a failure is logged and nothing is called back.
    /// </summary>
    public IEnumerator DownloadTexture(string url, Action<Texture2D> callback)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();
            if (request.result != UnityWebRequest.Result.Success)
            {
                CommonUtil.LogError("DownloadTexture " + url + ": " + request.error);
                yield break;
            }
            callback(DownloadHandlerTexture.GetContent(request));
        }
    }
}
