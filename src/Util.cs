/*
 * Static helpers that recompute the pricing columns of one order row: unit price "RetailPriceUP",
 * line total "Amount" and rate "Discount". The input can be a rate, a line total or a unit price.
 * Each calculation has two overloads that do the same work, one on a DataRowView and one on a
 * DataRow. Both read "Quantity" and "RetailPrice", treat DBNull, null or unparseable values as 0,
 * and write the results back into the row in place. ConvertDecimal applies the rounding chosen by
 * discountPriceType to any unit price derived from a rate or a total.
 */
namespace PromotionBusiness
{
    using System;
    using System.Data;

    public class Util
    {
        /// <summary>
        /// The type selects the rounding. 0 rounds to two decimals with midpoints away from zero
        /// (2.345 -&gt; 2.35). 1 floors and 3 takes the ceiling. 4 takes the ceiling at one decimal
        /// (2.31 -&gt; 2.4) and 5 floors at one decimal (2.39 -&gt; 2.3). Any other type returns d
        /// unchanged.
        /// </summary>
        public static decimal ConvertDecimal(int type, decimal d)
        {
            decimal dResult = d;
            switch (type)
            {
                case 0:
                    dResult = Math.Round(d, 2, MidpointRounding.AwayFromZero);
                    break;

                case 1:
                    dResult = Math.Floor(d);
                    break;

                case 2:
                    // The int cast truncates toward zero after adding 0.5. So 2.5 gives 3, but
                    // -2.7 gives -2.
                    dResult = (int) (d + 0.5M);
                    break;

                case 3:
                    dResult = Math.Ceiling(d);
                    break;

                case 4:
                    dResult = Math.Ceiling(d * 10M) / 10M;
                    break;

                case 5:
                    dResult = Math.Floor(d * 10M) / 10M;
                    break;

                default:
                    dResult = d;
                    break;
            }
            return dResult;
        }

        /// <summary>
        /// Here d is a rate applied to RetailPrice. Example: price 12.50, d 0.85, type 0 gives
        /// 10.625, rounded to 10.63; with quantity 3, Amount is 31.89.
        /// </summary>
        public static void CalByDiscount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            object objPrice = drv["RetailPrice"];
            // DBNull is checked first because the ?? operator only catches a plain null.
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0M;
            // A failed parse leaves dPrice at 0, so a null, DBNull or non-numeric price counts as
            // no price.
            decimal.TryParse(objPrice.ToString(), out dPrice);
            // With a zero price, dPrice stays 0, so the Amount written below is also 0.
            if (dPrice == 0M)
            {
                drv["RetailPriceUP"] = 0;
            }
            else
            {
                dPrice = ConvertDecimal(discountPriceType, d * dPrice);
                drv["RetailPriceUP"] = dPrice;
            }
            object objQty = drv["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            // A fractional quantity string such as "2.5" fails int.TryParse and counts as 0.
            int.TryParse(objQty.ToString(), out iQty);
            drv["Amount"] = dPrice * iQty;
        }

        /// <summary>
        /// Same calculation as the DataRowView overload, applied directly to a DataRow.
        /// </summary>
        public static void CalByDiscount(DataRow dr, decimal d, int discountDigit, int discountPriceType)
        {
            object objPrice = dr["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0M;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0M)
            {
                dr["RetailPriceUP"] = 0;
            }
            else
            {
                dPrice = ConvertDecimal(discountPriceType, d * dPrice);
                dr["RetailPriceUP"] = dPrice;
            }
            object objQty = dr["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            int.TryParse(objQty.ToString(), out iQty);
            dr["Amount"] = dPrice * iQty;
        }

        /// <summary>
        /// Here d is the line total. The unit price is d divided by quantity and rounded, and the
        /// rate is that unit price over RetailPrice. Amount is not rewritten. Example: total 100,
        /// quantity 3, type 0 gives 33.33; with price 40 and two digits the rate is 0.83.
        /// </summary>
        public static void CalByAmount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            object objQty = drv["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            int.TryParse(objQty.ToString(), out iQty);
            decimal dUP = 0M;
            // A zero or unreadable quantity would divide by zero. The price is set to 0 and dUP
            // stays 0, which makes the rate 0 too.
            if (iQty == 0)
            {
                drv["RetailPriceUP"] = 0;
            }
            else
            {
                dUP = ConvertDecimal(discountPriceType, d / iQty);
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
            decimal dPrice = 0M;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0M)
            {
                drv["Discount"] = 0;
            }
            else
            {
                // Math.Round without a mode rounds midpoints to even, so 0.125 at two digits gives
                // 0.12, unlike type 0 in ConvertDecimal.
                drv["Discount"] = Math.Round(dUP / dPrice, discountDigit);
            }
        }

        /// <summary>
        /// Same calculation as the DataRowView overload, applied directly to a DataRow.
        /// </summary>
        public static void CalByAmount(DataRow dr, decimal d, int discountDigit, int discountPriceType)
        {
            object objQty = dr["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            int.TryParse(objQty.ToString(), out iQty);
            decimal dUP = 0M;
            if (iQty == 0)
            {
                dr["RetailPriceUP"] = 0;
            }
            else
            {
                dUP = ConvertDecimal(discountPriceType, d / iQty);
                dr["RetailPriceUP"] = dUP;
            }
            object objPrice = dr["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0M;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0M)
            {
                dr["Discount"] = 0;
            }
            else
            {
                dr["Discount"] = Math.Round(dUP / dPrice, discountDigit);
            }
        }

        /// <summary>
        /// Here d is the unit price itself. Amount is d times quantity with no rounding, and the
        /// rate is d over RetailPrice. RetailPriceUP is left as it is. Example: d 8, quantity 5
        /// gives Amount 40; with price 10 and two digits the rate is 0.8.
        /// </summary>
        public static void CalByDiscountPrice(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            object objQty = drv["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            int.TryParse(objQty.ToString(), out iQty);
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
            decimal dPrice = 0M;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            // With no usable list price the rate cannot be derived, so it is written as 0.
            if (dPrice == 0M)
            {
                drv["Discount"] = 0;
            }
            else
            {
                drv["Discount"] = Math.Round(d / dPrice, discountDigit);
            }
        }

        /// <summary>
        /// Same calculation as the DataRowView overload, applied directly to a DataRow.
        /// </summary>
        public static void CalByDiscountPrice(DataRow dr, decimal d, int discountDigit, int discountPriceType)
        {
            object objQty = dr["Quantity"];
            if (objQty == DBNull.Value)
            {
                objQty = 0;
            }
            else
            {
                objQty = objQty ?? 0;
            }
            int iQty = 0;
            int.TryParse(objQty.ToString(), out iQty);
            dr["Amount"] = d * iQty;
            object objPrice = dr["RetailPrice"];
            if (objPrice == DBNull.Value)
            {
                objPrice = 0;
            }
            else
            {
                objPrice = objPrice ?? 0;
            }
            decimal dPrice = 0M;
            decimal.TryParse(objPrice.ToString(), out dPrice);
            if (dPrice == 0M)
            {
                dr["Discount"] = 0;
            }
            else
            {
                dr["Discount"] = Math.Round(d / dPrice, discountDigit);
            }
        }
    }
}
