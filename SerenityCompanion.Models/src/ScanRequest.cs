/*
 * Carries one boolean, Clear, as a request message and converts it to and from the protobuf binary
 * format. WriteTo writes field 1 only when Clear is true, then the unknown fields kept from
 * parsing; CalculateSize counts the same bytes. MergeFrom(CodedInputStream) sets Clear from tag 8
 * and stores any other field in _unknownFields. A request with Clear false and nothing unknown
 * encodes to zero bytes.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class ScanRequest : pb::IMessage<ScanRequest>
    {
        private static readonly pb::MessageParser<ScanRequest> _parser = new pb::MessageParser<ScanRequest>(() => new ScanRequest());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="ScanRequest"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<ScanRequest> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Selects this message's descriptor by position 7 in TransportReflection's list; the
            // index has to match that list.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[7]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Field number for the "clear" field.</summary>
        public const int ClearFieldNumber = 1;
        private bool clear_;

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public ScanRequest()
        {
        }

        [DebuggerNonUserCode]
        public ScanRequest(ScanRequest other) : this()
        {
            // Copies the flag and clones the unknown set, so merging into the copy leaves the
            // original untouched.
            clear_ = other.clear_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public ScanRequest Clone()
        {
            return new ScanRequest(this);
        }

        [DebuggerNonUserCode]
        public bool Clear
        {
            get { return clear_; }
            set
            {
                clear_ = value;
            }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as ScanRequest);
        }

        [DebuggerNonUserCode]
        public bool Equals(ScanRequest other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Requests are equal only when Clear matches and their unknown fields are equal, two
            // null sets counting as equal.
            if (Clear != other.Clear) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // Only a true Clear changes the hash, so Clear false with no unknown fields hashes to
            // 1.
            if (Clear != false) hash ^= Clear.GetHashCode();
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
            if (Clear != false)
            {
                // Tag 8 is field 1 as a varint: (1 << 3) | 0.
                output.WriteRawTag(8);
                output.WriteBool(Clear);
            }
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(output);
            }
        }

        [DebuggerNonUserCode]
        public int CalculateSize()
        {
            var size = 0;

            if (Clear != false)
            {
                // One tag byte and one value byte: a request with Clear true and no unknown fields
                // is 2 bytes.
                size += 1 + 1;
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }
        [DebuggerNonUserCode]
        public void MergeFrom(ScanRequest other)
        {
            if (other == null)
            {
                return;
            }
            // A false Clear in other reads the same as unset, so merging can turn Clear on but
            // never off.
            if (other.Clear != false)
            {
                Clear = other.Clear;
            }
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public void MergeFrom(pb::CodedInputStream input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        // Unmatched tags are stored and written back later by WriteTo.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 8:
                        {
                            // If tag 8 appears more than once, the last value read wins.
                            Clear = input.ReadBool();
                            break;
                        }
                }
            }
        }
    }
}
