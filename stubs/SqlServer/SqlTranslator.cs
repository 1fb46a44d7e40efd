// Stand-in for SQL Server: turns the T-SQL that this project sends into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public class SqlTranslator
    {
        /// <summary>
        /// 日期在 SQLite 中存为可按文本比较、排序的格式
        /// </summary>
        public const string strDateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static Regex myTokens = new Regex(@"'(?:[^']|'')*'|@\w+|\s*\+\s*|[^'@+]+");
        private static Regex myDate = new Regex(@"^'\d{1,4}[/-]\d{1,2}[/-]\d{1,4}[\d: .APM]*'$");
        private static Regex myIdentity = new Regex(@"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)\s+primary\s+key", RegexOptions.IgnoreCase);
        private static Regex myGetDate = new Regex(@"\bgetdate\s*\(\s*\)", RegexOptions.IgnoreCase);
        private static Regex myTop = new Regex(@"\bselect\s+top\s+(\d+)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// 翻译一条 T-SQL；strTextParams 是字符串参数的名字，它们旁边的 + 是字符串连接
        /// </summary>
        public static string Translate(string strSql, ICollection<string> strTextParams)
        {
            StringBuilder sb = new StringBuilder();
            MatchCollection arrTokens = myTokens.Matches(strSql);
            for (int i = 0; i < arrTokens.Count; i++)
            {
                string strToken = arrTokens[i].Value;
                if (strToken.Trim() == "+")
                {
                    bool bText = IsText(arrTokens, i - 1, strTextParams) || IsText(arrTokens, i + 1, strTextParams);
                    strToken = bText ? " || " : strToken;
                }
                else if (myDate.IsMatch(strToken))
                {
                    DateTime dt;
                    if (DateTime.TryParse(strToken.Trim('\''), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    {
                        strToken = "'" + dt.ToString(strDateFormat, CultureInfo.InvariantCulture) + "'";
                    }
                }
                else if (strToken[0] != '\'' && strToken[0] != '@')
                {
                    strToken = myIdentity.Replace(strToken, "integer primary key autoincrement");
                    strToken = myGetDate.Replace(strToken, "(strftime('%Y-%m-%d %H:%M:%f','now','localtime'))");
                }
                sb.Append(strToken);
            }

            return Top(sb.ToString());
        }

        /// <summary>
        /// 是否字符串常量或字符串参数
        /// </summary>
        private static bool IsText(MatchCollection arrTokens, int nIndex, ICollection<string> strTextParams)
        {
            if (nIndex < 0 || nIndex >= arrTokens.Count)
            {
                return false;
            }

            string strToken = arrTokens[nIndex].Value;
            return strToken[0] == '\'' || strTextParams.Contains(strToken.ToLowerInvariant());
        }

        /// <summary>
        /// select top N ... 改为 select ... limit N，limit 放在这条 select 的末尾（子查询的右括号前）
        /// </summary>
        private static string Top(string strSql)
        {
            Match m = myTop.Match(strSql);
            while (m.Success)
            {
                int nDepth = 0;
                bool bQuote = false;
                int i = m.Index + m.Length;
                for (; i < strSql.Length; i++)
                {
                    char c = strSql[i];
                    if (c == '\'')
                    {
                        bQuote = !bQuote;
                    }
                    else if (!bQuote && c == '(')
                    {
                        nDepth++;
                    }
                    else if (!bQuote && nDepth == 0 && (c == ')' || c == ';'))
                    {
                        break;
                    }
                    else if (!bQuote && c == ')')
                    {
                        nDepth--;
                    }
                }

                strSql = strSql.Substring(0, m.Index) + "select" + strSql.Substring(m.Index + m.Length, i - m.Index - m.Length)
                    + " limit " + m.Groups[1].Value + strSql.Substring(i);
                m = myTop.Match(strSql);
            }

            return strSql;
        }
    }
}
