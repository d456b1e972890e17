using System;

namespace JallaBex.Device.IO.Jetmix
{
    /// <summary>
    /// Names a message on the wire; BaseCommand writes it as Caption and the receiver picks the
    /// type by it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class JsonContractAttribute : Attribute
    {
        public JsonContractAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
