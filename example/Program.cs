/*
 * Invokes one public method of DownloadControl named by the first argument, converts the remaining
 * arguments in order to its non-out parameter types, and prints any return value and each out
 * value by name. An unknown name or a wrong argument count prints the method names and returns 1.
 */
using System;
using System.Linq;
using System.Reflection;

namespace DownloadControl.Example
{
    // Does the page's part: creates the control and calls one of its methods by name, as a page's script does.
    class Program
    {
        /// <summary>
        /// DeclaredOnly keeps inherited object members such as ToString out of both the lookup and
        /// the usage list.
        /// </summary>
        const BindingFlags ControlMethods = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        static int Main(string[] args)
        {
            var control = new DownloadControl();
            MethodInfo method = args.Length == 0 ? null : typeof(DownloadControl).GetMethod(args[0], ControlMethods);
            ParameterInfo[] inputs = method == null ? null : method.GetParameters().Where(p => !p.IsOut).ToArray();
            if (method == null || inputs.Length != args.Length - 1)
            {
                System.Console.WriteLine("usage: METHOD [ARGUMENT ...], METHOD one of " + string.Join(", ", typeof(DownloadControl).GetMethods(ControlMethods).Select(m => m.Name)));
                return 1;
            }
            // Out slots stay null here; Invoke fills them, and the loop below reads them back by
            // Position.
            object[] values = method.GetParameters().Select(p => p.IsOut ? null : Convert.ChangeType(args[1 + Array.IndexOf(inputs, p)], p.ParameterType)).ToArray();
            object result = method.Invoke(control, values);
            if (method.ReturnType != typeof(void))
            {
                System.Console.WriteLine(result);
            }
            foreach (ParameterInfo output in method.GetParameters().Where(p => p.IsOut))
            {
                System.Console.WriteLine(output.Name + " = " + values[output.Position]);
            }
            return 0;
        }
    }
}
