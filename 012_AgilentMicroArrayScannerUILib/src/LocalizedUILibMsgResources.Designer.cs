namespace Agilent.MicroArrayScanner.UILib
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Resources;
    using System.Runtime.CompilerServices;

    public static class LocalizedUILibMsgResources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        static LocalizedUILibMsgResources()
        {
        }

        public static string GetString(string name)
        {
            try
            {
                string str = ResourceManager.GetString(name);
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

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("UILib.Localization.LocalizedUILibMessages", typeof(LocalizedUILibMsgResources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }
    }
}
