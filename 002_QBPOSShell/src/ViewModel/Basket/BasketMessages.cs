namespace QBPOSShell.ViewModel.Basket
{
    /// <summary>
    /// Which basket a document screen collects into: its target, the held document (0 for a new
    /// one), whether items are costed (voucher) or priced, and the price or cost field to read.
    /// </summary>
    public class BasketTargetMessage
    {
        public BasketTargetMessage(BasketTarget target, long refSID, bool isCost, string context)
        {
            Target = target;
            RefSID = refSID;
            IsCost = isCost;
            Context = context;
        }

        public BasketTarget Target { get; private set; }
        public long RefSID { get; set; }
        public bool IsCost { get; private set; }
        public string Context { get; private set; }
    }

    /// <summary>A basket changed: IsModify for a quantity or money edit, otherwise items came or went.</summary>
    public class BasketChangeMessage
    {
        public BasketChangeMessage(bool isModify) { IsModify = isModify; }
        public bool IsModify { get; private set; }
    }

    /// <summary>A basket checked out: its items wait for the document screen it goes to.</summary>
    public class CheckoutMessage
    {
        public CheckoutMessage(BasketData data) { Data = data; }
        public BasketData Data { get; private set; }
    }
}
