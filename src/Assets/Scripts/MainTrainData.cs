/*
 * Collects the saved state of the main train as public fields under [Serializable], so Unity's
 * serializer can write and restore it. The scalar fields cover train-wide state: identity, mode
 * flags and animation values, fuel, lights, route position, block reservation, speed, shock and
 * door state, and the running flags of several timed actions. The arrays and lists near the end
 * hold one value per wagon. Nothing in the class ties their lengths to each other or to
 * Real_wagon_count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable] //если убрать структуру будет неправильно работать
public class MainTrainData
{
    public bool enabled;
    public int train_id;
    
    public bool train_disabled;

    public bool contains_repair_wagon;

    public float repair_mode;

    public bool train_need_to_station;

    public bool contains_snowplow_wagon;

    public bool contains_broken_wheels_wagon;

    public float snowplow_mode;

    public bool raildirtcleanStatus;
    
    //Number of wagons
    public int Real_wagon_count;
    
    //Section
    public int disconnect_index;
    public int index_for_target;
    
    //fuel
    public float fuel;

    //freetrain
    public int freetrain_start_index;
    public float freetrain_distance;
    public float freetrain_distance_to_set;

    //connect
    public bool connect_status;

    //lighting
    public bool headlight_status;
    public bool insidelight_status;

    /// <summary>
    /// Field initializers start resource and reloadAnim at 1 and speed_limit_in_block_cur at -1 in
    /// a new instance, where every other numeric field starts at zero.
    /// </summary>
    public float resource = 1;
    
    public bool all_power_status;
   
    //Positioning
    public Vector3 pos;
    public Vector3 pos_for_reverse;
    public bool reversed;

    public int reversed_int;

    //Wagon collision detection flags
    public bool[] wagon_collided;
    public bool train_collided;

    //speed
    public float speed;
    public int speed_sign;
    
    public float engine_force_cur;
    public float crash_brake_force;
    public int increment;
    public int station_side_cur;
    public int station_number_cur;
    public int station_path_number_cur;
    public int station_type_cur;
    public int station_number_last;
    public int cur;
    public int start_cur;
    public int[] start_points;
    public int start_increment;
    
    public int[] points_passed;
    public int[] points_passed_increment;
    public int points_passed_cur;
    
    public int lastblock;
    public int lastpoint;
    
    public int block_point_to_check;
    public int block_point_to_check_increment;
    public bool reserved;
    public int last_reserved_next_block_point;
    public int next_block_point;
    
    
    public int speed_limit_in_block_cur = -1;

    //Train shock
    public bool shock_coroutine_running;
    public int shock_type;
    public int shock_type_last;
    public float shock_time;
    public float shock_speed_time;


    //doors
    public float reloadAnim = 1;

    public bool allow_door_open;
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    
    //strela
    public float strelaAnim;

    public bool freetrain_move_to_right_distance_running;

    public bool turn_repair_mode_coroutine_running;
    public bool turn_repair_mode_is_going_to_be_on;

    public bool repair_train_functionality_running;

    //snowplow train tools
    public bool turn_snowplow_mode_coroutine_running;
    public float turn_snowplow_mode_coroutine_Plug;
    public float turn_snowplow_mode_coroutine_PlugNiz;

    public int turn_snowplow_mode_coroutine_status;
    //Wagons lists
    public bool[] trainIsControlling;
    public bool[] trainIsBase;
    public int[] ft_train_id;
    public byte[] collision_type;
    public bool[] wagonGameObjectActive;
    /// <summary>
    /// This is the physics state of each wagon: positions and velocities are Vector3 and rotations
    /// are Quaternion, types that Unity serializes field by field.
    /// </summary>
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;
    public int[] wagon_id;
    public int[] wagon_train_id_current;
    public bool[] wagon_is_mt_train;
    public byte[] userType;
    public bool[] need_to_station;
    public bool[] has_broken_wheels;
    public int[] wagon_reversed_int;
    
    /// <summary>
    /// JsonUtility serializes List&lt;float&gt; and List&lt;byte&gt; the same way as the arrays
    /// above.
    /// </summary>
    public List<float> wagon_door_anim;
    public List<byte> wagon_repair_type;
    public List<float> wagon_animationTime_1;
    public List<float> wagon_animationTime_2;
    public List<float> wagon_repair_mode;
    public List<float> wagon_repair_mode_sign;
    public List<float> wagon_snowplow_mode;
    public List<float> wagon_snowplow_animation;
}
