/*
 * Places a 3D marker over one wagon of the current target and fades it through the shader's
 * "_Opacity" value. The marker's parent transform is reparented onto the chosen wagon, so it
 * follows that wagon without being moved every frame. Set_Wagons_to_Display(int) picks the first
 * wagon for a target in ctrl.targets. The parameterless overload advances to the next suitable
 * wagon in a cycle, and Update calls it each time the integer part of ctrl.timer*3 changes, while
 * opacity is above 0.01. Awake must run first, since both overloads read ctrl.
 */
using UnityEngine;

public class Signal_Arrow : MonoBehaviour
{
	/// <summary>
	/// Renderer.material returns this renderer's own material instance, so opacity changes here do
	/// not touch other objects sharing the asset.
	/// </summary>
	Material mat;
	
	public float phase;
	public float opacity = 1;
	int opacityID;
	/// <summary>
	/// Set to 3 units down in Start and added to the wagon's world position when the parent is
	/// placed.
	/// </summary>
	Vector3 offset;
	Vector3 startpos;
	/// <summary>
	/// The marker's starting local position; only its z is changed later, to half of the shown
	/// wagon's second_axis.
	/// </summary>
	Vector3 centerpos;
	/// <summary>
	/// The target's wagonForFreetrainReference, or -1 when it has none; it selects which cycling
	/// rule the parameterless overload uses.
	/// </summary>
	private int wagon_index = -1;
	
	public Transform vagon_to_display;
	public Transform vagon_to_look_at;

	Transform parent;
	Renderer rend;

	controls ctrl;

	/// <summary>
	/// Index into ctrl.targets set by Set_Wagons_to_Display(int) and reused by the parameterless
	/// overload on every cycle.
	/// </summary>
	int target_number;

	/// <summary>
	/// Index into the target's wagons_tc_full of the wagon currently shown.
	/// </summary>
	int wagon_cur;

	/// <summary>
	/// The last value of (int)(ctrl.timer*3) at which the wagon was cycled.
	/// </summary>
	int last_timer_save;

	/// <summary>
	/// When following the player train, only traincollider wagons belonging to this FreeTrain are
	/// accepted by the cycling loop.
	/// </summary>
	FreeTrain show_freetain;

	bool first_freetrain_set;

	/// <summary>
	/// Setting parent to null keeps the transform's world pose, so the marker stays where it is but
	/// stops following the wagon.
	/// </summary>
	public void ParentToWorld()
	{
		parent.parent = null;
	}

	/// <summary>
	/// Shows the middle child of the train and faces the child before it: with 5 children, child 2
	/// is shown and child 1 is looked at. The train needs at least two children, because the
	/// look-at index is one less than the middle index.
	/// </summary>
	public void Set_Train_to_Display(GameObject train)
	{
		int wagon_length = train.transform.childCount;
		// Resetting the reference index makes the next cycle use the ordinary search instead of
		// the reference-wagon rule.
		wagon_index = -1;

        vagon_to_display = train.transform.GetChild(wagon_length >> 1).GetComponent<Transform>();
		vagon_to_look_at = train.transform.GetChild((wagon_length >> 1) - 1).GetComponent<Transform>();

		// parent is cached in Start, so a call made before Start only stores the wagons, and Start
		// then attaches to vagon_to_display.
		if (parent)
		{
			parent.position = vagon_to_display.position;
			parent.LookAt(vagon_to_look_at);
			// The marker is attached to the wagon's first child, not to the wagon itself.
			parent.parent = vagon_to_display.GetChild(0);
		}
	}

	/// <summary>
	/// The player case applies when the target's path is PL, the player train is connected and the
	/// FreeTrain at index_for_target is enabled. That FreeTrain is followed only if its first wagon
	/// belongs to it; otherwise the target is treated as a normal one. Without a reference wagon, a
	/// T target starts at wagon 0, and other targets start at the first traincollider or truck
	/// entry. In the player case, a traincollider entry only counts if it belongs to show_freetain.
	/// </summary>
	public void Set_Wagons_to_Display(int set_target_number)
	{
		target_number = set_target_number;

		bool is_player_train = ctrl.targets[target_number].path == Pathes.PL;


		first_freetrain_set = false;
		if (is_player_train && ctrl.train.connect_status && ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.enabled)
		{
			if (ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.wagon_tc[0].ft == ctrl.train.wagon_tc[ctrl.train.index_for_target].ft)
			{
				first_freetrain_set = true;
				show_freetain = ctrl.train.wagon_tc[ctrl.train.index_for_target].ft;
			}
			else
				is_player_train = false;
		}


		wagon_index = ctrl.targets[target_number].wagonForFreetrainReference;
		// A reference wagon is used as it is, and the method returns before moving the marker, so
		// placement waits for the next cycle from Update.
		if (ctrl.targets[target_number].wagonForFreetrainReference != -1)
		{
			wagon_cur = ctrl.targets[target_number].wagonForFreetrainReference;
			return;
		}
		else
		{
			if (ctrl.targets[target_number].type == TargetType.T)
			{
				wagon_cur = 0;
			}
			else
			{
				// If no entry qualifies, wagon_cur keeps its previous value.
				for (int i = 0; i < ctrl.targets[target_number].wagons_tc_full.Length; i++)
				{
					if (ctrl.targets[target_number].wagons_tc_full[i].collision_type == collision_types.traincollider)
					{
						if (is_player_train)
						{

							if (first_freetrain_set)
							{
								if (ctrl.targets[target_number].wagons_tc_full[i].ft == show_freetain)
								{
									wagon_cur = i;
									break;
								}
								else
									continue;
							}
							else
							{
								first_freetrain_set = true;
								show_freetain = ctrl.train.wagon_tc[ctrl.train.index_for_target].ft;
							}

						}

						wagon_cur = i;
						break;
					}
					else if (ctrl.targets[target_number].wagons_tc_full[i].collision_type == collision_types.truck)
					{
						wagon_cur = i;
						break;
					}
				}
			}
		}

		// Guards against a wagon_cur left over from a longer wagon list.
		if (wagon_cur >= ctrl.targets[target_number].wagons_tc_full.Length) wagon_cur = 0;

        vagon_to_display = ctrl.targets[target_number].wagons_tc_full[wagon_cur].transform;

        if (parent != null)
		{
			// The marker's local z is moved to half of second_axis. The parent takes the wagon's
			// rotation and its position 3 units lower, then becomes a child of the wagon.
			centerpos.z = ctrl.targets[target_number].wagons_tc_full[wagon_cur].second_axis * 0.5f;
			transform.localPosition = centerpos;
			parent.position = vagon_to_display.position + offset;
			parent.rotation = vagon_to_display.rotation;
			parent.parent = vagon_to_display;
		}
	}

    /// <summary>
    /// Returns at once when the target has no wagon list. Otherwise it repeats the player-train
    /// check from the indexed overload, steps to the next wagon and keeps stepping past unsuitable
    /// ones.
    /// </summary>
    public void Set_Wagons_to_Display()
    {
        if (ctrl.targets[target_number].wagons_tc_full == null) return;


        bool is_player_train = ctrl.targets[target_number].path == Pathes.PL;


        first_freetrain_set = false;
        if (is_player_train && ctrl.train.connect_status && ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.enabled)
        {
            if (ctrl.train.wagon_tc[ctrl.train.index_for_target].ft.wagon_tc[0].ft == ctrl.train.wagon_tc[ctrl.train.index_for_target].ft)
            {
                first_freetrain_set = true;
                show_freetain = ctrl.train.wagon_tc[ctrl.train.index_for_target].ft;
            }
            else
                is_player_train = false;
        }


        // The start index is saved so that every search loop ends after one full lap, even when no
        // wagon qualifies.
        int w_cur = wagon_cur;

        // Always moves one step first, with wrap-around: with 4 wagons, index 3 becomes 0.
        wagon_cur++;
        if (wagon_cur >= ctrl.targets[target_number].wagons_tc_full.Length)
        {
            wagon_cur = 0;
        }

        //Пытаемся постоянно поменять вагон на другой не торцевой
        if (wagon_index == -1)
        {
            // T targets skip the search, and any wagon is accepted for them by the final check.
            if (ctrl.targets[target_number].type != TargetType.T)
            {
                // true means the current candidate is unsuitable and stepping must go on.
                bool exit_loop = true;

                //если ведем целиком поезд то...
                if (is_player_train)
                {
                    //...если не определили цель в сцепке то...
                    if (!first_freetrain_set)
                    {
                        //...ищем цель с игроком в сцепке
                        for (int i = 0; i < ctrl.targets[target_number].wagons_tc_full.Length; i++)
                        {
                            if (ctrl.targets[target_number].wagons_tc_full[i].collision_type == collision_types.traincollider)
                            {
                                first_freetrain_set = true;
                                // Takes the FreeTrain of the first traincollider entry in the
                                // target's list.
                                show_freetain = ctrl.targets[target_number].wagons_tc_full[i].ft;
                                break;
                            }
                        }
                    }

                    //...если нашли и его не обноружили в озможной цели то выходим из цикла "While"
                    if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.traincollider && ctrl.targets[target_number].wagons_tc_full[wagon_cur].ft == show_freetain)
                    {
                        exit_loop = false;
                    }

                }
                else
                {
                    //если есть вагон - выходим из цикла while
                    if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.traincollider)
                    {
                        exit_loop = false;
                    }
                    //Если есть Truck - выходим из цикла while
                    else if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.truck)
                    {
                        exit_loop = false;
                    }
                }

                //значит не нашли ни чего - неподходящий
                while (exit_loop)
                {
                    // Inside this loop only traincollider entries can end the search; trucks are
                    // accepted only by the check above for the first candidate.
                    wagon_cur++;
                    if (wagon_cur >= ctrl.targets[target_number].wagons_tc_full.Length)
                    {
                        wagon_cur = 0;
                    }

                    if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.traincollider)
                    {
                        exit_loop = false;

                        //если целиком ведем поезд....
                        if (is_player_train)
                        {
                            //если найденный наш таже выходим тз цикла while
                            if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].ft != show_freetain)
                            {
                                exit_loop = true;
                            }
                        }
                    }

                    // After a full lap wagon_cur is back at the start index, so the shown wagon
                    // stays the same.
                    if (w_cur == wagon_cur) break;
                }
            }

        }
        else
        {
            // Steps until it reaches a wagon whose ftcur equals the reference wagon's ftcur,
            // wrapping at the end of the list.
            while (controls.CTRL.targets[target_number].wagons_tc[wagon_cur].ftcur != controls.CTRL.targets[target_number].wagons_tc[wagon_index].ftcur)
            {
                wagon_cur++;
                if (wagon_cur >= ctrl.targets[target_number].wagons_tc_full.Length)
                {
                    wagon_cur = 0;
                }

                if (w_cur == wagon_cur) break;
            }
        }

        // The marker is only moved onto a traincollider or truck entry, or onto any entry of a T
        // target; otherwise it stays on the previous wagon.
        if (ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.traincollider || ctrl.targets[target_number].type == TargetType.T || ctrl.targets[target_number].wagons_tc_full[wagon_cur].collision_type == collision_types.truck)
        {
            vagon_to_display = ctrl.targets[target_number].wagons_tc_full[wagon_cur].transform;
            if (parent != null)
            {
                centerpos.z = ctrl.targets[target_number].wagons_tc_full[wagon_cur].second_axis * 0.5f;
                transform.localPosition = centerpos;
                parent.position = vagon_to_display.position + offset;
                parent.rotation = vagon_to_display.rotation;
                parent.parent = vagon_to_display;
            }
        }
    }


    /// <summary>
    /// ctrl is found in Awake so it is available even if another script calls Set_Wagons_to_Display
    /// before this object's Start.
    /// </summary>
    void Awake()
	{
		ctrl = GameObject.Find("Interface Camera").GetComponent<controls>();
	}
    /// <summary>
    /// Caches the parent, the material and the shader property id, then attaches the parent to
    /// vagon_to_display if that was assigned earlier.
    /// </summary>
    void Start()
	{
		parent = transform.parent;
		rend = GetComponent<Renderer>();
		mat = rend.material;
		opacityID = Shader.PropertyToID("_Opacity");
		offset = new Vector3(0f, -3f, 0f);
		startpos = transform.position;
		centerpos = transform.localPosition;
		if (vagon_to_display)
		{
			parent.position = vagon_to_display.position;
			parent.rotation = vagon_to_display.rotation;
			parent.parent = vagon_to_display;
		}
	}
	/// <summary>
	/// Writes to the material immediately, even while the marker is not visible; mat is only set
	/// after Start.
	/// </summary>
	public void SetOpacity(float opacity_to_set)
	{
		opacity = opacity_to_set;
		mat.SetFloat(opacityID, opacity);
    }

    void Update()
    {

        // At 0.01 or below, the marker neither cycles nor updates its material.
        if (opacity > 0.01f)
        {
            // Cycling happens at most about three times per unit of ctrl.timer: a timer of 1.30
            // gives 3 and 1.34 gives 4, so the wagon changes at that step.
            if ((int)(ctrl.timer*3) != last_timer_save)
            {
                Set_Wagons_to_Display();
                last_timer_save = (int)(ctrl.timer * 3);
            }

            // While the marker is off screen the material is left alone; SetOpacity still writes
            // the value directly.
            if (rend.isVisible)
                mat.SetFloat(opacityID, opacity);
        }
    }
}
