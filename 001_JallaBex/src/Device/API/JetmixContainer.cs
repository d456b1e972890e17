using System.Runtime.Serialization;

namespace JallaBex.Device.API
{
    /// <summary>
    /// A container of a Jetmix shaker that adds its flavor to a shake.
    /// </summary>
    [DataContract]
    public class JetmixContainer
    {
        /// <summary>
        /// Number of the container in the machine.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Position of the container in the machine.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Current fill level as a share of the maximum fill level.
        /// </summary>
        [DataMember(Name = "fillPercentage")]
        public double FillPercentage { get; set; }

        /// <summary>
        /// Name of the flavor in the container.
        /// </summary>
        [DataMember(Name = "flavor")]
        public string Flavor { get; set; }
    }
}
