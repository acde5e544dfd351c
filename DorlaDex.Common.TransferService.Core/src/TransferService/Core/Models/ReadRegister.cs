/*
 * Register read request with an Address at key 3 and a RegisterType at key 4, both plain ints; nil
 * values unpack as 0.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class ReadRegister : TransactionMessageBase
    {
        public ReadRegister()
        {
        }

        public ReadRegister(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Address", NilImplication = NilImplication.MemberDefault)]
        public int Address { get; set; }

        [MessagePackMember(4, Name = "RegisterType", NilImplication = NilImplication.MemberDefault)]
        public int RegisterType { get; set; }
    }
}
