/*
 * Checks the AlgoFoundation performance settings offered to the host and the fixed values of the
 * certificate-type and signature-algorithm constants.
 */
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using AlgoFoundation;
using AlbeRo.Viper.DriverInterface;
using Xunit;

namespace Tests
{
    public class FoundationTests
    {
        [Fact]
        public void PerformanceTimesStartAt0Point1AndAreEditableSettings()
        {
            var performance = new AlgoPerformance();
            // Collects, by reflection, each property marked Configurable with VisibleAndEditable
            // access, keyed by name with its value on a fresh instance.
            var settings = typeof(AlgoPerformance).GetProperties()
                .Where(p => p.GetCustomAttribute<ConfigurableAttribute>()?.Access == ConfigurationAccess.VisibleAndEditable)
                .ToDictionary(p => p.Name, p => p.GetValue(performance));
            Assert.Equal(new[] { "EraseTime", "BlankCheckTime", "ProgrammingTime", "VerifyTime", "OverheadTime" }, settings.Keys);
            Assert.All(settings.Values, value => Assert.Equal(0.1, value));
        }

        [Fact]
        public void ConstantsKeepTheirStoredValuesAndNameTheirAlgorithms()
        {
            Assert.Equal(new[] { 0, 1, 2 }, new[] { UpdateCertificateType.INVALID, UpdateCertificateType.X509, UpdateCertificateType.WISUN });
            // Each SignatureAlgo constant is an OID string; the framework's Oid class maps it to
            // the friendly name expected here.
            Assert.Equal(new[] { "sha256ECDSA", "sha384ECDSA", "sha1RSA", "sha256RSA" },
                new[] { SignatureAlgo.SHA256_ECDSA, SignatureAlgo.SHA384_ECDSA, SignatureAlgo.SHA1_RSA, SignatureAlgo.SHA256_RSA }
                    .Select(oid => new Oid(oid).FriendlyName));
        }
    }
}
