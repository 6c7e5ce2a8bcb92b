using System;
using System.IO;

namespace IxdaRex.WPF
{
    /// <summary>
    /// Font files for the HTML pages.
    /// </summary>
    public static class IxdaRexFonts
    {
        /// <summary>
        /// The path of the named font's file in the system fonts folder, or null when it has none.
        /// </summary>
        public static string GetFontFromFontName(string fontName)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontName + ".ttf");
            return File.Exists(path) ? path : null;
        }
    }
}
