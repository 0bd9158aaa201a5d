/*
 * SCT_Exception subtype that DeviceInfo throws when the packed product ID is zero.
 */
namespace SinkConfigTool
{
    public class NullDeviceInfoException : SCT_Exception
    {
        public NullDeviceInfoException(string Text)
            : base(Text)
        {
        }
    }
}
