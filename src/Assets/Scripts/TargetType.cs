//values of Targets.type that the signal arrows test
public static class TargetType
{
    public const int T = 8;  //the accident: the arrow stays on the target's wagons as they are, from wagons_tc[0] (the crashed wagon), whatever train they are in
    /// <summary>
    /// type 1 is the value TrainChecker tests to keep a station's reservation.
    /// </summary>
    public const int TS = 1; //take the wagons to the station: with them connected, the distance is counted from the wagon index_for_target
}
