namespace ClientApplication.Model.Location
{
    /// <summary>
    /// The observations this phone makes and reports to the server.
    /// </summary>
    public interface IReportObservationRepository : IModelRepository<string, Observation>
    {
    }
}
