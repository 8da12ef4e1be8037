/*
 * A state that saves into a MediaLibrary and reports Remove and Supersede results as booleans.
 */
namespace Ellemex.Framework.MediaLibrary.FolderManagement.States
{
    internal interface IState
    {
        void Save(MediaLibrary mediaLibrary);
        bool Remove();
        bool Supersede();
    }
}
