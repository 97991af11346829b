using System.Collections;

namespace XPluginSDK
{
    /// <summary>
    /// XPluginHelper exposes information from/to the underlying system (e.g. QuateVio.) If you're familiar with scripting,
    /// it's essentially the global "environment." You are also free to save a reference to it (for example, with SetHelper.)
    /// </summary>
    public interface XPluginHelper
    {
        void OnXLEvent(XLEventArgs evt);
        /// <summary>
        /// Host notices of a new screen or an overlay added or removed arrive here. Check eventEnum
        /// before casting eventData.
        /// </summary>
        event XLPluginEventHandler XLEvent;
        string SendCommand(string command);
        /// <summary>
        /// The ArrayList is untyped, so this signature does not fix what the parameters hold.
        /// </summary>
        string SendCommand(string type, string command, System.Collections.ArrayList parameters);
        XEPG GetXEPG(string name);
        XEPG GetXEPG();
        void GrabPaintKey();
        void ReleasePaintKey();
        bool ConnectedToNet();
        void Invalidate();
        void Invalidate(System.Drawing.Rectangle rectangle);
        Button GetButton(string id);
        Button GetButtonByText(string text);
        ArrayList GetButtonsContainingText(string text);
        void SetQuatevioForeground();
        void SetQuatevioActive();
        void SetQuatevioFocus();
        string ConvertVariables(string text);
    }
}
