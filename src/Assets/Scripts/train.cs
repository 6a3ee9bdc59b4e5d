/*
 * Moves a simple train along the vertices of the "path" mesh from Resources, treated as a closed
 * loop. An object without a parent leads: it steps toward vertex cur at speed per second and
 * advances cur on arrival. A follower copies its parent's cur and sits first_axis_distance behind
 * the parent, and each faces a point second_axis_distance behind itself.
 */
using UnityEngine;


public class train : MonoBehaviour
{
    public GameObject parent;
    public float first_axis_distance = 15f;
    public float second_axis_distance = 30f;
    public float speed = 1f;
    public float accel = 0.1f;
    Vector3[] vertices;
    /// <summary>
    /// Index of the vertex being driven toward; the leader starts at vertex 40.
    /// </summary>
    int cur = 40;
    float calc_speed;
    Vector3 axis_P;
    Quaternion quat;
	/// <summary>
	/// Maps any index, negatives included, into the vertex range: with 100 vertices, wrap(-1) = 99.
	/// </summary>
	private int wrap(int i) {
		return ((i % vertices.Length) + vertices.Length) % vertices.Length;
	}
	/// <summary>
	/// Walks back from cur until a vertex lies at least use_dist from pos, then estimates the point
	/// at that distance by proportion along the segment to the next vertex; followers also move cur
	/// back to that vertex.
	/// </summary>
	Vector3 axis_pos(float use_dist, Vector3 pos) {
		int last = -1;
		int nexts = 1;
		while (Vector3.Magnitude(pos - vertices[wrap(cur-nexts)]) < use_dist) {
			nexts+=1;
		}
		last=wrap(cur-nexts);
		if (nexts == 1) {
			return pos - use_dist * Vector3.Normalize(pos - vertices[last]);
		} 
		else {
			float mag1 = Vector3.Magnitude(vertices[last]-pos);
			float mag2 = Vector3.Magnitude(vertices[wrap(last+1)]-pos);
			float mag3 = Vector3.Magnitude(vertices[wrap(last+1)]-vertices[last]);
			float delta = (mag1-mag2)/mag3*(use_dist-mag2);
			Vector3 new_pos = vertices[wrap(last+1)] + delta * Vector3.Normalize(vertices[last] - vertices[wrap(last+1)]);
			if (parent != null) {
				cur = last;
			}
			return new_pos;
		}
	}
	void Awake()
    {}

    void Start()
    {
        Mesh mesh = (Resources.Load("path") as GameObject).transform.Find("default").gameObject.GetComponent<MeshFilter>().sharedMesh;
		vertices = mesh.vertices;
		transform.position = vertices[cur];
	}

	void Update()
    {
		// Speed changes per frame, not per second: accel 0.1 adds 0.1, then falls by 0.03 each
		// frame until it is no longer positive, and speed is clamped at 0.
		speed += accel;
		if (accel > 0) {
			accel -= 0.03f;
		}
		if (speed <= 0) {
			speed = 0;
			accel = 0;
		}
		if (parent == null) {
			calc_speed = speed * Time.deltaTime; 
			transform.position += Vector3.Normalize(vertices[cur] - transform.position) * calc_speed;
			axis_P = axis_pos(second_axis_distance, transform.position);
			transform.rotation = Quaternion.LookRotation(axis_P - transform.position);
			if (Vector3.Magnitude(vertices[cur] - transform.position) < calc_speed)  {
				cur = (cur + 1) % vertices.Length;
			}
		} else {
			cur = parent.GetComponent<train>().cur;
			transform.position = axis_pos(first_axis_distance, parent.transform.position);
			axis_P = axis_pos(second_axis_distance, transform.position);
			transform.rotation = Quaternion.LookRotation(axis_P - transform.position);
		}

	}
}
