namespace DorlaDex.Common.TransferService.Core.Enum
{
    /// <summary>
    /// Several members here share numeric values (4004, 4014, 4104, 4114). Converting such a value
    /// back to a name cannot tell those members apart.
    /// </summary>
    public enum CryptoCurrencyMessageType : ushort
    {
        /// <summary>
        /// These follow the same request, +10, +100, +110 layout as SerenityMessageType.
        /// </summary>
        GetWalletAddress = 4002,				    //Get wallet address
        GetWalletAddressAck = 4012,			        //Get wallet address ack

        GetWalletAddressResponse = 4102,			//Get wallet address response
        GetWalletAddressResponseAck = 4112,		    //Get wallet address response ack

        SignTransaction = 4004,                     //Sign transaction
        SignTransactionAck = 4014,                  //Sign transaction ack

        SignTransactionResponse = 4104,             //Sign transaction response
        SignTransactionResponseAck = 4114,          //Sign transaction response ack

        ExportPublicKey = 4004,                     //Export public key
        ExportPublicKeyAck = 4014,                  //Export public key ack

        ExportPublicKeyResponse = 4104,             //Export public key response
        ExportPublicKeyResponseAck = 4114,          //Export public key response ack

        ExportPrivateKey = 4004,                    //Export private key
        ExportPrivateKeyAck = 4014,                 //Export private key ack

        ExportPrivateKeyResponse = 4104,            //Export private key response
        ExportPrivateKeyResponseAck = 4114,         //Export private key response ack
    }
}
