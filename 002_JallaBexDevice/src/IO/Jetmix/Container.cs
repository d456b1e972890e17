using Newtonsoft.Json;

namespace JallaBex.Device.IO.Jetmix
{
    /// <summary>
    /// Container model for a jetmix device
    /// </summary>
    public class Container
    {
        /// <summary>
        /// Container id
        /// </summary>
        [JsonProperty(PropertyName = "Number")]
        public int Id { get; set; }

        /// <summary>
        /// Container flavor
        /// </summary>
        [JsonProperty(PropertyName = "Flavor")]
        public Flavor Flavor { get; set; }

        /// <summary>
        /// Container current filllevel
        /// </summary>
        [JsonProperty(PropertyName = "FillLevel")]
        public uint CurrentFillLevel { get; set; }

        /// <summary>
        /// Container maximum filllevel
        /// </summary>
        [JsonProperty(PropertyName = "ContainerMaxFillLevel")]
        public uint MaximumFillLevel { get; set; }

        /// <summary>
        /// Container position
        /// </summary>
        [JsonProperty(PropertyName = "ContainerPosition")]
        public string Position { get; set; }
    }
}
