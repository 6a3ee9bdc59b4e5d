//TrainCollisionMain.collision_type of a target's wagons, as Target_wagons_indicator_full reads it (0 - MainTrain, 1 - FreeTrain, 2 - DummyTrain)
public enum CollisionTypes
{
    CollisionUnion = 0,    //coupled to the player's train
    CollisionOccupied = 1  //standing in a free train on the track
}
