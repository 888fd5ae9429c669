// Plain stand-in of the automation host's step failure (not the real host).
using System;

namespace BelveNex.Plugins
{
    /// <summary>Fails a step with a code and a message, formatted with args when there are any.</summary>
    public class ActivityException : Exception
    {
        public ActivityException(Enum code, string message, params object[] args)
            : base(args.Length > 0 ? string.Format(message, args) : message)
        {
        }
    }
}
