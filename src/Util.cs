namespace PromotionBusiness
{
    using System;
    using System.Data;

    public class Util
    {
        /// <summary>
        /// Maps a store rounding rule code to a rounding of d. Codes outside 0 to 5 return d
        /// unchanged.
        /// </summary>
        public static decimal ConvertDecimal(int type, decimal d)
        {
            decimal num = d;
            switch (type)
            {
                case 0:
                    // Two decimals, with halves going away from zero, so 2.345 becomes 2.35 rather
                    // than the banker's 2.34.
                    num = Math.Round(d, 2, MidpointRounding.AwayFromZero);
                    break;

                case 1:
                    num = Math.Floor(d);
                    break;

                case 2:
                    // Adds a half, then truncates through int, so 7.5 becomes 8 and 7.49 becomes
                    // 7. The int cast throws OverflowException when the value is beyond the int
                    // range.
                    num = (int) (d + 0.5M);
                    break;

                case 3:
                    num = Math.Ceiling(d);
                    break;

                case 4:
                    // Rounds up to one decimal: 12.31 becomes 123.1, then 124, then 12.4.
                    num = Math.Ceiling(d * 10M) / 10M;
                    break;

                case 5:
                    // Rounds down to one decimal: 12.39 becomes 123.9, then 123, then 12.3.
                    num = Math.Floor(d * 10M) / 10M;
                    break;

                default:
                    num = d;
                    break;
            }
            return num;
        }

        /// <summary>
        /// The discount rate d was entered. It derives the discounted unit price RetailPriceUP and
        /// the line total Amount. The total uses the rounded unit price, so Amount always equals
        /// RetailPriceUP times Quantity.
        /// </summary>
        public static void CalByDiscount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num;
            int num2;
            object obj2 = drv["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num = 0M;
            // A failed parse leaves num at 0, so a null, DBNull or non-numeric price counts as no
            // price.
            decimal.TryParse(obj2.ToString(), out num);
            if (num == 0M)
            {
                drv["RetailPriceUP"] = 0;
            }
            else
            {
                num = ConvertDecimal(discountPriceType, d * num);
                drv["RetailPriceUP"] = num;
            }
            obj2 = drv["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0;
            // int.TryParse rejects a fractional text such as "2.5". A fractional quantity
            // therefore counts as 0 and gives an Amount of 0.
            int.TryParse(obj2.ToString(), out num2);
            drv["Amount"] = num * num2;
        }

        public static void CalByDiscount(DataRow dr, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num;
            int num2;
            object obj2 = dr["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num = 0M;
            decimal.TryParse(obj2.ToString(), out num);
            if (num == 0M)
            {
                dr["RetailPriceUP"] = 0;
            }
            else
            {
                num = ConvertDecimal(discountPriceType, d * num);
                dr["RetailPriceUP"] = num;
            }
            obj2 = dr["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0;
            int.TryParse(obj2.ToString(), out num2);
            dr["Amount"] = num * num2;
        }

        /// <summary>
        /// The line total d was entered. It derives the unit price and then the rate. The unit
        /// price must be rounded before the rate is computed, so the rate matches the stored price.
        /// For example, with Amount 100, Quantity 3 and rule 0, the price is 33.33. With
        /// RetailPrice 50 and discountDigit 2, the rate is 0.67.
        /// </summary>
        public static void CalByAmount(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num2;
            object obj2 = drv["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            int num = 0;
            int.TryParse(obj2.ToString(), out num);
            decimal num3 = 0M;
            // A zero or unreadable quantity would divide by zero. The price is set to 0 and num3
            // stays 0, which makes the rate 0 too.
            if (num == 0)
            {
                drv["RetailPriceUP"] = 0;
            }
            else
            {
                num3 = ConvertDecimal(discountPriceType, d / num);
                drv["RetailPriceUP"] = num3;
            }
            obj2 = drv["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0M;
            decimal.TryParse(obj2.ToString(), out num2);
            // A zero or missing retail price gives a rate of 0 instead of dividing by zero.
            if (num2 == 0M)
            {
                drv["Discount"] = 0;
            }
            else
            {
                // Math.Round with a digit count rounds halves to even. discountDigit must be
                // between 0 and 28, or this throws.
                drv["Discount"] = Math.Round(num3 / num2, discountDigit);
            }
        }

        public static void CalByAmount(DataRow dr, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num2;
            object obj2 = dr["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            int num = 0;
            int.TryParse(obj2.ToString(), out num);
            decimal num3 = 0M;
            if (num == 0)
            {
                dr["RetailPriceUP"] = 0;
            }
            else
            {
                num3 = ConvertDecimal(discountPriceType, d / num);
                dr["RetailPriceUP"] = num3;
            }
            obj2 = dr["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0M;
            decimal.TryParse(obj2.ToString(), out num2);
            if (num2 == 0M)
            {
                dr["Discount"] = 0;
            }
            else
            {
                dr["Discount"] = Math.Round(num3 / num2, discountDigit);
            }
        }

        /// <summary>
        /// The discounted unit price d was entered and is used exactly as given, with no rounding
        /// rule applied. Amount is d times Quantity. The rate is d divided by RetailPrice.
        /// </summary>
        public static void CalByDiscountPrice(DataRowView drv, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num2;
            object obj2 = drv["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            int num = 0;
            int.TryParse(obj2.ToString(), out num);
            drv["Amount"] = d * num;
            obj2 = drv["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0M;
            decimal.TryParse(obj2.ToString(), out num2);
            if (num2 == 0M)
            {
                drv["Discount"] = 0;
            }
            else
            {
                drv["Discount"] = Math.Round(d / num2, discountDigit);
            }
        }

        public static void CalByDiscountPrice(DataRow drv, decimal d, int discountDigit, int discountPriceType)
        {
            decimal num2;
            object obj2 = drv["Quantity"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            int num = 0;
            int.TryParse(obj2.ToString(), out num);
            drv["Amount"] = d * num;
            obj2 = drv["RetailPrice"];
            if (obj2 == DBNull.Value)
            {
                obj2 = 0;
            }
            else
            {
                obj2 = obj2 ?? 0;
            }
            num2 = 0M;
            decimal.TryParse(obj2.ToString(), out num2);
            if (num2 == 0M)
            {
                drv["Discount"] = 0;
            }
            else
            {
                drv["Discount"] = Math.Round(d / num2, discountDigit);
            }
        }
    }
}
