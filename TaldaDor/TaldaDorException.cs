using System;
using System.Linq;

namespace TaldaDor
{
    public class ExceptionParameter
    {
        public ExceptionParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>
    /// An error with the class and method it came from and the parameters of the call, all carried
    /// in its Message.
    /// </summary>
    public class TaldaDorException : Exception
    {
        public TaldaDorException(string className, string method, string message, params ExceptionParameter[] parameters)
            : base(className + "." + method + ": " + message +
                   string.Concat(parameters.Select(p => "\r\n" + p.Name + " = " + p.Value)))
        {
        }
    }
}
