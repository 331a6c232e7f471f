// Stand-in for SQL Server: turns the project's T-SQL into statements that SQLite runs,
// changing only what SQLite lacks (ISNULL, CONVERT, CAST AS DATE, RIGHT, TOP, #temp tables, SELECT … INTO,
// STUFF … FOR XML PATH, string +, dbo., NOLOCK, DELETE/UPDATE … FROM, MERGE, statements without ';').
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cloud.Public
{
    internal static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly string[] Verbs = { "SELECT", "INSERT", "UPDATE", "DELETE", "MERGE", "WITH", "CREATE", "DROP" };

        public static List<string> ToSqlite(string sql)
        {
            sql = Regex.Replace(sql, @"('(?:[^']|'')*')|--[^\n]*", m => m.Groups[1].Success ? m.Value : " ");
            sql = Regex.Replace(sql, @"IF\s+OBJECT_ID\s*\(\s*'tempdb\.\.(#\w+)'\s*\)\s*<>\s*0\s+DROP\s+TABLE\s+#\w+\s*;?", "DROP TABLE IF EXISTS $1;", Options);
            // The NOLOCK hint is dropped, so reads follow SQLite's normal locking rather than SQL
            // Server's read-uncommitted reads.
            sql = Regex.Replace(sql, @"\(\s*NOLOCK\s*\)|\[?\bdbo\]?\.", " ", Options);
            sql = Regex.Replace(sql, @"(?<!\[)#\w+", "[$0]");
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", Options);
            sql = Regex.Replace(sql, @"\bDATEADD\s*\(\s*(\w+)\s*,", "DATEADD('$1',", Options);
            // Values are joined as they are, while SQL Server's FOR XML PATH turns characters such
            // as & and < into XML entities; group_concat puts no separator in front, so STUFF's
            // removal of the first character has no counterpart.
            sql = Regex.Replace(sql, @"STUFF\s*\(\s*\(\s*SELECT\s+('[^']*')\s*\+\s*(.+?)\s+FROM\s+(.+?)\s+FOR\s+XML\s+PATH\s*\(\s*''\s*\)\s*\)\s*,\s*1\s*,\s*1\s*,\s*''\s*\)",
                "(SELECT group_concat($2, $1) FROM $3)", Options);
            // Only a + standing next to a quoted literal becomes ||; a + between two string
            // columns stays +, which SQLite evaluates as numeric addition, not as the
            // concatenation SQL Server performs.
            sql = Regex.Replace(sql, @"'\s*\+|\+\s*'", m => m.Value.Replace("+", "||"));
            // CONVERT keeps only the first n characters of its second argument, n being the first
            // number in the type, and ignores any style argument, while SQL Server converts the
            // value and formats it by that style.
            sql = Calls(sql, "CONVERT", a => "SUBSTR(" + a[1] + ", 1, " + Regex.Match(a[0], @"\d+").Value + ")");
            // CAST(x AS DATE) becomes SQLite's DATE, which yields 'YYYY-MM-DD' text rather than a
            // date value; every other CAST is left to SQLite.
            sql = Calls(sql, "CAST", a => Regex.Match(a[0], @"^(.+)\s+AS\s+DATE$", Options) is { Success: true } m ? "DATE(" + m.Groups[1].Value + ")" : null);
            sql = Calls(sql, "RIGHT", a => "SUBSTR(" + a[0] + ", -(" + a[1] + "))");

            List<string> result = new List<string>();
            foreach (string statement in Split(sql))
            {
                string s = Top(statement.Trim());
                if (s == "")
                {
                    continue;
                }
                if (Regex.IsMatch(s, @"^MERGE\b", Options))
                {
                    result.AddRange(Merge(s));
                    continue;
                }
                s = Into(s);
                s = Regex.Replace(s, @"^DELETE\s+(\w+)\s+FROM\s+(\S+)\s+(?:AS\s+)?\1\b", "DELETE FROM $2 AS $1", Options);
                result.Add(UpdateFrom(s));
            }
            return result;
        }

        /// <summary>
        /// 括号外的单词（和分号）及其位置，跳过字符串和 [名称]
        /// </summary>
        private static IEnumerable<(string Word, int Pos)> TopWords(string s)
        {
            int depth = 0;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'' || c == '[')
                {
                    i = Skip(s, i);
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (depth == 0 && c == ';')
                {
                    yield return (";", i);
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    int start = i;
                    while (i + 1 < s.Length && (char.IsLetterOrDigit(s[i + 1]) || s[i + 1] == '_' || s[i + 1] == '@'))
                    {
                        i++;
                    }
                    if (depth == 0)
                    {
                        yield return (s.Substring(start, i - start + 1).ToUpperInvariant(), start);
                    }
                }
            }
        }

        /// <summary>
        /// 跳过 i 处开始的字符串或 [名称]，返回其结束处
        /// </summary>
        private static int Skip(string s, int i)
        {
            int end = s.IndexOf(s[i] == '[' ? ']' : '\'', i + 1);
            return end < 0 ? s.Length : end;
        }

        /// <summary>
        /// open 之后第一个没有配对的右括号位置（open 为左括号时即与它配对的右括号），没有时为文本末尾
        /// </summary>
        private static int Close(string s, int open)
        {
            int depth = 0;
            for (int i = open + 1; i < s.Length; i++)
            {
                if (s[i] == '\'' || s[i] == '[')
                {
                    i = Skip(s, i);
                }
                else if (s[i] == '(')
                {
                    depth++;
                }
                else if (s[i] == ')' && depth-- == 0)
                {
                    return i;
                }
            }
            return s.Length;
        }

        /// <summary>
        /// 按括号外的逗号拆分
        /// </summary>
        private static List<string> SplitTop(string s)
        {
            List<string> parts = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\'' || s[i] == '[')
                {
                    i = Skip(s, i);
                }
                else if (s[i] == '(')
                {
                    depth++;
                }
                else if (s[i] == ')')
                {
                    depth--;
                }
                else if (s[i] == ',' && depth == 0)
                {
                    parts.Add(s.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(s.Substring(start).Trim());
            return parts;
        }

        /// <summary>
        /// 改写函数调用 name(…)，里层先改；rewrite 返回 null 时保持原样
        /// </summary>
        private static string Calls(string s, string name, Func<List<string>, string> rewrite)
        {
            foreach (Match m in Regex.Matches(s, @"\b" + name + @"\s*\(", Options).Cast<Match>().Reverse())
            {
                int open = m.Index + m.Length - 1, close = Close(s, open);
                string replacement = rewrite(SplitTop(s.Substring(open + 1, close - open - 1)));
                if (replacement != null)
                {
                    s = s.Substring(0, m.Index) + replacement + s.Substring(close + 1);
                }
            }
            return s;
        }

        /// <summary>
        /// 没有分号分隔的多条语句逐条拆开
        /// </summary>
        private static List<string> Split(string sql)
        {
            List<string> result = new List<string>();
            int start = 0;
            string verb = null, prev = null;
            bool absorbed = false;
            foreach (var (word, pos) in TopWords(sql))
            {
                if (word == ";")
                {
                    result.Add(sql.Substring(start, pos - start));
                    start = pos + 1;
                    verb = null;
                }
                else if (Verbs.Contains(word))
                {
                    if (verb == null)
                    {
                        verb = word;
                        absorbed = false;
                    }
                    else if (verb == "MERGE" || (word == "SELECT" && (prev == "UNION" || prev == "ALL" || prev == "EXCEPT" || prev == "INTERSECT")))
                    {
                    }
                    else if (!absorbed && (verb == "INSERT" || verb == "WITH" || verb == "CREATE"))
                    {
                        absorbed = true;
                    }
                    else
                    {
                        result.Add(sql.Substring(start, pos - start));
                        start = pos;
                        verb = word;
                        absorbed = false;
                    }
                }
                prev = word;
            }
            result.Add(sql.Substring(start));
            return result;
        }

        /// <summary>
        /// SELECT TOP n … 改为所在查询末尾的 LIMIT n
        /// </summary>
        private static string Top(string s)
        {
            Match m;
            while ((m = Regex.Match(s, @"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", Options)).Success)
            {
                int end = Close(s, m.Index + m.Length - 2);
                s = s.Substring(0, m.Index) + "SELECT " + s.Substring(m.Index + m.Length, end - m.Index - m.Length) + " LIMIT " + m.Groups[1].Value + s.Substring(end);
            }
            return s;
        }

        /// <summary>
        /// SELECT … INTO #t FROM … 改为 CREATE TEMP TABLE #t AS SELECT … FROM …
        /// </summary>
        private static string Into(string s)
        {
            var words = TopWords(s).ToList();
            if (words.Count == 0 || (words[0].Word != "SELECT" && words[0].Word != "WITH"))
            {
                return s;
            }
            var into = words.FirstOrDefault(x => x.Word == "INTO");
            if (into.Word == null)
            {
                return s;
            }
            Match name = Regex.Match(s.Substring(into.Pos), @"^INTO\s+(\S+)", Options);
            return "CREATE TEMP TABLE " + name.Groups[1].Value + " AS " + s.Substring(0, into.Pos) + s.Substring(into.Pos + name.Length);
        }

        /// <summary>
        /// SET 左边去掉别名：a.x = … 改为 x = …
        /// </summary>
        private static string SetColumns(string sets)
        {
            return Regex.Replace(sets, @"(^|,)\s*\w+\.(\w+)\s*=", "$1 $2 =");
        }

        /// <summary>
        /// [WITH …] UPDATE a SET … FROM t a, s b | t a INNER JOIN s b ON … WHERE … 改为 UPDATE t AS a SET … FROM s b WHERE …
        /// </summary>
        private static string UpdateFrom(string s)
        {
            var words = TopWords(s).ToList();
            int u = words.FindIndex(x => x.Word == "UPDATE");
            int set = words.FindIndex(Math.Max(u, 0), x => x.Word == "SET");
            int from = words.FindIndex(Math.Max(set, 0), x => x.Word == "FROM");
            if (u < 0 || set < 0 || from < 0)
            {
                return s;
            }
            int where = words.FindIndex(from, x => x.Word == "WHERE");
            string alias = s.Substring(words[u].Pos + 6, words[set].Pos - words[u].Pos - 6).Trim();
            string sets = SetColumns(s.Substring(words[set].Pos + 3, words[from].Pos - words[set].Pos - 3));
            int fromEnd = where < 0 ? s.Length : words[where].Pos;
            string list = s.Substring(words[from].Pos + 4, fromEnd - words[from].Pos - 4).Trim();
            string cond = where < 0 ? "1=1" : s.Substring(words[where].Pos + 5);
            string target, rest;
            Match join = Regex.Match(list, @"^(\S+)\s+(?:AS\s+)?(\w+)\s+INNER\s+JOIN\s+(.+?)\s+ON\s+(.+)$", Options);
            if (join.Success)
            {
                target = join.Groups[1].Value + " AS " + join.Groups[2].Value;
                rest = join.Groups[3].Value;
                cond = "(" + join.Groups[4].Value + ") AND (" + cond + ")";
            }
            else
            {
                List<string> items = SplitTop(list);
                string own = items.First(x => Regex.IsMatch(x, @"\s(?:AS\s+)?" + Regex.Escape(alias) + "$", Options));
                target = Regex.Replace(own, @"^(\S+)\s+(?:AS\s+)?(\w+)$", "$1 AS $2", Options);
                rest = string.Join(", ", items.Where(x => x != own));
            }
            return s.Substring(0, words[u].Pos) + "UPDATE " + target + " SET " + sets + " FROM " + rest + " WHERE " + cond;
        }

        /// <summary>
        /// MERGE 拆成 UPDATE … FROM（WHEN MATCHED）和 INSERT … SELECT … WHERE NOT EXISTS（WHEN NOT MATCHED）
        /// </summary>
        private static List<string> Merge(string s)
        {
            // SQL Server runs MERGE as one statement and raises an error when several source rows
            // match one target row; here the clauses run as separate statements, and such a row is
            // updated from one of the matches without error.
            Match head = Regex.Match(s, @"^MERGE\s+INTO\s+(\S+)\s+(?:AS\s+)?(\w+)\s+USING\s*\(", Options);
            int close = Close(s, head.Index + head.Length - 1);
            string target = head.Groups[1].Value, alias = head.Groups[2].Value;
            string source = "(" + s.Substring(head.Length, close - head.Length) + ")";
            Match on = Regex.Match(s.Substring(close + 1), @"^\s*(?:AS\s+)?(\w+)\s+ON\s+(.+?)\s+(?=WHEN\s)", Options);
            source += " AS " + on.Groups[1].Value;
            string cond = on.Groups[2].Value;
            List<string> result = new List<string>();
            string insert = null;
            foreach (Match clause in Regex.Matches(s, @"WHEN\s+(NOT\s+)?MATCHED\s+THEN\s+(.+?)(?=\s+WHEN\s+(?:NOT\s+)?MATCHED\s|$)", Options))
            {
                string body = clause.Groups[2].Value;
                if (clause.Groups[1].Success)
                {
                    Match values = Regex.Match(body, @"^INSERT\s*\((.+?)\)\s*VALUES\s*\((.+)\)\s*$", Options);
                    insert = "INSERT INTO " + target + " (" + values.Groups[1].Value + ") SELECT " + values.Groups[2].Value + " FROM " + source
                        + " WHERE NOT EXISTS (SELECT 1 FROM " + target + " AS " + alias + " WHERE " + cond + ")";
                }
                else
                {
                    result.Add("UPDATE " + target + " AS " + alias + " SET " + SetColumns(Regex.Replace(body, @"^UPDATE\s+SET\s+", "", Options)) + " FROM " + source + " WHERE " + cond);
                }
            }
            // 先更新再插入：新插入的行不能再被更新一次
            if (insert != null)
            {
                result.Add(insert);
            }
            return result;
        }
    }
}
