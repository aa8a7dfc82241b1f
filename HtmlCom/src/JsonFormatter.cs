using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HtmlCom.Json_Formatter
{
    internal static class JsonFormatter
    {
        /// <summary>The JSON text indented, one member or item a line; null when it is not JSON.</summary>
        public static string Format(string json)
        {
            try
            {
                return JToken.Parse(json).ToString(Formatting.Indented);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}
