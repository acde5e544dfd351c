/*
 * Reply to an EEPROM write carrying only Status at key 3; no data comes back, and a nil Status
 * unpacks as 0.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class WriteEepromResponse : TransactionMessageBase
    {
        public WriteEepromResponse()
        {
        }

        public WriteEepromResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }
    }
}
