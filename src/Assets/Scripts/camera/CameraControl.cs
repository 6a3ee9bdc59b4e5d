/*
 * Drives the main camera around a moving train in one of three modes: an orbiting chase view, a
 * low trailing view and a top-down view. set_camera picks the mode by swapping the Camera_Update
 * and SetCamParams delegates, and FixedUpdate then runs the chosen update on every physics step.
 * Each update aims at a point on the train chosen by camerapointcur. Once the train has collided,
 * the update switches to wagon poses copied into three helper transforms, so the camera stops
 * chasing wagons that are still moving. Coroutines raise smoothtime back up after each jump. Awake
 * must create the helper transforms before LoadData writes into them, and Start must call
 * set_camera before FixedUpdate runs, because both delegates are null until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements IDataPersistence through LoadData and SaveData, which copy the collision snapshot to
/// and from a GameData passed by reference.
/// </summary>
public class CameraControl : MonoBehaviour, IDataPersistence
{
    public MainTrain train;
    /// <summary>
    /// A local offset along the train that moves both the camera and its look point. In mode 0 only
    /// z is set, and it grows backwards as the train speeds up.
    /// </summary>
    public Vector3 shiftPos = Vector3.zero;
    /// <summary>
    /// The orbit offset around the target point: x = radius·cos(alpha), z = radius·sin(alpha), y =
    /// height.
    /// </summary>
    public Vector3 defPos;
    /// <summary>
    /// The offset used at standstill. defPosDynamic is added on top, scaled by speed_mult·0.5, so
    /// the camera pulls further out as speed rises.
    /// </summary>
    private Vector3 defPosStatic;
    private Vector3 defPosDynamic;
    /// <summary>
    /// SmoothDamp state for the camera position. It must survive between steps, or the damping
    /// restarts every frame.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// SmoothDamp state for the look target, kept apart from the position state so the two can
    /// settle at their own pace.
    /// </summary>
    private Vector3 velocity2 = Vector3.zero;

    float height = 0f;
    float radius = 0f;
    float zoom;
    /// <summary>
    /// Each mode stores the last applied value here, so an offset call adds to it instead of
    /// starting from zero. Modes 2 and 3 start their field of view at 33 and 40.
    /// </summary>
    float last_height_value;
    float last_zoom_value;
    float last_zoom_value_2 = 33f;
    float last_zoom_value_3 = 40f;
    /// <summary>
    /// The orbit angle in radians.
    /// </summary>
    float alpha = 0f;
    /// <summary>
    /// The height range from the previous mode-0 call. When zoom changes, the old height is mapped
    /// from this range into the new one.
    /// </summary>
    float last_minHeight = 0f;
    float last_maxHeight = 0f;
    /// <summary>
    /// The camera height above the look point from the last step without a trigger contact. It acts
    /// as the floor while the trigger stays touched.
    /// </summary>
    float last_uncollided_height;
    public float last_angle_value = 0f;
    Vector3 toPos;
    public Vector3 curpos;
    float speed;
    float speed_mult;
    /// <summary>
    /// The live damping time. The coroutines ramp it toward smoothtime_start (0.3), and it is
    /// briefly zeroed to make the camera jump.
    /// </summary>
    float smoothtime;
    float smoothtime_start = 0.3f;
    float smoothtime_collided = 0.9f;
    float smoothtime_cameracontrol = 0.15f;
    /// <summary>
    /// The Slerp factor applied to the mode-2 top-down rotation on each physics step.
    /// </summary>
    float smooth_quat_koef = 0.05f;
    float smoothtime_disconnect = 2f;
    /// <summary>
    /// The train length and aspect seen on the last mode-0 setup. A change in either makes
    /// Camera_1_Update rebuild its offsets.
    /// </summary>
    float lastlength;
    float lastaspect;
    [System.NonSerialized]
    public bool collided_just_now = true;
    private bool first_start = true;
    Vector3 multPos;
    Vector3 lookPos;
    Vector3 lastPos;
    Vector3 cam_velocity;
    /// <summary>
    /// Trigger box sizes. set_terrain_transparency switches to the metro size underground.
    /// </summary>
    Vector3 colliderSize = new Vector3(30, 30, 30);
    Vector3 colliderSizeMetro = new Vector3(90, 30, 50);
    /// <summary>
    /// Local offsets from the target wagon. Awake moves the y parts of the mode-1 vectors into
    /// camera_2_Y_pos and camera_2_Y_pos_dif.
    /// </summary>
    public Vector3 camera_2_pos = new Vector3(0, 40, 80);
    public Vector3 camera_2_target_pos = new Vector3(0, 9, 0);
    public Vector3 camera_3_pos = new Vector3(0, 200, 0);
    /// <summary>
    /// The field-of-view scale for mode 1. It shrinks as the camera pulls back underground.
    /// </summary>
    float camera2distMult = 1f;
    public float underground = 0f;
    public float underground_last = 0f;

    Vector3 train_averagePos_save;
    public Vector3 camera_2_toPos_save;
    public Vector3 camera_2_lookPos_save;
    public Vector3 camera_3_toPos_save;
    /// <summary>
    /// The value of shiftPos captured at collision. It then decays by 1% per step, so the collided
    /// view drifts back toward the train.
    /// </summary>
    Vector3 shiftPos_collided = new Vector3(0, 0, 0);
    /// <summary>
    /// A unit vector from the mode-1 target to the mode-1 camera position. Underground the camera
    /// is pushed out along it.
    /// </summary>
    public Vector3 camera_2_pos_undeground_shift;

    Vector3 train_last_wagon_pos_save;
    public Vector3 train_first_wagon_pos_save;
    Quaternion train_averageQuat_save;
    Quaternion camera_3_quat_save;

    private new Camera camera;
    /// <summary>
    /// The active mode: 0 orbit, 1 trailing, 2 top-down.
    /// </summary>
    int cameracur = 0;
    /// <summary>
    /// The target point: 0 middle wagon, 1 first wagon, 2 last wagon, 3 the wagon at
    /// disconnect_index, 4 wagon_to_show. camerapoint_mem remembers only values 0–2.
    /// </summary>
    int camerapointcur;
    int camerapoint_mem;
    /// <summary>
    /// These flags stop a second copy of SetSmooth or SetSmoothAfterWagonClick from starting while
    /// one is already running.
    /// </summary>
    bool setsmoothrunning = false;
    bool setsmoothafterwagonclickrunning;

    /// <summary>
    /// Three empty objects made in Awake. Their transforms hold the middle, first and last wagon
    /// poses taken at collision time.
    /// </summary>
    GameObject[] goForTransformSave = new GameObject[3];
    Transform[] transform_save = new Transform[3];

    DisableFarObjects disablefarobjects;

    /// <summary>
    /// camera2distDefault is the distance between the mode-1 camera and its target, measured once
    /// in Start. camera2distCurrent adds the underground push-out.
    /// </summary>
    private float camera2distDefault;
    private float camera2distCurrent;

    private float camera_2_Y_pos;
    private float camera_2_Y_pos_dif;

    /// <summary>
    /// Set by setcamparams_1 when zoom changed, so it also moves the camera vertically at once.
    /// </summary>
    private bool needToSetRightHeight;
    private Vector3 tempPos;

    public Transform wagon_to_show;

    /// <summary>
    /// The field-of-view range in degrees for mode 0.
    /// </summary>
    float minzoom = 17;
    float maxzoom = 40;

    /// <summary>
    /// Set by the trigger callbacks while in mode 0. Camera_1_Update reads it once and clears it.
    /// </summary>
    bool collided = false;
    BoxCollider collider;

    public Material waterMaterial;

    /// <summary>
    /// How many entries of transparentMaterial are in use. If it is 0, the water material is also
    /// left alone.
    /// </summary>
    public int transparentMaterialSet;
    public Material[] transparentMaterial = new Material[4];

    controls ctrl;

    private delegate void Delegate_SetCamParams(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params);
    private Delegate_SetCamParams SetCamParams;

    /// <summary>
    /// Used as the forward direction in LookRotation, so the top-down camera points straight down.
    /// </summary>
    Vector3 up = new Vector3(0, -1, 0);
    /// <summary>
    /// Only z is written. It pushes the camera back in proportion to train speed.
    /// </summary>
    Vector3 train_velocity_koef = Vector3.zero;
    /// <summary>
    /// A cached 2-second wait that SetSmoothAfterWagonClick uses before it starts ramping.
    /// </summary>
    WaitForSeconds smooth_return_delay = new WaitForSeconds(2f);

    private delegate void delegate_Camera_Update();
    private delegate_Camera_Update Camera_Update;

    /// <summary>
    /// Restores the collision snapshot. Each camera_transform_save array in data needs at least
    /// three entries, one per helper transform.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        train_averagePos_save = data.train_averagePos_save;
        train_averageQuat_save = data.train_averageQuat_save;
        train_first_wagon_pos_save = data.train_first_wagon_pos_save;
        train_last_wagon_pos_save = data.train_last_wagon_pos_save;

        for (int i = 0; i < transform_save.Length; i++)
        {
            transform_save[i].transform.position = data.camera_transform_save_position[i];
            transform_save[i].transform.rotation = data.camera_transform_save_rotation[i];
            transform_save[i].transform.localScale = data.camera_transform_save_scale[i];
        }
    }

    /// <summary>
    /// Allocates fresh arrays sized to transform_save on every save, so the stored data always
    /// matches the three helpers.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        data.train_averagePos_save = train_averagePos_save;
        data.train_averageQuat_save = train_averageQuat_save;
        data.train_first_wagon_pos_save = train_first_wagon_pos_save;
        data.train_last_wagon_pos_save = train_last_wagon_pos_save;

        data.camera_transform_save_position = new Vector3[transform_save.Length];
        data.camera_transform_save_rotation = new Quaternion[transform_save.Length];
        data.camera_transform_save_scale = new Vector3[transform_save.Length];

        for (int i = 0; i < transform_save.Length; i++)
        {
            data.camera_transform_save_position[i] = transform_save[i].transform.position;
            data.camera_transform_save_rotation[i] = transform_save[i].transform.rotation;
            data.camera_transform_save_scale[i] = transform_save[i].transform.localScale;
        }
    }

    /// <summary>
    /// Runs one update with zero collided damping, so a collided camera jumps to its restored pose.
    /// It restores the damping after the next physics step.
    /// </summary>
    public IEnumerator SetPositionAfterLoad()
    {
        float smoothtime_collided_save = smoothtime_collided;
        smoothtime_collided = 0;
        FixedUpdate();
        yield return new WaitForFixedUpdate();

        smoothtime_collided = smoothtime_collided_save;
    }

    /// <summary>
    /// Values 0–2 are remembered as the return point. Value 4 (a clicked wagon) slows the damping
    /// to 0.9 if smoothing is active and starts the ramp back down. Value 3 is applied but not
    /// remembered.
    /// </summary>
    public void set_camera_point(int setcamerapoint)
    {
        if (setcamerapoint < 3)
            camerapoint_mem = setcamerapoint;
        if (setcamerapoint == 4)
        {
            if (smoothtime > 0)
                smoothtime = smoothtime_collided;
            if (!setsmoothafterwagonclickrunning)
                StartCoroutine("SetSmoothAfterWagonClick");
        }
        camerapointcur = setcamerapoint;
    }

    /// <summary>
    /// Replaces only the clicked-wagon view (4). Any other current point is kept.
    /// </summary>
    public void set_camera_point_after_disconnect(int setcamerapoint)
    {
        if (camerapointcur == 4)
            camerapointcur = setcamerapoint;
    }

    /// <summary>
    /// Does nothing unless the view is on point 3 or 4. Otherwise it returns to the remembered
    /// point with slow damping, which the coroutine then eases back.
    /// </summary>
    public void set_camera_point_from_mem()
    {
        if (camerapointcur < 3)
            return;

        camerapointcur = camerapoint_mem;

        smoothtime = smoothtime_collided;
        if (!setsmoothafterwagonclickrunning)
            StartCoroutine("SetSmoothAfterWagonClick");
    }

    /// <summary>
    /// In the metro the terrain materials get a distance multiplier of 110 with their "Always" pass
    /// off, and the trigger box grows to 90×30×50. Above ground the multiplier is 0 and the pass is
    /// on.
    /// </summary>
    public void set_terrain_transparency(bool in_metro)
    {
        float value = 0f;
        bool state = true;

        if (in_metro)
        {
            value = 110f;
            state = false;
            collider.size = colliderSizeMetro;
        }
        else
            collider.size = colliderSize;

        for (int i = 0; i < transparentMaterialSet; i++)
        {
            transparentMaterial[i].SetFloat("_DistanceMultiplier", value);
            transparentMaterial[i].SetShaderPassEnabled("Always", state);
        }
    }

    /// <summary>
    /// Transparent water uses opacity 0.22, bump 1.2 and no depth writes. Opaque water uses 0.65, 2
    /// and depth writes on.
    /// </summary>
    public void set_water_transparency(bool transparent)
    {
        float opacity = 0.65f;
        float bumpopacity = 2f;
        float zwrite = 1;

        if (transparent)
        {
            opacity = 0.22f;
            bumpopacity = 1.2f;
            zwrite = 0;
        }

        if (transparentMaterialSet > 0)
        {
            waterMaterial.SetFloat("_Opacity", opacity);
            waterMaterial.SetFloat("_BumpOpacity", bumpopacity);
            waterMaterial.SetFloat("_ZWrite", zwrite);
        }
    }

    /// <summary>
    /// Every branch follows the same pattern. It saves the damping values, swaps in the mode's
    /// delegates, reapplies the last parameters through a zero-offset call, runs one update with
    /// zero damping so the camera jumps into place, and then restores the damping.
    /// </summary>
    public void set_camera(int setcamera)
    {
        float s = smoothtime;
        float sc = smoothtime_collided;
        float sq = smooth_quat_koef;
        cameracur = setcamera;
        switch (cameracur)
        {
            case 0:
                disablefarobjects.dist = 3f;
                camera.nearClipPlane = 15f;
                camera.farClipPlane = 600;
                Camera_Update = Camera_1_Update;
                SetCamParams = setcamparams_1;
                setcamparams(0f, 0f, 0f, true, false);
                // Clears the collided shift and velocity so the orbit view does not start with
                // leftover drift.
                shiftPos_collided *= 0;
                cam_velocity *= 0;
                smoothtime = 0;
                smoothtime_collided = 0;
                if (PathAnalizer.PA.metroOnMap)
                {
                    underground = 0;
                    underground_last = 0;
                    controls.CTRL.SetFogDistance();
                }
                Camera_Update();
                smoothtime = s;
                smoothtime_collided = sc;
                if (!PathAnalizer.PA.metroOnMap)
                {
                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 20f);
                    }
                }
                break;
            case 1:
                disablefarobjects.dist = 4f;
                camera.nearClipPlane = 5f;
                camera.farClipPlane = 1200;
                Camera_Update = Camera_2_Update;
                SetCamParams = setcamparams_2;
                setcamparams(0f, 0f, 0f, true, false);
                smoothtime = 0;
                smoothtime_collided = 0;
                if (PathAnalizer.PA.metroOnMap)
                {
                    // Takes the deepest of the three path points near the train. underground_last
                    // is set to the same value, so the later Lerp starts with no lag.
                    underground = UnityEngine.Mathf.Max(PathAnalizer.PA.underground[train.cur], PathAnalizer.PA.underground[train.points_passed[train.points_passed_cur]], PathAnalizer.PA.underground[train.points_passed[train.sec_point]]);
                    underground_last = underground;
                }
                Camera_Update();
                smoothtime = s;
                smoothtime_collided = sc;
                if (!PathAnalizer.PA.metroOnMap)
                {
                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 40f);
                    }
                }
                break;
            case 2:
                disablefarobjects.dist = 3f;
                camera.nearClipPlane = 15f;
                camera.farClipPlane = 600f;
                Camera_Update = Camera_3_Update;
                SetCamParams = setcamparams_3;
                setcamparams(0f, 0f, 0f, true, false);
                smoothtime = 0;
                smoothtime_collided = 0;
                if (PathAnalizer.PA.metroOnMap)
                {
                    underground = 0;
                    underground_last = 0;
                    controls.CTRL.SetFogDistance();
                }
                // A factor of 1 makes the Slerp land on the target rotation in this one forced
                // update.
                smooth_quat_koef = 1;
                Camera_Update();
                smoothtime = s;
                smoothtime_collided = sc;
                smooth_quat_koef = sq;
                if (!PathAnalizer.PA.metroOnMap)
                {
                    for (int i = 0; i < transparentMaterialSet; i++)
                    {
                        transparentMaterial[i].SetFloat("_DistanceMultiplier", 20f);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The camera sits at camera_3_pos in the target wagon's local space, pushed back by speed·0.6.
    /// Its forward is straight down and its up is the wagon's right, so the train runs across the
    /// screen.
    /// </summary>
    private void Camera_3_Update()
    {
        if (!train.train_collided)
        {
            train_velocity_koef.z = -train.speed * 0.6f;
            toPos = get_position_shifted(camera_3_pos + train_velocity_koef);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);
            cam_velocity = (toPos - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(up, get_transform_right()), smooth_quat_koef);
            curpos = get_position();
        }
        else
        {
            // On the first collided step the wagon poses are copied. After that the camera follows
            // the frozen copies.
            if (collided_just_now)
                save_positions_after_collision();

            toPos = get_position_shifted_collided(camera_3_pos);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(up, transform_save[camerapointcur].right), smooth_quat_koef);
            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// Raises the far-object distance to 5 while the train is above y = 15.
    /// </summary>
    private void Camera_2_Update()
    {
        if (train.pos.y > 15)
            disablefarobjects.dist = 5f;
        else
            disablefarobjects.dist = 4f;

        if (!train.train_collided)
        {
            float s = 0;
            if (PathAnalizer.PA.metroOnMap)
            {
                underground = UnityEngine.Mathf.Max(PathAnalizer.PA.underground[train.cur], PathAnalizer.PA.underground[train.points_passed[train.points_passed_cur]], PathAnalizer.PA.underground[train.points_passed[train.sec_point]]);
                // Moves toward the new depth by only deltaTime·0.2 per step, so entering a tunnel
                // pulls the camera out gradually.
                underground = UnityEngine.Mathf.Lerp(underground_last, underground, Time.deltaTime * 0.2f);
                underground_last = underground;
                controls.CTRL.SetFogDistance();
                s = underground * 1.7f;

                camera2distCurrent = camera2distDefault + s;
                // Narrows the field of view as distance grows. For example, if the default
                // distance is half of the current one, the multiplier is 1 − 0.5·0.35 = 0.825.
                camera2distMult = 1f - (((1f - camera2distDefault / camera2distCurrent)) * 0.35f);
                setcamparams_2(0, 0, 0, false, false);
            }

            // Pulls the camera back by speed·0.2 and also by 0.3 per unit of underground push.
            train_velocity_koef.z = -train.speed * 0.2f - s * 0.3f;
            toPos = get_position_shifted(camera_2_pos + camera_2_pos_undeground_shift * s + train_velocity_koef);
            // Height is added in world space after TransformPoint, so it stays vertical even when
            // the wagon tilts.
            toPos.y += camera_2_Y_pos;
            cam_velocity = (toPos - transform.position);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime * 0.5f);

            lookPos = get_position_shifted(camera_2_target_pos + camera_2_pos_undeground_shift * s + train_velocity_koef);
            // Keeps the look point at a fixed height difference from the camera, whatever the
            // wagon's pitch.
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;
            curpos = get_position();
        }
        else
        {
            if (collided_just_now)
                save_positions_after_collision();

            toPos = get_position_shifted_collided(camera_2_pos + camera_2_pos_undeground_shift * underground * 1.7f);
            toPos.y += camera_2_Y_pos;
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided * 0.5f);
            lookPos = get_position_shifted_collided(camera_2_target_pos + camera_2_pos_undeground_shift * underground * 1.7f);
            lookPos.y = toPos.y + camera_2_Y_pos_dif;
            lookPos = Vector3.SmoothDamp(lastPos, lookPos, ref velocity2, smoothtime_collided * 0.5f);
            transform.LookAt(lookPos);
            lastPos = lookPos;
            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// Orbiting chase view. A trigger contact is used for one step and then cleared. On other steps
    /// the current height above the look point is stored as the floor.
    /// </summary>
    private void Camera_1_Update()
    {
        if (collided)
        {
            collided = false;
        }
        else
        {
            // Dividing by 1 + speed_mult·0.5 removes the speed-dependent growth of multPos before
            // storing the height.
            last_uncollided_height = (transform.position.y - lookPos.y) / (1f + speed_mult * 0.5f);
        }

        if (!train.train_collided)
        {
            // Recomputes the orbit offsets when the train length or the screen aspect has changed
            // since the last setup.
            if (lastlength != train.length || lastaspect != camera.aspect)
                setcamparams(0f, 0f, 0f, true, false);

            speed_mult = train.speed / train.max_speed;
            // The speed shift also scales with zoom. At full speed and zoom 40 it is −85; at zoom
            // 17 it is −85·(37/60) ≈ −52.
            shiftPos.z = -speed_mult * 85 * UnityEngine.Mathf.InverseLerp(-20, maxzoom, last_zoom_value);

            curpos = get_position();
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            // The offset is rotated by the train's orientation, so the orbit turns with the train.
            toPos = curpos + get_quaternion() * (multPos + shiftPos);
            cam_velocity = (toPos - transform.position);
            // The look point leaves out multPos, so the camera looks at the speed-shifted point on
            // the train, not at its own offset.
            lookPos = Vector3.SmoothDamp(lastPos, curpos + get_quaternion() * shiftPos, ref velocity2, smoothtime);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime);
            transform.LookAt(lookPos);
            lastPos = lookPos;
        }
        else
        {
            if (collided_just_now)
                save_positions_after_collision();

            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = get_position_collided() + train_averageQuat_save * (multPos + shiftPos_collided);
            transform.position = Vector3.SmoothDamp(transform.position, toPos, ref velocity, smoothtime_collided);
            lookPos = Vector3.SmoothDamp(lastPos, get_position_collided() + train_averageQuat_save * shiftPos_collided, ref velocity2, smoothtime_collided);
            transform.LookAt(lookPos);
            lastPos = lookPos;
            // Shrinks the speed shift by 1% per step after a collision, and cam_velocity by 40%.
            shiftPos_collided *= 0.99f;
            cam_velocity *= 0.6f;
            curpos = get_position_collided();
        }
    }

    /// <summary>
    /// Called when zoom changed. It moves the camera halfway to the new height only vertically and
    /// keeps looking at lastPos, so zooming changes height at once without a horizontal jump.
    /// </summary>
    private void Camera_1_Set_Y_Pos()
    {
        if (!train.train_collided)
        {
            speed_mult = train.speed / train.max_speed;
            shiftPos.z = -speed_mult * 85;
            curpos = get_position();

            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = curpos + get_quaternion() * (multPos + shiftPos);
            cam_velocity = (toPos - transform.position);
            tempPos = transform.position;
            tempPos.y = toPos.y;
            transform.position = Vector3.Lerp(tempPos, transform.position, 0.5f);
            transform.LookAt(lastPos);
        }
        else
        {
            multPos = defPosStatic + defPosDynamic * speed_mult * 0.5f;
            toPos = get_position_collided() + train_averageQuat_save * (multPos + shiftPos_collided);
            tempPos = transform.position;
            tempPos.y = toPos.y;
            transform.position = Vector3.Lerp(tempPos, transform.position, 0.5f);
            transform.LookAt(lastPos);
        }
    }

    /// <summary>
    /// Returns the sideways axis of the target wagon. For points 3 and 4, a speed above 0.15 also
    /// sends the view back to the remembered point, but this call still returns the current wagon's
    /// axis.
    /// </summary>
    private Vector3 get_transform_right()
    {
        switch (camerapointcur)
        {
            case 0: return train.wagon[train.Real_wagon_count / 2].transform.right;
            case 1: return train.wagon[0].transform.right;
            case 2: return train.wagon[train.Real_wagon_count - 1].transform.right;
            case 3:
                if (train.speed > 0.15f)
                    set_camera_point_from_mem();
                return train.wagon[train.disconnect_index].transform.right;
            case 4:
                {
                    if (train.speed > 0.15f)
                        set_camera_point_from_mem();
                    return wagon_to_show.right;
                }
            default: return train.wagon[0].transform.right;
        }
    }

    /// <summary>
    /// The disconnect view uses that wagon's own rotation. Every other point uses the train's
    /// average rotation.
    /// </summary>
    private Quaternion get_quaternion()
    {
        if (camerapointcur == 3)
            return train.wagon[train.disconnect_index].transform.rotation;
        return train.averageQuat;
    }

    /// <summary>
    /// Converts a wagon-local offset to world space through the target wagon. Points 3 and 4 return
    /// to memory once speed exceeds 0.15, as in get_transform_right.
    /// </summary>
    private Vector3 get_position_shifted(Vector3 pos)
    {
        switch (camerapointcur)
        {
            case 0: return train.wagon[train.Real_wagon_count / 2].transform.TransformPoint(pos);
            case 1:
                {
                    return train.wagon[0].transform.TransformPoint(pos);
                }
            case 2: return train.wagon[train.Real_wagon_count - 1].transform.TransformPoint(pos);
            case 3:
                if (train.speed > 0.15f)
                    set_camera_point_from_mem();
                return train.wagon[train.disconnect_index].transform.TransformPoint(pos);
            case 4:
                {
                    if (train.speed > 0.15f)
                        set_camera_point_from_mem();
                    return wagon_to_show.TransformPoint(pos);
                }
            default: return train.wagon[0].transform.TransformPoint(pos);
        }
    }

    /// <summary>
    /// Indexes the snapshot by camerapointcur, so it expects a value from 0 to 2.
    /// </summary>
    private Vector3 get_position_shifted_collided(Vector3 pos)
    {
        return transform_save[camerapointcur].TransformPoint(pos);
    }

    /// <summary>
    /// A public way to force the snapshot. It has no effect once it has been taken.
    /// </summary>
    public void save_positions_after_collision_run()
    {
        if(collided_just_now)
            save_positions_after_collision();
    }

    /// <summary>
    /// Clears the flag first so the snapshot runs once per collision. It then leaves point 3 or 4
    /// through memory, so camerapointcur indexes a filled helper. The middle wagon is
    /// Real_wagon_count / 2; with 5 wagons that is index 2.
    /// </summary>
    private void save_positions_after_collision()
    {
        collided_just_now = false;
        set_camera_point_from_mem();

        shiftPos_collided = shiftPos;

        train_averagePos_save = train.wagon_pos[train.Real_wagon_count / 2];
        train_averageQuat_save = get_quaternion();

        train_first_wagon_pos_save = train.wagon_pos[0];
        train_last_wagon_pos_save = train.wagon_pos[train.Real_wagon_count - 1];

        transform_save[0].position = train.wagon[train.Real_wagon_count / 2].transform.position;
        transform_save[0].rotation = train.wagon[train.Real_wagon_count / 2].transform.rotation;
        transform_save[0].localScale = train.wagon[train.Real_wagon_count / 2].transform.localScale;

        transform_save[1].position = train.wagon[0].transform.position;
        transform_save[1].rotation = train.wagon[0].transform.rotation;
        transform_save[1].localScale = train.wagon[0].transform.localScale;

        transform_save[2].position = train.wagon[train.Real_wagon_count - 1].transform.position;
        transform_save[2].rotation = train.wagon[train.Real_wagon_count - 1].transform.rotation;
        transform_save[2].localScale = train.wagon[train.Real_wagon_count - 1].transform.localScale;
    }

    /// <summary>
    /// Point 0 still reads the live middle-wagon position. Points 1 and 2 use the saved positions,
    /// and any other value falls back to the train's average position.
    /// </summary>
    private Vector3 get_position_collided()
    {
        switch (camerapointcur)
        {
            case 0: return train.wagon_pos[train.Real_wagon_count / 2];
            case 1: return train_first_wagon_pos_save;
            case 2: return train_last_wagon_pos_save;
            default: return train.averagePos;
        }
    }

    /// <summary>
    /// Gives the world position of the target point for the moving train. For points 3 and 4 it
    /// uses the same return-to-memory rule.
    /// </summary>
    private Vector3 get_position()
    {
        switch (camerapointcur)
        {
            case 0: return train.wagon_pos[train.Real_wagon_count / 2];
            case 1: return train.wagon_pos[0];
            case 2: return train.wagon_pos[train.Real_wagon_count - 1];
            case 3:
                if (train.speed > 0.15f)
                    set_camera_point_from_mem();
                return train.wagon_pos[train.disconnect_index];
            case 4:
                {
                    if (train.speed > 0.15f)
                        set_camera_point_from_mem();
                    return wagon_to_show.position;
                }
            default: return train.averagePos;
        }
    }

    /// <summary>
    /// Separates the y parts of the mode-1 offsets so Camera_2_Update can add height in world
    /// space. It also builds the collision helpers and the trigger.
    /// </summary>
    void Awake()
    {
        camera_2_Y_pos = camera_2_pos.y;
        camera_2_Y_pos_dif = camera_2_target_pos.y - camera_2_pos.y;
        camera_2_pos.y = 0;
        camera_2_target_pos.y = 0;

        goForTransformSave[0] = new GameObject();
        goForTransformSave[0].name = "Cam_collision_helper_1";
        goForTransformSave[1] = new GameObject();
        goForTransformSave[1].name = "Cam_collision_helper_2";
        goForTransformSave[2] = new GameObject();
        goForTransformSave[2].name = "Cam_collision_helper_3";

        transform_save[0] = goForTransformSave[0].transform;
        transform_save[1] = goForTransformSave[1].transform;
        transform_save[2] = goForTransformSave[2].transform;

        // A kinematic Rigidbody without gravity lets the trigger report contacts without the
        // camera being moved by physics.
        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.isKinematic = true;
        collider = gameObject.AddComponent<BoxCollider>();
        collider.size = colliderSize;
        collider.isTrigger = true;
        // The Ignore Raycast layer keeps raycasts from hitting the camera's own box.
        gameObject.layer = UnityEngine.LayerMask.NameToLayer("Ignore Raycast");
    }

    /// <summary>
    /// Only the orbit view reacts. Reapplying the parameters with zero offsets runs the collided
    /// height rule in setcamparams_1, which lifts the camera.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (cameracur == 0)
        {
            collided = true;
            setcamparams(0f, 0f, 0f, true, false);
        }
        else
            collided = false;
    }

    /// <summary>
    /// Repeats the lift on every physics step while the contact lasts, so height rises by
    /// 4·fixedDeltaTime each step until it clears.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (cameracur == 0)
        {
            collided = true;
            setcamparams(0f, 0f, 0f, true, false);
        }
        else
            collided = false;
    }

    // Start is called before the first frame update
    public void Start()
    {
        // Start is public and can be called again. It looks up the train, far-object controller,
        // camera and controls by object name, then resets the smoothing state.
        this.train = GameObject.Find("train").GetComponent<MainTrain>();
        disablefarobjects = GameObject.Find("objects").GetComponent<DisableFarObjects>();
        camera = GetComponent<Camera>();
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        camerapoint_mem = camerapointcur;

        // Installs the delegates before anything calls setcamparams.
        set_camera(cameracur);

        smoothtime = 0;
        collided_just_now = true;
        setsmoothrunning = false;
        setsmoothafterwagonclickrunning = false;
        // Stops any running ramp coroutines. Their flags were reset just above, so new ones can
        // start.
        StopAllCoroutines();

        if (first_start)
        {
            // Applies the initial orbit of 145°, height 94 and field of view 40 through the
            // current mode's delegate, on the first start only.
            setcamparams(145f, 94f, 40f, false, false);
            first_start = false;
            // Measures the mode-1 distance with the y parts put back in, because Awake zeroed them
            // in the stored vectors.
            camera2distDefault = Vector3.Distance(camera_2_pos + new Vector3(0, camera_2_Y_pos, 0), camera_2_target_pos + new Vector3(0, camera_2_Y_pos + camera_2_Y_pos_dif, 0));
            camera_2_pos_undeground_shift = Vector3.Normalize(camera_2_pos + new Vector3(0, camera_2_Y_pos, 0) - camera_2_target_pos - new Vector3(0, camera_2_Y_pos + camera_2_Y_pos_dif, 0));
        }
        collided = false;

        StartCoroutine("SetSmooth");
    }

    /// <summary>
    /// Sends the call to the active mode's parameter method. offsetparams = true with zero values
    /// simply reapplies the last state.
    /// </summary>
    public void setcamparams(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params = false)
    {
        SetCamParams(angle_value, height_value, zoom_value, offsetparams, reset_to_default_params);
    }

    public void setcamparams_1(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        // Unity's implicit bool check. If no train is assigned yet, nothing is computed.
        if (!train)
            return;

        float handlers_min = 1.333333f;
        float handlers_max = 1.777778f;
        // Maps the aspect to 1 at 4:3 and 0 at 16:9. For example, an aspect of 1.5 gives 0.375,
        // then 0.625.
        float aspect = UnityEngine.Mathf.Clamp(camera.aspect, handlers_min, handlers_max);
        aspect = (aspect - handlers_min) / (handlers_max - handlers_min);
        aspect = 1f - aspect;

        float minlength = 100f;
        float maxlength = 150f;
        // Maps train length 100–150 to 0–1.
        float length = UnityEngine.Mathf.Clamp(train.length, minlength, maxlength);
        length = (length - minlength) / (maxlength - minlength);

        radius = 112f;
        // Offset calls add to the stored values, with the angle in radians. Absolute calls take
        // the angle in degrees.
        if (offsetparams)
        {
            height = last_height_value + height_value;
            alpha = last_angle_value + angle_value;
            zoom = last_zoom_value + zoom_value;
        }
        else
        {
            alpha = angle_value * UnityEngine.Mathf.Deg2Rad;
            height = height_value;
            zoom = zoom_value;
            defPos.y = height;
        }
        zoom = UnityEngine.Mathf.Clamp(zoom, minzoom, maxzoom);
        float maxHeightValue = 145;
        float maxHeightValueZoomedIn = 40;
        float maxHeightValueZoomedOut = 85;
        // This value is the lower height bound. It rises from 40 at zoom 17 to 85 at zoom 40, and
        // the upper bound stays 145.
        float maxHeight = UnityEngine.Mathf.Lerp(maxHeightValueZoomedIn, maxHeightValueZoomedOut, UnityEngine.Mathf.InverseLerp(minzoom, maxzoom, zoom));
        needToSetRightHeight = false;
        //if zoom has changed - then change height too
        if (last_zoom_value != zoom)
        {
            // Keeps the old relative height. For example, 115 in the range 85–145 is t = 0.5; at
            // zoom 17 that becomes Lerp(40, 145, 0.5) = 92.5.
            height = UnityEngine.Mathf.Lerp(maxHeight, maxHeightValue, UnityEngine.Mathf.InverseLerp(last_minHeight, last_maxHeight, last_height_value));
            needToSetRightHeight = true;
        }
        else
        {
            height = UnityEngine.Mathf.Clamp(height, maxHeight, maxHeightValue);
        }

        // While touching something, height never drops below the pre-contact height. Once it is
        // above that, it climbs by 4·fixedDeltaTime per call.
        if (collided)
        {
            if (height < last_uncollided_height)
            {
                height = last_uncollided_height;
            }
            else
            {
                height += Time.fixedDeltaTime * 4f;
            }
        }

        defPos.x = radius * UnityEngine.Mathf.Cos(alpha);
        defPos.z = radius * UnityEngine.Mathf.Sin(alpha);
        defPos.y = height;
        camera.fieldOfView = zoom;

        // t = (length + aspect) / 2. For a 150-length train on a 4:3 screen, t = 1, so the static
        // offset is 1.4× and the dynamic offset is ÷1.4.
        defPosStatic = Vector3.Lerp(defPos, defPos * 1.4f, (length + aspect) * 0.5f);
        defPosDynamic = Vector3.Lerp(defPos, defPos / 1.4f, (length + aspect) * 0.5f);

        lastlength = train.length;
        lastaspect = camera.aspect;
        // Wraps the angle into one turn, so repeated offset calls do not let it grow without
        // bound.
        last_angle_value = alpha % (2 * Mathf.PI);
        last_height_value = height;
        last_minHeight = maxHeight;
        last_maxHeight = maxHeightValue;
        last_zoom_value = zoom;

        if (needToSetRightHeight)
            Camera_1_Set_Y_Pos();
    }

    /// <summary>
    /// Mode 1 allows only a field of view of 28–33, and the result is further scaled by
    /// camera2distMult.
    /// </summary>
    public void setcamparams_2(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_2 + zoom_value;
        zoom = UnityEngine.Mathf.Clamp(zoom, 28, 33);
        camera.fieldOfView = zoom * camera2distMult;
        last_zoom_value_2 = zoom;
    }

    /// <summary>
    /// Mode 2 clamps its field of view to 20–60.
    /// </summary>
    public void setcamparams_3(float angle_value, float height_value, float zoom_value, bool offsetparams, bool reset_to_default_params)
    {
        zoom = last_zoom_value_3 + zoom_value;
        zoom = UnityEngine.Mathf.Clamp(zoom, 20, 60);
        camera.fieldOfView = zoom;
        last_zoom_value_3 = zoom;
    }

    /// <summary>
    /// Only the first-wagon view gets the 2-second disconnect damping, followed by the ramp back.
    /// </summary>
    public void RunSetSmoothAfterWagonClick()
    {
        if (camerapointcur == 1)
        {
            if (smoothtime > 0)
                smoothtime = smoothtime_disconnect;
            if (!setsmoothafterwagonclickrunning)
                StartCoroutine("SetSmoothAfterWagonClick");
        }
    }

    /// <summary>
    /// After the cached 2-second wait, lowers smoothtime by deltaTime each frame until it reaches
    /// 0.3. Frames with timeScale 0 do not count, so a value of 2 takes about 1.7 s of running
    /// time.
    /// </summary>
    IEnumerator SetSmoothAfterWagonClick()
    {
        setsmoothafterwagonclickrunning = true;
        yield return smooth_return_delay;
        while (smoothtime > smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0f)
                smoothtime -= Time.deltaTime;
        }
        smoothtime = smoothtime_start;
        setsmoothafterwagonclickrunning = false;
    }

    /// <summary>
    /// Jumps the underground depth to its current value, sets damping to zero and restarts the
    /// upward ramp if it is not already running.
    /// </summary>
    public void SetSmoothZero()
    {
        if (PathAnalizer.PA.metroOnMap)
        {
            underground = UnityEngine.Mathf.Max(PathAnalizer.PA.underground[train.cur], PathAnalizer.PA.underground[train.points_passed[train.points_passed_cur]], PathAnalizer.PA.underground[train.points_passed[train.sec_point]]);
            underground_last = underground;
        }
        smoothtime = 0;
        if (!setsmoothrunning)
            StartCoroutine("SetSmooth");
    }

    /// <summary>
    /// Adds 0.01 per unpaused frame, so it counts frames, not seconds: from 0 it needs 30 frames to
    /// reach 0.3.
    /// </summary>
    IEnumerator SetSmooth()
    {
        setsmoothrunning = true;
        yield return null;
        while (smoothtime < smoothtime_start)
        {
            yield return null;
            if (Time.timeScale != 0f)
                smoothtime += 0.01f;
        }
        setsmoothrunning = false;
    }

    /// <summary>
    /// Moving the camera in the physics step keeps it in step with the train. Inside FixedUpdate,
    /// Time.deltaTime, which SmoothDamp uses, returns the fixed step.
    /// </summary>
    void FixedUpdate()
    {
        Camera_Update();
    }
}
