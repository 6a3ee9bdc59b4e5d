/*
 * Answers, for one train, whether a set of points is occupied or reserved by another train, and
 * which train and point are in the way. points_block and points_path map a point to a block slot
 * and a path slot. blocks, paths and their _reserve arrays hold a train id per slot, with -1
 * meaning free. Init must be called after the arrays are set and before either delegate is used.
 * It binds both delegates to the Simple checks when stationPoints and entrancePoints have equal
 * length, and to the Complex checks otherwise.
 */
using UnityEngine;


public class StationBlocker
{
	public int block;
	public int[] points;
	public int[] stationPoints;
	public int[] entrancePoints;
	public int[] blocks;
	public int[] blocks_reserve;
	public int[] paths;
	public int[] paths_reserve;
	public int[] points_block;
	public int[] points_path;
	public byte needEarlyReserve;

	public delegate bool DelegateCheckBlockerState(int train_id);
	public delegate int DelegateCheckBlockerOccupatorAndReservator(out int point);
	public DelegateCheckBlockerState CheckBlockerState;
	public DelegateCheckBlockerOccupatorAndReservator CheckBlockerOccupatorAndReservator;

	/// <summary>
	/// Returns true when the train must wait; points must be non-empty. Entrance blocks, the block
	/// at points[0] and every path point must be free, or reserved only by train_id. After that,
	/// one suitable station point is enough. Example: train_id 7 with station blocks [held by 4,
	/// free but reserved by 7] gives false, while an empty stationPoints gives true.
	/// </summary>
	bool CheckBlockerStateComplex(int train_id)
	{
		//Проверяем кольцо входа/выхода
		for (int i = 0; i < entrancePoints.Length; i++)
			if( ( blocks[points_block[entrancePoints[i]]] != -1 ) ||
				( blocks_reserve[points_block[entrancePoints[i]]] != -1 && blocks_reserve[points_block[entrancePoints[i]]] != train_id ) ) return true;

		//Проверяем блок в месте прибытия
		if( ( blocks[points_block[points[0]]] != -1 ) ||
			( blocks_reserve[points_block[points[0]]] != -1 && blocks_reserve[points_block[points[0]]] != train_id ) ) return true;
		//Проверяем путевые точки
		for (int i = 0; i < points.Length; i++)
			if( ( paths[points_path[points[i]]] != -1 ) || 
				( paths_reserve[points_path[points[i]]] != -1 && paths_reserve[points_path[points[i]]] != train_id ) ) return true;

		//Проверяем стыковые точки
		for (int i = 0; i < stationPoints.Length; i++)
		{
			if (blocks[points_block[stationPoints[i]]] == -1)
			{
				if (blocks_reserve[points_block[stationPoints[i]]] == -1 || blocks_reserve[points_block[stationPoints[i]]] == train_id)
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Same as the complex check, but without the entrance ring and the block at points[0].
	/// </summary>
	bool CheckBlockerStateSimple(int train_id)
	{
		//Проверяем путевые точки
		for (int i = 0; i < points.Length; i++)
			if( ( paths[points_path[points[i]]] != -1 ) ||
				( paths_reserve[points_path[points[i]]] != -1 && paths_reserve[points_path[points[i]]] != train_id ) ) return true;

		//Проверяем стыковые точки
		for (int i = 0; i < stationPoints.Length; i++)
		{
			if (blocks[points_block[stationPoints[i]]] == -1)
			{
				if (blocks_reserve[points_block[stationPoints[i]]] == -1 || blocks_reserve[points_block[stationPoints[i]]] == train_id)
				return false;
			}
		}

		return true;
	}
	/// <summary>
	/// Search order is entrance blocks, the block at points[0], path points, then station points.
	/// At each point the occupant wins over the reserver, and the first hit is returned together
	/// with its point. Both the result and point are -1 when everything is free.
	/// </summary>
	int CheckBlockerOccupatorAndReservatorComplex(out int point)
	{
		//Проверяем кольцо входа/выхода
		for (int i = 0; i < entrancePoints.Length; i++)
		{
			if (blocks[points_block[entrancePoints[i]]] != -1)
			{
				point = entrancePoints[i];
				return blocks[points_block[entrancePoints[i]]];
			}
			else if (blocks_reserve[points_block[entrancePoints[i]]] != -1)
			{
				point = entrancePoints[i];
				return blocks_reserve[points_block[entrancePoints[i]]];
			}
		}

		//Проверяем блок в месте остановки
		if (blocks[points_block[points[0]]] != -1)
		{
			point = points[0];
			return blocks[points_block[points[0]]];
		}
		else if (blocks_reserve[points_block[points[0]]] != -1)
		{
			point = points[0];
			return blocks_reserve[points_block[points[0]]];
		}


		//Проверяем путевые точки
		for (int i = 0; i < points.Length; i++)
		{
			if (paths[points_path[points[i]]] != -1)
			{
				point = points[i];
				return paths[points_path[points[i]]];
			}
			else if (paths_reserve[points_path[points[i]]] != -1)
			{
				point = points[i];
				return paths_reserve[points_path[points[i]]];
			}
		}

		//Проверяем стыковые точки
		for (int i = 0; i < stationPoints.Length; i++)
		{
			if (blocks[points_block[stationPoints[i]]] != -1)
			{
				point = stationPoints[i];
				return blocks[points_block[stationPoints[i]]];
			}
			else if (blocks_reserve[points_block[stationPoints[i]]] != -1)
			{
				point = stationPoints[i];
				return blocks_reserve[points_block[stationPoints[i]]];
			}
		}

		point = -1;
		return -1;
	}

	/// <summary>
	/// Looks only at station point blocks, in the same occupant-then-reserver order.
	/// </summary>
	int CheckBlockerOccupatorAndReservatorSimple(out int point)
	{

		//Проверяем стыковые точки
		for (int i = 0; i < stationPoints.Length; i++)
		{
			if (blocks[points_block[stationPoints[i]]] != -1)
			{
				point = stationPoints[i];
				return blocks[points_block[stationPoints[i]]];
			}
			else if (blocks_reserve[points_block[stationPoints[i]]] != -1)
			{
				point = stationPoints[i];
				return blocks_reserve[points_block[stationPoints[i]]];
			}
		}

		point = -1;
		return -1;
	}

	public void Init() {
		if (stationPoints.Length == entrancePoints.Length) {
			CheckBlockerState = new DelegateCheckBlockerState(CheckBlockerStateSimple);
			CheckBlockerOccupatorAndReservator = new DelegateCheckBlockerOccupatorAndReservator(CheckBlockerOccupatorAndReservatorSimple);
		} else {
			CheckBlockerState = new DelegateCheckBlockerState(CheckBlockerStateComplex);
			CheckBlockerOccupatorAndReservator = new DelegateCheckBlockerOccupatorAndReservator(CheckBlockerOccupatorAndReservatorComplex);
		}
		needEarlyReserve = 0;
	}
}
