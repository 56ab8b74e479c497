/*
 * Describes a device's parameter map as plain settable records. It also converts domain access
 * rights and parameter classes into the upper-case string codes these records hold.
 */
using ConfigurationEditor.DeviceCommunication;
using System.Xml.Serialization;

namespace ConfigurationEditor.Application.Services
{
    internal class TagMapInfo
    {
        public List<TagInfo> Parameters { get; set; } = [];

        public class TagInfo
        {
            public string Type { get; set; } = string.Empty;
            public string Name { get; set; } = string.Empty;
            public string AccessRights { get; set; } = string.Empty;
            public bool Optional { get; set; }
            public ModbusDesc ModbusDesc { get; set; } = new();

            public override string ToString()
            {
                // Example: a tag named Speed of type FLOAT, read-write, at address 40001 with 4
                // bytes prints Name=Speed,Type=FLOAT,Access=READ_WRITE_ACCESS,Addr=40001,Size=4.
                return $"Name={Name},Type={Type},Access={AccessRights},Addr={ModbusDesc.Addr},Size={ModbusDesc.SizeBytes}";
            }

            public static string AccessRightsToString(DeviceCommunication.AccessRights accessRights)
            {
                // Any enum value other than the two handled, including an undefined cast value,
                // throws ArgumentOutOfRangeException.
                return accessRights switch
                {
                    DeviceCommunication.AccessRights.ReadOnlyAccess => "READ_ONLY_ACCESS",
                    DeviceCommunication.AccessRights.ReadWriteAccess => "READ_WRITE_ACCESS",
                    _ => throw new ArgumentOutOfRangeException(nameof(accessRights), accessRights, null)
                };
            }

            public static string ParamTypeToString(Parameter param)
            {
                // Arms are tested top to bottom by runtime type, so a class derived from an
                // earlier listed class gets the earlier string. A null parameter or an unlisted
                // type falls to the discard arm and throws.
                return param switch
                {
                    FloatParameter => "FLOAT",
                    FloatFixPointParameter => "FLOAT_FIXED_POINT",
                    UnsignedParameter => "UNSIGNED",
                    SignedParameter => "SIGNED",
                    DateTimeParameter => "DATE_TIME",
                    DateParameter => "DATE",
                    TimeParameter => "TIME",
                    StringParameter => "STRING",
                    StreamParameter => "STREAM",
                    IpAddressParameter => "IPADDR",
                    BoolParameter => "BOOL",
                    EnumParameter => "ENUM",
                    _ => throw new ArgumentOutOfRangeException(nameof(param), param, null)
                };
            }
        }

        public class ModbusDesc
        {
            /// <summary>
            /// Kept as a string, so no address format is checked here.
            /// </summary>
            public string Addr { get; set; } = string.Empty;
            public int SizeBytes { get; set; }
        }
    }
}
