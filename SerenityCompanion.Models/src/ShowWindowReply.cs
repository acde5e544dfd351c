/*
 * Defines a reply message with no fields of its own: every field read from the input lands in
 * _unknownFields and WriteTo writes it back unchanged. With nothing unknown the reply encodes to
 * zero bytes, CalculateSize returns 0 and the hash is 1. Equality compares only those unknown
 * fields, and the static Parser supplies the instances that parsing fills.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class ShowWindowReply : pb::IMessage<ShowWindowReply>
    {
        private static readonly pb::MessageParser<ShowWindowReply> _parser = new pb::MessageParser<ShowWindowReply>(() => new ShowWindowReply());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="ShowWindowReply"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<ShowWindowReply> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Selects this message's descriptor by position 9 in TransportReflection's list; the
            // index has to match that list.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[9]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public ShowWindowReply()
        {
        }

        [DebuggerNonUserCode]
        public ShowWindowReply(ShowWindowReply other) : this()
        {
            // Cloning the unknown set is the whole copy, since the class keeps no other state.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public ShowWindowReply Clone()
        {
            return new ShowWindowReply(this);
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as ShowWindowReply);
        }

        [DebuggerNonUserCode]
        public bool Equals(ShowWindowReply other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Two replies without unknown fields are equal, since object.Equals treats two null
            // references as equal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // With no unknown fields the hash remains 1, matching Equals treating all such replies
            // as equal.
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
        public void MergeFrom(ShowWindowReply other)
        {
            if (other == null)
            {
                return;
            }
            // Folds other's unknown fields into this reply; a null other is ignored by the check
            // above.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Each tag is kept as unknown because no field exists to match it; the loop ends
                // when ReadTag returns 0.
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
            }
        }
    }
}
