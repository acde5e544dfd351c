/*
 * Request to start an NFC test identified by TestId at key 3; a nil TestId unpacks as 0. The
 * parameterless constructor stays explicit because another constructor is declared.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// StartNFCTest message
    /// </summary>
    public class StartNFCTest : TransactionMessageBase
    {


        public StartNFCTest()
        {
        }


        public StartNFCTest(TransactionMessageBase messageBase) : base(messageBase)
        {

        }

        /// <summary>
        /// The 'TestId' property.
        /// </summary>
        [MessagePackMember(3, Name = "TestId", NilImplication = NilImplication.MemberDefault)]
        public int TestId { get; set; }
    }
}
