/*
 * Serializable state of one track-damage spot; train_id_Target starts at -1 in a new instance, and
 * every other numeric field starts at zero.
 */
using System;
using UnityEngine;

[System.Serializable] //если убрать структуру будет неправильно работать
public class TrackDamageData
{
    public bool enabled;

    public int point;
    public Vector3 pos;
    public int train_id_Target = -1;
    public float distToSetLimit;
    public float timer;
    public int speedLimit;
    public float sqrSpeedLimit;

   
}
