/*
 * Gives lazy singleton access to a CaptainDebugger component. Instance first searches the scene,
 * and only if none is found does it create a "CaptainDebugger" object carrying both this component
 * and a DebugOnInspector, then search again. Debugger caches the DebugOnInspector on the same
 * object.
 */
using UnityEngine;
using BellaRo;
using BellaRo.AI;

public class CaptainDebugger : MonoBehaviour {

    private static CaptainDebugger instance;
    public static CaptainDebugger Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(CaptainDebugger)) as CaptainDebugger;
                if (instance == null)
                {
                    GameObject o = new GameObject("CaptainDebugger");
                    o.AddComponent<CaptainDebugger>();
                    o.AddComponent<DebugOnInspector>();
                    instance = FindObjectOfType(typeof(CaptainDebugger)) as CaptainDebugger;
                }
            }
            return instance;
        }
    }


    private DebugOnInspector debugger;
    public DebugOnInspector Debugger
    {
        get
        {
            if (debugger == null)
            {
                this.debugger = GetComponent<DebugOnInspector>();
            }
            return debugger;
        }
    }
}
