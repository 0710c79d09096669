namespace ClientApplication.Model.Location
{
    /// <summary>
    /// The observations of the user's devices, as retrieved from the server and pushed by it.
    /// </summary>
    public interface IObservationRepository : IModelRepository<string, Observation>
    {
    }
}
