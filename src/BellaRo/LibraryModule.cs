/*
 * Library room module with no behaviour of its own; it only makes its Data a LibraryModuleData, so
 * saves use that type, and relies on the base copy logic.
 */
namespace BellaRo
{
    public class LibraryModule : Module
    {
        public override byte RoomType
        {
            get
            {
                return 12;
            }
        }

        protected override void CreateIFNotExistData()
        {
            if (Data == null)
            {
                Data = new LibraryModuleData();
            }
        }

        public override void CopyFromModuleData(ModuleData data)
        {
            base.CopyFromModuleData(data);
        }

        public override void UpdateToModuleData(ModuleData data)
        {
            base.UpdateToModuleData(data);
        }
    }
}
