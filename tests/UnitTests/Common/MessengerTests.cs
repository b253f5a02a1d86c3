/*
 * Tests the static Messenger, which sends a message to its type's subscribers and holds messages
 * for later retrieval. Because the state is static and shared, these tests use private message
 * types so that no other code sees their messages.
 */
using System;
using System.Collections.Generic;
using Intuit.LORVIVIO.Common;
using Xunit;

namespace UnitTests.Common
{
    public class MessengerTests
    {
        private class PingMessage { public int N; }
        private class OtherMessage { }
        private class HeldMessage { public string Name; }

        [Fact]
        public void MessageReachesOnlySubscribersOfItsType()
        {
            var pings = new List<int>();
            var others = 0;
            // Disposing the subscriptions ends delivery, so message 3 reaches nobody.
            using (Messenger.WhenMessage<PingMessage>().Subscribe(x => pings.Add(x.N)))
            using (Messenger.WhenMessage<OtherMessage>().Subscribe(_ => others++))
            {
                Messenger.SendMessage(new PingMessage { N = 1 });
                Messenger.SendMessage(new PingMessage { N = 2 });
            }
            Messenger.SendMessage(new PingMessage { N = 3 });

            Assert.Equal(new[] { 1, 2 }, pings);
            // Subscribers of another type get nothing.
            Assert.Equal(0, others);
        }

        [Fact]
        public void HeldMessageIsRetrievedOnceAndTheLatestWins()
        {
            Messenger.HoldMessage(new HeldMessage { Name = "first" });
            // Holding a second message replaces the first.
            Messenger.HoldMessage(new HeldMessage { Name = "second" });

            Assert.Equal("second", Messenger.RetrieveMessage<HeldMessage>().Name);
            // Retrieving removes the held message, so a second retrieval gives null.
            Assert.Null(Messenger.RetrieveMessage<HeldMessage>());
        }
    }
}
