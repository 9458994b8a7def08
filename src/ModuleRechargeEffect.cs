/*
 * Holds a cloak effect prefab path and two static entry points; the coroutine yields once, so a
 * waiting caller resumes after one frame.
 */
using UnityEngine;
using System.Collections;

public class ModuleRechargeEffect : MonoBehaviour
{
    private const string CLOAKEFFECT_PREFAB_PATH = "BellaRo/Texture/ParticleTexture/PAR_CloakActivated.prefab";


    public static void SetCloakActivedEffect(Transform position, bool active)
    {
    }

    public static IEnumerator CreateCloakActivedEffect(Transform position)
    {
        yield return null;
    }
}
