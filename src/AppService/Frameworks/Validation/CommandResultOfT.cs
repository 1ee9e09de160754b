namespace AppService.Frameworks.Validation
{
    /// <summary>
    /// Outcome of a command that gives a value on success. A value converts to a successful result.
    /// </summary>
    public class CommandResult<T> : CommandResult
    {
        internal CommandResult(T value)
            : base(true, null, null)
        {
            Value = value;
        }

        internal CommandResult(string message, ValidationResults validationResults)
            : base(false, message, validationResults)
        {
        }

        public T Value { get; }

        public static implicit operator CommandResult<T>(T value)
        {
            return new CommandResult<T>(value);
        }
    }
}
