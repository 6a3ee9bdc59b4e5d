/*
 * Renders the parent camera's view at half resolution through a replacement shader into this
 * camera's target texture. The texture is published globally as _CameraDepthTextureHalf. Each
 * LateUpdate copies field of view and far clip from the parent and rebuilds the texture when the
 * parent's pixel size changes.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Experimental.Rendering;


public class DepthCamera : MonoBehaviour
{
    private Camera camera;
    private Camera mainCamera;

    private int lastWidth;
    private int lastHeight;

    public Shader depthShader;
    private void Start()
    {
        camera = GetComponent<Camera>();
        mainCamera = transform.parent.GetComponent<Camera>();

        camera.aspect = mainCamera.aspect;
        camera.renderingPath = UnityEngine.RenderingPath.VertexLit;
        camera.SetReplacementShader(depthShader, "RenderType");
        camera.allowMSAA = mainCamera.allowMSAA;

        // The texture is released before its format and size change because a created
        // RenderTexture cannot be resized. Example: a 1920×1080 main camera gives 960×540, and odd
        // sizes round down.
        camera.targetTexture.depthStencilFormat = UnityEngine.Experimental.Rendering.GraphicsFormat.D16_UNorm;
        camera.targetTexture.Release();
        camera.targetTexture.height = mainCamera.pixelHeight / 2;
        camera.targetTexture.width = mainCamera.pixelWidth / 2;
        camera.targetTexture.antiAliasing = Mathf.Max(1, UnityEngine.QualitySettings.antiAliasing);
        camera.targetTexture.Create();


        Shader.SetGlobalTexture("_CameraDepthTextureHalf", camera.targetTexture);

        // The stored size comes from Screen, while LateUpdate compares against the main camera's
        // pixel size. If these differ, the first LateUpdate rebuilds the texture.
        lastHeight = Screen.height;
        lastWidth = Screen.width;
    }

    void LateUpdate()
    {
        camera.fieldOfView = mainCamera.fieldOfView;
        camera.farClipPlane = mainCamera.farClipPlane;

        // Anti-aliasing is not reset here, so the resized texture keeps the sample count set in
        // Start.
        if ((lastWidth != mainCamera.pixelWidth) || (lastHeight != mainCamera.pixelHeight))
        {
            // Reinit
            camera.aspect = mainCamera.aspect;
            camera.targetTexture.Release();
            camera.targetTexture.height = mainCamera.pixelHeight / 2;
            camera.targetTexture.width = mainCamera.pixelWidth / 2;
            camera.targetTexture.Create();

            lastHeight = mainCamera.pixelHeight;
            lastWidth = mainCamera.pixelWidth;
        }
    }
}
