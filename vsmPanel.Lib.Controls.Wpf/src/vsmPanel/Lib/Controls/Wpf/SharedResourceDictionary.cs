/*
 * Loads each resource dictionary Source once per process. The first instance given a Uri loads it
 * and is cached; later instances given the same Uri merge that cached instance instead of loading
 * it again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace vsmPanel.Lib.Controls.Wpf
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        Uri _sourceUri;

        static readonly Dictionary<Uri, ResourceDictionary> s_sharedDictionaries =
            new Dictionary<Uri, ResourceDictionary>();

        public new Uri Source
        {
            get { return _sourceUri; }
            set
            {
                _sourceUri = value;

                // A null value throws from the Dictionary lookup, and the static cache holds a
                // reference to every first-loaded instance.
                if (!s_sharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    s_sharedDictionaries.Add(value, this);
                }
                else
                {
                    MergedDictionaries.Add(s_sharedDictionaries[value]);
                }
            }
        }
    }
}
