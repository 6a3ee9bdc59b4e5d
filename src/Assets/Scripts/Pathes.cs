//values of Targets.path that are not a path number
public static class Pathes
{
    public const int PL = 1000; //the player's train (Target_wagons_indicator_full tests path == 1000)
}
