/*
 * Maps the Parse server class "Team" to a typed object whose three string properties read and
 * write the username, name and data columns.
 */
using Parse;

namespace BellaRo.Entity.Online
{
    [ParseClassName("Team")]
    public class RemoteTeam : ParseObject
    {
        [ParseFieldName("username")]
        public string Username
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("name")]
        public string Name
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        [ParseFieldName("data")]
        public string RawData
        {
            get { return GetProperty<string>(); }
            set { SetProperty<string>(value); }
        }

        /// <summary>
        /// The Parse SDK needs this parameterless constructor to create instances of the subclass.
        /// </summary>
        public RemoteTeam() { }
    }
}
