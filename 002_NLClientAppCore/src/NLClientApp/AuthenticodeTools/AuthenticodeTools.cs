/*
 * Checks the Authenticode signature of a file through the native WinVerifyTrust function and reads
 * the signing certificate's subject and issuer. GetAuthenticodeInfo combines the trust result with
 * the certificate from X509Certificate.CreateFromSignedFile into an AuthenticodeInfo. Assigning
 * CertIssuedTo parses the subject into per-key value lists, and CertIssuedToCompanyName reads the
 * first CN value from them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using NLog;

namespace NLClientApp.AuthenticodeTools
{
    public class AuthenticodeInfo
    {
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();

        public Boolean IsTrusted;

        public string CertIssuer;

        /// <summary>
        /// Maps each attribute key to all of its values in order, so repeated keys are kept; it is
        /// null when the subject is null or parsing failed.
        /// </summary>
        private Dictionary<string, System.Collections.Generic.List<string>> IssuedToParsed;

        private string certIssuedTo;
        public string CertIssuedTo
        {
            get
            {
                return certIssuedTo;
            }
            set
            {
                certIssuedTo = value;
                // Cleared first so a null or failed assignment never leaves the previous subject's
                // parse behind.
                IssuedToParsed = null;

                if (certIssuedTo != null)
                {
                    try
                    {
                        certIssuedTo = certIssuedTo.Trim();
                        IssuedToParsed = new Dictionary<string, List<string>>();
                        // The capturing group makes Split keep each "KEY=" delimiter, so odd
                        // indices hold keys and the next index holds that key's text. "CN=Foo,
                        // O=Bar" splits into "", "CN=", "Foo, ", "O=", "Bar"; text before the
                        // first key is skipped.
                        var split = Regex.Split(certIssuedTo, "([A-Z]*=)");
                        for (var i = 1; i < split.Length; i += 2)
                        {
                            var name = split[i].TrimEnd('=').Trim();
                            // Trailing comma separators and surrounding quotes are stripped, so
                            // "Foo, " becomes "Foo".
                            var partValue = split[i + 1].Trim().Trim(',', '"');
                            if (!IssuedToParsed.ContainsKey(name))
                                IssuedToParsed.Add(name, new List<string>());
                            IssuedToParsed[name].Add(partValue);
                        }
                    }
                    catch (Exception e)
                    {
                        // Parse errors are logged and swallowed; the trimmed CertIssuedTo string
                        // stays set while the parsed map is dropped.
                        Logger.Error(e, "Error parsing AuthCodeInfo-IssuedTo string " + (this.certIssuedTo ?? "CertIssuedTo was null"));
                        IssuedToParsed = null;
                    }
                }
            }
        }

        public string CertIssuedToCompanyName
        {
            get
            {
                if (IssuedToParsed != null && IssuedToParsed.ContainsKey("CN"))
                {
                    // Only the first CN value is returned when the subject holds several.
                    return IssuedToParsed["CN"][0];
                }
                return null;
            }
        }
    }

    static class AuthenticodeTools
    {
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        static extern uint WinVerifyTrust(
            IntPtr hWnd,
            IntPtr pgActionID,
            IntPtr pWinTrustData);


        /*
        https://msdn.microsoft.com/en-us/library/windows/desktop/aa388208(v=vs.85).aspx
        */

        static uint WinVerifyTrust(String fileName)
        {
            // This action GUID tells WinVerifyTrust which verification policy to apply.
            Guid wintrust_action_generic_verify_v2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

            uint result = 0;

            // The GUID and WINTRUST_DATA are copied into unmanaged buffers because the native
            // function takes raw pointers; the using blocks dispose the wrappers only after the
            // call has returned.
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))),
                AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))),
                AllocMethod.HGlobal))
            {
                WINTRUST_DATA wvtData = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = (IntPtr)guidPtr;
                IntPtr pWVTData = (IntPtr)wvtDataPtr;
                Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                Marshal.StructureToPtr(wvtData, pWVTData, true);

                // WinVerifyTrust verifies signatures as specified by the GUID and Wintrust_Data.
                result = WinVerifyTrust(System.IntPtr.Zero, pGuid, pWVTData);
            }
            return result;
        }

        public static bool IsTrusted(string fileName)
        {
            // WinVerifyTrust returns zero only for a successfully verified signature; any other
            // status is treated as untrusted.
            return WinVerifyTrust(fileName) == 0;
        }

        public static AuthenticodeInfo GetAuthenticodeInfo(String fileName)
        {
            var res = new AuthenticodeInfo()
            {
                IsTrusted = WinVerifyTrust(fileName) == 0
            };

            // CreateFromSignedFile throws for a file without a signature, so this method
            // propagates that exception even though trust was already checked.
            var cert = X509Certificate.CreateFromSignedFile(fileName);

            // https://stackoverflow.com/questions/4862111/c-sharp-get-certificates-company-name
            res.CertIssuedTo = cert.Subject;
            res.CertIssuer = cert.Issuer;

            return res;
        }
    }
}
