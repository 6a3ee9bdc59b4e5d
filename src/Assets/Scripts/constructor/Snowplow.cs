/*
 * Runs a speed-driven snowplow on a wagon. FixedUpdate reads the wagon's speed, stretches the
 * child box "clean_cube" in depth to match, and resets both particle emissions to zero.
 * OnTriggerStay then raises emission, and handles sound, while the box touches a "snowdrift" at
 * speed. EnableSnoplow shows or hides the box and starts or winds down the particles. SetScale
 * widens the box. Awake caches every part, so it must run before any other call.
 */
using UnityEngine;

public class Snowplow : MonoBehaviour
{
    private Rigidbody wagonRB;
    private Transform boxTransform;
    private Vector3 scale;
    private float scaleSmall;
    private float scaleLarge;
    private ParticleSystem sprayParticles;
    private ParticleSystem foggyParticles;
    private ParticleSystem.EmissionModule emissionSpray;
    private ParticleSystem.EmissionModule emissionFoggy;
    private float velocity;
	//параметры установки снегоуборочника
	private void Awake()
	{
        sprayParticles = transform.Find("Spray Particle System").GetComponent<ParticleSystem>();
        foggyParticles = transform.Find("Foggy Particle System").GetComponent<ParticleSystem>();
        emissionSpray = sprayParticles.emission;
        emissionFoggy = foggyParticles.emission;
        sprayParticles.Stop(true);
        foggyParticles.Stop(true);

        // Searches upward from the parent, so this finds the Rigidbody of the wagon the plow is
        // mounted on rather than one on the plow itself.
        wagonRB = transform.parent.GetComponentInParent<Rigidbody>();
        boxTransform = transform.Find("clean_cube").transform;
        scale = boxTransform.localScale;
        scaleSmall = scale.x;
        // The width range runs from the box's authored x scale up to two units wider; SetScale
        // moves between these two values.
        scaleLarge = scaleSmall + 2;

        // These three calls stop the plow's child collider from hitting two named parts of the
        // parent and the nearest collider up the hierarchy.
        Physics.IgnoreCollision(GetComponentInChildren<Collider>(), transform.parent.Find("sdpm2_plug").transform.Find("PL_14_low").GetComponent<Collider>());
        Physics.IgnoreCollision(GetComponentInChildren<Collider>(), transform.parent.Find("sdpm2_plug").transform.Find("PL_21_low").GetComponent<Collider>());
        Physics.IgnoreCollision(GetComponentInChildren<Collider>(), GetComponentInParent<Collider>());
    }


	private void OnDisable()
	{
        sprayParticles.Clear();
        foggyParticles.Clear();
        // The systems are stopped here only when the plow box itself is off, so a plow that is
        // merely inactive with the box on keeps its particle state.
        if (!boxTransform.gameObject.activeSelf)
		{
            sprayParticles.Stop(true);
            foggyParticles.Stop(true);
        }
    }

	public void EnableSnoplow(bool enable)
	{
        if (boxTransform.gameObject.activeSelf == enable)
            return;
        boxTransform.gameObject.SetActive(enable);
        if (enable)
		{
            sprayParticles.Play(true);
            foggyParticles.Play(true);
        }
		else
		{
            // Zero emission lets live particles fade out naturally; a system is stopped at once
            // only if it has no particles left.
            emissionSpray.rateOverTime = 0f;
            emissionFoggy.rateOverTime = 0f;
            if (sprayParticles.particleCount == 0)
            {
                sprayParticles.Stop(true);
            }
            if (foggyParticles.particleCount == 0)
            {
                foggyParticles.Stop(true);
            }
        }
    }

    public void SetScale(float anim)
    {
        // Mathf.Lerp clamps anim to 0..1, so anim 0 gives scaleSmall, 0.5 gives scaleSmall + 1,
        // and 1 or more gives scaleSmall + 2.
        scale.x = Mathf.Lerp(scaleSmall, scaleLarge, anim);
        boxTransform.localScale = scale;
    }

	private void FixedUpdate()
	{
        velocity = wagonRB.velocity.magnitude;
        // Box depth is 0.4 at rest and grows 0.02 per unit of speed, so 10 gives 0.6 and 30 gives
        // 1.0.
        scale.z = velocity * 0.02f + 0.4f;
        boxTransform.localScale = scale;
        // Emission is cleared every physics step, and Unity calls OnTriggerStay after FixedUpdate,
        // so particles only flow during steps with actual drift contact.
        emissionSpray.rateOverTime = 0f;
        emissionFoggy.rateOverTime = 0f;
    }

	private void OnTriggerStay(Collider other)
	{
        // Below 0.5 speed the plow neither sprays nor sounds.
        if (velocity < 0.5f)
            return;
        if (other.CompareTag("snowdrift"))
		{
            // Drifts with local y scale under 1 get the lighter spray plus sound; taller drifts
            // get twice the spray rate and no sound call.
            if (other.gameObject.transform.localScale.y < 1f)
            {
                if (AudioManager.AM.snowplowVolume == 0f)
                {
                    AudioManager.AM.Play_Positional_Sound_Parented_by_Type(AudioManager.AM.snowplow_clean, gameObject, 500f, 1f);
                }
                else
                {
                    // Volume rises by velocity × 0.002 each step of contact, for example 0.02 per
                    // step at speed 10.
                    AudioManager.AM.snowplowVolume += velocity * 0.002f;
                }
                emissionSpray.rateOverTime = velocity;
                emissionFoggy.rateOverTime = velocity * 0.8f;
            }
            else
            {
                emissionSpray.rateOverTime = velocity * 2.0f;
                emissionFoggy.rateOverTime = velocity * 1.1f;
            }

            
        }
    }

}
