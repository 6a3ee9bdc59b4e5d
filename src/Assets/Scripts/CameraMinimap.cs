/*
 * Drives an orthographic minimap camera over the level's scheme renderer, sizing zoom limits and
 * marker scales from that renderer's bounds. Start runs once, and may be forced early by
 * GetMinZoom or zoomAbsolute, to place the camera, set the zoom range and scale the markers. Each
 * zoom method clamps the orthographic size, then turns it into a 0–1 factor that rescales the
 * train markers, the scheme shader's "_Amount" value and the route line width. zoom_mem must run
 * before the zoom_to_point methods, because they pan between the position and point it stored.
 * Update calls whatever method is in the minimap_camera_position delegate each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CameraMinimap : MonoBehaviour {
    /// <summary>
    /// Largest orthographic size, which is the most zoomed-out view; Start computes it.
    /// </summary>
    public  float min_zoom;
    /// <summary>
    /// Smallest orthographic size, the most zoomed-in view; the names are the reverse of the size
    /// values.
    /// </summary>
    float max_zoom = 100f;
    /// <summary>
    /// Orthographic size recorded by zoom_mem, the base for the zoom_to_point methods.
    /// </summary>
    float zoom_memory;

    Camera cam;
    float temp;
    Renderer rend;
    Vector3 pos;
    Vector3 last_train_pos;
    Transform main_transform;
    Transform target_transform;
    Transform dummy_transform;
    Vector3 main_scale;
    Vector3 target_scale;
    /// <summary>
    /// World point under the cursor or touch, recorded by zoom_mem and clamped to the scheme
    /// bounds.
    /// </summary>
    Vector3 point_memory;
    Vector3 pos_memory;

    Vector3 target_freetrain_diplay_scale;
    Vector3 target_freetrain_diplay_minimal_scale;
    Vector3 dummy_scale;

    ObjectsGenerator objgen;
    LineRenderer routeComplex;

    bool started = false;
    public delegate void delegate_minimap_camera_position();

    /// <summary>
    /// Per-frame camera placement; Start sets it to the empty free mode, so the camera stays still
    /// until other code assigns a follow method.
    /// </summary>
    public delegate_minimap_camera_position minimap_camera_position;

    public float GetCurrentZoom()
    {

        return cam.orthographicSize;
    }

    public float GetMinZoom()
    {
        if (!started)               Start();
        return min_zoom;
    }

    public void SetMinZoom()
    {
        if (cam != null) zoomAbsolute(min_zoom);
    }

    public void SetMiddleZoom()
    {
        zoomAbsolute(Mathf.Lerp(min_zoom, max_zoom, .85f));
    }

    public void SetParamsBeforeOpen()
    {
        // 0 when fully zoomed in and 1 when fully zoomed out; this uses half the route-width
        // factor of the zoom methods.
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .004f, anim);
    }

    public void SetFreetrainTargetMimimalScale(float scale)
    {
        target_freetrain_diplay_minimal_scale = new Vector3(scale, scale, scale);
    }

    public void anim_minimap_camera_position_to_follow_main_train(Vector3 from_pos, float anim)
    {
        // Real_wagon_count >> 1 picks the middle wagon, e.g. index 2 of 5; y keeps the camera
        // height stored in pos.
        pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
        pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
        transform.position = Vector3.Lerp(from_pos, pos, anim);
    }

    public void anim_minimap_camera_pos_and_zoom(Vector3 from_pos, Vector3 to_pos,float start_zoom, float anim)
    {
        // Both ends take the current height, so only x and z move while the size eases from
        // start_zoom toward the closest zoom.
        from_pos.y = transform.position.y;
        to_pos.y = transform.position.y;
       
        transform.position = Vector3.Lerp(from_pos, to_pos, anim);
        zoomAbsolute(Mathf.Lerp(start_zoom, max_zoom, anim));
    }


    public void minimap_camera_position_to_follow_main_train()
    {
        // Skips the work in frames when the lead wagon has not moved; the camera still centres on
        // the middle wagon.
        if (objgen.maintrain.wagon[0].transform.position != last_train_pos)
        {
            pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
            pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
            transform.position = pos;
            last_train_pos = objgen.maintrain.wagon[0].transform.position;
        }
    }

    public void minimap_reset_pos()
    {
        // Same centring as the follow mode, applied at once; it also resets the lead-wagon
        // position that follow mode compares against.
        pos.x = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.x;
        pos.z = objgen.maintrain.wagon[objgen.maintrain.Real_wagon_count >> 1].position.z;
        transform.position = pos;
        last_train_pos = objgen.maintrain.wagon[0].transform.position;
    }

    public void minimap_set_camera_to_pos(Vector3 set_pos)
    {
        pos.x = set_pos.x;
        pos.z = set_pos.z;
        transform.position = pos;        
    }

    public void minimap_camera_position_to_free()
    {
       
    }

    public void zoomAbsolute(float zoom_value)
    {
        if (!started)               Start();
        // Mathf.Clamp takes (min, max), so the size stays in [100, min_zoom]. anim is 0 at size
        // 100 and 1 at min_zoom; with min_zoom 1200 and size 650, anim = 550/1100 = 0.5.
        cam.orthographicSize = Mathf.Clamp(zoom_value, max_zoom, min_zoom);
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * .003f, anim));
        // Markers scale from zero at the closest zoom up to their Start scale at the widest zoom.
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, anim);
        dummy_transform.localScale = Vector3.Lerp(Vector3.zero, dummy_scale, anim);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, anim);
        // Free-train targets never drop below the minimal scale, unlike the other markers.
        for (int i = 0; i < controls.CTRL.minimapFreetrainDisplayTarget.Length; i++)
        {
            controls.CTRL.minimapFreetrainDisplayTarget[i].transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, anim);
        }
        
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .008f, anim);
        
    }

    public void zoom(float zoom_value)
    {
        // Relative zoom: adds zoom_value to the current size, then applies the same rescaling as
        // zoomAbsolute.
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + zoom_value, max_zoom, min_zoom);
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * .003f, anim));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, anim);
        dummy_transform.localScale = Vector3.Lerp(Vector3.zero, dummy_scale, anim);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, anim);
        for (int i=0; i < controls.CTRL.minimapFreetrainDisplayTarget.Length;i++)
        {
            controls.CTRL.minimapFreetrainDisplayTarget[i].transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, anim);
        }
        
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .008f, anim);
        
    }

    public void zoom_to_point(float zoom_value)
    {
        cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + zoom_value, max_zoom, min_zoom);
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        // 0 at the size recorded by zoom_mem and 1 at the closest zoom, so zooming in pans from
        // pos_memory toward point_memory.
        float anim2 = (zoom_memory - cam.orthographicSize) / (zoom_memory - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * .003f, anim));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, anim);
        dummy_transform.localScale = Vector3.Lerp(Vector3.zero, dummy_scale, anim);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, anim);
        for (int i = 0; i < controls.CTRL.minimapFreetrainDisplayTarget.Length; i++)
        {
            controls.CTRL.minimapFreetrainDisplayTarget[i].transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, anim);
        }
        
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .008f, anim);
        
        // At the closest zoom the pan is skipped and the position stays where the last step left
        // it.
        if (cam.orthographicSize <= max_zoom) return;
        transform.position = Vector3.Lerp(pos_memory, point_memory, anim2);        
        
    }

    public void zoom_to_point_touch(float zoom_value)
    {
        // zoom_value is a factor of the size saved by zoom_mem, e.g. 0.5 halves it, so pinch
        // gestures stay relative to where they started.
        cam.orthographicSize = Mathf.Clamp(zoom_memory * zoom_value, max_zoom, min_zoom);
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        float anim2 = (zoom_memory - cam.orthographicSize) / (zoom_memory - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * .003f, anim));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, anim);
        dummy_transform.localScale = Vector3.Lerp(Vector3.zero, dummy_scale, anim);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, anim);
        for (int i = 0; i < controls.CTRL.minimapFreetrainDisplayTarget.Length; i++)
        {
            controls.CTRL.minimapFreetrainDisplayTarget[i].transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, anim);
        }
        
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .008f, anim);

        if (cam.orthographicSize <= max_zoom) return;
        transform.position = Vector3.Lerp(pos_memory, point_memory, anim2);

    }

    public void zoom_mem(Vector3 point)
    {
        // point is taken as a 0–1 screen position. Its offset from the centre, inverted, is scaled
        // by the view's world width and height. With aspect 1.5, size 200 and point.x 0.75, x
        // becomes -0.25 × 600 = -150.
        point_memory.x = .5f-point.x;
        point_memory.z = .5f-point.y;
        point_memory.y = 0;
        point_memory.x *= 2f * cam.aspect * cam.orthographicSize;
        point_memory.z *= 2f * cam.orthographicSize;
        point_memory += transform.position;
        point_memory.x = Mathf.Clamp(point_memory.x, rend.bounds.min.x, rend.bounds.max.x);
        point_memory.z = Mathf.Clamp(point_memory.z, rend.bounds.min.z, rend.bounds.max.z);

      
        // Stores the start state for the zoom_to_point methods.
        zoom_memory = cam.orthographicSize;
        pos_memory = transform.position; 
    }

    public void move(Vector3 move_value)
    {

        // Screen y becomes world z. Both components are scaled from screen fractions to world
        // units at the current zoom, then subtracted so the map follows the drag.
        move_value.z = move_value.y;
        move_value.y = 0;       
        move_value.x *= 2f * cam.aspect * cam.orthographicSize;
        move_value.z *= 2f * cam.orthographicSize;
        pos = transform.position;
        pos -= move_value;
        // The camera centre cannot leave the scheme's bounds.
        pos.x = Mathf.Clamp(pos.x,rend.bounds.min.x,  rend.bounds.max.x);
        pos.z = Mathf.Clamp(pos.z, rend.bounds.min.z, rend.bounds.max.z);
 
        transform.position = pos;
    }

    private void Awake()
    {
        // Runs before Start, so the camera and dummy marker are available to SetMinZoom and Start.
        dummy_transform = GameObject.Find("minimapTargetDummyTrain").GetComponentInChildren<Transform>();
        cam = GetComponent<Camera>();       
    }

    private void Start()
    {
        // Guard for forced early calls from GetMinZoom and zoomAbsolute.
        if (!started)    started = true; else return;
        minimap_camera_position = minimap_camera_position_to_free;
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        // The scheme object is found by the level name from ObjectsGenerator with "_scheme(Clone)"
        // appended.
        string nm = GameObject.Find("objects").GetComponent<ObjectsGenerator>().Level_name+"_scheme(Clone)";



        rend = GameObject.Find(nm).GetComponentInChildren<Renderer>();
        Vector3 sortpos = rend.bounds.center;
        // Camera sits at height 500 above the scheme's centre; pos keeps this y for later moves.
        sortpos.y = 500;
        transform.position = sortpos;
        pos = transform.position;

        float max_obj = rend.bounds.size.z;
        // Takes whichever of depth or width-over-aspect needs the larger half-height. E.g. 2000
        // deep, 3000 wide, aspect 1.5 gives 2000, so min_zoom = 1000 + 200 = 1200.
        if (max_obj < (rend.bounds.size.x / cam.aspect)) max_obj = rend.bounds.size.x / cam.aspect;
        min_zoom = ((max_obj) / 2)+200;
        cam.orthographicSize = min_zoom;

        main_transform = GameObject.Find("minimapMainTrain").GetComponentInChildren<Transform>();
        // Marker scales grow with min_zoom, so larger schemes get larger markers at the widest
        // zoom.
        main_scale = main_transform.localScale * min_zoom * .0003f;

        dummy_scale = dummy_transform.localScale * min_zoom * .0003f;

        target_transform = transform.parent.Find("minimap_target").GetComponent<Transform>();
        target_scale = target_transform.localScale * min_zoom *.0003f;
        target_freetrain_diplay_scale = target_transform.localScale * min_zoom * .0002f;

        // Default floor, replaceable through SetFreetrainTargetMimimalScale.
        target_freetrain_diplay_minimal_scale = new Vector3(30, 30, 30);

        // The size equals min_zoom here, so anim is 1 and everything starts at its widest-zoom
        // scale.
        float anim = (cam.orthographicSize - max_zoom) / (min_zoom - max_zoom);
        rend.material.SetFloat("_Amount", Mathf.Lerp(-1.5f, min_zoom * .003f, anim));
        main_transform.localScale = Vector3.Lerp(Vector3.zero, main_scale, anim);
        dummy_transform.localScale = Vector3.Lerp(Vector3.zero, dummy_scale, anim);
        target_transform.localScale = Vector3.Lerp(Vector3.zero, target_scale, anim);
        for (int i = 0; i < controls.CTRL.minimapFreetrainDisplayTarget.Length; i++)
        {
            controls.CTRL.minimapFreetrainDisplayTarget[i].transform.localScale = Vector3.Lerp(target_freetrain_diplay_minimal_scale, target_freetrain_diplay_scale, anim);
        }
        routeComplex = PathAnalizer.PA.path_route_complex_helper.GetComponent<LineRenderer>();        
        routeComplex.startWidth = Mathf.Lerp(3f, min_zoom * .008f, anim);
        
    }
    
    private void Update()
    {
        minimap_camera_position();     
    }
}
