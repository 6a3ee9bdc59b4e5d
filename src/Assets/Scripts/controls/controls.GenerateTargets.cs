/*
 * Places free-standing trains at random on station paths and builds the level's targets array,
 * where each entry is a task with a type, a station, a path, a span and the list of wagons it
 * concerns. GenerateTargets runs as a coroutine and works in a fixed order: it sizes and seeds
 * targets, optionally moves trains through SetRandomPositionsOfFreetrains, writes a four-entry
 * block per train, and then passes every entry to processTarget to resolve its wagons. The station
 * search shared by both uses IterateStationAndPath over pathanalizer's station rows, with
 * freetrain_temp as a scratch field. The remaining methods drive the opacity and placement of
 * controller widgets, test car proximity and trigger a restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.UI;

public partial class controls : MonoBehaviour, IDataPersistence
{
    /// <summary>
    /// Hands start-up parameter setup to the player train object; nothing else is touched here.
    /// </summary>
    private void SetTrainParamsAtStart()
    {
        train.SetParamsAtStart();
    }
    /// <summary>
    /// Reports true when either path endpoint lies within two point indices of any of the train's
    /// start points, because the test is a strict difference below 3. For example, with a start
    /// point of 52, point 50 matches and point 49 does not.
    /// </summary>
    bool IsStationInTrainStartPoints(int point1, int point2)
    {
        for (int i = 0; i < train.start_points.Length; i++)
        {
            if (Mathf.Abs(point1 - train.start_points[i]) < 3 || Mathf.Abs(point2 - train.start_points[i]) < 3)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Walks forward cyclically through the path pairs in pathanalizer.stations, where each station
    /// row stores two point indices per path. It stops at the first path with a border endpoint
    /// whose station_type[..][0] equals station_type. The walk begins at pathnum + 1, so the given
    /// path is passed over first.
    /// </summary>
    void IterateStationAndPath(int station_type, int stationnum, int pathnum, out int stationnumout, out int pathnumout)
    {
        while (true)
        {
            pathnum += 1;
            // When the path index runs past the row, the walk moves to the next station, wrapping
            // to 0, and sets pathnum to -1 so the next pass starts at path 0. Example: a row of
            // length 6 holds paths 0..2, and pathnum 3 gives 6 >= 6, which switches the station.
            if (pathnum * 2 >= pathanalizer.stations[stationnum].Length)
            {
                stationnum += 1;
                if (stationnum >= pathanalizer.stations.Length)
                {
                    stationnum = 0;
                }
                pathnum = -1;
            }
            else
            {
                int point1 = pathanalizer.stations[stationnum][pathnum * 2];
                int point2 = pathanalizer.stations[stationnum][pathnum * 2 + 1];

                // Paths where neither endpoint has a border value of plus or minus 1 are skipped
                // without any type test.
                if (Mathf.Abs(pathanalizer.station_border[point1]) != 1 && Mathf.Abs(pathanalizer.station_border[point2]) != 1)
                {
                    continue;
                }
                else
                {
                    // When both endpoints are borders, the second one is the point whose type
                    // decides the match.
                    if (Mathf.Abs(pathanalizer.station_border[point2]) == 1)
                    {
                        point1 = point2;
                    }
                    if (pathanalizer.station_type[point1][0] == station_type)
                    {
                        break;
                    }
                    else
                    {
                        // A type mismatch skips the rest of this station's paths, so each station
                        // is judged by the first bordered path met in it.
                        stationnum += 1;
                        if (stationnum >= pathanalizer.stations.Length)
                        {
                            stationnum = 0;
                        }
                        pathnum = -1;
                    }
                }
            }
        }
        stationnumout = stationnum;
        pathnumout = pathnum;
    }
    /// <summary>
    /// Looks only at trains that carry a MainTrain component. For each, it reads start_cur from the
    /// FreeTrain component on the same object and reports true if it lies within two point indices
    /// of either endpoint.
    /// </summary>
    bool IsStationIsOccupiedBySomeMaintrain(int point1, int point2)
    {
        for (int i = 0; i < trains.Length; i++)
        {
            if (trains[i].GetComponent<MainTrain>() != null)
            {
                int cur = trains[i].GetComponent<FreeTrain>().start_cur;
                if (Mathf.Abs(point1 - cur) < 3 || Mathf.Abs(point2 - cur) < 3)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Moves matching trains to random free station paths in two passes. The first pass releases
    /// their points and hides the short ones. The second searches a spot for each train, sets its
    /// start fields and then claims the point of every active train again.
    /// </summary>
    private void SetRandomPositionsOfFreetrains()
    {
        for (int j = 0; j < trains.Length; j++) { 
        // A train matches if its name contains "FreeTrain" and none of the four excluded
        // substrings. GenerateTargets repeats the same filter both to size targets and to choose
        // which trains get blocks.
        if (trains[j].name.Contains("FreeTrain") && !trains[j].name.Contains("vosstavitelnii")
            && !trains[j].name.Contains("sdpm") 
            && !trains[j].name.Contains("puteizmeritel")
            && !trains[j].name.Contains("rom3m_cisterna"))
        {
                    freetrain_temp = trains[j].GetComponent<FreeTrain>();
                    // Releases the point each matching train holds before any train is moved, so
                    // the old positions are no longer marked while new ones are searched.
                    pathanalizer.deoccupy(freetrain_temp.cur, freetrain_temp.train_id);
                    // Trains with fewer than 40 wagons stay hidden unless the search below finds
                    // them a spot. Longer trains stay active in any case.
                    if (freetrain_temp.Real_wagon_count < 40)
                    {
                        trains[j].SetActive(false);
                    }
                }
        }
        for (int j = 0; j < trains.Length; j++)
        {
            // freetrain_temp is read for every object, including those outside the filter, because
            // the occupy step at the end of this loop uses it for each active one.
            freetrain_temp = trains[j].GetComponent<FreeTrain>();
            if (trains[j].name.Contains("FreeTrain") && !trains[j].name.Contains("vosstavitelnii")
                && !trains[j].name.Contains("sdpm")
                && !trains[j].name.Contains("puteizmeritel")
                    && !trains[j].name.Contains("rom3m_cisterna"))
            {
                float len = freetrain_temp.calculate_train_length();
                float len_for_target;
                int stationnum = -1;
                int pathnum = -1;
                int station1 = -1;
                int path1 = -1;
                bool station_not_found = true;
                int count_try = 0;
                
                // Random start station and path. IterateStationAndPath then advances from there,
                // so the first candidate is the path after this one.
                stationnum = UnityEngine.Random.Range(0, pathanalizer.stations.Length);
                pathnum = UnityEngine.Random.Range(0, pathanalizer.stations[stationnum].Length / 2);
                while (station_not_found)
                {
                    count_try++;
                    // Caps the search at 300 passes. A train that runs out keeps its old fields,
                    // and stays hidden if it was hidden above.
                    if (count_try > 300)
                    {
                        break;
                    }
                    IterateStationAndPath(3, stationnum, pathnum, out stationnum, out pathnum);

                    int point1 = pathanalizer.stations[stationnum][pathnum * 2];
                    int point2 = pathanalizer.stations[stationnum][pathnum * 2 + 1];

                    if (Mathf.Abs(pathanalizer.station_border[point1]) != 1 && Mathf.Abs(pathanalizer.station_border[point2]) != 1)
                    {
                        continue;
                    }
                    else
                    {
                        int point = point1;

                        if (Mathf.Abs(pathanalizer.station_border[point2]) == 1)
                        {
                            point = point2;
                        }
                        // The chosen border point must be of type 3, must not have
                        // electricity_type 3, and its station must have station_usage 0.
                        if (pathanalizer.station_type[point][0] != 3 || pathanalizer.electricity_type[point] == 3 || pathanalizer.station_usage[stationnum] != 0)
                        {
                            continue;
                        }
                        else
                        {
                            // Near one of the player train's start points, the required free
                            // length grows by 100.
                            if(IsStationInTrainStartPoints(point1, point2))
                            {
                                len_for_target = len + 100f;
                            }
                            else
                            {
                                len_for_target = len;
                            }

                            // Paths where a main train starts are left out.
                            if(IsStationIsOccupiedBySomeMaintrain(point1, point2))
                            {
                                continue;
                            }

                            // Asks for a free stretch 20 longer than needed. On success, station1
                            // and path1 are used below as percentages along the segment, since
                            // they are divided by 100.
                            if (pathanalizer.check_path_is_free_between_two_points_and_return_params(false, len_for_target + 20f, 0f, 120f,
                            stationnum, pathnum, out station1, out path1))
                            {
                                station_not_found = false;
                                trains[j].SetActive(true);

                                // Starting from point1, the train runs with increment 1 and uses
                                // station1. With a segment of length 200, station1 = 30 and len =
                                // 80, start_speed is 200*30/100+80+10 = 150. Starting from point2,
                                // it runs with increment -1 and uses 100 - path1 instead.
                                if (Mathf.Abs(pathanalizer.station_border[point1]) == 1)
                                {
                                    freetrain_temp.start_cur = point1;
                                    freetrain_temp.cur = point1;
                                    freetrain_temp.start_speed = Vector3.Distance(pathanalizer.points[point1], pathanalizer.points[point2]) * station1 / 100f + len + 10f;
                                    freetrain_temp.start_increment = 1;
                                    freetrain_temp.increment = 1;
                                }
                                else
                                {
                                    freetrain_temp.start_cur = point2;
                                    freetrain_temp.cur = point2;
                                    freetrain_temp.start_speed = Vector3.Distance(pathanalizer.points[point1], pathanalizer.points[point2]) * (100 - path1) / 100f + len + 10f;
                                    freetrain_temp.start_increment = -1;
                                    freetrain_temp.increment = -1;
                                }
                                // Start() is invoked right after the start fields are written, so
                                // it runs with the new values.
                                freetrain_temp.Start();
                            }
                            else
                            {
                                if (count_try > 300) {
                                    break;
                                }
                            }

                        }

                    }
                }

               
            }
            // Every active object with a FreeTrain component claims its current point. This
            // includes trains that were not moved and those outside the name filter.
            if (freetrain_temp != null && trains[j].activeSelf == true)
            {
                pathanalizer.occupy(freetrain_temp.cur, freetrain_temp.train_id);
            }
        }
    }

    /// <summary>
    /// Coroutine that builds targets across several frames. It ends by calling re_set_targets on
    /// signal_arrow_on_screen and clearing freetrain_temp.
    /// </summary>
    private IEnumerator GenerateTargets()
    {
        int count = 0;
        // Counts the trains that pass the name filter. Each of them gets one four-entry block
        // below.
        for (int j = 0; j < trains.Length; j++)
        {
            if (trains[j].name.Contains("FreeTrain") && !trains[j].name.Contains("vosstavitelnii")
                && !trains[j].name.Contains("sdpm")
                && !trains[j].name.Contains("puteizmeritel")
                    && !trains[j].name.Contains("rom3m_cisterna"))
            {
                count++;
            }
        }
        // The yields in this coroutine spread the work over frames.
        yield return null;
        // A loaded save keeps its freehunt_target_slots_last_index. Otherwise, 21 leading slots
        // are reserved.
        if (!loadedFromSave)
        {
            freehunt_target_slots_last_index = 21;
        }
        // The layout is entry 0, then entries 1 up to freehunt_target_slots_last_index - 1, then
        // four entries per train, then three fixed entries at the end. Example: 5 trains and 21
        // slots give 5*4+3+21 = 44 entries, with train blocks at 21..40 and the fixed entries at
        // 41..43.
        targets = new Targets[count*4+3+ freehunt_target_slots_last_index];
        targets[0] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        for (int j = 1; j < freehunt_target_slots_last_index; j++)
        {
            // Leading slots are filled with type -100 placeholders.
            targets[j] = new Targets(-100, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        }
        // Counting back from the end, the last three entries get types 8, 11 and 12.
        targets[targets.Length - 1] = new Targets(8, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        targets[targets.Length - 2] = new Targets(11, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
        targets[targets.Length - 3] = new Targets(12, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);

        yield return null;
        // Random placement runs after targets is allocated and before the blocks are filled, so
        // the positions read below are the new ones.
        if (random_placement_value != 0)
        {
            SetRandomPositionsOfFreetrains();
        }

        yield return null;
        int index = freehunt_target_slots_last_index;
        for (int j = 0; j < trains.Length; j++)
        {
            if (trains[j].name.Contains("FreeTrain") && !trains[j].name.Contains("vosstavitelnii")
                && !trains[j].name.Contains("sdpm")
                && !trains[j].name.Contains("puteizmeritel")
                    && !trains[j].name.Contains("rom3m_cisterna"))
            {
                freetrain_temp = trains[j].GetComponent<FreeTrain>();
                int stationnum = -1;
                int pathnum = -1;
                int start = -1;
                int end = -1;

                int stationnumcur;
                int pathnumcur;
                int station1cur;
                int path1cur;
                // station_init gives the train's current station and path. The comparison below
                // and the -1 offsets passed to get_station_position_params show these are 1-based.
                pathanalizer.station_init(5, freetrain_temp.cur, freetrain_temp.increment, 1, out stationnumcur, out pathnumcur, out station1cur, out path1cur);
                // The train's length is taken as the distance between its two end positions.
                float length = Vector3.Distance(freetrain_temp.pos, freetrain_temp.pos_for_reverse);
                bool station_not_found = true;
                int count_try = 0;
                int number_of_type_changes = calculate_num_of_type_changes();
                // On sorting-hill levels, many type changes (more than 5, or more than 2 with a
                // half chance) replace the drive-to-station task. The block becomes a type 2 and a
                // type 10 entry for the train plus two empty entries.
                if (level_with_sorting_hill)
                {
                    if(number_of_type_changes > 5 || (number_of_type_changes > 2 && UnityEngine.Random.value > 0.5f))
                        {                  
                        targets[index] = new Targets(2, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);
                        targets[index + 1] = new Targets(10, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);
                        targets[index + 2] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[index + 3] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        yield return null;
                        index = index + 4;
                        yield return null;
                        continue;
                    }
                }

                stationnum = UnityEngine.Random.Range(0, pathanalizer.stations.Length);
                pathnum = UnityEngine.Random.Range(0, pathanalizer.stations[stationnum].Length / 2);
                while (station_not_found)
                {
                    count_try ++;
                    // At most 199 candidates are tried, because the 200th pass breaks out.
                    if(count_try > 199)
                    {
                        break;
                    }
                    IterateStationAndPath(3, stationnum, pathnum, out stationnum, out pathnum);
                   
                    // Skips the path the train is standing on, comparing 0-based indices plus one
                    // with the 1-based current ones.
                    if (stationnum + 1 == stationnumcur && pathnum + 1 == pathnumcur)
                    {
                        continue;
                    }

                    int point = pathanalizer.stations[stationnum][pathnum * 2];

                    // A border value of -10 on the first endpoint switches the test to the second
                    // endpoint.
                    if (pathanalizer.station_border[point] == -10)
                    {
                        point = pathanalizer.stations[stationnum][pathnum * 2+1];
                    }
                    if (pathanalizer.get_current_point_electricity_type(point) == 3)
                    {
                        continue;
                    }
                    else
                    {
                        // A candidate must pass the border, type and usage tests and a
                        // free-stretch check for the train's length. start and end come back as
                        // the free span on the path.
                        if(Mathf.Abs(pathanalizer.station_border[point]) == 1 && pathanalizer.station_type[point][0] == 3 && pathanalizer.station_usage[stationnum] == 0
                            && pathanalizer.check_path_is_free_between_two_points_and_return_params(false, length, 5f, 100f,
                            stationnum, pathnum, out start, out end))
                        {
                            station_not_found = false;
                            // Checks earlier targets from index 3 up to the current block. One on
                            // the same 1-based station and path moves the span to just after that
                            // target's end, keeping its width. Example: a span of 10..40 and an
                            // earlier end of 50 give 51..81, while an earlier end of 75 gives 105,
                            // which is not below 100, so the path is rejected. The path is also
                            // rejected when the earlier end does not lie beyond start.
                            for (int i = 3; (i < index); i++)
                            {
                                if (targets[i].station == stationnum + 1 && targets[i].path == pathnum + 1)
                                {
                                    int d = end - start;
                                    if (targets[i].end + d < 100 && targets[i].end > start)
                                    {
                                        start = (int)targets[i].end + 1;
                                        end = start + d;
                                        if (!pathanalizer.check_station_is_free_between_two_points(stationnum, pathnum, start, end))
                                        {

                                            station_not_found = true;
                                            break;
                                        }
                                        else
                                        {
                                            // The shifted span is kept and later targets are still
                                            // checked, so it can be shifted again.
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        station_not_found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // Yields on every 30th pass that reaches this point.
                        if(count_try % 30 == 0)
                        {
                            yield return null;
                        }
                    }


                }

                // If no path was found, a sorting-hill level with at least one type change gets
                // the type 2 and type 10 block. Otherwise, the four entries are left empty as type
                // 0.
                if (station_not_found)
                {
                    if (number_of_type_changes > 0 && level_with_sorting_hill)
                    {
                        targets[index] = new Targets(2, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);
                        targets[index + 1] = new Targets(10, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);
                        targets[index + 2] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[index + 3] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        yield return null;
                    }
                    else
                    {
                        targets[index] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[index + 1] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[index + 2] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                        targets[index + 3] = new Targets(0, -1, -1, 0, 100, null, "none", -100, -100, -100, 0, false);
                    }
                }

                else
                {
                    // Indices stored in targets are 1-based, matching stationnumcur and
                    // pathnumcur.
                    stationnum += 1;
                    pathnum += 1;

                    // The block is: type 2 for the train, type 1 to the found span with
                    // check_free_part set, type 2 again, and type 1 back to the span the train
                    // occupies now. That last span is computed from its end positions.
                    targets[index] = new Targets(2, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);

                    targets[index + 1] = new Targets(1, stationnum, pathnum, start, end, trains[j], trains[j].name, -100, -100, -100, 0, true);


                    pathanalizer.get_station_position_params(freetrain_temp.pos, freetrain_temp.pos_for_reverse, stationnumcur - 1, pathnumcur - 1, out start, out end);
                    targets[index + 2] = new Targets(2, -1, -1, 0, 100, trains[j], trains[j].name, -100, -100, -100, 0, false);
                    targets[index + 3] = new Targets(1, stationnumcur, pathnumcur, start, end, trains[j], trains[j].name, -100, -100, -100, 0, false);

                }
                index = index+4;

                yield return null;
            }
        }
       
        for (int i = 0; i < targets.Length; i++)
        {
            // check_free_part targets are widened to the whole path, 0..100, here. This happens
            // after the overlap checks above have used their narrower spans.
            if (targets[i].check_free_part)
            {
                targets[i].start = 0;
                targets[i].end = 100;
            }
            processTarget(i);
            // Yields at entries 0, 15, 30 and so on.
            if (i % 15 == 0)
            {
                yield return null;
            }
        }
        signal_arrow_on_screen.re_set_targets();
        // The scratch field is cleared once all entries are processed.
        freetrain_temp = null;
    }
    /// <summary>
    /// Swaps entries pairwise so the range start..end, with both ends inclusive, ends up reversed,
    /// and each move stores a Clone. Example: start 2 and end 6 give (6-2)/2 = 2, so i runs over 2
    /// and 3, swapping 2 with 6 and 3 with 5 while 4 stays put.
    /// </summary>
    private void ReverseTargets(int start, int end)
    {
        Targets t;
        for (int i = start; i < end - (end - start) / 2; i++)
        {
            t = targets[i].Clone();
            targets[i] = targets[end - (i - start)].Clone();
            targets[end - (i - start)] = t.Clone();
        }
    }
    /// <summary>
    /// Fills wagons_tc_full of the entry at index from the entry just before it, so index must be
    /// at least 1. If that entry is type 1, the result is the wagons of its wagons_tc_full that its
    /// wagons_tc leaves out. Otherwise, the result is a copy of its wagons_tc.
    /// </summary>
    private void Set_Wagons_tc_full_For_Reversed(int index)
    {
        int target_index = index - 1;

        int count_to_paste = targets[target_index].wagons_tc.Length;
        if (targets[target_index].type == 1)
        {
            count_to_paste = targets[target_index].wagons_tc_full.Length - targets[target_index].wagons_tc.Length;
        }

        targets[index].wagons_tc_full = new TrainCollisionMain[count_to_paste];

        int cur = 0;
        for (int i = 0; i < count_to_paste; i++)
        {
            if (targets[target_index].type == 1)
            {
                // Before each copy, skips a run of wagons_tc_full entries whose wagon_id matches
                // wagons_tc entries, met in wagons_tc order. Example: with full A,B,C,D and tc
                // A,B, the first pass skips A and B and copies C, and the second pass copies D.
                for (int i_index = 0; i_index < targets[target_index].wagons_tc.Length; i_index++)
                {
                    if (targets[target_index].wagons_tc[i_index].wagon_id == targets[target_index].wagons_tc_full[cur].wagon_id)
                    {
                        cur += 1;
                    }
                }
                targets[index].wagons_tc_full[i] = targets[target_index].wagons_tc_full[cur];
                cur += 1;
            }
            else
            {
                targets[index].wagons_tc_full[i] = targets[target_index].wagons_tc[i];
            }
        }
    }

    /// <summary>
    /// Runs processTarget on each entry in order, in one frame.
    /// </summary>
    private void processAllTargets()
    {
        for (int i = 0; i < targets.Length; i++)
        {
            processTarget(i);
        }
    }
    /// <summary>
    /// Resolves the wagon lists of one entry. An entry bound to a game object reads them from that
    /// object. An unbound entry reads them from markers in targetString, from earlier entries or
    /// from the main train pool.
    /// </summary>
    private void processTarget(int index)
    {
        if (targets[index].gameobject)
        {
            // A type 10 entry takes a snapshot of the train's wagons. Its gameobject is then
            // cleared, so a later pass goes to the unbound branch instead of reading the train
            // again.
            if (targets[index].type == 10)
            {
                // Only the first Real_wagon_count entries of wagon_tc are copied.
                targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                System.Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc, targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                targets[index].wagons_tc_full = targets[index].wagons_tc;

                targets[index].gameobject = null;

                return;
            }
            if (targets[index].type == 8 || targets[index].type == 9)
            {
                // For types 8 and 9 on a DummyTrain, the wagons are the TrainCollisionMain
                // components of the children, in child order. The FreeTrain block below overwrites
                // them if the object carries FreeTrain too.
                if (targets[index].gameobject.GetComponent<DummyTrain>() != null) //тут если DummyTrain то присваиваем []wagons_tc
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.transform.childCount];
                    for (int i = 0; i < targets[index].wagons_tc.Length; i++)
                    {
                        targets[index].wagons_tc[i] = targets[index].gameobject.transform.GetChild(i).GetComponent<TrainCollisionMain>();
                    }

                    targets[index].wagons_tc_full = targets[index].wagons_tc;
                }
            }
            if (targets[index].gameobject.GetComponent<FreeTrain>() != null)
            {
                targets[index].train_id = targets[index].gameobject.GetComponent<FreeTrain>().train_id;
                if (index == 0)
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                    System.Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc, targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);

                }
                else
                {
                    // Two type 2 entries in a row join up: the list becomes the previous entry's
                    // wagons followed by this train's. Example: 3 wagons before and 5 here give 8,
                    // with this train's wagons at 3..7.
                    if (targets[index - 1].type != 2 || targets[index].type != 2)
                    {
                        targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                        System.Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc, targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                    }
                    else
                    {
                        targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count + targets[index - 1].wagons_tc.Length];
                        System.Array.Copy(targets[index - 1].wagons_tc, targets[index].wagons_tc, targets[index - 1].wagons_tc.Length);
                        for (int i = targets[index - 1].wagons_tc.Length; i < targets[index].wagons_tc.Length; i++)
                        {
                            targets[index].wagons_tc[i] = targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc[i - targets[index - 1].wagons_tc.Length];
                        }
                    }
                }

                // From here on, wagons_tc_full and wagons_tc refer to one and the same array.
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
            return;
        }
        else
        {
            // In mission 31, an entry named "train" that is not type 5 is bound to the scene
            // object of that name, and its wagons come from that object's children.
            if(currentMission == 31 && targets[index].type!=5 && targets[index].targetString == "train")
            {
                targets[index].gameobject = GameObject.Find(targets[index].targetString);
                if (targets[index].gameobject.GetComponent<FreeTrain>() != null)
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.transform.childCount];
                    for (int i = 0; i < targets[index].wagons_tc.Length; i++)
                    {
                        targets[index].wagons_tc[i] = targets[index].gameobject.transform.GetChild(i).GetComponent<TrainCollisionMain>();
                    }

                    targets[index].wagons_tc_full = targets[index].wagons_tc;
                }
            }
            // The string tests below are separate ifs, so a string that matches several is handled
            // by each in turn, and the later test overwrites the lists. A "+" joins the named
            // trains' wagons in order. Example: "A+B" with 3 and 5 wagons gives A's wagons at 0..2
            // and B's at 3..7.
            if (targets[index].targetString.Contains("+"))
            {
                int count = 0;
                string[] wagons_object = targets[index].targetString.Split('+');
                for (int j = 0; j < wagons_object.Length; j++)
                {
                    count += GameObject.Find(wagons_object[j]).GetComponent<FreeTrain>().Real_wagon_count;
                }
                int cur = 0;
                targets[index].wagons_tc = new TrainCollisionMain[count];
                for (int j = 0; j < wagons_object.Length; j++)
                {
                    freetrain_temp = GameObject.Find(wagons_object[j]).GetComponent<FreeTrain>();
                    Array.Copy(freetrain_temp.wagon_tc, 0, targets[index].wagons_tc, cur, freetrain_temp.Real_wagon_count);
                    cur += freetrain_temp.Real_wagon_count;
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
            // A "|rev" string binds the named train and takes its wagons in reverse order.
            if (targets[index].targetString.Contains("|rev"))
            {
                targets[index].gameobject = GameObject.Find(targets[index].targetString.Replace("|rev", ""));
                targets[index].wagons_tc = new TrainCollisionMain[targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count];
                System.Array.Copy(targets[index].gameobject.GetComponent<FreeTrain>().wagon_tc, targets[index].wagons_tc, targets[index].gameobject.GetComponent<FreeTrain>().Real_wagon_count);
                System.Array.Reverse(targets[index].wagons_tc);
                targets[index].wagons_tc_full = targets[index].wagons_tc;
            }
            // "Last" picks wagons from the nearest type 2 entry before this one, or from entry 0
            // if there is none.
            if (targets[index].targetString.Contains("Last"))
            {
                int start = 0;
                int end = 0;
                int target_index = 0;
                for (int i = index - 1; i >=0; i--)
                {
                    if (targets[i].type == 2)
                    {
                        target_index = i; break;
                    }
                }
                string[] lastcar = targets[index].targetString.Split('|');
                // Three forms are read. "Last" alone takes every wagon. "Last|n" takes the last n
                // wagons. "Last|a|b" takes a through b inclusive. Example: with 10 wagons,
                // "Last|3" gives start 7 and end 9.
                if (lastcar.Length == 1)
                {
                    start = 0; end = targets[target_index].wagons_tc.Length - 1;
                }
                if (lastcar.Length == 2)
                {
                    start = targets[target_index].wagons_tc.Length - int.Parse(lastcar[1]); end = targets[target_index].wagons_tc.Length - 1;
                }
                if (lastcar.Length == 3)
                {
                    start = int.Parse(lastcar[1]);
                    end = int.Parse(lastcar[2]);
                }

                targets[index].wagons_tc = new TrainCollisionMain[end - start + 1];
                int cur = 0;
                for (int i = start; i <= end; i++)
                {
                    targets[index].wagons_tc[cur] = targets[target_index].wagons_tc[i];
                    cur++;
                }
                // In free hunt mode, the full list equals the selection, and the parent names of
                // the selected wagons are appended to targetString once each.
                if (free_hunt_mode)
                {
                    targets[index].wagons_tc_full = targets[index].wagons_tc;

                    //добавление номера поезда к строке цели
                    for (int i = 0; i < targets[index].wagons_tc.Length; i++)
                    {
                        if(targets[index].targetString.Contains(targets[index].wagons_tc[i].transform.parent.name) == false)
                        {
                            targets[index].targetString += " " + targets[index].wagons_tc[i].transform.parent.name;
                        }
                    }
                }
                else
                {
                    // Outside free hunt mode, the full list holds the source's wagons from 0
                    // through end.
                    targets[index].wagons_tc_full = new TrainCollisionMain[end + 1];
                    cur = 0;
                    for (int i = 0; i <= end; i++)
                    {
                        targets[index].wagons_tc_full[cur] = targets[target_index].wagons_tc[i];
                        cur++;
                    }
                }
            }
            // "From|k" copies the wagons of entry k, prefixed by the previous entry's wagons when
            // that entry is type 2. The return skips the type 6 test.
            if (targets[index].targetString.Contains("From"))
            {
                int index_to_change = int.Parse(targets[index].targetString.Split('|')[1]);
                if (targets[index - 1].type != 2)
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index_to_change].wagons_tc.Length];
                    System.Array.Copy(targets[index_to_change].wagons_tc, targets[index].wagons_tc, targets[index_to_change].wagons_tc.Length);
                }
                else
                {
                    targets[index].wagons_tc = new TrainCollisionMain[targets[index_to_change].wagons_tc.Length + targets[index - 1].wagons_tc.Length];
                    System.Array.Copy(targets[index - 1].wagons_tc, targets[index].wagons_tc, targets[index - 1].wagons_tc.Length);
                    for (int i = targets[index - 1].wagons_tc.Length; i < targets[index].wagons_tc.Length; i++)
                    {
                        targets[index].wagons_tc[i] = targets[index_to_change].wagons_tc[i - targets[index - 1].wagons_tc.Length];
                    }
                }
                targets[index].wagons_tc_full = targets[index].wagons_tc;
                return;
            }
            // A type 6 entry is filled only while its wagons_tc is null. The source is the entry
            // numbered in its path field, or the previous entry when path is -1.
            if (targets[index].type == 6)
            {
                if (index > 0 && targets[index].wagons_tc == null)
                {
                    targets[index].gameobject = GetMaintrainGameobjectFromPoolByName(targets[index].targetString);

                    int index_to_change = targets[index].path == -1 ? index - 1 : targets[index].path;

                    targets[index].wagons_tc = new TrainCollisionMain[targets[index_to_change].wagons_tc.Length];
                    System.Array.Copy(targets[index_to_change].wagons_tc, targets[index].wagons_tc, targets[index_to_change].wagons_tc.Length);
                    targets[index].wagons_tc_full = targets[index].wagons_tc;
                }
            }
        }
    }
    /// <summary>
    /// Sets the alpha on the image and hides its object below 0.001, showing it otherwise.
    /// </summary>
    public void set_rotation_switch_controller_opacity(float opacity)
    {
        rotation_switch_color.a = opacity;
        switch_rotation_image.color = rotation_switch_color;
        if (opacity < 0.001)
        {
            switch_rotation_image.gameObject.SetActive(false);
        }
        else
        {
            switch_rotation_image.gameObject.SetActive(true);
        }

    }
    /// <summary>
    /// Fades the sort type widget. Below 0.001 it hides both objects. Otherwise it updates the
    /// label and places the panel above the wagon at the disconnect point.
    /// </summary>
    public void set_sort_type_controller_opacity(float opacity)
    {
        sort_type_color.a = opacity;
        sort_type_image.color = sort_type_color;
        type_set_interface.alpha = opacity;
        if (opacity < 0.001f)
        {
            if (sort_type_image.gameObject.activeSelf)
            {
                sort_type_image.gameObject.SetActive(false);
                type_set_interface.gameObject.SetActive(false);
            }
        }
        else
        {
           
            // The inverted flag is recomputed only when requested. It is true if any wagon from
            // freetrain_start_index up to Real_wagon_count - 1 belongs to freetrainMirror.
            if (inverted_index_wagon_need_recalculate)
            {
                inverted_index_wagon = false;
                for (int i = train.freetrain_start_index; i < train.Real_wagon_count; i++)
                {
                    if (train.wagon_tc[i].train_id == train.freetrainMirror.train_id)
                    {
                        inverted_index_wagon = true;
                        break;
                    }
                }
                inverted_index_wagon_need_recalculate = false;
            }

            // When inverted, the wagon one before disconnect_index is used, clamped at 0.
            if (inverted_index_wagon)
            {
                typeIndex = train.disconnect_index-1;
                if (typeIndex < 0)
                {
                    typeIndex = 0;
                }
            }
            else
            {
                typeIndex = train.disconnect_index;
            }

            // The text is assigned only when it changes.
            if (text_type.text != typeString[(int)train.wagon_tc[typeIndex].userType])
            {
                text_type.text = typeString[(int)train.wagon_tc[typeIndex].userType];
            }
            // The anchor is (a+b+up*2)*0.5, which is the wagon midpoint raised by one unit. Screen
            // coordinates are divided by the canvas scale and shifted by half the canvas size.
            // Example: a 1920x1080 canvas at scale 1 maps screen point (960,540) to (0,0).
            Vector2 viewportPosition = RectTransformUtility.WorldToScreenPoint(maincamera, (train.wagon_pos[typeIndex] + train.wagon_pos_2[typeIndex] + Vector3.up * 2) * 0.5f);
            type_set_interface_rect.anchoredPosition = (viewportPosition / canvas.scaleFactor) - canvasRect.sizeDelta / 2;
            if (!type_set_interface.gameObject.activeSelf)
            {
                type_set_interface.gameObject.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Returns true at the first enabled car with a different car_id whose squared distance is
    /// below 90, that is, closer than about 9.49 units.
    /// </summary>
    public bool CheckIfOtherCarNear(int car_id, Vector3 pos)
    {
        bool other_car_near = false;
        for (int i = 0; i < cars.Length; i++)
        {
            if (cars[i].car_id != car_id && (Vector3.SqrMagnitude(cars[i].pos - pos) < 9 * 10) && cars[i].CheckCarEnabled())
            {
                other_car_near = true;
                break;
            }
        }
        return other_car_near;
    }

    /// <summary>
    /// Only outside freeplay and after a collision, schedules quick_restart by name after 0.01
    /// seconds.
    /// </summary>
    public void restart_after_ads()
    {
        if (!freeplay && train.train_collided)
        {
            Invoke("quick_restart", 0.01f);
        }
    }
}
