/*
 * Finds a train route over a track network as a Unity coroutine. It runs a Dijkstra-style search
 * over semaphore points, where each point has four states: layers 0 and 1 for the two sides a
 * point can be reached from, and layers 2 and 3 for the same sides while the train moves reversed.
 * The search is seeded from the two semaphore points around the start and repeatedly settles the
 * cheapest open state from a growing list of reached points. It relaxes edges to next and previous
 * semaphore points, applying multipliers for branches, reversals, occupation and the goal's
 * required side. It stops at a given end point or at a suitable station of a requested type, then
 * walks the came-from records twice: once to count entries and plan reversal detours at least one
 * train length long, and once to fill a Route back to front. The shared pathfind_ arrays are
 * guarded by pathfind_running, and results or failures go to the DummyTrain if one is given,
 * otherwise to ctrl.routeGenerationState and ctrl.route.
 */
using System.Collections.Generic;
using UnityEngine;


public partial class PathAnalizer : MonoBehaviour
{
    /// <summary>
    /// findStationType -1 searches to endPoint; any other value searches for a station point whose
    /// station_type matches, accepted only after stationNumberToSkip distinct matching stations
    /// have been passed. train_direction -2 leaves the start direction open, startPointNotUse -1 or
    /// 1 closes the side behind or ahead of the start, and electricityTypeForCheck above 0 allows
    /// only blocks of that electricity_type. The route is delivered through dt.route or ctrl.route,
    /// not through the enumerator.
    /// </summary>
    public System.Collections.IEnumerator FindPath(int startPoint,int endPoint, int findStationType,int stationNumberToSkip, Vector3 endPos, float train_length, int train_direction, int train_direction_end, DummyTrain dt, float indirectWayWeightMultiplier, float pathChangeWeightMultiplier, float fromDirectToIncdirectChangeWeightMultiplier, float indirectTrainMovementMultiplier, int startPointNotUse = 0, byte electricityTypeForCheck = 0, bool checkOccupationByFreetrains = false)
    {
        // The & operator evaluates both bools, and == binds first, so this tests pathfind_running
        // together with dt being null. A request made while a search runs is not queued: a ctrl
        // request gets state 1, a dummy train request is flagged failed, and the caller has to
        // start it again later.
        if (pathfind_running & dt == null)
        {
            ctrl.routeGenerationState = 1;//if route generation in progress
            yield break;
        } else if (pathfind_running)
        {
            dt.routeFailedToLoad=true;
            yield break;
        }
        // Every exit after this point clears pathfind_running before yield break; any new early
        // exit must do the same, or all later searches are refused.
        pathfind_running = true;
        int sortingHillPoint = -1;
        int pointsChecked = 2;
        int[] stationsVisited;
        // Holds the distinct station numbers already passed over; it always has at least one slot,
        // so the array exists even when nothing is skipped.
        if (stationNumberToSkip > 0)
        {
            stationsVisited = new int[stationNumberToSkip];
        }
        else
        {
            stationsVisited = new int[1];
        }
        // The padded length sets how far a reversal detour walks past the reversing point during
        // backtracking.
        train_length += 15f;//add dummy train lenght
        int prevSemaphorePoint;
        int nextSemaphorePoint;
        // Edges into the semaphore point ahead of braker.BR.point_for_target are penalised later;
        // without a sorting hill the value stays -1, which matches no point index.
        if (ctrl.level_with_sorting_hill)
        {
            GetSemaphorePointsAheadAndBehindPoint(braker.BR.point_for_target, out prevSemaphorePoint, out nextSemaphorePoint);
            sortingHillPoint = nextSemaphorePoint;
        }
        // Per-state arrays are indexed by semaphore id, not point index. A weight of MaxValue
        // marks a state as unreached, so the first relaxation into it always wins; the other
        // per-state arrays are overwritten whenever a weight improves.
        for (int i = 0; i < semaphore.Length; i++)
        {
            pathfind_point_weight[i, 0] = float.MaxValue;
            pathfind_point_visited[i, 0] = false;
            pathfind_point_weight[i, 1] = float.MaxValue;
            pathfind_point_visited[i, 1] = false;
            pathfind_point_weight[i, 2] = float.MaxValue;
            pathfind_point_visited[i, 2] = false;
            pathfind_point_weight[i, 3] = float.MaxValue;
            pathfind_point_visited[i, 3] = false;
            pathfind_point_added[i] = false;
        }
        // The start block lies between prevSemaphorePoint and nextSemaphorePoint; these two become
        // entries 0 and 1 of pathfind_point_num, which is why pointsChecked starts at 2.
        GetSemaphorePointsAheadAndBehindPoint(startPoint, out prevSemaphorePoint, out nextSemaphorePoint);

        // The point behind is seeded in layers 1 and 3 as reached backwards, and the point ahead
        // in layers 0 and 2 as reached forwards, each weighted by its distance to startPoint. Each
        // seed's came_from names the other seed, and backtracking stops on these links.
        pathfind_point_num[0] = prevSemaphorePoint;
        pathfind_point_added[semaphore[prevSemaphorePoint]] = true;
        pathfind_point_weight[semaphore[prevSemaphorePoint], 1] = Vector3.Distance(points[prevSemaphorePoint], points[startPoint]);
        pathfind_point_came_from[semaphore[prevSemaphorePoint], 1] = nextSemaphorePoint;
        pathfind_point_came_from_layer[semaphore[prevSemaphorePoint], 1] = 1;
        pathfind_forward_direction[semaphore[prevSemaphorePoint], 1] = false;
        pathfind_block_point_number[semaphore[prevSemaphorePoint], 1] = 0;
        //indirect point
        pathfind_point_weight[semaphore[prevSemaphorePoint], 3] = Vector3.Distance(points[prevSemaphorePoint], points[startPoint]);
        pathfind_point_came_from[semaphore[prevSemaphorePoint], 3] = nextSemaphorePoint;
        pathfind_point_came_from_layer[semaphore[prevSemaphorePoint], 3] = 3;
        pathfind_forward_direction[semaphore[prevSemaphorePoint], 3] = false;
        pathfind_block_point_number[semaphore[prevSemaphorePoint], 3] = 0;
        pathfind_point_num[1] = nextSemaphorePoint;
        pathfind_point_added[semaphore[nextSemaphorePoint]] = true;
        pathfind_point_weight[semaphore[nextSemaphorePoint], 0] = Vector3.Distance(points[nextSemaphorePoint], points[startPoint]);
        pathfind_point_came_from[semaphore[nextSemaphorePoint], 0] = prevSemaphorePoint;
        pathfind_point_came_from_layer[semaphore[nextSemaphorePoint], 0] = 0;
        pathfind_forward_direction[semaphore[nextSemaphorePoint], 0] = true;
        pathfind_block_point_number[semaphore[nextSemaphorePoint], 0] = 0;
        //indirect point
        pathfind_point_weight[semaphore[nextSemaphorePoint], 2] = Vector3.Distance(points[nextSemaphorePoint], points[startPoint]);
        pathfind_point_came_from[semaphore[nextSemaphorePoint], 2] = prevSemaphorePoint;
        pathfind_point_came_from_layer[semaphore[nextSemaphorePoint], 2] = 2;
        pathfind_forward_direction[semaphore[nextSemaphorePoint], 2] = true;
        pathfind_block_point_number[semaphore[nextSemaphorePoint], 2] = 0;


        //mark points(2 blocks) we start from as visited so we don't check them, also add indirect version
        pathfind_point_visited[semaphore[prevSemaphorePoint], 0] = true;
        pathfind_point_visited[semaphore[nextSemaphorePoint], 1] = true;
        pathfind_point_visited[semaphore[prevSemaphorePoint], 2] = true;
        pathfind_point_visited[semaphore[nextSemaphorePoint], 3] = true;


        // When the direction is known, the seed states are given train directions, and states that
        // would start the wrong way are penalised or closed.
        if (train_direction != -2)
        {
            // With indirect layers active, direct seeds get direction 1 and indirect seeds get -1
            // plus the multiplier. For example, with a multiplier of 2 and 30 units to the point
            // ahead, layer 2 there starts at 60. Each branch below leaves two states open: for
            // train_direction above 0 these are layer 0 ahead and layer 3 behind, otherwise layer
            // 1 behind and layer 2 ahead.
            if (indirectTrainMovementMultiplier > 1f)
            {
                //indirect layers dir
                pathfind_train_direction[semaphore[prevSemaphorePoint], 1] = 1;
                pathfind_train_direction[semaphore[nextSemaphorePoint], 0] = 1;
                pathfind_train_direction[semaphore[prevSemaphorePoint], 3] = -1;
                pathfind_train_direction[semaphore[nextSemaphorePoint], 2] = -1;
                pathfind_point_weight[semaphore[prevSemaphorePoint], 3] *= indirectTrainMovementMultiplier;
                pathfind_point_weight[semaphore[nextSemaphorePoint], 2] *= indirectTrainMovementMultiplier;
                if (train_direction > 0)
                {
                    //forward or not forward mult
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 0] *= notGoHereMult;
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 1] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 1] *= notGoHereMult;
                    //indirect 
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 2] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 2] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 3] *= notGoHereMult;
                    //ignore dead directions
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 0] = true;
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 1] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 1] = true;
                    //indirect
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 2] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 2] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 3] = true;
                }
                else
                {
                    //forward or not forward mult
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 0] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 0] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 1] *= notGoHereMult;
                    //indirect 
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 2] *= notGoHereMult;
                    pathfind_point_weight[semaphore[prevSemaphorePoint], 3] *= notGoHereMult;
                    pathfind_point_weight[semaphore[nextSemaphorePoint], 3] *= notGoHereMult;
                    //ignore dead directions
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 0] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 0] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 1] = true;
                    //indirect
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 2] = true;
                    pathfind_point_visited[semaphore[prevSemaphorePoint], 3] = true;
                    pathfind_point_visited[semaphore[nextSemaphorePoint], 3] = true;
                }
            }
            else
            {
                // Without indirect layers, only the two direct seeds carry a direction, and the
                // side the train would run reversed is made costlier. For example, with
                // train_direction 1 the point ahead keeps its weight and direction 1, while the
                // point behind gets direction -1 and weight times indirectTrainMovementMultiplier.
                pathfind_train_direction[semaphore[prevSemaphorePoint], 1] = -train_direction;
                pathfind_point_weight[semaphore[prevSemaphorePoint], 1] *= (train_direction==1 ? indirectTrainMovementMultiplier : 1f);
                pathfind_train_direction[semaphore[nextSemaphorePoint], 0] = train_direction;
                pathfind_point_weight[semaphore[nextSemaphorePoint], 0] *= (train_direction == 1 ? 1f : indirectTrainMovementMultiplier);
            }
        }
        
        // A seed whose station_border is -10 is penalised and closed in all four layers, so the
        // search cannot leave through it.
        if (station_border[prevSemaphorePoint] == -10)
        {
            pathfind_point_weight[semaphore[prevSemaphorePoint], 0] *= notGoHereMult;
            pathfind_point_weight[semaphore[prevSemaphorePoint], 1] *= notGoHereMult;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 0] = true;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 1] = true;
            //indirect
            pathfind_point_weight[semaphore[prevSemaphorePoint], 2] *= notGoHereMult;
            pathfind_point_weight[semaphore[prevSemaphorePoint], 3] *= notGoHereMult;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 2] = true;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 3] = true;
        }
        if (station_border[nextSemaphorePoint] == -10)
        {
            pathfind_point_weight[semaphore[nextSemaphorePoint], 0] *= notGoHereMult;
            pathfind_point_weight[semaphore[nextSemaphorePoint], 1] *= notGoHereMult;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 0] = true;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 1] = true;
            //indirect
            pathfind_point_weight[semaphore[nextSemaphorePoint], 2] *= notGoHereMult;
            pathfind_point_weight[semaphore[nextSemaphorePoint], 3] *= notGoHereMult;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 2] = true;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 3] = true;
        }
        // startPointNotUse -1 closes the side behind the start, 1 closes the side ahead, and 0
        // leaves both open.
        if (startPointNotUse == -1)
        {
            pathfind_point_weight[semaphore[prevSemaphorePoint], 0] *= notGoHereMult;
            pathfind_point_weight[semaphore[prevSemaphorePoint], 1] *= notGoHereMult;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 0] = true;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 1] = true;
            //indirect
            pathfind_point_weight[semaphore[prevSemaphorePoint], 2] *= notGoHereMult;
            pathfind_point_weight[semaphore[prevSemaphorePoint], 3] *= notGoHereMult;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 2] = true;
            pathfind_point_visited[semaphore[prevSemaphorePoint], 3] = true;
        }
        if (startPointNotUse == 1)
        {
            pathfind_point_weight[semaphore[nextSemaphorePoint], 0] *= notGoHereMult;
            pathfind_point_weight[semaphore[nextSemaphorePoint], 1] *= notGoHereMult;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 0] = true;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 1] = true;
            //indirect
            pathfind_point_weight[semaphore[nextSemaphorePoint], 2] *= notGoHereMult;
            pathfind_point_weight[semaphore[nextSemaphorePoint], 3] *= notGoHereMult;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 2] = true;
            pathfind_point_visited[semaphore[nextSemaphorePoint], 3] = true;
        }
        // With all eight seed states closed there is nothing to expand, so the request fails at
        // once.
        if (pathfind_point_visited[semaphore[prevSemaphorePoint], 0] && pathfind_point_visited[semaphore[prevSemaphorePoint], 1] && pathfind_point_visited[semaphore[nextSemaphorePoint], 0] && pathfind_point_visited[semaphore[nextSemaphorePoint], 1] && 
            pathfind_point_visited[semaphore[prevSemaphorePoint], 2] && pathfind_point_visited[semaphore[prevSemaphorePoint], 3] && pathfind_point_visited[semaphore[nextSemaphorePoint], 2] && pathfind_point_visited[semaphore[nextSemaphorePoint], 3])
        {
            //if no way can be traversed (marked dead by UDS), error
            if (dt != null)
            {
                dt.routeFailedToLoad = true;
            }
            else
            {
                ctrl.routeGenerationState = 2;
            }
            pathfind_running = false;
            yield break;
        }

        // The end pair is known only for an endPoint search; for a station search both stay 0
        // until the main loop accepts a matching station.
        int prevSemaphorePointEnd = 0;
        int nextSemaphorePointEnd = 0;
        if (findStationType == -1)
        {
            GetSemaphorePointsAheadAndBehindPoint(endPoint, out prevSemaphorePointEnd, out nextSemaphorePointEnd);
        }
        // Gives up the frame after setup, before the main search starts.
        yield return null;
        int lowWeightIndex = 0;
        int lowWeightLayer = 0;
        int point = startPoint;
        int block_point_to_reserve = 0;
        int lastpoint = -1;
        int lastLayer = -1;
        bool directionchange = false;
        // The loop is bounded by the number of reached points; when the bound is hit without a
        // break, control falls to the found check below, which reports failure if no end state was
        // settled.
        int limitSearch = points.Length - 10;
        // First list entry the selection scan looks at; it moves forward as leading entries become
        // fully closed.
        int lowest_index = 0;
        int stationNumberSkipped = 0;
        int lastStation = -1;

        // Counts loop iterations to decide when to yield; after the search it is reused to size
        // the route.
        int count = 0;
        while (pointsChecked < limitSearch)
        {
            count++;
            float weight = float.MaxValue;
            // A linear scan over reached points takes the cheapest open state. The strict > keeps
            // the first of equal weights, and states still at MaxValue are never chosen. Layers 2
            // and 3 take part only in indirect mode.
            for (int i = lowest_index; i < pointsChecked; i++)
            {
                if (weight > pathfind_point_weight[semaphore[pathfind_point_num[i]], 0] && !pathfind_point_visited[semaphore[pathfind_point_num[i]], 0])
                {
                    lowWeightIndex = i;
                    lowWeightLayer = 0;
                    weight = pathfind_point_weight[semaphore[pathfind_point_num[i]], 0];
                }
                if (weight > pathfind_point_weight[semaphore[pathfind_point_num[i]], 1] && !pathfind_point_visited[semaphore[pathfind_point_num[i]], 1])
                {
                    lowWeightIndex = i;
                    lowWeightLayer = 1;
                    weight = pathfind_point_weight[semaphore[pathfind_point_num[i]], 1];
                }
                //indirect
                if (indirectTrainMovementMultiplier > 1f)
                {
                    if (weight > pathfind_point_weight[semaphore[pathfind_point_num[i]], 2] && !pathfind_point_visited[semaphore[pathfind_point_num[i]], 2])
                    {
                        lowWeightIndex = i;
                        lowWeightLayer = 2;
                        weight = pathfind_point_weight[semaphore[pathfind_point_num[i]], 2];
                    }
                    if (weight > pathfind_point_weight[semaphore[pathfind_point_num[i]], 3] && !pathfind_point_visited[semaphore[pathfind_point_num[i]], 3])
                    {
                        lowWeightIndex = i;
                        lowWeightLayer = 3;
                        weight = pathfind_point_weight[semaphore[pathfind_point_num[i]], 3];
                    }
                    // When the entry right after lowest_index and entry 0 have every layer closed,
                    // the scan start jumps past that entry.
                    if (pathfind_point_visited[semaphore[pathfind_point_num[i]], 0] && pathfind_point_visited[semaphore[pathfind_point_num[i]], 1] && pathfind_point_visited[semaphore[pathfind_point_num[i]], 2] && pathfind_point_visited[semaphore[pathfind_point_num[i]], 3] && i == lowest_index + 1 &&
                        pathfind_point_visited[semaphore[pathfind_point_num[0]], 0] && pathfind_point_visited[semaphore[pathfind_point_num[0]], 1] && pathfind_point_visited[semaphore[pathfind_point_num[0]], 2] && pathfind_point_visited[semaphore[pathfind_point_num[0]], 3])
                    {
                        lowest_index = i+1;
                    }
                }
                else if (pathfind_point_visited[semaphore[pathfind_point_num[i]], 0] && pathfind_point_visited[semaphore[pathfind_point_num[i]], 1] && i == lowest_index+1 && 
                    pathfind_point_visited[semaphore[pathfind_point_num[0]], 0] && pathfind_point_visited[semaphore[pathfind_point_num[0]], 1])
                {
                    lowest_index = i+1;
                }
            }
            // If no open state was found, lowWeightIndex and lowWeightLayer still hold the
            // previous pick. The same point and layer then come up again, and the check below
            // turns that into a failure.
            point = pathfind_point_num[lowWeightIndex];
            pathfind_point_visited[semaphore[pathfind_point_num[lowWeightIndex]], lowWeightLayer] = true;

            // Choosing the same state twice in a row means nothing open is left, so the search
            // reports failure.
            if (lastpoint == point && lastLayer == lowWeightLayer)
            {
                if (dt != null)
                {
                    dt.routeFailedToLoad = true;
                }
                else
                {
                    ctrl.routeGenerationState = 2;
                }
                pathfind_running = false;
                yield break;
            }
            lastpoint = point;
            lastLayer = lowWeightLayer;

            // semaphore_next lists the next semaphore points, and semaphore_next_block_point lists
            // the matching block points in the same order; index 0 counts as the direct route, and
            // higher indices count as branches.
            for (int i = 0; i < semaphore_next_block_point[semaphore[point]].Length; i++)
            {
                int block_point_index = semaphore_next[semaphore[point]][i];
                // Closed blocks are never entered. With electricityTypeForCheck set, only blocks
                // of exactly that type pass; otherwise only type 3 is excluded.
                if (station_border[block_point_index] == -10)
                {                    
                    continue;
                }
                if (electricityTypeForCheck > 0)
                {
                    if (electricity_type[block_point_index] != electricityTypeForCheck)
                    {
                        continue;
                    }
                }else if (electricity_type[block_point_index] == 3)
                {
                    continue;
                }
                // Every forward edge of this point shares the same reserve point, which is stored
                // on the neighbour's state when that state improves.
                block_point_to_reserve = get_next_point(point, 1);
                // Each semaphore point joins the scan list once, however many times it is relaxed.
                if (pathfind_point_added[semaphore[block_point_index]] == false)
                {
                    pathfind_point_num[pointsChecked] = block_point_index;
                    pathfind_point_added[semaphore[block_point_index]] = true;
                    pointsChecked++;
                }
                // Example: a 100 unit edge on branch 1 with pathChangeWeightMultiplier 1.5 costs
                // 150; a reversal at multiplier 3 makes it 450, and adding a settled weight of 200
                // gives 650.
                float dist = Vector3.Distance(points[block_point_index], points[point]);
                float total_dist = dist;
                if (i != 0)//add path change weight when not direct route
                {
                    total_dist *= pathChangeWeightMultiplier;
                }
                directionchange = false;
                // forward_from_previous is the point this state was reached from, and
                // pathfind_block_point_number picks which of its block points led here. When that
                // block point is not the one the train would now leave through, the move counts as
                // a reversal: the cost is multiplied and directionchange flips the train
                // direction.
                int forward_from_previous = pathfind_point_came_from[semaphore[point], lowWeightLayer];
                if (pathfind_forward_direction[semaphore[point], lowWeightLayer])
                {
                    //on blocks without switches, mark them as direction change to reverse train
                    if (semaphore_next_block_point[semaphore[forward_from_previous]][pathfind_block_point_number[semaphore[point], lowWeightLayer]] != block_point_to_reserve)
                    {
                        total_dist *= fromDirectToIncdirectChangeWeightMultiplier;
                        directionchange = true;
                    }
                }
                else
                {
                    if (semaphore_prev_block_point[semaphore[forward_from_previous]][pathfind_block_point_number[semaphore[point], lowWeightLayer]] != block_point_to_reserve)
                    {
                        total_dist *= fromDirectToIncdirectChangeWeightMultiplier;
                        directionchange = true;
                    }
                }
                // These are penalties, not closures, so an occupied or sorting hill edge is still
                // used when nothing cheaper reaches the goal.
                if (block_point_index == sortingHillPoint || checkoccupation_by_blocker(semaphore_next_block_point[semaphore[point]][i]))
                {
                    total_dist *= notGoHereMult;
                }
				// A checkoccupator result of 10000 or more counts as occupied here, and only when
				// checkOccupationByFreetrains is set.
				if (checkOccupationByFreetrains && checkoccupator(semaphore_next_block_point[semaphore[point]][i])>=10000)
				{
					total_dist *= notGoHereMult;
				}
                // The train's running direction carries along the edge and flips on a reversal.
                int next_train_dir = directionchange == true ? pathfind_train_direction[semaphore[point], lowWeightLayer] * -1 : pathfind_train_direction[semaphore[point], lowWeightLayer];
                #region train_entering_station_field_stuff
                // Entering the end semaphores through the block point this test rejects is
                // penalised. A running direction that differs from train_direction_end is
                // penalised too, unless that value is 0. Both penalties can stack to notGoHereMult
                // squared.
                if (block_point_index == nextSemaphorePointEnd)//if next point of block is next semaphore point?
                {
                    if (semaphore_next_block_point[semaphore[point]][i] == get_next_point(block_point_index, 1))
                    {
                        total_dist *= notGoHereMult;
                    }
                    if (next_train_dir != train_direction_end && train_direction_end != 0)
                    {
                        total_dist *= notGoHereMult;
                    }
                }
                if (block_point_index == prevSemaphorePointEnd)//if next point of block is prev semaphore point?
                {
                    if (semaphore_next_block_point[semaphore[point]][i] != get_next_point(block_point_index, 1))
                    {
                        total_dist *= notGoHereMult;
                    }
                    if (next_train_dir != train_direction_end && train_direction_end != 0)
                    {
                        total_dist *= notGoHereMult;
                    }
                }
                #endregion
                // Reversed running is costlier everywhere except on the final step into the end
                // semaphores.
                if (next_train_dir==-1 && block_point_index != prevSemaphorePointEnd && block_point_index != nextSemaphorePointEnd)
                { 
                    total_dist *= indirectTrainMovementMultiplier; 
                }
                // Edge cost is added after all multipliers, so multipliers scale only this edge
                // and not the path so far.
                total_dist += weight;
                // The neighbour's layer records which side it was entered from: 0 when the edge's
                // block point equals get_next_point(neighbour, 1), otherwise 1. Indirect mode adds
                // 2 for reversed running, so a reversed entry through the other side lands in
                // layer 3.
                int tempLayer = semaphore_next_block_point[semaphore[point]][i] == get_next_point(block_point_index, 1) ? 0 : 1;
                if (indirectTrainMovementMultiplier > 1f && next_train_dir == -1)
                {
                    tempLayer += 2;
                }
                // Strict improvement only: on equal cost the earlier came_from and reservation
                // data are kept.
                if (pathfind_point_weight[semaphore[block_point_index], tempLayer] > total_dist)
                {
                    pathfind_point_weight[semaphore[block_point_index], tempLayer] = total_dist;
                    pathfind_point_came_from[semaphore[block_point_index], tempLayer] = point;
                    pathfind_point_came_from_layer[semaphore[block_point_index], tempLayer] = lowWeightLayer;
                    pathfind_point_to_reserve[semaphore[block_point_index], tempLayer] = block_point_to_reserve;
                    pathfind_block_point_number[semaphore[block_point_index], tempLayer] = i;
                    pathfind_forward_direction[semaphore[block_point_index], tempLayer] = true;
                    pathfind_change_direction[semaphore[block_point_index], tempLayer] = directionchange;
                    pathfind_increment_change[semaphore[block_point_index], tempLayer] = semaphore_increment_change_next[semaphore[point]][i];
                    pathfind_train_direction[semaphore[block_point_index], tempLayer] = next_train_dir;
                }
            }
            // Backward edges mirror the forward ones, but they use prev arrays, record
            // forward_direction as false, and swap the layer mapping.
            for (int i = 0; i < semaphore_prev_block_point[semaphore[point]].Length; i++)
            {
                int block_point_index = semaphore_prev[semaphore[point]][i];
                if (station_border[block_point_index] == -10)
                {
                    continue;
                }
                if (electricityTypeForCheck > 0)
                {
                    if (electricity_type[block_point_index] != electricityTypeForCheck)
                    {
                        continue;
                    }
                }else if (electricity_type[block_point_index] == 3)
                {
                    continue;
                }
                block_point_to_reserve = get_next_point(point, -1);
                if (pathfind_point_added[semaphore[block_point_index]] == false)
                {
                    pathfind_point_num[pointsChecked] = block_point_index;
                    pathfind_point_added[semaphore[block_point_index]] = true;
                    pointsChecked++;
                }
                float dist = Vector3.Distance(points[block_point_index], points[point]);
                float total_dist = dist;
                // Edges flagged in semaphore_increment_change_prev skip the branch and indirect
                // way multipliers.
                if (i != 0 && !semaphore_increment_change_prev[semaphore[point]][i])//add path change weight when not direct route
                {
                    total_dist *= pathChangeWeightMultiplier;
                }
                directionchange = false;
                int forward_from_previous = pathfind_point_came_from[semaphore[point], lowWeightLayer];

                if (semaphore_prev[semaphore[point]][i] != forward_from_previous && !semaphore_increment_change_prev[semaphore[point]][i])//if forward direction is already previous check, skip add direction change weight to prevent overweight
                {
                    total_dist *= indirectWayWeightMultiplier;
                }
                if (pathfind_forward_direction[semaphore[point], lowWeightLayer])
                {
                    if (semaphore_next_block_point[semaphore[forward_from_previous]][pathfind_block_point_number[semaphore[point], lowWeightLayer]] != block_point_to_reserve)
                    {
                        // An increment change edge still counts as a reversal for direction
                        // tracking, but it is not charged the reversal multiplier.
                        if (!semaphore_increment_change_prev[semaphore[point]][i])
                        {
                            total_dist *= fromDirectToIncdirectChangeWeightMultiplier;
                        }
                        directionchange = true;
                    }
                }
                else
                {
                    if (semaphore_prev_block_point[semaphore[forward_from_previous]][pathfind_block_point_number[semaphore[point], lowWeightLayer]] != block_point_to_reserve)
                    {
                        total_dist *= fromDirectToIncdirectChangeWeightMultiplier;
                        directionchange = true;
                    }
                }
                if (block_point_index == sortingHillPoint || checkoccupation_by_blocker(semaphore_prev_block_point[semaphore[point]][i]))
                {
                    total_dist *= notGoHereMult;
                }
				if (checkOccupationByFreetrains && checkoccupator(semaphore_prev_block_point[semaphore[point]][i])>=10000)
				{
					total_dist *= notGoHereMult;
				}
				int next_train_dir = directionchange == true ? pathfind_train_direction[semaphore[point], lowWeightLayer] * -1 : pathfind_train_direction[semaphore[point], lowWeightLayer];
                #region train_entering_station_field_stuff
                if (block_point_index == nextSemaphorePointEnd)//if next point of block is next semaphore point?
                {
                    if (semaphore_prev_block_point[semaphore[point]][i] == get_next_point(block_point_index, 1))
                    {
                        total_dist *= notGoHereMult;
                    }
                    if (next_train_dir != train_direction_end && train_direction_end != 0)
                    {
                        total_dist *= notGoHereMult;
                    }
                }
                if (block_point_index == prevSemaphorePointEnd)//if next point of block is prev semaphore point?
                {
                    if (semaphore_prev_block_point[semaphore[point]][i] != get_next_point(block_point_index, 1))
                    {
                        total_dist *= notGoHereMult;
                    }
                    if (next_train_dir != train_direction_end && train_direction_end != 0)
                    {
                        total_dist *= notGoHereMult;
                    }
                }
                #endregion
                if (next_train_dir == -1 && block_point_index != prevSemaphorePointEnd && block_point_index != nextSemaphorePointEnd)
                { 
                    total_dist *= indirectTrainMovementMultiplier; 
                }

                total_dist += weight;
                // Layer 1 here means the neighbour was entered through get_next_point(neighbour,
                // -1), the opposite of the forward mapping.
                int tempLayer = semaphore_prev_block_point[semaphore[point]][i] == get_next_point(block_point_index, -1) ? 1 : 0;
                if (indirectTrainMovementMultiplier > 1f && next_train_dir == -1)
                {
                    tempLayer += 2;
                }
                if (pathfind_point_weight[semaphore[block_point_index], tempLayer] > total_dist)
                {
                    pathfind_point_weight[semaphore[block_point_index], tempLayer] = total_dist;
                    pathfind_point_came_from[semaphore[block_point_index], tempLayer] = point;
                    pathfind_point_came_from_layer[semaphore[block_point_index], tempLayer] = lowWeightLayer;
                    pathfind_point_to_reserve[semaphore[block_point_index], tempLayer] = block_point_to_reserve;
                    pathfind_block_point_number[semaphore[block_point_index], tempLayer] = i;
                    pathfind_forward_direction[semaphore[block_point_index], tempLayer] = false;
                    pathfind_change_direction[semaphore[block_point_index], tempLayer] = directionchange;
                    pathfind_increment_change[semaphore[block_point_index], tempLayer] = semaphore_increment_change_prev[semaphore[point]][i];
                    pathfind_train_direction[semaphore[block_point_index], tempLayer] = next_train_dir;
                }
            }
            // The endPoint search stops once any layer of either end semaphore has been settled;
            // the separate else-if branches are part of the same test.
            if (findStationType == -1)
            {
                if (indirectTrainMovementMultiplier > 1f)
                {
                    if (pathfind_point_visited[semaphore[nextSemaphorePointEnd], 0] || pathfind_point_visited[semaphore[nextSemaphorePointEnd], 1] || pathfind_point_visited[semaphore[prevSemaphorePointEnd], 0] ||
                        pathfind_point_visited[semaphore[prevSemaphorePointEnd], 1] || pathfind_point_visited[semaphore[nextSemaphorePointEnd], 2] || pathfind_point_visited[semaphore[nextSemaphorePointEnd], 3]
                        || pathfind_point_visited[semaphore[prevSemaphorePointEnd], 2])
                    {
                        break;
                    }else if (pathfind_point_visited[semaphore[prevSemaphorePointEnd], 3])
                    {
                        break;
                    }
                }
                else if (pathfind_point_visited[semaphore[nextSemaphorePointEnd], 0] || pathfind_point_visited[semaphore[nextSemaphorePointEnd], 1] || pathfind_point_visited[semaphore[prevSemaphorePointEnd], 0])
                {
                    break;
                }
                else if (pathfind_point_visited[semaphore[prevSemaphorePointEnd], 1])
                {
                    break;
                }
            }
            else if (Mathf.Abs(station_border[point]) == 1 && station_type[point][0] == findStationType)
            {
                // Example: with stationNumberToSkip 2, settled points of stations 5, 5, 7 count 5
                // once (lastStation blocks the repeat), then 7, and the next matching point is
                // considered for acceptance.
                if (stationNumberToSkip > stationNumberSkipped)
                {
                    if (lastStation != station_number[point][0])
                    {
                        lastStation = station_number[point][0];
                        bool contains = false;
                        for (int i = 0; i < stationNumberSkipped; i++)
                        {
                            if (stationsVisited[i] == lastStation)
                            {
                                contains = true;
                                break;
                            }
                        }
                        if (!contains)
                        {
                            stationsVisited[stationNumberSkipped] = lastStation;
                            stationNumberSkipped++;
                        }
                    }
                }
                else
                {
                    // skip staying true means this point is accepted as the destination; a hump
                    // yard path on a sorting hill level, or a first neighbour with a closed
                    // border, rejects it.
                    bool skip = true;
                    if (findStationType == 3 && ctrl.level_with_sorting_hill)
                    {
                        {
                            if (isHumpYard(station_number[point][0] - 1, station_path_number[point][0] - 1))
                            {
                                skip = false;
                            }
                        }
                    }
                    if (station_border[semaphore_next[semaphore[point]][0]] == -10 || station_border[semaphore_prev[semaphore[point]][0]] == -10)//check if it's platform, we don't want exit there, also always skip yard/loco shed tracks
                    {
                        skip = false;
                    }
                    // endPos moves to the accepted point. The end pair is set so that this point
                    // is the settled end semaphore, with its first neighbour on the far side as
                    // the block's other end.
                    if (skip)
                    {
                        endPos = points[point];
                        if (pathfind_forward_direction[semaphore[point], lowWeightLayer])
                        {
                            prevSemaphorePointEnd = point;
                            nextSemaphorePointEnd = semaphore_next[semaphore[point]][0];
                            break;
                        }
                        nextSemaphorePointEnd = point;
                        prevSemaphorePointEnd = semaphore_prev[semaphore[point]][0];
                        break;
                    }

                }
            }
            // Yields about every 200 settled states, so large networks do not stall a frame.
            if (count>200)
            {
                count = 0;
                yield return null;
            }
        }
        yield return null;
        //find way back from end point

        int foundPoint = -1;
        int foundLayer = 0;
        if (pathfind_point_visited[semaphore[prevSemaphorePointEnd], 0])
        {
            foundPoint = prevSemaphorePointEnd;
            foundLayer = 0;
            pathfind_point_to_reserve[semaphore[prevSemaphorePointEnd], 0] = get_next_point(prevSemaphorePointEnd, 1);
        }
        if (pathfind_point_visited[semaphore[prevSemaphorePointEnd], 1])
        {
            foundPoint = prevSemaphorePointEnd;
            foundLayer = 1;
            pathfind_point_to_reserve[semaphore[prevSemaphorePointEnd], 1] = get_next_point(prevSemaphorePointEnd, 1);
        }
        if (pathfind_point_visited[semaphore[nextSemaphorePointEnd], 0])
        {
            foundPoint = nextSemaphorePointEnd;
            foundLayer = 0;
            pathfind_point_to_reserve[semaphore[nextSemaphorePointEnd], 0] = get_next_point(nextSemaphorePointEnd, -1);
        }
        if (pathfind_point_visited[semaphore[nextSemaphorePointEnd], 1])
        {
            foundPoint = nextSemaphorePointEnd;
            foundLayer = 1;
            pathfind_point_to_reserve[semaphore[nextSemaphorePointEnd], 1] = get_next_point(nextSemaphorePointEnd, -1);
        }
        // Indirect layers are used only when no direct layer of the end semaphores was settled;
        // here too the later checks win.
        if (foundPoint == -1 && indirectTrainMovementMultiplier > 1f)
        {
            for (int l = 2; l < 4; l++)
                if (pathfind_point_visited[semaphore[prevSemaphorePointEnd], l])
                {
                    foundPoint = prevSemaphorePointEnd;
                    foundLayer = l;
                    pathfind_point_to_reserve[semaphore[prevSemaphorePointEnd], l] = get_next_point(prevSemaphorePointEnd, 1);
                }
            for (int l = 2; l < 4; l++)
                if (pathfind_point_visited[semaphore[nextSemaphorePointEnd], l])
                {
                    foundPoint = nextSemaphorePointEnd;
                    foundLayer = l;
                    pathfind_point_to_reserve[semaphore[nextSemaphorePointEnd], l] = get_next_point(nextSemaphorePointEnd, -1);
                }
        }
        // No settled end state means no route.
        if (foundPoint == -1)
        {
            if (dt != null)
            {
                dt.routeFailedToLoad = true;
            }
            else
            {
                ctrl.routeGenerationState = 2;
            }
            
            pathfind_running = false;
            yield break;
        }
        // The first backtrack pass only counts route entries and plans the reversal detours; count
        // starts at 1 for foundPoint itself.
        point = foundPoint;
        count = 1;
        int pointLayer = foundLayer;
        directionchange = pathfind_change_direction[semaphore[foundPoint], foundLayer];
        // Indexed by semaphore id; a non-null entry marks a reversal at that point and holds its
        // detour sequence.
        int[][] add_points_to_change_direction_points = new int[semaphore.Length][];
        List<float> rotation_point_dist = new List<float>();
        List<int> points_to_skip_after_reverse = new List<int>();
        do
        {
            count++;
            lastpoint = point;
            // The previous layer must be read from lastpoint's state, since point has already
            // moved to the predecessor.
            point = pathfind_point_came_from[semaphore[point], pointLayer];
            pointLayer = pathfind_point_came_from_layer[semaphore[lastpoint], pointLayer];
            // The state just left says that its incoming edge reversed at point, so a detour is
            // planned from point.
            if (directionchange)
            {
                int addPoint = point;
                // The walk follows point's recorded direction, flipped when the edge was an
                // increment change.
                int direction = pathfind_forward_direction[semaphore[point], pointLayer] ? 1 : -1;
                if (pathfind_increment_change[semaphore[point], pointLayer])
                {
                    direction *= -1;
                }
                List<int> tempListAdd = new List<int>();
                float dist = 0f;
                lastpoint = point;
                Vector3 splitPoint = Vector3.zero;
                bool isOnArrivalLineTrigger = false;
                // The walk goes on until at least train_length is covered and it stands on a
                // semaphore point; semaphore -1 marks a track point without one, and only
                // semaphore points are collected.
                while (dist < train_length || semaphore[addPoint] == -1)
                {
                    // A detour crossing a closed semaphore point fails the request, but only if
                    // the walk needs another step after reaching it.
                    if (isOnArrivalLineTrigger)
                    {
                        if (dt != null)
                        {
                            dt.routeFailedToLoad = true;
                        }
                        else
                        {
                            ctrl.routeGenerationState = 2;
                        }
                        pathfind_running = false;
                        yield break;
                    }
                    addPoint = get_next_point_without_switches_state(addPoint, direction);
                    if (semaphore[addPoint] != -1)
                    {
                        if (station_border[addPoint] == -10)
                        {
                            isOnArrivalLineTrigger = true;
                        }
                        tempListAdd.Add(addPoint);
                    }
                    dist += Vector3.Distance(points[addPoint], points[lastpoint]);
                    // Example: with train_length 115 (after padding), a step that takes dist from
                    // 120 to 140 passes 125, so splitPoint lies 15 units back from addPoint toward
                    // lastpoint, where the running distance was exactly 125.
                    if (dist > train_length+10f && splitPoint == Vector3.zero)
                    {
                        splitPoint = Vector3.Normalize(points[lastpoint] - points[addPoint])*(dist-train_length-10f) + points[addPoint];
                    }
                    lastpoint = addPoint;
                }
                // splitPoint still at zero means the walk ended before passing train_length plus
                // 10, so 0 is recorded.
                if (splitPoint != Vector3.zero)
                {
                    rotation_point_dist.Add(Vector3.Distance(splitPoint, points[addPoint]));
                }
                else
                {
                    rotation_point_dist.Add(0);
                }
                // The detour goes out and back and ends at point. Example: collected [a,b,c] gives
                // [a,b,c,b,a,point], and count grows by 6.
                add_points_to_change_direction_points[semaphore[point]] = new int[tempListAdd.Count * 2];
                count += add_points_to_change_direction_points[semaphore[point]].Length;
                points_to_skip_after_reverse.Add(tempListAdd.Count);
                for (int i = 0; i < tempListAdd.Count; i++)
                {
                    add_points_to_change_direction_points[semaphore[point]][i] = tempListAdd[i];
                    add_points_to_change_direction_points[semaphore[point]][add_points_to_change_direction_points[semaphore[point]].Length - i - 2] = tempListAdd[i];
                }
                add_points_to_change_direction_points[semaphore[point]][add_points_to_change_direction_points[semaphore[point]].Length - 1] = point;
                yield return null;
            }
            // This reversal flag belongs to the edge into point and is used on the next step.
            directionchange = pathfind_change_direction[semaphore[point], pointLayer];
            // The pass ends at the seed behind unless that side was closed, or at the seed ahead
            // unless startPointNotUse is 1.
            if (point == prevSemaphorePoint && startPointNotUse != -1)
            {
                break;
            }
        } while (point != nextSemaphorePoint || startPointNotUse == 1);
        // Reserves one extra entry for the far semaphore of the end block.
        count++;
        yield return null;
        // Both lists were filled from the end toward the start, so they are reversed into route
        // order.
        rotation_point_dist.Reverse();
        points_to_skip_after_reverse.Reverse();
        Route route = new Route(count, endPos, rotation_point_dist.ToArray(), points_to_skip_after_reverse.ToArray());
        yield return null;
        // Entries are written at len minus count, from len - 1 down to 0, and index len is left
        // for the end block point. Each step and each detour entry added to count in the first
        // pass is consumed again here.
        int len = count - 1;
        point = foundPoint;
        pointLayer = foundLayer;
        int rotation_point_num = 0;
        count = 0;
        do
        {
            count++;
            // Writing back to front puts the start side at index 0.
            route.point[len - count] = point;
            route.point_to_reserve[len - count] = pathfind_point_to_reserve[semaphore[point], pointLayer];
            route.forward_direction[len - count] = pathfind_forward_direction[semaphore[point], pointLayer];
            route.block_point_number[len - count] = pathfind_block_point_number[semaphore[point], pointLayer];
            route.change_direction[len - count] = false;
            if (add_points_to_change_direction_points[semaphore[point]] != null)
            {
                // At a reversal point, the reserve point is recomputed toward the first detour
                // point, and the direction flips unless the edge was an increment change.
                route.point_to_reserve[len - count] = semaphore_next[semaphore[route.point[len - count]]][0] == add_points_to_change_direction_points[semaphore[point]][0] ? get_next_point(add_points_to_change_direction_points[semaphore[point]][0], -1) : get_next_point(add_points_to_change_direction_points[semaphore[point]][0], 1);
                if (pathfind_increment_change[semaphore[point], pointLayer] == false)
                {
                    route.forward_direction[len - count] = !route.forward_direction[len - count];
                }
                // The middle index of the detour is its farthest point; for [a,b,c,b,a,point] the
                // index is 2, so the reversal flag lands on c.
                int target_change_dir_index = add_points_to_change_direction_points[semaphore[point]].Length / 2 - 1;
                for (int i = 0; i < add_points_to_change_direction_points[semaphore[point]].Length; i++)
                {
                    count++;
                    route.point[len - count] = add_points_to_change_direction_points[semaphore[point]][i];
                    // add[i + 1] is the entry just before this one in route order, so the
                    // direction is false when that entry is this point's first forward neighbour.
                    if (i != add_points_to_change_direction_points[semaphore[point]].Length - 1)
                    {
                        route.block_point_number[len - count] = 0;
                        route.forward_direction[len - count] = !(semaphore_next[semaphore[route.point[len - count]]][0] == add_points_to_change_direction_points[semaphore[point]][i + 1]);
                        route.point_to_reserve[len - count] = semaphore_next[semaphore[route.point[len - count]]][0] == add_points_to_change_direction_points[semaphore[point]][i + 1] ? get_next_point(add_points_to_change_direction_points[semaphore[point]][i + 1], -1) : get_next_point(add_points_to_change_direction_points[semaphore[point]][i + 1], 1);
                    }
                    else
                    {
                        // The last detour entry is the reversal point itself, and it takes back
                        // the search state's own data.
                        route.point_to_reserve[len - count] = pathfind_point_to_reserve[semaphore[point], pointLayer];
                        route.block_point_number[len - count] = pathfind_block_point_number[semaphore[point], pointLayer];
                        route.forward_direction[len - count] = pathfind_forward_direction[semaphore[point], pointLayer];
                    }

                    if (i == target_change_dir_index)
                    {
                        route.change_direction[len - count] = true;
                        rotation_point_num++;
                    }
                    else
                    {
                        route.change_direction[len - count] = false;
                    }
                }
                yield return null;
            }
            // Same stop rule as the counting pass, so both passes cover the same states.
            if ((point == prevSemaphorePoint && startPointNotUse != -1) || (point == nextSemaphorePoint && startPointNotUse != 1))
            {
                break;
            }
            lastpoint = point;
            point = pathfind_point_came_from[semaphore[point], pointLayer];
            pointLayer = pathfind_point_came_from_layer[semaphore[lastpoint], pointLayer];
        } while (true);
        // The route ends at the other semaphore of the end block, copying the reserve point and
        // direction of the entry before it.
        point = foundPoint == prevSemaphorePointEnd ? nextSemaphorePointEnd : prevSemaphorePointEnd;
        route.point[route.point.Length - 1] = point;
        route.point_to_reserve[route.point.Length - 1] = route.point_to_reserve[route.point.Length - 2];
        route.forward_direction[route.point.Length - 1] = route.forward_direction[route.point.Length - 2];
        route.block_point_number[route.point.Length - 1] = 0;
        route.change_direction[route.point.Length - 1] = false;
        yield return null;
        // The route goes to the dummy train when one was given; otherwise it is published on ctrl
        // with state 3.
        if (dt != null)
        {
            dt.route = route;
        }
        else
        {
            ctrl.routeGenerationState = 3;
            ctrl.route = route;
        }        
        pathfind_running = false;
        yield break;
    }
}
