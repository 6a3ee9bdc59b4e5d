/*
 * Keeps a minimap icon at a steady apparent size by scaling it with the minimap camera's zoom and
 * turning it to face Vector3.back. It can also swap the icon's texture through a per-renderer
 * property block, leaving the shared material untouched.
 */
using UnityEngine;

public class MinimapIconScaler : MonoBehaviour
{
    //Масштабирование значков на миникарте при приближении и отдалении камеры
    private Vector3 scale;
    public float scaleMult = 1f;

    private Renderer rend;
    private MaterialPropertyBlock propBlock;
    public Texture2D[] textures;
    /// <summary>
    /// 255 marks that no texture has been applied yet, so the first SetTexture(0) in Awake takes
    /// effect.
    /// </summary>
    private byte curTexture = 255;

    void Awake()
    {
        rend = GetComponent<Renderer>();
        // Falls back to a renderer on a child object.
        if (!rend)
        {
            rend = transform.GetComponentInChildren<Renderer>();
        }

        // The property block exists only when textures are set, so SetTexture needs a non-empty
        // array.
        if (textures != null && textures.Length > 0)
        {
            propBlock = new MaterialPropertyBlock();
            rend.GetPropertyBlock(propBlock);
            SetTexture(0);
        }
    }

    public void SetTexture(byte textureNum)
    {
        // Skips the renderer update when this texture is already set.
        if (textureNum != curTexture)
        {
            propBlock.SetTexture("_MainTex", textures[textureNum]);
            rend.SetPropertyBlock(propBlock);
            curTexture = textureNum;
        }
    }
    // Update is called once per frame
    void Update()
    {
        //Изменение масштаба значков при приближении и отдалении камеры
        if (rend.isVisible)
        {
            // Scale follows the orthographic size: a size of 50 with scaleMult 0.1 gives a scale
            // of 5 on every axis. This only runs while the renderer is visible to some camera.
            float scale_v = controls.CTRL.Minimapcamera.orthographicSize * scaleMult;

            scale.x = scale_v;
            scale.y = scale_v;
            scale.z = scale_v;
            transform.localScale = scale;
            transform.up = Vector3.back;
        }
    }
}
