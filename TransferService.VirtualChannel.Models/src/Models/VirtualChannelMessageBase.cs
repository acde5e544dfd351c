/*
 * Base for these messages: its protected constructor sets Type and takes ContextId by
 * pre-incrementing a shared static counter, while the parameterless one leaves all fields at
 * defaults.
 */
using System;

namespace TransferService.VirtualChannel.Models.Models
{
    public class VirtualChannelMessageBase
    {
        public Enum.MessageType Type;
        public long ContextId;
        public bool Success;

        public VirtualChannelMessageBase()
        {
        }
        protected VirtualChannelMessageBase(Enum.MessageType Type)
        {
            ContextId = ++VirtualChannelMessageBaseHelper.MessageContextId;
            this.Type = Type;
        }
    }
}
