/*
 * Scripted tutorial hints for missions 6 to 17, written as coroutines on the partial controls
 * behaviour. Most of them follow the same pattern. They poll shared game state at fixed intervals:
 * currentTarget, train position, speed and direction, crane mode, wagon counts and the signal
 * sprite. As each stage is reached they post a localized message through ScreenMessages.SM,
 * sometimes highlighting a button or a path. Several start horn_help and mission_auto_help by name
 * and stop or restart the latter around scripted events. One-time setup such as fuel, speed caps
 * or a time limit runs only while first_play is set, and the flag is cleared as soon as that setup
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



//===========================================================================================
public partial class controls : MonoBehaviour, IDataPersistence
{
	//===========================================================================================
	private IEnumerator mission_6_help()
	{
		// The flag is cleared before tuning, so a replay keeps the scene values. Difficulty 0
		// lowers both speed caps of the named dummy train by 8 and difficulty 1 lowers them by 4.
		// Any other difficulty leaves them unchanged.
		if (first_play)
		{
			first_play = false;
			switch (difficulty)
			{
				case 0:
					// The object is looked up again by name on every access. It must exist in the
					// scene, or GetComponent is called on the null that GameObject.Find returns.
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur - 8f;
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max - 8f;
					break;
				case 1:
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max_cur - 4f;
					GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max = GameObject.Find("D_r200_v4_s2_crazy").GetComponent<DummyTrain>().speed_max - 4f;
					break;
			}
		}
		StartCoroutine("horn_help");
		// One WaitForSeconds instance is cached and reused for every 0.1 s poll, so no new one is
		// allocated per iteration.
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		Vector3 pos = new Vector3(1958,0,-1543);

		// Two poll periods elapse before the first hint, so it appears about 0.2 s after the
		// coroutine starts.
		yield return check_period;
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_goforward"], 0, 3, true);

		yield return new WaitForSeconds(7);

		// The distance is compared squared to avoid a square root. 120000 corresponds to a radius
		// of about 346 units around the fixed point.
		while (Vector3.SqrMagnitude(train.averagePos - pos) > 120000f)
			yield return check_period;
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_turnrightbridge"], 0, 3, true);

		yield return new WaitForSeconds(4);

		// This is the last hint; the coroutine ends here, with no further checks on the stop.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_trystop"], 0, 5, true);		
	}
	//===========================================================================================
	private IEnumerator mission_7_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return new WaitForSeconds(1);
		
		// The 1 s wait lets the mission settle before the coupling hint. The 5 s after it keeps
		// the next message from replacing it too early.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connectwagonsnexttrack"], 0, 5, true);

		yield return new WaitForSeconds(5);

		while (currentTarget < 1) yield return check_period;

		// The reverse hint appears only if the train is reversed at this moment. The loop then
		// blocks until the player clears reversal.
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed) yield return check_period;
		}




		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0, 4, true);

		yield return new WaitForSeconds(15);

		// After the map hint and 15 s, polling ends when the arrow target is within 0.5 or when
		// any target wagon is no longer connected. A dropped wagon skips ahead to the stop hint
		// instead of waiting for arrival.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5, true);
		yield return new WaitForSeconds(15);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

		while (currentTarget < 2) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		yield return new WaitForSeconds(4);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

		while (currentTarget < 3) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		yield return new WaitForSeconds(4);
		while (signal_arrow_on_screen.target_dist > 0.7f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_farrighttrack"], 0, 4, true);
		while (signal_arrow_on_screen.target_dist > 0.4f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

		while (currentTarget < 4) yield return check_period;
		// From here each hint waits only on the next value of currentTarget, which the code here
		// only reads.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"], 0, 4, true);

		while (currentTarget < 5) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_lefttrack"], 0, 5, true);
		yield return new WaitForSeconds(4);

		while (currentTarget < 6) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicktrain"], 0, 5, true);

		while (currentTarget < 7) yield return check_period;
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed) yield return check_period;
		}
		// Before the coupling hint, the reverse check is repeated at targets 7 and 8, because the
		// player may have flipped direction while shunting.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_occupypathnearwagonsandcouple"], 0, 6, true);

		while (currentTarget < 8) yield return check_period;
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed) yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		// Fifteen seconds pass before the map hint so the previous message can be read. The
		// arrival check then starts straight away.
		yield return new WaitForSeconds(15);


		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5, true);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

		while (currentTarget < 9) yield return check_period;
		// Unlike the earlier legs, there is no 4 s pause before polling the arrow distance here.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closeandgotonext"], 0, 4, true);
		while (signal_arrow_on_screen.target_dist > 0.5f && all_target_wagons_are_connected) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopandopen"], 0, 3, true);

	}
	//===========================================================================================
	private IEnumerator mission_8_help()
	{
		yield return new WaitForSeconds(1);
		// Mission 8 shows a single hint after one second and does nothing else.
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_findplacetohighspeed"], 0, 4, true);
	}
	//===========================================================================================
	private IEnumerator mission_9_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return check_period;
		yield return check_period;
		// After a 0.2 s delay, both helpers are started by string name. Because of that, a later
		// StopCoroutine with the same name can stop them.
		StartCoroutine("horn_help");
		StartCoroutine("mission_auto_help");
	}
	//===========================================================================================
	private IEnumerator mission_10_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return check_period;
		yield return check_period;
		StartCoroutine("mission_auto_help");

		while (currentTarget < 1) yield return null;

		// The target-1 wait polls every frame (yield null), so this check runs in the frame the
		// target changes.
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			while (train.reversed) yield return check_period;
		}			

		yield return fuel_check_delay;
		// The path highlight to a fixed station id starts only after fuel_check_delay, a wait
		// defined elsewhere in the class.
		pathanalizer.highlight_path_to_station(22144, 1, -1, Vector3.zero, new int[0]);
	}
	//===========================================================================================
	private IEnumerator mission_11_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return check_period;
		yield return check_period;
		StartCoroutine("mission_auto_help");
	}
	//===========================================================================================
	private IEnumerator mission_12_help()
	{
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		// This assigns the shared dummytrain field, which the rest of this coroutine reads. The
		// named object must be present.
		dummytrain = GameObject.Find("D_dr1_v6_s2").GetComponent<DummyTrain>();
		yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5, true);

		yield return check_period;
		// The first wagon is given a velocity of magnitude 60, pointing from wagon_pos[0] toward
		// wagon_pos_2[0]. Normalize yields a unit vector; if the two points coincide it yields
		// zero and the wagon gets no push.
		dummytrain.wagon[0].velocity = Vector3.Normalize(dummytrain.wagon_pos_2[0] - dummytrain.wagon_pos[0]) * 60;

		yield return new WaitForSeconds(5);
		// The dummy train is dereserved 5 s after the push.
		dummytrain.dereserve();

		while (currentTarget < 1) yield return check_period;

		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			StartCoroutine(Highlight_Button("reverse"));
			while (train.reversed) yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotoaccident"], 0, 4, true);
		// The proximity check uses an unsquared Distance, so 300 here is an actual distance in
		// world units.
		yield return new WaitForSeconds(15);

		while (Vector3.Distance(dummytrain.wagon_pos[0], train.wagon_pos[0]) > 300)  yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopnearaccident"], 0, 4, true);

		while (train.speed > 0.1f)  yield return check_period;

		// The loop repeats until the train has stopped and at least one dummy wagon is visible on
		// screen. Each wagon checked costs one frame, so with 4 wagons a pass can take up to 4
		// frames plus the 0.1 s period. While the train is moving, it only waits.
		bool position_is_good = false;

		while (!position_is_good)
		{
			if (train.speed < 0.1f)
			{
				for (int i = 0; i < dummytrain.Real_wagon_count; i++)
				{
					if (is_position_on_screen(dummytrain.wagon_pos[i]))
					{
						position_is_good = true;
						break;
					}
					yield return null;
				}
			}
			yield return check_period;				
		}

		string button_message = "";
		// The key name is appended to the hint. The assignment on the line above is overwritten
		// immediately.
		button_message = " (" + LocalDictionary.dictionary["message_press"] + " «W»)";
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatecrane"] + button_message, 0, 4, true);
		StartCoroutine(Highlight_Button("crane"));
		while (repair_mode <= 0.999f)  yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickanywagon"], 0, 5, true);

		while (dummytrain.wagon_tc[0].collided) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_recoveryend"], 0, 3, true);
		yield return new WaitForSeconds(3);

		button_message = " (" + LocalDictionary.dictionary["message_press"] + " «W»)";
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatecrane"] + button_message, 0, 4, true);
		StartCoroutine(Highlight_Button("crane"));
		while (repair_mode > 0.001f) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5, true);

		while (currentTarget < 3) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movetorepair"], 0, 4, true);
		yield return new WaitForSeconds(5);

		button_message = " (" + LocalDictionary.dictionary["message_press"] + " «B»)";
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"] + button_message, 0, 5, true);

		// All three must hold at once: stopped below 0.1, on a station, and near the station and
		// path of targets[currentTarget]. The check reads currentTarget each poll, so it follows
		// the current target.
		while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station()
						|| !pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path)) yield return check_period;

		button_message = " (" + LocalDictionary.dictionary["message_press"] + " «Q»)";
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagons"] + button_message, 0, 3, true);

		while (currentTarget < 4) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"], 0, 5, true);

		while (currentTarget < 5) yield return check_period;
		// The final message is shown only if the dummy train has been disabled by the time target
		// 5 is reached.
		if (dummytrain.enabled == false) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitcrashedtrainrepaired"], 0, 5, true);
	}
	//===========================================================================================
	private IEnumerator mission_13_help()
	{
		StartCoroutine("mission_auto_help");

		// yield break makes this an iterator that ends after starting the helper in the same
		// frame.
		yield break;
	}
	//===========================================================================================
	private IEnumerator mission_14_help()
	{		
		// This sets the class-wide decouple limit to 14 for this mission. Nothing here restores
		// it.
		decouple_speed_limit = 14.0f;		
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);
		int wagon_count = 0;

		yield return check_period;
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5, true);

		while (currentTarget < 1) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 5, true);

		while (currentTarget < 2) yield return check_period;
		
		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			
			StartCoroutine(Highlight_Button("reverse"));
			while (train.reversed) yield return check_period;
		}

		// This snapshot is taken after coupling and reversal, and every detach check below counts
		// down from it.
		wagon_count = train.Real_wagon_count;
		
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosorting"], 0, 5, true);
		yield return new WaitForSeconds(3.1f);
		
		// The path highlight runs from the train's current point to the braker's target point. A
		// one-element int array is passed as the last argument.
		pathanalizer.highlight_path_to_station(train.cur, 1, braker.BR.point_for_target, train.pos, new int[] { 13873 });
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 20000f) yield return check_period;
		
		pathanalizer.highlight_target_path_hide();
		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5, true);
		bool message_reverse_showed = false;

		// Arrival means within 6 units (36 squared) and speed at most 0.01. While the train is
		// stopped with its reverse-end position inside that radius, the reverse hint is shown once
		// and then latched.
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f)
		{
			if (message_reverse_showed == false && Vector3.SqrMagnitude(train.pos_for_reverse - braker.BR.pos_for_target) < 36 && train.speed < 0.01f)
			{
				ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 5, true);
				
				StartCoroutine(Highlight_Button("reverse"));
				message_reverse_showed = true;
			}
			yield return check_period;
		}		

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickfirstwagon"], 0, 4, true);
		yield return new WaitForSeconds(4.1f);
		while (train.disconnect_index > 1) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3, true);

		StartCoroutine(Highlight_Button("disconnect"));
		while (train.Real_wagon_count == wagon_count)	yield return check_period;

		yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5, true);
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
		// A red sprite on cur_image is treated as a stop signal; the decouple hint waits until it
		// changes.
		if (cur_image.sprite == red_sprite)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5, true);
			while (cur_image.sprite == red_sprite) yield return check_period;
		}

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3, true);
		while (train.Real_wagon_count >= wagon_count - 1) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5, true);
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
		if (cur_image.sprite == red_sprite)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5, true);			
			while (cur_image.sprite == red_sprite) yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3, true);
		while (train.Real_wagon_count >= wagon_count - 2) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5, true);
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
		if (cur_image.sprite == red_sprite)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5, true);			
			while (cur_image.sprite == red_sprite) yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3, true);
		while (train.Real_wagon_count >= wagon_count - 3) yield return check_period;

		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5, true);
		while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 36 || train.speed > 0.01f) yield return check_period;
		if (cur_image.sprite == red_sprite)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitallowsignal"], 0, 5, true);			
			while (cur_image.sprite == red_sprite) yield return check_period;
		}
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3, true);
		while (train.Real_wagon_count >= wagon_count - 4) yield return check_period;
		yield return check_period;

		// This loop never ends on its own. It runs until the coroutine is stopped or its behaviour
		// is disabled or destroyed. Each cycle waits for an approach within about 14 units (200
		// squared), then for uncoupling. It next waits for currentTarget to fall to 1 or below and
		// climb back to 2 before asking for another sort.
		while (true)
		{
			while (Vector3.SqrMagnitude(train.pos - braker.BR.pos_for_target) > 200) yield return check_period;
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repeatonebyone"], 0, 5, true);

			while (train.connect_status) yield return check_period;
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitsortend"], 0, 5, true);

			while (currentTarget > 1) yield return check_period;
			while (currentTarget < 2) yield return check_period;
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosorting"], 0, 5, true);

			yield return check_period;
		}
	}
	//===========================================================================================
	private IEnumerator mission_15_help()
	{
		if (first_play)
		{
			first_play = false;
			// Both starting and current fuel are set to 900 on the first play only.
			train.fuel_start = 900;
			train.fuel = 900;
		}
		StartCoroutine("horn_help");
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return time_check_delay;
		// The arrow sits at turntable target point 15. Its look-at point is moved 5% of the way
		// toward the next track point, so it points along the track from there.
		Vector3 pos = pathanalizer.points[rotation_switch.RS.target_points[15]];
		Vector3 posLookAt = pathanalizer.points[pathanalizer.get_next_point(rotation_switch.RS.target_points[15],1)];
		posLookAt = Vector3.Lerp(pos, posLookAt, 0.05f);
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopatplatform"], 0, 5, true);
		yield return null;
		// Switch points 0 and 3 and the switch transform mark the stop area. The wait below ends
		// only when both the train's current point and its tracked wagon point are on the switch
		// and speed is at most 0.01.
		StartCoroutine(pathanalizer.ShowStopPosition(rotation_switch.RS.rotation_switch_points[0], rotation_switch.RS.rotation_switch_points[3], 1f, rotation_switch.RS.transform));
		while (!rotation_switch.RS.check_point_on_switch(train.cur) || !rotation_switch.RS.check_point_on_switch(train.points_passed[train.points_passed_wagon_cur]) || train.speed > 0.01f) yield return check_period;
		// The call without arguments comes only after the train is in place on the turntable.
		StartCoroutine(pathanalizer.ShowStopPosition());
		yield return null;
		string buttonMessage = "";
		buttonMessage = " (" + LocalDictionary.dictionary["message_press"] + " «" + LocalDictionary.dictionary["message_rightarrow"] + "»)";
		StartCoroutine(pathanalizer.SetArrowToShowdirection(pos, posLookAt, 1f));
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_rotateplatform"] + buttonMessage, 0, 5, true);
		StartCoroutine(Highlight_Button("switch_rotation_switch"));
		while (rotation_switch.RS.cur_connection != 1 && rotation_switch.RS.cur_connection != 15) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_rotateplatform"] + " " + LocalDictionary.dictionary["message_onemore"] + buttonMessage, 0, 5, true);
		StartCoroutine(Highlight_Button("switch_rotation_switch"));
		while (rotation_switch.RS.cur_connection != 15) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetwagons"], 0, 4, true);
		yield return new WaitForSeconds(1);
		// The arrow routine is called again at the same position, this time with 0 as its last
		// argument.
		StartCoroutine(pathanalizer.SetArrowToShowdirection(pos, posLookAt, 0));
		while (signal_arrow_on_screen.target_dist > 0.1f) yield return check_period;
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagons"], 0, 4, true);
		while (!train.connect_status) yield return check_period;

		if (train.reversed)
		{
			ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4, true);
			
			StartCoroutine(Highlight_Button("reverse"));
			while (train.reversed) yield return check_period;
		}
		// The generic helper takes over only after coupling and forward direction are confirmed.
		StartCoroutine("mission_auto_help");
	}
	//===========================================================================================
	private IEnumerator mission_16_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return check_period;
		if (first_play)
		{
			first_play = false;
			// On the first play, both named locomotives get 1400 fuel.
			GameObject.Find("M_2te121_v2 (0)").GetComponent<MainTrain>().fuel_start = 1400;
			GameObject.Find("M_2te121_v2 (0)").GetComponent<MainTrain>().fuel = 1400;
			GameObject.Find("M_2te121_v2 (1)").GetComponent<MainTrain>().fuel_start = 1400;
			GameObject.Find("M_2te121_v2 (1)").GetComponent<MainTrain>().fuel = 1400;
			// The default limit is 1380 s. Difficulty 0 raises it to 1680 and difficulty 1 to
			// 1560; other values keep 1380.
			missionTimelimit = 1380f;
			switch (difficulty)
			{
				case 0:
					missionTimelimit = 1680;
					break;
				case 1:
					missionTimelimit = 1560;
					break;
			}
		}
		txt_timelimit_name.gameObject.SetActive(true);
		txt_timelimit.gameObject.SetActive(true);
		txt_timelimit_name.text = LocalDictionary.dictionary["limit"];
		// The limit is shown as mm:ss, for example 1560 gives 26:00 and 1380 gives 23:00.
		txt_timelimit.text = (Mathf.Floor(missionTimelimit / 60)).ToString("00") + ":" + (Mathf.Floor(missionTimelimit % 60)).ToString("00");
		yield return  speed_check_delay;
		StartCoroutine("mission_auto_help");
		// The time check is started by name, alongside the generic helper.
		StartCoroutine("Check_Mission_Time_Limit_Pereodicaly");
		yield return time_check_delay;
		StartCoroutine("horn_help");
		
		while (currentTarget < 6) yield return time_check_delay;
		while (currentTarget < 8) yield return null;
		// This stop only works because mission_auto_help was started with its string name. It
		// keeps the helper from issuing hints during the all-power step.
		StopCoroutine("mission_auto_help");
		yield return null;
		string button_message = " (" + LocalDictionary.dictionary["message_press"] + " «3»)";
		ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activateallpower"] + button_message, 0, 4, true);		
		while (train.all_power_status == false) yield return check_period;
		yield return time_check_delay;

		// Reverse targets, if path of arriving station to target is shorter than the parking station
		int start = 9;
		int end = 11;
		// The argument 4 selects the station comparison. Depending on the result, the marker
		// string is expected on target 9 or target 11 before targets 9 to 11 are reversed, so a
		// reversal happens only when the marker sits on that end.
		if (pathanalizer.IsTargetStartIsCloserToStationStart(4))
		{
			if (targets[start].targetString == "Last|43|57")
			{
				// After reversal, each index is reprocessed, one per frame. Only this branch also
				// calls the reversed-wagon fill.
				ReverseTargets(start, end);
				yield return null;
				for (int i = start; i <= end; i++)
				{
					processTarget(i);
					Set_Wagons_tc_full_For_Reversed(i);
					yield return null;
				}
			}
		}
		else
		{
			if (targets[end].targetString == "Last|43|57")
			{
				ReverseTargets(start, end);
				yield return null;
				for (int i = start; i <= end; i++)
				{
					processTarget(i);
					yield return null;
				}
			}
		}		

		// The helper is restarted so it picks up the possibly reordered targets.
		StartCoroutine("mission_auto_help");
	}
	//===========================================================================================
	private IEnumerator mission_17_help()
	{
		WaitForSeconds check_period = new WaitForSeconds(0.1f);

		yield return check_period;
		if (first_play)
		{
			first_play = false;
			// Both named locomotives get 1000 fuel, on the first play only.
			GameObject.Find("M_tep70_v1 (0)").GetComponent<MainTrain>().fuel_start = 1000;
			GameObject.Find("M_tep70_v1 (0)").GetComponent<MainTrain>().fuel = 1000;
			GameObject.Find("M_tep70_v1 (1)").GetComponent<MainTrain>().fuel_start = 1000;
			GameObject.Find("M_tep70_v1 (1)").GetComponent<MainTrain>().fuel = 1000;
		}
		StartCoroutine("horn_help");
		StartCoroutine("mission_auto_help");
		while (currentTarget < 10) yield return delay_5sec;
		Vector3 breakdownPos1 = new Vector3(-7260, 0, -1669);
		Vector3 breakdownPos2 = new Vector3(-5519, 0, -2111);
		float dist = Mathf.Infinity;
		// The loop ends when the train is within 60 units (3600 squared) of either fixed point.
		// Mathf.Infinity makes sure it runs at least once.
		while (dist > 3600)
		{
			dist = Vector3.SqrMagnitude(train.pos - breakdownPos1);
			dist = Mathf.Min(dist, Vector3.SqrMagnitude(train.pos - breakdownPos2));
			yield return check_period;
		}
		// The helper is stopped before the scripted breakdown, then the train is broken down and
		// must come to a halt.
		StopCoroutine("mission_auto_help");
		train.BrakedownTrain();
		while (train.speed > 0.01f) yield return check_period;
		// This is the only write to currentTarget here; it advances past the breakdown stage
		// before the helper restarts.
		currentTarget++;
		if (minimap_follow_train_status) minimap_follow_train();

		StartCoroutine("mission_auto_help");
		yield return delay;
		// After the shared delay, the switch to another train is prepared.
		PrepareTrainSwitchTarget();
	}
}
