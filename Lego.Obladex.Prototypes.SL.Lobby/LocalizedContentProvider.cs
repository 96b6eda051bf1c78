using System.Collections.Generic;

namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    ///  provide localized content for Obladex
    /// </summary>
    public static class LocalizedContentProvider
    {
        #region private members

        /// <summary>
        /// dictionary for List
        /// </summary>
        private static Dictionary<string, string> localcontents = new Dictionary<string, string>();

        #endregion private members

        #region public members

        /// <summary>
        /// get localized value for parameter value
        /// </summary>
        /// <param name="value"> key value</param>
        /// <returns></returns>
        public static string GetLocalizedValue(string value)
        {
            // Null, empty and unknown keys all return null, so callers must handle a null result
            // rather than expect an exception.
            if (!string.IsNullOrEmpty(value))
            {
                if (localcontents.ContainsKey(value))
                {
                    return localcontents[value];
                }
            }

            return null;
        }

        /// <summary>
        /// load the localized content
        /// </summary>
        /// <param name="localizedContent">localized dictionary content </param>
        public static void Load(Dictionary<string, string> localizedContent)
        {
            // A null argument keeps the previous dictionary; the passed dictionary is stored by
            // reference, not copied.
            if (localizedContent != null)
            {
                localcontents = localizedContent;
            }
        }

        #endregion public members
    }
}
