/*
 * Feeds engine notifications of the form state>command [%status%] info through CommandParser and
 * checks the state, command, status and result text it yields. Parsed notifications are then given
 * to REPLCommand objects to check which states they match and which progress sequence they publish
 * on Notify. The last test checks that CheckLogEncode masks passwords and database login values
 * before they are logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Xunit;

namespace UnitTests.QBPOSInterop
{
    /// <summary>
    /// REPL command progress as POSService derives it: a notification is parsed by CommandParser
    /// and handed to the tracked REPLCommand it matches.
    /// </summary>
    public class ReplNotificationTests
    {
        static CommandParser Parse(string notification)
        {
            // A new parser for each notification, so no parsed field carries over; the helper
            // fails the test when parsing fails.
            var parser = new CommandParser();
            Assert.True(parser.Parse(notification));
            return parser;
        }

        [Fact]
        public void ProgressThenSuccessCompleteTheCommand()
        {
            var command = new SaleStateCommand("set Qty 2");
            var seen = new List<REPLCommandProgress>();
            command.Notify.Subscribe(p => seen.Add(p));

            // The progress arrives from the Sale state and the completion from the root state, and
            // the command accepts both.
            foreach (var notification in new[] { @"QBPOS\Sale>set Qty 2 [%Progress%] Saving", @"QBPOS>set Qty 2 [%Completed%] " })
            {
                var parsed = Parse(notification);
                Assert.True(command.Match(parsed.State, parsed.Command));
                command.ProcessProgress(parsed.Status, parsed.ResultInfo);
            }
            // This arrives after Completed and is not published, so the sequence ends at Success.
            command.ProcessProgress(CommandStatus.Progress, "late");

            Assert.Equal(new[] { CommandStatus.Progress, CommandStatus.Success }, seen.Select(p => p.Status).ToArray());
            Assert.Equal("Saving", seen[0].ResultInfo);
        }

        [Fact]
        public void FailureCarriesItsMessage()
        {
            // Failed maps to CommandStatus.Fail, and the text after the marker becomes ResultInfo.
            var parsed = Parse("QBPOS>IsEMVPinpadConnected [%Failed%] No PIN pad is connected");
            Assert.Equal(CommandStatus.Fail, parsed.Status);
            Assert.Equal("No PIN pad is connected", parsed.ResultInfo);
        }

        [Fact]
        public void RichResultKeepsLineBreaksAndDropsTags()
        {
            // A #: prefix marks rich text: br becomes a newline, other tags are dropped, and a
            // trailing br adds no final newline.
            Assert.Equal("Line one\nLine two", Parse("QBPOS>save [%Completed%] #:<b>Line one</b><br/>Line two").ResultInfo);
            Assert.Equal("Line one\nLine two", Parse("QBPOS>save [%Completed%] #:Line one<br/>Line two<br/>").ResultInfo);
        }

        [Theory]
        [InlineData("QBPOS>save [%Unknown%] x")]
        [InlineData("QBPOS>save[%Completed%]")]
        [InlineData("no state marker")]
        public void MalformedNotificationsAreRejected(string notification)
        {
            // Each is rejected: a status other than Progress, Completed or Failed, a marker
            // without spaces around it, and text with no state before >.
            Assert.False(new CommandParser().Parse(notification));
        }

        [Fact]
        public void StateCommandsMatchOwnOrRootStateRootCommandsAnyState()
        {
            var sale = new SaleStateCommand("save");
            // Matching ignores case and trailing blanks in the command; a state command accepts
            // its own state or the root state, but not another state.
            Assert.True(sale.Match(@"QBPOS\Sale", "SAVE "));
            Assert.True(sale.Match("QBPOS", "save"));
            Assert.False(sale.Match(@"QBPOS\Voucher", "save"));
            Assert.True(new RootCommand("UIActivate").Match(@"QBPOS\Voucher", "UIActivate"));
        }

        [Fact]
        public void PasswordsAndCardDataAreMaskedInLogs()
        {
            // Each masked character becomes one X, so the secret's length still shows: four for
            // abcd, two for each quoted login argument.
            Assert.Equal(@"QBPOS\LoggedOut\Login?pwd>XXXX", REPLCommand.CheckLogEncode(@"QBPOS\LoggedOut\Login?pwd>abcd"));
            Assert.Equal("LoginToDatabase \"XX\" \"XX\"", REPLCommand.CheckLogEncode("LoginToDatabase \"ab\" \"cd\""));
            // Masking runs up to the space before the status marker, so a [% inside the password
            // is masked too and its six characters become six X.
            Assert.Equal(@"QBPOS\LoggedOut\Login?pwd>XXXXXX [%Completed%] ", REPLCommand.CheckLogEncode(@"QBPOS\LoggedOut\Login?pwd>ab[%cd [%Completed%] "));
        }
    }
}
