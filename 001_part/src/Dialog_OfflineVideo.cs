/*
 * Offers two ways to add a video unit to the current studio page: the local path uploads through
 * UnitSrv.uploadLocalVideo, and the cloud path uploads through MainContainer.startUploadMaterial
 * and also copies the file into a local material cache. Load wires the two options and the popup
 * wrapper after the base load. Each handler closes the popup, opens a file picker and, for .webm
 * files, polls an FFmpeg helper until it exits, rejecting anything not coded as vp8. It then reads
 * studio_id and page_id from PlayerPrefs and uploads. On code 0 it asks the server for a unit of
 * type "6" tied to the material, then positions it, loads it onto the canvas, stores and syncs it,
 * and records an add command.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using Proyecto26;
using System;
using System.IO;
using System.Threading.Tasks;

public class Dialog_OfflineVideo : Dialog_Base
{
    //初始化组件
    public override bool Load()
    {
        // Handlers are registered only when the base load succeeds, and a false result is passed
        // straight up.
        if (!base.Load())
        {
            return false;
        }

        SelfView.Query<VisualElement>("OfflineVideoPWMMCloud").First().RegisterCallback<ClickEvent>(widgetVoideClickHandle);
        SelfView.Query<VisualElement>("OfflineVideoPWMMLocal").First().RegisterCallback<ClickEvent>(widgetVideoLocalClick);
        SelfView.Query<VisualElement>("OfflineVideoPopupWrap").First().RegisterCallback<ClickEvent>(offlineVideoPopupClick);
        return true;
    }

    private void offlineVideoPopupClick(ClickEvent evt)
    {
        evt.StopPropagation();
        // Closes only when the clicked element itself has the tooltip "popup", so clicks on child
        // content inside the wrapper leave it open.
        if ((evt.target as VisualElement).tooltip == "popup")
        {
            MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/OfflineVideo", true);
        }
    }

    private async void widgetVideoLocalClick(ClickEvent evt)
    {
        // The popup is closed before the picker opens, so cancelling the picker leaves nothing
        // open.
        MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/OfflineVideo", true);
        string filename = LocalDialog.OpenVideoFile();

        // A null or empty name is treated as no file chosen.
        if (filename == null || filename == "") {
            return;
        }

        // Only .webm files get the codec check; if StartGetVideoInfo returns false, the check is
        // skipped and the upload goes ahead.
        if (filename.EndsWith(".webm"))
        {
            var ffmpeg = new FFMpegHelper();
            Debug.Log("widgetVoideClickHandle:" + filename);
            if (ffmpeg.StartGetVideoInfo(filename))
            {
                // Polls every 100 ms; awaiting keeps the UI running, and the loop ends only when
                // exited turns true, with no timeout.
                while (true)
                {
                    await Task.Delay(100);
                    if (ffmpeg.exited)
                    {
                        break;
                    }
                }
                VideoInfo info = ffmpeg.GetVideoInfo();
                if (info.vcodec != "vp8")
                {
                    Toast.ShowDialog("视频编码错误", "只支持VP8编码的Webm视频,请检查视频编码是否正确", false, null, null);
                    return;
                }
            }
        }

        int instanceId = 0;
        // PlayerPrefs.GetString returns an empty string for a missing key.
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");

        UnitSrv.uploadLocalVideo(studio_id, page_id, filename, response =>
        {
            Debug.Log("====== widgetVideoLocalClick: " + response.Text + " ======");
            var result = JsonUtility.FromJson<ResultData<MaterialData>>(response.Text);
            // A nonzero code ends the flow with no message.
            if (result.code == 0)
            {
                try
                {
                    UnitSrv.addStudioUnit(studio_id, "6", page_id, result.data.id, res =>
                    {
                        Debug.Log(res.Text);
                        var data = JsonUtility.FromJson<ResultData<UnitData>>(res.Text);
                        // The material id and url from the upload response are written into the
                        // returned unit's attr.
                        data.data.attr.mat_id = result.data.id;
                        data.data.attr.mat_url = result.data.url;

                        if (data.code == 0)
                        {
                            UnitData info = data.data;
                            info.name = "视频";
                            info.unit_type = "6";
                            info.studio_page_id = page_id;
                            info.studio_id = studio_id;
                            // Places the unit at the page's next hierarchy value, centred (0.5,
                            // 0.5), half the width and a fifth of the height, with all values as
                            // strings; mat_type "3" is set only in this path.
                            info.attr.hierarchy = UnitController.Instance.getNextHierarchy(page_id);
                            info.attr.x = "0.5";
                            info.attr.y = "0.5";
                            info.attr.width = "0.5";
                            info.attr.height = "0.2";
                            info.attr.mat_type = "3";
                            Debug.Log("unit:" + JsonUtility.ToJson(info));
                            // The order is: load the unit onto the canvas, store it with setUnit,
                            // sync its attributes, and then record it through CmdPool.Do as an add
                            // command.
                            instanceId = UICanvasManagerInit.Instance.LoadModuleData(info, true);
                            UnitSrv.setUnit(info, true);
                            UnitController.Instance.syncUnitAttr(info.id);
                            UnitCommand_Add cmdAdd = new UnitCommand_Add();
                            cmdAdd.RecordUnit(info);
                            UICanvasManagerInit.Instance.CmdPool.Do(cmdAdd);
                        }
                        else
                        {
                            Toast.ShowDialog("添加组件失败", data.message, false, null, null);
                        }
                    });
                }
                catch (Exception)
                {
                    Toast.ShowDialog("添加组件失败", "网络连接失败，请检查网络", false, null, null);
                }
            }
        });
    }

    private async void widgetVoideClickHandle(ClickEvent evt)
    {
        MBSingleton<UIManager>.Instance.CloseUI("UI/Uxml/OfflineVideo", true);
        string filename = LocalDialog.OpenVideoFile();

        if (filename == null || filename == "")
        {
            return;
        }

        // Files that fail CheckUploadSize get an error toast and are not uploaded.
        if (!LocalDialog.CheckUploadSize(filename))
        {
            Toast.ShowDialog("操作失败", "仅支持小于150M的文件上传", false, null, null);
            return;
        }

        if (filename.EndsWith(".webm"))
        {
            var ffmpeg = new FFMpegHelper();
            Debug.Log("widgetVoideClickHandle:" + filename);
            if (ffmpeg.StartGetVideoInfo(filename))
            {
                while (true)
                {
                    await Task.Delay(100);
                    if (ffmpeg.exited)
                    {
                        break;
                    }
                }
                VideoInfo info = ffmpeg.GetVideoInfo();
                if (info.vcodec != "vp8")
                {
                    Toast.ShowDialog("视频编码错误", "只支持VP8编码的Webm视频,请检查视频编码是否正确", false, null, null);
                    return;
                }
            }
        }

        int instanceId = 0;
        string studio_id = PlayerPrefs.GetString("studio_id");
        string page_id = PlayerPrefs.GetString("page_id");
        MainContainer.Instance.startUploadMaterial(studio_id, page_id, "6", "", filename, www =>
        {
            // A failed request is reported before the body is parsed.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Toast.ShowDialog("上传失败", "网络链接失败，请检查网络", false, null, null);
                return;
            }
            var result = JsonUtility.FromJson<ResultData<MaterialData>>(www.downloadHandler.text);
            if (result.code == 0)
            {
                string filepath = Application.persistentDataPath + "/materialcache/" + studio_id;
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }
                // The cache file is named by material id, with ".webm" appended when the returned
                // url contains ".webm" anywhere. For example, id 42 with url ".../a.webm" gives
                // materialcache/<studio_id>/42.webm, while any other url gives .../42 with no
                // extension.
                string cachepath = Application.persistentDataPath + "/materialcache/" + studio_id + "/" + result.data.id;
                if (result.data.url.IndexOf(".webm") != -1)
                {
                    cachepath += ".webm";
                }
                FileInfo f = new FileInfo(filename);
                FileInfo t = new FileInfo(cachepath);
                // FileInfo.CopyTo without an overwrite flag throws if the target exists, so an
                // older copy is deleted first.
                if (File.Exists(cachepath)) //如果存在则删除重新拷贝
                {
                    t.Delete();
                }

                f.CopyTo(cachepath);
                try
                {
                    try
                    {
                        // Same unit setup as the local path, except that mat_type is not set here.
                        UnitSrv.addStudioUnit(studio_id, "6", page_id, result.data.id, response =>
                        {
                            var data = JsonUtility.FromJson<ResultData<UnitData>>(response.Text);
                            data.data.attr.mat_id = result.data.id;
                            data.data.attr.mat_url = result.data.url;
                            if (data.code == 0)
                            {
                                UnitData info = data.data;
                                info.name = "视频";
                                info.unit_type = "6";
                                info.studio_page_id = page_id;
                                info.studio_id = studio_id;
                                info.attr.hierarchy = UnitController.Instance.getNextHierarchy(page_id);
                                info.attr.x = "0.5";
                                info.attr.y = "0.5";
                                info.attr.width = "0.5";
                                info.attr.height = "0.2";
                                Debug.Log("unit:" + JsonUtility.ToJson(info));
                                instanceId = UICanvasManagerInit.Instance.LoadModuleData(info, true);
                                UnitSrv.setUnit(info, true);
                                UnitController.Instance.syncUnitAttr(info.id);
                                UnitCommand_Add cmdAdd = new UnitCommand_Add();
                                cmdAdd.RecordUnit(info);
                                UICanvasManagerInit.Instance.CmdPool.Do(cmdAdd);
                            }
                            else
                            {
                                Toast.ShowDialog("添加组件失败", data.message, false, null, null);
                            }

                        });
                    }
                    catch (Exception)
                    {
                        Toast.ShowDialog("添加组件失败", "网络连接失败，请检查网络", false, null, null);
                    }
                }
                catch (Exception)
                {
                    Toast.ShowDialog("操作失败", "网络连接失败，请检查网络", false, null, null);
                }
            }
            else
            {
                // The server's message is shown when the upload returns a nonzero code.
                Toast.ShowDialog("提示", result.message, false, null, null);
            }
        });
    }
}
