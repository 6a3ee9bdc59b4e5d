/*
 * Holds one damage slot's placement data and shows its sign; TrackDamage drives its opacity and
 * minimap icon, and wagons entering its trigger faster than the limit may be forced to crash.
 */
using UnityEngine;

public class TrackDamageObj : MonoBehaviour
{
    #region DATA
    public int objNum;
    public int point;
    public Vector3 pos;
    public float distToSetLimit;
    public float timer;
    public int speedLimit;
    public float sqrSpeedLimit;
    public int train_id_Target = -1;
    #endregion

    #region UI
    private GameObject minimapIcon;
    private BoxCollider minimapIconCollider;
    public void ShowIcon(bool show)
    {
        minimapIcon.SetActive(show);
        minimapIconCollider.enabled = show;
    }
    #endregion

    private void Awake()
    {
        minimapIcon = this.transform.Find("Minimap_Icon").gameObject;

        minimapIconCollider = minimapIcon.GetComponent<BoxCollider>();
        minimapIconCollider.enabled = false;


        rend = this.transform.Find("dirt").GetComponent<Renderer>();
        // A property block changes opacity for this object only, leaving the shared material
        // untouched.
        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("wagon"))
        {
            // sqrSpeedLimit is (limit + 5) squared; above it, Random.value > 0.95 gives about a 5%
            // chance per entry.
            if (other.attachedRigidbody.velocity.sqrMagnitude > sqrSpeedLimit && UnityEngine.Random.value > 0.95f)
            {
                other.GetComponent<TrainCollisionMain>().ForceCollide();
            }
        }
    }

    #region OPACITY
    private MaterialPropertyBlock propBlock;
    private Renderer rend;

    public void SetOpacity(float opacity)
    {
        opacity = Mathf.Clamp01(opacity);
        propBlock.SetFloat("_OpacityMult", opacity);
        rend.SetPropertyBlock(propBlock);
    }
    #endregion
}
