/*
 * Holds string parameters parsed from text such as "a=1,b=2" and can write them back in the same
 * form. UpdateParameters merges into the existing entries, overwriting keys already present.
 * ToString joins every entry with the same separators.
 */
using System.Collections.Generic;
using System.Text;

namespace Battle
{
public class ParameterCollection {

    private const char ParameterSeparator = ',';
    private const char KeyValueSeparator = '=';

    Dictionary<string, string> parametersDic;

    public ParameterCollection() {
        parametersDic = new Dictionary<string, string>();
    }

    public bool HasKey(string key) {
        if(string.IsNullOrEmpty(key)) {
            return false;
        }
        return parametersDic.ContainsKey(key);
    }

    /// <summary>
    /// Returns string instead of bool.TrueString or TryParse.
    /// </summary>
    public string this[string key] {
        get {
            // Throws KeyNotFoundException for a key that is not present, so check HasKey first.
            return parametersDic[key];
        }
        set {
            parametersDic[key] = value;
        }
    }

    public bool UpdateParameters(string parameters) {
        if(string.IsNullOrEmpty(parameters)) {
            return false;
        }

        // Empty segments are dropped, so "a=1,,b=2" yields two pairs.
        string[] paramKVPs = parameters.Split(new[] { ParameterSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
        if(paramKVPs.Length <= 0) {
            return false;
        }

        foreach(string param in paramKVPs) {

            // "a==1" still yields a and 1. In "a=1=2" only "1" is kept. A segment with no '=' is
            // skipped.
            string[] kvp = param.Split(new[] { KeyValueSeparator }, System.StringSplitOptions.RemoveEmptyEntries);
            if(kvp.Length < 2) {
                continue;
            }
            parametersDic[kvp[0]] = kvp[1];
        }
        // Returns true whenever the text had a non-empty segment, even if no pair was stored, as
        // with "x".
        return true;
    }

    public override string ToString() {
        if(parametersDic.Count <= 0) {
            return string.Empty;
        }
        var sb = new StringBuilder();
        foreach(var kvp in parametersDic) {
            sb.AppendFormat("{0}{1}{2}{3}", kvp.Key, KeyValueSeparator, kvp.Value, ParameterSeparator);
        }

        //Remove last comma
        string result = sb.ToString();
        // Drops the trailing comma: a single entry a=1 first builds "a=1," and then returns "a=1".
        return result.Remove(result.Length - 1, 1);
    }
}
}
