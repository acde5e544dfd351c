/*
 * Defines the discovery request and reply shapes, which carry no sequence numbers and so stand
 * outside MessageBase. The replies hold a variable-length list of ints after their fixed fields,
 * so GetListEndpoints decodes the raw payload itself instead of relying on fixed member slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MsgPack;
using MsgPack.Serialization;

using DorlaDex.Common.TransferService.Core;

namespace TransferService.Core.Models {
	public class GetDiscoveryEndpoint {
		[MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
		public int MessageType { get; set; }

		[MessagePackMember(1, Name = "Online", NilImplication = NilImplication.MemberDefault)]
		public int Online { get; set; }
	}

	public class GetDiscoveryEndpointAck {
		[MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
		public int MessageType { get; set; }

		/// <summary>
		/// Unpacks payload and drops element 0, the message type; for an array [type, 5000, 5001]
		/// it returns [5000, 5001]. A root that is not an array, or an array with a single element,
		/// gives an empty list, and a non-integer element makes AsInt32 throw.
		/// </summary>
		public List<int> GetListEndpoints(byte[] payload) {
			var unpackingResult = Unpacking.UnpackObject(payload);

			var resultPuerto = new List<int>();

			if (unpackingResult.Value.IsList) {
				var listaEndpoints = unpackingResult.Value.AsList();

				if (listaEndpoints.Count > 1)
					resultPuerto = listaEndpoints.Skip(1).Select(x => x.AsInt32()).ToList();
			}
			return resultPuerto;
		}

	}

	public class GetDiscoveryEndpointVersion {
		[MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
		public int MessageType { get; set; }

		[MessagePackMember(1, Name = "Online", NilImplication = NilImplication.MemberDefault)]
		public int Online { get; set; }

		[MessagePackMember(2, Name = "Version", NilImplication = NilImplication.MemberDefault)]
		public int Version { get; set; }
	}

	public class GetDiscoveryEndpointVersionAck {
		[MessagePackMember(0, Name = "MessageType", NilImplication = NilImplication.MemberDefault)]
		public int MessageType { get; set; }

		[MessagePackMember(1, Name = "Version", NilImplication = NilImplication.MemberDefault)]
		public int Version { get; set; }

		/// <summary>
		/// Works like GetDiscoveryEndpointAck.GetListEndpoints but skips two elements, the type and
		/// Version; the array [type, 2, 5000] yields [5000].
		/// </summary>
		public List<int> GetListEndpoints(byte[] payload) {
			var unpackingResult = Unpacking.UnpackObject(payload);

			var resultPuerto = new List<int>();

			if (unpackingResult.Value.IsList) {
				var listaEndpoints = unpackingResult.Value.AsList();

				if (listaEndpoints.Count > 2)
					resultPuerto = listaEndpoints.Skip(2).Select(x => x.AsInt32()).ToList();
			}
			return resultPuerto;
		}

	}
}
