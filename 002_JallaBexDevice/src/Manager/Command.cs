using log4net;

namespace JallaBex.Device.Manager
{
    /// <summary>
    /// A command that the device manager runs once.
    /// </summary>
    public abstract class Command
    {
        protected readonly ILog logger;

        protected Command(long id, long optlock)
        {
            this.logger = LogManager.GetLogger(this.GetType());
            this.Id = id;
            this.Optlock = optlock;
        }

        public long Id { get; private set; }

        /// <summary>
        /// Version of the command for optimistic locking.
        /// </summary>
        public long Optlock { get; private set; }

        /// <summary>
        /// Runs the command; true when it succeeded.
        /// </summary>
        public abstract bool Execute();
    }
}
