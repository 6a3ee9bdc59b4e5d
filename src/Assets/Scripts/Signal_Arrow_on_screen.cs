/*
 * Shows a UI arrow at the screen edge pointing towards an off-screen target, and writes the
 * distance to it into a text element. The target is a wagon set through Set_Train_to_Display or
 * Set_Wagon_to_Display, or, when none is assigned, the position from PathAnalizer. Update projects
 * the target with the main camera, clamps it to the screen, turns the arrow from the screen centre
 * towards it, and starts a fade coroutine when visibility changes. A coroutine started in Start
 * recalculates the distance, scaled by 0.001, about once per second and shows it with one decimal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Signal_Arrow_on_screen : MonoBehaviour
{
	public float target_dist;
	/// <summary>
	/// The distance times 10, truncated; the text is only rewritten when this changes, and -1
	/// forces the next write.
	/// </summary>
	int targetDistInt;
	int targetDistIntLast = -1;

	public MainTrain maintrain;
    public Targets[] targets;

	public Vector3 target_pos;
	Vector3 target_pos_on_screen;
	Vector3 center_pos;
	Vector3 dir;
	Vector3 small_scale = new Vector3 (0.6f, 0.6f, 0.6f);
	Vector3 large_scale = new Vector3 (1f, 1f, 1f);

	controls ctrl;
	PathAnalizer pathanalizer;
	Image image;
	Camera uicam;
	Color color;

	WaitForSeconds dist_calculate_delay = new WaitForSeconds(1);


	bool status;
	bool last_status;
	/// <summary>
	/// -100 never equals a target index, so the first loop pass counts as a target change.
	/// </summary>
	int lastTarget = -100;

	Coroutine anim_arrow_coroutine;

	

	Text txt_target_dist;
	Camera camera;

	Transform vagon_to_display;
	public bool vagon_to_display_assigned;

	bool dont_show;




	/// <summary>
	/// For the main train the middle of wagon[] up to Real_wagon_count is used; for other trains
	/// the middle child, so 6 children give child 3. Passing null clears the assignment, and Update
	/// falls back to the PathAnalizer position.
	/// </summary>
	public void Set_Train_to_Display(GameObject train)
	{
		targetDistIntLast = -1;

		if (train != null)
		{
			if (maintrain.gameObject.GetInstanceID() == train.GetInstanceID())
			{
				vagon_to_display = maintrain.wagon[maintrain.Real_wagon_count >> 1].transform;
			}
			else
			{
                int wagon_length = train.transform.childCount;

                vagon_to_display = train.transform.GetChild(wagon_length >> 1).GetComponent<Transform>();
			}

			vagon_to_display_assigned = true;
		}
		else { vagon_to_display = null; vagon_to_display_assigned = false; }
	}
	public void Set_Wagon_to_Display(GameObject wagon)
	{
		vagon_to_display = wagon.transform;
		vagon_to_display_assigned = true;
	}





	/// <summary>
	/// t is the total time elapsed, and each frame starts from the alpha already reached, so the
	/// fade gets close to to_alpha quickly and reaches it once a second has passed.
	/// </summary>
	IEnumerator Animate_arrow(float to_alpha, Vector3 to_scale)
	{
		color = image.color;
		float animtime = 0f;

		

		while (animtime < 1)
		{
			animtime += Time.deltaTime;

			


			color.a = Mathf.Lerp(color.a, to_alpha, animtime);
			image.color = color;
			yield return null;
		}
	}

	/// <summary>
	/// Recalculates immediately from the train's average position without updating the text.
	/// </summary>
	public void Calculate_target_distance_Force()
	{
		target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.averagePos);
	}

	/// <summary>
	/// Calculates once immediately, then once per loop with a one-second delay. For a connected
	/// train and a TS target it measures from the wagon at index_for_target rather than from the
	/// average position.
	/// </summary>
	IEnumerator Calculate_target_distance()
	{
		if (ctrl.currentTarget >= 0)
		{
			if (maintrain.connect_status && ctrl.targets[ctrl.currentTarget].type == TargetType.TS)
			{
				target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.wagon_pos[maintrain.index_for_target]);
            }
			else
			{
                target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.averagePos);
            }
		}
		else
		{
            target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.averagePos);
        }
		
		// 2.37 gives 23, and the text shows "2.4" because the format rounds.
		targetDistInt = (int)(target_dist * 10);

        // At 0.1 or less the text is forced to "0.0" on every pass.
        if (target_dist <= 0.1f)
        {
            txt_target_dist.text = "0.0";
        }
        else if (targetDistInt != targetDistIntLast)
        {
            txt_target_dist.text = target_dist.ToString("0.0");
            targetDistIntLast = targetDistInt;
        }
        yield return dist_calculate_delay;



        while (true)
		{
			// After a target switch the loop waits an extra second before the next reading.
			if(lastTarget != ctrl.currentTarget)
            {
                yield return dist_calculate_delay;
			}

            if (ctrl.currentTarget >= 0)
            {
                if (maintrain.connect_status && ctrl.targets[ctrl.currentTarget].type == TargetType.TS)
                {
                    target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.wagon_pos[maintrain.index_for_target]);
                }
                else
                {
                    target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.averagePos);
                }
            }
            else
            {
                target_dist = 0.001f * Vector3.Magnitude(target_pos - maintrain.averagePos);
            }

			targetDistInt = (int)(target_dist * 10);
            
            if (target_dist <= 0.1f)
            {
                txt_target_dist.text = "0.0";
            }
            else if (targetDistInt != targetDistIntLast)
			{
				txt_target_dist.text = target_dist.ToString("0.0");
				targetDistIntLast = targetDistInt;
            }
                
			lastTarget = ctrl.currentTarget;
            yield return dist_calculate_delay;
		}
	}

	/// <summary>
	/// Every reference is found by object name; the arrow starts fully transparent. center_pos is
	/// computed once here from the screen size.
	/// </summary>
	void Start()
	{
		camera = Camera.main;
		txt_target_dist = GameObject.Find("Text_TARGET").GetComponent<Text>();
		maintrain = GameObject.Find("train").GetComponent<MainTrain>();
		pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
        uicam = GameObject.Find("Interface Camera").GetComponent<Camera>();
		image = GetComponent<Image>();
		color = image.color;
		color.a = 0;
		image.color = color;

        targets = ctrl.targets;

		center_pos = new Vector3(Screen.width/2, Screen.height/2, 0);

        StartCoroutine(Calculate_target_distance());
	}

    public void re_set_targets()
    {
        targets = ctrl.targets;
    }

    void Update()
	{
		// The arrow is hidden when the displayed wagon is the main train's own middle wagon.
		dont_show = false;
		if (vagon_to_display_assigned)
		{
            target_pos = vagon_to_display.position;

			if(vagon_to_display.GetInstanceID() == maintrain.wagon[maintrain.Real_wagon_count >> 1].transform.GetInstanceID()) {
				dont_show = true;
				status = false;
			}

		}
		else
		{
            target_pos = pathanalizer.target_pos_for_signal_arrow;
        }

		if(!dont_show)
        {
            target_pos_on_screen = camera.WorldToScreenPoint(target_pos);

			status = false;

			// The arrow only appears for targets that are off screen and farther than 0.033.
			if (target_pos_on_screen.x < 0 || target_pos_on_screen.x > Screen.width || target_pos_on_screen.y < 0 || target_pos_on_screen.y > Screen.height)
			{
				if (target_dist > 0.033f)
				{
					if (target_pos_on_screen.x < 0)
					{
						target_pos_on_screen.x = 0;
					}
					if (target_pos_on_screen.x > Screen.width)
					{
						target_pos_on_screen.x = Screen.width;
					}
					if (target_pos_on_screen.y < 0)
					{
						target_pos_on_screen.y = 0;
					}
					if (target_pos_on_screen.y > Screen.height)
					{
						target_pos_on_screen.y = Screen.height;
					}
					// For a point behind the camera the projection is mirrored, so flipping both
					// coordinates points the arrow the right way: a clamped x of 0 becomes
					// Screen.width.
					if (target_pos_on_screen.z < 0)
					{
						target_pos_on_screen.x = Screen.width - target_pos_on_screen.x;
						target_pos_on_screen.y = Screen.height - target_pos_on_screen.y;
					}
					

			
					dir = (target_pos_on_screen - center_pos).normalized;

					float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;


					// Atan2 measures from the +x axis, and subtracting 90 turns a graphic drawn
					// pointing up to face dir.
					transform.rotation = Quaternion.Euler(0, 0, angle - 90);

					status = true;
				}
				
						
			}

        }



		// A new fade starts only when visibility changes, and any fade still running is stopped
		// first so two fades never fight over the alpha.
		if (status != last_status)
		{
			if (anim_arrow_coroutine != null) StopCoroutine(anim_arrow_coroutine);

			if(status)
            {
                anim_arrow_coroutine = StartCoroutine(Animate_arrow(1, large_scale));
            }
			else
            {
				anim_arrow_coroutine = StartCoroutine(Animate_arrow(0, small_scale));
			}

			last_status = status;
		}
	}
}
