/*
 * Saves a Vector3 as a JSON object of x, y and z and rebuilds it from such an object.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

//writes a Vector3 of the save as {"x":..,"y":..,"z":..} and reads it back
public class Vector3Converter : JsonConverter<Vector3>
{
    public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
    {
        new JObject { { "x", value.x }, { "y", value.y }, { "z", value.z } }.WriteTo(writer);
    }

    public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null gives existingValue, which is Vector3.zero when the serializer held none.
        if (reader.TokenType == JsonToken.Null) { return existingValue; }

        JObject obj = JObject.Load(reader);
        // A missing key makes its float cast throw.
        return new Vector3((float)obj["x"], (float)obj["y"], (float)obj["z"]);
    }
}
