/*
 * Event data carrying one exception, which stays null when the constructor gets none.
 */
namespace TwainDotNet
{
    using System;

    public class ErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public ErrorEventArgs(Exception err = null)
        {
            Error = err;
        }
    }
}
