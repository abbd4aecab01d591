/*
 * Coordinates that AuthenticationView sends as longitude and latitude query parameters.
 */
namespace JaltaRia.AuthenticationSdk.Model
{
    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
