/*
 * One validation error message, which CommandResult.GetFirstError can return.
 */
namespace AppService.Frameworks.Validation
{
    public class ValidationResult
    {
        public ValidationResult(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }
}
