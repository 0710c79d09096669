namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// A void response implements a void response for generic Task{ResultOrError{T}}</summary>
    public class VoidResponse
    {
    }
}
