/*
 * Moves this object along the vertices of the mesh in the Resources prefab "path", in stored
 * vertex order, and loops back to the first vertex.
 */
using UnityEngine;

public class trainFBX : MonoBehaviour
{
    public float speed;

    private Vector3[] vertices;
    int cur;

    void Start()
    {
        Mesh mesh = (Resources.Load("path") as GameObject).GetComponent<MeshFilter>().sharedMesh;
        vertices = mesh.vertices;


        cur = 0;
        transform.position = vertices[cur];
    }

    void Update()
    {
        // Vector3 != compares approximately, so landing on a vertex advances the target. Each
        // arrival spends one frame without moving.
        if (transform.position != vertices[cur])
        {
            transform.position = Vector3.MoveTowards(transform.position,
                vertices[cur], speed * Time.deltaTime);
        }
        else cur = (cur + 1) % vertices.Length;
    }


}
