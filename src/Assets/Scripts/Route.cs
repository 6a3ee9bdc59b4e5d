/*
 * Holds one route's state: parallel per-point arrays sized by `_count`, indices of the current
 * forward and reverse points, and a fixed buffer of reserved point numbers.
 */
using UnityEngine;

public class Route{
	public int currentPoint;
	public int currentReversePoint;
	public Vector3 endPos;
	public int[] point;
	public int[] point_to_reserve;
	public int[] block_point_number;
	public bool[] forward_direction;
	public bool[] change_direction;
	public float[] dist_to_semaphore;
	public int[] points_to_skip_after_reverse;
	public int returnToSimpleMovementPoint;
	public int number_of_points_reserved;
	public int[] reserved_points;
    public Route (int _count, Vector3 _endPos, float[] _dist_to_semaphore, int[] _points_to_skip_after_reverse)
    {
		currentPoint = 0;
		currentReversePoint = 0;
		endPos = _endPos;
		// int.MaxValue stands for no return point until other code assigns one.
		returnToSimpleMovementPoint = int.MaxValue;

        point = new int[_count];
        point_to_reserve = new int[_count];
        block_point_number = new int[_count];
        forward_direction = new bool[_count];
        change_direction = new bool[_count];

        // These two arrays are kept by reference, not copied, and are not sized to `_count`.
        dist_to_semaphore = _dist_to_semaphore;
		points_to_skip_after_reverse = _points_to_skip_after_reverse;

		number_of_points_reserved = 0;
		// Fixed at 30 entries whatever `_count` is.
		reserved_points = new int[30];
	}
}
