/*
 * Shows each new Message briefly, then hides the control, driven by one Rx subject fed with
 * trimmed text by the Message property. Successive messages alternate between text1 and text2 and
 * between the visual states First and Second. After 1.5 s with no new message the control goes to
 * the Off state; after 2.5 s it collapses and pushes null into the subject. Every subscription
 * runs on the dispatcher.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    public partial class StatusMessage : UserControl
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
              "Message",
              typeof(string),
              typeof(StatusMessage),
              new FrameworkPropertyMetadata(OnMessageChanged));
        readonly Subject<string> _messages = new Subject<string>();

        public StatusMessage()
        {
            InitializeComponent();

            // The null pushed after collapsing breaks the DistinctUntilChanged run, so "A", null,
            // "A" shows "A" twice; nulls are only filtered after that check.
            var newMessages = _messages.DistinctUntilChanged().Where(msg => msg != null);
            // The index counts only messages that got through the filters: message 0 goes to text1
            // with state First, message 1 to text2 with Second, message 2 back to text1.
            newMessages
                .Select((msg, id) => new { msg, state = id % 2 == 0 ? "First" : "Second", txt = (id %2 == 0) ? text1 : text2 } )
                .ObserveOnDispatcher()
                .Subscribe(msgState => ProcessMsg(msgState.msg, msgState.state, msgState.txt));

            // Throttle fires only once 1.5 s pass without a further message, so a burst of
            // messages resets the timer each time.
            _messages
                .Where(msg => msg != null)
                .Throttle(TimeSpan.FromSeconds(1.5))
                .ObserveOnDispatcher()
                .Subscribe(_ => VisualStateManager.GoToState(this, "Off", true));

            _messages
                .Where(msg => msg != null)
                .Throttle(TimeSpan.FromSeconds(2.5))
                .ObserveOnDispatcher()
                .Subscribe(_ =>
                {
                    Visibility = Visibility.Collapsed;
                    _messages.OnNext(null);
                });
        }

        private void ProcessMsg(string msg, string state, TextBlock txt)
        {
            Visibility = Visibility.Visible;
            txt.Text = msg;
            VisualStateManager.GoToState(this, state, true);
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        private static void OnMessageChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var view = (StatusMessage)source;
            var newMessage = (string)e.NewValue;
            // Trimming before the subject means messages that differ only in outer spaces count as
            // duplicates.
            view._messages.OnNext(newMessage == null ? null : newMessage.Trim());
        }
    }
}
