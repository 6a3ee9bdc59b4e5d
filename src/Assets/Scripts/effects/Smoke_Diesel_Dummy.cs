/*
 * Drives a diesel exhaust particle system from the parent DummyTrain: on each physics step, speed
 * and power set the emission rate, size, lifetime, start speed and color, and the system is
 * advanced manually with Simulate. It plays only while the train's near_main_status is set, and it
 * is stopped and cleared when that flag turns off.
 */
using UnityEngine;

public class Smoke_Diesel_Dummy : MonoBehaviour {
  public bool set_color_to_black = true;
  public float Rate_Min = 3;
  public float Rate_Max = 30;

  public float Speed_Min = 4;
  public float Speed_Max = 10;

  public float Size_Min = 2;
  public float Size_Max = 6;

  public float Life_Min = 1;
  public float Life_Max = 0.6f;

  public float inheritMult = 0.5f;

  public Color32 Color_Min = new Color32(255, 255, 255, 120);
  public Color32 Color_Max = new Color32(255, 255, 255, 255);

  public float train_speed_max = -1;

  private DummyTrain dtrain;
  private ParticleSystem particles;
  private ParticleSystem.EmissionModule emission;
  private ParticleSystem.MainModule main;
  private ParticleSystem.VelocityOverLifetimeModule velovertime;
  private Rigidbody rb;
  private float koef;
  private bool last_status;
  private Vector3 pos;

  private void Awake() {
    dtrain = GetComponentInParent<DummyTrain>();

    // Without a DummyTrain parent the component disables itself, so Start and FixedUpdate do not
    // run; restart checks enabled for the same reason.
    if (dtrain == null) {
      enabled = false;
    }
  }

  void Start() {
    // Keeps alpha but zeroes RGB, so the color lerp changes only the opacity of black smoke.
    if (set_color_to_black) {
      Color_Min.r = 0;
      Color_Min.g = 0;
      Color_Min.b = 0;

      Color_Max.r = 0;
      Color_Max.g = 0;
      Color_Max.b = 0;
    }
    
    // A negative value means the train's own maximum speed is used.
    if (train_speed_max < 0) {
      train_speed_max = dtrain.speed_max;
    }
    
    particles = GetComponent<ParticleSystem>();
    emission = particles.emission;
    main = particles.main;
    velovertime = particles.velocityOverLifetime;
    rb = GetComponentInParent<Rigidbody>();
    last_status = dtrain.near_main_status;

    emission.rateOverTime = 0.0f;
    if (dtrain.near_main_status) {
      particles.Play(true);
    } else {
      particles.Stop(true);
    }

    pos = transform.localPosition;
  }

  public void restart() {
    if (enabled) {
      particles.Clear(true);
    }
  }

  void FixedUpdate() {
    if (dtrain.near_main_status) {
      if (dtrain.enabled) {
        // koef is speed as a fraction of the maximum, clamped to 0..1; with the defaults, speed 20
        // of 40 gives a rate of 16.5 and a size of 4. It is then scaled by the engine and power
        // multipliers before start speed and color are set.
        koef = Mathf.Clamp01(dtrain.speed / train_speed_max);
        emission.rateOverTime = Mathf.Lerp(Rate_Min, Rate_Max, koef);
        main.startSize = Mathf.Lerp(Size_Min, Size_Max, koef);
        main.startLifetime = Mathf.Lerp(Life_Min, Life_Max, koef);
        koef *= dtrain.engine_force_mult * dtrain.power_mult;
        main.startSpeedMultiplier = Mathf.Lerp(Speed_Min, Speed_Max, koef);
        main.startColor = Color.Lerp(Color_Min, Color_Max, koef);

        // Resets to the original local offset, then shifts the emitter one physics step ahead by
        // the rigidbody velocity.
        transform.localPosition = pos;

        transform.position += rb.velocity * Time.fixedDeltaTime;
        // Particles inherit inheritMult of the train's velocity.
        velovertime.x = rb.velocity.x * inheritMult;
        velovertime.y = rb.velocity.y * inheritMult;
        velovertime.z = rb.velocity.z * inheritMult;

        particles.Simulate(Time.fixedDeltaTime, true, false, true);
      } else {
        emission.rateOverTime = 0.0f;

        velovertime.x = rb.velocity.x * inheritMult;
        velovertime.y = rb.velocity.y * inheritMult;
        velovertime.z = rb.velocity.z * inheritMult;

        particles.Simulate(Time.fixedDeltaTime, true, false, true);
      }
    }

    if (last_status != dtrain.near_main_status) {
      if (dtrain.near_main_status) {
        particles.Play(true);
      } else {
        emission.rateOverTime = 0.0f;

        particles.Stop(true);
        particles.Clear(true);
      }

      last_status = dtrain.near_main_status;
    }
  }
}
