/*
 * EEPROM write request: start Address at key 3 and the bytes to write at key 4; unlike ReadEeprom,
 * it has no Size field beside the data.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class WriteEeprom : TransactionMessageBase
    {

        public WriteEeprom()
        {
        }


        public WriteEeprom(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Address", NilImplication = NilImplication.MemberDefault)]
        public int Address { get; set; }

        [MessagePackMember(4, Name = "Data", NilImplication = NilImplication.MemberDefault)]
        public byte[] Data { get; set; }
    }
}
