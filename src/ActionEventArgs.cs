/*
 * Event data carrying an animation name; UpdateArgs overwrites it so one instance can be reused.
 */
using System;

public class ActionEventArgs : EventArgs
{
    public ActionEventArgs(string animationName)
    {
        AnimationName = animationName;
    }

    public string AnimationName { get; private set; }

    public void UpdateArgs(string animationName)
    {
        AnimationName = animationName;
    }
}
