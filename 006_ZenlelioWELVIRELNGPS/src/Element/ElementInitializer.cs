namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>
    /// Utility class to initialize new elements inside the editor.
    /// </summary>
    public static class ElementInitializer
    {
        /// <summary>
        /// Delegate method for element initialization. Is calls when a new <see cref="Element"/> is created within the editor.
        /// </summary>
        /// <param name="elem">The <see cref="Element"/> which should be initialized.</param>
        public delegate void ElementInitializeHandler( Element elem );
        /// <summary>
        /// Static and process-wide: one handler serves every editor, and setting a new one replaces
        /// the previous one.
        /// </summary>
        private static ElementInitializeHandler _ElementInitializeHandler;

        /// <summary>
        /// Sets a custom method to use to initialize a new element of the report editor
        /// Set to <case>null</case> to reset the handler.
        /// </summary>
        /// <param name="handler">The handler</param>
        public static void SetInitializer( ElementInitializeHandler handler )
        {
            _ElementInitializeHandler = handler;
        }

        /// <summary>
        /// Initializes the given element using the element initializer.
        /// </summary>
        /// <param name="elem">The element to initialize.</param>
        public static void InitializeElement( Element elem )
        {
            // When no handler is set, new elements keep their constructed state.
            if ( _ElementInitializeHandler != null )
            {
                _ElementInitializeHandler( elem );
            }
        }
    }
}
