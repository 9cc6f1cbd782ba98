using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;

namespace TaldaDor.Utilities
{
    public class NAACCRExpressionEvaluator
    {
        // gets a NAACCR item value from a match criteria expression
        // example: <<dateOfBirthYear>><<dateOfBirthMonth>>, for 1950 Jan would be returned as 195001
        // also evaluates the mid() method, as well as the SOUNDEX()

        public static string EvaluateExpression(string Expression, DataRow dr)
        {
            
            // Only letter-only field names inside << >> are substituted; each must be a column of
            // the row or indexing throws.
            Regex reg = new Regex("<<[A-Za-z]+>>");
            MatchCollection coll = reg.Matches(Expression);

            //assume we are dealing with a regular NAACCR field such as <<parentLastName>>
            bool reg_field = true;
            foreach (Match m in coll) 
            {
                // clean the match of the << >> signs
                string cleaned_expr = m.Value.Replace("<<", "").Replace(">>", "");
                // Replace swaps every occurrence of the placeholder, so repeats are filled on the
                // first pass.
                Expression = Expression.Replace(m.Value, dr[cleaned_expr].ToString());
                reg_field = false;
            }

            string expr_val = "";

            // Runs after field substitution, so mid() works on the substituted values; the text
            // argument may hold only letters, digits and spaces.
            reg = new Regex(@"(mid\([A-Z a-z0-9]+,\d+,\d+\))");
            coll = reg.Matches(Expression);

            foreach (Match m in coll)
            {
                // clean the match of the mid( ) wrapper
                string cleaned_expr = m.Value.Replace("mid(", "").Replace(")", "");
                int tmp_len = cleaned_expr.Split(',')[0].Length;
                // Starts past the text length are left unevaluated, so the mid() stays in the
                // output; a start equal to the length (1-based) takes the last character.
                if (int.Parse(cleaned_expr.Split(',')[1].ToString()) > tmp_len) continue;
                // Skips lengths reaching past the end; e.g. text of 6, start 2 allows length up to
                // 5.
                if (int.Parse(cleaned_expr.Split(',')[2].ToString()) > (tmp_len - int.Parse(cleaned_expr.Split(',')[1].ToString()) + 1)) continue;

                // Start is 1-based, hence the minus one.
                expr_val = cleaned_expr.Split(',')[0].Substring(int.Parse(cleaned_expr.Split(',')[1].ToString()) - 1, int.Parse(cleaned_expr.Split(',')[2].ToString()));

                Expression = Expression.Replace(m.Value, expr_val);
                reg_field = false;
            }


            // Soundex arguments may hold letters and spaces only; digits leave the call
            // unevaluated.
            reg = new Regex(@"(Soundex\([A-Z a-z]+\))");
            coll = reg.Matches(Expression);
            foreach (Match m in coll)
            {
                // clean the match of the Soundex( ) wrapper
                string cleaned_expr = m.Value.Replace("Soundex(", "").Replace(")", "");
                expr_val = Soundex.ToSoundexCode(cleaned_expr);
                Expression = Expression.Replace(m.Value, expr_val);
                reg_field = false;
            }

            // Any substitution means the result is the expression text; otherwise the whole
            // expression is taken as a column name.
            if (!reg_field)
            {
                return Expression.Trim();
            }
            else
            {
                return dr[Expression.Trim()].ToString();
            }
        }
    }
}
