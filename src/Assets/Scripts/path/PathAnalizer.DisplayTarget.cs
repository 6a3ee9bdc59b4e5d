using UnityEngine;
using System;
using System.Collections;

public partial class PathAnalizer : MonoBehaviour {

	/// <summary>
	/// Returns true when the path cannot be judged (neither end is a border point) or when one end
	/// already carries the -10 border value. Otherwise it walks up to steps points out of each end.
	/// A -10 point met on the straight route only unlocks a second walk that turns onto the first
	/// branch. Only a -10 point found on that branch within one station length returns true.
	/// </summary>
	public bool check_station_has_short_exit (int station, int path, int steps) {
		int p1 = stations [station] [path * 2];
		int p2 = stations [station] [path * 2 + 1];
		if (Mathf.Abs (station_border [p1]) != 1 && Mathf.Abs (station_border [p2]) != 1)
			return true;
		if (station_border [p1] == -10 || station_border [p2] == -10)
			return true;

		bool found = false;
		float station_length = Vector3.Distance (points [p1], points [p2]);
		int cur = p1;
		int prev;
		float distance = 0;
		for (int i = 0; i < steps; i ++) {
			prev = cur;
			cur = semaphore_prev [semaphore [cur]] [0];
			// The first two hops are not added to distance, so the limit is measured from the
			// third point on. The distance < station_length test still applies on those first
			// hops, where distance is 0.
			if (i > 1) {
				distance += Vector3.Distance (points [cur], points [prev]);
				if (distance > station_length) { break; }
			}
			if (station_border [cur] == -10 && distance < station_length) { found = true; break; }
		}
		if (found) {
			bool trigger = false;
			cur = p1;
			distance = 0;
			int change = -1;
			for (int i = 0; i < steps; i ++) {
				prev = cur;
				// Only the first junction met is taken onto its branch; later junctions follow
				// entry 0. If the branch flag says the increment flips, the walk continues with
				// semaphore_next instead of semaphore_prev.
				if (!trigger && semaphore_prev [semaphore [cur]].Length > 1) {
					trigger = true;
					if (semaphore_increment_change_prev [semaphore [cur]] [1]) {
						change = 1;
					}
					cur = semaphore_prev [semaphore [cur]] [1];
				} else {
					if (change == -1) {
						cur = semaphore_prev [semaphore [cur]] [0];
					} else {
						cur = semaphore_next [semaphore [cur]] [0];
					}
				}
				if (i > 1) {
					distance += Vector3.Distance (points [cur], points [prev]);
					if (distance > station_length) { break; }
				}
				if (station_border [cur] == -10 && distance < station_length) { return true; }
			}
		}

		found = false;
		cur = p2;
		distance = 0;
		for (int i = 0; i < steps; i ++) {
			prev = cur;
			cur = semaphore_next [semaphore [cur]] [0];
			if (i > 1) {
				distance += Vector3.Distance (points [cur], points [prev]);
				if (distance > station_length) { break; }
			}
			if (station_border [cur] == -10 && distance < station_length) { found = true; break; }
		}
		if (found) {
			bool trigger = false;
			cur = p2;
			distance = 0;
			int change = 1;
			for (int i = 0; i < steps; i ++) {
				prev = cur;
				// Mirror of the walk from p1: here a flipped increment turns the walk back onto
				// semaphore_prev.
				if (!trigger && semaphore_next [semaphore [cur]].Length > 1) {
					trigger = true;
					if (semaphore_increment_change_next [semaphore [cur]] [1]) {
						change = -1;
					}
					cur = semaphore_next [semaphore [cur]] [1];
				} else {
					if (change == -1) {
						cur = semaphore_prev [semaphore [cur]] [0];
					} else {
						cur = semaphore_next [semaphore [cur]] [0];
					}
				}
				if (i > 1) {
					distance += Vector3.Distance (points [cur], points [prev]);
					if (distance > station_length) { break; }
				}
				if (station_border [cur] == -10 && distance < station_length) { return true; }
			}
		}

		return false;
	}

	//2015.10.13
	public bool check_path_is_free_between_two_points_and_return_and_free_length(Vector3 dir, int station, int path, int compare_point1, int compare_point2, out int start, out int end, out float free_length, out float length, out bool fully_free, out int direction) {
		// start and end are percentages of the path length measured from p1; direction stays -2
		// unless the path is reversed below.
		start = 0;
		end = 100;
		fully_free = true;
		free_length = 0;
		length = 0;
		direction = -2;

		int p1 = stations [station] [path * 2];
		int p2 = stations [station] [path * 2 + 1];
		if (Mathf.Abs (station_border [p1]) != 1 && Mathf.Abs (station_border [p2]) != 1)
			return false;

		// 10000 is a squared distance: the path is rejected only when both compare points are
		// farther than 100 units from both of its ends.
		if (Vector3.SqrMagnitude (points [compare_point1] - points [p1]) > 10000 && Vector3.SqrMagnitude (points [compare_point2] - points [p2]) > 10000 &&
			Vector3.SqrMagnitude (points [compare_point2] - points [p1]) > 10000 && Vector3.SqrMagnitude (points [compare_point1] - points [p2]) > 10000) { 
			return false; 
		}
		
		Vector3 second_point = points [p2];
		Vector3 first_point = points [p1];

		Vector3 distance = Vector3.Normalize (points [p2] - points [p1]);
		float dot = Vector3.Dot (dir, distance);
		// When dir points against p1->p2 (cosine below -0.95), the ends are swapped so p1->p2 runs
		// along dir, and direction becomes 2.
		if (dot < -0.95f) {
			p1 = stations [station] [path * 2 + 1];
			p2 = stations [station] [path * 2];
			second_point = points [p2];
			first_point = points [p1];
			direction = 2;
		}

		// Only level paths are accepted: ends differing in height by more than 0.01 return false.
		if (Mathf.Abs (second_point.y - first_point.y) > 0.01f) {
			return false;
		}

		second_point.y += 1.7f;
		first_point.y += 1.7f;

		// This writes the class field station_length, not a local, so later readers of that field
		// see this path's length.
		station_length = Vector3.Magnitude (first_point - second_point);
		free_length = station_length;
		length = station_length;

		bool not_found = true;

		// The ray runs from p2 back toward p1, so free_length is the clear stretch at the p2 end.
		ray = new Ray (second_point, Vector3.Normalize (first_point - second_point));
		if (Physics.Raycast (ray, out hit, station_length, ~mask)) {
			fully_free = false;
			free_length = Vector3.Magnitude (second_point - hit.point);
			// A clear stretch under 60 returns false. Otherwise the hit cuts the window: length
			// 200 with a hit 150 from p2 gives 75, so start = 25 when p2's index is larger, else
			// end = 75.
			if (free_length < 60) {
				not_found = false;
			} else if (p2 > p1) {
				start = 100 - (int) (Vector3.Magnitude (second_point - hit.point) / station_length * 100);
			} else {
				end = (int) (Vector3.Magnitude (second_point - hit.point) / station_length * 100);
			}
		} 

		return not_found;
	}

	//check if train's station is good for the target station
	public bool check_path_is_free_between_two_points_and_return_params (bool checkForTerminalStation, float free_length_needed, float maintrain_length, float minimal_station_length, int station, int path, out int start, out int end) {
		// start and end are percentages from p1 of the window where the train fits; they stay 0
		// and 100 when the method returns false early.
		start = 0;
		end = 100;
		
		int p1 = stations [station] [path * 2];
		int p2 = stations [station] [path * 2 + 1];

		// A -10 end rejects the path for terminal checks; otherwise it needs room for the train
		// itself plus 5 on top of the requested free length.
		if (station_border [p1] == -10 || station_border [p2] == -10) {
			if (checkForTerminalStation) {
				return false;
			} else {
				free_length_needed += maintrain_length + 5; //additional space needed between wagons and tail in sorting hill station
			}
		}
			
		Vector3 first_point = points [p1];
		Vector3 second_point = points [p2];
		first_point.y += 1.7f;
		second_point.y += 1.7f;
		
		if (Vector3.Distance (first_point, second_point) < minimal_station_length) {
			return false;
		}
		
		if (Mathf.Abs (first_point.y - second_point.y) > 0.01f) {
			return false;
		}

		float length = Vector3.Magnitude (second_point - first_point);
		// Example: length 300 and 100 requested gives 100 + 6 + 3 = 109 needed.
		free_length_needed += 6 + length*0.01f; //2016.08.08 запас на смещение головы стоящего поезда относительно точки рейкаста

		if (length < free_length_needed) {
			return false;
		}
		
		bool not_found = false;

		//2016.08.10
		//пытаемся найти для поезда свободное место с головы станции
		if (station_border [p1] != -10) { //если головной конец станции не конец пути
			// Head attempt: a hit nearer than the needed length fails. A farther hit puts the
			// window right before the obstacle, from hit - needed to hit. With no hit, the window
			// sits at the head end, or at the tail end when that end is -10.
			not_found = true;
			
			ray = new Ray (first_point, Vector3.Normalize (second_point - first_point));
			if (Physics.Raycast (ray, out hit, length, ~mask)) {
				if (Vector3.Magnitude (first_point - hit.point) < free_length_needed) {
					not_found = false;
				} else {
					start = (int) ((Vector3.Magnitude (first_point - hit.point) - free_length_needed) / length * 100);
					end = (int) (Vector3.Magnitude (first_point - hit.point) / length * 100);
				}
			} else if (station_border [p2] != -10) { //если головной конец станции не конец пути и хвостовой конец станции не конец пути
				end = (int) (free_length_needed / length * 100);
			} else {
				start = (int) ((length - free_length_needed) / length * 100);
			}
		}

		//пытаемся найти для поезда свободное место с хвоста станции
		if (!not_found && station_border [p2] != -10) { //если предыдущая попытка не удалась и хвостовой конец станции не конец пути
			Vector3 temp = first_point;
			first_point = second_point;
			second_point = temp;
			
			ray = new Ray (first_point, Vector3.Normalize (second_point - first_point));
			if (Physics.Raycast (ray, out hit, length, ~mask)) {
				if (Vector3.Magnitude (first_point - hit.point) > free_length_needed) {
					not_found = true;
					// Percentages are converted back to measure from p1. Example: length 200,
					// needed 50, hit 120 from p2: start = 100 - 60 = 40, end = 100 - 35 = 65, the
					// 50 units just before the obstacle.
					start = 100 - (int) (Vector3.Magnitude (first_point - hit.point) / length * 100);
					end = 100 - (int) ((Vector3.Magnitude (first_point - hit.point) - free_length_needed) / length * 100);
				} 
			} else {
				not_found = true;
				if (station_border [p1] == -10) { //если головной конец станции конец пути
					end = (int) (free_length_needed / length * 100);
				} else {
					start = (int) ((length - free_length_needed) / length * 100);
				}
			}
		}

		return not_found;
	}

	//definitions in global variables for this function looks obvious
	private void find_free_station_position (Vector3 from_pos, Vector3 to_pos, float length, float start, float end, int target_number) {
		Vector3 temp1 = from_pos;
		Vector3 temp2 = to_pos;
		// Rays here, as in the checks above, run 1.7 above the track points.
		temp1.y += 1.7f;
		temp2.y += 1.7f;
		ray = new Ray (temp1, Vector3.Normalize (temp2 - temp1));
		if (Physics.Raycast (ray, out hit, length, ~mask)) {
			if (hit.collider.tag == "wagon") { //если нашли башку другого поезда
				hit_wagon = hit.collider.GetComponent<TrainCollisionMain> ();
				if (hit_wagon.collision_type == 1) { //collision_type == 1 -> head
					//1. get the distance between current point and front_tc_pos (or back_tc_pos)
					float distance_current_to_head_calc = Vector3.Magnitude (hit_wagon.ftcur.pos - from_pos);
					float distance_current_to_tail_calc = Vector3.Magnitude (hit_wagon.ftcur.pos_for_reverse - from_pos);
					Vector3 head_pos = hit_wagon.ftcur.pos_for_reverse;
					//we need pos of wagon that is closest to current
					if (distance_current_to_head_calc < distance_current_to_tail_calc) {
						head_pos = hit_wagon.ftcur.pos;
					}
					distance_current_to_head_calc = Vector3.Magnitude(head_pos - from_pos);
					//2. check if we have enough space between to_pos and head_pos
					float distance_to_head_calc = Vector3.Magnitude(head_pos - to_pos);
					float distance_station_calc = Vector3.Magnitude(from_pos - to_pos) + 1f; //1m reserve needed.
					//3. check if we need to move our target start side
					if (distance_station_calc > distance_current_to_head_calc + distance_to_head_calc) {
						//we need to move the target to new place;
						float start_proc_calc = distance_current_to_head_calc / length * 100;
						//4. get the target length
						float target_calc_length = (calculate_target_length (target_number)+3f) / length * 100;
						// The window is moved only when the head is farther from from_pos than the
						// target needs; otherwise start and end are kept.
						if (start_proc_calc > target_calc_length) {
							if (end >= 99.9f) { //если конец стоит в max, то start двигать нельзя! поэтому подравниваем наоборот, все значения смещаем_в_левую_сторону
								start = Mathf.Clamp (end - start_proc_calc, start, end);
								end = Mathf.Clamp (start + target_calc_length, 0, 100);
							} else {
								end = Mathf.Clamp (start + start_proc_calc, 0, end);
								start = Mathf.Clamp (end - target_calc_length, 0, end); //тут start 'запирается' значением end
							}
						}
					}
				}
			}
		} else {
			// No hit: the window is cut to the target length. Example: length 200 and a target of
			// 47 give (47+3)/200*100 = 25, so end = start + 25, or start = end - 25 when end is
			// below 99.9.
			float target_calc_length = (calculate_target_length (target_number)+3f) / length * 100;
			if (end >= 99.9f) { //если конец стоит в max, то start двигать нельзя! поэтому подравниваем наоборот, все значения смещаем_в_левую_сторону
				end = Mathf.Clamp (start + target_calc_length, 0, 100);
			} else {
				start = Mathf.Clamp (end - target_calc_length, 0, end); //тут start 'запирается' значением end
			}
		}

		//возвращаем в контроллер модификации
		ctrl.targets [target_number].start_checked = start;
		ctrl.targets [target_number].end_checked = end;
	}

	//2016.09.15
	public int get_station_point (int station, int path) {
		// station is 1-based here while path is 0-based; a station of 0 or less returns point 0.
		station = station - 1;
		if (station < 0) { //если не указан номер станции
			return 0;
		} else {
			if (path == -1) { //если не указан номер пути, то выбираем случайный, за основную точку берём голову станции
				// Random.Range with ints excludes the upper bound, so this picks one of the
				// Length/2 paths.
				path = UnityEngine.Random.Range (0, stations [station].Length / 2);
			}
		}

		return stations [station] [path * 2];
	}

	//2016.09.15
	public void get_station_position_params (Vector3 start_pos, Vector3 end_pos, int station, int path, out int start, out int end) {
		start = 0;
		end = 0;
	
		int p1 = stations [station] [path * 2];
		int p2 = stations [station] [path * 2 + 1];

		// Swaps the positions so start_pos is the one nearer the head point p1.
		if (Vector3.Distance (start_pos, points [p1]) > Vector3.Distance (end_pos, points [p1])) {
			Vector3 temp = start_pos;
			start_pos = end_pos;
			end_pos = temp;
		}

		float station_length = Vector3.Distance (points [p1], points [p2]);
		// Example: length 200, positions 50 and 120 from p1 give 25 and 60, widened to 24 and 61
		// and kept within 0..100.
		start = (int) (Vector3.Distance (start_pos, points [p1]) / station_length * 100);
		end = (int) (Vector3.Distance (end_pos, points [p1]) / station_length * 100);

		start = Mathf.Clamp (start - 1, 0, 100); //1% min_reverve
		end = Mathf.Clamp (end + 1, 0, 100);
	}

	//тип станции для целевой точки по её номеру
	public int get_station_type_by_target_num (int target_number) {
		// A target with no station (-1) counts as type 1.
		if (ctrl.targets [target_number].station == -1) {
			return 1;
		}
		
		int p = 1;
		// The type comes from the first border point of the station; with none, the last point is
		// used.
		for (int i = 0; i < stations [ctrl.targets [target_number].station - 1].Length; i ++) {
			p = stations [ctrl.targets [target_number].station - 1] [i];
			if (Mathf.Abs (station_border [p]) == 1) {
				break;
			}
		}
		return station_type [p] [0];
	}

	//тип станции для поезда
	public int get_maintrain_station_type () {
		if (train.station_number_cur - 1 < 0) {
			return 1;
		}
		
		int p = 1;
		// The type comes from the first border point of the train's station; with none, the last
		// point is used.
		for (int i = 0; i < stations [train.station_number_cur - 1].Length; i ++) {
			p = stations [train.station_number_cur - 1] [i];
			if (Mathf.Abs (station_border [p]) == 1) {
				break;
			}
		}
		return station_type [p] [0];
	}

	public IEnumerator SetArrowToShowdirection(Vector3 pos,Vector3 lookAtPos,float opacityToSet){

		sorting_hill_arrow.Set_Pos(pos,lookAtPos);

		float fade;

		// Only whether opacityToSet exceeds 0.99 matters: the arrow fades fully in or out over
		// about one second.
		if(opacityToSet > 0.99f){
			fade = 0;
			while (fade < 1) {
				fade += Time.deltaTime;
				sorting_hill_arrow.Set_Opacity (fade);
				yield return null;
			}
			sorting_hill_arrow.Set_Opacity (1);
		}
		else{
			fade = 1;
			while (fade > 0) {
				fade -= Time.deltaTime;
				sorting_hill_arrow.Set_Opacity (fade);
				yield return null;
			}
			sorting_hill_arrow.Set_Opacity (0);
		}
	}

	public IEnumerator ShowStopPosition (int point1 = 0, int point2 = 0, float opacityToSet = 0f, Transform set_parent = null) {
		float fade;

		// The bar is placed 3 units to the side of point1 and scaled to the path length, with
		// width 6.
		if(opacityToSet > 0.99f){
			signalline.opacity = 0;
			Vector3 dir = Vector3.Normalize (Vector3.Cross (points [point2] - points [point1], Vector3.up));
			float length = Vector3.Magnitude (points [point2] - points [point1]);

			Vector3 scale = new Vector3 (length, 1, 6);

			display_target_station.transform.position = points [point1] - dir * 3;
			display_target_station.transform.LookAt (points [point1] + dir);
			display_target_station.transform.localScale = scale;
			if (set_parent != null) {
				display_target_station.transform.parent = set_parent;
			} 

			fade = 0;
			while (fade<1) {
				fade += Time.deltaTime;
				signalline.opacity = fade;

				yield return null;
			}
			signalline.opacity = 1;
		} else {
			fade = 1;
			while (fade>0) {
				fade -= Time.deltaTime;
				signalline.opacity = fade;

				yield return null;
			}
			signalline.opacity = 0;
			// Hiding also detaches the bar from any parent set when it was shown.
			display_target_station.transform.parent = null;
		}
	}

	#region Targets queue функция для создания очередь

	public void displaytarget_by_num_queue(int type, int target_number = 0, float FadeTime = 1f) {
		// The queue has a fixed size; once full, new requests are dropped.
		// target_number_last_added is -1 when empty.
		if(target_number_last_added >= targets_queue.Length - 1)
			return;	
		target_number_last_added ++;
		targets_queue[target_number_last_added] = new Targets_Queue(type, target_number, FadeTime);
		if(displaytarget_by_num_running == false)
			StartCoroutine("displaytarget_by_num");
	}
	#endregion

	public IEnumerator displaytarget_by_num(){

		displaytarget_by_num_running = true;
		target_number_cur = 0;
		// Each entry first fades out what last_type showed, then shows its own type; the queue is
		// reset to empty at the end.
		while(target_number_cur <= target_number_last_added){
			
			int type = targets_queue[target_number_cur].type;
			int target_number = targets_queue[target_number_cur].target_number;
			float FadeTime = targets_queue[target_number_cur].fade_time;
			
			displaydirection (false,0);

			int station = -1;
			int path = -1;
			float start = 0;
			float end = 100;
			if (type>-1) {
				station = ctrl.targets [target_number].station;
				path = ctrl.targets [target_number].path;
				start = ctrl.targets [target_number].start;
				end = ctrl.targets [target_number].end;
			}
			
			// A repeated type 2 request for the same station and path is skipped while the signal
			// line is fully shown.
			if (type == 2 && signalline.opacity == 1 && type == last_type && station == last_station && path == last_path) {
				target_number_cur++;
				continue;
			}
			
			float fade = FadeTime;
			// Fade values count down from FadeTime, and opacity is set to that value directly.
			// Types 11 and 16 are unselected at once.
			switch (last_type) {
				
			case 0:
			case 1:
				while (fade>0) {
					fade -= Time.deltaTime;
					signalline.opacity = fade;
					yield return null;
				}
				signalline.opacity = 0;
				break;
				
			case 2:
				while (fade > 0) {
					fade -= Time.deltaTime;
					signalarrow.opacity = fade;
					yield return null;
				}
				signalarrow.SetOpacity(0);
				break;
				
			case 10:
				while (fade > 0) {
					fade -= Time.deltaTime;
					sorting_hill_arrow.Set_Opacity(fade);
					yield return null;
				}
				sorting_hill_arrow.Set_Opacity(0);
				break;
				
			case 11:
				Snowdrifts.SD.SetDriftsToUnselected();
				break;
				
			case 16:
				RailDirtGenerator.RDG.SetDriftsToUnselected();
				break;
				
			}
			
			switch (type) {
				
			case -1:
				path_of_target_highlight_helper.gameObject.SetActive (false);
				target_wagons_indicator_full.Hide_wagons_indicator_full ();
				break;
				
			case 0:
			case 1:
				
				//если у станции только 2 пути, то 3 потока из депо не может быть, поезда едут только в один путь в противоположенных направлениях
				//а значит, если встретился набор путей (1,2,3), то 3 пути вычеркивается по причине принудительного оставления туда поезда
				//получается, если путей 113 и что попросил игрок path=3, то 3 -> 1
				if (stations [station - 1].Length == 2) {
					path = 1;
				}
				
				if (type == 0) {
					target_wagons_indicator_full.Hide_wagons_indicator_full();
				} else {
					target_wagons_indicator_full.Set_wagons_indicator_full(target_number,1);
				}
				
				if (path == -1) {				// автоматическое включение маршрута по направлению сортировочной горки
					
					int p1 = stations [station-1] [0];
					int p2 = stations [station-1] [stations [station-1].Length - 1];
					int p3 = stations [station-1] [1];
					int p4 = stations [station-1] [stations [station-1].Length - 2];
					// The four points are reordered when p1 lies nearer p4 than p2, so that p1 and
					// p3 always form one path's pair.
					if (Vector3.Distance (points [p1], points [p4]) < Vector3.Distance (points [p1], points [p2])) { //при обычном умножении объекта, было замечено, что точки меняются местами то ли в массиве points, то ли измеряется неправильно расстояние
						p1 = stations [station-1] [stations [station-1].Length - 2];
						p2 = stations [station-1] [0];
						p3 = stations [station-1] [stations [station-1].Length - 1];
						p4 = stations [station-1] [1];
					}
					station_length = Vector3.Magnitude (points [p3] - points [p1]);
					
					target_pos_for_signal_arrow = (points [p1] + points [p2] + points [p3] + points [p4]) / 4;
					
					// The negative x scale flips the bar, and the extra 4 widens it beyond the
					// p3-p4 span.
					Vector3 stop_pos_scale = new Vector3 (-Vector3.Magnitude (points [p3] - points [p4]) - 4, 1, Vector3.Magnitude (points [p1] - points [p3]));
					
					display_target_station.transform.position = points [p1];
					display_target_station.transform.LookAt (points [p3]);
					display_target_station.transform.localScale = stop_pos_scale;
					
					Vector3 stop_pos = points [p1] + Vector3.Normalize (points [p3] - points [p4]) * 2;
					display_target_station.transform.position = stop_pos;
					
					path_of_target_highlight_helper.gameObject.SetActive (false);
				} else {
					
					int p1 = stations [station-1] [(path-1) * 2];
					int p2 = stations [station-1] [(path-1) * 2 + 1];
					
					Vector3 y_axis_add = Vector3.zero;  
					
					if (station_usage [station - 1] == 1) { //если маршрут в депо, то сдвигаем линию чуток вверх, чтобы покрыть возможное отличие текущего положения колесных пар от желаемого
						y_axis_add.y = 0.2f;
					}
					
					float length = Vector3.Magnitude (points [p2] - points [p1]);
					station_length = length;
					
					//2015.10.13
					if (ctrl.targets [target_number].check_free_part) {
						//например start = 25, end = 32 (оба в процентах)
						if (end >= 99.9f) {
							find_free_station_position (points [p2], points [p1], length, start, end, target_number);
						} else {
							find_free_station_position (points [p1], points [p2], length, start, end, target_number);
						}
					}
					// Read unconditionally, so start_checked and end_checked must hold values even
					// when check_free_part is false.
					start = ctrl.targets [target_number].start_checked;
					end = ctrl.targets [target_number].end_checked;
					
					// Example: length 200, start 25, end 60: the bar runs from 50 to 120 units
					// from p1 and is 70 long.
					Vector3 target_start = points [p1] + Vector3.Normalize (points [p2] - points [p1]) * length * start * 0.01f; 
					Vector3 target_end = points [p2] - Vector3.Normalize (points [p2] - points [p1]) * length * (100 - end)  * 0.01f; 
					
					target_pos_for_signal_arrow = (target_start + target_end) / 2;
					
					Vector3 dir = Vector3.Normalize (Vector3.Cross (points [p2] - points [p1], Vector3.up));
					
					Vector3 scale = new Vector3 (length * (end - start) * 0.01f, 1, 6);
					
					display_target_station.transform.position = target_start - dir * 3 + y_axis_add;
					display_target_station.transform.LookAt (target_start + dir + y_axis_add);
					display_target_station.transform.localScale = scale;
					
					highlight_target_path (target_number, false);
					displaydirection (ctrl.targets [target_number].direction != 0, target_number);
				}
				// One frame passes after placement before the fade in starts.
				yield return null;
				
				fade = 0;
				while (fade < FadeTime) {
					fade += Time.deltaTime;
					signalline.opacity = fade; 
					yield return null;
				}
				signalline.opacity = 1;
				break;
				
			case 2:
				
				signalarrow.Set_Wagons_to_Display(target_number);
				highlight_target_path(target_number, true);
				target_wagons_indicator_full.Set_wagons_indicator_full(target_number,0);
				displaydirection (ctrl.targets [target_number].direction != 0, target_number); 
				
				yield return null;
				
				fade = 0;
				while (fade < FadeTime) {
					fade += Time.deltaTime;
					signalarrow.opacity = fade; 
					yield return null;
				}
				signalarrow.opacity = 1;
				break;
				
			case 10:
				highlight_target_path_hide ();
				
				target_pos_for_signal_arrow = braker.BR.pos_for_target;
				sorting_hill_arrow.Set_Pos();
				target_wagons_indicator_full.Set_wagons_indicator_full(target_number,1);

				fade = 0;
				while (fade < FadeTime) {
					fade += Time.deltaTime;
					sorting_hill_arrow.Set_Opacity(fade);
					yield return null;
				}
				sorting_hill_arrow.Set_Opacity(1);
				break;
				
			case 11:
				highlight_target_path_hide ();
				
				if (ctrl.targets [target_number].station == -1) {
					int firstNotClear = Snowdrifts.SD.GetFirstSnowdriftNotClear(-1, -1);
					if(firstNotClear != -1) 
						target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(firstNotClear);
					else
						target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(0);
					
					Snowdrifts.SD.SetDriftsToSelected(-1, -1);
				} else {
					int firstNotClear = Snowdrifts.SD.GetFirstSnowdriftNotClear(ctrl.targets[target_number].station, ctrl.targets[target_number].path);
					if(firstNotClear != -1) 
						target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(firstNotClear);
					else
						target_pos_for_signal_arrow = Snowdrifts.SD.GetSnowdriftPosition(ctrl.targets [target_number].station);

					Snowdrifts.SD.SetDriftsToSelected(ctrl.targets[target_number].station, ctrl.targets[target_number].path);
				}				
				break;
				
			case 12:
				highlight_target_path_hide ();
				
				target_pos_for_signal_arrow = TrackDamage.TD.GetTrackDamagePos(ctrl.targets [target_number].station); 
				break;
				
			case 14:
				highlight_target_path_hide ();
				
				target_pos_for_signal_arrow = TrackRoughness.TR.GetRoughnessPosition(ctrl.targets [target_number].station); 
				break;
				
			case 16:
				highlight_target_path_hide ();
				
				int firstNotClearRail = RailDirtGenerator.RDG.GetFirstRailDirtNotClear();
				if(firstNotClearRail != -1)
					target_pos_for_signal_arrow = RailDirtGenerator.RDG.GetRailDirtPosition(firstNotClearRail); 
				else
					target_pos_for_signal_arrow = RailDirtGenerator.RDG.GetRailDirtPosition(0);

				RailDirtGenerator.RDG.SetDriftsToSelected(); 				
				break;
				
			// Types 13 and 15 show nothing but still become last_type.
			case 13:
				break;

			case 15:
				break;

			}

			last_type = type;
			last_station = station;
			last_path = path;
			target_number_cur++;
		}
		
		target_number_cur = -1;
		target_number_last_added = -1;
		displaytarget_by_num_running = false;
	}
	
	private void displaydirection(bool show, int target) {
		if(show) {
			Vector3 p1, p2;
			Vector3 scale = new Vector3 (0.6f, 1, 1);
			Vector2 textureScale = new Vector2(1,1);
			int i = -1, j = -1;
			if(ctrl.targets[target].type == 2) {
				int pn;
				// For type 2 the station and path come from the point under the last wagon. Types
				// other than 1 and 2 hide the indicator.
				get_point_station_and_path(ctrl.targets [target].wagons_tc [ctrl.targets [target].wagons_tc.Length - 1].ftcur.cur, 3, out i, out j, out pn);
			}
										
			if(ctrl.targets[target].type == 1) {
				i = ctrl.targets [target].station - 1;
				j = ctrl.targets [target].path - 1;
				if (stations [i].Length == 2) {
					j = 0;
				}
			}

			if(i == -1) {
				display_target_direction.SetActive(false);
				return;
			}
			
			p1 = points[stations [i][j*2]];
			p2 = points[stations [i][j*2+1]];
			if (ctrl.targets [target].direction < 0) {
				p1 = points[stations [i][j*2+1]];
				p2 = points[stations [i][j*2]];
			}
			// The indicator is drawn at fixed height 4. Example: a 50-unit path gives scale.z = 5
			// and 10 texture repeats.
			p1.y = 4f;
			p2.y = p1.y;
			scale.z = Vector3.Magnitude (p1 - p2) * 0.1f;
			textureScale.y = Mathf.Floor (scale.z * 2);
			display_target_direction.transform.position = (p1 + p2) * 0.5f;
			display_target_direction.transform.forward = p2 - p1;
			display_target_direction.transform.localScale = scale;
			display_target_direction_rend.material.mainTextureScale = textureScale;						
			// Directions 1 and -1 use the forward color; any other nonzero value uses the backward
			// color.
			if(Mathf.Abs(ctrl.targets[target].direction) == 1) {
				display_target_direction_rend.material.SetColor("_Color", direction_forward_color);
			}
			else {
				display_target_direction_rend.material.SetColor("_Color", direction_backward_color);
			}

			display_target_direction.SetActive(true);
		} else {
			display_target_direction.SetActive(false);
		}
	}

	/// <summary>
	/// Unlike the queue coroutine, this takes start and end as given, skips the point reordering
	/// and free-space search, and fades out only types 0, 1 and 2.
	/// </summary>
	public IEnumerator displaytarget (int type, int station, int path, float start, float end, GameObject train_to_display, float FadeTime) {
		if (type == 2 && signalline.opacity == 1 && type == last_type && station == last_station && path == last_path) {
			yield break;
		}

		float fade = FadeTime;
		switch (last_type) {
		
		case 0:
		case 1:
			while (fade>0) {
				fade -= Time.deltaTime;
				signalline.opacity = fade;
				yield return null;
			}
			signalline.opacity = 0;
			break;
		
		case 2:
			while (fade > 0) {
				fade -= Time.deltaTime;
				signalarrow.opacity = fade;
				yield return null;
			}
			signalarrow.opacity = 0;
			break;
		}

		switch (type) {
			
		case 0:
		case 1:
			
			//если у станции только 2 пути, то 3 потока из депо не может быть, поезда едут только в один путь в противоположенных направлениях
			//а значит, если встретился набор путей (1,2,3), то 3 пути вычеркивается по причине принудительного оставления туда поезда
			//получается, если путей 113 и что попросил игрок path=3, то 3 -> 1
			if (stations [station - 1].Length == 2) {
				path = 1;
			}

			if (path == -1) {				// автоматическое включение маршрута по направлению сортировочной горки
		
				int p1 = stations [station-1] [0];
				int p2 = stations [station-1] [stations [station-1].Length - 1];
				int p3 = stations [station-1] [1];
				int p4 = stations [station-1] [stations [station-1].Length - 2];

				target_pos_for_signal_arrow = (points [p1] + points [p2] + points [p3] + points [p4]) / 4;
				
				Vector3 stop_pos_scale = new Vector3 (-Vector3.Magnitude (points [p3] - points [p4]) - 4, 1, Vector3.Magnitude (points [p1] - points [p3]));
				
				display_target_station.transform.position = points [p1];
				display_target_station.transform.LookAt (points [p3]);
				display_target_station.transform.localScale = stop_pos_scale;
				
				Vector3 stop_pos = points [p1] + Vector3.Normalize (points [p3] - points [p4]) * 2;
				display_target_station.transform.position = stop_pos;
			} else {
			
				int p1 = stations [station-1] [(path-1) * 2];
				int p2 = stations [station-1] [(path-1) * 2 + 1];
				float length = Vector3.Magnitude (points [p2] - points [p1]);
				Vector3 target_start = points [p1] + Vector3.Normalize (points [p2] - points [p1]) * length * start * 0.01f; 
				Vector3 target_end = points [p2] - Vector3.Normalize (points [p2] - points [p1]) * length * (100 - end)  * 0.01f; 

				target_pos_for_signal_arrow = (target_start + target_end) / 2;
				
				Vector3 dir = Vector3.Normalize (Vector3.Cross (points [p2] - points [p1], Vector3.up));

				Vector3 scale = new Vector3 (length * (end - start) * 0.01f , 1, 6);
				
				display_target_station.transform.position = target_start - dir * 3;
				display_target_station.transform.LookAt (target_start + dir);
				display_target_station.transform.localScale = scale;
			}
			yield return null;
				
			fade = 0;
			while (fade < FadeTime) {
				fade += Time.deltaTime;
				signalline.opacity = fade; 
				yield return null;
			}
			signalline.opacity = 1;
			break;

		case 2:
			signalarrow.Set_Train_to_Display(train_to_display);
			yield return null;

			fade = 0;
			while (fade < FadeTime) {
				fade += Time.deltaTime;
				signalarrow.opacity = fade; 
				yield return null;
			}
			signalarrow.opacity = 1;
			break;
		
		
		}


		last_type = type;
		last_station = station;
		last_path = path;
	
	}
		
	public int station_num_by_point(int cur, out int path_num) {
		path_num = station_path_number[cur][0];
		return station_number[cur][0]; 	
	}
	

	public int find_far_station_point() {
		for(int i = 0; i < stationPoints.Length; i++) {
			// Returns the first station point farther than 2500 from the train, or 0 when none is,
			// which cannot be told apart from point 0.
			if (Vector3.Distance (train.pos, points [stationPoints [i]]) > 2500) {
				return stationPoints [i];
			}
		}
		return 0;
	}

	//used when validating track - 
	//lookin for the station starting with current point, finding normal to station point of the track
	//as a result of this function, we can figure out if a train is moving from a depot and 
	//if it is, where to
	// example:
	// Station1:
	//00000000000000000000
	//11111111111111111110
	//11111111111111111110
	//11111111111111111110
	//11111111111111111110
	//00000000000000000000
	//station_side of track’s point({110, 111, 112, 113}) of Station1 == 1 (BORDER)
	//from track’s point of Station1(110 or 111 or 112 or 113) it is necessary to return the points, which are not belonging to Station1
	//based on this information, it is possible to say, which Station_path (row in station) a train in a depot is in.
	public void station_init(int max_steps, int cur, int increment, int reversed_int, out int out_station, out int out_path, out int out_station_side, out int out_station_type) {
		int temp_cur = cur;
		int temp_increment = increment;

		out_station_side = 0;
		out_station = -1;
		out_path = -1;
		out_station_type = -1;
		// The loop does not stop at a match, so the last matching border point within max_steps+1
		// steps wins, the farthest one as the comment below asks.
		for (int i = 0; i <= max_steps; i++) {

			get_next_point (cur, increment, out cur, out increment); //get the next point of the track and it's increment (+1 or -1)

			//целевое значение - параметры track-точки, которая является НАИБОЛЕЕ дальней от current track-точки и является граничной точкой
			//чтобы нормаль head и tail wagon к ней была противоположной, нужно, чтобы её direction == increment,
			//например, станция:
			//0000
			//1111
			//1111
			//1111
			//1111
			//0000
			//current_track-точка == 11; если мы будем идти к следующей track-точке по increment (index+1), то станция найдена не будет,
			//потому что нам известна только станция, а не её нормаль (с какой стороны она находится), а для head и tail wagon
			//вычислять это положение в ней это лишняя работа, а накладывать их нормаль - строить их на сторону страны, а не
			//на сторону перпендикуляра станции. Аналогично с increment (index-1)
			if (station_border [cur] == -increment) {
				// The side sign is negated in this pass and not in the reverse pass, since the
				// walk direction is opposite.
				out_station_side = -station_side [cur] [0] * increment * reversed_int;
				out_station = station_number [cur] [0];
				out_path = station_path_number [cur] [0];
				out_station_type = station_type [cur] [0];
			}
		}

		//if station is not found in the depot - begin the search in the second direction in increment
		cur = temp_cur;
		increment = -temp_increment;
		// The reverse walk starts again from the original point and runs only if nothing was
		// found.
		if (out_station == -1) {
			for (int i = 0; i <= max_steps; i++) {
			
				get_next_point (cur, increment, out cur, out increment);
				if (station_border [cur] == -increment) {
					out_station_side = station_side [cur] [0] * increment * reversed_int;
					out_station = station_number [cur] [0];
					out_path = station_path_number [cur] [0];
					out_station_type = station_type [cur] [0];
				}
			}
		}
	}

	//2015.10.09
	public bool check_train_is_near_right_station (int station, int path) {
		if (station == train.station_number_cur) { //check if station is the same
			// A path of -1 matches any path of the current station.
			if (path == train.station_path_number_cur || path == -1) {
				return true;
			} else {
				return false;
			}
		} else {
			return false;
		}
	}

	//2015.10.07 target в данный момент находится на станции= 'Ремонт' или 'Депо'?
	public bool check_target_in_depot(int target_number) {
		if (target_number < 0)
			return false;

		// station is 1-based; out-of-range stations count as not in a depot.
		if (ctrl.targets [target_number].station < 1 || ctrl.targets [target_number].station > station_usage.Length)
			return false;

		if (station_usage [ctrl.targets [target_number].station - 1] == 1) {
			return true;
		}
		return false;
	}

}
