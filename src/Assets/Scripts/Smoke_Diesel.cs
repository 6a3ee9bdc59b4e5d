/*
 * Drives diesel exhaust particles from the parent MainTrain, stepping the system by hand in
 * FixedUpdate through a swappable delegate. update_particles_full scales emission rate, size,
 * lifetime, speed and colour with speed/max_speed. update_particles_stop sets the rate to zero and
 * keeps simulating until no particles remain, then disables the component. Only a base_train
 * emits; restart, set_particles_to_stop and set_particles_to_emit switch between the modes.
 */
using UnityEngine;

public class Smoke_Diesel : MonoBehaviour
{
    delegate void delegate_update_particles();

    public bool set_color_to_black = true;
    public float Rate_Min = 3;
    public float Rate_Max = 30;
    public float Speed_Min = 4;
    public float Speed_Max = 10;
    public float Size_Min = 2;
    public float Size_Max = 6;
    public float Life_Min = 1;
    /// <summary>
    /// Life_Max is below Life_Min, so particles live shorter as speed rises: koef 0.5 gives a
    /// lifetime of 0.8.
    /// </summary>
    public float Life_Max = 0.6f;
    /// <summary>
    /// The fraction of the rigidbody's velocity given to the particles through velocity over
    /// lifetime.
    /// </summary>
    public float inheritMult = 0.5f;

    float inheritMult_inv;

    public MainTrain train;

    ParticleSystem particles;
    ParticleSystem.EmissionModule emission;
    ParticleSystem.MainModule main;
    ParticleSystem.VelocityOverLifetimeModule velovertime;
    Rigidbody rb;
    float koef;

    public Color32 Color_Min = new Color32(255, 255, 255, 120);
    public Color32 Color_Max = new Color32(255, 255, 255, 255);

    Vector3 pos;

    delegate_update_particles update_particles;

    /// <summary>
    /// Without a MainTrain among its parents the component disables itself.
    /// </summary>
    void Awake()
    {
        train = GetComponentInParent<MainTrain>();
        if (train == null)
        {
            enabled = false;
            return;
        }
        particles = transform.GetComponent<ParticleSystem>();
    }

    void Start()
    {
        // Zeroes only red, green and blue, so the alpha values of Color_Min and Color_Max still
        // apply.
        if(set_color_to_black)
        {
            Color_Min.r = 0;
            Color_Min.g = 0;
            Color_Min.b = 0;
            Color_Max.r = 0;
            Color_Max.g= 0;
            Color_Max.b = 0;
        }

        update_particles = new delegate_update_particles(update_particles_full);
        emission = particles.emission;
        main = particles.main;
        velovertime = particles.velocityOverLifetime;
        rb = GetComponentInParent<Rigidbody>();
        if (train.base_train)
        {
            particles.Play();
            enabled = true;
            update_particles = new delegate_update_particles(update_particles_full);
        }
        else
        {
            particles.Stop();
            enabled = false;
        }

        pos = transform.localPosition;

        inheritMult_inv = 1 - inheritMult;
    }


    public void restart()
    {
        // The true argument also finds a MainTrain on an inactive parent.
        train = GetComponentInParent<MainTrain>(true);
        if (train == null)
        {
            return;
        }
        // Removes particles still alive before the mode is chosen again.
        particles.Clear();
        if (train.base_train)
        {
            particles.Play();
            enabled = true;
            update_particles = new delegate_update_particles(update_particles_full);
        }
        else
        {
            particles.Stop();
            enabled = false;
        }
    }
    public void set_particles_to_stop()
    {
        // train is cleared, and the stop mode reads only rb, so it does not depend on train.
        train = null;
        update_particles = new delegate_update_particles(update_particles_stop);
    }
    public void set_particles_to_emit()
    {
        particles.Play();
        enabled = true;
        update_particles = new delegate_update_particles(update_particles_full);
    }
    public void update_particles_stop()
    {
        emission.rateOverTime = 0;
        velovertime.x = rb.velocity.x * inheritMult;
        velovertime.y = rb.velocity.y * inheritMult;
        velovertime.z = rb.velocity.z * inheritMult;
        // Simulate here advances by one fixed step including children, without restarting the
        // system.
        particles.Simulate(Time.fixedDeltaTime, true, false);

        if (particles.particleCount == 0)
        {
            particles.Stop();
            enabled = false;
        }
    }
    public void update_particles_full()
    {
        // Speed 20 with max 40 gives 0.5: the rate is 16.5 times fuel clamped to 0..1, and the
        // size is 4.
        koef = Mathf.Clamp01(train.speed / train.max_speed);
        emission.rateOverTime = Mathf.Lerp(Rate_Min, Rate_Max, koef) * Mathf.Clamp01(train.fuel);

        main.startSize = Mathf.Lerp(Size_Min, Size_Max, koef);
        main.startLifetime = Mathf.Lerp(Life_Min, Life_Max, koef);
        // Speed and colour also scale with engine force and power; Lerp clamps the result at the
        // max values.
        koef *= train.engine_force_mult * train.power_mult;
        main.startSpeedMultiplier = Mathf.Lerp(Speed_Min, Speed_Max, koef);

        main.startColor = Color.Lerp(Color_Min, Color_Max, koef);

        // Puts the emitter at its original local offset, moved one fixed step ahead along the
        // rigidbody's velocity.
        transform.position = transform.parent.TransformPoint(pos) + rb.velocity * Time.fixedDeltaTime;
        velovertime.x = rb.velocity.x * inheritMult;
        velovertime.y = rb.velocity.y * inheritMult;
        velovertime.z = rb.velocity.z * inheritMult;

        particles.Simulate(Time.fixedDeltaTime, true, false, false);
    }

    /// <summary>
    /// Runs in FixedUpdate so each call matches the Time.fixedDeltaTime passed to Simulate.
    /// </summary>
    void FixedUpdate()
    {
        update_particles();
    }
}
