namespace JallaBex.Rest
{
    /// <summary>
    /// Why the backend did not accept an event.
    /// </summary>
    public class EventError
    {
        public EventError(string message, bool isServerUnreachable)
        {
            this.Message = message;
            this.IsServerUnreachable = isServerUnreachable;
        }

        /// <summary>
        /// The backend's text, or what failed.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// True when the backend gave no answer, timed out or failed with a 5xx status.
        /// </summary>
        public bool IsServerUnreachable { get; private set; }
    }
}
