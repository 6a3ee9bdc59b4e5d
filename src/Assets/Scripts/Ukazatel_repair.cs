/*
 * Marks a train that needs repair with a sign above it and a minimap icon whose texture depends on
 * the collision type. Awake finds the child objects and tints the sign's renderer red through a
 * property block. Update deactivates the whole object once the linked TrainCollisionMain neither
 * needs a station nor has broken wheels, so tc must be assigned before the first Update.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Ukazatel_repair : MonoBehaviour
{

    public int objNum;

    Renderer rend;
    MaterialPropertyBlock propBlock;

    byte curTexture = 255;
    Vector3 rot = new Vector3(0, 0, 0);
    Transform transform_progress_plane;
    public TrainCollisionMain tc;

    Transform mainCamera;

    GameObject sign;

    MinimapIconScaler minimapIcon;

    public void return_to_pool()
    {
        gameObject.SetActive(false);
    }

    public void ShowSignOnTrain(bool show)
    {
        sign.SetActive(show);
    }

    public void ShowIcon(bool show)
    {
        if (show)
        {
            // Type 0 hides the icon. Type 1 shows texture 1 if tc.ftcur has collided and texture 0
            // otherwise. Type 2 always shows texture 1. Any other value leaves the icon as it was.
            switch (tc.collision_type)
            {
                case 0:
                    minimapIcon.gameObject.SetActive(false);
                    break;
                case 1:
                    minimapIcon.gameObject.SetActive(true);
                    if (tc.ftcur.train_collided)
                    {
                        minimapIcon.SetTexture(1);
                    }
                    else
                    {
                        minimapIcon.SetTexture(0);
                    }
                    break;
                case 2:
                    minimapIcon.gameObject.SetActive(true);
                    minimapIcon.SetTexture(1);
                    break;
                default:
                    break;
            }
        }
        else
        {
            minimapIcon.gameObject.SetActive(false);
        }
    }

    void Awake()
    {
        mainCamera = GameObject.Find("Main Camera").transform;
        rend = transform.Find("kluch_parent").transform.Find("ukazatel_kluch").GetComponentInChildren<Renderer>();
        // The property block sets the color without creating a new material instance, so the
        // shared material itself is left unchanged.
        propBlock = new MaterialPropertyBlock();
        rend.GetPropertyBlock(propBlock);
        propBlock.SetColor("_Color", new Color(1, 0f, 0));
        rend.SetPropertyBlock(propBlock);

        sign = transform.Find("kluch_parent").gameObject;

        minimapIcon = transform.Find("Minimap_Icon").gameObject.GetComponent <MinimapIconScaler>();
        // The icon stays hidden until ShowIcon(true) is called.
        minimapIcon.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        return_to_pool();
    }

    // Update is called once per frame
    void Update()
    {
        // Once both repair conditions clear, the marker removes itself by deactivating.
        if (!tc.need_to_station && !tc.has_broken_wheels)
        {
            return_to_pool();
        }
    }
}
