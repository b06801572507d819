using System;
using System.ServiceModel;
using AllaTor;
using EBInstaller;
using PelviLin;

namespace Examples
{
    /// <summary>One short example per library part, chosen by the first argument.</summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "activation":
                    return Activation();
                case "trial":
                    return Trial();
                default:
                    Console.WriteLine("usage: Examples.exe activation | trial");
                    return 2;
            }
        }

        /// <summary>Hosts AppUtilityService and activates an app through AllaTor's client.</summary>
        static int Activation()
        {
            var host = new AppUtilityServiceHostManager();
            host.ActivateAppReceived += (s, e) => Console.WriteLine("ActivateAppReceived: " + e.AppId);
            host.Open();
            Console.WriteLine("Host open at " + AppUtilityService.BaseNetPipeServiceAddress);

            var client = new AppUtilityServiceClientManager();
            try
            {
                client.SetInstanceContext(new InstanceContext(client));
                client.AppUtilityServiceClient.ActivateApp("KioskExample");
                System.Threading.Thread.Sleep(500);
                client.Close();
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("The named-pipe client could not connect (under Mono it can't; it needs Windows): " + ex.Message);
                return 1;
            }
            finally
            {
                host.Close();
                Console.WriteLine("Host closed");
            }
        }
    
        /// <summary>Asks the licence server for the trial days left and shows the trial dialog.</summary>
        static int Trial()
        {
            using (var session = new InstallationSession(EBInterfaces.Database))
            {
                Console.WriteLine("Device ID: " + session.DeviceID);
                int? daysLeft = null;
                try
                {
                    daysLeft = session.GetTrialDaysLeft();
                    Console.WriteLine("Trial days left: " + daysLeft);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("GetTrialDaysLeft failed: " + ex.GetType().Name + ": " + ex.Message);
                }
                var result = FormTrial.ShowForm("Software Activation", session, new Version(1, 0, 0), daysLeft);
                Console.WriteLine("FormTrial: " + result);
            }
            return 0;
        }
    }
}
