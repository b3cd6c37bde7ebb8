/*
 * Carries one flag, whether the user has unlocked a chapter, to and from a server object under the
 * isUnlocked field.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace EvleNex
{
    /// <summary>
    /// User-specific metadata about a particular EvleNex chapter.
    /// </summary>
    public class UserChapterData
    {
        private const string IsUnlockedFieldName = "isUnlocked";

        #region Properties

        /// <summary>
        /// Only FromSFSObject sets this, so a new instance stays locked until it is read from
        /// server data.
        /// </summary>
        public bool IsUnlocked
        {
            get;
            private set;
        }

        #endregion

        #region Entry & Exit

        public UserChapterData()
            : base()
        {
        }

        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();

            obj.PutBool(IsUnlockedFieldName, this.IsUnlocked);

            return obj;
        }

        public static UserChapterData FromSFSObject(ISFSObject obj)
        {
            // A null object gives null rather than a locked chapter.
            if(obj == null)
            {
                return null;
            }

            UserChapterData inst = new UserChapterData();

            if(inst == null)
            {
                return null;
            }

            inst.IsUnlocked = obj.GetBool(IsUnlockedFieldName);

            return inst;
        }

        #endregion
    }
}
