using System.ServiceModel;

namespace JallaBex.Device.API {
    /// <summary>
    /// Serialized as its numeric value because there is no EnumMember mapping, so reordering these
    /// members changes what Small and Large mean on the wire.
    /// </summary>
    public enum JetmixShakeSize {
        /// <summary>
        /// Small-sized shake.
        /// </summary>
        Small,

        /// <summary>
        /// Large-sized shake.
        /// </summary>
        Large
    }

    /// <summary>
    /// Liquid comes first, so it is the default value when a shake omits consistency.
    /// </summary>
    public enum JetmixShakeConsistency {
        /// <summary>
        /// Liquid consistency.
        /// </summary>
        Liquid,

        /// <summary>
        /// Creamy consistency.
        /// </summary>
        Creamy
    }

    /// <summary>
    /// Liquid bases for shakes.
    /// </summary>
    public enum JetmixShakeBase {
        /// <summary>
        /// Water base.
        /// </summary>
        Water,

        /// <summary>
        /// Milk base.
        /// </summary>
        Milk
    }
}
