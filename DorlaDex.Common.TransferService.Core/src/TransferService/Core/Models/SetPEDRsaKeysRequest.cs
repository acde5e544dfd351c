/*
 * Request model carrying private and public RSA key bytes at MessagePack member indexes 2 and 3.
 */
using TransferService.Core;
using MsgPack.Serialization;
namespace TransferService.Core.Models
{
    public class SetPEDRsaKeysRequest : MessageBase
    {
        [MessagePackMember(2)]
        public byte[] PrivateKey { get; set; }

        [MessagePackMember(3)]
        public byte[] PublicKey { get; set; }


        public SetPEDRsaKeysRequest()
        {
        }

        /// <summary>
        /// Builds the request from an existing MessageBase through the base constructor.
        /// </summary>
        public SetPEDRsaKeysRequest(MessageBase messageBase) : base(messageBase)
        {
        }
        
    }
}
