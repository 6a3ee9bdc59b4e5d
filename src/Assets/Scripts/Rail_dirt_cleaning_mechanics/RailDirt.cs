/*
 * Holds a dirt patch on the track that fades while a slow collider tagged raildirt stays inside
 * it. Init must run before the other methods, because it caches the collider, this renderer and
 * the first renderer under child 0, along with their property blocks. The patch counts as clear
 * below 0.02 opacity or when its object is inactive.
 */
using UnityEngine;

public class RailDirt : MonoBehaviour
{
    static Color color=new Color(0.55f, 0.4f,0.2f, 1);
    static Color color_selected = new Color(1f, 0.4f, 0, 1);
    static Vector3 setScale = new Vector3(.9f, 0.45f, .9f);
    /// <summary>
    /// Mirrors the last value written to _OpacityMult, so reads avoid the material.
    /// </summary>
    float lastOpacity=1;
    MaterialPropertyBlock propBlock;
    MaterialPropertyBlock propBlockMain;
    Renderer rend;
    Renderer rendMain;
    BoxCollider boxCollider;

    public Vector3 posOnPath;
    /// <summary>
    /// Restores the collider, the child renderer, the base colour and the scale, but leaves the
    /// opacity as it is.
    /// </summary>
    public void ReInit()
    {
        boxCollider.enabled = true;
        rend.gameObject.SetActive(true);
        propBlock.SetColor("_Color", color);
        rend.SetPropertyBlock(propBlock);
        this.transform.localScale = setScale;
    }
    public void Init()
    {
        boxCollider = GetComponent<BoxCollider>();
        rendMain = GetComponent<Renderer>();
        propBlockMain = new MaterialPropertyBlock();
        rendMain.GetPropertyBlock(propBlockMain);
        propBlockMain.SetFloat("_OpacityMult", 1);
        rendMain.SetPropertyBlock(propBlockMain);
        lastOpacity = 1;
        
        rend = this.transform.GetChild(0).GetComponentInChildren<Renderer>();
        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);
        propBlock.SetColor("_Color", color);
        rend.SetPropertyBlock(propBlock);
        this.transform.localScale = setScale;
    }

    public void SetOpacity(float opacity)
    {
        propBlockMain.SetFloat("_OpacityMult", opacity);
        rendMain.SetPropertyBlock(propBlockMain);
        lastOpacity = opacity;
    }
    public float GetOpacity()
    {
        return lastOpacity;
    }

    public void SetToSelected()
    {
        // Patches at or below the clear threshold are not highlighted.
        if (lastOpacity >= 0.02f)
        {
            propBlock.SetColor("_Color", color_selected);
            rend.SetPropertyBlock(propBlock);
        }
    }

    public void SetToUnselected()
    {
        propBlock.SetColor("_Color", color);
        rend.SetPropertyBlock(propBlock);
    }

    /// <summary>
    /// return true, if the dirt is fully cleaned or deleted
    /// </summary>
    public bool IsClear()
    {
        
        if (!this.gameObject.activeSelf) return true;
        if (lastOpacity < 0.02f)
        {
            return true;
        }
        return false;
    }

    public void DisableColliderAndMinimapRender()
    {
        boxCollider.enabled = false;
        rend.gameObject.SetActive(false);
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("raildirt") && lastOpacity > 0)
        {
            // sqrMagnitude below 25 means a speed under 5 units per second; the other collider
            // needs an attached Rigidbody.
            if (other.attachedRigidbody.velocity.sqrMagnitude < 25)
            {
                // 0.7 per second of fixed time: at a step of 0.02 that is 0.014 per step, so a
                // full patch clears in about 70 steps (1.4 s).
                SetOpacity(lastOpacity - Time.fixedDeltaTime * 0.7f);
                if (lastOpacity < 0.02f)
                {
                    // Setting the value to 0 makes later stays skip this patch.
                    lastOpacity = 0;
                    rend.gameObject.SetActive(false);
                    // The collider turns off 0.05 s later, through Invoke by method name.
                    Invoke("DisableColliderAndMinimapRender", 0.05f);

                    controls.CTRL.Check_RailDirt_Pereodicaly_For_Clean_Run();
                }

            }
        }
    }
}
