// Does the legacy client's part: creates KNmRnoce and calls its members late-bound, by name, as the
// client does through IDispatch. Each line of standard input is one call as a JSON array: the
// method's name, then its in and ref arguments in order.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;

using KNmRnoceBD;

namespace Example
{
    /// <summary>
    /// Each JSON array is turned into a call: for example,
    /// ["AS_GetRecords","filas",2,0,null,null,""] gives the seven parameters of AS_GetRecords with
    /// RecsOut skipped, since out parameters take no value from the line.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The instance is kept as object, so every member is reached through reflection, the
            // way a late-bound client reaches it.
            object cliente = new KNmRnoce();
            JavaScriptSerializer json = new JavaScriptSerializer();
            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                if (linea.Trim() == "")
                    continue;
                // JavaScriptSerializer turns a JSON array into object[], so element 0 is the
                // method's name, and nested arrays such as a delta of rows arrive as object[]
                // inside object[].
                object[] llamada = (object[])json.DeserializeObject(linea);
                // GetMethod returns null for a name the class does not have publicly, and the next
                // line then throws.
                MethodInfo metodo = cliente.GetType().GetMethod((string)llamada[0]);
                ParameterInfo[] parametros = metodo.GetParameters();
                object[] args = new object[parametros.Length];
                // Index 0 of the call holds the name, so values are taken from index 1 on, one for
                // each parameter that is not out; out slots stay null until Invoke fills them.
                int siguiente = 1;
                foreach (ParameterInfo p in parametros)
                {
                    if (!p.IsOut)
                        args[p.Position] = Convertir(llamada[siguiente++], p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType);
                }
                Console.Write(metodo.Name + ":");
                // Only a COMException thrown by the called member is caught and printed; any other
                // failure ends the loop.
                try
                {
                    // Invoke writes the ref and out results back into args, which is why the loop
                    // below prints from args and not from the JSON values.
                    object retorno = metodo.Invoke(cliente, args);
                    Console.WriteLine(metodo.ReturnType == typeof(void) ? "" : " " + Texto(retorno));
                    foreach (ParameterInfo p in parametros.Where(p => p.ParameterType.IsByRef))
                        Console.WriteLine("  " + p.Name + " = " + Texto(args[p.Position]));
                }
                catch (TargetInvocationException e) when (e.InnerException is COMException)
                {
                    Console.WriteLine(" COMException: " + e.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// A JSON null for an object parameter becomes DBNull, which COM interop passes as a
        /// VARIANT Null; a JSON number for an int parameter goes through Convert.ToInt32; every
        /// other value is passed on unchanged.
        /// </summary>
        private static object Convertir(object valor, Type tipo)
        {
            if (tipo == typeof(object))
                return valor ?? DBNull.Value;
            if (tipo == typeof(int))
                return Convert.ToInt32(valor);
            return valor;
        }

        /// <summary>
        /// Formats results recursively, so object[]{1L, "a"} prints as "[1, a]", and it keeps a CLR
        /// null ("null") apart from DBNull ("Null").
        /// </summary>
        private static string Texto(object valor)
        {
            if (valor is object[])
                return "[" + string.Join(", ", ((object[])valor).Select(Texto)) + "]";
            if (valor == null)
                return "null";
            if (valor is DBNull)
                return "Null";
            return valor.ToString();
        }
    }
}
