namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// An enum of serverresponsestatus
    /// </summary>
    public enum ServerResponseStatus
    {
        /// <summary>
        /// Timeout, only for internal client use
        /// </summary>
        TimeOut = 0,
        
        /// <summary>
        /// Successful
        /// </summary>
        Successful = 200,
        
        /// <summary>
        /// BadRequest
        /// </summary>
        BadRequest = 400,
        
        /// <summary>
        /// Not authorized
        /// </summary>
        Unauthorized = 401,
        
        /// <summary>
        /// UnprocessableEntity, because already exists
        /// </summary>
        UnprocessableEntity = 402
    }
}
