/*
 * Builds a track network from a text export of track points, derives switches, blocks and
 * semaphores from it, marks switches with station and power codes, and writes the result as
 * several level text files. MakeAll runs a fixed sequence. readFile fills per-point arrays,
 * pathAnalizer turns coincident points into switches, blockAnalizer and findnextsemaphores link
 * blocks and semaphores, and the Find_* methods stamp codes before writeFile serialises
 * everything. All steps share the class fields, and each reads what earlier steps set, so the call
 * order matters. get_next_point and get_next_point_on_switch are the walking primitives: a walk is
 * a point index plus an increment of +1 (along next_point) or -1 (along prev_point).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// A MonoBehaviour with no per-frame work; the fields carry data from one step of MakeAll to the
/// next.
/// </summary>
public class PathAnalizeSave : MonoBehaviour
{
  /// <summary>
  /// Set by MakeAll from the ObjectsGenerator on the object named objects and used in every output
  /// file name.
  /// </summary>
  private string Level_name;
  /// <summary>
  /// Index i in every per-point array refers to the same track point; readFile sizes them all from
  /// the count line.
  /// </summary>
  [HideInInspector]
  public Vector3[] points;
  /// <summary>
  /// Neighbour indices; -10 marks no neighbour, and any value below -1 makes the point an open end
  /// for switch pairing.
  /// </summary>
  [HideInInspector]
  public int[] prev_point;
  [HideInInspector]
  public int[] next_point;
  /// <summary>
  /// -10 for ordinary points, otherwise the index into the per-switch arrays.
  /// </summary>
  private int[] is_switch;
  /// <summary>
  /// Partner points found at the same spot by pathAnalizer, -10 when none; a second partner goes
  /// into switch_point2.
  /// </summary>
  private int[] switch_point;
  private int[] switch_point2;
  /// <summary>
  /// Read only when metroOnMap is on and written with one decimal.
  /// </summary>
  private float[] underground;
  /// <summary>
  /// Per switch, ±1: -1 when the partner track is numbered the other way, so a walk crossing it
  /// must flip its increment.
  /// </summary>
  private int[] switch_increment;
  private int[,] switch_increment_array;
  private bool[] switch_switcheable;
  /// <summary>
  /// [s,0] is the straight neighbour and [s,1] the branch; set only for switchable switches and
  /// left at 0 for open-end ones.
  /// </summary>
  private int[,] switch_targets;
  /// <summary>
  /// 0 for switchable switches, 1 for open-end ones; get_next_point applies switch_increment only
  /// when this is not 0.
  /// </summary>
  private byte[] switch_state;
  /// <summary>
  /// The increment with which a walk reaches a switchable switch as a fork; open-end switches get
  /// theirs from calc_dir_for_unswitheable_switch.
  /// </summary>
  private int[] switch_dir;
  private int[] switch_pre_semaphore_point;
  private int[] switch_pre_semaphore_point_increment;
  private int[] switch_point_number;
  private bool[] switch_in_same_direction;
  private int[,] switch_next;
  private int[] switch_side;
  private int[] switch_next_path;
  private int[] switch_point_to_shock;
  private int[] switch_block;
  /// <summary>
  /// Per-switch code written to the level file: 1 from Find_Switches_To_Station_Type_3, 2 from
  /// special point 1, 3 and 4 for power changes, 7 for side-station switches, and 0, 3, 5, 6, 8, 9
  /// from other special points; later steps overwrite earlier ones.
  /// </summary>
  private byte[] switch_to_station_type_3;
  private int[] path;
  /// <summary>
  /// -1 marks a semaphore point; other values are block numbers up to max_block.
  /// </summary>
  private int[] block;
  private int[] direction;
  /// <summary>
  /// Nonzero at station borders; pathAnalizer turns input values into 1 or -1, and
  /// Find_Terminal_Points sets -10.
  /// </summary>
  private int[] station_border;
  /// <summary>
  /// After readFile: 1 for unpowered points, 0 otherwise; electricity_type keeps the 0/1/3 code.
  /// </summary>
  private int[] no_electricity;
  private int[] electricity_type;
  private int[] special_point;
  private int[] station_type;
  private int[] station_side;
  private int[] station_number;
  private int[] station_path_number;
  private bool[] block_simple;
  /// <summary>
  /// Semaphore number per point, -1 for every other point.
  /// </summary>
  private int[] semaphore;
  private int semaphore_count;
  /// <summary>
  /// When set, MakeAll also runs SaveReference.
  /// </summary>
  public bool save_reference;
  /// <summary>
  /// Created only when sidePassengerStations is on.
  /// </summary>
  private List<PathAnalizeSave.StationBlocker> Blockers;
  /// <summary>
  /// Highest block and path numbers seen by readFile; -1 until then.
  /// </summary>
  private int max_block = -1;
  private int max_path = -1;
  /// <summary>
  /// Jagged tables indexed by block, semaphore or switch number with a fixed capacity of 10000
  /// entries; a number of 10000 or more indexes out of range.
  /// </summary>
  private int[][] block_switches = new int[10000][];
  private int[][] block_paths = new int[10000][];
  private int[][] semaphore_next = new int[10000][];
  private int[][] semaphore_prev = new int[10000][];
  private int[][] semaphore_next_block_point = new int[10000][];
  private int[][] semaphore_prev_block_point = new int[10000][];
  private bool[][] semaphore_increment_change_next = new bool[10000][];
  private bool[][] semaphore_increment_change_prev = new bool[10000][];
  private int[][] semaphore_switches_next = new int[10000][];
  private int[][] semaphore_switches_prev = new int[10000][];
  private int[][] switch_station_points_1 = new int[10000][];
  private int[][] switch_station_points_1_start_index = new int[10000][];
  private int[][] switch_station_points_2 = new int[10000][];
  private int[][] switch_station_points_2_start_index = new int[10000][];
  private bool[][] switch_on_block_with_several_switches = new bool[10000][];
  private int[][] switch_to_station_type = new int[10000][];
  /// <summary>
  /// Set for a switch whose first station point is directly followed by a border; changes the count
  /// writeFile emits.
  /// </summary>
  private bool[] switch_before_end_station_1 = new bool[10000];

  /// <summary>
  /// Turns coincident point pairs into switches and fills the per-switch arrays; it relies on
  /// readFile's -10 initialisation of is_switch, switch_point and switch_point2.
  /// </summary>
  private void pathAnalizer()
  {
    // Two points closer than this in world units count as the same spot.
    float max_switch_distance = 0.015f;
    int switch_count = 0;
    // Normalises neighbour order so a sequential neighbour sits on the matching side: point 5 with
    // prev 6 and next 9 becomes prev 9, next 6. The later steps compare prev and next across
    // partners, so this must run first.
    for (int index = 0; index < points.Length; ++index)
    {
      if (prev_point[index] == index + 1)
      {
        prev_point[index] = next_point[index];
        next_point[index] = index + 1;
      }
      if (next_point[index] == index - 1)
      {
        next_point[index] = prev_point[index];
        prev_point[index] = index - 1;
      }
    }
    // O(n²) pairing: a pair becomes a switch only if exactly one of the two points is an open end,
    // so two ordinary points that touch are never paired. Each point of a pair is marked in its
    // own outer iteration.
    for (int p1 = 0; p1 < points.Length; ++p1)
    {
      bool p1_open = false;
      if (prev_point[p1] < -1 || next_point[p1] < -1)
        p1_open = true;
      for (int p2 = 0; p2 < points.Length; ++p2)
      {
        bool p2_open = false;
        if (prev_point[p2] < -1 || next_point[p2] < -1)
          p2_open = true;
        if (p2 != p1 && Vector3.Magnitude(points[p1] - points[p2]) < max_switch_distance && p1_open != p2_open)
        {
          // Each new partner bumps switch_count, so a point with two partners keeps the later
          // number; a third partner overwrites is_switch without bumping the count.
          is_switch[p1] = switch_count;
          if (switch_point[p1] == -10)
          {
            switch_point[p1] = p2;
            ++switch_count;
          }
          else if (switch_point2[p1] == -10)
          {
            switch_point2[p1] = p2;
            ++switch_count;
          }
        }
      }
    }
    // Per-switch arrays get one slot beyond the count, and writeFile emits switch_increment.Length
    // rows, so that slot is written too.
    switch_increment = new int[switch_count + 1];
    switch_switcheable = new bool[switch_count + 1];
    switch_targets = new int[switch_count + 1, 2];
    switch_state = new byte[switch_count + 1];
    switch_dir = new int[switch_count + 1];
    switch_in_same_direction = new bool[switch_count + 1];
    switch_next = new int[switch_count + 1, 2];
    switch_point_number = new int[switch_count + 1];
    switch_pre_semaphore_point = new int[switch_count + 1];
    switch_pre_semaphore_point_increment = new int[switch_count + 1];
    switch_side = new int[switch_count + 1];
    switch_next_path = new int[switch_count + 1];
    switch_point_to_shock = new int[switch_count + 1];
    switch_block = new int[switch_count + 1];
    switch_to_station_type_3 = new byte[switch_count + 1];
    // Open-end points become non-switchable switches: their missing neighbour is borrowed from the
    // partner, picking the partner neighbour that continues the open point's existing direction.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1)
      {
        if (prev_point[index] < -1 || next_point[index] < -1)
        {
          switch_switcheable[is_switch[index]] = false;
          // Unit-length probes from the shared spot toward the partner's prev and next neighbours;
          // the probe nearer the open point's own neighbour tells which side that track comes
          // from.
          Vector3 prev_dir_point = Vector3.Normalize(points[prev_point[switch_point[index]]] - points[index]) + points[index];
          Vector3 next_dir_point = Vector3.Normalize(points[next_point[switch_point[index]]] - points[index]) + points[index];
          if (next_point[index] < -1)
          {
            // Example: if the open point's prev lies near the probe toward the partner's prev,
            // travel continues onto the partner's next and switch_increment is 1; otherwise it
            // joins the partner's prev and the increment flips to -1.
            if (Vector3.Magnitude(points[prev_point[index]] - prev_dir_point) < Vector3.Magnitude(points[prev_point[index]] - next_dir_point))
            {
              switch_increment[is_switch[index]] = 1;
              next_point[index] = next_point[switch_point[index]];
            }
            else
            {
              switch_increment[is_switch[index]] = -1;
              next_point[index] = prev_point[switch_point[index]];
            }
          }
          else if (Vector3.Magnitude(points[next_point[index]] - next_dir_point) < Vector3.Magnitude(points[next_point[index]] - prev_dir_point))
          {
            switch_increment[is_switch[index]] = 1;
            prev_point[index] = prev_point[switch_point[index]];
          }
          else
          {
            switch_increment[is_switch[index]] = -1;
            prev_point[index] = next_point[switch_point[index]];
          }
        }
        else
          switch_switcheable[is_switch[index]] = true;
      }
    }
    // Here index is the closed point of a switchable pair, and switch_point is its open partner,
    // which now shares one neighbour with it; the partner's other neighbour is the branch.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1)
      {
        switch_point_number[is_switch[index]] = index;
        // State 1 makes get_next_point apply switch_increment whenever a walk leaves an open-end
        // point; state 0 leaves branching to get_next_point_on_switch.
        if (!switch_switcheable[is_switch[index]])
          switch_state[is_switch[index]] = 1;
        if (switch_switcheable[is_switch[index]])
        {
          switch_state[is_switch[index]] = 0;
          // switch_targets[s,1] becomes the partner's neighbour on the side not shared with this
          // point, i.e. the branch.
          if (prev_point[switch_point[index]] == prev_point[index])
            switch_targets[is_switch[index], 1] = next_point[switch_point[index]];
          if (prev_point[switch_point[index]] == next_point[index])
            switch_targets[is_switch[index], 1] = next_point[switch_point[index]];
          if (next_point[switch_point[index]] == prev_point[index])
            switch_targets[is_switch[index], 1] = prev_point[switch_point[index]];
          if (next_point[switch_point[index]] == next_point[index])
            switch_targets[is_switch[index], 1] = prev_point[switch_point[index]];
          // If the shared neighbour is this point's next, the fork is met while travelling with
          // increment -1, so switch_dir is -1 and the straight target is prev; otherwise
          // switch_dir is 1 and the straight target is next.
          if (next_point[switch_point[index]] == next_point[index] || prev_point[switch_point[index]] == next_point[index])
          {
            switch_dir[is_switch[index]] = -1;
            switch_targets[is_switch[index], 0] = prev_point[index];
          }
          else
          {
            switch_targets[is_switch[index], 0] = next_point[index];
            switch_dir[is_switch[index]] = 1;
          }
          // 1 when both points share prev with prev or next with next (same numbering sense), -1
          // when the branch is numbered the other way.
          if (next_point[switch_point[index]] == next_point[index] || prev_point[switch_point[index]] == prev_point[index])
            switch_increment[is_switch[index]] = 1;
          else
            switch_increment[is_switch[index]] = -1;
        }
      }
    }
    // Follows the branch until the first point with a nonzero direction and records whether it
    // equals the switch point's own direction.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1 && switch_switcheable[is_switch[index]])
      {
        int increment = switch_dir[is_switch[index]];
        int curr_pp = index;
        int dir = direction[index];
        get_next_point_on_switch(curr_pp, increment, out curr_pp, out increment);
        while (true)
        {
          if (direction[curr_pp] == 0)
          {
            get_next_point(curr_pp, increment, out curr_pp, out increment);
          }
          else
          {
            if (direction[curr_pp] == dir)
            {
              switch_in_same_direction[is_switch[index]] = true;
              break;
            }
            switch_in_same_direction[is_switch[index]] = false;
            break;
          }
        }
      }
    }
    // switch_side comes from the y component of a cross product, i.e. which way the branch turns
    // in the horizontal plane; 1 when y > 0.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1 && switch_switcheable[is_switch[index]])
      {
        Vector3 cross = Vector3.Cross(points[switch_targets[is_switch[index], 0]] - points[index], points[switch_targets[is_switch[index], 1]] - points[index]);
        switch_side[is_switch[index]] = cross.y > 0f ? 1 : 0;
        // A second test uses points two steps along the straight and along the branch; when it
        // disagrees with the first it overrides it, so this result is the one written.
        int straight_pp;
        int increment = switch_dir[is_switch[index]];
        get_next_point(index, increment, out straight_pp, out increment);
        get_next_point(straight_pp, increment, out straight_pp, out increment);
        int turn_pp;
        increment = switch_dir[is_switch[index]];
        get_next_point_on_switch(index, increment, out turn_pp, out increment);
        get_next_point(turn_pp, increment, out turn_pp, out increment);
        cross = Vector3.Cross(points[straight_pp] - points[index], points[turn_pp] - points[index]);
        int side = cross.y > 0f ? 1 : 0;
        if (side != switch_side[is_switch[index]])
          switch_side[is_switch[index]] = side;
      }
    }
    // switch_block copies the block of every switch point; for switchable ones the loop then walks
    // down the branch while it stays on the path of its first point.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1)
      {
        switch_block[is_switch[index]] = block[index];
        if (switch_switcheable[is_switch[index]])
        {
          int increment = switch_dir[is_switch[index]];
          int curr_pp = index;
          get_next_point_on_switch(curr_pp, increment, out curr_pp, out increment);
          int start_pp = curr_pp;
          switch_next_path[is_switch[index]] = path[curr_pp];
          // switch_point_to_shock ends as the last branch point still on that first path and
          // switch_next_path as the path of the point after it. Example: branch paths 4, 4, 4, 7
          // give the third point and path 7.
          while (switch_next_path[is_switch[index]] == path[start_pp])
          {
            switch_point_to_shock[is_switch[index]] = curr_pp;
            get_next_point(curr_pp, increment, out curr_pp, out increment);
            switch_next_path[is_switch[index]] = path[curr_pp];
          }
        }
      }
    }
    // A border point becomes 1 if another border lies 2 to 11 plain next_point steps ahead, else
    // -1. Example: borders at 100 and 104 with sequential numbering give 100 the value 1. A
    // negative index stops the walk; if the point two ahead is already missing, the input value
    // stays.
    for (int index = 0; index < points.Length; ++index)
    {
      if (station_border[index] != 0)
      {
        int curr_pp = next_point[index];
        for (int step = 0; step < 10; ++step)
        {
          curr_pp = next_point[curr_pp];
          if (curr_pp >= 0)
          {
            if (station_border[curr_pp] != 0)
            {
              station_border[index] = 1;
              break;
            }
            station_border[index] = -1;
          }
          else
            break;
        }
      }
    }
  }

  /// <summary>
  /// Fills switch_dir for open-end switches: 1 when the point's next is a neighbour of its partner,
  /// else -1. MakeAll runs this after findnextsemaphores, so during that search these entries are
  /// still 0 and never match an increment of ±1.
  /// </summary>
  private void calc_dir_for_unswitheable_switch()
  {
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1 && !switch_switcheable[is_switch[index]])
      {
        if (next_point[switch_point[index]] == next_point[index] || prev_point[switch_point[index]] == next_point[index])
          switch_dir[is_switch[index]] = 1;
        else
          switch_dir[is_switch[index]] = -1;
      }
    }
  }

  /// <summary>
  /// Per block, decides whether it is simple and lists its switchable switches and their paths;
  /// block_points has room for 1000 points per block.
  /// </summary>
  private void blockAnalizer()
  {
    block_simple = new bool[max_block + 2];
    int[] path_exits = new int[max_path + 1];
    int[] block_points = new int[1000];
    for (int b = 0; b < max_block + 1; ++b)
    {
      // path_exits is reused for every block, so it is cleared first.
      Array.Clear(path_exits, 0, path_exits.Length);
      int count = 0;
      for (int p = 0; p < points.Length; ++p)
      {
        if (block[p] == b)
        {
          block_points[count] = p;
          ++count;
        }
      }
      List<int> block_path_list = new List<int>();
      for (int i = 0; i < count; ++i)
      {
        if (!block_path_list.Contains(path[block_points[i]]))
          block_path_list.Add(path[block_points[i]]);
        // A point counts as an exit of its path when either neighbour has block -1, which is how
        // semaphore points are marked.
        if (block[next_point[block_points[i]]] == -1 || block[prev_point[block_points[i]]] == -1)
          ++path_exits[path[block_points[i]]];
      }
      int multi_exit_paths = 0;
      foreach (int path_num in block_path_list)
      {
        if (path_exits[path_num] > 1)
          ++multi_exit_paths;
      }
      // Not simple only when more than one path has two or more exits and the block spans more
      // than one path. Example: two paths each entered and left through semaphores give false; one
      // through path gives true.
      if (multi_exit_paths > 1 && block_path_list.Count > 1)
        block_simple[b] = false;
      else
        block_simple[b] = true;
      int switch_count = 0;
      List<int> switch_paths = new List<int>();
      for (int i = 0; i < count; ++i)
      {
        if (is_switch[block_points[i]] > -1 && switch_switcheable[is_switch[block_points[i]]])
        {
          ++switch_count;
          if (!switch_paths.Contains(path[block_points[i]]))
            switch_paths.Add(path[block_points[i]]);
        }
      }
      // Switch numbers go in order of point index; block_paths holds the distinct paths of those
      // switch points in first-seen order.
      block_switches[b] = new int[switch_count];
      int k = 0;
      for (int i = 0; i < count; ++i)
      {
        if (is_switch[block_points[i]] > -1 && switch_switcheable[is_switch[block_points[i]]])
        {
          block_switches[b][k] = is_switch[block_points[i]];
          ++k;
        }
      }
      block_paths[b] = new int[switch_paths.Count];
      for (int i = 0; i < block_paths[b].Length; ++i)
        block_paths[b][i] = switch_paths[i];
    }
  }

  /// <summary>
  /// One step along the graph: next_point for increment 1, prev_point for any other value. Leaving
  /// an open-end switch multiplies the increment by switch_increment, so a walk crossing onto
  /// reversed numbering keeps heading the same way; at switchable switches the walk always goes
  /// straight.
  /// </summary>
  public void get_next_point(int cur, int increment, out int outcur, out int outincrement)
  {
    outcur = increment != 1 ? prev_point[cur] : next_point[cur];
    // Only switch points reach the per-switch lookups; ordinary points carry -10.
    if (is_switch[cur] != -10)
    {
      if (switch_state[is_switch[cur]] == 0)
        outincrement = increment;
      else
        outincrement = increment * switch_increment[is_switch[cur]];
    }
    else
      outincrement = increment;
  }

  /// <summary>
  /// Takes the branch at the switch at cur: jumps to switch_targets[s,1] and applies
  /// switch_increment. cur must be a switch point, since -10 would index the arrays out of range.
  /// </summary>
  public void get_next_point_on_switch(
    int cur,
    int increment,
    out int outcur,
    out int outincrement)
  {
    outcur = switch_targets[is_switch[cur], 1];
    outincrement = increment * switch_increment[is_switch[cur]];
  }

  /// <summary>
  /// Mirror of get_next_point's first step: the neighbour one step against the increment, with no
  /// switch handling.
  /// </summary>
  public int get_prev_point(int cur, int increment) => increment != 1 ? next_point[cur] : prev_point[cur];

  /// <summary>
  /// Numbers every block -1 point as a semaphore in point order, then walks from each to the next
  /// semaphores forward and backward, recording the straight target and branch targets. Each
  /// direction is walked twice, once to count facing switches and size arrays and once to fill
  /// them. A final loop links each switchable switch to its next facing switches and the semaphore
  /// behind it.
  /// </summary>
  private void findnextsemaphores()
  {
    semaphore = new int[points.Length];
    semaphore_count = 0;
    for (int index = 0; index < points.Length; ++index)
    {
      if (block[index] == -1)
      {
        semaphore[index] = semaphore_count;
        ++semaphore_count;
      }
      else
        semaphore[index] = -1;
    }
    for (int index = 0; index < points.Length; ++index)
    {
      if (semaphore[index] != -1)
      {
        int increment = 1;
        int curr_pp = index;
        int switch_count = 0;
        int switch_pp = -1;
        int target_count = 0;
        int block_pp;
        int steps = 0;
        bool found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          // A facing switch is one reached while moving in its switch_dir, i.e. where the walk
          // could fork; only the last one seen is kept in switch_pp.
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            ++switch_count;
            switch_pp = curr_pp;
          }
          // A semaphore reached with a fork pending ends the straight route; the walk restarts
          // down the pending switch's branch, so the next semaphore found belongs to that branch.
          if (semaphore[curr_pp] != -1 && switch_pp != -1)
          {
            get_next_point_on_switch(switch_pp, increment, out curr_pp, out increment);
            switch_pp = -1;
          }
          if (semaphore[curr_pp] != -1 && switch_pp == -1)
          {
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        // A failed search returns from the whole method, so later semaphores and the switch loop
        // below keep their unset null or zero entries.
        if (!found)
          return;
        // Sized from the facing-switch count plus one; only the last fork before a semaphore is
        // branched into, so trailing slots can stay 0. Example: S1, S2, semaphore A, then
        // semaphore B on S2's branch give targets A and B in a 3-slot array.
        semaphore_next[semaphore[index]] = new int[switch_count + 1];
        semaphore_next_block_point[semaphore[index]] = new int[switch_count + 1];
        semaphore_increment_change_next[semaphore[index]] = new bool[switch_count + 1];
        semaphore_switches_next[semaphore[index]] = new int[switch_count];
        increment = 1;
        curr_pp = index;
        switch_count = 0;
        steps = 0;
        found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            semaphore_switches_next[semaphore[index]][switch_count] = is_switch[curr_pp];
            ++switch_count;
            switch_pp = curr_pp;
          }
          if (semaphore[curr_pp] != -1 && switch_pp != -1)
          {
            semaphore_next[semaphore[index]][target_count] = curr_pp;
            // Records whether the increment has flipped since the start value of 1; the block
            // point is the first point beyond the target semaphore.
            semaphore_increment_change_next[semaphore[index]][target_count] = increment != 1;
            get_next_point(curr_pp, increment, out block_pp, out int _);
            semaphore_next_block_point[semaphore[index]][target_count] = block_pp;
            get_next_point_on_switch(switch_pp, increment, out curr_pp, out increment);
            switch_pp = -1;
            ++target_count;
          }
          if (semaphore[curr_pp] != -1 && switch_pp == -1)
          {
            semaphore_next[semaphore[index]][target_count] = curr_pp;
            semaphore_increment_change_next[semaphore[index]][target_count] = increment != 1;
            get_next_point(curr_pp, increment, out block_pp, out int _);
            semaphore_next_block_point[semaphore[index]][target_count] = block_pp;
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
        // The same two passes against numbering, starting at -1; here a flip means the increment
        // is no longer -1.
        increment = -1;
        curr_pp = index;
        switch_count = 0;
        steps = 0;
        found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            ++switch_count;
            switch_pp = curr_pp;
          }
          if (semaphore[curr_pp] != -1 && switch_pp != -1)
          {
            get_next_point_on_switch(switch_pp, increment, out curr_pp, out increment);
            switch_pp = -1;
          }
          if (semaphore[curr_pp] != -1 && switch_pp == -1)
          {
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
        semaphore_prev[semaphore[index]] = new int[switch_count + 1];
        semaphore_prev_block_point[semaphore[index]] = new int[switch_count + 1];
        semaphore_increment_change_prev[semaphore[index]] = new bool[switch_count + 1];
        semaphore_switches_prev[semaphore[index]] = new int[switch_count];
        increment = -1;
        curr_pp = index;
        switch_count = 0;
        target_count = 0;
        steps = 0;
        found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            semaphore_switches_prev[semaphore[index]][switch_count] = is_switch[curr_pp];
            ++switch_count;
            switch_pp = curr_pp;
          }
          if (semaphore[curr_pp] != -1 && switch_pp != -1)
          {
            semaphore_prev[semaphore[index]][target_count] = curr_pp;
            semaphore_increment_change_prev[semaphore[index]][target_count] = increment != -1;
            get_next_point(curr_pp, increment, out block_pp, out int _);
            semaphore_prev_block_point[semaphore[index]][target_count] = block_pp;
            get_next_point_on_switch(switch_pp, increment, out curr_pp, out increment);
            switch_pp = -1;
            ++target_count;
          }
          if (semaphore[curr_pp] != -1 && switch_pp == -1)
          {
            semaphore_prev[semaphore[index]][target_count] = curr_pp;
            semaphore_increment_change_prev[semaphore[index]][target_count] = increment != -1;
            get_next_point(curr_pp, increment, out block_pp, out int _);
            semaphore_prev_block_point[semaphore[index]][target_count] = block_pp;
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
      }
    }
    // switch_next[s,0] is the first facing switch straight ahead, switch_next[s,1] the first after
    // taking the branch; switch_pre_semaphore_point is the first semaphore behind the switch.
    for (int index = 0; index < points.Length; ++index)
    {
      if (is_switch[index] > -1 && switch_switcheable[is_switch[index]])
      {
        int increment = switch_dir[is_switch[index]];
        int curr_pp = index;
        int steps = 0;
        bool found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            switch_next[is_switch[index], 0] = curr_pp;
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
        increment = -switch_dir[is_switch[index]];
        curr_pp = index;
        steps = 0;
        found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (semaphore[curr_pp] != -1)
          {
            switch_pre_semaphore_point[is_switch[index]] = curr_pp;
            // Negated so the saved increment leads from that semaphore toward the switch.
            switch_pre_semaphore_point_increment[is_switch[index]] = -increment;
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
        increment = switch_dir[is_switch[index]];
        curr_pp = index;
        get_next_point_on_switch(curr_pp, increment, out curr_pp, out increment);
        steps = 0;
        found = false;
        do
        {
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (is_switch[curr_pp] > -1 && switch_dir[is_switch[curr_pp]] == increment)
          {
            switch_next[is_switch[index], 1] = curr_pp;
            found = true;
            break;
          }
          ++steps;
        }
        while (steps <= 1000);
        if (!found)
          return;
      }
    }
  }

  /// <summary>
  /// Parses a count line and then one colon-separated line per point. Arrays are sized from the
  /// count, so extra lines overflow and missing ones leave default entries.
  /// </summary>
  private void readFile()
  {
    // The PathAnalizer on the object named path decides whether each line carries an underground
    // value.
    bool metroOnMap = GameObject.Find("path").GetComponent<PathAnalizer>().metroOnMap;
    string str = "d:\\Projects\\JD\\path.txt";
    StreamReader streamReader = new StreamReader(str);
    int point_count = int.Parse(streamReader.ReadLine());
    points = new Vector3[point_count];
    prev_point = new int[point_count];
    next_point = new int[point_count];
    is_switch = new int[point_count];
    switch_point = new int[point_count];
    switch_point2 = new int[point_count];
    path = new int[point_count];
    block = new int[point_count];
    direction = new int[point_count];
    no_electricity = new int[point_count];
    electricity_type = new int[point_count];
    special_point = new int[point_count];
    station_border = new int[point_count];
    station_type = new int[point_count];
    station_side = new int[point_count];
    station_number = new int[point_count];
    station_path_number = new int[point_count];
    underground = new float[point_count];
    int i = 0;
    str = streamReader.ReadLine();
    while (str != null)
    {
      // Field 0 is not read; x is negated on load, y and z are kept, all parsed with invariant
      // culture.
      string[] parts = str.Split(':');
      points[i].Set(-float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
      path[i] = int.Parse(parts[4]);
      block[i] = int.Parse(parts[5]);
      direction[i] = int.Parse(parts[6]);
      no_electricity[i] = int.Parse(parts[7]);
      special_point[i] = int.Parse(parts[8]);
      station_border[i] = int.Parse(parts[9]);
      station_type[i] = int.Parse(parts[10]);
      station_side[i] = int.Parse(parts[11]);
      station_number[i] = int.Parse(parts[12]);
      station_path_number[i] = int.Parse(parts[13]);
      // Input electricity code 1 maps to type 0, 3 to type 3, anything else to type 1;
      // no_electricity is then 1 only for type 0. Example: input 1 gives type 0 and no_electricity
      // 1, input 3 gives type 3 and 0.
      electricity_type[i] = 1;
      if (no_electricity[i] == 1)
        electricity_type[i] = 0;
      if (no_electricity[i] == 3)
        electricity_type[i] = 3;
      no_electricity[i] = electricity_type[i] <= 0 ? 1 : 0;
      if (block[i] > max_block)
        max_block = block[i];
      if (path[i] > max_path)
        max_path = path[i];
      // Field 14 is prev; field 15 is next only if the line is long enough. With metroOnMap the
      // last field is the underground value, so a 16-field line has no next and gets -10.
      prev_point[i] = int.Parse(parts[14]);
      if (metroOnMap)
      {
        if (parts.Length > 16)
        {
          next_point[i] = int.Parse(parts[15]);
          underground[i] = float.Parse(parts[16], CultureInfo.InvariantCulture);
        }
        else
        {
          next_point[i] = -10;
          underground[i] = float.Parse(parts[15], CultureInfo.InvariantCulture);
        }
      }
      else if (parts.Length > 15)
        next_point[i] = int.Parse(parts[15]);
      else
        next_point[i] = -10;
      // -10 is the marker that pathAnalizer and get_next_point test for.
      is_switch[i] = -10;
      switch_point[i] = -10;
      switch_point2[i] = -10;
      str = streamReader.ReadLine();
      ++i;
    }
    streamReader.Close();
  }

  /// <summary>
  /// Writes points, switches, blocks and semaphores as colon-separated sections, plus a
  /// station-blocker section when sidePassengerStations is on; booleans are written with
  /// bool.ToString as True or False.
  /// </summary>
  private void writeFile()
  {
    StreamWriter streamWriter = new StreamWriter("D:\\Projects\\JD\\unity\\JD 2020\\Assets\\Resources\\terrain\\" + Level_name + "_path.txt");
    bool sidePassengerStations = GameObject.Find("path").GetComponent<PathAnalizer>().sidePassengerStations;
    bool metroOnMap = GameObject.Find("path").GetComponent<PathAnalizer>().metroOnMap;
    string str = points.Length.ToString();
    streamWriter.WriteLine(str);
    for (int index = 0; index < points.Length; ++index)
    {
      // Coordinates use the current culture's ToString with commas replaced by dots, so the file
      // always has dot decimals; x is the negated value from readFile.
      str = index.ToString() + ":" + points[index].x.ToString().Replace(',', '.') + ":" + points[index].y.ToString().Replace(',', '.') + ":" + points[index].z.ToString().Replace(',', '.') + ":";
      string s = str + prev_point[index] + ":" + next_point[index] + ":" + is_switch[index] + ":" + path[index] + ":" + block[index] + ":" + semaphore[index] + ":" + electricity_type[index] + ":" + station_border[index];
      // Station fields follow only for border points, so a point line's field count depends on its
      // border value.
      if (station_border[index] != 0)
        s = s + ":" + station_type[index] + ":" + station_side[index] + ":" + station_number[index] + ":" + station_path_number[index];
      if (metroOnMap)
        s = s + ":" + underground[index].ToString("F1").Replace(',', '.');
      streamWriter.WriteLine(s);
    }
    str = switch_increment.Length.ToString();
    streamWriter.WriteLine(str);
    for (int index = 0; index < switch_increment.Length; ++index)
    {
      str = index.ToString() + ":" + switch_point_number[index] + ":" + switch_increment[index] + ":" + switch_switcheable[index] + ":" + switch_state[index] + ":" + switch_in_same_direction[index] + ":" + switch_side[index] + ":";
      str = str + switch_targets[index, 0] + ":" + switch_targets[index, 1] + ":";
      str = str + switch_dir[index] + ":" + switch_next[index, 0] + ":" + switch_next[index, 1] + ":" + switch_pre_semaphore_point[index] + ":" + switch_pre_semaphore_point_increment[index] + ":" + switch_next_path[index] + ":";
      str = str + switch_point_to_shock[index] + ":" + switch_block[index] + ":" + switch_to_station_type_3[index];
      // Code-7 switches get their station point lists from the stored start index, then a count
      // from the three-way rule below, then the station type.
      if (sidePassengerStations && switch_to_station_type_3[index] == 7)
      {
        str += ":";
        if (switch_station_points_1[index] != null)
        {
          for (int i = switch_station_points_1_start_index[index][0]; i < switch_station_points_1[index].Length; ++i)
            str = str + switch_station_points_1[index][i] + ":";
        }
        if (switch_station_points_2[index] != null)
        {
          for (int i = switch_station_points_2_start_index[index][0]; i < switch_station_points_2[index].Length; ++i)
            str = str + switch_station_points_2[index][i] + ":";
        }
        if (switch_station_points_1[index] != null)
        {
          // Example: a points_1 list of length 4 with start 1 gives 1 with several switches, 3
          // before the end station, otherwise 4 - 1 = 3.
          if (switch_on_block_with_several_switches[index][0])
            str += switch_station_points_1_start_index[index][0].ToString();
          else if (switch_before_end_station_1[index])
            str += (switch_station_points_1[index].Length - 1).ToString();
          else
            str += (switch_station_points_1[index].Length - switch_station_points_1_start_index[index][0]).ToString();
        }
        else
          str += "0";
        str = str + ":" + switch_to_station_type[index][0];
      }
      streamWriter.WriteLine(str);
    }
    str = (max_block + 1).ToString();
    streamWriter.WriteLine(str);
    str = (max_path + 1).ToString();
    streamWriter.WriteLine(str);
    // Simple blocks write only their switch count; others also list switch numbers, then path
    // count and paths.
    for (int b = 0; b < max_block + 1; ++b)
    {
      str = b.ToString() + ":" + block_simple[b];
      if (!block_simple[b])
      {
        str = str + ":" + block_switches[b].Length.ToString();
        for (int k = 0; k < block_switches[b].Length; ++k)
          str = str + ":" + block_switches[b][k].ToString();
        str = str + ":" + block_paths[b].Length.ToString();
        for (int k = 0; k < block_paths[b].Length; ++k)
          str = str + ":" + block_paths[b][k].ToString();
      }
      else
        str = str + ":" + block_switches[b].Length.ToString();
      streamWriter.WriteLine(str);
    }
    str = semaphore_count.ToString();
    streamWriter.WriteLine(str);
    // Each line: prev and next target counts, then (point, flipped, block point) triples and
    // switch lists, prev side first; the switch lists have no count of their own.
    for (int sem = 0; sem < semaphore_count; ++sem)
    {
      str = sem.ToString() + ":" + semaphore_prev[sem].Length.ToString() + ":" + semaphore_next[sem].Length.ToString();
      for (int k = 0; k < semaphore_prev[sem].Length; ++k)
        str = str + ":" + semaphore_prev[sem][k].ToString() + ":" + semaphore_increment_change_prev[sem][k].ToString() + ":" + semaphore_prev_block_point[sem][k].ToString();
      for (int k = 0; k < semaphore_switches_prev[sem].Length; ++k)
        str = str + ":" + semaphore_switches_prev[sem][k];
      for (int k = 0; k < semaphore_next[sem].Length; ++k)
        str = str + ":" + semaphore_next[sem][k].ToString() + ":" + semaphore_increment_change_next[sem][k].ToString() + ":" + semaphore_next_block_point[sem][k].ToString();
      for (int k = 0; k < semaphore_switches_next[sem].Length; ++k)
        str = str + ":" + semaphore_switches_next[sem][k];
      streamWriter.WriteLine(str);
    }
    // Blocker lines end with station points, which carry no count and run to the end of the line.
    if (sidePassengerStations)
    {
      str = Blockers.Count.ToString();
      streamWriter.WriteLine(str);
      for (int b = 0; b < Blockers.Count; ++b)
      {
        str = Blockers[b].block.ToString() + ":" + Blockers[b].points.Count.ToString();
        for (int k = 0; k < Blockers[b].points.Count; ++k)
          str = str + ":" + Blockers[b].points[k];
        str = str + ":" + Blockers[b].entrancePoints.Count.ToString();
        for (int k = 0; k < Blockers[b].entrancePoints.Count; ++k)
          str = str + ":" + Blockers[b].entrancePoints[k];
        for (int k = 0; k < Blockers[b].stationPoints.Count; ++k)
          str = str + ":" + Blockers[b].stationPoints[k];
        streamWriter.WriteLine(str);
      }
    }
    streamWriter.Close();
  }

  /// <summary>
  /// Ranks braker points by how many other brakers lie ahead in the walking direction, links each
  /// non-end braker to a switch for every end braker, and writes the level's brakers file. It
  /// returns without output when the input file is missing.
  /// </summary>
  public void BrakersProcessing()
  {
    string path = "d:\\Projects\\JD\\" + Level_name + "_brakers.txt";
    if (!File.Exists(path))
      return;
    StreamReader streamReader = new StreamReader(path);
    string line = streamReader.ReadLine();
    string next_line = "";
    string last_line = "";
    List<int> brakers = new List<int>();
    // Leading lines that parse as integers are braker points; the first other line and the one
    // after it are copied to the output unchanged.
    while (line != null)
    {
      int result;
      if (int.TryParse(line, out result))
      {
        brakers.Add(result);
        line = streamReader.ReadLine();
      }
      else
        break;
    }
    next_line = line;
    last_line = streamReader.ReadLine();
    int[] braker_order = new int[brakers.Count];
    int max_order = 0;
    for (int i = 0; i < brakers.Count; ++i)
    {
      braker_order[i] = 0;
      int curr_pp = brakers[i];
      int increment = 1;
      get_next_point(curr_pp, increment, out int next_pp, out int _);
      // The walk direction is chosen so the first step does not climb in y.
      if (points[curr_pp].y < points[next_pp].y)
        increment = -increment;
      // Counts braker hits over 100 steps; a braker passed twice counts twice.
      for (int step = 0; step < 100; ++step)
      {
        get_next_point(curr_pp, increment, out curr_pp, out increment);
        if (brakers.Contains(curr_pp))
          ++braker_order[i];
      }
      if (braker_order[i] > max_order)
        max_order = braker_order[i];
    }
    // Inverts the counts so brakers with no braker ahead get the top order. Example: a chain A, B,
    // C gives counts 2, 1, 0, max 2, orders 0, 1, 2, and C is the only end.
    int end_count = 0;
    for (int i = 0; i < brakers.Count; ++i)
    {
      if (braker_order[i] == 0)
        ++end_count;
      braker_order[i] = max_order - braker_order[i];
    }
    int[][] braker_switch_sides = new int[brakers.Count][];
    int[] braker_switches = new int[brakers.Count];
    int braker_count = 0;
    int end_station = -1;
    int[] end_station_paths = new int[end_count];
    int end_index = 0;
    for (int i = 0; i < brakers.Count; ++i)
    {
      // End brakers walk 100 steps and keep the last station number and station path number they
      // pass; end_station ends as the value from the last end braker that met a border.
      if (braker_order[i] == max_order)
      {
        int curr_pp = brakers[i];
        int increment = 1;
        get_next_point(curr_pp, increment, out int next_pp, out int _);
        if (points[curr_pp].y < points[next_pp].y)
          increment = -increment;
        for (int step = 0; step < 100; ++step)
        {
          if (station_border[curr_pp] != 0)
          {
            end_station = station_number[curr_pp];
            end_station_paths[end_index] = station_path_number[curr_pp];
          }
          get_next_point(curr_pp, increment, out curr_pp, out increment);
        }
        ++end_index;
      }
      else
      {
        ++braker_count;
        braker_switch_sides[i] = new int[end_count];
        // For each end braker, walks the other way (the first step does not descend) looking for
        // braker i; a side of 2 stays when it is not reached within 100 steps or no switch was
        // seen first.
        int end_num = -1;
        for (int e = 0; e < brakers.Count; ++e)
        {
          if (braker_order[e] == max_order)
          {
            ++end_num;
            int switch_pp = -1;
            int before_switch_pp = -1;
            int curr_pp = brakers[e];
            int increment = -1;
            bool found = false;
            get_next_point(curr_pp, increment, out int next_pp, out int _);
            if (points[curr_pp].y > points[next_pp].y)
              increment = -increment;
            for (int step = 0; step < 100; ++step)
            {
              if (curr_pp == brakers[i] && switch_pp != -1)
              {
                braker_switches[i] = is_switch[switch_pp];
                found = true;
                break;
              }
              int prev_pp = curr_pp;
              get_next_point(curr_pp, increment, out curr_pp, out increment);
              // Steps back against the new increment; side 0 is written when the switch found this
              // way is the point the walk had just left, side 1 when it is another point.
              int back_pp = curr_pp;
              int back_increment = -increment;
              get_next_point(back_pp, back_increment, out back_pp, out back_increment);
              if (is_switch[back_pp] != -10)
              {
                switch_pp = back_pp;
                before_switch_pp = prev_pp;
              }
            }
            braker_switch_sides[i][end_num] = 2;
            if (found)
            {
              if (switch_pp == before_switch_pp)
                braker_switch_sides[i][end_num] = 0;
              else
                braker_switch_sides[i][end_num] = 1;
            }
          }
        }
      }
    }
    string path1 = "D:\\Projects\\JD\\unity\\JD 2020\\Assets\\Resources\\terrain\\" + Level_name + "_brakers.txt";
    StreamWriter streamWriter = new StreamWriter(path1);
    string str = braker_count.ToString();
    streamWriter.WriteLine(str);
    for (int index = 0; index < brakers.Count; ++index)
    {
      if (braker_order[index] != max_order)
      {
        str = brakers[index].ToString() + ":" + braker_switches[index].ToString() + ":" + braker_order[index].ToString();
        for (int k = 0; k < braker_switch_sides[index].Length; ++k)
          str = str + ":" + braker_switch_sides[index][k].ToString();
        streamWriter.WriteLine(str);
      }
    }
    // The end line sits between the two copied lines: end_station, then one station path per end
    // braker.
    streamWriter.WriteLine(next_line);
    string end_line = end_station.ToString();
    for (int index = 0; index < end_station_paths.Length; ++index)
      end_line = end_line + ":" + end_station_paths[index].ToString();
    streamWriter.WriteLine(end_line);
    streamWriter.WriteLine(last_line);
    streamWriter.Close();
  }

  /// <summary>
  /// Regroups a station point list into one line per station. Input lines are name:number:point
  /// with an optional !flag suffix, and consecutive lines with the same name form one station.
  /// </summary>
  public void StationProcessing()
  {
    StreamReader streamReader = new StreamReader("d:\\Projects\\JD\\stations.txt");
    string line = streamReader.ReadLine();
    // Capacity: 160 stations of 100 slots each, so numbers up to 50.
    int[][] station_points = new int[160][];
    int[] station_point_counts = new int[160];
    int[] station_flags = new int[160];
    int station_count = 0;
    string prev_name = "";
    int flag;
    int prev_index = -1;
    while (line != null)
    {
      if (line.Contains("!"))
      {
        string[] parts = line.Split('!');
        flag = int.Parse(parts[1]);
        line = parts[0];
      }
      else
        flag = 0;
      string[] fields = line.Split(':');
      if (prev_name != fields[0])
      {
        ++station_count;
        station_points[station_count - 1] = new int[100];
      }
      // Each number owns two slots: number n goes to slot (n-1)*2, and a line repeating the
      // previous line's slot moves to the next one. Example: two lines with number 3 fill slots 4
      // and 5.
      int point_index = (int.Parse(fields[1]) - 1) * 2;
      if (prev_index == point_index)
        ++point_index;
      // The slot count is twice the largest number; unfilled slots are written as 0.
      if (int.Parse(fields[1]) * 2 > station_point_counts[station_count - 1])
        station_point_counts[station_count - 1] = int.Parse(fields[1]) * 2;
      prev_index = point_index;
      station_points[station_count - 1][point_index] = int.Parse(fields[2]);
      // The flag written is the one on the station's last line.
      station_flags[station_count - 1] = flag;
      prev_name = fields[0];
      line = streamReader.ReadLine();
    }
    streamReader.Close();
    StreamWriter streamWriter = new StreamWriter("D:\\Projects\\JD\\unity\\JD 2020\\Assets\\Resources\\terrain\\" + Level_name + "_stations.txt");
    string str = station_count.ToString();
    streamWriter.WriteLine(str);
    for (int station = 0; station < station_count; ++station)
    {
      int k = 0;
      str = (station + 1).ToString() + ":" + station_point_counts[station].ToString();
      while (k < station_point_counts[station])
      {
        str = str + ":" + station_points[station][k].ToString();
        ++k;
      }
      str = str + "!" + station_flags[station].ToString();
      streamWriter.WriteLine(str);
    }
    streamWriter.Close();
  }

  /// <summary>
  /// From every border point of a type-3 station, walks outward against numbering and marks two
  /// switches with code 1: one before the first semaphore and one before the semaphore after
  /// branching at the next switch. The walk stops at another border; past 100000 steps the method
  /// returns and later points are skipped.
  /// </summary>
  public void Find_Switches_To_Station_Type_3()
  {
    for (int p = 0; p < points.Length; p++)
    {
      if ((station_border[p] != 0) && (station_type[p] == 3))
      {
        int increment = -1;
        int curr_pp = p;
        int stage = 0;
        int steps = 0;
        while (true)
        {
          steps++;
          get_next_point(curr_pp, increment, out curr_pp, out increment);
          if (station_border[curr_pp] != 0)
          {
            break;
          }
          // Turns back from the semaphore toward the station and marks the first switch point met.
          if ((semaphore[curr_pp] != -1) && (stage == 0))
          {
            int next_increment = -increment;
            int next_pp = curr_pp;
            while (stage == 0)
            {
              get_next_point(next_pp, next_increment, out next_pp, out next_increment);
              if (is_switch[next_pp] != -10)
              {
                switch_to_station_type_3[is_switch[next_pp]] = 1;
                stage = 1;
              }
            }
            // Moves one point past the semaphore before the stage-1 check runs in the same
            // iteration.
            get_next_point(curr_pp, increment, out curr_pp, out increment);
          }
          // At the next switch point of any kind the walk takes its branch directly, applying
          // switch_increment as get_next_point_on_switch does.
          if ((stage == 1) && (is_switch[curr_pp] != -10))
          {
            increment *= switch_increment[is_switch[curr_pp]];
            curr_pp = switch_targets[is_switch[curr_pp], 1];
            stage = 2;
          }
          if ((semaphore[curr_pp] != -1) && (stage == 2))
          {
            int next_increment = -increment;
            int next_pp = curr_pp;
            while (stage == 2)
            {
              get_next_point(next_pp, next_increment, out next_pp, out next_increment);
              if (is_switch[next_pp] != -10)
              {
                switch_to_station_type_3[is_switch[next_pp]] = 1;
                stage = 3;
              }
            }
          }
          if (stage == 3)
          {
            break;
          }
          if (steps > 100000)
          {
            return;
          }
        }
      }
    }
  }

    /// <summary> Определение предстанционных стрелок лвой и правой стороны для станций типа 1 и 2 </summary>
    public void Find_Switches_To_Station_Type_1_2()
    {
        // Points with electricity type 3 are skipped unless tagged special 7; special 7 points are
        // handled whatever their station type and do not stop at ordinary borders.
        for (int p = 0; p < points.Length; p++)
        {
            if ((electricity_type[p] != 3) || (special_point[p] == 7))
            {
                // Pass 0 walks with increment -1 and pass 1 with +1, so both sides of the border
                // point are searched.
                for (int peron_stop = 0; peron_stop < 2; ++peron_stop)
                {
                    if ((station_border[p] != 0) && (station_border[p] != -10))
                    {
                        if ((station_type[p] == 1) || (station_type[p] == 2) || (special_point[p] == 7))
                        {
                            int increment = -1;
                            if (peron_stop == 1)
                            {
                                increment = 1;
                            }
                            int curr_pp = p;
                            int stage = 0;
                            int cs_type = station_type[p];
                            int stop_pp = curr_pp;
                            int stop_incr = increment;
                            int num = 0;
                            int[] station_points_start_index = new int[1];
                            int steps = 0;
                            while (true)
                            {
                                steps++;
                                get_next_point(curr_pp, increment, out curr_pp, out increment);
                                // -10 is the terminal mark from Find_Terminal_Points, which
                                // MakeAll runs first.
                                if (((station_border[curr_pp] != 0) && (special_point[p] != 7)) || (station_border[curr_pp] == -10))
                                {
                                    break;// end station is found
                                }
                                // Stage 0: at the first semaphore, turn back, mark the first
                                // switch with code 7 and attach the semaphore's block-point array
                                // from the side being walked as its station points.
                                if ((semaphore[curr_pp] != -1) && (stage == 0))
                                {
                                    int next_increment = -increment;
                                    int next_pp = curr_pp;
                                    while (stage == 0)
                                    {
                                        get_next_point(next_pp, next_increment, out next_pp, out next_increment);
                                        if (is_switch[next_pp] != -10)
                                        {
                                            switch_to_station_type_3[is_switch[next_pp]] = 7;
                                            stage = 1;
                                            if (peron_stop == 0)
                                            {
                                                station_points_start_index = semaphore_next_block_point[semaphore[curr_pp]];
                                            }
                                            else
                                            {
                                                station_points_start_index = semaphore_prev_block_point[semaphore[curr_pp]];
                                            }
                                            // The array is shared with the semaphore's data and
                                            // with later switches of this station, not copied.
                                            switch_station_points_1[is_switch[next_pp]] = station_points_start_index;
                                            switch_to_station_type[is_switch[next_pp]] = new int[1];
                                            switch_to_station_type[is_switch[next_pp]][0] = cs_type;
                                            switch_on_block_with_several_switches[is_switch[next_pp]] = new bool[1];
                                            switch_on_block_with_several_switches[is_switch[next_pp]][0] = false;
                                            if (peron_stop == 0)
                                            {
                                                // The several-switches flag is set when that
                                                // semaphore's switch list on this side has more than
                                                // one entry.
                                                if (semaphore_switches_next[semaphore[curr_pp]].Length > 1)
                                                {
                                                    switch_on_block_with_several_switches[is_switch[next_pp]][0] = true;
                                                }
                                            }
                                            else
                                            {
                                                if (semaphore_switches_prev[semaphore[curr_pp]].Length > 1)
                                                {
                                                    switch_on_block_with_several_switches[is_switch[next_pp]][0] = true;
                                                }
                                            }
                                            switch_station_points_1_start_index[is_switch[next_pp]] = new int[1];
                                            // Start index: one step from the first block point; 0
                                            // if that lands on a border, else 1. num carries it to
                                            // switches found later for this station.
                                            int next_pp2 = next_pp;
                                            next_increment = increment;
                                            next_pp = switch_station_points_1[is_switch[next_pp]][0];
                                            get_next_point(next_pp, next_increment, out next_pp, out next_increment);
                                            if (station_border[next_pp] != 0)
                                            {
                                                switch_station_points_1_start_index[is_switch[next_pp2]][0] = 0;
                                            }
                                            else
                                            {
                                                switch_station_points_1_start_index[is_switch[next_pp2]][0] = 1;
                                            }
                                            num = switch_station_points_1_start_index[is_switch[next_pp2]][0];
                                            // For type 1 or 3 with start index 0 the switch is
                                            // flagged as before the end station; type 1 then stops
                                            // in every case.
                                            if ((cs_type == 1) || (cs_type == 3))
                                            {
                                                if (switch_station_points_1_start_index[is_switch[next_pp2]][0] == 0)
                                                {
                                                    switch_before_end_station_1[is_switch[next_pp2]] = true;
                                                    stage = 5;
                                                }
                                            }
                                            if (cs_type == 1)
                                            {
                                                stage = 5;
                                            }
                                        }
                                    }
                                    get_next_point(curr_pp, increment, out curr_pp, out increment);
                                }
                                // Stage 1: at the next switch facing the walk, remember it in
                                // stop_pp and take its branch.
                                if ((stage == 1) && (is_switch[curr_pp] != -10))
                                {
                                    if (switch_dir[is_switch[curr_pp]] == increment)
                                    {
                                        stop_pp = curr_pp;
                                        stop_incr = increment;
                                        increment *= switch_increment[is_switch[curr_pp]];
                                        curr_pp = switch_targets[is_switch[curr_pp], 1];
                                        stage = 2;
                                    }
                                }
                                // Stage 2: at the branch's first semaphore, turn back and mark the
                                // first switch with 7 and the same station points as list 2; a
                                // border first, or a switch already coded 1, ends this pass.
                                if ((semaphore[curr_pp] != -1) && (stage == 2))
                                {
                                    int next_increment = -increment;
                                    int next_pp = curr_pp;
                                    bool break_the_outer_loop = false;
                                    while (stage == 2)
                                    {
                                        get_next_point(next_pp, next_increment, out next_pp, out next_increment);
                                        if (station_border[next_pp] != 0)
                                        {
                                            break_the_outer_loop = true;
                                            break;
                                        }
                                        if (is_switch[next_pp] != -10)
                                        {
                                            if (switch_to_station_type_3[is_switch[next_pp]] == 1)
                                            {
                                                break_the_outer_loop = true;
                                                break;
                                            }
                                            switch_to_station_type_3[is_switch[next_pp]] = 7;
                                            stage = 3;
                                            switch_to_station_type[is_switch[next_pp]] = new int[1];
                                            switch_to_station_type[is_switch[next_pp]][0] = cs_type;
                                            switch_on_block_with_several_switches[is_switch[next_pp]] = new bool[1];
                                            switch_on_block_with_several_switches[is_switch[next_pp]][0] = false;
                                            switch_station_points_2[is_switch[next_pp]] = station_points_start_index;
                                            switch_station_points_2_start_index[is_switch[next_pp]] = new int[1];
                                            switch_station_points_2_start_index[is_switch[next_pp]][0] = num;
                                        }
                                    }
                                    if (break_the_outer_loop)
                                    {
                                        break;
                                    }
                                }
                                // Stage 3: return to the remembered switch and continue straight
                                // past it, since get_next_point does not branch at switchable
                                // switches.
                                if (stage == 3)
                                {
                                    curr_pp = stop_pp;
                                    increment = stop_incr;
                                    get_next_point(curr_pp, increment, out curr_pp, out increment);
                                    stage = 4;
                                }
                                // Stage 4: the first switch met trailing (switch_dir opposite to
                                // the walk) gets code 7 and list 1, unless coded 1, which ends the
                                // pass.
                                if ((stage == 4) && (is_switch[curr_pp] != -10))
                                {
                                    if (switch_dir[is_switch[curr_pp]] == -increment)
                                    {
                                        if (switch_to_station_type_3[is_switch[curr_pp]] == 1)
                                        {
                                            break;
                                        }
                                        switch_to_station_type_3[is_switch[curr_pp]] = 7;
                                        switch_station_points_1[is_switch[curr_pp]] = station_points_start_index;
                                        switch_to_station_type[is_switch[curr_pp]] = new int[1];
                                        switch_to_station_type[is_switch[curr_pp]][0] = cs_type;
                                        switch_on_block_with_several_switches[is_switch[curr_pp]] = new bool[1];
                                        switch_on_block_with_several_switches[is_switch[curr_pp]][0] = false;
                                        switch_station_points_1_start_index[is_switch[curr_pp]] = new int[1];
                                        switch_station_points_1_start_index[is_switch[curr_pp]][0] = num;
                                        stage = 5;
                                    }
                                }
                                if (stage == 5)
                                {
                                    break;
                                }
                                // Past 100000 steps the method returns, skipping all remaining
                                // points and passes.
                                if (steps > 100000)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Определение стрелок из разврязок и расширений в выходные стрелки закрытых депо.
    /// </summary>
    public void Find_Switches_To_Razvyazki_And_Rasshireniya()
    {
        // Points tagged special 1 must be switch points; on a plain point is_switch is -10 and the
        // array access throws.
        for (int p = 0; p < points.Length; ++p)
        {
            if (special_point[p] == 1)
            {
                switch_to_station_type_3[is_switch[p]] = 2;
                switch_in_same_direction[is_switch[p]] = true;
            }
        }
    }

    /// <summary>
    /// Определение стрелок, в которых меняется электроснабжение.
    /// </summary>
    public void Find_Switches_With_Power_Change()
    {
        // Runs before Find_Switches_Bots_Not_To_Turn and Find_Switches_To_Station_Type_1_2, which
        // can overwrite these codes.
        for (int p = 0; p < points.Length; ++p)
        {
            // Для всех стрелок.
            if (is_switch[p] != -10)
            {
                // Code 3 when the straight target is powered and the branch is not, 4 for the
                // reverse. Open-end switches keep both targets at 0, so their values match and
                // neither code is set.
                if ((no_electricity[switch_targets[is_switch[p], 0]] == 0) && (no_electricity[switch_targets[is_switch[p], 1]] == 1))
                {
                    switch_to_station_type_3[is_switch[p]] = 3;
                }
                if ((no_electricity[switch_targets[is_switch[p], 0]] == 1) && (no_electricity[switch_targets[is_switch[p], 1]] == 0))
                {
                    switch_to_station_type_3[is_switch[p]] = 4;
                }
            }
        }
    }

    /// <summary>
    /// Определение стрелок, с которых боты не должны повореачиваться.
    /// </summary>
    public void Find_Switches_Bots_Not_To_Turn()
    {
        // Maps special points to codes: 2 gives 0 and clears same-direction, while 3, 4, 5, 6 and
        // 8 give 5, 6, 8, 9 and 3 and set it. Running after the power step, these tags override
        // its codes.
        for (int p = 0; p < points.Length; ++p)
        {
            if (special_point[p] == 2)
            {
                switch_to_station_type_3[is_switch[p]] = 0;
                switch_in_same_direction[is_switch[p]] = false;
            }
            if (special_point[p] == 3)
            {
                switch_to_station_type_3[is_switch[p]] = 5;
                switch_in_same_direction[is_switch[p]] = true;
            }
            if (special_point[p] == 4)
            {
                switch_to_station_type_3[is_switch[p]] = 6;
                switch_in_same_direction[is_switch[p]] = true;
            }
            if (special_point[p] == 5)
            {
                switch_to_station_type_3[is_switch[p]] = 8;
                switch_in_same_direction[is_switch[p]] = true;
            }
            if (special_point[p] == 6)
            {
                switch_to_station_type_3[is_switch[p]] = 9;
                switch_in_same_direction[is_switch[p]] = true;
            }
            if (special_point[p] == 8)
            {
                switch_to_station_type_3[is_switch[p]] = 3;
                switch_in_same_direction[is_switch[p]] = true;
            }
        }
    }

    /// <summary> Find terminal points. </summary>
    public void Find_Terminal_Points()
    {
        // Find_Switches_To_Station_Type_1_2 treats -10 as a hard stop; writeFile still writes
        // station fields for these points because the value is nonzero.
        for (int p = 0; p < points.Length; ++p)
        {
            if (special_point[p] == 10)
            {
                station_border[p] = -10;
            }
        }
    }


    /// <summary> Объявление класса, содержащего информацию о пешеходных станциях, которые можно закрыть путем закрытия любой стрелки к ней. </summary>
    public class StationBlocker
    {
        /// <summary> Номер блока, которые необходимо закрыть. </summary>
        public int block;

        /// <summary> Точки, на которых ставятся блокировщики. </summary>
        public List<int> points;

        /// <summary> Выходные стрелки пешеходной станции. </summary>
        public List<int> stationPoints;

        /// <summary> Семафоры, после которых появляются боты в зале 
        /// (также определяют между какими блоками можно переключить блокоровщик).</summary>
        public List<int> entrancePoints;

        /// <summary> Конструктор класса. </summary>
        public StationBlocker()
        {
            // All three lists start empty so callers can add to them and writeFile can count them
            // without null checks.
            points = new List<int>();
            stationPoints = new List<int>();
            entrancePoints = new List<int>();
        }
    }

    /// <summary> Поиск станций, которые можно закрыть. </summary>
    public void Analize_For_Station_Blockers()
    {
        // Rebuilt from scratch on each call; one blocker per block number.
        Blockers = new List<PathAnalizeSave.StationBlocker>();
        for (int i = 0; i < points.Length; ++i)
        {
            // A point tagged 9 selects its whole block; a second tagged point in the same block
            // scans it again and adds the same points to that blocker again.
            if (special_point[i] == 9)
            {
                /* Если в данном блоке можно закрыть станцию. */
                int block_num = block[i];

                for (int j = 0; j < points.Length; j++)
                {
                    if (block[j] == block_num)
                    {
                        // When j's next is a semaphore, walk back from j with increment -1 until a
                        // border, counting facing switches coded 7.
                        if (semaphore[next_point[j]] != -1)
                        {
                            int n_sw = 0;
                            int n_sw_p = -1;
                            bool is_st = false;
                            int pp = j;
                            int inc = -1;
                            while (station_border[pp] == 0)
                            {
                                get_next_point(pp, inc, out pp, out inc);
                                if ((is_switch[pp] > -1) && (switch_dir[is_switch[pp]] == inc))
                                {
                                    if (switch_to_station_type_3[is_switch[pp]] == 7)
                                    {
                                        is_st = true;
                                        n_sw++;
                                        if (n_sw_p == -1)
                                        {
                                            n_sw_p = pp;
                                        }
                                        // The scan ends at the third code-7 switch, at the first
                                        // facing switch with another code, or at a border.
                                        if (n_sw > 2)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break; // Боты здесь проходить не могут.
                                    }
                                }
                            }

                            // The first matching point creates the blocker: station points come
                            // from the first code-7 switch's lists, entrance points from
                            // semaphore_prev_block_point of the semaphore next to j.
                            if (is_st)
                            {
                                if (Blockers.Exists(x => block_num == x.block))
                                {
                                    int b_ind = Blockers.FindIndex(x => block_num == x.block);
                                    Blockers[b_ind].points.Add(j);
                                }
                                else
                                {
                                    var new_blocker = new StationBlocker();
                                    new_blocker.block = block_num;
                                    new_blocker.points.Add(j);
                                    if (switch_station_points_1[is_switch[n_sw_p]] != null)
                                    {
                                        new_blocker.stationPoints.AddRange(switch_station_points_1[is_switch[n_sw_p]]);
                                    }
                                    if (switch_station_points_2[is_switch[n_sw_p]] != null)
                                    {
                                        new_blocker.stationPoints.AddRange(switch_station_points_2[is_switch[n_sw_p]]);
                                    }
                                    new_blocker.entrancePoints.AddRange(semaphore_prev_block_point[semaphore[next_point[j]]]);
                                    Blockers.Add(new_blocker);
                                }
                            }
                        }

                        // Mirror case for a semaphore on the prev side: walk with +1 and take that
                        // semaphore's next-side block points.
                        if (semaphore[prev_point[j]] != -1)
                        {
                            int n_sw = 0;
                            int n_sw_p = -1;
                            bool is_st = false;
                            int pp = j;
                            int inc = 1;
                            while (station_border[pp] == 0)
                            {
                                get_next_point(pp, inc, out pp, out inc);
                                if ((is_switch[pp] > -1) && (switch_dir[is_switch[pp]] == inc))
                                {
                                    if (switch_to_station_type_3[is_switch[pp]] == 7)
                                    {
                                        is_st = true;
                                        n_sw++;

                                        if (n_sw_p == -1)
                                        {
                                            n_sw_p = pp;
                                        }

                                        if (n_sw > 2)
                                        {
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break; // Боты здесь проходить не могут.
                                    }
                                }
                            }

                            if (is_st)
                            {
                                if (Blockers.Exists(x => block_num == x.block))
                                {
                                    int b_ind = Blockers.FindIndex(x => block_num == x.block);
                                    Blockers[b_ind].points.Add(j);
                                }
                                else
                                {
                                    var new_blocker = new StationBlocker();
                                    new_blocker.block = block_num;
                                    new_blocker.points.Add(j);
                                    if (switch_station_points_1[is_switch[n_sw_p]] != null)
                                    {
                                        new_blocker.stationPoints.AddRange(switch_station_points_1[is_switch[n_sw_p]]);
                                    }
                                    if (switch_station_points_2[is_switch[n_sw_p]] != null)
                                    {
                                        new_blocker.stationPoints.AddRange(switch_station_points_2[is_switch[n_sw_p]]);
                                    }
                                    new_blocker.entrancePoints.AddRange(semaphore_next_block_point[semaphore[prev_point[j]]]);
                                    Blockers.Add(new_blocker);
                                }
                            }
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Проверка на бесконечные циклы.
    /// </summary>
    public void check_for_infinite_loops(float max_dist, int max_steps)
    {
        // From every point walks max_steps steps each way, summing segment lengths into dist; no
        // field changes, but a negative neighbour index met on the way throws and halts MakeAll.
        for (int i = 0; i < points.Length; i++)
        {
            float dist = 0;
            int curr_pp = i;
            int increment = 1;
            for (int j = 0; j < max_steps; j++)
            {
                int pp_to_calc = curr_pp;
                get_next_point(curr_pp, increment, out curr_pp, out increment);
                dist += Vector3.Magnitude(points[curr_pp] - points[pp_to_calc]);
            }
            dist = 0;
            curr_pp = i;
            increment = -1;
            for (int j = 0; j < max_steps; j++)
            {
                int pp_to_calc = curr_pp;
                get_next_point(curr_pp, increment, out curr_pp, out increment);
                dist += Vector3.Magnitude(points[curr_pp] - points[pp_to_calc]);
            }
        }
    }


    /// <summary>
    /// From every point walks each way until a semaphore point or past max_steps; no field changes,
    /// but a negative neighbour index throws.
    /// </summary>
    public void check_for_infinite_next_block_search(int max_steps)
    {
        for (int i = 0; i < points.Length; i++)
        {
            int curr_pp = i;
            int increment = 1;
            int num_steps = 0;
            while (semaphore[curr_pp] == -1)
            {
                get_next_point(curr_pp, increment, out curr_pp, out increment);
                num_steps++;
                if (num_steps > max_steps)
                {
                    break;
                }
            }
            curr_pp = i;
            increment = -1;
            num_steps = 0;
            while (semaphore[curr_pp] == -1)
            {
                get_next_point(curr_pp, increment, out curr_pp, out increment);
                num_steps++;
                if (num_steps > max_steps)
                {
                    break;
                }
            }
        }
    }


    /// <summary>
    /// Maps a reference point list onto the current numbering by position, maps reference switches
    /// through that map, and writes both maps to the level's points_ref file.
    /// </summary>
    private void SaveReference()
    {
        /* Считываем точки из файла. */

        StreamReader sr = new StreamReader("D:\\Projects\\JD\\unity\\JD 2020\\Assets\\Resources\\terrain\\" + Level_name + "_path_ref.txt");
        string str = sr.ReadLine();
        int[] outpoints = new int[int.Parse(str)];
        char[] ch = new char[1] { ':' };
        for (int i = 0; i < outpoints.Length; i++)
        {
            str = sr.ReadLine();
            string[] str_arr = str.Split(ch);
            Vector3 curr_v3 = new Vector3(float.Parse(str_arr[1], CultureInfo.InvariantCulture), float.Parse(str_arr[2], CultureInfo.InvariantCulture), float.Parse(str_arr[3], CultureInfo.InvariantCulture));

            /* Точки записывается в пронумерованный массив, но нумерация точек меняется. Ищем нужную точку. */
            float curr_min_dist = float.MaxValue;
            float prev_min_dist = float.MaxValue;
            int curr_ind = -1;
            // Keeps the nearest point in outpoints[i] and a near-tie candidate within 0.01 in
            // curr_ind; on a near tie the index closer to i wins. Example: reference 39 at a spot
            // shared by points 12 and 40 maps to 40, while reference 12 maps to 12.
            for (int j = 0; j < points.Length; j++)
            {
                if (Vector3.Magnitude(points[j] - curr_v3) < curr_min_dist)
                {
                    curr_ind = outpoints[i];
                    prev_min_dist = curr_min_dist;
                    curr_min_dist = Vector3.Magnitude(points[j] - curr_v3);
                    outpoints[i] = j;
                }
                else
                {
                    if (Vector3.Magnitude(points[j] - curr_v3) < curr_min_dist + 0.01f)
                    {
                        curr_ind = j;
                        prev_min_dist = Vector3.Magnitude(points[j] - curr_v3);
                    }
                }
            }
            if ((prev_min_dist < curr_min_dist + 0.01f) && (Mathf.Abs(i - outpoints[i]) > Mathf.Abs(i - curr_ind)))
            {
                outpoints[i] = curr_ind;
            }
            // Logs i, the chosen point, the candidate and both index distances.
            Debug.Log(i.ToString() + " " + outpoints[i].ToString() + "     " + curr_ind.ToString() + "    " + Mathf.Abs(i - outpoints[i]).ToString() + "    " + Mathf.Abs(i - curr_ind).ToString());
        }

        /* Считываем стрелки. */

        str = sr.ReadLine();
        int[] outswitches = new int[int.Parse(str)];
        for (int i = 0; i < outswitches.Length; i++)
        {
            str = sr.ReadLine();
            string[] str_arr = str.Split(ch);
            // Field 1 of each switch line is a reference point index; the value written is that
            // point's current is_switch, -10 when it is not a switch.
            int index = int.Parse(str_arr[1]);
            outswitches[i] = is_switch[outpoints[index]];
        }
        sr.Close();

        /* Записываем точки и стрелки в файле. */
        StreamWriter sw_points = new StreamWriter("D:\\Projects\\JD\\unity\\JD 2020\\Assets\\Resources\\terrain\\" + Level_name + "_points_ref.txt");
        str = outpoints.Length.ToString();
        sw_points.WriteLine(str);
        for (int i = 0; i < outpoints.Length; i++)
        {
            str = i.ToString() + ":" + outpoints[i].ToString();
            sw_points.WriteLine(str);
        }
        str = outswitches.Length.ToString();
        sw_points.WriteLine(str);
        for (int i = 0; i < outswitches.Length; i++)
        {
            str = i.ToString() + ":" + outswitches[i].ToString();
            sw_points.WriteLine(str);
        }
        sw_points.Close();
    }


    public void MakeAll()
    {
        // Must be set first, since every output file name uses it.
        Level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        readFile();
        pathAnalizer();
        blockAnalizer();
        // findnextsemaphores needs switch_dir from pathAnalizer and the block -1 marks;
        // calc_dir_for_unswitheable_switch comes after it, so open-end switches are never counted
        // as forks there.
        findnextsemaphores();
        calc_dir_for_unswitheable_switch();
        Find_Switches_To_Station_Type_3();
        Find_Switches_To_Razvyazki_And_Rasshireniya();
        Find_Switches_With_Power_Change();
        Find_Switches_Bots_Not_To_Turn();
        Find_Terminal_Points();
        // Side-station steps need the type-3 codes, terminal marks and semaphore block points set
        // above; Blockers is created only here, and writeFile reads it only under the same flag.
        if (GameObject.Find("path").GetComponent<PathAnalizer>().sidePassengerStations)
        {
            Find_Switches_To_Station_Type_1_2();
            Analize_For_Station_Blockers();
        }
        writeFile();
        // StationProcessing and BrakersProcessing read their own input files; BrakersProcessing
        // also walks the graph built above.
        StationProcessing();
        BrakersProcessing();
        check_for_infinite_loops(30f, 100);
        check_for_infinite_next_block_search(1000);
        // Needs the final point numbering and is_switch, so it runs last.
        if (save_reference)
        {
            SaveReference();
        }
    }


    // Start is called before the first frame update
    private void Start()
    {

    }


    // Update is called once per frame
    private void Update()
    {

    }
}
