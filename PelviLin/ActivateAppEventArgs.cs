/*
 * Carries the application id sent with an activation request event.
 */
using System;

namespace PelviLin
{
    public class ActivateAppEventArgs : EventArgs
    {
        public string AppId { get; set; }
    }
}
