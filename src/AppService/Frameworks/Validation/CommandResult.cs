namespace AppService.Frameworks.Validation
{
    /// <summary>
    /// Outcome of a command: success, or failure with a message and optional validation results.
    /// </summary>
    public class CommandResult
    {
        private readonly string _message;
        private readonly ValidationResults _validationResults;

        protected CommandResult(bool isSuccess, string message, ValidationResults validationResults)
        {
            IsSuccess = isSuccess;
            _message = message;
            _validationResults = validationResults;
        }

        public bool IsSuccess { get; }

        /// <summary>
        /// The first validation error, or the failure message when there are no validation results;
        /// null for a success.
        /// </summary>
        public string GetFirstError()
        {
            if (_validationResults != null && _validationResults.Results.Count > 0)
            {
                return _validationResults.Results[0].ErrorMessage;
            }

            return _message;
        }

        public static CommandResult Success()
        {
            return new CommandResult(true, null, null);
        }

        public static CommandResult Failure(string message)
        {
            return new CommandResult(false, message, null);
        }

        public static CommandResult<T> Success<T>(T value)
        {
            return new CommandResult<T>(value);
        }

        public static CommandResult<T> Failure<T>(string message, ValidationResults validationResults = null)
        {
            return new CommandResult<T>(message, validationResults);
        }

        public static CommandResult<T> Failure<T>(ValidationResults validationResults, string message)
        {
            return new CommandResult<T>(message, validationResults);
        }
    }
}
