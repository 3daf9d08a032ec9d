/*
 * Lazily loads the shared UI style ResourceDictionary from the UILib assembly on the first read of
 * SharedDictionary, then returns that cached instance on later reads, so all callers share one
 * dictionary.
 */
using System;

using System.Windows;

namespace Agilent.MicroArrayScanner.UILib
{
    public static class SharedResourceDictMgr
    {
        private static ResourceDictionary _sharedDictionary;

        public static ResourceDictionary SharedDictionary
        {
            get
            {
                if (_sharedDictionary == null)
                {
                    _sharedDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/UILib;component/TallalorUIStyles.xaml", UriKind.RelativeOrAbsolute));
                }
                return _sharedDictionary;
            }
        }
    }
}
