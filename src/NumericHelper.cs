using System;
using System.Globalization;

/// <summary>
/// Numeric functions
/// </summary>
public static class NumericHelper
{
    /// <summary>
    /// Checks whether the given Expression contains only digits.
    /// Some string are seen as numbers (0x34EF) and some other
    /// aren't ("2345fg").
    /// </summary>
    /// <param name="expression"></param>
    /// <returns></returns>
    public static bool IsNumeric(object expression)
    {
        if (expression == null)
            return false;

        string expr = expression as string;

        if (expr != null)
        {
            CultureInfo provider = Provider(expr);

            // NumberStyles.Any allows thousands separators, currency symbols, exponents and
            // parentheses, so "(1,000)" counts as numeric.
            if (double.TryParse(expr, NumberStyles.Any, provider, out _))
                return true;

            if (expr.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                //
                // test hex number (0x9de20a good 0x103.40 bad)
                if (Int64.TryParse(expr.Substring("0x".Length), NumberStyles.AllowHexSpecifier, provider, out _))
                    return true;
            }
            else if (expr.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
            {
                //
                //  test VBx hex number (&H9de20a good &H103.40 bad)
                if (Int64.TryParse(expr.Substring("&H".Length), NumberStyles.AllowHexSpecifier, provider, out _))
                    return true;
            }
        } //-- end if string
        else
        {
            //
            //  test number (0 or 247 or 10.5)
            if (double.TryParse(expression.ToString(), out _)) 
                return true;
        }

        // "True" or "False" in any case also counts as numeric, matching Val returning -1 or 0 for
        // them.
        if (Boolean.TryParse(expression.ToString(), out _))
            return true;

        return false;
    }


    /// <summary>
    /// Converts a string to number, taking error in account
    /// </summary>
    /// <param name="expression"></param>
    /// <returns></returns>
    public static double Val(string expression)
    {
        //
        //  if no string then no need to work hard
        if (expression == null) 
            return 0;


        if (expression.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            CultureInfo provider = Provider(expression);
            //
            // test hex number (0x9de20a good 0x103.40 bad)
            if (Int64.TryParse(expression.Substring("0x".Length), NumberStyles.AllowHexSpecifier, provider, out var lintTest))
                return lintTest;
        }
        else if (expression.StartsWith("&H", StringComparison.OrdinalIgnoreCase))
        {
            CultureInfo provider = Provider(expression);
            //
            //  test VBx hex number (&H9de20a good &H103.40 bad)
            if (Int64.TryParse(expression.Substring("&H".Length), NumberStyles.AllowHexSpecifier, provider, out var lintTest))
                return lintTest;
        }


        //
        //   Keep fist part to convert to number
        for (int i = expression.Length; i > 0; i--)
        {
            // Tries ever shorter prefixes, longest first, so trailing text is ignored. "12.5kg"
            // fails whole and as "12.5k", then returns 12.5 from "12.5". When nothing parses, this
            // costs one parse per character.
            if (double.TryParse(expression.Substring(0, i), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var dblTest))
                return dblTest;
        }

        //
        //  Bad number
        return 0;
    }

    /// <summary>
    /// Converts an object to number, taking error in account
    /// </summary>
    /// <param name="expression"></param>
    /// <returns></returns>
    public static double Val(object expression)
    {
        //
        //  if no object then no need to work hard
        if (expression == null)
            return 0;

        if (double.TryParse(Convert.ToString(expression, CultureInfo.InvariantCulture), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var dblTest))
            return dblTest;
        
        if (bool.TryParse(expression.ToString(), out var boolTest))
            return (boolTest == true) ? -1 : 0;

        // A date-like string gives only its day of month, so "2020-03-17" gives 17.
        if (DateTime.TryParse(expression.ToString(), out var dateTest))
            return dateTest.Day;
        
        //
        //  Bad number
        return 0;
    }

    /// <summary>
    /// Converts a char to number
    /// </summary>
    /// <param name="expression"></param>
    /// <returns></returns>
    public static int Val(char expression)
    {
        // Only a single decimal digit parses. Any other char gives 0.
        if (int.TryParse(expression.ToString(), out var intTest))
            return intTest;

        //
        //  Bad
        return 0;
    }

    private static CultureInfo Provider(string subject)
    {
        // A leading "$" selects en-US so NumberStyles.Any accepts the dollar sign as a currency
        // symbol. Every other string uses the invariant culture, so "." is always the decimal
        // separator whatever the machine settings.
        return subject.StartsWith("$") ? new CultureInfo("en-US") : CultureInfo.InvariantCulture;
    } //-- end Provider()
}
