/*
 * Serializable record holding a type, a target number and a fade time, set by the constructor.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Targets_Queue
{
	public int type;
	public int target_number;
	public float fade_time;
	public Targets_Queue( int Type, int Target_Number, float Fade_Time )
	{
		type = Type;
		target_number = Target_Number;
		fade_time = Fade_Time;
	}
};
