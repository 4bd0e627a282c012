// Part of the database service stand-in: the server's SQL function that writes an amount in Vietnamese words
// (SoTienBangChu, ThanhTienBangChu), e.g. 1250000 -> "Một triệu hai trăm năm mươi nghìn đồng".
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace eClinic.Droid.WebService
{
    [SqliteFunction(Name = "DocSoTien", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class DocSoTien : SqliteFunction
    {
        static readonly string[] Digits = { "không", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };
        static readonly string[] Scales = { "", "nghìn", "triệu", "tỷ" };

        public override object Invoke(object[] args) => args[0] is DBNull ? "" : Doc((long)Math.Round(Convert.ToDecimal(args[0])));

        static string Doc(long amount)
        {
            if (amount == 0) return "Không đồng";
            var groups = new List<int>();
            for (long n = Math.Abs(amount); n > 0; n /= 1000) groups.Add((int)(n % 1000));
            var words = new List<string>();
            for (int i = groups.Count - 1; i >= 0; i--)
            {
                if (groups[i] == 0) continue;
                words.Add(Group(groups[i], i < groups.Count - 1));
                // Past "tỷ" the scales repeat: nghìn tỷ, triệu tỷ.
                string scale = Scales[i % 3 == 0 && i > 0 ? 3 : i % 3];
                if (i >= 3 && i % 3 != 0) scale += " tỷ";
                if (scale != "") words.Add(scale);
            }
            string text = (amount < 0 ? "âm " : "") + string.Join(" ", words) + " đồng";
            return char.ToUpper(text[0]) + text.Substring(1);
        }

        /// <summary>A group of three digits; one that is not the leading group reads its zero hundreds.</summary>
        static string Group(int n, bool inner)
        {
            int hundreds = n / 100, tens = n / 10 % 10, units = n % 10;
            var words = new List<string>();
            if (hundreds > 0 || inner) words.Add(Digits[hundreds] + " trăm");
            if (tens == 0 && units > 0 && words.Count > 0) words.Add("linh");
            if (tens == 1) words.Add("mười");
            if (tens > 1) words.Add(Digits[tens] + " mươi");
            if (units > 0)
                words.Add(units == 1 && tens > 1 ? "mốt" : units == 5 && tens > 0 ? "lăm" : Digits[units]);
            return string.Join(" ", words);
        }
    }
}
