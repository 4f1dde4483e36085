/*
 * Observable string holder. Every assignment to Text, even of an unchanged value, stores the value
 * and raises Changed with an args object carrying the new string. MainWindow subscribes to fill
 * its search box and open a translation.
 */
using System;

namespace MiniDict
{
    public class StringChangedEvent
    {
        public event StringEventHandler Changed;

        string text;

        protected virtual void OnChanged(StringChangedEventArgs e)
        {
            // With no subscribers, setting Text only stores the value.
            if (Changed != null)
            {
                Changed(this, e);
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnChanged(new StringChangedEventArgs(text));
            }
        }
    }

    public class StringChangedEventArgs : EventArgs
    {
        private string _text;

        public StringChangedEventArgs(string text)
        {
            this._text = text;
        }

        public string Text
        {
            get
            {
                return this._text;
            }
        }
    }
}
