/*
 * Holds a list of DeviceInfo records and converts it to and from the protobuf binary format.
 * Reading goes through MergeFrom(CodedInputStream), which appends each length-delimited entry
 * under field 1 to availableDevices_ and keeps every other field in _unknownFields. Writing goes
 * through WriteTo, which emits the list and then the kept unknown fields, so data this class does
 * not model survives a read and write. CalculateSize counts the same bytes WriteTo emits, and the
 * static Parser supplies fresh instances for parsing.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class AvailableDevicesReply : pb::IMessage<AvailableDevicesReply>
    {
        private static readonly pb::MessageParser<AvailableDevicesReply> _parser = new pb::MessageParser<AvailableDevicesReply>(() => new AvailableDevicesReply());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="AvailableDevicesReply"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<AvailableDevicesReply> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Picks this message's descriptor by its position in TransportReflection's message
            // list; the index has to stay in step with that list, since ToString's JSON output is
            // built from the descriptor it returns.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[5]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Field number for the "available_devices" field.</summary>
        public const int AvailableDevicesFieldNumber = 1;

        /// <summary>
        /// Tag 10 is field 1 with wire type 2, length-delimited: (1 &lt;&lt; 3) | 2 = 10. The codec
        /// writes and reads each DeviceInfo under its own copy of that tag, one tag per element.
        /// </summary>
        private static readonly pb::FieldCodec<global::SerenityCompanion.Models.DeviceInfo> _repeated_availableDevices_codec
            = pb::FieldCodec.ForMessage(10, global::SerenityCompanion.Models.DeviceInfo.Parser);

        /// <summary>
        /// Readonly and exposed only through a getter, so callers change the list in place rather
        /// than replacing it.
        /// </summary>
        private readonly pbc::RepeatedField<global::SerenityCompanion.Models.DeviceInfo> availableDevices_ = new pbc::RepeatedField<global::SerenityCompanion.Models.DeviceInfo>();

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public AvailableDevicesReply()
        {
        }

        [DebuggerNonUserCode]
        public AvailableDevicesReply(AvailableDevicesReply other) : this()
        {
            // Clones the list so the copy and the original do not share one RepeatedField; adding
            // a device to one leaves the other's count unchanged.
            availableDevices_ = other.availableDevices_.Clone();
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public AvailableDevicesReply Clone()
        {
            return new AvailableDevicesReply(this);
        }

        [DebuggerNonUserCode]
        public pbc::RepeatedField<global::SerenityCompanion.Models.DeviceInfo> AvailableDevices
        {
            get { return availableDevices_; }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as AvailableDevicesReply);
        }

        [DebuggerNonUserCode]
        public bool Equals(AvailableDevicesReply other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Compares the lists element by element in order, so the same devices in a different
            // order make two replies unequal.
            if (!availableDevices_.Equals(other.availableDevices_)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // The list's hash is XORed into the starting value 1, and the unknown fields are mixed
            // in only when present.
            hash ^= availableDevices_.GetHashCode();
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }

            return hash;
        }

        [DebuggerNonUserCode]
        public override string ToString()
        {
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        public void WriteTo(pb::CodedOutputStream output)
        {
            availableDevices_.WriteTo(output, _repeated_availableDevices_codec);
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            var size = 0;

            // Counts each element's tag, length prefix and body through the same codec WriteTo
            // uses, so the total matches the bytes WriteTo writes.
            size += availableDevices_.CalculateSize(_repeated_availableDevices_codec);
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }

        [DebuggerNonUserCode]
        public void MergeFrom(AvailableDevicesReply other)
        {
            if (other == null)
            {
                return;
            }
            // Appends rather than replaces: merging a reply with 3 devices into one with 2 leaves
            // 5, and merging the same reply twice duplicates its entries.
            availableDevices_.Add(other.availableDevices_);
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            // ReadTag returns 0 at the end of the input, which ends the loop.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        // Any tag other than 10 is stored rather than dropped, so WriteTo can emit
                        // it again.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 10:
                        {
                            // Each occurrence of tag 10 adds one device, so entries spread through
                            // the stream accumulate in arrival order.
                            availableDevices_.AddEntriesFrom(input, _repeated_availableDevices_codec);
                            break;
                        }
                }
            }
        }
    }
}
