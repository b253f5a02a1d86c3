/*
 * Tests the token helpers. TokenCreator gives a Bearer token to consumer keys it permits, reuses
 * it until SignOut, and refuses other keys with an AggregateException. OauthTokenCreator reads and
 * deletes a signed-in session held by AuthorizationClient, and the test shows the E2E and QA
 * environments share the same pre-production slot.
 */
using System;
using System.Reactive.Linq;
using Intuit.LORVIVIO.OAuthHelper;
using Intuit.Spc.Authorization;
using Xunit;

namespace UnitTests.OAuthHelper
{
    public class TokenCreatorTests
    {
        [Fact]
        public void PermittedConsumerGetsATokenUntilSignOut()
        {
            // A permitted key; the second call returns the same token, showing it is kept.
            var creator = new TokenCreator { ConusmerKey = "qbpos-drt-tool", Environment = "QA" };

            var token = creator.GetOAuthToken();
            Assert.StartsWith("Bearer ", token);
            Assert.Equal(token, creator.GetOAuthToken());

            // After SignOut a new, different token is issued.
            creator.SignOut();
            var again = creator.GetOAuthToken();
            Assert.StartsWith("Bearer ", again);
            Assert.NotEqual(token, again);
        }

        [Fact]
        public void OtherConsumersAreRefused()
        {
            var creator = new TokenCreator { ConusmerKey = "SOME-OTHER-TOOL", Environment = "Prod" };

            // The refusal arrives wrapped in an AggregateException, and the inner message gives
            // the reason.
            var error = Assert.Throws<AggregateException>(() => creator.GetOAuthToken());
            Assert.Equal("You are not a permitted consumer to use this class", error.InnerException.Message);
        }

        [Fact]
        public void SignOutBeforeAnyTokenDoesNothing()
        {
            // The test passes when SignOut throws nothing while no token exists yet.
            new TokenCreator { ConusmerKey = "QBPOS-MTL-TOOL", Environment = "Perf" }.SignOut();
        }

        /// <summary>
        /// The key string has 19 characters; only its first 16 are used, so the trailing XYZ has no
        /// effect on the result.
        /// </summary>
        [Fact]
        public void EncryptsWithAes128CbcKeyedByTheFirst16Bytes()
        {
            // openssl enc -aes-128-cbc -K hex("0123456789abcdef") -iv hex("0123456789abcdef") | base64
            Assert.Equal("xgYwlPFBDXIxyHNyH29b1rRUNAs5slorLT/M3XseIzk=",
                new TokenCreator().GetEncryptedString("pay 12.50 to shop", "0123456789abcdefXYZ"));
        }
    }

    public class OauthTokenCreatorTests
    {
        // The slot OauthTokenCreator uses with no user, company or realm set, for the pre-production sign-in.
        private static AuthorizationClient PreprodSlot()
        {
            // Opens the machine-wide store for the pre-production environment.
            return new AuthorizationClient(DataStorageScope.Machine, IdentityEnvironment.Preprod, "app", "<OFFERING_ID>", "---");
        }

        [Fact]
        public void ReadsTheSignedInSessionAndDeletesItForItsEnvironment()
        {
            PreprodSlot().SignInWithClientCredentialsAsync().Wait();
            var creator = new OauthTokenCreator { Environment = "E2E" };
            // Replay, together with Connect, keeps values pushed before the First call below.
            var expired = creator.WhenTokenExpired.Replay();
            expired.Connect();

            Assert.True(creator.IsUserSignedForPayments());
            Assert.StartsWith("Bearer ", creator.GetOAuthToken());
            // A live session reports the token as not expired.
            Assert.False(expired.First());

            new OauthTokenCreator { Environment = "QA" }.DeleteAuthSessionData().Wait();
            Assert.Equal(AuthorizationState.SignedOut, PreprodSlot().CheckAuthorizationAsync().Result.AuthorizationState);
            // Once the session is gone, the token is an empty string rather than an exception.
            Assert.Equal("", creator.GetOAuthToken());
        }
    }
}
