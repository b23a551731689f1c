using SOLRATRA.FX.API.Core.Constants;

namespace SOLRATRA.FX.Core.Constant
{
    /// <summary>
    /// Outcome of a device call. A struct rather than an enum so that a device API's
    /// <see cref="API_Result"/> converts to it implicitly, code for code.
    /// </summary>
    public struct Result
    {
        private static readonly string[] names = { "Success", "Error", "Failed", "Unsupported", "ErrorRetryPlease" };

        private readonly int code;

        private Result(int code)
        {
            this.code = code;
        }

        #region Values

        public static Result Success => new Result(0);

        /// <summary>
        /// Same outcome as <see cref="Success"/>.
        /// </summary>
        public static Result Ok => Success;

        public static Result Error => new Result(1);

        /// <summary>
        /// The call could not be made at all, for example because the device was never created.
        /// </summary>
        public static Result Failed => new Result(2);

        /// <summary>
        /// Same outcome as <see cref="Failed"/>.
        /// </summary>
        public static Result Failure => Failed;

        public static Result Unsupported => new Result(3);

        public static Result ErrorRetryPlease => new Result(4);

        #endregion

        #region Operators

        /// <summary>
        /// A device API result keeps its meaning: success stays success, an error stays an error.
        /// </summary>
        public static implicit operator Result(API_Result result) => new Result((int)result);

        public static bool operator ==(Result left, Result right) => left.code == right.code;

        public static bool operator !=(Result left, Result right) => left.code != right.code;

        public override bool Equals(object obj) => obj is Result other && other.code == code;

        public override int GetHashCode() => code;

        public override string ToString() => code >= 0 && code < names.Length ? names[code] : code.ToString();

        #endregion
    }
}
