/*
 * Keeps per-device connection state and sends buffers through the first entry of Services whose
 * UUID matches a GattGUID identifier. SendCommand and SendStatus both gate on IsConnected, which
 * reads deviceOnline. In this class only OnDeviceNotification changes that flag: a completed
 * send-data notification sets it true, a canceled one sets it false, and the change happens before
 * the event fires. Services starts empty, so sends do nothing until a matching service is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorlaDex.Common.TransferService.Core.Consts;
using DorlaDex.Common.TransferService.Core.Enum;
using DorlaDex.Common.TransferService.Core.Interfaces;
using DorlaDex.Common.Utilities;
using Newtonsoft.Json;
using TransferService.Core.Interfaces;

namespace DorlaDex.Common.TransferService.Core.Models
{
    /// <summary>
    /// Base device that tracks connection state, the last transaction id and command history, and
    /// routes sends to the matching service. As JSON it carries its id, name, address and online
    /// state.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DeviceBase : IDevice
    {
        protected ILogger Logger;
        public static bool ConnectFido;

        #region Private/Protected Fields

        protected bool initializing;
        protected bool isServiceInitialized;
        protected int connectionRetryCount;
        protected DateTime connectionStartTime;
        public List<IDeviceService> Services { get; set; }
        /// <summary>
        /// IsConnected does not read this property; it reads deviceOnline.
        /// </summary>
        public bool connected { get; set; }
        protected bool deviceReady { get; set; }
        [JsonProperty]
        protected bool deviceOnline { get; set; }
        protected bool needReconfigure { get; set; }
        /// <summary>
        /// SetLastTransactionId and GetLastTransactionId read and write this with no checks.
        /// </summary>
        protected ushort lastTransactionId { get; set; }
        protected List<ushort> listCommandHistory { get; set; }

        public void SetLastTransactionId(ushort transactionId)
        {
            lastTransactionId = transactionId;
        }

        public ushort GetLastTransactionId()
        {
            return lastTransactionId;
        }

        /// <summary>
        /// The history grows without limit and keeps duplicates. GetLastCommand reads its final
        /// entry.
        /// </summary>
        public void AppendCommandHistory(ushort deviceCommandType)
        {
            listCommandHistory.Add(deviceCommandType);
        }

        /// <summary>
        /// Returns the live list rather than a copy, so a caller's edits change what GetLastCommand
        /// sees.
        /// </summary>
        public List<ushort> GetCommandHistory()
        {
            return listCommandHistory;
        }

        public ushort GetLastCommand()
        {
            // An empty history returns 0, which a caller cannot tell apart from a recorded command
            // type 0.
            ushort result = 0;
            var listCommands = GetCommandHistory();
            if (listCommands != null && listCommands.Count > 0)
            {
                result = listCommands.LastOrDefault();
            }
            return result;
        }
        public bool CommandInProgress()
        {
            bool result = false;
            // Only the first service matching the comms identifier is asked. If none matches, the
            // result is false.
            var garraNorCommsService = Services.Where(x => x.ServiceUuidMatch(GattGUID.GarranorCommsService)).FirstOrDefault();
            if (garraNorCommsService != null)
            {
                result = garraNorCommsService.CommandInProgress();
            }
            return result;
        }

        #endregion


        #region Public Events

        public event DeviceNotificationHandler DeviceNotification;

        #endregion


        #region Public Properties

        public byte[] FirmwareDownloadFileBuffer { get; set; }
        public List<Packet> SendDataBuffer { get; set; }
        public List<Packet> ReceiveDataBuffer { get; set; }
        public bool WebServiceAvailable { get; set; }
        public bool FIDO2TransactionStarted { get; set; }
        public bool FIDO2AwaitingUserGesture { get; set; }
        public bool LastResponseContainsData { get; set; }

        [JsonProperty]
        public virtual string DeviceId
        {
            get; private set;
        }
        [JsonProperty]
        public virtual string DeviceName
        {
            get; private set;
        }
        [JsonProperty]
        public virtual ulong DeviceAddress
        {
            get; private set;
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Creates every list up front so Services, both packet buffers and the history are
        /// non-null after construction. A null logger is stored as given and throws when a send is
        /// attempted while offline.
        /// </summary>
        public DeviceBase(ILogger Logger)
        {
            this.Logger = Logger;
            Services = new List<IDeviceService>();
            SendDataBuffer = new List<Packet>();
            ReceiveDataBuffer = new List<Packet>();
            listCommandHistory = new List<ushort>();
        }

        #endregion


        #region Public Methods

        public virtual bool IsConnected()
        {
            return deviceOnline;
        }

        protected void OnDeviceNotification(NotificationArgs e)
        {
            // The flag changes before the event is raised, so handlers that call IsConnected see
            // the new state. Other notification types leave the flag unchanged.
            switch (e.NotificationType)
            {
                case NotificationType.SendDataTaskCompleted:
                    deviceOnline = true;
                    break;

                case NotificationType.SendDataTaskCanceled:
                    deviceOnline = false;
                    break;

                default:
                    // do noting
                    break;
            }

            // raise the event
            DeviceNotification?.Invoke(e);
        }

        /// <summary>
        /// The comms service is the default target, and the Fido endpoint type swaps it for the
        /// Fido comms service. With no matching service the buffer is dropped silently. When
        /// offline, only a debug line is logged and no notification is raised, unlike SendStatus.
        /// </summary>
        public virtual async Task SendCommand(byte[] buffer, GattServiceEndpointType gattServiceEndpointType)
        {
            if (IsConnected())
            {
                var deviceService = Services.Where(x => x.ServiceUuidMatch(GattGUID.GarranorCommsService)).FirstOrDefault();
                if (gattServiceEndpointType == GattServiceEndpointType.Fido)
                {
                    deviceService = Services.Where(x => x.ServiceUuidMatch(GattGUID.FidoCommsService)).FirstOrDefault();
                }

                if (deviceService != null)
                    await deviceService.SendData(buffer);
            }
            else
            {
                Logger.Debug("UnableToSendCommand: DeviceNotConnected");
            }
        }

        public virtual async Task SendStatus(byte[] buffer)
        {
            if (IsConnected())
            {
                var deviceService = Services.Where(x => x.ServiceUuidMatch(GattGUID.GarranorCommsService)).FirstOrDefault();
                if (deviceService != null)
                    await deviceService.SendStatus(buffer);
            }
            else
            {
                Logger.Debug("UnableToSendStatus: DeviceNotConnected");

                // SendStatusTaskCanceled leaves deviceOnline as it is, because
                // OnDeviceNotification reacts only to the send-data types.
                OnDeviceNotification(new NotificationArgs()
                {
                    NotificationType = NotificationType.SendStatusTaskCanceled,
                    DeviceAddress = DeviceAddress,
                    Text = "UnableToSendStatus: DeviceNotConnected"
                });
            }
        }
        /// <summary>
        /// Returns true and does nothing else. StartTransaction and StopTransaction are likewise
        /// empty virtual hooks.
        /// </summary>
        public virtual bool Disconnect()
        {
            return true;
        }

        public virtual void StartTransaction()
        {
        }

        public virtual void StopTransaction()
        {
        }
        #endregion
    }
}
