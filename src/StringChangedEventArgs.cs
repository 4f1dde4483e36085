using System;

namespace MiniDict
{
    /// <summary>
    /// Handler type for events whose payload is a single string key.
    /// </summary>
    public delegate void StringEventHandler(object sender, StringChangedEventArgs e);

    /// <summary>
    /// Carries the string that changed; the key is read-only and fixed at construction.
    /// </summary>
    public class StringChangedEventArgs : EventArgs
    {
        public StringChangedEventArgs(string key)
            : base() {
            _key = key; 
        }

        private string _key;
        public string Key
        {
            get
            {
                return _key;
            }
        }
    }
}
