using System;

namespace LogGrok.Diagnostics
{
    /// <summary>
    /// Hands error messages to the handler that the shell sets.
    /// </summary>
    public class ErrorPresenter
    {
        private Action<string> _errorHandler = _ => { };

        public void SetErrorHandler(Action<string> errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void ShowError(string message)
        {
            _errorHandler(message);
        }
    }
}
