// Part of the stand-in for the control server of the live-streaming studio: units, materials, uploads, presenters, backgrounds and the room's lists.
using System.Text.Json.Nodes;

/// <summary>
/// The calls of the room's canvas and of its side lists. Units live in table "units" (shared with
/// the studios' pages), uploaded files in "materials" (the file under the store's files folder),
/// stock and own presenters in "figures", stock backgrounds in "backgrounds"; the lists of the room
/// (vman, activities, comment settings, live channels, comment groups, random-script rules) in
/// their tables. Urls are made from the file names on each call, so they follow the server's host.
/// </summary>
public static class UnitApi
{
    /// <summary>The string fields of a unit's attr (UnitAttr); figure_type is its one number.</summary>
    private static readonly string[] ATTR_FIELDS =
    {
        "hierarchy", "mat_id", "mat_url", "mat_type", "transparency", "activity_id", "rank_name", "x", "y",
        "width", "height", "rotate", "silence", "volume", "duration", "pause", "animation_start",
        "content", "color", "bg_color", "font", "font_size", "font_style", "align"
    };

    /// <summary>Asset types of the preload lists: stock presenter, own presenter, material.</summary>
    private const int ASSET_FIGURE = 1;
    private const int ASSET_MY_FIGURE = 2;
    private const int ASSET_MATERIAL = 3;

    public static void Map(Api api)
    {
        Store store = api.Store;

        //===== 组件

        api.Get("/internal/studio/pageUnitList", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject unit in store.Where("units", "studio_id", studioId))
            {
                if (Store.Text(unit, "studio_page_id") == call["page_id"])
                {
                    list.Add(UnitOut(call, unit));
                }
            }
            return Reply.Ok(list);
        });

        // A new unit on the page, on the top layer; a material id fills mat_url (and the kind of
        // background or presenter) from the material, background or presenter of that id.
        api.Post("/internal/studio/addStudioUnit", call =>
        {
            string studioId = call["studio_id"];
            string pageId = call["page_id"];
            string matId = call["mat_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            if (pageId == "" || call["unit_type"] == "")
            {
                return Reply.Fail(400, "参数错误");
            }
            JsonObject attr = new JsonObject();
            foreach (string field in ATTR_FIELDS)
            {
                attr[field] = "";
            }
            attr["figure_type"] = 0;
            attr["hierarchy"] = NextHierarchy(store, pageId).ToString();
            attr["mat_id"] = matId;
            if (matId != "")
            {
                string file = MaterialOfUnit(call, matId, attr);
                if (file == null)
                {
                    return Reply.Fail(404, "素材不存在");
                }
                attr["mat_url"] = call.Url(file);
            }
            JsonObject unit = store.Add("units", new JsonObject
            {
                ["id"] = store.NewId(),
                ["name"] = "",
                ["unit_type"] = call["unit_type"],
                ["studio_id"] = studioId,
                ["studio_page_id"] = pageId,
                ["relate_unit_id"] = "",
                ["attr"] = attr
            });
            return Reply.Ok(UnitOut(call, unit));
        }, member: true);

        // Saves the unit as the studio holds it. A unit deleted before (undo of an add, then redo)
        // comes back under its id.
        api.Post("/internal/studio/updateUnit", call =>
        {
            string studioId = call["studio_id"];
            string id = call["id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            JsonObject attr;
            try
            {
                attr = JsonNode.Parse(call["attr"]) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
                attr = null;
            }
            if (id == "" || attr == null)
            {
                return Reply.Fail(400, "参数错误");
            }
            JsonObject unit = store.Find("units", id);
            if (unit == null)
            {
                unit = store.Find("units_deleted", id);
                if (unit == null || Store.Text(unit, "studio_id") != studioId)
                {
                    return Reply.Fail(404, "组件不存在");
                }
                store.Remove("units_deleted", unit);
                store.Add("units", unit);
            }
            if (Store.Text(unit, "studio_id") != studioId)
            {
                return Reply.Fail(404, "组件不存在");
            }
            unit["name"] = call["name"];
            unit["unit_type"] = call["unit_type"];
            unit["studio_page_id"] = call["studio_page_id"];
            unit["attr"] = attr;
            return Reply.Ok();
        });

        // The unit is kept aside, so that a redo can save it again.
        api.Post("/internal/studio/delStudioUnit", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            JsonObject unit = store.Find("units", call["unit_id"]);
            if (unit == null || Store.Text(unit, "studio_id") != studioId)
            {
                return Reply.Fail(404, "组件不存在");
            }
            JsonObject old = store.Find("units_deleted", call["unit_id"]);
            if (old != null)
            {
                store.Remove("units_deleted", old);
            }
            store.Remove("units", unit);
            store.Add("units_deleted", unit);
            return Reply.Ok();
        }, member: true);

        //===== 素材与上传

        api.Get("/internal/studio/studioMaterialList", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            JsonArray list = new JsonArray();
            foreach (KeyValuePair<string, string> material in StudioMaterials(store, studioId))
            {
                string url = call.Url(material.Value);
                list.Add(new JsonObject
                {
                    ["id"] = material.Key,
                    ["studio_id"] = studioId,
                    ["url"] = url,
                    ["size"] = Size(store, material.Value).ToString()
                });
            }
            return Reply.Ok(list);
        });

        api.Post("/internal/studio/uploadMaterial", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            IFormFile upload = call.File("file");
            if (upload == null)
            {
                return Reply.Fail(400, "请选择文件");
            }
            string id = store.NewId();
            string file = "materials/" + id + Extension(upload.FileName);
            byte[] bytes = Bytes(upload);
            string url = call.SaveFile(file, bytes);
            store.Add("materials", new JsonObject
            {
                ["id"] = id,
                ["studio_id"] = studioId,
                ["page_id"] = call["page_id"],
                ["unit_type"] = call["unit_type"],
                ["unit_id"] = call["unit_id"],
                ["user_id"] = Store.Text(call.User, "id"),
                ["name"] = Path.GetFileName(upload.FileName),
                ["file"] = file,
                ["size"] = bytes.Length.ToString()
            });
            return Reply.Ok(new JsonObject
            {
                ["id"] = id,
                ["studio_id"] = studioId,
                ["url"] = url,
                ["size"] = bytes.Length.ToString()
            });
        });

        // The page's thumbnail; the one it replaces is deleted.
        api.Post("/internal/studio/uploadPageImage", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            IFormFile upload = call.File("file");
            if (upload == null)
            {
                return Reply.Fail(400, "请选择文件");
            }
            JsonObject page = store.Find("pages", call["page_id"]);
            if (page == null || Store.Text(page, "studio_id") != studioId)
            {
                return Reply.Fail(404, "场景不存在");
            }
            string old = FileName(store, Store.Text(page, "image"));
            if (old != null && old.StartsWith("pageimage/"))
            {
                File.Delete(Path.Combine(store.FilesDir, old));
            }
            page["image"] = call.SaveFile("pageimage/" + store.NewId() + ".png", Bytes(upload));
            return Reply.Ok();
        });

        // The user's presenters (stock ones as type 1, own ones as type 2, into aihuman/) and the
        // materials of the user's studios (type 3, as materialcache/<studio>/<material id>).
        api.Get("/internal/user/userMaterial", call =>
        {
            string userId = Store.Text(call.User, "id");
            JsonArray list = new JsonArray();
            foreach (JsonObject figure in store.Rows("figures"))
            {
                string owner = Store.Text(figure, "user_id");
                if (owner == "" || owner == userId)
                {
                    AddAsset(call, list, Store.Text(figure, "file"), owner == "" ? ASSET_FIGURE : ASSET_MY_FIGURE, Path.GetFileName(Store.Text(figure, "file")));
                }
            }
            HashSet<string> studioIds = new HashSet<string>();
            foreach (JsonObject studio in store.Where("studios", "user_id", userId))
            {
                studioIds.Add(Store.Text(studio, "id"));
            }
            foreach (JsonObject material in store.Where("materials", "user_id", userId))
            {
                studioIds.Add(Store.Text(material, "studio_id"));
            }
            foreach (string studioId in studioIds)
            {
                foreach (KeyValuePair<string, string> material in StudioMaterials(store, studioId))
                {
                    if (!material.Key.StartsWith("figure_"))
                    {
                        AddAsset(call, list, material.Value, ASSET_MATERIAL, studioId + "/" + CacheName(material));
                    }
                }
            }
            return Reply.Ok(new JsonObject { ["list"] = list });
        }, member: true);

        // A cloud render machine (no Token: the machine is named by its uuid): the presenters and
        // materials of the studio it renders (its own studio_id, else the studios waiting for a
        // cloud render), materials as materialcache/0/<material id>.
        api.Get("/internal/cloud/materialList", call =>
        {
            string uuid = call["machine_uuid"];
            JsonObject machine = uuid == "" ? null : store.Where("machines", "uuid", uuid).FirstOrDefault();
            JsonObject owner = uuid == "" || machine != null ? null : store.Where("users", "system_uuid", uuid).FirstOrDefault();
            if (machine == null && owner == null)
            {
                return Reply.Fail(404, "机器不存在");
            }
            if (machine != null && Store.Text(machine, "valid") != "1")
            {
                return Reply.Fail(404, "机器不在白名单中");
            }
            if (owner != null && Store.Text(owner, "member") != "true")
            {
                return Reply.Fail(403, "您还不是会员");
            }
            List<string> studioIds = new List<string>();
            string machineStudio = machine == null ? "" : Store.Text(machine, "studio_id");
            if (machineStudio != "" && machineStudio != "0")
            {
                studioIds.Add(machineStudio);
            }
            else
            {
                foreach (JsonObject studio in store.Rows("studios"))
                {
                    bool waiting = Store.Text(studio, "status") == "1" && Store.Text(studio, "cloud_render") == "true";
                    if (waiting && (owner == null || Store.Text(studio, "user_id") == Store.Text(owner, "id")))
                    {
                        studioIds.Add(Store.Text(studio, "id"));
                    }
                }
            }
            JsonArray list = new JsonArray();
            HashSet<string> names = new HashSet<string>();
            foreach (string studioId in studioIds)
            {
                foreach (KeyValuePair<string, string> material in StudioMaterials(store, studioId))
                {
                    int type = ASSET_MATERIAL;
                    string name = CacheName(material);
                    if (material.Key.StartsWith("figure_"))
                    {
                        JsonObject figure = store.Find("figures", material.Key.Substring("figure_".Length));
                        type = Store.Text(figure, "user_id") == "" ? ASSET_FIGURE : ASSET_MY_FIGURE;
                        name = Path.GetFileName(material.Value);
                    }
                    if (names.Add(type + "/" + name))
                    {
                        AddAsset(call, list, material.Value, type, name);
                    }
                }
            }
            return Reply.Ok(new JsonObject { ["list"] = list });
        }, signedIn: false);

        // The storage is a local stand-in on the studio side: fresh plain credentials each time.
        api.Get("/internal/user/ossStsToken", call =>
        {
            return Reply.Bare(new JsonObject
            {
                ["RegionId"] = "local",
                ["bucket"] = "studio-video",
                ["AccessKeyId"] = "STS." + Guid.NewGuid().ToString("N").Substring(0, 16),
                ["AccessKeySecret"] = Guid.NewGuid().ToString("N"),
                ["SecurityToken"] = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N")
            });
        });

        //===== 数字人与背景

        api.Get("/internal/studio/figureList", call =>
        {
            return Reply.Ok(Figures(store, ""));
        }, member: true);

        api.Get("/internal/studio/myFigureList", call =>
        {
            return Reply.Ok(Figures(store, Store.Text(call.User, "id")));
        }, member: true);

        api.Get("/internal/studio/backgroundList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject background in store.Rows("backgrounds"))
            {
                JsonObject item = Store.Copy(background);
                item.Remove("file");
                item["attr"]["mat_url"] = call.Url(Store.Text(background, "file"));
                list.Add(item);
            }
            return Reply.Ok(list);
        }, member: true);

        api.Get("/internal/studio/vmanList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject vman in store.Rows("vman"))
            {
                list.Add(new JsonObject { ["id"] = Store.Text(vman, "id") });
            }
            return Reply.Ok(list);
        });

        //===== 直播工具

        // The activities of that type ("ranking" or "pk") open to every studio or to this one.
        api.Get("/internal/studio/activityList", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            if (call["type"] != "ranking" && call["type"] != "pk")
            {
                return Reply.Fail(400, "活动类型错误");
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject activity in store.Where("activities", "type", call["type"]))
            {
                string owner = Store.Text(activity, "studio_id");
                if (owner == "" || owner == studioId)
                {
                    list.Add(new JsonObject { ["id"] = Store.Text(activity, "id"), ["name"] = Store.Text(activity, "name") });
                }
            }
            return Reply.Ok(list);
        });

        // 礼物排行: the gift comments of the studio counted per viewer, most gifts first (the first
        // giver first among equals). The ranking is the studio's, whichever unit asks.
        api.Get("/internal/studio/rankList", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            List<JsonObject> rows = new List<JsonObject>();
            foreach (JsonObject comment in store.Where("comments", "studio_id", studioId))
            {
                if (Store.Text(comment, "type") != "gift")
                {
                    continue;
                }
                string nickname = Store.Text(comment, "nickname");
                JsonObject row = rows.Find(x => Store.Text(x, "nickname") == nickname);
                if (row == null)
                {
                    row = new JsonObject { ["nickname"] = nickname, ["count"] = 0 };
                    rows.Add(row);
                }
                row["count"] = (int)row["count"] + 1;
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject row in rows.OrderByDescending(x => (int)x["count"]))
            {
                list.Add(row);
            }
            return Reply.Ok(list);
        });

        api.Get("/internal/studio/knowledgeBase", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            return Reply.Ok(Store.Text(store.Find("studios", studioId), "knowledge_base"));
        });

        // The lines of the studio's live pages (not its on-demand ones), in page order.
        api.Get("/internal/studio/optimizationScript", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            JsonArray lines = new JsonArray();
            foreach (JsonObject page in store.Where("pages", "studio_id", studioId))
            {
                if (Store.Text(page, "page_type") == "1")
                {
                    continue;
                }
                foreach (string line in Store.Text(page, "content").Split('\n'))
                {
                    if (line.Trim() != "")
                    {
                        lines.Add(line.Trim());
                    }
                }
            }
            return Reply.Ok(lines);
        });

        //===== 评论与互动

        api.Get("/internal/studio/commentSetting", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            JsonObject setting = StudioRow(store, "comment_settings", studioId);
            return Reply.Ok(new JsonObject
            {
                ["is_interact"] = setting == null ? "0" : Store.Text(setting, "is_interact"),
                ["proxy_url"] = Store.Text(setting, "proxy_url"),
                ["interact_type"] = setting?["interact_type"] == null ? new JsonArray() : setting["interact_type"].DeepClone()
            });
        });

        // The channels; a channel's id is the number of its comment type, as the comment settings
        // popup saves it as the studio's live_channel.
        api.Get("/internal/studio/liveChannelList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject channel in store.Rows("live_channels"))
            {
                list.Add(new JsonObject
                {
                    ["id"] = Store.Text(channel, "id"),
                    ["name"] = Store.Text(channel, "name"),
                    ["comment_type"] = (int)channel["comment_type"]
                });
            }
            return Reply.Ok(list);
        });

        // The comment groups open to every user and the user's own.
        api.Get("/internal/studio/commentGroupList", call =>
        {
            string userId = Store.Text(call.User, "id");
            JsonArray list = new JsonArray();
            foreach (JsonObject group in store.Rows("comment_groups"))
            {
                string owner = Store.Text(group, "user_id");
                if (owner == "" || owner == userId)
                {
                    list.Add(new JsonObject { ["id"] = Store.Text(group, "id"), ["name"] = Store.Text(group, "name") });
                }
            }
            return Reply.Ok(new JsonObject { ["list"] = list });
        });

        api.Get("/internal/studio/randRule", call =>
        {
            string studioId = call["studio_id"];
            if (call.Studio(studioId, false, out Reply refused) == null)
            {
                return refused;
            }
            JsonObject rule = StudioRow(store, "rand_rules", studioId);
            return Reply.Ok(new JsonObject
            {
                ["status"] = rule == null ? "0" : Store.Text(rule, "status"),
                ["rules"] = rule?["rules"] == null ? new JsonArray() : rule["rules"].DeepClone()
            });
        });

        // Counts the random-script triggers of each studio and interaction type.
        api.Post("/internal/studio/triggerRand", call =>
        {
            string studioId = call["studio_id"];
            string interactType = call["interact_type"];
            if (call.Studio(studioId, true, out Reply refused) == null)
            {
                return refused;
            }
            if (interactType != "40" && interactType != "45")
            {
                return Reply.Fail(400, "互动类型错误");
            }
            JsonObject trigger = store.Where("rand_triggers", "studio_id", studioId).FirstOrDefault(x => Store.Text(x, "interact_type") == interactType);
            if (trigger == null)
            {
                trigger = store.Add("rand_triggers", new JsonObject { ["studio_id"] = studioId, ["interact_type"] = interactType, ["count"] = 0 });
            }
            trigger["count"] = (int)trigger["count"] + 1;
            trigger["time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return Reply.Ok();
        });
    }

    /// <summary>
    /// A unit as the studio reads it; a mat_url that is a file name of the store becomes its url.
    /// </summary>
    private static JsonObject UnitOut(Call call, JsonObject unit)
    {
        JsonObject item = Store.Copy(unit);
        if (item["attr"] is not JsonObject attr)
        {
            attr = new JsonObject();
            item["attr"] = attr;
        }
        string matUrl = Store.Text(attr, "mat_url");
        if (matUrl != "" && !matUrl.Contains("://") && FileName(call.Store, matUrl) != null)
        {
            attr["mat_url"] = call.Url(matUrl);
        }
        return item;
    }

    /// <summary>
    /// The layer above every drawn unit of the page ("0" on an empty page); backgrounds and type 8
    /// units have none.
    /// </summary>
    private static int NextHierarchy(Store store, string pageId)
    {
        int next = 0;
        foreach (JsonObject unit in store.Where("units", "studio_page_id", pageId))
        {
            string type = Store.Text(unit, "unit_type");
            if (type != "1" && type != "8" && int.TryParse(Store.Text(unit["attr"] as JsonObject, "hierarchy"), out int layer))
            {
                next = Math.Max(next, layer + 1);
            }
        }
        return next;
    }

    /// <summary>
    /// The file of the material a new unit shows: one the user uploaded, a background (its kind
    /// goes to mat_type) or a presenter of the user (its kind and figure type go to the attr).
    /// Null when there is none of that id.
    /// </summary>
    private static string MaterialOfUnit(Call call, string matId, JsonObject attr)
    {
        string userId = Store.Text(call.User, "id");
        JsonObject material = call.Store.Find("materials", matId);
        if (material != null && Store.Text(material, "user_id") == userId)
        {
            return Store.Text(material, "file");
        }
        JsonObject background = call.Store.Find("backgrounds", matId);
        if (background != null)
        {
            attr["mat_type"] = Store.Text(background["attr"] as JsonObject, "mat_type");
            return Store.Text(background, "file");
        }
        JsonObject figure = call.Store.Find("figures", matId);
        string owner = Store.Text(figure, "user_id");
        if (figure != null && (owner == "" || owner == userId))
        {
            attr["mat_type"] = Store.Text(figure, "mat_type");
            attr["figure_type"] = (int)figure["figure_type"];
            return Store.Text(figure, "file");
        }
        return null;
    }

    /// <summary>
    /// The files a studio's canvas uses, by material id: what was uploaded for it and what its
    /// units show. A presenter's video is listed as "figure_&lt;id&gt;" (the studio keeps it in
    /// aihuman/); other materials under the unit's mat_id.
    /// </summary>
    private static List<KeyValuePair<string, string>> StudioMaterials(Store store, string studioId)
    {
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        HashSet<string> ids = new HashSet<string>();
        foreach (JsonObject material in store.Where("materials", "studio_id", studioId))
        {
            if (ids.Add(Store.Text(material, "id")))
            {
                list.Add(new KeyValuePair<string, string>(Store.Text(material, "id"), Store.Text(material, "file")));
            }
        }
        foreach (JsonObject unit in store.Where("units", "studio_id", studioId))
        {
            JsonObject attr = unit["attr"] as JsonObject;
            string matId = Store.Text(attr, "mat_id");
            if (matId == "")
            {
                continue;
            }
            string id = matId;
            string file;
            if (Store.Text(unit, "unit_type") == "9")
            {
                id = "figure_" + matId;
                JsonObject figure = store.Find("figures", matId);
                file = figure == null ? null : FileName(store, Store.Text(figure, "file"));
            }
            else
            {
                file = FileName(store, Store.Text(attr, "mat_url"));
            }
            if (file != null && ids.Add(id))
            {
                list.Add(new KeyValuePair<string, string>(id, file));
            }
        }
        return list;
    }

    /// <summary>
    /// The name under the files folder of a url of this server (/files/...) or of a bare file
    /// name; null for anything else or for a name that leads out of the folder.
    /// </summary>
    private static string FileName(Store store, string url)
    {
        string name = url;
        if (url.Contains("://"))
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.AbsolutePath.StartsWith("/files/"))
            {
                return null;
            }
            name = Uri.UnescapeDataString(uri.AbsolutePath.Substring("/files/".Length));
        }
        string root = Path.GetFullPath(store.FilesDir) + Path.DirectorySeparatorChar;
        if (name == "" || !Path.GetFullPath(Path.Combine(store.FilesDir, name)).StartsWith(root))
        {
            return null;
        }
        return name;
    }

    /// <summary>The cache file name of a material: its id, with ".webm" for a webm video.</summary>
    private static string CacheName(KeyValuePair<string, string> material)
    {
        return material.Key + (material.Value.EndsWith(".webm") ? ".webm" : "");
    }

    /// <summary>Bytes of a file of the files folder (0 when it is not there).</summary>
    private static long Size(Store store, string file)
    {
        FileInfo info = new FileInfo(Path.Combine(store.FilesDir, file));
        return info.Exists ? info.Length : 0;
    }

    /// <summary>An AssetLoaderItem {url, type, name, size} of a file of the files folder.</summary>
    private static void AddAsset(Call call, JsonArray list, string file, int type, string name)
    {
        string url = call.Url(file);
        list.Add(new JsonObject { ["url"] = url, ["type"] = type, ["name"] = name, ["size"] = Size(call.Store, file) });
    }

    /// <summary>The presenters of that owner ("" = stock) as AihumanData.</summary>
    private static JsonArray Figures(Store store, string owner)
    {
        JsonArray list = new JsonArray();
        foreach (JsonObject figure in store.Where("figures", "user_id", owner))
        {
            list.Add(new JsonObject
            {
                ["id"] = Store.Text(figure, "id"),
                ["title"] = Store.Text(figure, "title"),
                ["figure_type"] = (int)figure["figure_type"],
                ["scene_actions"] = figure["scene_actions"]?.DeepClone() ?? new JsonArray(),
                ["realtime"] = Store.Text(figure, "realtime")
            });
        }
        return list;
    }

    /// <summary>The row of the studio in that table, else its default row (studio_id "").</summary>
    private static JsonObject StudioRow(Store store, string table, string studioId)
    {
        return store.Where(table, "studio_id", studioId).FirstOrDefault() ?? store.Where(table, "studio_id", "").FirstOrDefault();
    }

    /// <summary>The extension of an uploaded file name when it is a plain one ("" otherwise).</summary>
    private static string Extension(string fileName)
    {
        string ext = Path.GetExtension(fileName ?? "").ToLowerInvariant();
        return ext.Length <= 10 && ext.Skip(1).All(char.IsAsciiLetterOrDigit) ? ext : "";
    }

    private static byte[] Bytes(IFormFile upload)
    {
        using MemoryStream stream = new MemoryStream();
        upload.CopyTo(stream);
        return stream.ToArray();
    }
}
