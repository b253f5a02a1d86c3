/*
 * Wraps an assembly the way the add-on manager does and reads the certificate state it displays,
 * once for the unsigned test assembly and once for a signed library assembly.
 */
using System.IO;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using QBPOSShell.View.AssemblyManager;
using QBPOSShell.ViewModel;
using Xunit;

namespace UnitTests.Shell.Addons
{
    /// <summary>
    /// The certificate state the add-on manager shows for an add-on's file.
    /// </summary>
    public class AddonCertificateTests
    {
        static InternalAssembly Addon(System.Reflection.Assembly assembly)
        {
            // The add-on's directory is the folder that holds the assembly's file.
            return new InternalAssembly { Assembly = new AddonAssembly(assembly, Path.GetDirectoryName(assembly.Location)) };
        }

        [Fact]
        public void AFileWithoutASignatureHasNoCertificate()
        {
            Assert.Equal(CertificateState.CsNoCert, Addon(typeof(AddonCertificateTests).Assembly).AddonCertificateState);
        }

        [Fact]
        public void ASignedFileHasItsCertificateChecked()
        {
            // Any state except CsNoCert passes, so the test checks only that a signature is found,
            // not the outcome of checking it.
            Assert.NotEqual(CertificateState.CsNoCert, Addon(typeof(Microsoft.Web.WebView2.Core.CoreWebView2).Assembly).AddonCertificateState);
        }
    }
}
