/*
 * Plain data holder for one GPS fix: an id, a timestamp, position, altitude, speed and course.
 */
using System;

namespace ElreTro
{
    public class GpsFixData
    {
        public GpsFixData()
        {

        }

        public long fix_id { get; set; }
        public DateTime fix_time { get; set; }
        /// <summary>
        /// The string and double forms of latitude and longitude are separate auto-properties, so
        /// setting one never updates the other.
        /// </summary>
        public String latitude { get; set; }
        public double Latitude { get; set; }
        public String longitude { get; set; }
        public double Longitude { get; set; }
        public String altitude { get; set; }
        public String speed { get; set; }
        public String course { get; set; }
        public String reported_info { get; set; }
    }
}
