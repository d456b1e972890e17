/*
 * Gives every Jetmix wire object a fresh Guid Id and a Caption read from the JsonContract on its
 * runtime type, and the receiver maps Caption back to a class. Json.NET consults ShouldSerializeId
 * to decide whether Id is written, and the internal flags steer dispatch of received messages.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;

namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseCommand
    {
        public Guid Id { get; set; }

        public string Caption { get; set; }

        public BaseCommand()
        {
            this.Id = Guid.NewGuid();
            // A concrete type without any JsonContract, its own or inherited, makes
            // GetJsonContract return null, so this line throws.
            this.Caption = this.GetJsonContract().Name;
        }

        public virtual bool ShouldSerializeId() 
        {
            return true;
        }

        internal virtual bool IsNotification { get; set; }

        internal virtual bool IsResponse { get; set; }

        protected JsonContractAttribute GetJsonContract()
        {
            return this.GetType().GetCustomAttribute<JsonContractAttribute>(true);
        }
    }
}
