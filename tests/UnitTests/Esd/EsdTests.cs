/*
 * Checks the argument validators and the resource-location helpers. Each validator throws a
 * specific exception type on bad input and returns quietly otherwise. The location helpers make
 * relative paths absolute against the executable's folder and leave rooted paths as they are.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Intuit.LORVIVIO.Esd;
using Xunit;

namespace UnitTests.Esd
{
    public class EsdTests
    {
        private enum Mode { Off, On }

        [Fact]
        public void ParamValidatorRules()
        {
            Assert.Throws<ArgumentNullException>(() => ParamValidator.CheckIsNotNullOrEmptyString(null, "x"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ParamValidator.CheckIsNotNullOrEmptyString("", "x"));
            // Whitespace counts as non-empty.
            ParamValidator.CheckIsNotNullOrEmptyString(" ", "x");
            Assert.Throws<ArgumentNullException>(() => ParamValidator.CheckIsNotNull((int?)null, "x"));
            // The comparison is strict: 5 against 5 fails and 6 passes.
            Assert.Throws<ArgumentOutOfRangeException>(() => ParamValidator.CheckIsGreaterThan(5, 5, "x"));
            ParamValidator.CheckIsGreaterThan(6, 5, "x");
            Assert.Throws<InvalidEnumArgumentException>(() => ParamValidator.CheckIsValidEnum((Mode)7, "x"));
            ParamValidator.CheckIsValidEnum(Mode.On, "x");
            ParamValidator.CheckIsGuidFormatB("{0C16F8B0-59D2-4A09-A024-61278E88A349}", "x");
            // Format B requires braces, so the bare GUID fails. An unparseable GUID also fails,
            // with the parse error wrapped as its inner exception.
            Assert.Throws<FormatException>(() => ParamValidator.CheckIsGuidFormatB("0C16F8B0-59D2-4A09-A024-61278E88A349", "x"));
            var ex = Assert.Throws<FormatException>(() => ParamValidator.CheckIsGuidFormatB("{not-a-guid}", "x"));
            Assert.IsType<FormatException>(ex.InnerException);
        }

        [Fact]
        public void ResourceLocationsAreQualifiedAgainstTheProgramFolder()
        {
            string folder = Path.GetDirectoryName(Application.ExecutablePath);
            // A resource string keeps its @ prefix, has its DLL path qualified, and has its id
            // turned negative: 105 becomes -105.
            Assert.Equal("@" + Path.Combine(folder, "icons.dll") + ",-105", ResourceManager.QualifyLocation("@icons.dll,105"));
            Assert.Equal(Path.Combine(folder, "img", "a.png"), ResourceManager.QualifyLocation(Path.Combine("img", "a.png")));
            string rooted = Path.Combine(Path.GetTempPath(), "a.png");
            Assert.Equal(rooted, ResourceManager.QualifyLocation(rooted));
            Assert.Equal("@lib.dll,-7", ResourceManager.CreateWin32ResourceLocation("lib.dll", 7));
        }
    }
}
