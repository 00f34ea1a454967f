using System;

namespace Talvitra.Maths
{
    public static class FindGCDAndLCM
    {
        /// <summary>
        /// To find Greatest common divisor
        /// </summary>
        /// <param name="num1">First number</param>
        /// <param name="num2">Second Number</param>
        /// <returns>GCD</returns>
        public static int GetGCD(int num1, int num2)
        {
            int gcd;
            if (num1 > 0 && num2 > 0)
            {
                try
                {
                    // Subtraction form of Euclid's method: 12 and 18 give 18-12=6, then 12-6=6, so
                    // the GCD is 6.
                    while (num1 != num2)
                    {
                        if (num1 > num2)
                        {
                            num1 -= num2;
                        }
                        if (num2 > num1)
                        {
                            num2 -= num1;
                        }
                    }

                    gcd = num1;
                }
                catch (Exception e)
                {
                    throw new Exception("Error occured while calculating Greatest Common Divisor " + e.Message);
                }
            }
            else
            {
                throw new Exception("Error occured while Greatest Common Divisor. At least one of the parameters is not greater than 0");
            }
            return gcd;
        }
        /// <summary>
        /// To find Least Common Multiple
        /// </summary>
        /// <param name="num1">First Number</param>
        /// <param name="num2">Second Number</param>
        /// <returns>LCM value</returns>
        public static int GetLCM(int num1, int num2)
        {
            try
            {
                // 4 and 6 give 4 / 2 * 6 = 12. Dividing first keeps the product from overflowing; an
                // LCM beyond int throws. Zero or negative inputs throw in GetGCD. Both are rethrown
                // here with this prefix.
                return checked((num1 / GetGCD(num1, num2)) * num2);
            }
            catch (Exception e)
            {
                throw new Exception("Error occured while calculating Least Common Multiple " + e.Message);
            }
        }
    }
}
