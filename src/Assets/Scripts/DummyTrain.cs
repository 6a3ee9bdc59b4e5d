/*
 * Moves an AI train in fixed steps. FixedUpdate turns engine, friction, air and crash-brake forces
 * into speed, or brakes to fit the distance that dist_to_stop returns. It then moves the head
 * along the path through first_axis (forward or backward), hangs each wagon behind the head
 * through the points_passed ring that it shares with AiTrain, and frees the blocks left behind.
 * Each signal passed calls semaphore_passed, which occupies the block, reads the station and
 * speed-limit data, and sets the switches through set_way. Timed states run as coroutines guarded
 * by bool flags. FixedUpdate reads those flags, and the save keeps them, so LoadData can start the
 * coroutines again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//AI traffic train (bot). Runs along the points of PathAnalizer from start_cur, sets the switches ahead of itself by the AI methods
//of PathAnalizer, occupies and frees blocks like MainTrain, waits at red signals, stops at the stations of station_type_to_use,
//reverses away from traffic jams. TrainChecker breaks it down, crashes it and asks it about track repair; its state is saved in DummyTrainData.
public class DummyTrain : AiTrain, IDataPersistence {

	/// <summary>
	/// When false, Awake sets electricity_type to 0 and FixedUpdate uses a power_mult of 1 instead
	/// of asking PathAnalizer about the electricity at the current point.
	/// </summary>
	public bool is_electric = true;
	public byte electricity_type = 1;
	public int seed;

	public string engine_sound = "engine";
	public string svistok_sound = "svistok_er2";
	public string tifon_sound = "tifon_er2";
	public float enginePitchMin = 1f;
	/// <summary>
	/// Sound index that horn_action, ask_stop_action and ask_reverse_action pass to AudioManager as
	/// the bot's reply.
	/// </summary>
	[System.NonSerialized]
	public int svistok = 0;
	[System.NonSerialized]
	public int tifon = 0;

	/// <summary>
	/// A station causes a stop only when its type equals this value, so -1 stops at none; values 1,
	/// 2 and 3 also choose which switch-setting method of PathAnalizer set_way calls.
	/// </summary>
	public int station_type_to_use = -1;
	/// <summary>
	/// speed_max_cur is the lower of this and a positive block speed limit; a block limit of 0 or
	/// less leaves speed_max in force.
	/// </summary>
	public float speed_max = 44f;
	public float speed_max_cur;
	public float engine_force = 10000f;
	public float brake_force = 50000f;
	public float brake_accel = 2f; //замедление при остановке у светофора, станции, м/с2
	public float koef_air_resistance = 0.4f;
	public float koef_friction = 12f;
	public int station_stop_time = 20; //стоянка на станции, сек
	public int emergency_stop_time = 20;
	/// <summary>
	/// dist_to_stop subtracts this, so the train aims to stop this far short of the signal point.
	/// </summary>
	float dist_to_semaphore = 4f;

	//speed and forces
	public float engine_force_mult;
	public float power_mult;
	/// <summary>
	/// Extra resisting force in the speed equation: brake_force*1.5 after a crash, brake_force*0.3
	/// during a breakdown, brake_force while repairing track, 15000 once a crashed train drops
	/// below 1.5, otherwise 0.
	/// </summary>
	public float crash_brake_force = 0f;
	public int speed_limit_in_block_cur = -1;
	private float R_force;

	//wagons
	float[] first_axis_distance;
	float[] second_axis_distance;
	float last_axis_distance;
	private Rigidbody tempwagon;
	private TrainCollisionMain tempwagon_tc;
	/// <summary>
	/// Index of the wagon flagged track_repair_wagon, or -1; Start and reverse_wagons recompute it
	/// because wagon indices change when the order flips.
	/// </summary>
	int track_repair_wagon_num = -1;

	//state
	public bool train_hidden = false;
	/// <summary>
	/// Lets collision_crash send the crash message only once until Start resets it; LoadData clears
	/// it for a train that was saved crashed.
	/// </summary>
	bool first_collision = true;

	//axis_pos
	private Vector3 axis_P;

	//blocks
	int next_semaphore;
	int next_semaphore_increment;
	int next_next_block_point;
	/// <summary>
	/// Passed by ref only to the station type 1/2 switch setter; Start sets it to -1.
	/// </summary>
	int reserved_point = -1;

	//stations
	public bool station;
	public bool station_loading;
	public int station_stops_count;
	int station_stop_state = -1; //-1 - стоянка не нужна или закончена, иначе секунды стоянки
	int station_type_cur = -1;
	int station_num_cur = -1;
	int station_path_cur = -1;

	//AI actions
	public bool going_from_trafic_jam;
	public bool reverse_and_go_away_running;
	/// <summary>
	/// Counts down once per signal passed; when it reaches 0, semaphore_passed clears
	/// going_from_trafic_jam.
	/// </summary>
	int semaphores_to_go_away;
	bool brakedown_train_running;
	bool emergency_stop_running;
	public bool not_turn_to_station;
	public bool trackRoughnessFinderTrain;
	public int target_obj_num = -1;
	Vector3 target_pos;
	bool repair_track_running;

	//route from PathAnalizer.FindPath
	[System.NonSerialized]
	public Route route;
	[System.NonSerialized]
	public bool routeFailedToLoad;

	controls ctrl;
	int[][] speed_limit_in_block;

	//save-load system
	public void LoadData(ref GameData data){
		// Entries are keyed by the GameObject name; with no entry, the train keeps the state Start
		// gave it. All coroutines are stopped first, because the saved flags start fresh ones
		// below.
		if (data.DummyTrains.ContainsKey(this.name)){
			DummyTrainData DT_data = data.DummyTrains[this.name];
			this.StopAllCoroutines();
			// reverse_wagons flips reversed itself, so it runs only when the saved orientation
			// differs; afterwards reversed equals the saved value.
			if (DT_data.reversed != this.reversed){
				this.reverse_wagons();
			}
			this.enabled = DT_data.enabled;
			this.sourceName = DT_data.sourceName;
			this.train_id = DT_data.train_id;
			this.seed = DT_data.seed;
			this.start_cur = DT_data.start_cur;
			this.start_increment = DT_data.start_increment;
			this.train_collided = DT_data.train_collided;
			this.train_hidden = DT_data.train_hidden;
			this.wagon_collided = DT_data.wagon_collided;
			this.speed = DT_data.speed;
			this.speed_sign = DT_data.speed_sign;
			this.crash_brake_force = DT_data.crash_brake_force;
			this.speed_limit_in_block_cur = DT_data.speed_limit_in_block_cur;
			this.station_type_cur = DT_data.station_type_cur;
			this.station_type_to_use = DT_data.station_type_to_use;
			this.reverse_and_go_away_running = DT_data.reverse_and_go_away_running;
			this.semaphores_to_go_away = DT_data.reverse_and_go_away_state_start;
			this.going_from_trafic_jam = this.semaphores_to_go_away > 0;
			this.repair_train_running = DT_data.repair_train_running;
			this.brakedown_train_running = DT_data.brakedown_train_running;
			this.emergency_stop_running = DT_data.emergency_stop_running;
			this.cur = DT_data.cur;
			this.increment = DT_data.increment;
			this.pos = DT_data.pos;
			this.pos_for_reverse = DT_data.pos_for_reverse;
			this.points_passed = DT_data.points_passed;
			this.points_passed_increment = DT_data.points_passed_increment;
			this.points_passed_cur = DT_data.points_passed_cur;
			// The ring length comes from the saved array, so wrap-around indices match a save made
			// with a ring size other than the default 240+2.
			this.own_points_passed_count = this.points_passed.Length - 2;
			this.next_block_point = DT_data.next_block_point;
			this.last_reserved_next_block_point = DT_data.last_reserved_next_block_point;
			this.next_next_block_point = DT_data.next_next_block_point;
			this.next_semaphore = DT_data.next_block_semaphore;
			this.lastblock = DT_data.lastblock;
			this.lastpoint = DT_data.lastpoint;
			this.reserved = DT_data.reserved;
			this.reserved_point = DT_data.reserved_point;
			this.station = DT_data.station;
			this.station_num_cur = DT_data.station_num_cur;
			this.station_path_cur = DT_data.station_path_cur;
			this.station_loading = DT_data.station_loading;
			this.station_stop_state = DT_data.Station_Stop_state;
			this.target_obj_num = DT_data.target_obj_num;
			this.repair_track_running = DT_data.repair_track_running;
			this.not_turn_to_station = DT_data.measure_wagon_status;

			// The save used another numbering of the path points, so every stored point is
			// remapped. While the train is enabled, its occupation and reservation are set again
			// on the new points.
			if (DataPersistenceManager.DPM.loadPointsReferenceRequired){
				this.points_to_ref_points();
				this.next_semaphore = pathanalizer.ref_points[this.next_semaphore];
				this.last_reserved_next_block_point = pathanalizer.ref_points[this.last_reserved_next_block_point];
				if (this.enabled){
					pathanalizer.occupy(this.cur, this.train_id);
					if (this.reserved) { pathanalizer.reserve(this.next_block_point, this.train_id); }
				}
			}

			// Only the first crashed wagon places the crash collider; first_collision is cleared
			// so a later crash sends no second message.
			bool first_collider = true;
			for (int j = 0; j < this.Real_wagon_count; j++) {
				this.wagon_tc[j].need_to_station = DT_data.need_to_station[j];
				this.wagon[j].gameObject.SetActive(DT_data.wagonGameObjectActive[j]);
				if (this.wagon_collided[j]){
					this.wagon_tc[j].SetCollidedProperties();
					this.wagon[j].transform.position = DT_data.wagonRBPosition[j];
					this.wagon[j].transform.rotation = DT_data.wagonRBRotation[j];
					this.wagon[j].velocity = DT_data.wagonRBVelocity[j];
					this.wagon[j].angularVelocity = DT_data.wagonRBAngularVelocity[j];
					if (first_collider){
						first_collider = false;
						this.first_collision = false;
						CrashCollidersManager.CCM.SetCollider(this.pos, this.train_id, this.wagon_tc[j]);
					}
				}
			}
			// With calc_speed 0, the first placement leaves the head at the saved pos and hangs
			// the wagons behind it.
			this.calc_speed = 0f;
			if (this.speed_sign == -1) {
				this.first_axis = new delegate_first_axis(this.first_axis_pos_backward);
			} else {
				this.first_axis = new delegate_first_axis(this.first_axis_pos);
			}
			this.place_wagons();
			// Same rule as in semaphore_passed; for example, a limit of 30 with speed_max 44 gives
			// 30, and a limit of -1 gives 44.
			this.speed_max_cur = (this.speed_limit_in_block_cur > 0 && this.speed_limit_in_block_cur < this.speed_max) ? this.speed_limit_in_block_cur : this.speed_max;

			// check_coroutine always runs; the others restart from their saved flags.
			// emergency_stop starts its full emergency_stop_time again because its counter is not
			// kept, while the station stop resumes from the saved station_stop_state seconds.
			this.StartCoroutine(this.check_coroutine());
			if (this.station_loading){
				this.StartCoroutine(this.station_stop_coroutine());
			}
			if (this.reverse_and_go_away_running){
				this.StartCoroutine(this.reverse_and_go_away());
			}
			if (this.emergency_stop_running){
				this.StartCoroutine(this.emergency_stop());
			}
			if (this.brakedown_train_running){
				this.StartCoroutine(this.brakedown_train_stop());
			}
			if (this.repair_train_running){
				this.StartCoroutine(this.repair_train_coroutine());
			}
			// track_repair_wagon_num was set by Start or reverse_wagons, not read from the save.
			// The target position is asked from TrackDamage again by the saved object number.
			if (this.track_repair_wagon_num != -1){
				this.wagon_tc[this.track_repair_wagon_num].SetRepairWagonParams(DT_data.strelaAnim, DT_data.reloadAnim);
				if (this.target_obj_num != -1){
					this.target_pos = TrackDamage.TD.GetTrackDamagePos(this.target_obj_num);
				}
				if (this.repair_track_running){
					this.wagon_tc[this.track_repair_wagon_num].ResumeRepairWagonAnimationInvokeDummy();
					this.StartCoroutine(this.repair_track_coroutine(false));
				}
			}
			if (this.not_turn_to_station){
				this.start_track_measure();
			}
		}
	}
	/// <summary>
	/// Writes only when the GameData has no entry under this name yet, so the first save of a given
	/// GameData wins.
	/// </summary>
	public void SaveData(ref GameData data){
		if (!data.DummyTrains.ContainsKey(this.name)){
			DummyTrainData DT_data = new DummyTrainData();
			DT_data.sourceName = this.sourceName;
			DT_data.enabled = this.enabled;
			DT_data.train_id = this.train_id;
			DT_data.seed = this.seed;
			DT_data.start_cur = this.start_cur;
			DT_data.start_increment = this.start_increment;
			DT_data.Real_wagon_count = this.Real_wagon_count;
			DT_data.reversed = this.reversed;
			DT_data.train_collided = this.train_collided;
			DT_data.train_hidden = this.train_hidden;
			DT_data.wagon_collided = this.wagon_collided;
			DT_data.speed = this.speed;
			DT_data.speed_sign = this.speed_sign;
			DT_data.crash_brake_force = this.crash_brake_force;
			DT_data.speed_limit_in_block_cur = this.speed_limit_in_block_cur;
			DT_data.station_type_cur = this.station_type_cur;
			DT_data.station_type_to_use = this.station_type_to_use;
			DT_data.reverse_and_go_away_running = this.reverse_and_go_away_running;
			// The count is stored only while going away; LoadData rebuilds going_from_trafic_jam
			// as count > 0.
			DT_data.reverse_and_go_away_state_start = this.going_from_trafic_jam ? this.semaphores_to_go_away : 0;
			DT_data.repair_train_running = this.repair_train_running;
			DT_data.brakedown_train_running = this.brakedown_train_running;
			DT_data.emergency_stop_running = this.emergency_stop_running;
			DT_data.cur = this.cur;
			DT_data.increment = this.increment;
			DT_data.pos = this.pos;
			DT_data.pos_for_reverse = this.pos_for_reverse;
			// The arrays are stored as references, not copies, so later moves change what this
			// entry holds until it is serialised.
			DT_data.points_passed = this.points_passed;
			DT_data.points_passed_increment = this.points_passed_increment;
			DT_data.points_passed_cur = this.points_passed_cur;
			DT_data.next_block_point = this.next_block_point;
			DT_data.last_reserved_next_block_point = this.last_reserved_next_block_point;
			DT_data.next_next_block_point = this.next_next_block_point;
			DT_data.next_block_semaphore = this.next_semaphore;
			DT_data.lastblock = this.lastblock;
			DT_data.lastpoint = this.lastpoint;
			DT_data.reserved = this.reserved;
			DT_data.reserved_point = this.reserved_point;
			DT_data.station = this.station;
			DT_data.station_num_cur = this.station_num_cur;
			DT_data.station_path_cur = this.station_path_cur;
			DT_data.station_loading = this.station_loading;
			DT_data.Station_Stop_state = this.station_stop_state;
			DT_data.target_obj_num = this.target_obj_num;
			DT_data.repair_track_running = this.repair_track_running;
			DT_data.measure_wagon_status = this.not_turn_to_station;
			DT_data.need_to_station = new bool[this.Real_wagon_count];
			DT_data.wagon_reversed_int = new int[this.Real_wagon_count];
			DT_data.wagonGameObjectActive = new bool[this.Real_wagon_count];
			DT_data.wagonRBPosition = new Vector3[this.Real_wagon_count];
			DT_data.wagonRBRotation = new Quaternion[this.Real_wagon_count];
			DT_data.wagonRBVelocity = new Vector3[this.Real_wagon_count];
			DT_data.wagonRBAngularVelocity = new Vector3[this.Real_wagon_count];
			for (int j = 0; j < this.Real_wagon_count; j++) {
				DT_data.need_to_station[j] = this.wagon_tc[j].need_to_station;
				DT_data.wagon_reversed_int[j] = this.wagon_tc[j].reversed_int;
				DT_data.wagonGameObjectActive[j] = this.wagon[j].gameObject.activeSelf;
				// Rigidbody states are kept only for crashed wagons; the others are put back on
				// the path by place_wagons after load.
				if (this.wagon_collided[j]){
					DT_data.wagonRBPosition[j] = this.wagon[j].transform.position;
					DT_data.wagonRBRotation[j] = this.wagon[j].transform.rotation;
					DT_data.wagonRBVelocity[j] = this.wagon[j].velocity;
					DT_data.wagonRBAngularVelocity[j] = this.wagon[j].angularVelocity;
				}
			}
			if (this.track_repair_wagon_num != -1){
				this.wagon_tc[this.track_repair_wagon_num].GetRepairWagonParams(out DT_data.strelaAnim, out DT_data.reloadAnim);
			}
			data.DummyTrains.Add(this.name, DT_data);
		}
	}

	//wagon ids for controls (GetWagonByID, saves)
	public void set_wagons_ids(){
		// For example, train 7, wagon 3 gives wagon_id 7003; the ids stay distinct across trains
		// while a train has fewer than 1000 wagons.
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_tc[i].train_id = train_id;
			wagon_tc[i].train_id_current = train_id;
			wagon_tc[i].wagon_id = train_id * 1000 + i;
		}
	}
	public void AddWagonsToDictionary(ref Dictionary<int, TrainCollisionMain> wagon_tc_dictionary){
		for (int i = 0; i < Real_wagon_count; i++) {
			// An id already present keeps its first wagon.
			if (!wagon_tc_dictionary.ContainsKey(wagon_tc[i].wagon_id)){
				wagon_tc_dictionary.Add(wagon_tc[i].wagon_id, wagon_tc[i]);
			}
		}
	}

	/// <summary>
	/// Drops the held reservation, then finds the next signal and sets the switches again from the
	/// current head point.
	/// </summary>
	public void reinit_block_points(){
		dereserve();
		set_next_block_point();
	}

	//ближайший семафор впереди, стрелки за ним и точка следующего блока
	void set_next_block_point(){
		// Walks forward from cur to the first point with a signal. control_sec stops the walk
		// after 100000 steps, so a path with no signal ends on whatever point was reached.
		int s = cur;
		int inc = increment;
		int control_sec = 0;
		while (semaphore[s] == -1 && control_sec < 100000){
			pathanalizer.get_next_point(s, inc, out s, out inc);
			control_sec++;
		}
		next_semaphore = s;
		next_semaphore_increment = inc;
		// At a signal whose station_border is -10, no way is set and next_block_point stays on the
		// signal itself. dist_to_stop then never reserves, and FixedUpdate turns the train round
		// once it stands near the signal.
		if (station_border[next_semaphore] == -10){
			next_block_point = next_semaphore;
			return;
		}
		set_way(next_semaphore, next_semaphore_increment);
		// next_block_point becomes the first point past the signal, the point that
		// reserve_next_block later reserves.
		pathanalizer.get_next_point(next_semaphore, next_semaphore_increment, out next_block_point, out inc);
	}

	void set_way(int semaphore_point, int semaphore_increment){
		int next_next_semaphore;
		bool need_to_skip_train_behind;
		// Only next_next_block_point is kept from these calls; reserved_point is updated only by
		// the station 1/2 variant.
		switch (station_type_to_use){
			case 1:
			case 2:
				next_next_block_point = pathanalizer.set_switch_to_free_way_and_find_next_block_point_station_1_2_priority(semaphore_point, semaphore_increment, train_id, is_electric, going_from_trafic_jam, station_type_to_use, out next_next_semaphore, ref reserved_point, speed_max, out need_to_skip_train_behind);
				break;
			case 3:
				next_next_block_point = pathanalizer.set_switch_to_free_way_and_find_next_block_point_station_3_priority(semaphore_point, semaphore_increment, train_id, is_electric, going_from_trafic_jam, not_turn_to_station, out next_next_semaphore);
				break;
			default:
				next_next_block_point = pathanalizer.set_switch_to_free_way_and_find_next_block_point(semaphore_point, semaphore_increment, train_id, is_electric, going_from_trafic_jam, out next_next_semaphore, speed_max, out need_to_skip_train_behind);
				break;
		}
	}

	/// <summary>
	/// Called from first_axis_pos for each passed point that has a signal; s is that point and
	/// inc_s the direction in which it was passed.
	/// </summary>
	void semaphore_passed(int s, int inc_s){
		pathanalizer.occupy(cur, train_id);
		reserved = false;
		// A station_border equal to the passing direction means entering the station that way; the
		// station data are read from entry [0] of each array.
		if (station_border[s] == inc_s){
			station = true;
			station_type_cur = station_type[s][0];
			station_num_cur = station_number[s][0];
			station_path_cur = station_path_number[s][0];
			// 0 means a stop is due and station_stop_coroutine will count up from it; -1 means no
			// stop.
			station_stop_state = station_type_cur == station_type_to_use ? 0 : -1;
		} else {
			station = false;
			station_stop_state = -1;
		}
		speed_limit_in_block_cur = speed_limit_in_block[s][0];
		speed_max_cur = (speed_limit_in_block_cur > 0 && speed_limit_in_block_cur < speed_max) ? speed_limit_in_block_cur : speed_max;
		// After reverse_and_go_away sets the count to 3, the flag ends at the third signal passed.
		if (going_from_trafic_jam){
			semaphores_to_go_away--;
			if (semaphores_to_go_away <= 0){ going_from_trafic_jam = false; }
		}
		set_next_block_point();
	}

	//расстояние до точки, где надо остановиться; пока следующий блок свободен, он зарезервирован этим поездом
	float dist_to_stop(){
		// A stop is needed only when a station stop is pending, the signal is a -10 one, or the
		// next block cannot be reserved. A successful reservation returns MaxValue, so the train
		// runs on. A failed one drops any earlier reservation.
		if (!(station && station_stop_state >= 0) && station_border[next_semaphore] != -10){
			if (reserve_next_block()){
				return float.MaxValue;
			}
			dereserve();
		}
		// Straight-line distance, not along the track; it becomes negative once the head is past
		// the stop point.
		return Vector3.Magnitude(points[next_semaphore] - pos) - dist_to_semaphore;
	}

	/// <summary>
	/// Takes accel*fixedDeltaTime off the speed, never below 0; for example, accel 2 with a step of
	/// 0.02 removes 0.04 per step.
	/// </summary>
	void brake(float accel){
		engine_force_mult = 0f;
		speed = speed > accel * Time.fixedDeltaTime ? speed - accel * Time.fixedDeltaTime : 0f;
	}

	private void FixedUpdate(){
		// Air resistance grows with v² and friction with v; at speed 20 they are 0.4*400 = 160 and
		// 12*20 = 240.
		this.force_air_resistance = this.koef_air_resistance * this.speed * this.speed;
		this.force_friction = this.koef_friction * this.speed;
		if (is_electric){
			power_mult = pathanalizer.get_current_point_electricity(cur, electricity_type);
		} else {
			power_mult = 1f;
		}
		float dist = float.MaxValue;
		// A crashed or breaking-down train only coasts down; speed changes by the net force
		// divided by the summed wagon mass.
		if (train_collided || brakedown_train_running){
			engine_force_mult = 0f;
			R_force = - force_friction - force_air_resistance - crash_brake_force;
			speed += R_force / mass;
		} else if (speed_sign == -1 || emergency_stop_running || reverse_and_go_away_running || repair_track_running){
			brake(brake_accel);
		} else {
			dist = dist_to_stop();
			float dist_brake = dist;
			if (target_obj_num != -1){
				pos_temp = target_pos - wagon_pos[track_repair_wagon_num];
				if (Vector3.Dot(pos_temp, wagon_dir[track_repair_wagon_num]) > 0f){
					dist_brake = Mathf.Min(dist, pos_temp.magnitude);
				}
			}
			// v²/(2d) is the deceleration that stops the train in distance d; for example, v=10
			// and d=20 give 2.5, which is at least brake_accel 2, so the train brakes at 2.5.
			// Below 0.5 the train stops at once.
			if (dist_brake < 0.5f){
				brake(float.MaxValue);
			} else if (speed * speed / (2f * dist_brake) >= brake_accel){
				brake(speed * speed / (2f * dist_brake));
			} else if (speed < speed_max_cur){
				engine_force_mult = 1f;
				R_force = engine_force * engine_force_mult * power_mult - force_friction - force_air_resistance - crash_brake_force;
				speed += R_force / mass;
			} else if (speed > speed_max_cur + 2f){
				brake(brake_accel * 0.5f);
			} else {
				engine_force_mult = 0f;
				R_force = - force_friction - force_air_resistance - crash_brake_force;
				speed += R_force / mass;
			}
		}
		// A backward run ends at standstill: the train goes forward again, and the block points
		// are rebuilt unless it has crashed.
		if (speed <= 0f){
			speed = 0f;
			if (speed_sign == -1){
				speed_sign = 1;
				first_axis = new delegate_first_axis(this.first_axis_pos);
				if (!train_collided){ reinit_block_points(); }
			}
		}

		// Distance to cover in this step.
		calc_speed = speed * Time.fixedDeltaTime;
		pos = first_axis();
		place_wagons();
		// place_wagons sets sec_point to the last axis, which leave_passed_blocks then uses to
		// free the blocks behind.
		leave_passed_blocks();

		// dist stays MaxValue unless the normal drive branch measured a stop distance, so the
		// station stop and the turning round fire only when the train has stopped within 5 of its
		// signal.
		if (speed < 0.01f && !train_collided && !brakedown_train_running && speed_sign == 1){
			if (station && station_stop_state >= 0 && !station_loading && dist < 5f){
				StartCoroutine(station_stop_coroutine());
			} else if (station_border[next_semaphore] == -10 && station_stop_state == -1 && dist < 5f){
				reverse_direction();
			}
			// Repair begins once the stopped repair wagon is within 10 of the target.
			if (target_obj_num != -1 && !repair_track_running && Vector3.Distance(target_pos, wagon_pos[track_repair_wagon_num]) < 10f){
				StartCoroutine(repair_track_coroutine(true));
			}
		}
	}

	//положение вагонов по пройденным точкам
	void place_wagons(){
		// Each axis is found a fixed distance behind the previous one by walking back along
		// points_passed from points_passed_wagon_cur, and axis_pos occupies the block of the point
		// reached. Crashed wagons are still measured but left to physics. The last axis ends in
		// pos_for_reverse, which becomes the head after reverse_direction.
		axis_P = pos;
		points_passed_wagon_cur = points_passed_cur;
		for (int i = 0; i < Real_wagon_count; i++) {
			pos_temp = axis_pos(first_axis_distance[i], axis_P);
			// Velocity comes from the displacement per step, so a wagon that crashes keeps the
			// train's motion.
			Vector3 wagon_vel = (pos_temp - wagon_pos[i]) / Time.fixedDeltaTime;
			wagon_pos[i] = pos_temp;
			wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
			axis_P = axis_pos(second_axis_distance[i], pos_temp);
			wagon_pos_2[i] = axis_P;
			wagon_dir[i] = pos_temp - axis_P;
			if (!wagon_collided[i]) {
				wagon[i].velocity = wagon_vel;
				wagon[i].transform.position = pos_temp;
				// The wagon's forward axis points from its first axis back to its second.
				wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
			}
		}
		axis_P = axis_pos(last_axis_distance, axis_P);
		pos_for_reverse = axis_P;
	}

	/// <summary>
	/// cur is the next point ahead of the head. When the step reaches it, each point reached is
	/// pushed into the ring (points_passed_cur wraps from own_points_passed_count+1 to 0), a signal
	/// there calls semaphore_passed, and the leftover distance is laid along the new segment. For
	/// example, with 0.3 to cur, a step of 0.5 and a segment of 1, the head ends 0.2 past the old
	/// cur.
	/// </summary>
	Vector3 first_axis_pos(){
		pos_temp = points[cur] - pos;
		float dist = pos_temp.magnitude;
		if (dist < calc_speed){
			float control_dist = 0f;
			while (dist < calc_speed){
				points_passed_cur = points_passed_cur > own_points_passed_count ? 0 : points_passed_cur + 1;
				points_passed[points_passed_cur] = cur;
				points_passed_increment[points_passed_cur] = increment;
				pathanalizer.get_next_point(cur, increment, out cur, out increment);
				if (semaphore[points_passed[points_passed_cur]] != -1){
					semaphore_passed(points_passed[points_passed_cur], points_passed_increment[points_passed_cur]);
				}
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[points_passed[points_passed_cur]] + Vector3.ClampMagnitude(points[cur] - points[points_passed[points_passed_cur]], control_dist);
		}
		// Tiny steps and a head already on cur return pos unchanged, so the division never uses a
		// zero distance.
		if (calc_speed < 0.00001f){
			return pos;
		}
		if (dist > 0.000001f){
			return pos + pos_temp * calc_speed / dist;
		}
		return pos;
	}

	/// <summary>
	/// Moves back toward the last passed point; when the step reaches it, step_back_over_points
	/// walks the ring backwards.
	/// </summary>
	protected override Vector3 first_axis_pos_backward(){
		float dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
		if (dist < calc_speed){
			return step_back_over_points(dist);
		}
		if (calc_speed < 0.001f){
			return pos;
		}
		return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos) * calc_speed;
	}

	/// <summary>
	/// Wagon 0 hangs its first axis first_axis behind the head; mass is the sum over all wagons.
	/// </summary>
	void set_axis_distances(){
		mass = 0f;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (i == 0) {
				first_axis_distance[i] = wagon_tc[i].first_axis;
			} else {
				// For example, a previous third_axis of 2, a first_axis of 3 and a gap of 0.4 give
				// 5.4 from the previous wagon's second axis point.
				first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + this.between_wagon_distance;
			}
			second_axis_distance[i] = wagon_tc[i].second_axis;
			mass += wagon_tc[i].mass;
		}
		last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
	}

	/// <summary>
	/// The wagon's Bad_colliders are off while reverseByWagon moves its child and collider, and are
	/// turned on again afterwards.
	/// </summary>
	void reverse_wagon(int index){
		if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0) {
			for (int j = 0; j < wagon_tc[index].Bad_colliders.Length; j++) {
				wagon_tc[index].Bad_colliders[j].enabled = false;
			}
		}
		reverseByWagon(index);
		if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0) {
			for (int j = 0; j < wagon_tc[index].Bad_colliders.Length; j++) {
				wagon_tc[index].Bad_colliders[j].enabled = true;
			}
		}
	}

	//порядок вагонов наоборот
	void reverse_wagons(){
		// For 5 wagons, number_half is 2: swaps 0↔4 and 1↔3, and 2 swaps with itself. For 4
		// wagons, number_half is 1: swaps 0↔3 and 1↔2.
		int number_half = (Real_wagon_count - 1) / 2;
		for (int i = 0; i <= number_half; i++) {
			tempwagon = this.wagon[i];
			this.wagon[i] = this.wagon[Real_wagon_count - 1 - i];
			this.wagon[Real_wagon_count - 1 - i] = tempwagon;

			tempwagon_tc = wagon_tc[i];
			wagon_tc[i] = wagon_tc[Real_wagon_count - 1 - i];
			wagon_tc[Real_wagon_count - 1 - i] = tempwagon_tc;
		}
		track_repair_wagon_num = -1;
		// Index, collided flag and the repair wagon index are taken again from each wagon because
		// the arrays were reordered.
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_tc[i].index = i;
			wagon_collided[i] = wagon_tc[i].collided;
			reverse_wagon(i);
			if (wagon_tc[i].track_repair_wagon){
				track_repair_wagon_num = i;
			}
		}
		set_axis_distances();
		reversed = !reversed;
		reversed_int = reversed ? -1 : 1;
	}

	//разворот на месте: голова становится хвостом
	protected override void reverse_direction(){
		// Stops, drops the reservation, flips the wagons, then flips the ring;
		// reverse_passed_points uses points_passed_wagon_cur from the last place_wagons, so it
		// must run before the wagons are placed again.
		speed = 0f;
		calc_speed = 0f;
		dereserve();
		reverse_wagons();

		reverse_passed_points();

		pos = pos_for_reverse;
		place_wagons();
		// A pending station stop is cleared, so it is not taken after turning.
		station_stop_state = -1;
		if (!train_collided){
			set_next_block_point();
		}
	}

	//разворот и уход от пробки (TrainChecker), по просьбе игрока
	public void reverse(){
		// Starts only once at a time and never for a crashed train.
		if (!reverse_and_go_away_running && !train_collided){
			StartCoroutine(reverse_and_go_away());
		}
	}
	IEnumerator reverse_and_go_away(){
		reverse_and_go_away_running = true;
		// While the flag is set, FixedUpdate brakes, so this waits for standstill.
		while (speed > 0.01f && !train_collided){
			yield return null;
		}
		if (!train_collided){
			reverse_direction();
			going_from_trafic_jam = true;
			// For the next three signals, going_from_trafic_jam is passed to PathAnalizer's switch
			// setters.
			semaphores_to_go_away = 3;
		}
		reverse_and_go_away_running = false;
	}

	//путь занят блокирующим предметом: перевести стрелку своего блока в обход
	public void FindTheWayFromBlocker(){
		int block_point_increment;
		// Gets the start point of the current block, lets PathAnalizer turn that block's switch
		// (the electric variant for electric trains), then rebuilds the reservation and way from
		// there.
		int block_point = pathanalizer.init_block_point(this.cur, this.increment, this.train_id, out block_point_increment);
		if (is_electric){
			pathanalizer.check_if_need_to_turn_electric(block_point, block_point_increment, train_id);
		} else {
			pathanalizer.check_if_need_to_turn(block_point, block_point_increment, train_id);
		}
		reinit_block_points();
	}

	IEnumerator station_stop_coroutine(){
		station_loading = true;
		// One step per second from the current state, so a fresh stop lasts station_stop_time
		// seconds and a loaded one only the rest.
		while (station_stop_state < station_stop_time){
			yield return one_sec_delay;
			station_stop_state++;
		}
		station_stops_count++;
		station_stop_state = -1;
		station_loading = false;
		start_track_measure();
	}

	//поиск путевого замера (вагон с TrackRoughnessFinder)
	void start_track_measure(){
		// Needs both the train flag and the track damage mode; it sets not_turn_to_station, which
		// set_way passes on for station type 3 and which the save keeps.
		if (!trackRoughnessFinderTrain || !ctrl.track_damage_mode){
			return;
		}
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_measure_wagon){
				wagon_tc[i].trackRoughnessFinder.enabled = true;
				not_turn_to_station = true;
			}
		}
	}

	//ремонт пути ботом: цель впереди по ходу
	void find_track_damage(){
		// Works only with a loaded repair wagon and no target yet. It scans up to 300 points
		// ahead, and the first damage object found ends the scan; it is taken only if no train
		// already targets it.
		if (track_repair_wagon_num == -1 || target_obj_num != -1 || !ctrl.track_damage_mode){
			return;
		}
		if (!wagon_tc[track_repair_wagon_num].IsRepairWagonCargoLoaded()){
			return;
		}
		int p = cur;
		int inc = increment;
		for (int i = 0; i < 300; i++) {
			int obj = TrackDamage.TD.FindNearTrackDamageObj(points[p], p);
			if (obj != -1){
				if (TrackDamage.TD.GetTargetTrainID(obj) == -1){
					int target_point;
					TrackDamage.TD.SetAsTarget(obj, train_id, out target_point, out target_pos);
					target_obj_num = obj;
				}
				return;
			}
			pathanalizer.get_next_point(p, inc, out p, out inc);
		}
	}
	/// <summary>
	/// crash_brake_force holds the train during the work. start_repair is false when resuming after
	/// a load, so the wagon's repair is not started twice. The loop checks the damage state once a
	/// second; after it, the target is released and the brake cleared unless the train has crashed.
	/// </summary>
	IEnumerator repair_track_coroutine(bool start_repair){
		repair_track_running = true;
		crash_brake_force = brake_force;
		if (start_repair){
			wagon_tc[track_repair_wagon_num].StartRepairTrackDummy(target_obj_num, near_main_status);
		}
		while (TrackDamage.TD.GetTrackDamageState(target_obj_num) && !train_collided){
			yield return one_sec_delay;
		}
		wagon_tc[track_repair_wagon_num].StartReloadDummy(near_main_status);
		TrackDamage.TD.UnsetTarget(target_obj_num, train_id);
		target_obj_num = -1;
		if (!train_collided){
			crash_brake_force = 0f;
		}
		repair_track_running = false;
	}
	public bool CheckIfBotAlreadyRepairing(int objNum){
		return target_obj_num == objNum && repair_track_running;
	}
	public void ReturnToSimpleMovementIfNotRepair(){
		if (target_obj_num != -1 && !repair_track_running){
			TrackDamage.TD.UnsetTarget(target_obj_num, train_id);
			target_obj_num = -1;
		}
	}

	/// <summary>
	/// Every second: near-player check, then for a running train drop a target that is repaired or
	/// more than 10 behind the repair wagon along its direction, and look for a new one.
	/// </summary>
	IEnumerator check_coroutine(){
		while (true){
			check_near_main();
			if (enabled && !train_collided){
				if (target_obj_num != -1 && !repair_track_running){
					if (!TrackDamage.TD.GetTrackDamageState(target_obj_num) || Vector3.Dot(target_pos - wagon_pos[track_repair_wagon_num], Vector3.Normalize(wagon_dir[track_repair_wagon_num])) < -10f){
						ReturnToSimpleMovementIfNotRepair();
					}
				}
				find_track_damage();
			}
			yield return one_sec_delay;
		}
	}

	void check_near_main(){
		// A crashed train keeps near_main_status once it is true.
		if (train_collided && near_main_status){
			return;
		}
		// Compares squared distances to avoid a square root.
		near_main_status = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.pos - pos) < max_sound_distance * max_sound_distance;
	}
	public void set_near_main(){
		near_main_status = true;
	}

	//игрок подал сигнал: бот отвечает, стоящий перед главным поездом бот уступает дорогу
	public void horn_action(int main_cur, int main_train_id, float distance){
		if (train_collided){
			return;
		}
		audiomanager.Play_Positional_Sound_Parented(svistok, wagon[0].gameObject, max_sound_distance, 1f);
		// The bot gives way only when it stands (below 1), is not loading, its next block is held
		// by the main train, and the main train's point is in that same block.
		if (speed < 1f && !station_loading && pathanalizer.checkoccupator(next_block_point) == main_train_id && points_block[main_cur] == points_block[next_block_point]){
			reverse();
		}
	}
	public void ask_stop_action(){
		if (!emergency_stop_running && !train_collided){
			audiomanager.Play_Positional_Sound_Parented(svistok, wagon[0].gameObject, max_sound_distance, 1f);
			StartCoroutine(emergency_stop());
		}
	}
	public void ask_reverse_action(){
		if (!train_collided){
			audiomanager.Play_Positional_Sound_Parented(svistok, wagon[0].gameObject, max_sound_distance, 1f);
			reverse();
		}
	}
	IEnumerator emergency_stop(){
		emergency_stop_running = true;
		// FixedUpdate brakes while emergency_stop_running is set, so the train stands for
		// emergency_stop_time seconds.
		for (int i = 0; i < emergency_stop_time; i++) {
			yield return one_sec_delay;
		}
		emergency_stop_running = false;
	}

	//поломка (TrainChecker): без тяги до остановки, знак ремонта, затем стоит и ждёт отправки в депо
	public IEnumerator BrakedownTrain(){
		// An IEnumerator, so the caller has to start it as a coroutine; a crashed train ignores
		// it.
		if (train_collided){ yield break; }
		brakedown_train_running = true;
		crash_brake_force = brake_force * 0.3f;
		wagon_tc[0].need_to_station = true;
		SetRepairSign(0);
		if (near_main_status){
			audiomanager.Play_Positional_Sound_Parented(audiomanager.brakedown, wagon[0].gameObject, max_sound_distance, Random.Range(0.45f, 0.6f));
		}
		// Third argument is 1 for electric, 2 for other trains; collision_crash passes 0 for a
		// crash.
		Messages.MES.crash_info(train_id, wagon_tc[0], is_electric ? (byte)1 : (byte)2);
		while (speed > 0.01f && !train_collided){
			yield return null;
		}
		brakedown_train_end();
	}
	/// <summary>
	/// Resumes a breakdown after a load without repeating the sign, sound and message.
	/// </summary>
	IEnumerator brakedown_train_stop(){
		while (speed > 0.01f && !train_collided){
			yield return null;
		}
		brakedown_train_end();
	}
	void brakedown_train_end(){
		brakedown_train_running = false;
		if (train_collided){ return; }
		speed = 0f;
		dereserve();
		// A disabled component gets no more FixedUpdate calls, but its coroutines keep running;
		// check_coroutine therefore tests enabled.
		this.enabled = false;
	}
	public void SetRepairSign(int index){
		// With no free sign, none is set.
		int num = ctrl.FindFreeRepairSign();
		if (num != -1){
			ctrl.SetRepairSignToWagon(num, wagon_tc[index]);
		}
	}

	//подъём сошедших вагонов краном главного поезда
	public void repair_train(){
		if (!repair_train_running){
			StartCoroutine(repair_train_coroutine());
		}
	}
	/// <summary>
	/// Ten one-second steps; the repair aborts and resets the slider if the main train moves (0.1
	/// or faster) or crashes. The slider shows i/10, from 0 to 0.9.
	/// </summary>
	IEnumerator repair_train_coroutine(){
		repair_train_running = true;
		for (int i = 0; i < 10; i++) {
			if (ctrl.train.speed >= 0.1f || ctrl.train.train_collided){
				ctrl.repair_slider_control(0f, false, "");
				repair_train_running = false;
				yield break;
			}
			ctrl.repair_slider_control((float)i / 10f, true, LocalDictionary.dictionary["repair"]);
			yield return one_sec_delay;
		}
		// Crashed wagons go back under path control: flags cleared, gravity off and motion zeroed,
		// then place_wagons puts them on the track, and the train stays disabled.
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_collided[i]){
				wagon_collided[i] = false;
				wagon_tc[i].collided = false;
				wagon[i].useGravity = false;
				wagon[i].velocity = Vector3.zero;
				wagon[i].angularVelocity = Vector3.zero;
			}
		}
		train_collided = false;
		crash_brake_force = 0f;
		speed = 0f;
		place_wagons();
		this.enabled = false;
		ctrl.repair_slider_control(1f, false, "");
		ctrl.RecoveryComplete();
		repair_train_running = false;
	}

	//столкновения (TrainCollisionMain, TrainCollision, rotation_switch)
	public override void crash_wagon(int index){
		// Each wagon crashes only once; crash_smaller_part may call this for wagons already down.
		if (this.wagon_collided[index]) { return; }
		if (this.near_main_status){
			this.audiomanager.Play_Positional_Sound(this.audiomanager.hit_hard, this.wagon_pos[index], this.max_sound_distance, Random.Range(0.3f, 0.7f));
		}
		this.train_collided = true;
		this.wagon_collided[index] = true;
		this.wagon_tc[index].collided = true;
		this.wagon[index].useGravity = true;
		this.collision_crash(index);
	}
	/// <summary>
	/// Moves the train's crash collider to the head position, brakes hard and drops the
	/// reservation; the crash message goes out only for the first crash.
	/// </summary>
	public void collision_crash(int index){
		CrashCollidersManager.CCM.SetCollider(this.pos, this.train_id, this.wagon_tc[index]);
		this.crash_brake_force = this.brake_force * 1.5f;
		this.wagon_tc[index].need_to_station = true;
		dereserve();
		if (this.first_collision){
			this.first_collision = false;
			Messages.MES.crash_info(this.train_id, this.wagon_tc[index], 0);
		}
	}
	public void collision(int index){
		// Speed is the average of the wagon's real displacement per step and its rigidbody
		// velocity, with the vertical part cut to 10%, projected on the wagon's direction.
		Vector3 wagon_collision_vel = (wagon[index].position - wagon_pos[index]) / Time.fixedDeltaTime;
		wagon_collision_vel = (wagon_collision_vel + wagon[index].velocity) / 2f;
		wagon_collision_vel.y *= 0.1f;
		speed = (Vector3.Dot(wagon_collision_vel, wagon_dir[index])) / wagon_dir[index].magnitude;
		// A negative projection sends the train backward with the positive magnitude as speed.
		if (speed < 0f) {
			speed *= -1f;
			speed_sign = -1;
			first_axis = new delegate_first_axis(this.first_axis_pos_backward);
			engine_force_mult = 0f;
		} else {
			speed_sign = 1;
			first_axis = new delegate_first_axis(this.first_axis_pos);
		}
		// A crashed train that has slowed below 1.5 gets a fixed 15000 brake.
		if (train_collided && speed < 1.5f) { crash_brake_force = 15000f; }
	}

	private void Awake(){
		if (!this.is_electric){
			electricity_type = 0;
		}
		// Each child is one wagon with a Rigidbody and a TrainCollisionMain, head first in child
		// order.
		Real_wagon_count = transform.childCount;
		wagon = new Rigidbody[Real_wagon_count];
		wagon_tc = new TrainCollisionMain[Real_wagon_count];
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i] = transform.GetChild(i).GetComponent<Rigidbody>();
			wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>();
		}
		wagon_pos = new Vector3[Real_wagon_count];
		wagon_pos_2 = new Vector3[Real_wagon_count];
		wagon_dir = new Vector3[Real_wagon_count];
		wagon_collided = new bool[Real_wagon_count];
		first_axis_distance = new float[Real_wagon_count];
		second_axis_distance = new float[Real_wagon_count];
		// Ring length is own_points_passed_count+2, 242 by default.
		points_passed = new int[own_points_passed_count + 2];
		points_passed_increment = new int[own_points_passed_count + 2];
		// The path is the PathAnalizer on the GameObject named "path".
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
	}

	public void Start(){
		this.take_path_arrays();
		this.speed_limit_in_block = this.pathanalizer.speed_limit_in_block;
		ctrl = controls.CTRL;
		audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
		max_sound_distance = audiomanager.max_main_sound_distance;

		// A train marked reversed has its wagon order flipped at start.
		if (reversed){
			reverse_wagons();
		}
		track_repair_wagon_num = -1;
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i].gameObject.SetActive(true);
			wagon_tc[i].collided = false;
			wagon_tc[i].index = i;
			wagon_tc[i].need_to_station = false;
			wagon_tc[i].has_broken_wheels = false;
			wagon[i].velocity = Vector3.zero;
			wagon[i].angularVelocity = Vector3.zero;
			wagon[i].useGravity = false;
			wagon[i].isKinematic = false;
			if (wagon_tc[i].track_repair_wagon){
				track_repair_wagon_num = i;
				wagon_tc[i].RestartTrackRepairWagon();
			}
		}
		// A fresh array, so no wagon starts crashed.
		wagon_collided = new bool[Real_wagon_count];
		set_axis_distances();

		first_collision = true;
		train_collided = false;
		train_hidden = false;
		first_axis = new delegate_first_axis(this.first_axis_pos);
		speed_sign = 1;
		speed = 0f;
		calc_speed = 0f;
		engine_force_mult = 0f;
		crash_brake_force = 0f;
		speed_limit_in_block_cur = -1;
		speed_max_cur = speed_max;
		reserved = false;
		reserved_point = -1;
		station = false;
		station_loading = false;
		station_stop_state = -1;
		station_stops_count = 0;
		going_from_trafic_jam = false;
		reverse_and_go_away_running = false;
		repair_train_running = false;
		brakedown_train_running = false;
		emergency_stop_running = false;
		not_turn_to_station = false;
		target_obj_num = -1;
		repair_track_running = false;

		// The head starts on start_cur, and reinit_passed_points fills the ring behind it so the
		// wagons can be hung. Velocities are zeroed again because place_wagons derived them from
		// the old wagon_pos. lastpoint and lastblock come from the last axis that place_wagons
		// found.
		cur = start_cur;
		increment = start_increment;
		pos = points[cur];
		reinit_passed_points();
		pathanalizer.occupy(cur, train_id);
		place_wagons();
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i].velocity = Vector3.zero;
		}
		lastpoint = points_passed[sec_point];
		lastblock = points_block[points_passed[sec_point]];
		set_next_block_point();
		enabled = true;
		check_near_main();
		start_track_measure();
		StartCoroutine(check_coroutine());
	}
}
