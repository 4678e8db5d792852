/*
 * Test helpers that build the inputs PromotionBusiness.Promo takes: a sale table of one-unit lines
 * at full price, a promotion DataSet whose first table holds conditions and whose second holds
 * content, and a list of promotion IDs. Promotions must run before Condition or Content, because
 * those two write into Tables[0] and Tables[1] by position. Promo wraps the library call with the
 * fixed 2 and 0 arguments every test here passes. Column reads one column back as a typed array
 * for assertions.
 */
using System.Data;
using System.Linq;

namespace PromotionBusiness.Tests
{
    // Builds the sale table and the promotion DataSet that a point-of-sale caller hands in.
    static class Bill
    {
        public static DataTable Sale(params (string Goods, decimal Price)[] lines)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("GoodsID", typeof(string));
            dt.Columns.Add("RetailPrice", typeof(decimal));
            dt.Columns.Add("RetailPriceUP", typeof(decimal));
            dt.Columns.Add("Quantity", typeof(int));
            dt.Columns.Add("Amount", typeof(decimal));
            dt.Columns.Add("Discount", typeof(decimal));
            dt.Columns.Add("lSale", typeof(string));
            foreach (var line in lines)
            {
                dt.Rows.Add(line.Goods, line.Price, line.Price, 1, line.Price, 1m, "");
            }
            // AcceptChanges marks the added rows Unchanged, so the sale reaches the library as
            // committed rows rather than as pending additions.
            dt.AcceptChanges();
            return dt;
        }

        public static DataSet Promotions()
        {
            DataSet ds = new DataSet();
            DataTable dtCondition = ds.Tables.Add();
            dtCondition.Columns.Add("SPromoID");
            dtCondition.Columns.Add("Goods_No");
            dtCondition.Columns.Add("GroupID", typeof(int));
            DataTable dtContent = ds.Tables.Add();
            dtContent.Columns.Add("SPromoID");
            dtContent.Columns.Add("Goods_No");
            dtContent.Columns.Add("Goods_Name");
            dtContent.Columns.Add("GroupID", typeof(int));
            dtContent.Columns.Add("ConditionMode");
            dtContent.Columns.Add("PromotionMode");
            dtContent.Columns.Add("ConditionValue", typeof(decimal));
            dtContent.Columns.Add("SPromoValue", typeof(decimal));
            return ds;
        }

        public static void Condition(DataSet ds, string sPromoID, string goodsNo, int groupID = 1)
        {
            // Values go in column order: promotion ID, goods number, group.
            ds.Tables[0].Rows.Add(sPromoID, goodsNo, groupID);
        }

        public static void Content(DataSet ds, string sPromoID, string goodsNo, string conditionMode, string promotionMode,
            decimal conditionValue, decimal sPromoValue, int groupID = 1)
        {
            // Goods_Name is derived from the goods number, so "G" becomes "G name", which the
            // GetContent test asserts.
            ds.Tables[1].Rows.Add(sPromoID, goodsNo, goodsNo + " name", groupID, conditionMode, promotionMode, conditionValue, sPromoValue);
        }

        public static DataTable PromoList(params string[] sPromoIDs)
        {
            DataTable dtPromoList = new DataTable();
            dtPromoList.Columns.Add("SPromoID");
            foreach (string sPromoID in sPromoIDs)
            {
                dtPromoList.Rows.Add(sPromoID);
            }
            return dtPromoList;
        }

        public static DataTable Promo(DataTable dtSrc, DataSet dsPromo, out decimal discountAmount, params string[] sPromoIDs)
        {
            return new PromotionBusiness().Promo(dtSrc, PromoList(sPromoIDs), dsPromo, 2, 0, out discountAmount);
        }

        public static T[] Column<T>(DataTable dt, string name)
        {
            // The cast unboxes, so T must match the column type exactly: decimal for the price
            // columns and string for lSale. A DBNull cell makes the cast throw.
            return dt.Rows.Cast<DataRow>().Select(dr => (T)dr[name]).ToArray();
        }
    }
}
