/*
 * EEPROM read request giving a start Address at key 3 and a Size at key 4; both are signed ints,
 * and nil values unpack as 0.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class ReadEeprom : TransactionMessageBase
    {
        public ReadEeprom()
        {
        }

        public ReadEeprom(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Address", NilImplication = NilImplication.MemberDefault)]
        public int Address { get; set; }

        [MessagePackMember(4, Name = "Size", NilImplication = NilImplication.MemberDefault)]
        public int Size { get; set; }
    }
}
