/*
 * xUnit tests that run small sales through PromotionBusiness and check the re-priced columns line
 * by line. Each test builds a fresh promotion DataSet with Bill's helpers and adds condition and
 * content rows for one or two promotions. It then calls Promo through Bill, or PromoBySPromoID
 * directly, and asserts RetailPriceUP, Amount, Discount and lSale. lSale is expected to hold "促销"
 * on lines a promotion changed and to stay empty elsewhere. The ConditionMode and PromotionMode
 * strings on the content rows choose the rule under test and are used as they stand.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;
using static PromotionBusiness.Tests.Bill;

namespace PromotionBusiness.Tests
{
    public class PromotionBusinessTests
    {
        [Fact]
        public void NumDiscountGivesTheNthLineTheHighestTierItReaches()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "A", "数量", "折扣", 1, 0.9m);
            Content(ds, "P1", "A", "数量", "折扣", 2, 0.8m);
            // The first A reaches tier 1 and gets 0.9, so 10 becomes 9. The second A reaches tier
            // 2 and gets 0.8, so 10 becomes 8. C matches no condition and keeps 10 and Discount 1.
            DataTable dt = Promo(Sale(("A", 10), ("A", 10), ("C", 10)), ds, out _, "P1");

            Assert.Equal(new[] { 9m, 8m, 10m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 9m, 8m, 10m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { 0.9m, 0.8m, 1m }, Column<decimal>(dt, "Discount"));
            Assert.Equal(new[] { "促销", "促销", "" }, Column<string>(dt, "lSale"));
        }

        [Fact]
        public void NumSetDiscountDiscountsTheGoodsOfACompleteSet()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A", 1);
            Condition(ds, "P1", "B", 2);
            Content(ds, "P1", "A", "数量", "套件折扣", 1, 0.8m, 1);
            Content(ds, "P1", "B", "数量", "套件折扣", 1, 0.8m, 2);
            // A in group 1 and B in group 2 together complete the set, so both get 0.8: 10 becomes
            // 8 and 20 becomes 16.
            DataTable dt = Promo(Sale(("A", 10), ("B", 20), ("C", 10)), ds, out _, "P1");

            Assert.Equal(new[] { 8m, 16m, 10m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 0.8m, 0.8m, 1m }, Column<decimal>(dt, "Discount"));
            Assert.Equal(new[] { "促销", "促销", "" }, Column<string>(dt, "lSale"));
        }

        [Fact]
        public void NumSetPriceSplitsTheSetPriceAndTheLastLineTakesTheRest()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "A", "数量", "套件价格", 3, 100);
            DataTable dt = Promo(Sale(("A", 50), ("A", 50), ("A", 50)), ds, out _, "P1");

            // The set price of 100 is split over three lines: 100 / 3 rounds to 33.33, and the
            // last line takes 100 − 66.66 = 33.34, so the set sums exactly. Discount is 33.33 /
            // 50, rounded to 0.67.
            Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 33.33m, 33.33m, 33.34m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { 0.67m, 0.67m, 0.67m }, Column<decimal>(dt, "Discount"));

            // Below the top tier, each sale line counts once, however many tiers the content has.
            Content(ds, "P1", "A", "数量", "套件价格", 2, 15);
            dt = Promo(Sale(("A", 10), ("A", 10)), ds, out _, "P1");
            // Two lines reach only the two-unit tier, so each line is priced 15 / 2 = 7.5.
            Assert.Equal(new[] { 7.5m, 7.5m }, Column<decimal>(dt, "RetailPriceUP"));
        }

        [Fact]
        public void NumReducePriceCarriesWhatALineCannotTakeToTheNext()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "A", "数量", "降价", 1, 10);
            DataTable dt = Promo(Sale(("A", 6), ("A", 8)), ds, out _, "P1");

            // The cut of 10 can take only 6 from the first line before it reaches 0. The other 4
            // comes off the second line: 8 − 4 = 4.
            Assert.Equal(new[] { 0m, 4m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 0m, 4m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { "促销", "促销" }, Column<string>(dt, "lSale"));
        }

        [Theory]
        [InlineData("套件折扣", 0.8, "B")]
        [InlineData("套件价格", 8, "B")]
        [InlineData("套件折扣", 0.8, "整单")]
        public void SetWithItsFirstGroupMissingGetsNoPromotion(string promotionMode, double sPromoValue, string secondGroupCondition)
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A", 1);
            Condition(ds, "P1", secondGroupCondition, 2);
            Content(ds, "P1", "A", "数量", promotionMode, 1, (decimal)sPromoValue, 1);
            Content(ds, "P1", "B", "数量", promotionMode, 1, (decimal)sPromoValue, 2);
            // The sale has B but no A, so group 1 is absent. The set fails whatever group 2's
            // condition is, including "整单", and both lines stay untouched.
            DataTable dt = Promo(Sale(("B", 10), ("C", 10)), ds, out _, "P1");

            Assert.Equal(new[] { 10m, 10m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { "", "" }, Column<string>(dt, "lSale"));
        }

        [Fact]
        public void AmountPriceGivesTheContentGoodsThePriceOfTheTierReached()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "B", "金额", "价格", 20, 2);
            Content(ds, "P1", "B", "金额", "价格", 50, 1);
            // Condition goods A spends 30, which reaches the 20 tier but not the 50 tier. The
            // content goods B is priced 2, so its Discount is 2 / 5 = 0.4. A itself is not marked.
            DataTable dt = Promo(Sale(("A", 30), ("B", 5)), ds, out _, "P1");

            Assert.Equal(new[] { 30m, 2m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 30m, 2m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { 1m, 0.4m }, Column<decimal>(dt, "Discount"));
            Assert.Equal(new[] { "", "促销" }, Column<string>(dt, "lSale"));
        }

        [Fact]
        public void AmountReducePriceTakesTheCutOffTheContentGoods()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "B", "金额", "降价", 20, 2);
            // A's 30 reaches the 20 tier, so B's 5 drops by 2 to 3.
            DataTable dt = Promo(Sale(("A", 30), ("B", 5)), ds, out _, "P1");

            Assert.Equal(new[] { 30m, 3m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 30m, 3m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { "", "促销" }, Column<string>(dt, "lSale"));
        }

        [Theory]
        [InlineData("整单", 5, 5)]
        [InlineData("A", 5, 10)]
        public void WholeBillSetDiscountDiscountsItsContent(string contentGoods, int priceA, int priceC)
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "整单");
            Content(ds, "P1", contentGoods, "数量", "套件折扣", 2, 0.5m);
            // With "整单" as content, the two lines reach the two-unit tier and both are halved.
            // With A as content, only A is halved and C stays at 10.
            DataTable dt = Promo(Sale(("A", 10), ("C", 10)), ds, out _, "P1");

            Assert.Equal(new decimal[] { priceA, priceC }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new decimal[] { priceA, priceC }, Column<decimal>(dt, "Amount"));
        }

        [Fact]
        public void WholeBillRebateRepeatsPerTopTierAndSpreadsOverTheLines()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "整单");
            Content(ds, "P1", "整单", "金额", "折让", 100, 10);
            decimal discountAmount;
            // The bill of 250 holds two full tiers of 100, so the rebate is 2 × 10 = 20. It is
            // spread by 230 / 250 = 0.92: 60 becomes 55.20, 40 becomes 36.80 and 150 becomes
            // 138.00.
            DataTable dt = Promo(Sale(("A", 60), ("B", 40), ("C", 150)), ds, out discountAmount, "P1");

            Assert.Equal(20m, discountAmount);
            Assert.Equal(new[] { 55.20m, 36.80m, 138.00m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { 55.20m, 36.80m, 138.00m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 0.92m, 0.92m, 0.92m }, Column<decimal>(dt, "Discount"));
        }

        [Theory]
        [InlineData("B", "A,A,B,B", 1)]
        [InlineData("A", "A,A,A", 1)]
        [InlineData("B", "A,B", 0)]
        [InlineData("A", "A,A", 0)]
        public void BuyNGetNGivesTheGiftsOfEachFullGroup(string contentGoods, string goods, int gifts)
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", contentGoods, "数量", "买N送N", 2, 1);
            // A lines are priced 10 and every other goods 5.
            DataTable dtSrc = Sale(goods.Split(',').Select(g => (g, g == "A" ? 10m : 5m)).ToArray());
            DataTable dt = new PromotionBusiness().PromoBySPromoID("P1", dtSrc, ds, 2, 0, out _);

            // Gifts are found by Amount 0. In A,A,B,B two A's earn one free B, and in A,A,A two
            // A's make the third one free. In A,A no further A is left to give, and in A,B the
            // single A reaches no group of two.
            DataRow[] free = dt.Select("Amount=0");
            Assert.Equal(gifts, free.Length);
            Assert.All(free, dr => Assert.Equal(contentGoods, dr["GoodsID"]));
            Assert.All(free, dr => Assert.Equal(0m, dr["RetailPriceUP"]));
            Assert.All(free, dr => Assert.Equal(0m, dr["Discount"]));
            Assert.All(free, dr => Assert.Equal("促销", dr["lSale"]));
            // Only gift lines carry the mark; the bought lines that earned them are not marked.
            Assert.Equal(gifts, dt.Select("lSale='促销'").Length);
        }

        [Fact]
        public void BuyNGetNLeavesTheCallersViewUnfiltered()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "B", "数量", "买N送N", 2, 1);
            Condition(ds, "P2", "A");
            Content(ds, "P2", "A", "数量", "折扣", 1, 0.5m);
            PromotionBusiness pb = new PromotionBusiness();
            DataTable dt = pb.PromoBySPromoID("P1", Sale(("A", 10), ("A", 10), ("B", 5), ("B", 5)), ds, 2, 0, out _);

            // After P1, DefaultView must still show all four rows, because the following P2 run
            // prices the same table.
            Assert.Equal(4, dt.DefaultView.Count);
            dt = pb.PromoBySPromoID("P2", dt, ds, 2, 0, out _);
            // P2 halves both A lines to 5. The free B stays 0 and the other B keeps 5.
            Assert.Equal(new[] { 5m, 5m, 0m, 5m }, Column<decimal>(dt, "Amount"));
        }

        [Fact]
        public void UnknownPromotionLeavesTheSaleUnchanged()
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", "A");
            Content(ds, "P1", "A", "数量", "折扣", 1, 0.5m);
            // "X" has no condition or content rows, so the sale comes through both Promo and
            // PromoBySPromoID unchanged.
            DataTable dt = Promo(Sale(("A", 10), ("B", 5)), ds, out _, "X");
            dt = new PromotionBusiness().PromoBySPromoID("X", dt, ds, 2, 0, out _);

            Assert.Equal(new[] { 10m, 5m }, Column<decimal>(dt, "Amount"));
            Assert.Equal(new[] { "", "" }, Column<string>(dt, "lSale"));
        }

        // A line with no Discount yet takes the promotion's rate as it is.
        [Theory]
        [InlineData("A", "折扣")]
        [InlineData("A", "套件折扣")]
        [InlineData("整单", "套件折扣")]
        public void UseDiscountOnDiscountMultipliesTheLinesDiscount(string conditionGoods, string promotionMode)
        {
            DataSet ds = Promotions();
            Condition(ds, "P1", conditionGoods);
            Content(ds, "P1", "A", "数量", promotionMode, 1, 0.9m);
            DataTable dtSrc = Sale(("A", 10), ("A", 10), ("C", 10));
            dtSrc.Rows[0]["Discount"] = 0.8m;
            dtSrc.Rows[1]["Discount"] = DBNull.Value;
            PromotionBusiness pb = new PromotionBusiness();
            pb.UseDiscountOnDiscount = true;
            DataTable dt = pb.Promo(dtSrc, PromoList("P1"), ds, 2, 0, out _);

            Assert.Equal(new[] { 0.72m, 0.9m, 1m }, Column<decimal>(dt, "Discount"));
            Assert.Equal(new[] { 7.2m, 9m, 10m }, Column<decimal>(dt, "RetailPriceUP"));
            Assert.Equal(new[] { 7.2m, 9m, 10m }, Column<decimal>(dt, "Amount"));
        }

        [Fact]
        public void WholeBillPriceOfferListsItsGoodsAndPricesTheTierReached()
        {
            DataSet ds = Promotions();
            Condition(ds, "P5", "整单");
            Content(ds, "P5", "G", "金额", "价格", 100, 1);
            Content(ds, "P5", "H", "金额", "价格", 200, 0.5m);
            DataTable dtSrc = Sale(("A", 120), ("B", 30));
            PromotionBusiness pb = new PromotionBusiness();

            // The bill of 150 reaches P5's 100 tier, so goods must be chosen. GetContent lists G
            // and H, and the price is 1, from the 100 tier, since 150 is below 200.
            Assert.True(pb.IsNeedSelectGoods("P5", dtSrc, ds));
            DataTable dtGoods = pb.GetContent("P5", ds);
            Assert.Equal(new[] { "G", "H" }, Column<string>(dtGoods, "Goods_No"));
            Assert.Equal(new[] { "G name", "H name" }, Column<string>(dtGoods, "Goods_Name"));
            Assert.Equal(1m, pb.GetPriceByBillAmount("P5", dtSrc, ds));
        }

        [Fact]
        public void WholeBillPriceOfferIsNotOfferedOnAnotherPromotionsTier()
        {
            DataSet ds = Promotions();
            Condition(ds, "P5", "整单");
            Content(ds, "P5", "G", "金额", "价格", 100, 1);
            Condition(ds, "P6", "A");
            Content(ds, "P6", "A", "数量", "折扣", 1, 0.9m);

            // The sale of 30 misses P5's 100 tier. P6's one-unit tier, which A does reach, does
            // not make P5 apply.
            Assert.False(new PromotionBusiness().IsNeedSelectGoods("P5", Sale(("A", 30)), ds));
        }
    }
}
