using System;
using System.Collections.Generic;
using System.Reflection;
using Proyecto26;
using UnityEngine;

/// <summary>
/// The studio API: studios, scenes, voices and on-demand settings. Every call goes to
/// CommonUtil.API_HOST with the Token header; reads are GET with query fields, writes are POST
/// forms. Unless a method says otherwise, the callback gets the response and a failed request is
/// only logged.
/// </summary>
public static class StudioSrv
{
    /// <summary>
    /// Client-side cache of studio statuses (studio id to status), filled and read by the room.
    /// </summary>
    public static Dictionary<string, string> studioStatus = new Dictionary<string, string>();

    /// <summary>
    /// The studio's settings (ResultData&lt;RoomData&gt;). A polling call (every 5 seconds while a
    /// video is generated) gives up after 5 seconds, so polls do not pile up; the next poll asks
    /// again.
    /// </summary>
    public static void studioInfo(string studioId, Action<ResponseHelper> cb, bool polling = false)
    {
        RequestHelper req = get("/internal/studio/studioInfo", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        });
        if (polling)
        {
            req.Timeout = 5;
        }
        send("StudioSrv.studioInfo", req, cb);
    }

    /// <summary>
    /// The script tips (ResultData&lt;TipsData&gt;).
    /// </summary>
    public static void studioTips(Action<ResponseHelper> cb)
    {
        send("StudioSrv.studioTips", get("/internal/studio/studioTips", null), cb);
    }

    /// <summary>
    /// Checks the studio's scripts for sensitive words (ResultData&lt;string&gt;: "" when clean).
    /// </summary>
    public static void ContentAudit(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.ContentAudit", post("/internal/studio/contentAudit", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// Saves a scene's script. The callback gets the response text, or null when the request
    /// fails, which the caller shows as a network error.
    /// </summary>
    public static void saveSenceScript(string studioId, string pageId, string content, string textType, Action<string> cb)
    {
        RequestHelper req = post("/internal/studio/saveSenceScript", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId },
            { "content", content },
            { "text_type", textType }
        });
        RestClient.Request(req).Then(response =>
        {
            cb(response.Text);
        }).Catch(err =>
        {
            CommonUtil.LogError("StudioSrv.saveSenceScript: " + err.Message);
            // Only a failed request is handed on; an error thrown by the callback is just logged.
            if (err is RequestException)
            {
                cb(null);
            }
        });
    }

    /// <summary>
    /// Sets the studio's status. The callback also runs when the request fails, with the failed
    /// response, so the caller sees a status code other than 200.
    /// </summary>
    public static void updateStudioStatus(string studioId, string status, Action<ResponseHelper> cb)
    {
        RequestHelper req = post("/internal/studio/updateStudioStatus", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "status", status }
        });
        RestClient.Request(req).Then(response =>
        {
            cb(response);
        }).Catch(err =>
        {
            CommonUtil.LogError("StudioSrv.updateStudioStatus: " + err.Message);
            if (err is RequestException)
            {
                cb(new ResponseHelper(req.Request));
            }
        });
    }

    /// <summary>
    /// The studio's lip-sync videos. fail runs when the request fails.
    /// </summary>
    public static void getLipSyncVideo(string studioId, Action<ResponseHelper> ok, Action fail)
    {
        RequestHelper req = get("/internal/voice/lipSyncVideo", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        });
        RestClient.Request(req).Then(response =>
        {
            ok(response);
        }).Catch(err =>
        {
            CommonUtil.LogError("StudioSrv.getLipSyncVideo: " + err.Message);
            if (err is RequestException)
            {
                fail();
            }
        });
    }

    /// <summary>
    /// Tells the server which scene is on air. The answer is only logged.
    /// </summary>
    public static void notifyLivingScene(string studioId, string sceneId)
    {
        send("StudioSrv.notifyLivingScene", post("/internal/studio/notifyLivingScene", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", sceneId }
        }), response =>
        {
            CommonUtil.LogInfo("StudioSrv.notifyLivingScene: " + response.Text);
        });
    }

    /// <summary>
    /// The studio's materials to download (ResultData&lt;MaterialData[]&gt;).
    /// </summary>
    public static void studioMaterialList(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.studioMaterialList", get("/internal/studio/studioMaterialList", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// The voice languages (ResultData&lt;LanguageData[]&gt;).
    /// </summary>
    public static void getLanguageList(Action<ResponseHelper> cb)
    {
        send("StudioSrv.getLanguageList", get("/internal/voice/languageList", null), cb);
    }

    /// <summary>
    /// Updates a studio. Only the string fields that are set are sent (the id and the changed
    /// fields), so the server keeps the others.
    /// </summary>
    public static void updateStudio(RoomData body, Action<ResponseHelper> cb)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        foreach (FieldInfo field in typeof(RoomData).GetFields())
        {
            string value = field.GetValue(body) as string;
            if (!string.IsNullOrEmpty(value))
            {
                form.Add(field.Name, value);
            }
        }
        send("StudioSrv.updateStudio", post("/internal/studio/updateStudio", form), cb);
    }

    /// <summary>
    /// The generated voices of a page, or of every page when pageId is "" (ResultData&lt;VoiceData[]&gt;).
    /// </summary>
    public static void studioVoiceList(string studioId, string pageId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.studioVoiceList", get("/internal/voice/studioVoiceList", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId }
        }), cb);
    }

    /// <summary>
    /// Records the start or end of a live ("start" / "end").
    /// </summary>
    public static void liveSERecord(string studioId, string action, Action<ResponseHelper> cb)
    {
        send("StudioSrv.liveSERecord", post("/internal/studio/liveSERecord", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "action", action }
        }), cb);
    }

    /// <summary>
    /// The uploaded script voices of a page (ResultData&lt;ScriptVoiceData[]&gt;).
    /// </summary>
    public static void genScriptVoiceList(string studioId, string pageId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.genScriptVoiceList", get("/internal/voice/scriptVoiceList", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId }
        }), cb);
    }

    /// <summary>
    /// Deletes an uploaded script voice.
    /// </summary>
    public static void delScriptVoice(string studioId, string voiceId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.delScriptVoice", post("/internal/voice/delScriptVoice", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "id", voiceId }
        }), cb);
    }

    /// <summary>
    /// Moves an uploaded script voice up in its page's order.
    /// </summary>
    public static void orderScriptVoice(string studioId, string pageId, string voiceId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.orderScriptVoice", post("/internal/voice/orderScriptVoice", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId },
            { "id", voiceId }
        }), cb);
    }

    /// <summary>
    /// The progress of the studio's video generation (ResultData&lt;VideoCreateData&gt;).
    /// </summary>
    public static void genProgressLoading(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.genProgressLoading", get("/internal/studio/genProgress", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// The system default parameters (ResultData&lt;DefaultParamsListData&gt;).
    /// </summary>
    public static void getSystemDefaultDataList(Action<ResponseHelper> cb)
    {
        send("StudioSrv.getSystemDefaultDataList", get("/internal/studio/systemDefaultDataList", null), cb);
    }

    /// <summary>
    /// The dialogue wake word of the current studio (ResultData&lt;DialogueArousalWordData&gt;);
    /// the room asks with an empty word and action, the wake-word view saves with action "save".
    /// </summary>
    public static void dialogueArousalWord(string word, string action, Action<ResponseHelper> cb)
    {
        send("StudioSrv.dialogueArousalWord", get("/internal/studio/dialogueArousalWord", new Dictionary<string, string>
        {
            { "studio_id", PlayerPrefs.GetString("studio_id") },
            { "word", word },
            { "action", action }
        }), cb);
    }

    /// <summary>
    /// The on-demand settings of a scene (ResultData&lt;OnDemandData&gt;).
    /// </summary>
    public static void getOnDemandSceneConfig(string studioId, string pageId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.getOnDemandSceneConfig", get("/internal/studio/onDemandSceneConfig", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId }
        }), cb);
    }

    /// <summary>
    /// The units of one page (ResultData&lt;UnitData[]&gt;).
    /// </summary>
    public static void pageUnitList(string studioId, string pageId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.pageUnitList", get("/internal/studio/pageUnitList", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "page_id", pageId }
        }), cb);
    }

    /// <summary>
    /// The realtime presenter socket url and session (ResultData&lt;LiveStreamWssData&gt;).
    /// </summary>
    public static void getLiveStreamWssInfo(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.getLiveStreamWssInfo", get("/internal/studio/liveStreamWssInfo", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// The studio's stream status, parsed; status "2" means the realtime stream is lost.
    /// </summary>
    public static void studioStreamStatus(string studioId, Action<ResultData<StreamStatusData>> cb)
    {
        send("StudioSrv.studioStreamStatus", get("/internal/studio/studioStreamStatus", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), response =>
        {
            cb(JsonUtility.FromJson<ResultData<StreamStatusData>>(response.Text));
        });
    }

    /// <summary>
    /// The comment groups (ResultData&lt;CommentGroupListData&gt;).
    /// </summary>
    public static void getCommentGroupList(Action<ResponseHelper> cb)
    {
        send("StudioSrv.getCommentGroupList", get("/internal/studio/commentGroupList", null), cb);
    }

    /// <summary>
    /// The studio's random script rules (ResultData&lt;RandomScriptData&gt;).
    /// </summary>
    public static void getRandRule(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.getRandRule", get("/internal/studio/randRule", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// Triggers a random script of an interaction type.
    /// </summary>
    public static void triggerRand(string studioId, string interactType, Action<ResponseHelper> cb)
    {
        send("StudioSrv.triggerRand", post("/internal/studio/triggerRand", new Dictionary<string, string>
        {
            { "studio_id", studioId },
            { "interact_type", interactType }
        }), cb);
    }

    /// <summary>
    /// Creates an on-demand scene page (ResultData&lt;SceneData&gt;).
    /// </summary>
    public static void createOnDemandScene(string studioId, Action<ResponseHelper> cb)
    {
        send("StudioSrv.createOnDemandScene", post("/internal/studio/createOnDemandScene", new Dictionary<string, string>
        {
            { "studio_id", studioId }
        }), cb);
    }

    /// <summary>
    /// Saves the on-demand settings of a scene.
    /// </summary>
    public static void addOnDemandScene(OnDemandData body, Action<ResponseHelper> cb)
    {
        send("StudioSrv.addOnDemandScene", post("/internal/studio/addOnDemandScene", new Dictionary<string, string>
        {
            { "studio_id", body.studio_id },
            { "page_id", body.page_id },
            { "title", body.title },
            { "keyword", body.keyword },
            { "oncmd", body.oncmd },
            { "oncmd_minute", body.oncmd_minute },
            { "oncmd_time", body.oncmd_time }
        }), cb);
    }

    /// <summary>
    /// A GET request to the API with the Token header; the fields go to the query string.
    /// </summary>
    internal static RequestHelper get(string path, Dictionary<string, string> param)
    {
        return new RequestHelper
        {
            Uri = CommonUtil.API_HOST + path,
            Method = "GET",
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            Params = param
        };
    }

    /// <summary>
    /// A POST request to the API with the Token header; the fields are sent as a form.
    /// </summary>
    internal static RequestHelper post(string path, Dictionary<string, string> form)
    {
        return new RequestHelper
        {
            Uri = CommonUtil.API_HOST + path,
            Method = "POST",
            Headers = new Dictionary<string, string> {
                { "Token", PlayerPrefs.GetString("token") }
            },
            SimpleForm = form
        };
    }

    /// <summary>
    /// Sends the request and hands the response to cb. A failed request, or an error thrown by
    /// cb, is logged under the name of the call. The other services send through it too.
    /// </summary>
    internal static void send(string name, RequestHelper req, Action<ResponseHelper> cb)
    {
        RestClient.Request(req).Then(response =>
        {
            cb(response);
        }).Catch(err =>
        {
            CommonUtil.LogError(name + ": " + err.Message);
        });
    }
}
