// Part of the SQL Server stand-in (see Program.cs): rewrites the T-SQL the program sends into
// SQL that SQLite runs with the same meaning.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public static class TSqlTranslator
    {
        public static string Translate(string sql)
        {
            // String literals are set aside so that no rewrite touches their text.
            List<string> literals = new List<string>();
            sql = Regex.Replace(sql, "'(?:[^']|'')*'", m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });

            sql = Regex.Replace(sql, @"(\[\w+\]\.)?\[dbo\]\.|\bdbo\.", "", RegexOptions.IgnoreCase);
            // The update lock hint goes: SQLite locks the whole file for a writing transaction.
            sql = Regex.Replace(sql, @"\bwith\s*\(\s*updlock\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"^(\s*delete)\s+(?!from\b)", "$1 from ", RegexOptions.IgnoreCase);
            sql = RewriteCalls(sql, "convert", a => "cast(" + a[1] + " as " + (Regex.IsMatch(a[0], "int", RegexOptions.IgnoreCase) ? "integer" : "text") + ")");
            sql = RewriteCalls(sql, "isnull", a => "ifnull(" + string.Join(",", a) + ")");
            sql = RewriteCalls(sql, "len", a => "length(rtrim(" + a[0] + "))");
            sql = RewriteCalls(sql, "left", a => "substr(" + a[0] + ", 1, " + a[1] + ")");
            sql = RewriteCalls(sql, "substring", a => "substr(" + string.Join(",", a) + ")");
            // SQL Server compares a string with a number as numbers.
            sql = Regex.Replace(sql, @"(substr\([^()]*\))(\s*(?:>=|<=|<>|!=|=|<|>)\s*-?\d+\b)", "cast($1 as integer)$2", RegexOptions.IgnoreCase);
            // So does a column tested against bare numbers in a condition (not a SET's assignment).
            sql = Regex.Replace(sql, @"(?<=\b(?:where|and|or|on|not|when)\s+|\(\s*)([a-z_]\w*(?:\.\w+)?)(?=\s*(?:(?:>=|<=|<>|!=|=|<|>)\s*-?\d+\b|in\s*\(\s*-?\d+\s*(?:,\s*-?\d+\s*)*\)))",
                                "cast($1 as integer)", RegexOptions.IgnoreCase);

            sql = Regex.Replace(sql, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value)]);
            // LIKE with a [...] class becomes GLOB, whose * and ? stand for % and _.
            sql = Regex.Replace(sql, @"\blike\s+'((?:[^']|'')*\[(?:[^']|'')*)'", m => "glob '" + m.Groups[1].Value.Replace('%', '*').Replace('_', '?') + "'", RegexOptions.IgnoreCase);
            return sql;
        }

        /// <summary>
        /// Replaces each call of the function name(...) with what make returns for its arguments,
        /// inner calls first.
        /// </summary>
        private static string RewriteCalls(string sql, string name, System.Func<string[], string> make)
        {
            Regex call = new Regex(@"\b" + name + @"\s*\(", RegexOptions.IgnoreCase);
            MatchCollection calls;
            // The last call goes first, so that calls nested in its arguments are already done.
            while ((calls = call.Matches(sql)).Count > 0)
            {
                Match last = calls[calls.Count - 1];
                int depth = 0, i = last.Index + last.Length;
                List<string> args = new List<string>();
                StringBuilder arg = new StringBuilder();
                for (; i < sql.Length; i++)
                {
                    char c = sql[i];
                    if (c == '(') depth++;
                    if (c == ')' && depth-- == 0) break;
                    if (c == ',' && depth == 0) { args.Add(arg.ToString().Trim()); arg.Clear(); continue; }
                    arg.Append(c);
                }
                args.Add(arg.ToString().Trim());
                sql = sql.Substring(0, last.Index) + make(args.ToArray()) + sql.Substring(System.Math.Min(i + 1, sql.Length));
            }
            return sql;
        }
    }
}
