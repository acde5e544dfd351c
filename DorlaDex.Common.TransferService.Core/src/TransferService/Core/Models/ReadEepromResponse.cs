/*
 * Reply to an EEPROM read: Status at key 3 and the data bytes at key 4; a nil Data unpacks as
 * null, not as an empty array.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class ReadEepromResponse : TransactionMessageBase
    {

        public ReadEepromResponse()
        {
        }

        public ReadEepromResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "Data", NilImplication = NilImplication.MemberDefault)]
        public byte[] Data { get; set; }
    }
}
