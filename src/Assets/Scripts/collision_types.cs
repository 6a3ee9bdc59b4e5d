//values of TrainCollisionMain.collision_type, which TrainCollisionMain sets: 0 - MainTrain, 1 - FreeTrain, 2 - DummyTrain
public static class collision_types
{
    /// <summary>
    /// No constant names 0, the main train; code compares against that literal.
    /// </summary>
    public const byte traincollider = 1; //wagon of a free train
    public const byte truck = 2;         //wagon of a dummy (traffic) train
}
