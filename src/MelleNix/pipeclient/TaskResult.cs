/*
 * Outcome of an asynchronous send: IsSuccess gives the result, and ErrorMessage holds the failure
 * text, left null on success.
 */
namespace MelleNix.pipeclient
{
    public class TaskResult
    {
        private bool _isSuccess;

        private string _errorMessage;

        public bool IsSuccess
        {
            get => _isSuccess;
            set => _isSuccess = value;
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => _errorMessage = value;
        }
    }
}
