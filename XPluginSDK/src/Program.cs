using System;

namespace XPluginSDK
{
    /// <summary>
    /// Object that describes a particular program.
    /// </summary>
    public interface Program
    {
        /// <summary>
        /// Gets a description of this program. The description can be rather important, as it
        /// can be used to determine if the program is a Mosaic (and therefore
        /// incorrect EPG data) or a real program.
        /// </summary>
        /// <returns></returns>
        string GetDescription();

        /// <summary>
        /// Gets the name of the channel that carries this program.
        /// </summary>
        /// <returns></returns>
        string GetChannelName();

        /// <summary>
        /// Gets the rating of the program, e.g. "PG-13."
        /// </summary>
        /// <returns></returns>
        string GetRating();

        /// <summary>
        /// Gets the title of the program, e.g. "CSI: Miami"
        /// </summary>
        /// <returns></returns>
        string GetTitle();

        /// <summary>
        /// Gets the category of the program, e.g. "Thriller" or "Documentary."
        /// </summary>
        /// <returns></returns>
        string GetCategory();

        /// <summary>
        /// Gets the total number of minutes that this program is on. For no particular
        /// reason, signs are sometimes returned. In that case, you should probably use some
        /// value other than 0 or -30 minutes. I typically use 10 (OSD will show 00:00 through
        /// 00:10 for these programs.)
        /// </summary>
        /// <returns></returns>
        int GetTotalMinutes();

        /// <summary>
        /// Returns a DateTime object containing the time the program is scheduled to begin.
        /// </summary>
        /// <returns></returns>
        DateTime GetStartTime();

        /// <summary>
        /// Returns a DateTime object containing the time the program is scheduled to stop.
        /// This may differ from GetStartTime() + (60*getTotalMinutes) due to leeway in the
        /// Mosaic guide.
        /// </summary>
        /// <returns></returns>
        DateTime GetStopTime();
    }
}
