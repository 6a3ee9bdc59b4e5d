/*
 * Serializable record of one message: time and text strings, a type code, train and wagon ids, and
 * a deletable flag.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Message_with_actions_Data
{
    public string time;
    public string text;
    public int type;
    public int train_id;
    public int wagon_id;
    public bool deletable;
    
}
