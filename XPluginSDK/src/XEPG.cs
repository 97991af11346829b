using System.Collections;

namespace XPluginSDK
{
    /// <summary>
    /// Exposes information about a specific guide source in QuateVio.
    /// </summary>
    public interface XEPG
    {
        /// <summary>
        /// Gets the name of the EPG
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// Gets the current channel for the guide.
        /// </summary>
        /// <returns></returns>
        Channel GetCurrentChannel();

        /// <summary>
        /// Gets the current program for the guide.
        /// </summary>
        /// <returns></returns>
        Program GetCurrentProgram();

        /// <summary>
        /// Gets the program directly after the current program.
        /// </summary>
        /// <returns></returns>
        Program GetNextProgram();

        /// <summary>
        /// Gets all the channels in this guide.
        /// </summary>
        /// <returns></returns>
        ArrayList GetChannels();

        /// <summary>
        /// Sets the channel by its XEPG ID.
        /// </summary>
        /// <param name="id"></param>
        void SetChannel(string id);
    }
}
