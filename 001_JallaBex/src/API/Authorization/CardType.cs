namespace JallaBex.API.Authorization
{
    /// <summary>
    /// The kind of device that identified a card.
    /// </summary>
    public enum CardType
    {
        Jetmix
    }
}
