/*
 * Defines text commands for a REPL-style POS interface: each command carries a state path, its
 * text and a sequential ID, and reports its progress through Rx observables. ProcessProgress feeds
 * the streams; interim statuses go to a progress subject, while Fail or Success completes an
 * AsyncSubject that ends the combined Notify stream. Match decides whether incoming state and
 * command text belong to this command, and subclasses build fixed command strings or change how
 * state is matched. CheckLogEncode masks what follows sensitive keywords before a command is
 * logged.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class REPLCommand
    {
        private const String RootQBPOSState = "QBPOS";
        /// <summary>
        /// Shared by all instances and pre-incremented, so the first command gets ID 1.
        /// </summary>
        private static int _commandsCounter;

        private readonly String _replState;

        private readonly Subject<REPLCommandProgress> _progressNotify = new Subject<REPLCommandProgress>();

        private readonly AsyncSubject<REPLCommandProgress> _completeNotify = new AsyncSubject<REPLCommandProgress>();

        private readonly String _command;


        public REPLCommand(String replState, String command)
        {
            _replState = replState;
            _command = command ?? "";
            CommandID = ++_commandsCounter;
        }

        public int CommandID
        {
            get;
            private set;
        }

        public IObservable<REPLCommandProgress> Notify
        {
           get
           {
               // Subscribers see interim progress until the completion subject fires, then the
               // single final Fail or Success item. AsyncSubject replays that final item to
               // subscribers who arrive after completion.
               return _progressNotify.TakeUntil(_completeNotify).Merge(_completeNotify);
           }
        }

        public String Command
        {
            get
            {
                return _command;
            }
        }

        public String REPLState
        {
            get
            {
                return _replState;
            }
        }

        public bool ProgressHandled
        {
            get;
            set;
        }

        /// <summary>
        /// Once the first Fail or Success has been sent, later calls still return a progress
        /// object, but the completed AsyncSubject ignores them.
        /// </summary>
        public REPLCommandProgress ProcessProgress(CommandStatus status, String resultInfo)
        {
            var progressState = new REPLCommandProgress(this, status, resultInfo);
            if (status == CommandStatus.Fail || status == CommandStatus.Success)
            {
                _completeNotify.OnNext(progressState);
                _completeNotify.OnCompleted();
            }
            else
            {
                _progressNotify.OnNext(progressState);
            }
            return progressState;
        }

        protected virtual bool MatchCommandPart(String command)
        {
            // Surrounding whitespace and case are ignored, so " logout " matches "Logout".
            return String.Equals(Command.Trim(), command.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public virtual bool Match(String state, String command)
        {
            // The state matches if it equals REPLState, if this command has no state, or if the
            // caller's state is exactly "QBPOS". That last comparison is case-sensitive.
            return MatchCommandPart(command) && (REPLState == state || String.IsNullOrEmpty(REPLState) || String.Compare(state, RootQBPOSState) == 0);
        }

        private static String CheckEncode(String command, String match)
        {
            var pos = command.IndexOf(match);
            if (pos < 0) return null;
            pos += match.Length;
            // Takes the last of the three status markers. When none is found, or the one found
            // lies before the keyword's end, masking runs to the end of the string.
            var statusPos = new[] { " [%Completed%]", " [%Failed%]", " [%Progress%]" }.Max(m => command.LastIndexOf(m, StringComparison.Ordinal));
            if (statusPos < pos) statusPos = command.Length;
            // Every character after the matched keyword is replaced with 'X', except spaces and
            // quotes, up to a trailing status marker such as " [%Completed%]" if one exists. For example,
            // "Login?pwd>ab c" becomes "Login?pwd>XX X".
            return String.Concat(command.Select((chr, idx) => (idx < pos || idx >= statusPos || chr == ' ' || chr == '"') ? chr : 'X'));
        }


        /// <summary>
        /// Tries the keywords in order, and the first one found in the command decides the masking.
        /// A command containing none is returned as it is.
        /// </summary>
        public static String CheckLogEncode(String command)
        {
            String[] checkCommands = { "LoginToDatabase", "Login?pwd>", "Swipe?Card Swipe>", "EFTData?CardNum>", "SYS:TRACKDATA" };
            foreach (var chk in checkCommands)
            {
                String rc = CheckEncode(command, chk);
                if (rc != null) return rc;
            }
            return command;
        }

        public static bool FilterOutDebugCommand(string cmd)
        {
            return false;
        }

    }


    /// <summary>
    /// Matches on command text alone, whatever the current state.
    /// </summary>
    public class RootCommand : REPLCommand
    {
        public RootCommand(String command)
            : base("", command)
        {
        }

        public override bool Match(string state, string command)
        {
            return MatchCommandPart(command);
        }
    }

    public class ShowModalCommand : RootCommand
    {
        public ShowModalCommand(String args)
            : base("ShowModal " + args)
        {
        }
    }



    public class SaleStateCommand : REPLCommand
    {

        public const String SaleREPLState = @"QBPOS\Sale";

        public SaleStateCommand(String command)
            : base(@"QBPOS\Sale", command)
        {
        }

    }

    /// <summary>
    /// Marks its progress as handled from the start.
    /// </summary>
    public class ReportCommand : RootCommand
    {
        public ReportCommand(String command) : base(command)
        {
            ProgressHandled = true;
        }

    }


    /// <summary>
    /// Produces the text "Exit force" when forcing and "Exit" otherwise.
    /// </summary>
    public class ExitCommand : RootCommand
    {
        public ExitCommand(bool forceClose)
            : base(forceClose ? "Exit force" : "Exit")
        {
        }
    }

    public class LogoutCommand : RootCommand
    {
        public LogoutCommand()
            : base("Logout")
        {
        }
    }

    public class LogonCommand : RootCommand
    {
        public LogonCommand()
            : base("Logon")
        {
        }
    }


    public class CloseStateCommand : RootCommand
    {
        public CloseStateCommand()
            : base("Close")
        {
        }
    }

    public class FldSetCommand : REPLCommand
    {

        public String FieldName
        {
            get;
            private set;
        }

        public Object Value
        {
            get;
            private set;
        }

        public FldSetCommand(String replState, String fieldName, Object value)
            : base(replState, String.Format("set {0} {1}", fieldName, ConvertValueToString(value)))
        {
            FieldName = fieldName;
            Value = value;
        }

        /// <summary>
        /// Null becomes an empty string, and the command then ends in a space that MatchCommandPart
        /// trims. A DateTime uses the sortable yyyy-MM-ddTHH:mm:ss pattern, and any other value
        /// uses its ToString.
        /// </summary>
        public static String ConvertValueToString(Object value)
        {
            if (value == null) return "";
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("s");
            }
            return value.ToString();
        }
    }

    public class ItemFldSetCommand : REPLCommand
    {
        public String FieldName
        {
            get;
            set;
        }

        public String Value
        {
            get;
            set;
        }

        public int ItemNo
        {
            get;
            set;
        }

        /// <summary>
        /// The item position is formatted as is, giving "setitem 2 Qty 3" for position 2.
        /// </summary>
        public ItemFldSetCommand(String replState, int itemPos, String fieldName, String value)
            : base(replState, String.Format("setitem {0} {1} {2}", itemPos, fieldName, value))
        {
            ItemNo = itemPos;
            FieldName = fieldName;
            Value = value;
        }

    }

    public class AddItemCommand : REPLCommand
    {
        public String ItemID
        {
            get;
            set;
        }

        public AddItemCommand(String replState, String itemID)
            : base(replState, String.Format("additem {0}", itemID))
        {
            ItemID = itemID;
        }
    }

    /// <summary>
    /// Always bound to the sale state and sends "CardType &lt;tender&gt;".
    /// </summary>
    public class CreditTypeCommand : SaleStateCommand
    {
        public String Tender
        {
            get;
            set;
        }

        public CreditTypeCommand(String tender)
            : base(String.Format("CardType {0}", tender))
        {
            Tender = tender;
        }

    }
}
