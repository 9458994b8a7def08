/*
 * Plays a ship warp for one team's ship in a battle. Do and Do2 each spawn a throwaway GameObject
 * at the ship's position, add this component and run a coroutine that loads effect prefabs as its
 * children, lowers the docks, zooms the camera out by 0.5 while fading in a dark backdrop, shakes
 * the camera, plays jump particles and slides the ship away. Do goes on with a white flash,
 * reloads the battle background, brings the ship back in from the left to its saved local
 * position, and restores the camera size, the split-screen mask and the docks. Do2 moves the ship
 * off to the left and restores zoom, backdrop and docks without bringing the ship back. Both hide
 * repair icons during the jump and end by destroying the spawned object together with its effect
 * children.
 */
using System.Collections;

using UnityEngine;
using BellaRo;

public class ShipWarpTransition : MonoBehaviour {
    /// <summary>
    /// Values captured before the warp so that the end of the coroutine can restore them.
    /// </summary>
    private struct CameraSaveInfo {
        public float OrthographicSize;
    }

    private struct ShipSaveInfo {
        public Vector3 LocalPosition;
    }

    public static void Do(Camera camera, Team team) {
        GameObject obj = new GameObject();
        ShipWarpTransition t = obj.AddComponent<ShipWarpTransition>();
        t.StartCoroutine(t.__Do(camera, team));
        // StartCoroutine runs __Do up to its first yield at once, so the effects are already
        // parented with local offsets while the object sits at the origin; moving the parent here
        // carries them to the ship.
        t.transform.position = team.Ship.transform.position;
    }
    
    private IEnumerator __Do(Camera camera, Team team) {
        Ship ship = team.Ship;

        // Only a camera that is one of the split-screen pair has its mask hidden; any other camera
        // leaves both masks alone.
        if (camera == CameraSplit.Current.LeftCamera) {
            CameraSplit.Current.LeftMask.SetActive(false);
        }
        else if (camera == CameraSplit.Current.RightCamera) {
            CameraSplit.Current.RightMask.SetActive(false);
        }

        SystemAudio.Instance.CloakOn();

        CameraSaveInfo camSaveInfo;
        // Restored exactly after the zoom-back loop.
        camSaveInfo.OrthographicSize = camera.orthographicSize;

        ShipSaveInfo shipSaveInfo;
        // Used as the return target x and for the final snap that also restores y and z.
        shipSaveInfo.LocalPosition = ship.gameObject.transform.localPosition;

        // Darken background.
        GameObject darkBackgroundPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/ShipWarpTransitionBackground");
        GameObject darkBackground = Instantiate<GameObject>(darkBackgroundPrefab);
        darkBackground.transform.parent = this.transform;
        darkBackground.transform.localPosition = new Vector3(0, 0, 2.0f);
        darkBackground.transform.localScale = new Vector3(25, 25, 1);
        // Effects start fully transparent and the particle objects inactive until the jump.
        darkBackground.GetComponent<Renderer>().sharedMaterial.color = new Color(1, 1, 1, 0);


        // White flash.
        GameObject whiteFlashPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/ShipWarpWhiteFlash");
        GameObject whiteFlash = Instantiate<GameObject>(whiteFlashPrefab);
        whiteFlash.transform.parent = this.transform;
        whiteFlash.transform.localPosition = new Vector3(0, 0, -14);
        whiteFlash.transform.localScale = new Vector3(25, 25, 1);
        whiteFlash.GetComponent<Renderer>().sharedMaterial.color = new Color(1, 1, 1, 0);


        GameObject jumpParticlePrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/JumpParticle");
        GameObject jumpParticle = Instantiate<GameObject>(jumpParticlePrefab);
        jumpParticle.transform.parent = this.transform;
        jumpParticle.transform.localPosition = new Vector3(0f, -1.25f, 0f);
        jumpParticle.transform.localScale = new Vector3(1f, 1f, 1f);
        jumpParticle.SetActive(false);

        GameObject jumpParticleFastPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/JumpParticleFast");
        GameObject jumpParticleFast = Instantiate<GameObject>(jumpParticleFastPrefab);
        jumpParticleFast.transform.parent = this.transform;
        jumpParticleFast.transform.localPosition = new Vector3(0f, -1.25f, 0f);
        jumpParticleFast.transform.localScale = new Vector3(1f, 1f, 1f);
        jumpParticleFast.SetActive(false);

        // All docks in player's deck move down
        BattleUI.Current.MoveAllDocksOut();

        float timer = 0;
        
        // Darken backgraound
        while (timer <= 0.5f) {
            // Over 0.5 s the size goes from s to s + 0.5 and the backdrop alpha from 0 to 1; with
            // s = 5, a frame at 0.25 s gives 5.25 and 0.5. Mathf.Lerp clamps its ratio, so a last
            // frame past 0.5 s does not overshoot.
            camera.orthographicSize = Mathf.Lerp(camSaveInfo.OrthographicSize, camSaveInfo.OrthographicSize + 0.5f, timer / 0.5f);

            float alpha = Mathf.Lerp(0.0f, 1, timer / 0.5f);
            darkBackground.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
            timer += Time.deltaTime;

            yield return null;
        }

        // Hide all repair icons before jump
        Battle.Current.SetAllRepairIconVisibility(false);
        
        // Shake
        CameraShake camShake = camera.gameObject.GetComponent<CameraShake>();
        if (camShake != null) {
            camShake.ShakeConstant(0.15f, 1.75f);
        }

        // Slow particles for 1.5 s, then the fast ones for the departure.
        jumpParticle.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        jumpParticle.SetActive(false);
        jumpParticleFast.SetActive(true);

        // Not awaited: the flash waits 0.4 s, then ramps to white over 0.75 s while the ship moves
        // and the code below waits.
        StartCoroutine(AnimateWhiteFlash(whiteFlash, 0.75f, 0, 1, 0.4f));

        Vector3 shipStartLocalPos = ship.gameObject.transform.localPosition;
        float x = shipStartLocalPos.x;
        // The target is 15 units to the right of the start.
        float targetX = x + 15;
        timer = 0;

        SystemAudio.Instance.ShipWarp();

        // Ship moves
        while (timer < 0.6f) {
            x += Mathf.Lerp(x, targetX, 12.0f * Time.deltaTime);
            // Only x changes, so y and z stay at the starting local values.
            Vector3 localPos = shipStartLocalPos;
            localPos.x = x;
            ship.gameObject.transform.localPosition = localPos;
            timer += Time.deltaTime;
            yield return null;
        }

        // The 0.6 s move plus this 0.6 s wait total about 1.2 s, longer than the flash's 0.4 s
        // delay plus 0.75 s ramp, so the screen is at or near full white when the background is
        // swapped.
        yield return new WaitForSeconds(0.6f);
        
        Battle.Current.ReloadBackground();

        // Refresh special planet button in battle UI
        BattleUI.Current.RefreshSpecialPlanetButton();
        
        jumpParticle.SetActive(true);

        // Awaited: after 0.5 s the flash fades from white back to clear over 0.75 s.
        yield return StartCoroutine(AnimateWhiteFlash(whiteFlash, 0.75f, 1, 0, 0.5f));

        yield return new WaitForSeconds(0.05f);

        SystemAudio.Instance.TeleportArrive();

        yield return new WaitForSeconds(0.45f);

        float duration = 0.5f;
        // The ship re-enters from local x = -12, keeping its current y and z, and heads for the
        // saved x.
        shipStartLocalPos = ship.transform.localPosition;
        shipStartLocalPos.x = -12;
        x = shipStartLocalPos.x;
        targetX = shipSaveInfo.LocalPosition.x;
        timer = 0;
        
        while (timer <= duration) {
            // Each frame covers the fraction 18 × deltaTime of the remaining gap; at 60 fps that
            // is about 0.3, so moving from -12 towards 0 the first frame reaches about -8.4. The
            // approach need not land within 0.5 s, hence the snap below.
            x = Mathf.Lerp(x, targetX, 18.0f * Time.deltaTime);
            Vector3 localPos = shipStartLocalPos;
            localPos.x = x;
            ship.gameObject.transform.localPosition = localPos;
            timer += Time.deltaTime;
            yield return null;
        }

        // Snaps to the saved position, including y and z.
        ship.gameObject.transform.localPosition = shipSaveInfo.LocalPosition;
        jumpParticle.SetActive(false);


        yield return new WaitForSeconds(0.25f);

        // All docks in player's deck move up
        BattleUI.Current.MoveAllDocksIn();

        timer = 0;
        while (timer <= 0.5f) {
            // The reverse of the opening: size goes from s + 0.5 back to s and the backdrop alpha
            // from 1 to 0 over 0.5 s.
            camera.orthographicSize = Mathf.Lerp(camSaveInfo.OrthographicSize + 0.5f, camSaveInfo.OrthographicSize, timer / 0.5f);

            float alpha = Mathf.Lerp(1.0f, 0, timer / 0.5f);
            darkBackground.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
            timer += Time.deltaTime;
            yield return null;
        }
        // The loop can end just short of a ratio of 1, so the size is set exactly.
        camera.orthographicSize = camSaveInfo.OrthographicSize;

        Battle.Current.SetAllRepairIconVisibility(true);

        if (camera == CameraSplit.Current.LeftCamera) {
            CameraSplit.Current.LeftMask.SetActive(true);
        }
        else if (camera == CameraSplit.Current.RightCamera) {
            CameraSplit.Current.RightMask.SetActive(true);
        }

        // Destroying the spawned object also removes the instantiated effects parented to it.
        Destroy(this.gameObject);
    }

    public static void Do2(Camera camera, Team team) {
        GameObject obj = new GameObject();
        ShipWarpTransition t = obj.AddComponent<ShipWarpTransition>();
        // Same launch as Do, so the same first-yield ordering places the effects before the parent
        // is moved.
        t.StartCoroutine(t.__Do2(camera, team));
        t.transform.position = team.Ship.transform.position;
    }

    /// <summary>
    /// Used in free battle. Just jumping out.
    /// </summary>
    private IEnumerator __Do2(Camera camera, Team team) {
        Ship ship = team.Ship;

        CameraSaveInfo camSaveInfo;
        camSaveInfo.OrthographicSize = camera.orthographicSize;

        ShipSaveInfo shipSaveInfo;
        shipSaveInfo.LocalPosition = ship.gameObject.transform.localPosition;

        // Darken background.
        GameObject darkBackgroundPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/ShipWarpTransitionBackground");
        GameObject darkBackground = Instantiate<GameObject>(darkBackgroundPrefab);
        darkBackground.transform.parent = this.transform;
        // Unlike __Do, the backdrop sits at z 2.25 and the particles at the local origin rather
        // than 1.25 below it.
        darkBackground.transform.localPosition = new Vector3(0, 0, 2.25f);
        darkBackground.transform.localScale = new Vector3(25, 25, 1);
        darkBackground.GetComponent<Renderer>().sharedMaterial.color = new Color(1, 1, 1, 0);


        // White flash.
        GameObject whiteFlashPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/ShipWarpWhiteFlash");
        GameObject whiteFlash = Instantiate<GameObject>(whiteFlashPrefab);
        whiteFlash.transform.parent = this.transform;
        whiteFlash.transform.localPosition = new Vector3(0, 0, -14);
        whiteFlash.transform.localScale = new Vector3(25, 25, 1);
        whiteFlash.GetComponent<Renderer>().sharedMaterial.color = new Color(1, 1, 1, 0);


        GameObject jumpParticlePrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/JumpParticle");
        GameObject jumpParticle = Instantiate<GameObject>(jumpParticlePrefab);
        jumpParticle.transform.parent = this.transform;
        jumpParticle.transform.localPosition = new Vector3(0f, 0f, 0f);
        jumpParticle.transform.localScale = new Vector3(1f, 1f, 1f);
        jumpParticle.SetActive(false);

        GameObject jumpParticleFastPrefab = Resources.Load<GameObject>("Prefab/ShipWarpTransition/JumpParticleFast");
        GameObject jumpParticleFast = Instantiate<GameObject>(jumpParticleFastPrefab);
        jumpParticleFast.transform.parent = this.transform;
        jumpParticleFast.transform.localPosition = new Vector3(0f, 0f, 0f);
        jumpParticleFast.transform.localScale = new Vector3(1f, 1f, 1f);
        jumpParticleFast.SetActive(false);

        // All docks in player's deck move down
        BattleUI.Current.MoveAllDocksOut();

        float timer = 0;
        
        // Darken background
        while (timer <= 0.5f) {
            camera.orthographicSize = Mathf.Lerp(camSaveInfo.OrthographicSize, camSaveInfo.OrthographicSize + 0.5f, timer / 0.5f);

            float alpha = Mathf.Lerp(0.0f, 1, timer / 0.5f);
            darkBackground.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
            timer += Time.deltaTime;

            yield return null;
        }
        
        // Hide all repair icons before jump
        Battle.Current.SetAllRepairIconVisibility(false);

        // Shake
        CameraShake camShake = camera.gameObject.GetComponent<CameraShake>();
        if (camShake != null) {
            camShake.ShakeConstant(0.15f, 1.75f);
        }

        jumpParticle.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        jumpParticle.SetActive(false);
        jumpParticleFast.SetActive(true);

        Vector3 shipStartLocalPos = ship.gameObject.transform.localPosition;
        float x = shipStartLocalPos.x;
        // Leaves to the left, 15 units below the start x, over 0.5 s at a rate of 15 × deltaTime,
        // about 0.25 of the gap per frame at 60 fps; the ship is not moved back.
        float targetX = x - 15;
        timer = 0;
        
        SystemAudio.Instance.ShipWarp();

        while (timer < 0.5f) {
            x = Mathf.Lerp(x, targetX, 15.0f * Time.deltaTime);
            Vector3 localPos = shipStartLocalPos;
            localPos.x = x;
            ship.gameObject.transform.localPosition = localPos;
            timer += Time.deltaTime;
            yield return null;
        }

        // All docks in player's deck move up
        BattleUI.Current.MoveAllDocksIn();

        timer = 0;
        // Zoom and backdrop reverse as in __Do, without the exact size snap; this routine neither
        // hides nor restores the split-screen masks.
        while (timer <= 0.5f) {
            camera.orthographicSize = Mathf.Lerp(camSaveInfo.OrthographicSize + 0.5f, camSaveInfo.OrthographicSize, timer / 0.5f);

            float alpha = Mathf.Lerp(1.0f, 0, timer / 0.5f);
            darkBackground.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
            timer += Time.deltaTime;
            yield return null;
        }

        Battle.Current.SetAllRepairIconVisibility(true);

        // Destroys the spawned object and its effect children.
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Waits for the delay, then writes alpha from startAlpha towards endAlpha over the duration;
    /// the last write comes from the final frame whose timer is still within the duration.
    /// </summary>
    private IEnumerator AnimateWhiteFlash(GameObject whiteFlash, float durationInSeconds, float startAlpha, float endAlpha, float delayInSeconds) {
        yield return new WaitForSeconds(delayInSeconds);
        float timer = 0;
        while (timer <= durationInSeconds) {
            float alpha = Mathf.Lerp(startAlpha, endAlpha, timer / durationInSeconds);
            whiteFlash.GetComponent<Renderer>().material.color = new Color(1, 1, 1, alpha);
            timer += Time.deltaTime;
            yield return null;
        }
    }
}
