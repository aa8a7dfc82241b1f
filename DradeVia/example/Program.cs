/*
 * Runs the command line as a series of calls on one DotNetWrapper. Main splits the arguments at
 * each "--". Call picks an IDotNetWrapper method by name and argument count, converts the strings
 * to that method's parameter types, invokes it and hands the result to Print. Every call goes to
 * the same wrapper, so any state the wrapper keeps is seen by later calls in the same run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DradeVia.Example {
    /// <summary>
    /// Plays the script host's part: creates the "RegexWrapper" object (DotNetWrapper) and calls its
    /// members by name, as a script would. Calls on the same object are separated by "--":
    ///   DradeViaExample Member arg1 arg2 ... [-- Member arg1 ...]
    /// </summary>
    static class Program {
        [STAThread]
        static int Main(string[] args) {
            // With no arguments there is nothing to call, so the usage line is printed and the
            // exit code is 2, the same code a failed call gives.
            if (args.Length == 0) {
                Console.WriteLine("usage: DradeViaExample <member> [arguments...] [-- <member> [arguments...]]");
                return 2;
            }
            IDotNetWrapper wrapper = new DotNetWrapper();
            List<string> call = new List<string>();
            // The extra "--" at the end flushes the last call, so no step is needed after the
            // loop. A leading or doubled "--" finds call empty and is skipped. For example,
            // "IsMatch Hello h -- IsMatch Hello h true" makes two calls.
            foreach (string arg in args.Concat(new[] { "--" })) {
                if (arg != "--") {
                    call.Add(arg);
                } else if (call.Count > 0) {
                    // The first call that fails ends the run with exit code 2. Calls made before
                    // it have already printed their output.
                    if (!Call(wrapper, call[0], call.Skip(1).ToArray())) return 2;
                    call.Clear();
                }
            }
            return 0;
        }

        static bool Call(IDotNetWrapper wrapper, string name, string[] given) {
            // The first overload whose required count ≤ given ≤ total parameter count is chosen.
            // When several overloads fit, the order GetMethods returns them in decides which one
            // runs.
            MethodInfo method = typeof(IDotNetWrapper).GetMethods()
                .Where(m => m.Name == name)
                .FirstOrDefault(m => given.Length <= m.GetParameters().Length
                                  && given.Length >= m.GetParameters().Count(p => !p.IsOptional));
            if (method == null) {
                Console.WriteLine("no member " + name + " takes " + given.Length + " arguments");
                return false;
            }
            ParameterInfo[] parms = method.GetParameters();
            object[] values = new object[parms.Length];
            for (int i = 0; i < parms.Length; i++) {
                // A ref or out parameter reports a by-ref type, so its element type is used for
                // conversion. ChangeType throws if the string doesn't fit the type, for example
                // "yes" for a bool. Trailing arguments that aren't given take the parameter's
                // declared default.
                Type t = parms[i].ParameterType.IsByRef ? parms[i].ParameterType.GetElementType() : parms[i].ParameterType;
                values[i] = i < given.Length ? System.Convert.ChangeType(given[i], t) : parms[i].DefaultValue;
            }
            Print(method.Invoke(wrapper, values));
            // Invoke writes by-ref results back into values, so each ref or out parameter's final
            // value is printed after the return value.
            for (int i = 0; i < parms.Length; i++) {
                if (parms[i].ParameterType.IsByRef) Console.WriteLine(parms[i].Name + " = " + values[i]);
            }
            return true;
        }

        static void Print(object result) {
            // A two-dimensional object array, such as the table GetMatches returns, prints one
            // tab-separated line per row. A null result prints nothing.
            if (result is object[,] table) {
                for (int r = 0; r < table.GetLength(0); r++) {
                    string[] cells = new string[table.GetLength(1)];
                    for (int c = 0; c < cells.Length; c++) cells[c] = System.Convert.ToString(table[r, c]);
                    Console.WriteLine(string.Join("\t", cells));
                }
            } else if (result != null) {
                Console.WriteLine(result);
            }
        }
    }
}
