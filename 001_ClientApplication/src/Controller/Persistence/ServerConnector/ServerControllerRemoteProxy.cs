using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ClientApplication.Model;
using Newtonsoft.Json;
using Shared.Dto;

namespace ClientApplication.Controller.Persistence.ServerConnector
{
    /// <summary>
    /// This abstract class implements a generic server proxy
    /// </summary>
    /// <typeparam name="T">
    /// The model for which the server proxy is
    /// </typeparam>
    public abstract class ServerControllerRemoteProxy<T>
    {

        /// <summary>
        /// Parses the server message into a <see cref="ResultOrError{T}"/>
        /// </summary>
        /// <param name="message">The message from the server</param>
        /// <returns>The <see cref="ResultOrError{VoidResponse}"/> object</returns>
        protected ResultOrError<VoidResponse> ParseResponseAsVoid(Task<HttpResponseMessage> message)
        {
            // wait for promised result
            try
            {
                // A transport failure or timeout surfaces here as an AggregateException, and every
                // such failure is reported as TimeOut.
                message.Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during server request: " + e.Message);
                return new ResultOrError<VoidResponse>(new VoidResponse(),
                    ServerResponseStatus.TimeOut);
            }
            
            Console.WriteLine("Server responded: " + message.Result.StatusCode.ToString());
            // Only the status code is used; the body is ignored, which is also true for login.
            return new ResultOrError<VoidResponse>(new VoidResponse(), ParseStatus(message.Result));
        }

        /// <summary>
        /// Parses the server message into a <see cref="ResultOrError{IEnumerable{T}}"/>
        /// </summary>
        /// <param name="message">The message from the server</param>
        /// <returns>The <see cref="ResultOrError{IEnumerable{T}}"/> object</returns>
        protected ResultOrError<IEnumerable<T>> ParseResponseAsEnumerable(Task<HttpResponseMessage> message)
        {
            // wait for promised result
            try
            {
                message.Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception during server request: " + e.Message);
                // Callers get an empty list on failure, so they must check Status to tell "no
                // data" from "error".
                return new ResultOrError<IEnumerable<T>>(new List<T>(), ServerResponseStatus.TimeOut);
            }
            
            HttpResponseMessage httpResponse = message.Result;
            
            // parse status of response
            ServerResponseStatus status = ParseStatus(httpResponse);
            Console.WriteLine("Server responded: " + httpResponse.StatusCode.ToString());
            // Error bodies are not deserialized, so an error payload cannot break the JSON parse.
            if (!status.Equals(ServerResponseStatus.Successful))
            {
                return new ResultOrError<IEnumerable<T>>(new List<T>(), status);
            }
            
            // retrieve models
            IEnumerable<T> models = JsonConvert.DeserializeObject<IEnumerable<T>>(
                httpResponse.Content.ReadAsStringAsync().Result);
            
            // A body of "null" deserializes to null, and Count would then throw here.
            Console.WriteLine($"Server has provided a collection of size {models.Count()}");
            return new ResultOrError<IEnumerable<T>>(models, status);
        }

        /// <summary>
        /// Parses the status of the response. Actually it would be possible to send JSON strings as format
        /// for the response messages, to define a contract between server and client.
        /// </summary>
        /// <param name="message">The message of the response</param>
        /// <returns>The <see cref="ServerResponseStatus"/> object</returns>
        protected ServerResponseStatus ParseStatus(HttpResponseMessage message)
        {
            // cast it to enum, but before check for valid number
            int statusCode = (int) message.StatusCode;
            // Only codes listed in the enum are passed on; for example 404 or 500 both become
            // BadRequest.
            if (Enum.IsDefined(typeof(ServerResponseStatus), statusCode))
            {
                // A server that answers 402 is mapped to UnprocessableEntity, because that member
                // has the value 402.
                return (ServerResponseStatus) statusCode;
            }
            
            return ServerResponseStatus.BadRequest; 
        }
    }
}
