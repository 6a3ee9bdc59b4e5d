/*
 * Full-screen colour filter that also runs in the editor: Start pushes channel multipliers (each
 * times Mult) and contrast into the material, and OnRenderImage draws every frame through it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraPostProcess : MonoBehaviour
{
    

    public Material material;	
	public	float	Mult=1;
	public	float	RedMult=1;
	public	float	GreenMult=1;
	public	float	BlueMult=1;
	public	float	Contrast=1;

    /// <summary>
    /// Values are sent only once, so later field changes do not reach the material.
    /// </summary>
    void Start () {
		material.SetFloat("_RedMult",		RedMult*Mult);
		material.SetFloat("_GreenMult",		GreenMult*Mult);
		material.SetFloat("_BlueMult",		BlueMult*Mult);
		material.SetFloat("_Contrast",		Contrast);
    }
	
	void OnRenderImage(RenderTexture source, RenderTexture destination)
    {        
		Graphics.Blit(source, destination, material);
    }
}
