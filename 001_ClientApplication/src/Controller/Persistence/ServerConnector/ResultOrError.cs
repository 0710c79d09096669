namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// A result or error implments a wrapper around a T result and the error status
    /// </summary>
    /// <typeparam name="T">The type of the result, if status is successful</typeparam>
    public class ResultOrError<T>
    {
        /// <summary>
        /// Create a new object of type <see cref="ResultOrError{T}"/>
        /// </summary>
        /// <param name="result">The result</param>
        /// <param name="status">The status</param>
        public ResultOrError(T result, ServerResponseStatus status)
        {
            // Result is never null in the proxies, even on error; they pass an empty list or a new
            // VoidResponse.
            Result = result;
            Status = status;
        }
        
        /// <summary>
        /// The result
        /// </summary>
        public T Result { get; }
        
        /// <summary>
        /// The status
        /// </summary>
        public ServerResponseStatus Status { get; }
    }
}
