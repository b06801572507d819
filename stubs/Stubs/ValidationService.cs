// Stand-in for the licence server's web service proxy (EBInstaller.TrialWebService), which can't
// be reached here. It always refuses: every call fails with a WebException, so no activation or
// trial is ever granted through it.
using System;
using System.Net;

namespace EBInstaller.TrialWebService
{
    public class ValidationService : IDisposable
    {
        public string Url { get; set; }

        private WebException Refused()
        {
            return new WebException(string.Format("The licence server at '{0}' refused the request.", Url), WebExceptionStatus.ProtocolError);
        }

        public long AddInstallStatusEx(string userInfo, int ebInterface) { throw Refused(); }

        public string ValidateKeyEx(string installationInfo, int ebInterface) { throw Refused(); }

        public void UpdateInstallStatus(string installationHistorySys, string status) { throw Refused(); }

        public void UpdateInstallMACStatusEx(string deviceId, string status, int ebInterface) { throw Refused(); }

        public string GetTrialDaysLeft(string deviceId, int ebInterface) { throw Refused(); }

        public string InsertUpdateTrialStatus(string installationInfo, int ebInterface, string status) { throw Refused(); }

        public void Dispose()
        {
        }
    }
}
