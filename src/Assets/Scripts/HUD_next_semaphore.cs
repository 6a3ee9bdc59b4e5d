/*
 * Colours a HUD light to show the signal state ahead of the main train. Start caches the
 * PathAnalizer arrays and the light's renderer. Each Update reads the main train's
 * block_point_to_check pair and asks the analyser for the next two block points. It then sums the
 * block and path entries at the first of those points. A sum above zero sets red and anything else
 * sets green, and while the sum is exactly zero an occupied second point switches the light to
 * yellow. Colours go through a MaterialPropertyBlock, so the shared material itself is not
 * changed.
 */
using UnityEngine;

public class HUD_next_semaphore : MonoBehaviour {

    [SerializeField]
    public Color color_red_on, color_green_on, color_yellow_on;
    private Color curcolor;

    private MaterialPropertyBlock propBlock;
    private int colorID;

    private MainTrain maintrain;

    private int block;
    private int path;
    private int point1, point2;
    private int[] points_block;
    private int[] points_path;

    public int status;
    public bool next_block_status;
    private bool last_next_block_status;

    private int[] blocks;
    private int[] paths;
    private Renderer rend_light;
    private int block_point_to_check;
    private int block_point_to_check_increment;
    private PathAnalizer pathanalizer;

    void Start () {
        pathanalizer = GameObject.Find("path").GetComponent<PathAnalizer>();

        maintrain = GameObject.Find("train").GetComponent<MainTrain>();

        blocks = pathanalizer.GetComponent<PathAnalizer>().blocks;
        points_block = pathanalizer.GetComponent<PathAnalizer>().points_block;
        paths = pathanalizer.GetComponent<PathAnalizer>().paths;
        points_path = pathanalizer.GetComponent<PathAnalizer>().points_path;
        rend_light = GetComponent<Renderer>();
        propBlock = new MaterialPropertyBlock();
        colorID = Shader.PropertyToID("_Color");
        // Reading the existing block first keeps any other values already set on this renderer
        // when _Color is overwritten later.
        rend_light.GetPropertyBlock(propBlock);
    }

    /// <summary>
    /// Starting at -1 means the first frame's status differs, unless it is itself -1, so a colour
    /// is applied on that first frame.
    /// </summary>
    private int laststatus=-1;
    void Update () {
        block_point_to_check = maintrain.block_point_to_check;
        block_point_to_check_increment = maintrain.block_point_to_check_increment;
        pathanalizer.find_next_2_block_point(block_point_to_check, block_point_to_check_increment, out point1, out point2);
        block = points_block[point1];
        path = points_path[point1];

        // For example, blocks[block] = 0 and paths[path] = 1 give status 1, which is red; only a
        // sum of exactly 0 lets the yellow check below run.
        status = blocks[block] + paths[path];

        if (laststatus != status)
        {
            if (status > 0)
            {
                curcolor = color_red_on;
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            else
            {
                // Clearing the saved flag forces the yellow check below to run again this frame.
                // Without it, a second point that stayed occupied while the light was red would
                // leave the light green.
                last_next_block_status = false;

                curcolor = color_green_on;
                propBlock.SetColor(colorID, curcolor);
                rend_light.SetPropertyBlock(propBlock);
            }
            laststatus = status;
        }

        next_block_status = pathanalizer.checkoccupation(point2);


        if (status == 0)
        {
            if (last_next_block_status != next_block_status)
            {
                if (next_block_status)
                {
                    curcolor = color_yellow_on;
                    propBlock.SetColor(colorID, curcolor);
                    rend_light.SetPropertyBlock(propBlock);
                }
                else
                {
                    curcolor = color_green_on;
                    propBlock.SetColor(colorID, curcolor);
                    rend_light.SetPropertyBlock(propBlock);
                }

                last_next_block_status = next_block_status;
            }
        }
        
        
        
        
    }

}
