/*
 * Four type converters, each binding System.ComponentModel's EnumConverter to one enum so its
 * values convert to and from their member names as text; each adds nothing beyond the enum type it
 * passes to the base.
 */
using System.ComponentModel;

namespace LANTARIX.EFTServer
{
    /// <summary>
    /// Convert each enum to and from its member names.
    /// </summary>
    public class LineHeaderTypeConverter : EnumConverter
    {
        public LineHeaderTypeConverter() : base(typeof(LineHeaderType))
        {
        }
    }

    public class LineStatusConverter : EnumConverter
    {
        public LineStatusConverter() : base(typeof(LineStatus))
        {
        }
    }

    public class LinkTypeEnumConverter : EnumConverter
    {
        public LinkTypeEnumConverter() : base(typeof(LineType))
        {
        }
    }

    public class LinkStatusConverter : EnumConverter
    {
        public LinkStatusConverter() : base(typeof(LinkStatus))
        {
        }
    }
}
