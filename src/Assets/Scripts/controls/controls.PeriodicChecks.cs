/*
 * Coroutines and helpers that track mission objectives over time. Each loop polls the train, the
 * targets array and timer on shared waits (delay, speed_check_delay, delay_5sec,
 * time_check_delay). When a target's condition holds, a loop adds to score_add, stores timer in
 * completeTime, advances currentTarget and starts the handler or display that matches the next
 * target's type code. Handlers chain: Check_Target_Pereodicaly can start
 * Check_Target_Pereodicaly_Simple or Check_Target_Pereodicaly_Train_Switch, and those can start
 * Check_Target_Pereodicaly again. Flags such as check_target_pereodicaly_running and
 * penaltyForSpeeding_running let some start sites skip launching a second copy. Failures end in
 * mission_fail_window and finished missions in mission_complete_window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
	/// <summary>
	/// Polls once per delay until train.name equals the name of the current target's gameobject,
	/// then scores the objective and dispatches on the next target's type. The type checks below
	/// are separate ifs, not else-ifs, but each tests the same unchanged type, so at most one of
	/// them runs.
	/// </summary>
	private IEnumerator Check_Target_Pereodicaly_Train_Switch()
	{
		yield return delay;

		while (train.name != targets[currentTarget].gameobject.name)
		{
			yield return delay;
		}

		score_add += score_free_train_transportation;
		audiomanager.Play_UI_Sound(audiomanager.objective_complete);

		// On the last target the coroutine ends after the sound, without writing completeTime or
		// advancing currentTarget.
		if (currentTarget >= targets.Length - 1)
		{
			yield break;
		}

		targets[currentTarget].completeTime = timer;
		currentTarget++;

		// Type 2 is handled only outside free hunt mode: it aims at the free train and starts the
		// accident watcher by its string name.
		if (targets[currentTarget].type == 2 && !free_hunt_mode)
		{
			set_target_to_freetrain();
			pathanalizer.displaytarget_by_num_queue(2, currentTarget);
			StartCoroutine("Check_Target_Pereodicaly_For_Accident");
		}

		// Type 1 needs every target wagon coupled. If they are not, the player is sent to the free
		// train (display kind 2) instead of the delivery target.
		if (targets[currentTarget].type == 1)
		{
			if (check_all_target_wagons_are_connected())
			{
				pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);

				// The running flag keeps a second delivery loop from starting while one is still
				// polling.
				if (!check_target_pereodicaly_running)
				{
					StartCoroutine("Check_Target_Pereodicaly");
				}

				signal_arrow_on_screen.Set_Train_to_Display(null);
			}
			else
			{
				set_target_to_freetrain();
				pathanalizer.displaytarget_by_num_queue(2, currentTarget);
			}
		}

		// A type 0 target with null wagons_tc is skipped entirely here.
		if (targets[currentTarget].type == 0 && targets[currentTarget].wagons_tc != null)
		{
			if (check_all_target_wagons_are_connected())
			{
				// A path of -1 means there is no station path to reserve, so the reservation loop
				// is not started.
				if (targets[currentTarget].path != -1)
				{
					StartCoroutine(Check_Reservation_For_Passenger_Tasks_Pereodicaly());
				}

				signal_arrow_on_screen.Set_Train_to_Display(null);
				pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
			}
			else
			{
				set_target_to_freetrain();
				pathanalizer.displaytarget_by_num_queue(2, currentTarget);
			}
		}

		if (targets[currentTarget].type == 5)
		{
			signal_arrow_on_screen.Set_Train_to_Display(null);
			StartCoroutine(Check_Target_Pereodicaly_Simple());
			// Type 5 is shown with display kind 1, not its own type number.
			pathanalizer.displaytarget_by_num_queue(1, currentTarget);
		}

		if (targets[currentTarget].type == 8)
		{
			signal_arrow_on_screen.Set_Train_to_Display(null);
			pathanalizer.displaytarget_by_num_queue(2, currentTarget);
			// Requires at least one entry in wagons_tc, because element 0 is read.
			signal_arrow_on_screen.Set_Wagon_to_Display(targets[currentTarget].wagons_tc[0].gameObject);
		}
	}

	/// <summary>
	/// Enforces passenger timetable windows in two phases. The arrive phase waits for a stop with
	/// open doors at the right station before timeLimit2 + timeLimit_fluctuation. The departure
	/// phase then requires leaving between timeLimit - fluctuation and timeLimit + fluctuation. The
	/// message ints hold the target index whose message was already shown, so each message appears
	/// once per stop.
	/// </summary>
	private IEnumerator Check_Passenger_Task_Time_Pereodicaly()
	{
		bool arrive = true;
		targetForCheck = 0;
		int arriveMessage = -1;
		int arriveMessage2 = -1;
		// Departure markers start at -10 and arrive markers at -1, so the check arriveMessage !=
		// departureMessage is true on the first stop. After a departure, both hold the old index,
		// which suppresses a repeated "go to target station" message.
		int departureMessage = -10;
		int departureMessage2 = -10;

		// Uses the first type 0 target. If there is none, targetForCheck stays 0.
		for (int i = 0; i < targets.Length; i++)
		{
			if (targets[i].type == 0)
			{
				targetForCheck = i;
				break;
			}
		}

		float timeArrive = targets[targetForCheck].timeLimit2;
		float timeDeparture = targets[targetForCheck].timeLimit;
		float timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
		txt_timelimit_name.gameObject.SetActive(true);
		txt_timelimit.gameObject.SetActive(true);
		txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];
		// Shows the time as mm:ss. For example, 125 seconds gives "02" and "05", so "02:05".
		txt_timelimit.text = Mathf.Floor(timeArrive / 60f).ToString("00") + ":" + Mathf.Floor(timeArrive % 60f).ToString("00");

		// If the train already stands at the right station with doors closed, the arrival reminder
		// is marked as shown so it is not queued on the first pass.
		if (!train.doors_status && pathanalizer.check_train_is_on_station(-1f) && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))
		{
			arriveMessage = targetForCheck;
		}

		yield return delay;
		
		while (true)
		{
			if (arrive)
			{
				if (arriveMessage < targetForCheck && currentTarget == targetForCheck)
				{
					if (arriveMessage != departureMessage && train.speed < 0.01f)
					{
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]);
					}

					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_arrive"] + " - " + Mathf.Floor(timeArrive / 60f).ToString("00") + ":" + Mathf.Floor(timeArrive % 60f).ToString("00"));
					arriveMessage = targetForCheck;
				}

				// Prompts to open the doors only once, when stopped at the correct station with
				// doors still shut.
				if (arriveMessage2 < targetForCheck && currentTarget == targetForCheck && targets[currentTarget].type == 0 && train.speed < 0.1f && !train.doors_status && pathanalizer.check_train_is_on_station(-1f) && pathanalizer.check_train_is_near_right_station(targets[currentTarget].station, targets[currentTarget].path))
				{
					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_opendoor"]);
					arriveMessage2 = targetForCheck;
				}

				// The arrival counts only before timeArrive + timeFluctuation, and once that time
				// passes the mission fails. For example, with timeLimit2 at 200 and a fluctuation
				// of 10, the doors must be open at the station while the timer is below 210.
				if (timer < timeArrive + timeFluctuation)
				{
					if (train.speed < 0.1f && pathanalizer.check_train_is_on_station(-1f) && pathanalizer.check_train_is_near_right_station(targets[targetForCheck].station, targets[targetForCheck].path) && train.doors_status)
					{
						// On the last target a successful arrival ends the coroutine. Otherwise it
						// switches to the departure phase, and the departure time is shown only
						// when the next target has a positive timeLimit.
						if (targetForCheck < targets.Length - 1)
						{
							arrive = false;

							if (targets[targetForCheck + 1].timeLimit > 0f)
							{
								txt_timelimit_name.text = LocalDictionary.dictionary["departure"];
								txt_timelimit.text = Mathf.Floor(timeDeparture / 60f).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60f).ToString("00");
							}
						}
						else
						{
							yield break;
						}
					}
				}
				else
				{
					mission_fail_window();
					yield break;
				}
			}
			else
			{
				// A negative timeLimit on the current target means no departure timing, so the
				// panel is hidden and tracking stops.
				if (targets[currentTarget].timeLimit < 0f)
				{
				    txt_timelimit_name.gameObject.SetActive(false);
					txt_timelimit.gameObject.SetActive(false);
					yield break;
				}

				// Reminds the player to close the doors and move on from 3 seconds before the
				// departure time. For example, with timeDeparture at 300, this happens from timer
				// 297.
				if (departureMessage < targetForCheck && targets[currentTarget].type == 0 && timer >= timeDeparture - 3f)
				{
					if (train.doors_status)
					{
						ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_closedoor"]);
					}

					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"]);
					departureMessage = targetForCheck;
				}

				if (departureMessage2 < targetForCheck && currentTarget > targetForCheck && targets[currentTarget].type == 0 && train.speed < 0.1f)
				{
					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_departure"] + " - " + Mathf.Floor(timeDeparture / 60f).ToString("00") + ":" + Mathf.Floor(timeDeparture % 60f).ToString("00"));
					departureMessage2 = targetForCheck;
				}

				// Moving faster than 1 counts as a departure only after currentTarget has moved
				// past the checked stop. With timeDeparture at 300 and a fluctuation of 10,
				// leaving at 295 starts tracking the next stop, leaving at 285 fails, and reaching
				// 310 fails whatever the speed.
				if (timer < timeDeparture + timeFluctuation)
				{
					if (targetForCheck < currentTarget && targets[currentTarget].type == 0)
					{
						if (train.speed > 1f && timer > timeDeparture - timeFluctuation)
						{
							arrive = true;
							// Rebases all deadlines on the new current target, and the loop
							// returns to the arrive phase.
							targetForCheck = currentTarget;
							timeArrive = targets[targetForCheck].timeLimit2;
							timeDeparture = targets[targetForCheck].timeLimit;
							timeFluctuation = targets[targetForCheck].timeLimit_fluctuation;
							txt_timelimit_name.text = LocalDictionary.dictionary["arrive"];
							txt_timelimit.text = Mathf.Floor(timeArrive / 60f).ToString("00") + ":" + Mathf.Floor(timeArrive % 60f).ToString("00");
						}
						else if (train.speed > 1f && timer < timeDeparture - timeFluctuation)
						{
							mission_fail_window();
							yield break;
						}
					}
				}
				else
				{
					mission_fail_window();
					yield break;
				}
			}

			yield return time_check_delay;
		}
	}

	/// <summary>
	/// Fines speeding every 5 seconds while the speed-limit panel is visible. The first over-limit
	/// check shows a warning. After that, every second over-limit check adds
	/// score_open_door_penalty, because the counter resets to 1 when it reaches 3. The counter is
	/// not reset by checks within the limit.
	/// </summary>
	private IEnumerator PenaltyForSpeeding()
	{
		penaltyForSpeeding_running = true;
		int counter = 0;
		yield return speed_check_delay;		

		while (true)
		{
			int max_speed = int.MaxValue;

			if (train.contains_broken_wheels_wagon)
			{
				// Broken-wheel wagons cap speed at 44, or 61 when allow_door_open is set.
				max_speed = ((!train.allow_door_open) ? 44 : 61);
			}

			// The block limit gets 1 unit of tolerance and replaces the cap only when it is lower.
			// For example, a block limit of 44 flags speeds above 45.
			if (train.speed_limit_in_block_cur != -1 && max_speed > train.speed_limit_in_block_cur)
			{
				max_speed = train.speed_limit_in_block_cur + 1;
			}

			if (train.speed > (float)max_speed)
			{
				audiomanager.Play_UI_Sound(audiomanager.alert_opendoor);

				if (++counter == 1)
				{
					ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_speeding"], 1, 3f);
				}

				if (counter >= 3)
				{
					score_add += score_open_door_penalty;
					counter = 1;
				}
			}

			// Stops once ShowSpeedLimit has faded the panel fully out, clearing the flag so the
			// next show can restart the fines.
			if (speed_limit.alpha <= 0f)
			{
				penaltyForSpeeding_running = false;
				yield break;
			}

			yield return delay_5sec;
		}
	}

	public bool CheckStationInMainTrainTarget(int station)
	{
		// Checking currentTarget >= 0 first avoids indexing with a negative target. Only types 1,
		// 5 and 0 match a station.
		if (currentTarget >= 0 && (targets[currentTarget].type == 1 || targets[currentTarget].type == 5 || targets[currentTarget].type == 0) && targets[currentTarget].station == station)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs up to three watches in sequence. First, a type 7 target completes when speed reaches
	/// its end value, or fails after a positive timeLimit passes. Next, broken wheels are punished
	/// when the train stays over the cap. Last, wagon speed limits are enforced randomly. The flag
	/// is cleared on every exit path.
	/// </summary>
	private IEnumerator Check_Speed_Pereodicaly()
	{
		checkSpeedPereodicaly_running = true;
		yield return delay;

		if (currentTarget >= 0)
		{
			while (targets[currentTarget].type == 7)
			{
				if (targets[currentTarget].timeLimit > 0f && targets[currentTarget].timeLimit < timer)
				{
					audiomanager.Play_UI_Sound(audiomanager.mission_fail);
					mission_fail_window();
					checkSpeedPereodicaly_running = false;
					yield break;
				}

				if ((double)train.speed >= targets[currentTarget].end)
				{
					score_add += score_crazy_train_stop;
					audiomanager.Play_UI_Sound(audiomanager.mission_complete);
					mission_complete_window();
					checkSpeedPereodicaly_running = false;
					yield break;
				}

				yield return speed_check_delay;
			}
		}

		if (train.contains_broken_wheels_wagon)
		{
			// Gives 10 seconds of grace before enforcing the broken-wheel cap.
			yield return new WaitForSeconds(10f);
			float optimum_speed2;

			while (train.contains_broken_wheels_wagon)
			{
				optimum_speed2 = ((!train.allow_door_open) ? 44 : 61);

				// Speeding counts only if the train is still over the cap after another 5 seconds.
				if (train.speed > optimum_speed2)
				{
					yield return delay_5sec;

					if (train.speed > optimum_speed2)
					{
						if (train.contains_broken_wheels_wagon)
						{
							int wagon = train.GetBrokenWheelsWagon();

							// If the broken wagon belongs to this train, there is about an 80%
							// chance (Random.value above 0.2) of a full breakdown, otherwise that
							// wagon is force-collided.
							if (train == train.wagon_tc[wagon].mt_this_train)
							{
								if (UnityEngine.Random.value > 0.2f)
								{
									train.BrakedownTrain();
								}
								else
								{
									train.wagon_tc[wagon].ForceCollide();
								}
							}
							else
							{
								train.wagon_tc[wagon].ForceCollide();
							}

							// Waits one frame so the collision or breakdown takes effect before
							// the fail window. In freeplay no fail window is shown.
							yield return null;

							if (!freeplay)
							{
								mission_fail_window();
							}

							checkSpeedPereodicaly_running = false;
							yield break;
						}
					}
				}

				yield return speed_check_delay;
			}

			// Once the broken wheels are gone, it carries on with the wagon speed-limit watch.
			while (train.wagon_speed_limit != -1)
			{
				optimum_speed2 = train.wagon_speed_limit + 5;
				yield return delay_5sec;

				// Every 5 seconds, going more than 5 over the wagon limit has about a 15% chance
				// (value above 0.85) of derailing the limiting wagon. For example, a limit of 28
				// triggers above 33. The limit is checked again because it may have cleared during
				// the wait.
				if (train.speed > optimum_speed2 && train.wagon_speed_limit != -1 && UnityEngine.Random.value > 0.85f)
				{
					int wagon = train.GetWagonWithLowSpeedLimit();

					if (wagon != -1)
					{
						train.wagon_tc[wagon].ForceCollide();

						yield return null;

						if (!freeplay)
						{
							mission_fail_window();
						}

						checkSpeedPereodicaly_running = false;
						yield break;
					}
				}
			}
		}
		else
		{
		    // Same wagon speed-limit watch for trains without broken-wheel wagons.
		    while (train.wagon_speed_limit != -1)
		    {
		        float optimum_speed = train.wagon_speed_limit + 5;
		        yield return delay_5sec;

		        if (train.speed > optimum_speed && train.wagon_speed_limit != -1 && UnityEngine.Random.value > 0.85f)
		        {
		            int wagon = train.GetWagonWithLowSpeedLimit();

		            if (wagon != -1)
		            {
		                train.wagon_tc[wagon].ForceCollide();

		                yield return null;

		                if (!freeplay)
		                {
		                    mission_fail_window();
		                }

		                checkSpeedPereodicaly_running = false;
		                yield break;
		            }
		        }
		    }
		}

		checkSpeedPereodicaly_running = false;
	}

	/// <summary>
	/// The panel is shown when any block limit, wagon limit or broken-wheel wagon applies, and
	/// hidden otherwise.
	/// </summary>
	public void StartStopShowSpeedLimit()
	{
		if (train.speed_limit_in_block_cur != -1 || train.wagon_speed_limit != -1)
		{
			StartCoroutine(ShowSpeedLimit(show: true));
		}
		else if (train.contains_broken_wheels_wagon)
		{
			StartCoroutine(ShowSpeedLimit(show: true));
		}
		else
		{
			StartCoroutine(ShowSpeedLimit(show: false));
		}
	}

	/// <summary>
	/// Shows or fades the speed-limit panel. When shown, the effective limit is the lower of the
	/// block and wagon limits. A broken-wheel wagon sets a baseline, and the switch replaces it
	/// only with a lower optimum (cases 28 and 33 always replace it). For example, with doors
	/// allowed the baseline is "100" at optimum 56. A block limit of 44 then shows "80", while 67
	/// keeps "100". Values not listed leave the text unchanged.
	/// </summary>
	private IEnumerator ShowSpeedLimit(bool show)
	{
		if (show)
		{
			// Speeding fines run only in freeplay when speeding_fines_value is 1, and only one
			// fine loop runs at a time.
			if (freeplay && speeding_fines_value == 1 && !penaltyForSpeeding_running)
			{
				StartCoroutine(PenaltyForSpeeding());
			}

			// The state saved from before the update decides whether to play the alert: it sounds
			// on a change of limit, or while the panel is not fully shown.
			int state = speed_limit_text_state;
			int optimum_speed = int.MaxValue;
			int maxSpeed = train.speed_limit_in_block_cur;

			if (maxSpeed == -1)
			{
				maxSpeed = train.wagon_speed_limit;
			}
			else if (train.wagon_speed_limit != -1)
			{
				maxSpeed = Mathf.Min(maxSpeed, train.wagon_speed_limit);
			}

			if (train.contains_broken_wheels_wagon)
			{
				if (train.allow_door_open)
				{
					speed_limit_text.text = "100";
					speed_limit_text_state = 6;
					optimum_speed = 56;
				}
				else
				{
					speed_limit_text.text = "70";
					speed_limit_text_state = 3;
					optimum_speed = 39;
				}
			}

			if (maxSpeed != -1)
			{
				switch (maxSpeed)
				{
					case 28:
						speed_limit_text.text = "50";
						speed_limit_text_state = 1;
						optimum_speed = 28;
						break;
					case 33:
						speed_limit_text.text = "60";
						speed_limit_text_state = 2;
						optimum_speed = 33;
						break;
					case 44:
						if (optimum_speed > 44)
						{
							speed_limit_text.text = "80";
							speed_limit_text_state = 4;
							optimum_speed = 44;
						}

						break;
					case 50:
						if (optimum_speed > 50)
						{
							speed_limit_text.text = "90";
							speed_limit_text_state = 5;
							optimum_speed = 50;
						}

						break;
					case 56:
						if (optimum_speed > 56)
						{
							speed_limit_text.text = "100";
							speed_limit_text_state = 6;
							optimum_speed = 56;
						}

						break;
					case 67:
						if (optimum_speed > 67)
						{
							speed_limit_text.text = "120";
							speed_limit_text_state = 7;
							optimum_speed = 67;
						}

						break;
					case 78:
						if (optimum_speed > 78)
						{
							speed_limit_text.text = "140";
							speed_limit_text_state = 8;
							optimum_speed = 78;
						}

						break;
					case 83:
						if (optimum_speed > 83)
						{
							speed_limit_text.text = "150";
							speed_limit_text_state = 9;
							optimum_speed = 83;
						}

						break;
					case 100:
						if (optimum_speed > 100)
						{
							speed_limit_text.text = "180";
							speed_limit_text_state = 10;
							optimum_speed = 100;
						}

						break;
				}
			}

			if (speed_limit.alpha < 1f || state != speed_limit_text_state)
			{
				audiomanager.Play_UI_Sound(audiomanager.speed_limit);
			}

			// The fade-in adds deltaTime each frame, so it lasts about one second. It happens only
			// when the panel was inactive.
			if (!speed_limit.gameObject.activeInHierarchy)
			{
				speed_limit.gameObject.SetActive(value: true);
				speed_limit.alpha = 0f;

				yield return null;

				while (speed_limit.alpha < 1f)
				{
					speed_limit.alpha += Time.deltaTime;
					yield return null;
				}
			}
		}
		else if (speed_limit.gameObject.activeInHierarchy)
		{
			// Fades out over about one second, then deactivates. Reaching alpha 0 also ends
			// PenaltyForSpeeding.
			while (speed_limit.alpha > 0f)
			{
				speed_limit.alpha -= Time.deltaTime;
				yield return null;
			}

			speed_limit.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Fails the mission once timer exceeds missionTimelimit, unless the mission is already
	/// complete.
	/// </summary>
	private IEnumerator Check_Mission_Time_Limit_Pereodicaly()
	{
		yield return delay;

		while (true)
		{
			if (missionTimelimit < timer && !missionProgress.mission_complete)
			{
				audiomanager.Play_UI_Sound(audiomanager.mission_fail);
				mission_fail_window();
				yield break;
			}

			yield return speed_check_delay;
		}
	}

	/// <summary>
	/// Completes the mission when the last target is type 9 and its first wagon's dt component
	/// exists and is enabled. The loop exits only after that.
	/// </summary>
	private IEnumerator Check_Repair_Tagget_Pereodicaly()
	{
		yield return delay;
		bool objective_complete = false;

		while (!objective_complete)
		{
			if (targets[currentTarget].type == 9 && currentTarget >= targets.Length - 1 && targets[currentTarget].wagons_tc[0].dt != null && targets[currentTarget].wagons_tc[0].dt.enabled)
			{
				audiomanager.Play_UI_Sound(audiomanager.mission_complete);
				mission_complete_window();
				objective_complete = true;
			}

			yield return delay;
		}
	}

	/// <summary>
	/// Handles a type 5 target. It waits for the train to stop (speed at most 0.1) within the
	/// target station's start/end range, and quits if the target type changes first. It then
	/// advances and prepares the next target, or completes the mission if this was the last one.
	/// </summary>
	private IEnumerator Check_Target_Pereodicaly_Simple()
	{
		yield return delay;

		if (targets[currentTarget].type != 5)
		{
			yield break;
		}

		while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station(targets[currentTarget].station, targets[currentTarget].path, targets[currentTarget].start, targets[currentTarget].end))
		{
			if (targets[currentTarget].type != 5)
			{
				yield break;
			}

			yield return delay;
		}

		score_add += score_free_train_transportation;

		if (currentTarget < targets.Length - 1)
		{
			audiomanager.Play_UI_Sound(audiomanager.objective_complete);
			targets[currentTarget].completeTime = timer;
			currentTarget++;

			if (targets[currentTarget].type == 15)
			{
				FormTrainTarget();
			}

			if (targets[currentTarget].type == 6)
			{
				// Waits one more delay before a type 6 train switch target is prepared.
				yield return delay;
				PrepareTrainSwitchTarget();
			}

			if (targets[currentTarget].type == 2 || targets[currentTarget].type == 16)
			{
				pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
			}
		}
		else
		{
			audiomanager.Play_UI_Sound(audiomanager.mission_complete);
			mission_complete_window();
		}
	}

	/// <summary>
	/// Handles a type 13 target. After the train stops in the station range, at least one found
	/// track roughness is required, otherwise a message is shown and the mission fails 5 seconds
	/// later. On success currentTarget is not advanced here, and only the last target completes the
	/// mission.
	/// </summary>
	private IEnumerator Check_Target_Pereodicaly_Roughness_Found()
	{
		yield return delay;

		if (targets[currentTarget].type != 13)
		{
			yield break;
		}

		while (train.speed > 0.1f || !pathanalizer.check_train_is_on_station(targets[currentTarget].station, targets[currentTarget].path, targets[currentTarget].start, targets[currentTarget].end))
		{
			yield return delay;
		}

		if (targets[currentTarget].type != 13)
		{
			yield break;
		}
	
		if (TrackRoughness.TR.CheckFoundTrackRoughnessCount() > 0)
		{
			yield return delay;
			score_add += score_free_train_transportation;
		
			if (currentTarget >= targets.Length - 1)
			{
				audiomanager.Play_UI_Sound(audiomanager.mission_complete);
				mission_complete_window();
			}
		
		}
		else
		{
		    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_grinding_notfound"]);
			yield return delay_5sec;
			audiomanager.Play_UI_Sound(audiomanager.mission_fail);
			mission_fail_window();
		}
	}

	/// <summary>
	/// Shows display kind 2 and starts the form-train checker. When station is 1, the camera is
	/// also pointed at the first target wagon via camera point 4.
	/// </summary>
	private void FormTrainTarget()
	{
		pathanalizer.displaytarget_by_num_queue(2, currentTarget);
		StartCoroutine(Check_Target_Pereodicaly_Form_Train());

		if (targets[currentTarget].station == 1)
		{
			cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0]
				.transform;
			cameracontrol.set_camera_point(4);
		}
	}

	/// <summary>
	/// Aims the player at the switch target according to the first wagon's collision_type (1 gives
	/// the free train, 0 gives inside main) and starts the train switch watcher. When station is 2,
	/// minimap marker 0 is placed 10 units above the wagon and the other markers are moved to the
	/// origin.
	/// </summary>
	private void PrepareTrainSwitchTarget()
	{
		if (targets[currentTarget].wagons_tc[0].collision_type == 1)
		{
			set_target_to_freetrain();
		}

		if (targets[currentTarget].wagons_tc[0].collision_type == 0)
		{
			set_target_inside_main();
		}

		pathanalizer.displaytarget_by_num_queue(2, currentTarget);
		StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

		if (targets[currentTarget].station == 1)
		{
			cameracontrol.wagon_to_show = targets[currentTarget]
				.wagons_tc[0].transform;
			cameracontrol.set_camera_point(4);
		}

		if (targets[currentTarget].station == 2)
		{
			Vector3 new_positon = targets[currentTarget].wagons_tc[0].transform.position;
			new_positon.y += 10f;
			minimapFreetrainDisplayTarget[0].transform.position = new_positon;

			for (int i = 1; i < minimapFreetrainDisplayTarget.Length; i++)
			{
				minimapFreetrainDisplayTarget[i].transform.position = Vector3.zero;
			}

			if (minimap_enabled)
			{
				minimapFreetrainDisplayTarget[0].SetActive(true);
			}
			else
			{
				minimap(true, false);
			}
			
			StartCoroutine(ShowTargetOnMap());
		}
	}

	public void Start_Check_Not_Fully_Complete_Sorting_Targets()
	{
		// Resetting the counter gives an already running checker its full number of rounds again.
		// A new checker starts only when none is running.
		check_not_fully_complete_sorting_targets_count = 0;

		if (!check_not_fully_complete_sorting_targets_running)
		{
			StartCoroutine(Check_Not_Fully_Complete_Sorting_Targets());
		}
	}

	/// <summary>
	/// Checks type 10 targets still marked incomplete (completeTime below -99). A target counts as
	/// sorted when each of its wagons has collision_type 1 and sits on its sort station path.
	/// Yielding per wagon and per target spreads the work over frames. The counter runs from 0 to
	/// 16, giving 17 rounds. The "not fully sorted" warning fires only on the round where the
	/// counter equals 16.
	/// </summary>
	private IEnumerator Check_Not_Fully_Complete_Sorting_Targets()
	{
		check_not_fully_complete_sorting_targets_running = true;
		check_not_fully_complete_sorting_targets_count = 0;
		int checkCount = 16;

		while (true)
		{
			for (int i = 0; i < targets.Length; i++)
			{
				if (targets[i].type != 10)
				{
					continue;
				}

				if (targets[i].completeTime < -99f)
				{
					bool all_wagons_are_sorted = true;
					bool all_wagons_are_checked = true;
					bool wrong_station_detected = false;

					for (int j = 0; j < targets[i].wagons_tc_full.Length; j++)
					{
						// Any wagon without collision_type 1 means the target is neither sorted
						// nor fully checked, so no warning is raised for it.
						if (targets[i].wagons_tc_full[j].collision_type != 1)
						{
							all_wagons_are_sorted = false;
							all_wagons_are_checked = false;
							break;
						}

						byte wagonSortType = targets[i].wagons_tc_full[j].userType;
						int sortTypeCode = sortType;

						// A per-wagon extIntArray overrides the sort key and forces sort code 1.
						// An entry of -1 falls back to the wagon's own type.
						if (targets[i].extIntArray != null)
						{
							sortTypeCode = 1;

							if (targets[i].extIntArray[j] == -1)
							{
								wagonSortType = targets[i].wagons_tc_full[j].type;
							}
							else
							{
								wagonSortType = (byte)targets[i].extIntArray[j];
							}
						}

						if (!pathanalizer.check_train_point_is_on_station(targets[i].wagons_tc_full[j].ftcur
								.points_passed[targets[i].wagons_tc_full[j].ftcur.points_passed_wagon_cur],
								braker.BR.station,
								braker.BR.get_station_path_by_type(targets[i].wagons_tc_full[j].type, wagonSortType,
									sortTypeCode)))
						{
							all_wagons_are_sorted = false;
							wrong_station_detected = true;

							// For targets other than the current one, the first misplaced wagon
							// ends the scan. The current target keeps checking to the end.
							if (currentTarget != i)
							{
								break;
							}
						}

						yield return null;
					}

					if (all_wagons_are_sorted)
					{
						targets[i].completeTime = timer;
						score_add += score_free_train_transportation;

						// In free hunt mode a sorted target only scores and plays a sound, with
						// currentTarget unchanged.
						if (free_hunt_mode)
						{
							audiomanager.Play_UI_Sound(audiomanager.objective_complete);
						}
						else
						{
							if (currentTarget < targets.Length - 1)
							{
								currentTarget++;
								pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
								audiomanager.Play_UI_Sound(audiomanager.objective_complete);
							}
							else
							{
								pathanalizer.displaytarget_by_num_queue(-1, currentTarget);
								audiomanager.Play_UI_Sound(audiomanager.mission_complete);
								mission_complete_window();
								check_not_fully_complete_sorting_targets_running = false;
								yield break;
							}
						}
					}

					// This uses the non-short-circuit & on two bools, which gives the same result
					// as &&.
					if (currentTarget == i && all_wagons_are_checked & wrong_station_detected &&
					    check_not_fully_complete_sorting_targets_count == checkCount)
					{
					    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["not_fully_sorted"], 1, 5f);
						StartCoroutine(set_target_to_freetrain_unsorted());
					}
				}

				yield return null;
			}

			check_not_fully_complete_sorting_targets_count++;

			if (check_not_fully_complete_sorting_targets_count > checkCount)
			{
				break;
			}

			yield return delay;
		}

		check_not_fully_complete_sorting_targets_running = false;
	}

	/// <summary>
	/// Keeps the current passenger target's station path reserved for this train by re-checking and
	/// re-reserving every delay. It stops when the current target is no longer type 0 or has no
	/// path.
	/// </summary>
	private IEnumerator Check_Reservation_For_Passenger_Tasks_Pereodicaly()
	{
		if (targets[currentTarget].type != 0 || targets[currentTarget].path == -1)
		{
			yield break;
		}

		target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);

		yield return delay;

		while (targets[currentTarget].type == 0)
		{
			if (targets[currentTarget].path == -1)
			{
				yield break;
			}

			target_path_reserved = pathanalizer.check_reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);

			if (!target_path_reserved)
			{
				target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
			}

			yield return delay;
		}
	}

	/// <summary>
	/// Delivery loop for the current target, polling until its wagons are on the station. Each pass
	/// keeps the target path reserved and also tries to reserve later type 1 paths at the same
	/// station. It stops at the first failure and retries only while the main path is unreserved.
	/// If the wagons uncouple and all stand still, outside free hunt mode it takes back the connect
	/// score and steps back one target.
	/// </summary>
	private IEnumerator Check_Target_Pereodicaly()
	{
		check_target_pereodicaly_running = true;

		target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);

		bool target_station_fully_reserved = false;

		yield return delay;

		while (!pathanalizer.check_wagons_is_on_station(currentTarget))
		{
			if (!check_all_target_wagons_are_connected() && check_all_target_wagons_speed(0.001f))
			{
				if (!free_hunt_mode)
				{
					score_add -= score_free_train_connect;
					currentTarget--;

					if (targets[currentTarget].type == 2)
					{
						set_target_to_freetrain();
						StartCoroutine("Check_Target_Pereodicaly_For_Accident");
					}

					pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
				}

				check_target_pereodicaly_running = false;
				yield break;
			}

			target_path_reserved = pathanalizer.check_reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);

			if (!target_path_reserved)
			{
				target_path_reserved = pathanalizer.reserve_station_path(targets[currentTarget].station, targets[currentTarget].path, train.train_id);
			}

			if (!target_station_fully_reserved || !target_path_reserved)
			{
				yield return null;
				target_station_fully_reserved = true;

				for (int i = currentTarget + 1; i < targets.Length; i++)
				{
					if (targets[i].type == 1 && targets[currentTarget].station == targets[i].station)
					{
						target_station_fully_reserved = pathanalizer.reserve_station_path(targets[i].station, targets[i].path, train.train_id);

						if (!target_station_fully_reserved)
						{
							break;
						}
					}
				}
			}

			yield return delay;
		}

		horned_before_target = false;
		horned_before_go = false;

		if (free_hunt_mode)
		{
			// In free hunt mode, only the first completion of a target (completeTime still below
			// -99) scores.
			if (targets[currentTarget].completeTime < -99f)
			{
				score_add += score_free_train_transportation;
			}
		}
		else
		{
			score_add += score_free_train_transportation;
		}

		if (freeplay)
		{
			SavePointsPrefNotAdditive();
		}

		if (currentTarget < targets.Length - 1)
		{

			targets[currentTarget].completeTime = timer;
			currentTarget++;
			// is_last_target marks that a branch below has already chosen the display, so the
			// generic display call is skipped.
			bool is_last_target = false;

			if (targets[currentTarget].type == 0)
			{
				if (targets[currentTarget].path != -1)
				{
					StartCoroutine(Check_Reservation_For_Passenger_Tasks_Pereodicaly());
				}
			}

			if (targets[currentTarget].type == 1)
			{
				// Outside free hunt mode, or when the train is coupled, a type 1 target with
				// uncoupled wagons redirects to the free train.
				if (!free_hunt_mode || train.connect_status)
				{
					if (!check_all_target_wagons_are_connected())
					{
						set_target_to_freetrain();
						pathanalizer.displaytarget_by_num_queue(2, currentTarget);
						is_last_target = true;
					}
				}
			}

			if (targets[currentTarget].type == 2)
			{
				if (free_hunt_mode)
				{
					signal_arrow_on_screen.Set_Train_to_Display(train.gameObject);
				}
				else
				{
					set_target_to_freetrain();
					StartCoroutine("Check_Target_Pereodicaly_For_Accident");
				}
			}

			if (targets[currentTarget].type == 6)
			{
				if (targets[currentTarget].wagons_tc[0].collision_type == 1)
				{
					set_target_to_freetrain();
				}

				if (targets[currentTarget].wagons_tc[0].collision_type == 0)
				{
					set_target_inside_main();
				}

				pathanalizer.displaytarget_by_num_queue(2, currentTarget);
				StartCoroutine(Check_Target_Pereodicaly_Train_Switch());

				if (targets[currentTarget].station == 1)
				{
					cameracontrol.wagon_to_show = targets[currentTarget].wagons_tc[0].transform;
					cameracontrol.set_camera_point(4);
				}

				is_last_target = true;
			}

			if (targets[currentTarget].type == 5)
			{
				StartCoroutine(Check_Target_Pereodicaly_Simple());
				pathanalizer.displaytarget_by_num_queue(1, currentTarget);
				is_last_target = true;
			}

			if (targets[currentTarget].type == 15)
			{
				FormTrainTarget();
				is_last_target = true;
			}

			audiomanager.Play_UI_Sound(audiomanager.objective_complete);

			if (!free_hunt_mode)
			{
				if (!is_last_target)
				{
					pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
				}
			}
			else
			{
				// Free hunt mode clears the target display and returns to target 0 after each
				// delivery.
				pathanalizer.displaytarget_by_num_queue(-1, 0);
				currentTarget = 0;
			}
		}
		else if (freeplay)
		{
			// In freeplay, completing the last target wraps back to target 0 instead of ending the
			// mission.
			targets[currentTarget].completeTime = timer;
			currentTarget = 0;
			audiomanager.Play_UI_Sound(audiomanager.objective_complete);

			if (targets[currentTarget].type == 2 && !free_hunt_mode)
			{
				set_target_to_freetrain();
				StartCoroutine("Check_Target_Pereodicaly_For_Accident");
			}

			if (!free_hunt_mode)
			{
				pathanalizer.displaytarget_by_num_queue(targets[currentTarget].type, currentTarget);
			}
			else
			{
				pathanalizer.displaytarget_by_num_queue(-1, 0);
			}
		}
		else
		{
			audiomanager.Play_UI_Sound(audiomanager.mission_complete);
			mission_complete_window();
		}

		// Clears the flag on every non-failure path so the type 1 handler can start this loop
		// again.
		check_target_pereodicaly_running = false;
	}
}
