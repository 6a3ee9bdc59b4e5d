/*
 * Holds one train's tuning as plain public fields that the constructor fills once. The fields
 * cover physics limits and forces, starting fuel, sound names and engine pitch range, plus a train
 * count and an array of wagon type codes. The constructor derives is_electric from the electricity
 * byte, so the two fields agree when the object is built.
 */
using UnityEngine;
using UnityEngine.UI;
public class TrainConfiguration
{
    public int trainType;
    public bool is_electric;
    public float max_speed;
    public float min_derail_accel;
    public float max_derail_accel;
    public float engine_force;
    public float friction_force_at_max_speed;
    public float brake_force;
    public float koef_air_resistance;
    public float koef_friction;
    public float fuel_start;
    public string engine_sound;
    public string svistok_sound;
    public string tifon_sound;
    public float enginePitchMin;
    public float enginePitchMax;

    /// <summary>
    /// Defaults to 1, but the constructor always overwrites it. Any value above zero makes
    /// is_electric true, so 0 is the only non-electric value.
    /// </summary>
    public byte electricity_type = 1;
    public int[] wagonsType;
    public int numberOfTrains;

    public TrainConfiguration(int _trainType, byte _electricity_type, float _max_speed, float _min_derail_accel, float _max_derail_accel
        ,float _engine_force, float _friction_force_at_max_speed, float _brake_force, float _koef_air_resistance,
        float _koef_friction, float _fuel_start, string _engine_sound, string _svistok_sound, string _tifon_sound,
        float _enginePitchMin, float _enginePitchMax, int _numberOfTrains, int[] _wagonsType)
    {
        trainType = _trainType;
        // Example: passing 2 sets is_electric true and keeps electricity_type at 2, while passing
        // 0 sets it false.
        is_electric = _electricity_type > 0;
        electricity_type = _electricity_type;
        max_speed = _max_speed;
        min_derail_accel = _min_derail_accel;
        max_derail_accel = _max_derail_accel;
        engine_force = _engine_force; 
        friction_force_at_max_speed = _friction_force_at_max_speed;
        brake_force = _brake_force;
        koef_air_resistance = _koef_air_resistance;
        koef_friction = _koef_friction;
        fuel_start = _fuel_start;
        engine_sound = _engine_sound;
        svistok_sound = _svistok_sound;
        tifon_sound = _tifon_sound;
        enginePitchMin = _enginePitchMin;
        enginePitchMax = _enginePitchMax;
        numberOfTrains = _numberOfTrains;
        // The array is stored by reference, so later changes the caller makes to it show through
        // here.
        wagonsType = _wagonsType;
    }
}
