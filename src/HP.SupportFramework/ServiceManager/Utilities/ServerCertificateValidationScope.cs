/*
 * Hooks a validation callback onto one HttpWebRequest and accepts the server certificate only if
 * the chain, the SSL policy result and the subject organization all pass. The reason for any
 * refusal is left in public fields for the caller to read after the request. Disposing the scope
 * removes the callback from the request.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using HP.SupportFramework.Common.Utilities;

namespace HP.SupportFramework.ServiceManager.Utilities
{
    /// <summary>
    /// Validates the server certificate of one request and records why it refused:
    /// ErrorType 1 chain status error, 2 SSL policy error, 3 the subject doesn't name the vendor, 4 an exception while checking; 0 accepted.
    /// </summary>
    public class ServerCertificateValidationScope : IDisposable
    {
        HttpWebRequest request;

        public int ErrorType;
        public X509ChainStatusFlags X509ChainStatusFlagsError;
        public SslPolicyErrors PolicyError;

        public ServerCertificateValidationScope(HttpWebRequest request)
        {
            this.request = request;
            request.ServerCertificateValidationCallback = ValidateServerCertificate;
        }

        bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // Reset on each call so the fields describe the latest validation. The checks run
                // in order and the first failure sets the code, so a chain fault reports 1 even
                // when sslPolicyErrors also flags it.
                ErrorType = 0;
                if (chain != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        // Only the first status other than NoError is kept in
                        // X509ChainStatusFlagsError.
                        if (status.Status != X509ChainStatusFlags.NoError)
                        {
                            X509ChainStatusFlagsError = status.Status;
                            ErrorType = 1;
                            return false;
                        }
                    }
                }
                if (sslPolicyErrors != SslPolicyErrors.None)
                {
                    PolicyError = sslPolicyErrors;
                    ErrorType = 2;
                    return false;
                }
                if (!Regex.IsMatch(certificate.Subject, @"(^|,)\s*O=IXVEVO\s*(,|$)"))
                {
                    ErrorType = 3;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("ValidateServerCertificate exception: " + ex.Message);
                // A null certificate, for example, throws on Subject and lands here, rejecting
                // with code 4.
                ErrorType = 4;
            }
            return false;
        }

        public void Dispose()
        {
            if (request != null)
            {
                // Clearing both the callback and the reference makes a second Dispose do nothing.
                request.ServerCertificateValidationCallback = null;
                request = null;
            }
        }
    }
}
