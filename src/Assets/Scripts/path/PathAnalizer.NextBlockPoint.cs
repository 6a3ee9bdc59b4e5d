/*
 * Picks and reads routes through signals on a graph of track points: next_point and prev_point
 * hold each point's neighbours, and per-signal tables list the chain of switches ahead and the
 * block point reached on each branch. The early_* methods run before a train passes a signal. They
 * check the block just past it, set chain switches through switch_switch_to_state toward a free or
 * routed branch, and return that branch's block point. The find_next_* methods only read
 * switch_state to report which block points the current or alternative routes lead to. Branch k in
 * the tables corresponds to switches 0..k-1 in state 1 and switch k in state 0, so the setters and
 * readers must keep that convention. Setting a switch rewires next_point or prev_point at the
 * switch point, so every get_next_point variant sees the new route at once.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class PathAnalizer : MonoBehaviour
{
    /// <summary>
    /// Returns the block point a train at signal point cur should head for, setting switches toward
    /// a free branch when the block just past the signal is clear. It falls back to branch 0's
    /// block point without moving switches when that block is simple or occupied, when any of its
    /// paths is occupied or reserved, when moving backward, or when only one next signal exists.
    /// </summary>
    public int early_set_switch_to_free_way_station_3_priority(int cur, int increment, int train_id, bool is_electric)
    {
        int cur2 = 0;
        int increment2 = 0;
        int outpoint;

        // outpoint is branch 0 of the table for the travel direction, returned by every early exit
        // and by the final fallback.
        if (increment == 1)
            outpoint = semaphore_next_block_point[semaphore[cur]][0];
        else
            outpoint = semaphore_prev_block_point[semaphore[cur]][0];
        // cur2 is the first point past the signal, and its block decides whether any switching is
        // allowed.
        get_next_point(cur, increment, out cur2, out increment2);

        // blocks[b] > -1 means a train id is recorded for the block, so switches under it stay as
        // they are.
        if (block_simple[points_block[cur2]] || blocks[points_block[cur2]] > -1) return outpoint;
        // A path that is occupied (paths > -1) or reserved by any train, this one included, also
        // keeps the current route.
        for (int i = 0; i < block_paths[points_block[cur2]].Length; i++)
        {
            if (paths[block_paths[points_block[cur2]][i]] > -1) return outpoint;
            if (paths_reserve[block_paths[points_block[cur2]][i]] != -1)
            {
                return outpoint;
            }
        }
        // Branch selection happens only when moving forward through a signal that fans out to more
        // than one next signal.
        if (increment == 1 && semaphore_next[semaphore[cur]].Length > 1)
        {
            // switch_in_same_direction marks a chain read with the branch-k convention: switches
            // 0..k-1 in state 1 and switch k in state 0 select branch k, as find_next_block_point
            // counts it back.
            if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
            {

                // is_all_station becomes false only when the first switch has
                // switch_to_station_type_3 == 1 and branch 1's block point is unoccupied. In that
                // case the loop never treats a branch as free and sets each switch that is not
                // already in state 1 to 1.
                bool is_all_station = true;
                if (switch_to_station_type_3[semaphore_switches_next[semaphore[cur]][0]] == 1 &&
                    !checkoccupation(semaphore_next_block_point[semaphore[cur]][1]))
                    is_all_station = false;
                // Occupied branch: switch j goes to 1 and cur2 moves to branch j+1. First free
                // branch: switch j goes to 0 and that block point is returned. Example with two
                // switches: branch 0 occupied and branch 1 free gives switch 0 → 1, switch 1 → 0,
                // and branch 1's block point is returned.
                for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
                {
                    cur2 = semaphore_next_block_point[semaphore[cur]][j];


                    if (checkoccupation(cur2) || !is_all_station)
                    {
                        if (switch_state[semaphore_switches_next[semaphore[cur]][j]] != 1)
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
                            // j+1 can equal the chain length, so the block-point table needs one
                            // more entry than the switch chain.
                            cur2 = semaphore_next_block_point[semaphore[cur]][j + 1];

                        }
                    }
                    else
                    {
                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 0, train_id);
                        return cur2;
                    }
                }
                // Reached when no branch tested free; the result is whatever cur2 the last
                // iteration left.
                return cur2;
            }
            else
            {
                // When the chain is not in the same direction, only the first switch is set to 0
                // and branch 0 is used.
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                return semaphore_next_block_point[semaphore[cur]][0];
            }
        }
        return outpoint;
    }

    /// <summary>
    /// Chooses between the two branches behind a station entrance. Returns -2 when the point after
    /// cur has entrance_blocker 255. Returns -1 when that block has a path occupied by any train or
    /// reserved by another, or when no listed station point is free. Otherwise it sets the first
    /// next switch and returns branch 0's or branch 1's block point. Only the forward (next) tables
    /// are read, whatever increment is.
    /// </summary>
    public int early_switch_before_end_station(int cur, int increment, int train_id)
    {
        int cur2 = 0, increment2 = 0;
        int outpoint = -1;
        get_next_point(cur, increment, out cur2, out increment2);
        if (entrance_blocker[cur2] != 255)
        {
            for (int i = 0; i < block_paths[points_block[cur2]].Length; i++)
            {
                // Occupancy by any train, this one included, ends the search, while a reservation
                // by this train is accepted.
                if (paths[block_paths[points_block[cur2]][i]] > -1) return outpoint;
                if (paths_reserve[block_paths[points_block[cur2]][i]] != -1 && paths_reserve[block_paths[points_block[cur2]][i]] != train_id)
                {
                    return outpoint;
                }
            }
            int switch_index = -1;
            // The first entry of switch_station_points for which checkoccupation_and_reservation
            // returns false decides the branch.
            for (int j = 0; j < switch_station_points[semaphore_switches_next[semaphore[cur]][0]].Length; j++)
            {
                cur2 = switch_station_points[semaphore_switches_next[semaphore[cur]][0]][j];
                if (!checkoccupation_and_reservation(cur2, train_id))
                {
                    switch_index = j;
                    break;
                }
            }
            if (switch_index == -1) return outpoint;
            // Entries at or after switch_station_points_start_index[..][0] select branch 1, and
            // earlier ones select branch 0. Example: start index 2 and first free entry 3 give
            // switch state 1 and branch 1's block point; a free entry 0 gives state 0 and branch
            // 0.
            if (switch_index >= switch_station_points_start_index[semaphore_switches_next[semaphore[cur]][0]][0])
            {
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 1, train_id);
                cur2 = semaphore_next_block_point[semaphore[cur]][1];
                return cur2;
            }
            else
            {
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                cur2 = semaphore_next_block_point[semaphore[cur]][0];
                return cur2;
            }

        }
        // -2 tells the caller no entrance blocker applies here, which is distinct from the -1
        // "blocked" result.
        return -2;
    }

    /// <summary>
    /// Same free-way search as the station_3 variant without its station-type rule, plus an
    /// early-reserve check. When moving forward into a point with an entrance blocker whose
    /// needEarlyReserve is at least station_type_to_use, it sets need_early_reserve and returns
    /// branch 0's block point before testing blocks or moving any switch.
    /// </summary>
    public int early_set_switch_to_free_way(int cur, int increment, int train_id, bool is_electric, int station_type_to_use, out bool need_early_reserve)
    {
        int cur2 = 0, increment2 = 0;
        int outpoint = 0;
        need_early_reserve = false;
        get_next_point(cur, increment, out cur2, out increment2);

        // outpoint is branch 0's block point for the travel direction and is the fallback for
        // every early return.
        if (increment == 1)
        {
            outpoint = semaphore_next_block_point[semaphore[cur]][0];
            if (entrance_blocker[cur2] != 255)
            {
                // Example: needEarlyReserve 2 with station_type_to_use 1 triggers the early
                // reserve; 1 against 2 does not, and the normal search runs.
                if (stationBlockers[entrance_blocker[cur2]].needEarlyReserve >= station_type_to_use)
                {
                    need_early_reserve = true;
                    return outpoint;
                }
            }
        }
        else
            outpoint = semaphore_prev_block_point[semaphore[cur]][0];


        // A simple or occupied block past the signal keeps the current switches.
        if (block_simple[points_block[cur2]] || blocks[points_block[cur2]] > -1) return outpoint;
        for (int i = 0; i < block_paths[points_block[cur2]].Length; i++)
        {
            if (paths[block_paths[points_block[cur2]][i]] > -1)
            {
                return outpoint;
            }
            // A reservation by any train, this one included, prevents switching.
            if (paths_reserve[block_paths[points_block[cur2]][i]] != -1)
            {
                return outpoint;
            }
        }
        if (increment == 1 && semaphore_next[semaphore[cur]].Length > 1)
        {
            if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
            {
                // Sets each occupied branch's switch to 1 and moves on. The first unoccupied
                // branch gets its switch set to 0 and is returned, and the switches before it keep
                // the states just given.
                for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
                {
                    cur2 = semaphore_next_block_point[semaphore[cur]][j];
                    if (checkoccupation(cur2))
                    {
                        if (switch_state[semaphore_switches_next[semaphore[cur]][j]] != 1)
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
                            cur2 = semaphore_next_block_point[semaphore[cur]][j + 1];

                        }
                    }
                    else
                    {
                        switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 0, train_id);

                        return cur2;
                    }
                }
                // No branch was free, so the cur2 left by the last iteration is returned.
                return cur2;
            }
            else
            {
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][0], 0, train_id);
                return semaphore_next_block_point[semaphore[cur]][0];
            }
        }
        return outpoint;
    }
    /// <summary>
    /// Sets switches so the train takes the branch index from its route and returns that branch's
    /// block point. The fallback is always forward branch 0's block point, even when moving
    /// backward. It is returned when the route index is 0, and also unless the path at the point
    /// after cur is reserved by this train or both unreserved and unoccupied.
    /// </summary>
    public int early_set_switch_to_free_way_go_by_route(int cur, int increment, int train_id, int next_semaphore_point_by_route, int next_semaphore_point_by_route_num)
    {
        int cur2 = 0, increment2 = 0;
        int outsemaphore = 0;

        int outpoint = semaphore_next_block_point[semaphore[cur]][0];
        get_next_point(cur, increment, out cur2, out increment2);

        // A simple or occupied block past the signal returns the fallback untouched.
        if (block_simple[points_block[cur2]] || blocks[points_block[cur2]] > -1) return outpoint;
        if (next_semaphore_point_by_route_num > 0 && (paths_reserve[points_path[cur2]] == train_id || (paths_reserve[points_path[cur2]] == -1 && paths[points_path[cur2]] == -1)))
        {
            // Records the first foreign train found among the block's paths: an occupant with id
            // below 10000 goes into blocks, or else a foreign reservation goes into
            // blocks_reserve. This marking does not stop the switching below.
            for (int i = 0; i < block_paths[points_block[cur2]].Length; i++)
            {
                if (paths[block_paths[points_block[cur2]][i]] != -1 && paths[block_paths[points_block[cur2]][i]] != train_id && paths[block_paths[points_block[cur2]][i]] < 10000)
                {
                    blocks[points_block[cur2]] = paths[block_paths[points_block[cur2]][i]];
                    break;
                }
                if (paths_reserve[block_paths[points_block[cur2]][i]] != -1 && paths_reserve[block_paths[points_block[cur2]][i]] != train_id)
                {
                    blocks_reserve[points_block[cur2]] = paths_reserve[block_paths[points_block[cur2]][i]];
                    break;
                }
            }
        }
        else return outpoint;
        // Route index n selects branch n: switches 0..n-1 go to state 1 and switch n, if present,
        // goes to 0. Example: n = 2 with three switches sets states 1,1,0 and returns block point
        // [2], which find_next_block_point will read back as the same branch.
        if (increment == 1)
        {
            // A single next signal or an index past the last branch leaves every switch alone.
            if (semaphore_next[semaphore[cur]].Length == 1 || next_semaphore_point_by_route_num >= semaphore_next[semaphore[cur]].Length)
                return outpoint;
            outsemaphore = next_semaphore_point_by_route_num;
            cur2 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            for (int j = 0; j < outsemaphore; j++)
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
            // When n equals the chain length, the last branch has no switch of its own to set to
            // 0.
            if (semaphore_switches_next[semaphore[cur]].Length > outsemaphore)
                switch_switch_to_state(semaphore_switches_next[semaphore[cur]][outsemaphore], 0, train_id);
            return cur2;
        }
        else
        {
            // The backward case mirrors the forward one with the prev tables, but it still returns
            // the forward fallback on failure.
            if (semaphore_prev[semaphore[cur]].Length == 1 || next_semaphore_point_by_route_num >= semaphore_prev[semaphore[cur]].Length)
                return outpoint;
            outsemaphore = next_semaphore_point_by_route_num;
            cur2 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            for (int j = 0; j < outsemaphore; j++)
                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][j], 1, train_id);
            if (semaphore_switches_prev[semaphore[cur]].Length > outsemaphore)
                switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][outsemaphore], 0, train_id);
            return cur2;
        }

    }

    /// <summary>
    /// Free-way search that tests the point just past each candidate next signal, reached through
    /// semaphore_next and any direction flip, rather than the block-point tables. It sets chain
    /// switches the same way as the early_* methods. It does no block or path checks first and
    /// handles both directions.
    /// </summary>
    public int set_switch_to_free_way_and_find_next_block_point_old(int cur, int increment, int train_id)
    {
        int cur2 = 0, increment2 = 0;
        int outsemaphore = 0;

        if (increment == 1)

            if (semaphore_next[semaphore[cur]].Length > 1)
            {
                if (switch_in_same_direction[semaphore_switches_next[semaphore[cur]][0]])
                {
                    for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
                    {
                        outsemaphore = j;
                        // A branch flagged in semaphore_increment_change_next reverses travel
                        // direction, so the increment is negated before stepping past its signal.
                        increment2 = semaphore_increment_change_next[semaphore[cur]][j] ? -increment : increment;
                        cur2 = semaphore_next[semaphore[cur]][j];
                        get_next_point(cur2, increment2, out cur2, out increment2);
                        if (checkoccupation(cur2))
                        {
                            // For an occupied branch, switch j is set to 1 even if it is already
                            // 1. That still records train_id as last switcher, unless it is the
                            // selected switch_num.
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 1, train_id);
                        }
                        else
                        {
                            switch_switch_to_state(semaphore_switches_next[semaphore[cur]][j], 0, train_id);

                            return cur2;
                        }
                    }
                    // With no free branch, the code uses the entry after the last switch, so
                    // semaphore_next must have one more entry than the switch chain.
                    increment2 = semaphore_increment_change_next[semaphore[cur]][outsemaphore + 1] ? -increment : increment;
                    cur2 = semaphore_next[semaphore[cur]][outsemaphore + 1];
                    get_next_point(cur2, increment2, out cur2, out increment2);
                    return cur2;
                }
                else
                {
                    // When the chain is not in the same direction, branch 0 is used without
                    // changing any switch, unlike the early_* methods, which set switch 0 to state
                    // 0.
                    increment2 = semaphore_increment_change_next[semaphore[cur]][0] ? -increment : increment;
                    cur2 = semaphore_next[semaphore[cur]][0];
                    get_next_point(cur2, increment2, out cur2, out increment2);
                    return cur2;
                }
            }
            else
            {
                // A single next signal needs no switch decision.
                increment2 = semaphore_increment_change_next[semaphore[cur]][0] ? -increment : increment;
                cur2 = semaphore_next[semaphore[cur]][0];
                get_next_point(cur2, increment2, out cur2, out increment2);
                return cur2;
            }
        else
        {
            // The backward case mirrors the forward one using the prev tables and
            // semaphore_increment_change_prev.
            if (semaphore_prev[semaphore[cur]].Length > 1)
            {
                if (switch_in_same_direction[semaphore_switches_prev[semaphore[cur]][0]])
                {
                    for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
                    {
                        outsemaphore = j;
                        increment2 = semaphore_increment_change_prev[semaphore[cur]][j] ? -increment : increment;
                        cur2 = semaphore_prev[semaphore[cur]][j];
                        get_next_point(cur2, increment2, out cur2, out increment2);
                        if (checkoccupation(cur2))
                        {
                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][j], 1, train_id);
                        }
                        else
                        {
                            switch_switch_to_state(semaphore_switches_prev[semaphore[cur]][j], 0, train_id);

                            return cur2;
                        }
                    }
                    increment2 = semaphore_increment_change_prev[semaphore[cur]][outsemaphore + 1] ? -increment : increment;
                    cur2 = semaphore_prev[semaphore[cur]][outsemaphore + 1];
                    get_next_point(cur2, increment2, out cur2, out increment2);
                    return cur2;
                }
                else
                {
                    increment2 = semaphore_increment_change_prev[semaphore[cur]][0] ? -increment : increment;
                    cur2 = semaphore_prev[semaphore[cur]][0];
                    get_next_point(cur2, increment2, out cur2, out increment2);
                    return cur2;
                }
            }
            else
            {
                increment2 = semaphore_increment_change_prev[semaphore[cur]][0] ? -increment : increment;
                cur2 = semaphore_prev[semaphore[cur]][0];
                get_next_point(cur2, increment2, out cur2, out increment2);
                return cur2;
            }
        }


    }

    public void debug_semaphore()
    {
        ;
    }

    /// <summary>
    /// Rewires branch 0 of the signal tables in one direction. Going forward, the signal before
    /// semaphore_point gets point as its branch-0 block point, and semaphore_point copies
    /// target_semaphore's branch-0 next signal and block point. Going backward, the same is done
    /// with next and prev swapped. Other branches are left as they are.
    /// </summary>
    public void set_semaphore_next_block_point(int point, int semaphore_point, int target_semaphore, int increment)
    {

        if (increment == 1)
        {
            // semaphore maps a point to its signal index, so a signal point read from
            // semaphore_prev must go through semaphore again before it indexes the tables.
            semaphore_next_block_point[semaphore[semaphore_prev[semaphore[semaphore_point]][0]]][0] = point;
            semaphore_next[semaphore[semaphore_point]][0] = semaphore_next[semaphore[target_semaphore]][0];
            semaphore_next_block_point[semaphore[semaphore_point]][0] = semaphore_next_block_point[semaphore[target_semaphore]][0];
        }
        else
        {
            semaphore_prev_block_point[semaphore[semaphore_next[semaphore[semaphore_point]][0]]][0] = point;
            semaphore_prev[semaphore[semaphore_point]][0] = semaphore_prev[semaphore[target_semaphore]][0];
            semaphore_prev_block_point[semaphore[semaphore_point]][0] = semaphore_prev_block_point[semaphore[target_semaphore]][0];
        }
    }

    /// <summary>
    /// Reads the current route by counting chain switches in state 1 from the start up to the first
    /// in state 0, and uses that count as the branch index. Example: states 1,0,1 give index 1;
    /// states 1,1 give index 2, the entry past the last switch. A signal without switches gives
    /// index 0.
    /// </summary>
    public int find_next_block_point(int cur, int increment)
    {
        int outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            return semaphore_next_block_point[semaphore[cur]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            return semaphore_prev_block_point[semaphore[cur]][outsemaphore];
        }
    }

    /// <summary>
    /// Returns the block points of the next two signals on the current route. point1 is cur's
    /// selected branch, as in find_next_block_point, and point2 is the same lookup from the next
    /// signal on that branch.
    /// </summary>
    public void find_next_2_block_point(int cur, int increment, out int point1, out int point2)
    {
        int outsemaphore = 0;
        int cur2;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point1 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            // On a branch flagged in semaphore_increment_change_*, the increment is negated, so
            // the second lookup reads the other table. Example: increment 1 with the flag set
            // reads the prev tables at cur2.
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point1 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];
        }
        // The branch counter is reset for the second signal, and its own chain is read with the
        // adjusted increment.
        outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
        }
    }
    /// <summary>
    /// Same as the two-output overload, and also returns point3, the next signal point on the
    /// selected branch, and point4, one step from point3 against the adjusted travel direction.
    /// </summary>
    public void find_next_2_block_point(int cur, int increment, out int point1, out int point2, out int point3, out int point4)
    {
        int outsemaphore = 0;
        int cur2;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point1 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            point3 = semaphore_next[semaphore[cur]][outsemaphore];
            // The increment already includes any direction flip, so -increment steps back from
            // point3 toward cur.
            point4 = get_next_point(point3, -increment);
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point1 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            point3 = semaphore_prev[semaphore[cur]][outsemaphore];
            point4 = get_next_point(point3, -increment);
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];
        }
        outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
        }
    }

    /// <summary>
    /// Variant of find_next_2_block_point_for_switch. If the selected switch_num is not in cur's
    /// chain for the given direction and metroOnMap is set, it searches the opposite direction's
    /// chain instead. found_in_correct_direction is true exactly when the first search did not find
    /// switch_num.
    /// </summary>
    public void find_next_2_block_point_for_switch_level7_bug(int cur, int increment, out int point1, out int point2, out int point3, out int point4)
    {
        int outsemaphore = 0;
        int from_switch_num = 0;
        int cur2;
        bool found_in_correct_direction = true;
        // Keeps the original direction so the fallback search can start from its reverse after
        // increment has been changed.
        int increment_backup = increment;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_num == semaphore_switches_next[semaphore[cur]][j])
                {
                    from_switch_num = j + 1;
                    outsemaphore = j;
                    found_in_correct_direction = false;
                    break;
                }
            }

            // If switch_num is not found, outsemaphore stays 0 and point1 comes from branch 0.
            point1 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_num == semaphore_switches_prev[semaphore[cur]][j])
                {
                    from_switch_num = j + 1;
                    outsemaphore = j;
                    found_in_correct_direction = false;
                    break;
                }
            }
            point1 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];
        }
        if (found_in_correct_direction && metroOnMap)
        {
            // In the fallback, the flip test is inverted, so increment ends with the opposite sign
            // to the normal path. The point2 lookup therefore checks increment == -1 to read the
            // next tables. The point3 search below tests increment as it is left here.
            increment = -increment_backup;
            if (increment == 1)
            {
                for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
                {
                    if (switch_num == semaphore_switches_next[semaphore[cur]][j])
                    {
                        from_switch_num = j + 1;
                        outsemaphore = j;
                        break;
                    }
                }

                point1 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
                increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? -increment : increment;
                cur2 = semaphore_next[semaphore[cur]][outsemaphore];
            }
            else
            {

                for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
                {
                    if (switch_num == semaphore_switches_prev[semaphore[cur]][j])
                    {
                        from_switch_num = j + 1;
                        outsemaphore = j;
                        break;
                    }
                }

                point1 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
                increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? -increment : increment;
                cur2 = semaphore_prev[semaphore[cur]][outsemaphore];
            }
            outsemaphore = 0;
            if (increment == -1)
            {
                for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
                {
                    if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                    outsemaphore++;
                }
                point2 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
            }
            else
            {
                for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
                {
                    if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                    outsemaphore++;
                }
                point2 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
            }
        }
        else
        {
            outsemaphore = 0;
            if (increment == 1)
            {
                for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
                {
                    if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                    outsemaphore++;
                }
                point2 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
            }
            else
            {
                for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
                {
                    if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                    outsemaphore++;
                }
                point2 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
            }
        }
        // point3 resumes counting switches in state 1 just after switch_num, which gives the
        // branch reached with switch_num in state 1. point4 is the next signal's block point on
        // that branch.
        outsemaphore = from_switch_num;
        if (increment == 1)
        {
            for (int j = from_switch_num; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point3 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = from_switch_num; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point3 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];
        }
        outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point4 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point4 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
        }
    }

    /// <summary>
    /// Shows both outcomes of the selected switch (field switch_num) in cur's chain. point1 and
    /// point2 are the block points for switch_num in state 0 and for the signal after it. point3
    /// and point4 are the same for switch_num in state 1, with later switches read from their
    /// current states. If switch_num is not in the chain, point1 is branch 0 and point3 follows the
    /// current route.
    /// </summary>
    public void find_next_2_block_point_for_switch(int cur, int increment, out int point1, out int point2, out int point3, out int point4)
    {
        int outsemaphore = 0;
        int from_switch_num = 0;
        int cur2;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_num == semaphore_switches_next[semaphore[cur]][j])
                {
                    // Position j of switch_num is branch j, whatever state the earlier switches
                    // hold now. from_switch_num = j+1 is where the count for state 1 resumes.
                    // Example: switch_num at position 1 of three switches gives point1 from branch
                    // 1; with the third switch in state 0, point3 comes from branch 2.
                    from_switch_num = j + 1;
                    outsemaphore = j;
                    break;
                }
            }

            point1 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = 0; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_num == semaphore_switches_prev[semaphore[cur]][j])
                {
                    from_switch_num = j + 1;
                    outsemaphore = j;
                    break;
                }
            }
            point1 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];

        }

        // point2 reads the next signal's chain using the increment as adjusted by branch j's
        // direction flag.
        outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point2 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
        }
        // The count starts at j+1 as if switch_num were in state 1, and stops at the first later
        // switch in state 0.
        outsemaphore = from_switch_num;
        if (increment == 1)
        {
            for (int j = from_switch_num; j < semaphore_switches_next[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point3 = semaphore_next_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_next[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_next[semaphore[cur]][outsemaphore];
        }
        else
        {

            for (int j = from_switch_num; j < semaphore_switches_prev[semaphore[cur]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur]][j]] == 0) break;
                outsemaphore++;
            }
            point3 = semaphore_prev_block_point[semaphore[cur]][outsemaphore];
            increment = !semaphore_increment_change_prev[semaphore[cur]][outsemaphore] ? increment : -increment;
            cur2 = semaphore_prev[semaphore[cur]][outsemaphore];

        }
        outsemaphore = 0;
        if (increment == 1)
        {
            for (int j = 0; j < semaphore_switches_next[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_next[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point4 = semaphore_next_block_point[semaphore[cur2]][outsemaphore];
        }
        else
        {
            for (int j = 0; j < semaphore_switches_prev[semaphore[cur2]].Length; j++)
            {
                if (switch_state[semaphore_switches_prev[semaphore[cur2]][j]] == 0) break;
                outsemaphore++;
            }
            point4 = semaphore_prev_block_point[semaphore[cur2]][outsemaphore];
        }
    }

    /// <summary>
    /// Sets a switch to state 0 or 1 and points the switch point's next_point or prev_point (chosen
    /// by switch_dir) at switch_targets[switch, state]. It records train_id as last switcher unless
    /// the switch is the selected switch_num. Moving to 1 also fills a free block with the first
    /// path occupant other than blocker_id, and returning to 0 does not clear it. When the state
    /// already matches, only the last-switcher record changes.
    /// </summary>
    public void switch_switch_to_state(int fswitch_num, byte state, int train_id)
    {
        if (fswitch_num != switch_num)
            switch_last_switcher[fswitch_num] = train_id;
        if (switch_state[fswitch_num] != state)
            if (switch_state[fswitch_num] == 0)
            {
                switch_state[fswitch_num] = 1;
                if (switch_dir[fswitch_num] == 1)
                    next_point[switch_point_number[fswitch_num]] = switch_targets[fswitch_num, 1];
                else
                    prev_point[switch_point_number[fswitch_num]] = switch_targets[fswitch_num, 1];
                // Only a block with no recorded train (-1) is filled, and an existing entry is
                // kept.
                if (blocks[points_block[switch_point_number[fswitch_num]]] == -1)
                {
                    for (int i = 0; i < block_paths[points_block[switch_point_number[fswitch_num]]].Length; i++)
                    {
                        if (paths[block_paths[points_block[switch_point_number[fswitch_num]]][i]] != -1 &&
                            paths[block_paths[points_block[switch_point_number[fswitch_num]]][i]] != blocker_id)
                        {
                            blocks[points_block[switch_point_number[fswitch_num]]] = paths[block_paths[points_block[switch_point_number[fswitch_num]]][i]];
                            break;
                        }
                    }
                }

            }
            else
            {
                switch_state[fswitch_num] = 0;
                if (switch_dir[fswitch_num] == 1)

                    next_point[switch_point_number[fswitch_num]] = switch_targets[fswitch_num, 0];
                else
                    prev_point[switch_point_number[fswitch_num]] = switch_targets[fswitch_num, 0];
            }


    }
    /// <summary>
    /// Toggles a switch from its current state. It rewires the point held in the field cur_switch,
    /// not switch_point_number, so callers need cur_switch to be that switch's point. It stores the
    /// new state in switch_info[0] and calls highlight_path. Unlike switch_switch_to_state, it
    /// always records train_id and never updates blocks.
    /// </summary>
    public void switch_switch(int fswitch_num, int increment, int train_id)
    {
        switch_last_switcher[fswitch_num] = train_id;

        if (switch_state[fswitch_num] == 0)
        {
            switch_state[fswitch_num] = 1;
            if (switch_dir[fswitch_num] == 1)
                next_point[cur_switch] = switch_targets[fswitch_num, 1];
            else
                prev_point[cur_switch] = switch_targets[fswitch_num, 1];


        }
        else
        {

            switch_state[fswitch_num] = 0;

            if (switch_dir[fswitch_num] == 1)

                next_point[cur_switch] = switch_targets[fswitch_num, 0];
            else
                prev_point[cur_switch] = switch_targets[fswitch_num, 0];
        }

        switch_info[0] = switch_state[fswitch_num];

        highlight_path();
    }

    /// <summary>
    /// Predicts the step from cur as if its switch were in a chosen state, without reading
    /// switch_state. At a switch met in its facing direction, a switchable switch with
    /// switch_switched goes to target 1, applies switch_increment and sets switch_passed. Otherwise
    /// it goes to target 0 with the increment unchanged. A non-switchable switch keeps the linked
    /// neighbour and applies switch_increment.
    /// </summary>
    public void get_next_point_with_defined_switch_state(int cur, int increment, bool switch_switched, out bool switch_passed, out int outcur, out int outincrement)
    {
        outcur = increment == 1 ? next_point[cur] : prev_point[cur];
        outincrement = increment;
        switch_passed = false;
        // An is_switch value of -10 means cur is not a switch, so the plain neighbour and
        // increment stand.
        if (is_switch[cur] != -10)
        {
            if (switch_dir[is_switch[cur]] == increment)
            {
                if (switch_switched && switch_switcheable[is_switch[cur]])
                {
                    switch_passed = true;
                    outcur = switch_targets[is_switch[cur], 1];
                    outincrement = increment * switch_increment[is_switch[cur]];

                }
                else
                {
                    if (!switch_switcheable[is_switch[cur]])
                    {
                        outincrement = increment * switch_increment[is_switch[cur]];
                        return;
                    }
                    outcur = switch_targets[is_switch[cur], 0];


                }
            }
        }
    }

    /// <summary>
    /// Gives cur's neighbour as if its switch were in state 0. A thrown switchable switch met in
    /// its facing direction returns switch_targets[..,0] instead of the rewired neighbour. Any
    /// direction change is not reported.
    /// </summary>
    public int get_next_point_without_switches_state(int cur, int increment)
    {
        int nextpoint = increment == 1 ? next_point[cur] : prev_point[cur];
        if (is_switch[cur] != -10)
        {

            if (switch_state[is_switch[cur]] != 0)
                if (switch_switcheable[is_switch[cur]] && switch_dir[is_switch[cur]] == increment)
                    nextpoint = switch_targets[is_switch[cur], 0];


        }
        return nextpoint;
    }
    /// <summary>
    /// Follows the current rewiring, so a thrown switch is already taken into account, but a change
    /// of direction is not returned.
    /// </summary>
    public int get_next_point(int cur, int increment)
    {

        return increment == 1 ? next_point[cur] : prev_point[cur];

    }
    /// <summary>
    /// Advances until a signal point (semaphore != -1) is reached and returns the point after it;
    /// if cur is a signal point, its neighbour is returned. The loop ends only at a signal point,
    /// and the increment is never updated at switches.
    /// </summary>
    public int get_next_block_point(int cur, int increment)
    {
        while (semaphore[cur] == -1)
        {
            cur = get_next_point(cur, increment);
        }
        return get_next_point(cur, increment);
    }
    /// <summary>
    /// Returns the neighbour and the travel direction after the step. The increment is multiplied
    /// by switch_increment only at a thrown switch entered in its facing direction. Example:
    /// increment 1 through a thrown facing switch with switch_increment -1 yields -1; in state 0,
    /// or from the trailing side, it stays 1.
    /// </summary>
    public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
    {
        outcur = increment == 1 ? next_point[cur] : prev_point[cur];
        if (is_switch[cur] != -10)
        {
            if (switch_state[is_switch[cur]] == 0)
                outincrement = increment;
            else
            {
                if (switch_dir[is_switch[cur]] == increment)
                {

                    outincrement = increment * switch_increment[is_switch[cur]];
                }
                else
                    outincrement = increment;
            }
        }
        else
        {
            outincrement = increment;
        }
    }
    /// <summary>
    /// Same step as the four-argument overload, and also returns the reached point's electricity
    /// when its electricity_type equals electricity_type_for_check, and 0 otherwise.
    /// </summary>
    public void get_next_point(int cur, int increment, byte electricity_type_for_check, out int outcur, out int outincrement, out float curelectricity)
    {
        outcur = increment == 1 ? next_point[cur] : prev_point[cur];
        curelectricity = electricity_type[outcur] == electricity_type_for_check ? electricity[outcur] : 0;

        if (is_switch[cur] != -10)
        {
            if (switch_state[is_switch[cur]] == 0)
                outincrement = increment;
            else
            {
                if (switch_dir[is_switch[cur]] == increment)
                {

                    outincrement = increment * switch_increment[is_switch[cur]];
                }
                else
                    outincrement = increment;
            }
        }
        else
        {
            outincrement = increment;
        }
    }
    /// <summary>
    /// Steps against the given direction: prev_point for increment 1, next_point for anything else.
    /// </summary>
    public int get_prev_point(int cur, int increment)
    {
        return increment == 1 ? prev_point[cur] : next_point[cur];
    }

    /// <summary>
    /// Returns 0 for a point whose electricity type differs from the one checked.
    /// </summary>
    public float get_current_point_electricity(int cur, byte electricity_type_for_check)
    {
        return electricity_type[cur] == electricity_type_for_check ? electricity[cur] : 0;
    }
    public float get_current_point_electricity_and_type(int cur, out byte electricity_type_out)
    {
        electricity_type_out = electricity_type[cur];
        return electricity[cur];
    }

    public byte get_current_point_electricity_type(int cur)
    {
        return electricity_type[cur];
    }
}
