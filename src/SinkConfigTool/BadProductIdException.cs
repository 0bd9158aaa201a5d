/*
 * Named SCT_Exception subtype that DeviceInfo throws for undecodable product ID bytes.
 */
namespace SinkConfigTool
{
    public class BadProductIdException : SCT_Exception
    {
        public BadProductIdException(string Text)
            : base(Text)
        {
        }
    }
}
