/*
 * Joins an exception's message with, when asked, the messages of its whole inner-exception chain,
 * one per line, and then optionally its own stack trace. Stack traces of inner exceptions are
 * never included, because the recursion passes false.
 */
using System;

namespace Shared.Extensions
{
    /// <summary>Formats exceptions for logs and the console.</summary>
    public static class ExceptionExtensions
    {
        public static string GetMessage(this Exception exception, bool includeInnerExceptions, bool includeStackTrace)
        {
            var inner = includeInnerExceptions && exception.InnerException != null ? Environment.NewLine + exception.InnerException.GetMessage(true, false) : "";
            return exception.Message + inner + (includeStackTrace ? Environment.NewLine + exception.StackTrace : "");
        }
    }
}
