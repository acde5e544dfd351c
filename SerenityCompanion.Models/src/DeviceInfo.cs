/*
 * Describes one device through seven scalar fields (address, name, signal strength, paired and
 * advertising flags, seconds since the last update and a count) and converts it to and from the
 * protobuf binary format. WriteTo writes a field only when it differs from its default of zero,
 * empty or false, and CalculateSize applies the same conditions so its total equals the bytes
 * written. MergeFrom(CodedInputStream) matches each tag to a field and keeps anything else in
 * _unknownFields, which WriteTo appends after the known fields. Equals, GetHashCode, the copy
 * constructor and MergeFrom(DeviceInfo) each walk the same seven fields plus the unknown set.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using System.Diagnostics;

namespace SerenityCompanion.Models
{
    public sealed class DeviceInfo : pb::IMessage<DeviceInfo>
    {
        private static readonly pb::MessageParser<DeviceInfo> _parser = new pb::MessageParser<DeviceInfo>(() => new DeviceInfo());
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>Parser for <see cref="DeviceInfo"/>.</summary>
        [DebuggerNonUserCode]
        public static pb::MessageParser<DeviceInfo> Parser
        {
            get { return _parser; }
        }

        /// <summary>Descriptor for this message type.</summary>
        [DebuggerNonUserCode]
        public static pbr::MessageDescriptor Descriptor
        {
            // Selects this message's descriptor by position 6 in TransportReflection's list; the
            // index has to match that list.
            get { return global::SerenityCompanion.Models.TransportReflection.Descriptor.MessageTypes[6]; }
        }

        /// <inheritdoc />
        [DebuggerNonUserCode]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        /// <summary>Field number for the "address" field.</summary>
        public const int AddressFieldNumber = 1;
        private ulong address_;

        /// <summary>Field number for the "name" field.</summary>
        public const int NameFieldNumber = 2;
        /// <summary>
        /// Starts as the empty string rather than null, which lets WriteTo, CalculateSize and
        /// GetHashCode read Name.Length without a null check; the setter keeps that true.
        /// </summary>
        private string name_ = "";

        /// <summary>Field number for the "signal_strength" field.</summary>
        public const int SignalStrengthFieldNumber = 3;
        /// <summary>
        /// Also starts empty and is guarded the same way as name_, so SignalStrength.Length is
        /// always safe to read.
        /// </summary>
        private string signalStrength_ = "";

        /// <summary>Field number for the "is_paired" field.</summary>
        public const int IsPairedFieldNumber = 4;
        private bool isPaired_;

        /// <summary>Field number for the "is_advertising" field.</summary>
        public const int IsAdvertisingFieldNumber = 5;
        private bool isAdvertising_;

        /// <summary>Field number for the "seconds_last_updated" field.</summary>
        public const int SecondsLastUpdatedFieldNumber = 6;
        /// <summary>
        /// Stored as a double and sent on the wire as a fixed 8-byte value under wire type 1.
        /// </summary>
        private double secondsLastUpdated_;

        /// <summary>Field number for the "count" field.</summary>
        public const int CountFieldNumber = 7;
        private int count_;

        /// <summary>Constructor.</summary>
        [DebuggerNonUserCode]
        public DeviceInfo()
        {
        }

        [DebuggerNonUserCode]
        public DeviceInfo(DeviceInfo other) : this()
        {
            // Copies all seven fields and clones the unknown set, so later merges into the copy do
            // not change the original's unknown fields.
            address_ = other.address_;
            name_ = other.name_;
            signalStrength_ = other.signalStrength_;
            isPaired_ = other.isPaired_;
            isAdvertising_ = other.isAdvertising_;
            secondsLastUpdated_ = other.secondsLastUpdated_;
            count_ = other.count_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        public DeviceInfo Clone()
        {
            return new DeviceInfo(this);
        }

        [DebuggerNonUserCode]
        public ulong Address
        {
            get { return address_; }
            set
            {
                address_ = value;
            }
        }

        [DebuggerNonUserCode]
        public string Name
        {
            get { return name_; }
            set
            {
                // CheckNotNull throws ArgumentNullException for null, so name_ is never null and
                // the empty string is the only way to express no name.
                name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        [DebuggerNonUserCode]
        public string SignalStrength
        {
            get { return signalStrength_; }
            set
            {
                // Same null guard as Name; assign the empty string to clear the value.
                signalStrength_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
            }
        }

        [DebuggerNonUserCode]
        public bool IsPaired
        {
            get { return isPaired_; }
            set
            {
                isPaired_ = value;
            }
        }

        [DebuggerNonUserCode]
        public bool IsAdvertising
        {
            get { return isAdvertising_; }
            set
            {
                isAdvertising_ = value;
            }
        }

        [DebuggerNonUserCode]
        public double SecondsLastUpdated
        {
            get { return secondsLastUpdated_; }
            set
            {
                secondsLastUpdated_ = value;
            }
        }

        [DebuggerNonUserCode]
        public int Count
        {
            get { return count_; }
            set
            {
                count_ = value;
            }
        }

        [DebuggerNonUserCode]
        public override bool Equals(object other)
        {
            return Equals(other as DeviceInfo);
        }

        [DebuggerNonUserCode]
        public bool Equals(DeviceInfo other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (Address != other.Address) return false;
            if (Name != other.Name) return false;
            if (SignalStrength != other.SignalStrength) return false;
            if (IsPaired != other.IsPaired) return false;
            if (IsAdvertising != other.IsAdvertising) return false;
            // Compares bit patterns rather than using ==, so two NaN values with identical bits
            // count as equal, which keeps Equals consistent with GetHashCode for NaN.
            if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SecondsLastUpdated, other.SecondsLastUpdated)) return false;
            if (Count != other.Count) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            var hash = 1;

            // Only non-default fields are XORed into the starting value 1, so a device with every
            // field at its default and no unknown fields hashes to 1.
            if (Address != 0UL) hash ^= Address.GetHashCode();
            if (Name.Length != 0) hash ^= Name.GetHashCode();
            if (SignalStrength.Length != 0) hash ^= SignalStrength.GetHashCode();
            if (IsPaired != false) hash ^= IsPaired.GetHashCode();
            if (IsAdvertising != false) hash ^= IsAdvertising.GetHashCode();
            if (SecondsLastUpdated != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SecondsLastUpdated);
            if (Count != 0) hash ^= Count.GetHashCode();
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
            // Default values are skipped, so a device with every field at its default and no
            // unknown fields encodes to zero bytes, and a reader rebuilds the same defaults.
            if (Address != 0UL)
            {
                // Tag 8 is field 1 as a varint: (1 << 3) | 0.
                output.WriteRawTag(8);
                output.WriteUInt64(Address);
            }
            if (Name.Length != 0)
            {
                // Tag 18 is field 2 length-delimited: (2 << 3) | 2; tag 26 below is field 3 in the
                // same way, (3 << 3) | 2.
                output.WriteRawTag(18);
                output.WriteString(Name);
            }
            if (SignalStrength.Length != 0)
            {
                output.WriteRawTag(26);
                output.WriteString(SignalStrength);
            }
            if (IsPaired != false)
            {
                // Tags 32 and 40 are fields 4 and 5 as varints: (4 << 3) | 0 and (5 << 3) | 0.
                output.WriteRawTag(32);
                output.WriteBool(IsPaired);
            }
            if (IsAdvertising != false)
            {
                output.WriteRawTag(40);
                output.WriteBool(IsAdvertising);
            }
            if (SecondsLastUpdated != 0D)
            {
                // Tag 49 is field 6 with wire type 1, a fixed 64-bit value: (6 << 3) | 1.
                output.WriteRawTag(49);
                output.WriteDouble(SecondsLastUpdated);
            }
            if (Count != 0)
            {
                // Tag 56 is field 7 as a varint: (7 << 3) | 0. A negative Count is sign-extended
                // and takes ten bytes.
                output.WriteRawTag(56);
                output.WriteInt32(Count);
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

            if (Address != 0UL)
            {
                // Every field number here is below 16, so each tag fits in the single byte counted
                // by the leading 1.
                size += 1 + pb::CodedOutputStream.ComputeUInt64Size(Address);
            }
            if (Name.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            }
            if (SignalStrength.Length != 0)
            {
                size += 1 + pb::CodedOutputStream.ComputeStringSize(SignalStrength);
            }
            if (IsPaired != false)
            {
                // One tag byte plus one byte for the bool varint.
                size += 1 + 1;
            }
            if (IsAdvertising != false)
            {
                size += 1 + 1;
            }
            if (SecondsLastUpdated != 0D)
            {
                // One tag byte plus 8 bytes for the fixed 64-bit double.
                size += 1 + 8;
            }
            if (Count != 0)
            {
                // For Count = 300 this adds 1 + 2 = 3 bytes, since 300 needs two 7-bit varint
                // groups; a negative Count adds 1 + 10.
                size += 1 + pb::CodedOutputStream.ComputeInt32Size(Count);
            }
            if (_unknownFields != null)
            {
                size += _unknownFields.CalculateSize();
            }

            return size;
        }

        [DebuggerNonUserCode]
        public void MergeFrom(DeviceInfo other)
        {
            if (other == null)
            {
                return;
            }
            // Only non-default values from other are copied, so a merge never resets a field:
            // merging a source with Count = 0 into a target with Count = 5 leaves 5.
            if (other.Address != 0UL)
            {
                Address = other.Address;
            }
            if (other.Name.Length != 0)
            {
                Name = other.Name;
            }
            if (other.SignalStrength.Length != 0)
            {
                SignalStrength = other.SignalStrength;
            }
            if (other.IsPaired != false)
            {
                IsPaired = other.IsPaired;
            }
            if (other.IsAdvertising != false)
            {
                IsAdvertising = other.IsAdvertising;
            }
            if (other.SecondsLastUpdated != 0D)
            {
                SecondsLastUpdated = other.SecondsLastUpdated;
            }
            if (other.Count != 0)
            {
                Count = other.Count;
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
                        // Tags that match no field are kept so WriteTo can emit them again after
                        // the known fields.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
                        break;
                    case 8:
                        {
                            // When a tag repeats in the input, each case assigns again, so the
                            // later value replaces the earlier one.
                            Address = input.ReadUInt64();
                            break;
                        }
                    case 18:
                        {
                            Name = input.ReadString();
                            break;
                        }
                    case 26:
                        {
                            SignalStrength = input.ReadString();
                            break;
                        }
                    case 32:
                        {
                            IsPaired = input.ReadBool();
                            break;
                        }
                    case 40:
                        {
                            IsAdvertising = input.ReadBool();
                            break;
                        }
                    case 49:
                        {
                            // Reads the 8 raw bytes that tag 49 announces.
                            SecondsLastUpdated = input.ReadDouble();
                            break;
                        }
                    case 56:
                        {
                            Count = input.ReadInt32();
                            break;
                        }
                }
            }
        }
    }
}
