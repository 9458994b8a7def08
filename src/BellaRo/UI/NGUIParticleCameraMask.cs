/*
 * Adds a second orthographic camera beside the scene's UICamera and places mask sprites on chosen
 * edges of a target panel sprite. Start builds the camera from the UI camera's parent, rotation
 * and orthographic size, then instantiates one mask per enabled side from MaskSpritePrefab and
 * parents it to TargetPanelSprite. Update reads the panel's local corners each frame and puts each
 * mask back at the midpoint of its edge. The side flags must be set before Start, since masks are
 * only created there.
 */
using UnityEngine;

namespace BellaRo.UI {
    public class NGUIParticleCameraMask : MonoBehaviour
    {
        public GameObject MaskSpritePrefab;
        public UISprite TargetPanelSprite;
        public bool IsMaskedTop = false;
        public bool IsMaskedBottom = false;
        public bool IsMaskedLeft = false;
        public bool IsMaskedRight = false;

        private Camera mMaskCamera;

        private GameObject mMaskSpriteTop;
        private GameObject mMaskSpriteBottom;
        private GameObject mMaskSpriteLeft;
        private GameObject mMaskSpriteRight;

        void Start()
        {
            // Takes the Camera on the object of the first UICamera found on this object or its
            // children; both components must be present for Start to continue.
            Camera targetCamera = gameObject.GetComponentInChildren<UICamera>().gameObject.GetComponent<Camera>();

            //create camera
            GameObject camObj = new GameObject();
            camObj.name = "CameraParticleMask";
            camObj.transform.parent = targetCamera.transform.parent;
            camObj.transform.localScale = Vector3.one;

            Vector3 position = targetCamera.transform.localPosition;
            // The new camera keeps the UI camera's local x and y but sits at local z -150.
            position.z = -150;
            camObj.transform.localPosition = position;

            camObj.transform.localRotation = targetCamera.transform.localRotation;

            mMaskCamera = camObj.AddComponent<Camera>();
            // Clearing nothing keeps what the UI camera drew, cullingMask 1 << 31 limits this
            // camera to layer 31, and depth + 10 makes it render after the UI camera.
            mMaskCamera.clearFlags = CameraClearFlags.Nothing;
            mMaskCamera.cullingMask = 1 << 31;
            mMaskCamera.orthographic = true;
            mMaskCamera.orthographicSize = targetCamera.orthographicSize;
            mMaskCamera.depth = targetCamera.depth + 10;

            // NGUI orders localCorners bottom-left, top-left, top-right, bottom-right, so indices
            // 0 and 2 give the panel's extent in its own space.
            Vector3[] corners = TargetPanelSprite.localCorners;
            Vector3 bottomLeft = corners[0];
            Vector3 topRight = corners[2];

            //create masking sprite
            if (IsMaskedTop)
            {
                mMaskSpriteTop = CreateMaskSprite();
                mMaskSpriteTop.name = "mask-top";
                // Parenting before the local values are set makes position, rotation and scale
                // relative to the panel sprite.
                mMaskSpriteTop.transform.parent = TargetPanelSprite.transform;
                // Centred on the top edge: with corners (-200,-100) and (200,100) this mask sits
                // at (0,100,-40).
                mMaskSpriteTop.transform.localPosition = new Vector3((bottomLeft.x + topRight.x) / 2, (topRight.y), -40);
                mMaskSpriteTop.transform.localScale = Vector3.one;
            }

            if (IsMaskedBottom)
            {
                mMaskSpriteBottom = CreateMaskSprite();
                mMaskSpriteBottom.name = "mask-bottom";
                mMaskSpriteBottom.transform.parent = TargetPanelSprite.transform;
                mMaskSpriteBottom.transform.localPosition = new Vector3((bottomLeft.x + topRight.x) / 2, (bottomLeft.y), -40);

                position = mMaskSpriteBottom.transform.localPosition;
                position.z = -40;
                mMaskSpriteBottom.transform.localPosition = position;

                // The bottom mask is the same prefab turned 180 degrees; the right and left masks
                // use -90 and 90, so each is turned a different way for its edge.
                mMaskSpriteBottom.transform.localRotation = Quaternion.Euler(0, 0, 180);
                mMaskSpriteBottom.transform.localScale = Vector3.one;
            }

            if (IsMaskedRight)
            {
                mMaskSpriteRight = CreateMaskSprite();
                mMaskSpriteRight.name = "mask-right";
                mMaskSpriteRight.transform.parent = TargetPanelSprite.transform;
                // For the same example corners the right mask sits at (200,0,-40) and the left one
                // at (-200,0,-40).
                mMaskSpriteRight.transform.localPosition = new Vector3((topRight.x), (bottomLeft.y + topRight.y) / 2, -40);
                mMaskSpriteRight.transform.localRotation = Quaternion.Euler(0, 0, -90);
                mMaskSpriteRight.transform.localScale = Vector3.one;
            }

            if (IsMaskedLeft)
            {
                mMaskSpriteLeft = CreateMaskSprite();
                mMaskSpriteLeft.name = "mask-left";
                mMaskSpriteLeft.transform.parent = TargetPanelSprite.transform;
                mMaskSpriteLeft.transform.localPosition = new Vector3((bottomLeft.x), (bottomLeft.y + topRight.y) / 2, -40);
                mMaskSpriteLeft.transform.localRotation = Quaternion.Euler(0, 0, 90);
                mMaskSpriteLeft.transform.localScale = Vector3.one;
            }
        }

        void Update()
        {
            Vector3[] corners = TargetPanelSprite.localCorners;
            Vector3 bottomLeft = corners[0];
            Vector3 topRight = corners[2];

            // Each side's flag is checked before its mask field, so a side turned off at runtime
            // is skipped without touching its mask.
            if (IsMaskedTop && mMaskSpriteTop.transform.hasChanged)
            {
                mMaskSpriteTop.transform.localPosition = new Vector3((bottomLeft.x + topRight.x) / 2, (topRight.y), -40);
            }

            if (IsMaskedBottom && mMaskSpriteBottom.transform.hasChanged)
            {
                mMaskSpriteBottom.transform.localPosition = new Vector3((bottomLeft.x + topRight.x) / 2, (bottomLeft.y), -40);
            }

            if (IsMaskedRight && mMaskSpriteRight.transform.hasChanged)
            {
                mMaskSpriteRight.transform.localPosition = new Vector3((topRight.x), (bottomLeft.y + topRight.y) / 2, -40);
            }

            if (IsMaskedLeft && mMaskSpriteLeft.transform.hasChanged)
            {
                mMaskSpriteLeft.transform.localPosition = new Vector3((bottomLeft.x), (bottomLeft.y + topRight.y) / 2, -40);
            }
        }

        private GameObject CreateMaskSprite()
        {
            // Spawns at the world origin; the caller then reparents the object and sets its local
            // position, rotation and scale.
            GameObject obj = GameObject.Instantiate(this.MaskSpritePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            return obj;
        }
    }
}
