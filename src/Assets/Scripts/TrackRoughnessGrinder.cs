/*
 * Drives the spark, dust and sound effects of a grinding train and has track roughness segments
 * ground under its wagons. LateStart gathers the paired spark particle systems and the dust
 * systems from the child hierarchy, randomizes spark placement, then disables the component, so
 * Update runs only once something enables it. While enabled and under the speed limit, Update
 * finds the wagons that sit over one roughness segment and calls that segment's GrindPoints at
 * most once per timer second. It then fades the grinder audio by the result and scales particle
 * emission by the current volume. OnDisable silences everything and lets live particles finish
 * before stopping them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TrackRoughnessGrinder : MonoBehaviour
{
    /// <summary>
    /// Indexed front to back: element 0 supplies collision and speed state, and the last element's
    /// path point is watched alongside the first.
    /// </summary>
    public TrainCollisionMain[] wagon_tc;
    /// <summary>
    /// World positions handed to GrindPoints, indexed like wagon_tc by firstGrindIndex and
    /// lastGrindIndex.
    /// </summary>
    public Transform[] transf;
    AudioSource audiosource;
    /// <summary>
    /// Pool index of the roughness segment under the wagons, or -1 when none was found.
    /// </summary>
    int objNum = -1;
    bool somethingGrinded = false;
    float volume;
    float lastGrindTime = 0;
    int lastWagonIndexInArray;
    /// <summary>
    /// Wagon range passed to grinding; when no segment is found both end at the last wagon index.
    /// </summary>
    int firstGrindIndex;
    int lastGrindIndex;

    ParticleSystem[] particles;
    ParticleSystem.EmissionModule[] emissions;
    /// <summary>
    /// Wagon index of each spark system, counted from the first child that holds a grinder rather
    /// than from child 0.
    /// </summary>
    int[] particlesWagonIndexInArray;
    float[] noisePhase;
    float rate;
    Vector3[] particleStartPos;
    Quaternion[] particleStartRot;
    /// <summary>
    /// Set once an empty spark system has had its placement re-randomized, so this happens once per
    /// pause in emission rather than every frame.
    /// </summary>
    bool[] changedTransformAlready;
    /// <summary>
    /// Grinding and its effects only run below this speed; above it the audio just fades out.
    /// </summary>
    int speedLimit = 8;

    /// <summary>
    /// Path points seen at the last range search; the search reruns only when the first or last
    /// wagon moves to a new point.
    /// </summary>
    int pathPointStartLast = -1;
    int pathPointEndLast = -1;

    const float randomRotationAmp = 0.4f;
    Vector3 dirVector = Vector3.forward;
    Vector3 upVector = Vector3.up;
    Quaternion quat;

    ParticleSystem[] particlesDust;
    ParticleSystem.EmissionModule[] emissionsDust;

    private void Start()
    {
        // Invoke with no delay defers setup out of Start itself.
        Invoke("LateStart", 0f);
    }
    void LateStart()
    {
        // Without the controls singleton nothing is set up, audiosource stays null and OnDisable
        // skips its cleanup.
        if (controls.CTRL == null) return;

        lastWagonIndexInArray = wagon_tc.Length - 1;

        audiosource = AudioManager.AM.set_to_object(wagon_tc[0].gameObject, "grinder");
        audiosource.volume = 0;
        audiosource.Stop();

        int numOfParticles = 0;
        int numOfParticlesDust = 0;
        Transform childT;
        // Counts matching grandchildren under the first child of every direct child, so the arrays
        // below can be sized before filling.
        for (int i = 0; i < this.transform.childCount; i++)
        {
            childT = transform.GetChild(i).GetChild(0);
            for (int ii = 0; ii < childT.childCount; ii++)
            {
                if (childT.GetChild(ii).name.Contains("rshp48_telejka_shlifovalka"))
                {
                    numOfParticles++;
                }
                if (childT.GetChild(ii).name == "Sparkles Dust Particle System")
                {
                    numOfParticlesDust++;
                }
            }
        }
        // Each grinder object contributes two spark systems, at its child indices 1 and 2.
        numOfParticles *= 2;

        particles = new ParticleSystem[numOfParticles];
        emissions = new ParticleSystem.EmissionModule[numOfParticles];
        particlesWagonIndexInArray = new int[numOfParticles];
        noisePhase = new float[numOfParticles];
        particleStartPos = new Vector3[numOfParticles];
        particleStartRot = new Quaternion[numOfParticles];
        changedTransformAlready = new bool[numOfParticles];

        int num = 0, first = -1;
        for (int i = 0; i < this.transform.childCount; i++)
        {
            childT = transform.GetChild(i).GetChild(0);
            for (int ii = 0; ii < childT.childCount; ii++)
            {
                if (childT.GetChild(ii).name.Contains("rshp48_telejka_shlifovalka"))
                {
                    // first records the child index of the first grinder so wagon indices start at
                    // 0 there.
                    if (first == -1) first = i;

                    particles[num] = childT.GetChild(ii).GetChild(1).GetComponent<ParticleSystem>();
                    particles[num + 1] = childT.GetChild(ii).GetChild(2).GetComponent<ParticleSystem>();
                    emissions[num] = particles[num].emission;
                    emissions[num + 1] = particles[num + 1].emission;
                    noisePhase[num] = Random.Range(0, 100);
                    noisePhase[num + 1] = Random.Range(0, 100);
                    particlesWagonIndexInArray[num] = i - first;
                    particlesWagonIndexInArray[num + 1] = i - first;

                    particleStartPos[num] = particles[num].transform.localPosition;
                    particleStartPos[num + 1] = particles[num + 1].transform.localPosition;

                    particleStartRot[num] = particles[num].transform.localRotation;
                    particleStartRot[num + 1] = particles[num + 1].transform.localRotation;

                    // Placement is jittered up to one unit along local forward, and the rotation
                    // is moved 40% of the way toward a random yaw, so paired sparks do not look
                    // identical.
                    particles[num].transform.localPosition = particleStartPos[num] + dirVector * Random.Range(-1f, 1f);
                    particles[num + 1].transform.localPosition = particleStartPos[num + 1] + dirVector * Random.Range(-1f, 1f);

                    quat = Quaternion.AngleAxis(Random.Range(-180, 180), upVector);
                    particles[num].transform.localRotation = Quaternion.Lerp(particleStartRot[num], quat, randomRotationAmp);
                    quat = Quaternion.AngleAxis(Random.Range(-180, 180), upVector);
                    particles[num + 1].transform.localRotation = Quaternion.Lerp(particleStartRot[num + 1], quat, randomRotationAmp);

                    changedTransformAlready[num] = true;
                    changedTransformAlready[num + 1] = true;

                    num += 2;
                }
            }
        }


        particlesDust = new ParticleSystem[numOfParticlesDust];
        emissionsDust = new ParticleSystem.EmissionModule[numOfParticlesDust];

        num = 0;

        for (int i = 0; i < this.transform.childCount; i++)
        {
            childT = transform.GetChild(i).GetChild(0);
            for (int ii = 0; ii < childT.childCount; ii++)
            {
                if (childT.GetChild(ii).name == "Sparkles Dust Particle System")
                {
                    particlesDust[num] = childT.GetChild(ii).GetComponent<ParticleSystem>();
                    emissionsDust[num] = particlesDust[num].emission;
                    // Dust systems start silent; Update starts them once the volume rises.
                    particlesDust[num].Stop();
                    particlesDust[num].Clear();
                    num++;
                }
            }
        }

        // Disabling here also runs OnDisable, which now finds audiosource set and zeroes all
        // emission rates.
        this.enabled = false;
    }

    void OnDisable()
    {
        // Resetting lastGrindTime lets the first Update after re-enabling grind straight away.
        lastGrindTime = 0;

        if (audiosource != null)
        {
            audiosource.Stop();
            audiosource.volume = 0;

            bool wasPlaying = false;
            for (int i = 0; i < particles.Length; i++)
            {
                emissions[i].rateOverTime = 0;
                // Systems that still have live particles are left running with zero emission so
                // their particles can finish; the rest stop now.
                if (particles[i].particleCount > 0) wasPlaying = true;
                else particles[i].Stop();
            }
            for (int i = 0; i < particlesDust.Length; i++)
            {
                emissionsDust[i].rateOverTime = 0;
                if (particlesDust[i].particleCount > 0) wasPlaying = true;
                else particlesDust[i].Stop();
            }
            // Live particles get 10 seconds before StopParticles halts them.
            if (wasPlaying) Invoke("StopParticles", 10f);
        }
    }

    void StopParticles()
    {
        // The this check guards against the component having been destroyed during the delay, and
        // the enabled check skips stopping if grinding has resumed.
        if (this && !this.enabled) for (int i = 0; i < particles.Length; i++) particles[i].Stop();
        if (this && !this.enabled) for (int i = 0; i < emissionsDust.Length; i++) particlesDust[i].Stop();
    }


    public void Restart()
    {
        // Stops and clears every spark and dust system at once, discarding live particles.
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Stop();
            particles[i].Clear();
        }
        for (int i = 0; i < emissionsDust.Length; i++)
        {
            particlesDust[i].Stop();
            particlesDust[i].Clear();
        }
    }


    void Update()
    {
        // Any collision of the lead wagon disables the grinder for good until something re-enables
        // it.
        if (!wagon_tc[0].collided)
        {
            if (wagon_tc[0].collision_type != 0)
            {
                this.enabled = false;
                return;
            }
            else if (wagon_tc[0].mtcur.train_collided)
            {
                this.enabled = false;
                return;
            }
            else if (wagon_tc[0].mtcur.speed < speedLimit)
            {
                // Rescanning wagons is costly, so it happens only when the front or rear wagon
                // changes path point.
                if (pathPointStartLast != wagon_tc[0].pathPoint || pathPointEndLast != wagon_tc[lastWagonIndexInArray].pathPoint)
                {
                    objNum = -1;
                    firstGrindIndex = -1;
                    lastGrindIndex = -1;

                    // The first wagon that lies inside any segment fixes objNum; later wagons
                    // inside that same segment extend lastGrindIndex, while wagons outside it
                    // leave the range unchanged.
                    for (int i = 0; i < wagon_tc.Length; i++)
                    {
                        if (objNum == -1)
                        {
                            objNum = TrackRoughness.TR.IsPointInsideTracRoughnessObj(wagon_tc[i].pathPoint);

                            // firstGrindIndex is rewritten on every pass until a segment is found,
                            // so without one it ends at the last wagon.
                            firstGrindIndex = i;
                            lastGrindIndex = i;
                        }
                        else if (TrackRoughness.TR.IsPointInsideCurrentTracRoughnessObj(objNum, wagon_tc[i].pathPoint)) lastGrindIndex = i;
                    }

                    pathPointStartLast = wagon_tc[0].pathPoint;
                    pathPointEndLast = wagon_tc[lastWagonIndexInArray].pathPoint;
                }
                if (objNum != -1)
                {
                    // Grinding is throttled to once per controls timer second; somethingGrinded
                    // keeps its result between calls.
                    if (controls.CTRL.timer > lastGrindTime + 1)
                    {
                        somethingGrinded = TrackRoughness.TR.trackRoughnessPool[objNum].GrindPoints(transf[firstGrindIndex].position, transf[lastGrindIndex].position);
                        lastGrindTime = controls.CTRL.timer;
                    }

                    if (wagon_tc[0].mtcur.speed > 0.001f)
                    {
                        volume = audiosource.volume;
                        // The volume moves by deltaTime per second: for example, one second of
                        // successful grinding takes it from 0 to about 1, and one second without
                        // takes it back down.
                        volume += somethingGrinded ? Time.deltaTime : -Time.deltaTime;
                    }
                    else volume -= Time.deltaTime;

                    if (audiosource.isPlaying)
                    {
                        // Below 0.01 the source stops rather than playing inaudibly.
                        if (volume < 0.01f) audiosource.Stop();
                        else audiosource.volume = volume;
                    }
                    else if (volume > 0.0f)
                    {
                        audiosource.Play();
                        audiosource.volume = volume;
                    }
                }
                else if (audiosource.isPlaying)
                {
                    volume = audiosource.volume;
                    volume -= Time.deltaTime;
                    if (volume < 0.01f) audiosource.Stop();
                    else audiosource.volume = volume;
                }
            }
            else if (audiosource.isPlaying)
            {
                // Above the speed limit the sound fades out at the same rate.
                volume = audiosource.volume;
                volume -= Time.deltaTime;
                if (volume < 0.01f) audiosource.Stop();
                else audiosource.volume = volume;
            }

            for (int i = 0; i < particles.Length; i++)
            {
                // Particles follow the stored volume, so they fade together with the sound.
                if (volume > 0.01f)
                {
                    if (!particles[i].isPlaying) particles[i].Play();

                    // Only sparks on wagons within the grinding range emit; the others get a zero
                    // rate.
                    if (particlesWagonIndexInArray[i] >= firstGrindIndex && particlesWagonIndexInArray[i] <= lastGrindIndex)
                    {
                        // Perlin noise over world x and z makes the sparks flicker as the train
                        // moves. For example, noise 0.5 with volume 1 gives 40, while noise 0.5
                        // with volume 0.5 gives 20, which the cutoff below turns into 0.
                        rate = Mathf.PerlinNoise(particles[i].transform.position.x * 0.2f + noisePhase[i], particles[i].transform.position.z * 0.2f) * 80f * volume;
                        if (rate < 25) rate = 0;
                    }
                    else rate = 0;

                    emissions[i].rateOverTime = rate;

                    // A spark system whose particles have all died gets a new noise phase and
                    // placement once; the flag clears as soon as it has particles again.
                    if (particles[i].particleCount == 0)
                    {
                        if (!changedTransformAlready[i])
                        {
                            noisePhase[i] = Random.Range(0, 100);

                            particles[i].transform.localPosition = particleStartPos[i] + dirVector * Random.Range(-1f, 1f);
                            quat = Quaternion.AngleAxis(Random.Range(-180, 180), upVector);
                            particles[i].transform.localRotation = Quaternion.Lerp(particleStartRot[i], quat, randomRotationAmp);

                            changedTransformAlready[i] = true;
                        }
                    }
                    else changedTransformAlready[i] = false;
                }
                else emissions[i].rateOverTime = 0;
            }

            for (int i = 0; i < emissionsDust.Length; i++)
            {
                if (volume > 0.01f)
                {
                    if (!particlesDust[i].isPlaying) particlesDust[i].Play();

                    // The dust rate samples noise at the position of the spark system with the
                    // same index, at a finer scale and with a lower ceiling of 30.
                    rate = Mathf.PerlinNoise(particles[i].transform.position.x * 0.5f, particles[i].transform.position.z * 0.5f) * 30f * volume;

                    emissionsDust[i].rateOverTime = rate;
                }
                else emissionsDust[i].rateOverTime = 0;
            }
        }
        else this.enabled = false;
    }
}
