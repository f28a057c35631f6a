// Stands in for the MicroJSON helper: JSON text to Hashtable / ArrayList / string / double / bool /
// null and back, handed on to System.Text.Json. Text that is not JSON decodes to null.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

public class MicroJSON
{
    public static string jsonEncode(object json)
    {
        MemoryStream stream = new MemoryStream();
        using (Utf8JsonWriter writer = new Utf8JsonWriter(stream))
            Write(writer, json);
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    public static object jsonDecode(char[] json)
    {
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(new string(json)))
                return Read(doc.RootElement);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static void Write(Utf8JsonWriter writer, object value)
    {
        if (value == null)
            writer.WriteNullValue();
        else if (value is string)
            writer.WriteStringValue((string)value);
        else if (value is bool)
            writer.WriteBooleanValue((bool)value);
        else if (value is IDictionary)
        {
            writer.WriteStartObject();
            foreach (DictionaryEntry e in (IDictionary)value)
            {
                writer.WritePropertyName(e.Key.ToString());
                Write(writer, e.Value);
            }
            writer.WriteEndObject();
        }
        else if (value is IEnumerable)
        {
            writer.WriteStartArray();
            foreach (object item in (IEnumerable)value)
                Write(writer, item);
            writer.WriteEndArray();
        }
        else if (value is float || value is double || value is decimal)
            writer.WriteNumberValue(Convert.ToDouble(value));
        else if (value is IConvertible && !(value is char) && !(value is Enum))
            writer.WriteNumberValue(Convert.ToInt64(value));
        else
            writer.WriteStringValue(value.ToString());
    }

    private static object Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                Hashtable table = new Hashtable();
                foreach (JsonProperty p in e.EnumerateObject())
                    table[p.Name] = Read(p.Value);
                return table;
            case JsonValueKind.Array:
                ArrayList list = new ArrayList();
                foreach (JsonElement item in e.EnumerateArray())
                    list.Add(Read(item));
                return list;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                return e.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
