/*
 * Builds the outgoing wire messages for a device session and returns each as a byte array from
 * MessageBaseHelper.PackMessage. Nearly every factory follows the same path: get a base from
 * MessageBaseHelper.CreateTransactionMessageBase or CreateMessageBase, wrap it in a typed message,
 * fill in the payload fields, optionally log through the shared static Logger, then pack. Request
 * and acknowledgement builders come in pairs, and an ack's message type is its request's type plus
 * 110 (4002 pairs with 4112, 5003 with 5113). Ack builders take the MSeq, TSeq and status from the
 * caller, so they can only be built after the matching response has arrived and been read. The
 * class holds no state apart from Logger; all sequencing goes through MessageBaseHelper.
 */
using TransferService.Core.Utilities;
using MsgPack.Serialization;
using System;
using DorlaDex.Common.Utilities;

namespace TransferService.Core.Models
{
    /// <summary>
    /// A static factory with no instance state: each call builds one fresh message object, so the
    /// numbered message types and the MessageBaseHelper calls are the only coupling between
    /// methods.
    /// </summary>
    public static class SerenityMessage
    {
        /// <summary>
        /// Shared by every factory. Each call uses Logger?.Info, so leaving this null turns logging
        /// off, and the interpolated text, including any property reads inside it, is then never
        /// evaluated.
        /// </summary>
        public static ILogger Logger;

        // Session messages
        public static byte[] CreateGetDiscoveryEndpoint1000(int online)
        {
            // Sets MessageType directly and takes no MSeq or TSeq from MessageBaseHelper. Type
            // 1000 is the form without a Version field.
            var message = new GetDiscoveryEndpoint() { MessageType = 1000, Online = online };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetDiscoveryEndpoint(int online)
        {
            // Same request as CreateGetDiscoveryEndpoint1000 but as type 1001 with Version fixed
            // at 2. Like that method, it builds no base through MessageBaseHelper.
            var message = new GetDiscoveryEndpointVersion() { MessageType = 1001, Online = online, Version = 2 };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetTransactionState()
        {
            // Passes true for both flags, like the other session requests. Replies use false,
            // false.
            var message = new GetTransactionState(MessageBaseHelper.CreateTransactionMessageBase(4000, true, true));
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateBRIRETODeviceActivation(bool incrementTSEC = true)
        {
            // The third flag is passed through from incrementTSEC, so a caller can send false to
            // resend under the current transaction numbering, not the next one. Every other
            // request here passes true except CreateCancelTransaction.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4001, true, incrementTSEC);
            DeviceActivation message = new DeviceActivation(messageBase);
            Logger?.Info($"SEND BRIRETO Device Activation MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {messageBase.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateBRIRETODeviceActivationResponseAck(int mseq, int tseq, int status)
        {
            // Ack for DeviceActivation: 4111 is 4001 plus 110. Both flags are false, as for every
            // ack in this class.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4111, false, false);
            // The initializer overwrites MSeq and TSeq with the caller's values, so the ack
            // carries the numbers of the response being acknowledged, not the ones messageBase was
            // built with.
            DeviceActivationResponseAck message = new DeviceActivationResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND BRIRETO Device Activation Response ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetWindowsCredentials(byte[] publicKey, string domainName, string userName, string computerName, string resourceName, string lastLogonAttempt)
        {
            Logger?.Info("CreateGetWindowsCredentials");
            string resourceURI = (domainName + "\\" + userName + "\\" + computerName + "\\" + resourceName).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            // Type 4002; its ack is 4112, built by CreateGetWindowsCredentialsResponseAck.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4002, true, true);
            // lastLogonAttempt is sent as given and is not lowercased or checked, unlike the
            // resource path.
            GetWindowsCredentials message = new GetWindowsCredentials(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI,
                LastLogonAttempt = lastLogonAttempt
            };
            // Reads message.PublicKey.Length, so a null publicKey throws here whenever Logger is
            // set. With no logger the expression is skipped and the null key goes on to
            // PackMessage.
            Logger?.Info($"SEND Get Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Key Length: {message.PublicKey.Length} ResourceURI: {message.ResourceURI} LastLogonAttempt: {message.LastLogonAttempt}");
            return MessageBaseHelper.PackMessage(message);
        }
        /// <summary>
        /// Same shape as every other ack builder: the caller's mseq, tseq and status are copied
        /// into the message and then packed.
        /// </summary>
        public static byte[] CreateGetWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4112, false, false);
            GetWindowsCredentialsResponseAck message = new GetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND Get Windows Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetOfflineWindowsCredentials(byte[] publicKey, string domainName, string userName, string computerName, string resourceName)
        {
            Logger?.Info("CreateGetOfflineWindowsCredentials");
            // Builds the same four-part lowercase path as CreateGetWindowsCredentials, but the
            // message has no LastLogonAttempt field.
            string resourceURI = (domainName + "\\" + userName + "\\" + computerName + "\\" + resourceName).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4004, true, true);
            GetOfflineWindowsCredentials message = new GetOfflineWindowsCredentials(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI
            };
            // As in the online variant, PublicKey.Length is read only when Logger is non-null.
            Logger?.Info($"SEND Get Offline Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Key Length: {message.PublicKey.Length} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetOfflineWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            // Type 4114 (4004 plus 110) marks this as the offline ack.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4114, false, false);
            // Reuses the GetWindowsCredentialsResponseAck type from the online ack, so only the
            // message type number 4114 set on the base tells the two apart on the wire.
            GetWindowsCredentialsResponseAck message = new GetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND Get Offline Windows Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetOAuth2Credentials(byte[] publicKey, string resourceName)
        {
            Logger?.Info("CreateGetOAuth2Credentials");
            // Only the resource name is sent, with no domain, user or computer parts. A null name
            // becomes an empty string before lowercasing, so ResourceURI is never null here.
            string resourceURI = (resourceName ?? "").ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            // Type 4005, acknowledged by 4115 in CreateGetOAuth2CredentialsResponseAck.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4005, true, true);
            GetOAuth2Credentials message = new GetOAuth2Credentials(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI
            };
            // Throws on a null publicKey only when Logger is set, as in the other key-carrying
            // requests.
            Logger?.Info($"SEND Get OAuth2 Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Key Length: {message.PublicKey.Length} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetOAuth2CredentialsResponseAck(int mseq, int tseq, int status)
        {
            // 4115 is 4005 plus 110. MSeq, TSeq and Status come from the caller as in every ack.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4115, false, false);
            GetOAuth2CredentialsResponseAck message = new GetOAuth2CredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND Get OAuth2 Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateChangePIN()
        {
            // Carries no payload beyond the base: type 4003, acknowledged by 4113.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4003, true, true);
            ChangePIN message = new ChangePIN(messageBase);
            Logger?.Info($"SEND Change PIN MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateChangePINResponseAck(int mseq, int tseq, int status)
        {
            // Ack for ChangePIN (4003 plus 110).
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4113, false, false);
            ChangePINResponseAck message = new ChangePINResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND Change PIN ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateSetTime()
        {
            // Reads UTC once and converts that value to local time, so the string holds the host's
            // local wall-clock time, not UTC.
            DateTime nowUtc = DateTime.UtcNow;
            // The format gives exactly 14 characters: four-digit year, then two digits each for
            // month, day, 24-hour hour, minute and second. There are no separators and no zone
            // marker.
            var dataAsString = ByteArray.FromAsciiString(nowUtc.ToLocalTime().ToString("yyyyMMddHHmmss"));
            // Type 4006. No ack builder for it appears in this class.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4006, true, true);
            SetTime message = new SetTime(messageBase)
            {
                DateTime = dataAsString
            };
            Logger?.Info($"SEND Set Time MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }
        /// <summary>
        /// idleSeconds is copied as given, with no range check. Zero or negative values go out
        /// unchanged.
        /// </summary>
        public static byte[] CreateIdleOffTime(int idleSeconds)
        {
            // Type 4009 carries only the IdleSeconds field.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4009, true, true);
            SetIdleOffTime message = new SetIdleOffTime(messageBase)
            {
                IdleSeconds = idleSeconds
            };
            // The log line shows only the sequence numbers, not idleSeconds.
            Logger?.Info($"SEND Set Idle Off Time MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateGetPublicKey()
        {
            // Type 4007 with no payload.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4007, true, true);
            GetPublicKey message = new GetPublicKey(messageBase);
            Logger?.Info($"SEND Get Public Key MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        // BRIRETO Testing
        public static byte[] CreateSendKey(int key)
        {
            // Test messages use CreateMessageBase, which takes one flag and no TSeq. They are sent
            // as 15001 and 15002, outside the 4000 and 5000 transaction ranges.
            var messageBase = MessageBaseHelper.CreateMessageBase(15001, true);
            KeyPress message = new KeyPress(messageBase);
            // key is set after construction rather than in an initializer, which has the same
            // effect. No range check is made on the key code.
            message.Key = key;
            Logger?.Info($"SEND KeyPress MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} Key: {key}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateRequestScreen()
        {
            // Like CreateSendKey, this is a non-transaction message with the flag true, as for the
            // other requests built with CreateMessageBase.
            var messageBase = MessageBaseHelper.CreateMessageBase(15002, true);
            RequestScreen message = new RequestScreen(messageBase);
            Logger?.Info($"SEND Request Screen MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateEnableLogging()
        {
            // 8000 and 8001 switch logging on and off. Both pass true, as requests do.
            var messageBase = MessageBaseHelper.CreateMessageBase(8000, true);
            EnableLogging message = new EnableLogging(messageBase);
            Logger?.Info($"SEND Enable Logging MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateDisableLogging()
        {
            // Pairs with CreateEnableLogging; this message type is one more.
            var messageBase = MessageBaseHelper.CreateMessageBase(8001, true);
            DisableLogging message = new DisableLogging(messageBase);
            Logger?.Info($"SEND Disable Logging MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateLoggingDataResponse(int mseq)
        {
            // Passes false, as replies do. 8101 is 8001 plus 100 rather than the 110 offset used
            // by transaction acks.
            var messageBase = MessageBaseHelper.CreateMessageBase(8101, false);
            // MSeq is overwritten with the caller's value so the reply carries the sequence number
            // of the logging data it answers.
            LoggingDataResponse message = new LoggingDataResponse(messageBase)
            {
                MSeq = mseq
            };
            // Reads the type and MSeq from message, where most other builders read them from
            // messageBase.
            Logger?.Info($"SEND Logging Data Response MSGID: {message.MessageType} MSEQ: {message.MSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCardPurchaseTransaction()
        {
            // Type 4010 with no payload. This builder and the card ack do not log.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4010, true, true);
            CardPurchaseTransaction message = new CardPurchaseTransaction(messageBase);
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCardPurchaseTransactionResponseAck(int mseq, int tseq, int status)
        {
            // 4120 is 4010 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4120, false, false);
            CardPurchaseTransactionResponseAck message = new CardPurchaseTransactionResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCancelTransaction(int tseq)
        {
            // The only transaction request that passes false as the third flag. This matches
            // building a message that targets an existing transaction instead of opening a new
            // one.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4900, true, false);
            // TSeq is replaced by the caller's tseq, so the cancel names the transaction to stop.
            // No check is made that the value is in use.
            CancelTransaction message = new CancelTransaction(messageBase)
            {
                TSeq = tseq
            };
            Logger?.Info($"SEND Cancel Transaction MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq}");
            return MessageBaseHelper.PackMessage(message);
        }

        // Credential Manager messages
        public static byte[] CreateCMListCredentials(string type)
        {
            Logger?.Info("CreateCMListCredentials");
            // Prefixes "cm_list_" to type and lowercases the result, so "Web" gives "cm_list_web"
            // and a null type gives "cm_list_".
            string resourceURI = ("cm_list_" + type).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            // Credential-manager requests use the 5000 range, and their acks are 5110 to 5114.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5000, true, true);
            CMListCredentials message = new CMListCredentials(messageBase)
            {
                ResourceURI = resourceURI
            };
            Logger?.Info($"SEND CM List Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMListCredentialsResponseAck(int mseq, int tseq, int status)
        {
            // Ack for CMListCredentials: 5000 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5110, false, false);
            CMListCredentialsResponseAck message = new CMListCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND CM List Credentials ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMGetCredential(byte[] publicKey, string resourceId)
        {
            Logger?.Info("CreateCMGetCredential");
            // Prefixes "cm_get_" to resourceId and lowercases the whole string, so an id's letter
            // case is not kept. For example, "AbC1" gives "cm_get_abc1".
            string resourceURI = ("cm_get_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5001, true, true);
            CMGetCredential message = new CMGetCredential(messageBase)
            {
                PublicKey = publicKey,
                ResourceURI = resourceURI
            };
            // Reads PublicKey.Length while logging, so a null key throws only when Logger is set.
            Logger?.Info($"SEND CM Get Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Key Length: {message.PublicKey.Length} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMGetCredentialResponseAck(int mseq, int tseq, int status)
        {
            // 5111 is 5001 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5111, false, false);
            CMGetCredentialResponseAck message = new CMGetCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND CM Get Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMNewCredential(string domainName, string userName, string type, byte[] encryptedPassword)
        {
            Logger?.Info("CreateCMNewCredential");
            string resourceURI = (domainName + "\\" + userName + "\\cm_new_" + type).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5002, true, true);
            // encryptedPassword is attached as given. This class does no encryption, and the log
            // line leaves the bytes out.
            CMNewCredential message = new CMNewCredential(messageBase)
            {
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };
            Logger?.Info($"SEND CM New Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMNewCredentialResponseAck(int mseq, int tseq, int status)
        {
            // Ack for CMNewCredential (5002 plus 110).
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5112, false, false);
            CMNewCredentialResponseAck message = new CMNewCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND CM New Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMSetCredential(string resourceId, byte[] encryptedPassword)
        {
            Logger?.Info("CreateCMSetCredential");
            // Prefixes "cm_set_" to resourceId and lowercases it, as the get and delete builders
            // do with their own prefixes.
            string resourceURI = ("cm_set_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5003, true, true);
            // Like CMNewCredential, it carries the encrypted bytes unchanged, and they are not
            // logged.
            CMSetCredential message = new CMSetCredential(messageBase)
            {
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };
            Logger?.Info($"SEND CM Set Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMSetCredentialResponseAck(int mseq, int tseq, int status)
        {
            // 5113 is 5003 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5113, false, false);
            CMSetCredentialResponseAck message = new CMSetCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND CM Set Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateCMDelCredential(string resourceId)
        {
            Logger?.Info("CreateCMDelCredential");
            // Prefixes "cm_del_" to resourceId and lowercases it. The message carries no key or
            // password.
            string resourceURI = ("cm_del_" + resourceId).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5004, true, true);
            CMDelCredential message = new CMDelCredential(messageBase)
            {
                ResourceURI = resourceURI
            };
            Logger?.Info($"SEND CM Del Credential MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateCMDelCredentialResponseAck(int mseq, int tseq, int status)
        {
            // Closes the credential-manager pairs: 5004 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(5114, false, false);
            CMDelCredentialResponseAck message = new CMDelCredentialResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND CM Del Credential ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateSetWindowsCredentials(string domainName, string userName, string computerName, string resourceName, byte[] encryptedPassword)
        {
            Logger?.Info("CreateSetWindowsCredentials");
            // Builds the same four-part lowercase path as the get requests, so a set and a later
            // get with the same names send the same ResourceURI.
            string resourceURI = (domainName + "\\" + userName + "\\" + computerName + "\\" + resourceName).ToLower();
            Logger?.Info("resourceURI " + resourceURI);
            // Type 4008, with its ack at 4118.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4008, true, true);
            SetWindowsCredentials message = new SetWindowsCredentials(messageBase)
            {
                ResourceURI = resourceURI,
                EncryptedPassword = encryptedPassword
            };
            Logger?.Info($"SEND Set Windows Credentials MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} ResourceURI: {message.ResourceURI}");
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateSetWindowsCredentialsResponseAck(int mseq, int tseq, int status)
        {
            // 4118 is 4008 plus 110.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4118, false, false);
            SetWindowsCredentialsResponseAck message = new SetWindowsCredentialsResponseAck(messageBase)
            {
                MSeq = mseq,
                TSeq = tseq,
                Status = status
            };
            Logger?.Info($"SEND Set Windows Credentials Response ACK MSGID: {messageBase.MessageType} MSEQ: {messageBase.MSeq} TSEQ: {message.TSeq} Status: {message.Status}");
            return MessageBaseHelper.PackMessage(message);
        }

        public static byte[] CreateReadNfcEeprom(int address, int size)
        {
            // Address and size are sent unchecked. A zero or negative size reaches the packed
            // message as given.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4012, true, true);
            ReadEeprom message = new ReadEeprom(messageBase)
            {
                Address = address,
                Size = size
            };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateWriteNfcEeprom(int address, byte[] data)
        {
            // data is attached as given. Its length is not compared with any size, and a null
            // array is passed on to PackMessage.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4013, true, true);
            WriteEeprom message = new WriteEeprom(messageBase)
            {
                Address = address,
                Data = data
            };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateReadNfcRegister(int address, int registerType)
        {
            // registerType is sent as a plain int. This class places no limit on its values.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4014, true, true);
            ReadRegister message = new ReadRegister(messageBase)
            {
                Address = address,
                RegisterType = registerType
            };
            return MessageBaseHelper.PackMessage(message);
        }
        /// <summary>
        /// Data is a uint, so the full unsigned 32-bit range can be sent without a sign.
        /// </summary>
        public static byte[] CreateWriteNfcRegister(int address, uint data, int registerType)
        {
            // Type 4015 is one past the read-register type 4014. The NFC requests run in order
            // from 4012 to 4017.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4015, true, true);
            WriteRegister message = new WriteRegister(messageBase)
            {
                Address = address,
                Data = data,
                RegisterType = registerType
            };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateStartNFCTest(int testId)
        {
            // testId is copied unchecked. No NFC builder logs, and none has an ack builder here.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4016, true, true);
            StartNFCTest message = new StartNFCTest(messageBase) { TestId = testId };
            return MessageBaseHelper.PackMessage(message);
        }
        public static byte[] CreateStopNFCTest()
        {
            // Carries no test id, so it is not tied to a particular StartNFCTest call.
            var messageBase = MessageBaseHelper.CreateTransactionMessageBase(4017, true, true);
            StopNFCTest message = new StopNFCTest(messageBase);
            return MessageBaseHelper.PackMessage(message);
        }
    }
}
