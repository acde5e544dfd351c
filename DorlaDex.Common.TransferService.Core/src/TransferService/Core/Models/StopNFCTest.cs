/*
 * Stop request with no fields beyond TransactionMessageBase; unlike StartNFCTest, it names no
 * test.
 */
using MsgPack.Serialization;

namespace TransferService.Core.Models
{
    /// <summary>
    /// StopNFCTest message
    /// </summary>
    public class StopNFCTest : TransactionMessageBase
    {

        public StopNFCTest()
        {
        }

        public StopNFCTest(TransactionMessageBase messageBase) : base(messageBase)
        {

        }
    }
}
