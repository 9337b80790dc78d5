/*
 * Joins an exception's message with each nested InnerException message, one per line, outermost
 * first.
 */
using System;
using System.Text;

namespace SoldaRio.Framework
{
    public static class Extensions
    {
        public static string FullMessage(this Exception value)
        {
            var actualEx = value;
            var str = new StringBuilder();
            str.AppendLine(actualEx.Message);
            // Only InnerException is followed, so an AggregateException contributes just its first
            // inner chain.
            while (actualEx.InnerException != null)
            {
                actualEx = actualEx.InnerException;
                str.AppendLine(actualEx.Message);
            }
            return str.ToString();
        }

    }
}
