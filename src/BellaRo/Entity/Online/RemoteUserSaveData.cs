/*
 * Maps the Parse class "UserSaveData" to typed properties for a username, a float progress value
 * and integer gold and gem counts, each read and written through the ParseObject property store
 * under its ParseFieldName column.
 */
using Parse;

namespace BellaRo.Entity.Online
{
    [ParseClassName("UserSaveData")]
    public class RemoteUserSaveData : ParseObject
    {
        [ParseFieldName("username")]
        public string Username
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("game_progress")]
        public float GameProgress
        {
            get { return GetProperty<float>(); }
            set { SetProperty<float>(value); }
        }

        [ParseFieldName("gold")]
        public int Gold
        {
            get { return GetProperty<int>(); }
            set { SetProperty<int>(value); }
        }

        [ParseFieldName("gems")]
        public int Gems
        {
            get { return GetProperty<int>(); }
            set { SetProperty<int>(value); }
        }

        /// <summary>
        /// Parse needs this parameterless constructor to create instances.
        /// </summary>
        public RemoteUserSaveData() {}
    }
}
