/*
 * Scrolls the material's texture along y over time, sets its repeat from the parent's z scale, and
 * sets its opacity to half the opacity field. Start tints the child "plane_minimap" orange through
 * a property block; Update hides that child when opacity is below 0.1.
 */
using UnityEngine;

public class Signal_Line : MonoBehaviour
{
	Material mat;
	public float opacity = 1f;

	int opacityID;
	Vector2 offset;
	Vector2 tile;
	Transform parent;

	Color color = new Color(1, 0.5f, 0, 1);

	MaterialPropertyBlock propBlock;
	Renderer rend;

    void Start()
    {
        parent = transform.parent;
        mat = GetComponent<Renderer>().material;
		opacityID = Shader.PropertyToID("_Opacity");
        tile = new Vector2(0.95f, 1);
        offset = new Vector2(0.02f, 1);

        rend = transform.Find("plane_minimap").GetComponent<Renderer>();

        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);

        // modify current material by property block
        propBlock.SetColor("_Color", color);
        rend.SetPropertyBlock(propBlock);
    }

    void Update()
    {
        offset.y = Time.time * 0.05f;
		// A parent z scale of 300 gives a repeat of 3, so the texture keeps the same density as
		// the line gets longer.
		tile.y = parent.localScale.z * 0.01f;

		mat.mainTextureOffset = offset;
		mat.mainTextureScale = tile;
		
		mat.SetFloat(opacityID, opacity*0.5f);
        
		if(opacity < 0.1f)
        {
            rend.enabled = false;
        }
		else
        {
            rend.enabled = true;
        }
    }
}
