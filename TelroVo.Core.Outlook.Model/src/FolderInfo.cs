using System.Collections.Generic;

namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// A folder of a case; folders form a tree through Children and ParentID. Children starts
    /// empty, so a folder made on the client can take sub-folders at once.
    /// </summary>
    public class FolderInfo
    {
        public int ID { get; set; }

        /// <summary>
        /// Name as shown (it may be a multi-language string).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Multi-language form of the name.
        /// </summary>
        public string UnlocalizedName { get; set; }

        public bool IsCaseRelated { get; set; }

        public IList<FolderInfo> Children { get; set; } = new List<FolderInfo>();

        /// <summary>
        /// One-based position among the parent's children.
        /// </summary>
        public int Position { get; set; }

        public int ParentID { get; set; }
    }
}
