using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Free train: uncoupled wagons, or a train nobody drives, rolling along the points of PathAnalizer.
//The same path following as MainTrain (points_passed, cur, increment, axis_pos), without an engine:
//its speed comes from a push (collision), the slope (G_force_mult) and the retarder of the hump (brake_on_braker_run);
//it stops before a block that another train, a blocker or a closed station entrance holds.
public class FreeTrain : AiTrain, IDataPersistence {

	/// <summary>
	/// Length of every per-wagon array made by init_arrays. Awake takes it from DataSettings,
	/// set_pos_for_editor uses the child count when the arrays are still missing, and Add_Wagons
	/// stops copying at this many children.
	/// </summary>
	int Max_wagon_count = 60;
	public static int points_passed_count = 240; //the last own_points_passed_count set, for PathAnalizer
	public bool base_train;
	public bool allow_train_switch = false;
	/// <summary>
	/// When set, Start gives G_force_mult 0, so the slope never drives the train. init_wagons also
	/// skips the reversed_at_start turn, and the wagons keep their is_mt_train link.
	/// </summary>
	public MainTrain maintrainMirror;
	/// <summary>
	/// reverse mirrors both this and index_for_target: with 5 wagons, disconnect_index 1 becomes 4
	/// and index_for_target 0 becomes 4.
	/// </summary>
	public int disconnect_index = 1;
	public int index_for_target = 0;
	public int texture_version;
	public int lightshift_is_required = 999999;
	/// <summary>
	/// Target number of cargo wagons for Add_Wagons; LoadData and SaveData carry it.
	/// </summary>
	public int bornWagonCount = -1;

	//main_collision_pos
	public Vector3 main_collision_pos;
	/// <summary>
	/// Filled by collision with the rear end while main_collision_pos gets the front end; reverse
	/// swaps the two so each stays tied to the same physical end.
	/// </summary>
	Vector3 main_collision_pos_back;
	public bool last_collided_with_main;

	//wagons
	[System.NonSerialized]
	public GameObject[] wagon_parent;
	/// <summary>
	/// Gap along the path from the previous axle position to this wagon's front axle. For wagon 0
	/// it is measured from pos; for the others it is the third_axis of the wagon ahead plus this
	/// wagon's first_axis plus between_wagon_distance, e.g. 2 + 2 + 1 gives 5.
	/// </summary>
	[System.NonSerialized]
	public float[] first_axis_distance;
	/// <summary>
	/// Distance from a wagon's front axle to its rear axle, copied from
	/// TrainCollisionMain.second_axis.
	/// </summary>
	[System.NonSerialized]
	public float[] second_axis_distance;
	/// <summary>
	/// Distance from the last wagon's rear axle to the rear end of the train, whose position
	/// becomes pos_for_reverse.
	/// </summary>
	public float last_axis_distance;
	/// <summary>
	/// Total of all layout distances, summed by setpos.
	/// </summary>
	float length;

	//collided
	public bool not_hide_after_crash = false;
	/// <summary>
	/// Extra braking force subtracted in FixedUpdate. Since the force sum is divided by mass, mass
	/// * 0.2 takes 0.2 off the speed each step. It is set by collision_crash and collision, and
	/// zeroed by the repair coroutine, Start and InitToAnotherTrain.
	/// </summary>
	float crash_brake_force = 0f;

	//lights, doors
	public bool headlight_status = false;
	public bool insidelight_status = false;
	public bool doors_status = false;
	public bool doors_moving = false;
	public float door_anim = 0f;

	//speed and forces
	public float G_force_mult = 1f;
	/// <summary>
	/// Sum over the wagons of the vertical part of the unit vector from front to rear axle, times
	/// the wagon mass. It is positive when the rears sit higher, and FixedUpdate turns that into a
	/// push towards the front end.
	/// </summary>
	private float G_force;
	float koef_air_resistance = 0.4f;
	/// <summary>
	/// Per step, koef_friction * speed / mass is lost, plus koef_air_resistance * speed² / mass
	/// from air drag.
	/// </summary>
	float koef_friction = 12f;
	float rolling_resistance = 0.0003f; //speed lost per FixedUpdate step on a level track
	/// <summary>
	/// Compared in FixedUpdate with the slope's speed gain per step, 0.3 * G_force * G_force_mult /
	/// mass.
	/// </summary>
	float static_friction = 0.0015f; //a standing train starts rolling by itself only on a steeper slope
	float stop_decel = 1f; //deceleration before a red signal, m/s2
	float stop_gap = 2f; //distance kept to an occupied block
	/// <summary>
	/// Makes FixedUpdate lay the wagons out once even when the train stands; FixedUpdate clears it
	/// after the layout.
	/// </summary>
	public bool need_to_recalculate_pos = false;
	/// <summary>
	/// While true, small_step keeps adding to posXd, posYd and posZd instead of starting from the
	/// float pos. Larger steps, point crossings, stops, collisions and reverse set it false, so the
	/// next small step reseeds from pos.
	/// </summary>
	bool lastCalculationWasDouble = false;
	double posXd = 0, posYd = 0, posZd = 0;

	//semaphores
	bool semaphore_passed = false;
	//stations
	int[][] station_side;
	/// <summary>
	/// station_side comes from PathAnalizer in Start and is read at index [point][0]. These *_cur
	/// fields name the station the train is at: first_axis_pos sets them when it crosses a station
	/// border point in its own direction, setpos and reverse set them through station_init, and the
	/// repair and door code read them.
	/// </summary>
	[System.NonSerialized]
	public int station_side_cur;
	[System.NonSerialized]
	public int station_type_cur = -1;
	[System.NonSerialized]
	public int station_number_cur = 1;
	[System.NonSerialized]
	public int station_path_number_cur = 1;

	//axis_pos
	public int last_cur;
	/// <summary>
	/// Offset in metres from start_cur used by set_start_points. Below -0.1 the front axle is moved
	/// back, above 0.1 it is moved forward, and anything between leaves it on the point.
	/// </summary>
	public float start_speed;
	[System.NonSerialized]
	public Vector3 axis_P;

	ObjectsGenerator objgen;

	//coupling
	public bool freetrain_move_to_right_distance_running = false;

	//repair
	public bool repair_train_functionality_running = false;

	//brake_on_braker
	bool brake_on_braker_running = false;
	/// <summary>
	/// Ramp value of the retarder coroutine, rising from 0 to 1 in about one second;
	/// brake_on_braker_run resets it to 0.
	/// </summary>
	float brake_on_braker_anim;
	float braker_speed_limit;

	//save-load system
	public void LoadData(ref GameData data){
		// Only a train whose object name is a key in the save is restored; the others keep the
		// state that Start gave them.
		if (data.FreevreRa.ContainsKey(this.name)){
			FreeTrainData FT_data = data.FreevreRa[this.name];
			this.enabled = FT_data.enabled;
			this.train_id = FT_data.train_id;
			this.Real_wagon_count = FT_data.Real_wagon_count;
			this.disconnect_index = FT_data.disconnect_index;
			this.index_for_target = FT_data.index_for_target;
			this.reversed = FT_data.reversed;
			// reversed_int is not stored and is rebuilt from reversed.
			this.reversed_int = this.reversed ? -1 : 1;
			this.headlight_status = FT_data.headlight_status;
			this.insidelight_status = FT_data.insidelight_status;
			this.wagon_collided = FT_data.wagon_collided;
			this.train_collided = FT_data.train_collided;
			this.last_collided_with_main = FT_data.last_collided_with_main;
			this.speed = FT_data.speed;
			this.speed_sign = FT_data.speed_sign;
			this.increment = FT_data.increment;
			this.texture_version = FT_data.texture_version;
			this.bornWagonCount = FT_data.bornWagonCount;
			this.station_side_cur = FT_data.station_side_cur;
			this.station_number_cur = FT_data.station_number_cur;
			this.station_path_number_cur = FT_data.station_path_number_cur;
			this.station_type_cur = FT_data.station_type_cur;
			this.cur = FT_data.cur;
			this.start_cur = FT_data.start_cur;
			this.start_increment = FT_data.start_increment;
			this.start_speed = FT_data.start_speed;
			this.pos = FT_data.pos;
			this.pos_for_reverse = FT_data.pos_for_reverse;
			this.points_passed = FT_data.points_passed;
			this.points_passed_increment = FT_data.points_passed_increment;
			this.points_passed_cur = FT_data.points_passed_cur;
			// The buffer length from the save fixes the wrap point. init_arrays makes the buffer
			// own_points_passed_count + 2 long, so the count is the length minus 2, and the shared
			// static follows it.
			points_passed_count = own_points_passed_count = this.points_passed.Length - 2;
			this.next_block_point = FT_data.next_block_point;
			this.lastblock = FT_data.lastblock;
			this.lastpoint = FT_data.lastpoint;
			this.first_axis_distance = FT_data.first_axis_distance;
			this.doors_status = FT_data.doors_status;
			this.doors_moving = FT_data.doors_moving;
			this.door_anim = FT_data.door_anim;
			this.G_force_mult = FT_data.G_force_mult;
			this.repair_train_running = FT_data.repair_train_running;
			this.repair_train_functionality_running = FT_data.repair_train_functionality_running;
			this.brake_on_braker_running = FT_data.brake_on_braker_running;
			this.brake_on_braker_anim = FT_data.brake_on_braker_anim;
			this.braker_speed_limit = FT_data.braker_speed_limit;
			this.reserved = false;

			// Runs after points_passed and the point fields are restored, so it works on the
			// loaded values.
			if (DataPersistenceManager.DPM.loadPointsReferenceRequired){
				this.points_to_ref_points();
			}

			// The saved door list has entries only for wagons with doors, in wagon order, so a
			// separate index walks it.
			int wagon_door_num = 0;
			for (int j = 0; j < this.Real_wagon_count; j++) {
				// Wagons are found again by the ids that set_wagons_ids gave them, so the ids must
				// match those in use when the game was saved.
				this.wagon_tc[j] = controls.CTRL.GetWagonByID(FT_data.wagon_id[j]);
				this.wagon[j] = this.wagon_tc[j].GetComponent<Rigidbody>();
				this.wagon_parent[j] = this.wagon[j].transform.GetChild(0).gameObject;
				this.wagon_tc[j].train_id_current = FT_data.wagon_train_id_current[j];
				this.wagon_tc[j].is_mt_train = FT_data.wagon_is_mt_train[j];
				if (!this.wagon_tc[j].is_mt_train) {
					this.wagon_tc[j].mt_this_train = null;
				}
				if (FT_data.trainIsBase[j]){
					this.wagon_tc[j].ft = this;
				}
				if (FT_data.trainIsControlling[j]){
					this.wagon_tc[j].ftcur = this;
				}
				this.wagon_tc[j].userType = FT_data.userType[j];
				this.wagon_tc[j].cargoLoaded = FT_data.cargoLoaded[j];
				this.wagon_tc[j].need_to_station = FT_data.need_to_station[j];
				this.wagon_tc[j].has_broken_wheels = FT_data.has_broken_wheels[j];
				// The values 0, 1 and 2 pick the collision handler; any other value leaves the
				// wagon's current one.
				switch (FT_data.collision_type[j]){
					case 0:
						this.wagon_tc[j].set_collision_func_to_main();
						break;
					case 1:
						this.wagon_tc[j].set_collision_func_to_free_simple();
						break;
					case 2:
						this.wagon_tc[j].set_collision_func_to_dummy();
						break;
				}
				if (this.enabled){
					// If a wagon's present facing differs from the saved one, reverseByWagon turns
					// it to match.
					if (this.wagon_tc[j].reversed_int != FT_data.wagon_reversed_int[j]){
						this.reverseByWagon(j);
					}
					this.wagon_tc[j].index = j;
					this.wagon_tc[j].alreadyLoaded = true;
					this.second_axis_distance[j] = this.wagon_tc[j].second_axis;
					if (this.wagon_tc[j].allow_door_open){
						this.wagon_tc[j].doors_status = this.doors_status;
						this.wagon_tc[j].door_anim = FT_data.wagon_door_anim[wagon_door_num];
						wagon_door_num++;
					}
				}
			}
			if (this.Real_wagon_count > 0){
				// first_axis_distance comes from the save, but the second and last axle distances
				// are read back from the wagons.
				this.last_axis_distance = this.wagon_tc[this.Real_wagon_count - 1].third_axis;
			}
			this.calc_speed = 0f;
			if (this.enabled && this.Real_wagon_count > 0){
				this.lastCalculationWasDouble = false;
				// The delegate must match speed_sign, as collision and FixedUpdate keep it.
				if (this.speed_sign == -1) {
					this.first_axis = new delegate_first_axis(this.first_axis_pos_backward);
				} else {
					this.first_axis = new delegate_first_axis(this.first_axis_pos);
				}
				// setpos rebuilds positions, mass, G_force, block occupation and station data from
				// the restored pos and buffer. It skips crashed wagons, which are then given their
				// saved rigidbody state.
				this.setpos();
				for (int j = 0; j < this.Real_wagon_count; j++){
					this.wagon[j].gameObject.SetActive(FT_data.wagonGameObjectActive[j]);
					if (this.wagon_collided[j]){
						this.wagon_tc[j].SetCollidedProperties();
						this.wagon[j].transform.position = FT_data.wagonRBPosition[j];
						this.wagon[j].transform.rotation = FT_data.wagonRBRotation[j];
						this.wagon[j].velocity = FT_data.wagonRBVelocity[j];
						this.wagon[j].angularVelocity = FT_data.wagonRBAngularVelocity[j];
					}
					if (this.wagon_tc[j].allow_door_open){
						// A wagon's door side is the train's side times the wagon's facing times
						// the train's facing: side 1 on a turned wagon (-1) of an unturned train
						// (1) gives -1.
						this.wagon_tc[j].station_side_cur = this.station_side_cur * this.wagon_tc[j].reversed_int * this.reversed_int;
						this.wagon_tc[j].door_animation();
					}
				}
				if (this.train_collided){
					this.collision_crash();
				}
				if (this.doors_moving){
					this.StartCoroutine("open_door_coroutine");
				}
				if (this.repair_train_running){
					this.repair_train_running = false;
					this.StartCoroutine("repair_train_coroutine");
				}
				if (this.repair_train_functionality_running){
					this.StartCoroutine("repair_train_functionality_coroutine");
				}
				if (this.brake_on_braker_running){
					this.StartCoroutine("brake_on_braker");
				}
				this.CoupleActionWithWagon();
			}
		}
	}
	/// <summary>
	/// Writes an entry only when none exists yet under this object's name, so a second train with
	/// the same name would not be stored. The rigidbody pose and velocities are written only for
	/// crashed wagons, because LoadData reads them only for those. Door values are written only for
	/// wagons with doors, which matches the counter in LoadData, and ft_train_id holds -1 for a
	/// wagon with no base train.
	/// </summary>
	public void SaveData(ref GameData data){
		if (!data.FreevreRa.ContainsKey(this.name)){
			FreeTrainData FT_data = new FreeTrainData();

			FT_data.enabled = this.enabled;
			FT_data.train_id = this.train_id;
			FT_data.Real_wagon_count = this.Real_wagon_count;
			FT_data.disconnect_index = this.disconnect_index;
			FT_data.index_for_target = this.index_for_target;
			FT_data.reversed = this.reversed;
			FT_data.headlight_status = this.headlight_status;
			FT_data.insidelight_status = this.insidelight_status;
			FT_data.wagon_collided = this.wagon_collided;
			FT_data.train_collided = this.train_collided;
			FT_data.last_collided_with_main = this.last_collided_with_main;
			FT_data.speed = this.speed;
			FT_data.speed_sign = this.speed_sign;
			FT_data.increment = this.increment;
			FT_data.texture_version = this.texture_version;
			FT_data.bornWagonCount = this.bornWagonCount;
			FT_data.station_side_cur = this.station_side_cur;
			FT_data.station_number_cur = this.station_number_cur;
			FT_data.station_path_number_cur = this.station_path_number_cur;
			FT_data.station_type_cur = this.station_type_cur;
			FT_data.cur = this.cur;
			FT_data.start_cur = this.start_cur;
			FT_data.start_increment = this.start_increment;
			FT_data.start_speed = this.start_speed;
			FT_data.pos = this.pos;
			FT_data.pos_for_reverse = this.pos_for_reverse;
			FT_data.points_passed = this.points_passed;
			FT_data.points_passed_increment = this.points_passed_increment;
			FT_data.points_passed_cur = this.points_passed_cur;
			FT_data.next_block_point = this.next_block_point;
			FT_data.lastblock = this.lastblock;
			FT_data.lastpoint = this.lastpoint;
			FT_data.first_axis_distance = this.first_axis_distance;
			FT_data.doors_status = this.doors_status;
			FT_data.doors_moving = this.doors_moving;
			FT_data.door_anim = this.door_anim;
			FT_data.G_force_mult = this.G_force_mult;
			FT_data.repair_train_running = this.repair_train_running;
			FT_data.repair_train_functionality_running = this.repair_train_functionality_running;
			FT_data.freetrain_move_to_right_distance_running = this.freetrain_move_to_right_distance_running;
			FT_data.brake_on_braker_running = this.brake_on_braker_running;
			FT_data.brake_on_braker_anim = this.brake_on_braker_anim;
			FT_data.braker_speed_limit = this.braker_speed_limit;
			FT_data.trainIsControlling = new bool[this.Real_wagon_count];
			FT_data.trainIsBase = new bool[this.Real_wagon_count];
			FT_data.ft_train_id = new int[this.Real_wagon_count];
			FT_data.collision_type = new byte[this.Real_wagon_count];
			FT_data.wagonGameObjectActive = new bool[this.Real_wagon_count];
			FT_data.wagonRBPosition = new Vector3[this.Real_wagon_count];
			FT_data.wagonRBRotation = new Quaternion[this.Real_wagon_count];
			FT_data.wagonRBVelocity = new Vector3[this.Real_wagon_count];
			FT_data.wagonRBAngularVelocity = new Vector3[this.Real_wagon_count];
			FT_data.wagon_id = new int[this.Real_wagon_count];
			FT_data.wagon_train_id_current = new int[this.Real_wagon_count];
			FT_data.wagon_is_mt_train = new bool[this.Real_wagon_count];
			FT_data.userType = new byte[this.Real_wagon_count];
			FT_data.cargoLoaded = new float[this.Real_wagon_count];
			FT_data.need_to_station = new bool[this.Real_wagon_count];
			FT_data.has_broken_wheels = new bool[this.Real_wagon_count];
			FT_data.wagon_reversed_int = new int[this.Real_wagon_count];
			FT_data.wagon_door_anim = new List<float>();
			for (int j = 0; j < this.Real_wagon_count; j++) {
				FT_data.trainIsControlling[j] = this.wagon_tc[j].ftcur == this;
				FT_data.trainIsBase[j] = this.wagon_tc[j].ft == this;
				if (this.wagon_tc[j].ft != null){
					FT_data.ft_train_id[j] = this.wagon_tc[j].ft.train_id;
				} else {
					FT_data.ft_train_id[j] = -1;
				}
				FT_data.collision_type[j] = this.wagon_tc[j].collision_type;
				FT_data.wagonGameObjectActive[j] = this.wagon[j].gameObject.activeSelf;
				if (this.wagon_tc[j].collided){
					FT_data.wagonRBPosition[j] = this.wagon[j].transform.position;
					FT_data.wagonRBRotation[j] = this.wagon[j].transform.rotation;
					FT_data.wagonRBVelocity[j] = this.wagon[j].velocity;
					FT_data.wagonRBAngularVelocity[j] = this.wagon[j].angularVelocity;
				}
				FT_data.wagon_id[j] = this.wagon_tc[j].wagon_id;
				FT_data.wagon_train_id_current[j] = this.wagon_tc[j].train_id_current;
				FT_data.wagon_is_mt_train[j] = this.wagon_tc[j].is_mt_train;
				FT_data.userType[j] = this.wagon_tc[j].userType;
				FT_data.cargoLoaded[j] = this.wagon_tc[j].cargoLoaded;
				FT_data.need_to_station[j] = this.wagon_tc[j].need_to_station;
				FT_data.has_broken_wheels[j] = this.wagon_tc[j].has_broken_wheels;
				FT_data.wagon_reversed_int[j] = this.wagon_tc[j].reversed_int;
				if (this.wagon_tc[j].allow_door_open) { FT_data.wagon_door_anim.Add(this.wagon_tc[j].door_anim); }
			}
			data.FreevreRa.Add(this.name, FT_data);
		}
	}

	//ids of the own wagons (children), for controls.GetWagonByID and the save
	public void set_wagons_ids(){
		// Ids are train_id * 1000 plus the child index, e.g. train 7, child 3 gives 7003. They
		// cover every child, whether or not it counts in Real_wagon_count.
		for (int i = 0; i < transform.childCount; i++) {
			TrainCollisionMain tc = transform.GetChild(i).GetComponent<TrainCollisionMain>();
			tc.train_id = train_id;
			tc.train_id_current = train_id;
			tc.wagon_id = train_id * 1000 + i;
		}
	}
	public void AddWagonsToDictionary(ref Dictionary<int, TrainCollisionMain> wagon_tc_dictionary){
		// An id already in the dictionary is overwritten by this wagon.
		for (int i = 0; i < transform.childCount; i++) {
			TrainCollisionMain tc = transform.GetChild(i).GetComponent<TrainCollisionMain>();
			wagon_tc_dictionary[tc.wagon_id] = tc;
		}
	}
	public void RemoveWagonsFromDictionary(ref Dictionary<int, TrainCollisionMain> wagon_tc_dictionary){
		for (int i = 0; i < transform.childCount; i++) {
			wagon_tc_dictionary.Remove(transform.GetChild(i).GetComponent<TrainCollisionMain>().wagon_id);
		}
	}
	//cargo wagons (trainType == 0) are copied from the last one or removed from the end, until there are bornWagonCount of them
	public void Add_Wagons(){
		// Counts the cargo children first. Copies of the last child, named like it, are added
		// until bornWagonCount is met or the child count reaches Max_wagon_count, and each copy is
		// counted as cargo. Then cargo children are removed from the end until the count is down
		// to bornWagonCount. At least one child must exist for GetChild to succeed.
		int wagons_count = 0;
		for (int i = 0; i < transform.childCount; i++) {
			if (transform.GetChild(i).GetComponent<TrainCollisionMain>().trainType == 0) { wagons_count++; }
		}
		GameObject last_wagon = transform.GetChild(transform.childCount - 1).gameObject;
		while (wagons_count < bornWagonCount && transform.childCount < Max_wagon_count) {
			Instantiate(last_wagon, transform).name = last_wagon.name;
			wagons_count++;
		}
		for (int i = transform.childCount - 1; i >= 0 && wagons_count > bornWagonCount; i--) {
			Transform child = transform.GetChild(i);
			if (child.GetComponent<TrainCollisionMain>().trainType == 0) {
				child.gameObject.SetActive(false);
				// Detaching first removes the child from transform.childCount and GetChild at
				// once, since Destroy removes the object only at the end of the frame.
				child.parent = null;
				Destroy(child.gameObject);
				wagons_count--;
			}
		}
	}
	/// <summary>
	/// Adds both overhangs, the axle base and one coupling gap per wagon, including a gap after the
	/// last one: two wagons with axes 2, 10, 2 and a gap of 1 give 30.
	/// </summary>
	public float calculate_train_length(){
		float train_length = 0f;
		for (int i = 0; i < Real_wagon_count; i++) {
			train_length += wagon_tc[i].first_axis + wagon_tc[i].second_axis + wagon_tc[i].third_axis + between_wagon_distance;
		}
		return train_length;
	}
	public void set_selected_color(){
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_tc[i].set_free_to_selectedcolor();
		}
	}
	/// <summary>
	/// Wagons carrying the given train_id get the selection colour, and all others the default one.
	/// </summary>
	public void set_selected_color_by_train_id(int id){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].train_id == id) {
				wagon_tc[i].set_free_to_selectedcolor();
			} else {
				wagon_tc[i].set_free_to_defaultcolor();
			}
		}
	}
	/// <summary>
	/// The two flags tell whether the wagon has a neighbour ahead (lower index) and behind. The
	/// front wagon gets false, true, the last gets true, false, middle wagons get true, true and a
	/// lone wagon gets false, false. Only wagons flagged coupleActionIsRequired are touched.
	/// </summary>
	public void CoupleActionWithWagon(){
		if (Real_wagon_count == 1) {
			if (wagon_tc[0].coupleActionIsRequired) { wagon_tc[0].CoupleAction(false, false); }
			return;
		}
		if (wagon_tc[0].coupleActionIsRequired) { wagon_tc[0].CoupleAction(false, true); }
		if (wagon_tc[Real_wagon_count - 1].coupleActionIsRequired) { wagon_tc[Real_wagon_count - 1].CoupleAction(true, false); }
		for (int i = 1; i < Real_wagon_count - 1; i++) {
			if (wagon_tc[i].coupleActionIsRequired) { wagon_tc[i].CoupleAction(true, true); }
		}
	}
	/// <summary>
	/// Toggles only the first child of each wagon; the wagon objects stay active, so their
	/// rigidbodies keep moving and colliding. FixedUpdate calls this and hide_wagons when the main
	/// train comes near or leaves.
	/// </summary>
	public void show_wagons(){
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_parent[i].SetActive(true);
		}
	}
	void hide_wagons(){
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_parent[i].SetActive(false);
		}
	}
	//the train is taken off the map: its blocks are freed and its wagons are switched off
	public void Hide_Train(){
		// Frees the block of the front point and of cur, then walks the buffer back from
		// points_passed_cur to sec_point, wrapping from 0 to own_points_passed_count + 1, and
		// frees each point's block. Disabling the component at the end also runs OnDisable.
		int train_point = points_passed_cur;
		pathanalizer.deoccupy(points_passed[train_point], train_id);
		pathanalizer.deoccupy(cur, train_id);
		while (train_point != sec_point) {
			train_point = train_point > 0 ? train_point - 1 : own_points_passed_count + 1;
			pathanalizer.deoccupy(points_passed[train_point], train_id);
		}
		dereserve();
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i].gameObject.SetActive(false);
		}
		speed = 0f;
		enabled = false;
	}

	//a step shorter than 0.2 m towards the point, summed in double precision over the following small steps (as MainTrain)
	Vector3 small_step(Vector3 towards){
		// The direction is still taken from the float pos, but the position is summed in the
		// doubles: the first call seeds them from pos plus the step, and later calls add to them
		// without reading pos. If towards equals pos, the direction is zero and nothing moves.
		Vector3 new_pos = Vector3.Normalize(towards - pos);
		if (lastCalculationWasDouble){
			posXd += new_pos.x * calc_speed;
			posYd += new_pos.y * calc_speed;
			posZd += new_pos.z * calc_speed;
			return new Vector3((float)posXd, (float)posYd, (float)posZd);
		}
		lastCalculationWasDouble = true;
		new_pos = pos + new_pos * calc_speed;
		posXd = new_pos.x;
		posYd = new_pos.y;
		posZd = new_pos.z;
		return new_pos;
	}

	/// <summary>
	/// Moves the front axle back towards the last passed point, points_passed[points_passed_cur].
	/// When that point is nearer than the step, step_back_over_points carries the move over it.
	/// Steps under 0.001 leave pos as it is, steps under 0.2 go through small_step, and larger ones
	/// are done in float.
	/// </summary>
	protected override Vector3 first_axis_pos_backward(){
		float dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
		if (dist < calc_speed){
			lastCalculationWasDouble = false;
			return step_back_over_points(dist);
		}
		if (calc_speed < 0.001f){
			lastCalculationWasDouble = false;
			return pos;
		}
		if (calc_speed < 0.2f){
			return small_step(points[points_passed[points_passed_cur]]);
		}
		lastCalculationWasDouble = false;
		return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos) * calc_speed;
	}

	//the first axis of a train put back on the path so that its last wagon begins at pos (the train added ahead of the
	//main train, controls.Add_Train, which has checked that its length is free there): pos moved ahead by the train's length
	public Vector3 first_axis_pos_for_repair(){
		// The caller's calc_speed is put back, so only this one call moves by the extra train
		// length; the walk itself advances cur, increment and the buffer.
		float shift = calc_speed;
		calc_speed += calculate_train_length();
		Vector3 first = first_axis_pos_shift();
		calc_speed = shift;
		return first;
	}

	//moves the first axis along the path by calc_speed, without blocks and stations (placing the train, editor)
	Vector3 first_axis_pos_shift(){
		// While the step is longer than the distance left to cur, cur is pushed into the buffer
		// and the next point is fetched; control_dist keeps what remains past the last crossed
		// point. Example: pos 3 m before cur, step 5, next segment 10 m gives one crossing,
		// control_dist 2, and a result 2 m beyond the old cur. A step that ends before cur moves
		// along the line from pos to cur, and the 1e-6 test keeps it from dividing by zero.
		lastCalculationWasDouble = false;
		float dist = Vector3.Magnitude(points[cur] - pos);
		float control_dist = 0f;
		if (dist < calc_speed){
			while (dist < calc_speed){
				points_passed_cur = points_passed_cur > own_points_passed_count ? 0 : points_passed_cur + 1;
				points_passed[points_passed_cur] = cur;
				points_passed_increment[points_passed_cur] = increment;
				pathanalizer.get_next_point(cur, increment, out cur, out increment);
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[points_passed[points_passed_cur]] + Vector3.ClampMagnitude(points[cur] - points[points_passed[points_passed_cur]], control_dist);
		}
		if (dist > 0.000001f){
			return pos + (points[cur] - pos) * calc_speed / dist;
		}
		return pos;
	}

	/// <summary>
	/// Same walk as first_axis_pos_shift, but it also occupies blocks and reads stations. When the
	/// axle lands on a semaphore point, semaphore_passed is set. At the next crossing, the new cur
	/// is occupied, the reservation is dropped, the free block search restarts from the point just
	/// passed and the next block is reserved. Station data is taken only where station_border
	/// equals the travel increment.
	/// </summary>
	Vector3 first_axis_pos(){
		pos_temp = points[cur] - pos;
		float dist = pos_temp.magnitude;
		if (dist < calc_speed){
			lastCalculationWasDouble = false;
			float control_dist = 0f;
			while (dist < calc_speed){
				points_passed_cur = points_passed_cur > own_points_passed_count ? 0 : points_passed_cur + 1;
				points_passed[points_passed_cur] = cur;
				points_passed_increment[points_passed_cur] = increment;
				pathanalizer.get_next_point(cur, increment, out cur, out increment);
				if (semaphore_passed){
					pathanalizer.occupy(cur, train_id);
					semaphore_passed = false;
					dereserve();
					next_block_point = pathanalizer.init_block_point_free(points_passed[points_passed_cur], points_passed_increment[points_passed_cur]);
					reserve_next_block();
				}
				if (this.semaphore[cur] != -1){
					if (station_border[cur] == increment){
						// The side is -station_side * increment * reversed_int, e.g. station_side
						// 1, increment 1 and reversed_int 1 give -1.
						station_side_cur = -station_side[cur][0] * increment * this.reversed_int;
						station_number_cur = station_number[cur][0];
						station_path_number_cur = station_path_number[cur][0];
						station_type_cur = station_type[cur][0];
					}
					semaphore_passed = true;
				}
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[points_passed[points_passed_cur]] + Vector3.ClampMagnitude(points[cur] - points[points_passed[points_passed_cur]], control_dist);
		}
		if (calc_speed < 0.00001f){
			lastCalculationWasDouble = false;
			return pos;
		}
		if (calc_speed < 0.2f){
			return small_step(points[cur]);
		}
		lastCalculationWasDouble = false;
		if (dist > 0.000001f){
			return pos + pos_temp * calc_speed / dist;
		}
		return pos;
	}

	//the speed from which the train still stops before the semaphore (or the first point) of a block that another train,
	//a blocker or a closed station entrance holds (red signal); the own block of the leading end is not looked at
	float stop_speed_limit(){
		// Moving forward, it scans from cur along increment and measures from pos. Moving
		// backward, it scans from the rear point points_passed[sec_point] against its saved
		// increment and measures from pos_for_reverse. Points are visited while their distance is
		// below v²/(2 * stop_decel) + stop_gap, at most 1000 of them, and for a semaphore point
		// the block of the point beyond it is checked. Example: speed 4 gives 10 m; another
		// train's block at 6.5 m yields sqrt(2 * 1 * 4.5) = 3.
		int p;
		int inc;
		int own_block;
		float dist;
		if (speed_sign == 1){
			p = cur;
			inc = increment;
			own_block = points_block[points_passed[points_passed_cur]];
			dist = Vector3.Magnitude(points[p] - pos);
		} else {
			p = points_passed[sec_point];
			inc = -points_passed_increment[sec_point];
			// The block one buffer slot ahead of sec_point, wrapped like the forward advance, is
			// taken as the rear end's own block.
			own_block = points_block[points_passed[sec_point > own_points_passed_count ? 0 : sec_point + 1]];
			dist = Vector3.Magnitude(points[p] - pos_for_reverse);
		}
		float brake_dist = speed * speed / (2f * stop_decel) + stop_gap;
		int prev_p;
		int block_p;
		for (int steps = 0; dist < brake_dist && steps < 1000; steps++){
			block_p = p;
			if (semaphore[p] != -1){
				block_p = pathanalizer.get_next_point(p, inc);
			}
			if (points_block[block_p] != -1 && points_block[block_p] != own_block){
				int occupator = pathanalizer.checkoccupator_and_reservator(block_p, out _);
				if (occupator != -1 && occupator != train_id){
					return Mathf.Sqrt(2f * stop_decel * Mathf.Max(dist - stop_gap, 0f));
				}
			}
			prev_p = p;
			pathanalizer.get_next_point(p, inc, out p, out inc);
			dist += Vector3.Magnitude(points[p] - points[prev_p]);
		}
		return speed;
	}

	/// <summary>
	/// Does nothing at speed 0.7 or faster; reverse_direction zeroes speed first, so its call
	/// always goes through. The wagon arrays are turned end for end in place, each wagon is
	/// reindexed and flipped, and the buffer is reversed. The old rear end pos_for_reverse then
	/// becomes the new pos, and the wagons are laid out again as setpos does.
	/// </summary>
	public void reverse(){
		if (speed < 0.7f){
			lastCalculationWasDouble = false;
			speed = 0f;
			disconnect_index = Real_wagon_count - disconnect_index;
			index_for_target = Real_wagon_count - 1 - index_for_target;
			// The loop runs to the middle inclusive: 4 wagons swap 0↔3 and 1↔2, while 5 wagons
			// swap 0↔4, 1↔3 and 2 with itself.
			int number_half = (Real_wagon_count - 1) / 2;
			for (int i = 0; i <= number_half; i++) {
				Rigidbody tempwagon = this.wagon[i];
				this.wagon[i] = this.wagon[Real_wagon_count - 1 - i];
				this.wagon[Real_wagon_count - 1 - i] = tempwagon;

				TrainCollisionMain tempwagon_tc = wagon_tc[i];
				wagon_tc[i] = wagon_tc[Real_wagon_count - 1 - i];
				wagon_tc[Real_wagon_count - 1 - i] = tempwagon_tc;

				GameObject tempwagon_parent = wagon_parent[i];
				wagon_parent[i] = wagon_parent[Real_wagon_count - 1 - i];
				wagon_parent[Real_wagon_count - 1 - i] = tempwagon_parent;
			}
			for (int i = 0; i < Real_wagon_count; i++) {
				wagon_tc[i].index = i;
				// wagon_collided is indexed by position, so it is refreshed from the wagons after
				// the swap.
				wagon_collided[i] = wagon_tc[i].collided;
				// Bad_colliders stay off while the wagons are moved and are switched on again
				// after the layout.
				if (wagon_tc[i].Bad_colliders != null && wagon_tc[i].Bad_colliders.Length != 0) {
					for (int j = 0; j < wagon_tc[i].Bad_colliders.Length; j++) {
						wagon_tc[i].Bad_colliders[j].enabled = false;
					}
				}
				reverseByWagon(i);
				if (i == 0) {
					first_axis_distance[i] = wagon_tc[i].first_axis;
				} else {
					// Entry i is the gap between wagons i-1 and i. After the turn, that gap lies
					// between wagons count-1-i and count-i, so it moves to index count-i. With 5
					// wagons, 1↔4 and 2↔3 are swapped; with 4, only 1↔3 is swapped and entry 2
					// keeps its place.
					if (i < (Real_wagon_count + 1) / 2) {
						float temp_axis = first_axis_distance[i];
						first_axis_distance[i] = first_axis_distance[Real_wagon_count - i];
						first_axis_distance[Real_wagon_count - i] = temp_axis;
					}
				}
				second_axis_distance[i] = wagon_tc[i].second_axis;
			}
			last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
			reversed = !reversed;
			reversed_int = reversed ? -1 : 1;

			reverse_passed_points();

			dereserve();
			semaphore_passed = false;
			pos = pos_for_reverse;
			calc_speed = 0f;
			// With calc_speed 0, the call returns pos unchanged and clears the small-step state.
			pos = this.first_axis_pos();
			axis_P = pos;
			points_passed_wagon_cur = points_passed_cur;
			for (int i = 0; i < Real_wagon_count; i++){
				wagon_pos[i] = axis_pos(first_axis_distance[i], axis_P);
				wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
				axis_P = axis_pos(second_axis_distance[i], this.wagon_pos[i]);
				wagon_pos_2[i] = axis_P;
				wagon_dir[i] = wagon_pos[i] - axis_P;
				if (!this.wagon_collided[i]) {
					wagon[i].transform.position = wagon_pos[i];
					wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon_pos[i]);
				}
				if (wagon_tc[i].Bad_colliders != null && wagon_tc[i].Bad_colliders.Length != 0) {
					for (int j = 0; j < wagon_tc[i].Bad_colliders.Length; j++) {
						wagon_tc[i].Bad_colliders[j].enabled = true;
					}
				}
			}
			axis_P = axis_pos(this.last_axis_distance, axis_P);
			pos_for_reverse = axis_P;
			last_cur = points_passed[sec_point];

			// Block search and station data are rebuilt only for a train that has not crashed, and
			// station_init runs only when no station is known.
			if (!train_collided){
				next_block_point = pathanalizer.init_block_point_free(this.cur, this.increment);
				if (station_type_cur == -1){ pathanalizer.station_init(3, cur, increment, reversed_int, out station_number_cur, out station_path_number_cur, out station_side_cur, out station_type_cur); }
			}

			Vector3 temp = main_collision_pos_back;
			main_collision_pos_back = main_collision_pos;
			main_collision_pos = temp;
		}
	}

	/// <summary>
	/// Lays the wagons out behind pos without moving the train, and recomputes mass, length and
	/// G_force, which FixedUpdate needs; crashed wagons keep their transforms. It occupies cur's
	/// block, takes the rear point and block from sec_point, and restarts the station data and the
	/// free block search, which is why placing, loading and repairing all end with it.
	/// </summary>
	public void setpos(){
		lastCalculationWasDouble = false;
		axis_P = pos;
		pathanalizer.occupy(cur, train_id);
		points_passed_wagon_cur = points_passed_cur;
		length = 0f;
		mass = 0f;
		G_force = 0f;
		for (int i = 0; i < Real_wagon_count; i++){
			// Each front axle lies first_axis_distance behind the previous axle point, the rear
			// axle lies second_axis_distance behind that, and the wagon faces from its front axle
			// towards its rear axle.
			wagon_pos[i] = axis_pos(first_axis_distance[i], axis_P);
			wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
			axis_P = axis_pos(second_axis_distance[i], wagon_pos[i]);
			wagon_pos_2[i] = axis_P;
			wagon_dir[i] = wagon_pos[i] - axis_P;
			if (!this.wagon_collided[i]) {
				wagon[i].transform.position = wagon_pos[i];
				wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon_pos[i]);
			}
			length += first_axis_distance[i] + second_axis_distance[i];
			mass += wagon_tc[i].mass;
			G_force += Vector3.Normalize(axis_P - wagon_pos[i]).y * wagon_tc[i].mass;
		}
		length += last_axis_distance;
		axis_P = axis_pos(last_axis_distance, axis_P);
		pos_for_reverse = axis_P;
		lastpoint = points_passed[sec_point];
		lastblock = points_block[points_passed[sec_point]];
		last_cur = lastpoint;
		reversed_int = reversed ? -1 : 1;
		semaphore_passed = false;
		pathanalizer.station_init(5, cur, increment, reversed_int, out station_number_cur, out station_path_number_cur, out station_side_cur, out station_type_cur);
		next_block_point = pathanalizer.init_block_point_free(this.cur, this.increment);
	}

	//editor: puts the wagons (children) at start_cur, start_increment, shifted by start_speed, without touching the blocks
	public void set_pos_for_editor(){
		// Creates the arrays only when they are missing, sized to the current children, and uses
		// axis_pos_no_occupy so no block is occupied. Mass, G_force and the rear end are not
		// computed here.
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
		points = pathanalizer.points;
		if (wagon == null){
			Max_wagon_count = transform.childCount;
			init_arrays();
		}
		init_wagons();
		set_start_points();
		axis_P = pos;
		points_passed_wagon_cur = points_passed_cur;
		for (int i = 0; i < Real_wagon_count; i++){
			wagon_pos[i] = axis_pos_no_occupy(first_axis_distance[i], axis_P);
			axis_P = axis_pos_no_occupy(second_axis_distance[i], wagon_pos[i]);
			wagon_pos_2[i] = axis_P;
			wagon[i].transform.position = wagon_pos[i];
			wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon_pos[i]);
		}
	}

	/// <summary>
	/// The buffer gets own_points_passed_count + 2 slots, indexes 0 to own_points_passed_count + 1,
	/// which is the range the wrap tests in the movement code use. This must run before
	/// init_wagons, which writes into these arrays.
	/// </summary>
	void init_arrays(){
		wagon = new Rigidbody[Max_wagon_count];
		wagon_tc = new TrainCollisionMain[Max_wagon_count];
		wagon_parent = new GameObject[Max_wagon_count];
		wagon_collided = new bool[Max_wagon_count];
		wagon_pos = new Vector3[Max_wagon_count];
		wagon_pos_2 = new Vector3[Max_wagon_count];
		wagon_dir = new Vector3[Max_wagon_count];
		first_axis_distance = new float[Max_wagon_count];
		second_axis_distance = new float[Max_wagon_count];
		points_passed = new int[own_points_passed_count + 2];
		points_passed_increment = new int[own_points_passed_count + 2];
	}

	//the wagons are the children of the train, as in MainTrain.Start
	void init_wagons(){
		// A model child whose local z is not 0 counts as turned. Its front and rear overhangs
		// swap, and the box collider centre is mirrored about the middle of the axle base, z
		// becoming second_axis - z (axle base 10 and centre 3 give 7). The child is then zeroed,
		// and reversed_at_start wagons are flipped by reverseByWagon except on a mirror train. The
		// distances are computed only after all wagons are oriented.
		Real_wagon_count = transform.childCount;
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i] = transform.GetChild(i).GetComponent<Rigidbody>();
			wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>();
			if (wagon[i].transform.GetChild(0).localPosition.z != 0f) {
				float temp_axis;
				temp_axis = wagon_tc[i].first_axis;
				wagon_tc[i].first_axis = wagon_tc[i].third_axis;
				wagon_tc[i].third_axis = temp_axis;
				Vector3 reverse_collider = Vector3.zero;
				reverse_collider.z = 2f * (wagon_tc[i].second_axis * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
				wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
			}
			wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 0f, 0f);
			wagon[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
			wagon_tc[i].reversed_int = 1;
			wagon_parent[i] = wagon[i].transform.GetChild(0).gameObject;
			wagon_collided[i] = false;
			if (maintrainMirror == null && wagon_tc[i].reversed_at_start) {
				reverseByWagon(i);
			}
		}
		for (int i = 0; i < Real_wagon_count; i++) {
			if (i == 0) {
				first_axis_distance[i] = wagon_tc[i].first_axis;
			} else {
				first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + this.between_wagon_distance;
			}
			second_axis_distance[i] = wagon_tc[i].second_axis;
		}
		if (Real_wagon_count > 0) {
			last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
		}
	}

	//points_passed behind start_cur, then the first axis shifted from start_cur by start_speed (backward if negative)
	void set_start_points(){
		// reinit_passed_points runs before the backward move, which reads the buffer. A forward
		// offset is applied by the final first_axis_pos_shift call, which leaves pos as it is when
		// calc_speed is 0.
		cur = start_cur;
		increment = start_increment;
		reinit_passed_points();
		pos = points[cur];
		calc_speed = 0f;
		if (start_speed < -0.1f) {
			calc_speed = -start_speed;
			pos = first_axis_pos_backward();
			calc_speed = 0f;
		}
		if (start_speed > 0.1f) {
			calc_speed = start_speed;
		}
		pos = first_axis_pos_shift();
		calc_speed = 0f;
	}

	public override void crash_wagon(int index) {
		// Only the first call for each wagon has effect. The wagon is handed to physics with
		// gravity, the whole train counts as crashed, and collision_crash adds the crash collider
		// and the brake.
		if (this.wagon_collided[index]) { return; }
		this.train_collided = true;
		this.wagon_collided[index] = true;
		this.wagon_tc[index].collided = true;
		this.wagon[index].useGravity = true;
		this.collision_crash(index);
		this.audiomanager.Play_Positional_Sound(this.audiomanager.hit_hard, this.wagon_pos[index], this.max_sound_distance, Random.Range(0.3f, 0.7f));
	}
	protected override void reverse_direction(){
		speed = 0f;
		calc_speed = 0f;
		reverse();
	}
	public void collision_crash(int index = 0){
		// The crash collider is placed at pos for the given wagon, 0 by default. mass * 0.2 takes
		// 0.2 off the speed per step in FixedUpdate, and with headlights on, the lights of both
		// end wagons are switched off.
		CrashCollidersManager.CCM.SetCollider(this.pos, this.train_id, this.wagon_tc[index]);
		this.crash_brake_force = this.mass * 0.2f;
		if (this.headlight_status){
			if (this.wagon_tc[0].someLightsAreExistOnWagon){
				this.wagon_tc[0].TurnOffAllLights();
			}
			if (this.wagon_tc[this.Real_wagon_count - 1].someLightsAreExistOnWagon){
				this.wagon_tc[this.Real_wagon_count - 1].TurnOffAllLights();
			}
		}
	}

	public void collision(int index) {
		// Both end positions are stored first. The wagon's velocity is taken as the mean of its
		// rigidbody displacement from the laid-out position over one physics step and the
		// rigidbody velocity. A tenth of the vertical part is kept, and the result is projected on
		// wagon_dir, which points from rear axle to front axle. A negative value, e.g. -2, gives
		// speed 2 with speed_sign -1 and the backward delegate.
		this.main_collision_pos = pos;
		this.main_collision_pos_back = this.pos_for_reverse;
		Vector3 wagon_collision_vel = (wagon[index].position - wagon_pos[index]) / Time.fixedDeltaTime;
		wagon_collision_vel = (wagon_collision_vel + wagon[index].velocity) / 2f;
		wagon_collision_vel.y *= 0.1f;
		speed = (Vector3.Dot(wagon_collision_vel, wagon_dir[index])) / wagon_dir[index].magnitude;
		lastCalculationWasDouble = false;
		if (speed < 0f) {
			speed *= -1f;
			speed_sign = -1;
			first_axis = new delegate_first_axis(this.first_axis_pos_backward);
		} else {
			speed_sign = 1;
			first_axis = new delegate_first_axis(this.first_axis_pos);
		}
		// A crashed train hit below 1.5 gets the stronger mass * 0.5 brake.
		if (train_collided && speed < 1.5f) { crash_brake_force = this.mass * 0.5f; }
	}

	//retarder of the hump (braker): the cut is slowed down to speed_limit
	public void brake_on_braker_run(float speed_limit, Vector3 braker_pos){
		// Each call resets the ramp to 0, so a cut running over several retarder points is braked
		// anew at each one, and the coroutine is started only if it is not running. The sound
		// plays only when the cut is faster than the limit.
		braker_speed_limit = speed_limit;
		brake_on_braker_anim = 0f;
		if (!brake_on_braker_running){
			StartCoroutine("brake_on_braker");
		}
		if (speed > speed_limit){
			this.audiomanager.Play_Positional_Sound(this.audiomanager.braker, braker_pos, this.max_sound_distance, 1f);
		}
	}
	/// <summary>
	/// Speed is pulled towards the limit by Lerp with t equal to the ramp. The ramp grows by
	/// deltaTime per frame, so the pull rises from nothing to full in about one second, and a cut
	/// that is already slower is never sped up.
	/// </summary>
	IEnumerator brake_on_braker(){
		brake_on_braker_running = true;
		while (brake_on_braker_anim < 1f){
			if (speed > braker_speed_limit){
				speed = Mathf.Lerp(speed, braker_speed_limit, brake_on_braker_anim);
			}
			brake_on_braker_anim += Time.deltaTime;
			yield return null;
		}
		brake_on_braker_running = false;
	}

	//mission 22 and others: wheels of the given wagon are broken, it must be driven to a depot
	public void BrakedownTrainWheels(int index){
		// A crashed train is left alone. The repair sign is attached only when controls finds a
		// free one, but the wagon is marked broken either way.
		if (train_collided){ return; }
		int num = controls.CTRL.FindFreeRepairSign();
		if (num != -1) {
			controls.CTRL.SetRepairSignToWagon(num, wagon_tc[index]);
		}
		this.wagon_tc[index].has_broken_wheels = true;
	}

	//repair of wagons that need a station, while the train stands on a depot (station type 3), as MainTrain does it
	public void repair_train_functionality(){
		// Starts the repair coroutine only when auto repair is on, some wagon needs a station or
		// has broken wheels, the train's cur lies on its current station, the station type is 3
		// and no repair is already running.
		if (controls.CTRL.auto_repair_is_disabled) { return; }
		bool need_repair = false;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].need_to_station || wagon_tc[i].has_broken_wheels) {
				need_repair = true;
				break;
			}
		}
		if (need_repair) {
			bool onStationCheck = pathanalizer.check_train_point_is_on_station(cur, station_number_cur, station_path_number_cur);
			if (!repair_train_functionality_running && onStationCheck && station_type_cur == 3) {
				StartCoroutine("repair_train_functionality_coroutine");
			}
		}
	}
	/// <summary>
	/// After one frame, it checks 30 times, waiting one_sec_delay after each check, that the train
	/// is still on the station, enabled, not crashed and slower than 0.1; any failed check ends it
	/// with no repair. RepairComplete is called once for each change of train_id among the wagons
	/// that needed a station, and WheelRepairComplete once per wagon whose wheels were repaired.
	/// </summary>
	IEnumerator repair_train_functionality_coroutine(){
		repair_train_functionality_running = true;
		yield return null;
		for (int i = 0; i < 30; i++) {
			if (!pathanalizer.check_train_point_is_on_station(cur, station_number_cur, station_path_number_cur) || !this.enabled || train_collided || speed >= 0.1f) {
				repair_train_functionality_running = false;
				yield break;
			}
			yield return one_sec_delay;
		}
		int last_train_id = -1;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].need_to_station) {
				wagon_tc[i].need_to_station = false;
				if (wagon_tc[i].mt_this_train != null){
					wagon_tc[i].mt_this_train.need_to_station = false;
					wagon_tc[i].mt_this_train.train_collided = false;
					wagon_tc[i].mt_this_train.engine_force_cur = wagon_tc[i].mt_this_train.engine_force;
					wagon_tc[i].mt_this_train.crash_brake_force = 0f;
					wagon_tc[i].mt_this_train.resource = 1f;
					wagon_tc[i].mt_this_train.first_collision = true;
				}
				if (last_train_id != wagon_tc[i].train_id){
					controls.CTRL.RepairComplete(true);
					last_train_id = wagon_tc[i].train_id;
				}
			}
			if (wagon_tc[i].has_broken_wheels) {
				wagon_tc[i].has_broken_wheels = false;
				if (wagon_tc[i].mt_this_train != null){
					wagon_tc[i].mt_this_train.resource = 1f;
					wagon_tc[i].mt_this_train.contains_broken_wheels_wagon = false;
				}
				controls.CTRL.WheelRepairComplete();
			}
		}
		repair_train_functionality_running = false;
	}

	//recovery of a crashed train by the crane of the player's train: wagons heavier than mass_limit (-1: any) cannot be lifted
	public void repair_train(int mass_limit){
		// Ignored while a recovery is running or when the train has not crashed. With a mass
		// limit, a single wagon over it blocks the whole train.
		if (repair_train_running || !train_collided) { return; }
		if (mass_limit != -1) {
			for (int i = 0; i < Real_wagon_count; i++) {
				if (wagon_tc[i].mass > mass_limit) { return; }
			}
		}
		StartCoroutine("repair_train_coroutine");
	}
	/// <summary>
	/// The slider runs from 0 to 1 at 0.2 per second, about five seconds. Then every wagon is taken
	/// back from physics, and setpos lays the train out again from its current pos and occupies
	/// cur's block.
	/// </summary>
	IEnumerator repair_train_coroutine(){
		repair_train_running = true;
		float anim = 0f;
		this.audiomanager.Play_Positional_Sound(this.audiomanager.repair, this.wagon_pos[0], this.max_sound_distance, 1f);
		while (anim < 1f) {
			controls.CTRL.recover_slider_control(anim, true);
			anim += Time.deltaTime * 0.2f;
			yield return null;
		}
		controls.CTRL.recover_slider_control(1f, true);
		speed = 0f;
		calc_speed = 0f;
		crash_brake_force = 0f;
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_collided[i] = false;
			wagon_tc[i].collided = false;
			wagon[i].useGravity = false;
			wagon[i].velocity = Vector3.zero;
			wagon[i].angularVelocity = Vector3.zero;
		}
		train_collided = false;
		setpos();
		controls.CTRL.recover_slider_control_hide_invoke();
		controls.CTRL.RecoveryComplete();
		repair_train_running = false;
	}

	/// <summary>
	/// Which way the doors move depends on doors_status at the start: closed doors open with
	/// door_anim rising to 1, and open doors close with it falling to 0. Max and Min stop a wagon
	/// whose own door is further along from jumping back, and after closing every door wagon is
	/// reset. The status flips and is copied to every wagon only at the end; doors_moving stays
	/// true meanwhile, which LoadData uses to restart the animation.
	/// </summary>
	public IEnumerator open_door_coroutine(){
		this.doors_moving = true;
		if (!this.doors_status) {
			while (this.door_anim < 1f) {
				for (int i = 0; i < Real_wagon_count; i++){
					if (this.wagon_tc[i].allow_door_open){
						this.wagon_tc[i].station_side_cur = this.station_side_cur * this.wagon_tc[i].reversed_int * this.reversed_int;
						this.wagon_tc[i].door_anim = Mathf.Max(this.door_anim, this.wagon_tc[i].door_anim);
						this.wagon_tc[i].door_animation();
					}
				}
				this.door_anim += Time.deltaTime;
				yield return null;
			}
			this.door_anim = 1f;
		} else {
			while (this.door_anim > 0f) {
				for (int i = 0; i < Real_wagon_count; i++){
					if (this.wagon_tc[i].allow_door_open){
						this.wagon_tc[i].station_side_cur = this.station_side_cur * this.wagon_tc[i].reversed_int * this.reversed_int;
						this.wagon_tc[i].door_anim = Mathf.Min(this.door_anim, this.wagon_tc[i].door_anim);
						this.wagon_tc[i].door_animation();
					}
				}
				this.door_anim -= Time.deltaTime;
				yield return null;
			}
			this.door_anim = 0f;
			for (int i = 0; i < Real_wagon_count; i++){
				if (this.wagon_tc[i].allow_door_open){
					this.wagon_tc[i].door_anim = 0f;
					this.wagon_tc[i].door_to_start_pos();
				}
			}
		}
		this.doors_moving = false;
		this.doors_status = !this.doors_status;
		for (int i = 0; i < Real_wagon_count; i++){
			this.wagon_tc[i].doors_status = this.doors_status;
		}
	}

	//the mirror of a MainTrain made from the pool gets the state of a new train
	public void InitToAnotherTrain(){
		// wagon_collided is replaced by a new all-false array rather than cleared. Positions,
		// blocks and the wagon arrays are not touched.
		wagon_collided = new bool[Max_wagon_count];
		insidelight_status = false;
		headlight_status = false;
		disconnect_index = 1;
		index_for_target = 0;
		lastCalculationWasDouble = false;
		reversed = false;
		reversed_int = 1;
		speed_sign = 1;
		first_axis = new delegate_first_axis(this.first_axis_pos);
		reserved = false;
		train_collided = false;
		crash_brake_force = 0f;
		doors_status = false;
		door_anim = 0f;
		speed = 0f;
		calc_speed = 0f;
	}

	/// <summary>
	/// Without an "objects" object, Awake stops before init_arrays and leaves the arrays to
	/// set_pos_for_editor, which creates them when wagon is null. Otherwise it also sets the shared
	/// static buffer size and starts with the forward delegate.
	/// </summary>
	private void Awake(){
		if (GameObject.Find("objects") == null) { return; }
		Max_wagon_count = DataSettings.DS.Max_wagon_count;
		points_passed_count = own_points_passed_count = DataSettings.DS.points_passed_count;
		init_arrays();
		this.audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
		this.max_sound_distance = this.audiomanager.max_main_sound_distance;
		objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
		first_axis = new delegate_first_axis(this.first_axis_pos);
	}

	//enabled again (the wagons the main train uncoupled, MainTrain.disconnect): its wagons roll and collide as its own
	private void OnEnable(){
		// Every wagon is pointed at this train as its controlling one and given the free collision
		// handler.
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_tc[i].ftcur = this;
			wagon_tc[i].set_collision_func_to_free_simple();
		}
	}

	/// <summary>
	/// Drops block reservations and the small-step state. The repair flag is cleared so that
	/// repair_train_functionality can start the coroutine again.
	/// </summary>
	private void OnDisable(){
		lastCalculationWasDouble = false;
		repair_train_functionality_running = false;
		dereserve();
	}

	/// <summary>
	/// Resets all motion, crash, door and repair state. A base train or an object without children
	/// then ends with no wagons and the component disabled. Otherwise the children become the
	/// wagons, each reset to a fresh uncrashed state, and set_start_points runs before setpos,
	/// which lays the wagons out from the pos and buffer it leaves. near_main_status starts true,
	/// so a train that starts far from the main train is hidden at its first step.
	/// </summary>
	public void Start(){
		this.take_path_arrays();
		this.station_side = this.pathanalizer.station_side;

		lastCalculationWasDouble = false;
		reversed = false;
		reversed_int = 1;
		speed_sign = 1;
		first_axis = new delegate_first_axis(this.first_axis_pos);
		reserved = false;
		semaphore_passed = false;
		speed = 0f;
		calc_speed = 0f;
		crash_brake_force = 0f;
		train_collided = false;
		last_collided_with_main = false;
		disconnect_index = 1;
		index_for_target = 0;
		doors_status = false;
		doors_moving = false;
		door_anim = 0f;
		repair_train_running = false;
		repair_train_functionality_running = false;
		brake_on_braker_running = false;
		G_force_mult = maintrainMirror == null ? 1f : 0f;
		if (base_train || transform.childCount == 0){
			Real_wagon_count = 0;
			enabled = false;
			return;
		}
		init_wagons();
		for (int i = 0; i < Real_wagon_count; i++) {
			transform.GetChild(i).gameObject.SetActive(true);
			wagon_parent[i].SetActive(true);
			wagon_tc[i].ft = this;
			wagon_tc[i].set_collision_at_start_to_maintrain(false);
			wagon_tc[i].train_id_current = train_id;
			wagon_tc[i].need_to_station = false;
			wagon_tc[i].has_broken_wheels = false;
			wagon_tc[i].doors_status = false;
			wagon_tc[i].door_anim = 0f;
			wagon_tc[i].collided = false;
			wagon_tc[i].index = i;
			if (maintrainMirror == null){
				wagon_tc[i].is_mt_train = false;
				wagon_tc[i].mt_this_train = null;
			}
			wagon[i].velocity = Vector3.zero;
			wagon[i].angularVelocity = Vector3.zero;
			wagon[i].useGravity = false;
			wagon[i].isKinematic = false;
		}
		near_main_status = true;
		set_start_points();
		setpos();
		enabled = true;
		CoupleActionWithWagon();
	}

	private void FixedUpdate(){
		// The squared distance to the main train, checked against the setting, decides visibility;
		// wagons are shown or hidden only when that state changes.
		if (objgen.maintrain != null){
			bool near = Vector3.SqrMagnitude(objgen.maintrain.pos - pos) < DataSettings.DS.freetrain_dist_to_main_for_refresh;
			if (near != near_main_status){
				near_main_status = near;
				if (near_main_status){
					show_wagons();
				} else {
					hide_wagons();
				}
			}
		}
		if (Real_wagon_count == 0) { return; }
		if (this.speed < 0.001f){
			this.speed = 0f;
			//a standing train rolls away by itself only down a slope steeper than static_friction
			float G_drive = 0.3f * G_force * G_force_mult / mass;
			// Example: mass 100 and G_force -1 give G_drive -0.003, which is past 0.0015, so
			// speed_sign turns to -1 and the force below starts the train backward. A crashed
			// train, or one on a gentler slope, ends the step here unless a relayout was asked
			// for.
			if (!train_collided && Mathf.Abs(G_drive) > static_friction){
				int new_sign = G_drive > 0f ? 1 : -1;
				if (new_sign != speed_sign){
					lastCalculationWasDouble = false;
					speed_sign = new_sign;
					if (speed_sign == 1){
						this.first_axis = new delegate_first_axis(this.first_axis_pos);
					} else {
						this.first_axis = new delegate_first_axis(this.first_axis_pos_backward);
					}
				}
			} else if (!need_to_recalculate_pos){
				return;
			}
		}
		// Forces are divided by mass. For example, at speed 2 with mass 1000 on level track,
		// friction is 12 * 2 + 0.3 = 24.3 and air drag is 0.4 * 4 = 1.6, so speed falls to 2 -
		// 25.9 / 1000 ≈ 1.974.
		this.force_air_resistance = this.koef_air_resistance * this.speed * this.speed;
		this.force_friction = this.koef_friction * this.speed + this.rolling_resistance * this.mass;
		float R_force = (float)speed_sign * 0.3f * G_force * G_force_mult - force_friction - force_air_resistance - crash_brake_force;
		this.speed += R_force / this.mass;
		// Direction never flips here, only the magnitude changes; the cap from stop_speed_limit is
		// applied only to a moving train.
		if (this.speed < 0f) { this.speed = 0f; }
		if (this.speed > 0f) { this.speed = Mathf.Min(this.speed, stop_speed_limit()); }

		// calc_speed is the distance to cover this step, which the delegate moves the front axle
		// by.
		calc_speed = speed * Time.fixedDeltaTime;
		pos = first_axis();
		axis_P = pos;
		points_passed_wagon_cur = points_passed_cur;
		G_force = 0f;
		for (int i = 0; i < Real_wagon_count; i++) {
			pos_temp = axis_pos(first_axis_distance[i], axis_P);
			// The rigidbody velocity is set from the real displacement of the layout, which
			// collision later reads back.
			Vector3 wagon_vel = (pos_temp - wagon_pos[i]) / Time.fixedDeltaTime;
			wagon_pos[i] = pos_temp;
			wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
			axis_P = axis_pos(second_axis_distance[i], pos_temp);
			wagon_pos_2[i] = axis_P;
			wagon_dir[i] = pos_temp - axis_P;
			if (!wagon_collided[i]) {
				wagon[i].velocity = wagon_vel;
				wagon[i].transform.position = pos_temp;
				wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
			}
			// G_force is rebuilt from the new layout for the next step.
			G_force += Vector3.Normalize(axis_P - pos_temp).y * wagon_tc[i].mass;
		}
		axis_P = axis_pos(last_axis_distance, axis_P);
		pos_for_reverse = axis_P;
		last_cur = points_passed[sec_point];
		need_to_recalculate_pos = false;

		// Blocks are reserved or released only when moving towards the front: from 0.5 upward a
		// reservation is made, and below it the reservation is dropped.
		if (speed_sign == 1){
			if (!reserved) {
				if (speed >= 0.5f) { reserve_next_block(); }
			} else {
				if (speed < 0.5f){ dereserve(); }
			}
		}
		leave_passed_blocks();
	}
}
