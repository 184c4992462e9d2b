using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The values that one savable hands to the SaveModel, by key. Each value keeps the name of its type,
/// so that a value read back from the save file comes back as the type it went in as.
/// </summary>
public class SaveDict
{
    private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() },
    };

    // A value read from the file and not yet asked for: its type's name and its JSON.
    private class StoredValue
    {
        public string typeName;
        public JsonElement json;
    }

    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public void Add(string key, object value)
    {
        values[key] = value;
    }

    /// <summary>The value under key, or defaultValue when there is none or it is of another type.</summary>
    public T GetValueOrDefault<T>(string key, T defaultValue)
    {
        object value;
        if (!values.TryGetValue(key, out value))
        {
            return defaultValue;
        }
        if (value is T)
        {
            return (T)value;
        }
        StoredValue stored = value as StoredValue;
        if (stored == null || stored.typeName != typeof(T).ToString())
        {
            return defaultValue;
        }
        try
        {
            T read = stored.json.Deserialize<T>(jsonOptions);
            return read == null ? defaultValue : read;
        }
        catch (JsonException)
        {
            return defaultValue;
        }
        catch (System.NotSupportedException)
        {
            return defaultValue;
        }
    }

    /// <summary>Writes the values as a JSON object: key to { "type": type name, "value": value }.</summary>
    public void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        foreach (KeyValuePair<string, object> pair in values)
        {
            StoredValue stored = pair.Value as StoredValue;
            if (pair.Value == null)
            {
                continue;
            }
            writer.WritePropertyName(pair.Key);
            writer.WriteStartObject();
            writer.WriteString("type", stored != null ? stored.typeName : pair.Value.GetType().ToString());
            writer.WritePropertyName("value");
            if (stored != null)
            {
                stored.json.WriteTo(writer);
            }
            else
            {
                JsonSerializer.Serialize(writer, pair.Value, pair.Value.GetType(), jsonOptions);
            }
            writer.WriteEndObject();
        }
        writer.WriteEndObject();
    }

    /// <summary>Reads what WriteJson wrote; entries that aren't of that form are left out.</summary>
    public static SaveDict ReadJson(JsonElement element)
    {
        SaveDict saveDict = new SaveDict();
        if (element.ValueKind != JsonValueKind.Object)
        {
            return saveDict;
        }
        foreach (JsonProperty property in element.EnumerateObject())
        {
            JsonElement type;
            JsonElement value;
            if (property.Value.ValueKind == JsonValueKind.Object
                && property.Value.TryGetProperty("type", out type) && type.ValueKind == JsonValueKind.String
                && property.Value.TryGetProperty("value", out value))
            {
                StoredValue stored = new StoredValue();
                stored.typeName = type.GetString();
                stored.json = value.Clone();
                saveDict.values[property.Name] = stored;
            }
        }
        return saveDict;
    }

    /// <summary>One line for the log: key=value; a dictionary's entries written out (a list by its count, empty ones left out).</summary>
    public override string ToString()
    {
        StringBuilder text = new StringBuilder();
        foreach (KeyValuePair<string, object> pair in values)
        {
            if (text.Length > 0)
            {
                text.Append(", ");
            }
            text.Append(pair.Key).Append('=').Append(Describe(pair.Value));
        }
        return text.ToString();
    }

    private static string Describe(object value)
    {
        StoredValue stored = value as StoredValue;
        if (stored != null)
        {
            return Describe(stored.json);
        }
        if (value is float)
        {
            return ((float)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        IDictionary dictionary = value as IDictionary;
        if (dictionary != null)
        {
            List<string> entries = new List<string>();
            foreach (DictionaryEntry entry in dictionary)
            {
                if (entry.Value is ICollection && ((ICollection)entry.Value).Count == 0)
                {
                    continue;
                }
                entries.Add(entry.Key + ":" + (entry.Value is ICollection ? "[" + ((ICollection)entry.Value).Count + "]" : entry.Value));
            }
            return "{" + string.Join(",", entries) + "}";
        }
        ICollection collection = value as ICollection;
        if (collection != null && !(value is string))
        {
            return "[" + collection.Count + "]";
        }
        return value == null ? "null" : value.ToString();
    }

    private static string Describe(JsonElement json)
    {
        if (json.ValueKind == JsonValueKind.Array)
        {
            return "[" + json.GetArrayLength() + "]";
        }
        if (json.ValueKind != JsonValueKind.Object)
        {
            return json.ToString();
        }
        List<string> entries = new List<string>();
        foreach (JsonProperty property in json.EnumerateObject())
        {
            if (property.Value.ValueKind == JsonValueKind.Array && property.Value.GetArrayLength() == 0)
            {
                continue;
            }
            entries.Add(property.Name + ":" + (property.Value.ValueKind == JsonValueKind.Object ? "{..}" : Describe(property.Value)));
        }
        return "{" + string.Join(",", entries) + "}";
    }
}
