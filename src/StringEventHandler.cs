using System;

namespace MiniDict
{
    /// <summary>
    /// Handler type for events whose payload is a single string.
    /// </summary>
    public delegate void StringEventHandler(object sender, StringChangedEventArgs e);
}
