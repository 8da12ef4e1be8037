/*
 * Holds a replaceable CurrentState and saves or removes itself against a given MediaLibrary.
 */
namespace Ellemex.Framework.MediaLibrary.FolderManagement.States
{
    internal interface IStateSource
    {
        IState CurrentState { get; set; }
        void Save(MediaLibrary mediaLibrary);
        bool Remove(MediaLibrary mediaLibrary);
    }
}
