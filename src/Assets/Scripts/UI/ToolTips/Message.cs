/*
 * Holds one on-screen message: its text, a type code and display time.
 */
using System;

public class Message
{
    public String message;
    public int type;
    public float displaytime;

    public Message(String amessage, int atype, float adisplaytime)
	{
        message = amessage;
        type = atype;
        displaytime = adisplaytime;
    }

}
