/*
 * Builds the on-screen line highlights for track around switches, planned routes, repair paths and
 * task targets, and places the switch-selection marker. Each highlight walks the track graph point
 * by point with get_next_point (or its switch-aware variant), writes lifted positions into the
 * shared path_points buffer, then copies the used part into a new array for a helper's
 * set_position. find_switch_init and find_switch set switch_num before highlight_path, which reads
 * it, and fill switch_info with the chosen switch's state, block points and power code.
 * set_route_on_map is a coroutine guarded by a running flag so that only one instance builds the
 * route line at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

public partial class PathAnalizer : MonoBehaviour
{
	/// <summary>
	/// Walks from cur for up to about 1000 steps to the first switchable switch entered in its own
	/// direction and farther than the distance limit from trainPos. If none is found it returns
	/// with all switch state unchanged.
	/// </summary>
	public void find_switch_init(int cur, int increment, int train_id, Vector3 trainPos)
	{
		int steps = 0;
		do
		{
			// A value of -10 in is_switch means the point is not a switch. A squared distance of 8
			// is about 2.83 units, so a switch right under the train is passed over.
			if (is_switch[cur] != -10 && switch_dir[is_switch[cur]] == increment && switch_switcheable[is_switch[cur]] && Vector3.SqrMagnitude(points[cur] - trainPos) > 8f)
			{
				break;
			}
			steps++;
			get_next_point(cur, increment, out cur, out increment);
		}
		while (steps <= 1000);
		if (steps > 1000)
		{
			return;
		}
		// switch_num has to be set first because highlight_path reads it.
		switch_num = is_switch[cur];
		switch_last_switcher[switch_num] = train_id;
		highlight_path();
		cur_switch_point = points[cur];
		cur_switch = cur;
		next_switch = cur;
		switch_detect.position = cur_switch_point;
		switch_detect.LookAt(points[switch_targets[switch_num, 0]]);
		// The arrows are flipped 180 degrees around z only when switch_side is 1.
		arrow_rot = ((switch_side[switch_num] != 1) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 180f, 180f));
		switch_side_last = switch_side[switch_num];
		switch_detect_arrows.localRotation = arrow_rot;
		// Layout of switch_info: 0 is the switch state, 1 to 4 are the block points found from the
		// pre-semaphore point, 5 is the next path and 6 is the power code.
		find_next_2_block_point_for_switch(switch_pre_semaphore_point[switch_num], switch_dir[switch_num], out switch_info[1], out switch_info[2], out switch_info[3], out switch_info[4]);
		switch_info[0] = switch_state[switch_num];
		switch_info[5] = switch_next_path[switch_num];
		switch_info[6] = 0;
		// The power code stays 0 unless the switch point is powered. It becomes 3 when target 1 is
		// unpowered and 4 when target 0 is unpowered. When both are unpowered it ends as 4,
		// because that check runs last.
		if (electricity[switch_point_number[switch_num]] > 0.5f)
		{
			if (electricity[switch_targets[switch_num, 1]] < 0.5f)
			{
				switch_info[6] = 3;
			}
			if (electricity[switch_targets[switch_num, 0]] < 0.5f)
			{
				switch_info[6] = 4;
			}
		}
	}

	/// <summary>
	/// Draws only for a simple block holding more than one switch, following the switch's direction
	/// until a point outside any block. Otherwise the highlight is hidden.
	/// </summary>
	private void highlight_path()
	{
		if (block_simple[switch_block[switch_num]] && block_switches[switch_block[switch_num]].Length > 1)
		{
			int cur = switch_point_number[switch_num];
			int increment = switch_dir[switch_num];
			path_points[0] = points[cur];
			int count = 1;
			// The point with points_block -1 is still appended, because the check runs after
			// stepping. The first point keeps its original height and later points are raised 0.5.
			while (points_block[cur] != -1)
			{
				count++;
				get_next_point(cur, increment, out cur, out increment);
				path_points[count - 1] = points[cur];
				path_points[count - 1].y += 0.5f;
			}
			Vector3[] line_points = new Vector3[count];
			System.Array.Copy(path_points, line_points, count);
			path_highlight_helper.gameObject.SetActive(true);
			path_highlight_helper.set_position(line_points);
		}
		else if (path_highlight_helper != null)
		{
			path_highlight_helper.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A second call while one is running ends at once. Vertices are lifted 1.8 and kept only at
	/// corners, so straight runs collapse to their end points.
	/// </summary>
	public IEnumerator set_route_on_map(Route route_to_show)
	{
		if (set_route_on_map_running)
		{
			yield break;
		}
		set_route_on_map_running = true;
		List<Vector3> route_points = new List<Vector3>();
		int currentPoint = route_to_show.point[1];
		Vector3 pos = points[currentPoint];
		pos.y += 1.8f;
		route_points.Add(pos);
		Vector3 last_dir = Vector3.forward;
		Vector3 last_pos = pos;
		float last_height = 0f;
		int fullCount = 0;
		int skipped = 0;
		for (int i = 2; i < route_to_show.point.Length - 2; i++)
		{
			// definedPath > 0 picks the switch state passed to the step. Each switch actually used
			// lowers it, so only the first block_point_number switches of this leg get the true
			// state.
			int definedPath = route_to_show.block_point_number[i];
			int currentIncrement = ((!route_to_show.forward_direction[i]) ? (-1) : 1);
			int count = 0;
			while (currentPoint != route_to_show.point[i])
			{
				get_next_point_with_defined_switch_state(currentPoint, currentIncrement, definedPath > 0, out var wasSwitchUsed, out currentPoint, out currentIncrement);
				pos = points[currentPoint];
				pos.y += 1.8f;
				Vector3 dir = Vector3.Normalize(pos - last_pos);
				// A corner is a turn with a dot product under 0.999 (about 2.6 degrees) or a
				// height change above 1 from the last kept height. The previous point, not the new
				// one, is stored as the corner.
				if (Vector3.Dot(dir, last_dir) < 0.999f || Mathf.Abs(last_height - pos.y) > 1f)
				{
					last_height = last_pos.y;
					last_dir = dir;
					route_points.Add(last_pos);
				}
				else
				{
					skipped++;
				}
				last_pos = pos;
				if (wasSwitchUsed)
				{
					definedPath--;
				}
				// Each leg is capped at 200 steps. If its target is not reached, the next leg
				// continues from wherever currentPoint stopped.
				if (++count > 200)
				{
					break;
				}
				// Yields a frame every 100 steps in total, so long routes do not stall one frame.
				if (++fullCount % 100 == 0)
				{
					yield return null;
				}
			}
		}
		// The last point is always appended. With no steps at all, the first point appears twice.
		route_points.Add(pos);
		yield return null;
		path_route_complex_helper.set_position(route_points.ToArray());
		yield return null;
		set_route_on_map_running = false;
	}

	public void show_route_on_map(bool show)
	{
		path_route_complex_helper.gameObject.SetActive(show);
	}

	/// <summary>
	/// Walks until the station border that faces the current increment, breakPoint, or the end of
	/// path_points. When use_station_border is false, only the last two stop it. A zero start_pos
	/// means starting at the start point itself.
	/// </summary>
	public void highlight_path_to_station(int start_point, int start_increment, int breakPoint, Vector3 start_pos, int[] switchesToSet, bool use_station_border = true)
	{
		int cur = start_point;
		int increment = start_increment;
		int count = 0;
		if (start_pos == Vector3.zero)
		{
			path_points[count] = points[cur];
			path_points[count].y += 0.3f;
		}
		else
		{
			path_points[count] = start_pos;
			path_points[count].y += 0.3f;
		}
		while (!(station_border[cur] == increment && use_station_border))
		{
			count++;
			if (count >= path_points.Length)
			{
				break;
			}
			get_next_point(cur, increment, out cur, out increment);
			path_points[count] = points[cur];
			path_points[count].y += 0.3f;
			// At a switchable switch entered in its direction, the walk jumps to target 1 if this
			// point is listed in switchesToSet, applying the switch's increment sign. Otherwise it
			// jumps to target 0, and the target is added as an extra vertex.
			if (is_switch[cur] != -10 && switch_dir[is_switch[cur]] == increment && switch_switcheable[is_switch[cur]])
			{
				bool switch_set = false;
				for (int i = 0; i < switchesToSet.Length; i++)
				{
					if (cur == switchesToSet[i])
					{
						switch_set = true;
						break;
					}
				}
				if (switch_set)
				{
					increment *= switch_increment[is_switch[cur]];
					cur = switch_targets[is_switch[cur], 1];
				}
				else
				{
					cur = switch_targets[is_switch[cur], 0];
				}
				count++;
				path_points[count] = points[cur];
				path_points[count].y += 0.3f;
			}
			if (cur == breakPoint)
			{
				break;
			}
		}
		// count is the index of the last written point, so the line holds count + 1 points.
		Vector3[] line_points = new Vector3[count + 1];
		System.Array.Copy(path_points, line_points, line_points.Length);
		path_of_target_highlight_helper.gameObject.SetActive(true);
		path_of_target_highlight_helper.set_position(line_points);
	}

	public void highlight_repair_path_invoke()
	{
		// The string name must match the method below, and the call runs 0.1 s later.
		Invoke("highlight_repair_path", 0.1f);
	}

	/// <summary>
	/// Starts at the train's exact position, then its current point, then up to 48 more points. It
	/// stops at the first point whose station_border is -10.
	/// </summary>
	public void highlight_repair_path()
	{
		int max_points = 50;
		path_points[0] = train.pos;
		path_points[0].y += 0.3f;
		path_points[1] = points[train.cur];
		path_points[1].y += 0.3f;
		int cur = train.cur;
		int increment = train.increment;
		int last_index = 0;
		for (int i = 2; i < max_points; i++)
		{
			last_index = i;
			get_next_point(cur, increment, out cur, out increment);
			path_points[i] = points[cur];
			path_points[i].y += 0.3f;
			// That point overwrites the previous slot, so the line ends on it. For example, if the
			// border is hit at i = 5, slot 4 takes it and 5 points are drawn. With no border, all
			// 50 slots are drawn.
			if (station_border[cur] == -10 && last_index > 0)
			{
				last_index--;
				path_points[last_index] = points[cur];
				path_points[last_index].y += 0.3f;
				break;
			}
		}
		Vector3[] line_points = new Vector3[last_index + 1];
		System.Array.Copy(path_points, line_points, line_points.Length);
		path_of_repair_highlight_helper.gameObject.SetActive(true);
		path_of_repair_highlight_helper.set_position(line_points);
	}

	public void highlight_repair_path_hide()
	{
		path_of_repair_highlight_helper.gameObject.SetActive(false);
	}

	public bool highlight_repair_path_state()
	{
		return path_of_repair_highlight_helper.gameObject.activeSelf;
	}

	public void highlight_target_path_hide()
	{
		path_of_target_highlight_helper.gameObject.SetActive(false);
	}

	/// <summary>
	/// path_points is used around slot 50: forward points fill 51 upward, backward points fill 49
	/// downward, and the final copy starts at 50 - backward_count.
	/// </summary>
	public void highlight_target_path(int cur_target, bool show_freetrain)
	{
		path_of_target_last_target = cur_target;
		int wagon_index = ctrl.targets[cur_target].wagonForFreetrainReference;
		FreeTrain freeTrain = null;
		int semaphore_limit = 2;
		// Target types from 3 up, other than 5 and 13, draw nothing unless they reference a wagon.
		// Any existing highlight is left as it is.
		if (ctrl.targets[cur_target].type >= 3 && ctrl.targets[cur_target].type != 5 && ctrl.targets[cur_target].type != 13 && wagon_index == -1)
		{
			return;
		}
		int start_point = 0;
		if ((ctrl.targets[cur_target].type < 2 || ctrl.targets[cur_target].type == 5 || ctrl.targets[cur_target].type == 13) && !show_freetrain)
		{
			int path_index = ctrl.targets[cur_target].path;
			// A station entry with only two borders has a single path. Type 0 targets there hide
			// the highlight instead of drawing.
			if (stations[ctrl.targets[cur_target].station - 1].Length == 2)
			{
				path_index = 1;
				if (ctrl.targets[cur_target].type == 0)
				{
					path_of_target_highlight_helper.gameObject.SetActive(false);
					return;
				}
			}
			int border_start = stations[ctrl.targets[cur_target].station - 1][(path_index - 1) * 2];
			int border_end = stations[ctrl.targets[cur_target].station - 1][(path_index - 1) * 2 + 1];
			// Addition binds tighter than the shift, so this is the midpoint index, for example
			// (100 + 140) >> 1 = 120.
			start_point = border_start + border_end >> 1;
			if (electricity_type[border_start] == 3 && station_usage[ctrl.targets[cur_target].station - 1] == 1)
			{
				semaphore_limit = 4;
			}
		}
		else if (wagon_index == -1)
		{
			// Path 1000 marks a connected target. The connected free train is used only when it is
			// enabled and leads its own consist.
			bool is_connected_target = ctrl.targets[cur_target].path == 1000;
			bool search_wagons = true;
			if (is_connected_target && ctrl.train.connect_status && ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.enabled && ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.wagon_tc[0].ft == ctrl.train.wagon_tc[ctrl.train.index_for_target].ft)
			{
				start_point = ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.cur;
				freeTrain = ctrl.train.wagon_tc[ctrl.train.index_for_target].ft;
				search_wagons = false;
			}
			if (search_wagons)
			{
				if (ctrl.targets[cur_target].wagons_tc_full == null)
				{
					return;
				}
				// Otherwise the first wagon with collision_type 1 supplies the start. If none has
				// it, start_point stays 0 and no free train is used.
				for (int i = 0; i < ctrl.targets[cur_target].wagons_tc_full.Length; i++)
				{
					if (ctrl.targets[cur_target].wagons_tc_full[i].collision_type == 1)
					{
						start_point = ctrl.targets[cur_target].wagons_tc_full[i].ftcur.cur;
						freeTrain = ctrl.targets[cur_target].wagons_tc_full[i].ftcur;
						break;
					}
				}
			}
		}
		else
		{
			start_point = ctrl.targets[cur_target].wagons_tc_full[wagon_index].ftcur.cur;
			freeTrain = ctrl.targets[cur_target].wagons_tc_full[wagon_index].ftcur;
		}
		int cur = start_point;
		int increment = 1;
		path_points[50] = points[cur];
		path_points[50].y += 0.3f;
		int forward_count = 0;
		int semaphores_passed = 0;
		// With a free train, the forward side replays its passed-point history backwards, wrapping
		// from index 0 to points_passed_count + 1. Without one, it walks with increment 1. Both
		// stop after semaphore_limit semaphores, at the buffer end, or at a station_border of -10,
		// which overwrites the previous slot.
		if (freeTrain != null)
		{
			int passed_index = freeTrain.points_passed_cur;
			while (semaphores_passed < semaphore_limit)
			{
				forward_count++;
				if (forward_count + 50 >= path_points.Length)
				{
					forward_count--;
					break;
				}
				cur = freeTrain.points_passed[passed_index];
				path_points[forward_count + 50] = points[cur];
				path_points[forward_count + 50].y += 0.3f;
				if (semaphore[cur] != -1)
				{
					semaphores_passed++;
				}
				if (station_border[cur] == -10)
				{
					if (forward_count > 0)
					{
						forward_count--;
						path_points[forward_count + 50] = points[cur];
						path_points[forward_count + 50].y += 0.3f;
					}
					break;
				}
				passed_index = ((passed_index > 0) ? (passed_index - 1) : (FreeTrain.points_passed_count + 1));
			}
		}
		else
		{
			while (semaphores_passed < semaphore_limit)
			{
				forward_count++;
				if (forward_count + 50 >= path_points.Length)
				{
					forward_count--;
					break;
				}
				get_next_point(cur, increment, out cur, out increment);
				path_points[forward_count + 50] = points[cur];
				path_points[forward_count + 50].y += 0.3f;
				if (semaphore[cur] != -1)
				{
					semaphores_passed++;
				}
				if (station_border[cur] != -10)
				{
					continue;
				}
				if (forward_count <= 0)
				{
					break;
				}
				forward_count--;
				path_points[forward_count + 50] = points[cur];
				path_points[forward_count + 50].y += 0.3f;
				break;
			}
		}
		semaphores_passed = 0;
		int backward_count = 0;
		cur = start_point;
		if (freeTrain != null)
		{
			increment = freeTrain.increment;
		}
		else
		{
			increment = -1;
		}
		// The backward side is capped at 50 points because it fills slots 49 down to 0.
		while (semaphores_passed < semaphore_limit)
		{
			backward_count++;
			if (backward_count > 50)
			{
				backward_count--;
				break;
			}
			get_next_point(cur, increment, out cur, out increment);
			path_points[50 - backward_count] = points[cur];
			path_points[50 - backward_count].y += 0.3f;
			if (semaphore[cur] != -1)
			{
				semaphores_passed++;
			}
			if (station_border[cur] != -10)
			{
				continue;
			}
			if (backward_count <= 0)
			{
				break;
			}
			backward_count--;
			path_points[50 - backward_count] = points[cur];
			path_points[50 - backward_count].y += 0.3f;
			break;
		}
		// Example: 3 forward and 2 backward points copy slots 48 through 53, giving 6 points.
		Vector3[] line_points = new Vector3[forward_count + backward_count + 1];
		System.Array.Copy(path_points, 50 - backward_count, line_points, 0, line_points.Length);
		path_of_target_highlight_helper.gameObject.SetActive(true);
		path_of_target_highlight_helper.set_position(line_points);
	}

	/// <summary>
	/// Moves to the switch reached from the current one through switch_next for its current state,
	/// then repeats the marker and switch_info setup of find_switch_init.
	/// </summary>
	private void find_switch(int train_id)
	{
		cur_switch_point = points[switch_next[switch_num, switch_state[switch_num]]];
		cur_switch = switch_next[switch_num, switch_state[switch_num]];
		// This must come after the two lines above, which still index with the old switch_num.
		switch_num = is_switch[switch_next[switch_num, switch_state[switch_num]]];
		switch_last_switcher[switch_num] = train_id;
		highlight_path();
		int switch_point = cur_switch;
		next_switch = switch_point;
		switch_detect.position = cur_switch_point;
		switch_detect.LookAt(points[switch_targets[switch_num, 0]]);
		arrow_rot = ((switch_side[switch_num] != 1) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 180f, 180f));
		switch_side_last = switch_side[switch_num];
		switch_detect_arrows.localRotation = arrow_rot;
		find_next_2_block_point_for_switch(switch_pre_semaphore_point[switch_num], switch_dir[switch_num], out switch_info[1], out switch_info[2], out switch_info[3], out switch_info[4]);
		switch_info[0] = switch_state[switch_num];
		switch_info[5] = switch_next_path[switch_num];
		switch_info[6] = 0;
		if (electricity[switch_point_number[switch_num]] > 0.5f)
		{
			if (electricity[switch_targets[switch_num, 1]] < 0.5f)
			{
				switch_info[6] = 3;
			}
			if (electricity[switch_targets[switch_num, 0]] < 0.5f)
			{
				switch_info[6] = 4;
			}
		}
	}

	public bool IsVisibleToCamera(Vector3 pos)
	{
		Vector3 viewport_pos = camera.WorldToViewportPoint(pos);
		// The point must fall inside the 0 to 1 viewport on both axes and lie in front of the
		// camera (z >= 0).
		if (viewport_pos.x >= 0f && viewport_pos.y >= 0f && viewport_pos.x <= 1f && viewport_pos.y <= 1f)
		{
			return viewport_pos.z >= 0f;
		}
		return false;
	}

	private void set_shock_at_switch_turn()
	{
		// Runs only outside realistic mode, when a random draw exceeds 0.1 (about 90% of calls)
		// and the switch marker is off-screen. The first effect is moved if it is off-screen, else
		// the second one if it is, and only to a powered point whose electricity_type is not 3.
		if (!realistic_mode_value && !(Random.value <= 0.1f) && !IsVisibleToCamera(switch_detect.position))
		{
			if (!IsVisibleToCamera(shock_at_switch_turn.position))
			{
				if (electricity[switch_point_to_shock[switch_num]] > 0.5f && electricity_type[switch_point_to_shock[switch_num]] != 3)
				{
					shock_at_switch_turn.position = points[switch_point_to_shock[switch_num]];
					elec_shock_at_turn.gettype();
				}
			}
			else if (!IsVisibleToCamera(shock_at_switch_turn_2.position) && electricity[switch_point_to_shock[switch_num]] > 0.5f && electricity_type[switch_point_to_shock[switch_num]] != 3)
			{
				shock_at_switch_turn_2.position = points[switch_point_to_shock[switch_num]];
				elec_shock_at_turn_2.gettype();
			}
		}
	}
}
