/*
 * Register read reply: Status at key 3 and a single unsigned 32-bit value at key 4, unlike the
 * EEPROM reply, which returns a byte array.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    public class ReadRegisterResponse : TransactionMessageBase
    {
        public ReadRegisterResponse()
        {
        }

        public ReadRegisterResponse(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        [MessagePackMember(3, Name = "Status", NilImplication = NilImplication.MemberDefault)]
        public int Status { get; set; }

        [MessagePackMember(4, Name = "Data", NilImplication = NilImplication.MemberDefault)]
        public uint Data { get; set; }
    }
}
