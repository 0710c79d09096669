namespace ClientApplication.Model.Devcice
{
    /// <summary>
    /// Present the Current Status of the Device, if it were found on last bluetooth scan or not.
    /// </summary>
    public enum DeviceStatus
    {
        /// <summary>
        /// Stored as an int, so 0 means the device was not found on the last scan.
        /// </summary>
        Searched = 1,
        NotSearched = 0
    }
}
