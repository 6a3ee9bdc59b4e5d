/*
 * Holds per-train configuration: type flags, speed and derailment limits, force and friction
 * coefficients, electricity type, starting fuel, sound names and engine pitch range;
 * electricity_type starts at 1 in a new instance.
 */
using UnityEngine;
using UnityEngine.Serialization;


public class TrainConfigurationData
{
    public bool is_electric;

    public bool is_locomotive;

    public bool allow_connection;

    public float max_speed;
    public float min_derail_accel;
    public float max_derail_accel;

    public float engine_force;
    public float friction_force_at_max_speed;
    public float brake_force;
    public float koef_air_resistance;
    public float koef_friction;

    public byte electricity_type = 1;
    public float fuel_start;

    public string engine_sound;
    public string svistok_sound;
    public string tifon_sound;
    public float enginePitchMin;
    public float enginePitchMax;
}
