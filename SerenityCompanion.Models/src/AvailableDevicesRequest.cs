/*
 * Defines a request message with no fields of its own: every field read from the input goes into
 * _unknownFields and is written back unchanged. With nothing unknown, CalculateSize returns 0 and
 * WriteTo writes nothing, so the encoded request is empty. Equality and hashing depend only on
 * those unknown fields, and the static Parser creates the instances that parsing fills.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class AvailableDevicesRequest : pb::IMessage<AvailableDevicesRequest>
    {
        private static readonly pb::MessageParser<AvailableDevicesRequest> _parser = new pb::MessageParser<AvailableDevicesRequest>(() => new AvailableDevicesRequest());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="AvailableDevicesRequest"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<AvailableDevicesRequest> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Selects this message's descriptor by position 4 in TransportReflection's list; the
            // index has to match that list.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[4]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public AvailableDevicesRequest()
        {
        }

        [DebuggerNonUserCode]
        public AvailableDevicesRequest(AvailableDevicesRequest other) : this()
        {
            // Only the unknown fields need copying, because the class keeps no other state.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public AvailableDevicesRequest Clone()
        {
            return new AvailableDevicesRequest(this);
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as AvailableDevicesRequest);
        }

        [DebuggerNonUserCode]
        public bool Equals(AvailableDevicesRequest other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Two requests that hold no unknown fields are equal, since object.Equals treats two
            // null references as equal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // With nothing unknown the hash stays 1, in line with Equals treating all such
            // requests as equal.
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
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            var size = 0;

            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }
        [DebuggerNonUserCode]
        public void MergeFrom(AvailableDevicesRequest other)
        {
            if (other == null)
            {
                return;
            }
            // Combines other's unknown fields into this one's; a null other is ignored by the
            // check above.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Every tag is stored as unknown because there is no known field to match it
                // against; a ReadTag result of 0 marks the end of input.
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            }
        }
    }
}
