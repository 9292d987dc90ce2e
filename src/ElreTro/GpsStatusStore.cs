/*
 * Keeps the twenty newest GPS status messages in the table amc_gps_status.
 */
namespace ElreTro
{
    public class GpsStatusItem : StatusItem
    {
    }

    public class GpsStatusStore : StatusStore<GpsStatusItem>
    {
        public GpsStatusStore() : base("gps",20)
        {
        }
    }
}
