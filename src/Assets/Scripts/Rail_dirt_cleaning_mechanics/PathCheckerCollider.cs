using UnityEngine;

/// <summary>
/// Every handler here has an empty body, so collisions and triggers reaching it change nothing.
/// </summary>
public class PathCheckerCollider : MonoBehaviour
{
    void OnCollisionEnter(Collision collision)
    {

    }
    private void OnTriggerEnter(Collider other)
    {

    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
