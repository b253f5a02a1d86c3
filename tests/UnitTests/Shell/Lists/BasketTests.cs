using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Intuit.LORVIVIO.QBPOSInterop;
using QBPOS;
using QBPOSShell.ViewModel;
using QBPOSShell.ViewModel.Basket;
using Xunit;

namespace UnitTests.Shell.Lists
{
    /// <summary>
    /// A basket checked out into a receipt: the receipt's screen sends the basket's items to the
    /// engine in one additem, and the engine (its stand-in) puts them into the receipt. The items
    /// stand in the basket as the item list adds them, whose reading of the item needs the engine.
    /// </summary>
    public class BasketTests
    {
        [Fact]
        public void CheckedOutItemsBecomeTheReceiptsLinesWithTheirQuantityAndPrice()
        {
            var basket = new BasketData(new BasketTargetMessage(BasketTarget.Receipt, 0, false, "QBPrc1"), null, null);
            var items = (List<BasketItem>)typeof(BasketData).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(basket);
            items.Add(new BasketItem { ItemSID = 7, Qty = 2, Money = 3.5 });
            items.Add(new BasketItem { ItemSID = 8, Qty = 1, Money = 4 });
            XElement open;
            QBPOSService19.Documents.TryRemove("receipt", out open);

            var engine = new QBPOSService19();
            var command = new AddItemCommand(SaleVM.SaleREPLState, basket.CommandString);
            engine.REPLCommand(command.REPLState + ">" + command.Command);

            var lines = XElement.Parse(engine.RESTQuery("receipt/current")).Element("ItemList").Elements().ToList();
            Assert.Equal(new[] { "7", "8" }, lines.Select(line => (string)line.Element("ItemSID")));
            Assert.Equal(new[] { "2", "1" }, lines.Select(line => (string)line.Element("Qty")));
            Assert.Equal(new[] { "3.5", "4" }, lines.Select(line => (string)line.Element("InvcItemPrc")));
        }
    }
}
