/*
 * Parses engine state notifications with StateParser: a path up to >, whose last segment may be an
 * input with ?, a key, choices and options, followed by free text. The last two tests build the
 * InputEventArgs POSService raises for an input and check what the logon view model sends back and
 * what it shows.
 */
using System.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using Xunit;

namespace UnitTests.QBPOSInterop
{
    /// <summary>
    /// State and input notifications of the engine, parsed as POSService does.
    /// </summary>
    public class StateParserTests
    {
        [Fact]
        public void LoginInputIsAnInputOfTheLoggedOutState()
        {
            var parser = new StateParser();
            // The segment before ? is the input name and the path before it is its state; with
            // nothing after ?, the key is empty.
            Assert.True(parser.Parse(@"QBPOS\LoggedOut\Login?>"));
            Assert.True(parser.IsInput);
            Assert.Equal(@"QBPOS\LoggedOut", parser.InputState);
            Assert.Equal("Login", parser.InputName);
            Assert.Equal("", parser.InputKeyName);
        }

        [Fact]
        public void MessageInputHasKeyChoicesDefaultButtonAndText()
        {
            var parser = new StateParser();
            // After ? come the key, its choices in parentheses and options separated by &; the
            // text after > is the default value.
            Assert.True(parser.Parse(@"QBPOS\Sale\QBMessage?Answer(Yes,No)&DefaultButton=No>Print the receipt?"));
            Assert.Equal("QBMessage", parser.InputName);
            Assert.Equal("Answer", parser.InputKeyName);
            Assert.Equal("Yes,No", parser.InputChoices);
            Assert.Equal("No", parser.DefaultButton);
            Assert.Equal("Print the receipt?", parser.DefaultValue);
        }

        [Theory]
        [InlineData(@"QBPOS\Disconnect>", @"QBPOS\Disconnect", "")]
        [InlineData(@"QBPOS\LoggedOut>Invalid user name or password", @"QBPOS\LoggedOut", "Invalid user name or password")]
        public void PlainStatesAreNoInput(string notification, string state, string text)
        {
            var parser = new StateParser();
            // An input is parsed first on the same parser, so the asserts below show that a plain
            // state clears the input fields it left.
            parser.Parse(@"QBPOS\WelcomeForm\WelcomeForm?OK>");
            Assert.True(parser.Parse(notification));
            Assert.False(parser.IsInput);
            Assert.Equal(state, parser.State);
            // A plain state carries its text after >, which may be empty, as DefaultValue.
            Assert.Equal(text, parser.DefaultValue);
            Assert.Equal("", parser.InputName);
        }

        [Fact]
        public void InputAnswerGoesBackUnderTheInputsStateAndName()
        {
            var args = new InputEventArgs(@"QBPOS\LoggedOut\Login?", @"QBPOS\LoggedOut", "Login", "", "", "", "", null);
            // With no key, ReplStateNoKey returns the input state string passed first, unchanged.
            Assert.Equal(@"QBPOS\LoggedOut\Login?", args.ReplStateNoKey());
            var logon = new LogonVM(null) { UserName = "SysAdmin", Password = "" };
            // The logon answer names its parameters user and then pwd, in that order.
            Assert.Equal(new[] { "user", "pwd" }, logon.Parameters().Select(p => p.Item1).ToArray());
        }

        [Fact]
        public void FailedLogonShowsTheEnginesReason()
        {
            // After QBPOS\LoggedOut>Invalid user name or password, POSService gives the next input that text.
            var args = new InputEventArgs(@"QBPOS\LoggedOut\Login?", @"QBPOS\LoggedOut", "Login", "", "", "", "", "Invalid user name or password");
            // The last constructor argument carries the engine's text, which the view model shows
            // as ErrorText.
            Assert.Equal("Invalid user name or password", new LogonVM(null) { Args = args }.ErrorText);
        }
    }
}
