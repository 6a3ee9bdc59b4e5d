/*
 * Decides whether a contact with this car is a soft bump or a crash, and manages the car's
 * emissive interior lighting and child light objects. Start caches the Rigidbody and parent Car
 * that both collision callbacks use. A crash lets the body fall under gravity, calls the Car's
 * crash handler, plays a hard-hit sound and places a crash effect. Once a crash has happened,
 * every later contact is ignored. SetEmissionTex builds the material property block that
 * EnableInsideLight later toggles, so it must run first.
 */
using UnityEngine;

public class CarCollision : MonoBehaviour
{
    /// <summary>
    /// Set once on the first crash and never cleared here; it makes both collision callbacks ignore
    /// all later contacts.
    /// </summary>
    public bool collided;
    public float explosiable;

    public bool someLightsAreExistOnCar = false;
    public bool insideLightsAreExistOnCar = false;

    /// <summary>
    /// Tracks the emission state last written to the renderer, so EnableInsideLight writes only
    /// when the state changes.
    /// </summary>
    bool insidelight_status;

    Color emissionColor;

    int _Illum;
    int _Emission;

    MaterialPropertyBlock propBlock;

    Renderer rendMain;

    Rigidbody rb;

    Car car;

    Vector3 car_dir;
    float angle;

    /// <summary>
    /// If the contact angle is above this, the threshold is low_imp; otherwise it is hi_imp.
    /// </summary>
    float angle_tresh = 16;
    float low_imp=10;
    float hi_imp=40;

    float cur_imp;

    Transform[] lights;

    void OnCollisionEnter(Collision col)
    {
        if (!collided)
        {
            car_dir = car.car_dir;
            //max angle could be 90 deg here
            angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, car_dir) - 90);

            // A side contact (angle over 16) crashes above an impulse of 10, while a head-on
            // contact needs more than 40.
            cur_imp = (angle > angle_tresh) ? low_imp : hi_imp;

            if (col.impulse.magnitude > cur_imp)
            {
                rb.useGravity = true;
                collided = true;
                car.collision_crash();
                // Hard-hit volume rises from 0.3 to 0.7 as the impulse goes from the threshold to
                // five times it. For example, a threshold of 10 and an impulse of 30 gives t = 0.5
                // and a volume of 0.5.
                AudioManager.AM.Play_Positional_Sound(AudioManager.AM.hit_hard, col.contacts[0].point, 400, Mathf.Lerp(0.3f, 0.7f, Mathf.InverseLerp(cur_imp, cur_imp * 5, col.impulse.magnitude)));

                // The effect is placed one unit out from the first contact point along its normal.
                Crash_FX.FX.set_to_gamobject(this.gameObject, col.contacts[0].point + col.contacts[0].normal, explosiable);

            }
            else
            {
                car.collision();
                // Soft-hit volume scales from 0 to 0.5 across 0 to the threshold. For example, an
                // impulse of 5 against a threshold of 10 gives 0.25.
                AudioManager.AM.Play_Positional_Sound(AudioManager.AM.hit_soft, col.contacts[0].point, 400, Mathf.Lerp(0.0f, 0.5f, Mathf.InverseLerp(0, cur_imp, col.impulse.magnitude)));

            }
        }

        
    }
    // --------------------------------------------------
    void OnCollisionStay(Collision col)
    {
        if (!collided)
        {
            car_dir = car.car_dir;
            // Runs the same crash test as OnCollisionEnter, so a sustained contact whose impulse
            // grows past the threshold also counts as a crash; this path plays no sound.
            angle = 90 - Mathf.Abs(Vector3.Angle(col.contacts[0].normal, car_dir) - 90);

            cur_imp = (angle > angle_tresh) ? low_imp : hi_imp;

            if (col.impulse.magnitude > cur_imp)
            {
                rb.useGravity = true;
                collided = true;

                

                car.collision_crash();

                Crash_FX.FX.set_to_gamobject(this.gameObject, col.contacts[0].point + col.contacts[0].normal, explosiable);

            }
            else
            {
                car.collision();
            }
        }
    }

    /// <summary>
    /// Depends on propBlock, rendMain and emissionColor from SetEmissionTex; it only swaps the
    /// emission color and leaves the texture already in the block as it is.
    /// </summary>
    public void EnableInsideLight(bool insideLightStatusParent)
    {
        if (insidelight_status != insideLightStatusParent)
        {
            if (insideLightStatusParent == true)
            {
                propBlock.SetColor(_Emission, emissionColor);
                rendMain.SetPropertyBlock(propBlock);
            }
            else
            {
                propBlock.SetColor(_Emission, Color.black);
                rendMain.SetPropertyBlock(propBlock);
            }
        insidelight_status = insideLightStatusParent;
        }
    }

    public void SetEmissionTex(bool enable, bool warmEmissionColor)
    {

        string path = "textures\\trains\\";

        Texture emission;
        // Starts from white and tints randomly. The warm tint removes 0.3–1.0 of blue, for example
        // a random value of 0.5 gives b = 0.35. The other tint removes 0.5–1.0 of red and 40% of
        // that from green.
        emissionColor = Color.white;
        if (warmEmissionColor)
        {
            float temperature = 0.3f + UnityEngine.Random.value * 0.7f;          
            emissionColor.b -= temperature;
        }
        else
        {
            float temperature = 0.5f + UnityEngine.Random.value * 0.5f;
            emissionColor.r -= temperature;
            emissionColor.g -= temperature * 0.4f;
        }

        _Illum = Shader.PropertyToID("_Illum");
        _Emission = Shader.PropertyToID("_Emission");
        // The renderer is looked up under the first child, and its parent's name selects the
        // emission texture.
        rendMain = transform.GetChild(0).GetComponentInChildren<Renderer>();
        propBlock = new MaterialPropertyBlock();

        string name = rendMain.transform.parent.name;

        emission = Resources.Load(path + "car_emission\\" + name + "_emission") as Texture;

        // With no matching texture, nothing is written to the renderer and insidelight_status is
        // left unchanged.
        if (emission != null)
        {
            propBlock = new MaterialPropertyBlock();
            // Reads the renderer's current block first, so other properties already set on it are
            // kept.
            rendMain.GetPropertyBlock(propBlock);
            propBlock.SetTexture(_Illum, emission);
            if (enable)
            {                
                propBlock.SetColor(_Emission, emissionColor);
                insidelight_status = true;
            }
            else
            {
                propBlock.SetColor(_Emission, Color.black);
                insidelight_status = false;
            }
            rendMain.SetPropertyBlock(propBlock);
        }
    }
    void Awake()
    {
        // Awake runs before Start, so the lights are found and switched off before the first
        // frame.
        if (transform.GetChild(0).transform.Find("Light") != null || transform.GetChild(0).transform.Find("Light_Red") != null)
        {
            SetLights();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        rb = this.GetComponent<Rigidbody>();
        car=this.GetComponentInParent<Car>();
    }

    void SetLights()
    {
        someLightsAreExistOnCar = true;
        // Slot 0 holds "Light" and slot 1 holds "Light_Red"; either can be null when only one of
        // them exists.
        lights = new Transform[2];        
        lights[0] = transform.GetChild(0).transform.Find("Light");
        lights[1] = transform.GetChild(0).transform.Find("Light_Red");
        TurnOffAllLights();
    }

    /// <summary>
    /// The lights array is only created by SetLights, so call this and TurnOnLights only when
    /// someLightsAreExistOnCar is true.
    /// </summary>
    public void TurnOffAllLights()
    {

        if (lights[0] != null) lights[0].gameObject.SetActive(false); 
        if (lights[1] != null) lights[1].gameObject.SetActive(false);
    }
    public void TurnOnLights()
    {

        if (lights[0] != null) lights[0].gameObject.SetActive(true);
        if (lights[1] != null) lights[1].gameObject.SetActive(true);       
    }
}
