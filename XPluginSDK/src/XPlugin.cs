using System.Collections;

namespace XPluginSDK
{
    /// <summary>
    /// <para>QuateVio's plugin interface defines an event-driven architecture. The plugin host (QuateVio), will initiate
    /// calls to these methods when required.</para>
    /// <para>This is similar to the information you might expect to see in an "IP provider" or other third-party
    /// component that provides information to an existing application.</para>
    /// </summary>
    public interface XPlugin
    {
        /// <summary>
        /// The name of the plugin, e.g. "Nexus Remote" or "IMDB Information"
        /// </summary>
        /// <returns></returns>
        string GetName();

        /// <summary>
        /// A short (80 characters or less) description of the plugin, e.g. "Allows you to control
        /// your set-top box with your Nexus Personal Media Player." or "Shows IMDB information on TV shows."
        /// </summary>
        /// <returns></returns>
        string GetDescription();

        /// <summary>
        /// The type of this plugin. Generally, for backwards-compatibility and informational purposes,
        /// you should return "XPlugin."
        /// </summary>
        /// <returns></returns>
        string GetPluginType();
        /// <summary>
        /// Returns the value the plugin holds under the given name. The result is typed object, so
        /// the caller has to cast it to the type it expects. The interface fixes neither the set of
        /// names nor what is returned for a name the plugin does not know.
        /// </summary>
        object GetVariable(string name);

        /// <summary>
        /// <para>This method sends a "command" to the plugin, which is an instruction to trigger some
        /// specific function in the plugin. This is designed to provide some backwards compatibility with
        /// commands that can be used in screens, etc.</para>
        /// <para>You are free to design your own commands as you wish, as long as you document them properly
        /// for the user's benefit. You should create commands of the form "PluginName.CommandName" where possible
        /// to avoid conflicts with other plugins.</para>
        /// </summary>
        /// <param name="command"></param>
        void Execute(string command);

        /// <summary>
        /// This method allows you to save a reference to the XPluginHelper that is loading this plugin.
        /// XPluginHelper is designed to allow you (the plugin developer) to introspect QuateVio and manipulate
        /// its state. It is roughly analogous to an execution environment in a traditional scripting language.
        /// </summary>
        /// <param name="xhelper"></param>
        void SetHelper(XPluginHelper xhelper);
        /// <summary>
        /// Opens the plugin's settings dialog. It returns nothing, so the host learns nothing about
        /// settings changed there through this call. A plugin with nothing to configure still has
        /// to implement it.
        /// </summary>
        void ShowDialog();
        
        /// <summary>
        /// This method should return a status string, which might be nested within the "About" box for a given plugin.
        /// Use this to describe the current state of your plugin for the user's benefit.
        /// </summary>
        /// <returns></returns>
        string GetStatus();

        /// <summary>
        /// This method should return an ArrayList of XPluginCommand objects, representing commands that you
        /// would like exposed to the user. You don't have to expose any commands, of course, but the XPluginCommand
        /// interface is designed to allow you to create commands that can be presented in a type-safe and
        /// graphical manner.
        /// </summary>
        /// <returns></returns>
        ArrayList GetCommands();
    }
}
