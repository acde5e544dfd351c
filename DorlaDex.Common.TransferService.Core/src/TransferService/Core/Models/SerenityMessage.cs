/*
 * Turns each host-to-token request or acknowledgement into a packed byte array ready to send.
 * Almost every builder follows the same path. It gets a header from MessageBaseHelper:
 * CreateTransactionMessageBase for transactional messages, or CreateMessageBase for key, screen,
 * status and logging messages. It wraps that header in a typed message object with its payload
 * fields, writes a SEND line to the shared static Logger when one is set, and returns
 * MessageBaseHelper.PackMessage of that object. Requests keep the sequence values the helper
 * assigns, while acknowledgements overwrite MSeq and TSeq with values taken from the token's
 * message being answered.
 */
using System;
using DorlaDex.Common.Utilities;
using TransferService.Core.Enum;

namespace TransferService.Core.Models
{
    /// <summary>
    /// Holds no state apart from Logger, so each call builds, logs and packs exactly one message
    /// independently of earlier calls.
    /// </summary>
    public static class SerenityMessage
    {
        /// <summary>
        /// Shared sink for the SEND lines. When it is null, every Logger?.Info call is skipped,
        /// including the building of its interpolated text, so logging never affects the packed
        /// bytes.
        /// </summary>
        public static ILogger Logger;

        /// <summary>
        /// Builds the discovery query with message type 1000 and no sequence fields, because the
        /// object is created directly rather than through MessageBaseHelper. The online value is
        /// copied through unchanged.
        /// </summary>
        public static byte[] CreateGetDiscoveryEndpoint1000(int online)
        {
            var getDiscoveryEndpoint = new GetDiscoveryEndpoint()
            {
                MessageType = (int)SerenityMessageType.GetDiscoveryEndpoint,
                Online = online
            };

            Logger?.Info($"SEND Get Discovery Endpoint MSGID: {getDiscoveryEndpoint.MessageType} Online: {getDiscoveryEndpoint.Online}");

            return MessageBaseHelper.PackMessage(getDiscoveryEndpoint);
        }

        /// <summary>
        /// Same query as the 1000 form, but with type 1001 and a Version field fixed at 2.
        /// </summary>
        public static byte[] CreateGetDiscoveryEndpoint(int online)
        {
            var getDiscoveryEndpoint = new GetDiscoveryEndpointVersion()
            {
                MessageType = (int)SerenityMessageType.GetDiscoveryEndpointVersion,
                Online = online,
                Version = 2
            };

            Logger?.Info($"SEND Get Discovery Endpoint with Version MSGID: {getDiscoveryEndpoint.MessageType} Online: {getDiscoveryEndpoint.Online} Version: {getDiscoveryEndpoint.Version}");

            return MessageBaseHelper.PackMessage(getDiscoveryEndpoint);
        }

        /// <summary>
        /// Builds the header with both flags true, matching CreateBRIRETODeviceActivation's
        /// default, where the third flag receives incrementTSEC. Unlike most builders it writes no
        /// SEND log line.
        /// </summary>
        public static byte[] CreateGetTransactionState()
        {
            var message = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetTransactionState, true, true);

            var transaction = new GetTransactionState(message);

            return MessageBaseHelper.PackMessage(transaction);

        }

        /// <summary>
        /// incrementTSEC is passed straight through as the helper's third argument. Passing false
        /// builds the header with that flag off, while the second flag stays true.
        /// </summary>
        public static byte[] CreateBRIRETODeviceActivation(bool incrementTSEC = true)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.DeviceActivation, true, incrementTSEC);
            
            var deviceActivation =  new DeviceActivation(messageBase); 

            Logger?.Info($"SEND BRIRETO Device Activation MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {messageBase.TSeq}");

            return MessageBaseHelper.PackMessage(deviceActivation);
        }

        /// <summary>
        /// Acknowledges the token's activation response. The header is built with both flags false,
        /// then the initializer overwrites MSeq and TSeq with the echoed values and sets Status;
        /// this works because initializers run after the constructor takes the header. 4111 is the
        /// request's 4001 plus 110, the offset every acknowledgement type in this class keeps.
        /// </summary>
        public static byte[] CreateBRIRETODeviceActivationResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.DeviceActivationResponseAck, false, false);

            var deviceActivation = new DeviceActivationResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND BRIRETO Device Activation Response ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {deviceActivation.TSeq} Status: {deviceActivation.Status}");

            return MessageBaseHelper.PackMessage(deviceActivation);
        }

        /// <summary>
        /// Requests stored Windows credentials for one account and resource. publicKey and
        /// lastLogonAttempt are passed through unchanged; only the resource path is derived.
        /// </summary>
        public static byte[] CreateGetWindowsCredentials(byte[] publicKey, string domainName, string userName, string computerName, string resourceName, string lastLogonAttempt)
        {
            Logger?.Info($"CreateGetWindowsCredentials");
            // The four parts are joined with single backslashes and lowercased with the current
            // culture. For example, domain DOM, user Admin, computer PC1 and resource Desktop give
            // dom\admin\pc1\desktop. A null part becomes an empty segment, so a null domain gives
            // \admin\pc1\desktop.
            var resourceURI = $"{domainName}\\{userName}\\{computerName}\\{resourceName}".ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            // Uses the two-argument form of CreateTransactionMessageBase, leaving the third flag
            // to the helper. All the credential, settings, purchase and NFC requests below do the
            // same.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetWindowsCredentials, true);

            var getWindowsCredentials = new GetWindowsCredentials(messageBase)
            {
                PublicKey = publicKey,                
                ResourceURI = resourceURI,
                LastLogonAttempt = lastLogonAttempt
            };

            // publicKey must be non-null when Logger is set, because PublicKey.Length is read
            // while this log text is built and would throw NullReferenceException before packing.
            Logger?.Info($"SEND Get Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getWindowsCredentials.TSeq} Key Length: {getWindowsCredentials.PublicKey.Length} ResourceURI: {getWindowsCredentials.ResourceURI} LastLogonAttempt: {getWindowsCredentials.LastLogonAttempt}");

            return MessageBaseHelper.PackMessage(getWindowsCredentials);
        }

        /// <summary>
        /// 4112 is 4002 plus 110. The caller supplies mseq, tseq and status from the token's
        /// credential response, and they replace the header's values.
        /// </summary>
        public static byte[] CreateGetWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetWindowsCredentialsResponseAck, false, false);

            var getWindowsCredentials = new GetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND Get Windows Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getWindowsCredentials.TSeq} Status: {getWindowsCredentials.Status}");

            return MessageBaseHelper.PackMessage(getWindowsCredentials);
        }

        /// <summary>
        /// Offline variant of the Windows credential request. It builds the same backslash path and
        /// carries the same key rule, but uses type 4004 and has no LastLogonAttempt field.
        /// </summary>
        public static byte[] CreateGetOfflineWindowsCredentials(byte[] publicKey, string domainName, string userName, string computerName, string resourceName)
        {
            Logger?.Info($"CreateGetOfflineWindowsCredentials");
            var resourceURI = $"{domainName}\\{userName}\\{computerName}\\{resourceName}".ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetOfflineWindowsCredentials, true);

            var getWindowsCredentials = new GetOfflineWindowsCredentials(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI
            };

            Logger?.Info($"SEND Get Offline Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getWindowsCredentials.TSeq} Key Length: {getWindowsCredentials.PublicKey.Length} ResourceURI: {getWindowsCredentials.ResourceURI}");

            return MessageBaseHelper.PackMessage(getWindowsCredentials);
        }

        /// <summary>
        /// Reuses the GetWindowsCredentialsResponseAck class, so only the message type 4114
        /// distinguishes it from the online acknowledgement 4112.
        /// </summary>
        public static byte[] CreateGetOfflineWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetOfflineWindowsCredentialsResponseAck, false, false);

            var getWindowsCredentials = new GetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND Get Offline Windows Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getWindowsCredentials.TSeq} Status: {getWindowsCredentials.Status}");

            return MessageBaseHelper.PackMessage(getWindowsCredentials);
        }

        public static byte[] CreateGetOAuth2Credentials(byte[] publicKey, string resourceName)
        {
            Logger?.Info($"CreateGetOAuth2Credentials");
            // Unlike the Windows paths, the resource name is used alone. A null name becomes an
            // empty URI instead of throwing from ToLower.
            var resourceURI = (resourceName ?? "").ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetOAuth2Credentials, true);

            var getOAuth2Credentials = new GetOAuth2Credentials(messageBase)
            {
                PublicKey = publicKey,                
                ResourceURI = resourceURI
            };

            // As in the Windows request, a null publicKey throws here whenever Logger is set.
            Logger?.Info($"SEND Get OAuth2 Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getOAuth2Credentials.TSeq} Key Length: {getOAuth2Credentials.PublicKey.Length} ResourceURI: {getOAuth2Credentials.ResourceURI}");

            return MessageBaseHelper.PackMessage(getOAuth2Credentials);
        }

        /// <summary>
        /// 4115 is 4005 plus 110, with the echoed sequence values and status replacing the
        /// header's.
        /// </summary>
        public static byte[] CreateGetOAuth2CredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetOAuth2CredentialsResponseAck, false, false);

            var getOAuth2Credentials = new GetOAuth2CredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND Get OAuth2 Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getOAuth2Credentials.TSeq} Status: {getOAuth2Credentials.Status}");

            return MessageBaseHelper.PackMessage(getOAuth2Credentials);
        }

        /// <summary>
        /// Carries only the header: the message type and the sequence values the helper assigns.
        /// </summary>
        public static byte[] CreateChangePIN()
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.ChangePIN, true);

            var changePIN = new ChangePIN(messageBase)
            {
            };

            Logger?.Info($"SEND Change PIN MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {changePIN.TSeq}");

            return MessageBaseHelper.PackMessage(changePIN);
        }

        /// <summary>
        /// 4113 is 4003 plus 110, following the same echo pattern as the other acknowledgements.
        /// </summary>
        public static byte[] CreateChangePINResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.ChangePINResponseAck, false, false);

            var changePIN = new ChangePINResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND Change PIN ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {changePIN.TSeq} Status: {changePIN.Status}");

            return MessageBaseHelper.PackMessage(changePIN);
        }

        public static byte[] CreateSetTime()
        {

            var utcNow = DateTime.UtcNow;
            // Converts the current UTC instant to the host's local zone and formats it as 14
            // digits, yyyyMMddHHmmss, on a 24-hour clock. For example, 3:07:09 PM ends the string
            // in 150709. No zone offset is included, so the token receives host local time.
            var bytes = ByteArray.FromAsciiString(utcNow.ToLocalTime().ToString("yyyyMMddHHmmss"));

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.SetTime, true);

            var setTime = new SetTime(messageBase)
            {
                DateTime = bytes
            };

            // Only the header values are logged; the time bytes are left out.
            Logger?.Info($"SEND Set Time MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {setTime.TSeq}");

            return MessageBaseHelper.PackMessage(setTime);
        }

        /// <summary>
        /// idleSeconds is passed through unchecked, so zero or negative values reach the token as
        /// given.
        /// </summary>
        public static byte[] CreateIdleOffTime(int idleSeconds)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.SetIdleOffTime, true);

            var setTime = new SetIdleOffTime(messageBase)
            {
                IdleSeconds = idleSeconds
            };

            Logger?.Info($"SEND Set Idle Off Time MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {setTime.TSeq}");

            return MessageBaseHelper.PackMessage(setTime);
        }

        /// <summary>
        /// Header-only request like Change PIN. The key arrives later in the token's reply, which
        /// this class does not parse.
        /// </summary>
        public static byte[] CreateGetPublicKey()
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.GetPublicKey, true);

            var getPublicKey = new GetPublicKey(messageBase)
            {
            };

            Logger?.Info($"SEND Get Public Key MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getPublicKey.TSeq}");

            return MessageBaseHelper.PackMessage(getPublicKey);
        }

        /// <summary>
        /// Key, screen and status requests (15001 to 15004) use CreateMessageBase, which takes no
        /// transaction flags, so their log lines carry MSEQ but no TSEQ. The key value is sent as
        /// given.
        /// </summary>
        public static byte[] CreateSendKey(int key)
        {
          
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.KeyPress);

            var keyPress = new KeyPress(messageBase);
            keyPress.Key = key;

            Logger?.Info($"SEND KeyPress MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} Key: {key}");

            return MessageBaseHelper.PackMessage(keyPress);
        }

        /// <summary>
        /// Header-only request in the same 15000 range as the key press.
        /// </summary>
        public static byte[] CreateRequestScreen()
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.RequestScreen);

            var requestScreen = new RequestScreen(messageBase);           

            Logger?.Info($"SEND Request Screen MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");

            return MessageBaseHelper.PackMessage(requestScreen);
        }

        /// <summary>
        /// Header-only request, type 15003, with no payload fields.
        /// </summary>
        public static byte[] CreateRequestPowerDetails()
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.RequestPowerDetails);

            var requestPowerDetails = new RequestPowerDetails(messageBase);

            Logger?.Info($"SEND Request Power Details MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");

            return MessageBaseHelper.PackMessage(requestPowerDetails);
        }

        /// <summary>
        /// Header-only request, type 15004, built the same way as the screen and power requests.
        /// </summary>
        public static byte[] CreateRequestDeviceDetails()
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.RequestDeviceDetails);

            var requestDeviceDetails = new RequestDeviceDetails(messageBase);

            Logger?.Info($"SEND Request Device Details MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");

            return MessageBaseHelper.PackMessage(requestDeviceDetails);
        }

        /// <summary>
        /// The logging controls 8000 and 8001 carry only a header built with the one-argument form
        /// of CreateMessageBase.
        /// </summary>
        public static byte[] CreateEnableLogging()
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.EnableLogging);

            var enableLogging = new EnableLogging(messageBase);

            Logger?.Info($"SEND Enable Logging MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");

            return MessageBaseHelper.PackMessage(enableLogging);
        }

        public static byte[] CreateDisableLogging()
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.DisableLogging);

            var disableLogging = new DisableLogging(messageBase);

            Logger?.Info($"SEND Disable Logging MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");

            return MessageBaseHelper.PackMessage(disableLogging);
        }

        /// <summary>
        /// Replies to a logging-data message from the token. The header is built with
        /// CreateMessageBase's flag set to false, then MSeq is replaced by the mseq of the message
        /// being answered, matching the echo pattern of the transaction acknowledgements.
        /// </summary>
        public static byte[] CreateLoggingDataResponse(int mseq)
        {
            var messageBase = MessageBaseHelper.CreateMessageBase((int)SerenityMessageType.LoggingDataResponse, false);

            var loggingDataResponse = new LoggingDataResponse(messageBase)
            {
                MSeq = mseq
            };

            // This line reads MessageType and MSeq from the built message, so it shows the echoed
            // mseq rather than the header's.
            Logger?.Info($"SEND Logging Data Response MSGID: {loggingDataResponse.MessageType} MSEQ: {loggingDataResponse.MSeq}");

            return MessageBaseHelper.PackMessage(loggingDataResponse);
        }


        /// <summary>
        /// Header-only request, type 4010. Neither it nor its acknowledgement writes a log line.
        /// </summary>
        public static byte[] CreateCardPurchaseTransaction()
        {

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CardPurchaseTransaction, true);

            var cpt = new CardPurchaseTransaction(messageBase);

            return MessageBaseHelper.PackMessage(cpt);
        }

        /// <summary>
        /// 4120 keeps the plus-110 offset from 4010. Status and both sequence values come from the
        /// caller.
        /// </summary>
        public static byte[] CreateCardPurchaseTransactionResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CardPurchaseTransactionResponseAck, false, false);

            var cpt = new CardPurchaseTransactionResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            return MessageBaseHelper.PackMessage(cpt);
        }

        /// <summary>
        /// The header is made with the second flag true and the third false, then TSeq is replaced
        /// by the caller's tseq. As a result the message carries the caller's transaction sequence
        /// rather than one chosen for the header.
        /// </summary>
        public static byte[] CreateCancelTransaction(int tseq)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CancelTransaction, true, false);

            var cpt = new CancelTransaction(messageBase)
            {
                TSeq = tseq
            };

            Logger?.Info($"SEND Cancel Transaction MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {cpt.TSeq}");
            
            return MessageBaseHelper.PackMessage(cpt);
        }

        /// <summary>
        /// Credential-manager requests (5000 to 5004) encode the operation in ResourceURI as cm_
        /// plus a verb and the caller's value, all lowercased. For example, type Web gives
        /// cm_list_web, and a null type gives cm_list_ because string concatenation treats null as
        /// empty.
        /// </summary>
        public static byte[] CreateCMListCredentials(string type)
        {
            Logger?.Info($"CreateCMListCredentials");
            var resourceURI = ("cm_list_" + type).ToLower(); 
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMListCredentials, true);

            var getCMListCredentials = new CMListCredentials(messageBase)
            {                
                ResourceURI = resourceURI
            };

            Logger?.Info($"SEND CM List Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMListCredentials.TSeq} ResourceURI: {getCMListCredentials.ResourceURI}");

            return MessageBaseHelper.PackMessage(getCMListCredentials);
        }

        /// <summary>
        /// Credential-manager acknowledgements 5110 to 5114 answer requests 5000 to 5004 using the
        /// same plus-110 offset, each echoing mseq, tseq and status.
        /// </summary>
        public static byte[] CreateCMListCredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMListCredentialsResponseAck, false, false);

            var getCMListCredentials = new CMListCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND CM List Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMListCredentials.TSeq} Status: {getCMListCredentials.Status}");

            return MessageBaseHelper.PackMessage(getCMListCredentials);
        }

        /// <summary>
        /// resourceId is lowercased along with the prefix, so ABC12 gives cm_get_abc12. This is the
        /// only credential-manager request with a public key, and that key must be non-null when
        /// Logger is set.
        /// </summary>
        public static byte[] CreateCMGetCredential(byte[] publicKey, string resourceId)
        {
            Logger?.Info($"CreateCMGetCredential");
            var resourceURI = ("cm_get_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMGetCredential, true);

            var getCMGetCredential = new CMGetCredential(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI
            };

            Logger?.Info($"SEND CM Get Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMGetCredential.TSeq} Key Length: {getCMGetCredential.PublicKey.Length} ResourceURI: {getCMGetCredential.ResourceURI}");

            return MessageBaseHelper.PackMessage(getCMGetCredential);
        }

        public static byte[] CreateCMGetCredentialResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMGetCredentialResponseAck, false, false);

            var CMGetCredential = new CMGetCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND CM Get Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {CMGetCredential.TSeq} Status: {CMGetCredential.Status}");

            return MessageBaseHelper.PackMessage(CMGetCredential);
        }

        /// <summary>
        /// New credentials use the backslash path form with the type folded into the last segment.
        /// For example, domain DOM, user Admin and type Web give dom\admin\cm_new_web.
        /// encryptedPassword is passed through and never written to the log.
        /// </summary>
        public static byte[] CreateCMNewCredential(string domainName, string userName, string type, byte[] encryptedPassword)
        {
            Logger?.Info($"CreateCMNewCredential");
            var resourceURI = $"{domainName}\\{userName}\\cm_new_{type}".ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMNewCredential, true);

            var getCMNewCredential = new CMNewCredential(messageBase)
            {                
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };

            Logger?.Info($"SEND CM New Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMNewCredential.TSeq} ResourceURI: {getCMNewCredential.ResourceURI}");

            return MessageBaseHelper.PackMessage(getCMNewCredential);
        }

        public static byte[] CreateCMNewCredentialResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMNewCredentialResponseAck, false, false);

            var CMNewCredential = new CMNewCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND CM New Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {CMNewCredential.TSeq} Status: {CMNewCredential.Status}");

            return MessageBaseHelper.PackMessage(CMNewCredential);
        }

        /// <summary>
        /// Addresses an existing entry by id, like the get and delete forms: ResourceURI is cm_set_
        /// plus the lowercased resourceId. The encrypted password is attached and kept out of the
        /// log.
        /// </summary>
        public static byte[] CreateCMSetCredential(string resourceId, byte[] encryptedPassword)
        {
            Logger?.Info($"CreateCMSetCredential");
            var resourceURI = ("cm_set_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMSetCredential, true);

            var getCMSetCredential = new CMSetCredential(messageBase)
            {                
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };

            Logger?.Info($"SEND CM Set Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMSetCredential.TSeq} ResourceURI: {getCMSetCredential.ResourceURI}");

            return MessageBaseHelper.PackMessage(getCMSetCredential);
        }

        public static byte[] CreateCMSetCredentialResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMSetCredentialResponseAck, false, false);

            var CMSetCredential = new CMSetCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND CM Set Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {CMSetCredential.TSeq} Status: {CMSetCredential.Status}");

            return MessageBaseHelper.PackMessage(CMSetCredential);
        }

        /// <summary>
        /// Delete request that carries only the cm_del_ resource path, with no key or password.
        /// </summary>
        public static byte[] CreateCMDelCredential(string resourceId)
        {
            Logger?.Info($"CreateCMDelCredential");
            var resourceURI = ("cm_del_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMDelCredential, true);

            var getCMDelCredential = new CMDelCredential(messageBase)
            {
                ResourceURI = resourceURI
            };

            Logger?.Info($"SEND CM Del Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getCMDelCredential.TSeq} ResourceURI: {getCMDelCredential.ResourceURI}");

            return MessageBaseHelper.PackMessage(getCMDelCredential);
        }

        public static byte[] CreateCMDelCredentialResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.CMDelCredentialResponseAck, false, false);

            var CMDelCredential = new CMDelCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND CM Del Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {CMDelCredential.TSeq} Status: {CMDelCredential.Status}");

            return MessageBaseHelper.PackMessage(CMDelCredential);
        }

        /// <summary>
        /// Builds the same four-part lowercased path as CreateGetWindowsCredentials, so identical
        /// inputs produce an identical ResourceURI. The encrypted bytes are attached but not
        /// logged.
        /// </summary>
        public static byte[] CreateSetWindowsCredentials(string domainName, string userName, string computerName, string resourceName, byte[] encryptedPassword)
        {
            Logger?.Info($"CreateSetWindowsCredentials");
            var resourceURI = $"{domainName}\\{userName}\\{computerName}\\{resourceName}".ToLower();
            Logger?.Info("resourceURI " + resourceURI);

            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.SetWindowsCredentials, true);

            var getWindowsCredentials = new SetWindowsCredentials(messageBase)
            {
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };

            Logger?.Info($"SEND Set Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {getWindowsCredentials.TSeq} ResourceURI: {getWindowsCredentials.ResourceURI}");

            return MessageBaseHelper.PackMessage(getWindowsCredentials);
        }

        /// <summary>
        /// 4118 is 4008 plus 110, with the echoed sequence values and status replacing the
        /// header's.
        /// </summary>
        public static byte[] CreateSetWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.SetWindowsCredentialsResponseAck, false, false);

            var setWindowsCredentialsResponseAck = new SetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };

            Logger?.Info($"SEND Set Windows Credentials Response ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {setWindowsCredentialsResponseAck.TSeq} Status: {setWindowsCredentialsResponseAck.Status}");

            return MessageBaseHelper.PackMessage(setWindowsCredentialsResponseAck);
        }

        /// <summary>
        /// NFC diagnostic requests 4012 to 4017 copy their arguments unchanged and write no log
        /// line. Address, size and register values are not range-checked here.
        /// </summary>
        public static byte[] CreateReadNfcEeprom(int address, int size)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.ReadNfcEeprom, true);
            var readEeprom = new ReadEeprom(messageBase)
            {
                Address = address,
                Size = size
            };
            return MessageBaseHelper.PackMessage(readEeprom);
        }

        /// <summary>
        /// data is attached as given, and its length is not compared with any size or address
        /// range.
        /// </summary>
        public static byte[] CreateWriteNfcEeprom(int address, byte[] data)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.WriteNfcEeprom, true);
            var writeEeprom = new WriteEeprom(messageBase)
            {
                Address = address,
                Data = data
            };
            return MessageBaseHelper.PackMessage(writeEeprom);
        }

        /// <summary>
        /// registerType is copied as given; the same field appears in the matching register write.
        /// </summary>
        public static byte[] CreateReadNfcRegister(int address, int registerType)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.ReadNfcRegister, true);
            var readRegister = new ReadRegister(messageBase)
            {
                Address = address,
                RegisterType = registerType
            };
            return MessageBaseHelper.PackMessage(readRegister);
        }

        /// <summary>
        /// Data is a uint, unlike the byte array of the EEPROM write, so a register write carries a
        /// single 32-bit value.
        /// </summary>
        public static byte[] CreateWriteNfcRegister(int address, uint data, int registerType)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.WriteNfcRegister, true);
            var writeRegister = new WriteRegister(messageBase)
            {
                Address = address,
                Data = data,
                RegisterType = registerType
            };
            return MessageBaseHelper.PackMessage(writeRegister);
        }

        /// <summary>
        /// testId is passed through unchecked; the matching stop request carries no id.
        /// </summary>
        public static byte[] CreateStartNFCTest(int testId)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.StartNFCTest, true);
            var message = new StartNFCTest(messageBase)
            {
                TestId = testId
            };
            return MessageBaseHelper.PackMessage(message);
        }

        /// <summary>
        /// Header-only request, type 4017, so it names no particular test.
        /// </summary>
        public static byte[] CreateStopNFCTest()
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase((int)SerenityMessageType.StopNFCTest, true);
            var message = new StopNFCTest(messageBase);
            return MessageBaseHelper.PackMessage(message);
        }
    }
}
