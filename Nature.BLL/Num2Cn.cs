/*
 * Converts a string of up to 18 decimal digits to its Chinese reading. ConvertToZhCN resets the
 * static ZeroBefore flag, strips leading zeros, validates the digits and hands off to Translate.
 * Translate splits the digits recursively at the 万, 亿 and 兆 boundaries and renders each four-digit
 * group with TranslateUnit. ZeroBefore carries across groups within one conversion, so a run of
 * zeros, even one spanning groups, produces a single 零. This is why the order of the recursive
 * calls matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace Nature.BLL
{
    public class Num2Cn
    {
        //定义读法中出现的字符
        private static readonly string[] cnStr = { "千", "百", "十", "" };
        private static readonly string[] numStr = { "零", "一", "二", "三", "四", "五", "六", "七", "八", "九" };
        //0值读法是否已经过处理
        private static bool ZeroBefore;
        //数字转中文
        public static string ConvertToZhCN(string num)
        {
            ZeroBefore = false;
            num = filter(num);
            if (!IsValid(num))
            {
                // Input with any non-digit character, such as a sign or a decimal point, returns
                // this message instead of a conversion. So does input longer than 18 digits after
                // the leading zeros are removed.
                return "输入值不是数字或大于18位";
            }
            return Translate(num, 0);//分情况进行处理。
        }
        //判断是否为不超过18位的数字
        private static bool IsValid(string num)
        {
            if (num.Length > 18)
            {
                return false;
            }
            for (int i = 0; i < num.Length; i++)
            {
                if (num[i] < '0' || num[i] > '9')
                {
                    return false;
                }
            }
            return true;
        }
        //去0过程
        private static string filter(string input)
        {
            // Returns the input from its first non-zero digit on, e.g. "007" becomes "7". An
            // all-zero or empty string becomes "0".
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] != '0')
                {
                    return input.Substring(i);
                }
            }
            return "0";//全0返回0
        }
        //将数字字符转换为中文数字
        private static string MapCnStr(char input)
        {
            int i = Convert.ToInt32(input);
            // Subtracting 48, the character code of '0', turns a digit character into its index in
            // numStr.
            return numStr[i - 48];
        }
        //转换过程
        private static string Translate(string input, int layer)
        {
            switch (layer)
            {
                case 0://将输入按‘万’分离
                    if (input.Length > 4)
                    {
                        // high is translated before low because both update ZeroBefore, and a zero
                        // at the end of high suppresses the 零 at the start of low.
                        string high = Translate(input.Remove(input.Length - 4), layer + 1);
                        string low = TranslateUnit(input.Substring(input.Length - 4));
                        // When the four digits above the last four are all zero, the 万 is dropped.
                        // Example "100000000": high is "一亿零" and low is empty, so the trailing 零
                        // is cut and the result is "一亿" rather than "一亿零万".
                        if (input.Length > 8 && input.Substring(input.Length - 8, 4) == "0000")
                        {
                            return (low.Length == 0 && high.EndsWith("零") ? high.Remove(high.Length - 1) : high) + low;
                        }
                        return (high + "万" + low);
                    }
                    return TranslateUnit(input);
                case 1://将输入按‘亿’分离
                    if (input.Length > 4)
                    {
                        return (Translate(input.Remove(input.Length - 4), layer + 1) + "亿" + Translate(input.Substring(input.Length - 4), layer - 1));
                    }
                    return Translate(input, layer - 1);
                case 2://将输入按‘兆’分离
                    if (input.Length > 8)
                    {
                        return (Translate(input.Remove(input.Length - 8), 0) + "兆" + Translate(input.Substring(input.Length - 8), 0));
                    }
                    return Translate(input, 0);
                default:
                    return "";
            }
        }
        //将一段分成4位，进行对应中文替换
        private static string TranslateUnit(string input)
        {
            StringBuilder builder = new StringBuilder();
            // Lines a short group up with the right units. For "10" the offset is 2, so the digits
            // map to 十 and then the ones place.
            int offset = 4 - input.Length;//根据长度计算偏移量
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '0')//如果是0的情况
                {
                    if (!ZeroBefore)//如果前面没有0
                    {
                        ZeroBefore = true;
                        builder.Append(MapCnStr(input[i]));//只是转换零，不添加单位  
                    }
                    else//如果不是第一次则不存储0
                    {
                        continue;
                    }
                }
                else//不是0的时候
                {
                    ZeroBefore = false;
                    builder.Append(MapCnStr(input[i]) + cnStr[i + offset]);
                }
            }
            if (builder.Length > 1 && builder[builder.Length - 1] == '零')//去掉最后的零
            {
                builder.Remove(builder.Length - 1, 1);//去掉末尾
            }
            // Example "10": the loop yields "一十零", the trailing 零 is dropped and the leading 一
            // removed, giving "十". A leading group works the same way, so "100000" reads "十万". A
            // lone "零" is kept because the trim above needs more than one character.
            if (builder.Length >= 2 && builder[0] == '一' && builder[1] == '十')//去掉十前面的‘一’
            {
                builder.Remove(0, 1);
            }
            return builder.ToString();
        }
    }
}
