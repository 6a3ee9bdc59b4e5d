/*
 * Simulates one controllable train running along a path of indexed points. Each FixedUpdate sums
 * forces through an electric or diesel delegate, turns them into speed and advances the front axle
 * along the points. It then walks back through the points_passed ring buffer to place every
 * wagon's two axles, occupy and reserve track blocks through PathAnalizer, and roll a derailment
 * check. The same wagon arrays are handed to and taken from FreeTrain objects when trains couple,
 * uncouple or the player switches trains, and reverse flips the wagon order and rebuilds the ring.
 * Awake must allocate the arrays and find pathanalizer before Start copies the path tables and
 * places the wagons, and LoadData relies on both. Textures, doors, lights, repair and snowplow
 * animations and save data all work through the same per-wagon TrainCollisionMain list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using System.Runtime.CompilerServices;

public class MainTrain : MonoBehaviour, IDataPersistence {

	public bool is_locomotive = true;
	public bool is_electric = true;
	/// <summary>
	/// Passed to every PathAnalizer electricity query so only matching supply counts as power.
	/// Awake sets it to 0 when is_electric is false.
	/// </summary>
	public byte electricity_type = 1;
	public float lengthExceeding = -1f;

	public string engine_sound = "engine";
	public string svistok_sound = "svistok_er2";
	public string tifon_sound = "tifon_er2";
	public float enginePitchMin = 1f;
	public float enginePitchMax = 1f;
	/// <summary>
	/// Capacity of every per-wagon array. Awake replaces the default with
	/// DataSettings.DS.Max_wagon_count before allocating, and connect refuses a coupling whose
	/// combined wagon count would exceed it.
	/// </summary>
	int Max_wagon_count = 60;
	/// <summary>
	/// Set from outside this class. Passed as the owner id to every occupy, reserve and
	/// checkoccupation call, so two trains must not share it.
	/// </summary>
	[System.NonSerialized]
	public int train_id;
	public int disconnect_index = 1;
	public float fuel_start = 300f;
	/// <summary>
	/// Any value above -1 overrides fuel_start when Start refills the tank.
	/// </summary>
	public float fuel_set_at_start = -1f;
	/// <summary>
	/// Wear value that Force_Calculate drains by 0.0001 * fixedDeltaTime * engine_force_mult each
	/// physics step. Start and the repair coroutine set it back to 1.
	/// </summary>
	public float resource = 1f;
	/// <summary>
	/// Lets collision_crash start the interstitial coroutine only once per crash. A completed
	/// repair sets it to true again.
	/// </summary>
	[System.NonSerialized]
	public bool first_collision = true;
	/// <summary>
	/// Set from outside this class. Start uses it to decide whether this train is enabled and
	/// occupies track at once, or stays disabled and takes its start point from freetrainMirror.
	/// set_texture does nothing for trains where it is false.
	/// </summary>
	[System.NonSerialized]
	public bool base_train;
	/// <summary>
	/// Scratch vector whose z holds the shift that mirrors a wagon's BoxCollider center along its
	/// length when the wagon is flipped.
	/// </summary>
	Vector3 reverse_collider = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Gap added between one wagon's third_axis and the next wagon's first_axis when the axle
	/// spacing in first_axis_distance is built.
	/// </summary>
	public float between_wagon_distance = 0.4f;
	public float max_speed = 56f;
	/// <summary>
	/// Scales the speed above max_speed into the Lerp fraction for extra friction. Full
	/// friction_force_at_max_speed is reached about 3 units over max_speed; for example 1.5 over
	/// gives 0.495 of it, about 9900 with the default 20000.
	/// </summary>
	private float max_speed_mult = 0.33f;
	public int mission_complete = 0;
	/// <summary>
	/// Travel direction: 1 uses first_axis_pos and -1 uses first_axis_pos_backward. The speed field
	/// itself is kept at zero or above, and the sign carries the direction.
	/// </summary>
	public int speed_sign = 1;
	/// <summary>
	/// -1 means the current block has no limit. Otherwise first_axis_pos copies the value from
	/// speed_limit_in_block whenever the front passes a semaphore point.
	/// </summary>
	public int speed_limit_in_block_cur = -1;
	public int wagon_speed_limit = -1;
	public float timeBrakeBySnow = 0f;

	/// <summary>
	/// Bounds of the random threshold that FixedUpdate compares with sideways acceleration to
	/// decide a derailment. Awake, Start and InitToAnotherTrain multiply them by 0.7 in realistic
	/// mode and by the generator's derail_mult.
	/// </summary>
	public float min_derail_accel = 3000000.0f;
	public float max_derail_accel = 250000000.0f;

	public float engine_force = 10000f;
	public float friction_force_at_max_speed = 20000f;
	public float brake_force = 50000f;
	/// <summary>
	/// Brake force added for each wagon that is not part of a powered train. It is scaled by 0.5 +
	/// max_speed / 112, so at max_speed 56 each such wagon adds exactly 3000.
	/// </summary>
	private float brake_force_per_wagon = 3000f;
	public float koef_air_resistance = 0.4f;
	public float koef_friction = 12f;
	public float mass = 200000f;
	public float door_open_ampl = 0.1f;
	Quaternion identity = Quaternion.identity;
	Vector3 zero = Vector3.zero;
	/// <summary>
	/// Direction of travel through point indices that goes with cur. get_next_point returns a new
	/// one at every point, and negated copies describe travel the other way.
	/// </summary>
	public int increment = 1;

	//reverse
	public bool reversed = false;
	/// <summary>
	/// Numeric form of reversed, 1 or -1. It multiplies station sides so doors open on the correct
	/// side after the train has been turned.
	/// </summary>
	private int reversed_int;

	//main_collision_pos
	public Vector3 main_collision_pos;
	public Vector3 main_collision_pos_back;

	//wagons
	Vector3 last_wagon_vel;
	/// <summary>
	/// Per-wagon velocity from the last step, computed as the axle displacement divided by
	/// fixedDeltaTime. Element 0 feeds the derailment check.
	/// </summary>
	Vector3[] wagon_vel;
	/// <summary>
	/// wagon_pos holds each wagon's front axle point on the path, wagon_pos_2 its second axle and
	/// wagon_dir the vector from the second axle to the front one.
	/// </summary>
	[System.NonSerialized]
	public Vector3[] wagon_pos;
	[System.NonSerialized]
	public Vector3[] wagon_dir;
	[System.NonSerialized]
	public Vector3[] wagon_pos_2;
	[System.NonSerialized]
	public TrainCollisionMain[] wagon_tc;
	/// <summary>
	/// first_axis_distance[i] is the spacing from the previous axle point (the train front for i =
	/// 0) to wagon i's front axle. second_axis_distance[i] is the spacing between that wagon's two
	/// axles, and last_axis_distance is the overhang behind the last wagon's second axle.
	/// </summary>
	public float[] first_axis_distance;
	public float[] second_axis_distance;
	public float last_axis_distance;
	/// <summary>
	/// Spacing used at freetrain_start_index right after coupling. freetrain_move_to_right_distance
	/// eases it toward the nominal spacing, and SaveData stores the live value.
	/// </summary>
	private float freetrain_distance;
	private float freetrain_distance_to_set;

	//collided
	public bool[] wagon_collided;
	public bool train_collided = false;

	//empty_train_stop
	public int freetrain_start_index;

	//other_params
	public bool grinding_train = false;
	public bool raildirtclean_train = false;
	public bool track_repair_train = false;
	public bool contains_repair_wagon = false;
	public bool contains_snowplow_wagon = false;
	public bool contains_broken_wheels_wagon = false;
	public bool need_to_station = false;
	public bool train_force_not_breakable = false;
	/// <summary>
	/// Set by disconnect when the train that owns the wagons is split. switch_train and
	/// switch_train_inside_train skip disabled trains.
	/// </summary>
	public bool train_disabled = false;

	/// <summary>
	/// 0..1 progress of the repair-crane animation across the train. turn_repair_mode_coroutine
	/// ramps it at 0.25 per second, so a full move takes about 4 seconds.
	/// </summary>
	public float repair_mode = 0f;
	public bool turn_repair_mode_coroutine_running = false;
	public bool repair_train_functionality_running = false;
	/// <summary>
	/// Direction of the last repair-mode move. It lets a move interrupted halfway (for example by a
	/// save) continue in the same direction.
	/// </summary>
	private bool turn_repair_mode_is_going_to_be_on = false;
	public float snowplow_mode = 0f;
	public bool turn_snowplow_mode_coroutine_running = false;
	//snowplow
	float turn_snowplow_mode_coroutine_Plug;
	float turn_snowplow_mode_coroutine_PlugNiz;
	int turn_snowplow_mode_coroutine_status;
	//grinding
	TrackRoughnessGrinder grinder;
	//raildirtclean
	RailDirtCleaner raildirtcleaner;
	/// <summary>
	/// Supply multiplier written by get_next_point as the front crosses points.
	/// Force_Calculate_Electric uses it unchanged only while this component is disabled, as in
	/// Force_Calculate_Ext.
	/// </summary>
	public float electric_power_mult;
	public float power_mult;
	public float max_speed_invert;
	public int engine = 0;
	public int svistok = 0;
	public int tifon = 0;
	/// <summary>
	/// Number of valid entries in the wagon arrays, which are allocated at Max_wagon_count. Every
	/// loop in this class stops here.
	/// </summary>
	public int Real_wagon_count;
	/// <summary>
	/// Index of the wagon tracked as the target. reverse mirrors it as Real_wagon_count - 1 -
	/// index_for_target, and the other operations clamp it to the wagon range.
	/// </summary>
	public int index_for_target = 0;
	public float fuel = 0f;
	public Rigidbody[] wagon;
	/// <summary>
	/// Temporary list of rigidbodies gathered from the children before they are copied into wagon.
	/// </summary>
	Rigidbody[] wagon_temp;
	Smoke_Diesel[] smoke_diesel;
	public GameObject collision_gameobject;
	public Vector3 collision_pos;
	public float length;
	public float lenghtSqr;
	/// <summary>
	/// Two-bit result of connect: value 2 means the contact is at this train's front, and +1 means
	/// the contact is at the other train's front axle end.
	/// </summary>
	int conn_type;
	/// <summary>
	/// Train whose wagons are taken over or coupled. freetrainMirror is the FreeTrain on this same
	/// GameObject, which runs these wagons while this component is disabled.
	/// </summary>
	public FreeTrain freetrain;
	public FreeTrain freetrainMirror;
	public bool connect_status = false;
	public bool headlight_status = false;
	public bool insidelight_status = false;
	public bool all_power_status = false;

	private Rigidbody tempwagon;
	private TrainCollisionMain tempwagon_tc;

	/// <summary>
	/// Point behind the last wagon's rear overhang, refreshed every step. reverse makes it the new
	/// front position.
	/// </summary>
	[System.NonSerialized]
	public Vector3 pos_for_reverse;

	//speed and forces
	public float speed;
	/// <summary>
	/// R_force / mass, added to speed once per FixedUpdate without scaling by the step length.
	/// </summary>
	public float accel;
	private float side_accel;
	private float side_accel_max;
	private float mid_derail_accel;
	/// <summary>
	/// Traction at full throttle. It normally equals engine_force, start_train_shock scales it by
	/// 1.3 or 0.8, and breakdowns set it to 0.
	/// </summary>
	public float engine_force_cur;
	public float engine_force_ext;
	public float engine_force_mult;

	/// <summary>
	/// Traction model chosen by is_electric in Awake and InitToAnotherTrain. Both implementations
	/// expect FixedUpdate or Force_Calculate_Ext to have set force_air_resistance and
	/// force_friction first, and both write R_force.
	/// </summary>
	private delegate void delegate_Force_Calculate();
	/// <summary>
	/// Power comes from the better of the two electricity readings at the first and last electric
	/// powered wagons, so one wagon still under supply keeps the train running. Power drops to 0
	/// when engine_force_cur is nearly zero. Overspeed friction is added, and R_force combines
	/// signed traction plus 30% of the gravity term minus brakes, friction, air drag and crash
	/// braking.
	/// </summary>
	public void Force_Calculate_Electric() {
        float power_val = electric_power_mult;
        if (enabled){
            power_val = Mathf.Max(pathanalizer.get_current_point_electricity(points_passed[last_point_passed_for_electricity_check], electricity_type), pathanalizer.get_current_point_electricity(points_passed[first_point_passed_for_electricity_check], electricity_type));
        }
		power_mult = power_val;
		resource -= Time.fixedDeltaTime * 0.0001f * engine_force_mult;
		if (engine_force_cur < 0.01f){ power_mult = 0f; }
		force_friction += Mathf.Lerp(0f, friction_force_at_max_speed, Mathf.Clamp((speed - max_speed) * max_speed_mult, 0f, 1f));
		R_force = (float)speed_sign * (engine_force_mult * (engine_force_cur * power_val + engine_force_ext) + 0.3f * G_force) - brake_force_mult * brake_force - force_friction - force_air_resistance - crash_brake_force;
	}
	/// <summary>
	/// Fuel burns at 0.4 * (engine_force_mult + 0.01) per second, so a small amount burns even at
	/// idle. power_mult becomes 0 once the tank is empty. The rest follows the electric model, with
	/// power_mult in place of the track electricity value.
	/// </summary>
	public void Force_Calculate_Diesel() {
		if (fuel > 0f){
			fuel -= Time.fixedDeltaTime * (engine_force_mult + 0.01f) * 0.4f;
			power_mult = 1f;
		} else {
			fuel = 0f;
			power_mult = 0f;
		}
		resource -= Time.fixedDeltaTime * 0.0001f * engine_force_mult;
		if (engine_force_cur < 0.01f){ power_mult = 0f; }
		force_friction += Mathf.Lerp(0f,friction_force_at_max_speed,Mathf.Clamp((speed - max_speed) * max_speed_mult, 0f, 1f));
		R_force = (float)speed_sign * (engine_force_mult * (engine_force_cur * power_mult + engine_force_ext) + 0.3f * G_force) - brake_force_mult * brake_force - force_friction - force_air_resistance - crash_brake_force;
    }
	private delegate void delegate_door_animation();
	private delegate Vector3 delegate_first_axis();

	/// <summary>
	/// Front-axle mover for the current direction. It is swapped every time speed_sign changes, and
	/// lastCalculationWasDouble is cleared at the same time so the double accumulator restarts from
	/// pos.
	/// </summary>
	delegate_first_axis first_axis;
	delegate_Force_Calculate Force_Calculate;

	/// <summary>
	/// Brake force captured from the inspector value in Awake and InitToAnotherTrain. When trains
	/// are combined, each distinct powered train contributes this value once.
	/// </summary>
	[System.NonSerialized]
	public float brake_force_start;
	/// <summary>
	/// 0..1 share of brake_force applied. FixedUpdate sets it to 0.5 at standstill when throttle
	/// and braking are both low, or after a crash.
	/// </summary>
	public float brake_force_mult = 0f;
	public float crash_brake_force = 0f;

	public bool allow_connection = false;
	public bool allow_door_open = false;
	/// <summary>
	/// Inspector value of allow_door_open, restored in Start because coupling and switching
	/// overwrite allow_door_open.
	/// </summary>
	private bool allow_door_open_at_start;
	public byte door_open_type = 0;
	Transform[] doors_trans;
	int[] doors_side;
	public bool doors_side_invert = false;
	public bool doors_status = false;
	public bool doors_moving = false;
	public float door_anim = 0;
	public Vector3[] door_start_pos;
	Vector3[] door_end_pos;
	float[] door_mult;
	Quaternion door_rot;
	/// <summary>
	/// Indices of the first and last electric powered wagons, and the ring slots at their front
	/// axles, refreshed each step. The electric force model samples track electricity at these two
	/// slots.
	/// </summary>
	int last_electric_mt_wagon;
	int first_electric_mt_wagon;
	int last_point_passed_for_electricity_check = 0;
	int first_point_passed_for_electricity_check = 0;

	delegate_door_animation door_animation;

	/// <summary>
	/// R_force is the net force for the step. G_force collects forward.y * mass over all wagons
	/// during placement, is used by the next force calculation and is then cleared.
	/// </summary>
	private float R_force;
	private float force_air_resistance;
	private float force_friction;
	private float G_force;

	//check_p
	Vector3[] points;
	//semaphores
	int[] semaphore;
	/// <summary>
	/// True right after the front reached a semaphore point. The next point passed then occupies
	/// track and tries to reserve the following block.
	/// </summary>
	bool semaphore_passed = true;
	//stations
	int[][] station_side;
	int[][] station_number;
	int[][] station_path_number;
	int[] station_border;
	int[][] station_type;
	[System.NonSerialized]
	public int station_side_cur;
	[System.NonSerialized]
	public int station_type_cur;
	[System.NonSerialized]
	public int station_number_cur = 1;
	[System.NonSerialized]
	public int station_path_number_cur = 1;
	[System.NonSerialized]
	public int station_number_last = -1;
	//speed_limit_in_block
	int[][] speed_limit_in_block;
	//axis_pos
	public int cur;
	public int start_cur;
	public int start_increment = 1;
	/// <summary>
	/// Candidate start points. With more than one entry, Start picks one at random and, for
	/// electric trains, tries again until the point has power.
	/// </summary>
	public int[] start_points = new int[1];
	[System.NonSerialized]
	public float start_speed;
	/// <summary>
	/// Ring slot from which the next axis_pos search starts. Each placement pass resets it to
	/// points_passed_cur and it moves backward as wagons are placed.
	/// </summary>
	public int points_passed_wagon_cur;
	/// <summary>
	/// The ring has points_passed_count + 2 slots, indices 0 to points_passed_count + 1. Stepping
	/// forward wraps with x &gt; points_passed_count ? 0 : x + 1, and stepping back wraps 0 to
	/// points_passed_count + 1.
	/// </summary>
	int points_passed_count = 240;
	[System.NonSerialized]
	public double posXd = 0, posYd = 0, posZd = 0;

	public Vector3 pos;
	public Vector3 colpos;
	private Vector3 axis_P;
	private Vector3 pos_temp;
	public float calc_speed;
	/// <summary>
	/// True while posXd..posZd hold the live front position. Any jump of pos must clear it, or the
	/// next small step continues from the stale doubles.
	/// </summary>
	bool lastCalculationWasDouble = false;

	PathAnalizer pathanalizer;
	[System.NonSerialized]
	public controls ctrl;
	int switch_num;
	[System.NonSerialized]
	public int[] points_passed;
	[System.NonSerialized]
	public int[] points_passed_increment;
	[System.NonSerialized]
	public int points_passed_cur;
	//setpos
	public Vector3 averagePos;
	public Quaternion averageQuat;
	int curCameraWagon;
	int AverageWagonCount;
	private float weight;
	Quaternion quat;

	//locally_ai logic
	int[] points_block;
	/// <summary>
	/// Ring slot found by the latest axis_pos call. After a full placement pass it is the slot
	/// behind the train's rear.
	/// </summary>
	public int sec_point;
	int sec_point_next;
	Vector3 ret_pos;
	/// <summary>
	/// Rear point and its block, used to detect when the rear enters a new block so the old one can
	/// be freed.
	/// </summary>
	int lastblock = -1;
	int lastpoint = -1;

	//check_collision_axis
	public int block_point_to_check;
	public int block_point_to_check_increment;
	public Vector3 lightshift_white;
	public Vector3 lightshift_red;
	/// <summary>
	/// set_texture calls LightShift only when texture_version is at least this, so the large
	/// default effectively turns it off.
	/// </summary>
	public int lightshift_is_required = 999999;
	bool reserved = false;
	public int last_reserved_next_block_point;
	public int next_block_point;

	//coupling
	bool freetrain_move_to_right_distance_running;
	float freetrain_move_to_right_distance_anim;
	/// <summary>
	/// Passed once to deoccupy_and_switch after a disconnect, then cleared.
	/// </summary>
	bool disconnect_action_was_made;

	//sound
	AudioManager audiomanager;
	float max_sound_distance;

	//textures
	public int texture_version;
	/// <summary>
	/// Makes set_texture run only once per object, even if Start runs again.
	/// </summary>
	bool first_start = true;
	WaitForSeconds adv_delay = new WaitForSeconds(2.5f);

	/// <summary>
	/// Capacity of the wagon arrays after Awake.
	/// </summary>
	public int GetMaxWagonCount() { return Max_wagon_count; }

	/// <summary>
	/// Gives every train-material renderer its texture. The lookup name comes from the parent
	/// transform's name after a chain of renames, and texture_version picks a fixed or random
	/// numbered variant folder before the plain folder is tried. Textures go into a
	/// MaterialPropertyBlock, while shader keywords are switched on the shared material, which
	/// affects every renderer using it. When texture_version is above 1000 the work is repeated by
	/// set_paid_texture.
	/// </summary>
	void set_texture(){
		if (!first_start){
			return;
		}
		first_start = false;
		if (!base_train){
			return;
		}
		Renderer[] rend = GetComponentsInChildren<Renderer>();
		Texture tex;
		MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
		string str;
		string path = "textures\\trains\\";
		int rnd_version = 0;
		bool passenger_to_change_version = true;
		// A negative texture_version means a random variant: Random.Range with int bounds excludes
		// the upper one, so -3 gives 1, 2 or 3.
		if (texture_version<0){
			rnd_version = Random.Range(1, -texture_version + 1);
		}
		bool simple_shader = controls.CTRL.simple_terrain_shader_value;
		bool use_color_multiplier = controls.CTRL.use_different_wagon_color_multiplier_value;
		float color_mult_base_value = Random.Range(0.7f,1f);
		Color color_mult = Random.ColorHSV(0f, 1f, 0f, 0.05f, color_mult_base_value - 0.05f, color_mult_base_value + 0.2f, 0.9f, 1f);
		bool warmEmissionColor = Random.value > -0.5f ? true : false;

		string last_wagon_name = "";
		string temp_name = "";
		bool is_cargo_wagon = false;
		for (int i = 0; i < rend.Length; i++){
			// Only renderers whose shared material is named "train" are handled; hull parts and
			// swapped materials drop out of later checks.
			if (rend[i].sharedMaterial.name != "train"){ continue; }
			str = rend[i].transform.parent.name;
			// Hull meshes get the shadow-casting material and no texture. This happens only in
			// play mode, so edit-mode calls leave assets untouched.
			if (str.Contains("hull") || rend[i].name.Contains("hull")){
				if (Application.isPlaying){
					rend[i].sharedMaterial = controls.CTRL.shadowCasterTrainMaterial;
					rend[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
				}
				continue;
			}
			if (simple_shader && rend[i].sharedMaterial.name == "train"){
				rend[i].sharedMaterial = controls.CTRL.simpleTrainMaterial;
			}
			if (pathanalizer.metroOnMap){
				rend[i].sharedMaterial.EnableKeyword("_LOW_POSITION_ENABLED");
			} else {
				rend[i].sharedMaterial.DisableKeyword("_LOW_POSITION_ENABLED");
			}
			tex = null;
			string fullname = "";

			tempwagon_tc = rend[i].transform.GetComponentInParent<TrainCollisionMain>();

			// Cuts the name at its first space, so "vagon_passenger (1)" becomes
			// "vagon_passenger".
			if (str.Contains(" ")){
				str = str.Substring(0, str.IndexOf(" "));
			}
			if (str == "sr3low_r2_pantograf" || str == "sr3_r2_pantograf"){
				str = "r2_pantograf";
			}
			// Replace changes every occurrence of "base", not only the one in "_base".
			if (str.Contains("_base")) {
				str = str.Replace("base", "telejka");
			}
			if (str.Contains("telegka") || str.Contains("telejka")){
				if (str.Contains("d1_telegka")){
					str = "d1_telejka";
				}
				if (str.Contains("2te116_telejka")) {
					str = "2te116_telejka";
				}
				if (str.Contains("2te121_telejka")){
					str = "2te121_telejka";
				}
				if (str.Contains("2te10m_telegka")){
					str = "2et10m_telejka";
				}
				if (str.Contains("rshp48_telejka")){
					str = "rshp48_telejka";
				}
			}
			if (str.Contains("chs2t_boxes")){
				str = "chs2t_telejka";
			}
			if (str.Contains("parovoz_s68") && !str.Contains("coal")){
				str = "parovoz_s68";
			}
			if (str.Contains("krishka")){
				str = str.Replace("_krishka", "");
			}
			if (str.Contains("scepka")){
				str = str.Replace("_scepka", "");
			}
			if (str.Contains("dgku5")){
				str = "dgku5";
			}
			// Door meshes take their name from the first child of the wagon root, found three
			// levels up, or two levels when that name is "parent". The checks run in order and the
			// first match wins; "r200" is tested before "r2" because it also contains "r2".
			if (rend[i].transform.name.Contains("dver")){
				bool doors_found = false;
				str = rend[i].transform.parent.parent.parent.GetChild(0).name;
				if (str == "parent"){
					str = rend[i].transform.parent.parent.GetChild(0).name;
				}
				if (str.Contains("red")){
					str = "r200_dveri_red";
					doors_found = true;
				}
				if (str.Contains("r200") && !doors_found){
					str = "r200_dveri";
					doors_found = true;
				}
				if (str.Contains("d1") && !doors_found){
					str = "d1_golovnoi";
					doors_found = true;
				}
				if (str.Contains("r2") && !doors_found){
					if (str.Contains("r2t")){
						str = "r2t_doors";
					} else {
						str = "r2_doors";
					}
					doors_found = true;
				}
				if (str.Contains("ed4m") && !doors_found){
					str = "ed4m_doors";
					doors_found = true;
				}
				if (str.Contains("sr3") && !doors_found){
					str = "sr3_dveri";
					doors_found = true;
				}
				if (str.Contains("dr1") && !doors_found){
					str = "dr1_pricepnoi";
					doors_found = true;
				}
			}

			// Cargo wagons roll a new variant with a 30% chance each time one of their parts is
			// met, while passenger wagons roll once per call. The variant carries over to later
			// renderers until the next roll.
			if (texture_version<0){
				if (str.Contains("vagon_kritii") || str.Contains("vagon_poluvagon") || str.Contains("vagon_cisterna") || str.Contains("vagon_hopper") || str.Contains("vagon_platforma") || str.Contains("vagon_lesovoz")){
					if (Random.value > 0.7f){
						rnd_version = Random.Range(1, -texture_version + 1);
					}
					is_cargo_wagon = true;
				}
				if (str.Contains("vagon_passenger")){
					if (passenger_to_change_version){
						rnd_version = Random.Range(1, -texture_version + 1);
						passenger_to_change_version = false;
					}
				}
				// Tries the variant folders from rnd_version down to v2 and stops at the first
				// hit. For example rnd_version 3 tries v3, then v2, and then falls through to the
				// plain folder below; variant 1 is only the plain folder.
				for (int r_v = rnd_version; r_v > 1; r_v--){
					fullname = path + "v" + r_v + "\\" + str;
					tex = Resources.Load(fullname) as Texture;
					if (tex != null){
						break;
					}
				}
			}
			if (texture_version>0){
				fullname = path + "v" + texture_version + "\\" + str;
				tex = Resources.Load(fullname) as Texture;
			}
			// Fallback order: plain folder, then the name without "_telejka" or "_pantograf", then
			// the name of the owning wagon object.
			if (tex == null){
				fullname = path + str;
				tex = Resources.Load(fullname) as Texture;
			}
			if (tex == null){
				if (str.Contains("_telejka")){
					str = str.Replace("_telejka", "");
					fullname = path + str;
					tex = Resources.Load(fullname) as Texture;
				}
				if (str.Contains("_pantograf")){
					str = str.Replace("_pantograf", "");
					fullname = path + "v" + texture_version + "\\" + str;
					tex = Resources.Load(fullname) as Texture;
					if (!tex){
						fullname = path + str;
						tex = Resources.Load(fullname) as Texture;
					}
				}
				if (tex == null){
					fullname = path + tempwagon_tc.name;
					tex = Resources.Load(fullname) as Texture;
				}
			}
			if (tex != null){
				rend[i].GetPropertyBlock(propBlock);
				propBlock.SetTexture("_MainTex", tex);
				if (controls.CTRL.night_mode_value > 0){
					rend[i].sharedMaterial.EnableKeyword("_EMISSION_ENABLED");
				} else {
					rend[i].sharedMaterial.DisableKeyword("_EMISSION_ENABLED");
				}
				// In colored mode, parts are grouped by wagon name, found by climbing past
				// "parent" and "doors" nodes. A new random tint is drawn whenever the name
				// changes, so all parts of one wagon share it; cargo wagons get a wider saturation
				// and brightness spread.
				if (!simple_shader & use_color_multiplier){
					rend[i].sharedMaterial.EnableKeyword("_COLOR_ENABLED");
					
					temp_name = rend[i].transform.parent.parent.name;
					if (temp_name == "parent"){
						temp_name = rend[i].transform.parent.parent.parent.name;
					}
					if (temp_name == "doors"){
						temp_name = rend[i].transform.parent.parent.parent.parent.name;
					}
					if (temp_name != last_wagon_name){
						last_wagon_name = temp_name;
						if (is_cargo_wagon){
							color_mult = Random.ColorHSV(0f, 1f, 0f, 0.1f, color_mult_base_value - 0.1f, color_mult_base_value + 0.3f, 0.8f, 1f);
						} else {
							color_mult = Random.ColorHSV(0f, 1f, 0f, 0.05f, color_mult_base_value - 0.05f, color_mult_base_value + 0.2f, 0.9f, 1f);
						}
					}
					propBlock.SetColor("_Color", color_mult);
				}
				rend[i].SetPropertyBlock(propBlock);
			}
		}
		// In night mode, wagons that started with doors allowed get their emission textures set
		// once textures are assigned.
		if (controls.CTRL.night_mode_value>0){
			if (lightshift_is_required<=texture_version){
				LightShift();
			}
			if (allow_door_open_at_start){
				for (int i = 0; i < Real_wagon_count; i++) {
					if (wagon_tc[i].allow_door_open) { wagon_tc[i].SetEmissionTex(false, warmEmissionColor); }
				}
			}
		}
		// Versions above 1000 are served from Addressables, which must be loaded asynchronously,
		// so the work moves to a coroutine.
		if (texture_version > 1000){
			StartCoroutine(set_paid_texture());
		}
	}
	public void LightShift(){
        for (int i = 0; i < Real_wagon_count; i++){
            wagon_tc[i].LightShift(lightshift_white, lightshift_red);
        }
	}
	/// <summary>
	/// Runs the same naming and fallback chain as set_texture one frame later. For texture_version
	/// above 1000 it loads "Assets/Addressables/trains/p{texture_version-1000}/{name}.png" through
	/// Addressables, for example p3 for 1003, when AddressablesManager lists that address. A failed
	/// load with the checked HResult clears the dependency cache and retries once. Any other failed
	/// load ends the coroutine, leaving later renderers with the textures set_texture gave them.
	/// </summary>
	IEnumerator set_paid_texture(){
		yield return null;
		Renderer[] rend = GetComponentsInChildren<Renderer>();
		MaterialPropertyBlock propBlock = new MaterialPropertyBlock();
		string path = "textures\\trains\\";
		string pathAddressables = "Assets/Addressables/trains/";
		int rnd_version = 0;
		bool passenger_to_change_version = true;
		if (texture_version<0){
			rnd_version = Random.Range(1, -texture_version + 1);
		}
		bool simple_shader = controls.CTRL.simple_terrain_shader_value;
		bool use_color_multiplier = controls.CTRL.use_different_wagon_color_multiplier_value;
		float color_mult_base_value = Random.Range(0.7f,1f);
		Color color_mult = Random.ColorHSV(0f, 1f, 0f, 0.05f, color_mult_base_value - 0.05f, color_mult_base_value + 0.2f, 0.9f, 1f);
		bool warmEmissionColor = Random.value > -0.5f ? true : false;

		string last_wagon_name = "";
		string temp_name = "";
		bool is_cargo_wagon = false;
		for (int i = 0; i < rend.Length; i++){
			// set_texture has already replaced materials in simple-shader mode, so the material
			// name to look for depends on that setting.
			if (simple_shader){
				if (rend[i].sharedMaterial.name != "train_simple"){ continue; }
			}else{
				if (rend[i].sharedMaterial.name != "train"){ continue; }
			}
			string str = rend[i].transform.parent.name;
			if (str.Contains("hull") || rend[i].name.Contains("hull")){
				if (Application.isPlaying){
					rend[i].sharedMaterial = controls.CTRL.shadowCasterTrainMaterial;
					rend[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
				}
				continue;
			}
			Texture tex = null;
			string fullname = "";

			if (str.Contains(" ")){
				str = str.Substring(0, str.IndexOf(" "));
			}
			if (str == "sr3low_r2_pantograf" || str == "sr3_r2_pantograf"){
				str = "r2_pantograf";
			}
			if (str.Contains("_base")) {
				str = str.Replace("base", "telejka");
			}
			if (str.Contains("telegka") || str.Contains("telejka")){
				if (str.Contains("d1_telegka")){
					str = "d1_telejka";
				}
				if (str.Contains("2te116_telejka")) {
					str = "2te116_telejka";
				}
				if (str.Contains("2te121_telejka")){
					str = "2te121_telejka";
				}
				if (str.Contains("2te10m_telegka")){
					str = "2et10m_telejka";
				}
				if (str.Contains("rshp48_telejka")){
					str = "rshp48_telejka";
				}
			}
			if (str.Contains("chs2t_boxes")){
				str = "chs2t_telejka";
			}
			if (str.Contains("parovoz_s68") && !str.Contains("coal")){
				str = "parovoz_s68";
			}
			if (str.Contains("krishka")){
				str = str.Replace("_krishka", "");
			}
			if (str.Contains("scepka")){
				str = str.Replace("_scepka", "");
			}
			if (str.Contains("dgku5")){
				str = "dgku5";
			}
			if (rend[i].transform.name.Contains("dver")){
				bool doors_found = false;
				str = rend[i].transform.parent.parent.parent.GetChild(0).name;
				if (str == "parent"){
					str = rend[i].transform.parent.parent.GetChild(0).name;
				}
				if (str.Contains("red")){
					str = "r200_dveri_red";
					doors_found = true;
				}
				if (str.Contains("r200") && !doors_found){
					str = "r200_dveri";
					doors_found = true;
				}
				if (str.Contains("d1") && !doors_found){
					str = "d1_golovnoi";
					doors_found = true;
				}
				if (str.Contains("r2") && !doors_found){
					if (str.Contains("r2t")){
						str = "r2t_doors";
					} else {
						str = "r2_doors";
					}
					doors_found = true;
				}
				if (str.Contains("ed4m") && !doors_found){
					str = "ed4m_doors";
					doors_found = true;
				}
				if (str.Contains("sr3") && !doors_found){
					str = "sr3_dveri";
					doors_found = true;
				}
				if (str.Contains("dr1") && !doors_found){
					str = "dr1_pricepnoi";
					doors_found = true;
				}
			}

			if (texture_version<0){
				if (str.Contains("vagon_kritii") || str.Contains("vagon_poluvagon") || str.Contains("vagon_cisterna") || str.Contains("vagon_hopper") || str.Contains("vagon_platforma") || str.Contains("vagon_lesovoz")){
					if (Random.value > 0.7f){
						rnd_version = Random.Range(1, -texture_version + 1);
					}
					is_cargo_wagon = true;
				}
				if (str.Contains("vagon_passenger")){
					if (passenger_to_change_version){
						rnd_version = Random.Range(1, -texture_version + 1);
						passenger_to_change_version = false;
					}
				}
				for (int r_v = rnd_version; r_v > 1; r_v--){
					fullname = path + "v" + r_v + "\\" + str;
					tex = Resources.Load(fullname) as Texture;
					if (tex != null){
						break;
					}
				}
			}
			if (texture_version>0){
				if (texture_version > 1000){
					fullname = pathAddressables + "p" + (texture_version - 1000) + "/" + str + ".png";
					if (AddressablesManager.AM.IsTextureInList(fullname)){
						AsyncOperationHandle<Texture2D> textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
						// Yields only while the handle is still running, so an asset that is
						// already loaded costs no frame.
						if (!textureHandle.IsDone){ yield return textureHandle; }
						if (textureHandle.Status == AsyncOperationStatus.Failed && textureHandle.OperationException.HResult == -2146233088){
							var clearTask = Addressables.ClearDependencyCacheAsync(fullname, false);
							if (!clearTask.IsDone){ yield return clearTask; }
							if (clearTask.Status == AsyncOperationStatus.Succeeded){
								textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
								if (!textureHandle.IsDone){ yield return textureHandle; }
							}
						}
						if (textureHandle.Status == AsyncOperationStatus.Succeeded){
							tex = textureHandle.Result;
						} else {
							yield break;
						}
					}
				} else {
					fullname = path + "v" + texture_version + "\\" + str;
					tex = Resources.Load(fullname) as Texture;
				}
			}
			if (tex == null){
				fullname = path + str;
				tex = Resources.Load(fullname) as Texture;
			}
			if (tex == null){
				if (str.Contains("_telejka")){
					str = str.Replace("_telejka", "");

					// Bogie fallback: the shortened name is tried in the paid folder first, then
					// in the plain folder.
					if (texture_version > 1000){
						fullname = pathAddressables + "p" + (texture_version - 1000) + "/" + str + ".png";
						if (AddressablesManager.AM.IsTextureInList(fullname)){
							AsyncOperationHandle<Texture2D> textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
							if (!textureHandle.IsDone){ yield return textureHandle; }
							if (textureHandle.Status == AsyncOperationStatus.Failed && textureHandle.OperationException.HResult == -2146233088){
								var clearTask = Addressables.ClearDependencyCacheAsync(fullname, false);
								if (!clearTask.IsDone){ yield return clearTask; }
								if (clearTask.Status == AsyncOperationStatus.Succeeded){
									textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
									if (!textureHandle.IsDone){ yield return textureHandle; }
								}
							}
							if (textureHandle.Status == AsyncOperationStatus.Succeeded){
								tex = textureHandle.Result;
							} else {
								yield break;
							}
						}
					}

					if (tex == null){
						fullname = path + str;
						tex = Resources.Load(fullname) as Texture;
					}
				}
				if (str.Contains("_pantograf")){
					str = str.Replace("_pantograf", "");

					if (texture_version > 1000){
						fullname = pathAddressables + "p" + (texture_version - 1000) + "/" + str + ".png";
						if (AddressablesManager.AM.IsTextureInList(fullname)){
							AsyncOperationHandle<Texture2D> textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
							if (!textureHandle.IsDone){ yield return textureHandle; }
							if (textureHandle.Status == AsyncOperationStatus.Failed && textureHandle.OperationException.HResult == -2146233088){
								var clearTask = Addressables.ClearDependencyCacheAsync(fullname, false);
								if (!clearTask.IsDone){ yield return clearTask; }
								if (clearTask.Status == AsyncOperationStatus.Succeeded){
									textureHandle = Addressables.LoadAssetAsync<Texture2D>(fullname);
									if (!textureHandle.IsDone){ yield return textureHandle; }
								}
							}
							if (textureHandle.Status == AsyncOperationStatus.Succeeded){
								tex = textureHandle.Result;
							} else {
								yield break;
							}
						}
					} else {
						fullname = path + "v" + texture_version + "\\" + str;
						tex = Resources.Load(fullname) as Texture;
					}
					if (!tex){
						fullname = path + str;
						tex = Resources.Load(fullname) as Texture;
					}
				}
			}
			if (tex != null){
				rend[i].GetPropertyBlock(propBlock);
				propBlock.SetTexture("_MainTex", tex);
				if (controls.CTRL.night_mode_value>0){
					rend[i].sharedMaterial.EnableKeyword("_EMISSION_ENABLED");
				} else {
					rend[i].sharedMaterial.DisableKeyword("_EMISSION_ENABLED");
				}
				if (!simple_shader & use_color_multiplier){
					rend[i].sharedMaterial.EnableKeyword("_COLOR_ENABLED");
					
					temp_name = rend[i].transform.parent.parent.name;
					if (temp_name == "parent"){
						temp_name = rend[i].transform.parent.parent.parent.name;
					}
					if (temp_name == "doors"){
						temp_name = rend[i].transform.parent.parent.parent.parent.name;
					}
					if (temp_name != last_wagon_name){
						last_wagon_name = temp_name;
						if (is_cargo_wagon){
							color_mult = Random.ColorHSV(0f, 1f, 0f, 0.1f, color_mult_base_value - 0.1f, color_mult_base_value + 0.3f, 0.8f, 1f);
						} else {
							color_mult = Random.ColorHSV(0f, 1f, 0f, 0.05f, color_mult_base_value - 0.05f, color_mult_base_value + 0.2f, 0.9f, 1f);
						}
					}
					propBlock.SetColor("_Color", color_mult);
				}
				rend[i].SetPropertyBlock(propBlock);
			}
			// Spreads the work by yielding a frame after every tenth renderer.
			if (i % 10 == 0){ yield return null; }
		}
		yield return null;
		if (controls.CTRL.night_mode_value>0 && allow_door_open_at_start){
			for (int i = 0; i<Real_wagon_count; i++){
				if (wagon_tc[i].allow_door_open){ wagon_tc[i].SetEmissionTex(false, warmEmissionColor); }
			}
		}
	}
    
	//save-load system
	public void LoadData(ref GameData data){
		if (data.MainTrains.ContainsKey(this.name)){
			MainTrainData MT_data = data.MainTrains[this.name];
			// Enabled state before loading, compared later with the saved state to decide whether
			// diesel smoke must be stopped or started.
			bool ActiveStatus = this.enabled;
			this.enabled = MT_data.enabled;
			this.train_id = MT_data.train_id;
			this.train_disabled = MT_data.train_disabled;
			this.need_to_station = MT_data.train_need_to_station;
			this.contains_repair_wagon = MT_data.contains_repair_wagon;
			this.repair_mode = MT_data.repair_mode;
			this.contains_snowplow_wagon = MT_data.contains_snowplow_wagon;
			this.contains_broken_wheels_wagon = MT_data.contains_broken_wheels_wagon;
			this.snowplow_mode = MT_data.snowplow_mode;
			this.Real_wagon_count = MT_data.Real_wagon_count;
			this.disconnect_index = MT_data.disconnect_index;
			this.index_for_target = MT_data.index_for_target;
			this.fuel = MT_data.fuel;
			this.resource = MT_data.resource;
			this.freetrain_start_index = MT_data.freetrain_start_index;
			this.freetrain_distance = MT_data.freetrain_distance;
			this.freetrain_distance_to_set = MT_data.freetrain_distance_to_set;
			this.connect_status = MT_data.connect_status;
			this.headlight_status = MT_data.headlight_status;
			this.insidelight_status = MT_data.insidelight_status;
			this.all_power_status = MT_data.all_power_status;
            this.pos = MT_data.pos;
            this.pos_for_reverse = MT_data.pos_for_reverse;
            this.reversed = MT_data.reversed;
            this.reversed_int = MT_data.reversed_int;
            this.wagon_collided = MT_data.wagon_collided;
            this.train_collided = MT_data.train_collided;
            this.speed = MT_data.speed;
            this.speed_sign = MT_data.speed_sign;
            this.speed_limit_in_block_cur = MT_data.speed_limit_in_block_cur;
			this.engine_force_cur = MT_data.engine_force_cur;
			this.crash_brake_force = MT_data.crash_brake_force;
			this.increment = MT_data.increment;
            this.station_side_cur = MT_data.station_side_cur;
            this.station_number_cur = MT_data.station_number_cur;
            this.station_path_number_cur = MT_data.station_path_number_cur;
            this.station_type_cur = MT_data.station_type_cur;
            this.station_number_last = MT_data.station_number_last;
            this.cur = MT_data.cur;
            this.start_cur = MT_data.start_cur;
            this.start_points = MT_data.start_points;
            this.start_increment = MT_data.start_increment;
            this.points_passed = MT_data.points_passed;
            this.points_passed_increment = MT_data.points_passed_increment;
            this.points_passed_cur = MT_data.points_passed_cur;
			// The ring length comes from the saved array, so the wrap arithmetic matches the saved
			// data even if the setting has changed.
			this.points_passed_count = this.points_passed.Length - 2;
            this.lastblock = MT_data.lastblock;
            this.lastpoint = MT_data.lastpoint;
            this.block_point_to_check = MT_data.block_point_to_check;
            this.block_point_to_check_increment = MT_data.block_point_to_check_increment;
            this.reserved = MT_data.reserved;
            this.last_reserved_next_block_point = MT_data.last_reserved_next_block_point;
            this.next_block_point = MT_data.next_block_point;
            this.shock_time = MT_data.shock_time;
            this.shock_type = MT_data.shock_type;
            this.shock_type_last = MT_data.shock_type_last;
            this.shock_speed_time = MT_data.shock_speed_time;
            this.allow_door_open = MT_data.allow_door_open;
            this.doors_status = MT_data.doors_status;
            this.doors_moving = MT_data.doors_moving;
            this.door_anim = MT_data.door_anim;
            this.turn_repair_mode_coroutine_running = MT_data.turn_repair_mode_coroutine_running;
            this.turn_repair_mode_is_going_to_be_on = MT_data.turn_repair_mode_is_going_to_be_on;
            this.repair_train_functionality_running = MT_data.repair_train_functionality_running;
            this.turn_snowplow_mode_coroutine_running = MT_data.turn_snowplow_mode_coroutine_running;
            this.turn_snowplow_mode_coroutine_Plug = MT_data.turn_snowplow_mode_coroutine_Plug;
            this.turn_snowplow_mode_coroutine_PlugNiz = MT_data.turn_snowplow_mode_coroutine_PlugNiz;
            this.turn_snowplow_mode_coroutine_status = MT_data.turn_snowplow_mode_coroutine_status;
			
			if (DataPersistenceManager.DPM.loadPointsReferenceRequired){
				this.cur = pathanalizer.ref_points[this.cur];
				this.start_cur = pathanalizer.ref_points[this.start_cur];
				for (int j = 0; j < this.points_passed.Length; j++) {
					this.points_passed[j] = pathanalizer.ref_points[this.points_passed[j]];
				}
				// A single start point is left as is; only real candidate lists are remapped.
				if (this.start_points.Length > 1){
					for (int j = 0; j < this.start_points.Length; j++) {
						this.start_points[j] = pathanalizer.ref_points[this.start_points[j]];
					}
				}
				if (this.lastpoint != -1){
					this.lastpoint = pathanalizer.ref_points[this.lastpoint];
				}
				this.next_block_point = pathanalizer.ref_points[this.next_block_point];
				this.block_point_to_check = pathanalizer.ref_points[this.block_point_to_check];

				// Only an enabled train holds track, so only it occupies its front and rear and
				// reserves again.
				if (this.enabled){
					pathanalizer.occupy(this.cur, this.train_id);
					pathanalizer.occupy(this.lastpoint, this.train_id);
					if (this.reserved) { pathanalizer.reserve(this.next_block_point, this.train_id); }
				}
			}

			this.length = 0f;
			this.mass = 0f;
			this.first_electric_mt_wagon = -1;
			for (int j = 0; j < this.Real_wagon_count; j++) {
				// Wagons are looked up by saved wagon id, so the order of the saved arrays decides
				// the wagon order.
				this.wagon_tc[j] = controls.CTRL.GetWagonByID(MT_data.wagon_id[j]);
				this.wagon_tc[j].wagon_id = MT_data.wagon_id[j];
				// When the save has no ownership arrays, these per-wagon fields keep their current
				// values.
				if (MT_data.wagon_train_id_current != null){
					this.wagon_tc[j].train_id_current = MT_data.wagon_train_id_current[j];
					this.wagon_tc[j].is_mt_train = MT_data.wagon_is_mt_train[j];
					if (!this.wagon_tc[j].is_mt_train) {
						this.wagon_tc[j].mt_this_train = null;
					}
					if (MT_data.trainIsBase[j]){
						this.wagon_tc[j].mt_this_train = this;
					}
					if (MT_data.enabled && !this.wagon_tc[j].is_mt_train && this.wagon_tc[j].trainType > 0){
						this.wagon_tc[j].ft = controls.CTRL.freetrainpool[0];
					}
				}
                this.wagon_tc[j].need_to_station = MT_data.need_to_station[j];
				if (MT_data.has_broken_wheels != null){
					this.wagon_tc[j].has_broken_wheels = MT_data.has_broken_wheels[j];
				}
				this.wagon[j] = this.wagon_tc[j].GetComponent<Rigidbody>();
				if (MT_data.trainIsControlling[j]){
					this.wagon_tc[j].mtcur = this;
				}
                if (this.wagon_tc[j].dt != null && this.wagon_tc[j].ft == null) {
                    this.wagon_tc[j].ft = ctrl.freetrainpool[0];
                }
				// Saved collision_type values 0, 1 and 2 select the main, simple free and dummy
				// collision handlers.
				switch (MT_data.collision_type[j]){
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
				// Spacing is rebuilt as in Start. For example wagon 0 with first_axis 2 gives 2,
				// and wagon 1 after a wagon with third_axis 1.5, its own first_axis 2 and the 0.4
				// gap gives 3.9.
				if (this.enabled){
					// A wagon saved with the other orientation is flipped before its spacing is
					// read, because flipping swaps first_axis and third_axis.
					if (this.wagon_tc[j].reversed_int != MT_data.wagon_reversed_int[j]){
						this.reverseByWagon(j);
					}
					this.wagon_tc[j].index = j;
					this.wagon_tc[j].alreadyLoaded = true;
					if (j == 0){
						this.first_axis_distance[j] = this.wagon_tc[j].first_axis;
					} else {
						this.first_axis_distance[j] = this.wagon_tc[j - 1].third_axis + this.wagon_tc[j].first_axis + this.between_wagon_distance;
					}
					this.second_axis_distance[j] = this.wagon_tc[j].second_axis;
					this.length += this.first_axis_distance[j] + this.second_axis_distance[j];
					this.mass += this.wagon_tc[j].mass;
				}
				if (this.wagon_tc[j].is_mt_train && this.wagon_tc[j].mt_this_train != null && this.wagon_tc[j].mt_this_train.is_electric){
					if (this.first_electric_mt_wagon == -1){
						this.first_electric_mt_wagon = j;
					}
					this.last_electric_mt_wagon = j;
				}
				if (MT_data.userType != null){
					this.wagon_tc[j].userType = MT_data.userType[j];
				}
			}
			
			if (this.Real_wagon_count > 0) {
				this.last_axis_distance = this.wagon_tc[this.Real_wagon_count - 1].third_axis;
				this.length += this.last_axis_distance;
				this.lenghtSqr = this.length * this.length;
			}
			// Restores the live coupling spacing that SaveData stored.
			if (this.connect_status){
				this.first_axis_distance[this.freetrain_start_index] = this.freetrain_distance;
			}
			// Repair wagons are counted in index order, so repair_wagon_num must match the order
			// in which SaveData appended their entries.
			if (this.contains_repair_wagon){
				int repair_wagon_num = 0;
				Animation Anim = null;
				for (int j = 0; j < this.Real_wagon_count; j++) {
					if (this.wagon_tc[j].repair_wagon) {
						if (MT_data.wagon_repair_type != null){
							this.wagon_tc[j].repair_type = MT_data.wagon_repair_type[repair_wagon_num];
						}
						Anim = this.wagon[j].GetComponentInChildren<Animation>(true);
						if (this.wagon_tc[j].trainType == 10000){
							if (this.wagon_tc[j].repair_type == 0){
								Anim["edk300_bashnya"].normalizedTime = MT_data.wagon_animationTime_1[repair_wagon_num];
								Anim["edk300_bashnya"].weight = 1f;
								Anim["edk300_bashnya_reversed"].normalizedTime = MT_data.wagon_animationTime_2[repair_wagon_num];
								Anim["edk300_bashnya_reversed"].weight = 1f;

								// Enabling both clips, sampling and disabling them again poses the
								// crane at the saved time without playing it.
								Anim["edk300_bashnya"].enabled = true;
								Anim["edk300_bashnya_reversed"].enabled = true;
								Anim.Sample();
								Anim["edk300_bashnya"].enabled = false;
								Anim["edk300_bashnya_reversed"].enabled = false;
							} else {
								Anim["edk300_bashnya_low"].normalizedTime = MT_data.wagon_animationTime_1[repair_wagon_num];
								Anim["edk300_bashnya_low"].weight = 1f;
								Anim["edk300_bashnya_low_reversed"].normalizedTime = MT_data.wagon_animationTime_2[repair_wagon_num];
								Anim["edk300_bashnya_low_reversed"].weight = 1f;

								Anim["edk300_bashnya_low"].enabled = true;
								Anim["edk300_bashnya_low_reversed"].enabled = true;
								Anim.Sample();
								Anim["edk300_bashnya_low"].enabled = false;
								Anim["edk300_bashnya_low_reversed"].enabled = false;
							}
						}
						if (this.wagon_tc[j].trainType == 10001){
							Anim["kmp65m"].normalizedTime = MT_data.wagon_animationTime_1[repair_wagon_num];
							Anim["kmp65m"].weight = 1f;
							Anim["kmp65m_reversed"].normalizedTime = MT_data.wagon_animationTime_2[repair_wagon_num];
							Anim["kmp65m_reversed"].weight = 1f;

							Anim["kmp65m"].enabled = true;
							Anim["kmp65m_reversed"].enabled = true;
							Anim.Sample();
							Anim["kmp65m"].enabled = false;
							Anim["kmp65m_reversed"].enabled = false;
						}
						this.wagon_tc[j].repair_mode = MT_data.wagon_repair_mode[repair_wagon_num];
						this.wagon_tc[j].repair_mode_sign = MT_data.wagon_repair_mode_sign[repair_wagon_num];
						repair_wagon_num++;
					}
				}
				if (this.turn_repair_mode_coroutine_running){
					this.StartCoroutine("turn_repair_mode_coroutine");
				}
			}
			if (this.contains_snowplow_wagon){
				int snowplow_num = 0;
				for (int j = 0; j < this.Real_wagon_count; j++) {
					if (this.wagon_tc[j].snowplow_wagon) {
						this.wagon_tc[j].snowplow_mode = MT_data.wagon_snowplow_mode[snowplow_num];
						// Each snowplow wagon uses four consecutive floats, matching the four
						// values SaveData adds through GetSnoplowAnim.
						this.wagon_tc[j].SetSnowplowAnim(MT_data.wagon_snowplow_animation[snowplow_num * 4], MT_data.wagon_snowplow_animation[snowplow_num * 4 + 1], MT_data.wagon_snowplow_animation[snowplow_num * 4 + 2], MT_data.wagon_snowplow_animation[snowplow_num * 4 + 3]);
						snowplow_num++;
					}
				}
				if (this.turn_snowplow_mode_coroutine_running){
					this.StartCoroutine(this.turn_snowplow_mode_coroutine(this.turn_snowplow_mode_coroutine_Plug, this.turn_snowplow_mode_coroutine_PlugNiz, this.turn_snowplow_mode_coroutine_status));
				}
			}
			if (this.raildirtclean_train && MT_data.raildirtcleanStatus){
				Invoke("EnableRailCleaner", 0.001f);
			}
			this.calc_speed = 0f;
			if (this.enabled){
				// The mover must match the saved direction before setpos places the wagons.
				if (this.speed_sign == -1) {
					this.first_axis = new delegate_first_axis(this.first_axis_pos_backward);
				} else {
					this.first_axis = new delegate_first_axis(this.first_axis_pos);
				}
				this.setpos();
				this.set_main_color();
				if (this.speed>0f){ this.brake_force_mult = 0f; }
				if (MT_data.freetrain_move_to_right_distance_running){
					this.StartCoroutine("freetrain_move_to_right_distance");
				}

				if (this.allow_door_open){
					int wagon_door_num = 0;
					for (int j = 0; j < this.Real_wagon_count; j++) {
						if (this.wagon_tc[j].allow_door_open){
							// Door side per wagon: the train's side times the wagon's own flip
							// times the train's flip.
							this.wagon_tc[j].station_side_cur = this.station_side_cur * this.wagon_tc[j].reversed_int * this.reversed_int;
							this.wagon_tc[j].door_anim = MT_data.wagon_door_anim[wagon_door_num];
							this.wagon_tc[j].door_animation();
							wagon_door_num++;
						}
					}
					if (this.doors_moving && this.allow_door_open) { this.StartCoroutine("open_door_by_wagon_coroutine"); }
					if (data.open_door_progress_enabled){
						ctrl.StopCoroutine("Passenger_Load_Progress");
						ctrl.StartCoroutine("Passenger_Load_Progress");
					}
					if (this.doors_moving || this.doors_status){
						ctrl.StopCoroutine("Check_Open_Door_Pereodicaly");
						ctrl.StartCoroutine("Check_Open_Door_Pereodicaly");
					}
				}
				// set_speed_time is false, so the coroutine resumes with the saved
				// shock_speed_time instead of starting a new speed kick.
				if (MT_data.shock_coroutine_running){
					this.shock_coroutine = this.StartCoroutine(this.train_shock_coroutine(this.shock_type, false));
					this.start_train_shock(this.shock_type);
				}
				if (this.repair_train_functionality_running){
					this.StartCoroutine("repair_train_functionality_coroutine");
				}
				// 1000 stands for no limit; wagons with speed_limit 0 or below are ignored.
				int temp_wagon_speed_limit = 1000;
				for (int j = 0; j < this.Real_wagon_count; j++){
					this.wagon[j].gameObject.SetActive(MT_data.wagonGameObjectActive[j]);
					if (this.wagon_tc[j].speed_limit > 0){
						temp_wagon_speed_limit = Mathf.Min(temp_wagon_speed_limit,this.wagon_tc[j].speed_limit);
					}
				}
				if (temp_wagon_speed_limit < 1000){
					this.wagon_speed_limit = temp_wagon_speed_limit;
				}
				// Diesel smoke is stopped for a train that was running and started for one that is
				// running after the load.
				if (ActiveStatus != MT_data.enabled || MT_data.enabled){
					if (!this.is_electric){
						if (ActiveStatus){
							this.SmokeEnableDisable(false);
						}
						if (MT_data.enabled){
							for (int j = 0; j < this.Real_wagon_count; j++) {
								this.wagon[j].transform.GetChild(0).gameObject.SetActive(true);
							}
							this.SmokeEnableDisable(true);
						}
					}
				}
				// Crashed wagons get back their saved rigidbody state. Only the first of them
				// registers the crash collider, as collision_crash does for a live crash.
				if (this.train_collided){
					bool first_collider = true;
					for (int j = 0; j < this.Real_wagon_count; j++){
						if (this.wagon_collided[j]){
							this.wagon_tc[j].SetCollidedProperties();
							this.wagon[j].transform.position = MT_data.wagonRBPosition[j];
							this.wagon[j].transform.rotation = MT_data.wagonRBRotation[j];
							this.wagon[j].velocity = MT_data.wagonRBVelocity[j];
							this.wagon[j].angularVelocity = MT_data.wagonRBAngularVelocity[j];
							if (first_collider){
								first_collider = false;
								CrashCollidersManager.CCM.SetCollider(this.pos, this.train_id, this.wagon_tc[j]);
							}
						}
					}
				}
				if (this.headlight_status && !this.train_collided){
					this.TurnOnLights();
				}
				// TurnOnOffInsideLights toggles, so the flag is inverted first to end on the saved
				// value with the lights applied.
				if (this.insidelight_status){
					this.insidelight_status = !this.insidelight_status;
					this.TurnOnOffInsideLights();
				}
				this.CoupleActionWithWagon();
				controls.CTRL.SetTrainAfterLoad(this);
			}
			if (this.track_repair_train){
				int track_repair_num = this.GetTrackRepairWagon();
				this.wagon_tc[track_repair_num].SetRepairWagonParams(MT_data.strelaAnim, MT_data.reloadAnim);
				if (this.enabled){
					this.wagon_tc[track_repair_num].ResumeRepairWagonAnimationInvoke();
				}
			}
		}
	}
	/// <summary>
	/// Writes the train only when no entry with this name exists yet. The ring arrays and
	/// wagon_collided are stored as references to the live arrays. Per-wagon arrays are sized by
	/// Real_wagon_count. Door, repair and snowplow lists hold entries only for the wagons of that
	/// kind, in index order, and LoadData reads them in that same order.
	/// </summary>
	public void SaveData(ref GameData data){
		if (!data.MainTrains.ContainsKey(this.name)){
			MainTrainData MT_data = new MainTrainData();
			
			MT_data.enabled = this.enabled;
			MT_data.train_id = this.train_id;
			MT_data.train_disabled = this.train_disabled;
			MT_data.train_need_to_station = this.need_to_station;
			MT_data.contains_repair_wagon = this.contains_repair_wagon;
			MT_data.repair_mode = this.repair_mode;
			MT_data.contains_snowplow_wagon = this.contains_snowplow_wagon;
			MT_data.contains_broken_wheels_wagon = this.contains_broken_wheels_wagon;
			MT_data.snowplow_mode = this.snowplow_mode;
			if (this.raildirtclean_train){
				MT_data.raildirtcleanStatus = this.GetRailCleanStatus();
			}
			MT_data.Real_wagon_count = this.Real_wagon_count;
			MT_data.disconnect_index = this.disconnect_index;
			MT_data.index_for_target = this.index_for_target;
			MT_data.fuel = this.fuel;
			MT_data.resource = this.resource;
			MT_data.freetrain_start_index = this.freetrain_start_index;
			// Stores the live coupling spacing from first_axis_distance, which the coupling
			// animation may have changed since connect.
			MT_data.freetrain_distance = this.connect_status ? this.first_axis_distance[this.freetrain_start_index] : 0f;
			MT_data.freetrain_distance_to_set = this.freetrain_distance_to_set;
			MT_data.connect_status = this.connect_status;
			MT_data.headlight_status = this.headlight_status;
			MT_data.insidelight_status = this.insidelight_status;
			MT_data.all_power_status = this.all_power_status;
			MT_data.pos = this.pos;
			MT_data.pos_for_reverse = this.pos_for_reverse;
			MT_data.reversed = this.reversed;
			MT_data.reversed_int = this.reversed_int;
            MT_data.wagon_collided = this.wagon_collided;
            MT_data.train_collided = this.train_collided;
            MT_data.speed = this.speed;
            MT_data.speed_sign = this.speed_sign;
            MT_data.speed_limit_in_block_cur = this.speed_limit_in_block_cur;
			MT_data.engine_force_cur = this.engine_force_cur;
			MT_data.crash_brake_force = this.crash_brake_force;
			MT_data.increment = this.increment;
            MT_data.station_side_cur = this.station_side_cur;
            MT_data.station_number_cur = this.station_number_cur;
            MT_data.station_path_number_cur = this.station_path_number_cur;
            MT_data.station_type_cur = this.station_type_cur;
            MT_data.station_number_last = this.station_number_last;
            MT_data.cur = this.cur;
            MT_data.start_cur = this.start_cur;
            MT_data.start_points = this.start_points;
            MT_data.start_increment = this.start_increment;
            MT_data.points_passed = this.points_passed;
            MT_data.points_passed_increment = this.points_passed_increment;
            MT_data.points_passed_cur = this.points_passed_cur;
            MT_data.lastblock = this.lastblock;
            MT_data.lastpoint = this.lastpoint;
            MT_data.block_point_to_check = this.block_point_to_check;
            MT_data.block_point_to_check_increment = this.block_point_to_check_increment;
            MT_data.reserved = this.reserved;
            MT_data.last_reserved_next_block_point = this.last_reserved_next_block_point;
            MT_data.next_block_point = this.next_block_point;
            MT_data.shock_coroutine_running = this.shock_coroutine != null;
            MT_data.shock_time = this.shock_time;
            MT_data.shock_type = this.shock_type;
            MT_data.shock_type_last = this.shock_type_last;
            MT_data.shock_speed_time = this.shock_speed_time;
            MT_data.allow_door_open = this.allow_door_open;
            MT_data.doors_status = this.doors_status;
            MT_data.doors_moving = this.doors_moving;
            MT_data.door_anim = this.door_anim;
            MT_data.freetrain_move_to_right_distance_running = this.freetrain_move_to_right_distance_running;
            MT_data.turn_repair_mode_coroutine_running = this.turn_repair_mode_coroutine_running;
            MT_data.turn_repair_mode_is_going_to_be_on = this.turn_repair_mode_is_going_to_be_on;
            MT_data.repair_train_functionality_running = this.repair_train_functionality_running;
            MT_data.turn_snowplow_mode_coroutine_running = this.turn_snowplow_mode_coroutine_running;
            MT_data.turn_snowplow_mode_coroutine_Plug = this.turn_snowplow_mode_coroutine_Plug;
            MT_data.turn_snowplow_mode_coroutine_PlugNiz = this.turn_snowplow_mode_coroutine_PlugNiz;
            MT_data.turn_snowplow_mode_coroutine_status = this.turn_snowplow_mode_coroutine_status;
            MT_data.trainIsControlling = new bool[this.Real_wagon_count];
            MT_data.trainIsBase = new bool[this.Real_wagon_count];
            MT_data.ft_train_id = new int[this.Real_wagon_count];
            MT_data.userType = new byte[this.Real_wagon_count];
            MT_data.collision_type = new byte[this.Real_wagon_count];
            MT_data.wagonGameObjectActive = new bool[this.Real_wagon_count];
            MT_data.wagonRBPosition = new Vector3[this.Real_wagon_count];
            MT_data.wagonRBRotation = new Quaternion[this.Real_wagon_count];
            MT_data.wagonRBVelocity = new Vector3[this.Real_wagon_count];
            MT_data.wagonRBAngularVelocity = new Vector3[this.Real_wagon_count];
            MT_data.wagon_id = new int[this.Real_wagon_count];
            MT_data.wagon_train_id_current = new int[this.Real_wagon_count];
            MT_data.wagon_is_mt_train = new bool[this.Real_wagon_count];
            MT_data.need_to_station = new bool[this.Real_wagon_count];
            MT_data.has_broken_wheels = new bool[this.Real_wagon_count];
            MT_data.wagon_reversed_int = new int[this.Real_wagon_count];
            MT_data.wagon_door_anim = new List<float>();
			for (int j = 0; j < this.Real_wagon_count; j++) {
				MT_data.trainIsControlling[j] = this.wagon_tc[j].mtcur == this;
				MT_data.trainIsBase[j] = this.wagon_tc[j].mt_this_train == this;
				if (this.wagon_tc[j].ft != null){
					MT_data.ft_train_id[j] = this.wagon_tc[j].ft.train_id;
				} else {
					MT_data.ft_train_id[j] = -1;
				}
				MT_data.userType[j] = this.wagon_tc[j].userType;
				MT_data.collision_type[j] = this.wagon_tc[j].collision_type;
				MT_data.wagonGameObjectActive[j] = this.wagon[j].gameObject.activeSelf;
				// Rigidbody state is kept only for crashed wagons; the others are placed on the
				// rails again by setpos.
				if (this.wagon_tc[j].collided){
					MT_data.wagonRBPosition[j] = this.wagon[j].transform.position;
					MT_data.wagonRBRotation[j] = this.wagon[j].transform.rotation;
					MT_data.wagonRBVelocity[j] = this.wagon[j].velocity;
					MT_data.wagonRBAngularVelocity[j] = this.wagon[j].angularVelocity;
				}
				MT_data.wagon_id[j] = this.wagon_tc[j].wagon_id;
				MT_data.wagon_train_id_current[j] = this.wagon_tc[j].train_id_current;
				MT_data.wagon_is_mt_train[j] = this.wagon_tc[j].is_mt_train;
				MT_data.need_to_station[j] = this.wagon_tc[j].need_to_station;
				MT_data.has_broken_wheels[j] = this.wagon_tc[j].has_broken_wheels;
				MT_data.wagon_reversed_int[j] = this.wagon_tc[j].reversed_int;
				if (this.wagon_tc[j].allow_door_open) { MT_data.wagon_door_anim.Add(this.wagon_tc[j].door_anim); }
			}
			if (this.contains_repair_wagon){
				MT_data.wagon_animationTime_1 = new List<float>();
				MT_data.wagon_animationTime_2 = new List<float>();
				MT_data.wagon_repair_type = new List<byte>();
				MT_data.wagon_repair_mode = new List<float>();
				MT_data.wagon_repair_mode_sign = new List<float>();
				Animation Anim = null;
				for (int j = 0; j < this.Real_wagon_count; j++) {
					if (this.wagon_tc[j].repair_wagon) {
						Anim = this.wagon[j].GetComponentInChildren<Animation>(true);
						// While the crane coroutine runs, the live clip times are saved. Otherwise
						// the pose is stored as repair_mode and 1 - repair_mode.
						if (this.turn_repair_mode_coroutine_running){
							if (this.wagon_tc[j].trainType == 10000){
								if (this.wagon_tc[j].repair_type == 0){
									MT_data.wagon_animationTime_1.Add(Anim["edk300_bashnya"].normalizedTime);
									MT_data.wagon_animationTime_2.Add(Anim["edk300_bashnya_reversed"].normalizedTime);
								} else {
									MT_data.wagon_animationTime_1.Add(Anim["edk300_bashnya_low"].normalizedTime);
									MT_data.wagon_animationTime_2.Add(Anim["edk300_bashnya_low_reversed"].normalizedTime);
								}
							}
							if (this.wagon_tc[j].trainType == 10001){
								MT_data.wagon_animationTime_1.Add(Anim["kmp65m"].normalizedTime);
								MT_data.wagon_animationTime_2.Add(Anim["kmp65m_reversed"].normalizedTime);
							}
						} else {
							MT_data.wagon_animationTime_1.Add(this.wagon_tc[j].repair_mode);
							MT_data.wagon_animationTime_2.Add(1f - this.wagon_tc[j].repair_mode);
						}
						MT_data.wagon_repair_type.Add(this.wagon_tc[j].repair_type);
						MT_data.wagon_repair_mode.Add(this.wagon_tc[j].repair_mode);
						MT_data.wagon_repair_mode_sign.Add(this.wagon_tc[j].repair_mode_sign);
					}
				}
			}
			if (this.contains_snowplow_wagon){
				MT_data.wagon_snowplow_mode = new List<float>();
				MT_data.wagon_snowplow_animation = new List<float>();
				for (int j = 0; j < this.Real_wagon_count; j++) {
					if (this.wagon_tc[j].snowplow_wagon) {
						MT_data.wagon_snowplow_mode.Add(this.wagon_tc[j].snowplow_mode);
						MT_data.wagon_snowplow_animation.AddRange(this.wagon_tc[j].GetSnoplowAnim());
					}
				}
			}
			if (this.track_repair_train){
				int track_repair_num = this.GetTrackRepairWagon();
				this.wagon_tc[track_repair_num].GetRepairWagonParams(out MT_data.strelaAnim, out MT_data.reloadAnim);
			}
			data.MainTrains.Add(this.name, MT_data);
		}
	}

	/// <summary>
	/// Toggles the inside lights and applies the new state to every wagon that allows doors.
	/// </summary>
	public void TurnOnOffInsideLights(){
		insidelight_status = !insidelight_status;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].allow_door_open){
				wagon_tc[i].EnableInsideLight(insidelight_status);
			}
		}
	}
	/// <summary>
	/// The first wagon that has lights and any light objects gets the headlights, and every other
	/// wagon with light objects is switched off. The last wagon then gets red lights, after the
	/// loop so its off state is overridden.
	/// </summary>
	public void TurnOnLights(){
		bool zeroWag = true;
		for (int i = 0; i < Real_wagon_count; i++){
			if (wagon_tc[i].lightsAreExistOnWagon){
				if (zeroWag){
					if (wagon_tc[i].someLightsAreExistOnWagon){
						wagon_tc[i].TurnOnLights();
						zeroWag = false;
					}
				} else {
					if (wagon_tc[i].someLightsAreExistOnWagon) { wagon_tc[i].TurnOffAllLights(); }
				}
			} else {
				if (wagon_tc[i].someLightsAreExistOnWagon) { wagon_tc[i].TurnOffAllLights(); }
			}
		}
		if (wagon_tc[Real_wagon_count - 1].someLightsAreExistOnWagon) { wagon_tc[Real_wagon_count - 1].TurnOnLightsRed(); }
		headlight_status = true;
	}
	public void TurnOffLights(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].someLightsAreExistOnWagon) { wagon_tc[i].TurnOffAllLights(); }
		}
		headlight_status = false;
	}
	/// <summary>
	/// The following lookups return the first matching wagon index, or -1 when none matches.
	/// </summary>
	public int GetFirstMainTrainWagon(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].mt_this_train == this) {
				return i;
			}
		}
		return -1;
	}
	public int GetTrackMeasureWagon(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_measure_wagon){
				return i;
			}
		}
		return -1;
	}
	public bool GetTrackMeasureWagonStatus(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_measure_wagon && wagon_tc[i].trackRoughnessFinder.enabled){
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Toggle: if a measuring wagon is running, the first one found is stopped. Otherwise the
	/// highest-indexed measuring wagon is started, because the loop overwrites the candidate each
	/// time.
	/// </summary>
	public void TrackMeasureWagonSwitch(){
		int track_measure_wagon_num_enabled = -1;
		int track_measure_wagon_num_first = -1;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_measure_wagon) {
				if (wagon_tc[i].trackRoughnessFinder.enabled){
					track_measure_wagon_num_enabled = i;
					break;
				} else {
					track_measure_wagon_num_first = i;
				}
			}
		}
		if (track_measure_wagon_num_enabled != -1){
			wagon_tc[track_measure_wagon_num_enabled].trackRoughnessFinder.enabled = false;
		} else {
			if (track_measure_wagon_num_first != -1){
				wagon_tc[track_measure_wagon_num_first].trackRoughnessFinder.enabled = true;
			}
		}
	}
	/// <summary>
	/// With status true only the first measuring wagon in index order runs; every other one is
	/// stopped.
	/// </summary>
	public void TrackMeasureWagonSwitch(bool status){
		int track_measure_wagon_num_first = -1;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_measure_wagon){
				if (status && track_measure_wagon_num_first == -1){
					wagon_tc[i].trackRoughnessFinder.enabled = true;
				} else {
					wagon_tc[i].trackRoughnessFinder.enabled = false;
				}
				track_measure_wagon_num_first = i;
			}
		}
	}
	public int GetTrackRepairWagon(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_repair_wagon && wagon_tc[i].mt_this_train == this){
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Returns the midpoint between the repair wagon's two axles and its path point. Without such a
	/// wagon it returns the zero vector and the front point cur.
	/// </summary>
	public Vector3 GetTrackRepairWagonPos(out int point){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_repair_wagon && wagon_tc[i].mt_this_train == this){
				point = wagon_tc[i].pathPoint;
				return (wagon_pos[i] + wagon_pos_2[i]) / 2f;
			}
		}
		point = this.cur;
		return zero;
	}
	public void StartRepairTrack(int damageObjNum){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_repair_wagon && wagon_tc[i].mt_this_train == this){
				if (wagon_tc[i].IsRepairWagonCargoLoaded()){
					wagon_tc[i].StartRepairTrack(damageObjNum);
				} else {
					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_cargoload"], 0, 5f, true);
				}
				break;
			}
		}
	}
	public void StartReload(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].track_repair_wagon && wagon_tc[i].mt_this_train == this){
				wagon_tc[i].StartReload();
				break;
			}
		}
	}
	/// <summary>
	/// Calls CoupleAction on every wagon that asks for it: the first wagon gets (false, true), the
	/// last (true, false), those between (true, true), and a lone wagon (false, false).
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
	public void set_main_color(){
		for (int i = 0; i < Real_wagon_count; i++){
            wagon_tc[i].set_free_to_maincolor();
		}
	}
	/// <summary>
	/// Only wagons owned by this train have their smoke emitters switched, and each emitter is
	/// pointed back at this train when enabled.
	/// </summary>
	public void SmokeEnableDisable(bool smokeEnable){
		if (smokeEnable){
			for (int i = 0; i < Real_wagon_count; i++) {
				if (wagon_tc[i].mt_this_train == this) {
					smoke_diesel = wagon[i].GetComponentsInChildren<Smoke_Diesel>();
					for (int j = 0; j < smoke_diesel.Length; j++) {
						smoke_diesel[j].train = this;
						smoke_diesel[j].set_particles_to_emit();
					}
				}
			}
		} else {
			for (int i = 0; i < Real_wagon_count; i++) {
				if (wagon_tc[i].mt_this_train == this) {
					smoke_diesel = wagon[i].GetComponentsInChildren<Smoke_Diesel>();
					for (int j = 0; j < smoke_diesel.Length; j++) {
						smoke_diesel[j].set_particles_to_stop();
					}
				}
			}
		}
	}
	/// <summary>
	/// Prepares this unit to be driven through Force_Calculate_Ext: brakes, gravity and crash
	/// braking are cleared and a backward-running train is switched to forward travel.
	/// </summary>
	public void SetParamsForExternalPower(){
		brake_force_mult = 0f;
		G_force = 0f;
		crash_brake_force = 0f;
		if (speed_sign == -1) {
			speed_sign = 1;
			first_axis = new delegate_first_axis(this.first_axis_pos);
		}
	}
	/// <summary>
	/// Reads electricity and its type at the slots of the first and last electric powered wagons.
	/// </summary>
	public void GetElectricPowerMult(out float electricity1, out byte electricity_type_out1, out float electricity2, out byte electricity_type_out2){
		electricity1 = pathanalizer.get_current_point_electricity_and_type(this.points_passed[first_point_passed_for_electricity_check], out electricity_type_out1);
		electricity2 = pathanalizer.get_current_point_electricity_and_type(this.points_passed[last_point_passed_for_electricity_check], out electricity_type_out2);
	}
	/// <summary>
	/// Lets another controller compute this unit's traction at an externally given speed, throttle
	/// and supply. The call overwrites speed, engine_force_mult and the drag terms, then returns
	/// R_force. It returns 0 and sets power_mult to 0 when an electric unit has supply under 0.5 or
	/// a diesel unit has no fuel.
	/// </summary>
	public float Force_Calculate_Ext(float speed_ext, float engine_force_mult_ext, float electric_power_mult_ext){
		if (is_electric){
			if (electric_power_mult_ext < 0.5f){
				power_mult = 0f;
				return 0f;
			}
		} else {
			if (fuel<=0f){
				power_mult = 0f;
				return 0f;
			}
		}
		this.electric_power_mult = electric_power_mult_ext;
		this.speed = speed_ext;
		this.engine_force_mult = engine_force_mult_ext;
		this.force_air_resistance = this.koef_air_resistance * this.speed * this.speed;
		this.force_friction = this.koef_friction * this.speed;
		Force_Calculate();
		return R_force;
	}

	/// <summary>
	/// Checks the front point, then walks the ring backward from the newest slot to sec_point, the
	/// rear found by the last placement pass. The walk stops after 1000 steps.
	/// </summary>
	public bool check_train_point_is_on_station(){
		bool stationFound = false;
		int nextPoint = points_passed_cur;
		int control_sec = 0;
		if (pathanalizer.check_train_point_is_on_station(cur)){
			return true;
		}
		while (nextPoint != sec_point){
			nextPoint = nextPoint>0 ? nextPoint - 1 : points_passed_count + 1;
			if (pathanalizer.check_train_point_is_on_station(points_passed[nextPoint])){
				stationFound = true;
				break;
			}
			control_sec++;
			if (control_sec>1000){
				break;
			}
		}
		return stationFound;
	}

	//train_shock
	float shock_time = 0f;
	/// <summary>
	/// Shock state: shock_type 1 is a boost and any other value a slowdown. shock_time counts down
	/// from shock_time_max in half-second steps, and the static amplitude fields are shared by
	/// every MainTrain.
	/// </summary>
	public int shock_type;
	int shock_type_last = 0;
	Coroutine shock_coroutine;
	float shock_speed_time = 0f;
	WaitForSeconds shock_check_delay = new WaitForSeconds(0.5f);

	/// <summary>
	/// After a train switch, shows the remaining shock time on the interface or clears a finished
	/// shock.
	/// </summary>
	public void set_shock_after_switch(){
		if (shock_time>0f && shock_type != 0){
			ctrl.set_shock_info(shock_time/shock_time_max);
		} else {
			shock_type = 0;
			shock_time = 0f;
			ctrl.set_shock_info(0f);
		}
	}
	static float shock_positive_amplitude = 0.3f;
	static float shock_positive_speed_amplitude = 35f;
	static float shock_negative_amplitude = 0.2f;
	static float shock_negative_speed_amplitude = 20f;
	static float shock_time_max = 10f;
	static float shock_cur_speed_amplitude;
	static float shock_cur_speed_mult;

	/// <summary>
	/// Only an enabled electric train that has not crashed reacts. Type 1 adds the positive score
	/// and sets engine_force_cur to 1.3 times engine_force; other types apply 0.8 times. A repeated
	/// call resets the timer to 10 seconds, and the sound plays only when the type changes or no
	/// shock is running. A new coroutine starts only when none is running.
	/// </summary>
	public void start_train_shock(int type){
		if (!this.enabled){
			return;
		}
		if (!this.is_electric){
			return;
		}
		if (!this.train_collided){
			this.shock_type = type;
			this.shock_time = shock_time_max;
			if (type == 1){
				ctrl.score_add += ctrl.score_positive_shock;
				this.engine_force_cur = this.engine_force * (1 + shock_positive_amplitude);
				if (shock_type_last!=shock_type || shock_coroutine == null) { audiomanager.Play_Positional_Sound(audiomanager.bonus_speed_up, averagePos, max_sound_distance, 0.7f); }
			} else {
				ctrl.score_add += ctrl.score_negative_shock;
				this.engine_force_cur = this.engine_force * (1 - shock_negative_amplitude);
				if (shock_type_last!=shock_type || shock_coroutine == null) { audiomanager.Play_Positional_Sound(audiomanager.bonus_speed_down, averagePos, max_sound_distance, 0.7f); }
			}
			shock_type_last = shock_type;
			if (this.shock_coroutine == null){
				if (type == 1){
					shock_cur_speed_amplitude = shock_positive_speed_amplitude;
					shock_cur_speed_mult = 1f;
				} else {
					shock_cur_speed_amplitude = shock_negative_speed_amplitude;
					shock_cur_speed_mult = -1f;
				}
				ctrl.set_shock_info(1f);
				this.shock_coroutine = this.StartCoroutine(this.train_shock_coroutine(type, true));
			}
		}
	}

	/// <summary>
	/// Phase one changes speed by amplitude * deltaTime each frame, scaled by the throttle, for 0.6
	/// seconds; at full throttle a boost adds about 35 * 0.6 = 21. Phase two lowers shock_time by
	/// 0.5 every half second, 20 ticks from 10. Then engine_force_cur returns to engine_force
	/// unless the train has crashed.
	/// </summary>
	IEnumerator train_shock_coroutine(int type, bool set_speed_time){
		if (set_speed_time) { shock_speed_time = 0.6f; } //старт ускорения, остальное время - плавный спад
		while(shock_speed_time > 0f){
			if (shock_cur_speed_amplitude > 0f){
				speed = speed + shock_cur_speed_mult * shock_cur_speed_amplitude * Time.deltaTime * this.engine_force_mult;
			} else {
				speed = speed + shock_cur_speed_mult * shock_cur_speed_amplitude * Time.deltaTime;
			}
			shock_speed_time -= Time.deltaTime;
			if (speed < 0f){ speed = 0f; }
			yield return null;
		}
		while(shock_time>0f){
			if (this.enabled){ ctrl.set_shock_info(shock_time / shock_time_max); }
			shock_time -= 0.5f;
			yield return shock_check_delay;
		}
		if (!this.train_collided){
			this.shock_type = 0;
			this.engine_force_cur = this.engine_force;
		}
		if (this.enabled){ ctrl.set_shock_info(0f); }
		this.shock_coroutine = null;
	}

	/// <summary>
	/// Backward mover whose target is the newest passed point. When the step reaches it, that point
	/// becomes cur and its slot is reused for a point one step past the oldest end of the ring,
	/// found from the slot after it by going against its stored direction; the direction is negated
	/// back to the ring's convention. The cursor then moves one slot back, so the buffer keeps its
	/// length. The result lies control_dist past the reached point, toward the next older point.
	/// </summary>
	Vector3 first_axis_pos_backward(){
		float dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
        if (dist < calc_speed){
			lastCalculationWasDouble = false;
			float control_dist = 0f;
			int prev_point = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
			while (dist < calc_speed){
				cur = points_passed[points_passed_cur];
				increment = points_passed_increment[points_passed_cur];
				int temp_point = points_passed_cur>points_passed_count ? 0 : points_passed_cur+1;
				pathanalizer.get_next_point(points_passed[temp_point], -points_passed_increment[temp_point], this.electricity_type, out points_passed[points_passed_cur], out points_passed_increment[points_passed_cur], out electric_power_mult);
				points_passed_increment[points_passed_cur] = -points_passed_increment[points_passed_cur];
				points_passed_cur = prev_point;

				prev_point = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[cur] - Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]])*control_dist;
		}
		// Steps under 0.2 keep the position in doubles so many tiny moves are not lost to float
		// rounding.
		if (calc_speed < 0.001f){
			lastCalculationWasDouble = false;
			return pos;
		}
		if (calc_speed < 0.2f){
			Vector3 new_pos = Vector3.Normalize(points[points_passed[points_passed_cur]] - pos);
			if (lastCalculationWasDouble){
				posXd += new_pos.x * calc_speed;
				posYd += new_pos.y * calc_speed;
				posZd += new_pos.z * calc_speed;
				new_pos.x = (float)posXd;
				new_pos.y = (float)posYd;
				new_pos.z = (float)posZd;
			} else {
				lastCalculationWasDouble = true;
				new_pos = pos + new_pos * calc_speed;
				posXd = new_pos.x;
				posYd = new_pos.y;
				posZd = new_pos.z;
			}
			return new_pos;
		}
		lastCalculationWasDouble = false;
		return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos)*calc_speed;
	}

	/// <summary>
	/// Forward mover used by Start for trains that are not base trains. It fills the ring and
	/// tracks semaphores and stations like first_axis_pos but never calls occupy or reserve;
	/// reserved only records whether the next block was free. It does not update the speed limit or
	/// use the double accumulator.
	/// </summary>
	Vector3 first_axis_pos_no_occupy(){
		lastCalculationWasDouble = false;
		float dist = Vector3.Magnitude(points[cur] - pos);
		float control_dist = 0f;
		if (dist < calc_speed){
        	while (dist < calc_speed){
				points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur+1;
					points_passed[points_passed_cur] = cur;
					points_passed_increment[points_passed_cur] = increment;
					pathanalizer.get_next_point(cur, increment, this.electricity_type, out cur, out increment, out electric_power_mult);
					if (semaphore_passed){
						semaphore_passed = false;
						next_block_point = pathanalizer.find_next_block_point(block_point_to_check, block_point_to_check_increment);
						if (!pathanalizer.checkoccupation_and_reservation(next_block_point, train_id)){
							last_reserved_next_block_point = next_block_point;
							reserved = true;
						} else {
							reserved = false;
						}
					}
					if (this.semaphore[cur] != -1){
					  if (station_border[cur] == increment){
						station_side_cur = -station_side[cur][0] * increment * this.reversed_int;
						station_number_cur = station_number[cur][0];
						station_path_number_cur = station_path_number[cur][0];
						station_type_cur = station_type[cur][0];
					  }
					  block_point_to_check = cur;
					  block_point_to_check_increment = increment;
					  semaphore_passed = true;
					}
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[points_passed[points_passed_cur]] + Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * control_dist;
		}
		return pos + Vector3.Normalize(points[cur] - pos) * calc_speed;
	}
    /// <summary>
    /// Tests the front point's block, then each ring slot back to sec_point.
    /// </summary>
    public bool CheckTrainIsInBlock(int test_block){
		bool train_found = false;
		if (points_block[points_passed[points_passed_cur]] == test_block){
			train_found = true;
			return train_found;
		}
		int count_points = points_passed_cur;
		while (count_points != sec_point)
		{
			count_points = count_points > 0 ? count_points - 1 : points_passed_count + 1;
			if (points_block[points_passed[count_points]] == test_block){
				train_found = true;
				return train_found;
			}
		}
		return train_found;
	}
	public void ResetSpeedLimitAtBlock(){
		speed_limit_in_block_cur = -1;
		ctrl.StartStopShowSpeedLimit();
	}
	/// <summary>
	/// Puts colpos, a look-ahead point, on the path ahead of the front. The distance is
	/// fixedDeltaTime * speed² / (max_speed * 0.01) + 6. With max_speed 56, speed 20 and a step of
	/// 0.02 that is 0.02 * 400 / 0.56 + 6, about 20.3 units. When the path bends within that
	/// distance, it is followed through the four-argument get_next_point without changing the ring
	/// or cur.
	/// </summary>
	void collider_pos(){
        if (calc_speed < 0.001f){
            return;
        }
		pos_temp = points[cur] - pos;
		float dist = pos_temp.magnitude;
        float standart_speed_factor = max_speed * 0.01f;
        float dist_limit1 = Time.fixedDeltaTime * speed * speed / standart_speed_factor + 6f;
        float control_dist = 0f;
        if (dist < dist_limit1){
            int old_cur = points_passed[points_passed_cur];
            int inc = increment;
            int sec_cur = cur;
            while (dist < dist_limit1){
                old_cur = sec_cur;
                pathanalizer.get_next_point(sec_cur, inc, out sec_cur, out inc);
                control_dist = dist_limit1 - dist;
                dist += Vector3.Magnitude(points[sec_cur] - points[old_cur]);
            }
            colpos = points[old_cur] + Vector3.ClampMagnitude(points[sec_cur] - points[old_cur], control_dist);
        } else {
			if (dist > 0.000001f){
				colpos = pos + pos_temp*dist_limit1 / dist;
			} else {
				colpos = pos;
			}
        }
	}

	/// <summary>
	/// Forward mover. Each point reached is pushed into the next ring slot, overwriting the oldest,
	/// and get_next_point gives the following point, direction and supply. The first point after a
	/// semaphore occupies the new cur and tries to reserve the next block. A semaphore point
	/// updates station data when its border matches the direction, updates the speed limit and
	/// becomes block_point_to_check. The return value lies control_dist along the last reached
	/// segment.
	/// </summary>
	Vector3 first_axis_pos(){
		pos_temp = points[cur] - pos;
		float dist = pos_temp.magnitude;
		if (dist < calc_speed){
			lastCalculationWasDouble = false;
			float control_dist = 0f;
			while (dist < calc_speed){
				points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur+1;
				points_passed[points_passed_cur] = cur;
				points_passed_increment[points_passed_cur] = increment;
				pathanalizer.get_next_point(cur, increment, this.electricity_type, out cur, out increment, out electric_power_mult);
				if (semaphore_passed){
					pathanalizer.occupy(cur, train_id);
					semaphore_passed = false;
					next_block_point = pathanalizer.find_next_block_point(block_point_to_check, block_point_to_check_increment);
					if (!pathanalizer.checkoccupation_and_reservation(next_block_point, train_id))
					{
						pathanalizer.reserve(next_block_point, train_id);
						last_reserved_next_block_point = next_block_point;
						reserved = true;
					}
					else
					{
						reserved = false;
					}
				}
				
				if (this.semaphore[cur] != -1){
				  if (station_border[cur] == increment){
					station_side_cur = -station_side[cur][0] * increment * this.reversed_int;
					station_number_cur = station_number[cur][0];
					station_path_number_cur = station_path_number[cur][0];
					station_type_cur = station_type[cur][0];
				  }
				  // The interface is notified only when the block limit actually changes.
				  if (this.speed_limit_in_block_cur != speed_limit_in_block[cur][0]){
					this.speed_limit_in_block_cur = speed_limit_in_block[cur][0];
					ctrl.StartStopShowSpeedLimit();
				  }
				  block_point_to_check = cur;
				  block_point_to_check_increment = increment;
				  semaphore_passed = true;
				}
				control_dist = calc_speed - dist;
				dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
			}
			return points[points_passed[points_passed_cur]] + Vector3.ClampMagnitude(points[cur] - points[points_passed[points_passed_cur]], control_dist);
		}
		// A step below 0.00001 leaves the front where it is.
		if (calc_speed < 0.00001f){
			lastCalculationWasDouble = false;
			return pos;
		}
		if (calc_speed < 0.2f){
			Vector3 new_pos = Vector3.Normalize(points[cur] - pos);
			if (lastCalculationWasDouble){
				posXd += new_pos.x * calc_speed;
				posYd += new_pos.y * calc_speed;
				posZd += new_pos.z * calc_speed;
				new_pos.x = (float)posXd;
				new_pos.y = (float)posYd;
				new_pos.z = (float)posZd;
			} else {
				lastCalculationWasDouble = true;
				new_pos = pos + new_pos * calc_speed;
				posXd = new_pos.x;
				posYd = new_pos.y;
				posZd = new_pos.z;
			}
			return new_pos;
		}
		lastCalculationWasDouble = false;
		// A zero-length vector toward cur would give no direction, so the front stays at pos.
		if (dist > 0.000001f){
			return pos + pos_temp * calc_speed / dist;
		}
		return pos;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	Vector3 axis_pos_no_occupy(float use_dist, in Vector3 pos){
		sec_point = -1;
		float use_dist_pow2 = use_dist * use_dist;
		int count_points = points_passed_wagon_cur;
		int count_point_num = 0;
		while (Vector3.SqrMagnitude(pos - points[points_passed[count_points]]) < use_dist_pow2){
			count_points = count_points > 0 ? count_points - 1 : points_passed_count + 1;
			count_point_num++;
		}
		sec_point = count_points;

		
		if (count_point_num == 0){
			ret_pos = pos - Vector3.ClampMagnitude(pos - points[points_passed[sec_point]], use_dist);
			return ret_pos;
		} else {
			sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
			float dist_last = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
			float dist_first = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
			float k = (use_dist - dist_first)/(dist_last - dist_first);
			ret_pos = points[points_passed[sec_point_next]] + k*(points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);
			points_passed_wagon_cur = sec_point;
			return ret_pos;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	Vector3 axis_pos(float use_dist,in Vector3 pos){
		sec_point = -1;
		float use_dist_pow2 = use_dist * use_dist;
		int count_points = points_passed_wagon_cur;
		int count_point_num = 0;
		while (Vector3.SqrMagnitude(pos - points[points_passed[count_points]]) < use_dist_pow2){
			count_points = count_points > 0 ? count_points - 1 : points_passed_count + 1;
			count_point_num++;
		}
		sec_point = count_points;

        pathanalizer.occupy(points_passed[sec_point], train_id);
		if (count_point_num == 0){
			ret_pos = pos - Vector3.ClampMagnitude(pos - points[points_passed[sec_point]], use_dist);
			return ret_pos;
		} else {
			sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
			float dist_last = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
			float dist_first = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
			// Linear interpolation by distance from pos: with the nearer point at 3 and the
			// farther at 7, use_dist 5 gives k = 0.5, the middle of that segment.
			float k = (use_dist - dist_first)/(dist_last - dist_first);
			ret_pos = points[points_passed[sec_point_next]] + k*(points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);
			points_passed_wagon_cur = sec_point;
			return ret_pos;
		}
	}

	/// <summary>
	/// Drops the current reservation, then reserves point if PathAnalizer reports it free for this
	/// train.
	/// </summary>
	public void set_next_block_point(int point){
		if (reserved){
			pathanalizer.dereserve(last_reserved_next_block_point, train_id);
			reserved = false;
		}
		next_block_point = point;
		if (!pathanalizer.checkoccupation_and_reservation(next_block_point, train_id)){
			pathanalizer.reserve(next_block_point, train_id);
			last_reserved_next_block_point = next_block_point;
			reserved = true;
		} else {
			reserved = false;
		}
	}

	/// <summary>
	/// Flips one wagon in place. Its bad colliders are off during the move, first_axis and
	/// third_axis are swapped, and the model child toggles between no offset and a 180° turn
	/// shifted by second_axis. The box collider center is mirrored: with second_axis 10 and center
	/// 3 the shift is 2 * (5 - 3) = 4, giving 7 = 10 - 3. A crashed wagon is moved and turned in
	/// world space, because its transform is not placed from the rails.
	/// </summary>
	void reverseByWagon(int index){
		wagon_tc[index].reversed_int = -wagon_tc[index].reversed_int;
		if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0) {
			for (int j = 0; j < wagon_tc[index].Bad_colliders.Length; j++) {
				wagon_tc[index].Bad_colliders[j].enabled = false;
			}
		}
		float temp_axis;
		temp_axis = wagon_tc[index].first_axis;
		wagon_tc[index].first_axis = wagon_tc[index].third_axis;
		wagon_tc[index].third_axis = temp_axis;
		if (wagon[index].transform.GetChild(0).localPosition.z != 0f) {
			wagon[index].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 0f, 0f);
			wagon[index].transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
		} else {
			wagon[index].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 180f, 0f);
			wagon[index].transform.GetChild(0).localPosition = new Vector3(0f, 0f, wagon_tc[index].second_axis);
		}
		reverse_collider.z = 2f * (wagon_tc[index].second_axis * 0.5f - wagon[index].GetComponent<BoxCollider>().center.z);
		wagon[index].GetComponent<BoxCollider>().center += reverse_collider;
		if (this.wagon_collided[index]) {
			wagon[index].transform.position += wagon[index].transform.forward * wagon_tc[index].second_axis;
			wagon[index].transform.Rotate(0f, 180f, 0f, Space.World);
		}
		if (wagon_tc[index].Bad_colliders != null && wagon_tc[index].Bad_colliders.Length != 0) {
			for (int j = 0; j < wagon_tc[index].Bad_colliders.Length; j++) {
				wagon_tc[index].Bad_colliders[j].enabled = true;
			}
		}
	}

	/// <summary>
	/// Turns the whole train, only below speed 0.7; speed is set to 0. Wagon order, indices,
	/// orientations and axle spacings are mirrored, and the ring is rebuilt so the old rear becomes
	/// the front. Wagons are placed again from pos_for_reverse, and block, switch and station data
	/// are set up for the new direction. Callers that must reverse a moving train, such as
	/// crash_smaller_part and disconnect, clear speed first.
	/// </summary>
	public void reverse(){
		if (speed < 0.7f){
			lastCalculationWasDouble = false;
			speed = 0f;
			// Mirrored indices: with 5 wagons, disconnect_index 2 becomes 3 and index_for_target 0
			// becomes 4.
			disconnect_index = Real_wagon_count - disconnect_index;
			index_for_target = Real_wagon_count - 1 - index_for_target;
			int number_half = (Real_wagon_count - 1) / 2;
			for (int i = 0; i <= number_half; i++) {
				tempwagon = this.wagon[i];
				this.wagon[i] = this.wagon[Real_wagon_count - 1 - i];
				this.wagon[Real_wagon_count - 1 - i] = tempwagon;

				tempwagon_tc = wagon_tc[i];
				wagon_tc[i] = wagon_tc[Real_wagon_count - 1 - i];
				wagon_tc[Real_wagon_count - 1 - i] = tempwagon_tc;
			}
			this.first_electric_mt_wagon = -1;
			for (int i = 0; i < Real_wagon_count; i++) {
				wagon_tc[i].index = i;
				wagon_collided[i] = wagon_tc[i].collided;
				wagon_tc[i].reversed_int = -wagon_tc[i].reversed_int;
				if (wagon_tc[i].Bad_colliders != null && wagon_tc[i].Bad_colliders.Length != 0) {
					for (int j = 0; j < wagon_tc[i].Bad_colliders.Length; j++) {
						wagon_tc[i].Bad_colliders[j].enabled = false;
					}
				}
				if (wagon_tc[i].snowplow_mode == 1f){
					wagon_tc[i].SnoplowEnableByDirection();
				}
				float temp_axis;
				temp_axis = wagon_tc[i].first_axis;
				wagon_tc[i].first_axis = wagon_tc[i].third_axis;
				wagon_tc[i].third_axis = temp_axis;
				// Wagon 0 takes its new first_axis. For i ≥ 1, the spacing before wagon i after
				// the turn is the same gap that was before wagon count - i, so pairs are swapped
				// once each, only for i below (count + 1) / 2.
				if (i == 0) {
					first_axis_distance[i] = wagon_tc[i].first_axis;
				} else {
					if (i < (Real_wagon_count + 1) / 2) {
						temp_axis = first_axis_distance[i];
						first_axis_distance[i] = first_axis_distance[Real_wagon_count - i];
						first_axis_distance[Real_wagon_count - i] = temp_axis;
					}
				}
				second_axis_distance[i] = wagon_tc[i].second_axis;

				if (wagon[i].transform.GetChild(0).localPosition.z != 0f) {
					wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 0f, 0f);
					wagon[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
				} else {
					wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 180f, 0f);
					wagon[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, second_axis_distance[i]);
				}
				reverse_collider.z = 2f * (second_axis_distance[i] * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
				wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
				if (this.wagon_collided[i]) {
					wagon[i].transform.position += wagon[i].transform.forward * second_axis_distance[i];
					wagon[i].transform.Rotate(0f, 180f, 0f, Space.World);
				}
				if (wagon_tc[i].is_mt_train && wagon_tc[i].mt_this_train.is_electric){
					if (first_electric_mt_wagon == -1){
						first_electric_mt_wagon = i;
					}
					last_electric_mt_wagon = i;
				}
			}
			last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
			if (connect_status) {
				freetrain_start_index = Real_wagon_count - freetrain_start_index;
			}
			reversed = !reversed;
			reversed_int = reversed ? -1 : 1;

			int sec_points = -1;
			int i2 = points_passed_wagon_cur;
			// The old front block becomes the rear block, so it is freed when the new rear leaves
			// it.
			lastpoint = this.cur;
			lastblock = points_block[this.cur];

			int tempcur = points_passed[i2];
			int tempincrement = -points_passed_increment[i2];
			int[] temppoints_passed = new int[points_passed_count + 2];
			int[] temppoints_passed_increment = new int[points_passed_count + 2];

			// The new ring is filled from its last slot down. Old slots are read forward from the
			// rear slot toward the front with directions negated. Once the old front slot is
			// reached, the remaining slots are filled by stepping onward from cur, which moves cur
			// past the old front; cur and increment are then replaced by the old rear point and
			// its reversed direction.
			for(int i = points_passed.Length - 1; i >= 0; i--){
				if (i2 == points_passed_cur) { sec_points = points_passed_cur; }
				if (sec_points == -1) {
					i2 = i2 > points_passed_count ? 0 : i2 + 1;
					temppoints_passed[i] = points_passed[i2];
					temppoints_passed_increment[i] = -points_passed_increment[i2];
				} else {
					temppoints_passed[i] = this.cur;
					temppoints_passed_increment[i] = -this.increment;
					pathanalizer.get_next_point(this.cur, this.increment, out this.cur, out this.increment);
				}
			}

			for (int i = points_passed.Length - 1; i >= 0; i--) {
				points_passed[i] = temppoints_passed[i];
				points_passed_increment[i] = temppoints_passed_increment[i];
			}
			this.cur = tempcur;
			this.increment = tempincrement;
			points_passed_cur = points_passed_count + 1;

			pos = pos_for_reverse;
			pos = this.first_axis_pos();
			axis_P = pos;
			points_passed_wagon_cur = points_passed_cur;
			for (int i = 0; i < Real_wagon_count; i++){
				if (i == this.first_electric_mt_wagon){
					first_point_passed_for_electricity_check = points_passed_wagon_cur;
				}
				if (i == this.last_electric_mt_wagon){
					last_point_passed_for_electricity_check = points_passed_wagon_cur;
				}
				// The new ring cannot be trusted for crashed wagons, so their transforms stay
				// where physics left them, though their axle points are still recomputed.
				wagon_pos[i] = axis_pos(first_axis_distance[i], axis_P);
				wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
				axis_P = axis_pos(second_axis_distance[i], this.wagon_pos[i]);
				wagon_pos_2[i] = axis_P;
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
            
			// A crashed train keeps its old block state and gets no new switch or block setup.
			if (!train_collided){
                pathanalizer.find_switch_init(this.cur, this.increment, this.train_id, this.pos);
                this.block_point_to_check = pathanalizer.init_block_point(this.cur, this.increment, this.train_id, out block_point_to_check_increment);
                this.next_block_point = pathanalizer.find_next_block_point(this.block_point_to_check, this.block_point_to_check_increment);
				if (station_type_cur == -1){ pathanalizer.station_init(3,cur, increment, reversed_int,out station_number_cur, out station_path_number_cur, out station_side_cur, out station_type_cur); }
            }

			if (reserved) {
				pathanalizer.dereserve(last_reserved_next_block_point, train_id);
				reserved = false;
			}
			Vector3 temp = main_collision_pos_back;
			main_collision_pos_back = main_collision_pos;
			main_collision_pos = temp;
		}
	}

	/// <summary>
	/// Places all wagons from the current pos and ring without moving the front, occupies their
	/// points and recomputes length, mass, the averages and the total brake force. It finishes by
	/// setting up switch, station and block data. Callers must have set pos, cur, increment,
	/// points_passed_cur and the spacings first.
	/// </summary>
	public void setpos() {
		lastCalculationWasDouble = false;
		axis_P = pos;
		pathanalizer.occupy(cur, train_id);
		points_passed_wagon_cur = points_passed_cur;
		electric_power_mult = pathanalizer.get_current_point_electricity(this.cur, this.electricity_type);
		averagePos = zero;
		averageQuat = identity;

		length = 0f;
		mass = 0f;
		brake_force = 0f;
		int temp_train = -1;
		int temp_train_control = 0;
		for (int i = 0; i < Real_wagon_count; i++){
			if (i == this.first_electric_mt_wagon){
				first_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			if (i == this.last_electric_mt_wagon){
				last_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			wagon[i].transform.position = axis_pos(first_axis_distance[i], axis_P);
			wagon_pos[i] = wagon[i].transform.position;
            wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
			axis_P = axis_pos(second_axis_distance[i], wagon[i].transform.position);
			wagon_pos_2[i] = axis_P;
			pathanalizer.occupy(points_passed[sec_point], train_id);
			wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon[i].transform.position);
			length += first_axis_distance[i] + second_axis_distance[i];
			mass += wagon_tc[i].mass;
			averagePos += wagon[i].transform.position;
			weight = 1f / (i + 1);
			averageQuat = Quaternion.Slerp(averageQuat, wagon[i].transform.rotation, weight);
			// Adds brake_force_start once for each run of wagons from the same powered train; a
			// train appearing again after a gap is counted again.
			if (wagon_tc[i].is_mt_train) {
				if (temp_train != wagon_tc[i].train_id_current) {
					brake_force += wagon_tc[i].mt_this_train.brake_force_start;
				}
				temp_train = wagon_tc[i].train_id_current;
				temp_train_control++;
			}
		}
		length += last_axis_distance;
		axis_P = axis_pos(last_axis_distance, axis_P);
		// Combined powered brakes above this train's own value are cut to 80%. Each unpowered
		// wagon then adds brake_force_per_wagon * (0.5 + max_speed / 112); at max_speed 56 ten
		// such wagons add 30000.
		if (this.brake_force > this.brake_force_start) { this.brake_force *= 0.8f; }
		this.brake_force += this.brake_force_per_wagon * (0.5f + max_speed / 56f / 2f) * (Real_wagon_count - temp_train_control);
		averagePos /= Real_wagon_count;
		lastpoint = points_passed[sec_point];
		lastblock = points_block[points_passed[sec_point]];
		reversed_int = reversed ? -1 : 1;
        pathanalizer.find_switch_init(this.cur, this.increment, this.train_id, this.pos);
        pathanalizer.station_init(5,cur, increment, reversed_int,out station_number_cur, out station_path_number_cur, out station_side_cur, out station_type_cur);
        this.block_point_to_check = pathanalizer.init_block_point(this.cur, this.increment, this.train_id, out block_point_to_check_increment);
	}

	/// <summary>
	/// Sets the block search origin without reserving anything.
	/// </summary>
	public void simple_set_block_point(int point){
		this.block_point_to_check = point;
	}

	public void reinit_block_points() {
		this.block_point_to_check = pathanalizer.init_block_point(this.cur, this.increment, this.train_id, out block_point_to_check_increment);
		this.next_block_point = pathanalizer.find_next_block_point(this.block_point_to_check, this.block_point_to_check_increment);
	}

	/// <summary>
	/// Rebuilds the whole ring by stepping backward from cur, so slot points_passed_count + 1 holds
	/// the newest point behind the front.
	/// </summary>
	public void reinit_passed_points(){
		points_passed_cur = points_passed_count + 1;
		int temp_p = cur;
		int temp_i = -increment;
		for (int i = this.points_passed.Length - 1; i >= 0; i--) {
			pathanalizer.get_next_point(temp_p, temp_i, out temp_p, out temp_i);
			this.points_passed[i] = temp_p;
			this.points_passed_increment[i] = -temp_i;
		}
	}
	/// <summary>
	/// Engine failure: traction drops to 0 and 30% of brake_force acts as crash braking. Every
	/// owned wagon is marked for a station visit. A repair sign goes on the first owned wagon for
	/// which a free sign exists, and the repair coroutine starts if the train is already at a
	/// suitable station.
	/// </summary>
	public void BrakedownTrain() {
		if (train_collided){ return; }
		this.engine_force_cur = 0f;
		this.crash_brake_force = this.brake_force * 0.3f;
		bool signOnWagonAvailable = true;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (this == wagon_tc[i].mt_this_train) {
				this.need_to_station = true;
				wagon_tc[i].need_to_station = true;
				if (signOnWagonAvailable) {
					int num = ctrl.FindFreeRepairSign();
					if (num != -1) {
						ctrl.SetRepairSignToWagon(num, wagon_tc[i]);
						audiomanager.Play_Positional_Sound_Parented(audiomanager.brakedown, wagon_tc[i].gameObject, max_sound_distance, Random.Range(0.45f, 0.6f));
						signOnWagonAvailable = false;
					}
				}
			}
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdown"], 1, 5f, true);
		repair_train_functionality();
	}
	/// <summary>
	/// Tries random wagons up to Real_wagon_count times. The first pick without dt gets broken
	/// wheels when a repair sign is free, and the loop ends after that pick even when no sign was
	/// available.
	/// </summary>
	public void BrakedownTrainWheels(){
		if (train_collided){ return; }
		for (int i = 0; i < Real_wagon_count; i++) {
			int j = Random.Range(0, Real_wagon_count);
			if (wagon_tc[j].dt == null) {
				int num = ctrl.FindFreeRepairSign();
				if (num != -1) {
					ctrl.SetRepairSignToWagon(num, wagon_tc[j]);
					this.wagon_tc[j].has_broken_wheels = true;
					this.contains_broken_wheels_wagon = true;
					if (this.allow_door_open){
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownwheels"], 1, 7f, true);
					} else {
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_breakdownwheels"].Replace("100","70"), 1, 7f, true);
					}
					audiomanager.Play_Positional_Sound_Parented_by_Type(audiomanager.wheels_break, wagon_tc[j].gameObject, 600f, 1f);
				}
				break;
			}
		}
	}
	public int GetBrokenWheelsWagon(){
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].has_broken_wheels) {
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// First wagon whose own limit is set and below the current speed, or -1.
	/// </summary>
	public int GetWagonWithLowSpeedLimit(){
		for (int i = 0; i < Real_wagon_count; i++){
			if (wagon_tc[i].speed_limit != -1 && wagon_tc[i].speed_limit < speed){
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Crashing the same wagon twice has no effect. The camera positions are saved only on the
	/// train's first crashed wagon, before train_collided becomes true.
	/// </summary>
	public void crash_wagon(int index) {
		if (this.wagon_collided[index]) { return; }
		if (!this.train_collided) { controls.CTRL.cameracontrol.save_positions_after_collision_run(); }
		this.audiomanager.Play_Positional_Sound(this.audiomanager.hit_hard, this.wagon_pos[index], this.max_sound_distance, Random.Range(0.3f, 0.7f));
		this.train_collided = true;
		this.wagon_collided[index] = true;
		this.wagon_tc[index].collided = true;
		this.wagon[index].useGravity = true;
		this.collision_crash(index);
	}
	/// <summary>
	/// Crashes the shorter side of the train from index. A rear part is crashed as it stands. A
	/// front part is crashed, then the train is reversed so the intact wagons lead; speed is
	/// cleared first because reverse refuses at 0.7 and above. If the train was moving faster than
	/// 1, it keeps its speed but runs backward, which keeps the same motion after the turn.
	/// </summary>
	public void crash_smaller_part(int index) {
		if (index >= Real_wagon_count / 2) {
			for (int i = index; i < Real_wagon_count; i++) { crash_wagon(i); }
		} else {
			for (int i = 0; i <= index; i++) { crash_wagon(i); }
			float shock_sp = speed;
			speed = 0f;
			calc_speed = 0f;
			reverse();
			if (shock_sp>1f){
				speed_sign = -1;
				first_axis = new delegate_first_axis(this.first_axis_pos_backward);
				speed = shock_sp;
			}
		}
	}
	/// <summary>
	/// Waits 2.5 seconds and shows an interstitial only once at least two missions are complete.
	/// </summary>
	IEnumerator ShowAdCoroutine(){
		yield return adv_delay;
		if ((bool)Advertisment.AD && ctrl.mission_complete_value >= 2f){
			Advertisment.AD.ShowInterstitial();
		}
	}
	/// <summary>
	/// Registers the crash collider, asks controls to save preferences if this train is active,
	/// sets crash braking to 1.5 * brake_force (plus all brake power when everything is powered),
	/// switches off end lights and the rail cleaner, and starts the ad coroutine once per crash.
	/// </summary>
	public void collision_crash(int index){
		CrashCollidersManager.CCM.SetCollider(this.pos, this.train_id, this.wagon_tc[index]);
		if (this.enabled){ ctrl.InvokeSaveUserPrefs(); }
		if (this.all_power_status){
			this.crash_brake_force = this.brake_force * 1.5f + controls.CTRL.CalculateAllBrakePower();
		} else {
			this.crash_brake_force = this.brake_force * 1.5f;
		}
		if (this.headlight_status){
			if (this.wagon_tc[0].someLightsAreExistOnWagon){
				this.wagon_tc[0].TurnOffAllLights();
			}
			if (this.wagon_tc[this.Real_wagon_count-1].someLightsAreExistOnWagon){
				this.wagon_tc[this.Real_wagon_count-1].TurnOffAllLights();
			}
		}
		if (this.raildirtclean_train && this.raildirtcleaner.GetStatus()) {
			this.raildirtcleaner.EnableRailDirtCleaner(false);
		}
		if (this.first_collision) {
            ctrl.StartCoroutine("ShowAdCoroutine");
            this.first_collision = false;
		}
	}

	/// <summary>
	/// Estimates the hit speed as the mean of the rigidbody velocity and the per-step gap between
	/// the rigidbody and its rail position, with vertical motion damped to 10%. The result is
	/// projected on the wagon direction: a negative value makes the train run backward with the
	/// throttle cut. After a crash, any speed under 1.5 sets crash braking to 15000.
	/// </summary>
	public void collision(int index) {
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
			engine_force_mult = 0f;
		} else {
			speed_sign = 1;
			first_axis = new delegate_first_axis(this.first_axis_pos);
		}
		if (train_collided && speed < 1.5) { crash_brake_force = 15000f; }
	}
	/// <summary>
	/// Angle in radians between two vectors; the dot product is clamped so rounding cannot push
	/// Acos outside its domain.
	/// </summary>
	float calculate_angle(Vector3 v1, Vector3 v2) {
		v1 = Vector3.Normalize(v1);
		v2 = Vector3.Normalize(v2);
		return Mathf.Acos(Mathf.Clamp(Vector3.Dot(v1, v2), -1f, 1f));
	}
	public static void Swap<T>(ref T lhs, ref T rhs) {
		T temp = lhs;
		lhs = rhs;
		rhs = temp;
	}
	
	/// <summary>
	/// Moves control in one of two directions. While enabled, it hands all wagons and the ring
	/// arrays (as shared references) to freetrainMirror, disables itself and occupies the whole
	/// train span under the mirror's id. While disabled, it takes over freetrain's wagons: arrays
	/// are copied, flags, limits, lights and brakes are rebuilt, setpos and reinit_block_points
	/// run, and the coupling and disconnect state are corrected. to_freetrainMirror makes the
	/// mirror the source in that second case.
	/// </summary>
	public void MaintrainToFreetrain(bool to_freetrainMirror) {
		if (enabled) {

			this.engine_force_ext = 0f;
			for (int i = 0; i < Real_wagon_count; i++) {
				freetrainMirror.wagon[i] = wagon[i];
				freetrainMirror.wagon_tc[i] = wagon_tc[i];
				freetrainMirror.wagon_collided[i] = wagon_collided[i];
				freetrainMirror.wagon_parent[i] = wagon[i].transform.GetChild(0).gameObject;
				freetrainMirror.wagon_tc[i].set_collision_func_to_free();
				freetrainMirror.wagon_tc[i].index = i;
			}
			if (allow_door_open) {
				freetrainMirror.station_side_cur = station_side_cur;
				freetrainMirror.doors_status = doors_status;
			}
			freetrainMirror.Real_wagon_count = Real_wagon_count;
			freetrainMirror.disconnect_index = disconnect_index;
			freetrainMirror.index_for_target = index_for_target;
			freetrainMirror.pos = pos;
			freetrainMirror.pos_for_reverse = pos_for_reverse;
			freetrainMirror.cur = cur;
			freetrainMirror.increment = increment;
			freetrainMirror.points_passed_cur = points_passed_cur;
			freetrainMirror.points_passed = points_passed;
			freetrainMirror.points_passed_increment = points_passed_increment;
			freetrainMirror.first_axis_distance = first_axis_distance;
			freetrainMirror.second_axis_distance = second_axis_distance;
			freetrainMirror.last_axis_distance = last_axis_distance;
			freetrainMirror.reversed = reversed;
			freetrainMirror.G_force_mult = 0f;
			// The mirror must be enabled before its setpos so its own block handling starts at
			// once.
			enabled = false;
			freetrainMirror.enabled = true;
			freetrainMirror.setpos();

			freetrainMirror.train_collided = this.train_collided;
			if (this.train_collided){
				freetrainMirror.collision_crash();
				if (headlight_status){
					this.TurnOffLights();
				}
				if (insidelight_status){
					this.TurnOnOffInsideLights();
				}
			}
			freetrainMirror.headlight_status = headlight_status;
			freetrainMirror.insidelight_status = insidelight_status;
			
			bool need_to_turn_on_repair = false;
			for (int i = 0; i < freetrainMirror.Real_wagon_count; i++){
				smoke_diesel = freetrainMirror.wagon[i].GetComponentsInChildren<Smoke_Diesel>();
				for (int j = 0; j < smoke_diesel.Length; j++) {
					smoke_diesel[j].set_particles_to_stop();
				}
				// Accumulated over the mirror's wagons so the repair check can move with them.
				need_to_turn_on_repair = need_to_turn_on_repair || this.wagon_tc[i].need_to_station || this.wagon_tc[i].has_broken_wheels;
			}
			if (need_to_turn_on_repair && !this.train_collided && ctrl.free_hunt_mode){
				freetrainMirror.repair_train_functionality();
			}
			// Occupies the front point, cur and every ring slot back to sec_point for the mirror's
			// train id.
			int train_point = points_passed_cur;
			pathanalizer.occupy(points_passed[train_point], freetrainMirror.train_id);
			pathanalizer.occupy(cur, freetrainMirror.train_id);
			while (train_point != sec_point) {
				train_point = train_point > 0 ? train_point - 1 : points_passed_count + 1;
				pathanalizer.occupy(points_passed[train_point], freetrainMirror.train_id);
			}
		} else {
			if (to_freetrainMirror){
				freetrain = freetrainMirror;
			}
			if (!freetrain.near_main_status) { freetrain.show_wagons(); }
			allow_door_open = false;
			doors_status = false;
			door_anim = 0f;
			need_to_station = false;
			contains_repair_wagon = false;
			contains_snowplow_wagon = false;
			contains_broken_wheels_wagon = false;
			repair_mode = 0f;
			snowplow_mode = 0f;
			first_electric_mt_wagon = -1;
			wagon_speed_limit = -1;
			int temp_wagon_speed_limit = 1000;
			for (int i = 0; i < freetrain.Real_wagon_count; i++) {
				wagon[i] = freetrain.wagon[i];
				wagon_tc[i] = freetrain.wagon_tc[i];
				wagon_collided[i] = freetrain.wagon_collided[i];
				wagon_tc[i].mtcur = this;
				wagon_tc[i].set_collision_func_to_main();
				wagon_tc[i].index = i;
				allow_door_open = allow_door_open || wagon_tc[i].allow_door_open;
				if (wagon_tc[i].allow_door_open) {
					doors_status = doors_status || wagon_tc[i].doors_status;
					door_anim = Mathf.Max(door_anim, wagon_tc[i].door_anim);
				}
                need_to_station = need_to_station || wagon_tc[i].need_to_station;
				contains_repair_wagon = contains_repair_wagon || wagon_tc[i].repair_wagon;
				contains_snowplow_wagon = contains_snowplow_wagon || wagon_tc[i].snowplow_wagon;
				contains_broken_wheels_wagon = contains_broken_wheels_wagon || wagon_tc[i].has_broken_wheels;
				repair_mode = Mathf.Max(repair_mode, wagon_tc[i].repair_mode);
				snowplow_mode = Mathf.Max(snowplow_mode, wagon_tc[i].snowplow_mode);
				if (wagon_tc[i].is_mt_train && wagon_tc[i].mt_this_train.is_electric){
					if (first_electric_mt_wagon == -1){
						first_electric_mt_wagon = i;
					}
					last_electric_mt_wagon = i;
				}
				if (wagon_tc[i].speed_limit > 0){
					temp_wagon_speed_limit = Mathf.Min(temp_wagon_speed_limit,wagon_tc[i].speed_limit);
				}
			}
			if (temp_wagon_speed_limit < 1000){
				wagon_speed_limit = temp_wagon_speed_limit;
			}
			Real_wagon_count = freetrain.Real_wagon_count;
			disconnect_index = freetrain.disconnect_index;
			index_for_target = freetrain.index_for_target;
			pos = freetrain.pos;
			pos_for_reverse = freetrain.pos_for_reverse;
			cur = freetrain.cur;
			increment = freetrain.increment;
			points_passed_cur = freetrain.points_passed_cur;
			colpos = pos;
			System.Array.Copy(freetrain.points_passed, points_passed, points_passed.Length);
			System.Array.Copy(freetrain.points_passed_increment, points_passed_increment, points_passed_increment.Length);
			System.Array.Copy(freetrain.first_axis_distance, first_axis_distance, first_axis_distance.Length);
			System.Array.Copy(freetrain.second_axis_distance, second_axis_distance, second_axis_distance.Length);
			last_axis_distance = freetrain.last_axis_distance;
			reversed = freetrain.reversed;
			headlight_status = freetrain.headlight_status;
			insidelight_status = freetrain.insidelight_status;
			if (headlight_status){
				TurnOnLights();
			} else {
				TurnOffLights();
			}
			speed = 0f;
			freetrain.speed = 0f;
			lastCalculationWasDouble = false;
			enabled = true;
			freetrain.enabled = false;
			setpos();
			reinit_block_points();
			this.train_collided = freetrain.train_collided;
			if (!train_collided){
				crash_brake_force = 0f;
				engine_force_mult = 0f;
			}

			length = 0f;
			mass = 0f;
			brake_force = 0f;
			int temp_train = -1;
			int temp_train_control = 0;
			for (int i = 0; i < Real_wagon_count; i++) {
				if (wagon_tc[i].mt_this_train == this) {
					smoke_diesel = wagon[i].GetComponentsInChildren<Smoke_Diesel>();
					for (int j = 0; j < smoke_diesel.Length; j++) {
						smoke_diesel[j].train = this;
						smoke_diesel[j].set_particles_to_emit();
					}
				}
				mass += wagon_tc[i].mass;
				length += first_axis_distance[i] + second_axis_distance[i];
				if (wagon_tc[i].is_mt_train) {
					if (temp_train != wagon_tc[i].train_id_current) {
						brake_force += wagon_tc[i].mt_this_train.brake_force_start;
					}
					temp_train = wagon_tc[i].train_id_current;
					temp_train_control++;
				}
			}
			length += last_axis_distance;
			lenghtSqr = length * length;
			if (brake_force > brake_force_start) {
				brake_force *= 0.8f;
			}
			brake_force += brake_force_per_wagon * (0.5f + max_speed / 56f / 2f) * (Real_wagon_count - temp_train_control);
			detect_connect_status();
			if (connect_status) {
				// A disconnect index must leave at least one wagon on each side, so out-of-range
				// values fall back to Real_wagon_count - 1.
				if (disconnect_index < 1 || disconnect_index > Real_wagon_count - 2) {
					set_disconnect_index(Real_wagon_count - 1);
				} else {
					set_disconnect_index(disconnect_index);
				}
				if (index_for_target < 0) { index_for_target = 0; }
				if (index_for_target >= Real_wagon_count) { index_for_target = Real_wagon_count - 1; }
				// The target index is mirrored when the target wagon is a direct child of this
				// train's transform.
				if (wagon[index_for_target].transform.parent == transform) {
					index_for_target = Real_wagon_count - 1 - index_for_target;
				}
			}
			repair_train_functionality();
		}
	}

	/// <summary>
	/// Switches control to ft only when it is running, intact and not coupling, and both trains are
	/// nearly stopped. If ft is the mirror of a MainTrain that is not disabled, that MainTrain
	/// takes over, after a mission check, an optional name filter and turning ft to face this
	/// train's direction. Otherwise a powered train inside ft is chosen: when ft holds an active
	/// locomotive, non-locomotive trains are skipped unless they fill ft entirely. An empty
	/// train_name matches any train.
	/// </summary>
	public bool switch_train(FreeTrain ft, string train_name) {
		if (ft.enabled) {
			if (ft.train_collided){ return false; }
			if (freetrain_move_to_right_distance_running){ return false; }
			if (ft.freetrain_move_to_right_distance_running){ return false; }
			if (speed > 0.3f || ft.speed > 0.3f){ return false; }
			bool findMaintrainmirror = false;
			if (ft.allow_train_switch && !ft.maintrainMirror.train_disabled) { findMaintrainmirror = true; }
			if (findMaintrainmirror) {
				int temp_mission = ft.GetComponent<MainTrain>().mission_complete;
				if (temp_mission > ctrl.mission_complete_value){
					ctrl.switch_train_fail_window(temp_mission);
					return false;
				}
				if (ft.name != train_name && train_name != "") { return false; }
                speed = 0f;
				freetrainMirror.speed = 0f;
				// Compares ft's first wagon direction with this train's: if it points more against
				// it than along it, ft is reversed first.
				if (calculate_angle(wagon_dir[0], ft.wagon_dir[0]) > calculate_angle(wagon_dir[0], -ft.wagon_dir[0])) {
					ft.reverse();
				}
				MaintrainToFreetrain(true);
				ft.GetComponent<MainTrain>().MaintrainToFreetrain(true);
				this.audiomanager.Play_UI_Sound(this.audiomanager.switch_train, 1f);
				return true;
			}
			int fail_mission = -1;
			bool trainLocomotive = false;
			for (int i = 0; i < ft.Real_wagon_count; i++) {
				if (ft.wagon_tc[i].is_mt_train && ft.wagon_tc[i].mt_this_train.is_locomotive && !ft.wagon_tc[i].mt_this_train.train_disabled) {
					trainLocomotive = true;
					break;
				}
			}
			for (int i = 0; i < ft.Real_wagon_count; i++) {
				if (ft.wagon_tc[i].is_mt_train) {
					if (trainLocomotive){
						if (!ft.wagon_tc[i].mt_this_train.is_locomotive && ft.wagon_tc[i].mt_this_train.Real_wagon_count != ft.Real_wagon_count) { continue; }
						if (ft.wagon_tc[i].mt_this_train.train_disabled) { continue; }
					} else {
						if (ft.wagon_tc[i].mt_this_train.train_disabled) { continue; }
					}
					if (ft.wagon_tc[i].mt_this_train.mission_complete > ctrl.mission_complete_value) { fail_mission = ft.wagon_tc[i].mt_this_train.mission_complete; }
					if (ft.wagon_tc[i].mt_this_train.name != train_name && train_name != "") { return false; }
                    speed = 0f;
					ft.speed = 0f;
					if (calculate_angle(wagon_dir[0], ft.wagon_dir[0]) > calculate_angle(wagon_dir[0], -ft.wagon_dir[0])) {
						// After ft is reversed its wagon order flips, so the found index is
						// mirrored to keep the same wagon.
						i = ft.Real_wagon_count - i - 1;
						ft.reverse();
					}
					MaintrainToFreetrain(true);
					ft.wagon_tc[i].mt_this_train.freetrain = ft;
					ft.wagon_tc[i].mt_this_train.MaintrainToFreetrain(false);
					this.audiomanager.Play_UI_Sound(this.audiomanager.switch_train, 1f);
					return true;
				}
			}
			if (fail_mission>-1){
				ctrl.switch_train_fail_window(fail_mission);
				return false;
			}
		}
		return false;
	}
	/// <summary>
	/// Hands control to another powered train already coupled into this one, below speed 0.5. That
	/// train must be a locomotive with traction, unlocked by missions and matching the name filter.
	/// It inherits disconnect index, target, station state and lights.
	/// </summary>
	public bool switch_train_inside_train(int index, string train_name) {
		if (wagon_tc[index].mt_this_train != null && wagon_tc[index].mt_this_train != this) {
			if (wagon_tc[index].mt_this_train.engine_force_cur < 0.01f) { return false; }
			if (!wagon_tc[index].mt_this_train.is_locomotive) { return false; }
			if (wagon_tc[index].mt_this_train.mission_complete > ctrl.mission_complete_value){
				ctrl.switch_train_fail_window(wagon_tc[index].mt_this_train.mission_complete);
				return false;
			}
			if (wagon_tc[index].mt_this_train.name != train_name && train_name != ""){ return false; }
			if (freetrain_move_to_right_distance_running){ return false; }
			if (speed < 0.5f) {
				MaintrainToFreetrain(true);
				wagon_tc[index].mt_this_train.freetrain = freetrainMirror;
				wagon_tc[index].mt_this_train.MaintrainToFreetrain(false);
				wagon_tc[index].mt_this_train.disconnect_index = disconnect_index;
				if (wagon_tc[index_for_target].mt_this_train != wagon_tc[index].mt_this_train) {
					wagon_tc[index].mt_this_train.index_for_target = index_for_target;
				}
				wagon_tc[index].mt_this_train.station_side_cur = station_side_cur;
				wagon_tc[index].mt_this_train.station_number_cur = station_number_cur;
				wagon_tc[index].mt_this_train.station_path_number_cur = station_path_number_cur;
				if (insidelight_status){
					wagon_tc[index].mt_this_train.insidelight_status = true;
				}
				if (headlight_status){
					wagon_tc[index].mt_this_train.headlight_status = true;
					wagon_tc[index].mt_this_train.TurnOnLights();
				}
				this.audiomanager.Play_UI_Sound(this.audiomanager.switch_train, 1f);
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// True when a free train is attached to the touched object, has not crashed, is nearly
	/// stopped, and both trains are still within about 1.41 units of their recorded contact points.
	/// </summary>
	public bool connect_possibility_check() {
		if (speed < 0.5f && this.collision_gameobject != null) {
			freetrain = this.collision_gameobject.GetComponent<TrainCollisionMain>().ftcur;
			if (freetrain != null) {
				if (freetrain.train_collided){ return false; }
				if (freetrain.speed < 0.5f && Vector3.SqrMagnitude(this.main_collision_pos - this.pos) < 2f && Vector3.SqrMagnitude(freetrain.main_collision_pos - freetrain.pos) < 2f){
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Couples the touched free train behind this one. conn_type decides which trains are reversed
	/// so this train's rear meets the other train's front. The rings are merged, the wagons
	/// appended and all derived values rebuilt. A turn made only to line up is undone at the end,
	/// and the spacing animation is started.
	/// </summary>
	public bool connect() {
		if (speed < 0.5f) {
			speed = 0f;
			if (collision_gameobject) {
				if (!collision_gameobject.CompareTag("wagon")) { return false; }
				freetrain = collision_gameobject.GetComponent<TrainCollisionMain>().ftcur;
				if (freetrain != null) {
					if (freetrain.train_collided){ return false; }
					if (!freetrain.enabled) {
						collision_gameobject = null;
						return false;
					}
					if (Real_wagon_count + freetrain.Real_wagon_count > Max_wagon_count) {
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_wagonlimit"].Replace("60", Max_wagon_count.ToString()), 1, 3f, true);
						return false;
					}
					if (freetrain.speed < 1f) {
						lastCalculationWasDouble = false;
						freetrain.speed = 0f;
						if (Vector3.SqrMagnitude(this.main_collision_pos - this.pos) < 2f && Vector3.SqrMagnitude(freetrain.main_collision_pos - freetrain.pos) < 2f)
						{
							// Point indices within 1 of each other at either train's front or rear
							// count as touching.
							if (Mathf.Abs(this.cur - freetrain.cur) < 2 || Mathf.Abs(this.cur - freetrain.last_cur) < 2 || Mathf.Abs(this.points_passed[this.sec_point] - freetrain.last_cur) < 2 || Mathf.Abs(this.points_passed[this.sec_point] - freetrain.cur) < 2)
							{
								this.audiomanager.Play_Positional_Sound(this.audiomanager.wagon_hitch, this.averagePos, this.max_sound_distance, 1f);
								conn_type = 0;
								// Bit 2: the contact is nearer this train's first front axle than
								// its second axle, so the contact is at this train's front. The
								// other train's nearer end wagon is then tested the same way for
								// +1.
								if (Vector3.SqrMagnitude(collision_pos - wagon_pos[0]) < Vector3.SqrMagnitude(collision_pos - wagon_pos_2[0])) { conn_type = 2; }
								int freetrain_last = 0;
								if (Vector3.SqrMagnitude(collision_pos - freetrain.wagon_pos[0]) > Vector3.SqrMagnitude(collision_pos - freetrain.wagon_pos[freetrain.Real_wagon_count - 1])) { freetrain_last = freetrain.Real_wagon_count - 1; }
								if (Vector3.SqrMagnitude(collision_pos - freetrain.wagon_pos[freetrain_last]) < Vector3.SqrMagnitude(collision_pos - freetrain.wagon_pos_2[freetrain_last])) { conn_type += 1; }
								bool reverseOnce = false;
								// Case 0 (rear to rear) reverses the other train, case 1 needs
								// nothing, case 2 (front to rear) reverses both, and case 3 (front
								// to front) reverses this train; this train's own turn is undone
								// later.
								switch (conn_type) {
									case 0:
										freetrain.reverse();
										break;
									case 2:
										reverse();
										freetrain.reverse();
										reverseOnce = true;
										break;
									case 3:
										reverse();
										reverseOnce = true;
										break;
								}
								int record_opportunity = 0;
								int[] temppoints_passed = new int[points_passed_count + 2];
								int[] temppoints_passed_increment = new int[points_passed_count + 2];
								int p3 = freetrain.points_passed_cur;
								int p2 = points_passed_cur;
								// Walks both rings back from their fronts, taking this train's
								// points until one equals the other train's front slot point, then
								// continuing with the other train's history.
								for (int i = points_passed.Length - 1; i >= 0; i--) {
									if (points_passed[p2] == freetrain.points_passed[p3]) { record_opportunity = 1; }
									if (record_opportunity == 1) {

										temppoints_passed[i] = freetrain.points_passed[p3];
										temppoints_passed_increment[i] = freetrain.points_passed_increment[p3];
										p3 = p3 == 0 ? points_passed_count + 1 : p3 - 1;
									} else {

										temppoints_passed[i] = points_passed[p2];
										temppoints_passed_increment[i] = points_passed_increment[p2];
										p2 = p2 == 0 ? points_passed_count + 1 : p2 - 1;
									}

								}
								points_passed_cur = points_passed.Length - 1;
								for (int i = points_passed.Length - 1; i >= 0; i--) {
									points_passed[i] = temppoints_passed[i];
									points_passed_increment[i] = temppoints_passed_increment[i];
								}

								freetrain.enabled = false;
								connect_status = true;
								for (int i = 0; i < freetrain.Real_wagon_count; i++) {
									wagon[Real_wagon_count + i] = freetrain.wagon[i];
									wagon_tc[Real_wagon_count + i] = freetrain.wagon_tc[i];
									wagon_tc[Real_wagon_count + i].index = Real_wagon_count + i;
									wagon_tc[Real_wagon_count + i].set_collision_func_to_main_global();
									first_axis_distance[Real_wagon_count + i] = freetrain.first_axis_distance[i];
									second_axis_distance[Real_wagon_count + i] = freetrain.second_axis_distance[i];
									wagon_pos[Real_wagon_count + i] = freetrain.wagon_pos[i];
									wagon_pos_2[Real_wagon_count + i] = freetrain.wagon_pos_2[i];
									wagon_dir[Real_wagon_count + i] = freetrain.wagon_dir[i];
								}

								// The real gap to the first appended wagon is used at first so the
								// wagons do not jump. freetrain_distance_to_set keeps the nominal
								// spacing for later use.
								this.freetrain_distance = Vector3.Magnitude(wagon_pos_2[Real_wagon_count - 1] - wagon[Real_wagon_count].position);
								freetrain_start_index = Real_wagon_count;
								disconnect_index = Real_wagon_count;
								Real_wagon_count += freetrain.Real_wagon_count;
								index_for_target = Real_wagon_count - 1;
								doors_status = false;
								door_anim = 0f;
								brake_force = 0f;
								int temp_train = -1;
								int temp_train_control = 0;
								for (int i = 0; i < Real_wagon_count; i++) {
									allow_door_open = allow_door_open || wagon_tc[i].allow_door_open;
									if (wagon_tc[i].allow_door_open) {
										doors_status = doors_status || wagon_tc[i].doors_status;
										door_anim = Mathf.Max(door_anim, wagon_tc[i].door_anim);
									}
									if (wagon_tc[i].is_mt_train) {
										if (temp_train != wagon_tc[i].train_id_current) {
											brake_force += wagon_tc[i].mt_this_train.brake_force_start;
										}
										temp_train = wagon_tc[i].train_id_current;
										temp_train_control++;
									}
								}
								last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
								freetrain_distance_to_set = first_axis_distance[freetrain_start_index];
								first_axis_distance[freetrain_start_index] = freetrain_distance;
								if (brake_force > brake_force_start) { brake_force *= 0.8f; }
								brake_force += brake_force_per_wagon * (0.5f + max_speed / 56f / 2f) * (Real_wagon_count - temp_train_control);
								if (doors_status) {
									ctrl.StopCoroutine("Passenger_Load_Progress");
									ctrl.StartCoroutine("Passenger_Load_Progress");
									ctrl.StopCoroutine("Check_Open_Door_Pereodicaly");
									ctrl.StartCoroutine("Check_Open_Door_Pereodicaly");
								}
								// Moves the front by the current calc_speed and places every wagon
								// on the merged ring; crash flags are cleared for all wagons.
								pos = first_axis();
								axis_P = pos;
								points_passed_wagon_cur = points_passed_cur;

								length = 0f;
								mass = 0f;
								contains_repair_wagon = false;
								contains_snowplow_wagon = false;
								repair_mode = 0f;
								snowplow_mode = 0f;
								first_electric_mt_wagon = -1;
								wagon_speed_limit = -1;
								int temp_wagon_speed_limit = 1000;
								for (int i = 0; i < Real_wagon_count; i++) {
									pos_temp = axis_pos(first_axis_distance[i], axis_P);
									wagon_pos[i] = pos_temp;
									axis_P = axis_pos(second_axis_distance[i], pos_temp);
									wagon_pos_2[i] = axis_P;
									wagon_dir[i] = pos_temp - axis_P;
									wagon[i].transform.position = pos_temp;
									wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
									length += first_axis_distance[i] + second_axis_distance[i];
									mass += wagon_tc[i].mass;
									contains_repair_wagon = contains_repair_wagon || wagon_tc[i].repair_wagon;
									contains_snowplow_wagon = contains_snowplow_wagon || wagon_tc[i].snowplow_wagon;
									contains_broken_wheels_wagon = contains_broken_wheels_wagon || wagon_tc[i].has_broken_wheels;
									repair_mode = Mathf.Max(repair_mode, wagon_tc[i].repair_mode);
									snowplow_mode = Mathf.Max(snowplow_mode, wagon_tc[i].snowplow_mode);
									if (wagon_tc[i].speed_limit > 0){
										temp_wagon_speed_limit = Mathf.Min(temp_wagon_speed_limit, wagon_tc[i].speed_limit);
									}
									wagon_collided[i] = false;
									if (wagon_tc[i].is_mt_train && wagon_tc[i].mt_this_train.is_electric){
										if (first_electric_mt_wagon == -1){
											first_electric_mt_wagon = i;
										}
										last_electric_mt_wagon = i;
									}
								}

								length += last_axis_distance;
								axis_P = axis_pos(last_axis_distance, axis_P);
								pos_for_reverse = axis_P;
								if (temp_wagon_speed_limit<1000){
									wagon_speed_limit = temp_wagon_speed_limit;
								}
								lenghtSqr = length * length;
								// Trains joined with different orientations open doors on mirrored
								// sides.
								if (freetrain.reversed != reversed){
									doors_side_invert = true;
								} else {
									doors_side_invert = false;
								}

								if (reverseOnce) { reverse(); }

								collision_gameobject = null;
								if (headlight_status) {
									TurnOnLights();
								}
								CoupleActionWithWagon();
								freetrain_move_to_right_distance_anim = 0f;
								if (!freetrain_move_to_right_distance_running){
									StartCoroutine("freetrain_move_to_right_distance");
								}
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// When reversed, index + 1 is used, but never the full count; otherwise 0 becomes 1. For a
	/// coupled train, a split inside one unbreakable train is moved to the nearest boundary: first
	/// searched toward the front, then toward the rear. allowFreeDisconnect decides whether the
	/// mirror's own id and train_force_not_breakable or train_brakeable mark the places where a
	/// split is allowed.
	/// </summary>
	public void set_disconnect_index(int index){
		if (reversed){
			disconnect_index = index + 1;
			if (disconnect_index == Real_wagon_count) { disconnect_index = index; }
		} else {
			disconnect_index = index;
			if (disconnect_index == 0) { disconnect_index = 1; }
		}
		if (connect_status){
			//Если есть зацеп в составе, то ползунок всегда должен стоять посреди - т.е. разъединять не с краю, а посреди
            bool correct_disconnect_index = false;
            if (ctrl.allowFreeDisconnect){
    			if (wagon_tc[disconnect_index].train_id_current == wagon_tc[disconnect_index - 1].train_id_current && (freetrainMirror.train_id == wagon_tc[disconnect_index].train_id_current || wagon_tc[disconnect_index].train_force_not_breakable)){
    				for (int i = disconnect_index - 1; i > 0; i--){
    					if (wagon_tc[i].train_id_current != wagon_tc[i - 1].train_id_current || (!wagon_tc[i].train_force_not_breakable && freetrainMirror.train_id != wagon_tc[i].train_id_current)){
    						disconnect_index = i;
    						correct_disconnect_index = true;
    						break;
    					}
    				}
    				if (!correct_disconnect_index){
    					for (int i = disconnect_index + 1; i < Real_wagon_count; i++){
    						if (wagon_tc[i].train_id_current != wagon_tc[i - 1].train_id_current || (!wagon_tc[i].train_force_not_breakable && freetrainMirror.train_id != wagon_tc[i].train_id_current)){
    							disconnect_index = i;
    							correct_disconnect_index = true;
    							break;
    						}
    					}
    				}
    			}
            } else {
    			if (wagon_tc[disconnect_index].train_id_current == wagon_tc[disconnect_index - 1].train_id_current && !wagon_tc[disconnect_index].train_brakeable){
    				for (int i = disconnect_index - 1; i > 0; i--){
    					if (wagon_tc[i].train_id_current != wagon_tc[i - 1].train_id_current || wagon_tc[i].train_brakeable){
    						disconnect_index = i;
    						correct_disconnect_index = true;
    						break;
    					}
    				}
    				if (!correct_disconnect_index){
    					for (int i = disconnect_index + 1; i < Real_wagon_count; i++){
    						if (wagon_tc[i].train_id_current != wagon_tc[i - 1].train_id_current || wagon_tc[i].train_brakeable){
    							disconnect_index = i;
    							correct_disconnect_index = true;
    							break;
    						}
    					}
    				}
    			}   
            }
		}
	}
	WaitForSeconds one_sec_delay = new WaitForSeconds(1f);
	/// <summary>
	/// Waits for the end of the frame before uncoupling, and reports success a frame later.
	/// </summary>
	public IEnumerator DisconnectCoroutine() {
		yield return new WaitForEndOfFrame();
		if (disconnect()){
			yield return null;
			ctrl.disconnect_success();
		}
	}
	/// <summary>
	/// Uncouples everything from disconnect_index back. If an owned wagon lies in that part, the
	/// train is reversed first so the owned part leads, and turned back at the end. The front part
	/// is truncated and placed again. A free train, reused or taken from the pool, receives the
	/// rear wagons, a ring continuing one wagon gap behind, and corrected spacing. Ownership is
	/// cleared when one train is split. Speed is kept when the decouple limit allows moving
	/// decoupling.
	/// </summary>
	public bool disconnect() {
		if (freetrain_move_to_right_distance_running){ return false; }
		if (speed < ctrl.decouple_speed_limit && connect_status) {
			this.audiomanager.Play_Positional_Sound(this.audiomanager.wagon_hitch, wagon[disconnect_index].transform.position, this.max_sound_distance, 1f);
			lastCalculationWasDouble = false;
			float reset_speed = speed;
			// Speeds under 0.6 are dropped so both parts stop.
			if (speed < 0.6f) { reset_speed = 0f; }
			speed = 0f;
			calc_speed = 0f;
			int savelastpoint = lastpoint;
			int savelastblock = lastblock;
			bool reverseOnce = false;
			for (int i = disconnect_index; i < Real_wagon_count; i++) {
				if (wagon_tc[i].mt_this_train == this){
					reverse();
					reverseOnce = true;
					break;
				}
			}
			int last_wagon;
			last_wagon = Real_wagon_count;
			Real_wagon_count = disconnect_index;
			pos = first_axis();
			axis_P = pos;
			points_passed_wagon_cur = points_passed_cur;
			length = 0f;
			mass = 0f;
			first_electric_mt_wagon = -1;
			brake_force = 0f;

			int temp_train = -1;
			int temp_train_control = 0;
			for (int i = 0; i < Real_wagon_count; i++) {
				pos_temp = axis_pos(first_axis_distance[i], axis_P);
				wagon_pos[i] = pos_temp;
				axis_P = axis_pos(second_axis_distance[i], pos_temp);
				wagon_pos_2[i] = axis_P;
				wagon_dir[i] = pos_temp - axis_P;
				wagon[i].transform.position = pos_temp;
				wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
				length += first_axis_distance[i] + second_axis_distance[i];
				mass += wagon_tc[i].mass;

				if (wagon_tc[i].is_mt_train) {
					if (wagon_tc[i].mt_this_train.is_electric){
						if (first_electric_mt_wagon == -1){
							first_electric_mt_wagon = i;
						}
						last_electric_mt_wagon = i;
					}
					if (temp_train != wagon_tc[i].train_id_current) {
						brake_force += wagon_tc[i].mt_this_train.brake_force_start;
					}
					temp_train = wagon_tc[i].train_id_current;
					temp_train_control++;
				}
			}
			last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
			if (brake_force > brake_force_start) { brake_force *= 0.8f; }
			brake_force += brake_force_per_wagon * (0.5f + max_speed / 56f / 2f) * (Real_wagon_count - temp_train_control);
			axis_P = axis_pos(last_axis_distance, axis_P);
			pos_for_reverse = axis_P;
			length += last_axis_distance;
			lenghtSqr = length * length;
			// The cursor after placement marks the slot behind the front part's rear, where the
			// free train's ring is cut.
			int save_point = points_passed_wagon_cur;

			bool oneTrain = false;
			if (wagon_tc[disconnect_index].mt_this_train == wagon_tc[disconnect_index - 1].mt_this_train && wagon_tc[disconnect_index].is_mt_train) { oneTrain = true; }
			freetrain = wagon_tc[disconnect_index].ft;
			bool allow_create_new_freetrain = false;
			if (freetrain.allow_train_switch){
				allow_create_new_freetrain = true;
				for (int i = disconnect_index; i < last_wagon; i++){
					if (wagon_tc[i].is_mt_train && wagon_tc[i].mt_this_train == freetrain.maintrainMirror){
						allow_create_new_freetrain = false;
						break;
					}
				}
			}
			// A fresh pool entry is used when the current one is running, the first detached wagon
			// has dt, the split cuts one train, or the cut part belongs to a switchable train
			// without its own MainTrain among the detached wagons.
			if (freetrain.enabled || wagon_tc[disconnect_index].dt != null || oneTrain || allow_create_new_freetrain) {
				for (int i = 0; i < ctrl.freetrainpool.Length; i++) {
					if (ctrl.freetrainpool[i].enabled == false) {
						freetrain = ctrl.freetrainpool[i];
						break;
					}
				}
			}
			axis_P = axis_pos(between_wagon_distance, axis_P);
			freetrain.pos = axis_P;
			freetrain.points_passed_cur = points_passed.Length - 1;
			// When the cut lies on the front slot, the ring is copied backward from there as is.
			// Otherwise copying starts one slot newer, and once the walk wraps around to the front
			// slot the older history is used up, so further points are extended backward with
			// get_next_point.
			if (points_passed_cur == points_passed_wagon_cur) {
				freetrain.cur = cur;
				freetrain.increment = increment;
				int j = points_passed_wagon_cur;
				for (int i = points_passed.Length - 1; i >= 0; i--) {
					freetrain.points_passed[i] = points_passed[j];
					freetrain.points_passed_increment[i] = points_passed_increment[j];
					j = j == 0 ? points_passed_count + 1 : j - 1;
				}
			} else {
				int k = points_passed_wagon_cur > points_passed_count ? 0 : points_passed_wagon_cur + 1;
				freetrain.cur = points_passed[k];
				freetrain.increment = points_passed_increment[k];
				int j = k;
				int allow_getting_past_points = 0;
				for (int i = points_passed.Length - 1; i >= 0; i--) {
					j = j == 0 ? points_passed_count + 1 : j - 1;
					if (j == points_passed_cur) { allow_getting_past_points = 1; }
					if (allow_getting_past_points == 0) {
						freetrain.points_passed[i] = points_passed[j];
						freetrain.points_passed_increment[i] = points_passed_increment[j];

					} else {
						int k2 = i > points_passed_count ? 0 : i + 1;
						this.pathanalizer.get_next_point(freetrain.points_passed[k2], -freetrain.points_passed_increment[k2], out freetrain.points_passed[i], out freetrain.points_passed_increment[i]);
						freetrain.points_passed_increment[i] = -freetrain.points_passed_increment[i];
					}
				}
			}

			need_to_station = false;
			freetrain.Real_wagon_count = last_wagon - disconnect_index;
			for (int i = disconnect_index; i < last_wagon; i++) {
				freetrain.wagon[i - disconnect_index] = wagon[i];
				freetrain.wagon_tc[i - disconnect_index] = wagon_tc[i];
				freetrain.wagon_parent[i - disconnect_index] = wagon[i].transform.GetChild(0).gameObject;
				// The first detached wagon's spacing loses the gap and the previous wagon's third
				// axle: 3.9 = 1.5 + 2 + 0.4 gives back its own first_axis of 2.
				if (i == disconnect_index) {
					freetrain.first_axis_distance[i - disconnect_index] = first_axis_distance[i] - between_wagon_distance - wagon_tc[i - 1].third_axis;
				}
				else {
					freetrain.first_axis_distance[i - disconnect_index] = first_axis_distance[i];
				}
				freetrain.second_axis_distance[i - disconnect_index] = second_axis_distance[i];
				need_to_station = need_to_station || wagon_tc[i].need_to_station || wagon_tc[i].has_broken_wheels;

				if (this.insidelight_status && this.wagon_tc[i].allow_door_open){
					this.wagon_tc[i].EnableInsideLight(false);
				}
				if (this.headlight_status && this.wagon_tc[i].someLightsAreExistOnWagon){
					this.wagon_tc[i].TurnOffAllLights();
				}
				if (this.all_power_status && this.wagon_tc[i].is_mt_train && !this.wagon_tc[i].mt_this_train.is_electric){
					smoke_diesel = wagon[i].GetComponentsInChildren<Smoke_Diesel>();
					for (int j = 0; j < smoke_diesel.Length; j++) {
						smoke_diesel[j].set_particles_to_stop();
					}
				}
			}
			// Splitting one train disables it and turns its wagons on both sides into plain
			// free-train wagons, stopping diesel smoke on the front side.
			if (oneTrain) {
				wagon_tc[disconnect_index].mt_this_train.train_disabled = true;

				for (int i = disconnect_index + 1; i < last_wagon; i++) {
					if (wagon_tc[disconnect_index].mt_this_train != wagon_tc[i].mt_this_train){
						break;
					}
					wagon_tc[i].mt_this_train = null;
					wagon_tc[i].is_mt_train = false;
					wagon_tc[i].train_id_current = freetrain.train_id;
					wagon_tc[i].ft = this.freetrain;
				}
				for (int i = disconnect_index - 1; i >= 0; i--) {
					if (wagon_tc[disconnect_index].mt_this_train != wagon_tc[i].mt_this_train){
						break;
					}
					if (this.all_power_status && this.wagon_tc[i].is_mt_train && !this.wagon_tc[i].mt_this_train.is_electric){
						smoke_diesel = wagon[i].GetComponentsInChildren<Smoke_Diesel>();
						for (int j = 0; j < smoke_diesel.Length; j++) {
							smoke_diesel[j].set_particles_to_stop();
						}
					}
					wagon_tc[i].mt_this_train = null;
					wagon_tc[i].is_mt_train = false;
					wagon_tc[i].ft = this.freetrain;
				}
				wagon_tc[disconnect_index].mt_this_train = null;
				wagon_tc[disconnect_index].is_mt_train = false;
				wagon_tc[disconnect_index].train_id_current = freetrain.train_id;
				wagon_tc[disconnect_index].ft = this.freetrain;
			}
			freetrain.last_axis_distance = wagon_tc[last_wagon - 1].third_axis;
			disconnect_index = Real_wagon_count - 1;
			freetrain.station_side_cur = this.station_side_cur;
			freetrain.station_path_number_cur = this.station_path_number_cur;
			freetrain.station_number_cur = this.station_number_cur;
			freetrain.G_force_mult = 1f;
			freetrain.speed = 0f;
			freetrain.calc_speed = 0f;
			if (freetrain.train_collided){
				freetrain.train_collided = false;
				freetrain.reversed = false;
				for (int i = 0; i < Max_wagon_count; i++) {
					freetrain.wagon_collided[i] = false;
				}
			}

			connect_status = false;
			allow_door_open = false;
			doors_status = false;
			door_anim = 0f;
			contains_repair_wagon = false;
			contains_snowplow_wagon = false;
			contains_broken_wheels_wagon = false;
			repair_mode = 0f;
			snowplow_mode = 0f;
			wagon_speed_limit = -1;
			int temp_wagon_speed_limit = 1000;
			for (int i = 0; i < Real_wagon_count; i++) {
				allow_door_open = allow_door_open || wagon_tc[i].allow_door_open;
				if (wagon_tc[i].allow_door_open) {
					doors_status = doors_status || wagon_tc[i].doors_status;
					door_anim = Mathf.Max(door_anim, wagon_tc[i].door_anim);
				}
				contains_repair_wagon = contains_repair_wagon || wagon_tc[i].repair_wagon;
				contains_snowplow_wagon = contains_snowplow_wagon || wagon_tc[i].snowplow_wagon;
				contains_broken_wheels_wagon = contains_broken_wheels_wagon || wagon_tc[i].has_broken_wheels;
				repair_mode = Mathf.Max(repair_mode, wagon_tc[i].repair_mode);
				snowplow_mode = Mathf.Max(snowplow_mode, wagon_tc[i].snowplow_mode);
				if (wagon_tc[i].speed_limit > 0){
					temp_wagon_speed_limit = Mathf.Min(temp_wagon_speed_limit, wagon_tc[i].speed_limit);
				}
			}
			if (temp_wagon_speed_limit<1000){
				wagon_speed_limit = temp_wagon_speed_limit;
			}
			detect_connect_status();
			if (connect_status && index_for_target >= Real_wagon_count) {
				index_for_target = Real_wagon_count - 1;
				if (wagon[index_for_target].transform.parent == transform) {
					index_for_target = Real_wagon_count - 1 - index_for_target;
				}
			}
			set_disconnect_index(disconnect_index);

			// reverse starts from points_passed_wagon_cur, so the cursor from the front part's
			// placement is restored before turning back.
			points_passed_wagon_cur = save_point;
			if (reverseOnce) {
				reverse();
				lastpoint = savelastpoint;
				lastblock = savelastblock;
			}

			freetrain.setpos();
			if (ctrl.decouple_speed_limit>0.5f && reset_speed>0f){
				speed = reset_speed;
				if (reverseOnce) { freetrain.reverse(); }
				freetrain.speed = speed;
			}
			freetrain.last_collided_with_main = false;
            freetrain.headlight_status = false;
            freetrain.insidelight_status = false;
            freetrain.CoupleActionWithWagon();
			freetrain.enabled = true;
			if (this.need_to_station) { freetrain.repair_train_functionality(); }
            collision_gameobject = null;
			disconnect_action_was_made = true;
			if (headlight_status) {
                TurnOnLights();
			}
			CoupleActionWithWagon();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Finds the boundary between owned and foreign wagons. Owned then foreign [O,O,F] gives 2, and
	/// foreign then owned [F,F,O,O] also gives 2, the first owned wagon. All owned gives
	/// Real_wagon_count and clears connect_status. The spacing at the boundary becomes
	/// freetrain_distance.
	/// </summary>
	public void detect_connect_status() {
		bool opportunity_get_connect = false;
		bool opportunity_get_noconnect = false;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].mt_this_train != this) {
				opportunity_get_noconnect = true;
				if (opportunity_get_connect) {
					freetrain_start_index = i;
					connect_status = true;
					break;
				} else {
					continue;
				}
			}
			if (!opportunity_get_connect) {
				freetrain_start_index = i;
				connect_status = true;
			}
			opportunity_get_connect = true;
		}
		if (!opportunity_get_noconnect) {
			freetrain_start_index = Real_wagon_count;
			connect_status = false;
		} else {
			freetrain_distance = first_axis_distance[freetrain_start_index];
		}
	}
	/// <summary>
	/// Repair is needed when an owned wagon needs a station or any wagon has broken wheels
	/// (&amp;&amp; binds before ||). It starts only at a station of type 3 and only if it is not
	/// already running.
	/// </summary>
	public void repair_train_functionality() {
		if (ctrl.auto_repair_is_disabled) { return; }
		bool need_repair = false;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].need_to_station && wagon_tc[i].mt_this_train == this || wagon_tc[i].has_broken_wheels) {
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
	/// Gives up during recovery or while a track-repair wagon needs reloading. Otherwise it counts
	/// 30 one-second ticks, stopping if the train leaves the station, is disabled, crashes or
	/// reaches speed 0.1. It then restores engine, brakes, resource and crash state for each train
	/// needing repair (reporting one completion per new train id) and clears broken wheels.
	/// </summary>
	IEnumerator repair_train_functionality_coroutine() {
		repair_train_functionality_running = true;
		yield return null;
		if (ctrl.recovery_in_progress()) {
			repair_train_functionality_running = false;
			yield break;
		}
		yield return null;
		if (track_repair_train){
			int trackRepairWagon = GetTrackRepairWagon();
			if (trackRepairWagon!=-1){
				if (wagon_tc[trackRepairWagon].NeedReload()) {
					repair_train_functionality_running = false;
					yield break;
				}
			}
		}
		for (int i = 0; i < 30; i++) {
            if (!pathanalizer.check_train_point_is_on_station(cur, station_number_cur, station_path_number_cur) || !this.enabled || train_collided || speed >= 0.1f) {
                ctrl.repair_slider_control(0f,false,"");
				repair_train_functionality_running = false;
				yield break;
			}
			ctrl.repair_slider_control(((float)i / 30f),true,LocalDictionary.dictionary["repair"]);
			yield return one_sec_delay;            
		}


		int last_train_id = -1;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon_tc[i].need_to_station && wagon_tc[i].mt_this_train != null) {
				wagon_tc[i].mt_this_train.need_to_station = false;
				wagon_tc[i].need_to_station = false;
				wagon_tc[i].mt_this_train.train_collided = false;
				wagon_tc[i].mt_this_train.engine_force_cur = wagon_tc[i].mt_this_train.engine_force;
				wagon_tc[i].mt_this_train.crash_brake_force = 0f;
				wagon_tc[i].mt_this_train.resource = 1f;
                wagon_tc[i].mt_this_train.first_collision = true;
				if (last_train_id!=wagon_tc[i].train_id){
					ctrl.RepairComplete(true);
					last_train_id = wagon_tc[i].train_id;
				}
			}
			if (wagon_tc[i].has_broken_wheels) {
				contains_broken_wheels_wagon = false;
				wagon_tc[i].has_broken_wheels = false;
				resource = 1f;
				if (wagon_tc[i].mt_this_train != null){
					wagon_tc[i].mt_this_train.resource = 1f;
					wagon_tc[i].mt_this_train.contains_broken_wheels_wagon = false;
				}
				ctrl.WheelRepairComplete();
			}
		}
		ctrl.repair_slider_control(1f,true,"");
		yield return one_sec_delay;
		ctrl.repair_slider_control(1f,false,"");
		yield return null;
		repair_train_functionality_running = false;
	}
	/// <summary>
	/// Each frame, every spacing after wagon 0 moves by SmoothStep from its current value toward
	/// the nominal spacing, with the fraction rising 0.3 per second, so it settles in about 3.3
	/// seconds; paused time stops it. The exact values are set at the end.
	/// </summary>
	public IEnumerator freetrain_move_to_right_distance() {
		freetrain_move_to_right_distance_running = true;
		while (freetrain_move_to_right_distance_anim < 1) {
			if (Time.timeScale!=0f){
				for (int i = 1; i < Real_wagon_count; i++) {
					freetrain_distance = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + this.between_wagon_distance;
					if (first_axis_distance[i] != freetrain_distance) {
						first_axis_distance[i] = Mathf.SmoothStep(first_axis_distance[i], freetrain_distance, freetrain_move_to_right_distance_anim);
					}
				}
				freetrain_move_to_right_distance_anim += Time.deltaTime * 0.3f;
			}
			yield return null;
		}
	   
		for (int i = 1; i < Real_wagon_count; i++) {
			freetrain_distance = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + this.between_wagon_distance;
			first_axis_distance[i] = freetrain_distance;
		}
		freetrain_move_to_right_distance_running = false;
	}
	/// <summary>
	/// Works out the target status as the highest wagon status, unless statusToSet is not -1.
	/// Status 0, or status below 2 with Plug fully set, raises the first snowplow wagon's plough on
	/// its leading side while its other plough and every other snowplow wagon are lowered. Any
	/// other status lowers all ploughs. anim rises 0.33 per second, about 3 seconds, and a crash
	/// stops the coroutine. The arguments are stored so SaveData can resume it.
	/// </summary>
	public IEnumerator turn_snowplow_mode_coroutine(float Plug, float PlugNiz, int statusToSet) {
		turn_snowplow_mode_coroutine_running = true;
		turn_snowplow_mode_coroutine_Plug = Plug;
		turn_snowplow_mode_coroutine_PlugNiz = PlugNiz;
		int firstSnoplow = -1;
		int status = statusToSet;
		for (int i = 0; i < Real_wagon_count; i++){
			if (this.wagon_tc[i].snowplow_wagon){
				if (firstSnoplow == -1){
					firstSnoplow = i;
				}
				status = Mathf.Max(status, this.wagon_tc[i].SnowPlowStatus());
			}
		}
		if (statusToSet!=-1){
			status = statusToSet;
		}
		turn_snowplow_mode_coroutine_status = status;
		float anim;
		if (status == 0 || (status < 2 && Plug > 0.999f)) {
			if (Plug > 0.999f){
				this.audiomanager.Play_Positional_Sound(this.audiomanager.snowplow, this.averagePos, this.max_sound_distance, 1f);
			} else {
				this.audiomanager.Play_Positional_Sound(this.audiomanager.snowplow_niz, this.averagePos, this.max_sound_distance, 1f);
			}
			anim = 0f;
			float smooth_anim;
			float smooth_anim_other;
			while (anim < 1f) {
				smooth_anim = anim;
				smooth_anim_other = anim;
				// With Plug at 0 the first animation argument is held at 0 while the second still
				// moves.
				if (Plug < 0.001f) { smooth_anim = 0f; }
				for (int i = 0; i < Real_wagon_count; i++) {
					if (this.wagon_tc[i].snowplow_wagon) {
						if (i == firstSnoplow){
							this.wagon_tc[i].snowplow_mode = Mathf.Max(this.wagon_tc[i].snowplow_mode, anim);
							this.snowplow_mode = this.wagon_tc[i].snowplow_mode;
							//передняя - 0
							//задняя - 1
							if (wagon_tc[i].reversed_int == 1){
								this.wagon_tc[i].SnoplowAnim(smooth_anim, smooth_anim_other, 0, 1f);
								this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 1, 0f);
							} else {
								this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 0, 0f);
								this.wagon_tc[i].SnoplowAnim(smooth_anim, smooth_anim_other, 1, 1f);
							}
						} else {
							this.wagon_tc[i].snowplow_mode = 1f - anim;
							this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 0, 0f);
							this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 1, 0f);
						}
					}
				}
				if (train_collided) {
					this.turn_snowplow_mode_coroutine_running = false;
					yield break;
				}
				anim += Time.deltaTime * 0.33f;
				yield return null;
			}
			anim = 1f;
			smooth_anim = 1f;
			smooth_anim_other = 1f;
			if (Plug < 0.001f) { smooth_anim = 0f; }
			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].snowplow_wagon) {
					if (i == firstSnoplow){
						this.wagon_tc[i].snowplow_mode = Mathf.Max(this.wagon_tc[i].snowplow_mode, anim);
						this.snowplow_mode = this.wagon_tc[i].snowplow_mode;
						//передняя - 0
						//задняя - 1
						if (wagon_tc[i].reversed_int == 1){
							this.wagon_tc[i].SnoplowAnim(smooth_anim, smooth_anim_other, 0, 1f);
							this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 1, 0f);
						} else {
							this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 0, 0f);
							this.wagon_tc[i].SnoplowAnim(smooth_anim, smooth_anim_other, 1, 1f);
						}
					} else {
						this.wagon_tc[i].snowplow_mode = 1f - anim;
						this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 0, 0f);
						this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 1, 0f);
					}
				}
			}
		} else {
			if (status == 2){
				this.audiomanager.Play_Positional_Sound(this.audiomanager.snowplow, this.averagePos, this.max_sound_distance, 1f);
			} else {
				this.audiomanager.Play_Positional_Sound(this.audiomanager.snowplow_niz, this.averagePos, this.max_sound_distance, 1f);
			}
			anim = 0f;
			while (anim < 1f) {
				this.snowplow_mode = 1f - anim;
				for (int i = 0; i < Real_wagon_count; i++) {
					if (this.wagon_tc[i].snowplow_wagon) {
						this.wagon_tc[i].snowplow_mode = 1f - anim;
						this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 0, 0f);
						this.wagon_tc[i].SnoplowAnim(1f - anim, 1f - anim, 1, 0f);
					}
				}
				if (train_collided) {
					this.turn_snowplow_mode_coroutine_running = false;
					yield break;
				}
				anim += Time.deltaTime * 0.33f;
				yield return null;
			}
			this.snowplow_mode = 0f;
			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].snowplow_wagon) {
					this.wagon_tc[i].snowplow_mode = 0f;
					this.wagon_tc[i].SnoplowAnim(0f, 0f, 0, 0f);
					this.wagon_tc[i].SnoplowAnim(0f, 0f, 1, 0f);
				}
			}
		}
		this.turn_snowplow_mode_coroutine_running = false;
	}
	/// <summary>
	/// Starts the crane coroutine unless one is already running.
	/// </summary>
	public void turn_repair_mode() {
		if (!turn_repair_mode_coroutine_running) {
			StartCoroutine("turn_repair_mode_coroutine");
		}
	}
	public void EnableGrinder(bool enable){
		grinder.enabled = enable;
	}
	public bool GetGrinderStatus() {
		return grinding_train && grinder.enabled;
	}
	void EnableRailCleaner() {
		EnableRailCleaner(true);
	}
	public void EnableRailCleaner(bool enable){
		this.raildirtcleaner.EnableRailDirtCleaner(enable);
	}
	public bool GetRailCleanStatus(){
		return this.raildirtclean_train && this.raildirtcleaner.GetStatus();
	}
	public void RailCleanerUpdate() {
		if (raildirtclean_train) {
			raildirtcleaner.WaterLoadExt(0f);
		}
	}
	/// <summary>
	/// Adds water only while the tank is under 1; a full tank reports 1.
	/// </summary>
	public float RailCleanerLoad(float waterIncrement = 0f){
		if (raildirtcleaner.waterLoaded < 1f){
			return raildirtcleaner.WaterLoadExt(waterIncrement);
		}
		return 1f;
	}
	/// <summary>
	/// Ends at once when there are repair wagons and every one of them needs a station. A move
	/// stopped halfway keeps its last direction. Otherwise an idle train raises the cranes and a
	/// raised one lowers them. For type 10000 wagons an upward raycast every 2 units from 12 to 20
	/// picks the low animation when something is above. repair_mode moves 0.25 per second, and the
	/// coroutine waits for the last clip to finish.
	/// </summary>
	public IEnumerator turn_repair_mode_coroutine() {
		this.turn_repair_mode_coroutine_running = true;
		bool need_to_station_check = false;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (this.wagon_tc[i].repair_wagon) {
				if (this.wagon_tc[i].need_to_station) {
					need_to_station_check = true;
				} else {
					need_to_station_check = false;
					break;
				}
			}
		}
		if (need_to_station_check) {
			this.turn_repair_mode_coroutine_running = false;
			yield break;
		}
		Animation Anim = null;
		this.audiomanager.Play_Positional_Sound(this.audiomanager.crane, this.averagePos, this.max_sound_distance, 0.6f);
		bool force_turn_on = false;
		if (this.repair_mode < 1f && this.repair_mode > 0f) {
			if (turn_repair_mode_is_going_to_be_on){
				force_turn_on = true;
			}
			yield return null;
		}
		if (this.repair_mode < 0.001f || force_turn_on) {
			turn_repair_mode_is_going_to_be_on = true;
			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].repair_wagon) {
					if (!this.wagon_tc[i].need_to_station && this.wagon_tc[i].repair_mode < 0.001f) {
						if (this.wagon_tc[i].trainType == 10000){
							bool somethingBlocksAtTheTop = false;
							int k = 12;
							while (!somethingBlocksAtTheTop){
								if (wagon_tc[i].reversed_int == 1){
									somethingBlocksAtTheTop = ctrl.Raycast(this.wagon_tc[i].transform.TransformPoint(Vector3.back * (k - wagon_tc[i].second_axis) + Vector3.up * 3f), Vector3.up, 9f);
								} else {
									somethingBlocksAtTheTop = ctrl.Raycast(this.wagon_tc[i].transform.TransformPoint(Vector3.forward * k + Vector3.up * 3f), Vector3.up, 9f);
								}
								k += 2;
								if (k>20){
									break;
								}
							}
							yield return null;
							wagon_tc[i].set_repair_mode_sign();
							if (somethingBlocksAtTheTop){
								this.wagon_tc[i].set_repair_type(1);
								Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
								Anim.Play("edk300_bashnya_low");
							} else {
								this.wagon_tc[i].set_repair_type(0);
								Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
								Anim.Play("edk300_bashnya");
							}
						}
						if (this.wagon_tc[i].trainType == 10001){
							Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
							Anim.Play("kmp65m");
						}
					} else if (!this.wagon_tc[i].need_to_station && this.wagon_tc[i].repair_mode < 1f) {
						this.pathanalizer.highlight_repair_path();
						if (this.wagon_tc[i].trainType == 10000){
							if (this.wagon_tc[i].repair_type == 0){
								Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
								Anim.Play("edk300_bashnya");
							} else {
								Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
								Anim.Play("edk300_bashnya_low");
							}
						}
						if (this.wagon_tc[i].trainType == 10001){
							Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
							Anim.Play("kmp65m");
						}
					}
				}
			}
			while (this.repair_mode < 1f) {
				this.repair_mode += Time.deltaTime * 0.25f;

				for (int i = 0; i < Real_wagon_count; i++) {
					if (this.wagon_tc[i].repair_wagon && !this.wagon_tc[i].need_to_station) {
						this.wagon_tc[i].repair_mode = Mathf.Max(this.repair_mode, this.wagon_tc[i].repair_mode);
					}
				}
				yield return null;
			}
			this.repair_mode = 1f;

			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].repair_wagon && !this.wagon_tc[i].need_to_station) {
					this.wagon_tc[i].repair_mode = this.repair_mode;
				}
			}

		} else {
			turn_repair_mode_is_going_to_be_on = false;
			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].repair_wagon && !this.wagon_tc[i].need_to_station && this.wagon_tc[i].repair_mode > 0.001f) {
					if (this.wagon_tc[i].trainType == 10000){
						if (this.wagon_tc[i].repair_type == 0){
							Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
							Anim.Play("edk300_bashnya_reversed");
						} else {
							Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
							Anim.Play("edk300_bashnya_low_reversed");
						}
					}
					if (this.wagon_tc[i].trainType == 10001){
						Anim = this.wagon[i].GetComponentInChildren<Animation>(true);
						Anim.Play("kmp65m_reversed");
					}
				}
			}
			while (this.repair_mode > 0f) {
				this.repair_mode -= Time.deltaTime * 0.25f;

				for (int i = 0; i < Real_wagon_count; i++) {
					if (this.wagon_tc[i].repair_wagon && !this.wagon_tc[i].need_to_station) {
						this.wagon_tc[i].repair_mode = Mathf.Min(this.repair_mode, this.wagon_tc[i].repair_mode);
					}
				}

				yield return null;
			}
			this.repair_mode = 0f;

			for (int i = 0; i < Real_wagon_count; i++) {
				if (this.wagon_tc[i].repair_wagon && !this.wagon_tc[i].need_to_station) {
					this.wagon_tc[i].repair_mode = this.repair_mode;
				}
			}
		}
		if (Anim != null) {
			while (Anim.isPlaying) {
				yield return null;
			}
		}
		this.turn_repair_mode_coroutine_running = false;
	}

	/// <summary>
	/// While closed, moves doors on the station side (all sides when the side is 0) by door_anim.
	/// While open, moves only doors that have left their start position, so closing also covers
	/// doors opened on the other side.
	/// </summary>
	private void door_animation_type_0(){
		if (!this.doors_status) {
			for (int i = 0; i < this.doors_trans.Length; i++) {
				if (this.station_side_cur == 0 || this.doors_side[i] == this.station_side_cur ) {
					this.doors_trans[i].localPosition = Vector3.Lerp(this.door_start_pos[i], this.door_end_pos[i], this.door_anim);
				}
			}
		} else {
			for (int i = 0; i < this.doors_trans.Length; i++) {
				if (this.doors_trans[i].localPosition != this.door_start_pos[i]) {
					this.doors_trans[i].localPosition = Vector3.Lerp(this.door_start_pos[i], this.door_end_pos[i], this.door_anim);
				}
			}
		}
	}
	/// <summary>
	/// Writes the y component of each door's local rotation quaternion, from 0 to 0.65 times its
	/// door_mult.
	/// </summary>
	private void door_animation_type_1(){
		//door_anim = 0..1
		if (!this.doors_status) {
			for (int i = 0; i < this.doors_trans.Length; i++) {
				if (this.station_side_cur == 0 || this.doors_side[i] == this.station_side_cur ) {
					this.door_rot = this.doors_trans[i].localRotation;
					this.door_rot.y = Mathf.Lerp(0f, 0.65f*this.door_mult[i], this.door_anim);
					this.doors_trans[i].localRotation = this.door_rot;
				}
			}
		} else {
			for (int i = 0; i < this.doors_trans.Length; i++) {
				if (this.doors_trans[i].localRotation != Quaternion.identity) {
					this.door_rot = this.doors_trans[i].localRotation;
					this.door_rot.y = Mathf.Lerp(0f, 0.65f*this.door_mult[i], this.door_anim);
					this.doors_trans[i].localRotation = this.door_rot;
				}
			}
		}
	}
	/// <summary>
	/// Ignored while doors move. Sub-0.5 speed is zeroed. The passenger and door-check coroutines
	/// restart only when opening.
	/// </summary>
	public void open_door() {
		if (!this.doors_moving) {
			if (speed < 0.5f) { speed = 0f; }
			if (allow_door_open) { this.StartCoroutine("open_door_by_wagon_coroutine"); }
			if (!this.doors_status) {
				ctrl.StopCoroutine("Passenger_Load_Progress");
				ctrl.StartCoroutine("Passenger_Load_Progress");
				ctrl.StopCoroutine("Check_Open_Door_Pereodicaly");
				ctrl.StartCoroutine("Check_Open_Door_Pereodicaly");
			}
		}
	}
	/// <summary>
	/// Lets freetrain animate its doors and mirrors its progress, inverting the side when the
	/// coupled trains face opposite ways.
	/// </summary>
	public IEnumerator open_door_freetrain_coroutine() {
		this.doors_moving = true;
		this.freetrain.station_side_cur = this.station_side_cur;
		if (doors_side_invert){ this.freetrain.station_side_cur = -this.freetrain.station_side_cur; }
        this.freetrain.StartCoroutine("open_door_coroutine");
		yield return null;
		while (this.freetrain.doors_moving) {
			this.door_anim = this.freetrain.door_anim;
			yield return null;
		}
		this.doors_moving = false;
		this.doors_status = !this.doors_status;
	}
    /// <summary>
    /// Moves door_anim between 0 and 1 at one unit per second, then toggles doors_status. After
    /// closing, every door is reset to its exact start pose.
    /// </summary>
    public IEnumerator open_door_coroutine() {
        this.doors_moving = true;
        if (!this.doors_status) {
			this.audiomanager.Play_Positional_Sound(this.audiomanager.door_open, this.averagePos, this.max_sound_distance, 1f);
            while (this.door_anim < 1f) {
				this.door_animation();
                this.door_anim += Time.deltaTime;
                yield return null;
            }
            this.door_anim = 1f;
        } else {
			this.audiomanager.Play_Positional_Sound(this.audiomanager.door_close, this.averagePos, this.max_sound_distance, 1f);
            while (this.door_anim > 0f) {
				this.door_animation();
                this.door_anim -= Time.deltaTime;
                yield return null;
            }
            this.door_anim = 0f;
            for (int i = 0; i < this.doors_trans.Length; i++) {
                this.doors_trans[i].localPosition = this.door_start_pos[i];
                this.doors_trans[i].localRotation = Quaternion.identity;
            }
        }
        this.doors_moving = false;
        this.doors_status = !this.doors_status;
    }
	/// <summary>
	/// Opens or closes the doors of every wagon that allows them, using the per-wagon side. Opening
	/// takes the larger of the train and wagon progress so no wagon's doors move back, and closing
	/// takes the smaller. The final status is copied to every wagon.
	/// </summary>
	public IEnumerator open_door_by_wagon_coroutine() {
		this.doors_moving = true;
		if (!this.doors_status) {
			this.audiomanager.Play_Positional_Sound(this.audiomanager.door_open, this.averagePos, this.max_sound_distance, 1f);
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
			this.audiomanager.Play_Positional_Sound(this.audiomanager.door_close, this.averagePos, this.max_sound_distance, 1f);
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
	/// <summary>
	/// Assumes every child of this transform carries a TrainCollisionMain.
	/// </summary>
	private void init_doors_by_wagon(){
		for (int i = 0; i < this.transform.childCount; i++){
			this.transform.GetChild(i).GetComponent<TrainCollisionMain>().init_doors(this.allow_door_open, this.door_open_type, this.doors_side_invert, this.door_open_ampl);
		}
	}
	/// <summary>
	/// Counts doors named "dver0" plus a two-digit number (1 gives "dver001") under each wagon's
	/// parent/doors node, then fills the door arrays. The first half of a wagon's doors get side 1
	/// and the rest -1; for example 4 doors give 1, 1, -1, -1. The opening direction alternates
	/// with the global door count and flips on the second side and with doors_side_invert.
	/// </summary>
	private void init_doors() {
		int doors_count = 0;
		Transform tr_dest;
		Transform tr_dver;
		string dor;
		for (int i = 0; i < Real_wagon_count; i++) {
			tr_dest = this.wagon[i].transform.Find("parent").transform.Find("doors");
			if (tr_dest) {
				for (int j = 1; j <= 12; j++) {
					dor = "dver0" + j.ToString("D2");
					tr_dver = tr_dest.transform.Find(dor);
					if (tr_dver) {
						doors_count++;
					}
				}
			}
		}
		this.doors_trans = new Transform[doors_count];
		this.door_start_pos = new Vector3[doors_count];
		this.door_end_pos = new Vector3[doors_count];
		this.doors_side = new int[doors_count];
		this.door_mult = new float[doors_count];
		doors_count = 0;
        float mult;
		for (int i = 0; i < Real_wagon_count; i++) {
			tr_dest = this.wagon[i].transform.Find("parent").transform.Find("doors");
			if (tr_dest) {
				int childCount = 0;
				for (int j = 1; j <= tr_dest.childCount; j++) {
					dor = "dver0" + j.ToString("D2");
					tr_dver = tr_dest.transform.Find(dor);
					if (tr_dver) {
						childCount++;
					}
				}
				for (int j = 1; j <= childCount; j++) {
					dor = "dver0" + j.ToString("D2");
					tr_dver = tr_dest.transform.Find(dor);
					if (tr_dver) {
						this.doors_side[doors_count] = 1;
                        if (doors_count % 2 == 0){
                            mult = 1f;
                        } else {
                            mult = -1f;
                        }
						if (j > childCount / 2) {
							this.doors_side[doors_count] = -1;
                            mult = -mult;
						}
						if (doors_side_invert){
							this.doors_side[doors_count] = this.doors_side[doors_count] * -1;
                            mult = -mult;
                        }
						this.doors_trans[doors_count] = tr_dver;
						this.door_start_pos[doors_count] = tr_dver.localPosition;
						this.door_end_pos[doors_count] = this.door_start_pos[doors_count] + new Vector3(0f, 0f, this.door_open_ampl * mult);
                        this.door_mult[doors_count] = -mult * this.doors_side[doors_count];
                        doors_count++;
					}
				}
			}
		}
	}
	/// <summary>
	/// Without the "objects" GameObject it returns before anything is allocated. Otherwise it
	/// allocates every per-wagon array at Max_wagon_count and the ring at points_passed_count + 2.
	/// It links freetrainMirror back to this train, records inspector values, collects the child
	/// rigidbodies, scales the derailment bounds and selects the force and door delegates.
	/// </summary>
	private void Awake() {
		if (GameObject.Find("objects") == null) { return; }
        if (!this.is_electric){
            electricity_type = 0;
        }
		Max_wagon_count = DataSettings.DS.Max_wagon_count;
		wagon_vel = new Vector3[Max_wagon_count];
		wagon_pos = new Vector3[Max_wagon_count];
		wagon_dir = new Vector3[Max_wagon_count];
		wagon_pos_2 = new Vector3[Max_wagon_count];
		wagon_tc = new TrainCollisionMain[Max_wagon_count];
		first_axis_distance = new float[Max_wagon_count];
		second_axis_distance = new float[Max_wagon_count];
		points_passed_count = DataSettings.DS.points_passed_count;
		points_passed = new int[points_passed_count + 2];
		points_passed_increment = new int[points_passed_count + 2];
		this.audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
		this.max_sound_distance = this.audiomanager.max_main_sound_distance;
		this.max_speed_invert = 1f / max_speed;
		freetrainMirror = this.GetComponent<FreeTrain>();
		freetrainMirror.allow_train_switch = true;
		freetrainMirror.maintrainMirror = this;
		freetrainMirror.lightshift_is_required = lightshift_is_required;
        this.allow_door_open_at_start = this.allow_door_open;
        this.brake_force_start = brake_force;
		
		
		wagon = new Rigidbody[Max_wagon_count];
		Real_wagon_count = transform.childCount;
		// Assumes the first Real_wagon_count rigidbodies found under this object are the wagons.
		wagon_temp = transform.GetComponentsInChildren<Rigidbody>();
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i] = wagon_temp[i];
		}
		
		if (GameObject.Find("Interface Camera")) {
			ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
            if (controls.CTRL.realistic_mode_value){
                this.min_derail_accel *= 0.7f;
                this.max_derail_accel *= 0.7f;
            }
            this.min_derail_accel *= ObjectsGenerator.OG.derail_mult;
            this.max_derail_accel *= ObjectsGenerator.OG.derail_mult;
			this.pos = PathAnalizer.PA.points[ObjectsGenerator.OG.Main_train_start_point];
		}
		this.mid_derail_accel = this.max_derail_accel * 0.5f;
		if (this.allow_door_open) {
			init_doors_by_wagon();
		}
		//delegates
		if (is_electric){
			Force_Calculate = Force_Calculate_Electric;
		} else {
			Force_Calculate = Force_Calculate_Diesel;
		}
		this.door_animation = new delegate_door_animation(this.door_animation_type_0);
		if (door_open_type == 1){
			this.door_animation = new delegate_door_animation(this.door_animation_type_1);
		}
		if (grinding_train) {
			grinder = GetComponent<TrackRoughnessGrinder>();
		}
		if (raildirtclean_train) {
			raildirtcleaner = GetComponentInChildren<RailDirtCleaner>();
		}
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
	}

    /// <summary>
    /// Clears the running flags so later checks and saves do not treat those coroutines as active.
    /// </summary>
    private void OnDisable(){
        lastCalculationWasDouble = false;
        freetrain_move_to_right_distance_running = false;
        turn_repair_mode_coroutine_running = false;
        repair_train_functionality_running = false;
        turn_snowplow_mode_coroutine_running = false;
    }

	/// <summary>
	/// Returns the train's parameters joined by colons in this fixed order.
	/// </summary>
	public string GetTrainParamsString(){
		return this.is_electric + ":"
		+ max_speed + ":"
		+ min_derail_accel + ":"
		+ max_derail_accel + ":"
		+ engine_force + ":"
		+ friction_force_at_max_speed + ":"
		+ brake_force + ":"
		+ koef_air_resistance + ":"
		+ koef_friction + ":"
		+ fuel_start + ":"
		+ engine_sound + ":"
		+ svistok_sound + ":"
		+ tifon_sound + ":"
		+ enginePitchMin + ":"
		+ enginePitchMax + ":"
		+ is_locomotive + ":"
        + allow_connection;
	}
	/// <summary>
	/// Resets runtime state when this component is reused for another train. With reinitAccel true
	/// the current derailment bounds are multiplied again, so repeated calls compound.
	/// </summary>
	public void InitToAnotherTrain(bool reinitAccel){
		wagon_collided = new bool[Max_wagon_count];
		if (is_electric){
			Force_Calculate = Force_Calculate_Electric;
		} else {
			Force_Calculate = Force_Calculate_Diesel;
		}
		insidelight_status = false;
		headlight_status = false;

		first_collision = true;
		disconnect_action_was_made = false;
		disconnect_index = 1;
		index_for_target = 0;
		contains_broken_wheels_wagon = false;
		need_to_station = false;
		allow_door_open = false;
		crash_brake_force = 0f;

		lastCalculationWasDouble = false;
		reversed = false;
		reversed_int = 1;
		first_axis = new delegate_first_axis(this.first_axis_pos);
		reserved = false;
		connect_status = false;
		collision_gameobject = null;
		engine_force_cur = this.engine_force;
		engine_force_mult = 0f;
		speed = 0f;
		calc_speed = start_speed;
		all_power_status = false;
		engine_force_ext = 0f;
		this.max_speed_invert = 1f / max_speed;
        this.brake_force_start = brake_force;
		if (reinitAccel){
			if (ctrl.realistic_mode_value){
				this.min_derail_accel *= 0.7f;
				this.max_derail_accel *= 0.7f;
			}
            this.min_derail_accel *= ObjectsGenerator.OG.derail_mult;
            this.max_derail_accel *= ObjectsGenerator.OG.derail_mult;
		}
		this.mid_derail_accel = this.max_derail_accel * 0.5f;
	}
	/// <summary>
	/// Sets up a fresh run. It copies the path tables, resets flags, collects the child wagons and
	/// marks them as owned, and undoes any model flip. It picks a start point, builds the ring
	/// backward from it and computes axle spacing. It then places the wagons: base trains occupy
	/// track and are enabled, other trains are placed without occupying and stay disabled. Textures
	/// are set, and lights are reset to off.
	/// </summary>
	public void Start(){
		this.points = this.pathanalizer.points;
		this.points_block = this.pathanalizer.points_block;
		this.semaphore = this.pathanalizer.semaphore;
		this.station_side = this.pathanalizer.station_side;
		this.station_border = this.pathanalizer.station_border;
		this.station_number = this.pathanalizer.station_number;
		this.station_path_number = this.pathanalizer.station_path_number;
		this.station_type = this.pathanalizer.station_type;
		this.station_number_last = -1;
		this.speed_limit_in_block = this.pathanalizer.speed_limit_in_block;
		speed_limit_in_block_cur = -1;
		this.wagon_speed_limit = -1;

		first_collision = true;
		disconnect_action_was_made = false;
		disconnect_index = 1;
		index_for_target = 0;
		contains_broken_wheels_wagon = false;
		need_to_station = false;
		allow_door_open = allow_door_open_at_start;
		this.brake_force = brake_force_start;

		lastCalculationWasDouble = false;
		if (ctrl == null) {
			ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
			if (ctrl.realistic_mode_value){
				this.min_derail_accel *= 0.7f;
				this.max_derail_accel *= 0.7f;
			}
            this.min_derail_accel *= ObjectsGenerator.OG.derail_mult;
            this.max_derail_accel *= ObjectsGenerator.OG.derail_mult;
			this.mid_derail_accel = this.max_derail_accel * 0.5f;
		}
		Real_wagon_count = transform.childCount;
		freetrain_start_index = Real_wagon_count;
		wagon_temp = new Rigidbody[Real_wagon_count];
		for (int i = 0; i < Real_wagon_count; i++) {
			transform.GetChild(i).gameObject.SetActive(true);
			wagon_temp[i] = transform.GetChild(i).GetComponent<Rigidbody>();
		}
		first_electric_mt_wagon = -1;
		track_repair_train = false;
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon[i] = wagon_temp[i];
			wagon_tc[i] = wagon[i].GetComponent<TrainCollisionMain>();
			wagon_tc[i].train_brakeable = false;
			wagon_tc[i].reversed_int = 1;
			wagon_tc[i].need_to_station = false;
			wagon_tc[i].has_broken_wheels = false;
			wagon_tc[i].is_mt_train = true;
			wagon_tc[i].mt_this_train = this;
			if (train_force_not_breakable){
				wagon_tc[i].train_force_not_breakable = true;
			}
			track_repair_train = track_repair_train || wagon_tc[i].track_repair_wagon;
			if (wagon_tc[i].Bad_colliders.Length != 0) {
				for (int j = 0; j < wagon_tc[i].Bad_colliders.Length; j++) {
					wagon_tc[i].Bad_colliders[j].enabled = false;
				}
			}
			if (is_electric){
				if (first_electric_mt_wagon == -1){
					first_electric_mt_wagon = i;
				}
				last_electric_mt_wagon = i;
			}
		}
		
		if (allow_door_open){
			for (int i = 0; i < Real_wagon_count; i++){
				wagon_tc[i].door_to_start_pos();
				wagon_tc[i].doors_status = false;
				wagon_tc[i].door_anim = 0f;
			}
		} else {
			for (int i = 0; i < Real_wagon_count; i++){
				wagon_tc[i].doors_status = false;
				wagon_tc[i].door_anim = 0f;
			}
		}
		
		// A model child offset along z marks a flipped wagon, so axles and collider are swapped
		// back before the offset is cleared.
		for (int i = 0; i < Real_wagon_count; i++) {
			if (wagon[i].transform.GetChild(0).localPosition.z != 0f) {
				float temp_axis;
				temp_axis = wagon_tc[i].first_axis;
				wagon_tc[i].first_axis = wagon_tc[i].third_axis;
				wagon_tc[i].third_axis = temp_axis;
				reverse_collider.z = 2f * (wagon_tc[i].second_axis * 0.5f - wagon[i].GetComponent<BoxCollider>().center.z);
				wagon[i].GetComponent<BoxCollider>().center += reverse_collider;
			}
			wagon[i].transform.GetChild(0).localRotation = Quaternion.Euler(0f, 0f, 0f);
			wagon[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
			wagon_tc[i].ft = this.freetrainMirror;
            wagon_tc[i].set_collision_at_start_to_maintrain(this.base_train);
		}
		freetrain_move_to_right_distance_running = false;
		turn_repair_mode_coroutine_running = false;
		repair_train_functionality_running = false;
		turn_snowplow_mode_coroutine_running = false;
		reversed = false;
		reversed_int = 1;
		first_axis = new delegate_first_axis(this.first_axis_pos);
		reserved = false;
		connect_status = false;
		collision_gameobject = null;
		engine_force_cur = this.engine_force;
		engine_force_mult = 0f;
		speed = 0f;
		calc_speed = start_speed;
		if (start_points.Length>1){
			Random.InitState(System.DateTime.Now.Millisecond);
			// Picks an index by rounding a float in [0, count - 1], so with 4 candidates it
			// returns 0..3, the two end values half as often.
			start_cur = start_points[(int)Mathf.Floor(Random.Range(0f, start_points.Length - 1) + 0.5f)];

			if (is_electric){
				int limit_attempts = 0;
				while (pathanalizer.electricity[start_cur] < 0.5f){
					limit_attempts ++;
					start_cur = start_points[(int)Mathf.Round(Random.Range(0f, start_points.Length - 1) + 0.5f)];
					if (limit_attempts>1000){
						break;
					}
				}
			}
		}
		cur = start_cur;
		increment = start_increment;
		points_passed_cur = points_passed_count + 1;
		contains_repair_wagon = false;
		contains_snowplow_wagon = false;
		repair_mode = 0f;
		snowplow_mode = 0f;
		train_collided = false;
		doors_status = false;
		doors_moving = false;
		door_anim = 0f;
		speed_sign = 1;
		crash_brake_force = 0f;
		side_accel = 0f;
		last_wagon_vel = zero;
		resource = 1f;
		fuel = fuel_start;
		if (fuel_set_at_start>-1f){
			fuel = fuel_set_at_start;
		}
		// A train that is not a base train starts where its mirror starts, with the mirror's speed
		// and direction.
		if (!this.base_train){
            calc_speed = freetrainMirror.start_speed;
            start_cur = freetrainMirror.start_cur;
			cur = freetrainMirror.start_cur;
            increment = freetrainMirror.increment;
            start_increment = freetrainMirror.start_increment;
		}
		wagon_collided = new bool[Max_wagon_count];
		block_point_to_check = pathanalizer.init_block_point(cur, increment, train_id, out block_point_to_check_increment);
		next_block_point = pathanalizer.find_next_block_point(block_point_to_check, block_point_to_check_increment);
		pos = points[cur];
		colpos = pos;
		
		int temp_p = cur;
		int temp_i = -increment;
		for (int i = points_passed.Length - 1; i >= 0; i--) {
			pathanalizer.get_next_point(temp_p, temp_i, out temp_p, out temp_i);
			points_passed[i] = temp_p;
			points_passed_increment[i] = -temp_i;
		}
		
		if (Real_wagon_count > 0) {
			for (int i = 0; i < Real_wagon_count; i++) {
				if (i == 0) {
					first_axis_distance[i] = wagon_tc[i].first_axis;
				} else {
					first_axis_distance[i] = wagon_tc[i - 1].third_axis + wagon_tc[i].first_axis + this.between_wagon_distance;
				}
				second_axis_distance[i] = wagon_tc[i].second_axis;
			}
			last_axis_distance = wagon_tc[Real_wagon_count - 1].third_axis;
		}
		// A negative start_speed moves the front backward by that distance first; first_axis_pos
		// is then called with calc_speed reset to 0.
		if (this.base_train){
			if (Mathf.Abs(this.start_speed) > 0.1f && this.start_speed < 0f) {
				this.calc_speed = -this.start_speed;
				this.pos = this.first_axis_pos_backward();
				this.calc_speed = 0f;
			}
			this.pos = this.first_axis_pos();
			pathanalizer.occupy(cur, train_id);
		} else {
			this.pos = this.first_axis_pos_no_occupy();
		}
		axis_P = pos;
		points_passed_wagon_cur = points_passed_cur;
		electric_power_mult = pathanalizer.get_current_point_electricity(this.cur, this.electricity_type);
		averagePos = zero;
		averageQuat = identity;
		length = 0f;
		mass = 0f;
		for (int i = 0; i < Real_wagon_count; i++) {
			if (i == this.first_electric_mt_wagon){
				first_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			if (i == this.last_electric_mt_wagon){
				last_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			wagon[i].transform.position = axis_pos_no_occupy(first_axis_distance[i], axis_P);
			
			wagon_pos[i] = wagon[i].transform.position;
			axis_P = axis_pos_no_occupy(second_axis_distance[i], wagon[i].transform.position);
			wagon_pos_2[i] = axis_P;
			if (this.base_train){ pathanalizer.occupy(points_passed[sec_point], train_id); }
			wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - wagon[i].transform.position);
			averagePos += wagon[i].transform.position;
			weight = 1f / (i + 1);
			averageQuat = Quaternion.Slerp(averageQuat, wagon[i].transform.rotation, weight);
			length += first_axis_distance[i] + second_axis_distance[i];
			mass += wagon_tc[i].mass;
			contains_repair_wagon = contains_repair_wagon || wagon_tc[i].repair_wagon;
		}
		length += last_axis_distance;
		axis_P = axis_pos_no_occupy(last_axis_distance, axis_P);
		if (this.base_train){ pathanalizer.occupy(points_passed[sec_point], train_id); }
		lenghtSqr = length * length;
		averagePos /= Real_wagon_count;
		lastpoint = points_passed[sec_point];
		lastblock = points_block[points_passed[sec_point]];
		for (int i = 0; i < Real_wagon_count; i++) {
			wagon_tc[i].collided = false;
			wagon_tc[i].index = i;
			wagon[i].velocity = zero;
			wagon[i].angularVelocity = zero;
			wagon[i].useGravity = false;
			wagon[i].isKinematic = false;
			if (wagon_tc[i].Bad_colliders.Length != 0) {
				for (int j = 0; j < wagon_tc[i].Bad_colliders.Length; j++) {
					wagon_tc[i].Bad_colliders[j].enabled = true;
				}
			}
		}
		G_force = 0f;
		shock_type = 0;
		shock_coroutine = null;
		shock_time = 0f;
		if (grinding_train && !first_start) {
			grinder.Restart();
		}
		train_disabled = false;
		if (base_train) {
            pathanalizer.find_switch_init(cur, increment, train_id, pos);
			pathanalizer.station_init(5, cur, increment, reversed_int, out station_number_cur, out station_path_number_cur, out station_side_cur, out station_type_cur);
			enabled = true;
		} else {
			enabled = false;
			if (Real_wagon_count == 0){
				train_disabled = true;
			}
		}
		all_power_status = false;
		engine_force_ext = 0f;
		set_texture();
		if (insidelight_status){
			TurnOnOffInsideLights();
		}
		if (headlight_status){
			TurnOffLights();
		}
		if (enabled){
			CoupleActionWithWagon();
		}
	}
	/// <summary>
	/// Reads the limit at the current block point and shows the limit display when either a block
	/// limit or a wagon limit applies.
	/// </summary>
	public void SetParamsAtStart(){
		this.speed_limit_in_block_cur = this.speed_limit_in_block[block_point_to_check][0];
		if (speed_limit_in_block_cur != -1 || wagon_speed_limit != -1){
			this.ctrl.StartStopShowSpeedLimit();
		}
	}
	/// <summary>
	/// One physics step. Forces are computed and speed updated. A negative speed turns into a
	/// direction change when brakes are released; otherwise it is clamped to zero. The front moves
	/// by speed * fixedDeltaTime, and each wagon is placed front to back with its velocity set.
	/// Blocks are occupied, reserved and freed for the direction of travel, and a random derailment
	/// test is run.
	/// </summary>
	private void FixedUpdate(){
		if (this.engine_force_mult>1f || train_collided) { this.engine_force_mult = 1f; }
		if (this.speed < 0.001f){
			// A train at rest with low throttle and light braking, or a crashed one, gets half
			// braking by default.
			if (engine_force_mult < 0.1f && this.brake_force_mult < 0.5f || train_collided) { this.brake_force_mult = 0.5f; } //по умолчанию активны тормоза
		}
		this.force_air_resistance = this.koef_air_resistance * this.speed * this.speed;
		this.force_friction = this.koef_friction * this.speed;
		Force_Calculate();
		this.accel = this.R_force / this.mass;
		this.speed += this.accel;
		G_force = 0f;
		// Running backward and going negative flips to forward without the brake check.
		if (this.speed < 0f) {
			if (this.speed_sign == 1) {
				if (brake_force_mult < 0.5f) {
					lastCalculationWasDouble = false;
					this.speed_sign = -1;
					this.first_axis = new delegate_first_axis(this.first_axis_pos_backward);
				}
			} else {
				if (this.speed_sign == -1) {
					lastCalculationWasDouble = false;
					this.speed_sign = 1;
					this.first_axis = new delegate_first_axis(this.first_axis_pos);
				}
			}
			this.speed = 0f;
		}
		
		AverageWagonCount = 0;
		curCameraWagon = 0;
		// Camera point 0 centers on the middle wagon (7 wagons give 3), points 2 and 3 on the last
		// wagon, and any other value on wagon 0; only wagons within 3 of it feed averageQuat.
		switch (ctrl.camerapointcur) {
			case 0:
				curCameraWagon = Real_wagon_count >> 1;
				break;
			case 2:
				curCameraWagon = Real_wagon_count - 1;
				break;
			case 3:
				curCameraWagon = Real_wagon_count - 1;
				break;
		}
		calc_speed = speed * Time.fixedDeltaTime;
		pos = first_axis();
		collider_pos();
		axis_P = pos;
		points_passed_wagon_cur = points_passed_cur;
		averagePos = zero;
		averageQuat = identity;
		last_wagon_vel = wagon_vel[0];
		for (int i = 0; i < Real_wagon_count; i++) {
			if (i == this.first_electric_mt_wagon){
				first_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			if (i == this.last_electric_mt_wagon){
				last_point_passed_for_electricity_check = points_passed_wagon_cur;
			}
			pos_temp = axis_pos(first_axis_distance[i], axis_P);
			wagon_vel[i] = (pos_temp - wagon_pos[i]) / Time.fixedDeltaTime;
			wagon_pos[i] = pos_temp;
            wagon_tc[i].pathPoint = points_passed[points_passed_wagon_cur];
			axis_P = axis_pos(second_axis_distance[i], pos_temp);
			wagon_pos_2[i] = axis_P;
			wagon_dir[i] = pos_temp - axis_P;
			// Crashed wagons stay under physics; only their rail positions are still tracked.
			if (!wagon_collided[i]) {
				wagon[i].velocity = wagon_vel[i];
				wagon[i].transform.position = pos_temp;
				wagon[i].transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
			}
			averagePos += wagon[i].transform.position;
			if (Mathf.Abs(i - curCameraWagon) < 4) {
				weight = 1f / (AverageWagonCount + 1);
				averageQuat = Quaternion.Slerp(averageQuat, wagon[i].transform.rotation, weight);
				AverageWagonCount++;
			}
			G_force += wagon[i].transform.forward.y * wagon_tc[i].mass;
		}
        if (Real_wagon_count>0){
		    axis_P = axis_pos(last_axis_distance, axis_P);
		    pos_for_reverse = axis_P;
            averagePos /= Real_wagon_count;
        }
		// Moving forward, the next block is reserved at speed 0.5 and above and released below it.
		// The rear's old block is freed once the rear slot enters a new block.
		if (speed_sign == 1){
            if (!reserved) {
                if (speed >= 0.5f && !pathanalizer.checkoccupation_and_reservation(next_block_point, train_id)) {
                    pathanalizer.reserve(next_block_point, train_id);
                    last_reserved_next_block_point = next_block_point;
                    reserved = true;
                }
            } else {
                if (speed<0.5f){
                    pathanalizer.dereserve(last_reserved_next_block_point, train_id);
                    reserved = false;
                }
            }
            if (lastblock != points_block[points_passed[sec_point]] && points_block[points_passed[sec_point]] != -1) {
                pathanalizer.deoccupy_and_switch(lastpoint, train_id, disconnect_action_was_made);
                lastpoint = points_passed[sec_point];
                lastblock = points_block[points_passed[sec_point]];
                disconnect_action_was_made = false;
            }
        } else {
            // Moving backward, the rear point is occupied and the block behind the front is freed
            // when the front enters a new block; no reservation is kept.
            pathanalizer.occupy(points_passed[sec_point], train_id);
            if (lastblock != points_block[cur] && points_block[cur] != -1){
                pathanalizer.deoccupy_and_switch(lastpoint, train_id, disconnect_action_was_made);
                lastpoint = cur;
                lastblock = points_block[cur];
            }
            if (reserved){
                pathanalizer.dereserve(last_reserved_next_block_point, train_id);
                reserved = false;
            }
        }


		// Sideways acceleration is the squared cross product of the first wagon's velocity in two
		// consecutive steps. The threshold is random between min_derail_accel and max_derail_accel
		// less throttle * mid_derail_accel, unless cruise control is driving. With the defaults at
		// full throttle that range is 3e6 to 1.25e8.
		side_accel = Vector3.SqrMagnitude(Vector3.Cross(last_wagon_vel, wagon_vel[0]));
		float accel_calc;
		if (controls.CTRL.cruise_control_is_controlling){
			accel_calc = 0f;
		} else {
			accel_calc = this.engine_force_mult * this.mid_derail_accel;
		}
		// A derailment crashes only the first wagon, keeping a tenth of its velocity and turning
		// gravity on.
		if (Random.Range(min_derail_accel, max_derail_accel - accel_calc) < this.side_accel) {
			wagon[0].velocity *= 0.1f;
			wagon[0].useGravity = true;
			wagon_collided[0] = true;
			train_collided = true;
			wagon_tc[0].collided = true;
			collision_crash(0);
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_derail"], 1, 3f, true);
		}
	}
}
