/*
 * Carries one ShowWindowType enum value as a request message and converts it to and from the
 * protobuf binary format. WriteTo writes the value under field 1 as its integer, skipping it when
 * it is 0, then appends any unknown fields kept from parsing; CalculateSize counts the same bytes.
 * MergeFrom(CodedInputStream) reads tag 8 into the enum and stores every other field in
 * _unknownFields. A request holding value 0 and nothing unknown encodes to zero bytes.
 */
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class ShowWindowRequest : pb::IMessage<ShowWindowRequest>
    {
        private static readonly pb::MessageParser<ShowWindowRequest> _parser = new pb::MessageParser<ShowWindowRequest>(() => new ShowWindowRequest());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="ShowWindowRequest"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<ShowWindowRequest> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Selects this message's descriptor by position 8 in TransportReflection's list; the
            // index has to match that list.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[8]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Field number for the "window_type" field.</summary>
        public const int WindowTypeFieldNumber = 1;
        /// <summary>
        /// Zero is the default; WriteTo never writes it and MergeFrom(ShowWindowRequest) never
        /// copies it.
        /// </summary>
        private global::SerenityCompanion.Models.ShowWindowType windowType_ = 0;

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public ShowWindowRequest()
        {
        }

        [DebuggerNonUserCode]
        public ShowWindowRequest(ShowWindowRequest other) : this()
        {
            // Copies the enum value and clones the unknown set, so the two requests do not share
            // unknown fields.
            windowType_ = other.windowType_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public ShowWindowRequest Clone()
        {
            return new ShowWindowRequest(this);
        }

        [DebuggerNonUserCode]
        public global::SerenityCompanion.Models.ShowWindowType WindowType
        {
            get { return windowType_; }
            set
            {
                windowType_ = value;
            }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as ShowWindowRequest);
        }

        [DebuggerNonUserCode]
        public bool Equals(ShowWindowRequest other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // Enum values compare by their underlying number, so two requests carrying the same
            // unnamed number are still equal.
            if (WindowType != other.WindowType) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // Only a nonzero value changes the starting hash of 1.
            if (WindowType != 0) hash ^= WindowType.GetHashCode();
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
            if (WindowType != 0)
            {
                // Tag 8 is field 1 as a varint: (1 << 3) | 0; the enum goes on the wire as its int
                // value.
                output.WriteRawTag(8);
                output.WriteEnum((int)WindowType);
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

            if (WindowType != 0)
            {
                // An enum value under 128 takes one varint byte, so value 2 adds 1 + 1 = 2 bytes.
                size += 1 + pb::CodedOutputStream.ComputeEnumSize((int)WindowType);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }
        [DebuggerNonUserCode]
        public void MergeFrom(ShowWindowRequest other)
        {
            if (other == null)
            {
                return;
            }
            // A value of 0 in other cannot be told apart from unset, so a merge can change
            // WindowType but never return it to 0.
            if (other.WindowType != 0)
            {
                WindowType = other.WindowType;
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
                        // Unmatched tags are kept so WriteTo can emit them again.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 8:
                        {
                            // ReadEnum yields a raw int and the cast keeps any number, including
                            // one with no named ShowWindowType member, so WriteTo later sends back
                            // the same number it read.
                            windowType_ = (global::SerenityCompanion.Models.ShowWindowType)input.ReadEnum();
                            break;
                        }
                }
            }
        }
    }
}
