/*
 * Builds a three-line sale and a two-table promotion DataSet in memory, prices the sale with
 * promotions P1 and P2 through PromotionBusiness.Promo, then prints each re-priced line and the
 * bill-level rebate. The condition table is added to the DataSet before the content table, the
 * same order the test helpers use.
 */
using System;
using System.Data;

// The caller's part: a sale of three lines and two promotions, priced by the library.
DataTable dtSrc = new DataTable();
dtSrc.Columns.Add("GoodsID");
dtSrc.Columns.Add("RetailPrice", typeof(decimal));
dtSrc.Columns.Add("RetailPriceUP", typeof(decimal));
dtSrc.Columns.Add("Quantity", typeof(int));
dtSrc.Columns.Add("Amount", typeof(decimal));
dtSrc.Columns.Add("Discount", typeof(decimal));
dtSrc.Columns.Add("lSale");
// Each line starts at full price: RetailPriceUP equals RetailPrice, Amount is price times quantity
// 1, Discount is 1 and the lSale mark is empty, and the promotions overwrite these columns.
dtSrc.Rows.Add("A", 60m, 60m, 1, 60m, 1m, "");
dtSrc.Rows.Add("A", 60m, 60m, 1, 60m, 1m, "");
dtSrc.Rows.Add("B", 100m, 100m, 1, 100m, 1m, "");

DataSet dsPromo = new DataSet();
DataTable dtCondition = dsPromo.Tables.Add();
dtCondition.Columns.Add("SPromoID");
dtCondition.Columns.Add("Goods_No");
dtCondition.Columns.Add("GroupID");
DataTable dtContent = dsPromo.Tables.Add();
foreach (string name in new[] { "SPromoID", "Goods_No", "Goods_Name", "GroupID", "ConditionMode", "PromotionMode" })
{
    dtContent.Columns.Add(name);
}
dtContent.Columns.Add("ConditionValue", typeof(decimal));
dtContent.Columns.Add("SPromoValue", typeof(decimal));
// P1: the first A is 10 % off, the second 20 % off.
dtCondition.Rows.Add("P1", "A", "1");
dtContent.Rows.Add("P1", "A", "Goods A", "1", "数量", "折扣", 1m, 0.9m);
dtContent.Rows.Add("P1", "A", "Goods A", "1", "数量", "折扣", 2m, 0.8m);
// P2: 10 off the whole bill for each full 100 it reaches.
dtCondition.Rows.Add("P2", "整单", "1");
dtContent.Rows.Add("P2", "整单", "Whole bill", "1", "金额", "折让", 100m, 10m);

DataTable dtPromoList = new DataTable();
dtPromoList.Columns.Add("SPromoID");
dtPromoList.Rows.Add("P1");
dtPromoList.Rows.Add("P2");

decimal discountAmount;
// The rebate on the whole bill comes back through discountAmount, apart from the per-line columns
// of the returned table.
DataTable dt = new PromotionBusiness.PromotionBusiness().Promo(dtSrc, dtPromoList, dsPromo, 2, 0, out discountAmount);
foreach (DataRow dr in dt.Rows)
{
    Console.WriteLine("{0}  price {1,7}  now {2,7}  amount {3,7}  discount {4,5}  {5}",
        dr["GoodsID"], dr["RetailPrice"], dr["RetailPriceUP"], dr["Amount"], dr["Discount"], dr["lSale"]);
}
// Printed apart from the lines because the tests show the rebate also spread into each line's
// Amount.
Console.WriteLine("bill rebate: {0}", discountAmount);
