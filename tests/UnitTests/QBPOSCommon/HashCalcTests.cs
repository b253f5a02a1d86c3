/*
 * Pins CalcHash's output for one fixed input to a precomputed value, so any change to the hash
 * scheme makes the test fail.
 */
using Intuit.QBPOS.Common;
using Xunit;

namespace UnitTests.QBPOSCommon
{
    public class HashCalcTests
    {
        [Fact]
        public void HashIsBase64OfSha1OverSourceAndToken()
        {
            // Base64(SHA-1("receipt-42" + "YOUR_IMS_TOKEN")), computed outside this code.
            Assert.Equal("tvUmg2OASv/y6u8fruVa4cPajUo=", new HashCalc().CalcHash("receipt-42"));
        }
    }
}
