/*
 * Drives a signal light from PathAnalizer's occupancy and reservation arrays. Start caches those
 * arrays and finds the neighbouring points. While the signal is visible, check_status polls every
 * 0.3 s. It shows red when its section is occupied or reserved, unless the reservation belongs to
 * the train standing in the previous section. Green may turn yellow depending on the check of the
 * section ahead. The colour goes into a MaterialPropertyBlock; a realistic signal also moves its
 * light to the matching height.
 */
using System.Collections;
using UnityEngine;

public class semaphore : MonoBehaviour
{
	//semaphore settings ---------------------------------------------------------------------------
	public int point;
	/// <summary>
	/// Point after `point` in the `increment` direction; set in Start.
	/// </summary>
	public int next_point;
	public int increment;
	public int block;
	public int prev_block;
	public int path;
	public int prev_path;
	public GameObject light;
	public Color color_red_on;
	public Color color_green_on;
	public Color color_yellow_on;

	//semaphore checks ------------------------------------------------------------------------------
	public int status;
	public int status_reserve;
	public int prestatus;
	public bool next_block_status;
	public bool semaphore_is_green;
	public bool status_changed = false;

	/// <summary>
	/// Values from the previous poll; any difference marks the signal state as changed.
	/// </summary>
	private int laststatus = -1;
	private int laststatus_reserve = -1;
	private int lastprestatus = -1;
	private bool last_next_block_status = false;
	private Color curcolor;
	private MaterialPropertyBlock propBlock;
	private int colorID;
	private int cur_train_id;
	private Renderer rend_light;
	private WaitForSeconds delay = new WaitForSeconds(0.3f);

	private int[] blocks;
	private int[] blocks_reserve;
	private int[] paths;
	private int[] paths_reserve;
	private byte[] entrance_blocker;
	private PathAnalizer pathanalizer;

	public bool isRealistic = false;
	public float greenYPos;
	public float yellowYPos;
	public float redYPos;
	private Vector3 lightPos;

	// -----------------------------------
	void Start()
	{
		// Keeps the arrays PathAnalizer exposes at Start; every poll reads their current elements.
		pathanalizer = PathAnalizer.PA;
		blocks = pathanalizer.blocks;
		blocks_reserve = pathanalizer.blocks_reserve;
		paths = pathanalizer.paths;
		paths_reserve = pathanalizer.paths_reserve;
		entrance_blocker = pathanalizer.entrance_blocker;

		rend_light = light.GetComponentInChildren<Renderer>();
		propBlock = new MaterialPropertyBlock();
		colorID = Shader.PropertyToID("_Color");
		rend_light.GetPropertyBlock(propBlock);

		// The previous point's block and path describe the section a train approaches from;
		// `prestatus` is read there.
		next_point = pathanalizer.get_next_point(point, increment);
		int previous_point = pathanalizer.get_prev_point(point, increment);
		prev_block = pathanalizer.points_block[previous_point];
		prev_path = pathanalizer.points_path[previous_point];

		lightPos = light.transform.localPosition;
	}

	public IEnumerator check_status()
	{
		while (true)
		{
			//установка статусов
			status = blocks[block] + paths[path];
			// если следующий блок перекрыт блокиратором необходимо поставить обще статус перекрытия
			if (entrance_blocker[next_point] != 255 && status == -2 && pathanalizer.stationBlockers[entrance_blocker[next_point]].CheckBlockerState.Invoke(7777777))
			{
				status += 1;
			}
			status_reserve = blocks_reserve[block] + paths_reserve[path];
			prestatus = blocks[prev_block] + paths[prev_path];

			// Если состояние семафора изменилось
			status_changed = false;
			// Colour is recomputed only when one of the three sums changes; otherwise the previous
			// colour is kept.
			if (laststatus != status || status_reserve != laststatus_reserve || prestatus != lastprestatus)
			{
				cur_train_id = 7777777;
				// Red by default, but green when the reserving train id matches a train in the
				// previous block or path. A block reservation is checked before a path
				// reservation.
				if (status > -2 || status_reserve > -2)
				{
					curcolor = color_red_on;
					semaphore_is_green = false;
					if (blocks_reserve[block] > -1)
					{
						cur_train_id = blocks_reserve[block];
						if (blocks_reserve[block] == blocks[prev_block] || blocks_reserve[block] == paths[prev_path])
						{
							curcolor = color_green_on;
							semaphore_is_green = true;
						}
					}
					else if (paths_reserve[path] > -1)
					{
						cur_train_id = paths_reserve[path];
                        if (paths_reserve[path] == blocks[prev_block] || paths_reserve[path] == paths[prev_path])
						{
							curcolor = color_green_on;
							semaphore_is_green = true;
						}
					}
				}
				else
				{
					curcolor = color_green_on;
					semaphore_is_green = true;
					// Resets the ahead-state, so the yellow check below starts from "not yellow".
					last_next_block_status = false;
				}
				laststatus = status;
				laststatus_reserve = status_reserve;
				lastprestatus = prestatus;
				status_changed = true;
            }

			// Проверка следующего блока
			next_block_status = pathanalizer.checkoccupation_and_reservationnext(point, increment, cur_train_id);

			// При смене состояния семафора или смене статуса следующего пути посредством переключения стрелки
			if (semaphore_is_green)
			{
				// Re-evaluated when the ahead result flips, such as after a switch change, or when
				// the state above changed.
				if (last_next_block_status != next_block_status || status_changed)
				{
					if (next_block_status)
					{
						curcolor = color_yellow_on;
					}
					else
					{
						curcolor = color_green_on;
					}
					last_next_block_status = next_block_status;
				}
			}

			// если улучшенный, то управляем огнями
			if (isRealistic)
			{
				// Only the green channel is compared, so the three configured colours must differ
				// in green for the light position to be chosen correctly.
				if (curcolor.g == color_green_on.g)
				{
					lightPos.y = greenYPos;
				}
				else if (curcolor.g == color_red_on.g)
				{
					lightPos.y = redYPos;
				}
				else
				{
					lightPos.y = yellowYPos;
				}
				light.transform.localPosition = lightPos;
			}

			// Установка цвета огня.
			propBlock.SetColor(colorID, curcolor);
			rend_light.SetPropertyBlock(propBlock);

			yield return delay;
		}
	}

	/// <summary>
	/// Polling runs only while a camera renders the signal. While it is hidden, the light is not
	/// updated.
	/// </summary>
	private void OnBecameVisible()
	{
		StartCoroutine("check_status");
	}

	private void OnBecameInvisible()
	{
		// Stops by name, matching the name used to start it.
		StopCoroutine("check_status");
	}
}
