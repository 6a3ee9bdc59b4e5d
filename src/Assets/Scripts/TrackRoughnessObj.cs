/*
 * Represents one rough stretch of track as a LineRenderer whose points lie on the rails, plus
 * per-point bumped positions, found flags and noise heights. setPosition builds the bumps;
 * SetPointsToFound reveals points near a probe, and CheckIfFullyFound later marks the segment
 * fully found, imposes its speed limit through TrackRoughness and shows its minimap icon.
 * SetToFound does all of this at once. After that, GrindPoints flattens points between two wagon
 * positions to roughnessLevel, and CheckAllRoughnessAreLower lowers that level in steps until the
 * segment is complete, lifts the limit and deactivates the object. OnDisable resets the flags so a
 * pooled object starts fresh, and SaveData/LoadData carry the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrackRoughnessObj : MonoBehaviour
{
    LineRenderer line;
    /// <summary>
    /// Rail-level points; only the first pointsCountInLine are real, and the rest repeat the last
    /// real point.
    /// </summary>
    Vector3[] points;
    /// <summary>
    /// Bumped copies of points, shown on the line for points that are found.
    /// </summary>
    Vector3[] pointsShifted;
    bool[] pointsFound;
    /// <summary>
    /// Bump height per point in 0..1; grinding caps it at roughnessLevel.
    /// </summary>
    float[] pointsNoise;

    public int objNum;
    public int pointStart;
    public int pointEnd;
    public Vector3 posStart;
    public Vector3 posEnd;
    /// <summary>
    /// Compared against squared distances from the end positions to estimate how far along the
    /// segment a position lies.
    /// </summary>
    public float sqrDist;
    public Vector3 pos;

    public float distToSetLimit;
    public float timer;
    public int speedLimit;
    public float sqrSpeedLimit;

    WaitForSeconds delay = new WaitForSeconds(5);
    WaitForSeconds delay1sec = new WaitForSeconds(1);
    public int pointsCountInLine;
    /// <summary>
    /// Current grinding target; each completed pass lowers it by 0.33 until it drops below 0.001.
    /// </summary>
    public float roughnessLevel;
    public int cluster;
    public int clusterPoint;

    GameObject minimapIcon;

    /// <summary>
    /// These flags stand in for running coroutines, so that a second copy is not started and so
    /// that they can be saved.
    /// </summary>
    bool checkIfFullyFound_running = false;
    bool checkAllRoughnessAreLower_running = false;
    float lastCheckTime = 0;
    float lastRoughnessCheckTime = 0;
    bool fullyFound = false;
    public bool showOnMap;
    bool grindStarted;

    Color colorFound = new Color(0.0f, 0.2f, 0.2f);
    Color colorGrinded = new Color(0.2f, 0.2f, 0.0f);
    MaterialPropertyBlock propBlock;
    Renderer rend;
    int colorID;
    int finderType;
    Vector3 vectorUp = Vector3.up;

    /// <summary>
    /// The awaited arrays are taken by reference, not copied, so the data object and this component
    /// share them afterwards.
    /// </summary>
    public void LoadData(ref TrackRoughnessObjData data)
    {
        line.enabled = data.line_enabled;
        points = data.points;
        pointsShifted = data.pointsShifted;
        pointsFound = data.pointsFound;
        pointsNoise = data.pointsNoise;

        pointStart = data.pointStart;
        pointEnd = data.pointEnd;
        // Saved path point indices are remapped through the analyzer's reference table when the
        // path was rebuilt.
        if (DataPersistenceManager.DPM.loadPointsReferenceRequired)
        {
            pointStart = PathAnalizer.PA.ref_points[pointStart];
            pointEnd = PathAnalizer.PA.ref_points[pointEnd];
        }
        posStart = data.posStart;
        posEnd = data.posEnd;
        sqrDist = data.sqrDist;
        pos = data.pos;
        distToSetLimit = data.distToSetLimit;
        timer = data.timer;
        speedLimit = data.speedLimit;
        sqrSpeedLimit = data.sqrSpeedLimit;
        pointsCountInLine = data.pointsCountInLine;
        roughnessLevel = data.roughnessLevel;
        cluster = data.cluster;
        clusterPoint = data.clusterPoint;

        // Restarted coroutines first wait on a delay, so the timing fields assigned below are in
        // place before they read them.
        if (data.checkIfFullyFound_running) StartCoroutine(CheckIfFullyFound(data.finderType));

        if (data.checkAllRoughnessAreLower_running)StartCoroutine(CheckAllRoughnessAreLower());


        lastCheckTime = data.lastCheckTime;
        lastRoughnessCheckTime = data.lastRoughnessCheckTime;
        fullyFound = data.fullyFound;
        showOnMap = data.showOnMap;
        grindStarted = data.grindStarted;

        // A fully found segment gets its speed limit and tint reapplied, because neither is part
        // of the saved data.
        if (fullyFound)
        {
            TrackRoughness.TR.SetSpeedLimits(pointStart, pointEnd, distToSetLimit, speedLimit);
            propBlock.SetColor(colorID, colorGrinded);
            rend.SetPropertyBlock(propBlock);
        }

        // The minimap icon sits 35 units above the middle real point.
        if (showOnMap) minimapIcon.transform.position = points[pointsCountInLine / 2] + vectorUp * 35f;

        // The line first shows the rail-level points, then found points are swapped to their
        // bumped positions, which restores what the player had revealed.
        line.positionCount = points.Length;
        line.SetPositions(points);

        for(int i = 0; i < pointsCountInLine; i++)if(pointsFound[i]) line.SetPosition(i, pointsShifted[i]);
    }

    public void SaveData(ref TrackRoughnessObjData data)
    {
        // Arrays are stored by reference, so later changes here also show up in the saved data
        // until it is written out.
        data.line_enabled = line.enabled;
        data.objNum = objNum;
        data.points = points;
        data.pointsShifted = pointsShifted;
        data.pointsFound = pointsFound;
        data.pointsNoise = pointsNoise;

        data.pointStart = pointStart;
        data.pointEnd = pointEnd;
        data.posStart = posStart;
        data.posEnd = posEnd;
        data.sqrDist = sqrDist;
        data.pos = pos;
        data.distToSetLimit = distToSetLimit;
        data.timer = timer;
        data.speedLimit = speedLimit;
        data.sqrSpeedLimit = sqrSpeedLimit;
        data.pointsCountInLine = pointsCountInLine;
        data.roughnessLevel = roughnessLevel;
        data.cluster = cluster;
        data.clusterPoint = clusterPoint;

        data.checkIfFullyFound_running = checkIfFullyFound_running;
        data.checkAllRoughnessAreLower_running = checkAllRoughnessAreLower_running;
        data.lastCheckTime = lastCheckTime;
        data.lastRoughnessCheckTime = lastRoughnessCheckTime;
        data.fullyFound = fullyFound;
        data.showOnMap = showOnMap;
        data.grindStarted = grindStarted;
        data.finderType = finderType;
}


    /// <summary>
    /// pointsToSet may be longer than pointsCount; the tail is padded below. The endpoints are kept
    /// flat and already found.
    /// </summary>
    public void setPosition(Vector3[] pointsToSet, int pointsCount)
    {
        points = pointsToSet;
        pointsShifted = new Vector3[points.Length];
        pointsFound = new bool[points.Length];
        pointsNoise = new float[points.Length];

        pointsShifted[0] = points[0];
        pointsShifted[pointsCount - 1] = points[pointsCount - 1];

        pointsFound[0] = true;
        pointsFound[pointsCount - 1] = true;

        pointsNoise[0] = 0;
        pointsNoise[pointsCount - 1] = 0;
        float val;
        // A random offset and scale give each segment its own noise pattern.
        float _offset = Random.Range(0, 1000);
        float _noiseScale = Random.Range(0.01f, 0.1f);

        float side = 1;
        for (int i = 1; i < pointsCount - 1; i++)
        {
            val = Mathf.Clamp01(Mathf.PerlinNoise(points[i].x * _noiseScale + _offset, points[i].z * _noiseScale));
            // Each interior point is pushed sideways along the horizontal perpendicular to the
            // direction to the next point, alternating sides, and then raised. For example, with
            // val 0.5 it shifts 0.375 sideways and 0.8*0.9+0.5 = 1.22 up; with val 0.01 or less it
            // stays on the rail.
            if (val > 0.01f) pointsShifted[i] = points[i] + Vector3.Cross(Vector3.Normalize(points[i] - points[i + 1]), vectorUp) * 0.75f * side * val + vectorUp * 0.8f * (val+0.4f) + vectorUp * 0.5f;
            else pointsShifted[i] = points[i];
            pointsFound[i] = false;
            pointsNoise[i] = val;
            side *= -1;
        }

        // Padding points collapse onto the last real point and count as found, so they never
        // affect the line or the checks.
        if (pointsCount < points.Length)
        {
            for (int i = pointsCount; i < points.Length; i++)
            {
                pointsShifted[i] = points[pointsCount - 1];
                points[i] = points[pointsCount - 1];
                pointsFound[i] = true;
            }
        }

        // The line starts on the rails, so the roughness stays invisible until its points are
        // found.
        line.positionCount = points.Length;
        line.SetPositions(points);
    }

    public bool GrindPoints(Vector3 pos_1, Vector3 pos_2)
    {
        if (!fullyFound || !gameObject.activeSelf) return false;

        float distValStart;
        float distValEnd;
        float distValStart2;
        float distValEnd2;

        distValStart = Vector3.SqrMagnitude(posStart - pos_1);
        distValEnd = Vector3.SqrMagnitude(posEnd - pos_1);

        distValStart2 = Vector3.SqrMagnitude(posStart - pos_2);
        distValEnd2 = Vector3.SqrMagnitude(posEnd - pos_2);

        // Returns early only when both wagon positions lie well outside the segment, i.e. farther
        // than sqrDist+300 from either end.
        if ((distValStart > sqrDist + 300f || distValEnd > sqrDist + 300f) &&
           (distValStart2 > sqrDist + 300f || distValEnd2 > sqrDist + 300f)) return false;

        float dist, dist2;
        // Fraction along the segment: 1 when past the end distance, 0 when beyond the start side,
        // otherwise sqrt(dStart/sqrDist). For example, sqrDist 400 and dStart 100 give 0.5, which
        // with 40 points is index 20.
        if (distValStart > sqrDist) dist = 1;
        else if (distValEnd > sqrDist) dist = 0;
        else dist = Mathf.Sqrt(distValStart / sqrDist);

        if (distValStart2 > sqrDist) dist2 = 1;
        else if (distValEnd2 > sqrDist) dist2 = 0;
        else dist2 = Mathf.Sqrt(distValStart2 / sqrDist);


        int num = (int)(pointsCountInLine * dist);
        if (num >= pointsCountInLine) num = pointsCountInLine - 1;
        int min = num;

        //find 1st track worn out spot
        float closestDist = float.MaxValue;
        float dist1;
        // Walks forward from the estimate while the distance keeps falling, then backward; the
        // backward walk only wins if it beats the forward best and never reaches index 0.
        for (int i = num; i < pointsCountInLine; i++)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - pos_1);
            if (dist1 < closestDist)
            {
                min = i;
                closestDist = dist1;
            }
            else break;
        }
        for (int i = num; i > 0; i--)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - pos_1);
            if (dist1 < closestDist)
            {
                min = i;
                closestDist = dist1;
            }
            else break;
        }

        //find 2nd track worn out spot
        num = (int)(pointsCountInLine * dist2);
        if (num >= pointsCountInLine) num = pointsCountInLine - 1;
        int max = num;

        closestDist = float.MaxValue;
        for (int i = num; i < pointsCountInLine; i++)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - pos_2);
            if (dist1 < closestDist)
            {
                max = i;
                closestDist = dist1;
            }
            else break;
        }
        for (int i = num; i > 0; i--)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - pos_2);
            if (dist1 < closestDist)
            {
                max = i;
                closestDist = dist1;
            }
            else break;
        }

        //adjust track worn out spot to be from 'smaller' number to 'bigger' number
        if (min > max)
        {
            num = min;
            min = max;
            max = num;
        }

        //grind all points
        bool worked = false;
        bool grinded = false;
        float side = 1;
        // Every found point in the range counts as work; only points above roughnessLevel are
        // actually lowered and re-bumped.
        for (int i = min; i <= max; i++)
        {
            if (pointsFound[i])
            {
                if (pointsNoise[i] > roughnessLevel)
                {
                    // One side is chosen from the parity of min for the whole call, so ground
                    // points no longer alternate.
                    side = (min % 2 == 0) ? -1 : 1;
                    pointsNoise[i] = roughnessLevel;
                    if (roughnessLevel > 0.01f) pointsShifted[i] = points[i] + Vector3.Cross(Vector3.Normalize(points[i] - points[i + 1]), vectorUp) * 0.75f * side * pointsNoise[i] + vectorUp * 0.8f * (pointsNoise[i] + 0.4f) + vectorUp * 0.5f;
                    else pointsShifted[i] = points[i];
                    grinded = true;
                    // Refreshing this time keeps CheckAllRoughnessAreLower waiting while grinding
                    // continues.
                    lastRoughnessCheckTime = controls.CTRL.timer;
                }
                worked = true;
            }
        }
        // A range wider than two points also counts as activity even if nothing was lowered.
        if (max - min > 1) lastRoughnessCheckTime = controls.CTRL.timer;

        if (grinded)
        {
            grindStarted = true;
            line.SetPositions(pointsShifted);
            if (!checkAllRoughnessAreLower_running) StartCoroutine(CheckAllRoughnessAreLower());
        }

        return worked;
    }


    IEnumerator CheckAllRoughnessAreLower()
    {
        checkAllRoughnessAreLower_running = true;
        yield return delay1sec;
        float lastRoughnessCheckTimeSave = lastRoughnessCheckTime;

        //check delay after last roughness spot check
        while (controls.CTRL.timer - lastRoughnessCheckTime < 3) yield return delay1sec;

        //check lowered roughness level
        bool grinded = true;
        int pointsCount = pointsCountInLine - 1;
        for (int i = 1; i < pointsCount; i++)
        {
            if (pointsFound[i] && pointsNoise[i] > roughnessLevel)
            {
                grinded = false;
                break;
            }
            yield return null;
        }
        yield return null;
        if (grinded)
        {
            // At level zero, a segment still shown on the map is finished: the limit is lifted
            // with -1, and deactivating the object runs OnDisable.
            if (roughnessLevel < 0.001f)
            {
                if (showOnMap)
                {
                    showOnMap = false;
                    controls.CTRL.TrackGrindingComplete();
                    yield return null;
                    TrackRoughness.TR.SetSpeedLimits(pointStart, pointEnd, distToSetLimit, -1);
                    this.gameObject.SetActive(false);
                }
            }
            else roughnessLevel = Mathf.Clamp01(roughnessLevel - 0.33f);
        }
        else if (lastRoughnessCheckTimeSave != lastRoughnessCheckTime)
        {
            StartCoroutine(CheckAllRoughnessAreLower());
            yield break;
        }

        checkAllRoughnessAreLower_running = false;
    }

    public bool SetPointsToFound(Vector3 inbetweenPos, float searchDist, int _finderType)
    {
        bool worked = false;
        // Discovery stops once the segment is found or grinding has begun.
        if (fullyFound || grindStarted) return worked;

        float distVal;
        float distVal1;

        distVal = Vector3.SqrMagnitude(posStart - inbetweenPos);
        distVal1 = Vector3.SqrMagnitude(posEnd - inbetweenPos);

        // Both ends must lie within sqrDist+500 of the probe.
        if (distVal > sqrDist + 500f || distVal1 > sqrDist + 500f) return worked;


        float dist;
        if (distVal > sqrDist) dist = 1;
        else if (distVal1 > sqrDist) dist = 0;
        else dist = Mathf.Sqrt(distVal / sqrDist);

        int num = (int)(pointsCountInLine * dist);
        if (num >= pointsCountInLine) num = pointsCountInLine - 1;


        float closestDist = float.MaxValue;
        float dist1;
        // searchDist is compared with squared distances, so it acts as a squared radius. Each walk
        // reveals points inside it and stops once a point outside is farther than the point before
        // it.
        for (int i = num; i < pointsCountInLine; i++)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - inbetweenPos);
            if (dist1 < searchDist)
            {
                if (!pointsFound[i])
                {
                    line.SetPosition(i, pointsShifted[i]);
                    pointsFound[i] = true;

                    // Each reveal pushes lastCheckTime forward, which delays the completeness
                    // check.
                    if (!checkIfFullyFound_running) StartCoroutine(CheckIfFullyFound(_finderType));

                    lastCheckTime = controls.CTRL.timer;
                    worked = true;
                }
            }
            else if (dist1 > closestDist) break;

            closestDist = dist1;
        }

        closestDist = float.MaxValue;
        for (int i = num; i > 0; i--)
        {
            dist1 = Vector3.SqrMagnitude(points[i] - inbetweenPos);
            if (dist1 < searchDist)
            {
                if (!pointsFound[i])
                {
                    line.SetPosition(i, pointsShifted[i]);
                    pointsFound[i] = true;

                    if (!checkIfFullyFound_running) StartCoroutine(CheckIfFullyFound(_finderType));
                    lastCheckTime = controls.CTRL.timer;
                    worked = true;
                }
            }
            else if (dist1 > closestDist) break;

            closestDist = dist1;
        }

        return worked;
    }


    /// <summary>
    /// Reveals the whole segment at once, skipping the delayed check. Finder type 2 shows its
    /// message only when the found count is below 1.
    /// </summary>
    public void SetToFound(int _finderType)
    {
        if (fullyFound) return;

        if(_finderType == 2 && TrackRoughness.TR.CheckFoundTrackRoughnessCount() < 1) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_grinding_found_dummy"]);

        line.SetPositions(pointsShifted);
        line.enabled = true;

        for (int i = 0; i < pointsCountInLine; i++) pointsFound[i] = true;

        minimapIcon.transform.position = points[pointsCountInLine / 2] + vectorUp * 35f;
        showOnMap = true;

        fullyFound = true;
        TrackRoughness.TR.SetSpeedLimits(pointStart, pointEnd, distToSetLimit, speedLimit);
        propBlock.SetColor(colorID, colorGrinded);
        rend.SetPropertyBlock(propBlock);
    }


    public Vector3 GetCenterPosition()
    {
        return pos;
    }

    /// <summary>
    /// Deactivation stops this object's coroutines, so their flags and all discovery state are
    /// reset and the tint goes back to colorFound.
    /// </summary>
    void OnDisable()
    {
        checkAllRoughnessAreLower_running = false;
        checkIfFullyFound_running = false;
        fullyFound = false;
        line.enabled = false;
        showOnMap = false;
        grindStarted = false;
        lastCheckTime = 0;
        lastRoughnessCheckTime = 0;
        propBlock.SetColor(colorID, colorFound);
        rend.SetPropertyBlock(propBlock);
    }

    /// <summary>
    /// The icon can only be shown while the segment is marked for the map.
    /// </summary>
    public void ShowIcon(bool show)
    {
        if (showOnMap) minimapIcon.SetActive(show);
        else minimapIcon.SetActive(false);
    }

    /// <summary>
    /// Shows the line, then waits at least 5 seconds and until 5 timer seconds have passed since
    /// the last reveal, before counting the found points.
    /// </summary>
    IEnumerator CheckIfFullyFound(int _finderType)
    {
        checkIfFullyFound_running = true;
        finderType = _finderType;

        if (!line.enabled) line.enabled = true;

        yield return delay;
        while (controls.CTRL.timer < lastCheckTime + 5) yield return delay;

        // The count starts at 2 for the two endpoints, which are always found.
        int pointsFoundCount = 2;
        int pointsCount = pointsCountInLine - 1;
        for (int i = 1; i < pointsCount; i++) if (pointsFound[i]) pointsFoundCount++;
        yield return null;

        // Ten missing points are tolerated: with 50 points, 40 found interior points give 42, and
        // 42+10 >= 50, so the segment counts as found.
        if (pointsFoundCount + 10 >= pointsCountInLine)
        {
            if (!showOnMap)
            {
                // Finder type 2 gets no score or sound, and a different message that appears only
                // while fewer than two segments are found.
                if (finderType != 2) controls.CTRL.score_add += 400;

                minimapIcon.transform.position = points[pointsCountInLine / 2] + vectorUp * 35f;
                showOnMap = true;
                TrackRoughness.TR.SetSpeedLimits(pointStart, pointEnd, distToSetLimit, speedLimit);
                yield return null;
                if (finderType == 2)
                {
                    if (TrackRoughness.TR.CheckFoundTrackRoughnessCount() < 2) ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_grinding_found_dummy"]);
                }
                else ScreenMessages.SM.AddScreenMessage(LocalDictionary.dictionary["message_grinding_found"]);

                propBlock.SetColor(colorID, colorGrinded);
                rend.SetPropertyBlock(propBlock);
                if (finderType != 2) AudioManager.AM.Play_UI_Sound(AudioManager.AM.objective_complete);
                yield return null;
                // Points left unfound are filled in with zero noise, so grinding treats them as
                // already flat.
                if(pointsFoundCount != pointsCountInLine)
                {
                    for (int i = 1; i < pointsCount; i++)
                    {
                        if (!pointsFound[i])
                        {
                            pointsFound[i] = true;
                            pointsNoise[i] = 0;
                        }
                    }
                }
            }
            // Reached even when the segment was already on the map, in which case only the flag is
            // set.
            fullyFound = true;
        }
        else if (controls.CTRL.timer < lastCheckTime + 5)
        {
            StartCoroutine(CheckIfFullyFound(_finderType));
            yield break;
        }

        checkIfFullyFound_running = false;
    }

    public Vector3 GetPointPosition(int pointNum)
    {
        return points[pointNum];
    }

    /// <summary>
    /// Tint is set through a property block so that segments sharing a material can differ. The
    /// line and the icon start hidden until discovery.
    /// </summary>
    void Awake()
    {
        line = GetComponent<LineRenderer>();
        rend = GetComponent<Renderer>();
        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);
        colorID = Shader.PropertyToID("_TintColor");
        propBlock.SetColor(colorID, colorFound);
        rend.SetPropertyBlock(propBlock);
        line.enabled = false;
        minimapIcon = transform.Find("Minimap_Icon").gameObject;
        minimapIcon.SetActive(false);
    }
}
