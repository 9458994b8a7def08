/*
 * Keeps the public BlockInfo string set to the grid position of this object. Start checks once for
 * a Module or a Crew component and records which one it found; each Update then formats that
 * component's row and column as "[row,column]".
 */
using UnityEngine;

namespace BellaRo.Testing
{
    public class BellaRoMoreDetailDebugger : MonoBehaviour
    {
        private const int DEBUG_OBJECT_TYPE_CREW = 1;
        private const int DEBUG_OBJECT_TYPE_MODULE = 2;

        Block block;

        private Module mModule;
        private Crew mCrew;

        private int mDebugObjectType;

        public string BlockInfo;

        void Start()
        {
            Initial();
        }

        void Initial()
        {
            mModule = null;
            mCrew = null;
            mDebugObjectType = 0;

            // Module is checked first, so an object with both is treated as a module; with
            // neither, the type stays 0 and BlockInfo is never set.
            mModule = this.gameObject.GetComponent<Module>();
            if(mModule != null)
            {
                mDebugObjectType = DEBUG_OBJECT_TYPE_MODULE;
                return;
            }

            mCrew = this.gameObject.GetComponent<Crew>();
            if( mCrew != null)
            {
                mDebugObjectType = DEBUG_OBJECT_TYPE_CREW;
                return;
            }

        }

        void Update()
        {
            if (mDebugObjectType == DEBUG_OBJECT_TYPE_MODULE)
            {
                // A module uses the first block of its room, e.g. row 3, column 5 gives "[3,5]".
                BlockInfo = string.Format("[{0},{1}]", mModule.Room.Blocks[0].Row, mModule.Room.Blocks[0].Column);
            }
            else if(mDebugObjectType == DEBUG_OBJECT_TYPE_CREW)
            {
                BlockInfo = string.Format("[{0},{1}]", mCrew.Block.Row, mCrew.Block.Column);
            }
        }
    }
}
