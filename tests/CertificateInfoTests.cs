/*
 * Tests CertificateInfo's verdicts and text reports against hand-built chain-status arrays rather
 * than real certificates. Chain makes one status per flag and pads each information text, so the
 * report tests can check that the text is trimmed. Expected strings mix literal "\n" report lines
 * with Environment.NewLine around the "Validation Status:" header.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using EldeTo;
using Xunit;
using static System.Security.Cryptography.X509Certificates.X509ChainStatusFlags;

namespace EldeTo.Tests
{
    public class CertificateInfoTests
    {
        /// <summary>
        /// Environment.NewLine is "\r\n" on Windows and "\n" elsewhere, so the expected strings
        /// differ by platform only around the header.
        /// </summary>
        static readonly string NL = Environment.NewLine;

        static X509ChainStatus[] Chain(params X509ChainStatusFlags[] flags)
        {
            var chain = new X509ChainStatus[flags.Length];
            for (var i = 0; i < flags.Length; i++)
                chain[i] = new X509ChainStatus { Status = flags[i], StatusInformation = " " + flags[i] + " info \n" };
            return chain;
        }

        [Fact]
        public void CanBeUsed_WithAKeyWhenEveryStatusIsAcceptable()
        {
            // Valid stays false, so CanBeUsed rests on the key and on every status being
            // acceptable. One UntrustedRoot among acceptable statuses turns it false.
            var info = new CertificateInfo { HasPrivateKey = true, ChainStatus = Chain(RevocationStatusUnknown, OfflineRevocation) };
            Assert.True(info.CanBeUsed);

            info.ChainStatus = Chain(OfflineRevocation, UntrustedRoot);
            Assert.False(info.CanBeUsed);
        }

        [Fact]
        public void CanBeUsed_ValidWithKeySkipsTheChainAndNoKeyIsNeverUsable()
        {
            // A valid certificate with a key is expected to be usable even with Revoked in its
            // chain. Without a key, it is not usable even with a NoError chain.
            Assert.True(new CertificateInfo { Valid = true, HasPrivateKey = true, ChainStatus = Chain(Revoked) }.CanBeUsed);
            Assert.False(new CertificateInfo { Valid = true, ChainStatus = Chain(NoError) }.CanBeUsed);
        }

        [Fact]
        public void ValidOrHasNoUnacceptableStatus_ToleratesAcceptableStatusesWithoutValid()
        {
            var info = new CertificateInfo { ChainStatus = Chain(NotValidForUsage, RevocationStatusUnknown) };
            Assert.True(info.ValidOrHasNoUnacceptableStatus);

            info.ChainStatus = Chain(RevocationStatusUnknown, NotTimeValid);
            Assert.False(info.ValidOrHasNoUnacceptableStatus);

            info.Valid = true;
            Assert.True(info.ValidOrHasNoUnacceptableStatus);
        }

        [Fact]
        public void NullOrEmptyChain_KeyAloneDecidesCanBeUsedButIsNotValid()
        {
            // Null and empty chains are expected to behave alike. The key alone makes CanBeUsed
            // true, but ValidOrHasNoUnacceptableStatus stays false, and an unset thumbprint prints
            // as empty.
            foreach (var chain in new[] { null, new X509ChainStatus[0] })
            {
                var info = new CertificateInfo { HasPrivateKey = true, ChainStatus = chain };
                Assert.True(info.CanBeUsed);
                Assert.False(info.ValidOrHasNoUnacceptableStatus);
                Assert.Equal("Certificate has Private Key but is not Valid.\nCertificate has no matching FQDN.\nThumbprint: \n", info.ValidationStatus);
            }
        }

        [Fact]
        public void AcceptableStatus_PassesOnlyTheToleratedSingleFlags()
        {
            var tolerated = new[] { NoError, NotTimeNested, NotValidForUsage, RevocationStatusUnknown, CtlNotValidForUsage, OfflineRevocation };
            var info = new CertificateInfo();
            // Each defined flag is checked against the six tolerated ones, so changing
            // AcceptableStatus's list breaks this loop.
            foreach (X509ChainStatusFlags flag in Enum.GetValues(typeof(X509ChainStatusFlags)))
                Assert.Equal(Array.IndexOf(tolerated, flag) >= 0, info.AcceptableStatus(flag));

            // Two tolerated flags combined into one value are expected to be rejected.
            Assert.False(info.AcceptableStatus(RevocationStatusUnknown | OfflineRevocation));
        }

        [Fact]
        public void ValidationStatus_ReportsKeyFqdnThumbprintAndTrimmedStatusLines()
        {
            var info = new CertificateInfo { HasPrivateKey = true, MatchingFQDN = true, Thumbprint = "AB12", ChainStatus = Chain(NoError, RevocationStatusUnknown, OfflineRevocation) };

            // Valid is unset, yet the report is expected to call the certificate Valid, since
            // every status is tolerated. NoError produces no status line.
            Assert.Equal("Certificate is Valid and has Private Key.\nCertificate has matching FQDN.\nThumbprint: AB12\n"
                + NL + "Validation Status:" + NL + ". RevocationStatusUnknown info\n. OfflineRevocation info\n", info.ValidationStatus);
        }

        [Fact]
        public void ValidationStatusOnlyErrors_ReportsProblemsAndTheChain()
        {
            var info = new CertificateInfo { Thumbprint = "AB12", ChainStatus = Chain(UntrustedRoot) };

            // The errors-only report leaves out the thumbprint even when one is set.
            Assert.Equal("Certificate has no Private Key and is not Valid.\nCertificate's has no matching FQDN.\n"
                + NL + "Validation Status:" + NL + ". UntrustedRoot info\n", info.ValidationStatusOnlyErrors);
        }

        [Fact]
        public void Reports_NoHeaderWithoutAReportedStatusAndNothingWhenAllIsGood()
        {
            var info = new CertificateInfo { Valid = true, HasPrivateKey = true, MatchingFQDN = true, Thumbprint = "AB12", ChainStatus = Chain(NoError) };

            // A chain of only NoError gives no "Validation Status:" header. A valid, keyed,
            // name-matched certificate yields an empty errors-only report.
            Assert.Equal("Certificate is Valid and has Private Key.\nCertificate has matching FQDN.\nThumbprint: AB12\n", info.ValidationStatus);
            Assert.Equal("", info.ValidationStatusOnlyErrors);
        }

        [Fact]
        public void Reports_NameWhatIsMissingBetweenValidityAndKey()
        {
            var noKey = new CertificateInfo { Valid = true, MatchingFQDN = true };
            Assert.StartsWith("Certificate is Valid but has no Private Key.\n", noKey.ValidationStatus);
            Assert.Equal("Certificate is Valid but has no Private Key.\n", noKey.ValidationStatusOnlyErrors);

            // Valid is unset and the chain holds Revoked, so the key alone cannot make this
            // certificate count as Valid.
            var notValid = new CertificateInfo { HasPrivateKey = true, MatchingFQDN = true, ChainStatus = Chain(Revoked) };
            Assert.StartsWith("Certificate has Private Key but is not Valid.\n", notValid.ValidationStatusOnlyErrors);
        }
    }
}
