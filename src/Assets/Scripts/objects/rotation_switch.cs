/*
 * Turns a rotating platform of track between fixed track ends and keeps the shared path graph in
 * PathAnalizer.PA in step with it. Start parses a colon-separated level resource of point indices,
 * records the platform points and their unrotated positions, and builds a sorted list of alignment
 * angles. Rotate_To_Next_Line_Start picks a neighbouring angle index and starts the
 * Rotate_To_Next_Line coroutine. Each frame that coroutine turns the transform, recomputes
 * platform point positions, carries riding trains along and relinks next/prev points through
 * check_and_set_connection. OnTriggerStay refills collidedObjs every physics step after
 * FixedUpdate clears it, and Update and the coroutine read it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class rotation_switch : MonoBehaviour {
    /// <summary>
    /// Single active instance. Start assigns it, and OnDestroy clears it only when it still refers
    /// to this component, so destroying an older instance cannot null out a newer one.
    /// </summary>
    [System.NonSerialized] public static rotation_switch RS;
    /// <summary>
    /// First index in the level resource. A point whose next_point equals it is treated as running
    /// in the +1 direction when Start fills rotation_switch_increment and end_points_increment.
    /// </summary>
    public int tupik_point_Main;
    public int tupik_point;
    /// <summary>
    /// Extra points that Start places 60 units from the centre, beyond platform ends 0 and 3. They
    /// are rotated with the platform and are linked to the ends whenever no end track lines up.
    /// </summary>
    public int rotation_tupik_point1;
    public int rotation_tupik_point2;
    /// <summary>
    /// Filled by PathAnalizer.PA.init_block_point_dummy in Start, and passed to every unaligned
    /// link that check_and_set_connection writes.
    /// </summary>
    public int tupik_semaphore;
    /// <summary>
    /// Four point indices read from fields 4 to 7 of the resource. Only entries 0 and 3 are linked
    /// to other track; all four are moved as the platform turns.
    /// </summary>
    public int[] rotation_switch_points;
    /// <summary>
    /// For each platform point, the neighbour on the side away from tupik_point_Main, taken from
    /// prev_point when the increment is 1 and from next_point otherwise.
    /// </summary>
    public int[] rotation_switch_targets;
    /// <summary>
    /// Either 1 or -1 per point. It decides whether a link is written into next_point (1) or
    /// prev_point (-1), and is the direction passed to set_semaphore_next_block_point.
    /// </summary>
    public int[] rotation_switch_increment;
    /// <summary>
    /// Fixed track ends around the platform, from field 8 of the resource onward. Their
    /// target_points entries hold the neighbour further out, and each end point gets its own
    /// increment in end_points_increment.
    /// </summary>
    public int[] end_points;
    public int[] end_points_increment;
    public int[] target_points;
    /// <summary>
    /// True only while the coroutine's turning loop runs. OnDisable also clears it.
    /// </summary>
    public bool is_rotating = false;

    /// <summary>
    /// Unrotated start positions. Every move rebuilds positions from these and the total angle
    /// rather than rotating the current ones, so rounding error does not pile up frame after frame.
    /// </summary>
    private Vector3[] rotation_switch_points_pos_save;
    private Vector3 rotation_tupik_point1_pos;
    private Vector3 rotation_tupik_point2_pos;
    private Quaternion start_rotation;

    /// <summary>
    /// Signed step size given to Rotate_To_Next_Line_Start. It sets the turning direction and
    /// speed, at 3 degrees per second per unit.
    /// </summary>
    public float rotation_increment;
    /// <summary>
    /// Total rotation applied to the path points since the start pose. The coroutine keeps it
    /// between -130 and 55 by shifting it by 180.
    /// </summary>
    public float angle = 0;
    /// <summary>
    /// Rotation taken modulo 180 and compared with entries of angles. C# % keeps the sign, so it
    /// can be negative.
    /// </summary>
    public float curAngle = 0;
    /// <summary>
    /// Saved and loaded with the game, so a rotation that was under way resumes through
    /// StartRotationAfterLoad or OnEnable.
    /// </summary>
    bool Rotate_To_Next_Line_running = false;
    /// <summary>
    /// Value returned by check_and_set_connection: the index of the last end point that lines up
    /// with a platform end, or -1 when none does. The coroutine compares the current and previous
    /// frame's values to detect alignment changes.
    /// </summary>
    public int cur_connection;
    public int last_connection = -1;

    /// <summary>
    /// curAngleIndex is the target entry in angles. lastAngleIndex is where the last finished turn
    /// ended. startAngleIndex is the entry for the start pose, used by restart.
    /// </summary>
    public int curAngleIndex = 0;
    public int lastAngleIndex = 0;
    public int startAngleIndex = 0;
    /// <summary>
    /// Distinct alignment angles (signed angle modulo 180), sorted ascending by Start.
    /// </summary>
    public List<float> angles;

    TrainCollisionMain collidedObjTemp;
    /// <summary>
    /// Lead wagons touching the trigger during the current physics step. currentObj counts the
    /// valid entries, and entries beyond the 15 slots are dropped.
    /// </summary>
    TrainCollisionMain[] collidedObjs = new TrainCollisionMain[15];
    int currentObj = 0;

    Color colorminimap = new Color(0.8f, 0, 0, 1f);
    MaterialPropertyBlock propBlock;
    Renderer rend;
    Transform minimapObj;
    /// <summary>
    /// Squared distance from the centre to platform end 0, so check_point_inside_switch can compare
    /// squared distances without a square root.
    /// </summary>
    float platformRadius;

    /// <summary>
    /// Squared-distance limit for treating an end point and a platform end as the same spot. 0.015
    /// allows about 0.12 units apart.
    /// </summary>
    float tresh = 0.015f;

    void OnDestroy() {
        if (RS == this) {
            RS = null;
        }
    }

    /// <summary>
    /// Needs Start to have run first, because it uses minimapObj, the saved positions and the tupik
    /// point positions that Start computes. It only restores state and links; resuming the
    /// coroutine is left to StartRotationAfterLoad.
    /// </summary>
    public void LoadData(ref GameData data) {
        curAngleIndex = data.RS_curAngleIndex;
        lastAngleIndex = data.RS_lastAngleIndex;
        angle = data.RS_angle;
        curAngle = data.RS_curAngle;
        last_connection = data.RS_last_connection;
        cur_connection = data.RS_cur_connection;
        rotation_increment = data.RS_rotation_increment;
        Rotate_To_Next_Line_running = data.RS_Rotate_To_Next_Line_running;

        // Rotate is relative, so the saved angle gives the right pose only when the transform is
        // still at its start rotation.
        transform.Rotate(Vector3.up, angle);

        minimapObj.rotation = transform.rotation;
        Vector3 move;
        // Each saved position is turned by the total angle about the vertical axis through the
        // centre, the same formula the coroutine uses, so loaded points match where a live
        // rotation would have left them.
        for (int i = 0; i < rotation_switch_points.Length; i++) {
            move = rotation_switch_points_pos_save[i] - transform.position;
            move = Quaternion.AngleAxis(angle, Vector3.up) * move;
            PathAnalizer.PA.points[rotation_switch_points[i]] = transform.position + move;
        }
        move = rotation_tupik_point1_pos - transform.position;
        move = Quaternion.AngleAxis(angle, Vector3.up) * move;
        PathAnalizer.PA.points[rotation_tupik_point1] = transform.position + move;
        move = rotation_tupik_point2_pos - transform.position;
        move = Quaternion.AngleAxis(angle, Vector3.up) * move;
        PathAnalizer.PA.points[rotation_tupik_point2] = transform.position + move;

        // Positions must be restored before this call, because matching end points to platform
        // ends is done by distance.
        check_and_set_connection();
    }

    /// <summary>
    /// Points curAngleIndex at the entry of angles nearest to curAngle, measured by
    /// real_angle_difference. On ties the earlier index wins because the test is strict. For
    /// example, with angles {-60, 0, 60} and curAngle 50, the differences are 70, 50 and 10, so
    /// index 2 is chosen.
    /// </summary>
    void SetRotationTargetAngle() {
        float mindif = float.MaxValue;
        float dif;
        for (int i = 0; i < angles.Count; i++) {
            dif = real_angle_difference(angles[i], curAngle);

            if (dif < mindif) {
                mindif = dif;
                curAngleIndex = i;
            }
        }
    }

    public void StartRotationAfterLoad() {
        // Unity cannot start a coroutine on an inactive GameObject; in that case OnEnable starts
        // it later from the saved flag.
        if (Rotate_To_Next_Line_running && gameObject.activeSelf) {
            StartCoroutine("Rotate_To_Next_Line");
        }
    }

    public void SaveData(ref GameData data) {
        data.RS_Rotate_To_Next_Line_running = Rotate_To_Next_Line_running;
        data.RS_curAngleIndex = curAngleIndex;
        data.RS_lastAngleIndex = lastAngleIndex;
        data.RS_angle = angle;
        data.RS_curAngle = curAngle;
        data.RS_last_connection = last_connection;
        data.RS_cur_connection = cur_connection;
        data.RS_rotation_increment = rotation_increment;
    }

    /// <summary>
    /// Rebuilds every link around the platform from the current point positions and returns the
    /// index of the last matching end point, or -1. First every platform end is linked to its own
    /// tupik point, and every end point to tupik_point, using tupik_semaphore. Then each end point
    /// lying within tresh of platform end 0 or 3 gets two links: the platform end points to
    /// target_points[i], and the end point points to that end's rotation_switch_targets entry. So a
    /// frame with no alignment leaves every end point leading to tupik_point.
    /// </summary>
    int check_and_set_connection() {
        int k = -1;
        if (rotation_switch_increment[0] == 1) {
            PathAnalizer.PA.next_point[rotation_switch_points[0]] = rotation_tupik_point1;
            PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, rotation_switch_points[0], tupik_semaphore, 1);
        } else {
            PathAnalizer.PA.prev_point[rotation_switch_points[0]] = rotation_tupik_point1;
            PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, rotation_switch_points[0], tupik_semaphore, -1);
        }
        if (rotation_switch_increment[3] == 1) {
            PathAnalizer.PA.next_point[rotation_switch_points[3]] = rotation_tupik_point2;
            PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, rotation_switch_points[3], tupik_semaphore, 1);
        } else {
            PathAnalizer.PA.prev_point[rotation_switch_points[3]] = rotation_tupik_point2;
            PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, rotation_switch_points[3], tupik_semaphore, -1);
        }

        // Each end point's link is reset on every call before the distance tests, so an end point
        // that stopped lining up no longer stays connected to the platform.
        for (int i = 0; i < end_points.Length; i++) {
            if (end_points_increment[i] == 1) {
                PathAnalizer.PA.next_point[end_points[i]] = tupik_point;
                PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, end_points[i], tupik_semaphore, 1);
            } else {
                PathAnalizer.PA.prev_point[end_points[i]] = tupik_point;
                PathAnalizer.PA.set_semaphore_next_block_point(tupik_point, end_points[i], tupik_semaphore, -1);
            }

            if (Vector3.SqrMagnitude(PathAnalizer.PA.points[end_points[i]] - PathAnalizer.PA.points[rotation_switch_points[0]]) < tresh) {

                if (rotation_switch_increment[0] == 1) {
                    PathAnalizer.PA.next_point[rotation_switch_points[0]] = target_points[i];
                    PathAnalizer.PA.set_semaphore_next_block_point(target_points[i], rotation_switch_points[0], end_points[i], 1);
                } else {
                    PathAnalizer.PA.prev_point[rotation_switch_points[0]] = target_points[i];
                    PathAnalizer.PA.set_semaphore_next_block_point(target_points[i], rotation_switch_points[0], end_points[i], -1);
                }

                if (end_points_increment[i] == 1) {
                    PathAnalizer.PA.next_point[end_points[i]] = rotation_switch_targets[0];
                    PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[0], end_points[i], rotation_switch_points[0], 1);
                } else {
                    PathAnalizer.PA.prev_point[end_points[i]] = rotation_switch_targets[0];
                    PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[0], end_points[i], rotation_switch_points[0], -1);
                }

                // When an earlier end point k already matched, its link is rewritten to the
                // rotation_switch_targets entry of the other platform end, as the next block does
                // the other way round.
                if (k != -1) {
                    if (end_points_increment[k] == 1) {
                        PathAnalizer.PA.next_point[end_points[k]] = rotation_switch_targets[3];
                        PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[3], end_points[k], rotation_switch_points[3], 1);
                    } else {
                        PathAnalizer.PA.prev_point[end_points[k]] = rotation_switch_targets[3];
                        PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[3], end_points[k], rotation_switch_points[3], -1);
                    }
                }

                // k ends as the last i that matched either end; this value becomes cur_connection.
                k = i;
            }

            if (Vector3.SqrMagnitude(PathAnalizer.PA.points[end_points[i]] - PathAnalizer.PA.points[rotation_switch_points[3]]) < tresh) {

                if (rotation_switch_increment[3] == 1) {
                    PathAnalizer.PA.next_point[rotation_switch_points[3]] = target_points[i];
                    PathAnalizer.PA.set_semaphore_next_block_point(target_points[i], rotation_switch_points[3], end_points[i], 1);
                } else {
                    PathAnalizer.PA.prev_point[rotation_switch_points[3]] = target_points[i];
                    PathAnalizer.PA.set_semaphore_next_block_point(target_points[i], rotation_switch_points[3], end_points[i], -1);
                }

                if (end_points_increment[i] == 1) {
                    PathAnalizer.PA.next_point[end_points[i]] = rotation_switch_targets[3];
                    PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[3], end_points[i], rotation_switch_points[3], 1);
                } else {
                    PathAnalizer.PA.prev_point[end_points[i]] = rotation_switch_targets[3];
                    PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[3], end_points[i], rotation_switch_points[3], -1);
                }

                if (k != -1) {
                    if (end_points_increment[k] == 1) {
                        PathAnalizer.PA.next_point[end_points[k]] = rotation_switch_targets[0];
                        PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[0], end_points[k], rotation_switch_points[0], 1);
                    } else {
                        PathAnalizer.PA.prev_point[end_points[k]] = rotation_switch_targets[0];
                        PathAnalizer.PA.set_semaphore_next_block_point(rotation_switch_targets[0], end_points[k], rotation_switch_points[0], -1);
                    }
                }

                k = i;
            }
        }

        return k;
    }


    /// <summary>
    /// Returns the platform to the start pose. It stops the coroutine, restores the angle state,
    /// restores the saved point positions, relinks and refreshes the semaphore line. Positions are
    /// restored before check_and_set_connection because that call matches by distance. collidedObjs
    /// is not touched here; FixedUpdate clears it.
    /// </summary>
    public void restart() {
        StopAllCoroutines();
        Rotate_To_Next_Line_running = false;

        curAngleIndex = startAngleIndex;
        lastAngleIndex = startAngleIndex;
        is_rotating = false;
        angle = 0;
        curAngle = 0;
        transform.rotation = start_rotation;

        minimapObj.rotation = transform.rotation;
        for (int i = 0; i < rotation_switch_points.Length; i++) {
            PathAnalizer.PA.points[rotation_switch_points[i]] = rotation_switch_points_pos_save[i];
        }
        PathAnalizer.PA.points[rotation_tupik_point1] = rotation_tupik_point1_pos;
        PathAnalizer.PA.points[rotation_tupik_point2] = rotation_tupik_point2_pos;

        last_connection = check_and_set_connection();
        cur_connection = last_connection;
        controls.CTRL.force_refresh_semaphore_line();
    }

    void Start() {
        // Both branches make this the current instance. An existing one has its rotation_switch
        // component destroyed first.
        if (RS != null) {
            Destroy(RS);
            RS = this;
        } else {
            RS = this;
        }

        // Tells controls that the level has a rotation switch.
        controls.CTRL.level_with_rotation_switch = true;

        Collider[] temp_colliders = GetComponentsInChildren<Collider>();
        // GetComponentsInChildren also returns this object's own collider, so the platform
        // collider ignores itself and every child collider.
        for (int i = 0; i < temp_colliders.Length; i++) {
            Physics.IgnoreCollision(GetComponent<Collider>(), temp_colliders[i]);
        }

        string[] temp;
        string level_name = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name;
        string string_to_parse = level_name + "_rotation_switch";
        // Only the first line of the TextAsset at terrain/<Level_name>_rotation_switch is used. It
        // holds colon-separated integers: tupik_point_Main, tupik_point, the two tupik points,
        // four platform points, then any number of end points. For example,
        // "a:b:c:d:p0:p1:p2:p3:e0:e1" gives two end points. Fewer than eight fields makes the
        // array size below negative and throws.
        MemoryStream stringAsStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Resources.Load<TextAsset>("terrain/" + string_to_parse).text));
        StreamReader sr = new StreamReader(stringAsStream);
        string StringToParse = sr.ReadLine();
        stringAsStream.Dispose();
        sr.Close();

        temp = StringToParse.Split(':');
        tupik_point_Main = int.Parse(temp[0]);
        int temp_block_b;
        PathAnalizer.PA.init_block_point_dummy(tupik_point_Main, 1, out tupik_semaphore, out temp_block_b);

        tupik_point = int.Parse(temp[1]);
        rotation_tupik_point1 = int.Parse(temp[2]);
        rotation_tupik_point2 = int.Parse(temp[3]);

        rotation_switch_points = new int[4];
        rotation_switch_targets = new int[4];
        rotation_switch_increment = new int[4];
        rotation_switch_points_pos_save = new Vector3[4];

        // A point whose next_point is tupik_point_Main runs in the +1 direction and takes its
        // outer neighbour from prev_point; otherwise the roles are swapped.
        for (int i = 0; i < rotation_switch_points.Length; i++) {
            rotation_switch_points[i] = int.Parse(temp[i + 4]);
            rotation_switch_points_pos_save[i] = PathAnalizer.PA.points[rotation_switch_points[i]];
            if (PathAnalizer.PA.next_point[rotation_switch_points[i]] == tupik_point_Main) {
                rotation_switch_increment[i] = 1;
                rotation_switch_targets[i] = PathAnalizer.PA.prev_point[rotation_switch_points[i]];
            } else {
                rotation_switch_increment[i] = -1;
                rotation_switch_targets[i] = PathAnalizer.PA.next_point[rotation_switch_points[i]];
            }
        }

        end_points = new int[temp.Length - 8];
        end_points_increment = new int[temp.Length - 8];
        target_points = new int[temp.Length - 8];

        // Reference direction along the platform at its start pose, from end 3 towards end 0.
        Vector3 vectorToCompareWith = Vector3.Normalize(PathAnalizer.PA.points[rotation_switch_points[0]] - PathAnalizer.PA.points[rotation_switch_points[3]]);
        for (int i = 0; i < end_points.Length; i++) {
            end_points[i] = int.Parse(temp[i + 8]);
            Vector3 currentVector;
            if (PathAnalizer.PA.next_point[end_points[i]] == tupik_point_Main) {
                end_points_increment[i] = 1;
                target_points[i] = PathAnalizer.PA.prev_point[end_points[i]];
                // The direction from the end point to the point two links out, measured about the
                // vertical axis from the platform direction, gives the angle the platform must
                // turn to line up with that track.
                currentVector = Vector3.Normalize(PathAnalizer.PA.points[PathAnalizer.PA.prev_point[target_points[i]]] - PathAnalizer.PA.points[end_points[i]]);
            } else {
                end_points_increment[i] = -1;
                target_points[i] = PathAnalizer.PA.next_point[end_points[i]];
                currentVector = Vector3.Normalize(PathAnalizer.PA.points[PathAnalizer.PA.next_point[target_points[i]]] - PathAnalizer.PA.points[end_points[i]]);
            }
            float angle = Vector3.SignedAngle(vectorToCompareWith, currentVector, Vector3.up);

            // Taking % 180 folds a direction and its reverse together for positive angles.
            // Contains compares exact float values, so only identical results collapse into one
            // entry.
            if (angles.Contains(angle % 180) == false) {
                angles.Add(angle % 180);
            }
        }
        angles.Sort();

        // The start pose lines up with any end whose angle came out exactly 0. IndexOf returns -1
        // when there is no such entry.
        curAngleIndex = angles.IndexOf(0);
        lastAngleIndex = curAngleIndex;
        startAngleIndex = curAngleIndex;

        // The point is placed 60 units out along the line from the centre through platform end 0,
        // and linked back to that end through the field opposite to the end's own increment.
        rotation_tupik_point1_pos = Vector3.Normalize(PathAnalizer.PA.points[rotation_switch_points[0]] - transform.position) * 60f + transform.position;
        PathAnalizer.PA.points[rotation_tupik_point1] = rotation_tupik_point1_pos;

        if (rotation_switch_increment[0] == 1) {
            PathAnalizer.PA.prev_point[rotation_tupik_point1] = rotation_switch_points[0];
        } else {
            PathAnalizer.PA.next_point[rotation_tupik_point1] = rotation_switch_points[0];
        }

        rotation_tupik_point2_pos = Vector3.Normalize(PathAnalizer.PA.points[rotation_switch_points[3]] - transform.position) * 60f + transform.position;
        PathAnalizer.PA.points[rotation_tupik_point2] = rotation_tupik_point2_pos;
        if (rotation_switch_increment[3] == 1) {
            PathAnalizer.PA.prev_point[rotation_tupik_point2] = rotation_switch_points[3];
        } else {
            PathAnalizer.PA.next_point[rotation_tupik_point2] = rotation_switch_points[3];
        }

        // tupik_point sits at the platform centre, and every unaligned end point leads there.
        PathAnalizer.PA.points[tupik_point] = transform.position;

        // Uses end 0 as the platform radius for check_point_inside_switch.
        platformRadius = Vector3.SqrMagnitude(transform.position - PathAnalizer.PA.points[rotation_switch_points[0]]);

        last_connection = check_and_set_connection();
        cur_connection = last_connection;

        // Saved before any rotation is applied, so restart and LoadData can measure from it.
        start_rotation = transform.rotation;

        controls.CTRL.force_refresh_semaphore_line();

        rend = transform.Find("depo_v2_Quad_minimap").GetComponent<Renderer>();

        propBlock = new MaterialPropertyBlock();
        // A MaterialPropertyBlock colours the minimap quad without changing its shared material.
        rend.GetPropertyBlock(propBlock);

        propBlock.SetColor("_Color", colorminimap);

        transform.Find("depo_v2_Quad_minimap").GetComponent<Renderer>().SetPropertyBlock(propBlock);

        minimapObj = transform.Find("depo_v2_Quad_minimap").GetComponent<Transform>();
        // Unparented so it stays put in the world. Its rotation is then copied by hand in
        // LoadData, restart and the coroutine.
        minimapObj.SetParent(null);
    }

    /// <summary>
    /// Treats every index from the smaller to the larger of the two platform end indices as on the
    /// platform, so the platform points need consecutive numbers. For example, with ends 123 and
    /// 120, indices 120 to 123 return true.
    /// </summary>
    public bool check_point_on_switch(int point_to_check) {
        int l = rotation_switch_points[0];
        int r = rotation_switch_points[3];
        if (l > r) {
            r = rotation_switch_points[0];
            l = rotation_switch_points[3];
        }
        if (point_to_check >= l && point_to_check <= r) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares squared distances in 3D against platformRadius, so a position counts as inside at
    /// up to the distance of platform end 0 from the centre.
    /// </summary>
    public bool check_point_inside_switch(Vector3 pos_to_check) {
        if (Vector3.SqrMagnitude(pos_to_check - transform.position) <= platformRadius) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Angle between two lines with direction ignored, from 0 to 90. For example, 170 and 10 give
    /// 160, which becomes 20; -80 and 80 give |-160| = 160, which also becomes 20.
    /// </summary>
    float real_angle_difference(float angle1, float angle2) {
        float diff1 = Mathf.Abs((angle1 - angle2) % 180);

        if (diff1 > 90) {
            return 180 - diff1;
        } else {
            return diff1;
        }
    }

    /// <summary>
    /// Moves the target index one step by the integer part of increment, but only if it stays
    /// within one step of lastAngleIndex. The check runs before wrapping, so -1 and Count pass and
    /// then wrap to the other end. For example, with 4 angles and last 1, a first +1 gives 2, and a
    /// second +1 gives 3 and is undone because |1 - 3| = 2. A running coroutine reads curAngleIndex
    /// and rotation_increment each frame, so it follows the new target without a restart.
    /// </summary>
    public void Rotate_To_Next_Line_Start(float increment) {
        curAngleIndex += (int)increment;
        if (Mathf.Abs(lastAngleIndex - curAngleIndex) > 1 && Mathf.Abs(lastAngleIndex - curAngleIndex) < angles.Count) {
            curAngleIndex -= (int)increment;
            return;
        }

        if (curAngleIndex < 0) {
            curAngleIndex = angles.Count - 1;
        }
        if (curAngleIndex > angles.Count - 1) {
            curAngleIndex = 0;
        }

        // A request that reverses back onto lastAngleIndex moves lastAngleIndex the other way,
        // keeping the two one step apart. For example, with last 1 and target 2, a -1 request
        // makes the target 1 and last 2.
        if (lastAngleIndex - curAngleIndex == 0) {
            lastAngleIndex -= (int)increment;

            if (lastAngleIndex < 0) {
                lastAngleIndex = angles.Count - 1;
            }
            if (lastAngleIndex > angles.Count - 1) {
                lastAngleIndex = 0;
            }
        }

        rotation_increment = increment;

        if (Rotate_To_Next_Line_running == false) {
            StartCoroutine("Rotate_To_Next_Line");
        }
    }

    /// <summary>
    /// Unity stops the object's coroutines when it is disabled. Rotate_To_Next_Line_running stays
    /// set, so OnEnable restarts the coroutine from its beginning.
    /// </summary>
    void OnDisable() {
        is_rotating = false;
    }

    void OnEnable() {
        if (Rotate_To_Next_Line_running) {
            StartCoroutine("Rotate_To_Next_Line");
        }
    }

    /// <summary>
    /// Runs in three phases. Before turning, it retargets trains near a platform end. The loop then
    /// turns until the step falls below 0.0033 degrees. After turning, it moves trains off the
    /// tupik points, and then it reinitialises the main train over two frames. collision_type 0, 1
    /// and 2 select the mtcur, ftcur or dt train object of each lead wagon, with the same logic for
    /// each.
    /// </summary>
    IEnumerator Rotate_To_Next_Line() {
        Rotate_To_Next_Line_running = true;

        //=========================================before turn===============================================
        for (int i = 0; i < currentObj; i++) {
            // A train not yet on the platform but within 1.5 times first_axis of the end it is
            // heading for is sent to that end's tupik point, so it heads there while the platform
            // turns. For example, with first_axis 4 the limit is 6 units. Increment 1 checks end
            // 0; other values check end 3.
            if (collidedObjs[i].collision_type == 0 && check_point_on_switch(collidedObjs[i].mtcur.cur) == false) {
                if (collidedObjs[i].mtcur.increment == 1) {
                    if (Vector3.Distance(collidedObjs[i].mtcur.pos, PathAnalizer.PA.points[rotation_switch_points[0]]) <= collidedObjs[i].first_axis * 1.5f) {
                        collidedObjs[i].mtcur.cur = rotation_tupik_point1;
                        collidedObjs[i].mtcur.reinit_passed_points();
                    }
                } else {
                    if (Vector3.Distance(collidedObjs[i].mtcur.pos, PathAnalizer.PA.points[rotation_switch_points[3]]) <= collidedObjs[i].first_axis * 1.5f) {
                        collidedObjs[i].mtcur.cur = rotation_tupik_point2;
                        collidedObjs[i].mtcur.reinit_passed_points();
                    }
                }
            }

            if (collidedObjs[i].collision_type == 1) {
                collidedObjs[i].ftcur.need_to_recalculate_pos = true;
                if (check_point_on_switch(collidedObjs[i].ftcur.cur) == false) {
                    if (collidedObjs[i].ftcur.increment == 1) {
                        if (Vector3.Distance(collidedObjs[i].ftcur.pos, PathAnalizer.PA.points[rotation_switch_points[0]]) <= collidedObjs[i].first_axis * 1.5f) {
                            collidedObjs[i].ftcur.cur = rotation_tupik_point1;
                            collidedObjs[i].ftcur.reinit_passed_points();
                        }
                    } else {
                        if (Vector3.Distance(collidedObjs[i].ftcur.pos, PathAnalizer.PA.points[rotation_switch_points[3]]) <= collidedObjs[i].first_axis * 1.5f) {
                            collidedObjs[i].ftcur.cur = rotation_tupik_point2;
                            collidedObjs[i].ftcur.reinit_passed_points();
                        }
                    }
                }
            }

            if (collidedObjs[i].collision_type == 2 && check_point_on_switch(collidedObjs[i].dt.cur) == false) {
                if (collidedObjs[i].dt.increment == 1) {
                    if (Vector3.Distance(collidedObjs[i].dt.pos, PathAnalizer.PA.points[rotation_switch_points[0]]) <= collidedObjs[i].first_axis * 1.5f) {
                        collidedObjs[i].dt.cur = rotation_tupik_point1;
                        collidedObjs[i].dt.reinit_passed_points();
                    }
                } else {
                    if (Vector3.Distance(collidedObjs[i].dt.pos, PathAnalizer.PA.points[rotation_switch_points[3]]) <= collidedObjs[i].first_axis * 1.5f) {
                        collidedObjs[i].dt.cur = rotation_tupik_point2;
                        collidedObjs[i].dt.reinit_passed_points();
                    }
                }
            }
        }

        // Waits one frame so the retargeted trains update before the platform starts moving.
        yield return null;

        bool crashed = false;

        // Sentinel so the loop condition holds on the first pass.
        float deltaRotation = 123456;
        is_rotating = true;

        AudioManager.AM.Play_Positional_Sound_Parented_by_Type(AudioManager.AM.rotation_switch_engine, gameObject, 300, 0.75f);
        // The step is clamped to the remaining difference, so it shrinks to 0 when aligned and the
        // loop ends. For example, with deltaTime 0.02 and increment 1 the step is 0.06 degrees;
        // with 0.03 degrees left it is cut to 0.03, and the next frame's step of 0 stops the loop.
        while (Mathf.Abs(deltaRotation) > 0.0033f) {
            crashed = false;

            deltaRotation = Time.deltaTime * rotation_increment * 3f;
            float difference = real_angle_difference(angles[curAngleIndex], curAngle);
            if (Mathf.Abs(deltaRotation) > Mathf.Abs(difference)) {
                deltaRotation = Mathf.Sign(deltaRotation) * difference;
            }

            curAngle += deltaRotation;
            curAngle %= 180;

            angle += deltaRotation;
            // Shifting angle by 180 makes the saved positions land half a turn away, so the
            // platform ends take each other's places. The crashed flag then makes every rider swap
            // tupik points, mirror its platform index and reverse its increment to stay where it
            // physically is.
            if (angle > 55) {
                angle -= 180;
                crashed = true;
            }

            if (angle < -130) {
                angle += 180;
                crashed = true;
            }

            // The transform turns by the continuous step, while the path points use the wrapped
            // angle.
            transform.Rotate(Vector3.up, deltaRotation);

            minimapObj.rotation = transform.rotation;
            Vector3 move;
            for (int i = 0; i < rotation_switch_points.Length; i++) {
                move = rotation_switch_points_pos_save[i] - transform.position;
                move = Quaternion.AngleAxis(angle, Vector3.up) * move;
                PathAnalizer.PA.points[rotation_switch_points[i]] = transform.position + move;
            }
            move = rotation_tupik_point1_pos - transform.position;
            move = Quaternion.AngleAxis(angle, Vector3.up) * move;
            PathAnalizer.PA.points[rotation_tupik_point1] = transform.position + move;
            move = rotation_tupik_point2_pos - transform.position;
            move = Quaternion.AngleAxis(angle, Vector3.up) * move;
            PathAnalizer.PA.points[rotation_tupik_point2] = transform.position + move;

            // A train whose last passed point is on the platform has its position turned by this
            // frame's step about the centre. This is incremental, unlike the points, which are
            // rebuilt from their saved positions.
            for (int k = 0; k < currentObj; k++) {
                if (collidedObjs[k].collision_type == 0 && check_point_on_switch(collidedObjs[k].mtcur.points_passed[collidedObjs[k].mtcur.points_passed_cur])) {
                    move = collidedObjs[k].mtcur.pos - transform.position;
                    move = Quaternion.AngleAxis(deltaRotation, Vector3.up) * move;
                    collidedObjs[k].mtcur.pos = transform.position + move;
                    collidedObjs[k].mtcur.posXd = collidedObjs[k].mtcur.pos.x;
                    collidedObjs[k].mtcur.posYd = collidedObjs[k].mtcur.pos.y;
                    collidedObjs[k].mtcur.posZd = collidedObjs[k].mtcur.pos.z;

                    if (crashed) {
                        if (rotation_tupik_point1 == collidedObjs[k].mtcur.cur) {
                            collidedObjs[k].mtcur.cur = rotation_tupik_point2;
                        } else if (rotation_tupik_point2 == collidedObjs[k].mtcur.cur) {
                            collidedObjs[k].mtcur.cur = rotation_tupik_point1;
                        }
                        for (int i = 0; i < rotation_switch_points.Length; i++) {
                            if (rotation_switch_points[i] == collidedObjs[k].mtcur.cur) {
                                // Mirrors the index across the four platform points (0 with 3, 1
                                // with 2) to match the half-turn shift of the positions.
                                collidedObjs[k].mtcur.cur = rotation_switch_points[rotation_switch_points.Length - i - 1];
                                break;
                            }
                        }
                        collidedObjs[k].mtcur.increment = -collidedObjs[k].mtcur.increment;
                        collidedObjs[k].mtcur.reinit_passed_points();
                        collidedObjs[k].mtcur.reinit_block_points();
                    }

                    // Passes platform end 3 when increment is 1 and end 0 otherwise.
                    if (collidedObjs[k].mtcur.increment == 1) {
                        collidedObjs[k].mtcur.simple_set_block_point(rotation_switch_points[3]);
                    } else {
                        collidedObjs[k].mtcur.simple_set_block_point(rotation_switch_points[0]);
                    }

                    controls.CTRL.force_refresh_semaphore_line_position();

                    // Walks neighbouring wagon pairs. Where one is inside the platform radius and
                    // the other is not, and their direction vectors differ by a squared length
                    // above 0.5 (about 41 degrees for unit vectors), both wagons crash.
                    bool wagon_inside_prev = check_point_inside_switch(collidedObjs[k].mtcur.wagon_pos[0]);
                    for (int i = 1; i < collidedObjs[k].mtcur.Real_wagon_count; i++) {
                        bool wagon_inside = check_point_inside_switch(collidedObjs[k].mtcur.wagon_pos[i]);
                        if (wagon_inside != wagon_inside_prev && Vector3.SqrMagnitude(collidedObjs[k].mtcur.wagon_dir[i - 1] - collidedObjs[k].mtcur.wagon_dir[i]) > 0.5f) {
                            collidedObjs[k].mtcur.crash_wagon(i);
                            collidedObjs[k].mtcur.crash_wagon(i - 1);
                        }
                        wagon_inside_prev = wagon_inside;
                    }
                }

                // Type 1 sets need_to_recalculate_pos every frame. Unlike type 0, it runs the
                // wagon pair check whether or not the train is on the platform, and on a half-turn
                // it does not call reinit_block_points.
                if (collidedObjs[k].collision_type == 1) {
                    collidedObjs[k].ftcur.need_to_recalculate_pos = true;

                    if (check_point_on_switch(collidedObjs[k].ftcur.points_passed[collidedObjs[k].ftcur.points_passed_cur])) {
                        move = collidedObjs[k].ftcur.pos - transform.position;
                        move = Quaternion.AngleAxis(deltaRotation, Vector3.up) * move;
                        collidedObjs[k].ftcur.pos = transform.position + move;

                        if (crashed) {
                            if (rotation_tupik_point1 == collidedObjs[k].ftcur.cur) {
                                collidedObjs[k].ftcur.cur = rotation_tupik_point2;
                            } else if (rotation_tupik_point2 == collidedObjs[k].ftcur.cur) {
                                collidedObjs[k].ftcur.cur = rotation_tupik_point1;
                            }
                            for (int i = 0; i < rotation_switch_points.Length; i++) {
                                if (rotation_switch_points[i] == collidedObjs[k].ftcur.cur) {
                                    collidedObjs[k].ftcur.cur = rotation_switch_points[rotation_switch_points.Length - i - 1];
                                    break;
                                }
                            }
                            collidedObjs[k].ftcur.increment = -collidedObjs[k].ftcur.increment;
                            collidedObjs[k].ftcur.reinit_passed_points();
                        }
                    }

                    bool wagon_inside_prev = check_point_inside_switch(collidedObjs[k].ftcur.wagon_pos[0]);
                    for (int i = 1; i < collidedObjs[k].ftcur.Real_wagon_count; i++) {
                        bool wagon_inside = check_point_inside_switch(collidedObjs[k].ftcur.wagon_pos[i]);
                        if (wagon_inside != wagon_inside_prev && Vector3.SqrMagnitude(collidedObjs[k].ftcur.wagon_dir[i - 1] - collidedObjs[k].ftcur.wagon_dir[i]) > 0.5f) {
                            collidedObjs[k].ftcur.crash_wagon(i);
                            collidedObjs[k].ftcur.crash_wagon(i - 1);
                        }
                        wagon_inside_prev = wagon_inside;
                    }
                }

                if (collidedObjs[k].collision_type == 2) {
                    if (check_point_on_switch(collidedObjs[k].dt.points_passed[collidedObjs[k].dt.points_passed_cur])) {
                        move = collidedObjs[k].dt.pos - transform.position;
                        move = Quaternion.AngleAxis(deltaRotation, Vector3.up) * move;
                        collidedObjs[k].dt.pos = transform.position + move;

                        if (crashed) {
                            if (rotation_tupik_point1 == collidedObjs[k].dt.cur) {
                                collidedObjs[k].dt.cur = rotation_tupik_point2;
                            } else if (rotation_tupik_point2 == collidedObjs[k].dt.cur) {
                                collidedObjs[k].dt.cur = rotation_tupik_point1;
                            }
                            for (int i = 0; i < rotation_switch_points.Length; i++) {
                                if (rotation_switch_points[i] == collidedObjs[k].dt.cur) {
                                    collidedObjs[k].dt.cur = rotation_switch_points[rotation_switch_points.Length - i - 1];
                                    break;
                                }
                            }
                            collidedObjs[k].dt.increment = -collidedObjs[k].dt.increment;
                            collidedObjs[k].dt.reinit_passed_points();
                            collidedObjs[k].dt.reinit_block_points();
                        }
                    }

                    bool wagon_inside_prev = check_point_inside_switch(collidedObjs[k].dt.wagon_pos[0]);
                    for (int i = 1; i < collidedObjs[k].dt.Real_wagon_count; i++) {
                        bool wagon_inside = check_point_inside_switch(collidedObjs[k].dt.wagon_pos[i]);
                        if (wagon_inside != wagon_inside_prev && Vector3.SqrMagnitude(collidedObjs[k].dt.wagon_dir[i - 1] - collidedObjs[k].dt.wagon_dir[i]) > 0.5f) {
                            collidedObjs[k].dt.crash_wagon(i);
                            collidedObjs[k].dt.crash_wagon(i - 1);
                        }
                        wagon_inside_prev = wagon_inside;
                    }
                }
            }

            // Links are rebuilt every frame, so a track end is joined as soon as a platform end
            // passes within tresh of it, and unjoined when it leaves.
            cur_connection = check_and_set_connection();

            if (cur_connection != last_connection) {
                // When an alignment is reached with more than 3 degrees still left to the target,
                // the target becomes the nearest alignment angle, which stops the turn there.
                if (last_connection == -1 && difference > 3f) {
                    SetRotationTargetAngle();
                }

                // The main train is reinitialised only when it has not crashed and its last passed
                // point is on the platform. Passed points are reset too when its last wagon is
                // inside the radius.
                if (ObjectsGenerator.OG.maintrain.train_collided == false && check_point_on_switch(ObjectsGenerator.OG.maintrain.points_passed[ObjectsGenerator.OG.maintrain.points_passed_cur])) {
                    ObjectsGenerator.OG.maintrain.reinit_block_points();
                    if (check_point_inside_switch(ObjectsGenerator.OG.maintrain.wagon_pos_2[ObjectsGenerator.OG.maintrain.Real_wagon_count - 1])) {
                        ObjectsGenerator.OG.maintrain.reinit_passed_points();

                    }
                }
                controls.CTRL.force_refresh_semaphore_line();
            }

            // With a near-zero deltaTime, such as while paused, the step would be 0 and end the
            // loop early, so the sentinel is restored.
            if (Time.deltaTime < 0.00001f) {
                deltaRotation = 123456;
            }

            yield return null;
            // Recorded after the yield, so the next comparison is against the previous frame's
            // connection.
            last_connection = cur_connection;
        }

        is_rotating = false;

        //========================after turn=============================
        for (int i = 0; i < currentObj; i++) {
            if (collidedObjs[i].collision_type == 0) {
                bool updated = false;
                // A train left on tupik point 1 is moved two links past end 0 if that end is now
                // joined to track; otherwise it stays. Either way its passed points are reset.
                if (rotation_tupik_point1 == collidedObjs[i].mtcur.cur) {
                    if (rotation_switch_increment[0] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].mtcur.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[0]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].mtcur.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[0]]];
                        }
                    }
                    collidedObjs[i].mtcur.reinit_passed_points();
                    updated = true;
                }
                if (rotation_tupik_point2 == collidedObjs[i].mtcur.cur) {
                    if (rotation_switch_increment[3] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].mtcur.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[3]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].mtcur.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[3]]];
                        }
                    }
                    collidedObjs[i].mtcur.reinit_passed_points();
                    updated = true;
                }

                // A train on the centre point takes the next point after its last passed point in
                // its own direction.
                if (tupik_point == collidedObjs[i].mtcur.cur) {
                    collidedObjs[i].mtcur.cur = PathAnalizer.PA.get_next_point(collidedObjs[i].mtcur.points_passed[collidedObjs[i].mtcur.points_passed_cur], collidedObjs[i].mtcur.increment);
                }

                // Trains that were not handled above but sit on the platform get their passed
                // points reset for the new geometry.
                if (updated == false && check_point_on_switch(collidedObjs[i].mtcur.points_passed[collidedObjs[i].mtcur.points_passed_cur])) {
                    collidedObjs[i].mtcur.reinit_passed_points();
                }
            }

            if (collidedObjs[i].collision_type == 1) {
                collidedObjs[i].ftcur.need_to_recalculate_pos = true;
                bool updated = false;
                if (rotation_tupik_point1 == collidedObjs[i].ftcur.cur) {
                    if (rotation_switch_increment[0] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].ftcur.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[0]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].ftcur.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[0]]];
                        }
                    }
                    collidedObjs[i].ftcur.reinit_passed_points();
                    updated = true;
                }
                if (rotation_tupik_point2 == collidedObjs[i].ftcur.cur) {
                    if (rotation_switch_increment[3] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].ftcur.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[3]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].ftcur.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[3]]];
                        }
                    }
                    collidedObjs[i].ftcur.reinit_passed_points();
                    updated = true;
                }

                if (tupik_point == collidedObjs[i].ftcur.cur) {
                    collidedObjs[i].ftcur.cur = PathAnalizer.PA.get_next_point(collidedObjs[i].ftcur.points_passed[collidedObjs[i].ftcur.points_passed_cur], collidedObjs[i].ftcur.increment);
                }

                if (updated == false && check_point_on_switch(collidedObjs[i].ftcur.points_passed[collidedObjs[i].ftcur.points_passed_cur])) {
                    collidedObjs[i].ftcur.reinit_passed_points();
                }
            }

            if (collidedObjs[i].collision_type == 2) {
                bool updated = false;
                if (rotation_tupik_point1 == collidedObjs[i].dt.cur) {
                    if (rotation_switch_increment[0] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].dt.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[0]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[0]] != rotation_tupik_point1) {
                            collidedObjs[i].dt.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[0]]];
                        }
                    }
                    collidedObjs[i].dt.reinit_passed_points();
                    updated = true;
                }
                if (rotation_tupik_point2 == collidedObjs[i].dt.cur) {
                    if (rotation_switch_increment[3] == 1) {
                        if (PathAnalizer.PA.next_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].dt.cur = PathAnalizer.PA.next_point[PathAnalizer.PA.next_point[rotation_switch_points[3]]];
                        }
                    } else {
                        if (PathAnalizer.PA.prev_point[rotation_switch_points[3]] != rotation_tupik_point2) {
                            collidedObjs[i].dt.cur = PathAnalizer.PA.prev_point[PathAnalizer.PA.prev_point[rotation_switch_points[3]]];
                        }
                    }
                    collidedObjs[i].dt.reinit_passed_points();
                    updated = true;
                }

                if (tupik_point == collidedObjs[i].dt.cur) {
                    collidedObjs[i].dt.cur = PathAnalizer.PA.get_next_point(collidedObjs[i].dt.points_passed[collidedObjs[i].dt.points_passed_cur], collidedObjs[i].dt.increment);
                }

                if (updated == false && check_point_on_switch(collidedObjs[i].dt.points_passed[collidedObjs[i].dt.points_passed_cur])) {
                    collidedObjs[i].dt.reinit_passed_points();
                }
            }
        }

        AudioManager.AM.Play_Positional_Sound(AudioManager.AM.rotation_switch_stop, transform.position, 300, 0.5f);

        // The main train's block points are reset now, and its switch state is rebuilt through
        // find_switch_init one frame later, after the links above are in place.
        if (ObjectsGenerator.OG.maintrain.train_collided == false) {
            ObjectsGenerator.OG.maintrain.reinit_block_points();
        }

        yield return null;

        if(ObjectsGenerator.OG.maintrain.train_collided == false) {
            PathAnalizer.PA.find_switch_init(ObjectsGenerator.OG.maintrain.cur, ObjectsGenerator.OG.maintrain.increment, ObjectsGenerator.OG.maintrain.train_id, ObjectsGenerator.OG.maintrain.pos);
        }

        // Only now does lastAngleIndex catch up with the target, so a further request in
        // Rotate_To_Next_Line_Start is measured from here.
        lastAngleIndex = curAngleIndex;
        Rotate_To_Next_Line_running = false;
    }

    /// <summary>
    /// Called per staying collider per physics step. Only objects tagged wagon are handled, and
    /// only while there are free slots. A wagon whose train has already collided makes that train
    /// call crash_smaller_part with the wagon's index. Otherwise only the train's first wagon is
    /// stored, so each train is tracked through its lead wagon. Duplicates are not checked.
    /// </summary>
    void OnTriggerStay(Collider other) {
        if (other.gameObject.CompareTag("wagon") && currentObj < collidedObjs.Length) {
            collidedObjTemp = other.gameObject.GetComponent<TrainCollisionMain>();

            if (collidedObjTemp.collision_type == 0) {
                if (collidedObjTemp.mtcur.train_collided) {
                    collidedObjTemp.mtcur.crash_smaller_part(collidedObjTemp.index);
                } else if (collidedObjTemp.mtcur.wagon_tc[0] == collidedObjTemp) {
                    collidedObjs[currentObj] = collidedObjTemp;
                    currentObj++;
                }

            }

            if (collidedObjTemp.collision_type == 1) {
                if (collidedObjTemp.ftcur.train_collided) {
                    collidedObjTemp.ftcur.crash_smaller_part(collidedObjTemp.index);
                } else if (collidedObjTemp.ftcur.wagon_tc[0] == collidedObjTemp) {
                    collidedObjs[currentObj] = collidedObjTemp;
                    currentObj++;
                }
            }

            if (collidedObjTemp.collision_type == 2) {
                if (collidedObjTemp.dt.train_collided) {
                    collidedObjTemp.dt.crash_smaller_part(collidedObjTemp.index);
                } else if (collidedObjTemp.dt.wagon_tc[0] == collidedObjTemp) {
                    collidedObjs[currentObj] = collidedObjTemp;
                    currentObj++;
                }
            }
        }
    }


    /// <summary>
    /// A train whose current target is a tupik point or the centre point crashes its first wagon
    /// once it is more than first_axis away from its last passed point. For example, with
    /// first_axis 5 this happens beyond 5 units.
    /// </summary>
    void Update() {
        for (int i = 0; i < currentObj; i++) {
            if (collidedObjs[i].collision_type == 0) {
                if ((collidedObjs[i].mtcur.cur == rotation_tupik_point1 || collidedObjs[i].mtcur.cur == rotation_tupik_point2 || collidedObjs[i].mtcur.cur == tupik_point) &&
                     Vector3.Distance(collidedObjs[i].mtcur.pos, PathAnalizer.PA.points[collidedObjs[i].mtcur.points_passed[collidedObjs[i].mtcur.points_passed_cur]]) > collidedObjs[i].first_axis) {
                    collidedObjs[i].mtcur.crash_wagon(0);
                }
            }

            if (collidedObjs[i].collision_type == 1) {
                if ((collidedObjs[i].ftcur.cur == rotation_tupik_point1 || collidedObjs[i].ftcur.cur == rotation_tupik_point2 || collidedObjs[i].ftcur.cur == tupik_point) &&
                     Vector3.Distance(collidedObjs[i].ftcur.pos, PathAnalizer.PA.points[collidedObjs[i].ftcur.points_passed[collidedObjs[i].ftcur.points_passed_cur]]) > collidedObjs[i].first_axis) {
                    collidedObjs[i].ftcur.crash_wagon(0);
                }
            }

            if (collidedObjs[i].collision_type == 2) {
                if ((collidedObjs[i].dt.cur == rotation_tupik_point1 || collidedObjs[i].dt.cur == rotation_tupik_point2 || collidedObjs[i].dt.cur == tupik_point) &&
                     Vector3.Distance(collidedObjs[i].dt.pos, PathAnalizer.PA.points[collidedObjs[i].dt.points_passed[collidedObjs[i].dt.points_passed_cur]]) > collidedObjs[i].first_axis) {
                    collidedObjs[i].dt.crash_wagon(0);
                }
            }
        }
    }

    /// <summary>
    /// FixedUpdate runs before the physics step's trigger callbacks, so clearing the count here
    /// leaves collidedObjs holding only this step's contacts. Old entries stay in the array but are
    /// ignored.
    /// </summary>
    void FixedUpdate() {
        currentObj = 0;
    }
}
