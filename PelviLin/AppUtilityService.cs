/*
 * Hosts one shared service instance that turns incoming ActivateApp calls into a local event. It
 * also keeps a single client callback channel for sending activation callbacks back out. Subscribe
 * stores the calling client's callback and replaces any earlier one. Unsubscribe or the channel
 * closing clears it, and RaiseActivateAppCallback pushes through whatever is stored at that
 * moment. Exceptions from these operations are written to trace instead of reaching the caller.
 */
using System;
using System.ServiceModel;

namespace PelviLin
{
    /// <summary>
    /// Single instance mode makes every client share the one callback field, so only the most
    /// recent subscriber receives callbacks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class AppUtilityService : IAppUtilityService
    {
        public const string BaseNetPipeServiceAddress = "net.pipe://localhost/AppUtilityService";


        public event EventHandler<ActivateAppEventArgs> ActivateAppReceived;

        public void ActivateApp(string appId)
        {
            try
            {
                // A failing handler is caught and traced here, so it does not propagate out of the
                // service operation.
                ActivateAppReceived?.Invoke(this, new ActivateAppEventArgs { AppId = appId });

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }


        private IAppUtilityCallbackService callback = null;

        public bool RaiseActivateAppCallback(string appId)
        {
            // Copying the field first keeps the null check and the call on the same reference if
            // Unsubscribe clears the field in between.
            var current = callback;
            if (current != null)
            {
                current.ActivateAppCallback(appId);
                return true;
            }
            // False tells the caller that no client is subscribed.
            return false;
        }

        public void Subscribe()
        {
            try
            {
                var subscriber = OperationContext.Current.GetCallbackChannel<IAppUtilityCallbackService>();
                callback = subscriber;
                // Clearing the callback when the client channel closes stops later callbacks from
                // targeting a dead channel; a later client's callback is left in place.
                OperationContext.Current.Channel.Closed += (s, e) => { if (callback == subscriber) Unsubscribe(); };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        public void Unsubscribe()
        {
            try
            {
                // A client that was replaced by a later Subscribe leaves that client's callback.
                var context = OperationContext.Current;
                if (context == null || callback == context.GetCallbackChannel<IAppUtilityCallbackService>())
                    callback = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
        }

        public bool IsSubscribed()
        {
            try
            {
                return callback != null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(HelperLibrary.ExceptionEx.ToStringRecursive(ex));
            }
            return false;
        }
    }
}
