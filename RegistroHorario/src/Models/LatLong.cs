using Microsoft.Maui.Devices.Sensors;

namespace RegistroHorario.Models
{
    /// <summary>
    /// Where a record was made, plus the pause activity chosen for it.
    /// </summary>
    public class LatLong
    {
        public LatLong()
        {
        }

        public LatLong(Location location)
        {
            Latitude = location.Latitude;
            Longitude = location.Longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public int IdPause { get; set; }

        public string NamePause { get; set; }
    }
}
