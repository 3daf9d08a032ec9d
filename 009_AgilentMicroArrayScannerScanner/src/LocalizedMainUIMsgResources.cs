namespace Agilent.MicroArrayScanner.Scanner
{
    using System;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The texts of the main window (splash messages and message boxes), looked up by key in the
    /// resource Scanner.Localization.LocalizedMainUIMessages. An unknown key gives an empty string.
    /// </summary>
    public static class LocalizedMainUIMsgResources
    {
        private static ResourceManager resourceMan;

        public static string GetString(string name)
        {
            try
            {
                string str = ResourceManager.GetString(name, Culture);
                if (str == null)
                {
                    return string.Empty;
                }
                return str.Replace(@"\r\n", "\r\n");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        public static CultureInfo Culture
        {
            get;
            set;
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new ResourceManager("Scanner.Localization.LocalizedMainUIMessages", typeof(LocalizedMainUIMsgResources).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
