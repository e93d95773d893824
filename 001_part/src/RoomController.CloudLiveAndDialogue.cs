/*
 * Runs the room's live-start flow (cloud takeover or a direct studio start), the on-demand list
 * reset, the voice-dialogue controls and the build of the looping playlist. It also loads each
 * page's unit modules for realtime use and configures both OBS stream outputs when they connect.
 * Settings pass between these methods through PlayerPrefs keys such as studio_id, token,
 * studio_live_randomtype and dialogue_arousal_word. CloudStartLive writes studio_live_randomtype
 * as "2", and livingLoopModeInit later reads it, where only "3" shuffles the order. Results from
 * the network arrive in callbacks, so the flags and UI changes they set happen after the calling
 * method has returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Proyecto26;
using RSG;
using UnityEngine;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

public partial class RoomController:IDisposable
    {
        private static RoomController instance = null;
        private static readonly object obj = new object();
        
        /// <summary>
        /// Does nothing while OndemandPlaying is true, so a playing item keeps its row state.
        /// Otherwise it restores the idle look of the active row, if one exists, and then always
        /// shows top-bar button 0 and the RealtimeMask overlay.
        /// </summary>
        public void ondemandViewReset()
        {
            if (OndemandPlaying)
                return;
            // Matches an element named LiveMLLRMain that also has the active class. First() gives
            // null when no row is active, and in that case the list and tab switching below is
            // skipped.
            var curOndemandRow = rootView.Query<ScrollView>("LiveingLOnList")
                .First().Query<VisualElement>("LiveMLLRMain", "live-scene-row-active").First();
            if (curOndemandRow != null)
            {
                curOndemandRow.EnableInClassList("live-scene-row-active", false);
                // The mask, play and pause controls are siblings of the row, so they are looked up
                // under its parent rather than under the row.
                curOndemandRow.parent.Query("LiveMLLRMask").First().style.display = DisplayStyle.Flex;
                curOndemandRow.parent.Query("LiveMLLRPlay").First().style.display = DisplayStyle.Flex;
                curOndemandRow.parent.Query("LiveMLLRPause").First().style.display = DisplayStyle.None;
                var liveListScript = rootView.Query<ScrollView>("LiveingLScriptList").First();
                liveListScript.style.display = DisplayStyle.None;
                var onList = rootView.Query<ScrollView>("LiveingLOnList").First();
                onList.style.display = DisplayStyle.Flex;
                var liveTop = rootView.Query<VisualElement>("LiveingLTop").First();
                // Depends on child order in LiveingLTop: the first child is the mode tab and the
                // second is the script tab.
                var liveTopMode = liveTop.ElementAt(0);
                var liveTopScript = liveTop.ElementAt(1);
                liveTopMode.EnableInClassList("active",true);
                liveTopScript.EnableInClassList("active",false);
            }
            topBar.ShowBtn(0,true);
            rootView.Q<VisualElement>("RealtimeMask").style.display = DisplayStyle.Flex;
            CommonUtil.LogInfo("ondemandViewReset");
        }

        void CloudStartLive()
        {
            // A value of 1 means a takeover start. Any other value, including a missing key read
            // as 0, takes the direct path further down.
            int takeover_stream = PlayerPrefs.GetInt("takeover_stream");
            liveLoopDropdownInit();
            PlayerPrefs.SetInt("living", 1);
            PlayerPrefs.SetInt("video_preview", 0);
            PlayerPrefs.SetInt("export_video", 0);

            if (takeover_stream == 1)
            {
                // With no AI humans loaded, a takeover does nothing here and just returns.
                if (UnitSrv.AihumanDic.Count > 0)
                {
                    if (UnitSrv.getAihuman(UnitSrv.getUnit(SceneListController.Instance.AihumanId).attr.mat_id)
                            .realtime != "1")
                {
                    Debug.LogError("cloudstartlive error: human does not support realtime");
                    // The end notice is sent only while the websocket reports a connection. If
                    // there is none, the notice is skipped and the view still switches.
                    if(MainContainer.Instance.BestHttpWs.getWebSocket()){
                        WebsocketStruct webSocketStruct = new WebsocketStruct();
                        webSocketStruct.cmd = "studio.callbackNotice";
                        WebsocketStructData webSocketStructData = new WebsocketStructData();
                        webSocketStructData.studio_id = PlayerPrefs.GetString("studio_id");
                        webSocketStructData.action = "end";
                        webSocketStructData.token = PlayerPrefs.GetString("token");
                        webSocketStructData.status = "1";
                        webSocketStruct.data = webSocketStructData;
                        MainContainer.Instance.BestHttpWs.send(webSocketStruct);
                    }
                    
                    if (CommonUtil.CloudServerLive)
                    {
                        // Status "15" is reported to the cloud server only in cloud-server live
                        // mode.
                        CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "15",
                            (res) => { CommonUtil.LogInfo($"CloudServerLive.livingOpenStatus: {res.Text}"); });
                    }

                    PlayerPrefs.DeleteKey("takeover_studio");
                    MainContainer.Instance.viewSwitch("cloudlive");
                    return;
                }

                WidgetClickVideoGenerateConfirm3();
                }
                return;
            }

            //非接管直接进入直播间
            StudioSrv.studioInfo(PlayerPrefs.GetString("studio_id"), (resposne) =>
            {
                // Runs asynchronously after studioInfo answers. roomInfo is stored before the
                // status check, so it is set even when the start is refused.
                ResultData<RoomData> studioInfo = JsonUtility.FromJson<ResultData<RoomData>>(resposne.Text);
                roomInfo = studioInfo.data;
                var studio_name = studioInfo.data.name;
                var studio_type = studioInfo.data.studio_type;
                // Only a studio in status "2" may go live. Any other status sends the same end
                // notice as the takeover failure and leaves the room.
                if (studioInfo.data.status != "2")
                {
                    Debug.LogError("cloudstartlive error: room status not match " + resposne.Text);
                    PlayerPrefs.DeleteKey("takeover_studio");
                    if(MainContainer.Instance.BestHttpWs.getWebSocket()){
                    WebsocketStruct webSocketStruct = new WebsocketStruct();
                    webSocketStruct.cmd = "studio.callbackNotice";
                    WebsocketStructData webSocketStructData = new WebsocketStructData();
                    webSocketStructData.studio_id = PlayerPrefs.GetString("studio_id");
                    webSocketStructData.action = "end";
                    webSocketStructData.token = PlayerPrefs.GetString("token");
                    webSocketStructData.status = "1";
                    webSocketStruct.data = webSocketStructData;
                    MainContainer.Instance.BestHttpWs.send(webSocketStruct);
                    }
                    if (CommonUtil.CloudServerLive)
                    {
                        CloudSrv.livingOpenStatus(PlayerPrefs.GetString("studio_id"), "15",
                            (res) => { CommonUtil.LogInfo($"CloudServerLive.livingOpenStatus: {res.Text}"); });
                        MainContainer.Instance.viewSwitch("cloudserverlive");
                    }

                    MainContainer.Instance.viewSwitch("cloudlive");
                    return;
                }


                livingPlay = true;
                rootView.Query<VisualElement>("BroadcastDWMRight").First().style.display = DisplayStyle.Flex;
                rootView.Query<VisualElement>("LiveingRight").First().style.display = DisplayStyle.None;
                rootView.Query<VisualElement>("BroadcastDWRight").First().style.display = DisplayStyle.Flex;

                CommentListController.Instance.clearComment();

                // Sets the loop mode that livingLoopModeInit reads. Because "2" is not "3", scenes
                // keep their list order.
                PlayerPrefs.SetString("studio_live_randomtype", "2");
                SceneListController.Instance.sceneUnitListToAnimationList();

                createBeforCheck("");
            },false);
        }

        public void getDialogueInfo()
        {
            // Clears the stored word and title before the request, so a failed or non-zero-code
            // reply leaves the wake word empty and the title showing "none".
            PlayerPrefs.SetString("dialogue_arousal_word","");
            var dialogueWRWTitleEle = rootView.Query<Label>("DialogueWRWTitle").First();
            dialogueWRWTitleEle.text = $"{UILocalization.GetLocalText("唤醒词:")}{UILocalization.GetLocalText("无")}";
            StudioSrv.dialogueArousalWord("","",(response) => {
                var dialogueArousalWordData=JsonUtility.FromJson<ResultData<DialogueArousalWordData>>(response.Text);
                if (dialogueArousalWordData.code == 0)
                {
                    // An empty word shows the localized "none" text; the word itself is stored, as
                    // dialogueStartClick passes the stored value on as the wake word.
                    var word = dialogueArousalWordData.data.word == "" ? UILocalization.GetLocalText("无"):dialogueArousalWordData.data.word;
                    dialogueWRWTitleEle.text = $"{UILocalization.GetLocalText("唤醒词:")}{word}";
                    PlayerPrefs.SetString("dialogue_arousal_word",dialogueArousalWordData.data.word);
                }
           });
        }

        
        public void dialogueInit()
        {
            // Wires the start icon, end mask and wake-word mask to the handlers below. It is
            // needed before any dialogue click can work.
            rootView.Query<VisualElement>("DialogueWSSIcon").First().RegisterCallback<ClickEvent>(dialogueStartClick);
            rootView.Query<VisualElement>("DialogueWSRMask").First().RegisterCallback<ClickEvent>(dialogueEndClick);
            rootView.Query<VisualElement>("DialogueWRWMask").First().RegisterCallback<ClickEvent>(dialogueArousalWord);
        }

        public void dialogueStartClick(ClickEvent evt)
        {
            CommonUtil.LogInfo("dialogueStartClick");
            // Stops the click from reaching parent elements' handlers.
            evt.StopPropagation();
            dialogueSwitch = true;

            rootView.Query<VisualElement>("DialogueWSStart").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("DialogueWSEnd").First().style.display = DisplayStyle.None;
            // Hides the wake-word row while recording. dialogueEnd shows it again.
            rootView.Query<VisualElement>("DialogueWRow").First().style.display = DisplayStyle.None;
            var studio_id = PlayerPrefs.GetString("studio_id");
            var token = PlayerPrefs.GetString("token");
            var unionid = PlayerPrefs.GetString("unionid");
            var dialogue_arousal_word = PlayerPrefs.GetString("dialogue_arousal_word");
            // The last argument is built from the stored unionid, so "abc" gives
            // "/ws?unionid=abc".
            ExeUtil.OpeanIatOnlineRecord(studio_id, token, dialogue_arousal_word,$"/ws?unionid={unionid}");
        }

        public void dialogueEndClick(ClickEvent evt)
        {
            CommonUtil.LogInfo("dialogueEndClick");
            evt.StopPropagation();
            dialogueEnd();
        }

        /// <summary>
        /// Reverses every display change and the dialogueSwitch flag that dialogueStartClick made,
        /// then closes recording. It takes no event, so code can call it without a click.
        /// </summary>
        public void dialogueEnd()
        {
            rootView.Query<VisualElement>("DialogueWSStart").First().style.display = DisplayStyle.None;
            rootView.Query<VisualElement>("DialogueWSEnd").First().style.display = DisplayStyle.Flex;
            rootView.Query<VisualElement>("DialogueWRow").First().style.display = DisplayStyle.Flex;
            dialogueSwitch = false;

            ExeUtil.CloseIatOnlineRecord();
        }

        public void dialogueArousalWord(ClickEvent evt)
        {
            evt.StopPropagation();
            // Opens the WakeUpWord dialog attached under Root_Dialogs.
            MBSingleton<UIManager>.Instance.ShowUI("UI/Uxml/WakeUpWord", UIName.GetAttchView("Root_Dialogs"), null);
        }

        void livingLoopModeInit()
        {
            var LoopMode = PlayerPrefs.GetString("studio_live_randomtype");
            CommonUtil.LogInfo("livingLoopModeInit:" + LoopMode);
            // Both scene collections are rebuilt in LiveSceneList order: a position-to-scene
            // dictionary and a plain list.
            livingSceneList.Clear();
            livingSceneList2.Clear();
            int length = SceneListController.Instance.LiveSceneList.Count;
            for (int i = 0; i < length; i++)
            {
                livingSceneList.Add(i, SceneListController.Instance.LiveSceneList[i]);
                livingSceneList2.Add(SceneListController.Instance.LiveSceneList[i]);
            }

            // With EmptySingleScene set, the method returns after the scene lists, and the voice
            // lists are neither cleared nor rebuilt.
            if (SceneListController.Instance.EmptySingleScene)
            {
                return;
            }

            livingVoiceList.Clear();
            livingAllVoiceList.Clear();
            // Loops over liveVoiceList.Count but takes scene ids from LiveSceneList by the same
            // index, so there must be at least that many scenes. Each id must also be a key of
            // liveVoiceList and appear only once, or the lookup or the Add throws.
            int totalpage = liveVoiceList.Count;
            int seq = 0;
            for (int j = 0; j < totalpage; j++)
            {
                var scene_id = SceneListController.Instance.LiveSceneList[j].id;
                livingVoiceList.Add(scene_id, liveVoiceList[scene_id]);
                foreach (VoiceData voiceData in liveVoiceList[scene_id])
                {
                    // id is the scene's 1-based position and seq is a running count over all
                    // voices. For example, two voices in scene 0 and one in scene 1 get ids
                    // "1","1","2" and seq 0,1,2.
                    voiceData.id = $"{(j + 1)}";
                    voiceData.seq = seq++;
                    livingAllVoiceList.Add(voiceData);
                }
            }

            if (LoopMode == "3")
            {
                livingSceneList.Clear();
                livingSceneList2.Clear();
                livingVoiceList.Clear();
                livingAllVoiceList.Clear();
                // Ordering by fresh GUIDs gives a random permutation of every scene index, and
                // Take(length) keeps all of them. This pass covers every scene, so each scene id
                // needs an entry in liveVoiceList.
                var nums = Enumerable.Range(0, length).OrderBy(t => System.Guid.NewGuid()).Take(length).ToArray();
                int k = 0;
                int index = 0;
                foreach (int num in nums)
                {
                    var scene_id = SceneListController.Instance.LiveSceneList[num].id;

                    livingVoiceList.Add(scene_id, liveVoiceList[scene_id]);
                    foreach (VoiceData voiceData in liveVoiceList[scene_id])
                    {
                        // Only seq is renumbered in shuffled order, and id keeps the value from
                        // the first pass. With order [1,0] in the example above, seq becomes 0 for
                        // scene 1's voice and 1,2 for scene 0's voices, while the ids stay
                        // "2","1","1".
                        voiceData.seq = index++;
                        livingAllVoiceList.Add(voiceData);
                    }

                    livingSceneList.Add(k++,
                        SceneListController.Instance
                            .LiveSceneList[num]);
                    livingSceneList2.Add(SceneListController.Instance
                        .LiveSceneList[num]);
                }
            }
        }

        //加载页面资源
        void realtimeLiveSceneMaterialInit()
        {
            // Stays false until a reply has been handled. If the request fails or the handler
            // throws, the promise is rejected, the Catch below logs it, and the flag stays false.
            sceneMaterialInitIsOk = false;

            //获取所有页面单元信息
            IPromise promise = RestClient.Request(new RequestHelper
            {
                Uri = CommonUtil.API_HOST +
                      "/internal/studio/studioPageList?studio_id=" + PlayerPrefs.GetString("studio_id"),
                Method = "GET",
                Timeout = 5,
                Headers = new Dictionary<string, string>()
                {
                    {"Token", PlayerPrefs.GetString("token")}
                },
            }).Then(response =>
            {
                ResultData<SceneData[]> sceneListdata = JsonUtility.FromJson<ResultData<SceneData[]>>(response.Text);
                if (sceneListdata.code == 0)
                {
                    foreach (SceneData data in new List<SceneData>(sceneListdata.data))
                    {
                        // Each page id returned must be a key in UnitSrv.PageUnitList.
                        foreach (string unitId in UnitSrv.PageUnitList[data.id].Keys)
                        {
                            UnitData unit = UnitSrv.getUnit(unitId);
                            // Units of type "9" are skipped, and every other unit is loaded in
                            // "realtime" mode.
                            if (unit.unit_type != "9")
                            {
                                UICanvasManagerInit.Instance.LoadModuleData(unit, false, "realtime");
                            }
                        }
                    }
                }

                // Set for any reply that parses, even when code is not 0 and nothing was loaded.
                sceneMaterialInitIsOk = true;
            });
            promise.Catch(err => { Debug.LogError(err); });
        }

        /// <summary>
        /// Runs when the vertical OBS connection is made. It writes the push target into OBS's
        /// stream service settings every time, but starts streaming only in screen mode 2.
        /// </summary>
        void onObsConnectVertical(object sender, EventArgs e)
        {
            CommonUtil.LogInfo("OnObsConnect: streamPushUrl:" + streamPushUrl + "  streamPushServer:" +
                               streamPushServer);

            OBSWebsocketDotNet.Types.StreamingService streamingService = obsVertical.GetStreamServiceSettings();
            var arr = streamPushUrl.Split("/").ToList();
            // Substring(0, 6) throws if streamPushUrl is shorter than six characters. A "webrtc"
            // URL is passed whole as the key.
            if (streamPushUrl.Substring(0, 6) == "webrtc")
            {
                CommonUtil.LogDebug("OnObsConnect webrtc");
                streamingService.Settings.Key = streamPushUrl;
            }
            else
            {
                CommonUtil.LogDebug("OnObsConnect rtmp");
                var server = "";
                var key = arr[arr.Count - 1];
                for (int i = 0; i < arr.Count - 1; i++)
                {
                    server += arr[i] + "/";
                }

                streamingService.Settings.Key = key;
                streamingService.Settings.Server = server;
            }

            obsVertical.SetStreamServiceSettings(streamingService);
            if (UICanvasManagerInit.Instance.ScreenMode == 2)
                obsVertical.StartStream();
        }

        /// <summary>
        /// Parses the push URL the same way as the vertical handler but applies it to obsHorizon,
        /// and starts streaming only in screen mode 1.
        /// </summary>
        void onObsConnectHorizon(object sender, EventArgs e)
        {
            CommonUtil.LogInfo("onObsConnectHorizon: streamPushUrl:" + streamPushUrl + "  streamPushServer:" +
                               streamPushServer);
            OBSWebsocketDotNet.Types.StreamingService streamingService = obsHorizon.GetStreamServiceSettings();
            var arr = streamPushUrl.Split("/").ToList();
            if (streamPushUrl.Substring(0, 6) == "webrtc")
            {
                CommonUtil.LogDebug("onObsConnectHorizon webrtc");
                streamingService.Settings.Key = streamPushUrl;
            }
            else
            {
                CommonUtil.LogDebug("onObsConnectHorizon rtmp");
                var server = "";
                var key = arr[arr.Count - 1];
                for (int i = 0; i < arr.Count - 1; i++)
                {
                    server += arr[i] + "/";
                }
                streamingService.Settings.Key = key;
                streamingService.Settings.Server = server;
            }

            obsHorizon.SetStreamServiceSettings(streamingService);
            if (UICanvasManagerInit.Instance.ScreenMode == 1)
                obsHorizon.StartStream();
        }
    }
