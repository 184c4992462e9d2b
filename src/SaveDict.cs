using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// The values that one savable hands to the SaveModel, by key. Each value keeps the name of its type,
/// so that a value read back from the save file comes back as the type it went in as.
/// </summary>
public class SaveDict
{
    public static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
    {
        IncludeFields = true,
        Converters = { new JsonStringEnumConverter() },
    };

    private class SavedValue
    {
        public string type;
        public JsonElement value;
    }

    [JsonInclude]
    private Dictionary<string, SavedValue> values = new Dictionary<string, SavedValue>();

    public void Add(string key, object value)
    {
        values[key] = new SavedValue { type = value.GetType().ToString(), value = JsonSerializer.SerializeToElement(value, value.GetType(), jsonOptions) };
    }

    /// <summary>The value under key, or defaultValue when there is none or it is of another type.</summary>
    public T GetValueOrDefault<T>(string key, T defaultValue)
    {
        SavedValue saved;
        if (!values.TryGetValue(key, out saved) || saved.type != typeof(T).ToString())
        {
            return defaultValue;
        }
        return saved.value.Deserialize<T>(jsonOptions);
    }

    /// <summary>One line for the log: key=value, each value as it is saved.</summary>
    public override string ToString()
    {
        return string.Join(", ", values.Select(pair => pair.Key + "=" +
            (pair.Value.value.ValueKind == JsonValueKind.String ? pair.Value.value.GetString() : pair.Value.value.GetRawText())));
    }
}
