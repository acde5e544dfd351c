/*
 * Register write request: Address at key 3, an unsigned 32-bit Data value at key 4 and
 * RegisterType at key 5. ReadRegister puts RegisterType at key 4 instead, so the two layouts are
 * not interchangeable.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class WriteRegister : TransactionMessageBase
    {
        public WriteRegister()
        {
        }

        public WriteRegister(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Address", NilImplication = NilImplication.MemberDefault)]
        public int Address { get; set; }

        [MessagePackMember(4, Name = "Data", NilImplication = NilImplication.MemberDefault)]
        public uint Data { get; set; }

        [MessagePackMember(5, Name = "RegisterType", NilImplication = NilImplication.MemberDefault)]
        public int RegisterType { get; set; }
    }
}
