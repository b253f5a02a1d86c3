/*
 * Turns a cost and price into margin and markup percentages, and converts between decimal and
 * double through their current-culture text.
 */
namespace Intuit.LORVIVIO.BusinessLogic
{
    public class TTaxCalculator
    {
        public TTaxCalculator()
        {

        }


        /// <summary>
        /// Cost 60 and price 100 give 40; a price of 0 gives 0.
        /// </summary>
        public decimal PrcCst2MrgP(decimal cost, decimal price)
        {
            decimal result = 0;
            if (price != 0)
            {
                result = (100 * (1 - (cost / price)));
            }
            return result;
        }


        /// <summary>
        /// Cost 60 and price 90 give 50; a cost of 0 gives 0.
        /// </summary>
        public decimal PrcCst2MupP(decimal cost, decimal price)
        {
            decimal result = 0;
            if (cost != 0)
            {
                result = 100 * ((price / cost) - 1);
            }
            return result;
        }
    }


    public static class ExtensionsMethods
    {
        public static double ToDouble(this decimal input)
        {
            return double.Parse(input.ToString());
        }

        public static decimal ToDecimal(this double input)
        {
            return decimal.Parse(input.ToString());
        }
    }
}
