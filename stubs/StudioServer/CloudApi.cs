// Part of the stand-in for the control server of the live-streaming studio: the calls of the cloud
// machines (table "machines"), the render machines and the cloud-live machines.
using System.Text.Json.Nodes;

/// <summary>
/// Cloud machines are known by their machine_uuid: rows {id, uuid, kind ("render" | "live"), valid
/// (1 = on the white list), studio_id (int: the studio it renders or takes over, 0 = none)}, a live
/// machine also with the push_url and server it streams to. A render machine polls for a studio
/// waiting to be rendered in the cloud (status "1" generating and cloud_render true) and reports the
/// job's end. A live machine polls for a live studio waiting for a cloud live (studio_type 2 and
/// cloud_live true, set by the owner's updateStudio): taking it over starts the takeover (studioStart
/// to the owner's sockets);
/// livingOpenStatus "15" or "20" ends it (studioEnd). Machines call without a user's token.
/// </summary>
public static class CloudApi
{
    /// <summary>The stream setting of a takeover: the cloud-live machine pushes a realtime stream.</summary>
    public const int TAKEOVER_STREAM = 1;

    public static void Map(Api api, MainSocket hub)
    {
        Store store = api.Store;
        api.Get("/internal/cloud/validMachine", call =>
        {
            JsonObject machine = store.Where("machines", "uuid", call["machine_uuid"]).FirstOrDefault();
            return Reply.Ok(new JsonObject
            {
                ["valid"] = Store.Text(machine, "valid") == "1" ? 1 : 0,
                ["studio_id"] = machine != null ? (int)machine["studio_id"] : 0
            });
        }, signedIn: false);

        api.Post("/internal/cloud/processRenderData", call =>
        {
            JsonObject machine = Machine(store, call["machine_uuid"], "render");
            if (machine == null)
            {
                return Reply.Fail(404, "机器不在白名单中");
            }
            string status = call["status"];
            if (status == "start")
            {
                JsonObject job = store.Find("studios", Store.Text(machine, "studio_id"));
                if (Store.Text(job, "status") != "1")
                {
                    job = store.Rows("studios").FirstOrDefault(studio => Store.Text(studio, "status") == "1"
                        && Store.Text(studio, "cloud_render") == "true" && !Held(store, studio));
                    machine["studio_id"] = job != null ? int.Parse(Store.Text(job, "id")) : 0;
                }
                return Reply.Ok(new JsonObject { ["valid"] = 1, ["studio_id"] = (int)machine["studio_id"] });
            }
            if (status != "success" && status != "fail")
            {
                return Reply.Fail(400, "未知状态");
            }
            JsonObject studio = store.Find("studios", call["studio_id"]);
            if (studio == null || Store.Text(machine, "studio_id") != call["studio_id"])
            {
                return Reply.Fail(404, "没有这个渲染任务");
            }
            // 渲染结束: the video is kept under its object name, or the job failed with its reason.
            if (status == "success")
            {
                studio["status"] = "2";
                studio["object_name"] = call["object_name"];
            }
            else
            {
                studio["status"] = "3";
                studio["err_msg"] = call["err_msg"];
            }
            machine["studio_id"] = 0;
            SpiderSocket.Log($"cloud render {status} studio={call["studio_id"]}");
            return Reply.Ok();
        }, signedIn: false);

        api.Post("/internal/cloud/livingOpenStatus", call =>
        {
            string status = call["status"];
            JsonObject studio = call.Studio(call["studio_id"], true, out Reply refused);
            if (studio == null)
            {
                return refused;
            }
            if (status != "10" && status != "15" && status != "20")
            {
                return Reply.Fail(400, "未知状态");
            }
            studio["living_open_status"] = status;
            if (status != "10")
            {
                // 接管结束: the machines let the studio go, and it waits for no cloud live any more.
                List<JsonObject> machines = store.Rows("machines").Where(machine => Store.Text(machine, "kind") == "live"
                    && Store.Text(machine, "studio_id") == Store.Text(studio, "id")).ToList();
                machines.ForEach(machine => machine["studio_id"] = 0);
                studio["cloud_live"] = false;
                if (machines.Count > 0)
                {
                    SpiderSocket.Log($"cloud live takeover ended studio={Store.Text(studio, "id")}");
                    hub.SendToUser(Store.Text(studio, "user_id"), MainSocket.Frame("system.success", "studioEnd", new JsonObject
                    {
                        ["studio_id"] = int.Parse(Store.Text(studio, "id"))
                    }));
                }
            }
            return Reply.Ok();
        });

        api.Get("/internal/cloud/livingData", call =>
        {
            JsonObject machine = Machine(store, call["machine_uuid"], "live");
            if (machine == null)
            {
                return Reply.Fail(404, "机器不在白名单中");
            }
            JsonObject studio = store.Find("studios", Store.Text(machine, "studio_id"));
            if (studio == null)
            {
                studio = store.Rows("studios").FirstOrDefault(row => Store.Text(row, "studio_type") == "2"
                    && Store.Text(row, "cloud_live") == "true" && !Held(store, row));
                machine["studio_id"] = studio != null ? int.Parse(Store.Text(studio, "id")) : 0;
                store.Save();
                if (studio != null)
                {
                    // 接管开始
                    SpiderSocket.Log($"cloud live takeover started studio={Store.Text(studio, "id")}");
                    hub.SendToUser(Store.Text(studio, "user_id"), MainSocket.Frame("system.success", "studioStart", new JsonObject
                    {
                        ["studio_id"] = int.Parse(Store.Text(studio, "id")),
                        ["stream"] = TAKEOVER_STREAM,
                        ["push_addr"] = Store.Text(machine, "push_url")
                    }));
                }
            }
            JsonObject owner = store.Find("users", Store.Text(studio, "user_id"));
            return Reply.Ok(new JsonObject
            {
                ["studio_id"] = (int)machine["studio_id"],
                ["token"] = Store.Text(owner, "token"),
                ["push_url"] = studio != null ? Store.Text(machine, "push_url") : "",
                ["server"] = studio != null ? Store.Text(machine, "server") : ""
            });
        }, signedIn: false);
    }

    /// <summary>The white-listed machine of that uuid and kind, or null.</summary>
    private static JsonObject Machine(Store store, string uuid, string kind)
    {
        return store.Where("machines", "uuid", uuid).FirstOrDefault(machine => Store.Text(machine, "kind") == kind && Store.Text(machine, "valid") == "1");
    }

    /// <summary>Whether a machine already renders or takes over that studio.</summary>
    private static bool Held(Store store, JsonObject studio)
    {
        return store.Rows("machines").Any(machine => Store.Text(machine, "studio_id") == Store.Text(studio, "id"));
    }
}
