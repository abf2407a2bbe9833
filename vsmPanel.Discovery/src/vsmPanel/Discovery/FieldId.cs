/*
 * Byte codes that tag each field in a discovery packet, plus a helper pair that marks and detects
 * custom codes through the top bit. The plain codes sit below 0x80, and the three special codes
 * sit at the top of the byte range.
 */
using System;

namespace vsmPanel.Discovery
{
    public static class FieldId
    {
        /// <summary>
        /// These three values all have bit 0x80 set, so IsCustom must exclude Category explicitly,
        /// while Trace and Literal still test as custom.
        /// </summary>
        public const byte Category = 0xFF;
        public const byte Trace = 0xFE;
        public const byte Literal = 0xFD;

        // user/editable field (0x0_ - 0x1_)
        public const byte HardwareId = 0x01;
        public const byte HardwareRevision = 0x02;
        public const byte SoftwareId = 0x03;
        public const byte ControlCount = 0x04;
        public const byte Moniker = 0x05;
        public const byte Version = 0x06;
        public const byte Id = 0x0a;
        public const byte MacAddress = 0x07;
        public const byte IpAddress = 0x08;
        public const byte IpMask = 0x09;
        public const byte NetworkName = 0x0e;
        public const byte IsDhcpEnabled = 0x0f;
        public const byte GatewayAddress = 0x12;
        public const byte Location = 0x0c;
        public const byte Comment = 0x0d;

        // names of the codes in the discovery packages (see the field comments in DiscoverableHost)
        public const byte MSHNET_CATEGORY = Category;
        /// <summary>
        /// Aliases share the values of the named fields above, so both names compare equal; Id
        /// (0x0a) has no alias here.
        /// </summary>
        public const byte MSHNET_CLASSID = HardwareId;
        public const byte MSHNET_CLASSVERSION = HardwareRevision;
        public const byte MSHNET_PRODUCTID = SoftwareId;
        public const byte MSHNET_PRODUCTVERSION = ControlCount;
        public const byte MSHNET_PRODUCTNAME = Moniker;
        public const byte MSHNET_PRODUCTREVISION = Version;
        public const byte MSHNET_MACADDR = MacAddress;
        public const byte MSHNET_IPADDR = IpAddress;
        public const byte MSHNET_IPMASK = IpMask;
        public const byte MSHNET_DNSNAME = NetworkName;
        public const byte MSHNET_DHCP = IsDhcpEnabled;
        public const byte MSHNET_GATEWAY = GatewayAddress;
        public const byte MSHNET_LOCATION = Location;
        public const byte MSHNET_COMMENT = Comment;

        public const byte CustomFlag = 0x80;

        /// <summary>
        /// Setting bit 0x80 is idempotent, for example Custom(0x05) = 0x85 and Custom(0x85) = 0x85,
        /// but Custom(0x7F) = 0xFF equals Category.
        /// </summary>
        public static byte Custom(byte fieldId) => (byte)(CustomFlag | fieldId);

        /// <summary>
        /// IsCustom(0x85) is true, IsCustom(0x05) is false, and IsCustom(0xFF) is false because of
        /// the Category check.
        /// </summary>
        public static bool IsCustom(byte fieldId) =>
            (fieldId & CustomFlag) != 0 && fieldId != Category;
    }
}
