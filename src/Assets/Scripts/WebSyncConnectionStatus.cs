/*
 * Fades a CanvasGroup in while WebSyncManager reports a connection and out while it does not, at 3
 * alpha per second, so a full fade takes about a third of a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebSyncConnectionStatus : MonoBehaviour
{
    CanvasGroup cg;

    void Awake()
    {
        cg = GetComponent<CanvasGroup>();
    }

    void Update()
    {
        if (WebSyncManager.WSM.GetConnectionStatus())
        {
            if (cg.alpha < 1)
            {
                cg.alpha += Time.deltaTime * 3;
            }
        }
        else
        {
            if (cg.alpha > 0)
            {
                cg.alpha -= Time.deltaTime * 3;
            }
        }
    }
}
