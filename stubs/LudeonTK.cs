// Stand-in for the game's debug-menu attributes (LudeonTK), which can't be had here.
using System;

namespace LudeonTK
{
    public enum DebugActionType
    {
        Action,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class DebugActionAttribute : Attribute
    {
        public string category;
        public string name;
        public DebugActionType actionType;

        public DebugActionAttribute(string category = null, string name = null)
        {
            this.category = category;
            this.name = name;
        }
    }
}
