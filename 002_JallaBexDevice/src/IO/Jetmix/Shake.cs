using System.Collections.Generic;
using Newtonsoft.Json;

namespace JallaBex.Device.IO.Jetmix
{
    /// <summary>
    /// Jetmix shake model
    /// </summary>
    public class Shake
    {
        /// <summary>
        /// Selected shake base (milk/water)
        /// </summary>
        [JsonProperty(PropertyName = "Base")]
        public ShakeBase Base { get; set; }

        /// <summary>
        /// List of selected containers for the shake
        /// </summary>
        [JsonProperty(PropertyName = "Containers")]
        public List<Container> Containers { get; set; }

        /// <summary>
        /// The consistency of the shake
        /// </summary>
        [JsonProperty(PropertyName = "Consistency")]
        public ShakeConsistency Consistency { get; set; }

        /// <summary>
        /// Indicates wheter extra pulver was requested for the shake
        /// </summary>
        [JsonProperty(PropertyName = "ExtraPulver")]
        public bool ExtraPulver { get; set; }

        /// <summary>
        /// The size of the shake
        /// </summary>
        [JsonProperty(PropertyName = "Size")]
        public ShakeSize Size { get; set; }
        
        /// <summary>
        /// Leaves out containers to keep log lines short.
        /// </summary>
        public override string ToString()
        {
            return $"{this.GetType().Name} (base={this.Base.ToString()}, size={this.Size.ToString()}, extraPulver={this.ExtraPulver})";
        }
    }
}
