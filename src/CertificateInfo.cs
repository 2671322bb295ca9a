/*
 * Holds facts about one X.509 certificate and its chain-build result, and turns them into yes/no
 * usability checks and readable status reports. CanBeUsed, ValidOrHasNoUnacceptableStatus and both
 * report properties rely on AcceptableStatus, which sorts each X509ChainStatusFlags value into
 * tolerated or not. IncludeInValidationStatus decides which chain entries the reports list.
 * Setting a property computes nothing: every derived property is recomputed from the current
 * values on each read, so the settable properties can be filled in any order.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace EldeTo
{
    public class CertificateInfo
    {
        /// <summary>
        /// Only the two report properties read this, so a mismatched name never changes CanBeUsed
        /// or ValidOrHasNoUnacceptableStatus.
        /// </summary>
        public bool MatchingFQDN { get; set; }
        /// <summary>
        /// When true, this short-circuits both boolean checks, and the chain entries are then never
        /// examined by them.
        /// </summary>
        public bool Valid { get; set; }
        /// <summary>
        /// May be null or empty. Each entry's Status is tested alone through a switch, so a value
        /// with several bits set matches no case and falls to default, where it counts as
        /// unacceptable and is listed in reports.
        /// </summary>
        public X509ChainStatus[] ChainStatus { get; set; }
        public bool HasPrivateKey { get; set; }
        public string Thumbprint { get; set; }
        public string CommonName { get; set; }
        public string FriendlyName { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public DateTime NotBefore { get; set; }
        public DateTime ExpirationDate { get; set; }
        public Byte[] RawData { get; set; }
        public uint EncodingType { get; set; }

        /// <summary>
        /// This according to PKI standards is how certificates should be checked
        /// </summary>
        public bool CanBeUsed
        {
            // Every path that returns true needs a private key. If Valid and HasPrivateKey are
            // both set, the chain is skipped. Otherwise one unacceptable entry makes the result
            // false. Example: Valid false, key present, ChainStatus [RevocationStatusUnknown]
            // gives true, while [UntrustedRoot] gives false.
            get
            {
                if (Valid && HasPrivateKey) return true;

                // Check the chainStatus flags without the ones that are considered acceptable

                if (ChainStatus != null)
                    foreach (var status in ChainStatus)
                        if (!AcceptableStatus(status.Status)) return false;

                // Reached when no entry was unacceptable, and also when ChainStatus is null or
                // empty. So an invalid certificate with a key and no chain data still counts as
                // usable here, unlike in ValidOrHasNoUnacceptableStatus.
                return HasPrivateKey;
            }
        }

        /// <summary>
        /// Doesn't validate the chain against a CRL
        /// </summary>
        public bool ValidOrHasNoUnacceptableStatus
        {
            get
            {
                // The private key plays no part here. Only validity and the chain entries decide.
                if (Valid) return true;
                // Check the chainStatus flags without the ones that are considered acceptable

                if (ChainStatus == null) return false;
                // A chain with no entries at all is treated as a failure, not as a clean chain.
                if (ChainStatus.Length == 0) return false;

                // A single entry outside the tolerated set decides the result. Entries are not
                // weighed against each other.
                foreach (var status in ChainStatus)
                    if (!AcceptableStatus(status.Status)) return false;

                // At this point, we tehecnailly have a validation problem, yet it a problem that we assume we can live with.
                return true;
            }
        }

        public string ValidationStatus
        {
            get
            {
                var sb = new StringBuilder();
                // The four branches cover every combination of the two booleans, so exactly one
                // summary line is written. The check is re-evaluated for each condition, which
                // walks ChainStatus again each time.
                if (ValidOrHasNoUnacceptableStatus && HasPrivateKey)
                {
                    sb.AppendFormat("Certificate is Valid and has Private Key.\n");
                }
                else if (ValidOrHasNoUnacceptableStatus && !HasPrivateKey)
                {
                    sb.AppendFormat("Certificate is Valid but has no Private Key.\n");
                }
                else if (!ValidOrHasNoUnacceptableStatus && HasPrivateKey)
                {
                    sb.AppendFormat("Certificate has Private Key but is not Valid.\n");
                }
                else if (!ValidOrHasNoUnacceptableStatus && !HasPrivateKey)
                {
                    sb.AppendFormat("Certificate has no Private Key and is not Valid.\n");
                }

                if (MatchingFQDN)
                {
                    sb.AppendFormat("Certificate has matching FQDN.\n");
                }
                else
                {
                    sb.AppendFormat("Certificate has no matching FQDN.\n");
                }

                sb.AppendFormat("Thumbprint: {0}\n", Thumbprint);

                // With a null or empty chain, the report ends after the thumbprint line and has no
                // "Validation Status" section.
                if (ChainStatus != null && ChainStatus.Length > 0)
                {
                    // This pre-scan ensures the header is only written when at least one entry
                    // will be listed. A chain of only NoError entries therefore adds nothing.
                    var foundStatus = false;

                    foreach (var status in ChainStatus)
                    {
                        if (IncludeInValidationStatus(status.Status))
                        {
                            foundStatus = true;
                            break;
                        }
                    }

                    if (foundStatus)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Validation Status:");

                        foreach (var status in ChainStatus)
                            if (IncludeInValidationStatus(status.Status))
                                sb.AppendFormat(". {0}\n", status.StatusInformation.Trim());
                    }
                }
                return sb.ToString();
            }

        }
        /// <summary>
        /// Same structure as ValidationStatus, but it leaves out the all-good summary, the
        /// matching-FQDN line and the thumbprint. A valid certificate with a key, a matching FQDN
        /// and no listable entries yields an empty string.
        /// </summary>
        public string ValidationStatusOnlyErrors
        {
            get
            {
                var sb = new StringBuilder();
                // There is no branch for valid with a private key, so that case writes no summary
                // line.
                if (ValidOrHasNoUnacceptableStatus && !HasPrivateKey)
                {
                    sb.AppendFormat("Certificate is Valid but has no Private Key.\n");
                }
                else if (!ValidOrHasNoUnacceptableStatus && HasPrivateKey)
                {
                    sb.AppendFormat("Certificate has Private Key but is not Valid.\n");
                }
                else if (!ValidOrHasNoUnacceptableStatus && !HasPrivateKey)
                {
                    sb.AppendFormat("Certificate has no Private Key and is not Valid.\n");
                }

                if (!MatchingFQDN)
                {
                    sb.AppendFormat("Certificate's has no matching FQDN.\n");
                }

                if (ChainStatus != null && ChainStatus.Length > 0)
                {
                    var foundStatus = false;

                    foreach (var status in ChainStatus)
                    {
                        if (IncludeInValidationStatus(status.Status))
                        {
                            foundStatus = true;
                            break;
                        }
                    }

                    if (foundStatus)
                    {
                        sb.AppendLine();
                        sb.AppendLine("Validation Status:");

                        foreach (var status in ChainStatus)
                            if (IncludeInValidationStatus(status.Status))
                                sb.AppendFormat(". {0}\n", status.StatusInformation.Trim());
                    }
                }
                return sb.ToString();
            }

        }


        /// <summary>
        /// Only NoError, NotTimeNested, NotValidForUsage, RevocationStatusUnknown,
        /// CtlNotValidForUsage and OfflineRevocation are tolerated. Every other named flag, and any
        /// value reaching default, is unacceptable. Changing an entry here changes CanBeUsed,
        /// ValidOrHasNoUnacceptableStatus and the summary lines of both reports.
        /// </summary>
        public bool AcceptableStatus(X509ChainStatusFlags flag)
        {
            switch (flag)
            {
                case X509ChainStatusFlags.NoError:
                    return true;
                case X509ChainStatusFlags.NotTimeValid:
                    return false;
                case X509ChainStatusFlags.NotTimeNested:
                    return true;
                case X509ChainStatusFlags.Revoked:
                    return false;
                case X509ChainStatusFlags.NotSignatureValid:
                    return false;
                case X509ChainStatusFlags.NotValidForUsage:
                    return true;
                case X509ChainStatusFlags.UntrustedRoot:
                    return false;
                case X509ChainStatusFlags.RevocationStatusUnknown:
                    return true;
                case X509ChainStatusFlags.Cyclic:
                    return false;
                case X509ChainStatusFlags.InvalidExtension:
                    return false;
                case X509ChainStatusFlags.InvalidPolicyConstraints:
                    return false;
                case X509ChainStatusFlags.InvalidBasicConstraints:
                    return false;
                case X509ChainStatusFlags.InvalidNameConstraints:
                    return false;
                case X509ChainStatusFlags.HasNotSupportedNameConstraint:
                    return false;
                case X509ChainStatusFlags.HasNotDefinedNameConstraint:
                    return false;
                case X509ChainStatusFlags.HasNotPermittedNameConstraint:
                    return false;
                case X509ChainStatusFlags.HasExcludedNameConstraint:
                    return false;
                case X509ChainStatusFlags.PartialChain:
                    return false;
                case X509ChainStatusFlags.CtlNotTimeValid:
                    return false;
                case X509ChainStatusFlags.CtlNotSignatureValid:
                    return false;
                case X509ChainStatusFlags.CtlNotValidForUsage:
                    return true;
                case X509ChainStatusFlags.OfflineRevocation:
                    return true;
                case X509ChainStatusFlags.NoIssuanceChainPolicy:
                    return false;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Every flag except NoError is listed, including the tolerated ones. For example, an
        /// OfflineRevocation entry shows up under "Validation Status" even when the certificate is
        /// reported as valid.
        /// </summary>
        public bool IncludeInValidationStatus(X509ChainStatusFlags flag)
        {
            switch (flag)
            {
                case X509ChainStatusFlags.NoError:
                    return false;
                case X509ChainStatusFlags.NotTimeValid:
                    return true;
                case X509ChainStatusFlags.NotTimeNested:
                    return true;
                case X509ChainStatusFlags.Revoked:
                    return true;
                case X509ChainStatusFlags.NotSignatureValid:
                    return true;
                case X509ChainStatusFlags.NotValidForUsage:
                    return true;
                case X509ChainStatusFlags.UntrustedRoot:
                    return true;
                case X509ChainStatusFlags.RevocationStatusUnknown:
                    return true;
                case X509ChainStatusFlags.Cyclic:
                    return true;
                case X509ChainStatusFlags.InvalidExtension:
                    return true;
                case X509ChainStatusFlags.InvalidPolicyConstraints:
                    return true;
                case X509ChainStatusFlags.InvalidBasicConstraints:
                    return true;
                case X509ChainStatusFlags.InvalidNameConstraints:
                    return true;
                case X509ChainStatusFlags.HasNotSupportedNameConstraint:
                    return true;
                case X509ChainStatusFlags.HasNotDefinedNameConstraint:
                    return true;
                case X509ChainStatusFlags.HasNotPermittedNameConstraint:
                    return true;
                case X509ChainStatusFlags.HasExcludedNameConstraint:
                    return true;
                case X509ChainStatusFlags.PartialChain:
                    return true;
                case X509ChainStatusFlags.CtlNotTimeValid:
                    return true;
                case X509ChainStatusFlags.CtlNotSignatureValid:
                    return true;
                case X509ChainStatusFlags.CtlNotValidForUsage:
                    return true;
                case X509ChainStatusFlags.OfflineRevocation:
                    return true;
                case X509ChainStatusFlags.NoIssuanceChainPolicy:
                    return true;
                default:
                    return true;
            }
        }
    }
}
