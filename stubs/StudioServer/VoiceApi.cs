// Part of the stand-in for the control server of the live-streaming studio: voices, script voices, lip-sync videos, languages, speakers and membership minutes.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// The voice calls (/internal/voice/...) and the membership minutes they use up. A page's voices
/// are one row per script line (table voices): a spoken line is a silent WAV as long as the text
/// (Media), an uploaded script voice (table script_voices) is played as it is. A voice row's
/// start_time and end_time are milliseconds on its page's clock; the studio's list puts the live
/// pages one after the other on one clock, while each on-demand page keeps its own. Lip-sync
/// videos are blank placeholder files.
/// </summary>
public static class VoiceApi
{
    /// <summary>A timed script line: "mm:ss text" or "hh:mm:ss text".</summary>
    private static readonly Regex TimedLine = new Regex(@"^(?:(\d+):)?(\d{1,2}):(\d{2})\s*(.*)$");

    /// <summary>One voice a page should have: its text, its time on the page's clock, and the
    /// uploaded script voice it plays (null for a spoken line).</summary>
    private class Line
    {
        public string Content;
        public long Start;
        public long End;
        public JsonObject Upload;
    }

    public static void Map(Api api)
    {
        Store store = api.Store;

        // 生成语音: the voices of the studio's pages (page_id "" = all), kept while their script is
        // unchanged; the new spoken ones are paid with the user's membership minutes.
        api.Post("/internal/voice/createVoice", call =>
        {
            string studioId = call["studio_id"];
            string pageId = call["page_id"];
            List<JsonObject> pages = Pages(store, studioId, pageId);
            if (pageId != "" && pages.Count == 0)
            {
                return Reply.Fail(404, "场景不存在");
            }
            string spkId = Store.Text(store.Find("studios", studioId), "spk_id");
            // Preview has no lip sync, and a realtime stream renders the presenter itself.
            bool lipSync = call["stream"] != "1" && call["preview"] != "1";

            Dictionary<JsonObject, List<Line>> remake = new Dictionary<JsonObject, List<Line>>();
            double seconds = 0;
            bool anyLine = false;
            foreach (JsonObject page in pages)
            {
                List<Line> lines = Lines(store, page);
                anyLine = anyLine || lines.Count > 0;
                if (!Same(Voices(store, Store.Text(page, "id")), lines, spkId))
                {
                    remake[page] = lines;
                    seconds += lines.Where(line => line.Upload == null).Sum(line => (line.End - line.Start) / 1000.0);
                }
            }
            if (!anyLine)
            {
                return Reply.Fail(400, "没有可生成语音的脚本");
            }
            if (seconds > 0)
            {
                // 301: no minutes left at all; 302: some left, but fewer than these voices take.
                double left = SecondsLeft(store, call.User);
                if (left <= 0)
                {
                    return Reply.Fail(301, "合成时长已用完");
                }
                if (seconds > left)
                {
                    return Reply.Fail(302, "合成时长不足");
                }
                call.User["voice_seconds"] = UsedSeconds(call.User) + seconds;
            }

            int made = 0;
            foreach (JsonObject page in pages)
            {
                string id = Store.Text(page, "id");
                if (remake.TryGetValue(page, out List<Line> lines))
                {
                    foreach (JsonObject old in Voices(store, id))
                    {
                        store.Remove("voices", old);
                    }
                    for (int seq = 0; seq < lines.Count; seq++)
                    {
                        store.Add("voices", MakeVoice(call, studioId, page, lines[seq], seq, spkId));
                        made++;
                    }
                }
                List<JsonObject> voices = Voices(store, id);
                foreach (JsonObject voice in voices)
                {
                    if (lipSync && Store.Text(voice, "video") == "")
                    {
                        string name = $"videos/{studioId}/{id}/{Store.Text(voice, "id")}.mp4";
                        voice["video"] = call.Url(name);
                        voice["video_size"] = FileSize(store, name).ToString();
                    }
                }
                page["voice_duration"] = (Length(voices) / 1000.0).ToString(CultureInfo.InvariantCulture);
            }
            SpiderSocket.Log($"createVoice studio {studioId}: {made} voices made, {seconds:0.#} s of minutes used");
            return Reply.Ok(new JsonObject
            {
                ["studio_status"] = "2",
                ["index"] = 0
            });
        });

        // 语音列表: the voice rows of a page, or of all the studio's pages in page order.
        api.Get("/internal/voice/studioVoiceList", call =>
        {
            string pageId = call["page_id"];
            JsonArray list = new JsonArray();
            long offset = 0;
            foreach (JsonObject page in Pages(store, call["studio_id"], pageId))
            {
                List<JsonObject> voices = Voices(store, Store.Text(page, "id"));
                // The live pages of the whole studio play one after the other on one clock.
                bool live = pageId == "" && Store.Text(page, "page_type") != "1";
                foreach (JsonObject voice in voices)
                {
                    JsonObject row = Store.Copy(voice);
                    row.Remove("spk_id");
                    if (live)
                    {
                        row["start_time"] = Number(voice, "start_time") + offset;
                        row["end_time"] = Number(voice, "end_time") + offset;
                    }
                    list.Add(row);
                }
                if (live)
                {
                    offset += Length(voices);
                }
            }
            return Reply.Ok(list);
        });

        // 脚本配音: the uploaded voices of a page, in their order.
        api.Get("/internal/voice/scriptVoiceList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject row in ScriptVoices(store, call["studio_id"], call["page_id"]))
            {
                list.Add(new JsonObject
                {
                    ["id"] = Store.Text(row, "id"),
                    ["content"] = Store.Text(row, "content")
                });
            }
            return Reply.Ok(list);
        });

        // 上传脚本配音: an mp3 or wav for the page, which from then on speaks its uploaded voices.
        api.Post("/internal/voice/uploadScriptVoice", call =>
        {
            string studioId = call["studio_id"];
            JsonObject page = Pages(store, studioId, call["page_id"]).FirstOrDefault();
            IFormFile file = call.File("file");
            if (page == null)
            {
                return Reply.Fail(404, "场景不存在");
            }
            if (file == null)
            {
                return Reply.Fail(400, "请选择音频文件");
            }
            string ext = Path.GetExtension(file.FileName).ToLowerInvariant();
            using MemoryStream stream = new MemoryStream();
            file.CopyTo(stream);
            byte[] bytes = stream.ToArray();
            double seconds = AudioSeconds(bytes, ext);
            if (seconds <= 0)
            {
                return Reply.Fail(400, "只支持mp3、wav格式的音频");
            }
            string id = store.NewId();
            string url = call.SaveFile($"scriptvoices/{studioId}/{Store.Text(page, "id")}/{id}{ext}", bytes);
            store.Add("script_voices", new JsonObject
            {
                ["id"] = id,
                ["studio_id"] = studioId,
                ["page_id"] = Store.Text(page, "id"),
                ["content"] = Path.GetFileName(file.FileName),
                ["url"] = url,
                ["size"] = bytes.Length.ToString(),
                ["duration"] = (long)Math.Round(seconds * 1000)
            });
            page["voice_type"] = "2";
            return Reply.Ok(new JsonObject
            {
                ["id"] = id,
                ["studio_id"] = studioId,
                ["url"] = url,
                ["size"] = bytes.Length.ToString()
            });
        });

        api.Post("/internal/voice/delScriptVoice", call =>
        {
            JsonObject row = store.Find("script_voices", call["id"]);
            if (row == null || Store.Text(row, "studio_id") != call["studio_id"])
            {
                return Reply.Fail(404, "配音不存在");
            }
            store.Remove("script_voices", row);
            return Reply.Ok();
        });

        // 上移: the voice changes places with the one before it on its page.
        api.Post("/internal/voice/orderScriptVoice", call =>
        {
            List<JsonObject> rows = ScriptVoices(store, call["studio_id"], call["page_id"]);
            int index = rows.FindIndex(row => Store.Text(row, "id") == call["id"]);
            if (index < 0)
            {
                return Reply.Fail(404, "配音不存在");
            }
            if (index > 0)
            {
                JsonArray table = store.Table("script_voices");
                table.Remove(rows[index]);
                table.Insert(table.IndexOf(rows[index - 1]), rows[index]);
            }
            return Reply.Ok();
        });

        // 对嘴视频: a video studio (studio_type 1), which exports and renders, gets one video of the
        // whole studio; a live studio one per page that has voices, made from them.
        api.Get("/internal/voice/lipSyncVideo", call =>
        {
            string studioId = call["studio_id"];
            if (Store.Text(store.Find("studios", studioId), "studio_type") == "1")
            {
                string whole = $"lipsync/{studioId}.mp4";
                return Reply.Ok(new JsonObject
                {
                    ["page_id"] = "",
                    ["final_output2"] = call.Url(whole),
                    ["size"] = FileSize(store, whole)
                });
            }
            JsonArray list = new JsonArray();
            foreach (JsonObject page in Pages(store, studioId, ""))
            {
                string pageId = Store.Text(page, "id");
                if (Voices(store, pageId).Count == 0)
                {
                    continue;
                }
                string name = $"lipsync/{studioId}/{pageId}.mp4";
                list.Add(new JsonObject
                {
                    ["page_id"] = pageId,
                    ["final_output2"] = call.Url(name),
                    ["size"] = FileSize(store, name)
                });
            }
            return Reply.Ok(list);
        });

        api.Get("/internal/voice/languageList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject row in store.Rows("languages"))
            {
                list.Add(new JsonObject
                {
                    ["key"] = Store.Text(row, "key"),
                    ["name"] = Store.Text(row, "name")
                });
            }
            return Reply.Ok(list);
        });

        api.Get("/internal/voice/speakerList", call =>
        {
            JsonArray list = new JsonArray();
            foreach (JsonObject row in store.Where("speakers", "lang", call["lang"]))
            {
                list.Add(new JsonObject
                {
                    ["id"] = Store.Text(row, "id"),
                    ["name"] = Store.Text(row, "name")
                });
            }
            return Reply.Ok(list);
        });

        // 剩余合成时长: minutes, as text.
        api.Get("/internal/user/memberDuration", call =>
        {
            return Reply.Ok((SecondsLeft(store, call.User) / 60).ToString("0.##", CultureInfo.InvariantCulture));
        }, member: true);
    }

    /// <summary>The studio's pages in their order, or only the one of that id when pageId is set.</summary>
    private static List<JsonObject> Pages(Store store, string studioId, string pageId)
    {
        return store.Where("pages", "studio_id", studioId)
            .Where(page => pageId == "" || Store.Text(page, "id") == pageId)
            .ToList();
    }

    /// <summary>The voice rows of a page, in their order.</summary>
    private static List<JsonObject> Voices(Store store, string pageId)
    {
        return store.Where("voices", "page_id", pageId).OrderBy(voice => Number(voice, "seq")).ToList();
    }

    private static List<JsonObject> ScriptVoices(Store store, string studioId, string pageId)
    {
        return store.Where("script_voices", "page_id", pageId)
            .Where(row => Store.Text(row, "studio_id") == studioId)
            .ToList();
    }

    /// <summary>
    /// The voices the page's script asks for: its uploaded voices one after the other when its
    /// voice_type is "2", else one per non-empty line of its content; a line of a timed script
    /// (text_type "2") starts at its time, any other after the line before it.
    /// </summary>
    private static List<Line> Lines(Store store, JsonObject page)
    {
        List<Line> lines = new List<Line>();
        long end = 0;
        if (Store.Text(page, "voice_type") == "2")
        {
            foreach (JsonObject upload in ScriptVoices(store, Store.Text(page, "studio_id"), Store.Text(page, "id")))
            {
                lines.Add(new Line { Content = Store.Text(upload, "content"), Start = end, End = end + Number(upload, "duration"), Upload = upload });
                end = lines[lines.Count - 1].End;
            }
            return lines;
        }
        bool timed = Store.Text(page, "text_type") == "2";
        foreach (string raw in Store.Text(page, "content").Split('\n'))
        {
            string text = raw.Trim();
            long start = end;
            Match time = timed ? TimedLine.Match(text) : Match.Empty;
            if (time.Success)
            {
                int hours = time.Groups[1].Success ? int.Parse(time.Groups[1].Value) : 0;
                start = ((hours * 60 + int.Parse(time.Groups[2].Value)) * 60 + int.Parse(time.Groups[3].Value)) * 1000L;
                text = time.Groups[4].Value.Trim();
            }
            if (text == "")
            {
                continue;
            }
            end = start + (long)Math.Round(Media.Seconds(text) * 1000);
            lines.Add(new Line { Content = text, Start = start, End = end });
        }
        return lines;
    }

    /// <summary>Whether the page's voice rows are already the voices its script asks for.</summary>
    private static bool Same(List<JsonObject> voices, List<Line> lines, string spkId)
    {
        if (voices.Count != lines.Count)
        {
            return false;
        }
        for (int i = 0; i < lines.Count; i++)
        {
            JsonObject voice = voices[i];
            Line line = lines[i];
            bool source = line.Upload == null
                ? Store.Text(voice, "voice_type") == "1" && Store.Text(voice, "spk_id") == spkId
                : Store.Text(voice, "voice_type") == "2" && Store.Text(voice, "voice") == Store.Text(line.Upload, "url");
            if (!source || Store.Text(voice, "content") != line.Content
                || Number(voice, "start_time") != line.Start || Number(voice, "end_time") != line.End)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>A voice row of the page: a spoken line gets its silent WAV, an uploaded voice
    /// plays its file.</summary>
    private static JsonObject MakeVoice(Call call, string studioId, JsonObject page, Line line, int seq, string spkId)
    {
        string id = call.Store.NewId();
        string pageId = Store.Text(page, "id");
        string voice;
        string size;
        if (line.Upload == null)
        {
            byte[] wav = Media.SilentWav(line.Content);
            voice = call.SaveFile($"voices/{studioId}/{pageId}/{id}.wav", wav);
            size = wav.Length.ToString();
        }
        else
        {
            voice = Store.Text(line.Upload, "url");
            size = Store.Text(line.Upload, "size");
        }
        string pageType = Store.Text(page, "page_type");
        return new JsonObject
        {
            ["id"] = id,
            ["page_id"] = pageId,
            ["page_type"] = pageType == "" ? "0" : pageType,
            ["voice_type"] = line.Upload == null ? "1" : "2",
            ["voice_status"] = "2",
            ["content"] = line.Content,
            ["start_time"] = line.Start,
            ["end_time"] = line.End,
            ["voice"] = voice,
            ["voice_size"] = size,
            ["video"] = "",
            ["video_size"] = "0",
            ["seq"] = seq,
            ["spk_id"] = line.Upload == null ? spkId : ""
        };
    }

    /// <summary>How long the page's voices take: the end of the last one, in ms.</summary>
    private static long Length(List<JsonObject> voices)
    {
        return voices.Count == 0 ? 0 : voices.Max(voice => Number(voice, "end_time"));
    }

    /// <summary>A number field of a row (ms, a position), 0 when missing.</summary>
    private static long Number(JsonObject row, string field)
    {
        string text = Store.Text(row, field);
        return text == "" ? 0 : (long)Math.Round(double.Parse(text, CultureInfo.InvariantCulture));
    }

    private static long FileSize(Store store, string name)
    {
        return new FileInfo(Path.Combine(store.FilesDir, name)).Length;
    }

    private static double UsedSeconds(JsonObject user)
    {
        return user["voice_seconds"]?.GetValue<double>() ?? 0;
    }

    /// <summary>The speech a user may still have made: a member has the store's member_minutes,
    /// less what his voices took; anyone else has none.</summary>
    private static double SecondsLeft(Store store, JsonObject user)
    {
        if (user["member"]?.GetValue<bool>() != true)
        {
            return 0;
        }
        double minutes = store.Root["member_minutes"]?.GetValue<double>() ?? 0;
        return Math.Max(0, minutes * 60 - UsedSeconds(user));
    }

    /// <summary>
    /// The length of an uploaded voice in seconds: a WAV by its header, an MP3 by the bit rate of
    /// its first frame (constant bit rate); 0 when the bytes are neither.
    /// </summary>
    private static double AudioSeconds(byte[] bytes, string ext)
    {
        if (ext == ".wav" && bytes.Length >= 12 && System.Text.Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF")
        {
            int byteRate = 0;
            for (int at = 12; at + 8 <= bytes.Length; at += 8 + BitConverter.ToInt32(bytes, at + 4))
            {
                string chunk = System.Text.Encoding.ASCII.GetString(bytes, at, 4);
                if (chunk == "fmt " && at + 20 <= bytes.Length)
                {
                    byteRate = BitConverter.ToInt32(bytes, at + 16);
                }
                else if (chunk == "data" && byteRate > 0)
                {
                    return (double)BitConverter.ToInt32(bytes, at + 4) / byteRate;
                }
            }
            return 0;
        }
        if (ext == ".mp3")
        {
            int at = 0;
            if (bytes.Length >= 10 && System.Text.Encoding.ASCII.GetString(bytes, 0, 3) == "ID3")
            {
                at = 10 + ((bytes[6] & 0x7f) << 21 | (bytes[7] & 0x7f) << 14 | (bytes[8] & 0x7f) << 7 | (bytes[9] & 0x7f));
            }
            int[] mpeg1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
            int[] mpeg2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
            for (; at + 3 < bytes.Length; at++)
            {
                // A frame header: 11 sync bits, a version, layer III, a bit rate.
                int version = bytes[at + 1] >> 3 & 3;
                int bitrate = bytes[at + 2] >> 4;
                if (bytes[at] == 0xff && (bytes[at + 1] & 0xe0) == 0xe0 && version != 1
                    && (bytes[at + 1] >> 1 & 3) == 1 && bitrate > 0 && bitrate < 15)
                {
                    int kbps = version == 3 ? mpeg1[bitrate] : mpeg2[bitrate];
                    return (bytes.Length - at) * 8.0 / (kbps * 1000);
                }
            }
        }
        return 0;
    }
}
