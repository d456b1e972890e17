/*
 * A reply that names the answered request's Id in RequestId; its own Id is left out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseResponse : BaseMessage
    {
        public Guid RequestId { get; set; }

        internal override bool IsResponse
        {
            get
            {
                return true;
            }
        }

        public override bool ShouldSerializeId()
        {
            return false;
        }
    }

}
