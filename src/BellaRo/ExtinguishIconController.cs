/*
 * Shows an icon over a block while its module is being extinguished and the block is on fire. The
 * icon destroys itself once either condition stops or the module object is destroyed. A static
 * list shared by all icons allows at most one icon per block: Watch registers the block and
 * OnDestroy unregisters it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BellaRo
{
public class ExtinguishIconController : BellaRoBaseMonoBehavior
{
    
    public GameObject Body;
    
    private static List<Block> WatchingModuleGameObjects;
    
    private Block mBlock;
    
    private GameObject mModuleGameObject;
    
    public void Watch (Block block)
    {
        if (WatchingModuleGameObjects == null) {
            WatchingModuleGameObjects = new List<Block> (10);
        }
        // A duplicate is destroyed before mBlock is set, so its OnDestroy finds nothing to remove
        // and the existing icon stays registered.
        if (WatchingModuleGameObjects.Contains (block)) {
            Destroy (gameObject);
            return;
        }
        WatchingModuleGameObjects.Add (block);
        mBlock = block;
        mModuleGameObject = block.Module.gameObject;
        transform.position = block.GetWorldCenter ();
    }
    
    private void Awake ()
    {
    }
    
    public override void DeferUpdate (float deltaTime)
    {
        base.DeferUpdate (deltaTime);
        bool shouldDestroy = false;
        if (mModuleGameObject == null) {
            shouldDestroy = true;
        } else if (mBlock.Module.IsBeingExtinguished && mBlock.IsOnFire) {
            if (mBlock.Module.gameObject.activeInHierarchy) {
                // 「消火をしていて」「火事による影響を受けていて」「モジュールが生きている」場合のみ表示
                Body.SetActive (true);
            } else {
                Body.SetActive (false);
            }
        } else {
            shouldDestroy = true;
        }
        if (shouldDestroy) {
            Destroy (gameObject);
        }
    }
    
    private void OnDestroy ()
    {
        if (WatchingModuleGameObjects != null && WatchingModuleGameObjects.Contains (mBlock)) {
            WatchingModuleGameObjects.Remove (mBlock);
        }
    }
}
}
