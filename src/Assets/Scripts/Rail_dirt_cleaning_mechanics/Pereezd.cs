/*
 * Drives two animated arms and two pairs of blinking lights tied to one RoadPaths block. Start
 * builds a separate 600×10×600 trigger object with a PereezdExternalControl, which reports wagons
 * through TrainInside and TrainOutside. TrainInside occupies controlled_block and starts the
 * closing animation. A repeating 3 s CheckIfTrainInside check then starts the opening animation
 * once a whole period passes with no fresh TrainInside call, and the opening releases the block.
 * open, trainInside, the arm rotations and whether an animation was running are saved and restored
 * by name through GameData. Those calls arrive through the external control.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pereezd : MonoBehaviour
{
    /// <summary>
    /// Block index passed to RoadPaths.RP.occupy and deoccupy.
    /// </summary>
    public int controlled_block;
    /// <summary>
    /// Becomes false only when the closing animation finishes; becomes true again when opening ends
    /// or is cut short.
    /// </summary>
    bool open = true;
    WaitForSeconds checkPeriod = new WaitForSeconds(3);
    private Transform trans1, trans2;
    private Quaternion quat1, quat2;
    /// <summary>
    /// True while AnimShlagbaum runs; TrainInside checks it so that a second animation is not
    /// started.
    /// </summary>
    bool closeShlagbaumrunning=false;
    /// <summary>
    /// Set by TrainInside and cleared by CheckIfTrainInside at each period, so it means a wagon was
    /// reported since the last check.
    /// </summary>
    bool trainInside=false;
    /// <summary>
    /// One block is shared by all four light renderers, with its colour reset before each write.
    /// </summary>
    MaterialPropertyBlock propBlock;
    int colorID;
    Renderer rend1, rend2, rend3, rend4;
    /// <summary>
    /// Overwritten in Start with the source that AudioManager returns.
    /// </summary>
    public AudioSource audiosource;
    private PereezdExternalControl externalControl;

    #region PERSISTENCE
    public void LoadData(ref GameData data)
    {
        // Entries are keyed by GameObject name, and SaveData keeps the first entry for a name, so
        // objects sharing a name share one saved state.
        if (data.Pereezd.ContainsKey(this.name))
        {
            this.StopAllCoroutines();
            var pereezdData = data.Pereezd[this.name];

            open = pereezdData.open;
            trainInside = pereezdData.trainInside;
            trans1.localRotation = pereezdData.rotation1;
            trans2.localRotation = pereezdData.rotation2;

            closeShlagbaumrunning = pereezdData.closeShlagbaumrunning;
            // Coroutines cannot start on an inactive object; in that case OnEnable restarts the
            // check later if the gate is closed.
            if (this.isActiveAndEnabled)
            {
                if (closeShlagbaumrunning)
                {
                    // Passing open resumes the interrupted motion: an entry saved mid-close still
                    // has open true, so the closing animation resumes from the restored rotation.
                    StartCoroutine(AnimShlagbaum(open));
                }
                if (!open)
                {
                    audiosource.Play();
                    StartCoroutine(CheckIfTrainInside());
                }
                else
                {
                    audiosource.Stop();
                }
            }
        }
    }
    public void SaveData(ref GameData data)
    {
        // Does nothing if the name is already present, so each save needs a fresh dictionary.
        if (!data.Pereezd.ContainsKey(this.name))
        {
            var pereezdData = new PereezdData();
            pereezdData.closeShlagbaumrunning = closeShlagbaumrunning;
            pereezdData.open=open;
            pereezdData.trainInside = trainInside;
            pereezdData.rotation1 = trans1.localRotation;
            pereezdData.rotation2 = trans2.localRotation;

            data.Pereezd.Add(this.name, pereezdData);
        }
    }
    #endregion PERSISTENCE

    void Awake()
    {
        // The arms are the first child of each named object; a missing name throws here.
        trans1 = this.transform.Find("pereezd_shlagbaum_1").GetChild(0).transform;
        trans2 = this.transform.Find("pereezd_shlagbaum_2").GetChild(0).transform;
    }
    // Start is called before the first frame update
    void Start()
    {
        // Children 1 and 2 of each light object; rend1 and rend3 blink together, rend2 and rend4
        // in opposite phase.
        rend1 = this.transform.Find("pereezd_svetofor_1").GetChild(1).GetComponent<Renderer>();
        rend2 = this.transform.Find("pereezd_svetofor_1").GetChild(2).GetComponent<Renderer>();

        rend3 = this.transform.Find("pereezd_svetofor_2").GetChild(1).GetComponent<Renderer>();
        rend4 = this.transform.Find("pereezd_svetofor_2").GetChild(2).GetComponent<Renderer>();

        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_Color");
        rend1.GetPropertyBlock(propBlock);
        propBlock.SetColor(colorID, Color.black);
        rend1.SetPropertyBlock(propBlock);
        rend2.SetPropertyBlock(propBlock);
        rend3.SetPropertyBlock(propBlock);
        rend4.SetPropertyBlock(propBlock);

        // The new object has no parent, so it stays active when this object is deactivated and can
        // still report wagons.
        GameObject trainCollider = new GameObject("Pereezd_external_control");
        trainCollider.transform.position = this.transform.position;
        trainCollider.transform.rotation = this.transform.rotation;
        trainCollider.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        BoxCollider boxCollider=trainCollider.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(600, 10, 600);
        boxCollider.isTrigger = true;
        externalControl = trainCollider.AddComponent<PereezdExternalControl>();
        externalControl.pereezd = this;

        audiosource = AudioManager.AM.set_to_pereezd(this.gameObject);
    }

    /// <summary>
    /// Occupies only on a change from false to true, so repeated OnTriggerStay calls do not occupy
    /// again.
    /// </summary>
    public void TrainInside()
    {
        if (this.gameObject.activeInHierarchy && !closeShlagbaumrunning && open)
        {
            StartCoroutine(AnimShlagbaum(true));
        }
        if (!trainInside) RoadPaths.RP.occupy(controlled_block);
        trainInside = true;
    }

    /// <summary>
    /// Releases the block and clears the flag without checking the current state.
    /// </summary>
    public void TrainOutside()
    {
        RoadPaths.RP.deoccupy(controlled_block);
        trainInside = false;
    }

    /// <summary>
    /// At 0.2 per second of deltaTime, each direction takes about 5 s; only the z component of the
    /// stored rotations is rewritten.
    /// </summary>
    IEnumerator AnimShlagbaum(bool close)
    {
        closeShlagbaumrunning=true;
        float anim = 0;
        // Arm 1's value is the start for both arms.
        float startAngle = trans1.localRotation.z;
        quat1 = trans1.localRotation;
        quat2 = trans2.localRotation;
        if (close)
        {
            audiosource.Play();
            while (anim < 1)
            {
                anim += Time.deltaTime * 0.2f;
                quat1.z = Mathf.Lerp(startAngle, 0, anim);
                quat2.z = Mathf.Lerp(startAngle, 0, anim);
                trans1.localRotation = quat1;
                trans2.localRotation = quat2;
                yield return null;
            }
            // The 3 s check starts as soon as the arms reach 0.
            StartCoroutine(CheckIfTrainInside());
            open = false;
        }
        else
        {
            while (anim < 1)
            {
                anim += Time.deltaTime * 0.2f;
                quat1.z = Mathf.Lerp(startAngle, 0.65f, anim);
                quat2.z = Mathf.Lerp(startAngle, 0.65f, anim);
                trans1.localRotation = quat1;
                trans2.localRotation = quat2;
                // A report during opening stops the arms where they are and sets open. The next
                // TrainInside then sees open with no animation running and closes them from that
                // angle.
                if (trainInside)
                {
                    open = true;
                    closeShlagbaumrunning=false;
                    yield break;
                }
                yield return null;
            }
            propBlock.SetColor(colorID, Color.black); rend1.SetPropertyBlock(propBlock); rend2.SetPropertyBlock(propBlock);
            rend3.SetPropertyBlock(propBlock); rend4.SetPropertyBlock(propBlock);

            RoadPaths.RP.deoccupy(controlled_block);

            audiosource.Stop();
            open = true;
        }
        closeShlagbaumrunning = false;
        
    }

    /// <summary>
    /// Trace from t=0 with reports until t=4: at t=3 the flag is set and is cleared; at t=6 it is
    /// set again and is cleared; at t=9 it is still false, so opening starts.
    /// </summary>
    IEnumerator CheckIfTrainInside()
    {
        yield return checkPeriod;
        while (trainInside)
        {
            trainInside = false;
            yield return checkPeriod;
        }
        if (!trainInside) StartCoroutine(AnimShlagbaum(false));
    }

    
    /// <summary>
    /// Snaps both arms to the opening target, resets the state to open and hands release of the
    /// block to the external object's check.
    /// </summary>
    private void OnDisable()
    {
        quat1 = trans1.localRotation;
        quat2 = trans2.localRotation;
        quat1.z = 0.65f;
        quat2.z = 0.65f;
        trans1.localRotation = quat1;
        trans2.localRotation = quat2;

        closeShlagbaumrunning = false;
        open = true;
        if (audiosource.isPlaying) audiosource.Stop();

        // Cleared by PereezdExternalControl.OnDestroy so that no call reaches a destroyed object.
        if (externalControlNotDestroyed) externalControl.RunCheck();
    }

    private void OnEnable()
    {
        // open is false here only if LoadData restored a closed state while the object was
        // inactive.
        if (!open) StartCoroutine(CheckIfTrainInside());
    }

    public bool externalControlNotDestroyed = true;
    // Update is called once per frame
    void Update()
    {
        // Time.time % 1 ramps from black to red each second; the second pair is 0.5 s ahead, so at
        // t=2.25 the values are 0.25 and 0.75.
        if (!open && rend1.isVisible)
        {
            propBlock.SetColor(colorID, Color.Lerp(Color.black, Color.red, Time.time % 1));
            rend1.SetPropertyBlock(propBlock); rend3.SetPropertyBlock(propBlock);
            propBlock.SetColor(colorID, Color.Lerp(Color.black, Color.red, (Time.time + 0.5f) % 1));
            rend2.SetPropertyBlock(propBlock); rend4.SetPropertyBlock(propBlock);
        }

    }
}
