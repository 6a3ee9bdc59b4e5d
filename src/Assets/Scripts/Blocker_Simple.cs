/*
 * Puts the object on path segment cur..cur+1 at fraction beetween_two_points, facing the next
 * point, and marks that segment occupied every frame, with no random removal, coloring or saving.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Blocker_Simple : MonoBehaviour
{

    public int cur;
    public bool set_position_on_path = true;
    public bool set_position_on_nearest_point;
    [Range(0f, .99f)]
    public float beetween_two_points;
    PathAnalizer pathanalizer;

    void Start()
    {
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        transform.position = Vector3.Lerp(pathanalizer.points[cur], pathanalizer.points[cur + 1], beetween_two_points);
        transform.LookAt(pathanalizer.points[cur + 1]);
    }

    void Update()
    {
        pathanalizer.occupy_by_blocker(cur);
    }
}
