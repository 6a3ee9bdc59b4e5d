/*
 * Bundles the state of one free-running train as public fields under [Serializable], so Unity's
 * serializer can store and restore it. The scalar fields cover identity, speed, lights, collision
 * flags, route position, door state and the running flags of several timed actions. The arrays and
 * lists near the end hold one kind of value per wagon. Nothing in the class links the lengths of
 * those per-wagon collections to each other or to Real_wagon_count, so whoever fills them has to
 * keep them in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable] //если убрать структуру будет неправильно работать
public class FreeTrainData
{
    public bool enabled;
    public int train_id;
    public int Real_wagon_count;
    public int disconnect_index;
    public int index_for_target;
    public bool reversed;

    public float after_collision_speed_multiplier;

    public bool headlight_status;
    public bool insidelight_status;

    public bool[] wagon_collided;
    public bool train_collided;
    public bool last_collided_with_main;

    public float speed;
    public int speed_sign;
    /// <summary>
    /// Field initializers give a new instance the non-zero starting values set here and below (-1,
    /// -1000, -1, -10001 and 1), where every other numeric field starts at zero.
    /// </summary>
    public int seed = -1;
    public int increment;
    public int texture_version = -1000;
    public int bornWagonCount = -1;
    
    public int station_side_cur;
    public int station_number_cur;
    public int station_path_number_cur;
    public int station_type_cur;

    public int cur;

    public int start_cur;
    public int start_increment;
    public float start_speed = -10001;

    public Vector3 pos;
    public Vector3 pos_for_reverse;
    public int[] points_passed;
    public int[] points_passed_increment;
    public int points_passed_cur;
    public int next_block_point;
    public int lastblock;

    public int lastpoint;

    public bool station;

    public float[] first_axis_distance;
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;

    public float G_force_mult = 1;

    
    
    
    //repair train tools
    public bool repair_train_running;
    public int repair_train_state;
    
    
    //hide freerain
    public bool hide_train_running;
    
    
    //functionality repair train tool
    public bool repair_train_functionality_running;
    public bool freetrain_move_to_right_distance_running;
    public float freetrain_move_to_right_distance_anim;
    
    //brake_on_braker
    public bool brake_on_braker_running;
    public float brake_on_braker_anim;
    public float braker_speed_limit;

    //Wagons lists
    public bool[] trainIsControlling;
    public bool[] trainIsBase;
    public int[] ft_train_id;
    public byte[] collision_type;
    public bool[] wagonGameObjectActive;
    public Vector3[] wagonRBPosition;
    public Quaternion[] wagonRBRotation;
    public Vector3[] wagonRBVelocity;
    public Vector3[] wagonRBAngularVelocity;
    public int[] wagon_id;
    public int[] wagon_train_id_current;
    public bool[] wagon_is_mt_train;
    public byte[] userType;
    public float[] cargoLoaded;
    public bool[] need_to_station;
    public bool[] has_broken_wheels;
    public int[] wagon_reversed_int;
    
    /// <summary>
    /// These per-wagon values are kept in List&lt;T&gt; rather than arrays, and JsonUtility
    /// serializes lists of primitive types the same way it does arrays.
    /// </summary>
    public List<float> wagon_door_anim;
    public List<byte> wagon_repair_type;
    public List<float> wagon_animationTime_1;
    public List<float> wagon_animationTime_2;
    public List<float> wagon_repair_mode;
    public List<float> wagon_repair_mode_sign;
    
}
