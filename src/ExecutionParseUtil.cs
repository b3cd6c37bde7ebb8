/*
 * Splits call-like text such as Name(arg1, arg2) into a trimmed name and an array of typed
 * argument values.
 */
using System;

public class ExecutionParseUtil
{
    public static void splitFunction(string exepression, out string name, out object[] parameters)
    {
        // Uses the first "(" and the first ")". Text without "(" makes Substring throw, and every
        // comma splits arguments, including commas inside quotes.
        int i = exepression.IndexOf("(");
        name = exepression.Substring(0, i).Trim();

        string paramStr = exepression.Substring(i + 1, exepression.IndexOf(")") - i - 1);
        string[] splitParam = paramStr.Split(',');

        parameters = new object[splitParam.Length];

        for (int j = 0; j < splitParam.Length; j++)
        {
            // For example, Give("a", 2) gives the name "Give" and the arguments "a" and int 2.
            // Empty parentheses leave one empty piece, which matches no type and throws.
            parameters[j] = null;

            //Check if it's a string.
            string tempT = splitParam[j].Trim();
            if (tempT.StartsWith("\"") && tempT.EndsWith("\""))
            {
                tempT = tempT.Substring(1, tempT.Length - 2);
                parameters[j] = tempT;
            }
            else
            {
                //Check if it's a bool.
                bool b;
                // Bool is tried before int and int before double, so "3" stays int, "3.5" becomes
                // double, and "true" becomes bool. Double parsing follows the current culture.
                if (Boolean.TryParse(tempT, out b))
                {
                    parameters[j] = b;
                }
                else
                {
                    //Check if it's an int.
                    int ii;
                    if (Int32.TryParse(tempT, out ii))
                    {
                        parameters[j] = ii;
                    }
                    else
                    {
                        //Check if it's a double.
                        double dd;
                        if (Double.TryParse(tempT, out dd))
                        {
                            parameters[j] = dd;
                        }
                    }
                }
            }

            if (parameters[j] == null)
            {
                throw new Exception("Can't parse parameter: " + tempT);
            }
        }
    }

}
