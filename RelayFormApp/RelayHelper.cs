using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace RelayFormApp
{
    /// <summary>
    /// One shape serves both the board's JSON reply and the app's result; Newtonsoft matches JSON
    /// keys to these names without regard to case, so "relay1" fills Relay1.
    /// </summary>
    public class RelayReturn
    {
        public string baudrate { get; set; }
        public string Gateway { get; set; }
        public string Get { get; set; }
        public string Ipaddr { get; set; }
        public string Netmask { get; set; }
        public string Port { get; set; }
        public string Reboot { get; set; }
        public string Relay1 { get; set; }
        public string Relay2 { get; set; }
        public string Relay3 { get; set; }
        public string Relay4 { get; set; }
        public string Relay5 { get; set; }
        public string Relay6 { get; set; }
        public string Relay7 { get; set; }
        public string Relay8 { get; set; }
        public string Resp { get; set; }
        public Boolean Error { get; set; }
    }

    /// <summary>
    /// Holds the state for one reply; the 256-byte buffer is filled again for each segment until
    /// the reply's JSON is complete.
    /// </summary>
    public class StateObject
    {
        public Socket workSocket = null;
        public const int BufferSize = 256;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
    }

    /// <summary>
    /// Each instance handles exactly one exchange, because StartClient closes the three events in
    /// its finally block and a second call would find them already closed.
    /// </summary>
    public class AsynchronousClient
    {
        ManualResetEvent connectDone = new ManualResetEvent(false);
        ManualResetEvent sendDone = new ManualResetEvent(false);
        ManualResetEvent receiveDone = new ManualResetEvent(false);

        public String response = String.Empty;

        /// <summary>
        /// Pings, connects, sends one message and reads one reply, blocking on each step in turn.
        /// An address that is not a literal IP gives an error result without any network call.
        /// </summary>
        public RelayReturn StartClient(string relayAddress, Int32 port, string message)
        {
            if (!IPAddress.TryParse(relayAddress, out IPAddress relayIPAddress))
                return new RelayReturn { Error = true, Resp = "Invalid IP Address entered." };

            // Establish the remote endpoint for the socket.
            IPEndPoint remoteEP = new IPEndPoint(relayIPAddress, port);

            // Create a TCP/IP socket.  
            Socket client = new Socket(remoteEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            RelayReturn retRelay = new RelayReturn();

            try
            {
                // When the ping fails, nothing is sent and a blank RelayReturn comes back with
                // Error false.
                if (AsynchronousClient.PingIoT(relayAddress))
                {

                    WriteLogFile.WriteLog("Ping succeeded.");


                    // Connect to the remote endpoint.
                    client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                    // There is no timeout on this wait; ConnectCallback sets the event whether
                    // or not the connect succeeds, and a failed connect leaves the socket
                    // unconnected.
                    connectDone.WaitOne();


                    // Send test data to the remote device. 
                    if (client != null && client.Connected)
                    {
                        // client is never set to null earlier in this method; a socket left
                        // unconnected by a failed connect or send skips the exchange, and the
                        // empty reply below is reported as an error.
                        Send(client, message);
                        sendDone.WaitOne();
                    }

                    // Receive the response from the remote device.  
                    if (client != null && client.Connected)
                    {
                        Receive(client);
                        receiveDone.WaitOne();
                    }

                    // A reply of 10 characters or fewer never reaches response, so it is treated
                    // here as no reply at all.
                    if (!string.IsNullOrEmpty(response))
                    {
                        retRelay = JsonConvert.DeserializeObject<RelayReturn>(response);
                        // Makes a readable text version of the reply, for example
                        // {"relay1":"on","relay2":"off"} becomes "relay1":"on" and "relay2":"off"
                        // on separate lines.
                        retRelay.Resp = response.Replace(",", "\r\n").Replace("{", "").Replace("}", "");
                       
                        retRelay.Error = false;
                    }
                    else
                    {
                        retRelay.Error = true;
                        retRelay.Resp += " Error Connecting.";
                        WriteLogFile.WriteLog(response);
                    }
                }
                return retRelay;
            }
            catch (SocketException se)
            {
                WriteLogFile.WriteLog(se.ToString());
                return new RelayReturn { Error = true, Resp = se.Message };
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog(ex.ToString());
                return new RelayReturn { Error = true, Resp = ex.Message };
            }
            finally
            {
                // The events are closed here even though callbacks may still be running; a late
                // callback that calls Set on them will throw.
                connectDone.Close();
                sendDone.Close();
                receiveDone.Close();
                if (client != null)
                {
                    if (client.Connected)
                        client.Shutdown(SocketShutdown.Both);

                    client.Close();
                    client.Dispose();
                    client = null;
                }
            }
        }

        /// <summary>
        /// Runs on an I/O thread. When the connect fails, it still sets connectDone, so the waiting
        /// thread goes on, finds the socket unconnected and returns an error result.
        /// </summary>
        public void ConnectCallback(IAsyncResult ar)
        {
            Socket client = (Socket)ar.AsyncState;

            try
            {
                WriteLogFile.WriteLog("Start Client. ConnectCallback: Try to connect.");

                // Complete the connection.
                client.EndConnect(ar);

                Console.WriteLine("ConnectCallback: Socket connected to {0}", client.RemoteEndPoint.ToString());

                // Signal that the connection has been made.
                connectDone.Set();
            }
            catch (SocketException se)
            {
                if (connectDone != null)
                    connectDone.Set();
                if (sendDone != null)
                    sendDone.Close();
                if (receiveDone != null)
                    receiveDone.Close();
                client.Close();
                client.Dispose();
                client = null;
                WriteLogFile.WriteLog("ConnectCallback: \t" + se.ToString());
            }
            catch (Exception ex)
            {
                if (connectDone != null)
                    connectDone.Close();

                WriteLogFile.WriteLog(ex.ToString());
                // Rethrowing from an I/O callback is not caught by StartClient, because it runs on
                // a different thread.
                throw new Exception("There was an error attempting a ConnectCallback to the device at the given address. " + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Starts the first read; ReceiveCallback reads on while the reply's JSON is incomplete.
        /// </summary>
        public void Receive(Socket client)
        {
            try
            {
                WriteLogFile.WriteLog("Start Client. Receive: Try to connect.");
                 
                if(client != null)
                { 
                    StateObject state = new StateObject();
                    state.workSocket = client;
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                }
                
            }
            catch (SocketException se)
            {
                if (connectDone != null)
                    connectDone.Close();
                if (sendDone != null)
                    sendDone.Close();
                if (receiveDone != null)
                    receiveDone.Close();
                if (client != null)
                { 
                    client.Close();
                    client.Dispose();
                    client = null;
                }
                WriteLogFile.WriteLog("ConnectCallback: \t" + se.ToString());
            }
            catch (Exception ex)
            {
                if (connectDone != null)
                    connectDone.Close();

                if (sendDone != null)
                    sendDone.Close();

                if (receiveDone != null)
                    receiveDone.Close();
                client = null;

                response = ex.Message;
                WriteLogFile.WriteLog(ex.ToString());
                throw new Exception("There was an error Receiving from the device. " + ex.Message, ex.InnerException);
            }
        }

        /// <summary>
        /// Collects the reply segment by segment until its braces balance or the board closes the
        /// connection. A reply of 10 characters or fewer is not kept; the reply is decoded as ASCII,
        /// so any non-ASCII byte turns into '?'.
        /// </summary>
        public void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                WriteLogFile.WriteLog("Start Client. ReceiveCallback: Try to connect.");
                WriteLogFile.WriteLog("connectDone Closed status:" +  connectDone.SafeWaitHandle.IsClosed);
                WriteLogFile.WriteLog("connectDone Invalid status:" + connectDone.SafeWaitHandle.IsInvalid);


                // Retrieve the state object and the client socket from the asynchronous state object. 
                if(ar.AsyncState != null)
                { 
                    StateObject state = (StateObject)ar.AsyncState;
                    int bytesRead = state.workSocket.EndReceive(ar);

                    if (bytesRead > 0)
                    {
                        // There might be more data, so store the data received so far.  
                        state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));//append to end

                        // A JSON reply with braces still open continues in the next segment.
                        string received = state.sb.ToString();
                        if (received.Count(c => c == '{') > received.Count(c => c == '}'))
                        {
                            state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
                            return;
                        }
                    }

                    if (state.sb.Length > 10)
                    {
                        response = state.sb.ToString();
                    }
                   
                    // Set is only reached when AsyncState is present; otherwise StartClient keeps
                    // waiting on receiveDone.
                    receiveDone.Set();
                }


            }
            catch (SocketException se)
            {
                if (connectDone != null)
                    connectDone.Close();
                if (sendDone != null)
                    sendDone.Close();
                // Set, so StartClient stops waiting and reports no reply; a callback that comes
                // after StartClient has ended finds the event closed.
                if (receiveDone != null && !receiveDone.SafeWaitHandle.IsClosed)
                    receiveDone.Set();
                WriteLogFile.WriteLog("ConnectCallback: \t" + se.ToString());
            }
            catch (Exception ex)
            {
                if (connectDone != null)
                    connectDone.Close();

                if (sendDone != null)
                    sendDone.Close();

                if (receiveDone != null)
                    receiveDone.Close();

                response = ex.Message;
                WriteLogFile.WriteLog("There was an error Receiving a Callback to the device. " + response + " \r\n " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// The command is encoded as ASCII, so any non-ASCII character goes out as '?'.
        /// </summary>
        public void Send(Socket client, String data)
        { 
            WriteLogFile.WriteLog("Start Client. Send: Try to connect.");

            // Convert the string data to byte data using ASCII encoding.  
            byte[] byteData = Encoding.ASCII.GetBytes(data);
            try
            { 
                // Begin sending the data to the remote device.  
                client.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), client);
            }
            catch (SocketException se)
            {
                if (connectDone != null)
                    connectDone.Close();
                if (sendDone != null)
                    sendDone.Close();
                if (receiveDone != null)
                    receiveDone.Close();
                client.Close();
                client.Dispose();
                client = null;
                WriteLogFile.WriteLog("ConnectCallback: \t" + se.ToString());
            }
            catch (Exception ex)
            {
                WriteLogFile.WriteLog("There was an error attempting a Send to the device at the given address. " + response + " \r\n " + ex.StackTrace.ToString());
            }
        }

        public void SendCallback(IAsyncResult ar)
        {
            try
            {
                WriteLogFile.WriteLog("Start Client. SendCallback: Try to connect.");

                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = client.EndSend(ar);
                Console.WriteLine("Sent {0} bytes to server.", bytesSent);

                // Signal that all bytes have been sent.  
                sendDone.Set();
            }
            catch (SocketException se)
            {
                if (connectDone != null)
                    connectDone.Close();
                // Set, so StartClient stops waiting for a send that failed.
                if (sendDone != null)
                    sendDone.Set();
                if (receiveDone != null)
                    receiveDone.Close();
                WriteLogFile.WriteLog("ConnectCallback: \t" + se.ToString());
            }
            catch (Exception ex)
            {
                sendDone.Set();
                WriteLogFile.WriteLog("There was an error attempting a SendCallback to the device at the given address. " + response + " \r\n " + ex.StackTrace.ToString());
            }
        }

        /// <summary>
        /// Uses Send with its default timeout; a PingException counts as unreachable, but any other
        /// exception reaches the caller.
        /// </summary>
        public static bool PingIoT(string address)
        {
            bool pingable = false;
            System.Net.NetworkInformation.Ping pinger = null;

            try
            {
                pinger = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingReply reply = pinger.Send(address);
                pingable = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
            }
            catch (System.Net.NetworkInformation.PingException)
            {
                // Discard PingExceptions and return false;
            }
            finally
            {
                if (pinger != null)
                {
                    pinger.Dispose();
                }
            }

            return pingable;
        }

    }

    /// <summary>
    /// Returns the message inside a RelayReturn so callers can read it back through Resp; if
    /// writing the log fails, Error is true and Resp holds the exception text.
    /// </summary>
    public class WriteLogFile
    {
        public static RelayReturn WriteLog(string strMessage)
        {
            try
            {
                RelayReturn returnVal = new RelayReturn(); 

                returnVal.Resp = strMessage;

                HelperLibrary.LogReport rptMessage = new HelperLibrary.LogReport();
                rptMessage.WriteLine(strMessage);
                return returnVal;
            }
            catch (Exception ex)
            {
                return new RelayReturn { Error = true, Resp = ex.Message };
            }
        }
    }

    public class DeviceTbl
    {
        /// <summary>
        /// Creates the Relay key if it is missing, then writes every device field as a string
        /// value. A null field makes SetValue throw.
        /// </summary>
        public IOTDevice SetDevices(IOTDevice frmSettings)
        {
            using (RegistryKey relayKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Sytaria\\EIOBoardKiosk\\Relay"))
            {
                if (relayKey == null)
                {
                    Registry.CurrentUser.CreateSubKey("SOFTWARE\\Sytaria\\EIOBoardKiosk\\Relay");
                    Console.WriteLine("CreateSubKey: Relay");
                }
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Sytaria\\EIOBoardKiosk\\Relay", true))
            {
                using (RegistryKey miscKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Sytaria\\EIOBoardKiosk\\"))
                {

                    key.SetValue("Device Name", frmSettings.IOTDeviceName);
                    key.SetValue("IP Address", frmSettings.IpAddress);
                    key.SetValue("Port Address", frmSettings.Port);
                    key.SetValue("Relay Terminal", frmSettings.Terminal);
                    key.SetValue("DeviceTypeId", frmSettings.DeviceTypeId);
                    key.SetValue("CurrentValue", frmSettings.CurrentValue);
                }
            }

            return frmSettings;
        }

        /// <summary>
        /// Returns an empty string when the key or the value is missing.
        /// </summary>
        private static string ReadSubKeyValue(string key, bool relayHive)
        {
            string subKey;
            string value = string.Empty;
            
            if(relayHive)
                subKey = "SOFTWARE\\Sytaria\\EIOBoardKiosk\\Relay";
            else
                subKey = "SOFTWARE\\Sytaria\\EIOBoardKiosk"; 

            RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey);
            if (rk != null)
            {
                value = Convert.ToString(rk.GetValue(key));
                rk.Close();
            }
                

            return value;
        }

        /// <summary>
        /// Writes nothing when the key does not exist; unlike SetDevices, it never creates the key.
        /// </summary>
        public void WriteSubKeyValue(string key, string value, bool relayHive)
        {
            string subKey;

            if (relayHive)
                subKey = "SOFTWARE\\Sytaria\\EIOBoardKiosk\\Relay\\";
            else
                subKey = "SOFTWARE\\Sytaria\\EIOBoardKiosk\\";


            RegistryKey rk = Registry.CurrentUser.OpenSubKey(subKey, true);
            if (rk != null)
            {
                rk.SetValue(key, value);
                rk.Close();
            }
        }
    }

    /// <summary>
    /// Port is stored as a string, and NetworkComm takes an Int32, so callers must convert it
    /// first.
    /// </summary>
    public class IOTDevice
    {
        public int IOTDeviceSys { get; set; }

        public string IOTDeviceName { get; set; }

        public string IpAddress { get; set; }
        
        public string Port { get; set; }

        public string Terminal { get; set; }

        public string DeviceTypeId { get; set; }

        public string CurrentValue { get; set; }

        public bool ActiveDevice { get; set; }

        public int IOTRuleSys { get; set; }
    }
}
