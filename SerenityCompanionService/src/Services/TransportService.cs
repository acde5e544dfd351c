/*
 * Serves the gRPC Transport calls by handing each one to the injected ISerenityCompanionService
 * and wrapping the result in an already completed task. No handler awaits anything, and each logs
 * its own name first. Disconnect and device info both act on the selected address held by the
 * companion service, not on a value from the request. Ping, ShowWindow and DeviceConnectionEvent
 * only log and return empty replies.
 */
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using SerenityCompanion.Models;
using static SerenityCompanion.Models.Transport;
using System;
using System.Threading.Tasks;
using DorlaDex.Common.Utilities;

namespace SerenityCompanionService.Services
{
	public class TransportService : TransportBase
	{
		private readonly ILogger Logger;
		private ISerenityCompanionService serenityCompanionService;

		public TransportService(ILogger logger, ISerenityCompanionService serenityCompanionService)
		{
			this.Logger = logger;
			this.serenityCompanionService = serenityCompanionService;
		}

		public override Task<Empty> Ping(Empty request, ServerCallContext context)
		{
			this.Logger.Info(nameof(Ping));

			return Task.FromResult(new Empty());
		}

		/// <summary>
		/// The request address is passed with reconnect set to false.
		/// </summary>
		public override Task<ConnectReply> ConnectToDevice(ConnectRequest request, ServerCallContext context)
		{
			Logger.Info($"{nameof(ConnectToDevice)} {request.Address}");

			var connected = false;

			// The returned task is not awaited, so the reply goes out before the connection
			// attempt finishes and carries the local Connected value of false.
			serenityCompanionService.ConnectToDevice(request.Address, false);

			return Task.FromResult(new ConnectReply { Connected = connected });
		}

		public override Task<Empty> DisconnectDevice(Empty request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(DisconnectDevice)}");

			// The request carries no address, so this disconnects whichever device is currently
			// selected.
			var address = serenityCompanionService.SelectedDeviceAddress;
			serenityCompanionService.DisconnectDevice(address);

			return Task.FromResult(new Empty());
		}

		public override Task<DeviceInfoReply> GetDeviceInfo(DeviceInfoRequest request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(GetDeviceInfo)} {serenityCompanionService.SelectedDeviceAddress}");

			var address = serenityCompanionService.SelectedDeviceAddress;

			// Name falls back to an empty string, since protobuf string fields reject null.
			var name = "";
			if(!string.IsNullOrEmpty(serenityCompanionService.SelectedDeviceName))
			{
				name = serenityCompanionService.SelectedDeviceName;
			}

			// Connection state is looked up for the same selected address that is returned.
			var connected = serenityCompanionService.IsConnected(serenityCompanionService.SelectedDeviceAddress);

			return Task.FromResult(new DeviceInfoReply { Address = address, Name = name, Connected = connected });
		}

		public override Task<ShowWindowReply> ShowWindow(ShowWindowRequest request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(ShowWindow)}");
			
			return Task.FromResult(new ShowWindowReply());
		}

		public override Task<AvailableDevicesReply> GetAvailableDevices(AvailableDevicesRequest request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(GetAvailableDevices)}");

			var devices = serenityCompanionService.GetAvailableDevices();

			var reply = new AvailableDevicesReply();
			// Each device from the companion service is copied field by field into a protobuf
			// DeviceInfo; an empty list gives an empty reply.
			foreach (var dev in devices)
			{
				reply.AvailableDevices.Add(new DeviceInfo
				{
					Address = dev.Address,
					Name = dev.Name,
					SignalStrength = dev.SignalStrength,
					IsPaired = dev.IsPaired,
					IsAdvertising = dev.IsAdvertising,
					SecondsLastUpdated = dev.SecondsLastUpdated,
					Count = dev.Count,
				});
			}

			return Task.FromResult(reply);
		}

		public override Task<Empty> StartScanning(ScanRequest request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(StartScanning)}");

			// request.Clear is passed through unchanged.
			serenityCompanionService.StartScanning(request.Clear);

			return Task.FromResult(new Empty());
		}

		public override Task<Empty> StopScanning(Empty request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(StopScanning)}");

			serenityCompanionService.StopScanning();

			return Task.FromResult(new Empty());
		}

		public override Task<DeviceConnectionEventReply> DeviceConnectionEvent(DeviceConnectionEventRequest request, ServerCallContext context)
		{
			this.Logger.Info($"{nameof(DeviceConnectionEvent)}");

			return Task.FromResult(new DeviceConnectionEventReply());
		}
	}
}
