/*
 * Defines a tree-node JsonObject whose typed properties read and write the keys id, text, leaf,
 * singleClickExpand and children. A new node starts as a leaf with empty id and text and with
 * singleClickExpand set to true.
 */
namespace Nature.Common.Json
{
    class JsonExtTreeBuilder
    {
      

        
    }
    /// <summary>
    /// Json树的节点
    /// </summary>
    public class JsonExtTreeNode : JsonObject
    {
		/// <summary>
		/// 构造函数
		/// </summary>
        public JsonExtTreeNode()
        {
            this.setAttribute("id", "");
            this.setAttribute("text", "");
            // Leaf stays true until it is set; assigning Children does not change it.
            this.setAttribute("leaf", true);
            this.setAttribute("singleClickExpand", true);
        }
        /// <summary>
        /// 节点的标识
        /// </summary>
        public string ID
        {
            get { return (string)this.getAttribute("id"); }
            set { this.setAttribute("id", value); }
        }
        /// <summary>
        /// 节点文字
        /// </summary>
        public string Text
        {
            get { return (string)this.getAttribute("text"); }
            set { this.setAttribute("text", value); }
        }
        /// <summary>
        /// 是否叶子节点
        /// </summary>
        public bool Leaf
        {
            get { return (bool)this.getAttribute("leaf"); }
            set { this.setAttribute("leaf", value); }
        }
        /// <summary>
        /// 是否单击展开等
        /// </summary>
        public bool SingleClickExpand
        {
            get { return (bool)this.getAttribute("singleClickExpand"); }
            set { this.setAttribute("singleClickExpand", value); }
        }
        /// <summary>
        /// 节点下的子节点集合
        /// </summary>
        public JsonObject[] Children
        {
            // children is not preset, so reading Children before it is assigned throws
            // KeyNotFoundException; a JsonObject[] value goes through the array overload of
            // setAttribute.
            get { return (JsonObject[])this.getAttribute("children"); }
            set { this.setAttribute("children", value); }
        }
    }
}
