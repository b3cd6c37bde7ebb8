/*
 * Turns one command line into a call on a type's own public methods. The constructor trims the
 * line and hands it to Parse, which separates the name from the bracketed argument text and splits
 * that with SplitArguments. It then collects the same-named methods and tries Convert on each in
 * turn. The first method whose arguments all convert sets Method and the stored arguments, and
 * Execute later invokes it with them. Parse fills errors only when it cannot resolve the line, so
 * IsValid reads those two results together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace DataObjectStore
{
	/// <summary>
	/// A command line such as GiveItem("KEY", 1) resolved against the public methods a type declares:
	/// the method and its arguments converted to the parameter types. Arguments are split on commas
	/// outside double quotes; a quoted argument keeps its text without the quotes. Missing trailing
	/// arguments take the parameters' defaults. When the line does not resolve, Errors says why.
	/// </summary>
	public class MethodDataObject
	{
		/// <summary>
		/// DeclaredOnly leaves out inherited methods, such as those of object; static and instance
		/// methods both count.
		/// </summary>
		private const BindingFlags CommandMethods = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		private readonly List<string> errors = new List<string>();
		private object[] arguments;

		public MethodDataObject(Type type, string line)
		{
			// A null line is read as empty, which Parse reports as having no method name.
			Parse(type, line == null ? string.Empty : line.Trim());
		}

		public MethodInfo Method { get; private set; }

		public List<string> Errors
		{
			get { return errors; }
		}

		public bool IsValid
		{
			get { return Method != null && errors.Count == 0; }
		}

		/// <summary>
		/// Invokes the method on target (ignored for a static method) and returns its result; null
		/// for an invalid line or a void method.
		/// </summary>
		public object Execute(object target)
		{
			if (!IsValid)
			{
				return null;
			}
			// A static method is invoked with a null target, whatever the caller passed.
			return Method.Invoke(Method.IsStatic ? null : target, arguments);
		}

		private void Parse(Type type, string line)
		{
			string name = line;
			List<string> args = new List<string>();
			int open = line.IndexOf('(');
			if (open >= 0)
			{
				// The last ')' is used, so a quoted argument may hold a bracket; any text after it
				// is dropped, e.g. "Foo(1) x" calls Foo with "1".
				int close = line.LastIndexOf(')');
				// This also covers a missing ')' (LastIndexOf returns -1).
				if (close < open)
				{
					errors.Add("Missing ')' in \"" + line + "\"");
					return;
				}
				name = line.Substring(0, open).Trim();
				string argText = line.Substring(open + 1, close - open - 1);
				// Only non-blank text is split, so "Foo()" and "Foo( )" give no arguments rather
				// than one empty one.
				if (argText.Trim().Length > 0)
				{
					args = SplitArguments(argText);
				}
			}
			if (name.Length == 0)
			{
				errors.Add("No method name in \"" + line + "\"");
				return;
			}

			List<MethodInfo> candidates = new List<MethodInfo>();
			foreach (MethodInfo m in type.GetMethods(CommandMethods))
			{
				// Property accessors, event accessors, operators and open generic methods are not
				// commands.
				if (m.Name == name && !m.IsSpecialName && !m.ContainsGenericParameters)
				{
					candidates.Add(m);
				}
			}
			if (candidates.Count == 0)
			{
				errors.Add("Unknown method \"" + name + "\" on " + type.Name);
				return;
			}

			// Overloads are tried in reflection order and the first that fits wins; the errors of
			// all of them are kept only when none fits.
			List<string> candidateErrors = new List<string>();
			foreach (MethodInfo m in candidates)
			{
				object[] converted;
				string error = Convert(m, args, out converted);
				if (error == null)
				{
					Method = m;
					arguments = converted;
					return;
				}
				candidateErrors.Add(error);
			}
			errors.AddRange(candidateErrors);
		}

		/// <summary>
		/// Returns null when every argument converts, otherwise what went wrong.
		/// </summary>
		private static string Convert(MethodInfo method, List<string> args, out object[] converted)
		{
			ParameterInfo[] parameters = method.GetParameters();
			converted = new object[parameters.Length];
			if (args.Count > parameters.Length)
			{
				return method.Name + " takes " + parameters.Length + " argument(s), got " + args.Count;
			}
			for (int i = 0; i < parameters.Length; i++)
			{
				if (i >= args.Count)
				{
					if (!parameters[i].IsOptional)
					{
						return method.Name + " needs argument " + (i + 1) + " (" + parameters[i].Name + ")";
					}
					// Missing trailing arguments are filled with the declared defaults, e.g.
					// Give(string key, int n = 1) called as Give("A") gets n = 1.
					converted[i] = parameters[i].DefaultValue;
					continue;
				}
				object value;
				if (!TryConvert(args[i], parameters[i].ParameterType, out value))
				{
					return method.Name + ": argument " + (i + 1) + " (" + parameters[i].Name + ") \"" + args[i] + "\" is not a " + parameters[i].ParameterType.Name;
				}
				converted[i] = value;
			}
			return null;
		}

		private static bool TryConvert(string text, Type type, out object value)
		{
			value = null;
			// Quotes are stripped whatever the target type, so "5" in quotes still converts to the
			// int 5.
			bool quoted = text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"';
			string raw = quoted ? text.Substring(1, text.Length - 2) : text;
			if (type == typeof(string) || type == typeof(object))
			{
				value = raw;
				return true;
			}
			if (type.IsEnum)
			{
				try
				{
					// Enum.Parse also accepts numbers and ignores case, so IsDefined turns away a
					// value such as "99" that names no member.
					value = Enum.Parse(type, raw, true);
					return Enum.IsDefined(type, value);
				}
				catch (ArgumentException)
				{
					return false;
				}
			}
			if (type == typeof(bool))
			{
				bool b;
				bool ok = bool.TryParse(raw, out b);
				value = b;
				return ok;
			}
			if (type == typeof(int))
			{
				int n;
				bool ok = int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
				value = n;
				return ok;
			}
			if (type == typeof(long))
			{
				long n;
				bool ok = long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
				value = n;
				return ok;
			}
			if (type == typeof(float))
			{
				float f;
				bool ok = float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
				value = f;
				return ok;
			}
			if (type == typeof(double))
			{
				double d;
				bool ok = double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
				value = d;
				return ok;
			}
			// Parameters of any other type never convert, so such methods fail to resolve.
			return false;
		}

		private static List<string> SplitArguments(string text)
		{
			List<string> args = new List<string>();
			StringBuilder current = new StringBuilder();
			bool inQuotes = false;
			foreach (char c in text)
			{
				if (c == '"')
				{
					// The quote stays in the argument text, which is how TryConvert later knows to
					// strip it.
					inQuotes = !inQuotes;
				}
				if (c == ',' && !inQuotes)
				{
					// Each piece is trimmed, so "1 , 2" gives "1" and "2", and a trailing comma
					// adds an empty last argument.
					args.Add(current.ToString().Trim());
					current.Length = 0;
					continue;
				}
				current.Append(c);
			}
			args.Add(current.ToString().Trim());
			return args;
		}
	}
}
