/*
 * Pairs an UpdatesAvailableAction with an exception, both set once in the constructor; neither
 * argument is checked, so Error can be null.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    public class UpdatesAvailableResult
    {
        public UpdatesAvailableResult(UpdatesAvailableAction action, Exception error)
        {
            Action = action;
            Error = error;
        }

        public UpdatesAvailableAction Action { get; }
        public Exception Error { get; }
    }
}
