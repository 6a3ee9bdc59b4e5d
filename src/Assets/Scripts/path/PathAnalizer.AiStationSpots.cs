/*
 * Picks the branch a train takes at the signal ahead of or behind point cur, sets the switches on
 * that route through switch_switch_to_state, and returns the first block point of that branch,
 * with its signal in next_semaphore. Both methods first scan the paths of the block beyond the
 * next point. When one of those paths is taken, a forward move leaves the switches as they are and
 * reports the branch they already lead to. The first method adds per-switch codes that force a
 * side, choose at random, keep a spot in reserved_point, or move to a side branch when
 * check_train_behind_has_higher_speed returns true. The second method judges by occupancy only.
 */
using System;
using UnityEngine;

public partial class PathAnalizer : MonoBehaviour
{
    /// <summary>
    /// Returns the block point where the chosen branch begins and sets next_semaphore to that
    /// branch's signal. Entry i of semaphore_next and semaphore_next_block_point (the prev arrays
    /// when increment is not 1) is reached by setting switches 0..i-1 of the matching switch list
    /// to 1 and switch i to 0. The entry after the last switch is reached by setting every switch
    /// to 1. reserved_point carries a spot between calls for code 7 switches and is set to -1 on
    /// several forward routes. need_to_skip_train_behind can become true only in the realistic-mode
    /// check on a code 1 switch.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_station_1_2_priority(int cur, int increment, int train_id, bool is_electric, bool reversing, int station_type_to_use, out int next_semaphore,ref int reserved_point, float max_speed, out bool need_to_skip_train_behind)
    {
        need_to_skip_train_behind = false;
        int i1 = 0;
        int a1 = 0;
        int b1 = 0;
        // g1 becomes 1 when the block beyond the next point is taken. This stops switch setting in
        // the forward and reversing cases, but the backward non-reversing case never reads it.
        int g1 = 0;

        // a1 receives the point after cur in the travel direction. Only its block is used here,
        // and a1 is later reused to hold the result.
        get_next_point(cur, increment, out a1, out b1);
       

        // Checks each path of the block that holds a1. A path with paths >= 0 is occupied, and one
        // whose paths_reserve is neither -1 nor this train's id is held by another train. Either
        // case ends the scan with g1 = 1.
        for (int i = 0; i < block_paths[points_block[a1]].Length; i++)
        {

            if (paths[block_paths[points_block[a1]][i]] > -1)
            {
        
                g1 = 1;
                break;
            }

            if(paths_reserve[block_paths[points_block[a1]][i]] != train_id && paths_reserve[block_paths[points_block[a1]][i]] != -1)
            {
              
                g1 = 1;
                break;
            }
        }

        // increment == 1 means forward along the semaphore_next lists. Any other value uses the
        // semaphore_prev lists, split by whether the train is reversing.
        if (increment == 1)
        {
            // Switches are set only when the signal has more than one onward branch and the block
            // ahead is free. Otherwise the else branch only reports where the current switch
            // states lead.
            if (semaphore_next[semaphore[cur]].Length > 1 && g1==0)
            {

                // Station codes are read only for switches marked switch_in_same_direction. Other
                // switches go to the code 7 or branch 0 handling in the else part.
                if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
                {
                    // A code of 0 skips all special handling and goes straight to the
                    // first-free-branch search at the end of this block.
                    if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] > 0)
                    {
                        // Code 8 always takes branch 1, and code 9 takes it only when
                        // station_type_to_use is 2. This forced route leaves reserved_point
                        // unchanged, unlike the electric ones below.
                        if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 8 || (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 9 && station_type_to_use == 2))
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                            next_semaphore = semaphore_next[semaphore[cur]][1];
                            a1 = semaphore_next_block_point[semaphore[cur]][1];
                            return a1;
                        } 
                        else if(is_electric)
                        {
                            // For electric trains, code 3 forces branch 0 and code 4 forces branch
                            // 1. Any other code falls through to the checks that follow.
                            if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                // Forced routes clear reserved_point, so the caller gets -1 back.
                                reserved_point = -1;
                                return a1;
                            }
                            else if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 4)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                reserved_point = -1;
                                return a1;
                            }
                        }else if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 3)
                        {
                            // A non-electric train at a code 3 switch goes to branch 1 when
                            // Random.value exceeds 0.35, about 65% of calls. Otherwise it falls
                            // through to the later checks and the generic search.
                            if (UnityEngine.Random.value > 0.35f)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                reserved_point = -1;
                                return a1;
                            }
                        }

                        // f1 ends true only when checkoccupation_and_reservation returns true for
                        // every branch from index 1 on; the searches in this method treat true as
                        // blocked. If the list has no entry past index 0, f1 stays false.
                        bool f1 = false;
                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1)
                        {
                            for (int i = 1; i < semaphore_next_block_point[semaphore[cur]].Length; i++)
                            {
                                if (!checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][i],train_id))
                                {
                                    f1 = false;
                                    break;
                                }
                                f1 = true;
                            }

                            // With every side branch blocked, code 1 sends the train to branch 0
                            // whether or not branch 0 itself passes the test.
                            if (f1)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                reserved_point = -1;
                                return a1;
                            }
                            else
                            {
                                // The check on the train behind runs only in realistic mode with
                                // trainCheckerEnabled, for a max_speed below 120, and when
                                // electricity_type at cur is not 3.
                                if (controls.CTRL.realistic_mode_value && trainCheckerEnabled)
                                {
                                    if (max_speed < 120 && electricity_type[cur] != 3)
                                    {
                                        // If the signal at the start of branch 0 has several
                                        // branches and its first switch carries code 7, the check
                                        // is skipped and the generic search decides.
                                        int next_semaphore_near = semaphore_next[semaphore[cur]][0];
                                        bool Need_to_check = true;

                                        if (semaphore_next[semaphore[next_semaphore_near]].Length > 1)
                                        {
                                            if (switch_to_station_type_3[semaphore_switches_next[semaphore[next_semaphore_near]][0]] == 7)
                                            {
                                                Need_to_check = false;
                                            }
                                        }

                                        if (Need_to_check)
                                        {
                                            // -100 marks that the signal on branch 1 is not a
                                            // station border. When it is a border, the first of
                                            // its station_number entries is passed instead.
                                            int train_behind_block_station_border = -100;

                                            if (station_border[semaphore_next[semaphore[cur]][1]] == 1)
                                            {
                                                train_behind_block_station_border = station_number[semaphore_next[semaphore[cur]][1]][0];
                                            }
                                            
                                            // The call gets cur, this train, 3, and a threshold 15
                                            // above max_speed (100 becomes 115), plus the border
                                            // value. Its result is also what the caller receives
                                            // in the out parameter.
                                            need_to_skip_train_behind = check_train_behind_has_higher_speed(cur, train_id,3,max_speed + 15, train_behind_block_station_border);
                                            
                                            // With no border, the skip is cancelled when the path
                                            // after the switch is both occupied and reserved by
                                            // trains other than this one. The single & evaluates
                                            // both operands, which here are plain reads.
                                            if (train_behind_block_station_border == -100 & need_to_skip_train_behind)
                                            {
                                                // switch_next_path holds -1 when the switch has no
                                                // following path; in that case the skip stands.
                                                int path_straight = switch_next_path[semaphore_switches_next[semaphore[cur]][0]];

                                               
                                                if (path_straight != -1 && (paths[path_straight] > -1 && paths_reserve[path_straight] > -1 && paths[path_straight] != train_id && paths_reserve[path_straight] != train_id))
                                                {
                                                    need_to_skip_train_behind = false;
                                                }
                                            }

                                            // The skip reuses the first-free-branch search but
                                            // never stops at index 0. A return from this loop
                                            // keeps reserved_point as it was passed in.
                                            if (need_to_skip_train_behind)
                                            {
                                                for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
                                                {
                                                    // i1 records the last index tried, so the code after
                                                    // the loop can select the branch past it.
                                                    i1 = i;
                                                    a1 = semaphore_next_block_point[semaphore[cur]][i];
                                                    next_semaphore = semaphore_next[semaphore[cur]][i];

                                                    if (checkoccupation_and_reservation(a1,train_id))
                                                    {
                                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                                                    }
                                                    else
                                                    {
                                                        // This block only runs for code 1, so this test
                                                        // holds whenever i is 0. Branch 0 is therefore set
                                                        // to 1 and passed over even if free, and the first
                                                        // free later branch is taken.
                                                        if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 && i == 0)
                                                        {
                                                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                                                        }
                                                        else 
                                                        {
                                                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);
                                                            return a1;
                                                        }
                                                    }
                                                }
                                                // If every switch was set to 1, i1 is the last
                                                // switch index and i1 + 1 is the branch beyond it.
                                                // For example, two switches give i1 = 1 and branch
                                                // 2.
                                                a1 = semaphore_next_block_point[semaphore[cur]][i1 + 1];
                                                next_semaphore = semaphore_next[semaphore[cur]][i1 + 1];
                                                return a1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Code 2 takes branch 1 on about half of calls; the other half goes on to
                        // the generic search.
                        if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 2 && UnityEngine.Random.value > 0.50f)
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                            next_semaphore = semaphore_next[semaphore[cur]][1];
                            a1 = semaphore_next_block_point[semaphore[cur]][1];
                            reserved_point = -1;
                            return a1;
                        }
                        
                        // Code 5 sends station_type_to_use 2 to branch 0. Other trains pick branch
                        // 1 about half the time and fall through to the generic search on the
                        // rest.
                        if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 5)
                        {
                            if(station_type_to_use == 2)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                reserved_point = -1;
                                return a1;
                            }
                            else if(UnityEngine.Random.value > 0.50f)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                a1 = semaphore_next_block_point[semaphore[cur]][1];
                                reserved_point = -1;
                                return a1;
                            }
                        }

                        // Code 6 always returns here: branch 0 when Random.value exceeds 0.10
                        // (about 90% of calls), branch 1 otherwise.
                        if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 6)
                        {
                            if(UnityEngine.Random.value > 0.10f)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                reserved_point = -1;
                                return a1;
                            }else
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                next_semaphore = semaphore_next[semaphore[cur]][1];
                                a1 = semaphore_next_block_point[semaphore[cur]][1];
                                reserved_point = -1;
                                return a1;
                            }
                        }
                        // Code 7 picks a spot from switch_station_points. If the switch's first
                        // switch_to_station_type entry is below station_type_to_use, the train
                        // goes to branch 0 instead.
                        if(switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 7)
                        {
                            if(switch_to_station_type[semaphore_switches_next[semaphore[cur]][0]][0] < station_type_to_use)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                reserved_point = -1;
                                return a1;
                            }
                            else
                            {
                                // block_to_check holds the index in switch_station_points of the
                                // chosen spot, or -1 while none is found.
                                int block_to_check = -1;
                                
                                //Checking - maybe we have reserved spot
                                if(reserved_point != -1)
                                {
                                    // A spot kept in reserved_point from an earlier call is
                                    // preferred if it is still listed for this switch and passes
                                    // the free test for this train.
                                    for(int i = 0; i < switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length; i++)
                                    {
                                        a1 = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][i];
                                        if(reserved_point == a1 && checkoccupation_and_reservation(a1,train_id) == false)
                                        {
                                            block_to_check = i;
                                            break;
                                        }
                                    }
                                }

                                // Cleared here so a kept spot is used only by this pass. The spot
                                // chosen below is not written back, and nothing is reserved.
                                reserved_point = -1;

                                //If no - just find any
                                if (block_to_check == -1)
                                {
                                    // Otherwise the first spot that passes the free test is taken.
                                    // a1 is overwritten on each try, but it is set again before
                                    // any return.
                                    for (int i = 0; i < switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length; i++)
                                    {
                                        a1 = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][i];
                                        if (checkoccupation_and_reservation(a1,train_id) == false)
                                        {
                                            block_to_check = i;
                                            break;
                                        }
                                    }
                                }
                                
                                // No free spot, so the train falls back to branch 0.
                                if(block_to_check == -1)
                                {
                                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                    a1 = semaphore_next_block_point[semaphore[cur]][0];
                                    next_semaphore = semaphore_next[semaphore[cur]][0];
                                    return a1;
                                }

                                // With a chain of switches, the spot index plus the switch's start
                                // index gives the branch index. For example, start index 1 and
                                // spot 1 give 2: switches 0 and 1 are set to 1, switch 2 (if
                                // present) to 0, and branch 2 is returned.
                                if (semaphore_switches_next[semaphore[cur]].Length > 1)
                                {
                                    block_to_check += switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0];
                                    
                                    // Index 0 is branch 0 itself, which is reached by setting the
                                    // first switch to 0.
                                    if(block_to_check == 0)
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][0];
                                        next_semaphore = semaphore_next[semaphore[cur]][0];
                                        return a1;
                                    }

                                    // Every switch before the target is set to 1 so the route
                                    // passes along the chain.
                                    for(int i = 0; i < block_to_check; i++)
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                                    }

                                    // An index equal to the switch count is the last branch, which
                                    // has no switch of its own, so nothing more is set.
                                    if(block_to_check < semaphore_switches_next[semaphore[cur]].Length)
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][block_to_check], 0, train_id);
                                    }

                                    a1 = semaphore_next_block_point[semaphore[cur]][block_to_check];
                                    next_semaphore = semaphore_next[semaphore[cur]][block_to_check];
                                   
                                    return a1;
                                    
                                }else
                                {
                                    // With a single switch there are only branches 0 and 1. A lone
                                    // spot is shifted by the start index, and any index at or
                                    // above the start index goes to branch 1. For example, start
                                    // index 1 with two spots: spot 0 gives branch 0 and spot 1
                                    // gives branch 1.
                                    if(switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length == 1)
                                    {
                                        block_to_check += switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0];
                                    }
                                    //Checking one semaphore exceptions
                                    if (block_to_check >= switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0])
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][1];
                                        next_semaphore = semaphore_next[semaphore[cur]][1];
                                        return a1;
                                    }
                                    else
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][0];
                                        next_semaphore = semaphore_next[semaphore[cur]][0];
                                        return a1;
                                    }


                                }
                            }
                        }
                    }

                    // Generic search: reserved_point is dropped, then each switch is tried in
                    // order and the first branch that passes the free test is taken.
                    reserved_point = -1;

                    // A branch that fails the test gets its switch set to 1, passing on to the
                    // next one. The first free branch gets 0 and is returned. If none is free, the
                    // branch after the last switch is returned without being tested here.
                    for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
                    {
                        i1 = i;
                        a1 = semaphore_next_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_next[semaphore[cur]][i];

                        if (checkoccupation_and_reservation(a1,train_id))
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                        }
                        else
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);
                            return a1;
                        }
                    }
                    a1 = semaphore_next_block_point[semaphore[cur]][i1 + 1];
                    next_semaphore = semaphore_next[semaphore[cur]][i1 + 1];
                    return a1;

                }else
                {
                    // Switches not in same direction handle only code 7; every other case goes to
                    // branch 0.
                    reserved_point = -1;

                    // For code 7, the block point of branch 1 must pass the free test before any
                    // spot is sought. Otherwise branch 0 is used.
                    if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 7)
                    {
                        if (checkoccupation_and_reservation(semaphore_next_block_point[semaphore[cur]][1],train_id) == false)
                        {
                            // A switch whose first station type is below the train's
                            // station_type_to_use sends it to branch 0.
                            if (switch_to_station_type[semaphore_switches_next[semaphore[cur]][0]][0] < station_type_to_use)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return a1;
                            }
                            else
                            {
                                // Unlike the same-direction case, no earlier spot is consulted:
                                // the first free spot is taken.
                                int block_to_check = -1;

                                //Find free spot
                                for (int i = 0; i < switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length; i++)
                                {
                                    a1 = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][i];
                                    if (checkoccupation_and_reservation(a1,train_id) == false)
                                    {
                                        block_to_check = i;
                                        break;
                                    }
                                }
                                // No free spot: branch 0, with nothing reserved and reserved_point
                                // still -1.
                                if (block_to_check == -1)
                                {
                                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                    a1 = semaphore_next_block_point[semaphore[cur]][0];
                                    next_semaphore = semaphore_next[semaphore[cur]][0];
                                    return a1;
                                }

                                // The spot is reserved for this train and returned through
                                // reserved_point. The caller can pass it back on a later call,
                                // where the same-direction code 7 search prefers it.
                                reserved_point = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][block_to_check];
                                reserve(reserved_point, train_id);


                                if (semaphore_switches_next[semaphore[cur]].Length > 1)
                                {
                                    // Same mapping as above: the spot index plus the start index
                                    // selects the branch along the chain.
                                    block_to_check += switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0];

                                    if (block_to_check == 0)
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][0];
                                        next_semaphore = semaphore_next[semaphore[cur]][0];
                                        return a1;
                                    }

                                    for (int i = 0; i < block_to_check; i++)
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                                    }

                                    if (block_to_check < semaphore_switches_next[semaphore[cur]].Length)
                                    {

                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][block_to_check], 0, train_id);
                                    }

                                    a1 = semaphore_next_block_point[semaphore[cur]][block_to_check];
                                    next_semaphore = semaphore_next[semaphore[cur]][block_to_check];

                                    return a1;

                                }
                                else
                                {
                                    // Single switch: a lone spot is shifted by the start index,
                                    // and the result is compared with that index to choose branch
                                    // 1 or 0.
                                    if (switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length == 1)
                                    {
                                        block_to_check += switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0];
                                    }
                                    //Checking one semaphore exceptions
                                    if (block_to_check >= switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0])
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][1];
                                        next_semaphore = semaphore_next[semaphore[cur]][1];
                                        return a1;
                                    }
                                    else
                                    {
                                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                        a1 = semaphore_next_block_point[semaphore[cur]][0];
                                        next_semaphore = semaphore_next[semaphore[cur]][0];
                                        return a1;
                                    }

                                }
                            }
                        }
                    }

                    // Default for switches not in same direction: set to 0 and take branch 0.
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                    a1 = semaphore_next_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_next[semaphore[cur]][0];
                    return a1;
                }
            }
            else
            {
                // Switches are left alone. The leading switches already at state 1 are counted, so
                // the index lands on the branch the current setting selects; for example, states
                // 1, 1, 0 give branch 2.
                i1 = 0;

                if (semaphore_next[semaphore[cur]].Length > 1)
                {
                    for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
                    {
                        if (switch_state[semaphore_switches_next[semaphore[cur]][i]] != 1)
                        {
                            break;
                        }
                        i1++;
                    }
                }

                a1 = semaphore_next_block_point[semaphore[cur]][i1];
                next_semaphore = semaphore_next[semaphore[cur]][i1];
                return a1;
            }
        }
        else
        {
            // Backward moves use semaphore_prev and the prev switch lists. A reversing train
            // respects g1; a non-reversing one does not.
            if (reversing)
            {
                if (semaphore_prev[semaphore[cur]].Length > 1 && g1 == 0)
                {

                    if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
                    {
                        // Electric code 3 and 4 handling as in the forward case, but
                        // reserved_point is not touched.
                        if (is_electric)
                        {
                            if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_prev[semaphore[cur]][0];
                                return a1;
                            }
                            else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_prev[semaphore[cur]][1];
                                return a1;
                            }
                        }
                        
                            // Same first-free-branch search as forward. The branch after the last
                            // switch is used when every branch fails.
                            for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
                            {
                                i1 = i;
                                a1 = semaphore_prev_block_point[semaphore[cur]][i];
                                next_semaphore = semaphore_prev[semaphore[cur]][i];

                                if (checkoccupation_and_reservation(a1,train_id))
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
                                }
                                else
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);
                                    return a1;
                                }
                            }
                        
                        a1 = semaphore_prev_block_point[semaphore[cur]][i1 + 1];
                        next_semaphore = semaphore_prev[semaphore[cur]][i1 + 1];
                        return a1;
                    }
                    else
                    {
                        // Switches not in same direction send a reversing train to branch 0.
                        switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                        a1 = semaphore_prev_block_point[semaphore[cur]][0];
                        next_semaphore = semaphore_prev[semaphore[cur]][0];
                        return a1;

                    }
                }
                else
                {

                    // Block ahead taken, or a single branch: the branch the current switch states
                    // lead to is reported, with no switch changed.
                    i1 = 0;

                    if (semaphore_prev[semaphore[cur]].Length > 1)
                    {
                        for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i++)
                        {
                            if (switch_state[semaphore_switches_prev[semaphore[cur]][i]] != 1)
                            {
                                break;
                            }
                            i1++;
                        }
                    }

                    a1 = semaphore_prev_block_point[semaphore[cur]][i1];
                    next_semaphore = semaphore_prev[semaphore[cur]][i1];

                    return a1;
                }

            }
            else
            {
                // Non-reversing backward moves set switches whenever there is more than one
                // branch, even if the block ahead is taken.
                if (semaphore_prev[semaphore[cur]].Length > 1)
                {
                    // Station codes apply here whatever switch_in_same_direction says. Only codes
                    // 3 and 4 (electric) and code 7 return early; other codes continue to the
                    // direction checks.
                    if(switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] > 0)
                    {
                        if (is_electric)
                        {
                            if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 3)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_prev[semaphore[cur]][0];
                                return a1;
                            }
                            else if (switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 4)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_prev[semaphore[cur]][1];
                                return a1;
                            }
                        }

                        // Code 7 as in the forward case, but with no station_type_to_use
                        // comparison. reserved_point keeps the value passed in on every return
                        // from this block.
                        if(switch_to_station_type_3[semaphore_switches_prev[semaphore[cur]][0]] == 7)
                        {
                            int block_to_check = -1;
                            //Checking - maybe we have reserved spot
                            if (reserved_point != -1)
                            {
                                // A spot passed in through reserved_point is preferred while it
                                // passes the free test.
                                for (int i = 0; i < switch_station_points[semaphore_switches_prev[semaphore[cur]][0]].Length; i++)
                                {
                                    a1 = switch_station_points[semaphore_switches_prev[semaphore[cur]][0]][i];
                                    if (reserved_point == a1 && !checkoccupation_and_reservation(a1,train_id))
                                    {
                                        block_to_check = i;
                                        break;
                                    }
                                }
                            }

                            //If no - just find any
                            if (block_to_check == -1)
                            {
                                for (int i = 0; i < switch_station_points[semaphore_switches_prev[semaphore[cur]][0]].Length; i++)
                                {
                                    // Otherwise the first spot that passes the free test is taken.
                                    a1 = switch_station_points[semaphore_switches_prev[semaphore[cur]][0]][i];
                                    if (checkoccupation_and_reservation(a1,train_id) == false)
                                    {
                                        block_to_check = i;
                                        break;
                                    }
                                }
                            }

                            // No free spot: branch 0.
                            if (block_to_check == -1)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_prev[semaphore[cur]][0];
                                return a1;
                            }

                            if (semaphore_switches_prev[semaphore[cur]].Length > 1)
                            {
                                // Spot index plus start index gives the branch, as in the forward
                                // case.
                                block_to_check += switch_station_points_start_index[semaphore_switches_prev[semaphore[cur]][0]][0];
                                
                                if (block_to_check == 0)
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                    a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                                    return a1;
                                }

                                for (int i = 0; i < block_to_check; i++)
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
                                }

                                // Equal to the switch count means the last branch, which has no
                                // switch to set.
                                if(block_to_check < semaphore_switches_prev[semaphore[cur]].Length)
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][block_to_check], 0, train_id);
                                }
                                a1 = semaphore_prev_block_point[semaphore[cur]][block_to_check];
                                next_semaphore = semaphore_prev[semaphore[cur]][block_to_check];

                                return a1;

                            }
                            else
                            {

                                // Single switch: branch 1 for indexes at or above the start index,
                                // branch 0 below it.
                                if (switch_station_points[semaphore_switches_prev[semaphore[cur]][0]].Length == 1)
                                {
                                    block_to_check += switch_station_points_start_index[semaphore_switches_prev[semaphore[cur]][0]][0];
                                }
                                //Checking one semaphore exceptions
                                if (block_to_check >= switch_station_points_start_index[semaphore_switches_prev[semaphore[cur]][0]][0])
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                                    a1 = semaphore_prev_block_point[semaphore[cur]][1];
                                    next_semaphore = semaphore_prev[semaphore[cur]][1];
                                    return a1;
                                }
                                else
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                    a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                                    return a1;
                                }
                            }

                        }
                    }
                    
                    // Same direction: with several switches, the first-free-branch search decides;
                    // with one switch, a walk along its side-1 leg decides.
                    if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
                    {
                        bool search_left;
                        int sw_left;
                        int blockick_left;
                        bool blockedZone_left;

                        if (semaphore_switches_prev[semaphore[cur]].Length > 1)
                        {
                            for (int i = 0; i < semaphore_switches_prev[semaphore[cur]].Length; i ++)
                            {


                                i1 = i;
                                a1 = semaphore_prev_block_point[semaphore[cur]][i];
                                next_semaphore = semaphore_prev[semaphore[cur]][i];

                                if (checkoccupation_and_reservation(a1,train_id))
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 1, train_id);
                                }
                                else
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][i], 0, train_id);
                                    return a1;
                                }
                            }

                            // Every branch failed the test: take the one after the last switch.
                            a1 = semaphore_prev_block_point[semaphore[cur]][i1 + 1];
                            next_semaphore = semaphore_prev[semaphore[cur]][i1 + 1];
                            return a1;
                        }
                        else
                        {



                            // switch_next[sw, 1] is the point on the switch's side 1. The value
                            // is_switch holds for that point is used as the index of the next
                            // switch.
                            sw_left = switch_next[semaphore_switches_prev[semaphore[cur]][0], 1];
                            blockick_left = is_switch[sw_left];
                            // search_left is true when that point fails the free test, which ends
                            // the walk.
                            search_left = checkoccupation_and_reservation(sw_left,train_id);

                            blockedZone_left = false;
                            // Up to three more hops follow side 0 of each later same-direction
                            // switch. A blocked point ends the walk with blockedZone_left false;
                            // reaching a switch not in same direction first sets it true. For
                            // example, free then blocked gives false (branch 0), and free then a
                            // switch not in same direction gives true (branch 1).
                            for (int i1i = 0; i1i < 3; i1i++)
                            {
                                if (search_left)
                                {
                                    break;
                                }
                                if (switch_in_same_direction[blockick_left])
                                {
                                    sw_left = switch_next[blockick_left, 0];
                                    blockick_left = is_switch[sw_left];
                                    search_left = checkoccupation_and_reservation(sw_left,train_id);
                                }
                                else
                                {
                                    blockedZone_left = true;
                                    break;
                                }
                            }
                            // A blocked zone leads to branch 1 with state 1. Otherwise, including
                            // after three hops with no result, the train takes branch 0 with state
                            // 0.
                            if (blockedZone_left)
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][1];
                                next_semaphore = semaphore_prev[semaphore[cur]][1];
                            }
                            else
                            {
                                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_prev[semaphore[cur]][0];
                            }
                            return a1;
                        }
                    }
                    else
                    {
                        // Switches not in same direction: if the path after the switch is occupied
                        // or reserved by any train, this one included, take branch 0; if it is
                        // free, take branch 1. With no such path (-1), nothing is set and the
                        // default below applies.
                        if (switch_next_path[semaphore_switches_prev[semaphore[cur]][0]] != -1)
                        {
                            
                                if (paths[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1 || paths_reserve[switch_next_path[semaphore_switches_prev[semaphore[cur]][0]]] > -1)
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                                    a1 = semaphore_prev_block_point[semaphore[cur]][0];
                                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                                }
                                else
                                {
                                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                                    a1 = semaphore_prev_block_point[semaphore[cur]][1];
                                    next_semaphore = semaphore_prev[semaphore[cur]][1];
                                }
                                return a1;
                            
                        }
                    }
                }

                // Default: entry 0 with switches untouched, used for a single branch or when no
                // rule above returned.
                a1 = semaphore_prev_block_point[semaphore[cur]][0];
                next_semaphore = semaphore_prev[semaphore[cur]][0];

                return a1;
            }
        }
    }

    /// <summary>
    /// Simpler variant: no station codes other than 1, no randomness, no spots, and no check on the
    /// train behind. A branch is free when checkoccupation returns false, and g1 counts occupied
    /// paths but not reservations. Return value and next_semaphore follow the same rules as the
    /// method above.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_crazy(int cur, int increment, int train_id, out int next_semaphore)
    {
        int i1 = 0;
        int a1 = 0;
        int b1 = 0;
        int g1 = 0;

        get_next_point(cur, increment, out a1, out b1);

        // Only occupancy (paths >= 0) sets g1; reservations are read later, and only for code 1.
        for (int i = 0; i < block_paths[points_block[a1]].Length; i++)
        {

            if (paths[block_paths[points_block[a1]][i]] > -1)
            {

                g1 = 1;
                break;
            }
        }

        if (increment == 1)
        {
            if (semaphore_next[semaphore[cur]].Length > 1 && g1 == 0)
            {

                // A switch not in same direction goes straight to branch 0.
                if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
                {
                    bool f1 = false;
                    // Code 1: if every side branch is occupied, take branch 0. Otherwise, if any
                    // path of the block beyond the next point is reserved by another train, also
                    // take branch 0.
                    if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1)
                    {
                        for (int i = 1; i < semaphore_next_block_point[semaphore[cur]].Length; i++)
                        {
                            if (!checkoccupation(semaphore_next_block_point[semaphore[cur]][i]))
                            {
                                f1 = false;
                                break;
                            }
                            f1 = true;
                        }

                        if (f1)
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                            a1 = semaphore_next_block_point[semaphore[cur]][0];
                            next_semaphore = semaphore_next[semaphore[cur]][0];
                            return a1;
                        }
                        else
                        {
                            // g1 is 0 here, so no path is occupied, and this loop can only find
                            // reservations held by other trains.
                            bool subpath_occupied = false;
                            for (int i = 0; i < block_paths[points_block[a1]].Length; i++)
                            {
                                if (paths_reserve[block_paths[points_block[a1]][i]] != -1 && paths_reserve[block_paths[points_block[a1]][i]] != train_id)
                                {
                                    subpath_occupied = true;
                                    break;
                                }
                            }
                            if (subpath_occupied)
                            {
                                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                                a1 = semaphore_next_block_point[semaphore[cur]][0];
                                next_semaphore = semaphore_next[semaphore[cur]][0];
                                return a1;
                            }
                        }
                    }

                    // First-free-branch search by occupancy alone. The last branch is returned
                    // when every branch tried is occupied.
                    for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
                    {
                        i1 = i;
                        a1 = semaphore_next_block_point[semaphore[cur]][i];
                        next_semaphore = semaphore_next[semaphore[cur]][i];

                        if (checkoccupation(a1))
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 1, train_id);
                        }
                        else
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][i], 0, train_id);
                            return a1;
                        }
                    }
                    a1 = semaphore_next_block_point[semaphore[cur]][i1 + 1];
                    next_semaphore = semaphore_next[semaphore[cur]][i1 + 1];
                    return a1;
                }
                else
                {
                    // Switches not in same direction go to branch 0 without any check.
                    switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                    a1 = semaphore_next_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_next[semaphore[cur]][0];
                    return a1;
                }
            }
            else
            {
                // Switches are left alone; the leading run of switches at state 1 picks the
                // branch.
                i1 = 0;

                if (semaphore_next[semaphore[cur]].Length > 1)
                {
                    for (int i = 0; i < semaphore_switches_next[semaphore[cur]].Length; i++)
                    {
                        if (switch_state[semaphore_switches_next[semaphore[cur]][i]] != 1)
                        {
                            break;
                        }
                        i1++;
                    }

                }

                a1 = semaphore_next_block_point[semaphore[cur]][i1];
                next_semaphore = semaphore_next[semaphore[cur]][i1];


                return a1;
            }
        }
        else
        {
            // Backward: a same-direction switch is set to 0 for branch 0, any other to 1 for
            // branch 1, with no occupancy check and regardless of g1.
            if (semaphore_prev[semaphore[cur]].Length > 1)
            {

                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
                {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 0, train_id);
                    a1 = semaphore_prev_block_point[semaphore[cur]][0];
                    next_semaphore = semaphore_prev[semaphore[cur]][0];
                    return a1;
                }
                else
                {
                    switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][0], 1, train_id);
                    a1 = semaphore_prev_block_point[semaphore[cur]][1];
                    next_semaphore = semaphore_prev[semaphore[cur]][1];

                    return a1;
                }
            }

            // Single branch: entry 0, with no switch set.
            a1 = semaphore_prev_block_point[semaphore[cur]][0];
            next_semaphore = semaphore_prev[semaphore[cur]][0];

            return a1;
        }
    }
}
