using System;

namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Message types supported by the CryptoCurrency protocol
    /// </summary>
    public enum CryptoCurrencyMessageType : ushort
    {
        /// <summary>
        /// Request to get the device's wallet address
        /// </summary>
        GetWalletAddress = 4002,

        /// <summary>
        /// Acknowledgment for get wallet address
        /// </summary>
        GetWalletAddressAck = 4012,

        /// <summary>
        /// Response with wallet address
        /// </summary>
        GetWalletAddressResponse = 4102,

        /// <summary>
        /// Acknowledgment for response
        /// </summary>
        GetWalletAddressResponseAck = 4112,

        /// <summary>
        /// Request to sign a transaction
        /// </summary>
        SignTransaction = 4004,

        /// <summary>
        /// Acknowledgment for sign transaction
        /// </summary>
        SignTransactionAck = 4014,

        /// <summary>
        /// Response with signed transaction
        /// </summary>
        SignTransactionResponse = 4104,

        /// <summary>
        /// Acknowledgment for response
        /// </summary>
        SignTransactionResponseAck = 4114,

        /// <summary>
        /// Request to export public key
        /// </summary>
        ExportPublicKey = 4004,

        /// <summary>
        /// Acknowledgment for export public key
        /// </summary>
        ExportPublicKeyAck = 4014,

        /// <summary>
        /// Response with public key
        /// </summary>
        ExportPublicKeyResponse = 4104,

        /// <summary>
        /// Acknowledgment for response
        /// </summary>
        ExportPublicKeyResponseAck = 4114,

        /// <summary>
        /// Request to export private key (sensitive operation)
        /// </summary>
        ExportPrivateKey = 4004,

        /// <summary>
        /// Acknowledgment for export private key
        /// </summary>
        ExportPrivateKeyAck = 4014,

        /// <summary>
        /// Response with private key
        /// </summary>
        ExportPrivateKeyResponse = 4104,

        /// <summary>
        /// Acknowledgment for response
        /// </summary>
        ExportPrivateKeyResponseAck = 4114
    }
}
