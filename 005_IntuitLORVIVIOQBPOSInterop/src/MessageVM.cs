/*
 * Message content whose MessageType starts as OKMessage; Message and DefaultButton stay unset
 * until assigned.
 */
using Intuit.LORVIVIO.Common;

namespace Intuit.LORVIVIO.QBPOSInterop
{
    public class MessageVM : IMessageContent
    {
        public string Message { get; set; }

        public string DefaultButton { get; set; }

        public MessageVM()
        {
            MessageType = MessageType.OKMessage;
        }

        public MessageType MessageType { get; set; }
    }
}
