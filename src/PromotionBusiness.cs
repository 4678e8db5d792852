/*
 * Applies promotion rules to the lines of a sale held in a DataTable, rewriting each matching
 * row's Discount, RetailPriceUP, Amount and lSale columns in place. Promo walks a list of
 * promotion IDs and PromoBySPromoID handles a single one. Each looks up the promotion's condition
 * rows (table 0 of dsPromo) and content rows (table 1), decides whether the whole bill ("整单") is
 * involved, and then calls one Promo* rule method chosen by the first content row's ConditionMode
 * and PromotionMode. The rule methods read tier thresholds from ConditionValue and tier values
 * from SPromoValue, then hand the per-row money math to CalByDiscount, CalByAmount or
 * CalByDiscountPrice. All work goes through DefaultView objects, so RowFilter and Sort settings on
 * dsPromo's tables and on dtSrc's view stay set after a call returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace PromotionBusiness
{
    public class PromotionBusiness
    {
        /// <summary>
        /// Backing field for UseDiscountOnDiscount. When it is true, the discount-rate rules
        /// multiply the row's current Discount by the promotion rate instead of replacing it, so
        /// promotions stack.
        /// </summary>
        private bool _UseDiscountOnDiscount;
        public bool UseDiscountOnDiscount
        {
            get
            {
                return _UseDiscountOnDiscount;
            }
            set
            {
                _UseDiscountOnDiscount = value;
            }
        }
        /// <summary>
        /// Applies every promotion whose ID is in column 0 of dtPromoList, in list order, to the
        /// same rows of dtSrc. A later promotion therefore sees the Discount, RetailPriceUP and
        /// Amount values written by an earlier one. discountAmount adds up the bill-level 折让
        /// amounts returned by PromoByAmountAndDiscountAmount. The same dtSrc instance is returned
        /// after AcceptChanges.
        /// </summary>
        public DataTable Promo(DataTable dtSrc, DataTable dtPromoList, DataSet dsPromo, int discountDigit, int discountPriceType,out decimal discountAmount)
        {
            discountAmount = 0.00m;


            DataView dvSrc = dtSrc.DefaultView;
            DataView dvPromoList = dtPromoList.DefaultView;

            // Table 0 holds the promotion condition rows and table 1 the content rows. Both are
            // filtered by SPromoID on their shared DefaultView, and that filter is left in place.
            DataView dvCondition = dsPromo.Tables[0].DefaultView;
            DataView dvContent = dsPromo.Tables[1].DefaultView;

            foreach (DataRowView drvPromo in dvPromoList)
            {
                // A promotion with no condition rows, or with no content rows, is skipped without
                // touching the sale.
                dvCondition.RowFilter = string.Format("SPromoID='{0}'", drvPromo[0]);
                if (dvCondition.Count <= 0)
                {
                    continue;
                }
                dvContent.RowFilter = string.Format("SPromoID='{0}'", drvPromo[0]);
                if (dvContent.Count <= 0)
                {
                    continue;
                }
                // bAllByUsed marks a bill-wide promotion. That is the case when a condition row
                // has Goods_No "整单", or when a content row has Goods_No "整单" or PromotionMode 折让
                // or 返券.
                bool bAllByUsed = false;
                dvCondition.RowFilter = string.Format("SPromoID='{0}' AND Goods_No='整单'", drvPromo[0]);
                if (dvCondition.Count>=1)
                {
                    bAllByUsed = true;
                }
                if (!bAllByUsed)
                {
                    dvContent.RowFilter = string.Format("SPromoID='{0}' AND (Goods_No='整单' OR PromotionMode='折让' OR PromotionMode='返券')", drvPromo[0]);
                    if (dvContent.Count >= 1)
                    {
                        bAllByUsed = true;
                    }
                }
                // Both filters go back to the whole promotion so that ToTable below copies every
                // condition and content row of it. ToTable builds new tables, so the Sort and
                // RowFilter changes made inside the rule methods never reach dsPromo.
                dvCondition.RowFilter = string.Format("SPromoID='{0}'", drvPromo[0]);
                dvContent.RowFilter = string.Format("SPromoID='{0}'", drvPromo[0]);
                if (dvContent.Count <=0)
                {
                    continue;
                }
                // Only the first content row's modes choose the rule. Modes on the other content
                // rows are never read.
                string sConditionMode = dvContent[0]["ConditionMode"].ToString();
                string sPromotionMode = dvContent[0]["PromotionMode"].ToString();
                decimal dAmount=0.00m;
                // Any mode pair not listed in these switches leaves the sale unchanged for this
                // promotion.
                if (bAllByUsed)
                {
                    switch (sConditionMode)
                    {
                        case "数量":
                            switch (sPromotionMode)
                            { 
                                case "套件折扣":
                                    PromoAllByNumAndSetDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;    
                            }
                            break;
                        case "金额":
                            switch (sPromotionMode)
                            { 
                                case "折让":
                                    PromoByAmountAndDiscountAmount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType, out dAmount);
                                    discountAmount += dAmount;
                                    break;
                                case "价格":
                                    break;     
                            }
                            break;
                    }
                }
                else
                {

                    switch (sConditionMode)
                    {
                        case "数量":
                            switch (sPromotionMode)
                            { 
                                case "折扣":
                                    PromoByNumAndDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;
                                case "套件折扣":
                                    PromoByNumAndSetDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;
                                case "套件价格":
                                    PromoByNumAndSetPrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;
                                case "降价":
                                    PromoByNumAndReducePrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;
                            }
                            break;
                        case "金额":
                            switch (sPromotionMode)
                            { 
                                case "价格":
                                    PromoByAmountAndPrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;
                                case "降价":
                                    PromoByAmountAndReducePrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                    break;     
                            }
                            break;
                    }
                }
            }
            // AcceptChanges commits every row edit made by the rule methods and resets the row
            // states to Unchanged.
            dtSrc.AcceptChanges();
            return dtSrc;
        }
        /// <summary>
        /// Treats d as a price rate. RetailPriceUP becomes RetailPrice × d, passed through
        /// Util.ConvertDecimal with discountPriceType, and Amount becomes that unit price ×
        /// Quantity. Example: RetailPrice 20, d 0.8 and Quantity 3 give 16 before conversion, and
        /// Amount is the converted value × 3. A null or unparseable RetailPrice gives RetailPriceUP
        /// 0 and Amount 0.
        /// </summary>
        private void CalByDiscount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            // DBNull and null are both mapped to 0 before parsing, so TryParse always gets text.
            object objPrice = drv["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0)
            {
                drv["RetailPriceUP"] = 0;
            }
            else 
            {
                dPrice = Util.ConvertDecimal(discountPriceType, d * dPrice);
                drv["RetailPriceUP"] = dPrice;
            }
            object Quantity = drv["Quantity"];
            if (Quantity == DBNull.Value)
            {
                Quantity = 0;
            }
            else
            {
                Quantity = Quantity ?? 0;
            }
            int iQty = 0;
            // Quantity is read with int.TryParse, so text that is not a whole number counts as 0
            // and makes Amount 0.
            int.TryParse(Quantity.ToString(), out iQty);
            drv["Amount"] = dPrice * iQty;
        }
        /// <summary>
        /// Treats d as a new line total and derives the unit figures from it; the caller writes
        /// Amount itself. RetailPriceUP becomes d / Quantity through Util.ConvertDecimal, and
        /// Discount becomes that unit price / RetailPrice rounded to discountDigit. Example: d 90,
        /// Quantity 3 and RetailPrice 40 give a unit price of 30 and a Discount of 0.75. A zero
        /// quantity gives RetailPriceUP 0, and then Discount is 0 as well.
        /// </summary>
        private void CalByAmount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            object Quantity = drv["Quantity"];
            if (Quantity == DBNull.Value)
            {
                Quantity = 0;
            }
            else
            {
                Quantity = Quantity ?? 0;
            }
            int iQty = 0;
            int.TryParse(Quantity.ToString(), out iQty);
            decimal dUP = 0;
            if (iQty == 0)
            {
                drv["RetailPriceUP"] = 0;
            }
            else
            {
                dUP = Util.ConvertDecimal(discountPriceType, d / iQty);
                drv["RetailPriceUP"] = dUP;
            }

            object objPrice = drv["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            // A zero or missing RetailPrice gives Discount 0, which avoids dividing by zero.
            if (dPrice == 0)
            {
                drv["Discount"] = 0;
            }
            else
            {
                drv["Discount"] = Math.Round(dUP / dPrice, discountDigit);
            }
        }

        /// <summary>
        /// Treats d as a new unit price; callers set RetailPriceUP themselves. Amount becomes d ×
        /// Quantity, and Discount becomes d / RetailPrice rounded to discountDigit. Example: d 15,
        /// Quantity 2 and RetailPrice 20 give Amount 30 and Discount 0.75.
        /// </summary>
        private void CalByDiscountPrice(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            object Quantity = drv["Quantity"];
            if (Quantity == DBNull.Value)
            {
                Quantity = 0;
            }
            else
            {
                Quantity = Quantity ?? 0;
            }
            int iQty = 0;
            int.TryParse(Quantity.ToString(), out iQty);
            drv["Amount"] = d * iQty;
            object objPrice = drv["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0)
            {
                drv["Discount"] = 0;
            }
            else
            {
                drv["Discount"] = Math.Round(d / dPrice, discountDigit);
            }
        }
        /// <summary>
        /// Quantity-tier discount. Each sale line whose GoodsID is a content good gets a rate from
        /// SPromoValue, and the tier is chosen by how many such lines came before it. The rate is
        /// written to Discount and then CalByDiscount reprices the line.
        /// </summary>
        public void PromoByNumAndDiscount(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;
            // With the descending sort, row 0 is always the highest tier, both here and after each
            // Goods_No filter below. So row 0 of a filtered view is the largest ConditionValue
            // that qualifies.
            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            // oSrc is the top row's rate across all content goods. Lines beyond the top tier use
            // it.
            object oSrc = dvContent[0]["SPromoValue"];
            if (oSrc == DBNull.Value)
            {
                oSrc = 0.00m;
            }
            else
            {
                oSrc = oSrc ?? 0.00m;
            }

            // dLineNo is decimal so it can be compared with ConditionValue inside the filter text.
            // It counts promoted lines across all goods.
            decimal dLineNo = 1.00m;
            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                    drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    // A null Discount is set to 1, no discount, so that the discount-on-discount
                    // multiply below reads a number.
                    if (drv["Discount"] == DBNull.Value || drv["Discount"] == null)
                    {
                        drv["Discount"] = 1;
                    }
                    // dLineNo starts at 1 and goes up after each promoted line. Once the top
                    // ConditionValue is 1 or more, the Nth matching line gets the tier whose
                    // ConditionValue is at most N, so a later item can earn a deeper discount.
                    // Below 1, every matching line gets the top row's value.
                    if (dMaxConditionValue >= dLineNo)
                    {
                        // Example: tiers with ConditionValue 1 (rate 0.9) and 2 (rate 0.8). The
                        // first matching line gets 0.9 and the second gets 0.8. The third goes to
                        // the else branch, because 2 < 3, and takes the top rate. A line with no
                        // tier at its number is left unchanged and does not advance dLineNo.
                        dvContent.RowFilter = string.Format("Goods_No='{0}' AND ConditionValue<={1}",
                        drv["GoodsID"], dLineNo);
                        if (dvContent.Count > 0)
                        {
                            object objSrc = dvContent[0]["SPromoValue"];
                            if (objSrc == DBNull.Value)
                            {
                                objSrc = 0;
                            }
                            else
                            {
                                objSrc = objSrc ?? 0;
                            }
                            decimal dSrc = 0;
                            decimal.TryParse(objSrc.ToString(), out dSrc);

                            // Example: a rate of 0.9 on a row whose Discount is already 0.8 gives
                            // 0.72, rounded to discountDigit.
                            if (UseDiscountOnDiscount)
                            {
                                decimal Discount = 0;
                                decimal.TryParse(drv["Discount"].ToString(), out Discount);
                                dSrc = Math.Round(dSrc * Discount, discountDigit);
                            }


                            drv["Discount"] = Math.Round(dSrc, discountDigit);

                            CalByDiscount(drv, dSrc, discountDigit, discountPriceType);

                            drv["lSale"] = "促销";
                            // EndEdit commits the edit that the DataRowView opened when its first
                            // column was set.
                            drv.EndEdit();
                            dLineNo++;
                        }
                    }
                    else
                    {
                        decimal dSrc = 0;
                        decimal.TryParse(oSrc.ToString(), out dSrc);

                        if (UseDiscountOnDiscount)
                        {
                            decimal Discount = 0;
                            decimal.TryParse(drv["Discount"].ToString(), out Discount);
                            dSrc = Math.Round(dSrc * Discount, discountDigit);
                        }



                        drv["Discount"] = Math.Round(dSrc, discountDigit);


                        CalByDiscount(drv, dSrc, discountDigit, discountPriceType);

                        drv["lSale"] = "促销";
                        drv.EndEdit();

                    }
                }
            }
        }
        /// <summary>
        /// Set discount. For each GroupID in the condition rows it counts the sale lines that match
        /// that group's goods. The smallest count is the number of complete sets, and it picks the
        /// tier. The tier's rate is then applied to every line of a content good.
        /// </summary>
        public void PromoByNumAndSetDiscount(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;

            // ToTable(true, ...) gives one row per distinct GroupID.
            DataView dvGroupID = dvCondition.ToTable(true, new string[] { "GroupID" }).DefaultView;
            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            object oMinCount = dvContent[0]["SPromoValue"];
            decimal dMinCount = 0.00m;
            foreach (DataRow drv in dvGroupID.Table.Rows)
            {
                dvGroupID.RowFilter = string.Format("GroupID='{0}'",
                    drv["GroupID"]);
                decimal dCount = 0.00m;
                // The count goes by sale lines, not quantities. Each line adds the number of
                // condition rows for its good in this group, so a good listed twice in a group
                // counts twice per line.
                foreach (DataRowView drvGoodsID in dvSrc)
                {
                    dvCondition.RowFilter = string.Format("GroupID='{0}' AND Goods_No='{1}'",
                    drv["GroupID"], drvGoodsID["GoodsID"]);
                    dCount += dvCondition.Count;
                }
                // Example: group counts 3, 2 and 4 give a minimum of 3, then 2, then it stays 2. A
                // first count of 0 stays 0, and the method returns below.
                if (dvGroupID.Table.Rows.IndexOf(drv) == 0)
                {
                    dMinCount = dCount;
                }
                else if (dCount <= dMinCount && dMinCount >= 1)
                {
                    dMinCount = dCount;
                }
            }
            if (dMinCount == 0.00m)
            { 
                return;
            }
            // Fewer sets than the top tier picks the highest tier at or below the set count, and
            // returns if there is none. Otherwise the top tier's rate in oMinCount stays.
            if (dMinCount < dMaxConditionValue)
            {
                dvContent.RowFilter = string.Format("ConditionValue<={0}", dMinCount);
                if (dvContent.Count <= 0)
                {
                    return;
                }
                oMinCount = dvContent[0]["SPromoValue"];
                dvContent.RowFilter = "";
            }

            // Every matching line gets the same rate, however many sets were found.
            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    if (drv["Discount"] == DBNull.Value || drv["Discount"] == null)
                    {
                        drv["Discount"] = 1;
                    }
                    decimal dSrc = 0;
                    decimal.TryParse(oMinCount.ToString(), out dSrc);

                    if (UseDiscountOnDiscount)
                    {
                        decimal Discount = 0;
                        decimal.TryParse(drv["Discount"].ToString(), out Discount);
                        dSrc = Math.Round(dSrc * Discount, discountDigit);
                    }
                

                    drv["Discount"] = Math.Round(dSrc, discountDigit);
                    CalByDiscount(drv, dSrc, discountDigit, discountPriceType);
                    drv["lSale"] = "促销";
                    drv.EndEdit();
                }
            }
        }

        /// <summary>
        /// Amount-tier fixed price. It sums the Amount of sale lines for the condition goods and
        /// picks a tier by that sum. Each line of a content good then gets the tier's SPromoValue
        /// as its new unit price through CalByDiscountPrice.
        /// </summary>
        public void PromoByAmountAndPrice(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;
            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            object oMinCount = dvContent[0]["SPromoValue"];
            decimal dAmount = 0.00m;
            // Compute works on dvSrc.Table, so the sum ignores any RowFilter on the view. A good
            // listed in several condition rows is summed once per row.
            foreach (DataRowView drvGoodsID in dvCondition)
            {
                object obj = dvSrc.Table.Compute("SUM(Amount)",
                    string.Format("GoodsID='{0}'", drvGoodsID["Goods_No"]));
                if (obj == DBNull.Value)
                {
                    obj = 0;
                }
                else
                {
                    obj = obj ?? 0;
                }
                decimal d = 0;
                decimal.TryParse(obj.ToString(), out d);
                dAmount += d;
            }

            dvSrc.RowFilter = "";
            if (dAmount == 0)
            {
                return;
            }
            // Example: tiers 100 → 50 and 200 → 40. A sum of 150 picks 50, and a sum of 250 is at
            // or above the top, so it keeps 40.
            if (dAmount < dMaxConditionValue)
            {
                dvContent.RowFilter = string.Format("ConditionValue<={0}", dAmount);
                if (dvContent.Count <= 0)
                {
                    return;
                }
                oMinCount = dvContent[0]["SPromoValue"];
                dvContent.RowFilter = "";
            }


            if (oMinCount == DBNull.Value)
            {
                oMinCount = 0;
            }
            else
            {
                oMinCount = oMinCount ?? 0;
            }
            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    decimal dSrc = 0;
                    decimal.TryParse(oMinCount.ToString(), out dSrc);
                    drv["RetailPriceUP"] = dSrc;
                    CalByDiscountPrice(drv, dSrc, discountDigit, discountPriceType);
                    drv["lSale"] = "促销";
                    drv.EndEdit();
                }
            }
        }
        /// <summary>
        /// Set price. It counts complete sets the same way as PromoByNumAndSetDiscount, treats the
        /// tier's SPromoValue as the price of the whole set, and splits that price across the
        /// matching lines as unit prices.
        /// </summary>
        public void PromoByNumAndSetPrice(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;


            DataView dvGroupID = dvCondition.ToTable(true, new string[] { "GroupID" }).DefaultView;
            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            object oMinCount = dvContent[0]["SPromoValue"];
            decimal dMinCount = 0.00m;
            // The number of complete sets is the smallest per-group count of matching sale lines.
            // The first group sets the minimum, and a zero minimum is never replaced, because of
            // the "dMinCount >= 1" test.
            foreach (DataRow drv in dvGroupID.Table.Rows)
            {
                dvCondition.RowFilter = string.Format("GroupID='{0}'",
                    drv["GroupID"]);
                decimal dCount = 0.00m;
                foreach (DataRowView drvGoodsID in dvSrc)
                {
                    dvCondition.RowFilter = string.Format("GroupID='{0}' AND Goods_No='{1}'",
                    drv["GroupID"], drvGoodsID["GoodsID"]);
                    dCount += dvCondition.Count;
                }
                if (dvGroupID.Table.Rows.IndexOf(drv) == 0)
                {
                    dMinCount = dCount;
                }
                else if (dCount <= dMinCount && dMinCount >= 1)
                {
                    dMinCount = dCount;
                }
            }
            if (dMinCount == 0.00m)
            {
                return;
            }

            if (dMinCount < dMaxConditionValue)
            {
                dvContent.RowFilter = string.Format("ConditionValue<={0}", dMinCount);
                if (dvContent.Count <= 0)
                {
                    return;
                }
                oMinCount = dvContent[0]["SPromoValue"];
                dvContent.RowFilter = "";
            }
            else
            {
                // At or above the top tier, dMinCount is capped to the top ConditionValue, so the
                // set price is split into that many parts.
                dMinCount = dMaxConditionValue;
            }
            decimal dSrc = 0;
            decimal.TryParse(oMinCount.ToString(), out dSrc);


            // dDivPrice0 takes the remainder, so the parts add up to SPromoValue. Example: set
            // price 100 with dMinCount 3 and a converted part p gives two lines at p and one line
            // at 100 − 2p.
            decimal dDivPrice = Util.ConvertDecimal(discountPriceType, dSrc / dMinCount);
            decimal dDivPrice0 = dSrc - dDivPrice * (dMinCount - 1);


            int iCount = 1;

            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    if (iCount < dMinCount)
                    {
                        drv["RetailPriceUP"] = dDivPrice;
                        CalByDiscountPrice(drv, dDivPrice, discountDigit, discountPriceType);
                    }
                    else
                    {
                        drv["RetailPriceUP"] = dDivPrice0;
                        CalByDiscountPrice(drv, dDivPrice0, discountDigit, discountPriceType);
                    }
                    drv["lSale"] = "促销";
                    drv.EndEdit();
                    iCount++;
                }
            }
        }
        /// <summary>
        /// Money-off (折让). dAmount1, the amount of the condition goods or of the whole bill, picks
        /// the tier. The tier's SPromoValue is the amount to take off, and it is spread over the
        /// lines in proportion to their Amount. dDisAmount is the base for that spread. The amount
        /// taken off is returned in dAmount.
        /// </summary>
        public void PromoByAmountAndDiscountAmount(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType, out decimal dAmount)
        {

            dAmount = 0.00m;


            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;

            // bSaleHeaderUsed means the condition names "整单", so dAmount1 is the bill total.
            // bSaleHeaderUsedInBody means the content names "整单", so the cut is spread over every
            // line.
            bool bSaleHeaderUsed = false;
            dvCondition.RowFilter = "Goods_No='整单'";
            if (dvCondition.Count >= 1)
            {
                bSaleHeaderUsed = true;
            }
            dvCondition.RowFilter = "";

            bool bSaleHeaderUsedInBody = false;
            dvContent.RowFilter = "Goods_No='整单'";
            if (dvContent.Count >= 1)
            {
                bSaleHeaderUsedInBody = true;
            }
            dvContent.RowFilter = "";


            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            object oMinCount = dvContent[0]["SPromoValue"];
            decimal dAmount1 = 0.00m;
            decimal dAmount2 = 0.00m;
            // The bill total is computed only when either flag needs it. Otherwise dAmount2 stays
            // 0 and is not read.
            if (bSaleHeaderUsedInBody || bSaleHeaderUsed)
            {
                object obj = dvSrc.Table.Compute("SUM(Amount)", "");
                if (obj == DBNull.Value)
                {
                    obj = 0;
                }
                else
                {
                    obj = obj ?? 0;
                }
                decimal d = 0;
                decimal.TryParse(obj.ToString(), out d);
                dAmount2 = d;
            }
            decimal dDisAmount = 0.00m;
            if (bSaleHeaderUsedInBody)
            {
                dDisAmount = dAmount2;
            }
            else
            {
                // dvContent has no filter here, so this sums the Amount of every content good,
                // once per content row.
                foreach (DataRowView drvGoodsID in dvContent)
                {
                    object obj = dvSrc.Table.Compute("SUM(Amount)",
                    string.Format("GoodsID='{0}'", drvGoodsID["Goods_No"]));
                    if (obj == DBNull.Value)
                    {
                        obj = 0;
                    }
                    else
                    {
                        obj = obj ?? 0;
                    }
                    decimal d = 0;
                    decimal.TryParse(obj.ToString(), out d);
                    dDisAmount += d;
                }
            }

            if (dDisAmount == 0)
            {
                return;
            }
            if (bSaleHeaderUsed)
            {
                dAmount1 = dAmount2;
            }
            else
            {
                foreach (DataRowView drvGoodsID in dvCondition)
                {
                    object obj = dvSrc.Table.Compute("SUM(Amount)",
                          string.Format("GoodsID='{0}'", drvGoodsID["Goods_No"]));
                    if (obj == DBNull.Value)
                    {
                        obj = 0;
                    }
                    else
                    {
                        obj = obj ?? 0;
                    }
                    decimal d = 0;
                    decimal.TryParse(obj.ToString(), out d);
                    dAmount1 += d;
                }
            }
            dvSrc.RowFilter = "";




            // With no qualifying amount there is no cut, and the method returns with dAmount still
            // 0.
            if (dAmount1 == 0)
            {
                return;
            }
            if (dAmount1 < dMaxConditionValue)
            {
                dvContent.RowFilter = string.Format("ConditionValue<={0}", dAmount1);
                if (dvContent.Count <= 0)
                {
                    return;
                }
                oMinCount = dvContent[0]["SPromoValue"];
                dvContent.RowFilter = "";
            }




            if (oMinCount == DBNull.Value)
            {
                oMinCount = 0;
            }
            else
            {
                oMinCount = oMinCount ?? 0;
            }


            // Example: top tier 100 takes off 10. dAmount1 of 250 gives Floor(2.5) = 2, so 20 is
            // taken off. A sum between lower tiers gets no multiple.
            decimal dDiscountAmount = 0.00m;
            decimal.TryParse(oMinCount.ToString(), out dDiscountAmount);
            //促销值得倍数摆动
            if (dAmount1 > dMaxConditionValue && dMaxConditionValue != 0.00m)
            {
                dDiscountAmount = Math.Floor(dAmount1 / dMaxConditionValue) * dDiscountAmount;
            }

            dAmount += dDiscountAmount;

            // Each line except the last loses its share, ConvertDecimal(Amount / dDisAmount ×
            // cut). The last line loses the rest, so the parts add up to the cut. Example: Amounts
            // 60 and 40 with a cut of 10 give 54, then 40 − 10 + 6 = 36.
            if (bSaleHeaderUsedInBody)
            {
                decimal dTemp = 0;
                for (int i = 0; i < dvSrc.Count; i++)
                {
                    DataRowView drv = dvSrc[i];
                    object objAmount = drv["Amount"];
                    if (objAmount == DBNull.Value)
                    {
                        objAmount = 0;
                    }
                    else
                    {
                        objAmount = objAmount ?? 0;
                    }
                    decimal dRowAmount = 0;
                    decimal.TryParse(objAmount.ToString(), out dRowAmount);
                    if (i == dvSrc.Count - 1)
                    {
                        dRowAmount = dRowAmount - dDiscountAmount + dTemp;
                    }
                    else
                    {
                        decimal dProportionAmount = dRowAmount / dDisAmount;
                        decimal dDivAmount = Util.ConvertDecimal(discountPriceType, dProportionAmount * dDiscountAmount);
                        dTemp += dDivAmount;
                        dRowAmount -= dDivAmount;
                    }

                    drv["Amount"] = dRowAmount;

                    // CalByAmount then derives the unit price and Discount from the reduced line
                    // Amount.
                    CalByAmount(drv, dRowAmount, discountDigit, discountPriceType);

                    drv["lSale"] = "促销";
                    drv.EndEdit();


                }
            }
            else
            {
                // The matching lines are gathered first so the loop below knows which one is last
                // and can give it the remainder.
                ArrayList al = new ArrayList();
                int iUsed = 0;
                foreach (DataRowView drv in dvSrc)
                {
                    dvContent.RowFilter = string.Format("Goods_No='{0}'",
                                 drv["GoodsID"]);
                    if (dvContent.Count > 0)
                    {
                        al.Add(drv);
                        iUsed++;
                    }
                }
                // With no content-good lines in the sale, nothing is spread. dAmount has already
                // been set to the cut by this point.
                if (iUsed == 0)
                {
                    return;
                }

                decimal d = 0;
                for (int i = 0; i < al.Count; i++)
                {
                    DataRowView drv = (DataRowView)al[i];
                    object objAmount = drv["Amount"];
                    if (objAmount == DBNull.Value)
                    {
                        objAmount = 0;
                    }
                    else
                    {
                        objAmount = objAmount ?? 0;
                    }
                    decimal dRowAmount = 0;
                    decimal.TryParse(objAmount.ToString(), out dRowAmount);
                    if (i == al.Count - 1)
                    {
                        dRowAmount = dRowAmount - dDiscountAmount + d;
                    }
                    else
                    {
                        decimal dProportionAmount = dRowAmount / dDisAmount;
                        decimal dDivAmount = Util.ConvertDecimal(discountPriceType, dProportionAmount * dDiscountAmount);
                        d += dDivAmount;
                        dRowAmount -= dDivAmount;
                    }
                    drv["Amount"] = dRowAmount;

                    CalByAmount(drv, dRowAmount, discountDigit, discountPriceType);

                    drv["lSale"] = "促销";
                    drv.EndEdit();
                }
            }
        }

        /// <summary>
        /// Like PromoByNumAndSetDiscount, but a group whose condition names "整单" counts every line
        /// of the view as its count. A "整单" content row discounts every line, not just the content
        /// goods.
        /// </summary>
        public void PromoAllByNumAndSetDiscount(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;

            DataView dvGroupID = dvCondition.ToTable(true, new string[] { "GroupID" }).DefaultView;
            dvContent.Sort = "ConditionValue DESC";

            decimal dMaxConditionValue = 0.00m;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dMaxConditionValue);

            object oMinCount = dvContent[0]["SPromoValue"];
            decimal dMinCount = 0.00m;
            foreach (DataRow drv in dvGroupID.Table.Rows)
            {
                dvGroupID.RowFilter = string.Format("GroupID='{0}'",
                    drv["GroupID"]);
                decimal dCount = 0.00m;


                bool bByUsed = false;
                dvCondition.RowFilter = string.Format("GroupID='{0}' AND Goods_No='整单'",
                    drv["GroupID"]);
                if (dvCondition.Count >= 1)
                {
                    bByUsed = true;
                }
                if (bByUsed)
                {
                    // dvSrc.Count counts the lines visible through the view's current RowFilter.
                    dCount = dvSrc.Count;
                }
                else
                {
                    foreach (DataRowView drvGoodsID in dvSrc)
                    {
                        dvCondition.RowFilter = string.Format("GroupID='{0}' AND Goods_No='{1}'",
                        drv["GroupID"], drvGoodsID["GoodsID"]);
                        dCount += dvCondition.Count;
                    }
                }


                if (dvGroupID.Table.Rows.IndexOf(drv) == 0)
                {
                    dMinCount = dCount;
                }
                else if (dCount <= dMinCount && dMinCount >= 1)
                {
                    dMinCount = dCount;
                }
            }
            if (dMinCount == 0.00m)
            {
                return;
            }
            if (dMinCount < dMaxConditionValue)
            {
                dvContent.RowFilter = string.Format("ConditionValue<={0}", dMinCount);
                if (dvContent.Count <= 0)
                {
                    return;
                }
                oMinCount = dvContent[0]["SPromoValue"];
                dvContent.RowFilter = "";
            }

            // A "整单" content discounts every line; otherwise only the lines of the content goods.
            foreach (DataRowView drv in dvSrc)
            {
                // This check gives the same answer for every line, because it depends only on the
                // content rows.
                bool bByUsed = false;
                dvContent.RowFilter = "Goods_No='整单'";
                if (dvContent.Count >= 1)
                {
                    bByUsed = true;
                }

                if (!bByUsed)
                {
                    dvContent.RowFilter = string.Format("Goods_No='{0}'",
                    drv["GoodsID"]);
                    if (dvContent.Count <= 0)
                    {
                        continue;
                    }
                }

                if (drv["Discount"] == DBNull.Value || drv["Discount"] == null)
                {
                    drv["Discount"] = 1;
                }


                decimal dSrc = 0;
                decimal.TryParse(oMinCount.ToString(), out dSrc);

                if (UseDiscountOnDiscount)
                {
                    decimal Discount = 0;
                    decimal.TryParse(drv["Discount"].ToString(), out Discount);
                    dSrc = Math.Round(dSrc * Discount, discountDigit);
                }


                // Unlike the other rate rules, Discount is written without Math.Round when
                // UseDiscountOnDiscount is false.
                drv["Discount"] = dSrc;
                CalByDiscount(drv, dSrc, discountDigit, discountPriceType);
                drv["lSale"] = "促销";
                drv.EndEdit();

            }
        }
        /// <summary>
        /// Runs the dispatch of Promo for the single promotion sPromoID. When the promotion has no
        /// condition or content rows, it returns dtSrc unchanged and without AcceptChanges. This
        /// dispatch also handles 买N送N, and in the non-bill-wide branch it handles 金额 with 折让.
        /// </summary>
        public DataTable PromoBySPromoID(string sPromoID, DataTable dtSrc, DataSet dsPromo, int discountDigit, int discountPriceType, out decimal discountAmount)
        {
            discountAmount = 0.00m;

            DataView dvSrc = dtSrc.DefaultView;

            DataView dvCondition = dsPromo.Tables[0].DefaultView;
            DataView dvContent = dsPromo.Tables[1].DefaultView;

            dvCondition.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            if (dvCondition.Count <= 0)
            {
                return dtSrc;
            }
            dvContent.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            if (dvContent.Count <= 0)
            {
                return dtSrc;
            }
            // Same bill-wide test as in Promo: "整单" as a condition good, or a content row that is
            // "整单", 折让 or 返券.
            bool bAllByUsed = false;
            dvCondition.RowFilter = string.Format("SPromoID='{0}' AND Goods_No='整单'", sPromoID);
            if (dvCondition.Count >= 1)
            {
                bAllByUsed = true;
            }
            if (!bAllByUsed)
            {
                dvContent.RowFilter = string.Format("SPromoID='{0}' AND (Goods_No='整单' OR PromotionMode='折让' OR PromotionMode='返券')", sPromoID);
                if (dvContent.Count >= 1)
                {
                    bAllByUsed = true;
                }
            }
            dvCondition.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            dvContent.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            if (dvContent.Count <= 0)
            {
                return dtSrc;
            }
            string sConditionMode = dvContent[0]["ConditionMode"].ToString();
            string sPromotionMode = dvContent[0]["PromotionMode"].ToString();
            decimal dAmount = 0.00m;

            // The bill-wide branch handles only 套件折扣 on quantity and 折让 on amount. Every other
            // pair leaves the sale unchanged.
            if (bAllByUsed)
            {
                switch (sConditionMode)
                {
                    case "数量":
                        switch (sPromotionMode)
                        { 
                            case "套件折扣":
                                PromoAllByNumAndSetDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;    
                        }
                        break;
                    case "金额":
                        switch (sPromotionMode)
                        { 
                            case "折让":
                                PromoByAmountAndDiscountAmount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType, out dAmount);
                                discountAmount += dAmount;
                                break;
                            case "价格":
                                break;     
                        }
                        break;
                }
            }
            else
            {

                switch (sConditionMode)
                {
                    case "数量":
                        switch (sPromotionMode)
                        { 
                            case "折扣":
                                PromoByNumAndDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                            case "套件折扣":
                                PromoByNumAndSetDiscount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                            case "套件价格":
                                PromoByNumAndSetPrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                            case "降价":
                                PromoByNumAndReducePrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                            case "买N送N":
                                PromoByNumAndPresent(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                        }
                        break;
                    case "金额":
                        switch (sPromotionMode)
                        { 
                            case "折让":
                                PromoByAmountAndDiscountAmount(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType, out dAmount);
                                discountAmount += dAmount;
                                break;
                            case "价格":
                                PromoByAmountAndPrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;
                            case "降价":
                                PromoByAmountAndReducePrice(dvSrc, dvCondition.ToTable(), dvContent.ToTable(), discountDigit, discountPriceType);
                                break;     
                        }
                        break;
                }
            }
            // Commits the edits made by the chosen rule method before the table is returned.
            dtSrc.AcceptChanges();
            return dtSrc;
        }
        /// <summary>
        /// Returns true only when all of these hold: the condition names "整单"; the content does
        /// not; the first content row's modes are 金额 and 价格; and at least one content tier's
        /// ConditionValue is at or below the bill total.
        /// </summary>
        public Boolean IsNeedSelectGoods(string sPromoID, DataTable dtSrc, DataSet dsPromo)
        {
            DataView dvCondition = dsPromo.Tables[0].DefaultView;
            DataView dvContent = dsPromo.Tables[1].DefaultView;
            dvCondition.RowFilter = string.Format("SPromoID='{0}' AND Goods_No='整单'", sPromoID);
            if (dvCondition.Count <= 0)
            {
                return false;
            }
            dvContent.RowFilter = string.Format("SPromoID='{0}' AND Goods_No='整单'", sPromoID);
            if (dvContent.Count >= 1)
            {
                return false;
            }
            dvContent.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            if (dvContent.Count <= 0)
            {
                return false;
            }
            string sConditionMode = dvContent[0]["ConditionMode"].ToString();
            string sPromotionMode = dvContent[0]["PromotionMode"].ToString();
            Boolean blFlag = false;
            if (sConditionMode == "金额" && sPromotionMode == "价格")
            {
                blFlag = true;
            }
            decimal d = 0.0m;
            // On an empty table Compute returns DBNull, so the bill total stays 0 and only tiers
            // at or below 0 can qualify.
            object obj = dtSrc.Compute("SUM(Amount)", "");
            if (obj != DBNull.Value && obj != null)
            {
                decimal.TryParse(obj.ToString(), out d);
            }
            dvContent.RowFilter = string.Format("SPromoID='{0}' AND ConditionValue<={1}", sPromoID, d);
            if (dvContent.Count <= 0)
            {
                blFlag = false;
            }
            return blFlag;
        }
        /// <summary>
        /// Copies Goods_No and Goods_Name of the promotion's content rows into a new two-column
        /// table. The SPromoID filter stays on dsPromo's table 1.
        /// </summary>
        public DataTable GetContent(string sPromoID, DataSet dsPromo)
        {
            DataView dvContent = dsPromo.Tables[1].DefaultView;
            dvContent.RowFilter = string.Format("SPromoID='{0}'", sPromoID);
            DataTable dt = new DataTable();
            dt.Columns.Add("Goods_No");
            dt.Columns.Add("Goods_Name");

            foreach(DataRowView drv in dvContent){
                DataRow dr = dt.NewRow();
                dr["Goods_No"] = drv["Goods_No"];
                dr["Goods_Name"] = drv["Goods_Name"];
                dt.Rows.Add(dr);
            }
            return dt;
        }

        /// <summary>
        /// Returns the SPromoValue of the highest content tier whose ConditionValue is at or below
        /// the bill's summed Amount.
        /// </summary>
        public decimal GetPriceByBillAmount(string sPromoID, DataTable dtSrc, DataSet dsPromo)
        {

            decimal dBillAmount = 0.0m;
            object obj = dtSrc.Compute("SUM(Amount)", "");
            if (obj != DBNull.Value && obj != null)
            {
                decimal.TryParse(obj.ToString(), out dBillAmount);
            }
            DataView dvContent = dsPromo.Tables[1].DefaultView;
            dvContent.RowFilter = string.Format("SPromoID='{0}' AND ConditionValue<={1}", sPromoID, dBillAmount);
            dvContent.Sort = "ConditionValue DESC";
            decimal dPrice = 0.00m;
            decimal.TryParse(dvContent[0]["SPromoValue"].ToString(), out dPrice);
            return dPrice;
        }
        /// <summary>
        /// Price cut by quantity. Once the summed Quantity of condition-good lines reaches the
        /// first content row's ConditionValue, SPromoValue is taken off the unit price of
        /// content-good lines. Any part that exceeds one line's price carries on to the next line.
        /// This first content row is not sorted by ConditionValue.
        /// </summary>
        public void PromoByNumAndReducePrice(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;

            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal dConditionValue = 0.00m;
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dConditionValue);

            // dAmount is a quantity sum here. The loop stops as soon as the threshold is reached.
            decimal dAmount = 0.00m;
            foreach (DataRowView drv in dvSrc)
            {
                dvCondition.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvCondition.Count > 0)
                {
                    decimal dTemp = 0.0m;
                    object objQty = drv["Quantity"];
                    if (objQty == DBNull.Value)
                    { 
                        objQty = 0;
                    }else{
                        objQty = objQty ?? 0;
                    }
                    decimal.TryParse(objQty.ToString(), out dTemp);
                    dAmount+=dTemp;
                    if (dAmount >= dConditionValue)
                    { 
                        break;
                    }
                }
            }

            // With a ConditionValue of 0 or an unparseable one, 0 ≥ 0 holds, and the cut applies
            // even when no condition goods are in the sale.
            if(dAmount< dConditionValue){
                return;
            }

            decimal dPrice = 0.0m;
            decimal.TryParse(dvContent[0]["SPromoValue"].ToString(), out dPrice);
            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    decimal dRetailPriceUp = 0.0m;
                    object objRetailPriceUP = drv["RetailPriceUP"];
                    if (objRetailPriceUP == DBNull.Value)
                    { 
                        objRetailPriceUP = 0;
                    }
                    else
                    {
                        objRetailPriceUP = objRetailPriceUP ?? 0;
                    }
                    decimal.TryParse(objRetailPriceUP.ToString(), out dRetailPriceUp);

                    // Example: a cut of 10 over lines priced 6 and 8. The first line goes to 0 and
                    // carries 4, and the second line becomes 4 and stops the loop. The cut applies
                    // to the unit price, not to the line amount.
                    dRetailPriceUp -= dPrice; 
                    if (dRetailPriceUp <= 0.00m)
                    {
                        dPrice = -1 * dRetailPriceUp;
                        dRetailPriceUp = 0.00m;

                    }

                    drv["RetailPriceUP"] = dRetailPriceUp;
                    CalByDiscountPrice(drv, dRetailPriceUp, discountDigit, discountPriceType);
                    drv["lSale"] = "促销";
                    drv.EndEdit();

                    // The loop stops at the first line that keeps a positive price, because the
                    // whole cut has then been used.
                    if (dRetailPriceUp > 0.00m)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Same as PromoByNumAndReducePrice, except that the threshold is the summed Amount of
        /// condition-good lines rather than their Quantity.
        /// </summary>
        public void PromoByAmountAndReducePrice(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;
            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal dConditionValue = 0.00m;
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dConditionValue);

            decimal dAmount = 0.00m;
            foreach (DataRowView drv in dvSrc)
            {
                dvCondition.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvCondition.Count > 0)
                {
                    decimal dTemp = 0.0m;
                    object objAmount = drv["Amount"];
                    if (objAmount == DBNull.Value)
                    {
                        objAmount = 0;
                    }
                    else
                    {
                        objAmount = objAmount ?? 0;
                    }
                    decimal.TryParse(objAmount.ToString(), out dTemp);
                    dAmount += dTemp;
                    if (dAmount >= dConditionValue)
                    {
                        break;
                    }
                }
            }

            if (dAmount < dConditionValue)
            {
                return;
            }

            decimal dPrice = 0.0m;
            decimal.TryParse(dvContent[0]["SPromoValue"].ToString(), out dPrice);
            foreach (DataRowView drv in dvSrc)
            {
                dvContent.RowFilter = string.Format("Goods_No='{0}'",
                drv["GoodsID"]);
                if (dvContent.Count > 0)
                {
                    decimal dRetailPriceUp = 0.0m;
                    object objRetailPriceUP = drv["RetailPriceUP"];
                    if (objRetailPriceUP == DBNull.Value)
                    {
                        objRetailPriceUP = 0;
                    }
                    else
                    {
                        objRetailPriceUP = objRetailPriceUP ?? 0;
                    }
                    decimal.TryParse(objRetailPriceUP.ToString(), out dRetailPriceUp);

                    dRetailPriceUp -= dPrice;
                    if (dRetailPriceUp <= 0.00m)
                    {
                        dPrice = -1 * dRetailPriceUp;
                        dRetailPriceUp = 0.00m;

                    }

                    drv["RetailPriceUP"] = dRetailPriceUp;
                    CalByDiscountPrice(drv, dRetailPriceUp, discountDigit, discountPriceType);
                    drv["lSale"] = "促销";
                    drv.EndEdit();

                    if (dRetailPriceUp > 0.00m)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Buy N get N. A temporary myflag column marks each sale line as a trigger (1, a condition
        /// good), a gift (2, a content good that is not a condition good) or neither (0). The first
        /// gift lines are then zeroed, in the number earned by the trigger count.
        /// </summary>
        public void PromoByNumAndPresent(DataView dvSrc, DataTable dtCondition, DataTable dtContent, int discountDigit, int discountPriceType)
        {
            DataView dvCondition = dtCondition.DefaultView;
            DataView dvContent = dtContent.DefaultView;

            if (dvContent.Count <= 0)
            {
                return;
            }
            decimal dConditionValue = 0.00m;
            decimal.TryParse(dvContent[0]["ConditionValue"].ToString(), out dConditionValue);


            decimal dSPromoValue = 0.00m;
            decimal.TryParse(dvContent[0]["SPromoValue"].ToString(), out dSPromoValue);

            // The table must not already have a myflag column, or Columns.Add throws.
            dvSrc.Table.Columns.Add("myflag", typeof(int));
            for (int ii = 0; ii < dvSrc.Count; ii++)
            {
                DataRowView drvSrc = dvSrc[ii];


                drvSrc["myflag"] = 0;

                dvCondition.RowFilter = string.Format("Goods_No='{0}'",
                drvSrc["GoodsID"]);
                // A good that is both a condition good and a content good is marked as a trigger
                // first.
                if (dvCondition.Count >= 1)
                {
                    drvSrc["myflag"] = 1;
                }
                else
                {
                    dvContent.RowFilter = string.Format("Goods_No='{0}'",
                    drvSrc["GoodsID"]);
                    if (dvContent.Count >= 1)
                    {
                        drvSrc["myflag"] = 2;
                    }
                }
            }
            while (true)
            {
                dvSrc.RowFilter = "myflag=1";
                int iNum1=dvSrc.Count ;
                if(iNum1==0){
                    break;
                }
                // This RowFilter is still in force when the gift lines are zeroed below.
                dvSrc.RowFilter = "myflag=2";
                int iNum2=dvSrc.Count;

                // Each full group of dConditionValue trigger lines earns dSPromoValue gift lines,
                // e.g. 5 trigger lines with ConditionValue 2 and SPromoValue 1 give Floor(5/2)=2
                // groups and 2 gifts. Below one full group there is no gift.
                decimal dGroupCount = Math.Floor(iNum1 / dConditionValue);
                // Example: 3 trigger lines that are also content goods, no gift lines,
                // ConditionValue 2 and SPromoValue 1. The first pass earns 1 gift, but there are 0
                // gift lines, so one trigger moves. The next pass has 2 triggers and 1 gift line,
                // so that line is zeroed.
                decimal dPresentCount = dGroupCount*dSPromoValue;
                if (dGroupCount <= 0)
                {
                    break;
                }

                // When there are enough gift lines, the first dPresentCount rows in view order
                // (RowFilter is still "myflag=2") are zeroed. Otherwise one trigger line that is also
                // a gift good becomes a gift line and the loop counts again.
                if (dPresentCount <= iNum2)
                {
                    int iCount = 1;
                    foreach (DataRowView drvSrc in dvSrc)
                    {
                        if (iCount > dPresentCount)
                        {
                            break;
                        }
                        // A gift line gets lSale 促销 and zero RetailPriceUP, Amount and Discount.
                        // Its Quantity is not changed.
                        drvSrc["lSale"] = "促销";
                        drvSrc["RetailPriceUP"] = 0;
                        drvSrc["Amount"] = 0;
                        drvSrc["Discount"] = 0;
                        iCount++;
                    }
                    break;
                }
                else {
                    dvSrc.RowFilter = "myflag=1";

                    // A moved line leaves the trigger count, so the next pass may earn fewer
                    // groups. Without any movable line the loop ends and no gifts are given.
                    bool bMoved = false;
                    foreach(DataRowView drvSrc in dvSrc){
                        dvContent.RowFilter = string.Format("Goods_No='{0}'",
                            drvSrc["GoodsID"]);
                            if (dvContent.Count >= 1)
                            {
                                drvSrc["myflag"] = 2;
                                bMoved = true;
                                break;
                            }
                            
                    }
                    if (!bMoved)
                    {
                        break;
                    }
                }
            }
            // The filter names the column being removed here, so it is cleared first.
            dvSrc.RowFilter = "";
            dvSrc.Table.Columns.Remove("myflag");        

        }

       

    }
}
