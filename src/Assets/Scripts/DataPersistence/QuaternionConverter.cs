/*
 * Saves a Quaternion as a JSON object of its four float parts and rebuilds it from such an object.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//writes a Quaternion of the save as {"x":..,"y":..,"z":..,"w":..} and reads it back
public class QuaternionConverter : JsonConverter<Quaternion>
{
    public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
    {
        new JObject { { "x", value.x }, { "y", value.y }, { "z", value.z }, { "w", value.w } }.WriteTo(writer);
    }

    public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null gives existingValue, which is the all-zero quaternion (0,0,0,0) when the
        // serializer held none.
        if (reader.TokenType == JsonToken.Null) { return existingValue; }

        JObject obj = JObject.Load(reader);
        // A missing key makes its float cast throw, so each of the four keys must be present.
        return new Quaternion((float)obj["x"], (float)obj["y"], (float)obj["z"], (float)obj["w"]);
    }
}
