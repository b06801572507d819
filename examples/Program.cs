using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using AllaTor;
using EBInstaller;
using PelviLin;
using PrintingLabels;
using RelayFormApp;
using SignaturePlus;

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
                case "relay":
                    return Relay(args);
                case "signature":
                    return Signature(args.Length > 1 ? args[1] : "signature.jpg");
                default:
                    Console.WriteLine("usage: Examples.exe activation | trial | label TEMPLATE PRINTER [name=value ...] | signature [OUT.jpg] | relay PORT");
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
    
        /// <summary>
        /// A signature pad: Accept writes the JPEG to the file; a file that is already there is
        /// shown as the stored signature.
        /// </summary>
        static int Signature(string file)
        {
            var form = new System.Windows.Forms.Form { Text = "Signature", ClientSize = new System.Drawing.Size(360, 200) };
            var pad = new InkSignature { Dock = System.Windows.Forms.DockStyle.Fill };
            pad.SetButtonStyle(new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Bold), System.Drawing.Color.SteelBlue, System.Drawing.Color.White);
            form.Controls.Add(pad);
            if (File.Exists(file))
            {
                pad.SetSignature(File.ReadAllBytes(file));
                Console.WriteLine("Loaded " + file);
            }
            var accept = FindButton(pad, "Accept");
            accept.Click += (s, e) =>
            {
                File.WriteAllBytes(file, pad.SignatureImage());
                Console.WriteLine("Saved " + file);
            };
            pad.ResetSignature += (s, e) => Console.WriteLine("Signature reset");
            System.Windows.Forms.Application.Run(form);
            return 0;
        }

        static System.Windows.Forms.Button FindButton(System.Windows.Forms.Control parent, string text)
        {
            foreach (System.Windows.Forms.Control child in parent.Controls)
            {
                var found = child as System.Windows.Forms.Button;
                if (found != null && found.Text == text) return found;
                found = FindButton(child, text);
                if (found != null) return found;
            }
            return null;
        }
    
        /// <summary>
        /// The relay-board manager with two boards on this machine: one at PORT (start
        /// stubs/RelayBoard there) and one at PORT+1 that nothing answers.
        /// </summary>
        static int Relay(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[1], out port))
            {
                Console.WriteLine("usage: Examples.exe relay PORT");
                return 2;
            }
            var dialog = new frmRelay { ActiveDeviceSys = 1 };
            dialog.RelaySettings.Add(new IOTDevice { IOTDeviceSys = 1, IOTDeviceName = "Front door", IpAddress = "127.0.0.1", Port = port.ToString() });
            dialog.RelaySettings.Add(new IOTDevice { IOTDeviceSys = 2, IOTDeviceName = "Back door", IpAddress = "127.0.0.1", Port = (port + 1).ToString() });
            var result = dialog.ShowDialog();
            Console.WriteLine("Result: " + result);
            var r = dialog.SelectedRelay;
            Console.WriteLine(string.Format("SelectedRelay: {0} {1}:{2} terminal {3}", r.IOTDeviceName, r.IpAddress, r.Port, r.Terminal));
            foreach (var d in dialog.DeleteRelays)
                Console.WriteLine("Deleted: " + d.IOTDeviceName);
            return 0;
        }
    }
}
