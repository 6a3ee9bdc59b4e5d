/*
 * Decides whether trains, free trains or a target's wagons stand inside a station path, finds
 * which station a track point lies in, spreads station speed limits over nearby semaphore blocks,
 * and resets and wires up the analyzer. A station path is a pair of border point indices in
 * `stations`, looked up 1-based by station and path. Most checks sort that pair so p_cur <= p_sec
 * and test track point indices against it. Some then shrink the segment by start/end percentages
 * and test wagon axis positions against it with a distance-sum tolerance. Walks along the track go
 * through get_next_point, which returns both the next point and the direction to continue in.
 */
using System.Collections;
using UnityEngine;

public partial class PathAnalizer : MonoBehaviour
{
	/// <summary>
	/// True only when every wagon of the target is coupled to the main train (collision_type 0),
	/// the main train's front and rear point indices lie in the path, and each wagon's two axis
	/// points fall within the trimmed segment with 0.8 tolerance; an empty wagon list gives true.
	/// </summary>
	public bool check_wagons_of_maintrain_is_on_station(int target_number) {
		if (target_number < 0) return false;
		int station = ctrl.targets[target_number].station;
		int path = ctrl.targets[target_number].path;
		float start = ctrl.targets[target_number].start;
		float end = ctrl.targets[target_number].end;
		// -1 means no station or path is assigned; otherwise both are used 1-based in the lookup
		// below.
		if (station == -1 | path == -1) return false;
		for (int i = 0; i < ctrl.targets[target_number].wagons_tc.Length; i++) {
			if (ctrl.targets[target_number].wagons_tc[i].collision_type != 0) return false;
			// Each station row holds two border point indices per path, so path n uses entries
			// 2(n-1) and 2(n-1)+1; for example, path 2 reads entries 2 and 3.
			int p_cur = stations[station - 1][(path - 1) * 2];
			int p_sec = stations[station - 1][(path - 1) * 2 + 1];
			// Borders may be stored in either order; swapping gives p_cur <= p_sec so that the
			// index range tests below work.
			if (p_cur > p_sec) {
				int tmp = p_cur;
				p_cur = p_sec;
				p_sec = tmp;
			}
			float length = Vector3.Magnitude(points[p_sec] - points[p_cur]);
			int index = ctrl.targets[target_number].wagons_tc[i].index;
			// Only the last wagon (index + 1 == Real_wagon_count) tests the trailing point
			// points_passed[sec_point], and only the first wagon (index 0) tests the leading cur,
			// so together they bound the whole main train by point index.
			if (index + 1 == ctrl.targets[target_number].wagons_tc[i].mtcur.Real_wagon_count) {
				if (ctrl.targets[target_number].wagons_tc[i].mtcur.points_passed[ctrl.targets[target_number].wagons_tc[i].mtcur.sec_point] > p_sec | ctrl.targets[target_number].wagons_tc[i].mtcur.points_passed[ctrl.targets[target_number].wagons_tc[i].mtcur.sec_point] < p_cur) {
					return false;
				}
			}
			if (index == 0) {
				if (ctrl.targets[target_number].wagons_tc[i].mtcur.cur > p_sec | ctrl.targets[target_number].wagons_tc[i].mtcur.cur < p_cur) {
					return false;
				}
			}
			Vector3 direction = Vector3.Normalize(ctrl.targets[target_number].wagons_tc[i].mtcur.wagon_dir[index]);
			// The axis points are pushed past wagon_pos forwards by first_axis and past
			// wagon_pos_2 backwards by third_axis, along the wagon's own direction.
			Vector3 first_axis = ctrl.targets[target_number].wagons_tc[i].mtcur.wagon_pos[index] + direction * ctrl.targets[target_number].wagons_tc[i].first_axis;
			Vector3 third_axis = ctrl.targets[target_number].wagons_tc[i].mtcur.wagon_pos_2[index] - direction * ctrl.targets[target_number].wagons_tc[i].third_axis;
			direction = Vector3.Normalize(points[p_sec] - points[p_cur]);
			// start and end are percentages along the segment. For a 200-long path with start 10
			// and end 90, in_path_start lies 20 from p_cur, in_path_end lies 20 back from p_sec,
			// and the inner length is 160.
			Vector3 in_path_start = points[p_cur] + direction * length * start * 0.01f;
			Vector3 in_path_end = points[p_sec] - direction * length * (100f - end) * 0.01f;
			// Distance to both ends adds up to the segment length only on the segment and grows as
			// the point leaves it. In the example above, an axis 5 past the end gives 165 + 5 =
			// 170, which is more than 160.8, so the check fails.
			float axis_length_1 = Vector3.Magnitude(first_axis - in_path_start) + Vector3.Magnitude(first_axis - in_path_end);
			float axis_length_2 = Vector3.Magnitude(third_axis - in_path_start) + Vector3.Magnitude(third_axis - in_path_end);
			length = Vector3.Magnitude(in_path_start - in_path_end);
			if (axis_length_1 > length + 0.8f | axis_length_2 > length + 0.8f) {
				return false;
			}
		}
		return true;
	}

	/*
     * For each wagons:
     * 1) Collision type must be FreeTrain;
     * 2) The train must be stopped on station (speed < 0.5f).
     * 3) Cur and Last_cur must be with a target route.
     * 4) Axis points must exceeding start and end.
    */
	public bool check_wagons_is_on_station(int target_number) {
		// Uses the target's start_checked/end_checked percentages, not start/end, and a tighter
		// 0.4 tolerance than the main-train check.
		if (target_number < 0) return false;
		int station = ctrl.targets[target_number].station;
		int path;
		float start = ctrl.targets[target_number].start_checked;
		float end = ctrl.targets[target_number].end_checked;
		// A target path of -1 accepts whichever path the first wagon's free train reports as its
		// current station path, but only if that wagon is free (collision_type 1).
		if (ctrl.targets[target_number].path == -1) {
			if (ctrl.targets[target_number].wagons_tc[0].collision_type == 1) {
				path = ctrl.targets[target_number].wagons_tc[0].ftcur.station_path_number_cur;
			} else {
				return false;
			}
		} else {
			path = ctrl.targets[target_number].path;
		}
		int train_id = -1; // This is used as semaphore for update only last and cur variables when necessary.
		int index;
		int p_cur;
		int p_sec;
		float length = 0, axis_length_1 = 0, axis_length_2 = 0;
		if (station == -1 | path == -1) return false;
		p_cur = stations[station - 1][(path - 1) * 2]; // path border must be from 0 to lenght-1.
		p_sec = stations[station - 1][(path - 1) * 2 + 1];
		if (p_cur > p_sec) {
			int tmp = p_cur;
			p_cur = p_sec;
			p_sec = tmp;
		}
		for (int i = 0; i < ctrl.targets[target_number].wagons_tc.Length; i++) {
			if (ctrl.targets[target_number].wagons_tc[i].collision_type != 1) return false;
			if (!ctrl.targets[target_number].wagons_tc[i].ftcur.enabled) return false;
			if (ctrl.targets[target_number].wagons_tc[i].ftcur.speed >= 0.5f) return false; // Maximal allowable speed, can be changed.
			// Wagons of the same free train share cur and last_cur, so the range test runs only
			// when train_id changes from the previous wagon.
			if (ctrl.targets[target_number].wagons_tc[i].ftcur.train_id != train_id) {
				if (ctrl.targets[target_number].wagons_tc[i].ftcur.cur > p_sec | ctrl.targets[target_number].wagons_tc[i].ftcur.cur < p_cur | ctrl.targets[target_number].wagons_tc[i].ftcur.last_cur > p_sec | ctrl.targets[target_number].wagons_tc[i].ftcur.last_cur < p_cur) {
					return false;
				}
				train_id = ctrl.targets[target_number].wagons_tc[i].ftcur.train_id;
			}
			length = Vector3.Magnitude(points[p_sec] - points[p_cur]);
			index = ctrl.targets[target_number].wagons_tc[i].index;
			Vector3 direction = Vector3.Normalize(ctrl.targets[target_number].wagons_tc[i].ftcur.wagon_dir[index]);
			Vector3 first_axis = ctrl.targets[target_number].wagons_tc[i].ftcur.wagon_pos[index] + direction * ctrl.targets[target_number].wagons_tc[i].first_axis;
			Vector3 third_axis = ctrl.targets[target_number].wagons_tc[i].ftcur.wagon_pos_2[index] - direction * ctrl.targets[target_number].wagons_tc[i].third_axis;
			direction = Vector3.Normalize(points[p_sec] - points[p_cur]);
			Vector3 in_path_start = points[p_cur] + direction * length * start * 0.01f;
			Vector3 in_path_end = points[p_sec] - direction * length * (100f - end) * 0.01f;
			axis_length_1 = Vector3.Magnitude(first_axis - in_path_start) + Vector3.Magnitude(first_axis - in_path_end);
			axis_length_2 = Vector3.Magnitude(third_axis - in_path_start) + Vector3.Magnitude(third_axis - in_path_end);
			length = Vector3.Magnitude(in_path_start - in_path_end);
			if (axis_length_1 > length + 0.4f | axis_length_2 > length + 0.4f) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Needs the free train enabled and almost stopped (speed &lt;= 0.01), with its cur and its
	/// last passed point inside the path. Then the front of wagon 0 and the rear of the last wagon
	/// must be within 1 unit of the trimmed segment.
	/// </summary>
	public bool check_freetrain_is_on_station(FreeTrain freetrain, int station, int path, float start, float end) {
		int p_cur, p_sec;
		int cur;
		int last_cur;
		float length;
		Vector3 first_axis;
		Vector3 third_axis;
		Vector3 direction;
		Vector3 in_path_start;
		Vector3 in_path_end;
		float first_axis_length;
		float third_axis_length;
		if (station == -1 | path == -1) return false;
		if (freetrain.enabled) {
			if (freetrain.speed > 0.01f) return false;
			p_cur = stations[station - 1][(path - 1) * 2]; // path border must be from 0 to lenght-1.
			p_sec = stations[station - 1][(path - 1) * 2 + 1];
			if (p_cur > p_sec) {
				int tmp = p_cur;
				p_cur = p_sec;
				p_sec = tmp;
			}
			cur = freetrain.cur;
			last_cur = freetrain.points_passed[freetrain.sec_point];
			if (cur < p_cur | cur > p_sec | last_cur < p_cur | last_cur > p_sec) {
				return false;
			}
			// Percentages covering the whole path (e.g. start 0, end 100) skip the geometry,
			// because the index test already placed the train inside.
			if (start < 1 & end > 99) return true;
			length = Vector3.Magnitude(points[p_sec] - points[p_cur]);
			first_axis = freetrain.wagon_pos[0];
			// The rear end comes from wagon_pos_2 of the last real wagon (Real_wagon_count - 1).
			third_axis = freetrain.wagon_pos_2[freetrain.Real_wagon_count - 1];
			direction = Vector3.Normalize(points[p_sec] - points[p_cur]);
			in_path_start = points[p_cur] + direction * length * start * 0.01f;
			in_path_end = points[p_sec] - direction * length * (100f - end) * 0.01f;
			first_axis_length = Vector3.Magnitude(first_axis - in_path_start) + Vector3.Magnitude(first_axis - in_path_end);
			third_axis_length = Vector3.Magnitude(third_axis - in_path_start) + Vector3.Magnitude(third_axis - in_path_end);
			length = Vector3.Magnitude(in_path_start - in_path_end);
			if (first_axis_length < length + 1f & third_axis_length < length + 1f) {
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}
	/// <summary>
	/// Same test as check_freetrain_is_on_station, but for the main train and with no enabled or
	/// speed condition.
	/// </summary>
	public bool check_train_is_on_station(int station, int path, float start, float end) {
		if (station == -1 | path == -1) return false;
		int p_cur = stations[station - 1][(path - 1) * 2]; // path border must be from 0 to lenght-1.
		int p_sec = stations[station - 1][(path - 1) * 2 + 1];
		if (p_cur > p_sec) {
			int tmp = p_cur;
			p_cur = p_sec;
			p_sec = tmp;
		}
		int cur = train.cur;
		int last_cur = train.points_passed[train.sec_point];
		if (cur < p_cur | cur > p_sec | last_cur < p_cur | last_cur > p_sec) {
			return false;
		}
		if (start < 1 & end > 99) return true;
		float length = Vector3.Magnitude(points[p_sec] - points[p_cur]);
		Vector3 first_axis = train.wagon_pos[0];
		Vector3 third_axis = train.wagon_pos_2[train.Real_wagon_count - 1];
		Vector3 direction = Vector3.Normalize(points[p_sec] - points[p_cur]);
		Vector3 in_path_start = points[p_cur] + direction * length * start * 0.01f;
		Vector3 in_path_end = points[p_sec] - direction * length * (100f - end) * 0.01f;
		float first_axis_length = Vector3.Magnitude(first_axis - in_path_start) + Vector3.Magnitude(first_axis - in_path_end);
		float third_axis_length = Vector3.Magnitude(third_axis - in_path_start) + Vector3.Magnitude(third_axis - in_path_end);
		length = Vector3.Magnitude(in_path_start - in_path_end);
		if (first_axis_length < length + 1f & third_axis_length < length + 1f) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Uses the main train's own current station and path. Index containment returns true;
	/// otherwise, when lengthExceeding is 0 or more, both borders must lie within that distance of
	/// the nearer train end. The default -1 disables that fallback.
	/// </summary>
	public bool check_train_is_on_station(float lengthExceeding = -1f) {
		if (train.station_number_cur == -1 | train.station_path_number_cur == -1) return false;
		int p_cur = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2];
		int p_sec = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2 + 1];
		if (p_cur > p_sec) {
			int tmp = p_cur;
			p_cur = p_sec;
			p_sec = tmp;
		}
		int cur = train.cur;
		int last_cur = train.points_passed[train.sec_point];
		if (cur >= p_cur && cur <= p_sec && last_cur >= p_cur && last_cur <= p_sec)
			return true;
		if (lengthExceeding < 0)
			return false;

		// Comparing squared lengths avoids square roots; lengthExceeding 50 compares against 2500.
		float sqrLengthExceeding = lengthExceeding * lengthExceeding;
		// For each border, the nearer of pos and pos_for_reverse counts, so either train end can
		// be the close one.
		float curSqrMag = Mathf.Min(Vector3.SqrMagnitude(train.pos - points[p_cur]), Vector3.SqrMagnitude(train.pos_for_reverse - points[p_cur]));
		float secSqrMag = Mathf.Min(Vector3.SqrMagnitude(train.pos - points[p_sec]), Vector3.SqrMagnitude(train.pos_for_reverse - points[p_sec]));

		if (curSqrMag < sqrLengthExceeding && secSqrMag < sqrLengthExceeding) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Tests only whether the given point index lies between the borders of the main train's
	/// current station path; a station number of 0 or less means no station.
	/// </summary>
	public bool check_train_point_is_on_station(int train_point) {
		if (train.station_number_cur <= 0) return false;
		int p_cur = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2]; // path border must be from 0 to lenght-1.
		int p_sec = stations[train.station_number_cur - 1][(train.station_path_number_cur - 1) * 2 + 1];
		if (p_cur > p_sec) {
			int tmp = p_cur;
			p_cur = p_sec;
			p_sec = tmp;
		}
		if (train_point >= p_cur & train_point <= p_sec) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Same index test as above, but against an explicitly given 1-based station and path.
	/// </summary>
	public bool check_train_point_is_on_station(int train_point, int station_number_cur, int station_path_number_cur) {
		if (station_number_cur <= 0) return false;
		int p_cur = stations[station_number_cur - 1][(station_path_number_cur - 1) * 2]; // path border must be from 0 to lenght-1.
		int p_sec = stations[station_number_cur - 1][(station_path_number_cur - 1) * 2 + 1];
		if (p_cur > p_sec) {
			int tmp = p_cur;
			p_cur = p_sec;
			p_sec = tmp;
		}
		if (train_point >= p_cur & train_point <= p_sec) {
			return true;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Walks up to searchCount points each way from point, stopping at the first nonzero
	/// station_border. It returns true only if a border is found in both directions. The start
	/// point is tested first in each walk, so a border point counts on both sides, and searchCount
	/// 0 gives false.
	/// </summary>
	public bool check_point_is_on_station(int point, int searchCount) {
		int cur_point;
		bool found_left;
		bool found_right;
		int direction;
		int i;
		found_left = false;
		found_right = false;
		cur_point = point;
		direction = 1;
		for (i = 0; i < searchCount; i++) {
			if (station_border[cur_point] != 0) {
				found_left = true;
				break;
			}
			get_next_point(cur_point, direction, out cur_point, out direction);
		}
		cur_point = point;
		direction = -1;
		for (i = 0; i < searchCount; i++) {
			if (station_border[cur_point] != 0) {
				found_right = true;
				break;
			}
			get_next_point(cur_point, direction, out cur_point, out direction);
		}
		if (found_left && found_right) return true;
		return false;
	}

	/// <summary>
	/// Same two-way walk. A border of magnitude 1 yields the station and path from the first
	/// entries of station_number/station_path_number, minus 1, so the outputs are zero-based. A hit
	/// in the backward walk overwrites one from the forward walk.
	/// </summary>
	public void get_point_station_and_path(int point, int searchCount, out int station, out int path, out int available_direction) {
		station = -1;
		path = -1;
		available_direction = 0;
		int cur_point;
		bool found_left = false;
		bool found_right = false;
		int direction;
		int i;
		found_left = false;
		found_right = false;
		cur_point = point;
		direction = 1;
		for (i = 0; i < searchCount; i++) {
			if (station_border[cur_point] != 0) {
				if (Mathf.Abs(station_border[cur_point]) == 1) {
					station = station_number[cur_point][0] - 1;
					path = station_path_number[cur_point][0] - 1;
				} else {
					// Any other nonzero border hit walking forward records -1, and one hit walking
					// backward records 1; this value is kept even when station and path are reset
					// at the end.
					available_direction = -1;
				}
				found_left = true;
				break;
			}
			get_next_point(cur_point, direction, out cur_point, out direction);
		}
		cur_point = point;
		direction = -1;
		for (i = 0; i < searchCount; i++) {
			if (station_border[cur_point] != 0) {
				if (Mathf.Abs(station_border[cur_point]) == 1) {
					station = station_number[cur_point][0] - 1;
					path = station_path_number[cur_point][0] - 1;
				} else {
					available_direction = 1;
				}
				found_right = true;
				break;
			}
			get_next_point(cur_point, direction, out cur_point, out direction);
		}
		// Without borders on both sides the point is outside any station, so station and path fall
		// back to -1.
		if (found_left && found_right) return;
		station = -1;
		path = -1;
	}

	public void set_pos_to_next_switch() {
		find_switch(train.train_id);
	}

	// Seting road speed limits for each passed semaphore.
	void SetSpeedLimitsNextSemaphores(int point, int speed_limit, int iterations, int start_point, float max_dist) {
		int point_;
		// Follows the first next and first previous semaphore of point's block, skipping
		// neighbours that are station borders (|border| 1) or marked -10.
		if (Mathf.Abs(station_border[semaphore_next[semaphore[point]][0]]) != 1 && station_border[semaphore_next[semaphore[point]][0]] != -10) {
			point_ = semaphore_next[semaphore[point]][0];
			if (Vector3.Distance(points[start_point], points[point_]) < max_dist) {
				// Limits only tighten: -1 (unset) is replaced, a stricter existing limit is kept,
				// so 40 stays 40 when 60 arrives. Recursion stops after the given iterations or
				// once a point is max_dist or more from start_point.
				if (speed_limit_in_block_init[point_][0] == -1 || speed_limit_in_block_init[point_][0] > speed_limit) speed_limit_in_block_init[point_][0] = speed_limit;
				if (iterations > 0) SetSpeedLimitsNextSemaphores(point_, speed_limit, iterations - 1, start_point, max_dist);
			}
		}
		if (Mathf.Abs(station_border[semaphore_prev[semaphore[point]][0]]) != 1 && station_border[semaphore_prev[semaphore[point]][0]] != -10) {
			point_ = semaphore_prev[semaphore[point]][0];
			if (Vector3.Distance(points[start_point], points[point_]) < max_dist) {
				if (speed_limit_in_block_init[point_][0] == -1 || speed_limit_in_block_init[point_][0] > speed_limit) speed_limit_in_block_init[point_][0] = speed_limit;
				if (iterations > 0) SetSpeedLimitsNextSemaphores(point_, speed_limit, iterations - 1, start_point, max_dist);
			}
		}
	}

	// Apply speed limit for each semaphore in road.
	public IEnumerator SetSpeedLimits(int passenger_speed_limit, int cargo_speed_limit, int pre_passenger_speed_limit, int pre_cargo_speed_limit, int metro_speed_limit, int metro_station_speed_limit, int pre_metro_station_speed_limit, bool long_init) {
		int point_start;
		int speed_limit;

		// Metro blocks (electricity_type 3) first get the general metro limit; passing -1 leaves
		// them unchanged.
		if (metroOnMap && metro_speed_limit != -1) {
			for (int j = 0; j < speed_limit_in_block_init.Length; j++) {
				if (speed_limit_in_block_init[j].Length != 0 && electricity_type[j] == 3) {
					speed_limit_in_block_init[j][0] = metro_speed_limit;
				}
			}
		}

		// With long_init the work is spread over frames, one yield here and one after each station
		// border entry.
		if (long_init)
			yield return null;
		for (int a = 0; a < stations.Length; a++) {
			for (int b = 0; b < stations[a].Length; b++) {
				point_start = stations[a][b];
				// Only border points of magnitude 1 set limits: cargo for station_type 3,
				// passenger otherwise. On a metro map a metro station point instead takes
				// metro_station_speed_limit, and -1 skips it.
				if (Mathf.Abs(station_border[point_start]) == 1) {
					int on_map_station_type = station_type[point_start][0];
					speed_limit = on_map_station_type == 3 ? cargo_speed_limit : passenger_speed_limit;

					if (metroOnMap && electricity_type[point_start] == 3) {
						speed_limit = -1;
						if (metro_station_speed_limit != -1) {
							speed_limit = metro_station_speed_limit;
						}
					}
					if (speed_limit != -1) {
						speed_limit_in_block_init[point_start][0] = speed_limit;
						// Starting from the station border, the limit spreads through up to three
						// semaphore hops within 500 units.
						SetSpeedLimitsNextSemaphores(point_start, speed_limit, 2, point_start, 500f);
					}
				}
				if (long_init)
					yield return null;
			}
		}

		// Live limits are copied only after all seeding, so speed_limit_in_block changes in one
		// pass; empty entries are skipped.
		for (int a = 0; a < speed_limit_in_block_init.Length; a++) {
			if (speed_limit_in_block_init[a].Length != 0) speed_limit_in_block[a][0] = speed_limit_in_block_init[a][0];
		}
	}

	/// <summary>
	/// Hides route and target helpers, clears block and path reservations to -1, returns switchable
	/// switches to state 0, restores semaphore speed limits from their seeded values and clears
	/// target tracking fields.
	/// </summary>
	public void restart() {
		signalarrow.ParentToWorld();
		target_wagons_indicator_full.ReParent();
		path_of_target_highlight_helper.gameObject.SetActive(false);
		target_wagons_indicator_full.Hide_wagons_indicator_full();
		sorting_hill_arrow.Set_Opacity(0);
		display_target_direction.SetActive(false);
		display_target_station.transform.parent = null;
		signalline.opacity = 0;
		last_path = -1;
		last_station = -1;
		for (int i = 0; i < blocks.Length; i++) {
			blocks[i] = -1;
			blocks_reserve[i] = -1;
		}
		for (int i = 0; i < paths.Length; i++) {
			paths[i] = -1;
			paths_reserve[i] = -1;
		}
		for (int i = 0; i < switch_increment.Length; i++) {
			if (switch_switcheable[i]) switch_switch_to_state(i, 0, -1);
		}
		// Only semaphore points get their live limit reset from speed_limit_in_block_init, undoing
		// any change made since seeding.
		for (int i = 0; i < semaphore.Length; i++) {
			if (semaphore[i] != -1) {
				speed_limit_in_block[i][0] = speed_limit_in_block_init[i][0];
			}
		}

		target_number_cur = -1;
		target_number_last_added = -1;
		displaytarget_by_num_running = false;
		set_route_on_map_running = false;
		path_of_target_last_target = -1;

	}

	/// <summary>
	/// Looks up the main train and highlight helpers by scene object name. Each helper gets its own
	/// _TintColor, and the full wagon indicator is hidden at start. GameObject.Find returns null
	/// for a missing name, so the GetComponent call after it would then throw.
	/// </summary>
	void Start() {
		train = GameObject.Find("train").GetComponent<MainTrain>();
		mask = LayerMask.GetMask("UI", "Ignore Raycast");
		Color color;

		path_highlight_helper = GameObject.Find("path_highlight_helper").GetComponent<path_highlight>();
		ColorUtility.TryParseHtmlString("#003AFF", out color);
		path_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);

		path_of_target_highlight_helper = GameObject.Find("path_of_target_helper").GetComponent<path_highlight>();
		ColorUtility.TryParseHtmlString("#5C3B00", out color);
		path_of_target_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);

		path_of_repair_highlight_helper = GameObject.Find("path_of_repair_highlight_helper").GetComponent<path_highlight>();
		ColorUtility.TryParseHtmlString("#FF0000", out color);
		path_of_repair_highlight_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);

		path_route_complex_helper = GameObject.Find("path_route_helper").GetComponent<path_highlight>();
		ColorUtility.TryParseHtmlString("#059eff", out color);
		path_route_complex_helper.GetComponentInChildren<Renderer>().material.SetColor("_TintColor", color);

		camera = Camera.main;

		target_wagons_indicator_full = GameObject.Find("target_wagons_indicator_full").GetComponent<Target_wagons_indicator_full>();
		target_wagons_indicator_full.Hide_wagons_indicator_full_at_Start();
	}

	/// <summary>
	/// Moves to the next switch of the main train before applying the switch shock.
	/// </summary>
	public void switch_detect_shift() {
		set_pos_to_next_switch();
		set_shock_at_switch_turn();
	}

	/// <summary>
	/// Mirrors the state of the switch switch_num into switch_info[0] on every physics step.
	/// </summary>
	private void FixedUpdate() {
		switch_info[0] = switch_state[switch_num];
	}

	/// <summary>
	/// From point's semaphore block with more than one next block point, whose first next switch
	/// has switch_to_station_type_3 equal to 1, it takes the second next semaphore. A station
	/// border there returns its zero-based station and the border pair. Otherwise one more such
	/// step is tried, and -1 with both outputs 0 means none was found.
	/// </summary>
	public int find_station_by_route_point(int point, out int station_point_1, out int station_point_2) {
		station_point_1 = 0;
		station_point_2 = 0;
		if (semaphore_next_block_point[semaphore[point]].Length > 1) {
			if (switch_to_station_type_3[semaphore_switches_next[semaphore[point]][0]] == 1) {
				int next_step = semaphore_next[semaphore[point]][1];
				if (Mathf.Abs(station_border[next_step]) == 1) {
					station_point_1 = next_step;
					station_point_2 = semaphore_next[semaphore[next_step]][0];
					return station_number[next_step][0] - 1;
				} else {
					if (semaphore_next_block_point[semaphore[next_step]].Length > 1) {
						if (switch_to_station_type_3[semaphore_switches_next[semaphore[next_step]][0]] == 1) {
							next_step = semaphore_next[semaphore[next_step]][1];
							if (Mathf.Abs(station_border[next_step]) == 1) {
								station_point_1 = next_step;
								station_point_2 = semaphore_next[semaphore[next_step]][0];
								return station_number[next_step][0] - 1;
							}
						}
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Walking backward, point itself counts as the previous semaphore point when it has one. The
	/// forward walk always steps first, so the next semaphore point is never point itself.
	/// </summary>
	void GetSemaphorePointsAheadAndBehindPoint(int point, out int prevSemaphorePoint, out int nextSemaphorePoint) {
		int direction = -1;
		int checkPoint = point;
		if (semaphore[checkPoint] == -1) {
			do {
				get_next_point(checkPoint, direction, out checkPoint, out direction);
			} while (semaphore[checkPoint] == -1);
			prevSemaphorePoint = checkPoint;
		} else prevSemaphorePoint = checkPoint;
		
		direction = 1;
		checkPoint = point;
		do {
			get_next_point(checkPoint, direction, out checkPoint, out direction);
		} while (semaphore[checkPoint] == -1);
		nextSemaphorePoint = checkPoint;
	}

}
