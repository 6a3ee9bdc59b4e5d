/*
 * Runs a background watchdog over AI trains and the track reservation tables kept by PathAnalizer.
 * Update handles one DummyTrain per frame: when a train has sat on the same next block point for
 * over 20 s, it must see the same occupier at two checks in a row. It then reverses or reroutes
 * the train, or clears occupation and reservation that a far, hidden, disabled or misplaced
 * occupier holds. Once per whole second of ctrl.timer it also checks one station point for stale
 * reservations or occupations. It also schedules random AI breakdowns and queues post-repair
 * path-cleaning jobs that clean_path_coroutine drains, with SaveData and LoadData persisting crash
 * timing and pending jobs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainChecker : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// Singleton reference, set in Awake and cleared in OnDestroy only if it still points at this
	/// instance.
	/// </summary>
	public static TrainChecker TC;
	DummyTrain[] dt;
	FreeTrain[] ft;
	FreeTrain ft_to_check;
	ObjectsGenerator objgen;
	/// <summary>
	/// Maps a DummyTrain train_id to its index in dt; filled in Start, so Dictionary.Add throws if
	/// two dummy trains share an id.
	/// </summary>
	public Dictionary<int, int> ids_dict = new Dictionary<int, int>();
	/// <summary>
	/// Same mapping for FreeTrain ids into ft, filled only after the 0.01 s delay of
	/// InitFreeTrainsArrays.
	/// </summary>
	public Dictionary<int, int> ids_dict_ft = new Dictionary<int, int>();
	/// <summary>
	/// Static fields are initialised before instance fields, so this is 20 rows of 243 columns:
	/// each row holds one cleaning job, with 242 copied passed points followed by the current point
	/// in the last column.
	/// </summary>
	int[,] points_passed_to_clean = new int[num_of_trains_to_clean, points_passed_count + 2 + 1];
	static int num_of_trains_to_clean = 20;
	static int points_passed_count = 240;
	bool[] member_require_cleaning = new bool[num_of_trains_to_clean];
	Vector3[] pos_of_member_to_clean = new Vector3[num_of_trains_to_clean];
	bool[] clean_main_id = new bool[num_of_trains_to_clean];
	int[] id_to_clean = new int[num_of_trains_to_clean];
	/// <summary>
	/// Pause between full sweeps of the cleaning loop.
	/// </summary>
	WaitForSeconds check_for_clean = new WaitForSeconds(15f);
	WaitForSeconds check_period = new WaitForSeconds(1f);
	int[] next_block_point_last;
	int[] id_to_check_last;
	float[] checktimelast;
	controls ctrl;
	PathAnalizer pathanalizer;
	int cur_train = 0;
	int last_crashed_train;
	int cur_station_point = 0;
	float timedif;
	float last_crash_time;
	/// <summary>
	/// Squared distance (600 units) beyond which an occupier counts as too far from the point it
	/// holds; Start may raise it.
	/// </summary>
	float far_distance = 600 * 600;

	/// <summary>
	/// Squared distance, about 2236 units, used only by the station-point occupation check.
	/// </summary>
	float far_distance_for_station_check = 5000000f;

	/// <summary>
	/// Saved with the game so LoadData can restart a cleaning loop that was pending.
	/// </summary>
	bool clean_path_coroutine_running = false;

	bool clean_required = false;
	void OnDestroy()
    {
		if (TC == this)
		{
			TC = null;
		}
	}

	/// <summary>
	/// Restores crash timing; only when a cleaning loop was active at save time does it also
	/// restore the slot tables, including the static sizes, and restart the coroutine.
	/// </summary>
	public void LoadData(ref GameData data) {
		last_crash_time = data.TC_last_crash_time;
		last_crashed_train = data.TC_last_crashed_train;
		if (data.clean_path_coroutine_running) {
			num_of_trains_to_clean = data.num_of_trains_to_clean;
			points_passed_count = data.points_passed_count;
			points_passed_to_clean = data.points_passed_to_clean;
			member_require_cleaning = data.member_require_cleaning;
			pos_of_member_to_clean = data.pos_of_member_to_clean;
			clean_main_id = data.clean_main_id;
			id_to_clean = data.id_to_clean;
			StartCoroutine(clean_path_coroutine());
		}
	}
	/// <summary>
	/// Slot tables are written only while the cleaning loop runs, matching the condition LoadData
	/// reads them under.
	/// </summary>
	public void SaveData(ref GameData data) {
		data.TC_last_crash_time = last_crash_time;
		data.TC_last_crashed_train = last_crashed_train;
		data.clean_path_coroutine_running = clean_path_coroutine_running;
		if (clean_path_coroutine_running) {
			data.num_of_trains_to_clean = num_of_trains_to_clean;
			data.points_passed_count = points_passed_count;
			data.points_passed_to_clean = points_passed_to_clean;
			data.member_require_cleaning = member_require_cleaning;
			data.pos_of_member_to_clean = pos_of_member_to_clean;
			data.clean_main_id = clean_main_id;
			data.id_to_clean = id_to_clean;
		}

	}

    private void Awake()
    {
		if (TC != null)
		{
			Destroy(TC);
			TC = this;
		}
		else
		{
			TC = this;
		}
	}
	private void Start()
	{
		
		// Collaborators are found by scene object name; if an object is missing, GetComponent on
		// the null result throws.
		ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
		objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
		dt = FindObjectsOfType<DummyTrain>();
		// Per-train tracking arrays indexed like dt: last next block point seen, last occupier id
		// seen, and the timer value of the last change.
		next_block_point_last = new int[dt.Length];
		id_to_check_last = new int[dt.Length];
		checktimelast = new float[dt.Length];
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
		
		pathanalizer.trainCheckerEnabled = true;

		if (pathanalizer.sidePassengerStations)
        {
			far_distance = 2000 * 2000;
		}
		// The metro check runs second, so a map with both flags uses 3000 units.
		if (pathanalizer.metroOnMap)
        {
			far_distance = 3000 * 3000;
		}

		// Takes PathAnalizer's array references; the station check reads block reservations and
		// occupations through them.
		points_block = pathanalizer.points_block;
		blocks_reserve = pathanalizer.blocks_reserve;
		blocks = pathanalizer.blocks;
		stationPoints = pathanalizer.stationPoints;
		stationPointsNum = pathanalizer.stationPointsNum;
		stationPointsReserveTime = new float[stationPoints.Length];
		stationPointsReserve = new int[stationPoints.Length];
		stationPointsOccupationTime = new float[stationPoints.Length];
		stationPointsOccupation = new int[stationPoints.Length];
		for (int i = 0; i < dt.Length; i++) {
			ids_dict.Add(dt[i].train_id, i);
			// -1 means no block seen yet, so the first pass for this train records its current
			// point instead of timing a stall.
			next_block_point_last[i] = -1;
			checktimelast[i] = -1;
		}
		// Until this runs, ft is null and ids_dict_ft is empty.
		Invoke("InitFreeTrainsArrays", 0.01f);

	}

	void InitFreeTrainsArrays() {
		ft = FindObjectsOfType<FreeTrain>();
		for (int i = 0; i < ft.Length; i++) {
			ids_dict_ft.Add(ft[i].train_id, i);
		}
	}

	/// <summary>
	/// Clears every pending cleaning slot; a running cleaning coroutine then finds nothing pending
	/// and ends after its next 15 s wait.
	/// </summary>
	public void restart()
    {
		last_crash_time = 0;
		for (int i = 0; i < num_of_trains_to_clean; i++) {
			member_require_cleaning[i] = false;
		}
		clean_required = false;
	}

	/// <summary>
	/// Queues a job to clear the points a repaired train held: it takes the first free slot of 20
	/// and copies 242 entries of points_passed, which must be at least that long, then cur. When
	/// all slots are busy the request is dropped, but the coroutine is still started if idle.
	/// </summary>
	public void clean_train_path_after_repair(Vector3 pos, int cur, int[] points_passed, int train_id, bool clean_main_id_required) {
		for (int i = 0; i < num_of_trains_to_clean; i++) {
			if (!member_require_cleaning[i]) {
				member_require_cleaning[i] = true;
				pos_of_member_to_clean[i] = pos;
                for (int j = 0; j < points_passed_to_clean.GetLength(1) - 1; j++) {
					points_passed_to_clean[i, j] = points_passed[j];
                }
				points_passed_to_clean[i, points_passed_to_clean.GetLength(1) - 1] = cur;
				id_to_clean[i] = train_id;
				clean_main_id[i] = clean_main_id_required;
				clean_required = true;
				break;
            }
        }
		if (!clean_path_coroutine_running)
			StartCoroutine(clean_path_coroutine());
    }
	
	/// <summary>
	/// Waits out any recovery, then sweeps the slots. A pending slot stays pending while any other
	/// collided, enabled dummy, free or pooled train is within about 1414 units (squared 2,000,000)
	/// of its saved position. Otherwise every saved point is deoccupied for the slot's train id,
	/// and for the main train's id when flagged. Sweeps repeat every 15 s until one finds no
	/// pending slot.
	/// </summary>
	IEnumerator clean_path_coroutine() {
		clean_path_coroutine_running = true;
		while (ctrl.recovery_in_progress())
			yield return check_period;
		float dist_to_check = 2000000f;
		// Forces at least one sweep, including when started from LoadData.
		clean_required = true;
		while (clean_required) {
			clean_required = false;
			for (int m = 0; m < num_of_trains_to_clean; m++) {
				if (member_require_cleaning[m]) {
					clean_required = true;
					bool some_train_crash_near = false;
					for (int i = 0; i < dt.Length; i++) {
						if (dt[i].train_id != id_to_clean[m]) {
							if (dt[i].train_collided && dt[i].enabled) {
								if (Vector3.SqrMagnitude(dt[i].pos - pos_of_member_to_clean[m]) < dist_to_check) {
									some_train_crash_near = true;
									break;
								}
							}
							// Yields once per train examined, spreading the search over frames.
							yield return null;
						}
					}
					yield return null;
					if (!some_train_crash_near) {
						for (int i = 0; i < ft.Length; i++) {
							if (ft[i].train_id != id_to_clean[m]) {
								if (ft[i].train_collided && ft[i].enabled) {
									if (Vector3.SqrMagnitude(ft[i].pos - pos_of_member_to_clean[m]) < dist_to_check) {
										some_train_crash_near = true;
										break;
									}
								}
								yield return null;
							}
						}
					}
					yield return null;
					if (!some_train_crash_near) {
						for (int i = 0; i < ctrl.freetrainpool.Length; i++) {
							if (ctrl.freetrainpool[i].train_id != id_to_clean[m]) {
								if (ctrl.freetrainpool[i].train_collided && ctrl.freetrainpool[i].enabled) {
									if (Vector3.SqrMagnitude(ctrl.freetrainpool[i].pos - pos_of_member_to_clean[m]) < dist_to_check) {
										some_train_crash_near = true;
										break;
									}
								}
								yield return null;
							}
						}
					}

					yield return null;
					if (some_train_crash_near) {
						yield return null;
						continue;
					}
					else {
						for (int i = 0; i < points_passed_to_clean.GetLength(1); i++) {
							pathanalizer.deoccupy(points_passed_to_clean[m, i], id_to_clean[m]);
							if (clean_main_id[m]) pathanalizer.deoccupy(points_passed_to_clean[m, i], objgen.maintrain.train_id);

							if (m % 20 == 0)
								yield return null;
						}
						member_require_cleaning[m] = false;
					}
				}
				yield return null;
			}
			yield return check_for_clean;
		}
		clean_path_coroutine_running = false;
	}


	/// <summary>
	/// Picks a random dummy train and acts only if it moves at 20 or more, is enabled, is not near
	/// the main train, has more than one wagon and is not at a station. With breakdowns on, it
	/// either forces the first wagon to collide and pushes it at 3 units along the wagon's
	/// direction, or starts a breakdown, at 50% each. Crash time and index are recorded once those
	/// checks pass, even with breakdowns off.
	/// </summary>
	void crash_train()
    {
		int num = Random.Range(0, dt.Length - 1);
		if (dt[num].speed < 20)
			return;
		if (!dt[num].enabled)
			return;
		if (dt[num].near_main_status)
			return;
		if (dt[num].Real_wagon_count == 1)
			return;
		if (dt[num].station) return;
			if (ctrl.AI_trains_breakdown)
            {
				if (Random.value > 0.5f)
                {
					dt[num].wagon_tc[0].ForceCollideDummy();
					dt[num].wagon[0].velocity = Vector3.Normalize(dt[num].wagon_pos_2[0] - dt[num].wagon_pos[0]) * 3;
				}
                else
                {
					StartCoroutine(dt[num].BrakedownTrain());
				}
            }
		last_crash_time = ctrl.timer;
		last_crashed_train = num;
    }

	bool crashAfterCheckCrashedCount_running = false;

	/// <summary>
	/// Counts trains still out of service: enabled trains that collided with their front wagon
	/// active, or disabled trains whose front wagon is active. Each gets a repair sign on its first
	/// collided or station-bound wagon, unless ctrl already holds a sign for one of its wagons.
	/// With none out of service a new crash is triggered; otherwise the next attempt moves 920
	/// timer units away (1200 − 280).
	/// </summary>
	IEnumerator CrashAfterCheckCrashedCount() {
		crashAfterCheckCrashedCount_running = true;
		int count = 0;
		for (int i = 0; i < dt.Length; i++) {
			if ((dt[i].train_collided && dt[i].wagon[0].gameObject.activeSelf &&  dt[i].enabled) || (dt[i].wagon[0].gameObject.activeSelf && !dt[i].enabled)) {
				count++;
				bool train_have_repair_sign = false;
				for (int j = 0; j < ctrl.GetRepairSignCount(); j++) {
					for (int k = 0; k < dt[i].Real_wagon_count; k++) {
						if (dt[i].wagon_tc[k].collided || dt[i].wagon_tc[k].need_to_station) {
							if (ctrl.CompareRepairSignTCWithGiven(j, dt[i].wagon_tc[k])) {
								train_have_repair_sign = true;
								break;
							}
							yield return null;
						}
					}
					if (train_have_repair_sign)
						break;
				}
				yield return null;
				if (!train_have_repair_sign) {
					for (int k = 0; k < dt[i].Real_wagon_count; k++) {
						if (dt[i].wagon_tc[k].collided || dt[i].wagon_tc[k].need_to_station) {
							dt[i].SetRepairSign(k);
							break;
						}
					}
					yield return null;
				}
			}
			yield return null;
		}
		if (count == 0)
			crash_train();
		else
        {
			last_crash_time = -280 + ctrl.timer;
		}
		crashAfterCheckCrashedCount_running = false;
	}

	/// <summary>
	/// Unknown ids return false.
	/// </summary>
	public bool CheckIfBotAlreadyRepairing(int train_id, int objNum) {
		if (!ids_dict.ContainsKey(train_id))
			return false;
		else
			return dt[ids_dict[train_id]].CheckIfBotAlreadyRepairing(objNum);
	}

	public void ReturnDummyTrainToSimpleMovement(int train_id) {
		if (ids_dict.ContainsKey(train_id)) {
			if (dt[ids_dict[train_id]].train_collided == false)
				dt[ids_dict[train_id]].ReturnToSimpleMovementIfNotRepair();
		}
	}

	/// <summary>
	/// Returns -1 for unknown ids, crashed trains or trains below 0.1 speed; otherwise the station
	/// type the train uses.
	/// </summary>
	public int ReturnDummyTrainType(int train_id) {
		if (ids_dict.ContainsKey(train_id)) {
			if (dt[ids_dict[train_id]].train_collided == true)
				return -1;
			if (dt[ids_dict[train_id]].speed < 0.1f)
				return -1;
			else
				return dt[ids_dict[train_id]].station_type_to_use;
		}
		else return -1;
	}

	/// <summary>
	/// Same -1 rules as ReturnDummyTrainType, plus -1 when that station type is 3.
	/// </summary>
	public float ReturnDummyTrainMaxSpeed(int train_id) {
		if (ids_dict.ContainsKey(train_id)) {
			if (dt[ids_dict[train_id]].train_collided == true)
				return -1;
			if (dt[ids_dict[train_id]].speed < 0.1f)
				return -1;
			if (dt[ids_dict[train_id]].station_type_to_use == 3)
				return -1;
			else {
				return dt[ids_dict[train_id]].speed_max;
			}
		}
		else return -1;
	}
	/// <summary>
	/// Each frame handles one dummy train, so a full pass over n trains takes n frames.
	/// </summary>
	void Update()
    {
		cur_train++;
		if (cur_train > dt.Length - 1)
        {
			// While frames take under 0.01 s the index is parked at dt.Length and the wrap is
			// retried next frame, so the pass and crash scheduling wait for a slower frame.
			if (Time.deltaTime < 0.01f) {
				cur_train = dt.Length;
				return;
			}
			cur_train = 0;
			// With no dummy trains nothing below may run, since dt[cur_train] would be out of
			// range.
			if (dt.Length == 0)
				return;
			if (!crashAfterCheckCrashedCount_running) {
				// With breakdowns off, crash time keeps being set 600 units back, so enabling them
				// allows a first attempt 600 units later.
				if (ctrl.AI_trains_breakdown) {


					// A breakdown is considered 1200 units after the last crash, then with 30%
					// chance per pass. If the last crashed train is still collided or
					// station-bound with its front wagon active, the next check moves 520 units
					// away.
					if (ctrl.timer > last_crash_time + 100 * 12) {

						if ((!dt[last_crashed_train].wagon_tc[0].collided && !dt[last_crashed_train].wagon_tc[0].need_to_station) || !dt[last_crashed_train].wagon[0].gameObject.activeSelf) {
							if (Random.value > 0.7f) {
								StartCoroutine(CrashAfterCheckCrashedCount());
							}
						} else
							last_crash_time = -680 + ctrl.timer;
					}
				} else
					last_crash_time = -600 + ctrl.timer;
			}
		}

		if (!dt[cur_train].train_collided)
        {
					// A change of next block point, or loading at a station, counts as progress
					// and restarts the stall timer.
					if (dt[cur_train].next_block_point != next_block_point_last[cur_train] || (dt[cur_train].station_loading && !dt[cur_train].train_collided))
					{
						next_block_point_last[cur_train] = dt[cur_train].next_block_point;
						checktimelast[cur_train] = ctrl.timer;
					}
					else
					{
						timedif = ctrl.timer - checktimelast[cur_train];
						if (timedif > 20 && !dt[cur_train].station_loading && !dt[cur_train].train_collided)
						{
							// id is the train holding next_block_point, and numoftheoccupied is
							// the point it holds, falling back to the train's own next point when
							// -1.
							int id = pathanalizer.checkoccupator_and_reservator(dt[cur_train].next_block_point, out int numoftheoccupied);
                            if (numoftheoccupied == -1)
                            {
								numoftheoccupied = dt[cur_train].next_block_point;
                            }
							
							// Acts only when the same foreign occupier was seen at the previous
							// check and the train is nearly stopped. A first sighting goes to the
							// else branch, which records the id and restarts the timer: noticed at
							// 121 with occupier 5, it is acted on after 141 if 5 still holds.
							if (id == id_to_check_last[cur_train] && id != dt[cur_train].train_id && dt[cur_train].speed < 1) {
								// A train already travelling with increment -1 outside jam
								// recovery, or stalled over 120 s, reverses instead of clearing
								// anything.
								if ((dt[cur_train].increment == -1 && !dt[cur_train].going_from_trafic_jam) || timedif > 120) {
									if (!dt[cur_train].reverse_and_go_away_running)
										dt[cur_train].reverse();
								}
								else {
									// Returning here ends Update early, so the station check waits
									// at least a frame.
									if (id == pathanalizer.blocker_id) {
										dt[cur_train].FindTheWayFromBlocker();
										checktimelast[cur_train] = ctrl.timer;
										return;
									}
									else
										if (id == objgen.maintrain.train_id) {
											if (!dt[cur_train].near_main_status) {
												pathanalizer.deoccupy(numoftheoccupied);
												pathanalizer.dereserve_full(numoftheoccupied);
											}
											else {
												int target_block = ctrl.get_target_station_path_block();
                                                if (ctrl.target_path_reserved && target_block != -1) {
													if (target_block != pathanalizer.points_block[numoftheoccupied]) {
														pathanalizer.dereserve_full(numoftheoccupied);
														if (!objgen.maintrain.CheckTrainIsInBlock(pathanalizer.points_block[numoftheoccupied])) {
															pathanalizer.deoccupy(numoftheoccupied);
														}
													}
                                                } else if (pathanalizer.points_block[ctrl.train.last_reserved_next_block_point] != pathanalizer.points_block[numoftheoccupied]) {
													pathanalizer.dereserve_full(numoftheoccupied);
													if (!objgen.maintrain.CheckTrainIsInBlock(pathanalizer.points_block[numoftheoccupied])) {
														pathanalizer.deoccupy(numoftheoccupied);
													}
												}
											}
											return;
										}
											else {
												// For another dummy train, any of these clears the
												// point: hidden; disabled by a type-0 collision;
												// disabled by type 1 with its linked free train
												// outside the block; farther than far_distance; or,
												// after 60 s stalled, not inside the block. Several
												// can fire in one pass.
												if (ids_dict.ContainsKey(id)) {
													if (dt[ids_dict[id]].train_hidden == true) {
														pathanalizer.deoccupy(numoftheoccupied);
														pathanalizer.dereserve_full(numoftheoccupied);
													}
													if (!dt[ids_dict[id]].enabled) {
														if (dt[ids_dict[id]].wagon_tc[0].collision_type == 0) {
															pathanalizer.deoccupy(numoftheoccupied);
															pathanalizer.dereserve_full(numoftheoccupied);
														}
														if (dt[ids_dict[id]].wagon_tc[0].collision_type == 1) {
															int check_block_num = pathanalizer.points_block[numoftheoccupied];
															if (!dt[ids_dict[id]].wagon_tc[0].ftcur.CheckTrainIsInBlock(check_block_num)) {
																pathanalizer.deoccupy(numoftheoccupied);
																pathanalizer.dereserve_full(numoftheoccupied);
															}
														}
													}
													if (Vector3.SqrMagnitude(dt[ids_dict[id]].wagon[0].position - pathanalizer.points[numoftheoccupied]) > far_distance) {
														pathanalizer.deoccupy(numoftheoccupied);
														pathanalizer.dereserve_full(numoftheoccupied);
													}
													else {
														if (timedif > 60) {
															int dt_times_check_block_number = pathanalizer.points_block[numoftheoccupied];
															if (!dt[ids_dict[id]].CheckTrainIsInBlock(dt_times_check_block_number)) {
																pathanalizer.deoccupy(numoftheoccupied);
																pathanalizer.dereserve_full(numoftheoccupied);
															}
														}
													}
												}
												else
												if (ids_dict_ft.ContainsKey(id)) {
													if (ft[ids_dict_ft[id]].enabled) {
														if (Vector3.SqrMagnitude(ft[ids_dict_ft[id]].wagon[0].position - pathanalizer.points[numoftheoccupied]) > far_distance) {
															pathanalizer.deoccupy(numoftheoccupied);
															pathanalizer.dereserve_full(numoftheoccupied);
														}
														else {
															int check_block_num = pathanalizer.points_block[numoftheoccupied];
															if (!ft[ids_dict_ft[id]].CheckTrainIsInBlock(check_block_num)) {
																pathanalizer.deoccupy(numoftheoccupied);
																pathanalizer.dereserve_full(numoftheoccupied);
															}
														}
													}
													else {
														pathanalizer.deoccupy(numoftheoccupied);
														pathanalizer.dereserve_full(numoftheoccupied);
													}
												}
												else {
													// Ids 12000–14999 found in neither dictionary are
													// looked up as added trains through ctrl and get the
													// same rules as free trains.
													if (id >= 12000 && id < 15000 && ctrl.GetAddedTrain(id, out ft_to_check)) {
														if (ft_to_check.enabled) {
															if (Vector3.SqrMagnitude(ft_to_check.wagon[0].position - pathanalizer.points[numoftheoccupied]) > far_distance) {
																pathanalizer.deoccupy(numoftheoccupied);
																pathanalizer.dereserve_full(numoftheoccupied);
															}
															else {
																int check_block_num = pathanalizer.points_block[numoftheoccupied];
																if (!ft_to_check.CheckTrainIsInBlock(check_block_num)) {
																	pathanalizer.deoccupy(numoftheoccupied);
																	pathanalizer.dereserve_full(numoftheoccupied);
																}
															}
														} else {
															pathanalizer.deoccupy(numoftheoccupied);
															pathanalizer.dereserve_full(numoftheoccupied);
														}
													}
												}
											}

								}
							}
							else {
								// When the stopped train is its own blocker, its own occupation of
								// its next point is released.
								if (id == id_to_check_last[cur_train] && id == dt[cur_train].train_id && dt[cur_train].speed < 1)
									if (pathanalizer.checkoccupator(dt[cur_train].next_block_point) == dt[cur_train].train_id)
									{
										pathanalizer.deoccupy(dt[cur_train].next_block_point);
									}
								id_to_check_last[cur_train] = id;
								checktimelast[cur_train] = ctrl.timer;
							}
						}
					}
		}

		// Everything below runs once per whole second of ctrl.timer.
		if (Mathf.FloorToInt(ctrl.timer) == lastStationCheckTime) return;

		lastStationCheckTime = Mathf.FloorToInt(ctrl.timer);

		pathanalizer.switch_switches_to_default();

		// One station point is checked per second, cycling round the list.
		cur_station_point++;
		if (cur_station_point > stationPoints.Length - 1)
			cur_station_point = 0;

		cur_reserve = blocks_reserve[points_block[stationPoints[cur_station_point]]];
		// A reservation held by the same id for over 60 s is released, and a new id restarts the
		// 60 s timer. Negative values match neither branch.
		if (cur_reserve > 0) {
			if (cur_reserve == stationPointsReserve[cur_station_point]) {
				if (Mathf.Abs(ctrl.timer - stationPointsReserveTime[cur_station_point]) > 60) 
				{
					pathanalizer.dereserve(stationPoints[cur_station_point], stationPointsReserve[cur_station_point]);
					stationPointsReserve[cur_station_point] = 0;
				}
			}
			else {
				stationPointsReserve[cur_station_point] = cur_reserve;
				stationPointsReserveTime[cur_station_point] = ctrl.timer;
			}
		} else if (cur_reserve == 0) {
			// With no reserver for over 60 s, dereserve is called with the recorded 0, unless the
			// current target is a type-1 target at this station. Target index 0 never blocks this,
			// since currentTarget must exceed 0.
			if (cur_reserve == stationPointsReserve[cur_station_point])
			{
				if (Mathf.Abs(ctrl.timer - stationPointsReserveTime[cur_station_point]) > 60) 
				{
					bool can_deoccup = true;
					if (ctrl.currentTarget > 0)
						if (ctrl.targets[ctrl.currentTarget].type == 1)
							if (ctrl.targets[ctrl.currentTarget].station == stationPointsNum[cur_station_point])
								can_deoccup = false;
					if (can_deoccup) {
						pathanalizer.dereserve(stationPoints[cur_station_point], stationPointsReserve[cur_station_point]);
						stationPointsReserve[cur_station_point] = 0;
					}
				}
			}
			else {
				stationPointsReserve[cur_station_point] = cur_reserve;
				stationPointsReserveTime[cur_station_point] = ctrl.timer;
			}
		}

		cur_occupation = blocks[points_block[stationPoints[cur_station_point]]];
		// An occupier unchanged for over 60 s is released when farther than about 2236 units. Ids
		// below 10000 are looked up as dummy trains and 10000–19999 as free trains, where a
		// disabled one is released at once. Ids not in the dictionaries, or 20000 and above, are
		// left alone.
		if (cur_occupation > 0) {
			if (cur_occupation == stationPointsOccupation[cur_station_point]) {
				if (Mathf.Abs(ctrl.timer - stationPointsOccupationTime[cur_station_point]) > 60) {
					if (cur_occupation < 10000) {
						if (ids_dict.ContainsKey(cur_occupation)) {
							if (Vector3.SqrMagnitude(dt[ids_dict[cur_occupation]].wagon[0].position - pathanalizer.points[stationPoints[cur_station_point]]) > far_distance_for_station_check) {
								pathanalizer.deoccupy(stationPoints[cur_station_point]);
								stationPointsOccupation[cur_station_point] = 0;
							}
						}
					} else
						if (cur_occupation < 20000) {
						if (ids_dict_ft.ContainsKey(cur_occupation)) {
							if (ft[ids_dict_ft[cur_occupation]].enabled) {
								if (Vector3.SqrMagnitude(ft[ids_dict_ft[cur_occupation]].wagon[0].position - pathanalizer.points[stationPoints[cur_station_point]]) > far_distance_for_station_check) {
									pathanalizer.deoccupy(stationPoints[cur_station_point]);
									stationPointsOccupation[cur_station_point] = 0;
								}
							} else {
								pathanalizer.deoccupy(stationPoints[cur_station_point]);
								stationPointsOccupation[cur_station_point] = 0;
							}
						}
					}
				}
			}
			else {
				stationPointsOccupation[cur_station_point] = cur_occupation;
				stationPointsOccupationTime[cur_station_point] = ctrl.timer;
			}
		}
    }

	/// <summary>
	/// The four station arrays below are indexed by station slot, the position in stationPoints,
	/// not by point number.
	/// </summary>
	int[] points_block;
	int[] blocks_reserve;
	int[] blocks;
	int[] stationPoints;
	int[] stationPointsNum;
	int[] stationPointsReserve;
	float[] stationPointsReserveTime;
	int[] stationPointsOccupation;
	float[] stationPointsOccupationTime;
	int cur_reserve;
	int cur_occupation;
	/// <summary>
	/// Whole-second value of ctrl.timer at the last station check.
	/// </summary>
	int lastStationCheckTime = 0;
}
