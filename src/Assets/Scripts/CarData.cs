/*
 * Holds the saved state of one car as plain public fields under [Serializable], so Unity's
 * serializer, such as JsonUtility, can write and read it: identity and start values, movement,
 * position along the route, light flags, running flags and physics state.
 */
using System;
using UnityEngine;

[System.Serializable]
public class CarData
{
    public string sourceName;
    public bool enabled;
    public int car_id;
    public int seed;
    public int start_cur;
    public int start_increment;

    public bool car_collided;
    public float speed;
    public int speed_sign;
    public float crash_brake_force;
    
    public int cur;
    
    public int increment;
    public Vector3 pos;
    public int[] points_passed;
    public int points_passed_cur;

    public int next_block_point;
    public bool curoccupation;
    
    //lighting
    public bool headlight_status;
    public bool insidelight_status;
    
    
    public bool collider_ahead;
    public bool carCollision_collided;

    public bool hide_car_running;
    public bool unhide_car_running;

    public bool carGameObjectActive;
    public bool carParentObjectActive;
    /// <summary>
    /// The Rigidbody-style state keeps position and velocities as Vector3 and rotation as a
    /// Quaternion, which Unity serializes field by field.
    /// </summary>
    public Vector3 carRBPosition;
    public Quaternion carRBRotation;
    public Vector3 carRBVelocity;
    public Vector3 carRBAngularVelocity;
}
