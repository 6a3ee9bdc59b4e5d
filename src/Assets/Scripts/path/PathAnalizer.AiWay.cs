using System;
using UnityEngine;


public partial class PathAnalizer : MonoBehaviour
{
	/// <summary>
	/// Picks the exit at next_semaphore_point_by_route_num, sets the switches so that exit is
	/// reached, and returns its block point, with next_semaphore set to that exit's semaphore. Exit
	/// j is reached with switches 0 to j-1 in state 1 and switch j in state 0. The last exit has no
	/// switch of its own, since a semaphore has one switch fewer than exits. With 3 exits and route
	/// index 2, switches 0 and 1 go to state 1 and block point [2] is returned.
	/// </summary>
	public int set_switch_to_free_way_and_find_next_block_point_go_by_route(int cur, int increment, int train_id, out int next_semaphore, out bool next_semaphore_point_found, int next_semaphore_point_by_route, int next_semaphore_point_by_route_num, bool allowChangeStationLine)
	{
		int a = 0; //Route point counter
		int s = 0;

		next_semaphore_point_found = false;

		// Only increment 1 reads the next arrays; any other value reads the prev arrays.
		if (increment == 1)
		{			
			//For cases, when its example scene AI and its goes by cookietrail
			if (next_semaphore_point_by_route_num >= semaphore_next[semaphore[cur]].Length)
			{
				next_semaphore_point_found = false;
				// A route index past the last exit falls back to exit 0 without touching any
				// switch, and the found flag stays false.
				s = semaphore_next_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_next[semaphore[cur]][0];
				return s;
			}

			//Proof, that next route point is found
			next_semaphore_point_found = semaphore_next[semaphore[cur]][next_semaphore_point_by_route_num] == next_semaphore_point_by_route;

			// Go nearest route, if there is no more ways
			if (semaphore_next[semaphore[cur]].Length == 1)
			{
				// With a single exit there is no switch to set.
				s = semaphore_next_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_next[semaphore[cur]][0];
				return s;
			}

			// if target point from route is directly after the switch - set switch state to "0"
			a = next_semaphore_point_by_route_num;

			// Only switch 0 is set here; switches further along keep their state.
			if (a == 0)
			{
				switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
				s = semaphore_next_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_next[semaphore[cur]][0];
				return s;
			}

			//if station is in middle of 3 line switchboard
			if (allowChangeStationLine && switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 7 && semaphore_switches_next[semaphore[cur]].Length > 1)
			{
				// A point counts as busy when checkoccupation_and_reservation returns true, as in
				// the AI method below. When the route's exit is busy, the first station point that
				// is not busy is taken instead.
				if (checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][a], train_id))
				{
					int iterator = -1;
					for (int i = 0; i < switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length; i++)
					{
						int station_point = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][i];
						if (!checkoccupation_and_reservation(station_point, train_id))
						{
							iterator = i;
							break;
						}
					}

					// Every station point is busy, so exit 0 is kept instead of the busy route
					// exit.
					if (iterator == -1)
					{
						switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
						s = semaphore_next_block_point[semaphore[cur]][0];
						next_semaphore = semaphore_next[semaphore[cur]][0];
						return s;
					}
					else
					{
						// iterator indexes switch_station_points; adding the start index turns it
						// into an exit index for the loops below, so the sum must stay below the
						// exit count.
						iterator += switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0];
						a = iterator;
					}
				}
			}
			


			//All switches that were in order not to cross way of train, with ignore of required route - should be set to other diverging direction
			for (int i = 0; i < a; i++)
			{
				switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
			}


			//target point from route is diverging after switch, so that state should be "0"
			if (semaphore_switches_next[semaphore[cur]].Length > a)
			{
				// The last exit has no switch of its own, so nothing is set to state 0 for it.
				switch_switch_to_state(semaphore_switches_next[semaphore[cur]][a], 0, train_id);
			}

			//Variant, if target point was before all switches
			s = semaphore_next_block_point[semaphore[cur]][a];
			next_semaphore = semaphore_next[semaphore[cur]][a];
			return s;
		}

		else
		{
			//For cases, when its example scene AI and its goes by cookietrail
			if (next_semaphore_point_by_route_num >= semaphore_prev[semaphore[cur]].Length)
			{
				// Mirrors the increment 1 branch on the prev arrays, without the station-line
				// change.
				next_semaphore_point_found = false;
				s = semaphore_prev_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_prev[semaphore[cur]][0];
				return s;
			}

			//Proof, that next route point is found
			next_semaphore_point_found = semaphore_prev[semaphore[cur]][next_semaphore_point_by_route_num] == next_semaphore_point_by_route;

			// Go nearest route, if there is no more ways
			if (semaphore_prev[semaphore[cur]].Length == 1)
			{
				s = semaphore_prev_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_prev[semaphore[cur]][0];
				return s;
			}

			// if target point from route is directly after the switch - set switch state to "0"
			a = next_semaphore_point_by_route_num;

			if (a == 0)
			{
				switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
				s = semaphore_prev_block_point[semaphore[cur]][0];
				next_semaphore = semaphore_prev[semaphore[cur]][0];
				return s;
			}

			//All switches that were in order not to cross way of train, with ignore of required route - should be set to other diverging direction
			for (int j = 0; j < a; j++)
			{
				switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][j], 1, train_id);
			}


			//target point from route is diverging after switch, so that state should be "0"
			if (semaphore_switches_prev[semaphore[cur]].Length > a)
			{
				switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][a], 0, train_id);
			}

			//Variant, if target point was before all switches
			s = semaphore_prev_block_point[semaphore[cur]][a];
			next_semaphore = semaphore_prev[semaphore[cur]][a];
			return s;
		}
	}




	//AI logic
	public int set_switch_to_free_way_and_find_next_block_point(int cur, int increment, int train_id, bool is_electric, bool reversing, out int next_semaphore, float max_speed, out bool need_to_skip_train_behind)
	{
		// AI choice of the block point after cur. When the block ahead is free, the exit is picked
		// by switch type, randomness and occupancy, and the switches are set to match. When the
		// block is busy, the exit the current switch states already lead to is returned.
		// next_semaphore always belongs to the returned exit.
		int a = 0;
		int s = 0;
		int s2 = 0;
		int s3 = 0;

		need_to_skip_train_behind = false;

		// Only s is used below: its block decides whether switches may be changed.
		get_next_point(cur, increment, out s, out s2);

		//Checking, if at least one path inside block is reserved or taken
		for (int i = 0; i < block_paths[points_block[s]].Length; i++)
		{
			// -1 in paths means free; any other value is a train on that path.
			if (paths[block_paths[points_block[s]][i]] > -1)
			{
				s3 = 1;
				break;
			}
			else
			{
				// Only another train's reservation counts; this train's own reservation keeps the
				// block usable.
				if (paths_reserve[block_paths[points_block[s]][i]] != train_id && paths_reserve[block_paths[points_block[s]][i]] != -1)
				{
					s3 = 1;
					break;
				}
			}
		}


		// Any increment other than 1 takes the prev branch.
		if (increment == 1)
		{
			//There is a switch to off way & block is free and reserved for me
			if (semaphore_next[semaphore[cur]].Length > 1 && s3 == 0)
			{
				//If given switch is facing like we want - do not change it's state!!
				if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
				{
					if (is_electric)
					{
						//winter switch means last switches
						//uprising switch means 3 line swiches with two crossing ways 
						if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3)
						{
							//winter switch always off state - both tracks are available from behind it
							switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
							// Type 3 with an electric train: state 0 and exit 0, with no occupancy
							// check.
							s = semaphore_next_block_point[semaphore[cur]][0];
							next_semaphore = semaphore_next[semaphore[cur]][0];
							return s;
						}
						else if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 4)
						{
							//Uprising switch always "on" state because both tracks are available only from side of two crossing ways
							switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
							// Type 4: state 1 leads to exit 1, and only the first switch is set.
							s = semaphore_next_block_point[semaphore[cur]][1];
							next_semaphore = semaphore_next[semaphore[cur]][1];
							return s;
						}
					}
					else
					{
						// For a non-electric train, Random.value > 0.35 sends about 65% of calls
						// to exit 1; the rest fall through to the checks below.
						if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3)
						{
							//winter switch means last switches
							//uprising switch means 3 line swiches with two crossing ways 
							if (UnityEngine.Random.value > 0.35f)
							{
								//Set to parkway
								switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
								s = semaphore_next_block_point[semaphore[cur]][1];
								next_semaphore = semaphore_next[semaphore[cur]][1];
								return s;
							}
						}
					}



					bool ok = false;
					// ok ends true only when every exit from index 1 on is busy; the first free
					// side exit stops the loop with ok false.
					if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1)
					{
						//Trying to select available point, checking only first, middle and last points (or first and last points) from route
						for (int i = 1; i < semaphore_next_block_point[semaphore[cur]].Length; i++)
						{
							//Choosing is interrupted, if point is already taken or reserved by somebody else
							if (!checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][i], train_id))
							{
								ok = false;
								break;
							}
							else
							{
								ok = true;
							}
						}

						// All side exits are busy, so exit 0 is taken and they are left alone.
						if (ok)
						{
							switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
							s = semaphore_next_block_point[semaphore[cur]][0];
							next_semaphore = semaphore_next[semaphore[cur]][0];
							return s;
						}
						else
						{
							//Check, that trains behind us have higher max speed than ours and block passage on given track
							if (controls.CTRL.realistic_mode_value && trainCheckerEnabled && max_speed < 120.0f)
							{
								// Assigned here because the station-border test below reads the
								// semaphore after it.
								next_semaphore = semaphore_next[semaphore[cur]][0];

								bool shouldPerformTrainSkipping = true;

								// No skipping when the next semaphore, or the first one after it,
								// is a station border.
								if (station_border[next_semaphore] == 1 || station_border[semaphore_next[semaphore[next_semaphore]][0]] == 1)
								{
									shouldPerformTrainSkipping = false;
								}

								if (shouldPerformTrainSkipping)
								{
									// -100 means no station number; it is passed on when exit 1 is
									// not a station border.
									int skipStationNumber = -100;
									if (station_border[semaphore_next[semaphore[cur]][1]] == 1)
									{
										skipStationNumber = station_number[semaphore_next[semaphore[cur]][1]][0];
									}

									// The speed passed is 15 above ours: for a train limited to
									// 100 it is 115.
									need_to_skip_train_behind = check_train_behind_has_higher_speed(cur, train_id, 4, max_speed + 15, skipStationNumber);


									// With no station, skipping is dropped when the switch's next
									// path is both occupied and reserved by other trains.
									if (skipStationNumber == -100 && need_to_skip_train_behind == true)
									{
										int nextPath = switch_next_path[semaphore_switches_next[semaphore[cur]][0]];
										if (nextPath != -1 && paths[nextPath] > -1 && paths_reserve[nextPath] > -1 && paths[nextPath] != train_id && paths_reserve[nextPath] != train_id)
										{
											need_to_skip_train_behind = false;
										}
									}

									if (need_to_skip_train_behind)
									{
										for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
										{
											a = j;
											s = semaphore_next_block_point[semaphore[cur]][j];
											next_semaphore = semaphore_next[semaphore[cur]][j];
											if (checkoccupation_and_reservation(s, train_id))
											{
												switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
											}
											else
											{
												// Switch 0 is type 1 inside this branch, so this
												// only tests j == 0: exit 0 is passed over even when
												// free.
												if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 && j == 0)
												{
													switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
													continue;
												}

												switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 0, train_id);
												return s;
											}
										}
										// After the loop a is the last switch index, so a + 1 is
										// the last exit; it is returned without an occupancy
										// check.
										s = semaphore_next_block_point[semaphore[cur]][a + 1];
										next_semaphore = semaphore_next[semaphore[cur]][a + 1];
										return s;
									}
								}
							}
						}
					}

					//This code should run occasionally. On trains depots "1" position is lower probability than "0"
					if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 2 && UnityEngine.Random.value > 0.5f)
					{
						switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
						next_semaphore = semaphore_next[semaphore[cur]][1];
						s = semaphore_next_block_point[semaphore[cur]][1];
						return s;
					}


					//Trying to select point by default order
					for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
					{
						a = i;
						s = semaphore_next_block_point[semaphore[cur]][i];
						next_semaphore = semaphore_next[semaphore[cur]][i];
						// A busy exit gets its switch set to state 1 to move on to the next exit;
						// the first free one gets state 0 and is returned.
						if (checkoccupation_and_reservation(s, train_id))
						{
							switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
						}
						else
						{
							switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);
							return s;
						}
					}

					//All next_block_point[] alternatives are taken or reserved by some one. Let's block the way
					s = semaphore_next_block_point[semaphore[cur]][a + 1];
					next_semaphore = semaphore_next[semaphore[cur]][a + 1];
					return s;
				}



				//If given switch is facing in different direction as we go -set to off position!!
				else
				{
					// A switch facing the other way always gets state 0, and exit 0 is taken.
					switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
					s = semaphore_next_block_point[semaphore[cur]][0];
					next_semaphore = semaphore_next[semaphore[cur]][0];
					return s;
				}
			}


			//Exit with "0" index in case AI has no switches to modify
			a = 0;

			//Used if given semaphore is not a switch, or additional ways are broken - returns current index as closest possible way
			if (semaphore_next[semaphore[cur]].Length > 1)
			{
				// Counts the leading switches already in state 1 to find where the current
				// settings lead: states 1,1,0 give exit 2, and all 1 give the last exit.
				for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
				{
					if (switch_state[semaphore_switches_next[semaphore[cur]][i]] != 1)
					{
						break;
					}
					a++;
				}
			}

			//Using first-available point in next block - all next switches should be okay, as i hope so :D
			s = semaphore_next_block_point[semaphore[cur]][a];
			next_semaphore = semaphore_next[semaphore[cur]][a];
			return s;
		}
		else
		{
			//There is a switch to off way & block is free and reserved for me
			if (reversing)
			{

				//First process case, when there is more, than 1 alternative
				//This part means: From train parkway train came - all later switches should be set to "other" direction
				if (semaphore_prev[semaphore[cur]].Length > 1 && s3 == 0)
				{
					//If given switch is facing like we want - do not change it's state!!
					if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
					{
						// Reversing mirrors the forward logic on the prev arrays, without the
						// random and type 1 paths.
						if (is_electric)
						{
							//Important!! Train depot moving "to" is preinstalled earlier! So that code does not work here at all

							if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3)
							{
								//winter switch always off state - both tracks are available from behind it
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
								s = semaphore_prev_block_point[semaphore[cur]][0];
								next_semaphore = semaphore_prev[semaphore[cur]][0];
								return s;
							}
							else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4)
							{
								//Uprising switch always "on" state because both tracks are available only from side of two crossing ways
								//Because when train comes to train depot - that swtich's state can not be changed, because somebody can protest this move attempt
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
								s = semaphore_prev_block_point[semaphore[cur]][1];
								next_semaphore = semaphore_prev[semaphore[cur]][1];
								return s;
							}
						}

						//Trying to select point by default order
						for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
						{
							a = i;
							s = semaphore_prev_block_point[semaphore[cur]][i];
							next_semaphore = semaphore_prev[semaphore[cur]][i];

							if (checkoccupation_and_reservation(s, train_id))
							{
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
							}
							else
							{
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);
								return s;
							}
						}

						//All next_block_point[] alternatives are taken or reserved by some one. Let's block the way
						s = semaphore_prev_block_point[semaphore[cur]][a + 1];
						next_semaphore = semaphore_prev[semaphore[cur]][a + 1];
						return s;
					}

					//If given switch is facing in different direction as we go -set to off position!!
					else
					{
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
						s = semaphore_prev_block_point[semaphore[cur]][0];
						next_semaphore = semaphore_prev[semaphore[cur]][0];
						return s;
					}
				}


				a = 0;

				//For one point
				if (semaphore_prev[semaphore[cur]].Length > 1)
				{
					// Same count of leading state-1 switches as the forward branch.
					for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
					{
						if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] != 1)
						{
							break;
						}
						a++;
					}
				}

				//Using first-available point in next block - all next swithces should be okay, as i hope so :D
				s = semaphore_prev_block_point[semaphore[cur]][a];
				next_semaphore = semaphore_prev[semaphore[cur]][a];
				return s;
			}

			//AI goes by timetable, so it should modify point preferably for other ways

			//Not last point
			if (semaphore_prev[semaphore[cur]].Length > 1)
			{
				//Winter switch handling
				if (is_electric)
				{
					//Important!! This requires special moving setting (moving to such point not possible)
					if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3)
					{
						//winter switch always off state - both tracks are available from behind it
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
						// Without reversing, electric type 3 and 4 switches are handled before the
						// direction test, so they apply to switches facing either way.
						s = semaphore_prev_block_point[semaphore[cur]][0];
						next_semaphore = semaphore_prev[semaphore[cur]][0];
						return s;
					}
					else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4)
					{
						//Uprising switch always "on" state because both tracks are available only from side of two crossing ways
						//Because when train comes to train depot - that swtich's state can not be changed, because somebody can protest this move attempt
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
						s = semaphore_prev_block_point[semaphore[cur]][1];
						next_semaphore = semaphore_prev[semaphore[cur]][1];
						return s;
					}
				}

				//Normal switch handling
				if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
				{

					//Trying to select available point, checking only second or last point point from route
					if (semaphore_switches_prev[semaphore[cur]].Length > 1)
					{
						//Trying to select point by default order
						for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
						{
							a = i;
							s = semaphore_prev_block_point[semaphore[cur]][i];
							next_semaphore = semaphore_prev[semaphore[cur]][i];

							if (checkoccupation_and_reservation(s, train_id))
							{
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
							}
							else
							{
								switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);
								return s;
							}
						}

						//All next_block_point[] alternatives are taken or reserved by some one. Let's block the way
						s = semaphore_prev_block_point[semaphore[cur]][a + 1];
						next_semaphore = semaphore_prev[semaphore[cur]][a + 1];
						return s;
					}

					//One point
					int sema_test = switch_next[semaphore_switches_prev[semaphore[cur]][0], 1];
					int next_switch_test = is_switch[sema_test];
					bool occupied = checkoccupation_and_reservation(sema_test, train_id);
					bool use_other_point = false;
					for (int i = 0; i < 3; i++)
					{
						if (occupied)
							break;

						if (switch_in_same_direction[next_switch_test])
						{
							sema_test = switch_next[next_switch_test, 0];
							next_switch_test = is_switch[sema_test];
							occupied = checkoccupation_and_reservation(sema_test, train_id);

						}
						else
						{
							// A switch facing the other way in the chain sends the train to exit
							// 1.
							use_other_point = true;
							break;
						}
					}

					if (use_other_point)
					{
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
						s = semaphore_prev_block_point[semaphore[cur]][1];
						next_semaphore = semaphore_prev[semaphore[cur]][1];
					}
					else
					{
						// A busy point in the chain, or three hops without one, keeps exit 0.
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
						s = semaphore_prev_block_point[semaphore[cur]][0];
						next_semaphore = semaphore_prev[semaphore[cur]][0];
					}

					return s;
					

					
				}
				else
				{

					// With no next path (-1), the code falls through to the default exit 0 below
					// without setting the switch.
					if (switch_next_path[semaphore_switches_prev[semaphore[cur]][0]] != -1)
					{
						//Should choose another point, there is somebody taken or reserved
						if (paths[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1 || paths_reserve[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1)
						{

							// Any value above -1 counts as busy here, including this train's own.
							switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
							s = semaphore_prev_block_point[semaphore[cur]][0];
							next_semaphore = semaphore_prev[semaphore[cur]][0];
						}
						else
						{
							switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
							s = semaphore_prev_block_point[semaphore[cur]][1];
							next_semaphore = semaphore_prev[semaphore[cur]][1];
						}

						return s;
					}
				}
			}

			//Last point case: Eather train depot is out of capacity, or no preference
			s = semaphore_prev_block_point[semaphore[cur]][0];
			// No switch is set on this path; exit 0 is returned as the switches stand.
			next_semaphore = semaphore_prev[semaphore[cur]][0];
			return s;
		}
	}

	/// <summary>
	/// Acts only when increment is -1; other values do nothing. closest picks the first switch
	/// behind cur; otherwise it picks the first switch behind the semaphore reached from cur
	/// through exit 0. Only a switch facing the other way is set to state 1, and a single-exit
	/// semaphore is left alone.
	/// </summary>
	public void set_switch_to_other_direction(int cur, int increment, int train_id, bool closest)
	{
		if (increment == -1)
		{
			if (closest)
			{
				if (semaphore_prev[semaphore[cur]].Length > 1)
				{
					if (!switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
					{
						switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
					}
				}
			}
			else
			{
				if (semaphore_prev[semaphore[semaphore_prev[semaphore[cur]][0]]].Length > 1)
				{
					if (!switch_in_same_direction[semaphore_switches_prev[semaphore[semaphore_prev[semaphore[cur]][0]]][0]])
					{
						switch_switch_to_state(semaphore_switches_prev[semaphore[semaphore_prev[semaphore[cur]][0]]][0], 1, train_id);
					}
				}
			}
		}
	}
}
