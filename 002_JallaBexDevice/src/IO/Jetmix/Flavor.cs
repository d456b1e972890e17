using Newtonsoft.Json;

namespace JallaBex.Device.IO.Jetmix
{
    /// <summary>
    /// Jetmix flavor model
    /// </summary>
    public class Flavor
    {
        /// <summary>
        /// Name of the flavor
        /// </summary>
        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
    }
}
