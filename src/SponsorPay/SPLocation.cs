/*
 * Holds a location as longitude and latitude values.
 */
namespace SponsorPay
{
	public class SPLocation {

		public double Long { get; set; }
		public double Lat { get; set; }

	}
}
