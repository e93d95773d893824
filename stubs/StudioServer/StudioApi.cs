// Part of the stand-in for the control server of the live-streaming studio: studios, templates, pages and scripts.
using System.Globalization;
using System.Text.Json.Nodes;

/// <summary>
/// The studio calls of group G1. A studio is a row of "studios" (RoomData fields plus user_id, the
/// owner, template and video); a template is a studio row with template true and no owner. Its
/// pages are rows of "pages" (SceneData fields; sort_index is the server's order), their units rows
/// of "units". A studio is made by copying a template or a studio with all its pages and units.
/// </summary>
public static class StudioApi
{
    /// <summary>The fields of the studio's RoomData.</summary>
    private static readonly string[] ROOM_FIELDS =
    {
        "id", "name", "studio_type", "status", "interact_group_id", "screen", "lang", "spk_id", "spk_name",
        "voice_volume", "voice_speed", "live_url", "random_type", "live_channel", "copy_user_id", "copy_figure_id",
        "figure_id", "copy_nickname", "index"
    };

    /// <summary>The RoomData fields that updateStudio may change; the others are the server's.</summary>
    private static readonly string[] EDITABLE_ROOM_FIELDS =
    {
        "name", "interact_group_id", "screen", "lang", "spk_id", "spk_name", "voice_volume", "voice_speed",
        "live_url", "random_type", "live_channel"
    };

    /// <summary>The fields of the studio's SceneData that the server keeps (not unit_list, texture).</summary>
    private static readonly string[] SCENE_FIELDS =
    {
        "id", "title", "image", "page_type", "sort_index", "content", "page_duration", "voice_type", "text_type",
        "figure_action_id", "figure_hide", "voice_duration", "studio_id"
    };

    /// <summary>The fields of the studio's OnDemandData.</summary>
    private static readonly string[] ONDEMAND_FIELDS =
    {
        "oncmd", "oncmd_minute", "oncmd_time", "keyword", "title", "studio_id", "page_id"
    };

    /// <summary>How many times longer than the video its rendering takes (VideoCreateData.multiple).</summary>
    private const int RENDER_MULTIPLE = 1;

    public static void Map(Api api)
    {
        Store store = api.Store;

        // 创建演播室: a copy of a template, of one of the user's studios, or of another user's studio.
        api.Post("/internal/studio/createStudio", call =>
        {
            JsonObject source = store.Find("studios", call["template_id"]);
            if (source == null || (!IsTemplate(source) && Store.Text(source, "user_id") == ""))
            {
                return Reply.Fail(404, "模板不存在");
            }
            string userId = Store.Text(call.User, "id");
            JsonObject studio = Pick(source, ROOM_FIELDS);
            studio["id"] = store.NewId();
            studio["user_id"] = userId;
            studio["template"] = false;
            studio["video"] = "";
            studio["status"] = "0";
            studio["index"] = 0;
            if (call["studio_name"] != "")
            {
                studio["name"] = call["studio_name"];
            }
            else if (!IsTemplate(source))
            {
                studio["name"] = Store.Text(source, "name") + "(副本)";
            }
            if (int.TryParse(call["studio_type"], out int studioType) && (studioType == 1 || studioType == 2))
            {
                studio["studio_type"] = studioType;
            }
            // The presenter of the copy: the one chosen, else the source's (null: the units keep theirs).
            string presenter = null;
            string sourcePresenter = Presenter(store, source);
            studio["figure_id"] = sourcePresenter;
            studio["copy_user_id"] = 0;
            studio["copy_nickname"] = "";
            studio["copy_figure_id"] = "";
            string owner = Store.Text(source, "user_id");
            if (owner != "" && owner != userId)
            {
                // 他人分享的演播室: a presenter of the other user's own is not the copier's, so the
                // first stock presenter takes its place.
                studio["copy_user_id"] = int.TryParse(owner, out int ownerId) ? ownerId : 0;
                studio["copy_nickname"] = Store.Text(store.Find("users", owner), "name");
                studio["copy_figure_id"] = sourcePresenter;
                JsonObject figure = store.Find("figures", sourcePresenter);
                if (figure != null && !Usable(figure, userId))
                {
                    presenter = Store.Text(store.Where("figures", "user_id", "").FirstOrDefault(), "id");
                }
            }
            if (call["figure_id"] != "")
            {
                if (!Usable(store.Find("figures", call["figure_id"]), userId))
                {
                    return Reply.Fail(404, "数字人不存在");
                }
                presenter = call["figure_id"];
            }
            if (!string.IsNullOrEmpty(presenter))
            {
                studio["figure_id"] = presenter;
            }
            store.Add("studios", studio);
            foreach (JsonObject page in Pages(store, Store.Text(source, "id")))
            {
                CopyPage(call, page, studio, Int(page, "sort_index"), presenter);
            }
            return Reply.Ok(Pick(studio, ROOM_FIELDS));
        }, member: true);

        // 演播室信息
        api.Get("/internal/studio/studioInfo", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            Advance(store, Store.Text(studio, "user_id"));
            return Reply.Ok(Pick(studio, ROOM_FIELDS));
        });

        // 我的直播: the user's studios, newest first.
        api.Get("/internal/studio/studioList", call =>
        {
            Advance(store, Store.Text(call.User, "id"));
            return Reply.Ok(new JsonArray(store.Where("studios", "user_id", Store.Text(call.User, "id")).Reverse()
                .Select(studio => (JsonNode)Pick(studio, ROOM_FIELDS)).ToArray()));
        });

        // 视频模板: every template with the url of its preview video.
        api.Get("/internal/studio/templateList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject template in store.Rows("studios").Where(studio => Store.Text(studio, "template") == "true"))
            {
                JsonObject item = Pick(template, ROOM_FIELDS);
                item["video"] = call.Url(Store.Text(template, "video"));
                list.Add(item);
            }
            return Reply.Ok(list);
        });

        // 场景列表
        api.Get("/internal/studio/studioPageList", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            return Reply.Ok(new JsonArray(Pages(store, Store.Text(studio, "id")).Select(page => (JsonNode)Scene(page)).ToArray()));
        }, member: true);

        // 新建场景: blank, or a copy of a page of the studio; it goes after the last page.
        api.Post("/internal/studio/createStudioPage", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            int sortIndex = NextSortIndex(store, Store.Text(studio, "id"));
            if (call["page_id"] == "")
            {
                return Reply.Ok(Scene(NewPage(store, studio, "0", sortIndex)));
            }
            JsonObject source = OwnPage(store, studio, call["page_id"]);
            if (source == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            return Reply.Ok(Scene(CopyPage(call, source, studio, sortIndex)));
        }, member: true);

        // 删除场景, with its units and its on-demand settings; the last live page stays.
        api.Post("/internal/studio/delStudioPage", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject page = OwnPage(store, studio, call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            int livePages = Pages(store, Store.Text(studio, "id")).Count(p => Store.Text(p, "page_type") == "0");
            if (Store.Text(page, "page_type") == "0" && livePages == 1)
            {
                return Reply.Fail(400, "当前为直播间唯一场景，无法删除!");
            }
            foreach (JsonObject unit in store.Where("units", "studio_page_id", Store.Text(page, "id")).ToList())
            {
                foreach (JsonObject question in store.Where("pk_questions", "unit_id", Store.Text(unit, "id")).ToList())
                {
                    store.Remove("pk_questions", question);
                }
                store.Remove("units", unit);
            }
            foreach (JsonObject config in store.Where("ondemand", "page_id", Store.Text(page, "id")).ToList())
            {
                store.Remove("ondemand", config);
            }
            store.Remove("pages", page);
            return Reply.Ok(Scene(page));
        }, member: true);

        // 场景设置: title and the presenter's action.
        api.Post("/internal/studio/updateStudioPage", call =>
        {
            JsonObject page = OwnPage(store, call.Studio(call["studio_id"], true, out _), call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            page["title"] = call["title"];
            page["figure_action_id"] = call["figure_action_id"] == "" ? "0" : call["figure_action_id"];
            return Reply.Ok(Scene(page));
        }, member: true);

        // 场景排序: swaps the page with its neighbour of the same type.
        api.Post("/internal/studio/updateSceneSort", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject page = OwnPage(store, studio, call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            List<JsonObject> same = Pages(store, Store.Text(studio, "id"))
                .Where(p => Store.Text(p, "page_type") == Store.Text(page, "page_type")).ToList();
            int at = same.IndexOf(page);
            int other = call["sort"] == "up" ? at - 1 : call["sort"] == "down" ? at + 1 : -1;
            if (other < 0 || other >= same.Count)
            {
                return Reply.Fail(400, "无法移动该场景");
            }
            JsonNode sortIndex = page["sort_index"].DeepClone();
            page["sort_index"] = same[other]["sort_index"].DeepClone();
            same[other]["sort_index"] = sortIndex;
            return Reply.Ok();
        });

        // 全部场景及其组件
        api.Get("/internal/studio/pageUnitAll", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject page in Pages(store, Store.Text(studio, "id")))
            {
                JsonObject scene = Scene(page);
                scene["unit_list"] = new JsonArray(store.Where("units", "studio_page_id", Store.Text(page, "id"))
                    .Select(unit => (JsonNode)Store.Copy(unit)).ToArray());
                list.Add(scene);
            }
            return Reply.Ok(list);
        }, member: true);

        // 修改演播室设置: every editable field that was sent; cloud_live "1" asks a cloud live machine to
        // take the studio over (CloudApi), "0" asks no more.
        api.Post("/internal/studio/updateStudio", call =>
        {
            JsonObject studio = call.Studio(call["id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            foreach (string field in new[] { "voice_volume", "voice_speed", "screen" })
            {
                if (call[field] != "" && !int.TryParse(call[field], out _))
                {
                    return Reply.Fail(400, "参数错误: " + field);
                }
            }
            if (call["random_type"] != "" && !new[] { "1", "2", "3" }.Contains(call["random_type"]))
            {
                return Reply.Fail(400, "参数错误: random_type");
            }
            foreach (string field in EDITABLE_ROOM_FIELDS)
            {
                if (call[field] != "")
                {
                    studio[field] = call[field];
                }
            }
            if (call["cloud_live"] != "")
            {
                studio["cloud_live"] = call["cloud_live"] == "1";
            }
            return Reply.Ok();
        });

        // 生成视频: the studio waits behind the user's other videos being generated, then renders;
        // asked with cloud_render "1", a cloud render machine renders it instead (CloudApi).
        api.Post("/internal/studio/updateStudioStatus", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            if (call["status"] != "1")
            {
                return Reply.Fail(400, "不支持的状态");
            }
            string userId = Store.Text(studio, "user_id");
            Advance(store, userId);
            if (Store.Text(studio, "status") == "1")
            {
                return Reply.Ok();
            }
            long now = Now();
            long start = Generating(store, userId).Select(s => Long(s, "gen_end")).Append(now).Max();
            double duration = Pages(store, Store.Text(studio, "id")).Sum(page => ScriptSeconds(Store.Text(page, "content")));
            studio["status"] = "1";
            studio["cloud_render"] = call["cloud_render"] == "1";
            studio["video"] = "";
            studio["duration"] = Number(duration);
            studio["gen_queued"] = now;
            studio["gen_start"] = start;
            studio["gen_end"] = start + (long)Math.Ceiling(duration * RENDER_MULTIPLE);
            Advance(store, userId);
            return Reply.Ok();
        });

        // 生成进度
        api.Get("/internal/studio/genProgress", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            Advance(store, Store.Text(studio, "user_id"));
            long now = Now();
            // 尚未生成: the studio asks for the progress together with the generation, whose request
            // may be answered second; that generation begins now.
            bool asked = studio["gen_start"] != null;
            long start = asked ? Long(studio, "gen_start") : now;
            return Reply.Ok(new JsonObject
            {
                ["current_time"] = now.ToString(),
                // 排队中: the generation has not started, so the studio shows it from the beginning.
                ["created_at"] = (start > now ? now : start).ToString(),
                ["multiple"] = RENDER_MULTIPLE.ToString(),
                ["duration"] = asked ? Store.Text(studio, "duration")
                    : Number(Pages(store, Store.Text(studio, "id")).Sum(page => ScriptSeconds(Store.Text(page, "content"))))
            });
        });

        // 脚本提示
        api.Get("/internal/studio/studioTips", call =>
        {
            return Reply.Ok(new JsonObject { ["pause_tips"] = Store.Text(store.Root["tips"]?.AsObject(), "pause_tips") });
        });

        // 创建直播提示: the tips of the type, with the studio's name and scene count.
        api.Get("/internal/studio/createTips", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            string type = call["type"] == "" ? "1" : call["type"];
            string tips = Store.Text(store.Root["tips"]?["create_tips"]?.AsObject(), type);
            if (tips == "")
            {
                return Reply.Fail(404, "没有该类型的提示");
            }
            List<JsonObject> pages = Pages(store, Store.Text(studio, "id"));
            tips = tips.Replace("{name}", Store.Text(studio, "name"))
                .Replace("{pages}", pages.Count(p => Store.Text(p, "page_type") == "0").ToString())
                .Replace("{ondemand}", pages.Count(p => Store.Text(p, "page_type") == "1").ToString());
            return Reply.Ok(new JsonObject { ["tips"] = tips });
        });

        // 敏感词检测: the sensitive words that the studio's scripts hold, "" when none.
        api.Post("/internal/studio/contentAudit", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            List<string> contents = Pages(store, Store.Text(studio, "id")).Select(p => Store.Text(p, "content")).ToList();
            List<string> found = store.Rows("sensitive_words").Select(w => Store.Text(w, "word"))
                .Where(word => word != "" && contents.Any(content => content.Contains(word))).Distinct().ToList();
            return Reply.Ok(string.Join(",", found));
        });

        // 保存脚本: the page's voice has to be made again.
        api.Post("/internal/studio/saveSenceScript", call =>
        {
            JsonObject page = OwnPage(store, call.Studio(call["studio_id"], true, out _), call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            if (call["content"] == "")
            {
                return Reply.Fail(400, "脚本不能为空");
            }
            if (call["text_type"] != "1" && call["text_type"] != "2")
            {
                return Reply.Fail(400, "参数错误: text_type");
            }
            SetScript(page, call["content"]);
            page["text_type"] = call["text_type"];
            page["voice_type"] = "1";
            page["script_version"] = store.NewId();
            return Reply.Ok();
        });

        // 直播中的场景
        api.Post("/internal/studio/notifyLivingScene", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject page = OwnPage(store, studio, call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            studio["living_page_id"] = Store.Text(page, "id");
            return Reply.Ok();
        });

        // 直播开始/结束记录
        api.Post("/internal/studio/liveSERecord", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            if (call["action"] == "start")
            {
                studio["live_start"] = Now();
                studio.Remove("live_end");
            }
            else if (call["action"] == "end")
            {
                studio["live_end"] = Now();
            }
            else
            {
                return Reply.Fail(400, "参数错误: action");
            }
            return Reply.Ok();
        });

        // 系统默认参数
        api.Get("/internal/studio/systemDefaultDataList", call =>
        {
            return Reply.Ok(store.Root["default_params"]?.DeepClone() ?? new JsonObject());
        });

        // 对话唤醒词: action "save" keeps the word; the answer is the studio's word.
        api.Get("/internal/studio/dialogueArousalWord", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            if (call["action"] == "save")
            {
                studio["arousal_word"] = call["word"].Trim();
                // A GET call is not saved by Api.
                store.Save();
            }
            return Reply.Ok(new JsonObject { ["word"] = Store.Text(studio, "arousal_word") });
        });

        // 点播场景配置
        api.Get("/internal/studio/onDemandSceneConfig", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject page = OwnPage(store, studio, call["page_id"]);
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            JsonObject config = store.Where("ondemand", "page_id", Store.Text(page, "id")).FirstOrDefault();
            if (config == null)
            {
                config = new JsonObject
                {
                    ["oncmd"] = "0",
                    ["oncmd_minute"] = "",
                    ["oncmd_time"] = "",
                    ["keyword"] = "",
                    ["title"] = Store.Text(page, "title"),
                    ["studio_id"] = Store.Text(studio, "id"),
                    ["page_id"] = Store.Text(page, "id")
                };
            }
            return Reply.Ok(Pick(config, ONDEMAND_FIELDS));
        });

        // 新建点播场景
        api.Post("/internal/studio/createOnDemandScene", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            return Reply.Ok(Scene(NewPage(store, studio, "1", NextSortIndex(store, Store.Text(studio, "id")))));
        });

        // 保存点播场景配置, and the page's title.
        api.Post("/internal/studio/addOnDemandScene", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject page = OwnPage(store, studio, call["page_id"]);
            if (page == null || Store.Text(page, "page_type") != "1")
            {
                return Reply.Fail(404, "点播场景不存在");
            }
            if (call["title"] == "")
            {
                return Reply.Fail(400, "请输入场景名称");
            }
            JsonObject config = store.Where("ondemand", "page_id", Store.Text(page, "id")).FirstOrDefault();
            if (config == null)
            {
                config = store.Add("ondemand", new JsonObject
                {
                    ["id"] = store.NewId(),
                    ["studio_id"] = Store.Text(studio, "id"),
                    ["page_id"] = Store.Text(page, "id")
                });
            }
            config["title"] = call["title"];
            config["keyword"] = call["keyword"];
            config["oncmd"] = call["oncmd"] == "1" ? "1" : "0";
            config["oncmd_minute"] = call["oncmd_minute"];
            config["oncmd_time"] = call["oncmd_time"];
            page["title"] = call["title"];
            return Reply.Ok(Pick(config, ONDEMAND_FIELDS));
        });

        // 场景合成状态: "1" when the page's voice is made for its current script.
        api.Get("/internal/voice/repeatStatusList", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject page in Pages(store, Store.Text(studio, "id")))
            {
                long version = Long(page, "script_version");
                bool made = store.Where("voices", "page_id", Store.Text(page, "id"))
                    .Any(voice => Store.Text(voice, "voice_status") == "2" && Long(voice, "id") > version);
                list.Add(new JsonObject { ["page_id"] = Store.Text(page, "id"), ["status"] = made ? "1" : "0" });
            }
            return Reply.Ok(list);
        });

        // 答题PK的题目
        api.Get("/internal/studio/pkInfo", call =>
        {
            JsonObject studio = call.Studio(call["studio_id"], true, out _);
            JsonObject unit = store.Find("units", call["unit_id"]);
            if (studio == null || unit == null || Store.Text(unit, "studio_id") != Store.Text(studio, "id"))
            {
                return Reply.Fail(404, "组件不存在");
            }
            return Reply.Ok(new JsonArray(store.Where("pk_questions", "unit_id", Store.Text(unit, "id"))
                .Select(q => (JsonNode)Pick(q, new[] { "question", "a", "b" })).ToArray()));
        });
    }

    /// <summary>A page of the studio, or null (also when there is no studio).</summary>
    private static JsonObject OwnPage(Store store, JsonObject studio, string pageId)
    {
        JsonObject page = store.Find("pages", pageId);
        if (studio == null || page == null || Store.Text(page, "studio_id") != Store.Text(studio, "id"))
        {
            return null;
        }
        return page;
    }

    private static bool IsTemplate(JsonObject studio)
    {
        return Store.Text(studio, "template") == "true";
    }

    /// <summary>The studio's pages in their order.</summary>
    private static List<JsonObject> Pages(Store store, string studioId)
    {
        return store.Where("pages", "studio_id", studioId).OrderBy(page => Int(page, "sort_index")).ToList();
    }

    private static int NextSortIndex(Store store, string studioId)
    {
        return Pages(store, studioId).Select(page => Int(page, "sort_index") + 1).Append(0).Max();
    }

    /// <summary>The presenter (mat_id) of the studio's first presenter unit, else its figure_id.</summary>
    private static string Presenter(Store store, JsonObject studio)
    {
        foreach (JsonObject page in Pages(store, Store.Text(studio, "id")))
        {
            JsonObject unit = store.Where("units", "studio_page_id", Store.Text(page, "id"))
                .FirstOrDefault(u => Store.Text(u, "unit_type") == "9");
            if (unit != null)
            {
                return Store.Text(unit["attr"]?.AsObject(), "mat_id");
            }
        }
        return Store.Text(studio, "figure_id");
    }

    /// <summary>Whether the user may use the presenter: a stock one or one of his own.</summary>
    private static bool Usable(JsonObject figure, string userId)
    {
        return figure != null && (Store.Text(figure, "user_id") == "" || Store.Text(figure, "user_id") == userId);
    }

    /// <summary>A field as a whole number (0 when missing or not a number).</summary>
    private static int Int(JsonObject row, string field)
    {
        return int.TryParse(Store.Text(row, field), out int value) ? value : 0;
    }

    /// <summary>A field as a long number (0 when missing or not a number).</summary>
    private static long Long(JsonObject row, string field)
    {
        return long.TryParse(Store.Text(row, field), out long value) ? value : 0;
    }

    /// <summary>The page as the studio's SceneData.</summary>
    private static JsonObject Scene(JsonObject page)
    {
        return Pick(page, SCENE_FIELDS);
    }

    /// <summary>A new object with those fields of the row (copies; a missing field stays out).</summary>
    private static JsonObject Pick(JsonObject row, string[] fields)
    {
        JsonObject picked = new JsonObject();
        foreach (string field in fields)
        {
            if (row.ContainsKey(field))
            {
                picked[field] = row[field]?.DeepClone();
            }
        }
        return picked;
    }

    /// <summary>An empty page of the type ("0" live, "1" on-demand) at the end of the studio.</summary>
    private static JsonObject NewPage(Store store, JsonObject studio, string pageType, int sortIndex)
    {
        JsonObject page = new JsonObject
        {
            ["id"] = store.NewId(),
            ["title"] = "",
            ["image"] = "",
            ["page_type"] = pageType,
            ["sort_index"] = sortIndex,
            ["voice_type"] = "1",
            ["text_type"] = "1",
            ["figure_action_id"] = "0",
            ["figure_hide"] = "1",
            ["studio_id"] = Store.Text(studio, "id")
        };
        SetScript(page, "");
        return store.Add("pages", page);
    }

    /// <summary>
    /// Copies the page into the studio at that place, with its units (new ids), the questions of its
    /// PK units and its on-demand settings. Named files of the units become urls of this server, and
    /// the presenter units show the studio's presenter.
    /// </summary>
    private static JsonObject CopyPage(Call call, JsonObject source, JsonObject studio, int sortIndex, string presenter = null)
    {
        Store store = call.Store;
        string studioId = Store.Text(studio, "id");
        JsonObject page = Store.Copy(source);
        page["id"] = store.NewId();
        page["studio_id"] = studioId;
        page["sort_index"] = sortIndex;
        page.Remove("script_version");
        store.Add("pages", page);

        JsonObject figure = string.IsNullOrEmpty(presenter) ? null : store.Find("figures", presenter);
        Dictionary<string, string> newIds = new Dictionary<string, string>();
        List<JsonObject> units = new List<JsonObject>();
        foreach (JsonObject sourceUnit in store.Where("units", "studio_page_id", Store.Text(source, "id")).ToList())
        {
            JsonObject unit = Store.Copy(sourceUnit);
            newIds[Store.Text(sourceUnit, "id")] = store.NewId();
            unit["id"] = newIds[Store.Text(sourceUnit, "id")];
            unit["studio_id"] = studioId;
            unit["studio_page_id"] = Store.Text(page, "id");
            JsonObject attr = unit["attr"]?.AsObject();
            if (attr != null)
            {
                string matUrl = Store.Text(attr, "mat_url");
                if (matUrl != "" && !matUrl.StartsWith("http"))
                {
                    attr["mat_url"] = call.Url(matUrl);
                }
                if (Store.Text(unit, "unit_type") == "9" && !string.IsNullOrEmpty(presenter))
                {
                    attr["mat_id"] = presenter;
                    if (figure != null)
                    {
                        attr["figure_type"] = Int(figure, "figure_type");
                    }
                }
            }
            units.Add(store.Add("units", unit));
            foreach (JsonObject question in store.Where("pk_questions", "unit_id", Store.Text(sourceUnit, "id")).ToList())
            {
                JsonObject copy = Store.Copy(question);
                copy["id"] = store.NewId();
                copy["unit_id"] = unit["id"].DeepClone();
                store.Add("pk_questions", copy);
            }
        }
        foreach (JsonObject unit in units)
        {
            if (newIds.TryGetValue(Store.Text(unit, "relate_unit_id"), out string relateId))
            {
                unit["relate_unit_id"] = relateId;
            }
        }
        foreach (JsonObject config in store.Where("ondemand", "page_id", Store.Text(source, "id")).ToList())
        {
            JsonObject copy = Store.Copy(config);
            copy["id"] = store.NewId();
            copy["studio_id"] = studioId;
            copy["page_id"] = Store.Text(page, "id");
            store.Add("ondemand", copy);
        }
        return page;
    }

    /// <summary>Sets the page's script and the lengths that follow from it.</summary>
    private static void SetScript(JsonObject page, string content)
    {
        double seconds = ScriptSeconds(content);
        int whole = (int)Math.Ceiling(seconds);
        page["content"] = content;
        page["voice_duration"] = Number(seconds);
        page["page_duration"] = $"{whole / 60:D2}:{whole % 60:D2}";
    }

    /// <summary>How long the voice of a script takes (none for an empty script).</summary>
    private static double ScriptSeconds(string content)
    {
        return content == "" ? 0 : Media.Seconds(content);
    }

    private static string Number(double value)
    {
        return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }

    private static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>The user's studios whose video is being generated (status "1").</summary>
    private static IEnumerable<JsonObject> Generating(Store store, string userId)
    {
        return store.Where("studios", "user_id", userId).Where(s => Store.Text(s, "status") == "1" && s["gen_end"] != null);
    }

    /// <summary>
    /// Brings the user's video generations up to now: a video whose rendering time has passed is
    /// generated (status "2", its video file named); the others get their place in the queue
    /// (index: the videos still ahead of it, 0 while it renders). A studio rendered by a cloud
    /// machine (cloud_render) is finished by that machine instead. A finished video is saved at once.
    /// </summary>
    private static void Advance(Store store, string userId)
    {
        long now = Now();
        List<JsonObject> generating = Generating(store, userId).ToList();
        bool done = false;
        foreach (JsonObject studio in generating)
        {
            if (Store.Text(studio, "cloud_render") != "true" && Long(studio, "gen_end") <= now)
            {
                studio["status"] = "2";
                studio["index"] = 0;
                studio["video"] = $"videos/studio_{Store.Text(studio, "id")}.mp4";
                done = true;
            }
        }
        foreach (JsonObject studio in generating.Where(s => Store.Text(s, "status") == "1"))
        {
            long start = Long(studio, "gen_start");
            studio["index"] = start <= now ? 0 : generating.Count(other => Store.Text(other, "status") == "1"
                && Long(other, "gen_start") < start);
        }
        if (done)
        {
            // A GET call is not saved by Api, so a finished video is kept here.
            store.Save();
        }
    }
}
