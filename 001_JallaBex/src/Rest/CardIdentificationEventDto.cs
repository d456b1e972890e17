using System.Runtime.Serialization;
using JallaBex.API.Authorization;

namespace JallaBex.Rest
{
    /// <summary>
    /// An event of a device that identified a card; posted to the backend under Url.
    /// </summary>
    [DataContract]
    public abstract class CardIdentificationEventDto
    {
        /// <summary>
        /// The card number as the backend knows it.
        /// </summary>
        [DataMember(Name = "cardInformation")]
        public string CardInformation { get; set; }

        /// <summary>
        /// The kind of device that read the card.
        /// </summary>
        [DataMember(Name = "cardType")]
        public CardType CardType { get; set; }

        /// <summary>
        /// Path of the backend endpoint, relative to the domain.
        /// </summary>
        public abstract string Url { get; }
    }
}
