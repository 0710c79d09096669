using System.Net.Http;
using System.Threading.Tasks;
using ClientApplication.Model;
using Shared.Dto;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// An adapter for communication with the server
    /// </summary>
    public interface IClientModelConnector
    {
        /// <summary>
        /// Gets a model from the server
        /// </summary>
        /// <param name="endpoint">The endpoint of the server where to get the model</param>
        /// <returns>A task that can be awaited</returns>
        Task<HttpResponseMessage> GetModelFromServer(string endpoint);
        
        /// <summary>
        /// Posts a model to the server
        /// </summary>
        /// <param name="endpoint">The endpoint of the server where to post the model</param>
        /// <param name="modelToPost">The model to post</param>
        /// <param name="authenticated">A value indicating whether the request is sent with the jwt token</param>
        /// <returns>The status of the post</returns>
        Task<HttpResponseMessage> PostModelToServer(string endpoint, ModelDto modelToPost, bool authenticated);

        /// <summary>
        /// Deletes a model in the server
        /// </summary>
        /// <param name="endpoint">The endpoint of the server where the model is deleted</param>
        /// <returns>The status of the deletion</returns>
        Task<HttpResponseMessage> DeleteModelInServer(string endpoint);
    }
}
