namespace XPluginSDK
{
    /// <summary>
    /// Exposes information about a single button in QuateVio.
    /// </summary>
    public interface Button
    {
        /// <summary>
        /// Gets the button's X coordinate (in pixels from the top left.)
        /// </summary>
        int GetX();
        
        /// <summary>
        /// Gets the button's Y coordinate (in pixels from the top left.)
        /// </summary>
        int GetY();

        /// <summary>
        /// Gets the button's width (in pixels.)
        /// </summary>
        int GetWidth();

        /// <summary>
        /// Gets the button's height (in pixels.)
        /// </summary>
        int GetHeight();

        /// <summary>
        /// Moves the "focus" to the button above this button.
        /// </summary>
        void ToggleUp();

        /// <summary>
        /// Moves the "focus" to the button below this button.
        /// </summary>
        void ToggleDown();

        /// <summary>
        /// Presses and releases this button, as if it had been clicked by the user.
        /// </summary>
        void ToggleEnter();
    }
}
