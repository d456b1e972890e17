using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JallaBex.Device.API
{
    /// <summary>
    /// Represents a shake made in a Jetmix shaker.
    /// </summary>
    [DataContract]
    public class JetmixShakeDto
    {
        /// <summary>
        /// The base for the shake; can be water or milk.
        /// </summary>
        [DataMember(Name = "base")]
        public JetmixShakeBase Base { get; set; }

        /// <summary>
        /// The containers to be added to the base.
        /// </summary>
        [DataMember(Name = "containers")]
        public List<JetmixContainer> Containers { get; set; }

        /// <summary>
        /// Consistency of the shake; either liquid or creamy.
        /// </summary>
        [DataMember(Name = "consistency")]
        public JetmixShakeConsistency Consistency { get; set; }

        /// <summary>
        /// Whether to add extra powder to the shake.
        /// </summary>
        [DataMember(Name = "extraPowder")]
        public bool ExtraPulver { get; set; }

        /// <summary>
        /// Size of the shake; either small or large.
        /// </summary>
        [DataMember(Name = "size")]
        public JetmixShakeSize Size { get; set; }
    }
}
