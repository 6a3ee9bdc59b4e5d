/*
 * Loads the textures named by the two fields from Resources at start and applies them to the first
 * child renderer through one property block, so objects can share a material yet show their own
 * textures. The emission texture is tried only in night mode, and the shadow texture comes from a
 * folder named after the current level. Any texture that fails to load is skipped.
 */
using UnityEngine;

public class TexturePerObject : MonoBehaviour {

    public string texture_name;
    public string shadow_name;

	void Start () 
    {
        MaterialPropertyBlock properties = new MaterialPropertyBlock();

        Texture texture = Resources.Load("textures/"+texture_name) as Texture;
        if (texture != null)
        {
            Renderer renderer = GetComponentInChildren<Renderer>();

            // Reading the block back first keeps any textures set earlier, so each step adds to
            // them.
            renderer.GetPropertyBlock(properties);
            properties.SetTexture("_MainTex", texture);
            renderer.SetPropertyBlock(properties);
        }

        if (controls.CTRL.night_mode_value > 0)
        {
            texture = Resources.Load("textures/" + texture_name + "_emission") as Texture;
            if (texture != null)
            {
                Renderer renderer = GetComponentInChildren<Renderer>();

                // The keyword goes on the shared material, so it affects every renderer using that
                // material.
                renderer.sharedMaterial.EnableKeyword("_EMISSION_ENABLED");

                renderer.GetPropertyBlock(properties);
                properties.SetTexture("_Illum", texture);
                renderer.SetPropertyBlock(properties);
            }
        }

        texture = Resources.Load("textures/shadows/" + GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name + "/" + shadow_name) as Texture;
        if (texture != null)
        {
            Renderer renderer = GetComponentInChildren<Renderer>();

            renderer.GetPropertyBlock(properties);
            properties.SetTexture("_ShadowTex", texture);
            renderer.SetPropertyBlock(properties);
        }
    }
}
