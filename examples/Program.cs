using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using AllaTor;
using EBInstaller;
using PelviLin;
using PrintingLabels;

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
                case "label":
                    return Label(args);
                default:
                    Console.WriteLine("usage: Examples.exe activation | trial | label TEMPLATE PRINTER [name=value ...]");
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
    
        /// <summary>Fills a label template, writes its PNG beside it and prints it.</summary>
        static int Label(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe label TEMPLATE PRINTER [name=value ...]");
                return 2;
            }
            using (var label = new PrintingLabel { TemplateFileName = args[1] })
            {
                Console.WriteLine("Objects: " + string.Join(", ", label.ObjectNames));
                foreach (var pair in args.Skip(3).Select(a => a.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                    label.SetObjectValue(pair[0], pair[1]);

                var png = Path.ChangeExtension(args[1], ".png");
                using (var image = label.RenderToPngImage())
                    image.Save(png, ImageFormat.Png);
                Console.WriteLine("Rendered " + png);
                Console.WriteLine("Printers: " + string.Join(", ", PrintingLabel.GetPrinterNames()));
                try
                {
                    label.Print(args[2]);
                    Console.WriteLine("Printed on " + args[2]);
                    return 0;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return 1;
                }
            }
        }
    }
}
