namespace TransferService.Core.Enum
{
    /// <summary>
    /// Codes are ushort message types for the Demo endpoint. An ack is its request plus 10 (3001
    /// -&gt; 3011), and a response is its request plus 100 (3001 -&gt; 3101).
    /// </summary>
    public enum DemoMessageType : ushort
    {
        GetTransactionState = 3000, 			//Get transaction state
        GetTransactionStateAck = 3010, 			//Get transaction state ack

        GetPin = 3001, 			                //Get pin
        GetPinAck = 3011, 				        //Get pin ack

        GetPinResponse = 3101,			        //Get pin response
        GetPinResponseAck = 3111,			    //Get pin response ack

        TapAndPin = 3002, 			            //Tap and pin
        TapAndPinAck = 3012, 				    //Tap and pin ack

        TapAndPinResponse = 3102,               //Tap and pin response
        TapAndPinResponseAck = 3112,            //Tap and pin response ack

        /// <summary>
        /// Marked DEBUG. It follows the same plus-10 ack rule: 3900 -&gt; 3910.
        /// </summary>
        CancelTransaction = 3900,               //DEBUG - Cancel transaction
        CancelTransactionAck = 3910,            //DEBUG - Cancel transaction ack
    }
}
