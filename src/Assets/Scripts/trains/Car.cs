/*
 * Drives one road car along a shared list of path points with a simple force model, and hands it
 * to Rigidbody physics after a crash. FixedUpdate counts fixed frames and, once per deltaTime,
 * updates speed from engine, friction, air drag and block or trigger-box braking. It then moves
 * the front point through the first_axis delegate and places the body from the points_passed ring
 * using axis_pos. Cars far from the main train step only every deltaMult frames and hide their
 * visual child. Coroutines hide and respawn crashed cars, and LoadData and SaveData persist the
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Car : MonoBehaviour, IDataPersistence
{
    public string sourceName;
    public int car_id;
    /// <summary>
    /// Passed to Random.InitState on the first Start, which fixes later draws such as the update
    /// phase shift, the light delay and the textures; Awake's speed draw happens before this.
    /// </summary>
    public int seed = -1;
    private Rigidbody car;
    private Vector3 car_vel;
    private Vector3 car_pos;
    private Vector3 car_pos_2;
    /// <summary>
    /// Vector from the second axis point to the first, so it points forward along the path;
    /// collision() projects measured velocity onto it to get the speed along the lane.
    /// </summary>
    public Vector3 car_dir;
    private CarCollision carCollision;
    private GameObject car_parent;
    public bool car_collided;
    public float first_axis_distance;
    public float second_axis_distance;
    public float third_axis_distance;
    /// <summary>
    /// Kept non-negative; the direction of travel is carried by speed_sign and the first_axis
    /// delegate.
    /// </summary>
    public float speed = 0; // in m/s
    public float speed_max_cur;
    private bool headlight_status = false;
    private bool insidelight_status = false;
    /// <summary>
    /// Ten-second wait reused by the hide and respawn coroutines while they poll.
    /// </summary>
    private WaitForSeconds delay = new WaitForSeconds(10);
    /// <summary>
    /// Twenty-second wait before a crashed car is hidden, and before Check_Collision_Stop tests
    /// whether a bumped car has stalled.
    /// </summary>
    private WaitForSeconds hide_car_delay = new WaitForSeconds(20);
    private float dist_to_brake;
    private float R_force;
    private float force_air_resistance;
    private float force_friction;
    /// <summary>
    /// mult for engine force while braking for semaphore
    /// </summary>
    public float engine_force_mult = 1;
    /// <summary>
    /// Subtracted from the driving force on every step: 0 normally, brake_force after a crash, and
    /// ten times brake_force once the car reaches a respawn point.
    /// </summary>
    public float crash_brake_force = 0;
    public int start_cur;
    private Vector3[] points;
    private int[] points_block;
    /// <summary>
    /// Index into points of the next path point ahead of the front axis; first_axis_pos advances
    /// it, and Start resets it from start_cur.
    /// </summary>
    public int cur;
    /// <summary>
    /// Ring index where axis_pos begins its backward search; it is reset to points_passed_cur
    /// before each chain of axis_pos calls, and each call moves it back.
    /// </summary>
    public int points_passed_car_cur; //to use in calculating of pos in axis_pos 
    /// <summary>
    /// Distance to cover in the current step, speed * deltaTime; at 10 m/s with a 0.02 s fixed step
    /// that is 0.2 m near the main train, and 4 m far away with deltaMult 20.
    /// </summary>
    public float calc_speed;
    /// <summary>
    /// train position
    /// </summary>
    public Vector3 pos;
    private Vector3 axis_P;
    private Vector3 pos_temp;
    /// <summary>
    /// points_passed gets points_passed_count + 2 = 12 slots used as a ring of recently passed path
    /// indices; points_passed_cur marks the newest entry, the slot after it is the oldest, and
    /// indices wrap from 11 back to 0.
    /// </summary>
    private static int points_passed_count = 10;
    private int[] points_passed;
    private int points_passed_cur;
    /// <summary>
    /// Path index of the next block boundary; its occupation and the distance to it drive the
    /// semaphore braking in FixedUpdate.
    /// </summary>
    public int next_block_point;
    private int sec_point;
    private int sec_point_next;
    private delegate Vector3 delegate_first_axis();
    /// <summary>
    /// deltaCount accumulates fixed frames, and once it reaches deltaTime a movement step runs and
    /// deltaCount resets; deltaTime is fixedDeltaTime near the main train and fixedDeltaTime *
    /// deltaMult far from it.
    /// </summary>
    private float deltaTime;
    private float deltaCount;
    private float distToMaintrain;
    /// <summary>
    /// Compared with squared distances, so it stands for about 894 m; FixedUpdate adds the main
    /// train's lenghtSqr to it.
    /// </summary>
    private float dist_to_main_for_refresh = 800000;
    public bool curoccupation;
    /// <summary>
    /// True if near to main train
    /// </summary>
    public bool near_main_status;
    /// <summary>
    /// Edge flag for near/far changes: set when the car is or becomes active near the main train,
    /// and cleared by the first frame without a step, which also snaps the body and hides
    /// car_parent if the car is far.
    /// </summary>
    private bool near_main_status_last;
    public string engine_sound = "vaz";
    /// <summary>
    /// +1 when moving along increment, -1 after collision() measures backward motion; it multiplies
    /// engine_force, so the engine then cuts the backward speed until it falls below zero and
    /// FixedUpdate restores forward motion.
    /// </summary>
    private int speed_sign = 1;
    /// <summary>
    /// Awake shifts this by up to 3 either way and truncates it, so the default 55 ends up at about
    /// 52 to 57.
    /// </summary>
    public float speed_max = 55; //  m/s, not max speed, but desired random speed target
    private float yellow_speed_limit = 40;
    private float accel = 0.2f;
    /// <summary>
    /// Speed lost per step while braking, derived from the stopping distance; max_brake_accel caps
    /// it near the main train above 5 m/s and also sets how far ahead collider_pos places the
    /// trigger box.
    /// </summary>
    private float brake_accel = 1f;
    public float max_brake_accel = 1.3f;
    private float dist_to_semaphore = 4;
    /// <summary>
    /// Trigger box placed on the path ahead at stopping distance plus collider_add_dist;
    /// OnTriggerStay sets collider_ahead, which FixedUpdate reads and then clears every frame.
    /// </summary>
    private BoxCollider collider;
    private bool collider_ahead;
    private float collider_dist;
    public float collider_add_dist = 5f;
    /// <summary>
    /// Selects forward (first_axis_pos) or backward (first_axis_pos_backward) movement of the front
    /// point; collision(), LoadData, Start, SetPos and FixedUpdate swap it.
    /// </summary>
    private delegate_first_axis first_axis;
    private bool first_start = true;
    public int texture_version = 0; //1 and 2 actual textures from Unity asset; 0 textures in procedural mode; 

    #region (serialized) parameters for realistic physics - see https://en.wikipedia.org/wiki/Automobile_drag-racing
    private int increment = 1;
    public float engine_force = 1000;
    public float brake_force = 3000;
    public float koef_air_resistance = 4f;
    public float koef_friction = 70f;
    public float mass = 1200;
    #endregion

    public int start_increment = 1;
    /// <summary>
    /// curMult is 1 near the main train and deltaMult far away, and it scales each speed change so
    /// a car stepping every deltaMult frames changes speed about as much as over those frames.
    /// deltaMult is 20 at first, 15 after a respawn, 5 after the trigger box fires, and 20 again
    /// after a far braking step.
    /// </summary>
    private int deltaMult = 20;
    private int curMult = 1;
    /// <summary>
    /// Per-car delay of 1 to 39 whole seconds (integer Random.Range), used to stagger light
    /// switching and the start of respawns.
    /// </summary>
    private WaitForSeconds light_switch_time_shift;
    /// <summary>
    /// Guard flags that keep each coroutine to one instance per car at a time; the hide and unhide
    /// flags are saved so LoadData can restart those coroutines.
    /// </summary>
    private bool hide_car_running = false;
    private bool unhide_car_running = false;
    private bool check_collision_running = false;

    /// <summary>
    /// The trigger box is disabled until Start. It sits on the Ignore Raycast layer and excludes
    /// that layer, so the trigger boxes of two cars do not set each other off.
    /// </summary>
    private void Awake()
    {
        points_passed = new int[points_passed_count + 2];
        car = this.transform.GetComponentInChildren<Rigidbody>();
        car_parent = car.transform.GetChild(0).gameObject;
        collider = gameObject.AddComponent<BoxCollider>();
        collider.size = new Vector3(2f, 3f, 2f);
        collider.enabled = false;
        collider.isTrigger = true;
        collider.excludeLayers = LayerMask.GetMask("Ignore Raycast");
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        speed_max = (int)Random.Range(speed_max - 3, speed_max + 3);
    }

    /// <summary>
    /// Restores a car by its GameObject name. A crashed car gets its saved Rigidbody pose and
    /// velocities back with gravity on, and path placement is skipped. Any other car keeps its
    /// saved cur and ring and is re-placed by SetPosSimple with calc_speed 0, so the front point
    /// stays at the saved pos.
    /// </summary>
    public void LoadData(ref GameData data)
    {
        if (data.Cars.ContainsKey(name))
        {
            CarData cardata = data.Cars[name];
            sourceName = cardata.sourceName;
            enabled = cardata.enabled;
            car_id = cardata.car_id;
            seed = cardata.seed;
            start_cur = cardata.start_cur;
            start_increment = cardata.start_increment;
            car_collided = cardata.car_collided;
            speed = cardata.speed;
            speed_sign = cardata.speed_sign;
            crash_brake_force = cardata.crash_brake_force;
            cur = cardata.cur;
            increment = cardata.increment;
            pos = cardata.pos;
            points_passed = cardata.points_passed;
            points_passed_cur = cardata.points_passed_cur;
            next_block_point = cardata.next_block_point;
            curoccupation = cardata.curoccupation;
            headlight_status = cardata.headlight_status;
            insidelight_status = cardata.insidelight_status;
            collider_ahead = cardata.collider_ahead;
            carCollision.collided = cardata.carCollision_collided;
            // Saved light states are applied only in night mode.
            if (controls.CTRL.night_mode_value > 0)
            {
                if (headlight_status)
                    TurnOnLights();
                else
                    TurnOffLights();
                TurnOnOffInsideLights(insidelight_status);
            }
            if (cardata.hide_car_running)
            {
                StartCoroutine(Hide_Car_After_Collision());
            }
            if (cardata.unhide_car_running)
            {
                StartCoroutine(Unhide_Car());
            }
            car.gameObject.SetActive(cardata.carGameObjectActive);
            car_parent.SetActive(cardata.carParentObjectActive);
            if (car_collided)
            {
                car.transform.position = cardata.carRBPosition;
                car.transform.rotation = cardata.carRBRotation;
                car.velocity = cardata.carRBVelocity;
                car.angularVelocity = cardata.carRBAngularVelocity;
                car.useGravity = true;
                return;
            }
            //placement on our route
            calc_speed = 0;
            // Direction is taken from increment here, not from the saved speed_sign.
            if (increment == 1)
            {
                first_axis = new delegate_first_axis(first_axis_pos);
            }
            else
            {
                first_axis = new delegate_first_axis(first_axis_pos_backward);
            }
            SetPosSimple();
            collider_pos();
            // A car restored while facing against its path is crashed at once, so it goes through
            // hide and respawn.
            if (CheckOrientationFail() && !hide_car_running) //for incorrect mult deceleration on high speed on deltaMult = 20
            {
                collision_crash(); 
            }
        }
    }

    /// <summary>
    /// Writes a snapshot only if the dictionary has no entry under this name yet, so the first car
    /// saved under a name wins. Rigidbody pose and velocities are stored only for crashed cars,
    /// matching what LoadData reads back.
    /// </summary>
    public void SaveData(ref GameData data)
    {
        if (!data.Cars.ContainsKey(name))
        {
            var cardata = new CarData();
            cardata.sourceName = sourceName;
            cardata.enabled = enabled;
            cardata.car_id = car_id;
            cardata.seed = seed;
            cardata.start_cur = start_cur;
            cardata.start_increment = start_increment;
            cardata.car_collided = car_collided;
            cardata.speed = speed;
            cardata.speed_sign = speed_sign;
            cardata.crash_brake_force = crash_brake_force;
            cardata.cur = cur;
            cardata.increment = increment;
            cardata.pos = pos;
            cardata.points_passed = points_passed;
            cardata.points_passed_cur = points_passed_cur;
            cardata.next_block_point = next_block_point;
            cardata.curoccupation = curoccupation;
            cardata.headlight_status = headlight_status;
            cardata.insidelight_status = insidelight_status;
            cardata.collider_ahead = collider_ahead;
            cardata.carCollision_collided = carCollision.collided;
            cardata.hide_car_running = hide_car_running;
            cardata.unhide_car_running = unhide_car_running;
            cardata.carGameObjectActive = car.gameObject.activeSelf;
            cardata.carParentObjectActive = car_parent.activeSelf;
            if (car_collided)
            {
                cardata.carRBPosition = car.transform.position;
                cardata.carRBRotation = car.transform.rotation;
                cardata.carRBVelocity = car.velocity;
                cardata.carRBAngularVelocity = car.angularVelocity;
            }
            
            data.Cars.Add(name, cardata);
        }
    }

    /// <summary>
    /// Full reset onto the path at start_cur. The first call also seeds Random, draws the light
    /// delay, subscribes the light listeners and applies textures; later calls skip these because
    /// set_texture clears first_start, so listeners are not added twice.
    /// </summary>
    public void Start()
    {
        if (first_start)
            Random.InitState(seed);
        
        near_main_status_last = true;

        car.gameObject.SetActive(true);

        first_axis = new delegate_first_axis(first_axis_pos);

        dist_to_semaphore = 4f;//car length is about 4.7m; dist where stop at semaphore, from semaphore position
        speed = 0;
        calc_speed = 0;
        cur = start_cur;
        increment = start_increment;

        points_passed_cur = points_passed_count + 1; //fill points_passed in calculate trailer first axis position
        car_collided = false;
        speed_sign = 1; //for return from backward movement
        speed_max_cur = speed_max;
        crash_brake_force = 0;
        points = RoadPaths.RP.points;
        points_block = RoadPaths.RP.points_block;
        next_block_point = RoadPaths.RP.init_block_point(cur, increment); //set at the beginning so that semaphore is at the train's stop point and has time for reaction 
        
        // With deltaMult 20 this is 0 to 19 fixed frames, so far cars do not all step on the same
        // frame.
        deltaCount = Random.Range(0, deltaMult) * Time.fixedDeltaTime; //random shift for slow updates, that is less than deltaTime
        pos = points[cur];
        hide_car_running = false;
        unhide_car_running = false;
        check_collision_running = false;
        collider_ahead = false;
        collider.enabled = true;
        distToMaintrain = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.wagon[0].position - pos);
        // Squared-distance test; beyond the threshold the car starts in sparse stepping.
        if(distToMaintrain > dist_to_main_for_refresh)
        {
            curMult = deltaMult;
            deltaTime =  Time.fixedDeltaTime * deltaMult;
        }
        else
        {
            curMult = 1;
            deltaTime = Time.fixedDeltaTime;
        }
        /// update points passed at SetUpCars (fixed update) and set first_axis_distance(0) else
        int temp = cur;
        int increment_Temp = -increment;
        // Fills the ring backwards from cur: slot 11 gets the point one behind cur, slot 10 the
        // point two behind, down to slot 0 twelve behind. points_passed_cur = 11 is therefore the
        // newest entry, and axis_pos has history behind the front point.
        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            RoadPaths.RP.get_next_point(temp, increment_Temp, out temp);
            points_passed[i] = temp;
        }
        car.tag = "car";

        carCollision = this.car.GetComponent<CarCollision>();
        car_parent.SetActive(true);
        car.detectCollisions = true;

        // calc_speed is 0 here, so this returns points[cur] unchanged. The body
        // (first_axis_distance back) and its heading point (second_axis_distance further back) are
        // measured from this point.
        pos = first_axis_pos();
        points_passed_car_cur = points_passed_cur;  
        axis_P = pos;
        car.transform.position = axis_pos(first_axis_distance, axis_P);
        car_pos = car.transform.position;
        axis_P = axis_pos(second_axis_distance, car.transform.position);
        car_pos_2 = axis_P;
        // Looking toward the rear point makes the body's forward face backward along the path;
        // CheckOrientationFail relies on this.
        car.transform.rotation = Quaternion.LookRotation(axis_P - car.transform.position);
        car_dir = car_pos - car_pos_2; //actual for dot for speed calculation
        axis_P = axis_pos(third_axis_distance, axis_P);

        carCollision.collided = false;
        car.velocity = Vector3.zero;
        car.angularVelocity = Vector3.zero;
        // Gravity stays off while the car follows the path; collision_crash turns it on.
        car.useGravity = false;
        car.isKinematic = false;
        if (first_start)
        {
            light_switch_time_shift = new WaitForSeconds(Random.Range(1, 40));
        }
        if (controls.CTRL != null)
        {
            collider.enabled = true;
            if (controls.CTRL.night_mode_value > 0)
            {
                if (controls.CTRL.IsTimeToLight())
                {
                    TurnOnLights();           
                }
                else
                {
                    TurnOffLights();
                }
                // Listeners are added only on the first start; later resets just refresh the
                // inside lights.
                if (first_start)
                {
                    controls.CTRL.TurnOnOffHeadLightsEvent.AddListener(OnTurnOnOffHeadLightsEvent);
                    if (carCollision.insideLightsAreExistOnCar)
                    {
                        controls.CTRL.TurnOnOffInsideLightsEvent.AddListener(OnTurnOnOffInsideLightsEvent);
                    }
                }
                else
                {
                    if (carCollision.insideLightsAreExistOnCar)
                        TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
                }
            }
        }
        collider_pos();
        set_texture();
    }

    /// <summary>
    /// Runs once per car and handles only renderers whose material is named train. Children under a
    /// hull parent get the shadow-casting material and are skipped. The others get a texture loaded
    /// by their parent's name, applied with an optional tint through a MaterialPropertyBlock per
    /// renderer.
    /// </summary>
    private void set_texture()
    {
        if (!first_start) return;
        first_start = false;
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        Texture Tex;
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        string ChildName;
        string directory = "textures\\trains\\";
        int version_temp = 0;
        // A negative texture_version picks a version at random from 1 to -texture_version; for
        // example -3 gives version_temp 1, 2 or 3.
        if (texture_version < 0)
        {
            version_temp = Random.Range(1, -texture_version + 1);
        }
        bool simpleTerrainShader = false;
        bool bodyColor = false;
        simpleTerrainShader = controls.CTRL.simple_terrain_shader_value;
        bodyColor = controls.CTRL.use_different_wagon_color_multiplier_value;
        bool flip = Random.value > -0.5f ? true : false;
        float color_value = Random.Range(0.7f, 1f);
        Color color_hsv_rand = Random.ColorHSV(0, 1, 0, 0.05f, color_value - 0.05f, color_value + 0.2f, 0.9f, 1f);

        for (int i = 0; i < renderers.Length; i++)
        {
            if (renderers[i].sharedMaterial.name != "train") continue;

            ChildName = (renderers[i].transform.parent.name);
            if (ChildName.Contains("hull"))// отбрасывать тень только для корпуса
            {
                renderers[i].sharedMaterial = controls.CTRL.shadowCasterTrainMaterial;
                renderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                continue;
            }
            if (simpleTerrainShader && renderers[i].sharedMaterial.name == "train")
                renderers[i].sharedMaterial = (Resources.Load(@"material\train_simple") as Material);
            Tex = null;

            if (!ChildName.Contains("hull"))
            {

                if (texture_version < 0)
                {
                    // Tries folders from version_temp down to v2; if none has the texture, or
                    // version_temp is 1, the unversioned folder below is used.
                    for (int j = version_temp; j > 1; j--)
                    {
                        Tex = (Resources.Load(directory + "v" + j.ToString() + "\\" + ChildName) as Texture);
                        if (Tex != null) break;
                    }
                }
                if (texture_version > 0)
                {
                    Tex = (Resources.Load(directory + "v" + texture_version.ToString() + "\\" + ChildName) as Texture);
                }
                // Falls back to the unversioned texture of the same name.
                if (Tex == null)
                    Tex = (Resources.Load(directory + ChildName) as Texture);

                if (Tex != null)
                {
                    renderers[i].GetPropertyBlock(propertyBlock);

                    //texture setup
                    propertyBlock.SetTexture("_MainTex", Tex);
                    //color setup
                    if (!simpleTerrainShader && bodyColor)
                    {
                        renderers[i].sharedMaterial.EnableKeyword("_COLOR_ENABLED");
                        // Drawn again for each renderer, so every textured part gets its own tint
                        // around the brightness color_value chosen once above.
                        color_hsv_rand = Random.ColorHSV(0, 1, 0, 0.05f, color_value - 0.05f, color_value + 0.2f, 0.9f, 1f);

                        propertyBlock.SetColor("_Color", color_hsv_rand);
                    }
                    renderers[i].SetPropertyBlock(propertyBlock);
                }

            }
        }
        // Inside-light emission is set up once here for cars that have inside lights, following
        // the current time of day.
        if (carCollision.insideLightsAreExistOnCar &&controls.CTRL.night_mode_value > 0)
        { 
            if (controls.CTRL.IsTimeToInsideLight())
            {
                carCollision.SetEmissionTex(true, flip);
                insidelight_status = true;
            }
            else
            {
                carCollision.SetEmissionTex(false, flip);
                insidelight_status = false;
            }
        }
    }

    /// <summary>
    /// Turns the car into a physics object that brakes to a stop. crash_brake_force feeds the force
    /// model, gravity is enabled, and setting car_collided stops FixedUpdate from writing the
    /// Rigidbody pose. Unless hiding is already running, the lights go off, the trigger box is
    /// disabled and the hide coroutine starts.
    /// </summary>
    public void collision_crash()
    {
        car_collided = true;
        crash_brake_force = brake_force; // 1000 - half of engine force; 3000 - full brake of engine force
        car.useGravity = true;
        carCollision.collided = true;
        if (!hide_car_running)
        {
            if (headlight_status)
                TurnOffLights();
            collider.enabled = false;
            StartCoroutine(Hide_Car_After_Collision());
        }
        
    }
    /// <summary>
    /// Reacts to a contact by reading speed back from physics instead of from the path model.
    /// During the respawn window any contact counts as a crash.
    /// </summary>
    public void collision()
    {
        if (unhide_car_running)
        {
            collision_crash();
            return;
        }
        // Only cars away from the main train get the stall check.
        if (!check_collision_running && !near_main_status) StartCoroutine(Check_Collision_Stop());
        // Velocity from the displacement since the last placed position over deltaTime; for
        // example, 0.3 m over 0.02 s is 15 m/s, which is then averaged with the Rigidbody's own
        // velocity.
        Vector3 vel = (car.position - car_pos) / deltaTime;
        // average of interpolated speed from translations and instanteous
        vel = (vel + car.velocity) / 2f; //average for small bumps
        vel.y = vel.y * 0.1f; //small bumps sensitivity
        // A negative projection means the car is being pushed backward, so speed is stored as a
        // magnitude, with speed_sign -1 and the backward delegate.
        speed = Vector3.Dot(vel, car_dir) / car_dir.magnitude;
        if (speed < 0f)
        {
            speed *= -1;
            speed_sign = -1;
            first_axis = new delegate_first_axis(first_axis_pos_backward);
        }
        else
        {
            speed_sign = 1;
            first_axis = new delegate_first_axis(first_axis_pos);
        }
        if (!near_main_status_last)
        {
            car_parent.SetActive(true);
        }
        near_main_status_last = true;
        // Forces per-frame steps while the contact lasts.
        deltaTime = Time.fixedDeltaTime;
    }

    /// <summary>
    /// True when the body's forward vector, which points from the front axis toward the rear one,
    /// opposes the path direction from the next point back to cur, meaning the car is turned more
    /// than 90 degrees from its lane.
    /// </summary>
    private bool CheckOrientationFail()
    {
        int rpcur;
        RoadPaths.RP.get_next_point(cur, increment, out rpcur);
        if (Vector3.Dot(car.transform.forward, Vector3.Normalize(points[cur] - points[rpcur])) < 0)
            return true;
        return false;
    }

    /// <summary>
    /// After 20 s, and then in 10 s polls for as long as the main train is flagged as collided,
    /// deactivates the Rigidbody object and starts a respawn.
    /// </summary>
    IEnumerator Hide_Car_After_Collision()
    {
        hide_car_running = true;
        if (headlight_status)
            TurnOffLights();
        yield return hide_car_delay;
        while (ObjectsGenerator.OG.maintrain.train_collided)
        {
            yield return delay;
        }
        car.gameObject.SetActive(false);
        if (!unhide_car_running)
            StartCoroutine(Unhide_Car());
        hide_car_running = false;
    }

    /// <summary>
    /// Picks a random respawn point, waits the car's light delay, and re-picks every 10 s while
    /// CheckIfOtherCarNear reports another car at that point; SetPos then places the car there. The
    /// flag stays set for two frames after SetPos, so collision() treats contacts in that window as
    /// crashes.
    /// </summary>
    IEnumerator Unhide_Car()
    {
        unhide_car_running = true;
        cur = RoadPaths.RP.respawnpoints[Random.Range(0, RoadPaths.RP.respawnpoints.Length)];
        yield return light_switch_time_shift;
        while (controls.CTRL.CheckIfOtherCarNear(car_id, points[cur]))
        {
            yield return null;
            cur = RoadPaths.RP.respawnpoints[Random.Range(0, RoadPaths.RP.respawnpoints.Length)];
            yield return delay;
        }
        yield return null;
        SetPos();
        yield return null;
        yield return null;
        unhide_car_running = false;
    }

    public bool CheckCarEnabled()
    {
        return car.gameObject.activeSelf;
    }

    /// <summary>
    /// Cuts speed above 5 m/s by up to 30%, then after 20 s crashes the car if it is still far from
    /// the main train and moved less than 5 m, or if it faces against the path.
    /// </summary>
    IEnumerator Check_Collision_Stop()
    {
        check_collision_running = true;
        if(speed > 5) speed *= Random.Range(0.7f, 1f);
        Vector3 lastpos = car.position;
        yield return hide_car_delay;
        if (!near_main_status && Vector3.Distance(lastpos, car.position) < 5 && !car_collided && !hide_car_running)
        {
            collision_crash();
            check_collision_running = false;
            yield break;
        }
        if(CheckOrientationFail() && !hide_car_running) 
        {
            collision_crash();
            check_collision_running = false;
            yield break;
        }
        check_collision_running = false;
    }

    /// <summary>
    /// The respawn counterpart of Start's reset at the chosen cur, with the same ring fill and axis
    /// placement but no reseeding, texturing or listener changes; deltaMult becomes 15.
    /// </summary>
    private void SetPos()
    {
        car.gameObject.SetActive(true);
        
        deltaMult = 15;
        near_main_status_last = true;

        first_axis = new delegate_first_axis(first_axis_pos);
        
        speed = 0;
        calc_speed = 0;

        points_passed_cur = points_passed_count + 1; //fill points_passed in calculate trailer first axis position
        car_collided = false;
        speed_sign = 1; //for return from backward movement
        speed_max_cur = speed_max;
        crash_brake_force = 0;
        
        next_block_point = RoadPaths.RP.init_block_point(cur, increment); //set at the beginning so that semaphore is at the train's stop point and has time for reaction 

        pos = points[cur];
        collider_ahead = false;
        collider.enabled = true;
        distToMaintrain = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.wagon[0].position - pos);
        if (distToMaintrain > dist_to_main_for_refresh)
        {
            curMult = deltaMult;
            deltaTime = Time.fixedDeltaTime * deltaMult;
        }
        else
        {
            curMult = 1;
            deltaTime = Time.fixedDeltaTime;
        }
        /// update points passed at SetUpCars (fixed update) and set first_axis_distance(0) else
        int temp = cur;
        int increment_Temp = -increment;
        for (int i = points_passed.Length - 1; i >= 0; i--)
        {
            RoadPaths.RP.get_next_point(temp, increment_Temp, out temp);
            points_passed[i] = temp;
        }

        car_parent.SetActive(true);
        car.detectCollisions = true;

        pos = first_axis_pos();
        points_passed_car_cur = points_passed_cur;
        axis_P = pos;
        car.transform.position = axis_pos(first_axis_distance, axis_P);
        car_pos = car.transform.position;
        axis_P = axis_pos(second_axis_distance, car.transform.position);
        car_pos_2 = axis_P;
        car.transform.rotation = Quaternion.LookRotation(axis_P - car.transform.position);
        car_dir = car_pos - car_pos_2; //actual for dot for speed calculation
        axis_P = axis_pos(third_axis_distance, axis_P);

        carCollision.collided = false;
        car.velocity = Vector3.zero;
        car.angularVelocity = Vector3.zero;
        car.useGravity = false;
        car.isKinematic = false;
        collider.enabled = true;
        if (controls.CTRL.night_mode_value > 0)
        {
            if (controls.CTRL.IsTimeToLight())
            {
                TurnOnLights();
            }
            else
            {
                TurnOffLights();
            }
        }
        
        collider_pos();
    }

    /// <summary>
    /// Re-derives the update rate and body placement from the loaded pos, cur and ring without
    /// resetting them; calc_speed must be 0 so the front point does not move.
    /// </summary>
    private void SetPosSimple()
    {
        distToMaintrain = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.wagon[0].position - pos);
        if (distToMaintrain > dist_to_main_for_refresh)
        {
            curMult = deltaMult;
            deltaTime = Time.fixedDeltaTime * deltaMult;
        }
        else
        {
            curMult = 1;
            deltaTime = Time.fixedDeltaTime;
        }

        pos = first_axis.Invoke();
        points_passed_car_cur = points_passed_cur;
        axis_P = pos;
        car.transform.position = axis_pos(first_axis_distance, axis_P);
        car_pos = car.transform.position;
        axis_P = axis_pos(second_axis_distance, car.transform.position);
        car_pos_2 = axis_P;
        car.transform.rotation = Quaternion.LookRotation(axis_P - car.transform.position);
        car_dir = car_pos - car_pos_2; //actual for dot for speed calculation
        axis_P = axis_pos(third_axis_distance, axis_P);
    }

    /// <summary>
    /// Places the trigger box where the car would stop: fixedDeltaTime * speed^2 / max_brake_accel
    /// plus collider_add_dist, measured along the path from pos. At 20 m/s with a 0.02 s step and
    /// max_brake_accel 1.3 that is 6.15 + 5 = 11.15 m ahead. A disabled box is parked 200 above
    /// pos.
    /// </summary>
    private void collider_pos()
    {
        Vector3 collider_pos = Vector3.zero;
        if (!collider.enabled)
        {
            collider_pos = pos;
            collider_pos.y += 200;
            collider.center = collider_pos;
            return;
        }
        Vector3 dist_temp = (points[cur] - pos);

        float dist = dist_temp.magnitude;
        collider_dist = Time.fixedDeltaTime * speed * speed / (2f * max_brake_accel * 0.5f);// speed^2 / (2 * deceleration) - formula for reaching zero speed, where speed is current speed
        float temp_dist = collider_dist + collider_add_dist;

        float pointDistBuffer = 0f;
        // The target lies before cur, so the box goes straight toward cur.
        if (dist >= temp_dist)
        {
            if (dist > 1e-06f)
            {
                collider_pos = pos + dist_temp * temp_dist / dist;
            }
            else
            {
                collider_pos = pos;
            }
        }
        else
        {
            int i = points_passed[points_passed_cur];
            int cur = this.cur;
            float temp;
            // Otherwise walks forward from cur, adding segment lengths until the target is
            // covered; pointDistBuffer is the length still needed past points[i]. Example: 3 m to
            // cur, an 11 m target and a 10 m next segment put the box 8 m past the old cur.
            while (dist < temp_dist)
            {
                i = cur;
                RoadPaths.RP.get_next_point(cur, increment, out cur, out temp);
                pointDistBuffer = temp_dist - dist;
                dist += temp;
            }
            collider_pos = points[i] + Vector3.ClampMagnitude(points[cur] - points[i], pointDistBuffer);
        }
        collider_pos.y += 2;
        collider.center = collider_pos;
    }
    /// <summary>
    /// Listener added in the first Start; crashed cars ignore it.
    /// </summary>
    public void OnTurnOnOffHeadLightsEvent()
    {
        if (car_collided)
            return;
        StartCoroutine(OnTurnOnOffHeadLightsCoroutine());
    }

    IEnumerator OnTurnOnOffHeadLightsCoroutine()
    {
        yield return light_switch_time_shift; // for mult cars to avoid performance problems
        if (car_collided) yield break;
        if (controls.CTRL.IsTimeToLight())
        {
            TurnOnLights();
        }
        else
        {
            TurnOffLights();
        }
    }
    public void OnTurnOnOffInsideLightsEvent()
    {
        if (car_collided)
            return;
        StartCoroutine(OnTurnOnOffInsideLightsCoroutine());
    }

    IEnumerator OnTurnOnOffInsideLightsCoroutine()
    {
        yield return light_switch_time_shift; // for mult cars to avoid performance problems
        if (car_collided) yield break;
        TurnOnOffInsideLights(controls.CTRL.IsTimeToInsideLight());
    }
    /// <summary>
    /// Acts only on cars whose CarCollision reports inside lights, and records the state so it can
    /// be saved.
    /// </summary>
    public void TurnOnOffInsideLights(bool enable)
    {
        if (carCollision.insideLightsAreExistOnCar)
        {
            insidelight_status = enable;
            carCollision.EnableInsideLight(enable);
        }
            
    }

    /// <summary>
    /// headlight_status is recorded even on cars without lights, so saving and the hide coroutine
    /// see the requested state.
    /// </summary>
    private void TurnOnLights()
    {
        headlight_status = true;
        if (carCollision.someLightsAreExistOnCar)
            carCollision.TurnOnLights();
    }
    private void TurnOffLights()
    {
        headlight_status = false;
        if (carCollision.someLightsAreExistOnCar)
            carCollision.TurnOffAllLights();
    }

    /// <summary>
    /// Something is inside the look-ahead box. Far cars also halve speed above 5 m/s and set
    /// deltaMult to 5, so once curMult is recomputed they step every 5 frames instead of 20.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        collider_ahead = true;
        if(curMult != 1)
        {
            deltaMult = 5;
            if (speed > 5) speed *= 0.5f;
        }
    }

    /// <summary>
    /// Moves the front point calc_speed along the path. While the step reaches past cur, each
    /// passed cur is pushed into the ring and cur moves on, and ost is the length left beyond the
    /// last passed point. Example: calc_speed 3 with 1 m to cur and a 5 m next segment gives one
    /// pass with ost 2, so the result is 2 m past the old cur.
    /// </summary>
    private Vector3 first_axis_pos()
    {
        Vector3 dist_vect = points[cur] - pos;
        float dist = dist_vect.magnitude;
        float ost = 0;
        if (calc_speed < 0.001f)
        {
            return pos;
        }
        if (dist >= calc_speed)
        {
            if (dist > 1e-06f)
                return pos + dist_vect * calc_speed / dist;
            return pos;
        }
        while (dist < calc_speed)
        {
            points_passed_cur = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            points_passed[points_passed_cur] = cur;
            float temp;
            RoadPaths.RP.get_next_point(cur, increment, out cur, out temp);
            // Reaching a respawn point hides the Rigidbody object, brakes hard and starts the
            // respawn.
            if (RoadPaths.RP.respawnpoint[cur])
            {
                car.gameObject.SetActive(false);
                crash_brake_force = 10f * brake_force;
                if(!unhide_car_running)
                    StartCoroutine(Unhide_Car());
            }
            // A points_block value of -1 marks a block boundary, so the next boundary is looked
            // up.
            if (points_block[cur] == -1)
            {
                next_block_point = RoadPaths.RP.find_next_block_point(cur, increment);
                //if near new semaphore, then slow down and test for occupation
                if (deltaTime != Time.fixedDeltaTime) //if not near the main train
                {
                    // Setting dist to calc_speed makes ost 0 and ends the loop, so a far car stops
                    // right at this boundary while the next block is occupied.
                    if (RoadPaths.RP.checkoccupation(next_block_point))
                        dist = calc_speed; // to slow down enrly, when train not moved for mult cars 
                }
                if (!near_main_status) //to not slow down if moving from behind by main train
                {
                    curMult = deltaMult;
                    deltaTime = Time.fixedDeltaTime * deltaMult;
                }
            }
            ost = calc_speed - dist;
            dist += temp;
        }
        return points[points_passed[points_passed_cur]] + Vector3.ClampMagnitude(points[cur] - points[points_passed[points_passed_cur]], ost);
    }

    /// <summary>
    /// Moves the front point calc_speed backward toward the newest ring entry. When the step passes
    /// that entry, cur takes it and its slot is refilled through get_next_point from the following
    /// slot's entry; points_passed_cur then steps back one slot. k ends the loop after 1000 passes,
    /// and the result lies ost from cur toward the entry that is now newest.
    /// </summary>
    private Vector3 first_axis_pos_backward()
    {
        float dist = Vector3.Magnitude(points[points_passed[points_passed_cur]] - pos);
        float ost = 0;
        if (dist >= calc_speed)
            return pos + Vector3.Normalize(points[points_passed[points_passed_cur]] - pos) * calc_speed;
        int i = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
        int k = 0;
        float temp;
        while (dist < calc_speed)
        {
            k++;
            if (k > 1000) break;// must never achieved, safety limit
            cur = points_passed[points_passed_cur];
            int points_passed_temp = points_passed_cur > points_passed_count ? 0 : points_passed_cur + 1;
            RoadPaths.RP.get_next_point(points_passed[points_passed_temp], increment, out points_passed[points_passed_cur], out temp);
            points_passed_cur = i;
            i = points_passed_cur == 0 ? points_passed_count + 1 : points_passed_cur - 1;
            ost = calc_speed - dist;
            dist += temp;
        }
        return points[cur] - Vector3.Normalize(points[cur] - points[points_passed[points_passed_cur]]) * ost;
    }

    /// <summary>
    /// Finds the point use_dist back along the recorded path from pos. It walks the ring backwards
    /// from points_passed_car_cur until an entry is at least use_dist away, which requires the ring
    /// to hold such an entry. If the first entry is already that far, the result lies straight
    /// toward it. Otherwise it interpolates between that entry and the next newer one by their
    /// distances: 2 m, 6 m and use_dist 4 give side_cord 0.5, the midpoint. The found entry becomes
    /// the start of the next call.
    /// </summary>
    private Vector3 axis_pos(float use_dist, Vector3 pos)
    {
        sec_point = -1;
        float use_dist_sqr = use_dist * use_dist;
        int i = points_passed_car_cur;
        int k = 0;
        while (Vector3.SqrMagnitude(pos - points[points_passed[i]]) < use_dist_sqr)
        {
            i = i > 0 ? i - 1 : points_passed_count + 1;
            k++;
        }
        sec_point = i;
        if (k == 0)
        {
            return pos - Vector3.ClampMagnitude(pos - points[points_passed[sec_point]], use_dist);
        }
        sec_point_next = sec_point > points_passed_count ? 0 : sec_point + 1;
        float dist = Vector3.Magnitude(points[points_passed[sec_point]] - pos);
        float dist0 = Vector3.Magnitude(points[points_passed[sec_point_next]] - pos);
        float side_cord = (use_dist - dist0) / (dist - dist0);//for solving the equation
        Vector3 rez = points[points_passed[sec_point_next]] + side_cord * (points[points_passed[sec_point]] - points[points_passed[sec_point_next]]);
        points_passed_car_cur = sec_point;
        return rez;
    }

    /// <summary>
    /// Every fixed frame adds to deltaCount, and a step runs only when deltaCount reaches
    /// deltaTime. A step first updates speed and then, if the car moves, places it and decides
    /// again whether it is near or far. Frames without movement go to the lower branch, which
    /// handles stopped cars and far cars between steps.
    /// </summary>
    private void FixedUpdate()
    {

        deltaCount += Time.fixedDeltaTime;

        if (deltaCount >= deltaTime)
        {
            // An occupied next block or a hit trigger box selects braking; otherwise the plain
            // force model runs.
            curoccupation = RoadPaths.RP.checkoccupation(next_block_point);
            if (!curoccupation && !collider_ahead)
            {
                // Per step, R = engine - 70 v - 4 v^2 - crash brake, and speed changes by R / mass
                // times curMult. With the defaults that is +0.83 at rest and -1.67 at 20 m/s (1000
                // - 1400 - 1600), so the forces balance near 9.3 m/s.
                force_air_resistance = koef_air_resistance * speed * speed;
                force_friction = koef_friction * speed;
                R_force = speed_sign * engine_force - force_friction - force_air_resistance - crash_brake_force;
                engine_force_mult = 1;//empirics for 4 wheels vehicle
                accel = R_force / mass;
                speed += accel * curMult;
            }
            else ///Semaphore
            {
                // Stops dist_to_semaphore short of the boundary point. When the trigger box is
                // hit, its stopping distance is used instead, or the smaller of the two when the
                // block is also occupied.
                dist_to_brake = Vector3.Magnitude(pos - points[next_block_point]) - dist_to_semaphore;
                if (collider_ahead)
                {
                    if (!curoccupation)
                    {
                        dist_to_brake = collider_dist;
                    }
                    else
                    {
                        dist_to_brake = Mathf.Min(dist_to_brake, collider_dist);
                    }
                   
                }
                // The per-step speed loss needed to stop within d is deltaTime * v^2 / (2 d): at
                // 10 m/s with a 0.02 s step, d = 4 gives 0.25 and d = 20 gives 0.05. At or past
                // the stop point a fixed 0.2 is used.
                if (dist_to_brake <= 0)
                {
                    brake_accel = 0.2f;
                }
                else
                    brake_accel = (deltaTime) * speed * speed / (2 * dist_to_brake);//speed^2 / (2 * deceleration) - formula for reaching zero speed, where speed is current speed

                // Near the main train, braking starts once that loss exceeds 0.1 per step or the
                // stop is within 5 m, and above 5 m/s it is capped at max_brake_accel. Below that
                // threshold the car keeps accelerating, so in the d = 20 example it still drives
                // on.
                if (curMult == 1)
                {
                    if (brake_accel > 0.1f || dist_to_brake < 5)
                    {
                        if (near_main_status && brake_accel > max_brake_accel && speed > 5)
                        {
                            brake_accel = max_brake_accel;
                        }
                        speed = speed > brake_accel ? speed - brake_accel : 0;
                        engine_force_mult = 0;
                    }
                    else
                    {
                        force_air_resistance = koef_air_resistance * speed * speed;
                        force_friction = koef_friction * speed;
                        R_force = speed_sign * engine_force - force_friction - force_air_resistance - crash_brake_force;
                        engine_force_mult = 1;//empirics for 4 wheels vehicle
                        accel = R_force / mass;
                        speed += accel * curMult;
                    }
                }
                else {
                    // Far cars brake at a higher threshold of 0.3 per step, or when crawling under
                    // 2 m/s within 10 m; they snap to 0 below 1 m/s and return to deltaMult 20.
                    if (brake_accel > 0.3f || (speed < 2 && dist_to_brake < 10))
                    {
                        speed = speed > brake_accel ? speed - brake_accel : 0;
                        if (speed < 1) speed = 0;
                        deltaMult = 20;
                    }
                    else
                    {
                        force_air_resistance = koef_air_resistance * speed * speed;
                        force_friction = koef_friction * speed;
                        R_force = speed_sign * engine_force - force_friction - force_air_resistance - crash_brake_force;
                        engine_force_mult = 1;//empirics for 4 wheels vehicle
                        accel = R_force / mass;
                        speed += accel * curMult;
                    }
                }
            }
            // Over the limit near the main train, a car more than 10 m/s too fast brakes with half
            // of brake_force (-1.25 per step with the defaults); otherwise it loses 1 per step.
            // Far cars are clamped straight to the limit.
            if (speed > speed_max_cur)
            {
                if (curMult == 1)
                {
                    if (speed > speed_max_cur + 10)
                    {
                        R_force = -brake_force * 0.5f;
                        accel = R_force / mass;
                        speed += accel * curMult;
                        engine_force_mult = 0;
                    }
                    else
                    {
                        speed--;
                        engine_force_mult = 1;
                    }
                }
                else // for fast_acceptation in onTriggerStay
                {
                    engine_force_mult = 1;
                    speed = speed_max_cur;
                }
            }
            // A negative result ends backward motion: the forward delegate is restored and speed
            // becomes 0.
            if (speed < 0f)
            {
                if (speed_sign == -1)
                {
                    speed_sign = 1;
                    first_axis = new delegate_first_axis(first_axis_pos);
                }
                speed = 0;
            }
        }
        if (speed > 0.01f && deltaCount >= deltaTime)
        {
            calc_speed = speed * deltaTime;
            pos = first_axis.Invoke();

            points_passed_car_cur = points_passed_cur;
            axis_P = pos;
            // The body point is first_axis_distance behind the front point and the heading point
            // second_axis_distance further back; points_passed_car_cur was reset just above, so
            // the search starts at the newest ring entry.
            pos_temp = axis_pos(first_axis_distance, axis_P);
            axis_P = axis_pos(second_axis_distance, pos_temp);
            car_vel = (pos_temp - car_pos) / deltaTime;
            car_pos = pos_temp;
            car_pos_2 = axis_P;
            car_dir = pos_temp - axis_P;
            if (!car_collided)
            {
                // deltaCount equals one fixed step only in per-frame mode, so only then does the
                // Rigidbody get the path velocity; in sparse mode the body is moved in jumps with
                // zero velocity.
                if (deltaCount == Time.fixedDeltaTime)
                {
                    car.velocity = car_vel;
                }
                else
                {
                    car.velocity = Vector3.zero;
                }
                car.transform.position = pos_temp;
                car.transform.rotation = Quaternion.LookRotation(axis_P - pos_temp);
            }

            axis_P = axis_pos(third_axis_distance, axis_P);

            collider_pos();

            deltaCount = 0;

            distToMaintrain = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.wagon[0].position - pos);
            // After each step the car is judged near or far, with the main train's lenghtSqr added
            // to the threshold; turning near re-activates car_parent when the last state was far.
            if (distToMaintrain > dist_to_main_for_refresh + ObjectsGenerator.OG.maintrain.lenghtSqr)
            {
                curMult = deltaMult;
                deltaTime = Time.fixedDeltaTime * deltaMult;
                near_main_status = false;
            }
            else
            {
                if (!near_main_status_last)
                {
                    car_parent.SetActive(true);
                }
                curMult = 1;
                deltaTime = Time.fixedDeltaTime;
                near_main_status = true;
                near_main_status_last = true;
            }
        }
        else ///not move
        {
            // Runs on frames without movement: either the car is stopped, or a far car is waiting
            // between steps.
            if (speed < 0.01f)
            {
                distToMaintrain = Vector3.SqrMagnitude(ObjectsGenerator.OG.maintrain.wagon[0].position - pos);
                // A stopped car within range switches to per-frame updates and is marked near.
                if (distToMaintrain <= dist_to_main_for_refresh + ObjectsGenerator.OG.maintrain.lenghtSqr)
                {
                    curMult = 1;
                    deltaTime = Time.fixedDeltaTime;
                    near_main_status = true;
                    if (near_main_status != near_main_status_last)
                    {
                        car_parent.SetActive(true);
                    }
                    near_main_status_last = true;
                }
            }
            if (near_main_status_last) //condition provide SetActive(true) if moved from outside to range of main_train, and from outside (false) to false
            {
                near_main_status_last = false;
                // Snaps the Rigidbody back to the last placed pose and zeroes its motion. For a
                // stopped car near the main train this repeats every frame, because the block
                // above sets near_main_status_last again.
                if (!car_collided)
                {
                    car.velocity = Vector3.zero;
                    car.angularVelocity = Vector3.zero;
                    car.transform.position = car_pos;
                    car.transform.rotation = Quaternion.LookRotation(car_pos_2 - car_pos);
                }
                // Far cars hide their visual child.
                if (distToMaintrain > dist_to_main_for_refresh + ObjectsGenerator.OG.maintrain.lenghtSqr)
                {
                    car_parent.SetActive(false);
                }
            }
        }
        // Cleared every frame, so collider_ahead reflects only the OnTriggerStay calls that Unity
        // makes after FixedUpdate in the following physics step.
        collider_ahead = false;
    }
}
