using System;

namespace Welririx.Core
{
    /// <summary>
    /// Severity of a Result, from Success to FatalError. SEVERE and WARNING are other spellings of Error and Warning.
    /// </summary>
    public enum ResultSeverity
    {
        Success = 0,
        Info = 1,
        Warning = 2,
        Error = 3,
        FatalError = 4,
        WARNING = Warning,
        SEVERE = Error
    }

    /// <summary>
    /// The outcome of an operation: a code, a severity, a description and the exception behind it, if any.
    /// </summary>
    public class Result
    {
        #region Variables
        private long _code;
        private ResultSeverity _severity;
        private string _description;
        private Exception _exception;
        private object _source;
        #endregion

        #region Constructors
        public Result(long code, ResultSeverity severity, string description)
        {
            _code = code;
            _severity = severity;
            _description = description ?? string.Empty;
        }

        public Result(long code, ResultSeverity severity, Exception exception) : this(code, severity, exception == null ? string.Empty : exception.Message)
        {
            _exception = exception;
        }

        public Result(object source, long code, ResultSeverity severity, string description) : this(code, severity, description)
        {
            _source = source;
        }
        #endregion

        #region Properties
        /// <summary>
        /// A new successful Result.
        /// </summary>
        public static Result Success
        {
            get { return new Result(0L, ResultSeverity.Success, string.Empty); }
        }

        /// <summary>
        /// A warning that there was nothing to work on.
        /// </summary>
        public static Result NoDataFound
        {
            get { return new Result(1L, ResultSeverity.Warning, "No data found."); }
        }

        public long Code { get { return _code; } }
        public ResultSeverity Severity { get { return _severity; } }
        public string Description { get { return _description; } }
        public Exception Exception { get { return _exception; } }

        /// <summary>
        /// True while the severity is no worse than Info.
        /// </summary>
        public bool IsSuccess { get { return _severity <= ResultSeverity.Info; } }

        public bool HasFailed { get { return !IsSuccess; } }
        #endregion

        #region Operators
        /// <summary>
        /// Joins two results: the worse severity and its code win, and the descriptions are joined.
        /// </summary>
        public static Result operator +(Result a, Result b)
        {
            if (a == null) return b;
            if (b == null) return a;
            Result worse = b._severity > a._severity ? b : a;
            string description = string.IsNullOrEmpty(a._description) ? b._description
                : string.IsNullOrEmpty(b._description) ? a._description
                : a._description + Environment.NewLine + b._description;
            Result joined = new Result(worse._source, worse._code, worse._severity, description);
            joined._exception = worse._exception ?? (worse == a ? b._exception : a._exception);
            return joined;
        }
        #endregion
    }

    /// <summary>
    /// An exception that carries a failed Result.
    /// </summary>
    public class ResultException : Exception
    {
        private Result _result;

        public ResultException(Result result) : this(result == null ? string.Empty : result.Description, result)
        {
        }

        public ResultException(string message, Result result) : base(message, result == null ? null : result.Exception)
        {
            _result = result;
        }

        public Result Result { get { return _result; } }
    }
}
