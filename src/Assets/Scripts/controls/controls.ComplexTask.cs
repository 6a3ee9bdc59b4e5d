/*
 * Builds a random multi-step shunting task as a coroutine. It picks a free train standing on a
 * station and gathers neighbouring free trains into one cut of wagons. It then finds a distant
 * destination that pathanalizer.FindPath can reach and splits the cut over free lines at that
 * station and at stations along the route. Results go into targets: pickup targets first, then one
 * drop target per chosen line, with the remaining slots reset. Many failures restart the coroutine
 * with tryCount + 1, keeping freetrain_temp when the caller preset it.
 * generate_random_task_running stays set across restarts and is cleared on final failure or
 * success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;

public partial class controls : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// tryCount counts restarts of the chain. checkDirection matters only when the train's path
	/// allows both directions: 0 picks the head or tail side at random, 1 takes the tail side and
	/// hands -1 to the next attempt, and -1 takes the head side and hands 1 on. Retries therefore
	/// alternate between the two ends of the same train.
	/// </summary>
	public IEnumerator generate_random_complex_task(int tryCount, int checkDirection)
	{
		// Restarts run while the flag is already true, so the busy indicator starts once per whole
		// generation chain, not once per attempt.
		if (!generate_random_task_running)
		{
			StartCoroutine(ShowBusyIndicator());
		}
		generate_random_task_running = true;

		// Several restart points below call again without checking the count. This guard ends the
		// chain once the count passes 15, shows the failure message and releases the running flag.
		if (tryCount > 15)
		{
			freetrain_temp = null;
			if (minimap_enabled)
			{
				minimap(false);
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5);

			pathanalizer.displaytarget_by_num_queue(-1);
			generate_random_task_running = false;
			yield break;
		}

		// Only the first attempt points the signal arrow back at the player's train, stops the
		// periodic target check and clears the displayed target. Later attempts skip this work.
		if (tryCount == 0)
		{
			signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
			StopCoroutine("Check_Target_Pereodicaly");
			check_target_pereodicaly_running = false;

			pathanalizer.displaytarget_by_num_queue(-1);
			yield return null;
		}

		// Restores the default colour of the wagons highlighted by the previous task's first
		// pickup target before a new cut is chosen.
		if (targets[1].wagons_tc_full != null)
            {
			for(int w1 = 0; w1 < targets[1].wagons_tc_full.Length; w1++)
                {
				targets[1].wagons_tc[w1].set_free_to_defaultcolor();
			}
		}

		bool selected_freetrain = false;
		bool preselected_freetrain = false;

		// A caller may preset freetrain_temp to force the starting train. The random choice below
		// is then skipped, and most restarts keep that train instead of nulling it.
		if (freetrain_temp != null)
		{
			selected_freetrain = true;
			preselected_freetrain = true;
		}

		// Reseeds Unity's global generator from the current millisecond, so the seed is one of
		// only 1000 values (0 to 999).
		UnityEngine.Random.InitState(DateTime.Now.Millisecond);

		int trainsCount = -1;
		int stationnum = -1;
		int pathnum = -1;
		int movement_direction_int = 0;
		int c = 0;
		int access_parameter = 0;
		int curstation = 0;
		int curpath = 0;
		int available_direction = 0;
		int number_of_freetrains_to_move = 0;
		int number_of_paths_selected = 0;
		int wagonCount = 0;
		int iterstation = 0;
		int iterpath = 0;
		bool task_not_generated = true;
		bool station_not_found = true;
		// length accumulates the player's train plus every gathered free train. Free-line totals
		// are compared against this sum. wagonCount counts only the free trains' wagons.
		float length = 0;
		Vector3 pos;
		Vector3 station_direction;
		List<Free_Station_Path> free_station_path = null;
		System.Collections.Generic.List<FreeTrain> freetrains = new System.Collections.Generic.List<FreeTrain>();
		TrainCollisionMain[] wagons_tc = null;
		List<int> path_selected_indexes = new List<int>();
		bool[] path_is_selected = new bool[0];
		int[] wagons_count_by_station = new int[0];
		float[] wagons_length_by_station = new float[0];

		int cyclecount = 0;
		// Draws trains at random until one is named FreeTrain, is active, and stands on a point
		// matching the player's traction. An electric train needs electricity of at least 0.5
		// there; a non-electric one rejects points of electricity type 3. Each draw yields one
		// frame, and the search gives up after 500 draws.
		while (!selected_freetrain)
		{
			cyclecount++;
			if (cyclecount > 500)
			{
				freetrain_temp = null;
				if (minimap_enabled)
				{
					minimap(false);
				}
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута						

				pathanalizer.displaytarget_by_num_queue(-1);
				generate_random_task_running = false;
				yield break;
			}
			trainsCount = UnityEngine.Random.Range(0, trains.Length - 1);
			if (trains[trainsCount].name.Contains("FreeTrain") || selected_freetrain)
			{
				freetrain_temp = trains[trainsCount].GetComponent<FreeTrain>();
				if (!freetrain_temp.isActiveAndEnabled)
				{
					yield return null;
					continue;
				}
				if (train.is_electric)
				{
					if (pathanalizer.get_current_point_electricity(freetrain_temp.cur, train.electricity_type) < 0.5)
					{
						yield return null;
						continue;
					}
				}
				else if (pathanalizer.get_current_point_electricity_type(freetrain_temp.cur) == 3)
				{
					yield return null;
					continue;
				}
				selected_freetrain = true;
			}
			yield return null;
		}

		// The chosen train must stand on a station path. If curstation comes back as -1, the
		// attempt fails with the message and is not retried.
		pathanalizer.get_point_station_and_path(freetrain_temp.cur, 3, out curstation, out curpath, out available_direction);

		if (curstation == -1)
		{
			freetrain_temp = null;

			if (minimap_enabled)
			{
				minimap(false);
			}
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - фриз выбрал на перегоне						
			pathanalizer.displaytarget_by_num_queue(-1);
			generate_random_task_running = false;
			yield break;
		}

		yield return null;
		// length starts with the player's train, so later free-length checks leave room for the
		// locomotive as well as the cut.
		length = train.length;

		// station_direction is the side of the cut on which more free trains are looked for. The
		// head side is the vector from wagon_pos_2 to wagon_pos of the first wagon. The tail side
		// runs from wagon_pos to wagon_pos_2 of the last wagon.
		if (available_direction == 0)
		{
			if (checkDirection == 0)
			{
				if (UnityEngine.Random.value > 0.5)
				{
					station_direction = Vector3.Normalize(freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1] - freetrain_temp.wagon_pos[freetrain_temp.Real_wagon_count - 1]);
					checkDirection = -1;
				}
				else 
				{
					station_direction = Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]);
					checkDirection = 1;
				}
			}
			else if (checkDirection == 1)
            {
				station_direction = Vector3.Normalize(freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1] - freetrain_temp.wagon_pos[freetrain_temp.Real_wagon_count - 1]);
				checkDirection = -1;
			}
            else
            {
				station_direction = Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]);
				checkDirection = 1;
			}
		}
		else
		{
			// When the path allows only one direction, the train's increment selects the side.
			// With available_direction 1, increment 1 gives the head side; with any other value,
			// increment -1 does.
			if (available_direction == 1)
			{
				station_direction = freetrain_temp.increment == 1 ? 
					Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]) 
					: Vector3.Normalize(freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1] - freetrain_temp.wagon_pos[freetrain_temp.Real_wagon_count - 1]);
			}
			else
			{
				station_direction = freetrain_temp.increment == -1 ? 
					Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]) 
					: Vector3.Normalize(freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1] - freetrain_temp.wagon_pos[freetrain_temp.Real_wagon_count - 1]);
			}
		}

		wagonCount = freetrain_temp.Real_wagon_count;
		// Starts the scan at the end of the train that faces station_direction. The first wagon's
		// front is used when the head side lies within about 18 degrees (cosine 0.95) of that
		// direction; otherwise the last wagon's far point is used.
		pos = Vector3.Dot(Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]), station_direction) > 0.95f ? freetrain_temp.wagon_pos[0] : freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1];
		FreeTrain freetrainahead;
		// Walks forward along the same path, collecting up to 9 free trains. Each step moves pos
		// to whichever end of the found train lies farther from the current pos, so the next
		// search starts beyond that train.
		while (pathanalizer.is_freetrain_ahead_on_station(pos, station_direction, curstation, curpath, out freetrainahead)
			&& freetrains.Count < 9)
		{
			freetrains.Add(freetrainahead);
			length += freetrainahead.calculate_train_length();
			pos = Vector3.SqrMagnitude(pos - freetrainahead.wagon_pos[0]) > Vector3.SqrMagnitude(pos - freetrainahead.wagon_pos_2[freetrainahead.Real_wagon_count - 1]) ? freetrainahead.wagon_pos[0] : freetrainahead.wagon_pos_2[freetrainahead.Real_wagon_count - 1];
			wagonCount += freetrainahead.Real_wagon_count;
			yield return null;
		}
		// Reversing puts the farthest train first, and the selected train is appended last. Later
		// steps rely on freetrains[Count - 1] being the selected train as the route's start point.
		if (freetrains.Count > 0)
		{
			freetrains.Reverse();
			freetrains.Add(freetrain_temp);
			length += freetrain_temp.calculate_train_length();

			// The cut may hold at most Max_wagon_count minus the player's wagons. Trains are
			// dropped from the far end until it fits. Example: max 60 with a 10-wagon locomotive
			// gives a cap of 50; trains of 20, 20 and 15 make 55, so dropping the first 20 gives
			// 35 and number_of_freetrains_to_move becomes 1.
			if (freetrains.Count > 0 && wagonCount > DataSettings.DS.Max_wagon_count - train.Real_wagon_count)
			{
				while (wagonCount > DataSettings.DS.Max_wagon_count - train.Real_wagon_count)
				{
					wagonCount -= freetrains[number_of_freetrains_to_move].Real_wagon_count;
					length -= freetrains[number_of_freetrains_to_move].calculate_train_length();
					number_of_freetrains_to_move++;
					if (number_of_freetrains_to_move > 200)
					{
						if (minimap_enabled)
						{
							minimap(false);
						}
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - невозможно переместить часть фриза						

						pathanalizer.displaytarget_by_num_queue(-1);
						generate_random_task_running = false;
					}
				}
			}
		}
		else
		{
			freetrains.Add(freetrain_temp);

			length += freetrain_temp.calculate_train_length();
			// With nothing ahead, the selected train stays first and the scan goes the other way,
			// starting from the end facing away from station_direction. Each further train is
			// taken only with a 70 percent chance, up to 10 trains in all. The scan stops at a
			// train that would reach the cap or is not named FreeTrain.
			pos = Vector3.Dot(Vector3.Normalize(freetrain_temp.wagon_pos[0] - freetrain_temp.wagon_pos_2[0]), station_direction) < -0.95f ? freetrain_temp.wagon_pos[0] : freetrain_temp.wagon_pos_2[freetrain_temp.Real_wagon_count - 1];
			while (pathanalizer.is_freetrain_ahead_on_station(pos, -station_direction, curstation, curpath, out freetrainahead)
				&& freetrains.Count < 10
				&& UnityEngine.Random.value > 0.3f)
			{
				if (wagonCount + freetrainahead.Real_wagon_count >= DataSettings.DS.Max_wagon_count - train.Real_wagon_count || !freetrainahead.name.Contains("FreeTrain"))
					break;
				freetrains.Add(freetrainahead);
				length += freetrainahead.calculate_train_length();
				pos = Vector3.SqrMagnitude(pos - freetrainahead.wagon_pos[0]) > Vector3.SqrMagnitude(pos - freetrainahead.wagon_pos_2[freetrainahead.Real_wagon_count - 1]) ? freetrainahead.wagon_pos[0] : freetrainahead.wagon_pos_2[freetrainahead.Real_wagon_count - 1];
				wagonCount += freetrainahead.Real_wagon_count;
				yield return null;
			}
		}

		yield return null;

		// Any train that had to be dropped for the cap rejects the whole cut. The list itself was
		// never trimmed, so the attempt restarts instead of continuing with it.
		if (number_of_freetrains_to_move > 0)
		{
			if (!preselected_freetrain)
			{
				freetrain_temp = null;
			}
			if (tryCount < 15)
			{
				StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
			}
			else
			{
				if (minimap_enabled)
				{
					minimap(false);
				}
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - невозможно переместить часть фриза						

				pathanalizer.displaytarget_by_num_queue(-1);
				generate_random_task_running = false;
			}

			yield break;
		}
		yield return null;
		/////добор
		if (wagonCount < DataSettings.DS.Max_wagon_count - train.Real_wagon_count)
		{
			station_direction = -station_direction;
			bool[] path_is_checked = new bool[pathanalizer.stations[curstation].Length / 2];
			path_is_checked[curpath] = true;
			int i = 0;
			iterstation = curstation;
			while (i < 10)
			{
				i++;
				iterpath = UnityEngine.Random.Range(0, pathanalizer.stations[iterstation].Length / 2);
				if (!path_is_checked[iterpath])
				{
					if (Mathf.Abs(pathanalizer.station_border[pathanalizer.stations[iterstation][iterpath * 2]]) == 1 ||
						Mathf.Abs(pathanalizer.station_border[pathanalizer.stations[iterstation][iterpath * 2 + 1]]) == 1)
					{
						path_is_checked[iterpath] = true;
						pos = Vector3.zero;
						FreeTrain freetrainahead2;
						while (pathanalizer.is_freetrain_ahead_on_station(pos, station_direction, iterstation, iterpath, out freetrainahead2)
							&& UnityEngine.Random.value > 0.3f)
						{
							if (wagonCount + freetrainahead2.Real_wagon_count >= DataSettings.DS.Max_wagon_count - train.Real_wagon_count || !freetrainahead2.name.Contains("FreeTrain"))
								break;
							freetrains.Add(freetrainahead2);
							length += freetrainahead2.calculate_train_length();
							pos = Vector3.Dot(Vector3.Normalize(freetrainahead2.wagon_pos[0] - freetrainahead2.wagon_pos_2[0]), station_direction) > 0.95f ? freetrainahead2.wagon_pos[0] : freetrainahead2.wagon_pos_2[freetrainahead2.Real_wagon_count - 1];
							wagonCount += freetrainahead2.Real_wagon_count;
							yield return null;
						}
					}
				}
				// After 10 random picks on the starting station, the search moves to a nearby
				// parallel station and gets 10 more picks. The switch is made only while
				// iterstation still equals curstation, and it stops when no parallel station
				// exists.
				if (i == 10 && iterstation == curstation && wagonCount < DataSettings.DS.Max_wagon_count - train.Real_wagon_count)
				{
					yield return null;
					iterstation = pathanalizer.find_near_parallel_station(curstation, station_direction, 3);
					if (iterstation == -1)
						break;
					i = 0;
					path_is_checked = new bool[pathanalizer.stations[iterstation].Length / 2];
				}
				yield return null;
			}
			// Restores station_direction, because the wagon ordering and target directions below
			// depend on its original sign.
			station_direction = -station_direction;
		}
		// A cut under 15 wagons is rejected unless the train was preset by the caller. A preset
		// train continues with any number of wagons.
		if (wagonCount < 15 && !preselected_freetrain)
		{
			freetrain_temp = null;
			if (tryCount < 15)
			{
				StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
			}
			else
			{
				if (minimap_enabled)
				{
					minimap(false);
				}
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - мало поездов в прокладке маршрута						

				pathanalizer.displaytarget_by_num_queue(-1);
				generate_random_task_running = false;
			}

			yield break;
		}
		// movement_direction_int is 1 when station_direction runs from the selected train's path
		// end 2p toward end 2p + 1, within about 18 degrees, and -1 otherwise. FindPath receives
		// this as the departure direction.
		pathanalizer.get_point_station_and_path(freetrains[freetrains.Count - 1].cur, 3, out curstation, out curpath, out available_direction);
		movement_direction_int = Vector3.Dot(station_direction, Vector3.Normalize(pathanalizer.points[pathanalizer.stations[curstation][curpath * 2 + 1]] - pathanalizer.points[pathanalizer.stations[curstation][curpath * 2]])) > 0.95 ? 1 : -1;
		yield return null;

		// Destination search. Up to 30 random station and path picks are tried, and rejected picks
		// fall through and pick again. Success sets both loop flags false; passing 30 picks
		// restarts or fails the chain.
		while (task_not_generated)
		{
			iterstation = 0;
			station_not_found = true;
			while (station_not_found)
			{
				iterstation++;
				if (iterstation > 30)
				{
					if (tryCount < 15)
					{
						if (!preselected_freetrain)
						{
							freetrain_temp = null;
						}
						StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
					}
					else
					{
						freetrain_temp = null;
						if (minimap_enabled)
						{
							minimap(false);
						}
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - нет займа для путей	

						pathanalizer.displaytarget_by_num_queue(-1);
						generate_random_task_running = false;
					}

					yield break;
				}
				// The first end of the path is used unless its station_border is -10, in which
				// case the second end is used. point is the neighbour of that end, stepping +1 or
				// -1, and becomes FindPath's target.
				stationnum = UnityEngine.Random.Range(0, pathanalizer.stations.Length); // Take random station and check accesible rail lines
				pathnum = UnityEngine.Random.Range(0, pathanalizer.stations[stationnum].Length / 2);
				int t = pathanalizer.stations[stationnum][pathnum * 2];
				int point = pathanalizer.get_next_point(t, 1);
				if (pathanalizer.station_border[t] == -10)
				{
					t = pathanalizer.stations[stationnum][pathnum * 2 + 1];
					point = pathanalizer.get_next_point(t, -1);
				}
				if (train.is_electric)
				{
					if (pathanalizer.get_current_point_electricity(t, train.electricity_type) < 0.5)
					{
						yield return null;
						continue;
					}
				}
				else
					if (pathanalizer.get_current_point_electricity_type(t) == 3)
				{
					yield return null;
					continue;
				}

				// A destination must have an end whose station_border has magnitude 1,
				// station_type 3 at that end, and station_usage 0. It must also be at least 6000
				// units from the cut's first train.
				if (Mathf.Abs(pathanalizer.station_border[t]) == 1)
				{
					if (pathanalizer.station_type[t][0] == 3 && pathanalizer.station_usage[stationnum] == 0)
					{
						if (Vector3.Distance(freetrains[0].pos, pathanalizer.points[t]) < 6000) // исключаем ближние к фризу точки
						{
							yield return null;
							continue;
						}
						else if (!pathanalizer.check_path_is_free_between_two_points_and_return_params(false, Mathf.Min(length, 200), train.length, 100, stationnum, pathnum, out c, out access_parameter))
						{
							yield return null;
							continue;
						}
						else
						{
							// routeGenerationState is reset to 0 and set by FindPath. While it
							// reads 1 after a real-time second, the search is started again; the
							// code then waits until it reaches at least 2. State 2 skips to
							// another destination, state 3 means route holds a result, and any
							// other value also falls through to a new pick.
							routeGenerationState = 0;
							do
							{
								StartCoroutine(pathanalizer.FindPath(freetrains[freetrains.Count - 1].cur, point, -1, 0, Vector3.zero, length, movement_direction_int, 0, null, 7, 3, 2000, 1500, -movement_direction_int, train.electricity_type));
								yield return delay_1sec_realtime;
							} while (routeGenerationState == 1);
							while (routeGenerationState < 2)
							{
								yield return delay_1sec_realtime;
							}

							if (routeGenerationState == 2)
							{
								yield return null;
							}
							else if (routeGenerationState == 3)
							{
								iterpath = 0;
								List<Station_On_Path> stations_on_path = new List<Station_On_Path>();
								// Walks route points, skipping two at each end. Forward points
								// that lie on a station other than the destination are collected
								// when both ends of that station are more than 2000 units from the
								// cut's first train. iterpath counts direction changes seen on
								// forward points.
								for (int f = 2; f < route.point.Length - 2; f++)
								{
									if (route.forward_direction[f])
									{
										int station = pathanalizer.find_station_by_route_point(route.point[f], out int point1, out int point2);
										if (station != -1 && station != stationnum && Vector3.Distance(pathanalizer.points[point1], freetrains[0].pos) > 2000 && Vector3.Distance(pathanalizer.points[point2], freetrains[0].pos) > 2000)
										{
											stations_on_path.Add(new Station_On_Path(station, point1, point2));
										}
										if (route.change_direction[f])
										{
											iterpath++;
										}
									}
								}
								yield return null;

								// Reversed so that intermediate stations nearest the destination
								// come first.
								stations_on_path.Reverse();
								
								yield return null;
								free_station_path = new List<Free_Station_Path>();
								float free_length_full = 0;
								// dir is the direction of the route's last step into the
								// destination.
								Vector3 dir = Vector3.Normalize(pathanalizer.points[route.point[route.point.Length - 1]] - pathanalizer.points[route.point[route.point.Length - 2]]);
								int number_of_free_lines_at_last_station = 0;

								bool station_has_short_exit = pathanalizer.check_station_has_short_exit(stationnum, pathnum, 5);
								yield return null;

								// When the route ends on a -10 border or the station has a short
								// exit, only the target path is checked, with dir reversed.
								// Otherwise every path of the destination is checked, with dir
								// flipped if an odd number of direction changes occurred.
								// Destination lines are added first, so indexes 0 up to
								// number_of_free_lines_at_last_station - 1 are destination lines.
								if (pathanalizer.station_border[route.point[route.point.Length - 1]] == -10 || station_has_short_exit)
								{
									dir = -dir;
									if (pathanalizer.check_path_is_free_between_two_points_and_return_and_free_length(dir, stationnum, pathnum, route.point[route.point.Length - 1], route.point[route.point.Length - 2], out int start, out int end, out float free_length, out float ignored_length_big_signals, out bool contains_empty_signal, out int signal_count))
									{
										free_station_path.Add(new Free_Station_Path(stationnum, pathnum, start, end, free_length, ignored_length_big_signals, contains_empty_signal, true, true, signal_count));
										free_length_full += free_length;
										number_of_free_lines_at_last_station++;
									}
								}
								else
								{
									if (iterpath % 2 == 1)
									{
										dir = -dir;
									}
									for (int t7 = 0; t7 < pathanalizer.stations[stationnum].Length / 2; t7++)
									{
										if (pathanalizer.check_path_is_free_between_two_points_and_return_and_free_length(dir, stationnum, t7, route.point[route.point.Length - 1], route.point[route.point.Length - 2], out int start, out int end, out float freelength, out float ignoredlength, out bool fully_free, out int signal_count))
										{
											free_station_path.Add(new Free_Station_Path(stationnum, t7, start, end, freelength, ignoredlength, fully_free, false, true, signal_count));
											free_length_full += freelength;
											number_of_free_lines_at_last_station++;
										}
										yield return null;
									}
								}
								yield return null;
								if (number_of_free_lines_at_last_station == 0)
								{
									if (!preselected_freetrain)
									{
										freetrain_temp = null;
									}
									StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
									yield break;
								}
								// At intermediate stations, only paths running within about 18
								// degrees of the station's entry direction are checked for free
								// space.
								for (int f5 = 0; f5 < stations_on_path.Count; f5++)
								{
									dir = Vector3.Normalize(pathanalizer.points[stations_on_path[f5].station_point_2] - pathanalizer.points[stations_on_path[f5].station_point_1]);
									for (int t7 = 0; t7 < pathanalizer.stations[stations_on_path[f5].station_number].Length / 2; t7++)
									{
										int pnt1 = pathanalizer.stations[stations_on_path[f5].station_number][t7 * 2];
										int pnt2 = pathanalizer.stations[stations_on_path[f5].station_number][t7 * 2 + 1];
										Vector3 dir2 = Vector3.Normalize(pathanalizer.points[pnt2] - pathanalizer.points[pnt1]);
										if (Vector3.Dot(dir, dir2) > 0.95) // в том же направлении
										{
											if (pathanalizer.check_path_is_free_between_two_points_and_return_and_free_length(dir, stations_on_path[f5].station_number, t7, stations_on_path[f5].station_point_2, stations_on_path[f5].station_point_1, out int start, out int end, out float free_length, out float ignored_length_big_signals, out bool contains_empty_signal, out int signal_count))
											{
												free_station_path.Add(new Free_Station_Path(stations_on_path[f5].station_number, t7, start, end, free_length, ignored_length_big_signals, contains_empty_signal, false, false, signal_count));
												free_length_full += free_length;
											}
										}
										yield return null;
									}
								}

								// Too little free space for the train plus cut plus a 50-unit
								// margin rejects this destination. The search then picks another
								// station rather than restarting.
								if (free_length_full < length + 50)
								{
									yield return null;
								}
								else
								{
									// Flattens the cut into one wagon array, train by train in
									// list order. A train whose facing (pos minus pos_for_reverse)
									// agrees with station_direction keeps its wagon order;
									// otherwise its wagons are reversed, so the whole array runs
									// one way.
									wagons_tc = new TrainCollisionMain[wagonCount];
									c = 0;
									for (int f11 = 0; f11 < freetrains.Count; f11++)
									{
										if (Vector3.Dot(Vector3.Normalize(freetrains[f11].pos - freetrains[f11].pos_for_reverse), station_direction) > 0.95f)
										{
											for (int f22 = 0; f22 < freetrains[f11].Real_wagon_count; f22++)
											{
												wagons_tc[c] = freetrains[f11].wagon_tc[f22];
												c++;
											}
										}
										else
										{
											for (int f22 = 0; f22 < freetrains[f11].Real_wagon_count; f22++)
											{
												wagons_tc[c] = freetrains[f11].wagon_tc[freetrains[f11].Real_wagon_count - f22 - 1];
												c++;
											}
										}
									}

									float free_length_selected = 0;
									number_of_paths_selected = 1;
									float maximum_length_from_selected = 0;
									path_is_selected = new bool[free_station_path.Count];
									path_selected_indexes = new List<int>();
									// The first line chosen is always a destination line: index 0
									// when there is one, otherwise a random one among the
									// destination lines at the front of the list.
									if (number_of_free_lines_at_last_station == 1)
									{
										path_selected_indexes.Add(0);
										path_is_selected[0] = true;
										free_length_selected += free_station_path[0].free_length;
										maximum_length_from_selected = free_station_path[0].free_length;
									}
									else
									{
										c = UnityEngine.Random.Range(0, number_of_free_lines_at_last_station);
										path_selected_indexes.Add(c);
										path_is_selected[c] = true;
										free_length_selected += free_station_path[c].free_length;
										maximum_length_from_selected = free_station_path[c].free_length;
									}

									int placementCount = 0;
									bool wagons_are_placed_at_stations = false;
									// Up to 30 placement attempts, each with up to 50 sweeps. A
									// sweep takes every unselected line with a 30 percent chance,
									// while fewer than 10 lines are selected and either fewer than
									// wagonCount / 4 lines are chosen or length is still short.
									// Needed length is length + 50 + 10 per line; for example, 400
									// with 3 lines needs 480.
									while (!wagons_are_placed_at_stations)
									{
										int subPlacementCount = 0;
										placementCount++;
										if (placementCount > 30)
										{
											if (!preselected_freetrain)
											{
												freetrain_temp = null;
											}
											StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
											yield break;
										}
										do
										{
											subPlacementCount++;
											if (subPlacementCount > 50)
											{
												if (!preselected_freetrain)
												{
													freetrain_temp = null;
												}
												StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
												yield break;
											}
											
											for (int f3 = 0; f3 < path_is_selected.Length; f3++)
											{
												if (!path_is_selected[f3] && number_of_paths_selected < 10)
												{
													if (number_of_paths_selected < wagonCount /4 || free_length_selected < length + 50 + number_of_paths_selected * 10)
													{
														if (UnityEngine.Random.value > 0.7f)
														{
															// path_selected_indexes is the order wagons are
															// dropped in. A candidate with a lower index than
															// the last pick, at a different station, is inserted
															// earlier when two or more lines are picked. It goes
															// in second place if it shares the first line's
															// station; otherwise it goes next to a line of its
															// own station, or between neighbours whose indexes
															// bracket it.
															if (f3 < path_selected_indexes[path_selected_indexes.Count - 1] 
																&& free_station_path[f3].station != free_station_path[path_selected_indexes[path_selected_indexes.Count - 1]].station
																&& path_selected_indexes.Count > 1)
															{
																if (free_station_path[f3].station == free_station_path[path_selected_indexes[0]].station)
																{
																	path_selected_indexes.Insert(1, f3);
																}
																else
																{
																	for (int f7 = path_selected_indexes.Count - 1; f7 > 0; f7--)
																	{
																		if (free_station_path[f3].station == free_station_path[path_selected_indexes[f7]].station
																			|| (f3 < path_selected_indexes[f7] && f3 > path_selected_indexes[f7 - 1]))
																		{
																			path_selected_indexes.Insert(f7, f3);
																			break;
																		}
																	}
																}
															}
															else
															{
																path_selected_indexes.Add(f3);
															}
															path_is_selected[f3] = true;
															number_of_paths_selected++;
															free_length_selected += free_station_path[f3].free_length;
															if (free_station_path[f3].free_length > maximum_length_from_selected)
															{
																maximum_length_from_selected = free_station_path[f3].free_length;
															}
														}
													}
												}
											}
											yield return null;
										}
										while (free_length_selected < length + 50 + number_of_paths_selected * 10 && number_of_paths_selected < 10);	


										if (free_length_selected < length + 50 + number_of_paths_selected * 10)
										{
											if (!preselected_freetrain)
											{
												freetrain_temp = null;
											}
											StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
											yield break;
										}
										
										// Splits wagons in proportion to free length, rounded
										// down. Lines of 300 and 200 with 7 wagons give 4.2 and
										// 2.8, which round to 4 and 2. The one missing wagon goes
										// to the first line, giving 5 and 2.
										wagons_count_by_station = new int[number_of_paths_selected];
										wagons_length_by_station = new float[number_of_paths_selected];
										int sum = 0;
										for (int i = 0; i < number_of_paths_selected; i++)
										{
											wagons_count_by_station[i] = (int)((float)free_station_path[path_selected_indexes[i]].free_length / free_length_selected * wagonCount);
											sum += wagons_count_by_station[i];
										}
										yield return null;
										if (wagonCount != sum)
										{
											wagons_count_by_station[0] += wagonCount - sum;
											// If the first share is still zero or below, one wagon
											// is taken from each later share holding more than one
											// and given to the first.
											if (wagons_count_by_station[0] <= 0)
											{
												int sum2 = 0;
												for (int i = 1; i < wagons_count_by_station.Length; i++)
												{
													if (wagons_count_by_station[i] > 1)
													{
														sum2++;
														wagons_count_by_station[i]--;
													}
												}
												wagons_count_by_station[0] += sum2;
											}
										}
										yield return null;
										// Random smoothing of each neighbouring pair moves 0 up to
										// a third of the larger share from the larger toward the
										// other. For example, 12 and 3 move 0 to 3 wagons.
										// Random.Range with an int maximum of 0 moves nothing.
										for (int f3 = 0; f3 < wagons_count_by_station.Length - 1; f3 += 1)
										{
											sum = Mathf.Max(wagons_count_by_station[f3], wagons_count_by_station[f3 + 1]) / 3;
											sum = UnityEngine.Random.Range(0, sum);
											if (wagons_count_by_station[f3 + 1] > wagons_count_by_station[f3])
											{
												wagons_count_by_station[f3] += sum;
												wagons_count_by_station[f3 + 1] -= sum;
											}
											else
											{
												wagons_count_by_station[f3] -= sum;
												wagons_count_by_station[f3 + 1] += sum;
											}
										}
										yield return null;

										// Validates the split. Every share must be positive. The
										// boundary between share f3 and the next lies at sum +
										// wagons_count_by_station[f3] in wagons_tc. While the
										// wagons on both sides are not train_brakeable and share
										// train_id_current, the boundary moves forward, so such a
										// coupled pair is never separated.
										wagons_are_placed_at_stations = true;
										sum = 0;
										for (int f3 = 0; f3 < wagons_count_by_station.Length - 1; f3 += 1)
										{
											if (wagons_count_by_station[f3] <= 0 || wagons_count_by_station[f3 + 1] <= 0)
											{ 
												wagons_are_placed_at_stations = false;
												break;
											}
											while (!wagons_tc[wagons_count_by_station[f3] + sum].train_brakeable && 
												(wagons_tc[wagons_count_by_station[f3] - 1 + sum].train_brakeable == false && 
												wagons_tc[wagons_count_by_station[f3] + sum].train_id_current == wagons_tc[wagons_count_by_station[f3] - 1 + sum].train_id_current))
											{
												wagons_count_by_station[f3]++;
												wagons_count_by_station[f3 + 1]--;
												if (wagons_count_by_station[f3 + 1] <= 0)
												{
													break;
												}
											}
											yield return null;
											// If moving the boundary forward emptied the next
											// share, it moves back one and then backward past the
											// coupled wagons. Emptying the first share this way
											// fails the attempt, and the outer loop tries again
											// with further lines and a fresh split.
											if 	(wagons_count_by_station[f3 + 1] <= 0)
											{ 
												wagons_count_by_station[f3]--;
												wagons_count_by_station[f3 + 1]++;
												while (!wagons_tc[wagons_count_by_station[f3] + sum].train_brakeable && 
													(wagons_tc[wagons_count_by_station[f3] - 1 + sum].train_brakeable == false && 
													wagons_tc[wagons_count_by_station[f3] + sum].train_id_current == wagons_tc[wagons_count_by_station[f3] - 1 + sum].train_id_current))
													{
													wagons_count_by_station[f3]--;
													wagons_count_by_station[f3 + 1]++;
													if (wagons_count_by_station[f3] <= 0)
													{
														wagons_are_placed_at_stations = false;
														break;
													}
												}
											}
											if (wagons_are_placed_at_stations)
											{
												sum += wagons_count_by_station[f3];
											} else
                                            {
												break;
                                            }
											yield return null;
										}

										// Each share, taken as the running range mf to mt of
										// wagons_tc, must fit its line according to
										// check_wagons_length. Shares of 5 and 3 give ranges 0 to
										// 5 and 5 to 8. The measured wagon length of each share is
										// kept for the target end positions.
										if (wagons_are_placed_at_stations)
										{
											yield return null;
											int mf = 0, mt = wagons_count_by_station[0];
											for (int f3 = 0; f3 < number_of_paths_selected; f3++)
											{
												if (f3 > 0)
												{
													mf += wagons_count_by_station[f3 - 1];
													mt = mf + wagons_count_by_station[f3];
												}
												if (!check_wagons_length(wagons_tc, free_station_path[path_selected_indexes[f3]].free_length, mf, mt, out wagons_length_by_station[f3]))
												{
													wagons_are_placed_at_stations = false;
													break;
												}
											}
										}
									} /////end deep check for free lines and wagons fit
									task_not_generated = false;
									station_not_found = false;
								}
							}
							else
							{
								yield return null;
							}
						}
					}
					else
					{
						yield return null;
					}
				}
				else
				{
					yield return null;
				}
			}
			yield return null;
		}
		yield return null;

		// A task with fewer than three targets in all, pickups plus drops, is thrown away and
		// retried.
		if (freetrains.Count + number_of_paths_selected < 3)
		{
			if (!preselected_freetrain)
			{
				freetrain_temp = null;
			}
			StartCoroutine(generate_random_complex_task(tryCount + 1, checkDirection));
			yield break;
		}

		// Kept so the previous target's reserved path can be released once the new task is in
		// place.
		var reserved_target = currentTarget >= 0 ? targets[currentTarget] : null;
		string target_string = "";
		wagonCount = 0;
		trainsCount = freetrains.Count;

		// Trains may have been removed during the many yields, so a disabled one aborts the task.
		for (int t5 = 0; t5 < trainsCount; t5++)
		{
			if (!freetrains[t5].enabled)
			{
				freetrain_temp = null;

				if (minimap_enabled)
				{
					minimap(false);
				}
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - фриз пропал со сцены						

				pathanalizer.displaytarget_by_num_queue(-1);
				generate_random_task_running = false;
				yield break;
			}
		}
		yield return null;
		iterstation = 0;
		// One pickup target (type 2) per gathered train, in list order, in slots from 1. Slot k
		// lists every wagon of trains 0 to k as a prefix of wagons_tc, together with their
		// distinct ft names. Its direction is -2 times the train's path direction, or 0 off a
		// station.
		while (iterstation < trainsCount)
		{
			wagonCount += freetrains[iterstation].Real_wagon_count;
			for (int k = 0; k < freetrains[iterstation].Real_wagon_count; k++)
			{
				if (!target_string.Contains(freetrains[iterstation].wagon_tc[k].ft.name))
				{
					target_string += freetrains[iterstation].wagon_tc[k].ft.name + " ";
				}
			}

			yield return null;

			pathanalizer.get_point_station_and_path(freetrains[iterstation].cur, 3, out curstation, out curpath, out available_direction);
			if (curstation != -1)
			{
				movement_direction_int = Vector3.Dot(station_direction, Vector3.Normalize(pathanalizer.points[pathanalizer.stations[curstation][curpath * 2 + 1]] - pathanalizer.points[pathanalizer.stations[curstation][curpath * 2]])) > 0.95 ? 1 : -1;
			}
			else
			{
				movement_direction_int = 0;
			}
			targets[iterstation + 1] = new Targets(2, -1, -1, 0, 100, null, target_string, -100, -100, -100, 0, false, -movement_direction_int * 2);
			targets[iterstation + 1].wagons_tc = new TrainCollisionMain[wagonCount];
			Array.Copy(wagons_tc, targets[iterstation + 1].wagons_tc, wagonCount);
			targets[iterstation + 1].wagons_tc_full = targets[iterstation + 1].wagons_tc;

			yield return null;

			iterstation++;
		}

		// All four arrays are reversed together. Drops then start from the far end of the cut, and
		// each share still matches its own wagons and length.
		System.Array.Reverse(wagons_length_by_station);
		System.Array.Reverse(wagons_count_by_station);
		System.Array.Reverse(wagons_tc);
		path_selected_indexes.Reverse();

		yield return null;
		int prevStation = -1;

		wagonCount = 0;
		iterstation = 0;
		while (iterstation < number_of_paths_selected)
		{
			target_string = "";
			for (int k = wagonCount; k < wagonCount + wagons_count_by_station[iterstation]; k++)
			{
				if (!target_string.Contains(wagons_tc[k].ft.name))
				{
					target_string += wagons_tc[k].ft.name + " ";
				}
			}
			yield return null;
			c = path_selected_indexes[iterstation];

			// Direction is chosen by successive overrides, and later ones win. The default is -2.
			// Terminal lines get 0; non-terminal lines at the destination get their direction. A
			// fully free line at a new station gets minus half its direction, and a terminal
			// destination line gets 0 again.
			movement_direction_int = -2;
			movement_direction_int = free_station_path[c].terminal_station ? 0 : movement_direction_int;
			movement_direction_int = !free_station_path[c].terminal_station && free_station_path[c].last_station ? free_station_path[c].direction : movement_direction_int;
			movement_direction_int = (free_station_path[c].fully_free && free_station_path[c].station != prevStation) ? -free_station_path[c].direction / 2 : movement_direction_int;
			movement_direction_int = free_station_path[c].terminal_station && free_station_path[c].last_station ? 0 : movement_direction_int;

			prevStation = free_station_path[c].station;
			int target_end;
			// The stop position is a percentage along the line: start + (wagon length + 8) / line
			// length × 100 + 2, clamped to the line's end. The last drop adds the player's train
			// length. Start 10, 120 units of wagons and a 600-unit line give 10 + 21.33 + 2, which
			// becomes 33.
			if (iterstation == number_of_paths_selected - 1)
			{
				target_end = (int)Mathf.Clamp(free_station_path[c].start + ((wagons_length_by_station[iterstation] + 8 + train.length) / free_station_path[c].length * 100) + 2, 0, free_station_path[c].end);
			}
			else
			{
				target_end = (int)Mathf.Clamp(free_station_path[c].start + ((wagons_length_by_station[iterstation] + 8) / free_station_path[c].length * 100) + 2, 0, free_station_path[c].end);
			}

			// One drop target (type 1) per chosen line follows the pickups, with station and path
			// stored one-based. wagons_tc is this share only. wagons_tc_full is this share plus
			// every share still to be dropped after it.
			targets[iterstation + 1 + trainsCount] = new Targets(1, free_station_path[c].station + 1, free_station_path[c].path + 1, free_station_path[c].start, target_end, null, target_string, -100, -100, -100, 0, false, movement_direction_int);
			targets[iterstation + 1 + trainsCount].wagons_tc = new TrainCollisionMain[wagons_count_by_station[iterstation]];
			Array.Copy(wagons_tc, wagonCount, targets[iterstation + 1 + trainsCount].wagons_tc, 0, targets[iterstation + 1 + trainsCount].wagons_tc.Length);
			yield return null;
			targets[iterstation + 1 + trainsCount].wagons_tc_full = new TrainCollisionMain[wagons_tc.Length - wagonCount];
			Array.Copy(wagons_tc, wagonCount, targets[iterstation + 1 + trainsCount].wagons_tc_full, 0, targets[iterstation + 1 + trainsCount].wagons_tc_full.Length);

			wagonCount += wagons_count_by_station[iterstation];

			yield return null;
			iterstation++;
		}

		// Resets the unused target slots to type -100 with "none", so no stale targets from an
		// earlier task remain.
		for (int m = 1 + trainsCount + number_of_paths_selected; m < freehunt_target_slots_last_index; m++)
		{
			targets[m] = new Targets(-100, -1, -1, 0, 100, null, "none");
		}

		yield return null;

		// Final check that every gathered train still exists. On loss, every target slot from 1 is
		// reset after a delay and the task fails.
		for (int ga = 0; ga < trainsCount; ga++)
		{
			if (!freetrains[ga].enabled)
			{
				pathanalizer.displaytarget_by_num_queue(-1);

				if (minimap_enabled)
				{
					minimap(false);
				}
				freetrain_temp = null;
				yield return delay;

				for (int m = 1; m < freehunt_target_slots_last_index; m++)
				{
					targets[m] = new Targets(-100, -1, -1, 0, 100, null, "none");
				}

				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_not_generated"], 1, 5); //сделать комплексное задание - не смог выбрать поезд для прокладки маршрута - фриз пропал со сцены						
				generate_random_task_running = false;
				yield break;
			}
		}
		yield return null;
		// Releases the path reserved for the previous task's target, read before the slots were
		// overwritten.
		if (target_path_reserved && reserved_target != null)
		{
			pathanalizer.dereserve_station_path(reserved_target.station, reserved_target.path, last_train_id);
			target_path_reserved = false;
		}

		// Activates the new task at slot 1 and shows it. The route is drawn on the map, with a
		// wait of one real-time second per check until drawing finishes.
		StopCoroutine("Check_Target_Pereodicaly");
		check_target_pereodicaly_running = false;
		currentTarget = 1;
		pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget, 1);

		set_target_to_freetrain();
		yield return null;
		StartCoroutine(pathanalizer.set_route_on_map(route));
		while (pathanalizer.set_route_on_map_running)
		{
			yield return delay_1sec_realtime;
		}
		yield return null;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["task_is_generated"] + " (" + LocalDictionary.dictionary["wagons_in_task"] + " - " + wagonCount.ToString() + ")", 0, 5); //сделать комплексное задание - успешная генерация

		camMinimap.SetMinZoom();
		yield return null;
		freetrain_temp = null;

		// The found route is handed over to routeComplexTask and route is cleared.
		routeComplexTask = route;
		route = null;

		// Stopping by name before starting by name keeps a single accident-check coroutine
		// running.
		StopCoroutine("Check_Target_Pereodicaly_For_Accident");
		StartCoroutine("Check_Target_Pereodicaly_For_Accident");
		generate_random_task_running = false;
	}
}
