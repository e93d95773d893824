// Part of the stand-in for the control server of the live-streaming studio: its store. Everything the
// server keeps (users, studios, pages, units, materials, voices, ...) is one JSON document, read from
// the store file at start (from seed.json when there is none yet) and written back after each change.
// Uploaded and generated files sit in the folder "files" beside the store file.
using System.Text.Json;
using System.Text.Json.Nodes;

public class Store
{
    private readonly string path;

    /// <summary>The whole document; each table is an array of objects under its name.</summary>
    public readonly JsonObject Root;

    /// <summary>Where uploaded and generated files are kept; served under /files/.</summary>
    public readonly string FilesDir;

    /// <summary>Held while a call reads or changes the store.</summary>
    public readonly object Gate = new object();

    public Store(string path)
    {
        this.path = Path.GetFullPath(path);
        string seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
        Root = JsonNode.Parse(File.ReadAllText(File.Exists(this.path) ? this.path : seed)).AsObject();
        FilesDir = Path.Combine(Path.GetDirectoryName(this.path), "files");
        Directory.CreateDirectory(FilesDir);
    }

    public JsonArray Table(string name)
    {
        if (Root[name] == null)
        {
            Root[name] = new JsonArray();
        }
        return Root[name].AsArray();
    }

    public IEnumerable<JsonObject> Rows(string table)
    {
        return Table(table).Select(row => row.AsObject());
    }

    /// <summary>The rows of the table whose field has the value (compared as text).</summary>
    public IEnumerable<JsonObject> Where(string table, string field, string value)
    {
        return Rows(table).Where(row => Text(row, field) == value);
    }

    /// <summary>The row of the table with that id, or null.</summary>
    public JsonObject Find(string table, string id)
    {
        return Where(table, "id", id).FirstOrDefault();
    }

    public JsonObject Add(string table, JsonObject row)
    {
        Table(table).Add(row);
        return row;
    }

    public void Remove(string table, JsonObject row)
    {
        Table(table).Remove(row);
    }

    /// <summary>A new id, unique in the whole store.</summary>
    public string NewId()
    {
        int next = (int)Root["next_id"] + 1;
        Root["next_id"] = next;
        return next.ToString();
    }

    /// <summary>A field as text ("" when missing), whatever its JSON type.</summary>
    public static string Text(JsonObject row, string field)
    {
        JsonNode node = row?[field];
        if (node == null)
        {
            return "";
        }
        return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
    }

    /// <summary>A deep copy of a row.</summary>
    public static JsonObject Copy(JsonObject row)
    {
        return JsonNode.Parse(row.ToJsonString()).AsObject();
    }

    public void Save()
    {
        File.WriteAllText(path, Root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }
}
