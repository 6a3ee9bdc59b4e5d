//a station met on a route, with the two route points between which the route crosses it
public class Station_On_Path
{
	public int station_number;
	public int station_point_1;
	public int station_point_2;

	/// <summary>
	/// Stores the three values as given, with no check that the points belong to the station.
	/// </summary>
	public Station_On_Path(int station_number, int station_point_1, int station_point_2)
	{
		this.station_number = station_number;
		this.station_point_1 = station_point_1;
		this.station_point_2 = station_point_2;
	}
}
