using System.IO;
using Newtonsoft.Json;

namespace JallaBex.Device.Manager
{
    /// <summary>
    /// Reads the settings from a JSON file on each Load, so changes to the file take effect.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly string path;

        public SettingsService(string path)
        {
            this.path = path;
        }

        public Settings Load()
        {
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(this.path));
        }
    }
}
