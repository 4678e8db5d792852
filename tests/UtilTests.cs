/*
 * Tests Util's rounding by a type code and its three helpers that re-price a line from a cashier
 * entry. Each helper is run on a DataRowView and on a DataRow of the same one-line sale, and
 * dynamic dispatch picks the matching overload at run time.
 */
using System.Data;
using Xunit;
using static PromotionBusiness.Tests.Bill;

namespace PromotionBusiness.Tests
{
    public class UtilTests
    {
        [Theory]
        [InlineData(0, 2.345, 2.35)]
        [InlineData(1, 7.9, 7)]
        [InlineData(2, 7.5, 8)]
        [InlineData(3, 7.1, 8)]
        [InlineData(4, 12.31, 12.4)]
        [InlineData(5, 12.39, 12.3)]
        [InlineData(9, 1.234, 1.234)]
        public void ConvertDecimalRoundsByTheStoreRule(int type, double d, double expected)
        {
            // Attribute data cannot hold decimals, so values arrive as doubles and are cast. For
            // example, type 1 turns 7.9 into 7, type 3 turns 7.1 into 8, and type 9 leaves 1.234
            // unchanged.
            Assert.Equal((decimal)expected, Util.ConvertDecimal(type, (decimal)d));
        }

        // The same line is re-priced through the DataRowView overloads and through the DataRow ones.
        static dynamic Line(bool onRowView, decimal retailPrice, int quantity)
        {
            DataTable dt = Sale(("A", retailPrice));
            dt.Rows[0]["Quantity"] = quantity;
            // The view is cast to object so both branches share one type and the conditional
            // compiles. dynamic then sees the real type.
            return onRowView ? (object)dt.DefaultView[0] : dt.Rows[0];
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CashierEntriesRepriceTheLine(bool onRowView)
        {
            dynamic line = Line(onRowView, 50, 3);
            // An Amount of 100 over quantity 3 gives a unit price of 33.33, and Discount is 33.33
            // / 50, rounded to 0.67.
            Util.CalByAmount(line, 100m, 2, 0);
            Assert.Equal(33.33m, line["RetailPriceUP"]);
            Assert.Equal(0.67m, line["Discount"]);

            line = Line(onRowView, 50, 3);
            // 0.8 × 50 = 40 per unit, and 40 × 3 = 120.
            Util.CalByDiscount(line, 0.8m, 2, 0);
            Assert.Equal(40m, line["RetailPriceUP"]);
            Assert.Equal(120m, line["Amount"]);

            line = Line(onRowView, 50, 3);
            // A unit price of 40 gives 40 × 3 = 120 for Amount and 40 / 50 = 0.8 for Discount.
            Util.CalByDiscountPrice(line, 40m, 2, 0);
            Assert.Equal(120m, line["Amount"]);
            Assert.Equal(0.8m, line["Discount"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ZeroQuantityOrPriceGivesZeroInsteadOfDividing(bool onRowView)
        {
            dynamic line = Line(onRowView, 50, 0);
            // With quantity 0 the unit price would divide by zero, so price and Discount are
            // expected to come out 0.
            Util.CalByAmount(line, 100m, 2, 0);
            Assert.Equal(0m, line["RetailPriceUP"]);
            Assert.Equal(0m, line["Discount"]);

            line = Line(onRowView, 0, 3);
            Util.CalByDiscount(line, 0.8m, 2, 0);
            Assert.Equal(0m, line["RetailPriceUP"]);
            Assert.Equal(0m, line["Amount"]);

            line = Line(onRowView, 0, 3);
            // Amount still follows 40 × 3 = 120, but a retail price of 0 leaves Discount at 0.
            Util.CalByDiscountPrice(line, 40m, 2, 0);
            Assert.Equal(120m, line["Amount"]);
            Assert.Equal(0m, line["Discount"]);
        }
    }
}
