//a station path found free for a generated task (controls.generate_random_complex_task), with the values that
//PathAnalizer.check_path_is_free_between_two_points_and_return_and_free_length gives for it
public class Free_Station_Path
{
	public int station;
	public int path;
	public int start;
	public int end;
	/// <summary>
	/// fully_free is passed in as given and is not derived here from free_length and length.
	/// </summary>
	public float free_length;
	public float length;
	public bool fully_free;
	public bool terminal_station;
	public bool last_station;
	public int direction;

	public Free_Station_Path(int station, int path, int start, int end, float free_length, float length, bool fully_free, bool terminal_station, bool last_station, int direction)
	{
		this.station = station;
		this.path = path;
		this.start = start;
		this.end = end;
		this.free_length = free_length;
		this.length = length;
		this.fully_free = fully_free;
		this.terminal_station = terminal_station;
		this.last_station = last_station;
		this.direction = direction;
	}
}
