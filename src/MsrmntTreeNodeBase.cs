/*
 * Plain tree-node data, holding a parent id and a position, plus integer codes for three node
 * kinds.
 */
using System;

namespace cyreLor
{
    public class MsrmntTreeNodeBase
    {
        public Guid ParentId { get; set; }
        public int Pos { get; set; }
    }

    public class WbsMsrmntsTreeNodeType
    {
        public const int NodeIsGroup = 1;
        public const int NodeIsWbsItem = 2;
        public const int NodeIsMsrmnt = 3;
    }
}
