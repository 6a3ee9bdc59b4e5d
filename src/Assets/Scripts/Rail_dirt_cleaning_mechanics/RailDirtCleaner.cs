/*
 * Runs a water-spraying cleaner on one train car. Its clean_cube child is switched on as the
 * working object, and three particle systems show the spray. Water comes from the neighbouring
 * wagon on the side this car faces, but only if that wagon has cargo type 1 and faces the same
 * way. WaterLoad adds a change to that wagon's cargoLoaded and passes the level to the controls
 * slider. EnableRailDirtCleaner turns the cube and emission on or off. Update drains water while
 * the cube is on, shuts the cube off when water runs out, and disables this component once the
 * particles are gone.
 */
using UnityEngine;

public class RailDirtCleaner : MonoBehaviour
{
    public MainTrain mt;
    public TrainCollisionMain tc;
    Transform boxTransform;
    ParticleSystem sprayParticles1;
    ParticleSystem sprayParticles2;
    ParticleSystem foggyParticles;
    ParticleSystem.EmissionModule emissionSpray1;
    ParticleSystem.EmissionModule emissionSpray2;
    ParticleSystem.EmissionModule emissionFoggy;
    /// <summary>
    /// Last level read from the neighbour wagon, or 0 when none qualifies.
    /// </summary>
    public float waterLoaded=0;
    /// <summary>
    /// The rates set on the particle systems, captured in Awake and restored on each start, because
    /// switching off sets them to 0.
    /// </summary>
    public float sprayParticles1rate, sprayParticles2rate, foggyParticlesrate;

    private void Awake()
    {
        sprayParticles1 = this.transform.Find("Spray Particle System 1").GetComponent<ParticleSystem>();
        sprayParticles2 = this.transform.Find("Spray Particle System 2").GetComponent<ParticleSystem>();
        foggyParticles = this.transform.Find("Foggy Particle System").GetComponent<ParticleSystem>();
        // Writes through these cached modules change the live particle systems.
        emissionSpray1 = sprayParticles1.emission;
        emissionSpray2 = sprayParticles2.emission;
        emissionFoggy = foggyParticles.emission;
        sprayParticles1.Stop(true);
        sprayParticles2.Stop(true);
        foggyParticles.Stop(true);
        sprayParticles1rate = emissionSpray1.rateOverTime.constant;
        sprayParticles2rate = emissionSpray2.rateOverTime.constant;
        foggyParticlesrate = emissionFoggy.rateOverTime.constant;

        boxTransform = this.transform.Find("clean_cube");

        // Blocks collision between the first collider found on this object or below and the first
        // found on it or above.
        Physics.IgnoreCollision(GetComponentInChildren<Collider>(), GetComponentInParent<Collider>());
        waterLoaded = 0;
        // Starts disabled; Update runs only after EnableRailDirtCleaner(true).
        this.enabled = false;
    }

    private void OnDisable()
    {
        if (boxTransform.gameObject.activeSelf)
        {
            sprayParticles1.Stop(true);
            sprayParticles2.Stop(true);
            foggyParticles.Stop(true);
            boxTransform.gameObject.SetActive(false);
        }
        // Clears particles on every disable, even if the cube was already off.
        sprayParticles1.Clear();
        sprayParticles2.Clear();
        foggyParticles.Clear();
    }

    public bool GetStatus()
    {
        return boxTransform.gameObject.activeSelf;
    }

    public void EnableRailDirtCleaner(bool enable)
    {
        // Already in the requested state, so the call returns without reading the water level.
        if (boxTransform.gameObject.activeSelf == enable) return; //do nothing 
        
        // An increment of 0 reads the level without changing it and also refreshes the slider.
        waterLoaded = WaterLoad(0);
        // A neighbour holding 0.0005 cannot start the cleaner.
        if (enable && waterLoaded < 0.001f) return; //do not start if there is no water
        
        
        boxTransform.gameObject.SetActive(enable);

        if (enable)
        {
            this.enabled = true;
            AudioManager.AM.Play_Positional_Sound_Parented_by_Type(AudioManager.AM.raildirt_cleaner, boxTransform.gameObject, 500, 1);
            sprayParticles1.Play(true);
            sprayParticles2.Play(true);
            foggyParticles.Play(true);
            emissionSpray1.rateOverTime = sprayParticles1rate;
            emissionSpray2.rateOverTime = sprayParticles2rate;
            emissionFoggy.rateOverTime = foggyParticlesrate;
        }
        else
        {
            // Zero emission lets existing droplets finish; systems with none left stop now, and
            // Update stops the rest later.
            emissionSpray1.rateOverTime = 0;
            emissionSpray2.rateOverTime = 0;
            emissionFoggy.rateOverTime = 0;
            if (sprayParticles1.particleCount == 0) sprayParticles1.Stop(true);
            if (sprayParticles2.particleCount == 0) sprayParticles2.Stop(true);
            if (foggyParticles.particleCount == 0) foggyParticles.Stop(true);
        }
    }

    /// <summary>
    /// Positive values add water and negative values drain it; returns the resulting level.
    /// </summary>
    public float WaterLoadExt(float waterIncrement)
    {
        waterLoaded = WaterLoad(waterIncrement);
        return waterLoaded;
    }

    private float WaterLoad(float waterIncrement)
    {
        float gotWater = 0;
        // A single car has no neighbour, so the level is 0.
        if (mt.Real_wagon_count > 1)
        {
            // Facing 1 checks index+1; with 5 wagons, a cleaner at index 2 checks wagon 3, which
            // must also face 1. Facing the other way checks index-1, which must face -1.
            if (tc.reversed_int == 1)
            {
                int index = tc.index + 1;
                if (index < mt.Real_wagon_count)
                {
                    if (mt.wagon_tc[index].cargoType == 1 && mt.wagon_tc[index].reversed_int==1) //attach only to cisterns
                    {
                        // The increment is added as is; no bounds are applied here.
                        mt.wagon_tc[index].cargoLoaded += waterIncrement;
                        gotWater = mt.wagon_tc[index].cargoLoaded;
                    }
                }
            }
            else
            {
                int index = tc.index - 1;
                if (index>=0)
                {
                    if (mt.wagon_tc[index].cargoType == 1 && mt.wagon_tc[index].reversed_int == -1) //attach only to cisterns
                    {

                        mt.wagon_tc[index].cargoLoaded += waterIncrement;
                        gotWater = mt.wagon_tc[index].cargoLoaded;
                    }
                }
            }
        }
        
        // Called on every WaterLoad, so the slider updates each frame while the cleaner runs.
        controls.CTRL.repair_slider_control(gotWater, true, "");
        return gotWater;
    }

    // Update is called once per frame
    void Update()
    {
        if (boxTransform.gameObject.activeSelf)
        {
            // Drains 0.0025 per second, so a level of 1 lasts 400 s and a level of 0.01 lasts 4 s.
            waterLoaded = WaterLoad(-Time.deltaTime * 0.0025f);
            if (waterLoaded < 0.001f)
            {
                waterLoaded = 0;
                if (sprayParticles1.particleCount == 0 && sprayParticles2.particleCount==0 && foggyParticles.particleCount==0)
                {
                    sprayParticles1.Stop(true);
                    sprayParticles2.Stop(true);
                    foggyParticles.Stop(true);
                    this.enabled = false;
                }
                else
                {
                    emissionSpray1.rateOverTime = 0;
                    emissionSpray2.rateOverTime = 0;
                    emissionFoggy.rateOverTime = 0;
                }
                // The cube turns off even while particles remain; next frame the else branch waits
                // for them to finish.
                boxTransform.gameObject.SetActive(false);
                
            }
        }
        else
        {
            // The component stays enabled until all three systems have no particles left.
            if (sprayParticles1.particleCount == 0 && sprayParticles2.particleCount == 0 && foggyParticles.particleCount == 0)
            {
                sprayParticles1.Stop(true);
                sprayParticles2.Stop(true);
                foggyParticles.Stop(true);
                this.enabled = false;
            }
        }
    }
}
