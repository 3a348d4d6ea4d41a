/*
 * Number helpers: drawing distinct random integers, spelling a money amount in Chinese capital
 * numerals, and checking that a string holds only digits. GetRandomNum fills its array by calling
 * GetNum, which redraws a value until it is not already in the array.
 */
using System;
using System.Text.RegularExpressions;
namespace GALDAVO
{
    public static class Digital
    {
        public static int[] GetRandomNum(int num, int minValue, int maxValue)
        {
            // The seed is the clock ticks cast to int, so calls that read the same tick value get
            // the same sequence.
            Random ra = new Random((int)DateTime.Now.Ticks);
            int[] arrTmp = new int[num];
            int tmp = 0;
            // The array starts filled with maxValue, which is never drawn, so no value of the
            // range counts as taken before it is drawn.
            for (int i = 0; i <= num - 1; i++)
                arrTmp[i] = maxValue;
            for (int i = 0; i <= num - 1; i++)
            {
                // Next excludes maxValue, so values fall from minValue to maxValue-1. num must not
                // exceed maxValue - minValue, or no unused value is left and GetNum keeps
                // redrawing.
                tmp = ra.Next(minValue, maxValue);
                arrTmp[i] = GetNum(arrTmp, tmp, minValue, maxValue, ra);
            }
            return arrTmp;
        }

        /// <summary>
        /// Returns tmp if no entry of arrNum equals it. Otherwise it draws a new value and checks
        /// that value recursively against the whole array, so each redraw adds a call frame.
        /// </summary>
        public static int GetNum(int[] arrNum, int tmp, int minValue, int maxValue, Random ra)
        {
            for (int i = 0; i <= arrNum.Length - 1; i++)
            {
                if (arrNum[i] == tmp)
                {
                    tmp = ra.Next(minValue, maxValue);
                    tmp = GetNum(arrNum, tmp, minValue, maxValue, ra);
                }
            }
            return tmp;
        }
        public static string ConvertToChineseMoney(decimal num)
        {
            string str1 = "零壹贰叁肆伍陆柒捌玖";            //0-9所对应的汉字
            string str2 = "万仟佰拾亿仟佰拾万仟佰拾元角分"; //数字位所对应的汉字
            string str3 = "";    //从原num值中取出的值
            string str4 = "";    //数字的字符串形式
            string str5 = "";  //人民币大写金额形式
            int i;    //循环变量
            int j;    //num的值乘以100的字符串长度
            string ch1 = "";    //数字的汉语读法
            string ch2 = "";    //数字位的汉字读法
            int nzero = 0;  //用来计算连续的零值是几个

            // Math.Round on a decimal rounds half to even by default, so 1.005 becomes 1.00.
            // Math.Abs drops the sign, so -5 is spelled the same as 5.
            num = Math.Round(Math.Abs(num), 2);    //将num取绝对值并四舍五入取2位小数
            str4 = ((long)(num * 100)).ToString();        //将num乘100并转换成字符串形式
            j = str4.Length;      //找出最高位
            // Fifteen digits cover amounts up to 9999999999999.99. A sixteenth digit would have no
            // place in str2, so this message is returned instead.
            if (j > 15) { return "位数过大，无法转换！"; }
            str2 = str2.Substring(15 - j);   //取出对应位数的str2的值。如：200.55,j为5所以str2=佰拾元角分

            //循环取出每一位需要转换的值
            for (i = 0; i < j; i++)
            {
                str3 = str4.Substring(i, 1);          //取出需转换的某一位的值
                int iTemp = Convert.ToInt32(str3);
                // Positions j-3, j-7, j-11 and j-15 are the 元, 万, 亿 and top 万 places, whose unit
                // may be written even when the digit is zero.
                if (i != (j - 3) && i != (j - 7) && i != (j - 11) && i != (j - 15))
                {    //当所取位数不为元、万、亿
                    if (str3 == "0")
                    {
                        ch1 = "";
                        ch2 = "";
                        nzero++;
                    }
                    else
                    {
                        // A nonzero digit that follows one or more zeros gets a single 零 in front,
                        // however many zeros came before: 200.55 gives 贰佰元零伍角伍分.
                        if (str3 != "0" && nzero != 0)
                        {
                            ch1 = "零" + str1.Substring(iTemp, 1);
                            ch2 = str2.Substring(i, 1);
                            nzero = 0;
                        }
                        else
                        {
                            ch1 = str1.Substring(iTemp, 1);
                            ch2 = str2.Substring(i, 1);
                            nzero = 0;
                        }
                    }
                }
                else
                {    //该位是万亿，则必须写上
                    if (str3 != "0" && nzero != 0)
                    {
                        ch1 = "零" + str1.Substring(iTemp, 1);
                        ch2 = str2.Substring(i, 1);
                        nzero = 0;
                    }
                    else
                    {
                        if (str3 != "0" && nzero == 0)
                        {
                            ch1 = str1.Substring(iTemp, 1);
                            ch2 = str2.Substring(i, 1);
                            nzero = 0;
                        }
                        else
                        {
                            // Three or more zeros before a unit place mean the whole four-digit
                            // group is empty, so its unit is left out; the 元 and 亿 units are put
                            // back just below.
                            if (str3 == "0" && nzero >= 3)
                            {
                                ch1 = "";
                                ch2 = "";
                                nzero = nzero + 1;
                            }
                            else
                            {
                                if (j >= 11)
                                {
                                    ch1 = "";
                                    ch2 = str2.Substring(i, 1);
                                    nzero = nzero + 1;
                                }
                                else
                                {
                                    ch1 = "";
                                    ch2 = str2.Substring(i, 1);
                                    nzero = nzero + 1;
                                }
                            }
                        }
                    }
                }
                if (i == (j - 11) || i == (j - 3))
                {    //如果该位是亿或元，则必须写上
                    ch2 = str2.Substring(i, 1);
                }
                str5 = str5 + ch1 + ch2;
                // A zero in the last place, 分, appends 整, so 200.50 ends in 伍角整.
                if (i == j - 1 && str3 == "0")
                {   //最后一位（分）为0时，加上“整”
                    str5 = str5 + '整';
                }
            }
            // For zero the loop yields only 整, so the full text is set here.
            if (num == 0)
            {
                str5 = "零元整";
            }
            return str5;
        }
        /// <summary>
        /// 检测输入参数是否为纯数字
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsNum(string input)
        { 
            // \d* also matches the empty string, so "" returns true; in .NET, \d matches Unicode
            // decimal digits beyond 0-9.
            if (Regex.IsMatch(input, "^\\d*$"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
