using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//writes a Vector3 of the save as {"x":..,"y":..,"z":..} and reads it back
public class Vector3Converter : JsonConverter<Vector3>
{
    public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("x");
        writer.WriteValue(value.x);
        writer.WritePropertyName("y");
        writer.WriteValue(value.y);
        writer.WritePropertyName("z");
        writer.WriteValue(value.z);
        writer.WriteEndObject();
    }

    public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null) { return existingValue; }

        JObject obj = JObject.Load(reader);
        return new Vector3((float)obj["x"], (float)obj["y"], (float)obj["z"]);
    }
}
