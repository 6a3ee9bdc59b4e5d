// Stand-in for the copy of LitJSON that the AnyThink (TopOn) SDK for Unity bundles: AnyThinkAds.ThirdParty.LitJson.JsonMapper.
// ToJson really serialises, handing on to Newtonsoft.Json (compact, without the game's global settings).
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace AnyThinkAds.ThirdParty.LitJson
{
    public static class JsonMapper
    {
        public static string ToJson(object obj)
        {
            StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
            JsonSerializer.Create().Serialize(writer, obj);
            return writer.ToString();
        }
    }
}
