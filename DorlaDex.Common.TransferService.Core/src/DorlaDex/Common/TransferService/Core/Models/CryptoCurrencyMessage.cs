/*
 * Builds packed request bytes for wallet-address, signing and key-export operations. Each method
 * creates a transaction message base for a message type, wraps it in a request object and passes
 * it to MessageBaseHelper.PackMessage. Only CreateGetWalletAddress uses a message type of its own.
 */
using TransferService.Core.Enum;
using TransferService.Core.Models;
using DorlaDex.Common.Utilities;

namespace DorlaDex.Common.TransferService.Core.Models
{
    public static class CryptoCurrencyMessage
    {
        public static ILogger Logger;
        public static byte[] CreateGetWalletAddress()
        {
            return MessageBaseHelper.PackMessage(new GetWalletAddress(MessageBaseHelper.CreateTransactionMessageBase((int)MessageType.CryptoCurrencyGetWalletAddress, true, true)));
        }

        /// <summary>
        /// The sign and both export builders produce the same bytes for the same key. Each packs a
        /// GetOfflineWindowsCredentials of type CryptoCurrencyAddabilityCheck that carries the key
        /// and a fixed resource string.
        /// </summary>
        public static byte[] CreateSignTransaction(byte[] publicKey)
        {
            return MessageBaseHelper.PackMessage(new GetOfflineWindowsCredentials(MessageBaseHelper.CreateTransactionMessageBase((int)MessageType.CryptoCurrencyAddabilityCheck, true, true))
            {
                 // ToLower runs on every call, so the resource string is always sent in lower
                 // case.
                 PublicKey = publicKey,
                 ResourceURI = "ad.corp.example\\user1\\workstation-1\\ad".ToLower()
            }) ;
        }

        public static byte[] CreateExportPrivateKey(byte[] publicKey)
        {
            return MessageBaseHelper.PackMessage(new GetOfflineWindowsCredentials(MessageBaseHelper.CreateTransactionMessageBase((int)MessageType.CryptoCurrencyAddabilityCheck, true, true))
            {
                 PublicKey = publicKey,
                 ResourceURI = "ad.corp.example\\user1\\workstation-1\\ad".ToLower()
            }) ;
        }

        public static byte[] CreateExportPublicKey(byte[] publicKey)
        {
            return MessageBaseHelper.PackMessage(new GetOfflineWindowsCredentials(MessageBaseHelper.CreateTransactionMessageBase((int)MessageType.CryptoCurrencyAddabilityCheck, true, true))
            {
                 PublicKey = publicKey,
                 ResourceURI = "ad.corp.example\\user1\\workstation-1\\ad".ToLower()
            }) ;
        }
    }
}
