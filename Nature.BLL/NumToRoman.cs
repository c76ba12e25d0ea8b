using System;

namespace Nature.BLL
{
    /// <summary>
    /// Only the units, tens and hundreds digits are used. Values of 1000 or more lose the thousands
    /// digit, and 0 gives an empty string.
    /// </summary>
    public class NumToRoman
    {
        public static string ToRomanNum(int pNum)
        {
            string[,] NRom = new string[,]{
                { "",  "I",  "II",  "III",  "IV",  "V",  "VI",  "VII",  "VIII",  "IX" },
                { "",  "X",  "XX",  "XXX",  "XL",  "L",  "LX",  "LXX",  "LXXX",  "XC" },
                { "",  "C",  "CC",  "CCC",  "CD",  "D",  "DC",  "DCC",  "DCCC",  "CM" }  }; // R Num with row = order of value and col = Num 0 to 9 as roman value
            string ret = "";
            int index = 0;
            int digit = 0;
            int x = 1000; // start with the hundreds digit
            while (index < 3)
            {
                // Extracts one digit. For example, with pNum 347 and x 1000, the first pass gives
                // 347 / 100 = 3, which selects row 2, CCC.
                digit = (int)Math.Floor((double)((pNum % x) / (x / 10)));
                // Rows are ordered units, tens, hundreds, so the row index counts down as x
                // shrinks.
                int row = 2 - index;
                ret += NRom[row, digit];
                index++;
                x = x / 10;
            }
            return ret;
           

        }
    }
}
