// Part of the data service replacement: turns the SQL Server syntax the pages write into SQLite's.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WsGESubstitute
{
    internal static class SqlServerDialect
    {
        private static readonly Regex top = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s", RegexOptions.IgnoreCase);
        private static readonly Regex dayOf = new Regex(@"^DATEDIFF\s*\(\s*day\s*,\s*0\s*,(.*)\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static string ToSqlite(string sql)
        {
            sql = RewriteCalls(sql);
            Match match = top.Match(sql);
            if (match.Success)
                sql = "SELECT " + sql.Substring(match.Length) + " LIMIT " + match.Groups[1].Value;
            return sql;
        }

        private static bool IsWordChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }

        // Index just past the string literal that starts at start ('' inside it is a quote).
        private static int EndOfLiteral(string sql, int start)
        {
            int i = start + 1;
            while (i < sql.Length)
            {
                if (sql[i] == '\'')
                {
                    if (i + 1 < sql.Length && sql[i + 1] == '\'')
                        i += 2;
                    else
                        return i + 1;
                }
                else
                    i++;
            }
            return sql.Length;
        }

        // Index of the ')' closing the '(' at open, and the arguments between them.
        private static int Arguments(string sql, int open, List<string> args)
        {
            int depth = 0;
            int argStart = open + 1;
            int i = open;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    i = EndOfLiteral(sql, i);
                    continue;
                }
                if (c == '(')
                    depth++;
                else if (c == ')' && --depth == 0)
                {
                    args.Add(sql.Substring(argStart, i - argStart).Trim());
                    return i;
                }
                else if (c == ',' && depth == 1)
                {
                    args.Add(sql.Substring(argStart, i - argStart).Trim());
                    argStart = i + 1;
                }
                i++;
            }
            return -1;
        }

        private static string Rewrite(string name, List<string> args)
        {
            if (name == "GETDATE" && args.Count == 1 && args[0].Length == 0)
                return "datetime('now', 'localtime')";
            if (name == "CONVERT" && args.Count == 3 && args[2] == "105")
                return "strftime('%d-%m-%Y', " + RewriteCalls(args[1]) + ")";
            if (name == "DATEADD" && args.Count == 3 && args[0].ToLowerInvariant() == "day" && args[1] == "0")
            {
                Match match = dayOf.Match(args[2]);
                if (match.Success)
                    return "date(" + RewriteCalls(match.Groups[1].Value.Trim()) + ")";
            }
            return null;
        }

        // CONVERT(VARCHAR(10), x, 105), GETDATE() and DATEADD(day, 0, DATEDIFF(day, 0, x)); a '+' next to
        // a string literal joins strings: SQLite's '||' (a numeric '+' stays).
        private static string RewriteCalls(string sql)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'')
                {
                    int end = EndOfLiteral(sql, i);
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (IsWordChar(c))
                {
                    int end = i;
                    while (end < sql.Length && IsWordChar(sql[end]))
                        end++;
                    int open = end;
                    while (open < sql.Length && sql[open] == ' ')
                        open++;
                    string rewritten = null;
                    List<string> args = new List<string>();
                    int close = open < sql.Length && sql[open] == '(' ? Arguments(sql, open, args) : -1;
                    if (close > 0)
                        rewritten = Rewrite(sql.Substring(i, end - i).ToUpperInvariant(), args);
                    if (rewritten != null)
                    {
                        sb.Append(rewritten);
                        i = close + 1;
                    }
                    else
                    {
                        sb.Append(sql, i, end - i);
                        i = end;
                    }
                }
                else
                {
                    bool joinsStrings = c == '+' && (sb.ToString().TrimEnd().EndsWith("'") || sql.Substring(i + 1).TrimStart().StartsWith("'"));
                    sb.Append(joinsStrings ? "||" : c.ToString());
                    i++;
                }
            }
            return sb.ToString();
        }
    }
}
