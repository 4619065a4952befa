/*
 * Outcome wrappers: Result reports success, a message, an error code and an exception, and
 * Result<T> adds a Data payload. Success defaults to false, so any instance not built by a
 * SuccessResult factory, or not explicitly marked, counts as failed.
 */
using System;

namespace Torlelia.Dorlavan.Core
{
    public class Result
    {
        public virtual string Message { get; set; }

        public virtual int ErrorCode { get; set; }

        public virtual Exception Exception { get; set; }

        public virtual bool Success { get; set; }

        public Result()
        {
        }

        public static Result SuccessResult()
        {
            return new Result { Success = true };
        }

        public static Result FailedResult(string message)
        {
            return new Result { Success = false, Message = message };
        }

        public static Result FailedResult(string message, Exception ex)
        {
            return new Result { Success = false, Message = message, Exception = ex };
        }
    }

    public class Result<T> : Result
    {
        public Result()
        {
        }

        public T Data { get; set; }

        public Result(T data)
        {
            Data = data;
        }

        /// <summary>
        /// These static factories hide the base factories of the same names, so
        /// Result&lt;T&gt;.SuccessResult() returns the typed result.
        /// </summary>
        public static Result<T> SuccessResult()
        {
            return new Result<T> { Success = true };
        }

        public static Result<T> SuccessResult(T data)
        {
            return new Result<T>(data) { Success = true };
        }

        public static Result<T> SuccessResult(T data, string message)
        {
            return new Result<T>(data) { Success = true, Message = message };
        }

        /// <summary>
        /// These FailedResult variants leave Success at its default of false instead of setting it.
        /// </summary>
        public static Result<T> FailedResult()
        {
            return new Result<T>();
        }

        public static Result<T> FailedResult(string message)
        {
            return new Result<T> { Message = message };
        }

        public static Result<T> FailedResult(string message, Exception exception)
        {
            return new Result<T> { Message = message, Exception = exception };
        }

        public static Result<T> FailedResult(string message, int errorCode)
        {
            return new Result<T> { Message = message, ErrorCode = errorCode };
        }

        /// <summary>
        /// A null exception gives null for both Message and Exception.
        /// </summary>
        public static Result<T> FailedResult(Exception exception)
        {
            return new Result<T> { Message = exception?.Message, Exception = exception };
        }

        /// <summary>
        /// Turns an untyped result into a typed failure, carrying over Message and Exception, both
        /// of which are null when the result is null.
        /// </summary>
        public static Result<T> FailedResult(Result result)
        {
            return new Result<T> { Message = result?.Message, Exception = result?.Exception };
        }
    }
}
