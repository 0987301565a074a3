/*
 * Exception type that carries only a message and adds no data.
 */
using System;

namespace QuaveVex.Revit.XRAY.Exceptions
{
    public class IgnoreException : System.Exception
    {
        public IgnoreException(string message) : base(message)
        {
        }
    }
}
