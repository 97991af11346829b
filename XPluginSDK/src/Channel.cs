using System.Collections;

namespace XPluginSDK
{
    /// <summary>
    /// This object exposes properties about a specific channel in XEPG, and
    /// provides methods to return this channel's set of programs.
    /// </summary>
    public interface Channel
    {
        /// <summary>
        /// Returns a string containing the name of the channel.
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// Returns a string containing the ID of the channel.
        /// </summary>
        /// <returns></returns>
        string GetID();

        /// <summary>
        /// Returns a string containing the URL (such as the recording stream, RTP stream,
        /// etc.) of the channel.
        /// </summary>
        /// <returns></returns>
        string GetUrl();

        /// <summary>
        /// <para>
        /// This method returns an ArrayList of all programs for this particular channel.
        /// It will return no less than 192 programs. If there are multiple programs
        /// in a row that have the same title and duration, that program will be displayed
        /// in both the getCurrent and getNext
        /// methods. Mosaics recorded from a channel that is available in XEPG
        /// will show full EPG data. If the channel is not in XEPG, the mosaics will
        /// use the data as "filler"; the program will be titled "Unknown", the description
        /// "Program information not available", etc.
        /// </para>
        /// <para>You must generally use the Program.GetStartTime() and Program.GetStopTime()
        /// methods to determine whether this program is valid for this channel at the current time.</para>
        /// </summary>
        /// <returns></returns>
        ArrayList GetPrograms();
    }
}
