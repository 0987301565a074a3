/*
 * Holds an exception and a boxed result; both methods overwrite both fields and return the same
 * instance for chaining, InitializeWithType setting result to default(T).
 */
using System;

namespace QuaveVex.Revit.XRAY.Helpers
{
    internal class EvalResult
    {
        internal Exception ex = null;
        internal object result = null;
        internal EvalResult InitializeWithType<T>()
        {
            ex = null;
            result = default(T);
            return this;
        }
        internal EvalResult New<T>(Exception ex, T result)
        {
            this.ex = ex;
            this.result = result;
            return this;
        }
    }
}
