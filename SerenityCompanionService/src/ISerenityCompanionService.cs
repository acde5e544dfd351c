/*
 * Contract the host and gRPC layer call for device handling: Init and Cleanup around the service
 * lifetime, a shared selected device address and name, connecting by a ulong address, and starting
 * or stopping a scan.
 */
using DorlaDex.Common.TransferService.Core.Models;
using System.Collections.Generic;

namespace SerenityCompanionService
{
	public interface ISerenityCompanionService
	{
		void Init();
		void Cleanup();

		ulong SelectedDeviceAddress { get; set; }
		string SelectedDeviceName { get; set; }

		bool IsConnected(ulong deviceAddress);
		System.Threading.Tasks.Task ConnectToDevice(ulong deviceAddress, bool reconnect);
		void DisconnectDevice(ulong deviceAddress);

		List<DeviceInfo> GetAvailableDevices();
		void StartScanning(bool clear);
		void StopScanning();
	}
}
