using System;

namespace ObviFen
{
    /// <summary>
    /// Event arguments that carry one value of any type.
    /// </summary>
    public class GEventArgs<T> : EventArgs
    {
        public GEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
