/*
 * Chooses which branch a train takes beyond the semaphore at point cur and sets the switches on
 * the way. The two set_switch_to_free_way_and_find_next_block_point methods return the chosen
 * block point and, through next_semaphore, the semaphore at the same branch index. Their rules
 * come from switch_to_station_type_3, from checkoccupation_and_reservation, from random draws and
 * from the current switch states. The two check_if_need_to_turn methods flip the first switch away
 * from branches that checkoccupation_by_blocker flags. Only when that changes the switch do they
 * re-apply the next block's occupation or reservation to the point after cur. All of them read and
 * write the class's shared arrays: semaphore, the next and prev lists, switch_state, paths and
 * paths_reserve.
 */
using UnityEngine;

public partial class PathAnalizer : MonoBehaviour {

    /// <summary>
    /// Moves the first switch past the semaphore at point cur away from a branch that
    /// checkoccupation_by_blocker flags. Then switch_to_station_type_3 values 3 and 4 force it to
    /// state 0 or 1. Only a switch that ends in a state different from its starting state triggers
    /// the hand-over of the next block's holder to the point after cur.
    /// </summary>
    public void check_if_need_to_turn_electric(int cur, int increment, int train_id) {

        int p;
        bool need_to_turn = false;


        // Increment 1 works on the semaphore's next-side lists; any other value uses the prev
        // side, where values 3 and 4 are never applied.
        if (increment==1) {

            // With a single block point there is no switch to choose, so nothing moves and
            // need_to_turn stays false.
            if (semaphore_next_block_point[semaphore[cur]].Length>1) {

                // State before any change, compared afterwards to detect a real flip.
                var s = switch_state[semaphore_switches_next[semaphore[cur]][0]];


                if (checkoccupation_by_blocker(semaphore_next_block_point[semaphore[cur]][0])) {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                }
                // This check runs after the one for point 0, so when both branch points are
                // flagged the switch ends in state 0.
                if (checkoccupation_by_blocker(semaphore_next_block_point[semaphore[cur]][1])) {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                }

                // Applied after the blocker checks, so values 3 and 4 override them. For example,
                // value 4 with branch 1 flagged still ends in state 1.
                if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3) {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                } else if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 4) {
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                }


                // Setting the same state again leaves need_to_turn false.
                if (s != switch_state[semaphore_switches_next[semaphore[cur]][0]]) {
                    need_to_turn = true;
                }

            }

        } else {

            // Mirror of the next-side logic using the prev lists, without the value 3/4 override.
            if (semaphore_prev_block_point[semaphore[cur]].Length>1) {

                var a = switch_state[semaphore_switches_prev[semaphore[cur]][0]];

                if (checkoccupation_by_blocker(semaphore_prev_block_point[semaphore[cur]][0])) {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                }
                if (checkoccupation_by_blocker(semaphore_prev_block_point[semaphore[cur]][1])) {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                }

                if (a != switch_state[semaphore_switches_prev[semaphore[cur]][0]]) {
                    need_to_turn = true;
                }

            }

        }

        // After a flip, the block containing the next point p is searched for whatever currently
        // holds it, and that holder is applied to p.
        if (need_to_turn) {

            int b;
            int b2 = 0;

            int c = -1;
            int d = -1;

            // p is the point after cur in the direction given by increment.
            get_next_point(cur, increment, out p, out b2);

            // The first path of the block whose paths value is above -1 ends the search. Until
            // then, each non-negative paths_reserve value overwrites d, so the last reserved path
            // seen wins. Example: paths -1,-1 with reserves 4,7 give c=-1 and d=7.
            for (int i=0;i< block_paths[points_block[p]].Length;i++) {

                if (paths[block_paths[points_block[p]][i]] > -1) {
                    c = paths[block_paths[points_block[p]][i]];
                    break;
                } else {

                    b = paths_reserve[block_paths[points_block[p]][i]];

                    if (b > -1) {
                        d = b;
                    }

                }


            }


            // Occupation takes precedence over reservation; with neither found, p is left
            // untouched.
            if (c > -1) {

                occupy(p, c);

            } else if (d > -1) {

                reserve(p, d);

            }


        }

    }


    /// <summary>
    /// Same steps as check_if_need_to_turn_electric, except that switch_to_station_type_3 is never
    /// consulted. The final switch state comes from the blocker checks alone.
    /// </summary>
    public void check_if_need_to_turn(int cur, int increment, int train_id) {

        int p;
        bool need_to_turn = false;


        if (increment==1) {

            if (semaphore_next_block_point[semaphore[cur]].Length>1) {

                var s = switch_state[semaphore_switches_next[semaphore[cur]][0]];


                if (checkoccupation_by_blocker(semaphore_next_block_point[semaphore[cur]][0])) {
                    //make switch to second state
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                }
                // Runs after the point 0 check, so when both branches are flagged the switch ends
                // in state 0.
                if (checkoccupation_by_blocker(semaphore_next_block_point[semaphore[cur]][1])) {
                    //make switch to first state
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                }

                // A flip is detected only by comparing with the state saved before the checks.
                if (s != switch_state[semaphore_switches_next[semaphore[cur]][0]]) {
                    need_to_turn = true;
                }

            }

        } else {

            // Prev-side mirror used whenever increment is not 1.
            if (semaphore_prev_block_point[semaphore[cur]].Length>1) {

                var a = switch_state[semaphore_switches_prev[semaphore[cur]][0]];

                if (checkoccupation_by_blocker(semaphore_prev_block_point[semaphore[cur]][0])) {
                    //make switch to second state
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                }
                if (checkoccupation_by_blocker(semaphore_prev_block_point[semaphore[cur]][1])) {
                    //make switch to first state
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                }

                if (a != switch_state[semaphore_switches_prev[semaphore[cur]][0]]) {
                    need_to_turn = true;
                }

            }

        }

        // Same hand-over as in the electric variant: an occupation found in p's block wins,
        // otherwise the last reservation seen.
        if (need_to_turn) {

            int b;
            int b2 = 0;

            int c = -1;
            int d = -1;

            get_next_point(cur, increment, out p, out b2);

            // The loop stops at the first occupied path; reservations met before it are remembered
            // in d.
            for (int i=0;i< block_paths[points_block[p]].Length;i++) {

                if (paths[block_paths[points_block[p]][i]] > -1) {
                    c = paths[block_paths[points_block[p]][i]];
                    break;
                } else {

                    b = paths_reserve[block_paths[points_block[p]][i]];

                    if (b > -1) {
                        d = b;
                    }

                }


            }


            if (c > -1) {

                occupy(p, c);

            } else if (d > -1) {

                reserve(p, d);

            }


        }

    }

    /// <summary>
    /// Returns the block point train_id should head for after the semaphore at cur, with
    /// next_semaphore set from the same branch index. Increment 1 uses the next-side lists and the
    /// switch_to_station_type_3 rules. The reversing case uses the prev side with only the electric
    /// 3/4 rules. Plain backward travel adds a probe along branch 1 or a switch_next_path test. In
    /// the first two cases a busy next block leaves the switches alone and follows their current
    /// states.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority(int cur, int increment, int train_id, bool is_electric, bool reversing, bool not_turn_to_station, out int next_semaphore) {

        int s = 0;
        int ttt;
        int tte;

        int bb;
        int sw = 0;

        // Only ttt is used here; ttt and tte are both reused later for other points.
        get_next_point(cur, increment, out ttt, out tte);

        // sw becomes 1 if any path of that next block is occupied, or reserved by a train other
        // than train_id. A reservation held by train_id itself keeps sw at 0.
        for (int i=0;i< block_paths[points_block[ttt]].Length;i++) {

            if (paths[block_paths[points_block[ttt]][i]] > -1) {
                sw = 1;
                break;
            } else {

                if (paths_reserve[block_paths[points_block[ttt]][i]] != train_id && paths_reserve[block_paths[points_block[ttt]][i]] != -1) {
                    sw = 1;
                    break;
                }

            }

        }

        if (increment==1) {

            // Switches are only chosen when there is more than one branch and the next block is
            // free for this train. Otherwise control drops to the follow-current-state code below.
            if (semaphore_next[semaphore[cur]].Length>1 && sw == 0) {

                // A first switch not marked in switch_in_same_direction goes to state 0 and branch
                // 0 in the else below, with no occupancy check.
                if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]]) {

                    // Value 0 skips all these rules and goes straight to the scan loop.
                    if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] > 0) {

                        // Random.value lies in [0,1], so value 2 takes branch 1 about half the
                        // time. The other half falls through the chain, where no later value test
                        // matches 2, into the scan loop.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 2 && Random.value>0.5f) {

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                            next_semaphore = semaphore_next[semaphore[cur]][1];
                            ttt = semaphore_next_block_point[semaphore[cur]][1];
                            return ttt;

                        } else if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 5) {//В любом случае, для грузовых ставим на БП

                            // Returns branch 0 without looking at whether its block point is
                            // occupied.
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                            ttt = semaphore_next_block_point[semaphore[cur]][0];
                            next_semaphore = semaphore_next[semaphore[cur]][0];
                            return ttt;

                        } else if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 6 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 8 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 9) {//В любом случае, для локомотива ставим на ВП

                            // Values 6, 8 and 9 likewise ignore occupancy and always take branch
                            // 1.
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                            next_semaphore = semaphore_next[semaphore[cur]][1];
                            ttt = semaphore_next_block_point[semaphore[cur]][1];
                            return ttt;

                        } else if (is_electric) {

                            // For electric trains, 3 means branch 0 and 4 means branch 1; any
                            // other value falls through.
                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return ttt;

                            } else if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 4) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                return ttt;

                            }

                        } else {

                            // For non-electric trains, value 4 has no effect and value 3 picks
                            // branch 1 with a probability of about 0.65. Otherwise it falls
                            // through to the scan loop.
                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3 && Random.value > 0.35f) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                return ttt;

                            }

                        }

                        bool rub = false;

                        // Values 1 and 7 keep branch 0 when not_turn_to_station is set, or when
                        // every side branch (index 1 and up) reports true from
                        // checkoccupation_and_reservation.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 7) {//Для пассажирских и для стандартов делай 50:50

                            if (not_turn_to_station) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return ttt;

                            }

                            // rub ends true only if every side point reports true; the first one
                            // that reports false stops the loop with rub false. If the array has
                            // one entry, the loop doesn't run and rub stays false.
                            for (int c=1;c< semaphore_next_block_point[semaphore[cur]].Length;c++) {

                                if (!checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][c], train_id)) {
                                    rub = false;
                                    break;
                                } else {
                                    rub = true;
                                }

                            }

                            if (rub) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return ttt;

                            }

                        }

                    }

                    // Scan loop over the chain of switches. Each switch whose branch point i
                    // reports true is set to 1 to pass it by; the first usable point gets its
                    // switch set to 0 and is returned. Example with two switches and three points:
                    // point 0 reports true, so switch 0 goes to 1; point 1 reports false, so
                    // switch 1 goes to 0 and point 1 is returned.
                    for (int i=0;i< semaphore_switches_next[semaphore[cur]].Length;i++) {

                        s = i;

                        ttt = semaphore_next_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_next[semaphore[cur]][i];

                        if (checkoccupation_and_reservation(ttt, train_id)) {

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);

                            continue;

                        }

                        // Value 1 always skips point 0, even when it is free. Reaching here means
                        // rub was false, so branch 0 is avoided in favour of the side points.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 && i == 0) {

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);

                            continue;

                        }


                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);

                        return ttt;

                    }

                    // When every branch point was passed by, all switches are in state 1 and s+1
                    // is the final point beyond the chain. For example, two switches give point 2.
                    ttt = semaphore_next_block_point[semaphore[cur]][s+1];
                    next_semaphore = semaphore_next[semaphore[cur]][s+1];
                    return ttt;

                } else {

                    // Switch not in the same direction: branch 0, with no occupancy check.
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                    ttt = semaphore_next_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_next[semaphore[cur]][0];
                    return ttt;

                }

            }

            // Follow-current-state path: counts the leading switches already in state 1 and takes
            // the point at that index, moving nothing. For example, states 1,1,0 give s=2; with a
            // single branch, s stays 0.
            s = 0;

            if (semaphore_next[semaphore[cur]].Length>1) {

                for (int i=0;i< semaphore_switches_next[semaphore[cur]].Length;i++) {

                    if (switch_state[semaphore_switches_next[semaphore[cur]][i]] != 1) { break; }
                    s++;

                }

            }

            ttt = semaphore_next_block_point[semaphore[cur]][s];
            next_semaphore = semaphore_next[semaphore[cur]][s];
            return ttt;

        } else if (reversing) {

            // The reversing case uses the prev-side lists and applies only the electric 3/4 rules
            // before the same scan loop. There is no value-1 skip and no random choice here.
            if (semaphore_prev[semaphore[cur]].Length>1 && sw == 0) {

                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]]) {

                    if (is_electric) {

                        if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                            ttt = semaphore_prev_block_point[semaphore[cur]][0];
                            next_semaphore = semaphore_prev[semaphore[cur]][0];
                            return ttt;

                        } else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                            ttt = semaphore_prev_block_point[semaphore[cur]][1];
                            next_semaphore = semaphore_prev[semaphore[cur]][1];
                            return ttt;

                        }

                    }

                    // Same scan loop as on the next side: busy points are passed by setting their
                    // switch to 1, and the first free one is returned with its switch at 0.
                    for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                        s = i;

                        ttt = semaphore_prev_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_prev[semaphore[cur]][i];

                        if (checkoccupation_and_reservation(ttt, train_id)) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);

                            continue;

                        }


                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);

                        return ttt;

                    }

                    // All points passed: the point beyond the last switch, with every switch left
                    // at 1.
                    ttt = semaphore_prev_block_point[semaphore[cur]][s+1];
                    next_semaphore = semaphore_prev[semaphore[cur]][s+1];
                    return ttt;

                } else {

                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                    ttt = semaphore_prev_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                    return ttt;

                }

            }

            // Next block busy or a single branch: current switch states decide the point, as on
            // the next side.
            s = 0;

            if (semaphore_prev[semaphore[cur]].Length>1) {

                for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                    if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] != 1) { break; }
                    s++;

                }

            }

            ttt = semaphore_prev_block_point[semaphore[cur]][s];
            next_semaphore = semaphore_prev[semaphore[cur]][s];
            return ttt;



        } else {

            // Plain backward travel has no sw check, so switches are chosen here even when the
            // next block is busy.
            if (semaphore_prev[semaphore[cur]].Length>1) {

                // The electric 3/4 rules are checked before switch_in_same_direction, so they
                // apply to either kind of switch.
                if (is_electric) {

                    if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];
                        return ttt;

                    } else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];
                        return ttt;

                    }

                }

                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]]) {

                    // A chain of several switches gets the scan loop; a single switch instead
                    // probes the track behind branch 1.
                    if (semaphore_switches_prev[semaphore[cur]].Length > 1) {

                        for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                            s = i;

                            ttt = semaphore_prev_block_point[semaphore[cur]][i];
                            next_semaphore = semaphore_prev[semaphore[cur]][i];

                            if (checkoccupation_and_reservation(ttt, train_id)) {

                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);

                                continue;

                            }


                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);

                            return ttt;

                        }

                        ttt = semaphore_prev_block_point[semaphore[cur]][s+1];
                        next_semaphore = semaphore_prev[semaphore[cur]][s+1];
                        return ttt;

                    }

                    // tte is the point at index 1 of this switch's switch_next row, and bb is the
                    // switch found there through is_switch.
                    tte = switch_next[semaphore_switches_prev[semaphore[cur]][0], 1];
                    bb = is_switch[tte];

                    var enter = checkoccupation_and_reservation(tte, train_id);

                    bool bbb = false;

                    // Up to three probe steps. Stop as soon as a probed point reports true; while
                    // the switch at the probe is marked same-direction, move on through its
                    // index-0 neighbour. Reaching a switch not so marked sets bbb. Example: the
                    // first probe reports false and its switch is not same-direction, so bbb is
                    // true.
                    for (int j=0;j<3;j++) {

                        if (enter) { break; }


                        if (switch_in_same_direction[bb]) {

                            tte = switch_next[bb, 0];
                            bb = is_switch[tte];
                            enter = checkoccupation_and_reservation(tte, train_id);

                        } else {
                            bbb = true;
                            break;
                        }


                    }

                    // Branch 1 only when the probe met a non-same-direction switch before any
                    // point reported true. A hit, or three steps with neither, gives branch 0.
                    if (bbb) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];

                    } else {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];

                    }


                    return ttt;

                }

                // For a switch not in the same direction, switch_next_path names a path to test. A
                // value of -1 means there is none, and control goes to the default below.
                if (switch_next_path[semaphore_switches_prev[semaphore[cur]][0]] != -1) {

                    // If that path is occupied or reserved by any train, the train stays on branch
                    // 0; if the path is free, it goes to branch 1.
                    if (paths[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1 || paths_reserve[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];

                    } else {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];

                    }

                    return ttt;

                }

            }

            // Default: point 0 and its semaphore, with no switch moved.
            ttt = semaphore_prev_block_point[semaphore[cur]][0];
            next_semaphore = semaphore_prev[semaphore[cur]][0];
            return ttt;

        }

    }

    /// <summary>
    /// Makes the same choice as set_switch_to_free_way_and_find_next_block_point_station_3_priority
    /// but has no not_turn_to_station shortcut. It also reports whether the increment-1 scan loop
    /// picked a free point whose next point in the chain is free too. In that case sw is reused: it
    /// starts as the busy-next-block flag and is set to 1 whenever a type rule falls through
    /// without returning.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_3_priority_service(int cur, int increment, int train_id, bool is_electric, bool reversing, out int next_semaphore, out bool was_switch_in_same_direction) {

        // Assigned first so every return path has a value; only the increment-1 scan loop can set
        // it to true.
        was_switch_in_same_direction = false;

        int s = 0;
        int ttt;
        int tte;

        int bb;
        int sw = 0;

        get_next_point(cur, increment, out ttt, out tte);

        // Same busy test as the other method: sw is 1 if a path is occupied or reserved by another
        // train.
        for (int i=0;i< block_paths[points_block[ttt]].Length;i++) {

            if (paths[block_paths[points_block[ttt]][i]] > -1) {
                sw = 1;
                break;
            } else {

                if (paths_reserve[block_paths[points_block[ttt]][i]] != train_id && paths_reserve[block_paths[points_block[ttt]][i]] != -1) {
                    sw = 1;
                    break;
                }

            }

        }

        if (increment==1) {

            if (semaphore_next[semaphore[cur]].Length>1 && sw == 0) {

                if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]]) {

                    if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] > 0) {

                        // Value 2 still picks branch 1 about half the time. When it doesn't, sw is
                        // set to 1, so the flag can no longer be raised.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 2) {

                            if (Random.value > 0.5f) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                ttt = semaphore_next_block_point[semaphore[cur]][1];

                                return ttt;

                            }

                            sw = 1;

                        }

                        // Returns branch 0 whatever the occupancy of its block point.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 5) {//В любом случае, для грузовых ставим на БП

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                            ttt = semaphore_next_block_point[semaphore[cur]][0];
                            next_semaphore = semaphore_next[semaphore[cur]][0];
                            return ttt;

                        }

                        // Values 6, 8 and 9 always take branch 1, without an occupancy check.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 6 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 8 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 9) {//В любом случае, для локомотива ставим на ВП

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                            next_semaphore = semaphore_next[semaphore[cur]][1];
                            ttt = semaphore_next_block_point[semaphore[cur]][1];
                            return ttt;

                        }

                        // Every value above 0 that gets past the returns above reaches either this
                        // branch or its else, and both end by setting sw to 1. So the flag can
                        // only come out true for value 0.
                        if (is_electric) {

                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return ttt;

                            }

                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 4) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                return ttt;

                            }

                            sw = 1;

                        } else {

                            // Non-electric value 3 picks branch 1 with a probability of about
                            // 0.65.
                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3 && Random.value > 0.35f) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                return ttt;

                            }

                            sw = 1;

                        }

                        bool rub = false;

                        // Rule for values 1 and 7: branch 0 only when every side point reports
                        // true; otherwise sw is set to 1 again, which it already is.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 || switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 7) {//Для пассажирских и для стандартов делай 50:50

                            for (int c=1;c< semaphore_next_block_point[semaphore[cur]].Length;c++) {

                                if (!checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][c], train_id)) {
                                    rub = false;
                                    break;
                                } else {
                                    rub = true;
                                }

                            }

                            if (rub) {

                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                ttt = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return ttt;

                            }

                            sw = 1;

                        }

                    }

                    // Scan loop as in the other method, plus the flag check just before a point is
                    // returned.
                    for (int i=0;i< semaphore_switches_next[semaphore[cur]].Length;i++) {

                        s = i;

                        ttt = semaphore_next_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_next[semaphore[cur]][i];

                        if (checkoccupation_and_reservation(ttt, train_id)) {

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);

                            continue;

                        }

                        // Value 1 always skips point 0, so point 0 is never returned for value 1.
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 && i == 0) {

                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);

                            continue;

                        }

                        // Raised only while sw is 0 and the point after the chosen one (index i+1)
                        // reports false. Example with value 0: points 0 and 1 both free, so point
                        // 0 is returned and the flag is set.
                        if (sw == 0 && !checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][i+1], train_id)) {
                            was_switch_in_same_direction = true;
                        }

                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);

                        return ttt;

                    }

                    // All points passed: the final point beyond the chain, and the flag stays
                    // false.
                    ttt = semaphore_next_block_point[semaphore[cur]][s+1];
                    next_semaphore = semaphore_next[semaphore[cur]][s+1];
                    return ttt;

                } else {

                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                    ttt = semaphore_next_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_next[semaphore[cur]][0];
                    return ttt;

                }

            }

            // Follow-current-state path: the count of leading switches in state 1 picks the point,
            // and nothing is moved.
            s = 0;

            if (semaphore_next[semaphore[cur]].Length>1) {

                for (int i=0;i< semaphore_switches_next[semaphore[cur]].Length;i++) {

                    if (switch_state[semaphore_switches_next[semaphore[cur]][i]] != 1) { break; }
                    s++;

                }

            }

            ttt = semaphore_next_block_point[semaphore[cur]][s];
            next_semaphore = semaphore_next[semaphore[cur]][s];
            return ttt;

        } else if (reversing) {

            // The reversing case is identical to the other method, and the flag stays false
            // throughout.
            if (semaphore_prev[semaphore[cur]].Length>1 && sw == 0) {

                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]]) {

                    if (is_electric) {

                        if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                            ttt = semaphore_prev_block_point[semaphore[cur]][0];
                            next_semaphore = semaphore_prev[semaphore[cur]][0];
                            return ttt;

                        }

                        if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                            ttt = semaphore_prev_block_point[semaphore[cur]][1];
                            next_semaphore = semaphore_prev[semaphore[cur]][1];
                            return ttt;

                        }

                    }

                    for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                        s = i;

                        ttt = semaphore_prev_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_prev[semaphore[cur]][i];

                        if (checkoccupation_and_reservation(ttt, train_id)) {

                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);

                            continue;

                        }


                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);

                        return ttt;

                    }

                    ttt = semaphore_prev_block_point[semaphore[cur]][s+1];
                    next_semaphore = semaphore_prev[semaphore[cur]][s+1];
                    return ttt;

                } else {

                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                    ttt = semaphore_prev_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                    return ttt;

                }

            }

            // Current switch states decide the point, with no switch moved.
            s = 0;

            if (semaphore_prev[semaphore[cur]].Length>1) {

                for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                    if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] != 1) { break; }
                    s++;

                }

            }

            ttt = semaphore_prev_block_point[semaphore[cur]][s];
            next_semaphore = semaphore_prev[semaphore[cur]][s];
            return ttt;

        } else {

            // Plain backward travel is identical to the other method: electric rules first, then
            // the scan loop or the branch-1 probe.
            if (semaphore_prev[semaphore[cur]].Length>1) {

                if (is_electric) {

                    if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];
                        return ttt;

                    }

                    if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];
                        return ttt;

                    }

                }

                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]]) {

                    if (semaphore_switches_prev[semaphore[cur]].Length > 1) {

                        for (int i=0;i< semaphore_switches_prev[semaphore[cur]].Length;i++) {

                            s = i;

                            ttt = semaphore_prev_block_point[semaphore[cur]][i];
                            next_semaphore = semaphore_prev[semaphore[cur]][i];

                            if (checkoccupation_and_reservation(ttt, train_id)) {

                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);

                                continue;

                            }


                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);

                            return ttt;

                        }

                        ttt = semaphore_prev_block_point[semaphore[cur]][s+1];
                        next_semaphore = semaphore_prev[semaphore[cur]][s+1];
                        return ttt;

                    }

                    // Probe start: the index-1 neighbour of the switch, and the switch at that
                    // point.
                    tte = switch_next[semaphore_switches_prev[semaphore[cur]][0], 1];
                    bb = is_switch[tte];

                    var enter = checkoccupation_and_reservation(tte, train_id);

                    bool bbb = false;

                    // At most three steps, stopping on a point that reports true or on a switch
                    // not marked same-direction.
                    for (int j=0;j<3;j++) {

                        if (enter) { break; }


                        if (switch_in_same_direction[bb]) {

                            tte = switch_next[bb, 0];
                            bb = is_switch[tte];
                            enter = checkoccupation_and_reservation(tte, train_id);

                        } else {
                            bbb = true;
                            break;
                        }


                    }

                    // Branch 1 only when the probe reached a non-same-direction switch first.
                    if (bbb) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];

                    } else {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];

                    }


                    return ttt;

                }

                // Test of the path named by switch_next_path: an occupied or reserved path means
                // branch 0, and a free one means branch 1.
                if (switch_next_path[semaphore_switches_prev[semaphore[cur]][0]] != -1) {

                    if (paths[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1 || paths_reserve[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1) {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];

                    } else {

                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                        ttt = semaphore_prev_block_point[semaphore[cur]][1];
                        next_semaphore = semaphore_prev[semaphore[cur]][1];

                    }

                    return ttt;

                }

            }

            // Default: point 0 and its semaphore, with no switch moved.
            ttt = semaphore_prev_block_point[semaphore[cur]][0];
            next_semaphore = semaphore_prev[semaphore[cur]][0];
            return ttt;

        }

    }

}
