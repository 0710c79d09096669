using System;
using System.Collections.Generic;
using System.Linq;
using ClientApplication.Model;
using Newtonsoft.Json;

namespace ClientApplication.Controller.Persistence.Storage
{
    /// <summary>
    /// This interface implements a local storage manager that provides
    /// methods to store data in your apps cache so that this data
    /// is persistet after your app is closed.
    /// </summary>
    public interface ILocalStorageManager
    {
        /// <summary>
        /// This void saves a model of a certain type in an apps cache
        /// </summary>
        /// <param name="typeOfModels">Type of the models you want to save</param>
        /// <param name="userMail">E-Mail of the logged in user. Required because the local data has to contain
        /// data for user verification</param>
        /// <param name="models">List of models to save</param>
        /// <typeparam name="S">Generic type S of your models</typeparam>
        /// <typeparam name="T">Generic type T of your models</typeparam>
        void SaveModelsOfType<S, T>(Type typeOfModels, string userMail, IEnumerable<T> models) 
            where S: IEquatable<S> 
            where T : Model<S>;

        /// <summary>
        /// This method gets all models of a certain type from the apps cache
        /// </summary>
        /// <param name="typeOfModels">Type of the models you expect in the app cache</param>
        /// <param name="userMail">E-Mail of the logged in user. Required because the local data has to contain
        /// data for user verification</param>
        /// <typeparam name="S">Generic type S of your models</typeparam>
        /// <typeparam name="T">Generic type T of your models</typeparam>
        IEnumerable<T> GetModelsOfType<S, T>(Type typeOfModels, string userMail)
            where S : IEquatable<S>
            where T : Model<S>;
    }
}
