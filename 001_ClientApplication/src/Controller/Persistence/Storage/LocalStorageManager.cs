/*
 * Stores and loads collections of models as JSON files in the user's Documents folder, with one
 * file for each pair of user mail and model type. SaveModelsOfType replaces that file with the
 * serialized collection. GetModelsOfType reads it back, or returns null when the file is absent.
 * Both methods build the path the same way from the same two inputs, so a save and a later load
 * with equal arguments use the same file.
 */
using ClientApplication.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace ClientApplication.Controller.Persistence.Storage
{
    public class LocalStorageManager : ILocalStorageManager
    {
        public void SaveModelsOfType<S, T>(Type typeOfModels, string userMail, IEnumerable<T> models) where S : IEquatable<S> where T : Model<S>
        {
            if (string.IsNullOrWhiteSpace(userMail))
            {
                throw new ArgumentException(nameof(userMail));
            }

            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            if (typeOfModels == null)
            {
                throw new ArgumentNullException(nameof(typeOfModels));
            }

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), $"{userMail}_{typeOfModels.ToString()}.json");

            // The writer below opens the file in append mode. Deleting first keeps the new JSON
            // from being written after the old content.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            using (StreamWriter writer = new StreamWriter(path, true))
            {
                writer.Write(JsonConvert.SerializeObject(models));
            }
        }

        public IEnumerable<T> GetModelsOfType<S, T>(Type typeOfModels, string userMail) where S : IEquatable<S> where T : Model<S>
        {
            if (string.IsNullOrWhiteSpace(userMail))
            {
                throw new ArgumentException(nameof(userMail));
            }

            if (typeOfModels == null)
            {
                throw new ArgumentNullException(nameof(typeOfModels));
            }

            string file = $"{userMail}_{typeOfModels.ToString()}.json";
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), file);


            if (!File.Exists(path))
            {
                // A missing file gives null rather than an empty collection, so callers must check
                // for null.
                return null;
            }

            using (StreamReader reader = new StreamReader(path))
            {
                return JsonConvert.DeserializeObject<IEnumerable<T>>(reader.ReadToEnd());
            }
        }
    }
}
