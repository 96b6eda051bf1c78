using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// wrapper class for X3EditorWrapper methods
    /// </summary>
    public static class X3EditorWrapper
    {
        #region private members

        /// <summary>
        /// create the instance for the Editor
        /// </summary>
        private static IX3Editor X3Editor;

        #endregion

        #region public methods

        /// <summary>
        /// initalize the editor interface.
        /// </summary>
        /// <param name="editor">editor instance</param>
        public static void Initialize(IX3Editor editor)
        {
            // Only the first editor is kept; later calls are ignored, so the instance cannot be
            // replaced once set.
            if (X3Editor == null)
            {
                X3Editor = editor;
            }
        }

        /// <summary>
        /// returns Editor Context interface. This interface provides context information about the given IX3Editor instance
        /// </summary>
        /// <returns>IX3Editor</returns>
        public static IX3Editor GetInstance()
        {
            // Returns null until Initialize has been called with a non-null editor.
            return X3Editor;
        }

        #endregion
    }
}
