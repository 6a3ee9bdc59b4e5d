/*
 * Holds one message with its text, numeric type, a timestamp from controls.CTRL.get_current_time
 * and a flag saying whether it may be deleted. Two constructors build plain messages, one of them
 * with a chosen deletable flag, and a third builds collision messages that also carry the crashed
 * train's id and its TrainCollisionMain.
 */
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine;

public class Message_with_actions
{
    public string time, text;
    public int type, train_id;
    /// <summary>
    /// This stays null for messages built by the first two constructors.
    /// </summary>
    public TrainCollisionMain tc;
    public bool deletable;
    public Message_with_actions(string maintext, int message_type)//used for general notifications and messages
    {
        text = maintext;
        type = message_type;
        // -1 marks a message not tied to a train; only the collision constructor sets a real id.
        train_id = -1;
        deletable = true;
        // The time is taken when the message is built, so controls.CTRL must exist at that point.
        time = controls.CTRL.get_current_time();
    }
    public Message_with_actions(string maintext, int message_type, bool can_be_deleted)//used for general notifications and messages
    {
        text = maintext;
        type = message_type;
        train_id = -1;
        deletable = can_be_deleted;
        time = controls.CTRL.get_current_time();
    }
    public Message_with_actions(string maintext, int message_type, int crashed_train_id, TrainCollisionMain traincollision)//used for collision messages (different color)
    {
        text = maintext;
        type = message_type;
        train_id = crashed_train_id;
        tc = traincollision;
        deletable = true;
        time = controls.CTRL.get_current_time();
    }
}
