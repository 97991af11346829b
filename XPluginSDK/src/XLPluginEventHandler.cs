namespace XPluginSDK
{
    /// <summary>
    /// Handles events raised by the plugin host.
    /// </summary>
    public delegate void XLPluginEventHandler(object sender, XLEventArgs evt);
}
