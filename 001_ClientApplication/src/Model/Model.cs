/*
 * Defines a model with a settable Id and a generic repository that caches models in a concurrent
 * dictionary keyed by Id. Add, delete and update first run a command hook. The base hooks throw
 * InvalidOperationException, so a subclass supports only the operations it overrides. The cache
 * changes only when the hook reports Successful. A null argument returns TimeOut without calling
 * any hook. RestoreModel fills the cache from the server, or from local storage when the server
 * fails. SaveModelInStorage writes the cached values under the concrete repository type and the
 * user's Id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.User;
using Unity.Injection;

namespace ClientApplication.Model
{
    /// <summary>
    /// Id must be equatable so it can serve as the dictionary key.
    /// </summary>
    public abstract class Model<T>
        where T : IEquatable<T>
    {
        public abstract T Id { get; set; }
    }


    public abstract class ModelRepository<S, T>: IModelRepository<S,T>
        where S : IEquatable<S>
        where T : Model<S>
    {
        /// <summary>
        /// The event carries no data; listeners re-read GetModels after it fires.
        /// </summary>
        public event ModelChange.ModelChangedEvent ModelChanged;

        /// <summary>
        /// Protected so subclasses can add pushed or session models directly. Each entry is keyed
        /// by the model's Id at insertion time.
        /// </summary>
        protected readonly ConcurrentDictionary<S,T> modelCollection;
        private readonly ILocalStorageManager localStorageManager;

        public ModelRepository(ILocalStorageManager localStorageManager)
        {
            this.modelCollection = new ConcurrentDictionary<S,T>();
            this.localStorageManager = localStorageManager;
        }


        /// <summary>
        /// If the Id is already cached, TryAdd fails and no event fires, yet the server's
        /// Successful status is still returned.
        /// </summary>
        public virtual async Task<ServerResponseStatus> AddModel(T modelToAdd)
        {
            if (null != modelToAdd)
            {
                var result = await this.CreateAddModelCommand(modelToAdd);
                if (result == ServerResponseStatus.Successful && this.modelCollection.TryAdd(modelToAdd.Id, modelToAdd))
                {
                    this.OnModelChanged();
                }

                return result;
            }
            // Null input returns TimeOut without calling the server.
            return ServerResponseStatus.TimeOut;
        }

        public virtual async Task<ServerResponseStatus> AddListOfModels(IEnumerable<T> modelsToAdd)
        {
            if (null != modelsToAdd)
            {
                var result = await this.CreateAddListOfModelsCommand(modelsToAdd);
                if (result == ServerResponseStatus.Successful)
                {
                    // Count runs TryAdd for every model, so an Id already cached is skipped and the
                    // models after it are still added.
                    modelsToAdd.Count(model => this.modelCollection.TryAdd(model.Id, model));
                    // Fires after a successful command even when every Id was already cached.
                    this.OnModelChanged();
                }

                return result;
            }
            return ServerResponseStatus.TimeOut;
        }


        public virtual async Task<ServerResponseStatus> DeleteModel(S identifier)
        {
            if (null != identifier)
            {
                var result = await this.CreateDeleteModelCommand(identifier);
                // The event fires only if the identifier was actually in the cache.
                if (result == ServerResponseStatus.Successful && this.modelCollection.TryRemove(identifier, out var oldItem))
                {
                    if (null != oldItem)
                        this.OnModelChanged();
                }

                return result;
            }

            return ServerResponseStatus.TimeOut;
        }

        /// <summary>
        /// Returns null for a null identifier or one not in the cache.
        /// </summary>
        public virtual T GetModelById(S identifier)
        {
            if (null != identifier && this.modelCollection.TryGetValue(identifier, out var result))
            {
                return result;
            }

            return null;
        }

        public virtual IEnumerable<T> GetModels()
        {
            return this.modelCollection.Values;
        }

        /// <summary>
        /// On success the cache is cleared, even for an empty list, refilled and saved for the user.
        /// On any other status it is refilled from storage, and left unchanged when nothing is
        /// stored. The event fires only if at least one item was added.
        /// </summary>
        public virtual async Task RestoreModel(User.User user)
        {
            ResultOrError<IEnumerable<T>> models;
            // The server is always tried first; storage is only the fallback.
            models = await this.GetModelsFromServerAsync();

            IEnumerable<T> modelList = null;
            if (models.Status == ServerResponseStatus.Successful)
            {
                modelList = models.Result;
            }
            else
            {
                modelList = await this.GetModelsFromStorage(user);
            }
          
            if (null != modelList)
            {
                // Clearing happens only once a list exists, so a failed server call with nothing
                // stored leaves the old cache in place.
                this.ClearRepository(); //Clear repository to not load device information of deleted devices or time not exceeded devices
                // With duplicate Ids in the list, the first model wins, because TryAdd rejects
                // later ones.
                var added = modelList.Select(model => modelCollection.TryAdd(model.Id, model)).Count(x => x == true);
                if (added > 0)
                {
                    this.OnModelChanged();
                }
            }

            if (models.Status == ServerResponseStatus.Successful)
            {
                // Only server data is saved, so data read back from storage is not rewritten.
                await this.SaveModelInStorage(user);
            }
        }

        /// <summary>
        /// Keys storage by the concrete repository type, so each repository keeps its own saved
        /// set. The user must be non-null.
        /// </summary>
        public virtual Task SaveModelInStorage(User.User user) 
        {
            return Task.Factory.StartNew(() =>
            {
                localStorageManager.SaveModelsOfType<S,T>(this.GetType(), user.Id, this.GetModels());
            });
        }

        public virtual async Task<ServerResponseStatus> UpdateModel(S identifier, T updatedModel)
        {
            if (null != identifier && null != updatedModel)
            {
                // A missing entry leaves oldModel null, and the update hook then receives null as
                // the old model.
                this.modelCollection.TryGetValue(identifier, out var oldModel);

                // The hook gets a copy, so it compares against the old state independent of the
                // cached instance. A cached model needs an overridden CopyItem.
                T copy = oldModel == null ? null : this.CopyItem(oldModel);

                ServerResponseStatus result = await this.CreateUpdateModelCommand(identifier, copy, updatedModel);

                if (result == ServerResponseStatus.Successful)
                {
                    // Stored under identifier, not updatedModel.Id, and inserts when nothing was
                    // cached.
                    this.modelCollection[identifier] = updatedModel;
                    this.OnModelChanged();
                }

                return result;
            }

            return ServerResponseStatus.TimeOut;
        }

        public virtual async Task<ServerResponseStatus> ChangeIdentifierOfModel(S oldIdentifer, S newIdentifier)
        {
            if (null != oldIdentifer && null != newIdentifier)
            {
                this.modelCollection.TryGetValue(oldIdentifer, out T oldModel);

                // The copy carries the new Id. The hook receives the new identifier, the unchanged
                // cached model and the renamed copy.
                T copy = this.CopyItem(oldModel);
                copy.Id = newIdentifier;

                var result = await CreateUpdateModelCommand(newIdentifier, oldModel, copy);

                if (result == ServerResponseStatus.Successful)
                {
                    //Remove old item
                    this.modelCollection.TryRemove(oldIdentifer, out T removedModel);

                    CopyItem(removedModel);
                    // The cached instance itself is renamed, so references held elsewhere see the
                    // new Id.
                    removedModel.Id = newIdentifier;
                    this.modelCollection.TryAdd(newIdentifier, removedModel);

                    this.OnModelChanged();
                }
                return result;
            }

            return ServerResponseStatus.TimeOut;
        }

        public virtual void ClearRepository()
        {
            this.modelCollection.Clear();
        }


        /// <summary>
        /// The default is an empty list with status Successful. For a repository without an
        /// override, RestoreModel therefore clears the cache and saves an empty set.
        /// </summary>
        public virtual Task<ResultOrError<IEnumerable<T>>> GetModelsFromServerAsync() 
        {
           return Task.FromResult(new ResultOrError<IEnumerable<T>>(new List<T>(), ServerResponseStatus.Successful));
        }


        /// <summary>
        /// Add, delete, update and copy hooks are overridden only by repositories that support the
        /// operation.
        /// </summary>
        protected virtual Task<ServerResponseStatus> CreateAddModelCommand(T modelToAdd)
        {
            //Decorator Callback
            throw new InvalidOperationException("This model repository is not able to add models.");
        }

        protected virtual Task<ServerResponseStatus> CreateAddListOfModelsCommand(IEnumerable<T> modelsToAdd)
        {
            //Decorator Callback
            throw new InvalidOperationException("This model repository is not able to add models.");
        }

        protected virtual Task<ServerResponseStatus> CreateDeleteModelCommand(S identifier)
        {
            //Decorator Callback
            throw new InvalidOperationException("This model repository is not able to delete models.");
        }


        protected virtual Task<ServerResponseStatus> CreateUpdateModelCommand(S identifier, T oldModel, T updatedModel)
        {
            throw new InvalidOperationException("This model repository is not able to update models.");
        }



        //Has to be overridden by childern to generate a deep copy for model changes
        protected virtual T CopyItem(T obj) 
        {
            //Decorator Callback
            throw new InvalidOperationException("This model repository is not able to copy models.");
        }

        /// <summary>
        /// With no subscribers the invocation is skipped.
        /// </summary>
        protected void OnModelChanged()
        {
            ModelChanged?.Invoke();
        }

        /// <summary>
        /// Runs the storage read on a thread-pool task.
        /// </summary>
        private Task<IEnumerable<T>> GetModelsFromStorage(User.User user)
        {
            return Task.Factory.StartNew(() =>
            {
                return this.localStorageManager.GetModelsOfType<S, T>(this.GetType(), user.Id);
            });
        }
    }
}
