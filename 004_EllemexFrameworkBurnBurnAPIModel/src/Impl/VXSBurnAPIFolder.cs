/*
 * Folder node of a virtual file tree backed by a BurnAPI INode. Name, path, parent and rename are
 * delegated to a VXSBurnAPINodeBase. Children are loaded lazily by a ThreadedExpandCollapse while
 * at least one view subscribes. Subscribed folders are registered by path in the tree's
 * ViewSubscriptions. When AddBapiNode appends a node under a parent, it looks that parent up and
 * pushes the new node into its expand thread, so open views update. VXSBurnAPITree holds the
 * BurnAPI compilation, the root folder, the subscription map and the data thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

using BurnAPILib;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
	[System.CLSCompliant(false)]
	public class VXSBurnAPIFolder : VXSFolderNode
	{
		ThreadedExpandCollapse _expandThread;
		internal VXSBurnAPINodeBase _vxsBapiNodeBase;
		private VXSNodeList _subNodes;
		/// <summary>
		/// The first subscriber clears, expands and registers the folder. The last one to leave
		/// unregisters and collapses it.
		/// </summary>
		int _viewRefCount;

		public override VXSLabelError Rename(string newName)
		{
			return _vxsBapiNodeBase.Rename(newName);
		}
		public override string Path
		{
			get { return _vxsBapiNodeBase.Path; }
		}
		public override VXSFolderNode Parent
		{
			get { return _vxsBapiNodeBase.Parent; }
		}
		public override string SourcePath
		{
			get { return _vxsBapiNodeBase.SourcePath; }
		}
		public override void Detach()
		{
			_vxsBapiNodeBase.Detach();
		}

		internal VXSBurnAPIFolder(VXS vxsTree, INode bapiNode, VXSFolderNode parent)
		{
			_vxsBapiNodeBase = new VXSBurnAPINodeBase(this, vxsTree, bapiNode, parent);
			_expandThread = new ThreadedExpandCollapse(this);
			_subNodes = new VXSNodeList();
		}

		public override VXSNodeList SubNodes
		{
			get { return _subNodes; }
		}

		public override VXSLabelError AddNewFolder(string folderName, DirectoryFillMode fillMode)
		{
			INode newBapiNode = BAPINodeFactory.bapiNodeFactory.CreateDirectoryNode(folderName);
			// The tree's subscriptions are passed so an open view of this folder receives the new
			// child.
			NodeError error = AddBapiNode((_vxsBapiNodeBase._theTree as VXSBurnAPITree)._viewSubscriptions, _vxsBapiNodeBase._bapiNode, newBapiNode, fillMode);
			return VXSBurnAPINodeBase.BurnAPINodeErrorToVXSLabelError(error);
		}

		public override void SubscribeView()
		{
			if (_viewRefCount == 0)
			{
				SubNodes.Clear();
				_expandThread.Expand();
				(_vxsBapiNodeBase._theTree as VXSBurnAPITree)._viewSubscriptions.Add(this);
			}
			_viewRefCount++;
		}

		public override void UnsubscribeView()
		{
			if (_viewRefCount > 0)
			{
				_viewRefCount--;
				if (_viewRefCount == 0)
				{
					(_vxsBapiNodeBase._theTree as VXSBurnAPITree)._viewSubscriptions.Remove(this);
					_expandThread.Collapse();
				}
			}
			// Runs even when no subscription was held. A folder whose BurnAPI node has children
			// but whose list is empty gets the shared placeholder node.
			if ((SubNodes.Count == 0) && (_vxsBapiNodeBase._bapiNode.FirstChild != null))
			{
				// Add a dummy node
				SubNodes.Add(VXSBurnAPILeafNode.DummyNode);
			}
		}

		public override void AddRecursive(IEnumerable<string> paths, DirectoryFillMode fillMode)
		{
			// The work runs on the tree's data thread pool, so this returns before the nodes are
			// added.
			FolderListAdder bapiNodesAdder = new FolderListAdder(_vxsBapiNodeBase._bapiNode, (_vxsBapiNodeBase._theTree as VXSBurnAPITree)._viewSubscriptions, paths, fillMode);
			(_vxsBapiNodeBase._theTree as VXSBurnAPITree).DataThreads.AddThread(bapiNodesAdder.Add);
		}

		internal static NodeError AddBapiNode(ViewSubscriptions viewSubscriptions, INode bapiParent, INode newBapiNode, DirectoryFillMode fillMode)
		{
			NodeError error = NodeError.NODE_ERROR_SUCCESS;

			// Merge and Overwrite both append plainly. Unique and any other mode rename on a name
			// collision.
			switch (fillMode)
			{
				case DirectoryFillMode.DirectoryFillMode_Merge :
					{
						error = bapiParent.AppendChild(newBapiNode);
						if (error != NodeError.NODE_ERROR_SUCCESS)
							return error;
						break;
					}
				case DirectoryFillMode.DirectoryFillMode_Overwrite :
					error = bapiParent.AppendChild(newBapiNode);
					break;
				case DirectoryFillMode.DirectoryFillMode_Unique :
				default :
					error = AppendWithUniqueName(bapiParent, newBapiNode);
					break;
			}
			// Only a folder whose view is currently subscribed under the parent's virtual path is
			// updated, and only on success.
			VXSBurnAPIFolder bapiFolder = viewSubscriptions.GetSubscribed(VXSBurnAPINodeBase.CreateVirtualPath(bapiParent)) as VXSBurnAPIFolder;
			if ((bapiFolder != null) && (error == NodeError.NODE_ERROR_SUCCESS))
			{
				bapiFolder._expandThread.Resume(newBapiNode);
			}
			return error;
		}

		/// <summary>
		/// For example, a collision on "a.txt" retries as "a (2).txt", then "a (3).txt", and so on.
		/// Index starts at 1 and is incremented before first use. The loop ends on success or on
		/// any error other than a name collision, including a failed SetName.
		/// </summary>
		private static NodeError AppendWithUniqueName(INode parent, INode newChild)
		{
			NodeError error = parent.AppendChild(newChild);
			if (error == NodeError.NODE_ERROR_SUCCESS)
				return error;

			string newName = newChild.Name;
			int index = 1;
			while (error == NodeError.NODE_ERROR_NAME_COLLISION)
			{
				index++;
				string uniqueName = System.IO.Path.GetFileNameWithoutExtension(newName) + " (" + index + ")" + System.IO.Path.GetExtension(newName);
				error = newChild.SetName(uniqueName);
				if (error == NodeError.NODE_ERROR_SUCCESS)
				{
					error = parent.AppendChild(newChild);
				}
			}
			return error;
		}

	}

	/// <summary>
	/// Keyed by folder Path. Add throws on a duplicate path, while removing an absent path does
	/// nothing.
	/// </summary>
	internal class ViewSubscriptions
	{
		Dictionary<string, VXSFolderNode> _subscriptions;

		internal ViewSubscriptions()
		{
			_subscriptions = new Dictionary<string, VXSFolderNode>();
		}

		internal VXSFolderNode GetSubscribed(string virtualPath)
		{
			VXSFolderNode folderNode = null;
			if (_subscriptions.TryGetValue(virtualPath, out folderNode))
			{
				return folderNode;
			}
			return null;
		}

		internal void Add(VXSFolderNode folderNode)
		{
			_subscriptions.Add(folderNode.Path, folderNode);
		}

		internal void Remove(VXSFolderNode folderNode)
		{
			_subscriptions.Remove(folderNode.Path);
		}

	}

	[System.CLSCompliant(false)]
	public class VXSBurnAPITree : VXS
	{
		BurnAPILib.IDataCompilation _burnAPICompilation
		{
			set;
			get;
		}

		internal DataTreeThreadPool DataThreads
		{
			private set;
			get;
		}

		VXSFolderNode _rootNode;
		public VXSFolderNode RootNode
		{
			get { return _rootNode; }
			// Values that are not VXSBurnAPIFolder are ignored. Otherwise the BurnAPI
			// compilation's root is set to the same node, so both trees stay aligned.
			set
			{
				VXSBurnAPIFolder burnAPIFolder = value as VXSBurnAPIFolder;
				if (burnAPIFolder != null)
				{
					_burnAPICompilation.RootNode = burnAPIFolder._vxsBapiNodeBase._bapiNode;
					_rootNode = burnAPIFolder;
				}
			}
		}

		/// <summary>
		/// Initialized at declaration, so it exists before the constructor builds the root folder.
		/// </summary>
		internal ViewSubscriptions _viewSubscriptions = new ViewSubscriptions();

		internal VXSBurnAPITree(BurnAPILib.IDataCompilation bapiCompilation, DataCompilation dataComp)
		{
			// Must be assigned before RootNode, whose setter writes to this compilation.
			_burnAPICompilation = bapiCompilation;
			RootNode = new VXSBurnAPIFolder(this, _burnAPICompilation.RootNode, null);
			DataThreads = new DataTreeThreadPool(dataComp);
		}
	}
}
