using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Asks the CyberArk AIM (Central Credential Provider) web service for an account's password
    /// over HTTPS or HTTP, the server certificate being checked as the application checks
    /// certificates.
    /// </summary>
    public static class CyberArkAimManager
    {
        /// <summary>
        /// The account the service answers for the parameters; the service's error message is
        /// thrown when it refuses.
        /// </summary>
        public static CyberArkAimPassword GetPassword(ConnectionEngine engine, CyberArkAimParameter parameters)
        {
            var request = (HttpWebRequest)WebRequest.Create(BuildUrl(parameters));
            request.Accept = "application/json";
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => ApplicationManager.ValidateCertificateCallback(engine, sender, certificate, chain, errors);
            try
            {
                using (var response = request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    return (CyberArkAimPassword)new DataContractJsonSerializer(typeof(CyberArkAimPassword)).ReadObject(stream);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                var error = ReadError(ex.Response);
                if (error == null)
                {
                    throw;
                }

                throw new InvalidOperationException($"{error.ErrorCode}: {error.ErrorMsg}", ex);
            }
        }

        /// <summary>
        /// The error the service answered, or null when the answer is not one.
        /// </summary>
        private static AimError ReadError(WebResponse response)
        {
            using (response)
            using (var stream = response.GetResponseStream())
            {
                try
                {
                    return (AimError)new DataContractJsonSerializer(typeof(AimError)).ReadObject(stream);
                }
                catch (SerializationException)
                {
                    return null;
                }
            }
        }

        private static string BuildUrl(CyberArkAimParameter parameters)
        {
            var address = parameters.Address.Trim().TrimEnd('/');
            if (!address.Contains("://"))
            {
                address = "https://" + address;
            }

            return $"{address}/AIMWebService/api/Accounts?AppID={Escape(parameters.AppID)}&Safe={Escape(parameters.Safe)}&Folder={Escape(parameters.Folder)}&Object={Escape(parameters.Object)}";
        }

        private static string Escape(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        [DataContract]
        private class AimError
        {
            [DataMember]
            public string ErrorCode { get; set; }

            [DataMember]
            public string ErrorMsg { get; set; }
        }
    }
}
