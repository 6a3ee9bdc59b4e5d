/*
 * Colours a switch's forward and turn indicators each frame from PathAnalizer occupancy and
 * reservation checks. Red means occupied, with a separate colour for blocked; yellow means the
 * reservation check passed; green means neither. Bright variants mark the branch the switch is set
 * to (switch_info[0]), dark variants mark the other. The set branch is enlarged and drawn later.
 * An electric train sees a "no electricity" object on branch types 4 or 3. Entry of the main
 * train's first wagon tells PathAnalizer to shift.
 */
using UnityEngine;


public class switch_detect : MonoBehaviour
{
    public int[] switch_info;
    int[] paths;
    int[] paths_reserve;

    public Color color_red_on;
    public Color color_green_on;
    public Color color_yellow_on;
    public Color color_red_on_dark;
    public Color color_green_on_dark;
    public Color color_yellow_on_dark;
    public Color color_red_blocked;
    Color curcolor;

    void Start()
    {
        // get paths
        objgen = GameObject.Find("objects").GetComponent<ObjectsGenerator>();
        switch_info = GameObject.Find("path").GetComponent<PathAnalizer>().switch_info;
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();
        paths = pathanalizer.paths;
        paths_reserve = pathanalizer.paths_reserve;


        // Child 0's first and second children are the forward and turn indicators.
        forward_trans = gameObject.transform.GetChild(0).transform.GetChild(0);
        turn_trans = gameObject.transform.GetChild(0).transform.GetChild(1);


        rend_forward = gameObject.transform.GetChild(0).transform.GetChild(0).GetComponentInChildren<Renderer>();
        rend_turn = gameObject.transform.GetChild(0).transform.GetChild(1).GetComponentInChildren<Renderer>();
        propBlockForward = new MaterialPropertyBlock();
        propBlockTurn = new MaterialPropertyBlock();

        colorID = Shader.PropertyToID("_Color");

        // Loading the existing blocks means only the colour is overridden when they are set back.
        rend_forward.GetPropertyBlock(propBlockForward);
        rend_turn.GetPropertyBlock(propBlockTurn);


        train_id = GameObject.Find("train").GetComponent<MainTrain>().train_id;
        no_electricity = GameObject.Find("no_electricity");
    }

    PathAnalizer pathanalizer;

    Transform forward_trans, turn_trans;

    Renderer rend_forward;
    Renderer rend_turn;

    MaterialPropertyBlock propBlockForward;
    MaterialPropertyBlock propBlockTurn;

    int colorID;

    int turnOccupation;
    int Occupation;
    int train_id;

    GameObject no_electricity;
    ObjectsGenerator objgen;

    private void OnTriggerEnter(Collider other)
    {

        // Only the main train's first wagon triggers the shift; other colliders are ignored.
        if (other.gameObject.GetInstanceID() == objgen.maintrain.wagon[0].gameObject.GetInstanceID())
        {
            pathanalizer.switch_detect_shift();
        }
    }

	private void Update()
	{
        // A result above 0 shows red, and exactly 2 switches to the blocked red.
        Occupation = pathanalizer.checkoccupation_and_reservation_2(switch_info[1], train_id);
        if (Occupation > 0)
        {
            curcolor = switch_info[0] == 0 ? color_red_on : color_red_on_dark;
            if (Occupation == 2)
                curcolor = color_red_blocked;
            propBlockForward.SetColor(colorID, curcolor);
        }
        else if (pathanalizer.checkoccupation_and_reservation(switch_info[2], train_id))
        {
            curcolor = switch_info[0] == 0 ? color_yellow_on : color_yellow_on_dark;
            propBlockForward.SetColor(colorID, curcolor);
        }
        else
        {
            curcolor = switch_info[0] == 0 ? color_green_on : color_green_on_dark;
            propBlockForward.SetColor(colorID, curcolor);
        }

        turnOccupation = pathanalizer.checkoccupation_and_reservation_2(switch_info[3], train_id);
        // If the turn check finds nothing and switch_info[5] names a path, occupancy becomes paths
        // + paths_reserve + 2 of that path. With both at 0 this gives 2, so the turn shows red.
        if (turnOccupation == 0 && switch_info[5] != -1)
            turnOccupation = (paths[switch_info[5]] + paths_reserve[switch_info[5]] + 2);

        if (turnOccupation > 0)
        {
            curcolor = switch_info[0] == 1 ? color_red_on : color_red_on_dark;
            // The turn uses blocked red when occupancy equals blocker_id + 1, unlike the fixed
            // value 2 used for forward.
            if (turnOccupation == pathanalizer.blocker_id+1)
                curcolor = color_red_blocked;
            propBlockTurn.SetColor(colorID, curcolor);
        }
        else if (pathanalizer.checkoccupation_and_reservation(switch_info[4], train_id))
        {
            curcolor = switch_info[0] == 1 ? color_yellow_on : color_yellow_on_dark;
            propBlockTurn.SetColor(colorID, curcolor);
        }
        else
        {
            curcolor = switch_info[0] == 1 ? color_green_on : color_green_on_dark;
            propBlockTurn.SetColor(colorID, curcolor);
        }


        // Both blocks are applied after all colour choices so each renderer gets one update per
        // frame.
        rend_forward.SetPropertyBlock(propBlockForward);
        rend_turn.SetPropertyBlock(propBlockTurn);


        // The set branch gets enabled_scale and render queue 3000, so it draws after the other at
        // 2500. Writing renderQueue through .material gives each renderer its own material
        // instance.
        if (switch_info[0] == 0)
        {
            turn_trans.localScale = disabled_scale;
            forward_trans.localScale = enabled_scale;
            rend_turn.material.renderQueue = 2500;
            rend_forward.material.renderQueue = 3000;
            // The marker shows only if the train is electric and the set branch's switch_info[6]
            // code matches: 4 for forward, 3 for turn.
            if (switch_info[6] == 4 && objgen.maintrain.is_electric)
            {
                no_electricity.SetActive(true);
            }
            else
            {
                no_electricity.SetActive(false);
            }
        }
        else
        {
            turn_trans.localScale = enabled_scale;
            forward_trans.localScale = disabled_scale;
            rend_turn.material.renderQueue = 3000;
            rend_forward.material.renderQueue = 2500;
            if (switch_info[6] == 3 && objgen.maintrain.is_electric)
            {
                no_electricity.SetActive(true);
            }
            else
            {
                no_electricity.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The inactive indicator keeps near its base size and is shortened, while the active one is
    /// enlarged and stretched to 2 in length.
    /// </summary>
    Vector3 disabled_scale = new Vector3(1, 1, 0.8f);
    Vector3 enabled_scale = new Vector3(1.2f, 1.2f, 2);
}
