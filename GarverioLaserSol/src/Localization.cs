/*
 * Sets the culture used for this assembly's resource strings and passes the same culture to the
 * OLE library's localization, so both speak one language.
 */
using System.Globalization;
using Garverio.LaserSol.Properties;

namespace Garverio.LaserSol
{
    public static class Localization
    {
        #region Methods

        /// <summary>
        /// Cambia la lingua di esecuzione
        /// </summary>
        public static void ChangeLanguage(CultureInfo language)
        {
            ResourcesData.Culture = language;
            Garverio.OLE.Localization.ChangeLanguage(language);
        }

        #endregion
    }
}
