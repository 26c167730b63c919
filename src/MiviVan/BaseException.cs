/*
 * Abstract base for the program's exceptions. When given an inner exception, it records the type
 * and method where that exception was thrown in TargetMethodName, which Logger.LogError(Exception)
 * puts before the message.
 */
using log4net;
using System;
using System.Diagnostics;

namespace MiviVan {
    public abstract class BaseException : Exception  {
        // конструктор без параметров
        protected BaseException() : this( string.Empty, null ) { }

        // конструктор без вложенных исключений
        protected BaseException( string message ) : this( message, null ) { }

        // конструктор с вложенными исключениями
        protected BaseException(string message, Exception innerException) : base(message, innerException) {
            // Without an inner exception, as with both shorter constructors, TargetMethodName
            // stays null.
            if (innerException == null) return;

            try {
                // An AggregateException with children is replaced by its first child, so the name
                // points at the real throw site rather than at the aggregate.
                if (innerException is AggregateException && ((AggregateException)innerException).InnerExceptions.Count > 0) {
                    innerException = ((AggregateException)innerException).InnerExceptions[0];
                }
                var methodBase = new StackTrace( innerException, true ).GetFrame(0).GetMethod();
                // имя типа + имя метода, откуда было выброшено исключение
                TargetMethodName = string.Format( @"{0}.{1}", methodBase.DeclaringType == null ? string.Empty : methodBase.DeclaringType.FullName, methodBase.Name );
            } catch {
                // Any failure while reading the trace, such as GetFrame(0) returning null for an
                // exception with no frames, leaves an empty name instead of escaping the
                // constructor.
                TargetMethodName = string.Empty;
            }
        } // BaseException

        public string TargetMethodName { get; private set; }
    } // class BaseException
} // namespace MiviVan
