// Stand-in for BurnAPILib (see Types.cs): the file tree of a data compilation.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BurnAPILib
{
    public interface INode
    {
        string Name { get; }
        NodeError SetName(string name);
        NodeError AppendChild(INode child);
        INode FirstChild { get; }
        IList<INode> Children { get; }
        INode ParentNode { get; }
        string SourcePath { get; }
        bool IsDirectory { get; }
        long Size { get; }
        void Remove();
    }

    /// <summary>
    /// A folder (no source, or a source folder) or a file taken from its source path. Names are
    /// unique in a folder, ignoring case.
    /// </summary>
    public class NodeClass : INode
    {
        private readonly List<INode> children = new List<INode>();

        public NodeClass(string name, string sourcePath, bool isDirectory)
        {
            Name = name;
            SourcePath = sourcePath;
            IsDirectory = isDirectory;
        }

        public string Name { get; private set; }
        public string SourcePath { get; private set; }
        public bool IsDirectory { get; private set; }
        public INode ParentNode { get; private set; }
        public IList<INode> Children { get { return children; } }
        public INode FirstChild { get { return children.FirstOrDefault(); } }

        public long Size
        {
            get { return IsDirectory ? children.Sum(c => c.Size) : new FileInfo(SourcePath).Length; }
        }

        public NodeError SetName(string name)
        {
            NodeClass parent = ParentNode as NodeClass;
            if (parent != null && parent.Find(name) != null)
                return NodeError.NODE_ERROR_NAME_COLLISION;
            Name = name;
            return NodeError.NODE_ERROR_SUCCESS;
        }

        /// <summary>
        /// A file whose source is not there is refused.
        /// </summary>
        public NodeError AppendChild(INode child)
        {
            if (!child.IsDirectory && !File.Exists(child.SourcePath))
                return NodeError.NODE_ERROR_FILE_NOT_FOUND;
            if (Find(child.Name) != null)
                return NodeError.NODE_ERROR_NAME_COLLISION;
            children.Add(child);
            ((NodeClass)child).ParentNode = this;
            return NodeError.NODE_ERROR_SUCCESS;
        }

        public void Remove()
        {
            NodeClass parent = ParentNode as NodeClass;
            if (parent != null)
                parent.children.Remove(this);
            ParentNode = null;
        }

        private INode Find(string name)
        {
            return children.FirstOrDefault(c => string.Equals(c.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
