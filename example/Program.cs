/*
 * With the single argument "ca", prints the default CA configuration, its CA type and its
 * available templates through CAUtils, then exits with 0. Otherwise it loads a certificate file,
 * as PKCS#12 when the content type says so, and builds its chain. It copies the chain result, key
 * presence, host-name match and thumbprint into a CertificateInfo, then prints its two verdicts,
 * the full report and the errors-only report. Exit code 2 means too few arguments.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using EldeTo;

namespace EldeTo.Example
{
    // Checks a certificate file with CertificateInfo, or asks the default CA through CAUtils.
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "ca")
            {
                var config = CAUtils.GetDefaultCAConfig();
                Console.WriteLine("Default CA: " + config);
                Console.WriteLine("CA type: " + CAUtils.GetCAType(config));
                foreach (var template in CAUtils.GetAvailableTemplates(config))
                    Console.WriteLine("Template: " + template);
                return 0;
            }
            // "ca" with any extra argument does not reach the CA branch: it falls through to here,
            // and "ca" is read as a file name.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example CERTIFICATE-FILE HOST-NAME | example ca");
                return 2;
            }

            var cert = X509Certificate2.GetCertContentType(args[0]) == X509ContentType.Pkcs12
                ? X509CertificateLoader.LoadPkcs12FromFile(args[0], null)
                : X509CertificateLoader.LoadCertificateFromFile(args[0]);
            var chain = new X509Chain();
            // Offline mode checks revocation only against locally cached data. When nothing is
            // cached, the chain can report RevocationStatusUnknown or OfflineRevocation, which the
            // tests treat as tolerated.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
            var valid = chain.Build(cert);

            var info = new CertificateInfo
            {
                Valid = valid,
                ChainStatus = chain.ChainStatus,
                HasPrivateKey = cert.HasPrivateKey,
                MatchingFQDN = string.Equals(args[1], cert.GetNameInfo(X509NameType.DnsName, false), StringComparison.OrdinalIgnoreCase),
                Thumbprint = cert.Thumbprint
            };

            Console.WriteLine("CanBeUsed: " + info.CanBeUsed);
            Console.WriteLine("ValidOrHasNoUnacceptableStatus: " + info.ValidOrHasNoUnacceptableStatus);
            Console.WriteLine();
            Console.Write(info.ValidationStatus);
            Console.WriteLine();
            Console.WriteLine("Only errors:");
            Console.Write(info.ValidationStatusOnlyErrors);
            return 0;
        }
    }
}
