/*
 * Bluetooth distance bands, ordered from nearest to farthest by ascending value.
 */
namespace ClientApplication.Model.Devcice
{
    public enum BluetoothRange
    {
        LessThanTenMeters = 1,
        TenToThirtyMeters = 10,
        ThirtyToFiftyMeters = 30,
        FiftyToHundredMeters = 50,
        OverHundredMeters = 100
    }
}
