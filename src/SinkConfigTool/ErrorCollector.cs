using System.Collections.Generic;

namespace SinkConfigTool
{
    /// <summary>
    /// Routes error reports to a single listener, replacing the channel enum with its user-facing
    /// description.
    /// </summary>
    public class ErrorCollector
    {
        //error descriptors:
        public enum Severity
        {
            ERROR, //something that invalidates a step entirely (finish this, start that)
            DIAGNOSTIC //something unexpected but recoverable
        }

        public enum Channel
        {
            DEVICE, //USB - eg. device has disconnected... device has bad product id in its command set
            XML, //file - eg. Config set defn directory corrupt
            CONFIG_SET, //implies something wrong with config set defns... (duplicate names etc)
            FILE, //filesystem error
            INPUT_DATA, //SQN/configdata etc
            CONFIG_MODULES_EXPORT,
            AUDIO_PROMPTS
        }

        //each channel of reports has a description
        static Dictionary<Channel, string> ChannelDescription = new Dictionary<Channel, string>() {
            { Channel.DEVICE, "Device Error" },
            { Channel.XML, "Configuration Set Definitions/Dump File Error" },
            { Channel.CONFIG_SET, "Invalid Configuration Set Definitions Error" },
            { Channel.FILE, "File Error on Host PC" },
            { Channel.INPUT_DATA, "Error in User Input" },
            { Channel.CONFIG_MODULES_EXPORT, "Problem exporting to Configuration Modules" },
            { Channel.AUDIO_PROMPTS, "Problem while processing Audio Prompt files" }};

        /// <summary>
        /// Static, so one listener serves the whole application and each SetListener call replaces
        /// the previous one.
        /// </summary>
        static IErrorListener listener;

        public static void SetListener(IErrorListener thelistener)
        {
            listener = thelistener;
        }

        //report an error
        public static void Report(Severity severity, Channel channel, string report)
        {
            // Reports are silently dropped when no listener is set or the channel has no
            // description.
            if (listener!=null && ChannelDescription.ContainsKey(channel))
                listener.recieveReport(severity, ChannelDescription[channel], report);
        }
    }
}
