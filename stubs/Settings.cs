/*
 * Stand-in for the back office's plug-in settings entries: a list of keyed entries kept as the
 * text of one settings record, each entry keeping its kind through a round trip.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Resto.Common.Plugins
{
    public abstract class Setting
    {
        public string Key { get; set; }
    }

    public class TextBox : Setting
    {
        public string LabelText { get; set; }
        public bool IsReadonly { get; set; }
        public string Value { get; set; }
    }

    public static class PluginSettingsService
    {
        static readonly JsonSerializerSettings Kinds = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        public static List<Setting> Deserialize(string rawValue)
        {
            return JsonConvert.DeserializeObject<List<Setting>>(rawValue, Kinds);
        }

        public static string Serialize(List<Setting> settings)
        {
            return JsonConvert.SerializeObject(settings, Kinds);
        }
    }
}
