/*
 * Sends JSON commands to a relay board and returns the board's parsed reply as a RelayReturn. Each
 * method creates its own AsynchronousClient and runs the blocking StartClient call on a
 * thread-pool thread through Task.Run. Both FireRelay overloads race that work against an 8-second
 * delay; if the delay finishes first, they return an error result without waiting any longer. The
 * string overload switches the relay to the opposite of the state cached in frmRelay.relayStatic,
 * so that cache must hold the board's latest state for the toggle to go the right way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RelayFormApp
{
    public class NetworkComm
    {
        public NetworkComm() { }

        public async Task<RelayReturn> StatusCheckAsync(string deviceIP, Int32 devicePort)
        {
            // A new client is needed for each call because StartClient closes the client's wait
            // events in its finally block, so an instance cannot run a second exchange.
            AsynchronousClient client = new AsynchronousClient();

            // StartClient blocks on WaitOne for each step, so Task.Run keeps the caller's thread
            // free. There is no timeout race here: the result is whatever StartClient returns,
            // including its own error results.
            return await Task.Run(() => client.StartClient(deviceIP, devicePort, "{\"get\":\"relayStatus\"}"));
        }

        public async Task<RelayReturn> FireRelay(string relayPosition, string deviceIP, Int32 devicePort, int relayNum)
        {
            try
            {
                AsynchronousClient client = new AsynchronousClient();
                // The command is built as text, e.g. relayNum 3 with relayPosition "on" gives
                // {"relay3":"on"}. Any position other than exactly "on", including null, gives
                // {"relay3":"off"}.
                string cmd = "{\"relay" + relayNum.ToString();

                if (relayPosition == "on")
                    cmd += "\":\"on\"}";
                else
                    cmd += "\":\"off\"}";

                // Launch a back ground thread
                Task<RelayReturn> bgTask = Task.Run(() => client.StartClient(deviceIP, devicePort, cmd));

                /* create a token for cancellation */
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                /* if it's the same as bgTask, then we completed before we timed out */
                if (await Task.WhenAny(bgTask, Task.Delay(8000)) == bgTask)
                {
                    RelayReturn reply = await bgTask;
                    reply.Error = false;
                    return reply;

                }

                /* if here then the timeout occurred, so request cancellation on the token (just in case its required) */
                cts.Cancel();
                // bgTask is not awaited on this path and keeps running in the background; this
                // result only records that the 8 seconds ran out first.
                return new RelayReturn { Error = true, Resp = "There was a timeout error connecting to the device. The command was not sent." };
            }
            catch (OperationCanceledException ex)
            {
                WriteLogFile.WriteLog(ex.ToString());

                return new RelayReturn { Error = true, Resp = "There was an error firing the device at the given address. " + ex.Message +"\r\n" };
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());

                return new RelayReturn { Error = true, Resp = "There was an error firing the device at the given address. " + ex.Message + "\r\n" };
            }
        }

        /// <summary>
        /// Toggles the relay named "Relay1" to "Relay8". The command is the opposite of the cached
        /// state: Relay2 cached as "on" sends {"relay2":"off"}.
        /// </summary>
        public async Task<RelayReturn> FireRelay(string deviceIP, Int32 devicePort, string relayNum)
        {
            string cmd;
            string relayStatus = null;

            try
            {
                AsynchronousClient client = new AsynchronousClient();

                switch (relayNum)
                {
                    case "Relay1":
                        cmd = "{\"relay1";
                        relayStatus = frmRelay.relayStatic.Relay1;
                        break;

                    case "Relay2":
                        cmd = "{\"relay2";
                        relayStatus = frmRelay.relayStatic.Relay2;
                        break;

                    case "Relay3":
                        cmd = "{\"relay3";
                        relayStatus = frmRelay.relayStatic.Relay3;
                        break;

                    case "Relay4":
                        cmd = "{\"relay4";
                        relayStatus = frmRelay.relayStatic.Relay4;
                        break;

                    case "Relay5":
                        cmd = "{\"relay5";
                        relayStatus = frmRelay.relayStatic.Relay5;
                        break;

                    case "Relay6":
                        cmd = "{\"relay6";
                        relayStatus = frmRelay.relayStatic.Relay6;
                        break;

                    case "Relay7":
                        cmd = "{\"relay7";
                        relayStatus = frmRelay.relayStatic.Relay7;
                        break;

                    case "Relay8":
                        cmd = "{\"relay8";
                        relayStatus = frmRelay.relayStatic.Relay8;
                        break;

                    default:
                        cmd = "{\"get\":\"relayStatus\"}";
                        break;
                }

                // Any cached value other than exactly "on", including null for a relay with no
                // cached state yet, sends "on".
                if (relayStatus == "on")
                    cmd += "\":\"off\"}";
                else
                    cmd += "\":\"on\"}";

                // Launch a back ground thread
                Task<RelayReturn> bgTask = Task.Run(() => client.StartClient(deviceIP, devicePort, cmd));

                /* create a token for cancellation */
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5));

                /* if it's the same as bgTask, then we completed before we timed out */
                if (await Task.WhenAny(bgTask, Task.Delay(8000)) == bgTask)
                {
                    RelayReturn reply = await bgTask;
                    reply.Error = false;
                    return reply;

                }

                /* if here then the timeout occurred, so request cancellation on the token (just in case its required) */
                cts.Cancel();
                return new RelayReturn { Error = true, Resp = "There was an error firing the advanced command. Check the logs." };
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
                return new RelayReturn { Error = true, Resp = "There was an error firing the device at the given address. " + ex.Message + "\r\n" };
            }
        }

        /// <summary>
        /// When the task finishes first, its own exception is rethrown, or its RelayReturn (a blank
        /// one for a task without a result) comes back; when the timeout wins, an error result.
        /// </summary>
        public static async Task<RelayReturn> TimeoutAfter(Task task, int millisecondsTimeout)
        {
            // The delay task is not cancelled when the given task wins. Awaiting the winning task
            // is what passes a faulted task's exception on to the caller.
            if (task == await Task.WhenAny(task, Task.Delay(millisecondsTimeout)))
            {
                await task; 
            }
            else
            {
                return new RelayReturn { Error = true, Resp = "Network Timeout. Check the logs."};
            }
            // The task has already completed at this point, so reading Result returns at once. A
            // non-generic Task gives a new RelayReturn whose Error is false.
            return (task as Task<RelayReturn>)?.Result ?? new RelayReturn();
        }

        /// <summary>
        /// Sends advCmd exactly as given, with no timeout race. The call waits for as long as
        /// StartClient blocks, and any exception that escapes the task is logged and turned into an
        /// error result.
        /// </summary>
        public async Task<RelayReturn> FireCmd(string deviceIP, Int32 devicePort, string advCmd)
        {
            try
            {
                AsynchronousClient client = new AsynchronousClient();

                RelayReturn returnMessage = await Task.Run(() => client.StartClient(deviceIP, devicePort, advCmd));

                returnMessage.Error = false;
                return returnMessage;
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
                return new RelayReturn { Error = true, Resp = "There was an error firing the advanced command. Check the logs." + ex.Message };
            }
        }
    }
}
