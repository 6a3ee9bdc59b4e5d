/*
 * Turns physics contacts on a wagon into either a crash or a soft hit and reports them to the
 * train controller that owns the wagon at the moment: a MainTrain, FreeTrain or DummyTrain. The
 * owner is chosen through the collision delegate and mirrored in collision_type as 0, 1 or 2.
 * Awake sets up lights, couple objects, a minimap box with its property block, and the wagon type.
 * Start relies on that block, picks the first owner and color, and the set_ methods switch owners
 * later. The same component drives lights, doors, interior emission, snowplow plugs and a
 * track-repair crane, whose coroutines step strelaAnim and reloadAnim through a repair and reload
 * cycle.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;

public class TrainCollisionMain : MonoBehaviour
{
    public int train_id;
    public int wagon_id;
    public int train_id_current;
    public bool train_force_not_breakable;
    public bool need_to_station;
    public bool has_broken_wheels;
    public bool repair_wagon;
    public bool snowplow_wagon;
    public bool raildirtcleaner_wagon;
    public bool alreadyLoaded;
    public bool allow_random_reverse;
    public bool reversed_at_start;
    public bool track_repair_wagon;
    public bool track_measure_wagon;
    /// <summary>
    /// Set to true by every OnCollisionEnter and OnCollisionStay call, whether or not the wagon has
    /// already crashed; nothing in this class clears it.
    /// </summary>
    public bool wasOnCollision;

    public TrackRoughnessFinder trackRoughnessFinder;

    /// <summary>
    /// Four plug values in the order Plug_1 sdpm2_plug, Plug_1 sdpm2_plug_niz, Plug_2 sdpm2_plug,
    /// Plug_2 sdpm2_plug_niz, matching snoplowAnimator. Both arrays and snowplow exist only when
    /// snowplow_wagon was set before Awake.
    /// </summary>
    float[] snoplowAnim;
    Animator[] snoplowAnimator;
    Snowplow[] snowplow;
    int snowplowAnimatorID;

    /// <summary>
    /// Crane value from 0 to 1. Together with reloadAnim it forms a cycle: the pair (0, 1) is
    /// ready, a repair raises strelaAnim to 1 while reloadAnim sits at 0, and a reload brings
    /// reloadAnim back to 1 and returns strelaAnim to 0.
    /// </summary>
    float strelaAnim;
    float reloadAnim;
    Animator strelaAnimator;
    int strelaAnimatorID;
    int reloadAnimatorID;

    public float repair_mode;
    public float snowplow_mode;
    public int raildirtclean_mode;
    public byte repair_type;

    public float first_axis;
    public float second_axis;
    public float third_axis;
    public float mass;
    public float power;

    public int pathPoint;
    public BoxCollider[] Bad_colliders;

    Rigidbody rb;

    public bool is_mt_train; //if this object is on same train with maintrain object
    public MainTrain mtcur;
    public MainTrain mt_this_train; //if !is_mt_train, is null

    public FreeTrain ftcur; //FreeTrain object to which this wagon is assigned. Probably object exists, but isn't enabled
    public FreeTrain ft;

    public DummyTrain dt;

    public GameObject col_gameObject;
    public Vector3 col_point;
    /// <summary>
    /// Normal of the first contact point of the latest Enter or Stay call. It feeds the angle test,
    /// and crash effects are placed one unit along it from the contact point.
    /// </summary>
    Vector3 col_normal;

    /// <summary>
    /// Once true, contact callbacks stop classifying hits and only damp speed. Repair and reload
    /// coroutines also abort on it.
    /// </summary>
    public bool collided;
    /// <summary>
    /// True only while OnCollisionEnter runs the handler, so hit sounds play once per contact and
    /// not on every Stay step.
    /// </summary>
    bool collision_enter;
    /// <summary>
    /// Sibling index from Awake. It indexes the owning train's wagon_collided and wagon_dir arrays
    /// and is passed to its collision and collision_crash calls.
    /// </summary>
    public int index;

    /// <summary>
    /// Magnitude of the impulse of the latest contact, compared against cur_imp in the handlers.
    /// </summary>
    float imp;
    float angle;
    float mult;
    Vector3 wagon_dir;
    float cur_imp;
    AudioManager audiomanager;
    float max_sound_distance;

    /// <summary>
    /// Angle limits in degrees. Above angle_tresh (angle_tresh_ft for a FreeTrain owner) the crash
    /// threshold is low_imp, otherwise hi_imp; the folded angle itself is explained in
    /// collision_Main.
    /// </summary>
    float angle_tresh = 16f;
    float angle_tresh_ft = 20f;
    float low_imp = 75f;
    float hi_imp = 1000f;

    ObjectsGenerator objgen;

    public int trainType;
    public int wagonType;
    public bool bidirectional;

    /// <summary>
    /// Slots 0 and 1 hold the white lights at the front and back ends, slots 2 and 3 the red ones,
    /// sorted by SetLights. Awake calls SetLights only when a Light or Light_Red child exists, so
    /// lights and lightsAreExist stay null otherwise and callers need someLightsAreExistOnWagon
    /// first.
    /// </summary>
    public Transform[] lights;
    public bool[] lightsAreExist;
    public bool lightsAreExistOnWagon;
    public bool someLightsAreExistOnWagon;
    public bool coupleActionIsRequired;
    /// <summary>
    /// Awake sets this to null when the array is empty, so CoupleAction may run only when
    /// coupleActionIsRequired is true.
    /// </summary>
    [SerializeField] CoupleActionObjects[] coupleObjs;

    [System.Serializable]
    public class CoupleActionObjects
    {
        public GameObject obj;
        public bool side0; //if False, side1
        public bool hideOnCouple;
    }

    /// <summary>
    /// Block for the minimap box renderer. It carries _Color, so the color setters recolor that one
    /// renderer through SetPropertyBlock.
    /// </summary>
    MaterialPropertyBlock propBlock;
    /// <summary>
    /// Parallel to rendMain. A renderer for which SetEmissionTex found no texture keeps a null
    /// entry, and EnableInsideLight skips it.
    /// </summary>
    MaterialPropertyBlock[] mainPropBlockArray;
    Renderer rend;
    Renderer[] rendMain;
    int _Illum;
    int _Emission;
    Color emissionColor;

    public bool train_brakeable = true;
    public bool insidelight_status = false;
    bool emission_tex_is_set;

    /// <summary>
    /// Minimap colors by owner: dummy green, free blue, selected free orange, main red. Awake
    /// brightens the two free colors when the wagon sits under a MainTrain.
    /// </summary>
    Color color_dummy = new Color(0f, 0.36f, 0f, 1f);
    Color color_free = new Color(0f, 0f, 0.8f, 1f);
    Color color_free_selected = new Color(1f, 0.5f, 0f, 1f);
    Color color_main = new Color(1f, 0f, 0f, 1f);

    /// <summary>
    /// 0 main, 1 free, 2 dummy. It is always set together with the collision delegate, and
    /// ForceCollide, Reload, OnTriggerStay, set_color_by_collision_type and other wagons'
    /// collision_Free read it.
    /// </summary>
    public byte collision_type;
    public byte userType;
    /// <summary>
    /// Stays 7 when no name pattern in Awake matches, and Awake forces 7 for any wagon under a
    /// MainTrain.
    /// </summary>
    public byte type = 7;
    public float explosiable = 1f;
    public int cargoType;
    public float cargoLoaded = 1f;
    /// <summary>
    /// Either 1 or -1. It picks which end's lights and snowplow are used, and -1 swaps the couple
    /// sides.
    /// </summary>
    public int reversed_int = 1;
    public int repair_mass_limit = -1;
    public int speed_limit = -1;

    public int force_texture_version = -1;

    /// <summary>
    /// Called from OnCollisionEnter and OnCollisionStay, so it must be assigned in Start or by a
    /// set_ method before the first contact.
    /// </summary>
    delegate void delegate_collision();
    delegate_collision collision;

    public bool allow_door_open;
    public bool with_doors_for_dummy;
    Transform[] doors_trans;
    /// <summary>
    /// +1 or -1 per door, compared against station_side_cur, where 0 selects both sides.
    /// </summary>
    int[] doors_side;
    /// <summary>
    /// Sideways offset of 0.1 that door_animation_type_2 applies in the first third of door_anim.
    /// </summary>
    Vector3[] door_outside_pos;
    bool doors_side_invert;
    public bool doors_status;
    public bool doors_moving;
    public float door_anim;
    public Vector3[] door_start_pos;
    Vector3[] door_end_pos;
    /// <summary>
    /// Its sign picks the 75 or -75 degree swing in door_animation_type_1.
    /// </summary>
    float[] door_mult;
    public int station_side_cur;
    float door_open_ampl = 0.1f;
    public float door_open_ampl_mult = 1f;
    Quaternion door_rot = Quaternion.AngleAxis(75f, Vector3.up);
    Quaternion door_rot_inverse = Quaternion.AngleAxis(-75f, Vector3.up);
    Quaternion identity = Quaternion.identity;
    public float repair_mode_sign = 1f;

    /// <summary>
    /// A single instance reused by each RepairTrackDummy run that skips the animation.
    /// </summary>
    WaitForSeconds delay_5sec = new WaitForSeconds(5f);

    public delegate void delegate_door_animation();
    /// <summary>
    /// init_doors sets this from door_open_type; it stays null on wagons without doors.
    /// </summary>
    public delegate_door_animation door_animation;

    /// <summary>
    /// Returns the wagon to its own FreeTrain while that controller is enabled, otherwise hands it
    /// to the global main train. ft must be non-null, and Start sets it only when the wagon sits
    /// under a FreeTrain.
    /// </summary>
    public void re_set_collision_func()
    {
        ftcur = ft; //free train is must have exact object, not mirror
        if (ftcur.enabled)
        {
            collision = new delegate_collision(collision_Free);
            collision_type = 1;
        }
        else
        {
            mtcur = objgen.maintrain; //free train is unassigned, but must have exact not mirrot object
            collision = new delegate_collision(collision_Main);
            collision_type = 0;
        }
    }
    /// <summary>
    /// Chooses the first owner. With basetrain true it uses this wagon's own MainTrain, so
    /// mt_this_train must exist; otherwise it uses its own FreeTrain.
    /// </summary>
    public void set_collision_at_start_to_maintrain(bool basetrain)
    {
        if (basetrain)
        {
            mtcur = mt_this_train;
            collision = new delegate_collision(collision_Main);
            collision_type = 0;
        }
        else
        {
            ftcur = ft; //free train is must have exact object, not mirror
            collision = new delegate_collision(collision_Free);
            collision_type = 1;
        }
    }
    /// <summary>
    /// Only the delegate and type change and mtcur is kept, so mtcur must already point at a
    /// MainTrain.
    /// </summary>
    public void set_collision_func_to_main()
    {
        collision = new delegate_collision(collision_Main);
        collision_type = 0;
    }
    public void set_collision_func_to_main_global()
    {
        mtcur = objgen.maintrain;
        collision = new delegate_collision(collision_Main);
        collision_type = 0;
    }
    public void set_collision_func_to_free()
    {
        ftcur = objgen.maintrain.freetrainMirror; //is set everytime when free train is click / when the train is collided
        collision = new delegate_collision(collision_Free);
        collision_type = 1;
    }
    /// <summary>
    /// Keeps the current ftcur, so it must already be assigned.
    /// </summary>
    public void set_collision_func_to_free_simple()
    {
        collision = new delegate_collision(collision_Free);
        collision_type = 1;
    }
    /// <summary>
    /// Needs dt, which Start sets only for wagons under a DummyTrain.
    /// </summary>
    public void set_collision_func_to_dummy()
    {
        collision = new delegate_collision(collision_Dummy);
        collision_type = 2;
    }

    /// <summary>
    /// Marks the wagon as crashed without telling any train, so later contacts only damp its speed.
    /// </summary>
    public void SetCollidedProperties()
    {
        rb.useGravity = true;
        collided = true;
    }
    /// <summary>
    /// Crashes the wagon under its DummyTrain regardless of collision_type. It cuts velocity to a
    /// tenth, enables gravity, flags the wagon and train in dt and calls dt.collision_crash. The
    /// hard-hit sound plays only if dt.near_main_status is already true; otherwise
    /// dt.set_near_main() is called instead.
    /// </summary>
    public void ForceCollideDummy()
    {
        rb.velocity *= 0.1f;
        rb.useGravity = true;
        dt.wagon_collided[index] = true;
        dt.train_collided = true;
        collided = true;

        dt.collision_crash(index);

        if(dt.near_main_status)
            audiomanager.Play_Positional_Sound(audiomanager.hit_hard, transform.position, max_sound_distance, Random.Range(0.6f, 0.9f));
        else
            dt.set_near_main();

        // Random effect point along the wagon, 0 to second_axis + third_axis forward and 1 or 2
        // units up. Random.Range with int arguments excludes the upper bound 3.
        col_point = transform.position + (Random.Range(0f, second_axis + third_axis) * transform.forward) + ((float)Random.Range(1, 3) * transform.up);
        Crash_FX.FX.set_to_gamobject(gameObject, col_point, explosiable);
    }

    /// <summary>
    /// Same crash for the main-train owner, but it does nothing unless collision_type is 0. The
    /// hard-hit sound always plays here.
    /// </summary>
    public void ForceCollide()
    {
        if (collision_type != 0)
            return;

        rb.velocity *= 0.1f;
        rb.useGravity = true;
        mtcur.wagon_collided[index] = true;
        mtcur.train_collided = true;
        collided = true;

        mtcur.collision_crash(index);

        audiomanager.Play_Positional_Sound(audiomanager.hit_hard, transform.position, max_sound_distance, Random.Range(0.6f, 0.9f));
        col_point = transform.position + (Random.Range(0f, second_axis + third_axis) * transform.forward) + ((float)Random.Range(1, 3) * transform.up);
        Crash_FX.FX.set_to_gamobject(gameObject, col_point, explosiable);
    }

    /// <summary>
    /// Classifies the latest contact for a MainTrain owner. The angle between the contact normal
    /// and the wagon direction sets an impulse threshold. Above that threshold the wagon crashes
    /// and is flagged in mtcur; otherwise mtcur gets a soft collision together with the other
    /// object and the point.
    /// </summary>
    void collision_Main()
    {
        // A wagon already flagged in the train is skipped, so a crash is reported once even while
        // contacts continue.
        if (mtcur.wagon_collided[index])
            return;

        wagon_dir = mtcur.wagon_dir[index]; //get the actual local vector
        // Folds the angle into 0..90: 0 when the normal is parallel or opposite to wagon_dir, 90
        // when perpendicular. Angle(...) of 10 gives 10, 100 gives 80, 160 gives 20.
        angle = 90f - Mathf.Abs(Vector3.Angle(col_normal, wagon_dir) - 90f);
        // Example: a folded angle of 10 needs more than 1000 to crash, 20 needs more than 75, and
        // 80 passes the 70 check below so more than 3 is enough.
        cur_imp = angle > angle_tresh ? low_imp : hi_imp;
        if (angle > 70f) //collision on front|rear side
            cur_imp = 3f;

        if (imp > cur_imp)
        {
            // Cutting velocity to 10% and enabling gravity lets the body drop after the crash. The
            // flags stop further classification of contacts.
            rb.velocity *= 0.1f;
            rb.useGravity = true;
            mtcur.wagon_collided[index] = true;
            mtcur.train_collided = true;
            collided = true;

            mtcur.collision_crash(index);

            if(collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_hard, col_point, max_sound_distance, Mathf.Lerp(0.3f, 0.7f, Mathf.InverseLerp(cur_imp, cur_imp * 5f, imp)));

            // The effect sits one unit along the contact normal from the contact point.
            Crash_FX.FX.set_to_gamobject(gameObject, col_point + col_normal, explosiable);
        }
        else
        {
            // Below the threshold the train handles a soft collision and receives the object and
            // point the wagon touched.
            mtcur.collision(index);
            mtcur.collision_gameobject = col_gameObject;
            mtcur.collision_pos = col_point;
            if (collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_soft, col_point, max_sound_distance, Mathf.Lerp(0f, 0.5f, Mathf.InverseLerp(0f, cur_imp, imp)));
        }
    }

    /// <summary>
    /// Same classification as collision_Main with dt as owner. The soft branch passes only the
    /// index, with no object or point.
    /// </summary>
    void collision_Dummy()
    {
        if (dt.wagon_collided[index])
            return;

        wagon_dir = dt.wagon_dir[index];
        angle = 90f - Mathf.Abs(Vector3.Angle(col_normal, wagon_dir) - 90f);
        cur_imp = angle > angle_tresh ? low_imp : hi_imp;
        if (angle > 70f)
            cur_imp = 3f;
        if (imp > cur_imp)
        {
            rb.velocity *= 0.1f;
            rb.useGravity = true;
            dt.wagon_collided[index] = true;
            collided = true;
            dt.train_collided = true;

            dt.collision_crash(index);

            if (collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_hard, col_point, max_sound_distance, Mathf.Lerp(0.3f, 0.7f, Mathf.InverseLerp(cur_imp, cur_imp * 5f, imp)));

            Crash_FX.FX.set_to_gamobject(gameObject, col_point + col_normal, explosiable);
        }
        else
        {
            dt.collision(index);
            if (collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_soft, col_point, max_sound_distance, Mathf.Lerp(0f, 0.5f, Mathf.InverseLerp(0f, cur_imp, imp)));
        }
    }

    /// <summary>
    /// Like collision_Main but with the wider 20 degree limit. A crash also flags mt_this_train
    /// when the wagon belongs to a MainTrain. A soft hit records in ftcur whether the other body
    /// was a wagon owned by a main train.
    /// </summary>
    void collision_Free()
    {
        if (ftcur.wagon_collided[index])
            return;

        wagon_dir = ftcur.wagon_dir[index];
        angle = 90f - Mathf.Abs(Vector3.Angle(col_normal, wagon_dir) - 90f);
        cur_imp = angle > angle_tresh_ft ? low_imp : hi_imp;
        if (angle > 70f)
            cur_imp = 3f;

        if (imp > cur_imp)
        {
            rb.velocity *= 0.1f;
            rb.useGravity = true;
            ftcur.wagon_collided[index] = true;
            ftcur.train_collided = true;
            collided = true;

            ftcur.collision_crash(index);

            if (is_mt_train)
                mt_this_train.train_collided = true;

            if (collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_hard, col_point, max_sound_distance, Mathf.Lerp(0.3f, 0.7f, Mathf.InverseLerp(cur_imp, cur_imp * 5f, imp)));

            Crash_FX.FX.set_to_gamobject(gameObject, col_point + col_normal, explosiable);
        }
        else
        {
            ftcur.collision(index);
            ftcur.last_collided_with_main = false;
            // Awake tags objects carrying this component as "wagon" once it passes the objects
            // check, which is what GetComponent here relies on.
            if (col_gameObject.CompareTag("wagon") && col_gameObject.GetComponent<TrainCollisionMain>().collision_type == 0) //collision with regular main train
                ftcur.last_collided_with_main = true;

            if(collision_enter)
                audiomanager.Play_Positional_Sound(audiomanager.hit_soft, col_point, max_sound_distance, Mathf.Lerp(0f, 0.5f, Mathf.InverseLerp(0f, cur_imp, imp)));
        }
    }

    /// <summary>
    /// Runs before Start and prepares what Start uses: the minimap box and its property block, the
    /// audio manager, index, default mass and the wagon type. Without an "objects" GameObject it
    /// stops after lights and couple objects, and Start then returns early too.
    /// </summary>
    void Awake() //были проблемы с Awake, в результате которых объекты могли назначены неверно (в основном у вагонов). Это исправлено в Start
    {
        // Lights are set up only when the first child holds Light or Light_Red; otherwise lights
        // stays null.
        if (transform.GetChild(0).transform.Find("Light") != null || transform.GetChild(0).transform.Find("Light_Red") != null)
            SetLights();

        if (coupleObjs != null)
        {
            if (coupleObjs.Length != 0)
                coupleActionIsRequired = true;
            else
                coupleObjs = null;
        }

        if (GameObject.Find("objects") == null)
            return;

        // Minimap box sized to the wagon. With axes 2, 12 and 2 the depth is 15.5, placed at local
        // z 6 and 3 units up.
        GameObject newcell = Instantiate(Resources.Load("minimap_cube")) as GameObject;
        newcell.transform.parent = transform;
        newcell.transform.localScale = new Vector3(4f, 5f, first_axis + second_axis + third_axis - 0.5f);
        newcell.transform.localPosition = new Vector3(0f, 3f, second_axis / 2f);
        newcell.transform.localRotation = Quaternion.identity;
        rend = newcell.GetComponent<Renderer>();
        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);

        audiomanager = GameObject.Find("AudioManager").GetComponent<AudioManager>();
        max_sound_distance = audiomanager.max_main_sound_distance;

        collided = false;
        collision_enter = false;
        gameObject.tag = "wagon";
        // The sibling order under the train object therefore decides which slot of the train
        // arrays this wagon uses.
        index = transform.GetSiblingIndex();
        // A zero or unset mass falls back to 40000.
        if (mass < 0.001f)
            mass = 40000f;

        mt_this_train = GetComponentInParent<MainTrain>();
        if (mt_this_train != null)
        {
            is_mt_train = true;

            // Brightens the free colors by 0.2 per channel; the blue (0, 0, 0.8) becomes (0.2,
            // 0.2, 1.0) in rgb.
            Color addit = new Color(0.2f,0.2f,0.2f);
            color_free += addit;
            color_free_selected += addit;
        }

        // Later matches override earlier ones. A vagon_cisterna name first draws explosiable from
        // 0.1 to 10 through cistern and then gets type 2, and vagon_kritii gets both the random
        // explosiable and type 0.
        if (name.Contains("poluvagon"))
            explosiable = 0f;
        if (name.Contains("kritii"))
            explosiable = Random.Range(0f, 0.5f);
        if (name.Contains("cistern"))
            explosiable = Random.Range(0.1f, 10f);
        if (name.Contains("vagon_kritii"))
        {
            type = 0;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_poluvagon"))
        {
            type = 1;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_cisterna"))
        {
            type = 2;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_platforma"))
        {
            type = 3;
            allow_random_reverse = false;
        }
        if (name.Contains("vagon_hopper"))
        {
            type = 4;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_passagirskiy"))
        {
            type = 5;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_lesovoz"))
        {
            type = 6;
            allow_random_reverse = true;
        }
        if (name.Contains("vagon_refrijirator"))
        {
            type = 7;
            allow_random_reverse = true;
        }
        if (mt_this_train != null)
            type = 7; // постоянная usertype на главном поезде
        userType = (byte)type;

        // Animator order matches snoplowAnim: plug then plug_niz for Plug_1, then the same for
        // Plug_2. snowplow[0] and snowplow[1] follow Plug_1 and Plug_2.
        if (snowplow_wagon)
        {
            snoplowAnim = new float[4];
            snoplowAnimator = new Animator[4];
            snoplowAnimator[0] = transform.GetChild(0).transform.Find("Plug_1").transform.Find("sdpm2_plug").GetComponent<Animator>();
            snoplowAnimator[1] = transform.GetChild(0).transform.Find("Plug_1").transform.Find("sdpm2_plug_niz").GetComponent<Animator>();
            snoplowAnimator[2] = transform.GetChild(0).transform.Find("Plug_2").transform.Find("sdpm2_plug").GetComponent<Animator>();
            snoplowAnimator[3] = transform.GetChild(0).transform.Find("Plug_2").transform.Find("sdpm2_plug_niz").GetComponent<Animator>();
            snowplowAnimatorID = Animator.StringToHash("OpenCloseValue");

            snowplow = new Snowplow[2];
            snowplow[0] = transform.GetChild(0).transform.Find("Plug_1").transform.Find("Dynamic_System").GetComponent<Snowplow>();
            snowplow[1] = transform.GetChild(0).transform.Find("Plug_2").transform.Find("Dynamic_System").GetComponent<Snowplow>();
        }
        // Starts in the ready pair, crane 0 and cargo 1, which StartRepairTrack requires.
        if (track_repair_wagon)
        {
            strelaAnim = 0f;
            strelaAnimator = GetComponent<Animator>();
            strelaAnimatorID = Animator.StringToHash("animValue");

            reloadAnim = 1f;
            reloadAnimatorID = Animator.StringToHash("reloadValue");
        }
    }
    /// <summary>
    /// Owners are tested in the order main, dummy, free, and each match overrides the previous one.
    /// A wagon under a FreeTrain that is not base_train ends with collision_Free even if it also
    /// matched the main or dummy test. The free case sets no color, and the final SetPropertyBlock
    /// applies whatever color propBlock holds.
    /// </summary>
    void Start()
    {
        if (GameObject.Find("objects") == null)
            return;

        rb = GetComponent<Rigidbody>();
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();

        if (mt_this_train == objgen.maintrain)
        {
            mtcur = mt_this_train;
            collision = new delegate_collision(collision_Main);
            propBlock.SetColor("_Color", color_main);
            collision_type = 0;
        }

        dt = GetComponentInParent<DummyTrain>();
        if (dt != null)
        {
            collision = new delegate_collision(collision_Dummy);
            propBlock.SetColor("_Color", color_dummy);
            collision_type = 2;

            if (dt.is_electric) //diasble pantograf collider
            {
                // Only the first BoxCollider found under the model is checked, and it is disabled
                // only when it is named pantograf.
                BoxCollider col = transform.GetChild(0).GetComponentInChildren<BoxCollider>();
                if (col && col.name == "pantograf")
                    col.enabled = false;
            }
        }

        ft = GetComponentInParent<FreeTrain>();
        ftcur = ft;
        if (ft != null)
        {
            if (!ft.base_train)
            {
                collision = new delegate_collision(collision_Free);
                collision_type = 1;
            }
        }
        rend.SetPropertyBlock(propBlock);
    }

    /// <summary>
    /// Repaints the minimap box from collision_type. Other values, or rend cleared by OnDestroy,
    /// leave it unchanged.
    /// </summary>
    public void set_color_by_collision_type()
    {
        if(rend!=null)
            switch (collision_type)
            {
                case 0:
                    propBlock.SetColor("_Color", color_main);
                    rend.SetPropertyBlock(propBlock);
                    break;
                case 1:
                    propBlock.SetColor("_Color", color_free);
                    rend.SetPropertyBlock(propBlock);
                    break;
                case 2:
                    propBlock.SetColor("_Color", color_dummy);
                    rend.SetPropertyBlock(propBlock);
                    break;
            }
    }
    public void set_free_to_defaultcolor()
    {
        if (rend != null)
        {
            propBlock.SetColor("_Color", color_free);
            rend.SetPropertyBlock(propBlock);
        }
    }
    /// <summary>
    /// Unlike the default and main setters, this and set_to_dummy_color need rend to be set.
    /// </summary>
    public void set_free_to_selectedcolor()
    {
        propBlock.SetColor("_Color", color_free_selected);
        rend.SetPropertyBlock(propBlock);
    }
    public void set_to_dummy_color()
    {
        propBlock.SetColor("_Color", color_dummy);
        rend.SetPropertyBlock(propBlock);
    }
    public void set_free_to_maincolor()
    {
        if (rend != null)
        {
            propBlock.SetColor("_Color", color_main);
            rend.SetPropertyBlock(propBlock);
        }
    }
    /// <summary>
    /// Loads an interior emission texture for the wagon body and each door renderer. Each texture
    /// is tinted with a random warm or cool color, or black when enable is false. It needs
    /// doors_trans from init_doors or init_doors_for_dummy and returns otherwise, and it sets the
    /// flag EnableInsideLight checks.
    /// </summary>
    public void SetEmissionTex(bool enable, bool warmEmissionColor)
    {
        if (doors_trans == null)
            return;

        emission_tex_is_set = true;

        Texture newEmission;
        string texturesPath = "textures\\trains\\";
        string texName;

        emissionColor = Color.white;
        if (warmEmissionColor)
        {
            // Example: Random.value 0.5 gives addA 0.65, so the color is (1, 1, 0.35).
            float addA = 0f + (Random.value * 0.7f) + 0.3f; //range 0.3-1
            emissionColor.b -= addA;
        }
        else
        {
            // Example: Random.value 0.5 gives addA 0.75, so red drops to 0.25 and green to 0.7,
            // giving (0.25, 0.7, 1).
            float addA = 0.5f + (Random.value * 0.5f);
            emissionColor.r -= addA;
            emissionColor.g -= addA * 0.4f;
        }
        _Illum = Shader.PropertyToID("_Illum");
        _Emission = Shader.PropertyToID("_Emission");

        // Slot 0 is the wagon body and slots 1 onward follow doors_trans.
        rendMain = new Renderer[doors_trans.Length + 1]; //+1 to get the wagon body
        mainPropBlockArray = new MaterialPropertyBlock[doors_trans.Length + 1];

        // Checks at most the first three children of the model and takes the first whose name
        // contains neither hull nor pantograf.
        for (int i = 0; i < 3; i++)
            if (!transform.GetChild(0).GetChild(i).name.Contains("hull") && !transform.GetChild(0).GetChild(i).name.Contains("pantograf"))
            {
                rendMain[0] = transform.GetChild(0).GetChild(i).GetComponentInChildren<Renderer>(); //get the wagon body
                break;
            }
        for (int j = 1; j < rendMain.Length; j++)
            rendMain[j] = doors_trans[j - 1].GetComponentInChildren<Renderer>();

        for (int j = 0; j < rendMain.Length; j++)
        {
            // Texture name is the parent's name cut at the first space, so "r2 (1)" becomes "r2".
            texName = rendMain[j].transform.parent.name;
            if (texName.Contains(" "))
                texName = texName.Substring(0, texName.IndexOf(" "));
            // Door renderers instead use the name of the model's first child, found three levels
            // up or two when that child is named parent, and map it to a shared door texture. The
            // first match wins: red is tested before r200, and r200 before r2, which every r200
            // name also contains.
            if (rendMain[j].name.Contains("dver"))
            {
                bool stop = false;
                texName = rendMain[j].transform.parent.parent.parent.GetChild(0).name;
                if (texName == "parent")
                    texName = rendMain[j].transform.parent.parent.GetChild(0).name;

                if (texName.Contains("red"))
                {
                    texName = "r200_dveri_red";
                    stop = true;
                }
                if (texName.Contains("r200") && !stop)
                {
                    texName = "r200_dveri";
                    stop = true;
                }
                if (texName.Contains("d1") && !stop)
                {
                    texName = "d1_golovnoi";
                    stop = true;
                }
                if (texName.Contains("r2") && !stop)
                {
                    texName = "r2_doors";
                    stop = true;
                }
                if (texName.Contains("ed4m") && !stop)
                {
                    texName = "ed4m_doors";
                    stop = true;
                }
                if (texName.Contains("sr3") && !stop)
                {
                    texName = "sr3_dveri";
                    stop = true;
                }
                if (texName.Contains("dr1") && !stop)
                {
                    texName = "dr1_pricepnoi";
                    stop = true;
                }
            }

            // A missing resource leaves newEmission null, and that renderer keeps a null block.
            newEmission = Resources.Load(texturesPath + "emission\\" + texName + "_emission") as Texture;

            if (newEmission != null)
            {
                mainPropBlockArray[j] = new MaterialPropertyBlock();
                rendMain[j].GetPropertyBlock(mainPropBlockArray[j]);
                mainPropBlockArray[j].SetTexture(_Illum, newEmission);
                if(enable)
                    mainPropBlockArray[j].SetColor(_Emission, emissionColor);
                else
                    mainPropBlockArray[j].SetColor(_Emission, Color.black);

                rendMain[j].SetPropertyBlock(mainPropBlockArray[j]);
            }
        }
    }
    /// <summary>
    /// Switches emission between emissionColor and black on every renderer that got a texture. It
    /// acts only after SetEmissionTex has run and only when the requested state differs from
    /// insidelight_status.
    /// </summary>
    public void EnableInsideLight(bool insideLightStatusParent)
    {
        if (!emission_tex_is_set)
            return;

        if (insidelight_status != insideLightStatusParent)
        {
            if (insideLightStatusParent)
                for (int i = 0; i < rendMain.Length; i++)
                {
                    if (mainPropBlockArray[i] == null)
                        continue;
                    mainPropBlockArray[i].SetColor(_Emission, emissionColor);
                    rendMain[i].SetPropertyBlock(mainPropBlockArray[i]);
                }
            else for (int i = 0; i < rendMain.Length; i++)
                {
                    if (mainPropBlockArray[i] == null)
                        continue;
                    mainPropBlockArray[i].SetColor(_Emission, Color.black);
                    rendMain[i].SetPropertyBlock(mainPropBlockArray[i]);
                }

            insidelight_status = insideLightStatusParent;
        }
    }

    /// <summary>
    /// Sets both crane values and pushes them to the animator; GetRepairWagonParams reads the same
    /// pair back.
    /// </summary>
    public void SetRepairWagonParams(float _strelaAnim, float _reloadAnim)
    {
        strelaAnim = _strelaAnim;
        reloadAnim = _reloadAnim;
        StrelaAnim(strelaAnim);
        ReloadAnim(reloadAnim);
    }
    public void GetRepairWagonParams(out float _strelaAnim, out float _reloadAnim)
    {
        _strelaAnim = strelaAnim;
        _reloadAnim = reloadAnim;
    }
    public bool IsRepairWagonCargoLoaded()
    {
        return reloadAnim > 0.999f;
    }
    /// <summary>
    /// Invoke finds the method by its name string after 0.1 s, so renaming
    /// ResumeRepairWagonAnimation breaks this call without a compile error; the dummy variant below
    /// works the same way.
    /// </summary>
    public void ResumeRepairWagonAnimationInvoke()
    {
        Invoke("ResumeRepairWagonAnimation", 0.1f);
    }
    public void ResumeRepairWagonAnimationInvokeDummy()
    {
        Invoke("ResumeRepairWagonAnimationDummy", 0.1f);
    }
    /// <summary>
    /// Resumes a main-train repair only when the wagon is main-owned and the train has not crashed.
    /// A damage object must be found near the repair wagon position returned by the train.
    /// </summary>
    void ResumeRepairWagonAnimation()
    {
        if (collision_type == 0)
        {
            if (mt_this_train.train_collided) //и вообще нет остановки
                return;

            int pathpoint_wagon;
            Vector3 pos = mt_this_train.GetTrackRepairWagonPos(out pathpoint_wagon);
            int obj_num = TrackDamage.TD.FindNearTrackDamageObj(pos, pathpoint_wagon);

            // Only a repair left part way, strictly between 0 and 1, restarts, and RepairTrack
            // continues from the current strelaAnim.
            if (obj_num != -1 && strelaAnim > 0.0f && strelaAnim < 1.0f)
                StartCoroutine(RepairTrack(obj_num));
        }
    }
    /// <summary>
    /// Restarts the dummy repair on dt's stored target unless this wagon has crashed; -1 means
    /// there is no target.
    /// </summary>
    void ResumeRepairWagonAnimationDummy()
    {
        if (collided)
            return;

        if (dt.target_obj_num != -1)
            StartCoroutine(RepairTrackDummy(dt.target_obj_num, dt.near_main_status));
    }

    /// <summary>
    /// StopAllCoroutines halts every coroutine on this component, including a running repair or
    /// reload, and then sets the ready pair (0, 1).
    /// </summary>
    public void RestartTrackRepairWagon()
    {
        StopAllCoroutines();
        StrelaAnim(0f);
        ReloadAnim(1f);
    }

    /// <summary>
    /// Starts only from the ready pair: crane at 0 and cargo loaded.
    /// </summary>
    public void StartRepairTrack(int damageObjNum)
    {
        if (strelaAnim < 0.001f && reloadAnim > 0.999f)
            StartCoroutine(RepairTrack(damageObjNum));
    }
    /// <summary>
    /// Needs mt_this_train. It waits a frame, removes the bot target, waits again, then applies
    /// brake_force as crash_brake_force, empties the cargo and raises strelaAnim frame by frame. A
    /// crash ends it early and leaves crash_brake_force set. On completion it removes the damage,
    /// resets the block speed limit, and a frame later closes the slider and reports completion.
    /// </summary>
    IEnumerator RepairTrack(int damageObjNum) //default strela animation in 5 sec, like in damages. Speed limit set back to default after repair.
    {
        yield return null;

        TrackDamage.TD.RemoveBotFromTarget(damageObjNum); //prevent another bot to go here while the wagon is repairing

        yield return null;

        mt_this_train.crash_brake_force = mt_this_train.brake_force; // гидротормоз!

        // A rate, not a length: a 5 s first clip gives 0.2 per second, so anim goes from 0 to 1 in
        // 5 s.
        float animLength = 1f / (strelaAnimator.runtimeAnimatorController.animationClips[0].length);

        controls.CTRL.repair_slider_control(0f, true, LocalDictionary.dictionary["repair"]);
        controls.CTRL.track_repair_in_progress = true;

        ReloadAnim(0f); //shutdown the crane until repair is completed

        //AudioManager
        audiomanager.Play_Positional_Sound(audiomanager.track_repair, transform.position, max_sound_distance, 1f, strelaAnim / animLength);
        // The sound call above passes strelaAnim / animLength, which equals strelaAnim times the
        // clip length: 0.4 of a 5 s clip gives 2, and a fresh start gives 0.
        controls.CTRL.TrackRepairStatusLamp(true);

        float anim = strelaAnim;
        while (anim < 1.0f)
        {
            controls.CTRL.repair_slider_control(anim, true, "");
            StrelaAnim(anim);

            if (collided) //остановка на поврежденном месте
            {
                controls.CTRL.repair_slider_control(anim, false, "");
                controls.CTRL.track_repair_in_progress = false;
                yield break;
            }

            // Time.deltaTime keeps the pace independent of frame rate. The opacity value 5 - anim
            // * 5 stays at or above 1 until anim reaches 0.8 and reaches 0 at 1; anim 0.9 gives
            // 0.5.
            anim += Time.deltaTime * animLength;
            TrackDamage.TD.SetOpacity(damageObjNum, 5f - anim * 5f);

            yield return null;
        }
        controls.CTRL.repair_slider_control(1f, true, "");
        StrelaAnim(1f);
        TrackDamage.TD.SetOpacity(damageObjNum, 0f);
        TrackDamage.TD.RemoveTrackDamage(damageObjNum, false);
        mt_this_train.ResetSpeedLimitAtBlock();
        // The brake is released only when no crash happened while finishing.
        if (!collided)
            mt_this_train.crash_brake_force = 0f;

        yield return null;

        controls.CTRL.repair_slider_control(1f, false, "");
        controls.CTRL.TrackReapairComplete();
        controls.CTRL.track_repair_in_progress = false;
        controls.CTRL.TrackRepairStatusLamp(false);
    }

    public void StartRepairTrackDummy(int damageObjNum, bool near_main_status)
    {
        if (strelaAnim < 0.001f && reloadAnim > 0.999f)
            StartCoroutine(RepairTrackDummy(damageObjNum, near_main_status));
    }
    /// <summary>
    /// Dummy version with no control panel or brake. With near_main_status it animates like
    /// RepairTrack and stops on a crash; otherwise it sets the crane to 1 and waits 5 s. Both paths
    /// then remove the damage with the true flag, and the reloadAnim of 0 makes NeedReload true
    /// afterwards.
    /// </summary>
    IEnumerator RepairTrackDummy(int damageObjNum, bool near_main_status)
    {
        yield return null;

        ReloadAnim(0f);

        if (near_main_status)
        {
            float animLength = 1f / (strelaAnimator.runtimeAnimatorController.animationClips[0].length);

            //AudioManager
            audiomanager.Play_Positional_Sound(audiomanager.track_repair, transform.position, max_sound_distance, 1f, strelaAnim / animLength);
            
            float anim = strelaAnim;
            while (anim < 1.0f)
            {
                StrelaAnim(anim);
                if (collided) //остановка на поврежденном месте
                    yield break;

                anim += Time.deltaTime * animLength;
                TrackDamage.TD.SetOpacity(damageObjNum, 5f - anim * 5f);

                yield return null;
            }
            StrelaAnim(1f);
        }
        else
        {
            StrelaAnim(1f);
            yield return delay_5sec;
        }
        
        yield return null;

        TrackDamage.TD.SetOpacity(damageObjNum, 0f);
        TrackDamage.TD.RemoveTrackDamage(damageObjNum, true);
    }

    /// <summary>
    /// Starts only after a finished repair, with the crane at 1 and the cargo not yet full.
    /// </summary>
    public void StartReload()
    {
        if (strelaAnim > 0.999f && reloadAnim < 1f)
            StartCoroutine(Reload());
    }
    public bool NeedReload()
    {
        if (strelaAnim > 0.999f && reloadAnim < 1f)
            return true;
        return false;
    }
    /// <summary>
    /// Needs mt_this_train. It refills reloadAnim from its current value at the second clip's rate.
    /// A crash, train speed above 0.01, body speed above 0.1 units per second (sqrMagnitude 0.01)
    /// or loss of main ownership aborts it and keeps the partial value, so a later StartReload
    /// continues from there. Completion returns the crane to 0, giving the ready pair.
    /// </summary>
    IEnumerator Reload()
    {
        float animLength = 1f / (strelaAnimator.runtimeAnimatorController.animationClips[1].length);
        float anim = reloadAnim;

        controls.CTRL.repair_slider_control(0f, true, LocalDictionary.dictionary["cargoload"]);

        while (anim < 1f)
        {
            controls.CTRL.repair_slider_control(anim, true, "");

            ReloadAnim(anim);

            if (collided || mt_this_train.speed > 0.01f || collision_type != 0 || rb.velocity.sqrMagnitude > 0.01f) //stopped
            {
                controls.CTRL.repair_slider_control(anim, false, "");
                yield break;
            }

            anim += Time.deltaTime * animLength;

            yield return null;
        }
        StrelaAnim(0f);
        controls.CTRL.repair_slider_control(1f, true, "");
        ReloadAnim(1f);

        yield return null;
        controls.CTRL.repair_slider_control(1f, false, "");
    }
    public void StartReloadDummy(bool near_main_status)
    {
        if (strelaAnim > 0.999f && reloadAnim < 1f)
            StartCoroutine(ReloadDummy(near_main_status));
    }
    /// <summary>
    /// With near_main_status the refill is animated and stops on a crash; otherwise it jumps
    /// straight to the ready pair (0, 1).
    /// </summary>
    IEnumerator ReloadDummy(bool near_main_status)
    {
        yield return null;
        
        if (near_main_status)
        {
            float animLength = 1f / (strelaAnimator.runtimeAnimatorController.animationClips[1].length);
            float anim = reloadAnim;

            while (anim < 1f)
            {
                ReloadAnim(anim);

                if (collided) //остановка на поврежденном месте
                    yield break;

                anim += Time.deltaTime * animLength;

                yield return null;
            }
        }
        StrelaAnim(0f);
        ReloadAnim(1f);
    }

    /// <summary>
    /// Writes the field and the animator parameter together, so the guards that read strelaAnim
    /// match the pose shown.
    /// </summary>
    public void StrelaAnim(float animValue)
    {
        strelaAnim = animValue;
        strelaAnimator.SetFloat(strelaAnimatorID, animValue);
    }
    public void ReloadAnim(float animValue)
    {
        reloadAnim = animValue;
        strelaAnimator.SetFloat(reloadAnimatorID, animValue);
    }

    /// <summary>
    /// Updates one plug, index 0 or 1, only in the direction of animToState. When opening (above
    /// 0.999) Max keeps the larger value; when closing, Min keeps the smaller. With a stored 0.4,
    /// an input of 0.3 while opening keeps 0.4, and while closing gives 0.3.
    /// </summary>
    public void SnoplowAnim(float animPlugValue, float animPlugNizValue, int index, float animToState)
    {
        if (animToState > 0.999f)
        {
            snoplowAnim[index * 2] = Mathf.Max(snoplowAnim[index * 2], animPlugValue);
            snoplowAnim[1 + index * 2] = Mathf.Max(snoplowAnim[1 + index * 2], animPlugNizValue);
        }
        else
        {
            snoplowAnim[index * 2] = Mathf.Min(snoplowAnim[index * 2], animPlugValue);
            snoplowAnim[1 + index * 2] = Mathf.Min(snoplowAnim[1 + index * 2], animPlugNizValue);
        }

        snowplow[index].SetScale(snoplowAnim[index * 2]);

        // Exact comparisons: only values of exactly 1 or 0 switch the snowplow, and anything in
        // between leaves its state as it was.
        if (snoplowAnim[1 + index * 2] == 1f)
            snowplow[index].EnableSnoplow(true);
        if (snoplowAnim[1 + index * 2] == 0f)
            snowplow[index].EnableSnoplow(false);

        snoplowAnimator[index * 2].SetFloat(snowplowAnimatorID, snoplowAnim[index * 2]);
        snoplowAnimator[1 + index * 2].SetFloat(snowplowAnimatorID, snoplowAnim[1 + index * 2]);
    }

    /// <summary>
    /// Sets all four values directly, without the Max/Min rule, and enables each snowplow from its
    /// second value.
    /// </summary>
    public void SetSnowplowAnim(float anim0, float anim1, float anim2, float anim3)
    {
        snoplowAnim[0] = anim0;
        snoplowAnim[1] = anim1;
        snoplowAnim[2] = anim2;
        snoplowAnim[3] = anim3;

        snoplowAnimator[0].SetFloat(snowplowAnimatorID, snoplowAnim[0]);
        snoplowAnimator[1].SetFloat(snowplowAnimatorID, snoplowAnim[1]);
        snoplowAnimator[2].SetFloat(snowplowAnimatorID, snoplowAnim[2]);
        snoplowAnimator[3].SetFloat(snowplowAnimatorID, snoplowAnim[3]);

        if (snoplowAnim[1] == 1f)
            snowplow[0].EnableSnoplow(true);
        if (snoplowAnim[1] == 0f)
            snowplow[0].EnableSnoplow(false);

        if (snoplowAnim[3] == 1f)
            snowplow[1].EnableSnoplow(true);
        if (snoplowAnim[3] == 0f)
            snowplow[1].EnableSnoplow(false);
    }
    /// <summary>
    /// Returns the array itself, so writes through it change this wagon's state without updating
    /// the animators.
    /// </summary>
    public float[] GetSnoplowAnim()
    {
        return snoplowAnim;
    }

    /// <summary>
    /// Enables only the snowplow at the end picked by reversed_int, and only if that plug's second
    /// value is exactly 1; the other end is always disabled.
    /// </summary>
    public void SnoplowEnableByDirection() //at switch only
    {
        if (reversed_int == 1)
        {
            snowplow[0].EnableSnoplow(snoplowAnim[1] == 1f);
            snowplow[1].EnableSnoplow(false);
        }
        else
        {
            snowplow[0].EnableSnoplow(false);
            snowplow[1].EnableSnoplow(snoplowAnim[3] == 1f);
        }
    }
    public int SnowPlowStatus() //2 - full width, 1 - middle width, 0 - light width (or without plug at all)
    {
        // Either first value ranks above the second values: (1, 0, 0, 0) gives 2, and (0.5, 1, 0,
        // 0) gives 1.
        if (snoplowAnim[0] > 0.999f || snoplowAnim[2] > 0.999f)
            return 2;
        if (snoplowAnim[1] > 0.999f || snoplowAnim[3] > 0.999f)
            return 1;

        return 0;
    }

    /// <summary>
    /// White lights move children 2 and 3, red lights children 0 and 1. The second of each pair
    /// gets the shift with x negated, so (0.3, 0, 0.1) also yields (-0.3, 0, 0.1).
    /// </summary>
    public void LightShift(Vector3 lightshift_white, Vector3 lightshift_red)
    {
        Vector3 lightshift_white_mirror = lightshift_white;
        lightshift_white_mirror.x *= -1f;

        Vector3 lightshift_red_mirror = lightshift_red;
        lightshift_red_mirror.x *= -1f;

        if (lightsAreExist[0])
        {
            lights[0].GetChild(2).transform.localPosition = lightshift_white;
            lights[0].GetChild(3).transform.localPosition = lightshift_white_mirror;
        }

        if (lightsAreExist[1])
        {
            lights[1].GetChild(2).transform.localPosition = lightshift_white;
            lights[1].GetChild(3).transform.localPosition = lightshift_white_mirror;
        }

        if (lightsAreExist[2])
        {
            lights[2].GetChild(0).transform.localPosition = lightshift_red;
            lights[2].GetChild(1).transform.localPosition = lightshift_red_mirror;
        }

        if (lightsAreExist[3])
        {
            lights[3].GetChild(0).transform.localPosition = lightshift_red;
            lights[3].GetChild(1).transform.localPosition = lightshift_red_mirror;
        }
    }
    /// <summary>
    /// Sorts the lights by end, using world points at local z -first_axis for the front and
    /// second_axis + third_axis for the back. If Light is nearer the back it goes to slot 1 and
    /// Light_2 to slot 0, and red lights are sorted the same way. A slot's flag is set only when
    /// its object exists, and all lights start hidden.
    /// </summary>
    void SetLights()
    {
        someLightsAreExistOnWagon = true;

        lights = new Transform[4];
        lightsAreExist = new bool[4];

        Vector3 posFront = transform.TransformPoint(new Vector3(0f, 0f, -first_axis));
        Vector3 posBack = transform.TransformPoint(new Vector3(0f, 0f, (second_axis + third_axis)));

        lights[0] = transform.GetChild(0).transform.Find("Light");
        if (lights[0] != null)
        {
            lightsAreExistOnWagon = true;

            if (Vector3.SqrMagnitude(posBack - lights[0].transform.position) < Vector3.SqrMagnitude(posFront - lights[0].transform.position))
            {
                lights[1] = lights[0];
                lights[0] = transform.GetChild(0).transform.Find("Light_2");
            }
            else
                lights[1] = transform.GetChild(0).transform.Find("Light_2");

            if (lights[0] != null)
                lightsAreExist[0] = true;
            if (lights[1] != null)
                lightsAreExist[1] = true;
        }

        lights[2] = transform.GetChild(0).transform.Find("Light_Red");
        if (lights[2] != null)
        {
            if (Vector3.SqrMagnitude(posBack - lights[2].transform.position) < Vector3.SqrMagnitude(posFront - lights[2].transform.position))
            {
                lights[3] = lights[2];
                lights[2] = transform.GetChild(0).transform.Find("Light_Red_2");
            }
            else
                lights[3] = transform.GetChild(0).transform.Find("Light_Red_2");

            if (lights[2] != null)
                lightsAreExist[2] = true;
            if (lights[3] != null)
                lightsAreExist[3] = true;
        }

        TurnOffAllLights(); //check is stts is using lights
    }
    /// <summary>
    /// Shows the white light at the end picked by reversed_int: slot 0 when it is 1, slot 1
    /// otherwise. It hides the other white light and the red light on that same end, and returns
    /// whether a white light was switched on.
    /// </summary>
    public bool TurnOnLights()
    {
        bool anyEnabled = false;
        if (reversed_int == 1)
        {
            if (lightsAreExist[0])
            {
                lights[0].gameObject.SetActive(true);
                anyEnabled = true;
            }
            if (lightsAreExist[1])
                lights[1].gameObject.SetActive(false);
            if (lightsAreExist[2])
                lights[2].gameObject.SetActive(false);
        }
        else
        {
            if (lightsAreExist[0])
                lights[0].gameObject.SetActive(false);
            if (lightsAreExist[1])
            {
                lights[1].gameObject.SetActive(true);
                anyEnabled = true;
            }
            if (lightsAreExist[3])
                lights[3].gameObject.SetActive(false);
        }

        return anyEnabled;
    }
    /// <summary>
    /// With reversed_int -1 the red light in slot 2 shows and slot 3 hides; any other value shows
    /// slot 3. It returns whether a red light was switched on.
    /// </summary>
    public bool TurnOnLightsRed()
    {
        bool anyEnabled = false;

        if (reversed_int == -1)
        {
            if (lightsAreExist[2])
            {
                lights[2].gameObject.SetActive(true);
                anyEnabled = true;
            }
            if (lightsAreExist[3])
                lights[3].gameObject.SetActive(false);
        }
        else
        {
            if (lightsAreExist[2])
                lights[2].gameObject.SetActive(false);
            if (lightsAreExist[3])
            {
                lights[3].gameObject.SetActive(true);
                anyEnabled = true;
            }
        }

        return anyEnabled;
    }
    public void TurnOffAllLights() //all 4 lights
    {
        // Each slot is touched only when its flag is set, so missing lights are skipped.
        if (lightsAreExist[0])
            lights[0].gameObject.SetActive(false);
        if (lightsAreExist[1])
            lights[1].gameObject.SetActive(false);
        if (lightsAreExist[2])
            lights[2].gameObject.SetActive(false);
        if (lightsAreExist[3])
            lights[3].gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows or hides each couple object from the coupled state of its own side. When reversed_int
    /// is -1 the sides swap first, so side0 objects follow the second argument. Example: side0 with
    /// hideOnCouple and side0coupled true is hidden.
    /// </summary>
    public void CoupleAction(bool side0coupled, bool side1coupled)
    {
        if (reversed_int == -1)
        {
            bool n = side0coupled;
            side0coupled = side1coupled;
            side1coupled = n;
        }
        
        for(int i = 0; i < coupleObjs.Length; i++)
        {
            if (coupleObjs[i].side0)
            {
                if (coupleObjs[i].hideOnCouple)
                    coupleObjs[i].obj.SetActive(!side0coupled);
                else
                    coupleObjs[i].obj.SetActive(side0coupled);
            }
            else
            {
                if (coupleObjs[i].hideOnCouple)
                    coupleObjs[i].obj.SetActive(!side1coupled);
                else
                    coupleObjs[i].obj.SetActive(side1coupled);
            }
        }
    }

    /// <summary>
    /// With rend cleared, the color setters that check rend for null do nothing afterwards.
    /// </summary>
    void OnDestroy()
    {
        rend = null;
    }

    /// <summary>
    /// Stores the impulse and the first contact's normal, point and object, then runs the owner's
    /// handler with collision_enter true. After a crash it instead damps speed by 3% per call while
    /// speed exceeds 5 units per second (sqrMagnitude 25).
    /// </summary>
    void OnCollisionEnter(Collision col)
    {
        wasOnCollision = true;

        if (!collided)
        {
            imp = col.impulse.magnitude;
            col_normal = col.contacts[0].normal;
            col_gameObject = col.gameObject;
            col_point = col.contacts[0].point;

            collision_enter = true;
            collision();
        }
        else
            if (rb.velocity.sqrMagnitude > 25f)
                rb.velocity *= 0.97f;
    }
    /// <summary>
    /// Same as OnCollisionEnter for ongoing contacts but with collision_enter false, so no sound
    /// plays. An impulse that grows past the threshold during contact still crashes the wagon.
    /// </summary>
    void OnCollisionStay(Collision col)
    {
        wasOnCollision = true;

        if (!collided)
        {
            imp = col.impulse.magnitude;
            col_normal = col.contacts[0].normal;
            col_gameObject = col.gameObject;
            col_point = col.contacts[0].point;

            collision_enter = false;
            collision();
        }
        else
            if (rb.velocity.sqrMagnitude > 25f)
                rb.velocity *= 0.97f;
    }
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("snowdrift"))
        {
            // Drifts scaled below 1 on y do not slow the train.
            if (other.transform.localScale.y < 1f)
                return;
            switch (collision_type)
            {
                case 0: //MainTrain
                    // timeBrakeBySnow stores the physics time of the last slowdown, so a train is
                    // slowed once per step however many of its wagons are in the drift.
                    if (mtcur.timeBrakeBySnow != Time.fixedTime)
                    {
                        // Example: at speed 60 InverseLerp gives 0.5, so the factor is 0.9935 with
                        // snowplow_mode above 0.99 and 0.994 without; below 20 it is 0.997 or
                        // 0.998.
                        if (mtcur.snowplow_mode > 0.99f)
                            mtcur.speed *= Mathf.Lerp(0.997f, 0.99f, Mathf.InverseLerp(20f, 100f, mtcur.speed));
                        else
                            mtcur.speed *= Mathf.Lerp(0.998f, 0.99f, Mathf.InverseLerp(20f, 100f, mtcur.speed));

                        mtcur.timeBrakeBySnow = Time.fixedTime;
                    }
                    break;
                case 1: //FreeTrain
                    if (ftcur.timeBrakeBySnow != Time.fixedTime)
                    {
                        ftcur.speed *= Mathf.Lerp(0.998f, 0.99f, Mathf.InverseLerp(20f, 100f, ftcur.speed));
                        ftcur.timeBrakeBySnow = Time.fixedTime;
                    }
                    break;
                case 2: //DummyTrain
                    if (dt.timeBrakeBySnow != Time.fixedTime)
                    {
                        dt.speed *= Mathf.Lerp(0.998f, 0.99f, Mathf.InverseLerp(20f, 100f, dt.speed));
                        dt.timeBrakeBySnow = Time.fixedTime;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Finds doors named dver001 upward under parent/doors and records for each its side, start and
    /// end positions, swing sign and outward offset. It then picks the door animation from
    /// door_open_type. Without a doors child it returns before any state changes.
    /// </summary>
    public void init_doors(bool allow_door_open_init, byte door_open_type, bool doors_side_invert_init, float door_open_ampl_init)
    {
        Transform doors;

        doors = transform.Find("parent").transform.Find("doors");
        if (!doors)
            return;

        allow_door_open = allow_door_open_init;
        doors_side_invert = doors_side_invert_init;
        door_open_ampl = door_open_ampl_init;

        Transform dver;
        string m;

        int door_forward_num = 0;
        //first evaluation
        for (int j = 1; j <= 16; j++)
        {
            // j.ToString("D2") pads to two digits, so the names run from dver001 to dver016.
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
            {
                door_forward_num++;
            }
        }
        doors_trans = new Transform[door_forward_num];
        door_start_pos = new Vector3[door_forward_num];
        door_end_pos = new Vector3[door_forward_num];
        doors_side = new int[door_forward_num];
        door_outside_pos = new Vector3[door_forward_num];
        door_mult = new float[door_forward_num];
        door_forward_num = 0;

        doors = transform.Find("parent").transform.Find("doors");

        if (doors == null)
            return;

        int childcount = 0;
        // Counts matching names up to doors.childCount. The loop below assumes they are numbered
        // consecutively from 1.
        for (int j = 1; j <= doors.childCount; j++)
        {
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
                childcount++;
        }
        for (int j = 1; j <= childcount; j++)
        {
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
            {
                doors_side[door_forward_num] = 1;

                float mult;
                // Assignment order alternates the sign, the second half flips it, and inversion
                // flips it again. With 4 doors the mult values are 1, -1, -1, 1 and the sides 1,
                // 1, -1, -1.
                if (door_forward_num % 2 == 0)
                    mult = 1f;
                else
                    mult = -1f;

                // Integer division: with 5 doors childcount / 2 is 2, so doors 3 to 5 get side -1.
                if (j > childcount / 2)
                {
                    doors_side[door_forward_num] = -1;
                    mult = -mult;
                }


                if (doors_side_invert)
                {
                    doors_side[door_forward_num] *= -1;
                    mult = -mult;
                }

                doors_trans[door_forward_num] = dver;
                door_start_pos[door_forward_num] = dver.localPosition;
                // Slides along local z. With amplitude 0.1, mult -1 and multiplier 1 the end lies
                // 0.1 behind the start.
                door_end_pos[door_forward_num] = door_start_pos[door_forward_num] + new Vector3(0f, 0f, door_open_ampl * mult * door_open_ampl_mult);

                // For the 4 door example this gives -1, 1, -1, 1.
                door_mult[door_forward_num] = (-mult)*(float)doors_side[door_forward_num];

                // An exact zero y rotation of the parent sends side +1 doors to x -0.1; any other
                // rotation sends them to +0.1.
                door_outside_pos[door_forward_num] = doors_trans[door_forward_num].parent.localRotation.eulerAngles.y == 0 ? new Vector3(-0.1f * (float)doors_side[door_forward_num], 0f, 0f) : new Vector3(0.1f * (float)doors_side[door_forward_num], 0f, 0f);

                door_forward_num++;
            }
        }

        door_animation = door_animation_type_0;
        // Any door_open_type other than 1 or 2 keeps the sliding type 0.
        if (door_open_type == 1)
            door_animation = door_animation_type_1;
        if (door_open_type == 2)
            door_animation = door_animation_type_2;
    }
    /// <summary>
    /// Collects only the door transforms, enough for SetEmissionTex to find door renderers. It sets
    /// no positions, sides or animation, so door_to_start_pos and the door_animation methods need
    /// init_doors.
    /// </summary>
    public void init_doors_for_dummy()
    {
        int door_forward_num = 0;
        //first evaluation

        Transform doors = transform.Find("parent").transform.Find("doors");
        if (doors == null)
            return;

        with_doors_for_dummy = true;

        Transform dver;
        string m;

        for (int j = 1; j <= 16; j++)
        {
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
            {
                door_forward_num++;
            }
        }
        doors_trans = new Transform[door_forward_num];
        door_forward_num = 0;

        doors = transform.Find("parent").transform.Find("doors");
        if (!doors)
            return;

        int childcount = 0;
        for (int j = 1; j <= doors.childCount; j++)
        {
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
                childcount++;
        }
        for (int j = 1; j <= childcount; j++)
        {
            m = "dver0" + j.ToString("D2");
            dver = doors.transform.Find(m);
            if (dver != null)
            {
                doors_trans[door_forward_num] = dver;
                door_forward_num++;
            }
        }
    }
    /// <summary>
    /// Resets repair_mode, and for two trainType values rewinds, plays, samples and stops a legacy
    /// Animation clip. That sequence poses the model at the clip's first frame without leaving the
    /// clip running.
    /// </summary>
    public void set_repair_mode_to_start_state()
    {
        repair_mode = 0f;
        if (trainType == 10000)
        {
            //edk 300
            transform.GetChild(0).GetComponentInChildren<Animation>().Rewind("edk300_bashnya");
            transform.GetChild(0).GetComponentInChildren<Animation>().Play("edk300_bashnya");
            transform.GetChild(0).GetComponentInChildren<Animation>().Sample();
            transform.GetChild(0).GetComponentInChildren<Animation>().Stop();
        }
        if (trainType == 10001)
        {
            //kmp65
            transform.GetChild(0).GetChild(0).GetChild(1).GetComponentInChildren<Animation>().Rewind("kmp65m");
            transform.GetChild(0).GetChild(0).GetChild(1).GetComponentInChildren<Animation>().Play("kmp65m");
            transform.GetChild(0).GetChild(0).GetChild(1).GetComponentInChildren<Animation>().Sample();
            transform.GetChild(0).GetChild(0).GetChild(1).GetComponentInChildren<Animation>().Stop();
        }
    }
    /// <summary>
    /// Flips the sign with probability one half, starting from its current value.
    /// </summary>
    public void set_repair_mode_sign()
    {
        if (Random.value > 0.5f)
            repair_mode_sign *= -1f;
    }
    public void set_repair_type(byte type_to_set)
    {
        repair_type = type_to_set;
    }
    /// <summary>
    /// Needs door_start_pos from init_doors. It resets both position and rotation, so it undoes
    /// every animation type.
    /// </summary>
    public void door_to_start_pos()
    {
        for (int i = 0; i < doors_trans.Length; i++)
        {
            doors_trans[i].localPosition = door_start_pos[i];
            doors_trans[i].localRotation = identity;
        }
    }
    /// <summary>
    /// door_anim from 0 to 1 slides each door from start to end. While doors_status is false only
    /// doors on station_side_cur (0 meaning both) move. While it is true only doors away from their
    /// start move, so doors that never opened stay put.
    /// </summary>
    public void door_animation_type_0()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] == station_side_cur)
                    doors_trans[i].localPosition = Vector3.Lerp(door_start_pos[i], door_end_pos[i], door_anim);
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localPosition != door_start_pos[i])
                    doors_trans[i].localPosition = Vector3.Lerp(door_start_pos[i], door_end_pos[i], door_anim);
            }
        }
    }
    /// <summary>
    /// Same side selection as type 0, but it rotates toward 75 degrees, or -75 when door_mult is
    /// not positive. With doors_status true only doors not at identity rotation move.
    /// </summary>
    public void door_animation_type_1()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] == station_side_cur)
                {
                    if (door_mult[i] > 0f)
                        doors_trans[i].localRotation = Quaternion.Lerp(identity, door_rot, door_anim);
                    else
                        doors_trans[i].localRotation = Quaternion.Lerp(identity, door_rot_inverse, door_anim);
                }
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localRotation != identity)
                    if (door_mult[i] > 0f)
                        doors_trans[i].localRotation = Quaternion.Lerp(identity, door_rot, door_anim);
                    else
                        doors_trans[i].localRotation = Quaternion.Lerp(identity, door_rot_inverse, door_anim);
            }
        }
    }
    /// <summary>
    /// Two phases: the first third of door_anim moves the door outward by door_outside_pos, then
    /// the rest slides it from start to end. Example: door_anim 0.66 gives t1 = 1 and t2 about
    /// 0.49.
    /// </summary>
    public void door_animation_type_2()
    {
        if (!doors_status)
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (station_side_cur == 0 || doors_side[i] == station_side_cur)
                {

                    float t1 = Mathf.InverseLerp(0f, 0.33f, door_anim);
                    float t2 = Mathf.InverseLerp(0.33f, 1f, door_anim);
                    doors_trans[i].localPosition = Vector3.Lerp(Vector3.zero, door_outside_pos[i], t1) + Vector3.Lerp(door_start_pos[i], door_end_pos[i], t2);
                }
            }
        }
        else
        {
            for (int i = 0; i < doors_trans.Length; i++)
            {
                if (doors_trans[i].localPosition != door_start_pos[i])
                {
                    float t1 = Mathf.InverseLerp(0f, 0.33f, door_anim);
                    float t2 = Mathf.InverseLerp(0.33f, 1f, door_anim);
                    doors_trans[i].localPosition = Vector3.Lerp(Vector3.zero, door_outside_pos[i], t1) + Vector3.Lerp(door_start_pos[i], door_end_pos[i], t2);
                }
            }
        }
    }
}
