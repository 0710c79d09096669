using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.ModelChange;
using ClientApplication.Model.User;
using Shared.Dto;
using Shared.Dto.Device;

namespace ClientApplication.Model
{    
    /// <summary>
    /// The base interface for all model repositories
    /// </summary>
    /// <typeparam name="S">The type of the model identifier</typeparam>
    /// <typeparam name="T">The type of the model</typeparam>
    public interface IModelRepository
        <S, T>
        where S: IEquatable<S> 
        where T : Model<S>
    {
        /// <summary>
        /// This event occurs when the in memory data changes
        /// </summary>
        event ModelChangedEvent ModelChanged;
        
        /// <summary>
        /// Adds a model to the repository. This change is also persisted on the server side
        /// </summary>
        /// <param name="modelToAdd">The model to add</param>
        /// <returns>The status of the server response</returns>
        Task<ServerResponseStatus> AddModel(T modelToAdd);

        /// <summary>
        /// Adds a list of models to the repository. This changes are also persisted on the server side
        /// </summary>
        /// <param name="modelsToAdd">The models to add</param>
        /// <returns>The status of the server response</returns>
        Task<ServerResponseStatus> AddListOfModels(IEnumerable<T> modelsToAdd);

        /// <summary>
        /// Deletes a model from the repository. This change is also persisted on the server side.
        /// </summary>
        /// <param name="identifier">The identifier of the model to delete</param>
        /// <returns>The status of the server response</returns>
        Task<ServerResponseStatus> DeleteModel(S identifier);

        /// <summary>
        /// Returns the model with the given identifier from the repository
        /// </summary>
        /// <param name="identifier">The identifier of the model</param>
        /// <returns>The model with the given identifier</returns>
        T GetModelById(S identifier);

        /// <summary>
        /// Returns a list of given models
        /// </summary>
        /// <returns>The models in the repository</returns>
        IEnumerable<T> GetModels();

        /// <summary>
        /// Clears the repository
        /// </summary>
        void ClearRepository();

        /// <summary>
        /// Changes the identifier of a model. This change is also persisted on the server side.
        /// </summary>
        /// <param name="oldIdentifer">Old identifier of the model</param>
        /// <param name="newIdentifier">New identifier of the model</param>
        /// <returns>The status of the server response</returns>
        Task<ServerResponseStatus> ChangeIdentifierOfModel(S oldIdentifer, S newIdentifier);

        /// <summary>
        /// This function restores the model of a logged in user. Either it is retrieved from the server
        /// or from local storage
        /// </summary>
        /// <returns>A task that can be awaited</returns>
        Task RestoreModel(User.User user);

        /// <summary>
        /// This functions saves the model as it is current in memory to the app cache for future puropose
        /// when no internet connection is available.
        /// </summary>
        /// <returns>A task that can be awaited</returns>
        Task SaveModelInStorage(User.User user);

        /// <summary>
        /// This function updates a model in the repository and also applies this changes
        /// at the server side.
        /// </summary>
        /// <param name="identifier">Identifier of the model to update</param>
        /// <param name="updatedModel">Updated version of the model</param>
        /// <returns>The status of the server response</returns>
        Task<ServerResponseStatus> UpdateModel(S identifier, T updatedModel);

        /// <summary>
        /// Retrieves the models from the server
        /// </summary>
        /// <returns>The models or the error status</returns>
        Task<ResultOrError<IEnumerable<T>>> GetModelsFromServerAsync();
    }
}
