/*
 * Scripted help coroutines for service missions 18 to 29. Each one sets up the mission's hazards,
 * such as snowdrifts, track damage, track roughness or rail dirt. It then posts localized screen
 * hints and polls shared controls state (currentTarget, the on-screen arrow distance, train speed
 * and equipment flags) at short intervals before posting the next hint. Several missions hand
 * control to "mission_auto_help" and take it back; they start it by string name so that
 * StopCoroutine with the same name can end it. Mission 23 stores which roughness spot the player
 * found, and mission 24 reads that value to choose where to rebuild it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;


public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Runs two plow rounds. Each round: connect the target wagon, drive to the snow, switch the
    /// plow on and then off, drive to the siding, stop there and uncouple. Each wait polls every
    /// 0.1 s until currentTarget, which is advanced elsewhere, reaches the next step.
    /// </summary>
    private IEnumerator mission_18_help()
    {
        // These wait objects are created once and reused for every yield in this coroutine, so
        // polling does not allocate a new object on each pass; both scale with game time.
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        WaitForSeconds check_period_long = new WaitForSeconds(2f);
        yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"], 0, 5f, true);
        StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(6168, -1, 0.14f, 100));
        // Lets one frame pass after starting the generator, before its running flag is polled.
        yield return null;
        // The second drift field is started only after the first reports it has finished, so the
        // two generator runs never overlap.
        while (Snowdrifts.SD.generateSnowdrifts_running)
        {
            yield return check_period;
        }

        // This second generation is not awaited; the hints carry on while it runs.
        StartCoroutine(Snowdrifts.SD.GenerateSnowdrifts(5351, 1, 0.1f, 100));
        while (currentTarget < 1) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosnow"], 0, 5f, true);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5f, true);
        yield return check_period_long;

        // target_dist is the distance reported by the on-screen arrow; at 1.5 or less the player
        // is close enough to be told to lower the plow.
        while (signal_arrow_on_screen.target_dist > 1.5f)
        {
            yield return check_period;
        }
        // Appends the key hint in parentheses; for example, if message_press were "Press", the
        // suffix would read " (Press «4»)".
        string str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatesnoplow"] + str, 0, 4f, true);

        while (currentTarget < 2) yield return check_period;

        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatesnoplow"] + str, 0, 4f, true);

        while (snowplow_mode > 0.01f) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);

        yield return check_period_long;

        while (signal_arrow_on_screen.target_dist > 0.3f)
        {
            yield return check_period;
        }

        // The next wait needs both conditions at once: all wagons of the main train are on the
        // current target's station, and speed is 0.1 or less.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop_wagon"], 0, 5f, true);
        while (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget) || this.train.speed > 0.1f) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 5f, true);

        while (currentTarget < 3) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movelocomotive"], 0, 5f, true);

        while (currentTarget < 4) yield return check_period;

        // The same connect hint as at the start opens the second round.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"], 0, 5f, true);

        while (currentTarget < 5) yield return check_period;

        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activatesnoplow"] + str, 0, 4f, true);

        yield return check_period_long;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosnownext"], 0, 5f, true);
        yield return check_period_long;

        // A looser threshold (0.7) than in the first round, after which the loop also waits for
        // the target counter.
        while (signal_arrow_on_screen.target_dist > 0.7f)
        {
            yield return check_period;
        }

        while (currentTarget < 6) yield return check_period;


        str = " (" + LocalDictionary.dictionary["message_press"] + " «4»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivatesnoplow"] + str, 0, 4f, true);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);

        yield return check_period_long;

        while (signal_arrow_on_screen.target_dist > 0.3f)
        {
            yield return check_period;
        }

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stop_wagon"], 0, 5f, true);
        while (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget) || this.train.speed > 0.1f) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 5f, true);
    }

    /// <summary>
    /// Waits two short periods so the scene objects exist, then leaves the whole mission to the
    /// generic auto help.
    /// </summary>
    private IEnumerator mission_19_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;

        yield return check_period; //ждем пока все появится

        StartCoroutine("mission_auto_help"); 
    }

    private IEnumerator mission_20_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;

        yield return check_period; //ждем пока все появится

        StartCoroutine("mission_auto_help");

        // In about half of runs, the train's wheels break on braking some five seconds after
        // target 3 is reached. The other half gets no breakdown. delay_5sec is a shared wait
        // field.
        if (UnityEngine.Random.value > 0.5f)
        {
            while (currentTarget < 3) yield return delay_5sec;
            yield return delay_5sec;
            StartCoroutine(BreakWheelsOnBrake(1f)); yield return null;
        }
    }

    /// <summary>
    /// Places track damage, guides the player to it and waits until the repair wagon stands near a
    /// damage object. Then it asks for the repair and sends the train to the siding.
    /// </summary>
    private IEnumerator mission_21_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);

        // Generated before the first yield, so the damage exists as soon as the coroutine starts.
        TrackDamage.TD.GenerateTrackDamage(1796, 0.5f);

        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotrackrepair"], 0, 5f, true);

        yield return new WaitForSeconds(7f);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5f, true);
        while (signal_arrow_on_screen.target_dist > 0.3f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopnearsign"], 0, 5f, true);
        while (this.train.speed > 0.1f) yield return check_period;

        // This loop runs only after the train has stopped once. It repeats until
        // FindNearTrackDamageObj returns something other than -1 for the repair wagon's current
        // position.
        bool notNear = true;
        //отслеживание когда поезд остановится поблизости
        while (notNear)
        {
            int wagonNumberOwner;
            // The position and the out index of the wagon carrying it are passed together, so the
            // search is made relative to that wagon.
            Vector3 super_pos = this.train.GetTrackRepairWagonPos(out wagonNumberOwner);
            if (TrackDamage.TD.FindNearTrackDamageObj(super_pos, wagonNumberOwner) != -1)
            {
                notNear = false;
            }

            yield return time_check_delay;
        }

        string str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_starttrackrepair"] + str, 0, 4f, true);

        while (currentTarget < 1) yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);

        yield return delay_5sec;

        while (signal_arrow_on_screen.target_dist > 0.5f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_movelocomotive"], 0, 5f, true);
    }


    /// <summary>
    /// Loads a looped train whose wagons have broken wheels and lets auto help deliver it. It then
    /// guides the player through splitting it at the sorting point. Any wagon with broken wheels is
    /// sent to path 16; the others are simply uncoupled one at a time.
    /// </summary>
    private IEnumerator mission_22_help()
    {
        // Both settings are applied before the first yield, so they are in effect from the
        // mission's first frame.
        auto_repair_is_disabled = true;
        decouple_speed_limit = 14f;
        StartCoroutine("horn_help");

        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;

        // Wagons are looked up by their exact scene names, so these objects must exist under these
        // names once the first wait has passed; the integers are passed straight to
        // BrakedownTrainWheels.
        GameObject.Find("FreeTrain_v7_hopper (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(1);
        GameObject.Find("FreeTrain_v7_hopper (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(3);
        GameObject.Find("FreeTrain_v7_hopper (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(4);

        GameObject.Find("FreeTrain_v3_hopper (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(2);

        GameObject.Find("FreeTrain_v10_cisterni (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(2);
        GameObject.Find("FreeTrain_v10_cisterni (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(7);

        GameObject.Find("FreeTrain_v4_kritii (0)").GetComponent<FreeTrain>().BrakedownTrainWheels(2);

        yield return check_period; //ждем пока все появится

        StartCoroutine("mission_auto_help");

        while (currentTarget < 8) yield return delay; //ждем когда довезем закольцованный поезд
        // Stops the instance started by name above, so the sorting hints below run without auto
        // help.
        StopCoroutine("mission_auto_help");
        yield return null;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotosorting"], 0, 5f, true);
        yield return null;
        // Squared distances avoid a square root: 20000 is about 141.4 units for the approach hint,
        // and 36 below means within 6 units with speed at most 0.01.
        while (Vector3.SqrMagnitude(this.train.pos - braker.BR.pos_for_target) > 20000f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5f, true);

        while (Vector3.SqrMagnitude(this.train.pos - braker.BR.pos_for_target) > 36f || this.train.speed > 0.01f)
        {
            yield return check_period;
        }

        // The sort cannot go on while the train is reversed, so the reverse button is highlighted
        // until the flag clears.
        if (this.train.reversed)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4f, true);
            StartCoroutine(Highlight_Button("reverse"));
            while (this.train.reversed)
            {
                yield return check_period;
            }
        }

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clicksort"], 0, 8f, true);

        //Ожидание выбора режима сортировки
        {
            // Highlighting is delayed until the sort control's position is on screen.
            while (!is_position_on_screen(SortTypeControl.STC.transform.position))
            {
                yield return check_period;
            }
        }

        StartCoroutine(Highlight_Object(SortTypeControl.STC.gameObject));
        
        // A sortType of 0 means no sort mode has been chosen yet.
        while (sortType == 0)
        {
            yield return check_period;
        }

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickfirstwagon"], 0, 4f, true);
        yield return new WaitForSeconds(4.1f);

        while (this.train.disconnect_index > 1) //ждем когда отцепим первый (целевой) вагон
        {
            yield return check_period;
        }

        // Snapshot of the wagon count. Each pass waits for the count to change and then takes a
        // new snapshot; for example, 10 becomes 9 after one uncoupling. One pass therefore covers
        // exactly one uncoupled wagon.
        int wagon_count = this.train.Real_wagon_count;

        bool first_control_message = true;
        while (this.train.connect_status)
        {
            // Only the leading wagon is checked. The player is asked to set path 16, and the loop
            // waits until that wagon's userType equals 15 before asking for the uncoupling.
            if (this.train.wagon_tc[0].has_broken_wheels)
            {
                string help_add = "";
                // The key hint and the button highlight appear only on the first broken-wheel
                // wagon.
                if (first_control_message)
                {
                    help_add = " (" + LocalDictionary.dictionary["message_press"] + " «,» , «.»)";
                    StartCoroutine(Highlight_Button("switch_rotation_switch"));

                    first_control_message = false;
                }
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_pathnumber"].Replace("#", "16") + help_add, 0, 5f, true);

                while (this.train.wagon_tc[0].userType != 15)
                {
                    yield return check_period;
                }
            }

            // Waits until no message coroutine is running, so the uncouple prompt is not posted
            // over a message still on screen.
            while (ScreenMessages.SM.MessageCoroutineWorking())
            {
                yield return check_period;
            }

            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectwagon"], 0, 3f, true);

            while (this.train.Real_wagon_count == wagon_count)
            {
                yield return check_period;
            }
            wagon_count = this.train.Real_wagon_count;
            yield return check_period;

            // If wagons are still coupled, the train must stop near the target point again before
            // the next one is handled.
            if (this.train.connect_status)
            {
                ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopneararrow"], 0, 5f, true);

                while (Vector3.SqrMagnitude(this.train.pos - braker.BR.pos_for_target) > 36f || this.train.speed > 0.01f)
                {
                    yield return check_period;
                }
            }
        }

        yield return delay_5sec;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitsortend"], 0, 5f, true);
    }


    /// <summary>
    /// Places four roughness spots, numbered 0 to 3. After the wagon is connected, the player is
    /// guided through cruise control and the measuring wagon. The coroutine then waits until one
    /// spot is found and saves that spot's number for mission 24.
    /// </summary>
    private IEnumerator mission_23_help()
    {
        TrackRoughness.TR.SetTrackRoughness(0, 14, 0, 400f, false, 3);
        TrackRoughness.TR.SetTrackRoughness(1, 14, 1, 200f, false, 3);

        TrackRoughness.TR.SetTrackRoughness(2, 2, 0, 300f, false, 3);
        TrackRoughness.TR.SetTrackRoughness(3, 2, 1, 300f, false, 3);

        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"], 0, 5f, true);
        while (currentTarget < 1) yield return check_period;

        // A pause budget: each 0.1 s poll while reversed uses up 0.1 s of it. For example, 2 s
        // spent reversing (20 polls) leaves 3.1 s of extra wait, so the two pauses together still
        // add up to about 5.1 s. Reversing for longer than that skips the extra wait.
        float time_for_wait = 5.1f;
        //Остановка после подключения
        if (this.train.reversed)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_reversetrain"], 0, 4f, true);
            StartCoroutine(Highlight_Button("reverse"));
            while (this.train.reversed)
            {
                time_for_wait -= 0.1f;
                    
                yield return check_period;
            }

        }
        if (time_for_wait > 0)
        {
            yield return new WaitForSeconds(time_for_wait);
        }

        string str = " (" + LocalDictionary.dictionary["message_press"] + " «6»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_cruise"] + str, 0, 4f, true);
        yield return new WaitForSeconds(6f);

        while (!cruise_control_enabled)
        {
            yield return check_period;
        }

        str = " (" + LocalDictionary.dictionary["message_press"] + " «7»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_measure"] + str, 0, 4f, true);

        // time_check_delay is a shared wait field of controls.
        while (!this.train.GetTrackMeasureWagonStatus())
        {
            yield return time_check_delay;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);

        //Ждем 15с
        yield return new WaitForSeconds(15f);
        // The speed message is posted only once the train is at 20 or more, after the fixed 15 s
        // pause.
        while (this.train.speed < 20f)
        {
            yield return check_period;
        }


        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_measure_speed"], 0, 6f, true);

        //вывод местоположения физической неровности
        while (TrackRoughness.TR.CheckIfSomeRougnessObjIsFound() == -1)
        {
            // Polled every five seconds; -1 means no roughness spot has been found yet.
            yield return delay_5sec;
        }

        // The found spot's number (0 to 3) is saved under a key that mission 24 reads back.
        SaveCustomIntPref("Mission_23_Roughness_Number", TrackRoughness.TR.CheckIfSomeRougnessObjIsFound());
    }

    /// <summary>
    /// Rebuilds only roughness slot 0, at the placement saved by mission 23. It then guides the
    /// player to stop beside it, grind it until no passes remain, switch the grinder off and
    /// return.
    /// </summary>
    private IEnumerator mission_24_help()
    {
        int skilParam = 3;
        // Difficulty 0 gives 1, difficulty 1 gives 2, and any other value gives 3; this value is
        // passed to the roughness setup and also decides whether horn help starts.
        switch (difficulty)
        {
            case 0: skilParam = 1; break;
            case 1: skilParam = 2; break;
            default: skilParam = 3; break;
        }
        // Cases 0 to 3 repeat the position arguments of mission 23's four calls, but always into
        // slot 0. Any other saved value falls back to case 0's placement.
        switch (LoadCustomIntPref("Mission_23_Roughness_Number"))
        {
            case 0: TrackRoughness.TR.SetTrackRoughness(0, 14, 0, 400, true, skilParam); break;
            case 1: TrackRoughness.TR.SetTrackRoughness(0, 14, 1, 200f, true, skilParam); break;
            case 2: TrackRoughness.TR.SetTrackRoughness(0, 2, 0, 300f, true, skilParam); break;
            case 3: TrackRoughness.TR.SetTrackRoughness(0, 2, 1, 300f, true, skilParam); break;
            default: TrackRoughness.TR.SetTrackRoughness(0, 14, 0, 400, true, skilParam); break;
        }

        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        if (skilParam > 1)
        {
            StartCoroutine("horn_help");
        }
        yield return check_period;

        string str = " (" + LocalDictionary.dictionary["message_press"] + " «6»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_cruise"] + str, 0, 4f, true);
        yield return new WaitForSeconds(5.1f);

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotrackrepair"], 0, 4f, true);
        yield return new WaitForSeconds(10f);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5f, true);

        //Выводим стрелку указывающую на неровность
        Vector3 pos; Vector3 posLookAt;
        // Arrow points are computed once, from where the train is now; the same pair is reused to
        // hide the arrow (with 0f) once the train has stopped.
        TrackRoughness.TR.GetMinDistPositionsToTrackRoughness( 0, this.train.pos, out pos, out posLookAt);
        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 1f));

        //Ожидаем пока нужный вагон не подъедет достаточно близко к физической нерованности
        while (TrackRoughness.TR.GetMinDistToTrackRoughness( 0, this.train.pos) > 250f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stopnearline"], 0, 5f, true);

        // Both conditions must hold at once: the train's current position and track count as near
        // the roughness, and speed is 0.01 or less.
        while (!TrackRoughness.TR.CheckIfPosIsNearTrackRoughnes( 0, this.train.pos, this.train.cur) ||
            this.train.speed > 0.01f)
        {
            yield return check_period;
        }
        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 0f));

        str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_grinding"] + str, 0, 4f, true);
        yield return new WaitForSeconds(4.1f);
        //Ожидающиаем включения шлифовального вагона (автоматического или вручную)

        while (!this.train.GetGrinderStatus())
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_goahead_byline"], 0, 5f, true);


        //Ждем выполнения операции 
        int passesRequired = TrackRoughness.TR.GetNumberOfGrindingPassesRequired( 0);
        // Waits for the pass count to change, then records it. For example, 3 goes to 2 (repeat
        // hint), 2 to 1 (repeat hint), and 1 to 0 ends the loop. If the count is already 0, the
        // loop is skipped.
        while (passesRequired != 0)
        {
            while (passesRequired == TrackRoughness.TR.GetNumberOfGrindingPassesRequired(0))
            {
                yield return check_period;
            }
            if (passesRequired != TrackRoughness.TR.GetNumberOfGrindingPassesRequired( 0))
            {
                passesRequired = TrackRoughness.TR.GetNumberOfGrindingPassesRequired( 0);

                if (passesRequired != 0)
                {
                    ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_repeat"], 0, 5f, true);
                }
            }
        }

        str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivate_grinding"] + str, 0, 4f, true);
        yield return new WaitForSeconds(6f);

        //Выводим сообщение что надо вернуться
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);
    }

    /// <summary>
    /// Auto help delivers the first looped train. The path to the station is then highlighted and
    /// auto help is paused while the player drives there and uncouples. Auto help then resumes, and
    /// from target 12 the player is told to form a train from the minimap.
    /// </summary>
    private IEnumerator mission_25_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        // Realtime waits ignore Time.timeScale, so the minimap polling below keeps running even
        // while game time is slowed or paused.
        WaitForSecondsRealtime check_period_realtime = new WaitForSecondsRealtime(0.1f);

        yield return check_period;
        yield return check_period; //ждем пока все появится

        StartCoroutine("mission_auto_help");

        while (currentTarget == 0)
        {
            yield return delay; //ждем когда довезем первый (закольцованный) поезд
        }
        yield return delay;

        // Highlights a route from the train's current track to the given station, passing through
        // the listed ids; the ids are passed straight to pathanalizer.
        pathanalizer.highlight_path_to_station(this.train.cur, 1, 10142, this.train.pos, new int[] { 6611, 3698, 6807 });

        yield return delay_5sec;
        StopCoroutine("mission_auto_help");
        //Отправка на станцию.

        while (!pathanalizer.check_wagons_of_maintrain_is_on_station(currentTarget) || this.train.speed > 0.2f)
        {
            yield return delay; //ждем доставки
        }


        //Выдаем сообщение для отцепки
        if (!allowFreeDisconnect)
        {
            string str = " (" + LocalDictionary.dictionary["message_press"] + " «0»)";
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_disconnectfreepress"] + str, 0, 4f, true);
        }
        while (!allowFreeDisconnect)
        {
            yield return delay;
        }

        StartCoroutine("mission_auto_help");

        while (currentTarget < 12) yield return delay;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickthetrainlong"], 0, 5f, true);

        // Both conditions must hold: the minimap is open and its second button is active.
        while (!minimap_enabled || !minimap_button_btn_2.gameObject.activeSelf)
        {
            yield return check_period_realtime;
        }

        // The button label is the localized form_train text in upper case between guillemets.
        string str2 = " «" + LocalDictionary.dictionary["form_train"].ToUpper() + "» ";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_pressbutton"] + str2, 0, 4f, true);
    }

    /// <summary>
    /// Splits the mission's targets once per session and works through the first part with auto
    /// help. Partway through, it asks the player to choose a route; for choice 2 it adds measuring
    /// hints.
    /// </summary>
    private IEnumerator mission_26_help()
    {
        if (first_play)
        {
            first_play = false;
            // The first 29 targets go to targets_2 and the rest to targets_1. For example, 40
            // targets give targets_1 the eleven entries from index 29 to 39. At least 29 targets
            // are needed, or the computed length is negative and the allocation throws. first_play
            // prevents a second split after targets has been replaced.
            targets_1 = new Targets[targets.Length - 29];
            targets_2 = new Targets[29];
            Array.Copy(targets, 29, targets_1, 0, targets_1.Length);
            Array.Copy(targets, 0, targets_2, 0, targets_2.Length);
        }
        targets = targets_1;

        TrackRoughness.TR.SetTrackRoughness(0, 7, 0, 400f, false, 3);
        TrackRoughness.TR.SetTrackRoughness(1, 7, 1, 200f, false, 3);

        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        WaitForSecondsRealtime check_period_realtime = new WaitForSecondsRealtime(0.1f);

        yield return check_period;
        yield return check_period; //ждем пока все появится

        StartCoroutine("mission_auto_help");

        while (currentTarget < 3)
        {
            yield return delay; //ждем когда довезем первый (закольцованный) поезд
        }
        StopCoroutine("mission_auto_help");

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_clickthetrainlong"], 0, 5f, true);

        while (!minimap_enabled || !minimap_button_btn_2.gameObject.activeSelf)
        {
            yield return check_period_realtime;
        }

        string str2 = " «" + LocalDictionary.dictionary["form_loco"].ToUpper() + "» ";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_pressbutton"] + str2, 0, 4f, true);

        while (currentTarget < 4)
        {
            yield return delay; //ждем когда довезем первого потребителя
        }
        
        StartCoroutine("mission_auto_help");

        // Both must hold: currentTarget is exactly 12, and the door progress bar is at least 10%
        // filled.
        while (currentTarget != 12 || open_door_progress.fillAmount < 0.1f)
        {
            yield return delay; //ждем когда довезем закольцованный поезд до отцепления от него вагонов
        }
        StopCoroutine("mission_auto_help");
        while (currentTarget < 13)
        {
            yield return delay;
        }

        // Yes calls ChooseTarget(2) and No calls ChooseTarget(1). The loop below waits until
        // currentTargetArray is no longer -1.
        dialog_window(LocalDictionary.dictionary["target_choose"], LocalDictionary.dictionary["yes"], LocalDictionary.dictionary["no"], delegate { ChooseTarget(2); }, delegate { ChooseTarget(1); });
        while (currentTargetArray == -1) yield return delay;//ждем пока выберут

        StartCoroutine("mission_auto_help");

        if (currentTargetArray == 2)
        {//если идут на экий цех то надо доехать и разогнаться до 10 км/ч, затем измерить скорость.
            while (currentTarget < 19) yield return delay;

            while (this.train.speed < 10f || this.train.increment != 1) yield return delay;

            str2 = " (" + LocalDictionary.dictionary["message_press"] + " «7»)";
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_measure"] + str2, 0, 4f, true);
            yield return delay_5sec;
            //ждем пока они разгонятся до 30 км/ч
            while (this.train.speed < 30)
            {
                yield return check_period;
            }
            //выводим полученное значение скорости при котором нужно мерить КСПВ
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_measure_speed"], 0, 6f, true);
        }
    }

    /// <summary>
    /// Sets the map flag and the last-wagons message distance before auto help starts, so they are
    /// already in place on its first run.
    /// </summary>
    private IEnumerator mission_27_help() // Смена профориентации
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);

        yield return check_period;
        yield return check_period;

        use_map_showed = true;
        dist_to_show_message_about_last_wagons = 1.5f;
        StartCoroutine("mission_auto_help");
    }

    /// <summary>
    /// Shows the go-to-station hint, waits five seconds and then hands over to auto help.
    /// </summary>
    private IEnumerator mission_28_help() // Мойка на посту ДЕЗ
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        yield return check_period;
        yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetstation"], 0, 5f, true);
        yield return delay_5sec;
        StartCoroutine("mission_auto_help");
    }

    /// <summary>
    /// Two cleaning runs. Each run: generate rail dirt, point the arrow at it, prompt switching the
    /// cleaner on near it, prompt switching it off after the target step, and return to the siding.
    /// Before the second run, the cleaner must be at least 99% full of water.
    /// </summary>
    private IEnumerator mission_29_help()
    {
        WaitForSeconds check_period = new WaitForSeconds(0.1f);
        WaitForSeconds check_period_long = new WaitForSeconds(2f);

        yield return check_period;

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_connecttargetwagon_1"], 0, 5f, true);
        StartCoroutine(RailDirtGenerator.RDG.GenerateRaildirt( 6186, 1, 0, -1, 25f));
        while (currentTarget < 1) yield return check_period;
        // The arrow stands 15 units past dirt point 0, on the line from point 1 through point 0,
        // and looks 10% of the way back. For example, point 1 at (0,0,0) and point 0 at (10,0,0)
        // give pos (25,0,0) and look-at (23.5,0,0). If the two points coincide, Normalize returns
        // zero and pos equals point 0.
        Vector3 pos = RailDirtGenerator.RDG.GetRailDirtPositionOnPath(1), posLookAt = RailDirtGenerator.RDG.GetRailDirtPositionOnPath(0);
        pos = posLookAt + Vector3.Normalize(posLookAt-pos)*15;
        posLookAt = Vector3.Lerp(pos, posLookAt, 0.1f);

        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 1f));

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotodirt"], 0, 5f, true);
        yield return check_period;
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_usemap"], 0, 5f, true);
        yield return check_period_long;

        // Two thresholds: at 1 or less the cleaner hint appears, and at 0.45 or less the speed
        // hints follow.
        while (signal_arrow_on_screen.target_dist > 1f)
        {
            yield return check_period;
        }
        string str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_dirtclean"] + str, 0, 4f, true);
        while (signal_arrow_on_screen.target_dist > 0.45f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_work_lower_speed"], 0, 5f, true);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_work_speed_limit"], 0, 5f, true);

        while (currentTarget < 2) yield return check_period;

        // Hides the arrow by passing 0f with the same points, then starts the second dirt field.
        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 0f));
        StartCoroutine(RailDirtGenerator.RDG.GenerateRaildirt( 3779, 1, 0, -1, 25f));
        yield return check_period_long;
        str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivate_dirtclean"] + str, 0, 4f, true);

        // Waits until the cleaner reports it is off before sending the train back.
        while (this.train.GetRailCleanStatus())
        {
            yield return check_period;

        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);
        yield return check_period_long;

        //Отправка
        while (signal_arrow_on_screen.target_dist > 0.3f)
        {
            yield return check_period;
        }
        
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"], 0, 5f, true);
        while (currentTarget < 3) yield return check_period;

        // Recomputed after the second generation, so the arrow uses the positions the generator
        // reports at this point.
        pos = RailDirtGenerator.RDG.GetRailDirtPositionOnPath(1);
        posLookAt = RailDirtGenerator.RDG.GetRailDirtPositionOnPath(0);
        pos = posLookAt + Vector3.Normalize(posLookAt - pos) * 15;
        posLookAt = Vector3.Lerp(pos, posLookAt, 0.1f);

        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 1f));

        //подождем заполнения вагона первого вагона-водовоза водой
        if (this.train.RailCleanerLoad() < 0.99f)
        {
            ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_waitwaterload"], 0, 5f, true);
            while (this.train.RailCleanerLoad() < 0.99f) yield return check_period;
        }

        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gotodirt"], 0, 5f, true);
        yield return check_period_long;
        while (signal_arrow_on_screen.target_dist > 1f)
        {
            yield return check_period;
        }
        str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_activate_dirtclean"] + str, 0, 4f, true);
        while (signal_arrow_on_screen.target_dist > 0.45f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_work_lower_speed"], 0, 5f, true);
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_work_speed_limit"], 0, 5f, true);

        while (currentTarget < 4) yield return check_period;

        StartCoroutine(pathanalizer.SetArrowToShowdirection( pos, posLookAt, 0f));

        str = " (" + LocalDictionary.dictionary["message_press"] + " «5»)";
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_deactivate_dirtclean"] + str, 0, 4f, true);

        while (this.train.GetRailCleanStatus())
        {
            yield return check_period;

        }
        // Unlike the first run, no extra pause comes before the distance polling.
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_gototargetsiding"], 0, 5f, true);

        while (signal_arrow_on_screen.target_dist > 0.3f)
        {
            yield return check_period;
        }
        ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_stoptrainplace"], 0, 5f, true);
    }
}
