using UnityEngine;

//The path-following code that the free and the traffic AI trains share (FreeTrain, DummyTrain): the first axis and the wagons
//moved along the points of PathAnalizer (points_passed, cur, increment, axis_pos), the passed points turned round on a reverse,
//the blocks occupied, reserved and freed as the train goes, the crash of the smaller part of a train.
public abstract class AiTrain : MonoBehaviour {

	public int train_id;
	public string sourceName;
	public int start_cur;
	public int start_increment = 1;
	public float between_wagon_distance = 0.4f;

	//wagons
	public int Real_wagon_count;
	[System.NonSerialized]
	public Rigidbody[] wagon;
	[System.NonSerialized]
	public TrainCollisionMain[] wagon_tc;
	[System.NonSerialized]
	public Vector3[] wagon_pos;
	[System.NonSerialized]
	public Vector3[] wagon_pos_2;
	[System.NonSerialized]
	public Vector3[] wagon_dir;
	[System.NonSerialized]
	public bool[] wagon_collided;
	protected float mass;

	//state
	public bool train_collided = false;
	public bool near_main_status = false;
	public bool reversed = false;
	protected int reversed_int = 1;
	public bool repair_train_running = false;

	//speed and forces
	public float speed;
	public float calc_speed;
	public int speed_sign = 1;
	public float timeBrakeBySnow = 0f;
	protected float force_air_resistance;
	protected float force_friction;

	//axis_pos
	public int cur;
	public int increment = 1;
	public Vector3 pos;
	[System.NonSerialized]
	public Vector3 pos_for_reverse;
	protected Vector3 pos_temp;
	Vector3 ret_pos;
	//the length of this train's own points_passed less 2
	protected int own_points_passed_count = 240;
	[System.NonSerialized]
	public int[] points_passed;
	[System.NonSerialized]
	public int[] points_passed_increment;
	[System.NonSerialized]
	public int points_passed_cur;
	[System.NonSerialized]
	public int points_passed_wagon_cur;
	[System.NonSerialized]
	public int sec_point;
	int sec_point_next;

	//blocks
	public int next_block_point;
	protected int last_reserved_next_block_point;
	protected bool reserved = false;
	protected int lastblock = -1;
	protected int lastpoint = -1;

	protected PathAnalizer pathanalizer;
	protected AudioManager audiomanager;
	protected float max_sound_distance;
	protected Vector3[] points;
	protected int[] points_block;
	protected int[] semaphore;
	protected int[] station_border;
	protected int[][] station_type;
	protected int[][] station_number;
	protected int[][] station_path_number;

	protected WaitForSeconds one_sec_delay = new WaitForSeconds(1f);

	protected delegate Vector3 delegate_first_axis();
	protected delegate_first_axis first_axis;

	protected abstract Vector3 first_axis_pos_backward();
	//turn round in place: the head becomes the tail
	protected abstract void reverse_direction();
	public abstract void crash_wagon(int index);

	//the arrays of the path this train runs along
	protected void take_path_arrays(){
		this.points = this.pathanalizer.points;
		this.points_block = this.pathanalizer.points_block;
		this.semaphore = this.pathanalizer.semaphore;
		this.station_border = this.pathanalizer.station_border;
		this.station_type = this.pathanalizer.station_type;
		this.station_number = this.pathanalizer.station_number;
		this.station_path_number = this.pathanalizer.station_path_number;
	}

	//a save made on another numbering of the path's points: the saved points taken over by PathAnalizer.ref_points
	protected void points_to_ref_points(){
		this.cur = pathanalizer.ref_points[this.cur];
		this.start_cur = pathanalizer.ref_points[this.start_cur];
		for (int j = 0; j < this.points_passed.Length; j++) {
			this.points_passed[j] = pathanalizer.ref_points[this.points_passed[j]];
		}
		if (this.lastpoint != -1){
			this.lastpoint = pathanalizer.ref_points[this.lastpoint];
		}
		this.next_block_point = pathanalizer.ref_points[this.next_block_point];
	}

	//backward: cur moved back over the passed points that calc_speed reaches (dist: to the last passed point), the new first axis
	protected Vector3 step_back_over_points(float dist){
		float control_dist = 0f;
		int prev_point = points_passed_cur == 0 ? own_points_passed_count + 1 : points_passed_cur - 1;
		while (dist < calc_speed){
			cur = points_passed[points_passed_cur];
			increment = points_passed_increment[points_passed_cur];
			int temp_point = points_passed_cur > own_points_passed_count ? 0 : points_passed_cur + 1;
			pathanalizer.get_next_point(points_passed[temp_point], -points_passed_increment[temp_point], out points_passed[points_passed_cur], out points_passed_increment[points_passed_cur]);
			points_passed_increment[points_passed_cur] = -points_passed_increment[points_passed_cur];
			points_passed_cur = prev_point;

			prev_point = points_passed_cur == 0 ? own_points_passed_count + 1 : points_passed_cur - 1;
			control_dist = calc_speed - dist;
			dist += Vector3.Magnitude(points[cur] - points[points_passed[points_passed_cur]]);
		}
		// the first axis sits control_dist from points[cur] toward the newest passed point; if
		// dist already reaches calc_speed, the loop never runs and this is points[cur] itself
		return points[cur] - Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * control_dist;
	}

	/// <summary>
	/// the search starts at points_passed_wagon_cur, so axes must be asked for front to back: each
	/// search goes on from where the previous one stopped
	/// </summary>
	protected Vector3 axis_pos_no_occupy(float use_dist, in Vector3 pos){
		sec_point = -1;
		float use_dist_pow2 = use_dist * use_dist;
		int count_points = points_passed_wagon_cur;
		int count_point_num = 0;
		while (Vector3.SqrMagnitude(pos - points[points_passed[count_points]]) < use_dist_pow2){
			count_points = count_points > 0 ? count_points - 1 : own_points_passed_count + 1;
			count_point_num++;
		}
		// sec_point is the first passed point at least use_dist away from pos
		sec_point = count_points;

		if (count_point_num == 0){
			// no passed point is nearer than use_dist, so the axis lies on the straight line
			// toward sec_point, at most use_dist from pos
			ret_pos = pos - Vector3.ClampMagnitude(pos - points[points_passed[sec_point]], use_dist);
			return ret_pos;
		} else {
			sec_point_next = sec_point > own_points_passed_count ? 0 : sec_point + 1;
			float dist_last = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
			float dist_first = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
			// the denominator is never 0, because dist_last >= use_dist > dist_first; with
			// dist_first 1, dist_last 3 and use_dist 2, k is 0.5, the midpoint
			float k = (use_dist - dist_first) / (dist_last - dist_first);
			ret_pos = points[points_passed[sec_point_next]] + k * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);
			points_passed_wagon_cur = sec_point;
			return ret_pos;
		}
	}

	protected Vector3 axis_pos(float use_dist, in Vector3 pos){
		ret_pos = axis_pos_no_occupy(use_dist, pos);
		// the block of the point behind the axis is taken by this train
		pathanalizer.occupy(points_passed[sec_point], train_id);
		return ret_pos;
	}

	/// <summary>
	/// covers the passed points from the newest one back to sec_point, the point behind the last
	/// axis computed
	/// </summary>
	public bool CheckTrainIsInBlock(int test_block){
		if (points_block[points_passed[points_passed_cur]] == test_block){
			return true;
		}
		int count_points = points_passed_cur;
		while (count_points != sec_point) {
			count_points = count_points > 0 ? count_points - 1 : own_points_passed_count + 1;
			if (points_block[points_passed[count_points]] == test_block){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// newest point goes in the last slot, the one points_passed_cur marks; increments are stored
	/// negated, so they point forward again
	/// </summary>
	public void reinit_passed_points(){
		points_passed_cur = own_points_passed_count + 1;
		int temp_p = cur;
		int temp_i = -increment;
		for (int i = this.points_passed.Length - 1; i >= 0; i--) {
			pathanalizer.get_next_point(temp_p, temp_i, out temp_p, out temp_i);
			this.points_passed[i] = temp_p;
			this.points_passed_increment[i] = -temp_i;
		}
	}

	//the passed points turned round: the point of the last axis becomes cur, the points ahead of the first axis the passed ones
	protected void reverse_passed_points(){
		int sec_points = -1;
		int i2 = points_passed_wagon_cur;
		// the old head's point and block become the ones leave_passed_blocks frees once the new
		// last axis leaves them
		lastpoint = this.cur;
		lastblock = points_block[this.cur];

		int tempcur = points_passed[i2];
		int tempincrement = -points_passed_increment[i2];
		int[] temppoints_passed = new int[own_points_passed_count + 2];
		int[] temppoints_passed_increment = new int[own_points_passed_count + 2];

		// this fills temporary arrays because points_passed is still being read; this.cur and
		// this.increment are used as the stepping cursor here and are overwritten after the loop
		for (int i = points_passed.Length - 1; i >= 0; i--){
			if (i2 == points_passed_cur) { sec_points = points_passed_cur; }
			if (sec_points == -1) {
				i2 = i2 > own_points_passed_count ? 0 : i2 + 1;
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
		// the newest passed point is now in the last slot
		points_passed_cur = own_points_passed_count + 1;
	}

	//one wagon turned round: its axes, its model and its collider
	protected void reverseByWagon(int index){
		wagon_tc[index].reversed_int = -wagon_tc[index].reversed_int;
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
		Vector3 reverse_collider = Vector3.zero;
		// this mirrors the collider centre about second_axis / 2: with second_axis 10 and centre.z
		// 2, the shift is 6 and the new centre.z is 8
		reverse_collider.z = 2f * (wagon_tc[index].second_axis * 0.5f - wagon[index].GetComponent<BoxCollider>().center.z);
		wagon[index].GetComponent<BoxCollider>().center += reverse_collider;
		// a collided wagon is moved by its own length and turned round in world space instead
		if (this.wagon_collided[index]) {
			wagon[index].transform.position += wagon[index].transform.forward * wagon_tc[index].second_axis;
			wagon[index].transform.Rotate(0f, 180f, 0f, Space.World);
		}
	}

	//the next block reserved for this train, if nobody holds it
	protected bool reserve_next_block(){
		// if the block is occupied or reserved, nothing is reserved and the call returns false
		if (pathanalizer.checkoccupation_and_reservation(next_block_point, train_id)){
			return false;
		}
		pathanalizer.reserve(next_block_point, train_id);
		// this remembers the reserved point so dereserve frees that same point after
		// next_block_point has moved on
		last_reserved_next_block_point = next_block_point;
		reserved = true;
		return true;
	}

	public void dereserve(){
		// a second call does nothing
		if (reserved){
			pathanalizer.dereserve(last_reserved_next_block_point, train_id);
			reserved = false;
		}
	}

	//the block left behind is freed (forward: the last axis passed its border; backward: the first axis did, the reserve ahead is dropped)
	protected void leave_passed_blocks(){
		if (speed_sign == 1){
			// points with block -1 never become lastblock
			if (lastblock != points_block[points_passed[sec_point]] && points_block[points_passed[sec_point]] != -1) {
				pathanalizer.deoccupy_and_switch(lastpoint, train_id);
				lastpoint = points_passed[sec_point];
				lastblock = points_block[points_passed[sec_point]];
			}
		} else {
			// when running backward the rear enters blocks, so the block behind the train is taken
			// again on every call
			pathanalizer.occupy(points_passed[sec_point], train_id);
			if (lastblock != points_block[cur] && points_block[cur] != -1){
				pathanalizer.deoccupy_and_switch(lastpoint, train_id);
				lastpoint = cur;
				lastblock = points_block[cur];
			}
			dereserve();
		}
	}

	//the wagons from index to the nearer end crash; if the front ones did, the rest turns round and rolls away with the shock
	public void crash_smaller_part(int index){
		// integer half: with 5 wagons, index 2 crashes wagons 2 to 4, and index 1 crashes wagons 0
		// and 1
		if (index >= Real_wagon_count / 2) {
			for (int i = index; i < Real_wagon_count; i++) { crash_wagon(i); }
		} else {
			for (int i = 0; i <= index; i++) { crash_wagon(i); }
			// the speed is read before reverse_direction; only above 1 does the remaining part run
			// backward at that speed
			float shock_sp = speed;
			reverse_direction();
			if (shock_sp > 1f){
				speed_sign = -1;
				first_axis = new delegate_first_axis(this.first_axis_pos_backward);
				speed = shock_sp;
			}
		}
	}
}
