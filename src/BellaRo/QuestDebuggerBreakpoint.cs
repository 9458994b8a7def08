/*
 * Wraps one mission scene as a breakpoint; instances come only from Create, since the constructor
 * is private, and Scene returns the stored scene.
 */
using UnityEngine;

namespace BellaRo
{
    public class QuestDebuggerBreakpoint
    {
        MissionScene mScene;

        QuestDebuggerBreakpoint() 
        {
        }

        public static QuestDebuggerBreakpoint Create(MissionScene scene)
        {
            QuestDebuggerBreakpoint breakpoint = new QuestDebuggerBreakpoint();
            breakpoint.mScene = scene;
            return breakpoint;
        }

        public MissionScene Scene { get { return mScene; } }
    }
}
