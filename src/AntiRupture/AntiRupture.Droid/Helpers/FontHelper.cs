using Android.Content;
using Android.Graphics;

namespace AntiRupture.Droid
{
    /// <summary>
    /// Fontes usadas nas telas do app (nenhum arquivo de fonte é embarcado: a família é pedida ao sistema).
    /// </summary>
    public static class FontHelper
    {
        private const string HELVETICA_NEUE = "HelveticaNeue";

        /// <summary>
        /// Helvetica Neue, regular.
        /// </summary>
        /// <param name="context">Context.</param>
        public static Typeface HelveticaNeueFont(Context context)
        {
            return Typeface.Create(HELVETICA_NEUE, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Helvetica Neue, bold.
        /// </summary>
        /// <param name="context">Context.</param>
        public static Typeface HelveticaNeueBoldFont(Context context)
        {
            return Typeface.Create(HELVETICA_NEUE, TypefaceStyle.Bold);
        }
    }
}
